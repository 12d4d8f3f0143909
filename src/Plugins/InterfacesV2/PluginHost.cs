/*
 * Implements IPluginHost, the object plugins talk to. Plugins subscribe to its events, hook
 * commands and identifiers, and register script engines, and code elsewhere in the program calls
 * its internal Send and Call methods to raise those events or run those hooks. Registrations are
 * keyed by the file path of the calling plugin assembly, read with Assembly.GetCallingAssembly, so
 * a plugin can only replace or remove entries it added itself. Most senders build a fresh argument
 * object for each subscriber, call it through DynamicInvoke, read back its EatData choice and
 * return the highest value to the caller. Plugin exceptions are caught in each method and reported
 * through ShowPluginError, and the [PluginScripts] section of the configuration is read by
 * LoadPluginScripts and rewritten by SavePluginScripts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Plugins.ApiV2.Arguments.Application;
using ZensaLix.Plugins.ApiV2.Arguments.Aliasing;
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
using ZensaLix.Plugins.ApiV2.Delegates;
using ZensaLix.Plugins.ApiV2.Interfaces;
using Channel = ZensaLix.IRC.Core.Channel.Channel;
using Server = ZensaLix.IRC.Core.Server;

namespace ZensaLix.Plugins.InterfacesV2
{
    /// <summary>
    /// The lists below are internal, so code in the same assembly can reach them directly. Plugins
    /// can reach them only through the interface members, which scope every change to the calling
    /// assembly's file path.
    /// </summary>
    sealed class PluginHost : IPluginHost
    {
        /// <summary>
        /// Static, so every host instance shares one error window. The field is non-null while that
        /// window is open, and ShowPluginError ignores further errors until the window's Closing
        /// handler sets it back to null.
        /// </summary>
        private static ToolWindow toolWindow;

        /// <summary>
        /// Hooked commands, kept in hook order. Entries from different plugins may share a name,
        /// and CallCommand runs only the first match, so the plugin that hooked a name first keeps
        /// handling it.
        /// </summary>
        internal readonly List<PluginCommand> Commands = new List<PluginCommand>();
        /// <summary>
        /// Hooked identifiers, kept in hook order and looked up by CallIdentifier with the same
        /// first-match rule. HookIdentifier refuses a duplicate only when both the name and the
        /// owning assembly path match.
        /// </summary>
        internal readonly List<PluginCommand> Identifiers = new List<PluginCommand>();
        /// <summary>
        /// Registered script engines. EngineRegistration keeps both Name and Extension unique
        /// across all entries, whichever plugin owns them, so GetEngineFromExtension can stop at
        /// its first hit.
        /// </summary>
        internal readonly List<PluginScriptEngine> Engines = new List<PluginScriptEngine>();
        /// <summary>
        /// Script file paths grouped by extension, such as '.lua' mapped to a list of paths.
        /// Because of the OrdinalIgnoreCase comparer, '.LUA' and '.lua' share one bucket.
        /// EngineRegistration and LoadPluginScripts fill the dictionary, and SavePluginScripts
        /// writes it out.
        /// </summary>
        internal readonly Dictionary<string, CsList> LoadedPluginScripts = new Dictionary<string, CsList>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The three wrappers are created once with the host, and the MessagesOptions,
        /// EditboxOptions and Tools properties return these same instances on every read.
        /// </summary>
        private readonly MessagesOptionsWrapper messagesOptionsWrapper = new MessagesOptionsWrapper();
        private readonly EditboxOptionsWrapper editboxOptionsWrapper = new EditboxOptionsWrapper();
        private readonly ToolsWrapper toolsWrapper = new ToolsWrapper();

        /// <summary>
        /// Plain field-like events. Plugins subscribe with += and the internal senders below raise
        /// them. Each sender starts with a null check, so an event with no subscribers returns at
        /// once without building any argument objects.
        /// </summary>
        public event ScriptSignalEvent OnScriptSignalEvent;
        public event ApplicationStarted OnApplicationStarted;
        public event ApplicationFocusChanged OnApplicationFocusChanged;
        public event ApplicationHostSuspended OnApplicationHostSuspended;
        public event ApplicationHostWoken OnApplicationHostWoken;
        public event ApplicationClosing OnApplicationClosing;
        public event ApplicationOptionsChanged OnApplicationOptionsChanged;
        public event ChannelJoin OnChannelJoin;
        public event ChannelTopic OnChannelTopic;
        public event UserInvitedToChannel OnUserInvitedToChannel;
        public event ChannelKick OnChannelKick;
        public event ChannelPart OnChannelPart;
        public event ChannelNoticeMessage OnChannelNoticeMessage;
        public event ChannelNormalMessage OnChannelNormalMessage;
        public event ChannelActionMessage OnChannelActionMessage;
        public event ChannelCtcpMessage OnChannelCtcpMessage;
        public event ChannelCtcpReplyMessage OnChannelCtcpReplyMessage;
        public event ChannelRawMode OnChannelRawMode;
        public event ChannelMode OnChannelMode;
        public event ChannelModeUserOwnered OnChannelModeUserOwnered;
        public event ChannelModeUserDeownered OnChannelModeUserDeownered;
        public event ChannelModeUserAdmined OnChannelModeUserAdmined;
        public event ChannelModeUserDeadmined OnChannelModeUserDeadmined;
        public event ChannelModeUserOpped OnChannelModeUserOpped;
        public event ChannelModeUserDeopped OnChannelModeUserDeopped;
        public event ChannelModeUserHalfOpped OnChannelModeUserHalfOpped;
        public event ChannelModeUserDehalfOpped OnChannelModeUserDehalfOpped;
        public event ChannelModeUserVoiced OnChannelModeUserVoiced;
        public event ChannelModeUserDevoiced OnChannelModeUserDevoiced;
        public event ChannelModeListBan OnChannelModeListBan;
        public event ChannelModeListUnban OnChannelModeListUnban;
        public event ChannelModeListBanExempt OnChannelModeListBanExempt;
        public event ChannelModeListBanUnexempt OnChannelModeListBanUnexempt;
        public event ChannelModeListQuiet OnChannelModeListQuiet;
        public event ChannelModeListUnquiet OnChannelModeListUnquiet;
        public event ChannelModeListInviteExempt OnChannelModeListInviteExempt;
        public event ChannelModeListInviteUnexempt OnChannelModeListInviteUnexempt;
        public event ChannelRawServerMode OnChannelRawServerMode;
        public event ChannelServerMode OnChannelServerMode;
        public event ChannelServerModeUserOwnered OnChannelServerModeUserOwnered;
        public event ChannelServerModeUserDeownered OnChannelServerModeUserDeownered;
        public event ChannelServerModeUserAdmined OnChannelServerModeUserAdmined;
        public event ChannelServerModeUserDeadmined OnChannelServerModeUserDeadmined;
        public event ChannelServerModeUserOpped OnChannelServerModeUserOpped;
        public event ChannelServerModeUserDeopped OnChannelServerModeUserDeopped;
        public event ChannelServerModeUserHalfOpped OnChannelServerModeUserHalfOpped;
        public event ChannelServerModeUserDehalfOpped OnChannelServerModeUserDehalfOpped;
        public event ChannelServerModeUserVoiced OnChannelServerModeUserVoiced;
        public event ChannelServerModeUserDevoiced OnChannelServerModeUserDevoiced;
        public event ChannelServerModeListBan OnChannelServerModeListBan;
        public event ChannelServerModeListUnban OnChannelServerModeListUnban;
        public event ChannelServerModeListBanExempt OnChannelServerModeListBanExempt;
        public event ChannelServerModeListBanUnexempt OnChannelServerModeListBanUnexempt;
        public event ChannelServerModeListQuiet OnChannelServerModeListQuiet;
        public event ChannelServerModeListUnquiet OnChannelServerModeListUnquiet;
        public event ChannelServerModeListInviteExempt OnChannelServerModeListInviteExempt;
        public event ChannelServerModeListInviteUnexempt OnChannelServerModeListInviteUnexempt;
        public event ConnectFailure OnConnectFailure;
        public event Connect OnConnect;
        public event Disconnect OnDisconnect;
        public event ConnectionLogonSuccess OnConnectionLogonSuccess;
        public event RawBytesReceived OnRawBytesReceived;
        public event RawBytesSent OnRawBytesSent;
        public event StringDataReceived OnStringDataReceived;
        public event StringDataSent OnStringDataSent;
        public event MessageSent OnMessageSent;
        public event RawServerEventReceived OnRawServerEventReceived;
        public event ServerPingReceived OnServerPingReceived;
        public event ServerPongPreceived OnServerPongPreceived;
        public event DnsResolveEnd OnDnsResolveEnd;
        public event DnsResolveStarted OnDnsResolveStarted;
        public event UserMode OnUserMode;
        public event ChannelInvite OnChannelInvite;
        public event Quit OnQuit;
        public event Nick OnNick;
        public event NotifyUserOnline OnNotifyUserOnline;
        public event NotifyUserOffline OnNotifyUserOffline;
        public event MediaPlayerPlaybackStarted OnMediaPlayerPlaybackStarted;
        public event SoundPlayBackMidiEnd OnSoundPlayBackMidiEnd;
        public event SoundPlayBackMp3End OnSoundPlayBackMp3End;
        public event SoundPlayBackWaveEnd OnSoundPlayBackWaveEnd;
        public event SoundPlayBackEnd OnSoundPlaybackEnd;
        public event ScriptHttpDownloadStarted OnScriptHttpDownloadStarted;
        public event ScriptHttpDownloadEnd OnScriptHttpDownloadEnd;
        public event PrivateNoticeMessage OnPrivateNoticeMessage;
        public event ServerNoticeMessage OnServerNoticeMessage;
        public event PrivateNormalMessage OnPrivateNormalMessage;
        public event PrivateActionMessage OnPrivateActionMessage;
        public event PrivateCtcpMessage OnPrivateCtcpMessage;
        public event PrivateCtcpReplyMessage OnPrivateCtcpReplyMessage;
        public event ServerWallopsMessage OnServerWallopsMessage;
        public event ServerErrorMessage OnServerErrorMessage;

        /// <summary>
        /// Custom accessors. The handler is not stored on an event field but on the
        /// PluginScriptEngine entry registered by the same assembly. A plugin must therefore call
        /// EngineRegistration before subscribing, or the subscription is dropped without notice.
        /// </summary>
        public event EngineScriptLoad OnEngineScriptLoad
        {
            add
            {
                // The subscriber is identified by the file path of the assembly that called the
                // accessor. An assembly loaded from a byte array has an empty Location and is
                // turned away here.
                string callingpath = System.Reflection.Assembly.GetCallingAssembly().Location;
                if (string.IsNullOrEmpty(callingpath))
                    return;

                for (int i = 0; i < Engines.Count; i++)
                {
                    if (Engines[i].Filename.Compare(callingpath, true))
                    {
                        // An engine holds one load handler. If one is already set, the break
                        // leaves the loop and the accessor ends without storing the new delegate;
                        // no multicast combining takes place.
                        if (Engines[i].LoadHandler != null) break;
                        Engines[i].LoadHandler = value;
                        return;
                    }
                }
            }
            // Removal clears the engine's handler whichever delegate is passed in, as long as the
            // caller's path matches the path of the engine's owner.
            remove
            {
                string callingpath = System.Reflection.Assembly.GetCallingAssembly().Location;
                if (string.IsNullOrEmpty(callingpath))
                    return;

                for (int i = 0; i < Engines.Count; i++)
                {
                    if (Engines[i].Filename.Compare(callingpath, true))
                    {
                        Engines[i].LoadHandler = null;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors OnEngineScriptLoad for the unload handler. The delegate goes into UnLoadHandler
        /// on the engine entry owned by the calling assembly, under the same one-handler rule.
        /// </summary>
        public event EngineScriptUnload OnEngineScriptUnload
        {
            add
            {
                string callingpath = System.Reflection.Assembly.GetCallingAssembly().Location;
                if (string.IsNullOrEmpty(callingpath))
                    return;

                for (int i = 0; i < Engines.Count; i++)
                {
                    if (Engines[i].Filename.Compare(callingpath, true))
                    {
                        // A handler that is already present keeps its place, and the new one is
                        // dropped.
                        if (Engines[i].UnLoadHandler != null) break;
                        Engines[i].UnLoadHandler = value;
                        return;
                    }
                }
            }
            remove
            {
                string callingpath = System.Reflection.Assembly.GetCallingAssembly().Location;
                if (string.IsNullOrEmpty(callingpath))
                    return;

                for (int i = 0; i < Engines.Count; i++)
                {
                    if (Engines[i].Filename.Compare(callingpath, true))
                    {
                        Engines[i].UnLoadHandler = null;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// SendMenu passes the menu's ToolStripItemCollection to each subscriber inside
        /// MenuEventArgs and merges their EatData choices.
        /// </summary>
        public event ZensaLix.Plugins.ApiV2.Delegates.Menu OnMenu;
        public event WindowFocusChanged OnWindowFocusChanged;
        public event WindowOpened OnWindowOpened;
        public event WindowClosed OnWindowClosed;
        public event WindowRenamed OnWindowRenamed;
        public event EditboxKeyDown OnEditboxKeyDown;
        public event EditboxKeyUp OnEditboxKeyUp;
        public event WindowBufferScrolled OnWindowBufferScrolled;
        public event ZipCompressionEnd OnZipCompressionEnd;
        public event ZipCompressionStarted OnZipCompressionStarted;
        public event ZipDecompressionEnd OnZipDecompressionEnd;
        public event ZipDecompressionStarted OnZipDecompressionStarted;

        /// <summary>
        /// The selected window is looked up on every read. The property returns null when
        /// WindowControl has no form for the current selection.
        /// </summary>
        public IWindow ActiveIWindow
        {
            get
            {
                FormWindow fw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                return fw == null ? null : fw.WindowWrapperv2;
            }
        }

        /// <summary>
        /// Reads Handle from the main form held in Options. Under WinForms, reading Handle creates
        /// the window handle if it does not exist yet.
        /// </summary>
        public IntPtr MainWindowHandle => Options.Options.MainForm.Handle;

        public IMessagesOptions MessagesOptions => messagesOptionsWrapper;

        public IEditboxOptions EditboxOptions => editboxOptionsWrapper;

        public ITools Tools => toolsWrapper;

        /// <summary>
        /// A new list is built on every read, so plugins receive a snapshot. Servers added or
        /// removed later do not appear in it, and changes to the returned list do not reach
        /// IrcCore.
        /// </summary>
        public ICollection GetServers
        {
            get
            {
                List<IServer> t = new List<IServer>();
                foreach (Server server in Options.Options.MainForm.IrcCore.Servers.Values)
                    t.Add(server.ServerWrapperv2);

                return t;
            }
        }

        /// <summary>
        /// Snapshot of the windows' version 2 wrappers in WindowControl order, rebuilt on each
        /// read.
        /// </summary>
        public ICollection GetWindows
        {
            get
            {
                List<IWindow> t = new List<IWindow>();
                foreach (FormWindow window in WindowControl.Windows)
                    t.Add(window.WindowWrapperv2);

                return t;
            }
        }

        /// <summary>
        /// Copies each global variable's Val into a new Dictionary that uses the default comparer.
        /// Lookups on the copy are therefore case-sensitive whatever GlobalVariables uses, and
        /// writing to the copy does not change the script variables.
        /// </summary>
        public IDictionary GetVariables
        {
            get
            {
                Dictionary<string, string> t = new Dictionary<string, string>();
                foreach (string v in Scripting.GlobalVariables.Keys)
                    t.Add(v, Scripting.GlobalVariables[v].Val);

                return t;
            }
        }

        /// <summary>
        /// Returns true when the name is free or is already hooked by this same assembly. Returns
        /// false when another plugin hooked the name or the options list holds it with a slash, but
        /// the entry is still added. Example: A hooks 'foo' and gets true; B then hooks 'foo', its
        /// entry is appended, false comes back, and CallCommand keeps running A's handler.
        /// </summary>
        public bool HookCommand(string command, RegisteredCommand handler)
        {
            // UnHookCommand trims with the same call, so hooking and unhooking match on the same
            // normalised name.
            command = Parser.TrimSpecialCharacters(command, false);
            // The options command list is searched with a leading slash, so 'foo' is looked up
            // there as '/foo'.
            string commandAlias = "/" + command;

            // Stored as the entry's owner. UnHookCommand compares it later so that it removes only
            // this assembly's hook.
            string callingpath = System.Reflection.Assembly.GetCallingAssembly().Location;
            bool checkOptions = true;

            for (int i = 0; i < Commands.Count; i++)
            {
                // The scan continues after a match owned by another plugin, so an entry from this
                // same assembly further down the list still returns true and nothing is added
                // twice.
                if (Commands[i].Command.Compare(command, true))
                {
                    if (Commands[i].Filename.Compare(callingpath, true))
                        return true;

                    checkOptions = false;
                }
            }

            // The options list is consulted only when no other plugin already claimed the name,
            // since that case has already set the result to false.
            if (checkOptions && Options.Options.Commands.Contains(commandAlias))
                checkOptions = false;

            PluginCommand data = new PluginCommand
            {
                Command = command,
                Handler = handler,
                Filename = callingpath
            };
            Commands.Add(data);
            // InitCommands is run again after every change that this class makes to Commands or
            // Identifiers.
            Options.Options.InitCommands(Options.Options.Commands, true, true);
            return checkOptions;
        }

        /// <summary>
        /// Unlike HookCommand, there is no clash report. Another plugin can hook the same
        /// identifier name, and only an exact match on name and owner returns without adding an
        /// entry. CallIdentifier then serves the earliest entry.
        /// </summary>
        public void HookIdentifier(string identifier, RegisteredIdentifier handler)
        {
            identifier = Parser.TrimSpecialCharacters(identifier, false);

            string callingpath = System.Reflection.Assembly.GetCallingAssembly().Location;

            for (int i = 0; i < Identifiers.Count; i++)
            {
                // Both the name and the owning assembly path have to match for this to count as a
                // duplicate.
                if (Identifiers[i].Command.Compare(identifier, true) &&
                    Identifiers[i].Filename.Compare(callingpath, true))
                {
                    return;
                }
            }

            PluginCommand data = new PluginCommand
            {
                Command = identifier,
                Handler = handler,
                Filename = callingpath
            };
            Identifiers.Add(data);
            Options.Options.InitCommands(Options.Options.Commands, true, true);
        }

        /// <summary>
        /// Removes only the hook owned by the calling assembly, so another plugin's entry with the
        /// same name stays. Null or empty input returns before any trimming or scanning.
        /// </summary>
        public void UnHookCommand(string command)
        {
            if (string.IsNullOrEmpty(command)) return;

            command = Parser.TrimSpecialCharacters(command, false);

            string callingpath = System.Reflection.Assembly.GetCallingAssembly().Location;

            // HookCommand never adds a second entry with the same name and owner, so at most one
            // entry can match and the loop can stop at the first.
            for (int i = 0; i < Commands.Count; i++)
            {
                if (Commands[i].Command.Compare(command, true) &&
                    Commands[i].Filename.Compare(callingpath, true))
                {
                    // The method returns right after the removal, so the loop never reads past the
                    // shortened list.
                    Commands.Remove(Commands[i]);
                    Options.Options.InitCommands(Options.Options.Commands, true, true);
                    return;
                }
            }
        }

        /// <summary>
        /// The same owner-scoped removal for identifiers. The duplicate check in HookIdentifier
        /// keeps at most one entry per name and owner.
        /// </summary>
        public void UnHookIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier)) return;

            identifier = Parser.TrimSpecialCharacters(identifier, false);

            string callingpath = System.Reflection.Assembly.GetCallingAssembly().Location;

            for (int i = 0; i < Identifiers.Count; i++)
            {
                if (Identifiers[i].Command.Compare(identifier, true) &&
                    Identifiers[i].Filename.Compare(callingpath, true))
                {
                    Identifiers.Remove(Identifiers[i]);
                    Options.Options.InitCommands(Options.Options.Commands, true, true);
                    return;
                }
            }
        }

        /// <summary>
        /// Uses DateTime.UtcNow, so the span is only right if OnlineTime holds a UTC value.
        /// SystemUptime on the next line uses local time on both sides of the subtraction.
        /// </summary>
        public TimeSpan Uptime => (DateTime.UtcNow.Subtract(Options.Options.OnlineTime));
        public TimeSpan SystemUptime => (DateTime.Now - Utils.Sysinfo.UptimeDate);
        public string ConfigFolder => Program.ConfDir.TrailingSlash();
        public string ProgramFolder => MainForm.RunDir.TrailingSlash();

        /// <summary>
        /// Registers a script engine for one file extension, owned by the calling assembly. Returns
        /// false for an empty name or extension, an empty assembly path, the '.mrc' or '.ini'
        /// extension, or a name or extension that any engine already uses. Example: plugin A
        /// registers ('Lua', '.lua'); plugin B then tries ('Other', '.lua') and gets false.
        /// </summary>
        public bool EngineRegistration(string engineName, string fileExtension)
        {
            if (string.IsNullOrEmpty(engineName) || string.IsNullOrEmpty(fileExtension))
                return false;

            string callingpath = System.Reflection.Assembly.GetCallingAssembly().Location;
            if (string.IsNullOrEmpty(callingpath))
                return false;

            // These two extensions are refused outright, before the duplicate scan runs.
            if (fileExtension.Compare(".mrc", true) || fileExtension.Compare(".ini", true)) return false;

            // The name and the extension must both be unused across all engines, whichever plugin
            // owns them. GetEngineFromExtension relies on extensions being unique.
            for (int i = 0; i < Engines.Count; i++)
            {
                if (engineName.Compare(Engines[i].Name, true)) return false;
                if (fileExtension.Compare(Engines[i].Extension, true)) return false;
            }

            PluginScriptEngine data = new PluginScriptEngine
            {
                Name = engineName,
                Extension = fileExtension,
                Filename = callingpath
            };
            Engines.Add(data);

            // Adds an empty bucket so that scripts of this type can be recorded. A bucket that
            // LoadPluginScripts already created is kept along with its paths.
            if (!LoadedPluginScripts.ContainsKey(fileExtension))
                LoadedPluginScripts.Add(fileExtension, new CsList());

            return true;
        }

        #region Interfaces.Senders

        /// <summary>
        /// Raises OnChannelRawMode and merges the EatData choices. Each subscriber gets its own
        /// args seeded with the value merged so far, so it sees what earlier subscribers chose, and
        /// the higher numeric value wins. Example: start at the first enum value; handler A sets
        /// the third and handler B sets the second, so the result stays the third.
        /// </summary>
        internal Enums.EatData SendChannelRawMode(IChannel channel, IChannelUser user, string mode, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            // With no subscribers, the caller's value comes back unchanged.
            if (OnChannelRawMode == null) return eatData;

            // The cast goes by underlying number, not by name, so Enums.EatData and
            // ZensaLix.Plugins.ApiV2.Enumerators.EatData must keep identical numeric values in the same
            // order, or the merge and the returned value shift meaning.
            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                // GetInvocationList lets each subscriber be called on its own, so the host can
                // read back that subscriber's args before calling the next one.
                foreach (Delegate d in OnChannelRawMode.GetInvocationList())
                {
                    object[] args = { new ChannelRawModeArgs(channel, user, mode, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    // DynamicInvoke wraps an exception thrown by the handler in
                    // TargetInvocationException, and ShowPluginError reports the inner exception
                    // in that case. One try block covers the whole loop, so a throwing handler
                    // ends the dispatch.
                    d.DynamicInvoke(args);
                    var ed = ((ChannelRawModeArgs)args[0]).EatData;
                    // A handler can only raise the result. Setting a lower EatData value has no
                    // effect once the caller or an earlier handler has set a higher one.
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Same dispatch and highest-value merge as SendChannelRawMode, for OnChannelMode. The mode
        /// string, raw message, raw bytes, server time and tags go into each subscriber's args
        /// unchanged.
        /// </summary>
        internal Enums.EatData SendChannelMode(IChannel channel, IChannelUser user, string mode, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelMode == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelMode.GetInvocationList())
                {
                    object[] args = { new ChannelModeArgs(channel, user, mode, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelModeUserVoiced. The args carry the target user and the setting byUser
        /// along with the modeFirst and modeLast flags, all passed through as given; dispatch and
        /// merge follow SendChannelRawMode.
        /// </summary>
        internal Enums.EatData CallChannelModeUserVoiced(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeUserVoiced == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeUserVoiced.GetInvocationList())
                {
                    object[] args = { new ChannelModeUserVoicedArgs(channel, user, byUser, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeUserVoicedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Devoice counterpart of CallChannelModeUserVoiced, raising OnChannelModeUserDevoiced with
        /// the same argument set and the same highest-value merge.
        /// </summary>
        internal Enums.EatData CallChannelModeUserDeVoiced(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeUserDevoiced == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeUserDevoiced.GetInvocationList())
                {
                    object[] args = { new ChannelModeUserDevoicedArgs(channel, user, byUser, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeUserDevoicedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelModeUserOpped with the target user, the setting channel user and the
        /// position flags, using one fresh args object per subscriber.
        /// </summary>
        internal Enums.EatData CallChannelModeUserOpped(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeUserOpped == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeUserOpped.GetInvocationList())
                {
                    object[] args = { new ChannelModeUserOppedArgs(channel, user, byUser, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeUserOppedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Deop counterpart, raising OnChannelModeUserDeopped with the same parameter list as
        /// CallChannelModeUserOpped.
        /// </summary>
        internal Enums.EatData CallChannelModeUserDeopped(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeUserDeopped == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeUserDeopped.GetInvocationList())
                {
                    object[] args = { new ChannelModeUserDeoppedArgs(channel, user, byUser, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeUserDeoppedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelModeUserHalfOpped. Dispatch, exception handling and EatData merging are
        /// identical to the other user-mode senders.
        /// </summary>
        internal Enums.EatData CallChannelModeUserHalfOpped(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeUserHalfOpped == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeUserHalfOpped.GetInvocationList())
                {
                    object[] args = { new ChannelModeUserHalfOppedArgs(channel, user, byUser, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeUserHalfOppedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelModeUserHalfOpped, raising OnChannelModeUserDehalfOpped.
        /// </summary>
        internal Enums.EatData CallChannelModeUserDehalfOpped(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeUserDehalfOpped == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeUserDehalfOpped.GetInvocationList())
                {
                    object[] args = { new ChannelModeUserDehalfOppedArgs(channel, user, byUser, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeUserDehalfOppedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelModeUserAdmined with the user, the byUser and the modeFirst and modeLast
        /// flags forwarded untouched.
        /// </summary>
        internal Enums.EatData CallChannelModeUserAdmined(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeUserAdmined == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeUserAdmined.GetInvocationList())
                {
                    object[] args = { new ChannelModeUserAdminedArgs(channel, user, byUser, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeUserAdminedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// The method name spells DeAdmined, but it raises OnChannelModeUserDeadmined with
        /// ChannelModeUserDeadminedArgs.
        /// </summary>
        internal Enums.EatData CallChannelModeUserDeAdmined(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeUserDeadmined == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeUserDeadmined.GetInvocationList())
                {
                    object[] args = { new ChannelModeUserDeadminedArgs(channel, user, byUser, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeUserDeadminedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelModeUserOwnered. The highest EatData among the caller's value and all
        /// subscriber choices is returned.
        /// </summary>
        internal Enums.EatData CallChannelModeUserOwnered(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeUserOwnered == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeUserOwnered.GetInvocationList())
                {
                    object[] args = { new ChannelModeUserOwneredArgs(channel, user, byUser, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeUserOwneredArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelModeUserOwnered, raising OnChannelModeUserDeownered.
        /// </summary>
        internal Enums.EatData CallChannelModeUserDeOwnered(IChannel channel, IUser user, IChannelUser byUser, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeUserDeownered == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeUserDeownered.GetInvocationList())
                {
                    object[] args = { new ChannelModeUserDeowneredArgs(channel, user, byUser, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeUserDeowneredArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// The list-mode senders take a banMask string in place of a target user and otherwise
        /// match the user-mode senders. This one raises OnChannelModeListBanExempt.
        /// </summary>
        internal Enums.EatData CallChannelModeListBanExempt(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeListBanExempt == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeListBanExempt.GetInvocationList())
                {
                    object[] args = { new ChannelModeListBanExemptArgs(channel, user, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeListBanExemptArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelModeListBan, giving each subscriber the mask, the setting user and the
        /// modeFirst and modeLast flags.
        /// </summary>
        internal Enums.EatData CallChannelModeListBan(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeListBan == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeListBan.GetInvocationList())
                {
                    object[] args = { new ChannelModeListBanArgs(channel, user, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeListBanArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelModeListBan, raising OnChannelModeListUnban with the same
        /// arguments.
        /// </summary>
        internal Enums.EatData CallChannelModeListUnBan(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeListUnban == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeListUnban.GetInvocationList())
                {
                    object[] args = { new ChannelModeListUnbanArgs(channel, user, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeListUnbanArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelModeListBanUnexempt; the mask parameter is still named banMask here and
        /// is passed through as given.
        /// </summary>
        internal Enums.EatData CallChannelModeListBanUnExempt(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeListBanUnexempt == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeListBanUnexempt.GetInvocationList())
                {
                    object[] args = { new ChannelModeListBanUnexemptArgs(channel, user, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeListBanUnexemptArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelModeListInviteExempt, again carrying the mask in the banMask parameter.
        /// </summary>
        internal Enums.EatData CallChannelModeListInviteExempt(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeListInviteExempt == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeListInviteExempt.GetInvocationList())
                {
                    object[] args = { new ChannelModeListInviteExemptArgs(channel, user, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeListInviteExemptArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelModeListInviteExempt, raising OnChannelModeListInviteUnexempt.
        /// </summary>
        internal Enums.EatData CallChannelModeListInviteUnExempt(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeListInviteUnexempt == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeListInviteUnexempt.GetInvocationList())
                {
                    object[] args = { new ChannelModeListInviteUnexemptArgs(channel, user, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeListInviteUnexemptArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelModeListQuiet with a fresh ChannelModeListQuietArgs for each subscriber.
        /// </summary>
        internal Enums.EatData CallChannelModeListQuiet(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeListQuiet == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeListQuiet.GetInvocationList())
                {
                    object[] args = { new ChannelModeListQuietArgs(channel, user, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeListQuietArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelModeListQuiet, raising OnChannelModeListUnquiet.
        /// </summary>
        internal Enums.EatData CallChannelModeListUnQuiet(IChannel channel, IUser user, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelModeListUnquiet == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelModeListUnquiet.GetInvocationList())
                {
                    object[] args = { new ChannelModeListUnquietArgs(channel, user, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelModeListUnquietArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Server-set raw channel mode. The setter is the byServer string rather than a channel
        /// user; otherwise this behaves like SendChannelRawMode and raises OnChannelRawServerMode.
        /// </summary>
        internal Enums.EatData SendChannelServerRawMode(IChannel channel, string byServer, string mode, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelRawServerMode == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelRawServerMode.GetInvocationList())
                {
                    object[] args = { new ChannelRawServerModeArgs(channel, byServer, mode, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelRawServerModeArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelServerMode with the channel, the byServer name and the mode string,
        /// merging EatData the same way as the user-set mode senders.
        /// </summary>
        internal Enums.EatData SendChannelServerMode(IChannel channel, string byServer, string mode, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerMode == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerMode.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeArgs(channel, byServer, mode, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Server-set senders take the target as an IChannelUser plus the byServer string. This one
        /// raises OnChannelServerModeUserVoiced.
        /// </summary>
        internal Enums.EatData CallChannelServerModeUserVoiced(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeUserVoiced == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeUserVoiced.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeUserVoicedArgs(channel, user, byServer, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeUserVoicedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelServerModeUserVoiced, raising OnChannelServerModeUserDevoiced.
        /// </summary>
        internal Enums.EatData CallChannelServerModeUserDeVoiced(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeUserDevoiced == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeUserDevoiced.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeUserDevoicedArgs(channel, user, byServer, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeUserDevoicedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelServerModeUserOpped with the target channel user and the server name.
        /// </summary>
        internal Enums.EatData CallChannelServerModeUserOpped(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeUserOpped == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeUserOpped.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeUserOppedArgs(channel, user, byServer, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeUserOppedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelServerModeUserOpped, raising OnChannelServerModeUserDeopped.
        /// </summary>
        internal Enums.EatData CallChannelServerModeUserDeopped(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeUserDeopped == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeUserDeopped.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeUserDeoppedArgs(channel, user, byServer, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeUserDeoppedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelServerModeUserHalfOpped; the modeFirst and modeLast flags are forwarded
        /// unchanged.
        /// </summary>
        internal Enums.EatData CallChannelServerModeUserHalfOpped(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeUserHalfOpped == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeUserHalfOpped.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeUserHalfOppedArgs(channel, user, byServer, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeUserHalfOppedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelServerModeUserHalfOpped, raising
        /// OnChannelServerModeUserDehalfOpped.
        /// </summary>
        internal Enums.EatData CallChannelServerModeUserDehalfOpped(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeUserDehalfOpped == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeUserDehalfOpped.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeUserDehalfOppedArgs(channel, user, byServer, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeUserDehalfOppedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelServerModeUserAdmined with the same per-subscriber args and merge.
        /// </summary>
        internal Enums.EatData CallChannelServerModeUserAdmined(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeUserAdmined == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeUserAdmined.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeUserAdminedArgs(channel, user, byServer, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeUserAdminedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// The method name spells DeAdmined, but it raises OnChannelServerModeUserDeadmined.
        /// </summary>
        internal Enums.EatData CallChannelServerModeUserDeAdmined(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeUserDeadmined == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeUserDeadmined.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeUserDeadminedArgs(channel, user, byServer, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeUserDeadminedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelServerModeUserOwnered for a server-set owner mode.
        /// </summary>
        internal Enums.EatData CallChannelServerModeUserOwnered(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeUserOwnered == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeUserOwnered.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeUserOwneredArgs(channel, user, byServer, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeUserOwneredArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelServerModeUserOwnered, raising
        /// OnChannelServerModeUserDeownered.
        /// </summary>
        internal Enums.EatData CallChannelServerModeUserDeOwnered(IChannel channel, IChannelUser user, string byServer, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeUserDeownered == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeUserDeownered.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeUserDeowneredArgs(channel, user, byServer, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeUserDeowneredArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Server-set list modes take byServer and a mask string. This one raises
        /// OnChannelServerModeListBan.
        /// </summary>
        internal Enums.EatData CallChannelServerModeListBan(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeListBan == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeListBan.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeListBanArgs(channel, byServer, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeListBanArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelServerModeListBan, raising OnChannelServerModeListUnban.
        /// </summary>
        internal Enums.EatData CallChannelServerModeListUnBan(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeListUnban == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeListUnban.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeListUnbanArgs(channel, byServer, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeListUnbanArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelServerModeListBanExempt with the mask in banMask.
        /// </summary>
        internal Enums.EatData CallChannelServerModeListBanExempt(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeListBanExempt == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeListBanExempt.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeListBanExemptArgs(channel, byServer, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeListBanExemptArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelServerModeListBanExempt, raising
        /// OnChannelServerModeListBanUnexempt.
        /// </summary>
        internal Enums.EatData CallChannelServerModeListBanUnExempt(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeListBanUnexempt == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeListBanUnexempt.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeListBanUnexemptArgs(channel, byServer, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeListBanUnexemptArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelServerModeListInviteExempt, with the mask again passed in banMask.
        /// </summary>
        internal Enums.EatData CallChannelServerModeListInviteExempt(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeListInviteExempt == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeListInviteExempt.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeListInviteExemptArgs(channel, byServer, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeListInviteExemptArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelServerModeListInviteExempt, raising
        /// OnChannelServerModeListInviteUnexempt.
        /// </summary>
        internal Enums.EatData CallChannelServerModeListInviteUnExempt(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeListInviteUnexempt == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeListInviteUnexempt.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeListInviteUnexemptArgs(channel, byServer, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeListInviteUnexemptArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelServerModeListQuiet using the same loop, catch and highest-value merge.
        /// </summary>
        internal Enums.EatData CallChannelServerModeListQuiet(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeListQuiet == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeListQuiet.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeListQuietArgs(channel, byServer, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeListQuietArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Counterpart of CallChannelServerModeListQuiet, raising OnChannelServerModeListUnquiet.
        /// </summary>
        internal Enums.EatData CallChannelServerModeListUnQuiet(IChannel channel, string byServer, string banMask, bool modeFirst, bool modeLast, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelServerModeListUnquiet == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelServerModeListUnquiet.GetInvocationList())
                {
                    object[] args = { new ChannelServerModeListUnquietArgs(channel, byServer, banMask, modeFirst, modeLast, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelServerModeListUnquietArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Rebuilds LoadedPluginScripts from FirstRunOptions. It finds the first line matching
        /// '[PluginScripts]', then reads key=value lines until an empty line, a line starting with
        /// '[', or the end of the list. Only the value is kept; it is resolved with Files.FindPath
        /// and filed under its extension. Example: the line 'n0=scripts\a.lua' adds FindPath's
        /// result for 'scripts\a.lua' to the '.lua' bucket.
        /// </summary>
        internal void LoadPluginScripts()
        {
            // Clearing first also drops the empty buckets that EngineRegistration created.
            // Afterwards, buckets exist only for extensions found in the section.
            LoadedPluginScripts.Clear();

            for (int i = 0; i < Options.Options.FirstRunOptions.Count; i++)
            {
                if (Options.Options.FirstRunOptions[i].Compare("[PluginScripts]", true))
                {
                    for (int j = i + 1; j < Options.Options.FirstRunOptions.Count; j++)
                    {
                        // An empty line or the next section header ends the section, and the whole
                        // method returns at that point.
                        if (string.IsNullOrEmpty(Options.Options.FirstRunOptions[j]) || Options.Options.FirstRunOptions[j][0] == '[')
                            return;

                        int t = Options.Options.FirstRunOptions[j].IndexOf("=", StringComparison.Ordinal);
                        // t > 0 requires a non-empty key, so a line without '=' or one that starts
                        // with '=' is skipped.
                        if (t > 0)
                        {
                            string[] dNp = {
                                               Options.Options.FirstRunOptions[j].Substring(0, t),
                                               string.Empty
                                           };
                            t++; // skip the =
                            // Takes everything after the first '=', so a value that itself
                            // contains '=' stays whole. For 'n1=a=b.lua', the value is 'a=b.lua'.
                            dNp[1] = Options.Options.FirstRunOptions[j].Substring(t, Options.Options.FirstRunOptions[j].Length - t);

                            string fullpath = Files.FindPath(dNp[1]);
                            string ext = string.Empty;

                            try
                            {
                                // GetExtension can throw for a path with invalid characters. The
                                // empty catch leaves ext empty, so the entry is skipped below.
                                ext = System.IO.Path.GetExtension(fullpath);
                            }
                            catch
                            {
                            }

                            // A path with no extension cannot be mapped to an engine, so it is not
                            // recorded.
                            if (string.IsNullOrEmpty(ext))
                                continue;

                            if (!LoadedPluginScripts.ContainsKey(ext))
                                LoadedPluginScripts.Add(ext, new CsList());

                            LoadedPluginScripts[ext].Add(fullpath);
                        }
                    }

                    // Only the first [PluginScripts] section is read, even when the loop ends
                    // without meeting another header.
                    return;
                }
            }
        }

        /// <summary>
        /// Writes the buckets back to config.ini. The old PluginScripts section is removed from the
        /// file's lines, then every path is written under keys n0, n1, and so on, counted across
        /// all extensions. Example: two '.lua' paths and one '.py' path give n0, n1 and n2, in
        /// dictionary enumeration order. An extension whose bucket is empty writes nothing.
        /// </summary>
        internal void SavePluginScripts()
        {
            bool hasbom;
            // The hasbom flag from reading the file is passed to SaveConfig unchanged.
            List<string> source = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out hasbom);
            Ini.RemIni(source, "PluginScripts");
            // c keeps counting across all extensions, so keys never repeat within the section.
            int c = 0;

            foreach (string e in LoadedPluginScripts.Keys)
            {
                for (int i = 0; i < LoadedPluginScripts[e].Count; i++)
                {
                    // Each path goes through Files.ReplacePath before it is written.
                    // LoadPluginScripts later resolves the stored values with Files.FindPath.
                    string d = Files.ReplacePath(LoadedPluginScripts[e][i]);
                    Ini.WriteIni(source, "PluginScripts", "n" + c, d);
                    c++;
                }
            }

            // The lines are joined with Environment.NewLine and saved in a single call.
            Files.SaveConfig(string.Join(Environment.NewLine, source.ToArray()), hasbom);
        }

        /// <summary>
        /// Linear search that returns the first engine whose extension matches. It returns null
        /// when no engine claims the extension, and the engine senders then do nothing.
        /// </summary>
        internal PluginScriptEngine GetEngineFromExtension(string extension)
        {
            for (int i = 0; i < Engines.Count; i++)
            {
                if (Engines[i].Extension.Compare(extension, true))
                    return Engines[i];
            }

            return null;
        }

        /// <summary>
        /// The extension of the script file picks the engine, and only that engine's single
        /// LoadHandler runs. A file with no extension, no matching engine or no handler makes the
        /// method return without any call.
        /// </summary>
        internal void SendEngineScriptLoad(string filename, ZensaLix.Plugins.ApiV2.Enumerators.PluginScriptLoadType loadType)
        {
            // GetExtension keeps the leading dot, so 'x.lua' gives '.lua'. Engines have to be
            // registered in that dotted form to match.
            string ext = System.IO.Path.GetExtension(filename);
            if (string.IsNullOrEmpty(ext))
                return;

            PluginScriptEngine engine = GetEngineFromExtension(ext);
            if (engine is null || engine.LoadHandler is null)
                return;

            try
            {
                object[] oe = { new EngineScriptLoadArgs(filename, loadType) };
                // The handler is a single delegate stored by the event accessor, so DynamicInvoke
                // calls exactly one subscriber here.
                engine.LoadHandler.DynamicInvoke(oe);
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Unload counterpart of SendEngineScriptLoad. It uses UnLoadHandler, and its args carry
        /// only the file name.
        /// </summary>
        internal void SendEngineScriptUnload(string filename)
        {
            string ext = System.IO.Path.GetExtension(filename);
            if (string.IsNullOrEmpty(ext))
                return;

            PluginScriptEngine engine = GetEngineFromExtension(ext);
            if (engine is null || engine.UnLoadHandler is null)
                return;

            try
            {
                object[] oe = { new EngineScriptUnloadArgs(filename) };
                engine.UnLoadHandler.DynamicInvoke(oe);
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// The sound senders call the multicast event directly. Subscribers run in subscription
        /// order, nothing is read back, and the first exception stops the rest. That exception
        /// arrives without a TargetInvocationException wrapper.
        /// </summary>
        internal void SendSongEnd(string filename)
        {
            if (OnSoundPlaybackEnd == null) return;
            try
            {
                OnSoundPlaybackEnd(new SoundPlayBackEndArgs(filename));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// MIDI playback-end notice, with the same direct multicast call as SendSongEnd.
        /// </summary>
        internal void SendSongMidiEnd(string filename)
        {
            if (OnSoundPlayBackMidiEnd == null) return;
            try
            {
                OnSoundPlayBackMidiEnd(new SoundPlayBackMidiEndArgs(filename));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Wave playback-end notice, with the same direct multicast call.
        /// </summary>
        internal void SendSongWaveEnd(string filename)
        {
            if (OnSoundPlayBackWaveEnd == null) return;
            try
            {
                OnSoundPlayBackWaveEnd(new SoundPlayBackWaveEndArgs(filename));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// MP3 playback-end notice, with the same direct multicast call.
        /// </summary>
        internal void SendSongMp3End(string filename)
        {
            if (OnSoundPlayBackMp3End == null) return;
            try
            {
                OnSoundPlayBackMp3End(new SoundPlayBackMp3EndArgs(filename));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Playback-start notice; the song string is passed to the args exactly as given.
        /// </summary>
        internal void SendSong(string song)
        {
            if (OnMediaPlayerPlaybackStarted == null) return;
            try
            {
                OnMediaPlayerPlaybackStarted(new MediaPlayerPlaybackStartedArgs(song));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// EatData dispatch for OnServerPongPreceived, carrying the pong message and raw data, with
        /// the same highest-value merge as the channel senders.
        /// </summary>
        internal Enums.EatData SendPongReceived(IServer server, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnServerPongPreceived == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnServerPongPreceived.GetInvocationList())
                {
                    object[] args = { new ServerPongReceivedArgs(server, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ServerPongReceivedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// EatData dispatch for OnServerPingReceived, using the same argument layout as
        /// SendPongReceived.
        /// </summary>
        internal Enums.EatData SendPingReceived(IServer server, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnServerPingReceived == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnServerPingReceived.GetInvocationList())
                {
                    object[] args = { new ServerPingReceivedArgs(server, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ServerPingReceivedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Notification only; nothing is read back from the args.
        /// </summary>
        internal void SendWindowBufferScrolled(IWindow window)
        {
            if (OnWindowBufferScrolled == null) return;
            try
            {
                OnWindowBufferScrolled(new WindowBufferScrolledArgs(window));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Raises OnNotifyUserOnline with the server, the user and the signed-on time, dispatching
        /// to subscribers one by one and merging their EatData.
        /// </summary>
        internal Enums.EatData SendNotifyOnline(IServer server, IUser user, DateTime signedOnTime, Enums.EatData eatData)
        {
            if (OnNotifyUserOnline == null) return Enums.EatData.EatNone;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnNotifyUserOnline.GetInvocationList())
                {
                    object[] args = { new NotifyUserOnlineArgs(server, user, signedOnTime, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((NotifyUserOnlineArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnNotifyUserOffline with the server and the user, dispatching to subscribers one
        /// by one and merging their EatData.
        /// </summary>
        internal Enums.EatData SendNotifyOffline(IServer server, IUser user, Enums.EatData eatData)
        {
            if (OnNotifyUserOffline == null) return Enums.EatData.EatNone;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnNotifyUserOffline.GetInvocationList())
                {
                    object[] args = { new NotifyUserOfflineArgs(server, user, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((NotifyUserOfflineArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnServerErrorMessage with the error text and raw data, and returns the merged
        /// EatData.
        /// </summary>
        internal Enums.EatData SendServerErrorMessage(IServer server, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnServerErrorMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnServerErrorMessage.GetInvocationList())
                {
                    object[] args = { new ServerErrorMessageArgs(server, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ServerErrorMessageArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        #endregion

        /// <summary>
        /// Argument-free notice. Subscribers run in order until one of them throws.
        /// </summary>
        internal void SendApplicationFocusChanged()
        {
            if (OnApplicationFocusChanged == null) return;
            try
            {
                OnApplicationFocusChanged(new ApplicationFocusChangedArgs());
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Argument-free closing notice; it uses the same direct multicast call as
        /// SendApplicationFocusChanged.
        /// </summary>
        internal void SendApplicationClosing()
        {
            if (OnApplicationClosing == null) return;
            try
            {
                OnApplicationClosing(new ApplicationClosingArgs());
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Argument-free start notice, raised as a direct multicast call.
        /// </summary>
        internal void SendApplicationStarted()
        {
            if (OnApplicationStarted == null) return;
            try
            {
                OnApplicationStarted(new ApplicationStartedArgs());
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Argument-free suspend notice, raised as a direct multicast call.
        /// </summary>
        internal void SendOnApplicationHostSuspended()
        {
            if (OnApplicationHostSuspended == null) return;
            try
            {
                OnApplicationHostSuspended(new ApplicationHostSuspendedArgs());
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Argument-free wake notice, raised as a direct multicast call.
        /// </summary>
        internal void SendOnApplicationHostWoken()
        {
            if (OnApplicationHostWoken == null) return;
            try
            {
                OnApplicationHostWoken(new ApplicationHostWokenArgs());
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Raises OnApplicationOptionsChanged with empty args; subscribers have to read the new
        /// values themselves.
        /// </summary>
        internal void SendOptionsChanged()
        {
            if (OnApplicationOptionsChanged == null) return;
            try
            {
                OnApplicationOptionsChanged(new ApplicationOptionsChangedArgs());
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Passes both the newly focused window and the previously focused window in one
        /// WindowFocusArgs.
        /// </summary>
        internal void SendWindowFocusChanged(IWindow window, IWindow previousWindow)
        {
            if (OnWindowFocusChanged == null) return;
            try
            {
                OnWindowFocusChanged(new WindowFocusArgs(window, previousWindow));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Window-open notice, with the new window wrapper in WindowOpenArgs.
        /// </summary>
        internal void SendWindowOpen(IWindow window)
        {
            if (OnWindowOpened == null) return;
            try
            {
                OnWindowOpened(new WindowOpenArgs(window));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Window-close notice, with the closing window wrapper in WindowCloseArgs.
        /// </summary>
        internal void SendWindowClose(IWindow window)
        {
            if (OnWindowClosed == null) return;
            try
            {
                OnWindowClosed(new WindowCloseArgs(window));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Rename notice. Only the window is passed, so subscribers read the new name from it.
        /// </summary>
        internal void SendWindowRenamed(IWindow window)
        {
            if (OnWindowRenamed == null) return;
            try
            {
                OnWindowRenamed(new WindowRenamedArgs(window));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Subscribers are called one at a time, each with new EditboxKeyDownArgs. After each call,
        /// e is replaced by that args object's KeyEventArgs, so the next subscriber's args are
        /// built from it.
        /// </summary>
        internal void SendEditboxKeyDown(IWindow window, IEditbox editbox, KeyEventArgs e)
        {
            if (OnEditboxKeyDown == null) return;

            try
            {
                foreach (Delegate d in OnEditboxKeyDown.GetInvocationList())
                {
                    object[] args = { new EditboxKeyDownArgs(window, editbox, e) };
                    d.DynamicInvoke(args);
                    e = ((EditboxKeyDownArgs)args[0]).KeyEventArgs;
                }
            }
            catch (Exception t)
            {
                ShowPluginError(t);
            }
        }

        /// <summary>
        /// Key-up is raised as a single multicast call, with no per-subscriber args and nothing
        /// read back.
        /// </summary>
        internal void SendEditboxKeyUp(IWindow window, IEditbox editbox, KeyEventArgs e)
        {
            if (OnEditboxKeyUp == null) return;

            try
            {
                OnEditboxKeyUp(new EditboxKeyUpArgs(window, editbox, e));
            }
            catch (Exception t)
            {
                ShowPluginError(t);
            }
        }

        /// <summary>
        /// Raises OnConnectionLogonSuccess with the server alone. This overload returns nothing, so
        /// no EatData choice comes back from it.
        /// </summary>
        internal void SendRegistered(IServer server, Enums.EatData eatData)
        {
            if (OnConnectionLogonSuccess == null) return;
            try
            {
                OnConnectionLogonSuccess(new ConnectionLogonSuccessArgs(server));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Raises OnMenu. Each subscriber gets new MenuEventArgs holding the same window, menu
        /// type, context, text and ToolStripItemCollection, and the highest EatData is returned.
        /// </summary>
        internal Enums.EatData SendMenu(IWindow window, ZensaLix.Plugins.ApiV2.Enumerators.MenuType menuType, ZensaLix.Plugins.ApiV2.Enumerators.MenuContext menuContext, string text, ToolStripItemCollection menuItems, Enums.EatData eatData)
        {
            if (OnMenu == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnMenu.GetInvocationList())
                {
                    object[] args = { new MenuEventArgs(window, menuType, menuContext, text, menuItems, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((MenuEventArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnConnect with only the server and the running EatData value.
        /// </summary>
        internal Enums.EatData SendConnect(IServer server, Enums.EatData eatData)
        {
            if (OnConnect == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnConnect.GetInvocationList())
                {
                    object[] args = { new ConnectArgs(server, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ConnectArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnDisconnect with the same argument layout as SendConnect.
        /// </summary>
        internal Enums.EatData SendDisconnect(IServer server, Enums.EatData eatData)
        {
            if (OnDisconnect == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnDisconnect.GetInvocationList())
                {
                    object[] args = { new DisconnectArgs(server, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((DisconnectArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// This overload takes a message and raises OnConnectFailure, with the message carried in
        /// ConnectFailureArgs.
        /// </summary>
        internal Enums.EatData SendRegistered(IServer server, string message, Enums.EatData eatData)
        {
            if (OnConnectFailure == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnConnectFailure.GetInvocationList())
                {
                    object[] args = { new ConnectFailureArgs(server, message, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ConnectFailureArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnRawServerEventReceived. The numeric string and the parsed message go into the
        /// args together with the raw line and bytes.
        /// </summary>
        internal Enums.EatData SendRawServerEventReceived(IServer server, string numeric, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnRawServerEventReceived == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnRawServerEventReceived.GetInvocationList())
                {
                    object[] args = { new RawServerEventReceivedArgs(server, numeric, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((RawServerEventReceivedArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnPrivateNoticeMessage with the sending user and the notice text.
        /// </summary>
        internal Enums.EatData SendPrivateNotice(IServer server, IUser user, string notice, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnPrivateNoticeMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnPrivateNoticeMessage.GetInvocationList())
                {
                    object[] args = { new PrivateNoticeMessageArgs(server, user, notice, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((PrivateNoticeMessageArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelNoticeMessage with the channel, the sending channel user and the notice
        /// text.
        /// </summary>
        internal Enums.EatData SendChannelNotice(IChannel channel, IChannelUser user, string notice, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelNoticeMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelNoticeMessage.GetInvocationList())
                {
                    object[] args = { new ChannelNoticeMessageArgs(channel, user, notice, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelNoticeMessageArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnServerNoticeMessage. The user slot of ServerNoticeMessageArgs is always null
        /// here, because this sender has no user to pass.
        /// </summary>
        internal Enums.EatData SendServerNotice(IServer server, string notice, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnServerNoticeMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnServerNoticeMessage.GetInvocationList())
                {
                    object[] args = { new ServerNoticeMessageArgs(server, null, notice, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ServerNoticeMessageArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Besides merging EatData, hands back message text through message2. It starts as the
        /// incoming message and takes each subscriber's Message after that subscriber runs, but
        /// every args object is built from the original message. Example: A changes 'hi' to
        /// 'hello'; B's args are still built from 'hi', so message2 ends as whatever B's Message
        /// holds.
        /// </summary>
        internal Enums.EatData SendChannelMessage(IChannel channel, IChannelUser channelUser, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData, out string message2)
        {
            message2 = message;
            // message2 is assigned before the null check, so the out value is set on every path,
            // including when there are no subscribers.
            if (OnChannelNormalMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelNormalMessage.GetInvocationList())
                {
                    object[] args = { new ChannelNormalMessageArgs(channel, channelUser, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelNormalMessageArgs)args[0]).EatData;
                    // If a later subscriber throws, message2 keeps the value read from the last
                    // subscriber that finished.
                    message2 = ((ChannelNormalMessageArgs)args[0]).Message;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnPrivateNormalMessage. Unlike SendChannelMessage, no edited message text is read
        /// back.
        /// </summary>
        internal Enums.EatData SendPrivateMessage(IServer server, IUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnPrivateNormalMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnPrivateNormalMessage.GetInvocationList())
                {
                    object[] args = { new PrivateNormalMessageArgs(server, user, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((PrivateNormalMessageArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelActionMessage with the channel user and the action text.
        /// </summary>
        internal Enums.EatData SendChannelActionMessage(IChannel channel, IChannelUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelActionMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelActionMessage.GetInvocationList())
                {
                    object[] args = { new ChannelActionMessageArgs(channel, user, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelActionMessageArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnPrivateActionMessage with the server, the user and the action text.
        /// </summary>
        internal Enums.EatData SendPrivateActionMessage(IServer server, IUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnPrivateActionMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnPrivateActionMessage.GetInvocationList())
                {
                    object[] args = { new PrivateActionMessageArgs(server, user, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((PrivateActionMessageArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelCtcpMessage; the CTCP text is passed through as given.
        /// </summary>
        internal Enums.EatData SendChannelCtcpMessage(IChannel channel, IChannelUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelCtcpMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelCtcpMessage.GetInvocationList())
                {
                    object[] args = { new ChannelCtcpMessageArgs(channel, user, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelCtcpMessageArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnPrivateCtcpMessage with the same argument layout as the private message sender.
        /// </summary>
        internal Enums.EatData SendPrivateCtcpMessage(IServer server, IUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnPrivateCtcpMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnPrivateCtcpMessage.GetInvocationList())
                {
                    object[] args = { new PrivateCtcpMessageArgs(server, user, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((PrivateCtcpMessageArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelCtcpReplyMessage for a CTCP reply sent to a channel.
        /// </summary>
        internal Enums.EatData SendChannelCtcpReplyMessage(IChannel channel, IChannelUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelCtcpReplyMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelCtcpReplyMessage.GetInvocationList())
                {
                    object[] args = { new ChannelCtcpReplyMessageArgs(channel, user, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelCtcpReplyMessageArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnServerWallopsMessage with the sending user and the text.
        /// </summary>
        internal Enums.EatData SendServerWallopsMessage(IServer server, IUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnServerWallopsMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnServerWallopsMessage.GetInvocationList())
                {
                    object[] args = { new ServerWallopsMessageArgs(server, user, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ServerWallopsMessageArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnPrivateCtcpReplyMessage for a CTCP reply sent in private.
        /// </summary>
        internal Enums.EatData SendPrivateCtcpReplyMessage(IServer server, IUser user, string message, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnPrivateCtcpReplyMessage == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnPrivateCtcpReplyMessage.GetInvocationList())
                {
                    object[] args = { new PrivateCtcpReplyMessageArgs(server, user, message, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((PrivateCtcpReplyMessageArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Outgoing-message hook. target, command and messageType go into each MessageSentArgs, and
        /// message2 follows the same rule as in SendChannelMessage: each subscriber is built from
        /// the original message, and the last subscriber's Message is what comes back.
        /// </summary>
        internal Enums.EatData SendMessageSent(IServer server, string target, string message, string command, ZensaLix.Plugins.ApiV2.Enumerators.MessageType messageType, Enums.EatData eatData, out string message2)
        {
            // Set before the null check so that the out value is defined even when there are no
            // subscribers.
            message2 = message;
            if (OnMessageSent == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnMessageSent.GetInvocationList())
                {
                    object[] args = { new MessageSentArgs(server, target, message, command, messageType, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((MessageSentArgs)args[0]).EatData;
                    message2 = ((MessageSentArgs)args[0]).Message;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnUserMode with the server and the mode string.
        /// </summary>
        internal Enums.EatData SendUserMode(IServer server, string mode, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnUserMode == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnUserMode.GetInvocationList())
                {
                    object[] args = { new UserModeArgs(server, mode, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((UserModeArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// A handler's exception is reported through ShowPluginError, as in the other senders.
        /// </summary>
        internal Enums.EatData SendUserInvitedToChannel(IServer server, string channel, IChannelUser user, Enums.EatData eatData)
        {
            if (OnUserInvitedToChannel == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            // The first throwing handler stops the loop, and the value merged so far is returned.
            try
            {
                foreach (Delegate d in OnUserInvitedToChannel.GetInvocationList())
                {
                    // channel is a plain name string here rather than an IChannel.
                    object[] args = { new UserInvitedToChannelArgs(server, channel, user, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((UserInvitedToChannelArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelInvite with the channel as a name string, plus the raw message data.
        /// </summary>
        internal Enums.EatData SendChannelInvite(IServer server, string channel, IChannelUser user, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelInvite == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelInvite.GetInvocationList())
                {
                    object[] args = { new ChannelInviteArgs(server, channel, user, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelInviteArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnQuit with the server, the user and the quit message.
        /// </summary>
        internal Enums.EatData SendQuit(IServer server, IUser user, string quitMessage, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnQuit == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnQuit.GetInvocationList())
                {
                    object[] args = { new QuitArgs(server, user, quitMessage, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((QuitArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnNick with the user and the new nick as separate arguments.
        /// </summary>
        internal Enums.EatData SendNick(IServer server, IUser user, string newNick, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnNick == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnNick.GetInvocationList())
                {
                    object[] args = { new NickArgs(server, user, newNick, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((NickArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelTopic with the channel user who set it and the new topic text.
        /// </summary>
        internal Enums.EatData SendTopic(IChannel channel, IChannelUser user, string newTopic, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelTopic == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelTopic.GetInvocationList())
                {
                    object[] args = { new ChannelTopicArgs(channel, user, newTopic, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelTopicArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelKick. The args carry the user and fromUser channel users in that order,
        /// plus the kick reason.
        /// </summary>
        internal Enums.EatData SendKick(IChannel channel, IChannelUser user, IChannelUser fromUser, string kickReason, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelKick == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelKick.GetInvocationList())
                {
                    object[] args = { new ChannelKickArgs(channel, user, fromUser, kickReason, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelKickArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelJoin with the channel and the joining channel user.
        /// </summary>
        internal Enums.EatData SendJoin(IChannel channel, IChannelUser user, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelJoin == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelJoin.GetInvocationList())
                {
                    object[] args = { new ChannelJoinArgs(channel, user, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelJoinArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Raises OnChannelPart with the channel user and the part message.
        /// </summary>
        internal Enums.EatData SendPart(IChannel channel, IChannelUser user, string partMessage, string rawMessage, string rawBytes, DateTime serverTime, IDictionary<string, string> messageTags, Enums.EatData eatData)
        {
            if (OnChannelPart == null) return eatData;

            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            try
            {
                foreach (Delegate d in OnChannelPart.GetInvocationList())
                {
                    object[] args = { new ChannelPartArgs(channel, user, partMessage, rawMessage, rawBytes, serverTime, messageTags, _ed) };
                    d.DynamicInvoke(args);
                    var ed = ((ChannelPartArgs)args[0]).EatData;
                    if (_ed < ed)
                        _ed = ed;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// Runs the first hooked command whose name matches and that has a handler, passing the
        /// full command line in RegisteredCommandArgs. Later entries with the same name are not
        /// called. An unknown name does nothing; FindCommand can test for a name first.
        /// </summary>
        internal void CallCommand(IWindow window, string command, string fullcommand)
        {
            try
            {
                for (int i = 0; i < Commands.Count; i++)
                {
                    if (Commands[i].Command.Compare(command, true) && Commands[i].Handler != null)
                    {
                        Commands[i].Handler.DynamicInvoke(new object[] { new RegisteredCommandArgs(window, fullcommand) });
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowPluginError(ex);
            }
        }

        /// <summary>
        /// Uses the same first-match lookup for identifiers and returns the handler's ReturnString.
        /// No match, or a handler that throws, gives string.Empty.
        /// </summary>
        internal string CallIdentifier(IWindow window, string command, string[] args)
        {
            try
            {
                for (int i = 0; i < Identifiers.Count; i++)
                {
                    if (Identifiers[i].Command.Compare(command, true) && Identifiers[i].Handler != null)
                    {
                        // The args object is kept in a local array so that ReturnString can be
                        // read from it after DynamicInvoke.
                        object[] eargs = { new RegisteredIdentifierArgs(window, command, args) };
                        Identifiers[i].Handler.DynamicInvoke(eargs);
                        return ((RegisteredIdentifierArgs)eargs[0]).ReturnString;
                    }
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }

            return string.Empty;
        }

        #region Interfaces.Senders

        /// <summary>
        /// Unlike the other EatData senders, each subscriber's value replaces the running value
        /// instead of being max-merged. The last subscriber to run decides, and it may lower the
        /// caller's value. Example: the caller passes the second value, A sets the third and B sets
        /// the first, so the first is returned.
        /// </summary>
        internal Enums.EatData SendSignal(string signal, string text, Enums.EatData eatData)
        {
            ZensaLix.Plugins.ApiV2.Enumerators.EatData _ed = (ZensaLix.Plugins.ApiV2.Enumerators.EatData)eatData;

            if (OnScriptSignalEvent != null)
            {
                try
                {
                    foreach (Delegate d in OnScriptSignalEvent.GetInvocationList())
                    {
                        object[] args = { new ScriptSignalEventArgs(signal, text, _ed) };
                        d.DynamicInvoke(args);
                        _ed = ((ScriptSignalEventArgs)args[0]).EatData;
                    }
                }
                catch (Exception e)
                {
                    ShowPluginError(e);
                }
            }

            return (Enums.EatData)_ed;
        }

        /// <summary>
        /// HTTP download-start notice carrying the name, URL and target file name.
        /// </summary>
        internal void SendDownloadStart(string name, string url, string filename)
        {
            if (OnScriptHttpDownloadStarted == null) return;
            try
            {
                OnScriptHttpDownloadStarted(new ScriptHttpDownloadStartedArgs(name, url, filename));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Download-end notice. It carries the same name, URL and file name plus the error string.
        /// </summary>
        internal void SendDownloadEnd(string name, string url, string filename, string error)
        {
            if (OnScriptHttpDownloadEnd == null) return;
            try
            {
                OnScriptHttpDownloadEnd(new ScriptHttpDownloadEndArgs(name, url, filename, error));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// compression is forwarded unchanged to the args as given by the caller.
        /// </summary>
        internal void SendZipCompressStart(string name, string zipfile, string source, int compression)
        {
            if (OnZipCompressionStarted == null) return;
            try
            {
                OnZipCompressionStarted(new ZipCompressionStartedArgs(name, zipfile, source, compression));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// The end notice carries the same compression value plus the error string.
        /// </summary>
        internal void SendZipCompressEnd(string name, string zipfile, string source, int compression, string error)
        {
            if (OnZipCompressionEnd == null) return;
            try
            {
                OnZipCompressionEnd(new ZipCompressionEndArgs(name, zipfile, source, compression, error));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Decompression-start notice with the archive and the target path.
        /// </summary>
        internal void SendZipDecompressStart(string name, string zipfile, string target)
        {
            if (OnZipDecompressionStarted == null) return;
            try
            {
                OnZipDecompressionStarted(new ZipDecompressionStartedArgs(name, zipfile, target));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Decompression-end notice, which adds the error string to the start notice's arguments.
        /// </summary>
        internal void SendZipDecompressEnd(string name, string zipfile, string target, string error)
        {
            if (OnZipDecompressionEnd == null) return;
            try
            {
                OnZipDecompressionEnd(new ZipDecompressionEndArgs(name, zipfile, target, error));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Both address-family flags and the address are forwarded as given.
        /// </summary>
        internal void SendDnsStart(bool ipv4, bool ipv6, string address)
        {
            if (OnDnsResolveStarted == null) return;
            try
            {
                OnDnsResolveStarted(new DnsResolveStartedArgs(ipv4, ipv6, address));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// The resolved addresses collection and the error flag are forwarded to DnsResolveEndArgs.
        /// </summary>
        internal void SendDnsEnd(bool ipv4, bool ipv6, string address, ICollection<IDns> addresses, bool error)
        {
            if (OnDnsResolveEnd == null) return;
            try
            {
                OnDnsResolveEnd(new DnsResolveEndArgs(ipv4, ipv6, address, addresses, error));
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Plugins may rewrite received bytes. Each subscriber gets args built from the current
        /// e.Bytes, and its Bytes value is written back to e. Edits therefore chain from one
        /// subscriber to the next, and the caller finds the final bytes in e.
        /// </summary>
        internal void SendRawBytesReceived(IrcCore.RawDataArgs e)
        {
            if (OnRawBytesReceived is null) return;

            // Off the UI thread, the call is marshalled with Control.Invoke. Invoke blocks until
            // the re-entered call finishes on the UI thread, where InvokeRequired is false and the
            // loop runs, so e holds the rewritten bytes when this method returns.
            if (Options.Options.MainForm.InvokeRequired)
            {
                Options.Options.MainForm.Invoke(
                    (MethodInvoker)
                        (() =>
                        {
                            SendRawBytesReceived(e);
                        }));
                return;
            }

            try
            {
                foreach (Delegate d in OnRawBytesReceived.GetInvocationList())
                {
                    object[] args = { new RawBytesReceivedArgs(e.Server.ServerWrapperv2, e.Bytes) };
                    d.DynamicInvoke(args);
                    e.Bytes = ((RawBytesReceivedArgs)args[0]).Bytes;
                }
            }
            catch (Exception ex)
            {
                ShowPluginError(ex);
            }
        }

        /// <summary>
        /// Sent-bytes counterpart of SendRawBytesReceived, with the same UI-thread marshalling and
        /// the same chained write-back into e.Bytes.
        /// </summary>
        internal void SendRawBytesSent(IrcCore.RawDataArgs e)
        {
            if (OnRawBytesSent is null) return;

            if (Options.Options.MainForm.InvokeRequired)
            {
                Options.Options.MainForm.Invoke((MethodInvoker)(() => { SendRawBytesSent(e); }));
                return;
            }

            try
            {
                foreach (Delegate d in OnRawBytesSent.GetInvocationList())
                {
                    object[] args = { new RawBytesSentArgs(e.Server.ServerWrapperv2, e.Bytes) };
                    d.DynamicInvoke(args);
                    e.Bytes = ((RawBytesSentArgs)args[0]).Bytes;
                }
            }
            catch (Exception ex)
            {
                ShowPluginError(ex);
            }
        }

        /// <summary>
        /// Applies the same chained rewrite to e.Data for received text. This sender runs on
        /// whichever thread calls it, without the Invoke step that the byte senders and
        /// SendStringDataSent use.
        /// </summary>
        internal void SendStringDataReceived(IrcCore.StringDataArgs e)
        {
            if (OnStringDataReceived is null) return;
            try
            {
                foreach (Delegate d in OnStringDataReceived.GetInvocationList())
                {
                    object[] args = { new StringDataReceivedArgs(e.Server.ServerWrapperv2, e.Data) };
                    d.DynamicInvoke(args);
                    e.Data = ((StringDataReceivedArgs)args[0]).Data;
                }
            }
            catch (Exception ex)
            {
                ShowPluginError(ex);
            }
        }

        /// <summary>
        /// Sent-text counterpart. It marshals to the UI thread like the byte senders and writes
        /// each subscriber's Data back into e.
        /// </summary>
        internal void SendStringDataSent(IrcCore.StringDataArgs e)
        {
            if (OnStringDataSent is null) return;

            if (Options.Options.MainForm.InvokeRequired)
            {
                Options.Options.MainForm.Invoke((MethodInvoker)(() => { SendStringDataSent(e); }));
                return;
            }

            try
            {
                foreach (Delegate d in OnStringDataSent.GetInvocationList())
                {
                    object[] args = { new StringDataSentArgs(e.Server.ServerWrapperv2, e.Data) };
                    d.DynamicInvoke(args);
                    e.Data = ((StringDataSentArgs)args[0]).Data;
                }
            }
            catch (Exception ex)
            {
                ShowPluginError(ex);
            }
        }
        #endregion

        /// <summary>
        /// Returns true if any hooked command or identifier has this name, searching commands
        /// first. A name that exists only as an identifier also returns true.
        /// </summary>
        internal bool FindCommand(string command)
        {
            for (int i = 0; i < Commands.Count; i++)
            {
                if (Commands[i].Command.Compare(command, true))
                    return true;
            }

            for (int i = 0; i < Identifiers.Count; i++)
            {
                if (Identifiers[i].Command.Compare(command, true))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Shows one error window for a plugin exception, and drops any other error while that
        /// window is open. The text names e.Source plus '.dll'. When an inner exception exists, as
        /// with the TargetInvocationException thrown by DynamicInvoke, that inner exception's
        /// Source and base exception are used instead.
        /// </summary>
        internal static void ShowPluginError(Exception e)
        {
            if (toolWindow != null) return;

            string message = string.Format(Language.Plugin0CausedAnError1, e.Source + ".dll", e.GetBaseException());

            if (e.InnerException != null)
            {
                message = string.Format(Language.Plugin0CausedAnError1, e.InnerException.Source + ".dll", e.InnerException.GetBaseException());
            }

            toolWindow = new ToolWindow(Language.PluginError, message, Options.Options.MainForm);
            // Setting the field back to null on Closing lets the next error open a new window.
            toolWindow.Closing += new CancelEventHandler((sender, args) => toolWindow = null);

            // Opened with the main form as its owner.
            toolWindow.Show(Options.Options.MainForm);
        }
    }
}
