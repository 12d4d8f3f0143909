/*
 * Handles a user mode change reported on a server. The v2 plugin host sees it first, then the v1
 * host, each receiving the eat state the previous one left; EatAll ends processing. ON USERMODE
 * before-event scripts may then turn EatNone into EatText. Next the window titles, nick and server
 * displays are refreshed, and a "sets mode" line is printed unless something ate the event. ON
 * USERMODE after-event scripts run last. Unlike the kick handler, these scripts have no window
 * filter and receive no channel.
 */
using System;
using System.Collections.Generic;
using ZensaLix.GUI;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.IRC.Core;
using ZensaLix.Options;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;

namespace ZensaLix.IRC.Client.Events
{
    using Scripting = ZensaLix.IRC.Scripting.Scripting;

    internal static class OnUserMode
    {
        internal static void IRCCore_OnUserMode(Server server, User user, string modes, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
        {
            var eatdata = EatData.EatNone;

            // Message tags are parsed into an array for the v2 host, and its result feeds the v1
            // call, so the v1 host sees what the v2 host decided.
            eatdata = PluginHostv2.SendUserMode(server.ServerWrapperv2, modes, rawMessage, rawBytes, serverTime, Core.IRCv3.MessageTags.MessageTagsArray(messageTags), eatdata);
            eatdata = PluginHost.SendUserMode(server.ServerWrapper, modes, eatdata);

            if (eatdata == EatData.EatAll)
                return;

            var strUser = user.Mask;
            // Tracks the FullPath of the script that fired last, so consecutive entries from that
            // script fire only once per pass.
            var lastScript = string.Empty;

            #region Script Events - ON USERMODE
            //oBeforeEvents
            if (Scripting.Events)
            {
                for (var i = 0; i < Scripting.OnBeforeEvents.Count; i++)
                {
                    var sEvent = Scripting.OnBeforeEvents[i];
                    string strLevel;
                    // TriggerParams[0] is the level and [1] the event name. An entry must name
                    // USERMODE, pass Grouping.CheckGroup and pass the level check against the
                    // user's mask, which sets strLevel.
                    if (!lastScript.Equals(sEvent.FullPath, StringComparison.OrdinalIgnoreCase) && sEvent.TriggerParams != null 
                        && sEvent.TriggerParams[1].Equals("USERMODE", StringComparison.OrdinalIgnoreCase)
                        && Grouping.CheckGroup(sEvent)
                        && UserAccessLevels.CheckAccessLevel(sEvent.TriggerParams[0], strUser, out strLevel))
                    {
                        // NotHalted entries are skipped once plugins or an earlier script ate the
                        // event. No Me, NotMe or OnlyOps checks apply here.
                        if (sEvent.NotHalted && eatdata != EatData.EatNone) continue;

                        // Set before the script runs, so a later entry from the same script is
                        // skipped whether or not this one halts.
                        lastScript = sEvent.FullPath;
                        var htOptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        htOptions.Add("$halted", eatdata == EatData.EatNone ? "$false" : "$true");
                        htOptions.Add("$ulevel", strLevel);
                        htOptions.Add("$clevel", sEvent.TriggerParams[0].TrimStart('+'));
                        htOptions.Add("$msgtags", messageTags);
                        if (serverStamp)
                        {
                            htOptions.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                        }

                        // Channel is null and the server name serves as the window, because user
                        // modes belong to the server connection rather than a channel. The first
                        // two arrays drop empty tokens; the later ones keep them.
                        bool bok = Scripting.OnBeforeEvent(new Script(sEvent), "USERMODE", user, null, server, server.Name,
                            modes.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                            modes.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), modes.Split(' '), htOptions, new List<ModeParser.ModesStruct>(), eatdata != EatData.EatNone);

                        // The first script that returns true while nothing was eaten sets EatText.
                        // That hides the printed line below but not the refreshes.
                        if (eatdata == EatData.EatNone && bok)
                            eatdata = EatData.EatText;
                    }
                }
            }
            #endregion

            // These refreshes run whenever processing gets this far, even if the text was eaten,
            // so the displays follow the new modes.
            WindowControl.RefreshAllWindowTitles();
            WindowControl.RefreshNick();
            WindowControl.RefreshServer();

            if (eatdata == EatData.EatNone)
            {
                var boldMode = Options.Options.BoldiFyText(modes);
                // An EventList[UserModes] value of 1 routes the line to the server window; any
                // other value sends it to whichever window is selected.
                Messages.Insert(null, String.Empty, String.Empty, Options.Options.BoldiFyText(user.Nick) + " sets mode: " + boldMode, Options.Options.EventList[EventName.UserModes] == 1 ? server.Name : WindowControl.SelectedWindow,
                    MessageType.MsgServer, ColorOptions.GetEventColor(EventNameColors.Mode), localTime);
            }

            #region Script Events - ON USERMODE
            //oEvents
            if (!Scripting.Events)
                return;

            // Reset so the after-event pass starts with no script marked as fired.
            lastScript = string.Empty;
            for (var i = 0; i < Scripting.OnEvents.Count; i++)
            {
                var sEvent = Scripting.OnEvents[i];
                string strLevel;
                if (!lastScript.Equals(sEvent.FullPath, StringComparison.OrdinalIgnoreCase) && sEvent.TriggerParams != null 
                    && sEvent.TriggerParams[1].Equals("USERMODE", StringComparison.OrdinalIgnoreCase)
                    && Grouping.CheckGroup(sEvent)
                    && UserAccessLevels.CheckAccessLevel(sEvent.TriggerParams[0], strUser, out strLevel))
                {
                    if (sEvent.NotHalted && eatdata != EatData.EatNone) continue;

                    lastScript = sEvent.FullPath;
                    var htOptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    htOptions.Add("$halted", eatdata == EatData.EatNone ? "$false" : "$true");
                    htOptions.Add("$ulevel", strLevel);
                    htOptions.Add("$clevel", sEvent.TriggerParams[0].TrimStart('+'));
                    htOptions.Add("$msgtags", messageTags);
                    if (serverStamp)
                    {
                        htOptions.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                    }

                    long eventId;
                    // Ids come from the shared counter. At long.MaxValue - 1 the id is 0 and the
                    // counter stays where it is.
                    if (Scripting.EventId != long.MaxValue - 1)
                        eventId = ++Scripting.EventId;
                    else
                        eventId = 0;

                    // The return value is ignored, so after-event scripts cannot change what was
                    // already shown.
                    Scripting.OnEvent(new Script(sEvent), "USERMODE", eventId, string.Empty, user, null, server, server.Name,
                        modes.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                        modes.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), modes.Split(' '), htOptions,
                        new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                        new List<string>(), new List<Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                }
            }
            #endregion
        }
    }
}
