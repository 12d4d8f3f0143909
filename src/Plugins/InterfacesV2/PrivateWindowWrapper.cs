/*
 * Describes the other party of a private window to plugins. The window name serves as the nick,
 * and the other details come from that server's user table. Results are empty, false or an empty
 * list when the window, server or user is missing.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using ZensaLix.Utils;

namespace ZensaLix.Plugins.InterfacesV2
{
    public class PrivateWindowWrapper : WindowWrapper, ZensaLix.Plugins.ApiV2.Interfaces.IPrivateWindow 
    {
        public PrivateWindowWrapper(string serverName, string windowName, string fullName) : base(serverName, windowName, fullName)
        {
        }

        /// <summary>
        /// Resolved on each read through the base FormWindow. It is null unless the server
        /// currently tracks a user keyed by the window name.
        /// </summary>
        private IRC.Core.User User => FormWindow == null || FormWindow.Server == null || !FormWindow.Server.Users.ContainsKey(WindowName)
                    ? null
                    : FormWindow.Server.Users[WindowName];

        public string Nick => WindowName;

        public string Ident => User == null ? string.Empty : User.Ident;

        public string Host => User == null ? string.Empty : User.Host;

        public string RealName => User == null ? string.Empty : User.RealName;

        public bool IsAway => User != null && User.IsAway;

        public ICollection GetChannels
        {
            get
            {
                var m_return = new List<ZensaLix.Plugins.ApiV2.Interfaces.IChannel>();
                if (User == null)
                    return m_return;
                // Taken once into a local, so the lock and the loop use the same user object even
                // if a later read of User resolves differently.
                var m_user = User;
                lock (m_user.Channels.SyncRoot)
                {
                    foreach (var channel in m_user.Channels.Values)
                    {
                        m_return.Add(channel.ChannelWrapperv2);
                    }
                }
                return m_return;
            }
        }
    }
}
