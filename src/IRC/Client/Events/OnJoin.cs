/*
 * Handles a JOIN seen on a channel. The join is first offered to the v2 plugin host and then the
 * v1 plugin host; the EatData value they return (pluginEvent) is the shared state that decides how
 * much output is suppressed. EatAll stops everything, and "before" scripts can raise EatNone to
 * EatText. After the nick list and tree bar are updated and before scripts run, the handler shows
 * a tip. When the joiner is us, it also plays a sound, prints a "now talking" notice and sends any
 * pending XDCC command. It then formats and prints the join line, sends auto-op or auto-voice
 * modes, and finally runs "on" scripts, each with a fresh event id.
 */
using System;
using System.Collections.Generic;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Classes = ZensaLix.IRC.Scripting.Classes;
using AutoUserControl = ZensaLix.Options.AutoUserControl;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnJoin
    {
        /***************************************************************************
        *  Event Name   : ON JOIN                                                  *
        *  Description  : Triggers when a user joins a channel.                    *
        ***************************************************************************/
        internal static void IRCCore_OnJoin(Server server, Core.Channel.Channel channel, Core.Channel.ChannelUser channelUser, User user, 
            string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            var pluginEvent = EatData.EatNone;
            // The joiner's channel entry is reused when present, otherwise a new ChannelUser is
            // wrapped; it is only used for the v2 plugin wrapper, while the v1 host gets the
            // channelUser argument.
            var chanUser = channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick] : new Core.Channel.ChannelUser(user, channel);

            // Each plugin host receives the current pluginEvent and returns the updated value, so
            // the v1 call below sees the v2 verdict.
            pluginEvent = PluginControl.PluginHostv2.SendJoin(channel.ChannelWrapperv2, chanUser.ChannelUserWrapperV2, rawMessage, rawBytes,
                serverTime, Core.IRCv3.MessageTags.MessageTagsArray(messageTags), pluginEvent);

            // Plugin System call
            pluginEvent = PluginControl.PluginHost.SendJoin(server.ServerWrapper, channel.ChannelWrapper, channelUser.UserWrapper, pluginEvent);
            // EatAll returns here, before the tree bar and nick list are touched, so an eaten join
            // leaves no trace in either.
            if (pluginEvent == EatData.EatAll)
                return;

            // The channel window key is the channel name, '¦' and the server name, e.g.
            // "#chat¦net".
            string windowName = channel.Name + "¦" + server.Name;
            string chan = Options.Options.BoldiFyText(channel.Name);
            string userMask = user.Mask; // get mask for scripts..
            // This holds the path of the last script that passed every check, so a script listed
            // again is skipped only while no other script has run since it.
            string lastCleanScript = string.Empty;

            // Set the message info
            MessageType messageType = MessageType.MsgServer;
            
            // Add user
            Options.Options.MainForm.DockManager.Treebar.AddUser(windowName, new string[] { channelUser.ChannelNick }, server.UserPrefix);
            // The nick list is null when no channel window exists, and then only the tree bar
            // receives the nick.
            NicklistBox nBox = WindowControl.GetListBox(windowName);
            if (nBox != null)
            {
                nBox.AddNick(new string[] { channelUser.ChannelNick });
                Options.Options.MainForm.DockManager.AddNick(new string[] { channelUser.ChannelNick }, nBox.FormWindow);
            }

            // Find any on join scripts
            if (Scripting.Scripting.Events)
            {
                // Filters are applied in order: duplicate, event name, group, access level,
                // halted, me/notme, onlyops, then the window match. TriggerParams[0] is the level,
                // [1] is the event name and [2] is the window pattern.
                for (int i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    CoreScript scpt = Scripting.Scripting.OnBeforeEvents[i];
                    string userLevel;
                    
                    // Scripts can be sent multiple events so make sure we arn't executing the same script multiple times
                    if (Strings.Compare(lastCleanScript, scpt.FullPath, true)) continue;

                    // Make sure script has trigger and event is join
                    if (scpt.TriggerParams == null || !Strings.Compare(scpt.TriggerParams[1], "JOIN", true)) continue;

                    // Check group
                    if (!Classes.Grouping.CheckGroup(scpt)) continue;
                    
                    // Check access level
                    if (!UserAccessLevels.CheckAccessLevel(scpt.TriggerParams[0], userMask, out userLevel)) continue;

                    // Check halted
                    if (scpt.NotHalted && pluginEvent != EatData.EatNone) continue;
                    
                    // Check notme
                    if (scpt.NotMe && Strings.Compare(user.Nick, server.Nick, true)) continue;
                    
                    // Check me
                    if (scpt.Me && !Strings.Compare(user.Nick, server.Nick, true)) continue;

                    // Check onlyops
                    if (scpt.OnlyOps && !(channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp)) continue;

                    // Trigger speed will be the channel
                    string triggerMatch = Scripting.Scripting.EvalParameter(scpt.TriggerParams[2], scpt.FullPath, 
                        channel, user, server, channel.Name + "¦" + server.Name, string.Empty, rawMessage, rawBytes);

                    // Check match
                    string matchValue;
                    // The evaluated pattern from TriggerParams[2] must match this channel's name,
                    // or the script is skipped.
                    if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, triggerMatch, out matchValue)) continue;
                    
                    // The path is recorded only after all checks pass, so a script that fails a
                    // check does not block a later entry for the same path.
                    lastCleanScript = scpt.FullPath;

                    // Create variable list
                    var userVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$halted", pluginEvent != EatData.EatNone ? "$true" : "$false"},
                        {"$ulevel", userLevel},
                        {"$clevel", scpt.TriggerParams[0].TrimStart('+')},
                        {"$msgtags", messageTags}
                    };
                    // $msgstamp is added only when the server supplied its own timestamp,
                    // converted to Unix time. $clevel strips leading '+', so "+5" becomes "5".
                    if (serverStamp)
                        userVariables.Add("$msgstamp", Date.DateToUnixTime(serverTime).ToString());

                    // The raw message is passed both split with empty entries removed and split on
                    // every single space, together with whether the event is already halted.
                    bool result = Scripting.Scripting.OnBeforeEvent(new Scripting.Script(scpt), "JOIN", 
                        user, channel, server, channel.Name + "¦" + server.Name, new string[0], 
                        rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), 
                        new string[0], rawMessage.Split(' '), rawBytes.Split(' '),
                        new string[0], userVariables, new List<ModeParser.ModesStruct>(), pluginEvent != EatData.EatNone);

                    // The first script that returns true raises EatNone to EatText. Later scripts
                    // then see $halted = $true, and those marked NotHalted are skipped.
                    if (pluginEvent == EatData.EatNone && result)
                    {
                        pluginEvent = EatData.EatText;
                    }
                }
            }
            
            // Check if it was us
            if (!Strings.Compare(channelUser.Nick, server.Nick, true))
            {
                #region Other User Joined
                // Check if we can display a tip
                if (TipsOptions.UseTips == true && TipsOptions.TipsList[TipsItem.ChannelJoin] == 1)
                {
                    // This tip is for another user joining; it is shown whatever pluginEvent is.
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.Join + Environment.NewLine + server.Network,
                        string.Format(Language._0HasJoinedChannel1, user.Nick, channel.Name), windowName, TipsItem.ChannelJoin, user.Mask, server);
                }
                #endregion
            }
            else
            {
                #region We Joined Channel
                // Check if we can display a tip
                if (TipsOptions.UseTips == true && TipsOptions.TipsList[TipsItem.ChannelJoin] == 1)
                {
                    // This tip is for our own join. MsgNoHighlight is then added to messageType so
                    // that our own join line does not highlight.
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.Join + Environment.NewLine + server.Network,
                        string.Format(Language.YouHaveJoinedChanne0, channel.Name), windowName, TipsItem.ChannelJoin, user.Mask, server);
                }

                // Set highlight
                messageType |= MessageType.MsgNoHighlight;

                // The sound and the "now talking" notice appear only when neither plugins nor
                // scripts ate the event; the last argument passed is !Messages.ShowJoined.
                if (pluginEvent == EatData.EatNone)
                {
                    // Notify user we are now talking / joined.
                    Highlights.PlayEventSound (SoundEvent.Join, string.Empty, null);
                    Messages.Insert (null, string.Empty, null, string.Format (Language.NowTalkingIn0, chan), windowName, 
                        MessageType.MsgClient | MessageType.MsgNoHighlight, ColorOptions.GetEventColor (EventNameColors.Join), 
                        localTime, EventName.Join, !Messages.ShowJoined);
                }

                // Check for any xdcc server command we need to send for this channel
                if (!string.IsNullOrEmpty(server.XdccCmmand))
                {
                    // A pending XDCC server command is sent on our join and then cleared, so a
                    // later join does not resend it.
                    server.SendRaw(server.XdccCmmand, true, true);
                    server.XdccCmmand = string.Empty;
                }
                #endregion
            }

            // The window title is refreshed on every join that was not eaten entirely, including
            // joins eaten as text.
            WindowControl.RefreshChannelWindowTitle(WindowControl.GetFormWindow(windowName));

            // Should we show join/parts anywhere?
            int showInWindow = WindowOptions.ShowEvent(EventName.Join, channel.Name, server.Network);

            // showInWindow is a setting from WindowOptions.ShowEvent. A value of 1 sends the
            // fallback line to the server's status window, and 2 is passed as the final flag to
            // Messages.Insert.
            if (pluginEvent == EatData.EatNone) // are we eating the output?
            {

                // The full form is Language.Joins2 filled with the bold nick, ident@host and the
                // bold channel.
                string nick = Options.Options.BoldiFyText(channelUser.Nick);
                string snickfull = string.Format("{0}@{1}", channelUser.Ident, channelUser.Host);
                string strJoin = string.Format(Language.Joins2, nick, snickfull, chan);

                // Do we want to display short joins
                if (Messages.ShortJoinsParts)
                {
                    // The short form is "Joins: nick", plus " (ident@host)" when ShowAddresses is
                    // on. Without short joins and without addresses, the line is "nick joins
                    // #chan".
                    strJoin = Language.Joins + ": " + nick;
                    // Show ident+host info?
                    if (Messages.ShowAddresses)
                        strJoin += " (" + snickfull + ")";
                }
                else if (!Messages.ShowAddresses)
                {
                    // reduce strJoin to not show the host
                    strJoin = nick + " joins " + chan;
                }

                // When this stays false, the plain strJoin is printed through the fallback branch
                // with the join colour.
                bool textEventResult = false;
                string textEvent = string.Empty;

                // Do text events
                if (TextEvents.UseTextEvents && TextEvents.Events.ContainsKey("Join"))
                {
                    // Each '¦' in the template is padded to " ¦ " so that the split on " ¦ " below
                    // can separate the timestamp parts.
                    textEvent = TextEvents.Events["Join"].Text.Replace('¦'.ToString(), " ¦ ");
                    var fVar = new TextEvents.FormatVariables(channelUser, user) {Text = strJoin, Me = server.Nick, Chan = channel.Name};
                    // The target reads "Status Window" when the event is routed to status;
                    // otherwise it is the channel name.
                    fVar.Target = showInWindow == 1 ? "Status Window" : channel.Name;
                    fVar.Timestamp = Date.FormatTime(Messages.UseTimestamp, Messages.TimeFormat, localTime);

                    // Whether identifiers are evaluated is read from the Evaluate flag of the
                    // "TextChan" entry.
                    if (TextEvents.Events["TextChan"].Evaluate)
                    {
                        // Evaluate identifiers
                        var script = new Scripting.Script(new CoreScript(string.Empty))
                        {
                            User = user,
                            Channel = channel,
                            Server = server,
                            Window = windowName,
                            Message = strJoin.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                            RawMessage = rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                            Messagex = strJoin.Split(' '),
                            ParmMessagex = strJoin.Split(' '),
                            RawMessagex = rawMessage.Split(' '),
                            RawBytes = rawBytes.Split(' '),
                            IgnoreError = true,
                            EventCode = "JOIN",
                            UserVariables = fVar.GetVariables(),
                        };

                        // The template's identifiers are parsed and executed against a throwaway
                        // script built from the join's context. The result counts as usable unless
                        // that script set Error.
                        var identSp = MetaIdentifiers.ParseIdentifiers(textEvent, false, false, null, 1, false);
                        textEvent = Scripting.Scripting.ExecuteIdentifiersWrapper(script, 1, identSp);
                        textEventResult = !script.Error;
                    }
                    else
                    {
                        // Without evaluation, FormatVariables substitutes its variables into the
                        // template directly, and the result always counts as usable.
                        textEventResult = true;
                        textEvent = fVar.GetFormattedText(textEvent);
                    }
                }

                if (textEventResult)
                {
                    // Output text for ts timestamp
                    string[] outText = textEvent.Split(new[] { " ¦ " }, StringSplitOptions.None);
                    string strTSTimestamp = string.Empty, strTSFormat = string.Empty;
                    // Only a template that splits into exactly three parts is read as timestamp,
                    // timestamp format and text, e.g. "[t] ¦ fmt ¦ body"; any other count leaves
                    // textEvent whole.
                    if (outText.Length == 3)
                    {
                        strTSTimestamp = outText[0];
                        strTSFormat = outText[1];
                        textEvent = outText[2];
                    }

                    // An empty formatted text falls back to strJoin, and -1 is passed for the
                    // colour.
                    Messages.Insert(user.Nick, strTSTimestamp, strTSFormat, 
                        string.IsNullOrEmpty(textEvent) ? strJoin : textEvent, 
                        windowName, messageType, -1, localTime, 
                        EventName.Join, showInWindow == 2);
                }
                else
                {
                    // && binds tighter than ||, so the final flag is true when showInWindow is 2,
                    // or when recent-spoke filtering is on for this channel and the joiner is not
                    // in RecentUsers.
                    Messages.Insert(null, string.Empty, null, strJoin, showInWindow == 1 ? server.Name : windowName, messageType, 
                        ColorOptions.GetEventColor(EventNameColors.Join), localTime, 
                        EventName.Join, showInWindow == 2 || Messages.UseRecentSpoke(channel.Name) && !channel.RecentUsers.ContainsKey(channelUser.Nick));
                } 
            }

            // Auto-op is checked first, and voice is considered only when no op entry matches.
            // These modes are sent even when the join text was eaten.
            if (AutoUserControl.UseAutoOpUsers && AutoUserControl.GetAutoOpUserMatch(userMask, channel.Name, server.Network) != null)
            {
                server.SendRaw("MODE " + channel.Name + " +o " + channelUser.Nick, false, true);
            }
            else if (AutoUserControl.UseAutoVoiceUsers && AutoUserControl.GetAutoVoiceUserMatch(userMask, channel.Name, server.Network) != null)
            {
                server.SendRaw("MODE " + channel.Name + " +v " + channelUser.Nick, false, true);
            }

            // On-event scripts run only when scripting events are enabled.
            if (!Scripting.Scripting.Events)
                return;

            // The duplicate tracker is reset so that before-event matches do not suppress the
            // on-event pass.
            lastCleanScript = string.Empty;
            // Find any on event scripts
            for (int i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
            {
                CoreScript scpt = Scripting.Scripting.OnEvents[i];
                string userLevel;

                // Scripts can be sent multiple events so make sure we arn't executing the same script multiple times
                if (Strings.Compare(lastCleanScript, scpt.FullPath, true)) continue;

                // Make sure script has trigger and event is join
                if (scpt.TriggerParams == null || !Strings.Compare(scpt.TriggerParams[1], "JOIN", true)) continue;

                // Check group
                if (!Classes.Grouping.CheckGroup(scpt)) continue;

                // Check access level
                if (!UserAccessLevels.CheckAccessLevel(scpt.TriggerParams[0], userMask, out userLevel)) continue;

                // Check halted
                if (scpt.NotHalted && pluginEvent != EatData.EatNone) continue;

                // Check notme
                if (scpt.NotMe && Strings.Compare(user.Nick, server.Nick, true)) continue;

                // Check me
                if (scpt.Me && !Strings.Compare(user.Nick, server.Nick, true)) continue;

                // Check onlyops
                if (scpt.OnlyOps && !(channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp)) continue;

                // Trigger speed will be the channel
                string triggerMatch = Scripting.Scripting.EvalParameter(scpt.TriggerParams[2], scpt.FullPath,
                    channel, user, server, channel.Name + "¦" + server.Name, string.Empty, rawMessage, rawBytes);

                // Check match
                string matchValue;
                if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, triggerMatch, out matchValue)) continue;

                lastCleanScript = scpt.FullPath;

                // Create variable list
                var userVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    {"$halted", pluginEvent != EatData.EatNone ? "$true" : "$false"},
                    {"$ulevel", userLevel},
                    {"$clevel", scpt.TriggerParams[0].TrimStart('+')},
                    {"$msgtags", messageTags}
                };
                if (serverStamp)
                    userVariables.Add("$msgstamp", Date.DateToUnixTime(serverTime).ToString());

                // EventId is pre-incremented to give each script call its own id, but 0 is used
                // without incrementing when EventId equals long.MaxValue - 1.
                long eventId = Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0L;
                
                // Each on-event call gets fresh, empty local and global variable dictionaries and
                // empty lists.
                Scripting.Scripting.OnEvent(new Script(scpt), "JOIN", eventId, string.Empty,
                    user, channel, server, channel.Name + "¦" + server.Name, new string[0],
                    rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                    new string[0], rawMessage.Split(' '), rawBytes.Split(' '),
                    new string[0], userVariables, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                    new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(),
                    new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, null,
                    false, true, string.Empty, false, string.Empty);
            }
        }
    }
}
