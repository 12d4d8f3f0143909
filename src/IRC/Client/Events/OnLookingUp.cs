/*
 * Shows "looking up" with the server's host and port prefix in the server window, then calls
 * IrcClient.ConnectionChanged. Both run on the main form's UI thread, and nothing runs if the form
 * is missing or closing.
 */
using System;
using ZensaLix.GUI;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnLookingUp
    {
        internal static void IRCCore_OnLookingUp(object sender, EventArgs e)
        {
            if (Options.Options.MainForm == null || MainForm.IsClosing)
            {
                return;
            }

            if (Options.Options.MainForm.InvokeRequired)
            {
                // ReSharper disable once AccessToDisposedClosure
                Options.Options.MainForm.Invoke(new Action(() => { IRCCore_OnLookingUp(sender, e); }));
                return;
            }
            var server = (Server)sender;
            if (server == null)
            {
                return;
            }
            Scripting.Scripting.ClientMessage(string.Format(Language.LookingUp0, server.Host + ":" + server.PortPrefix), server.Name, false, false);
            IrcClient.ConnectionChanged(server);
        }
    }
}
