/*
 * Handles a user-mode report for the client. Plugins (v2, then v1) get the first say, then the
 * raw-event scripts keyed on the raw line's command token. Unless either eats the event, the
 * displays are refreshed and the mode string is printed.
 */
using System;
using ZensaLix.GUI;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.IRC.Core;
using ZensaLix.Options;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;

namespace ZensaLix.IRC.Client.Events
{
	internal static class OnUserModes
	{

        internal static void IRCCore_OnUserModes(Server server, User user, string modes, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            var eatdata = EatData.EatNone;

            eatdata = PluginHostv2.SendUserMode(server.ServerWrapperv2, modes, rawMessage, rawBytes, serverTime, Core.IRCv3.MessageTags.MessageTagsArray(messageTags), eatdata);
            eatdata = PluginHost.SendUserMode(server.ServerWrapper, modes, eatdata);

            if (eatdata == EatData.EatAll)
                return;
            
            var strSplit = rawMessage.Split(' ');
            var strSplit2 = IrcCore.GetMessage(rawMessage);
            // strSplit[1] is the second space-separated token of the raw line and is used as the
            // raw event name. LoopOnRaw returns the updated eat state.
            eatdata = OnRaw.LoopOnRaw(strSplit[1], eatdata, server, user, strSplit2, rawMessage, rawBytes, localTime, serverTime, serverStamp, messageTags, string.Empty, string.Empty);

            // Only EatText from the raw handlers is checked here, and it skips the refreshes as
            // well as the message.
            if (eatdata == EatData.EatText)
                return;

            var boldMode = Options.Options.BoldiFyText(modes);
            WindowControl.RefreshAllWindowTitles();
            WindowControl.RefreshNick();
            WindowControl.RefreshServer();
            Messages.Insert(null, string.Empty, String.Empty, String.Format(Language.YourUserModeIs0, boldMode), Options.Options.EventList[EventName.UserModes] == 1 ? server.Name : WindowControl.SelectedWindow,
                MessageType.MsgServer, ColorOptions.GetEventColor(EventNameColors.Mode), localTime);
        }
    }
}
