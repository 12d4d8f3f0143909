/*
 * Gives plugins a read-only view of an IRC user, reading each value from the wrapped User on every
 * access.
 */
using System.Collections;
using System.Collections.Generic;
using ZensaLix.IRC.Core;
using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.InterfacesV2
{
    public class UserWrapper : IUser
    {
        private readonly User user;

        internal UserWrapper(User user)
        {
            this.user = user;
        }

        public string Nick => user.Nick;
        public string Ident => user.Ident;
        public string Host => user.Host;
        public string RealName => user.RealName;
        public int NickColor => user.NickColor;
        public bool IsAway => user.IsAway;

        /// <summary>
        /// Builds a fresh list of the user's channel wrappers while holding the channel table's
        /// SyncRoot lock, so callers get a copy they can iterate without locking.
        /// </summary>
        public ICollection GetChannels
        {
            get
            {
                var channels = new List<IChannel>();
                lock (user.Channels.SyncRoot)
                    foreach (var chan in user.Channels.Values)
                        channels.Add(chan.ChannelWrapperv2);
                return channels;
            }
        }
    }
}
