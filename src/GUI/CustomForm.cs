using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Base of the program's own forms: the saved windows, the chat windows and the small dialogs.
    /// The dark mode colours come from DarkModeForm.
    /// </summary>
    internal class CustomForm : DarkModeForm
    {
        /// <summary>
        /// Brings a minimized or maximized form back to its normal state.
        /// </summary>
        internal void Restore()
        {
            WindowState = FormWindowState.Normal;
        }
    }
}
