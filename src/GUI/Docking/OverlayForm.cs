/*
 * A borderless form at 30% opacity that is shown over a docking target while docking. It is white
 * in dark mode and uses the active caption colour otherwise, and it lets mouse input fall through
 * to the windows beneath it.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using ZensaLix.Options;

#endregion Using Directives

namespace ZensaLix.GUI.Docking
{
    /// <summary>
    /// Simple form used to overlay the docking form while docking as a semi transparent indicator
    /// </summary>
    internal sealed class OverlayForm : Form
    {
        private const int WmNcHitTest = 0x84;
        private const int HtTransparent = -1;

        internal OverlayForm()
        {
            BackColor = ThemeColors.DarkModeEnabled ? System.Drawing.Color.White : System.Drawing.SystemColors.ActiveCaption;
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Overlay";
            Opacity = 0.3;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
        }

        /// <summary>
        /// Every WM_NCHITTEST (0x84) is answered with HTTRANSPARENT (-1), so Windows hands
        /// hit-testing to the window underneath; all other messages go to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg != WmNcHitTest) 
            {
                base.WndProc(ref m);
                return;
            }
            m.Result = new IntPtr(HtTransparent);
        }
    }
}
