/*
 * Lets scripts inspect and rewrite each raw line in either direction. Every PARSELINE on-event
 * whose direction and match pattern fit is run through OnBeforeEvent in list order. After each
 * call, the line text and UTF-8 flag are read back from the identifier dictionary, so each later
 * script sees the previous script's output. The final text is returned, and utf8 is written back
 * through the ref parameter. A script returning true sets halt to EatText, which only affects
 * later NotHalted events and the $halted value they see.
 */
using System;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnParseLine
    {
        // IrcCore event handlers
        internal static string IRCCore_OnParseLine(string data, string rawBytes, bool type, ref bool utf8, Core.Server server)
        {
            // User event will only be called once
            if (!Scripting.Scripting.Events)
            {
                // With scripting off, data is returned unchanged.
                return data;
            }
            var halt = Utils.Enums.EatData.EatNone;
            // A parsed line has no sender to check, so access levels are tested against the
            // client's own nick with a wildcard user@host.
            var fullAddress = server.Nick + "!*@*";
            var lastScript = String.Empty;
            for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
            {
                var ev = Scripting.Scripting.OnEvents[i];
                if (Utils.Strings.Compare(lastScript, ev.FullPath, true))
                    continue;
                if (ev.TriggerParams == null)
                    continue;
                if (!Utils.Strings.Compare(ev.TriggerParams[1], "PARSELINE", true))
                    continue;
                if (!Scripting.Classes.Grouping.CheckGroup(ev))
                    continue;
                // TriggerParams[2] is the direction: "*" matches both, "in" only lines where type
                // is true, "out" only lines where it is false; any other value matches neither.
                if (!Utils.Strings.Compare(ev.TriggerParams[2], "*", false) && ((type && !Utils.Strings.Compare(ev.TriggerParams[2], "in", true)) ||
                                                                                (!type && !Utils.Strings.Compare(ev.TriggerParams[2], "out", true))))
                    continue;
                if ((ev.NotHalted && halt != Utils.Enums.EatData.EatNone) ||
                    !Scripting.Classes.UserAccessLevels.CheckAccessLevel(ev.TriggerParams[0], fullAddress, out var userLevel)) continue;

                // TriggerParams[3] is evaluated like a script parameter, with the current line
                // text passed as both the message and the raw message.
                var param = Scripting.Scripting.EvalParameter(ev.TriggerParams[3], ev.FullPath,
                                                                            null, null, server, server.Name,
                                                                            data, data, rawBytes);

                // Regex events store their pattern object in the shared RegularExp.MetaRegexExt
                // slot before the match test, so the slot is replaced even when the event is then
                // skipped. The pattern is tested against rawBytes, not against data as rewritten
                // by earlier scripts.
                var rex = ev.Regex ? new Utils.RegexExt.MetaRegexExt(param) : new Utils.RegexExt.MetaRegexExt(param, true);
                if (ev.Regex)
                {
                    Scripting.Classes.RegularExp.MetaRegexExt = rex;
                }
                if (!rex.ValidRegex || rex.Matches(rawBytes).Count == 0) continue;

                lastScript = ev.FullPath;
                // $parseline and $parseutf carry the current line and flag into the script;
                // $parseem starts at $false and is raised only by the echo-message check below.
                var identifiers = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    {"$halted", halt != Utils.Enums.EatData.EatNone ? "$true" : "$false"},
                    {"$ulevel", userLevel},
                    {"$clevel", ev.TriggerParams[0].TrimStart('+')},
                    {"$parsetype", type ? "in" : "out"},
                    {"$parseline", data},
                    {"$parseutf", utf8 ? "$true" : "$false"},
                    {"$matchkey", param},
                    {"$rawbytes", rawBytes},
                    {"$parseem", "$false"},
                };

                // For incoming lines on a server using echo-message, a leading @tag block is
                // removed and its label= value kept; e.g. "@label=a1 :me!u@h PRIVMSG #c :hi" gives
                // label "a1" and the words ":me!u@h", "PRIVMSG", "#c", ":hi".
                if (server.UsingEchoMessage & type)
                {
                    var data2 = data.Split(' ');
                    var label = String.Empty;
                    if (data2.Length != 0 && data2[0].StartsWith("@", StringComparison.Ordinal))
                    {
                        var tags = Core.IRCv3.MessageTags.Split(data2[0].Substring(1));
                        foreach (var t in tags)
                        {
                            if (t.StartsWith("label=", StringComparison.OrdinalIgnoreCase))
                            {
                                label = t.Substring(6);
                            }
                        }
                        data2 = string.Join(" ", data2, 1, data2.Length - 1).Split(' ');
                    }
                    // When the server uses labels, only lines whose label is in server.Labels
                    // count; at least three words are needed so that prefix, command and target
                    // exist.
                    if ((!server.HasLabel || server.Labels.Contains(label)) && data2.Length > 2)
                    {
                        if (Utils.Strings.Compare(data2[1], "PRIVMSG", true) ||
                            Utils.Strings.Compare(data2[1], "NOTICE", true))
                        {
                            var from = data2[0];
                            var npos = from.IndexOf("!", StringComparison.Ordinal);
                            var apos = from.IndexOf("@", StringComparison.Ordinal);
                            // The nick is the prefix text before '!' with a leading ':' dropped; a
                            // case-insensitive match with the client's own nick marks the line as
                            // an echo of the client's own PRIVMSG or NOTICE.
                            if (npos > -1 && apos > -1)
                            {
                                var nick = from.Substring(0, npos);
                                nick = nick[0] == ':' ? nick.Substring(1) : nick;
                                if (Utils.Strings.Compare(nick, server.Nick, true))
                                {
                                    identifiers["$parseem"] = "$true";
                                }
                            }
                        }
                    }
                }

                var result = Scripting.Scripting.OnBeforeEvent(new Scripting.Script(ev), "PARSELINE",
                                                                             null, null,
                                                                             server, server.Name,
                                                                             new string[0],
                                                                             new string[0],
                                                                             new string[0],
                                                                             new string[0],
                                                                             new string[0],
                                                                             new string[0],
                                                                             identifiers,
                                                                             new System.Collections.Generic.List<Core.ModeParser.ModesStruct>(),
                                                                             halt != Utils.Enums.EatData.EatNone);
                // If a script removed $parseline, the line falls back to rawBytes; if it removed
                // $parseutf, the flag becomes true.
                data = identifiers.ContainsKey("$parseline") ? identifiers["$parseline"] : rawBytes;
                utf8 = !identifiers.ContainsKey("$parseutf") || (identifiers["$parseutf"] == "$true");
                if (halt == Utils.Enums.EatData.EatNone & result)
                    halt = Utils.Enums.EatData.EatText;
            }
            return data;
        }
    }
}
