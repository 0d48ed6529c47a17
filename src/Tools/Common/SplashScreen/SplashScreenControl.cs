namespace TalviTo.SMI.Tools.Common.SplashScreen
{
    /// <summary>
    /// Borderless window shown while the setup tool starts; the first form to load closes it.
    /// </summary>
    public class SplashScreenControl : Form
    {
        public SplashScreenControl()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            Size = new Size(400, 120);
            BackColor = Color.White;
            Controls.Add(new Label
            {
                Text = "CosMx Setup is starting...",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(DefaultFont.FontFamily, 14f, FontStyle.Bold),
            });
        }
    }
}
