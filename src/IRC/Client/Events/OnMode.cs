/*
 * Handles a channel MODE change in three phases chosen by the flags. When before is set, it runs
 * the v2 plugin hook and the on-before MODE scripts. When showMessage is set, it refreshes the
 * channel window and prints the change. When neither is set, it runs the on MODE scripts. Every
 * phase takes halted in and returns it, so a caller can carry the before phase's result into later
 * calls. When printing, a lone "+b mask" that overlaps an existing ban gets a colour prefix.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnMode
    {
        /// <summary>
        /// halted is a plain bool here, true for any halt. modesStructs, the parsed changes, is
        /// handed to scripts unchanged.
        /// </summary>
        internal static bool IRCCore_OnMode(bool before, bool showMessage, bool halted, Server server,
            Channel channel, User user,
            string modes, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime,
            bool serverStamp,
            List<ModeParser.ModesStruct> modesStructs, string messageTags)
        {
            if (before)
            {
                // The bool is sent as EatText or EatNone, and any result other than EatNone sets
                // halted true. So EatText and EatAll from the plugin act alike here.
                halted = PluginControl.PluginHostv2.SendChannelMode(channel.ChannelWrapperv2,
                             channel.Users.ContainsKey(user.Nick)
                                 ? channel.Users[user.Nick].ChannelUserWrapperV2
                                 : new ChannelUser(user, channel).ChannelUserWrapperV2, modes, rawMessage,
                             rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags),
                             (halted ? EatData.EatText : EatData.EatNone)) != EatData.EatNone;

                // Channel window key, channel and server names joined by '¦', e.g. "#chat¦net1".
                var windowIndentifierName = channel.Name + "¦" + server.Name;
                var mask = user.Mask;
                // FullPath of the last matching script file. Later MODE handlers from that file
                // are skipped until another file's handler matches.
                var lastBeforeAlias = string.Empty;
                if (Scripting.Scripting.Events)
                {
                    for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                    {
                        CoreScript thisScript = Scripting.Scripting.OnBeforeEvents[i];
                        // A handler must have trigger parameters, name MODE in parameter 1 and
                        // pass its group check. The setter's mask must meet the level in parameter
                        // 0. NotHalted handlers are also excluded here once anything has halted.
                        if (Strings.Compare(lastBeforeAlias, thisScript.FullPath, true) ||
                            thisScript.TriggerParams == null ||
                            !Strings.Compare(thisScript.TriggerParams[1], "MODE", true)
                            || !Grouping.CheckGroup(thisScript) ||
                            !UserAccessLevels.CheckAccessLevel(thisScript.TriggerParams[0], mask,
                                out var userLevel) || thisScript.NotHalted && halted)
                        {
                            continue;
                        }
                        // Me and NotMe compare the setter's nick with our own, ignoring case.
                        if (thisScript.NotMe && Strings.Compare(user.Nick, server.Nick, true))
                        {
                            continue;
                        }
                        if (thisScript.Me && !Strings.Compare(user.Nick, server.Nick, true))
                        {
                            continue;
                        }
                        // OnlyOps needs our own nick listed in the channel with operator status.
                        if (thisScript.OnlyOps &&
                            !(channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp))
                        {
                            continue;
                        }
                        var matchtext = Scripting.Scripting.EvalParameter(thisScript.TriggerParams[2],
                            thisScript.FullPath, channel, user, server, windowIndentifierName, modes,
                            rawMessage, rawBytes);
                        // Parameter 2, evaluated with modes as the event text, must name this
                        // channel for the handler to fire.
                        if (Tokens.IsWindowTok(WindowType.Channel, channel.Name, matchtext, out var reMatched))
                        {
                            lastBeforeAlias = thisScript.FullPath;
                            // Unlike KICK there is no target-nick token. $clevel drops a leading
                            // '+', so "+5" gives "5", and $msgstamp is added only for
                            // server-stamped messages.
                            var eventTokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$halted", halted ? "$true" : "$false"},
                        {"$ulevel", userLevel},
                        {"$clevel", thisScript.TriggerParams[0].TrimStart('+')},
                        {"$msgtags", messageTags}
                    };
                            if (serverStamp)
                            {
                                eventTokens.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                            }
                            var eventResult = Scripting.Scripting.OnBeforeEvent(new Script(thisScript), "MODE", user,
                                channel, server, windowIndentifierName,
                                modes.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries),
                                rawMessage.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries),
                                modes.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), modes.Split(' '),
                                eventTokens, modesStructs, halted);

                            // A handler returning true sets halted, which makes later NotHalted
                            // handlers skip.
                            if (!halted && eventResult)
                            {
                                halted = true;
                            }

                            continue;
                        }
                    }
                }

                // The before phase ends here and never prints or runs on MODE scripts.
                return halted;
            }
            if (showMessage)
            {
                var windowIndentifierName = channel.Name + "¦" + server.Name;
                // The title refresh runs whether or not the change was halted.
                WindowControl.RefreshChannelWindowTitle(WindowControl.GetFormWindow(windowIndentifierName));
                // A case-insensitive substring search of the whole mode string, so "+o mynick"
                // triggers a nick refresh when our nick is mynick.
                if (modes.IndexOf(server.Nick, StringComparison.OrdinalIgnoreCase) > -1)
                    WindowControl.RefreshNick();
                // Reloads the channel edit form only when it is open.
                if (Options.Options.MainForm.ChannelEditForm != null)
                    Options.Options.MainForm.ChannelEditForm.RefreshChannel(string.Empty);
                if (!halted && TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.ChannelMode] == 1)
                {
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.ChannelMode + Environment.NewLine + server.Network,
                        string.Format(Language._0ChangesModeOn12, user.Nick, channel.Name, modes),
                        windowIndentifierName, TipsItem.ChannelMode, user.Mask, server);
                }
                // An eventPos of 1 routes the line to the server window, and 2 passes true as the
                // last Insert argument.
                var eventPos = WindowOptions.ShowEvent(EventName.Mode, channel.Name, server.Network);
                if (!halted)
                {
                    var splitedModes = modes.Split(' ');
                    var ban = false;
                    // Only an exact two-token change whose first token is "+b" is checked against
                    // the ban list.
                    if (splitedModes.Length == 2 && Strings.Compare(splitedModes[0], "+b", false))
                    {
                        for (var i = 0; i < channel.BanList.Count; i++)
                        {
                            // An entry identical to the new mask is skipped.
                            if (!Strings.Compare(channel.BanList[i].Mask, splitedModes[1], false))
                            {
                                var tmpReplace = channel.BanList[i].Mask.Replace("*", "TEST");
                                if (new Regex(
                                        Regex.Escape(splitedModes[1]).Replace(@"\*", ".*"),
                                        RegexOptions.IgnoreCase).Match(tmpReplace).Success ||
                                    new Regex(
                                        Regex.Escape(channel.BanList[i].Mask).Replace(@"\*", ".*"),
                                        RegexOptions.IgnoreCase).Match(splitedModes[1].Replace("*", "TEST")).Success)
                                {
                                    ban = true;
                                    break;
                                }
                            }
                        }
                    }
                    var formattedNick = Options.Options.BoldiFyText(user.Nick);
                    // An overlapping ban is prefixed with char 3, the IRC colour code, followed by
                    // "24".
                    var formattedModes = !ban
                        ? Options.Options.BoldiFyText(modes)
                        : $"{Convert.ToChar(value: 3)}24{Options.Options.BoldiFyText(modes)}";
                    // ReSharper disable once AssignNullToNotNullAttribute
                    Messages.Insert(null, string.Empty, null,
                        string.Format(Language.SetsMode1, formattedNick, formattedModes),
                        eventPos == 1 ? server.Name : windowIndentifierName, MessageType.MsgServer,
                        ColorOptions.GetEventColor(EventNameColors.Mode), localTime, EventName.Mode,
                        eventPos == 2);
                }

                return halted;
            }
            else
            {
                // Runs the on MODE scripts with the same filters and tokens as the before phase.
                // Here halted only gates NotHalted handlers and fills $halted.
                var windowIndentifierName = channel.Name + "¦" + server.Name;
                var mask = user.Mask;
                var lastBeforeAlias = string.Empty;
                if (Scripting.Scripting.Events)
                {
                    for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                    {
                        CoreScript thisScript = Scripting.Scripting.OnEvents[i];
                        if (Strings.Compare(lastBeforeAlias, thisScript.FullPath, true) ||
                            thisScript.TriggerParams == null ||
                            !Strings.Compare(thisScript.TriggerParams[1], "MODE", true)
                            || !Grouping.CheckGroup(thisScript) ||
                            !UserAccessLevels.CheckAccessLevel(thisScript.TriggerParams[0], mask,
                                out var userLevel) || thisScript.NotHalted && halted)
                        {
                            continue;
                        }
                        if (thisScript.NotMe && Strings.Compare(user.Nick, server.Nick, true))
                        {
                            continue;
                        }
                        if (thisScript.Me && !Strings.Compare(user.Nick, server.Nick, true))
                        {
                            continue;
                        }
                        if (thisScript.OnlyOps &&
                            !(channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp))
                        {
                            continue;
                        }
                        var matchtext = Scripting.Scripting.EvalParameter(thisScript.TriggerParams[2],
                            thisScript.FullPath, channel, user, server, windowIndentifierName, modes,
                            rawMessage, rawBytes);
                        if (Tokens.IsWindowTok(WindowType.Channel, channel.Name, matchtext, out var reMatched))
                        {
                            lastBeforeAlias = thisScript.FullPath;
                            var eventTokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$halted", halted ? "$true" : "$false"},
                        {"$ulevel", userLevel},
                        {"$clevel", thisScript.TriggerParams[0].TrimStart('+')},
                        {"$msgtags", messageTags}
                    };
                            if (serverStamp)
                            {
                                eventTokens.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                            }
                            // Each fired handler takes the next shared EventId, or 0 once the
                            // counter stands at long.MaxValue - 1. The parsed mode changes are
                            // passed as the last argument.
                            Scripting.Scripting.OnEvent(new Script(thisScript), "MODE",
                                Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0,
                                string.Empty,
                                user, channel, server, windowIndentifierName,
                                modes.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries),
                                rawMessage.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries),
                                modes.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '),
                                modes.Split(' '), eventTokens,
                                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(),
                                new List<Scripting.Scripting.Calias>(), modesStructs);
                            continue;
                        }
                    }
                }

                return halted;
            }
        }
    }
}
