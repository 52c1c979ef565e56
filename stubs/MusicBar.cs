// Stand-in for PlayBarEX.MusicBar, the seek-bar control of an outside library that no
// package registry serves: only the members Form1 and its designer use. It draws the
// bar with the played part set apart and a knob (PlayButton) at Value; a click on the
// bar or a drag of the knob sets Value and raises OnValueChanged. A Value set by code
// only moves the knob. The bar runs through the knob, which Form1 places up and down.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PlayBarEX
{
    public class MusicBar : UserControl
    {
        public delegate void ValueChanged(MusicBar sender, double Value);
        public event ValueChanged OnValueChanged;

        private int barWidth = 4;
        private double maxValue = 100;
        private double value;
        private bool dragging;
        private int knobPosted;

        public MusicBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
            PlayButton = new Control();
            PlayButton.Size = new Size(14, 14);
            PlayButton.BackColor = Color.White;
            PlayButton.Cursor = Cursors.Hand;
            PlayButton.MouseDown += (s, e) => dragging = e.Button == MouseButtons.Left;
            PlayButton.MouseMove += (s, e) => { if (dragging) SetByUser(PlayButton.Left + e.X); };
            PlayButton.MouseUp += (s, e) => dragging = false;
            Controls.Add(PlayButton);
        }

        public Control PlayButton { get; private set; }

        public int BarWidth
        {
            get { return barWidth; }
            set { barWidth = value; Invalidate(); }
        }

        public double MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; MoveKnob(); }
        }

        public double Value
        {
            get { return value; }
            set { this.value = value; MoveKnob(); }
        }

        private int Position
        {
            get
            {
                int track = Width - PlayButton.Width;
                if (maxValue <= 0 || track <= 0)
                    return 0;
                return (int)(track * Math.Max(0, Math.Min(1, value / maxValue)));
            }
        }

        // Form1 sets Value from its playback thread: the knob moves on the UI thread (libgdiplus
        // regions are not safe across threads), one move posted at a time
        private void MoveKnob()
        {
            if (InvokeRequired && IsHandleCreated)
            {
                if (Interlocked.Exchange(ref knobPosted, 1) == 0)
                    BeginInvoke(new MethodInvoker(() => { knobPosted = 0; MoveKnob(); }));
                return;
            }
            PlayButton.Left = Position;
            Invalidate();
        }

        private void SetByUser(int x)
        {
            int track = Width - PlayButton.Width;
            if (track <= 0)
                return;
            Value = maxValue * Math.Max(0, Math.Min(1, (double)(x - PlayButton.Width / 2) / track));
            if (OnValueChanged != null)
                OnValueChanged(this, value);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
                SetByUser(e.X);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            MoveKnob();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int y = PlayButton.Top + (PlayButton.Height - barWidth) / 2;
            int played = Position + PlayButton.Width / 2;
            using (Brush rest = new SolidBrush(Color.FromArgb(90, 90, 90)))
                e.Graphics.FillRectangle(rest, 0, y, Width, barWidth);
            using (Brush done = new SolidBrush(Color.FromArgb(0, 150, 255)))
                e.Graphics.FillRectangle(done, 0, y, played, barWidth);
        }
    }
}
