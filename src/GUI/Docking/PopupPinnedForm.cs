/*
 * Shows a pinned panel's tab content as a borderless child popup beside its dock edge. It paints
 * its own one-sided border, Options.General.BorderSize thick, on the side away from the dock edge,
 * and offers a resize hit zone on that same side. On each non-client size calculation it stores
 * the current size in the owning tab control's PreferredPanelSize, keyed by the tab's Tag. The
 * close timer, when running, closes the form after 2000 ms, and gaining focus stops it. On
 * closing, the hosted controls are moved back into DockManager.LastTabPage and the DockManager
 * popup references are cleared.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.Options;
using Colors = ZensaLix.Utils.Enums.Color;

namespace ZensaLix.GUI.Docking
{
    internal class PopupPinnedForm : Form
    {
        private const int WM_MOUSEACTIVATE = 0x21;
        private const int WS_CHILD = 0x40000000;
        private const int WS_CLIPSIBLINGS = 0x04000000;
        private const int WS_EX_LAYERED = 0x80000;
        private const int WS_EX_COMPOSITED = 0x02000000;

        private readonly CustomTabControl customTabControl;
        private readonly DockStyle dockStyle;
        private readonly Timer timer = new Timer();
        private Tab tabpage;
        internal PopupPinnedForm(CustomTabControl customTabControl, Tab tabpage, DockStyle dockStyle)
        {
            this.tabpage = tabpage;
            this.dockStyle = dockStyle;
            try
            {
                // If the configured font cannot be created, the form keeps its default font.
                Font = new Font(DockManager.OtherFont, DockManager.OtherFontSize, DockManager.OtherFontStyle);
            }
            catch
            {
                // ignored
            }
            this.customTabControl = customTabControl;
            InitializeComponent();
            // The form paints itself double-buffered, and it repaints on every resize so the
            // border strip stays correct.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            GotFocus += OnGotFocus;
            timer.Tick += TimerOnTick;
            timer.Interval = 2000;
            KeyPreview = true;
            Shown += (a, b) => FocusControl();
        }

        internal Timer Timer
        {
            get { return timer; }
        }

        private void OnGotFocus(object sender, EventArgs e)
        {
            timer.Stop();
            FocusControl();
        }

        private void TimerOnTick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// With more than one child control, the second one gets focus; otherwise the first does.
        /// An empty form does nothing.
        /// </summary>
        private void FocusControl()
        {
            if (Controls.Count > 1)
            {
                if (!Controls[1].Focused)
                {
                    Controls[1].Focus();
                }
            }
            else if (Controls.Count > 0 && !Controls[0].Focused)
            {
                Controls[0].Focus();
            }
        }

        internal CustomTabControl CustomTabControl
        {
            get { return customTabControl; }
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // A mouse click moves focus to the content and returns zero instead of taking
                // default activation handling.
                case WM_MOUSEACTIVATE:
                    FocusControl();
                    m.Result = IntPtr.Zero;
                    break;
                // The border is painted by WmNcpaint, and returning zero skips the default frame
                // drawing.
                case WindowsMessages.WM_NCPAINT:
                    WmNcpaint();
                    m.Result = IntPtr.Zero;
                    break;
                case WindowsMessages.WM_NCCALCSIZE:
                    WmNccalcsize(ref m);
                    // The size is saved on every non-client size calculation, so
                    // PreferredPanelSize follows each resize.
                    SaveSize();
                    break;
                case WindowsMessages.WM_NCHITTEST:
                    try
                    {
                        // lParam packs the screen x into its low 16 bits and y into its high 16
                        // bits. Each is read as a signed short, so negative coordinates on
                        // monitors left of or above the primary one survive.
                        var x = (short) (m.LParam.ToInt32() & 0xffff);
                        var y = (short) ((m.LParam.ToInt32() >> 16) & 0xffff);
                        var p = PointToClient(new Point(x, y));
                        // Only the edge facing away from the dock side gets a resize hit, in a
                        // band about 6 px wide. For a right dock with BorderSize 4, the left-edge
                        // hit runs from x -8 to 10 in client coordinates, since the border lies
                        // left of the client area.
                        if (dockStyle == DockStyle.Left)
                        {
                            if (p.X > ClientRectangle.Right - 6)
                            {
                                m.Result = (IntPtr) NativeMethods.HTRIGHT;
                                break;
                            }
                        }
                        if (dockStyle == DockStyle.Right)
                        {
                            if (p.X > -Options.General.BorderSize*2 && p.X < Options.General.BorderSize + 6)
                            {
                                m.Result = (IntPtr) NativeMethods.HTLEFT;
                                break;
                            }
                        }
                        if (dockStyle == DockStyle.Bottom)
                        {
                            if (p.Y < 6)
                            {
                                m.Result = (IntPtr) NativeMethods.HTTOP;
                                break;
                            }
                        }
                        if (dockStyle == DockStyle.Top)
                        {
                            if (p.Y > ClientRectangle.Bottom - 6)
                            {
                                m.Result = (IntPtr) NativeMethods.HTBOTTOM;
                                break;
                            }
                        }
                        base.WndProc(ref m);
                    }
                    catch (OverflowException)
                    {
                        base.WndProc(ref m);
                    }
                    break;
                case WindowsMessages.WM_ERASEBKGND:
                    try
                    {
                            base.WndProc(ref m);
                    }
                    catch (Exception)
                    {}
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// Arrow keys, plain and with Shift, count as input keys, so they reach the content instead
        /// of moving focus between controls.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                case Keys.Shift | Keys.Up:
                case Keys.Shift | Keys.Down:
                case Keys.Shift | Keys.Left:
                case Keys.Shift | Keys.Right:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            timer.Stop();
            if (DockManager.LastTabPage != null)
            {
                // Adding a control to another parent removes it from this collection, so the loop
                // ends once every control has moved back to LastTabPage.
                while (Controls.Count > 0)
                {
                    DockManager.LastTabPage.Controls.Add(Controls[0]);
                }
            }
            DockManager.LastTabPage = null;
            DockManager.PopupPinnedForm = null;
            base.OnClosing(e);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle &= WS_EX_LAYERED;
                // The style is replaced outright, so the form is a child window with none of the
                // top-level caption or frame styles. WS_EX_COMPOSITED double-buffers the painting
                // of its child controls.
                cp.Style = WS_CHILD | WS_CLIPSIBLINGS;
                cp.ExStyle |= WS_EX_COMPOSITED;
                return cp;
            }
        }

        /// <summary>
        /// Border thickness on each side (left, top, right, bottom) from the last WM_NCCALCSIZE,
        /// used by WmNcpaint to find the client area.
        /// </summary>
        private NativeMethods.Rect borderRect;
        private void WmNccalcsize(ref Message m)
        {
            var p = new NativeMethods.NccalcsizeParams();
            NativeMethods.Rect bounds;

            // When wParam is zero, lParam points to a single RECT. Otherwise it points to
            // NCCALCSIZE_PARAMS, whose first rectangle is the proposed window area.
            if (m.WParam == IntPtr.Zero)
            {
                bounds = (NativeMethods.Rect)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.Rect));
            }
            else
            {
                p = (NativeMethods.NccalcsizeParams)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NccalcsizeParams));
                bounds = p.rgrc0;
            }

            var hdc = NativeMethods.GetWindowDC(Handle);
            var r = bounds;
            // The client rectangle loses BorderSize on the side away from the dock edge. Right and
            // any other style fall into the last branch and lose it on the left. With a Top dock
            // and BorderSize 4, borderRect becomes 0,0,0,4.
            if (dockStyle == DockStyle.Top)
            {
                r.Bottom -= Options.General.BorderSize;
            }
            else if (dockStyle == DockStyle.Bottom)
            {
                r.Top += Options.General.BorderSize;
            }
            else if (dockStyle == DockStyle.Left)
            {
                r.Right -= Options.General.BorderSize;
            }
            else
            {
                r.Left += Options.General.BorderSize;
            }
            borderRect = new NativeMethods.Rect(r.Left - bounds.Left, r.Top - bounds.Top,
                bounds.Right - r.Right, bounds.Bottom - r.Bottom);

            // The reduced rectangle is written back in the same layout it was read from, and
            // WVR_REDRAW asks for the whole window to be redrawn.
            if (m.WParam == IntPtr.Zero)
            {
                Marshal.StructureToPtr(r, m.LParam, false);
            }
            else
            {
                p.rgrc0 = r;
                Marshal.StructureToPtr(p, m.LParam, false);
            }
            m.Result = new IntPtr(NativeMethods.WVR_REDRAW);
            NativeMethods.ReleaseDC(Handle, hdc);
        }

        private void SaveSize()
        {
            if (customTabControl != null)
            {
                // Nothing is recorded while the client area is empty in either dimension. Left and
                // right docks store the outer Width, while top and bottom docks store the client
                // height. An existing entry is overwritten, otherwise one is added.
                if (ClientSize.Width > 0)
                {
                    if (ClientSize.Height > 0)
                    {
                        switch (dockStyle)
                        {
                            case DockStyle.Left:
                            case DockStyle.Right:
                                if (customTabControl.PreferredPanelSize.ContainsKey(tabpage.Tag))
                                {
                                    customTabControl.PreferredPanelSize[tabpage.Tag] = Width;
                                }
                                else
                                {
                                    customTabControl.PreferredPanelSize.Add(tabpage.Tag, Width);
                                }
                                break;
                            default:
                                if (customTabControl.PreferredPanelSize.ContainsKey(tabpage.Tag))
                                {
                                    customTabControl.PreferredPanelSize[tabpage.Tag] = ClientSize.Height;
                                }
                                else
                                {
                                    customTabControl.PreferredPanelSize.Add(tabpage.Tag, ClientSize.Height);
                                }
                                break;
                        }
                    }
                }
            }
            if (customTabControl != null && customTabControl.PreferredPanelSize.ContainsKey(tabpage.Tag))
            {
                Console.WriteLine(customTabControl.PreferredPanelSize[tabpage.Tag]);
            }

        }

        private void WmNcpaint()
        {
            NativeMethods.Rect bounds;
            NativeMethods.GetWindowRect(Handle, out bounds);
            var hdc = NativeMethods.GetWindowDC(Handle);
            // No window DC (as under Mono): there is no border to paint.
            if (hdc == IntPtr.Zero) return;
            // The client area is rebuilt in window-relative coordinates and clipped out, so Clear
            // fills only the border strip. With a 300x300 window and a 4 px right border, the
            // excluded area is (0,0)-(296,300), leaving the strip from x 296 to 300.
            var r = bounds;
            r.Left += borderRect.Left;
            r.Top += borderRect.Top;
            r.Right -= borderRect.Right;
            r.Bottom -= borderRect.Bottom;
            NativeMethods.ExcludeClipRect(hdc, r.Left - bounds.Left, r.Top - bounds.Top, r.Right - bounds.Left, r.Bottom - bounds.Top);
            using (var g = Graphics.FromHdc(hdc))
            {
                try
                {
                    g.Clear(ColorOptions.GetColor(Colors.ChannelBackgroundAndWindow));
                }
                catch
                {
                }
            }
            NativeMethods.ReleaseDC(Handle, hdc);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components;

        /// <summary>
        /// Borderless, outside the taskbar and positioned manually, so its placement is left to
        /// whoever shows it.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(284, 261);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PopupPinnedForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "PopupPinnedForm";
            ResumeLayout(false);
        }
    }
}
