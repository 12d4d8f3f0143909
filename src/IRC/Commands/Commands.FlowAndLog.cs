using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Commands
{
    internal static partial class Commands
    {
        #region Script flow

        /// <summary>
        /// Stops the running script and every script that called it.
        /// </summary>
        internal static void Halt(Script script)
        {
            if (script != null)
                script.Halt = true;
        }

        /// <summary>
        /// Stops the client's own handling of the event; the script itself runs on.
        /// </summary>
        internal static void HaltDef(Script script)
        {
            if (script != null)
                script.HaltDef = true;
        }

        /// <summary>
        /// Leaves the innermost while loop.
        /// </summary>
        internal static void Break(Script script)
        {
            if (script != null)
                script.Break = true;
        }

        /// <summary>
        /// Goes back to the test of the innermost while loop.
        /// </summary>
        internal static void Continue(Script script)
        {
            if (script != null)
                script.Continue = true;
        }

        /// <summary>
        /// Ends the alias and gives its arguments as the result. Runs of spaces were already
        /// collapsed by the caller.
        /// </summary>
        internal static string Return(string[] param, Script script)
        {
            if (script != null)
                script.Exit = true;
            return string.Join(" ", param, 1, param.Length - 1);
        }

        /// <summary>
        /// Like /return, but the caller keeps the spacing of the text as written.
        /// </summary>
        internal static string ReturnEx(string[] param, Script script)
        {
            return Return(param, script);
        }

        /// <summary>
        /// Clears the script's error, so the error label's code can go on and the error is not
        /// shown when the script ends.
        /// </summary>
        internal static void ResetError(Script script)
        {
            if (script == null)
                return;
            script.Error = false;
            script.ErrorMsg = string.Empty;
        }

        /// <summary>
        /// /goto label: jumps to the line ":label" in any block of the script. The jump is made
        /// by the script runner through LabelIndex and LabelSubIndex. "/goto error", which the
        /// runner sends itself after an error, is silent when there is no such label.
        /// </summary>
        internal static void Goto(string[] param, Script script, int line)
        {
            if (script == null)
                return;
            if (param.Length < 2 || string.IsNullOrEmpty(param[1]))
            {
                Scripting.Scripting.ShowScriptError(script, "/goto: " + Language.InsufficientParameters, line);
                return;
            }
            string label = ":" + param[1];
            for (int block = 0; block < script.Tokens.Count; block++)
            {
                for (int i = 0; i < script.Tokens[block].Count; i++)
                {
                    var token = script.Tokens[block][i];
                    if (token.TokenIdent != Parser.TokenIdent.String || string.IsNullOrEmpty(token.Code))
                        continue;
                    if (!string.Equals(token.Code.Trim(), label, StringComparison.OrdinalIgnoreCase))
                        continue;
                    script.LabelIndex = block;
                    script.LabelSubIndex = i;
                    script.LastLabelIndex = block;
                    script.LastLabelSubIndex = i;
                    return;
                }
            }
            if (script.Error && Strings.Compare(param[1], "error", true))
                return;
            Scripting.Scripting.ShowScriptError(script, "/goto: " + string.Format(Language.NoSuchLabel0, param[1]), line);
        }

        /// <summary>
        /// /tokenize C text: splits text on the character with code C into $1, $2 and so on.
        /// Empty tokens are dropped.
        /// </summary>
        internal static void Tokenize(string[] param, Script script)
        {
            if (script == null || param.Length < 2)
                return;
            int code = Num.ToInt(param[1], -1);
            if (code < 0 || code > char.MaxValue)
                return;
            string text = param.Length > 2 ? string.Join(" ", param, 2, param.Length - 2) : string.Empty;
            script.Message = text.Split(new[] { (char)code }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// /parseline -iotnbqpuN [text|&amp;binvar], only inside a PARSELINE event. -i or -o picks the
        /// incoming or outgoing side. -t replaces the line being parsed and -n empties it. -q adds
        /// the text as a new line after it, parsed again with -p. -uN marks the text as UTF-8 (1)
        /// or not (0). -b takes the text from a binary variable.
        /// </summary>
        internal static void Parseline(string[] param, Script script, int line, Server server, bool quiet)
        {
            if (script == null || server == null || !script.Variables.ContainsKey("$parseline"))
            {
                Scripting.Scripting.ShowScriptError(script, "/parseline: " + Language.CanOnlyBeUsedInParseline, line);
                return;
            }
            bool incoming = false, outgoing = false, top = false, empty = false, binary = false, queue = false, parse = false;
            int utf8 = -1;
            int pos = 1;
            if (pos < param.Length && param[pos].StartsWith("-", StringComparison.Ordinal))
            {
                string flags = param[pos];
                for (int i = 1; i < flags.Length; i++)
                {
                    switch (flags[i])
                    {
                        case 'i': incoming = true; break;
                        case 'o': outgoing = true; break;
                        case 't': top = true; break;
                        case 'n': empty = true; break;
                        case 'b': binary = true; break;
                        case 'q': queue = true; break;
                        case 'p': parse = true; break;
                        case 'u':
                            if (i + 1 < flags.Length && char.IsDigit(flags[i + 1]))
                            {
                                utf8 = flags[i + 1] - '0';
                                i++;
                            }
                            break;
                    }
                }
                pos++;
            }
            if (incoming == outgoing)
            {
                Scripting.Scripting.ShowScriptError(script, "/parseline: " + Language.InvalidParameters, line);
                return;
            }

            string text = pos < param.Length ? string.Join(" ", param, pos, param.Length - pos) : string.Empty;
            if (binary)
            {
                if (!script.BinaryVariables.ContainsKey(text))
                {
                    Scripting.Scripting.ShowScriptError(script, "/parseline: " + Language.InvalidParameters, line);
                    return;
                }
                // One char per byte, as $rawbytes has it.
                var chars = new System.Text.StringBuilder();
                foreach (byte b in script.BinaryVariables[text].Bvalue)
                    chars.Append((char)b);
                text = chars.ToString();
            }
            if (empty)
                text = string.Empty;

            if (top)
            {
                script.Variables["$parseline"] = text;
                if (utf8 > -1)
                    script.Variables["$parseutf"] = utf8 == 1 ? "$true" : "$false";
            }
            if (queue)
            {
                var item = new Server.QueueItem { ParseLine = parse, Text = text, Utf8 = utf8 != 0 };
                if (incoming)
                    server.QueueIncoming.Add(item);
                else
                    server.QueueOutgoing.Add(item);
            }
        }

        #endregion

        #region Server

        /// <summary>
        /// /ctcpreply nick request [text]: answers a CTCP request with a NOTICE.
        /// </summary>
        internal static void CtcpReply(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/ctcpreply: " + Language.NotConnectedToAServer, line);
                return;
            }
            if (param.Length < 3)
            {
                Scripting.Scripting.ShowScriptError(script, "/ctcpreply: " + Language.InsufficientParameters, line);
                return;
            }
            param[2] = param[2].ToUpperInvariant();
            string reply = string.Join(" ", param, 2, param.Length - 2);
            server.SendRaw(string.Format("NOTICE {0} :{1}{2}{1}", param[1], (char)1, reply), true, true);
            if (!quiet)
            {
                Messages.Insert(server.Nick, string.Empty, string.Empty,
                    string.Format(Language.SentCTCPReply0To1, Options.Options.BoldiFyText(param[2]) + reply.Substring(param[2].Length), Options.Options.BoldiFyText(param[1])),
                    window, MessageType.MsgCtcp, timeStamp: DateTime.UtcNow);
            }
        }

        /// <summary>
        /// /topic [#channel] [newtopic]: asks for or sets a channel's topic. In a channel window
        /// the channel can be left out.
        /// </summary>
        internal static void Topic(string[] param, Server server, string window, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/topic: " + Language.NotConnectedToAServer, line);
                return;
            }
            FormWindow formWindow = WindowControl.GetFormWindow(window);
            string channel;
            int pos = 1;
            if (param.Length > 1 && Tools.IsChan(server.ChannelPrefix, param[1]))
            {
                channel = param[1];
                pos = 2;
            }
            else if (formWindow != null && formWindow.WindowType == WindowType.Channel)
            {
                channel = formWindow.WindowName;
            }
            else
            {
                Scripting.Scripting.ShowScriptError(script, "/topic: " + Language.YouAreNotOnAChannel, line);
                return;
            }
            server.SendRaw(pos < param.Length
                ? string.Format("TOPIC {0} :{1}", channel, string.Join(" ", param, pos, param.Length - pos))
                : "TOPIC " + channel, false, true);
        }

        /// <summary>
        /// /hop [#channel] [message]: parts the channel and joins it again, keeping its window.
        /// </summary>
        internal static void Hop(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/hop: " + Language.NotConnectedToAServer, line);
                return;
            }
            int pos = 1;
            FormWindow formWindow;
            if (param.Length > 1 && Tools.IsChan(server.ChannelPrefix, param[1]))
            {
                formWindow = WindowControl.GetFormWindow(param[1] + WindowControl.Seperator + server.Name);
                pos = 2;
            }
            else
            {
                formWindow = WindowControl.GetFormWindow(window);
            }
            if (formWindow == null || formWindow.WindowType != WindowType.Channel || formWindow.Server != server)
            {
                Scripting.Scripting.ShowScriptError(script, "/hop: " + Language.YouAreNotOnAChannel, line);
                return;
            }
            string message = pos < param.Length ? string.Join(" ", param, pos, param.Length - pos) : ServerOptions.DefaultPartMsg;

            // The window is disabled before the part comes back, so the part keeps it open; the
            // join enables it again.
            if (WindowControl.IsActive(formWindow.Name))
            {
                Scripting.Scripting.ClientMessage(Language.Rejoining, formWindow.Name, false, quiet);
                server.SendRaw(FormatChanText(formWindow.WindowName, message), false, true);
                WindowControl.ToggleActive(formWindow.Name);
            }
            IrcClient.Join(formWindow.WindowName, server);
        }

        /// <summary>
        /// /fakeraw text: handles text as if the server had sent it.
        /// </summary>
        internal static void FakeRaw(string[] param, Server server, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/fakeraw: " + Language.NotConnectedToAServer, line);
                return;
            }
            if (param.Length < 2)
            {
                Scripting.Scripting.ShowScriptError(script, "/fakeraw: " + Language.InsufficientParameters, line);
                return;
            }
            server.SendFakeRaw(string.Join(" ", param, 1, param.Length - 1));
        }

        /// <summary>
        /// /unignore [-flags] nick|address [network]: /ignore -r.
        /// </summary>
        internal static void UnIgnore(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            var list = new List<string>(param);
            if (list.Count > 1 && list[1].StartsWith("-", StringComparison.Ordinal))
                list[1] += "r";
            else
                list.Insert(1, "-r");
            Ignore(list.ToArray(), window, server, quiet, script, line);
        }

        /// <summary>
        /// /ajinvite [on|off]: turns joining on invite on or off, or shows it.
        /// </summary>
        internal static void AjInvite(string[] param, string window, bool quiet)
        {
            if (param.Length > 1 && (Strings.Compare(param[1], "on", true) || Strings.Compare(param[1], "off", true)))
            {
                Options.General.AutoJoinInvite = Strings.Compare(param[1], "on", true);
                Files.SaveConfig("General", "AutoInvite", Options.General.AutoJoinInvite.ToString());
            }
            Scripting.Scripting.ClientMessage(string.Format(Language.AutoJoinOnInviteIs0, Options.General.AutoJoinInvite ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
        }

        #endregion

        #region Windows

        /// <summary>
        /// /channel [#channel]: opens the channel editor of the current or the named channel.
        /// </summary>
        internal static void Channel(string[] param, string window, Server server, Script script, int line)
        {
            FormWindow formWindow = param.Length > 1 ? WindowControl.FindWindow(param[1], server) : WindowControl.GetFormWindow(window);
            if (formWindow == null || formWindow.WindowType != WindowType.Channel)
            {
                Scripting.Scripting.ShowScriptError(script, "/channel: " + (param.Length > 1 ? Language.YouAreNotOnThatChannel : Language.YouAreNotOnAChannel), line);
                return;
            }
            Options.Options.MainForm.OpenChannelEdit(formWindow);
        }

        /// <summary>
        /// /clear [-sl] [window]: empties the message view of a window, the server window with -s.
        /// -l empties a window's nicklist instead.
        /// </summary>
        internal static void Clear(string[] param, Server server, string window)
        {
            bool status = false, list = false;
            int pos = 1;
            if (pos < param.Length && param[pos].StartsWith("-", StringComparison.Ordinal))
            {
                status = param[pos].IndexOf('s') > -1;
                list = param[pos].IndexOf('l') > -1;
                pos++;
            }
            FormWindow formWindow;
            if (pos < param.Length)
                formWindow = WindowControl.FindWindow(string.Join(" ", param, pos, param.Length - pos), server);
            else if (status && server != null)
                formWindow = WindowControl.GetFormWindow(server.Name);
            else
                formWindow = WindowControl.GetFormWindow(window);
            if (formWindow == null)
                return;

            if (list)
            {
                if (formWindow.Nicklist != null)
                {
                    formWindow.Nicklist.Clear();
                    Options.Options.MainForm.DockManager.ClearNicklist(formWindow);
                }
                return;
            }
            if (formWindow.TextView != null)
            {
                formWindow.TextView.Clear();
                formWindow.TextView.ScrollEnd(false);
            }
            if (formWindow.PictureWindow)
                formWindow.ClearBitmap(true);
        }

        /// <summary>
        /// /linesep [-s] [window]: shows a separator line in the window, the server window with -s.
        /// </summary>
        internal static void LineSep(string[] param, string window, Server server, bool quiet, Script script, int line)
        {
            string target = window;
            int pos = 1;
            if (pos < param.Length && param[pos].StartsWith("-", StringComparison.Ordinal))
            {
                if (param[pos].IndexOf('s') > -1 && server != null)
                    target = server.Name;
                pos++;
            }
            if (pos < param.Length)
            {
                FormWindow formWindow = WindowControl.FindWindow(param[pos], server);
                if (formWindow == null)
                {
                    Scripting.Scripting.ShowScriptError(script, "/linesep: " + Language.InvalidWindow, line);
                    return;
                }
                target = formWindow.Name;
            }
            Scripting.Scripting.ClientMessage("-", target, false, quiet);
        }

        /// <summary>
        /// /titlebar [@window] text: the main window's title, or a custom window's.
        /// </summary>
        internal static void Titlebar(string[] param, Script script, int line)
        {
            if (param.Length > 1 && param[1].StartsWith("@", StringComparison.Ordinal))
            {
                FormWindow formWindow = WindowControl.GetFormWindow(param[1]);
                if (formWindow == null)
                {
                    Scripting.Scripting.ShowScriptError(script, "/titlebar: " + Language.InvalidWindow, line);
                    return;
                }
                formWindow.Text = string.Join(" ", param, 2, param.Length - 2);
                return;
            }
            WindowOptions.TitlebarText = string.Join(" ", param, 1, param.Length - 1);
        }

        /// <summary>
        /// /setlayer 0-255 [@window]: the opacity of the main window, or of a window on the
        /// desktop.
        /// </summary>
        internal static void SetLayer(string[] param, Server server, Script script, int line)
        {
            int alpha = param.Length > 1 ? Num.ToInt(param[1], -1) : -1;
            if (alpha < 0 || alpha > 255)
            {
                Scripting.Scripting.ShowScriptError(script, "/setlayer: " + Language.InvalidParameters, line);
                return;
            }
            Form form = Options.Options.MainForm;
            if (param.Length > 2)
            {
                FormWindow formWindow = WindowControl.FindWindow(param[2], server);
                if (formWindow == null || formWindow.MdiParent != null)
                {
                    Scripting.Scripting.ShowScriptError(script, "/setlayer: " + Language.InvalidWindow, line);
                    return;
                }
                form = formWindow;
            }
            form.Opacity = alpha / 255d;
        }

        /// <summary>
        /// /sendkeys keys: sends keystrokes to the focused window, written as for SendKeys.
        /// </summary>
        internal static void SendKeys(string[] param, Script script, int line)
        {
            if (param.Length < 2)
            {
                Scripting.Scripting.ShowScriptError(script, "/sendkeys: " + Language.InsufficientParameters, line);
                return;
            }
            try
            {
                System.Windows.Forms.SendKeys.SendWait(string.Join(" ", param, 1, param.Length - 1));
            }
            catch (ArgumentException)
            {
                Scripting.Scripting.ShowScriptError(script, "/sendkeys: " + Language.InvalidParameters, line);
            }
        }

        /// <summary>
        /// /search [-er] text: opens the search window, -e for exact and -r for regex matching.
        /// </summary>
        internal static void Search(string[] param)
        {
            bool exact = false, regex = false;
            int pos = 1;
            if (pos < param.Length && param[pos].StartsWith("-", StringComparison.Ordinal))
            {
                exact = param[pos].IndexOf('e') > -1;
                regex = param[pos].IndexOf('r') > -1;
                pos++;
            }
            Options.Options.MainForm.OpenSearch(pos < param.Length ? string.Join(" ", param, pos, param.Length - pos) : string.Empty, exact, regex);
        }

        /// <summary>
        /// /help [topic]: opens the help page of the topic.
        /// </summary>
        internal static void Help(string[] param)
        {
            Files.OpenLink("https://help.example/wiki/" + string.Join("_", param, 1, param.Length - 1));
        }

        /// <summary>
        /// /gcmem: frees unused memory and shows how much is in use.
        /// </summary>
        internal static void GcMem(string window, bool quiet)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Scripting.Scripting.ClientMessage("Memory in use: " + GC.GetTotalMemory(true).BytesToReadable(), window, false, quiet);
        }

        #endregion

        #region Logs

        /// <summary>
        /// /logs: opens the log browser.
        /// </summary>
        internal static void Logs(string[] param, Script script, int line)
        {
            Options.Options.MainForm.OpenLogs(Options.Options.MainForm, EventArgs.Empty);
        }

        /// <summary>
        /// /log on|off [window] [-f file]: turns logging of a window on or off. With -f the window
        /// is logged to that file. Without on or off it shows whether the window is logged.
        /// </summary>
        internal static void Log(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            var words = new List<string>();
            string file = string.Empty;
            for (int i = 1; i < param.Length; i++)
            {
                if (Strings.Compare(param[i], "-f", true) && i + 1 < param.Length)
                {
                    file = string.Join(" ", param, i + 1, param.Length - i - 1).NoQt();
                    break;
                }
                words.Add(param[i]);
            }

            bool on = words.Count > 0 && Strings.Compare(words[0], "on", true);
            bool off = words.Count > 0 && Strings.Compare(words[0], "off", true);
            if (on || off)
                words.RemoveAt(0);

            FormWindow formWindow = words.Count > 0 ? WindowControl.FindWindow(words[0], server) : WindowControl.GetFormWindow(window);
            string name = formWindow != null ? formWindow.WindowName : words.Count > 0 ? words[0] : string.Empty;
            if (string.IsNullOrEmpty(name))
            {
                Scripting.Scripting.ShowScriptError(script, "/log: " + Language.InvalidWindow, line);
                return;
            }

            if (on)
            {
                if (!string.IsNullOrEmpty(file))
                {
                    Logging.LogFiles[name] = file;
                    Logging.SaveLogFiles();
                }
                else
                {
                    Logging.Ignore(name, false, true);
                }
            }
            else if (off)
            {
                if (Logging.LogFiles.ContainsKey(name))
                {
                    if (formWindow != null)
                        Logging.UnlockFile(formWindow);
                    Logging.LogFiles.Remove(name);
                    Logging.SaveLogFiles();
                }
                else
                {
                    Logging.Ignore(name, true, false);
                }
            }

            bool logging = formWindow != null ? Logging.IsLogging(formWindow) : Logging.LogFiles.ContainsKey(name) || Logging.LoggingIncludeList.Contains(name);
            Scripting.Scripting.ClientMessage(string.Format("{0} {1}: {2}", Language.Logging, name, logging ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
        }

        /// <summary>
        /// /viewlog file: shows a log file in a log viewer.
        /// </summary>
        internal static void ViewLog(string[] param, Script script, int line)
        {
            string file = param.Length > 1 ? string.Join(" ", param, 1, param.Length - 1).NoQt() : string.Empty;
            if (string.IsNullOrEmpty(file))
            {
                Scripting.Scripting.ShowScriptError(script, "/viewlog: " + Language.InsufficientParameters, line);
                return;
            }
            file = Files.FindPath(file);
            if (!File.Exists(file))
            {
                Scripting.Scripting.ShowScriptError(script, "/viewlog: " + string.Format(Language.NoSuchFile0, file), line);
                return;
            }
            var viewLogForm = new ViewLogForm();
            viewLogForm.ShowLog(file, string.Empty, false, false, -1);
            viewLogForm.Show();
        }

        #endregion
    }
}
