using System.Collections;
using System.Collections.Generic;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Plugins.Api;

namespace ZensaLix.Plugins.Interfaces
{
    /// <summary>
    /// A channel as the legacy plugins see it. Made once per Channel and read live from it.
    /// </summary>
    public class ChannelWrapper : IChannel
    {
        private readonly Channel channel;

        internal ChannelWrapper(Channel channel)
        {
            this.channel = channel;
        }

        public string Name => channel.Name;

        public string Topic => channel.Topic;

        public IServer Server => channel.Server == null ? null : channel.Server.ServerWrapper;

        public ICollection GetUsers
        {
            get
            {
                var users = new List<IUser>();
                foreach (ChannelUser channelUser in channel.Users.Values)
                {
                    users.Add(channelUser.UserWrapper);
                }
                return users;
            }
        }
    }
}
