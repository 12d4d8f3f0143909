/*
 * Handles the main window's events: it paints the MDI background, runs startup when the form is
 * first shown, tears resources down on close, reacts to tray-icon clicks and power suspend/resume,
 * and drives the periodic timers. OnShown loads the server list, decides whether to auto-connect
 * or show a picker, loads plugins, runs scripted START events, then connects the gathered servers.
 * On Suspend, SystemEventsPowerModeChanged records the connected server names in resumeServers,
 * and the Resume branch reconnects and clears them. The timer handlers share state across ticks:
 * dayChanged for the day-change notice, the previous byte counters for bandwidth, and
 * taskbarNotifiers for the popups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Core;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.IRC.Identd;
using ZensaLix.IRC.DCC;
using Microsoft.Win32;
using ZensaLix.MediaPlayers;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.Plugins;
using Dcc = ZensaLix.IRC.DCC.Dcc;
using Sysinfo = ZensaLix.Utils.Sysinfo;

namespace ZensaLix.GUI
{
    #region MainForm
    internal sealed partial class MainForm : DarkModeForm
    {
        #region MDI Control
        /// <summary>
        /// Paints the MDI client area from the scaled background image through a double buffer, so
        /// the image is drawn off-screen and copied to the screen in one step.
        /// </summary>
        private void MdiClientOnPaint(object sender, PaintEventArgs e)
        {
            // Skips painting when the client is collapsed to under 2 pixels in either direction,
            // or when the buffer or the scaled image does not exist yet.
            if (mdiClient.Width < 2 || mdiClient.Height < 2 || bufferedGraphics == null || bufferedGraphics.Graphics == null || Backgrounds.ScaledMainBackgroundImage == null)
                return;
            // Errors while drawing into the buffer are swallowed, but Render below still runs and
            // copies whatever the buffer already holds.
            try
            {
                bufferedGraphics.Graphics.Clear(mdiClient.BackColor);
                bufferedGraphics.Graphics.DrawImageUnscaled(Backgrounds.ScaledMainBackgroundImage, 0, 0);
            }
            catch { }
            bufferedGraphics.Render(e.Graphics);
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Releases global resources in a fixed order during shutdown. The whole sequence sits in
        /// one try, so an exception in a step without its own try/catch skips every later step; the
        /// message is then written with Tools.SDebug.
        /// </summary>
        private void CleanUp()
        {
            try
            {
                Tools.SDebug("Closing step 8");

                //Unregister all hotkeys
                GlobalHotkeys.UnregisterAll();

                Tools.SDebug("Closing step 9");

                //Clear all fonts
                Fonts.ClearFonts();

                Tools.SDebug("Closing step 10");

                // SpellCheck is disposed only when it was installed, and a failure here does not
                // abort the remaining cleanup steps.
                try
                {
                    if (Options.Options.SpellCheckInstalled)
                        SpellCheck.Dispose();
                }
                catch
                {
                }

                Tools.SDebug("Closing step 11");

                //Unregister the DDE
                if (ZensaLix.IRC.Scripting.Classes.Dde.Registered)
                {
                    ZensaLix.IRC.Scripting.Classes.Dde.UnRegisterDde();
                }

                Tools.SDebug("Closing step 12");

                //Unregister the event handler
                SystemEvents.PowerModeChanged -= SystemEventsPowerModeChanged;

                //Clear the tray icon
                try
                {
                    // The icon is hidden before disposal, its Icon handle is released and nulled,
                    // and the field is cleared so later code sees no tray icon.
                    if (notifyIcon != null)
                    {
                        try
                        {
                            notifyIcon.Visible = false;
                        }
                        catch
                        {
                        }
                        //Dispose the icon and set it to null
                        if(notifyIcon.Icon != null)
                        {
                            notifyIcon.Icon.Dispose();
                            notifyIcon.Icon = null;
                        }
                        notifyIcon.Dispose();
                        notifyIcon = null;
                    }
                }
                catch (System.Exception)
                {
                } //Silent

                Tools.SDebug("Closing step 13");

                //De-Initiliaze all events
                IrcClient.DeEvents();

                Tools.SDebug("Closing step 14");

                //Close all plugins
                PluginControl.ClosePlugins();

                Tools.SDebug("Closing step 15");

                //Stop identd if still running
                if (Identd.IsRunning())
                {
                    Identd.Stop();
                }

                //Upnp removal
                Upnp.Clear();

                Tools.SDebug("Closing step 16");
                //Stop and dispose timers
                string[] timers = new string[ScriptTimers.Timers.Count];
                ScriptTimers.Timers.Keys.CopyTo(timers, 0);

                foreach (string t in timers)
                {
                    if (ScriptTimers.Timers.ContainsKey(t))
                    {
                        ScriptTimers.Timers[t].Dispose();
                    }
                }
                ScriptTimers.Timers.Clear();

                Tools.SDebug("Closing step 17");

                if (serverTimer != null)
                {
                    serverTimer.Stop();
                    serverTimer.Dispose();
                }

                Tools.SDebug("Closing step 18");

                if (nickColorTimer != null)
                {
                    nickColorTimer.Stop();
                    nickColorTimer.Dispose();
                }

                Tools.SDebug("Closing step 19");

                if (flashingTimer != null)
                {
                    flashingTimer.Stop();
                    flashingTimer.Dispose();
                }

                Tools.SDebug("Closing step 20");

                if (workTimer != null)
                {
                    workTimer.Stop();
                    workTimer.Dispose();
                }

                Tools.SDebug("Closing step 21");
                
                if (bandWidth != null)
                {
                    bandWidth.Stop();
                    bandWidth.Dispose();
                }

                Tools.SDebug("Closing step 22");

                // The logging order matters: old files are cleared, buffered lines are flushed,
                // and only then are the file locks released.
                Logging.ClearOldFiles();
                Logging.WriteBuffer();
                Logging.UnlockAllFiles();

                UserAccessLevels.WriteUsers();

                Tools.SDebug("Closing step 23");

                if (checkFullscreen != null)
                {
                    checkFullscreen.Stop();
                    checkFullscreen.Dispose();
                }

                Tools.SDebug("Closing step 24");
                
                if (serverTimer != null)
                {
                    serverTimer.Stop();
                    serverTimer.Dispose();
                }

                Tools.SDebug("Closing step 25");

                if (ircCore != null) ircCore.Dispose();

                Tools.SDebug("Closing step 26");

                //Clear the buffered graphics
                if (bufferedGraphics != null)
                {
                    try
                    {
                        // The buffered graphics are disposed before the context that created them.
                        bufferedGraphics.Dispose();
                    }
                    catch
                    {
                    }
                }

                Tools.SDebug("Closing step 27");

                //Dispose the buffer context
                if (bufferedGraphicsContext != null)
                {
                    try
                    {
                        bufferedGraphicsContext.Dispose();
                    }
                    catch
                    {
                    }
                }

                //Cleanup/Unload external music players
                try
                {
                    NowPlaying.CleanUp();
                }
                catch
                { }

                Tools.SDebug("Closing step 28");

                //Toasts need to stop
                Toasts.ToastManager.UseToasts = false;

                Tools.SDebug("Closing step 29");
            }
            catch (System.Exception ex)
            {
                Tools.SDebug("CleanUp: " + ex.Message);
            }

            Tools.SDebug("All ok, closing");
        }
        #endregion

        /// <summary>
        /// Keeps popup notifiers out of the way of full-screen applications. It stops its own timer
        /// once no notifiers remain, so it stops costing anything when no popups are open.
        /// </summary>
        private void CheckFullscreenTick(object sender, EventArgs e)
        {
            if (taskbarNotifiers.Count == 0)
            {
                checkFullscreen.Stop();
                return;
            }
            // Fullscreen state is read once per tick. Visible popups are hidden while something is
            // full-screen, and hidden ones are shown again once it is not; popups already in the
            // right state are left alone.
            bool fullScreen = Sysinfo.IsFullscreen();
            for (int i = 0; i < taskbarNotifiers.Count; i++)
            {
                if (taskbarNotifiers[i].Visible && fullScreen)
                    taskbarNotifiers[i].Hide();
                else if (!taskbarNotifiers[i].Visible && !fullScreen)
                    taskbarNotifiers[i].SetVisible();
            }
        }

        #region On Shown (or connect)
        /// <summary>
        /// Runs the startup sequence once the form is first shown. Its order matters: menu and
        /// options first, then the server list, the connect decision, plugins, scripted START
        /// events, the actual connects, the toolbars, and finally the modal quick-connect dialog.
        /// </summary>
        private void OnShown(object sender, EventArgs e)
        {
            //Initialise the menustrip from options
            CreateMenu();
            
            if (ZensaLix.Options.General.AlwaysOnTop)
                TopMost = ZensaLix.Options.General.AlwaysOnTop;

            //Display server list
            if (ServerOptions.UseNewServerlist)
            {
                // If the network list cannot be loaded, the application is shut down completely
                // instead of continuing without networks.
                if (!Networks.LoadNetworks(true))
                {
                    IsClosing = true;
                    Application.Exit();
                    Environment.Exit(0);
                    return;
                }

                if (ZensaLix.Options.Options.OpenServerList)
                    OpenServerList(this, EventArgs.Empty);
            }
            else
            {
                Servers.CheckServerList();

                if (ZensaLix.Options.Options.AutoOpenServerList)
                    OpenServerList(this, EventArgs.Empty);
            }

            //Open Rawlog
            if (ZensaLix.Options.Options.AutoRawlog)
                OpenRawLog(this, EventArgs.Empty);

            //Update tray icon text
            UpdateNotifyIconText();

            //Add listening ports
            dockManager.AddMonitorDocks();

            //Determine if we connect the servers immediately, wait, or show the quickconnect
            List<Server> toConnect = new List<Server>();

            // The && binds tighter than ||, so this is true when auto-connect is blocked, or when
            // auto-connect is off and the quick-connect dialog is enabled. For example,
            // AutoConnect=false with ShowQuickConnect=true opens the server window, and the same
            // dialog is shown again at the end of this method.
            if (!ZensaLix.Options.Options.AutoConnect && ZensaLix.GUI.QuickConnect.ShowQuickConnect || ZensaLix.Options.Options.BlockAutoConnect)
            {
                OpenServerWin();
            }
            else
            {
                // This branch is reached with BlockAutoConnect false. It auto-connects when
                // AutoConnect is true; otherwise (AutoConnect false and ShowQuickConnect false)
                // only the server window is opened.
                if (ZensaLix.Options.Options.AutoConnect && !ZensaLix.Options.Options.BlockAutoConnect)
                {
                    //Check the command line for a server
                    //We add this first
                    Server tc = LoadFromArgs(Environment.CommandLine, false);
                    // A server given on the command line goes first in toConnect, ahead of any
                    // saved networks.
                    if (tc != null)
                        toConnect.Add(tc);

                    if (ServerOptions.UseNewServerlist)
                    {
                        for (int i = 0; i < Networks.SavedNetworks.Count; i++)
                        {
                            if (!Networks.SavedNetworks[i].AutoConnect)
                                continue;

                            // Each saved network flagged AutoConnect produces a Server. Null
                            // results and entries already in the list are skipped, so a network
                            // matching the command-line server is not connected twice.
                            tc = Networks.Connect(Networks.SavedNetworks[i], string.Empty, false);

                            if (tc != null && !toConnect.Contains(tc))
                                toConnect.Add(tc);
                        }
                    }
                    else
                        Servers.LoadServers(toConnect);
                }
                else
                    OpenServerWin();
            }

            // Minimizing at startup only happens in the auto-connect case, with the same condition
            // as above. With minimize-to-tray, the tray icon is shown before the form hides so the
            // app stays reachable.
            if (ZensaLix.Options.General.StartMinimized)
                if (!ZensaLix.Options.Options.AutoConnect && ZensaLix.GUI.QuickConnect.ShowQuickConnect || ZensaLix.Options.Options.BlockAutoConnect)
                {
                    // nothing to do
                }
                else
                    if (!ZensaLix.Options.Options.BlockAutoConnect)
                    {
                        WindowState = FormWindowState.Minimized;
                        if (TrayIconOptions.MinimizeToTray)
                        {
                            try
                            {
                                notifyIcon.Visible = true;
                            }
                            catch
                            {
                            }
                            Hide();
                        }
                    }

            // The selected window is captured once here. Its server and name become the context
            // passed to every startup script event below, or null and empty when no window is
            // selected.
            FormWindow fw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);

            //Initiliaze and Load plugins
            if (Directory.Exists(Files.Combine(Program.ConfDir, "Plugins")))
            {
                // Plugins are initialized only when the Plugins folder exists under the config
                // directory, and they are told the application started immediately afterwards.
                InitializePlugins();
                PluginControl.PluginHostv2.SendApplicationStarted();
            }

            //Scripting Events
            if (Scripting.Events)
            {
                //RunCommandStart
                for (int i = 0; i < RunCmdStart.Count; i++)
                {
                    // Each RunCmdStart entry is parsed into a fresh anonymous CoreScript and run
                    // with event id 0, an empty event name and $starting set to 1.
                    Dictionary<string, string> identifierString = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "$starting", "1" } };
                    CoreScript cs = new CoreScript(string.Empty);
                    Parser.Parse(cs, RunCmdStart[i]);
                    Scripting.OnEvent(new Script(cs), string.Empty, 0, string.Empty, null, null, fw == null ? null : fw.Server, fw == null ? string.Empty : fw.Name, new string[0], new string[0], new string[0], new string[0], new string[0], new string[0], identifierString,
                        new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                }
                //Events
                string userHost = QuickConnect.Nick + "!*@*";
                string prevName = string.Empty;
                // Only START events are run here. After one event from a script file has run,
                // further consecutive entries with the same FullPath are skipped, and events whose
                // group check or access-level check against the nick!*@* mask fails are ignored.
                for (int i = 0; i < Scripting.OnEvents.Count; i++)
                {
                    CoreScript cs = Scripting.OnEvents[i];
                    if (Strings.Compare(prevName, cs.FullPath, true)) continue;
                    if (cs.TriggerParams == null || !Strings.Compare(cs.TriggerParams[1], "START", true) || !Grouping.CheckGroup(cs)) continue;
                    string accessLevel;
                    if (!UserAccessLevels.CheckAccessLevel(cs.TriggerParams[0], userHost, out accessLevel)) continue;
                    prevName = cs.FullPath;
                    // $clevel is the trigger's level with leading '+' characters removed, so a
                    // level of "+5" becomes "5"; $ulevel is the level reported by
                    // CheckAccessLevel.
                    Dictionary<string, string> identifierString = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "$starting", "1" }, { "$ulevel", accessLevel }, { "$clevel", cs.TriggerParams[0].TrimStart('+') } };
                    // The event id increments normally but stops at long.MaxValue - 1 so ++ never
                    // overflows; from then on 0 is passed as the id.
                    Scripting.OnEvent(new Script(cs), "START", Scripting.EventId == long.MaxValue - 1 ? 0 : ++Scripting.EventId, string.Empty, null, null, fw == null ? null : fw.Server, fw == null ? string.Empty : fw.Name, new string[0], new string[0], new string[0], new string[0], new string[0], new string[0], identifierString,
                        new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                }
            }

            //Connect the servers we have from commandline or servers.ini
            for (int i = 0; i < toConnect.Count; i++)
            {
                // Servers are connected only after plugins and START scripts have run.
                toConnect[i].Connect();
            }

            Options.Options.ToggleToolbars();

            #region fix layout
            // Somehow, despite Visible, too early Invalidate skips some drawings
            // Many controls resize themselves after this point without a 'Load' event
            // When adding a 'Load' event, some controls load unsized

            InvalidateToolbars();
            #endregion

            //If we're not automatically connecting show the quickconnect
            if (!ZensaLix.Options.Options.AutoConnect && ZensaLix.GUI.QuickConnect.ShowQuickConnect || ZensaLix.Options.Options.BlockAutoConnect)
            {
                // The quick-connect instance is reused if one exists and shown modally over the
                // main form, so OnShown does not return until the dialog closes.
                if (quickConnect == null)
                    quickConnect = new QuickConnect();
                quickConnect.ShowDialog(Options.Options.MainForm);
            }
        }

        //Load reset toolbars
        private void Setbars()
        {
            // Iterates over a copy of FormDocks, so undocking does not change the dictionary being
            // enumerated; every dock marked Enabled is undocked.
            SetToolbars();
            Dictionary<Tab, DockManager.FormStruct> docks = new Dictionary<Tab, DockManager.FormStruct>(dockManager.FormDocks);

            foreach (Tab t in docks.Keys)
            {
                if (docks[t].Enabled)
                    dockManager.Undock(t);
            }
            //Makes all windows align fine whilst loading
            DockManager.IsLoaded = true;
        }
        #endregion

        #region notifyicon events
        /// <summary>
        /// Double-clicking toggles the main window only in double-click mode; right-button events
        /// and single-click mode are ignored here.
        /// </summary>
        private void NotifyIconOnDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right) return;
            if (ZensaLix.Options.TrayIconOptions.UseSingleClickTray) return;
            MainFormToggleDisplay(sender, e);
        }

        /// <summary>
        /// In single-click mode a left click toggles the window. In double-click mode, a single
        /// click only brings the window forward when it is visible and not minimized, leaving the
        /// toggle to NotifyIconOnDoubleClick.
        /// </summary>
        private void NotifyIconOnClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right) return;
            if (!ZensaLix.Options.TrayIconOptions.UseSingleClickTray)
            {
                if (e.Clicks < 2)
                {
                    if (WindowState != FormWindowState.Minimized)
                        if (Visible)
                            Activate();
                }
                    
                return;
            }
            MainFormToggleDisplay(sender, e);
        }
        #endregion

        #region other events
        /// <summary>
        /// Suspend and Resume work as a pair through resumeServers: Suspend records the names of
        /// connected or connecting servers (when AutoResume is on) and then disconnects everything,
        /// and Resume reconnects exactly those names and empties the list.
        /// </summary>
        private void SystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:

                    Tools.SDebug("Resuming all servers");
                    // Resets the global idle reference to now, so time spent suspended does not
                    // count as idle time.
                    IRC.Away.Away.GlobalIdleTime = DateTime.UtcNow;

                    PluginControl.PluginHostv2.SendOnApplicationHostWoken();

                    if (Scripting.Events)
                    {
                        //OnEvent
                        FormWindow fw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                        // Scripts are matched against the current window's server nick, or the
                        // quick-connect nick when no server window is selected, as a nick!*@*
                        // mask.
                        string userHost = (fw == null || fw.Server == null ? QuickConnect.Nick : fw.Server.Nick) + "!*@*";
                        string prevName = string.Empty;
                        for (int i = 0; i < Scripting.OnEvents.Count; i++)
                        {
                            CoreScript cs = Scripting.OnEvents[i];
                            if (Strings.Compare(prevName, cs.FullPath, true)) continue;
                            // Same selection as the START loop: one RESUME event per consecutive
                            // script file, subject to the group and access-level checks. Unlike
                            // START, these events get no window context and only an empty $halted
                            // identifier.
                            if (cs.TriggerParams == null || !Strings.Compare(cs.TriggerParams[1], "RESUME", true) || !Grouping.CheckGroup(cs)) continue;
                            string accessLevel;
                            if (!UserAccessLevels.CheckAccessLevel(cs.TriggerParams[0], userHost, out accessLevel)) continue;
                            prevName = cs.FullPath;
                            Dictionary<string, string> identifierString = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "$halted", string.Empty } };
                            Scripting.OnEvent(new Script(cs), "RESUME", Scripting.EventId == long.MaxValue - 1 ? 0 : ++Scripting.EventId, string.Empty, null, null, null, string.Empty, new string[0], new string[0], new string[0], new string[0], new string[0], new string[0], identifierString,
                                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                        }
                    }

                    //Restart servers
                    foreach (string server in resumeServers)
                    {
                        ircCore.Reconnect(server);
                    }
                    resumeServers.Clear();

                    break;
                case PowerModes.Suspend:
                    // The list is cleared first so names left from an earlier suspend are not
                    // reconnected twice.
                    resumeServers.Clear();
                    if (ServerOptions.AutoResume)
                    {
                        foreach (Server s in ircCore.Servers.Values)
                        {
                            // Servers that are only connecting count too, so an interrupted
                            // connection attempt is retried on resume.
                            if (s.IsConnected || s.IsConnecting)
                                resumeServers.Add(s.Name);
                        }
                    }
                    Tools.SDebug("Suspending all servers");

                    PluginControl.PluginHostv2.SendOnApplicationHostSuspended();

                    if (Scripting.Events)
                    {
                        //OnEvent
                        FormWindow fw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                        string userHost = (fw == null || fw.Server == null ? QuickConnect.Nick : fw.Server.Nick) + "!*@*";
                        string prevName = string.Empty;
                        for (int i = 0; i < Scripting.OnEvents.Count; i++)
                        {
                            CoreScript cs = Scripting.OnEvents[i];
                            if (Strings.Compare(prevName, cs.FullPath, true)) continue;
                            // SUSPEND scripts run before DisconnectAll, while the servers are
                            // still connected.
                            if (cs.TriggerParams == null || !Strings.Compare(cs.TriggerParams[1], "SUSPEND", true) || !Grouping.CheckGroup(cs)) continue;
                            string accessLevel;
                            if (!UserAccessLevels.CheckAccessLevel(cs.TriggerParams[0], userHost, out accessLevel)) continue;
                            prevName = cs.FullPath;
                            Dictionary<string, string> identifierString = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "$halted", string.Empty } };
                            Scripting.OnEvent(new Script(cs), "SUSPEND", Scripting.EventId == long.MaxValue - 1 ? 0 : ++Scripting.EventId, string.Empty, null, null, null, string.Empty, new string[0], new string[0], new string[0], new string[0], new string[0], new string[0], identifierString,
                                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                        }
                    }

                    //Disconnect servers - leave queries
                    DisconnectAll(this, EventArgs.Empty);

                    break;
            }
        }

        /// <summary>
        /// Writes a server debug line to the debug output and, when extra debugging is on for that
        /// server, to its debug window.
        /// </summary>
        private void IRCCore_OnDebug(object sender,
                                     IRC.Core.ServerEventArgs.DebugEventArgs e)
        {
            // When its closing WindowControl.Dispose() is done, so we don't want to stop new events from adding windows after this.
            if (IsClosing) return;
            // Events raised off the UI thread are sent to the UI thread with a blocking Invoke
            // that calls this method again, and the second call then runs the body.
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(() => IRCCore_OnDebug(sender, e)));
                return;
            }

            Tools.SDebug(e.Server.HostTarget + " - " + e.Line);
            if (e.Server.Debug != null && e.Server.Debug.ExtraDebug)
            {
                WriteDebug(e.Server, "-- " + e.Line, false);
            }
        }

        /// <summary>
        /// Performs the once-per-tick housekeeping: it updates popup countdowns, the auto-hide of
        /// the pinned dock popup, log and user-file flushing, DCC progress, the clock button and
        /// expiring variables. It also emits the day-change notice when the calendar day differs
        /// from the last one seen.
        /// </summary>
        private void WorkTimerOnTick(object sender, EventArgs eventArgs)
        {
            //Taskbar notifier (Popups)
            for (int i = 0; i < taskbarNotifiers.Count; i++)
            {
                taskbarNotifiers[i].DrawTimeRemaining(null);
            }

            if (DockManager.PopupPinnedForm != null)
            {
                bool containsMouse = false;

                // Try to get mouse out before control collection is altered
                for (int i = 0; i < DockManager.PopupPinnedForm.Controls.Count; i++)
                {
                    // A 5x5 rectangle at the cursor, in form coordinates, that touches the client
                    // area counts as the mouse being inside. The loop body repeats the same test
                    // once per child control, so a form with no controls is treated as not
                    // containing the mouse.
                    Point point =
                        DockManager.PopupPinnedForm.PointToClient(
                            Control.MousePosition);
                    Rectangle rectangle = new Rectangle(point.X, point.Y, 5, 5);

                    if (rectangle.IntersectsWith(
                        DockManager.PopupPinnedForm.ClientRectangle))
                        containsMouse = true;
                }

                // The pinned popup's own timer runs only while the mouse is away from it, and it
                // is stopped as soon as the mouse comes back.
                if (!containsMouse)
                {
                    DockManager.PopupPinnedForm.Timer.Start();
                }
                else
                {
                    DockManager.PopupPinnedForm.Timer.Stop();
                }
            }

            //Check if we have any logs to write (Buffered logging)
            Logging.WriteBuffer();

            //Update Global User file
            UserAccessLevels.WriteUsers();

            Dcc.UpdateProgress();
            
            //Update the clockbar
            if (toolbar.Items.Contains(toolbar.Tsb25))
                toolbar.Tsb25.Text = Date.FormatTime(true, "%HH:%ii:%ss", DateTime.Now);

            UserVariables.Adjust();
            HashTables.Adjust();
            Options.Options.AdjustIgnore();

            // Only the day-of-month is compared, which is enough to catch each midnight. For
            // example, day 31 followed by day 1 also differs.
            if (DateTime.Now.Day == dayChanged.Day) return;

            dayChanged = DateTime.Now;

            // dayChanged is updated before this check, so when all three day-change options are
            // off the notice is skipped for the whole day rather than retried on every tick.
            if (!Messages.DayChanged && !DockManager.ServerDayChanged && !DockManager.ChannelDayChanged)
                return;

            // Builds the text from the current culture as the day name, the day number, the first
            // three characters of the month name and the year, for example "Monday, 3. Jun"
            // followed by the year.
            string friendlyTime = string.Format("{0}, {1}. {2} {3}",
                                                currentCulture.DateTimeFormat.GetDayName(DateTime.Now.DayOfWeek),
                                                DateTime.Now.Day,
                                                Strings.SafeSubstring(currentCulture.DateTimeFormat.GetMonthName(DateTime.Now.Month), 0, 3),
                                                DateTime.Now.Year);

            string message = string.Format(Language.DayChangedTo0, friendlyTime);

            if (Messages.DayChanged)
            {
                foreach (FormWindow fw in WindowControl.Windows)
                {
                    // The notice goes only to channel, server, private and chat windows, and a
                    // failure in one window does not stop the others.
                    if (fw.WindowType != WindowType.Channel && fw.WindowType != WindowType.Server &&
                        fw.WindowType != WindowType.Private && fw.WindowType != WindowType.Chat) continue;
                    try
                    {
                        Scripting.ClientMessage(message, fw.Name, true);
                    }
                    catch
                    {
                    }
                }
            }

            string time = string.Concat(DockManager.ServerTimestamp ? Date.FormatTime(DockManager.ServerTimestamp, Messages.TimeFormat, DateTime.Now) : string.Empty, '\uE210'.ToString(), '\uE210'.ToString());

            if (DockManager.ServerDayChanged)
                Options.Options.MainForm.DockManager.AddServerMessage(time, message, string.Empty,
                                                                      (short)
                                                                      ColorOptions.GetEventColor(EventNameColors.Client),
                                                                      -1);
            if (DockManager.ChannelDayChanged)
                Options.Options.MainForm.DockManager.AddChannelMessage(time,
                                                                       message,
                                                                       string.Empty,
                                                                       string.Empty,
                                                                       string.Empty,
                                                                       string.Empty,
                                                                       (short)
                                                                       ColorOptions.GetEventColor(
                                                                           EventNameColors.Client), -1);
        }

        /// <summary>
        /// Computes the bytes sent and received since the previous tick on the chosen network
        /// interface and shows them in the status bar.
        /// </summary>
        private void BandwidthOnTick(object sender, EventArgs eventArgs)
        {
            try
            {
                //Bandwidth testing
                long netBandIn = 0;
                long netBandOut = 0;
                if (Sysinfo.BandwidthInterface != null)
                {
                    IPv4InterfaceStatistics interfaceStatistics = Sysinfo.BandwidthInterface.GetIPv4Statistics();

                    // The first run only records the counters as a baseline. Later ticks subtract
                    // the previous totals; for example, 1,050,000 bytes received now against
                    // 1,000,000 before gives a BandwidthDown of 50,000.
                    if (Sysinfo.FirstRunBandwidth)
                    {
                        netBandIn = interfaceStatistics.BytesReceived;
                        netBandOut = interfaceStatistics.BytesSent;
                        Sysinfo.FirstRunBandwidth = false;
                    }
                    else
                    {
                        netBandIn = interfaceStatistics.BytesReceived;
                        netBandOut = interfaceStatistics.BytesSent;

                        Sysinfo.BandwidthUp = netBandOut - Options.Options.PrevBandwidthUp;
                        Sysinfo.BandwidthDown = netBandIn - Options.Options.PrevBandwidthDown;
                    }
                }
                // The current totals are stored as the next baseline. When no interface is
                // selected, both are stored as 0 and the Sysinfo rates keep their last values.
                Options.Options.PrevBandwidthDown = netBandIn;
                Options.Options.PrevBandwidthUp = netBandOut;

                //Update the bandwidth label
                if (Statusbar.MetaShowStatusbar && statusbar.BandwidthLabel.Visible)
                {
                    // The label and tooltip are updated only when the status bar and its bandwidth
                    // label are shown; the tooltip adds the raw byte counts next to the readable
                    // text.
                    string byteSDown = Strings.BytesToReadable(Sysinfo.BandwidthDown, true, true);
                    string byteSUp = Strings.BytesToReadable(Sysinfo.BandwidthUp, true, true);
                    statusbar.SetBandwidthText(string.Format(Language.DownSUpS, byteSDown, byteSUp));
                    statusbar.BandwidthLabel.ToolTipText = string.Format(Language.DownSSBytesUpSSBytes, byteSDown,
                                                                         Sysinfo.BandwidthDown, byteSUp,
                                                                         Sysinfo.BandwidthUp);
                }
            }
            catch (System.Exception ex)
            {
                Tools.SDebug(string.Format("Bandwidth_tick: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Toggles the flash phase of each flashing window when icon or text flashing is enabled,
        /// then repaints the switchbar and treebar so the phase shows up.
        /// </summary>
        private void FlashingTimerTick(object sender, EventArgs e)
        {
            foreach (FormWindow f in WindowControl.Windows)
            {
                if (!f.IsFlashing) continue;
                if (!WindowOptions.FlashIcons && !Highlights.FlashText) continue;
                f.FlashOn = !f.FlashOn;
            }

            //Only if we have to
            if (WindowOptions.FlashIcons || Highlights.FlashText)
            {
                switchbar.Invalidate();
                dockManager.Treebar.Invalidate();
            }

            //Animated notifyicon
            if (!animateIcon) return;
            // Alternates the tray icon between the black variant and the main icon on each tick
            // while animation is on, creating a new Icon at the system small-icon size each time.
            animateIconBlack = !animateIconBlack;
            notifyIcon.Icon = new Icon(!animateIconBlack ? Resources.ZensaLix4_black : Options.Icons.MainIcon, SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height);
        }
        #endregion

    }
    #endregion
}
