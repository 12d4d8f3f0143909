#pragma warning disable 1591

namespace ZensaLix {
    
    
    internal partial class Language {
        
        internal static string Downloading01Of2 {
            get {
                return ResourceManager.GetString("Downloading01Of2", resourceCulture);
            }
        }
        
        internal static string DownSSBytesUpSSBytes {
            get {
                return ResourceManager.GetString("DownSSBytesUpSSBytes", resourceCulture);
            }
        }
        
        internal static string DownSUpS {
            get {
                return ResourceManager.GetString("DownSUpS", resourceCulture);
            }
        }
        
        internal static string DoYouWantToQuiAdiIRCAnyway {
            get {
                return ResourceManager.GetString("DoYouWantToQuiAdiIRCAnyway", resourceCulture);
            }
        }
        
        internal static string DoYouWantToSave {
            get {
                return ResourceManager.GetString("DoYouWantToSave", resourceCulture);
            }
        }
        
        internal static string DoYouWantToSaveServer {
            get {
                return ResourceManager.GetString("DoYouWantToSaveServer", resourceCulture);
            }
        }
        
        internal static string DragDrop {
            get {
                return ResourceManager.GetString("DragDrop", resourceCulture);
            }
        }
        
        internal static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        internal static string Edit0 {
            get {
                return ResourceManager.GetString("Edit0", resourceCulture);
            }
        }
        
        internal static string EditAddress {
            get {
                return ResourceManager.GetString("EditAddress", resourceCulture);
            }
        }
        
        internal static string EditAliases {
            get {
                return ResourceManager.GetString("EditAliases", resourceCulture);
            }
        }
        
        internal static string Editbox {
            get {
                return ResourceManager.GetString("Editbox", resourceCulture);
            }
        }
        
        internal static string EditboxPadding {
            get {
                return ResourceManager.GetString("EditboxPadding", resourceCulture);
            }
        }
        
        internal static string EditChannel {
            get {
                return ResourceManager.GetString("EditChannel", resourceCulture);
            }
        }
        
        internal static string EditHighlight {
            get {
                return ResourceManager.GetString("EditHighlight", resourceCulture);
            }
        }
        
        internal static string EditLogsIn {
            get {
                return ResourceManager.GetString("EditLogsIn", resourceCulture);
            }
        }
        
        internal static string EditMenus {
            get {
                return ResourceManager.GetString("EditMenus", resourceCulture);
            }
        }
        
        internal static string EditNetwork {
            get {
                return ResourceManager.GetString("EditNetwork", resourceCulture);
            }
        }
        
        internal static string EditNicklistButtons {
            get {
                return ResourceManager.GetString("EditNicklistButtons", resourceCulture);
            }
        }
        
        internal static string EditNowPlaying {
            get {
                return ResourceManager.GetString("EditNowPlaying", resourceCulture);
            }
        }
        
        internal static string Editor {
            get {
                return ResourceManager.GetString("Editor", resourceCulture);
            }
        }
        
        internal static string Editors {
            get {
                return ResourceManager.GetString("Editors", resourceCulture);
            }
        }
        
        internal static string EditPluginScripts {
            get {
                return ResourceManager.GetString("EditPluginScripts", resourceCulture);
            }
        }
        
        internal static string EditQuits {
            get {
                return ResourceManager.GetString("EditQuits", resourceCulture);
            }
        }
        
        internal static string EditScripts {
            get {
                return ResourceManager.GetString("EditScripts", resourceCulture);
            }
        }
        
        internal static string EditSlaps {
            get {
                return ResourceManager.GetString("EditSlaps", resourceCulture);
            }
        }
        
        internal static string EditToolbar {
            get {
                return ResourceManager.GetString("EditToolbar", resourceCulture);
            }
        }
        
        internal static string EditUsers {
            get {
                return ResourceManager.GetString("EditUsers", resourceCulture);
            }
        }
        
        internal static string EditVariables {
            get {
                return ResourceManager.GetString("EditVariables", resourceCulture);
            }
        }
        
        internal static string EGIrcQuakenetOrg {
            get {
                return ResourceManager.GetString("EGIrcQuakenetOrg", resourceCulture);
            }
        }
        
        internal static string EGQuakenet {
            get {
                return ResourceManager.GetString("EGQuakenet", resourceCulture);
            }
        }
        
        internal static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }
        
        internal static string Emote {
            get {
                return ResourceManager.GetString("Emote", resourceCulture);
            }
        }
        
        internal static string Emoticon {
            get {
                return ResourceManager.GetString("Emoticon", resourceCulture);
            }
        }
        
        internal static string Emoticons {
            get {
                return ResourceManager.GetString("Emoticons", resourceCulture);
            }
        }
        
        internal static string EnableAutojoin {
            get {
                return ResourceManager.GetString("EnableAutojoin", resourceCulture);
            }
        }
        
        internal static string EnableAway {
            get {
                return ResourceManager.GetString("EnableAway", resourceCulture);
            }
        }
        
        internal static string Enabled {
            get {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }
        
        internal static string EnableDdeServer {
            get {
                return ResourceManager.GetString("EnableDdeServer", resourceCulture);
            }
        }
        
        internal static string EnableHistory {
            get {
                return ResourceManager.GetString("EnableHistory", resourceCulture);
            }
        }
        
        internal static string EnableIgnore {
            get {
                return ResourceManager.GetString("EnableIgnore", resourceCulture);
            }
        }
        
        internal static string EnableMenubar {
            get {
                return ResourceManager.GetString("EnableMenubar", resourceCulture);
            }
        }
        
        internal static string Enablenickcolors {
            get {
                return ResourceManager.GetString("Enablenickcolors", resourceCulture);
            }
        }
        
        internal static string EnableNicklistIcons {
            get {
                return ResourceManager.GetString("EnableNicklistIcons", resourceCulture);
            }
        }
        
        internal static string EnableNoticeAlert {
            get {
                return ResourceManager.GetString("EnableNoticeAlert", resourceCulture);
            }
        }
        
        internal static string EnableNotify {
            get {
                return ResourceManager.GetString("EnableNotify", resourceCulture);
            }
        }
        
        internal static string EnableOnlyWhenConnecting {
            get {
                return ResourceManager.GetString("EnableOnlyWhenConnecting", resourceCulture);
            }
        }
        
        internal static string EnableQuickConnect {
            get {
                return ResourceManager.GetString("EnableQuickConnect", resourceCulture);
            }
        }
        
        internal static string Enablesounds {
            get {
                return ResourceManager.GetString("Enablesounds", resourceCulture);
            }
        }
        
        internal static string EnableSSL {
            get {
                return ResourceManager.GetString("EnableSSL", resourceCulture);
            }
        }
        
        internal static string EnableSTARTTLS {
            get {
                return ResourceManager.GetString("EnableSTARTTLS", resourceCulture);
            }
        }
        
        internal static string EnableStatusbar {
            get {
                return ResourceManager.GetString("EnableStatusbar", resourceCulture);
            }
        }
        
        internal static string EnableSwitchbar {
            get {
                return ResourceManager.GetString("EnableSwitchbar", resourceCulture);
            }
        }
        
        internal static string EnableTabColors {
            get {
                return ResourceManager.GetString("EnableTabColors", resourceCulture);
            }
        }
        
        internal static string EnableTips {
            get {
                return ResourceManager.GetString("EnableTips", resourceCulture);
            }
        }
        
        internal static string EnableToolbar {
            get {
                return ResourceManager.GetString("EnableToolbar", resourceCulture);
            }
        }
        
        internal static string Encoding {
            get {
                return ResourceManager.GetString("Encoding", resourceCulture);
            }
        }
        
        internal static string EncodingChangedFrom0To1 {
            get {
                return ResourceManager.GetString("EncodingChangedFrom0To1", resourceCulture);
            }
        }
        
        internal static string EndIOfUsersList {
            get {
                return ResourceManager.GetString("EndIOfUsersList", resourceCulture);
            }
        }
        
        internal static string EnterReasonToKick0 {
            get {
                return ResourceManager.GetString("EnterReasonToKick0", resourceCulture);
            }
        }
        
        internal static string EnterReply {
            get {
                return ResourceManager.GetString("EnterReply", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string ErrorAccessingFile {
            get {
                return ResourceManager.GetString("ErrorAccessingFile", resourceCulture);
            }
        }
        
        internal static string ERRORCouldNotSaveServerSettings {
            get {
                return ResourceManager.GetString("ERRORCouldNotSaveServerSettings", resourceCulture);
            }
        }
        
        internal static string ErrorRenameFile {
            get {
                return ResourceManager.GetString("ErrorRenameFile", resourceCulture);
            }
        }
        
        internal static string Errors {
            get {
                return ResourceManager.GetString("Errors", resourceCulture);
            }
        }
        
        internal static string ErrorWhenOpeningUrl {
            get {
                return ResourceManager.GetString("ErrorWhenOpeningUrl", resourceCulture);
            }
        }
        
        internal static string ErrrorSaving0_ {
            get {
                return ResourceManager.GetString("ErrrorSaving0_", resourceCulture);
            }
        }
        
        internal static string Estimate {
            get {
                return ResourceManager.GetString("Estimate", resourceCulture);
            }
        }
        
        internal static string EventBeepsAre0 {
            get {
                return ResourceManager.GetString("EventBeepsAre0", resourceCulture);
            }
        }
        
        internal static string Events {
            get {
                return ResourceManager.GetString("Events", resourceCulture);
            }
        }
        
        internal static string ExactMatch {
            get {
                return ResourceManager.GetString("ExactMatch", resourceCulture);
            }
        }
        
        internal static string ExceptList {
            get {
                return ResourceManager.GetString("ExceptList", resourceCulture);
            }
        }
        
        internal static string Excepts {
            get {
                return ResourceManager.GetString("Excepts", resourceCulture);
            }
        }
        
        internal static string Exclude {
            get {
                return ResourceManager.GetString("Exclude", resourceCulture);
            }
        }
        
        internal static string ExcludeActiveWindow {
            get {
                return ResourceManager.GetString("ExcludeActiveWindow", resourceCulture);
            }
        }
        
        internal static string ExecutableFiles {
            get {
                return ResourceManager.GetString("ExecutableFiles", resourceCulture);
            }
        }
        
        internal static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }
        
        internal static string ExpandAll {
            get {
                return ResourceManager.GetString("ExpandAll", resourceCulture);
            }
        }
        
        internal static string ExpandFoldersOnFocus {
            get {
                return ResourceManager.GetString("ExpandFoldersOnFocus", resourceCulture);
            }
        }
        
        internal static string ExpandNickColumnLongNicks {
            get {
                return ResourceManager.GetString("ExpandNickColumnLongNicks", resourceCulture);
            }
        }
        
        internal static string ExpandToMultipleLines {
            get {
                return ResourceManager.GetString("ExpandToMultipleLines", resourceCulture);
            }
        }
        
        internal static string ExternalEditor {
            get {
                return ResourceManager.GetString("ExternalEditor", resourceCulture);
            }
        }
        
        internal static string FailedToRegisterGlobalHotkey {
            get {
                return ResourceManager.GetString("FailedToRegisterGlobalHotkey", resourceCulture);
            }
        }
        
        internal static string FAQ {
            get {
                return ResourceManager.GetString("FAQ", resourceCulture);
            }
        }
        
        internal static string FastGetIs0 {
            get {
                return ResourceManager.GetString("FastGetIs0", resourceCulture);
            }
        }
        
        internal static string FastSendIs0 {
            get {
                return ResourceManager.GetString("FastSendIs0", resourceCulture);
            }
        }
        
        internal static string Favorites {
            get {
                return ResourceManager.GetString("Favorites", resourceCulture);
            }
        }
        
        internal static string File {
            get {
                return ResourceManager.GetString("File", resourceCulture);
            }
        }
        
        internal static string File0AlreadyExists {
            get {
                return ResourceManager.GetString("File0AlreadyExists", resourceCulture);
            }
        }
        
        internal static string FileChanged {
            get {
                return ResourceManager.GetString("FileChanged", resourceCulture);
            }
        }
        
        internal static string FileDoesNotExists {
            get {
                return ResourceManager.GetString("FileDoesNotExists", resourceCulture);
            }
        }
        
        internal static string FileDroppedWith {
            get {
                return ResourceManager.GetString("FileDroppedWith", resourceCulture);
            }
        }
        
        internal static string FileExtensions {
            get {
                return ResourceManager.GetString("FileExtensions", resourceCulture);
            }
        }
        
        internal static string FileName {
            get {
                return ResourceManager.GetString("FileName", resourceCulture);
            }
        }
        
        internal static string Filename0 {
            get {
                return ResourceManager.GetString("Filename0", resourceCulture);
            }
        }
        
        internal static string Filesize01Bytes {
            get {
                return ResourceManager.GetString("Filesize01Bytes", resourceCulture);
            }
        }
        
        internal static string FileType {
            get {
                return ResourceManager.GetString("FileType", resourceCulture);
            }
        }
        
        internal static string FileWasReloaded {
            get {
                return ResourceManager.GetString("FileWasReloaded", resourceCulture);
            }
        }
        
        internal static string FilterChannels {
            get {
                return ResourceManager.GetString("FilterChannels", resourceCulture);
            }
        }
        
        internal static string Find {
            get {
                return ResourceManager.GetString("Find", resourceCulture);
            }
        }
        
        internal static string FindInFiles {
            get {
                return ResourceManager.GetString("FindInFiles", resourceCulture);
            }
        }
        
        internal static string FindNext {
            get {
                return ResourceManager.GetString("FindNext", resourceCulture);
            }
        }
        
        internal static string FindPrevious {
            get {
                return ResourceManager.GetString("FindPrevious", resourceCulture);
            }
        }
        
        internal static string FindSelection {
            get {
                return ResourceManager.GetString("FindSelection", resourceCulture);
            }
        }
        
        internal static string FindText {
            get {
                return ResourceManager.GetString("FindText", resourceCulture);
            }
        }
        
        internal static string Finger {
            get {
                return ResourceManager.GetString("Finger", resourceCulture);
            }
        }
        
        internal static string FinishedDownloadingDictionaries {
            get {
                return ResourceManager.GetString("FinishedDownloadingDictionaries", resourceCulture);
            }
        }
        
        internal static string FinishedDownloadingPlugin {
            get {
                return ResourceManager.GetString("FinishedDownloadingPlugin", resourceCulture);
            }
        }
        
        internal static string FinishedDownloadingThePluginInstall {
            get {
                return ResourceManager.GetString("FinishedDownloadingThePluginInstall", resourceCulture);
            }
        }
        
        internal static string FinishedDownloadingUpdate {
            get {
                return ResourceManager.GetString("FinishedDownloadingUpdate", resourceCulture);
            }
        }
        
        internal static string Flash {
            get {
                return ResourceManager.GetString("Flash", resourceCulture);
            }
        }
        
        internal static string FlashIcons {
            get {
                return ResourceManager.GetString("FlashIcons", resourceCulture);
            }
        }
        
        internal static string Flashing {
            get {
                return ResourceManager.GetString("Flashing", resourceCulture);
            }
        }
        
        internal static string FlashMainWindowTaskbarOn {
            get {
                return ResourceManager.GetString("FlashMainWindowTaskbarOn", resourceCulture);
            }
        }
        
        internal static string FlashMessage {
            get {
                return ResourceManager.GetString("FlashMessage", resourceCulture);
            }
        }
        
        internal static string FlashText {
            get {
                return ResourceManager.GetString("FlashText", resourceCulture);
            }
        }
        
        internal static string FlashWindowOn {
            get {
                return ResourceManager.GetString("FlashWindowOn", resourceCulture);
            }
        }
        
        internal static string Flat {
            get {
                return ResourceManager.GetString("Flat", resourceCulture);
            }
        }
        
        internal static string Folder {
            get {
                return ResourceManager.GetString("Folder", resourceCulture);
            }
        }
        
        internal static string Folders {
            get {
                return ResourceManager.GetString("Folders", resourceCulture);
            }
        }
        
        internal static string Font {
            get {
                return ResourceManager.GetString("Font", resourceCulture);
            }
        }
        
        internal static string Fonts {
            get {
                return ResourceManager.GetString("Fonts", resourceCulture);
            }
        }
        
        internal static string Fontsize {
            get {
                return ResourceManager.GetString("Fontsize", resourceCulture);
            }
        }
        
        internal static string FontsSize {
            get {
                return ResourceManager.GetString("FontsSize", resourceCulture);
            }
        }
        
        internal static string FontStyle {
            get {
                return ResourceManager.GetString("FontStyle", resourceCulture);
            }
        }
        
        internal static string FontWeight {
            get {
                return ResourceManager.GetString("FontWeight", resourceCulture);
            }
        }
        
        internal static string For0Seconds {
            get {
                return ResourceManager.GetString("For0Seconds", resourceCulture);
            }
        }
        
        internal static string Format {
            get {
                return ResourceManager.GetString("Format", resourceCulture);
            }
        }
        
        internal static string FormBorder {
            get {
                return ResourceManager.GetString("FormBorder", resourceCulture);
            }
        }
        
        internal static string Forum {
            get {
                return ResourceManager.GetString("Forum", resourceCulture);
            }
        }
        
        internal static string Forum_ {
            get {
                return ResourceManager.GetString("Forum_", resourceCulture);
            }
        }
        
        internal static string Found {
            get {
                return ResourceManager.GetString("Found", resourceCulture);
            }
        }
        
        internal static string Freed0HashTablesMatching1 {
            get {
                return ResourceManager.GetString("Freed0HashTablesMatching1", resourceCulture);
            }
        }
        
        internal static string FreedHashTable01 {
            get {
                return ResourceManager.GetString("FreedHashTable01", resourceCulture);
            }
        }
        
        internal static string Fullname {
            get {
                return ResourceManager.GetString("Fullname", resourceCulture);
            }
        }
        
        internal static string FullScreen {
            get {
                return ResourceManager.GetString("FullScreen", resourceCulture);
            }
        }
        
        internal static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        
        internal static string Getfaviconfromserverwebsite {
            get {
                return ResourceManager.GetString("Getfaviconfromserverwebsite", resourceCulture);
            }
        }
        
        internal static string GetList {
            get {
                return ResourceManager.GetString("GetList", resourceCulture);
            }
        }
        
        internal static string GetMorePlugins {
            get {
                return ResourceManager.GetString("GetMorePlugins", resourceCulture);
            }
        }
        
        internal static string GetMoreThemes {
            get {
                return ResourceManager.GetString("GetMoreThemes", resourceCulture);
            }
        }
        
        internal static string GettingInvolved {
            get {
                return ResourceManager.GetString("GettingInvolved", resourceCulture);
            }
        }
        
        internal static string Global {
            get {
                return ResourceManager.GetString("Global", resourceCulture);
            }
        }
        
        internal static string GlobalShortcutToHideShowMainWindow {
            get {
                return ResourceManager.GetString("GlobalShortcutToHideShowMainWindow", resourceCulture);
            }
        }
        
        internal static string GlobalTimestampIs0 {
            get {
                return ResourceManager.GetString("GlobalTimestampIs0", resourceCulture);
            }
        }
        
        internal static string GotExternalHost01 {
            get {
                return ResourceManager.GetString("GotExternalHost01", resourceCulture);
            }
        }
        
        internal static string GoToCharacter {
            get {
                return ResourceManager.GetString("GoToCharacter", resourceCulture);
            }
        }
        
        internal static string GoToLine {
            get {
                return ResourceManager.GetString("GoToLine", resourceCulture);
            }
        }
        
        internal static string Group_s {
            get {
                return ResourceManager.GetString("Group_s", resourceCulture);
            }
        }
        
        internal static string HalfOps {
            get {
                return ResourceManager.GetString("HalfOps", resourceCulture);
            }
        }
        
        internal static string HasBeenInvitedTo1 {
            get {
                return ResourceManager.GetString("HasBeenInvitedTo1", resourceCulture);
            }
        }
        
        internal static string HasModes1 {
            get {
                return ResourceManager.GetString("HasModes1", resourceCulture);
            }
        }
        
        internal static string HasQuitIRC2 {
            get {
                return ResourceManager.GetString("HasQuitIRC2", resourceCulture);
            }
        }
        
        internal static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        internal static string HelpFiles {
            get {
                return ResourceManager.GetString("HelpFiles", resourceCulture);
            }
        }
        
        internal static string HereYouCanAddAndEditServersAndNetworks {
            get {
                return ResourceManager.GetString("HereYouCanAddAndEditServersAndNetworks", resourceCulture);
            }
        }
        
        internal static string Hereyoucanimport {
            get {
                return ResourceManager.GetString("Hereyoucanimport", resourceCulture);
            }
        }
        
        internal static string HereYouCanMakeChanges {
            get {
                return ResourceManager.GetString("HereYouCanMakeChanges", resourceCulture);
            }
        }
        
        internal static string Hide {
            get {
                return ResourceManager.GetString("Hide", resourceCulture);
            }
        }
        
        internal static string HideChannelKey {
            get {
                return ResourceManager.GetString("HideChannelKey", resourceCulture);
            }
        }
        
        internal static string HideMenubar {
            get {
                return ResourceManager.GetString("HideMenubar", resourceCulture);
            }
        }
        
        internal static string HideSwitchbar {
            get {
                return ResourceManager.GetString("HideSwitchbar", resourceCulture);
            }
        }
        
        internal static string HideTheSelectedWindow {
            get {
                return ResourceManager.GetString("HideTheSelectedWindow", resourceCulture);
            }
        }
        
        internal static string HideTipsWhenFullscreen {
            get {
                return ResourceManager.GetString("HideTipsWhenFullscreen", resourceCulture);
            }
        }
        
        internal static string HideToolbar {
            get {
                return ResourceManager.GetString("HideToolbar", resourceCulture);
            }
        }
        
        internal static string HideTreebar {
            get {
                return ResourceManager.GetString("HideTreebar", resourceCulture);
            }
        }
        
        internal static string HideWindowInTaskbar {
            get {
                return ResourceManager.GetString("HideWindowInTaskbar", resourceCulture);
            }
        }
        
        internal static string Highlight {
            get {
                return ResourceManager.GetString("Highlight", resourceCulture);
            }
        }
        
        internal static string HighlightAlert {
            get {
                return ResourceManager.GetString("HighlightAlert", resourceCulture);
            }
        }
        
        internal static string HighlightAll {
            get {
                return ResourceManager.GetString("HighlightAll", resourceCulture);
            }
        }
        
        internal static string HighlightBackground {
            get {
                return ResourceManager.GetString("HighlightBackground", resourceCulture);
            }
        }
        
        internal static string HighlightedMessages {
            get {
                return ResourceManager.GetString("HighlightedMessages", resourceCulture);
            }
        }
        
        internal static string HighlightedYou {
            get {
                return ResourceManager.GetString("HighlightedYou", resourceCulture);
            }
        }
        
        internal static string HighlightedYouOn {
            get {
                return ResourceManager.GetString("HighlightedYouOn", resourceCulture);
            }
        }
        
        internal static string HighlightEntireLine {
            get {
                return ResourceManager.GetString("HighlightEntireLine", resourceCulture);
            }
        }
        
        internal static string HighlightMatchingLines {
            get {
                return ResourceManager.GetString("HighlightMatchingLines", resourceCulture);
            }
        }
        
        internal static string HighlightNickSearchBackground {
            get {
                return ResourceManager.GetString("HighlightNickSearchBackground", resourceCulture);
            }
        }
        
        internal static string HighlightNickSearchText {
            get {
                return ResourceManager.GetString("HighlightNickSearchText", resourceCulture);
            }
        }
        
        internal static string Highlights {
            get {
                return ResourceManager.GetString("Highlights", resourceCulture);
            }
        }
        
        internal static string HighlightsBuffer {
            get {
                return ResourceManager.GetString("HighlightsBuffer", resourceCulture);
            }
        }
        
        internal static string highlightslower {
            get {
                return ResourceManager.GetString("highlightslower", resourceCulture);
            }
        }
        
        internal static string HighlightSoundsAreIndependent {
            get {
                return ResourceManager.GetString("HighlightSoundsAreIndependent", resourceCulture);
            }
        }
        
        internal static string HighlightSyntax {
            get {
                return ResourceManager.GetString("HighlightSyntax", resourceCulture);
            }
        }
        
        internal static string HighlightText {
            get {
                return ResourceManager.GetString("HighlightText", resourceCulture);
            }
        }
        
        internal static string HighlightThis {
            get {
                return ResourceManager.GetString("HighlightThis", resourceCulture);
            }
        }
        
        internal static string HighlightTipsAreIndependent {
            get {
                return ResourceManager.GetString("HighlightTipsAreIndependent", resourceCulture);
            }
        }
        
        internal static string HighPing {
            get {
                return ResourceManager.GetString("HighPing", resourceCulture);
            }
        }
        
        internal static string History {
            get {
                return ResourceManager.GetString("History", resourceCulture);
            }
        }
        
        internal static string Host {
            get {
                return ResourceManager.GetString("Host", resourceCulture);
            }
        }
        
        internal static string HostmaskFromThisUserWasNotInYourAcceptedList {
            get {
                return ResourceManager.GetString("HostmaskFromThisUserWasNotInYourAcceptedList", resourceCulture);
            }
        }
        
        internal static string Hostname {
            get {
                return ResourceManager.GetString("Hostname", resourceCulture);
            }
        }
        
        internal static string Hosts {
            get {
                return ResourceManager.GetString("Hosts", resourceCulture);
            }
        }
        
        internal static string HtmlFiles {
            get {
                return ResourceManager.GetString("HtmlFiles", resourceCulture);
            }
        }
        
        internal static string Icon {
            get {
                return ResourceManager.GetString("Icon", resourceCulture);
            }
        }
        
        internal static string Icons {
            get {
                return ResourceManager.GetString("Icons", resourceCulture);
            }
        }
        
        internal static string Identd {
            get {
                return ResourceManager.GetString("Identd", resourceCulture);
            }
        }
        
        internal static string IdentdIs0 {
            get {
                return ResourceManager.GetString("IdentdIs0", resourceCulture);
            }
        }
        
        internal static string IdentdReplied {
            get {
                return ResourceManager.GetString("IdentdReplied", resourceCulture);
            }
        }
        
        internal static string IdentdRequestFrom0 {
            get {
                return ResourceManager.GetString("IdentdRequestFrom0", resourceCulture);
            }
        }
        
        internal static string IdentdServer {
            get {
                return ResourceManager.GetString("IdentdServer", resourceCulture);
            }
        }
        
        internal static string IdentifierWarning {
            get {
                return ResourceManager.GetString("IdentifierWarning", resourceCulture);
            }
        }
        
        internal static string IdentNick {
            get {
                return ResourceManager.GetString("IdentNick", resourceCulture);
            }
        }
        
        internal static string IdentPort {
            get {
                return ResourceManager.GetString("IdentPort", resourceCulture);
            }
        }
        
        internal static string Idle {
            get {
                return ResourceManager.GetString("Idle", resourceCulture);
            }
        }
        
        internal static string Idletime {
            get {
                return ResourceManager.GetString("Idletime", resourceCulture);
            }
        }
        
        internal static string IfFileExists {
            get {
                return ResourceManager.GetString("IfFileExists", resourceCulture);
            }
        }
        
        internal static string IfYouHaveProblemsUnderstanding {
            get {
                return ResourceManager.GetString("IfYouHaveProblemsUnderstanding", resourceCulture);
            }
        }
        
        internal static string IfYouTrustThisCertificate {
            get {
                return ResourceManager.GetString("IfYouTrustThisCertificate", resourceCulture);
            }
        }
        
        internal static string Ignore {
            get {
                return ResourceManager.GetString("Ignore", resourceCulture);
            }
        }
        
        internal static string IgnoreAll {
            get {
                return ResourceManager.GetString("IgnoreAll", resourceCulture);
            }
        }
        
        internal static string IgnoreAllChats {
            get {
                return ResourceManager.GetString("IgnoreAllChats", resourceCulture);
            }
        }
        
        internal static string IgnoreAllTransfers {
            get {
                return ResourceManager.GetString("IgnoreAllTransfers", resourceCulture);
            }
        }
        
        internal static string IgnoreChannels {
            get {
                return ResourceManager.GetString("IgnoreChannels", resourceCulture);
            }
        }
        
        internal static string IgnoreDuplicateLines {
            get {
                return ResourceManager.GetString("IgnoreDuplicateLines", resourceCulture);
            }
        }
        
        internal static string IgnoreHighlightIfMore {
            get {
                return ResourceManager.GetString("IgnoreHighlightIfMore", resourceCulture);
            }
        }
        
        internal static string IgnoreHighlightsFromChannelsUsers {
            get {
                return ResourceManager.GetString("IgnoreHighlightsFromChannelsUsers", resourceCulture);
            }
        }
        
        internal static string IgnoreIs0 {
            get {
                return ResourceManager.GetString("IgnoreIs0", resourceCulture);
            }
        }
        
        internal static string IgnoreIsOff {
            get {
                return ResourceManager.GetString("IgnoreIsOff", resourceCulture);
            }
        }
        
        internal static string IgnoreList {
            get {
                return ResourceManager.GetString("IgnoreList", resourceCulture);
            }
        }
        
        internal static string IgnoreListCleared {
            get {
                return ResourceManager.GetString("IgnoreListCleared", resourceCulture);
            }
        }
        
        internal static string IgnoreListIsEmpty {
            get {
                return ResourceManager.GetString("IgnoreListIsEmpty", resourceCulture);
            }
        }
        
        internal static string IgnoreNickForConsecutiveMessages {
            get {
                return ResourceManager.GetString("IgnoreNickForConsecutiveMessages", resourceCulture);
            }
        }
        
        internal static string IgnoreNicks {
            get {
                return ResourceManager.GetString("IgnoreNicks", resourceCulture);
            }
        }
        
        internal static string IgnoreOnly {
            get {
                return ResourceManager.GetString("IgnoreOnly", resourceCulture);
            }
        }
        
        internal static string IgnoreOptions {
            get {
                return ResourceManager.GetString("IgnoreOptions", resourceCulture);
            }
        }
        
        internal static string IgnoreTimestamp {
            get {
                return ResourceManager.GetString("IgnoreTimestamp", resourceCulture);
            }
        }
        
        internal static string IgnoreTimestampsTime {
            get {
                return ResourceManager.GetString("IgnoreTimestampsTime", resourceCulture);
            }
        }
        
        internal static string ImageLayout {
            get {
                return ResourceManager.GetString("ImageLayout", resourceCulture);
            }
        }
        
        internal static string In_Active {
            get {
                return ResourceManager.GetString("In_Active", resourceCulture);
            }
        }
        
        internal static string Inactive {
            get {
                return ResourceManager.GetString("Inactive", resourceCulture);
            }
        }
        
        internal static string InChannel {
            get {
                return ResourceManager.GetString("InChannel", resourceCulture);
            }
        }
        
        internal static string IncItem0InHashTable1 {
            get {
                return ResourceManager.GetString("IncItem0InHashTable1", resourceCulture);
            }
        }
        
        internal static string IncludeBetaVersions {
            get {
                return ResourceManager.GetString("IncludeBetaVersions", resourceCulture);
            }
        }
        
        internal static string IncludeJoins {
            get {
                return ResourceManager.GetString("IncludeJoins", resourceCulture);
            }
        }
        
        internal static string IncomingDCCChatFrom0 {
            get {
                return ResourceManager.GetString("IncomingDCCChatFrom0", resourceCulture);
            }
        }
        
        internal static string IncomingDCCFrom0 {
            get {
                return ResourceManager.GetString("IncomingDCCFrom0", resourceCulture);
            }
        }
        
        internal static string IndentFormatOnExit {
            get {
                return ResourceManager.GetString("IndentFormatOnExit", resourceCulture);
            }
        }
        
        internal static string IndentWrappedLinesWith {
            get {
                return ResourceManager.GetString("IndentWrappedLinesWith", resourceCulture);
            }
        }
        
        internal static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }
        
        internal static string InitializationsCommands {
            get {
                return ResourceManager.GetString("InitializationsCommands", resourceCulture);
            }
        }
        
        internal static string InitializationsWarning {
            get {
                return ResourceManager.GetString("InitializationsWarning", resourceCulture);
            }
        }
        
        internal static string InitializingDownload {
            get {
                return ResourceManager.GetString("InitializingDownload", resourceCulture);
            }
        }
        
        internal static string InlineImages {
            get {
                return ResourceManager.GetString("InlineImages", resourceCulture);
            }
        }
    }
}
