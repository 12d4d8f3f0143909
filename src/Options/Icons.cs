/*
 * Holds the application's current window, bar and toolbar images as static state and applies
 * changes to the main form, its toolbar, switchbar and treebar. Each Set...Icon method resolves a
 * file path, returns early when the path matches the one last stored (unless forced), loads the
 * file with a built-in resource as fallback where one is given, stores both path and image, then
 * refreshes the affected control. Per-window icons come from GetIcon, which prefers a window's
 * entry in CustomIconList, then FavIconList, then a default chosen by window type; SetIcon pushes
 * that choice onto the window and the bars. Favicons load on a background thread and hand their
 * result back to the UI thread through MainForm.Invoke. ScaleIcon and ScaleIconSize size bar
 * images from the form's vertical DPI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.Properties;
using ZensaLix.Utils;

namespace ZensaLix.Options
{
    /// <summary>
    /// All state is static and unsynchronised; the only code that runs off the UI thread is
    /// GetFavIcon's worker, and it touches FavIconList and form controls only inside the
    /// MainForm.Invoke callback.
    /// </summary>
    internal static class Icons
    {
        #region Variables

        //used to prevent settings from reloading the same icon file
        internal static string MainIconFile = string.Empty;
        /// <summary>
        /// Each setter stores its path here before it tries to load the file, so a path that fails
        /// to load is still remembered, and a later call with the same path returns early unless
        /// force is true.
        /// </summary>
        internal static string ServerConnectingFile = string.Empty;
        internal static string ServerConnectedFile = string.Empty;
        internal static string ServerConnectedSslFile = string.Empty;
        internal static string ServerDisconnectedFile = string.Empty;
        internal static string ChannelIconFile = string.Empty;
        internal static string PrivIconFile = string.Empty;
        internal static string ToolIconFile = string.Empty;
        internal static string NotifyIconFile = string.Empty;
        internal static string CustomIconFile = string.Empty;
        internal static string MonitorIconFile = string.Empty;
        internal static string FolderIconFile = string.Empty;
        internal static string HighlightIconFile = string.Empty;
        internal static string TreebarArrowDownFile = string.Empty;
        internal static string TreebarArrowRightFile = string.Empty;
        internal static string ScrollToBottomFile = string.Empty;
        internal static string LineMarkerIconFile = string.Empty;
        internal static string TreebarCloseIconFile = string.Empty;

        /// <summary>
        /// Paths for the toolbar button images; the SetToolbar... methods use them for the same
        /// unchanged-path check as the window icon paths above.
        /// </summary>
        internal static string ConnectedFile = string.Empty;
        internal static string ConnectingFile = string.Empty;
        internal static string DisconnectedFile = string.Empty;
        internal static string ServerListFile = string.Empty;
        internal static string OptionsFile = string.Empty;
        internal static string DccFile = string.Empty;
        internal static string CascadeFile = string.Empty;
        internal static string TileHorizFile = string.Empty;
        internal static string TileVertFile = string.Empty;
        internal static string WinampFile = string.Empty;
        internal static string PreviousFile = string.Empty;
        internal static string PlayFile = string.Empty;
        internal static string PauseFile = string.Empty;
        internal static string StopFile = string.Empty;
        internal static string NextFile = string.Empty;
        internal static string NowPlayingFile = string.Empty;
        internal static string ChannelListFile = string.Empty;
        internal static string ScriptsEditorFile = string.Empty;

        /// <summary>
        /// Starts null and stays null whenever SetHighlightIcon cannot load its file, as do the two
        /// treebar arrows below, because their setters have no resource fallback; anything reading
        /// them must allow for null.
        /// </summary>
        internal static Icon HighlightIcon;

        internal static Icon TreebarArrowDown;
        internal static Icon TreebarArrowRight;

        /// <summary>
        /// The line marker and scroll button images are 32 by 32 bitmaps or null; the toolbar
        /// images are 16 by 16 bitmaps with a resource fallback, which ScaleIcon resizes again
        /// before they reach the toolbar buttons.
        /// </summary>
        internal static Bitmap ScrollToBottom;
        internal static Bitmap LineMarker;
        internal static Bitmap ToolbarDisconnected;
        internal static Bitmap ToolbarConnecting;
        internal static Bitmap ToolbarConnected;

        internal static Bitmap ToolbarServerList;
        internal static Bitmap ToolbarOptions;
        internal static Bitmap ToolbarDcc;
        internal static Bitmap ToolbarCascade;
        internal static Bitmap ToolbarTileHoriz;
        internal static Bitmap ToolbarTileVert;
        internal static Bitmap ToolbarWinamp;
        internal static Bitmap ToolbarPrevious;
        internal static Bitmap ToolbarPlay;
        internal static Bitmap ToolbarPause;
        internal static Bitmap ToolbarStop;
        internal static Bitmap ToolbarNext;
        internal static Bitmap ToolbarNowPlaying;
        internal static Bitmap ToolbarChannelList;
        internal static Bitmap ToolbarScriptsEditor;

        /// <summary>
        /// Starts on a resource and is reset to the same resource when a load fails, so it is never
        /// left null by the code here.
        /// </summary>
        internal static Bitmap TreebarCloseIcon = Resources.Stop;

        /// <summary>
        /// Per-window custom icons keyed by FormWindow.Name with case-insensitive keys, so names
        /// that differ only in case share one entry; GetIcon checks this list before FavIconList.
        /// </summary>
        internal static readonly Dictionary<string, Icon> CustomIconList = new Dictionary<string, Icon>(
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Favicons for server windows, keyed by window name; entries are added and removed by
        /// GetFavIcon's UI-thread callback and removed by the UseFavIcon setter.
        /// </summary>
        internal static readonly Dictionary<string, Icon> FavIconList = new Dictionary<string, Icon>(
            StringComparer.OrdinalIgnoreCase);

        #region Icons

        /// <summary>
        /// The icon within the Treebar for Status,DCC,Options windows
        /// </summary>
        internal static Icon MainIcon = Resources.ZensaLix4;

        /// <summary>
        /// All four server states start on the same resource; of them only ServerConnected has a
        /// setter in this class and only ServerConnected is read by GetIcon.
        /// </summary>
        internal static Icon ServerConnecting = Resources.server;

        /// <summary>
        /// The icon within the Treebar for Server windows
        /// </summary>
        internal static Icon ServerConnected = Resources.server;

        internal static Icon ServerConnectedSsl = Resources.server;

        internal static Icon ServerDisconnected = Resources.server;

        /// <summary>
        /// The icon within the Treebar for Channel windows
        /// </summary>
        internal static Icon ChannelIcon = Resources.chan;

        /// <summary>
        /// The icon within the Treebar for Private windows
        /// </summary>
        internal static Icon PrivIcon = Resources.query;

        /// <summary>
        /// The icon within the Treebar for Tool windows
        /// </summary>
        internal static Icon ToolIcon = Resources.ZensaLix4;

        internal static Icon NotifyIcon = Resources.query;

        internal static Icon MonitorIcon = Resources.ZensaLix4;

        internal static Icon CustomIcon = Resources.ZensaLix4;

        internal static Icon FolderIcon = Resources.folder;

        #endregion

        /// <summary>
        /// Backing field for UseFavIcon, written only after the setter has walked every window.
        /// </summary>
        private static bool useFavIcon;

        #endregion

        /// <summary>
        /// Toggle using FavIcons
        /// </summary>
        internal static bool UseFavIcon
        {
            get
            {
                return useFavIcon;
            }
            set
            {
                // Acts only on a real change, so assigning the current value again neither starts
                // duplicate favicon downloads nor clears existing ones.
                if (value != useFavIcon)
                {
                    foreach (FormWindow window in WindowControl.Windows)
                    {
                        // Only server windows with an attached Server take part; every other
                        // window type keeps its icon.
                        if (window.WindowType == Enums.WindowType.Server && window.Server != null)
                        {
                            if (value)
                            {
                                var host = window.Server.Host;
                                // When the host has more than one dot it is cut to its last two
                                // labels. Example: "irc.eu.somenet.org" has its last dot at index
                                // 14, the dot before that at index 6, and Substring(7) yields
                                // "somenet.org". A host such as "somenet.org", with one dot, is
                                // used whole.
                                if (Strings.Count(window.Server.Host, '.') > 1)
                                {
                                    host = host.Substring(host.LastIndexOf('.',
                                        host.LastIndexOf('.') - 1) + 1);
                                }

                                // Returns at once; the favicon appears later, when the worker
                                // thread's Invoke callback stores it and calls SetIcon.
                                GetFavIcon(window.Name, host);
                            }
                            else
                            {
                                // Turning favicons off drops the window's entry and calls SetIcon,
                                // so GetIcon falls back to the custom icon or the window-type
                                // default; windows with no entry are not touched.
                                if (FavIconList.ContainsKey(window.Name))
                                {
                                    FavIconList.Remove(window.Name);
                                    SetIcon(window);
                                }
                            }
                        }
                    }
                }

                // Assigned after the loop, so while the loop runs the getter still reports the
                // previous value.
                useFavIcon = value;
            }
        }

        /// <summary>
        /// Load FavIcon for host, processed in a background thread
        /// </summary>
        /// <param name="name">window name</param>
        /// <param name="host">window host</param>
        internal static void GetFavIcon(string name, string host)
        {
            // Each call starts its own background thread, which does not keep the process alive on
            // exit. Two calls for the same window can overlap; whichever callback runs last wins,
            // because the callback replaces any existing entry.
            new Thread(() =>
            {
                // Any exception in the thread, such as a host string Uri cannot parse or a failure
                // inside Invoke, is caught and discarded, ending the thread and leaving the
                // window's icon as it was.
                try
                {
                    if (!host.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        host = "http://" + host;
                    }

                    host = new Uri(host).Host;

                    // A non-empty result is the path of an .ico file already in the config cache
                    // folder and is loaded from disk; an empty result sends the request to
                    // Web.Favicon at the host over http.
                    var cached = Cached(host);

                    Icon icon = !string.IsNullOrEmpty(cached)
                        ? Files.ToIcon(cached)
                        : Web.Favicon("http://" + host);

                    // The UI thread reads and edits the list, and SetIcon touches form controls,
                    // so both are marshalled to the UI thread instead of running on this worker
                    // thread.
                    Options.MainForm.Invoke(new MethodInvoker(() =>
                    {
                        // Removing first keeps Add below from throwing on a duplicate key when an
                        // earlier load already stored an icon for this window.
                        if (FavIconList.ContainsKey(name))
                        {
                            FavIconList.Remove(name);
                        }

                        // A null result leaves the window without a favicon entry, so the SetIcon
                        // call below shows its custom icon or type default.
                        if (icon != null)
                        {
                            FavIconList.Add(name, icon);
                        }

                        // If the window has closed meanwhile and GetFormWindow finds nothing,
                        // GetIcon returns null for it and SetIcon returns without doing anything.
                        SetIcon(WindowControl.GetFormWindow(name));
                    }));
                }
                catch (Exception)
                {
                }
            })
            {IsBackground = true, Name="FavIcon"}.Start();
        }

        /// <summary>
        /// Get Icon for window (Window, Channel, Private, etc.)
        /// </summary>
        /// <param name="formWindow">Form Window</param>
        internal static Icon GetIcon(FormWindow formWindow)
        {
            // Equivalent to passing false, so custom and favicon entries are honoured.
            return GetIcon(formWindow, false);
        }

        /// <summary>
        /// With getFefaultIcon true both lists are skipped and only the window-type default is
        /// returned; SetIcon uses this as its fallback when assigning the preferred icon throws.
        /// </summary>
        internal static Icon GetIcon(FormWindow formWindow, bool getFefaultIcon)
        {
            if (formWindow == null)
            {
                return null;
            }

            // Starts from the window's current icon, which is what comes back for any window type
            // the switch below does not list.
            var icon = formWindow.Icon;

            // Custom icons take precedence: a window with both a custom icon and a favicon shows
            // the custom one.
            if (!getFefaultIcon && CustomIconList.ContainsKey(formWindow.Name))
            {
                icon = CustomIconList[formWindow.Name];
            }
            else if (!getFefaultIcon && FavIconList.ContainsKey(formWindow.Name))
            {
                icon = FavIconList[formWindow.Name];
            }
            else
            {
                switch (formWindow.WindowType)
                {
                    // Every server window gets ServerConnected here whatever its connection state;
                    // the connecting, SSL and disconnected fields are not read by this method.
                    case Enums.WindowType.Server:
                        icon = ServerConnected;
                        break;

                    case Enums.WindowType.Channel:
                        icon = ChannelIcon;
                        break;

                    // Private and chat windows share one icon.
                    case Enums.WindowType.Private:
                    case Enums.WindowType.Chat:
                        icon = PrivIcon;
                        break;

                    case Enums.WindowType.Tool:
                        icon = ToolIcon;
                        break;

                    case Enums.WindowType.Custom:
                        icon = CustomIcon;
                        break;

                    case Enums.WindowType.Notify:
                        icon = NotifyIcon;
                        break;

                    case Enums.WindowType.Panel:
                        icon = MonitorIcon;
                        break;
                }
            }

            return icon;
        }

        /// <summary>
        /// Applies GetIcon's choice to a window, then refreshes the menubar when the window is the
        /// active MDI child, updates its switchbar button and refreshes the treebar.
        /// </summary>
        internal static void SetIcon(FormWindow formWindow)
        {
            var newIcon = GetIcon(formWindow);

            // Comparing native handles skips reassigning an icon the window already shows. A null
            // choice, which is what a null window produces, returns before formWindow.Icon is
            // read.
            if (newIcon == null || newIcon.Handle == formWindow.Icon.Handle)
            {
                return;
            }

            // If assigning the icon throws, the type default is computed; the method returns when
            // that default is null or is already the window's icon, and otherwise carries on to
            // the bar refreshes.
            try
            {
                formWindow.Icon = newIcon;
            }
            catch
            {
                newIcon = GetIcon(formWindow, true);

                if (newIcon == null || newIcon.Handle == formWindow.Icon.Handle) return;
            }

            // The menubar shows the active MDI child's icon, so it needs refreshing only when this
            // window is that child.
            if (formWindow.IsMdiChild && formWindow == Options.MainForm.ActiveMdiChild)
            {
                Options.MainForm.Menubar.SetIcon();
            }

            // Switchbar items are keyed by window Name; the button gets the window's icon as a
            // bitmap scaled for the main form's DPI, and any failure here is swallowed so the
            // treebar refresh still runs.
            if (Options.MainForm.Switchbar.Items.ContainsKey(formWindow.Name))
            {
                try
                {
                    Options.MainForm.Switchbar.Items[formWindow.Name].Image = ScaleIcon(Options.MainForm,
                            formWindow.Icon.ToBitmap());
                }
                catch
                { }
            }

            // Reached by every call that did not return early, including ones whose icon
            // assignment threw.
            Options.MainForm.DockManager.Treebar.ToggleImages();
        }

        /// <summary>
        /// Set MainForm icon
        /// </summary>
        internal static void SetMainIcon(string file, bool force)
        {
            // Unlike the other setters, FindPath runs even when the path is empty.
            file = Files.FindPath(file);

            // same file as existing, don't reload it
            if (!force && Strings.Compare(MainIconFile, file, false))
            {
                return;
            }

            // Stored before loading, so a file that cannot be loaded is remembered and not retried
            // unless force is true.
            MainIconFile = file;

            // if not found, load the default
            var icon = Files.ToIcon(MainIconFile) ?? Resources.ZensaLix4;

            // Handle comparison stops here when the result is already the main icon, so the main
            // form and its secondary forms are not reassigned needlessly.
            if (icon.Handle == MainIcon.Handle)
            {
                return;
            }

            MainIcon = icon;
            Options.MainForm.DockManager.Treebar.ToggleImages();
            Options.MainForm.Icon = icon;
            // The tray icon gets a new Icon sized to the system small icon size instead of the
            // full main icon.
            Options.MainForm.NotifyIcon.Icon = new Icon(icon, SystemInformation.SmallIconSize.Width,
                SystemInformation.SmallIconSize.Height);

            // Each secondary form is updated only when its reference is non-null; the theme
            // manager, server list and options forms also show the icon as an image in their
            // picture boxes.
            if (Options.MainForm.EditQuits != null)
            {
                Options.MainForm.EditQuits.Icon = icon;
            }
            if (Options.MainForm.EditNp != null)
            {
                Options.MainForm.EditNp.Icon = icon;
            }
            if (Options.MainForm.EditSlaps != null)
            {
                Options.MainForm.EditSlaps.Icon = icon;
            }
            if (Options.MainForm.EditAliases != null)
            {
                Options.MainForm.EditAliases.Icon = icon;
            }
            if (Options.MainForm.EditScripts != null)
            {
                Options.MainForm.EditScripts.Icon = icon;
            }
            if (Options.MainForm.EditMenus != null)
            {
                Options.MainForm.EditMenus.Icon = icon;
            }
            if (Options.MainForm.EditVars != null)
            {
                Options.MainForm.EditVars.Icon = icon;
            }
            if (Options.MainForm.ThemeManager != null)
            {
                Options.MainForm.ThemeManager.Icon = icon;
                Options.MainForm.ThemeManager.PictureBox.Image = Files.IconToImage(icon);
            }
            if (Options.MainForm.LogForm != null)
            {
                Options.MainForm.LogForm.Icon = icon;
                if (Options.MainForm.LogForm.ViewLogForm != null)
                {
                    Options.MainForm.LogForm.ViewLogForm.Icon = icon;
                }
            }
            if (Options.MainForm.ServerList != null)
            {
                Options.MainForm.ServerList.Icon = icon;
                Options.MainForm.ServerList.PictureBox.Image = Files.IconToImage(icon);
            }
            if (Options.MainForm.WinampSearch != null)
            {
                Options.MainForm.WinampSearch.Icon = icon;
            }
            if (Options.MainForm.UpdateForm != null)
            {
                Options.MainForm.UpdateForm.Icon = icon;
            }
            if (Options.MainForm.PluginManager != null)
            {
                Options.MainForm.PluginManager.Icon = icon;
            }
            if (Options.MainForm.OptionsForm != null)
            {
                Options.MainForm.OptionsForm.Icon = icon;
                Options.MainForm.OptionsForm.PictureBox.Image = Files.IconToImage(icon);
            }
            if (Options.MainForm.FavoriteList != null)
            {
                Options.MainForm.FavoriteList.Icon = icon;
            }

            // Every form in ChannelList takes the new icon as well.
            foreach (var name in Options.MainForm.ChannelList.Keys)
            {
                Options.MainForm.ChannelList[name].Icon = icon;
            }
        }

        /// <summary>
        /// Set Server connected icon
        /// </summary>
        internal static void SetServerConnectedIcon(string file, bool force)
        {
            // Empty paths skip FindPath and are stored as they are, so a later call with an empty
            // path matches the stored one and returns early unless forced.
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            // same file as existing, don't reload it
            if (!force && Strings.Compare(ServerConnectedFile, file, false))
            {
                return;
            }

            ServerConnectedFile = file;
            // Falls back to the built-in server resource when ToIcon returns null; the handle
            // check below then avoids a treebar refresh when nothing changed.
            var icon = Files.ToIcon(ServerConnectedFile) ?? Resources.server;

            if (icon.Handle == ServerConnected.Handle)
            {
                return;
            }

            // Existing server windows are not reassigned here; only the treebar is refreshed, and
            // GetIcon returns the new value from now on.
            ServerConnected = icon;
            Options.MainForm.DockManager.Treebar.ToggleImages();
        }

        /// <summary>
        /// Set Channel window icon
        /// </summary>
        internal static void SetChannelIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            // same file as existing, don't reload it
            if (!force && Strings.Compare(ChannelIconFile, file, false))
            {
                return;
            }

            ChannelIconFile = file;
            var icon = Files.ToIcon(ChannelIconFile);

            // Reference comparison made before the null fallback; a failed load yields null,
            // passes this check and is replaced with the channel resource below.
            if (icon == ChannelIcon)
            {
                return;
            }

            // if not found, load the default
            if (icon == null)
            {
                icon = Resources.chan;
            }

            ChannelIcon = icon;
            Options.MainForm.DockManager.Treebar.ToggleImages();
        }

        /// <summary>
        /// Set Private window icon
        /// </summary>
        internal static void SetPrivIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            // same file as existing, don't reload it
            if (!force && Strings.Compare(PrivIconFile, file, false))
            {
                return;
            }

            PrivIconFile = file;
            var icon = Files.ToIcon(PrivIconFile);

            // Same reference check as the channel setter; a failed load falls through to the query
            // resource.
            if (icon == PrivIcon)
            {
                return;
            }

            // if not found, load the default
            if (icon == null)
            {
                icon = Resources.query;
            }

            PrivIcon = icon;
            Options.MainForm.DockManager.Treebar.ToggleImages();
        }

        /// <summary>
        /// Set Tool window icon
        /// </summary>
        internal static void SetToolIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            // same file as existing, don't reload it
            if (!force && Strings.Compare(ToolIconFile, file, false))
            {
                return;
            }

            ToolIconFile = file;
            var icon = Files.ToIcon(ToolIconFile);

            if (icon == ToolIcon)
            {
                return;
            }

            // if not found, load the default
            if (icon == null)
            {
                icon = Resources.ZensaLix4;
            }

            // The raw log form, when it exists, is given the icon directly; it is the only form
            // this method assigns.
            if (Options.MainForm.RawLog != null)
            {
                Options.MainForm.RawLog.Icon = icon;
            }

            ToolIcon = icon;
            Options.MainForm.DockManager.Treebar.ToggleImages();
        }

        /// <summary>
        /// Set Notify window icon
        /// </summary>
        internal static void SetNotifyIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            // same file as existing, don't reload it
            if (!force && Strings.Compare(NotifyIconFile, file, false))
            {
                return;
            }

            NotifyIconFile = file;
            var icon = Files.ToIcon(NotifyIconFile);

            if (icon == NotifyIcon)
            {
                return;
            }

            // if not found, load the default
            if (icon == null)
            {
                // Notify windows fall back to the same resource as private windows.
                icon = Resources.query;
            }

            NotifyIcon = icon;
            Options.MainForm.DockManager.Treebar.ToggleImages();
        }

        /// <summary>
        /// Set Monitor window icon
        /// </summary>
        internal static void SetMonitorIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            // same file as existing, don't reload it
            if (!force && Strings.Compare(MonitorIconFile, file, false))
            {
                return;
            }

            MonitorIconFile = file;
            var icon = Files.ToIcon(MonitorIconFile);

            // Panel windows read MonitorIcon through GetIcon's switch, so this is how a change
            // here reaches them.
            if (icon == MonitorIcon)
            {
                return;
            }

            // if not found, load the default
            if (icon == null)
            {
                icon = Resources.query;
            }

            MonitorIcon = icon;
            Options.MainForm.DockManager.Treebar.ToggleImages();
        }

        /// <summary>
        /// Set highlight icon
        /// </summary>
        internal static void SetHighlightIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            // same file as existing, don't reload it
            if (!force && Strings.Compare(HighlightIconFile, file, false))
            {
                return;
            }

            HighlightIconFile = file;
            var icon = Files.ToIcon(HighlightIconFile);

            // A null load compares equal to a null HighlightIcon, so a repeated failure returns
            // without a treebar refresh; with no fallback, HighlightIcon becomes null after a
            // failed load.
            if (icon == HighlightIcon)
            {
                return;
            }

            HighlightIcon = icon;
            Options.MainForm.DockManager.Treebar.ToggleImages();
        }

        /// <summary>
        /// Set treebar down arrow Icon
        /// </summary>
        internal static void SetTreebarArrowDownIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            // same file as existing, don't reload it
            if (!force && Strings.Compare(TreebarArrowDownFile, file, false))
            {
                return;
            }

            TreebarArrowDownFile = file;
            var icon = Files.ToIcon(TreebarArrowDownFile);

            // No resource default here: a missing or unloadable file leaves the down arrow null.
            if (icon == TreebarArrowDown)
            {
                return;
            }

            TreebarArrowDown = icon;
            Options.MainForm.DockManager.Treebar.ToggleImages();
        }

        /// <summary>
        /// Set treebar arrow right Icon
        /// </summary>
        internal static void SetTreebarArrowRightIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            // same file as existing, don't reload it
            if (!force && Strings.Compare(TreebarArrowRightFile, file, false))
            {
                return;
            }

            TreebarArrowRightFile = file;
            var icon = Files.ToIcon(TreebarArrowRightFile);

            // Same as the down arrow: null on failure, with the treebar refreshed whenever the
            // reference changes.
            if (icon == TreebarArrowRight)
            {
                return;
            }

            TreebarArrowRight = icon;
            Options.MainForm.DockManager.Treebar.ToggleImages();
        }

        /// <summary>
        /// Set Linemarker icon
        /// </summary>
        internal static void SetLineMarkerIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(LineMarkerIconFile, file, false))
            {
                return;
            }

            LineMarkerIconFile = file;
            var icon = Files.ToIcon(LineMarkerIconFile);
            // The icon is redrawn at 32 by 32 before conversion, so a 48 pixel source becomes a 32
            // pixel bitmap; on failure the marker becomes null, and nothing is refreshed by this
            // method.
            LineMarker = icon != null
                ? Files.IconToImage(new Icon(icon, 32, 32))
                : null;
        }

        /// <summary>
        /// Set ScrollToBottom icon
        /// </summary>
        internal static void SetScrollToBottomIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(ScrollToBottomFile, file, false))
            {
                return;
            }

            ScrollToBottomFile = file;
            var icon = Files.ToIcon(ScrollToBottomFile);
            // Same 32 by 32 conversion and null-on-failure rule as the line marker, again with no
            // control refreshed here.
            ScrollToBottom = icon != null
                ? Files.IconToImage(new Icon(icon, 32, 32))
                : null;
        }

        /// <summary>
        /// Set Toolbar Disconnected icon
        /// </summary>
        internal static void SetToolbarDisconnectedIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(DisconnectedFile, file, false))
            {
                return;
            }

            DisconnectedFile = file;
            var icon = Files.ToIcon(DisconnectedFile);
            // Toolbar images are taken at 16 by 16 and then passed through ScaleIcon, so at 144
            // DPI the button receives a 22 pixel image (15 times 1.5 is 22.5, truncated).
            ToolbarDisconnected = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.connect;

            Options.MainForm.Toolbar.Tsb1.Image = ScaleIcon(Options.MainForm, ToolbarDisconnected);
        }

        /// <summary>
        /// Set Toolbar Connected icon
        /// </summary>
        internal static void SetToolbarConnectedIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(ConnectedFile, file, false))
            {
                return;
            }

            // Stored before loading, as in every setter, so a bad path is not retried unless force
            // is true.
            ConnectedFile = file;
            var icon = Files.ToIcon(ConnectedFile);
            ToolbarConnected = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.disconnect;

            Options.MainForm.Toolbar.Tsb27.Image = ScaleIcon(Options.MainForm, ToolbarConnected);
        }

        /// <summary>
        /// Set Toolbar Connecting icon
        /// </summary>
        internal static void SetToolbarConnectingIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(ConnectingFile, file, false))
            {
                return;
            }

            ConnectingFile = file;
            var icon = Files.ToIcon(ConnectingFile);
            // Goes to a different button, Tsb26, than the connected image, which goes to Tsb27.
            ToolbarConnecting = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.disconnect;

            Options.MainForm.Toolbar.Tsb26.Image = ScaleIcon(Options.MainForm, ToolbarConnecting);
        }

        /// <summary>
        /// Set Toolbar ServerList icon
        /// </summary>
        internal static void SetToolbarServerListIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(ServerListFile, file, false))
            {
                return;
            }

            ServerListFile = file;
            var icon = Files.ToIcon(ServerListFile);
            // Unlike the window icon setters there is no unchanged-image check: once the path
            // differs or force is set, the button image is always rebuilt.
            ToolbarServerList = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.serverlist;

            Options.MainForm.Toolbar.Tsb2.Image = ScaleIcon(Options.MainForm, ToolbarServerList);
        }

        /// <summary>
        /// Set Toolbar Options icon
        /// </summary>
        internal static void SetToolbarOptionsIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(OptionsFile, file, false))
            {
                return;
            }

            OptionsFile = file;
            var icon = Files.ToIcon(OptionsFile);
            ToolbarOptions = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.options;

            Options.MainForm.Toolbar.Tsb3.Image = ScaleIcon(Options.MainForm, ToolbarOptions);
        }

        /// <summary>
        /// Set Toolbar Dcc icon
        /// </summary>
        internal static void SetToolbarDccIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(DccFile, file, false))
            {
                return;
            }

            DccFile = file;
            var icon = Files.ToIcon(DccFile);
            // A fresh 16 by 16 Icon and bitmap are created on each call that gets past the path
            // check.
            ToolbarDcc = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.dcc;

            Options.MainForm.Toolbar.Tsb4.Image = ScaleIcon(Options.MainForm, ToolbarDcc);
        }

        /// <summary>
        /// Set Toolbar Cascade icon
        /// </summary>
        internal static void SetToolbarCascadeIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(CascadeFile, file, false))
            {
                return;
            }

            CascadeFile = file;
            var icon = Files.ToIcon(CascadeFile);
            // The cascade and two tile images follow the same load, fallback and scale steps, each
            // on its own button.
            ToolbarCascade = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.windows_cascade;

            Options.MainForm.Toolbar.Tsb6.Image = ScaleIcon(Options.MainForm, ToolbarCascade);
        }

        /// <summary>
        /// Set Toolbar Tile Horiz icon
        /// </summary>
        internal static void SetToolbarTileHorizIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(TileHorizFile, file, false))
            {
                return;
            }

            TileHorizFile = file;
            var icon = Files.ToIcon(TileHorizFile);
            ToolbarTileHoriz = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.windows_tile_hori;

            Options.MainForm.Toolbar.Tsb7.Image = ScaleIcon(Options.MainForm, ToolbarTileHoriz);
        }

        /// <summary>
        /// Set Toolbar Tile Vert icon
        /// </summary>
        internal static void SetToolbarTileVertIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(TileVertFile, file, false))
            {
                return;
            }

            TileVertFile = file;
            var icon = Files.ToIcon(TileVertFile);
            ToolbarTileVert = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.windows_tile_vert;

            Options.MainForm.Toolbar.Tsb8.Image = ScaleIcon(Options.MainForm, ToolbarTileVert);
        }

        /// <summary>
        /// Set Toolbar Winamp icon
        /// </summary>
        internal static void SetToolbarWinampIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(WinampFile, file, false))
            {
                return;
            }

            WinampFile = file;
            var icon = Files.ToIcon(WinampFile);
            // The media player images from here down to now playing each map to their own button,
            // Tsb10 through Tsb16.
            ToolbarWinamp = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.winamp_icon;

            Options.MainForm.Toolbar.Tsb10.Image = ScaleIcon(Options.MainForm, ToolbarWinamp);
        }

        /// <summary>
        /// Set Toolbar Previous icon
        /// </summary>
        internal static void SetToolbarPrevIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(PreviousFile, file, false))
            {
                return;
            }

            PreviousFile = file;
            var icon = Files.ToIcon(PreviousFile);
            ToolbarPrevious = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.winamp_prev;

            Options.MainForm.Toolbar.Tsb11.Image = ScaleIcon(Options.MainForm, ToolbarPrevious);
        }

        /// <summary>
        /// Set Toolbar Play icon
        /// </summary>
        internal static void SetToolbarPlayIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(PlayFile, file, false))
            {
                return;
            }

            PlayFile = file;
            var icon = Files.ToIcon(PlayFile);
            // The fallback resource is returned as it is, without the 16 by 16 redraw, and
            // ScaleIcon resizes it only when it is not already 16 by 16 at 96 DPI.
            ToolbarPlay = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.winamp_play;

            Options.MainForm.Toolbar.Tsb12.Image = ScaleIcon(Options.MainForm, ToolbarPlay);
        }

        /// <summary>
        /// Set Toolbar Pause icon
        /// </summary>
        internal static void SetToolbarPauseIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(PauseFile, file, false))
            {
                return;
            }

            PauseFile = file;
            var icon = Files.ToIcon(PauseFile);
            ToolbarPause = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.winamp_pause;

            Options.MainForm.Toolbar.Tsb13.Image = ScaleIcon(Options.MainForm, ToolbarPause);
        }

        /// <summary>
        /// Set Toolbar Stop icon
        /// </summary>
        internal static void SetToolbarStopIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(StopFile, file, false))
            {
                return;
            }

            StopFile = file;
            var icon = Files.ToIcon(StopFile);
            ToolbarStop = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.winamp_stop;

            Options.MainForm.Toolbar.Tsb14.Image = ScaleIcon(Options.MainForm, ToolbarStop);
        }

        /// <summary>
        /// Set Toolbar Next icon
        /// </summary>
        internal static void SetToolbarNextIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(NextFile, file, false))
            {
                return;
            }

            NextFile = file;
            var icon = Files.ToIcon(NextFile);
            ToolbarNext = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.winamp_next;

            Options.MainForm.Toolbar.Tsb15.Image = ScaleIcon(Options.MainForm, ToolbarNext);
        }

        /// <summary>
        /// Set Toolbar Now playing icon
        /// </summary>
        internal static void SetToolbarNowPlayingIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(NowPlayingFile, file, false))
            {
                return;
            }

            NowPlayingFile = file;
            var icon = Files.ToIcon(NowPlayingFile);
            ToolbarNowPlaying = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.winamp_np;

            Options.MainForm.Toolbar.Tsb16.Image = ScaleIcon(Options.MainForm, ToolbarNowPlaying);
        }

        /// <summary>
        /// Set Toolbar ChannelList icon
        /// </summary>
        internal static void SetToolbarChannelListIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(ChannelListFile, file, false))
            {
                return;
            }

            ChannelListFile = file;
            var icon = Files.ToIcon(ChannelListFile);
            // The channel list image goes to Tsb23.
            ToolbarChannelList = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.channellist;

            Options.MainForm.Toolbar.Tsb23.Image = ScaleIcon(Options.MainForm, ToolbarChannelList);
        }

        /// <summary>
        /// Set Toolbar ScriptsEditor icon
        /// </summary>
        internal static void SetToolbarScriptEditorIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            if (!force && Strings.Compare(ScriptsEditorFile, file, false))
            {
                return;
            }

            ScriptsEditorFile = file;
            var icon = Files.ToIcon(ScriptsEditorFile);
            // The script editor image goes to Tsb28, the last toolbar button set in this class.
            ToolbarScriptsEditor = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.scripteditor;

            Options.MainForm.Toolbar.Tsb28.Image = ScaleIcon(Options.MainForm, ToolbarScriptsEditor);
        }

        /// <summary>
        /// Set unknown window icon
        /// </summary>
        internal static void SetCustomCustomIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            // same file as existing, don't reload it
            if (!force && Strings.Compare(CustomIconFile, file, false))
            {
                return;
            }

            CustomIconFile = file;
            var icon = Files.ToIcon(CustomIconFile);

            if (icon == ToolIcon)
            {
                return;
            }

            // if not found, load the default
            if (icon == null)
            {
                icon = Resources.ZensaLix4;
            }

            // Custom-type windows read CustomIcon through GetIcon, so the treebar refresh and
            // later SetIcon calls pick this up.
            CustomIcon = icon;
            Options.MainForm.DockManager.Treebar.ToggleImages();
        }

        /// <summary>
        /// Set folder icon
        /// </summary>
        internal static void SetFolderIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            // same file as existing, don't reload it
            if (!force && Strings.Compare(FolderIconFile, file, false))
            {
                return;
            }

            FolderIconFile = file;
            var icon = Files.ToIcon(FolderIconFile);

            if (icon == ToolIcon)
            {
                return;
            }

            // if not found, load the default
            if (icon == null)
            {
                icon = Resources.folder;
            }

            // FolderIcon is not read by GetIcon; the treebar refresh is the only update this
            // method makes.
            FolderIcon = icon;
            Options.MainForm.DockManager.Treebar.ToggleImages();
        }

        /// <summary>
        /// Set custom window icon
        /// </summary>
        /// <param name="formWindow">Window</param>
        /// <param name="file">Icon pat</param>
        internal static void SetCustomIcon(FormWindow formWindow, string file)
        {
            // A null window is ignored. The method updates the list, the window's flags and any
            // saved entry, but does not call SetIcon, so the displayed icon changes only when
            // something calls it.
            if (formWindow == null)
            {
                return;
            }

            // remove any current custom icon
            if (CustomIconList.ContainsKey(formWindow.Name))
            {
                // The old entry goes first so Add below cannot hit a duplicate key, and so a
                // failed load leaves no stale custom icon behind.
                CustomIconList.Remove(formWindow.Name);
            }

            // load the new custom icon
            var icon = Files.ToIcon(file);
            if (icon != null)
            {
                formWindow.CustomIcon = true;
                CustomIconList.Add(formWindow.Name, icon);
            }
            else
            {
                // On failure the window is marked as having no custom icon and the path is
                // cleared, so the saved entry below is emptied as well.
                formWindow.CustomIcon = false;
                file = string.Empty;
            }

            // The path is kept as given, without FindPath, unlike the global setters.
            formWindow.CustomIconFile = file;

            // The saved-window key is network, a bar, then window name, with an empty network for
            // serverless windows. Example: network "Net" and window "#help" give "Net|#help"; a
            // serverless window "Notes" gives "|Notes".
            var check = string.Format("{0}|{1}",
                formWindow.Server != null ? formWindow.Server.Network : string.Empty,
                formWindow.WindowName);

            // Only windows already in SavedWindows get the path persisted; for others it lives
            // only on the FormWindow.
            if (WindowOptions.SavedWindows.ContainsKey(check))
            {
                WindowOptions.SavedWindows[check].Icon = file;
            }
        }

        /// <summary>
        /// Remove window Icon
        /// </summary>
        /// <param name="formWindow">Window</param>
        internal static void SetDefault(FormWindow formWindow)
        {
            // Server, custom and tool windows use an empty second part, so a server window on
            // "Net" maps to "Net|"; other types use WindowName. formWindow is dereferenced here
            // with no null check, so callers must pass a window.
            var check = string.Format("{0}|{1}",
                formWindow.Server != null ? formWindow.Server.Network : string.Empty,
                formWindow.WindowType == Enums.WindowType.Server
                || formWindow.WindowType == Enums.WindowType.Custom
                || formWindow.WindowType == Enums.WindowType.Tool ? "" : formWindow.WindowName);

            if (WindowOptions.SavedWindows.ContainsKey(check))
            {
                WindowOptions.SavedWindows[check].Icon = string.Empty;
            }

            // Clears the flag, path and list entry but does not call SetIcon, so the displayed
            // icon stays until something else refreshes it.
            formWindow.CustomIcon = false;
            formWindow.CustomIconFile = string.Empty;

            // remove any custom icon
            if (CustomIconList.ContainsKey(formWindow.Name))
            {
                CustomIconList.Remove(formWindow.Name);
            }
        }

        /// <summary>
        /// Load window icon
        /// </summary>
        /// <param name="formWindow">Window</param>
        /// <param name="check">Find this window</param>
        internal static void LoadIcon(FormWindow formWindow, string check)
        {
            // The indexer throws KeyNotFoundException when check is absent, so callers must pass a
            // key that exists in SavedWindows.
            if (string.IsNullOrEmpty(WindowOptions.SavedWindows[check].Icon))
            {
                return;
            }

            // remove any current custom icon
            if (CustomIconList.ContainsKey(formWindow.Name))
            {
                // The existing custom entry is removed before the file checks, so a saved path
                // that no longer exists or fails to load leaves the window with no custom list
                // entry.
                CustomIconList.Remove(formWindow.Name);
            }

            if (!System.IO.File.Exists(WindowOptions.SavedWindows[check].Icon))
            {
                return;
            }

            // load the new custom icon
            var icon = Files.ToIcon(WindowOptions.SavedWindows[check].Icon);
            if (icon == null)
            {
                return;
            }

            // Flag and path are set only after a successful load, and SetIcon then shows the icon
            // at once, unlike SetCustomIcon.
            formWindow.CustomIconFile = WindowOptions.SavedWindows[check].Icon;
            formWindow.CustomIcon = true;

            CustomIconList.Add(formWindow.Name, icon);
            SetIcon(formWindow);
        }

        /// <summary>
        /// Set treebar close icon
        /// </summary>
        internal static void SetTreebarCloseIcon(string file, bool force)
        {
            if (!string.IsNullOrEmpty(file))
            {
                file = Files.FindPath(file);
            }

            // same file as existing, don't reload it
            if (!force && Strings.Compare(TreebarCloseIconFile, file, false))
            {
                return;
            }

            TreebarCloseIconFile = file;
            var icon = Files.ToIcon(TreebarCloseIconFile);
            // Ends non-null in every case thanks to the Stop resource; no control is refreshed by
            // this method.
            TreebarCloseIcon = icon != null
                ? Files.IconToImage(new Icon(icon, 16, 16))
                : Resources.Stop;
        }

        /// <summary>
        /// Resize an icon based on the form's DPI
        /// <para>Used to resize the Toolbar/Switchbar/Treebar icons</para>
        /// <para>16px at 96 DPI, 33px at 216 DPI</para>
        /// </summary>
        internal static Image ScaleIcon(Form form, Image icon)
        {
            // A null image passes straight through, so callers can hand over an unset toolbar
            // field.
            if (icon == null)
            {
                return null;
            }

            float dpiY;
            // DpiY comes from a Graphics created on the form and disposed immediately after the
            // read.
            using (var graphics = form.CreateGraphics())
            {
                dpiY = graphics.DpiY;
            }

            // 96 == 100%
            // 120 == 125%
            // 144 == 150%
            // 168 == 175%
            // 192 == 200%
            // 216 == 225%
            if (dpiY.Equals(96.0f))
            {
                // At exactly 96 DPI the target is 16, not the 15 the formula below would give. A
                // 16 by 16 image comes back as the same object; anything else, such as a 32 by 32
                // bitmap, is resized to 16.
                if (icon.Width != 16 || icon.Height != 16)
                {
                    return Drawing.ResizeIcon(icon, 16, 16, icon.Width, icon.Height);
                }

                return icon;
            }

            // 1.0 == 100% (15 * 1.0) == 15
            // 1.25 == 125% (15 * 1.25) == 18
            // 1.50 == 150% (15 * 1.50) == 22
            // 1.75 == 175% (15 * 1.75) == 26
            // 2.00 == 200% (15 * 2.00) == 30
            // 2.25 == 225% (15 * 2.25) == 33
            dpiY = dpiY/96.0f;
            // The cast truncates: 120 DPI gives 15 times 1.25 = 18.75, so 18; 216 DPI gives 33.75,
            // so 33. Any value other than exactly 96 uses this formula, including values below it,
            // e.g. 72 DPI gives 11.25, so 11.
            var size = (int) (15*dpiY);
            return Drawing.ResizeIcon(icon, size, size, icon.Width, icon.Height);
        }

        /// <summary>
        /// Return the resized Icon size
        /// </summary>
        internal static int ScaleIconSize(Form form)
        {
            // Follows the same size rule as ScaleIcon, so callers can size bars to match the
            // images: 16 at 96 DPI, otherwise 15 times DPI over 96, truncated.
            float dpiY;
            using (var graphics = form.CreateGraphics())
            {
                dpiY = graphics.DpiY;
            }

            if (dpiY.Equals(96.0f))
            {
                return 16;
            }

            dpiY = dpiY/96.0f;
            return (int) (15*dpiY);
        }

        /// <summary>
        /// Return cached favicon for host
        /// </summary>
        /// <param name="host">Host</param>
        /// <returns>Cached icon filename</returns>
        private static string Cached(string host)
        {
            // The cache file is named after the host with .ico appended, inside Cache/FavIcons
            // under the config directory; e.g. host "irc.somenet.org" maps to irc.somenet.org.ico
            // there.
            var fileName = Files.Combine(Files.Combine(Program.ConfDir, "Cache", "FavIcons"),
                host + ".ico");

            // An empty string, not null, signals a miss; GetFavIcon tests the result with
            // IsNullOrEmpty and then fetches the favicon from the web.
            if (!System.IO.File.Exists(fileName))
            {
                return string.Empty;
            }

            return fileName;
        }
    }
}
