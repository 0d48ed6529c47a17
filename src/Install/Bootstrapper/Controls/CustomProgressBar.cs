/*
 * An owner-drawn bar that shows installer state by color: gray when idle, light blue while a
 * marquee block slides, pink on failure and green on success. Outside marquee mode, OnPaint fills
 * the whole control with the current color, so Progress only stores a clamped value and requests a
 * repaint. A WinForms timer moves the marquee every 50 ms on the UI thread. IsMarquee starts and
 * stops it, and FailureState and SuccessState stop it and fix the final color.
 */
namespace TalviTo.SMI.Install.Bootstrapper.Controls
{
    public class CustomProgressBar : Control
    {
        private int _progress;
        private bool _isMarquee;
        private Color _progressColor;
        private Color _idleColor = Color.LightGray;
        private Color _busyColor = Color.LightBlue;
        private Color _failureColor = Color.LightPink;
        private Color _successColor = Color.LightGreen;
        private System.Windows.Forms.Timer _marqueeTimer;
        private int _marqueePosition;

        private int _marqueeWidth = 25;

        /// <summary>
        /// Sets the idle look: marquee flag off, idle gray color and progress 100.
        /// </summary>
        public void Initialize()
        {
            _isMarquee = false;
            _progressColor = _idleColor;
            _progress = 100;

            Invalidate(); // Force a repaint to show the full gray bar
        }

        public int Progress
        {
            get => _progress;
            set
            {
                // Clamps the value to the range 0 to 100. For example, 150 becomes 100 and -3
                // becomes 0.
                _progress = Math.Max(0, Math.Min(100, value));
                Invalidate();
            }
        }

        public bool IsMarquee
        {
            get => _isMarquee;
            set
            {
                _isMarquee = value;
                // StartMarquee replaces the color with the busy blue, so a ProgressColor set
                // before turning the marquee on is lost. Nothing is repainted until the first
                // tick.
                if (_isMarquee)
                    StartMarquee();
                else
                    StopMarquee();
            }
        }

        public Color ProgressColor
        {
            get => _progressColor;
            set
            {
                _progressColor = value;
                Invalidate();
            }
        }

        

        public CustomProgressBar()
        {
            DoubleBuffered = true;
            _progress = 0;
            _progressColor = Color.Orange;
            _marqueeTimer = new System.Windows.Forms.Timer() {  Interval = 50 };
            _marqueeTimer.Tick += MarqueeTimer_Tick;
        }

        /// <summary>
        /// Writes the fields directly, and the repaint comes from the Invalidate inside
        /// StopMarquee.
        /// </summary>
        public void FailureState()
        {
            _progress = 100;
            _progressColor = _failureColor;
            _isMarquee = false;
            StopMarquee();
        }

        public void SuccessState()
        {
            Progress = 100;
            ProgressColor = _successColor;
            _isMarquee = false;
            StopMarquee();
        }

        private void StartMarquee()
        {
            _progressColor = _busyColor;
            _marqueePosition = 0;
            _marqueeTimer.Start();
        }

        private void StopMarquee()
        {
            _marqueeTimer.Stop();
            Invalidate();
        }

        /// <summary>
        /// Moves the block 5 px per 50 ms tick, which is 100 px a second. On a 200 px bar the block
        /// passes 205, wraps to -50, and needs six ticks before any of its 25 px width shows again.
        /// </summary>
        private void MarqueeTimer_Tick(object sender, EventArgs e)
        {
            _marqueePosition += 5; // Step size for marquee animation
            if (_marqueePosition > Width)
                _marqueePosition = -50; // Reset to the left

            Invalidate(); // Request repaint
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;

            // Draw the progress bar
            if (_isMarquee)
            {
                using (Brush marqueeBrush = new SolidBrush(_progressColor))
                {
                    g.FillRectangle(marqueeBrush, _marqueePosition, 0, _marqueeWidth, Height);
                }
            }
            else
            {
                using (Brush progressBrush = new SolidBrush(_progressColor))
                {
                    g.FillRectangle(progressBrush, 0, 0, Width, Height);
                }
            }

            // Draw the border
            using (Pen borderPen = new Pen(Color.DarkGray))
            {
                // Width - 1 and Height - 1 keep the one-pixel outline inside the client area,
                // because DrawRectangle draws one pixel beyond the given size.
                g.DrawRectangle(borderPen, 0, 0, Width - 1, Height - 1);
            }
        }
    }
}
