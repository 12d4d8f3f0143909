/*
 * Refreshes how a user is shown in every channel of this server whose user list holds the nick,
 * after an away report. It re-adds the user's tree entry and repaints the channel's nick list if
 * one is open.
 */
namespace ZensaLix.IRC.Client.Events
{
    internal static class OnAway
    {
        internal static void IRCCore_OnAway(Core.Server server, Core.User user, string nick, bool status, string rawMessage)
        {
            foreach (Core.Channel.Channel channel in server.Channels.Values)
            {
                if (channel.Users.ContainsKey(nick))
                {
                    string chanName = channel.Name + "¦" + server.Name;
                    // The entry is removed and re-added with the server's prefix list, keyed by
                    // channel and server name joined with '¦'.
                    Options.Options.MainForm.DockManager.Treebar.RemoveUser(chanName, channel.Users[nick].ChannelNick);
                    Options.Options.MainForm.DockManager.Treebar.AddUser(chanName, new[] { channel.Users[nick].ChannelNick }, server.UserPrefix);
                    GUI.Controls.NicklistBox listbox = WindowControl.GetListBox(chanName);
                    if (listbox != null)
                    {
                        listbox.Invalidate();
                    }
                }
            }
        }
    }
}
