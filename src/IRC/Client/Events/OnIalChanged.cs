/*
 * Reacts to the IAL-changed event for one user. It refreshes that user's query window title if the
 * window is open, then runs "on CHGIAL" script events. Nothing in this handler changes eatText, so
 * NotHalted never skips an event and $halted is always "$false". Events are further filtered by
 * the Me and NotMe flags against the own nick and by Tokens.IsDialogTok on the evaluated match
 * text.
 */
using ZensaLix.GUI;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;
using System.Collections.Generic;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnIalChanged
    {
        #region IRCCore OnIalChanged

        internal static void IRCCore_OnIalChanged(IRC.Core.Server server, User user, string rawMessage, string rawBytes, string messageTags, DateTime serverTime, bool serverStamp)
        {
            // Update query window title (if open)
            var fw = "\u0002" + user.Nick + "¦" + server.Name;
            if (WindowControl.CheckWindow(fw))
                WindowControl.RefreshPrivWindowTitle(WindowControl.GetFormWindow(fw));

            var eatText = EatData.EatNone;

            // Script Event
            var lastEvent = string.Empty;
            // Access levels are checked against the own nick on the user's server with a wildcard
            // user and host.
            var initiator = user.Server.Nick + "!*@*";
            if (Scripting.Scripting.Events)
            {
                for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                {
                    var evt = Scripting.Scripting.OnEvents[i];
                    // An event with the same FullPath as the last one that ran is skipped, so
                    // consecutive CHGIAL handlers from one script fire once.
                    if (Strings.Compare(lastEvent, evt.FullPath, true))
                        continue;
                    if (evt.TriggerParams == null ||
                        !Strings.Compare(evt.TriggerParams[1], "CHGIAL", true))
                        continue;
                    if (!Grouping.CheckGroup(evt))
                        continue;
                    if (!UserAccessLevels.CheckAccessLevel(evt.TriggerParams[0], initiator, out var userLevelEvent))
                        continue;
                    if (evt.NotHalted && eatText != EatData.EatNone)
                        continue;
                    // NotMe events skip changes to the own nick, and Me events skip changes to
                    // anyone else; both compare with Strings.Compare against server.Nick.
                    if (evt.NotMe && Strings.Compare(user.Nick, server.Nick, true))
                        continue;
                    if (evt.Me && !Strings.Compare(user.Nick, server.Nick, true))
                        continue;

                    // The match text is evaluated with the query window key and the nick as
                    // context, and the event runs only when Tokens.IsDialogTok accepts the nick
                    // against it.
                    var reg = Scripting.Scripting.EvalParameter(evt.TriggerParams[2], evt.FullPath, null, user, server, fw, user.Nick, rawMessage, rawBytes);
                    if (!Tokens.IsDialogTok(user.Nick, reg))
                        continue;

                    lastEvent = evt.FullPath;

                    var hashTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$halted", eatText != EatData.EatNone ? "$true" : "$false"},
                        {"$ulevel", userLevelEvent},
                        {"$clevel", evt.TriggerParams[0].TrimStart('+')},
                        {"$msgtags", messageTags}
                    };

                    if (serverStamp)
                        hashTable.Add("$msgstamp", Date.DateToUnixTime(serverTime).ToString());

                    // No message text exists for this event, so the message token arrays are
                    // empty, and only the raw line and raw bytes are passed as tokens.
                    Scripting.Scripting.OnEvent(new Script(evt), "CHGIAL", Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0, string.Empty, user, null, server,
                                                server.Name, Array.Empty<string>(), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), Array.Empty<string>(), rawMessage.Split(' '),
                                                rawBytes.Split(' '), Array.Empty<string>(), hashTable,
                                                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                }
            }
        }

        #endregion 
    }
}
