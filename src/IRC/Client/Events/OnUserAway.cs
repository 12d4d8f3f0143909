/*
 * Handles an away reply from the server. The v1 plugin host is called first, then the status-bar
 * nick colour is updated for the active server, then the v2 plugin host and the raw-event scripts
 * run, and finally a tip and a line go to the away output window. Returning EatAll from the first
 * host stops everything. After LoopOnRaw, any non-EatNone value suppresses the tip and message,
 * but the status-bar colour has already changed by then.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using static ZensaLix.Utils.Enums;
using ZensaLix.GUI;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using IrcCore = ZensaLix.IRC.Core.IrcCore;
using Date = ZensaLix.Utils.Date;
using EatData = ZensaLix.Utils.Enums.EatData;
using Channel = ZensaLix.IRC.Core.Channel.Channel;
using Server = ZensaLix.IRC.Core.Server;
using Strings = ZensaLix.Utils.Strings;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;
using Scripting = ZensaLix.IRC.Scripting.Scripting;

namespace ZensaLix.IRC.Client.Events
{
    static internal class OnUserAway
    {
        /// <summary>
        /// Event fired when User Away message is received
        /// </summary>
        /// <param name="server">Server this event came from</param>
        /// <param name="user">User this event came from</param>
        /// <param name="message">The message that was sent</param>
        /// <param name="rawMessage">The raw message</param>
        /// <param name="rawBytes">The raw bytes</param>
        /// <param name="localTime">The local time the message was received</param>
        /// <param name="serverTime">The time from the server</param>
        /// <param name="serverStamp">The server time stamp was available</param>
        /// <param name="messageTags">The raw message tags</param>
        internal static void IRCCore_OnUserAway(Server server, User user,
                                                string message, string rawMessage, string rawBytes, 
                                                DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            // This starts at EatNone, and each later stage receives the value the stage before it
            // returned.
            var eatMessage = EatData.EatNone;

            // call Plugin Host
            eatMessage = PluginControl.PluginHost.GetData(server.ServerWrapper, rawMessage, eatMessage);

            // Only the first plugin host can stop the method before the status bar is touched.
            if (eatMessage == EatData.EatAll)
                return;

            // Only a selected window belonging to this server changes the nick label, so replies
            // from other connections leave it as it is.
            var selectedWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            // The second token of the raw line is the command. When it is exactly "306" the label
            // takes colour 94; otherwise it goes back to the status bar's own foreground colour.
            if (selectedWindow != null && selectedWindow.Server == server)
                Options.Options.MainForm.Statusbar.NickLabel.ForeColor = Strings.Compare(rawMessage.Split(' ')[1], "306", false)
                    ? ColorOptions.GetColor(94)
                    : Options.Options.MainForm.Statusbar.ForeColor;

            // call Plugin Host v2
            var tagsArray = MessageTags.MessageTagsArray(messageTags);
            // Index 1 is the command token, which is used as the key for both the v2 host and the
            // raw-event scripts.
            var rawMessageArray = rawMessage.Split(' ');
            eatMessage = PluginControl.PluginHostv2.SendRawServerEventReceived(server.ServerWrapperv2, rawMessageArray[1], message, rawMessage, rawBytes, serverTime,
                                                                               tagsArray, eatMessage);
            // Raw-event scripts receive the value left by the v2 host and can raise or lower it.
            eatMessage = OnRaw.LoopOnRaw(rawMessageArray[1], eatMessage, server, user, message, rawMessage, rawBytes, localTime, serverTime, serverStamp, messageTags);

            // Any eat value stops the tip and the message here.
            if (eatMessage != EatData.EatNone)
                return;

            if (TipsOptions.UseTips
                && TipsOptions.TipsList[TipsItem.OtherAway] == 1)
                Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.Away + Environment.NewLine + server.Network, message,
                                    Options.Options.GetOutputWin(EventName.Away, server.Name), TipsItem.OtherAway, string.Empty, server);

            // A setting of 2 hides the away line, but the tip above has already been shown.
            if (Options.Options.EventList[EventName.Away] == 2)
                return;

            // The line uses the Whois event colour and goes to the window chosen for Away events.
            Messages.Insert(null, string.Empty, string.Empty, message,
                                 Options.Options.GetOutputWin(EventName.Away, server.Name), 
                                 MessageType.MsgServer, 
                                 ColorOptions.GetEventColor(EventNameColors.Whois), 
                                 localTime);
        }
    }
}
