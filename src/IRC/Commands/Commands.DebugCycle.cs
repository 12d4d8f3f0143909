/*
 * Implements several client commands that share the static Commands class: per-server debug
 * output, showing or opening configuration folders, rejoining and cycling channels, a web search
 * on a background thread, and timed ban removal. Each command receives its input as a string array
 * whose element 0 is the command name, so arguments start at index 1. Delayed channel cycling uses
 * one shared Windows Forms timer whose Tag carries the server from Cycle to its tick handler. The
 * search thread sends every message back through MainForm.Invoke, so windows and aliases are only
 * touched on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using Timer = System.Windows.Forms.Timer;

namespace ZensaLix.IRC.Commands
{
    internal static partial class Commands
    {
        /// <summary>
        /// Single timer shared by every delayed cycle; a later Cycle call with a delay overwrites
        /// the interval and the Tag server of any cycle still pending.
        /// </summary>
        private static readonly Timer CycleChans = new Timer();
        /// <summary>
        /// Instance of the beep counter defined below; setting its Max resets the tick count.
        /// </summary>
        private static readonly BeepTimer BeepTimerTimer = new BeepTimer(); 
        
        /// <summary>
        /// Parses an optional flag token, an optional numeric colour and a target. It then either
        /// configures the script debug window (-s), or replaces server.Debug with a new
        /// ServerDebug, or with null to switch output off. For example "/debug -te 4 on" sets
        /// timestamp and extra debug, uses colour 4 and logs to debug.log.
        /// </summary>
        internal static void Debug(string[] param, string window, bool quiet, Server server, Scripting.Script script, int line)
        {
            if (server == null) return;

            // i moves past each token as it is used (flags, colour, target), so every later check
            // reads the next unused argument.
            int i = 1; //start param offset
            bool identifier = false;
            bool minimized = false;
            bool timestamp = false;
            bool extraDebug = false;
            bool closeWindow = false;
            bool openDebug = false;
            bool preEval = true;
            bool timers = false;
            int recieveColor = -1;
            int sendColor = -1;
            int utfEncode = 0;
            // Colour used when no numeric argument follows the flags.
            int color = 16;
            int dccColor = -1;

            // Only a token starting with '-' is read as flags. Each character is handled in turn,
            // and characters with no case, such as the digits of -r5, fall through the switch
            // unchanged.
            if (i < param.Length && !string.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (int j = 0; j < param[i].Length; j++)
                {
                    char c = param[i][j];

                    switch (c)
                    {
                        case 'c':
                            closeWindow = true;
                            break;
                        case 'i':
                            identifier = true;
                            break;
                        case 'n':
                            minimized = true;
                            break;
                        case 't':
                            timestamp = true;
                            break;
                        case 'e':
                            extraDebug = true;
                            break;
                        case 's':
                            openDebug = true;
                            break;
                        case 'a':
                            preEval = false;
                            break;
                        case 'g':
                            timers = true;
                            break;
                        case 'd':
                            // -d takes at most one following digit, so -d12 gives 1 and the 2 is
                            // then ignored as an unknown character. A bare -d gives 0, which still
                            // counts as set, because only -1 leaves it off.
                            if (j + 1 < param[i].Length && char.IsDigit(param[i][j + 1]))
                            {
                                j++;
                                dccColor = Num.ToInt(param[i][j].ToString(), -1);
                            }
                            else
                            {
                                dccColor = 0;
                            }
                            break;
                        case 'r': // color for input
                            int iRev;
                            // Scans the run of digits after 'r' without moving j, and parses that
                            // run as the value. An empty run, as in a bare -r, parses to 0.
                            for (iRev = j + 1; iRev < param[i].Length && char.IsDigit(param[i][iRev]); iRev++) ;
                            recieveColor = Num.ToInt(param[1].Substring(j + 1, iRev-(j+1)), 0);
                            break;
                        case 'o': // color for output
                            int iOut;
                            for (iOut = j + 1; iOut < param[i].Length && char.IsDigit(param[i][iOut]); iOut++) ;
                            sendColor = Num.ToInt(param[1].Substring(j + 1, iOut - (j + 1)), 0);
                            break;
                        case 'U': // encode certain control codes
                            int iUtf;
                            for (iUtf = j + 1; iUtf < param[i].Length && char.IsDigit(param[i][iUtf]); iUtf++);
                            utfEncode = Num.ToInt(param[1].Substring(j + 1, iUtf-(j+1)), 0);
                            break;
                    }
                }
                i++;
            }

            // A purely numeric token after the flags becomes the output colour; any other token is
            // treated as the target below.
            if (i < param.Length && Num.IsIntNumeric(param[i]))
            {
                color = Num.ToInt(param[i], 16);
                i++;
            }

            // With -s the debug window is opened and configured, and the method returns without
            // touching server.Debug. The -t, -a, -g and -i flags then apply to that window rather
            // than to the server output.
            if (openDebug)
            {
                //Force debug to be open
                Options.Options.MainForm.OpenScriptsDebug(Options.Options.MainForm, EventArgs.Empty);
                if (timestamp)
                    RawLog.RawlogTimestamp = true;
                if (!preEval)
                    Options.Options.MainForm.DebugScripts.PreEval = false;
                if (timers)
                    Options.Options.MainForm.DebugScripts.Timers = false;

                if (identifier)
                {
                    // -i needs a following argument, which becomes the window's identifier;
                    // without one an invalid-parameters error is shown.
                    if (i >= param.Length)
                    {
                        Scripting.Scripting.ShowScriptError(script, param[0] + " :" + Language.InvalidParameters, line);
                        return;
                    }

                    Options.Options.MainForm.DebugScripts.Identfier = param[i];
                }
                return;
            }

            var name = string.Empty;
            // 'on' logs to debug.log. 'off' leaves name empty, so server.Debug becomes null below.
            // Any other token is used as the target name.
            if (i < param.Length && Strings.Compare(param[i], "on", true))
            {
                name = "debug.log";
            }
            else if (i < param.Length && Strings.Compare(param[i], "off", true))
            {
                // -c closes the current debug window only when its name starts with '@' and that
                // window still exists.
                if (closeWindow && server.Debug != null && server.Debug.Name.StartsWith("@", StringComparison.Ordinal)
                    && WindowControl.ContainsWindow(server.Debug.Name))
                {
                    Scripting.Classes.Windows.Window(("/window -c " + server.Debug.Name).Split(' '), server, script, line);
                }
            }
            else if (i < param.Length)
            {
                // Builds window switches such as "-n" or "-ne3" from -n and -d; with neither flag
                // it stays "-".
                var options = "-";
                if (minimized)
                    options += "n";
                if (dccColor > -1)
                    options += "e" + dccColor;

                // An '@' target that has no window yet is created through the /window command, and
                // its text view is then set to skip control codes.
                if (param[i].StartsWith("@", StringComparison.Ordinal) && !WindowControl.ContainsWindow(param[i]))
                {
                    Scripting.Classes.Windows.Window(("/window " + options + " " + param[i]).Split(' '), server, script, line);
                    var formWindow = WindowControl.FindWindow(param[i], server);
                    if (formWindow != null && formWindow.TextView != null)
                        formWindow.TextView.SkipControlCodes = true;
                }
                name = param[i];
            }
            // Consumed even when no target was given, in which case name stays empty and debug
            // output is switched off.
            i++;

            var block = string.Empty;
            // With -i, every remaining token, joined by spaces, becomes the identifier.
            if (identifier)
            {
                if (i >= param.Length)
                {
                    Scripting.Scripting.ShowScriptError(script, param[0] + " :" + Language.InvalidParameters, line);
                    return;
                }
                //identifier
                block = string.Join(" ", param, i, param.Length - i);
            }

            // Var
            ServerDebug debugOutput = null;
            if (!string.IsNullOrEmpty(name))
            {
                debugOutput = new ServerDebug();
                debugOutput.Name = name;
                debugOutput.ExtraDebug = extraDebug;
                // Ensures the identifier starts with '$', so "me" becomes "$me". When -i was not
                // given, block is empty and this stores "$" alone.
                debugOutput.Identifier = (!block.StartsWith("$", StringComparison.Ordinal) ? "$" : string.Empty) + block;
                debugOutput.Timestamp = timestamp;
                debugOutput.Color = color;
                debugOutput.RecieveColor = recieveColor;
                debugOutput.OutboundColor = sendColor;
                debugOutput.UtfEncode = utfEncode;
            }
            // Assigned on every path except -s, so an empty name turns debug off for this server.
            server.Debug = debugOutput;
            Scripting.Scripting.ClientMessage("Debug output " + (server.Debug == null ? "off" : "on (" + server.Debug.Name + ")"), window, false, quiet);
        }

        /// <summary>
        /// With a switch it opens one folder: -o the config folder, -t Themes, -s Scripts, -d the
        /// DCC folder, -l logs, -r the install directory, -i Dict. An unrecognised switch does
        /// nothing. With no arguments it prints the install and config paths to the window.
        /// </summary>
        internal static void Paths(string[] param, string window)
        {
            if (param.Length > 1)
            {
                if (Strings.Compare(param[1], "-o", false))
                {
                    Files.OpenLink(Program.ConfDir);
                }
                else if (Strings.Compare(param[1], "-t", false))
                {
                    Files.OpenLink(Files.Combine(Program.ConfDir, "Themes"));
                }
                else if (Strings.Compare(param[1], "-s", false))
                {
                    Files.OpenLink(Files.Combine(Program.ConfDir, "Scripts"));
                }
                else if (Strings.Compare(param[1], "-d", false))
                {
                    Files.OpenLink(Options.Dcc.DccPath);
                }
                else if (Strings.Compare(param[1], "-l", false))
                {
                    Files.OpenLink(Logging.LogFolder);
                }
                else if (Strings.Compare(param[1], "-r", false))
                {
                    Files.OpenLink(MainForm.RunDir);
                }
                else if (Strings.Compare(param[1], "-i", false))
                {
                    Files.OpenLink(Files.Combine(Program.ConfDir, "Dict"));
                }
            }
            else
            {
                Scripting.Scripting.ClientMessage(string.Format(Language.InstallPathIs0, MainForm.RunDir), window);
                Scripting.Scripting.ClientMessage(string.Format(Language.ConfigPathIs0, Program.ConfDir), window);
            }
        }

        /// <summary>
        /// Sends a join for each channel window on every server, skipping windows whose server is
        /// missing or disconnected. Channels are not parted first.
        /// </summary>
        internal static void Rejoin()
        {
            foreach (var window in WindowControl.Windows)
            {
                if (window.WindowType == Enums.WindowType.Channel && window.Server != null && window.Server.IsConnected)
                {
                    IrcClient.Join(window.WindowName, window.Server);
                }
            }
        }

        /// <summary>
        /// Parts and rejoins the channels of one server. A leading number is a delay in
        /// milliseconds and the rest is the part message. For example "/cycle 5000 bye" parts at
        /// once with "bye" and rejoins five seconds later, while "/cycle bye" cycles immediately.
        /// </summary>
        internal static void Cycle(string[] param, Server server)
        {
            if (server == null) return;
            var message = string.Empty;
            var interval = -1;
            if (param.Length > 1)
            {
                interval = Num.ToInt(param[1], -1);
                // When param[1] parses as a number the message starts at index 2, otherwise at
                // index 1, so a non-numeric first word is part of the message.
                var i = interval > -1 ? 2 : 1;
                if (i == 1 || (i == 2 && param.Length > 2))
                {
                    for (var j = i; j < param.Length; j++)
                    {
                        message += param[j] + " ";
                    }
                }
                message = message.Trim();
                // An empty message falls back to the default part message; with no arguments at
                // all, message stays empty.
                if (string.IsNullOrEmpty(message))
                {
                    message = ServerOptions.DefaultPartMsg;
                }
            }

            // A delay of zero or less, including the -1 left when no number was given, cycles
            // immediately instead.
            if (interval > 0)
            {
                foreach (var window in WindowControl.Windows)
                {
                    if (window.IsEnabled && window.WindowType == Enums.WindowType.Channel 
                        && window.Server == server)
                    {
                        // Parts now and toggles the window's active state, leaving the rejoin to
                        // the timer tick.
                        server.SendRaw(string.Format("PART {0} :{1}", window.WindowName, message), false, true);
                        WindowControl.ToggleActive(window.Name);
                    }
                }

                CycleChans.Interval = interval;
                CycleChans.Enabled = true;
                // Removing the handler before adding it keeps exactly one CycleTimer handler
                // attached across repeated cycles.
                CycleChans.Tick -= CycleTimer;
                CycleChans.Tick += CycleTimer;
                // Tag is the only link from the tick back to the server.
                CycleChans.Tag = server;
                CycleChans.Start();
            }
            else
            {
                Cycle(server, message);
            }
        }

        /// <summary>
        /// One-shot: rejoins the stored server's channels with an empty part message, then stops
        /// the timer so it does not fire again.
        /// </summary>
        private static void CycleTimer(object sender, EventArgs e)
        {
            Cycle(CycleChans.Tag as Server, string.Empty);
            CycleChans.Enabled = false;
            CycleChans.Stop();
        }

        /// <summary>
        /// Parts each enabled channel window of the server and marks it disabled. It then joins
        /// every channel window of that server, including ones that were already disabled.
        /// </summary>
        private static void Cycle(Server server, string message)
        {
            if (server == null) return;
            foreach (var window in WindowControl.Windows)
            {
                if (window.Server == server && window.WindowType == Enums.WindowType.Channel)
                {
                    if (window.IsEnabled)
                    {
                        server.SendRaw(string.Format("PART {0} :{1}", window.WindowName, message), false, true);
                        window.IsEnabled = false;
                    }
                    IrcClient.Join(window.WindowName, server);
                }
            }
        }

        /// <summary>
        /// Treats current as two bits: bit 0 for the server proxy and bit 1 for the DCC proxy. A
        /// value of 0 clears the matching bit, 1 sets it, and any other value leaves it unchanged.
        /// For example, current 3 with server 0 and dcc 2 gives 2, and current 0 with server 1 and
        /// dcc 1 gives 3.
        /// </summary>
        private static int ProxyStatus(int server, int dcc, int current)
        {
            if (server == 0)
            {
                if (current == 1)
                    current = 0;
                else if (current == 3)
                    current = 2;
            }
            else if (server == 1)
            {
                if (current == 0)
                    current = 1;
                else if (current == 2)
                    current = 3;
            }

            if (dcc == 0)
            {
                if (current == 2)
                    current = 0;
                else if (current == 3)
                    current = 1;
            }
            else if (dcc == 1)
            {
                if (current == 0)
                    current = 2;
                else if (current == 1)
                    current = 3;
            }
            return current;
        }

        /// <summary>
        /// Queries Google, or DuckDuckGo when ddg is set, scrapes result links from the returned
        /// HTML with a regex, and posts up to num results. With ispublic they are sent to target as
        /// /msg through ExecuteAlias, using the .msg form when quiet; otherwise they are shown
        /// locally.
        /// </summary>
        private static void GoogleSearch(FormWindow formWindow, string target, string searchTerm, bool ispublic, int num, bool quiet, bool ddg, bool showSearch)
        {
            var orgSearchTerm = searchTerm;
            var name = ddg ? "DuckDuckGo" : "Google";
            // Only the DuckDuckGo query has its spaces replaced with '+'; the Google term is
            // appended as given.
            searchTerm = ddg ? searchTerm.Replace(' ', '+') : searchTerm;
            var cmd = (quiet ? "/!.msg " : "/!msg ") + target + " ";

            if (showSearch)
            {
                if (ispublic)
                {
                    // Invoke waits until the UI thread has run the delegate; every window or alias
                    // call in this method goes through it.
                    Options.Options.MainForm.Invoke(new MethodInvoker(
                        () =>
                        {
                            Scripting.Scripting.ExecuteAlias(cmd + string.Format(name + ": searching for '{0}'", orgSearchTerm), 
                                formWindow.Name, null, 0, false, false, false);
                        }));
                }
                else
                {
                    Options.Options.MainForm.Invoke(new MethodInvoker(
                        () =>
                        {
                            Scripting.Scripting.ClientMessage(string.Format(name + ": searching for '{0}'", orgSearchTerm),
                                formWindow.Name);
                        }));
                }
            }

            // Search on another thread to avoid locking
            var search = new Thread(() =>
            {
                string readString;
                int results;
                string linkPattern;
                // Search url
                var url = ddg ? "https://duckduckgo.com/html/?q=" + searchTerm :
                    "https://encrypted.google.com/search?hl=en&q=" + searchTerm + (num > 1 ? "&num=" + (num + 10) : string.Empty);
                // The URL above asks Google for num + 10 results when num is above 1, so num 5
                // requests 15.
                readString = Web.ReadDetectEncoding(url);
                // An empty or null response reports a lookup failure, in the same public or local
                // style, and ends the thread.
                if (string.IsNullOrEmpty(readString))
                {
                    if (!ispublic)
                    {
                        Options.Options.MainForm.Invoke(new MethodInvoker(
                            () =>
                            {
                                Scripting.Scripting.ClientMessage(name + ": " + Language.LookupFailed, formWindow.Name);
                            }));
                    }
                    else
                    {
                        Options.Options.MainForm.Invoke(new MethodInvoker(
                            () =>
                            {
                                Scripting.Scripting.ExecuteAlias(cmd + name + ": " + Language.LookupFailed, 
                                    formWindow.Name, null, 0, false, false, false);
                            }));
                    }
                    return;
                }

                // Find results
                results = 0;
                // Extract the answers
                linkPattern = ddg ? "(<a rel=\\\"nofollow\\\" class=\\\"result__a\\\" href=\\\"(.*?)\\\">(.*?)<\\/a>)" 
                    : "(<div class=\\\".*?\\\"><a.*?href=\\\"\\/url.*?url\\=(.*?)\\&.*?\\\"><h3.*?><div.*?>(.*?)<\\/div>)";
                // In each match, group 2 holds the link and group 3 the title.
                foreach (Match match in Regex.Matches(readString, linkPattern))
                {
                    // Matches past the limit are only counted, so results can end above num; the
                    // count matters only for the zero check after the loop.
                    if (results >= num) // user request limit reached
                    {
                        results++;
                        continue;
                    }
                    var url2 = match.Groups[2].Value;
                    try
                    {
                        if (ddg)
                        {
                            // Drops everything before the first "http" in a DuckDuckGo link. If
                            // there is none, Substring throws and the catch keeps the unchanged
                            // value.
                            url2 = url2.Substring(url2.IndexOf("http", StringComparison.OrdinalIgnoreCase));
                        }
                        url2 = Uri.UnescapeDataString(url2).Replace(" ", "%20");
                        // Skips links to DuckDuckGo's y.js without counting them.
                        if (url2.StartsWith("https://duckduckgo.com/y.js")) continue;

                        // Attempt to split search tracking
                        var urlParts = Strings.SplitString(url2, "&amp;rut=");
                        if (urlParts.Length > 1)
                        {
                            url2 = urlParts[0];
                        }
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                    // DuckDuckGo titles have HTML tags stripped before entities are decoded;
                    // Google titles are decoded as matched.
                    var urlTitle = Strings.HtmlDecode(ddg ? Strings.HtmlStrip(match.Groups[3].Value) : match.Groups[3].Value);
                    if (!ispublic)
                    {
                        // Private results go to the target's window when one is found, otherwise
                        // to the window the search started in.
                        var targetWindow = formWindow.Name;
                        if (!string.IsNullOrEmpty(target))
                        {
                            var window = WindowControl.GetFormWindow(target);
                            if (window != null)
                                targetWindow = window.Name;
                        }

                        // The number shown is r + 1, so the first result appears as #1.
                        var r = results;
                        Options.Options.MainForm.Invoke(new MethodInvoker(
                            () =>
                            {
                                Scripting.Scripting.ClientMessage(
                                    string.Format(name + ": #{0} - {1} - {2}", r + 1, url2, urlTitle), targetWindow, false, quiet);
                            }));
                    }
                    else
                    {
                        var r = results;
                        Options.Options.MainForm.Invoke(new MethodInvoker(
                            () =>
                            {
                                Scripting.Scripting.ExecuteAlias(
                                    cmd + string.Format(name + ": #{0} - {1} - {2}", r + 1, url2, urlTitle), formWindow.Name, null, 0, false, false, false);
                            }));
                    }
                    results++;
                }

                // The no-results message is sent only when the regex found no matches at all.
                if (results != 0) return;
                if (ispublic)
                {
                    Options.Options.MainForm.Invoke(new MethodInvoker(
                        () =>
                        {
                            Scripting.Scripting.ExecuteAlias(
                                cmd + string.Format(name + ": {0}", Language.NoResults),
                                formWindow.Name, null, 0, false, false, false);
                        }));
                }
                else
                {
                    Options.Options.MainForm.Invoke(new MethodInvoker(
                        () =>
                        {
                            Scripting.Scripting.ClientMessage(
                                string.Format(name + ": {0}", Language.NoResults), formWindow.Name, false, false);
                        }));
                }
            }) {IsBackground = true, Name = name};
            // The thread is a background thread named after the engine, so it does not keep the
            // process running at exit.
            search.Start();
        }

        /// <summary>
        /// Schedules the removal of a ban on a channel after a specified time
        /// </summary>
        private static void SetBan(string bantype, string banmask, Core.Channel.Channel channel, int unset)
        {
            // bantype selects the timer list. Any existing timer for the same mask is disposed and
            // removed first, so each mask has at most one pending unset.
            var banTimerList = channel.GetBanTimers(bantype);
            //check for temp bans
            var temp = banmask;
            // A mask with neither '!' nor '@' becomes a full mask, so "bob" becomes "bob!*@*".
            if (temp.IndexOf("!", StringComparison.Ordinal) < 0 && temp.IndexOf("@", StringComparison.Ordinal) < 0)
            {
                temp += "!*@*";
            }
            var bantimer = channel.GetUnsetTimer(temp, banTimerList);
            if (bantimer != null)
            {
                bantimer.Dispose();
                banTimerList.Remove(bantimer);
            }
            //set the new timer
            var interval = unset * 1000;
            if (interval > int.MaxValue || interval < -1)
                interval = int.MaxValue;
            else if (interval < 1)
                interval = 1;
            bantimer = new UnsetTimer();
            // The command stored on the timer, for example "/MODE #chan -b bob!*@*".
            bantimer.Command = string.Format("/MODE {0} -{1} {2}", channel.Name, bantype, temp);
            bantimer.Channel = channel;
            bantimer.Mask = temp;
            bantimer.Interval = interval;
            bantimer.BanType = bantype;
            banTimerList.Add(bantimer);
            bantimer.Start();
        }

        /// <summary>
        /// Windows Forms timer that beeps once per tick and stops itself once Max ticks have
        /// passed.
        /// </summary>
        private sealed class BeepTimer : Timer
        {
            private int max;
            private int current;

            internal BeepTimer()
            {
                Tick += OnTick;
            }

            /// <summary>
            /// Write-only; setting it restarts the count but does not start the timer.
            /// </summary>
            internal int Max
            {
                set
                {
                    current = 0;
                    max = value;
                }
            }

            private void OnTick(object sender, EventArgs e)
            {
                Highlights.Beep();
                current++;
                // A Max of 0 or less still beeps once before stopping, because the check comes
                // after the beep.
                if (current >= max)
                {
                    Stop();
                }
            }
        }
    }
}
