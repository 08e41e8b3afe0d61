using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace UniversalTranslatorSetup
{
    // The setup's drawn controls. Like the form's close dot, each paints itself in the Look colours
    // and clears its corners to the colour of what it sits on.

    /// <summary>
    /// The rounded pill button. Primary buttons are filled with the accent colour, the others are
    /// light. A click raises Click.
    /// </summary>
    class PillButton : Control
    {
        public bool Primary;

        public PillButton()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Look.Page);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath p = Look.Round(new RectangleF(0.5f, 0.5f, Width - 2, Height - 2), (Height - 2) / 2f))
            using (SolidBrush b = new SolidBrush(Primary ? Look.Accent : Look.Field))
                g.FillPath(b, p);
            TextRenderer.DrawText(g, Text, Font, ClientRectangle, Primary ? Color.White : Look.Ink,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    /// <summary>
    /// The on/off toggle. It starts on, as SetupForm's startWithWindows does. A click flips On
    /// before Click is raised, so Click handlers read the new state.
    /// </summary>
    class Switch : Control
    {
        public bool On = true;

        public Switch()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Size = new Size(52, 32);
            Cursor = Cursors.Hand;
        }

        protected override void OnClick(EventArgs e)
        {
            On = !On;
            Invalidate();
            base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Look.Field);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath p = Look.Round(new RectangleF(1, 3, Width - 2, 26), 13f))
            using (SolidBrush b = new SolidBrush(On ? Look.Accent : Look.Track))
                g.FillPath(b, p);
            g.FillEllipse(Brushes.White, On ? Width - 25 : 4, 6, 20, 20);
        }
    }

    /// <summary>
    /// The busy page's bar. Target (0 to 100) is where it should go; Shown is the value drawn, which
    /// climbs toward Target one point per tick of the bar's own timer and drops to a lower Target
    /// at once.
    /// </summary>
    class Progress : Control
    {
        public int Target;
        public int Shown;

        public Progress()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Timer tmr = new Timer();
            tmr.Interval = 15;
            tmr.Tick += delegate
            {
                if (Shown == Target) return;
                Shown = Shown < Target ? Shown + 1 : Target;
                Invalidate();
            };
            tmr.Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Look.Page);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            float r = (Height - 1) / 2f;
            using (GraphicsPath p = Look.Round(new RectangleF(0, 0, Width - 1, Height - 1), r))
            using (SolidBrush b = new SolidBrush(Look.Field))
                g.FillPath(b, p);
            if (Shown <= 0) return;
            float w = Math.Max(Height - 1, (Width - 1) * Shown / 100f);
            using (GraphicsPath p = Look.Round(new RectangleF(0, 0, w, Height - 1), r))
            using (SolidBrush b = new SolidBrush(Look.Accent))
                g.FillPath(b, p);
        }
    }

    /// <summary>
    /// The done page's round badge: a check on the accent colour when Ok, else a cross on red.
    /// </summary>
    class CheckBadge : Control
    {
        public bool Ok = true;

        public CheckBadge()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Size = new Size(64, 64);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Look.Page);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush b = new SolidBrush(Ok ? Look.Accent : Look.Bad))
                g.FillEllipse(b, 1, 1, 61, 61);
            using (Pen p = new Pen(Color.White, 4.5f))
            {
                p.StartCap = LineCap.Round;
                p.EndCap = LineCap.Round;
                p.LineJoin = LineJoin.Round;
                if (Ok)
                    g.DrawLines(p, new Point[] { new Point(19, 33), new Point(28, 42), new Point(45, 24) });
                else
                {
                    g.DrawLine(p, 22, 22, 42, 42);
                    g.DrawLine(p, 42, 22, 22, 42);
                }
            }
        }
    }

    /// <summary>
    /// Paints the app's icon, the same drawing that IconMaker writes into the .ico.
    /// </summary>
    class IconBox : Control
    {
        public IconBox()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Look.Page);
            IconMaker.Draw(e.Graphics, Width);
        }
    }

    /// <summary>
    /// The install-path field: a borderless TextBox on a rounded Look.Field background. Its Text is
    /// the TextBox's, so it is what the user typed.
    /// </summary>
    class PathField : Control
    {
        readonly TextBox box = new TextBox();

        public PathField()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            box.BorderStyle = BorderStyle.None;
            box.BackColor = Look.Field;
            box.ForeColor = Look.Ink;
            Controls.Add(box);
        }

        public override string Text
        {
            get { return box.Text; }
            set { box.Text = value; }
        }

        /// <summary>
        /// The TextBox keeps its own height (from the font) and is centred with 14 px margins.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            box.SetBounds(14, (Height - box.Height) / 2, Width - 28, box.Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Look.Page);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath p = Look.Round(new RectangleF(0.5f, 0.5f, Width - 2, Height - 2), 12f))
            using (SolidBrush b = new SolidBrush(Look.Field))
                g.FillPath(b, p);
        }
    }
}
