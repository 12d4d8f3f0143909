/*
 * Thirteen plain argument classes carry the data of connection-level events, each pairing the
 * IServer involved with that event's details. Every constructor copies its parameters straight
 * into properties with no checks, so nulls and empty strings pass through unchanged. Server and
 * most details are get-only. EatData, the Bytes and Data payloads and MessageSentArgs.Message have
 * public setters, so code holding an instance can replace those values after construction. The raw
 * and tag-bearing classes share one shape: message text, raw text, RawBytes as a string, server
 * time and a tag dictionary.
 */
using System;
using System.Collections.Generic;
using ZensaLix.Plugins.ApiV2.Enumerators;
using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.ApiV2.Arguments.Connection
{
    /// <summary>
    /// Arguments of the Connect event.
    /// </summary>
    public class ConnectArgs
    {
        /// <summary>
        /// Stores both references as given; Server then stays fixed for the object's lifetime,
        /// while EatData can be swapped later through its setter.
        /// </summary>
        public ConnectArgs(IServer server, EatData eatData)
        {
            this.Server = server;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ConnectFailure event.
    /// </summary>
    public class ConnectFailureArgs
    {
        /// <summary>
        /// message is kept exactly as passed, so a null or empty failure text reaches readers of
        /// Message unchanged.
        /// </summary>
        public ConnectFailureArgs(IServer server, string message, EatData eatData)
        {
            this.Server = server;
            this.Message = message;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public string Message { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ConnectionLogonSuccess event.
    /// </summary>
    public class ConnectionLogonSuccessArgs
    {
        /// <summary>
        /// Holds only the server: unlike the connect and disconnect args, this class has no
        /// EatData.
        /// </summary>
        public ConnectionLogonSuccessArgs(IServer server)
        {
            this.Server = server;
        }

        public IServer Server { get; }
    }

    /// <summary>
    /// Arguments of the Disconnect event.
    /// </summary>
    public class DisconnectArgs
    {
        public DisconnectArgs(IServer server, EatData eatData)
        {
            this.Server = server;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the MessageSent event.
    /// </summary>
    public class MessageSentArgs
    {
        /// <summary>
        /// Of the six values, only Message and EatData can change after construction, so a replaced
        /// text still travels with the original Target, Command and MessageType.
        /// </summary>
        public MessageSentArgs(IServer server, string target, string message, string command, MessageType messageType, EatData eatData)
        {
            this.Server = server;
            this.Target = target;
            this.Message = message;
            this.Command = command;
            this.MessageType = messageType;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public string Target { get; }

        public string Message { get; set; }

        public string Command { get; }

        public MessageType MessageType { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the RawBytesReceived event.
    /// </summary>
    public class RawBytesReceivedArgs
    {
        /// <summary>
        /// The array reference is stored, not copied, so later writes to the caller's array show
        /// through Bytes, and writes through Bytes show in the caller's array.
        /// </summary>
        public RawBytesReceivedArgs(IServer server, byte[] bytes)
        {
            this.Server = server;
            this.Bytes = bytes;
        }

        public IServer Server { get; }

        /// <summary>
        /// Assigning a new array replaces the reference for later readers of this instance only;
        /// the array first passed in is left as it was.
        /// </summary>
        public byte[] Bytes { get; set; }
    }

    /// <summary>
    /// Arguments of the RawBytesSent event.
    /// </summary>
    public class RawBytesSentArgs
    {
        public RawBytesSentArgs(IServer server, byte[] bytes)
        {
            this.Server = server;
            this.Bytes = bytes;
        }

        public IServer Server { get; }

        public byte[] Bytes { get; set; }
    }

    /// <summary>
    /// Arguments of the RawServerEventReceived event.
    /// </summary>
    public class RawServerEventReceivedArgs
    {
        /// <summary>
        /// Numeric is kept as a string, and RawBytes is a string here, unlike the byte[] of
        /// RawBytesReceivedArgs.
        /// </summary>
        public RawServerEventReceivedArgs(IServer server, string numeric, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.Numeric = numeric;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            // The dictionary is stored by reference: the property has no setter, but entries can
            // still be added or removed through IDictionary, and those changes are shared with the
            // caller.
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public string Numeric { get; }

        public string Message { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        /// <summary>
        /// DateTime is a value type, so this is a copy of what was passed, including its Kind.
        /// </summary>
        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ServerErrorMessage event.
    /// </summary>
    public class ServerErrorMessageArgs
    {
        /// <summary>
        /// Same shape as RawServerEventReceivedArgs without Numeric; messageTags is likewise shared
        /// by reference.
        /// </summary>
        public ServerErrorMessageArgs(IServer server, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public string Message { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ServerPingReceived event.
    /// </summary>
    public class ServerPingReceivedArgs
    {
        /// <summary>
        /// Mirrors ServerErrorMessageArgs field for field; only the class itself tells a ping apart
        /// from an error message.
        /// </summary>
        public ServerPingReceivedArgs(IServer server, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public string Message { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ServerPongPreceived event.
    /// </summary>
    public class ServerPongReceivedArgs
    {
        /// <summary>
        /// Also mirrors ServerErrorMessageArgs field for field, so code that reads one of these
        /// classes reads the others the same way.
        /// </summary>
        public ServerPongReceivedArgs(IServer server, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.Message = message;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public string Message { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the StringDataReceived event.
    /// </summary>
    public class StringDataReceivedArgs
    {
        /// <summary>
        /// Data is settable, so a rewritten string, or a null one, can replace the received text
        /// for later readers of this instance.
        /// </summary>
        public StringDataReceivedArgs(IServer server, string data)
        {
            this.Server = server;
            this.Data = data;
        }

        public IServer Server { get; }

        public string Data { get; set; }
    }

    /// <summary>
    /// Arguments of the StringDataSent event.
    /// </summary>
    public class StringDataSentArgs
    {
        /// <summary>
        /// Same as StringDataReceivedArgs, with no EatData, so only the string itself can be
        /// swapped after construction.
        /// </summary>
        public StringDataSentArgs(IServer server, string data)
        {
            this.Server = server;
            this.Data = data;
        }

        public IServer Server { get; }

        public string Data { get; set; }
    }
}
