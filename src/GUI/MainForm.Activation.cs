/*
 * Handles the main window's activation and deactivation, its right-click menus, where its bars are
 * docked, a timer that polls the media player and a periodic housekeeping tick. The shared field
 * isActive is set by RealActivate and cleared by MainFormDeactivate.
 * Options.Options.LastFormWindow is recorded on deactivation and passed to plugins on the next
 * activation as the window that lost focus. The now-playing timer calls CheckNowPlaying on a pool
 * thread, which hands its work to the UI thread through Invoke. Most menu actions run script
 * aliases against the selected window instead of changing state directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Away;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Commands;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.MediaPlayers;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using Toolbar = ZensaLix.GUI.Controls.Toolbar;
using Sysinfo = ZensaLix.Utils.Sysinfo;

namespace ZensaLix.GUI
{
    internal sealed partial class MainForm : DarkModeForm
    {
        #region Ease Of Use Private methods

        /// <summary>
        /// Rebuilds the MDI client's context menu each time it opens, so checked and enabled states
        /// always reflect the current settings. When mdiClient is null, the opening is cancelled.
        /// </summary>
        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            if (mdiClient == null)
            {
                e.Cancel = true;
                return;
            }

            // Items are recreated on every opening, so the old ones must go first or entries would
            // pile up with each right-click.
            mdiClient.ContextMenuStrip.Items.Clear();

            var retItems = new List<ToolStripItem>();
            // Background submenu: Select, None, a separator, then one entry for each of the five
            // ImageLayout values.
            var tempItem = new CustomMenuItem
            {
                Text = Language.Background
            };
            var backgroundSelect = new CustomMenuItem
            {
                Text = Language.Select
            };
            backgroundSelect.Click += BackgroundSelectOnClick;
            tempItem.DropDownItems.Add(backgroundSelect);
            var clearBackground = new CustomMenuItem
            {
                Text = Language.None
            };
            // None clears the background through the /background alias with the -mx switch.
            clearBackground.Click += (a, b) => IRC.Scripting.Scripting.ExecuteAlias("/background -mx", WindowControl.SelectedWindow, null, 0, false, false, false);
            tempItem.DropDownItems.Add(clearBackground);
            tempItem.DropDownItems.Add(new ToolStripSeparator());
            var imageAlignment = new CustomMenuItem
            {
                Text = Language.Center
            };
            imageAlignment.Click += (a, b) => IRC.Scripting.Scripting.ExecuteAlias("/background -mc", WindowControl.SelectedWindow, null, 0, false, false, false);
            // Each layout entry is checked when it equals Backgrounds.MainBackgroundLayout. The
            // five entries cover all five ImageLayout values, so exactly one of them is checked.
            imageAlignment.Checked = Backgrounds.MainBackgroundLayout == ImageLayout.Center;
            tempItem.DropDownItems.Add(imageAlignment);
            // The variable is reused, but each assignment creates a new item with its own handler
            // and check state.
            imageAlignment = new CustomMenuItem
            {
                Text = Language.Stretch
            };
            imageAlignment.Click += (a, b) => IRC.Scripting.Scripting.ExecuteAlias("/background -mr", WindowControl.SelectedWindow, null, 0, false, false, false);
            imageAlignment.Checked = Backgrounds.MainBackgroundLayout == ImageLayout.Stretch;
            tempItem.DropDownItems.Add(imageAlignment);
            imageAlignment = new CustomMenuItem
            {
                Text = Language.Tile
            };
            imageAlignment.Click += (a, b) => IRC.Scripting.Scripting.ExecuteAlias("/background -mt", WindowControl.SelectedWindow, null, 0, false, false, false);
            imageAlignment.Checked = Backgrounds.MainBackgroundLayout == ImageLayout.Tile;
            tempItem.DropDownItems.Add(imageAlignment);
            imageAlignment = new CustomMenuItem
            {
                Text = Language.Zoom
            };
            imageAlignment.Click += (a, b) => IRC.Scripting.Scripting.ExecuteAlias("/background -mf", WindowControl.SelectedWindow, null, 0, false, false, false);
            imageAlignment.Checked = Backgrounds.MainBackgroundLayout == ImageLayout.Zoom;
            tempItem.DropDownItems.Add(imageAlignment);
            imageAlignment = new CustomMenuItem
            {
                Text = Language.None
            };
            imageAlignment.Click += (a, b) => IRC.Scripting.Scripting.ExecuteAlias("/background -mn", WindowControl.SelectedWindow, null, 0, false, false, false);
            imageAlignment.Checked = Backgrounds.MainBackgroundLayout == ImageLayout.None;
            tempItem.DropDownItems.Add(imageAlignment);
            retItems.Add(tempItem);

            tempItem = new CustomMenuItem
            {
                Text = Language.MarkAsRead
            };
            tempItem.Click += (a, b) => IRC.Scripting.Scripting.ExecuteAlias("/amark", WindowControl.SelectedWindow, null, 0, false, false, false);
            // Mark as read is only enabled when WindowControl.UnreadServers reports unread
            // content, and the server variant only when UnreadServer does.
            tempItem.Enabled = WindowControl.UnreadServers();
            retItems.Add(tempItem);
            tempItem = new CustomMenuItem
            {
                Text = Language.MarkServerAsRead
            };
            tempItem.Click += (a, b) => IRC.Scripting.Scripting.ExecuteAlias("/amark -s", WindowControl.SelectedWindow, null, 0, false, false, false);
            tempItem.Enabled = WindowControl.UnreadServer();
            retItems.Add(tempItem);
            
            retItems.Add(new ToolStripSeparator());

            tempItem = new CustomMenuItem
            {
                Text = Language.LockBars
            };
            // Lock bars toggles through ToggleBars, and its check mark mirrors
            // General.LockToolbars.
            tempItem.Click += ToggleBars;
            tempItem.Checked = General.LockToolbars;
            retItems.Add(tempItem);

            tempItem = new CustomMenuItem
            {
                Text = Language.Options
            };
            tempItem.Click += (a, b) => IRC.Scripting.Scripting.ExecuteAlias("/options", WindowControl.SelectedWindow, null, 0, false, false, false);
            retItems.Add(tempItem);

            mdiClient.ContextMenuStrip.Items.AddRange(retItems.ToArray());
        }

        /// <summary>
        /// Hides the menubar when the setting says not to show it (MetaShowMenubar false) but it is
        /// visible. Clears isActive and stores the active MDI child, which may be null when it is
        /// not a FormWindow.
        /// </summary>
        private void MainFormDeactivate(object sender, EventArgs e)
        {
            if (!Menubar.MetaShowMenubar && this.Menubar.Visible)
            {
                this.Menubar.Visible = false;
            }

            this.isActive = false;

            Options.Options.LastFormWindow = ActiveMdiChild as FormWindow;
        }

        private void MainFormActivate(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Picks the window to treat as selected, syncs and resets it, then clears every attention
        /// signal: highlight sound, icon animation, tray icon state, tips and taskbar flashing.
        /// </summary>
        private void ResetSelectedWindow()
        {
            // Find new window to try to find selectedwindow based on activemidichild then MdiChildren
            FormWindow fw = null;
            // The active MDI child wins, otherwise the first MDI child is used. If neither
            // resolves to a FormWindow, the window steps are skipped but the attention signals are
            // still cleared.
            if (ActiveMdiChild != null)
            {
                fw = WindowControl.GetFormWindow(ActiveMdiChild.Name);
            }
            else if (MdiChildren.Length > 0)
            {
                fw = WindowControl.GetFormWindow(MdiChildren[0].Name);
            }

            if (fw != null)
            {
                DockManager.SyncNicklist(fw, false);

                WindowControl.ResetWindow(fw);
                WindowControl.SetSelectedGlobally(fw.Name);

                // Focus is only requested when the edit box exists and does not already have it.
                if (fw.Editbox != null && !fw.Editbox.Focused)
                {
                    fw.Editbox.Focus();
                }
            }

            Highlights.StopHighlightSound();
            this.animateIcon = false;

            // Skipped while closing. The tray icon is rebuilt at the system small-icon size, and
            // each step swallows its own failure so the remaining cleanup still runs.
            if (this.notifyIcon != null && !IsClosing)
            {
                this.notifyIcon.Tag = string.Empty;
                try
                {
                    this.notifyIcon.Icon = new Icon(Icons.MainIcon, SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height);
                }
                catch
                {
                    // ignored
                }
                try
                {
                    this.notifyIcon.Visible = Options.TrayIconOptions.UseTrayIcon;
                }
                catch
                {
                    // ignored
                }
            }

            Commands.CloseAllTips();

            // Flashing is stopped only when it is active and the form is not closing, since the
            // window handle is used.
            if (!IsClosing && IsTaskBarFlashing)
            {
                Highlights.StopFlashWindow(this.Handle);
            }
        }

        /// <summary>
        /// Marks the form active, finds the current window the same way ResetSelectedWindow does
        /// and tells plugins the focus moved from LastFormWindow to it. It then fires matching
        /// ACTIVE script events and finally handles a pending activateForm request.
        /// </summary>
        private void RealActivate()
        {
            this.isActive = true;

            FormWindow fw = null;
            if (ActiveMdiChild != null)
            {
                fw = WindowControl.GetFormWindow(ActiveMdiChild.Name);
            }
            else if (MdiChildren.Length > 0)
            {
                fw = WindowControl.GetFormWindow(MdiChildren[0].Name);
            }

            if (fw != null)
            {
                PluginControl.PluginHostv2.SendWindowFocusChanged(fw.WindowWrapperv2,
                    Options.Options.LastFormWindow != null ? Options.Options.LastFormWindow.WindowWrapperv2 : null);
            }

            if (IRC.Scripting.Scripting.Events && fw != null)
            {
                // Builds a mask from the current nick for the access-level check. For example,
                // nick Bob gives "Bob!*@*". QuickConnect.Nick is used when the window has no
                // server.
                var mynick = (fw.Server != null ? fw.Server.Nick : QuickConnect.Nick) + "!*@*";
                var lastScript = string.Empty;
                var myChannel = IRC.Scripting.Scripting.FindChannel(fw);
                // user stays null unless the server's user table contains the client's own nick.
                var user = fw.Server != null && fw.Server.Users.ContainsKey(fw.Server.Nick) ? fw.Server.Users[fw.Server.Nick] : null;

                // lastScript holds the FullPath of the last event that fired. Later entries with
                // that same path are skipped until an entry from another file fires. TriggerParams
                // is checked for null before it is indexed: [0] is the access level, [1] the event
                // name and [2] the window match text.
                for (var i = 0; i < IRC.Scripting.Scripting.OnEvents.Count; i++)
                {
                    var script = IRC.Scripting.Scripting.OnEvents[i];
                    string ulevel;
                    if (!Strings.Compare(lastScript, script.FullPath)
                        && script.TriggerParams != null
                        && Strings.Compare(script.TriggerParams[1], "ACTIVE")
                        && Grouping.CheckGroup(script)
                        && UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], mynick, out ulevel))
                    {
                        // The third trigger parameter is evaluated in the context of the channel,
                        // user and server. IsWindowTok then tests the result against the window's
                        // type and name and returns the key that matched.
                        var eventMatch = IRC.Scripting.Scripting.EvalParameter(script.TriggerParams[2],
                            script.FullPath, myChannel, user, fw.Server, Name, string.Empty, string.Empty,
                            string.Empty);
                        string matchKey;
                        if (Tokens.IsWindowTok(fw.WindowType, fw.WindowName, eventMatch, out matchKey))
                        {
                            lastScript = script.FullPath;
                            // Variables handed to the event: an empty $halted, the caller's level,
                            // the event's level with leading plus signs removed (for example "+5"
                            // becomes "5"), and the match key.
                            var dccArgs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                            {
                                { "$halted", string.Empty },
                                { "$ulevel", ulevel },
                                { "$clevel", script.TriggerParams[0].TrimStart('+') },
                                { "$matchkey", matchKey }
                            };

                            // EventId is pre-incremented, so a value of 41 becomes 42 and 42 is
                            // passed. The comparison keeps it from being incremented past
                            // long.MaxValue - 1; at that value 0 is passed instead.
                            IRC.Scripting.Scripting.OnEvent(new IRC.Scripting.Script(script), "ACTIVE",
                                IRC.Scripting.Scripting.EventId != long.MaxValue - 1 ? ++IRC.Scripting.Scripting.EventId : 0,
                                string.Empty, null, null, fw.Server, fw.Name,
                                new string[] { }, new string[] { }, new string[] { }, new string[] { },
                                new string[] { }, new string[] { }, dccArgs,
                                new Dictionary<string, IRC.Scripting.UserVariable>(StringComparer.OrdinalIgnoreCase),
                                new Dictionary<string, IRC.Scripting.UserVariable>(StringComparer.OrdinalIgnoreCase),
                                new List<string>(), new List<IRC.Scripting.Scripting.Calias>(), new List<ModesStruct>(),
                                null, null, true, false, string.Empty, false, string.Empty);
                        }
                    }
                }
            }

            // A pending request to activate another form is carried out once and then cleared.
            // Without a pending request, the stored form is dropped.
            if (this.activateapp)
            {
                this.activateForm?.Activate();
                this.activateapp = false;
            }
            else if (!this.activateapp)
            {
                this.activateForm = null;
            }
        }

        /// <summary>
        /// Runs when a control moves between tool strip panels. It maps the panel's name to a dock
        /// side and saves that side for whichever bar moved, using separate config keys for
        /// fullscreen and windowed mode.
        /// </summary>
        private void DockBarChanged(object sender, ControlEventArgs e)
        {
            if (!(sender is CustomToolStripPanel panel))
            {
                return;
            }

            var dockSize = DockStyle.Top;
            // The name is lowercased so "Left" and "left" match alike. Unrecognised names leave
            // the default of Top.
            switch (panel.Name.ToLowerInvariant())
            {
                case "top":
                    dockSize = DockStyle.Top;
                    break;
                case "left":
                    dockSize = DockStyle.Left;
                    break;
                case "bottom":
                    dockSize = DockStyle.Bottom;
                    break;
                case "right":
                    dockSize = DockStyle.Right;
                    break;
            }

            // Bars are identified by reference. Any other control saves nothing, but the padding
            // and redraw below still run.
            if (ReferenceEquals(e.Control, switchbar))
            {
                if (fullScreen)
                {
                    Switchbar.FullscreenSwitchbarDockside = dockSize;
                    Files.SaveConfig("Misc", "FullscreenSwitchbar", Switchbar.FullscreenSwitchbarDockside.ToString());
                }
                else
                {
                    Switchbar.SwitchbarDockside = dockSize;
                    Files.SaveConfig("Misc", "DockBar", Switchbar.SwitchbarDockside.ToString());
                }
            }
            else if (ReferenceEquals(e.Control, menubar))
            {
                if (fullScreen)
                {
                    Menubar.FullscreenMenubarDockside = dockSize;
                    Files.SaveConfig("Misc", "FullscreenMenubar", Menubar.FullscreenMenubarDockside.ToString());
                }
                else
                {
                    Menubar.MenubarDockside = dockSize;
                    Files.SaveConfig("Misc", "DockMenu", Menubar.MenubarDockside.ToString());
                }
            }
            else if (ReferenceEquals(e.Control, toolbar))
            {
                if (fullScreen)
                {
                    Toolbar.FullscreenToolbarDockside = dockSize;
                    Files.SaveConfig("Misc", "FullscreenToolbar", Toolbar.FullscreenToolbarDockside.ToString());
                }
                else
                {
                    Toolbar.ToolbarDockside = dockSize;
                    Files.SaveConfig("Misc", "DockTool", Toolbar.ToolbarDockside.ToString());
                }
            }

            // All three bars have their padding recomputed from their Meta dock sides, not only
            // the one that moved, and then the toolbars are redrawn.
            General.UpdatePadding(menubar, Menubar.MetaMenubarDockSide);
            General.UpdatePadding(toolbar, Toolbar.MetaToolbarDockStyle);
            General.UpdatePadding(switchbar, Switchbar.MetaSwitchbarDockSide);
            InvalidateToolbars();
        }

        /// <summary>
        /// With no media player chosen, the timer is stopped with Change(-1, -1) but kept for later
        /// reuse. It is created on first need and otherwise restarted, in both cases firing after
        /// 5000 ms and every 5000 ms after that.
        /// </summary>
        internal void ToggleNowPlayingThread()
        {
            if (NowPlaying.MyMediaPlayer == (int)NowPlaying.MediaPlayerType.None)
            {
                this.nowplayingThread?.Change(-1, -1);
            }
            else if (this.nowplayingThread == null)
            {
                this.nowplayingThread = new System.Threading.Timer(CheckNowPlaying, null, 5000, 5000);
            }
            else
            {
                this.nowplayingThread.Change(5000, 5000);
            }
        }

        /// <summary>
        /// Runs on a timer thread. The lock keeps overlapping ticks from polling the player at
        /// once. It reads the current title and, only when it differs from lastSong, moves to the
        /// UI thread to notify plugins, fire SONG events and update the status bar.
        /// </summary>
        private void CheckNowPlaying(object state)
        {
            string song;
            lock (this.lockObject)
            {
                song = string.Empty;
                try
                {
                    // Only player types above None are polled. Otherwise song stays empty.
                    if (NowPlaying.MyMediaPlayer > (int)NowPlaying.MediaPlayerType.None)
                    {
                        var checkParts = true;
                        var hwnd = nowPlaying.Gethandle(); // your window handle

                        if (hwnd != IntPtr.Zero)
                        {
                            // A new player window handle triggers ChangePlayer. Its result decides
                            // whether LastHandle is updated, so a false result makes the next tick
                            // try ChangePlayer again.
                            if (hwnd != nowPlaying.LastHandle)
                            {
                                checkParts = nowPlaying.ChangePlayer(NowPlaying.MyMediaPlayer);
                            }
                            nowPlaying.RefreshSong();
                            song = nowPlaying.FullTitle;
                        }
                        else
                        {
                            // With no player window, the player's variables are reset and
                            // LastHandle becomes zero. The player's next appearance then counts as
                            // a new handle.
                            nowPlaying.ResetVariables();
                        }
                        if (checkParts)
                        {
                            nowPlaying.LastHandle = hwnd;
                        }
                    }
                }
                catch
                {
                    // ignored
                }

                // Any failure above leaves song empty. The rest of the tick runs only when the
                // title changed, so events fire once per new song and not on every poll.
                if (Strings.Compare(this.lastSong, song, false))
                {
                    return;
                }

                this.lastSong = song;

                // Invoke runs the work on the UI thread and blocks this timer thread, still
                // holding the lock, until it finishes.
                Invoke((MethodInvoker)(() =>
                {
                    try
                    {
                        // Empty titles and the two "no player" messages are kept away from plugins
                        // and scripts. They can still reach the status bar below.
                        if (!string.IsNullOrEmpty(song)
                            && !Strings.Compare(song, Language.YouHaveNotChosenAMediaPlayer, false)
                            && !Strings.Compare(song, Language.YourMediaPlayerIsNotRunning, false))
                        {
                            var fw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                            PluginControl.PluginHostv2.SendSong(song);

                            if (IRC.Scripting.Scripting.Events)
                            {
                                // The nick mask falls back to QuickConnect.Nick when no window is
                                // selected or the window has no server.
                                var mynick = (fw != null && fw.Server != null ? fw.Server.Nick : QuickConnect.Nick) + "!*@*";
                                var lastScript = string.Empty;

                                for (var i = 0; i < IRC.Scripting.Scripting.OnEvents.Count; i++)
                                {
                                    var script = IRC.Scripting.Scripting.OnEvents[i];
                                    string ulevel;
                                    if (!Strings.Compare(lastScript, script.FullPath)
                                        && script.TriggerParams != null
                                        && Strings.Compare(script.TriggerParams[1], "SONG")
                                        && Grouping.CheckGroup(script)
                                        && UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], mynick,
                                            out ulevel))
                                    {
                                        lastScript = script.FullPath;
                                        var dccArgs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                                        {
                                            { "$ulevel", ulevel },
                                            { "$clevel", script.TriggerParams[0].TrimStart('+') }
                                        };

                                        // The title is passed split two ways. The first split
                                        // drops empty tokens and the plain one keeps them, so "A
                                        // B" gives ["A","B"] and ["A","","B"]. With no selected
                                        // window, the server is null and the window name is empty.
                                        IRC.Scripting.Scripting.OnEvent(new IRC.Scripting.Script(script), "SONG",
                                            IRC.Scripting.Scripting.EventId != long.MaxValue - 1 ? ++IRC.Scripting.Scripting.EventId : 0,
                                            string.Empty, null, null, fw?.Server, fw != null ? fw.Name : string.Empty,
                                            song.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                            new string[] { }, song.Split(' '), new string[] { }, new string[] { },
                                            song.Split(' '), dccArgs,
                                            new Dictionary<string, IRC.Scripting.UserVariable>(StringComparer.OrdinalIgnoreCase),
                                            new Dictionary<string, IRC.Scripting.UserVariable>(StringComparer.OrdinalIgnoreCase),
                                            new List<string>(), new List<IRC.Scripting.Scripting.Calias>(), new List<ModesStruct>(),
                                            null, null, false, true, string.Empty, false, string.Empty);
                                    }
                                }
                            }
                        }

                        // The label is left alone when the status bar or its media player part is
                        // hidden, or when the label already shows this title.
                        if (!Statusbar.MetaShowStatusbar
                            || !Statusbar.ShowMediaplayer
                            || song == null
                            || Strings.Compare(song, this.statusbar.MediaPlayerLabel.Text, false))
                        {
                            return;
                        }

                        // Ampersands are doubled so the tool strip does not read them as mnemonic
                        // markers. For example, "Tom & Jerry" is stored as "Tom && Jerry" and
                        // displays a single &.
                        this.statusbar.MediaPlayerLabel.Text = song.Replace("&", "&&");
                        this.statusbar.MediaPlayerLabel.ToolTipText = song.Replace("&", "&&");
                    }
                    catch (Exception e)
                    {
                        Tools.SDebug($"CheckPeriodically2: {e.Message}");
                        Tools.SDebug($"CheckPeriodically2: {e.StackTrace}");
                    }
                }));
            }
        }

        /// <summary>
        /// Periodic housekeeping. It prunes stale recent speakers, runs away checks for each server
        /// and refreshes the memory and CPU toolbar buttons. It then unloads idle DLLs, flushes
        /// queued writes and starts an update check when one is due.
        /// </summary>
        private void CheckPeriodically(object sender, EventArgs e)
        {
            try
            {
                // Pruning runs only when recent-spoke events are enabled or some channels are
                // explicitly included, and only for channels where UseRecentSpoke says yes.
                if (Messages.RecentSpokeEvents || Messages.IncludeRecentChannels.Count > 0)
                {
                    foreach (var server in Options.Options.MainForm.IrcCore.Servers.Values)
                    {
                        foreach (var channel in server.Channels.Values)
                        {
                            if (!Messages.UseRecentSpoke(channel.Name))
                            {
                                continue;
                            }
                            // Stale keys are collected while enumerating and removed afterwards,
                            // because a collection cannot be modified during its own foreach.
                            var forDestroy = new List<string>();
                            lock (channel.RecentUsers.SyncRoot)
                            {
                                foreach (var index in channel.RecentUsers.Keys)
                                {
                                    // An entry is kept while its idle time is at most
                                    // RecentSpokeEventsMin seconds. With a limit of 300, a user
                                    // idle for exactly 300 seconds stays and one idle for 301 is
                                    // removed.
                                    if ((DateTime.UtcNow - channel.RecentUsers[index].IdleTime).TotalSeconds <=
                                        Messages.RecentSpokeEventsMin)
                                    {
                                        continue;
                                    }

                                    forDestroy.Add(index);
                                }
                            }
                            foreach (var index in forDestroy)
                            {
                                channel.RecentUsers.Remove(index);
                            }
                        }
                    }
                }

                    foreach (var server in this.ircCore.Servers.Values)
                {
                    Away.CheckAway(server);
                }

                // The memory and CPU readouts are only refreshed when the toolbar is visible and
                // contains those buttons.
                if (this.toolbar.Visible)
                {
                    if (this.toolbar.Items.Contains(this.toolbar.Tsb21))
                    {
                        var memory = new NativeMethods.Memorystatusex();
                        // GlobalMemoryStatusEx fills the structure, and its dwMemoryLoad is the
                        // percentage of physical memory in use. The text is left unchanged when
                        // the call fails.
                        if (NativeMethods.GlobalMemoryStatusEx(memory))
                        {
                            this.toolbar.Tsb21.Text = $"Mem: {memory.dwMemoryLoad}%";
                        }
                    }

                    if (this.toolbar.Items.Contains(this.toolbar.Tsb22))
                    {
                        this.toolbar.Tsb22.Text = $"Cpu: {Sysinfo.CpuLoad("_Total", false)}%";
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch only covers the block above. DLL unloading, scheduled writes and the
                // update check run outside it.
                Tools.SDebug($"CheckServerError5:{ex.Message}");
            }

            // Unload dlls that arent being used
            foreach (var dll in new List<string>(Dlls.LoadedDlls.Keys))
            {
                // A DLL is unloaded once ten minutes have passed since it was last used. For
                // example, one last used eleven minutes ago is unloaded and one used nine minutes
                // ago is kept.
                if (Dlls.LoadedDlls[dll].LastUsed.AddMinutes(10) < DateTime.UtcNow)
                {
                    Dlls.SendUnloadDll(dll, 1);
                }
            }

            // Save any queued up writings
            Grouping.RunScheduledWrites();
            
            // Automatic update checks run only when the interval is positive and the scheduled
            // next check time has been reached.
            if (General.AutoUpdateInterval > 0 && DateTime.UtcNow >= Options.Options.NextUpdateCheck)
            {
                Options.Options.CheckForUpdateTimerOnTick();
            }
        }

        /// <summary>
        /// Builds the window-list submenu from the switchbar each time it pops up, and cancels it
        /// while the form is locked. Separators are copied, and buttons whose name resolves to a
        /// FormWindow become menu items, so all other items are skipped.
        /// </summary>
        private void ContextMenu1OnPopup(object sender, CancelEventArgs e)
        {
            if (this.locked)
            {
                e.Cancel = true;
                return;
            }
            e.Cancel = false;

            customMenuItem4.DropDownItems.Clear();

            var dropItems = new List<ToolStripItem>();
            for (var i = 0; i < this.switchbar.Items.Count; i++)
            {
                FormWindow formWindow;
                if (this.switchbar.Items[i] is ToolStripSeparator)
                {
                    dropItems.Add(new ToolStripSeparator());
                }
                else if ((formWindow = WindowControl.GetFormWindow(this.switchbar.Items[i].Name)) != null)
                {
                    // Labels are cut to 15 characters. A 20-character window name shows only its
                    // first 15.
                    var text2 = this.switchbar.Items[i].Text.Length > 15
                        ? this.switchbar.Items[i].Text.Substring(0, 15)
                        : this.switchbar.Items[i].Text;

                    var cmi = new CustomMenuItem
                    {
                        Name = this.switchbar.Items[i].Name
                    };
                    // formWindow is declared inside the loop, so each handler captures its own
                    // window. A window without an MdiParent is selected directly. Otherwise the
                    // main form is shown and activated first.
                    cmi.Click += (a, b) =>
                    {
                        if (formWindow.MdiParent == null)
                        {
                            WindowControl.SelectedWindow = formWindow.Name;
                        }
                        else
                        {
                            RealMainFormToggleDisplay(true, false);
                            Activate();
                            WindowControl.SelectedWindow = formWindow.Name;
                        }
                    };

                    // Indexes 0 to 8 get the numeric shortcuts 1 to 9. Separators count toward the
                    // index, so with a separator at index 2, the button at index 3 shows shortcut
                    // 4.
                    if (i < 9)
                    {
                        cmi.Text = text2;
                        cmi.ShortcutKeyDisplayString =
                            Shortcuts.GetShortcut(Shortcuts.GetNumericShortcut(i + 1));
                    }
                    else
                    {
                        cmi.Text = text2;
                    }
                    // The menu item's check mark mirrors the switchbar button's checked state.
                    if (((SwitchbarButton)this.switchbar.Items[i]).Checked)
                    {
                        cmi.Checked = true;
                    }

                    dropItems.Add(cmi);
                }
            }

            this.customMenuItem4.DropDownItems.AddRange(dropItems.ToArray());
        }

        #endregion
    }
}
