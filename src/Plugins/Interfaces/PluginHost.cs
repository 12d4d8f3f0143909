/*
 * Exposes the host application to plugins through IPluginHost: plugins read windows, servers and
 * global script variables, evaluate script expressions, run commands, print messages and hook
 * their own slash commands, while the application calls the internal Send*, GetData, CallCommand
 * and CallIdentifier methods to raise plugin events. Calls that touch scripting or windows are
 * re-run on the main form's thread through Invoke when made from another thread. Events that can
 * suppress output pass an eat state through each handler in turn and keep the highest value
 * reached. Hooked commands are kept in Commands as name and plugin file pairs, and each plugin
 * assembly's single command or identifier handler is found by that file path. Exceptions thrown by
 * plugin handlers are caught and shown in one shared error window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Plugins.Api;
using EatData = ZensaLix.Utils.Enums.EatData;
using WindowType = ZensaLix.Utils.Enums.WindowType;

namespace ZensaLix.Plugins.Interfaces
{
    /// <summary>
    /// Implements the ZensaLix.Plugins.Api.IPluginHost that is passed to the plugins of the first (v1) API
    /// </summary>
    internal sealed class PluginHost : IPluginHost
    {
        /// <summary>
        /// Static, so it is shared by every host instance and at most one plugin error window is
        /// open at a time; ShowPluginError sets it and the window's Closing handler clears it.
        /// </summary>
        private static ToolWindow toolWindow;

        /// <summary>
        /// Hooked commands in registration order, each pairing a command name without its slash
        /// with the file path of the owning plugin assembly; CallCommand, CallIdentifier and
        /// FindCommand search it front to back, so the first entry for a name is the one used.
        /// </summary>
        internal readonly List<PluginCommand> Commands = new List<PluginCommand>();

        private readonly IMessagesOptions messagesOptions = new MessagesOptions();
        private readonly IEditboxOptions editboxOptions = new EditboxOptions();

        /// <summary>
        /// One command handler per plugin assembly, keyed by the assembly's file location with
        /// case-insensitive keys, so two paths differing only in letter case count as the same
        /// plugin.
        /// </summary>
        private readonly Dictionary<string, Delegate> commandDelegates =
            new Dictionary<string, Delegate>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Keyed the same way as commandDelegates, holding each assembly's identifier handler that
        /// CallIdentifier invokes.
        /// </summary>
        private readonly Dictionary<string, Delegate> identifierDelegates =
            new Dictionary<string, Delegate>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A local parameterless delegate type used to wrap the anonymous methods handed to
        /// Control.Invoke, which needs a concrete delegate type; inside this class it hides
        /// System.Func&lt;T&gt;.
        /// </summary>
        private delegate T Func<T>();

        ///<inheritdoc/>
        public event ZensaLix.Plugins.Api.Menu OnMenu;

        ///<inheritdoc/>
        public event Connect OnConnect;

        ///<inheritdoc/>
        public event Disconnect OnDisconnect;

        ///<inheritdoc/>
        public event Registered OnRegistered;

        ///<inheritdoc/>
        public event OptionsChanged OnOptionsChanged;

        ///<inheritdoc/>
        public event EditboxKeyDown OnEditboxKeyDown;

        ///<inheritdoc/>
        public event GetData OnGetData;

        ///<inheritdoc/>
        public event UserNotice OnUserNotice;

        ///<inheritdoc/>
        public event ChannelNotice OnChannelNotice;

        ///<inheritdoc/>
        public event ServerNotice OnServerNotice;

        ///<inheritdoc/>
        public event Part OnPart;

        ///<inheritdoc/>
        public event UserPart OnUserPart;

        ///<inheritdoc/>
        public event ZensaLix.Plugins.Api.Message OnMessage;

        ///<inheritdoc/>
        public event PrivateMessage OnPrivateMessage;

        ///<inheritdoc/>
        public event Mode OnMode;

        ///<inheritdoc/>
        public event UserMode OnUserMode;

        ///<inheritdoc/>
        public event Invite OnInvite;

        ///<inheritdoc/>
        public event UserInvite OnUserInvite;

        ///<inheritdoc/>
        public event Quit OnQuit;

        ///<inheritdoc/>
        public event UserQuit OnUserQuit;

        ///<inheritdoc/>
        public event Nick OnNick;

        ///<inheritdoc/>
        public event UserNick OnUserNick;

        ///<inheritdoc/>
        public event UserMessage OnUserMessage;

        ///<inheritdoc/>
        public event Topic OnTopic;

        ///<inheritdoc/>
        public event Kick OnKick;

        ///<inheritdoc/>
        public event UserKick OnUserKick;

        ///<inheritdoc/>
        public event Join OnJoin;

        ///<inheritdoc/>
        public event UserJoin OnUserJoin;

        ///<inheritdoc/>
        public event Command OnCommand
        {
            // Keyed by the location of the assembly that subscribes, so each plugin holds at most
            // one command handler: a second subscription from the same assembly is ignored rather
            // than combined, and an assembly with no file location cannot subscribe at all.
            add
            {
                var path = Assembly.GetCallingAssembly().Location;
                if (string.IsNullOrEmpty(path)) return;

                if (!this.commandDelegates.ContainsKey(path))
                    this.commandDelegates.Add(path, value);
            }
            // Only the caller's location is used, so the assembly's stored handler is removed
            // whatever delegate is passed in.
            remove
            {
                var path = Assembly.GetCallingAssembly().Location;
                if (string.IsNullOrEmpty(path)) return;

                if (this.commandDelegates.ContainsKey(path))
                    this.commandDelegates.Remove(path);
            }
        }

        ///<inheritdoc/>
        public event Identifier OnIdentifier
        {
            // Works like the OnCommand accessor: one identifier handler per calling assembly
            // location, with later subscriptions from that assembly ignored.
            add
            {
                var path = Assembly.GetCallingAssembly().Location;
                if (string.IsNullOrEmpty(path)) return;

                if (!this.identifierDelegates.ContainsKey(path))
                    this.identifierDelegates.Add(path, value);
            }
            // Drops the calling assembly's stored identifier handler regardless of which delegate
            // is given.
            remove
            {
                var path = Assembly.GetCallingAssembly().Location;
                if (string.IsNullOrEmpty(path)) return;

                if (this.identifierDelegates.ContainsKey(path))
                    this.identifierDelegates.Remove(path);
            }
        }

        ///<inheritdoc/>
        public event SendData OnSendData;

        ///<inheritdoc/>
        public event RawData OnRawData;

        ///<inheritdoc/>
        public object ActiveWindow
        {
            // Converts the selected window into a channel, server, user or custom-window wrapper;
            // GetObjectFromWindow supplies the fallbacks and may return null.
            get { return PluginHost.GetObjectFromWindow(WindowControl.SelectedWindow); }
        }

        ///<inheritdoc/>
        public IWindow ActiveIWindow
        {
            get
            {
                // Null when the selected window name has no form window, in which case the
                // property returns null instead of a wrapper.
                var window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                return window == null ? null : window.WindowWrapper;
            }
        }

        ///<inheritdoc/>
        public IntPtr MainWindowHandle
        {
            get { return Options.Options.MainForm.Handle; }
        }

        ///<inheritdoc/>
        public IMessagesOptions MessagesOptions
        {
            get { return this.messagesOptions; }
        }

        ///<inheritdoc/>
        public IEditboxOptions EditboxOptions
        {
            get { return this.editboxOptions; }
        }

        ///<inheritdoc/>
        public ICollection GetServers
        {
            get
            {
                var servers = new List<IServer>();
                // A new list is built on each read, so plugins get a snapshot of server wrappers
                // and changing it does not affect the servers the client knows.
                foreach (Server server in Options.Options.MainForm.IrcCore.Servers.Values)
                    servers.Add(server.ServerWrapper);
                return servers;
            }
        }

        ///<inheritdoc/>
        public ICollection GetWindows
        {
            get
            {
                var windows = new List<IWindow>();
                // Also a fresh list per read, holding the wrapper of every form window at the
                // moment of the call.
                foreach (FormWindow window in WindowControl.Windows)
                    windows.Add(window.WindowWrapper);
                return windows;
            }
        }

        ///<inheritdoc/>
        public ICollection GetVariables
        {
            get
            {
                // Copies each global variable's name and current value into a new dictionary, so
                // later changes to the variables do not show up in a collection already returned.
                var variables = new Dictionary<string, string>();
                foreach (string varName in ZensaLix.IRC.Scripting.Scripting.GlobalVariables.Keys)
                    variables.Add(varName, Scripting.GlobalVariables[varName].Val);
                return variables;
            }
        }

        ///<inheritdoc/>
        public string Evaluate(object window, string text, string parameters)
        {
            // Scripting and window state are used from the main form's thread; a call from any
            // other thread re-enters this method there through Invoke and blocks until the string
            // comes back.
            if (Options.Options.MainForm.InvokeRequired)
            {
                return (string) Options.Options.MainForm.Invoke(new Func<string>(
                                                                    delegate
                                                                    {
                                                                        return this.Evaluate(window, text,
                                                                                             parameters);
                                                                    }));
            }

            // The window object is turned into a window name and then a form; a null or
            // unrecognised object falls back to the selected window, and if that has no form
            // either the expression runs with no server and an empty window name.
            var formWindow = WindowControl.GetFormWindow(GetWindowFromObject(window));
            if (formWindow == null)
                formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);

            // Prefixing "return " makes the text parse as an expression whose value becomes the
            // result, e.g. text "1 + 2" becomes the script body "return 1 + 2".
            var coreScript = new CoreScript(string.Empty);
            Parser.Parse(coreScript, "return " + text, 0);
            // Each evaluation gets a new event id by pre-incrementing Scripting.EventId.
            // parameters must not be null because it is split unconditionally: once on " " with
            // empty entries removed and twice on ' ' keeping them, so "a  b" gives ["a","b"] for
            // the first list and ["a","","b"] for the other two. The remaining arguments are empty
            // collections, nulls and fixed flags.
            return Scripting.OnEvent(new Script(coreScript), string.Empty, ++Scripting.EventId, string.Empty, null,
                                     null, formWindow != null ? formWindow.Server : null,
                                     formWindow != null ? formWindow.Name : string.Empty,
                                     parameters.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries),
                                     new string[0], parameters.Split(' '), new string[0], new string[0],
                                     parameters.Split(' '), new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                                     new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                     new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                     new List<string>(), new List<Scripting.Calias>(),
                                     new List<ModeParser.ModesStruct>(), null, null, false, true, string.Empty,
                                     false, string.Empty);

        }

        ///<inheritdoc/>
        public bool SendCommand(object window, string command, string args)
        {
            // Same main-thread marshalling as Evaluate, returning the bool produced by the
            // re-entered call.
            if (Options.Options.MainForm.InvokeRequired)
            {
                return (bool)Options.Options.MainForm.Invoke(new Func<bool>(delegate { return this.SendCommand(window, command, args); }));
            }
            // A null window is rejected before anything runs; any other object becomes a name
            // through GetWindowFromObject, which yields an empty name for types it does not
            // recognise.
            if (window == null)
                return false;

            var data = GetWindowFromObject(window);

            // Command and args are joined with one space, e.g. "msg" and "#c hi" give "msg #c hi";
            // with an empty or null command, args is passed on its own.
            Scripting.ExecuteAlias((!string.IsNullOrEmpty(command) ? command + " " : string.Empty) + args, data);
            return true;
        }

        ///<inheritdoc/>
        public bool NotifyUser(object window, string message)
        {
            if (Options.Options.MainForm.InvokeRequired)
            {
                return (bool)Options.Options.MainForm.Invoke(new Func<bool>(delegate { return this.NotifyUser(window, message); }));
            }
            // A null or unrecognised object gives an empty name; the message is only printed when
            // WindowControl knows a window by the resolved name, otherwise false is returned.
            var name = GetWindowFromObject(window);
            if (WindowControl.ContainsWindow(name))
            {
                Scripting.ClientMessage(message, name);
                return true;
            }
            return false;
        }

        ///<inheritdoc/>
        public bool NotifyUser(IServer server, string message)
        {
            if (Options.Options.MainForm.InvokeRequired)
            {
                return (bool)Options.Options.MainForm.Invoke(new Func<bool>(delegate { return this.NotifyUser(server, message); }));
            }
            // Prints to the window named after the server, so server must not be null.
            Scripting.ClientMessage(message, server.Name);
            return true;
        }

        ///<inheritdoc/>
        public bool NotifyUser(IChannel channel, string message)
        {
            if (Options.Options.MainForm.InvokeRequired)
            {
                return (bool)Options.Options.MainForm.Invoke(new Func<bool>(delegate { return this.NotifyUser(channel, message); }));
            }
            // Channel windows are addressed as the channel name and the server name joined by "¦",
            // the same form GetWindowFromObject builds for an IChannel.
            Scripting.ClientMessage(message, channel.Name + "¦" + channel.Server.Name);
            return true;
        }

        ///<inheritdoc/>
        public bool NotifyUser(IUser user, string message)
        {
            if (Options.Options.MainForm.InvokeRequired)
            {
                return (bool)Options.Options.MainForm.Invoke(new Func<bool>(delegate { return this.NotifyUser(user, message); }));
            }
            // Query windows are addressed as the nick prefixed with \x02 and joined to the server
            // name with "¦"; a user whose Window is null gets no message.
            if (user.Window != null)
                Scripting.ClientMessage(message, "\x02" + user.Nick + "¦" + user.Window.Server.Name);
            return true;
        }

        ///<inheritdoc/>
        public bool NotifyUser(string message)
        {
            if (Options.Options.MainForm.InvokeRequired)
            {
                return (bool)Options.Options.MainForm.Invoke(new Func<bool>(delegate { return this.NotifyUser(message); }));
            }
            // Prints to whichever window is selected at the moment the call runs on the main
            // thread.
            Scripting.ClientMessage(message, WindowControl.SelectedWindow);
            return true;
        }

        /// <summary>
        /// Maps a helper library back to the plugin that loaded it: every loaded assembly that
        /// PluginControl knows as a plugin is checked, and the first one whose referenced
        /// assemblies include one with subAssembly's full name is returned; null means no loaded
        /// plugin references it.
        /// </summary>
        private static Assembly FindAssembly(Assembly subAssembly)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (PluginControl.FindPlugin(assembly.Location) != null)
                {
                    for (var i = 0; i < assembly.GetReferencedAssemblies().Length; i++)
                    {
                        //Find the plugin that references the assembly
                        if (Utils.Strings.Compare(assembly.GetReferencedAssemblies()[i].FullName, subAssembly.FullName, true))
                            return assembly;
                    }
                }
            }
            return null;
        }

        ///<inheritdoc/>
        public bool HookCommand(IPlugin plugin, string command, string helpSyntax, string description)
        {
            // Trimmed before use so the stored name and the "/" alias built from it share the same
            // form.
            command = Parser.TrimSpecialCharacters(command);
            var commandAlias = "/" + command;

            //Check if command is already registered
            var assembly = Assembly.GetCallingAssembly();
            // The owner is the calling assembly's location; when that assembly is not itself a
            // known plugin, such as a shared library the plugin calls through, FindAssembly swaps
            // in the plugin that references it, and if none is found the library's own path is
            // kept.
            string path = assembly.Location;
            if (PluginControl.FindPlugin(path) == null)
            {
                assembly = FindAssembly(assembly);
                if (assembly != null)
                    path = assembly.Location;
            }
            // Starts true and is cleared when the name already belongs to another plugin or is a
            // built-in command; its final value is what the method returns.
            var addDefaultAlias = true;
            for (var i = 0; i < this.Commands.Count; i++)
            {
                // Only the first entry with this name is examined. The same name from the same
                // file returns true at once, without adding a duplicate or refreshing the command
                // list.
                if (Utils.Strings.Compare(this.Commands[i].Command, command, true))
                {
                    if (Utils.Strings.Compare(this.Commands[i].Filename, path, true))
                        return true; //already registered

                    addDefaultAlias = false; //do not overwrite another plugins command
                    break;
                }
            }

            //Do not allow a plugin to hook a default command
            if (addDefaultAlias)
            {
                // Built-in commands are stored with their leading slash, which is why the check
                // uses commandAlias rather than the bare name.
                if (Options.Options.Commands.Contains(commandAlias))
                    addDefaultAlias = false; //do not overwrite a default command
            }

            // The entry is added even when addDefaultAlias is false; because CallCommand uses the
            // first entry with a name, an earlier plugin's registration of that name keeps
            // receiving the command.
            var pluginCommand = new PluginCommand();
            pluginCommand.Command = command;

            pluginCommand.Filename = path;
            this.Commands.Add(pluginCommand);

            // Rebuilds the command list so the new name is known to the alias system as soon as
            // this returns.
            Options.Options.InitCommands(Options.Options.Commands, true, true); //Refresh alias list
            return addDefaultAlias;
        }

        ///<inheritdoc/>
        public bool UnHookCommand(IPlugin plugin, string command)
        {
            // A null or empty name is rejected before trimming, so nothing is searched for it.
            if (string.IsNullOrEmpty(command))
                return false;

            command = Parser.TrimSpecialCharacters(command);
            //Check if command is already registered
            var assembly = Assembly.GetCallingAssembly();
            // Owner resolution matches HookCommand, so a command hooked through a helper library
            // is unhooked under the same plugin path.
            string path = assembly.Location;
            if (PluginControl.FindPlugin(path) == null)
            {
                assembly = FindAssembly(assembly);
                if (assembly != null)
                    path = assembly.Location;
            }

            // Only the first entry matching both the name and the owning file is removed, and the
            // method returns straight after, so the loop never continues over the shifted list.
            for (var i = 0; i < this.Commands.Count; i++)
            {
                //We check the file path here to ensure that we are not getting a command registered from another plugin (that uses the same dll).
                if (Utils.Strings.Compare(this.Commands[i].Command, command, true) && Utils.Strings.Compare(this.Commands[i].Filename, path, true))
                {
                    this.Commands.Remove(this.Commands[i]);
                    Options.Options.InitCommands(Options.Options.Commands, true, true); //Refresh alias list
                    return true;
                }
            }
            return false;
        }

        ///<inheritdoc/>
        public bool SendRaw(IServer server, string data)
        {
            // A null server returns false without sending anything; otherwise the server wrapper's
            // own result is passed back.
            return server != null && server.SendRaw(data);
        }

        ///<inheritdoc/>
        public bool SendRawData(IServer server, byte[] data)
        {
            // Same null handling as SendRaw, for a byte payload.
            return server != null && server.SendRawData(data);
        }

        ///<inheritdoc/>
        public bool SendFakeRaw(IServer server, string data)
        {
            // Same null handling as SendRaw; the wrapper's SendFakeRaw decides what happens to the
            // line.
            return server != null && server.SendFakeRaw(data);
        }

        ///<inheritdoc/>
        public string Uptime(int type)
        {
            // Both uptime methods pass a two-element list to TimeData.Uptime, a fixed selector
            // followed by type as text, and differ only in that selector.
            return TimeData.Uptime(null, new List<string> { "adiirc", type.ToString() });
        }

        ///<inheritdoc/>
        public string SystemUptime(int type)
        {
            // Uses the "system" selector with the same type argument as Uptime.
            return TimeData.Uptime(null, new List<string> { "system", type.ToString() });
        }

        /// <summary>
        /// Gets config folder path
        /// </summary>
        public string ConfigFolder
        {
            get
            {
                return Utils.Files.TrailingSlash(Program.ConfDir);
            }
        }

        /// <summary>
        /// Gets the program dir
        /// </summary>
        public string ProgramFolder
        {
            get
            {
                return Utils.Files.TrailingSlash(GUI.MainForm.RunDir);
            }
        }

        internal void SendEditboxKeyDown(IServer server, object window, IEditbox editbox, KeyEventArgs e)
        {
            // Skipped when nothing is subscribed. The event is raised as one multicast call, so a
            // handler that throws stops the handlers after it, and the exception goes to
            // ShowPluginError instead of reaching the edit box code.
            if (this.OnEditboxKeyDown == null) return;

            try
            {
                this.OnEditboxKeyDown(server, window, editbox, e);
            }
            catch (Exception ex)
            {
                ShowPluginError(ex);
            }
        }

        internal void SendMenu(Server server, object window, OnMenuType menuType, string text, ToolStripItemCollection menuItems)
        {
            if (this.OnMenu == null) return;

            try
            {
                // The internal OnMenuType is cast to the API's MenuType, which relies on both
                // enums sharing numeric values; a null server reaches plugins as null.
                this.OnMenu(server != null ? server.ServerWrapper : null, window, (ZensaLix.Plugins.Api.MenuType)menuType, text, menuItems);
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        internal void SendConnect(IServer server)
        {
            // Uses the same pattern as SendEditboxKeyDown, as do SendDisconnect, SendRegistered
            // and SendOptionsChanged: no subscribers means nothing happens, and a throwing handler
            // ends the call in the error window.
            if (this.OnConnect == null) return;

            try
            {
                this.OnConnect(server);
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        internal void SendDisconnect(IServer server)
        {
            if (this.OnDisconnect == null) return;

            try
            {
                this.OnDisconnect(server);
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        internal void SendRegistered(IServer server)
        {
            if (this.OnRegistered == null) return;

            try
            {
                this.OnRegistered(server);
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        internal void SendOptionsChanged()
        {
            if (this.OnOptionsChanged == null) return;

            try
            {
                this.OnOptionsChanged();
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Each handler is invoked on its own through DynamicInvoke so that the eat value it writes
        /// back through its by-reference argument can be read from the args array. The highest
        /// value across handlers is kept, so a handler can raise the state but never lower it, and
        /// each handler sees the state accumulated so far. If a handler throws, the remaining
        /// handlers are skipped and the value reached up to that point is still returned. The casts
        /// between the internal EatData and ZensaLix.Plugins.Api.EatData rely on both enums having the same
        /// numeric values.
        /// </summary>
        internal EatData SendUserNotice(IServer server, IUser user, string notice, EatData eatData)
        {
            // With no subscribers the caller's value comes back unchanged, without any cast.
            if (this.OnUserNotice == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnUserNotice.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, user, notice, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[3];
                    // For example, if the first handler writes a higher value than the incoming
                    // one and the second writes a lower one, the first handler's value is the one
                    // returned.
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice, with the eat value passed fifth and read back from
        /// args[4].
        /// </summary>
        internal EatData SendChannelNotice(IServer server, IChannel channel, IUser user, string notice, EatData eatData)
        {
            if (this.OnChannelNotice == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnChannelNotice.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, channel, user, notice, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[4];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice; with only server and notice before it, the eat
        /// value sits in args[2].
        /// </summary>
        internal EatData SendServerNotice(IServer server, string notice, EatData eatData)
        {
            if (this.OnServerNotice == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnServerNotice.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, notice, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[2];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice, with the eat value read back from args[4] after the
        /// part message.
        /// </summary>
        internal EatData SendPart(IServer server, IChannel channel, IUser user, string partMessage, EatData eatData)
        {
            if (this.OnPart == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnPart.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, channel, user, partMessage, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[4];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice; there is no user argument here, so the eat value is
        /// args[3].
        /// </summary>
        internal EatData SendUserPart(IServer server, IChannel channel, string partMessage, EatData eatData)
        {
            if (this.OnUserPart == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnUserPart.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, channel, partMessage, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[3];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice for channel messages, with the eat value in args[4].
        /// </summary>
        internal EatData SendMessage(IServer server, IChannel channel, IUser user, string message, EatData eatData)
        {
            if (this.OnMessage == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnMessage.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, channel, user, message, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[4];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice for private messages, with the eat value in args[3].
        /// </summary>
        internal EatData SendPrivMessage(IServer server, IUser user, string message, EatData eatData)
        {
            if (this.OnPrivateMessage == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnPrivateMessage.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, user, message, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[3];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice, but the second argument is the raw window object
        /// rather than a channel or user wrapper; the eat value is args[3].
        /// </summary>
        internal EatData SendUserMessage(IServer server, object window, string message, EatData eatData)
        {
            if (this.OnUserMessage == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnUserMessage.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, window, message, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[3];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice, with the mode text fourth and the eat value in
        /// args[4].
        /// </summary>
        internal EatData SendMode(IServer server, IChannel channel, IUser user, string mode, EatData eatData)
        {
            if (this.OnMode == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnMode.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, channel, user, mode, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[4];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice; only server and mode precede the eat value in
        /// args[2].
        /// </summary>
        internal EatData SendUserMode(IServer server, string mode, EatData eatData)
        {
            if (this.OnUserMode == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnUserMode.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, mode, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[2];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice; no text argument is passed, so the eat value
        /// follows the user in args[3].
        /// </summary>
        internal EatData SendInvite(IServer server, IChannel channel, IUser user, EatData eatData)
        {
            if (this.OnInvite == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnInvite.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, channel, user, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[3];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same argument layout and accumulation as SendInvite, raised on the OnUserInvite event
        /// instead.
        /// </summary>
        internal EatData SendUserInvite(IServer server, IChannel channel, IUser user, EatData eatData)
        {
            if (this.OnUserInvite == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnUserInvite.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, channel, user, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[3];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice, with the quit message third and the eat value in
        /// args[3].
        /// </summary>
        internal EatData SendQuit(IServer server, IUser user, string quitMessage, EatData eatData)
        {
            if (this.OnQuit == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnQuit.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, user, quitMessage, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[3];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice; no user is passed, so the eat value is args[2].
        /// </summary>
        internal EatData SendUserQuit(IServer server, string quitMessage, EatData eatData)
        {
            if (this.OnUserQuit == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnUserQuit.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, quitMessage, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[2];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice, with the new nick third and the eat value in
        /// args[3].
        /// </summary>
        internal EatData SendNick(IServer server, IUser user, string newNick, EatData eatData)
        {
            if (this.OnNick == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnNick.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, user, newNick, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[3];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice, with the eat value in args[2] after the new nick.
        /// </summary>
        internal EatData SendUserNick(IServer server, string newNick, EatData eatData)
        {
            if (this.OnUserNick == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnUserNick.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, newNick, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[2];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice, with the new topic fourth and the eat value in
        /// args[4].
        /// </summary>
        internal EatData SendTopic(IServer server, IChannel channel, IUser user, string newTopic, EatData eatData)
        {
            if (this.OnTopic == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnTopic.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] {server, channel, user, newTopic, eatState};
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData) args[4];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice; both the kicked user and the kicking user are
        /// passed, which moves the eat value to args[5].
        /// </summary>
        internal EatData SendKick(IServer server, IChannel channel, IUser user, IUser fromUser, string kickReason, EatData eatData)
        {
            if (this.OnKick == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnKick.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, channel, user,fromUser, kickReason, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[5];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice with a single kicking user, so the eat value is
        /// args[4].
        /// </summary>
        internal EatData SendUserKick(IServer server, IChannel channel, IUser fromUser, string kickReason, EatData eatData)
        {
            if (this.OnUserKick == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnUserKick.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, channel, fromUser, kickReason, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[4];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice, with the eat value in args[3] after the joining
        /// user.
        /// </summary>
        internal EatData SendJoin(IServer server, IChannel channel, IUser user, EatData eatData)
        {
            if (this.OnJoin == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnJoin.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, channel, user, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[3];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice; only server and channel precede the eat value in
        /// args[2].
        /// </summary>
        internal EatData SendUserJoin(IServer server, IChannel channel, EatData eatData)
        {
            if (this.OnUserJoin == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnUserJoin.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, channel, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[2];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Same accumulation as SendUserNotice for a line of data, with the eat value in args[2];
        /// the data string itself is passed by value, so handlers cannot change it here.
        /// </summary>
        internal EatData GetData(IServer server, string data, EatData eatData)
        {
            if (this.OnGetData == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnGetData.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, data, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[2];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Mirrors GetData for the OnSendData event, with the eat value read back from args[2].
        /// </summary>
        internal EatData SendData(IServer server, string data, EatData eatData)
        {
            if (this.OnSendData == null) return eatData;
            var eatState = (ZensaLix.Plugins.Api.EatData)eatData;
            try
            {
                var delList = this.OnSendData.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { server, data, eatState };
                    del.DynamicInvoke(args);
                    var newEatState = (ZensaLix.Plugins.Api.EatData)args[2];
                    if (eatState < newEatState)
                        eatState = newEatState;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            return (EatData)eatState;
        }

        /// <summary>
        /// Each handler receives a fresh RawDataArgs built from the current bytes, and the Bytes it
        /// leaves are stored back into e, so handlers see earlier handlers' edits in subscription
        /// order; if one throws, later handlers are skipped but bytes already written stay in e.
        /// </summary>
        internal void SendRawLine(object sender, IrcCore.RawDataArgs e)
        {
            if (this.OnRawData == null) return;
            try
            {
                var delList = this.OnRawData.GetInvocationList();
                foreach (var del in delList)
                {
                    var args = new object[] { sender, new RawDataArgs(e.Server.ServerWrapper, e.Bytes) };
                    del.DynamicInvoke(args);
                    e.Bytes = ((RawDataArgs)args[1]).Bytes;
                }
            }
            catch (Exception ex)
            {
                ShowPluginError(ex);
            }
        }

        /// <summary>
        /// command arrives with its leading slash, e.g. "/hello" matches an entry stored as
        /// "hello". Only the first matching entry is tried: if its owning file has no command
        /// handler, the method returns without checking later entries. The handler gets the window,
        /// the command as typed and the argument string.
        /// </summary>
        internal void CallCommand(object window, string command, string args)
        {
            try
            {
                for (var i = 0; i < this.Commands.Count; i++)
                {
                    var plugin = this.Commands[i];
                    if (!Utils.Strings.Compare("/" + plugin.Command, command, true)) continue;
                    if (!this.commandDelegates.ContainsKey(plugin.Filename))
                        return;

                    var del = this.commandDelegates[plugin.Filename];
                    if (del == null)
                        return;

                    del.DynamicInvoke(window, command, args);
                    return;
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
        }

        /// <summary>
        /// Unlike CallCommand, the name is compared without adding a slash, and only the first
        /// matching entry is tried; an owner without an identifier handler gives an empty string.
        /// </summary>
        internal string CallIdentifier(IWindow window, string command, string[] args)
        {
            try
            {
                for (var i = 0; i < this.Commands.Count; i++)
                {
                    var plugin = this.Commands[i];
                    if (!Utils.Strings.Compare(plugin.Command, command, true)) continue;
                    if (!this.identifierDelegates.ContainsKey(plugin.Filename))
                        return string.Empty;

                    var del = this.identifierDelegates[plugin.Filename];
                    if (del == null)
                        return string.Empty;

                    // The fourth slot starts as an empty string and holds the handler's
                    // by-reference result after DynamicInvoke; that value is returned as is.
                    var returnArgs = new object[] { window, command, args, string.Empty };
                    del.DynamicInvoke(returnArgs);
                    return (string)returnArgs[3];
                }
            }
            catch (Exception e)
            {
                ShowPluginError(e);
            }
            // Reached when no entry matches or when a handler threw and the error window was
            // shown.
            return string.Empty;
        }

        /// <summary>
        /// True when any hooked command has this name, compared without a leading slash, whichever
        /// plugin owns it.
        /// </summary>
        internal bool FindCommand(string command)
        {
            for (var i = 0; i < this.Commands.Count; i++)
            {
                if (Utils.Strings.Compare(this.Commands[i].Command, command, true))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Looks the form up by name; an unknown name gives null, which the FormWindow overload
        /// treats as the selected window.
        /// </summary>
        internal static object GetObjectFromWindow(string window)
        {
            return GetObjectFromWindow(WindowControl.GetFormWindow(window));
        }

        internal static object GetObjectFromWindow(FormWindow formWindow)
        {
            // A null form falls back to the selected window, and if that also has no form the
            // result is null.
            if (formWindow == null)
                formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (formWindow == null)
                return null;

            switch (formWindow.WindowType)
            {
                case WindowType.Channel:
                    var channel = WindowControl.GetChannel(formWindow.Name);
                    // A channel window whose channel object is not found still yields a wrapper,
                    // built from the window's server and window name with an empty third argument.
                    if (channel == null)
                        channel = new Channel(formWindow.Server, formWindow.WindowName, string.Empty);
                    return channel.ChannelWrapper;
                case WindowType.Server:
                    return formWindow.Server.ServerWrapper;
                case WindowType.Private:
                case WindowType.Chat:
                    // With a server, the nick is looked up and null is returned when no such user
                    // is found; without a server, a user object is built from the window name
                    // alone.
                    if (formWindow.Server != null)
                        return formWindow.Server.FindUser(formWindow.WindowName)?.UserWrapper;
                    return new ChannelUser(new User(formWindow.WindowName, null), null).UserWrapper;
                case WindowType.Custom:
                    // A new wrapper is created on each call, so two calls for the same window
                    // return different objects.
                    return new CustomWindowWrapper(formWindow);
            }
            // Window types not listed in the switch give null.
            return null;
        }

        internal static void ShowPluginError(Exception e)
        {
            // While an error window is open, later errors are dropped without being shown.
            if (PluginHost.toolWindow != null) return;

            // The assembly is named by appending ".dll" to the exception's Source. Errors raised
            // through DynamicInvoke arrive wrapped in a TargetInvocationException, so when an
            // inner exception exists its source and base exception replace the outer ones.
            var description = string.Format(Language.Plugin0CausedAnError1, e.Source + ".dll", e.GetBaseException());
            if (e.InnerException != null)
                description = string.Format(Language.Plugin0CausedAnError1, e.InnerException.Source + ".dll",
                                            e.InnerException.GetBaseException());

            PluginHost.toolWindow = new ToolWindow(Language.PluginError, description, Options.Options.MainForm);
            // Clearing the field when the window closes lets the next plugin error open a new
            // window.
            PluginHost.toolWindow.Closing += delegate(object sender, System.ComponentModel.CancelEventArgs args)
                                                 {
                                                     PluginHost.toolWindow = null;
                                                 };
            // Shown modeless with the main form as owner, so plugin code that raised the error is
            // not blocked by it.
            PluginHost.toolWindow.Show(Options.Options.MainForm);
        }

        private static string GetWindowFromObject(object window)
        {
            // A null object maps to an empty name, which NotifyUser treats as no window.
            if (window == null)
                return string.Empty;

            // Interfaces are matched by simple name through GetInterface, and IWindow is tested
            // first, so an object implementing several of these interfaces is named by its window
            // name.
            if (window.GetType().GetInterface("IWindow") != null)
            {
                return ((IWindow)window).Name;
            }

            if (window.GetType().GetInterface("IChannel") != null)
            {
                var channel = (IChannel)window;
                // For example, channel "#c" on server "net" becomes "#c¦net", the form used by
                // NotifyUser(IChannel).
                return channel.Name + "¦" + channel.Server.Name;
            }

            if (window.GetType().GetInterface("IUser") != null)
            {
                var user = (IUser)window;
                // A user without a window gives an empty name, the same result as an unrecognised
                // type.
                return user.Window != null ? "\x02" + user.Nick + "¦" + user.Window.Server.Name : string.Empty;
            }

            if (window.GetType().GetInterface("IServer") != null)
            {
                return ((IServer)window).Name;
            }

            if (window.GetType().GetInterface("ICustomWindow") != null)
            {
                return ((ICustomWindow)window).Name;
            }

            // Any other type, including plain strings, gives an empty name.
            return string.Empty;
        }
    }
}
