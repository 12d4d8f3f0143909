/*
 * Keeps a tool window's size, position and window state in WindowOptions.SavedWindows under the
 * form's Name, restoring them in LoadSettings and storing them again in OnClosing. Adds two
 * entries to the window's system menu, one to toggle whether the window is owned by the main form
 * and one to toggle topmost. realSize and realLocation hold the normal-state bounds: the hiding
 * setters keep them current, and WndProc records them before minimize or maximize. As a result, a
 * window closed while minimized or maximized saves its normal bounds. CreateMenu runs from
 * OnHandleCreated and again after each toggle, so the check marks match the current state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI {
    internal class SavedWindow : CustomForm {

        #region Properties
        /// <summary>
        /// Chooses which ShowOnDesktop option ToggleDesktop flips; None and any value without its
        /// own case take the default branch.
        /// </summary>
        internal enum WindowTypeEnum { None, OptionsForm, ChannelList, EditForm, LogForm, NetworkList, PluginManager, ServerList, ViewLogForm, SearchForm, QuickConnect }

        internal WindowTypeEnum SavedWindowType { set { savedWindowType = value; } }

        /// <summary>
        /// Hides the base setter. The menu is rebuilt only when a handle already existed, because
        /// CreateMenu reads Handle and would force the handle to be created early. OnHandleCreated
        /// builds the menu once the handle exists.
        /// </summary>
        internal bool TopMost {
            set {
                bool windowHandleCreated = IsHandleCreated;
                base.TopMost = value;
                if (!windowHandleCreated)
                    return;
                CreateMenu();
            }
        }

        /// <summary>
        /// This and the following hiding setters update the remembered normal bounds along with the
        /// real ones. Code that sets bounds through a plain Form reference bypasses them.
        /// </summary>
        internal new int Width {
            get { return base.Width; }
            set {
                base.Width = value;
                realSize.Width = value;
            }
        }

        internal new int Height {
            get { return base.Height; }
            set {
                base.Height = value;
                realSize.Height = value;
            }
        }

        internal new Size Size {
            get { return base.Size; }
            set {
                base.Size = value;
                realSize = value;
            }
        }

        internal new Size ClientSize {
            get { return base.ClientSize; }
            set {
                base.ClientSize = value;
                // Takes the outer Size that results from the new client size, so realSize always
                // holds outer dimensions.
                realSize = Size;
            }
        }

        internal new Point Location {
            get { return base.Location; }
            set {
                base.Location = value;
                realLocation = value;
            }
        }

        #endregion

        #region Fields
        private const int Mymenu1 = 1000;
        private const int Mymenu2 = 1001;
        /// <summary>
        /// Normal-state bounds used when restoring and when saving while minimized or maximized.
        /// </summary>
        private Size realSize;
        private Point realLocation;
        private FormWindowState formWindowState;
        private WindowTypeEnum savedWindowType = WindowTypeEnum.None;
        private System.ComponentModel.IContainer components;
        #endregion

        #region Constructor

        internal SavedWindow() {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// owner must not be null, since its Bounds are read unconditionally. If Name has no saved
        /// entry, the designer size is kept and an empty start location is passed on.
        /// </summary>
        internal void LoadSettings(Form owner, bool showOnDesktop) {
            Point startLocation = Point.Empty;

            if (WindowOptions.SavedWindows.ContainsKey(Name)) {
                WindowSettings windowSettings = WindowOptions.SavedWindows[Name];
                formWindowState = windowSettings.FormWindowState;
                WindowState = windowSettings.FormWindowState;
                Size = windowSettings.Size;
                startLocation = new Point(windowSettings.Location.X, windowSettings.Location.Y); ;
            }

            // For the main form, its RealBounds choose the screen instead of its current Bounds.
            Rectangle workingArea = Screen.GetWorkingArea(owner.Bounds);
            if (owner is MainForm) {
                workingArea = Screen.GetWorkingArea(Options.Options.MainForm.RealBounds);
            }
            // Clamps each dimension separately to the working area. For example, a saved 1200x900
            // on a 1280x860 area becomes 1200x860.
            Size size = new Size(Width, Height);
            if (size.Height > workingArea.Height) {
                size.Height = workingArea.Height;
            }
            if (size.Width > workingArea.Width) {
                size.Width = workingArea.Width;
            }
            Size = size;

            // GetStartLocation receives the saved location, or Point.Empty, and decides the final
            // position.
            Location = IRC.Client.WindowControl.GetStartLocation(owner, this, startLocation, showOnDesktop);
            realSize = Size;
            realLocation = Location;
        }

        /// <summary>
        /// Modal windows ignore the toggle, matching the disabled menu items that CreateMenu shows
        /// for them. The assignment goes through the TopMost setter, which refreshes the check
        /// mark.
        /// </summary>
        internal void ToggleOnTop() {
            if (Modal)
                return;
            TopMost = !Strings.CheckTopMost(this);
        }

        /// <summary>
        /// Each case flips one global ShowOnDesktop flag, stores all the flags under
        /// Misc/ShowOnDesktop, and then detaches the window from the main form with a taskbar
        /// button, or re-owns it without one. NetworkList and ServerList flip the same
        /// NetworklistDesktop flag.
        /// </summary>
        internal void ToggleDesktop() {
            if (Modal) {
                return;
            }

            switch (savedWindowType) {
                case WindowTypeEnum.OptionsForm:
                    Options.Options.OptionsDesktop = !Options.Options.OptionsDesktop;
                    Files.SaveConfig("Misc", "ShowOnDesktop", Options.Options.BuildSaveShowDesktop());
                    Owner = Options.Options.OptionsDesktop ? null : Options.Options.MainForm;
                    ShowInTaskbar = Options.Options.OptionsDesktop;
                    break;
                case WindowTypeEnum.PluginManager:
                    Options.Options.PluginsDesktop = !Options.Options.PluginsDesktop;
                    Files.SaveConfig("Misc", "ShowOnDesktop", Options.Options.BuildSaveShowDesktop());
                    Owner = Options.Options.PluginsDesktop ? null : Options.Options.MainForm;
                    ShowInTaskbar = Options.Options.PluginsDesktop;
                    break;
                case WindowTypeEnum.EditForm:
                    Options.Options.ScriptsDesktop = !Options.Options.ScriptsDesktop;
                    Files.SaveConfig("Misc", "ShowOnDesktop", Options.Options.BuildSaveShowDesktop());
                    Owner = Options.Options.ScriptsDesktop ? null : Options.Options.MainForm;
                    ShowInTaskbar = Options.Options.ScriptsDesktop;
                    break;
                case WindowTypeEnum.ChannelList:
                    Options.Options.ChannellistDesktop = !Options.Options.ChannellistDesktop;
                    Files.SaveConfig("Misc", "ShowOnDesktop", Options.Options.BuildSaveShowDesktop());
                    Owner = Options.Options.ChannellistDesktop ? null : Options.Options.MainForm; ;
                    ShowInTaskbar = Options.Options.ChannellistDesktop;
                    break;
                case WindowTypeEnum.LogForm:
                    Options.Options.LogsDesktop = !Options.Options.LogsDesktop;
                    Files.SaveConfig("Misc", "ShowOnDesktop", Options.Options.BuildSaveShowDesktop());
                    Owner = Options.Options.LogsDesktop ? null : Options.Options.MainForm;
                    ShowInTaskbar = Options.Options.LogsDesktop;
                    break;
                case WindowTypeEnum.SearchForm:
                    Options.Options.SearchDesktop = !Options.Options.SearchDesktop;
                    Files.SaveConfig("Misc", "ShowOnDesktop", Options.Options.BuildSaveShowDesktop());
                    Owner = Options.Options.SearchDesktop ? null : Options.Options.MainForm;
                    ShowInTaskbar = Options.Options.SearchDesktop;
                    break;
                case WindowTypeEnum.NetworkList:
                    Options.Options.NetworklistDesktop = !Options.Options.NetworklistDesktop;
                    Files.SaveConfig("Misc", "ShowOnDesktop", Options.Options.BuildSaveShowDesktop());
                    Owner = Options.Options.NetworklistDesktop ? null : Options.Options.MainForm;
                    ShowInTaskbar = Options.Options.NetworklistDesktop;
                    break;
                case WindowTypeEnum.ServerList:
                    Options.Options.NetworklistDesktop = !Options.Options.NetworklistDesktop;
                    Files.SaveConfig("Misc", "ShowOnDesktop", Options.Options.BuildSaveShowDesktop());
                    Owner = Options.Options.NetworklistDesktop ? null : Options.Options.MainForm;
                    ShowInTaskbar = Options.Options.NetworklistDesktop;
                    break;
                case WindowTypeEnum.ViewLogForm:
                    Options.Options.ViewlogDesktop = !Options.Options.ViewlogDesktop;
                    Files.SaveConfig("Misc", "ShowOnDesktop", Options.Options.BuildSaveShowDesktop());
                    Owner = Options.Options.ViewlogDesktop ? null : Options.Options.MainForm;
                    ShowInTaskbar = Options.Options.ViewlogDesktop;
                    break;
                case WindowTypeEnum.QuickConnect:
                    Options.Options.QuickConnectDesktop = !Options.Options.QuickConnectDesktop;
                    Files.SaveConfig("Misc", "ShowOnDesktop", Options.Options.BuildSaveShowDesktop());
                    Owner = Options.Options.QuickConnectDesktop ? null : Options.Options.MainForm;
                    ShowInTaskbar = Options.Options.QuickConnectDesktop;
                    break;
                default:
                    // Types without a stored flag only swap ownership, and nothing is saved.
                    Owner = Owner == null ? Options.Options.MainForm : null;
                    ShowInTaskbar = Owner == null;
                    break;
            }

            // Rebuilt so the Show on desktop check, which follows Owner == null, reflects the new
            // owner.
            CreateMenu();
        }

        protected override void WndProc(ref Message m) {

            // Our two menu IDs are matched on the raw wParam before the 0xFFF0 mask below, because
            // masking would change them: 1000 & 0xFFF0 = 992. A handled custom command returns
            // without calling base.
            if (m.Msg == NativeMethods.WM_SYSCOMMAND) {
                // ToInt32 is inside the try along with the toggles. Any exception is swallowed,
                // and the message then falls through to the masked switch and the base handler.
                try {
                    switch (m.WParam.ToInt32()) {
                        case Mymenu1:
                            ToggleDesktop();
                            return;
                        case Mymenu2:
                            ToggleOnTop();
                            return;
                    }
                }
                catch { }

                // Standard SC_MINIMIZE (0xF020), SC_RESTORE (0xF120) and SC_MAXIMIZE (0xF030) are
                // compared after clearing the low four bits.
                int wParam = ((int)m.WParam) & 0xFFF0;
                switch (wParam) {
                    case 61472: //Minimize
                        // Bounds are captured only from the normal state. Maximizing and then
                        // minimizing keeps the earlier normal bounds rather than the maximized
                        // ones.
                        if (WindowState == FormWindowState.Normal) {
                            realLocation = Location;
                            realSize = Size;
                        }
                        formWindowState = WindowState;
                        break;
                    case 61728: //Restore
                        // The remembered bounds are reapplied before base processing performs the
                        // restore.
                        Size = realSize;
                        Location = realLocation;
                        break;
                    case 61488: //Maximize
                        if (WindowState == FormWindowState.Normal) {
                            realLocation = Location;
                            realSize = Size;
                        }
                        break;
                }
                base.WndProc(ref m);
                return;
            }
            base.WndProc(ref m);
        }

        protected override void OnClosing(CancelEventArgs e) {
            // Base runs first so Closing handlers can cancel, and nothing is saved if they do.
            base.OnClosing(e);
            if (e.Cancel)
                return;

            // The old entry is removed first so the Add below never meets an existing key.
            if (WindowOptions.SavedWindows.ContainsKey(Name)) {
                WindowOptions.SavedWindows.Remove(Name);
            }
            ZensaLix.IRC.Client.WindowSettings windowSettings = new WindowSettings();
            windowSettings.FormWindowState = WindowState;
            windowSettings.IsUnDocked = true;
            windowSettings.IsExpanded = false;
            // For example, an 800x600 window at 100,100 that is then maximized saves 800x600 at
            // 100,100, not the maximized bounds.
            windowSettings.Location = WindowState != FormWindowState.Normal ? realLocation : Location;
            windowSettings.Size = WindowState != FormWindowState.Normal ? realSize : Size;
            WindowOptions.SavedWindows.Add(Name, windowSettings);

            // The main form is activated only for an owned window when IsClassic is true and
            // TaskbarNotifier reports visual styles off.
            if (Owner == Options.Options.MainForm && NativeMainMenu.IsClassic()) {
                if (!TaskbarNotifier.VisualStylesEnabled()) {
                    Options.Options.MainForm.Activate();
                }
            }
        }

        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            CreateMenu();
        }

        /// <summary>
        /// Clearing the earlier entries first lets this run any number of times without adding
        /// duplicates. The two items go to positions 0 and 1 with a separator at 2, placing them at
        /// the top of the system menu.
        /// </summary>
        private void CreateMenu() {
            RemoveMenu();

            IntPtr systemMenuHandle = NativeMethods.GetSystemMenu(Handle, false);
            uint menu1Flags = (uint)NativeMethods.MenuFlags.MF_BYPOSITION;
            uint menu2Flags = (uint)NativeMethods.MenuFlags.MF_BYPOSITION;

            // Checked means the window is unowned, that is, shown on the desktop.
            if (Owner == null)
                menu1Flags |= (uint)NativeMethods.MenuFlags.MF_CHECKED;

            if (Strings.CheckTopMost(this))
                menu2Flags |= (uint)NativeMethods.MenuFlags.MF_CHECKED;

            if (Modal) {
                menu1Flags |= (uint)NativeMethods.MenuFlags.MF_DISABLED;
                menu2Flags |= (uint)NativeMethods.MenuFlags.MF_DISABLED;
            }

            NativeMethods.InsertMenu(systemMenuHandle, 0, menu1Flags, Mymenu1, Language.ShowOnDesktop + "\t" + Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.CtrlD));
            NativeMethods.InsertMenu(systemMenuHandle, 1, menu2Flags, Mymenu2, Language.OnTop);

            NativeMethods.InsertMenu(systemMenuHandle, 2, (uint)(NativeMethods.MenuFlags.MF_SEPARATOR | NativeMethods.MenuFlags.MF_BYPOSITION), 0, string.Empty);
        }

        /// <summary>
        /// Scans at most 100 positions. It stops at the first position GetMenuItemInfo cannot read,
        /// or where Mymenu1 is found.
        /// </summary>
        private void RemoveMenu() {
            IntPtr systemMenuHandle = NativeMethods.GetSystemMenu(Handle, false);
            int startRange;
            int endRange = -1;

            for (startRange = 0; startRange < 100; startRange++) {
                NativeMethods.MENUITEMINFO menuItemInfo = new NativeMethods.MENUITEMINFO(NativeMethods.MIIM.ID | NativeMethods.MIIM.STRING);
                if (!NativeMethods.GetMenuItemInfo(systemMenuHandle, (uint)startRange, true, menuItemInfo)) {
                    break;
                }
                if (menuItemInfo.wID == Mymenu1) {
                    endRange = startRange;
                    break;
                }
            }

            if (endRange > -1) {
                // Removing by the same position three times works because each removal shifts the
                // next item up. This takes out Mymenu1, Mymenu2 and the separator that CreateMenu
                // inserted after them.
                NativeMethods.RemoveMenu(systemMenuHandle, (uint)endRange, (uint)(NativeMethods.MenuFlags.MF_BYPOSITION | NativeMethods.MenuFlags.MF_REMOVE));
                NativeMethods.RemoveMenu(systemMenuHandle, (uint)endRange, (uint)(NativeMethods.MenuFlags.MF_BYPOSITION | NativeMethods.MenuFlags.MF_REMOVE));
                NativeMethods.RemoveMenu(systemMenuHandle, (uint)endRange, (uint)(NativeMethods.MenuFlags.MF_BYPOSITION | NativeMethods.MenuFlags.MF_REMOVE));
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only creates the container and sets font scaling and a placeholder caption; callers set
        /// Name, which keys the saved settings.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "SavedWindow";
        }
    }
}
