namespace ZensaLix {
    internal partial class Language {
        
        internal static string Nosound {
            get {
                return ResourceManager.GetString("Nosound", resourceCulture);
            }
        }
        
        internal static string NoSpamming {
            get {
                return ResourceManager.GetString("NoSpamming", resourceCulture);
            }
        }
        
        internal static string NoSuchCom0Open {
            get {
                return ResourceManager.GetString("NoSuchCom0Open", resourceCulture);
            }
        }
        
        internal static string NoSuchDownload0 {
            get {
                return ResourceManager.GetString("NoSuchDownload0", resourceCulture);
            }
        }
        
        internal static string NoSuchFile0 {
            get {
                return ResourceManager.GetString("NoSuchFile0", resourceCulture);
            }
        }
        
        internal static string NoSuchGroups {
            get {
                return ResourceManager.GetString("NoSuchGroups", resourceCulture);
            }
        }
        
        internal static string NoSuchLabel0 {
            get {
                return ResourceManager.GetString("NoSuchLabel0", resourceCulture);
            }
        }
        
        internal static string NoSuchMenu0 {
            get {
                return ResourceManager.GetString("NoSuchMenu0", resourceCulture);
            }
        }
        
        internal static string NoSuchNick {
            get {
                return ResourceManager.GetString("NoSuchNick", resourceCulture);
            }
        }
        
        internal static string NoSuchRoutine0 {
            get {
                return ResourceManager.GetString("NoSuchRoutine0", resourceCulture);
            }
        }
        
        internal static string NoSuchTable0 {
            get {
                return ResourceManager.GetString("NoSuchTable0", resourceCulture);
            }
        }
        
        internal static string NoSuchUser0 {
            get {
                return ResourceManager.GetString("NoSuchUser0", resourceCulture);
            }
        }
        
        internal static string NoSuchUserInUserlist {
            get {
                return ResourceManager.GetString("NoSuchUserInUserlist", resourceCulture);
            }
        }
        
        internal static string NoSuchUserOnIrc {
            get {
                return ResourceManager.GetString("NoSuchUserOnIrc", resourceCulture);
            }
        }
        
        internal static string NotAValidPosition0 {
            get {
                return ResourceManager.GetString("NotAValidPosition0", resourceCulture);
            }
        }
        
        internal static string NotConnected {
            get {
                return ResourceManager.GetString("NotConnected", resourceCulture);
            }
        }
        
        internal static string NotConnectedToAServer {
            get {
                return ResourceManager.GetString("NotConnectedToAServer", resourceCulture);
            }
        }
        
        internal static string Note {
            get {
                return ResourceManager.GetString("Note", resourceCulture);
            }
        }
        
        internal static string Notice {
            get {
                return ResourceManager.GetString("Notice", resourceCulture);
            }
        }
        
        internal static string NoticeBuffer {
            get {
                return ResourceManager.GetString("NoticeBuffer", resourceCulture);
            }
        }
        
        internal static string Notices {
            get {
                return ResourceManager.GetString("Notices", resourceCulture);
            }
        }
        
        internal static string Notify {
            get {
                return ResourceManager.GetString("Notify", resourceCulture);
            }
        }
        
        internal static string Notify0IsAlready {
            get {
                return ResourceManager.GetString("Notify0IsAlready", resourceCulture);
            }
        }
        
        internal static string NotifyIs0 {
            get {
                return ResourceManager.GetString("NotifyIs0", resourceCulture);
            }
        }
        
        internal static string NotifyList {
            get {
                return ResourceManager.GetString("NotifyList", resourceCulture);
            }
        }
        
        internal static string NotifyListCleared {
            get {
                return ResourceManager.GetString("NotifyListCleared", resourceCulture);
            }
        }
        
        internal static string NotifyListIsEmpty {
            get {
                return ResourceManager.GetString("NotifyListIsEmpty", resourceCulture);
            }
        }
        
        internal static string NotifyOffline {
            get {
                return ResourceManager.GetString("NotifyOffline", resourceCulture);
            }
        }
        
        internal static string NotifyOnline {
            get {
                return ResourceManager.GetString("NotifyOnline", resourceCulture);
            }
        }
        
        internal static string NotifyYouAreAwayIn {
            get {
                return ResourceManager.GetString("NotifyYouAreAwayIn", resourceCulture);
            }
        }
        
        internal static string NotifyYouAreBackInChannels {
            get {
                return ResourceManager.GetString("NotifyYouAreBackInChannels", resourceCulture);
            }
        }
        
        internal static string NotifyYouAreUpdating {
            get {
                return ResourceManager.GetString("NotifyYouAreUpdating", resourceCulture);
            }
        }
        
        internal static string NoUsersInUserlistMatchedRemoved {
            get {
                return ResourceManager.GetString("NoUsersInUserlistMatchedRemoved", resourceCulture);
            }
        }
        
        internal static string NowPlaying {
            get {
                return ResourceManager.GetString("NowPlaying", resourceCulture);
            }
        }
        
        internal static string NowPlayingMessage {
            get {
                return ResourceManager.GetString("NowPlayingMessage", resourceCulture);
            }
        }
        
        internal static string NowPlayingMessage2 {
            get {
                return ResourceManager.GetString("NowPlayingMessage2", resourceCulture);
            }
        }
        
        internal static string NowTalkingIn0 {
            get {
                return ResourceManager.GetString("NowTalkingIn0", resourceCulture);
            }
        }
        
        internal static string Off {
            get {
                return ResourceManager.GetString("Off", resourceCulture);
            }
        }
        
        internal static string Offline {
            get {
                return ResourceManager.GetString("Offline", resourceCulture);
            }
        }
        
        internal static string OfflineSound {
            get {
                return ResourceManager.GetString("OfflineSound", resourceCulture);
            }
        }
        
        internal static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        internal static string On {
            get {
                return ResourceManager.GetString("On", resourceCulture);
            }
        }
        
        internal static string OnAway {
            get {
                return ResourceManager.GetString("OnAway", resourceCulture);
            }
        }
        
        internal static string OnBack {
            get {
                return ResourceManager.GetString("OnBack", resourceCulture);
            }
        }
        
        internal static string OnChatRequest {
            get {
                return ResourceManager.GetString("OnChatRequest", resourceCulture);
            }
        }
        
        internal static string OnEvent {
            get {
                return ResourceManager.GetString("OnEvent", resourceCulture);
            }
        }
        
        internal static string OnGetRequest {
            get {
                return ResourceManager.GetString("OnGetRequest", resourceCulture);
            }
        }
        
        internal static string OnHovering {
            get {
                return ResourceManager.GetString("OnHovering", resourceCulture);
            }
        }
        
        internal static string Online {
            get {
                return ResourceManager.GetString("Online", resourceCulture);
            }
        }
        
        internal static string OnlineSound {
            get {
                return ResourceManager.GetString("OnlineSound", resourceCulture);
            }
        }
        
        internal static string OnlyOnMessagesMatching {
            get {
                return ResourceManager.GetString("OnlyOnMessagesMatching", resourceCulture);
            }
        }
        
        internal static string OnlyOpsSetTopic {
            get {
                return ResourceManager.GetString("OnlyOpsSetTopic", resourceCulture);
            }
        }
        
        internal static string OnlyPlaySoundsIfZensaLixIsNotFocused {
            get {
                return ResourceManager.GetString("OnlyPlaySoundsIfZensaLixIsNotFocused", resourceCulture);
            }
        }
        
        internal static string OnlyReplaceWholeWords {
            get {
                return ResourceManager.GetString("OnlyReplaceWholeWords", resourceCulture);
            }
        }
        
        internal static string OnlyShowIfZensaLixIsNotFocused {
            get {
                return ResourceManager.GetString("OnlyShowIfZensaLixIsNotFocused", resourceCulture);
            }
        }
        
        internal static string OnlyShowJoin {
            get {
                return ResourceManager.GetString("OnlyShowJoin", resourceCulture);
            }
        }
        
        internal static string OnlyShowUnreadMessagesCount {
            get {
                return ResourceManager.GetString("OnlyShowUnreadMessagesCount", resourceCulture);
            }
        }
        
        internal static string OnlyTrackAway {
            get {
                return ResourceManager.GetString("OnlyTrackAway", resourceCulture);
            }
        }
        
        internal static string OnTop {
            get {
                return ResourceManager.GetString("OnTop", resourceCulture);
            }
        }
        
        internal static string Op {
            get {
                return ResourceManager.GetString("Op", resourceCulture);
            }
        }
        
        internal static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        internal static string OpenAdvancedServerlist {
            get {
                return ResourceManager.GetString("OpenAdvancedServerlist", resourceCulture);
            }
        }
        
        internal static string OpenAllLinks {
            get {
                return ResourceManager.GetString("OpenAllLinks", resourceCulture);
            }
        }
        
        internal static string OpenANewConnection {
            get {
                return ResourceManager.GetString("OpenANewConnection", resourceCulture);
            }
        }
        
        internal static string OpenComs {
            get {
                return ResourceManager.GetString("OpenComs", resourceCulture);
            }
        }
        
        internal static string Opened0 {
            get {
                return ResourceManager.GetString("Opened0", resourceCulture);
            }
        }
        
        internal static string OpenedCom01 {
            get {
                return ResourceManager.GetString("OpenedCom01", resourceCulture);
            }
        }
        
        internal static string OpenFiles {
            get {
                return ResourceManager.GetString("OpenFiles", resourceCulture);
            }
        }
        
        internal static string OpenFolder {
            get {
                return ResourceManager.GetString("OpenFolder", resourceCulture);
            }
        }
        
        internal static string OpenInBrowser {
            get {
                return ResourceManager.GetString("OpenInBrowser", resourceCulture);
            }
        }
        
        internal static string OpenInCurrentConnection {
            get {
                return ResourceManager.GetString("OpenInCurrentConnection", resourceCulture);
            }
        }
        
        internal static string OpenInExternalEditor {
            get {
                return ResourceManager.GetString("OpenInExternalEditor", resourceCulture);
            }
        }
        
        internal static string OpenInNewConnection {
            get {
                return ResourceManager.GetString("OpenInNewConnection", resourceCulture);
            }
        }
        
        internal static string OpenLinksIn {
            get {
                return ResourceManager.GetString("OpenLinksIn", resourceCulture);
            }
        }
        
        internal static string OpenLinksWithSingleClick {
            get {
                return ResourceManager.GetString("OpenLinksWithSingleClick", resourceCulture);
            }
        }
        
        internal static string OpenNewWindowOnMsg {
            get {
                return ResourceManager.GetString("OpenNewWindowOnMsg", resourceCulture);
            }
        }
        
        internal static string OpenNewWindowsOnDesktop {
            get {
                return ResourceManager.GetString("OpenNewWindowsOnDesktop", resourceCulture);
            }
        }
        
        internal static string OpenNewWinOnPrivate {
            get {
                return ResourceManager.GetString("OpenNewWinOnPrivate", resourceCulture);
            }
        }
        
        internal static string OpenPrivateWindow {
            get {
                return ResourceManager.GetString("OpenPrivateWindow", resourceCulture);
            }
        }
        
        internal static string OpenWith {
            get {
                return ResourceManager.GetString("OpenWith", resourceCulture);
            }
        }
        
        internal static string op32x45x102 {
            get {
                return ResourceManager.GetString("op32x45x102", resourceCulture);
            }
        }
        
        internal static string Options {
            get {
                return ResourceManager.GetString("Options", resourceCulture);
            }
        }
        
        internal static string OptionsWasSaved {
            get {
                return ResourceManager.GetString("OptionsWasSaved", resourceCulture);
            }
        }
        
        internal static string Order {
            get {
                return ResourceManager.GetString("Order", resourceCulture);
            }
        }
        
        internal static string OrganizeFavorites {
            get {
                return ResourceManager.GetString("OrganizeFavorites", resourceCulture);
            }
        }
        
        internal static string OrGotAGreatIdeaForNewFeaturesTryAskingInOur {
            get {
                return ResourceManager.GetString("OrGotAGreatIdeaForNewFeaturesTryAskingInOur", resourceCulture);
            }
        }
        
        internal static string Other {
            get {
                return ResourceManager.GetString("Other", resourceCulture);
            }
        }
        
        internal static string OtherNetworks {
            get {
                return ResourceManager.GetString("OtherNetworks", resourceCulture);
            }
        }
        
        internal static string Others {
            get {
                return ResourceManager.GetString("Others", resourceCulture);
            }
        }
        
        internal static string OtherTips {
            get {
                return ResourceManager.GetString("OtherTips", resourceCulture);
            }
        }
        
        internal static string OutOfMemory {
            get {
                return ResourceManager.GetString("OutOfMemory", resourceCulture);
            }
        }
        
        internal static string Output {
            get {
                return ResourceManager.GetString("Output", resourceCulture);
            }
        }
        
        internal static string OverrideWindowsThemeColors {
            get {
                return ResourceManager.GetString("OverrideWindowsThemeColors", resourceCulture);
            }
        }
        
        internal static string Overwrite {
            get {
                return ResourceManager.GetString("Overwrite", resourceCulture);
            }
        }
        
        internal static string PanelsIs0 {
            get {
                return ResourceManager.GetString("PanelsIs0", resourceCulture);
            }
        }
        
        internal static string Paragraph {
            get {
                return ResourceManager.GetString("Paragraph", resourceCulture);
            }
        }
        
        internal static string Part {
            get {
                return ResourceManager.GetString("Part", resourceCulture);
            }
        }
        
        internal static string Parts {
            get {
                return ResourceManager.GetString("Parts", resourceCulture);
            }
        }
        
        internal static string Parts23 {
            get {
                return ResourceManager.GetString("Parts23", resourceCulture);
            }
        }
        
        internal static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        internal static string Paste {
            get {
                return ResourceManager.GetString("Paste", resourceCulture);
            }
        }
        
        internal static string PasteSubmit {
            get {
                return ResourceManager.GetString("PasteSubmit", resourceCulture);
            }
        }
        
        internal static string PathToPlaylist {
            get {
                return ResourceManager.GetString("PathToPlaylist", resourceCulture);
            }
        }
        
        internal static string PathToWinamp {
            get {
                return ResourceManager.GetString("PathToWinamp", resourceCulture);
            }
        }
        
        internal static string Pause {
            get {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }
        
        internal static string Paused {
            get {
                return ResourceManager.GetString("Paused", resourceCulture);
            }
        }
        
        internal static string PerformWhois {
            get {
                return ResourceManager.GetString("PerformWhois", resourceCulture);
            }
        }
        
        internal static string PictureFiles {
            get {
                return ResourceManager.GetString("PictureFiles", resourceCulture);
            }
        }
        
        internal static string Ping {
            get {
                return ResourceManager.GetString("Ping", resourceCulture);
            }
        }
        
        internal static string PingPong {
            get {
                return ResourceManager.GetString("PingPong", resourceCulture);
            }
        }
        
        internal static string PingTimeoutDisconnecting {
            get {
                return ResourceManager.GetString("PingTimeoutDisconnecting", resourceCulture);
            }
        }
        
        internal static string Pinned {
            get {
                return ResourceManager.GetString("Pinned", resourceCulture);
            }
        }
        
        internal static string Pixels {
            get {
                return ResourceManager.GetString("Pixels", resourceCulture);
            }
        }
        
        internal static string PixelSpacing {
            get {
                return ResourceManager.GetString("PixelSpacing", resourceCulture);
            }
        }
        
        internal static string Play {
            get {
                return ResourceManager.GetString("Play", resourceCulture);
            }
        }
        
        internal static string PlaybackOfComplete {
            get {
                return ResourceManager.GetString("PlaybackOfComplete", resourceCulture);
            }
        }
        
        internal static string PlayCentral {
            get {
                return ResourceManager.GetString("PlayCentral", resourceCulture);
            }
        }
        
        internal static string PlayFile {
            get {
                return ResourceManager.GetString("PlayFile", resourceCulture);
            }
        }
        
        internal static string PlayInActiveWindows {
            get {
                return ResourceManager.GetString("PlayInActiveWindows", resourceCulture);
            }
        }
        
        internal static string PlayMessageSoundsActiveWindow {
            get {
                return ResourceManager.GetString("PlayMessageSoundsActiveWindow", resourceCulture);
            }
        }
        
        internal static string PlayMethod {
            get {
                return ResourceManager.GetString("PlayMethod", resourceCulture);
            }
        }
        
        internal static string PlayNextSong {
            get {
                return ResourceManager.GetString("PlayNextSong", resourceCulture);
            }
        }
        
        internal static string PlayPreviousSong {
            get {
                return ResourceManager.GetString("PlayPreviousSong", resourceCulture);
            }
        }
        
        internal static string PlayQueue {
            get {
                return ResourceManager.GetString("PlayQueue", resourceCulture);
            }
        }
        
        internal static string Playsound {
            get {
                return ResourceManager.GetString("Playsound", resourceCulture);
            }
        }
        
        internal static string PlayTo {
            get {
                return ResourceManager.GetString("PlayTo", resourceCulture);
            }
        }
        
        internal static string PleaseChangeYourNickTypeNickNewnick {
            get {
                return ResourceManager.GetString("PleaseChangeYourNickTypeNickNewnick", resourceCulture);
            }
        }
        
        internal static string PleaseChooseOrTypeANetwork {
            get {
                return ResourceManager.GetString("PleaseChooseOrTypeANetwork", resourceCulture);
            }
        }
        
        internal static string PleaseTypeAServername {
            get {
                return ResourceManager.GetString("PleaseTypeAServername", resourceCulture);
            }
        }
        
        internal static string Plugin {
            get {
                return ResourceManager.GetString("Plugin", resourceCulture);
            }
        }
        
        internal static string Plugin0CausedAnError1 {
            get {
                return ResourceManager.GetString("Plugin0CausedAnError1", resourceCulture);
            }
        }
        
        internal static string PluginDownload {
            get {
                return ResourceManager.GetString("PluginDownload", resourceCulture);
            }
        }
        
        internal static string PluginError {
            get {
                return ResourceManager.GetString("PluginError", resourceCulture);
            }
        }
        
        internal static string PluginInstalledloaded {
            get {
                return ResourceManager.GetString("PluginInstalledloaded", resourceCulture);
            }
        }
        
        internal static string PluginListWasReloaded {
            get {
                return ResourceManager.GetString("PluginListWasReloaded", resourceCulture);
            }
        }
        
        internal static string Plugins {
            get {
                return ResourceManager.GetString("Plugins", resourceCulture);
            }
        }
        
        internal static string PluginWasInstalledAndLoaded {
            get {
                return ResourceManager.GetString("PluginWasInstalledAndLoaded", resourceCulture);
            }
        }
        
        internal static string Popup {
            get {
                return ResourceManager.GetString("Popup", resourceCulture);
            }
        }
        
        internal static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }
        
        internal static string PortrangeEnd {
            get {
                return ResourceManager.GetString("PortrangeEnd", resourceCulture);
            }
        }
        
        internal static string PortrangeStart {
            get {
                return ResourceManager.GetString("PortrangeStart", resourceCulture);
            }
        }
        
        internal static string Ports {
            get {
                return ResourceManager.GetString("Ports", resourceCulture);
            }
        }
        
        internal static string Position {
            get {
                return ResourceManager.GetString("Position", resourceCulture);
            }
        }
        
        internal static string Prefix {
            get {
                return ResourceManager.GetString("Prefix", resourceCulture);
            }
        }
        
        internal static string PrefixChannelAdmin {
            get {
                return ResourceManager.GetString("PrefixChannelAdmin", resourceCulture);
            }
        }
        
        internal static string PrefixChannelHalfop {
            get {
                return ResourceManager.GetString("PrefixChannelHalfop", resourceCulture);
            }
        }
        
        internal static string PrefixChannelOp {
            get {
                return ResourceManager.GetString("PrefixChannelOp", resourceCulture);
            }
        }
        
        internal static string PrefixChannelOwner {
            get {
                return ResourceManager.GetString("PrefixChannelOwner", resourceCulture);
            }
        }
        
        internal static string PrefixVoice {
            get {
                return ResourceManager.GetString("PrefixVoice", resourceCulture);
            }
        }
        
        internal static string PressAddNewNetwork {
            get {
                return ResourceManager.GetString("PressAddNewNetwork", resourceCulture);
            }
        }
        
        internal static string PressGetListToGetAListOfChannels {
            get {
                return ResourceManager.GetString("PressGetListToGetAListOfChannels", resourceCulture);
            }
        }
        
        internal static string PreventSleepFileTransfers {
            get {
                return ResourceManager.GetString("PreventSleepFileTransfers", resourceCulture);
            }
        }
        
        internal static string Preview {
            get {
                return ResourceManager.GetString("Preview", resourceCulture);
            }
        }
        
        internal static string Previous {
            get {
                return ResourceManager.GetString("Previous", resourceCulture);
            }
        }
        
        internal static string PrioritizeIPv6 {
            get {
                return ResourceManager.GetString("PrioritizeIPv6", resourceCulture);
            }
        }
        
        internal static string PrioritizeNicklist {
            get {
                return ResourceManager.GetString("PrioritizeNicklist", resourceCulture);
            }
        }
        
        internal static string PrioritizeTopToBottomPanels {
            get {
                return ResourceManager.GetString("PrioritizeTopToBottomPanels", resourceCulture);
            }
        }
        
        internal static string Priority {
            get {
                return ResourceManager.GetString("Priority", resourceCulture);
            }
        }
        
        internal static string Private {
            get {
                return ResourceManager.GetString("Private", resourceCulture);
            }
        }
        
        internal static string PrivateBuffer {
            get {
                return ResourceManager.GetString("PrivateBuffer", resourceCulture);
            }
        }
        
        internal static string PrivateCtcp {
            get {
                return ResourceManager.GetString("PrivateCtcp", resourceCulture);
            }
        }
        
        internal static string PrivateHeight {
            get {
                return ResourceManager.GetString("PrivateHeight", resourceCulture);
            }
        }
        
        internal static string PrivateKeyPassword {
            get {
                return ResourceManager.GetString("PrivateKeyPassword", resourceCulture);
            }
        }
        
        internal static string PrivateMessage {
            get {
                return ResourceManager.GetString("PrivateMessage", resourceCulture);
            }
        }
        
        internal static string PrivateMessageFrom0 {
            get {
                return ResourceManager.GetString("PrivateMessageFrom0", resourceCulture);
            }
        }
        
        internal static string PrivateMessages {
            get {
                return ResourceManager.GetString("PrivateMessages", resourceCulture);
            }
        }
        
        internal static string PrivateNotice {
            get {
                return ResourceManager.GetString("PrivateNotice", resourceCulture);
            }
        }
        
        internal static string PrivateTips {
            get {
                return ResourceManager.GetString("PrivateTips", resourceCulture);
            }
        }
        
        internal static string PrivateWidth {
            get {
                return ResourceManager.GetString("PrivateWidth", resourceCulture);
            }
        }
        
        internal static string PrivMessages {
            get {
                return ResourceManager.GetString("PrivMessages", resourceCulture);
            }
        }
        
        internal static string PrivTitles {
            get {
                return ResourceManager.GetString("PrivTitles", resourceCulture);
            }
        }
        
        internal static string Protect {
            get {
                return ResourceManager.GetString("Protect", resourceCulture);
            }
        }
        
        internal static string Protocol {
            get {
                return ResourceManager.GetString("Protocol", resourceCulture);
            }
        }
        
        internal static string Proxy {
            get {
                return ResourceManager.GetString("Proxy", resourceCulture);
            }
        }
        
        internal static string ProxyIs0 {
            get {
                return ResourceManager.GetString("ProxyIs0", resourceCulture);
            }
        }
        
        internal static string Query {
            get {
                return ResourceManager.GetString("Query", resourceCulture);
            }
        }
        
        internal static string Queue {
            get {
                return ResourceManager.GetString("Queue", resourceCulture);
            }
        }
        
        internal static string QuickConnect {
            get {
                return ResourceManager.GetString("QuickConnect", resourceCulture);
            }
        }
        
        internal static string QuickSelect {
            get {
                return ResourceManager.GetString("QuickSelect", resourceCulture);
            }
        }
        
        internal static string QuietList {
            get {
                return ResourceManager.GetString("QuietList", resourceCulture);
            }
        }
        
        internal static string Quiets {
            get {
                return ResourceManager.GetString("Quiets", resourceCulture);
            }
        }
        
        internal static string Quit {
            get {
                return ResourceManager.GetString("Quit", resourceCulture);
            }
        }
        
        internal static string QuitMessage {
            get {
                return ResourceManager.GetString("QuitMessage", resourceCulture);
            }
        }
        
        internal static string Quits {
            get {
                return ResourceManager.GetString("Quits", resourceCulture);
            }
        }
        
        internal static string RandomNickColors {
            get {
                return ResourceManager.GetString("RandomNickColors", resourceCulture);
            }
        }
        
        internal static string Raw {
            get {
                return ResourceManager.GetString("Raw", resourceCulture);
            }
        }
        
        internal static string Rawlog {
            get {
                return ResourceManager.GetString("Rawlog", resourceCulture);
            }
        }
        
        internal static string Reason {
            get {
                return ResourceManager.GetString("Reason", resourceCulture);
            }
        }
        
        internal static string ReceivedFiles {
            get {
                return ResourceManager.GetString("ReceivedFiles", resourceCulture);
            }
        }
        
        internal static string RecentFiles {
            get {
                return ResourceManager.GetString("RecentFiles", resourceCulture);
            }
        }
        
        internal static string Reconnect {
            get {
                return ResourceManager.GetString("Reconnect", resourceCulture);
            }
        }
        
        internal static string ReConnectAll {
            get {
                return ResourceManager.GetString("ReConnectAll", resourceCulture);
            }
        }
        
        internal static string Reconnecting {
            get {
                return ResourceManager.GetString("Reconnecting", resourceCulture);
            }
        }
        
        internal static string ReconnectOnResumeFromSleep {
            get {
                return ResourceManager.GetString("ReconnectOnResumeFromSleep", resourceCulture);
            }
        }
        
        internal static string ReconnectOnServerDisconnect {
            get {
                return ResourceManager.GetString("ReconnectOnServerDisconnect", resourceCulture);
            }
        }
        
        internal static string Redo {
            get {
                return ResourceManager.GetString("Redo", resourceCulture);
            }
        }
        
        internal static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        internal static string RegainNickEvery {
            get {
                return ResourceManager.GetString("RegainNickEvery", resourceCulture);
            }
        }
        
        internal static string Regex {
            get {
                return ResourceManager.GetString("Regex", resourceCulture);
            }
        }
        
        internal static string RegisteredCom0 {
            get {
                return ResourceManager.GetString("RegisteredCom0", resourceCulture);
            }
        }
        
        internal static string Rejoin {
            get {
                return ResourceManager.GetString("Rejoin", resourceCulture);
            }
        }
        
        internal static string RejoinChannelsOnKick {
            get {
                return ResourceManager.GetString("RejoinChannelsOnKick", resourceCulture);
            }
        }
        
        internal static string RejoinChannelsOnReconnect {
            get {
                return ResourceManager.GetString("RejoinChannelsOnReconnect", resourceCulture);
            }
        }
        
        internal static string Rejoined0 {
            get {
                return ResourceManager.GetString("Rejoined0", resourceCulture);
            }
        }
        
        internal static string Rejoining {
            get {
                return ResourceManager.GetString("Rejoining", resourceCulture);
            }
        }
        
        internal static string Rejoining0 {
            get {
                return ResourceManager.GetString("Rejoining0", resourceCulture);
            }
        }
        
        internal static string Reload {
            get {
                return ResourceManager.GetString("Reload", resourceCulture);
            }
        }
        
        internal static string ReLoadedAliases0 {
            get {
                return ResourceManager.GetString("ReLoadedAliases0", resourceCulture);
            }
        }
        
        internal static string ReLoadedScript0 {
            get {
                return ResourceManager.GetString("ReLoadedScript0", resourceCulture);
            }
        }
        
        internal static string Remaining {
            get {
                return ResourceManager.GetString("Remaining", resourceCulture);
            }
        }
        
        internal static string RemoteCertificate {
            get {
                return ResourceManager.GetString("RemoteCertificate", resourceCulture);
            }
        }
        
        internal static string RemoteDefaultUserlevelIs {
            get {
                return ResourceManager.GetString("RemoteDefaultUserlevelIs", resourceCulture);
            }
        }
        
        internal static string RemoteUsersList {
            get {
                return ResourceManager.GetString("RemoteUsersList", resourceCulture);
            }
        }
        
        internal static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        internal static string Remove0FromDictionary {
            get {
                return ResourceManager.GetString("Remove0FromDictionary", resourceCulture);
            }
        }
        
        internal static string RemoveAndDelete {
            get {
                return ResourceManager.GetString("RemoveAndDelete", resourceCulture);
            }
        }
        
        internal static string RemoveBanIn {
            get {
                return ResourceManager.GetString("RemoveBanIn", resourceCulture);
            }
        }
        
        internal static string Removed0 {
            get {
                return ResourceManager.GetString("Removed0", resourceCulture);
            }
        }
        
        internal static string Removed0FfromNotifyList {
            get {
                return ResourceManager.GetString("Removed0FfromNotifyList", resourceCulture);
            }
        }
        
        internal static string Removed0FromAutoOpList {
            get {
                return ResourceManager.GetString("Removed0FromAutoOpList", resourceCulture);
            }
        }
        
        internal static string Removed0FromColorList {
            get {
                return ResourceManager.GetString("Removed0FromColorList", resourceCulture);
            }
        }
        
        internal static string Removed0FromIconList {
            get {
                return ResourceManager.GetString("Removed0FromIconList", resourceCulture);
            }
        }
        
        internal static string Removed0FromUserlist {
            get {
                return ResourceManager.GetString("Removed0FromUserlist", resourceCulture);
            }
        }
        
        internal static string Removed0NicksFromNotifylist {
            get {
                return ResourceManager.GetString("Removed0NicksFromNotifylist", resourceCulture);
            }
        }
        
        internal static string RemovedFromIgnorelist {
            get {
                return ResourceManager.GetString("RemovedFromIgnorelist", resourceCulture);
            }
        }
        
        internal static string RemovedItem0FromColorList {
            get {
                return ResourceManager.GetString("RemovedItem0FromColorList", resourceCulture);
            }
        }
        
        internal static string RemovedItem0FromIconList {
            get {
                return ResourceManager.GetString("RemovedItem0FromIconList", resourceCulture);
            }
        }
        
        internal static string RemovedLevelsFrom0Users {
            get {
                return ResourceManager.GetString("RemovedLevelsFrom0Users", resourceCulture);
            }
        }
        
        internal static string RemoveFromFavorites {
            get {
                return ResourceManager.GetString("RemoveFromFavorites", resourceCulture);
            }
        }
        
        internal static string Removein {
            get {
                return ResourceManager.GetString("Removein", resourceCulture);
            }
        }
        
        internal static string RemoveLogFilesOlderThan {
            get {
                return ResourceManager.GetString("RemoveLogFilesOlderThan", resourceCulture);
            }
        }
        
        internal static string RemovePanel {
            get {
                return ResourceManager.GetString("RemovePanel", resourceCulture);
            }
        }
        
        internal static string RemoveTab {
            get {
                return ResourceManager.GetString("RemoveTab", resourceCulture);
            }
        }
        
        internal static string RemoveUnusedSavedWindows {
            get {
                return ResourceManager.GetString("RemoveUnusedSavedWindows", resourceCulture);
            }
        }
        
        internal static string Rename {
            get {
                return ResourceManager.GetString("Rename", resourceCulture);
            }
        }
        
        internal static string Renamed0To1 {
            get {
                return ResourceManager.GetString("Renamed0To1", resourceCulture);
            }
        }
        
        internal static string Replace {
            get {
                return ResourceManager.GetString("Replace", resourceCulture);
            }
        }
        
        internal static string ReplaceAll {
            get {
                return ResourceManager.GetString("ReplaceAll", resourceCulture);
            }
        }
        
        internal static string Replaced0Alias {
            get {
                return ResourceManager.GetString("Replaced0Alias", resourceCulture);
            }
        }
        
        internal static string ReportBug {
            get {
                return ResourceManager.GetString("ReportBug", resourceCulture);
            }
        }
        
        internal static string Reset {
            get {
                return ResourceManager.GetString("Reset", resourceCulture);
            }
        }
        
        internal static string ResetAll {
            get {
                return ResourceManager.GetString("ResetAll", resourceCulture);
            }
        }
        
        internal static string ResetAllWindowSizes {
            get {
                return ResourceManager.GetString("ResetAllWindowSizes", resourceCulture);
            }
        }
        
        internal static string ResetDefault {
            get {
                return ResourceManager.GetString("ResetDefault", resourceCulture);
            }
        }
    }
}
