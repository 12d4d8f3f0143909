/*
 * Handles a WALLOPS message. Plugins, first the v2 host and then the legacy host, can eat it, and
 * EatAll stops all further handling. Next, before-scripts whose match key matches the message can
 * raise the eat state to EatText. If nothing ate the message, it is printed to the wallops output
 * window, and then the after-scripts run through the same filters, seeing whether it was halted.
 * The user may be null, and then the mask is empty and the server's host name is shown as the
 * sender.
 */
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;
using System.Collections.Generic;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnWallops
    {
        /// <summary>
        /// Returns nothing; the only outputs are the printed line, the scripts run and the shared
        /// script state they change.
        /// </summary>
        internal static void IRCCore_OnWallops(Server server, User user, string message, string rawMessage, string rawBytes,
            DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            var eatdata = EatData.EatNone;

            // The v2 plugin result is passed as the starting value to the legacy host, which can
            // change it before it is checked.
            eatdata = PluginControl.PluginHostv2.SendServerWallopsMessage(server.ServerWrapperv2, new Plugins.InterfacesV2.UserWrapper(user), message,
                rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatdata);

            eatdata = PluginControl.PluginHost.GetData(server.ServerWrapper, rawMessage, eatdata);
            // Only EatAll returns here. EatText still lets the scripts run but suppresses the
            // printed line.
            if (eatdata == EatData.EatAll) return; // halt

            // A null user, such as a wallops sent by a server, gets an empty mask for access-level
            // checks.
            var userMask = user != null ? user.Mask : string.Empty;
            var lastPrintedScriptPath = string.Empty;

            // From here on the scripts and the printed line see the text converted by Ansi2Mirc,
            // while rawMessage and rawBytes stay as received.
            message = Other.Ansi2Mirc(message);

            if (Scripting.Scripting.Events)
            {
                for (var idx = 0; idx < Scripting.Scripting.OnBeforeEvents.Count; idx++)
                {
                    var item = Scripting.Scripting.OnBeforeEvents[idx];

                    // Don't evalute the same script more than once.
                    if (Strings.Compare(lastPrintedScriptPath, item.FullPath, true)) continue;

                    // Ignore all scripts with an invalid on text definitions.
                    if (item.TriggerParams == null) continue;

                    // Ignore all scripts that don't match this event.
                    if (!Strings.Compare(item.TriggerParams[1], "WALLOPS", true)) continue;

                    if (!Grouping.CheckGroup(item)) continue;

                    string accessLevel;
                    if (!UserAccessLevels.CheckAccessLevel(item.TriggerParams[0], userMask, out accessLevel)) continue;

                    // Scripts marked NotHalted are skipped once plugins or an earlier script have
                    // eaten the event.
                    if (item.NotHalted && eatdata != EatData.EatNone) continue; // Ignore non-halted scripts after the event is halted

                    var matchKey = Scripting.Scripting.EvalParameter(item.TriggerParams[2], item.FullPath, null, user, server,
                         server.Name, message, rawMessage, rawBytes);

                    // item.Regex chooses between the two MetaRegexExt constructors, and only the
                    // regex form is stored in RegularExp.MetaRegexExt.
                    var metaRegex = item.Regex ? new MetaRegexExt(matchKey) : new MetaRegexExt(matchKey, true);

                    if (item.Regex) RegularExp.MetaRegexExt = metaRegex;

                    // An invalid pattern is treated like no match, so the script is silently
                    // skipped.
                    if (!metaRegex.ValidRegex || metaRegex.Matches(message).Count == 0) continue; // Doesn't Match the matchKey

                    lastPrintedScriptPath = item.FullPath;

                    var ddata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    // $halted shows the eat state at the moment this script runs, so it can change
                    // between scripts within one loop.
                    ddata.Add("$halted", eatdata != EatData.EatNone ? "$true" : "$false");
                    ddata.Add("$ulevel", accessLevel);
                    ddata.Add("$clevel", item.TriggerParams[0].TrimStart('+'));
                    ddata.Add("$matchkey", matchKey);
                    ddata.Add("$msgtags", messageTags);
                    if (serverStamp) ddata.Add("$msgstamp", Date.DateToUnixTime(serverTime).ToString());

                    // A wallops has no channel or mode changes, so null and an empty mode list are
                    // passed, and the server name stands in as the window.
                    var halt = Scripting.Scripting.OnBeforeEvent(new Scripting.Script(item), "WALLOPS", user, null, server,
                         server.Name, message.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                         rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), message.Split(' '),
                         rawMessage.Split(' '), rawBytes.Split(' '), message.Split(' '), ddata, new List<Core.ModeParser.ModesStruct>(), eatdata != EatData.EatNone);

                    // check if the script is or should be halted
                    if (eatdata == EatData.EatNone && halt) eatdata = EatData.EatText;
                }
            }

            // echo the message
            if (eatdata == EatData.EatNone)
            {
                // The sender shown is the user's nick, or the server's host when the user is null.
                Messages.Insert(user != null ? user.Nick : server.HostFromServ, string.Empty, string.Empty,
                    message, Options.Options.GetOutputWin(EventName.Wallops, server.Name), MessageType.MsgWallops, -1, localTime);
            }

            // The after-scripts still run when plugins or before-scripts ate the text with
            // EatText. Only EatAll, handled earlier, skips them.
            if (!Scripting.Scripting.Events) return;
            // The repeat tracker is reset so that files matched in the before pass can match again
            // here.
            lastPrintedScriptPath = string.Empty;
            for (var idx = 0; idx < Scripting.Scripting.OnEvents.Count; idx++)
            {
                var item = Scripting.Scripting.OnEvents[idx];

                // Don't evalute the same script more than once.
                if (Strings.Compare(lastPrintedScriptPath, item.FullPath, true)) continue;

                // Ignore all scripts with an invalid on text definitions.
                if (item.TriggerParams == null) continue;

                // Ignore all scripts that don't match this event.
                if (!Strings.Compare(item.TriggerParams[1], "WALLOPS", true)) continue;

                if (!Grouping.CheckGroup(item)) continue;

                string accessLevel;
                if (!UserAccessLevels.CheckAccessLevel(item.TriggerParams[0], userMask, out accessLevel)) continue;
                if (item.NotHalted && eatdata != EatData.EatNone) continue; // Ignore non-halted scripts after the event is halted

                var matchKey = Scripting.Scripting.EvalParameter(item.TriggerParams[2], item.FullPath, null, user, server,
                     server.Name, message, rawMessage, rawBytes);

                var metaRegex = item.Regex ? new MetaRegexExt(matchKey) : new MetaRegexExt(matchKey, true);

                if (item.Regex) RegularExp.MetaRegexExt = metaRegex;

                if (!metaRegex.ValidRegex || metaRegex.Matches(message).Count == 0) continue; // Doesn't Match the matchKey

                lastPrintedScriptPath = item.FullPath;

                var ddata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                ddata.Add("$halted", eatdata != EatData.EatNone ? "$true" : "$false");
                ddata.Add("$ulevel", accessLevel);
                ddata.Add("$clevel", item.TriggerParams[0].TrimStart('+'));
                ddata.Add("$matchkey", matchKey);
                ddata.Add("$msgtags", messageTags);
                if (serverStamp) ddata.Add("$msgstamp", Date.DateToUnixTime(serverTime).ToString());

                // Same event-id handling as the mode handler, but here the raw-message and
                // raw-byte word arrays are passed in full instead of empty.
                Scripting.Scripting.OnEvent(new Scripting.Script(item), "WALLOPS", Scripting.Scripting.EventId == long.MaxValue - 1 ? 0 : ++Scripting.Scripting.EventId, string.Empty, 
                    user, null, server, server.Name,
                    message.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                    rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), message.Split(' '),
                    rawMessage.Split(' '), rawBytes.Split(' '), message.Split(' '), ddata, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(),
                    new List<Core.ModeParser.ModesStruct>());
            }
        }
    }
}
