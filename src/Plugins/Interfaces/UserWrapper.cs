/*
 * Presents a ChannelUser to plugins as IUser, mostly forwarding the user's identity, channel
 * status and activity values. Window and Editbox find the user's private window through
 * WindowControl. GetChannels copies the user's channel list into plugin channel wrappers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Plugins.Api;

namespace ZensaLix.Plugins.Interfaces
{
    public class UserWrapper : IUser
    {
        private readonly ChannelUser channelUser;

        public UserWrapper(ChannelUser channelUser)
        {
            this.channelUser = channelUser;
        }

        public string Nick => channelUser.Nick;

        public IWindow Window
        {
            get
            {
                // A user with no server has no private window to look up, so null is returned.
                if (channelUser.Server == null) { return null; }
                // The private window key is the character with code 2, then the nick, ¦ and the
                // server name; for nick bob on server net that is \x0002bob¦net. Editbox builds
                // the same key, so both reach the same window.
                var window = WindowControl.GetFormWindow($"\x0002{channelUser.Nick}¦{channelUser.Server.Name}");
                return window?.WindowWrapper;
            }
        }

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
                // Locks the user's Channels collection through its SyncRoot while copying, so the
                // enumeration sees a stable set. The caller gets a new list, and the lock is
                // released on return.
                lock (channelUser.User.Channels.SyncRoot)
                {
                    var myChannels = new List<IChannel>();
                    foreach (Channel channel in channelUser.User.Channels.Values)
                    {
                        myChannels.Add(channel.ChannelWrapper);
                    }
                    return myChannels;
                }
            }
        }

        public IEditbox Editbox
        {
            get
            {
                if (channelUser.Server == null) { return null; }
                var window = WindowControl.GetFormWindow($"\x0002{channelUser.Nick}¦{channelUser.Server.Name}");
                return window == null ? null : new EditboxWrapper(window.Editbox);
            }
        }
    }
}
