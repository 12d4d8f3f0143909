using System;
// ReSharper disable once RedundantUsingDirective
using System.Linq;
using ZensaLix.GUI;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Client.Events
{
    /// <summary>
    /// Handles a NAMES reply for a channel by adding the listed users to the channel's nicklist,
    /// the dock panels and the treebar.
    /// </summary>
    internal static class OnNames
    {
        #region OnNames

        /// <summary>
        /// Event triggered when NAMES list is received from the IRC server.
        /// </summary>
        /// <param name="server">Server details</param>
        /// <param name="user">Sender user</param>
        /// <param name="channel">Channel details</param>
        /// <param name="names">NAMES list in the channel</param>
        /// <param name="rawMessage">Raw unparsed IRC message</param>
        /// <param name="serverTime">IRCv3 Message timestamp. If server supports server-time spec</param>
        /// <param name="serverStamp">Is the message timestamp contain timestamp from server.</param>
        /// <param name="messageTags">IRCv3 Message tags</param>
        internal static void IRCCore_OnNames(
         Server server, User user, Channel channel, string names, string rawMessage, DateTime serverTime, bool serverStamp, string messageTags)
        {
            // Channel windows are keyed as channel name + '¦' + server name. If no window is open
            // for that key, the reply is dropped.
            FormWindow formWindow = WindowControl.GetFormWindow(channel.Name + '¦' + server.Name);

            if (formWindow == null) { return; }

            // Get the names
            var nicknames = names.Split(' ');
            var needToRefreshNick = false;

            // If our own nick is in the list, its current entry is removed first, because the add
            // below will include it again. Only the first match counts.
            for (int i = 0; i < nicknames.Length; i++)
            {
                if (Strings.Compare(IrcCore.StripPrefixfromNick(nicknames[i], server), server.Nick, true))
                {
                    needToRefreshNick = true;
                    formWindow.Nicklist.RemoveNick(server.Nick);
                    Options.Options.MainForm.DockManager.RemoveNick(server.Nick, formWindow);
                    Options.Options.MainForm.DockManager.Treebar.RemoveUser(formWindow.Name, server.Nick);
                    break;
                }
            }

            // The whole list goes in with prefixes intact, our own nick included.
            formWindow.Nicklist.AddNick(nicknames);
            Options.Options.MainForm.DockManager.AddNick(nicknames, formWindow);
            Options.Options.MainForm.DockManager.Treebar.AddUser(channel.Name + '¦' + server.Name, nicknames, server.UserPrefix);

            // RefreshNick runs only when our own nick was found and re-added.
            if (needToRefreshNick) { WindowControl.RefreshNick(); }
        }
        #endregion
    }
}
