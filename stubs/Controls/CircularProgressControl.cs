// Stand-in for an outside progress control that no package registry serves: a ring that turns
// every Interval ms from StartAngle while running, with only the members FSXBConf uses.
using System.Drawing;
using System.Windows.Forms;

namespace OptProgressControl
{
    public class CircularProgressControl : UserControl
    {
        private readonly Timer timer = new Timer();
        private int angle;

        public int Interval { get { return timer.Interval; } set { timer.Interval = value; } }
        public int StartAngle { get; set; }

        public CircularProgressControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
            timer.Tick += (s, e) => { angle = (angle + 30) % 360; Invalidate(); };
        }

        public void Start()
        {
            angle = StartAngle;
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int size = System.Math.Min(Width, Height) - 6;
            using (Pen pen = new Pen(ForeColor, 3))
                e.Graphics.DrawArc(pen, 3, 3, size, size, angle, 270);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
