using System.Diagnostics;
using System.Reflection;

namespace TalviTo.SMI.Install.Bootstrapper.Tests
{
    /// <summary>
    /// Runs a form's message loop on its own STA thread, as Program does, and lets a test read and
    /// drive its controls.
    /// </summary>
    public sealed class Ui : IDisposable
    {
        private readonly Thread thread;
        private readonly ManualResetEventSlim shown = new ManualResetEventSlim();
        public Form Form { get; private set; } = null!;

        public Ui(Func<Form> createForm)
        {
            thread = new Thread(() =>
            {
                TakeWorkerCallbacks();
                Form = createForm();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
                shown.Set();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(shown.Wait(TimeSpan.FromSeconds(60)), "form was not shown");
        }

        public bool Closed => !thread.IsAlive;

        /// <summary>
        /// Mono's WindowsFormsSynchronizationContext sends every BackgroundWorker callback to one
        /// control made by the first thread that used it; the program makes it on the thread that
        /// runs its window (ApplicationConfiguration). A test's window runs on a thread of its
        /// own, so that control is made again here, on the calling thread.
        /// </summary>
        public static void TakeWorkerCallbacks()
        {
            var invokeControl = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
            if (invokeControl != null)
            {
                var control = new Control();
                control.CreateControl();
                invokeControl.SetValue(null, control);
            }
        }

        public T Do<T>(Func<T> action) => (T)Form.Invoke(action);

        public void Do(Action action) => Form.Invoke(action);

        public T Control<T>(string field) => Field<T>(Form, field);

        public string Text(string field) => Do(() => Control<Control>(field).Text);

        /// <summary>
        /// Waits until the condition, checked on the UI thread, holds.
        /// </summary>
        public void WaitFor(Func<bool> condition, string what, int seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                if (Closed || Do(condition)) return;
                Thread.Sleep(100);
            }
            Assert.Fail($"timed out waiting for {what}");
        }

        /// <summary>
        /// Waits for a dialog of type T to open and answers it.
        /// </summary>
        public T AnswerDialog<T>(DialogResult answer, int seconds = 60) where T : Form
        {
            T? dialog = null;
            WaitFor(() => (dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null, typeof(T).Name, seconds);
            Do(() => dialog!.DialogResult = answer);
            return dialog!;
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)!.GetValue(target)!;
        }

        public void Dispose()
        {
            if (!Closed)
            {
                try { Form.BeginInvoke(new Action(() => Form.Dispose())); } catch (Exception) { }
            }
            thread.Join(TimeSpan.FromSeconds(10));
        }
    }
}
