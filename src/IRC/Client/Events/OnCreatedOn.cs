/*
 * Shows a channel's creation time. Plugins and raw script events see the line first. The text then
 * goes to the channel window, or to the server window when the channel is not joined. Everything
 * runs on the calling thread.
 */
namespace ZensaLix.IRC.Client.Events {
    using Options = ZensaLix.Options;
    using ZensaLix.GUI;
    using ZensaLix.IRC.Core;
    using ZensaLix.IRC.Core.IRCv3;
    using ZensaLix.Options;
    using static ZensaLix.Plugins.PluginControl;
    using static ZensaLix.Utils.Enums;
    using System;

    internal static class OnCreatedOn {
      internal static void IRCCore_OnCreatedOn(Server server, User user, string channelName, string createdOn, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags) {
        if(Options.Options.MainForm == null || MainForm.IsClosing) { return; }

        // The second space-separated word is the command or numeric; it keys both the plugin call
        // and the raw-event lookup.
        var rawArray = rawMessage.Split(' ');
        var ircMessage = IrcCore.GetMessage(rawMessage);

        var eat = EatData.EatNone;

        eat = PluginHostv2.SendRawServerEventReceived(server.ServerWrapperv2, rawArray[1], ircMessage, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eat);
        eat = PluginHost.GetData(server.ServerWrapper, rawMessage, eat);
        // EatAll stops before raw script events run; any lesser eat still lets them run but
        // suppresses the display below.
        if(eat == EatData.EatAll) { return; }

        eat = OnRaw.LoopOnRaw(rawArray[1], eat, server, user, ircMessage, rawMessage, rawBytes, localTime, serverTime, serverStamp, messageTags, string.Empty, string.Empty);
        // isNew is 1 for a channel not in server.Channels, which routes the text to the server
        // window. Otherwise the Mode event option decides, and a value of 2 is passed as the last
        // Insert argument.
        var isNew = !server.Channels.ContainsKey(channelName) ? 1 : Options.WindowOptions.ShowEvent(EventName.Mode, channelName, server.Network);
        if(eat != EatData.EatNone) { return; }

        // Channel window keys join the channel name and server name with '¦'.
        var sendWin = channelName + '¦' + server.Name;
        var ichannelName = Options.Options.BoldiFyText(channelName);
        var icreatedOn = Options.Options.BoldiFyText(createdOn);
        Messages.Insert(null, string.Empty, null, string.Format(Language.CreatedOn1, ichannelName, icreatedOn), isNew == 1 ? server.Name : sendWin, MessageType.MsgServer | MessageType.MsgNoHighlight, ColorOptions.GetEventColor(EventNameColors.Mode), localTime, EventName.Mode, isNew == 2);
      }
    }
}
