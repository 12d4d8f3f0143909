/*
 * A script-driven dialog window that keeps the state the dialog commands set and raises DIALOG
 * script events. Mouse actions on the form, or on the tab strip outside the tab headers, fire
 * sclick, dclick, rclick, uclick, mouse and similar events with ID "0". Showing, activating and
 * closing the form fire init, active and close events. On show it focuses the default button,
 * stacks items so group boxes sit behind other controls, and can stay disabled for one second. On
 * close it copies control values into the global script variables named in Variables, fires the
 * close scripts and drops itself from Dialogs.DialogForms.
 */
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.IRC.Scripting.Dialogs
{
    internal sealed class DialogForm : SavedWindow
    {
        /// <summary>
        /// When true, the init, active and close script events are not fired; the mouse events are
        /// still sent. It is written only through BlockEvents.
        /// </summary>
        private bool blockEvents;
        /// <summary>
        /// One record per dialog item. Tab, Name and Visible decide which controls
        /// ToggleVisibleTabItems shows when a tab page is selected.
        /// </summary>
        private readonly List<DialogTabItem> dialogItemStructs = new List<DialogTabItem>();
        private readonly Dictionary<string, bool> disabledItems = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keys are item names, compared case-insensitively. Only the presence of a key matters
        /// here: it hides the item even when its record says Visible.
        /// </summary>
        private readonly Dictionary<string, bool> hiddenItems = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, AnchorStyles> anchorStyles = new Dictionary<string, AnchorStyles>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps a control name, found with Dialogs.FindControl on close, to the name of the global
        /// script variable that receives that control's value.
        /// </summary>
        private readonly Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private TabControlFix customTabControl;
        private string table = string.Empty;
        /// <summary>
        /// -1 in either dimension means unset, and OrgSize then supplies a default for that
        /// dimension.
        /// </summary>
        private Size orgsize = new Size(-1, -1);
        private Point orglocation = new Point(-1, -1);
        private Size dockSize = new Size(0, 0);
        private Point dockLocation = Point.Empty;
        private Control resultControl;
        private bool okButton;
        private bool dbu;
        private bool local;
        /// <summary>
        /// When set before the form is shown, the form starts disabled and a one-shot timer enables
        /// it again after 1000 ms.
        /// </summary>
        private bool disable;
        private Timer timer;
        private Button defaultButton;
        private string icon = string.Empty;
        private IRC.Core.Server server;
        /// <summary>
        /// Set once a close starts, so repeated Close calls do nothing. It is cleared again only if
        /// the Closing event ends up cancelled.
        /// </summary>
        private bool isClosing;
        private bool notheme;

        /// <summary>
        /// Double buffering with all painting done in WM_PAINT cuts flicker while items are moved
        /// and redrawn. KeyPreview lets the global key handler see keys before the focused child
        /// control does.
        /// </summary>
        internal DialogForm()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            UpdateStyles();
            KeyPreview = true;
            KeyDown += EventHandlers.GlobalKeyDown.Down;
            MouseDown += (a, b) =>
            {
                switch (b.Button)
                {
                    case MouseButtons.Left:
                        // A Clicks count of 2 or more gives the double variant. For example, a
                        // left double-click sends "dclick" rather than "sclick". Buttons other
                        // than left, right and middle send nothing.
                        DialogItems.SendEvent("0", Name, b.Clicks < 2 ? "sclick" : "dclick");
                        break;
                    case MouseButtons.Right:
                        DialogItems.SendEvent("0", Name, b.Clicks < 2 ? "rclick" : "drclick");
                        break;
                    case MouseButtons.Middle:
                        DialogItems.SendEvent("0", Name, b.Clicks < 2 ? "mclick" : "dmclick");
                        break;
                }
            };
            // Sent for every button release and every pointer move, with no button or position
            // filter.
            MouseUp += (a, b) => DialogItems.SendEvent("0", Name, "uclick");
            MouseMove += (a, b) => DialogItems.SendEvent("0", Name, "mouse");
            // The private OnClosing overload below is wired to the Closing event. It runs when the
            // OnClosing override calls base.OnClosing, so it runs after the variables are saved
            // and the close scripts have fired.
            Closing += OnClosing;
        }


        /// <summary>
        /// Because this hides Form.Close rather than overriding it, the guard applies only when the
        /// call is made through a DialogForm reference.
        /// </summary>
        public void Close()
        {
            if (isClosing) return;
            isClosing = true;
            base.Close();
        }

        /// <summary>
        /// If the close is not cancelled, the window is removed from the main form's dock manager.
        /// If it is cancelled, for example because the form is disabled, isClosing is cleared so a
        /// later Close call is not ignored.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (!e.Cancel)
            {
                isClosing = true;
                Options.Options.MainForm.DockManager.RemoveWindow(this);
            }
            else isClosing = false;
        }

        /// <summary>
        /// When no server was assigned, the getter takes the first server the IrcCore.Servers
        /// values enumerate and caches it. It stays null only if there are no servers.
        /// </summary>
        internal IRC.Core.Server Server
        {
            get
            {
                if (server == null)
                    foreach (var win in Options.Options.MainForm.IrcCore.Servers.Values)
                    {
                        server = win;
                        break;
                    }
                return server;
            }
            set => server = value;
        }

        internal Dictionary<string, string> Variables
        {
            get { return variables; }
        }

        internal Dictionary<string, AnchorStyles> AnchorStyles
        {
            get { return anchorStyles; }
        }

        internal Dictionary<string, bool> DisabledItems
        {
            get { return disabledItems; }
        }

        internal Dictionary<string, bool> HiddenItems
        {
            get { return hiddenItems; }
        }

        internal bool TimerEnabled
        {
            get { return timer != null && timer.Enabled; }
        }

        internal string CustomIcon
        {
            get { return icon; }
            set { icon = value; }
        }

        internal bool Dbu
        {
            get { return dbu; }
            set { dbu = value; }
        }

        internal bool Local
        {
            get { return local; }
            set { local = value; }
        }

        internal bool BlockEvents
        {
            set { blockEvents = value; }
        }

        internal bool OkButton
        {
            get { return okButton; }
            set { okButton = value; }
        }

        internal Button DefaultButton
        {
            get { return defaultButton; }
            set { defaultButton = value; }
        }

        internal bool NoTheme
        {
            get { return notheme; }
            set { notheme = value; }
        }

        internal bool Disable
        {
            get { return disable; }
            set { disable = value; }
        }

        internal List<DialogTabItem> DialogItemStructs
        {
            get { return dialogItemStructs; }
        }

        internal Control ResultControl
        {
            get { return resultControl; }
            set { resultControl = value; }
        }

        /// <summary>
        /// Each non-null assignment subscribes the tab control's handlers. Mouse-down and
        /// mouse-move are forwarded as dialog events only when the pointer is not over a tab
        /// header, so clicking a header switches pages without raising sclick. Mouse-up is
        /// forwarded everywhere.
        /// </summary>
        internal TabControlFix CustomTabControl
        {
            get { return customTabControl; }
            set
            {
                customTabControl = value;
                if (customTabControl == null) return;
                customTabControl.SelectedIndexChanged += CustomTabControlOnSelectedIndexChanged;
                customTabControl.MouseDown += (sender, e) =>
                {
                    if (string.IsNullOrEmpty(GetPageByPoint((e.Location))))
                        switch (e.Button)
                        {
                            case MouseButtons.Left:
                                DialogItems.SendEvent("0", Name, e.Clicks < 2 ? "sclick" : "dclick");
                                break;
                            case MouseButtons.Right:
                                DialogItems.SendEvent("0", Name, e.Clicks < 2 ? "rclick" : "drclick");
                                break;
                            case MouseButtons.Middle:
                                DialogItems.SendEvent("0", Name, e.Clicks < 2 ? "mclick" : "dmclick");
                                break;
                        }
                };
                customTabControl.MouseUp += (a, b) => DialogItems.SendEvent("0", Name, "uclick");
                customTabControl.MouseMove += (sender, e) =>
                {
                    if (string.IsNullOrEmpty(GetPageByPoint((e.Location))))
                        DialogItems.SendEvent("0", Name, "mouse");
                };
            }
        }

        internal string Table
        {
            get { return table; }
            set { table = value; }
        }

        internal Size DockSize
        {
            get { return dockSize; }
            set { dockSize = value; }
        }

        internal Point DockLocation
        {
            get { return dockLocation; }
            set { dockLocation = value; }
        }

        /// <summary>
        /// Fills in only the dimensions still at -1. With Dbu set the defaults are 125×83,
        /// otherwise 251×162. For example, a stored size of (300, -1) without Dbu returns (300,
        /// 162).
        /// </summary>
        internal Size OrgSize
        {
            get
            {
                var size = orgsize;
                if (dbu)
                {
                    if (orgsize.Width == -1) size.Width = 125;
                    if (orgsize.Height == -1) size.Height = 83;
                }
                else
                {
                    if (orgsize.Width == -1) size.Width = 251;
                    if (orgsize.Height == -1) size.Height = 162;
                }
                return size;
            }
            set { orgsize = value; }
        }

        internal Point OrgLocation
        {
            get { return orglocation; }
            set { orglocation = value; }
        }

        /// <summary>
        /// A non-empty multiline TextBoxFix or CustomRichTextBox yields the first entry of
        /// WrappedLines with trailing CR/LF removed, so a first line "abc\r\n" gives "abc". List
        /// boxes always give empty text. A picture box gives its Tag as a string, or empty text
        /// when Tag is null. Any other control gives its Text, and a null result control gives
        /// empty text.
        /// </summary>
        internal string ResultText
        {
            get
            {
                if (resultControl == null) return string.Empty;
                var res = resultControl.Text;
                var temp = resultControl as TextBoxFix;
                if (temp != null && temp.Multiline && !string.IsNullOrEmpty(temp.Text))
                {
                    var lines = temp.WrappedLines;
                    if (lines.Count > 0)
                        res = lines[0].TrimEnd(new char[] { '\r', '\n' });
                }
                var temp2 = resultControl as CustomRichTextBox;
                if (temp2 != null && temp2.Multiline && !string.IsNullOrEmpty(temp2.Text))
                {
                    var lines = temp2.WrappedLines;
                    if (lines.Count > 0)
                        res = lines[0].TrimEnd(new char[] { '\r', '\n' });
                }
                if (resultControl is DialogListBox) res = String.Empty;
                if (resultControl is DialogCheckedListBox) res = String.Empty;
                var temp3 = resultControl as DialogPictureBox;
                if (temp3 != null) res = temp3.Tag?.ToString() ?? string.Empty;
                return res;
            }
        }

        /// <summary>
        /// Requires CustomTabControl to be set, since it dereferences it without a check. Group
        /// boxes are handled in the first pass and all other items in the second. Each pass moves
        /// its controls to child index 0, so ordinary items end up in front of the group boxes that
        /// frame them. Items whose Tab matches no page are left untouched.
        /// </summary>
        internal void ToggleVisibleTabItems()
        {
            for (var index = 0; index < customTabControl.TabCount; index++)
            {
                var res = customTabControl.TabPages[index] == customTabControl.SelectedTab;
                for (int x = 0; x < dialogItemStructs.Count; x++)
                {
                    var struc = dialogItemStructs[x];
                    if (struc.Tab.Compare(customTabControl.TabPages[index].Name, true) &&
                        Controls.ContainsKey(struc.Name) &&
                        Controls[struc.Name] is GroupBox)
                    {
                        // An item shows only if its tab is the selected one, its record is Visible
                        // and it has no HiddenItems entry. Items on the other tabs are hidden.
                        Controls[struc.Name].Visible = res && struc.Visible && !hiddenItems.ContainsKey(struc.Name);
                        Controls.SetChildIndex(Controls[dialogItemStructs[x].Name], 0);
                    }
                }
            }
            for (var index = 0; index < customTabControl.TabCount; index++)
            {
                var res = customTabControl.TabPages[index] == customTabControl.SelectedTab;
                for (int x = 0; x < dialogItemStructs.Count; x++)
                {
                    var struc = dialogItemStructs[x];
                    if (struc.Tab.Compare(customTabControl.TabPages[index].Name, true) &&
                        Controls.ContainsKey(struc.Name) &&
                        !(Controls[struc.Name] is GroupBox))
                    {
                        Controls[struc.Name].Visible = res && struc.Visible && !hiddenItems.ContainsKey(struc.Name);
                        Controls.SetChildIndex(Controls[dialogItemStructs[x].Name], 0);
                    }
                }
            }
            // Sends the tab control behind every item, so items placed over the page area are
            // drawn on top of it.
            customTabControl.SendToBack();
        }

        /// <summary>
        /// Moving the control at index x to index 0 shifts only the entries before it. The next
        /// index is therefore still the next unvisited control, and each control is visited once
        /// per pass. The second pass brings every non-group control in front of the group boxes.
        /// </summary>
        internal void OrderItemsWithoutTabs()
        {
            for (int x = 0; x < Controls.Count; x++)
            {
                if (Controls[x] is GroupBox) Controls.SetChildIndex(Controls[x], 0);
            }
            for (int x = 0; x < Controls.Count; x++)
            {
                if (!(Controls[x] is GroupBox)) Controls.SetChildIndex(Controls[x], 0);
            }
        }

        /// <summary>
        /// Returns the first record whose Name matches through Compare, or null when none does. If
        /// two records share a name, the later one is never returned.
        /// </summary>
        internal DialogTabItem FindDialogItem(string name)
        {
            for (var x = 0; x < dialogItemStructs.Count; x++)
            {
                if (dialogItemStructs[x].Name.Compare(name, true))
                    return dialogItemStructs[x];
            }
            return null;
        }

        /// <summary>
        /// Centers on the main form's screen rectangle, not on the screen. With the main form at
        /// screen (100, 50), 800×600 in size, and this form 300×200, the proposed point is (350,
        /// 250). Dialogs.GetLocation then gives the final location from that point, the size and
        /// the owner.
        /// </summary>
        internal void CenterScreen()
        {
            var pos = Options.Options.MainForm.PointToScreen(new Point(0, 0));
            pos.X += (Options.Options.MainForm.Width - Width) / 2;
            pos.Y += (Options.Options.MainForm.Height - Height) / 2;
            Location = Classes.Dialogs.GetLocation(Size, pos, Owner);
        }

        /// <summary>
        /// A disabled form cannot be closed, which covers the one-second window that Disable
        /// creates.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!Enabled) e.Cancel = true;
            base.OnFormClosing(e);
        }

        protected override void OnShown(EventArgs e)
        {
            // The focus is set before the disable step, and again when the timer re-enables the
            // form, because a disabled form cannot keep focus.
            if (defaultButton != null) defaultButton.Focus();
            if (CustomTabControl == null)
                OrderItemsWithoutTabs();
            if (disable)
            {
                Enabled = false;
                timer = new Timer {Interval = 1000};
                // The handler stops the timer on its first tick, so the form is re-enabled exactly
                // once.
                timer.Tick += (a, b) =>
                              {
                                  Enabled = true;
                                  if (defaultButton != null) defaultButton.Focus();
                                  timer.Stop();
                              };
                timer.Start();
            }

            if (!blockEvents && Scripting.Events)
            {
                // For init, the user host is built from the selected window only. The active and
                // close events prefer the window of Server instead. The host takes the form
                // nick!*@*, using the QuickConnect nick when there is no window or server.
                var win = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                var host = (win != null && win.Server != null ? win.Server.Nick : QuickConnect.Nick) + "!*@*";
                string lastfound = string.Empty;
                var channel = Scripting.FindChannel(win);
                for (var x = 0; x < Scripting.OnEvents.Count; x++)
                {
                    var script = Scripting.OnEvents[x];
                    string ulevel;
                    // TriggerParams is read as [0] access level, [1] event type "DIALOG", [2]
                    // dialog name, [3] event name and [4] item ID. An entry whose FullPath equals
                    // that of the previous match is skipped, so consecutive handlers from one
                    // script file fire only once.
                    if (!lastfound.Compare(script.FullPath, true) && script.TriggerParams != null &&
                        script.TriggerParams[1].Compare("DIALOG", true) && script.CheckGroup() &&
                        script.TriggerParams[0].CheckAccessLevel(host, out ulevel) &&
                        Tokens.IsDialogTok(Name, script.TriggerParams[2]) &&
                        Tokens.IsDialogTok("init", script.TriggerParams[3]) &&
                        Tokens.IsDialogTok("0", script.TriggerParams[4]))
                    {
                        lastfound = script.FullPath;
                        var vars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        vars.Add("$dname", Name);
                        vars.Add("$devent", "init");
                        vars.Add("$did", "0");
                        vars.Add("$ulevel", ulevel);
                        // Only the leading plus signs are removed, so "+5" becomes "5".
                        vars.Add("$clevel", script.TriggerParams[0].TrimStart(new[] { '+' }));
                        var scr = new Script(script);
                        string str = "DIALOG";
                        long eventId;
                        // The shared counter is incremented for each event. At long.MaxValue - 1
                        // it is not incremented and the event gets ID 0, so the counter does not
                        // overflow.
                        if (Scripting.EventId != long.MaxValue - 1) eventId = ++Scripting.EventId;
                        else eventId = 0;
                        Scripting.OnEvent(scr, str, eventId, String.Empty, null, channel,
                            win != null && win.Server != null ? win.Server : null, win != null ? win.Name : string.Empty,
                            new string[0], new string[0], new string[0], new string[0],
                            new string[0], new string[0], vars,
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), 
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new List<string>(), new List<Scripting.Calias>(),
                            new List<Core.ModeParser.ModesStruct>(), null, null,
                            false, true, String.Empty, false, string.Empty);
                    }
                }
            }

            // Runs after the init scripts, so Shown handlers see whatever the scripts did. The tab
            // visibility pass below also comes after them.
            base.OnShown(e);

            if (CustomTabControl != null)
                ToggleVisibleTabItems();
            // Scrolls every top-level text box that has text back to its start, with the caret
            // placed at position 0. Controls nested inside group boxes or tab pages are not
            // reached.
            for (int i = 0; i < Controls.Count; i++)
            {
                var ctrl = Controls[i] as TextBoxFix;
                if (ctrl != null && ctrl.Text.Length > 0)
                {
                    ctrl.Select(0, 0);
                    ctrl.ScrollToCaret();
                }
                var ctrl2 = Controls[i] as CustomRichTextBox;
                if (ctrl2 != null && ctrl2.Text.Length > 0)
                {
                    ctrl2.Select(0, 0);
                    ctrl2.ScrollToCaret();
                }
            }
        }

        /// <summary>
        /// A disabled form still calls base.OnClosing with Cancel set. This raises Closing, so the
        /// handler above clears isClosing.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!Enabled)
            {
                e.Cancel = true;
                base.OnClosing(e);
                return;
            }
            // Hides the form first, so it is not seen while the variables are copied and the close
            // scripts run.
            Visible = false;
            foreach (string name in variables.Keys)
            {
                // Entries whose control can no longer be found are skipped, and their global
                // variable keeps its old value.
                Control ctrl = Classes.Dialogs.FindControl(this, name);
                if (ctrl != null)
                {
                    // Uses the same value rules as ResultText: the first wrapped line of multiline
                    // text boxes, empty text for list boxes, and the Tag of a picture box.
                    var value = ctrl.Text;
                    var temp = ctrl as TextBoxFix;
                    if (temp != null && temp.Multiline && !string.IsNullOrEmpty(temp.Text))
                    {
                        var lines = temp.WrappedLines;
                        if (lines.Count > 0)
                            value = lines[0].TrimEnd(new char[] { '\r', '\n' });
                    }
                    var temp2 = ctrl as CustomRichTextBox ;
                    if (temp2 != null && temp2.Multiline && !string.IsNullOrEmpty(temp2.Text))
                    {
                        var lines = temp2.WrappedLines;
                        if (lines.Count > 0)
                            value = lines[0].TrimEnd(new char[] { '\r', '\n' });
                    }
                    if (ctrl is DialogListBox) value = String.Empty;
                    if (ctrl is DialogCheckedListBox) value = String.Empty;
                    var temp3 = ctrl as DialogPictureBox;
                    if (temp3 != null) value = temp3.Tag?.ToString() ?? string.Empty;
                    var variable = variables[name];
                    // A new global variable is created on first use. After that the same
                    // UserVariable is reused and only its value is updated.
                    if (!Scripting.GlobalVariables.ContainsKey(variable))
                    {
                        var var = new UserVariable(variable, value);
                        Scripting.GlobalVariables.Add(variable, var);
                    }
                    else
                        Scripting.GlobalVariables[variable].Val = value;
                }
            }
            if (!blockEvents && Scripting.Events)
            {
                FormWindow win = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                // Close and active events look up the window of this dialog's Server. If there is
                // none, they fall back to the first window in WindowControl.Windows.
                if (Server != null) win = WindowControl.GetFormWindow(Server.Name);
                if (win == null && WindowControl.Windows.Count > 0) win = WindowControl.Windows[0];
                var channel = Scripting.FindChannel(win);
                string host = (win != null && win.Server != null ? win.Server.Nick : QuickConnect.Nick) + "!*@*";
                var lastfound = string.Empty;

                for (var x = 0; x < Scripting.OnEvents.Count; x++)
                {
                    var script = Scripting.OnEvents[x];
                    string ulevel;
                    if (!lastfound.Compare(script.FullPath, true) && script.TriggerParams != null &&
                        script.TriggerParams[1].Compare("DIALOG", true) && script.CheckGroup() &&
                        Tokens.IsDialogTok(Name, script.TriggerParams[2]) && Tokens.IsDialogTok("close", script.TriggerParams[3]) &&
                        Tokens.IsDialogTok("0", script.TriggerParams[4]) && script.TriggerParams[0].CheckAccessLevel(host, out ulevel))
                    {
                        lastfound = script.FullPath;
                        var vars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        vars.Add("$dname", Name);
                        vars.Add("$devent", "close");
                        vars.Add("$did", "0");
                        vars.Add("$ulevel", ulevel);
                        vars.Add("$clevel", script.TriggerParams[0].TrimStart(new[] { '+' }));
                        var scr = new Script(script);
                        string str = "DIALOG";
                        long eventId;
                        if (Scripting.EventId != long.MaxValue - 1)
                            eventId = ++Scripting.EventId;
                        else eventId = 0;
                        Scripting.OnEvent(scr, str, eventId, String.Empty, null, channel,
                            win != null && win.Server != null ? win.Server : null, win != null ? win.Name : string.Empty,
                            new string[0], new string[0], new string[0], new string[0],
                            new string[0], new string[0], vars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new List<string>(), new List<Scripting.Calias>(),
                            new List<Core.ModeParser.ModesStruct>(), null, null,
                            false, true, String.Empty, false, string.Empty);
                    }
                }
            }
            // The registry entry is removed by Name before base.OnClosing, so the Closing handlers
            // run after the dialog is no longer listed.
            if (Classes.Dialogs.DialogForms.ContainsKey(Name))
                Classes.Dialogs.DialogForms.Remove(Name);
            base.OnClosing(e);
        }

        /// <summary>
        /// Clearing the theme on the new handle, before base.OnHandleCreated, makes the window draw
        /// without visual styles from the start.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            if (notheme)
                NativeMethods.SetWindowTheme(Handle, string.Empty, string.Empty);
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// Fires on every activation, not only the first one, after the base class has raised
        /// Activated.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (blockEvents || !Scripting.Events) return;
            var win = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (Server != null) win = WindowControl.GetFormWindow(Server.Name);
            if (win == null && WindowControl.Windows.Count > 0) win = WindowControl.Windows[0];
            var channel = Scripting.FindChannel(win);
            var host = (win != null && win.Server != null ? win.Server.Nick : QuickConnect.Nick) + "!*@*";
            string lastfound = string.Empty;
            for (var x = 0; x < Scripting.OnEvents.Count; x++)
            {
                var script = Scripting.OnEvents[x];
                string ulevel;
                if (!lastfound.Compare(script.FullPath, true) && script.TriggerParams != null &&
                    script.TriggerParams[1].Compare("DIALOG", true) && script.CheckGroup() &&
                    Tokens.IsDialogTok(Name, script.TriggerParams[2]) && Tokens.IsDialogTok("active", script.TriggerParams[3]) &&
                    Tokens.IsDialogTok("0", script.TriggerParams[4]) && script.TriggerParams[0].CheckAccessLevel(host, out ulevel))
                {
                    lastfound = script.FullPath;
                    var vars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    vars.Add("$dname", Name);
                    vars.Add("$devent", "active");
                    vars.Add("$did", "0");
                    vars.Add("$ulevel", ulevel);
                    vars.Add("$clevel", script.TriggerParams[0].TrimStart(new[] { '+' }));
                    var scr = new Script(script);
                    string str = "DIALOG";
                    long eventId;
                    if (Scripting.EventId != long.MaxValue - 1)
                        eventId = ++Scripting.EventId;
                    else eventId = 0;
                    Scripting.OnEvent(scr, str, eventId, String.Empty, null, channel,
                        win != null && win.Server != null ? win.Server : null, win != null ? win.Name : string.Empty,
                        new string[0], new string[0], new string[0], new string[0],
                        new string[0], new string[0], vars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                        new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                        new List<string>(), new List<Scripting.Calias>(),
                        new List<Core.ModeParser.ModesStruct>(), null, null,
                        false, true, String.Empty, false, string.Empty);
                }
            }
        }

        /// <summary>
        /// Escape first closes the main form's color picker or, failing that, its emoticon picker,
        /// and consumes the key. The dialog handles Escape itself only when neither picker is open.
        /// </summary>
        protected override bool ProcessDialogKey(Keys e)
        {
            if (e == Keys.Escape)
            {
                if (Options.Options.MainForm.ColorForm != null)
                {
                    Options.Options.MainForm.ColorForm.Close();
                    return true;
                }
                else if (Options.Options.MainForm.EmoticonsForm != null)
                {
                    Options.Options.MainForm.EmoticonsForm.Close();
                    return true;
                }
            }
            return base.ProcessDialogKey(e);
        }

        /// <summary>
        /// Re-applies item visibility and stacking whenever the selected tab page changes.
        /// </summary>
        private void CustomTabControlOnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            ToggleVisibleTabItems();
        }

        /// <summary>
        /// Returns the Name of the tab whose header rectangle contains the point, given in the tab
        /// control's client coordinates, or empty text when no header is hit. The tab control's
        /// mouse handlers use this to tell header clicks from page clicks.
        /// </summary>
        private string GetPageByPoint(Point pt)
        {
            for (var i = 0; i < customTabControl.TabPages.Count; i++)
            {
                if (customTabControl.GetTabRect(i).Contains(pt))
                    return customTabControl.TabPages[i].Name;
            }
            return string.Empty;
        }
    }
}
