using ZensaLix.GUI;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using static ZensaLix.Utils.Enums;
using Language = ZensaLix.Language;

namespace ZensaLix.IRC.Client.Events
{
    /// <summary>
    /// Reports a refused nickname and prompts for another.
    /// </summary>
    internal static class OnNickRetry
    {
        /// <summary>
        /// Event triggered when nickname change fail, happens when connecting by default.
        /// Collision Kill Nick, ERROR etc
        /// </summary>
        /// <param name="server">Server details</param>
        /// <param name="oldNick">The current nickname</param>
        /// <param name="newNick">The nickname AdiIRC's changing to</param>
        /// <param name="rawMessage">Raw unparsed IRC message</param>
        internal static void IRCCore_OnNickRetry(
            Server server, string oldNick, string newNick, string rawMessage)
        {
            // A null or empty newNick means there is no nick left to retry, so the user is asked
            // to type one. The message goes to the error output window for this server.
            Scripting.Scripting.ClientMessage(
                    string.IsNullOrEmpty(newNick)
                        ? Language.PleaseChangeYourNickTypeNickNewnick
                        : string.Format(Language.RetryingWith0, Options.Options.BoldiFyText(newNick)),
                    Options.Options.GetOutputWin(EventName.Error, server.Name), false, false);

            // Do they have the server console open?
            FormWindow formWindow = WindowControl.GetFormWindow(server.Name);
            // The editbox is pre-filled only when the server window and its editbox exist. The
            // caret goes to the end so the user types straight after the text.
            if (formWindow == null || formWindow.Editbox == null) { return; }
            formWindow.Editbox.Text = ZensaLix.Properties.Resources.Nick_;
            formWindow.Editbox.Select(formWindow.Editbox.Text.Length, 0);
        }
    }
}
