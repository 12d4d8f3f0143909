/*
 * Holds the argument objects for six events whose classes carry no channel: nick changes, quits,
 * user mode changes, notify online and offline, and script signals. Each constructor copies its
 * parameters one for one into properties and does no checks. Null strings, a null dictionary or a
 * default DateTime therefore pass through unchanged. Every property is get-only except EatData,
 * which a handler may reassign.
 */
using System;
using System.Collections.Generic;
using ZensaLix.Plugins.ApiV2.Enumerators;
using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.ApiV2.Arguments.Contextless
{
    /// <summary>
    /// Arguments of the Nick event.
    /// </summary>
    public class NickArgs
    {
        /// <summary>
        /// The constructor stores references as given. messageTags is not copied, so MessageTags is
        /// the caller's own dictionary, and an edit made through it changes it for every holder.
        /// rawBytes arrives as a string, not a byte array.
        /// </summary>
        public NickArgs(IServer server, IUser user, string newNick, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.User = user;
            this.NewNick = newNick;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public IUser User { get; }

        public string NewNick { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        /// <summary>
        /// Settable, unlike the other properties, so a handler can change it after construction.
        /// Because the class is a reference type, the new value is visible through every reference
        /// to this instance.
        /// </summary>
        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the NotifyUserOffline event.
    /// </summary>
    public class NotifyUserOfflineArgs
    {
        /// <summary>
        /// Carries no raw line, server time or tags, only the server, the user and EatData.
        /// </summary>
        public NotifyUserOfflineArgs(IServer server, IUser user, EatData eatData)
        {
            this.Server = server;
            this.User = user;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public IUser User { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the NotifyUserOnline event.
    /// </summary>
    public class NotifyUserOnlineArgs
    {
        /// <summary>
        /// SignedOnTime is a value-type DateTime, so it can never be null; an absent time can only
        /// show up as some DateTime value such as default(DateTime).
        /// </summary>
        public NotifyUserOnlineArgs(IServer server, IUser user, DateTime signedOnTime, EatData eatData)
        {
            this.Server = server;
            this.User = user;
            this.SignedOnTime = signedOnTime;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public IUser User { get; }

        public DateTime SignedOnTime { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the Quit event.
    /// </summary>
    public class QuitArgs
    {
        /// <summary>
        /// Same layout as NickArgs, with quitMessage in place of newNick. quitMessage is stored as
        /// given, null or empty included.
        /// </summary>
        public QuitArgs(IServer server, IUser user, string quitMessage, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.User = user;
            this.QuitMessage = quitMessage;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public IUser User { get; }

        public string QuitMessage { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the ScriptSignalEvent event.
    /// </summary>
    public class ScriptSignalEventArgs
    {
        /// <summary>
        /// The only class here with neither a server nor a user: a signal name and its text, plus
        /// the settable EatData.
        /// </summary>
        public ScriptSignalEventArgs(string signal, string text, EatData eatData)
        {
            this.Signal = signal;
            this.Text = text;
            this.EatData = eatData;
        }

        public string Signal { get; }

        public string Text { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the UserMode event.
    /// </summary>
    public class UserModeArgs
    {
        /// <summary>
        /// Has a server but no user, and mode is kept as a single string exactly as passed.
        /// </summary>
        public UserModeArgs(IServer server, string mode, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, EatData eatData)
        {
            this.Server = server;
            this.Mode = mode;
            this.RawMessage = rawMessage;
            this.RawBytes = rawBytes;
            this.ServerTime = serverTime;
            this.MessageTags = messageTags;
            this.EatData = eatData;
        }

        public IServer Server { get; }

        public string Mode { get; }

        public string RawMessage { get; }

        public string RawBytes { get; }

        public DateTime ServerTime { get; }

        public IDictionary<string, string> MessageTags { get; }

        public EatData EatData { get; set; }
    }
}
