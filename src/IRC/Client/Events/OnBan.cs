/*
 * Runs the plugin and script handlers for a ban or unban change on a channel and reports whether
 * the event was halted. In the before phase plugins are called first, through a server-source or a
 * user-source callback, and their result seeds the halted flag, which before-event scripts can
 * then only set. In the after phase only on-event scripts run, each with a new event id, and
 * nothing they do changes the result. Both script loops filter scripts the same way and give each
 * match the same $-named arguments built from the ban mask.
 */
using System;
using System.Collections.Generic;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnBan
    {
        /// <summary>
        /// eventName selects BAN or UNBAN; any other name calls no plugin but still runs scripts
        /// whose trigger names it. modeType 0 sets the first flag and 2 sets the last flag, so any
        /// other value leaves both false.
        /// </summary>
        internal static bool IRCCore_OnBanUnban(bool before, bool halted, Core.Server server, Channel channel, User user, ChannelMask channelMask, int modeType, string eventName, string message, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, List<ModeParser.ModesStruct> modesStructs, string messageTags, bool isserver)
        {
            // Plugins
            if (before)
            {
                // A server as source has no channel user, so the server callbacks get user.Nick as
                // a string while the user callbacks get a wrapped ChannelUser.
                if (isserver)
                {
                    switch (eventName)
                    {
                        case "BAN":
                            // An incoming halt is passed on as EatAll, and any result other than
                            // EatNone marks the event halted.
                            halted = PluginControl.PluginHostv2.CallChannelServerModeListBan(channel.ChannelWrapperv2, user.Nick, channelMask.Mask, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatAll : EatData.EatNone) != EatData.EatNone;
                            break;
                        case "UNBAN":
                            halted = PluginControl.PluginHostv2.CallChannelServerModeListUnBan(channel.ChannelWrapperv2, user.Nick, channelMask.Mask, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatAll : EatData.EatNone) != EatData.EatNone;
                            break;
                    }
                }
                else
                {
                    switch (eventName)
                    {
                        case "BAN":
                            halted = PluginControl.PluginHostv2.CallChannelModeListBan(channel.ChannelWrapperv2, new Plugins.InterfacesV2.ChannelUserWrapper(new ChannelUser(user, channel)), channelMask.Mask, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatAll : EatData.EatNone) != EatData.EatNone;
                            break;
                        case "UNBAN":
                            halted = PluginControl.PluginHostv2.CallChannelModeListUnBan(channel.ChannelWrapperv2, new Plugins.InterfacesV2.ChannelUserWrapper(new ChannelUser(user, channel)), channelMask.Mask, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatAll : EatData.EatNone) != EatData.EatNone;
                            break;
                    }
                }
            }

            // With script events switched off, the plugin verdict is the final answer and no
            // script runs.
            if (!Scripting.Scripting.Events) return halted;

            string chanName = channel.Name + "¦" + server.Name;
            string uMask = user.Mask;
            string lastEvent = string.Empty;

            if (before)
            {
                for (int i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    CoreScript script = Scripting.Scripting.OnBeforeEvents[i];
                    // Once a script from a file has fired, later entries with the same FullPath
                    // are skipped until an entry from another file fires.
                    if (Strings.Compare(lastEvent, script.FullPath, true)) continue;
                    if (script.TriggerParams == null) continue;
                    // TriggerParams holds the access level at index 0, the event name at 1 and the
                    // window pattern at 2.
                    if (!Strings.Compare(script.TriggerParams[1], eventName, true)) continue;
                    if (!Grouping.CheckGroup(script)) continue;
                    // The access check runs against the setter's mask and yields the matched
                    // level, which becomes $ulevel.
                    if (!UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], uMask, out string accessLevel)) continue;
                    // Me and NotMe compare the setter's nick with our own nick on this server.
                    if (script.NotMe && Strings.Compare(user.Nick, server.Nick, true)) continue;
                    if (script.Me && !Strings.Compare(user.Nick, server.Nick, true)) continue;
                    // OnlyOps needs our own nick to be listed in the channel and to hold op there.
                    if (script.OnlyOps && !(channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp)) continue;

                    // The pattern is evaluated with empty message arguments and must then name
                    // this channel for the script to fire.
                    string pattern = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, channel, user, server, chanName, string.Empty, string.Empty, string.Empty);
                    if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, pattern, out string _)) continue;

                    lastEvent = script.FullPath;
                    // $clevel is the trigger level without leading plus signs, so a level of +100
                    // gives 100.
                    var eventArgs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "$banmask", channelMask.Mask },
                        { "$modefirst", modeType == 0 ? "$true" : "$false" },
                        { "$modelast", modeType == 2 ? "$true" : "$false" },
                        { "$halted", string.Empty },
                        { "$ulevel", accessLevel },
                        { "$clevel", script.TriggerParams[0].TrimStart('+') },
                        { "$msgtags", messageTags }
                    };
                    // $msgstamp exists only when the server sent a time stamp, as whole Unix
                    // seconds.
                    if (serverStamp)
                    {
                        eventArgs.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                    }

                    // The part before the first ! becomes $bnick unless it holds a wildcard:
                    // joe!*@* gives joe, while *!*@host gives no $bnick.
                    string[] nickArgs = channelMask.Mask.Split('!');
                    if (nickArgs.Length > 0 && !nickArgs[0].Contains("*"))
                    {
                        eventArgs.Add("$bnick", nickArgs[0]);
                    }
                    // The text goes in as space-split arrays both with empty entries dropped and
                    // kept, so two spaces between a and b give [a, b] in one and [a, "", b] in the
                    // other.
                    bool retValue = Scripting.Scripting.OnBeforeEvent(new Script(script), eventName, user, channel, server, channel.Name + "¦" + server.Name, message.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), message.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), message.Split(' '), eventArgs, modesStructs, halted);
                    // A true return halts the event; later scripts still run and see the halt, and
                    // none can clear it.
                    if (halted == false && retValue)
                    {
                        halted = true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                {
                    CoreScript script = Scripting.Scripting.OnEvents[i];
                    if (Strings.Compare(lastEvent, script.FullPath, true)) continue;
                    if (script.TriggerParams == null) continue;
                    if (!Strings.Compare(script.TriggerParams[1], eventName, true)) continue;
                    if (!Grouping.CheckGroup(script)) continue;
                    if (!UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], uMask, out string accessLevel)) continue;
                    if (script.NotMe && Strings.Compare(user.Nick, server.Nick, true)) continue;
                    if (script.Me && !Strings.Compare(user.Nick, server.Nick, true)) continue;
                    if (script.OnlyOps && !(channel.Users.ContainsKey(server.Nick) && channel.Users[server.Nick].IsOp)) continue;

                    string pattern = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, channel, user, server, chanName, string.Empty, string.Empty, string.Empty);
                    if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, pattern, out string _)) continue;

                    lastEvent = script.FullPath;
                    var eventArgs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "$banmask", channelMask.Mask },
                        { "$modefirst", modeType == 0 ? "$true" : "$false" },
                        { "$modelast", modeType == 2 ? "$true" : "$false" },
                        { "$halted", string.Empty },
                        { "$ulevel", accessLevel },
                        { "$clevel", script.TriggerParams[0].TrimStart('+') },
                        { "$msgtags", messageTags }
                    };
                    if (serverStamp)
                    {
                        eventArgs.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                    }

                    string[] nickArgs = channelMask.Mask.Split('!');
                    if (nickArgs.Length > 0 && !nickArgs[0].Contains("*"))
                    {
                        eventArgs.Add("$bnick", nickArgs[0]);
                    }

                    long eventId;
                    // Each fired script takes the next value of the shared Scripting.EventId
                    // counter; once it stands at long.MaxValue - 1 it is no longer advanced and
                    // every later script gets id 0.
                    if (Scripting.Scripting.EventId != long.MaxValue - 1)
                    {
                        eventId = ++Scripting.Scripting.EventId;
                    }
                    else
                    {
                        eventId = 0;
                    }

                    // Each call gets new empty variable dictionaries and lists, so fired scripts
                    // share nothing through them.
                    Scripting.Scripting.OnEvent(new Script(script), eventName, eventId, string.Empty, user, channel, server, chanName, message.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), message.Split(' '), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(' '), rawBytes.Split(' '), message.Split(' '), eventArgs, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), modesStructs, null, null, false, true, string.Empty, false, string.Empty);
                }
            }
            // The result reflects only the plugin calls and the before-event scripts.
            return halted;
        }
    }
}
