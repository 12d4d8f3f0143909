/*
 * Gives a v2 plugin all it reaches the program through: 106 events, the active window, the option
 * objects, the servers, windows and variables, and hooks for commands, identifiers and script
 * engines. PluginControl passes its one static PluginHostv2 to every v2 plugin's Initialize, so
 * all v2 plugins subscribe to the same host. Unloading a plugin's file calls its Dispose and
 * removes the commands, identifiers and engines recorded under that file; that step does not
 * itself unsubscribe events.
 */
using System;
using System.Collections;
using ZensaLix.Plugins.ApiV2.Delegates;

namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// The host handed to every plugin: its events, windows, servers, commands and script engines.
    /// </summary>
    public interface IPluginHost
    {
        event ScriptSignalEvent OnScriptSignalEvent;
        event ApplicationStarted OnApplicationStarted;
        event ApplicationFocusChanged OnApplicationFocusChanged;
        event ApplicationHostSuspended OnApplicationHostSuspended;
        event ApplicationHostWoken OnApplicationHostWoken;
        event ApplicationClosing OnApplicationClosing;
        event ApplicationOptionsChanged OnApplicationOptionsChanged;
        event ChannelJoin OnChannelJoin;
        event ChannelTopic OnChannelTopic;
        event UserInvitedToChannel OnUserInvitedToChannel;
        event ChannelKick OnChannelKick;
        event ChannelPart OnChannelPart;
        event ChannelNoticeMessage OnChannelNoticeMessage;
        event ChannelNormalMessage OnChannelNormalMessage;
        event ChannelActionMessage OnChannelActionMessage;
        event ChannelCtcpMessage OnChannelCtcpMessage;
        event ChannelCtcpReplyMessage OnChannelCtcpReplyMessage;
        /// <summary>
        /// These twenty events are raw mode, parsed mode, ten rank changes and eight list changes;
        /// the ChannelServer block that follows repeats all twenty in the same order.
        /// </summary>
        event ChannelRawMode OnChannelRawMode;
        event ChannelMode OnChannelMode;
        /// <summary>
        /// Rank events come in set and unset pairs for owner, admin, operator, half-operator and
        /// voice, in that order.
        /// </summary>
        event ChannelModeUserOwnered OnChannelModeUserOwnered;
        event ChannelModeUserDeownered OnChannelModeUserDeownered;
        event ChannelModeUserAdmined OnChannelModeUserAdmined;
        event ChannelModeUserDeadmined OnChannelModeUserDeadmined;
        event ChannelModeUserOpped OnChannelModeUserOpped;
        event ChannelModeUserDeopped OnChannelModeUserDeopped;
        event ChannelModeUserHalfOpped OnChannelModeUserHalfOpped;
        event ChannelModeUserDehalfOpped OnChannelModeUserDehalfOpped;
        event ChannelModeUserVoiced OnChannelModeUserVoiced;
        event ChannelModeUserDevoiced OnChannelModeUserDevoiced;
        /// <summary>
        /// List events come in pairs for ban, ban exempt, quiet and invite exempt; IChannel holds
        /// BanList, ExceptList, QuietList and InviteList, one per pair by name.
        /// </summary>
        event ChannelModeListBan OnChannelModeListBan;
        event ChannelModeListUnban OnChannelModeListUnban;
        event ChannelModeListBanExempt OnChannelModeListBanExempt;
        event ChannelModeListBanUnexempt OnChannelModeListBanUnexempt;
        event ChannelModeListQuiet OnChannelModeListQuiet;
        event ChannelModeListUnquiet OnChannelModeListUnquiet;
        event ChannelModeListInviteExempt OnChannelModeListInviteExempt;
        event ChannelModeListInviteUnexempt OnChannelModeListInviteUnexempt;
        event ChannelRawServerMode OnChannelRawServerMode;
        event ChannelServerMode OnChannelServerMode;
        event ChannelServerModeUserOwnered OnChannelServerModeUserOwnered;
        event ChannelServerModeUserDeownered OnChannelServerModeUserDeownered;
        event ChannelServerModeUserAdmined OnChannelServerModeUserAdmined;
        event ChannelServerModeUserDeadmined OnChannelServerModeUserDeadmined;
        event ChannelServerModeUserOpped OnChannelServerModeUserOpped;
        event ChannelServerModeUserDeopped OnChannelServerModeUserDeopped;
        event ChannelServerModeUserHalfOpped OnChannelServerModeUserHalfOpped;
        event ChannelServerModeUserDehalfOpped OnChannelServerModeUserDehalfOpped;
        event ChannelServerModeUserVoiced OnChannelServerModeUserVoiced;
        event ChannelServerModeUserDevoiced OnChannelServerModeUserDevoiced;
        event ChannelServerModeListBan OnChannelServerModeListBan;
        event ChannelServerModeListUnban OnChannelServerModeListUnban;
        event ChannelServerModeListBanExempt OnChannelServerModeListBanExempt;
        event ChannelServerModeListBanUnexempt OnChannelServerModeListBanUnexempt;
        event ChannelServerModeListQuiet OnChannelServerModeListQuiet;
        event ChannelServerModeListUnquiet OnChannelServerModeListUnquiet;
        event ChannelServerModeListInviteExempt OnChannelServerModeListInviteExempt;
        event ChannelServerModeListInviteUnexempt OnChannelServerModeListInviteUnexempt;
        event ConnectFailure OnConnectFailure;
        event Connect OnConnect;
        event Disconnect OnDisconnect;
        event ConnectionLogonSuccess OnConnectionLogonSuccess;
        /// <summary>
        /// Traffic is reported at two levels, raw bytes and strings, each in both directions;
        /// IServer takes the same two forms for sending, SendRawData and SendRaw.
        /// </summary>
        event RawBytesReceived OnRawBytesReceived;
        event RawBytesSent OnRawBytesSent;
        event StringDataReceived OnStringDataReceived;
        event StringDataSent OnStringDataSent;
        event MessageSent OnMessageSent;
        event RawServerEventReceived OnRawServerEventReceived;
        event ServerPingReceived OnServerPingReceived;
        event ServerPongPreceived OnServerPongPreceived;
        event DnsResolveEnd OnDnsResolveEnd;
        event DnsResolveStarted OnDnsResolveStarted;
        event UserMode OnUserMode;
        event ChannelInvite OnChannelInvite;
        event Quit OnQuit;
        event Nick OnNick;
        event NotifyUserOnline OnNotifyUserOnline;
        event NotifyUserOffline OnNotifyUserOffline;
        /// <summary>
        /// Sound end events exist per format, MIDI, MP3 and wave, and once more in general.
        /// </summary>
        event MediaPlayerPlaybackStarted OnMediaPlayerPlaybackStarted;
        event SoundPlayBackMidiEnd OnSoundPlayBackMidiEnd;
        event SoundPlayBackMp3End OnSoundPlayBackMp3End;
        event SoundPlayBackWaveEnd OnSoundPlayBackWaveEnd;
        event SoundPlayBackEnd OnSoundPlaybackEnd;
        event ScriptHttpDownloadStarted OnScriptHttpDownloadStarted;
        event ScriptHttpDownloadEnd OnScriptHttpDownloadEnd;
        event PrivateNoticeMessage OnPrivateNoticeMessage;
        event ServerNoticeMessage OnServerNoticeMessage;
        event PrivateNormalMessage OnPrivateNormalMessage;
        event PrivateActionMessage OnPrivateActionMessage;
        event PrivateCtcpMessage OnPrivateCtcpMessage;
        event PrivateCtcpReplyMessage OnPrivateCtcpReplyMessage;
        event ServerWallopsMessage OnServerWallopsMessage;
        event ServerErrorMessage OnServerErrorMessage;
        /// <summary>
        /// EngineScriptLoad and EngineScriptUnload are also the delegate types of
        /// PluginScriptEngine's LoadHandler and UnLoadHandler, so these events and an engine's
        /// handlers share one signature.
        /// </summary>
        event EngineScriptLoad OnEngineScriptLoad;
        event EngineScriptUnload OnEngineScriptUnload;
        event Menu OnMenu;
        event WindowFocusChanged OnWindowFocusChanged;
        event WindowOpened OnWindowOpened;
        event WindowClosed OnWindowClosed;
        event WindowRenamed OnWindowRenamed;
        event EditboxKeyDown OnEditboxKeyDown;
        event EditboxKeyUp OnEditboxKeyUp;
        event WindowBufferScrolled OnWindowBufferScrolled;
        event ZipCompressionEnd OnZipCompressionEnd;
        event ZipCompressionStarted OnZipCompressionStarted;
        event ZipDecompressionEnd OnZipDecompressionEnd;
        event ZipDecompressionStarted OnZipDecompressionStarted;
        /// <summary>
        /// Typed as the base IWindow; a plugin tests it against IChannel, IServer, IPrivateWindow
        /// or another window interface to reach the rest.
        /// </summary>
        IWindow ActiveIWindow { get; }
        IntPtr MainWindowHandle { get; }
        IMessagesOptions MessagesOptions { get; }
        IEditboxOptions EditboxOptions { get; }
        ITools Tools { get; }
        /// <summary>
        /// Servers, windows and variables come as non-generic collections, so each item must be
        /// cast.
        /// </summary>
        ICollection GetServers { get; }
        ICollection GetWindows { get; }
        IDictionary GetVariables { get; }
        /// <summary>
        /// HookCommand returns a bool while HookIdentifier returns nothing, so only a command hook
        /// reports refusal; each has an UnHook partner taking the same name.
        /// </summary>
        bool HookCommand(string command, RegisteredCommand handler);
        void HookIdentifier(string identifier, RegisteredIdentifier handler);
        void UnHookCommand(string command);
        void UnHookIdentifier(string identifier);
        TimeSpan Uptime { get; }
        TimeSpan SystemUptime { get; }
        string ConfigFolder { get; }
        string ProgramFolder { get; }
        /// <summary>
        /// PluginScriptEngine documents its Extension as including the dot, e.g. .py; unloading a
        /// plugin's file removes every engine whose Filename matches that file.
        /// </summary>
        bool EngineRegistration(string engineName, string fileExtension);
    }
}
