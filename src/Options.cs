/*
 * Holds the program's settings as static fields behind pass-through properties and keeps them in
 * step with a config.ini file in MainForm.ConfDir. LoadConfig reads that file's key=value lines
 * into a buffer and applies each known key to a field or straight to the main form's controls. It
 * then pushes the results to open servers and windows. It runs at start-up and again on later
 * reloads, and firstLoad decides how much of the live UI each key touches. ToggleOption rewrites
 * config.ini with changed keys moved to the end and can trigger a reload on the UI thread, while
 * LockObject keeps those reads and rewrites apart. LoadCmds, the media player checks and
 * GetQuitMessage read their own files or settings, and MainForm must be assigned before any of
 * them run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ZensaLix {
    #region Class: Options
    public static class Options {

        #region Members
        /// <summary>
        /// Compared with currentVersion at the end of LoadConfig. A stored number below it triggers
        /// the update migration, and this value is then written back as CONF_version, so the
        /// migration does not run again on later loads.
        /// </summary>
        private const long CONFIG_VERSION = 1297770566L;
        /// <summary>
        /// Buffer of raw config.ini lines. LoadConfig fills it only when it is empty, parses it,
        /// and clears it after parsing, so each later load reads the file again.
        /// </summary>
        private static readonly Collection<string> firstRunOptions = new Collection<string>();
        /// <summary>
        /// Holds the value of each CONF_dcchosts_* line. LoadConfig clears it before parsing, so a
        /// reload replaces the list instead of adding to it.
        /// </summary>
        private static readonly Collection<string> dccHosts = new Collection<string>();
        /// <summary>
        /// Palette keyed by integer index with Color values. CONF_colors fills keys from 1 upward
        /// and CONF_color_N sets key N. Code in this class unboxes entries with (Color) casts, so
        /// any key it reads must already be present.
        /// </summary>
        private static readonly Hashtable colors = new Hashtable();
        /// <summary>
        /// Taken by LoadConfig's file read and by both ToggleOption overloads, so one thread cannot
        /// read config.ini while another is rewriting it.
        /// </summary>
        private static readonly Object LockObject = new Object();
        /// <summary>
        /// Dereferenced without null checks throughout LoadConfig, ToggleOption with reload and the
        /// media player methods. It must be set through the MainForm property before they run.
        /// </summary>
        private static MainForm mainForm;
        private static bool animateIcon;
        private static bool askOnClose;
        private static bool askForCloseApp = true;
        private static bool askForDisconnect = true;
        private static String autoCompleteSuffix = String.Empty;
        private static String firstWordSuffix = String.Empty;
        private static bool autoBetaUpdate;
        private static bool autoConnect;
        private static bool autoCopyClipboard = true;
        private static bool autoDcc;
        private static bool autoGetExip = true;
        private static bool autoHighWin;
        private static bool autoJoinInvite;
        private static bool autoOpenServerList;
        private static bool autoReconnect = true;
        private static bool autoRetry = true;
        private static int autoRetrys = 99;
        private static int autoRetryTime = 5;
        private static bool autoSetFocus = true;
        private static bool autoStartDcc;
        private static bool autoUpdate = true;
        private static int ballonTextLength = 30;
        private static String balloonText = "$channel - $user: $msg";
        private static int windowSortOrder;
        private static Image channelBackgroundImage;
        private static ImageLayout channelBackgroundLayout = ImageLayout.Stretch;
        private static bool blockSound;
        private static long bandwidthDown;
        private static long bandwidthFrequency;
        private static long bandwidthSpeed;
        private static long bandwidthUp;
        /// <summary>
        /// Stays 0 when config.ini has no CONF_version line. 0 is below both thresholds checked at
        /// the end of LoadConfig, so such a file gets the update reset.
        /// </summary>
        private static long currentVersion;
        /// <summary>
        /// CONF_bw compares its value with this name before replacing it, and sets
        /// FirstRunBandwidth when they differ.
        /// </summary>
        private static String networkAdaptor = String.Empty;
        private static readonly Dictionary<string, string> channelPasswords =
            new Dictionary<string, string>();
        /// <summary>
        /// Title templates replaced by CONF_channeltitles, CONF_servertitles and CONF_privtitles.
        /// On a reload, reading any of them calls UsersChanged for every channel of every server.
        /// </summary>
        private static String channelString = "$version] - [$channel";
        private static String serverString = "$version] - $network - $nick";
        private static String privString = "$version] - $nick!$ident@$host";
        private static bool disableCtcp;
        private static readonly Dictionary<string, string> userCommands =
            new Dictionary<string, string>();
        private static readonly Collection<string> commands =
            new Collection<string>();
        /// <summary>
        /// dccStartPort and dccEndPort are read from CONF_dccpstart and CONF_dccpend. Each keeps
        /// its current value as the second argument to Tools.ToInt.
        /// </summary>
        private static int dccEndPort = 1030;
        private static String dccPath = Application.StartupPath +
            Path.DirectorySeparatorChar + "download";
        private static int dccStartPort = 1020;
        private static int dccTimeout = 15000;
        private static String defaultBanType = "$nick!$ident@$host";
        private static String defaultPartMsg = "Closing Window";
        /// <summary>
        /// GetQuitMessage returns this text whenever it does not pick a random line. CONF_quitmsg
        /// replaces it.
        /// </summary>
        private static String defaultQuitMsg =
            "Going offline, see ya! (www.chatclient.example)";
        private static String dockside = "top";
        private static String externalIp = String.Empty;
        /// <summary>
        /// True until the first LoadConfig finishes. While it is true, many keys only store their
        /// value. Once it is false, a reload also applies those values to the live form, toolbars,
        /// titles and open windows.
        /// </summary>
        private static bool firstLoad = true;
        private static String firstMessage = String.Empty;
        /// <summary>
        /// CONF_bw sets this back to true whenever the stored adaptor name changes.
        /// </summary>
        private static bool firstRunBandwidth = true;
        private static bool flashWhole = true;
        private static bool focusNewWindows = true;
        private static bool highFlash1 = true;
        private static bool highFlash2;
        private static bool highFlash3;
        private static int highFlashTime = 10;
        private static readonly Collection<string> highlight =
            new Collection<string>();
        private static readonly ArrayList highlightHistory =
            new ArrayList();
        private static readonly Collection<string> highlights =
            new Collection<string>();
        private static bool highShowActive;
        private static bool highShowBalloon = true;
        private static String highlightSound = String.Empty;
        private static readonly Dictionary<string, List<string>> history =
            new Dictionary<string, List<string>>();
        private static readonly Collection<string> highlightIgnoreList =
            new Collection<string>();
        private static String identNick = "ZensaLix";
        private static int identPort = 113;
        private static String identSys = "UNIX";
        private static readonly Collection<string> ignoreList =
            new Collection<string>();
        private static bool keepOpen;
        private static bool logChannels;
        private static String cpuCache = "0";
        private static String lastCheck = String.Empty;
        private static String lastCmd = String.Empty;
        private static String lastCmdCheck = String.Empty;
        private static String lastNick = String.Empty;
        private static readonly Dictionary<string, DateTime> lastWhois =
            new Dictionary<string, DateTime>();
        private static String linksBrowser = String.Empty;
        /// <summary>
        /// The default ends with a directory separator, and CONF_logfolder replaces the whole path
        /// as written.
        /// </summary>
        private static String logFolder = Application.StartupPath +
            Path.DirectorySeparatorChar + "Logs" + Path.DirectorySeparatorChar;
        private static bool logMakeFolder;
        private static bool logPrivate;
        private static bool logServers;
        private static bool logStripMirc = true;
        private static bool logUseTimestamp;
        /// <summary>
        /// CONF_logtimestamp rewrites the exact value [%Y-%M-%D %h:%m:%s] to this default form
        /// before storing it. Any other value is stored unchanged.
        /// </summary>
        private static String logTimeFormat = "[%yy-%mm-%dd %hh:%ii:%ss]";
        private static String rtfColors = String.Empty;
        private static int maxHistory = 10;
        private static String messageFont = "Verdana";
        private static int messageFontSize = 8;
        private static bool mediaPlayerDetected;
        private static String nick = "Nick";
        private static String alternateNick = "Nick_";
        private static String userNick = "UserNick";
        private static String realName = "RealName";
        private static bool minimizeToTray;
        private static bool minimizeOnClose;
        private static bool multiSelectUserList;
        private static int myMediaPlayer;
        private static bool openLinksDefault = true;
        private static bool onlyOneCopy;
        private static bool openWindowOnMsg;
        private static bool openWindowOnPriv = true;
        private static bool playSound1;
        private static bool playSound2;
        private static bool playSound3;
        private static String prefixCtcp = ">";
        /// <summary>
        /// The doubled backslashes put literal \b and \b0 text into these strings. These are the
        /// RTF bold on and off control words, the same markup language as the message box text
        /// rebuilt at the end of LoadConfig.
        /// </summary>
        private static String prefixEmote = "\\b * $user\\b0 ";
        private static String prefixSys = "*";
        private static String prefixUser = "\\b <$user>\\b0 ";
        /// <summary>
        /// This default is used until CONF_prefixuser is read. That case rebuilds the pattern from
        /// prefixUser and keeps a named group 'name' for the nick.
        /// </summary>
        private static String nickRegex = "<?<name>.*>";
        private static long prevBandwidthDown;
        private static long prevBandwidthTime;
        private static long prevBandwidthUp;
        private static bool rejoinKick;
        private static int restoreChanLogNum = 10;
        private static bool restoreChanLog;
        private static int restoreLogNum = 10;
        private static bool restoreLog;
        private static readonly Dictionary<string, string> savedWindows =
            new Dictionary<string, string>();
        private static bool saveChannels;
        private static bool saveMainWindow = true;
        private static String searchEngine = "google";
        private static bool sendToTrayOnExit;
        private static readonly Collection<string> serverHistory =
            new Collection<string>();
        private static bool showChannelListStart = true;
        private static bool showChannelList = true;
        private static bool showDockBar = true;
        private static bool showQuickConnect = true;
        private static bool showSidebar;
        private static bool showStatusBar = true;
        private static bool showTopic = true;
        private static bool showToolBar = true;
        private static bool showSoundStatus;
        private static bool showUserlist = true;
        private static bool sidebarChanFollow;
        private static bool sidebarDrawIcons = true;
        private static String sidebarFont = "Microsoft Sans Serif";
        private static int sidebarFontSize = 8;
        private static bool sidebarShowUserlist = true;
        private static bool sidebarYouFollow = true;
        private static int sideBarwc;
        private static int sideBarwco;
        private static int sideBarwho;
        private static int sideBarwn;
        private static int sideBarwp;
        private static int sideBarwpr;
        /// <summary>
        /// The only sideBarw* field with a non-zero default. Each one is read from the
        /// CONF_sidebarfontw* key with the same suffix.
        /// </summary>
        private static int sideBarws = 1;
        private static int sideBarwt;
        private static int sideBarwv;
        private static int sideBarwy;
        /// <summary>
        /// Read with 0L as the second argument of Tools.ConvertToLong. CONF_version instead passes
        /// currentVersion's own value.
        /// </summary>
        private static long skipThisVersion;
        private static bool sortFoldersByDate;
        private static bool startMaximized;
        private static bool stripMirc;
        private static bool stripSidebarPrefix;
        private static bool stripUserPrefix;
        private static readonly Dictionary<string, string> sysinfoTriggers =
            new Dictionary<string, string>();
        /// <summary>
        /// CONF_tabcheck only overwrites keys that are already in this dictionary and never adds
        /// new ones. Entries must be placed here before LoadConfig for those config values to have
        /// any effect.
        /// </summary>
        private static readonly Dictionary<int, bool> tabCheck =
            new Dictionary<int, bool>();
        private static String timeFormat = "[%hh:%ii:%ss]";
        /// <summary>
        /// Environment.GetEnvironmentVariable returns null when the Temp variable is not set, so
        /// this can start as null.
        /// </summary>
        private static String tmpFolder =
            Environment.GetEnvironmentVariable("Temp");
        private static bool toolBarHistory = true;
        private static bool useAutoComplete = true;
        private static bool useHighlight = true;
        private static bool useIdent = true;
        private static bool useMargin = true;
        private static bool useNickColors;
        private static bool useNumFlash = true;
        private static bool useRandomNowPlaying;
        private static bool useRandomQuitMessage;
        private static String userListFont = "Verdana";
        private static int userListFontSize = 8;
        /// <summary>
        /// Each is read from the CONF_userlistpre* key ending in the same letter: CONF_userlistprew
        /// fills userListW, CONF_userlistpreh fills userListH, and so on.
        /// </summary>
        private static int userListH;
        private static int userListO;
        private static int userlistSort;
        private static int userListU;
        private static int userListV;
        private static int userListW;
        private static int userListY;
        private static bool userListYouFollow = true;
        private static bool useStatusClicks;
        private static bool useTimestamp = true;
        private static bool useTransparency;
        private static bool useTrayIcon;
        /// <summary>
        /// These paths are built from the Program Files folder. CONF_winamppath and CONF_winampm3u
        /// replace two of them. winampRealPath is never read from config.ini in this class, and it
        /// is the path DetectMediaPlayer checks.
        /// </summary>
        private static String winampM3U = Environment.GetFolderPath(
            Environment.SpecialFolder.ProgramFiles) + "\\Winamp\\Winamp.m3u";
        private static String winampMessage1 = "is bouncing to '\u0002%song\u0002'";
        private static String winampMessage2 = "is dancing for \u0002%user\u0002 to '\u0002%song\u0002'";
        private static String winampName = "Winamp v1.x";
        private static String winampPath = Environment.GetFolderPath(
            Environment.SpecialFolder.ProgramFiles) + "\\Winamp\\Winamp.exe";
        private static int winampPlaylistMax = 20;
        private static String winampRealPath = Environment.GetFolderPath(
            Environment.SpecialFolder.ProgramFiles) + "\\Winamp\\Winamp.exe";
        private static bool winampStyle1 = true;
        private static bool winampStyle2 = true;
        private static bool whoisOnHighlight;
        private static bool whoisOnPrivMessage;
        private static bool autoRawlog;
        /// <summary>
        /// Starts as Language.Users followed by ' Desc'. CONF_channellistSort assigns this field
        /// directly. The ChannelListSort setter also writes the key back to config.ini.
        /// </summary>
        private static String channelListSort = Language.Users + " Desc";
        /// <summary>
        /// Stays Encoding.Default until CONF_defaultenc names a code page. On a reload, the new
        /// encoding is also given to servers with an empty ConnectString.
        /// </summary>
        private static Encoding defaultEncoding = Encoding.Default;

        public static string NickRegex {
            get { return Options.nickRegex; }
            set { Options.nickRegex = value; }
        }

        public static bool AutoRawlog {
            get { return Options.autoRawlog; }
            set { Options.autoRawlog = value; }
        }

        public static Encoding DefaultEncoding {
            get { return defaultEncoding; }
            set { defaultEncoding = value; }
        }
        #endregion

        /// <summary>
        /// Must be set before LoadConfig, ToggleOption with reload, MetaDetectMediaPlayer or
        /// DetectMediaPlayer runs, since each dereferences the form without checking.
        /// </summary>
        public static MainForm MainForm {
            get { return mainForm; }
            set { mainForm = value; }
        }

        /// <summary>
        /// Returns the live Hashtable itself, so callers that change entries change the palette
        /// LoadConfig reads. RtfColors is rebuilt from it only at the next LoadConfig.
        /// </summary>
        public static Hashtable Colors {
            get { return colors; }
        }

        public static long BandwidthDown {
            get { return bandwidthDown; }
            set { bandwidthDown = value; }
        }

        public static long BandwidthUp {
            get { return bandwidthUp; }
            set { bandwidthUp = value; }
        }

        /// <summary>
        /// The live dictionary that LoadCmds clears and refills. Each value keeps the leading space
        /// it had in commands.ini.
        /// </summary>
        public static Dictionary<string, string> UserCommands {
            get { return userCommands; }
        }

        public static String DccPath {
            get { return dccPath; }
            set { dccPath = value; }
        }

        public static bool FocusNewWindows {
            get { return focusNewWindows; }
            set { focusNewWindows = value; }
        }

        public static bool UseTimestamp {
            get { return useTimestamp; }
            set { useTimestamp = value; }
        }

        public static String TimeFormat {
            get { return timeFormat; }
            set { timeFormat = value; }
        }


        public static int UserListFontSize {
            get { return userListFontSize; }
            set { userListFontSize = value; }
        }

        public static String UserListFont {
            get { return userListFont; }
            set { userListFont = value; }
        }

        public static String Nick {
            get { return nick; }
            set { nick = value; }
        }

        public static String AlternateNick {
            get { return alternateNick; }
            set { alternateNick = value; }
        }

        public static String UserNick {
            get { return userNick; }
            set { userNick = value; }
        }

        public static String RealName {
            get { return realName; }
            set { realName = value; }
        }

        public static bool AutoRetry {
            get { return autoRetry; }
            set { autoRetry = value; }
        }

        public static int AutoRetrys {
            get { return autoRetrys; }
            set { autoRetrys = value; }
        }

        public static int AutoRetryTime {
            get { return autoRetryTime; }
            set { autoRetryTime = value; }
        }

        public static bool AutoReconnect {
            get { return autoReconnect; }
            set { autoReconnect = value; }
        }

        public static String ExternalIp {
            get { return externalIp; }
            set { externalIp = value; }
        }

        public static bool SaveChannels {
            get { return saveChannels; }
            set { saveChannels = value; }
        }

        public static Dictionary<string, string> SavedWindows {
            get { return savedWindows; }
        }

        public static String WinampName {
            get { return winampName; }
            set { winampName = value; }
        }

        public static String WinampPath {
            get { return winampPath; }
            set { winampPath = value; }
        }

        public static Dictionary<string, string> ChannelPasswords {
            get { return channelPasswords; }
        }

        public static bool SidebarDrawIcons {
            get { return sidebarDrawIcons; }
            set { sidebarDrawIcons = value; }
        }

        public static bool LogChannels {
            get { return logChannels; }
            set { logChannels = value; }
        }

        public static int DccTimeout {
            get { return dccTimeout; }
            set { dccTimeout = value; }
        }

        public static bool LogStripMirc {
            get { return logStripMirc; }
            set { logStripMirc = value; }
        }

        /// <summary>
        /// Holds command names, including the user command names LoadCmds adds. Each reload removes
        /// the previous user names and appends the new ones at the end, so their positions change.
        /// </summary>
        public static Collection<string> Commands {
            get { return commands; }
        }

        public static bool LogPrivate {
            get { return logPrivate; }
            set { logPrivate = value; }
        }

        public static Dictionary<string, List<string>> History {
            get { return history; }
        }

        public static String WinampM3U {
            get { return winampM3U; }
            set { winampM3U = value; }
        }

        public static String TmpFolder {
            get { return tmpFolder; }
            set { tmpFolder = value; }
        }

        public static int UserListH {
            get { return userListH; }
            set { userListH = value; }
        }

        public static int UserListO {
            get { return userListO; }
            set { userListO = value; }
        }

        public static int UserlistSort {
            get { return userlistSort; }
            set { userlistSort = value; }
        }

        public static int UserListU {
            get { return userListU; }
            set { userListU = value; }
        }

        public static int UserListV {
            get { return userListV; }
            set { userListV = value; }
        }

        public static int UserListW {
            get { return userListW; }
            set { userListW = value; }
        }

        public static int UserListY {
            get { return userListY; }
            set { userListY = value; }
        }

        public static bool UserListYouFollow {
            get { return userListYouFollow; }
            set { userListYouFollow = value; }
        }

        public static bool LogServers {
            get { return logServers; }
            set { logServers = value; }
        }

        public static bool SidebarShowUserlist {
            get { return sidebarShowUserlist; }
            set { sidebarShowUserlist = value; }
        }

        public static bool StripUserPrefix {
            get { return stripUserPrefix; }
            set { stripUserPrefix = value; }
        }

        public static bool UseNickColors {
            get { return useNickColors; }
            set { useNickColors = value; }
        }

        public static String SidebarFont {
            get { return sidebarFont; }
            set { sidebarFont = value; }
        }

        public static int SidebarFontSize {
            get { return sidebarFontSize; }
            set { sidebarFontSize = value; }
        }

        public static int SideBarwc {
            get { return sideBarwc; }
            set { sideBarwc = value; }
        }

        public static int SideBarwco {
            get { return sideBarwco; }
            set { sideBarwco = value; }
        }

        public static int SideBarwho {
            get { return sideBarwho; }
            set { sideBarwho = value; }
        }

        public static int SideBarwn {
            get { return sideBarwn; }
            set { sideBarwn = value; }
        }

        public static int SideBarwpr {
            get { return sideBarwpr; }
            set { sideBarwpr = value; }
        }

        public static int SideBarwp {
            get { return sideBarwp; }
            set { sideBarwp = value; }
        }

        public static int SideBarws {
            get { return sideBarws; }
            set { sideBarws = value; }
        }

        public static int SideBarwt {
            get { return sideBarwt; }
            set { sideBarwt = value; }
        }

        public static int SideBarwv {
            get { return sideBarwv; }
            set { sideBarwv = value; }
        }

        public static int SideBarwy {
            get { return sideBarwy; }
            set { sideBarwy = value; }
        }

        public static Image ChannelBackgroundImage {
            get { return channelBackgroundImage; }
            set { channelBackgroundImage = value; }
        }

        public static ImageLayout ChannelBackgroundLayout {
            get { return channelBackgroundLayout; }
            set { channelBackgroundLayout = value; }
        }

        public static String MessageFont {
            get { return messageFont; }
            set { messageFont = value; }
        }

        public static int MessageFontSize {
            get { return messageFontSize; }
            set { messageFontSize = value; }
        }

        public static int MyMediaPlayer {
            get { return myMediaPlayer; }
            set { myMediaPlayer = value; }
        }

        public static bool ShowUserlist {
            get { return showUserlist; }
            set { showUserlist = value; }
        }

        public static bool ShowTopic {
            get { return showTopic; }
            set { showTopic = value; }
        }

        public static String PrefixCtcp {
            get { return prefixCtcp; }
            set { prefixCtcp = value; }
        }

        public static String PrefixEmote {
            get { return prefixEmote; }
            set { prefixEmote = value; }
        }

        public static String PrefixSys {
            get { return prefixSys; }
            set { prefixSys = value; }
        }

        public static String PrefixUser {
            get { return prefixUser; }
            set { prefixUser = value; }
        }

        public static bool UseHighlight {
            get { return useHighlight; }
            set { useHighlight = value; }
        }

        public static Collection<string> Highlight {
            get { return highlight; }
        }

        public static bool StripSidebarPrefix {
            get { return stripSidebarPrefix; }
            set { stripSidebarPrefix = value; }
        }

        public static bool SidebarYouFollow {
            get { return sidebarYouFollow; }
            set { sidebarYouFollow = value; }
        }

        public static bool FlashWhole {
            get { return flashWhole; }
            set { flashWhole = value; }
        }

        public static int DccStartPort {
            get { return dccStartPort; }
            set { dccStartPort = value; }
        }

        public static int DccEndPort {
            get { return dccEndPort; }
            set { dccEndPort = value; }
        }

        public static bool ShowStatusBar {
            get { return showStatusBar; }
            set { showStatusBar = value; }
        }

        public static String Dockside {
            get { return dockside; }
            set { dockside = value; }
        }

        public static ArrayList HighlightHistory {
            get { return highlightHistory; }
        }

        public static bool UseStatusClicks {
            get { return useStatusClicks; }
            set { useStatusClicks = value; }
        }

        public static bool BlockSound {
            get { return blockSound; }
            set { blockSound = value; }
        }

        public static String CpuCache {
            get { return cpuCache; }
            set { cpuCache = value; }
        }

        public static bool SidebarChanFollow {
            get { return sidebarChanFollow; }
            set { sidebarChanFollow = value; }
        }

        public static bool UseMargin {
            get { return useMargin; }
            set { useMargin = value; }
        }

        public static String WinampRealPath {
            get { return winampRealPath; }
            set { winampRealPath = value; }
        }

        public static Collection<string> ServerHistory {
            get { return serverHistory; }
        }

        public static bool StripMirc {
            get { return stripMirc; }
            set { stripMirc = value; }
        }

        public static bool ShowChannelListStart {
            get { return showChannelListStart; }
            set { showChannelListStart = value; }
        }

        public static long BandwidthSpeed {
            get { return bandwidthSpeed; }
            set { bandwidthSpeed = value; }
        }

        public static String NetworkAdaptor {
            get { return networkAdaptor; }
            set { networkAdaptor = value; }
        }

        public static bool StartMaximized {
            get { return startMaximized; }
            set { startMaximized = value; }
        }

        public static bool ToolBarHistory {
            get { return toolBarHistory; }
            set { toolBarHistory = value; }
        }

        public static int WinampPlaylistMax {
            get { return winampPlaylistMax; }
            set { winampPlaylistMax = value; }
        }

        public static bool AutoConnect {
            get { return autoConnect; }
            set { autoConnect = value; }
        }

        public static bool RestoreLog {
            get { return restoreLog; }
            set { restoreLog = value; }
        }

        public static bool FirstLoad {
            get { return firstLoad; }
            set { firstLoad = value; }
        }

        public static bool RestoreChanLog {
            get { return restoreChanLog; }
            set { restoreChanLog = value; }
        }

        public static bool SortFoldersByDate {
            get { return sortFoldersByDate; }
            set { sortFoldersByDate = value; }
        }

        public static String LogFolder {
            get { return logFolder; }
            set { logFolder = value; }
        }

        public static bool LogMakeFolder {
            get { return logMakeFolder; }
            set { logMakeFolder = value; }
        }

        public static int RestoreLogNum {
            get { return restoreLogNum; }
            set { restoreLogNum = value; }
        }

        public static int RestoreChanLogNum {
            get { return restoreChanLogNum; }
            set { restoreChanLogNum = value; }
        }

        public static String SearchEngine {
            get { return searchEngine; }
            set { searchEngine = value; }
        }

        public static bool ShowChannelList {
            get { return showChannelList; }
            set { showChannelList = value; }
        }

        public static bool PlaySound1 {
            get { return playSound1; }
            set { playSound1 = value; }
        }

        public static bool PlaySound2 {
            get { return playSound2; }
            set { playSound2 = value; }
        }

        public static bool PlaySound3 {
            get { return playSound3; }
            set { playSound3 = value; }
        }

        public static bool HighShowActive {
            get { return highShowActive; }
            set { highShowActive = value; }
        }

        public static Collection<string> Highlights {
            get { return highlights; }
        }

        public static bool HighShowBalloon {
            get { return highShowBalloon; }
            set { highShowBalloon = value; }
        }

        public static int BallonTextLength {
            get { return ballonTextLength; }
            set { ballonTextLength = value; }
        }

        public static bool HighFlash1 {
            get { return highFlash1; }
            set { highFlash1 = value; }
        }

        public static bool HighFlash2 {
            get { return highFlash2; }
            set { highFlash2 = value; }
        }

        public static bool HighFlash3 {
            get { return highFlash3; }
            set { highFlash3 = value; }
        }

        public static long SkipThisVersion {
            get { return skipThisVersion; }
            set { skipThisVersion = value; }
        }

        public static Dictionary<string, DateTime> LastWhois {
            get { return lastWhois; }
        }

        public static String BalloonText {
            get { return balloonText; }
            set { balloonText = value; }
        }

        public static bool WhoisOnHighlight {
            get { return whoisOnHighlight; }
            set { whoisOnHighlight = value; }
        }

        public static bool LogUseTimestamp {
            get { return logUseTimestamp; }
            set { logUseTimestamp = value; }
        }

        public static String LogTimeFormat {
            get { return logTimeFormat; }
            set { logTimeFormat = value; }
        }

        public static bool OpenLinksDefault {
            get { return openLinksDefault; }
            set { openLinksDefault = value; }
        }

        public static String LinksBrowser {
            get { return linksBrowser; }
            set { linksBrowser = value; }
        }

        public static bool AutoBetaUpdate {
            get { return autoBetaUpdate; }
            set { autoBetaUpdate = value; }
        }

        public static bool AutoUpdate {
            get { return autoUpdate; }
            set { autoUpdate = value; }
        }

        public static bool MediaPlayerDetected {
            get { return mediaPlayerDetected; }
            set { mediaPlayerDetected = value; }
        }

        public static bool MinimizeOnClose {
            get { return minimizeOnClose; }
            set { minimizeOnClose = value; }
        }

        public static bool AskOnClose {
            get { return askOnClose; }
            set { askOnClose = value; }
        }

        public static Collection<string> HighlightIgnoreList {
            get { return highlightIgnoreList; }
        }

        public static String ChannelString {
            get { return channelString; }
            set { channelString = value; }
        }

        public static String ServerString {
            get { return serverString; }
            set { serverString = value; }
        }

        public static String PrivString {
            get { return privString; }
            set { privString = value; }
        }

        public static String DefaultPartMsg {
            get { return defaultPartMsg; }
            set { defaultPartMsg = value; }
        }

        public static bool AutoSetFocus {
            get { return autoSetFocus; }
            set { autoSetFocus = value; }
        }

        public static bool AutoCopyClipboard {
            get { return autoCopyClipboard; }
            set { autoCopyClipboard = value; }
        }

        public static String FirstMessage {
            get { return firstMessage; }
            set { firstMessage = value; }
        }

        public static bool MultiSelectUserList {
            get { return multiSelectUserList; }
            set { multiSelectUserList = value; }
        }

        public static bool ShowQuickConnect {
            get { return showQuickConnect; }
            set { showQuickConnect = value; }
        }

        public static bool DisableCtcp {
            get { return disableCtcp; }
            set { disableCtcp = value; }
        }

        public static int WindowSortOrder {
            get { return windowSortOrder; }
            set { windowSortOrder = value; }
        }

        public static String RtfColors {
            get { return rtfColors; }
            set { rtfColors = value; }
        }

        public static bool AutoStartDcc {
            get { return autoStartDcc; }
            set { autoStartDcc = value; }
        }

        public static Collection<string> DccHosts {
            get { return dccHosts; }
        }

        public static Dictionary<int, bool> TabCheck {
            get { return tabCheck; }
        }

        public static bool AutoOpenServerList {
            get { return autoOpenServerList; }
            set { autoOpenServerList = value; }
        }

        public static Collection<string> IgnoreList {
            get { return ignoreList; }
        }

        public static bool OpenWindowOnPriv {
            get { return openWindowOnPriv; }
            set { openWindowOnPriv = value; }
        }

        public static bool OpenWindowOnMsg {
            get { return openWindowOnMsg; }
            set { openWindowOnMsg = value; }
        }

        public static bool OnlyOneCopy {
            get { return onlyOneCopy; }
            set { onlyOneCopy = value; }
        }

        public static bool WhoisOnPrivMessage {
            get { return whoisOnPrivMessage; }
            set { whoisOnPrivMessage = value; }
        }

        public static int MaxHistory {
            get { return maxHistory; }
            set { maxHistory = value; }
        }

        public static bool MinimizeToTray {
            get { return minimizeToTray; }
            set { minimizeToTray = value; }
        }

        public static bool AnimateIcon {
            get { return animateIcon; }
            set { animateIcon = value; }
        }

        public static bool AskForCloseApp {
            get { return askForCloseApp; }
            set { askForCloseApp = value; }
        }

        public static bool AskForDisconnect {
            get { return askForDisconnect; }
            set { askForDisconnect = value; }
        }

        public static String AutoCompleteSuffix {
            get { return autoCompleteSuffix; }
            set { autoCompleteSuffix = value; }
        }

        public static String FirstWordSuffix {
            get { return firstWordSuffix; }
            set { firstWordSuffix = value; }
        }

        public static bool AutoDcc {
            get { return autoDcc; }
            set { autoDcc = value; }
        }

        public static bool AutoGetExip {
            get { return autoGetExip; }
            set { autoGetExip = value; }
        }

        public static bool AutoHighWin {
            get { return autoHighWin; }
            set { autoHighWin = value; }
        }

        public static bool AutoJoinInvite {
            get { return autoJoinInvite; }
            set { autoJoinInvite = value; }
        }

        public static long BandwidthFrequency {
            get { return bandwidthFrequency; }
            set { bandwidthFrequency = value; }
        }

        public static String DefaultBanType {
            get { return defaultBanType; }
            set { defaultBanType = value; }
        }

        public static String DefaultQuitMsg {
            get { return defaultQuitMsg; }
            set { defaultQuitMsg = value; }
        }

        public static String IdentNick {
            get { return identNick; }
            set { identNick = value; }
        }

        public static String IdentSys {
            get { return identSys; }
            set { identSys = value; }
        }

        public static bool KeepOpen {
            get { return keepOpen; }
            set { keepOpen = value; }
        }

        public static String LastCheck {
            get { return lastCheck; }
            set { lastCheck = value; }
        }

        public static String LastCmd {
            get { return lastCmd; }
            set { lastCmd = value; }
        }

        public static String LastCmdCheck {
            get { return lastCmdCheck; }
            set { lastCmdCheck = value; }
        }

        public static String LastNick {
            get { return lastNick; }
            set { lastNick = value; }
        }

        public static bool RejoinKick {
            get { return rejoinKick; }
            set { rejoinKick = value; }
        }

        public static bool SaveMainWindow {
            get { return saveMainWindow; }
            set { saveMainWindow = value; }
        }

        public static bool SendToTrayOnExit {
            get { return sendToTrayOnExit; }
            set { sendToTrayOnExit = value; }
        }

        public static bool UseAutoComplete {
            get { return useAutoComplete; }
            set { useAutoComplete = value; }
        }

        public static bool UseIdent {
            get { return useIdent; }
            set { useIdent = value; }
        }

        public static bool UseNumFlash {
            get { return useNumFlash; }
            set { useNumFlash = value; }
        }

        public static bool UseRandomNowPlaying {
            get { return useRandomNowPlaying; }
            set { useRandomNowPlaying = value; }
        }

        public static bool UseRandomQuitMessage {
            get { return useRandomQuitMessage; }
            set { useRandomQuitMessage = value; }
        }

        public static String WinampMessage1 {
            get { return winampMessage1; }
            set { winampMessage1 = value; }
        }

        public static String WinampMessage2 {
            get { return winampMessage2; }
            set { winampMessage2 = value; }
        }

        public static bool WinampStyle1 {
            get { return winampStyle1; }
            set { winampStyle1 = value; }
        }

        public static bool WinampStyle2 {
            get { return winampStyle2; }
            set { winampStyle2 = value; }
        }

        public static bool ShowDockBar {
            get { return showDockBar; }
            set { showDockBar = value; }
        }

        public static bool ShowSidebar {
            get { return showSidebar; }
            set { showSidebar = value; }
        }

        public static bool ShowToolBar {
            get { return showToolBar; }
            set { showToolBar = value; }
        }

        /// <summary>
        /// Public, so lines can be placed here before LoadConfig. When it is not empty, LoadConfig
        /// parses these lines instead of reading config.ini, then clears them.
        /// </summary>
        public static Collection<string> FirstRunOptions {
            get { return firstRunOptions; }
        }

        public static String HighlightSound {
            get { return highlightSound; }
            set { highlightSound = value; }
        }

        public static int HighFlashTime {
            get { return highFlashTime; }
            set { highFlashTime = value; }
        }

        public static bool UseTrayIcon {
            get { return useTrayIcon; }
            set { useTrayIcon = value; }
        }

        public static Dictionary<string, string> SysinfoTriggers {
            get { return sysinfoTriggers; }
        }

        public static long PrevBandwidthDown {
            get { return prevBandwidthDown; }
            set { prevBandwidthDown = value; }
        }

        public static long PrevBandwidthTime {
            get { return prevBandwidthTime; }
            set { prevBandwidthTime = value; }
        }

        public static long PrevBandwidthUp {
            get { return prevBandwidthUp; }
            set { prevBandwidthUp = value; }
        }

        public static bool FirstRunBandwidth {
            get { return firstRunBandwidth; }
            set { firstRunBandwidth = value; }
        }

        public static int IdentPort {
            get { return identPort; }
            set { identPort = value; }
        }

        public static bool UseTransparency {
            get { return useTransparency; }
            set { useTransparency = value; }
        }

        /// <summary>
        /// Unlike the other setters, this one saves straight away. ToggleOption takes LockObject
        /// and rewrites the whole of config.ini on every assignment, and shows a message box if the
        /// write fails.
        /// </summary>
        public static String ChannelListSort {
            get { return channelListSort; }
            set {
                channelListSort = value;
                ToggleOption("CONF_channellistSort", value, String.Empty, String.Empty);
            }
        }

        #region Method: LoadConfig
        /// <summary>
        /// Reloads commands.ini and config.ini into these fields and onto the main form. The first
        /// run mostly records values and lets RestoreScreenOptions lay out an MDI form. Later runs
        /// also re-apply toolbars, titles, colours, fonts and sidebar state to windows that are
        /// already open. Parsing stops at the first exception, which is reported through
        /// GUI.BugReports.
        /// </summary>
        public static void LoadConfig() {
            // Commands load first, whether or not config.ini exists. LoadCmds returns without
            // error when commands.ini is missing.
            LoadCmds();
            // Without config.ini, only the else branch's channel bar placement runs. The shared
            // tail still adds the other bars and starts update checks using the field defaults.
            if(File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "config.ini")) {
                // Cleared before parsing because the default branch adds CONF_dcchosts_* values
                // one line at a time.
                DccHosts.Clear();
                // Kept locally and applied after the loop, so the channel bar is placed once. If
                // CONF_dockbar appears several times, the last value wins.
                var dockBarPos = "top";
                // Reused for every line: [0] holds the key and [1] the value. The catch block
                // reads [0] to report which key was being handled when the exception was thrown.
                var sArray = new string[2];
                // The user list font name and size from before parsing. They are compared
                // afterwards to decide whether open user lists are refilled or only redrawn.
                var fontNameListTemp = userListFont;
                var fontSizeListTemp = userListFontSize;
                // Only the read into FirstRunOptions is locked. Parsing below works on the
                // buffered lines, so a ToggleOption rewrite during parsing does not affect this
                // load.
                lock(LockObject) {
                    // If lines were already placed in FirstRunOptions, the file is not read at
                    // all, and those lines are parsed instead.
                    if(FirstRunOptions.Count == 0) {
                        using(
                            var objReader =
                                new StreamReader(MainForm.ConfDir +
                                Path.DirectorySeparatorChar + "config.ini")) {
                            // Peek returns -1 only at the end of the stream, so every line is
                            // buffered, including blank ones. Blank lines fall out later because
                            // they contain no '='.
                            while(objReader.Peek() >= 0) {
                                var strReadLine = objReader.ReadLine();
                                FirstRunOptions.Add(strReadLine);
                            }
                        }
                    }
                }
                // The whole loop is inside one try, so the first exception ends parsing. Later
                // lines are not applied, but values already set in earlier iterations stay.
                try {
                    for(var i = 0; i < FirstRunOptions.Count; i++) {
                        var strReadLine = FirstRunOptions[i];
                        // Only the first '=' separates key from value, so a value may itself
                        // contain '='. Example: 'CONF_quitmsg=a=b' gives key 'CONF_quitmsg' and
                        // value 'a=b'. Lines without any '=' are skipped.
                        var longLine = strReadLine.IndexOf("=");
                        if(longLine > -1) {
                            sArray[0] = strReadLine.Substring(0, longLine);
                            // Step past the '=' so the value starts at the next character. A line
                            // ending in '=' gives an empty string, never null.
                            longLine += 1;
                            sArray[1] = strReadLine.Substring(longLine,
                                strReadLine.Length - longLine);
                            #region Config Options
                            // Switch for setting any options from the config file.
                            switch(sArray[0]) {
                                case "CONF_quickconnect":
                                    // Boolean keys are compared with 'true' case-insensitively,
                                    // since the third argument of String.Compare is true. 'TRUE'
                                    // counts, but any other text, including an empty value, means
                                    // false.
                                    ShowQuickConnect = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    // On the first load only, hiding quick connect on a form that
                                    // is not yet an MDI container switches it to MDI. On reloads
                                    // only the flag changes.
                                    if(firstLoad&&!ShowQuickConnect &&
                                        !mainForm.IsMdiContainer) {
                                        mainForm.SwitchToMdi();
                                    }
                                    break;
                                case "CONF_usetimestamp":
                                    useTimestamp = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_font":
                                    // The last space-separated word is the size and the words
                                    // before it form the name. Example: 'Courier New 10' gives
                                    // name 'Courier New' and size 10. A one-word value leaves the
                                    // name empty and passes that word to Tools.ToInt, with 8 as
                                    // the second argument.
                                    messageFont = String.Empty;
                                    var fontSplit = sArray[1].Split(' ');
                                    var fSize = Tools.ToInt(
                                        fontSplit[fontSplit.Length - 1], 8);
                                    for(var x = 0; x < fontSplit.Length - 1; x++) {
                                        messageFont += fontSplit[x] + " ";
                                    }
                                    messageFont = messageFont.Trim();
                                    messageFontSize = fSize;
                                    break;
                                case "CONF_timestamp":
                                    // Only the exact text [%h:%m:%s] is rewritten to the default
                                    // [%hh:%ii:%ss]. Any other format is stored as written.
                                    if(sArray[1] == "[%h:%m:%s]") sArray[1] = "[%hh:%ii:%ss]";
                                    timeFormat = sArray[1];
                                    break;
                                case "CONF_stripmirc":
                                    stripMirc = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_winampmsg1":
                                    WinampMessage1 = sArray[1];
                                    break;
                                case "CONF_winampmsg2":
                                    WinampMessage2 =
                                        sArray[1];
                                    break;
                                case "CONF_winampouttype1":
                                    WinampStyle1 = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_winampouttype2":
                                    WinampStyle2 = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_winamppath":
                                    winampPath = sArray[1];
                                    break;
                                case "CONF_winampm3u":
                                    winampM3U = sArray[1];
                                    break;
                                case "CONF_winampplmax":
                                    winampPlaylistMax = Tools.ToInt(
                                        sArray[1], winampPlaylistMax);
                                    break;
                                case "CONF_mediaplayer":
                                    // Players 0, 7, 8 and 9 hide the media separator, menu item 17
                                    // and toolbar buttons Tsb10 to Tsb15. Any other number shows
                                    // them again.
                                    myMediaPlayer = Tools.ToInt(sArray[1], myMediaPlayer);
                                    if(myMediaPlayer == 0 || myMediaPlayer == 7 || myMediaPlayer == 8 || myMediaPlayer == 9) {
                                        mainForm.ToolStripSeparator9.Visible = false;
                                        mainForm.ToolStripMenuItem17.Visible = false;
                                        mainForm.ToolBar.Tsb10.Visible = false;
                                        mainForm.ToolBar.Tsb12.Visible = false;
                                        mainForm.ToolBar.Tsb13.Visible = false;
                                        mainForm.ToolBar.Tsb11.Visible = false;
                                        mainForm.ToolBar.Tsb14.Visible = false;
                                        mainForm.ToolBar.Tsb15.Visible = false;
                                        mainForm.ToolBar.Tsb11.Visible = false;
                                    }
                                    else {
                                        mainForm.ToolStripSeparator9.Visible = true;
                                        mainForm.ToolStripMenuItem17.Visible = true;
                                        mainForm.ToolBar.Tsb10.Visible = true;
                                        mainForm.ToolBar.Tsb12.Visible = true;
                                        mainForm.ToolBar.Tsb13.Visible = true;
                                        mainForm.ToolBar.Tsb11.Visible = true;
                                        mainForm.ToolBar.Tsb14.Visible = true;
                                        mainForm.ToolBar.Tsb15.Visible = true;
                                    }
                                    // The first load skips detection for each line. The tail of
                                    // LoadConfig calls MetaDetectMediaPlayer when both update
                                    // options are off. A reload runs detection for the new player
                                    // at once.
                                    if(firstLoad) break;
                                    MetaDetectMediaPlayer();
                                    break;
                                case "CONF_toolbar":
                                    ShowToolBar = String.Compare(sArray[1], "true", true) == 0;
                                    // The toolbar is toggled only on a reload and only while
                                    // Panel1 is hidden. Otherwise ShowToolBar is just stored. The
                                    // dock bar and status bar cases follow the same rule.
                                    if(firstLoad || mainForm.Panel1.Visible) break;
                                    mainForm.ToolBar.Toggle(ShowToolBar);
                                    break;
                                case "CONF_dockbarvis":
                                    ShowDockBar = String.Compare(sArray[1], "true", true) == 0;
                                    if(firstLoad || mainForm.Panel1.Visible) break;
                                    mainForm.ChannelBar.Toggle(ShowDockBar);
                                    break;
                                case "CONF_colors": {
                                        // '¦' separates colour entries and ',' separates red,
                                        // green and blue. Entry j goes to palette key j+1.
                                        // Example: '255,0,0¦0,0,255' sets key 1 to red and key 2
                                        // to blue. Entries without exactly three parts, or with a
                                        // part the code reads as -1, keep the old colour.
                                        var sSplit = sArray[1].Split('¦');
                                        for(var j = 0; j < sSplit.Length; j++) {
                                            var colourArray = sSplit[j].Split(',');
                                            if(colourArray.Length == 3) {
                                                var col1 = Tools.ToInt(colourArray[0], -1);
                                                var col2 = Tools.ToInt(colourArray[1], -1);
                                                var col3 = Tools.ToInt(colourArray[2], -1);
                                                // Color.FromArgb throws ArgumentException for a
                                                // component above 255. That exception ends parsing
                                                // through the catch below.
                                                if(col1 > -1 && col2 > -1 && col3 > -1) {
                                                    // Remove then Add replaces the entry. Hashtable.Add
                                                    // alone throws on a key that already exists, while
                                                    // Remove on a missing key does nothing.
                                                    Colors.Remove(j + 1);
                                                    Colors.Add(j + 1, Color.FromArgb(col1, col2, col3));
                                                }
                                            }
                                        }
                                        break;
                                    }
                                case "CONF_tabcheck": {
                                        // With exactly 11 entries, entries 0 and 1 go to keys 1
                                        // and 2, entries 2 and 9 are skipped, and each other entry
                                        // j goes to key j. So keys 3 to 8 and 10 come from the
                                        // entries with the same number, and key 9 is left as it
                                        // was. Any other count maps each entry j to key j+1.
                                        var splitChecks = sArray[1].Split('¦');
                                        if(splitChecks.Length == 11) {
                                            for(var j = 0; j < splitChecks.Length; j++) {
                                                switch(j) {
                                                    case 2:
                                                    case 9:
                                                        break;
                                                    default:
                                                        if(j == 0 || j == 1) {
                                                            // Only existing keys are written. Values for keys
                                                            // that TabCheck does not yet hold are dropped.
                                                            if(TabCheck.ContainsKey(j + 1)) {
                                                                TabCheck.Remove(j + 1);
                                                                TabCheck.Add(j + 1,
                                                                    String.Compare(
                                                                    splitChecks[j],
                                                                    "true", true) == 0);
                                                            }
                                                        }
                                                        else {
                                                            if(TabCheck.ContainsKey(j)) {
                                                                TabCheck.Remove(j);
                                                                TabCheck.Add(j,
                                                                    String.Compare(
                                                                    splitChecks[j],
                                                                    "true", true) == 0);
                                                            }
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                        else {
                                            for(var j = 0; j < splitChecks.Length; j++) {
                                                if(TabCheck.ContainsKey(j + 1)) {
                                                    TabCheck.Remove(j + 1);
                                                    TabCheck.Add(j + 1,
                                                        String.Compare(
                                                        splitChecks[j],
                                                        "true", true) == 0);
                                                }
                                            }
                                        }
                                        break;
                                    }
                                case "CONF_ircmaximized":
                                    startMaximized = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_openwinmsg":
                                    OpenWindowOnMsg = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_openwinpriv":
                                    OpenWindowOnPriv = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_showtopic":
                                    // The new value is compared with the old one before showTopic
                                    // is overwritten. ConvertTopic therefore runs only on a reload
                                    // where the setting actually changed.
                                    var topicChecked = String.Compare(sArray[1], "true", true) == 0;
                                    if(!firstLoad&&topicChecked != showTopic) {
                                        mainForm.WindowControl.ConvertTopic(topicChecked);
                                    }
                                    showTopic = topicChecked;
                                    break;
                                case "CONF_prefixsys":
                                    prefixSys = sArray[1];
                                    break;
                                case "CONF_prefixuser": {
                                        prefixUser = sArray[1];
                                        // Spaces are removed and the text passes through
                                        // Tools.StripMirc before escaping, so the resulting
                                        // pattern does not require the prefix's spaces.
                                        var u1 = Tools.StripMirc(prefixUser.Replace(" ", String.Empty), true, String.Empty);
                                        // The $ placeholders are changed to % ones before
                                        // Regex.Escape. Escape turns '$' into '\$', which would
                                        // leave a stray backslash in front of the replaced group,
                                        // while '%' passes through Escape unchanged.
                                        var u2 = u1.Replace("$user", "%user");
                                        var u3 = u2.Replace("$status", "%status");
                                        // Example, for a prefix Tools.StripMirc leaves as it is:
                                        // '<$status$user>' becomes '<%status%user>', Escape leaves
                                        // it alone, and the result is
                                        // '<(\~|\!|\@|\%|\+?)(?<name>.*)>'. The status group
                                        // matches one of ~ ! @ %, or an optional +, so it can also
                                        // match nothing.
                                        nickRegex = Regex.Escape(u3).Replace("%user", "(?<name>.*)").Replace("%status", "(\\~|\\!|\\@|\\%|\\+?)");
                                        break;
                                    }
                                case "CONF_prefixctcp":
                                    prefixCtcp = sArray[1];
                                    break;
                                case "CONF_prefixemote":
                                    prefixEmote = sArray[1];
                                    break;
                                case "CONF_usehighlight":
                                    useHighlight = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_flash1":
                                    highFlash1 = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_flash2":
                                    highFlash2 = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_flash3":
                                    highFlash3 = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_flashwhole":
                                    flashWhole = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_highflashtime":
                                    HighFlashTime = Tools.ToInt(sArray[1], HighFlashTime);
                                    break;
                                case "CONF_highlight": {
                                        // The list is cleared first, so the value replaces it
                                        // completely. Words are separated by '¦'. Entries that are
                                        // empty or only spaces are skipped, while kept words are
                                        // stored untrimmed.
                                        highlight.Clear();
                                        var lSplit = sArray[1].Split('¦');
                                        for(var j = 0; j < lSplit.Length; j++) {
                                            if(!String.IsNullOrEmpty(lSplit[j].Trim())) {
                                                highlight.Add(lSplit[j]);
                                            }
                                        }
                                        break;
                                    }
                                case "CONF_highwhois":
                                    whoisOnHighlight = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_privwhois":
                                    WhoisOnPrivMessage = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_highballoon":
                                    highShowBalloon = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_animateicon":
                                    AnimateIcon = String.Compare(
                                        sArray[1], "true", true) == 0;
                                     break;
                                case "CONF_balloonlength":
                                    ballonTextLength = Tools.ToInt(
                                        sArray[1], ballonTextLength);
                                    break;
                                case "CONF_balloontext":
                                    balloonText = sArray[1];
                                    break;
                                case "CONF_userlistmulti":
                                    multiSelectUserList = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_logfolder":
                                    logFolder = sArray[1];
                                    break;
                                case "CONF_logprivchat":
                                    logPrivate = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_logservers":
                                    logServers = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_logchannels":
                                    logChannels = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_logmakefolder":
                                    logMakeFolder = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_logusetimestamp":
                                    logUseTimestamp = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_logtimestamp":
                                    // Only the exact text [%Y-%M-%D %h:%m:%s] is rewritten to the
                                    // default form. Other formats are stored as written.
                                    if(sArray[1] == "[%Y-%M-%D %h:%m:%s]") sArray[1] = "[%yy-%mm-%dd %hh:%ii:%ss]";
                                    logTimeFormat = sArray[1];
                                    break;
                                case "CONF_logstripmirc":
                                    logStripMirc = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_splitlogsbydate":
                                    sortFoldersByDate = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_usetray":
                                    UseTrayIcon = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    // The tray icon follows the value at once, on the first load
                                    // as well as on reloads.
                                    mainForm.NotifyIcon1.Visible = UseTrayIcon;
                                    break;
                                case "CONF_sidebar": {
                                        var sTemp = String.Compare(
                                        sArray[1], "true", true) == 0;
                                        // Sidebar visibility is flipped rather than set, and only
                                        // when the value changes on a reload of an MDI form.
                                        // ShowSidebar itself is updated in every case.
                                        if(sTemp != ShowSidebar &&
                                            !firstLoad && mainForm.IsMdiContainer) {
                                            mainForm.Sidebar.Visible =
                                                !mainForm.Sidebar.Visible;
                                        }
                                        ShowSidebar = sTemp;
                                        break;
                                    }
                                case "CONF_sidebarw": {
                                        // The code treats -1 or less as unreadable. Because the
                                        // switch is inside the for loop, 'continue' moves on to
                                        // the next config line and leaves the width unchanged.
                                        var pX = Tools.ToInt(sArray[1], -1);
                                        if(pX <= -1) continue;
                                        mainForm.Sidebar.Width = pX;
                                        break;
                                    }
                                case "CONF_sidebardock":
                                    // Matched case-insensitively. An unknown value leaves the
                                    // current Dock unchanged, unlike CONF_bglayout, which falls
                                    // back to Stretch.
                                    switch(sArray[1].ToLower()) {
                                        case "bottom":
                                            mainForm.Sidebar.Dock = DockStyle.Bottom;
                                            break;
                                        case "top":
                                            mainForm.Sidebar.Dock = DockStyle.Top;
                                            break;
                                        case "left":
                                            mainForm.Sidebar.Dock = DockStyle.Left;
                                            break;
                                        case "right":
                                            mainForm.Sidebar.Dock = DockStyle.Right;
                                            break;
                                    }
                                    break;
                                case "CONF_minimizetray":
                                    MinimizeToTray = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_autoupdate":
                                    autoUpdate = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_betaupdate":
                                    autoBetaUpdate = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_autoinvite":
                                    AutoJoinInvite = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_alwaysontop": {
                                        var tempcheck = String.Compare(sArray[1], "true", true) == 0;
                                        // TopMost is assigned only when it differs, so loading an
                                        // unchanged value does not touch the form's setting.
                                        if(tempcheck != mainForm.TopMost) {
                                            mainForm.TopMost = tempcheck;
                                        }
                                        break;
                                    }
                                case "CONF_keepopen":
                                    KeepOpen = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_rejoinkick":
                                    RejoinKick = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_linksdefault":
                                    openLinksDefault = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_linksbrowser":
                                    linksBrowser = sArray[1];
                                    break;
                                case "CONF_nickcolors":
                                    useNickColors = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_useident":
                                    UseIdent = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_identnick":
                                    IdentNick = sArray[1];
                                    break;
                                case "CONF_identsys":
                                    IdentSys = sArray[1];
                                    break;
                                case "CONF_identport":
                                    IdentPort = Tools.ToInt(sArray[1], IdentPort);
                                    break;
                                case "CONF_autoreconnect":
                                    autoReconnect = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_retryafter":
                                    // These retry values reach servers that are already open only
                                    // through the loop after parsing, which copies them into each
                                    // server.
                                    autoRetryTime = Tools.ToInt(sArray[1], autoRetryTime);
                                    break;
                                case "CONF_autoretrytimes":
                                    autoRetrys = Tools.ToInt(sArray[1], autoRetrys);
                                    break;
                                case "CONF_autoretry":
                                    autoRetry = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_quitmsg":
                                    // Assigned through the property. GetQuitMessage falls back to
                                    // this value whenever it picks no random line.
                                    DefaultQuitMsg = sArray[1];
                                    break;
                                case "CONF_partmsg":
                                    defaultPartMsg = sArray[1];
                                    break;
                                case "CONF_defaultban":
                                    DefaultBanType = sArray[1];
                                    break;
                                case "CONF_dockbar":
                                    // Only recorded here. The channel bar is placed once after the
                                    // loop, using the last value seen.
                                    dockBarPos = sArray[1];
                                    break;
                                case "CONF_usernick":
                                    // Each identity key fills both its text box on the main form
                                    // and the matching field, so the connect fields show the
                                    // loaded values.
                                    mainForm.TextBox4.Text = sArray[1];
                                    userNick = sArray[1];
                                    break;
                                case "CONF_realname":
                                    mainForm.TextBox5.Text = sArray[1];
                                    realName = sArray[1];
                                    break;
                                case "CONF_nick2":
                                    mainForm.TextBox2.Text = sArray[1];
                                    alternateNick = sArray[1];
                                    break;
                                case "CONF_nick":
                                    mainForm.TextBox1.Text = sArray[1];
                                    nick = sArray[1];
                                    break;
                                case "CONF_autojoin":
                                    // The auto-join value is kept only in the text box; no field
                                    // in this class holds it.
                                    mainForm.TextBox3.Text = sArray[1];
                                    break;
                                case "CONF_serverhost":
                                    // Applied only on the first load, so a reload does not change
                                    // the server selected in the connect box. The value is added
                                    // to the list if missing, then selected. The port case follows
                                    // the same rule.
                                    if(!firstLoad) break;
                                    if(!mainForm.ComboBox1.Items.Contains(sArray[1])) {
                                        mainForm.ComboBox1.Items.Add(sArray[1]);
                                    }
                                    mainForm.ComboBox1.SelectedItem = sArray[1];
                                    break;
                                case "CONF_serverport":
                                    if(!firstLoad) break;
                                    if(!mainForm.ComboBox2.Items.Contains(sArray[1])) {
                                        mainForm.ComboBox2.Items.Add(sArray[1]);
                                    }
                                    mainForm.ComboBox2.SelectedItem = sArray[1];
                                    break;
                                case "CONF_bw": {
                                        // The new name is compared with the previous one, trimmed
                                        // and ignoring case, and any difference sets
                                        // FirstRunBandwidth. Example: 'eth0' after an empty name
                                        // sets the flag, while 'ETH0 ' after 'eth0' does not.
                                        if(String.Compare(sArray[1].Trim(), networkAdaptor.Trim(), true) != 0) {
                                            FirstRunBandwidth = true;
                                        }
                                        networkAdaptor = sArray[1];
                                        break;
                                    }
                                case "CONF_statusbar":
                                    showStatusBar = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    if(firstLoad || mainForm.Panel1.Visible) break;
                                    mainForm.StatusBar.Toggle(showStatusBar);
                                    break;
                                case "CONF_statusinfo": {
                                        var l = mainForm.StatusBar.ToolStripStatusLabel1;
                                        l.Visible = String.Compare(
                                            sArray[1], "true", true) == 0;
                                        break;
                                    }
                                case "CONF_statusnick": {
                                        var l = mainForm.StatusBar.ToolStripStatusLabel2;
                                        l.Visible = String.Compare(
                                            sArray[1], "true", true) == 0;
                                        break;
                                    }
                                case "CONF_statuslag": {
                                        var l = mainForm.StatusBar.ToolStripStatusLabel3;
                                        l.Visible = String.Compare(
                                            sArray[1], "true", true) == 0;
                                        break;
                                    }
                                case "CONF_statuswinamp": {
                                        var l = mainForm.StatusBar.ToolStripStatusLabel4;
                                        // This label is hidden through its display style instead
                                        // of Visible: 'true' shows text and anything else shows
                                        // nothing.
                                        l.DisplayStyle = String.Compare(
                                            sArray[1], "true", true) == 0 ? ToolStripItemDisplayStyle.Text :
                                            ToolStripItemDisplayStyle.None;
                                        break;
                                    }
                                case "CONF_statusbw": {
                                        var l = mainForm.StatusBar.ToolStripStatusLabel5;
                                        l.Visible = String.Compare(
                                            sArray[1], "true", true) == 0;
                                        break;
                                    }
                                case "CONF_statusinterval":
                                    // The timer's current Interval is the second argument to
                                    // Tools.ToInt. The assignment reaches the live timer at once.
                                    mainForm.Bandwidth.Interval = Tools.ToInt(
                                        sArray[1], mainForm.Bandwidth.Interval);
                                    break;
                                case "CONF_statusclick":
                                    useStatusClicks = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_dccauto":
                                    AutoStartDcc = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_dccexip":
                                    externalIp = sArray[1];
                                    break;
                                case "CONF_autogetip":
                                    AutoGetExip = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_dccpath":
                                    dccPath = sArray[1];
                                    break;
                                case "CONF_dccpstart":
                                    dccStartPort = Tools.ToInt(sArray[1], dccStartPort);
                                    break;
                                case "CONF_dccpend":
                                    dccEndPort = Tools.ToInt(sArray[1], dccEndPort);
                                    break;
                                case "CONF_tbitems":
                                    // Applied only on the first load. The toolbar is emptied and
                                    // rebuilt in the order the '¦'-separated names appear. Names
                                    // match case-sensitively and unknown ones are skipped.
                                    // Example: 'tsb3¦tsb1' leaves Tsb3 and then Tsb1 on the bar.
                                    if(!firstLoad) break;
                                    mainForm.ToolBar.Items.Clear();
                                    var tbSplit = sArray[1].Split('¦');
                                    foreach(var t in tbSplit) {
                                        switch(t) {
                                            case "tsb1":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb1);
                                                break;
                                            case "tsb2":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb2);
                                                break;
                                            case "tsb3":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb3);
                                                break;
                                            case "tsb4":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb4);
                                                break;
                                            case "tsb5":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb5);
                                                break;
                                            case "tsb6":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb6);
                                                break;
                                            case "tsb7":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb7);
                                                break;
                                            case "tsb8":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb8);
                                                break;
                                            case "tsb9":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb9);
                                                break;
                                            case "tsb10":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb10);
                                                break;
                                            case "tsb11":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb11);
                                                break;
                                            case "tsb12":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb12);
                                                break;
                                            case "tsb13":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb13);
                                                break;
                                            case "tsb14":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb14);
                                                break;
                                            case "tsb15":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb15);
                                                break;
                                            case "tsb16":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb16);
                                                break;
                                            case "tsb17":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb17);
                                                break;
                                            case "tsb18":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb18);
                                                break;
                                            case "tsb19":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb19);
                                                break;
                                            case "tsb20":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb20);
                                                break;
                                            case "tsb21":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb21);
                                                break;
                                            case "tsb22":
                                                mainForm.ToolBar.Items.Add(mainForm.ToolBar.Tsb22);
                                                break;
                                        }
                                    }
                                    break;
                                case "CONF_confirmclose":
                                    AskForCloseApp = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_confirmdisconnect":
                                    AskForDisconnect = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_autocopy":
                                    autoCopyClipboard = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_autofocusinput":
                                    autoSetFocus = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_highnotice":
                                    highShowActive = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_hlsoundfile":
                                    HighlightSound = sArray[1];
                                    break;
                                case "CONF_hlsound1":
                                    playSound1 = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_hlsound2":
                                    playSound2 = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_hlsound3":
                                    playSound3 = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_openhighwin":
                                    AutoHighWin = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_opendcc":
                                    AutoDcc = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_openrawlog":
                                    AutoRawlog = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_trayclose":
                                    SendToTrayOnExit = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_randomquit":
                                    UseRandomQuitMessage = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_userlistprew":
                                    userListW = Tools.ToInt(sArray[1], userListW);
                                    break;
                                case "CONF_userlistprey":
                                    userListY = Tools.ToInt(sArray[1], userListY);
                                    break;
                                case "CONF_userlistpreu":
                                    userListU = Tools.ToInt(sArray[1], userListU);
                                    break;
                                case "CONF_userlistpreo":
                                    userListO = Tools.ToInt(sArray[1], userListO);
                                    break;
                                case "CONF_userlistpreh":
                                    userListH = Tools.ToInt(sArray[1], userListH);
                                    break;
                                case "CONF_userlistprev":
                                    userListV = Tools.ToInt(sArray[1], userListV);
                                    break;
                                case "CONF_userlistsort": {
                                        var newSort = Tools.ToInt(sArray[1], userlistSort);
                                        // ResortUserlist runs only when the number changes, on the
                                        // first load as well as on reloads.
                                        if(newSort != userlistSort) {
                                            userlistSort = newSort;
                                            mainForm.ResortUserlist();
                                        }
                                        break;
                                    }
                                case "CONF_userlistvis": {
                                        var uT = String.Compare(sArray[1], "true", true) == 0;
                                        // ToggleUserlist is called when the value differs from
                                        // showUserlist. This case does not assign showUserlist
                                        // itself.
                                        if(uT != showUserlist) {
                                            mainForm.ToggleUserlist();
                                        }
                                        break;
                                    }
                                case "CONF_userlistfont":
                                    userListFont = String.Empty;    
                                    // Parsed like CONF_font. Example: 'Tahoma 9' gives name
                                    // 'Tahoma' and size 9. The resulting name and size are
                                    // compared after parsing with the snapshot taken before it.
                                    var tSplit = sArray[1].Split(' ');
                                    var userFSize = Tools.ToInt(tSplit[tSplit.Length - 1], 8);
                                    for(var x = 0; x < tSplit.Length - 1; x++) {
                                        userListFont += tSplit[x] + " ";
                                    }
                                    userListFont = userListFont.Trim();
                                    userListFontSize = userFSize;
                                    break;
                                case "CONF_userliststrip":
                                    stripUserPrefix = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_sysinfo": {
                                        var sSplit = sArray[1].Split('¦');
                                        // The value must hold exactly one '¦'. The left part
                                        // becomes the key and the right part its value, so 'a¦b'
                                        // maps 'a' to 'b'. Any other shape moves on to the next
                                        // line, and a repeated key replaces its earlier value.
                                        if(sSplit.Length != 2) continue;
                                        if(SysinfoTriggers.ContainsKey(sSplit[0])) {
                                            SysinfoTriggers.Remove(sSplit[0]);
                                        }
                                        SysinfoTriggers.Add(sSplit[0], sSplit[1]);
                                        break;
                                    }
                                case "CONF_savemainwin":
                                    SaveMainWindow = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_savechannels":
                                    saveChannels = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_confirmclosemdi":
                                    askOnClose = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_userlistyourpre":
                                    userListYouFollow = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_minimizemdi":
                                    minimizeOnClose = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_randomnp":
                                    UseRandomNowPlaying = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_useaway":
                                    // The away options are stored on mainForm.Away rather than in
                                    // this class. LoadAway is called on it after all lines have
                                    // been read.
                                    mainForm.Away.UseAway = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_autoaway":
                                    mainForm.Away.UseAutoAway = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_autoback":
                                    mainForm.Away.UseAutoBack = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_autoawaymin":
                                    mainForm.Away.AutoAwayMin = Tools.ToInt(sArray[1], mainForm.Away.AutoAwayMin);
                                    break;
                                case "CONF_backgroundimg":
                                    // The image is loaded only if the file exists; any other path
                                    // clears the form's background image. CONF_cbackgroundimg does
                                    // the same for the channel windows' image.
                                    mainForm.BackgroundImage = File.Exists(sArray[1]) ? Image.FromFile(sArray[1]) : null;
                                    break;
                                case "CONF_cbackgroundimg":
                                    channelBackgroundImage = File.Exists(sArray[1]) ? Image.FromFile(sArray[1]) : null;
                                    break;
                                case "CONF_usetrans":
                                    useTransparency = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_bglayout":
                                    // Matched case-insensitively. Any unknown value falls back to
                                    // Stretch, as does CONF_mainbglayout for the main form.
                                    switch(sArray[1].ToLower()) {
                                        case "center":
                                            channelBackgroundLayout = ImageLayout.Center;
                                            break;
                                        case "none":
                                            channelBackgroundLayout = ImageLayout.None;
                                            break;
                                        case "stretch":
                                            channelBackgroundLayout = ImageLayout.Stretch;
                                            break;
                                        case "tile":
                                            channelBackgroundLayout = ImageLayout.Tile;
                                            break;
                                        case "zoom":
                                            channelBackgroundLayout = ImageLayout.Zoom;
                                            break;
                                        default:
                                            channelBackgroundLayout = ImageLayout.Stretch;
                                            break;
                                    }
                                    break;
                                case "CONF_mainbglayout":
                                    switch(sArray[1].ToLower()) {
                                        case "center":
                                            mainForm.BackgroundImageLayout = ImageLayout.Center;
                                            break;
                                        case "none":
                                            mainForm.BackgroundImageLayout = ImageLayout.None;
                                            break;
                                        case "stretch":
                                            mainForm.BackgroundImageLayout = ImageLayout.Stretch;
                                            break;
                                        case "tile":
                                            mainForm.BackgroundImageLayout = ImageLayout.Tile;
                                            break;
                                        case "zoom":
                                            mainForm.BackgroundImageLayout = ImageLayout.Zoom;
                                            break;
                                        default:
                                            mainForm.BackgroundImageLayout = ImageLayout.Stretch;
                                            break;
                                    }
                                    break;
                                case "CONF_hidetaskbar":
                                    mainForm.ToggleTaskbar(
                                        String.Compare(sArray[1], "true", true) == 0);
                                    break;
                                case "CONF_tabcompletesuffix":
                                    AutoCompleteSuffix = sArray[1];
                                   break;
                                case "CONF_firstwordsuffix":
                                    firstWordSuffix = sArray[1];
                                    break;
                                case "CONF_logprivlast":
                                    restoreLog = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_logprivnum":
                                    restoreLogNum = Tools.ToInt(sArray[1], restoreLogNum);
                                    break;
                                case "CONF_logchanlast":
                                    restoreChanLog = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_logchannum":
                                    restoreChanLogNum = Tools.ToInt(sArray[1], restoreChanLogNum);
                                    break;
                                case "CONF_channeltitles":
                                    // On a reload, after the template changes, UsersChanged is
                                    // called with EventArgs.Empty for every channel of every
                                    // server. The server and private title cases below use the
                                    // same loop.
                                    channelString = sArray[1];
                                    if(firstLoad) break;
                                    foreach(var t in mainForm.ServerControl.Servers.Values) {
                                        foreach(var o in t.Channels.Values) {
                                            mainForm.WindowControl.UsersChanged(o,
                                            EventArgs.Empty);
                                        }
                                    }
                                    break;
                                case "CONF_servertitles":
                                    serverString = sArray[1];
                                    if(firstLoad) break;
                                    foreach(var t in mainForm.ServerControl.Servers.Values) {
                                        foreach(var o in t.Channels.Values) {
                                            mainForm.WindowControl.UsersChanged(o,
                                            EventArgs.Empty);
                                        }
                                    }
                                    break;
                                case "CONF_privtitles":
                                    privString = sArray[1];
                                    if(firstLoad) break;
                                    foreach(var t in mainForm.ServerControl.Servers.Values) {
                                        foreach(var o in t.Channels.Values) {
                                            mainForm.WindowControl.UsersChanged(o,
                                            EventArgs.Empty);
                                        }
                                    }
                                    break;
                                case "CONF_globshortkey": {
                                        // The hotkey id is the hash code of the form's type, so
                                        // the id unregistered here is the same one registered
                                        // below. Because unregistering comes first, an empty value
                                        // leaves no hotkey set.
                                        NativeMethods.UnregisterHotKey(mainForm.Handle,
                                            mainForm.GetType().GetHashCode());
                                        if(String.IsNullOrEmpty(sArray[1])) break;
                                        var shift = false;
                                        var alt = false;
                                        var ctrl = false;
                                        var key = (byte) 0;
                                        // Parts are split on '&'. 'shift', 'alt' and 'ctrl', in
                                        // any case, set flags. For any other part, its first
                                        // character upper-cased becomes the key, and the last such
                                        // part wins. Only blank parts are skipped, and parts are
                                        // not trimmed before matching.
                                        var keys = sArray[1].Split('&');
                                        foreach(var t in keys) {
                                            if(t.Trim().Length < 1) continue;
                                            switch(t.ToLower()) {
                                                case "shift":
                                                    shift = true;
                                                    continue;
                                                case "alt":
                                                    alt = true;
                                                    continue;
                                                case "ctrl":
                                                    ctrl = true;
                                                    continue;
                                            }
                                            key = (byte) (t.ToUpper()).ToCharArray()[0];
                                        }
                                        // The modifier values are added: ctrl 2, alt 1, shift 4.
                                        // Example: 'ctrl&shift&z' gives mod 6 and key 'Z', which
                                        // is character code 90.
                                        byte mod = 0;
                                        if(ctrl) mod += 0x0002;
                                        if(alt) mod += 0x0001;
                                        if(shift) mod += 0x0004;
                                        var bTemp = NativeMethods.RegisterHotKey(mainForm.Handle,
                                            mainForm.GetType().GetHashCode(), mod, key);
                                        // A failed registration only shows an error; parsing
                                        // carries on with the next line.
                                        if(bTemp == false) {
                                            RtlAwareMessageBox.Show(Language.FailedToRegisterGlobalHotkey,
                                                Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        }
                                        break;
                                    }
                                #endregion
                                #region Sidebar Font Configs
                                case "CONF_sidebarfontws":
                                    // Each CONF_sidebarfontw* key fills the sideBarw* field with
                                    // the same suffix, passing the current value as the second
                                    // argument to Tools.ToInt.
                                    sideBarws = Tools.ToInt(sArray[1], sideBarws);
                                    break;
                                case "CONF_sidebarfontwc":
                                    sideBarwc = Tools.ToInt(sArray[1], sideBarwc);
                                    break;
                                case "CONF_sidebarfontwp":
                                    sideBarwp = Tools.ToInt(sArray[1], sideBarwp);
                                    break;
                                case "CONF_sidebarfontwt":
                                    sideBarwt = Tools.ToInt(sArray[1], sideBarwt);
                                    break;
                                case "CONF_sidebarfontwpr":
                                    sideBarwpr = Tools.ToInt(sArray[1], sideBarwpr);
                                    break;
                                case "CONF_sidebarfontwy":
                                    sideBarwy = Tools.ToInt(sArray[1], sideBarwy);
                                    break;
                                case "CONF_sidebarfontwco":
                                    sideBarwco = Tools.ToInt(sArray[1], sideBarwco);
                                    break;
                                case "CONF_sidebarfontwho":
                                    sideBarwho = Tools.ToInt(sArray[1], sideBarwho);
                                    break;
                                case "CONF_sidebarfontwv":
                                    sideBarwv = Tools.ToInt(sArray[1], sideBarwv);
                                    break;
                                case "CONF_sidebarfontwn":
                                    sideBarwn = Tools.ToInt(sArray[1], sideBarwn);
                                    break;
                                case "CONF_sidebarfont":
                                    sidebarFont = String.Empty;
                                    // Parsed like CONF_font: the last word is the size, with 8 as
                                    // the second argument to Tools.ToInt, and the words before it
                                    // form the name.
                                    var sfontSplit = sArray[1].Split(' ');
                                    var sideFSize = Tools.ToInt(
                                        sfontSplit[sfontSplit.Length - 1], 8);
                                    for(var x = 0; x < sfontSplit.Length - 1; x++) {
                                        sidebarFont += sfontSplit[x] + " ";
                                    }
                                    sidebarFont = sidebarFont.Trim();
                                    sidebarFontSize = sideFSize;
                                    break;
                                case "CONF_sidebarstrip":
                                    stripSidebarPrefix = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_sidebarpre":
                                    sidebarYouFollow = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_sideshowusers": {
                                        // The old value is kept so that ToggleUserlist runs only
                                        // on a change. Unlike most UI keys, this also runs on the
                                        // first load.
                                        var stemp = sidebarShowUserlist;
                                        sidebarShowUserlist = String.Compare(
                                            sArray[1], "true", true) == 0;
                                        if(stemp != sidebarShowUserlist) {
                                            mainForm.Sidebar.ToggleUserlist();
                                        }
                                        break;
                                    }
                                case "CONF_sideusersfollow":
                                    sidebarChanFollow = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_sideshowicons": {
                                        // As with the sidebar user list above, ToggleImages runs
                                        // only when the value changes, and the first load is
                                        // included.
                                        var stemp = sidebarDrawIcons;
                                        sidebarDrawIcons = String.Compare(
                                            sArray[1], "true", true) == 0;
                                        if(stemp != sidebarDrawIcons) {
                                            mainForm.Sidebar.ToggleImages();
                                        }
                                        break;
                                    }
                                #endregion
                                case "CONF_chanliststart":
                                    showChannelListStart = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_chanlist":
                                    showChannelList = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_ctcpdisable":
                                    disableCtcp = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_version":
                                    // Read here and compared with CONFIG_VERSION after parsing, to
                                    // decide whether the update migration runs.
                                    currentVersion = Tools.ConvertToLong(sArray[1], currentVersion);
                                    break;
                                case "CONF_hlsoundstatus":
                                    showSoundStatus = String.Compare(sArray[1], "true", true) == 0;
                                    // The status bar label follows the value at once, on every
                                    // load.
                                    mainForm.StatusBar.ToolStripStatusLabel42.Visible =
                                        showSoundStatus;
                                    break;
                                case "CONF_autofocuswin":
                                    focusNewWindows = String.Compare(
                                        sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_sortwin":
                                    WindowSortOrder = Tools.ToInt(
                                        sArray[1], WindowSortOrder);
                                    break;
                                case "CONF_skipthisversion":
                                    // A value that cannot be read gives 0L, not the previous skip
                                    // value.
                                    skipThisVersion = Tools.ConvertToLong(sArray[1], 0L);
                                    break;
                                case "CONF_onlyonecopy":
                                    OnlyOneCopy = String.Compare(sArray[1], "true", true) == 0;
                                    break;
                                case "CONF_channellistSort":
                                    // Assigns the field rather than the property, so loading does
                                    // not write the value straight back to config.ini.
                                    channelListSort = sArray[1];
                                    break;
                                case "CONF_defaultenc": {
                                    // -1 from Tools.ToInt selects Encoding.Default, and any other
                                    // number is used as a code page. Example: 65001 selects UTF-8.
                                    // Encoding.GetEncoding throws for a code page the system does
                                    // not support, which ends parsing through the catch below.
                                    var encInt = Tools.ToInt(sArray[1], -1);

                                    var enc = encInt == -1 ? Encoding.Default : Encoding.GetEncoding(encInt);

                                    defaultEncoding = enc;

                                    if(firstLoad) break;

                                    // On a reload, only servers with an empty ConnectString take
                                    // the new default encoding; the others keep theirs.
                                    foreach(var server in mainForm.ServerControl.Servers.Values) {
                                        if(string.IsNullOrEmpty(server.ConnectString)) {
                                            server.Encoding = defaultEncoding;
                                        }
                                    }
                                    break;
                                }
                                default:
                                    // Check if this is a colour code we are setting
                                    if(sArray[0].StartsWith("CONF_color_")) {
                                        // The index is the text after the 11-character
                                        // 'CONF_color_' prefix. Example: 'CONF_color_22=0,0,0'
                                        // sets palette key 22 to black. An index the code reads as
                                        // -1 skips the line.
                                        var colval = Tools.ToInt(sArray[0].Substring(
                                            11, sArray[0].Length - 11), -1);
                                        if(colval > -1) {
                                            var colourArray = sArray[1].Split(',');
                                            if(colourArray.Length == 3) {
                                                var red = Tools.ToInt(colourArray[0], -1);
                                                var green = Tools.ToInt(colourArray[1], -1);
                                                var blue = Tools.ToInt(colourArray[2], -1);
                                                if(red > -1 && green > -1 && blue > -1) {
                                                    var newcol = Color.FromArgb(red, green, blue);
                                                    // For keys 23 to 26 and 36, channel bar items still
                                                    // drawn in the old colour take the new one, while
                                                    // items drawn in any other colour keep it. Colors
                                                    // must already hold the key, because the (Color)
                                                    // cast of a missing entry throws and ends parsing.
                                                    if(colval == 23 || colval == 24 || colval == 25 || colval == 26 || colval == 36) {

                                                        // Change dock colours that still use the old colour
                                                        for(var l = 0; l < mainForm.ChannelBar.Items.Count; l++) {
                                                            if(mainForm.ChannelBar.Items[l].ForeColor == (Color) (Colors[colval])) {
                                                                mainForm.ChannelBar.Items[l].ForeColor = newcol;
                                                            }
                                                        }
                                                    }
                                                    // Keys 59 to 65 update sidebar nodes by matching the
                                                    // old colour. Server nodes, where Tools.IsServ is
                                                    // true, take 59. Their children take 60 if
                                                    // Tools.IsPriv is true for them and 62 otherwise.
                                                    // Tool nodes, where Tools.IsTool is true, take 61.
                                                    // Keys 63, 64 and 65 apply to all of these.
                                                    if(colval > 58 && colval < 66) {
                                                        for(var l = 0; l < mainForm.Sidebar.Nodes.Count; l++) {
                                                            if(Tools.IsServ(mainForm.Sidebar.Nodes[l].Name)) {
                                                                switch(colval) {
                                                                    case 59:
                                                                    case 63:
                                                                    case 64:
                                                                    case 65:
                                                                        if(mainForm.Sidebar.Nodes[l].ForeColor == (Color) (Colors[colval])) {
                                                                            mainForm.Sidebar.Nodes[l].ForeColor = newcol;
                                                                        }
                                                                        break;
                                                                }
                                                                // Child nodes are visited only under server nodes;
                                                                // children of tool nodes are not checked.
                                                                for(var m = 0; m < mainForm.Sidebar.Nodes[l].Nodes.Count; m++) {
                                                                    if(Tools.IsPriv(
                                                                        mainForm.Sidebar.Nodes[l].Nodes[m].Name)) {
                                                                        switch(colval) {
                                                                            case 60:
                                                                            case 63:
                                                                            case 64:
                                                                            case 65:
                                                                                if(
                                                                                    mainForm.Sidebar.Nodes[l].Nodes[m].ForeColor ==
                                                                                    (Color) (Colors[colval])) {
                                                                                    mainForm.Sidebar.Nodes[l].Nodes[m].ForeColor = newcol;
                                                                                }
                                                                                break;
                                                                        }
                                                                    }
                                                                    else if(colval == 62 || colval == 63 || colval == 64 || colval == 65) {
                                                                        if(mainForm.Sidebar.Nodes[l].Nodes[m].ForeColor == (Color)(Colors[colval])) {
                                                                            mainForm.Sidebar.Nodes[l].Nodes[m].ForeColor = newcol;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else if(Tools.IsTool(mainForm.Sidebar.Nodes[l].Name)) {
                                                                switch(colval) {
                                                                    case 61:
                                                                    case 63:
                                                                    case 64:
                                                                    case 65:
                                                                        if(mainForm.Sidebar.Nodes[l].ForeColor == (Color) (Colors[colval])) {
                                                                            mainForm.Sidebar.Nodes[l].ForeColor = newcol;
                                                                        }
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // The palette entry changes only after the old value
                                                    // has been used in the comparisons above. Moving
                                                    // this earlier would stop any node or item from
                                                    // matching.
                                                    Colors.Remove(colval);
                                                    Colors.Add(colval, newcol);
                                                }
                                            }
                                        }
                                    }
                                    else if(sArray[0].StartsWith("CONF_dcchosts_")){
                                        // Every key that starts with CONF_dcchosts_ adds its
                                        // value, whatever follows the prefix, and duplicates are
                                        // kept. Any other unknown key is ignored.
                                        DccHosts.Add(sArray[1]);
                                    }
                                    break;
                            }
                        }
                    }
                }
                catch(Exception ex) {
                    // The report gets the message, the stack trace with the key from sArray[0],
                    // and the messages of every inner exception joined with no separator between
                    // them.
                    Tools.SDebug("LoadConfig: " + ex.Message);
                    Exception inEx = ex.InnerException;
                    var inMsg = String.Empty;
                    while(inEx != null) {
                        inMsg += inEx.Message;
                        inEx = inEx.InnerException;
                    }
                    // When the crash report is closed with Continue (OK), loading carries on with
                    // what was parsed. Cancel marks the form as closing and exits the application.
                    var bug = new GUI.BugReports(ex.TargetSite.ToString(), ex.Message,
                        ex.StackTrace + " " + (sArray[0] == null ? String.Empty : "p = " + sArray[0]),
                        String.Empty + inMsg,
                        String.Empty + ex.Data);
                    // Cancel returns before FirstRunOptions is cleared and before any of the
                    // shared tail runs.
                    if(bug.ShowDialog() == DialogResult.Cancel) {
                        MainForm.Isclosing = true;
                        Application.Exit();
                        return;
                    }
                }
                // Cleared so that the next LoadConfig reads config.ini again instead of reusing
                // these lines.
                FirstRunOptions.Clear();
                // Open server objects get the reconnect and retry values copied in here, because
                // each holds its own values. Null entries are skipped.
                foreach(var server in mainForm.ServerControl.Servers.Values) {
                    if(server == null) continue;
                    server.AutoReconnect = autoReconnect;
                    server.AutoRetryDel = autoRetryTime;
                    server.AutoRetry = autoRetry;
                    server.AutoRetrys = autoRetrys;
                }
                // Rebuilt after parsing so it includes every colour change. The RTF header built
                // for each window below uses it as the colour table.
                RtfColors = Messages.FixRtf(Colors);
                // The first load only clears the flag and, on an MDI form, calls
                // RestoreScreenOptions. The restyling loop in the else branch is for reloads, when
                // windows already exist.
                if(firstLoad) {
                    firstLoad = false;
                    if(mainForm.IsMdiContainer) {
                        mainForm.RestoreScreenOptions();
                    }
                }
                else {
                    // Each window in WindowControl.Windows except tool windows takes the loaded
                    // background, transparency, palette entries and fonts.
                    foreach(var window in mainForm.WindowControl.Windows.Values) {
                        // Windows whose name passes Tools.IsTool are left unchanged.
                        if(Tools.IsTool(window.Name)) continue;
                        window.BackgroundImage = channelBackgroundImage;
                        window.BackgroundImageLayout = channelBackgroundLayout;
                        window.IsTrans = useTransparency;
                        // The message box is transparent when transparency is on or a background
                        // image is set. Example: transparency off with an image gives true, and
                        // off with no image gives false.
                        window.MessageBox.IsTrans =
                            !useTransparency && window.BackgroundImage == null ? false : true;
                        // Only boxes that already hold text have their RTF rebuilt; empty boxes
                        // keep their current back colour.
                        if(window.MessageBox.TextLength > 0) {
                            if(window.MessageBox.IsTrans) {
                                window.MessageBox.BackColor = Color.Transparent;
                            }
                            else {
                                window.MessageBox.BackColor = (Color) (Colors[22]);
                            }
                            var n = window.MessageBox.Rtf;
                            // The body is kept from the first space after \viewkind4, and a new
                            // header with the current font, colour table and size is put in front,
                            // so old text takes the new palette and font. The RTF must contain
                            // \viewkind4: otherwise IndexOf returns -1, the second IndexOf throws,
                            // and because this is outside the try the exception leaves LoadConfig.
                            var h = n.IndexOf("\\viewkind4");
                            h = n.IndexOf(" ", h);
                            n = n.Substring(h, n.Length - h);
                            // The RTF \fs control word counts half-points, so the size is doubled:
                            // size 8 gives \fs16.
                            n = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1033{" +
                                "\\fonttbl{\\f0\\fnil\\fcharset0 " + messageFont + ";}}{" +
                                "\\colortbl ;" + RtfColors + "}\\viewkind4\\uc1\\pard\\cf1\\f0\\fs" +
                                (messageFontSize * 2) + " " + n;
                            window.MessageBox.Rtf = n;
                            window.MessageBox.ScrollBottom();
                        }
                        if(window.IsTrans) {
                            window.BackColor = Color.Transparent;
                        }
                        else {
                            window.BackColor = (Color) (Colors[22]);
                        }
                        // Palette keys 29 and 30 colour the input box, and keys 51 and 52 the
                        // topic box. Both use the message font.
                        window.InputBox.Font = new Font(messageFont, messageFontSize, FontStyle.Regular);
                        window.InputBox.BackColor = (Color) (Colors[29]);
                        window.InputBox.ForeColor = (Color) (Colors[30]);
                        window.TopicBox.Font = new Font(messageFont, messageFontSize, FontStyle.Regular);
                        window.TopicBox.BackColor = (Color) (Colors[51]);
                        window.TopicBox.ForeColor = (Color) (Colors[52]);
                        // TopicChanged is called with the channel that GetChannel returns for the
                        // window's name.
                        var channel = mainForm.GetChannel(window.Name);
                        mainForm.WindowControl.TopicChanged(channel, new EventArgs());
                        if(window.UserList != null) {
                            window.UserList.BackColor = (Color) (Colors[27]);
                            window.UserList.ForeColor = (Color) (Colors[28]);
                            // The list is cleared and refilled from its channel when the loaded
                            // font name equals the snapshot, ignoring case, or when the size
                            // differs. Otherwise the items stay and the new font is applied in
                            // place.
                            if(String.Compare(userListFont, fontNameListTemp, true) == 0 ||
                                fontSizeListTemp != userListFontSize) {
                                window.UserList.Items.Clear();
                                window.UserList.Font = new Font(userListFont, userListFontSize, FontStyle.Regular);
                                var chan = mainForm.GetChannel(window.Name);
                                if(chan != null) {
                                    chan.AddAllUsers(window.UserList);
                                }
                            }
                            else {
                                // This just causes a repaint of all the users
                                window.UserList.Font = new Font(userListFont, userListFontSize, FontStyle.Regular);
                                for(var x = 0; x < window.UserList.Items.Count; x++) {
                                    window.UserList.Items[x] = window.UserList.Items[x].ToString();
                                }
                                window.UserList.Refresh();
                            }
                        }
                    }
                }
                // The form's MdiClient is found among its controls and coloured with palette key
                // 54, on every load.
                for(var x = 0; x < mainForm.Controls.Count; x++) {
                    var mdiClient = mainForm.Controls[x] as MdiClient;
                    if(mdiClient != null)
                        mdiClient.BackColor = (Color) (Colors[54]);
                }
                // Matched case-insensitively. An unknown value puts the channel bar at the top,
                // the same place the no-config branch uses.
                switch(dockBarPos.ToLower()) {
                    case "bottom":
                        mainForm.ToolStripPanelBottom.Controls.Add(mainForm.ChannelBar);
                        break;
                    case "top":
                        mainForm.ToolStripPanelTop.Controls.Add(mainForm.ChannelBar);
                        break;
                    case "left":
                        mainForm.ToolStripPanelLeft.Controls.Add(mainForm.ChannelBar);
                        break;
                    case "right":
                        mainForm.ToolStripPanelRight.Controls.Add(mainForm.ChannelBar);
                        break;
                    default:
                        mainForm.ToolStripPanelTop.Controls.Add(mainForm.ChannelBar);
                        break;
                }
                // Stores the value as read, in its original case, so callers of Dockside may see
                // 'Left' rather than 'left'.
                dockside = dockBarPos;
            }
            else {
                mainForm.ToolStripPanelTop.Controls.Add(mainForm.ChannelBar);
            }
            // This runs with or without config.ini. Colors must hold key 58 by now, because
            // unboxing a missing entry throws here, outside the try.
            mainForm.Sidebar.BackColor = (Color) (Colors[58]);
            mainForm.ToolStripPanelTop.Controls.Add(mainForm.ToolBar);
            mainForm.ToolStripPanelBottom.Controls.Add(mainForm.StatusBar);
            mainForm.ToolStripPanelTop.Controls.Add(mainForm.MenuStrip1);
            // Also cleared here so that a start without config.ini still ends the first load.
            if(firstLoad) { 
                firstLoad = false;
            }
            // With either update option on, a check runs at once and then on each timer tick. The
            // interval 86400000 is one day when counted in milliseconds.
            if(autoUpdate || autoBetaUpdate) {
                mainForm.CheckForUpdateTimer.Interval = 86400000;
                mainForm.CheckForUpdateTimer.Enabled = true;
                mainForm.CheckForUpdateTimer.Tick += mainForm.CheckForUpdate;
                mainForm.CheckForUpdateTimer.Start();
                mainForm.CheckForUpdate(null, new EventArgs());
            }
            else {
                // With both update options off, the timer is stopped and media player detection
                // runs here instead.
                mainForm.CheckForUpdateTimer.Stop();
                mainForm.CheckForUpdateTimer.Enabled = false;
                MetaDetectMediaPlayer();
            }
            // Away settings parsed above take effect only now, after every line has been read.
            mainForm.Away.LoadAway();
            mainForm.Refresh();
            // Files at or above CONFIG_VERSION need no migration. Lower ones at or below
            // 1204149906, including a file with no CONF_version line where currentVersion stays 0,
            // get automatic updates on and beta updates off. Each ToggleOption call rewrites
            // config.ini separately.
            if(currentVersion >= CONFIG_VERSION) return;
            if(currentVersion <= 1204149906) {
                autoBetaUpdate = false;
                autoUpdate = true;
                ToggleOption("CONF_betaupdate", "false", String.Empty, String.Empty);
                ToggleOption("CONF_autoupdate", "true", String.Empty, String.Empty);
            }
            // Writing CONFIG_VERSION makes the next load return at the check above. currentVersion
            // in memory keeps the older number until CONF_version is read again.
            ToggleOption("CONF_version", CONFIG_VERSION.ToString(), String.Empty, String.Empty);
        }
        #endregion

        #region Method: ToggleOption
        /// <summary>
        /// This rewrites config.ini with name (and name2 if given) moved to the end with new
        /// values. Every other line keeps its order. Matching is on the exact text before the first
        /// '='. A read error is logged and the file is left as it is, so it cannot be rewritten
        /// with just the new keys.
        /// </summary>
        public static void ToggleOption(string name, string value, string name2,
            string value2) {
            // LockObject is held for the whole read and write, so the file cannot change between
            // reading the old lines and writing the new text.
            lock(LockObject) {
                var sBuilder = new StringBuilder();
                // Without an existing file, the result holds only the new key or keys.
                if(File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "config.ini")) {
                    try {
                        using(
                            var objReader =
                                new StreamReader(MainForm.ConfDir + Path.DirectorySeparatorChar +
                                "config.ini")) {
                            while(objReader.Peek() >= 0) {
                                var strReadLine = objReader.ReadLine();
                                // The split only finds the key for the match. The original line is
                                // copied unchanged, with every '=' it contains.
                                var sArray = strReadLine.Split('=');
                                // A line is dropped when its key equals name, or when name2 is
                                // given and the key equals name2. Every copy of a repeated key is
                                // dropped, so the new value appears once. Example: with name
                                // 'CONF_a' and name2 empty, 'CONF_a=1' is dropped and 'CONF_b=2'
                                // is kept.
                                if(sArray[0] != name && (String.IsNullOrEmpty(name2) ||
                                    sArray[0] != name2)) {
                                    sBuilder.Append(strReadLine);
                                    sBuilder.Append(Environment.NewLine);
                                }
                            }
                        }
                    }
                    catch(IOException ex) {
                        Tools.SDebug(String.Format("ToggleOptions: {0}", ex.Message));
                        return;
                    }
                }
                // The new pairs go at the end, name before name2. value2 is written only when
                // name2 is not empty.
                sBuilder.Append(name);
                sBuilder.Append('=');
                sBuilder.Append(value);
                sBuilder.Append(Environment.NewLine);
                if(!String.IsNullOrEmpty(name2)) {
                    sBuilder.Append(name2);
                    sBuilder.Append('=');
                    sBuilder.Append(value2);
                    sBuilder.Append(Environment.NewLine);
                }
                // A StreamWriter opened on a path overwrites the existing file with the text built
                // above. A write failure is logged and reported in a message box.
                try {
                    using(
                        var objWriter =
                            new StreamWriter(MainForm.ConfDir + Path.DirectorySeparatorChar +
                            "config.ini")) {
                        objWriter.Write(sBuilder.ToString());
                    }
                }
                catch(Exception ex) {
                    Tools.SDebug(String.Format("ToggleOption: {0}", ex.Message));
                    RtlAwareMessageBox.Show(String.Format(Language.CouldNotSaveToConfigFileFileInUse,
                        ex.Message), Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        #endregion

        #region Method: ToggleOption(Dictionary)
        /// <summary>
        /// Performs the same rewrite as the string overload for any number of keys: lines whose key
        /// is in keys are dropped, and every pair is appended in the dictionary's enumeration
        /// order. Keys are looked up with the dictionary's own comparer. When reload is true,
        /// LoadConfig then runs on the UI thread after the lock is released.
        /// </summary>
        public static void ToggleOption(Dictionary<string, string> keys,
            bool reload) {
            lock(LockObject) {
                // A null dictionary becomes an empty one, so the file is rewritten with its own
                // lines and nothing appended.
                if(keys == null) {
                    keys = new Dictionary<string, string>();
                }
                var sBuilder = new StringBuilder();
                if(File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "config.ini")) {
                    try {
                        using(
                            var objReader =
                                new StreamReader(MainForm.ConfDir + Path.DirectorySeparatorChar +
                                "config.ini")) {
                            while(objReader.Peek() >= 0) {
                                var strReadLine = objReader.ReadLine();
                                var sArray = strReadLine.Split('=');
                                // Only the text before the first '=' is looked up in keys. A line
                                // without '=' is looked up as a whole.
                                if(!keys.ContainsKey(sArray[0])) {
                                    sBuilder.Append(strReadLine);
                                    sBuilder.Append(Environment.NewLine);
                                }
                            }
                        }
                    }
                    catch(IOException ex) {
                        Tools.SDebug(String.Format("ToggleOption: {0}", ex.Message));
                        return;
                    }
                }
                // Each value is written as given. A value that contains a line break would split
                // the entry over several lines.
                foreach(var key in keys.Keys) {
                    sBuilder.Append(key);
                    sBuilder.Append('=');
                    sBuilder.Append(keys[key]);
                    sBuilder.Append(Environment.NewLine);
                }
                try {
                    using(var objWriter =
                        new StreamWriter(MainForm.ConfDir + Path.DirectorySeparatorChar
                        + "config.ini")) {
                        objWriter.Write(sBuilder.ToString());
                    }
                }
                catch(Exception ex) {
                    Tools.SDebug(String.Format("ToggleOption: {0}", ex.Message));
                    RtlAwareMessageBox.Show(
                        String.Format(Language.CouldNotSaveToConfigFileFileInUse, ex.Message),
                        Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // The reload waits for the UI thread, whose LoadConfig takes LockObject, so it runs
            // only once the lock is released.
            if(reload) {
                // Control.Invoke blocks the caller until LoadConfig returns, and runs it directly
                // when called from the UI thread itself.
                mainForm.Invoke(new MethodInvoker(LoadConfig));
            }
        }
        #endregion

        #region Method: LoadCmds
        /// <summary>
        /// Rebuilds userCommands from commands.ini and keeps the shared commands collection in
        /// step. Each line holds a name, a space, and the rest of the line as that command's text.
        /// </summary>
        public static void LoadCmds() {
            // Names of the previous user commands are removed from commands first, so a reload
            // does not leave removed names behind. Each Remove takes out only the first match.
            foreach(var key in userCommands.Keys) {
                if(commands.Contains(key)) {
                    commands.Remove(key);
                }
            }
            userCommands.Clear();
            // Without commands.ini, user commands stay empty after the clear above.
            if(!File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "commands.ini")) return;
            using(var objReader = new StreamReader(MainForm.ConfDir + Path.DirectorySeparatorChar +
                "commands.ini")) {
                while(objReader.Peek() >= 0) {
                    var strReadLine = objReader.ReadLine();
                    var sArray = strReadLine.Split(' ');
                    // A line needs at least one space. A repeated name keeps its first definition,
                    // and later lines with that name are skipped.
                    if(sArray.Length > 1 && !userCommands.ContainsKey(sArray[0])) {
                        // The text starts at the first space and keeps it. Example: 'hi /say
                        // hello' stores ' /say hello' under 'hi' and adds 'hi' to commands.
                        userCommands.Add(sArray[0], strReadLine.Substring(
                            strReadLine.IndexOf(' '), strReadLine.Length - strReadLine.IndexOf(' ')));
                        commands.Add(sArray[0]);
                    }
                }
            }
        }
        #endregion

        #region Method: MetaDetectMediaPlayer
        /// <summary>
        /// Marks detection as done, checks that the files the chosen player needs are present, then
        /// passes the player number to NowPlaying.ChangePlayer. An exception from ChangePlayer is
        /// only logged.
        /// </summary>
        public static void MetaDetectMediaPlayer() {
            // Set before detection and whatever its outcome, so the flag records that detection
            // ran rather than that a player was found.
            mediaPlayerDetected = true;
            DetectMediaPlayer();
            try {
                mainForm.NowPlaying.ChangePlayer(myMediaPlayer);
            }
            catch(Exception ex) {
                Tools.SDebug(String.Format("ChangePlayer: {0}", ex.Message));
            }
        }
        #endregion

        #region Method: DetectMediaPlayer
        /// <summary>
        /// Only players 1, 4 and 6 are checked. For each, a missing required DLL opens an
        /// UpdateForm for that player unless mainForm already holds one. Other player numbers do
        /// nothing here.
        /// </summary>
        public static void DetectMediaPlayer() {
            switch(myMediaPlayer) {
                case 1: {
                        // Skipped when winampRealPath is empty. The plugin DLL is looked for in a
                        // Plugins folder under that path and the interop DLL in RunDir; if either
                        // is missing, the form is opened.
                        if(!String.IsNullOrEmpty(winampRealPath)) {
                            var sPath = winampRealPath + Path.DirectorySeparatorChar
                                + "Plugins" + Path.DirectorySeparatorChar;
                            var actPath = sPath + "gen_activewa.dll";
                            if(!File.Exists(MainForm.RunDir + Path.DirectorySeparatorChar
                                + "Interop.ActiveWinamp.dll") || !File.Exists(actPath)) {
                                // An UpdateForm that mainForm already holds stops a second one
                                // being created here; each of the three cases uses the same check.
                                if(mainForm.UpdateForm == null) {
                                    mainForm.UpdateForm = new GUI.UpdateForm(mainForm,
                                        false, false, true, false, false, false, false, "Winamp",
                                        String.Empty, String.Empty, 0);
                                    mainForm.UpdateForm.Show();
                                }
                            }
                        }
                        break;
                    }
                case 4: {
                        if(!File.Exists(MainForm.RunDir + Path.DirectorySeparatorChar
                            + "Interop.iTunesLib.dll")) {
                            if(mainForm.UpdateForm == null) {
                                mainForm.UpdateForm = new GUI.UpdateForm(mainForm, false, true,
                                    false, false, false, false, false, "iTunes", String.Empty,
                                    String.Empty, 0);
                                mainForm.UpdateForm.Show();
                            }
                        }
                        break;
                    }
                case 6: {
                        if(!File.Exists(MainForm.RunDir + Path.DirectorySeparatorChar
                            + "Interop.SongsDB.dll")) {
                            if(mainForm.UpdateForm == null) {
                                mainForm.UpdateForm = new GUI.UpdateForm(mainForm, true, false,
                                    false, false, false, false, false, "MediaMonkey", String.Empty,
                                    String.Empty, 0);
                                mainForm.UpdateForm.Show();
                            }
                        }
                        break;
                    }
            }
        }
        #endregion

        #region Method: GetQuitMessage
        /// <summary>
        /// Returns DefaultQuitMsg unless random quit messages are on and quits.txt exists in
        /// ConfDir. In that case, one line of the file is picked at random.
        /// </summary>
        public static string GetQuitMessage() {
            var msg = DefaultQuitMsg;
            if(!UseRandomQuitMessage ||
                !File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "quits.txt") ||
                !File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "quits.txt")) {
                return msg;
            }
            // Every line is a candidate, including blank ones, so a blank line can be returned as
            // the message.
            var quits = new Collection<string>();
            using(var sr = new StreamReader(MainForm.ConfDir + Path.DirectorySeparatorChar +
                "quits.txt")) {
                while(sr.Peek() >= 0) {
                    quits.Add(sr.ReadLine());
                }
            }
            // An empty file falls back to the default message.
            if(quits.Count <= 0) return msg;
            // A new Random is made on each call. Next(0, Count) excludes the upper bound, so with
            // three lines the index is 0, 1 or 2.
            var rn = new Random();
            var nextInt = rn.Next(0, quits.Count);
            msg = quits[nextInt];
            return msg;
        }
        #endregion
    }
    #endregion
}
