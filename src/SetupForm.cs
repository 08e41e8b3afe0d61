using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace UniversalTranslatorSetup
{
    /// <summary>
    /// Borderless wizard with four stacked pages. Only one page is visible at a time, and the close
    /// dot always stays on top of it.
    /// </summary>
    class SetupForm : Form
    {
        // No title bar, so the setup window can be dragged anywhere. Message 0xA1 +
        // HTCAPTION is the standard way for code to start a window drag.
        [DllImport("user32.dll")] static extern bool ReleaseCapture();
        /// <summary>
        /// Sent with msg 0xA1 and w = 2 from DragStart, so the window treats the press as a
        /// title-bar grab.
        /// </summary>
        [DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr h, int msg, int w, int l);

        Panel pWelcome, pOptions, pBusy, pDone;
        PathField pathField;
        Switch autoSwitch;
        Label busyStep, busyPercent, doneLine1, doneLine2, doneTitle, doneSub;
        Progress bar;
        CheckBadge badge;
        PillButton btnOpen, btnFinish;

        /// <summary>
        /// The parent folder the user picked. installDir is this plus "Quick Translate", read from
        /// the field when Install is pressed.
        /// </summary>
        string baseDir;
        string installDir;
        bool startWithWindows = true;
        /// <summary>
        /// Set only while the install thread runs. It blocks both the close dot and OnFormClosing.
        /// </summary>
        bool installing = false;

        public SetupForm()
        {
            Text = "Quick Translate Setup";
            FormBorderStyle = FormBorderStyle.None;        // our own header instead of the Windows one
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(560, 420);
            BackColor = Look.Page;
            DoubleBuffered = true;
            Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);

            // The default parent is the user's Documents folder, so the first suggestion needs no
            // administrator rights.
            baseDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            pWelcome = NewPage();
            pOptions = NewPage();
            pBusy = NewPage();
            pDone = NewPage();

            BuildWelcome();
            BuildOptions();
            BuildBusy();
            BuildDone();

            Controls.Add(NewCloseButton());
            Show(pWelcome);

            // Round the window corners. Windows 11 rounds them on its own; on anything
            // else a region does it.
            Load += delegate { Rounded(); };
            // This must run after all pages are built, because HookDrag only reaches the controls
            // that already exist.
            HookDrag(this);
        }

        // ---- pages -------------------------------------------------------------

        Panel NewPage()
        {
            Panel p = new Panel();
            p.Dock = DockStyle.Fill;
            p.BackColor = Look.Page;
            p.Visible = false;
            Controls.Add(p);
            return p;
        }

        /// <summary>
        /// Every page is a Fill-docked panel. Without BringToFront, an earlier-added page could
        /// cover this one. The close dot is raised again afterwards so a page never hides it.
        /// </summary>
        void Show(Panel page)
        {
            foreach (Panel p in new Panel[] { pWelcome, pOptions, pBusy, pDone })
                p.Visible = (p == page);
            page.BringToFront();
            foreach (Control c in Controls)
                if (c is CloseDot) c.BringToFront();
        }

        Label MakeLabel(Panel parent, string text, Font font, Color color, int x, int y, int w, int h, ContentAlignment align)
        {
            Label l = new Label();
            l.Text = text;
            l.Font = font;
            l.ForeColor = color;
            // The background matches the page, so labels never show a different box behind their
            // text.
            l.BackColor = Look.Page;
            l.SetBounds(x, y, w, h);
            l.TextAlign = align;
            l.AutoSize = false;
            parent.Controls.Add(l);
            return l;
        }

        PillButton MakeButton(Panel parent, string text, bool primary, int x, int y, int w)
        {
            PillButton b = new PillButton();
            b.Text = text;
            b.Primary = primary;
            b.Font = Look.Body(10.5f);
            b.SetBounds(x, y, w, 42);
            parent.Controls.Add(b);
            return b;
        }

        // ---- welcome -----------------------------------------------------------

        void BuildWelcome()
        {
            IconBox ib = new IconBox();
            ib.SetBounds(244, 56, 72, 72);
            pWelcome.Controls.Add(ib);

            MakeLabel(pWelcome, "Quick Translate", Look.Title(24f), Look.Ink, 30, 150, 500, 44, ContentAlignment.MiddleCenter);
            MakeLabel(pWelcome, "Select text in any program, press Alt+q,\nand read the translation in a small pop-up.", Look.Body(11.5f), Look.Sub, 30, 202, 500, 56, ContentAlignment.TopCenter);
            MakeLabel(pWelcome, "Free. No account. No keys.", Look.Body(10f), Look.Sub, 30, 270, 500, 24, ContentAlignment.TopCenter);

            PillButton b = MakeButton(pWelcome, "Continue", true, 190, 330, 180);
            b.Click += delegate { Show(pOptions); };
        }

        // ---- options -----------------------------------------------------------

        void BuildOptions()
        {
            MakeLabel(pOptions, "Where should it go?", Look.Title(20f), Look.Ink, 40, 44, 480, 40, ContentAlignment.MiddleLeft);
            MakeLabel(pOptions, "A folder named Quick Translate is created here.", Look.Body(10.5f), Look.Sub, 40, 88, 480, 24, ContentAlignment.MiddleLeft);

            pathField = new PathField();
            pathField.Font = Look.Body(10.5f);
            pathField.SetBounds(40, 128, 360, 44);
            pathField.Text = System.IO.Path.Combine(baseDir, "Quick Translate");
            pOptions.Controls.Add(pathField);

            PillButton bc = MakeButton(pOptions, "Choose...", false, 412, 129, 108);
            bc.Click += delegate
            {
                using (FolderBrowserDialog fb = new FolderBrowserDialog())
                {
                    fb.Description = "Choose where to create the Quick Translate folder";
                    // The dialog opens on the current parent, not on the "Quick Translate"
                    // subfolder shown in the field.
                    fb.SelectedPath = baseDir;
                    if (fb.ShowDialog(this) == DialogResult.OK)
                    {
                        // They pick the parent folder; the app goes in its own
                        // Quick Translate folder inside it.
                        baseDir = fb.SelectedPath;
                        pathField.Text = System.IO.Path.Combine(baseDir, "Quick Translate");
                    }
                }
            };

            // "Start with Windows" card: rounded field, no border, toggle on the right,
            // labels on the left.
            Panel card = new Panel();
            card.SetBounds(40, 200, 480, 64);
            card.BackColor = Look.Field;
            card.Paint += delegate(object s, PaintEventArgs pe)
            {
                pe.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // Clearing to the page colour first makes the corners outside the rounded path
                // blend into the page. The card's own BackColor would otherwise show there as
                // square corners.
                pe.Graphics.Clear(Look.Page);
                using (GraphicsPath p = Look.Round(new RectangleF(0.5f, 0.5f, card.Width - 2, card.Height - 2), 14f))
                using (SolidBrush b = new SolidBrush(Look.Field))
                    pe.Graphics.FillPath(b, p);
            };
            pOptions.Controls.Add(card);

            Label l1 = new Label();
            l1.Text = "Start with Windows";
            l1.Font = Look.Body(11f);
            l1.ForeColor = Look.Ink;
            l1.BackColor = Look.Field;
            l1.SetBounds(18, 10, 330, 24);
            card.Controls.Add(l1);

            Label l2 = new Label();
            l2.Text = "Open it automatically when you sign in.";
            l2.Font = Look.Body(9f);
            l2.ForeColor = Look.Sub;
            l2.BackColor = Look.Field;
            l2.SetBounds(18, 34, 340, 20);
            card.Controls.Add(l2);

            autoSwitch = new Switch();
            // The switch sits 16 px from the card's right edge.
            autoSwitch.Location = new Point(card.Width - autoSwitch.Width - 16, 16);
            card.Controls.Add(autoSwitch);
            // Only the click event updates startWithWindows. The field starts true, so it is
            // assumed to match the switch's initial state.
            autoSwitch.Click += delegate { startWithWindows = autoSwitch.On; };

            PillButton back = MakeButton(pOptions, "Back", false, 40, 330, 120);
            back.Click += delegate { Show(pWelcome); };

            PillButton go = MakeButton(pOptions, "Install", true, 360, 330, 160);
            go.Click += delegate { StartInstall(); };
        }

        // ---- busy --------------------------------------------------------------

        void BuildBusy()
        {
            IconBox ib = new IconBox();
            ib.SetBounds(244, 70, 72, 72);
            pBusy.Controls.Add(ib);

            MakeLabel(pBusy, "Installing Quick Translate", Look.Title(20f), Look.Ink, 30, 160, 500, 40, ContentAlignment.MiddleCenter);
            busyStep = MakeLabel(pBusy, "Getting ready...", Look.Body(10.5f), Look.Sub, 30, 206, 500, 24, ContentAlignment.MiddleCenter);

            bar = new Progress();
            bar.SetBounds(80, 250, 400, 10);
            pBusy.Controls.Add(bar);

            busyPercent = MakeLabel(pBusy, "0%", Look.Body(10f), Look.Sub, 30, 272, 500, 22, ContentAlignment.MiddleCenter);

            // The timer runs for the form's whole lifetime, even on other pages. Every 40 ms it
            // copies bar.Shown into the percent label, so the text follows the bar's displayed
            // value rather than its Target.
            System.Windows.Forms.Timer tmr = new System.Windows.Forms.Timer();
            tmr.Interval = 40;
            tmr.Tick += delegate { busyPercent.Text = bar.Shown + "%"; };
            tmr.Start();
        }

        // ---- done --------------------------------------------------------------

        void BuildDone()
        {
            badge = new CheckBadge();
            badge.Location = new Point(248, 56);
            pDone.Controls.Add(badge);

            doneTitle = MakeLabel(pDone, "All set", Look.Title(24f), Look.Ink, 30, 134, 500, 44, ContentAlignment.MiddleCenter);
            doneSub = MakeLabel(pDone, "Quick Translate is running in the tray, bottom right.", Look.Body(11f), Look.Sub, 30, 182, 500, 26, ContentAlignment.MiddleCenter);
            doneLine1 = MakeLabel(pDone, "", Look.Body(10f), Look.Sub, 50, 226, 460, 22, ContentAlignment.MiddleCenter);
            doneLine2 = MakeLabel(pDone, "", Look.Body(10f), Look.Sub, 50, 250, 460, 22, ContentAlignment.MiddleCenter);

            btnOpen = MakeButton(pDone, "Open folder", false, 110, 330, 160);
            // Failures here are swallowed. The folder may have been removed since the install.
            btnOpen.Click += delegate { try { System.Diagnostics.Process.Start("explorer.exe", "\"" + installDir + "\""); } catch {} };

            btnFinish = MakeButton(pDone, "Finish", true, 290, 330, 160);
            btnFinish.Click += delegate { Close(); };
        }

        // ---- close button (top right) ------------------------------------------

        Control NewCloseButton()
        {
            CloseDot x = new CloseDot();
            x.Location = new Point(ClientSize.Width - 40, 14);
            // Ignored while installing. OnFormClosing also cancels, which covers Alt+F4.
            x.Click += delegate { if (!installing) Close(); };
            return x;
        }

        // ---- rounded corners and dragging -------------------------------------

        // Windows 11 rounds the corners by itself (DWMWA_WINDOW_CORNER_PREFERENCE).
        // Where that is not available the window gets a rounded region instead.
        void Rounded()
        {
            bool ok = false;
            try
            {
                int preference = 2;                           // 2 = round, on Windows 11
                // A nonzero HRESULT, or a missing entry point on older Windows that throws, leaves
                // ok false. In both cases the region fallback below is used.
                ok = (DwmSetWindowAttribute(Handle, 33, ref preference, 4) == 0);
            }
            catch { }

            if (!ok)
                using (GraphicsPath p = Look.Round(new RectangleF(0, 0, Width, Height), 18f))
                    Region = new Region(p);
        }

        // With no title bar the window is dragged by grabbing any part of it that is
        // not an interactive control, so every other control gets the hook.
        void HookDrag(Control c)
        {
            // Buttons, the switch, the close dot and the path field keep their own mouse handling.
            // Every other control, including labels and the page panels, starts a drag. The
            // children of a skipped control (the path field's text box) are part of it and skipped too.
            if (!(c is PillButton || c is Switch || c is CloseDot || c is PathField))
            {
                c.MouseDown += DragStart;
                foreach (Control k in c.Controls)
                    HookDrag(k);
            }
        }

        void DragStart(object s, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Capture has to be released first. Otherwise the control keeps the mouse and the
                // caption drag never starts.
                ReleaseCapture();
                SendMessage(Handle, 0xA1, 2, 0);              // HTCAPTION: drag the window
            }
        }

        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr h, int attr, ref int val, int size);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(Color.FromArgb(222, 222, 228)))          // thin border around the whole window
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }

        class CloseDot : Control
        {
            // The header's X. Drawn, not a real button; its circle turns darker
            // while the pointer is over it.
            bool hover;

            public CloseDot()
            {
                SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
                Size = new Size(26, 26);
                Cursor = Cursors.Hand;
            }
            protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
            protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.Clear(Look.Page);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (SolidBrush b = new SolidBrush(hover ? Look.Track : Look.Field))
                    g.FillEllipse(b, 1, 1, Width - 3, Height - 3);
                using (Pen p = new Pen(Look.Sub, 1.6f))
                {
                    p.StartCap = LineCap.Round;
                    p.EndCap = LineCap.Round;
                    g.DrawLine(p, 9, 9, Width - 10, Height - 10);
                    g.DrawLine(p, Width - 10, 9, 9, Height - 10);
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (installing) e.Cancel = true;            // don't let them close mid-install
            base.OnFormClosing(e);
        }

        // ---- installing --------------------------------------------------------

        void StartInstall()
        {
            // The field's text is used exactly as typed. An empty value is rejected later by
            // Installer.Run.
            installDir = pathField.Text;
            // Resetting Target is needed because the bar may still show 100 from an earlier run.
            bar.Target = 0;
            Show(pBusy);
            // The page is switched before the thread starts, so Step calls always land on a
            // visible busy page.
            installing = true;

            Thread t = new Thread(() =>
            {
                Installer inst = new Installer(this);
                string summary = null;
                string fail = null;
                try
                {
                    summary = inst.Run(installDir, startWithWindows);
                }
                catch (Exception ex)
                {
                    // Tell them which step broke and what exploded, so a bug report says
                    // more than that the setup could not finish.
                    string paramName = (ex is System.ArgumentException) ? ((System.ArgumentException)ex).ParamName : null;
                    // Only the first stack frame is kept, which is the method that threw, so the
                    // message stays short enough for a screenshot.
                    string line = ""; try { string[] sl = (ex.StackTrace ?? "").Split('\n'); if (sl.Length > 0) line = sl[0].Trim(); } catch { }
                    fail = "Step: " + inst.Stage + "\n"
                         + ex.GetType().Name + (paramName != null ? " (" + paramName + ")" : "") + ": " + Installer.FirstLine(ex.Message)
                         + "\n" + line;
                }
                // Whatever happened, move on to the result page; never leave the window stuck.
                try
                {
                    // Invoke blocks until the result page is built. If the form is already gone it
                    // throws, and the catch below makes one last attempt.
                    if (fail == null)
                        Invoke(new MethodInvoker(delegate { FinishOk(summary); }));
                    else
                        Invoke(new MethodInvoker(delegate { FinishFail(fail); }));
                }
                catch (Exception ex)
                {
                    string msg = "Step: showing the result\n" + ex.GetType().Name + ": " + Installer.FirstLine(ex.Message);
                    try { Invoke(new MethodInvoker(delegate { FinishFail(msg); })); } catch { }
                }
            });
            t.IsBackground = true;
            // STA is required because Installer creates shell-link COM objects, and those expect a
            // single-threaded apartment.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        // Called from the install thread; hops to the UI thread.
        public void Step(string text, int percent)
        {
            try
            {
                // BeginInvoke does not wait, so the install thread never blocks on the UI. It
                // throws once the handle is gone, and that is ignored.
                BeginInvoke(new MethodInvoker(delegate
                {
                    busyStep.Text = text;
                    bar.Target = percent;
                }));
            }
            catch { }
            // This runs on the install thread. Each of the nine steps adds 300 ms, about 2.7 s in
            // total, on top of the real work.
            Thread.Sleep(300);                  // let the bar settle so it reads as a process
        }

        void FinishOk(string summary)
        {
            installing = false;
            bar.Target = 100;
            badge.Ok = true;
            badge.Invalidate();
            doneTitle.Text = "All set";
            doneSub.Text = "Quick Translate is running in the tray, bottom right.";
            // The first line is always the "Program: ..." line. Any further lines are Installer
            // notes, for example "Icon: IOException - ...".
            string[] lines = summary.Split('\n');
            doneLine1.Text = "Select text, then press Alt+q. Esc closes the pop-up.";
            doneLine2.Text = lines[0] + "   |   Start with Windows: " + (startWithWindows ? "on" : "off");
            // If there are any notes, the success page switches to a warning layout: the notes
            // fill the enlarged first line and the second line is pushed down below them, above
            // the buttons, with room to wrap.
            if (lines.Length > 1)
            {
                doneSub.Text = "Installed, but some steps need a look (details below).";
                doneLine1.Top = 210;
                doneLine1.Height = 86;
                doneLine1.Font = Look.Body(8.5f);
                doneLine1.Text = string.Join("\n", lines, 1, lines.Length - 1);
                doneLine2.Top = 296;
                doneLine2.Height = 34;
            }
            btnOpen.Visible = true;
            Show(pDone);
        }

        void FinishFail(string msg)
        {
            installing = false;
            badge.Ok = false;
            badge.Invalidate();
            doneTitle.Text = "Setup could not finish";
            doneSub.Text = "Please send a screenshot of this window.";
            doneLine1.Height = 90;
            doneLine1.Font = Look.Body(8.5f);
            // The text is capped at 400 characters so a long message cannot overflow the enlarged
            // label.
            doneLine1.Text = msg.Length > 400 ? msg.Substring(0, 400) : msg;
            doneLine2.Text = "";
            btnOpen.Visible = false;
            Show(pDone);
        }
    }
}
