/*
 * Adapts a client Server to the plugin IServer contract, so plugins see connection state, nicks
 * and limits, and can send, connect and disconnect through one wrapped object. Nearly every member
 * forwards straight to the wrapped Server. The collection properties and FindChannel turn core
 * channel and user objects into plugin wrappers, and Editbox and Window find the server's form
 * window by name through WindowControl. Only RegainNick can be written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Plugins.Api;

namespace ZensaLix.Plugins.Interfaces
{
    public class ServerWrapper : IServer
    {
        /// <summary>
        /// The wrapped server, set once by the constructor and read by every member.
        /// </summary>
        private readonly Server server;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="server">Server object to wrap as a plugin server.</param>
        internal ServerWrapper(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// Builds a new List on each read, holding the ChannelWrapper of every channel the server
        /// reports, so callers get plugin-side objects rather than core Channel instances.
        /// </summary>
        public ICollection GetChannels
        {
            get
            {
                var temp = new List<IChannel>();
                foreach (Channel channel in server.GetChannels)
                {
                    temp.Add(channel.ChannelWrapper);
                }
                return temp;
            }
        }

        public ICollection GetUsers
        {
            get
            {
                var temp = new List<IUser>();
                foreach (User user in server.GetUsers)
                {
                    // Each core User is wrapped in a fresh ChannelUser with a null second argument
                    // only to reach its UserWrapper, so every read returns newly built user
                    // wrappers.
                    temp.Add(new ChannelUser(user, null).UserWrapper);
                }
                return temp;
            }
        }

        public string ConnectionId => server.ConnectionId;

        public string Nick => server.Nick;

        public string PrefNick => server.PrefNick;

        public string PrefNick2 => server.PrefNick2;

        public string UserNick => server.UserNick;

        public string RealName => server.RealName;

        public string Host => server.Host;

        public int Port => server.Port;

        public IPAddress HostIP => server.HostIp;

        public TimeSpan Lag => server.Lag;

        public string Network => server.Network;

        public string UserPrefix => server.UserPrefix;

        public string UserPrefixChars => server.UserPrefixChars;

        public string ChannelPrefix => server.ChannelPrefix;

        public bool IsUsingSSL => server.IsUsingSsl;

        public Encoding Encoding => server.Encoding;

        /// <summary>
        /// The edit box is looked up under the server name followed by the ¦ character, which is a
        /// different key from the one Window uses. With no matching window the result is null;
        /// otherwise a new EditboxWrapper is made on each read.
        /// </summary>
        public IEditbox Editbox
        {
            get
            {
                var window = WindowControl.GetFormWindow($"{server.Name}¦");
                return window == null ? null : new EditboxWrapper(window.Editbox);
            }
        }

        public IWindow Window
        {
            get
            {
                // Looks up the window by the bare server name and returns its existing
                // WindowWrapper, or null if no window is registered under that name.
                var window = WindowControl.GetFormWindow(server.Name);
                return window?.WindowWrapper;
            }
        }

        public ICollection ChannelModesWithArgs => server.ChannelModesWithArgs;

        public ICollection ChannelModesWithRequiredArgs => server.ChannelModesWithRequiredArgs;

        /// <summary>
        /// Error and LoginMethod expose the server's enum values as plain ints, so plugins compare
        /// against the underlying numbers.
        /// </summary>
        public int Error => (int)server.Error;

        public bool ConnectError => server.ConnectError;

        public bool Away => server.Away;

        public string AwayMessage => server.AwayMessage;

        public DateTime IdleTime => server.IdleTime;

        public DateTime AwayTime => server.AwayTime;

        public int TopicLength => server.TopicLength;

        public int BanLength => server.BanLength;

        public bool ConnectionSuccess => server.ConnectionSuccess;

        public int ExceptLength => server.ExceptLength;

        public int InviteLength => server.InviteLength;

        public int QuietLength => server.QuietLength;

        public string BanType => server.BanType;

        public bool UseGlobalQuitMessage => server.UseGlobalQuitMessage;

        public string QuitMessage => server.QuitMessage;

        public int LoginMethod => (int)server.LoginMethod;

        public string LastQuitMessage => server.LastQuitMessage;

        public int DelayJoin => server.DelayJoin;

        public int DelayBetweenJoins => server.DelayBetweenJoins;

        /// <summary>
        /// The only writable member here; a plugin's set changes the wrapped server's setting
        /// directly.
        /// </summary>
        public bool RegainNick
        {
            get { return server.RegainNick; }
            set { server.RegainNick = value; }
        }

        public string ChannelModes => server.ChannelModes;

        public string NetworkLabel => server.NetworkLabel;

        public DateTime ConnectedAt => server.ConnectedAt;

        public string ExternalIp => server.ExternalIp;

        public string ExternalHost => server.ExternalHost;

        public string HostTarget => server.HostTarget;

        public bool UseNetworkLabel => server.UseNetworkLabel;

        public bool IsReconnecting => server.IsReconnecting;

        public bool IsRegistered => server.IsRegistered;

        public bool IsLoggingOn => server.IsLoggingOn;

        public bool IsConnected => server.IsConnected;

        public bool IsConnecting => server.IsConnecting;

        public int ModesLength => server.ModesLength;

        public string Name => server.Name;

        public string Uptime(int type)
        {
            return server.Uptime(type);
        }

        public bool SendRaw(string data)
        {
            // Plugins cannot choose the two extra flags: every raw send through this wrapper
            // passes false and true for them.
            return server.SendRaw(data, false, true);
        }

        public bool SendRawData(byte[] data)
        {
            return server.SendRawData(data);
        }

        public bool SendFakeRaw(string data)
        {
            return server.SendFakeRaw(data);
        }

        public IUser FindUser(string text)
        {
            return server.FindUser(text).UserWrapper;
        }

        public IChannel FindChannel(string name)
        {
            // A null or empty name returns null before the collection is touched. Otherwise
            // ContainsKey is checked before indexing, so an unknown name returns null.
            if (string.IsNullOrEmpty(name)) { return null; }
            return server.Channels.ContainsKey(name) ? server.Channels[name].ChannelWrapper : null;
        }

        /// <summary>
        /// Disconnect current server
        /// </summary>
        public void Disconnect()
        {
            server.Disconnect();
        }

        /// <summary>
        /// Connect to our server
        /// </summary>
        public void Connect()
        {
            server.Connect();
        }
    }
}
