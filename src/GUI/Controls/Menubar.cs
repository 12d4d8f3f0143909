/*
 * Builds the main window's menu strip: the top-level File, View, Server, Favorites, Tools,
 * Commands, Window and Help menus, plus an icon item and three caption buttons that act on a
 * maximized MDI child. The File menu is fixed once built. Every other top-level menu hooks
 * DropDownOpening and rebuilds or re-checks its entries from live state (saved networks,
 * favorites, open windows, plugin engines, help files on disk) each time it opens, so nothing has
 * to keep them in sync in between. Layout and visibility settings live in static fields, with one
 * set for normal mode and one for fullscreen. The Meta properties pick the set that matches the
 * main form's current mode, and menu actions that change a setting write it to the config file.
 * Clicks mostly forward to main form methods, the dock manager, or script aliases run against the
 * selected window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Color = System.Drawing.Color;
using System.IO;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Commands;
using ZensaLix.IRC.Scripting;
using ZensaLix.MediaPlayers;
using ZensaLix.Options;
using Shortcuts = ZensaLix.Options.Shortcuts;
using ZensaLix.Plugins;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI.Controls
{
    internal sealed class Menubar : MenuStrip
    {
        /// <summary>
        /// Top-level menu items keyed by name with case-insensitive lookup, so "File" and "file"
        /// find the same entry. It is static, so one map is shared by every Menubar instance.
        /// </summary>
        internal static readonly Dictionary<string, CustomMenuItem> TopMenus = new Dictionary<string, CustomMenuItem>(StringComparer.OrdinalIgnoreCase);

        #region Settings
        /// <summary>
        /// Font name, size and style used when the strip is built and replaced by SetFont. These
        /// defaults are the same values ChangeFont passes to the font dialog as its reset defaults.
        /// </summary>
        internal static string MenubarFont = "Segoe UI";
        internal static int MenubarFontSize = 9;
        internal static FontStyle MenubarFontStyle = FontStyle.Regular;
        /// <summary>
        /// Dock side and visibility are each stored twice, once for normal mode and once for
        /// fullscreen. MetaMenubarDockSide and MetaShowMenubar choose between the two pairs, and
        /// the Position context items and ToggleMenubar write only the pair for the current mode.
        /// </summary>
        internal static DockStyle MenubarDockside = DockStyle.Top;
        internal static DockStyle FullscreenMenubarDockside = DockStyle.Top;
        internal static bool ShowMenubar = true;
        /// <summary>
        /// Defaults to false, so in fullscreen mode the menubar stays hidden until it is toggled on
        /// there.
        /// </summary>
        internal static bool FullscreenShowMenubar;
        /// <summary>
        /// While true, the next menu deactivation sets Visible from the configured setting and then
        /// clears this flag, so the reset happens once per time the flag is raised (see
        /// OnMenuDeactivate).
        /// </summary>
        private bool autoHide = true;
        #endregion

        
        #region GUI Menubar

        /// <summary>
        /// Menu-focus flag read through the Focused property. It is raised by GotFocus and
        /// MenuActivate and cleared by MenuDeactivate. LostFocus clears it only when no top-level
        /// CustomMenuItem has its drop-down open.
        /// </summary>
        private bool focus;
        private readonly CustomMenuItem fileMenu = new CustomMenuItem();
        private readonly CustomMenuItem winampMenu = new CustomMenuItem();
        /// <summary>
        /// Shown and hidden together with the media player submenu, by both SetState and
        /// ToolsOnDropDownOpening, so it never separates an empty slot.
        /// </summary>
        private readonly ToolStripSeparator winampMenuSeperator = new ToolStripSeparator();
        #region File
        private readonly CustomMenuItem logs = new CustomMenuItem();
        private readonly CustomMenuItem findtext = new CustomMenuItem();
        private readonly CustomMenuItem config = new CustomMenuItem();
        private readonly CustomMenuItem channelList = new CustomMenuItem();
        private readonly CustomMenuItem toolFavorites = new CustomMenuItem();
        private readonly CustomMenuItem viewFullscreen = new CustomMenuItem();
        private readonly CustomMenuItem viewTopMost = new CustomMenuItem();
        private readonly CustomMenuItem viewMonitor = new CustomMenuItem();
        private readonly CustomMenuItem viewServerMonitor = new CustomMenuItem();
        private readonly CustomMenuItem viewChannelMonitor = new CustomMenuItem();
        private readonly CustomMenuItem viewPrivMonitor = new CustomMenuItem();
        private readonly CustomMenuItem viewNoticeMonitor = new CustomMenuItem();
        private readonly CustomMenuItem viewHighlightMonitor = new CustomMenuItem();
        private readonly CustomMenuItem viewNotifyMonitor = new CustomMenuItem();
        private readonly CustomMenuItem viewNicklistMonitor = new CustomMenuItem();
        private readonly CustomMenuItem viewUrlCatcherMonitor = new CustomMenuItem();
        private readonly CustomMenuItem viewDccMonitor = new CustomMenuItem();
        private readonly CustomMenuItem viewTreebarMonitor = new CustomMenuItem();
        private readonly CustomMenuItem serverHistory = new CustomMenuItem();
        private readonly CustomMenuItem favoritesHistory = new CustomMenuItem();
        private readonly CustomMenuItem viewMenubar = new CustomMenuItem();
        private readonly CustomMenuItem options = new CustomMenuItem();
        /// <summary>
        /// Second Options entry, placed at the end of the Tools menu. It opens the same dialog as
        /// the File menu entry, and SetShortcuts gives it the same shortcut text.
        /// </summary>
        private readonly CustomMenuItem options2 = new CustomMenuItem();
        private readonly CustomMenuItem themes = new CustomMenuItem();
        private readonly CustomMenuItem plugins = new CustomMenuItem();
        private readonly CustomMenuItem rawlog = new CustomMenuItem();
        private readonly CustomMenuItem exit = new CustomMenuItem();
        #endregion
        private readonly CustomMenuItem viewMenu = new CustomMenuItem();
        private readonly CustomMenuItem toolServer = new CustomMenuItem();
        #region Window
        private readonly CustomMenuItem windows = new CustomMenuItem();
        private readonly CustomMenuItem viewSwitchbar = new CustomMenuItem();
        private readonly CustomMenuItem viewToolbar = new CustomMenuItem();
        private readonly CustomMenuItem viewStatusbar = new CustomMenuItem();
        private readonly CustomMenuItem serverList = new CustomMenuItem();
        private readonly CustomMenuItem quickconnect = new CustomMenuItem();
        private readonly CustomMenuItem newwindow = new CustomMenuItem();
        private readonly CustomMenuItem tilevertical = new CustomMenuItem();
        private readonly CustomMenuItem tilehorizontal = new CustomMenuItem();
        private readonly CustomMenuItem cascade = new CustomMenuItem();
        private readonly CustomMenuItem hideall = new CustomMenuItem();
        private readonly CustomMenuItem close = new CustomMenuItem();
        #endregion
        private readonly CustomMenuItem commands = new CustomMenuItem();
        private readonly CustomMenuItem toolTools = new CustomMenuItem();
        #region Tools
        private readonly CustomMenuItem winampOpenSearch = new CustomMenuItem();
        private readonly CustomMenuItem winampOpen = new CustomMenuItem();
        private readonly CustomMenuItem winampPlay = new CustomMenuItem();
        private readonly CustomMenuItem winampStop = new CustomMenuItem();
        private readonly CustomMenuItem winampPause = new CustomMenuItem();
        private readonly CustomMenuItem winampPrevious = new CustomMenuItem();
        private readonly CustomMenuItem winampNext = new CustomMenuItem();
        private readonly CustomMenuItem editAliases = new CustomMenuItem();
        private readonly CustomMenuItem editScripts = new CustomMenuItem();
        #endregion
        private readonly CustomMenuItem toolHelp = new CustomMenuItem();
        #region Help
        private readonly CustomMenuItem server = new CustomMenuItem();
        private readonly CustomMenuItem connectreconnect = new CustomMenuItem();
        private readonly CustomMenuItem reconnect = new CustomMenuItem();
        private readonly CustomMenuItem disconnect = new CustomMenuItem();
        private readonly CustomMenuItem disconnectAll = new CustomMenuItem();
        private readonly CustomMenuItem help = new CustomMenuItem();
        private readonly CustomMenuItem forum = new CustomMenuItem();
        private readonly CustomMenuItem wiki = new CustomMenuItem();
        private readonly CustomMenuItem helpSearch = new CustomMenuItem();
        private readonly CustomMenuItem faq = new CustomMenuItem();
        private readonly CustomMenuItem reportBug = new CustomMenuItem();
        private readonly CustomMenuItem whatsChanged = new CustomMenuItem();
        private readonly CustomMenuItem checkUpdate = new CustomMenuItem();
        private readonly CustomMenuItem about = new CustomMenuItem();
        private readonly CustomMenuItem gettingInvolved = new CustomMenuItem();
        private readonly CustomMenuItem editSlaps = new CustomMenuItem();
        private readonly CustomMenuItem editNp = new CustomMenuItem();
        private readonly CustomMenuItem editQuits = new CustomMenuItem();
        private readonly CustomMenuItem editNicklistButtons = new CustomMenuItem();
        private readonly CustomMenuItem editPlugins = new CustomMenuItem();
        private readonly CustomMenuItem saveserver = new CustomMenuItem();
        private readonly CustomMenuItem editMenus = new CustomMenuItem();
        private readonly CustomMenuItem receivedFiles = new CustomMenuItem();
        private readonly CustomMenuItem helpFiles = new CustomMenuItem();
        private readonly CustomMenuItem textFiles = new CustomMenuItem();
        private readonly CustomMenuItem htmlFiles = new CustomMenuItem();
        #endregion

        private readonly CustomMenuItem editVars = new CustomMenuItem();
        private readonly CustomMenuItem editUsers = new CustomMenuItem();
        private readonly CustomMenuItem favorites = new CustomMenuItem();
        private readonly CustomMenuItem allservers = new CustomMenuItem();
        private readonly CustomMenuItem orgFavorites = new CustomMenuItem();
        private readonly CustomMenuItem viewNicklistButtons = new CustomMenuItem();
        private readonly CustomMenuItem resetWindows = new CustomMenuItem();
        /// <summary>
        /// Leftmost item that shows the active window's icon and drops down that window's own menu.
        /// It only becomes visible through ControlIcons, that is while a maximized MDI child is
        /// active and MenubarShowIcons allows it.
        /// </summary>
        private readonly MdiIconItem mdiIconItem = new MdiIconItem();
        /// <summary>
        /// Right-aligned caption buttons that minimize, restore or close the active MDI child. They
        /// share the ControlIcons visibility rule, gated by MenubarShowWindowsIcons.
        /// </summary>
        private readonly CustomMenuItem minimizeIcon = new CustomMenuItem();
        private readonly CustomMenuItem restoreIcon = new CustomMenuItem();
        private readonly CustomMenuItem closeIcon = new CustomMenuItem();
        private readonly CustomMenuItem addressBook = new CustomMenuItem();
        private readonly CustomMenuItem ignoreList = new CustomMenuItem();
        private readonly CustomMenuItem debugScripts = new CustomMenuItem();


        /// <summary>
        /// Builds the complete menu tree in one pass. Item texts come from the language resources,
        /// and many click handlers are main form methods bound here, so Options.MainForm must
        /// already be set before a Menubar is constructed or these dereferences throw.
        /// </summary>
        internal Menubar()
        {
            #region Menubar
            // The custom renderer draws the strip in the help-bar toolbar theme instead of the
            // default ToolStrip look.
            Renderer = new NativeMainMenu(ToolbarTheme.HelpBar);
            GripMargin = new Padding(2);
            ShowItemToolTips = true;
            GripStyle = ToolStripGripStyle.Hidden;
            BackColor = SystemColors.Control;
            ForeColor = SystemColors.ControlText;
            Margin = new Padding(0);
            Padding = new Padding(0);
            AllowDrop = true;
            CanOverflow = true;
            AllowMerge = true;
            ContextMenuStrip = new CustomContextMenu();
            BackgroundImageLayout = ImageLayout.Tile;
            TabStop = true;
            // Entering the strip by focus marks it focused. MenuActivate below does the same for
            // keyboard menu mode.
            GotFocus += (a, b) => focus = true;
            // Focus moving into an open drop-down should not count as leaving the menubar. The
            // loop returns early, with the flag still true, if any top-level CustomMenuItem is
            // open, and clears it only when none are.
            LostFocus += (a, b) =>
            {
                for (var i = 0; i < Items.Count; i++)
                {
                    var menuItem = Items[i] as CustomMenuItem;
                    if (menuItem == null || !menuItem.IsOpen) continue;
                    return;
                }
                focus = false;
            };
            MenuActivate += (a, b) => focus = true;
            MenuDeactivate += (a, b) => focus = false;
            EndDrag += OnEndDrag;
            try
            {
                // An unknown font name can make the Font constructor throw. The exception is
                // swallowed and the strip keeps its inherited font. The style is always Regular
                // here; SetFont later applies the saved style.
                Font = new Font(MenubarFont, MenubarFontSize, FontStyle.Regular);
            }
            catch (Exception) { }
            CanOverflow = true;
            // The control icons are square, with a side taken from the main form's scaled icon
            // size, so they follow display scaling. GetNativeMenuItemImage scales its bitmaps
            // through the same Icons helper.
            var iconSize = Icons.ScaleIconSize(Options.Options.MainForm);
            mdiIconItem.Padding = new Padding(1, 0, 0, 0);
            mdiIconItem.Size = new Size(iconSize, iconSize);
            mdiIconItem.DisplayStyle = ToolStripItemDisplayStyle.Image;
            mdiIconItem.ImageScaling = ToolStripItemImageScaling.None;
            mdiIconItem.Visible = false;
            mdiIconItem.Name = "_mdiicon";
            // The blank bitmap only fixes the item's size. SetIcon just invalidates the item so it
            // repaints with the current window's icon.
            mdiIconItem.Image = new Bitmap(iconSize, iconSize);
            mdiIconItem.DropDown = new CustomContextMenu();
            // The drop-down uses the menubar's font. SetFont reassigns it whenever the strip's
            // font changes so the two stay matched.
            mdiIconItem.DropDown.Font = Font;
            mdiIconItem.Text = Language.Icon;
            minimizeIcon.Size = new Size(iconSize, iconSize);
            minimizeIcon.DisplayStyle = ToolStripItemDisplayStyle.Image;
            minimizeIcon.ImageScaling = ToolStripItemImageScaling.None;
            minimizeIcon.Visible = false;
            minimizeIcon.Name = "_minimize";
            minimizeIcon.Image = GetNativeMenuItemImage(CaptionButton.Minimize, iconSize);
            minimizeIcon.Alignment = ToolStripItemAlignment.Right;
            minimizeIcon.Text = Language.Minimize;
            // The minimize, restore and close buttons act only when the active MDI child is a
            // FormWindow. With no active child, or a child of another form type, a click does
            // nothing.
            minimizeIcon.Click += (a, b) =>
            {
                var form = Options.Options.MainForm.ActiveMdiChild as FormWindow;
                if (form != null)
                    form.WindowState = FormWindowState.Minimized;
            };
            restoreIcon.Size = new Size(iconSize, iconSize);
            restoreIcon.DisplayStyle = ToolStripItemDisplayStyle.Image;
            restoreIcon.ImageScaling = ToolStripItemImageScaling.None;
            restoreIcon.Visible = false;
            restoreIcon.Name = "_restore";
            restoreIcon.Image = GetNativeMenuItemImage(CaptionButton.Restore, iconSize);
            restoreIcon.Alignment = ToolStripItemAlignment.Right;
            restoreIcon.Text = Language.Restore;
            restoreIcon.Click += (a, b) =>
            {
                var form = Options.Options.MainForm.ActiveMdiChild as FormWindow;
                if (form != null)
                    form.WindowState = FormWindowState.Normal;
            };
            closeIcon.Size = new Size(iconSize, iconSize);
            closeIcon.DisplayStyle = ToolStripItemDisplayStyle.Image;
            closeIcon.ImageScaling = ToolStripItemImageScaling.None;
            closeIcon.Visible = false;
            closeIcon.Name = "_close";
            closeIcon.Image = GetNativeMenuItemImage(CaptionButton.Close, iconSize);
            closeIcon.Alignment = ToolStripItemAlignment.Right;
            closeIcon.Text = Language.Close;
            closeIcon.Click += (a, b) =>
            {
                var form = Options.Options.MainForm.ActiveMdiChild as FormWindow;
                if (form != null)
                    form.Close();
            };
            // The empty placeholder gives the item a drop-down to open, so DropDownOpening fires.
            // MdiIconItemOnDropDownOpening clears it and generates the real menu for the selected
            // window.
            mdiIconItem.DropDown.Items.Add(string.Empty);
            mdiIconItem.DropDownOpening += MdiIconItemOnDropDownOpening;
            // The icon item is inserted at index 0 so it stays leftmost even after the menus are
            // added. The caption buttons are right-aligned, and right-aligned items are placed
            // from the right edge in collection order, so close sits rightmost, then restore, then
            // minimize.
            Items.Insert(0, mdiIconItem);
            Items.AddRange(new ToolStripItem[] { closeIcon, restoreIcon, minimizeIcon });

            // Every top-level menu gets zero margin and one pixel of horizontal padding. AsNeeded
            // overflow lets a menu move to the overflow button when the strip is too short for it,
            // for example when docked to a side.
            fileMenu.Margin = new Padding(0);
            fileMenu.Padding = new Padding(1, 0, 1, 0);
            fileMenu.Overflow = ToolStripItemOverflow.AsNeeded;
            viewMenu.Margin = new Padding(0);
            viewMenu.Padding = new Padding(1, 0, 1, 0);
            // Before the View menu shows, its check marks are refreshed from the live state of the
            // bars, fullscreen, top-most and dock panels.
            viewMenu.DropDownOpening += ViewMenuOnDropDownOpening;
            viewMenu.Overflow = ToolStripItemOverflow.AsNeeded;
            toolServer.Margin = new Padding(0);
            toolServer.Padding = new Padding(1, 0, 1, 0);
            toolServer.Overflow = ToolStripItemOverflow.AsNeeded;
            toolTools.Margin = new Padding(0);
            toolTools.Padding = new Padding(1, 0, 1, 0);
            toolTools.Overflow = ToolStripItemOverflow.AsNeeded;
            commands.Margin = new Padding(0);
            commands.Padding = new Padding(1, 0, 1, 0);
            commands.Overflow = ToolStripItemOverflow.AsNeeded;
            windows.Margin = new Padding(0);
            windows.Padding = new Padding(1, 0, 1, 0);
            windows.Overflow = ToolStripItemOverflow.AsNeeded;
            toolHelp.Margin = new Padding(0);
            toolHelp.Padding = new Padding(1, 0, 1, 0);
            toolHelp.Overflow = ToolStripItemOverflow.AsNeeded;
            toolFavorites.Margin = new Padding(0);
            toolFavorites.Padding = new Padding(1, 0, 1, 0);
            toolFavorites.Overflow = ToolStripItemOverflow.AsNeeded;
            // The Favorites menu is rebuilt from the global favorites list and the saved networks
            // each time it opens.
            toolFavorites.DropDownOpening += ToolFavoritesOnDropDownOpening;

            // Order of the top-level menus on the strip. These are added after the icon and
            // caption items, so index 0 stays the MDI icon.
            Items.AddRange(new ToolStripItem[]
                {
                    fileMenu,
                    viewMenu,
                    toolServer,
                    toolFavorites,
                    toolTools,
                    commands,
                    windows,
                    toolHelp
                });

            Name = "Menubar";
            #endregion

            #region File
            // File menu contents. The new window item is declared among the window fields but
            // appears here, under File.
            fileMenu.DropDownItems.AddRange(new ToolStripItem[]
                {
                    newwindow,
                    new ToolStripSeparator(),
                    options,
                    plugins,
                    themes,
                    new ToolStripSeparator(),
                    rawlog,
                    new ToolStripSeparator(),
                    exit
                });
            fileMenu.Name = "_file";
            // The leading ampersand makes the first letter of the translated text the Alt access
            // key. The other top-level menus below do the same.
            fileMenu.Text = "&" + Language.File;
            options.Name = "options";
            options.Text = Language.Options;
            // Most File entries bind straight to main form methods, so the dialogs and their state
            // belong to the main form, not the menubar.
            options.Click += Options.Options.MainForm.OpenOptions;
            options2.Name = "options2";
            options2.Text = Language.Options;
            options2.Click += Options.Options.MainForm.OpenOptions;
            themes.Name = "themes";
            themes.Text = Language.Themes;
            themes.Click += Options.Options.MainForm.OpenThemeManager;
            plugins.Name = "plugins";
            plugins.Text = Language.Plugins;
            plugins.Click += Options.Options.MainForm.OpenPlugins;
            rawlog.Name = "rawlog";
            rawlog.Text = Language.Rawlog;
            rawlog.Click += Options.Options.MainForm.OpenRawLog;
            exit.Name = "exit";
            exit.Text = Language.Exit;
            exit.Click += Options.Options.MainForm.MainFormExit;
            #endregion
            #region View
            viewNicklistButtons.Name = "viewNicklistButtons";
            viewNicklistButtons.Text = Language.NicklistButtons;
            viewNicklistButtons.Click += ViewNicklistButtonsOnClick;

            // View menu layout: window modes, then bars, then nicklist buttons, then the toggle
            // for all monitor panels, followed by each panel listed alphabetically by field.
            viewMenu.DropDownItems.AddRange(new ToolStripItem[]
                {
                    viewFullscreen,
                    viewTopMost,
                    new ToolStripSeparator(),
                    viewMenubar,
                    viewToolbar,
                    viewSwitchbar,
                    viewStatusbar,
                    new ToolStripSeparator(),
                    viewNicklistButtons,
                    new ToolStripSeparator(),
                    viewMonitor,
                    new ToolStripSeparator(),
                    viewChannelMonitor,
                    viewDccMonitor,
                    viewHighlightMonitor,
                    viewNicklistMonitor,
                    viewNoticeMonitor,
                    viewNotifyMonitor,
                    viewPrivMonitor,
                    viewServerMonitor,
                    viewTreebarMonitor,
                    viewUrlCatcherMonitor                    
                });
            viewMenu.Name = "_view";
            viewMenu.Text = "&" + Language.View;
            viewFullscreen.Name = "viewFullscreen";
            viewFullscreen.Text = Language.FullScreen;
            viewFullscreen.Click += Options.Options.MainForm.ToggleFullScreen;
            viewTopMost.Name = "viewTopMost";
            viewTopMost.Text = Language.AlwaysOnTop;
            viewTopMost.Click += Options.Options.MainForm.ToggleAlwaysOnTop;
            viewSwitchbar.Name = "viewSwitchbar";
            viewSwitchbar.Text = Language.Switchbar;
            viewSwitchbar.Click += Options.Options.MainForm.ToggleSwitchbar;
            viewToolbar.Name = "viewToolbar";
            viewToolbar.Text = Language.Toolbar;
            viewToolbar.Click += ViewToolbarOnClick;
            viewMenubar.Name = "viewMenubar";
            viewMenubar.Text = Language.Menubar;
            viewMenubar.Click += Options.Options.MainForm.ToggleMenubar;
            // Checked starts true, but ViewMenuOnDropDownOpening overwrites every check in this
            // menu from live state each time it opens. The initial values only matter before the
            // first opening.
            viewMenubar.Checked = true;
            viewStatusbar.Name = "viewStatusbar";
            viewStatusbar.Tag = "togglestatusbar";
            viewStatusbar.Text = Language.Statusbar;
            viewStatusbar.Click += ViewStatusbarOnClick;
            viewMonitor.Name = "viewMonitor";
            viewMonitor.Text = Language.ToggleAllMonitorPanels;
            viewMonitor.Click += ViewMonitorOnClick;
            viewDccMonitor.Name = "viewDccMonitor";
            viewDccMonitor.Text = Language.DCCTransfers;
            viewDccMonitor.Click += ViewDccMonitorOnClick;
            viewHighlightMonitor.Name = "viewHighlightMonitor";
            viewHighlightMonitor.Text = Language.Highlights;
            viewHighlightMonitor.Click += ViewHighlightMonitorOnClick;
            viewServerMonitor.Name = "viewServerMonitor";
            viewServerMonitor.Text = Language.ServerMessages;
            viewServerMonitor.Click += ViewServerMonitorOnClick;
            viewChannelMonitor.Name = "viewChannelMonitor";
            viewChannelMonitor.Text = Language.ChannelMessages;
            viewChannelMonitor.Click += ViewChannelMonitorOnClick;
            viewPrivMonitor.Name = "viewPrivMonitor";
            viewPrivMonitor.Text = Language.PrivateMessages;
            viewPrivMonitor.Click += ViewPrivMonitorOnClick;
            viewNoticeMonitor.Name = "viewNoticeMonitor";
            viewNoticeMonitor.Text = Language.Notices;
            viewNoticeMonitor.Click += ViewNoticeMonitorOnClick;
            viewUrlCatcherMonitor.Name = "viewUrlCatcherMonitor";
            viewUrlCatcherMonitor.Text = Language.URLCatcher;
            viewUrlCatcherMonitor.Click += ViewUrlCatcherMonitorOnClick;
            viewNotifyMonitor.Name = "viewNotifyMonitor";
            viewNotifyMonitor.Text = Language.NotifyList;
            viewNotifyMonitor.Click += ViewNotifyMonitorOnClick;
            viewNicklistMonitor.Name = "viewNicklistMonitor";
            viewNicklistMonitor.Text = Language.Nicklist;
            viewNicklistMonitor.Click += ViewNicklistMonitorOnClick;
            #endregion
            #region Tools
            logs.Name = "logs";
            logs.Text = Language.Logs;
            logs.Click += Options.Options.MainForm.OpenLogs;
            findtext.Name = "findtext";
            findtext.Text = Language.FindText;
            // Opens the search dialog with an empty search term and both flags false.
            findtext.Click += (a, b) => Options.Options.MainForm.OpenSearch(string.Empty, false, false);
            addressBook.Name = "addressBook";
            addressBook.Text = Language.AddressBook;
            // The address book gets the server of the selected window when that window resolves to
            // a FormWindow, otherwise null. It also gets the selected window name and an empty
            // third argument.
            addressBook.Click += (a, b) =>
            {
                var formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                Options.Options.MainForm.OpenAddressBook(formWindow != null ? formWindow.Server : null,
                    WindowControl.SelectedWindow, string.Empty);
            };
            ignoreList.Name = "ignoreList";
            ignoreList.Text = Language.IgnoreList;
            // The ignore list and script debugger are opened by running script aliases against the
            // selected window, so they follow whatever those aliases do rather than a fixed dialog
            // call.
            ignoreList.Click += (a, b) => Scripting.ExecuteAlias("/!.options -i", WindowControl.SelectedWindow, null);
            debugScripts.Name = "debugScripts";
            debugScripts.Text = Language.DebugScripts;
            debugScripts.Click += (a, b) => Scripting.ExecuteAlias("/!.debug -s", WindowControl.SelectedWindow, null);
            config.Name = "config";
            config.Text = Language.ConfigFiles;
            // Opens the configuration folder only if it exists. Otherwise the click is silently
            // ignored.
            config.Click += (a, b) =>
            {
                if (Directory.Exists(Program.ConfDir))
                    Utils.Files.OpenLink(Program.ConfDir);
            };
            channelList.Name = "channelList";
            channelList.Text = Language.ChannelList;
            channelList.Click += Options.Options.MainForm.OpenChannelList;
            favorites.Name = "favorites";
            favorites.Text = Language.AddtoFavorites;
            favorites.Click += FavoritesOnClick;
            orgFavorites.Name = "orgFavorites";
            orgFavorites.Text = Language.OrganizeFavorites;
            orgFavorites.Click += OrgFavoritesOnClick;
            toolFavorites.Name = "toolFavorites";
            // When the UI culture is the script culture, the first "a" in the text becomes the
            // access key. For example, "Favorites" becomes "F&avorites", which gives Alt+A and
            // avoids clashing with File's F. In other cultures the text is used unchanged.
            toolFavorites.Text = Options.Options.MainForm.CurrentCulture.DisplayName == Options.Options.ScriptCulture.DisplayName
                                     ? Utils.Strings.ReplaceFirst(Language.Favorites, "a", "&a")
                                     : Language.Favorites;
            // Initial favorites contents. ToolFavoritesOnDropDownOpening replaces them on every
            // opening, so these only show before the first time the menu opens.
            toolFavorites.DropDownItems.AddRange(new ToolStripItem[]
                {
                    favorites,
                    orgFavorites,
                    new ToolStripSeparator()
                });
            toolFavorites.DropDownOpening += ToolFavoritesOnDropDownOpening;
            viewTreebarMonitor.Name = "viewTreebarMonitor";
            viewTreebarMonitor.Text = Language.Treebar;
            viewTreebarMonitor.Click += ViewTreebarMonitorOnClick;
            #endregion
            #region Server
            // Server menu. The history, favourite-network and all-server submenus start empty and
            // are filled when the menu opens.
            toolServer.DropDownItems.AddRange(new ToolStripItem[]
                {
                    serverList,
                    quickconnect,
                    favoritesHistory,
                    allservers,
                    serverHistory,
                    server,
                    saveserver
                });
            toolServer.Name = "_server";
            toolServer.Text = "&" + Language.Server;
            // Two opening handlers run for this menu. ServerDropDownOpening fills the history and
            // network submenus, and ServerOnDropDownOpening, attached below, rebuilds the
            // connection submenu.
            toolServer.DropDownOpening += ServerDropDownOpening;
            serverList.Name = "serverList";
            serverList.Text = Language.ServerList;
            serverList.Click += Options.Options.MainForm.OpenServerList;
            quickconnect.Name = "quickconnect";
            quickconnect.Text = Language.QuickConnect;
            // Quick connect goes through the command layer rather than a main form method.
            quickconnect.Click += (a, b) => IRC.Commands.Commands.OpenQuickConnect();
            serverHistory.Name = "serverHistory";
            serverHistory.Text = Language.ServerHistory;
            // Here "Favorites" lists saved networks marked as favourite. These are not the channel
            // favorites of the top-level Favorites menu.
            favoritesHistory.Name = "favoritesHistory";
            favoritesHistory.Text = Language.Favorites;
            allservers.Name = "allservers";
            allservers.Text = Language.AllServers;
            server.Name = "server";
            server.Text = Language.Connection;
            toolServer.DropDownOpening += ServerOnDropDownOpening;
            connectreconnect.Name = "connectreconnect";
            connectreconnect.Text = Language.ConnectOrReconnect;
            connectreconnect.Click += Options.Options.MainForm.Connect;
            reconnect.Name = "reconnect";
            reconnect.Text = Language.ReConnectAll;
            reconnect.Click += Options.Options.MainForm.ConnectAll;
            disconnect.Name = "disconnect";
            disconnect.Text = Language.Disconnect;
            disconnect.Click += Options.Options.MainForm.Disconnect;
            disconnectAll.Name = "disconnectAll";
            disconnectAll.Text = Language.DisconnectAll;
            disconnectAll.Click += Options.Options.MainForm.DisconnectAll;
            #endregion
            #region Window
            resetWindows.Name = "resetWindows";
            resetWindows.Text = Language.ResetAllWindowSizes;
            resetWindows.Click += ResetWindowsOnClick;
            // Initial Window menu. WindowsOnDropDownOpening clears and re-adds these items plus
            // one entry per open window on every opening.
            windows.DropDownItems.AddRange(new ToolStripItem[]
                {
                    tilevertical,
                    tilehorizontal,
                    cascade,
                    hideall,
                    resetWindows,
                    new ToolStripSeparator(),
                    close,
                    new ToolStripSeparator()
                });
            windows.Name = "_window";
            windows.Text = "&" + Language.Window;
            windows.DropDownOpening += WindowsOnDropDownOpening;
            newwindow.Name = "newwindow";
            newwindow.Text = Language.NewWindow;
            // The new window command opens a fresh server window through the main form.
            newwindow.Click += (a, b) => Options.Options.MainForm.OpenServerWin();
            tilevertical.Name = "tilevertical";
            tilevertical.Text = Language.TileVertical;
            tilevertical.Click += TileverticalOnClick;
            tilehorizontal.Name = "tilehorizontal";
            tilehorizontal.Text = Language.TileHorizontal;
            tilehorizontal.Click += TilehorizontalOnClick;
            cascade.Name = "cascade";
            cascade.Text = Language.Cascade;
            cascade.Click += CascadeOnClick;
            hideall.Name = "hideall";
            hideall.Tag = "hideall";
            hideall.Text = Language.MinimizeHideAllWindows;
            hideall.Click += HideallOnClick;
            close.Name = "close";
            close.Text = Language.Close;
            close.Click += CloseOnClick;
            commands.Name = "_commands";
            commands.Text = Language.Commands;
            // The Commands menu gets its content entirely from Menus.GetMenubar at opening time.
            // The empty CustomMenuItem added next is only a placeholder so there is a drop-down to
            // open.
            commands.DropDownOpening += Menus.GetMenubar;
            commands.DropDownItems.Add(new CustomMenuItem());
            #endregion
            #region Tools
            // Tools menu layout. The media player submenu and its separator come first and are
            // hidden unless that player is the selected media player.
            toolTools.DropDownItems.AddRange(new ToolStripItem[]
                {
                    winampMenu,
                    winampMenuSeperator,
                    channelList,
                    new ToolStripSeparator(),                    
                    editScripts,
                    editAliases,
                    editMenus,
                    editPlugins,
                    editVars,
                    editUsers,
                    editSlaps,
                    editNp,
                    editQuits,
                    editNicklistButtons,
                    new ToolStripSeparator(),
                    debugScripts,
                    new ToolStripSeparator(),
                    receivedFiles,
                    config,
                    new ToolStripSeparator(),
                    logs,
                    findtext,
                    addressBook,
                    ignoreList,
                    new ToolStripSeparator(),
                    options2
                });
            toolTools.Name = "_tools";
            toolTools.Text = "&" + Language.Tools;
            toolTools.DropDownOpening += ToolsOnDropDownOpening;
            winampMenu.DropDownItems.AddRange(new ToolStripItem[]
                {
                    winampOpenSearch,
                    winampOpen,
                    new ToolStripSeparator(),
                    winampPlay,
                    winampStop,
                    winampPause,
                    winampPrevious,
                    winampNext
                });
            // This submenu's label comes from Resources rather than Language, unlike the other
            // items.
            winampMenu.Name = "ToolWinamp";
            winampMenu.Text = Resources.Winamp;
            winampOpenSearch.Name = "winampOpenSearch";
            winampOpenSearch.Text = Language.Search;
            winampOpenSearch.Click += Options.Options.MainForm.OpenWinampSearch;
            winampOpen.Name = "winampOpen";
            winampOpen.Text = Language.Open;
            // Open starts the player's executable; the transport items run the matching script
            // aliases against the selected window.
            winampOpen.Click += WinampOpenOnClick;
            winampPlay.Name = "winampPlay";
            winampPlay.Text = Language.Play;
            winampPlay.Click += WinampPlayOnClick;
            winampStop.Name = "winampStop";
            winampStop.Text = Language.Stop;
            winampStop.Click += WinampStopOnClick;
            winampPause.Name = "winampPause";
            winampPause.Text = Language.Pause;
            winampPause.Click += WinampPauseOnClick;
            winampPrevious.Name = "winampPrevious";
            winampPrevious.Text = Language.Previous;
            winampPrevious.Click += WinampPreviousOnClick;
            winampNext.Name = "winampNext";
            winampNext.Text = Language.Next;
            winampNext.Click += WinampNextOnClick;
            editAliases.Name = "editAliases";
            editAliases.Text = Language.EditAliases;
            editAliases.Click += Options.Options.MainForm.OpenAliases;
            editScripts.Name = "editScripts";
            editScripts.Text = Language.EditScripts;
            editScripts.Click += Options.Options.MainForm.OpenScripts;
            editMenus.Name = "editMenus";
            editMenus.Text = Language.EditMenus;
            editMenus.Click += Options.Options.MainForm.OpenMenus;
            editVars.Name = "editVars";
            editVars.Text = Language.EditVariables;
            editVars.Click += Options.Options.MainForm.OpenVariables;
            // Hidden at start. ToolsOnDropDownOpening fills it with one entry per plugin engine
            // and shows it only when at least one exists.
            editPlugins.Visible = false;
            editPlugins.Name = "editPlugins";
            editPlugins.Text = Language.EditPluginScripts;
            editUsers.Name = "editUsers";
            editUsers.Text = Language.EditUsers;
            editUsers.Click += Options.Options.MainForm.OpenUsers;
            editSlaps.Name = "editSlaps";
            editSlaps.Text = Language.EditSlaps;
            editSlaps.Click += Options.Options.MainForm.OpenSlaps;
            editNp.Name = "editNp";
            editNp.Tag = "opennp";
            editNp.Text = Language.EditNowPlaying;
            editNp.Click += Options.Options.MainForm.OpenNowPlaying;
            editQuits.Name = "editQuits";
            editQuits.Text = Language.EditQuits;
            editQuits.Click += Options.Options.MainForm.OpenQuits;
            editNicklistButtons.Name = "editNicklistButtons";
            editNicklistButtons.Text = Language.EditNicklistButtons;
            editNicklistButtons.Click += Options.Options.MainForm.OpenNicklistButtons;

            #endregion
            #region Help
            // Help menu layout. The search item and the three local-file submenus are hidden until
            // ToolHelpOnDropDownOpening finds matching files.
            toolHelp.DropDownItems.AddRange(new ToolStripItem[]
                {
                    help,
                    helpSearch,
                    wiki,
                    forum,
                    faq,
                    reportBug,
                    gettingInvolved,
                    whatsChanged,
                    checkUpdate,
                    helpFiles,
                    htmlFiles,
                    textFiles,
                    about
                });
            toolHelp.Name = "_help";
            toolHelp.Text = "&" + Language.Help;
            toolHelp.DropDownOpening += ToolHelpOnDropDownOpening;
            help.Name = "help";
            help.Tag = "0";
            help.Text = Language.Help;
            help.Click += HelpOnClick;
            helpSearch.Name = "helpSearch";
            helpSearch.Text = Language.Search;
            helpSearch.Visible = false;
            // Looks for the compiled help file in the Help subfolder of the configuration
            // directory first, then in the directory itself. If neither exists, nothing happens.
            // The file opens on its keyword index with an empty keyword, using a new Form as the
            // owner.
            helpSearch.Click += (a, b) =>
            {
                var file = Utils.Files.Combine(Program.ConfDir, "Help", "ZensaLix.chm");
                if (File.Exists(file))
                    Help.ShowHelp(new Form(), file, HelpNavigator.KeywordIndex, string.Empty);
                else
                {
                    file = Utils.Files.Combine(Program.ConfDir, "ZensaLix.chm");
                    if (File.Exists(file))
                        Help.ShowHelp(new Form(), file, HelpNavigator.KeywordIndex, string.Empty);
                }
            };
            faq.Name = "faq";
            faq.Tag = "1";
            faq.Text = Language.FAQ;
            faq.Click += FaqOnClick;
            wiki.Name = "wiki";
            wiki.Text = "Wiki";
            wiki.Click += (sender, args) => Utils.Files.OpenLink("https://dev.chatclient.example/projects/chatclient/wiki/");
            forum.Name = "forum";
            forum.Text = Language.Forum_;
            forum.Click += (sender, args) => Utils.Files.OpenLink("https://dev.chatclient.example/projects/chatclient/boards");

            reportBug.Name = "reportBug";
            reportBug.Tag = "2";
            reportBug.Text = Language.ReportBug;
            reportBug.Click += ReportBugOnClick;
            whatsChanged.Name = "whatsChanged";
            whatsChanged.Text = Language.WhatsChanged;
            whatsChanged.Click += (a, b) => Utils.Files.OpenLink("https://chatclient.example/changelog.php");
            checkUpdate.Name = "checkUpdate";
            checkUpdate.Text = Language.CheckForUpdates;
            // Update checking is delegated to the main form.
            checkUpdate.Click += Options.Options.MainForm.CheckForUpdate;
            helpFiles.Name = "helpFiles";
            helpFiles.Text = Language.HelpFiles;
            // The help, HTML and text file submenus start hidden and are shown by
            // ToolHelpOnDropDownOpening only when files of that kind are found.
            helpFiles.Visible = false;
            htmlFiles.Name = "htmlFiles";
            htmlFiles.Text = Language.HtmlFiles;
            htmlFiles.Visible = false;
            textFiles.Name = "textFiles";
            textFiles.Text = Language.TextFiles;
            textFiles.Visible = false;
            about.Name = "about";
            about.Text = Language.About;
            about.Click += AboutOnClick;
            gettingInvolved.Name = "gettingInvolved";
            gettingInvolved.Text = Language.GettingInvolved;
            gettingInvolved.Tag = "3";
            gettingInvolved.Click += GettingInvolvedOnClick;

            #endregion
            saveserver.Name = "saveserver";
            saveserver.Text = Language.SaveServer;
            // Saves the selected window's server as a quick server entry. ServerOnDropDownOpening
            // enables this item only when at least one server window exists.
            saveserver.Click += SaveserverOnClick;
            receivedFiles.Text = Language.ReceivedFiles;
            receivedFiles.Click += ReceivedFilesOnClick;
            // Runs last, so the media submenu and the menubar's own visibility match the current
            // settings from construction on.
            SetState();
        }


        /// <summary>
        /// Rebuilds the Favorites menu from scratch. The two fixed items come first, then folder
        /// submenus, then favorites that have no folder, then one submenu per saved network with
        /// channels.
        /// </summary>
        private void ToolFavoritesOnDropDownOpening(object o, EventArgs e)
        {
            // Clearing drops the separator the constructor added. A separator is re-added later
            // only if anything follows the two fixed items.
            toolFavorites.DropDownItems.Clear();
            toolFavorites.DropDownItems.AddRange(new ToolStripItem[]
                {
                    favorites,
                    orgFavorites
                });
            var favItems = new List<ToolStripItem>();
            var folderItems = new List<ToolStripItem>();
            // Walks the global favorites in list order. A null entry returns from the method at
            // once, so nothing collected up to that point, no network items, and no separator are
            // added to the menu.
            for (var i = 0; i < FavoriteList.GlobalFavoriteList.Count; i++)
            {
                var favItem = FavoriteList.GlobalFavoriteList[i];
                if (favItem == null) return;
                var networks = string.Empty;
                // The networks a favorite is tied to are shown in the shortcut column. For
                // example, networks ["NetA","NetB"] show as "(NetA,NetB)"; no networks leaves the
                // column blank.
                if (favItem.Networks.Count > 0)
                    networks = "(" + string.Join(",", favItem.Networks.ToArray()) + ")";

                var menuItem = new CustomMenuItem();
                menuItem.Text = favItem.Channel;
                // favItem is declared inside the loop, so each menu item captures its own
                // favorite. The target window is resolved only when the item is clicked, from the
                // selection at that moment.
                menuItem.Click += (a, b) => FavoriteList.JoinFavorite(favItem,
                    WindowControl.GetFormWindow(WindowControl.SelectedWindow));
                menuItem.ShortcutKeyDisplayString = networks;
                // Favorites with a folder are grouped under one submenu per folder, compared
                // case-insensitively. For example, folders "Work", "work" and "Home" yield two
                // submenus, and the first spelling seen, "Work", becomes the label.
                if (!string.IsNullOrEmpty(favItem.Folder))
                {
                    var found = false;
                    for (var b = 0; b < folderItems.Count; b++)
                    {
                        if (!Utils.Strings.Compare(folderItems[b].Text, favItem.Folder, true))
                            continue;
                        found = true;
                        ((CustomMenuItem)folderItems[b]).DropDownItems.Add(menuItem);
                        break;
                    }
                    if (!found)
                    {
                        // No folder submenu matched, so a new one is created with the favorite's
                        // folder text and this favorite as its first child.
                        folderItems.Add(new CustomMenuItem(favItem.Folder, null));
                        ((CustomMenuItem)folderItems[folderItems.Count - 1]).DropDownItems.Add(menuItem);
                    }
                }
                else
                    favItems.Add(menuItem);
            }

            var networkItems = new List<ToolStripItem>();
            // Saved networks contribute a submenu only if they have channels. Each channel is
            // copied into a temporary FavoriteItem, tied to that network's name, so clicking it
            // goes through the same JoinFavorite path as a real favorite. These temporary items
            // are not added to the favorites list.
            for (var i = 0; i < Networks.SavedNetworks.Count; i++)
            {
                if (Networks.SavedNetworks[i].Channels.Count == 0) continue;
                var network = new CustomMenuItem();
                network.Text = Networks.SavedNetworks[i].Name;
                networkItems.Add(network);
                var channels = new List<ToolStripItem>();
                for (var b = 0; b < Networks.SavedNetworks[i].Channels.Count; b++)
                {
                    var favItem = new FavoriteItem();
                    favItem.Channel = Networks.SavedNetworks[i].Channels[b].Name;
                    favItem.Autojoin = Networks.SavedNetworks[i].Channels[b].AutoJoin;
                    favItem.Description = Networks.SavedNetworks[i].Channels[b].Description;
                    favItem.Minimize = Networks.SavedNetworks[i].Channels[b].Minimize;
                    favItem.Password = Networks.SavedNetworks[i].Channels[b].Password;
                    favItem.Networks.Add(Networks.SavedNetworks[i].Name);
                    var menuItem = new CustomMenuItem();
                    menuItem.Text = favItem.Channel;
                    menuItem.Click += (a, c) => FavoriteList.JoinFavorite(favItem,
                        WindowControl.GetFormWindow(WindowControl.SelectedWindow));
                    channels.Add(menuItem);
                }
                network.DropDownItems.AddRange(channels.ToArray());
            }

            // One separator divides the fixed items from whatever follows. If the favorites and
            // networks are all empty, the menu shows just the two fixed items.
            if (folderItems.Count > 0 || favItems.Count > 0 || networkItems.Count > 0)
                toolFavorites.DropDownItems.Add(new ToolStripSeparator());
            if (folderItems.Count > 0)
                toolFavorites.DropDownItems.AddRange(folderItems.ToArray());
            if (favItems.Count > 0)
                toolFavorites.DropDownItems.AddRange(favItems.ToArray());
            if (networkItems.Count > 0)
            {
                // The menu holds 3 items after the two fixed entries and the separator, so more
                // than 3 means folders or plain favorites were added. Only then does a second
                // separator divide them from the network submenus. With 2 favorites and 1 network,
                // the count is 5, so the separator is inserted.
                if (toolFavorites.DropDownItems.Count > 3)
                    networkItems.Insert(0, new ToolStripSeparator());
                toolFavorites.DropDownItems.AddRange(networkItems.ToArray());
            }
        }

        /// <summary>
        /// Dock side for the current mode: the fullscreen setting while the main form is
        /// fullscreen, otherwise the normal one.
        /// </summary>
        internal static DockStyle MetaMenubarDockSide
        {
            get
            {
                return Options.Options.MainForm.FullScreen ? FullscreenMenubarDockside : MenubarDockside;
            }
        }

        /// <summary>
        /// Menubar visibility setting for the current mode, chosen the same way as
        /// MetaMenubarDockSide.
        /// </summary>
        internal static bool MetaShowMenubar
        {
            get
            {
                return Options.Options.MainForm.FullScreen ? FullscreenShowMenubar : ShowMenubar;
            }
        }

        /// <summary>
        /// Hides the inherited GripStyle so every change also recomputes the strip's padding for
        /// the current dock side. The getter is private, so outside code sets the value through
        /// this property but does not read it.
        /// </summary>
        public new ToolStripGripStyle GripStyle
        {
            private get { return base.GripStyle; }
            set
            {
                base.GripStyle = value;
                General.UpdatePadding(this, MetaMenubarDockSide);
            }
        }

        /// <summary>
        /// After setting the color, only the caption items (a ControlBoxMenuItem or the items named
        /// _minimize, _restore and _close) have their images recolored. All other items are skipped
        /// by the continue. The MDI icon item, named _mdiicon, is not recolored.
        /// </summary>
        public new Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                base.ForeColor = value;
                for (var i = 0; i < Items.Count; i++)
                {
                    if (!Items[i].GetType().Name.Equals("ControlBoxMenuItem", StringComparison.OrdinalIgnoreCase)
                        && !Items[i].Name.Equals("_minimize", StringComparison.OrdinalIgnoreCase)
                        && !Items[i].Name.Equals("_restore", StringComparison.OrdinalIgnoreCase)
                        && !Items[i].Name.Equals("_close", StringComparison.OrdinalIgnoreCase))
                        continue;
                    SetIconColor(Items[i]);
                }
            }
        }

        /// <summary>
        /// Returns the tracked menu-focus flag. Because it hides the inherited Control.Focused
        /// member, the check in WndProc reads this flag rather than whether the strip's window
        /// holds keyboard focus.
        /// </summary>
        internal bool Focused
        {
            get
            {
                return focus;
            }
        }

        /// <summary>
        /// Read by OnMenuDeactivate. Setting it true makes the next deactivation restore the
        /// configured visibility.
        /// </summary>
        internal bool AutoHide
        {
            get
            {
                return autoHide;
            }
            set
            {
                autoHide = value;
            }
        }

        /// <summary>
        /// Exposes the Commands menu, whose contents Menus.GetMenubar fills on opening.
        /// </summary>
        internal CustomMenuItem Commands
        {
            get { return commands; }
        }

        internal CustomMenuItem MdiIconItem
        {
            get { return mdiIconItem; }
        }


        /// <summary>
        /// Backing flag for whether the MDI control items should be shown, meaning a maximized
        /// child is active.
        /// </summary>
        private bool controlIcons;
        private bool ControlIcons
        {
            get { return controlIcons; }
            set
            {
                // An unchanged value returns at once, so option changes alone do not reach the
                // items. ForceUpdateControlIcons exists for that case.
                if (controlIcons == value) return;
                controlIcons = value;
                // Each item is touched only when its current visibility differs from the new
                // state. When turning on, each item is also gated by its option: the icon by
                // MenubarShowIcons and the caption buttons by MenubarShowWindowsIcons. When
                // turning off, the result is always hidden.
                if (controlIcons != mdiIconItem.Visible)
                    mdiIconItem.Visible = controlIcons && WindowOptions.MenubarShowIcons;
                if (controlIcons != minimizeIcon.Visible)
                    minimizeIcon.Visible = controlIcons && WindowOptions.MenubarShowWindowsIcons;
                if (controlIcons != restoreIcon.Visible)
                    restoreIcon.Visible = controlIcons && WindowOptions.MenubarShowWindowsIcons;
                if (controlIcons != closeIcon.Visible)
                    closeIcon.Visible = controlIcons && WindowOptions.MenubarShowWindowsIcons;
            }
        }

        /// <summary>
        /// Sets only the shortcut text displayed beside each item; no key is bound here. Call it
        /// again after the global shortcuts change so the shown text matches. Both Options entries
        /// show the same shortcut.
        /// </summary>
        internal void SetShortcuts()
        {
            options2.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.AltO);
            options.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.AltO);
            exit.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.AltF4);
            viewFullscreen.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.F11);
            viewMonitor.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.F2);
            viewUrlCatcherMonitor.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.AltU);
            viewNotifyMonitor.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.AltN);
            findtext.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.CtrlShiftF);
            addressBook.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.AltB);
            channelList.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.AltL);
            viewTreebarMonitor.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.CtrlG);
            serverList.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.CtrlS);
            newwindow.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.CtrlT);
            close.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.AltZ);
            winampOpenSearch.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.CtrlJ);
            editAliases.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.AltD);
            editScripts.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.AltR);
            editMenus.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.AltP);
            help.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.F1);
            orgFavorites.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.AltJ);
            debugScripts.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.DebugScripts);
        }

        /// <summary>
        /// Reapplies the caption buttons' visibility from the current flag and option without the
        /// early return of the ControlIcons setter, for use after MenubarShowWindowsIcons changes.
        /// The MDI icon item is not updated here.
        /// </summary>
        internal void ForceUpdateControlIcons()
        {
            minimizeIcon.Visible = controlIcons && WindowOptions.MenubarShowWindowsIcons;
            restoreIcon.Visible = controlIcons && WindowOptions.MenubarShowWindowsIcons;
            closeIcon.Visible = controlIcons && WindowOptions.MenubarShowWindowsIcons;
        }

        /// <summary>
        /// The control items are wanted only while the active MDI child is maximized. No active
        /// child counts as false. The value is assigned through the main form's menubar instance,
        /// which runs the ControlIcons setter and its visibility updates.
        /// </summary>
        internal void UpdateControlIcons()
        {
            var ctrlIcons = Options.Options.MainForm.Menubar.ControlIcons =
                            Options.Options.MainForm.ActiveMdiChild != null &&
                            Options.Options.MainForm.ActiveMdiChild.WindowState == FormWindowState.Maximized;
            if (ctrlIcons != ControlIcons)
                ControlIcons = ctrlIcons;
        }

        /// <summary>
        /// True for the MDI caption items: a ControlBoxMenuItem, or the items named _minimize,
        /// _restore or _close. It is false for null and for every other item, including the MDI
        /// icon item.
        /// </summary>
        internal static bool IgnoreItem(ToolStripItem toolstripItem)
        {
            return toolstripItem != null &&
                   (toolstripItem.GetType().Name.Equals("ControlBoxMenuItem", StringComparison.OrdinalIgnoreCase)
                    || toolstripItem.Name.Equals("_minimize", StringComparison.OrdinalIgnoreCase)
                    || toolstripItem.Name.Equals("_restore", StringComparison.OrdinalIgnoreCase)
                    || toolstripItem.Name.Equals("_close", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Parses a font description and stores its name, size and style in the static settings
        /// before attempting to build the font. So if the Font constructor throws
        /// ArgumentException, the statics hold the new values while the strip keeps its old font.
        /// </summary>
        internal void SetFont(string font)
        {
            var fontItem = Fonts.ParseFont(font);
            // Compares the parsed font with the stored one before overwriting it. The name is
            // compared case-sensitively, so "segoe ui" against "Segoe UI" counts as a change.
            var fontUpdated = !String.Equals(fontItem.Name, MenubarFont, StringComparison.Ordinal) ||
                              fontItem.Size != MenubarFontSize || fontItem.FontStyle != MenubarFontStyle;
            MenubarFont = fontItem.Name;
            MenubarFontSize = fontItem.Size;
            MenubarFontStyle = fontItem.FontStyle;
            // Rebuilding is skipped when nothing changed, except on first load, when the font is
            // applied even if it equals the stored defaults.
            if (!fontUpdated && !Options.Options.FirstLoad) return;

            try
            {
                Font = new Font(MenubarFont, MenubarFontSize, MenubarFontStyle);
                // The MDI icon drop-down is a separate ToolStrip, so it gets the new font
                // explicitly.
                mdiIconItem.DropDown.Font = Font;
            }
            catch (ArgumentException) { }
        }

        /// <summary>
        /// Shows the media player submenu and its separator only when that player is the selected
        /// media player, then applies the menubar visibility for the current mode.
        /// </summary>
        internal void SetState()
        {
            winampMenuSeperator.Visible = NowPlaying.MyMediaPlayer == (int)NowPlaying.MediaPlayerType.Winamp;
            winampMenu.Visible = NowPlaying.MyMediaPlayer == (int)NowPlaying.MediaPlayerType.Winamp;
            Visible = MetaShowMenubar;
        }

        internal void SetIcon()
        {
            mdiIconItem.Invalidate();
        }

        /// <summary>
        /// Stores the new visibility in the fullscreen or the normal setting, depending on the
        /// current mode, then applies it and saves it under the Windows section of the config. The
        /// other mode's setting is left unchanged.
        /// </summary>
        internal void ToggleMenubar(bool show)
        {
            if (Options.Options.MainForm.FullScreen)
            {
                FullscreenShowMenubar = show;
                SetState();
                Utils.Files.SaveConfig("Windows", "FullscreenShowMenubar", FullscreenShowMenubar.ToString());
            }
            else
            {
                ShowMenubar = show;
                SetState();
                Utils.Files.SaveConfig("Windows", "ShowMenubar", ShowMenubar.ToString());
            }
            // The toolbars are invalidated so the surrounding panels repaint after the strip
            // appears or disappears.
            Options.Options.MainForm.InvalidateToolbars();
        }

        /// <summary>
        /// Builds one menu item per server history entry, walking from the last entry to the first
        /// so later entries appear at the top. Entries are strings of fields separated by '¦'.
        /// Field 0 is the host shown as the item text, and fields 2 and 7 feed the tooltip.
        /// </summary>
        internal static ToolStripItem[] BuildServerHistory()
        {
            var items = new List<ToolStripItem>();
            for (var i = Options.Options.ServerHistory.Count - 1; i > -1; i--)
            {
                var param = Options.Options.ServerHistory[i].Split('¦');
                if (param.Length == 0) continue;
                var item = new CustomMenuItem();

                #region Event goods
                item.Name = param[0];
                item.Text = param[0];
                // The tooltip is field 2, plus " - " and field 7 when the entry has at least 8
                // fields. An entry of only 2 fields gets no tooltip.
                if (param.Length > 2)
                    item.ToolTipText = param[2];
                if (param.Length > 7)
                    item.ToolTipText += string.Format(" - {0}", param[7]);
                item.Click += (a, b) =>
                {
                    // Shift is read when the item is clicked, so holding Shift while clicking
                    // forces the confirmation dialog.
                    var shift = ModifierKeys == Keys.Shift;
                    // ConfirmConnect 0 always asks first, and 2 defaults to connecting in a new
                    // window without asking. Any other value connects without asking in the
                    // current server window when there is one. Cancelling the dialog aborts the
                    // connection; ticking its new-window option forces a new window.
                    var newWindow = ServerOptions.ConfirmConnect == 2;
                    if (ServerOptions.ConfirmConnect == 0 || shift)
                    {
                        using (var cc = new ConfirmConnect(MainForm.GetTopForm(Options.Options.MainForm)))
                        {
                            if (cc.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) == DialogResult.OK)
                            {
                                if (cc.NewWindow)
                                    newWindow = true;
                            }
                            else
                                return;
                        }
                    }
                    var serverName = string.Empty;
                    var formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                    // An empty server name tells ConnectWrap not to reuse a window. The selected
                    // window's server is reused only when one exists and no new window was
                    // requested.
                    if (formWindow != null && formWindow.Server != null && !newWindow)
                        serverName = formWindow.Server.Name;

                    // The history is searched again at click time instead of reusing the captured
                    // fields. The first entry with at least 9 fields whose host matches
                    // case-insensitively is used, and entries with fewer fields are never
                    // connected from this menu.
                    for (var k = 0; k < Options.Options.ServerHistory.Count; k++)
                    {
                        var param2 = Options.Options.ServerHistory[k].Split('¦');
                        if (param2.Length <= 8 || !param2[0].Equals(param[0], StringComparison.OrdinalIgnoreCase))
                            continue;
                        var serverPorts = param2[1];
                        var serverPasswords = new List<string>();
                        var serverJoins = new List<string>();
                        // Field 7 is a comma-separated channel list and field 8 a '|'-separated
                        // password list; both drop empty pieces. For example, "#one,,#two" and
                        // "pw1| pw2" give channels [#one, #two] and passwords [pw1, pw2], with
                        // passwords trimmed.
                        var joins = param2[7].Split(',');
                        for (var c = 0; c < joins.Length; c++)
                        {
                            if (!string.IsNullOrEmpty(joins[c]))
                                serverJoins.Add(joins[c]);
                        }
                        joins = param2[8].Split('|');
                        for (var c = 0; c < joins.Length; c++)
                        {
                            if (!string.IsNullOrEmpty(joins[c]))
                                serverPasswords.Add(joins[c].Trim());
                        }
                        // Field 9, if present, is a code page parsed with Num.ToInt, falling back
                        // to the default encoding's code page. Fields 10 and 11 turn on SSL and
                        // TLS only when they equal "true", ignoring case.
                        int serverEncoding = param2.Length > 9
                                                 ? Num.ToInt(param2[9], ServerOptions.DefaultEncoding.CodePage)
                                                 : ServerOptions.DefaultEncoding.CodePage;
                        var serverSsl = param2.Length > 10 &&
                                        param2[10].Equals("true", StringComparison.OrdinalIgnoreCase);
                        var serverTls = param2.Length > 11 &&
                                        param2[11].Equals("true", StringComparison.OrdinalIgnoreCase);
                        var networkServer = new Networks.NetworkServer();
                        // The host is lowercased and trimmed. An empty port field falls back to
                        // the default port.
                        networkServer.Hostname = param2[0].ToLower().Trim();
                        networkServer.Ports = string.IsNullOrEmpty(serverPorts) ? ServerOptions.DefaultPort : serverPorts;
                        networkServer.Ssl = serverSsl;
                        networkServer.Tls = serverTls;
                        var networkServers = new List<Networks.NetworkServer>();
                        networkServers.Add(networkServer);
                        // Fields 2 to 6 are passed through to ConnectWrap in order, with a
                        // one-server list, the parsed passwords, channels and encoding, and fixed
                        // values for the remaining arguments.
                        Options.Options.MainForm.ConnectWrap(serverName, param2[2], param2[3], param2[4], param2[5], param2[6],
                                                networkServers,
                                                serverPasswords, serverJoins, true, serverEncoding, string.Empty, true,
                                                false, string.Empty);
                        break;
                    }
                };
                #endregion
                items.Add(item);
            }
            return items.ToArray();
        }

        /// <summary>
        /// When AutoHide is set, leaving menu mode resets Visible to the configured setting for the
        /// current mode. For example, a menubar shown only while a menu was in use hides again. The
        /// flag is then cleared, so later deactivations leave visibility alone.
        /// </summary>
        protected override void OnMenuDeactivate(EventArgs e)
        {
            base.OnMenuDeactivate(e);
            if (!autoHide) return;
            Visible = MetaShowMenubar;
            autoHide = false;
        }

        /// <summary>
        /// MDI merging adds a system menu item and a control box item to the strip when a child is
        /// maximized. They are matched by type name and removed as soon as they arrive; the custom
        /// icon and caption items take their place.
        /// </summary>
        protected override void OnItemAdded(ToolStripItemEventArgs e)
        {
            base.OnItemAdded(e);
            if (e.Item.GetType().Name == "SystemMenuItem")
                Items.Remove(e.Item);
            if (e.Item.GetType().Name == "ControlBoxMenuItem")
                Items.Remove(e.Item);
        }

        /// <summary>
        /// Right-clicking empty strip space fills the strip's context menu with background,
        /// position, lock, font and hide options. The items are rebuilt on every right-click, so
        /// their checks reflect current state.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Right) return;
            ContextMenuStrip.Items.Clear();
            // The context menu is emptied first. A right-click on an actual menu item therefore
            // leaves it with no entries, and the background options appear only over empty space.
            if (GetItemAt(e.Location) != null) return;
            var items = new List<ToolStripItem>();
            #region Background
            var backgroundItem = new CustomMenuItem();
            backgroundItem.Text = Language.Background;
            var backChangeItem = new CustomMenuItem();
            backChangeItem.Text = Language.Select;
            // The chosen file is applied by running the background alias with -z, the current
            // layout's character and the quoted path, so the layout is kept when the picture
            // changes. A cancelled dialog or a missing file does nothing.
            backChangeItem.Click += (a, b) =>
            {
                var file = Choose.SelectFile(MainForm.GetTopForm(Options.Options.MainForm), Backgrounds.MenubarFile, "5");
                if (string.IsNullOrEmpty(file) || !File.Exists(file)) return;
                Scripting.ExecuteAlias("/background -z" + Backgrounds.GetLayoutChar(BackgroundImageLayout) + " " + Utils.Strings.Qt(file),
                                       WindowControl.SelectedWindow, null);
            };
            var backRemoveItem = new CustomMenuItem();
            backRemoveItem.Text = Language.None;
            backRemoveItem.Click += (a, b) => Scripting.ExecuteAlias("/background -zx", WindowControl.SelectedWindow, null);
            backgroundItem.DropDownItems.AddRange(new ToolStripItem[]
                {
                    backChangeItem,
                    backRemoveItem,
                    new ToolStripSeparator()
                });

            var backCenterItem = new CustomMenuItem();
            backCenterItem.Text = Language.Center;
            // Each layout entry is checked when it matches the strip's current
            // BackgroundImageLayout. Clicking one runs the background alias with that layout's
            // flag rather than setting the property directly.
            backCenterItem.Checked = BackgroundImageLayout == ImageLayout.Center;
            backCenterItem.Click += (a, b) => Scripting.ExecuteAlias("/background -zc", WindowControl.SelectedWindow, null);
            var backStrechItem = new CustomMenuItem();
            backStrechItem.Text = Language.Stretch;
            backStrechItem.Checked = BackgroundImageLayout == ImageLayout.Stretch;
            backStrechItem.Click += (a, b) => Scripting.ExecuteAlias("/background -zr", WindowControl.SelectedWindow, null);
            var backTileItem = new CustomMenuItem();
            backTileItem.Text = Language.Tile;
            backTileItem.Checked = BackgroundImageLayout == ImageLayout.Tile;
            backTileItem.Click += (a, b) => Scripting.ExecuteAlias("/background -zt", WindowControl.SelectedWindow, null);
            var backZoomItem = new CustomMenuItem();
            backZoomItem.Text = Language.Zoom;
            backZoomItem.Checked = BackgroundImageLayout == ImageLayout.Zoom;
            backZoomItem.Click += (a, b) => Scripting.ExecuteAlias("/background -zf", WindowControl.SelectedWindow, null);
            var backNoneItem = new CustomMenuItem();
            backNoneItem.Text = Language.None;
            backNoneItem.Checked = BackgroundImageLayout == ImageLayout.None;
            backNoneItem.Click += (a, b) => Scripting.ExecuteAlias("/background -zn", WindowControl.SelectedWindow, null);
            backgroundItem.DropDownItems.AddRange(new ToolStripItem[]
                {
                    backCenterItem,
                    backStrechItem,
                    backTileItem,
                    backZoomItem,
                    backNoneItem
                });

            items.Add(backgroundItem);
            #endregion
            #region Position
            backgroundItem = new CustomMenuItem();
            backgroundItem.Text = Language.Position;
            var topItem = new CustomMenuItem();
            topItem.Text = Language.Top;
            // Each position item is checked when it matches the dock side for the current mode.
            // Clicking the current side does nothing. Otherwise the new side is stored in the
            // fullscreen or normal setting, saved under the Misc section (key FullscreenMenubar or
            // DockMenu), and the strip is joined to that side's ToolStripPanel.
            topItem.Checked = MetaMenubarDockSide == DockStyle.Top;
            topItem.Click += (a, b) =>
            {
                if (MetaMenubarDockSide == DockStyle.Top) return;
                if (Options.Options.MainForm.FullScreen)
                {
                    FullscreenMenubarDockside = DockStyle.Top;
                    Utils.Files.SaveConfig("Misc", "FullscreenMenubar", FullscreenMenubarDockside.ToString());
                }
                else
                {
                    MenubarDockside = DockStyle.Top;
                    Utils.Files.SaveConfig("Misc", "DockMenu", MenubarDockside.ToString());
                }
                Options.Options.MainForm.ToolStripPanelTop.Join(this, 0, 0);
            };
            var leftItem = new CustomMenuItem();
            leftItem.Text = Language.Left;
            leftItem.Checked = MetaMenubarDockSide == DockStyle.Left;
            leftItem.Click += (a, b) =>
            {
                if (MetaMenubarDockSide == DockStyle.Left) return;
                if (Options.Options.MainForm.FullScreen)
                {
                    FullscreenMenubarDockside = DockStyle.Left;
                    Utils.Files.SaveConfig("Misc", "FullscreenMenubar", FullscreenMenubarDockside.ToString());
                }
                else
                {
                    MenubarDockside = DockStyle.Left;
                    Utils.Files.SaveConfig("Misc", "DockMenu", MenubarDockside.ToString());
                }
                Options.Options.MainForm.ToolStripPanelLeft.Join(this, 0, 0);
            };
            var bottomItem = new CustomMenuItem();
            bottomItem.Text = Language.Bottom;
            bottomItem.Checked = MetaMenubarDockSide == DockStyle.Bottom;
            bottomItem.Click += (a, b) =>
            {
                if (MetaMenubarDockSide == DockStyle.Bottom) return;
                if (Options.Options.MainForm.FullScreen)
                {
                    FullscreenMenubarDockside = DockStyle.Bottom;
                    Utils.Files.SaveConfig("Misc", "FullscreenMenubar", FullscreenMenubarDockside.ToString());
                }
                else
                {
                    MenubarDockside = DockStyle.Bottom;
                    Utils.Files.SaveConfig("Misc", "DockMenu", MenubarDockside.ToString());
                }
                // Joining the bottom panel at a y equal to its height places the strip after any
                // rows already there.
                Options.Options.MainForm.ToolStripPanelBottom.Join(this, 0, Options.Options.MainForm.ToolStripPanelBottom.Height);
            };
            var rightItem = new CustomMenuItem();
            rightItem.Text = Language.Right;
            rightItem.Checked = MetaMenubarDockSide == DockStyle.Right;
            rightItem.Click += (a, b) =>
            {
                if (MetaMenubarDockSide == DockStyle.Right) return;
                if (Options.Options.MainForm.FullScreen)
                {
                    FullscreenMenubarDockside = DockStyle.Right;
                    Utils.Files.SaveConfig("Misc", "FullscreenMenubar", FullscreenMenubarDockside.ToString());
                }
                else
                {
                    MenubarDockside = DockStyle.Right;
                    Utils.Files.SaveConfig("Misc", "DockMenu", MenubarDockside.ToString());
                }
                // The right panel is joined at an x taken from the bottom panel's width.
                Options.Options.MainForm.ToolStripPanelRight.Join(this, Options.Options.MainForm.ToolStripPanelBottom.Width, 0);
            };
            backgroundItem.DropDownItems.AddRange(new ToolStripItem[]
                {
                    topItem,
                    leftItem,
                    bottomItem,
                    rightItem
                });
            items.Add(backgroundItem);

            #endregion
            items.Add(new ToolStripSeparator());
            backgroundItem = new CustomMenuItem();
            backgroundItem.Text = Language.LockBars;
            // Lock Bars shares the main form's toggle and shows the current General.LockToolbars
            // state.
            backgroundItem.Click += MainForm.ToggleBars;
            backgroundItem.Checked = General.LockToolbars;
            items.Add(backgroundItem);
            items.Add(new ToolStripSeparator());

            backgroundItem = new CustomMenuItem();
            backgroundItem.Text = Language.ChangeFont;
            backgroundItem.Click += ChangeFont;
            items.Add(backgroundItem);
            items.Add(new ToolStripSeparator());

            backgroundItem = new CustomMenuItem();
            backgroundItem.Text = Language.HideMenubar;
            // Uses the same toggle handler as the View menu's Menubar item.
            backgroundItem.Click += Options.Options.MainForm.ToggleMenubar;
            items.Add(backgroundItem);

            // Adds the rebuilt items in one call after the whole list is assembled.
            ContextMenuStrip.Items.AddRange(items.ToArray());
        }

        protected override void WndProc(ref Message m)
        {
            // Hack to change focus when the menu is clicked when the main form doesnt have focus (if another button has focus.)
            if (m.Msg == WindowsMessages.WM_MOUSEACTIVATE && CanFocus && !Focused)
                Focus();
            // Exceptions raised while erasing the background, for example from drawing a
            // background image, are swallowed and the message is treated as handled, so a failed
            // erase does not crash the window.
            if (m.Msg == WindowsMessages.WM_ERASEBKGND)
            {
                try
                {
                    base.WndProc(ref m);
                }
                catch (Exception) { }
                return;
            }
            base.WndProc(ref m);
        }
        #endregion

        /// <summary>
        /// Keyboard focus is passed straight to the editbox, and then base runs and raises
        /// GotFocus. The GotFocus handler therefore still raises the menu-focus flag.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            WindowControl.FocusEditbox();
            base.OnGotFocus(e);
        }

        /// <summary>
        /// The border is drawn after the base painting so it sits on top, with its shape depending
        /// on the current dock side.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            General.DrawToolstripBorder(this, MetaMenubarDockSide, e.Graphics);
        }
        #region Event Handlers
        /// <summary>
        /// Draws a flat system caption button at a fixed 16×16 size. The rectangle outlines the
        /// edge in the control color, and MakeTransparent then clears every pixel of that color,
        /// removing both the background and that outline. The result is scaled through
        /// Icons.ScaleIcon to match the main form.
        /// </summary>
        private static Image GetNativeMenuItemImage(CaptionButton button, int size)
        {
            var bmp = new Bitmap(16, 16);
            using (var graph = Graphics.FromImage(bmp))
            {
                ControlPaint.DrawCaptionButton(graph, new Rectangle(Point.Empty, bmp.Size), button, ButtonState.Flat);
                graph.DrawRectangle(SystemPens.Control, 0, 0, bmp.Width - 1, bmp.Height - 1);
            }
            bmp.MakeTransparent(SystemColors.Control);
            return Icons.ScaleIcon(Options.Options.MainForm, bmp);
        }

        /// <summary>
        /// Resizes every saved and open window to the same default. For example, an MDI area of
        /// 1000×800 gives (int)(1000×0.75) by (int)(800×0.85), which is 750×680, at the top-left
        /// corner and in normal state.
        /// </summary>
        private static void ResetWindowsOnClick(object sender, EventArgs e)
        {
            var mdiSize = Options.Options.MainForm.MdiClient.DisplayRectangle;
            var wSize = new Size((int)(mdiSize.Width * 0.75), (int)(mdiSize.Height * 0.85));
            List<string> removeWindows = new CsList();
            foreach (var winData in WindowOptions.SavedWindows.Keys)
            {
                // Saved entries whose key starts with the U+0003 character are removed instead of
                // resized. Their keys are collected first and removed after the loop, because
                // removing from the dictionary while enumerating it would throw.
                if (winData.StartsWith('\u0003'.ToString(), StringComparison.Ordinal))
                {
                    removeWindows.Add(winData);
                    continue;
                }
                var windowSettings = WindowOptions.SavedWindows[winData];
                windowSettings.Size = wSize;
                windowSettings.Location = Point.Empty;
                windowSettings.FormWindowState = FormWindowState.Normal;
            }
            for (var i = 0; i < removeWindows.Count; i++)
                WindowOptions.SavedWindows.Remove(removeWindows[i]);

            // Open channel, server, tool, private and chat windows are resized, moved to the
            // origin and set to normal state. Any of them that are detached from the MDI parent
            // are put back into it. Other window types are left as they are.
            foreach (var formWindow in WindowControl.Windows)
            {
                switch (formWindow.WindowType)
                {
                    case WindowType.Channel:
                        formWindow.Size = wSize;
                        formWindow.Location = Point.Empty;
                        formWindow.WindowState = FormWindowState.Normal;
                        if (formWindow.MdiParent == null)
                            WindowControl.SetMdiParent(formWindow);
                        break;
                    case WindowType.Server:
                    case WindowType.Tool:
                        formWindow.Size = wSize;
                        formWindow.WindowState = FormWindowState.Normal;
                        formWindow.Location = Point.Empty;
                        if (formWindow.MdiParent == null)
                            WindowControl.SetMdiParent(formWindow);
                        break;
                    case WindowType.Private:
                    case WindowType.Chat:
                        formWindow.Size = wSize;
                        formWindow.WindowState = FormWindowState.Normal;
                        formWindow.Location = Point.Empty;
                        if (formWindow.MdiParent == null)
                            WindowControl.SetMdiParent(formWindow);
                        break;
                }

            }
        }

        private static void SaveserverOnClick(object sender, EventArgs e)
        {
            // Saves the selected window's server as a quick server entry, updating all of its
            // stored details.
            Servers.SaveQuickServer(WindowControl.SelectedWindow, false, false, UpdateServerItem.All);
        }

        private static void AboutOnClick(object sender, EventArgs e)
        {
            // Shows the About dialog modally without an explicit owner.
            new About().ShowDialog();
        }

        private static void CloseOnClick(object sender, EventArgs e)
        {
            var formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (formWindow != null)
                formWindow.Close();
        }

        /// <summary>
        /// Hides the MDI children instead of minimizing them, so they leave the MDI area until
        /// something shows them again.
        /// </summary>
        private static void HideallOnClick(object sender, EventArgs e)
        {
            for (var i = 0; i < Options.Options.MainForm.MdiChildren.Length; i++)
                Options.Options.MainForm.MdiChildren[i].Hide();
        }

        private static void CascadeOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.LayoutMdi(MdiLayout.Cascade);
        }

        private static void TilehorizontalOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.LayoutMdi(MdiLayout.TileHorizontal);
        }

        private static void TileverticalOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.LayoutMdi(MdiLayout.TileVertical);
        }

        /// <summary>
        /// Each panel toggle asks the dock manager to show or hide that one panel. The View menu
        /// reads back the result from the panel's parent visibility.
        /// </summary>
        private static void ViewTreebarMonitorOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.TreebarMonitor);
        }

        /// <summary>
        /// Media transport commands are run as script aliases against the selected window, so
        /// scripts can change their behavior.
        /// </summary>
        private static void WinampNextOnClick(object sender, EventArgs e)
        {
            Scripting.ExecuteAlias("/wnext", WindowControl.SelectedWindow, null);
        }

        private static void WinampPreviousOnClick(object sender, EventArgs e)
        {
            Scripting.ExecuteAlias("/wprev", WindowControl.SelectedWindow, null);
        }

        private static void WinampPauseOnClick(object sender, EventArgs e)
        {
            Scripting.ExecuteAlias("/wpause", WindowControl.SelectedWindow, null);
        }

        private static void WinampStopOnClick(object sender, EventArgs e)
        {
            Scripting.ExecuteAlias("/wstop", WindowControl.SelectedWindow, null);
        }

        private static void WinampPlayOnClick(object sender, EventArgs e)
        {
            Scripting.ExecuteAlias("/wplay", WindowControl.SelectedWindow, null);
        }

        /// <summary>
        /// Starts the media player executable whose path comes from NowPlaying, but only if that
        /// file exists. Otherwise the click does nothing.
        /// </summary>
        private static void WinampOpenOnClick(object sender, EventArgs e)
        {
            if (File.Exists(NowPlaying.GetWinampFile()))
                Process.Start(NowPlaying.GetWinampFile());
        }

        /// <summary>
        /// Toggles all monitor panels together. The View menu check mirrors DockManager.IsVisible.
        /// </summary>
        private static void ViewMonitorOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.ToggleAllDocks();
        }

        /// <summary>
        /// The toolbar, statusbar and nicklist button toggles pass the inverse of the current
        /// setting for the current mode, so each click flips that setting.
        /// </summary>
        private static void ViewToolbarOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.Toolbar.ToggleToolbar(!Toolbar.MetaShowToolbar);
        }

        private static void ViewStatusbarOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.Statusbar.ToggleStatusbar(!Statusbar.MetaShowStatusbar);
        }

        private static void ViewNotifyMonitorOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.NotifyMonitor);
        }

        private static void ViewUrlCatcherMonitorOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.UrlMonitor);
        }

        private static void ViewNoticeMonitorOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.NoticeMonitor);
        }

        private static void ViewPrivMonitorOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.PrivateMonitor);
        }

        private static void ViewChannelMonitorOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.ChannelMonitor);
        }

        private static void ViewServerMonitorOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.ServerMonitor);
        }

        private static void ViewHighlightMonitorOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.HighlightMonitor);
        }

        private static void ViewDccMonitorOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.TransferMonitor);
        }

        private static void ViewNicklistMonitorOnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.NicklistMonitor);
        }

        /// <summary>
        /// Opens the folder for received transfers only if it exists. ToolsOnDropDownOpening also
        /// disables this item when it does not.
        /// </summary>
        private static void ReceivedFilesOnClick(object sender, EventArgs e)
        {
            if (Directory.Exists(Dcc.DccPath))
                Utils.Files.OpenLink(Dcc.DccPath);
        }

        /// <summary>
        /// Handler for the local help, HTML and text file entries. The item's Tag holds the full
        /// file path, and the file opens through Help.ShowHelp with a new Form as owner if it still
        /// exists when clicked.
        /// </summary>
        private static void CustomMenuItemOnClick(object sender, EventArgs e)
        {
            var menuItem = sender as CustomMenuItem;
            if (menuItem == null || menuItem.Tag == null) return;
            var file = menuItem.Tag.ToString();
            if (File.Exists(file))
                Help.ShowHelp(new Form(), file);
        }

        private static void GettingInvolvedOnClick(object sender, EventArgs e)
        {
            Utils.Files.OpenLink("https://dev.chatclient.example/projects/chatclient/wiki/Getting_Involved");
        }

        private static void ReportBugOnClick(object sender, EventArgs e)
        {
            Utils.Files.OpenLink("https://chatclient.example/bugs.php");
        }

        private static void FaqOnClick(object sender, EventArgs e)
        {
            Utils.Files.OpenLink("https://dev.chatclient.example/projects/chatclient/wiki/FAQ");
        }

        /// <summary>
        /// This Help item opens a web page through Files.OpenLink, not a local help file. Local
        /// files appear under the help file submenus instead.
        /// </summary>
        private static void HelpOnClick(object sender, EventArgs e)
        {
            Utils.Files.OpenLink("https://chatclient.example/support.php");
        }

        private static void OrgFavoritesOnClick(object sender, EventArgs e)
        {
            // Opens the favorites organizer with no item preselected.
            Options.Options.MainForm.OpenFavorites(null);
        }

        private static void ViewNicklistButtonsOnClick(object sender, EventArgs e)
        {
            NicklistBox.ToggleButtons(!NicklistBox.NicklistShowButtons);
        }

        private static void ChangeFont(object sender, EventArgs e)
        {
            // Opens the font dialog modeless, passing the default Segoe UI 9 regular font followed
            // by the current menubar font so the dialog can offer both.
            new CustomFontDialog(MainForm.GetTopForm(Options.Options.MainForm), null, CustomFontDialog.FontDialogType.Menubar, true, false,
                "Segoe UI", 9, FontStyle.Regular, MenubarFont, MenubarFontSize, MenubarFontStyle)
                .Show(MainForm.GetTopForm(Options.Options.MainForm));
        }

        /// <summary>
        /// The dialog edits a cloned list, so cancelling, or closing without a favorite item,
        /// leaves the global favorites untouched. Only when OK returns a favorite is the edited
        /// clone saved.
        /// </summary>
        private static void FavoritesOnClick(object o, EventArgs e)
        {
            var favoriteList = FavoriteList.CloneList(FavoriteList.GlobalFavoriteList);
            using (var addEditFavorite = new AddEditFavorite(Options.Options.MainForm, null, favoriteList, string.Empty, string.Empty))
            {
                if (addEditFavorite.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) != DialogResult.OK ||
                    addEditFavorite.FavoriteItem == null)
                    return;
                FavoriteList.SaveFavorites(favoriteList);
            }
        }


        /// <summary>
        /// Empties the history in memory, saves the now-empty history, clears the submenu and
        /// disables it. ServerDropDownOpening re-enables it only once the history has entries
        /// again.
        /// </summary>
        private void ClearServerHistory(object sender, EventArgs e)
        {
            Options.Options.ServerHistory.Clear();
            Servers.SaveServerHistory();
            serverHistory.DropDownItems.Clear();
            serverHistory.Enabled = false;
        }

        /// <summary>
        /// Refreshed each time the Tools menu opens: one plugin-script entry per plugin engine,
        /// each opening that engine's editor. The submenu is visible only if engines exist.
        /// </summary>
        private void ToolsOnDropDownOpening(object sender, EventArgs e)
        {
            editPlugins.DropDownItems.Clear();
            for (var i = 0; i < PluginControl.PluginHostv2.Engines.Count; i++)
            {
                var engine = PluginControl.PluginHostv2.Engines[i];
                var item = new CustomMenuItem();
                item.Text = engine.Name;
                item.Click += (a, b) => Options.Options.MainForm.OpenEditPlugins(engine);
                editPlugins.DropDownItems.Add(item);
            }
            editPlugins.Visible = editPlugins.DropDownItems.Count > 0;
            var formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            // The channel list needs a live connection. It is enabled only when the selected
            // window resolves to a FormWindow whose server is connected.
            channelList.Enabled = formWindow != null && formWindow.Server != null && formWindow.Server.IsConnected;
            receivedFiles.Enabled = Directory.Exists(Dcc.DccPath);

            // The media submenu visibility is rechecked here as well as in SetState, so a player
            // change shows up the next time the menu opens.
            winampMenuSeperator.Visible = NowPlaying.MyMediaPlayer == (int)NowPlaying.MediaPlayerType.Winamp;
            winampMenu.Visible = NowPlaying.MyMediaPlayer == (int)NowPlaying.MediaPlayerType.Winamp;
        }

        /// <summary>
        /// Clears the menu, placeholder included, and regenerates it for the currently selected
        /// window through Menus.GenerateMenu.
        /// </summary>
        private void MdiIconItemOnDropDownOpening(object sender, EventArgs e)
        {
            mdiIconItem.DropDownItems.Clear();
            Menus.GenerateMenu(WindowControl.SelectedWindow, false, string.Empty, mdiIconItem.DropDownItems);
        }

        /// <summary>
        /// Refreshed each time Help opens. The search item appears when the compiled help file
        /// exists in either location, and the configuration directory is scanned for help, HTML and
        /// text files. Each found file becomes an item whose Tag is its full path.
        /// </summary>
        private void ToolHelpOnDropDownOpening(object sender, EventArgs e)
        {
            helpSearch.Visible =
                File.Exists(Utils.Files.Combine(Program.ConfDir, "ZensaLix.chm")) ||
                File.Exists(Utils.Files.Combine(Program.ConfDir, "Help", "ZensaLix.chm"));
            helpFiles.DropDownItems.Clear();
            htmlFiles.DropDownItems.Clear();
            textFiles.DropDownItems.Clear();
            var path = Program.ConfDir;
            var chmFiles = new List<ToolStripItem>();
            var htmlItems = new List<ToolStripItem>();
            var textItems = new List<ToolStripItem>();
            try
            {
                if (Directory.Exists(path))
                {
                    var fileArray = Directory.GetFiles(path, "*.chm");
                    for (var i = 0; i < fileArray.Length; i++)
                    {
                        var item = new CustomMenuItem();
                        item.Text = Path.GetFileName(fileArray[i]);
                        item.Click += CustomMenuItemOnClick;
                        item.Tag = fileArray[i];
                        chmFiles.Add(item);
                    }

                    // A three-letter extension pattern in Directory.GetFiles also matches longer
                    // extensions that begin with it, so "*.htm" also lists .html files.
                    fileArray = Directory.GetFiles(path, "*.htm");
                    for (var i = 0; i < fileArray.Length; i++)
                    {
                        var item = new CustomMenuItem();
                        item.Text = Path.GetFileName(fileArray[i]);
                        item.Click += CustomMenuItemOnClick;
                        item.Tag = fileArray[i];
                        htmlItems.Add(item);
                    }

                    // .mht entries are added to the HTML submenu at once, while .htm entries are
                    // held in a list and appended after the try block. So .mht files are listed
                    // before .htm files.
                    fileArray = Directory.GetFiles(path, "*.mht");
                    for (var i = 0; i < fileArray.Length; i++)
                    {
                        var item = new CustomMenuItem();
                        item.Text = Path.GetFileName(fileArray[i]);
                        item.Click += CustomMenuItemOnClick;
                        item.Tag = fileArray[i];
                        htmlFiles.DropDownItems.Add(item);
                    }

                    fileArray = Directory.GetFiles(path, "*.txt");
                    for (var i = 0; i < fileArray.Length; i++)
                    {
                        var item = new CustomMenuItem();
                        item.Text = Path.GetFileName(fileArray[i]);
                        item.Click += CustomMenuItemOnClick;
                        item.Tag = fileArray[i];
                        textItems.Add(item);
                    }
                }

                // Compiled help files in the Help subfolder are appended after those in the
                // configuration directory itself.
                path = Utils.Files.Combine(Program.ConfDir, "Help");
                if (Directory.Exists(path))
                {
                    var fileArray = Directory.GetFiles(path, "*.chm");
                    for (var i = 0; i < fileArray.Length; i++)
                    {
                        var item = new CustomMenuItem();
                        item.Text = Path.GetFileName(fileArray[i]);
                        item.Click += CustomMenuItemOnClick;
                        item.Tag = fileArray[i];
                        chmFiles.Add(item);
                    }
                }
            }
            catch (Exception) { }

            helpFiles.DropDownItems.AddRange(chmFiles.ToArray());
            htmlFiles.DropDownItems.AddRange(htmlItems.ToArray());
            textFiles.DropDownItems.AddRange(textItems.ToArray());
            // Each file submenu is shown only when it received at least one entry.
            helpFiles.Visible = helpFiles.DropDownItems.Count > 0;
            htmlFiles.Visible = htmlFiles.DropDownItems.Count > 0;
            textFiles.Visible = textFiles.DropDownItems.Count > 0;
        }

        /// <summary>
        /// Rebuilds the Window menu on every opening. Clearing and re-adding the fixed items
        /// removes the previous window entries. The layout commands and close are disabled when
        /// there are no MDI children.
        /// </summary>
        private void WindowsOnDropDownOpening(object sender, EventArgs e)
        {
            windows.DropDownItems.Clear();
            tilevertical.Enabled = Options.Options.MainForm.MdiChildren.Length != 0;
            tilehorizontal.Enabled = Options.Options.MainForm.MdiChildren.Length != 0;
            cascade.Enabled = Options.Options.MainForm.MdiChildren.Length != 0;
            hideall.Enabled = Options.Options.MainForm.MdiChildren.Length != 0;
            close.Enabled = Options.Options.MainForm.MdiChildren.Length != 0;
            windows.DropDownItems.AddRange(new ToolStripItem[] {tilevertical, tilehorizontal, cascade, hideall,
                        resetWindows, new ToolStripSeparator(), close, new ToolStripSeparator()});

            var winitems = new List<ToolStripItem>();
            var count = 0;
            // Window entries follow the switchbar's order. Switchbar items that no longer resolve
            // to a FormWindow are skipped and do not use up a number.
            for (var i = 0; i < Options.Options.MainForm.Switchbar.Items.Count; i++)
            {
                var formWindow = WindowControl.GetFormWindow(Options.Options.MainForm.Switchbar.Items[i].Name);
                if (formWindow == null) continue;
                count++;

                var menuItem = new CustomMenuItem();
                menuItem.Name = formWindow.Name;
                menuItem.Click += Options.Options.MainForm.ChangeMdi;
                // Entries are numbered from 1. When HidePrefix is set, the first character of the
                // window name is dropped. The entry for the selected window is checked, and
                // clicking one switches to it through ChangeMdi.
                menuItem.Text = string.Format("{0} {1}", count, formWindow.HidePrefix ? formWindow.WindowName.Substring(1) : formWindow.WindowName);
                menuItem.Checked = Utils.Strings.Compare(formWindow.Name, WindowControl.SelectedWindow, true);
                // Extra detail depends on the window type. Server windows show the nick and any
                // user modes, for example "1 Net [nick] [+iw]". Channel windows add the network,
                // nick, user count and modes, for example "2 #chan (Net, nick) [15] [+nt]". A
                // channel that is not connected or not found shows " [0]". Private windows add
                // ident@host when the user is known.
                switch (formWindow.WindowType)
                {
                    case WindowType.Server:
                        if (formWindow.Server != null)
                        {
                            menuItem.Text += string.Format(" [{0}]", formWindow.Server.Nick);
                            var userModes = formWindow.Server.SortedUserModes;
                            if (!string.IsNullOrEmpty(userModes))
                                menuItem.Text += string.Format(" [+{0}]", userModes);
                        }
                        break;
                    case WindowType.Channel:
                        if (formWindow.Server != null)
                        {
                            menuItem.Text += string.Format(" ({0}, {1})", formWindow.Server.Network, formWindow.Server.Nick);
                        }
                        if (formWindow.Server != null && formWindow.Server.IsConnected &&
                            formWindow.Server.Channels.ContainsKey(formWindow.WindowName))
                        {
                            menuItem.Text += string.Format(" [{0}] [{1}]", formWindow.Server.Channels[formWindow.WindowName].Users.Count, formWindow.Server.Channels[formWindow.WindowName].GetModes(General.HideChannelKey));
                        }
                        else
                            menuItem.Text += " [0]";
                        break;
                    case WindowType.Private:
                        if (formWindow.Server != null)
                        {
                            menuItem.Text += string.Format(" ({0}, {1})", formWindow.Server.Network, formWindow.Server.Nick);
                        }
                        if (formWindow.Server != null && formWindow.Server.IsConnected &&
                            formWindow.Server.Users.ContainsKey(formWindow.WindowName))
                        {
                            menuItem.Text += string.Format(" ({0}@{1})", formWindow.Server.Users[formWindow.WindowName].Ident, formWindow.Server.Users[formWindow.WindowName].Host);
                        }
                        break;
                }
                winitems.Add(menuItem);
            }
            windows.DropDownItems.AddRange(winitems.ToArray());
        }


        /// <summary>
        /// Refreshed each time the Server menu opens. It fills the history submenu from
        /// BuildServerHistory, the all-servers submenu with every saved network, and the favourites
        /// submenu with networks marked favourite, each click connecting to that network.
        /// </summary>
        private void ServerDropDownOpening(object sender, EventArgs e)
        {
            serverHistory.Enabled = Options.Options.ServerHistory.Count > 0;
            serverHistory.DropDownItems.Clear();
            favoritesHistory.DropDownItems.Clear();
            allservers.DropDownItems.Clear();
            var items = new List<ToolStripItem>();
            var favItems = new List<ToolStripItem>();
            // Shift is read once, when the menu opens, and captured by every network item built
            // here. Pressing Shift only at click time does not force the confirmation dialog,
            // unlike the history items.
            var shift = ModifierKeys == Keys.Shift;
            CustomMenuItem menuItem;
            foreach (var network in Networks.SavedNetworks)
            {
                // Copied into a local so each click handler captures its own network.
                var network2 = network;
                menuItem = new CustomMenuItem();
                menuItem.Name = network.Name;
                menuItem.Text = network.Name;
                menuItem.Click += (a, b) =>
                {
                    // Same confirmation rules as the history items: 0 always asks, 2 defaults to a
                    // new window, and cancelling aborts. The network then connects, reusing the
                    // selected server window unless a new window was requested.
                    var newWindow = ServerOptions.ConfirmConnect == 2;
                    if (ServerOptions.ConfirmConnect == 0 || shift)
                    {
                        using (var cc = new ConfirmConnect(MainForm.GetTopForm(Options.Options.MainForm)))
                        {
                            if (cc.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) == DialogResult.OK)
                            {
                                if (cc.NewWindow)
                                    newWindow = true;
                            }
                            else
                                return;
                        }
                    }
                    var serverName = string.Empty;
                    var formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                    if (formWindow != null && formWindow.Server != null && !newWindow)
                        serverName = formWindow.Server.Name;

                    Networks.Connect(network2, serverName, true);
                };
                items.Add(menuItem);
                // Favourite networks get a second, identical item in the favourites submenu.
                // Non-favourites stop here.
                if (!network.Favourite) continue;
                menuItem = new CustomMenuItem();
                menuItem.Name = network.Name;
                menuItem.Text = network.Name;
                menuItem.Click += (a, b) =>
                {
                    var newWindow = ServerOptions.ConfirmConnect == 2;
                    if (ServerOptions.ConfirmConnect == 0 || shift)
                    {
                        using (var cc = new ConfirmConnect(MainForm.GetTopForm(Options.Options.MainForm)))
                        {
                            if (cc.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) == DialogResult.OK)
                            {
                                if (cc.NewWindow)
                                    newWindow = true;
                            }
                            else
                                return;
                        }
                    }
                    var serverName = string.Empty;
                    var formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                    if (formWindow != null && formWindow.Server != null && !newWindow)
                        serverName = formWindow.Server.Name;

                    Networks.Connect(network2, serverName, true);
                };
                favItems.Add(menuItem);
            }
            serverHistory.DropDownItems.AddRange(BuildServerHistory());
            favoritesHistory.DropDownItems.AddRange(favItems.ToArray());
            // The favourites and all-servers submenus are disabled when empty, so they cannot open
            // with nothing in them.
            favoritesHistory.Enabled = favoritesHistory.DropDownItems.Count > 0;
            allservers.DropDownItems.AddRange(items.ToArray());
            allservers.Enabled = allservers.DropDownItems.Count > 0;
            // The separator and Clear entry are added only when the history produced items.
            if (serverHistory.DropDownItems.Count <= 0) return;

            serverHistory.DropDownItems.Add(new ToolStripSeparator());
            menuItem = new CustomMenuItem();
            menuItem.Text = Language.Clear;
            menuItem.Click += ClearServerHistory;
            serverHistory.DropDownItems.Add(menuItem);
        }

        /// <summary>
        /// Syncs every View check with live state before the menu shows: fullscreen, top-most, the
        /// bars for the current mode, nicklist buttons, and the dock manager's overall visibility.
        /// </summary>
        private void ViewMenuOnDropDownOpening(object sender, EventArgs e)
        {
            viewFullscreen.Checked = Options.Options.MainForm.FullScreen;
            viewTopMost.Checked = Utils.Strings.CheckTopMost(Options.Options.MainForm);
            viewMenubar.Checked = MetaShowMenubar;
            viewSwitchbar.Checked = Switchbar.MetaShowSwitchbar;
            viewToolbar.Checked = Toolbar.MetaShowToolbar;
            viewStatusbar.Checked = Statusbar.MetaShowStatusbar;
            viewNicklistButtons.Checked = NicklistBox.NicklistShowButtons;
            viewMonitor.Checked = Options.Options.MainForm.DockManager.IsVisible;
            // A monitor panel counts as shown only when it has a parent container and that
            // container is visible. A panel that was never docked is unchecked.
            viewServerMonitor.Checked = Options.Options.MainForm.DockManager.ServerMonitor.Parent != null &&
                                            Options.Options.MainForm.DockManager.ServerMonitor.Parent.Visible;
            viewChannelMonitor.Checked = Options.Options.MainForm.DockManager.ChannelMonitor.Parent != null &&
                                         Options.Options.MainForm.DockManager.ChannelMonitor.Parent.Visible;
            viewPrivMonitor.Checked = Options.Options.MainForm.DockManager.PrivateMonitor.Parent != null &&
                                      Options.Options.MainForm.DockManager.PrivateMonitor.Parent.Visible;
            viewNoticeMonitor.Checked = Options.Options.MainForm.DockManager.NoticeMonitor.Parent != null &&
                                        Options.Options.MainForm.DockManager.NoticeMonitor.Parent.Visible;
            viewUrlCatcherMonitor.Checked = Options.Options.MainForm.DockManager.UrlMonitor.Parent != null &&
                                            Options.Options.MainForm.DockManager.UrlMonitor.Parent.Visible;
            viewNotifyMonitor.Checked = Options.Options.MainForm.DockManager.NotifyMonitor.Parent != null &&
                                        Options.Options.MainForm.DockManager.NotifyMonitor.Parent.Visible;
            viewDccMonitor.Checked = Options.Options.MainForm.DockManager.TransferMonitor.Parent != null &&
                                      Options.Options.MainForm.DockManager.TransferMonitor.Parent.Visible;
            viewHighlightMonitor.Checked = Options.Options.MainForm.DockManager.HighlightMonitor.Parent != null &&
                                           Options.Options.MainForm.DockManager.HighlightMonitor.Parent.Visible;
            viewTreebarMonitor.Checked = Options.Options.MainForm.DockManager.TreebarMonitor.Parent != null &&
                                         Options.Options.MainForm.DockManager.TreebarMonitor.Parent.Visible;
            viewNicklistMonitor.Checked = Options.Options.MainForm.DockManager.NicklistMonitor.Parent != null &&
                                          Options.Options.MainForm.DockManager.NicklistMonitor.Parent.Visible;
        }

        /// <summary>
        /// Rebuilds the connection submenu from fresh items on each opening of the Server menu,
        /// then invalidates the item so it repaints.
        /// </summary>
        private void ServerOnDropDownOpening(object sender, EventArgs e)
        {
            server.DropDownItems.Clear();
            var anyServerIcons = false;
            var anyServerConnections = false;
            // One pass over the open windows sets two flags: anyServerIcons if any server window
            // exists, and anyServerConnections if any of them has a server that is connected or
            // reconnecting.
            foreach (var win in WindowControl.Windows)
            {
                if (win.WindowType != WindowType.Server) continue;
                anyServerIcons = true;
                if (win.Server == null) continue;
                if (!win.Server.IsConnected && !win.Server.IsConnected && !win.Server.IsReconnecting) continue;
                anyServerConnections = true;
            }
            saveserver.Enabled = anyServerIcons;


            var selectedWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            var item = new CustomMenuItem();
            item.Text = Language.ConnectOrReconnect;
            item.Click += Options.Options.MainForm.Connect;
            // Connect is enabled when the selected window has a server. Reconnect all needs any
            // server window. Disconnect needs the selected window's server to be connected or
            // reconnecting. Disconnect all needs at least one such connection anywhere.
            item.Enabled = anyServerIcons && selectedWindow != null && selectedWindow.Server != null;
            server.DropDownItems.Add(item);
            item = new CustomMenuItem();
            item.Text = Language.ReConnectAll;
            item.Click += Options.Options.MainForm.ConnectAll;
            item.Enabled = anyServerIcons;
            server.DropDownItems.Add(item);
            item = new CustomMenuItem();
            item.Text = Language.Disconnect;
            item.Click += Options.Options.MainForm.Disconnect;
            item.Enabled = (anyServerIcons && selectedWindow != null && selectedWindow.Server != null) &&
                           (selectedWindow.Server.IsConnected || selectedWindow.Server.IsConnected ||
                            selectedWindow.Server.IsReconnecting);
            server.DropDownItems.Add(item);
            item = new CustomMenuItem();
            item.Text = Language.DisconnectAll;
            item.Click += Options.Options.MainForm.DisconnectAll;
            item.Enabled = anyServerConnections;
            server.DropDownItems.Add(item);
            server.Invalidate();
        }
        #endregion


        /// <summary>
        /// Recolors a caption item's image from its previous color to the strip's ForeColor. Tag
        /// remembers the last color applied and starts as ControlText. For example, after a change
        /// to white, pixels matching ControlText become white and Tag becomes white, so the next
        /// change starts from white.
        /// </summary>
        private void SetIconColor(ToolStripItem item)
        {
            if (item == null) return;
            // When Tag holds no Color, ControlText is assumed, which matches the colors of the
            // system caption buttons drawn by GetNativeMenuItemImage.
            var origColor = item.Tag as Color? ?? SystemColors.ControlText;
            if (origColor != ForeColor)
                item.Image = ((Bitmap)item.Image).ReplaceColor(Color.FromArgb(origColor.R, origColor.G, origColor.B), ForeColor);
            item.Tag = ForeColor;
        }

        /// <summary>
        /// After a drag ends, the padding of the menubar, toolbar and switchbar is recomputed, each
        /// for its own current dock side.
        /// </summary>
        private void OnEndDrag(object sender, EventArgs eventArgs)
        {
            General.UpdatePadding(this, MetaMenubarDockSide);
            General.UpdatePadding(Options.Options.MainForm.Toolbar, Toolbar.MetaToolbarDockStyle);
            General.UpdatePadding(Options.Options.MainForm.Switchbar, Switchbar.MetaSwitchbarDockSide);
        }
    }
}
