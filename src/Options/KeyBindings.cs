using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using System.Windows.Forms;

namespace ZensaLix.Options
{
    internal static class KeyBindings
    {
        /// <summary>
        /// Checks if KeyEventArgs match a Keyboard shortcut and executes its associated Command.
        /// </summary>
        /// <param name="e">KeyEventArgs having keypress information.</param>
        /// <param name="shortcutContext">Shortcut context.</param>
        internal static void Check(Form form, KeyEventArgs e, Shortcuts.ShortcutContext shortcutContext)
        {
            var sh = Shortcuts.FindCustomShortcut(e.KeyData, shortcutContext);
            // With no matching shortcut the event is left untouched, so normal key handling
            // continues.
            if (sh == null) return;
            e.Handled = true;
            // Suppressing the key press keeps the matched keys from also reaching the focused
            // control as typed input.
            e.SuppressKeyPress = true;
            Scripting.ExecuteAlias(sh.Command,WindowControl.SelectedWindow);
        }
    }
}
