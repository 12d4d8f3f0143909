/*
 * Runs five script and input-line commands: /raw, /kblayout, /signal, /ban and /dock. Each handler
 * receives the command as a token array whose first entry is the command word. It reads at most
 * one leading token that starts with '-' as a set of one-letter switches, then takes positional
 * arguments. Problems are reported through Scripting.ShowScriptError with the calling script and
 * line. /ban either sends MODE and KICK lines at once or queues a USERHOST request when the
 * target's host is unknown, and /dock finds a dialog or window form and hands it to the main
 * form's DockManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.IRC.Scripting.Dialogs;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Microsoft.Win32;

namespace ZensaLix.IRC.Commands
{
    using Scripting = ZensaLix.IRC.Scripting.Scripting;

    static partial class Commands
    {
        /// <summary>
        /// Handles /raw in two ways. When the command word is /raw with no arguments, or with
        /// exactly "on" or "off", it reports or changes the Scripting.Raw setting. Every other call
        /// sends the remaining text to the server as a raw line.
        /// </summary>
        internal static void Raw(string[] param, bool quiet, Server server, string window, Script script, int line)
        {
            if (Strings.Compare(param[0], "/raw", true))
            {
                // A bare /raw only reports the current setting. It returns before the connection
                // check, so it works while offline.
                if (param.Length == 1)
                {
                    Scripting.ClientMessage("Raw is " + (Scripting.Raw ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
                    return;
                }
                else if (param.Length == 2 && Strings.Compare(param[1], "on", true))
                {
                    Scripting.Raw = true;
                    // The new value is saved under Misc/ScriptsRaw, so the on/off choice outlasts
                    // the session.
                    Files.SaveConfig("Misc", "ScriptsRaw", Scripting.Raw.ToString());
                    Scripting.ClientMessage("Raw is " + Language.On.ToLower(), window, false, quiet);
                    return;
                }
                else if (param.Length == 2 && Strings.Compare(param[1], "off", true))
                {
                    Scripting.Raw = false;
                    Files.SaveConfig("Misc", "ScriptsRaw", Scripting.Raw.ToString());
                    Scripting.ClientMessage("Raw is " + Language.Off.ToLower(), window, false, quiet);
                    return;
                }
            }

            // Sending needs a live connection. Toggling and status reporting above do not.
            if (server == null || !server.IsConnected)
            {
                Scripting.ShowScriptError(script, param[0] + ": " + Language.NotConnectedToAServer, line);
                return;
            }

            // Only the token right after the command word is read as switches. -n selects the
            // byte-level send path and -q suppresses the echo. Other letters, including the
            // leading '-', match no case and are ignored; for example, "-qn" sets both.
            int n = 1;
            bool utf = false;
            if (n < param.Length && !string.IsNullOrEmpty(param[n]) && param[n][0] == '-')
            {
                for (int q = 0; q < param[n].Length; q++)
                {
                    switch (param[n][q])
                    {
                        case 'n':
                            utf = true;
                            break;
                        case 'q':
                            quiet = true;
                            break;
                    }
                }
                n++;
            }
            // The remaining tokens are rejoined with single spaces, so the original spacing is not
            // kept. When no tokens are left, the joined text is empty.
            string data = String.Join(" ", param, n, param.Length - n);
            if (utf)
            {
                // With -n, text for which IsUtf reports "0" is turned into bytes by
                // Strings.GetBytes. It gets a newline appended and is written through SendRawData.
                // Any other result goes through SendRaw, the same as without -n.
                if (Strings.Compare(IRC.Scripting.Classes.Other.IsUtf(new List<string> { data }), "0", false))
                {
                    server.SendRawData(Strings.GetBytes(data + Environment.NewLine).ToArray());
                }
                else
                {
                    server.SendRaw(data, false, true);
                }
            }
            else
            {
                server.SendRaw(data, false, true);
            }
            // Quiet can come from the caller or from the -q switch.
            if (quiet) return;
            // The echo is rebuilt token by token after the data has already gone out. The server
            // receives the real text, and only the local echo is altered.
            StringBuilder sb = new StringBuilder();
            for (int k = n; k < param.Length; k++)
            {
                // Whenever a token compares equal to "pass" and another token follows, that
                // following token is overwritten in the param array itself. For example, "PASS
                // hunter" is echoed as "PASS ******". A trailing "pass" with nothing after it is
                // left alone.
                if (Strings.Compare(param[k], "pass", true) && k + 1 < param.Length)
                {
                    param[k + 1] = "******";
                }
                sb.Append(param[k]);
                sb.Append(' ');
            }
            // Trim removes the space appended after the last token.
            data = sb.ToString().Trim();
            Scripting.ClientMessage(String.Format(Language.SentRaw0, data), window, false, false);
        }

        /// <summary>
        /// Switches the keyboard input language. "-d" restores the system default; any other
        /// argument is treated as a layout name.
        /// </summary>
        internal static void KeyboardLayout(string[] param, string window, bool quiet, Script script, int line)
        {
            if (param.Length < 2)
            {
                Scripting.ShowScriptError(script, "/kblayout: " + Language.InsufficientParameters, line);
                return;
            }


            if (Strings.Compare(param[1], "-d", true))
            {
                InputLanguage.CurrentInputLanguage = InputLanguage.DefaultInputLanguage;
            }
            else
            {
                // The result of GetLanguage is assigned as it comes back, including null when no
                // installed layout matched the name.
                InputLanguage.CurrentInputLanguage = GetLanguage(param[1]);
            }
        }

        /// <summary>
        /// Finds an installed input language by LayoutName. Both sides are lowercased, so the
        /// comparison ignores case, and the first match in InstalledInputLanguages is returned.
        /// Null comes back when nothing matches.
        /// </summary>
        internal static InputLanguage GetLanguage(string language)
        {
            language = language.ToLower();
            foreach (InputLanguage item in InputLanguage.InstalledInputLanguages)
            {
                if (item.LayoutName.ToLower() == language)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Raises a named script signal with an optional message. The message is every token after
        /// the name. The signal either fires at once or is queued on the calling script.
        /// </summary>
        internal static void Signal(string[] param, string window, bool quiet, Script script, int line)
        {
            int n = 1;
            bool noid = false;
            // The only switch read is -n, which forces the signal to fire immediately even when a
            // script is running.
            if (n < param.Length && !string.IsNullOrEmpty(param[n]) && param[n][0] == '-')
            {
                for (int q = 0; q < param[n].Length; q++)
                {
                    switch (param[n][q])
                    {
                        case 'n':
                            noid = true;
                            break;
                    }
                }
                n++;
            }
            // A signal name is required after the optional switch token. The message may be empty.
            if (n >= param.Length)
            {
                Scripting.ShowScriptError(script, "/signal: " + Language.InsufficientParameters, line);
                return;
            }
            string name = param[n];
            n++;
            string message = string.Join(" ", param, n, param.Length - n);
            // The echo adds the message in parentheses only when there is one. For example,
            // "/signal ping a b" shows signal 'ping' (a b).
            Scripting.ClientMessage(String.Format("signal '{0}'{1}", name, (!string.IsNullOrEmpty(message))? " (" + message + ")" : string.Empty), window, false, quiet);
            // Immediate dispatch passes the script's BinaryVariables. Without a script it creates
            // a fresh variable dictionary whose keys ignore case.
            if (noid || script == null)
            {
                Scripting.OnSignal(name, message, (script != null) ? script.BinaryVariables : new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase));
            }
            else
            {
                // Otherwise the signal is added to the script's RunAfter list as a "/.signal name
                // message" command string. If the message is empty, the string ends in a space.
                script.RunAfter.Add("/.signal " + name + " " + message);
            }
        }

        /// <summary>
        /// Sets or removes channel list modes for a nick or mask, optionally kicks, and optionally
        /// schedules timed removal.
        /// </summary>
        internal static void Ban(Server server, string[] param, string window, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.ShowScriptError(script, "/ban: " + Language.NotConnectedToAServer, line);
                return;
            }
            if (param.Length < 2)
            {
                Scripting.ShowScriptError(script, "/ban: " + Language.InsufficientParameters, line);
                return;
            }

            string channel;
            int p = 1;
            int expires = 0;
            bool kick = false;
            bool unban = false;
            bool sethost = false;
            bool setban = false;
            bool addquiet = false;
            bool addexcept = false;
            bool force = false;

            // Switch letters: k kick, u followed by digits for the expiry, r remove instead of
            // add, I/b/q/e choose the modes, K kick every channel user matching the argument. The
            // digits after u are also visited by the loop, but they match no case. For example,
            // "-ku600" sets kick and an expiry of 600.
            if (p < param.Length && !string.IsNullOrEmpty(param[p]) && param[p][0] == '-')
            {
                for (int q = 0; q < param[p].Length; q++)
                {
                    switch (param[p][q])
                    {
                        case 'k':
                            kick = true;
                            break;
                        case 'u':
                        {
                            int pos2 = q + 1;
                            while (pos2 < param[p].Length && char.IsDigit(param[p][pos2]))
                            {
                                pos2++;
                            }
                            // If no digits follow u, an empty string goes to ToInt(-1). Any expiry
                            // of 0 or less skips the timed step at the end.
                            expires = param[p].Substring(q + 1, pos2 - (q + 1)).ToInt(-1);
                            break;
                        }
                        case 'r':
                            unban = true;
                            break;
                        case 'I':
                            sethost = true;
                            break;
                        case 'b':
                            setban = true;
                            break;
                        case 'q':
                            addquiet = true;
                            break;
                        case 'e':
                            addexcept = true;
                            break;
                        case 'K':
                            force = true;
                            break;
                    }
                }
                p++;
            }
            // When no mode letter was given, a ban is assumed. So "-r" alone removes a ban.
            if (!setban && !addexcept && !sethost && !addquiet)
            {
                setban = true;
            }
            // An explicit channel is recognised only by a leading '#'. Without one, the current
            // window must be a channel window, and its name is used.
            if (p < param.Length && !string.IsNullOrEmpty(param[p]) && param[p][0] == '#')
            {
                channel = param[p];
                p++;
            }
            else
            {
                FormWindow fw = WindowControl.GetFormWindow(window);
                if (fw != null && fw.WindowType == WindowType.Channel)
                {
                    channel = fw.WindowName;
                }
                else
                {
                    Scripting.ShowScriptError(script, "/ban: " + Language.YouAreNotOnAChannelTryJoinChannel, line);
                    return;
                }
            }

            if (p >= param.Length)
            {
                Scripting.ShowScriptError(script, "/ban: " + Language.InsufficientParameters, line);
                return;
            }
            string nick = param[p];
            p++;

            // An optional numeric token after the nick selects the ban type for GetBanType. The
            // default is -1.
            int banType = -1;
            bool isNumber = p < param.Length && param[p].IsNumeric();
            if (isNumber)
            {
                banType = param[p].ToInt(-1);
                p++;
            }

            string mask = nick;
            //check if we have been given a hostmask or if we need to request the hostname via a /whois
            if (nick.IndexOf("!", StringComparison.Ordinal) == -1 &&
                nick.IndexOf("@", StringComparison.Ordinal) == -1 &&
                nick.IndexOf("*", StringComparison.Ordinal) == -1)
            {
                // The channel membership check applies only to the nick path.
                if (!server.Channels.ContainsKey(channel))
                {
                    Scripting.ShowScriptError(script, "/ban: " + Language.YouAreNotOnAChannel, line);
                    return;
                }
                // When the user or their host is not known yet, the call stores the nick, the
                // command name "ban" and every argument after the command word in a
                // UserHostStruct. It also sets UserhostSent and sends USERHOST. Nothing else
                // happens in this call, so no modes, kick or expiry timer are sent here.
                if (!server.Users.ContainsKey(nick) || string.IsNullOrEmpty(server.Users[nick].Host))
                {
                    Server.UserHostStruct uhs = new Server.UserHostStruct
                    {
                        Nick = nick,
                        Command = "ban",
                        Parameters = string.Join(" ", param, 1, param.Length - 1),
                        Quiet = addquiet
                    };
                    server.Userhosts.Add(uhs);
                    server.UserhostSent = true;
                    server.SendRaw("USERHOST " + nick, false, true);
                    return;
                }

                User user = server.Users[nick];
                //select a bantype and set the mask
                mask = ServerOptions.GetBanType(banType, user.Nick, user.Ident, user.Host, server);
                // Each selected mode is sent as its own MODE line, with the sign set by -r. For
                // example, "-be bob" on #c gives "MODE #c +b mask" and then "MODE #c +e mask".
                if (setban)
                {
                    server.SendRaw(string.Format("MODE {0} {1}b {2}", channel, (unban) ? "-" : "+", mask), false, true);
                }
                if (addexcept)
                {
                    server.SendRaw(string.Format("MODE {0} {1}e {2}", channel, (unban) ? "-" : "+", mask), false, true);
                }
                if (sethost)
                {
                    server.SendRaw(string.Format("MODE {0} {1}I {2}", channel, (unban) ? "-" : "+", mask), false, true);
                }
                if (addquiet)
                {
                    server.SendRaw(string.Format("MODE {0} {1}q {2}", channel, (unban) ? "-" : "+", mask), false, true);
                }
            }
            else
            {
                if (setban)
                {
                    server.SendRaw(string.Format("MODE {0} {1}b {2}", channel, (unban) ? "-" : "+", nick), false, true);
                }
                if (addexcept)
                {
                    server.SendRaw(string.Format("MODE {0} {1}e {2}", channel, (unban) ? "-" : "+", nick), false, true);
                }
                if (sethost)
                {
                    server.SendRaw(string.Format("MODE {0} {1}I {2}", channel, (unban) ? "-" : "+", nick), false, true);
                }
                if (addquiet)
                {
                    server.SendRaw(string.Format("MODE {0} {1}q {2}", channel, (unban) ? "-" : "+", nick), false, true);
                }
            }
            // Removal stops here, so -k, -K and -u have no effect together with -r.
            if (unban) return;

            if (kick)
            {
                // The kick reason is all tokens after the nick and any ban type. It may be empty,
                // which leaves "KICK #c bob :".
                server.SendRaw(string.Format("KICK {0} {1} :{2}", channel, nick, string.Join(" ", param, p, param.Length - p)), false, true);
            }

            // Forced kicks match the typed argument, not the computed mask, against every user's
            // Mask while the channel's user table is locked.
            if (force)
            {
                Channel c = server.Channels[channel];
                lock (c.Users.SyncRoot)
                {
                    foreach (ChannelUser cu in c.Users.Values)
                    {
                        // Stars inside a user's own mask become literal text, so they are matched
                        // as characters rather than as wildcards.
                        string m = cu.Mask.Replace("*", "TEST");
                        // The argument is regex-escaped, and each escaped '*' is turned back into
                        // ".*". The pattern is not anchored, so it can match anywhere in the mask.
                        // For example, "*!*@host.net" becomes ".*!.*@host\.net", and "bob" also
                        // matches "bobby!x@y".
                        Match match = new Regex(Regex.Escape(nick).Replace("\\*", ".*"), RegexOptions.IgnoreCase).Match(m);
                        if (match.Success)
                        {
                            server.SendRaw(string.Format("KICK {0} {1} :{2}", channel, cu.Nick, string.Join(" ", param, p, param.Length - p)), false, true);
                        }
                    }
                }
            }

            // For each selected mode, SetBan receives the mode letter, the mask, the channel
            // object and the expiry. On the mask path the mask is the typed argument itself.
            if (expires <= 0) return;
            if (setban)
            {
                SetBan("b", mask, server.Channels[channel], expires);
            }
            if (addexcept)
            {
                SetBan("e", mask, server.Channels[channel], expires);
            }
            if (sethost)
            {
                SetBan("I", mask, server.Channels[channel], expires);
            }
            if (addquiet)
            {
                SetBan("q", mask, server.Channels[channel], expires);
            }
        }

        /// <summary>
        /// Docks, undocks or re-flags a dialog or custom/tool window. The switches decide which
        /// action runs and how many numbers are read before the name.
        /// </summary>
        internal static void Dock(Server server, string[] param, string window, bool quiet, Script script, int line)
        {
            int p = 1;
            bool undock = false;
            bool create = false;
            bool insert = false;
            bool datagrid = false;
            bool grid = false;
            bool dialog = false;
            int pinned = -1;
            int locked = -1;
            DockStyle zone = DockStyle.None;

            // Switch letters: g dialog, l/r/t/b zone (the last one wins), u undock, a append, c
            // insert, n grid, i data grid, p and o followed by digits for pinned and locked.
            // Pinned and locked stay at -1 when absent.
            if (p < param.Length && !string.IsNullOrEmpty(param[p]) && param[p][0] == '-')
            {
                for (int q = 0; q < param[p].Length; q++)
                {
                    switch (param[p][q])
                    {
                        case 'g':
                            dialog = true;
                            break;
                        case 'l':
                            zone = DockStyle.Left;
                            break;
                        case 'r':
                            zone = DockStyle.Right;
                            break;
                        case 't':
                            zone = DockStyle.Top;
                            break;
                        case 'b':
                            zone = DockStyle.Bottom;
                            break;
                        case 'u':
                            undock = true;
                            break;
                        case 'a':
                            create = true;
                            break;
                        case 'i':
                            datagrid = true;
                            break;
                        case 'c':
                            insert = true;
                            break;
                        case 'n':
                            grid = true;
                            break;
                        case 'p':
                        {
                            int pos = q + 1;
                            while (pos < param[p].Length && char.IsDigit(param[p][pos]))
                            {
                                pos++;
                            }
                            pinned = param[p].Substring(q + 1, pos - (q + 1)).ToInt(-1);
                            break;
                        }
                        case 'o':
                        {
                            int pos = q + 1;
                            while (pos < param[p].Length && char.IsDigit(param[p][pos]))
                            {
                                pos++;
                            }
                            locked = param[p].Substring(q + 1, pos - (q + 1)).ToInt(-1);
                            break;
                        }
                    }
                }

                p++;
            }
            // Up to two leading numbers are always taken. Insert, grid and data grid allow a
            // third, grid and data grid a fourth, and data grid a fifth. param1 counts how many
            // were read, and the branches below use that count to interpret them.
            int percent1 = -1, pixel1 = -1, percent2 = -1, pixel2 = -1, pixel3 = -1;
            int param1 = 0;
            if (p < param.Length && param[p].IsNumeric())
            {
                param1++;
                percent1 = param[p].ToInt(-1);
                p++;
            }
            if (p < param.Length && param[p].IsNumeric())
            {
                param1++;
                pixel1 = param[p].ToInt(-1);
                p++;
            }

            if (datagrid || insert || grid)
            {
                if (p < param.Length && param[p].IsNumeric())
                {
                    param1++;
                    percent2 = param[p].ToInt(-1);
                    p++;
                }

                if (grid || datagrid)
                {
                    if (p < param.Length && param[p].IsNumeric())
                    {
                        param1++;
                        pixel2 = param[p].ToInt(-1);
                        p++;
                    }

                    if (datagrid)
                    {
                        if (p < param.Length && param[p].IsNumeric())
                        {
                            param1++;
                            pixel3 = param[p].ToInt(-1);
                            p++;
                        }
                    }
                }
            }
            // The window or dialog name must follow the numbers.
            if (p >= param.Length)
            {
                Scripting.ShowScriptError(script, "/dock: " + Language.InsufficientParameters, line);
                return;
            }

            string name = param[p];
            p++;

            Form frm = new Form();
            // With -g the name must be a scripting dialog. A DialogForm has its current Size and
            // Location copied to DockSize and DockLocation before any docking call below.
            if (dialog)
            {
                if (!IRC.Scripting.Classes.Dialogs.DialogForms.ContainsKey(name))
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InvalidParameters, line);
                    return;
                }
                frm = IRC.Scripting.Classes.Dialogs.DialogForms[name];
                if (frm is DialogForm)
                {
                    ((DialogForm)frm).DockSize = ((DialogForm)frm).Size;
                    ((DialogForm)frm).DockLocation = ((DialogForm)frm).Location;
                }
            }
            else
            {
                FormWindow fw = WindowControl.FindWindow(name, server);
                // Without -g only Custom or Tool windows can be docked.
                if (fw == null || (fw.WindowType != WindowType.Custom && fw.WindowType != WindowType.Tool))
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InvalidParameters, line);
                    return;
                }
                frm = fw;
            }
            if (undock)
            {
                // A form counts as docked only when its parent's exact type is Tab.
                if (frm.Parent != null && frm.Parent.GetType() == typeof(Tab))
                {
                    Options.Options.MainForm.DockManager.UndockWindow(frm);
                }
                else
                {
                    Scripting.ShowScriptError(script, "/dock: window '" + name + "' is not docked", line);
                }
            }
            else if (create)
            {
                // Appending needs a zone. The first number is the width and the second the height,
                // with 0 for any that is missing; the same size goes to the new tab and the
                // container.
                if (zone == DockStyle.None)
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InsufficientParameters, line);
                    return;
                }
                int width = (param1 > 0) ? percent1 : 0;
                int height = (param1 > 1) ? pixel1 : 0;
                Tab tab = Options.Options.MainForm.DockManager.CreateTabpageFromForm(frm, new Size(width, height));
                Options.Options.MainForm.DockManager.AddAppendDockContainer(zone, tab, new Size(width, height), pinned, locked);
            }
            else if (insert)
            {
                if (zone == DockStyle.None)
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InsufficientParameters, line);
                    return;
                }
                // Insert reads three numbers as width, height and rows. With fewer than three, the
                // first number is rows and the size is 0×0; for example, "-cl 2 win" gives 2 rows.
                int width = (param1 == 3) ? percent1 : 0;
                int height = (param1 == 3) ? pixel1 : 0;
                int rows = (param1 == 3) ? percent2 : percent1;

                if (rows < 1)
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InvalidParameters, line);
                    return;
                }
                // InsertDock returning false is reported as invalid parameters. Insert passes -1
                // for columns and data rows.
                if (!Options.Options.MainForm.DockManager.InsertDock(zone, frm, null, new Size(width, height), rows, -1, -1, pinned, locked))
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InvalidParameters, line);
                    return;
                }
            }
            else if (grid)
            {
                if (zone == DockStyle.None)
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InsufficientParameters, line);
                    return;
                }
                // Grid reads four numbers as width, height, rows and columns. Otherwise the first
                // two are rows and columns, for example "-nl 2 3 win".
                int width = (param1 == 4) ? percent1 : 0;
                int height = (param1 == 4) ? pixel1 : 0;
                int rows = (param1 == 4) ? percent2 : percent1;
                int columns = (param1 == 4) ? pixel2 : pixel1;
                if (rows < 1 || columns < 1)
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InvalidParameters, line);
                    return;
                }
                if (!Options.Options.MainForm.DockManager.InsertDock(zone, frm, null, new Size(width, height), rows, columns, -1, pinned, locked))
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InvalidParameters, line);
                    return;
                }
            }
            else if (datagrid)
            {
                if (zone == DockStyle.None)
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InsufficientParameters, line);
                    return;
                }
                // Data grid reads five numbers as width, height, rows, columns and data rows.
                // Otherwise the first three are used in that order, and every count must be at
                // least 1.
                int width = (param1 == 5) ? percent1 : 0;
                int height = (param1 == 5) ? pixel1 : 0;
                int rows = (param1 == 5) ? percent2 : percent1;
                int columns = (param1 == 5) ? pixel2 : pixel1;
                int datarows = (param1 == 5) ? pixel3 : percent2;
                if (rows < 1 || columns < 1 || datarows < 1)
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InvalidParameters, line);
                    return;
                }
                if (!Options.Options.MainForm.DockManager.InsertDock(zone, frm, null, new Size(width, height), rows, columns, datarows, pinned, locked))
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InvalidParameters, line);
                    return;
                }
            }
            else
            {
                // With no action switch, the call only changes the pinned or locked state of an
                // already docked window. At least one of -p or -o is required.
                if (pinned < 0 && locked < 0)
                {
                    Scripting.ShowScriptError(script, "/dock: " + Language.InsufficientParameters, line);
                    return;
                }

                Tab tab = frm.Parent as Tab;
                if (tab == null)
                {
                    Scripting.ShowScriptError(script, "/dock: window '" + name + "' is not docked", line);
                    return;
                }

                DockPanelTop tp = DockManager.FindDockPanelTop(tab);
                CustomTabControl ctc = null;
                if (tp != null)
                {
                    ctc = tab.Parent as CustomTabControl;
                }
                // If the tab's top dock panel or its tab control cannot be found, the call returns
                // without any message.
                if (ctc == null || tp == null) return;
                // A value above 0 pins or locks, and 0 unpins or unlocks. For example, "-p1 win"
                // pins the tabs and marks the panel pinned, and "-o0 win" unlocks it.
                if (pinned > -1)
                {
                    Options.Options.MainForm.DockManager.TogglePinnedTabs(ctc, pinned > 0);
                    tp.Pinned = (pinned > 0);
                }
                if (locked > -1)
                {
                    tp.Locked = (locked > 0);
                }
            }
        }
    }
}
