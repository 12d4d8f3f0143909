/*
 * Sends a channel user-mode change (voice, op, half-op, admin, owner or their removal) to plugins
 * and scripts in one of two passes, chosen by `before`. In the before pass the plugin host is
 * called with a server-set or user-set variant, depending on `isserver`, and its eat result
 * becomes `halted`; then each matching before-script may set `halted` to true. In the after pass
 * the matching scripts run through OnEvent, and then an auto-protect check may remove op from
 * whoever deopped a protected user. Both passes share one filter chain for scripts and build the
 * same `ddata` identifier dictionary for each script that runs.
 */
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using System;
using System.Collections.Generic;
using AutoUserControl = ZensaLix.Options.AutoUserControl;

namespace ZensaLix.IRC.Client.Events
{
    /// <summary>
    /// Holds no fields; the only shared state it changes is Scripting.Scripting.EventId and
    /// whatever the called plugin and script hosts change.
    /// </summary>
    internal static class OnUsermodeEvent
    {
        /// <summary>
        /// Returns the halted flag. In the before pass it can come from plugins and scripts; in the
        /// after pass it comes back exactly as passed in. modeType is compared only with 0 and 2,
        /// and those tests are passed on as the first-mode and last-mode flags to plugins and as
        /// $modefirst/$modelast to scripts.
        /// </summary>
        internal static bool IRCCore_OnUsermodeEvent(bool before, bool halted, Server server, Core.Channel.Channel channel, User user, Core.Channel.ChannelUser targetUser, string message, int modeType, string eventName, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, List<Core.ModeParser.ModesStruct> modesStructs, string messageTags, bool isserver)
        {
            // The before pass runs plugins first and scripts second, so scripts see the halted
            // value the plugins decided through the OnBeforeEvent argument.
            if (before)
            {
                // When a server set the mode, plugins get the setter only as the string user.Nick,
                // not as a channel-user wrapper.
                if (isserver)
                {
                    // Server Mode
                    switch (eventName)
                    {
                        // Event names not listed in this switch reach no plugin and leave halted
                        // as it was passed in.
                        case "VOICE":
                            // The incoming halted is passed as EatText or EatNone, and the
                            // returned value decides halted outright: any result other than
                            // EatNone gives true, and EatNone gives false even when halted was
                            // true.
                            halted = (PluginControl.PluginHostv2.CallChannelServerModeUserVoiced(channel.ChannelWrapperv2, targetUser.ChannelUserWrapperV2, user.Nick, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "DEVOICE":
                            halted = (PluginControl.PluginHostv2.CallChannelServerModeUserDeVoiced(channel.ChannelWrapperv2, targetUser.ChannelUserWrapperV2, user.Nick, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        // SERVEROP falls through to the same plugin call as OP, here and in the
                        // user-set switch below.
                        case "SERVEROP":
                        case "OP":
                            halted = (PluginControl.PluginHostv2.CallChannelServerModeUserOpped(channel.ChannelWrapperv2, targetUser.ChannelUserWrapperV2, user.Nick, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "DEOP":
                            halted = (PluginControl.PluginHostv2.CallChannelServerModeUserDeopped(channel.ChannelWrapperv2, targetUser.ChannelUserWrapperV2, user.Nick, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "HELP":
                            halted = (PluginControl.PluginHostv2.CallChannelServerModeUserHalfOpped(channel.ChannelWrapperv2, targetUser.ChannelUserWrapperV2, user.Nick, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "DEHELP":
                            halted = (PluginControl.PluginHostv2.CallChannelServerModeUserDehalfOpped(channel.ChannelWrapperv2, targetUser.ChannelUserWrapperV2, user.Nick, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "ADMIN":
                            halted = (PluginControl.PluginHostv2.CallChannelServerModeUserAdmined(channel.ChannelWrapperv2, targetUser.ChannelUserWrapperV2, user.Nick, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "DEADMIN":
                            halted = (PluginControl.PluginHostv2.CallChannelServerModeUserDeAdmined(channel.ChannelWrapperv2, targetUser.ChannelUserWrapperV2, user.Nick, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "OWNER":
                            halted = (PluginControl.PluginHostv2.CallChannelServerModeUserOwnered(channel.ChannelWrapperv2, targetUser.ChannelUserWrapperV2, user.Nick, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "DEOWNER":
                            halted = (PluginControl.PluginHostv2.CallChannelServerModeUserDeOwnered(channel.ChannelWrapperv2, targetUser.ChannelUserWrapperV2, user.Nick, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                    }
                }
                else
                {
                    // For a user-set mode the setter is passed to plugins as a channel-user
                    // wrapper instead of a nick.
                    switch (eventName)
                    {
                        case "VOICE":
                            // The setter's wrapper is built each time from a new ChannelUser made
                            // from user and channel; it is not looked up in channel.Users, while
                            // the target uses its existing ChannelUserWrapperV2.
                            halted = (PluginControl.PluginHostv2.CallChannelModeUserVoiced(channel.ChannelWrapperv2, new Plugins.InterfacesV2.ChannelUserWrapper(new Core.Channel.ChannelUser(user, channel)), targetUser.ChannelUserWrapperV2, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "DEVOICE":
                            halted = (PluginControl.PluginHostv2.CallChannelModeUserDeVoiced(channel.ChannelWrapperv2, new Plugins.InterfacesV2.ChannelUserWrapper(new Core.Channel.ChannelUser(user, channel)), targetUser.ChannelUserWrapperV2, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "SERVEROP":
                        case "OP":
                            halted = (PluginControl.PluginHostv2.CallChannelModeUserOpped(channel.ChannelWrapperv2, new Plugins.InterfacesV2.ChannelUserWrapper(new Core.Channel.ChannelUser(user, channel)), targetUser.ChannelUserWrapperV2, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "DEOP":
                            halted = (PluginControl.PluginHostv2.CallChannelModeUserDeopped(channel.ChannelWrapperv2, new Plugins.InterfacesV2.ChannelUserWrapper(new Core.Channel.ChannelUser(user, channel)), targetUser.ChannelUserWrapperV2, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "HELP":
                            halted = (PluginControl.PluginHostv2.CallChannelModeUserHalfOpped(channel.ChannelWrapperv2, new Plugins.InterfacesV2.ChannelUserWrapper(new Core.Channel.ChannelUser(user, channel)), targetUser.ChannelUserWrapperV2, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "DEHELP":
                            halted = (PluginControl.PluginHostv2.CallChannelModeUserDehalfOpped(channel.ChannelWrapperv2, new Plugins.InterfacesV2.ChannelUserWrapper(new Core.Channel.ChannelUser(user, channel)), targetUser.ChannelUserWrapperV2, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "ADMIN":
                            halted = (PluginControl.PluginHostv2.CallChannelModeUserAdmined(channel.ChannelWrapperv2, new Plugins.InterfacesV2.ChannelUserWrapper(new Core.Channel.ChannelUser(user, channel)), targetUser.ChannelUserWrapperV2, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "DEADMIN":
                            halted = (PluginControl.PluginHostv2.CallChannelModeUserDeAdmined(channel.ChannelWrapperv2, new Plugins.InterfacesV2.ChannelUserWrapper(new Core.Channel.ChannelUser(user, channel)), targetUser.ChannelUserWrapperV2, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "OWNER":
                            halted = (PluginControl.PluginHostv2.CallChannelModeUserOwnered(channel.ChannelWrapperv2, new Plugins.InterfacesV2.ChannelUserWrapper(new Core.Channel.ChannelUser(user, channel)), targetUser.ChannelUserWrapperV2, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                        case "DEOWNER":
                            halted = (PluginControl.PluginHostv2.CallChannelModeUserDeOwnered(channel.ChannelWrapperv2, new Plugins.InterfacesV2.ChannelUserWrapper(new Core.Channel.ChannelUser(user, channel)), targetUser.ChannelUserWrapperV2, modeType == 0, modeType == 2, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatText : EatData.EatNone) != EatData.EatNone);
                            break;
                    }
                }

                // With script events off, the result from the plugins is the final answer.
                if (!Scripting.Scripting.Events) return halted;

                // The script window key joins the channel and server names with '¦', for example
                // "#chan¦net1".
                var scriptWin = channel.Name + "¦" + server.Name;
                var userMask = user.Mask;
                // Only the path of the most recently matched script is kept, so a file's later
                // entries are skipped while that file stays the latest match.
                string lastPrintedScriptPath = string.Empty;

                // The before-scripts are walked in list order, and every one that passes the
                // filters runs; a halt does not stop the loop.
                for (var idx = 0; idx < Scripting.Scripting.OnBeforeEvents.Count; idx++)
                {
                    var item = Scripting.Scripting.OnBeforeEvents[idx];

                    // Don't evalute the same script more than once.
                    if (Strings.Compare(lastPrintedScriptPath, item.FullPath, true)) continue;

                    // Ignore all scripts with an invalid on text definitions.
                    if (item.TriggerParams == null) continue;

                    // Ignore all scripts that don't match this event.
                    if (!Strings.Compare(item.TriggerParams[1], eventName, true)) continue;

                    if (!Grouping.CheckGroup(item)) continue;

                    string accessLevel;
                    // TriggerParams is read as [0] access level, [1] event name and [2] window
                    // parameter; the access level the check returns becomes $ulevel.
                    if (!UserAccessLevels.CheckAccessLevel(item.TriggerParams[0], userMask, out accessLevel)) continue;
                    // Me and NotMe compare the setter's nick, ignoring case, with our own nick on
                    // this server.
                    if (item.NotMe && Strings.Compare(user.Nick, server.Nick, true)) continue;
                    if (item.Me && !Strings.Compare(user.Nick, server.Nick, true)) continue;
                    // OnlyOps scripts need our nick to be present in channel.Users and marked
                    // IsOp; the ContainsKey test comes first so the indexer is never reached for a
                    // missing key.
                    if (item.OnlyOps && (!channel.Users.ContainsKey(server.Nick) || !channel.Users[server.Nick].IsOp)) continue;

                    // The window parameter is evaluated in the context of this event before it is
                    // matched against the channel name.
                    var evaledParam = Scripting.Scripting.EvalParameter(item.TriggerParams[2], item.FullPath, channel, user, server, scriptWin, message, rawMessage, rawBytes);

                    string windowUsed;
                    if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, evaledParam, out windowUsed)) continue; // ignore scripts that do not match the current window
                    // The path is recorded only after every filter has passed, so a rejected entry
                    // does not block later entries of the same file.
                    lastPrintedScriptPath = item.FullPath;

                    // Keys are case-insensitive, so an identifier name differing only in case
                    // would make Add throw.
                    var ddata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                    // At most one of these target-nick identifiers is added for a given event.
                    // SERVEROP is not among the tested names, so it gets none of them.
                    if (Strings.Compare(eventName, "VOICE", true) || Strings.Compare(eventName, "DEVOICE", true)) { ddata.Add("$vnick", targetUser.Nick); }
                    if (Strings.Compare(eventName, "OP", true) || Strings.Compare(eventName, "DEOP", true)) { ddata.Add("$opnick", targetUser.Nick); }
                    if (Strings.Compare(eventName, "HELP", true) || Strings.Compare(eventName, "DEHELP", true)) { ddata.Add("$hnick", targetUser.Nick); }
                    if (Strings.Compare(eventName, "ADMIN", true) || Strings.Compare(eventName, "DEADMIN", true)) { ddata.Add("$admnick", targetUser.Nick); }
                    if (Strings.Compare(eventName, "OWNER", true) || Strings.Compare(eventName, "DEOWNER", true)) { ddata.Add("$onick", targetUser.Nick); }

                    // Here $halted is always an empty string, unlike the $true/$false set by the
                    // wallops handler.
                    ddata.Add("$halted", string.Empty);
                    ddata.Add("$modefirst", modeType == 0 ? "$true" : "$false");
                    ddata.Add("$modelast", modeType == 2 ? "$true" : "$false");
                    ddata.Add("$ulevel", accessLevel);
                    // $clevel is the trigger's level without leading '+' signs, for example "+5"
                    // becomes "5".
                    ddata.Add("$clevel", item.TriggerParams[0].TrimStart('+'));
                    ddata.Add("$msgtags", messageTags);
                    // $msgstamp exists only when the server sent a time stamp; it holds serverTime
                    // as a Unix time number.
                    if (serverStamp) ddata.Add("$msgstamp", Date.DateToUnixTime(serverTime).ToString());

                    // Word arrays are passed both with empty entries removed (split on " ") and
                    // kept (split on ' '), so doubled spaces give empty words only in the second
                    // form.
                    var halt = Scripting.Scripting.OnBeforeEvent(new Scripting.Script(item), eventName, user, channel, server,
                         scriptWin, message.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                         rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), message.Split(' '), rawMessage.Split(' '),
                         rawBytes.Split(' '), message.Split(' '), ddata, modesStructs, halted);

                    // only change the halted value to true
                    if (!halted & halt) halted = true;
                }
            }
            else
            {
                // before == false
                if (!Scripting.Scripting.Events) return halted;

                // The after pass repeats the filter chain of the before pass over OnEvents, and
                // its results never change halted.
                var scriptWin = channel.Name + "¦" + server.Name;
                var userMask = user.Mask;
                // The after pass starts its own repeat tracker, so a file matched in the before
                // pass can run again here.
                string lastPrintedScriptPath = string.Empty;

                for (var idx = 0; idx < Scripting.Scripting.OnEvents.Count; idx++)
                {
                    var item = Scripting.Scripting.OnEvents[idx];

                    // Don't evalute the same script more than once.
                    if (Strings.Compare(lastPrintedScriptPath, item.FullPath, true)) continue;

                    // Ignore all scripts with an invalid on text definitions.
                    if (item.TriggerParams == null) continue;

                    // Ignore all scripts that don't match this event.
                    if (!Strings.Compare(item.TriggerParams[1], eventName, true)) continue;

                    if (!Grouping.CheckGroup(item)) continue;

                    string accessLevel;
                    if (!UserAccessLevels.CheckAccessLevel(item.TriggerParams[0], userMask, out accessLevel)) continue;
                    if (item.NotMe && Strings.Compare(user.Nick, server.Nick, true)) continue;
                    if (item.Me && !Strings.Compare(user.Nick, server.Nick, true)) continue;
                    if (item.OnlyOps && (!channel.Users.ContainsKey(server.Nick) || !channel.Users[server.Nick].IsOp)) continue;

                    var evaledParam = Scripting.Scripting.EvalParameter(item.TriggerParams[2], item.FullPath, channel, user, server, scriptWin, message, rawMessage, rawBytes);

                    string windowUsed;
                    if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, evaledParam, out windowUsed)) continue; // ignore scripts that do not match the current window
                    lastPrintedScriptPath = item.FullPath;

                    var ddata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                    if (Strings.Compare(eventName, "VOICE", true) || Strings.Compare(eventName, "DEVOICE", true)) { ddata.Add("$vnick", targetUser.Nick); }
                    if (Strings.Compare(eventName, "OP", true) || Strings.Compare(eventName, "DEOP", true)) { ddata.Add("$opnick", targetUser.Nick); }
                    if (Strings.Compare(eventName, "HELP", true) || Strings.Compare(eventName, "DEHELP", true)) { ddata.Add("$hnick", targetUser.Nick); }
                    if (Strings.Compare(eventName, "ADMIN", true) || Strings.Compare(eventName, "DEADMIN", true)) { ddata.Add("$admnick", targetUser.Nick); }
                    if (Strings.Compare(eventName, "OWNER", true) || Strings.Compare(eventName, "DEOWNER", true)) { ddata.Add("$onick", targetUser.Nick); }

                    ddata.Add("$halted", string.Empty);
                    ddata.Add("$modefirst", modeType == 0 ? "$true" : "$false");
                    ddata.Add("$modelast", modeType == 2 ? "$true" : "$false");
                    ddata.Add("$ulevel", accessLevel);
                    ddata.Add("$clevel", item.TriggerParams[0].TrimStart('+'));
                    ddata.Add("$msgtags", messageTags);
                    if (serverStamp) ddata.Add("$msgstamp", Date.DateToUnixTime(serverTime).ToString());

                    // The event id is pre-incremented each time, and it is reset to 0 once it
                    // reaches long.MaxValue - 1, so the increment cannot overflow. The raw-message
                    // and raw-byte arrays are passed empty, and the variable dictionaries and
                    // lists are new for each script.
                    Scripting.Scripting.OnEvent(new Scripting.Script(item), eventName, Scripting.Scripting.EventId == long.MaxValue - 1 ? 0 : ++Scripting.Scripting.EventId, string.Empty, user, channel, server,
                        scriptWin, message.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                        new string[0], message.Split(' '), new string[0],
                        new string[0], message.Split(' '), ddata, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(),
                        modesStructs);
                }

                // Auto protect users
                if (AutoUserControl.UseAutoProtectUsers && Strings.Compare(eventName, "DEOP", true) && !Strings.Compare(user.Nick, server.Nick, true))
                {
                    // The protection lookup uses the deopped user's mask, the channel name and the
                    // server's network. Our own deops are excluded by the condition above.
                    var autoProtectuser = AutoUserControl.GetAutoProtectUserMatch(targetUser.Mask, channel.Name, server.Network);
                    if (autoProtectuser != null)
                    {
                        // The setter loses op for deopping a protected user; nothing here gives op
                        // back to the target.
                        server.SendRaw("MODE " + channel.Name + " -o " + user.Nick, false, true);
                    }
                }
            }
            // Unknown event names and the after pass both end here with halted unchanged by
            // scripts.
            return halted;
        }
    }
}
