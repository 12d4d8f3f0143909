/*
 * Exposes one channel member to plugins through the ApiV2 IChannelUser interface by forwarding
 * each property to the wrapped ChannelUser. Nothing is cached, so every read reflects the core
 * object at that moment. GetChannels also walks the member's underlying User and returns every
 * channel recorded for it as its v2 channel wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZensaLix.IRC.Core.Channel;

namespace ZensaLix.Plugins.InterfacesV2
{
    public class ChannelUserWrapper : ZensaLix.Plugins.ApiV2.Interfaces.IChannelUser
    {
        /// <summary>
        /// The wrapped member. Every member reads through it, so it must not be null.
        /// </summary>
        private readonly ChannelUser channelUser;

        public ChannelUserWrapper(ChannelUser channelUser)
        {
            this.channelUser = channelUser;
        }

        public string Nick => channelUser.Nick;

        public string Ident => channelUser.Ident;

        public string Host => channelUser.Host;

        public string RealName => channelUser.RealName;

        public bool IsOperator => channelUser.IsOperator;

        public bool IsPOperator => channelUser.IsPOperator;

        public bool IsOwner => channelUser.IsOwner;

        public bool HasVoice => channelUser.HasVoice;

        public bool IsHalfOperator => channelUser.IsHalfOperator;

        public bool IsAway => channelUser.IsAway;

        public DateTime IdleTime => channelUser.IdleTime;

        public DateTime Joined => channelUser.Joined;

        public bool HasSpoken => channelUser.HasSpoken;

        public int NickColor => channelUser.NickColor;

        public string RgbNickColor => channelUser.RgbNickColor;
        
        public ICollection GetChannels
        {
            get
            {
                var m_return = new List<ZensaLix.Plugins.ApiV2.Interfaces.IChannel>();
                // The channel table is enumerated under its SyncRoot lock, so it cannot change
                // mid-loop when other code takes the same lock. The caller gets a new list it may
                // keep.
                lock (channelUser.User.Channels.SyncRoot)
                {
                    foreach (var channel in channelUser.User.Channels.Values)
                    {
                        m_return.Add(channel.ChannelWrapperv2);
                    }
                }
                return m_return;
            }
        }
    }
}
