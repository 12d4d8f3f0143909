/*
 * Updates a channel's window after a user's prefixed channel nick changes. It swaps the entry in
 * the dock treebar, then renames the nick in the nicklist and dock manager, and refreshes the
 * window title.
 */
using ZensaLix.GUI;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Client.Events {
    static class OnPrefixChanged {

        internal static void IRCCore_OnPrefixChanged(Server server, Channel channel, ChannelUser targetUser, string prevChannelNick) {
            FormWindow channelWindow = WindowControl.GetFormWindow(channel.Name + "¦" + server.Name);
            if (channelWindow == null) return;
            // The treebar is updated before the nicklist check, so it stays current even for a
            // window without a nicklist.
            Options.Options.MainForm.DockManager.Treebar.RemoveUser(channelWindow.Name, prevChannelNick);
            Options.Options.MainForm.DockManager.Treebar.AddUser(channelWindow.Name, new[] { targetUser.ChannelNick }, server.UserPrefix);
            if (channelWindow.Nicklist == null) return;
            channelWindow.Nicklist.RenameNick(prevChannelNick, targetUser.ChannelNick);
            Options.Options.MainForm.DockManager.RenameNick(prevChannelNick, targetUser.ChannelNick, channelWindow);
            WindowControl.RefreshChannelWindowTitle(channelWindow);
        }
    }
}
