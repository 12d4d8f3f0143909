/*
 * Holds the window-related settings as static state and applies each change to the live main form
 * and open chat windows as the property is set. Main-window geometry follows three steps.
 * LoadMainWindow seeds defaults and reads config.ini into Options.FirstRunOptions, SetMainWindow
 * applies the result, and SaveMainWindow writes it back. Per-window layout lives in SavedWindows.
 * LoadWindows fills it from positions.ini and from the [SavedWindows] lines cached in
 * FirstRunOptions, so it has to run after LoadMainWindow. DoSave captures one open window, and
 * SaveWindows snapshots every window and serializes the map as ¦-separated lines, while ShowEvent
 * and DoAutoArrange read this state at run time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using static ZensaLix.Utils.Strings;

namespace ZensaLix.Options
{
    internal static class WindowOptions
    {
        #region Members

        /// <summary>
        /// Per-window settings keyed by "network|window", or "network|" and "name|" for server,
        /// tool and panel windows (see DoSave). The comparer ignores case, so keys read from config
        /// in any case still match the lower-cased keys DoSave stores.
        /// </summary>
        internal static readonly Dictionary<string, WindowSettings> SavedWindows = new Dictionary<string, WindowSettings>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Ordered window categories for the switchbar and treebar. Only the WindowOrderOptions
        /// setter fills it, and after each set it holds all five category names.
        /// </summary>
        internal static readonly List<string> WindowOrder = new List<string>();

        internal static int WindowSortOrder;
        internal static bool FocusNewPrivateWindows;
        internal static bool StartMaximized;
        internal static bool OpenWindowOnMsg;
        internal static bool OpenNewWindowsOnDesktop;
        internal static bool FocusNewWindows = true;
        internal static bool OpenWindowOnPriv = true;
        internal static bool SaveChannels = true;
        internal static bool MinimizeOnClose;
        internal static bool FullScreen;
        internal static bool MenubarShowIcons = true;
        internal static bool MenubarShowWindowsIcons = true;
        internal static bool MiddleClickClose = true;
        internal static bool HideWindowActivate = true;
        /// <summary>
        /// An interval of 0 keeps unused saved windows for 365 days and any other value keeps them
        /// for 31 days; SaveWindows applies this only while RemoveUnusedWindows is on.
        /// </summary>
        internal static int RemoveUnusedWindowsInterval;
        internal static bool SortServerWindowsByConnection;
        internal static FormBorderStyle UndockedWindowStyle = FormBorderStyle.Sizable;
        internal static VisibilityStyle ShowTopic;
        internal static bool RemoveUnusedWindows = true;
        internal static string ChannelTitleText = Resources.DefaultChannelTitles;
        internal static string ServerTitleText = Resources.DefaultServerTitles;
        internal static string PrivTitleText = Resources.DefaultPrivTitles;
        internal static string ChannelTooltip = string.Empty;
        internal static string ServerTooltips = string.Empty;
        internal static string PrivTooltip = string.Empty;
        internal static bool RestoreMainWindow = true;
        internal static int WindowWidth = 1366;
        internal static int WindowHeight = 768;
        /// <summary>
        /// -1 means no saved position. LoadMainWindow replaces both with a centred default before
        /// reading config.
        /// </summary>
        internal static int WindowX = -1;
        internal static int WindowY = -1;
        internal static FormWindowState WindowState = FormWindowState.Normal;
        internal static int EditboxLines;
        internal static bool ZoomEditbox = true;
        internal static bool ToggleSearchbox = true;
        internal static bool AutoCompleteTags;
        internal static int SpellcheckColor = 5;

        private static int editboxPadding;

        private static int topicboxPadding;

        private static FormBorderStyle borderStyle = FormBorderStyle.Sizable;

        private static string titlebarText = Constants.AppName;

        private static bool showTitlebar = true;

        private static int mainTransparency;

        private static int undockedTransparency;

        private static bool flashIcons = true;

        private static string windowOrderOptions = string.Empty;

        private static int nicklistSize = 110;

        /// <summary>
        /// Opacity is derived in steps of 5 percent: a value of 4 gives (100 - 20) / 100 = 0.8, and
        /// 20 gives 0. The setter touches Options.MainForm, so the form must exist before this is
        /// set.
        /// </summary>
        internal static int MainTransparency
        {
            get { return mainTransparency; }
            set
            {
                if (value != mainTransparency)
                {
                    mainTransparency = value;
                    Options.MainForm.Opacity = ((100f - MainTransparency*5)/100);
                }
            }
        }

        /// <summary>
        /// Uses the same 5 percent scale as MainTransparency but applies it only to open windows
        /// that are not MDI children. MDI children are left alone.
        /// </summary>
        internal static int UndockedTransparency
        {
            get { return undockedTransparency; }
            set
            {
                if (value != undockedTransparency)
                {
                    undockedTransparency = value;
                    foreach (FormWindow f in IRC.Client.WindowControl.Windows)
                    {
                        if (!f.IsMdiChild)
                            f.Opacity = ((100f - undockedTransparency*5)/100);
                    }
                }
            }
        }

        /// <summary>
        /// Changing the value rebuilds both the treebar and the switchbar so server windows are
        /// re-sorted, while setting the same value does nothing. The backing field declared below
        /// starts at 1.
        /// </summary>
        internal static int ServerWindowSortOrder
        {
            get{return serverWindowSortOrder;}
            set
            {
                if (value != serverWindowSortOrder)
                {
                    serverWindowSortOrder = value;
                    Options.MainForm.DockManager.Treebar.Reset();
                    Options.MainForm.Switchbar.Reset();
                }
            }
        }

        private static int serverWindowSortOrder = 1;

        /// <summary>
        /// True when the main form has no border or when the titlebar option is off.
        /// </summary>
        internal static bool BorderHidden
        {
            get { return (Options.MainForm.FormBorderStyle == FormBorderStyle.None || !ShowTitlebar); }
        }

        /// <summary>
        /// Each open window re-lays out its boxes through RefreshBoxes. An unchanged value returns
        /// before any refresh.
        /// </summary>
        internal static int EditboxPadding
        {
            get { return editboxPadding; }
            set
            {
                if (value == editboxPadding) return;
                editboxPadding = value;
                foreach (FormWindow form in IRC.Client.WindowControl.Windows)
                    form.RefreshBoxes();
            }
        }

        /// <summary>
        /// Same pattern as EditboxPadding: every open window is refreshed only when the value
        /// actually changes.
        /// </summary>
        internal static int TopicboxPadding
        {
            get { return topicboxPadding; }
            set
            {
                if (value == topicboxPadding) return;
                topicboxPadding = value;
                foreach (FormWindow form in IRC.Client.WindowControl.Windows)
                    form.RefreshBoxes();
            }
        }

        /// <summary>
        /// Only channel windows that have a nicklist are resized, so any per-window width they had
        /// is replaced by the new global width. The old value is compared after the field is
        /// stored, so an unchanged value skips the loop.
        /// </summary>
        internal static int NicklistSize
        {
            get { return nicklistSize; }
            set
            {
                int oldValue = nicklistSize;
                nicklistSize = value;
                if (nicklistSize == oldValue) return;
                foreach (FormWindow f in IRC.Client.WindowControl.Windows)
                {
                    if (f.WindowType == WindowType.Channel && (f.Nicklist != null))
                        f.Nicklist.Width = nicklistSize;
                }
            }
        }

        /// <summary>
        /// The form caption shows the text only while the titlebar is on and the border is not
        /// None; otherwise the caption is left as ShowTitlebar set it. The tray icon text is
        /// refreshed either way.
        /// </summary>
        internal static string TitlebarText
        {
            get { return titlebarText; }
            set
            {
                if (titlebarText != value)
                {
                    titlebarText = value;
                    if (showTitlebar && BorderStyle != FormBorderStyle.None)
                        Options.MainForm.Text = titlebarText;
                    Options.MainForm.UpdateNotifyIconText();
                }
            }
        }

        /// <summary>
        /// A maximized main form is put back to Normal, given the new border, and maximized again,
        /// so it re-maximizes with the new border in place.
        /// </summary>
        internal static FormBorderStyle BorderStyle
        {
            get { return borderStyle; }
            set
            {
                if (value != borderStyle)
                {
                    bool maximized = Options.MainForm.WindowState == FormWindowState.Maximized;
                    if (maximized)
                        Options.MainForm.WindowState = FormWindowState.Normal;
                    Options.MainForm.FormBorderStyle = value;
                    if (maximized)
                        Options.MainForm.WindowState = FormWindowState.Maximized;
                }
                borderStyle = value;
            }
        }

        /// <summary>
        /// With no border, only the field changes; otherwise the form is updated only when the
        /// value flips. An active maximized MDI child is restored around the change and maximized
        /// again. Turning the bar off clears both ControlBox and Text, which is how Windows Forms
        /// drops the caption, and turning it on restores TitlebarText and the control box.
        /// </summary>
        internal static bool ShowTitlebar
        {
            get { return showTitlebar; }
            set
            {
                bool oldValue = showTitlebar;
                showTitlebar = value;
                if (borderStyle == FormBorderStyle.None)
                    return;

                if (value && !oldValue)
                {
                    bool maximized = Options.MainForm.ActiveMdiChild != null &&
                                 Options.MainForm.ActiveMdiChild.WindowState == FormWindowState.Maximized;

                    if (maximized)
                        Options.MainForm.ActiveMdiChild.WindowState = FormWindowState.Normal;
                    Options.MainForm.Text = TitlebarText;
                    Options.MainForm.ControlBox = true;
                    if (maximized)
                        Options.MainForm.ActiveMdiChild.WindowState = FormWindowState.Maximized;

                }
                else if (!value && oldValue)
                {
                    bool maximized = Options.MainForm.ActiveMdiChild != null &&
                               Options.MainForm.ActiveMdiChild.WindowState == FormWindowState.Maximized;
                    if (maximized)
                        Options.MainForm.ActiveMdiChild.WindowState = FormWindowState.Normal;
                    Options.MainForm.ControlBox = false;
                    Options.MainForm.Text = string.Empty;
                    if (maximized)
                        Options.MainForm.ActiveMdiChild.WindowState = FormWindowState.Maximized;
                }
            }
        }

        internal static void SetTitlebarAndBorder(bool titlebar, FormBorderStyle newborderStyle)
        {
            if (titlebar != showTitlebar || newborderStyle != borderStyle)
            {
                if (titlebar && !showTitlebar)
                {

                }
            }
        }

        /// <summary>
        /// When the setting changes, every open window's FlashOn is cleared first, so no icon stays
        /// lit under the old rule.
        /// </summary>
        internal static bool FlashIcons
        {
            get { return flashIcons; }
            set
            {
                if (flashIcons != value)
                {
                    foreach (FormWindow f in IRC.Client.WindowControl.Windows)
                        f.FlashOn = false;
                }
                flashIcons = value;
            }
        }

        /// <summary>
        /// Parses a comma list of category names, renames "Query Windows" entries to "Private
        /// Windows", drops empty entries and appends any missing category in a fixed order. For
        /// example, "Channel Windows,Query Windows" becomes Channel, Private, Notify, Chat, Custom
        /// Windows. The list is rebuilt on every set, but the switchbar and treebar reset only when
        /// the text differs from the old value per Strings.Compare.
        /// </summary>
        internal static string WindowOrderOptions
        {
            get { return windowOrderOptions; }
            set
            {
                string oldValue = windowOrderOptions;
                windowOrderOptions = value;
                WindowOrder.Clear();
                WindowOrder.AddRange(
                    windowOrderOptions.Replace("Query Windows", "Private Windows").Split(new[] {","},
                        StringSplitOptions.RemoveEmptyEntries));
                if (!WindowOrder.Contains("Notify Windows"))
                    WindowOrder.Add("Notify Windows");
                if (!WindowOrder.Contains("Channel Windows"))
                    WindowOrder.Add("Channel Windows");
                if (!WindowOrder.Contains("Private Windows"))
                    WindowOrder.Add("Private Windows");
                if (!WindowOrder.Contains("Chat Windows"))
                    WindowOrder.Add("Chat Windows");
                if (!WindowOrder.Contains("Custom Windows"))
                    WindowOrder.Add("Custom Windows");
                if (Strings.Compare(oldValue, windowOrderOptions, true)) return;
                Options.MainForm.Switchbar.Reset();
                Options.MainForm.DockManager.Treebar.Reset();
            }
        }

        /// <summary>
        /// Stored per-window values are offset by one, so 0 means unset: a stored 3 returns 2. A
        /// missing key, a missing event or a stored 0 falls back to the global Options.EventList
        /// value. The key must have DoSave's "network|channel" form, though case does not matter.
        /// </summary>
        internal static int ShowEvent(EventName eventName, string channel, string network)
        {
            string key = network + "|" + channel;
            if ((SavedWindows.ContainsKey(key)) && (SavedWindows[key].EventList.ContainsKey(eventName)) && (SavedWindows[key].EventList[eventName] != 0))
                return SavedWindows[key].EventList[eventName] - 1;
            return Options.EventList[eventName];
        }

        /// <summary>
        /// The saved size is used when both dimensions are above -1, otherwise 1366x768, and it
        /// serves only to test placement. The saved position is applied with a manual start
        /// position only when that rectangle overlaps some screen's working area. For example,
        /// X=3000 with width 800 on a single 1920-wide screen spans 3000 to 3800, never intersects,
        /// and the form opens at its default position.
        /// </summary>
        internal static void SetMainWindow(FormWindowState loadState)
        {
            var defaultWidth = 1366;
            var defaultHeight = 768;
            if (WindowWidth > -1 && WindowHeight > -1)
            {
                defaultWidth = WindowWidth;
                defaultHeight = WindowHeight;
            }

            var rec = new Rectangle(WindowX, WindowY, defaultWidth, defaultHeight);
            var loc = new Point(WindowX, WindowY);
            foreach (Screen s in Screen.AllScreens)
            {
                if (s.WorkingArea.IntersectsWith(rec))
                {
                    Options.MainForm.StartPosition = FormStartPosition.Manual;
                    Options.MainForm.Location = loc;
                    break;
                }
            }

            // Size is applied whether or not the position was accepted.
            if (WindowWidth > -1 && WindowHeight > -1)
                Options.MainForm.Size = new Size(WindowWidth, WindowHeight);

            // LastWindowState always receives the saved state, but the form itself takes that
            // state only when the caller's loadState is not Normal.
            Options.MainForm.LastWindowState = WindowState;
            if (loadState != FormWindowState.Normal)
                Options.MainForm.WindowState = WindowState;
        }

        internal static void SaveMainWindow()
        {
            bool iniFileExists;
            var ini = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out iniFileExists);

            WindowState = Options.MainForm.WindowState;
            // Size and position are captured only while the form is not maximized and is larger
            // than 200x100. This way maximized or collapsed bounds never replace the last normal
            // geometry, and the previous values are written instead.
            if (Options.MainForm.WindowState != FormWindowState.Maximized &&
                Options.MainForm.Width > 200 && Options.MainForm.Height > 100)
            {
                WindowHeight = Options.MainForm.Height;
                WindowWidth = Options.MainForm.Width;
                WindowX = Options.MainForm.Location.X;
                WindowY = Options.MainForm.Location.Y;
            }
            // WindowMode is written lower-cased, which is the form LoadMainWindow's windowmode
            // case expects.
            Ini.WriteIni(ini, "Windows", "WindowMode", WindowState.ToString().ToLower());
            Ini.WriteIni(ini, "Windows", "WindowHeight", WindowHeight.ToString());
            Ini.WriteIni(ini, "Windows", "WindowWidth", WindowWidth.ToString());
            Ini.WriteIni(ini, "Windows", "WindowX", WindowX.ToString());
            Ini.WriteIni(ini, "Windows", "WindowY", WindowY.ToString());
            Ini.WriteIni(ini, "Windows", "Fullscreen", Options.MainForm.FullScreen.ToString());
            Files.SaveConfig(string.Join(Environment.NewLine, ini.ToArray()), iniFileExists);
        }

        /// <summary>
        /// Seeds a centred default of 75% by 85% of the working area: on a 1920x1040 area that is
        /// 1440x884 at (240, 78). Any values in config.ini then override it.
        /// </summary>
        internal static void LoadMainWindow()
        {
            // Defaults for first run
            Rectangle wa = Screen.GetWorkingArea(Options.MainForm);
            WindowWidth = (Int32) (wa.Width*.75);
            WindowHeight = (Int32) (wa.Height*.85);
            WindowX = (wa.Width - WindowWidth)/2;
            WindowY = (wa.Height - WindowHeight)/2;

            string configFile = Files.Combine(Program.ConfDir, "config.ini");
            // When config.ini is absent, FirstRunOptions is not filled here, and LoadWindows later
            // reads it for the [SavedWindows] section.
            if (!File.Exists(configFile)) return;
            bool configFileExists;
            Options.FirstRunOptions = Files.ReadFileInternal(configFile, out configFileExists);
            if (configFileExists) return;
            for (var i = 0; i < Options.FirstRunOptions.Count; i++)
            {
                // Keys are split on '=' and normalised: a "CONF_" prefix is dropped and the rest
                // is lower-cased, so "CONF_WindowX=10" reaches the "windowx" case. Lines that
                // match no case, such as section headers, fall through unchanged.
                var split = Options.FirstRunOptions[i].Split('=');
                if (split.Length != 0)
                {
                    if (split[0].StartsWith("CONF_", StringComparison.OrdinalIgnoreCase))
                        split[0] = split[0].Substring(5).ToLower();
                    else
                        split[0] = split[0].ToLower();
                }
                switch (split[0])
                {
                    case "titlebartext":
                        TitlebarText = split[1];
                        break;
                    // The BorderStyle setter already applies a changed border to the form, and the
                    // follow-up assignment sets it again when the value differed.
                    case "borderstyle":
                        var oldBorderStyle = BorderStyle;
                        BorderStyle = (FormBorderStyle) Num.ToInt(split[1], (int) FormBorderStyle.Sizable);
                        if (oldBorderStyle != BorderStyle)
                            Options.MainForm.FormBorderStyle = BorderStyle;
                        break;
                    case "startminimized":
                        General.StartMinimized = Strings.Compare(split[1], "true", true);
                        break;
                    // Only the text "false" turns restoring off; any other value keeps it on.
                    case "savemainwin":
                        if (Strings.Compare(split[1], "false", true))
                            RestoreMainWindow = false;
                        else
                            RestoreMainWindow = true;
                        break;
                    case "windowheight":
                        WindowHeight = Num.ToInt(split[1], WindowHeight);
                        break;
                    case "windowwidth":
                        WindowWidth = Num.ToInt(split[1], WindowWidth);
                        break;
                    case "windowx":
                        WindowX = Num.ToInt(split[1], WindowX);
                        break;
                    case "windowy":
                        WindowY = Num.ToInt(split[1], WindowY);
                        break;
                    // Unrecognised modes, including "normal", fall back to Normal.
                    case "windowmode":
                        switch (split[1].ToLower())
                        {
                            case "maximized":
                                WindowState = FormWindowState.Maximized;
                                break;
                            case "minimized":
                                WindowState = FormWindowState.Minimized;
                                break;
                            default:
                                WindowState = FormWindowState.Normal;
                                break;
                        }
                        break;
                    case "fullscreen":
                        FullScreen = Strings.IsBool(split[1]);
                        break;
                    case "onlyonecopy":
                        General.OnlyOneCopy = Strings.Compare(split[1], "true", true);
                        break;
                    // Lines without exactly one '=' or with an empty value are skipped. An unknown
                    // culture name throws ArgumentException, which is swallowed, so the current
                    // culture stays.
                    case "lang":
                        if (split.Length != 2 || string.IsNullOrEmpty(split[1])) break;
                        try
                        {
                            Options.MainForm.CurrentCulture = new System.Globalization.CultureInfo(split[1]);
                            Tools.ChangeCulture(Options.MainForm.CurrentCulture);
                        }
                        catch (ArgumentException)
                        {
                        }
                        break;
                    case "hidetaskbar":
                        Options.MainForm.ShowInTaskbar = Strings.IsBool(split[1]);
                        HideTaskbar = Strings.IsBool(split[1]);
                        break;
                }
            }
        }

        /// <summary>
        /// After a save, IsSaved is set, so later calls for the same window return early. Nothing
        /// is saved while the main form is closing.
        /// </summary>
        internal static void SaveWindow(FormWindow formWindow)
        {
            if ((formWindow == null) || (MainForm.IsClosing) || (formWindow.IsSaved))
                return;

            DoSave(formWindow);
            formWindow.IsSaved = true;
        }

        /// <summary>
        /// Rewrites the [SavedWindows] part of an ini line list in place. Ini.RemIni is given the
        /// section name first, a blank separator line is added only when the last line is not
        /// already empty, and then a fresh header follows. When servers are saved, auto-connect is
        /// reset and each server window's server is saved again during the loop.
        /// </summary>
        internal static void SaveWindows(List<string> list)
        {
            if (ServerOptions.SaveServers)
                Servers.ResetAutoConnect();

            Ini.RemIni(list, "SavedWindows");
            if ((list.Count > 0) && (!string.IsNullOrEmpty(list[list.Count - 1]))) list.Add(string.Empty);
            list.Add("[SavedWindows]");
            var sb = new System.Text.StringBuilder();

            // Every open window goes through DoSave first, so its entry carries the current layout
            // and a fresh LastUsed before serialization.
            foreach (FormWindow fw in IRC.Client.WindowControl.Windows)
            {
                if (ServerOptions.SaveServers && fw.WindowType == WindowType.Server && fw.Server != null)
                    Servers.SaveQuickServer(fw.Server.Name, true, true, UpdateServerItem.All);
                DoSave(fw);
            }
            
            // Now add all the settings to the list.
            int i = 0;
            foreach (string key in SavedWindows.Keys)
            {
                var value = SavedWindows[key];
                // Entries older than the retention period are left out of the output but stay in
                // SavedWindows. An interval of 0 keeps 365 days and any other value 31, so with
                // interval 1 an entry last used 40 days ago is dropped.
                if (RemoveUnusedWindows)
                {
                    var diff = (value.LastUsed).AddDays(RemoveUnusedWindowsInterval == 0 ? 365 : 31);
                    if (diff <= DateTime.UtcNow) continue;
                }

                sb.Length = 0;
                sb.Append("n" + i + "=");
                // Turning the key's '|' into '¦' makes the network and window name the first two
                // fields, which LoadWindows joins back with '|'.
                sb.Append(key.Replace('|', '¦'));
                sb.Append('¦');
                    
                sb.Append(value.FormWindowState.ToString().ToLower());
                sb.Append('¦');

                sb.Append(value.Size.Height);
                sb.Append('¦');

                sb.Append(value.Size.Width);
                sb.Append('¦');

                sb.Append(value.Location.X);
                sb.Append('¦');

                sb.Append(value.Location.Y);
                sb.Append('¦');

                sb.Append(value.IsUnDocked.ToString());
                sb.Append('¦');

                sb.Append(value.IsExpanded.ToString());
                sb.Append('¦');

                sb.Append(value.NicklistWidth);
                sb.Append('¦');

                // An empty dock field means default docking, since LoadWindows maps anything other
                // than 0, 1 or 2 back to DefaultDock.
                if (!value.DefaultDock)
                    sb.Append((int) value.NicklistDock);
                sb.Append('¦');

                sb.Append((int) value.Topic);
                sb.Append('¦');

                sb.Append(Files.ReplacePath(value.Icon));
                sb.Append('¦');

                if (!value.DefaultBackground)
                    sb.Append(Files.ReplacePath(value.Background));
                sb.Append('¦');

                if (!value.DefaultBackground)
                    sb.Append(value.BackgroundLayout);
                sb.Append('¦');
                sb.Append('¦'); // Unused slot

                var eventList = new System.Text.StringBuilder();
                // Values are written in dictionary order. LoadWindows accepts exactly eight and
                // assigns them as Join, Mode, Part, Topic, Quit, Ctcp, Kick and Nick, the order in
                // which DoSave adds them.
                foreach (var e in value.EventList.Values)
                {
                    eventList.Append(e);
                    eventList.Append(',');
                }
                sb.Append(eventList.ToString().TrimEnd(','));
                sb.Append('¦');

                // Font name, size and style share one comma-joined field, which LoadWindows splits
                // back in that order.
                if (!string.IsNullOrEmpty(value.Font)) // if no value font dont save any of this.
                    sb.Append(value.Font + "," + value.FontSize + "," + ((int) value.FontStyle));
                sb.Append('¦');

                sb.Append(value.UseTimestamp);
                sb.Append('¦');

                sb.Append(value.Buffer);
                sb.Append('¦');

                sb.Append(value.Language);
                sb.Append('¦');

                // The last-used time is stored as a whole number from Date.DateToUnixTime and read
                // back with Date.UnixTimeToDate.
                sb.Append((long)Date.DateToUnixTime(value.LastUsed));

                list.Add(sb.ToString());
                i++;
            }
        }

        /// <summary>
        /// Fills SavedWindows from two sources. The first is positions.ini, whose '|' separators
        /// are converted to '¦' and which is deleted once read; the second is the [SavedWindows]
        /// lines cached in Options.FirstRunOptions. positions.ini lines come first and existing
        /// keys are skipped, so they win over config.ini entries with the same key.
        /// </summary>
        internal static void LoadWindows()
        {
            List<string> oldConfigIni = new List<string>();
            string oldConfigIniPath = Files.Combine(Program.ConfDir, "positions.ini");
            if (File.Exists(oldConfigIniPath))
            {
                oldConfigIni = Files.ReadFile(oldConfigIniPath);
                for (int i = 0; i < oldConfigIni.Count; i++)
                {
                    oldConfigIni[i] = oldConfigIni[i].Replace('|', '¦');
                }
                File.Delete(oldConfigIniPath);
            }

            // Copy firstrun options to list.
            if (Options.FirstRunOptions.Count > 0)
            {
                for (int i = 0; i < Options.FirstRunOptions.Count; i++)
                {
                    if (Strings.Compare(Options.FirstRunOptions[i], "[SavedWindows]", true))
                    {
                        // Scans the lines after the header until the end, an empty line or the
                        // next '[' section, keeping only the text after the first '='. For
                        // example, "n0=net¦#chan¦normal¦..." yields "net¦#chan¦normal¦...".
                        for (int off = i + 1;
                            off < Options.FirstRunOptions.Count && !string.IsNullOrEmpty(Options.FirstRunOptions[off]) &&
                            Options.FirstRunOptions[off][0] != '[';
                            off++)
                        {
                            int val = Options.FirstRunOptions[off].IndexOf("=", StringComparison.Ordinal);
                            if (val > 0)
                            {
                                var split = new[]
                                {
                                    Options.FirstRunOptions[off].Substring(0, val),
                                    Options.FirstRunOptions[off].Substring(++val,
                                        Options.FirstRunOptions[off].Length - val)
                                };
                                oldConfigIni.Add(split[1]);
                            }
                        }
                        break;
                    }
                }
            }

            for (int i = 0; i < oldConfigIni.Count; i++)
            {
                var info = oldConfigIni[i].Split('¦');
                if (info.Length < 2) continue;
                // The key keeps its case as read; the ignore-case comparer still lets it match
                // DoSave's lower-cased keys.
                string key = info[0] + "|" + info[1];

                // An entry needs at least seven fields, through Y. Shorter lines and keys already
                // loaded are ignored.
                if ((info.Length <= 6) || (SavedWindows.ContainsKey(key))) continue;

                var ws = new WindowSettings();
                if (Strings.Compare(info[2], "minimized", true))
                    ws.FormWindowState =  FormWindowState.Minimized;
                else if (Strings.Compare(info[2], "maximized", true))
                    ws.FormWindowState = FormWindowState.Maximized;
                else
                    ws.FormWindowState = FormWindowState.Normal;
                                        
                // Height is stored before width, so Size takes the width from field 4 and the
                // height from field 3. Unparsable numbers become -1.
                ws.Size = new Size(Num.ToInt(info[4], -1), Num.ToInt(info[3], -1));
                ws.Location = new Point(Num.ToInt(info[5], -1), Num.ToInt(info[6], -1));
                ws.IsUnDocked = ((info.Length > 7) && (Strings.Compare(info[7], "true", true)));
                ws.IsExpanded = ((info.Length > 8) && (Strings.Compare(info[8], "true", true)));
                ws.NicklistWidth = info.Length > 9 ? Num.ToInt(info[9], NicklistSize) : NicklistSize;

                // Fields past the nicklist width are read only when the dock field exists, so a
                // line ending at field 9 keeps every later setting at its default.
                if (info.Length > 10)
                {
                    switch (info[10].ToLower())
                    {
                        case "0":
                            ws.DefaultDock = false;
                            ws.NicklistDock = NicklistPos.Right;
                            break;
                        case "1":
                            ws.DefaultDock = false;
                            ws.NicklistDock = NicklistPos.Left;
                            break;
                        case "2":
                            ws.DefaultDock = false;
                            ws.NicklistDock = NicklistPos.Off;
                            break;
                        default:
                            ws.DefaultDock = true;
                            ws.NicklistDock = NicklistPos.Right;
                            break;
                    }

                    // When the field is not a number, Topic becomes -1 cast to VisibilityStyle.
                    if (info.Length > 11)
                        ws.Topic = (VisibilityStyle) Num.ToInt(info[11], -1);

                    if (info.Length > 12 && !string.IsNullOrEmpty(info[12]))
                        ws.Icon = Files.FindPath(info[12]);

                    if (info.Length > 13 && !string.IsNullOrEmpty(info[13]))
                    {
                        ws.DefaultBackground = false;
                        ws.Background = Files.FindPath(info[13]);
                    }

                    // The layout is read only after a background path has set DefaultBackground to
                    // false. Field 15 is the empty slot and is skipped.
                    if (!ws.DefaultBackground && info.Length > 14 && !string.IsNullOrEmpty(info[14]))
                        ws.BackgroundLayout = GetImageLayout(info[14]);

                    // Any count other than eight adds nothing here, so ShowEvent then falls back
                    // to the global settings for this entry.
                    if (info.Length > 16)
                    {
                        var eventList = info[16].Split(',');
                        if (eventList.Length == 8)
                        {
                            ws.EventList.Add(EventName.Join, Num.ToInt(eventList[0], 0));
                            ws.EventList.Add(EventName.Mode, Num.ToInt(eventList[1], 0));
                            ws.EventList.Add(EventName.Part, Num.ToInt(eventList[2], 0));
                            ws.EventList.Add(EventName.Topic, Num.ToInt(eventList[3], 0));
                            ws.EventList.Add(EventName.Quit, Num.ToInt(eventList[4], 0));
                            ws.EventList.Add(EventName.Ctcp, Num.ToInt(eventList[5], 0));
                            ws.EventList.Add(EventName.Kick, Num.ToInt(eventList[6], 0));
                            ws.EventList.Add(EventName.Nick, Num.ToInt(eventList[7], 0));
                        }
                    }

                    if (info.Length > 17)
                    {
                        var fontString = info[17].Split(',');
                        if (fontString.Length > 0)
                            ws.Font = fontString[0];
                        if (fontString.Length > 1)
                            ws.FontSize = Num.ToInt(fontString[1], 9);
                        // An unparsable size becomes 9 and an unparsable style becomes Regular.
                        if (fontString.Length > 2)
                            ws.FontStyle = (FontStyle) Num.ToInt(fontString[2], (int) FontStyle.Regular);
                    }

                    if (info.Length > 18)
                        ws.UseTimestamp = Num.ToInt(info[18], 0);

                    if (info.Length > 19)
                        ws.Buffer = Num.ToInt(info[19], -1);

                    if (info.Length > 20)
                        ws.Language = info[20];

                    // LastUsed is set only when the field exists. An unparsable value becomes Unix
                    // time 0, which SaveWindows treats as expired while RemoveUnusedWindows is on.
                    if (info.Length > 21)
                        ws.LastUsed = Date.UnixTimeToDate(Num.ToLong(info[21], 0L));
                }

                SavedWindows.Add(key, ws);
            }

        }

        /// <summary>
        /// Captures one window's current layout into SavedWindows, replacing any old entry. Custom
        /// windows other than the theme manager are skipped. Server windows key on "network|",
        /// tool, panel and theme-manager windows on "name|", and other windows with a server on
        /// "network|windowname"; a window matching none of these gets no key and is skipped.
        /// </summary>
        internal static void DoSave(FormWindow formWindow)
        {
            // Custom windows are not saved, except the theme manager.
            if (formWindow == null || (formWindow.WindowType == WindowType.Custom && !Strings.Compare("@thememanager", formWindow.Name, true)))
                return;
            string key = string.Empty;
            bool expanded = true;
            if (formWindow.WindowType == WindowType.Server)
            {
                if (formWindow.Server == null) return;
                key = formWindow.Server.Network + "|";
            }
            else if (formWindow.WindowType == WindowType.Tool || formWindow.WindowType == WindowType.Panel || Strings.Compare("@thememanager", formWindow.Name, true))
            {
                key = formWindow.Name + "|";
            }
            else if (formWindow.Server != null) {
                key = formWindow.Server.Network + "|" + formWindow.WindowName;
            }

            if (string.IsNullOrEmpty(key))
                return;

            // History is saved for each window that gets a key, before its settings are captured.
            History.Save(formWindow);

            // The expanded flag comes from the window's treebar node and stays true when there is
            // no node.
            var treebarNode = Options.MainForm.DockManager.Treebar.FindNode(formWindow.Name, formWindow.Server);
            if (treebarNode != null)
                expanded = treebarNode.IsExpanded;

            key = key.ToLower();
            WindowSettings oldWindowSettings = null;
            // The old entry is removed so the new one can be added under the same key, and only
            // its EventList is carried over.
            if (SavedWindows.ContainsKey(key))
            {
                oldWindowSettings = SavedWindows[key];
                SavedWindows.Remove(key);
            }
            var newWindowSettings = new WindowSettings();
            newWindowSettings.LastUsed = DateTime.UtcNow;
            newWindowSettings.FormWindowState = GetFormWindowState(formWindow);
            newWindowSettings.IsUnDocked = formWindow.ParentForm == null;
            newWindowSettings.IsExpanded = expanded;
            // When the window is maximized or minimized, RealLocation, RealWidth and RealHeight
            // hold the normal bounds and are stored instead. Height falls back to Height when
            // RealHeight is not positive.
            newWindowSettings.Location = new Point((formWindow.WindowState != FormWindowState.Normal) ? formWindow.RealLocation.X : formWindow.Location.X, (formWindow.WindowState != FormWindowState.Normal) ? formWindow.RealLocation.Y : formWindow.Location.Y);
            newWindowSettings.Size = new Size((formWindow.WindowState != FormWindowState.Normal) ? formWindow.RealWidth : formWindow.Width, (formWindow.WindowState != FormWindowState.Normal) && formWindow.RealHeight > 0 ? formWindow.RealHeight : formWindow.Height);
            newWindowSettings.NicklistWidth = formWindow.Nicklist != null ? formWindow.Nicklist.Width : NicklistSize;
            newWindowSettings.DefaultDock = (formWindow.Nicklist == null || formWindow.Nicklist.DefaultDock);
            if (formWindow.Nicklist != null)
            {
                if (formWindow.Nicklist.Off) newWindowSettings.NicklistDock = WindowOptions.NicklistPos.Off;
                else if (formWindow.Nicklist.Dock == DockStyle.Left)
                    newWindowSettings.NicklistDock = WindowOptions.NicklistPos.Left;
                else
                    newWindowSettings.NicklistDock = WindowOptions.NicklistPos.Right;
            }
            // Topic stays Default when there is no topic box or the box uses its default
            // visibility.
            newWindowSettings.Topic = formWindow.TopicBox == null || formWindow.TopicBox.DefaultVisibility ? VisibilityStyle.Default : formWindow.TopicBox.VisibilityStyle;
            newWindowSettings.Icon = formWindow.CustomIcon && !string.IsNullOrEmpty(formWindow.CustomIconFile) ? formWindow.CustomIconFile : string.Empty;
            newWindowSettings.Background = formWindow.CustomBackground ? formWindow.CustomBackgroundFile : string.Empty;
            newWindowSettings.DefaultBackground = string.IsNullOrEmpty(newWindowSettings.Background);
            // Without a custom background the global channel layout is recorded, but SaveWindows
            // writes neither the background nor the layout in that case.
            newWindowSettings.BackgroundLayout = !newWindowSettings.DefaultBackground ? formWindow.BackgroundImageLayout : Backgrounds.ChannelBackgroundLayout;
            if (formWindow.TextView != null && formWindow.TextView.UseCustomFont)
            {
                newWindowSettings.Font = formWindow.TextView.MessageFont;
                newWindowSettings.FontSize = formWindow.TextView.MessageFontSize;
                newWindowSettings.FontStyle = formWindow.TextView.MessageFontStyle;
            }
            if (formWindow.TextView != null && formWindow.TextView.UseCustomBuffer)
                newWindowSettings.Buffer = formWindow.TextView.MaxBuffer;
            // Existing per-window event settings survive a re-save. A new entry gets eight zeros,
            // which ShowEvent reads as using the global value.
            if (oldWindowSettings != null)
                newWindowSettings.EventList = oldWindowSettings.EventList;
            else
            {
                newWindowSettings.EventList.Add(EventName.Join, 0);
                newWindowSettings.EventList.Add(EventName.Mode, 0);
                newWindowSettings.EventList.Add(EventName.Part, 0);
                newWindowSettings.EventList.Add(EventName.Topic, 0);
                newWindowSettings.EventList.Add(EventName.Quit, 0);
                newWindowSettings.EventList.Add(EventName.Ctcp, 0);
                newWindowSettings.EventList.Add(EventName.Kick, 0);
                newWindowSettings.EventList.Add(EventName.Nick, 0);
            }
            newWindowSettings.UseTimestamp = formWindow.UseTimestamp;
            if (formWindow.Editbox != null)
                newWindowSettings.Language = formWindow.SpellCheckLanguage;

            SavedWindows.Add(key, newWindowSettings);
        }

        /// <summary>
        /// AutoTile selects the layout: 0 is off, 1 tiles horizontally, 2 tiles vertically, 3
        /// cascades, 4 arranges icons, and other values do nothing. A non-null form that is not an
        /// MDI child is ignored, and nothing happens when there is no active child or the active
        /// child is maximized.
        /// </summary>
        internal static void DoAutoArrange(Form form)
        {
            if (AutoTile == 0) return;
            if((form != null) && (!form.IsMdiChild)) return;
            if(Options.MainForm.ActiveMdiChild == null || Options.MainForm.ActiveMdiChild.WindowState == FormWindowState.Maximized) return;

            switch (AutoTile)
            {
                case 1:
                    Options.MainForm.LayoutMdi(MdiLayout.TileHorizontal);
                    break;
                case 2:
                    Options.MainForm.LayoutMdi(MdiLayout.TileVertical);
                    break;
                case 3:
                    Options.MainForm.LayoutMdi(MdiLayout.Cascade);
                    break;
                case 4:
                    Options.MainForm.LayoutMdi(MdiLayout.ArrangeIcons);
                    break;
            }
        }

        /// <summary>
        /// Layout selector read by DoAutoArrange, where 0 disables auto-arranging.
        /// </summary>
        internal static int AutoTile;

        internal static bool HideTaskbar;
        #endregion

        #region Private methods

        /// <summary>
        /// Undocked windows report their own state. A hidden MDI child counts as minimized, and
        /// while the active child is maximized every MDI child reports Maximized, since MDI
        /// children maximize together.
        /// </summary>
        private static FormWindowState GetFormWindowState(Form formWindow)
        {
            if (!formWindow.IsMdiChild) return formWindow.WindowState;
            if(!formWindow.Visible) return FormWindowState.Minimized;
            if (Options.MainForm.ActiveMdiChild != null && Options.MainForm.ActiveMdiChild.WindowState == FormWindowState.Maximized)
                return FormWindowState.Maximized;
            return formWindow.WindowState;
        }

        /// <summary>
        /// Matches ImageLayout names case-insensitively, as SaveWindows writes them with ToString.
        /// Unknown or empty text gives Stretch.
        /// </summary>
        private static ImageLayout GetImageLayout(string text)
        {
            switch (text.ToLower())
            {
                case "center":
                    return ImageLayout.Center;
                case "none":
                    return ImageLayout.None;
                case "stretch":
                    return ImageLayout.Stretch;
                case "tile":
                    return ImageLayout.Tile;
                case "zoom":
                    return ImageLayout.Zoom;
                default:
                    return ImageLayout.Stretch;
            }
        }

        /// <summary>
        /// These numeric values are written into the dock field and matched back by "0", "1" and
        /// "2" in LoadWindows.
        /// </summary>
        internal enum NicklistPos
        {
            Right = 0,
            Left = 1,
            Off = 2,
        }

        #endregion
    }
}
