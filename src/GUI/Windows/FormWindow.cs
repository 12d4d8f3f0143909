using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Scripting = ZensaLix.IRC.Scripting.Scripting;

namespace ZensaLix.GUI
{
    /// <summary>
    /// The MDI window every status, channel, query, DCC chat and custom window lives in. It holds
    /// the message view, the editbox, the find bar and, for channels and queries, the topic box and
    /// the nicklist. WindowControl keeps the list of open windows; this class keeps each window's
    /// own state.
    /// </summary>
    internal class FormWindow : CustomForm
    {
        #region Fields

        private Server server;
        private WindowType windowType = WindowType.Unknown;
        private string windowName = string.Empty;
        private TextView textView;
        private Editbox editbox;
        private NicklistBox nicklist;
        private TopicBox topicBox;
        private SearchBox searchBox;
        private int unreadMessages;
        private WindowColorEnum windowColor = WindowColorEnum.Normal;
        private bool isFlashing;
        private int historyPointer = -1;
        private bool fullScreen;
        private FormWindowState lastWindowState = FormWindowState.Normal;
        private FormWindowState currentWindowState = FormWindowState.Normal;
        private Point realLocation;
        private int realHeight;
        private int realWidth;
        private readonly bool pictureWindow;
        private IntPtr bitmap = IntPtr.Zero;
        private Size bitmapSize = Size.Empty;
        private Size minBitmapSize = Size.Empty;
        private readonly List<Point> clicks = new List<Point>();
        private ZensaLix.Plugins.ApiV2.Interfaces.IWindow windowWrapperv2;
        private ZensaLix.Plugins.Api.IWindow windowWrapper;
        private IContainer components;

        #endregion

        #region Constructors

        /// <summary>
        /// A window that builds its own controls, such as the theme manager or a floating panel.
        /// </summary>
        internal FormWindow()
        {
            InitializeComponent();
            KeyDown += EventHandlers.GlobalKeyDown.Down;
            WindowFont = Messages.MessageFont;
            WindowFontSize = Messages.MessageFontSize;
            WindowFontStyle = Messages.MessageFontStyle;
        }

        /// <summary>
        /// A status, channel, query or DCC chat window with its controls, or a plain carrier of a
        /// name and a server for the other types (a notify entry has no controls). The caller
        /// gives it an MDI parent and adds it to WindowControl.Windows.
        /// </summary>
        internal FormWindow(string name, WindowType windowType, string windowName, Server server) : this()
        {
            Name = name;
            this.windowType = windowType;
            this.windowName = windowName;
            this.server = server;
            Text = windowName;
            CreateBoxes();
        }

        /// <summary>
        /// A custom (@) window from /window. The caller adds the message view, editbox, topic box
        /// and nicklist it asks for. A picture window draws a bitmap instead. A hidden window gets
        /// its MDI parent later, from WindowControl.SetMdiParent.
        /// </summary>
        internal FormWindow(string name, string windowName, WindowType windowType, bool picture, Server server, bool hidden) : this()
        {
            Name = name;
            this.windowType = windowType;
            this.windowName = windowName;
            this.server = server;
            pictureWindow = picture;
            Text = windowName;
            if (picture)
            {
                // The bitmap paints every pixel, so the background is never erased first.
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                ResizeBitmap(ClientSize.Width, ClientSize.Height);
            }
            if (!hidden)
            {
                MdiParent = Options.Options.MainForm;
            }
        }

        #endregion

        #region Properties

        internal Server Server
        {
            get { return server; }
            set { server = value; }
        }

        internal WindowType WindowType
        {
            get { return windowType; }
            set { windowType = value; }
        }

        /// <summary>
        /// The name shown to the user, e.g. "#chan" for the window "#chan¦server".
        /// </summary>
        internal string WindowName
        {
            get { return windowName; }
            set
            {
                windowName = value;
                SyncWrapper();
            }
        }

        internal int WindowId { get; set; }

        internal TextView TextView
        {
            get { return textView; }
            set { textView = value; }
        }

        internal Editbox Editbox
        {
            get { return editbox; }
            set { editbox = value; }
        }

        internal NicklistBox Nicklist
        {
            get { return nicklist; }
            set { nicklist = value; }
        }

        internal TopicBox TopicBox
        {
            get { return topicBox; }
            set { topicBox = value; }
        }

        internal SearchBox SearchBox
        {
            get { return searchBox; }
            set { searchBox = value; }
        }

        /// <summary>
        /// The file this window logs to. Status windows log under the network name, as Logging
        /// writes them.
        /// </summary>
        internal string LogFile
        {
            get
            {
                string window = windowType == WindowType.Status && server != null ? server.Network : windowName;
                return Logging.FindFullLogFile(window, server != null ? server.Network : string.Empty);
            }
        }

        internal string NiceName
        {
            get { return windowName; }
        }

        internal IntPtr WindowHandle
        {
            get { return Handle; }
        }

        internal int WindowTypeNum
        {
            get { return (int)windowType; }
        }

        /// <summary>
        /// Channels, queries and DCC chats: the windows messages are sent to.
        /// </summary>
        internal bool IsMessageWindow
        {
            get { return windowType == WindowType.Channel || windowType == WindowType.Private || windowType == WindowType.Chat; }
        }

        /// <summary>
        /// True when this is the active MDI child, or the active form when undocked.
        /// </summary>
        internal bool IsActive
        {
            get { return IsMdiChild ? Options.Options.MainForm.ActiveMdiChild == this : ActiveForm == this; }
        }

        /// <summary>
        /// Lines that arrived while the window was not active. The treebar shows the count when
        /// asked to.
        /// </summary>
        internal int UnreadMessages
        {
            get { return unreadMessages; }
            set
            {
                if (unreadMessages == value)
                    return;
                unreadMessages = value;
                if (Treebar.ShowUnreadMessageCount)
                    RefreshTreebarText();
            }
        }

        /// <summary>
        /// The activity colour of the window's switchbar button and treebar node.
        /// </summary>
        internal WindowColorEnum WindowColor
        {
            get { return windowColor; }
            set
            {
                if (windowColor == value)
                    return;
                windowColor = value;
                WindowControl.SetWindowForeColor(this);
            }
        }

        /// <summary>
        /// While set, the main form's flashing timer toggles FlashOn. Clearing it stops the
        /// flashing and repaints the bars.
        /// </summary>
        internal bool IsFlashing
        {
            get { return isFlashing; }
            set
            {
                if (isFlashing == value)
                    return;
                isFlashing = value;
                if (!value)
                {
                    FlashOn = false;
                    Options.Options.MainForm.Switchbar.Invalidate();
                    Options.Options.MainForm.DockManager.Treebar.Invalidate();
                }
                Options.Options.MainForm.ToggleFlashingTimer();
            }
        }

        internal bool FlashOn { get; set; }

        /// <summary>
        /// Set when an undocked window flashes its taskbar button; activating it stops the flash.
        /// </summary>
        internal bool IsTaskBarFlashing { get; set; }

        internal string DccId { get; set; } = string.Empty;

        internal DateTime Idle { get; set; } = DateTime.UtcNow;

        internal string LastSpoke { get; set; } = string.Empty;

        internal string LastSpokeTime { get; set; } = string.Empty;

        internal bool ZncPlayback { get; set; }

        internal bool KeepOpenPart { get; set; }

        /// <summary>
        /// Closes without the close confirmation.
        /// </summary>
        internal bool DisableWarning { get; set; }

        internal bool PlacementEnd { get; set; }

        internal bool HidePrefix { get; set; }

        /// <summary>
        /// Where the window is listed: 0 nowhere, 1 switchbar only, 2 treebar only, 3 both.
        /// </summary>
        internal int HideMdi { get; set; } = 3;

        internal bool ManualClose { get; set; }

        internal bool CloseWithServer { get; set; }

        internal bool AssociateServer { get; set; }

        internal bool IsSaved { get; set; }

        internal bool InternalBorder { get; set; }

        internal bool FirstDraw { get; set; }

        /// <summary>
        /// Set while the mouse is over the nicklist, so wheel input scrolls the nicklist.
        /// </summary>
        internal bool ScrollNicklist { get; set; }

        /// <summary>
        /// 0 follows the global timestamp option, 1 shows timestamps and 2 hides them.
        /// </summary>
        internal int UseTimestamp { get; set; }

        internal ChannelStatus ChannelStatus { get; set; } = ChannelStatus.Joined;

        /// <summary>
        /// False while a channel window is parted (cycled, reconnecting), so links to it join again
        /// instead of switching to it.
        /// </summary>
        internal bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Text a custom window's editbox starts with.
        /// </summary>
        internal string CustomCommand { get; set; } = string.Empty;

        internal string SpellCheckLanguage { get; set; } = string.Empty;

        /// <summary>
        /// Extra text for the title, such as "2/5" for the transfers window.
        /// </summary>
        internal string CustomWindowText { get; set; } = string.Empty;

        internal string WindowText
        {
            get { return string.IsNullOrEmpty(CustomWindowText) ? windowName : string.Format("{0} [{1}]", windowName, CustomWindowText); }
        }

        internal bool CustomBackground { get; set; }

        internal string CustomBackgroundFile { get; set; } = string.Empty;

        internal bool CustomIcon { get; set; }

        internal string CustomIconFile { get; set; } = string.Empty;

        internal string WindowFont { get; set; }

        internal int WindowFontSize { get; set; }

        internal FontStyle WindowFontStyle { get; set; }

        /// <summary>
        /// The normal-state bounds, kept while the window is maximized, minimized or full screen.
        /// </summary>
        internal Point RealLocation
        {
            get { return realLocation; }
            set { realLocation = value; }
        }

        internal int RealHeight
        {
            get { return realHeight; }
            set { realHeight = value; }
        }

        internal int RealWidth
        {
            get { return realWidth; }
            set { realWidth = value; }
        }

        /// <summary>
        /// The state the window had before it was last minimized.
        /// </summary>
        internal FormWindowState LastWindowState
        {
            get { return lastWindowState; }
        }

        internal bool Fullscreen
        {
            get { return fullScreen; }
        }

        internal bool PictureWindow
        {
            get { return pictureWindow; }
        }

        internal Size BitmapSize
        {
            get { return bitmapSize; }
        }

        /// <summary>
        /// The smallest size the picture bitmap keeps when the window shrinks (/drawsize).
        /// </summary>
        internal Size MinBitmapSize
        {
            get { return minBitmapSize; }
            set
            {
                minBitmapSize = value;
                if (pictureWindow)
                    ResizeBitmap(ClientSize.Width, ClientSize.Height);
            }
        }

        /// <summary>
        /// The left clicks made in a picture window, in order.
        /// </summary>
        internal List<Point> Clicks
        {
            get { return clicks; }
        }

        internal int HistoryPointer
        {
            get { return historyPointer; }
        }

        /// <summary>
        /// The v2 plugin API view of this window: a server, channel, query, tool or custom window
        /// wrapper by type. It is made once and follows renames.
        /// </summary>
        internal ZensaLix.Plugins.ApiV2.Interfaces.IWindow WindowWrapperv2
        {
            get
            {
                if (windowWrapperv2 == null)
                {
                    string serverName = server != null ? server.Name : string.Empty;
                    switch (windowType)
                    {
                        case WindowType.Server:
                            windowWrapperv2 = new ZensaLix.Plugins.InterfacesV2.ServerWrapper(serverName, windowName, Name);
                            break;
                        case WindowType.Channel:
                            windowWrapperv2 = new ZensaLix.Plugins.InterfacesV2.ChannelWrapper(serverName, windowName, Name);
                            break;
                        case WindowType.Private:
                            windowWrapperv2 = new ZensaLix.Plugins.InterfacesV2.PrivateWindowWrapper(serverName, windowName, Name);
                            break;
                        case WindowType.Tool:
                        case WindowType.Panel:
                            windowWrapperv2 = new ZensaLix.Plugins.InterfacesV2.ToolWindowWrapper(serverName, windowName, Name);
                            break;
                        case WindowType.Custom:
                            windowWrapperv2 = new ZensaLix.Plugins.InterfacesV2.CustomWindowWrapper(serverName, windowName, Name);
                            break;
                        default:
                            windowWrapperv2 = new ZensaLix.Plugins.InterfacesV2.WindowWrapper(serverName, windowName, Name);
                            break;
                    }
                }
                else
                {
                    SyncWrapper();
                }
                return windowWrapperv2;
            }
        }

        /// <summary>
        /// The v1 plugin API view of this window.
        /// </summary>
        internal ZensaLix.Plugins.Api.IWindow WindowWrapper
        {
            get { return windowWrapper ?? (windowWrapper = new ZensaLix.Plugins.Interfaces.WindowWrapper(this)); }
        }

        #endregion

        #region Boxes

        /// <summary>
        /// Builds the controls of a status, channel, query or DCC chat window. Docking runs from
        /// the last control added: topic box on top, editbox and find bar at the bottom, nicklist
        /// on the right, and the message view filling the rest.
        /// </summary>
        private void CreateBoxes()
        {
            if (windowType != WindowType.Server && windowType != WindowType.Status && windowType != WindowType.Channel &&
                windowType != WindowType.Private && windowType != WindowType.Chat)
                return;

            SuspendLayout();
            BackColor = ColorOptions.GetRealEventColor(EventNameColors.Background);

            textView = new TextView(TextView.TextViewType.Normal, this);
            textView.Name = string.Format("rtb{0}{1}", '¦', Name);
            textView.CreateFont(Messages.MessageFont, Messages.MessageFontSize, Messages.MessageFontStyle);
            textView.NickColumnWidth = Messages.NickColumnWidth;
            textView.UseLineMarker = Messages.UseLineMarker;
            Controls.Add(textView);

            if (windowType == WindowType.Channel)
            {
                nicklist = new NicklistBox(this);
                nicklist.Name = string.Format("Nicklist{0}{1}", '¦', Name);
                nicklist.CreateFont(NicklistBox.NicklistFont, NicklistBox.NicklistFontSize, NicklistBox.NicklistFontStyle);
                nicklist.BackColor = ColorOptions.GetRealEventColor(EventNameColors.Listbox, 27);
                nicklist.ForeColor = ColorOptions.GetRealEventColor(EventNameColors.ListboxText, 28);
                nicklist.Width = WindowOptions.NicklistSize;
                nicklist.Dock = NicklistBox.NicklistDefaultPos == WindowOptions.NicklistPos.Left ? DockStyle.Left : DockStyle.Right;
                nicklist.Off = NicklistBox.NicklistDefaultPos == WindowOptions.NicklistPos.Off;
                nicklist.AutoHide = NicklistBox.NicklistAutoHide;
                nicklist.Visible = !nicklist.Off && !nicklist.AutoHide;
                Controls.Add(nicklist);
            }

            searchBox = new SearchBox(textView);
            searchBox.Visible = false;
            textView.SearchBox = searchBox;
            Controls.Add(searchBox);

            editbox = new Editbox(this);
            editbox.Name = string.Format("Input{0}{1}", '¦', Name);
            editbox.BorderColor = ColorOptions.GetColor(76);
            editbox.BackColor = ColorOptions.GetRealEventColor(EventNameColors.Editbox, 29);
            editbox.ForeColor = ColorOptions.GetRealEventColor(EventNameColors.EditboxText, 30);
            try
            {
                editbox.Font = new Font(Editbox.EditboxFont, Editbox.EditboxFontSize, Editbox.EditboxFontStyle);
            }
            catch (ArgumentException)
            {
            }
            editbox.EditboxLines = WindowOptions.EditboxLines;
            Controls.Add(editbox);
            // Each window keeps its own typed lines unless the history is shared.
            if (server != null && History.SaveRestoreHistory && !History.UseGlobalHistory)
                editbox.History.AddRange(History.Restore(server.Network, this));

            if (windowType == WindowType.Channel || windowType == WindowType.Private)
            {
                topicBox = new TopicBox(this);
                topicBox.Name = string.Format("Topic{0}{1}", '¦', Name);
                topicBox.BorderColor = ColorOptions.GetColor(76);
                topicBox.BackColor = ColorOptions.GetColor(51);
                topicBox.ForeColor = ColorOptions.GetColor(52);
                topicBox.DefaultVisibility = true;
                topicBox.VisibilityStyle = WindowOptions.ShowTopic;
                Controls.Add(topicBox);
            }

            Icon icon = Icons.GetIcon(this, true);
            if (icon != null)
                Icon = icon;

            ResumeLayout(false);
            PerformLayout();
            Shown += (sender, args) => { if (editbox != null) editbox.Focus(); };
        }

        /// <summary>
        /// Sizes the editbox and topic box again after a padding or border change.
        /// </summary>
        internal void RefreshBoxes()
        {
            if (editbox != null)
                editbox.SetSize();
            if (topicBox != null)
                topicBox.SetSize();
        }

        internal void ToggleSearch(bool check)
        {
            if (searchBox != null)
                searchBox.ToggleSearch(check);
        }

        #endregion

        #region Titles and counts

        /// <summary>
        /// The text of the window's treebar node: its name, then the unread count when the treebar
        /// shows counts. A collapsed status node counts the unread lines of its whole server.
        /// </summary>
        internal string GetWindowText(bool collapsed, string text)
        {
            string name;
            if ((windowType == WindowType.Server || windowType == WindowType.Status) && server != null && !string.IsNullOrEmpty(server.Network))
                name = server.Network;
            else
                name = HidePrefix && windowName.Length > 0 ? windowName.Substring(1) : windowName;
            name += text;

            if (!Treebar.ShowUnreadMessageCount)
                return name;

            int count = unreadMessages;
            if (collapsed && (windowType == WindowType.Server || windowType == WindowType.Status) && server != null)
            {
                foreach (FormWindow formWindow in WindowControl.Windows)
                {
                    if (formWindow != this && formWindow.Server == server)
                        count += formWindow.UnreadMessages;
                }
            }
            return count > 0 ? string.Format("{0} ({1})", name, count) : name;
        }

        /// <summary>
        /// When the unread count follows the scrollbar, the lines below the visible part are the
        /// unread ones.
        /// </summary>
        internal void UpdateUnreadMessages()
        {
            if (textView == null || !Treebar.UnreadFollowsScrollbar)
                return;
            UnreadMessages = textView.UnreadMessagesBellowScrollbar;
        }

        private void RefreshTreebarText()
        {
            if (MainForm.IsClosing || Options.Options.MainForm == null || Options.Options.MainForm.DockManager == null)
                return;
            var treebar = Options.Options.MainForm.DockManager.Treebar;
            var node = treebar.FindNode(Name, server);
            if (node == null)
                return;
            treebar.ChangeText(this, GetWindowText(node.Collapsed, string.Empty));
        }

        private void SyncWrapper()
        {
            var wrapper = windowWrapperv2 as ZensaLix.Plugins.InterfacesV2.WindowWrapper;
            if (wrapper == null)
                return;
            string serverName = server != null ? server.Name : string.Empty;
            if (wrapper.FullName != Name || wrapper.WindowName != windowName || wrapper.ServerName != serverName)
                wrapper.Rename(serverName, windowName, Name);
        }

        #endregion

        #region History

        /// <summary>
        /// Adds a typed line to the front of the editbox history and leaves the history position.
        /// </summary>
        internal void UpdateHistory(string text)
        {
            historyPointer = -1;
            if (editbox == null || string.IsNullOrEmpty(text))
                return;
            var history = editbox.History;
            history.Remove(text);
            history.Insert(0, text);
            while (history.Count > History.MaxHistory && history.Count > 0)
                history.RemoveAt(history.Count - 1);
        }

        /// <summary>
        /// Shows the next older line.
        /// </summary>
        internal void HistoryUp()
        {
            if (editbox == null || editbox.History.Count == 0)
                return;
            if (historyPointer + 1 >= editbox.History.Count)
                return;
            SetHistoryPointer(historyPointer + 1);
        }

        /// <summary>
        /// Shows the next newer line, or empties the editbox past the newest.
        /// </summary>
        internal void HistoryDown()
        {
            if (editbox == null)
                return;
            if (historyPointer <= 0)
            {
                historyPointer = -1;
                editbox.Text = string.Empty;
                return;
            }
            SetHistoryPointer(historyPointer - 1);
        }

        /// <summary>
        /// Moves to a history position (0 is the newest) and puts that line in the editbox.
        /// </summary>
        internal void SetHistoryPointer(int position)
        {
            if (editbox == null)
                return;
            if (position < 0 || position >= editbox.History.Count)
            {
                historyPointer = -1;
                editbox.Text = string.Empty;
                return;
            }
            historyPointer = position;
            editbox.Text = editbox.History[position];
            editbox.SelectionStart = editbox.TextLength;
        }

        internal void ClearHistory()
        {
            historyPointer = -1;
            if (editbox != null)
                editbox.History.Clear();
        }

        #endregion

        #region Scrolling

        internal void ScrollUp()
        {
            if (ScrollNicklist && nicklist != null)
                nicklist.MouseScrollUp();
            else if (textView != null)
                textView.ScrollUp(1);
        }

        internal void ScrollDown()
        {
            if (ScrollNicklist && nicklist != null)
                nicklist.MouseScrollDown();
            else if (textView != null)
                textView.ScrollDown(1);
        }

        internal void ScrollPageUp()
        {
            if (textView != null)
                textView.ScrollPageUp(1);
        }

        internal void ScrollPageDown()
        {
            if (textView != null)
                textView.ScrollPageDown(1);
        }

        internal void ScrollBottom(bool trigger)
        {
            if (textView != null)
                textView.ScrollEnd(trigger);
        }

        #endregion

        #region Full screen

        /// <summary>
        /// An undocked window goes borderless and maximized; the second call puts back the border,
        /// the state and the size it had.
        /// </summary>
        internal void ToggleFullScreen()
        {
            if (!fullScreen)
            {
                lastWindowState = WindowState;
                // Restored first, so the saved size is the normal one.
                if (WindowState == FormWindowState.Maximized)
                    WindowState = FormWindowState.Normal;
                realHeight = Height;
                realWidth = Width;
                realLocation = Location;
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
                fullScreen = true;
            }
            else
            {
                FormBorderStyle = FormBorderStyle.Sizable;
                WindowState = lastWindowState;
                if (lastWindowState == FormWindowState.Normal)
                {
                    Height = realHeight;
                    Width = realWidth;
                    Location = realLocation;
                }
                fullScreen = false;
            }
        }

        #endregion

        #region Picture window

        /// <summary>
        /// The GDI bitmap picture commands draw on, made compatible with hdc the first time.
        /// </summary>
        internal IntPtr Bitmap(IntPtr hdc)
        {
            if (bitmap == IntPtr.Zero)
                ResizeBitmap(ClientSize.Width, ClientSize.Height);
            return bitmap;
        }

        /// <summary>
        /// A copy of part of the picture.
        /// </summary>
        internal Bitmap GetBitmap(int x, int y, int width, int height)
        {
            if (bitmap == IntPtr.Zero)
                ResizeBitmap(ClientSize.Width, ClientSize.Height);
            using (var image = Image.FromHbitmap(bitmap))
            {
                var area = Rectangle.Intersect(new Rectangle(x, y, width, height), new Rectangle(Point.Empty, image.Size));
                if (area.Width <= 0 || area.Height <= 0)
                    return new Bitmap(Math.Max(1, width), Math.Max(1, height));
                return image.Clone(area, PixelFormat.Format32bppArgb);
            }
        }

        /// <summary>
        /// Makes the picture at least width x height (and at least MinBitmapSize), keeping what is
        /// drawn.
        /// </summary>
        internal void ResizeBitmap(int width, int height)
        {
            var size = new Size(Math.Max(Math.Max(width, minBitmapSize.Width), 1), Math.Max(Math.Max(height, minBitmapSize.Height), 1));
            if (bitmap != IntPtr.Zero && size == bitmapSize)
                return;

            using (var image = new Bitmap(size.Width, size.Height))
            {
                using (var graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(BackColor);
                    if (bitmap != IntPtr.Zero)
                    {
                        using (var old = Image.FromHbitmap(bitmap))
                            graphics.DrawImageUnscaled(old, 0, 0);
                    }
                }
                SetBitmap(image.GetHbitmap(), size);
            }
        }

        /// <summary>
        /// Fills the picture with the background colour.
        /// </summary>
        internal void ClearBitmap(bool refresh)
        {
            var size = bitmapSize.IsEmpty ? ClientSize : bitmapSize;
            using (var image = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1)))
            {
                using (var graphics = Graphics.FromImage(image))
                    graphics.Clear(BackColor);
                SetBitmap(image.GetHbitmap(), image.Size);
            }
            if (refresh)
                RefreshBitmap();
        }

        /// <summary>
        /// Shows what was drawn on the picture.
        /// </summary>
        internal void RefreshBitmap()
        {
            Invalidate();
        }

        private void SetBitmap(IntPtr newBitmap, Size size)
        {
            if (bitmap != IntPtr.Zero)
                NativeMethods.DeleteObject(bitmap);
            bitmap = newBitmap;
            bitmapSize = size;
        }

        #endregion

        #region Closing

        /// <summary>
        /// Closes the windows that live with this status window's server: channels, queries, DCC
        /// chats and the custom windows opened to close with it.
        /// </summary>
        internal void CloseAssociatedWindows()
        {
            var windows = new List<FormWindow>(WindowControl.Windows);
            foreach (FormWindow formWindow in windows)
            {
                if (formWindow == this || formWindow.Server != server)
                    continue;
                if (formWindow.IsMessageWindow || formWindow.CloseWithServer)
                {
                    formWindow.DisableWarning = true;
                    formWindow.Close();
                }
            }
        }

        /// <summary>
        /// Asks first when the options say so, or minimizes instead of closing. The window's
        /// settings are saved before it goes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel || MainForm.IsClosing)
                return;

            if (!DisableWarning)
            {
                if (WindowOptions.MinimizeOnClose && IsMdiChild && (IsMessageWindow || windowType == WindowType.Server))
                {
                    e.Cancel = true;
                    WindowState = FormWindowState.Minimized;
                    return;
                }

                bool ask = ((windowType == WindowType.Server || windowType == WindowType.Status) && General.AskOnCloseServer) ||
                           (windowType == WindowType.Channel && General.AskOnCloseChannel) ||
                           ((windowType == WindowType.Private || windowType == WindowType.Chat) && General.AskOnCloseQuery);
                if (ask && RtlAwareBox.Show(this, Language.AreYouSureYouWantToCloseThisWindow, Language.Warning,
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.OK)
                {
                    e.Cancel = true;
                    return;
                }
            }

            WindowOptions.SaveWindow(this);
        }

        /// <summary>
        /// Parts a joined channel, quits and drops the server of a status window, and takes the
        /// window out of the window list, the bars and the plugins' view.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (MainForm.IsClosing)
                return;

            if (windowType == WindowType.Channel && server != null && server.IsConnected && ChannelStatus == ChannelStatus.Joined)
            {
                Options.Options.MainForm.IrcCore.Part(server, windowName,
                    Options.Options.GetPartMessage(server, server.Channels.ContainsKey(windowName) ? server.Channels[windowName] : null));
            }

            if (!WindowControl.Windows.Contains(this))
                return;

            PluginControl.PluginHostv2.SendWindowClose(WindowWrapperv2);
            WindowControl.Windows.Remove(this);
            WindowControl.RemoveDock(this, true);
            Logging.UnlockFile(this);

            // The server quits first, so its channels close without parting one by one.
            if ((windowType == WindowType.Server || windowType == WindowType.Status) && server != null)
            {
                if (server.IsConnected || server.IsConnecting || server.IsReconnecting)
                    Options.Options.MainForm.IrcCore.Disconnect(Name, true, Options.Options.GetQuitMessage(server));
                CloseAssociatedWindows();
                Options.Options.MainForm.IrcCore.Remove(Name);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Activating a window makes it the selected one and marks it read.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (MainForm.IsClosing || !WindowControl.Windows.Contains(this))
                return;
            if (IsTaskBarFlashing)
            {
                IsTaskBarFlashing = false;
                Highlights.StopFlashWindow(Handle);
            }
            WindowControl.ResetWindow(this);
            WindowControl.SetSelectedGlobally(Name);
        }

        /// <summary>
        /// Keeps the normal bounds and the state before minimizing, and sends the win.* events of
        /// custom windows.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (WindowState == FormWindowState.Normal && !fullScreen)
            {
                realHeight = Height;
                realWidth = Width;
            }

            if (pictureWindow)
                ResizeBitmap(ClientSize.Width, ClientSize.Height);

            if (WindowState != currentWindowState)
            {
                if (WindowState == FormWindowState.Minimized)
                    lastWindowState = currentWindowState;
                currentWindowState = WindowState;
                if (windowType == WindowType.Custom)
                    Scripting.OnMouse(WindowState == FormWindowState.Minimized
                                          ? Scripting.CustomEventsEnum.Minimize
                                          : WindowState == FormWindowState.Maximized
                                                ? Scripting.CustomEventsEnum.Maximize
                                                : Scripting.CustomEventsEnum.Restore, this);
                return;
            }

            if (windowType == WindowType.Custom && WindowState != FormWindowState.Minimized)
                Scripting.OnMouse(Scripting.CustomEventsEnum.Resize, this);
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (WindowState == FormWindowState.Normal && !fullScreen)
                realLocation = Location;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!pictureWindow || bitmap == IntPtr.Zero)
            {
                base.OnPaint(e);
                return;
            }
            using (var image = Image.FromHbitmap(bitmap))
                e.Graphics.DrawImageUnscaled(image, 0, 0);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (pictureWindow)
                MouseEvent(Scripting.CustomEventsEnum.Mouse, e);
        }

        /// <summary>
        /// Picture windows record left clicks and send the sclick, mclick and rclick events.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!pictureWindow || e.Clicks > 1)
                return;
            switch (e.Button)
            {
                case MouseButtons.Left:
                    clicks.Add(e.Location);
                    MouseEvent(Scripting.CustomEventsEnum.SIngleClick, e);
                    break;
                case MouseButtons.Middle:
                    MouseEvent(Scripting.CustomEventsEnum.MiddleClick, e);
                    break;
                case MouseButtons.Right:
                    MouseEvent(Scripting.CustomEventsEnum.RightClick, e);
                    break;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!pictureWindow)
                return;
            if (e.Button == MouseButtons.Left)
                MouseEvent(Scripting.CustomEventsEnum.UpClick, e);
            else if (e.Button == MouseButtons.Middle)
                MouseEvent(Scripting.CustomEventsEnum.UpMiddleClick, e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (!pictureWindow)
                return;
            switch (e.Button)
            {
                case MouseButtons.Left:
                    MouseEvent(Scripting.CustomEventsEnum.DoubleClick, e);
                    break;
                case MouseButtons.Middle:
                    MouseEvent(Scripting.CustomEventsEnum.DoubleMiddleclick, e);
                    break;
                case MouseButtons.Right:
                    MouseEvent(Scripting.CustomEventsEnum.DoubleRightClick, e);
                    break;
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (pictureWindow && e.Delta != 0)
                MouseEvent(e.Delta > 0 ? Scripting.CustomEventsEnum.WheelUp : Scripting.CustomEventsEnum.WheelDown, e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (pictureWindow)
                Scripting.OnMouse(Scripting.CustomEventsEnum.Leave, this);
        }

        private void MouseEvent(Scripting.CustomEventsEnum eventsEnum, MouseEventArgs e)
        {
            Scripting.OnMouse(eventsEnum, this, string.Empty, false, true, e.X, e.Y, (int)e.Button);
        }

        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            if (bitmap != IntPtr.Zero)
            {
                NativeMethods.DeleteObject(bitmap);
                bitmap = IntPtr.Zero;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(500, 400);
            KeyPreview = true;
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
        }

        #endregion
    }
}
