/*
 * Moves keyboard focus to the menu strip when a mouse click activates it and it can take focus but
 * doesn't have it, then continues normal message handling.
 */
using System.Windows.Forms;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls
{
    internal sealed class CustomMenuStrip : MenuStrip
    {
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WindowsMessages.WM_MOUSEACTIVATE && CanFocus && !Focused)
                Focus();
            base.WndProc(ref m);
        }
    }
}
