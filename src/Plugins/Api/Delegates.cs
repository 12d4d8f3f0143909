using System.Windows.Forms;

namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// Raw data received from a server. A handler may raise eatData to hide the line.
    /// </summary>
    public delegate void GetData(IServer server, string data, ref EatData eatData);

    /// <summary>
    /// Raw data about to be sent to a server.
    /// </summary>
    public delegate void SendData(IServer server, string data, ref EatData eatData);

    public delegate void UserQuit(IServer server, string quitMessage, ref EatData eatData);

    public delegate void UserNick(IServer server, string newNick, ref EatData eatData);

    public delegate void ServerNotice(IServer server, string notice, ref EatData eatData);

    public delegate void UserMode(IServer server, string mode, ref EatData eatData);

    public delegate void UserNotice(IServer server, IUser user, string notice, ref EatData eatData);

    public delegate void PrivateMessage(IServer server, IUser user, string message, ref EatData eatData);

    public delegate void Quit(IServer server, IUser user, string quitMessage, ref EatData eatData);

    public delegate void Nick(IServer server, IUser user, string newNick, ref EatData eatData);

    public delegate void UserMessage(IServer server, object window, string message, ref EatData eatData);

    public delegate void ChannelNotice(IServer server, IChannel channel, IUser user, string notice, ref EatData eatData);

    public delegate void Part(IServer server, IChannel channel, IUser user, string partMessage, ref EatData eatData);

    public delegate void Message(IServer server, IChannel channel, IUser user, string message, ref EatData eatData);

    public delegate void Mode(IServer server, IChannel channel, IUser user, string mode, ref EatData eatData);

    public delegate void Topic(IServer server, IChannel channel, IUser user, string newTopic, ref EatData eatData);

    public delegate void UserPart(IServer server, IChannel channel, string partMessage, ref EatData eatData);

    public delegate void Invite(IServer server, IChannel channel, IUser user, ref EatData eatData);

    public delegate void UserInvite(IServer server, IChannel channel, IUser user, ref EatData eatData);

    public delegate void Join(IServer server, IChannel channel, IUser user, ref EatData eatData);

    public delegate void UserJoin(IServer server, IChannel channel, ref EatData eatData);

    public delegate void Kick(IServer server, IChannel channel, IUser user, IUser fromUser, string kickReason, ref EatData eatData);

    public delegate void UserKick(IServer server, IChannel channel, IUser fromUser, string kickReason, ref EatData eatData);

    public delegate void Connect(IServer server);

    public delegate void Disconnect(IServer server);

    public delegate void Registered(IServer server);

    public delegate void OptionsChanged();

    public delegate void EditboxKeyDown(IServer server, object window, IEditbox editbox, KeyEventArgs e);

    public delegate void Menu(IServer server, object window, MenuType menuType, string text, ToolStripItemCollection menuItems);

    /// <summary>
    /// A command hooked with HookCommand was run; command still carries its slash.
    /// </summary>
    public delegate void Command(object window, string command, string args);

    /// <summary>
    /// An identifier hooked with HookCommand was evaluated; the handler sets result.
    /// </summary>
    public delegate void Identifier(IWindow window, string command, string[] args, ref string result);

    /// <summary>
    /// Raw bytes received from a server; a handler may replace e.Bytes.
    /// </summary>
    public delegate void RawData(object sender, RawDataArgs e);
}
