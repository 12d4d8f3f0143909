/*
 * Five argument holders pass channel message events to handlers. Each takes a channel, the sending
 * channel user, the message text, the raw line as two strings, a server time, a tag dictionary and
 * an EatData value. Constructors copy every argument into its property unchanged and make no
 * checks, so nulls and empty strings reach handlers exactly as given. Only EatData, in every
 * class, and Message, in ChannelNormalMessageArgs, can be reassigned afterwards; everything else
 * is fixed once the object is built.
 */
using System;
using System.Collections.Generic;
using ZensaLix.Plugins.ApiV2.Enumerators;
using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.ApiV2.Arguments.ChannelMessages
{
    /// <summary>
    /// Arguments of the ChannelActionMessage event.
    /// </summary>
    public class ChannelActionMessageArgs
    {
        /// <summary>
        /// Assignments follow the parameter list one to one, with no trimming or copying, so the
        /// channel, user and tag dictionary are the very instances the caller passed.
        /// </summary>
        public ChannelActionMessageArgs(IChannel channel, IChannelUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string Message { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// A public setter makes EatData the one value a handler can change on this holder, and any
        /// later reader of the same instance sees the last value written.
        /// </summary>
        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelCtcpMessage event.
    /// </summary>
    public class ChannelCtcpMessageArgs
    {
        public ChannelCtcpMessageArgs(IChannel channel, IChannelUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string Message { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        /// <summary>
        /// The caller's dictionary is stored by reference. The get-only property stops it being
        /// replaced, but if the passed instance accepts writes, entries changed through it are
        /// visible to everyone holding that dictionary.
        /// </summary>
        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelCtcpReplyMessage event.
    /// </summary>
    public class ChannelCtcpReplyMessageArgs
    {
        public ChannelCtcpReplyMessageArgs(IChannel channel, IChannelUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string Message { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        /// <summary>
        /// DateTime is a value type and this property has no setter, so the stored time cannot
        /// change after construction.
        /// </summary>
        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelNormalMessage event.
    /// </summary>
    public class ChannelNormalMessageArgs
    {
        /// <summary>
        /// The parameter is named channelUser here, yet it fills User just as user does in the
        /// other message holders.
        /// </summary>
        public ChannelNormalMessageArgs(IChannel channel, IChannelUser channelUser, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = channelUser;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        /// <summary>
        /// Unlike every other message holder here, Message has a setter, so a handler can replace
        /// the text. Later readers of the same instance get the new text, while RawMessage stays as
        /// it was passed.
        /// </summary>
        public string Message { get; set; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ChannelNoticeMessage event.
    /// </summary>
    public class ChannelNoticeMessageArgs
    {
        /// <summary>
        /// The text arrives as notice and is exposed as Notice rather than Message, so code
        /// handling several of these holders cannot read the text under one shared property name.
        /// </summary>
        public ChannelNoticeMessageArgs(IChannel channel, IChannelUser user, string notice, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Channel = channel;
            this.User = user;
            this.Notice = notice;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IChannel Channel { get; }

        public IChannelUser User { get; }

        public string Notice { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }
}
