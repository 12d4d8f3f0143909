/*
 * Handles a KICK that removes the client's own nick (server.Nick) from a channel. Plugins see it
 * first and can eat it entirely. Then the ON KICK before-event scripts run and may halt the
 * default text. After that come, in order, the tip and sound, the window's kicked state, the kick
 * notice and the ON KICK after-event scripts. The eat state flows through every stage: EatAll
 * stops at once, EatText hides only the client's own notices, and later stages read it to fill
 * $halted. When rejoin-on-kick is on, the channel is joined again at the end.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using ZensaLix.GUI;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using static ZensaLix.Utils.Enums;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using static ZensaLix.Plugins.PluginControl;

namespace ZensaLix.IRC.Client.Events
{
    using Scripting = ZensaLix.IRC.Scripting.Scripting;

    internal static class OnUserKick
    {
        internal static void IRCCore_OnUserKick(Server server, Channel channel, User user, string kickReason, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            var eatdata = EatData.EatNone;
            // The plugin host gets the current eat state and returns the new one. The user wrapper
            // passed is the one the server finds again by nick, not the one on the incoming user
            // object.
            eatdata = PluginHost.SendUserKick(server.ServerWrapper, channel.ChannelWrapper, server.FindUser(user.Nick).UserWrapper, kickReason, eatdata);

            if (eatdata == EatData.EatAll) return;

            // Window titles join channel and server with "¦", so "#chat" on "srv1" gives
            // "#chat¦srv1". The same key is used below to find, toggle, clear and remove the
            // channel window.
            var strWindowTitle = String.Concat(channel.Name, "¦", server.Name);
            var strUser = user.Mask;
            // Holds the FullPath of the script whose entry fired last, so further consecutive
            // entries from that same script are skipped.
            string lastScript = string.Empty;

            #region Script Events - ON KICK
            //oBeforeEvents
            if (Scripting.Events)
            {
                for (var i = 0; i < Scripting.OnBeforeEvents.Count; i++)
                {
                    var sEvent = Scripting.OnBeforeEvents[i];
                    string strLevel;
                    // TriggerParams[0] is the access level, [1] the event name and [2] the window
                    // parameter. An entry must name KICK, pass Grouping.CheckGroup and pass the
                    // level check against the user's mask, which also yields strLevel.
                    if (!lastScript.Equals(sEvent.FullPath, StringComparison.OrdinalIgnoreCase) && sEvent.TriggerParams != null 
                        && sEvent.TriggerParams[1].Equals("KICK", StringComparison.OrdinalIgnoreCase)
                        && Grouping.CheckGroup(sEvent)
                        && UserAccessLevels.CheckAccessLevel(sEvent.TriggerParams[0], strUser, out strLevel))
                    {
                        // NotHalted entries skip once anything has eaten the event. NotMe and Me
                        // filter on whether user's nick equals the client's nick, ignoring case.
                        // OnlyOps skips only when the client is listed in the channel without op;
                        // if the client's nick is absent from the list, the entry still runs.
                        if (sEvent.NotHalted && eatdata != EatData.EatNone) continue;
                        if (sEvent.NotMe && user.Nick.Equals(server.Nick, StringComparison.OrdinalIgnoreCase)) continue;
                        if (sEvent.Me && !user.Nick.Equals(server.Nick, StringComparison.OrdinalIgnoreCase)) continue;
                        if (sEvent.OnlyOps && (channel.Users.ContainsKey(server.Nick) && !channel.Users[server.Nick].IsOp)) continue;

                        // The window parameter is evaluated in this event's context before it is
                        // matched against the channel name.
                        var windowName = Scripting.EvalParameter(sEvent.TriggerParams[2], sEvent.FullPath, channel, user, server, strWindowTitle, kickReason, rawMessage, rawBytes);

                        string strMatch;
                        if (Tokens.IsWindowTok(WindowType.Channel, channel.Name, windowName, out strMatch))
                        {
                            // Recorded only after the window matches, so an entry that fails the
                            // window test does not block later entries from the same script.
                            lastScript = sEvent.FullPath;
                            var htOptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            htOptions.Add("$knick", server.Nick);
                            // Tells the script whether plugins or an earlier script already ate
                            // the event.
                            htOptions.Add("$halted", eatdata == EatData.EatNone ? "$false" : "$true");
                            htOptions.Add("$ulevel", strLevel);
                            // The level loses its leading plus signs, so "+5" becomes "5".
                            htOptions.Add("$clevel", sEvent.TriggerParams[0].TrimStart('+'));
                            htOptions.Add("$msgtags", messageTags);
                            // Added only when the server supplied a time stamp; the value is that
                            // time as whole Unix seconds.
                            if (serverStamp)
                            {
                                htOptions.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                            }

                            // The first two arrays drop empty tokens, so the reason "bye  now"
                            // gives ["bye","now"]. The later plain splits keep them, giving
                            // ["bye","","now"].
                            bool bok = Scripting.OnBeforeEvent(new Script(sEvent), "KICK", user, channel, server, channel.Name + "¦" + server.Name,
                                kickReason.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                kickReason.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), kickReason.Split(' '), htOptions, new List<ModeParser.ModesStruct>(), eatdata != EatData.EatNone);

                            // Only the first script that returns true turns EatNone into EatText.
                            // EatAll is never set here, so scripts can hide the client's text but
                            // cannot stop the window updates that follow.
                            if (eatdata == EatData.EatNone && bok)
                                eatdata = EatData.EatText;
                        }
                    }
                }
            }
            #endregion

            // The tip and sound appear only when neither plugins nor scripts ate the event.
            if (eatdata == EatData.EatNone)
            {
                if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.ChannelKick] == 1)
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.Kick + Environment.NewLine + server.Network,
                        String.Format(Language._0HasKickedYouFrom12, user.Nick, channel.Name, kickReason), server.Name, TipsItem.ChannelKick, user.Mask, server);

                Highlights.PlayEventSound(SoundEvent.Kick, string.Empty, null);
            }

            var friendlyName = Options.Options.BoldiFyText(channel.Name);

            // fWin is null when no window exists for the channel; the status and session-log steps
            // are then skipped.
            FormWindow fWin = WindowControl.GetFormWindow(strWindowTitle);
            if (fWin != null)
            {
                fWin.ChannelStatus = ChannelStatus.Kicked;
                if (Logging.UseSessions)
                    Logging.SessionClose(fWin);
            }
            // Toggling and clearing run for every kick that gets this far, before KeepOpen decides
            // whether the window stays.
            WindowControl.ToggleActive(strWindowTitle);
            WindowControl.ClearChannel(fWin);

            // With KeepOpen off the window is removed, so the notice goes to the server window
            // (server.Name). With it on, the notice goes into the kept channel window.
            if (!General.KeepOpen)
            {
                WindowControl.RemoveWindow(strWindowTitle);
                if (eatdata != EatData.EatText)
                {
                    var boldNick = Options.Options.BoldiFyText(user.Nick);
                    Messages.Insert(null, String.Empty, String.Empty, String.Format(Language.YouWereKickedFrom0By12, friendlyName, boldNick, kickReason + "\u000F"),
                        server.Name, MessageType.MsgServer, ColorOptions.GetEventColor(EventNameColors.Kick), localTime);
                }
            }
            else if (eatdata != EatData.EatText)
            {
                var boldNick = Options.Options.BoldiFyText(user.Nick);
                Messages.Insert(null, String.Empty, String.Empty, String.Format(Language.YouWereKickedBy01, boldNick, kickReason),
                    strWindowTitle, MessageType.MsgServer, ColorOptions.GetEventColor(EventNameColors.Kick), localTime);
            }

            #region Script Events - ON KICK
            //oEvents
            if (Scripting.Events)
            {
                // Reset so the after-event pass applies the same-script skip afresh.
                lastScript = string.Empty;
                for (var i = 0; i < Scripting.OnEvents.Count; i++)
                {
                    var sEvent = Scripting.OnEvents[i];
                    string strLevel;
                    if (!lastScript.Equals(sEvent.FullPath, StringComparison.OrdinalIgnoreCase)
                        && sEvent.TriggerParams != null && sEvent.TriggerParams[1].Equals("KICK", StringComparison.OrdinalIgnoreCase)
                        && Grouping.CheckGroup(sEvent)
                        && UserAccessLevels.CheckAccessLevel(sEvent.TriggerParams[0], strUser, out strLevel))
                    {
                        if (sEvent.NotHalted && eatdata != EatData.EatNone) continue;
                        if (sEvent.NotMe && user.Nick.Equals(server.Nick, StringComparison.OrdinalIgnoreCase)) continue;
                        if (sEvent.Me && !user.Nick.Equals(server.Nick, StringComparison.OrdinalIgnoreCase)) continue;
                        if (sEvent.OnlyOps && (channel.Users.ContainsKey(server.Nick) && !channel.Users[server.Nick].IsOp)) continue;

                        var windowName = Scripting.EvalParameter(sEvent.TriggerParams[2], sEvent.FullPath, channel, user, server, strWindowTitle, kickReason, rawMessage, rawBytes);

                        string strMatch;
                        if (Tokens.IsWindowTok(WindowType.Channel, channel.Name, windowName, out strMatch))
                        {
                            lastScript = sEvent.FullPath;
                            var htOptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            htOptions.Add("$knick", server.Nick);
                            // eatdata carries the before-event scripts' result, so $halted here
                            // reflects them as well as the plugins.
                            htOptions.Add("$halted", eatdata == EatData.EatNone ? "$false" : "$true");
                            htOptions.Add("$ulevel", strLevel);
                            htOptions.Add("$clevel", sEvent.TriggerParams[0].TrimStart('+'));
                            htOptions.Add("$msgtags", messageTags);
                            if (serverStamp)
                            {
                                htOptions.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                            }

                            long eventId;
                            // Each after-event takes the next id from the shared Scripting.EventId
                            // counter. Once the counter stands at long.MaxValue - 1, the id is 0
                            // and the counter is not advanced.
                            if (Scripting.EventId != long.MaxValue - 1)
                                eventId = ++Scripting.EventId;
                            else
                                eventId = 0;

                            // Unlike OnBeforeEvent, the result is not read, so after-event scripts
                            // cannot change eatdata or prevent the rejoin.
                            Scripting.OnEvent(new Script(sEvent), "KICK", eventId, string.Empty, user, channel, server, channel.Name + "¦" + server.Name,
                                kickReason.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                kickReason.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), kickReason.Split(' '), htOptions,
                                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), 
                                new List<string>(), new List<Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                        }
                    }
                }
            }
            #endregion

            #region Rejoin
            // Reached whenever the event was not eaten entirely; EatText alone does not stop the
            // rejoin.
            if (!General.RejoinKick)
                return;

            // Rejoin if user isn't cancelling
            Scripting.ClientMessage(String.Format(Language.Rejoining0, friendlyName), WindowControl.CheckWindow(strWindowTitle) ? strWindowTitle : server.Name,
                false, eatdata != EatData.EatNone || !Messages.ShowJoined);
            // The rejoin notice goes to the channel window if it still exists, otherwise to the
            // server window. Its last argument is true when the event was eaten or
            // Messages.ShowJoined is off.
            IrcClient.Join(channel.Name, server);
            #endregion
        }
    }
}
