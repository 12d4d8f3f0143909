/*
 * Handles a group of slash commands: kill and kick, server or CTCP time queries, nick changes,
 * quitting one or every server, and closing or restarting the application. It also handles global
 * or per-window settings for message timestamps and the unread line marker. Arguments start at
 * index 1 of param. Problems are reported through ShowScriptError with the calling script and
 * line. Commands that reach IRC either write raw protocol lines through Server.SendRaw or hand off
 * to the main form's IrcCore. Setting commands change static values in Messages or Logging, save
 * them with Files.SaveConfig and echo the new state with ClientMessage. Window-specific changes go
 * to FormWindow or its TextView. Option flags, where taken, come in one leading token starting
 * with '-', whose letters are checked one by one.
 */
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Utils;
using System;
using ZensaLix.Plugins.ApiV2.Enumerators;
using static ZensaLix.Utils.Enums;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.GUI;
using ZensaLix.Options;

namespace ZensaLix.IRC.Commands {
    internal static partial class Commands {
        internal static void Kill(string[] param, Server server, Script script, int line) {
            if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/kill: " + Language.NotConnectedToAServer, line);
                return;
            }

            // Only the target nick is required. With exactly two entries, the join below produces
            // an empty string, so the user's own nick becomes the reason, as in "KILL bob
            // :mynick".
            if (param.Length < 2) {
                Scripting.Scripting.ShowScriptError(script, "/kill: " + Language.InsufficientParameters, line);
                return;
            }

            var reason = string.Join(" ", param, 2, param.Length - 2);
            if (string.IsNullOrEmpty(reason)) reason = server.Nick;
            server.SendRaw(string.Format("KILL {0} :{1}", param[1], reason), false, true);
        }

        internal static void Kick(string[] param, Server server, string window, Script script, int line) {
            if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/kick: " + Language.NotConnectedToAServer, line);
                return;
            }

            var fw = WindowControl.GetFormWindow(window);
            if (fw == null) return;

            string reason;
            // Short form inside a channel window: "/kick bob spamming" sends "KICK #current bob
            // :spamming". When only a nick is given, the reason joined from index 2 is empty, so
            // the trailing text after ':' is empty.
            if (param.Length > 1 && !Tools.IsChan(server.ChannelPrefix, param[1]) && fw.WindowType == Utils.Enums.WindowType.Channel) {
                reason = string.Join(" ", param, 2, param.Length - 2);
                server.SendRaw(string.Format("KICK {0} {1} :{2}", fw.WindowName, param[1], reason), false, true);
                return;
            }

            // Long form, needed outside channel windows or when the first argument is a channel:
            // "/kick #chan bob flood" sends "KICK #chan bob :flood". It needs at least a channel
            // and a nick.
            if (param.Length < 3 || !Tools.IsChan(server.ChannelPrefix, param[1])) {
                Scripting.Scripting.ShowScriptError(script, "/kick: " + Language.InsufficientParameters, line);
                return;
            }

            reason = string.Join(" ", param, 3, param.Length - 3);
            server.SendRaw(string.Format("KICK {0} {1} :{2}", param[1], param[2], reason), false, true);
        }

        internal static void Timestamp(string[] param, Server server, string window, bool quiet) {
            var i = 1;
            var messageFormat = false;
            var logFormat = false;
            var statusWindow = false;
            var allWindows = false;
            var selectedWindow = false;

            var p = Strings.SplitQuotes(string.Join(" ", param), true);
            // Letters b, c and d are accepted but do nothing. f and g change the message or log
            // timestamp format. s, a and e pick the status window, the selected window or all
            // windows. Any other letter is ignored.
            if (i < p.Count && !string.IsNullOrEmpty(p[i]) && p[i][0] == '-') {
                for (var j = 0; j < p[1].Length; j++) {
                    switch (p[1][j]) {
                        case 'b':
                        case 'c':
                        case 'd':
                            break;
                        case 'f':
                            messageFormat = true;
                            break;
                        case 'g':
                            logFormat = true;
                            break;
                        case 's':
                            statusWindow = true;
                            break;
                        case 'a':
                            selectedWindow = true;
                            break;
                        case 'e':
                            allWindows = true;
                            break;
                    }
                }
                i++;
            }

            // format starts as everything after the flags. It is the new format string for -f or
            // -g, and the reported value otherwise.
            var format = string.Join(" ", p.ToArray(), i, p.Count - i);
            // Given an empty format, -f and -g only report the current format without changing or
            // saving it.
            if (messageFormat) {
                if (!string.IsNullOrEmpty(format)) {
                    Messages.TimeFormat = format;
                    Files.SaveConfig("Messages", "Timestamp", Messages.TimeFormat);
                }
                Scripting.Scripting.ClientMessage(string.Format(Language.TimestampEventFormat0, Messages.TimeFormat), window, false, quiet);
                return;
            }

            if (logFormat) {
                if (!string.IsNullOrEmpty(format)) {
                    Logging.LogTimeFormat = format;
                    Files.SaveConfig("Logging", "LogTimestamp", Logging.LogTimeFormat);
                }
                Scripting.Scripting.ClientMessage(string.Format(Language.TimestampLogFormat0, Logging.LogTimeFormat), window, false, quiet);
                return;
            }

            // value encodes the chosen mode: -1 when no keyword was given, 0 for default, 1 for
            // on, 2 for off. format is replaced by the text to report; for default that is the
            // current global state. The token at i is consumed whether or not it matched a
            // keyword, so a window name must come after the keyword.
            var value = -1;
            if (i < p.Count) {
                if (Strings.Compare(p[i], "default", true)) {
                    format = Messages.UseTimestamp ? Language.On.ToLower() : Language.Off.ToLower();
                    value = 0;
                }
                if (Strings.Compare(p[i], "on", true)) {
                    format = Language.On.ToLower();
                    value = 1;
                }
                if (Strings.Compare(p[i], "off", true)) {
                    format = Language.Off.ToLower();
                    value = 2;
                }
                i++;
            }

            var fw = default(FormWindow);
            // For -e, every Channel, Status and Private window gets the value, with one message
            // per window. Nothing changes without a keyword. fw stays null, so the method ends at
            // the null check below.
            if (allWindows) {
                // Set timestamp for all windows
                if (value > -1) {
                    foreach (var win in WindowControl.Windows) {
                        if (win.WindowType == Utils.Enums.WindowType.Channel || win.WindowType == Utils.Enums.WindowType.Status || win.WindowType == Utils.Enums.WindowType.Private) {
                            win.UseTimestamp = value;
                            Scripting.Scripting.ClientMessage(string.Format(Language.TimestampFor0Is1, (win.WindowType == Utils.Enums.WindowType.Status) ? "Status Window" : win.WindowName, format), window, false, quiet);
                        }
                    }
                }
            } else if (statusWindow) {
                if (server != null) fw = WindowControl.GetFormWindow(server.Name);
            } else if (selectedWindow) {
                fw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            } else if (i < p.Count) {
                // Quote characters are removed from the name before the window is searched for on
                // this server.
                fw = WindowControl.FindWindow(p[i].Replace("\"", string.Empty), server);
            } else {
                // With no window chosen, the keyword sets the global Messages.UseTimestamp.
                // Default (0) and no keyword (-1) leave it as it is, but the setting is still
                // saved and reported.
                switch (value) {
                    case 1:
                        Messages.UseTimestamp = true;
                        break;
                    case 2:
                        Messages.UseTimestamp = false;
                        break;
                }
                Files.SaveConfig("Messages", "UseTimestamp", Messages.UseTimestamp.ToString());
                Scripting.Scripting.ClientMessage(string.Format(Language.GlobalTimestampIs0, Messages.UseTimestamp ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
            }

            // An unknown window, a missing server for -s, the -e path and the global path all end
            // here without a per-window message.
            if (fw == null) return;

            // Without a keyword the window's setting is kept, and only its name and the remaining
            // text are reported.
            if (value > -1) fw.UseTimestamp = value;
            Scripting.Scripting.ClientMessage(string.Format(Language.TimestampFor0Is1, (fw.WindowType == Utils.Enums.WindowType.Status) ? "Status Window" : fw.WindowName, format), window, false, quiet);
        }

        internal static void Time(string[] param, string window, Server server, bool quiet, Script script, int line) {
            if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/time: " + Language.NotConnectedToAServer, line);
                return;
            }

            //Returns the users system time
            if (param.Length > 1) {
                // With a target, a CTCP TIME goes to that nick through the pre-send hook. Without
                // one, the raw TIME command asks the connected server for its time.
                var ctcpMsg = "TIME";
                var eat = SendMessages.PreSendMsg(server, param[1], ctcpMsg, "/ctcp", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out ctcpMsg);
                SendMessages.SendMsg(ctcpMsg, param[1], server.Nick, server, window, Utils.Enums.MessageType.MsgCtcp, quiet, false, false, eat);
            } else {
                server.SendRaw("TIME", false, true);
            }
        }

        internal static void Nick(string[] param, Server server, string window, bool quiet, Script script, int line) {
            if (server == null) return;

            // The words are rejoined and trimmed, so an argument made only of spaces counts as
            // missing.
            var newNick = string.Join(" ", param, 1, param.Length - 1).Trim();
            if (string.IsNullOrEmpty(newNick)) {
                Scripting.Scripting.ShowScriptError(script, "/nick: " + Language.InsufficientParameters, line);
                return;
            }

            // When offline, no NICK command is sent. The main and preferred nick are both set
            // locally, and the status bar, window titles and nick display are refreshed so the
            // name is used on the next connect.
            if (!server.IsConnected) {
                server.Nick = newNick;
                server.PrefNick = newNick;
                Scripting.Scripting.ClientMessage(string.Format(Language.YourMainNicknameIsNow0, newNick), window, false, quiet);
                WindowControl.SetBarText(WindowControl.GetFormWindow(server.Name), newNick);
                WindowControl.RefreshAllWindowTitles();
                WindowControl.RefreshNick();
                return;
            }
            // RegainNick is false while the NICK line is sent, then recomputed. UseRegainNick 1
            // turns it on, 0 follows the global IrcCore.RegainNick, and any other value leaves it
            // off. For example, UseRegainNick 2 with the global option on gives false.
            server.RegainNick = false;
            server.PrefNick = newNick;
            server.SendRaw(string.Format("NICK :{0}", newNick), false, true);
            server.RegainNick = ((IrcCore.RegainNick && server.UseRegainNick == 0) || server.UseRegainNick == 1);
        }

        internal static void Quit(string[] param, Server server, string window, Script script, int line) {
            if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/quit: " + Language.NotConnectedToAServer, line);
                return;
            }

            // Unlike Disconnect, this checks server.IsConnected. An empty reason falls back to the
            // server's quit message.
            var reason = string.Join(" ", param, 1, param.Length - 1);
            if (string.IsNullOrEmpty(reason)) reason = Options.Options.GetQuitMessage(server);
            Options.Options.MainForm.IrcCore.Disconnect(server.Name, true, reason);
        }

        /// <summary>
        /// No connection check is made. Every server in IrcCore.Servers gets either the one given
        /// reason or, when empty, its own quit message.
        /// </summary>
        internal static void Aquit(string[] param) {
            var reason = string.Join(" ", param, 1, param.Length - 1);
            foreach (var server in Options.Options.MainForm.IrcCore.Servers.Values) {
                Options.Options.MainForm.IrcCore.Disconnect(server.Name, true, string.IsNullOrEmpty(reason) ? Options.Options.GetQuitMessage(server) : reason);
            }
        }

        internal static void Exit(string[] param) {
            var restart = false;
            var i = 1;
            var ask = true;

            // -r restarts instead of exiting and -n skips confirmation. The reason is everything
            // after the flag token.
            if (i < param.Length && !string.IsNullOrEmpty(param[i])) {
                if (param[i][0] == '-') {
                    for (var j = 0; j < param[1].Length; j++) {
                        switch (param[1][j]) {
                            case 'r':
                                restart = true;
                                break;
                            case 'n':
                                ask = false;
                                break;
                        }
                    }
                    i++;
                }
            }

            var reason = string.Join(" ", param, i, param.Length - i);
            // When exiting without -n, control goes to MainFormExit, and the reason is not used on
            // that path. With -n, ShutDown receives the reason directly.
            if (restart) {
                // A declined confirmation cancels the restart. ask is also passed on to
                // RestartZensaLix.
                if (ask && !Options.Options.MainForm.ConfirmClose()) return;
                Options.Options.MainForm.RestartZensaLix(string.Empty, reason, ask);
            } else if (ask) {
                Options.Options.MainForm.MainFormExit(Options.Options.MainForm, EventArgs.Empty);
            } else {
                Options.Options.MainForm.ShutDown(reason);
            }
        }

        internal static void LineMarker(string[] param, string window, Server server, Script script, int line, bool quiet) {
            var p = Strings.SplitQuotes(string.Join(" ", param), false);
            var skipWindow = false;
            var reset = -1;
            var goTo = false;

            var i = 1;
            if (i < p.Count && !string.IsNullOrEmpty(p[i]) && p[i][0] == '-') {
                for (var j = 0; j < p[1].Length; j++) {
                    switch (p[1][j]) {
                        case 'r':
                            skipWindow = true;
                            break;
                        case 'g':
                            goTo = true;
                            break;
                        case 's':
                            // The digits right after 's' give the marker style. For "-s1": j=1
                            // points at 's', k moves from 2 to 3 over '1', and Substring(2, 1)
                            // gives 1. The outer loop still visits those digit characters, but no
                            // case matches them.
                            var k = j + 1;
                            while (k < param[i].Length && char.IsDigit(param[i][k])) k++;
                            reset = Num.ToInt(param[i].Substring(j + 1, k - (j + 1)), 0);
                            break;
                    }
                }
                i++;
            }

            // -s0 and -s1 switch between the normal and the small line marker. The setting is
            // saved and every text view is repainted, except in Tool and Custom windows. Other
            // numbers change nothing.
            if (reset == 0) {
                Messages.UseSmallLineMarker = false;
                Files.SaveConfig("Messages", "UseSmallUnreadLine", Messages.UseSmallLineMarker.ToString());
                foreach (var win in WindowControl.Windows) {
                    if (win.WindowType != Utils.Enums.WindowType.Tool && win.WindowType != Utils.Enums.WindowType.Custom) {
                        if (win.TextView == null) continue;
                        win.TextView.Invalidate();
                    }
                }
            } else if (reset == 1) {
                Messages.UseSmallLineMarker = true;
                Files.SaveConfig("Messages", "UseSmallUnreadLine", Messages.UseSmallLineMarker.ToString());
                foreach (var win in WindowControl.Windows) {
                    if (win.WindowType != Utils.Enums.WindowType.Tool && win.WindowType != Utils.Enums.WindowType.Custom) {
                        if (win.TextView == null) continue;
                        win.TextView.Invalidate();
                    }
                }
            }

            // Global on and off apply to every eligible text view and return, so any window name
            // after them is ignored. Flags were handled first, so "-s1 on" does both.
            if (i < p.Count && Strings.Compare(p[i], "on", true)) {
                Messages.UseLineMarker = true;
                Files.SaveConfig("Messages", "UseUnreadLine", Messages.UseLineMarker.ToString());
                Scripting.Scripting.ClientMessage(string.Format(Language.LinemarkerIs0, Messages.UseLineMarker ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
                foreach (var win in WindowControl.Windows) {
                    if (win.WindowType != Utils.Enums.WindowType.Tool && win.WindowType != Utils.Enums.WindowType.Custom) {
                        if (win.TextView == null) continue;
                        win.TextView.UseLineMarker = Messages.UseLineMarker;
                        win.TextView.Invalidate();
                    }
                }
                return;
            }

            if (i < p.Count && Strings.Compare(p[i], "off", true)) {
                Messages.UseLineMarker = false;
                Files.SaveConfig("Messages", "UseUnreadLine", Messages.UseLineMarker.ToString());
                Scripting.Scripting.ClientMessage(string.Format(Language.LinemarkerIs0, Messages.UseLineMarker ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
                foreach (var win in WindowControl.Windows) {
                    if (win.WindowType != Utils.Enums.WindowType.Tool && win.WindowType != Utils.Enums.WindowType.Custom) {
                        if (win.TextView == null) continue;
                        win.TextView.UseLineMarker = Messages.UseLineMarker;
                        win.TextView.Invalidate();
                    }
                }
                return;
            }

            var fw = WindowControl.GetFormWindow(window);
            // Here any remaining token is taken as a window name, even a numeric one. An unknown
            // name or an unsupported window type ends the command silently.
            if (i < p.Count) {
                fw = WindowControl.FindWindow(p[i], server);
                i++;
            }

            if (fw == null || fw.TextView == null) return;
            if (fw.WindowType != Utils.Enums.WindowType.Status && fw.WindowType != Utils.Enums.WindowType.Channel && fw.WindowType != Utils.Enums.WindowType.Private && fw.WindowType != Utils.Enums.WindowType.Chat) return;

            // -g only scrolls to the unread line and ignores everything else.
            if (goTo) {
                fw.TextView.ScrollToUnreadLine();
                return;
            }

            // -r clears the window's unread position (-1) and repaints. It does not return, so a
            // following on or off still applies to this window.
            if (skipWindow) {
                fw.TextView.UnreadLine = -1;
                fw.TextView.Invalidate();
            }

            if (i < p.Count && Strings.Compare(p[i], "on", true)) {
                fw.TextView.UseLineMarker = true;
                fw.TextView.Invalidate();
                return;
            }

            if (i < p.Count && Strings.Compare(p[i], "off", true)) {
                fw.TextView.UseLineMarker = false;
                fw.TextView.Invalidate();
            }
        }
    }
}
