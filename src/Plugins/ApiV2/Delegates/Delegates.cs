/*
 * Every delegate here returns void, so a handler can influence the code that raised the event only
 * by changing the argument object it received. Examples are the settable EatData on message, nick,
 * quit, user mode, notify, script signal and menu arguments, and the KeyEventArgs on key-down
 * arguments. Each delegate is its own type, and an instance of one cannot be assigned to a
 * variable of another.
 */
using ZensaLix.Plugins.ApiV2.Arguments.Aliasing;
using ZensaLix.Plugins.ApiV2.Arguments.Application;
using ZensaLix.Plugins.ApiV2.Arguments.Channel;
using ZensaLix.Plugins.ApiV2.Arguments.ChannelMessages;
using ZensaLix.Plugins.ApiV2.Arguments.ChannelModes;
using ZensaLix.Plugins.ApiV2.Arguments.ChannelServerModes;
using ZensaLix.Plugins.ApiV2.Arguments.Connection;
using ZensaLix.Plugins.ApiV2.Arguments.Contextless;
using ZensaLix.Plugins.ApiV2.Arguments.Dns;
using ZensaLix.Plugins.ApiV2.Arguments.MediaPlayback;
using ZensaLix.Plugins.ApiV2.Arguments.PrivateMessages;
using ZensaLix.Plugins.ApiV2.Arguments.ScriptEngine;
using ZensaLix.Plugins.ApiV2.Arguments.ScriptHttpDownload;
using ZensaLix.Plugins.ApiV2.Arguments.WindowInteraction;
using ZensaLix.Plugins.ApiV2.Arguments.ZipCompression;

namespace ZensaLix.Plugins.ApiV2.Delegates
{
    // One delegate per plugin event; each handler gets the event's arguments object.

    public delegate void ScriptSignalEvent(ScriptSignalEventArgs argument);

    /// <summary>
    /// Several handlers can be combined into one delegate with +=. When it is invoked, they run in
    /// the order they were added and all receive the same argument object, so a later handler sees
    /// what an earlier one set. An exception from one handler stops the handlers after it.
    /// </summary>
    public delegate void ApplicationStarted(ApplicationStartedArgs argument);

    public delegate void ApplicationFocusChanged(ApplicationFocusChangedArgs argument);

    public delegate void ApplicationHostSuspended(ApplicationHostSuspendedArgs argument);

    public delegate void ApplicationHostWoken(ApplicationHostWokenArgs argument);

    public delegate void ApplicationClosing(ApplicationClosingArgs argument);

    public delegate void ApplicationOptionsChanged(ApplicationOptionsChangedArgs argument);

    public delegate void ChannelJoin(ChannelJoinArgs argument);

    public delegate void ChannelTopic(ChannelTopicArgs argument);

    public delegate void UserInvitedToChannel(UserInvitedToChannelArgs argument);

    public delegate void ChannelKick(ChannelKickArgs argument);

    public delegate void ChannelPart(ChannelPartArgs argument);

    public delegate void ChannelNoticeMessage(ChannelNoticeMessageArgs argument);

    public delegate void ChannelNormalMessage(ChannelNormalMessageArgs argument);

    public delegate void ChannelActionMessage(ChannelActionMessageArgs argument);

    public delegate void ChannelCtcpMessage(ChannelCtcpMessageArgs argument);

    public delegate void ChannelCtcpReplyMessage(ChannelCtcpReplyMessageArgs argument);

    public delegate void ChannelRawMode(ChannelRawModeArgs argument);

    public delegate void ChannelMode(ChannelModeArgs argument);

    /// <summary>
    /// Owner, admin, op, half-op and voice changes each come as a separate given/taken pair of
    /// delegates, as do the ban, ban-exempt, quiet and invite-exempt lists below. Each delegate in
    /// a pair has its own argument type.
    /// </summary>
    public delegate void ChannelModeUserOwnered(ChannelModeUserOwneredArgs argument);

    public delegate void ChannelModeUserDeownered(ChannelModeUserDeowneredArgs argument);

    public delegate void ChannelModeUserAdmined(ChannelModeUserAdminedArgs argument);

    public delegate void ChannelModeUserDeadmined(ChannelModeUserDeadminedArgs argument);

    public delegate void ChannelModeUserOpped(ChannelModeUserOppedArgs argument);

    public delegate void ChannelModeUserDeopped(ChannelModeUserDeoppedArgs argument);

    public delegate void ChannelModeUserHalfOpped(ChannelModeUserHalfOppedArgs argument);

    public delegate void ChannelModeUserDehalfOpped(ChannelModeUserDehalfOppedArgs argument);

    public delegate void ChannelModeUserVoiced(ChannelModeUserVoicedArgs argument);

    public delegate void ChannelModeUserDevoiced(ChannelModeUserDevoicedArgs argument);

    public delegate void ChannelModeListBan(ChannelModeListBanArgs argument);

    public delegate void ChannelModeListUnban(ChannelModeListUnbanArgs argument);

    public delegate void ChannelModeListBanExempt(ChannelModeListBanExemptArgs argument);

    public delegate void ChannelModeListBanUnexempt(ChannelModeListBanUnexemptArgs argument);

    public delegate void ChannelModeListQuiet(ChannelModeListQuietArgs argument);

    public delegate void ChannelModeListUnquiet(ChannelModeListUnquietArgs argument);

    public delegate void ChannelModeListInviteExempt(ChannelModeListInviteExemptArgs argument);

    public delegate void ChannelModeListInviteUnexempt(ChannelModeListInviteUnexemptArgs argument);

    /// <summary>
    /// From here to ChannelServerModeListInviteUnexempt, each delegate mirrors one in the
    /// ChannelMode block above, in the same order, with its own argument type.
    /// </summary>
    public delegate void ChannelRawServerMode(ChannelRawServerModeArgs argument);

    public delegate void ChannelServerMode(ChannelServerModeArgs argument);

    public delegate void ChannelServerModeUserOwnered(ChannelServerModeUserOwneredArgs argument);

    public delegate void ChannelServerModeUserDeownered(ChannelServerModeUserDeowneredArgs argument);

    public delegate void ChannelServerModeUserAdmined(ChannelServerModeUserAdminedArgs argument);

    public delegate void ChannelServerModeUserDeadmined(ChannelServerModeUserDeadminedArgs argument);

    public delegate void ChannelServerModeUserOpped(ChannelServerModeUserOppedArgs argument);

    public delegate void ChannelServerModeUserDeopped(ChannelServerModeUserDeoppedArgs argument);

    public delegate void ChannelServerModeUserHalfOpped(ChannelServerModeUserHalfOppedArgs argument);

    public delegate void ChannelServerModeUserDehalfOpped(ChannelServerModeUserDehalfOppedArgs argument);

    public delegate void ChannelServerModeUserVoiced(ChannelServerModeUserVoicedArgs argument);

    public delegate void ChannelServerModeUserDevoiced(ChannelServerModeUserDevoicedArgs argument);

    public delegate void ChannelServerModeListBan(ChannelServerModeListBanArgs argument);

    public delegate void ChannelServerModeListUnban(ChannelServerModeListUnbanArgs argument);

    public delegate void ChannelServerModeListBanExempt(ChannelServerModeListBanExemptArgs argument);

    public delegate void ChannelServerModeListBanUnexempt(ChannelServerModeListBanUnexemptArgs argument);

    public delegate void ChannelServerModeListQuiet(ChannelServerModeListQuietArgs argument);

    public delegate void ChannelServerModeListUnquiet(ChannelServerModeListUnquietArgs argument);

    public delegate void ChannelServerModeListInviteExempt(ChannelServerModeListInviteExemptArgs argument);

    public delegate void ChannelServerModeListInviteUnexempt(ChannelServerModeListInviteUnexemptArgs argument);

    public delegate void ConnectFailure(ConnectFailureArgs argument);

    public delegate void Connect(ConnectArgs argument);

    public delegate void Disconnect(DisconnectArgs argument);

    public delegate void ConnectionLogonSuccess(ConnectionLogonSuccessArgs argument);

    public delegate void RawBytesReceived(RawBytesReceivedArgs argument);

    public delegate void RawBytesSent(RawBytesSentArgs argument);

    public delegate void StringDataReceived(StringDataReceivedArgs argument);

    public delegate void StringDataSent(StringDataSentArgs argument);

    public delegate void MessageSent(MessageSentArgs argument);

    public delegate void RawServerEventReceived(RawServerEventReceivedArgs argument);

    public delegate void ServerPingReceived(ServerPingReceivedArgs argument);

    /// <summary>
    /// Spelled ServerPongPreceived while its argument type is ServerPongReceivedArgs, so code
    /// referring to this handler type must use this exact name.
    /// </summary>
    public delegate void ServerPongPreceived(ServerPongReceivedArgs argument);

    /// <summary>
    /// Both DNS delegates receive objects whose properties are all get-only, so a handler can read
    /// the result but has nothing to set. DnsResolveEnd reports failure through the Error flag, and
    /// Addresses is passed through as given.
    /// </summary>
    public delegate void DnsResolveEnd(DnsResolveEndArgs argument);

    public delegate void DnsResolveStarted(DnsResolveStartedArgs argument);

    /// <summary>
    /// UserModeArgs has a server but no user, carries its mode as one string, and has EatData as
    /// its only writable property.
    /// </summary>
    public delegate void UserMode(UserModeArgs argument);

    public delegate void ChannelInvite(ChannelInviteArgs argument);

    /// <summary>
    /// QuitArgs and NickArgs share their layout apart from the text field. Both declare no base
    /// type, so shared helper code must name each type separately.
    /// </summary>
    public delegate void Quit(QuitArgs argument);

    public delegate void Nick(NickArgs argument);

    /// <summary>
    /// NotifyUserOnline gets a sign-on DateTime that NotifyUserOffline lacks, and both carry a
    /// settable EatData.
    /// </summary>
    public delegate void NotifyUserOnline(NotifyUserOnlineArgs argument);

    public delegate void NotifyUserOffline(NotifyUserOfflineArgs argument);

    /// <summary>
    /// MediaPlayerPlaybackStarted passes a song, and the four sound-end delegates pass a filename.
    /// Those four argument classes are unrelated types with the same single field. A method taking
    /// SoundPlayBackMp3EndArgs therefore binds to SoundPlayBackMp3End but not to
    /// SoundPlayBackWaveEnd.
    /// </summary>
    public delegate void MediaPlayerPlaybackStarted(MediaPlayerPlaybackStartedArgs argument);

    public delegate void SoundPlayBackMidiEnd(SoundPlayBackMidiEndArgs argument);

    public delegate void SoundPlayBackMp3End(SoundPlayBackMp3EndArgs argument);

    public delegate void SoundPlayBackWaveEnd(SoundPlayBackWaveEndArgs argument);

    public delegate void SoundPlayBackEnd(SoundPlayBackEndArgs argument);

    /// <summary>
    /// Download start and end share name, url and filename, and only the end argument has Error,
    /// which is a string.
    /// </summary>
    public delegate void ScriptHttpDownloadStarted(ScriptHttpDownloadStartedArgs argument);

    public delegate void ScriptHttpDownloadEnd(ScriptHttpDownloadEndArgs argument);

    /// <summary>
    /// The seven delegates from here to ServerWallopsMessage take argument classes with one common
    /// layout and a settable EatData. The notice classes expose their text as Notice, and the rest
    /// as Message.
    /// </summary>
    public delegate void PrivateNoticeMessage(PrivateNoticeMessageArgs argument);

    public delegate void ServerNoticeMessage(ServerNoticeMessageArgs argument);

    public delegate void PrivateNormalMessage(PrivateNormalMessageArgs argument);

    public delegate void PrivateActionMessage(PrivateActionMessageArgs argument);

    public delegate void PrivateCtcpMessage(PrivateCtcpMessageArgs argument);

    public delegate void PrivateCtcpReplyMessage(PrivateCtcpReplyMessageArgs argument);

    public delegate void ServerWallopsMessage(ServerWallopsMessageArgs argument);

    public delegate void ServerErrorMessage(ServerErrorMessageArgs argument);

    /// <summary>
    /// Script load and unload arguments are read-only, and only the load side names a
    /// PluginScriptLoadType.
    /// </summary>
    public delegate void EngineScriptLoad(EngineScriptLoadArgs argument);

    public delegate void EngineScriptUnload(EngineScriptUnloadArgs argument);

    /// <summary>
    /// Menu handlers get the menu's ToolStripItemCollection itself, so adding or removing items
    /// there changes that collection. EatData can also be set.
    /// </summary>
    public delegate void Menu(MenuEventArgs argument);

    /// <summary>
    /// Named WindowFocusChanged, while its argument class is WindowFocusArgs, which also supplies
    /// PreviousWindow. The open, close, rename and scroll delegates pass a lone window.
    /// </summary>
    public delegate void WindowFocusChanged(WindowFocusArgs argument);

    public delegate void WindowOpened(WindowOpenArgs argument);

    public delegate void WindowClosed(WindowCloseArgs argument);

    public delegate void WindowRenamed(WindowRenamedArgs argument);

    /// <summary>
    /// Key-down handlers may replace KeyEventArgs or set Handled and SuppressKeyPress on it. The
    /// key-up argument has no setter, though its KeyEventArgs object can still be changed.
    /// </summary>
    public delegate void EditboxKeyDown(EditboxKeyDownArgs argument);

    public delegate void EditboxKeyUp(EditboxKeyUpArgs argument);

    public delegate void WindowBufferScrolled(WindowBufferScrolledArgs argument);

    /// <summary>
    /// The zip delegates come in end and started pairs for compression and decompression. Each end
    /// argument adds an error string, and none of the four argument types has a setter.
    /// </summary>
    public delegate void ZipCompressionEnd(ZipCompressionEndArgs argument);

    public delegate void ZipCompressionStarted(ZipCompressionStartedArgs argument);

    public delegate void ZipDecompressionEnd(ZipDecompressionEndArgs argument);

    public delegate void ZipDecompressionStarted(ZipDecompressionStartedArgs argument);

    public delegate void RegisteredCommand(RegisteredCommandArgs argument);

    public delegate void RegisteredIdentifier(RegisteredIdentifierArgs argument);
}
