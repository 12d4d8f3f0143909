/*
 * Describes a server window and its connection to v2 plugins: nicks and identity, address and
 * port, limits and mode tables, state flags, and methods to send data, connect and disconnect. As
 * an IWindow it also has the editbox, text view and command methods, and every IWindow reaches its
 * server through IWindow.Server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// A server window and its connection.
    /// </summary>
    public interface IServer : IWindow
    {
        /// <summary>
        /// Channels and users come both as untyped collections and as typed lists, as in IChannel.
        /// </summary>
        ICollection GetChannels { get; }
        List<IChannel> Channels { get; }
        ICollection GetUsers { get; }
        List<IUser> Users { get; }
        string ConnectionId { get; }
        string Nick { get; }
        string PrefNick { get; }
        ICollection AlternativeNicks { get; }
        string UserNick { get; }
        string RealName { get; }
        string Host { get; }
        int Port { get; }
        IPAddress HostIp { get; }
        TimeSpan Lag { get; }
        string Network { get; }
        string UserPrefix { get; }
        string UserPrefixChars { get; }
        string ChannelPrefix { get; }
        bool IsUsingSsl { get; }
        Encoding Encoding { get; }
        ICollection ChannelModesWithArgs { get; }
        ICollection ChannelModesWithRequiredArgs { get; }
        int Error { get; }
        bool ConnectError { get; }
        bool Away { get; }
        string AwayMessage { get; }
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
        bool RegainNick { get; set; }
        string ChannelModes { get; }
        string NetworkLabel { get; }
        DateTime ConnectedAt { get; }
        string ExternalIp { get; }
        string ExternalHost { get; }
        string HostTarget { get; }
        bool UseNetworkLabel { get; }
        bool IsReconnecting { get; }
        bool IsRegistered { get; }
        bool IsLoggingOn { get; }
        bool IsConnected { get; }
        bool IsConnecting { get; }
        int ModesLength { get; }
        TimeSpan Uptime { get; }
        /// <summary>
        /// Data goes out as a string through SendRaw or as bytes through SendRawData; each send
        /// reports a bool.
        /// </summary>
        bool SendRaw(string data);
        bool SendRawData(byte[] data);
        bool SendFakeRaw(string data);
        /// <summary>
        /// The connected user itself, seen through the same IUser shape as any other user.
        /// </summary>
        IUser Self { get; }
        IDictionary ServerVariables { get; }
        IDictionary IRCv3Caps { get; }
        /// <summary>
        /// Disconnect and Connect return nothing; a plugin can follow the outcome through
        /// IsConnecting, IsConnected and the host's connection events.
        /// </summary>
        void Disconnect();
        void Connect();
    }
}
