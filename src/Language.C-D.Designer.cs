namespace ZensaLix {
    using System;
    
    
    internal partial class Language {
        
        internal static string ChannelAction {
            get {
                return ResourceManager.GetString("ChannelAction", resourceCulture);
            }
        }
        
        internal static string ChannelActivity {
            get {
                return ResourceManager.GetString("ChannelActivity", resourceCulture);
            }
        }
        
        internal static string ChannelAdmin {
            get {
                return ResourceManager.GetString("ChannelAdmin", resourceCulture);
            }
        }
        
        internal static string ChannelBuffer {
            get {
                return ResourceManager.GetString("ChannelBuffer", resourceCulture);
            }
        }
        
        internal static string ChannelCtcp {
            get {
                return ResourceManager.GetString("ChannelCtcp", resourceCulture);
            }
        }
        
        internal static string ChannelEditor {
            get {
                return ResourceManager.GetString("ChannelEditor", resourceCulture);
            }
        }
        
        internal static string ChannelHalfop {
            get {
                return ResourceManager.GetString("ChannelHalfop", resourceCulture);
            }
        }
        
        internal static string ChannelHeight {
            get {
                return ResourceManager.GetString("ChannelHeight", resourceCulture);
            }
        }
        
        internal static string ChannelList {
            get {
                return ResourceManager.GetString("ChannelList", resourceCulture);
            }
        }
        
        internal static string ChannelMessage {
            get {
                return ResourceManager.GetString("ChannelMessage", resourceCulture);
            }
        }
        
        internal static string ChannelMessages {
            get {
                return ResourceManager.GetString("ChannelMessages", resourceCulture);
            }
        }
        
        internal static string ChannelMode {
            get {
                return ResourceManager.GetString("ChannelMode", resourceCulture);
            }
        }
        
        internal static string Channelmodes {
            get {
                return ResourceManager.GetString("Channelmodes", resourceCulture);
            }
        }
        
        internal static string ChannelMonitor {
            get {
                return ResourceManager.GetString("ChannelMonitor", resourceCulture);
            }
        }
        
        internal static string ChannelNotice {
            get {
                return ResourceManager.GetString("ChannelNotice", resourceCulture);
            }
        }
        
        internal static string ChannelOp {
            get {
                return ResourceManager.GetString("ChannelOp", resourceCulture);
            }
        }
        
        internal static string ChannelOwner {
            get {
                return ResourceManager.GetString("ChannelOwner", resourceCulture);
            }
        }
        
        internal static string Channels {
            get {
                return ResourceManager.GetString("Channels", resourceCulture);
            }
        }
        
        internal static string Channels_ {
            get {
                return ResourceManager.GetString("Channels_", resourceCulture);
            }
        }
        
        internal static string Channels0 {
            get {
                return ResourceManager.GetString("Channels0", resourceCulture);
            }
        }
        
        internal static string ChannelTips {
            get {
                return ResourceManager.GetString("ChannelTips", resourceCulture);
            }
        }
        
        internal static string ChannelTitles {
            get {
                return ResourceManager.GetString("ChannelTitles", resourceCulture);
            }
        }
        
        internal static string ChannelTitleVariables {
            get {
                return ResourceManager.GetString("ChannelTitleVariables", resourceCulture);
            }
        }
        
        internal static string ChannelUrlis0 {
            get {
                return ResourceManager.GetString("ChannelUrlis0", resourceCulture);
            }
        }
        
        internal static string ChannelWidth {
            get {
                return ResourceManager.GetString("ChannelWidth", resourceCulture);
            }
        }
        
        internal static string ChanOps {
            get {
                return ResourceManager.GetString("ChanOps", resourceCulture);
            }
        }
        
        internal static string ChanOwner {
            get {
                return ResourceManager.GetString("ChanOwner", resourceCulture);
            }
        }
        
        internal static string Character {
            get {
                return ResourceManager.GetString("Character", resourceCulture);
            }
        }
        
        internal static string Characters {
            get {
                return ResourceManager.GetString("Characters", resourceCulture);
            }
        }
        
        internal static string Chat {
            get {
                return ResourceManager.GetString("Chat", resourceCulture);
            }
        }
        
        internal static string Checkassociationonstartup {
            get {
                return ResourceManager.GetString("Checkassociationonstartup", resourceCulture);
            }
        }
        
        internal static string CheckBrackets {
            get {
                return ResourceManager.GetString("CheckBrackets", resourceCulture);
            }
        }
        
        internal static string CheckForUpdates {
            get {
                return ResourceManager.GetString("CheckForUpdates", resourceCulture);
            }
        }
        
        internal static string CheckIfServiceName {
            get {
                return ResourceManager.GetString("CheckIfServiceName", resourceCulture);
            }
        }
        
        internal static string CheckingForUpdates {
            get {
                return ResourceManager.GetString("CheckingForUpdates", resourceCulture);
            }
        }
        
        internal static string CheckSpelling {
            get {
                return ResourceManager.GetString("CheckSpelling", resourceCulture);
            }
        }
        
        internal static string Choose {
            get {
                return ResourceManager.GetString("Choose", resourceCulture);
            }
        }
        
        internal static string Choose_font {
            get {
                return ResourceManager.GetString("Choose_font", resourceCulture);
            }
        }
        
        internal static string ChooseAddNetwork {
            get {
                return ResourceManager.GetString("ChooseAddNetwork", resourceCulture);
            }
        }
        
        internal static string ChooseColor {
            get {
                return ResourceManager.GetString("ChooseColor", resourceCulture);
            }
        }
        
        internal static string ChooseDownloadFolder {
            get {
                return ResourceManager.GetString("ChooseDownloadFolder", resourceCulture);
            }
        }
        
        internal static string ChooseEmoticon {
            get {
                return ResourceManager.GetString("ChooseEmoticon", resourceCulture);
            }
        }
        
        internal static string ChooseFile {
            get {
                return ResourceManager.GetString("ChooseFile", resourceCulture);
            }
        }
        
        internal static string ChooseLanguage {
            get {
                return ResourceManager.GetString("ChooseLanguage", resourceCulture);
            }
        }
        
        internal static string ChooseLogFolder {
            get {
                return ResourceManager.GetString("ChooseLogFolder", resourceCulture);
            }
        }
        
        internal static string ChooseMediaPlayer {
            get {
                return ResourceManager.GetString("ChooseMediaPlayer", resourceCulture);
            }
        }
        
        internal static string ChooseNetworkAdaptor {
            get {
                return ResourceManager.GetString("ChooseNetworkAdaptor", resourceCulture);
            }
        }
        
        internal static string ChooseSearchEngine {
            get {
                return ResourceManager.GetString("ChooseSearchEngine", resourceCulture);
            }
        }
        
        internal static string ChooseTheme {
            get {
                return ResourceManager.GetString("ChooseTheme", resourceCulture);
            }
        }
        
        internal static string Clear {
            get {
                return ResourceManager.GetString("Clear", resourceCulture);
            }
        }
        
        internal static string ClearAll {
            get {
                return ResourceManager.GetString("ClearAll", resourceCulture);
            }
        }
        
        internal static string ClearApprovedCertificate {
            get {
                return ResourceManager.GetString("ClearApprovedCertificate", resourceCulture);
            }
        }
        
        internal static string ClearCache {
            get {
                return ResourceManager.GetString("ClearCache", resourceCulture);
            }
        }
        
        internal static string ClearCompleted {
            get {
                return ResourceManager.GetString("ClearCompleted", resourceCulture);
            }
        }
        
        internal static string ClearQueries {
            get {
                return ResourceManager.GetString("ClearQueries", resourceCulture);
            }
        }
        
        internal static string ClickAcceptToAccept {
            get {
                return ResourceManager.GetString("ClickAcceptToAccept", resourceCulture);
            }
        }
        
        internal static string ClickAccepttoacceptthefile {
            get {
                return ResourceManager.GetString("ClickAccepttoacceptthefile", resourceCulture);
            }
        }
        
        internal static string ClickCloseForNot {
            get {
                return ResourceManager.GetString("ClickCloseForNot", resourceCulture);
            }
        }
        
        internal static string ClickClosefornotacceptingthefile {
            get {
                return ResourceManager.GetString("ClickClosefornotacceptingthefile", resourceCulture);
            }
        }
        
        internal static string ClickOnOneOfTheItemsToTheLeft {
            get {
                return ResourceManager.GetString("ClickOnOneOfTheItemsToTheLeft", resourceCulture);
            }
        }
        
        internal static string ClickToChangeNick {
            get {
                return ResourceManager.GetString("ClickToChangeNick", resourceCulture);
            }
        }
        
        internal static string Client {
            get {
                return ResourceManager.GetString("Client", resourceCulture);
            }
        }
        
        internal static string ClientCertificateFile {
            get {
                return ResourceManager.GetString("ClientCertificateFile", resourceCulture);
            }
        }
        
        internal static string ClientInfo {
            get {
                return ResourceManager.GetString("ClientInfo", resourceCulture);
            }
        }
        
        internal static string Clipboard {
            get {
                return ResourceManager.GetString("Clipboard", resourceCulture);
            }
        }
        
        internal static string Clone {
            get {
                return ResourceManager.GetString("Clone", resourceCulture);
            }
        }
        
        internal static string CloneNetwork {
            get {
                return ResourceManager.GetString("CloneNetwork", resourceCulture);
            }
        }
        
        internal static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        internal static string CloseAll {
            get {
                return ResourceManager.GetString("CloseAll", resourceCulture);
            }
        }
        
        internal static string CloseChannelPrivateWindows {
            get {
                return ResourceManager.GetString("CloseChannelPrivateWindows", resourceCulture);
            }
        }
        
        internal static string Closed0 {
            get {
                return ResourceManager.GetString("Closed0", resourceCulture);
            }
        }
        
        internal static string ClosedCom0 {
            get {
                return ResourceManager.GetString("ClosedCom0", resourceCulture);
            }
        }
        
        internal static string CloseIcon {
            get {
                return ResourceManager.GetString("CloseIcon", resourceCulture);
            }
        }
        
        internal static string CloseServerlistWhenClicking {
            get {
                return ResourceManager.GetString("CloseServerlistWhenClicking", resourceCulture);
            }
        }
        
        internal static string Codes {
            get {
                return ResourceManager.GetString("Codes", resourceCulture);
            }
        }
        
        internal static string CollapseAll {
            get {
                return ResourceManager.GetString("CollapseAll", resourceCulture);
            }
        }
        
        internal static string CollapseOtherServersExceptActive {
            get {
                return ResourceManager.GetString("CollapseOtherServersExceptActive", resourceCulture);
            }
        }
        
        internal static string Color {
            get {
                return ResourceManager.GetString("Color", resourceCulture);
            }
        }
        
        internal static string ColorBasedHostname {
            get {
                return ResourceManager.GetString("ColorBasedHostname", resourceCulture);
            }
        }
        
        internal static string ColorEntireLine {
            get {
                return ResourceManager.GetString("ColorEntireLine", resourceCulture);
            }
        }
        
        internal static string ColorNicksInMessages {
            get {
                return ResourceManager.GetString("ColorNicksInMessages", resourceCulture);
            }
        }
        
        internal static string Colors {
            get {
                return ResourceManager.GetString("Colors", resourceCulture);
            }
        }
        
        internal static string ColumnBackground {
            get {
                return ResourceManager.GetString("ColumnBackground", resourceCulture);
            }
        }
        
        internal static string ColumnText {
            get {
                return ResourceManager.GetString("ColumnText", resourceCulture);
            }
        }
        
        internal static string Com0Alreadyopen {
            get {
                return ResourceManager.GetString("Com0Alreadyopen", resourceCulture);
            }
        }
        
        internal static string Command {
            get {
                return ResourceManager.GetString("Command", resourceCulture);
            }
        }
        
        internal static string CommandLine {
            get {
                return ResourceManager.GetString("CommandLine", resourceCulture);
            }
        }
        
        internal static string Commands {
            get {
                return ResourceManager.GetString("Commands", resourceCulture);
            }
        }
        
        internal static string CommandToPerformDragged {
            get {
                return ResourceManager.GetString("CommandToPerformDragged", resourceCulture);
            }
        }
        
        internal static string CommandToPerformNickname {
            get {
                return ResourceManager.GetString("CommandToPerformNickname", resourceCulture);
            }
        }
        
        internal static string CommandToPerformWindow {
            get {
                return ResourceManager.GetString("CommandToPerformWindow", resourceCulture);
            }
        }
        
        internal static string CompressTheme {
            get {
                return ResourceManager.GetString("CompressTheme", resourceCulture);
            }
        }
        
        internal static string ConfigFiles {
            get {
                return ResourceManager.GetString("ConfigFiles", resourceCulture);
            }
        }
        
        internal static string ConfigPathIs0 {
            get {
                return ResourceManager.GetString("ConfigPathIs0", resourceCulture);
            }
        }
        
        internal static string ConfirmClosingZensaLixWhileConnectedToServer {
            get {
                return ResourceManager.GetString("ConfirmClosingZensaLixWhileConnectedToServer", resourceCulture);
            }
        }
        
        internal static string ConfirmClosingChannelWindows {
            get {
                return ResourceManager.GetString("ConfirmClosingChannelWindows", resourceCulture);
            }
        }
        
        internal static string ConfirmClosingPrivateWindows {
            get {
                return ResourceManager.GetString("ConfirmClosingPrivateWindows", resourceCulture);
            }
        }
        
        internal static string ConfirmClosingServerWindows {
            get {
                return ResourceManager.GetString("ConfirmClosingServerWindows", resourceCulture);
            }
        }
        
        internal static string ConfirmDisconnectingServer {
            get {
                return ResourceManager.GetString("ConfirmDisconnectingServer", resourceCulture);
            }
        }
        
        internal static string ConfirmDisconnectingWhenClickingConnectIcon {
            get {
                return ResourceManager.GetString("ConfirmDisconnectingWhenClickingConnectIcon", resourceCulture);
            }
        }
        
        internal static string ConfirmPaste {
            get {
                return ResourceManager.GetString("ConfirmPaste", resourceCulture);
            }
        }
        
        internal static string ConfirmPasting {
            get {
                return ResourceManager.GetString("ConfirmPasting", resourceCulture);
            }
        }
        
        internal static string Connect {
            get {
                return ResourceManager.GetString("Connect", resourceCulture);
            }
        }
        
        internal static string ConnectAll {
            get {
                return ResourceManager.GetString("ConnectAll", resourceCulture);
            }
        }
        
        internal static string Connected {
            get {
                return ResourceManager.GetString("Connected", resourceCulture);
            }
        }
        
        internal static string ConnectedTo012 {
            get {
                return ResourceManager.GetString("ConnectedTo012", resourceCulture);
            }
        }
        
        internal static string ConnectedTo0ServersAnd1Channels {
            get {
                return ResourceManager.GetString("ConnectedTo0ServersAnd1Channels", resourceCulture);
            }
        }
        
        internal static string ConnectInANewTab {
            get {
                return ResourceManager.GetString("ConnectInANewTab", resourceCulture);
            }
        }
        
        internal static string Connecting {
            get {
                return ResourceManager.GetString("Connecting", resourceCulture);
            }
        }
        
        internal static string ConnectingTo01Port2 {
            get {
                return ResourceManager.GetString("ConnectingTo01Port2", resourceCulture);
            }
        }
        
        internal static string ConnectingTo0Por1 {
            get {
                return ResourceManager.GetString("ConnectingTo0Por1", resourceCulture);
            }
        }
        
        internal static string ConnectInNewWindow {
            get {
                return ResourceManager.GetString("ConnectInNewWindow", resourceCulture);
            }
        }
        
        internal static string Connection {
            get {
                return ResourceManager.GetString("Connection", resourceCulture);
            }
        }
        
        internal static string ConnectionErrorDisconnecting {
            get {
                return ResourceManager.GetString("ConnectionErrorDisconnecting", resourceCulture);
            }
        }
        
        internal static string ConnectionFailedCouldNotConnect {
            get {
                return ResourceManager.GetString("ConnectionFailedCouldNotConnect", resourceCulture);
            }
        }
        
        internal static string ConnectionFailedUnknownHost {
            get {
                return ResourceManager.GetString("ConnectionFailedUnknownHost", resourceCulture);
            }
        }
        
        internal static string ConnectOrReconnect {
            get {
                return ResourceManager.GetString("ConnectOrReconnect", resourceCulture);
            }
        }
        
        internal static string Connectthisserver {
            get {
                return ResourceManager.GetString("Connectthisserver", resourceCulture);
            }
        }
        
        internal static string ConnectToThisNetwork {
            get {
                return ResourceManager.GetString("ConnectToThisNetwork", resourceCulture);
            }
        }
        
        internal static string Context {
            get {
                return ResourceManager.GetString("Context", resourceCulture);
            }
        }
        
        internal static string Continue {
            get {
                return ResourceManager.GetString("Continue", resourceCulture);
            }
        }
        
        internal static string Copied0CharactersToClipboard {
            get {
                return ResourceManager.GetString("Copied0CharactersToClipboard", resourceCulture);
            }
        }
        
        internal static string Copied0To1 {
            get {
                return ResourceManager.GetString("Copied0To1", resourceCulture);
            }
        }
        
        internal static string Copy {
            get {
                return ResourceManager.GetString("Copy", resourceCulture);
            }
        }
        
        internal static string CopyAllLinks {
            get {
                return ResourceManager.GetString("CopyAllLinks", resourceCulture);
            }
        }
        
        internal static string CopyChannelName {
            get {
                return ResourceManager.GetString("CopyChannelName", resourceCulture);
            }
        }
        
        internal static string CopyFormatted {
            get {
                return ResourceManager.GetString("CopyFormatted", resourceCulture);
            }
        }
        
        internal static string CopyFormattedTopicText {
            get {
                return ResourceManager.GetString("CopyFormattedTopicText", resourceCulture);
            }
        }
        
        internal static string CopyFrom {
            get {
                return ResourceManager.GetString("CopyFrom", resourceCulture);
            }
        }
        
        internal static string CopyHostmask {
            get {
                return ResourceManager.GetString("CopyHostmask", resourceCulture);
            }
        }
        
        internal static string CopyLink {
            get {
                return ResourceManager.GetString("CopyLink", resourceCulture);
            }
        }
        
        internal static string CopyPath {
            get {
                return ResourceManager.GetString("CopyPath", resourceCulture);
            }
        }
        
        internal static string CopyText {
            get {
                return ResourceManager.GetString("CopyText", resourceCulture);
            }
        }
        
        internal static string CopyTopicText {
            get {
                return ResourceManager.GetString("CopyTopicText", resourceCulture);
            }
        }
        
        internal static string CouldNotCreateConfigFolder {
            get {
                return ResourceManager.GetString("CouldNotCreateConfigFolder", resourceCulture);
            }
        }
        
        internal static string CouldNotOverwriteFile0 {
            get {
                return ResourceManager.GetString("CouldNotOverwriteFile0", resourceCulture);
            }
        }
        
        internal static string CreatedOn1 {
            get {
                return ResourceManager.GetString("CreatedOn1", resourceCulture);
            }
        }
        
        internal static string CreateNewCertificate {
            get {
                return ResourceManager.GetString("CreateNewCertificate", resourceCulture);
            }
        }
        
        internal static string Ctcp {
            get {
                return ResourceManager.GetString("Ctcp", resourceCulture);
            }
        }
        
        internal static string CTCP0From1 {
            get {
                return ResourceManager.GetString("CTCP0From1", resourceCulture);
            }
        }
        
        internal static string CtcpReply {
            get {
                return ResourceManager.GetString("CtcpReply", resourceCulture);
            }
        }
        
        internal static string CTCPReply0From1 {
            get {
                return ResourceManager.GetString("CTCPReply0From1", resourceCulture);
            }
        }
        
        internal static string Ctcps {
            get {
                return ResourceManager.GetString("Ctcps", resourceCulture);
            }
        }
        
        internal static string Current {
            get {
                return ResourceManager.GetString("Current", resourceCulture);
            }
        }
        
        internal static string CurrentEncoding0 {
            get {
                return ResourceManager.GetString("CurrentEncoding0", resourceCulture);
            }
        }
        
        internal static string Custom {
            get {
                return ResourceManager.GetString("Custom", resourceCulture);
            }
        }
        
        internal static string CustomAliases {
            get {
                return ResourceManager.GetString("CustomAliases", resourceCulture);
            }
        }
        
        internal static string Customize {
            get {
                return ResourceManager.GetString("Customize", resourceCulture);
            }
        }
        
        internal static string Customnickcolors {
            get {
                return ResourceManager.GetString("Customnickcolors", resourceCulture);
            }
        }
        
        internal static string CustomNowPlaying {
            get {
                return ResourceManager.GetString("CustomNowPlaying", resourceCulture);
            }
        }
        
        internal static string CustomQuitMessages {
            get {
                return ResourceManager.GetString("CustomQuitMessages", resourceCulture);
            }
        }
        
        internal static string CustomShortcuts {
            get {
                return ResourceManager.GetString("CustomShortcuts", resourceCulture);
            }
        }
        
        internal static string CustomSlaps {
            get {
                return ResourceManager.GetString("CustomSlaps", resourceCulture);
            }
        }
        
        internal static string Cut {
            get {
                return ResourceManager.GetString("Cut", resourceCulture);
            }
        }
        
        internal static string CycleNicksEmptyTabcomplete {
            get {
                return ResourceManager.GetString("CycleNicksEmptyTabcomplete", resourceCulture);
            }
        }
        
        internal static string CycleSearchResults {
            get {
                return ResourceManager.GetString("CycleSearchResults", resourceCulture);
            }
        }
        
        internal static string Daily {
            get {
                return ResourceManager.GetString("Daily", resourceCulture);
            }
        }
        
        internal static string DarkMode {
            get {
                return ResourceManager.GetString("DarkMode", resourceCulture);
            }
        }
        
        internal static string DateModified {
            get {
                return ResourceManager.GetString("DateModified", resourceCulture);
            }
        }
        
        internal static string DateTimeVariables {
            get {
                return ResourceManager.GetString("DateTimeVariables", resourceCulture);
            }
        }
        
        internal static string DayChangedTo0 {
            get {
                return ResourceManager.GetString("DayChangedTo0", resourceCulture);
            }
        }
        
        internal static string Days {
            get {
                return ResourceManager.GetString("Days", resourceCulture);
            }
        }
        
        internal static string Dcc {
            get {
                return ResourceManager.GetString("Dcc", resourceCulture);
            }
        }
        
        internal static string DccChat {
            get {
                return ResourceManager.GetString("DccChat", resourceCulture);
            }
        }
        
        internal static string DCCChatConnectionEstablished {
            get {
                return ResourceManager.GetString("DCCChatConnectionEstablished", resourceCulture);
            }
        }
        
        internal static string DccChatIsNotActive {
            get {
                return ResourceManager.GetString("DccChatIsNotActive", resourceCulture);
            }
        }
        
        internal static string DccChatMessage {
            get {
                return ResourceManager.GetString("DccChatMessage", resourceCulture);
            }
        }
        
        internal static string DCCChatSessionClosed {
            get {
                return ResourceManager.GetString("DCCChatSessionClosed", resourceCulture);
            }
        }
        
        internal static string DCCConnections {
            get {
                return ResourceManager.GetString("DCCConnections", resourceCulture);
            }
        }
        
        internal static string DccFail {
            get {
                return ResourceManager.GetString("DccFail", resourceCulture);
            }
        }
        
        internal static string DccGet {
            get {
                return ResourceManager.GetString("DccGet", resourceCulture);
            }
        }
        
        internal static string DccGetFolder {
            get {
                return ResourceManager.GetString("DccGetFolder", resourceCulture);
            }
        }
        
        internal static string DccGetFolders {
            get {
                return ResourceManager.GetString("DccGetFolders", resourceCulture);
            }
        }
        
        internal static string DCCGetFrom012 {
            get {
                return ResourceManager.GetString("DCCGetFrom012", resourceCulture);
            }
        }
        
        internal static string DCCGetOf0From1 {
            get {
                return ResourceManager.GetString("DCCGetOf0From1", resourceCulture);
            }
        }
        
        internal static string DCCGetOf0From1Incomplete {
            get {
                return ResourceManager.GetString("DCCGetOf0From1Incomplete", resourceCulture);
            }
        }
        
        internal static string DCCIgnoreIs0 {
            get {
                return ResourceManager.GetString("DCCIgnoreIs0", resourceCulture);
            }
        }
        
        internal static string DccResumeInvalidParameters {
            get {
                return ResourceManager.GetString("DccResumeInvalidParameters", resourceCulture);
            }
        }
        
        internal static string DccSend {
            get {
                return ResourceManager.GetString("DccSend", resourceCulture);
            }
        }
        
        internal static string DccSendFrom0Rejected {
            get {
                return ResourceManager.GetString("DccSendFrom0Rejected", resourceCulture);
            }
        }
        
        internal static string DccSendInvalidParameters {
            get {
                return ResourceManager.GetString("DccSendInvalidParameters", resourceCulture);
            }
        }
        
        internal static string DCCSendOf0To1 {
            get {
                return ResourceManager.GetString("DCCSendOf0To1", resourceCulture);
            }
        }
        
        internal static string DCCSendOf0To1Incomplete {
            get {
                return ResourceManager.GetString("DCCSendOf0To1Incomplete", resourceCulture);
            }
        }
        
        internal static string DccSuccess {
            get {
                return ResourceManager.GetString("DccSuccess", resourceCulture);
            }
        }
        
        internal static string DccSyntaxNetworkNick {
            get {
                return ResourceManager.GetString("DccSyntaxNetworkNick", resourceCulture);
            }
        }
        
        internal static string DCCTransfers {
            get {
                return ResourceManager.GetString("DCCTransfers", resourceCulture);
            }
        }
        
        internal static string DdeDelay {
            get {
                return ResourceManager.GetString("DdeDelay", resourceCulture);
            }
        }
        
        internal static string DebugScripts {
            get {
                return ResourceManager.GetString("DebugScripts", resourceCulture);
            }
        }
        
        internal static string DecItem0InHashTable1 {
            get {
                return ResourceManager.GetString("DecItem0InHashTable1", resourceCulture);
            }
        }
        
        internal static string Default {
            get {
                return ResourceManager.GetString("Default", resourceCulture);
            }
        }
        
        internal static string DefaultBanType {
            get {
                return ResourceManager.GetString("DefaultBanType", resourceCulture);
            }
        }
        
        internal static string DefaultBehaviour {
            get {
                return ResourceManager.GetString("DefaultBehaviour", resourceCulture);
            }
        }
        
        internal static string DefaultBrowser {
            get {
                return ResourceManager.GetString("DefaultBrowser", resourceCulture);
            }
        }
        
        internal static string DefaultChangedTo0 {
            get {
                return ResourceManager.GetString("DefaultChangedTo0", resourceCulture);
            }
        }
        
        internal static string DefaultEditor {
            get {
                return ResourceManager.GetString("DefaultEditor", resourceCulture);
            }
        }
        
        internal static string DefaultEncoding {
            get {
                return ResourceManager.GetString("DefaultEncoding", resourceCulture);
            }
        }
        
        internal static string DefaultLanguages {
            get {
                return ResourceManager.GetString("DefaultLanguages", resourceCulture);
            }
        }
        
        internal static string DefaultPartMessage {
            get {
                return ResourceManager.GetString("DefaultPartMessage", resourceCulture);
            }
        }
        
        internal static string DefaultPort {
            get {
                return ResourceManager.GetString("DefaultPort", resourceCulture);
            }
        }
        
        internal static string DefaultQuitMessage {
            get {
                return ResourceManager.GetString("DefaultQuitMessage", resourceCulture);
            }
        }
        
        internal static string Delay {
            get {
                return ResourceManager.GetString("Delay", resourceCulture);
            }
        }
        
        internal static string DelayAutohideFor {
            get {
                return ResourceManager.GetString("DelayAutohideFor", resourceCulture);
            }
        }
        
        internal static string DelayBetweenJoins {
            get {
                return ResourceManager.GetString("DelayBetweenJoins", resourceCulture);
            }
        }
        
        internal static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        internal static string Deleted01ItemsFromHashTable2 {
            get {
                return ResourceManager.GetString("Deleted01ItemsFromHashTable2", resourceCulture);
            }
        }
        
        internal static string Deleted0Alias {
            get {
                return ResourceManager.GetString("Deleted0Alias", resourceCulture);
            }
        }
        
        internal static string DeletedItem0FromHashTable1 {
            get {
                return ResourceManager.GetString("DeletedItem0FromHashTable1", resourceCulture);
            }
        }
        
        internal static string DeleteMergedFiles {
            get {
                return ResourceManager.GetString("DeleteMergedFiles", resourceCulture);
            }
        }
        
        internal static string DeOp {
            get {
                return ResourceManager.GetString("DeOp", resourceCulture);
            }
        }
        
        internal static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        internal static string Details {
            get {
                return ResourceManager.GetString("Details", resourceCulture);
            }
        }
        
        internal static string DictionaryDownload {
            get {
                return ResourceManager.GetString("DictionaryDownload", resourceCulture);
            }
        }
        
        internal static string DidNotFoundAnyAvailablePorts {
            get {
                return ResourceManager.GetString("DidNotFoundAnyAvailablePorts", resourceCulture);
            }
        }
        
        internal static string Disable {
            get {
                return ResourceManager.GetString("Disable", resourceCulture);
            }
        }
        
        internal static string DisableAwayInChannelsUsers {
            get {
                return ResourceManager.GetString("DisableAwayInChannelsUsers", resourceCulture);
            }
        }
        
        internal static string DisableChannelEditControls {
            get {
                return ResourceManager.GetString("DisableChannelEditControls", resourceCulture);
            }
        }
        
        internal static string DisableCTCPReply {
            get {
                return ResourceManager.GetString("DisableCTCPReply", resourceCulture);
            }
        }
        
        internal static string Disabled {
            get {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }
        
        internal static string DisableEmoticonsFor {
            get {
                return ResourceManager.GetString("DisableEmoticonsFor", resourceCulture);
            }
        }
        
        internal static string DisableInlineImagesFor {
            get {
                return ResourceManager.GetString("DisableInlineImagesFor", resourceCulture);
            }
        }
        
        internal static string Disableloggingforchannelsusers {
            get {
                return ResourceManager.GetString("Disableloggingforchannelsusers", resourceCulture);
            }
        }
        
        internal static string DisablescriptevaluationEditbox {
            get {
                return ResourceManager.GetString("DisablescriptevaluationEditbox", resourceCulture);
            }
        }
        
        internal static string Disconnect {
            get {
                return ResourceManager.GetString("Disconnect", resourceCulture);
            }
        }
        
        internal static string DisconnectAll {
            get {
                return ResourceManager.GetString("DisconnectAll", resourceCulture);
            }
        }
        
        internal static string Disconnected {
            get {
                return ResourceManager.GetString("Disconnected", resourceCulture);
            }
        }
        
        internal static string DisconnectOnSaslError {
            get {
                return ResourceManager.GetString("DisconnectOnSaslError", resourceCulture);
            }
        }
        
        internal static string Display {
            get {
                return ResourceManager.GetString("Display", resourceCulture);
            }
        }
        
        internal static string Displaying0UsersOn1Channels {
            get {
                return ResourceManager.GetString("Displaying0UsersOn1Channels", resourceCulture);
            }
        }
        
        internal static string DisplayInvalidCertificates {
            get {
                return ResourceManager.GetString("DisplayInvalidCertificates", resourceCulture);
            }
        }
        
        internal static string Dock {
            get {
                return ResourceManager.GetString("Dock", resourceCulture);
            }
        }
        
        internal static string DocumentFiles {
            get {
                return ResourceManager.GetString("DocumentFiles", resourceCulture);
            }
        }
        
        internal static string Donate {
            get {
                return ResourceManager.GetString("Donate", resourceCulture);
            }
        }
        
        internal static string DontMonitorTheseChannelsNicks {
            get {
                return ResourceManager.GetString("DontMonitorTheseChannelsNicks", resourceCulture);
            }
        }
        
        internal static string DontShowThisBoxAgain {
            get {
                return ResourceManager.GetString("DontShowThisBoxAgain", resourceCulture);
            }
        }
        
        internal static string Double {
            get {
                return ResourceManager.GetString("Double", resourceCulture);
            }
        }
        
        internal static string Down {
            get {
                return ResourceManager.GetString("Down", resourceCulture);
            }
        }
        
        internal static string Download {
            get {
                return ResourceManager.GetString("Download", resourceCulture);
            }
        }
        
        internal static string Download0AlreadyExists {
            get {
                return ResourceManager.GetString("Download0AlreadyExists", resourceCulture);
            }
        }
        
        internal static string DownloadFolder {
            get {
                return ResourceManager.GetString("DownloadFolder", resourceCulture);
            }
        }
        
        internal static string DownloadFromLinks {
            get {
                return ResourceManager.GetString("DownloadFromLinks", resourceCulture);
            }
        }
    }
}
