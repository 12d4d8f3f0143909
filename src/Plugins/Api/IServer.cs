/*
 * Describes a server connection to a plugin: its nicks, address, state flags and limits, with
 * calls to send lines, look up users and channels, and connect or disconnect.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;

namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// A server connection as a plugin sees it.
    /// </summary>
    public interface IServer
    {
        ICollection GetChannels { get; }
        ICollection GetUsers { get; }
        string ConnectionId { get; }
        string Nick { get; }
        string PrefNick { get; }
        string PrefNick2 { get; }
        string UserNick { get; }
        string RealName { get; }
        string Host { get; }
        int Port { get; }
        IPAddress HostIP { get; }
        TimeSpan Lag { get; }
        string Network { get; }
        string UserPrefix { get; }
        string UserPrefixChars { get; }
        string ChannelPrefix { get; }
        bool IsUsingSSL { get; }
        Encoding Encoding { get; }
        IEditbox Editbox { get; }
        IWindow Window { get; }
        /// <summary>
        /// Both mode lists are non-generic ICollections, so the caller has to know and cast their
        /// element type.
        /// </summary>
        ICollection ChannelModesWithArgs { get; }
        ICollection ChannelModesWithRequiredArgs { get; }
        int Error { get; }
        bool ConnectError { get; }
        bool Away { get; }
        string AwayMessage { get; }
        /// <summary>
        /// IdleTime and AwayTime are DateTime values, not a TimeSpan like Lag.
        /// </summary>
        DateTime IdleTime { get; }
        DateTime AwayTime { get; }
        int TopicLength { get; }
        int BanLength { get; }
        bool ConnectionSuccess { get; }
        int ExceptLength { get; }
        int InviteLength { get; }
        int QuietLength { get; }
        string BanType { get; }
        bool UseGlobalQuitMessage { get; }
        string QuitMessage { get; }
        int LoginMethod { get; }
        string LastQuitMessage { get; }
        int DelayJoin { get; }
        int DelayBetweenJoins { get; }
        /// <summary>
        /// RegainNick is the only member of this interface a plugin can set.
        /// </summary>
        bool RegainNick { get; set; }
        string ChannelModes { get; }
        string NetworkLabel { get; }
        DateTime ConnectedAt { get; }
        string ExternalIp { get; }
        string ExternalHost { get; }
        string HostTarget { get; }
        bool UseNetworkLabel { get; }
        /// <summary>
        /// Connection state comes as five separate flags; nothing in this interface makes them
        /// exclusive, so test the one needed instead of inferring it from another.
        /// </summary>
        bool IsReconnecting { get; }
        bool IsRegistered { get; }
        bool IsLoggingOn { get; }
        bool IsConnected { get; }
        bool IsConnecting { get; }
        int ModesLength { get; }
        string Name { get; }
        string Uptime(int type);
        /// <summary>
        /// These three send methods and Uptime match the IPluginHost methods of the same names,
        /// minus their IServer argument.
        /// </summary>
        bool SendRaw(string data);
        bool SendRawData(byte[] data);
        bool SendFakeRaw(string data);
        IUser FindUser(string text);
        IChannel FindChannel(string name);
        void Disconnect();
        void Connect();
    }
}
