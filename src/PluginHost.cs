/*
 * Loads plugin DLLs, creates their plugin objects and gives those plugins a way to act on the
 * client while the client notifies them of IRC activity. Plugins subscribe to the public events;
 * the client calls the matching Send*, GetData or SendData method, which raises the event and
 * returns the EatData level the handlers set. Plugins call back through SendCommand, NotifyUser,
 * SendRaw and HookCommand, which reach the output, message and server parts of the shared
 * MainForm. HookCommand and UnHookCommand keep the commands map and Options.Commands in step, and
 * availablePlugins holds every instance LoadPlugin created until ClosePlugins disposes them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AdiIRCAPI;
using ZensaLix.Types;

namespace ZensaLix
{
    public sealed class PluginHost : IPluginHost
    {
        /// <summary>
        /// Shared client form; its OutputControl, Messages, WindowControl, ServerControl and Tools
        /// are what plugin calls end up using.
        /// </summary>
        private readonly MainForm mainForm;
        /// <summary>
        /// Maps each hooked slash command, such as "/foo", to the plugin that hooked it; entries
        /// are added and removed together with Options.Commands.
        /// </summary>
        private readonly Dictionary<string, IPlugin> commands = new Dictionary<string, IPlugin>();
        /// <summary>
        /// Every plugin instance LoadPlugin created; emptied by FindPlugins before a rescan and by
        /// ClosePlugins after disposal.
        /// </summary>
        private readonly AvailablePluginsCollection availablePlugins = new AvailablePluginsCollection();

        public PluginHost(MainForm mainForm)
        {
            this.mainForm = mainForm;
        }

        /// <summary>
        /// Plugins subscribe to these events; nothing in this class raises one except the Send*,
        /// GetData, SendData and GetCommand methods below.
        /// </summary>
        public event Connect OnConnect;
        public event Disconnect OnDisconnect;
        public event Registered OnRegistered;
        public event GetData OnGetData;
        public event UserNotice OnUserNotice;
        public event ChannelNotice OnChannelNotice;
        public event ServerNotice OnServerNotice;
        public event Part OnPart;
        public event UserPart OnUserPart;
        public event Message OnMessage;
        public event PrivateMessage OnPrivateMessage;
        public event Mode OnMode;
        public event UserMode OnUserMode;
        public event Invite OnInvite;
        public event UserInvite OnUserInvite;
        public event Quit OnQuit;
        public event UserQuit OnUserQuit;
        public event Nick OnNick;
        public event UserNick OnUserNick;
        public event UserMessage OnUserMessage;
        public event Topic OnTopic;
        public event Kick OnKick;
        public event UserKick OnUserKick;
        public event Join OnJoin;
        public event UserJoin OnUserJoin;
        public event Command OnCommand;
        public event SendData OnSendData;

        public Dictionary<string, IPlugin> Commands { get { return commands; } }

        /// <summary>
        /// Hands plugins the Values collection of the server control's Servers map.
        /// </summary>
        public ICollection GetServers { get { return mainForm.ServerControl.Servers.Values; } }

        public AvailablePluginsCollection AvailablePlugins { get { return availablePlugins; } }

        /// <summary>
        /// Sends text as if typed into the given window, choosing the target by which API interface
        /// the object implements; checks run channel, then user, then server, so an object
        /// implementing more than one takes the first match. The text is the command plus a space
        /// plus args, or args alone when command is null or empty: "/me" and "waves" give "/me
        /// waves".
        /// </summary>
        public bool SendCommand(object window, string command, string args)
        {
            // A null window is rejected before any GetType call.
            if (window == null) return false;                
            if (window.GetType().GetInterface("IChannel") != null)
            {
                ChannelControl channelControl = (ChannelControl)window;
                // The target key is the lowercased channel name and server joined by '¦', so
                // "#Chat" on "Net" gives "#chat¦net".
                mainForm.OutputControl.ParseOutput((!string.IsNullOrEmpty(command) ? command + " " : string.Empty) + args, channelControl.Name.ToLower() + '¦' + channelControl.Server.ToLower());
            }
            else if (window.GetType().GetInterface("IUser") != null)
            {
                User user = (User)window;
                // Same key shape built from the nick and the server of the user's channel, with a
                // U+0002 character in front.
                mainForm.OutputControl.ParseOutput((!string.IsNullOrEmpty(command) ? command + " " : string.Empty) + args, '\u0002' + user.Nick.ToLower() + '¦' + user.Channel.Server.ToLower());
            }
            else if (window.GetType().GetInterface("IServer") != null)
            {
                Server server = (Server)window;
                // Servers are addressed through their own Window value rather than a built key.
                mainForm.OutputControl.ParseOutput((!string.IsNullOrEmpty(command) ? command + " " : string.Empty) + args, server.Window);
            }
            else
            {
                // Any other object type sends nothing and reports failure.
                return false;
            }
            return true;
        }

        public bool NotifyUser(IServer server, string message)
        {
            // Writes the message into the server's window; the call cannot report failure, so true
            // is returned whenever Insert does not throw.
            this.mainForm.Messages.Insert(null, message, ((Server)server).Window, 5, false, -1, DateTime.Now);
            
            return true;
        }
        public bool NotifyUser(IChannel channel, string message)
        {
            var chan = ((ChannelControl)channel);
            // The key joins channel name and server with '¦' as given, without the lowercasing
            // used by SendCommand and the IUser overload.
            this.mainForm.Messages.Insert(null, message, chan.Name + '¦' + chan.Server, 5, false, -1, DateTime.Now);

            return true;
        }
        public bool NotifyUser(IUser user, string message)
        {
            var usr = ((User)user);
            var chan = usr.Channel;
            // Addresses the user's query window by lowercased nick and the server of the user's
            // channel.
            this.mainForm.Messages.Insert(null, message, usr.Nick.ToLower() + '¦' + chan.Server.ToLower(), 5, false, -1, DateTime.Now);

            return true;
        }
        public bool NotifyUser(string message)
        {
            // Writes into whichever window WindowControl currently has selected.
            this.mainForm.Messages.Insert(null, message, mainForm.WindowControl.SelectedWindow, 5, false, -1, DateTime.Now);

            return true;
        }

        /// <summary>
        /// Registers a slash command for a plugin only when it is non-empty, starts with "/" and is
        /// not yet in Options.Commands: hooking "/foo" returns true, hooking "/foo" again or "foo"
        /// returns false.
        /// </summary>
        public bool HookCommand(IPlugin plugin, string command, string helpSyntax, string description)
        {
            if (!string.IsNullOrEmpty(command))
            {
                if (command.StartsWith("/"))
                {
                    if (!Options.Commands.Contains(command))
                    {
                        // Options.Commands is the duplicate check, so this Add throws if commands
                        // already holds the key while Options.Commands does not.
                        commands.Add(command, plugin);
                        Options.Commands.Add(command);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removes a hooked command from both stores; the plugin argument is not consulted, so the
        /// command is removed whichever plugin hooked it.
        /// </summary>
        public bool UnHookCommand(IPlugin plugin, string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                return false;
            }
            if (command.StartsWith("/"))
            {
                // A command that starts with "/" but was never hooked returns false and changes
                // nothing.
                if (Options.Commands.Contains(command))
                {
                    Options.Commands.Remove(command);
                    commands.Remove(command);
                    return true;
                }
                return false;
            }
            return false;
        }

        public bool SendRaw(IServer server, string data)
        {
            // A null server gives false; otherwise the result is whatever the server's own SendRaw
            // returns.
            return server != null && server.SendRaw(data);
        }

        public bool SendFakeRaw(IServer server, string data)
        {
            // Same null handling as SendRaw, forwarding to the server's SendFakeRaw.
            return server != null && server.SendFakeRaw(data);
        }

        /// <summary>
        /// Notification-only events: each is raised only when it has subscribers, since invoking a
        /// null delegate would throw.
        /// </summary>
        public void SendConnect(IServer server)
        {
            if (OnConnect != null)
            {
                OnConnect(server);
            }
        }

        public void SendDisconnect(IServer server)
        {
            if (OnDisconnect != null)
            {
                OnDisconnect(server);
            }
        }        

        public void SendRegistered(IServer server)
        {
            if (OnRegistered != null)
            {
                OnRegistered(server);
            }
        }

        /// <summary>
        /// Every EatData raiser follows this pattern: with no subscribers the result is EatNone,
        /// and with several handlers each receives the same out variable, so the level assigned by
        /// the last handler invoked is what the caller gets.
        /// </summary>
        public EatData SendUserNotice(IServer server, IUser user, string notice)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnUserNotice != null)
            {
                OnUserNotice(server, user, notice, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendChannelNotice(IServer server, IChannel channel, IUser user, string notice)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnChannelNotice != null)
            {
                OnChannelNotice(server, channel, user, notice, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendServerNotice(IServer server, string notice)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnServerNotice != null)
            {
                OnServerNotice(server, notice, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendPart(IServer server, IChannel channel, IUser user, string partMessage)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnPart != null)
            {
                OnPart(server, channel, user, partMessage, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendUserPart(IServer server, IChannel channel, string partMessage)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnUserPart != null)
            {
                OnUserPart(server, channel, partMessage, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendMessage(IServer server, IChannel channel, IUser user, string message)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnMessage != null)
            {
                OnMessage(server, channel, user, message, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendPrivMessage(IServer server, IUser user, string message)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnPrivateMessage != null)
            {
                OnPrivateMessage(server, user, message, out eatLevel);
            }
            return eatLevel;
        }

        /// <summary>
        /// The window is passed as a plain object, so handlers must inspect its type themselves, as
        /// SendCommand does.
        /// </summary>
        public EatData SendUserMessage(IServer server, object window, string message)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnUserMessage != null)
            {
                OnUserMessage(server, window, message, out eatLevel);
            }
            return eatLevel;
        }  

        public EatData SendMode(IServer server, IChannel channel, IUser user, string mode)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnMode != null)
            {
                OnMode(server, channel, user, mode, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendUserMode(IServer server, string mode)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnUserMode != null)
            {
                OnUserMode(server, mode, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendInvite(IServer server, IChannel channel, IUser user)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnInvite != null)
            {
                OnInvite(server, channel, user, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendUserInvite(IServer server, IChannel channel, IUser user)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnUserInvite != null)
            {
                OnUserInvite(server, channel, user, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendQuit(IServer server, IUser user, string quitMessage)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnQuit != null)
            {
                OnQuit(server, user, quitMessage, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendUserQuit(IServer server, string quitMessage)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnUserQuit != null)
            {
                OnUserQuit(server, quitMessage, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendNick(IServer server, IUser user, string newNick)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnNick != null)
            {
                OnNick(server, user, newNick, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendUserNick(IServer server, string newNick)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnUserNick != null)
            {
                OnUserNick(server, newNick, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendTopic(IServer server, IChannel channel, IUser user, string newTopic)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnTopic != null)
            {
                OnTopic(server, channel, user, newTopic, out eatLevel);
            }
            return eatLevel;
        }

        /// <summary>
        /// Passes both IUser arguments and the kick reason to OnKick in the order the caller gave
        /// them.
        /// </summary>
        public EatData SendKick(IServer server, IChannel channel, IUser user, IUser fromUser, string kickReason)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnKick != null)
            {
                OnKick(server, channel, user, fromUser, kickReason, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendUserKick(IServer server, IChannel channel, IUser fromUser, string kickReason)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnUserKick != null)
            {
                OnUserKick(server, channel, fromUser, kickReason, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendJoin(IServer server, IChannel channel, IUser user)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnJoin != null)
            {
                OnJoin(server, channel, user, out eatLevel);
            }
            return eatLevel;
        }

        public EatData SendUserJoin(IServer server, IChannel channel)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnUserJoin != null)
            {
                OnUserJoin(server, channel, out eatLevel);
            }
            return eatLevel;
        }

        /// <summary>
        /// Raises OnGetData with the data string and returns the handlers' EatData level, EatNone
        /// when none are subscribed.
        /// </summary>
        public EatData GetData(IServer server, string data)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnGetData != null)
            {
                OnGetData(server, data, out eatLevel);
            }
            return eatLevel;
        }

        /// <summary>
        /// Raises OnSendData the same way as GetData, returning EatNone when nothing is subscribed.
        /// </summary>
        public EatData SendData(IServer server, string data)
        {
            EatData eatLevel = EatData.EatNone;
            if (OnSendData != null)
            {
                OnSendData(server, data, out eatLevel);
            }
            return eatLevel;
        }

        /// <summary>
        /// Raises OnCommand with window, command and args only; the plugin argument is not passed
        /// on, and no eat level is collected.
        /// </summary>
        public void GetCommand(IPlugin plugin, object window, string command, string args)
        {
            if (OnCommand != null)
            {
                OnCommand(window, command, args);
            }
        }

        /// <summary>
        /// Rescans a directory, top level only, and loads each file whose extension equals ".dll"
        /// exactly; the comparison is case-sensitive, so ".DLL" files are skipped.
        /// </summary>
        public void FindPlugins(string path)
        {
            // Clear drops earlier entries without calling Dispose on them, unlike ClosePlugins.
            availablePlugins.Clear();
            foreach (string file in Directory.GetFiles(path))
            {
                FileInfo fInfo = new FileInfo(file);
                if (fInfo.Extension.Equals(".dll")) LoadPlugin(file);
            }
        }

        /// <summary>
        /// Disposes each live plugin instance and nulls its reference, then empties the list so a
        /// later FindPlugins starts fresh.
        /// </summary>
        public void ClosePlugins()
        {
            foreach (AvailablePlugin avPlugin in availablePlugins)
            {
                if (avPlugin.Instance != null)
                {
                    avPlugin.Instance.Dispose();
                    avPlugin.Instance = null;
                }
            }
            availablePlugins.Clear();
        }

        /// <summary>
        /// Loads one assembly and creates a plugin for each public, non-abstract type implementing
        /// IPlugin, so a single DLL can yield several entries. Returns true when every qualifying
        /// type loaded; any exception shows an error box and returns false, and plugins from the
        /// same file already added stay in the list.
        /// </summary>
        public bool LoadPlugin(string fileName)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(fileName);
                foreach (Type type in assembly.GetTypes())
                {
                    // The interface is matched by its full name with ignoreCase true, so the check
                    // does not need the AdiIRCAPI type identity from the plugin's own load
                    // context.
                    if (type.IsPublic && !type.IsAbstract && type.GetInterface("AdiIRCAPI.IPlugin", true) != null)
                    {
                        AvailablePlugin avPlugin = new AvailablePlugin
                        {
                            AssemblyPath = fileName,
                            Instance = (IPlugin)Activator.CreateInstance(assembly.GetType(type.ToString()))
                        };
                        // Host and Tools are set before Initialize so the plugin can call back
                        // into the host from Initialize; the entry is added only once Initialize
                        // returns.
                        avPlugin.Instance.Host = this;
                        avPlugin.Instance.Tools = mainForm.Tools;
                        avPlugin.Instance.Initialize();
                        availablePlugins.Add(avPlugin);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Logs the file name, then shows the innermost exception, which for reflection
                // failures is usually more telling than the outer wrapper.
                Tools.SDebug("Error loading plugin: " + Path.GetFileName(fileName));
                RtlAwareMessageBox.Show("There was an error loading the plugin: " + Path.GetFileName(fileName) + Environment.NewLine + Environment.NewLine + ex.GetBaseException(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }
    }
}
