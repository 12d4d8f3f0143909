/*
 * Shows a message box owned by the application's window handle. It adds right-aligned,
 * right-to-left reading options when that owner, or failing that the current UI culture, reads
 * right to left.
 */
using System.Globalization;
using System.Windows.Forms;

namespace ZensaLix
{
    public static class RtlAwareMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            MessageBoxOptions mbo = 0;
            IWin32Window owner = new WindowWrapper(Tools.GetWindowHandle());

            if (IsRightToLeft(owner))
            {
                mbo |= MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }

            return MessageBox.Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1, mbo);
        }

        private static bool IsRightToLeft(IWin32Window owner)
        {
            var control = owner as Control;

            // An owner that is a Control decides by its own RightToLeft setting; any other owner
            // falls back to the UI culture.
            return control != null
                ? control.RightToLeft == RightToLeft.Yes
                : CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
        }
    }
}
