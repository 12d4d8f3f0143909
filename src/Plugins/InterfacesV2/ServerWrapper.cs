/*
 * Presents one server connection to plugins: its state, limits reported by the server, user and
 * channel lists, raw sending, and connect or disconnect. Every member resolves the core server by
 * ServerName through LocalServer. When none is registered, a member returns a fixed fallback
 * (empty string, 0, false, UTC now, an empty collection, or null for Self) instead of throwing.
 * Collections handed out are built fresh on each read, wrapping core channels and users in their
 * v2 wrappers. Commands such as SendRaw, Connect and Disconnect do nothing while no server is
 * found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Utils;

namespace ZensaLix.Plugins.InterfacesV2
{
    public class ServerWrapper : WindowWrapper, ZensaLix.Plugins.ApiV2.Interfaces.IServer
    {
        public ServerWrapper(string serverName, string windowName, string fullName) : base(serverName, windowName, fullName)
        {
        }

        /// <summary>
        /// Looked up on every access, so it becomes null once the core server table no longer holds
        /// ServerName.
        /// </summary>
        private IRC.Core.Server LocalServer => Options.Options.MainForm.IrcCore.Servers.ContainsKey(ServerName) ? Options.Options.MainForm.IrcCore.Servers[ServerName] : null;

        public ICollection GetChannels
        {
            get
            {
                var m_return = new List<ZensaLix.Plugins.ApiV2.Interfaces.IChannel>();
                if (LocalServer != null)
                {
                    // Channels and GetChannels produce the same content; one is typed as
                    // ICollection, the other as a List of IChannel.
                    foreach (var t in LocalServer.GetChannels)
                    {
                        m_return.Add(t.ChannelWrapperv2);
                    }
                }
                return m_return;
            }
        }

        public List<ZensaLix.Plugins.ApiV2.Interfaces.IChannel> Channels
        {
            get
            {
                var m_return = new List<ZensaLix.Plugins.ApiV2.Interfaces.IChannel>();
                if (LocalServer != null)
                {
                    foreach (var t in LocalServer.GetChannels)
                    {
                        m_return.Add(t.ChannelWrapperv2);
                    }
                }
                return m_return;
            }
        }

        public ICollection GetUsers
        {
            get
            {
                var m_return = new List<ZensaLix.Plugins.ApiV2.Interfaces.IUser>();
                if (LocalServer != null)
                {
                    foreach (var t in LocalServer.GetUsers)
                    {
                        // Server-wide users have no channel here. Each one is wrapped in a new
                        // ChannelUser, built with a null second argument, to obtain its
                        // ChannelUserWrapperV2, and these objects are created again on every read.
                        m_return.Add(new ChannelUser(t, null).ChannelUserWrapperV2);
                    }
                }
                return m_return;
            }
        }

        public List<ZensaLix.Plugins.ApiV2.Interfaces.IUser> Users
        {
            get
            {
                var m_return = new List<ZensaLix.Plugins.ApiV2.Interfaces.IUser>();
                if (LocalServer != null)
                {
                    foreach (var t in LocalServer.GetUsers)
                    {
                        m_return.Add(new ChannelUser(t, null).ChannelUserWrapperV2);
                    }
                }
                return m_return;
            }
        }

        public string ConnectionId => LocalServer == null ? string.Empty : LocalServer.ConnectionId;

        public string Nick => LocalServer == null ? string.Empty : LocalServer.Nick;

        public string PrefNick => LocalServer == null ? string.Empty : LocalServer.PrefNick;

        /// <summary>
        /// Without a server, an empty string collection is returned so callers can enumerate it
        /// without a null check.
        /// </summary>
        public ICollection AlternativeNicks => LocalServer == null ? new System.Collections.ObjectModel.Collection<string>() : LocalServer.NickList;

        public string UserNick => LocalServer == null ? string.Empty : LocalServer.UserNick;

        public string RealName => LocalServer == null ? string.Empty : LocalServer.RealName;

        public string Host => LocalServer == null ? string.Empty : LocalServer.Host;

        /// <summary>
        /// 6667 stands in for the port when there is no server.
        /// </summary>
        public int Port => LocalServer == null ? 6667 : LocalServer.Port;

        /// <summary>
        /// IPAddress.None is the placeholder address when no server is found.
        /// </summary>
        public IPAddress HostIp => LocalServer == null ? IPAddress.None : LocalServer.HostIp;

        public TimeSpan Lag => LocalServer == null ? new TimeSpan(0) : LocalServer.Lag;

        public string Network => LocalServer == null ? string.Empty : LocalServer.Network;

        public string UserPrefix => LocalServer == null ? string.Empty : LocalServer.UserPrefix;

        public string UserPrefixChars => LocalServer == null ? string.Empty : LocalServer.UserPrefixChars;

        public string ChannelPrefix => LocalServer == null ? string.Empty : LocalServer.ChannelPrefix;

        public bool IsUsingSsl => LocalServer != null && LocalServer.IsUsingSsl;

        /// <summary>
        /// UTF-8 is the fallback encoding when no server is found.
        /// </summary>
        public Encoding Encoding => LocalServer == null ? Encoding.UTF8 : LocalServer.Encoding;

        public ICollection ChannelModesWithArgs
        {
            get
            {
                // Builds a new CsList by copying the server's entries one index at a time, so the
                // caller gets its own list. Without a server the list stays empty.
                var m_return = new CsList();
                if (LocalServer == null)
                    return m_return;
                for (int i = 0; i < LocalServer.ChannelModesWithArgs.Count; i++)
                {
                    m_return.Add(LocalServer.ChannelModesWithArgs[i]);
                }
                return m_return;
            }
        }

        public ICollection ChannelModesWithRequiredArgs
        {
            get
            {
                var m_return = new CsList();
                if (LocalServer == null)
                    return m_return;
                for (int i = 0; i < LocalServer.ChannelModesWithRequiredArgs.Count; i++)
                {
                    m_return.Add(LocalServer.ChannelModesWithRequiredArgs[i]);
                }
                return m_return;
            }
        }

        /// <summary>
        /// The core error value is cast to int, and 0 is reported when there is no server.
        /// LoginMethod below is handled the same way.
        /// </summary>
        public int Error => LocalServer == null ? 0 : (int) LocalServer.Error;

        public bool ConnectError => LocalServer != null && LocalServer.ConnectError;

        public bool Away => LocalServer != null && LocalServer.Away;

        public string AwayMessage => LocalServer == null ? string.Empty : LocalServer.AwayMessage;

        public DateTime IdleTime => LocalServer == null ? DateTime.UtcNow : LocalServer.IdleTime;

        public DateTime AwayTime => LocalServer == null ? DateTime.UtcNow : LocalServer.AwayTime;

        public int TopicLength => LocalServer == null ? 0 : LocalServer.TopicLength;

        public int BanLength => LocalServer == null ? 0 : LocalServer.BanLength;

        public bool ConnectionSuccess => LocalServer != null && LocalServer.ConnectionSuccess;

        public int ExceptLength => LocalServer == null ? 0 : LocalServer.ExceptLength;

        public int InviteLength => LocalServer == null ? 0 : LocalServer.InviteLength;

        public int QuietLength => LocalServer == null ? 0 : LocalServer.QuietLength;

        public string BanType => LocalServer == null ? string.Empty : LocalServer.BanType;

        /// <summary>
        /// Defaults to true without a server, unlike most boolean members here, which default to
        /// false.
        /// </summary>
        public bool UseGlobalQuitMessage => LocalServer == null || LocalServer.UseGlobalQuitMessage;

        public string QuitMessage => LocalServer == null ? string.Empty : LocalServer.QuitMessage;

        public int LoginMethod => LocalServer == null ? 0 : (int) LocalServer.LoginMethod;

        public string LastQuitMessage => LocalServer == null ? string.Empty : LocalServer.LastQuitMessage;

        public int DelayJoin => LocalServer == null ? 0 : LocalServer.DelayJoin;

        public int DelayBetweenJoins => LocalServer == null ? 0 : LocalServer.DelayBetweenJoins;

        public bool RegainNick
        {
            // Reads true without a server. A value set while no server is found is discarded.
            get => LocalServer == null || LocalServer.RegainNick;
            set
            {
                if (LocalServer != null)
                    LocalServer.RegainNick = value;
            }
        }

        public string ChannelModes => LocalServer == null ? string.Empty : LocalServer.ChannelModes;

        public string NetworkLabel => LocalServer == null ? string.Empty : LocalServer.NetworkLabel;

        public DateTime ConnectedAt => LocalServer == null ? DateTime.UtcNow : LocalServer.ConnectedAt;

        public string ExternalIp => LocalServer == null ? string.Empty : LocalServer.ExternalIp;

        public string ExternalHost => LocalServer == null ? string.Empty : LocalServer.ExternalHost;

        public string HostTarget => LocalServer == null ? string.Empty : LocalServer.HostTarget;

        public bool UseNetworkLabel => LocalServer != null && LocalServer.UseNetworkLabel;

        public bool IsReconnecting => LocalServer != null && LocalServer.IsReconnecting;

        public bool IsRegistered => LocalServer != null && LocalServer.IsRegistered;

        public bool IsLoggingOn => LocalServer != null && LocalServer.IsLoggingOn;

        public bool IsConnected => LocalServer != null && LocalServer.IsConnected;

        public bool IsConnecting => LocalServer != null && LocalServer.IsConnecting;

        public int ModesLength => LocalServer == null ? 0 : LocalServer.ModesLength;

        /// <summary>
        /// The difference between DateTime.UtcNow and ConnectedAt. For example, a ConnectedAt of
        /// 10:00 and a clock of 10:30 give 30 minutes. Without a server it is zero.
        /// </summary>
        public TimeSpan Uptime => LocalServer == null ? new TimeSpan(0) : DateTime.UtcNow.Subtract(LocalServer.ConnectedAt);

        public bool SendRaw(string data)
        {
            // Forwards to the core SendRaw with false and true as its extra arguments. Returns
            // false when there is no server, otherwise the core result.
            return LocalServer != null && LocalServer.SendRaw(data, false, true);
        }

        public bool SendRawData(byte[] data)
        {
            return LocalServer != null && LocalServer.SendRawData(data);
        }

        public bool SendFakeRaw(string data)
        {
            // Passes the line to the core SendFakeRaw, returning false when no server is found.
            return LocalServer != null && LocalServer.SendFakeRaw(data);
        }

        public ZensaLix.Plugins.ApiV2.Interfaces.IUser Self
        {
            get
            {
                if (LocalServer == null)
                    return null;
                // Uses the server's tracked entry for the current nick when there is one;
                // otherwise it builds a new core User for that nick on this server. Self is
                // therefore non-null whenever the server exists. Either way, the user is wrapped
                // in a new ChannelUser with a null second argument.
                return LocalServer.Users.ContainsKey(LocalServer.Nick)
                    ? new ChannelUserWrapper(new ChannelUser(LocalServer.Users[LocalServer.Nick], null))
                    : new ChannelUserWrapper(
                        new ChannelUser(new IRC.Core.User(LocalServer.Nick, LocalServer), null));
            }
        }

        public System.Collections.IDictionary ServerVariables
        {
            get
            {
                // Copied into a new dictionary with case-insensitive keys, so plugins can look
                // names up in any case. If the source holds two keys that differ only in case, Add
                // throws ArgumentException.
                IDictionary m_return = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (LocalServer == null)
                    return m_return;
                foreach (string serverVariablesKey in LocalServer.ServerVariables.Keys)
                {
                    m_return.Add(serverVariablesKey, LocalServer.ServerVariables[serverVariablesKey]);
                }

                return m_return;
            }
        }

        public System.Collections.IDictionary IRCv3Caps
        {
            get
            {
                // Maps each available capability name to its Enabled flag, with the same
                // case-insensitive keys and the same duplicate-key behaviour.
                IDictionary m_return = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                if (LocalServer == null)
                    return m_return;
                foreach (string capsAvailableKey in LocalServer.CapsAvailable.Keys)
                    m_return.Add(capsAvailableKey, LocalServer.CapsAvailable[capsAvailableKey].Enabled);
                return m_return;
            }
        }

        public void Disconnect()
        {
            // Without a server the call returns quietly instead of throwing. Connect below does
            // the same.
            if (LocalServer == null)
                return;
            LocalServer.Disconnect();
        }

        public void Connect()
        {
            if (LocalServer == null)
                return;
            LocalServer.Connect();
        }
    }
}
