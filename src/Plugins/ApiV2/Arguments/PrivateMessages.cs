/*
 * Holds the argument objects for seven message events that carry no channel: action, CTCP, CTCP
 * reply, normal and notice messages, server notices and wallops. All seven share one layout,
 * filled one for one by the constructor. That layout is server, user, a text field, the raw line
 * as two strings, server time, a tag dictionary and EatData. The notice classes name the text
 * field Notice, and the others call it Message. Only EatData can be reassigned after construction.
 */
using System;
using System.Collections.Generic;
using ZensaLix.Plugins.ApiV2.Enumerators;
using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.ApiV2.Arguments.PrivateMessages
{
    /// <summary>
    /// Arguments of the PrivateActionMessage event.
    /// </summary>
    public class PrivateActionMessageArgs
    {
        /// <summary>
        /// Arguments are stored without checks or copies. A null message or an empty tag dictionary
        /// is kept exactly as passed. MessageTags exposes the caller's own dictionary, so edits
        /// made by one handler show up for any other code holding it.
        /// </summary>
        public PrivateActionMessageArgs(IServer server, IUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.User = user;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public IUser User { get; }

        public string Message { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// The one writable property; a handler sets it after the constructor has run. The change
        /// lands on this shared instance, so a caller that passes the same object to several
        /// handlers in turn sees the last value written.
        /// </summary>
        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the PrivateCtcpMessage event.
    /// </summary>
    public class PrivateCtcpMessageArgs
    {
        /// <summary>
        /// Message holds whatever text the caller passes, because this constructor does not strip
        /// or split it.
        /// </summary>
        public PrivateCtcpMessageArgs(IServer server, IUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.User = user;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public IUser User { get; }

        public string Message { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the PrivateCtcpReplyMessage event.
    /// </summary>
    public class PrivateCtcpReplyMessageArgs
    {
        /// <summary>
        /// Has the same fields, in the same order, as PrivateCtcpMessageArgs. Both classes declare
        /// no base type and neither derives from the other, so an instance cannot be passed where
        /// PrivateCtcpMessageArgs is expected.
        /// </summary>
        public PrivateCtcpReplyMessageArgs(IServer server, IUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.User = user;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public IUser User { get; }

        public string Message { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the PrivateNormalMessage event.
    /// </summary>
    public class PrivateNormalMessageArgs
    {
        /// <summary>
        /// The constructor does no trimming, so leading and trailing spaces in message survive into
        /// Message.
        /// </summary>
        public PrivateNormalMessageArgs(IServer server, IUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.User = user;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public IUser User { get; }

        public string Message { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the PrivateNoticeMessage event.
    /// </summary>
    public class PrivateNoticeMessageArgs
    {
        /// <summary>
        /// Uses the name Notice for the text, but the parameter order matches the message classes.
        /// Because notice and rawMessage are both strings, swapping them at a call site would still
        /// compile.
        /// </summary>
        public PrivateNoticeMessageArgs(IServer server, IUser user, string notice, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.User = user;
            this.Notice = notice;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public IUser User { get; }

        public string Notice { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ServerNoticeMessage event.
    /// </summary>
    public class ServerNoticeMessageArgs
    {
        /// <summary>
        /// Same fields as PrivateNoticeMessageArgs. user is taken as given, and nothing here
        /// requires it to be non-null.
        /// </summary>
        public ServerNoticeMessageArgs(IServer server, IUser user, string notice, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.User = user;
            this.Notice = notice;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public IUser User { get; }

        public string Notice { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ServerWallopsMessage event.
    /// </summary>
    public class ServerWallopsMessageArgs
    {
        /// <summary>
        /// Wallops text is stored in Message, not Notice.
        /// </summary>
        public ServerWallopsMessageArgs(IServer server, IUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.User = user;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public IUser User { get; }

        public string Message { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }
}
