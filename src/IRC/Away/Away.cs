/*
 * Keeps per-network away settings and acts on them when the user goes away or comes back. LoadAway
 * fills the shared Items dictionary from an [AwayItems] section of the first-run options, then
 * from away.ini. For a network that appears in both, away.ini values overwrite the earlier ones
 * and its list entries are appended. ToggleAway and CheckSendMessage use a network's own entry
 * unless it is set to use global settings, and otherwise fall back to the "Other Networks" entry;
 * with neither present they do nothing. CheckAway turns idle time into an automatic ToggleAway
 * call, which sends AWAY and NICK, posts to windows and runs the configured commands.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;

#endregion

namespace ZensaLix.IRC.Away
{
    /// <summary>
    /// AdiIRC Away code
    /// </summary>
    internal static class Away
    {
        /// <summary>
        /// Backing field for UseAway. The property setter also refreshes the main form's away menu,
        /// so assign through the property to keep the menu in step.
        /// </summary>
        private static bool useAway;

        /// <summary>
        /// Settings keyed by network name, plus the "Other Networks" entry used as the fallback.
        /// Filled by LoadAway and read by ToggleAway and CheckSendMessage.
        /// </summary>
        internal static readonly Dictionary<string, AwayItems> Items = new Dictionary<string, AwayItems>();

        internal static bool UseAutoAway;
        internal static bool UseAutoBack;
        /// <summary>
        /// Minutes of idle time after which CheckAway marks a server away. It is compared against
        /// whole minutes, so 10 means at least 600 seconds.
        /// </summary>
        internal static int AutoAwayMin = 10;

        internal static DateTime GlobalIdleTime = DateTime.UtcNow;

        internal static bool UseAway
        {
            get => useAway;
            set
            {
                useAway = value;
                // Every assignment refreshes the menu, even when the value does not change.
                Options.Options.MainForm.ToggleAwayMenu();
            }
        }

        /// <summary>
        /// Load Away settings
        /// </summary>
        internal static void LoadAway()
        {
            // Clearing first means a reload starts from an empty set instead of merging with
            // earlier settings.
            Items.Clear();
            // Reused buffer: index 0 holds the text before the first '=' and index 1 holds the
            // rest of the line.
            var line = new string[] { "", "" };

            AwayItems awayItem = null;
            if (Options.Options.FirstRunOptions.Count > 0)
            {
                // Scans for the first [AwayItems] header. The inner loop consumes that section and
                // the break ends the outer scan, so a later [AwayItems] header is not read.
                for (var i = 0; i < Options.Options.FirstRunOptions.Count; i++)
                {
                    if (!Options.Options.FirstRunOptions[i].Compare("[AwayItems]"))
                        continue;
                    i++;
                    // The section ends at the end of the list, at an empty line, or at the next
                    // line starting with '['.
                    while (i < Options.Options.FirstRunOptions.Count &&
                           !string.IsNullOrEmpty(Options.Options.FirstRunOptions[i]) &&
                           !(Options.Options.FirstRunOptions[i][0] == '['))
                    {
                        var pos = Options.Options.FirstRunOptions[i].IndexOf("=", StringComparison.Ordinal);
                        // pos > 0 skips lines with no '=' and lines that start with '=', which
                        // would give an empty key.
                        if (pos > 0)
                        {
                            line[0] = Options.Options.FirstRunOptions[i].Substring(0, pos);
                            pos++;
                            line[1] = Options.Options.FirstRunOptions[i].Substring(pos,
                                Options.Options.FirstRunOptions[i].Length - pos);

                            // Values are '¦'-separated. An AwayNetwork record needs at least 11
                            // tokens: the tag, the network, six booleans in tokens 2 to 7, then
                            // the away nick, the away message and the back message.
                            var tokens = line[1].Split('¦');
                            if (tokens.Length > 10 && tokens[0].Compare("AwayNetwork"))
                            {
                                if (!Items.ContainsKey(tokens[1]))
                                    Items.Add(tokens[1], new AwayItems(tokens[1]));

                                awayItem = Items[tokens[1]];
                                awayItem.UseGlobal = tokens[2].IsBool();
                                awayItem.ShowAwayChannels = tokens[3].IsBool();
                                awayItem.ShowAwayPrivates = tokens[4].IsBool();
                                awayItem.ShowAwayHighlights = tokens[5].IsBool();
                                awayItem.ShowBackchannels = tokens[6].IsBool();
                                awayItem.ChangeNick = tokens[7].IsBool();
                                awayItem.AwayNick = tokens[8];
                                awayItem.AwayMessage = tokens[9];
                                awayItem.BackMessage = tokens[10];
                            }

                            // AwayCmd, AwayIgnore and BackCmd records attach to the nearest
                            // AwayNetwork record above them. Before any such record they are
                            // dropped, and values already in the list are skipped.
                            if (awayItem != null && tokens.Length > 1 && tokens[0].Compare("AwayCmd") &&
                                !awayItem.AwayCommands.Contains(tokens[1]))
                            {
                                awayItem.AwayCommands.Add(tokens[1]);
                            }

                            if (awayItem != null && tokens.Length > 1 && tokens[0].Compare("AwayIgnore") &&
                                !awayItem.AwayIgnores.Contains(tokens[1]))
                            {
                                awayItem.AwayIgnores.Add(tokens[1]);
                            }

                            if (awayItem != null && tokens.Length > 1 && tokens[0].Compare("BackCmd") &&
                                !awayItem.BackCommands.Contains(tokens[1]))
                            {
                                awayItem.BackCommands.Add(tokens[1]);
                            }
                        }

                        i++;
                    }
                    break;
                }
            }

            // away.ini is read after the first-run options, so it overwrites their values for the
            // same network and appends to their lists.
            var filePath = Files.Combine(Program.ConfDir, "away.ini");
            if (!File.Exists(filePath))
                return;

            // Reset so that away.ini lines before its own first network line are not attached to
            // an item left over from the first-run section.
            awayItem = null;
            var allLines = Files.ReadFile(filePath);
            for (var lineNum = 0; lineNum < allLines.Count; lineNum++)
            {
                var pos = allLines[lineNum].IndexOf("=", StringComparison.Ordinal);
                // Lines without '=' are skipped, which includes section headers.
                if (pos <= -1)
                    continue;

                line[0] = allLines[lineNum].Substring(0, pos);
                pos++;
                line[1] = allLines[lineNum].Substring(pos, allLines[lineNum].Length - pos);

                // A key starting with "network" selects the item that the following lines update,
                // and creates it if needed.
                if (line[0].StartsWith("network", StringComparison.Ordinal))
                {
                    // The localized Other Networks name is stored under the fixed key "Other
                    // Networks", which is the key ToggleAway and CheckSendMessage look up.
                    var network = line[1].Compare(Language.OtherNetworks) ? "Other Networks" : line[1];
                    if (!Items.ContainsKey(network))
                        Items.Add(network, new AwayItems(network));

                    awayItem = Items[network];
                    continue;
                }

                // Settings that come before any network line have no item to apply to and are
                // ignored.
                if (awayItem == null)
                    continue;
                switch (line[0])
                {
                    case "CONF_awayglobal":
                        // Each boolean option is true only when the value matches "true"; any
                        // other value sets it false.
                        awayItem.UseGlobal = line[1].Compare("true");
                        break;

                    case "CONF_awaynick":
                        awayItem.AwayNick = line[1];
                        break;

                    case "CONF_awaynotc":
                        awayItem.ShowAwayChannels = line[1].Compare("true");
                        break;

                    case "CONF_awaynotp":
                        awayItem.ShowAwayPrivates = line[1].Compare("true");
                        break;

                    case "CONF_awaynoth":
                        awayItem.ShowAwayHighlights = line[1].Compare("true");
                        break;

                    case "CONF_awaymsg":
                        awayItem.AwayMessage = line[1];
                        break;

                    case "CONF_backnotc":
                        awayItem.ShowBackchannels = line[1].Compare("true");
                        break;

                    case "CONF_awaycnick":
                        awayItem.ChangeNick = line[1].Compare("true");
                        break;

                    case "CONF_backmsg":
                        awayItem.BackMessage = line[1];
                        break;

                    default:
                        // List keys are matched by prefix, so numbered keys such as awaycmd1 and
                        // awaycmd2 all feed the same list. A repeated value is kept once.
                        if (line[0].StartsWith("awaycmd", StringComparison.Ordinal))
                        {
                            if (!awayItem.AwayCommands.Contains(line[1]))
                                awayItem.AwayCommands.Add(line[1]);
                        }
                        else if (line[0].StartsWith("awayignore", StringComparison.Ordinal))
                        {
                            if (!awayItem.AwayIgnores.Contains(line[1]))
                                awayItem.AwayIgnores.Add(line[1]);
                        }
                        else if (line[0].StartsWith("backcmd", StringComparison.Ordinal))
                        {
                            if (!awayItem.BackCommands.Contains(line[1]))
                                awayItem.BackCommands.Add(line[1]);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Check if Auto Away is enabled and change away state as needed
        /// </summary>
        /// <param name="server">Server</param>
        internal static void CheckAway(Server server)
        {
            // Does nothing when away handling or auto away is off, or when the server is already
            // away.
            if (!UseAway || !UseAutoAway || server == null || server.Away)
                return;

            // Truncating to whole seconds and then dividing by 60 gives whole idle minutes. For
            // example, 659 seconds becomes 10 and meets the default AutoAwayMin of 10, while 599
            // seconds becomes 9.
            var idle = (int)(DateTime.UtcNow - server.IdleTime).TotalSeconds;
            idle /= 60;

            if (idle >= AutoAwayMin)
                ToggleAway(server, true, string.Empty);
        }

        /// <summary>
        /// Toggle away state
        /// </summary>
        /// <param name="server">Server</param>
        /// <param name="isaway">Away or not</param>
        /// <param name="message">Message to replace default with</param>
        internal static void ToggleAway(Server server, bool isaway, string message)
        {
            if (server == null)
                return;

            // Returns when away handling is off, when the server already has the requested state,
            // or when server.HasAway is false.
            if (!UseAway || server.Away == isaway || !server.HasAway)
                return;

            AwayItems awayItem = null;

            // The network's own entry is used only when it is not set to UseGlobal; otherwise the
            // "Other Networks" entry applies. With neither present the call returns without
            // sending anything.
            if (Items.ContainsKey(server.Network) && !Items[server.Network].UseGlobal)
                awayItem = Items[server.Network];
            else if (Items.ContainsKey("Other Networks"))
                awayItem = Items["Other Networks"];

            if (awayItem == null)
                return;

            string msg;
            List<string> cmds;

            if (isaway)
            {
                // A caller-supplied message replaces the configured one. FixTime is applied with
                // the current local time before identifiers are evaluated.
                msg = string.IsNullOrEmpty(message) ? awayItem.AwayMessage : message;
                msg = msg.FixTime(DateTime.Now);
                // A temporary script context carries the server, the user entry for the current
                // nick if one exists, and the selected window. Identifiers in the message are
                // evaluated against this connection.
                var scr = new Script(new CoreScript(string.Empty))
                {
                    User = server.Users.ContainsKey(server.Nick) ? server.Users[server.Nick] : null,
                    Server = server,
                    Window = WindowControl.SelectedWindow
                };
                var tokens = MetaIdentifiers.ParseIdentifiers(msg, false, false, scr, 1, true);
                msg = Scripting.Scripting.ExecuteIdentifiersWrapper(scr, 1, tokens).Trim();

                // If evaluation leaves nothing, "Away" is stored and sent instead, because an AWAY
                // command with no text would clear the away state rather than set it.
                server.AwayMessage = string.IsNullOrEmpty(msg) ? "Away" : msg;
                server.SendRaw("AWAY :" + server.AwayMessage, false, true);

                if (awayItem.ChangeNick)
                {
                    // The current nick is saved so the back path can restore it, and "$nick" in
                    // the away nick is replaced with it. For example, "$nick|afk" becomes
                    // "foo|afk" for the nick foo.
                    awayItem.Nick = server.Nick;
                    server.SendRaw("NICK " + awayItem.AwayNick.Replace("$nick", awayItem.Nick), false, true);
                }
            }
            else
            {
                // The back message runs FixTime against server.AwayTime rather than the current
                // time.
                msg = awayItem.BackMessage.FixTime(server.AwayTime);
                var scr = new Script(new CoreScript(string.Empty))
                {
                    User = server.Users.ContainsKey(server.Nick) ? server.Users[server.Nick] : null,
                    Server = server,
                    Window = WindowControl.SelectedWindow
                };
                var tokens = MetaIdentifiers.ParseIdentifiers(msg, false, false, scr, 1, true);
                msg = Scripting.Scripting.ExecuteIdentifiersWrapper(scr, 1, tokens).Trim();

                // AWAY with no text clears the away state on the server.
                server.SendRaw("AWAY", false, true);
                
                // The saved nick is restored only if one was recorded when going away.
                if (awayItem.ChangeNick && !string.IsNullOrEmpty(awayItem.Nick))
                    server.SendRaw("NICK " + awayItem.Nick, false, true);
            }

            // The away message is posted when ShowAwayChannels is set, and the back message when
            // ShowBackchannels is set. Only this server's channel and private windows that match
            // no ignore pattern receive it.
            if ((awayItem.ShowAwayChannels && isaway) || (awayItem.ShowBackchannels && !isaway))
            {
                foreach (var window in WindowControl.Windows)
                {
                    if (window == null || window.Server != server)
                        continue;

                    if (window.WindowType != Enums.WindowType.Private && window.WindowType != Enums.WindowType.Channel)
                        continue;

                    if (awayItem.ContainsIgnore(window.WindowName))
                        continue;

                    Scripting.Scripting.ExecuteAlias($"/msg {window.WindowName} {msg}", window.Name, null, 0, false, false, false);
                }
            }

            // Each non-empty command is parsed into a fresh script and run as an event against
            // this server and the selected window, with empty argument, variable and mode
            // collections.
            cmds = isaway ? awayItem.AwayCommands : awayItem.BackCommands;
            for (int i = 0; i < cmds.Count; i++)
            {
                if (!string.IsNullOrEmpty(cmds[i]))
                {
                    var script = new CoreScript(string.Empty);
                    Parser.Parse(script, cmds[i], 0, false);
                    Scripting.Scripting.OnEvent(new Script(script),
                        string.Empty, 0, string.Empty, null, null,
                        server,
                        WindowControl.SelectedWindow,
                        new string[0],
                        new string[0],
                        new string[0],
                        new string[0],
                        new string[0],
                        new string[0], new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                        new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                        new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                        new List<string>(),
                        new List<Scripting.Scripting.Calias>(), new List<ModesStruct>(), null, null, false, true,
                        string.Empty, false, string.Empty);
                }
            }
        }

        /// <summary>
        /// Check if we should send AWAY reply for this message and send if needed
        /// </summary>
        /// <param name="server">Server</param>
        /// <param name="user">User</param>
        /// <param name="isPrivate">Is the message a private message?</param>
        internal static void CheckSendMessage(Server server, string user, bool isPrivate)
        {
            // Uses the same entry selection as ToggleAway. Users who match an ignore pattern and
            // the current nick itself get no reply.
            if (server == null || !UseAway)
                return;

            AwayItems awayItem = null;

            if (Items.ContainsKey(server.Network) && !Items[server.Network].UseGlobal)
                awayItem = Items[server.Network];
            else if (Items.ContainsKey("Other Networks"))
                awayItem = Items["Other Networks"];

            if (awayItem == null || awayItem.ContainsIgnore(user))
                return;

            if (user.Compare(server.Nick))
                return;

            // Private messages get a reply only when ShowAwayPrivates is set, and other messages
            // only when ShowAwayHighlights is set. The reply uses the configured away message with
            // FixTime against server.AwayTime, not the evaluated server.AwayMessage.
            if ((isPrivate && awayItem.ShowAwayPrivates) || (!isPrivate && awayItem.ShowAwayHighlights))
                Scripting.Scripting.ExecuteAlias("/!.msg " + user + " " + awayItem.AwayMessage.FixTime(server.AwayTime),
                    server.Name, null, 0, false, false, false);
        }
    }
}
