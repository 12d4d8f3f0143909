/*
 * Shows a message box owned by the topmost form. With dark mode on it uses the themed Popup2
 * dialog; otherwise it uses the standard MessageBox, with right-to-left layout when the UI culture
 * reads right to left.
 */
namespace ZensaLix.GUI.Controls
{
    using System.Windows.Forms;
    using System.Globalization;
    using ZensaLix.Options;

    using Options = ZensaLix.Options;

    internal static class RtlAwareBox
    {
        internal static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Uses the form that GetTopForm returns for the main form as the owner.
            return Show(MainForm.GetTopForm(Options.Options.MainForm), text, caption, buttons, icon);
        }

        internal static DialogResult Show(Form form, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(form, text, caption, buttons, icon, false);
        }

        internal static DialogResult Show(Form form, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool cancel)
        {
            DialogResult result;

            if (ThemeColors.DarkModeEnabled)
            {
                // The dialog is disposed once ShowDialog returns its result.
                using (var popup = new Popup2(form, caption, text, buttons, icon, cancel))
                {
                    result = popup.ShowDialog(MainForm.GetTopForm(form));
                }

                return result;
            }
            else
            {
                var opts = (MessageBoxOptions)0;
                if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                {
                    opts |= MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
                }

                // When cancel is set, the second button is the default, so Enter picks it, for
                // example No in a YesNo box.
                var dlgButton = cancel ? MessageBoxDefaultButton.Button2 : MessageBoxDefaultButton.Button1;

                return MessageBox.Show(MainForm.GetTopForm(form), text, caption, buttons, icon, dlgButton, opts);
            }
        }
    }
}
