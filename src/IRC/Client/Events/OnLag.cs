/*
 * Refreshes the lag display for the Server that raised the event, on the main form's UI thread. It
 * does nothing while the form is missing or closing, or while the status bar is hidden.
 */
using System;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.Options;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnLag
    {
        internal static void IRCCore_OnLag(object sender, EventArgs e)
        {
            if (Options.Options.MainForm == null || MainForm.IsClosing || !Statusbar.MetaShowStatusbar)
            {
                return;
            }
            // Calls itself again through Invoke so the guard and refresh run on the form's thread.
            // The caller blocks until that call returns.
            if (Options.Options.MainForm.InvokeRequired)
            {
                // ReSharper disable once AccessToDisposedClosure
                Options.Options.MainForm.Invoke(new Action(() => { IRCCore_OnLag(sender, e); }));
                return;
            }

            var server = (Server)sender;
            if (server == null)
            {
                return;
            }
            WindowControl.RefreshLag(server);
        }
    }
}
