/*
 * Hosts one chat window (channel, private query, server or tool window) as an MDI child of
 * MainForm that can also stand alone when its MdiParent is cleared. The constructor picks an icon
 * from the window name, and most state is plain properties that other code fills in, such as the
 * input, topic, message, search and user-list controls. Keyboard shortcuts, closing and the Win32
 * minimize, restore and maximize commands are intercepted here. They keep MainForm.WindowControl's
 * active and selected window in step and save the window's normal bounds in realLocation,
 * realHeight and realWidth so the size can be put back later.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Permissions;
using System.Windows.Forms;
using System.ComponentModel;

namespace ZensaLix.GUI {
    public class FormWindow : Form {
        #region Variables/Constructors

        /// <summary>
        /// Standard Win32 message codes (WM_*) that ProcessCmdKey and WndProc compare against
        /// Message.Msg.
        /// </summary>
        private const Int32 WmKeydown = 0x0100;
        private const Int32 WmSyskeydown = 0x0104;
        private const Int32 WmClose = 0x0010;
        private const Int32 WmEraseBkgnd = 0x0014;
        private const Int32 WmChildActivate = 0x0022;
        private const Int32 WmNcActivate = 0x0086;
        private const Int32 WmSyscommand = 0x0112;
        private const Int32 WmMdiactivate = 0x0222;
        private const Int32 WmPrintclient = 0x0318;
        /// <summary>
        /// The system reserves the low four bits of a WM_SYSCOMMAND wParam, so WndProc ANDs wParam
        /// with this mask before comparing it to the SC_* values.
        /// </summary>
        private const Int32 ScMask = 0xFFF0;
        private const Int32 ScMinimize = 0xF020;
        private const Int32 ScMaximize = 0xF030;
        private const Int32 ScRestore = 0xF120;
        /// <summary>
        /// Standard ShowWindow command codes (SW_HIDE, SW_MAXIMIZE, SW_RESTORE) passed to
        /// NativeMethods.ShowWindow.
        /// </summary>
        private const Int32 SwHide = 0;
        private const Int32 SwMaximize = 3;
        private const Int32 SwRestore = 9;

        private IContainer components;
        private MainForm mainForm;
        /// <summary>
        /// True between the two calls of ToggleFullScreen that enter and leave full screen.
        /// </summary>
        private bool fullScreen;
        /// <summary>
        /// WindowState captured on entering full screen and reapplied on leaving it.
        /// </summary>
        private FormWindowState lastWindowState;
        private readonly Collection<string> messageQueue = new Collection<string>();
        private bool doScroll = true;
        private Point mousePos;
        private ExRtb topicBox;
        /// <summary>
        /// realHeight, realWidth and realLocation hold the window's normal bounds. They are saved
        /// before full screen, minimize or maximize, and are reapplied on restore.
        /// </summary>
        private int realHeight;
        private int realWidth;
        private ExRtb richtextbox;
        private string selectedText;
        private bool isActive = true;
        private bool isTrans = true;
        private ZensaLix.UserList userList;
        /// <summary>
        /// Owned copy of the background image. It is built by the BackgroundImage setter and freed
        /// in WndProc once the form is disposed after WM_CLOSE.
        /// </summary>
        private Bitmap renderBmp;
        private InputBox inputBox;
        private bool isFlashing;
        private string newName = String.Empty;
        private Point realLocation = new Point(0, 0);
        private readonly Collection<string> urls = new Collection<string>();
        private bool animatedIcon;
        private bool isActivated;
        private bool zncPlayback;
        private bool isSaved;
        private System.Windows.Forms.Timer toggleTimer;
        private bool isAnimated;
        private SearchBox searchBox;

        public FormWindow() {
        }

        /// <summary>
        /// Name is checked as a tool window first, then a channel, then a private query; any other
        /// name gets the server icon.
        /// </summary>
        public FormWindow(MainForm mainForm, String name) {
            if (Tools.IsTool(name)) {
                this.Icon = Properties.Resources.AdiIRC4;
            } else if (Tools.IsChan(name)) {
                this.Icon = Properties.Resources.chan;
            } else if (Tools.IsPriv(name)) {
                this.Icon = Properties.Resources.query;
            } else {
                this.Icon = Properties.Resources.server;
            }
            this.MainForm = mainForm;
            this.Name = name;
            // MdiParent is set to MainForm here, so every window starts docked. OnClosing relies
            // on a null MdiParent to recognise a window that was later detached.
            this.MdiParent = this.MainForm;
            this.KeyPreview = true;
            // UserPaint together with AllPaintingInWmPaint makes WinForms ignore background
            // erasing. WndProc also swallows WM_ERASEBKGND, so the window is never cleared before
            // painting.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
            this.InitializeComponent();

            // Pixels drawn in this colour are shown as transparent.
            this.TransparencyKey = Color.Wheat;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new Size(292, 266);
            this.ResumeLayout(false);
        }

        #endregion

        public Boolean DoScroll {
            get {
                return this.doScroll;
            }
            set {
                this.doScroll = value;
            }
        }

        public Boolean IsTrans {
            get {
                return this.isTrans;
            }
            set {
                this.isTrans = value;
            }
        }

        public Point MousePos {
            get {
                return this.mousePos;
            }
            set {
                this.mousePos = value;
            }
        }

        public String SelectedText {
            get {
                return this.selectedText;
            }
            set {
                this.selectedText = value;
            }
        }

        public Boolean IsActive {
            get {
                return this.isActive;
            }
            set {
                this.isActive = value;
            }
        }

        public Boolean IsFlashing {
            get {
                return this.isFlashing;
            }
            set {
                this.isFlashing = value;
            }
        }

        public String NewName {
            get {
                return this.newName;
            }
            set {
                this.newName = value;
            }
        }

        public Collection<String> Urls {
            get {
                return this.urls;
            }
        }

        public Size OrgSize { get; set; }

        #region Properties
        public InputBox InputBox {
            get {
                return this.inputBox;
            }
            set {
                this.inputBox = value;
            }
        }

        public ExRtb TopicBox {
            get {
                return this.topicBox;
            }
            set {
                this.topicBox = value;
            }
        }

        public ExRtb MessageBox {
            get {
                return this.richtextbox;
            }
            set {
                this.richtextbox = value;
            }
        }

        public ZensaLix.UserList UserList {
            get {
                return this.userList;
            }
            set {
                this.userList = value;
            }
        }

        public Point RealLocation {
            get {
                return this.realLocation;
            }
            set {
                this.realLocation = value;
            }
        }

        public Int32 RealHeight {
            get {
                return this.realHeight;
            }
            set {
                this.realHeight = value;
            }
        }
        public Int32 RealWidth {
            get {
                return this.realWidth;
            }
            set {
                this.realWidth = value;
            }
        }
        public Boolean IsActivated {
            get {
                return this.isActivated;
            }
            set {
                this.isActivated = value;
            }
        }
        public Collection<String> MessageQueue {
            get {
                return this.messageQueue;
            }
        }
        public FormWindowState LastWindowState {
            get {
                return this.lastWindowState;
            }
            set {
                this.lastWindowState = value;
            }
        }
        public Boolean ZncPlayback {
            get {
                return this.zncPlayback;
            }
            set {
                this.zncPlayback = value;
            }
        }
        public Boolean IsSaved {
            get {
                return this.isSaved;
            }
            set {
                this.isSaved = value;
            }
        }
        public System.Windows.Forms.Timer ToggleTimer {
            get {
                return this.toggleTimer;
            }
            set {
                this.toggleTimer = value;
            }
        }
        public Boolean IsAnimated {
            get {
                return this.isAnimated;
            }
            set {
                this.isAnimated = value;
            }
        }
        public Boolean AnimatedIcon {
            get {
                return this.animatedIcon;
            }
            set {
                this.animatedIcon = value;
            }
        }

        public SearchBox SearchBox {
            get {
                return this.searchBox;
            }
            set {
                this.searchBox = value;
            }
        }

        #endregion

        #region Methodes

        /// <summary>
        /// The getter returns the private copy, not the object that was assigned.
        /// </summary>
        public override Image BackgroundImage {
            get {
                return this.renderBmp;
            }
            set {
                // While the options hold no channel background image, any value assigned is
                // ignored and the copy is cleared.
                if (ZensaLix.Options.ChannelBackgroundImage == null) {
                    this.renderBmp = null;
                    return;
                }

                var bg = value;
                if (bg != null) {
                    // The image is redrawn into a new 32bpp premultiplied-ARGB bitmap of the same
                    // size, so later painting works from that copy. The caller keeps ownership of
                    // the original it passed in.
                    this.renderBmp = new Bitmap(bg.Width, bg.Height, PixelFormat.Format32bppPArgb);
                    var g = Graphics.FromImage(this.renderBmp);
                    g.DrawImage(bg, 0, 0, bg.Width, bg.Height);
                    g.Dispose();
                } else
                    this.renderBmp = null;
            }
        }

        #region MainForm

        public MainForm MainForm {
            get {
                return this.mainForm;
            }
            set {
                this.mainForm = value;
            }
        }

        #endregion

        #region Scroll

        public void ScrollUp() {
            this.richtextbox.ScrollUp();
        }

        public void ScrollDown() {
            this.richtextbox.ScrollDown();
        }

        public void ScrollBottom() {
            this.richtextbox.ScrollBottom();
        }

        #endregion

        /// <summary>
        /// Full screen means no border, maximized and the maximize box hidden. Leaving it puts back
        /// the sizable border, the previous WindowState and the saved size. For example, a normal
        /// 800x600 window comes back as 800x600 even though it filled its parent while in full
        /// screen.
        /// </summary>
        public void ToggleFullScreen() {
            if (!this.fullScreen) {
                this.lastWindowState = this.WindowState;
                // A maximized window is first set to Normal so that the Height and Width read next
                // are its normal size, not the maximized one.
                if (this.WindowState == FormWindowState.Maximized) {
                    this.WindowState = FormWindowState.Normal;
                }
                this.realHeight = this.Height;
                this.realWidth = this.Width;
                this.FormBorderStyle = FormBorderStyle.None;
                this.WindowState = FormWindowState.Maximized;
                this.MaximizeBox = false;
                this.fullScreen = true;
            } else {
                this.FormBorderStyle = FormBorderStyle.Sizable;
                this.MaximizeBox = true;
                // WindowState is restored before the size. If the window goes back to Maximized,
                // the saved size is then applied to its restore bounds.
                this.WindowState = this.lastWindowState;
                this.Height = this.realHeight;
                this.Width = this.realWidth;
                this.fullScreen = false;
            }
        }

        protected override void OnGotFocus(EventArgs e) {
            // Any focus gain marks this window as active in WindowControl. WndProc does the same
            // for activation messages.
            this.MainForm.WindowControl.ActiveWindow = this.Name;
            base.OnGotFocus(e);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override Boolean ProcessCmdKey(ref Message msg, Keys keyData) {
            // Only key-down and system key-down messages (system ones carry Alt) are handled.
            // Returning true consumes the key; anything not matched falls through to
            // base.ProcessCmdKey.
            if (msg.Msg == WmKeydown || msg.Msg == WmSyskeydown) {
                switch (keyData) {
                    case Keys.Control | Keys.Tab:
                    case Keys.Control | Keys.F6:
                        this.MainForm.WindowControl.ActivateNextChild();
                        return true;

                    case Keys.Alt | Keys.Right:
                        // When Tools.IsAltGrPressed reports true, Alt+Right is left to normal
                        // processing instead of switching windows.
                        if (Tools.IsAltGrPressed)
                            break;
                        this.MainForm.WindowControl.ActivateNextChild();
                        return true;

                    // Moves to the previous usable window in ChannelBar order, wrapping around.
                    // The key is consumed even when no other window qualifies.
                    case Keys.Control | Keys.Shift | Keys.Tab:
                    case Keys.Alt | Keys.Left:
                        {
                            if (keyData == (Keys.Alt | Keys.Left) && Tools.IsAltGrPressed)
                                break;

                            // Index in ChannelBar of the currently selected window, or -1 if it is
                            // not listed. In that case nothing happens.
                            var selECI = -1;
                            for (var i = 0; i < this.MainForm.ChannelBar.Items.Count; i++) {
                                if (this.MainForm.ChannelBar.Items[i].Name != this.MainForm.WindowControl.SelectedWindow)
                                    continue;
                                selECI = i;
                                break;
                            }

                            if (selECI > -1) {
                                // With a single MDI child that is already the selected one, there
                                // is nowhere to move, so only the main form is activated.
                                if (this.MainForm.MdiChildren.Length == 1 && this.MainForm.ChannelBar.Items[selECI].Name == this.MainForm.MdiChildren[0].Name) {
                                    this.MainForm.Activate();
                                } else {
                                    var np = String.Empty;
                                    // Walks backward from the item before the selection. It skips
                                    // separator items and windows that are missing, hidden or
                                    // minimized. For items [A, separator, B, C] with C selected at
                                    // index 3, B at index 2 is picked.
                                    for (var i = selECI - 1; i > -1; i--) {
                                        if (this.MainForm.ChannelBar.Items[i].Name.StartsWith(Tools.Seperator))
                                            continue;
                                        var fw = this.MainForm.WindowControl.GetFormWindow(this.MainForm.ChannelBar.Items[i].Name);
                                        if (fw == null || !fw.Visible || fw.WindowState == FormWindowState.Minimized)
                                            continue;
                                        np = fw.Name;
                                        break;
                                    }
                                    if (String.IsNullOrEmpty(np)) {
                                        // Wraps from the last item down to just after the
                                        // selection. For the list above with A selected at index
                                        // 0, the backward pass finds nothing, and this pass picks
                                        // C at index 3.
                                        for (var i = this.MainForm.ChannelBar.Items.Count - 1; i > selECI; i--) {
                                            if (this.MainForm.ChannelBar.Items[i].Name.StartsWith(Tools.Seperator))
                                                continue;
                                            var fw = this.MainForm.WindowControl.GetFormWindow(this.MainForm.ChannelBar.Items[i].Name);
                                            if (fw == null || !fw.Visible || fw.WindowState == FormWindowState.Minimized)
                                                continue;
                                            np = fw.Name;
                                            break;
                                        }
                                    }
                                    if (!String.IsNullOrEmpty(np))
                                        this.MainForm.WindowControl.SelectedWindow = np;
                                }
                            }
                            return true;
                        }
                    // Cycles focus within the selected window in the order InputBox, SearchBox,
                    // UserList, TopicBox and back to InputBox, skipping hidden or unset controls.
                    // InputBox and SearchBox are used without null checks, so they must be
                    // assigned before this key is pressed.
                    case Keys.Shift | Keys.Tab:
                        {
                            var fw = this.MainForm.WindowControl.GetFormWindow(this.MainForm.WindowControl.SelectedWindow);
                            if (fw != null) {
                                if (fw.InputBox.Focused) {
                                    if (fw.SearchBox.Visible) {
                                        fw.SearchBox.Focus();
                                    } else if (fw.UserList != null && fw.UserList.Visible) {
                                        fw.UserList.Focus();
                                    } else if (fw.TopicBox != null && fw.TopicBox.Visible) {
                                        fw.TopicBox.Focus();
                                    } else {
                                        fw.InputBox.Focus();
                                    }
                                } else if (fw.SearchBox.Visible && fw.SearchBox.Focused) {
                                    if (fw.UserList != null && fw.UserList.Visible) {
                                        fw.UserList.Focus();
                                    } else if (fw.TopicBox != null && fw.TopicBox.Visible) {
                                        fw.TopicBox.Focus();
                                    } else {
                                        fw.InputBox.Focus();
                                    }
                                } else if (fw.UserList != null && fw.UserList.Focused) {
                                    if (fw.TopicBox != null && fw.TopicBox.Visible) {
                                        fw.TopicBox.Focus();
                                    } else {
                                        fw.InputBox.Focus();
                                    }
                                } else {
                                    fw.InputBox.Focus();
                                }
                            }
                            return true;
                        }

                    case Keys.Tab:
                        this.MainForm.AutoComplete();
                        return true;

                    case Keys.Control | Keys.F:
                        this.MainForm.ToggleSearch(this, EventArgs.Empty);
                        return true;

                    case Keys.Control | Keys.L:
                        this.MainForm.ToggleUserlist();
                        return true;

                    case Keys.F11:
                        // A docked MDI child has the MDI client as its Parent, so only a
                        // stand-alone window toggles full screen here.
                        if (this.Parent == null)
                            this.ToggleFullScreen();
                        // Returning false lets F11 continue through normal key processing after
                        // the toggle.
                        return false;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion

        #region OnClosing

        protected override void OnClosing(CancelEventArgs e) {
            // Most of the decision tree applies only while the application itself is not shutting
            // down. During shutdown, the window's state is saved and the close goes ahead.
            if (!MainForm.Isclosing) {
                // Closing a detached window does not close it. The window is docked back into
                // MainForm and the close is cancelled.
                if (this.MdiParent == null) {
                    this.MdiParent = this.MainForm;
                    e.Cancel = true;
                } else if (ZensaLix.Options.MinimizeOnClose) {
                    // Save default location/size (if not maximized)
                    if (this.WindowState != FormWindowState.Maximized) {
                        // The window is hidden or minimized instead of closed, so its normal
                        // bounds are kept for the next restore. Maximized bounds are not saved.
                        var loc = this.Location;
                        this.realHeight = this.Height;
                        this.realWidth = this.Width;
                        this.realLocation = loc;
                    }
                    // Minimize
                    if (this.IsMdiChild)
                        NativeMethods.ShowWindow(this.Handle, SwHide);
                    else
                        this.WindowState = FormWindowState.Minimized;
                    e.Cancel = true;
                } else if (ZensaLix.Options.AskOnClose) {
                    // The window is saved only when the user confirms. Cancel leaves the window
                    // open.
                    if (RtlAwareMessageBox.Show(Language.AreYouSureYouWantToCloseThisWindow, Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK) {
                        this.MainForm.SaveWindow(this);
                        e.Cancel = false;
                    } else {
                        e.Cancel = true;
                    }
                } else {
                    this.MainForm.SaveWindow(this);
                }
                // Stop opening the highlight window once it has been closed
                if (this.Name == "\u0003highlight")
                    ZensaLix.Options.ToggleOption("CONF_openhighwin", "False", String.Empty, String.Empty);
            } else {
                this.MainForm.SaveWindow(this);
            }
            base.OnClosing(e);
        }

        #endregion

        #region WndProc

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m) {
            // Messages not listed here go to the default handler unchanged.
            switch (m.Msg) {
                case WmEraseBkgnd:
                    // Returning zero without calling the base handler skips background erasing,
                    // which works with the paint styles set in the constructor.
                    m.Result = IntPtr.Zero;
                    break;
                // MDI activation and child activation both mark this window as active before the
                // default handling runs.
                case WmMdiactivate:
                    this.MainForm.WindowControl.ActiveWindow = this.Name;
                    base.WndProc(ref m);
                    break;
                case WmChildActivate:
                    this.MainForm.WindowControl.ActiveWindow = this.Name;
                    base.WndProc(ref m);
                    break;
                case WmSyscommand:
                    switch ((Int32)m.WParam & ScMask) {
                        case ScMinimize:
                            // A maximized window keeps its previously saved normal bounds; other
                            // states save the current ones.
                            if (this.WindowState != FormWindowState.Maximized) {
                                this.realLocation = this.Location;
                                this.realHeight = this.Height;
                                this.realWidth = this.Width;
                            }
                            // An MDI child is hidden instead of minimized, and the next child is
                            // activated so focus moves on. A stand-alone window gets the normal
                            // system minimize.
                            if (this.IsMdiChild) {
                                NativeMethods.ShowWindow(this.Handle, SwHide);
                                this.MainForm.WindowControl.ActivateNextChild();
                            } else {
                                base.WndProc(ref m);
                            }
                            break;

                        // Restore reapplies the saved bounds and then shows the window restored
                        // and active. The command is not passed to the base handler.
                        case ScRestore:
                            this.Height = this.realHeight;
                            this.Width = this.realWidth;
                            this.Location = this.realLocation;
                            NativeMethods.ShowWindow(this.Handle, SwRestore);
                            this.Activate();
                            break;

                        case ScMaximize:
                            // Coming from Minimized, the saved size is reapplied before
                            // maximizing. Coming from Normal, the current bounds are saved first
                            // so a later restore can return to them.
                            switch (this.WindowState) {
                                case FormWindowState.Minimized:
                                    this.Height = this.realHeight;
                                    this.Width = this.realWidth;
                                    break;
                                case FormWindowState.Normal:
                                    this.realLocation = this.Location;
                                    this.realHeight = this.Height;
                                    this.realWidth = this.Width;
                                    break;
                            }
                            NativeMethods.ShowWindow(this.Handle, SwMaximize);
                            break;

                        default:
                            base.WndProc(ref m);
                            break;
                    }
                    break;
                case WmNcActivate:
                    // A stand-alone tool window does not change the active window on non-client
                    // activation; every MDI child and every other window does.
                    if (this.IsMdiChild || !Tools.IsTool(this.Name))
                        this.MainForm.WindowControl.ActiveWindow = this.Name;
                    base.WndProc(ref m);
                    break;
                case WmPrintclient:
                    // WM_PRINTCLIENT is dropped while the application is shutting down.
                    if (!MainForm.Isclosing)
                        base.WndProc(ref m);
                    break;
                case WmClose:
                    // The default handling may close and dispose the form. The bitmap copy is
                    // freed only when that has happened, so a cancelled close keeps it.
                    base.WndProc(ref m);
                    // Dispose background render bmp
                    if (this.IsDisposed && this.renderBmp != null) {
                        this.renderBmp.Dispose();
                        this.renderBmp = null;
                    }
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        #endregion
    }
}
