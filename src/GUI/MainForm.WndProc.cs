/*
 * Handles the main window's Windows messages and form overrides, and turns them into application
 * actions: close confirmation, activation tracking, tray hiding, restoring and locking, global
 * hotkeys, media-player notifications and data passed in from other processes. WndProc first runs
 * a set of independent message checks and then a main switch, so several checks can act on one
 * message before its default path reaches base.WndProc. The form's flags isActive, blockActivate,
 * appActive, lastFormState and isConfirmingClose carry state between messages and the other
 * handlers. Closing runs ConfirmClose, then CloseAllForms, and finally SaveOnExit. Script events
 * and aliases get their inputs from the currently selected window.
 */
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.Utils;
using ZensaLix.EventHandlers;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Away;
using ZensaLix.IRC.DCC;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.MediaPlayers;
using ZensaLix.Options;
using static ZensaLix.Plugins.PluginControl;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Timers.Timer;
using ModesStruct = ZensaLix.IRC.Core.ModeParser.ModesStruct;
using Dcc = ZensaLix.IRC.DCC.Dcc;
using Shortcuts = ZensaLix.IRC.Scripting.Shortcuts;
using Sysinfo = ZensaLix.Utils.Sysinfo;


namespace ZensaLix.GUI
{
    internal sealed partial class MainForm : DarkModeForm
    {
        /// <summary>
        /// Decides whether the application may close. It counts servers that are connected,
        /// connecting or reconnecting, and DCC transfers that are connected. It asks the user only
        /// when the option is on and one of those counts is above zero; otherwise it closes the
        /// auxiliary forms straight away. It returns true only when all auxiliary forms actually
        /// closed.
        /// </summary>
        internal bool ConfirmClose()
        {
            // Guards against re-entry: while the quit dialog is showing, a second close request
            // returns false without opening another dialog.
            if (isConfirmingClose)
            {
                return false;
            }

            if (Options.General.AskForCloseApp)
            {
                var connectedServfers = 0;
                foreach (Server s in ircCore.Servers.Values)
                {
                    if (s.IsConnected || s.IsConnecting || s.IsReconnecting)
                    {
                        connectedServfers++;
                    }
                }

                var dccSends = 0;
                foreach (var dcc in Dcc.Threads)
                {
                    if (dcc.IsConnected)
                    {
                        dccSends++;
                    }
                }

                // With the option on but nothing active, the else branch closes the forms without
                // asking.
                if (connectedServfers > 0 || dccSends > 0)
                {
                    // The message is built in pieces. With 0 servers and 2 transfers it starts
                    // with a newline, which Trim removes before the dialog is shown.
                    var msg = string.Empty;
                    if (connectedServfers > 0)
                    {
                        msg += string.Format(Language.YouAreConnectedTo0Servers, connectedServfers);
                    }

                    if (dccSends > 0)
                    {
                        msg += Environment.NewLine + string.Format(Language.YouHave0DccTransfersInProgress, dccSends);
                    }

                    msg += Environment.NewLine + Environment.NewLine + Language.DoYouWantToQuiAdiIRCAnyway;

                    // The flag is set before the modal dialog and cleared on both exits, so a
                    // cancel or a failed CloseAllForms leaves it false and the method returns
                    // false.
                    isConfirmingClose = true;
                    if (RtlAwareBox.Show(msg.Trim(), Language.Quit, MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Warning) == DialogResult.OK)
                    {
                        if (CloseAllForms())
                        {
                            isConfirmingClose = false;
                            return true;
                        }
                    }

                    isConfirmingClose = false;
                }
                else
                {
                    return CloseAllForms();
                }
            }
            else
            {
                return CloseAllForms();
            }

            return false;
        }

        /// <summary>
        /// Reports whether the foreground window belongs to this process. It compares the owning
        /// process id with ProcessId, so focus on any of the app's own forms counts as active.
        /// </summary>
        internal static bool MainFormActive()
        {
            var foregroundWindow = NativeMethods.GetForegroundWindow();
            uint pid;
            NativeMethods.GetWindowThreadProcessId(foregroundWindow, out pid);
            return pid == ProcessId;
        }

        #region Overrides of Form

        /// <summary>
        /// Returns a fixed point for each pair of tool strip and dock edge. For Top, the status bar
        /// gets 0, the menubar 10000, the toolbar 20000 and the switchbar 30000, which gives the
        /// four strips distinct ranked offsets along that edge. Any other strip, or an edge such as
        /// Fill or None, yields Point.Empty.
        /// </summary>
        private Point GetToolbarLocation(ToolStrip toolStrip, DockStyle dockStyle)
        {
            if (toolStrip == statusbar)
            {
                switch (dockStyle)
                {
                    case DockStyle.Top:
                        return new Point(0, 0);
                    case DockStyle.Bottom:
                        return new Point(0, 30000);
                    case DockStyle.Left:
                        return new Point(0, 0);
                    case DockStyle.Right:
                        return new Point(30000, 0);
                }
            }
            else if (toolStrip == menubar)
            {
                switch (dockStyle)
                {

                    case DockStyle.Top:
                        return new Point(0, 10000);
                    case DockStyle.Bottom:
                        return new Point(0, 20000);
                    case DockStyle.Left:
                        return new Point(10000, 0);
                    case DockStyle.Right:
                        return new Point(20000, 0);
                }
            }
            else if (toolStrip == toolbar)
            {
                switch (dockStyle)
                {

                    case DockStyle.Top:
                        return new Point(0, 20000);
                    case DockStyle.Bottom:
                        return new Point(0, 10000);
                    case DockStyle.Left:
                        return new Point(20000, 0);
                    case DockStyle.Right:
                        return new Point(10000, 0);
                }
            }
            else if (toolStrip == switchbar)
            {
                switch (dockStyle)
                {
                    case DockStyle.Top:
                        return new Point(0, 30000);
                    case DockStyle.Bottom:
                        return new Point(0, 0);
                    case DockStyle.Left:
                        return new Point(30000, 0);
                    case DockStyle.Right:
                        return new Point(0, 0);
                }
            }

            return Point.Empty;
        }

        /// <summary>
        /// When the main background is drawn with transparency, it is recomputed on every move
        /// because it depends on where the window sits on screen.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (Options.Backgrounds.UseMainTransparency)
            {
                Options.Backgrounds.ResizeMainBackground();
            }
        }

        /// <summary>
        /// Several checks run before the main switch and do not return. Examples are the theme
        /// check, mouse focus, WM_ACTIVATE, the activation request and the callback message. A
        /// message they touch still falls through to the switch, where the default branch passes it
        /// to base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // ideally should be some sort of WM_SYSTEMTHEMECHANGED but it doesn't seem to work reliably
            if (m.Msg == NativeMethods.WM_WININICHANGE)
            {
                // PtrToStringAuto yields null when lParam is zero, and Equals then throws. The
                // empty catch absorbs this, so the theme check only runs for messages that carry
                // the setting name.
                try
                {
                    if (Marshal.PtrToStringAuto(m.LParam).Equals("ImmersiveColorSet", StringComparison.OrdinalIgnoreCase))
                    {
                        Sysinfo.GetDarkMode();
                    }
                }
                catch
                {
                    
                }
            }

            // http://stackoverflow.com/questions/16233372/webbrowser-control-in-wpf-aggregateexception-was-unhandled
            if (m.Msg == WindowsMessages.WM_ERASEBKGND)
            {
                // Exceptions from base handling are swallowed, and nothing
                // else runs for this message.
                try
                {
                    base.WndProc(ref m);
                }
                catch (Exception) { }
                return;
            }

            // this fixes occasional mouse issue where main background doesn't respond to clicking
            if (m.Msg == NativeMethods.WM_MOUSEACTIVATE && CanFocus && !isActive)
            {
                // Only when the form can take focus and is not already tracked as active, so
                // repeated mouse activations do not refocus it.
                Focus();
            }

            int signalParam;
            int signalCode;
            IntPtr wpr;
            // In WM_ACTIVATE, the low word of wParam is the activation state and the high word is
            // nonzero when the window is minimized. Both are split out here.
            if (m.Msg == NativeMethods.WM_ACTIVATE)
            {
                wpr = m.WParam;
                signalParam = wpr.ToInt32() & 0xffff;
                signalCode = wpr.ToInt32() >> 16;
                switch (signalParam)
                {
                    case NativeMethods.WA_INACTIVE:
                        isActive = false;
                        break;
                    case NativeMethods.WA_ACTIVE:
                        // Keyboard or programmatic activation while minimized, or with the
                        // minimized flag set, is treated as inactive and sets blockActivate, so
                        // RealActivate is skipped.
                        if (WindowState == FormWindowState.Minimized || signalCode > 0)
                        {
                            // prevent activate when tasktray double clicking etc
                            isActive = false;
                            blockActivate = true;
                        }
                        else
                        {
                            blockActivate = false;
                            isActive = true;

                            // Called when Activate from another window method #1
                            ResetSelectedWindow();
                            RealActivate();
                        }
                        break;
                    // Activation by mouse click always counts as real activation, even in cases
                    // where WA_ACTIVE would be blocked.
                    case NativeMethods.WA_CLICKACTIVE:
                        blockActivate = false;
                        isActive = true;

                        // Called when Activate from another window method #1
                        ResetSelectedWindow();
                        RealActivate();
                        break;
                }
            }
            else
            {
                // Every message other than WM_ACTIVATE clears blockActivate, so the flag lasts
                // only until the next message this form receives.
                blockActivate = false;
            }

            // The base handler runs first. The message is then handed to the script layer with the
            // currently selected window, and returning skips all further handling.
            if (m.Msg == NativeMethods.WM_USER + 200)
            {
                base.WndProc(ref m);
                ExternalMessage(WindowControl.GetFormWindow(WindowControl.SelectedWindow), ref m);
                return;
            }

            if (m.Msg == NativeMethods.WM_USER + 201)
            {
                base.WndProc(ref m);
                ExternalEvaluate(WindowControl.GetFormWindow(WindowControl.SelectedWindow), ref m);
                return;
            }

            if (m.Msg == NativeMethods.ZENSALIX_ACTIVATE && (int)m.WParam == Process.GetCurrentProcess().Id) // Called when next launched instance activates previous instance
            {
                // A hidden or minimized form is shown again before Activate, because activating a
                // hidden window would not bring it to the front.
                if (WindowState == FormWindowState.Minimized || !Visible)
                {
                    RealMainFormToggleDisplay(true, false);
                }

                Activate();
            }

            if (m.Msg == callBack) // Hide show window to alt-tab.
            {
                wpr = m.WParam;
                // Only a wParam of 2 is acted on. An lParam of 0 makes the form both topmost and
                // visible, and any other lParam clears both.
                if (wpr.ToInt32() == 2)
                {
                    wpr = m.LParam;
                    TopMost = wpr.ToInt32() == 0;
                    Visible = wpr.ToInt32() == 0;
                }

            }


            int i;

            switch (m.Msg)
            {
                case NativeMethods.WM_FONTCHANGE:
                    {
                        Sysinfo.LoadFonts();
                        base.WndProc(ref m);
                        break;
                    }

                case NativeMethods.WM_ACTIVATEAPP: 
                    {
                        // Tracks whether the application as a whole gained or lost focus, and
                        // fires plugin and script notifications only when that state changes.
                        var lastAppActive = appActive;
                        // m.WParam == 0 when inactive.
                        activateapp = m.WParam != IntPtr.Zero && MainFormActive();

                        appActive = activateapp;

                        base.WndProc(ref m);
                        if (appActive != lastAppActive)
                        {
                            var window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                            ZensaLix.Plugins.PluginControl.PluginHostv2.SendApplicationFocusChanged();
                            // The access-level check needs a user mask. It uses the selected
                            // window's server nick, or the quick-connect nick when there is no
                            // server, plus "!*@*".
                            var user = ((window != null && window.Server != null) ? window.Server.Nick : GUI.QuickConnect.Nick) + "!*@*";
                            var lastId = string.Empty;
                            if (Scripting.Events)
                            {
                                // Handlers are scanned in order. lastId skips an entry whose
                                // FullPath matches the one just fired, so consecutive APPACTIVE
                                // handlers from the same script file run only once per change.
                                for (i = 0; i < Scripting.OnEvents.Count; i++)
                                {
                                    var p = Scripting.OnEvents[i];
                                    if (!Utils.Strings.Compare(lastId, p.FullPath, true) &&
                                        p.TriggerParams != null &&
                                        Utils.Strings.Compare(p.TriggerParams[1], "APPACTIVE", true) &&
                                        Grouping.CheckGroup(p) &&
                                        UserAccessLevels.CheckAccessLevel(p.TriggerParams[0], user, out string ulevel)
                                    )
                                    {
                                        lastId = p.FullPath;
                                        var extra = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                        extra.Add("$halted", string.Empty);
                                        extra.Add("$ulevel", ulevel);
                                        // $clevel is the trigger level with its leading plus signs
                                        // removed, so "+5" becomes "5".
                                        extra.Add("$clevel", p.TriggerParams[0].TrimStart('+'));

                                        var script = new Script(p);
                                        // Each fired event advances the shared Scripting.EventId.
                                        // Once the counter reaches long.MaxValue - 1, the id
                                        // passed is 0 instead of overflowing.
                                        var eventId = Scripting.EventId != long.MaxValue - 1 ? ++Scripting.EventId : 0;

                                        Scripting.OnEvent(script, "APPACTIVE",
                                            eventId, string.Empty, null, null, (window != null) ? window.Server : null,
                                            (window != null) ? window.Name : string.Empty, new string[] { },
                                            new string[] { }, new string[] { }, new string[] { },
                                            new string[] { }, new string[] { }, extra, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(),
                                            new List<Scripting.Calias>(), new List<ModesStruct>(),
                                            null, null, false, true, string.Empty, false, string.Empty);
                                    }
                                }
                            }
                        }

                        break;
                    }
                case 0xA4: // WM_NCRBUTTONDOWN
                    // A right-button press on the caption reaches the default handler only while
                    // the menubar is shown. When it is hidden, the press is swallowed and the
                    // button-up case below shows the menu items instead.
                    if ((int) m.WParam == NativeMethods.HTCAPTION)
                    {
                        if (menubar.Visible)
                        {
                            base.WndProc(ref m);
                        }

                        break;
                    }

                    base.WndProc(ref m);
                    break;

                case 0xA5: // WM_NCRBUTTONUP
                    if ((int) m.WParam == NativeMethods.HTCAPTION)
                    {
                        {
                            // With the menubar hidden, its items are moved into a temporary
                            // context menu shown at the cursor. Adding a ToolStripItem to another
                            // strip takes it away from its old owner, so the Closing handler
                            // copies them back and re-adds them to the menubar.
                            if (!menubar.Visible)
                            {
                                var items = new ToolStripItem[menubar.Items.Count];
                                menubar.Items.CopyTo(items, 0);
                                var contextMenuStrip = new CustomContextMenu();
                                contextMenuStrip.Closing +=
                                    delegate (object a, ToolStripDropDownClosingEventArgs b)
                                {
                                    contextMenuStrip.Items.CopyTo(items, 0);
                                    foreach (ToolStripMenuItem item in items)
                                    {
                                        menubar.Items.Add(item);
                                    }
                                };
                                foreach (ToolStripMenuItem item in items)
                                {
                                    // Items that show only an image are left on the menubar and do
                                    // not appear in the popup.
                                    if (item.DisplayStyle != ToolStripItemDisplayStyle.Image)
                                    {
                                        contextMenuStrip.Items.Add(item);
                                    }
                                }

                                contextMenuStrip.Show(this, PointToClient(Cursor.Position));
                            }
                            else
                            {
                                base.WndProc(ref m);
                            }

                            break;
                        }
                    }
                    else base.WndProc(ref m);

                    break;
                
                case 0x3B9: // MM_MCINOTIFY
                    // lParam identifies the playing device and is mapped to a player id. SongEnd
                    // receives 8 when wParam is 1 and 1 for any other value, along with the device
                    // id.
                    string id = Sounds.GetPlayer((int) m.LParam);
                    if ((int)m.WParam == 1)
                        Sounds.SongEnd(id, 8, (int)m.LParam);
                    else
                    {
                        Sounds.SongEnd(id, 1, (int)m.LParam);
                    }
                    break;
                
                case NativeMethods.WM_ENDSESSION:
                case NativeMethods.WM_QUERYENDSESSION:
                    // IsClosing is set before base processing, so it is already true while the
                    // system's session-end handling runs on this form.
                    IsClosing = true;
                    base.WndProc(ref m);
                    break;

                case NativeMethods.WM_COPYDATA: //WWA or Winamp or foobar2k
                    IntPtr wparam = m.WParam;
                    i = wparam.ToInt32();

                    NativeMethods.Copydatastruct cds;
                    byte[] sarr;
                    string song;
                    // The wParam value selects the kind of payload. The first two values are
                    // handled only when the configured player setting is 2; both set Result to 1
                    // and return without calling base.
                    switch (i)
                    {
                        case 424242:
                            if (MediaPlayers.NowPlaying.MyMediaPlayer == 2)
                            {
                                var cdsf =
                                    (NativeMethods.Copydatastruct)
                                    Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.Copydatastruct));
                                if (cdsf.cbData > 0)
                                {
                                    byte[] arrf = new byte[cdsf.cbData];
                                    Marshal.Copy(cdsf.lpData, arrf, 0, cdsf.cbData);
                                    // This payload is decoded as UTF-16 text and handed to the
                                    // now-playing parser.
                                    string recvString = new string(Encoding.Unicode.GetChars(arrf));
                                    nowPlaying.ParseNowPlaying(recvString);
                                }
                            }

                            m.Result = (IntPtr)1;
                            return;

                        case 424243:
                            if (MediaPlayers.NowPlaying.MyMediaPlayer == 2)
                            {
                                // This value carries no text and clears the now-playing state by
                                // parsing an empty string.
                                nowPlaying.ParseNowPlaying(string.Empty);
                            }
                            m.Result = (IntPtr)1;
                            return;

                    }

                    // The payload is decoded as ASCII, the main form is shown, and the text is
                    // handled as if it had arrived as command-line arguments. An empty payload
                    // leaves Result at zero and does not call base.
                    if (i == 434343)
                    {
                        cds = (NativeMethods.Copydatastruct)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.Copydatastruct));
                        if (cds.cbData > 0)
                        {
                            sarr = new byte[cds.cbData];
                            Marshal.Copy(cds.lpData, sarr, 0, cds.cbData);
                            song = new string(Encoding.ASCII.GetChars(sarr));
                            RealMainFormToggleDisplay(true, false);
                            LoadFromArgs(song, true);
                            m.Result = (IntPtr)1;
                        }
                    }
                    else base.WndProc(ref m);

                    break;
                
                case 0x10: // WM_CLOSE
                    // With send-to-tray on exit, closing only hides the form. The MDI state is
                    // saved first unless the form is minimized, and base is never called, so the
                    // window is not destroyed.
                    if (Options.TrayIconOptions.SendToTrayOnExit)
                    {
                        if (WindowState != FormWindowState.Minimized)
                        {
                            SetMdiState();
                        }

                        RealMainFormToggleDisplay(false, true);
                        if (Visible) Hide();
                    }
                    else
                    {
                        if (ConfirmClose()) // don't switch to base.wndproc as we want to return false
                        {
                            // After confirmation the order matters: mark closing, disconnect every
                            // server, save settings, and only then let base handling destroy the
                            // window.
                            IsClosing = true;
                            if (ircCore != null)
                            {
                                ircCore.DisconnectAll(true, string.Empty);
                            }

                            SaveOnExit();
                            base.WndProc(ref m);
                        }
                    }

                    break;
                case NativeMethods.WM_HOTKEY:
                    
                    wparam = m.WParam;
                    i = wparam.ToInt32();

                    // A hotkey id equal to the form's HashCode toggles the main window's
                    // visibility. Any other id is looked up among the global hotkeys, and its
                    // command runs as an alias in the selected window.
                    if (i == HashCode)
                    {
                        MainFormToggleDisplay(this, EventArgs.Empty);
                    }
                    else
                    {
                        var g = GlobalHotkeys.FindGlobalKey(i);
                        if (g != null)
                        {
                            Scripting.ExecuteAlias(g.Command, WindowControl.SelectedWindow, null, 0, false, false, false);
                        }
                    }

                    base.WndProc(ref m);
                    break;

                default:
                    if (m.Msg == NativeMethods.WM_SYSCOMMAND)
                    {
                        try
                        {
                            wparam = m.WParam;
                            // The custom system-menu entry toggles always-on-top, and break skips
                            // base handling for it. The catch covers wParam values that do not fit
                            // in an int.
                            if (wparam.ToInt32() == Mymenu2)
                            {
                                ToggleAlwaysOnTop(this, EventArgs.Empty);
                                break;
                            }
                        }
                        catch
                        {

                        }

                        // Win32 uses the low four bits of a system command internally, so they are
                        // masked off before comparing with the SC_ values.
                        switch ((m.WParam.ToInt32() & 0xfff0))
                        {
                            case 0xF020: // SC_MINIMIZE

                                // Ctrl+minimize locks the application first, and minimizing is
                                // abandoned if Lock returns false. When already locked, the form
                                // simply minimizes.
                                if (ModifierKeys == Keys.Control && !locked)
                                {
                                    if (!Lock())
                                    {
                                        return;
                                    }
                                }

                                // The Shift state is read before base processing because
                                // minimizing can take time. After minimizing, Shift also shows the
                                // tray icon and hides the form.
                                var shiftState = ModifierKeys == Keys.Shift;

                                SetMdiState();
                                // keep restore position
                                if (WindowState != FormWindowState.Maximized && Width > 200 && Height > 100)
                                {
                                    // save window state 
                                    Options.WindowOptions.WindowX = Location.X;
                                    Options.WindowOptions.WindowY = Location.Y;
                                    Options.WindowOptions.WindowWidth = Width;
                                    Options.WindowOptions.WindowHeight = Height;
                                }

                                // lastFormState keeps the state from before the first minimize.
                                // Once it holds Minimized it is no longer updated here.
                                if (lastFormState != FormWindowState.Minimized)
                                {
                                    lastFormState = WindowState;
                                }

                                base.WndProc(ref m);

                                if (shiftState)
                                {
                                    try
                                    {
                                        notifyIcon.Visible = true;
                                    }
                                    catch
                                    {
                                    }

                                    if (Visible) Hide();
                                }

                                break;

                            case 0xF120: // SC_RESTORE

                                // While locked, restore and maximize are refused. The lock dialog
                                // is created once, kept in lockDialog, and brought to the front.
                                if (locked)
                                {
                                    if (lockDialog == null)
                                    {
                                        lockDialog = new LockDialog();
                                        lockDialog.Show();
                                    }

                                    lockDialog.Activate();
                                    return;
                                }

                                // The saved normal geometry is applied before base restores, so
                                // the window comes back where it was before minimizing.
                                Size = new Size(Options.WindowOptions.WindowWidth, Options.WindowOptions.WindowHeight);
                                Location = new Point(Options.WindowOptions.WindowX, Options.WindowOptions.WindowY);
                                base.WndProc(ref m);

                                break;

                            case 0xF030: // SC_MAXIMIZE

                                if (locked)
                                {
                                    if (lockDialog == null)
                                    {
                                        lockDialog = new LockDialog();
                                        lockDialog.Show();
                                    }

                                    lockDialog.Activate();
                                    return;
                                }

                                switch (WindowState)
                                {
                                    // Maximizing from Normal saves the current geometry for a
                                    // later restore. Maximizing from Minimized first reapplies the
                                    // saved geometry, so that geometry is what restore returns to.
                                    case FormWindowState.Normal:
                                        {
                                            Options.WindowOptions.WindowX = Location.X;
                                            Options.WindowOptions.WindowY = Location.Y;
                                            Options.WindowOptions.WindowWidth = Size.Width;
                                            Options.WindowOptions.WindowHeight = Size.Height;
                                        }
                                        break;
                                    case FormWindowState.Minimized:
                                        {
                                            Size = new Size(Options.WindowOptions.WindowWidth,
                                                Options.WindowOptions.WindowHeight);
                                            Location = new Point(Options.WindowOptions.WindowX, Options.WindowOptions.WindowY);
                                        }
                                        break;
                                }

                                base.WndProc(ref m);
                                break;

                            default:
                                base.WndProc(ref m);
                                break;
                        }
                    }
                    else
                    {
                        base.WndProc(ref m);
                    }

                    break;
            }
        }

        /// <summary>
        /// Key presses are offered to the shortcut table with the selected window. A result of 2
        /// means the key was consumed, and any other result falls back to default processing.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (msg.Msg == NativeMethods.WM_KEYDOWN || msg.Msg == NativeMethods.WM_SYSKEYDOWN)
            {
                var result = Shortcuts.ProccessKeys(keyData, WindowControl.GetFormWindow(WindowControl.SelectedWindow));
                switch (result)
                {
                    case 1:
                        return base.ProcessCmdKey(ref msg, keyData);
                    case 2: // processed
                        return true;
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// lastFormState is updated only for non-minimized states, so it holds the state to return
        /// to after a minimize.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (WindowState != FormWindowState.Minimized)
            {
                lastFormState = WindowState;
            }

            base.OnResize(e);

            Options.WindowOptions.DoAutoArrange(null);

            if (IsMdiContainer)
            {
                // Restoring hides the tray icon unless tray use is enabled and makes the form
                // visible. Minimizing with minimize-to-tray on, and not blocked, shows the icon
                // and hides the form.
                if (WindowState != FormWindowState.Minimized)
                {
                    if (!Options.TrayIconOptions.UseTrayIcon)
                    {
                        try
                        {
                            notifyIcon.Visible = false;
                        }
                        catch
                        {
                        }
                    }

                    if (!Visible) Show();
                }
                else
                {
                    if (!Options.TrayIconOptions.BlockMinimizeToTray && Options.TrayIconOptions.MinimizeToTray)
                    {
                        try
                        {
                            notifyIcon.Visible = true;
                        }
                        catch
                        {
                        }

                        if (Visible)
                            Hide();
                    }
                }
            }
        }

        protected override void OnDragLeave(EventArgs e)
        {
            // Hides the docking overlay that DockDragOver shows while a dock drag is over the
            // form.
            DockManager.OverlayForm.Visible = false;
            base.OnDragLeave(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            var mdiChild = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (mdiChild != null)
            {
                // File drops are accepted only when the selected window is a channel, chat or
                // private window. Every other drag, or another target window, goes to the docking
                // logic.
                if (mdiChild.WindowType == WindowType.Channel ||
                    mdiChild.WindowType == WindowType.Chat ||
                    mdiChild.WindowType == WindowType.Private)
                {
                    if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        e.Effect = DragDropEffects.All;
                    }
                    else
                    {
                        DockDragOver(e);
                    }
                }
                else
                {
                    DockDragOver(e);
                }
            }
            else
            {
                DockDragOver(e);
            }

            base.OnDragOver(e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            var mdiChild = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (mdiChild != null)
            {
                if (mdiChild.WindowType == WindowType.Channel ||
                    mdiChild.WindowType == WindowType.Chat ||
                    mdiChild.WindowType == WindowType.Private)
                {
                    if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        // Holding exactly Shift, with no other modifier, selects the alternate
                        // drop rule list.
                        var list = (ModifierKeys == Keys.Shift ? MouseOptions.DropShift : MouseOptions.DropNoShift);
                        var filelist = (string[]) e.Data.GetData(DataFormats.FileDrop);
                        for (var i = 0; i < filelist.Length; i++)
                        {
                            for (var x = 0; x < list.Count; x++)
                            {
                                // For each dropped file, the first rule whose wildcard FileType
                                // matches the path runs its command, and break stops the search
                                // for that file. A file that matches no rule is ignored.
                                if (MetaRegexExt.WildCard(list[x].FileType, true).IsMatch(filelist[i]))
                                {
                                    var cs = new CoreScript(string.Empty);
                                    Parser.Parse(cs, list[x].Command, 0, false);

                                    // The parameter arrays are "window name" plus the quoted path,
                                    // split on every space, so a path containing spaces becomes
                                    // several tokens. The user argument is filled only when the
                                    // window name is a user known on that server.
                                    Scripting.OnEvent(new Script(cs), string.Empty, 0, string.Empty,
                                        mdiChild.Server != null && mdiChild.Server.Users.ContainsKey(mdiChild.WindowName)
                                            ? mdiChild.Server.Users[mdiChild.WindowName]
                                            : null,
                                        Scripting.FindChannel(mdiChild), mdiChild.Server,
                                        WindowControl.SelectedWindow, $"{mdiChild.WindowName} {Utils.Strings.Qt(filelist[i])}".Split(' '),
                                        new string[] { },
                                        $"{mdiChild.WindowName} {Utils.Strings.Qt(filelist[i])}".Split(' '),
                                        new string[] { },
                                        new string[] { },
                                        $"{mdiChild.WindowName} {Utils.Strings.Qt(filelist[i])}".Split(' '),
                                        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(),
                                        null, null, false, true, string.Empty, false, string.Empty);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        DockDragDrop(e);
                    }
                }
                else
                {
                    DockDragDrop(e);
                }
            }
            else
            {
                DockDragDrop(e);
            }

            base.OnDragDrop(e);
        }


        #endregion


        /// <summary>
        /// Marks every server away with an empty message. SetBack below is its exact counterpart.
        /// </summary>
        private void SetAway(object sender, EventArgs e)
        {
            foreach (Server s in IrcCore.Servers.Values)
            {
                Away.ToggleAway(s, true, string.Empty);
            }
        }

        private void SetBack(object sender, EventArgs e)
        {
            foreach (Server s in IrcCore.Servers.Values)
            {
                Away.ToggleAway(s, false, string.Empty);
            }
        }

        /// <summary>
        /// Writes one raw line to a server's debug target. The line can be re-encoded, passed
        /// through a script identifier, coloured and time-stamped, and then goes either to a window
        /// or to a file.
        /// </summary>
        private static void WriteDebug(Server server, string line, bool outgoing)
        {
            if (server == null || server.Debug == null)
            {
                return;
            }

            // Unless UtfEncode is 2, the line is encoded to bytes and each byte becomes one char
            // of the same value, so the raw byte sequence is shown rather than the decoded text.
            if (server.Debug.UtfEncode != 2)
            {
                var byteArr = Utils.Strings.Encode32(line);

                var sb = new StringBuilder();
                for (var i = 0; i < byteArr.Length; i++)
                {
                    sb.Append((char) byteArr[i]);
                }

                line = sb.ToString();
            }


            if (!string.IsNullOrEmpty(server.Debug.Identifier))
            {
                var s = new Script(new CoreScript(string.Empty))
                {
                    Message = new[] {line},
                    Messagex = new[] {line},
                    ParmMessagex = new[] {line},
                    Window = server.Name,
                    Server = server
                };
                var identifier = server.Debug.Identifier;
                // A bare identifier gets "($1)" appended, so "$mydebug" becomes "$mydebug($1)".
                // The line, set as the script message, is then passed as its argument.
                if (!identifier.EndsWith(")", StringComparison.Ordinal))
                {
                    identifier += "($1)";
                }

                var sTok = MetaIdentifiers.ParseIdentifiers(identifier, false, false, s, 0, true);

                // The identifier's result replaces the line. An empty result drops the line
                // entirely at the check below.
                line = MetaIdentifiers.ExecuteIdentifiers(s, 0, sTok, false);

                if (!string.IsNullOrEmpty(s.ErrorMsg))
                {
                    Scripting.ShowScriptError(s.ErrorMsg, s.Window);
                }
            }

            if (string.IsNullOrEmpty(line))
            {
                 return;
            }
            var color = (short) server.Debug.Color;
            // An outgoing line uses OutboundColor when it is set above -1, and an incoming line
            // uses RecieveColor likewise. Otherwise the general Color applies.
            if (server.Debug.OutboundColor > -1 & outgoing)
            {
                color = (short) server.Debug.OutboundColor;
            }
            else if (server.Debug.RecieveColor > -1 && !outgoing)
            {
                color = (short) server.Debug.RecieveColor;
            }

            if (server.Debug.Timestamp)
            {
                line = $"{Utils.Date.FormatTime(true, Messages.TimeFormat, DateTime.Now)} {line}";
            }


            // A Name starting with "@" names a window. The line is dropped if that window or its
            // text view is missing.
            if (server.Debug.Name.StartsWith("@", StringComparison.Ordinal))
            {
                // show line in a window
                var window = WindowControl.GetFormWindow(server.Debug.Name);
                if (window == null || window.TextView == null)
                {
                    return;
                }
                window.TextView.AddLine(line, -1, true, color, -1, -1, null, true);
                // Activity is marked only when the user is not already looking at that window
                // inside the active main form.
                if (Options.Options.MainForm.IsActive && window.IsActive)
                {
                    return;
                }
                window.WindowColor = WindowColorEnum.System; // mark window activity
                return;
            }

            // anything else just log to file
            Utils.Files.AppendFile(Utils.Files.FindPath(server.Debug.Name), $"{line}{Environment.NewLine}");
        }

        // ReSharper disable once UnusedParameter.Local
        private void OnHandleCreated(object sender, EventArgs e)
        {
            // The global hotkey is registered whenever a window handle is created, and
            // OnHandleDestroyed unregisters it. This keeps the registration tied to the current
            // handle, even if the handle is recreated.
            if (!Options.Options.FirstLoad)
            {
                Options.General.RegisterGlobalHotkey();
            }

            CreateMenu(); // Handlecreated
        }

        // ReSharper disable once UnusedParameter.Local
        private static void OnHandleDestroyed(object sender, EventArgs e)
        {
            if (!Options.Options.FirstLoad)
            {
                Options.General.UnregisterHotkey();
            }
        }

        private static void BackgroundSelectOnClick(object sender, EventArgs e)
        {
            var fileName = Choose.SelectFile(GetTopForm(Options.Options.MainForm), Options.Backgrounds.MainBgFile,
                "5");

            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return;
            }

            var x = Options.Backgrounds.MainBackgroundLayout;
            // The current main background layout becomes a one-character switch after "-m". The
            // chosen file is applied through the /background alias, just as if the user had typed
            // it.
            var c = "-m" + Backgrounds.GetLayoutChar(x);
            Scripting.ExecuteAlias($"/background {c} {Utils.Strings.Qt(fileName)}", WindowControl.SelectedWindow, null, 0,
                false, false, false);
        }

        /// <summary>
        /// Closes every open form except MDI FormWindows and the main form, then counts the
        /// survivors. A form that cancels its close stays open, and the method returns false.
        /// </summary>
        private static bool CloseAllForms()
        {
            var openFormCount = Application.OpenForms.Count;
            // The loop walks downward because Close removes a form from OpenForms and shifts later
            // indices. It stops above index 0, so the first open form is never examined.
            for (var i = openFormCount; i > 1; i--)
            {
                var form = Application.OpenForms[i - 1];
                if (!(form is FormWindow) && form != Options.Options.MainForm)
                {
                    form.Close();
                }
            }

            var count = 0;
            for (var i = Application.OpenForms.Count; i > 1; i--)
            {
                var form = Application.OpenForms[i - 1];
                if (!(form is FormWindow) && form != Options.Options.MainForm)
                {
                    count++;
                }
            }

            return count == 0;
        }

        /// <summary>
        /// Remembers the active child's window state and the MDI client's display area before
        /// minimizing or hiding, so they can be restored afterwards.
        /// </summary>
        private void SetMdiState()
        {
            if (ActiveMdiChild != null)
            {
                lastMdiFormWindowState = ActiveMdiChild.WindowState;
            }

            lastMdiRectangle = mdiClient.DisplayRectangle;
        }

        private void SaveOnExit()
        {
            if (Options.Options.FirstLoad)
                return;

            // The saved flag makes repeated close paths save only once. Nothing is saved during
            // the first load.
            if (saved)
                return;

            saved = true;
            SaveOnExit(false);
        }

        private void MdiClientOnResize(object sender, EventArgs e)
        {
            // Rebuilds the off-screen drawing buffer to match the MDI client. Both sides are
            // clamped to at least 1 pixel, because a zero-sized allocation is not possible.
            if (!mdiClient.Visible) return;

            var rect = new Rectangle();
            rect.X = 0;
            rect.Y = 0;
            rect.Width = mdiClient.Width;
            rect.Height = mdiClient.Height;
            if (rect.Width < 1) rect.Width = 1;
            if (rect.Height < 1) rect.Height = 1;
            try
            {
                bufferedGraphicsContext.MaximumBuffer = new Size(rect.Width, rect.Height);
                using (var g = CreateGraphics())
                {
                    // The new buffer is allocated before the old one is disposed, so
                    // bufferedGraphics never refers to a disposed buffer. If allocation throws,
                    // the old buffer is kept and the error is logged.
                    var newGraphics = bufferedGraphicsContext.Allocate(g, rect);
                    bufferedGraphics?.Dispose();
                    bufferedGraphics = newGraphics;
                }
            }
            catch (Exception ex)
            {
                Tools.SDebug("MDI resize: " + ex.Message);
            }

            // After the buffer is rebuilt, the main background is resized and the windows are
            // re-arranged to the new client size.
            Options.Backgrounds.ResizeMainBackground();
            Options.WindowOptions.DoAutoArrange(null);
        }
    }
}
