/*
 * Builds the docking layer around the main window: ten fixed monitor tabs (server and channel text
 * views, six data grids, treebar and nicklist) held in four per-side lists of DockContainer plus
 * four pinned strips for collapsed tabs. The Add* methods pass incoming messages through
 * include/exclude lists, duplicate checks and row caps into those monitors. Layout is saved as
 * ¦-separated Key=Value lines in a "[Docking]" section and read back by LoadDocking, LoadDock and
 * LoadTab, with container lines before panel lines and panel lines before tab lines. Static
 * setters reach the live instance through Options.Options.MainForm.DockManager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.IRC.Scripting.Dialogs;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using Color = ZensaLix.Utils.Enums.Color;

namespace ZensaLix.GUI.Docking
{
    #region DockManager

    /// <summary>
    /// Class for all things Docking.
    /// </summary>
    internal sealed class DockManager
    {

        #region Variables

        #region Events

        /// <summary>
        /// One overlay form shared by all instances; the constructor hides it.
        /// </summary>
        internal static readonly OverlayForm OverlayForm = new OverlayForm();
        /// <summary>
        /// Maps an event name to a stored int that ShowEvent compares with the Enums.ShowEvent
        /// values; a name with no entry, or with any other stored value, falls back to the caller's
        /// default.
        /// </summary>
        internal static readonly Dictionary<Enums.EventName, int> Events = new Dictionary<Enums.EventName, int>();

        #endregion

        #region Monitors

        internal static int ShowMessages = 0;
        /// <summary>
        /// When a flag is true, SaveMonitorData writes that grid to a file under Cache/Monitor in
        /// the config folder, and LoadMonitorData reads back at most that monitor's buffer count of
        /// lines.
        /// </summary>
        internal static bool SavePrivMonitor = false;
        internal static bool SaveNoticeMonitor = false;
        internal static bool SaveHighlightMonitor = false;
        internal static bool SaveUrlMonitor = false;

        #endregion

        #region Items

        internal static string TimeFormat = Resources.DefaultMsgTimeStamp;
        internal static PopupPinnedForm PopupPinnedForm = null;
        internal static Tab LastTabPage = null;
        /// <summary>
        /// Entries are plain names (network, channel, nick) or "network:channel" keys. An Include
        /// match lets a message through even when its Monitor* flag is off. Exclude is ANDed with
        /// the rest of each filter, so it wins over both the flag and an Include entry.
        /// </summary>
        internal static readonly CsList ExcludeWindows = new CsList();
        /// <summary>
        /// Checked in every Add* filter alongside the matching Monitor* flag; a match is enough on
        /// its own to pass that part of the test.
        /// </summary>
        internal static readonly CsList IncludeWindows = new CsList();

        #endregion

        #region Fonts

        /// <summary>
        /// Used when the server and channel text views are built in the constructor; SetServerFont
        /// and SetChannelFont replace these values and rebuild the view's font only when something
        /// changed.
        /// </summary>
        internal static string ServerFont = "Verdana";
        internal static int ServerFontSize = 9;
        internal static FontStyle ServerFontStyle = FontStyle.Regular;
        internal static string ChannelFont = "Verdana";
        internal static int ChannelFontSize = 9;
        internal static FontStyle ChannelFontStyle = FontStyle.Regular;
        /// <summary>
        /// Font for the grids, their headers and the dock tab controls, applied by SetOtherFont.
        /// </summary>
        internal static string OtherFont = "Microsoft Sans Serif";
        internal static int OtherFontSize = 8;
        internal static FontStyle OtherFontStyle = FontStyle.Regular;

        #endregion

        #region Fields
        /// <summary>
        /// Backing value for ShowScrollbars; the constructor copies it into each data grid's scroll
        /// settings.
        /// </summary>
        private static bool showScrollbars = true;
        /// <summary>
        /// Line cap for the channel text view and also the size of the channel duplicate history in
        /// AddChannelMessage.
        /// </summary>
        private static int channelBufferMax = 100;
        /// <summary>
        /// Line cap for the server text view and also the size of the server duplicate history in
        /// AddServerMessage.
        /// </summary>
        private static int serverBufferMax = 100;
        /// <summary>
        /// Backing value for PreferVertical; it decides the order in which AddMonitorDocks adds
        /// containers to the main form.
        /// </summary>
        private static bool preferVertical = false;
        #endregion

        #region Public
        /// <summary>
        /// Controls both scroll bars of the six data grids on the live instance. The server and
        /// channel text views are not touched here; SetScrollbar handles them.
        /// </summary>
        internal static bool ShowScrollbars {
            get {
                return showScrollbars;
            }
            set {
                // Acts only on a real change, so assigning the same value does no work on the
                // grids.
                if (value != showScrollbars) {
                    showScrollbars = value;
                    Options.Options.MainForm.DockManager.PrivateMessageDataGrid.VerticalScrollVisible = ShowScrollbars;
                    Options.Options.MainForm.DockManager.PrivateMessageDataGrid.HorizontalScrollVisible = ShowScrollbars;
                    Options.Options.MainForm.DockManager.NoticeMessageDataGrid.VerticalScrollVisible = ShowScrollbars;
                    Options.Options.MainForm.DockManager.NoticeMessageDataGrid.HorizontalScrollVisible = ShowScrollbars;
                    Options.Options.MainForm.DockManager.HighlightDataGrid.VerticalScrollVisible = ShowScrollbars;
                    Options.Options.MainForm.DockManager.HighlightDataGrid.HorizontalScrollVisible = ShowScrollbars;
                    Options.Options.MainForm.DockManager.NotifyDataGrid.VerticalScrollVisible = ShowScrollbars;
                    Options.Options.MainForm.DockManager.NotifyDataGrid.HorizontalScrollVisible = ShowScrollbars;
                    Options.Options.MainForm.DockManager.UrlCatcherDataGrid.VerticalScrollVisible = ShowScrollbars;
                    Options.Options.MainForm.DockManager.UrlCatcherDataGrid.HorizontalScrollVisible = ShowScrollbars;
                    Options.Options.MainForm.DockManager.DccTransferDataGrid.VerticalScrollVisible = ShowScrollbars;
                    Options.Options.MainForm.DockManager.DccTransferDataGrid.HorizontalScrollVisible = ShowScrollbars;
                }
            }
        }

        /// <summary>
        /// When this is true, left and right containers are added to the main form after top and
        /// bottom ones and so take the full height; when false, top and bottom take the full width.
        /// </summary>
        internal static bool PreferVertical {
            get {
                return preferVertical;
            }
            set {
                if (preferVertical == value) {
                    return;
                }
                preferVertical = value;
                // Passing null adds no new container; it only re-adds every existing container in
                // the new order.
                Options.Options.MainForm.DockManager.AddMonitorDocks(null);
            }
        }

        /// <summary>
        /// The new cap is pushed to the text view only when it differs, but is stored every time.
        /// AddChannelMessage reads it on each call to trim its duplicate history.
        /// </summary>
        internal static int ChannelBuffer {
            get {
                return channelBufferMax;
            }
            set {
                if (value != channelBufferMax) {
                    Options.Options.MainForm.DockManager.ChannelTextView.MaxBuffer = value;
                }
                channelBufferMax = value;
            }
        }

        /// <summary>
        /// Same pattern as ChannelBuffer for the server text view and the server duplicate history.
        /// </summary>
        internal static int ServerBuffer {
            get {
                return serverBufferMax;
            }
            set {
                if (value != serverBufferMax) {
                    Options.Options.MainForm.DockManager.ServerTextView.MaxBuffer = value;
                }
                serverBufferMax = value;
            }
        }

        /// <summary>
        /// When a flag is false, that monitor only takes messages whose source is named in
        /// IncludeWindows.
        /// </summary>
        internal static bool MonitorChannels = true;
        internal static bool MonitorServers = true;
        internal static bool MonitorPrivate = true;
        internal static bool MonitorNotice = true;
        internal static bool MonitorHighlights = true;
        internal static bool MonitorUrls = true;
        /// <summary>
        /// For the two text views this uses a history of recent "source¦text" keys; for the grids
        /// it scans the rows already shown.
        /// </summary>
        internal static bool IgnoreDuplicates = true;
        /// <summary>
        /// When true, AddChannelMessage and AddPrivMessage skip messages whose window compares
        /// equal to WindowControl.SelectedWindow.
        /// </summary>
        internal static bool ExcluteActive = false;

        /// <summary>
        /// Row caps for the four message grids. After each AddRow the oldest rows are removed until
        /// NonSortedRows.Count is no more than the cap; LoadMonitorData also uses them as the
        /// number of file lines to read.
        /// </summary>
        internal static int PrivateBuffer = 100;
        internal static int NoticeBuffer = 100;
        internal static int HighlightBuffer = 100;
        internal static int UrlBuffer = 100;

        internal static bool ServerTimestamp = true;
        internal static bool ServerNetwork = true;
        internal static bool ChannelTimestamp = true;
        internal static bool ChannelNetwork = true;
        #endregion
        #endregion
        #region Properties

        /// <summary>
        /// The four pinned strips are created once in the constructor and never join the side
        /// lists, so they are not searched by GetTabPos, RemovePanels or FixSize.
        /// </summary>
        internal DockContainer LeftPinnedPanel {
            get { return leftPinnedPanel; }
        }
        internal DockContainer RightPinnedPanel {
            get { return rightPinnedPanel; }
        }
        internal DockContainer TopPinnedPanel {
            get { return topPinnedPanel; }
        }
        internal DockContainer BottomPinnedPanel {
            get { return bottomPinnedPanel; }
        }

        /// <summary>
        /// Index 0 of each side list is the container nearest that edge of the window:
        /// AddMonitorDocks adds them to the form from the end of the list back to 0. The saved
        /// container index in the layout is the position in this list.
        /// </summary>
        internal List<DockContainer> LeftDocks { get; } = new List<DockContainer>();
        internal List<DockContainer> RightDocks { get; } = new List<DockContainer>();
        internal List<DockContainer> TopDocks { get; } = new List<DockContainer>();
        internal List<DockContainer> BottomDocks { get; } = new List<DockContainer>();
        /// <summary>
        /// Tabs that have been undocked into a DockForm, with their enabled, docked and visible
        /// state. Once a tab has an entry here, ToggleDock only closes or reopens its DockForm.
        /// </summary>
        internal Dictionary<Tab, FormStruct> FormDocks { get; } = new Dictionary<Tab, FormStruct>();

        /// <summary>
        /// True when at least one container without a locked tab header is visible. Containers that
        /// IsPinned reports (any locked header, as on the treebar and nicklist tabs) are ignored,
        /// so ToggleAllDocks never hides or counts them.
        /// </summary>
        internal bool IsVisible {
            get {
                for (var i = 0; i < LeftDocks.Count; i++) {
                    if (!IsPinned(LeftDocks[i]) && LeftDocks[i].Visible) {
                        return true;
                    }
                }
                for (var i = 0; i < RightDocks.Count; i++) {
                    if (!IsPinned(RightDocks[i]) && RightDocks[i].Visible) {
                        return true;
                    }
                }
                for (var i = 0; i < TopDocks.Count; i++) {
                    if (!IsPinned(TopDocks[i]) && TopDocks[i].Visible) {
                        return true;
                    }
                }
                for (var i = 0; i < BottomDocks.Count; i++) {
                    if (!IsPinned(BottomDocks[i]) && BottomDocks[i].Visible) {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The ten monitor tabs are built once in the constructor with Tags 0 to 9; FindTabPage
        /// maps those Tags back to tabs when a layout is loaded.
        /// </summary>
        internal Tab ServerMonitor {
            get { return serverMonitor; }
        }

        internal Tab ChannelMonitor {
            get { return channelMonitor; }
        }

        internal Tab PrivateMonitor {
            get { return privateMonitor; }
        }

        internal Tab NoticeMonitor {
            get { return noticeMonitor; }
        }

        internal Tab HighlightMonitor {
            get { return highlightMonitor; }
        }

        internal Tab UrlMonitor {
            get { return urlMonitor; }
        }

        internal Tab TransferMonitor {
            get { return transferMonitor; }
        }

        internal Tab NotifyMonitor {
            get { return notifyMonitor; }
        }

        internal Tab TreebarMonitor {
            get { return treebarMonitor; }
        }

        internal Tab NicklistMonitor {
            get { return nicklistMonitor; }
        }

        internal TextView ChannelTextView {
            get { return channelTextView; }
        }

        internal TextView ServerTextView {
            get { return serverTextView; }
        }

        internal DccTransferDataGrid DccTransferDataGrid {
            get { return dccTransferDataGrid; }
        }

        internal HighlightDataGrid HighlightDataGrid {
            get { return highlightDataGrid; }
        }

        internal NoticeMessageDataGrid NoticeMessageDataGrid {
            get { return noticeMessageDataGrid; }
        }

        internal NotifyDataGrid NotifyDataGrid {
            get { return notifyDataGrid; }
        }

        internal PrivateMessageDataGrid PrivateMessageDataGrid {
            get { return privateMessageDataGrid; }
        }

        internal UrlCatcherDataGrid UrlCatcherDataGrid {
            get { return urlCatcherDataGrid; }
        }

        internal NicklistBox NicklistBox {
            get { return nicklistBox; }
        }

        internal Treebar Treebar {
            get { return treebar; }
        }

        /// <summary>
        /// The setter stores and pushes the value to the live server text view on every assignment,
        /// with no change check.
        /// </summary>
        internal static bool ServerNickColumn {
            get {
                return serverNickcolumn;
            }
            set {
                serverNickcolumn = value;
                Options.Options.MainForm.DockManager.ServerTextView.UseNickColumn = serverNickcolumn;
            }
        }

        /// <summary>
        /// Same as ServerNickColumn for the channel text view.
        /// </summary>
        internal static bool ChannelNickColumn {
            get {
                return channelNickcolumn;
            }
            set {
                channelNickcolumn = value;
                Options.Options.MainForm.DockManager.ChannelTextView.UseNickColumn = channelNickcolumn;
            }
        }

        internal static bool IsLoaded {
            get { return isLoaded; }
            set { isLoaded = value; }
        }
        #endregion

        #region Fields

        private static bool serverNickcolumn;
        private static bool channelNickcolumn;
        internal static bool ServerDayChanged = false;
        internal static bool ChannelDayChanged = false;

        /// <summary>
        /// Each monitor tab is readonly: it can move between containers, pinned strips and
        /// DockForms but is never replaced.
        /// </summary>
        private readonly Tab serverMonitor;
        private readonly Tab channelMonitor;
        private readonly Tab privateMonitor;
        private readonly Tab noticeMonitor;
        private readonly Tab highlightMonitor;
        private readonly Tab urlMonitor;
        private readonly Tab transferMonitor;
        private readonly Tab notifyMonitor;
        private readonly Tab treebarMonitor;
        private readonly Tab nicklistMonitor;
        private readonly DccTransferDataGrid dccTransferDataGrid;
        private readonly HighlightDataGrid highlightDataGrid;
        private readonly NoticeMessageDataGrid noticeMessageDataGrid;
        private readonly NotifyDataGrid notifyDataGrid;
        private readonly PrivateMessageDataGrid privateMessageDataGrid;
        private readonly UrlCatcherDataGrid urlCatcherDataGrid;
        private readonly NicklistBox nicklistBox;
        private readonly TextView channelTextView;
        private readonly TextView serverTextView;
        private readonly Treebar treebar;

        private readonly DockContainer leftPinnedPanel;
        private readonly DockContainer rightPinnedPanel;
        private readonly DockContainer topPinnedPanel;
        private readonly DockContainer bottomPinnedPanel;

        private static bool isLoaded;

        /// <summary>
        /// Recent "channel¦text" keys used to drop repeated channel lines, trimmed to ChannelBuffer
        /// entries and emptied whenever the channel view raises OnClear.
        /// </summary>
        private readonly CsList channelBuffer = new CsList();
        /// <summary>
        /// Recent "network¦text" keys for the server monitor, trimmed to ServerBuffer entries and
        /// emptied by ServerBufferClear.
        /// </summary>
        private readonly CsList serverBuffer = new CsList();
        #endregion

        #region Constructor

        /// <summary>
        /// Instantiate objects needed for docking.
        /// </summary>
        internal DockManager() {

            #region Pinned Window Container/Panel/Tabs

            // Each pinned strip gets one DockPanel whose tab control draws tabs along the strip's
            // edge; the left and right strips write tab text downward. All four start hidden, and
            // AdjustPinnedSize shows those that hold tabs.
            leftPinnedPanel = new DockContainer(DockStyle.Left, true);
            var panel = new DockPanel(DockStyle.Top, leftPinnedPanel) {
                CustomTabControl = { TabLocation = TabLocation.LeftTop, TextDirection = TextDirection.Down }
            };
            leftPinnedPanel.Visible = false;
            leftPinnedPanel.Panels.Add(panel);
            leftPinnedPanel.Controls.Add(panel);

            rightPinnedPanel = new DockContainer(DockStyle.Right, true);
            panel = new DockPanel(DockStyle.Top, rightPinnedPanel) {
                CustomTabControl = { TabLocation = TabLocation.RightTop, TextDirection = TextDirection.Down }
            };
            rightPinnedPanel.Visible = false;
            rightPinnedPanel.Panels.Add(panel);
            rightPinnedPanel.Controls.Add(panel);

            // Top and bottom strips dock their panel to the left, so tabs run along the strip's
            // length.
            topPinnedPanel = new DockContainer(DockStyle.Top, true);
            topPinnedPanel.Visible = false;
            panel = new DockPanel(DockStyle.Left, topPinnedPanel) {
                CustomTabControl = { TabLocation = TabLocation.TopLeft }
            };
            topPinnedPanel.Panels.Add(panel);
            topPinnedPanel.Controls.Add(panel);

            bottomPinnedPanel = new DockContainer(DockStyle.Bottom, true);
            bottomPinnedPanel.Visible = false;
            panel = new DockPanel(DockStyle.Left, bottomPinnedPanel) {
                CustomTabControl = { TabLocation = TabLocation.BottomLeft }
            };
            bottomPinnedPanel.Panels.Add(panel);
            bottomPinnedPanel.Controls.Add(panel);

            OverlayForm.Visible = false;
            #endregion

            #region Server

            // Tag 0 is the key FindTabPage uses for this tab, and RecursiveSaveDock writes the Tag
            // into each saved tab line.
            serverMonitor = new Tab {
                Margin = new Padding(0),
                Padding = new Padding(0),
                Name = "server",
                Text = Language.ServerMessages,
                Tag = 0
            };
            serverTextView = new TextView(TextView.TextViewType.IsServer) {
                UseLineMarker = false,
                MaxBuffer = ServerBuffer
            };
            // Clearing the view also empties serverBuffer, so lines that are no longer shown stop
            // blocking new identical lines.
            serverTextView.OnClear += ServerBufferClear;
            serverTextView.CreateFont(ServerFont, ServerFontSize, ServerFontStyle);
            serverTextView.UseNickColumn = ServerNickColumn;
            serverTextView.NickColumnWidth = Messages.NickColumnWidth;
            // The search box and the text view hold references to each other; the box is added to
            // the tab after the header.
            var searchBox = new SearchBox(serverTextView);
            serverTextView.SearchBox = searchBox;
            serverMonitor.Controls.Add(serverTextView);
            // The DockPanelTop header is what FindDockPanelTop finds; SetPanelHeaderSize sets its
            // height and its Pinned and Locked flags drive IsPinned and saving.
            var header = new DockPanelTop(serverMonitor) { Dock = DockStyle.Top };
            serverMonitor.Controls.Add(header);
            serverMonitor.Controls.Add(searchBox);
            // Control order matters elsewhere: LoadDock, LoadTab and RecursiveSaveDock read
            // Controls[0] as the content (grid or text view), SetOtherFont sets Controls[1], and
            // IsPinned(Tab) needs more than one control to find a header.
            serverMonitor.Controls[0].BringToFront();
            #endregion

            #region Channel

            channelMonitor = new Tab {
                Margin = new Padding(0),
                Padding = new Padding(0),
                Name = "channel",
                Text = Language.ChannelMessages,
                Tag = 1
            };
            channelTextView = new TextView(TextView.TextViewType.IsChannel) {
                UseLineMarker = false,
                MaxBuffer = ChannelBuffer
            };
            channelTextView.OnClear += ChannelBufferClear;
            channelTextView.CreateFont(ChannelFont, ChannelFontSize, ChannelFontStyle);
            channelTextView.UseNickColumn = ChannelNickColumn;
            channelTextView.NickColumnWidth = Messages.NickColumnWidth;
            searchBox = new SearchBox(channelTextView);
            channelTextView.SearchBox = searchBox;
            channelMonitor.Controls.Add(channelTextView);
            header = new DockPanelTop(channelMonitor) { Dock = DockStyle.Top };
            channelMonitor.Controls.Add(header);
            channelMonitor.Controls.Add(searchBox);
            channelMonitor.Controls[0].BringToFront();
            #endregion

            #region Private

            privateMonitor = new Tab {
                Margin = new Padding(0),
                Padding = new Padding(0),
                Name = "priv",
                Text = Language.PrivateMessages,
                Tag = 2
            };
            // Scroll bars start from the ShowScrollbars setting; later changes arrive through its
            // setter.
            privateMessageDataGrid = new PrivateMessageDataGrid {
                VerticalScrollVisible = ShowScrollbars,
                HorizontalScrollVisible = ShowScrollbars
            };
            privateMonitor.Controls.Add(privateMessageDataGrid);
            header = new DockPanelTop(privateMonitor) { Dock = DockStyle.Top };
            privateMonitor.Controls.Add(header);
            #endregion

            #region Notice

            noticeMonitor = new Tab {
                Margin = new Padding(0),
                Padding = new Padding(0),
                Name = "notice",
                Text = Language.Notices,
                Tag = 3
            };
            noticeMessageDataGrid = new NoticeMessageDataGrid {
                VerticalScrollVisible = ShowScrollbars,
                HorizontalScrollVisible = ShowScrollbars
            };
            noticeMonitor.Controls.Add(noticeMessageDataGrid);
            header = new DockPanelTop(noticeMonitor) { Dock = DockStyle.Top };
            noticeMonitor.Controls.Add(header);
            #endregion

            #region Highlights

            highlightMonitor = new Tab {
                Margin = new Padding(0),
                Padding = new Padding(0),
                Name = "highlights",
                Text = Language.Highlights,
                Tag = 4
            };
            highlightDataGrid = new HighlightDataGrid {
                VerticalScrollVisible = ShowScrollbars,
                HorizontalScrollVisible = ShowScrollbars
            };
            highlightMonitor.Controls.Add(highlightDataGrid);
            header = new DockPanelTop(highlightMonitor) { Dock = DockStyle.Top };
            highlightMonitor.Controls.Add(header);
            #endregion

            #region Notify

            notifyMonitor = new Tab {
                Margin = new Padding(0),
                Padding = new Padding(0),
                Name = "notify",
                Text = Language.Notify,
                Tag = 5
            };
            notifyDataGrid = new NotifyDataGrid {
                VerticalScrollVisible = ShowScrollbars,
                HorizontalScrollVisible = ShowScrollbars
            };
            notifyMonitor.Controls.Add(notifyDataGrid);
            header = new DockPanelTop(notifyMonitor) { Dock = DockStyle.Top };
            notifyMonitor.Controls.Add(header);
            #endregion

            #region URL Catcher

            urlMonitor = new Tab {
                Margin = new Padding(0),
                Padding = new Padding(0),
                Name = "urlcatcher",
                Text = Language.URLCatcher,
                Tag = 6
            };
            urlCatcherDataGrid = new UrlCatcherDataGrid {
                VerticalScrollVisible = ShowScrollbars,
                HorizontalScrollVisible = ShowScrollbars
            };
            urlMonitor.Controls.Add(urlCatcherDataGrid);
            header = new DockPanelTop(urlMonitor) { Dock = DockStyle.Top };
            urlMonitor.Controls.Add(header);
            #endregion

            #region Transfers

            transferMonitor = new Tab {
                Margin = new Padding(0),
                Padding = new Padding(0),
                Name = "transfers",
                Text = Language.Transfers,
                Tag = 7
            };
            dccTransferDataGrid = new DccTransferDataGrid {
                VerticalScrollVisible = ShowScrollbars,
                HorizontalScrollVisible = ShowScrollbars
            };
            transferMonitor.Controls.Add(dccTransferDataGrid);
            header = new DockPanelTop(transferMonitor) { Dock = DockStyle.Top };
            transferMonitor.Controls.Add(header);
            #endregion

            #region Treebar

            // The treebar header is created Locked, so IsPinned reports any container holding it
            // and ToggleAllDocks and IsVisible leave that container alone.
            treebar = new Treebar();
            treebarMonitor = new Tab {
                Margin = new Padding(0),
                Padding = new Padding(0),
                Name = "treebar",
                Text = Language.Treebar,
                Tag = 8
            };
            treebarMonitor.Controls.Add(treebar);
            header = new DockPanelTop(treebarMonitor) { Dock = DockStyle.Top, Locked = true };
            treebarMonitor.Controls.Add(header);
            #endregion

            #region NickList

            nicklistMonitor = new Tab {
                Margin = new Padding(0),
                Padding = new Padding(0),
                Name = "nicklist",
                Text = Language.Nicklist,
                Tag = 9
            };
            // Each time the nicklist tab gets a parent, the box is synced to the selected window
            // without forcing, and a handler is added to that parent's VisibleChanged that forces
            // a full resync whenever the container is shown or hidden.
            nicklistMonitor.ParentChanged += delegate
            {
                // The event also fires when the tab is removed; with no parent there is nothing to
                // sync or subscribe to.
                if (nicklistMonitor.Parent == null) {
                    return;
                }
                SyncNicklist(WindowControl.GetFormWindow(WindowControl.SelectedWindow), false);
                nicklistMonitor.Parent.VisibleChanged += delegate
                {
                    SyncNicklist(WindowControl.GetFormWindow(WindowControl.SelectedWindow), true);
                };
            };
            // Starts with no window; SyncNicklist assigns FormWindow when a window is selected.
            nicklistBox = new NicklistBox(null) {
                Dock = DockStyle.Fill
            };
            nicklistBox.CreateFont(NicklistBox.NicklistFont, NicklistBox.NicklistFontSize, NicklistBox.NicklistFontStyle);
            nicklistBox.ToggleButtons(NicklistBox.NicklistShowButtons, false);
            nicklistMonitor.Controls.Add(nicklistBox);
            // Locked like the treebar header, with the same effect on ToggleAllDocks and
            // IsVisible.
            header = new DockPanelTop(nicklistMonitor) { Dock = DockStyle.Top, Locked = true };
            nicklistMonitor.Controls.Add(header);
            #endregion
        }
        #endregion

        #region Methods

        #region Internal

        #region Utils

        /// <summary>
        /// Get the form for the selected tab.
        /// </summary>
        /// <param name="tabPage">TabPage</param>
        /// <returns>Form</returns>
        internal Form GetForm(Tab tabPage) {

            // Returns the first Form among the tab's children, or null for a null tab or a monitor
            // tab. A tab holding a Form is one built by CreateTabpageFromForm.
            Form form = null;
            if (tabPage == null) {
                return null;
            }

            for (var i = 0; i < tabPage.Controls.Count; i++) {
                form = tabPage.Controls[i] as Form;
                if (form != null) {
                    break;
                }
            }

            return form;
        }

        /// <summary>
        /// Remove a docked form from the container in which it is contained.
        /// </summary>
        /// <param name="form">The form to be removed.</param>
        internal void RemoveWindow(Form form) {
            // Only acts when the form's direct parent is exactly of type Tab; GetType equality
            // means a subclass of Tab does not match. The form stays inside the tab, which is
            // taken out of its tab control.
            if (form == null || form.Parent == null || form.Parent.GetType() != typeof(Tab)) {
                return;
            }
            var tabPage = form.Parent as Tab;

            // With a parented tab that has no FormDocks entry, ToggleDock removes it from its tab
            // control and calls RemovePanels.
            Options.Options.MainForm.DockManager.ToggleDock(tabPage);
            Options.Options.MainForm.DockManager.RemovePanels();
        }

        /// <summary>
        /// Remove a docked form from the container in which it is contained and undock it.
        /// </summary>
        /// <param name="form">The form to be removed.</param>
        internal void UndockWindow(Form form) {
            // Same type check as RemoveWindow: only forms hosted directly in a Tab are undocked.
            if (form == null || form.Parent == null || form.Parent.GetType() != typeof(Tab)) {
                return;
            }

            var tabPage = form.Parent as Tab;

            Options.Options.MainForm.DockManager.ToggleDock(tabPage);
            Options.Options.MainForm.DockManager.RemovePanels();

            // The form is detached before TopLevel is set, because Windows Forms does not let a
            // control that still has a parent become top-level.
            form.Parent = null;
            // Dialogs get back the size and location stored in DockSize and DockLocation and a
            // fixed dialog border; other forms just get a sizable border.
            if (form is DialogForm) {
                form.MaximizeBox = false;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.Dock = DockStyle.None;
                form.TopLevel = true;
                form.Size = (form as DialogForm).DockSize;
                form.Location = (form as DialogForm).DockLocation;
            }
            else {
                form.FormBorderStyle = FormBorderStyle.Sizable;
                form.Dock = DockStyle.None;
            }

            var formWindow = form as FormWindow;
            if (formWindow != null) {
                // FormWindow instances are also re-attached through WindowControl so the window
                // list knows they are free-standing again.
                WindowControl.AttachDetachWindow(form.Name, true);
            }
        }

        /// <summary>
        /// Pin or unpin all the tabs in this tab container.
        /// </summary>
        /// <param name="customTabControl">Tab Container</param>
        /// <param name="pin">True if we are pinning</param>
        internal void TogglePinnedTabs(CustomTabControl customTabControl, bool pin) {

            // Pinning moves every tab of the given tab control to the pinned strip on the same
            // side as its container; a container with another Dock value moves nothing, but its
            // tab control is still cleared below.
            if (pin) {
                foreach (var tabPage in customTabControl.Tabs) {
                    switch (customTabControl.DockPanel.DockContainer.Dock) {
                        case DockStyle.Left:
                            LeftPinnedPanel.CustomTabControl.Tabs.Add(tabPage);
                            break;
                        case DockStyle.Right:
                            RightPinnedPanel.CustomTabControl.Tabs.Add(tabPage);
                            break;
                        case DockStyle.Top:
                            TopPinnedPanel.CustomTabControl.Tabs.Add(tabPage);
                            break;
                        case DockStyle.Bottom:
                            BottomPinnedPanel.CustomTabControl.Tabs.Add(tabPage);
                            break;
                    }
                }
            }
            else {
                // Unpinning closes any popup showing a pinned tab, then rebuilds the tabs into a
                // new container on the same side.
                if (PopupPinnedForm != null) {
                    PopupPinnedForm.Close();
                }
                // The tabs are copied to a list first because NewTabControl takes an array and the
                // source collection is cleared afterwards.
                var tabs = new List<Tab>();
                foreach (var tabPage in customTabControl.Tabs) {
                    tabs.Add(tabPage);
                }
                var d = new DockContainer(customTabControl.DockPanel.DockContainer.Dock, false);
                // Panels are laid side by side (DockStyle.Left) in top and bottom containers and
                // stacked (DockStyle.Top) in left and right ones.
                d.NewTabControl(null, tabs.ToArray(), customTabControl.DockPanel.DockContainer.Dock == DockStyle.Bottom ||
                                                      customTabControl.DockPanel.DockContainer.Dock == DockStyle.Top
                    ? DockStyle.Left : DockStyle.Top, 0);
                AddMonitorDocks(d);
                if (customTabControl.DockPanel.DockContainer.Dock == DockStyle.Bottom ||
                    customTabControl.DockPanel.DockContainer.Dock == DockStyle.Top) {
                    // The new container is given 150 pixels across its docked edge: height for top
                    // and bottom, width for left and right.
                    d.Height = 150;
                }
                else {
                    d.Width = 150;
                }
            }
            // Emptying the source tab control lets RemovePanels drop its panel and container;
            // AdjustPinnedSize then resizes and shows or hides the strips.
            customTabControl.Tabs.Clear();
            AdjustPinnedSize();
            Options.Options.MainForm.DockManager.RemovePanels();
        }
        #endregion

        #region Event

        /// <summary>
        /// Does the specified Event ShowEvent or HideEvent
        /// </summary>
        /// <param name="eventName">EventName to check</param>
        /// <param name="hide">True if the event is hidden when no setting is stored.</param>
        /// <returns>True if event needs to be show, False otherwise.</returns>
        internal bool ShowEvent(Enums.EventName eventName, bool hide) {
            // A stored Show value returns true and Hide returns false. Without a usable entry the
            // result is !hide; for example, no entry and hide = true gives false.
            if (Events.ContainsKey(eventName)) {
                switch (Events[eventName]) {
                    case (int)Enums.ShowEvent.Show:
                        return true;
                    case (int)Enums.ShowEvent.Hide:
                        return false;
                }
            }
            return !hide;
        }
        #endregion

        #region Monitor

        #region General
        /// <summary>
        /// Find and resize tab header height.
        /// </summary>
        internal void ToggleHeader() {
            //Monitors
            SetPanelHeaderSize(serverMonitor);
            // Resizes the header of each of the ten monitor tabs, then of every tab in every
            // docked container, including tabs that wrap forms, and invalidates each container so
            // it repaints. Tabs on the pinned strips are reached only through the monitor tab
            // calls.
            SetPanelHeaderSize(channelMonitor);
            SetPanelHeaderSize(privateMonitor);
            SetPanelHeaderSize(highlightMonitor);
            SetPanelHeaderSize(urlMonitor);
            SetPanelHeaderSize(transferMonitor);
            SetPanelHeaderSize(notifyMonitor);
            SetPanelHeaderSize(treebarMonitor);
            SetPanelHeaderSize(nicklistMonitor);
            SetPanelHeaderSize(noticeMonitor);

            for (var i = 0; i < BottomDocks.Count; i++) {
                var container = BottomDocks[i];
                for (var j = 0; j < container.Panels.Count; j++) {
                    var panel = container.Panels[j];
                    if (panel.CustomTabControl == null) {
                        continue;
                    }
                    for (var k = 0; k < panel.CustomTabControl.Tabs.Count; k++) {
                        SetPanelHeaderSize(panel.CustomTabControl.Tabs[k]);
                    }
                }
                BottomDocks[i].Invalidate();
            }
            for (var i = 0; i < TopDocks.Count; i++) {
                var container = TopDocks[i];
                for (var j = 0; j < container.Panels.Count; j++) {
                    var panel = container.Panels[j];
                    if (panel.CustomTabControl == null) {
                        continue;
                    }
                    for (var k = 0; k < panel.CustomTabControl.Tabs.Count; k++) {
                        SetPanelHeaderSize(panel.CustomTabControl.Tabs[k]);
                    }
                }
                TopDocks[i].Invalidate();

            }
            for (var i = 0; i < LeftDocks.Count; i++) {
                var container = LeftDocks[i];
                for (var j = 0; j < container.Panels.Count; j++) {
                    var panel = container.Panels[j];
                    if (panel.CustomTabControl == null) {
                        continue;
                    }
                    for (var k = 0; k < panel.CustomTabControl.Tabs.Count; k++) {
                        SetPanelHeaderSize(panel.CustomTabControl.Tabs[k]);
                    }
                }
                LeftDocks[i].Invalidate();
            }
            for (var i = 0; i < RightDocks.Count; i++) {
                var container = RightDocks[i];
                for (var j = 0; j < container.Panels.Count; j++) {
                    var panel = container.Panels[j];
                    if (panel.CustomTabControl == null) {
                        continue;
                    }
                    for (var k = 0; k < panel.CustomTabControl.Tabs.Count; k++) {
                        SetPanelHeaderSize(panel.CustomTabControl.Tabs[k]);
                    }
                }
                RightDocks[i].Invalidate();
            }
        }

        /// <summary>
        /// Undock the passed in tabpage from its parent tabcontrol.
        /// </summary>
        /// <param name="tabPage">The tabpage to undock.</param>
        internal void Undock(Tab tabPage) {
            // A tab that wraps a form is undocked as that form. Otherwise the tab is moved into a
            // new DockForm; its first undock creates a FormDocks entry with Enabled true, Visible
            // true and Docked false.
            var form = Options.Options.MainForm.DockManager.GetForm(tabPage);
            if (form != null) {
                Options.Options.MainForm.DockManager.UndockWindow(form);
            }
            else {
                var dockForm = new DockForm(tabPage);

                if (!FormDocks.ContainsKey(tabPage)) {
                    var s = new FormStruct { Enabled = true };
                    FormDocks.Add(tabPage, s);
                }

                // A Docked entry makes the DockForm an MDI child of the main window instead of a
                // free window.
                if (FormDocks[tabPage].Docked) {
                    WindowControl.SetMdiParent(dockForm);
                }

                // The saved Visible flag decides whether the new DockForm is shown or only created
                // hidden.
                if (FormDocks[tabPage].Visible) {
                    dockForm.Show();
                }
                else {
                    dockForm.Hide();
                }
            }
        }

        /// <summary>
        /// Remove all panels marked for removal.
        /// </summary>
        internal void RemovePanels() {
            // The main form's controls are copied to an array first because RemoveMonitorDock
            // removes containers from that same collection during the loop.
            var controls = new Control[Options.Options.MainForm.Controls.Count];
            Options.Options.MainForm.Controls.CopyTo(controls, 0);

            for (var i = 0; i < controls.Length; i++) {
                if (!(controls[i] is DockContainer dockContainer)) {
                    continue;
                }

                if (dockContainer.CustomTabControl != null) {
                    // don't delete DockedForms
                    continue;
                }

                // For each container, only the first panel whose tab control is empty is removed
                // per call (every branch ends in break), and its space is handed to a neighbour.
                for (var j = 0; j < dockContainer.Panels.Count; j++) {
                    if (dockContainer.Panels[j].CustomTabControl.Tabs.Count != 0) {
                        continue;
                    }
                    var p = dockContainer.Panels[j];
                    // With fixed-size panels, the empty panel is removed from both Panels and
                    // Controls and the rest are resized, as long as the container still reports
                    // fixed-size panels afterwards.
                    if (dockContainer.HasFixedSizePanels) {
                        dockContainer.Panels.Remove(p);
                        if (dockContainer.HasFixedSizePanels) {
                            if (dockContainer.Controls.Contains(p)) {
                                dockContainer.Controls.Remove(p);
                            }
                            dockContainer.ResizePanels();
                            break;
                        }
                    }
                    // The first panel is empty and others remain: the next panel takes its space.
                    // For example, in a bottom container with panels 300 and 500 wide, removing
                    // the first leaves one 800 wide. Top and bottom containers grow width; side
                    // containers grow height.
                    if (dockContainer.Panels.Count > 1 && j == 0) {
                        var newPanel = dockContainer.Panels[j + 1];
                        dockContainer.Panels.Remove(p);
                        if (dockContainer.Dock == DockStyle.Top || dockContainer.Dock == DockStyle.Bottom) {
                            newPanel.Width += p.Width;
                        }
                        else {
                            newPanel.Height += p.Height;
                        }
                        break;
                    }
                    // A later panel is empty: the panel before it absorbs its width or height in
                    // the same way.
                    if (dockContainer.Panels.Count > 1 && j > 0) {
                        var newPanel = dockContainer.Panels[j - 1];
                        dockContainer.Panels.Remove(p);
                        if (dockContainer.Dock == DockStyle.Top || dockContainer.Dock == DockStyle.Bottom) {
                            newPanel.Width += p.Width;
                        }
                        else {
                            newPanel.Height += p.Height;
                        }
                        break;
                    }
                    if (dockContainer.Panels.Count > 1) {
                        dockContainer.Panels.Remove(p);
                        if (dockContainer.Dock == DockStyle.Top || dockContainer.Dock == DockStyle.Bottom) {
                            dockContainer.Panels[0].Width = dockContainer.Width;
                        }
                        else {
                            dockContainer.Panels[0].Height = dockContainer.Height;
                        }
                    }
                    else {
                        // A lone empty panel is removed, leaving the container with no panels.
                        dockContainer.Panels.Remove(p);
                    }
                    break;
                }

                // A container left with no panels is dropped from its side list and from the main
                // form; otherwise RefreshPanels lays out what remains.
                if (dockContainer.Panels.Count == 0) {
                    RemoveMonitorDock(dockContainer);
                }
                else {
                    dockContainer.RefreshPanels();
                }
            }
        }

        /// <summary>
        /// Toggle Scrollbars of main Server and Channel monitors
        /// </summary>
        /// <param name="show">Scrollbar mode.</param>
        internal void SetScrollbar(int show) {
            // Only mode 0 passes true to ToggleScrollbar and only mode 2 turns on AutoHide; any
            // other value, such as 1, gives false for both, on both text views.
            serverTextView.ToggleScrollbar(show == 0);
            serverTextView.ScrollBar.AutoHide = show == 2;
            channelTextView.ToggleScrollbar(show == 0);
            channelTextView.ScrollBar.AutoHide = show == 2;
        }

        /// <summary>
        /// Store and get information about a tabpage.
        /// </summary>
        /// <param name="tabPage">The tabpage.</param>
        /// <param name="dockStyle">The dock side.</param>
        /// <param name="container">The container.</param>
        /// <param name="panel">The panel.</param>
        /// <param name="tab">The tab.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="visible">If the tabpage is currently docked and visible.</param>
        /// <param name="pinned">If the tabpage is pinned.</param>
        /// <param name="locked">If the tabpage is locked.</param>
        internal void GetTabPos(Tab tabPage, out DockStyle dockStyle, out int container, out int panel, out int tab, out int width, out int height, out bool visible, out bool pinned, out bool locked) {
            // Defaults mean "not found": DockStyle.None, -1 indexes and sizes, all flags false.
            // Tabs held by the pinned strips or by DockForms are not in the side lists and report
            // these values.
            dockStyle = DockStyle.None;
            container = -1;
            panel = -1;
            tab = -1;
            width = -1;
            height = -1;
            visible = false;
            pinned = false;
            locked = false;

            // Searches Left, Right, Top and Bottom in that order and returns at the first match.
            // container, panel and tab are zero-based indexes into the side list, Panels and Tabs,
            // while InsertDock takes one-based values and subtracts 1.
            for (var i = 0; i < LeftDocks.Count; i++) {
                var dock = LeftDocks[i];
                for (var j = 0; j < dock.Panels.Count; j++) {
                    var p = dock.Panels[j];
                    if (p.CustomTabControl == null) {
                        continue;
                    }
                    for (var k = 0; k < p.CustomTabControl.Tabs.Count; k++) {
                        if (p.CustomTabControl.Tabs[k] != tabPage) {
                            continue;
                        }
                        var dockPanel = FindDockPanelTop(tabPage);
                        if (dockPanel != null) {
                            pinned = dockPanel.Pinned;
                            locked = dockPanel.Locked;
                        }
                        // width and height are the panel's size, while visible is the container's
                        // Visible flag.
                        width = p.Width;
                        height = p.Height;
                        visible = dock.Visible;
                        dockStyle = DockStyle.Left;
                        container = i;
                        panel = j;
                        tab = k;
                        return;
                    }
                }
            }
            for (var i = 0; i < RightDocks.Count; i++) {
                var dock = RightDocks[i];
                for (var j = 0; j < dock.Panels.Count; j++) {
                    var p = dock.Panels[j];
                    if (p.CustomTabControl == null) {
                        continue;
                    }
                    for (var k = 0; k < p.CustomTabControl.Tabs.Count; k++) {
                        if (p.CustomTabControl.Tabs[k] != tabPage) {
                            continue;
                        }
                        var dockPanel = FindDockPanelTop(tabPage);
                        if (dockPanel != null) {
                            pinned = dockPanel.Pinned;
                            locked = dockPanel.Locked;
                        }
                        width = p.Width;
                        height = p.Height;
                        visible = dock.Visible;
                        dockStyle = DockStyle.Right;
                        container = i;
                        panel = j;
                        tab = k;
                        return;
                    }
                }
            }
            for (var i = 0; i < TopDocks.Count; i++) {
                var dock = TopDocks[i];
                for (var j = 0; j < dock.Panels.Count; j++) {
                    var p = dock.Panels[j];
                    if (p.CustomTabControl == null) {
                        continue;
                    }
                    for (var k = 0; k < p.CustomTabControl.Tabs.Count; k++) {
                        if (p.CustomTabControl.Tabs[k] != tabPage) {
                            continue;
                        }
                        var dockPanel = FindDockPanelTop(tabPage);
                        if (dockPanel != null) {
                            pinned = dockPanel.Pinned;
                            locked = dockPanel.Locked;
                        }
                        width = p.Width;
                        height = p.Height;
                        visible = dock.Visible;
                        dockStyle = DockStyle.Top;
                        container = i;
                        panel = j;
                        tab = k;
                        return;
                    }
                }
            }

            for (var i = 0; i < BottomDocks.Count; i++) {
                var dock = BottomDocks[i];
                for (var j = 0; j < dock.Panels.Count; j++) {
                    var p = dock.Panels[j];
                    if (p.CustomTabControl == null) {
                        continue;
                    }
                    for (var k = 0; k < p.CustomTabControl.Tabs.Count; k++) {
                        if (p.CustomTabControl.Tabs[k] != tabPage) {
                            continue;
                        }
                        var dockPanel = FindDockPanelTop(tabPage);
                        if (dockPanel != null) {
                            pinned = dockPanel.Pinned;
                            locked = dockPanel.Locked;
                        }
                        width = p.Width;
                        height = p.Height;
                        visible = dock.Visible;
                        dockStyle = DockStyle.Bottom;
                        container = i;
                        panel = j;
                        tab = k;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Add monitor used Docks to main.
        /// </summary>
        /// <param name="dockContainer">DockContainer to add.</param>
        internal void AddMonitorDocks(DockContainer dockContainer = null) {
            // A new container gets a fixed name and goes to index 0 of its side list; Insert(0) on
            // a non-empty list and Add on an empty one both put it first, so it becomes the
            // container nearest the edge.
            if (dockContainer != null) {
                dockContainer.Name = "dockContainer";
                switch (dockContainer.Dock) {
                    case DockStyle.Top:
                        if (TopDocks.Count > 0) {
                            TopDocks.Insert(0, dockContainer);
                        }
                        else {
                            TopDocks.Add(dockContainer);
                        }
                        break;
                    case DockStyle.Bottom:
                        if (BottomDocks.Count > 0) {
                            BottomDocks.Insert(0, dockContainer);
                        }
                        else {
                            BottomDocks.Add(dockContainer);
                        }
                        break;
                    case DockStyle.Left:
                        if (LeftDocks.Count > 0) {
                            LeftDocks.Insert(0, dockContainer);
                        }
                        else {
                            LeftDocks.Add(dockContainer);
                        }
                        break;
                    case DockStyle.Right:
                        if (RightDocks.Count > 0) {
                            RightDocks.Insert(0, dockContainer);
                        }
                        else {
                            RightDocks.Add(dockContainer);
                        }
                        break;
                }
            }
            // Windows Forms docks children from the end of the Controls collection inward, and
            // re-adding a child already on the form sends it to the back, so whatever is added
            // later ends up nearer the window edge. Here left and right containers and strips are
            // added last and so take the full height.
            if (PreferVertical) {
                for (var i = TopDocks.Count - 1; i > -1; i--) {
                    Options.Options.MainForm.Controls.Add(TopDocks[i]);
                }
                for (var i = BottomDocks.Count - 1; i > -1; i--) {
                    Options.Options.MainForm.Controls.Add(BottomDocks[i]);
                }
                Options.Options.MainForm.Controls.Add(TopPinnedPanel);
                Options.Options.MainForm.Controls.Add(BottomPinnedPanel);

                // Lists are walked from the end to index 0 so that index 0, added last, sits
                // nearest the edge.
                for (var i = LeftDocks.Count - 1; i > -1; i--) {
                    Options.Options.MainForm.Controls.Add(LeftDocks[i]);
                }
                for (var i = RightDocks.Count - 1; i > -1; i--) {
                    Options.Options.MainForm.Controls.Add(RightDocks[i]);
                }
                Options.Options.MainForm.Controls.Add(LeftPinnedPanel);
                Options.Options.MainForm.Controls.Add(RightPinnedPanel);
            }
            else {
                // Default order: left and right first, then top and bottom, so top and bottom
                // containers span the full width and side containers fit between them.
                for (var i = LeftDocks.Count - 1; i > -1; i--) {
                    Options.Options.MainForm.Controls.Add(LeftDocks[i]);
                }
                for (var i = RightDocks.Count - 1; i > -1; i--) {
                    Options.Options.MainForm.Controls.Add(RightDocks[i]);
                }
                Options.Options.MainForm.Controls.Add(LeftPinnedPanel);
                Options.Options.MainForm.Controls.Add(RightPinnedPanel);

                for (var i = TopDocks.Count - 1; i > -1; i--) {
                    Options.Options.MainForm.Controls.Add(TopDocks[i]);
                }
                for (var i = BottomDocks.Count - 1; i > -1; i--) {
                    Options.Options.MainForm.Controls.Add(BottomDocks[i]);
                }
                Options.Options.MainForm.Controls.Add(TopPinnedPanel);
                Options.Options.MainForm.Controls.Add(BottomPinnedPanel);
            }
            // The tool strip panels are re-added after every container so they stay nearest the
            // window edges.
            Options.Options.MainForm.Controls.Add(Options.Options.MainForm.ToolStripPanelRight);
            Options.Options.MainForm.Controls.Add(Options.Options.MainForm.ToolStripPanelLeft);
            Options.Options.MainForm.Controls.Add(Options.Options.MainForm.ToolStripPanelBottom);
            Options.Options.MainForm.Controls.Add(Options.Options.MainForm.ToolStripPanelTop);
        }
        #endregion

        #region Monitors
        internal void AddServerMessage(string prefix, string text, string network, short linecolor, short rgblinecolor) {
            // Passes when server monitoring is on or the network is in IncludeWindows, and the
            // network is not in ExcludeWindows.
            if ((MonitorServers || IncludeWindows.Contains(network)) && !ExcludeWindows.Contains(network)) {
                // The key is network plus "¦" plus the text without the prefix, so the same text
                // from the same network with a different prefix counts as a repeat. For example,
                // network "net" and text "hi" give "net¦hi".
                if (IgnoreDuplicates && serverBuffer.Contains(network + "¦" + text)) {
                    return;
                }
                serverBuffer.Add(network + "¦" + text);
                // One entry is dropped per call, so the history holds ServerBuffer entries once
                // full.
                if (serverBuffer.Count > ServerBuffer) {
                    serverBuffer.RemoveAt(0);
                }
                serverTextView.AddLine(prefix + text, -1, false, linecolor, rgblinecolor, -1);
                // The unread count rises when the monitor's hosting window is an MDI child while
                // the main form is inactive, or when that window itself is not active.
                var formWindow = serverTextView.FindForm() as FormWindow;
                if (formWindow != null && ((formWindow.IsMdiChild && !Options.Options.MainForm.IsActive) || !formWindow.IsActive)) {
                    formWindow.UnreadMessages++;
                }
            }
        }

        internal void AddChannelMessage(string prefix, string text, string channel, string network, string nick, string window, short linecolor, short rgblinecolor) {
            // Include can match the channel, the nick or "network:channel"; Exclude matches only
            // the channel or "network:channel". With ExcluteActive set, messages whose window
            // compares equal to the selected window are skipped.
            if ((MonitorChannels ||
                IncludeWindows.Contains(channel) ||
                IncludeWindows.Contains(nick) ||
                IncludeWindows.Contains(network + ":" + channel)) &&
                !ExcludeWindows.Contains(channel) &&
                !ExcludeWindows.Contains(network + ":" + channel) &&
                (!ExcluteActive || (ExcluteActive && (!Strings.Compare(window, WindowControl.SelectedWindow, true))))) {

                // The key uses the channel name, not the network, so identical text in same-named
                // channels on different networks counts as a repeat.
                if (IgnoreDuplicates && channelBuffer.Contains(channel + "¦" + text)) {
                    return;
                }
                channelBuffer.Add(channel + "¦" + text);
                if (channelBuffer.Count > ChannelBuffer) {
                    channelBuffer.RemoveAt(0);
                }
                channelTextView.AddLine(prefix + text, -1, false, linecolor, rgblinecolor, -1);
                var formWindow = channelTextView.FindForm() as FormWindow;
                if (formWindow != null && ((formWindow.IsMdiChild && !Options.Options.MainForm.IsActive) || !formWindow.IsActive)) {
                    formWindow.UnreadMessages++;
                }
            }
        }

        internal void AddNoticeMessage(string[] item, string channel, string network, double timestamp) {
            // Filters on the channel, "network:channel" and item[2]; the caller must pass at least
            // three fields, and five when IgnoreDuplicates is on.
            if ((MonitorNotice ||
                IncludeWindows.Contains(channel) ||
                IncludeWindows.Contains(item[2]) ||
                IncludeWindows.Contains(network + ":" + channel)) &&
                !ExcludeWindows.Contains(channel) &&
                !ExcludeWindows.Contains(network + ":" + channel) &&
                !ExcludeWindows.Contains(item[2])) {
                // A row matching item[2] in column 2 and also matching either column 3 or column 4
                // counts as a repeat, so the new notice is dropped.
                if (IgnoreDuplicates) {
                    for (var i = 0; i < noticeMessageDataGrid.Rows.Count; i++) {
                        if (Strings.Compare(item[2], noticeMessageDataGrid.Rows[i].Cells[2].Text, false)) {

                            if (Strings.Compare(item[3], noticeMessageDataGrid.Rows[i].Cells[3].Text, false)) {
                                return;
                            }

                            if (Strings.Compare(item[4], noticeMessageDataGrid.Rows[i].Cells[4].Text, false)) {
                                return;
                            }
                        }
                    }
                }
                // The timestamp is truncated to a whole number by the long cast; rows beyond
                // NoticeBuffer are then removed oldest first.
                noticeMessageDataGrid.AddRow(item, 0, (long)timestamp, -1);
                while (noticeMessageDataGrid.NonSortedRows.Count > NoticeBuffer) {
                    noticeMessageDataGrid.RemoveOldestRow();
                }
            }
        }

        internal void AddUrl(string[] item, string network, double timestamp) {
            // Include can match item[2], item[3] or "network:" plus item[3]; Exclude can match
            // item[2], item[3] or "network:" plus item[2].
            if ((MonitorUrls ||
                IncludeWindows.Contains(item[2]) ||
                IncludeWindows.Contains(item[3]) ||
                IncludeWindows.Contains(network + ":" + item[3])) &&
                !ExcludeWindows.Contains(network + ":" + item[2]) &&
                !ExcludeWindows.Contains(item[2]) &&
                !ExcludeWindows.Contains(item[3])) {

                // Only column 4 is compared, so the same value from any source counts as a repeat;
                // rows with four or fewer cells are passed over.
                if (IgnoreDuplicates) {
                    for (var i = 0; i < urlCatcherDataGrid.Rows.Count; i++) {
                        if (urlCatcherDataGrid.Rows[i].Cells.Count <= 4 || !Strings.Compare(item[4], urlCatcherDataGrid.Rows[i].Cells[4].Text, false)) {
                            continue;
                        }
                        return;
                    }
                }

                // After adding, oldest rows are removed until no more than UrlBuffer remain.
                urlCatcherDataGrid.AddRow(item, 0, (long)timestamp, -1);
                while (urlCatcherDataGrid.NonSortedRows.Count > UrlBuffer) {
                    urlCatcherDataGrid.RemoveOldestRow();
                }
            }
        }

        internal void AddPrivMessage(string[] item, string window, string network, double timestamp) {
            // Filters on item[2] and "network:" plus item[2], plus the same ExcluteActive test as
            // AddChannelMessage.
            if ((MonitorPrivate ||
                IncludeWindows.Contains(item[2]) ||
                IncludeWindows.Contains(network + ":" + item[2])) &&
                !ExcludeWindows.Contains(network + ":" + item[2]) &&
                !ExcludeWindows.Contains(item[2]) &&
                (!ExcluteActive || (ExcluteActive && (!Strings.Compare(window, WindowControl.SelectedWindow, true))))) {

                // A row counts as a repeat only when both column 2 and column 3 match item[2] and
                // item[3].
                if (IgnoreDuplicates) {
                    for (var i = 0; i < privateMessageDataGrid.Rows.Count; i++) {
                        if (!Strings.Compare(item[2], privateMessageDataGrid.Rows[i].Cells[2].Text, false) ||
                            !Strings.Compare(item[3], privateMessageDataGrid.Rows[i].Cells[3].Text, false)) {
                            continue;
                        }
                        return;
                    }
                }

                // Rows above PrivateBuffer are removed oldest first after each add.
                privateMessageDataGrid.AddRow(item, 0, (long)timestamp, -1);
                while (privateMessageDataGrid.NonSortedRows.Count > PrivateBuffer) {
                    privateMessageDataGrid.RemoveOldestRow();
                }
            }
        }

        internal void AddHighlight(string[] item, string network, double timestamp) {
            // Include and Exclude are each tested against item[2], item[3] and both with the
            // "network:" prefix.
            if ((MonitorHighlights ||
                IncludeWindows.Contains(item[2]) ||
                IncludeWindows.Contains(item[3]) ||
                IncludeWindows.Contains(network + ":" + item[2]) ||
                IncludeWindows.Contains(network + ":" + item[3])) &&
                !ExcludeWindows.Contains(network + ":" + item[2]) &&
                !ExcludeWindows.Contains(network + ":" + item[3]) &&
                !ExcludeWindows.Contains(item[2]) &&
                !ExcludeWindows.Contains(item[3])) {

                // Duplicate highlights are detected by column 4 alone.
                if (IgnoreDuplicates) {
                    for (var i = 0; i < highlightDataGrid.Rows.Count; i++) {
                        if (Strings.Compare(item[4], highlightDataGrid.Rows[i].Cells[4].Text, false)) {
                            return;
                        }
                    }
                }

                // Oldest rows are removed until no more than HighlightBuffer remain.
                highlightDataGrid.AddRow(item, 0, (long)timestamp, -1);
                while (highlightDataGrid.NonSortedRows.Count > HighlightBuffer) {
                    highlightDataGrid.RemoveOldestRow();
                }
            }
        }

        /// <summary>
        /// Update notify status.
        /// </summary>
        internal void UpdateNotify() {
            // Passes straight to the notify grid; unlike the message grids, the notify grid has no
            // row cap here.
            notifyDataGrid.UpdateStatus();
        }

        /// <summary>
        /// Add new notify status.
        /// </summary>
        /// <param name="item">Array containing notify info.</param>
        internal void AddNotify(string[] item) {
            notifyDataGrid.AddRow(item);
        }


        /// <summary>
        /// Check if nicklistbox needs updating.
        /// </summary>
        /// <param name="formWindow">FormWindox to check.</param>
        /// <returns>True if the formWindow matches the selected formWindow</returns>
        internal bool UpdateNicklistBox(FormWindow formWindow) {
            // True only when the box exists, the window is the one the box currently shows, that
            // window is not a Custom window, the box is visible, and TabVisible reports the
            // nicklist tab visible. Changes for any other window are ignored here; SyncNicklist
            // later rebuilds from that window's own list.
            return !(nicklistBox == null || formWindow == null || formWindow != nicklistBox.FormWindow || formWindow.WindowType == Enums.WindowType.Custom || !nicklistBox.Visible ||
            !TabVisible(nicklistMonitor));
        }

        /// <summary>
        /// Add new nick to list for selected formWindow.
        /// </summary>
        /// <param name="nicks">Array of nicks</param>
        /// <param name="formWindow">Formwindow to update</param>
        internal void AddNick(string[] nicks, FormWindow formWindow) {
            if (!UpdateNicklistBox(formWindow)) {
                return;
            }
            nicklistBox.AddNick(nicks);
        }

        /// <summary>
        /// Insert nick into list for selected formWindow.
        /// </summary>
        /// <param name="index">Index to insert nick.</param>
        /// <param name="nick">Nick to insert</param>
        /// <param name="formWindow">Formwindow to update</param>
        internal void InsertNick(int index, string nick, FormWindow formWindow) {
            if (!UpdateNicklistBox(formWindow)) {
                return;
            }
            // After inserting directly into Items, NicklistChanged is called so the box refreshes.
            nicklistBox.Items.Insert(index, nick);
            nicklistBox.NicklistChanged();
        }

        /// <summary>
        /// Rename nick in list for selected formWindow.
        /// </summary>
        /// <param name="nick">Nick to rename</param>
        /// <param name="newnick">New name</param>
        /// <param name="formWindow">Formwindow to update</param>
        internal void RenameNick(string nick, string newnick, FormWindow formWindow) {
            if (!UpdateNicklistBox(formWindow)) {
                return;
            }
            nicklistBox.RenameNick(nick, newnick);
        }

        /// <summary>
        /// Remove nick from list for selected formWindow.
        /// </summary>
        /// <param name="nick">Nick to remove</param>
        /// <param name="formWindow">Formwindow to update</param>
        internal void RemoveNick(string nick, FormWindow formWindow) {
            // Unlike the other nick methods here, this one re-enters itself on the main form's
            // thread when called from another thread, and Invoke blocks until it has run there.
            if (Options.Options.MainForm.InvokeRequired) {
                Options.Options.MainForm.Invoke((MethodInvoker)(() => RemoveNick(nick, formWindow)));
                return;
            }
            if (!UpdateNicklistBox(formWindow)) {
                return;
            }
            nicklistBox.RemoveNick(nick);
        }

        /// <summary>
        /// Clear list for selected formWindow.
        /// </summary>
        /// <param name="formWindow">Formwindow to update</param>
        internal void ClearNicklist(FormWindow formWindow) {
            // Unlike UpdateNicklistBox, this does not require the box or tab to be visible, so a
            // hidden box is still cleared for its own window.
            if (nicklistBox == null || formWindow == null || formWindow != nicklistBox.FormWindow || formWindow.WindowType == Enums.WindowType.Custom) {
                return;
            }
            nicklistBox.Clear();
        }

        /// <summary>
        /// Sync nicklist to the selected formWindow's nicklist.
        /// </summary>
        /// <param name="formWindow">Form window</param>
        /// <param name="force">Check if FormWindow needs updating.</param>
        internal void SyncNicklist(FormWindow formWindow, bool force) {
            // Nothing happens while the nicklist tab or box is hidden; the VisibleChanged handler
            // from the constructor forces a sync when it is shown again.
            if (!TabVisible(NicklistMonitor)) {
                return;
            }
            // Without force, a sync for the window already shown is skipped, which saves a rebuild
            // on repeated selections.
            if (nicklistBox == null || !nicklistBox.Visible || (!force && nicklistBox.FormWindow == formWindow)) {
                return;
            }
            nicklistBox.FormWindow = formWindow;

            nicklistBox.Clear();
            // Sorting is switched off while items are copied with AddNoSort, so they keep the
            // source's order; Sorted and the selection are then copied from the window's own
            // nicklist.
            nicklistBox.Sorted = false;

            // A null window, a window with no nicklist or a Custom window leaves the box empty.
            if (formWindow != null && formWindow.Nicklist != null && formWindow.WindowType != Enums.WindowType.Custom) {
                for (var i = 0; i < formWindow.Nicklist.Items.Count; i++) {
                    nicklistBox.Items.AddNoSort(formWindow.Nicklist.Items[i]);
                }
                nicklistBox.Sorted = formWindow.Nicklist.Sorted;
                nicklistBox.SyncSelection(formWindow.Nicklist);
            }
            nicklistBox.NicklistChanged();
        }
        #endregion

        #region Navigation

        /// <summary>
        /// Toggle all docking panels, as per current status.
        /// </summary>
        internal void ToggleAllDocks() {
            // Shows every unlocked container if none is visible and hides them all otherwise.
            ToggleAllDocks(!IsVisible);
        }

        /// <summary>
        /// Toggle all docking panels, specified status.
        /// </summary>
        /// <param name="on">True to show docks</param>
        internal void ToggleAllDocks(bool on) {
            // Containers holding a locked tab header are skipped, so the treebar and nicklist stay
            // as they are.
            for (var i = 0; i < LeftDocks.Count; i++) {
                if (IsPinned(LeftDocks[i])) {
                    continue;
                }
                LeftDocks[i].Visible = on;
            }
            for (var i = 0; i < RightDocks.Count; i++) {
                if (IsPinned(RightDocks[i])) {
                    continue;
                }
                RightDocks[i].Visible = on;
            }
            for (var i = 0; i < TopDocks.Count; i++) {
                if (IsPinned(TopDocks[i])) {
                    continue;
                }
                TopDocks[i].Visible = on;
            }
            for (var i = 0; i < BottomDocks.Count; i++) {
                if (IsPinned(BottomDocks[i])) {
                    continue;
                }
                BottomDocks[i].Visible = on;
            }
            // Free DockForms follow the same switch and their FormDocks Visible flag is updated so
            // saving keeps the new state; tabs with a locked header, tabs not in any form and
            // DockForms that are MDI children are skipped.
            foreach (var tabPage in FormDocks.Keys) {
                if (IsPinned(tabPage)) {
                    continue;
                }
                var frm = tabPage.FindForm();
                if (frm == null || frm.IsMdiChild) {
                    continue;
                }
                frm.Visible = on;
                FormDocks[tabPage].Visible = on;
            }
        }

        /// <summary>
        /// Dock/undock specified tab.
        /// </summary>
        /// <param name="tabPage">Tab to dock/undock</param>
        internal void ToggleDock(Tab tabPage) {
            // A tab already in FormDocks is handled only as a DockForm: with a parent it is in an
            // open DockForm, which is closed; without one, Undock reopens it.
            if (FormDocks.ContainsKey(tabPage)) {
                if (tabPage.Parent != null) {
                    var dockForm = tabPage.FindForm() as DockForm;
                    if (dockForm != null) {
                        dockForm.Close();
                    }
                    return;
                }
                Undock(tabPage);
                return;
            }
            // If the treebar or nicklist is the only tab in a single-panel container, only that
            // container's visibility is flipped, so its size and place are kept.
            if (tabPage == treebarMonitor || tabPage == NicklistMonitor) {
                var tabContainer = tabPage.Parent as CustomTabControl;
                if (tabContainer?.Tabs.Count == 1 && tabContainer.DockPanel?.DockContainer != null &&
                    tabContainer.DockPanel.DockContainer.Panels.Count == 1) {
                    tabContainer.DockPanel.DockContainer.Visible = !tabContainer.DockPanel.DockContainer.Visible;
                    return;
                }
            }

            // A docked tab is removed from its tab control, and RemovePanels drops any panel or
            // container this leaves empty.
            if (tabPage.Parent != null) {
                var customTabControl = tabPage.Parent as CustomTabControl;
                if (customTabControl != null && customTabControl.Tabs.Contains(tabPage)) {
                    customTabControl.Tabs.Remove(tabPage);
                }
                RemovePanels();
            }
            else {
                // The treebar returns to the left side, joining the last tab control found in
                // LeftDocks, or to a new left container 150 wide if there is none.
                if (tabPage == treebarMonitor) {
                    CustomTabControl tab = null;
                    for (var i = 0; i < LeftDocks.Count; i++) {
                        for (var j = 0; j < LeftDocks[i].Panels.Count; j++) {
                            if (LeftDocks[i].Panels[j].CustomTabControl != null) {
                                tab = LeftDocks[i].Panels[j].CustomTabControl;
                            }
                        }
                    }
                    if (tab == null) {
                        var dockContainer = new DockContainer(DockStyle.Left, false);
                        dockContainer.NewTabControl(null, new[] { tabPage }, DockStyle.Top, 0);
                        AddMonitorDocks(dockContainer);
                        dockContainer.Width = 150;
                    }
                    else {
                        tab.Tabs.Add(tabPage);
                        tab.SelectedTab = tabPage;
                        tab.DockPanel.DockContainer.Visible = true;
                    }
                }
                else if (tabPage == NicklistMonitor) {
                    // The nicklist returns to the right side in the same way.
                    CustomTabControl tab = null;
                    for (var i = 0; i < RightDocks.Count; i++) {
                        for (var j = 0; j < RightDocks[i].Panels.Count; j++) {
                            if (RightDocks[i].Panels[j].CustomTabControl != null) {
                                tab = RightDocks[i].Panels[j].CustomTabControl;
                            }
                        }
                    }
                    if (tab == null) {
                        var dockContainer = new DockContainer(DockStyle.Right, false);
                        dockContainer.NewTabControl(null, new[] { tabPage }, DockStyle.Top, 0);
                        AddMonitorDocks(dockContainer);
                        dockContainer.Width = 150;
                    }
                    else {
                        tab.Tabs.Add(tabPage);
                        tab.SelectedTab = tabPage;
                        tab.DockPanel.DockContainer.Visible = true;
                    }
                }
                else {
                    // Any other tab joins the first tab control FindAnyTabControl returns, or a
                    // new bottom container 150 high.
                    var tab = FindAnyTabControl();
                    if (tab == null) {
                        var dockContainer = new DockContainer(DockStyle.Bottom, false);
                        dockContainer.NewTabControl(null, new[] { tabPage }, DockStyle.Left, 0);
                        AddMonitorDocks(dockContainer);
                        dockContainer.Height = 150;
                    }
                    else {
                        tab.Tabs.Add(tabPage);
                        tab.SelectedTab = tabPage;
                        tab.DockPanel.DockContainer.Visible = true;
                    }
                }

            }
        }

        /// <summary>
        /// Clear specified tab.
        /// </summary>
        /// <param name="tabPage">Selected tab to clear</param>
        internal void Clear(Tab tabPage) {
            // Only the seven monitors with messages can be cleared; the treebar, nicklist and
            // notify tabs are left as they are. Clearing a text view also raises OnClear, which
            // empties its duplicate history.
            if (tabPage == serverMonitor) {
                serverTextView.Clear();
            }
            else if (tabPage == channelMonitor) {
                channelTextView.Clear();
            }
            else if (tabPage == transferMonitor) {
                dccTransferDataGrid.Clear(this, EventArgs.Empty);
            }
            else if (tabPage == highlightMonitor) {
                highlightDataGrid.Clear(this, EventArgs.Empty);
            }
            else if (tabPage == noticeMonitor) {
                noticeMessageDataGrid.Clear(this, EventArgs.Empty);
            }
            else if (tabPage == privateMonitor) {
                privateMessageDataGrid.Clear(this, EventArgs.Empty);
            }
            else if (tabPage == urlMonitor) {
                urlCatcherDataGrid.Clear(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clear all tabs.
        /// </summary>
        internal void ClearAll() {
            // Clears the same seven monitors as Clear, regardless of where their tabs are.
            serverTextView.Clear();
            channelTextView.Clear();
            dccTransferDataGrid.Clear(this, EventArgs.Empty);
            highlightDataGrid.Clear(this, EventArgs.Empty);
            noticeMessageDataGrid.Clear(this, EventArgs.Empty);
            privateMessageDataGrid.Clear(this, EventArgs.Empty);
            urlCatcherDataGrid.Clear(this, EventArgs.Empty);
        }

        #endregion

        #region Layout

        /// <summary>
        /// Load docking from list.
        /// </summary>
        internal void LoadDocking() {
            // found reports whether the "Docking" section exists. Each "key=value" line is split
            // and replayed through LoadDock in file order, so container lines must come before the
            // panels and tabs that index into them.
            var found = false;
            var list = Ini.ReadIni(Options.Options.FirstRunOptions, "Docking", false, out found);
            for (var i = 0; i < list.Count; i++) {
                var tmpoption = Strings.SplitOption(list[i]);
                // The section's blank lines have no '=' and carry nothing.
                if (tmpoption.Length < 2) continue;
                LoadDock(tmpoption[0], tmpoption[1]);
            }

            // Every loaded container then goes through FixSize to replace zero or very small
            // sizes.
            for (var i = 0; i < LeftDocks.Count; i++) {
                FixSize(LeftDocks[i]);
            }
            for (var i = 0; i < RightDocks.Count; i++) {
                FixSize(RightDocks[i]);
            }
            for (var i = 0; i < BottomDocks.Count; i++) {
                FixSize(BottomDocks[i]);
            }
            for (var i = 0; i < TopDocks.Count; i++) {
                FixSize(TopDocks[i]);
            }

            // A saved layout only needs the pinned strips sized; the defaults below are used only
            // when the section is missing.
            if (found) {
                AdjustPinnedSize();
                return;
            }

            // Default layout traced through LoadDock: a visible left container at index 0, 162
            // wide and 1053 high, one 160-wide panel, and tab Tag 8 (treebar) selected with field
            // 8 "True", so its header is locked. These defaults are applied after the FixSize
            // pass, so their sizes are used as given.
            LoadDock("DockContainer", "Left¦0¦True¦162¦1053");
            LoadDock("DockPanel", "Left¦0¦0¦160¦1053");
            LoadDock("DockPanelTab", "Left¦0¦0¦0¦8¦True¦¦¦True");

            // A hidden right container, 150 wide, holding Tag 9 (the nicklist), also locked.
            LoadDock("DockContainer", "Right¦0¦False¦150¦1053");
            LoadDock("DockPanel", "Right¦0¦0¦148¦1053");
            LoadDock("DockPanelTab", "Right¦0¦0¦0¦9¦True¦¦¦True");

            // A hidden bottom container with one panel holding Tags 0 to 7 at tab positions 0 to
            // 7; Tag 7 has "True" in field 5 and becomes the selected tab. For grid tabs, field 6
            // "0" sorts column 0 ascending and field 7 lists column widths, applied only when the
            // count equals the grid's column count.
            LoadDock("DockContainer", "Bottom¦0¦False¦1904¦150");
            LoadDock("DockPanel", "Bottom¦0¦0¦1904¦148");
            LoadDock("DockPanelTab", "Bottom¦0¦0¦0¦0¦False¦¦200¦False");
            LoadDock("DockPanelTab", "Bottom¦0¦0¦1¦1¦False¦¦200¦False");
            LoadDock("DockPanelTab", "Bottom¦0¦0¦2¦2¦False¦0¦100,100,100,-1¦False");
            LoadDock("DockPanelTab", "Bottom¦0¦0¦3¦3¦False¦0¦100,100,100,-1¦False");
            LoadDock("DockPanelTab", "Bottom¦0¦0¦4¦4¦False¦0¦100,100,100,100,-1¦False");
            LoadDock("DockPanelTab", "Bottom¦0¦0¦5¦5¦False¦0¦100,0,100,100,-1¦False");
            LoadDock("DockPanelTab", "Bottom¦0¦0¦6¦6¦False¦0¦100,100,100,100,-1¦False");
            LoadDock("DockPanelTab", "Bottom¦0¦0¦7¦7¦True¦0¦0,100,100,100,100,100,100,-1¦False");
        }

        /// <summary>
        /// Load docking from a single line using the element name for reference.
        /// </summary>
        /// <param name="element">Docking Element Name</param>
        /// <param name="param">Docking Assembled info from ToString() of each docking item</param>
        internal void LoadDock(string element, string param) {
            // Fields are ¦-separated. For most elements field 0 is a DockStyle name and field 1 an
            // index into that side's list; for dockform and dockformtab, field 0 is a tab Tag.
            var items = param.Split('¦');
            if (items.Length == 0) {
                return;
            }

            bool visible;

            Tab tabPage;
            DockContainer dock;
            FormStruct s;

            var dockStyle = DockStyle.Bottom;
            List<DockContainer> lstDocks = BottomDocks;

            // This tests the raw string's length. An unparsable side name leaves Bottom; a parsed
            // style other than the four sides also uses BottomDocks.
            if (param.Length > 1) {
                try {
                    dockStyle = (DockStyle)Enum.Parse(typeof(DockStyle), items[0]);
                }
                catch { }

                switch (dockStyle) {
                    case DockStyle.Bottom:
                        lstDocks = BottomDocks;
                        break;
                    case DockStyle.Top:
                        lstDocks = TopDocks;
                        break;
                    case DockStyle.Left:
                        lstDocks = LeftDocks;
                        break;
                    case DockStyle.Right:
                        lstDocks = RightDocks;
                        break;
                    default:
                        lstDocks = BottomDocks;
                        break;
                }
            }

            // The container index defaults to 0 when the string is short or the field is not a
            // number.
            var index = param.Length > 2 ? Num.ToInt(items[1], 0) : 0;
            switch (element.ToLowerInvariant()) {
                case "dockcontainer":
                    // Needs five fields: side, index, visible, width, height; width defaults to
                    // 150 and height to 200 when not numeric.
                    if (items.Length < 5) {
                        break;
                    }
                    visible = Strings.Compare(items[2], "true", true);
                    var width = Num.ToInt(items[3], 150);
                    var height = Num.ToInt(items[4], 200);
                    dock = new DockContainer(dockStyle, false) {
                        Name = "dockContainer",
                        Visible = visible
                    };
                    // An index outside the list appends; otherwise the container is inserted
                    // there. Saved files list containers as 0, 1, 2 in order, so each lands at the
                    // end and keeps its saved position.
                    if (index < 0 || index >= lstDocks.Count) {
                        lstDocks.Add(dock);
                    }
                    else {
                        lstDocks.Insert(index, dock);
                    }
                    dock.Size = new Size(width, height);
                    break;
                case "dockpanel":
                    // Fields 2, 3 and 4 are the panel index, width and height; a missing container
                    // falls back to FindAnyDockContainer, which may create one.
                    if (items.Length < 5) {
                        break;
                    }
                    var j = Num.ToInt(items[2], 0);
                    var i = Num.ToInt(items[3], 150);
                    var p = Num.ToInt(items[4], 200);
                    if (index < 0 || lstDocks.Count < 0 || index >= lstDocks.Count) {
                        dock = FindAnyDockContainer();
                    }
                    else {
                        dock = lstDocks[index];
                    }
                    // As elsewhere, panels in top and bottom containers sit side by side and
                    // panels in side containers are stacked.
                    var panel = new DockPanel(dockStyle == DockStyle.Top || dockStyle == DockStyle.Bottom ? DockStyle.Left : DockStyle.Top, dock);
                    // A panel index outside the current range appends, which also covers gaps left
                    // by empty panels that were not saved.
                    if (j < 0 || dock.Panels.Count == 0 || j >= dock.Panels.Count) {
                        dock.Panels.Add(panel);
                    }
                    else {
                        dock.Panels.Insert(j, panel);
                    }
                    panel.Size = new Size(i, p);
                    var handle = panel.CustomTabControl.Handle; // create handle ready for appending tabs.
                    dock.RefreshPanels();
                    break;
                case "dockpaneltab":
                    LoadTab(lstDocks, index, items);
                    break;
                case "dockform":
                    // Field 1 is stored as Enabled; Docked defaults to false and Visible to true
                    // when their fields are missing. The first entry for a tab wins; later
                    // duplicates are ignored.
                    tabPage = FindTabPage(items[0]);
                    if (tabPage == null) {
                        break;
                    }
                    s = new FormStruct {
                        Enabled = Strings.IsBool(items[1]),
                        Docked = items.Length > 2 && Strings.IsBool(items[2]),
                        Visible = items.Length < 4 || Strings.IsBool(items[3])
                    };
                    if (FormDocks.ContainsKey(tabPage)) {
                        break;
                    }
                    FormDocks.Add(tabPage, s);
                    break;
                case "dockformtab":
                    // Restores grid or text view settings for an undocked tab from the DockFormTab
                    // line written by DockOptions.
                    tabPage = FindTabPage(items[0]);
                    if (tabPage == null || tabPage.Controls.Count <= 0) {
                        break;
                    }
                    var dataGrid = tabPage.Controls[0] as CustomDataGrid;
                    var textView = tabPage.Controls[0] as TextView;

                    if (dataGrid != null && items.Length > 1) {
                        // A "*" marks a descending sort; for example "*2" gives SortAscending
                        // false and sorted column 2.
                        dataGrid.SortAscending = items[1].IndexOf('*') <= -1;
                        var sortedColumn = Num.ToInt(items[1].Replace("*", string.Empty), 0);
                        if (items.Length > 2) {
                            var cWidth = items[2].Split(',');
                            // Widths are applied by position, with fixed, visible columns raised
                            // to at least 50. LoadTab, by contrast, applies the widths only when
                            // their count equals the grid's column count.
                            for (var k = 0; k < cWidth.Length; k++) {
                                var columnWidth = Num.ToInt(cWidth[k], dataGrid.Columns[k].Width);
                                if (!dataGrid.Columns[k].AutoExpand && dataGrid.Columns[k].Visible && columnWidth < 50) {
                                    columnWidth = 50;
                                }
                                dataGrid.Columns[k].Width = columnWidth;
                            }
                        }

                        if (items.Length > 3) {
                            var cEnabled = items[3].Split(',');
                            for (var k = 0; k < cEnabled.Length; k++) {
                                dataGrid.Columns[k].Enabled = Strings.IsBool(cEnabled[k]);
                            }
                        }
                        if (sortedColumn > -1 && sortedColumn < dataGrid.Columns.Count) {
                            dataGrid.SortedColumn = dataGrid.Columns[sortedColumn];
                        }
                    }
                    // For a text view, field 2 holds the nick column width, as DockOptions writes
                    // it.
                    if (textView != null && items.Length > 2 && Num.IsNumeric(items[2])) {
                        textView.NickColumnWidth = Num.ToInt(items[2], Messages.NickColumnWidth);
                    }
                    break;
                case "dockpinnedleft":
                    // Each pinned strip is passed as a one-element list, so only a saved index of
                    // 0 places the tab.
                    LoadTab(new List<DockContainer> { LeftPinnedPanel }, index, items);
                    break;
                case "dockpinnedright":
                    LoadTab(new List<DockContainer> { RightPinnedPanel }, index, items);
                    break;
                case "dockpinnedtop":
                    LoadTab(new List<DockContainer> { TopPinnedPanel }, index, items);
                    break;
                case "dockpinnedbottom":
                    LoadTab(new List<DockContainer> { BottomPinnedPanel }, index, items);
                    break;
            }
        }


        /// <summary>
        /// Check if the current tab is visible.
        /// 
        /// </summary>
        /// <param name="tabPage">Tab to check if visible</param>
        /// <returns>True if tab is visible</returns>
        internal bool TabVisible(Tab tabPage) {
            if (tabPage == null) {
                return false;
            }
            var tabControl = tabPage.Parent as CustomTabControl;
            // && binds tighter than ||: a tab in a pinned tab control always counts as visible,
            // and any other tab counts as visible when its parent's Visible is true, which in
            // Windows Forms is false if any ancestor is hidden.
            return tabControl != null && tabControl.PinnedTabs || tabPage.Parent != null && tabPage.Parent.Visible;
        }

        #endregion

        #region Config
        /// <summary>
        /// Save monitor data.
        /// </summary>
        internal void SaveMonitorData() {
            // Each enabled monitor's grid is turned into text and written to its own file under
            // Cache/Monitor; an empty grid deletes that file instead.
            if (SavePrivMonitor) {
                SaveMonitorData(Strings.DataGridToString(this.PrivateMessageDataGrid, true), "private monitor.txt");
            }
            if (SaveNoticeMonitor) {
                SaveMonitorData(Strings.DataGridToString(this.NoticeMessageDataGrid, true), "notices.txt");
            }
            if (SaveHighlightMonitor) {
                SaveMonitorData(Strings.DataGridToString(this.HighlightDataGrid, true), "highlights.txt");
            }
            if (SaveUrlMonitor) {
                SaveMonitorData(Strings.DataGridToString(this.UrlCatcherDataGrid, true), "urlcatcher.txt");
            }
        }

        internal void LoadMonitorData() {
            // Each enabled monitor is refilled from the last lines of its file, as many as its
            // buffer count, with empty lines dropped.
            var path = Files.Combine(Files.Combine(Program.ConfDir, "Cache"), "Monitor");
            if (SavePrivMonitor) {
                Strings.StringToDataGrid(this.PrivateMessageDataGrid, Files.Tail(Files.Combine(path, "private monitor.txt"), PrivateBuffer).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            }
            if (SaveNoticeMonitor) {
                Strings.StringToDataGrid(this.NoticeMessageDataGrid, Files.Tail(Files.Combine(path, "notices.txt"), NoticeBuffer).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            }
            if (SaveHighlightMonitor) {
                Strings.StringToDataGrid(this.HighlightDataGrid, Files.Tail(Files.Combine(path, "highlights.txt"), HighlightBuffer).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            }
            if (SaveUrlMonitor) {
                Strings.StringToDataGrid(this.UrlCatcherDataGrid, Files.Tail(Files.Combine(path, "urlcatcher.txt"), UrlBuffer).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        /// Save docking data to list for saving.
        /// </summary>
        internal List<string> SaveDock(List<string> list) {
            // Removes any old "[Docking]" section, adds a blank separator line when the list does
            // not already end with one, then appends the current layout. The same list instance is
            // changed and returned.
            Ini.RemIni(list, "Docking");
            if (list.Count > 0 && !string.IsNullOrEmpty(list[list.Count - 1])) {
                list.Add(string.Empty);
            }
            list.Add("[Docking]");
            var d = DockOptions();
            for (var i = 0; i < d.Count; i++) {
                list.Add(d[i].Key + '=' + d[i].Value);
            }
            return list;
        }

        internal Strings.ListDuplicates DockOptions() {
            var options = new Strings.ListDuplicates();

            // Side containers are written in the order Left, Right, Bottom, Top; each container's
            // DockContainer line comes before its DockPanel lines and those before its tab lines,
            // the order LoadDock needs.
            RecursiveSaveDock(LeftDocks, options, "DockPanelTab");
            RecursiveSaveDock(RightDocks, options, "DockPanelTab");
            RecursiveSaveDock(BottomDocks, options, "DockPanelTab");
            RecursiveSaveDock(TopDocks, options, "DockPanelTab");
            foreach (var tab in FormDocks.Keys) {
                // Fields are the Tag, whether the tab currently has a parent (its DockForm is
                // open), Docked and Visible; LoadDock reads the second field back as Enabled.
                options.Add("DockForm", tab.Tag + "¦" + (tab.Parent != null) + "¦" + FormDocks[tab].Docked + "¦" + FormDocks[tab].Visible);
                var sort = string.Empty;
                var widths = new StringBuilder();
                var visible = new StringBuilder();
                if (tab.Controls.Count > 0) {
                    var dataGrid = tab.Controls[0] as CustomDataGrid;
                    if (dataGrid != null) {
                        for (var j = 0; j < dataGrid.Columns.Count; j++) {
                            if (dataGrid.SortedColumn == dataGrid.Columns[j]) {
                                sort = (dataGrid.SortAscending ? string.Empty : "*") + j;
                            }
                            widths.Append(dataGrid.Columns[j].Width);
                            widths.Append(',');
                            visible.Append(dataGrid.Columns[j].Enabled);
                            visible.Append(',');
                        }
                    }
                    var textView = tab.Controls[0] as TextView;
                    if (textView != null) {
                        widths.Append(textView.NickColumnWidth);
                    }
                }
                // For a grid with widths 100,120,80 sorted descending by column 1 this gives
                // "Tag¦*1¦100,120,80¦" followed by the Enabled values; a text view leaves the sort
                // empty and puts its nick column width in the widths field.
                options.Add("DockFormTab", tab.Tag + "¦" + sort + "¦" + widths.ToString().TrimEnd(',') + "¦" + visible.ToString().TrimEnd(','));
            }
            // Pinned strips are saved under their own keys, and only when the strip has a tab
            // control.
            if (LeftPinnedPanel.CustomTabControl != null) {
                RecursiveSaveDock(new List<DockContainer> { LeftPinnedPanel }, options, "DockPinnedLeft");
            }
            if (RightPinnedPanel.CustomTabControl != null) {
                RecursiveSaveDock(new List<DockContainer> { RightPinnedPanel }, options, "DockPinnedRight");
            }
            if (TopPinnedPanel.CustomTabControl != null) {
                RecursiveSaveDock(new List<DockContainer> { TopPinnedPanel }, options, "DockPinnedTop");
            }
            if (BottomPinnedPanel.CustomTabControl != null) {
                RecursiveSaveDock(new List<DockContainer> { BottomPinnedPanel }, options, "DockPinnedBottom");
            }

            return options;
        }
        #endregion

        /// <summary>
        /// Make sure this tab is visible, whether docked or undocked.
        /// </summary>
        /// <param name="tabPage">Tab</param>
        internal void EnsureVisible(Tab tabPage) {
            // A tab in a tab control is selected, and if that control is hidden all docks are
            // toggled using the current IsVisible state; a tab outside any tab control is docked
            // or reopened through ToggleDock.
            var tabControl = tabPage.Parent as CustomTabControl;
            if (tabControl != null) {
                tabControl.SelectedTab = tabPage;
                if (!tabControl.Visible) {
                    ToggleAllDocks();
                }
                return;
            }
            ToggleDock(tabPage);
        }

        /// <summary>
        /// Save monitor options.
        /// </summary>
        internal static void SaveMonitors() {
            // Stores the six Monitor* flags joined by ¦ in the order channels, servers, private,
            // notice, highlights, URLs.
            Files.SaveConfig("Monitor", "EnableMonitor", MonitorChannels + "¦" + MonitorServers + "¦" + MonitorPrivate + "¦" + MonitorNotice + "¦" + MonitorHighlights + "¦" + MonitorUrls);
        }

        #region Fonts
        internal static void SetServerFont(string font) {
            var ft = Fonts.ParseFont(font);

            // The new values are always stored, but the font is only rebuilt when the name, size
            // or style differs from the current ones.
            var redraw = !Strings.Compare(ft.Name, ServerFont, false) || ft.Size != ServerFontSize || ft.FontStyle != ServerFontStyle;

            ServerFont = ft.Name;
            ServerFontSize = ft.Size;
            ServerFontStyle = ft.FontStyle;
            if (redraw) {
                Options.Options.MainForm.DockManager.ServerTextView.CreateFont(ServerFont, ServerFontSize,
                    ServerFontStyle);
            }
        }

        internal static void SetChannelFont(string font) {
            var ft = Fonts.ParseFont(font);

            var redraw = !Strings.Compare(ft.Name, ChannelFont, false) || ft.Size != ChannelFontSize || ft.FontStyle != ChannelFontStyle;

            ChannelFont = ft.Name;
            ChannelFontSize = ft.Size;
            ChannelFontStyle = ft.FontStyle;
            if (redraw) {
                Options.Options.MainForm.DockManager.ChannelTextView.CreateFont(ChannelFont, ChannelFontSize, ChannelFontStyle);
            }
        }

        /// <summary>
        /// Sets a tab header's height to 0 when toolbars are locked or when the tab sits in a
        /// DockForm and has a header; otherwise it is the header font height plus 5, e.g. 13 gives
        /// 18. The Pinned flag is copied from the parent tab control.
        /// </summary>
        internal static void SetPanelHeaderSize(Tab tabPage) {
            var locked = Options.General.LockToolbars;
            if (tabPage.Parent != null && tabPage.Controls.Count > 1 && tabPage.FindForm() is DockForm) {
                locked = true;
            }
            var panel = FindDockPanelTop(tabPage);
            if (panel == null) {
                return;
            }
            var customTabControl = tabPage.Parent as CustomTabControl;
            panel.Pinned = customTabControl != null && customTabControl.PinnedTabs;
            panel.Height = locked ? 0 : panel.Font.Height + 5;
        }

        /// <summary>
        /// Returns the first DockPanelTop among the tab's children, or null when there is none or
        /// the tab is null.
        /// </summary>
        internal static DockPanelTop FindDockPanelTop(Tab tabPage) {
            if (tabPage == null) {
                return null;
            }

            for (var i = 0; i < tabPage.Controls.Count; i++) {
                if (tabPage.Controls[i] is DockPanelTop dockPanel) {
                    return dockPanel;
                }
            }

            return null;
        }

        internal void SetOtherFont(string font) {
            var ft = Fonts.ParseFont(font);

            var redraw = !Strings.Compare(ft.Name, OtherFont, false) || ft.Size != OtherFontSize || ft.FontStyle != OtherFontStyle;

            OtherFont = ft.Name;
            OtherFontSize = ft.Size;
            OtherFontStyle = ft.FontStyle;
            if (!redraw) {
                return;
            }
            // Each tab is updated in its own try block so that a missing control on one tab does
            // not stop the rest. Controls[0] is the grid itself and Controls[1] the header.
            try {
                PrivateMessageDataGrid.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                Options.Options.MainForm.DockManager.PrivateMonitor.Controls[0].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                Options.Options.MainForm.DockManager.PrivateMonitor.Controls[1].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
            }
            catch { }

            try {
                NoticeMessageDataGrid.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                Options.Options.MainForm.DockManager.NoticeMonitor.Controls[0].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                Options.Options.MainForm.DockManager.NoticeMonitor.Controls[1].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
            }
            catch { }

            try {
                HighlightDataGrid.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                Options.Options.MainForm.DockManager.HighlightMonitor.Controls[0].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                Options.Options.MainForm.DockManager.HighlightMonitor.Controls[1].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
            }
            catch { }

            try {
                UrlCatcherDataGrid.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                Options.Options.MainForm.DockManager.UrlMonitor.Controls[0].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                Options.Options.MainForm.DockManager.UrlMonitor.Controls[1].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
            }
            catch { }

            try {
                DccTransferDataGrid.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                Options.Options.MainForm.DockManager.TransferMonitor.Controls[0].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                Options.Options.MainForm.DockManager.TransferMonitor.Controls[1].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
            }
            catch { }

            try {
                NotifyDataGrid.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                Options.Options.MainForm.DockManager.NotifyMonitor.Controls[0].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                Options.Options.MainForm.DockManager.NotifyMonitor.Controls[1].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
            }
            catch { }

            // For the server and channel tabs only the header at Controls[1] is changed; the text
            // views keep the font set by SetServerFont and SetChannelFont.
            try {
                Options.Options.MainForm.DockManager.ServerMonitor.Controls[1].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
            }
            catch { }

            try {
                Options.Options.MainForm.DockManager.ChannelMonitor.Controls[1].Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
            }
            catch { }

            // Every tab control in every docked container gets the new font, which changes its tab
            // header sizes.
            for (var i = 0; i < TopDocks.Count; i++) {
                for (var j = 0; j < TopDocks[i].Panels.Count; j++) {
                    if (TopDocks[i].Panels[j].CustomTabControl == null) {
                        continue;
                    }
                    try {
                        TopDocks[i].Panels[j].CustomTabControl.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                    }
                    catch { }
                }
            }
            for (var i = 0; i < BottomDocks.Count; i++) {
                for (var j = 0; j < BottomDocks[i].Panels.Count; j++) {
                    if (BottomDocks[i].Panels[j].CustomTabControl == null) {
                        continue;
                    }
                    try {
                        BottomDocks[i].Panels[j].CustomTabControl.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                    }
                    catch { }
                }
            }
            for (var i = 0; i < LeftDocks.Count; i++) {
                for (var j = 0; j < LeftDocks[i].Panels.Count; j++) {
                    if (LeftDocks[i].Panels[j].CustomTabControl == null) {
                        continue;
                    }
                    try {
                        LeftDocks[i].Panels[j].CustomTabControl.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                    }
                    catch { }
                }
            }
            for (var i = 0; i < RightDocks.Count; i++) {
                for (var j = 0; j < RightDocks[i].Panels.Count; j++) {
                    if (RightDocks[i].Panels[j].CustomTabControl == null) {
                        continue;
                    }
                    try {
                        RightDocks[i].Panels[j].CustomTabControl.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                    }
                    catch { }
                }
            }

            // Pinned strips are then resized to their first tab's bounds plus 8: width for left
            // and right strips, height for top and bottom.
            if (LeftPinnedPanel.Controls.Count > 0) {
                var panel = LeftPinnedPanel.Controls[0] as DockPanel;
                if (panel != null) {
                    panel.CustomTabControl.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                    if (panel.CustomTabControl.Tabs.Count > 0) {
                        LeftPinnedPanel.Width = panel.CustomTabControl.Tabs.Count == 0
                            ? 0
                            : panel.CustomTabControl.GetTabBounds(panel.CustomTabControl.Tabs[0]).Width + 8;
                    }
                }
            }
            if (RightPinnedPanel.Controls.Count > 0) {
                var panel = RightPinnedPanel.Controls[0] as DockPanel;
                if (panel != null) {
                    panel.CustomTabControl.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                    if (panel.CustomTabControl.Tabs.Count > 0) {
                        RightPinnedPanel.Width = panel.CustomTabControl.Tabs.Count == 0
                            ? 0
                            : panel.CustomTabControl.GetTabBounds(panel.CustomTabControl.Tabs[0]).Width + 8;
                    }
                }
            }

            if (TopPinnedPanel.Controls.Count > 0) {
                var panel = TopPinnedPanel.Controls[0] as DockPanel;
                if (panel != null) {
                    panel.CustomTabControl.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
                    if (panel.CustomTabControl.Tabs.Count > 0) {
                        TopPinnedPanel.Height = panel.CustomTabControl.Tabs.Count == 0
                            ? 0
                            : panel.CustomTabControl.GetTabBounds(panel.CustomTabControl.Tabs[0]).Height + 8;
                    }
                }
            }
            if (BottomPinnedPanel.Controls.Count <= 0) {
                return;
            }
            if (!(BottomPinnedPanel.Controls[0] is DockPanel panel1)) {
                return;
            }
            panel1.CustomTabControl.Font = new Font(OtherFont, OtherFontSize, OtherFontStyle);
            if (panel1.CustomTabControl.Tabs.Count > 0) {
                BottomPinnedPanel.Height = panel1.CustomTabControl.Tabs.Count == 0
                    ? 0
                    : panel1.CustomTabControl.GetTabBounds(panel1.CustomTabControl.Tabs[0]).Height + 8;
            }
        }
        #endregion
        #endregion
        #endregion

        #region Private

        /// <summary>
        /// Makes each pinned strip as thick as the smaller side of its first tab's bounds, so it is
        /// one tab header thick whichever way the text runs; for example, bounds 80 by 22 give 22.
        /// A strip with no tabs gets 0.
        /// </summary>
        private void AdjustPinnedSize() {
            if (LeftPinnedPanel.Controls.Count > 0) {
                var panel = LeftPinnedPanel.Controls[0] as DockPanel;
                if (panel != null) {
                    if (panel.CustomTabControl.Tabs.Count > 0) {
                        var tabBounds = panel.CustomTabControl.GetTabBounds(panel.CustomTabControl.Tabs[0]);
                        LeftPinnedPanel.Width = Math.Min(tabBounds.Width, tabBounds.Height);
                    }
                    else {
                        LeftPinnedPanel.Width = 0;
                    }
                }
            }
            if (RightPinnedPanel.Controls.Count > 0) {
                var panel = RightPinnedPanel.Controls[0] as DockPanel;
                if (panel != null) {
                    if (panel.CustomTabControl.Tabs.Count > 0) {
                        var tabBounds = panel.CustomTabControl.GetTabBounds(panel.CustomTabControl.Tabs[0]);
                        RightPinnedPanel.Width = Math.Min(tabBounds.Width, tabBounds.Height);
                    }
                    else {
                        RightPinnedPanel.Width = 0;
                    }
                }
            }

            if (TopPinnedPanel.Controls.Count > 0) {
                var panel = TopPinnedPanel.Controls[0] as DockPanel;
                if (panel != null) {
                    if (panel.CustomTabControl.Tabs.Count > 0) {
                        var tabBounds = panel.CustomTabControl.GetTabBounds(panel.CustomTabControl.Tabs[0]);
                        TopPinnedPanel.Height = Math.Min(tabBounds.Width, tabBounds.Height);
                    }
                    else {
                        TopPinnedPanel.Width = 0;
                    }
                }
            }
            if (BottomPinnedPanel.Controls.Count > 0) {
                var panel = BottomPinnedPanel.Controls[0] as DockPanel;
                if (panel != null) {
                    if (panel.CustomTabControl.Tabs.Count > 0) {
                        var tabBounds = panel.CustomTabControl.GetTabBounds(panel.CustomTabControl.Tabs[0]);
                        BottomPinnedPanel.Height = Math.Min(tabBounds.Width, tabBounds.Height);
                    }
                    else {
                        BottomPinnedPanel.Width = 0;
                    }
                }
            }

            // A strip is shown only while its tab control holds at least one tab.
            LeftPinnedPanel.Visible = LeftPinnedPanel.CustomTabControl != null && LeftPinnedPanel.CustomTabControl.Tabs.Count > 0;
            RightPinnedPanel.Visible = RightPinnedPanel.CustomTabControl != null && RightPinnedPanel.CustomTabControl.Tabs.Count > 0;
            TopPinnedPanel.Visible = TopPinnedPanel.CustomTabControl != null && TopPinnedPanel.CustomTabControl.Tabs.Count > 0;
            BottomPinnedPanel.Visible = BottomPinnedPanel.CustomTabControl != null && BottomPinnedPanel.CustomTabControl.Tabs.Count > 0;
        }

        #region Monitor

        /// <summary>
        /// Handlers for OnClear of the two text views, keeping the duplicate histories in step with
        /// what is shown.
        /// </summary>
        private void ChannelBufferClear(object sender, EventArgs e) {
            channelBuffer.Clear();
        }

        private void ServerBufferClear(object sender, EventArgs e) {
            serverBuffer.Clear();
        }
        #endregion

        #region Positioning

        /// <summary>
        /// Replaces unusable container and panel sizes after loading. Containers with no panels are
        /// left alone.
        /// </summary>
        private static void FixSize(DockContainer dockContainer) {
            if (dockContainer.Panels.Count == 0) {
                return;
            }

            int containerWidth = dockContainer.Width;
            int containerHeight = dockContainer.Height;
            switch (dockContainer.Dock) {
                case DockStyle.Bottom:
                case DockStyle.Top:
                    // For top and bottom containers a zero width is replaced by the MDI client's
                    // height and a zero height by 200; for side containers, dimensions under 50
                    // are replaced by the MDI client's height and 150.
                    if (containerWidth == 0) {
                        containerWidth = Options.Options.MainForm.MdiClient.ClientSize.Height;
                    }
                    if (containerHeight == 0) {
                        containerHeight = 200;
                    }
                    break;
                case DockStyle.Left:
                case DockStyle.Right:
                    if (containerHeight < 50) {
                        containerHeight = Options.Options.MainForm.MdiClient.ClientSize.Height;
                    }
                    if (containerWidth < 50) {
                        containerWidth = 150;
                    }
                    break;
            }

            // Whatever the side, the container is then at least 50 wide and 70 high.
            if (containerWidth < 50) {
                containerWidth = 50;
            }
            if (containerHeight < 70) {
                containerHeight = 70;
            }

            if (containerWidth != dockContainer.Width || containerHeight != dockContainer.Height) {
                dockContainer.Size = new Size(containerWidth, containerHeight);
            }

            var resize = false;
            var numberOfPanels = 0;
            var totalWidth = 0;
            var totalHeight = 0;

            // Only panels that hold tabs are counted; one smaller than 50 by 70 forces a resize.
            for (var i = 0; i < dockContainer.Panels.Count; i++) {
                if (dockContainer.Panels[i].CustomTabControl.Tabs.Count == 0) {
                    continue;
                }
                totalWidth += dockContainer.Panels[i].Width;
                totalHeight += dockContainer.Panels[i].Height;
                if (dockContainer.Panels[i].Width < 50 || dockContainer.Panels[i].Height < 70) {
                    resize = true;
                }
                numberOfPanels++;
            }

            // A resize is also forced when the counted panels are longer in total than the
            // container along its stacking direction.
            switch (dockContainer.Dock) {
                case DockStyle.Bottom:
                case DockStyle.Top:
                    if (totalWidth > containerWidth) {
                        resize = true;
                    }
                    break;
                case DockStyle.Left:
                case DockStyle.Right:
                    if (totalHeight > containerHeight) {
                        resize = true;
                    }
                    break;
            }

            // On resize the container's length is shared evenly among counted panels; for example,
            // a bottom container 900 wide with three panels of 400 gives each 300. A resize always
            // involves at least one counted panel, so numberOfPanels is never zero here.
            if (resize) {
                switch (dockContainer.Dock) {
                    case DockStyle.Bottom:
                    case DockStyle.Top:
                        containerWidth = containerWidth / numberOfPanels;
                        break;
                    case DockStyle.Left:
                    case DockStyle.Right:
                        containerHeight = containerHeight / numberOfPanels;
                        break;
                }
            }

            // Panels are then floored at 50 wide and 75 high.
            if (containerWidth < 50) {
                containerWidth = 50;
            }
            if (containerHeight < 75) {
                containerHeight = 75;
            }

            for (var i = 0; i < dockContainer.Panels.Count; i++) {
                if (dockContainer.Panels[i].CustomTabControl.Tabs.Count == 0) {
                    continue;
                }
                var panelWidth = dockContainer.Panels[i].Width;
                var panelHeight = dockContainer.Panels[i].Height;
                // On resize every counted panel gets the shared length and the container's other
                // dimension; without it panels keep their own size.
                if (resize) {
                    panelWidth = containerWidth;
                    panelHeight = containerHeight;
                }
                if (panelWidth != dockContainer.Panels[i].Width || panelHeight != dockContainer.Panels[i].Height) {
                    dockContainer.Panels[i].Size = new Size(panelWidth, panelHeight);
                }
            }
        }
        #endregion
        #region Positioning


        /// <summary>
        /// Check if DockContainer is pinned and locked.
        /// </summary>
        /// <param name="dockContainer">DockContainer to check</param>
        /// <returns>True if the DockContainer is pinned</returns>
        private static bool IsPinned(DockContainer dockContainer) {
            // Reports true when any tab in the container has a Locked header; ToggleAllDocks and
            // IsVisible use it to leave such containers alone.
            for (var i = 0; i < dockContainer.Panels.Count; i++) {
                for (var j = 0; j < dockContainer.Panels[i].CustomTabControl.Tabs.Count; j++) {
                    var dockPanel = FindDockPanelTop(dockContainer.Panels[i].CustomTabControl.Tabs[j]);
                    if (dockPanel != null && dockPanel.Locked) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check if Tab is pinned and locked.
        /// </summary>
        /// <param name="tabPage">Tab to check</param>
        /// <returns>True if DockPanelTop is pinned</returns>
        private static bool IsPinned(Tab tabPage) {
            // A tab with one control or none has no header and so cannot be locked.
            if (tabPage.Controls.Count <= 1) {
                return false;
            }
            var dockPanel = FindDockPanelTop(tabPage);
            return dockPanel != null && dockPanel.Locked;
        }

        /// <summary>
        /// Save the docking container info to a ListDuplicates class so duplicated options (Events) will just work.
        /// </summary>
        /// <param name="container">The DockContainer.</param>
        /// <param name="options">The ListDuplicates class.</param>
        /// <param name="optionName">The name of option to add to the ListDuplicates class.</param>
        private static void RecursiveSaveDock(IList<DockContainer> container, Strings.ListDuplicates options, string optionName) {
            // Writes the lines LoadDock reads: DockContainer "Dock¦i¦Visible¦width¦height", then
            // DockPanel "Dock¦i¦j¦width¦height", then one tab line per tab. Containers with their
            // own tab control, such as the pinned strips, write only tab lines.
            for (var i = 0; i < container.Count; i++) {
                // Containers without panels are skipped, while the loop index still counts them in
                // the saved container index.
                if (container[i].Panels.Count == 0) {
                    continue;
                }
                var cw = container[i].Width;
                var ch = container[i].Height;
                if (container[i].CustomTabControl == null) {
                    options.Add("DockContainer", container[i].Dock + "¦" + i + "¦" + container[i].Visible + "¦" + cw + "¦" + ch);
                }
                for (var j = 0; j < container[i].Panels.Count; j++) {
                    // Empty panels are skipped and their index is not reused, so saved panel
                    // indexes can have gaps; LoadDock appends when an index is past the end.
                    if (container[i].Panels[j].CustomTabControl.Tabs.Count == 0) {
                        continue;
                    }
                    var p = container[i].Panels[j];
                    var pw = p.Width;
                    var ph = p.Height;
                    if (container[i].CustomTabControl == null) {
                        options.Add("DockPanel", container[i].Dock + "¦" + i + "¦" + j + "¦" + pw + "¦" + ph);
                    }
                    for (var k = 0; k < container[i].Panels[j].CustomTabControl.Tabs.Count; k++) {
                        var tabControl = container[i].Panels[j].CustomTabControl;
                        var tabPage = tabControl.Tabs[k];
                        var sort = string.Empty;
                        var locked = false;
                        var widths = new StringBuilder();
                        var visible = new StringBuilder();
                        if (tabPage.Controls.Count > 0) {
                            // Tabs that wrap a Form are not saved.
                            if (tabPage.Controls[0] is Form) {
                                continue;
                            }
                            var dataGrid = tabPage.Controls[0] as CustomDataGrid;
                            if (dataGrid != null) {
                                for (var l = 0; l < dataGrid.Columns.Count; l++) {
                                    if (dataGrid.SortedColumn == dataGrid.Columns[l]) {
                                        sort = (dataGrid.SortAscending ? string.Empty : "*") + l;
                                    }
                                    widths.Append(dataGrid.Columns[l].Width);
                                    widths.Append(',');
                                    visible.Append(dataGrid.Columns[l].Enabled);
                                    visible.Append(',');
                                }
                            }
                            var textView = tabPage.Controls[0] as TextView;
                            if (textView != null) {
                                widths.Append(textView.NickColumnWidth);
                            }
                            if (tabPage.Controls.Count > 1) {
                                var panel = FindDockPanelTop(tabPage);
                                if (panel != null) {
                                    locked = panel.Locked;
                                }
                            }
                        }
                        // Tab line fields: 0 side, 1 container, 2 panel, 3 tab, 4 Tag, 5 selected,
                        // 6 sort, 7 widths, 8 locked, 9 enabled columns, 10 preferred panel size;
                        // LoadTab reads them at the same positions.
                        options.Add(optionName, container[i].Dock + "¦" + i + "¦" + j + "¦" + k + "¦" + tabPage.Tag + "¦" + (tabPage == tabControl.SelectedTab) + "¦" + sort + "¦" +
                                                widths.ToString().TrimEnd(',') + "¦" + locked + "¦" + visible.ToString().TrimEnd(',') + "¦" + (tabControl.PreferredPanelSize.ContainsKey(tabPage.Tag) ? tabControl.PreferredPanelSize[tabPage.Tag].ToString() : ""));
                    }
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Saves the specified Monitor Data
        /// </summary>
        /// <param name="text">Text to save</param>
        /// <param name="file">File to save to</param>
        private static void SaveMonitorData(string text, string file) {
            // Creates Cache and then Monitor under the config folder; if either cannot be created
            // nothing is written.
            var ok = true;

            var path = Files.Combine(Program.ConfDir, "Cache");
            if (!Directory.Exists(path)) {
                try {
                    Directory.CreateDirectory(path);
                }
                catch {
                    ok = false;
                }
            }

            path = Files.Combine(path, "Monitor");
            if (!Directory.Exists(path)) {
                try {
                    Directory.CreateDirectory(path);
                }
                catch {
                    ok = false;
                }
            }

            path = Files.Combine(path, file);

            if (!ok) {
                return;
            }

            // Empty text removes any existing file, ignoring errors, instead of leaving an empty
            // file.
            if (string.IsNullOrEmpty(text)) {
                if (!File.Exists(path)) {
                    return;
                }

                try {
                    File.Delete(path);
                }
                catch { }

                return;
            }
            Files.WriteFileNoBom(path, text, true);
        }

        #endregion

        #region UI
        /// <summary>
        /// pinned and locked use -1 for "leave as is", 0 for off and any positive value for on.
        /// Pinning moves every tab of the tab's control, not just this one.
        /// </summary>
        internal void TogglePinnedLocked(Tab tabPage, int pinned, int locked) {
            if (tabPage == null) {
                return;
            }
            if (pinned > -1) {
                var customTabControl = tabPage.Parent as CustomTabControl;
                if (customTabControl != null) {
                    Options.Options.MainForm.DockManager.TogglePinnedTabs(customTabControl, pinned > 0);
                    var tabPanel = FindDockPanelTop(tabPage);
                    if (tabPanel != null) {
                        tabPanel.Pinned = pinned > 0;
                    }
                }
            }
            if (locked <= -1) {
                return;
            }
            // The lock is applied after pinning so it is set on the header wherever the tab ended
            // up.
            var dockPanel = FindDockPanelTop(tabPage);
            if (dockPanel != null) {
                dockPanel.Locked = locked > 0;
            }
        }

        /// <summary>
        /// Looks for the last tab control on the requested side, since each loop keeps the last one
        /// it finds.
        /// </summary>
        internal void AddAppendDockContainer(DockStyle dockStyle, Tab tabPage, Size s, int pinned, int locked) {
            var tabControl = default(CustomTabControl);
            if (dockStyle == DockStyle.Bottom) {
                for (var i = 0; i < BottomDocks.Count; i++) {
                    for (var j = 0; j < BottomDocks[i].Panels.Count; j++) {
                        if (BottomDocks[i].Panels[j].CustomTabControl != null) {
                            tabControl = BottomDocks[i].Panels[j].CustomTabControl;
                        }
                    }
                }
            }

            if (dockStyle == DockStyle.Top) {
                for (var i = 0; i < TopDocks.Count; i++) {
                    for (var j = 0; j < TopDocks[i].Panels.Count; j++) {
                        if (TopDocks[i].Panels[j].CustomTabControl != null) {
                            tabControl = TopDocks[i].Panels[j].CustomTabControl;
                        }
                    }
                }
            }

            if (dockStyle == DockStyle.Left && LeftDocks.Count > 0) {
                for (var i = 0; i < LeftDocks.Count; i++) {
                    for (var j = 0; j < LeftDocks[i].Panels.Count; j++) {
                        if (LeftDocks[i].Panels[j].CustomTabControl != null) {
                            tabControl = LeftDocks[i].Panels[j].CustomTabControl;
                        }
                    }
                }
            }

            if (dockStyle == DockStyle.Right && RightDocks.Count > 0) {
                for (var i = 0; i < RightDocks.Count; i++) {
                    for (var j = 0; j < RightDocks[i].Panels.Count; j++) {
                        if (RightDocks[i].Panels[j].CustomTabControl != null) {
                            tabControl = RightDocks[i].Panels[j].CustomTabControl;
                        }
                    }
                }
            }

            // With no tab control on that side, a new container is made; a width or height under 1
            // becomes 150.
            if (tabControl == null) {
                var dockContainer = new DockContainer(dockStyle, false);

                dockContainer.NewTabControl(null, new[] { tabPage}, dockStyle == DockStyle.Left || dockStyle == DockStyle.Right ? DockStyle.Top : DockStyle.Left, 0);
                Options.Options.MainForm.DockManager.AddMonitorDocks(dockContainer);

                if (dockStyle == DockStyle.Left || dockStyle == DockStyle.Right) {
                    dockContainer.Width = s.Width < 1 ? 150 : s.Width;
                }
                else {
                    dockContainer.Height = s.Height < 1 ? 150 : s.Height;
                }

                // AddMonitorDocks has already put the container at the front of its side list, so
                // the Contains checks keep it from being listed twice.
                switch (dockStyle) {
                    case DockStyle.Left:
                        if (!LeftDocks.Contains(dockContainer)) LeftDocks.Add(dockContainer);
                        break;
                    case DockStyle.Right:
                        if (!RightDocks.Contains(dockContainer)) RightDocks.Add(dockContainer);
                        break;
                    case DockStyle.Top:
                        if (!TopDocks.Contains(dockContainer)) TopDocks.Add(dockContainer);
                        break;
                    case DockStyle.Bottom:
                        if (!BottomDocks.Contains(dockContainer)) BottomDocks.Add(dockContainer);
                        break;
                }
                dockContainer.Visible = true;
                TogglePinnedLocked(tabPage, pinned, locked);
            }
            else {
                // Otherwise the tab joins the found control and becomes selected, and the
                // container is shown.
                tabControl.Tabs.Add(tabPage);
                tabControl.SelectedTab = tabPage;
                tabControl.Visible = true;

                TogglePinnedLocked(tabPage, pinned, locked);

                tabControl.DockPanel.DockContainer.Visible = true;
            }

            // Drops any panel or container left empty when the tab was taken from its old place.
            Options.Options.MainForm.DockManager.RemovePanels();
        }

        /// <summary>
        /// container, panel and tab are one-based, so 0 or less after subtracting means "not
        /// given". Returns false when the targeted container or panel does not exist, leaving the
        /// tab unplaced.
        /// </summary>
        internal bool InsertDock(DockStyle dockStyle, Form form, Tab tabPage, Size s, int container, int panel, int tab, int pinned, int locked) {
            container -= 1;
            panel -= 1;
            tab -= 1;
            List<DockContainer> docks;
            switch (dockStyle) {
                case DockStyle.Bottom:
                    docks = BottomDocks;
                    break;
                case DockStyle.Top:
                    docks = TopDocks;
                    break;
                case DockStyle.Left:
                    docks = LeftDocks;
                    break;
                default:
                    docks = RightDocks;
                    break;
            }
            // With neither panel nor tab given, a new container holding the tab is placed at the
            // given position, or at the end when it is out of range.
            if (tab < 0 && panel < 0) {
                if (form != null) {
                    tabPage = CreateTabpageFromForm(form, s);
                }
                var newDockContainer = new DockContainer(dockStyle, false);
                newDockContainer.NewTabControl(null, new[] { tabPage }, dockStyle == DockStyle.Left || dockStyle == DockStyle.Right ? DockStyle.Top : DockStyle.Left, 0);
                if (dockStyle == DockStyle.Left || dockStyle == DockStyle.Right) {
                    newDockContainer.Width = s.Width < 1 ? 150 : s.Width;
                }
                else {
                    newDockContainer.Height = s.Height < 1 ? 150 : s.Height;
                }
                if (docks.Count == 0 || container < 0 || container >= docks.Count) {
                    docks.Add(newDockContainer);
                }
                else {
                    docks.Insert(container, newDockContainer);
                }
                // Re-adding every container brings the new one onto the main form in the usual
                // order.
                AddMonitorDocks(null);
                newDockContainer.Visible = true;
                newDockContainer.ResizePanels();
                Options.Options.MainForm.DockManager.RemovePanels();
                TogglePinnedLocked(tabPage, pinned, locked);
                return true;
            }
            // With no tab index, a panel is split and the new tab gets its own tab control.
            if (tab < 0) {
                if (docks.Count == 0 || container >= docks.Count) {
                    return false;
                }
                var pn = docks[container];
                if (pn.Panels.Count == 0) {
                    return false;
                }

                // A panel index past the end splits the last panel and puts the new tab control to
                // its right or below it, with half its size. Math.Round uses round-half-to-even,
                // so a 301-pixel panel gives 150.
                if (panel >= pn.Panels.Count) {
                    var np = pn.Panels.Count - 1;
                    if (form != null) {
                        tabPage = CreateTabpageFromForm(form, s);
                    }
                    if (pn.Dock == DockStyle.Bottom || pn.Dock == DockStyle.Top) {
                        var panelWidth = (int)Math.Round(pn.Panels[np].CustomTabControl.DockPanel.Width / 2d);
                        pn.NewTabControl(pn.Panels[np].CustomTabControl.DockPanel, new[] { tabPage }, DockStyle.Right, panelWidth);
                    }
                    else {
                        var panelHeight = (int)Math.Round(pn.Panels[np].CustomTabControl.DockPanel.Height / 2d);
                        pn.NewTabControl(pn.Panels[np].CustomTabControl.DockPanel, new[] { tabPage }, DockStyle.Bottom, panelHeight);
                    }
                }
                else {
                    // Otherwise the named panel is split and the new tab control goes to its left
                    // or above it.
                    var pnc = panel;
                    if (form != null) {
                        tabPage = CreateTabpageFromForm(form, s);
                    }
                    if (pn.Dock == DockStyle.Bottom || pn.Dock == DockStyle.Top) {
                        var pnw = (int)Math.Round(pn.Panels[pnc].CustomTabControl.DockPanel.Width / 2d);
                        pn.NewTabControl(pn.Panels[pnc].CustomTabControl.DockPanel, new[] { tabPage }, DockStyle.Left, pnw);
                    }
                    else {
                        var pnh = (int)Math.Round(pn.Panels[pnc].CustomTabControl.DockPanel.Height / 2d);
                        pn.NewTabControl(pn.Panels[pnc].CustomTabControl.DockPanel, new[] { tabPage }, DockStyle.Top, pnh);
                    }
                }

                pn.Visible = true;
                pn.ResizePanels();

                Options.Options.MainForm.DockManager.RemovePanels();
                TogglePinnedLocked(tabPage, pinned, locked);
                return true;
            }
            if (docks.Count == 0 || container >= docks.Count) {
                return false;
            }
            var c = docks[container];
            if (c.Panels.Count == 0 || panel >= c.Panels.Count) {
                return false;
            }
            var tc = c.Panels[panel].CustomTabControl;
            if (tc == null) {
                return false;
            }
            // With all three indexes given, the tab is appended when the tab index is past the end
            // and inserted at that index otherwise; either way it becomes selected.
            if (tc.Tabs.Count == 0 || tab >= tc.Tabs.Count) {
                if (form != null) {
                    tabPage = CreateTabpageFromForm(form, s);
                }
                tc.Tabs.Add(tabPage);
                tc.SelectedTab = tabPage;
                tc.Visible = true;
            }
            else {
                if (form != null) {
                    tabPage = CreateTabpageFromForm(form, s);
                }
                tc.Tabs.Insert(tab, tabPage);
                tc.SelectedTab = tabPage;
                tc.Visible = true;
            }
            c.Visible = true;
            c.ResizePanels();

            Options.Options.MainForm.DockManager.RemovePanels();
            TogglePinnedLocked(tabPage, pinned, locked);
            return true;
        }

        /// <summary>
        /// Wraps a form in a new tab with a header. A form already docked in a Tab is first
        /// undocked so it is not in two places.
        /// </summary>
        internal Tab CreateTabpageFromForm(Form form, Size preferredSize) {

            if (form.Parent != null && form.Parent.GetType() == typeof(Tab)) {
                Options.Options.MainForm.DockManager.UndockWindow(form);
            }

            var formWindow = form as FormWindow;
            var dialog = form as DialogForm;

            // A FormWindow that still has a parent is detached through WindowControl before being
            // moved into the tab.
            if (form.Parent != null && formWindow != null) {
                WindowControl.AttachDetachWindow(form.Name, false);
            }

            // The tab's name, text and Tag come from the dialog's Name, the window's WindowName or
            // the form's Text; a string Tag never matches FindTabPage's "0" to "9".
            var tabName = dialog != null ? dialog.Name : formWindow != null ? formWindow.WindowName : form.Text;

            var newTabpage = new Tab {
                Margin = new Padding(0),
                Padding = new Padding(0),
                Name = tabName,
                Text = tabName,
                Tag = tabName
            };
            // A Form can only be added as a child control when it is not top-level; it also loses
            // its border and fills the tab.
            form.FormBorderStyle = FormBorderStyle.None;
            form.Dock = DockStyle.Fill;
            form.TopLevel = false;
            newTabpage.Controls.Add(form);
            var panel = new DockPanelTop(newTabpage) { Dock = DockStyle.Top, Prefsize = preferredSize };

            // Header height follows the same rule as SetPanelHeaderSize: 0 when toolbars are
            // locked, otherwise font height plus 5.
            panel.Height = Options.General.LockToolbars ? 0 : panel.Font.Height + 5;
            newTabpage.Controls.Add(panel);

            return newTabpage;
        }

        internal void SetTabColors(DockContainer dockContainer) {
            // Applies tab colours to the tab control of each DockPanel child of the container.
            for (var i = 0; i < dockContainer.Controls.Count; i++) {
                var panel = dockContainer.Controls[i] as DockPanel;
                if (panel?.CustomTabControl == null) {
                    continue;
                }
                SetTabColors(panel.CustomTabControl);
            }
        }

        /// <summary>
        /// The hot-and-active and pressed states use the plain tab background, and UseTabColors is
        /// turned off.
        /// </summary>
        internal void SetTabColors(NewTabControl newTabControl) {
            if (newTabControl == null) {
                return;
            }

            newTabControl.BackColor = ColorOptions.GetColor(Color.TabBackground);
            newTabControl.ForeColor = ColorOptions.GetColor(Color.TabForeground);
            newTabControl.BorderStyle = BorderStyle.None;

            newTabControl.Renderer.BorderColor = ColorOptions.GetColor(Color.TabForeground);

            newTabControl.Renderer.InactiveTabBackColor = ColorOptions.GetColor(Color.TabBackground);
            newTabControl.Renderer.InactiveTabForeColor = ColorOptions.GetColor(Color.TabForeground);

            newTabControl.Renderer.ActiveTabBackColor = ColorOptions.GetColor(Color.TabActiveBackground);
            newTabControl.Renderer.ActiveTabForeColor = ColorOptions.GetColor(Color.TabActiveForeground);

            newTabControl.Renderer.HotTabBackColor = ColorOptions.GetColor(Color.TabActiveBackground);
            newTabControl.Renderer.HotTabForeColor = ColorOptions.GetColor(Color.TabActiveForeground);

            newTabControl.Renderer.HotAndActiveTabBackColor = ColorOptions.GetColor(Color.TabBackground);
            newTabControl.Renderer.PressedTabBackColor = ColorOptions.GetColor(Color.TabBackground);

            newTabControl.Renderer.UseTabColors = false;

            for (var i = 0; i < newTabControl.Tabs.Count; i++) {
                newTabControl.Tabs[i].BackColor = ColorOptions.GetColor(Color.TabBackground);
                newTabControl.Tabs[i].ForeColor = ColorOptions.GetColor(Color.TabForeground);
            }
        }
        #endregion
        #region Containers

        /// <summary>
        /// Looks through Bottom, Top, Left and Right in that order and returns the first tab
        /// control that passes that side's skip test, or null.
        /// </summary>
        private CustomTabControl FindAnyTabControl() {
            for (var i = 0; i < BottomDocks.Count; i++) {
                for (var j = 0; j < BottomDocks[i].Panels.Count; j++) {
                    if (BottomDocks[i].Panels[j].CustomTabControl == null) {
                        continue;
                    }
                    // On the bottom side, a control whose only tab is the treebar or nicklist is
                    // passed over so other monitors do not join those dedicated containers.
                    if (BottomDocks[i].Panels[j].CustomTabControl.Tabs.Count == 1 && (BottomDocks[i].Panels[j].CustomTabControl.Tabs[0] == treebarMonitor || BottomDocks[i].Panels[j].CustomTabControl.Tabs[0] == nicklistMonitor)) {
                        continue;
                    }
                    return BottomDocks[i].Panels[j].CustomTabControl;
                }
            }
            for (var i = 0; i < TopDocks.Count; i++) {
                for (var j = 0; j < TopDocks[i].Panels.Count; j++) {
                    if (TopDocks[i].Panels[j].CustomTabControl == null) {
                        continue;
                    }
                    if (TopDocks[i].Panels[j].CustomTabControl.Tabs.Count == 1 && TopDocks[i].Panels[j].CustomTabControl.Tabs[0] == treebarMonitor || TopDocks[i].Panels[j].CustomTabControl.Tabs[0] == nicklistMonitor) {
                        continue;
                    }
                    return TopDocks[i].Panels[j].CustomTabControl;
                }
            }
            for (var i = 0; i < LeftDocks.Count; i++) {
                for (var j = 0; j < LeftDocks[i].Panels.Count; j++) {
                    if (LeftDocks[i].Panels[j].CustomTabControl == null) {
                        continue;
                    }
                    if (LeftDocks[i].Panels[j].CustomTabControl.Tabs.Count == 1 && LeftDocks[i].Panels[j].CustomTabControl.Tabs[0] == treebarMonitor || LeftDocks[i].Panels[j].CustomTabControl.Tabs[0] == nicklistMonitor)
                        continue;
                    return LeftDocks[i].Panels[j].CustomTabControl;
                }
            }
            for (var i = 0; i < RightDocks.Count; i++) {
                for (var j = 0; j < RightDocks[i].Panels.Count; j++) {
                    if (RightDocks[i].Panels[j].CustomTabControl == null) {
                        continue;
                    }
                    if (RightDocks[i].Panels[j].CustomTabControl.Tabs.Count == 1 && RightDocks[i].Panels[j].CustomTabControl.Tabs[0] == treebarMonitor || RightDocks[i].Panels[j].CustomTabControl.Tabs[0] == nicklistMonitor)
                        continue;
                    return RightDocks[i].Panels[j].CustomTabControl;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first container on Bottom, Top, Left or Right; with none at all it makes a
        /// bottom container 150 high with an empty tab control.
        /// </summary>
        private DockContainer FindAnyDockContainer() {
            if (BottomDocks.Count > 0) {
                return BottomDocks[0];
            }
            if (TopDocks.Count > 0) {
                return TopDocks[0];
            }
            if (LeftDocks.Count > 0) {
                return LeftDocks[0];
            }
            if (RightDocks.Count > 0) {
                return RightDocks[0];
            }
            var newDockContainer = new DockContainer(DockStyle.Bottom, false);
            newDockContainer.NewTabControl(null, new Tab[0], DockStyle.Left, 0);
            AddMonitorDocks(newDockContainer);
            newDockContainer.Height = 150;
            BottomDocks.Add(newDockContainer);

            return newDockContainer;
        }

        /// <summary>
        /// Takes the container out of its side list and off the main form.
        /// </summary>
        private void RemoveMonitorDock(DockContainer dockContainer) {
            switch (dockContainer.Dock) {
                case DockStyle.Top:
                    if (TopDocks.Contains(dockContainer)) {
                        TopDocks.Remove(dockContainer);
                    }
                    break;
                case DockStyle.Bottom:
                    if (BottomDocks.Contains(dockContainer)) {
                        BottomDocks.Remove(dockContainer);
                    }
                    break;
                case DockStyle.Left:
                    if (LeftDocks.Contains(dockContainer)) {
                        LeftDocks.Remove(dockContainer);
                    }
                    break;
                case DockStyle.Right:
                    if (RightDocks.Contains(dockContainer)) {
                        RightDocks.Remove(dockContainer);
                    }
                    break;
            }
            if (Options.Options.MainForm.Controls.Contains(dockContainer)) {
                Options.Options.MainForm.Controls.Remove(dockContainer);
            }
        }


        /// <summary>
        /// Maps the saved Tag text to a monitor tab; the Tags set in the constructor are ints,
        /// which become "0" to "9" when saved. Any other value returns null.
        /// </summary>
        private Tab FindTabPage(string tag) {
            switch (tag) {
                case "0":
                    return serverMonitor;
                case "1":
                    return channelMonitor;
                case "2":
                    return privateMonitor;
                case "3":
                    return noticeMonitor;
                case "4":
                    return highlightMonitor;
                case "5":
                    return notifyMonitor;
                case "6":
                    return urlMonitor;
                case "7":
                    return transferMonitor;
                case "8":
                    return treebarMonitor;
                case "9":
                    return nicklistMonitor;
                default:
                    return null;
            }
        }
        #endregion

        /// <summary>
        /// Reads the tab line written by RecursiveSaveDock: fields 2 and 3 give panel and tab
        /// positions and field 4 the Tag. An unknown Tag is ignored.
        /// </summary>
        private void LoadTab(IList<DockContainer> container, int index, IList<string> param2) {
            var panelIndex = Num.ToInt(param2[2], 0);
            var tabIndex = Num.ToInt(param2[3], 0);
            var tabPage = FindTabPage(param2[4]);
            if (tabPage == null) {
                return;
            }

            // Field 8 restores the header's Locked flag only when the tab has a header.
            if (param2.Count > 8 && tabPage.Controls.Count > 1) {
                var dockPanel = FindDockPanelTop(tabPage);
                if (dockPanel != null) {
                    dockPanel.Locked = Strings.IsBool(param2[8]);
                }
            }

            if (tabPage.Controls.Count > 0) {
                var dataGrid = tabPage.Controls[0] as CustomDataGrid;
                // Field 6 is the sort ("*" means descending), field 7 the widths and field 9 the
                // enabled flags; widths and flags are applied only when their count equals the
                // grid's column count.
                if (dataGrid != null && param2.Count > 6) {
                    dataGrid.SortAscending = param2[6].IndexOf('*') <= -1;
                    var sortedColumn = Num.ToInt(param2[6].Replace("*", string.Empty), 0);
                    if (param2.Count > 7) {
                        var cWidth = param2[7].Split(',');
                        if (dataGrid.Columns.Count == cWidth.Length) {
                            for (var k = 0; k < cWidth.Length; k++) {
                                var i2 = Num.ToInt(cWidth[k], dataGrid.Columns[k].Width);
                                if (!dataGrid.Columns[k].AutoExpand && dataGrid.Columns[k].Visible && i2 < 50) {
                                    i2 = 50;
                                }
                                dataGrid.Columns[k].Width = i2;
                            }
                        }
                    }

                    if (param2.Count > 9) {
                        var cEnabled = param2[9].Split(',');
                        if (dataGrid.Columns.Count == cEnabled.Length) {
                            for (var k = 0; k < cEnabled.Length; k++) {
                                dataGrid.Columns[k].Enabled = Strings.IsBool(cEnabled[k]);
                            }
                        }
                    }
                    if (sortedColumn < dataGrid.Columns.Count) {
                        dataGrid.SortedColumn = dataGrid.Columns[sortedColumn];
                    }
                }
                var textView = tabPage.Controls[0] as TextView;
                // For a text view, field 7 holds the nick column width when it is numeric.
                if (textView != null && param2.Count > 7 && Num.IsNumeric(param2[7])) {
                    textView.NickColumnWidth = Num.ToInt(param2[7], Messages.NickColumnWidth);
                }
            }
            // The tab is placed only when the container index and panel index are valid; otherwise
            // it stays where it is.
            if (index > -1 && container.Count > 0 && index < container.Count && container[index].Panels.Count > 0 && panelIndex < container[index].Panels.Count) {
                if (container[index].CustomTabControl != null) {
                    // For a pinned strip, field 10 gives the preferred panel size, with a default
                    // of 150 and a minimum of 100, e.g. "80" becomes 100; the first value stored
                    // for a Tag is kept.
                    if (param2.Count > 10 && !container[index].CustomTabControl.PreferredPanelSize.ContainsKey(tabPage.Tag) && !string.IsNullOrEmpty(param2[10])) {
                        container[index].CustomTabControl.PreferredPanelSize.Add(tabPage.Tag, Math.Max(Num.ToInt(param2[10], 150), 100));
                    }
                    container[index].Visible = true;
                }
                container[index].Panels[panelIndex].CustomTabControl.Tabs.Insert(tabIndex, tabPage);
                // Field 5 equal to "true" makes the tab the selected one in its tab control.
                if (param2.Count > 5 && Strings.Compare(param2[5], "true", true)) {
                    container[index].Panels[panelIndex].CustomTabControl.SelectedTab = tabPage;
                }
            }
        }

        #endregion
        #endregion
        #region DockForm

        /// <summary>
        /// State of an undocked tab's DockForm: Docked makes it an MDI child, Visible decides
        /// whether it is shown, and Enabled records whether it was open when saved.
        /// </summary>
        internal class FormStruct
        {
            internal bool Enabled;
            internal bool Visible = true;
            internal bool Docked;
        }

        #endregion
    }

    #endregion
}
