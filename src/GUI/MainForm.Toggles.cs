/*
 * Handles the main window's menu and toolbar commands: it opens or refocuses tool windows, toggles
 * the bars, full screen, always-on-top and tray display, connects and disconnects servers, and
 * runs the save-on-exit sequence. Most tool windows are cached in fields of the form; each opener
 * creates and shows the window only when its field is null, then restores and focuses whatever the
 * field holds. Dragging a tab over the MDI area runs DockDragOver on every move, which positions
 * and sizes DockManager.OverlayForm and records the drop side in its Dock property. DockDragDrop
 * then reads that Dock value to either float the tab or build a new dock container, and resets the
 * overlay afterwards. RealMainFormToggleDisplay is the common path for showing and minimizing the
 * form, and it keeps the tray icon's visibility in step with the tray options.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Away;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.DCC;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Options.Networks;
using ZensaLix.Plugins;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Dcc = ZensaLix.IRC.DCC.Dcc;
using Toolbar = ZensaLix.GUI.Controls.Toolbar;

namespace ZensaLix.GUI
{
    internal sealed partial class MainForm : DarkModeForm
    {
        /// <summary>
        /// Reuses the single plugin editor held in editPlugins. A new editor is created and shown
        /// only when the field is null, and an existing one is restored from minimized before it
        /// takes focus.
        /// </summary>
        internal void OpenEditPlugins(PluginScriptEngine engine)
        {
            if (editPlugins == null)
            {
                editPlugins = new EditForm(EditType.Plugins, engine, false);
                editPlugins.Show();
            }

            if (editPlugins.WindowState == FormWindowState.Minimized)
                editPlugins.Restore();
            editPlugins.Focus();
        }

        /// <summary>
        /// Keeps at most one channel editor open. If the open editor belongs to a different window
        /// it is closed first, which disposes it, so the IsDisposed check that follows builds a
        /// fresh editor for formWindow. Any exception thrown while opening or focusing is
        /// swallowed.
        /// </summary>
        internal void OpenChannelEdit(FormWindow formWindow)
        {
            if (formWindow == null) return;

            try
            {
                if (channelEditForm != null && channelEditForm.FormWindow != formWindow)
                    channelEditForm.Close();

                if (channelEditForm == null || channelEditForm.IsDisposed || channelEditForm.Disposing)
                {
                    channelEditForm = new ChannelEditForm(formWindow);
                    // The editor is owned by the top form of the target window, so it follows that
                    // window whether it is docked in the MDI area or floating.
                    channelEditForm.Show(GetTopForm(formWindow));
                }

                if (channelEditForm.WindowState == FormWindowState.Minimized)
                    channelEditForm.WindowState = FormWindowState.Normal;
                channelEditForm.Focus();
            }
            catch
            {
                // ignored
            }
        }

        internal void ToggleSwitchbar(object sender, EventArgs e)
        {
            switchbar.ToggleSwitchbar(!Switchbar.MetaShowSwitchbar);
        }

        /// <summary>
        /// Flips the persisted menubar setting and, the first time the bar ends up hidden while
        /// menubarWarning is set, prints a notice to the selected window. The flag is then cleared,
        /// so the notice never repeats.
        /// </summary>
        internal void ToggleMenubar(object sender, EventArgs e)
        {
            menubar.ToggleMenubar(!Menubar.MetaShowMenubar);
            if (menubar.Visible || !menubarWarning)
                return;
            Scripting.ClientMessage(Language.YourMenubarIsNowHidden, WindowControl.SelectedWindow, true, false);
            menubarWarning = false;
        }

        internal void OpenLogs(object sender, EventArgs e)
        {
            if (logForm == null)
            {
                // A log form built with empty strings and these flags is the general log browser
                // rather than a view of one specific log.
                logForm = new LogForm(string.Empty, string.Empty, string.Empty, true, false, false, false, false);
                logForm.Show();
            }
            if (logForm.WindowState == FormWindowState.Minimized)
                logForm.Restore();
            logForm.Focus();
        }

        /// <summary>
        /// text, exact and regex are applied only when the search form is created. If a search form
        /// already exists, it is only restored and focused, and these arguments are ignored.
        /// </summary>
        internal void OpenSearch(string text, bool exact, bool regex)
        {
            if (searchForm == null)
            {
                searchForm = new SearchForm(text, exact, regex);
                searchForm.Show();
            }
            if (searchForm.WindowState == FormWindowState.Minimized)
                searchForm.Restore();
            searchForm.Focus();
        }

        internal void OpenEditTToolbar(object sender, EventArgs e)
        {
            if (editToolbar == null)
            {
                editToolbar = new EditToolbar();
                // Unlike the other tool windows, the toolbar editor is shown with the top form as
                // its owner, and it is focused without a minimized check.
                editToolbar.Show(GetTopForm(this));
            }
            editToolbar.Focus();
        }

        internal void HideToolbar(object sender, EventArgs e)
        {
            toolbar.ToggleToolbar(false);
        }

        /// <summary>
        /// The sender's menu item Name is used as the window name. A window without an MDI parent
        /// is selected by its own Name. For a window with an MDI parent, the main form is first
        /// brought back from minimized or hidden, because that window lives inside it.
        /// </summary>
        internal void ChangeMdi(object sender, EventArgs e)
        {
            var mi = sender as CustomMenuItem;
            if (mi == null)
                return;
            var name = mi.Name;

            var fw = WindowControl.GetFormWindow(name);
            if (fw == null) return;

            if (fw.MdiParent == null)
            {
                WindowControl.SelectedWindow = fw.Name;
            }
            else
            {
                RealMainFormToggleDisplay(true, false);
                WindowControl.SelectedWindow = name;
            }
        }

        /// <summary>
        /// Any sender other than a CustomMenuItem, including null, starts the update check thread.
        /// A menu click opens or refocuses the update form instead.
        /// </summary>
        internal void CheckForUpdate(object sender, EventArgs e)
        {
            if (!(sender != null && sender.GetType() == typeof (CustomMenuItem)))
            {
                Utils.Update.CheckUpdateThread(true);
                return;
            }
            if (updateForm == null)
            {
                // A freshly shown update form returns straight away, so only an existing form goes
                // through the restore and focus steps below.
                updateForm = new UpdateForm(UpdateForm.UpdateType.Update, false, false, string.Empty, string.Empty, string.Empty, new List<string>(), 0L);
                updateForm.Show();
                return;
            }
            if (updateForm.WindowState == FormWindowState.Minimized)
                updateForm.WindowState = FormWindowState.Normal;
            updateForm.Focus();
        }

        internal void OpenWinampSearch(object sender, EventArgs e)
        {
            if (winampSearch == null)
            {
                winampSearch = new Winamp();
                winampSearch.Show();
            }
            if (winampSearch.WindowState == FormWindowState.Minimized)
                winampSearch.Restore();
            winampSearch.Focus();
        }

        /// <summary>
        /// Builds a one-server connection from the quick-connect settings. A port string starting
        /// with "+" forces SSL and one starting with "*" sets TLS; otherwise the EnableSsl option
        /// applies. For example "+6697" gives Ssl true and Tls false. The port string is passed on
        /// with its prefix unchanged.
        /// </summary>
        internal Server OpenServerWin()
        {
            var ssl = QuickConnect.EnableSsl;
            var tls = false;
            if (GUI.QuickConnect.ServerPort.StartsWith("+", StringComparison.Ordinal))
                ssl = true;
            else if (GUI.QuickConnect.ServerPort.StartsWith("*", StringComparison.Ordinal))
                tls = true;
            var ports = GUI.QuickConnect.ServerPort;
            var channels = IrcCore.FormatChannels(GUI.QuickConnect.AutoChannels, string.Empty);
            var networkServer = new NetworkServer
                        {
                            Hostname = GUI.QuickConnect.ServerHost.ToLower().Trim(),
                            Ports = ports,
                            Ssl = ssl,
                            Tls = tls
                        };
            var servers = new List<NetworkServer> { networkServer };
            // Returns whatever ConnectWrap returns. The window titles are refreshed afterwards so
            // they show the new server.
            var s = ConnectWrap(string.Empty, GUI.QuickConnect.Nick, GUI.QuickConnect.AlternateNick,
                             GUI.QuickConnect.UserNick, GUI.QuickConnect.RealName, GUI.QuickConnect.Password,
                             servers, GUI.QuickConnect.QuickCommands, channels,
                             true, ServerOptions.DefaultEncoding.CodePage, string.Empty, false, false, string.Empty);
            WindowControl.RefreshAllWindowTitles();
            return s;
        }

        /// <summary>
        /// Acts only on the selected window's server, and only while it is connected. One
        /// ChannelListForm is kept per server name in channelList, so a repeat request focuses the
        /// existing list.
        /// </summary>
        internal void OpenChannelList(object sender, EventArgs e)
        {
            var fw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (fw == null || fw.Server == null || !fw.Server.IsConnected)
                return;
            if (!channelList.ContainsKey(fw.Server.Name))
                channelList.Add(fw.Server.Name, new ChannelListForm(fw.Server, 1));
            if (channelList[fw.Server.Name].WindowState == FormWindowState.Minimized)
                channelList[fw.Server.Name].WindowState = FormWindowState.Normal;
            channelList[fw.Server.Name].Focus();
        }

        /// <summary>
        /// TopMost is set to the opposite of the current state reported by CheckTopMost. The state
        /// is then read again after the change and that value is saved to the General section of
        /// the config.
        /// </summary>
        internal void ToggleAlwaysOnTop(object sender, EventArgs e)
        {
            TopMost = !Utils.Strings.CheckTopMost(this);
            General.AlwaysOnTop = Utils.Strings.CheckTopMost(this);
            Files.SaveConfig("General", "AlwaysOnTop", General.AlwaysOnTop.ToString());
        }

        /// <summary>
        /// Runs for every drag move of a tab over the MDI client. It sizes and places the overlay
        /// preview and stores the chosen side in the overlay's Dock, which DockDragDrop reads on
        /// drop. Data that is not a Tab is ignored.
        /// </summary>
        internal void DockDragOver(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof (Controls.NewTabControl.Tab))) return;
            var tab = e.Data.GetData(typeof(Controls.NewTabControl.Tab)) as Controls.NewTabControl.Tab;
            if (tab == null)
                return;
            // The default preview is 200 wide or 150 high. A tab dragged out of a side dock keeps
            // that dock's width, and one from a top or bottom dock keeps its height.
            var newControlWidth = 200;
            var newControlHeight = 150;
            var ct = tab.Parent as CustomTabControl;
            if (ct != null && ct.DockPanel != null && ct.DockPanel.DockContainer != null)
            {
                switch (ct.DockPanel.DockContainer.Dock)
                {
                    case DockStyle.Left:
                    case DockStyle.Right:
                        newControlWidth = ct.DockPanel.DockContainer.Width;
                        break;
                    case DockStyle.Top:
                    case DockStyle.Bottom:
                        newControlHeight = ct.DockPanel.DockContainer.Height;
                        break;
                }
            }

            // Edge zones are 30 pixels wide, measured in MDI-client coordinates. For example, with
            // a client 800 wide and the cursor at X 790, 790 > 770 chooses Right, and the
            // overlay's X moves 800 - 200 = 600 pixels from the client's left edge.
            var point = mdiClient.PointToClient(new Point(e.X, e.Y));
            var pointLocation = mdiClient.PointToScreen(Point.Empty);
            var fullHeight = mdiClient.Height;
            var fullWidth = mdiClient.Width;
            var newDockStyle = DockStyle.Bottom;

            if (point.X < 30)
            {
                // When vertical docks are preferred, a left or right dock spans the full height.
                // The preview grows by every top and bottom dock height, and it moves up by the
                // top docks so it also covers them.
                if (DockManager.PreferVertical)
                {
                    for (var i = 0; i < dockManager.TopDocks.Count; i++)
                    {
                        fullHeight += dockManager.TopDocks[i].Height;
                        pointLocation.Y -= dockManager.TopDocks[i].Height;
                    }
                    for (var i = 0; i < dockManager.BottomDocks.Count; i++)
                        fullHeight += dockManager.BottomDocks[i].Height;
                }
                newDockStyle = DockStyle.Left;
                DockManager.OverlayForm.Location = pointLocation;
                DockManager.OverlayForm.Size = new Size(newControlWidth, fullHeight);
            }
            else if (point.X > mdiClient.Width - 30)
            {
                pointLocation.X += mdiClient.Width - newControlWidth;
                if (DockManager.PreferVertical)
                {
                    for (var i = 0; i < dockManager.TopDocks.Count; i++)
                    {
                        fullHeight += dockManager.TopDocks[i].Height;
                        pointLocation.Y -= dockManager.TopDocks[i].Height;
                    }
                    for (var i = 0; i < dockManager.BottomDocks.Count; i++)
                        fullHeight += dockManager.BottomDocks[i].Height;
                }
                newDockStyle = DockStyle.Right;
                DockManager.OverlayForm.Location = pointLocation;
                DockManager.OverlayForm.Size = new Size(newControlWidth, fullHeight);
            }
            else if (point.Y < 30)
            {
                // When vertical docks are not preferred, a top or bottom dock spans the full
                // width. The preview widens by the left and right docks and shifts left by the
                // left docks.
                if (!DockManager.PreferVertical)
                {
                    for (var i = 0; i < dockManager.LeftDocks.Count; i++)
                    {
                        fullWidth += dockManager.LeftDocks[i].Width;
                        pointLocation.X -= dockManager.LeftDocks[i].Width;
                    }
                    for (var i = 0; i < dockManager.RightDocks.Count; i++)
                        fullWidth += dockManager.RightDocks[i].Width;
                }
                newDockStyle = DockStyle.Top;
                DockManager.OverlayForm.Location = pointLocation;
                DockManager.OverlayForm.Size = new Size(fullWidth, newControlHeight);
            }
            else if (point.Y > mdiClient.Height - 30)
            {
                // No newDockStyle assignment is needed here because the variable already starts as
                // Bottom.
                pointLocation.Y += mdiClient.Height - newControlHeight;
                if (!DockManager.PreferVertical)
                {
                    for (var i = 0; i < dockManager.LeftDocks.Count; i++)
                    {
                        fullWidth += dockManager.LeftDocks[i].Width;
                        pointLocation.X -= dockManager.LeftDocks[i].Width;
                    }
                    for (var i = 0; i < dockManager.RightDocks.Count; i++)
                        fullWidth += dockManager.RightDocks[i].Width;
                }
                DockManager.OverlayForm.Location = pointLocation;
                DockManager.OverlayForm.Size = new Size(fullWidth, newControlHeight);
            }
            else
            {
                // A cursor away from every edge means the tab will float, so the preview is
                // hidden.
                newDockStyle = DockStyle.Fill;
                DockManager.OverlayForm.Visible = false;
            }
            DockManager.OverlayForm.Dock = newDockStyle;
            // The overlay is shown only for an edge side while it is hidden. It is owned by the
            // top form, or by the main form when the overlay is itself the top form, because a
            // form cannot own itself.
            if (!DockManager.OverlayForm.Visible && DockManager.OverlayForm.Dock != DockStyle.Fill &&
                DockManager.OverlayForm.Dock != DockStyle.None)
            {
                var topForm = GetTopForm(this);
                if (topForm == DockManager.OverlayForm)
                    topForm = Options.Options.MainForm;
                DockManager.OverlayForm.Show(topForm);
            }
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Completes a tab drag using the side recorded by DockDragOver. The tab's current form is
        /// captured before anything moves, so a floating DockForm the tab came from can be closed
        /// afterwards.
        /// </summary>
        internal void DockDragDrop(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(Controls.NewTabControl.Tab))) return;
            var tab = (Controls.NewTabControl.Tab) e.Data.GetData(typeof (Controls.NewTabControl.Tab));
            var parent = tab.FindForm();
            var newControlWidth = 200;
            var newControlHeight = 150;

            var ct = tab.Parent as CustomTabControl;
            if (ct != null && ct.DockPanel != null && ct.DockPanel.DockContainer != null)
            {
                switch (ct.DockPanel.DockContainer.Dock)
                {
                    case DockStyle.Left:
                    case DockStyle.Right:
                        newControlWidth = ct.DockPanel.DockContainer.Width;
                        break;
                    case DockStyle.Top:
                    case DockStyle.Bottom:
                        newControlHeight = ct.DockPanel.DockContainer.Height;
                        break;
                }
            }

            Form newForm = null;
            // Fill means the tab floats. It is undocked, empty panels are removed, and its new
            // form is centered over the main form, for example (1000 - 400) / 2 = 300 pixels in
            // from the left.
            if (DockManager.OverlayForm.Dock == DockStyle.Fill)
            {
                DockManager.Undock(tab);
                dockManager.RemovePanels();
                newForm = tab.FindForm();
                if (newForm != null)
                {
                    var pointLocation = PointToScreen(Point.Empty);
                    pointLocation.X += (Width - newForm.Width)/2;
                    pointLocation.Y += (Height - newForm.Height)/2;
                    newForm.Location = pointLocation;
                }
            }
            else if (DockManager.OverlayForm.Dock != DockStyle.None)
            {
                // The tab strip runs across the dock. Left and right docks get tabs on top with
                // the saved width, and top and bottom docks get tabs on the left with the saved
                // height.
                var tabDockStyle = DockStyle.Left;
                switch (DockManager.OverlayForm.Dock)
                {
                    case DockStyle.Top:
                    case DockStyle.Bottom:
                        tabDockStyle = DockStyle.Left;
                        break;
                    case DockStyle.Left:
                    case DockStyle.Right:
                        tabDockStyle = DockStyle.Top;
                        break;
                }

                var newContainer = new DockContainer(DockManager.OverlayForm.Dock, false);
                if (tabDockStyle == DockStyle.Top)
                    newContainer.Width = newControlWidth;
                else
                    newContainer.Height = newControlHeight;

                newContainer.NewTabControl(null, new[] {tab}, tabDockStyle, 0);
                dockManager.AddMonitorDocks(newContainer);
                dockManager.RemovePanels();
                // The tab is now docked, so any floating-form record for it is removed from
                // FormDocks.
                if (Options.Options.MainForm.DockManager.FormDocks.ContainsKey(tab))
                    Options.Options.MainForm.DockManager.FormDocks.Remove(tab);
            }
            // The overlay is reset to None and hidden, so a later drag starts with no side chosen
            // and a stray drop does nothing.
            DockManager.OverlayForm.Dock = DockStyle.None;
            DockManager.OverlayForm.Visible = false;
            if (parent is DockForm)
                parent.Close();
            if (newForm != null)
                newForm.BringToFront();
        }

        #region Toolbaroptions
        internal void Disconnect(object sender, EventArgs e)
        {
            var fw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (fw == null || fw.Server == null) return;
            // The quit message comes from the options for this server, and the disconnect is sent
            // only while the server is connected.
            if (ircCore.IsConnected(fw.Server.Name))
                ircCore.Disconnect(fw.Server.Name, true, Options.Options.GetQuitMessage(fw.Server));
        }

        internal void DisconnectAll(object sender, EventArgs e)
        {
            // Disconnects every server with an empty quit message.
            ircCore.DisconnectAll(true, string.Empty);
        }

        /// <summary>
        /// A selected-window name with exactly one '¦' separator reconnects the server named by its
        /// second part. Any other name is passed to Reconnect whole.
        /// </summary>
        internal void Connect(object sender, EventArgs e)
        {
            var sel = WindowControl.SelectedWindow;
            if (sel == null) return;
            var name = sel.Split(new[] { '¦' });
            ircCore.Reconnect(name.Length == 2 ? name[1] : sel);
        }

        internal void ConnectAll(object sender, EventArgs e)
        {
            // The keys are copied before looping because changing a Dictionary while enumerating
            // it throws. The ContainsKey check skips keys that were removed after the copy was
            // taken.
            var serversKeyArray = new string[ircCore.Servers.Count];
            ircCore.Servers.Keys.CopyTo(serversKeyArray, 0);
            for (var i = 0; i < serversKeyArray.Length; i++)
            {
                if (ircCore.Servers.ContainsKey(serversKeyArray[i]))
                {
                    var server = ircCore.Servers[serversKeyArray[i]];
                    if (server == null) continue;
                    ircCore.Reconnect(server.Name);
                }
            }
        }
        #endregion

        internal void OpenPlugins(object sender, EventArgs e)
        {
            if (pluginManager == null)
            {
                pluginManager = new PluginManager();
                pluginManager.Show();
            }
            if (pluginManager.WindowState == FormWindowState.Minimized)
                pluginManager.Restore();
            pluginManager.Focus();
        }

        /// <summary>
        /// Nothing happens unless the close is confirmed. The form is shown again before shutdown
        /// so that its state is normal when the window data is saved.
        /// </summary>
        internal void MainFormExit(object sender, EventArgs e)
        {
            if (!ConfirmClose())
                return;
            RealMainFormToggleDisplay(true, false);
            ShutDown(string.Empty);
        }

        /// <summary>
        /// Entering full screen removes the border and maximizes. Leaving restores the configured
        /// border and the earlier window state. fullscreenWarning shows a notice on each entry
        /// until the first exit prints the closing notice and clears it.
        /// </summary>
        internal void ToggleFullScreen(object sender, EventArgs e)
        {
            if (!fullScreen)
            {
                formStateBeforeFullScreen = WindowState;
                // A form that is already maximized is set to Normal first, so that maximizing
                // again after the border is removed takes effect and covers the screen.
                if (WindowState == FormWindowState.Maximized)
                    WindowState = FormWindowState.Normal;
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
                fullScreen = true;
                SetToolbars();
                if (fullscreenWarning)
                    Scripting.ClientMessage(Language.YouAreNowRunningInFullscreenMode, WindowControl.SelectedWindow, true, false);
            }
            else
            {
                FormBorderStyle = WindowOptions.BorderStyle;
                // Passing through Normal forces the saved state to be re-applied under the
                // restored border, even when it was Maximized.
                WindowState = FormWindowState.Normal;
                WindowState = formStateBeforeFullScreen;
                fullScreen = false;
                SetToolbars();
                if (fullscreenWarning)
                {
                    Scripting.ClientMessage(Language.YouAreNoLongerRunning, WindowControl.SelectedWindow, true, false);
                    fullscreenWarning = false;
                }
            }
            // Dock containers are re-fitted after the form's size and bars change.
            dockManager.AddMonitorDocks(null);
        }

        /// <summary>
        /// Returns true once the client is locked. With no password hash set, the lock dialog is
        /// shown modally first. The client stays unlocked if the dialog is cancelled or still
        /// leaves passwordHash empty.
        /// </summary>
        internal bool Lock()
        {
            if (string.IsNullOrEmpty(passwordHash))
            {
                if (lockDialog != null)
                    lockDialog.Close();
                lockDialog = new LockDialog();
                if (lockDialog.ShowDialog() != DialogResult.OK || string.IsNullOrEmpty(passwordHash))
                    return false;
                locked = true;
            }
            else
            {
                locked = true;
            }
            return true;
        }

        internal void ToggleAwayMenu()
        {
            // The away menu item is visible only while Away.UseAway is on.
            customMenuItem9.Visible = Away.UseAway;
        }

        internal void MainFormToggleDisplay(object sender, EventArgs e)
        {
            // Shows the form when it is minimized or hidden, and minimizes it otherwise.
            RealMainFormToggleDisplay((WindowState == FormWindowState.Minimized || !Visible), false);
        }

        /// <summary>
        /// show asks for the form to be visible, and exit keeps the tray icon on while minimizing.
        /// If the form is already in the requested state, only the tray icon's visibility is
        /// updated and the method returns early.
        /// </summary>
        internal void RealMainFormToggleDisplay(bool show, bool exit)
        {
            var hidden = WindowState == FormWindowState.Minimized || !Visible;
            if (!show & hidden || show && !hidden)
            {
                if (WindowState == FormWindowState.Minimized || !Visible)
                {
                    try
                    {
                        // A hidden or minimized form keeps the tray icon whenever either tray
                        // option is on, or during exit, so the app can still be reached.
                        notifyIcon.Visible = (TrayIconOptions.UseTrayIcon || TrayIconOptions.MinimizeToTray || exit);
                    }
                    catch
                    {
                        // ignored
                    }
                }
                else
                {
                    try
                    {
                        notifyIcon.Visible = TrayIconOptions.UseTrayIcon;
                    }
                    catch
                    {
                        // ignored
                    }
                }
                return;
            }

            if (show)
            {
                // While locked, showing the form opens or activates the lock dialog instead of
                // revealing the windows.
                if (locked)
                {
                    if (lockDialog == null)
                    {
                        lockDialog = new LockDialog();
                        lockDialog.Show();
                    }
                    lockDialog.Activate();
                }
                else
                {
                    // Text views are blocked from resizing while the form is made visible and
                    // changes state, so they do not redo layout at each step. Only the selected
                    // window's view is resized once, at the end.
                    foreach (var fw in WindowControl.Windows)
                    {
                        if (fw.TextView != null)
                            fw.TextView.BlockResize = true;
                    }
                    if (!Visible)
                        Visible = true;
                    // The state saved when the form was minimized is restored, falling back to
                    // Normal if that saved state was itself Minimized.
                    var newState = FormWindowState.Normal;
                    if (lastFormState != FormWindowState.Minimized)
                        newState = lastFormState;
                    if (WindowState != newState)
                        WindowState = newState;
                    foreach (var fw in WindowControl.Windows)
                    {
                        if (fw.TextView != null)
                            fw.TextView.BlockResize = false;
                    }
                    var formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                    if (formWindow != null && formWindow.TextView != null)
                        formWindow.TextView.DoResize();
                    try
                    {
                        notifyIcon.Visible = TrayIconOptions.UseTrayIcon;
                    }
                    catch
                    {
                        // ignored
                    }

                    // Resets the DCC progress value and updates its display.
                    Dcc.Progress = 0;
                    Dcc.UpdateProgress();
                }
            }
            else
            {
                // The current state is saved so the next show can restore maximized or normal.
                lastFormState = WindowState;
                try
                {
                    notifyIcon.Visible = (TrayIconOptions.UseTrayIcon || TrayIconOptions.MinimizeToTray || exit);
                }
                catch
                {
                    // ignored
                }

                WindowState = FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// fake runs only the saving part of shutdown. It skips the scripting exit event, the debug
        /// step messages, unloading DLLs, disconnecting and saving the main window, but it still
        /// saves variables, monitor data, the config and history.
        /// </summary>
        internal void SaveOnExit(bool fake)
        {
            Tools.SDebug("Closing step 1");
            if (!fake)
                Scripting.OnExit();
            if (!fake)
                Tools.SDebug("Closing step 2");
            UserVariables.SaveVars(!fake, false);
            if (!fake)
                Tools.SDebug("Closing step 3");
            DockManager.SaveMonitorData();
            if (!fake)
                Tools.SDebug("Closing step 4");

            bool readError;
            // The dock layout, titlebar text and window data are all written into one in-memory
            // copy of config.ini. That copy is then saved once, unless reading the file failed
            // (readError).
            var configExistingNew = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out readError);
            configExistingNew = DockManager.SaveDock(configExistingNew);
            configExistingNew = Ini.WriteIni(configExistingNew, "Misc", "TitlebarText", WindowOptions.TitlebarText);
            if (!fake)
                Tools.SDebug("Closing step 5");
            WindowOptions.SaveWindows(configExistingNew);
            // readError is passed along with the joined lines so that SaveConfig can treat a
            // config that failed to load differently.
            Files.SaveConfig(string.Join(Environment.NewLine, configExistingNew.ToArray()), readError);
            if (!fake)
                Tools.SDebug("Closing step 6");
            History.Save();
            if (!fake)
            {
                // The DLL names are copied first because unloading may change LoadedDlls while the
                // loop runs.
                var dllNames = new List<string>(Dlls.LoadedDlls.Keys);
                foreach (var dll in dllNames)
                    Dlls.SendUnloadDll(dll, 2);
                ircCore.DisconnectAll(true, string.Empty);
                // The form is shown before SaveMainWindow so that a normal window state is what
                // gets saved.
                RealMainFormToggleDisplay(true, false);
                WindowOptions.SaveMainWindow();
            }
            if (!fake)
                Tools.SDebug("Closing step 7");
        }

        internal void InvalidateToolbars()
        {
            menubar.Invalidate();
            toolbar.Invalidate();
            switchbar.Invalidate();
        }

        /// <summary>
        /// Rebuilds all four tool-strip panels from the saved dock sides. DockBarChanged is
        /// detached while the bars are re-added, so the rebuild does not trigger it, and it is
        /// reattached at the end.
        /// </summary>
        internal void SetToolbars()
        {
            toolStripPanelTop.ControlAdded -= DockBarChanged;
            toolStripPanelBottom.ControlAdded -= DockBarChanged;
            toolStripPanelLeft.ControlAdded -= DockBarChanged;
            toolStripPanelRight.ControlAdded -= DockBarChanged;
            toolStripPanelBottom.SuspendLayout();
            toolStripPanelTop.SuspendLayout();
            toolStripPanelRight.SuspendLayout();
            toolStripPanelLeft.SuspendLayout();
            toolStripPanelBottom.Controls.Clear();
            toolStripPanelTop.Controls.Clear();
            toolStripPanelRight.Controls.Clear();
            toolStripPanelLeft.Controls.Clear();
            // All four bars are made visible and placed by GetToolbarLocation before they are
            // added, and Options.Options.ToggleToolbars runs after they are added.
            menubar.Visible = true;
            toolbar.Visible = true;
            switchbar.Visible = true;
            statusbar.Visible = true;
            statusbar.Location = GetToolbarLocation(statusbar, Statusbar.MetaStatusbarDockStyle);
            menubar.Location = GetToolbarLocation(menubar, Menubar.MetaMenubarDockSide);
            toolbar.Location = GetToolbarLocation(toolbar, Toolbar.MetaToolbarDockStyle);
            switchbar.Location = GetToolbarLocation(switchbar, Switchbar.MetaSwitchbarDockSide);

            // Any side other than Left, Right or Bottom, including None and Fill, puts the bar in
            // the top panel. Bars sharing a panel are added in the order switchbar, toolbar,
            // menubar, statusbar.
            switch (Switchbar.MetaSwitchbarDockSide)
            {
                case DockStyle.Left:
                    toolStripPanelLeft.Controls.Add(switchbar);
                    break;
                case DockStyle.Right:
                    toolStripPanelRight.Controls.Add(switchbar);
                    break;
                case DockStyle.Bottom:
                    toolStripPanelBottom.Controls.Add(switchbar);
                    break;
                default:
                    toolStripPanelTop.Controls.Add(switchbar);
                    break;
            }

            switch (Toolbar.MetaToolbarDockStyle)
            {
                case DockStyle.Left:
                    toolStripPanelLeft.Controls.Add(toolbar);
                    break;
                case DockStyle.Right:
                    toolStripPanelRight.Controls.Add(toolbar);
                    break;
                case DockStyle.Bottom:
                    toolStripPanelBottom.Controls.Add(toolbar);
                    break;
                default:
                    toolStripPanelTop.Controls.Add(toolbar);
                    break;
            }

            switch (Menubar.MetaMenubarDockSide)
            {
                case DockStyle.Left:
                    toolStripPanelLeft.Controls.Add(menubar);
                    break;
                case DockStyle.Right:
                    toolStripPanelRight.Controls.Add(menubar);
                    break;
                case DockStyle.Bottom:
                    toolStripPanelBottom.Controls.Add(menubar);
                    break;
                default:
                    toolStripPanelTop.Controls.Add(menubar);
                    break;
            }

            switch (Statusbar.MetaStatusbarDockStyle)
            {
                case DockStyle.Left:
                    toolStripPanelLeft.Controls.Add(statusbar);
                    break;
                case DockStyle.Right:
                    toolStripPanelRight.Controls.Add(statusbar);
                    break;
                case DockStyle.Bottom:
                    toolStripPanelBottom.Controls.Add(statusbar);
                    break;
                default:
                    toolStripPanelTop.Controls.Add(statusbar);
                    break;
            }

            // Padding is updated for the menubar, toolbar and switchbar, but not for the
            // statusbar. Layout resumes only after every bar is in place, so each panel lays out
            // once.
            Options.Options.ToggleToolbars();
            General.UpdatePadding(menubar, Menubar.MetaMenubarDockSide);
            General.UpdatePadding(toolbar, Toolbar.MetaToolbarDockStyle);
            General.UpdatePadding(switchbar, Switchbar.MetaSwitchbarDockSide);
            toolStripPanelBottom.ResumeLayout();
            toolStripPanelTop.ResumeLayout();
            toolStripPanelRight.ResumeLayout();
            toolStripPanelLeft.ResumeLayout();
            toolStripPanelTop.ControlAdded += DockBarChanged;
            toolStripPanelBottom.ControlAdded += DockBarChanged;
            toolStripPanelLeft.ControlAdded += DockBarChanged;
            toolStripPanelRight.ControlAdded += DockBarChanged;
        }
    }
}
