/*
 * Defines what a plugin can reach from the host: events to subscribe to, the active window, option
 * sets, collections of servers, windows and variables, and calls that evaluate text, send
 * commands, raw lines or notices, and hook commands.
 */
using System;
using System.Collections;

namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// The host handed to every plugin: its events, windows, servers and commands.
    /// </summary>
    public interface IPluginHost
    {
        /// <summary>
        /// Of these events, only OnGetData through OnUserJoin and OnSendData pass a ref EatData;
        /// the rest, such as OnMenu, OnConnect, OnCommand, OnIdentifier and OnRawData, give a
        /// handler no EatData to set.
        /// </summary>
        event Menu OnMenu;
        event Connect OnConnect;
        event Disconnect OnDisconnect;
        event Registered OnRegistered;
        event OptionsChanged OnOptionsChanged;
        event EditboxKeyDown OnEditboxKeyDown;
        event GetData OnGetData;
        event UserNotice OnUserNotice;
        event ChannelNotice OnChannelNotice;
        event ServerNotice OnServerNotice;
        /// <summary>
        /// In six of the seven plain and User pairs, such as OnPart and OnUserPart, the User
        /// delegate drops the IUser the plain one takes (for kicks the user, while fromUser stays);
        /// OnInvite and OnUserInvite have the same parameter list.
        /// </summary>
        event Part OnPart;
        event UserPart OnUserPart;
        event Message OnMessage;
        event PrivateMessage OnPrivateMessage;
        event Mode OnMode;
        event UserMode OnUserMode;
        event Invite OnInvite;
        event UserInvite OnUserInvite;
        event Quit OnQuit;
        event UserQuit OnUserQuit;
        event Nick OnNick;
        event UserNick OnUserNick;
        event UserMessage OnUserMessage;
        event Topic OnTopic;
        event Kick OnKick;
        event UserKick OnUserKick;
        event Join OnJoin;
        event UserJoin OnUserJoin;
        event Command OnCommand;
        event Identifier OnIdentifier;
        event SendData OnSendData;
        event RawData OnRawData;
        object ActiveWindow { get; }
        IWindow ActiveIWindow { get; }
        IntPtr MainWindowHandle { get; }
        IMessagesOptions MessagesOptions { get; }
        IEditboxOptions EditboxOptions { get; }
        /// <summary>
        /// These collections are non-generic, so their element types are not fixed by this
        /// interface and items must be cast.
        /// </summary>
        ICollection GetServers { get; }
        ICollection GetWindows { get; }
        ICollection GetVariables { get; }
        string Evaluate(object window, string text, string parameters);
        bool SendCommand(object window, string command, string args);
        bool NotifyUser(object window, string message);
        bool NotifyUser(IServer server, string message);
        bool NotifyUser(IChannel channel, string message);
        bool NotifyUser(IUser user, string message);
        bool NotifyUser(string message);
        bool HookCommand(IPlugin plugin, string command, string helpSyntax, string description);
        bool UnHookCommand(IPlugin plugin, string command);
        bool SendRaw(IServer server, string data);
        bool SendRawData(IServer server, byte[] data);
        bool SendFakeRaw(IServer server, string data);
        string Uptime(int type);
        string SystemUptime(int type);
        string ConfigFolder { get; }
        string ProgramFolder { get; }
    }
}
