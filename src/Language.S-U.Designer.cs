namespace ZensaLix {
    using System;
    
    
    internal partial class Language {

        internal static string SystemInfo {
            get {
                return ResourceManager.GetString("SystemInfo", resourceCulture);
            }
        }
        
        internal static string SystemInfoTags {
            get {
                return ResourceManager.GetString("SystemInfoTags", resourceCulture);
            }
        }

        internal static string SystemVariables {
            get {
                return ResourceManager.GetString("SystemVariables", resourceCulture);
            }
        }
        
        internal static string TabColor {
            get {
                return ResourceManager.GetString("TabColor", resourceCulture);
            }
        }

        internal static string TabColors {
            get {
                return ResourceManager.GetString("TabColors", resourceCulture);
            }
        }

        internal static string TabcompleteFirstWordPrefix {
            get {
                return ResourceManager.GetString("TabcompleteFirstWordPrefix", resourceCulture);
            }
        }

        internal static string TabCompleteFirstWordSuffix {
            get {
                return ResourceManager.GetString("TabCompleteFirstWordSuffix", resourceCulture);
            }
        }
        
        internal static string Tabcompleteorder {
            get {
                return ResourceManager.GetString("Tabcompleteorder", resourceCulture);
            }
        }

        internal static string TabcompletePrefix {
            get {
                return ResourceManager.GetString("TabcompletePrefix", resourceCulture);
            }
        }
        
        internal static string TabcompleteSuffix {
            get {
                return ResourceManager.GetString("TabcompleteSuffix", resourceCulture);
            }
        }
        
        internal static string TabcompleteVariables {
            get {
                return ResourceManager.GetString("TabcompleteVariables", resourceCulture);
            }
        }

        internal static string Table0Exists {
            get {
                return ResourceManager.GetString("Table0Exists", resourceCulture);
            }
        }
        
        internal static string Target {
            get {
                return ResourceManager.GetString("Target", resourceCulture);
            }
        }
        
        internal static string TemporaryMuteSounds {
            get {
                return ResourceManager.GetString("TemporaryMuteSounds", resourceCulture);
            }
        }
        
        internal static string Text {
            get {
                return ResourceManager.GetString("Text", resourceCulture);
            }
        }
        
        internal static string TextEncoding {
            get {
                return ResourceManager.GetString("TextEncoding", resourceCulture);
            }
        }
        
        internal static string TextFiles {
            get {
                return ResourceManager.GetString("TextFiles", resourceCulture);
            }
        }

        internal static string TheFileAlreadyExists {
            get {
                return ResourceManager.GetString("TheFileAlreadyExists", resourceCulture);
            }
        }
        
        internal static string Themes {
            get {
                return ResourceManager.GetString("Themes", resourceCulture);
            }
        }

        internal static string ThemesListWasReloaded {
            get {
                return ResourceManager.GetString("ThemesListWasReloaded", resourceCulture);
            }
        }
        
        internal static string ThemeWasApplied {
            get {
                return ResourceManager.GetString("ThemeWasApplied", resourceCulture);
            }
        }
        
        internal static string ThereAreNoNewUpdatesAtThisTime {
            get {
                return ResourceManager.GetString("ThereAreNoNewUpdatesAtThisTime", resourceCulture);
            }
        }
        
        internal static string Thereisalreadyathemenamed {
            get {
                return ResourceManager.GetString("Thereisalreadyathemenamed", resourceCulture);
            }
        }
        
        internal static string ThereIsANew0VersionOfZensaLixAvailableV1 {
            get {
                return ResourceManager.GetString("ThereIsANew0VersionOfZensaLixAvailableV1", resourceCulture);
            }
        }
        
        internal static string ThereSeemsToBe {
            get {
                return ResourceManager.GetString("ThereSeemsToBe", resourceCulture);
            }
        }
        
        internal static string ThereWasAErrorCreating {
            get {
                return ResourceManager.GetString("ThereWasAErrorCreating", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorAppending {
            get {
                return ResourceManager.GetString("ThereWasAnErrorAppending", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorCausingZensaLixToCrash {
            get {
                return ResourceManager.GetString("ThereWasAnErrorCausingZensaLixToCrash", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorCreatingTheScriptFolder {
            get {
                return ResourceManager.GetString("ThereWasAnErrorCreatingTheScriptFolder", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorDeletingTheFile01 {
            get {
                return ResourceManager.GetString("ThereWasAnErrorDeletingTheFile01", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorDeletingTheTheme {
            get {
                return ResourceManager.GetString("ThereWasAnErrorDeletingTheTheme", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorDownloadingDictionary {
            get {
                return ResourceManager.GetString("ThereWasAnErrorDownloadingDictionary", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorDownloadingThePlugin {
            get {
                return ResourceManager.GetString("ThereWasAnErrorDownloadingThePlugin", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorDownloadingTheUpdate {
            get {
                return ResourceManager.GetString("ThereWasAnErrorDownloadingTheUpdate", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorInstallingThePlugin0 {
            get {
                return ResourceManager.GetString("ThereWasAnErrorInstallingThePlugin0", resourceCulture);
            }
        }
        
        internal static string Therewasanerrorinstallingthetheme {
            get {
                return ResourceManager.GetString("Therewasanerrorinstallingthetheme", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorLoadingThePlugin {
            get {
                return ResourceManager.GetString("ThereWasAnErrorLoadingThePlugin", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorMoving {
            get {
                return ResourceManager.GetString("ThereWasAnErrorMoving", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorReading {
            get {
                return ResourceManager.GetString("ThereWasAnErrorReading", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorSaving {
            get {
                return ResourceManager.GetString("ThereWasAnErrorSaving", resourceCulture);
            }
        }
        
        internal static string ThereWasAnErrorSendingTheBugReport {
            get {
                return ResourceManager.GetString("ThereWasAnErrorSendingTheBugReport", resourceCulture);
            }
        }
        
        internal static string ThereWasAProblemCreatingTheFont {
            get {
                return ResourceManager.GetString("ThereWasAProblemCreatingTheFont", resourceCulture);
            }
        }
        
        internal static string TheWindowIsNowDetached {
            get {
                return ResourceManager.GetString("TheWindowIsNowDetached", resourceCulture);
            }
        }

        internal static string ThisFileHasBeenChanged {
            get {
                return ResourceManager.GetString("ThisFileHasBeenChanged", resourceCulture);
            }
        }
        
        internal static string ThisIsATestTopic {
            get {
                return ResourceManager.GetString("ThisIsATestTopic", resourceCulture);
            }
        }
        
        internal static string ThisIsJustSomeText {
            get {
                return ResourceManager.GetString("ThisIsJustSomeText", resourceCulture);
            }
        }
        
        internal static string ThisisnotanZensaLix {
            get {
                return ResourceManager.GetString("ThisisnotanZensaLix", resourceCulture);
            }
        }
        
        internal static string ThisNicknameIsAlready {
            get {
                return ResourceManager.GetString("ThisNicknameIsAlready", resourceCulture);
            }
        }
        
        internal static string Tile {
            get {
                return ResourceManager.GetString("Tile", resourceCulture);
            }
        }
        
        internal static string TileHorizontal {
            get {
                return ResourceManager.GetString("TileHorizontal", resourceCulture);
            }
        }
        
        internal static string TileVertical {
            get {
                return ResourceManager.GetString("TileVertical", resourceCulture);
            }
        }
        
        internal static string TileWindowsHorizontal {
            get {
                return ResourceManager.GetString("TileWindowsHorizontal", resourceCulture);
            }
        }
        
        internal static string TileWindowsVertical {
            get {
                return ResourceManager.GetString("TileWindowsVertical", resourceCulture);
            }
        }
        
        internal static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        internal static string time_s {
            get {
                return ResourceManager.GetString("time_s", resourceCulture);
            }
        }
        
        internal static string Timeformat {
            get {
                return ResourceManager.GetString("Timeformat", resourceCulture);
            }
        }
        
        internal static string Timer0Activated {
            get {
                return ResourceManager.GetString("Timer0Activated", resourceCulture);
            }
        }
        
        internal static string Timer0Delay1 {
            get {
                return ResourceManager.GetString("Timer0Delay1", resourceCulture);
            }
        }
        
        internal static string Timer0Halted {
            get {
                return ResourceManager.GetString("Timer0Halted", resourceCulture);
            }
        }
        
        internal static string Timer0NotActive {
            get {
                return ResourceManager.GetString("Timer0NotActive", resourceCulture);
            }
        }
        
        internal static string Timer0Paused {
            get {
                return ResourceManager.GetString("Timer0Paused", resourceCulture);
            }
        }
        
        internal static string Timer0Resumed {
            get {
                return ResourceManager.GetString("Timer0Resumed", resourceCulture);
            }
        }
        
        internal static string TimerNamed0NotFound {
            get {
                return ResourceManager.GetString("TimerNamed0NotFound", resourceCulture);
            }
        }
        
        internal static string Times {
            get {
                return ResourceManager.GetString("Times", resourceCulture);
            }
        }
        
        internal static string Times0UntilActivated {
            get {
                return ResourceManager.GetString("Times0UntilActivated", resourceCulture);
            }
        }
        
        internal static string Timestamp {
            get {
                return ResourceManager.GetString("Timestamp", resourceCulture);
            }
        }
        
        internal static string TimestampEventFormat0 {
            get {
                return ResourceManager.GetString("TimestampEventFormat0", resourceCulture);
            }
        }
        
        internal static string TimestampFor0Is1 {
            get {
                return ResourceManager.GetString("TimestampFor0Is1", resourceCulture);
            }
        }
        
        internal static string TimestampFormat {
            get {
                return ResourceManager.GetString("TimestampFormat", resourceCulture);
            }
        }
        
        internal static string TimestampLogFormat0 {
            get {
                return ResourceManager.GetString("TimestampLogFormat0", resourceCulture);
            }
        }
        
        internal static string TipMessage {
            get {
                return ResourceManager.GetString("TipMessage", resourceCulture);
            }
        }
        
        internal static string Tips {
            get {
                return ResourceManager.GetString("Tips", resourceCulture);
            }
        }
        
        internal static string TipsAre0 {
            get {
                return ResourceManager.GetString("TipsAre0", resourceCulture);
            }
        }
        
        internal static string Titles {
            get {
                return ResourceManager.GetString("Titles", resourceCulture);
            }
        }
        
        internal static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }
        
        internal static string ToDisableBetaUpdates {
            get {
                return ResourceManager.GetString("ToDisableBetaUpdates", resourceCulture);
            }
        }
        
        internal static string ToggleAllMonitorPanels {
            get {
                return ResourceManager.GetString("ToggleAllMonitorPanels", resourceCulture);
            }
        }

        internal static string ToggleSearchboxWith {
            get {
                return ResourceManager.GetString("ToggleSearchboxWith", resourceCulture);
            }
        }
        
        internal static string Tool {
            get {
                return ResourceManager.GetString("Tool", resourceCulture);
            }
        }
        
        internal static string Toolbar {
            get {
                return ResourceManager.GetString("Toolbar", resourceCulture);
            }
        }
        
        internal static string Toolbarbuttons {
            get {
                return ResourceManager.GetString("Toolbarbuttons", resourceCulture);
            }
        }

        internal static string Tools {
            get {
                return ResourceManager.GetString("Tools", resourceCulture);
            }
        }
        
        internal static string Tooltips {
            get {
                return ResourceManager.GetString("Tooltips", resourceCulture);
            }
        }
        
        internal static string TooltipText {
            get {
                return ResourceManager.GetString("TooltipText", resourceCulture);
            }
        }
        
        internal static string TooManyParameters {
            get {
                return ResourceManager.GetString("TooManyParameters", resourceCulture);
            }
        }
        
        internal static string Top {
            get {
                return ResourceManager.GetString("Top", resourceCulture);
            }
        }
        
        internal static string Topic {
            get {
                return ResourceManager.GetString("Topic", resourceCulture);
            }
        }
        
        internal static string Topicbox {
            get {
                return ResourceManager.GetString("Topicbox", resourceCulture);
            }
        }
        
        internal static string TopicboxFor0is1 {
            get {
                return ResourceManager.GetString("TopicboxFor0is1", resourceCulture);
            }
        }
        
        internal static string TopicboxPadding {
            get {
                return ResourceManager.GetString("TopicboxPadding", resourceCulture);
            }
        }
        
        internal static string TopicIs0 {
            get {
                return ResourceManager.GetString("TopicIs0", resourceCulture);
            }
        }
        
        internal static string TopicPreview {
            get {
                return ResourceManager.GetString("TopicPreview", resourceCulture);
            }
        }
        
        internal static string Topics {
            get {
                return ResourceManager.GetString("Topics", resourceCulture);
            }
        }
        
        internal static string TopicSetBy0At1 {
            get {
                return ResourceManager.GetString("TopicSetBy0At1", resourceCulture);
            }
        }
        
        internal static string TopPanel1 {
            get {
                return ResourceManager.GetString("TopPanel1", resourceCulture);
            }
        }
        
        internal static string TopPanel2 {
            get {
                return ResourceManager.GetString("TopPanel2", resourceCulture);
            }
        }

        internal static string TopPanelText {
            get {
                return ResourceManager.GetString("TopPanelText", resourceCulture);
            }
        }
        
        internal static string TrackAway {
            get {
                return ResourceManager.GetString("TrackAway", resourceCulture);
            }
        }
        
        internal static string TrackUsersAwayStatus {
            get {
                return ResourceManager.GetString("TrackUsersAwayStatus", resourceCulture);
            }
        }
        
        internal static string TransferComplete0 {
            get {
                return ResourceManager.GetString("TransferComplete0", resourceCulture);
            }
        }
        
        internal static string TransferFailed {
            get {
                return ResourceManager.GetString("TransferFailed", resourceCulture);
            }
        }
        
        internal static string TransferIncomplete0of1 {
            get {
                return ResourceManager.GetString("TransferIncomplete0of1", resourceCulture);
            }
        }
        
        internal static string Transfers {
            get {
                return ResourceManager.GetString("Transfers", resourceCulture);
            }
        }
        
        internal static string TrayIcon {
            get {
                return ResourceManager.GetString("TrayIcon", resourceCulture);
            }
        }
        
        internal static string Treebar {
            get {
                return ResourceManager.GetString("Treebar", resourceCulture);
            }
        }
        
        internal static string TreebarAndSwitchbar {
            get {
                return ResourceManager.GetString("TreebarAndSwitchbar", resourceCulture);
            }
        }

        internal static string TreebarArrowDown {
            get {
                return ResourceManager.GetString("TreebarArrowDown", resourceCulture);
            }
        }

        internal static string TreebarArrowRight {
            get {
                return ResourceManager.GetString("TreebarArrowRight", resourceCulture);
            }
        }

        internal static string TreebarCloseIcon {
            get {
                return ResourceManager.GetString("TreebarCloseIcon", resourceCulture);
            }
        }
        
        internal static string TreebarFontWeight {
            get {
                return ResourceManager.GetString("TreebarFontWeight", resourceCulture);
            }
        }
        
        internal static string TreebarIs0 {
            get {
                return ResourceManager.GetString("TreebarIs0", resourceCulture);
            }
        }
        
        internal static string TreebarNicklist {
            get {
                return ResourceManager.GetString("TreebarNicklist", resourceCulture);
            }
        }
        
        internal static string TreeLines {
            get {
                return ResourceManager.GetString("TreeLines", resourceCulture);
            }
        }
        
        internal static string Trigger {
            get {
                return ResourceManager.GetString("Trigger", resourceCulture);
            }
        }
        
        internal static string TrimLogFilesTo {
            get {
                return ResourceManager.GetString("TrimLogFilesTo", resourceCulture);
            }
        }
        
        internal static string Trytoregainnick {
            get {
                return ResourceManager.GetString("Trytoregainnick", resourceCulture);
            }
        }
        
        internal static string TurnIgnoreBackOnIn {
            get {
                return ResourceManager.GetString("TurnIgnoreBackOnIn", resourceCulture);
            }
        }
        
        internal static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        internal static string TypeAServername {
            get {
                return ResourceManager.GetString("TypeAServername", resourceCulture);
            }
        }

        internal static string TypeToSearch {
            get {
                return ResourceManager.GetString("TypeToSearch", resourceCulture);
            }
        }
        
        internal static string UnableToConnect {
            get {
                return ResourceManager.GetString("UnableToConnect", resourceCulture);
            }
        }
        
        internal static string UnableToConnectToServer0 {
            get {
                return ResourceManager.GetString("UnableToConnectToServer0", resourceCulture);
            }
        }
        
        internal static string UnableToCopy0To1 {
            get {
                return ResourceManager.GetString("UnableToCopy0To1", resourceCulture);
            }
        }
        
        internal static string UnableToCreate0 {
            get {
                return ResourceManager.GetString("UnableToCreate0", resourceCulture);
            }
        }
        
        internal static string UnableToEstablishConnectionTo {
            get {
                return ResourceManager.GetString("UnableToEstablishConnectionTo", resourceCulture);
            }
        }
        
        internal static string UnableToOpen0 {
            get {
                return ResourceManager.GetString("UnableToOpen0", resourceCulture);
            }
        }
        
        internal static string UnableToOpenFile0 {
            get {
                return ResourceManager.GetString("UnableToOpenFile0", resourceCulture);
            }
        }
        
        internal static string UnableToRegisterCom0 {
            get {
                return ResourceManager.GetString("UnableToRegisterCom0", resourceCulture);
            }
        }
        
        internal static string UnableToRemove0 {
            get {
                return ResourceManager.GetString("UnableToRemove0", resourceCulture);
            }
        }
        
        internal static string UnableToRenameFile {
            get {
                return ResourceManager.GetString("UnableToRenameFile", resourceCulture);
            }
        }

        internal static string UnableToResolveAddress {
            get {
                return ResourceManager.GetString("UnableToResolveAddress", resourceCulture);
            }
        }
        
        internal static string UnableToResolveServer0 {
            get {
                return ResourceManager.GetString("UnableToResolveServer0", resourceCulture);
            }
        }
        
        internal static string UnableToUnregisterCom0 {
            get {
                return ResourceManager.GetString("UnableToUnregisterCom0", resourceCulture);
            }
        }
        
        internal static string Underline {
            get {
                return ResourceManager.GetString("Underline", resourceCulture);
            }
        }
        
        internal static string Undo {
            get {
                return ResourceManager.GetString("Undo", resourceCulture);
            }
        }
        
        internal static string UndoAddToDictionary {
            get {
                return ResourceManager.GetString("UndoAddToDictionary", resourceCulture);
            }
        }
        
        internal static string Undock {
            get {
                return ResourceManager.GetString("Undock", resourceCulture);
            }
        }
        
        internal static string UndockedWindowBorder {
            get {
                return ResourceManager.GetString("UndockedWindowBorder", resourceCulture);
            }
        }

        internal static string UndockedWindowTransparency {
            get {
                return ResourceManager.GetString("UndockedWindowTransparency", resourceCulture);
            }
        }
        
        internal static string UnknownCTCP0From1 {
            get {
                return ResourceManager.GetString("UnknownCTCP0From1", resourceCulture);
            }
        }
        
        internal static string UnknownDialog0 {
            get {
                return ResourceManager.GetString("UnknownDialog0", resourceCulture);
            }
        }
        
        internal static string UnknownEncoding {
            get {
                return ResourceManager.GetString("UnknownEncoding", resourceCulture);
            }
        }
        
        internal static string UnknownError0 {
            get {
                return ResourceManager.GetString("UnknownError0", resourceCulture);
            }
        }
        
        internal static string UnknownHost {
            get {
                return ResourceManager.GetString("UnknownHost", resourceCulture);
            }
        }

        internal static string UnknownOperato0 {
            get {
                return ResourceManager.GetString("UnknownOperato0", resourceCulture);
            }
        }
        
        internal static string UnknownWindow0 {
            get {
                return ResourceManager.GetString("UnknownWindow0", resourceCulture);
            }
        }
        
        internal static string Unload {
            get {
                return ResourceManager.GetString("Unload", resourceCulture);
            }
        }
        
        internal static string UnloadAll {
            get {
                return ResourceManager.GetString("UnloadAll", resourceCulture);
            }
        }
        
        internal static string Unloaded {
            get {
                return ResourceManager.GetString("Unloaded", resourceCulture);
            }
        }
        
        internal static string UnloadedAliases0 {
            get {
                return ResourceManager.GetString("UnloadedAliases0", resourceCulture);
            }
        }
        
        internal static string UnloadedScript0 {
            get {
                return ResourceManager.GetString("UnloadedScript0", resourceCulture);
            }
        }
        
        internal static string UnlockTopic {
            get {
                return ResourceManager.GetString("UnlockTopic", resourceCulture);
            }
        }
        
        internal static string Unmarked0 {
            get {
                return ResourceManager.GetString("Unmarked0", resourceCulture);
            }
        }

        internal static string UnreadCount {
            get {
                return ResourceManager.GetString("UnreadCount", resourceCulture);
            }
        }
        
        internal static string UnreadLine {
            get {
                return ResourceManager.GetString("UnreadLine", resourceCulture);
            }
        }

        internal static string UnregisteredCom0 {
            get {
                return ResourceManager.GetString("UnregisteredCom0", resourceCulture);
            }
        }
        
        internal static string Unset {
            get {
                return ResourceManager.GetString("Unset", resourceCulture);
            }
        }

        internal static string Unset0 {
            get {
                return ResourceManager.GetString("Unset0", resourceCulture);
            }
        }
        
        internal static string Untitled {
            get {
                return ResourceManager.GetString("Untitled", resourceCulture);
            }
        }
        
        internal static string Up {
            get {
                return ResourceManager.GetString("Up", resourceCulture);
            }
        }
        
        internal static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        internal static string Updated0InColorList {
            get {
                return ResourceManager.GetString("Updated0InColorList", resourceCulture);
            }
        }
        
        internal static string Updated0InIconList {
            get {
                return ResourceManager.GetString("Updated0InIconList", resourceCulture);
            }
        }
        
        internal static string UpdatedIgnoreFor {
            get {
                return ResourceManager.GetString("UpdatedIgnoreFor", resourceCulture);
            }
        }

        internal static string UpdatedInfoForUser {
            get {
                return ResourceManager.GetString("UpdatedInfoForUser", resourceCulture);
            }
        }
        
        internal static string UpdateQuickConnectSettings {
            get {
                return ResourceManager.GetString("UpdateQuickConnectSettings", resourceCulture);
            }
        }
        
        internal static string Url {
            get {
                return ResourceManager.GetString("Url", resourceCulture);
            }
        }
        
        internal static string UrlBuffer {
            get {
                return ResourceManager.GetString("UrlBuffer", resourceCulture);
            }
        }
        
        internal static string URLCatcher {
            get {
                return ResourceManager.GetString("URLCatcher", resourceCulture);
            }
        }
        
        internal static string UseAlternativeTextRendering {
            get {
                return ResourceManager.GetString("UseAlternativeTextRendering", resourceCulture);
            }
        }
        
        internal static string UseAnimatedGifs {
            get {
                return ResourceManager.GetString("UseAnimatedGifs", resourceCulture);
            }
        }

        internal static string UseCustomBeepFile {
            get {
                return ResourceManager.GetString("UseCustomBeepFile", resourceCulture);
            }
        }
        
        internal static string UseCustomChannelLinkColor {
            get {
                return ResourceManager.GetString("UseCustomChannelLinkColor", resourceCulture);
            }
        }
        
        internal static string UseCustomChannelLinkFontStyle {
            get {
                return ResourceManager.GetString("UseCustomChannelLinkFontStyle", resourceCulture);
            }
        }
        
        internal static string UseCustomLinkColor {
            get {
                return ResourceManager.GetString("UseCustomLinkColor", resourceCulture);
            }
        }
        
        internal static string UseCustomLinkFontStyle {
            get {
                return ResourceManager.GetString("UseCustomLinkFontStyle", resourceCulture);
            }
        }
        
        internal static string UseCustomPrefixColors {
            get {
                return ResourceManager.GetString("UseCustomPrefixColors", resourceCulture);
            }
        }

        internal static string UseDefaultSounds {
            get {
                return ResourceManager.GetString("UseDefaultSounds", resourceCulture);
            }
        }
        
        internal static string UseEchoMessageWhenAvailable {
            get {
                return ResourceManager.GetString("UseEchoMessageWhenAvailable", resourceCulture);
            }
        }
        
        internal static string UseEmoteForEmoteTrigger {
            get {
                return ResourceManager.GetString("UseEmoteForEmoteTrigger", resourceCulture);
            }
        }
        
        internal static string UseEmoticons {
            get {
                return ResourceManager.GetString("UseEmoticons", resourceCulture);
            }
        }
        
        internal static string UseExtendedColorList {
            get {
                return ResourceManager.GetString("UseExtendedColorList", resourceCulture);
            }
        }
        
        internal static string UseExtendedColorsForEvents {
            get {
                return ResourceManager.GetString("UseExtendedColorsForEvents", resourceCulture);
            }
        }
        
        internal static string UseFastGet {
            get {
                return ResourceManager.GetString("UseFastGet", resourceCulture);
            }
        }
        
        internal static string UseFastSend {
            get {
                return ResourceManager.GetString("UseFastSend", resourceCulture);
            }
        }
        
        internal static string UseFolders {
            get {
                return ResourceManager.GetString("UseFolders", resourceCulture);
            }
        }
        
        internal static string UseFullWidthRightClick {
            get {
                return ResourceManager.GetString("UseFullWidthRightClick", resourceCulture);
            }
        }
        
        internal static string UseGlobalClientCertificate {
            get {
                return ResourceManager.GetString("UseGlobalClientCertificate", resourceCulture);
            }
        }
        
        internal static string UseGlobalEditboxHistory {
            get {
                return ResourceManager.GetString("UseGlobalEditboxHistory", resourceCulture);
            }
        }

        internal static string UseGlobalProxySettings {
            get {
                return ResourceManager.GetString("UseGlobalProxySettings", resourceCulture);
            }
        }
        
        internal static string UseGlobalQuitMessage {
            get {
                return ResourceManager.GetString("UseGlobalQuitMessage", resourceCulture);
            }
        }

        internal static string UseGlobalSettings {
            get {
                return ResourceManager.GetString("UseGlobalSettings", resourceCulture);
            }
        }
        
        internal static string UseHighlight {
            get {
                return ResourceManager.GetString("UseHighlight", resourceCulture);
            }
        }

        internal static string UseIdentd {
            get {
                return ResourceManager.GetString("UseIdentd", resourceCulture);
            }
        }
        
        internal static string UseInlineImages {
            get {
                return ResourceManager.GetString("UseInlineImages", resourceCulture);
            }
        }
        
        internal static string UseKeysCycleHistory {
            get {
                return ResourceManager.GetString("UseKeysCycleHistory", resourceCulture);
            }
        }
        
        internal static string UseLineColors {
            get {
                return ResourceManager.GetString("UseLineColors", resourceCulture);
            }
        }
        
        internal static string UseNewServerlist {
            get {
                return ResourceManager.GetString("UseNewServerlist", resourceCulture);
            }
        }
        
        internal static string UseNickColumn {
            get {
                return ResourceManager.GetString("UseNickColumn", resourceCulture);
            }
        }
        
        internal static string UsePassiveSend {
            get {
                return ResourceManager.GetString("UsePassiveSend", resourceCulture);
            }
        }
        
        internal static string UseProxy {
            get {
                return ResourceManager.GetString("UseProxy", resourceCulture);
            }
        }
        
        internal static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }

        internal static string UseRandomColor {
            get {
                return ResourceManager.GetString("UseRandomColor", resourceCulture);
            }
        }
        
        internal static string UseRandomNickColors {
            get {
                return ResourceManager.GetString("UseRandomNickColors", resourceCulture);
            }
        }
        
        internal static string UseRandomNowPlayingMessages {
            get {
                return ResourceManager.GetString("UseRandomNowPlayingMessages", resourceCulture);
            }
        }
        
        internal static string UseRandomQuitMessage {
            get {
                return ResourceManager.GetString("UseRandomQuitMessage", resourceCulture);
            }
        }
        
        internal static string UserCount {
            get {
                return ResourceManager.GetString("UserCount", resourceCulture);
            }
        }
        
        internal static string UserCountText {
            get {
                return ResourceManager.GetString("UserCountText", resourceCulture);
            }
        }
        
        internal static string UseRegexToMatchAPattern {
            get {
                return ResourceManager.GetString("UseRegexToMatchAPattern", resourceCulture);
            }
        }
        
        internal static string UserInfo {
            get {
                return ResourceManager.GetString("UserInfo", resourceCulture);
            }
        }
        
        internal static string UserLevels {
            get {
                return ResourceManager.GetString("UserLevels", resourceCulture);
            }
        }
        
        internal static string UserMode {
            get {
                return ResourceManager.GetString("UserMode", resourceCulture);
            }
        }

        internal static string Usermodes {
            get {
                return ResourceManager.GetString("Usermodes", resourceCulture);
            }
        }
        
        internal static string Username {
            get {
                return ResourceManager.GetString("Username", resourceCulture);
            }
        }
        
        internal static string Users {
            get {
                return ResourceManager.GetString("Users", resourceCulture);
            }
        }

        internal static string userslower {
            get {
                return ResourceManager.GetString("userslower", resourceCulture);
            }
        }
        
        internal static string UsersOn01 {
            get {
                return ResourceManager.GetString("UsersOn01", resourceCulture);
            }
        }
        
        internal static string UseSeparateLeftDivider {
            get {
                return ResourceManager.GetString("UseSeparateLeftDivider", resourceCulture);
            }
        }
        
        internal static string Useserverlistgrouplabelsasnetworkname {
            get {
                return ResourceManager.GetString("Useserverlistgrouplabelsasnetworkname", resourceCulture);
            }
        }
        
        internal static string UseServerTime {
            get {
                return ResourceManager.GetString("UseServerTime", resourceCulture);
            }
        }
        
        internal static string Usesingleclicktorestore {
            get {
                return ResourceManager.GetString("Usesingleclicktorestore", resourceCulture);
            }
        }
        
        internal static string UseSmallUnreadLineMarker {
            get {
                return ResourceManager.GetString("UseSmallUnreadLineMarker", resourceCulture);
            }
        }
        
        internal static string UseSmoothScrolling {
            get {
                return ResourceManager.GetString("UseSmoothScrolling", resourceCulture);
            }
        }
        
        internal static string UseSTSWhenAvailable {
            get {
                return ResourceManager.GetString("UseSTSWhenAvailable", resourceCulture);
            }
        }
        
        internal static string UseSystemMenu {
            get {
                return ResourceManager.GetString("UseSystemMenu", resourceCulture);
            }
        }
        
        internal static string UseTabcomplete {
            get {
                return ResourceManager.GetString("UseTabcomplete", resourceCulture);
            }
        }
        
        internal static string UseTheme {
            get {
                return ResourceManager.GetString("UseTheme", resourceCulture);
            }
        }
        
        internal static string UseThisLabelNetwork {
            get {
                return ResourceManager.GetString("UseThisLabelNetwork", resourceCulture);
            }
        }
        
        internal static string UseTimestamp {
            get {
                return ResourceManager.GetString("UseTimestamp", resourceCulture);
            }
        }
        
        internal static string UseTransparentMainWindow {
            get {
                return ResourceManager.GetString("UseTransparentMainWindow", resourceCulture);
            }
        }
        
        internal static string UseTransparentNicklist {
            get {
                return ResourceManager.GetString("UseTransparentNicklist", resourceCulture);
            }
        }

        internal static string UseTransparentWindows {
            get {
                return ResourceManager.GetString("UseTransparentWindows", resourceCulture);
            }
        }
    }
}
