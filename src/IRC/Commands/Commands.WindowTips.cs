/*
 * Implements client commands that act on the main window and its helpers: window state and
 * fullscreen, lock, taskbar tip popups, flashing and beeping, clipboard, plugin files, the options
 * dialog, quick connect, the perform toggle, quick saving and renaming query windows. Each handler
 * receives the split command line, with param[0] the command itself, so arguments are read from
 * index 1. Most handlers accept one optional leading token starting with '-' whose letters act as
 * switches, and any letter with no matching case is ignored. The handlers share state through
 * Options.Options.MainForm, its TaskbarNotifiers list and the static BeepTimerTimer. Setting
 * changes are written back with Files.SaveConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Strings = ZensaLix.Utils.Strings;

namespace ZensaLix.IRC.Commands
{
    internal static partial class Commands
    {
        /// <summary>
        /// Applies at most one display action, picked in the order n, r, s, t, x, m, f. It then
        /// applies the on-top switches and finally the position. For example, "-nz 10 20" minimizes
        /// the window and then moves it to 10,20.
        /// </summary>
        internal static void ShowZensaLix(string[] param)
        {
            var i = 1;
            var minimize = false;
            var restore = false;
            var activate = false;
            var tray = false;
            var maximize = false;
            var alwaysOnTop = false;
            var notOnTop = false;
            var hide = false;
            var fullScreen = false;
            var lockWindow = false;
            var position = false;
            // Only param[1] can hold switches. The leading '-' is walked too but matches no case,
            // and i is advanced past the token so any later values start after it.
            if (i < param.Length && !string.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (var j = 0; j < param[i].Length; j++)
                {
                    switch (param[i][j])
                    {
                        case 'n':
                            minimize = true;
                            break;
                        case 'r':
                            restore = true;
                            break;
                        case 's':
                            activate = true;
                            break;
                        case 't':
                            tray = true;
                            break;
                        case 'x':
                            maximize = true;
                            break;
                        case 'o':
                            alwaysOnTop = true;
                            break;
                        case 'p':
                            notOnTop = true;
                            break;
                        case 'm':
                            hide = true;
                            break;
                        case 'f':
                            fullScreen = true;
                            break;
                        case 'l':
                            lockWindow = true;
                            break;
                        case 'z':
                            position = true;
                            break;
                    }
                }

                i++;
            }

            // Because this is an else-if chain, combined actions do not stack: "-rx" restores and
            // never maximizes.
            if (minimize)
            {
                // With 'l', the window is locked before minimizing. If Lock returns false, the
                // whole command ends here, so the on-top and position switches are skipped too.
                if (lockWindow && !Options.Options.MainForm.Locked)
                {
                    if (!Options.Options.MainForm.Lock())
                    {
                        return;
                    }
                }

                // The flag is held true only while WindowState changes and is cleared right after,
                // so it affects just this minimize.
                Options.TrayIconOptions.BlockMinimizeToTray = true;
                if (Options.Options.MainForm.WindowState != FormWindowState.Minimized)
                {
                    Options.Options.MainForm.WindowState = FormWindowState.Minimized;
                }

                Options.TrayIconOptions.BlockMinimizeToTray = false;
            }
            else if (restore)
            {
                // Fullscreen is left first so the window state change below acts on a normal
                // window.
                if (Options.Options.MainForm.FullScreen)
                {
                    Options.Options.MainForm.ToggleFullScreen(Options.Options.MainForm, EventArgs.Empty);
                }

                Options.Options.MainForm.RealMainFormToggleDisplay(true, false);
                FormWindowState lastState;
                // A minimized window goes back to the state it had before, unless that was also
                // Minimized. Any other window becomes Normal. For example, a window maximized and
                // then minimized returns to Maximized, while a maximized window that is not
                // minimized becomes Normal.
                if (Options.Options.MainForm.WindowState == FormWindowState.Minimized && Options.Options.MainForm.LastWindowState != FormWindowState.Minimized)
                {
                    lastState = Options.Options.MainForm.LastWindowState;
                }
                else
                {
                    lastState = FormWindowState.Normal;
                }

                if (Options.Options.MainForm.WindowState != lastState)
                {
                    Options.Options.MainForm.WindowState = lastState;
                }
            }
            else if (activate)
            {
                Options.Options.MainForm.RealMainFormToggleDisplay(true, false);
                if (!Options.Options.MainForm.IsActive)
                {
                    Options.Options.MainForm.Activate();
                }
            }
            else if (tray)
            {
                if (lockWindow && !Options.Options.MainForm.Locked)
                {
                    if (!Options.Options.MainForm.Lock())
                    {
                        return;
                    }
                }

                if (Options.Options.MainForm.WindowState != FormWindowState.Minimized)
                {
                    Options.Options.MainForm.WindowState = FormWindowState.Minimized;
                }

                // Any exception from showing the tray icon is swallowed, so Hide still runs.
                try
                {
                    Options.Options.MainForm.NotifyIcon.Visible = true;
                }
                catch
                {
                }

                Options.Options.MainForm.Hide();
            }
            else if (maximize)
            {
                Options.Options.MainForm.RealMainFormToggleDisplay(true, false);
                if (Options.Options.MainForm.WindowState != FormWindowState.Maximized)
                {
                    Options.Options.MainForm.WindowState = FormWindowState.Maximized;
                }
            }
            else if (hide)
            {
                if (lockWindow && !Options.Options.MainForm.Locked)
                {
                    if (!Options.Options.MainForm.Lock())
                    {
                        return;
                    }
                }

                Options.Options.MainForm.RealMainFormToggleDisplay(false, false);
            }
            else if (fullScreen && !Options.Options.MainForm.FullScreen)
            {
                // 'f' only turns fullscreen on and does nothing when it is already on. Leaving
                // fullscreen happens through 'r' or the Fullscreen command.
                Options.Options.MainForm.ToggleFullScreen(Options.Options.MainForm, EventArgs.Empty);
            }

            // 'o' and 'p' are not exclusive. With "-op", both run in order, so the window ends not
            // on top, and each one writes the setting to the config.
            if (alwaysOnTop)
            {
                Options.Options.MainForm.TopMost = true;
                General.AlwaysOnTop = true;
                Files.SaveConfig("General", "AlwaysOnTop", General.AlwaysOnTop.ToString());
            }

            if (notOnTop)
            {
                Options.Options.MainForm.TopMost = false;
                General.AlwaysOnTop = false;
                Files.SaveConfig("General", "AlwaysOnTop", General.AlwaysOnTop.ToString());
            }

            // 'z' reads up to four numbers after the switch token: x, y, width and height. A
            // missing x or y keeps the current coordinate. A non-numeric one becomes -1, which
            // cancels the move. For example, "-z 100 50 400 300" moves and resizes the window,
            // while "-z 100 50" only moves it.
            if (position)
            {
                var x = Options.Options.MainForm.Location.X;
                var y = Options.Options.MainForm.Location.Y;
                var width = -1;
                var height = -1;
                if (i < param.Length)
                {
                    x = Num.ToInt(param[i], -1);
                    i++;
                }

                if (i < param.Length)
                {
                    y = Num.ToInt(param[i], -1);
                    i++;
                }

                if (i < param.Length)
                {
                    width = Num.ToInt(param[i], -1);
                    i++;
                }

                if (i < param.Length)
                {
                    height = Num.ToInt(param[i], -1);
                    i++;
                }

                if (x != -1 && y != -1)
                {
                    Options.Options.MainForm.Location = new System.Drawing.Point(x, y);
                }

                // The size is applied only when both values exceed 10, so a missing size, which
                // stays -1, or a tiny size leaves the window as it is.
                if (width > 10 && height > 10)
                {
                    Options.Options.MainForm.Size = new System.Drawing.Size(width, height);
                }
            }
        }

        /// <summary>
        /// "on" and "off" are matched case-insensitively and only toggle when the state differs.
        /// Any other argument, or none, just reports the current state, which is always printed
        /// unless quiet suppresses it.
        /// </summary>
        internal static void Fullscreen(string[] param, bool quiet, string window)
        {
            if (param.Length > 1)
            {
                if (Strings.Compare(param[1], "off", true))
                {
                    if (Options.Options.MainForm.FullScreen)
                    {
                        Options.Options.MainForm.ToggleFullScreen(Options.Options.MainForm, EventArgs.Empty);
                    }
                }
                else if (Strings.Compare(param[1], "on", true))
                {
                    if (!Options.Options.MainForm.FullScreen)
                    {
                        Options.Options.MainForm.ToggleFullScreen(Options.Options.MainForm, EventArgs.Empty);
                    }
                }
            }

            Scripting.Scripting.ClientMessage($"Fullscreen is {(Options.Options.MainForm.FullScreen ? Language.On.ToLower() : Language.Off.ToLower())}", window, false, quiet);
        }

        /// <summary>
        /// An 'a' anywhere in the switch token turns off retaining the original values. All server
        /// items are saved either way.
        /// </summary>
        internal static void QuickSave(string[] param, string window, bool quiet)
        {
            var retainOrigValues = true;
            if (1 < param.Length && !string.IsNullOrEmpty(param[1]) && param[1][0] == '-')
            {
                for (var i = 0; i < param[1].Length; i++)
                {
                    if (param[1][i] == 'a')
                    {
                        retainOrigValues = false;
                    }
                }
            }

            Servers.SaveQuickServer(window, retainOrigValues, quiet, UpdateServerItem.All);
        }

        /// <summary>
        /// With no server, it returns without any message. "on" or "off" updates the flag and saves
        /// only the Perform item quietly. The resulting state is reported in every case.
        /// </summary>
        internal static void Perform(string[] param, Server server, string window, bool quiet)
        {
            if (server == null)
            {
                return;
            }

            if (param.Length > 1 && Strings.Compare(param[1], "on", true))
            {
                server.UseAutoCommands = true;
                Servers.SaveQuickServer(window, false, true, UpdateServerItem.Perform);
            }
            else if (param.Length > 1 && Strings.Compare(param[1], "off", true))
            {
                server.UseAutoCommands = false;
                Servers.SaveQuickServer(window, false, true, UpdateServerItem.Perform);
            }

            Scripting.Scripting.ClientMessage($"Perform is {(server.UseAutoCommands ? Language.On.ToLower() : Language.Off.ToLower())}", window, false, quiet);
        }

        /// <summary>
        /// The quick connect form is created and shown only once and kept on MainForm. Later calls
        /// reuse it, bring it back from minimized and focus it.
        /// </summary>
        internal static void OpenQuickConnect()
        {
            if (Options.Options.MainForm.QuickConnect == null)
            {
                Options.Options.MainForm.QuickConnect = new QuickConnect();
                Options.Options.MainForm.QuickConnect.Show();
            }

            if (Options.Options.MainForm.QuickConnect.WindowState == FormWindowState.Minimized)
            {
                Options.Options.MainForm.QuickConnect.WindowState = FormWindowState.Normal;
            }

            Options.Options.MainForm.QuickConnect.Focus();
        }

        /// <summary>
        /// The password is the first token after the optional switches. Without 'r' it sets a new
        /// lock, overwriting any stored hash. With 'r' it removes the lock if the password matches.
        /// </summary>
        internal static void Lock(string[] param, string window, bool quiet, Script script, int line)
        {
            var remove = false;
            var i = 1;
            if (i < param.Length && !string.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (var j = 0; j < param[i].Length; j++)
                {
                    if (param[i][j] == 'r')
                    {
                        remove = true;
                    }
                }

                i++;
            }

            // An empty or missing password token stops the command before any hash is computed.
            if (i >= param.Length || string.IsNullOrEmpty(param[i]))
            {
                Scripting.Scripting.ShowScriptError(script, $"/lock: {Language.InsufficientParameters}", line);
                return;
            }

            if (remove)
            {
                // The hash is computed with the same Md5 call used when setting the lock, so the
                // same password text produces the same stored value.
                if (Other.Md5(new List<string> { param[i] }, null, 0) !=
                    Options.Options.MainForm.PasswordHash)
                {
                    Scripting.Scripting.ShowScriptError(script, "/lock: invalid password", line);
                    return;
                }

                Options.Options.MainForm.PasswordHash = string.Empty;
                Options.Options.MainForm.Locked = false;
                // The confirmation is shown through ShowScriptError and is skipped when quiet.
                if (!quiet)
                {
                    Scripting.Scripting.ShowScriptError(script, "/lock: lock removed", line);
                }

                return;
            }

            Options.Options.MainForm.PasswordHash = Other.Md5(new List<string> { param[i] }, null, 0);
            Options.Options.MainForm.Locked = true;
            // Locking also hides the main window, using the same call as the hide action in
            // ShowZensaLix.
            Options.Options.MainForm.RealMainFormToggleDisplay(false, false);
        }

        /// <summary>
        /// With 'l', it reshows the last notifier. Otherwise it selects a Custom tip by 1-based
        /// index or by name, closes it with 'c', or appends the remaining text with 't'. When
        /// neither 'c' nor 't' is given, a found tip is left unchanged.
        /// </summary>
        internal static void Tip(string[] param, Script script, int line)
        {
            var i = 1;
            var clear = false;
            var text = false;
            var list = false;
            if (i < param.Length && !string.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (var j = 0; j < param[i].Length; j++)
                {
                    switch (param[i][j])
                    {
                        case 'c':
                            clear = true;
                            break;
                        case 't':
                            text = true;
                            break;
                        case 'l':
                            list = true;
                            break;
                    }
                }

                i++;
            }

            if (list)
            {
                if (Options.Options.MainForm.LastTaskbarNotifier != null)
                {
                    // The working area is shortened by each open notifier's ActualHeight plus 4
                    // pixels so the copy stacks above them. For example, two open notifiers of
                    // height 80 move the bottom edge up by 168, and the copy is placed 5 pixels
                    // above that.
                    var location = TipsOptions.GetWorkingArea();
                    foreach (var k in Options.Options.MainForm.TaskbarNotifiers)
                    {
                        location.Height -= k.ActualHeight + 4;
                    }

                    var x = new TaskbarNotifier();
                    // The new notifier is added to the list after the height loop, so it does not
                    // offset itself, but it will offset any notifier shown later.
                    Options.Options.MainForm.TaskbarNotifiers.Add(x);
                    x.Show(Options.Options.MainForm.LastTaskbarNotifier.TitleText,
                        Options.Options.MainForm.LastTaskbarNotifier.Text,
                        Options.Options.MainForm.LastTaskbarNotifier.Time,
                        Options.Options.MainForm.LastTaskbarNotifier.Icon,
                        Options.Options.MainForm.LastTaskbarNotifier.WindowId,
                        Options.Options.MainForm.LastTaskbarNotifier.Server,
                        Options.Options.MainForm.LastTaskbarNotifier.TipsItem, location.Bottom - 5,
                        location);
                }

                // 'l' ends the command whatever other switches or arguments are given. It does
                // nothing when there is no last notifier.
                return;
            }

            if (i >= param.Length)
            {
                Scripting.Scripting.ShowScriptError(script, $"/tip: {Language.InsufficientParameters}", line);
                return;
            }

            TaskbarNotifier notifyWindow = null;
            // A numeric selector counts only Custom tips, in list order, and values below 1 are
            // treated as 1. For example, with [Custom A, another tip, Custom B], "2" selects B. An
            // index beyond the Custom count finds nothing.
            if (Num.IsIntNumeric(param[i]))
            {
                var index = Num.ToInt(param[i], 0);
                if (index < 1)
                {
                    index = 1;
                }

                var count = 0;
                foreach (var tn in Options.Options.MainForm.TaskbarNotifiers)
                {
                    if (tn.TipItem == TipsItem.Custom)
                    {
                        count++;
                        if (index == count)
                        {
                            notifyWindow = tn;
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (var tn in Options.Options.MainForm.TaskbarNotifiers)
                {
                    // A name matches case-insensitively, and the first matching Custom tip is
                    // used.
                    if (tn.TipItem == TipsItem.Custom && Strings.Compare(tn.Name, param[i], true))
                    {
                        notifyWindow = tn;
                        break;
                    }
                }
            }

            if (notifyWindow == null)
            {
                Scripting.Scripting.ShowScriptError(script, $"/tip: {Language.InvalidParameters}", line);
                return;
            }

            // This skips the selector so any tip text starts after it.
            i++;
            // 'c' takes priority over 't': the tip is closed and no text is added.
            if (clear)
            {
                notifyWindow.Close();
                return;
            }

            if (text)
            {
                // The remaining tokens are joined with single spaces. If none remain, an empty
                // string is passed.
                notifyWindow.AddText(string.Join(" ", param, i, param.Length - i), true);
            }
        }

        /// <summary>
        /// "off" saves the setting and closes every open notifier. "on" only saves the setting. The
        /// resulting state is reported unless quiet.
        /// </summary>
        internal static void Tips(string[] param, bool quiet, string window)
        {
            if (param.Length > 1)
            {
                if (Strings.Compare(param[1], "off", true))
                {
                    TipsOptions.UseTips = false;
                    Files.SaveConfig("Tips", "UseTips", TipsOptions.UseTips.ToString());
                    // Closing runs over a snapshot, so any change Close makes to TaskbarNotifiers
                    // cannot disturb the enumeration.
                    var windows = new List<TaskbarNotifier>();
                    foreach (var tn in Options.Options.MainForm.TaskbarNotifiers)
                    {
                        windows.Add(tn);
                    }

                    for (var i = 0; i < windows.Count; i++)
                    {
                        windows[i].Close();
                    }
                }
                else if (Strings.Compare(param[1], "on", true))
                {
                    TipsOptions.UseTips = true;
                    Files.SaveConfig("Tips", "UseTips", TipsOptions.UseTips.ToString());
                }
            }

            Scripting.Scripting.ClientMessage(string.Format(Language.TipsAre0, TipsOptions.UseTips ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
        }

        /// <summary>
        /// The options dialog is opened before any parsing, so it appears even when the arguments
        /// select nothing. The command line is re-split with SplitQuotes so that a quoted tab name
        /// stays one token.
        /// </summary>
        internal static void OpenOptions(string[] param)
        {
            Options.Options.MainForm.OpenOptions(null, EventArgs.Empty);
            var sParam = Strings.SplitQuotes(string.Join(" ", param), false);
            var i = 1;
            var tab = false;
            var ignore = false;
            var highlight = false;
            var icon = false;
            var nicks = false;
            if (i < sParam.Count && !string.IsNullOrEmpty(sParam[i]) && sParam[i][0] == '-')
            {
                for (var j = 0; j < sParam[i].Length; j++)
                {
                    switch (sParam[i][j])
                    {
                        case 't':
                            tab = true;
                            break;
                        case 'i':
                            ignore = true;
                            break;
                        case 'h':
                            highlight = true;
                            break;
                        case 'c':
                            icon = true;
                            break;
                        case 'n':
                            nicks = true;
                            break;
                    }
                }

                i++;
            }

            var tempTab = string.Empty;
            // -t takes the next token, if any, as the tab name, with its quotes stripped.
            if (tab && i < sParam.Count)
            {
                tempTab = Strings.NoQt(sParam[i]);
                i++;
            }

            // These are the tokens after the switches and tab name, joined and trimmed of spaces.
            // For example, "-t Fonts size" gives tempTab "Fonts" and remaining "size".
            var remaining = string.Join(" ", sParam.ToArray(), i, sParam.Count - i).Trim(' ');
            // 'i', 'h', 'c' and 'n' each hand the remaining text to one editor. Only the first of
            // them, in that order, takes effect, and 't' is ignored in those cases.
            if (ignore)
            {
                Options.Options.MainForm.OptionsForm.OpenIgnore(remaining);
                return;
            }

            if (highlight)
            {
                Options.Options.MainForm.OptionsForm.OpenHighlight(remaining);
                return;
            }

            if (icon)
            {
                Options.Options.MainForm.OptionsForm.OpenIcons(remaining);
                return;
            }

            if (nicks)
            {
                Options.Options.MainForm.OptionsForm.OpenNickColors(remaining);
                return;
            }

            if (!string.IsNullOrEmpty(remaining))
            {
                // MatchSection is set before Text is assigned, so it is already in place if
                // changing the text starts a search.
                if (tab && !string.IsNullOrEmpty(tempTab))
                {
                    Options.Options.MainForm.OptionsForm.MatchSection = tempTab;
                }
                Options.Options.MainForm.OptionsForm.TextBox.Text = remaining;
            }
            else if (tab && !string.IsNullOrEmpty(tempTab))
            {
                Options.Options.MainForm.OptionsForm.SetSelectedTab(tempTab);
            }
        }

        internal static void Queryrn(string[] param, Server server, Script script, int line)
        {
            if (param.Length < 3)
            {
                Scripting.Scripting.ShowScriptError(script, $"/queryrn: {Language.InsufficientParameters}", line);
                return;
            }

            var originalWindow = "\u0002" + param[1] + $"¦{(server != null ? server.Name : string.Empty)}";
            var newWindow = "\u0002" + param[2] + $"¦{(server != null ? server.Name : string.Empty)}";
            // The old window must exist and the new key must not, so renaming onto an existing
            // window fails with the same error as a missing source window.
            if (!WindowControl.CheckWindow(originalWindow) || WindowControl.CheckWindow(newWindow))
            {
                Scripting.Scripting.ShowScriptError(script, $"/queryrn: {Language.InvalidWindow}", line);
                return;
            }

            // The tab caption and window title are refreshed separately after the rename.
            WindowControl.Rename(originalWindow, newWindow);
            WindowControl.SetWindowTabText(newWindow, param[2]);
            WindowControl.RefreshPrivWindowTitle(WindowControl.GetFormWindow(newWindow));
        }

        /// <summary>
        /// Switches may carry numbers right after the letter: 'b' gives the beep count and 'r' the
        /// duration. For example, "-b3r500" sets count 3 and duration 500. The digits are walked by
        /// the outer loop too but match no case.
        /// </summary>
        internal static void Flash(string[] param, string window, Server server)
        {
            var duration = 0;
            var count = 0;
            var beep = false;
            var clear = false;
            var j = 1;
            if (j < param.Length && !string.IsNullOrEmpty(param[j]) && param[j][0] == '-')
            {
                for (var i = 0; i < param[j].Length; i++)
                {
                    var c = param[j][i];
                    switch (c)
                    {
                        case 'b':
                            beep = true;
                            var t = i + 1;
                            for (; t < param[j].Length; t++)
                            {
                                if (!char.IsDigit(param[j][t]))
                                {
                                    break;
                                }
                            }

                            // The digit run starts just after 'b' and stops at the first
                            // non-digit, so "b3r" yields "3". The beep runs only when the parsed
                            // count is above zero.
                            count = Num.ToInt(param[j].Substring(i + 1, t - (i + 1)), -1);
                            break;
                        case 'r':
                            var l = i + 1;
                            for (; l < param[j].Length; l++)
                            {
                                if (!char.IsDigit(param[j][l]))
                                {
                                    break;
                                }
                            }

                            duration = Num.ToInt(param[j].Substring(i + 1, l - (i + 1)), -1);
                            break;
                        case 'c':
                            clear = true;
                            break;
                    }
                }

                j++;
            }

            // 'c' stops flashing on every window and returns before any other switch or argument
            // is used.
            if (clear)
            {
                foreach (var t in WindowControl.Windows)
                {
                    if (t.IsFlashing)
                    {
                        t.IsFlashing = false;
                    }
                }

                return;
            }

            // Nothing flashes while the main form is active.
            if (Options.Options.MainForm.IsActive)
            {
                return;
            }

            FormWindow windowToFlash = null;
            if (j < param.Length)
            {
                if (!param[j].StartsWith("@", StringComparison.Ordinal))
                {
                    if (server != null)
                    {
                        if (Tools.IsChan(server.ChannelPrefix, param[j]) &&
                            WindowControl.ContainsWindow($"{param[j]}¦{server.Name}"))
                        {
                            windowToFlash = WindowControl.GetFormWindow($"{param[j]}¦{server.Name}");
                        }
                        else if (WindowControl.ContainsWindow($"\u0002{param[j]}¦{server.Name}"))
                        {
                            windowToFlash = WindowControl.GetFormWindow($"\u0002{param[j]}¦{server.Name}");
                        }
                        else if (WindowControl.ContainsWindow($"{param[j]}¦{server.Name}"))
                        {
                            windowToFlash = WindowControl.GetFormWindow($"{param[j]}¦{server.Name}");
                        }
                    }
                }
                else if (WindowControl.ContainsWindow(param[j]))
                {
                    windowToFlash = WindowControl.GetFormWindow(param[j]);
                }

                j++;
            }
            else
            {
                windowToFlash = WindowControl.GetFormWindow(window);
            }

            if (windowToFlash != null)
            {
                windowToFlash.IsFlashing = true;
            }

            // The duration is passed on whether or not a target window was found.
            Highlights.FlashWindow((FormWindow)null, duration);

            if (!beep || !(count > 0))
            {
                return;
            }

            // The beeps use the BeepTimerTimer shared with Beep, so a later /beep stops and
            // replaces this sequence.
            BeepTimerTimer.Max = count;
            BeepTimerTimer.Interval = SoundOptions.BeepDelay;
            BeepTimerTimer.Start();
        }

        /// <summary>
        /// 'a' appends to the existing clipboard text instead of replacing it, and 'n' adds
        /// Environment.NewLine at the end. For example, "-an hi there" appends "hi there" followed
        /// by a line break.
        /// </summary>
        internal static void Clipboard(string[] param)
        {
            var i = 1;
            var append = false;
            var newLine = false;
            if (i < param.Length && !string.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (var j = 0; j < param[i].Length; j++)
                {
                    switch (param[i][j])
                    {
                        case 'a':
                            append = true;
                            break;
                        case 'n':
                            newLine = true;
                            break;
                    }
                }

                i++;
            }

            ClipBoard.Copy(string.Join(" ", param, i, param.Length - i) + (newLine ? Environment.NewLine : string.Empty), append);
        }

        internal static void Beep(string[] param)
        {
            // When sounds are off or muted, it returns before touching the timer, so any running
            // beep sequence continues.
            if (!SoundOptions.UseSounds || SoundOptions.MuteSound)
            {
                return;
            }

            // A missing or non-numeric count or delay falls back to the configured Beeps and
            // BeepDelay.
            var count = param.Length > 1
                ? Num.ToInt(param[1], SoundOptions.Beeps)
                : SoundOptions.Beeps;
            var delay = param.Length > 2
                ? Num.ToInt(param[2], SoundOptions.BeepDelay)
                : SoundOptions.BeepDelay;
            // The timer is stopped before the count check, so "/beep 0" silences a running
            // sequence without starting a new one.
            BeepTimerTimer.Stop();
            if (count < 1)
            {
                return;
            }

            // The delay is capped at 1000. Values below 1 fall back to BeepDelay. For example,
            // "/beep 3 5000" beeps three times 1000 apart.
            if (delay > 1000)
            {
                delay = 1000;
            }

            if (delay < 1)
            {
                delay = SoundOptions.BeepDelay;
            }

            BeepTimerTimer.Max = count;
            BeepTimerTimer.Interval = delay;
            BeepTimerTimer.Start();
        }

        /// <summary>
        /// With no arguments, it opens the plugin manager. Otherwise the remaining text, with
        /// quotes stripped, names a plugin file located through Files.FindPath under the Plugins
        /// folder in ConfDir, and the file must exist. 'u' and 'l' can both run, unload first.
        /// </summary>
        internal static void Plugins(string[] param, Script script, int line, string window, bool quiet)
        {
            if (param.Length == 1)
            {
                Options.Options.MainForm.OpenPlugins(Options.Options.MainForm, EventArgs.Empty);
                return;
            }

            var install = false;
            var remove = false;
            var load = false;
            var unload = false;
            var overwrite = false;
            var i = 1;
            if (i < param.Length && !string.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (var j = 0; j < param[i].Length; j++)
                {
                    switch (param[i][j])
                    {
                        case 'i':
                            install = true;
                            break;
                        case 'x':
                            remove = true;
                            break;
                        case 'l':
                            load = true;
                            break;
                        case 'u':
                            unload = true;
                            break;
                        case 'o':
                            overwrite = true;
                            break;
                    }
                }

                i++;
            }

            if (i >= param.Length)
            {
                Scripting.Scripting.ShowScriptError(script, $"/plugins: {Language.InsufficientParameters}", line);
                return;
            }

            var pluginPath = Path.Combine(Program.ConfDir, "Plugins");
            var location = Files.FindPath(pluginPath, Strings.NoQt(string.Join(" ", param, i, param.Length - i)));
            // The install target is a file path in the Plugins folder with the same file name. For
            // example, a located file x\a.dll targets <ConfDir>\Plugins\a.dll.
            var zensalixFolder = Path.Combine(pluginPath, Path.GetFileName(location));
            if (!File.Exists(location))
            {
                Scripting.Scripting.ShowScriptError(script, $"/plugins: {string.Format(Language.NoSuchFile0, location)}", line);
                return;
            }

            if (unload)
            {
                PluginControl.UnLoadPluginFile(location);
            }

            if (load)
            {
                PluginControl.LoadPluginFile(location);
            }

            // Installing over an existing target requires 'o'. The same flag is passed to
            // File.Copy, so the copy fails rather than overwriting without it.
            if (install)
            {
                if (File.Exists(zensalixFolder))
                {
                    if (!overwrite)
                    {
                        Scripting.Scripting.ShowScriptError(script, $"/plugins: {string.Format(Language.File0AlreadyExists, location)}", line);
                        return;
                    }

                    try
                    {
                        File.Decrypt(zensalixFolder);
                    }
                    catch
                    {
                    }
                }

                // The Plugins folder is created if missing. Any failure to create it or to copy is
                // reported as a copy error, and install returns without reloading plugins.
                try
                {
                    if (!Directory.Exists(pluginPath))
                    {
                        Directory.CreateDirectory(pluginPath);
                    }

                    File.Copy(location, zensalixFolder, overwrite);
                }
                catch (Exception)
                {
                    Scripting.Scripting.ShowScriptError(script, $"/plugins: {string.Format(Language.UnableToCopy0To1, location, zensalixFolder)}", line);
                }

                return;
            }

            // 'x' sends the located file to the recycle bin, and a failure is reported without
            // stopping the reload below.
            if (remove)
            {
                try
                {
                    FileOperation.MoveToRecycleBin(location);
                }
                catch (Exception)
                {
                    Scripting.Scripting.ShowScriptError(script, $"/plugins: {string.Format(Language.UnableToRemove0, location)}", line);
                }
            }

            // This is reached after 'l', 'u', 'x' or no action switch, and reloads plugins only
            // when the manager exists.
            if (Options.Options.MainForm.PluginManager != null)
            {
                Options.Options.MainForm.PluginManager.LoadPlugins();
            }
        }
    }
}
