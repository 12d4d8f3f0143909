/*
 * Handles four user or script commands: the topic box, the nicklist, turning scripts on or off,
 * and opening editor dialogs. Each handler reads one optional leading dash token from param[1]
 * letter by letter, then treats the parameters after it as positional arguments. TopicBox and
 * Nicklist share a pattern. With -s they change a global default, save it through Files.SaveConfig
 * and push it onto every window that still follows the default. Otherwise they resolve one target
 * window, change its own settings and copy them into WindowOptions.SavedWindows under a
 * "network|window" key when an entry exists. Results go out through Scripting.ClientMessage and
 * errors through Scripting.ShowScriptError, which receives the calling script and line.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;

namespace ZensaLix.IRC.Commands
{
    static partial class Commands
    {
        /// <summary>
        /// TopicBox command handler
        /// </summary>
        /// <param name="param">parameter string array from raw line</param>
        /// <param name="server">server object this command is executed from, passed from commands</param>
        /// <param name="window">window name this command was executed from, passed from commands</param>
        /// <param name="quiet">if set will not output to window</param>
        /// <param name="script">script object containing this command, null if issued from ui</param>
        /// <param name="line">line in script containing this command</param>
        internal static void TopicBox(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            // These flags are set by letters in the switch token; start and len stay -1 when no
            // selection position was given.
            bool showTopic = false, stickyTopic = false, dockTopic = false, dockOffTopic = false, define = false, all = false;
            int start = -1, len = -1;
            bool focus = false, paste = false, visible = false, toggle = false, color = false;

            // i always points at the next unread parameter; parsing starts at index 1, so param[0]
            // is never read as an argument.
            int i = 1;
            // Only one switch token is recognised, and only when it starts with '-'; letters with
            // no case below, including any digits, are skipped by the loop.
            if (i < param.Length && !string.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (int x = 0; x < param[i].Length; x++)
                {
                    switch (param[i][x])
                    {
                        case 'a':
                            all = true;
                            break;

                        case 'b':
                            // The inner loop scans the run of digits right after 'b'. For "-b3e7",
                            // Substring passes "3" here, the outer loop then passes over the '3'
                            // and reaches 'e', which reads "7". With no digits the substring is
                            // empty.
                            var ibreak = x + 1;
                            while (ibreak < param[i].Length && char.IsDigit(param[i][ibreak]))
                            {
                                ibreak++;
                            }
                            start = Num.ToInt(param[i].Substring(x + 1, ibreak - (x + 1)), -1);
                            break;
                        case 'e':
                            // This works the same way as 'b', but the number becomes len, the
                            // 1-based end position used when the selection is set at the end of
                            // the method.
                            var ener = x + 1;
                            while (ener < param[i].Length && char.IsDigit(param[i][ener]))
                            {
                                ener++;
                            }
                            len = Num.ToInt(param[i].Substring(x + 1, ener - (x + 1)), -1);
                            break;
                        case 'f':
                            var ifoc = x + 1;
                            while (ifoc < param[i].Length && char.IsDigit(param[i][ifoc]))
                            {
                                ifoc++;
                            }
                            // fp holds the digits after 'f'. "-f" and "-f1" turn focus on, and
                            // "-f0" leaves it off, because fd is then 0 and fp is not empty.
                            var fp = param[i].Substring(x + 1, ifoc - (x + 1));
                            var fd = Num.ToInt(fp, 1);
                            focus = (string.IsNullOrEmpty(fp) || fd == 1);

                            break;

                        case 'p':
                            paste = true;
                            break;
                        case 'd':
                            showTopic = true;
                            break;
                        case 'h':
                            dockTopic = true;
                            break;
                        case 't':
                            stickyTopic = true;
                            break;
                        case 'o':
                            dockOffTopic = true;
                            break;
                        case 's':
                            define = true;
                            break;
                        case 'v':
                            toggle = true;
                            break;
                        case 'c':
                            color = true;
                            break;
                        case 'k':
                            visible = true;
                            break;
                    }
                }
                // Moves past the switch token so that the window name or text is read from the
                // next parameter.
                i++;
            }
            // -s changes the global topic box default instead of one window. When several of h, t
            // and o are given, h wins over t and t wins over o.
            if (define)
            {
                // -s needs one of h, t or o; "-s" alone or "-sd" is rejected.
                if (!stickyTopic && !dockTopic && !dockOffTopic)
                {
                    Scripting.Scripting.ShowScriptError(script, "/topicbox: " + Language.InvalidParameters, line);
                    return;
                }
                string def;
                if (dockTopic)
                {
                    def = Language.Show;
                    WindowOptions.ShowTopic = VisibilityStyle.Show;
                }
                else if (stickyTopic)
                {
                    def = Language.ShowSticky;
                    WindowOptions.ShowTopic = VisibilityStyle.ShowSticky;
                }
                else
                {
                    def = Language.Off;
                    WindowOptions.ShowTopic = VisibilityStyle.Off;
                }
                // The default is saved as the integer value of the VisibilityStyle enum.
                Files.SaveConfig("Windows", "ShowTopic", ((int)WindowOptions.ShowTopic).ToString());

                // Only topic boxes with DefaultVisibility set take the new default; a window with
                // its own setting keeps it.
                foreach (var win in Client.WindowControl.Windows)
                {
                    if(win.TopicBox != null && win.TopicBox.DefaultVisibility)
                        win.TopicBox.VisibilityStyle = WindowOptions.ShowTopic;
                }

                Scripting.Scripting.ClientMessage("/topicbox: " + string.Format(Language.DefaultChangedTo0, def), window, false, quiet);
                return;
            }
            FormWindow fw;
            if (!all)
            {
                // No parameter is left after the switches. The only form allowed then is a bare
                // focus request, which acts on the selected window.
                if (i + 1 > param.Length)
                {
                    if (focus)
                    {
                        fw = Client.WindowControl.GetFormWindow(Client.WindowControl.SelectedWindow);
                        if (fw == null || fw.TopicBox == null)
                        {
                            return;
                        }
                        Client.WindowControl.ActivateWindow(fw, true);
                        fw.TopicBox.Focus();
                        return;
                    }
                    Scripting.Scripting.ShowScriptError(script, "/topicbox: " + Language.InsufficientParameters, line);
                    return;
                }
                // The next parameter is tried as a window name on this server. If a window is
                // found the parameter is consumed; if not, it stays as the first word of the text
                // and the command's own window is the target. "/topicbox #room hi" targets #room,
                // while "/topicbox hi" targets the current window.
                fw = Client.WindowControl.FindWindow(param[i], server);
                if (fw != null)
                {
                    i++;
                }
                else
                {
                    fw = Client.WindowControl.GetFormWindow(window);
                }
            }
            else
            {
                // With -a the selected window is the target and no parameter is used up for a
                // window name.
                fw = Client.WindowControl.GetFormWindow(Client.WindowControl.SelectedWindow);
            }
            // No window, or a window without a topic box, ends the command without any message.
            if (fw == null || fw.TopicBox == null)
            {
                return;
            }

            // Focusing does not end the command, so "-fc red" focuses the box and then sets its
            // color.
            if (focus)
            {
                Client.WindowControl.ActivateWindow(fw, true);
                fw.TopicBox.Focus();
            }

            // -c sets the text color from the next parameter and returns, so it takes priority
            // over -k and over any later flag when both are given.
            if (color)
            {
                if (i >= param.Length)
                {
                    Scripting.Scripting.ShowScriptError(script, "/topicbox: " + Language.InsufficientParameters, line);
                    return;
                }
                var fc = Drawing.ExtractColor(param[i]);
                if (fc != fw.TopicBox.ForeColor)
                {
                    fw.TopicBox.ForeColor = fc;
                }
                return;
            }
            // -k sets the background color from the next parameter, in the same way -c sets the
            // text color.
            if (visible)
            {
                if (i >= param.Length)
                {
                    Scripting.Scripting.ShowScriptError(script, "/topicbox: " + Language.InsufficientParameters, line);
                    return;
                }
                var fc = Drawing.ExtractColor(param[i]);
                if (fc != fw.TopicBox.BackColor)
                {
                    fw.TopicBox.BackColor = fc;
                }
                return;
            }
            // d, h, t and o are applied in this order, so the last one given wins: "-dh" ends as
            // Show with DefaultVisibility false. Each one updates an existing SavedWindows entry
            // only; it never creates one.
            if (showTopic)
            {
                fw.TopicBox.VisibilityStyle = WindowOptions.ShowTopic;
                fw.TopicBox.DefaultVisibility = true;
                // The key joins the network and the window name with '|'; a window without a
                // server gets an empty network part, as in "|Status".
                string windowID = string.Format("{0}|{1}",
                    fw.Server != null ? fw.Server.Network : string.Empty, fw.WindowName);
                if (WindowOptions.SavedWindows.ContainsKey(windowID))
                {
                    WindowOptions.SavedWindows[windowID].Topic = VisibilityStyle.Default;
                }
            }
            if (dockTopic)
            {
                fw.TopicBox.VisibilityStyle = VisibilityStyle.Show;
                fw.TopicBox.DefaultVisibility = false;
                string windowID = string.Format("{0}|{1}",
                    fw.Server != null ? fw.Server.Network : string.Empty, fw.WindowName);
                if (WindowOptions.SavedWindows.ContainsKey(windowID))
                {
                    WindowOptions.SavedWindows[windowID].Topic = VisibilityStyle.Show;
                }
            }
            if (stickyTopic)
            {
                fw.TopicBox.VisibilityStyle = VisibilityStyle.ShowSticky;
                fw.TopicBox.DefaultVisibility = false;
                string windowID = String.Format("{0}|{1}",
                    fw.Server != null ? fw.Server.Network : string.Empty, fw.WindowName);
                if (WindowOptions.SavedWindows.ContainsKey(windowID))
                {
                    WindowOptions.SavedWindows[windowID].Topic = VisibilityStyle.ShowSticky;
                }
            }
            if (dockOffTopic)
            {
                fw.TopicBox.VisibilityStyle = VisibilityStyle.Off;
                fw.TopicBox.DefaultVisibility = false;
                string windowID = string.Format("{0}|{1}",
                    fw.Server != null ? fw.Server.Network : string.Empty, fw.WindowName);
                if (WindowOptions.SavedWindows.ContainsKey(windowID))
                {
                    WindowOptions.SavedWindows[windowID].Topic = VisibilityStyle.Off;
                }
            }

            // After any visibility change the current mode is reported and the topic text is left
            // as it is.
            if (dockTopic || stickyTopic || dockOffTopic || showTopic)
            {
                string curmode = string.Empty;
                // A box that follows the default is reported as Default and not by its current
                // style.
                if (fw.TopicBox.DefaultVisibility)
                {
                    curmode = Language.Default;
                }
                else
                {
                    switch (fw.TopicBox.VisibilityStyle)
                    {
                        case VisibilityStyle.Show:
                            curmode = Language.Show;
                            break;
                        case VisibilityStyle.ShowSticky:
                            curmode = Language.ShowSticky;
                            break;
                        case VisibilityStyle.Off:
                            curmode = Language.Off;
                            break;
                    }
                }
                Scripting.Scripting.ClientMessage(string.Format(Language.TopicboxFor0is1, fw.WindowName, curmode), window, false, quiet);
                return;
            }

            // -v ends the command here, after focusing, without touching the text.
            if (toggle)
            {
                return;
            }

            // The remaining parameters are joined with single spaces to form the new text. For
            // {"topicbox","-b2e5","hello","world"}, i is 2 and nb is "hello world". If nothing is
            // left, nb is empty and the box is cleared.
            var nb = string.Join(" ", param, i, param.Length - i);
            if (paste)
            {
                // -p adds a trailing space, so typing can continue after the inserted text.
                nb += " ";
            }

            fw.TopicBox.StopRepaint();
            // Selecting the whole text and then assigning SelectedText replaces the contents; all
            // of these edits happen between StopRepaint and StartRepaint.
            fw.TopicBox.Select(0, fw.TopicBox.Text.Length);
            fw.TopicBox.SelectedText = nb;
            // start is 1-based and len is an end position. "-b3e7" puts the selection start at
            // index 2 with length 4, covering characters 3 to 6. If len is below start, including
            // the unset -1, only the caret moves.
            if (start > 0)
            {
                fw.TopicBox.SelectionStart = start - 1;
                if (len >= start)
                {
                    fw.TopicBox.SelectionLength = len - start;
                }
            }
            else
            {
                // Without -b the caret goes to the end of the new text.
                fw.TopicBox.SelectionStart = nb.Length;
            }
            fw.TopicBox.StartRepaint();
        }
        /// <summary>
        /// Nicklist command handler
        /// </summary>
        /// <param name="param">parameter string array from raw line</param>
        /// <param name="server">server object this command is executed from, passed from commands</param>
        /// <param name="window">window name this command was executed from, passed from commands</param>
        /// <param name="quiet">if set will not output to window</param>
        /// <param name="script">script object containing this command, null if issued from ui</param>
        /// <param name="line">line in script containing this command</param>
        internal static void Nicklist(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            // Flags from the switch token; nlToggle stays -1 unless -b is given.
            bool showLeft = false, showRight = false, showDefault = false, showOff = false;
            bool resetAutoHide = false;
            bool define = false;
            int nlToggle = -1;
            int i = 1;
            // One dash token is read, with the same letter-by-letter scan as TopicBox.
            if (i < param.Length && param[i].Length > 0 && param[i][0] == '-')
            {
                for (int x = 0; x < param[i].Length; x++)
                {
                    switch (param[i][x])
                    {
                        case 'f':
                            resetAutoHide = true;
                            break;
                        case 'l':
                            showLeft = true;
                            break;
                        case 'r':
                            showRight = true;
                            break;
                        case 'd':
                            showDefault = true;
                            break;
                        case 'o':
                            showOff = true;
                            break;
                        case 's':
                            define = true;
                            break;
                        case 'b':
                            var ibreak = x + 1;
                            while (ibreak < param[i].Length && char.IsDigit(param[i][ibreak]))
                            {
                                ibreak++;
                            }
                            // The digits after 'b' give nlToggle. "-b0" and "-b1" are handled
                            // right after parsing and end the command; any other number falls
                            // through.
                            nlToggle = Num.ToInt(param[i].Substring(x + 1, ibreak - (x + 1)), -1);
                            break;
                    }
                }
                i++;
            }
            // The button toggle returns before every other flag, so "-b1l" only shows the buttons.
            if (nlToggle == 0)
            {
                GUI.Controls.NicklistBox.ToggleButtons(false);
                return;
            }
            if (nlToggle == 1)
            {
                GUI.Controls.NicklistBox.ToggleButtons(true);
                return;
            }
            // -f resets nicklist layout: it empties both auto-hide lists, saves position "0" (the
            // same code -sr saves for Right), turns off global auto-hide, and re-docks every
            // channel window that follows the default.
            if (resetAutoHide)
            {
                GUI.Controls.NicklistBox.ExcludeAutohide.Clear();
                GUI.Controls.NicklistBox.IncludeAutohide.Clear();

                Files.SaveConfig("Nicklist", "NicklistPos", "0");
                // Both lists are empty at this point, so an empty string is saved under each key;
                // the separator is '¦'.
                Files.SaveConfig("Nicklist", "NicklistAutohideExclude", String.Join("¦", GUI.Controls.NicklistBox.ExcludeAutohide.ToArray()));
                Files.SaveConfig("Nicklist", "NicklistAutohideInclude", String.Join("¦", GUI.Controls.NicklistBox.IncludeAutohide.ToArray()));
                GUI.Controls.NicklistBox.NicklistDefaultPos = WindowOptions.NicklistPos.Right;
                GUI.Controls.NicklistBox.NicklistAutoHide = false;

                foreach (var win in Client.WindowControl.Windows)
                {
                    if (win.WindowType != WindowType.Channel || win.Nicklist == null ||
                        !win.Nicklist.DefaultDock)
                        continue;

                    win.Nicklist.Off = false;
                    win.Nicklist.AutoHide = false;
                    // The default was set to Right just above, so this test sends these windows to
                    // the right.
                    if (GUI.Controls.NicklistBox.NicklistDefaultPos ==
                        WindowOptions.NicklistPos.Left)
                    {
                        win.Nicklist.Dock = DockStyle.Left;
                    }
                    else
                    {
                        win.Nicklist.Dock = DockStyle.Right;
                    }
                    // Visibility is always derived from Off and AutoHide; here both were just
                    // cleared, so the list is shown.
                    win.Nicklist.Visible = !win.Nicklist.Off && !win.Nicklist.AutoHide;
                }

                return;
            }
            // -s sets the global default position. When several letters are given, l wins over r
            // and r wins over o; they are saved as "1", "0" and "2".
            if (define)
            {
                if (!showLeft && !showRight && !showOff)
                {
                    Scripting.Scripting.ShowScriptError(script, "/nicklist: " + Language.InvalidParameters, line);
                    return;
                }
                string def;
                if (showLeft)
                {
                    def = Language.Left;
                    Files.SaveConfig("Nicklist", "NicklistPos", "1");
                    GUI.Controls.NicklistBox.NicklistDefaultPos = WindowOptions.NicklistPos.Left;
                }
                else if (showRight)
                {
                    def = Language.Right;
                    Files.SaveConfig("Nicklist", "NicklistPos", "0");
                    GUI.Controls.NicklistBox.NicklistDefaultPos = WindowOptions.NicklistPos.Right;
                }
                else
                {
                    def = Language.Off;
                    Files.SaveConfig("Nicklist", "NicklistPos", "2");
                    GUI.Controls.NicklistBox.NicklistDefaultPos = WindowOptions.NicklistPos.Off;
                }

                foreach (var win in Client.WindowControl.Windows)
                {
                    if (win.WindowType != WindowType.Channel || win.Nicklist == null || !win.Nicklist.DefaultDock)
                        continue;

                    // A window set to Off is still docked right, so its side is already set if it
                    // is turned back on.
                    win.Nicklist.Off = GUI.Controls.NicklistBox.NicklistDefaultPos == WindowOptions.NicklistPos.Off;
                    if (GUI.Controls.NicklistBox.NicklistDefaultPos == WindowOptions.NicklistPos.Left)
                    {
                        win.Nicklist.Dock = DockStyle.Left;
                    }
                    else
                    {
                        win.Nicklist.Dock = DockStyle.Right;
                    }
                    win.Nicklist.Visible = !win.Nicklist.Off && !win.Nicklist.AutoHide;
                }
                Scripting.Scripting.ClientMessage("/nicklist: " + string.Format(Language.DefaultChangedTo0, def), window, false, quiet);
                return;
            }
            // The selected window is the target unless a name is given and a server exists. The
            // lookup name is "name¦servername"; without a server any name parameter is ignored.
            var windowName = Client.WindowControl.SelectedWindow;
            if (i < param.Length && server != null)
            {
                windowName = param[i] + "¦" + server.Name;
            }
            FormWindow fw = Client.WindowControl.GetFormWindow(windowName);
            // The target must be a channel window with a nicklist. When -b carried a number other
            // than 0 or 1, nlToggle is not -1, so the command ends here without an error.
            if (fw == null || fw.WindowType != WindowType.Channel || fw.Nicklist == null)
            {
                if (nlToggle != -1)
                {
                    return;
                }
                Scripting.Scripting.ShowScriptError(script, "/nicklist: " + Language.InvalidWindow, line);
                return;
            }
            // d, r, l and o are applied in this order, so the last one given wins. Each reads the
            // width first and writes it back after Dock changes, so switching sides keeps the
            // current width.
            if (showDefault)
            {
                var cw = fw.Nicklist.Width;
                fw.Nicklist.Off = GUI.Controls.NicklistBox.NicklistDefaultPos == WindowOptions.NicklistPos.Off;
                fw.Nicklist.Dock = GUI.Controls.NicklistBox.NicklistDefaultPos == WindowOptions.NicklistPos.Left ? DockStyle.Left : DockStyle.Right;
                fw.Nicklist.DefaultDock = true;
                fw.Nicklist.Width = cw;
                string windowID = string.Format("{0}|{1}",
                    fw.Server != null ? fw.Server.Network : string.Empty, fw.WindowName);
                // An existing saved entry records both the default flag and the position, so the
                // choice is kept for this window.
                if (WindowOptions.SavedWindows.ContainsKey(windowID))
                {
                    WindowOptions.SavedWindows[windowID].DefaultDock = true;
                    WindowOptions.SavedWindows[windowID].NicklistDock = GUI.Controls.NicklistBox.NicklistDefaultPos;
                }
                fw.Nicklist.Visible = !fw.Nicklist.Off && !fw.Nicklist.AutoHide;
            }
            if (showRight)
            {
                var cw = fw.Nicklist.Width;
                fw.Nicklist.Off = false;
                fw.Nicklist.Dock = DockStyle.Right;
                fw.Nicklist.DefaultDock = false;
                fw.Nicklist.Width = cw;
                string windowID = string.Format("{0}|{1}",
                    fw.Server != null ? fw.Server.Network : string.Empty, fw.WindowName);
                if (WindowOptions.SavedWindows.ContainsKey(windowID))
                {
                    WindowOptions.SavedWindows[windowID].DefaultDock = false;
                    WindowOptions.SavedWindows[windowID].NicklistDock =  WindowOptions.NicklistPos.Right;
                }
                fw.Nicklist.Visible = !fw.Nicklist.Off && !fw.Nicklist.AutoHide;
            }
            if (showLeft)
            {
                var cw = fw.Nicklist.Width;
                fw.Nicklist.Off = false;
                fw.Nicklist.Dock = DockStyle.Left;
                fw.Nicklist.DefaultDock = false;
                fw.Nicklist.Width = cw;
                string windowID = string.Format("{0}|{1}",
                    fw.Server != null ? fw.Server.Network : string.Empty, fw.WindowName);
                if (WindowOptions.SavedWindows.ContainsKey(windowID))
                {
                    WindowOptions.SavedWindows[windowID].DefaultDock = false;
                    WindowOptions.SavedWindows[windowID].NicklistDock = WindowOptions.NicklistPos.Left;
                }
                fw.Nicklist.Visible = !fw.Nicklist.Off && !fw.Nicklist.AutoHide;
            }
            if (showOff)
            {
                var cw = fw.Nicklist.Width;
                fw.Nicklist.Off = true;
                // Off also docks right, so turning the list back on later has a defined side.
                fw.Nicklist.Dock = DockStyle.Right;
                fw.Nicklist.DefaultDock = false;
                fw.Nicklist.Width = cw;
                string windowID = string.Format("{0}|{1}",
                    fw.Server != null ? fw.Server.Network : string.Empty, fw.WindowName);
                if (WindowOptions.SavedWindows.ContainsKey(windowID))
                {
                    WindowOptions.SavedWindows[windowID].DefaultDock = false;
                    WindowOptions.SavedWindows[windowID].NicklistDock = WindowOptions.NicklistPos.Off;
                }
                fw.Nicklist.Visible = !fw.Nicklist.Off && !fw.Nicklist.AutoHide;
            }
            // quiet stops only the status report; all changes above are already applied.
            if (quiet)
            {
                return;
            }
            var curmode = string.Empty;
            // A nicklist that follows the default is reported as Default with the global position
            // in brackets, for example "Default (Right)".
            if (fw.Nicklist.DefaultDock)
            {
                curmode = Language.Default + " ";
                switch (GUI.Controls.NicklistBox.NicklistDefaultPos)
                {
                    case WindowOptions.NicklistPos.Right:
                        curmode += "(" + Language.Right + ")";
                        break;
                    case WindowOptions.NicklistPos.Left:
                        curmode += "(" + Language.Left + ")";
                        break;
                    case WindowOptions.NicklistPos.Off:
                        curmode += "(" + Language.Off + ")";
                        break;
                }
            }
            else if (fw.Nicklist.Off)
            {
                curmode = Language.Off;
            }
            else
            {
                // A Dock value other than Left or Right leaves curmode empty.
                switch (fw.Nicklist.Dock)
                {
                    case DockStyle.Left:
                        curmode = Language.Left;
                        break;
                    case DockStyle.Right:
                        curmode = Language.Right;
                        break;
                }
            }

            // quiet is passed as false because the quiet case has already returned.
            Scripting.Scripting.ClientMessage(string.Format(Language.NicklistFor0Is1, fw.WindowName, curmode), window, false, false);
        }

        /// <summary>
        /// Toggle Scripts on / off
        /// </summary>
        /// <param name="param">parameter string array from raw line</param>
        /// <param name="window">window name this command was executed from, passed from commands</param>
        /// <param name="quiet">if set will not output to window</param>
        internal static void ScriptsCmd(string[] param, string window, bool quiet)
        {
            // Only "off" or "on" changes anything. Any other word, or no parameter, just reports
            // the current state.
            if (param.Length > 1)
            {
                if (Strings.Compare(param[1], "off", true))
                {
                    // The flag is set before Scripts.Load(true) runs, so the reload sees the new
                    // state; an open script editor is then asked to update its colors.
                    Scripting.Scripting.DisableScripts = true;
                    Scripting.Scripts.Load(true);
                    if (Options.Options.MainForm.EditScripts != null)
                    {
                        Options.Options.MainForm.EditScripts.ExternalToggleColor();
                    }
                }
                else if (Strings.Compare(param[1], "on", true))
                {
                    Scripting.Scripting.DisableScripts = false;
                    Scripting.Scripts.Load(true);
                    if (Options.Options.MainForm.EditScripts != null)
                    {
                        Options.Options.MainForm.EditScripts.ExternalToggleColor();
                    }
                }
            }

            // The state is reported in lower case whether or not it was changed.
            Scripting.Scripting.ClientMessage(string.Format(Language.ScriptsIs0, Scripting.Scripting.DisableScripts ? Language.Off.ToLower() : Language.On.ToLower()), window, false, quiet);
        }

        /// <summary>
        /// Opens one editor dialog for each known letter in a single dash token, in order. "-as"
        /// opens aliases and then scripts. Unknown letters are skipped, and a missing token or one
        /// without a dash does nothing. Each opener is called like an event handler, with the main
        /// form as sender and EventArgs.Empty.
        /// </summary>
        internal static void Edit(string[] param)
        {
            if (param.Length <= 1 || string.IsNullOrEmpty(param[1]) || param[1][0] != '-') return;

            for (int x = 0; x < param[1].Length; x++)
            {
                switch (param[1][x])
                {
                    case 'a':
                        Options.Options.MainForm.OpenAliases(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case 'i':
                        Options.Options.MainForm.OpenNicklistButtons(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case 'l':
                        Options.Options.MainForm.OpenSlaps(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case 'm':
                        Options.Options.MainForm.OpenMenus(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case 'n':
                        Options.Options.MainForm.OpenNowPlaying(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case 'p':
                        Options.Options.MainForm.OpenPlugins(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case 'q':
                        Options.Options.MainForm.OpenQuits(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case 's':
                        Options.Options.MainForm.OpenScripts(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case 'u':
                        Options.Options.MainForm.OpenUsers(Options.Options.MainForm, EventArgs.Empty);
                        break;
                    case 'v':
                        Options.Options.MainForm.OpenVariables(Options.Options.MainForm, EventArgs.Empty);
                        break;
                }
            }
        }
    }
}
