/*
 * Holds the data of channel events for the second plugin API, one class per event. Each
 * constructor stores its arguments as given, with no checks, so a null argument stays null in its
 * property. Every property is read-only except EatData, which a handler can set, as the ref
 * EatData parameter allows in the Plugins.Api delegates.
 */
using System;
using System.Collections.Generic;
using ZensaLix.Plugins.ApiV2.Enumerators;
using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.ApiV2.Arguments.Channel
{
    /// <summary>
    /// Arguments of the ChannelInvite event.
    /// </summary>
    public class ChannelInviteArgs
    {
        /// <summary>
        /// Like UserInvitedToChannelArgs and unlike the other classes here, this takes the channel
        /// as a name string together with its IServer rather than as an IChannel.
        /// </summary>
        public ChannelInviteArgs(IServer server, string channel, IChannelUser user, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.Channel = channel;
            this.User = user;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            // The tag dictionary is stored by reference, so later changes made by the caller show
            // through MessageTags.
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public string Channel { get; }

        public IChannelUser User { get; }

        public string RawMessage { get; }

        /// <summary>
        /// RawBytes is a string, not a byte array like RawDataArgs.Bytes.
        /// </summary>
        public string RawBytes { get; }

        /// <summary>
        /// ServerTime is a plain DateTime; its kind and time zone are whatever the caller passed.
        /// </summary>
        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// EatData starts as the value passed in; a handler can change it.
        /// </summary>
        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelJoin event.
    /// </summary>
    public class ChannelJoinArgs
    {
        /// <summary>
        /// The same five trailing arguments, rawMessage through eatData, close every constructor
        /// here except UserInvitedToChannelArgs.
        /// </summary>
        public ChannelJoinArgs(IChannel channel, IChannelUser user, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        /// <summary>
        /// IChannel and IChannelUser here come from the ApiV2 interfaces namespace, not from the
        /// Plugins.Api types of similar names.
        /// </summary>
        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelKick event.
    /// </summary>
    public class ChannelKickArgs
    {
        /// <summary>
        /// This takes two IChannelUser values, user before fromUser; they share a type, so swapping
        /// them at a call site still compiles.
        /// </summary>
        public ChannelKickArgs(IChannel channel, IChannelUser user, IChannelUser fromUser, string kickReason, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.FromUser = fromUser;
            this.KickReason = kickReason;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public IChannelUser FromUser { get; }

        public string KickReason { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelPart event.
    /// </summary>
    public class ChannelPartArgs
    {
        /// <summary>
        /// partMessage, rawMessage and rawBytes are three strings in a row, so their order at a
        /// call site is not checked by the compiler.
        /// </summary>
        public ChannelPartArgs(IChannel channel, IChannelUser user, string partMessage, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.PartMessage = partMessage;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string PartMessage { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelTopic event.
    /// </summary>
    public class ChannelTopicArgs
    {
        /// <summary>
        /// newTopic, rawMessage and rawBytes are likewise three strings in a row; swapping them
        /// compiles but stores the wrong text.
        /// </summary>
        public ChannelTopicArgs(IChannel channel, IChannelUser user, string newTopic, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.NewTopic = newTopic;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string NewTopic { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the UserInvitedToChannel event.
    /// </summary>
    public class UserInvitedToChannelArgs
    {
        /// <summary>
        /// This class has no raw message, raw bytes, server time or tags, so a handler gets only
        /// the server, channel name, user and EatData.
        /// </summary>
        public UserInvitedToChannelArgs(IServer server, string channel, IChannelUser user, EatData eatData)
        {
            this.Server = server;
            this.Channel = channel;
            this.User = user;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public string Channel { get; }

        public IChannelUser User { get; }

        /// <summary>
        /// As in the other classes, EatData is the one settable property.
        /// </summary>
        public EatData EatData { get; set; }
    }
}
