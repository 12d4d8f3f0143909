namespace ZensaLix {
    internal partial class Language {
        
        internal static string InOrderToUseSpellChecking {
            get {
                return ResourceManager.GetString("InOrderToUseSpellChecking", resourceCulture);
            }
        }
        
        internal static string InOrderToUseThe0NowPlaying {
            get {
                return ResourceManager.GetString("InOrderToUseThe0NowPlaying", resourceCulture);
            }
        }
        
        internal static string InputRequest {
            get {
                return ResourceManager.GetString("InputRequest", resourceCulture);
            }
        }
        
        internal static string InServer {
            get {
                return ResourceManager.GetString("InServer", resourceCulture);
            }
        }
        
        internal static string Install {
            get {
                return ResourceManager.GetString("Install", resourceCulture);
            }
        }
        
        internal static string InstallNew {
            get {
                return ResourceManager.GetString("InstallNew", resourceCulture);
            }
        }
        
        internal static string InstallPathIs0 {
            get {
                return ResourceManager.GetString("InstallPathIs0", resourceCulture);
            }
        }
        
        internal static string InstallPlugins {
            get {
                return ResourceManager.GetString("InstallPlugins", resourceCulture);
            }
        }
        
        internal static string InStatus {
            get {
                return ResourceManager.GetString("InStatus", resourceCulture);
            }
        }
        
        internal static string InsufficientParameters {
            get {
                return ResourceManager.GetString("InsufficientParameters", resourceCulture);
            }
        }
        
        internal static string InvalidDialog0 {
            get {
                return ResourceManager.GetString("InvalidDialog0", resourceCulture);
            }
        }
        
        internal static string InvalidFormat {
            get {
                return ResourceManager.GetString("InvalidFormat", resourceCulture);
            }
        }
        
        internal static string InvalidImageSize {
            get {
                return ResourceManager.GetString("InvalidImageSize", resourceCulture);
            }
        }
        
        internal static string InvalidParameters {
            get {
                return ResourceManager.GetString("InvalidParameters", resourceCulture);
            }
        }
        
        internal static string InvalidWindow {
            get {
                return ResourceManager.GetString("InvalidWindow", resourceCulture);
            }
        }
        
        internal static string InvertSelection {
            get {
                return ResourceManager.GetString("InvertSelection", resourceCulture);
            }
        }
        
        internal static string Invite {
            get {
                return ResourceManager.GetString("Invite", resourceCulture);
            }
        }
        
        internal static string Invited1To2 {
            get {
                return ResourceManager.GetString("Invited1To2", resourceCulture);
            }
        }
        
        internal static string InviteList {
            get {
                return ResourceManager.GetString("InviteList", resourceCulture);
            }
        }
        
        internal static string InviteOnly {
            get {
                return ResourceManager.GetString("InviteOnly", resourceCulture);
            }
        }
        
        internal static string Invites {
            get {
                return ResourceManager.GetString("Invites", resourceCulture);
            }
        }
        
        internal static string InvitesYouToJoin1 {
            get {
                return ResourceManager.GetString("InvitesYouToJoin1", resourceCulture);
            }
        }
        
        internal static string IP {
            get {
                return ResourceManager.GetString("IP", resourceCulture);
            }
        }
        
        internal static string IpAddress {
            get {
                return ResourceManager.GetString("IpAddress", resourceCulture);
            }
        }
        
        internal static string Is_SSL {
            get {
                return ResourceManager.GetString("Is_SSL", resourceCulture);
            }
        }
        
        internal static string IsBouncingForUserToSong {
            get {
                return ResourceManager.GetString("IsBouncingForUserToSong", resourceCulture);
            }
        }
        
        internal static string IsBouncingToSong {
            get {
                return ResourceManager.GetString("IsBouncingToSong", resourceCulture);
            }
        }
        
        internal static string IsNotInAutoOpList {
            get {
                return ResourceManager.GetString("IsNotInAutoOpList", resourceCulture);
            }
        }
        
        internal static string IsNowKnownAs1 {
            get {
                return ResourceManager.GetString("IsNowKnownAs1", resourceCulture);
            }
        }
        
        internal static string isOffline {
            get {
                return ResourceManager.GetString("isOffline", resourceCulture);
            }
        }
        
        internal static string isOnline {
            get {
                return ResourceManager.GetString("isOnline", resourceCulture);
            }
        }
        
        internal static string Italic {
            get {
                return ResourceManager.GetString("Italic", resourceCulture);
            }
        }
        
        internal static string Join {
            get {
                return ResourceManager.GetString("Join", resourceCulture);
            }
        }
        
        internal static string Join0 {
            get {
                return ResourceManager.GetString("Join0", resourceCulture);
            }
        }
        
        internal static string JoinChannel {
            get {
                return ResourceManager.GetString("JoinChannel", resourceCulture);
            }
        }
        
        internal static string JoinChannels {
            get {
                return ResourceManager.GetString("JoinChannels", resourceCulture);
            }
        }
        
        internal static string JoinChannelsWhenInvited {
            get {
                return ResourceManager.GetString("JoinChannelsWhenInvited", resourceCulture);
            }
        }
        
        internal static string JoinOnConnect {
            get {
                return ResourceManager.GetString("JoinOnConnect", resourceCulture);
            }
        }
        
        internal static string JoinPartsQuits {
            get {
                return ResourceManager.GetString("JoinPartsQuits", resourceCulture);
            }
        }
        
        internal static string Joins {
            get {
                return ResourceManager.GetString("Joins", resourceCulture);
            }
        }
        
        internal static string Joins2 {
            get {
                return ResourceManager.GetString("Joins2", resourceCulture);
            }
        }
        
        internal static string Jointhesechannels {
            get {
                return ResourceManager.GetString("Jointhesechannels", resourceCulture);
            }
        }
        
        internal static string JoinThisChannels {
            get {
                return ResourceManager.GetString("JoinThisChannels", resourceCulture);
            }
        }
        
        internal static string KeepChannelsOpenOnKick {
            get {
                return ResourceManager.GetString("KeepChannelsOpenOnKick", resourceCulture);
            }
        }
        
        internal static string KeepChannelsOpenOnPart {
            get {
                return ResourceManager.GetString("KeepChannelsOpenOnPart", resourceCulture);
            }
        }
        
        internal static string Key {
            get {
                return ResourceManager.GetString("Key", resourceCulture);
            }
        }
        
        internal static string Kick {
            get {
                return ResourceManager.GetString("Kick", resourceCulture);
            }
        }
        
        internal static string Kicks {
            get {
                return ResourceManager.GetString("Kicks", resourceCulture);
            }
        }
        
        internal static string Lag {
            get {
                return ResourceManager.GetString("Lag", resourceCulture);
            }
        }
        
        internal static string Languages {
            get {
                return ResourceManager.GetString("Languages", resourceCulture);
            }
        }

        internal static string Last_spoke_order {
            get {
                return ResourceManager.GetString("Last_spoke_order", resourceCulture);
            }
        }

        internal static string Layout {
            get {
                return ResourceManager.GetString("Layout", resourceCulture);
            }
        }
        
        internal static string Left {
            get {
                return ResourceManager.GetString("Left", resourceCulture);
            }
        }
        
        internal static string LeftBorder {
            get {
                return ResourceManager.GetString("LeftBorder", resourceCulture);
            }
        }
        
        internal static string LimitTextTo {
            get {
                return ResourceManager.GetString("LimitTextTo", resourceCulture);
            }
        }
        
        internal static string LimitTo {
            get {
                return ResourceManager.GetString("LimitTo", resourceCulture);
            }
        }
        
        internal static string Line {
            get {
                return ResourceManager.GetString("Line", resourceCulture);
            }
        }
        
        internal static string LineBackground {
            get {
                return ResourceManager.GetString("LineBackground", resourceCulture);
            }
        }
        
        internal static string LineBorder {
            get {
                return ResourceManager.GetString("LineBorder", resourceCulture);
            }
        }
        
        internal static string LineMarker {
            get {
                return ResourceManager.GetString("LineMarker", resourceCulture);
            }
        }
        
        internal static string LinemarkerIs0 {
            get {
                return ResourceManager.GetString("LinemarkerIs0", resourceCulture);
            }
        }
        
        internal static string LineMarkerSize {
            get {
                return ResourceManager.GetString("LineMarkerSize", resourceCulture);
            }
        }
        
        internal static string LineNumber0ErrorNumber {
            get {
                return ResourceManager.GetString("LineNumber0ErrorNumber", resourceCulture);
            }
        }
        
        internal static string LineNumbers {
            get {
                return ResourceManager.GetString("LineNumbers", resourceCulture);
            }
        }
        
        internal static string Lines {
            get {
                return ResourceManager.GetString("Lines", resourceCulture);
            }
        }
        
        internal static string LinesOfText {
            get {
                return ResourceManager.GetString("LinesOfText", resourceCulture);
            }
        }
        
        internal static string LineSpacing {
            get {
                return ResourceManager.GetString("LineSpacing", resourceCulture);
            }
        }
        
        internal static string LineText {
            get {
                return ResourceManager.GetString("LineText", resourceCulture);
            }
        }
        
        internal static string Link {
            get {
                return ResourceManager.GetString("Link", resourceCulture);
            }
        }
        
        internal static string LinkRequest {
            get {
                return ResourceManager.GetString("LinkRequest", resourceCulture);
            }
        }
        
        internal static string Links {
            get {
                return ResourceManager.GetString("Links", resourceCulture);
            }
        }
        
        internal static string LinksFontWeight {
            get {
                return ResourceManager.GetString("LinksFontWeight", resourceCulture);
            }
        }
        
        internal static string LinkWarning {
            get {
                return ResourceManager.GetString("LinkWarning", resourceCulture);
            }
        }
        
        internal static string List {
            get {
                return ResourceManager.GetString("List", resourceCulture);
            }
        }
        
        internal static string Listed0Channels {
            get {
                return ResourceManager.GetString("Listed0Channels", resourceCulture);
            }
        }
        
        internal static string Listen {
            get {
                return ResourceManager.GetString("Listen", resourceCulture);
            }
        }
        
        internal static string Listening {
            get {
                return ResourceManager.GetString("Listening", resourceCulture);
            }
        }
        
        internal static string ListingChannels {
            get {
                return ResourceManager.GetString("ListingChannels", resourceCulture);
            }
        }
        
        internal static string Lists {
            get {
                return ResourceManager.GetString("Lists", resourceCulture);
            }
        }
        
        internal static string Load {
            get {
                return ResourceManager.GetString("Load", resourceCulture);
            }
        }
        
        internal static string Loaded {
            get {
                return ResourceManager.GetString("Loaded", resourceCulture);
            }
        }
        
        internal static string LoadedAliases0 {
            get {
                return ResourceManager.GetString("LoadedAliases0", resourceCulture);
            }
        }
        
        internal static string LoadedHashTable0From1 {
            get {
                return ResourceManager.GetString("LoadedHashTable0From1", resourceCulture);
            }
        }
        
        internal static string LoadedNicklistButtonsFrom0 {
            get {
                return ResourceManager.GetString("LoadedNicklistButtonsFrom0", resourceCulture);
            }
        }
        
        internal static string LoadedScript0 {
            get {
                return ResourceManager.GetString("LoadedScript0", resourceCulture);
            }
        }
        
        internal static string LoadedUsersFrom {
            get {
                return ResourceManager.GetString("LoadedUsersFrom", resourceCulture);
            }
        }
        
        internal static string LoadedVariablesFrom0 {
            get {
                return ResourceManager.GetString("LoadedVariablesFrom0", resourceCulture);
            }
        }
        
        internal static string LockBars {
            get {
                return ResourceManager.GetString("LockBars", resourceCulture);
            }
        }
        
        internal static string Locked {
            get {
                return ResourceManager.GetString("Locked", resourceCulture);
            }
        }
        
        internal static string LockFiles {
            get {
                return ResourceManager.GetString("LockFiles", resourceCulture);
            }
        }
        
        internal static string LockNicklist {
            get {
                return ResourceManager.GetString("LockNicklist", resourceCulture);
            }
        }
        
        internal static string LockTopic {
            get {
                return ResourceManager.GetString("LockTopic", resourceCulture);
            }
        }
        
        internal static string LogChannels {
            get {
                return ResourceManager.GetString("LogChannels", resourceCulture);
            }
        }
        
        internal static string LogFolder {
            get {
                return ResourceManager.GetString("LogFolder", resourceCulture);
            }
        }
        
        internal static string LoggedOffline {
            get {
                return ResourceManager.GetString("LoggedOffline", resourceCulture);
            }
        }
        
        internal static string loggedOnline {
            get {
                return ResourceManager.GetString("loggedOnline", resourceCulture);
            }
        }
        
        internal static string Logging {
            get {
                return ResourceManager.GetString("Logging", resourceCulture);
            }
        }
        
        internal static string LoggingOn {
            get {
                return ResourceManager.GetString("LoggingOn", resourceCulture);
            }
        }
        
        internal static string LogHiddenEvents {
            get {
                return ResourceManager.GetString("LogHiddenEvents", resourceCulture);
            }
        }
        
        internal static string LoginMethod {
            get {
                return ResourceManager.GetString("LoginMethod", resourceCulture);
            }
        }
        
        internal static string LoginTime {
            get {
                return ResourceManager.GetString("LoginTime", resourceCulture);
            }
        }
        
        internal static string LogLinkCharacter {
            get {
                return ResourceManager.GetString("LogLinkCharacter", resourceCulture);
            }
        }
        
        internal static string LogNickcolumnCharacter {
            get {
                return ResourceManager.GetString("LogNickcolumnCharacter", resourceCulture);
            }
        }
        
        internal static string LogOn {
            get {
                return ResourceManager.GetString("LogOn", resourceCulture);
            }
        }
        
        internal static string LogPrivatechat {
            get {
                return ResourceManager.GetString("LogPrivatechat", resourceCulture);
            }
        }
        
        internal static string Logs {
            get {
                return ResourceManager.GetString("Logs", resourceCulture);
            }
        }
        
        internal static string LogServers {
            get {
                return ResourceManager.GetString("LogServers", resourceCulture);
            }
        }
        
        internal static string LogSessionStartClose {
            get {
                return ResourceManager.GetString("LogSessionStartClose", resourceCulture);
            }
        }
        
        internal static string LookingUp0 {
            get {
                return ResourceManager.GetString("LookingUp0", resourceCulture);
            }
        }
        
        internal static string LookingUp0UserInfo {
            get {
                return ResourceManager.GetString("LookingUp0UserInfo", resourceCulture);
            }
        }
        
        internal static string LookupFailed {
            get {
                return ResourceManager.GetString("LookupFailed", resourceCulture);
            }
        }
        
        internal static string LowPing {
            get {
                return ResourceManager.GetString("LowPing", resourceCulture);
            }
        }
        
        internal static string MadeHashTable01 {
            get {
                return ResourceManager.GetString("MadeHashTable01", resourceCulture);
            }
        }
        
        internal static string Main {
            get {
                return ResourceManager.GetString("Main", resourceCulture);
            }
        }
        
        internal static string MainBackground {
            get {
                return ResourceManager.GetString("MainBackground", resourceCulture);
            }
        }
        
        internal static string MainWindowTitle {
            get {
                return ResourceManager.GetString("MainWindowTitle", resourceCulture);
            }
        }
        
        internal static string MakeCertainPartOfMessagesBold {
            get {
                return ResourceManager.GetString("MakeCertainPartOfMessagesBold", resourceCulture);
            }
        }
        
        internal static string MakeSeparateFolderForEachServer {
            get {
                return ResourceManager.GetString("MakeSeparateFolderForEachServer", resourceCulture);
            }
        }
        
        internal static string MarkAsRead {
            get {
                return ResourceManager.GetString("MarkAsRead", resourceCulture);
            }
        }
        
        internal static string Marked0With1 {
            get {
                return ResourceManager.GetString("Marked0With1", resourceCulture);
            }
        }
        
        internal static string MarkServerAsRead {
            get {
                return ResourceManager.GetString("MarkServerAsRead", resourceCulture);
            }
        }
        
        internal static string Matches {
            get {
                return ResourceManager.GetString("Matches", resourceCulture);
            }
        }
        
        internal static string MatchOn {
            get {
                return ResourceManager.GetString("MatchOn", resourceCulture);
            }
        }
        
        internal static string Maxbuffer {
            get {
                return ResourceManager.GetString("Maxbuffer", resourceCulture);
            }
        }
        
        internal static string MaxBuffer_ {
            get {
                return ResourceManager.GetString("MaxBuffer_", resourceCulture);
            }
        }
        
        internal static string MaxBufferLines {
            get {
                return ResourceManager.GetString("MaxBufferLines", resourceCulture);
            }
        }
        
        internal static string MaxFileCacheSize {
            get {
                return ResourceManager.GetString("MaxFileCacheSize", resourceCulture);
            }
        }
        
        internal static string MaxFileSize {
            get {
                return ResourceManager.GetString("MaxFileSize", resourceCulture);
            }
        }
        
        internal static string MaxHistory {
            get {
                return ResourceManager.GetString("MaxHistory", resourceCulture);
            }
        }
        
        internal static string Maximize {
            get {
                return ResourceManager.GetString("Maximize", resourceCulture);
            }
        }
        
        internal static string MaxNumberOfLines {
            get {
                return ResourceManager.GetString("MaxNumberOfLines", resourceCulture);
            }
        }
        
        internal static string MaxPlaylistSearchOutput {
            get {
                return ResourceManager.GetString("MaxPlaylistSearchOutput", resourceCulture);
            }
        }
        
        internal static string Maxusers {
            get {
                return ResourceManager.GetString("Maxusers", resourceCulture);
            }
        }
        
        internal static string Media {
            get {
                return ResourceManager.GetString("Media", resourceCulture);
            }
        }
        
        internal static string MediaPlayer {
            get {
                return ResourceManager.GetString("MediaPlayer", resourceCulture);
            }
        }
        
        internal static string MediaPlayerSearch {
            get {
                return ResourceManager.GetString("MediaPlayerSearch", resourceCulture);
            }
        }
        
        internal static string MediaPlayerTags {
            get {
                return ResourceManager.GetString("MediaPlayerTags", resourceCulture);
            }
        }
        
        internal static string MediumPing {
            get {
                return ResourceManager.GetString("MediumPing", resourceCulture);
            }
        }
        
        internal static string Menubar {
            get {
                return ResourceManager.GetString("Menubar", resourceCulture);
            }
        }
        
        internal static string MenubarIs0 {
            get {
                return ResourceManager.GetString("MenubarIs0", resourceCulture);
            }
        }
        
        internal static string Menus {
            get {
                return ResourceManager.GetString("Menus", resourceCulture);
            }
        }
        
        internal static string Merge {
            get {
                return ResourceManager.GetString("Merge", resourceCulture);
            }
        }
        
        internal static string MergeFiles {
            get {
                return ResourceManager.GetString("MergeFiles", resourceCulture);
            }
        }
        
        internal static string MergeIntoTthisFile {
            get {
                return ResourceManager.GetString("MergeIntoTthisFile", resourceCulture);
            }
        }
        
        internal static string Message {
            get {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }
        
        internal static string MessageAndNicklist {
            get {
                return ResourceManager.GetString("MessageAndNicklist", resourceCulture);
            }
        }
        
        internal static string MessageAndNickname {
            get {
                return ResourceManager.GetString("MessageAndNickname", resourceCulture);
            }
        }
        
        internal static string MessagePrefix {
            get {
                return ResourceManager.GetString("MessagePrefix", resourceCulture);
            }
        }
        
        internal static string Messages {
            get {
                return ResourceManager.GetString("Messages", resourceCulture);
            }
        }
        
        internal static string MessagesInChannelWindows {
            get {
                return ResourceManager.GetString("MessagesInChannelWindows", resourceCulture);
            }
        }
        
        internal static string MessagesInPrivateWindows {
            get {
                return ResourceManager.GetString("MessagesInPrivateWindows", resourceCulture);
            }
        }
        
        internal static string Method {
            get {
                return ResourceManager.GetString("Method", resourceCulture);
            }
        }
        
        internal static string Minimize {
            get {
                return ResourceManager.GetString("Minimize", resourceCulture);
            }
        }
        
        internal static string MinimizeAll {
            get {
                return ResourceManager.GetString("MinimizeAll", resourceCulture);
            }
        }
        
        internal static string MinimizeHideAllWindows {
            get {
                return ResourceManager.GetString("MinimizeHideAllWindows", resourceCulture);
            }
        }
        
        internal static string MinimizeOnJoin {
            get {
                return ResourceManager.GetString("MinimizeOnJoin", resourceCulture);
            }
        }
        
        internal static string MinimizePrivateWindows {
            get {
                return ResourceManager.GetString("MinimizePrivateWindows", resourceCulture);
            }
        }
        
        internal static string MinimizeServerChannelWindows {
            get {
                return ResourceManager.GetString("MinimizeServerChannelWindows", resourceCulture);
            }
        }
        
        internal static string MinimizeTheServerWindow {
            get {
                return ResourceManager.GetString("MinimizeTheServerWindow", resourceCulture);
            }
        }
        
        internal static string MinimizeWindowsWhenPressingXCloseButton {
            get {
                return ResourceManager.GetString("MinimizeWindowsWhenPressingXCloseButton", resourceCulture);
            }
        }
        
        internal static string MinimumLines {
            get {
                return ResourceManager.GetString("MinimumLines", resourceCulture);
            }
        }
        
        internal static string MinimumSize {
            get {
                return ResourceManager.GetString("MinimumSize", resourceCulture);
            }
        }
        
        internal static string mins {
            get {
                return ResourceManager.GetString("mins", resourceCulture);
            }
        }
        
        internal static string Minusers {
            get {
                return ResourceManager.GetString("Minusers", resourceCulture);
            }
        }
        
        internal static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        internal static string MinutesIdle {
            get {
                return ResourceManager.GetString("MinutesIdle", resourceCulture);
            }
        }
        
        internal static string Misc {
            get {
                return ResourceManager.GetString("Misc", resourceCulture);
            }
        }
        
        internal static string Mode {
            get {
                return ResourceManager.GetString("Mode", resourceCulture);
            }
        }
        
        internal static string Moderate {
            get {
                return ResourceManager.GetString("Moderate", resourceCulture);
            }
        }
        
        internal static string Moderated {
            get {
                return ResourceManager.GetString("Moderated", resourceCulture);
            }
        }
        
        internal static string Modes {
            get {
                return ResourceManager.GetString("Modes", resourceCulture);
            }
        }
        
        internal static string Monitor {
            get {
                return ResourceManager.GetString("Monitor", resourceCulture);
            }
        }
        
        internal static string MonitorChannels {
            get {
                return ResourceManager.GetString("MonitorChannels", resourceCulture);
            }
        }
        
        internal static string MonitorFileChanges {
            get {
                return ResourceManager.GetString("MonitorFileChanges", resourceCulture);
            }
        }
        
        internal static string MonitorHighlights {
            get {
                return ResourceManager.GetString("MonitorHighlights", resourceCulture);
            }
        }
        
        internal static string MonitorNotice {
            get {
                return ResourceManager.GetString("MonitorNotice", resourceCulture);
            }
        }
        
        internal static string MonitorPanels {
            get {
                return ResourceManager.GetString("MonitorPanels", resourceCulture);
            }
        }
        
        internal static string MonitorPrivate {
            get {
                return ResourceManager.GetString("MonitorPrivate", resourceCulture);
            }
        }
        
        internal static string MonitorServers {
            get {
                return ResourceManager.GetString("MonitorServers", resourceCulture);
            }
        }
        
        internal static string MonitorUrls {
            get {
                return ResourceManager.GetString("MonitorUrls", resourceCulture);
            }
        }
        
        internal static string Monthly {
            get {
                return ResourceManager.GetString("Monthly", resourceCulture);
            }
        }
        
        internal static string More {
            get {
                return ResourceManager.GetString("More", resourceCulture);
            }
        }
        
        internal static string Motd {
            get {
                return ResourceManager.GetString("Motd", resourceCulture);
            }
        }
        
        internal static string Mouse {
            get {
                return ResourceManager.GetString("Mouse", resourceCulture);
            }
        }
        
        internal static string MouseShortcuts {
            get {
                return ResourceManager.GetString("MouseShortcuts", resourceCulture);
            }
        }
        
        internal static string MouseWheelScrolls {
            get {
                return ResourceManager.GetString("MouseWheelScrolls", resourceCulture);
            }
        }
        
        internal static string MoveDown {
            get {
                return ResourceManager.GetString("MoveDown", resourceCulture);
            }
        }
        
        internal static string MoveUp {
            get {
                return ResourceManager.GetString("MoveUp", resourceCulture);
            }
        }
        
        internal static string MTSThemes {
            get {
                return ResourceManager.GetString("MTSThemes", resourceCulture);
            }
        }
        
        internal static string Multi {
            get {
                return ResourceManager.GetString("Multi", resourceCulture);
            }
        }
        
        internal static string MustBeAnOpOn0 {
            get {
                return ResourceManager.GetString("MustBeAnOpOn0", resourceCulture);
            }
        }
        
        internal static string Mute0 {
            get {
                return ResourceManager.GetString("Mute0", resourceCulture);
            }
        }
        
        internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        internal static string Name0InUse {
            get {
                return ResourceManager.GetString("Name0InUse", resourceCulture);
            }
        }
        
        internal static string Names {
            get {
                return ResourceManager.GetString("Names", resourceCulture);
            }
        }
        
        internal static string Network {
            get {
                return ResourceManager.GetString("Network", resourceCulture);
            }
        }
        
        internal static string NetworkAdapter {
            get {
                return ResourceManager.GetString("NetworkAdapter", resourceCulture);
            }
        }
        
        internal static string NetworkChannelCanBeUsed {
            get {
                return ResourceManager.GetString("NetworkChannelCanBeUsed", resourceCulture);
            }
        }
        
        internal static string NetworkName {
            get {
                return ResourceManager.GetString("NetworkName", resourceCulture);
            }
        }
        
        internal static string NetworknameorServeraddress {
            get {
                return ResourceManager.GetString("NetworknameorServeraddress", resourceCulture);
            }
        }
        
        internal static string NetworkOptions {
            get {
                return ResourceManager.GetString("NetworkOptions", resourceCulture);
            }
        }
        
        internal static string Networks {
            get {
                return ResourceManager.GetString("Networks", resourceCulture);
            }
        }
        
        internal static string Never {
            get {
                return ResourceManager.GetString("Never", resourceCulture);
            }
        }
        
        internal static string NeverFownloadFrom {
            get {
                return ResourceManager.GetString("NeverFownloadFrom", resourceCulture);
            }
        }
        
        internal static string neverlower {
            get {
                return ResourceManager.GetString("neverlower", resourceCulture);
            }
        }
        
        internal static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        internal static string NewMessageOn0From1 {
            get {
                return ResourceManager.GetString("NewMessageOn0From1", resourceCulture);
            }
        }
        
        internal static string NewWindow {
            get {
                return ResourceManager.GetString("NewWindow", resourceCulture);
            }
        }
        
        internal static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        internal static string Nick {
            get {
                return ResourceManager.GetString("Nick", resourceCulture);
            }
        }
        
        internal static string Nick_Colors {
            get {
                return ResourceManager.GetString("Nick_Colors", resourceCulture);
            }
        }
        
        internal static string NickAddressIsMissing {
            get {
                return ResourceManager.GetString("NickAddressIsMissing", resourceCulture);
            }
        }
        
        internal static string NickColor {
            get {
                return ResourceManager.GetString("NickColor", resourceCulture);
            }
        }
        
        internal static string NickColors {
            get {
                return ResourceManager.GetString("NickColors", resourceCulture);
            }
        }
        
        internal static string NickColorsAre0 {
            get {
                return ResourceManager.GetString("NickColorsAre0", resourceCulture);
            }
        }
        
        internal static string NickColumn {
            get {
                return ResourceManager.GetString("NickColumn", resourceCulture);
            }
        }
        
        internal static string NickColumnDivider {
            get {
                return ResourceManager.GetString("NickColumnDivider", resourceCulture);
            }
        }
        
        internal static string NickColumnDividerWidth {
            get {
                return ResourceManager.GetString("NickColumnDividerWidth", resourceCulture);
            }
        }
        
        internal static string NickcolumnIs0 {
            get {
                return ResourceManager.GetString("NickcolumnIs0", resourceCulture);
            }
        }
        
        internal static string NickColumnWidth {
            get {
                return ResourceManager.GetString("NickColumnWidth", resourceCulture);
            }
        }
        
        internal static string NickIconsAre0 {
            get {
                return ResourceManager.GetString("NickIconsAre0", resourceCulture);
            }
        }
        
        internal static string Nicklist {
            get {
                return ResourceManager.GetString("Nicklist", resourceCulture);
            }
        }
        
        internal static string NicklistButtons {
            get {
                return ResourceManager.GetString("NicklistButtons", resourceCulture);
            }
        }
        
        internal static string NicklistFollowsSelectedChannel {
            get {
                return ResourceManager.GetString("NicklistFollowsSelectedChannel", resourceCulture);
            }
        }
        
        internal static string NicklistFontWeight {
            get {
                return ResourceManager.GetString("NicklistFontWeight", resourceCulture);
            }
        }
        
        internal static string NicklistFor0Is1 {
            get {
                return ResourceManager.GetString("NicklistFor0Is1", resourceCulture);
            }
        }
        
        internal static string NicklistIcons {
            get {
                return ResourceManager.GetString("NicklistIcons", resourceCulture);
            }
        }
        
        internal static string Nickname {
            get {
                return ResourceManager.GetString("Nickname", resourceCulture);
            }
        }
        
        internal static string NickorAddress {
            get {
                return ResourceManager.GetString("NickorAddress", resourceCulture);
            }
        }
        
        internal static string Nicks {
            get {
                return ResourceManager.GetString("Nicks", resourceCulture);
            }
        }
        
        internal static string NicksAreHighlighted {
            get {
                return ResourceManager.GetString("NicksAreHighlighted", resourceCulture);
            }
        }
        
        internal static string nloadAllButActive {
            get {
                return ResourceManager.GetString("nloadAllButActive", resourceCulture);
            }
        }
        
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        internal static string NoActiveTimers {
            get {
                return ResourceManager.GetString("NoActiveTimers", resourceCulture);
            }
        }
        
        internal static string NoAddress {
            get {
                return ResourceManager.GetString("NoAddress", resourceCulture);
            }
        }
        
        internal static string NoAddressesBeingResolved {
            get {
                return ResourceManager.GetString("NoAddressesBeingResolved", resourceCulture);
            }
        }
        
        internal static string NoAddressSpecified_ {
            get {
                return ResourceManager.GetString("NoAddressSpecified_", resourceCulture);
            }
        }
        
        internal static string NoExternalMessages {
            get {
                return ResourceManager.GetString("NoExternalMessages", resourceCulture);
            }
        }
        
        internal static string NoKey {
            get {
                return ResourceManager.GetString("NoKey", resourceCulture);
            }
        }
        
        internal static string NoM3uPlaylistFound {
            get {
                return ResourceManager.GetString("NoM3uPlaylistFound", resourceCulture);
            }
        }
        
        internal static string NoMatchesFound {
            get {
                return ResourceManager.GetString("NoMatchesFound", resourceCulture);
            }
        }
        
        internal static string Nomode {
            get {
                return ResourceManager.GetString("Nomode", resourceCulture);
            }
        }
        
        internal static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        internal static string NoOneInYourNotifyList {
            get {
                return ResourceManager.GetString("NoOneInYourNotifyList", resourceCulture);
            }
        }
        
        internal static string NoOpenComs {
            get {
                return ResourceManager.GetString("NoOpenComs", resourceCulture);
            }
        }
        
        internal static string NoOpenFiles {
            get {
                return ResourceManager.GetString("NoOpenFiles", resourceCulture);
            }
        }
        
        internal static string NoOpenSockets {
            get {
                return ResourceManager.GetString("NoOpenSockets", resourceCulture);
            }
        }
        
        internal static string NoOperatorsFoundIn0 {
            get {
                return ResourceManager.GetString("NoOperatorsFoundIn0", resourceCulture);
            }
        }
        
        internal static string NoResults {
            get {
                return ResourceManager.GetString("NoResults", resourceCulture);
            }
        }
        
        internal static string Normal {
            get {
                return ResourceManager.GetString("Normal", resourceCulture);
            }
        }
        
        internal static string NormalUser {
            get {
                return ResourceManager.GetString("NormalUser", resourceCulture);
            }
        }
        
        internal static string NoScheme {
            get {
                return ResourceManager.GetString("NoScheme", resourceCulture);
            }
        }
    }
}
