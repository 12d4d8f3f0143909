/*
 * Handles a PONG from one server the same way as a PING: plugins are notified, then "on before"
 * scripts run, then "on" scripts run. No status line is printed, so suppression only matters for
 * whether the "on" scripts run and what they see as $halted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.IRC.Core.IRCv3;

namespace ZensaLix.IRC.Client.Events {
    static class OnPong {
        internal static void IRCCore_OnPong(Server server, string message, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, string messageTags) {
            EatData eatMessage = PluginHostv2.SendPongReceived(server.ServerWrapperv2, message, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), EatData.EatNone);

            //on before event
            string nickMask = server.Nick + "!*@*";
            string lastEvent = string.Empty;
            if (Scripting.Scripting.Events) {
                for (int i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++) {
                    CoreScript script = Scripting.Scripting.OnBeforeEvents[i];
                    if (Strings.Compare(lastEvent, script.FullPath)) continue;
                    string userLevel;
                    if (script.TriggerParams != null &&
                        Strings.Compare(script.TriggerParams[1], "PONG") &&
                        Grouping.CheckGroup(script) &&
                        UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], nickMask, out userLevel)) {
                        if (script.NotHalted && eatMessage != EatData.EatNone) continue;
                        lastEvent = script.FullPath;
                        // $clevel is the access level with leading plus signs dropped, so "+5"
                        // becomes "5". $halted is "$true" when a plugin or an earlier script
                        // suppressed the event.
                        var eParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "$halted", (eatMessage != EatData.EatNone) ? "$true" : "$false" }, { "$ulevel", userLevel }, { "$clevel", script.TriggerParams[0].TrimStart('+') }, { "$msgtags", messageTags } };
                        var result = Scripting.Scripting.OnBeforeEvent(new Script(script), "PONG", null, null, server, server.Name, message.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), message.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), message.Split(' '), eParams, new List<ModesStruct>(), eatMessage != EatData.EatNone);
                        if (eatMessage == EatData.EatNone && result) eatMessage = EatData.EatText;
                    }
                }
            }

            // EatAll from a plugin ends handling here, so no "on" script runs.
            if (eatMessage == EatData.EatAll) {
                return;
            }

            // With scripting events off, only the plugin notification has any effect.
            if (!Scripting.Scripting.Events) {
                return;
            }

            //on event
            lastEvent = string.Empty;
            for (int i = 0; i < Scripting.Scripting.OnEvents.Count; i++) {
                CoreScript script = Scripting.Scripting.OnEvents[i];
                // Unlike the before loop, this loop has no NotHalted check, so scripts also run
                // after suppression and learn about it only through $halted.
                if (!Strings.Compare(lastEvent, script.FullPath)) {
                    string userLevel;
                    if (script.TriggerParams != null &&
                        Strings.Compare(script.TriggerParams[1], "PONG") &&
                        Grouping.CheckGroup(script) &&
                        UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], nickMask, out userLevel)) {
                        lastEvent = script.FullPath;
                        var eParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "$halted", (eatMessage != EatData.EatNone) ? "$true" : "$false" }, { "$ulevel", userLevel }, { "$clevel", script.TriggerParams[0].TrimStart('+') }, { "$msgtags", messageTags } };
                        long eventId = Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0;
                        // The message, raw line and raw bytes are split on spaces both with empty
                        // tokens dropped and with them kept, so doubled spaces give empty entries
                        // in the second form. Each call gets fresh, empty variable, alias and mode
                        // collections.
                        Scripting.Scripting.OnEvent(new Script(script), "PONG", eventId, string.Empty, null, null, server, server.Name, message.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), message.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), message.Split(' '), eParams, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModesStruct>());
                    }
                }
            }
        }
    }
}
