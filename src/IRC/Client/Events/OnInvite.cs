/*
 * Handles an INVITE line. v2 plugins are told first and legacy plugins second, and EatAll from
 * them ends the handler. The raw line then goes through OnRaw.LoopOnRaw. Unless suppressed, a bold
 * "invited" line is printed in the channel's window when it exists, or in the server window
 * otherwise.
 */
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Options;
using ChannelUserWrapper = ZensaLix.Plugins.InterfacesV2.ChannelUserWrapper;
using static ZensaLix.Plugins.PluginControl;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnInvite
    {
        #region IRCCore OnInvite

        internal static void IRCCore_OnInvite(Server server, string channelName, User user, string nick, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            var eatText = EatData.EatNone;

            // When the server has no channel stored under this name, a Channel is built for it so
            // the plugin call can still receive a channel wrapper.
            var channel = server.Channels.ContainsKey(channelName) ? server.Channels[channelName] : new Channel(server, channelName, string.Empty);
            eatText = PluginHostv2.SendUserInvitedToChannel(server.ServerWrapperv2, channel.ChannelWrapperv2.Name, new ChannelUserWrapper(new ChannelUser(user, channel)), eatText);
            // The legacy plugin receives the v2 result and can raise it, and only EatAll stops
            // before OnRaw.
            eatText = PluginHost.GetData(server.ServerWrapper, rawMessage, eatText);
            var fw = channelName + "¦" + server.Name;

            if (eatText == EatData.EatAll)
                return;

            var split = rawMessage.Split(' ');
            var text = IrcCore.GetMessage(rawMessage);

            // split[1] is the command field of a prefixed line, so ":bob!u@h INVITE me #chan"
            // gives "INVITE".
            eatText = OnRaw.LoopOnRaw(split[1], eatText, server, user, text, rawMessage, rawBytes, localTime, serverTime, serverStamp, messageTags, string.Empty, string.Empty);

            // The format fills in the inviter, the invited nick and the channel, each made bold,
            // in that order.
            if (eatText == EatData.EatNone)
                Messages.Insert(null, string.Empty, string.Empty, string.Format(Language.Invited1To2, Options.Options.BoldiFyText(user.Nick),
                    Options.Options.BoldiFyText(nick), Options.Options.BoldiFyText(channelName)), WindowControl.GetFormWindow(fw) != null ? fw : server.Name, MessageType.MsgServer, -1, localTime);
        }

        #endregion 
    }
}
