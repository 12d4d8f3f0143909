/*
 * Runs the client's scripting engine. Static registries hold loaded scripts, aliases, event
 * handlers, dialogs and global variables, and the methods here send client events to the handlers
 * that match. Each event entry point (signal, exit, options, mouse, custom event, client text)
 * filters handlers by trigger parameters, group state and access level. It then hands each match
 * to OnEvent, which fills a fresh Script's context and runs ExecuteScript, then runs queued
 * aliases, flushes socket writes and shows errors. ExecuteScript walks token lists with
 * if/elseif/else/while state and passes each command line to ExecuteAlias. ExecuteAlias strips
 * prefixes and routes the line to a user alias, a plugin command or a built-in command, and OnMenu
 * builds popup menus from menu scripts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Commands;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.Options;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using MenuContext = ZensaLix.Plugins.ApiV2.Enumerators.MenuContext;

namespace ZensaLix.IRC.Scripting
{
    /// <summary>
    /// Every member is static, so the registries, flags and counters below are shared by every
    /// script run and every event dispatch in the process.
    /// </summary>
    internal static class Scripting
    {
        /// <summary>
        /// Raw contents kept per name for loaded scripts, aliases and other files; the
        /// OrdinalIgnoreCase comparer means two names that differ only in letter case share one
        /// entry.
        /// </summary>
        internal static readonly Dictionary<string, byte[]> LoadedScriptsBytes = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, byte[]> LoadedAliasesBytes = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, byte[]> LoadedOtherBytes = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        internal static readonly CsList LoadedScripts = new CsList();
        internal static readonly CsList LoadedAliases = new CsList();
        internal static readonly CsList IgnoredScripts = new CsList();
        /// <summary>
        /// Per-name int arrays for scroll positions, with scripts and aliases kept apart; lookups
        /// ignore letter case.
        /// </summary>
        internal static readonly Dictionary<string, int[]> ScriptsScrollPos = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, int[]> AliasScrollPos = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Global %variables. Keys keep the leading '%', since EvalParameter looks up the trigger
        /// text exactly as given, such as "%count". ExecuteAlias also reads this for the !&amp;
        /// form when the calling script has no local variable of that name.
        /// </summary>
        internal static readonly Dictionary<string, UserVariable> GlobalVariables = new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Handler list scanned in order by the dispatchers below. Each entry's TriggerParams are
        /// read by position: [0] access level (a leading '+' is trimmed for $clevel), [1] event
        /// name, [2] match text and, for CLIENTTEXT, [3] the window spec checked by
        /// Tokens.IsWindowTok.
        /// </summary>
        internal static readonly List<CoreScript> OnEvents = new List<CoreScript>();
        internal static readonly List<CoreScript> OnCtcp = new List<CoreScript>();
        internal static readonly List<CoreScript> OnRaw = new List<CoreScript>();
        /// <summary>
        /// Scanned by ClientMessage ahead of OnEvents, through OnBeforeEvent, whose halt result
        /// decides whether the text is inserted.
        /// </summary>
        internal static readonly List<CoreScript> OnBeforeEvents = new List<CoreScript>();
        /// <summary>
        /// Searched by the FindDialog overloads and FindDialogFile in list order; when several
        /// entries qualify in a pass, the earliest one in the list wins.
        /// </summary>
        internal static readonly List<DialogItem> Dialogs = new List<DialogItem>();
        /// <summary>
        /// Maps a command name, compared without regard to case, to every script that defines it;
        /// FindAlias chooses among the list by calling file, group state and the Local flag.
        /// </summary>
        internal static readonly Dictionary<string, List<CoreScript>>UserCommands = new Dictionary<string, List<CoreScript>>(StringComparer.OrdinalIgnoreCase);
        internal static readonly CsList ScriptCommands = new CsList();
        internal static string ScriptsScrollPosStr = string.Empty;
        internal static string AliasScrollPosStr = string.Empty;
        /// <summary>
        /// Paths under Program.ConfDir, computed once when the class is first used; changing
        /// ConfDir afterwards does not change these values.
        /// </summary>
        internal static string VarFile = Files.Combine(Program.ConfDir, "vars.ini");
        internal static string UsersFile = Files.Combine(Program.ConfDir, "users.ini");
        internal static string NicklistFile = Files.Combine(Program.ConfDir, "nicklistbuttons.ini");
        internal static string SlapsFile = Files.Combine(Program.ConfDir, "slaps.txt");
        internal static string NowPlayingFile = Files.Combine(Program.ConfDir, "nowplaying.txt");
        internal static string QuitFile = Files.Combine(Program.ConfDir, "quits.txt");
        /// <summary>
        /// All seven menu file fields start as the same menus.ini path, so every menu type shares
        /// one file unless one of these is reassigned.
        /// </summary>
        internal static string StatusMenuFile = Files.Combine(Program.ConfDir, "menus.ini");
        internal static string ChannelMenuFile = Files.Combine(Program.ConfDir, "menus.ini");
        internal static string QueryMenuFile = Files.Combine(Program.ConfDir, "menus.ini");
        internal static string NicklistMenuFile = Files.Combine(Program.ConfDir, "menus.ini");
        internal static string MenubarMenuFile = Files.Combine(Program.ConfDir, "menus.ini");
        internal static string ChannelLinkMenuFile = Files.Combine(Program.ConfDir, "menus.ini");
        internal static string LinkMenuFile = Files.Combine(Program.ConfDir, "menus.ini");
        internal static bool Mscroll;
        internal static bool TextAdded = true;
        internal static bool ParseLine;
        internal static bool UseChar;
        internal static bool UseKeyDown;
        internal static bool UseKeyUp;
        internal static bool DisableScripts;
        /// <summary>
        /// Master switch for script events. When false, the dispatchers here return before scanning
        /// handlers, but the plugin notifications in OnSignal, OnExit and OnOptions are still sent
        /// first.
        /// </summary>
        internal static bool Events = true;
        internal static bool Ctcp = true;
        internal static bool Raw = true;
        /// <summary>
        /// Running event counter. Each dispatch uses EventId != long.MaxValue - 1 ? ++EventId : 0,
        /// so ids start at 1; once the counter reaches long.MaxValue - 1 it stops advancing and 0
        /// is passed instead.
        /// </summary>
        internal static long EventId;

        /// <summary>
        /// A dialog definition: its name, the script file that declared it and its lines. Local
        /// limits the first search pass of FindDialog to the declaring file.
        /// </summary>
        internal struct DialogItem
        {
            internal string Name;
            internal string Filename;
            internal List<string> Lines;
            internal bool Local;
        }

        internal enum CustomEventsEnum
        {
            None, Mouse, SIngleClick, MiddleClick, DoubleClick,
            DoubleMiddleclick, UpClick, UpMiddleClick, RightClick, DoubleRightClick,
            ListBoxClick, Leave, Drop, WheelUp, WheelDown, Resize, Minimize, Maximize, Restore
        }

        /// <summary>
        /// One frame of the alias call chain. ExecuteAlias appends a frame with the alias name,
        /// calling file and line each time it runs a user alias, and copies the list first so each
        /// nested call sees its own chain.
        /// </summary>
        internal struct Calias
        {
            internal string Alias;
            internal string Filename;
            internal int Line;
            internal bool IsId;
            internal bool FromEditbox;
        }

        /// <summary>
        /// Node of the temporary tree OnMenu builds before anything reaches a ToolStrip. SubItems
        /// become the node's DropDownItems in RecursiveAdd. ParentMenuFile and ParentMenuLine
        /// record the menu block that made an item, so duplicate-title merging can skip items from
        /// that same block.
        /// </summary>
        private sealed class MenuItem
        {
            internal ToolStripItem ToolStripItem;
            internal string ParentMenuFile;
            internal int ParentMenuLine;
            internal readonly List<MenuItem> SubItems = new List<MenuItem>();
        }

        /// <summary>
        /// Backing store for ReturnString; ExecuteAlias overwrites it with the result of every user
        /// alias it runs.
        /// </summary>
        private static string returnString;

        /// <summary>
        /// Finds a dialog's lines in three passes: a Local dialog declared in file, then any dialog
        /// declared in file, then the first dialog with that name in any file. local is true only
        /// for a first-pass hit. Example: with a Local "setup" in a.ini and a plain "setup" in
        /// b.ini, a call from b.ini returns b.ini's lines in pass two. A call from c.ini returns
        /// whichever "setup" comes first in Dialogs. Returns null when no name matches.
        /// </summary>
        internal static List<string> FindDialog(string file, string dialog, out bool local)
        {
            local = false;
            for (int i = 0; i < Dialogs.Count; i++)
            {
                DialogItem di = Dialogs[i];
                if (di.Local && di.Filename.Compare(file, true) && di.Name.Compare(dialog, true))
                {
                    local = true;
                    return di.Lines;
                }
            }
            for (int i = 0; i < Dialogs.Count; i++)
            {
                if (Dialogs[i].Filename.Compare(file, true) && Dialogs[i].Name.Compare(dialog, true))
                {
                    return Dialogs[i].Lines;
                }
            }
            for (int i = 0; i < Dialogs.Count; i++)
            {
                if (Dialogs[i].Name.Compare(dialog, true))
                {
                    return Dialogs[i].Lines;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same three passes as FindDialog but returns the file that owns the dialog. The
        /// first two passes return the given file, the third returns the dialog's own Filename, and
        /// the given file comes back again when nothing matches.
        /// </summary>
        internal static string FindDialogFile(string file, string dialog)
        {
            for (int i = 0; i < Dialogs.Count; i++)
            {
                DialogItem di = Dialogs[i];
                if (di.Local && di.Filename.Compare(file, true) && di.Name.Compare(dialog, true))
                {
                    return file;
                }
            }
            for (int i = 0; i < Dialogs.Count; i++)
            {
                if (Dialogs[i].Filename.Compare(file, true) && Dialogs[i].Name.Compare(dialog, true))
                {
                    return file;
                }
            }
            for (int i = 0; i < Dialogs.Count; i++)
            {
                if (Dialogs[i].Name.Compare(dialog, true))
                {
                    return Dialogs[i].Filename;
                }
            }
            return file;
        }

        /// <summary>
        /// Existence test with the same three-pass order. Because the last pass matches on name
        /// alone, the result is true whenever any dialog of that name exists, whatever its file.
        /// </summary>
        internal static bool FindDialog(string file, string dialog)
        {
            for (int i = 0; i < Dialogs.Count; i++)
            {
                DialogItem di = Dialogs[i];
                if (di.Local && di.Filename.Compare(file, true) && di.Name.Compare(dialog, true))
                {
                    return true;
                }
            }
            for (int i = 0; i < Dialogs.Count; i++)
            {
                if (Dialogs[i].Filename.Compare(file, true) && Dialogs[i].Name.Compare(dialog, true))
                {
                    return true;
                }
            }
            for (int i = 0; i < Dialogs.Count; i++)
            {
                if (Dialogs[i].Name.Compare(dialog, true))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For a channel window, returns the Channel the server lists under WindowName. If the
        /// server is missing or does not list the channel, a new Channel with an empty third
        /// argument is built, and it is not added to the server's Channels here. Non-channel
        /// windows and null give null.
        /// </summary>
        internal static Channel FindChannel(FormWindow formWindow)
        {
            if (formWindow != null && formWindow.WindowType == WindowType.Channel)
            {
                if (formWindow.Server != null && formWindow.Server.Channels.ContainsKey(formWindow.WindowName))
                {
                    return formWindow.Server.Channels[formWindow.WindowName];
                }
                return new Channel(formWindow.Server, formWindow.WindowName, string.Empty);
            }
            return null;
        }

        /// <summary>
        /// Returns the first script registered for the name, ignoring groups and file scope. The
        /// loop returns on its first pass, so an empty list behaves like a missing name and gives
        /// null.
        /// </summary>
        internal static CoreScript FindAlias(string alias)
        {
            if (UserCommands.ContainsKey(alias))
            {
                for (int i = 0; i < UserCommands[alias].Count; i++)
                {
                    return UserCommands[alias][i];
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a command name for a call made from path. Pass one prefers a script from that
        /// same file whose group is enabled, local or not; pass two takes the first enabled
        /// non-local script from any file. A Local alias in another file is never returned, and
        /// null lets ExecuteAlias fall through to plugin and built-in commands.
        /// </summary>
        internal static CoreScript FindAlias(string alias, string path)
        {
            if (UserCommands.ContainsKey(alias))
            {
                for (int i = 0; i < UserCommands[alias].Count; i++)
                {
                    CoreScript cs = UserCommands[alias][i];
                    if (Grouping.CheckGroup(cs) && cs.FullPath.Compare(path, true))
                    {
                        return cs;
                    }
                }
                // Second pass: only non-local scripts, so a file's private aliases stay invisible
                // to other files.
                for (int i = 0; i < UserCommands[alias].Count; i++)
                {
                    CoreScript cs = UserCommands[alias][i];
                    if (Grouping.CheckGroup(cs) && !cs.Local)
                    {
                        return cs;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Result of the most recent user alias run through ExecuteAlias; nested calls overwrite
        /// it, so it must be read right after the call of interest.
        /// </summary>
        internal static string ReturnString
        {
            get { return returnString; }
            set { returnString = value; }
        }

        internal static void ShowScriptError(Script script, string error, int line)
        {
            if (line > -1 && script != null && !string.IsNullOrEmpty(Files.ReplacePath(script.File)))
            {
                error = string.Format("{0} (line {1}, {2})", error, line, script.File);
            }
            if (script != null)
            {
                script.Error = true;
                script.ErrorMsg = error;
                Utils.Tools.SDebug(error);
                return;
            }
            // Without a script there is nowhere to store the error, so it is shown at once in the
            // selected window.
            ShowScriptError(error, WindowControl.SelectedWindow);
        }

        /// <summary>
        /// Goes through ClientMessage, so error text is shown like other client text and can fire
        /// CLIENTTEXT handlers.
        /// </summary>
        internal static void ShowScriptError(string error, string window2)
        {
            ClientMessage(error, window2, false, false);
        }

        /// <summary>
        /// Evaluates one trigger parameter for matching. "%name" gives that global variable's
        /// value, or empty when it is unset. Text of the form $(...) is run as identifiers in a
        /// throwaway Script built from the event context. Anything else, such as "#chan" or
        /// "*hello*", comes back unchanged.
        /// </summary>
        internal static string EvalParameter(string text, string path, Channel channel, User user, Server server, string window, string message, string rawMessage, string rawBytes)
        {
            // variables
            if (text.Length > 0 && text[0] == '%')
            {
                // An unset variable yields empty text, which then becomes the match key.
                if (!GlobalVariables.ContainsKey(text))
                    return string.Empty;
                return GlobalVariables[text].Val;
            }
            // identifiers $(xxx)
            if (text.Length <= 2 || text[0] != '$' || text[1] != '(' || text[text.Length - 1] != ')')
                return text;
            // The throwaway Script wraps a new CoreScript made from path, giving identifier
            // evaluation the handler's file and the event's channel, user, server and window.
            Script script = new Script(new CoreScript(path))
                                {Channel = channel, User = user, Server = server, Window = window};
            // Message and RawMessage drop empty entries while the x arrays keep them. For example,
            // "a  b" gives Message [a, b] but Messagex [a, , b], so the two views differ whenever
            // the text has repeated spaces.
            script.Message = message.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            script.RawMessage = rawMessage.Split(new [] { " " }, StringSplitOptions.RemoveEmptyEntries);
            script.Messagex = message.Split(' ');
            script.RawMessagex = rawMessage.Split(' ');
            script.RawBytes = rawBytes.Split(' ');
            script.ParmMessagex = message.Split(' ');
            List<StringToken> identList = MetaIdentifiers.ParseIdentifiers(text, false, false, null, 1, false);
            // Evaluated only when the text parses to exactly one token that is a user variable or
            // a block; any other shape, such as two identifiers side by side, returns the raw
            // text.
            if (identList.Count == 1 && (identList[0].TokenIdent == Parser.TokenIdent.UserVariable || identList[0].TokenIdent == Parser.TokenIdent.Block))
            {
                return MetaIdentifiers.ExecuteIdentifiers(script, 1, identList, false);
            }
            return text;
        }

        /// <summary>
        /// Polls Ctrl+Break (Keys.Cancel) with GetAsyncKeyState. ExecuteScript calls this before
        /// each while condition, so a loop can be stopped from the keyboard. On a stop it sets
        /// Exit, records the error and returns true.
        /// </summary>
        internal static bool DoBreak(Script script, int line)
        {
            int keyState = NativeMethods.GetAsyncKeyState((int)Keys.Cancel);
            if ((keyState & 0x8000) != 0) // ctrl-break is pressed?
            {
                Utils.Tools.SDebug("Break: " + keyState + " & 0x8000 = " + (keyState & 0x8000));
                uint processId;
                NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), out processId);
                // The key state is global to the desktop, so it only counts when the foreground
                // window belongs to this process; a break pressed in another program is ignored
                // here.
                if (MainForm.ProcessId == processId)
                {
                    // The ctrl-break is pressed and we have focus
                    if (script != null)
                        script.Exit = true;
                    ShowScriptError(script, "Break: command halted", line);
                    return true;
                }
                // Detect when the main window is not responding and the desktop window manager has focus
                try
                {
                    if (NativeMethods.IsHungAppWindow(Options.Options.MainForm.Handle))
                    {
                        // GetProcessById and MainModule can throw, for example when the process
                        // has exited or its modules cannot be read. The empty catch turns any such
                        // failure into no break.
                        Process currentProc = Process.GetProcessById((int)processId);
                        // The foreground process must be dwm.exe and its main window title must
                        // start with the main form's text, which is how the system's replacement
                        // window for a hung form shows up.
                        if (currentProc != null && currentProc.MainModule.FileName.EndsWith("dwm.exe", StringComparison.OrdinalIgnoreCase) && currentProc.MainWindowTitle.StartsWith(Options.Options.MainForm.Text, StringComparison.OrdinalIgnoreCase))
                        {
                            if (script != null)
                                script.Exit = true;
                            ShowScriptError(script, "Break: command halted", line);
                            return true;
                        }
                    }
                }
                catch { }
            }
            // No break when the key is up, or when it is down but neither focus test passes.
            return false;
        }

        /// <summary>
        /// Shorthand for events with no nicks and no mouse data; the -1 values go unused because
        /// setmouse is false.
        /// </summary>
        internal static void OnMouse(CustomEventsEnum eventsEnum, FormWindow formWindow)
        {
            OnMouse(eventsEnum, formWindow, string.Empty, false, false, -1, -1, -1);
        }

        /// <summary>
        /// Runs every custom menu-event handler registered for eventsEnum whose group is enabled
        /// and whose name matches the window name. Each handler gets a fresh Script, the same
        /// variables dictionary, and the nicks as its message arrays.
        /// </summary>
        internal static void OnMouse(CustomEventsEnum eventsEnum, FormWindow formWindow, string nicks, bool nicklist, bool setmouse, int x, int y, int keys)
        {
            // Nothing runs when events are off, there is no window, or no handler list exists for
            // this event kind.
            if (!Events || formWindow == null || !Menus.CustomEvents.ContainsKey(eventsEnum))
                return;
            string eventCode = string.Empty;
            // Splitting an empty string yields one empty element, so for ListBoxClick an empty
            // nicks argument hits the early return below.
            string[] nicksArray = nicks.Split(' ');
            switch (eventsEnum)
            {
                case CustomEventsEnum.Mouse:
                    eventCode = "mouse";
                    break;
                case CustomEventsEnum.SIngleClick:
                    eventCode = "sclick";
                    break;
                case CustomEventsEnum.MiddleClick:
                    eventCode = "mclick";
                    break;
                case CustomEventsEnum.DoubleClick:
                    eventCode = "dclick";
                    break;
                case CustomEventsEnum.DoubleMiddleclick:
                    eventCode = "dmclick";
                    break;
                case CustomEventsEnum.UpClick:
                    eventCode = "uclick";
                    break;
                case CustomEventsEnum.RightClick:
                    eventCode = "rclick";
                    break;
                case CustomEventsEnum.DoubleRightClick:
                    eventCode = "drclick";
                    break;
                case CustomEventsEnum.ListBoxClick:
                    eventCode = "lbclick";
                    if (nicksArray.Length < 1 || string.IsNullOrEmpty(nicksArray[0]))
                        return;
                    break;
                case CustomEventsEnum.Leave:
                    eventCode = "leave";
                    break;
                case CustomEventsEnum.Drop:
                    eventCode = "drop";
                    break;
                case CustomEventsEnum.WheelUp:
                    eventCode = "mouse.wheelup";
                    break;
                case CustomEventsEnum.WheelDown:
                    eventCode = "mouse.wheeldown";
                    break;
                case CustomEventsEnum.Resize:
                    eventCode = "win.resize";
                    break;
                case CustomEventsEnum.Minimize:
                    eventCode = "win.minimize";
                    break;
                case CustomEventsEnum.Maximize:
                    eventCode = "win.maximize";
                    break;
                case CustomEventsEnum.Restore:
                    eventCode = "win.restore";
                    break;
            }
            // Built once and passed to every matching handler, so a variable that one handler's
            // run adds or changes here is visible to the next; OnEvent itself replaces $mouse.key
            // on each run.
            Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"$menu", formWindow.Name},
                {"$menutype", "custom"},
                {"$menucontext", "window"}
            };
            // $forcedmouse.key tells OnEvent to keep the supplied $mouse.key instead of replacing
            // it with the live button state.
            if (setmouse)
            {
                variables.Add("$mouse.x", x.ToString());
                variables.Add("$mouse.y", y.ToString());
                variables.Add("$mouse.key", keys.ToString());
                variables.Add("$forcedmouse.key", keys.ToString());
            }
            if (nicklist)
            {
                variables.Add("$mouse.lb", "$true");
            }
            for (int i = 0; i < Menus.CustomEvents[eventsEnum].Count; i++)
            {
                Menus.MenuStruct ms = Menus.CustomEvents[eventsEnum][i];
                // ms.Name is tested against the window name through IsMatch, so one handler entry
                // can cover more than one window.
                if (ms.Name.IsMatch(formWindow.Name) && Grouping.CheckGroup(ms.Value))
                {
                    Script cloneScript = new Script(ms.Value);
                    // Passes nicksArray as Message, Messagex and ParmMessagex with empty raw
                    // arrays. doRunAfter is true, so queued aliases, socket writes and errors are
                    // handled after each handler.
                    OnEvent(cloneScript, eventCode, EventId != long.MaxValue - 1 ? ++EventId : 0, string.Empty, null, null,
                            formWindow.Server, formWindow.Name,
                            nicksArray,
                            new string[0], nicksArray, new string[0], new string[0], nicksArray, variables,
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new List<string>(), new List<Calias>(), new List<ModesStruct>(),
                            null, null, false, true, string.Empty, false, string.Empty);
                }
            }
        }

        /// <summary>
        /// Dispatches a named signal. v2 plugins see it first, and EatAll stops scripts. Otherwise
        /// each SIGNAL handler whose evaluated match text matches name runs with text as its
        /// message. Returns true if a plugin ate the signal, events are off, or at least one
        /// handler ran.
        /// </summary>
        internal static bool OnSignal(string name, string text, Dictionary<string, UserVariable> binaryVariables)
        {
            FormWindow formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (PluginHostv2.SendSignal(name, text, EatData.EatNone) == EatData.EatAll)
                return true;
            if (!Events)
                return true;
            // Access levels are checked against the user's own mask, nick!*@*, built from the
            // selected window's server nick, or QuickConnect.Nick when there is no server. For
            // example, nick Bob gives Bob!*@*.
            string wildMask = (formWindow != null && formWindow.Server != null ? formWindow.Server.Nick : QuickConnect.Nick) + "!*@*";
            bool halt = false;
            for (int i = 0; i < OnEvents.Count; i++)
            {
                CoreScript cs = OnEvents[i];
                string accessLevelReturn;
                // Entries with no TriggerParams are skipped. The event name test comes before the
                // group and access checks, and the access check also fills accessLevelReturn for
                // $ulevel.
                if (cs.TriggerParams != null && cs.TriggerParams[1].Compare("SIGNAL", true) && Grouping.CheckGroup(cs) &&
                    Classes.UserAccessLevels.CheckAccessLevel(cs.TriggerParams[0], wildMask, out accessLevelReturn))
                {
                    string matchKey = EvalParameter(cs.TriggerParams[2], cs.FullPath, null, null,
                        formWindow != null ? formWindow.Server : null,
                        formWindow != null ? formWindow.Name : string.Empty, text, string.Empty, string.Empty);
                    // The match key is used as a regular expression when the handler is flagged
                    // Regex, otherwise through MetaRegexExt's other constructor mode; a pattern
                    // that is not valid just skips the handler.
                    MetaRegexExt regEx = cs.Regex ? new MetaRegexExt(matchKey) : new MetaRegexExt(matchKey, true);
                    // The shared Classes.RegularExp.MetaRegexExt is overwritten for every Regex
                    // handler tested, before it is known whether the handler matches, so it holds
                    // the last one tested.
                    if (cs.Regex) Classes.RegularExp.MetaRegexExt = regEx;
                    if (regEx.ValidRegex && regEx.Matches(name).Count != 0)
                    {
                        // halt only records that some handler ran; it does not depend on whether
                        // that handler halted.
                        halt = true;
                        Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            {"$signal", name},
                            {"$ulevel", accessLevelReturn},
                            {"$clevel", cs.TriggerParams[0].TrimStart('+')},
                            {"$matchkey", matchKey}
                        };
                        OnEvent(new Script(cs), "SIGNAL", EventId != long.MaxValue - 1 ? ++EventId : 0, string.Empty, null,
                                null, formWindow != null ? formWindow.Server : null, formWindow != null ? formWindow.Name : string.Empty,
                                text.Split(' '), new string[0], text.Split(' '), new string[0], new string[0],
                                text.Split(' '), variables,
                                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), binaryVariables,
                                new List<string>(), new List<Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                    }
                }
            }
            return halt;
        }

        /// <summary>
        /// Notifies v2 plugins that the application is closing even when script events are off. It
        /// then runs every EXIT handler in an enabled group whose access level passes, with empty
        /// message arrays.
        /// </summary>
        internal static void OnExit()
        {
            PluginHostv2.SendApplicationClosing();
            if (!Events)
                return;
            FormWindow formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            string wildMask = (formWindow != null && formWindow.Server != null ? formWindow.Server.Nick : QuickConnect.Nick) + "!*@*";
            for (int i = 0; i < OnEvents.Count; i++)
            {
                CoreScript cs = OnEvents[i];
                string accessLevelReturn;
                if (cs.TriggerParams != null && cs.TriggerParams[1].Compare("EXIT", true) && Grouping.CheckGroup(cs) &&
                    Classes.UserAccessLevels.CheckAccessLevel(cs.TriggerParams[0], wildMask, out accessLevelReturn))
                {
                    Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$ulevel", accessLevelReturn},
                        {"$clevel", cs.TriggerParams[0].TrimStart('+')}
                    };
                    OnEvent(new Script(cs), "EXIT", EventId != long.MaxValue - 1 ? ++EventId : 0, string.Empty, null, null,
                            formWindow != null ? formWindow.Server : null, formWindow != null ? formWindow.Name : string.Empty,
                            new string[0], new string[0], new string[0], new string[0], new string[0], new string[0],
                            variables, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new List<string>(), new List<Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                }
            }
        }

        /// <summary>
        /// Both plugin hosts hear about the options change before script events are considered.
        /// </summary>
        internal static void OnOptions()
        {
            PluginHostv2.SendOptionsChanged();
            PluginHost.SendOptionsChanged();
            if (!Events)
                return;
            FormWindow formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            string wildMask = (formWindow != null && formWindow.Server != null ? formWindow.Server.Nick : QuickConnect.Nick) + "!*@*";
            for (int i = 0; i < OnEvents.Count; i++)
            {
                CoreScript cs = OnEvents[i];
                string accessLevelReturn;
                if (cs.TriggerParams != null && cs.TriggerParams[1].Compare("OPTIONS", true) && Grouping.CheckGroup(cs) &&
                    Classes.UserAccessLevels.CheckAccessLevel(cs.TriggerParams[0], wildMask, out accessLevelReturn))
                {
                    Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$ulevel", accessLevelReturn},
                        {"$clevel", cs.TriggerParams[0].TrimStart('+')}
                    };
                    // OPTIONS handlers run with no server and with the selected window's name as
                    // their window, unlike the other dispatchers, which use the looked-up
                    // FormWindow.
                    OnEvent(new Script(cs), "OPTIONS", EventId != long.MaxValue - 1 ? ++EventId : 0, string.Empty, null, null, null,
                            WindowControl.SelectedWindow, new string[0], new string[0], new string[0], new string[0], new string[0], new string[0],
                            variables, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new List<string>(), new List<Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                }
            }
        }

        /// <summary>
        /// Evaluates text as identifiers with nick as the message, then runs the result as a
        /// command in the window. The Script wraps an empty-path CoreScript, and the user comes
        /// from the server's user list only when nick is a known key, otherwise it is null.
        /// </summary>
        internal static void ClickEvent(string text, string nick, FormWindow formWindow)
        {
            Script script = new Script(new CoreScript(string.Empty));
            script.User = formWindow != null && formWindow.Server != null && formWindow.Server.Users.ContainsKey(nick)
                              ? formWindow.Server.Users[nick]
                              : null;
            script.Channel = FindChannel(formWindow);
            script.Server = formWindow != null ? formWindow.Server : null;
            script.Window = formWindow != null ? formWindow.Name : string.Empty;
            script.Message = nick.Split(' ');
            script.Messagex = nick.Split(' ');
            script.ParmMessagex = nick.Split(' ');
            List<StringToken> identList = MetaIdentifiers.ParseIdentifiers(text, false, false, null, 1, false);
            // No script is passed and fromEditbox, cmdBox and notTrim are false, so ExecuteAlias
            // treats this as a top-level command and OnEvent drains queued aliases afterwards.
            ExecuteAlias(MetaIdentifiers.ExecuteIdentifiers(script, 1, identList, false).Trim(' '),
                                              formWindow != null ? formWindow.Name : string.Empty, null, 0, false, false, false);
        }

        /// <summary>
        /// Runs handlers for a custom event code, limited to those declared in file (FullPath must
        /// match), so a script can raise its own events without triggering same-named handlers in
        /// other scripts.
        /// </summary>
        internal static void OnCustomEvent(string file, string eventCode)
        {
            if (!Events)
                return;
            FormWindow formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            string wildMask = (formWindow != null && formWindow.Server != null ? formWindow.Server.Nick : QuickConnect.Nick) + "!*@*";
            for (int i = 0; i < OnEvents.Count; i++)
            {
                CoreScript cs = OnEvents[i];
                string accessLevelReturn;
                if (cs.TriggerParams != null && cs.TriggerParams[1].Compare(eventCode, true) && Grouping.CheckGroup(cs) &&
                    Classes.UserAccessLevels.CheckAccessLevel(cs.TriggerParams[0], wildMask, out accessLevelReturn) && cs.FullPath.Compare(file, true))
                {
                    Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$ulevel", accessLevelReturn},
                        {"$clevel", cs.TriggerParams[0].TrimStart('+')}
                    };
                    OnEvent(new Script(cs), eventCode, EventId != long.MaxValue - 1 ? ++EventId : 0, string.Empty, null, null,
                            formWindow != null ? formWindow.Server : null, formWindow != null ? formWindow.Name : string.Empty,
                            new string[0], new string[0], new string[0], new string[0], new string[0], new string[0],
                            variables, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new List<string>(), new List<Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                }
            }
        }

        /// <summary>
        /// Shows client text in a window and fires CLIENTTEXT handlers. A before-handler can eat
        /// the text so it is not inserted; regular handlers still run and see $halted. quiet
        /// suppresses everything, handlers included. nick and hide are handed to Messages.Insert
        /// as the line's nick and its hide flag.
        /// </summary>
        internal static void ClientMessage(string text, string window2, bool highlight = false, bool quiet = false, string nick = null, bool hide = false)
        {
            if (quiet) return;
            // if window doesn't exist, send to last active
            if (string.IsNullOrEmpty(window2))
            {
                window2 = WindowControl.SelectedWindow;
            }
            // server ends up holding a name for WindowControl.FindTargetWindow. Custom, notify,
            // panel and tool windows supply their server's Name when they have a server; other
            // windows supply their own Name.
            string server = string.Empty;
            FormWindow formWindow = WindowControl.GetFormWindow(window2);
            if (formWindow != null)
            {
                if (formWindow.WindowType == WindowType.Custom ||
                    formWindow.WindowType == WindowType.Notify ||
                    formWindow.WindowType == WindowType.Panel ||
                    formWindow.WindowType == WindowType.Tool)
                {
                    if (formWindow.Server != null) server = formWindow.Server.Name;
                }
                else
                {
                    server = formWindow.Name;
                }
            }
            // Fallback is the first console window in WindowControl.Windows order.
            if (string.IsNullOrEmpty(server))
            {
                foreach (FormWindow window in WindowControl.Windows)
                {
                    if (window.WindowType == WindowType.Console)
                    {
                        server = window.Name;
                        break;
                    }
                }
            }

            // target window doesnt exist, no need to continue
            string target = WindowControl.FindTargetWindow(server);
            // From here formWindow refers to the resolved target, which may differ from the window
            // first looked up.
            formWindow = WindowControl.GetFormWindow(target);
            if (formWindow == null)
            {
                return;
            }

            // ret changes from EatNone to EatText the first time a before-handler halts and never
            // changes back, so every later handler in both loops sees the text as eaten.
            var ret = EatData.EatNone;
            Channel channel = FindChannel(formWindow);
            // A user is attached only when the target window's name is a known user on its server,
            // as for a query window.
            User user = formWindow.Server != null && formWindow.Server.Users.ContainsKey(formWindow.WindowName)
                            ? formWindow.Server.Users[formWindow.WindowName]
                            : null;
            Server servern = formWindow.Server;
            string wildMask = (formWindow.Server != null ? formWindow.Server.Nick : QuickConnect.Nick) + "!*@*";
            // lastAlias holds the file of the last handler that ran, and a handler from that same
            // file is skipped. So consecutive list entries from one script fire at most once per
            // message. It is reset before the second loop.
            string lastAlias = string.Empty;
            if (Events)
            {
                for (int i = 0; i < OnBeforeEvents.Count; i++)
                {
                    CoreScript cs = OnBeforeEvents[i];
                    string accessLevelReturn;
                    if (!lastAlias.Compare(cs.FullPath, true) && cs.TriggerParams != null && cs.TriggerParams[1].Compare("CLIENTTEXT", true) && Grouping.CheckGroup(cs) &&
                        Classes.UserAccessLevels.CheckAccessLevel(cs.TriggerParams[0], wildMask, out accessLevelReturn))
                    {
                        // Handlers marked NotHalted are passed over once the text has been eaten.
                        if (cs.NotHalted && ret != EatData.EatNone) continue;
                        // Both the match key and the window spec are evaluated with text as the
                        // message, so $(...) parameters can depend on the line itself.
                        string matchKey = EvalParameter(cs.TriggerParams[2], cs.FullPath, channel, user, servern, formWindow.Name, text, string.Empty, string.Empty);
                        MetaRegexExt regEx = cs.Regex ? new MetaRegexExt(matchKey) : new MetaRegexExt(matchKey, true);
                        if (cs.Regex) Classes.RegularExp.MetaRegexExt = regEx;

                        if (!regEx.ValidRegex || regEx.Matches(text).Count == 0)
                            continue;

                        string value = EvalParameter(cs.TriggerParams[3], cs.FullPath, channel, user, servern, formWindow.Name, text, string.Empty, string.Empty);
                        string matchedWindow;
                        // The fourth trigger parameter restricts which windows fire the handler; a
                        // mismatch skips it without updating lastAlias.
                        if (!Classes.Tokens.IsWindowTok(formWindow.WindowType, formWindow.WindowName, value, out matchedWindow))
                            continue;

                        lastAlias = cs.FullPath;
                        Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            {"$halted", ret != EatData.EatNone ? "$true" : "$false"},
                            {"$ulevel", accessLevelReturn},
                            {"$clevel", cs.TriggerParams[0].TrimStart('+')},
                            {"$matchkey", matchKey}
                        };
                        // The last argument says whether the text is already eaten; OnBeforeEvent
                        // returns that value, or true if this handler halted.
                        bool ev = OnBeforeEvent(new Script(cs),
                                    "CLIENTTEXT", user, channel, servern, formWindow.Name,
                                    text.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                    new string[0],
                                    text.Split(' '),
                                    new string[0], new string[0],
                                    text.Split(' '),
                                    variables,
                            new List<ModesStruct>(), ret != EatData.EatNone);
                        // Only the first halt changes ret; later halts leave it as EatText.
                        if (ret == EatData.EatNone && ev)
                        {
                            ret = EatData.EatText;
                        }
                    }
                }
            }
            // Insertion happens between the two loops, so regular handlers run after the text is
            // already in the window, or after it was suppressed.
            if (ret == EatData.EatNone) Messages.Insert(nick, string.Empty, string.Empty, text, formWindow.Name,
                                                                  highlight ? MessageType.Event | MessageType.Highlight : MessageType.Event, -1, DateTime.UtcNow, EventName.Normal, hide);
            // With events off, the text has still been inserted above; only the regular handlers
            // are skipped.
            if (!Events)
                return;
            lastAlias = string.Empty;
            for (int i = 0; i < OnEvents.Count; i++)
            {
                CoreScript cs = OnEvents[i];
                string accessLevelReturn;
                if (!lastAlias.Compare(cs.FullPath, true) && cs.TriggerParams != null && cs.TriggerParams[1].Compare("CLIENTTEXT", true) && Grouping.CheckGroup(cs) &&
                    Classes.UserAccessLevels.CheckAccessLevel(cs.TriggerParams[0], wildMask, out accessLevelReturn))
                {
                    if (cs.NotHalted && ret != EatData.EatNone) continue;
                    string matchKey = EvalParameter(cs.TriggerParams[2], cs.FullPath, channel, user, servern, formWindow.Name, text, string.Empty, string.Empty);
                    MetaRegexExt regEx = cs.Regex ? new MetaRegexExt(matchKey) : new MetaRegexExt(matchKey, true);
                    if (cs.Regex) Classes.RegularExp.MetaRegexExt = regEx;

                    if (!regEx.ValidRegex || regEx.Matches(text).Count == 0)
                        continue;

                    string value = EvalParameter(cs.TriggerParams[3], cs.FullPath, channel, user, servern, formWindow.Name, text, string.Empty, string.Empty);
                    string matchedWindow;
                    if (!Classes.Tokens.IsWindowTok(formWindow.WindowType, formWindow.WindowName, value, out matchedWindow))
                        continue;

                    lastAlias = cs.FullPath;
                    Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$halted", ret != EatData.EatNone ? "$true" : "$false"},
                        {"$ulevel", accessLevelReturn},
                        {"$clevel", cs.TriggerParams[0].TrimStart('+')},
                        {"$matchkey", matchKey}
                    };
                    // Unlike the before-pass, each regular handler is given its own EventId here
                    // and runs through OnEvent with doRunAfter true.
                    OnEvent(new Script(cs), "CLIENTTEXT", EventId != long.MaxValue - 1 ? ++EventId : 0, string.Empty, user, channel, servern,
                            formWindow.Name, text.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), new string[0], text.Split(' '), new string[0],
                            new string[0], text.Split(' '),
                            variables,
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new List<string>(), new List<Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                }
            }
        }

        /// <summary>
        /// Runs one before-event handler to completion, including its queued aliases, socket flush
        /// and error display, and reports whether the text is eaten. The result is current when the
        /// handler did not halt, otherwise true, so a halt can only turn the running result on.
        /// </summary>
        internal static bool OnBeforeEvent(Script script, string eventCode, User user, Channel channel, Server server, string window,
             string[] message, string[] rawMessage, string[] messagex, string[] rawMessagex, string[] rawBytes, string[] parmMessagex, Dictionary<string, string> variables, List<ModesStruct> modesStructs,
            bool current)
        {
            script.EventCode = eventCode;
            // Takes its own EventId from the counter rather than receiving one, unlike OnEvent.
            script.EventId = EventId != long.MaxValue - 1 ? ++EventId : 0;
            script.User = user;
            script.Channel = channel;
            script.Server = server;
            script.OrgServer = server;
            script.Window = window;
            script.Message = message;
            script.RawMessage = rawMessage;
            script.Messagex = messagex;
            script.RawMessagex = rawMessagex;
            script.RawBytes = rawBytes;
            script.ParmMessagex = parmMessagex;
            script.Variables = variables;
            script.ModeStructs = modesStructs;

            // RunAfter is not assigned here, so the aliases run below are whatever the Script's
            // own RunAfter list holds after the run.
            ExecuteScript(script, 0, 0);
            for (int i = 0; i < script.RunAfter.Count; i++)
            {
                ExecuteAlias(script.RunAfter[i], script.Window, null, 0, false, false, false);
            }
            // Socket writes for the handler's window are flushed only after the handler and its
            // queued aliases have run.
            Classes.Sockets.SockWrite(script.Window);
            if (!string.IsNullOrEmpty(script.ErrorMsg))
            {
                ShowScriptError(script.ErrorMsg, script.Window);
            }
            // HaltDef counts as a halt here just as Halt does.
            if (script.Halt || script.HaltDef)
            {
                current = true;
            }
            return current;
        }

        // Events that allow Returns
        internal static string OnTextEvent(Script script, string eventCode, User user, Channel channel, Server server, string window,
            string[] message, string[] rawMessage, string[] messagex, string[] rawMessagex, string[] rawBytes, string[] ParmMessagex, Dictionary<string, string> variables,
            Dictionary<string, UserVariable> userVariables)
        {
            // Sets the same context as OnEvent but only runs the script. No queued aliases, socket
            // flush, error display or $mouse.key refresh happen here, and the script's return
            // value is handed back.
            script.Variables = variables;
            script.UserVariables = userVariables;
            script.Message = message;
            script.RawMessage = rawMessage;
            script.Messagex = messagex;
            script.RawMessagex = rawMessagex;
            script.RawBytes = rawBytes;
            script.ParmMessagex = ParmMessagex;

            script.User = user;
            script.Channel = channel;
            script.OrgServer = server;
            script.Server = server;
            script.EventCode = eventCode;
            script.EventId = EventId != long.MaxValue - 1 ? ++EventId : 0;
            script.Window = window;

            return ExecuteScript(script, 0, 0);
        }

        /// <summary>
        /// Central runner for one handler. It copies the whole context onto script, refreshes
        /// $mouse.key and runs the top-level token list from its start. When doRunAfter is true it
        /// then runs queued aliases, flushes socket writes for the window and shows any error.
        /// Nested calls from ExecuteAlias and ExecuteScript pass doRunAfter false and share the
        /// caller's RunAfter list, so only the outermost run drains it.
        /// </summary>
        internal static string OnEvent(Script script, string eventCode, long eventId, string alias, User user, Channel channel, Server server, string window,
            string[] message, string[] rawMessage, string[] messagex, string[] rawMessagex, string[] rawBytes, string[] parmMessagex,
            Dictionary<string, string> variables, Dictionary<string, UserVariable> localVariables, Dictionary<string, UserVariable> binaryVariables,
            List<string> runAfter, List<Calias> calias, List<ModesStruct> modesStructs, Sock sock = null, Classes.DnsUtils.DnsStruct dns = null, bool blockDebug = false, bool doRunAfter = true,
            string errorMsg = "", bool isid = false, string prop = "")
        {
            script.EventCode = eventCode;
            script.EventId = eventId;
            script.Alias = alias;
            script.User = user;
            script.Channel = channel;
            script.Server = server;
            script.OrgServer = server;
            script.Window = window;
            script.Message = message;
            script.RawMessage = rawMessage;
            script.Messagex = messagex;
            script.RawMessagex = rawMessagex;
            script.RawBytes = rawBytes;
            script.ParmMessagex = parmMessagex;
            script.Variables = variables;
            script.UserVariables = localVariables;
            script.BinaryVariables = binaryVariables;
            script.RunAfter = runAfter;
            script.Calias = calias;
            script.ModeStructs = modesStructs;
            script.Socket = sock;
            script.Dns = dns;
            script.BlockDebug = blockDebug;
            script.ErrorMsg = errorMsg;
            script.Isid = isid;
            script.Prop = prop;

            // Unless a caller forced a value, $mouse.key is replaced with
            // Identifiers.GetButtonState() just before the run. This changes the variables
            // dictionary passed in, which callers may share between runs.
            if (doRunAfter && script.Variables != null && !script.Variables.ContainsKey("$forcedmouse.key"))
            {
                if (script.Variables.ContainsKey("$mouse.key"))
                {
                    script.Variables.Remove("$mouse.key");
                }
                script.Variables.Add("$mouse.key", Identifiers.GetButtonState());
            }

            // index 0 and subindex 0 start at the first token of the top-level list.
            string retVal = ExecuteScript(script, 0, 0);

            // Nested runs skip this block; their queued aliases wait in the shared RunAfter list
            // for the outermost run.
            if (doRunAfter)
            {
                for (int i = 0; i < script.RunAfter.Count; i++)
                {
                    ExecuteAlias(script.RunAfter[i], script.Window, null, 0, false, false, false);
                }
                Classes.Sockets.SockWrite(script.Window);
                if (!string.IsNullOrEmpty(script.ErrorMsg))
                {
                    ShowScriptError(script.ErrorMsg, script.Window);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Builds a popup menu from menu scripts. Each pair in menus holds a root script, whose run
        /// produces the title, and an optional command script handed to the new item. Leading dots
        /// in a title set its depth, entries from a different menu block restart at the top, and
        /// title-only items that match an existing top item from another block are merged into it.
        /// The tree is then flattened into orgToolStripItemCollection and offered to both plugin
        /// hosts. The result is true unless a v2 plugin eats the menu.
        /// </summary>
        internal static bool OnMenu(List<KeyValuePair<CoreScript, CoreScript>> menus, User user, Channel channel, Server server, ToolStripItemCollection orgToolStripItemCollection,
            string[] message, Dictionary<string, string> variables,
            string window, OnMenuType menuType, OnMenuContext menuContext, bool customNicklist)
        {
            // A null list adds nothing, tells no plugin host, and reports the menu as not eaten.
            if (menus == null)
                return true;
            MenuItem rootMenuItem = new MenuItem();
            MenuItem parentMenuItem = rootMenuItem;
            string lastAlias = string.Empty;
            // lastAlias and lastParent identify the current menu block by file and ParentMenu
            // value; first is true until the block's first non-tool entry has been placed.
            int lastParent = 0;
            bool first = true;
            for (int i = 0; i < menus.Count; i++)
            {
                MenuItem childMenuItem;
                CoreScript rootCs = menus[i].Key;
                // A change of file or ParentMenu starts a new block, whose entries attach at the
                // top level until dots nest them.
                if (!lastAlias.Compare(rootCs.FullPath, true) || rootCs.ParentMenu != lastParent)
                {
                    first = true;
                    childMenuItem = rootMenuItem;
                    parentMenuItem = rootMenuItem;
                    lastAlias = rootCs.FullPath;
                    lastParent = rootCs.ParentMenu;
                }
                else
                {
                    // Same block: continue under the current parent item.
                    childMenuItem = parentMenuItem;
                }
                Script scriptRoot = new Script(rootCs);
                // Entries in a disabled group add nothing and do not move the current parent.
                if (Grouping.CheckGroup(scriptRoot.CoreScript))
                {
                    foreach (string variablesKey in variables.Keys)
                    {
                        scriptRoot.Variables.Add(variablesKey, variables[variablesKey]);
                    }
                    // For custom nick lists the whole selection becomes one element, so the title
                    // script's $1 is the full joined text; the command script below still gets the
                    // original array.
                    if (customNicklist)
                    {
                        scriptRoot.Message = new[] { string.Join(" ", message) };
                        scriptRoot.Messagex = new[] { string.Join(" ", message) };
                        scriptRoot.ParmMessagex = new[] { string.Join(" ", message) };
                    }
                    else
                    {
                        scriptRoot.Message = message;
                        scriptRoot.Messagex = message;
                        scriptRoot.ParmMessagex = message;
                    }
                    scriptRoot.User = user;
                    scriptRoot.Channel = channel;
                    scriptRoot.OrgServer = server;
                    scriptRoot.Server = server;
                    scriptRoot.Window = window;
                    // sub item
                    CoreScript subCs = menus[i].Value;
                    Script subScript = null;
                    // The command script gets the same context and its own copy of the variables,
                    // but it is not run while the menu is built.
                    if (subCs != null)
                    {
                        subScript = new Script(subCs);
                        foreach (string variablesKey in variables.Keys)
                        {
                            subScript.Variables.Add(variablesKey, variables[variablesKey]);
                        }
                        subScript.Message = message;
                        subScript.Messagex = message;
                        subScript.ParmMessagex = message;
                        subScript.User = user;
                        subScript.Channel = channel;
                        subScript.OrgServer = server;
                        subScript.Server = server;
                        subScript.Window = window;
                    }
                    // The title is the result of running the root script. After a halt with no
                    // result, MenuDepth dots are used as the title, which keeps the item's depth.
                    string menuTitle = (ExecuteScript(scriptRoot, 0, 0)).TrimStart(' ');
                    if (scriptRoot.Halt || scriptRoot.FakeHalt)
                    {
                        if (string.IsNullOrEmpty(menuTitle))
                            menuTitle = new string('.', scriptRoot.CoreScript.MenuDepth);
                    }
                    // Errors from the title run are shown at once in the menu's window.
                    if (!string.IsNullOrEmpty(scriptRoot.ErrorMsg))
                    {
                        ShowScriptError(scriptRoot.ErrorMsg, scriptRoot.Window);
                    }
                    // tool menu item
                    if (scriptRoot.ToolMenuItems.Count > 0)
                    {
                        // When the title script produced ToolStrip items itself, placement starts
                        // from the top, and each leading dot on the title descends into the last
                        // child of the current node.
                        childMenuItem = rootMenuItem;
                        while (menuTitle.StartsWith(".", StringComparison.Ordinal))
                        {
                            if (childMenuItem.SubItems.Count > 0)
                                childMenuItem = childMenuItem.SubItems[childMenuItem.SubItems.Count - 1];
                            menuTitle = menuTitle.Substring(1).TrimStart(' ');
                        }
                        MenuItem parent = childMenuItem;
                        for (int j = 0; j < scriptRoot.ToolMenuItems.Count; j++)
                        {
                            childMenuItem = parent;
                            // An item with no text is hidden rather than removed.
                            if (string.IsNullOrEmpty(scriptRoot.ToolMenuItems[j].Text))
                            {
                                scriptRoot.ToolMenuItems[j].Visible = false;
                            }
                            // track any root menu items and cancel them
                            while (scriptRoot.ToolMenuItems[j].Text.StartsWith(".", StringComparison.Ordinal))
                            {
                                // Each dot on an item's own text descends further, from the
                                // title's node, into its last child. Example: title "." and item
                                // ". Foo" place Foo two levels below the top, provided each level
                                // has a last child to enter.
                                scriptRoot.ToolMenuItems[j].Text = scriptRoot.ToolMenuItems[j].Text.Substring(1).TrimStart(' ');
                                if (childMenuItem.SubItems.Count > 0)
                                    childMenuItem = childMenuItem.SubItems[childMenuItem.SubItems.Count - 1];
                            }
                            // A lone "-" becomes a separator only when CheckSep finds that the
                            // last item with text is not already "-".
                            if (scriptRoot.ToolMenuItems[j].Text.Compare("-", false))
                            {
                                if (CheckSep(childMenuItem.SubItems))
                                {
                                    ToolStripSeparator tss = new ToolStripSeparator
                                    { Name = Properties.Resources.Sep, Text = Properties.Resources.Sep };
                                    childMenuItem.SubItems.Add(new MenuItem { ToolStripItem = tss });
                                }
                            }
                            else
                            {
                                childMenuItem.SubItems.Add(new MenuItem { ToolStripItem = scriptRoot.ToolMenuItems[j] });
                            }
                        }
                    }
                    else
                    {
                        // track any root menu items and cancel them
                        if (!menuTitle.StartsWith(".", StringComparison.Ordinal))
                        {
                            // A title without dots resets both pointers to the top, so it ends any
                            // nesting in progress.
                            parentMenuItem = rootMenuItem;
                            childMenuItem = rootMenuItem;
                        }
                        else
                        {
                            // Inside a block the current node already stands one level down, so
                            // one dot is consumed without descending.
                            if (childMenuItem != rootMenuItem)
                            {
                                menuTitle = menuTitle.Substring(1).TrimStart(' ');
                            }
                        }
                        while (menuTitle.StartsWith(".", StringComparison.Ordinal))
                        {
                            // Each remaining dot descends into the last child only when that child
                            // is a ScriptMenuItem with IsTopMenu set, and never on a block's first
                            // entry; dots that cannot descend are just dropped.
                            if (!first && childMenuItem.SubItems.Count > 0 &&
                                childMenuItem.SubItems[childMenuItem.SubItems.Count - 1].ToolStripItem is ScriptMenuItem &&
                                ((ScriptMenuItem)childMenuItem.SubItems[childMenuItem.SubItems.Count - 1].ToolStripItem).IsTopMenu)
                            {
                                childMenuItem = childMenuItem.SubItems[childMenuItem.SubItems.Count - 1];
                            }
                            menuTitle = menuTitle.Substring(1).TrimStart(' ');
                        }
                        first = false;
                        // $style(1) marks the item checked, $style(2) disabled, and $style(3)
                        // both. When several appear, the highest number tested wins, and $style(0)
                        // is only removed.
                        int enableDisable = 0;
                        if (menuTitle.IndexOf("$style(0)", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            menuTitle = menuTitle.Replace("$style(0)", string.Empty);
                        }
                        if (menuTitle.IndexOf("$style(1)", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            menuTitle = menuTitle.Replace("$style(1)", string.Empty);
                            enableDisable = 1;
                        }
                        if (menuTitle.IndexOf("$style(2)", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            menuTitle = menuTitle.Replace("$style(2)", string.Empty);
                            enableDisable = 2;
                        }
                        if (menuTitle.IndexOf("$style(3)", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            menuTitle = menuTitle.Replace("$style(3)", string.Empty);
                            enableDisable = 3;
                        }
                        // Check For Image
                        Image rootScriptImage = scriptRoot.Image;
                        scriptRoot.Image = null; // we dont want it drawn in ScriptMenuItem
                        // An empty title skips the duplicate check below but still creates an
                        // item.
                        menuTitle = menuTitle.Trim();
                        if (!string.IsNullOrEmpty(menuTitle))
                        {
                            // Check For Duplicate LP Menus
                            if (subScript == null || subScript.Tokens.Count == 0)
                            {
                                // Only title-only entries, with no command or a command with no
                                // tokens, are merged. A top-level ScriptMenuItem with IsTopMenu
                                // and the same title, made by a different block, becomes the
                                // parent, and no new item is created. Items from the current block
                                // are not considered, so one block can repeat a title.
                                bool matched = false;
                                for (int pi = 0; pi < rootMenuItem.SubItems.Count; pi++)
                                {
                                    if (rootMenuItem.SubItems[pi].ParentMenuFile.Compare(lastAlias, true) &&
                                        rootMenuItem.SubItems[pi].ParentMenuLine == lastParent)
                                        continue;
                                    if (!(rootMenuItem.SubItems[pi].ToolStripItem is ScriptMenuItem) || !((ScriptMenuItem)rootMenuItem.SubItems[pi].ToolStripItem).IsTopMenu ||
                                        !menuTitle.Compare(rootMenuItem.SubItems[pi].ToolStripItem.Text, true))
                                        continue;
                                    matched = true;
                                    parentMenuItem = rootMenuItem.SubItems[pi];
                                    childMenuItem = rootMenuItem.SubItems[pi];
                                    break;
                                }
                                // After a merge, later dotted entries of this block nest under the
                                // existing item.
                                if (matched) continue;
                            }
                        }
                        // IsTopMenu3 marks items built without a command script.
                        ScriptMenuItem tsmi = new ScriptMenuItem(menuTitle, subScript)
                        {
                            IsTopMenu3 = subScript == null,
                            Image = rootScriptImage
                        };
                        scriptRoot.MenuStyle = enableDisable;
                        switch (scriptRoot.MenuStyle)
                        {
                            case 1:
                                tsmi.Checked = true;
                                break;
                            case 2:
                                tsmi.Enabled = false;
                                break;
                            case 3:
                                tsmi.Checked = true;
                                tsmi.Enabled = false;
                                break;
                        }
                        // The item's Name is checked for "-" to decide whether the entry becomes a
                        // separator instead of a menu item.
                        if (tsmi.Name.Compare("-", false))
                        {
                            if (CheckSep(childMenuItem.SubItems))
                            {
                                ToolStripSeparator tss = new ToolStripSeparator { Name = Properties.Resources.Sep, Text = Properties.Resources.Sep };
                                childMenuItem.SubItems.Add(new MenuItem { ToolStripItem = tss });
                            }
                        }
                        else
                        {
                            // Tagged with the block so the merge check can skip items made by the
                            // same block.
                            childMenuItem.SubItems.Add(new MenuItem { ToolStripItem = tsmi, ParentMenuFile = lastAlias, ParentMenuLine = lastParent });
                        }
                    }
                }
            }
            // Each top node's children are attached recursively, then the top items are cleaned by
            // MenuClear and appended with AddRange, so items already in the collection stay and
            // these follow them.
            List<ToolStripItem> toolStripItems = new List<ToolStripItem>();
            for (int i = 0; i < rootMenuItem.SubItems.Count; i++)
            {
                RecursiveAdd(rootMenuItem.SubItems[i]);
                toolStripItems.Add(rootMenuItem.SubItems[i].ToolStripItem);
            }

            MenuClear(toolStripItems);
            orgToolStripItemCollection.AddRange(toolStripItems.ToArray());

            // v1 plugins receive the object for the menu's context: the server, channel or user
            // for those types, and PluginHost.GetObjectFromWindow(window) for the rest.
            object sendObj = null;
            switch (menuType)
            {
                case OnMenuType.Server:
                    sendObj = server;
                    break;
                case OnMenuType.Channel:
                    sendObj = channel;
                    break;
                case OnMenuType.Private:
                    sendObj = user;
                    break;
                case OnMenuType.Custom:
                    sendObj = ZensaLix.Plugins.Interfaces.PluginHost.GetObjectFromWindow(window);
                    break;
                case OnMenuType.Nicklist:
                    sendObj = ZensaLix.Plugins.Interfaces.PluginHost.GetObjectFromWindow(window);
                    break;
                case OnMenuType.Menubar:
                    sendObj = ZensaLix.Plugins.Interfaces.PluginHost.GetObjectFromWindow(window);
                    break;
                case OnMenuType.ChannelLink:
                    sendObj = ZensaLix.Plugins.Interfaces.PluginHost.GetObjectFromWindow(window);
                    break;
                case OnMenuType.Link:
                    sendObj = ZensaLix.Plugins.Interfaces.PluginHost.GetObjectFromWindow(window);
                    break;
            }
            // The first message word, or empty when there is none, is passed as the menu target to
            // both plugin APIs.
            PluginHost.SendMenu(server, sendObj, menuType, message.Length != 0 ? message[0] : string.Empty, orgToolStripItemCollection);

            FormWindow f = null;
            switch (menuType)
            {
                case OnMenuType.Server:
                    f = WindowControl.GetFormWindow(server != null ? server.Name : string.Empty);
                    break;
                case OnMenuType.Channel:
                    f = WindowControl.GetFormWindow(channel != null ? channel.Name + "¦" + channel.Server.Name : string.Empty);
                    break;
                case OnMenuType.Private:
                    if (user != null && server != null)
                        f = WindowControl.GetFormWindow("\u0002" + user.Nick + "¦" + server.Name);
                    else
                        f = WindowControl.GetFormWindow(window);
                    break;
                case OnMenuType.Custom:
                case OnMenuType.Nicklist:
                case OnMenuType.Menubar:
                case OnMenuType.ChannelLink:
                case OnMenuType.Link:
                    f = WindowControl.GetFormWindow(window);
                    break;
            }

            // The casts require the v2 enums to keep the same numeric values as OnMenuType and
            // OnMenuContext.
            return PluginHostv2.SendMenu(f != null ? f.WindowWrapperv2 : null, (ZensaLix.Plugins.ApiV2.Enumerators.MenuType)menuType,
                (MenuContext)menuContext, message.Length != 0 ? message[0] : string.Empty,
                orgToolStripItemCollection, EatData.EatNone) == EatData.EatNone;
        }

        /// <summary>
        /// Decides whether a separator may be added. It looks back for the last item with non-empty
        /// text and allows a separator only when that item is not "-". Example: [Op, Deop, (empty)]
        /// checks Deop and returns true. An empty list, or one where every text is empty, gives
        /// false, so this path adds no separator at the start of a level.
        /// </summary>
        private static bool CheckSep(IList<MenuItem> menuItems)
        {
            for (int i = menuItems.Count - 1; i > -1; i--)
            {
                if (!string.IsNullOrEmpty(menuItems[i].ToolStripItem.Text))
                {
                    return !menuItems[i].ToolStripItem.Text.Compare("-", false);
                }
            }
            return false;
        }

        /// <summary>
        /// Post-order: children are finished first, then cleaned with MenuClear and attached to
        /// this node's DropDownItems. Leaf nodes return at once, and a node whose item is not a
        /// ScriptMenuItem, such as a separator, does not receive its children.
        /// </summary>
        private static void RecursiveAdd(MenuItem menuItem)
        {
            if (menuItem.SubItems.Count == 0)
                return;
            List<ToolStripItem> tsiArray = new List<ToolStripItem>();
            for (int i = 0; i < menuItem.SubItems.Count; i++)
            {
                RecursiveAdd(menuItem.SubItems[i]);
                tsiArray.Add(menuItem.SubItems[i].ToolStripItem);
            }
            MenuClear(tsiArray);
            ScriptMenuItem tsmi = menuItem.ToolStripItem as ScriptMenuItem;
            if (tsmi != null)
            {
                tsmi.DropDownItems.AddRange(tsiArray.ToArray());
            }
        }

        /// <summary>
        /// Interprets one token list of script: index picks the list, and Block tokens recurse with
        /// their SubTokenId; subindex picks the starting token. The flags are per call: ifBlock
        /// inside an if/elseif/else chain, whileMet inside a while, ifMet while a condition is
        /// awaited, whileBlock when the current branch or body should run, and loopMet once a
        /// branch's condition held. whileIndex is the position just before the While token. A value
        /// is returned only through Exit or a menu title; otherwise the result is empty.
        /// </summary>
        internal static string ExecuteScript(Script script, int index = 0, int subindex = 0)
        {
            bool ifBlock = false;
            bool elseBlock = false;
            bool ifMet = false;
            bool whileBlock = false;
            bool whileMet = false;
            int whileIndex = 0;
            bool loopMet = false;

            // An index outside the list gives empty text, which also covers a Block token whose
            // SubTokenId has no list.
            if (index < 0 || index >= script.Tokens.Count)
                return string.Empty;

            for (int i = subindex; i < script.Tokens[index].Count; i++)
            {
                // A pending error first runs "/!goto error" with alias lookup cancelled. If that
                // sets a label position, the jump below clears Error and carries on there;
                // otherwise the next check ends this call.
                if (script.Error)
                {
                    ExecuteAlias("/!goto error", script.Window, script, script.Tokens[index][i].Line, false, false, false);
                }
                // Label jumps: a goto sets LabelIndex and LabelSubIndex, and this call moves to
                // that list and position and drops all chain and loop state. Since index changes,
                // the loop bound changes with it.
                if (script.LabelIndex > -1 && script.LabelSubIndex > -1)
                {
                    index = script.LabelIndex;
                    i = script.LabelSubIndex;
                    script.LabelIndex = -1;
                    script.LabelSubIndex = -1;
                    ifBlock = false;
                    elseBlock = false;
                    ifMet = false;
                    whileBlock = false;
                    whileMet = false;
                    script.WhileCount = 0;
                    whileIndex = 0;
                    loopMet = false;
                    script.Error = false;
                }
                if (script.Error)
                {
                    return string.Empty;
                }
                // continue outside a while ends this call. Inside one, i becomes whileIndex + 1,
                // the While token itself, so its condition is tested again; cToken is read before
                // any i++.
                if (script.Continue)
                {
                    if(!whileMet)
                        return string.Empty;
                    if (whileIndex > 0)
                        i = whileIndex + 1;
                    script.Continue = false;
                }
                // break outside a while ends this call. Inside one it clears whileBlock, so the
                // rest of the body is skipped and the closing BlockEnd does not loop back.
                if (script.Break)
                {
                    if (!whileMet)
                        return string.Empty;
                    script.Break = false;
                    whileBlock = false;
                }
                Token cToken = script.Tokens[index][i];
                switch (cToken.TokenIdent)
                {
                    case Parser.TokenIdent.Label:
                    case Parser.TokenIdent.EvalString:
                    case Parser.TokenIdent.Whitespace:
                    case Parser.TokenIdent.Newline:
                    case Parser.TokenIdent.NewlineExtra:
                    case Parser.TokenIdent.Property:
                        break;
                    // Example: a While at position 5 stores whileIndex 4. When the body's BlockEnd
                    // sets i = 4, the loop's i++ lands on 5, so the While and its condition are
                    // processed again. WhileCount tracks nesting on the Script across nested
                    // calls.
                    case Parser.TokenIdent.While:
                        loopMet = false;
                        whileMet = true;
                        ifMet = true;
                        script.WhileCount++;
                        whileIndex = i - 1;
                        elseBlock = whileBlock;
                        break;
                    // Starts a chain; the Expression or ExpressionNoOp token that follows supplies
                    // the condition.
                    case Parser.TokenIdent.If:
                        loopMet = false;
                        ifBlock = true;
                        ifMet = true;
                        elseBlock = whileBlock;
                        break;
                    case Parser.TokenIdent.Elseif:
                        if (!ifBlock)
                        {
                            ShowScriptError(script, "Unexpected /elseif", cToken.Line);
                            return string.Empty;
                        }
                        // An elseif branch is considered only when no earlier branch held (loopMet
                        // false) and whileBlock and elseBlock are clear; otherwise its body is
                        // skipped.
                        if (!loopMet && !whileBlock && !elseBlock)
                        {
                            ifMet = true;
                            whileBlock = true;
                        }
                        else
                        {
                            whileBlock = false;
                        }

                        // An elseif followed by its condition keeps the chain open; without a
                        // condition the chain state is reset.
                        if (i + 1 <= script.Tokens[index].Count - 1 && ( script.Tokens[index][i + 1].TokenIdent == Parser.TokenIdent.Expression ||
                            script.Tokens[index][i + 1].TokenIdent == Parser.TokenIdent.ExpressionNoOp))
                            break;
                        loopMet = false;
                        whileMet = false;
                        ifBlock = false;
                        whileBlock = false;
                        elseBlock = false;
                        break;
                    case Parser.TokenIdent.Else:
                    case Parser.TokenIdent.InvalidElse:
                        if (!ifBlock)
                        {
                            ShowScriptError(script, "Unexpected /else", cToken.Line);
                            return string.Empty;
                        }
                        if (cToken.TokenIdent == Parser.TokenIdent.InvalidElse)
                        {
                            ShowScriptError(script, "/else " + Language.InsufficientParameters, cToken.Line);
                            return string.Empty;
                        }
                        // Same rule as elseif: an else runs only when no earlier branch of the
                        // chain was taken.
                        if (!loopMet && !whileBlock && !elseBlock)
                        {
                            ifMet = true;
                            whileBlock = true;
                        }
                        else
                        {
                            whileBlock = false;
                        }
                        // An else keeps the chain state only when a block follows; an else without
                        // a block resets it.
                        if (i + 1 <= script.Tokens[index].Count - 1 && script.Tokens[index][i + 1].TokenIdent == Parser.TokenIdent.BlockStart)
                            break;
                        loopMet = false;
                        whileMet = false;
                        ifBlock = false;
                        whileBlock = false;
                        elseBlock = false;
                        break;
                    // Closes an if or while body. A running while body jumps back to whileIndex.
                    // When else or elseif follows, the chain state is kept so that branch can be
                    // judged; otherwise everything resets.
                    case Parser.TokenIdent.BlockEnd:
                        if (!ifBlock && !whileMet)
                            break;
                        // Keeps the Script's WhileCount in step as each while body ends.
                        if (whileMet && script.WhileCount > 0)
                        {
                            script.WhileCount--;
                        }
                        if (whileMet && whileBlock)
                            i = whileIndex;

                        if (ifBlock && i + 1 <= script.Tokens[index].Count - 1 &&
                            (script.Tokens[index][i + 1].TokenIdent == Parser.TokenIdent.InvalidElse ||
                            script.Tokens[index][i + 1].TokenIdent == Parser.TokenIdent.Else ||
                            script.Tokens[index][i + 1].TokenIdent == Parser.TokenIdent.Elseif))
                            break;
                        loopMet = false;
                        whileMet = false;
                        ifBlock = false;
                        whileBlock = false;
                        elseBlock = false;
                        break;
                    case Parser.TokenIdent.Block:
                        // Block bodies are skipped while inside a chain or loop whose current
                        // branch is not active; outside any chain they always run.
                        if (!whileBlock && (ifBlock || whileMet))
                            break;
                        // The nested list shares the Script, so Halt, Exit and label positions set
                        // inside are seen here after the call.
                        string retVal = ExecuteScript(script, cToken.SubTokenId, 0);
                        // A goto into a list with a lower index than this one is left to an outer
                        // call, so this one returns.
                        if (script.LabelIndex > -1 && script.LabelIndex < index)
                        {
                            return string.Empty;
                        }
                        if (script.Halt || script.FakeHalt)
                        {
                            return string.Empty;
                        }
                        if (script.Exit)
                        {
                            return retVal;
                        }
                        break;
                    case Parser.TokenIdent.String:
                        {
                            // Same gating as Block: a command inside a branch that is not active
                            // is skipped.
                            if (!whileBlock && (ifBlock || whileMet))
                                break;

                            // Runs once, or repeatedly while script.Loop is set, stepping LoopPos
                            // through the Message words.
                            do
                            {
                                if (Options.Options.MainForm.DebugScripts != null)
                                    Options.Options.MainForm.DebugScripts.DebugScript(cToken.Code, script, cToken.Line, false);

                                // The Brackets flag makes the line be parsed for identifiers at
                                // run time instead of using the pre-parsed VariableTokens.
                                bool bracketParse = (cToken.ParseFlags & Parser.ParseFlags.Brackets) == Parser.ParseFlags.Brackets;
                                // A menu script returns its first command line, evaluated but not
                                // executed, as the title.
                                if (script.Menu)
                                {
                                    List<StringToken> vTokens = bracketParse ? MetaIdentifiers.ParseIdentifiers(cToken.Code, false, false, script, cToken.Line, true) : cToken.VariableTokens;
                                    return MetaIdentifiers.ExecuteIdentifiers(script, cToken.Line, vTokens, false);
                                }

                                if (script.Error) break;
                                if (script.Halt || script.FakeHalt)
                                {
                                    return string.Empty;
                                }
                                if (script.Exit)
                                {
                                    return string.Empty;
                                }
                                if (script.Break)
                                {
                                    return string.Empty;
                                }

                                string cs = string.Empty;
                                // Raw lines only have brackets expanded, and only var and sockread
                                // are recognised; any other raw line does nothing.
                                bool rawParse = (cToken.ParseFlags & Parser.ParseFlags.Raw) == Parser.ParseFlags.Raw;
                                if (rawParse)
                                {
                                    string newCommandLine = Brackets.ParseBrackets(cToken.Code, script, cToken.Line, true);
                                    string parseD = Parser.TrimSpecialCharacters(newCommandLine, false);
                                    if (parseD.StartsWith("var", StringComparison.OrdinalIgnoreCase))
                                    {
                                        Classes.UserVariables.ParseVar(newCommandLine, script, cToken.Line);
                                    }
                                    else if (parseD.StartsWith("sockread", StringComparison.OrdinalIgnoreCase))
                                    {
                                        Classes.Sockets.SockRead(newCommandLine.Split(' '), script, cToken.Line);
                                    }
                                }
                                else
                                {
                                    List<StringToken> vTokens = bracketParse ? MetaIdentifiers.ParseIdentifiers(cToken.Code, false, false, script, cToken.Line, true) : cToken.VariableTokens;
                                    string newCommandLine = MetaIdentifiers.ExecuteIdentifiers(script, cToken.Line, vTokens, true);
                                    if (script.Error) break;
                                    // Assignment form: "%n = 5" splits into [%n, =, 5]. A local %n
                                    // is set through "/.var %n 5", otherwise the global one
                                    // through "/.set %n 5". A % line without "=" as its second
                                    // word is run as a command.
                                    if (newCommandLine.StartsWith("%", StringComparison.Ordinal))
                                    {
                                        string[] splitd = newCommandLine.Split(' ');
                                        if (splitd.Length > 1 && splitd[1].Compare("=", false))
                                        {
                                            if (script.UserVariables.ContainsKey(splitd[0]))
                                            {
                                                Classes.UserVariables.SetVar(("/.var " + splitd[0] + " " + string.Join(" ", splitd, 2, splitd.Length - 2)).Split(' '), script, cToken.Line, false);
                                            }
                                            else
                                            {
                                                Classes.UserVariables.Set(("/.set " + splitd[0] + " " + string.Join(" ", splitd, 2, splitd.Length - 2)).Split(' '), script.Window, script, cToken.Line);
                                            }
                                        }
                                        else
                                        {
                                            cs = ExecuteAlias(newCommandLine, script.Window, script, cToken.Line, false, false, false);
                                        }
                                    }
                                    else
                                    {
                                        cs = ExecuteAlias(newCommandLine, script.Window, script, cToken.Line, false, false, false);
                                    }
                                }
                                // A goto was set during the command. A jump into another list is
                                // left to the call that owns it. For this list, i is stepped back
                                // so the loop's i++ does not end the loop before the jump at the
                                // top applies.
                                if (script.LabelIndex > -1)
                                {
                                    if (index != script.LabelIndex)
                                        return string.Empty;
                                    if (i > 0)
                                        i--;
                                    break;
                                }

                                if (script.Error) break;
                                if (script.Halt || script.FakeHalt)
                                {
                                    return string.Empty;
                                }
                                if (script.Exit)
                                {
                                    return cs;
                                }
                                if (script.Break)
                                {
                                    return string.Empty;
                                }

                                // Scripts queued on ExecuteAfter during the command now run in
                                // order, with this script's context and doRunAfter false. An error
                                // is copied up and the queue continues; a halt, exit or break is
                                // copied up and ends this call. Entries in disabled groups are
                                // dropped without running.
                                while (script.ExecuteAfter.Count > 0)
                                {
                                    Script eScript = script.ExecuteAfter[0];
                                    if (Grouping.CheckGroup(eScript.CoreScript))
                                    {
                                        OnEvent(eScript, script.EventCode, script.EventId, script.Alias, script.User, script.Channel, script.Server, script.Window,
                                             new string[0], script.RawMessage, new string[0], script.RawMessagex, script.RawBytes, script.ParmMessagex,
                                            script.Variables, script.UserVariables, script.BinaryVariables, script.RunAfter, script.Calias, script.ModeStructs,
                                            script.Socket, script.Dns, script.BlockDebug, false, script.ErrorMsg, false, string.Empty);
                                        if (eScript.Error)
                                        {
                                            script.Error = true;
                                            script.ErrorMsg = eScript.ErrorMsg;
                                            script.ExecuteAfter.RemoveAt(0);
                                            continue;
                                        }
                                        if (eScript.Halt || eScript.FakeHalt)
                                        {
                                            script.Halt = eScript.Halt;
                                            script.FakeHalt = eScript.FakeHalt;
                                            return string.Empty;
                                        }
                                        if (eScript.Exit)
                                        {
                                            script.Exit = eScript.Exit;
                                            return string.Empty;
                                        }
                                        if (eScript.Break)
                                        {
                                            script.Break = eScript.Break;
                                            return string.Empty;
                                        }
                                    }
                                    script.ExecuteAfter.RemoveAt(0);
                                }

                                // Once a looping command has passed the last Message word, Loop is
                                // cleared and the do-while stops.
                                if (!script.Loop) break;
                                script.LoopPos++;
                                if (script.LoopPos >= script.Message.Length)
                                    script.Loop = false;
                            } while (script.Loop);
                        }
                        break;
                    // Single-line form, where the condition and its command share one token.
                    case Parser.TokenIdent.ExpressionNoOp:
                        if (loopMet)
                            break;
                        // A condition with no if or while before it is reported as unexpected.
                        if (!ifMet || (!ifBlock && !whileMet))
                        {
                            ShowScriptError(script, "Unexpected expression", cToken.Line);
                            return string.Empty;
                        }
                        if (whileMet && DoBreak(script, cToken.Line))
                        {
                            return string.Empty;
                        }
                        // Cleared so that a further expression in the same statement is reported
                        // as unexpected.
                        ifMet = false;

                        List<StringToken> identTokenz = (cToken.ParseFlags & Parser.ParseFlags.Brackets) == Parser.ParseFlags.Brackets
                                                          ? MetaIdentifiers.ParseIdentifiers(cToken.Code, false, false, script, cToken.Line, true)
                                                          : cToken.VariableTokens;
                        // When the first token starts with '(', CountParen must not be positive;
                        // more '(' than ')' is reported as invalid format.
                        if ((identTokenz.Count > 0 && identTokenz[0].Code.StartsWith("(", StringComparison.Ordinal) ? CountParen(identTokenz) : 0) > 0)
                        {
                            ShowScriptError(script, (ifBlock ? "/if:" : "/while:") + " " + Language.InvalidFormat, cToken.Line);
                            return string.Empty;
                        }
                        // The evaluated line is split on single spaces and read as operand,
                        // operator, operand, optionally joined by && or ||, with the remaining
                        // words as the command; fewer than four words cannot hold both.
                        string[] tempArray1 = MetaIdentifiers.ExecuteIdentifiers(script, cToken.Line, identTokenz, false).Split(' ');
                        if (tempArray1.Length < 4)
                        {
                            ShowScriptError(script, (ifBlock ? "/if:" : "/while:") + " " + Language.InsufficientParameters, cToken.Line);
                            return string.Empty;
                        }
                        int exprType = 0;
                        int exprSplit = -1;
                        List<StringToken> exprList = new List<StringToken>();
                        // Example: [1, ==, 1, &&, 2, >, 1, echo, ok] builds 1 == 1, an And, then 2
                        // > 1. exprSplit stops at index 6, and the command becomes "echo ok".
                        // exprType counts 1, 2, 3 and is reset to 0 at each && or ||.
                        for (int ti = 0; ti < tempArray1.Length; ti++)
                        {
                            exprType++;
                            if (exprType == 1)
                            {
                                StringToken st = new StringToken
                                { Code = tempArray1[ti], TokenIdent = Parser.TokenIdent.String };
                                exprList.Add(st);
                            }
                            else if (exprType == 2)
                            {
                                // The second word of each comparison must be an operator that
                                // Parser.Operator knows (-1 means unknown); it is padded with
                                // spaces inside the expression.
                                if (Parser.Operator(tempArray1[ti], 0, false) == -1)
                                {
                                    ShowScriptError(script, (ifBlock ? "/if: " : "/while: ") + string.Format(Language.UnknownOperato0, tempArray1[ti]), cToken.Line);
                                    return string.Empty;
                                }

                                StringToken st = new StringToken
                                { Code = " " + tempArray1[ti] + " ", TokenIdent = Parser.TokenIdent.String };
                                exprList.Add(st);
                            }
                            else if (exprType == 3)
                            {
                                StringToken st = new StringToken
                                { Code = tempArray1[ti], TokenIdent = Parser.TokenIdent.String };
                                exprList.Add(st);
                                if (ti + 1 < tempArray1.Length && tempArray1[ti + 1].Compare("&&", false))
                                {
                                    st = new StringToken
                                    { Code = "&&", TokenIdent = Parser.TokenIdent.And };
                                    exprList.Add(st);
                                    exprType = 0;
                                    ti++;
                                }
                                else if (ti + 1 < tempArray1.Length && tempArray1[ti + 1].Compare("||", false))
                                {
                                    st = new StringToken
                                    { Code = "||", TokenIdent = Parser.TokenIdent.Or };
                                    exprList.Add(st);
                                    exprType = 0;
                                    ti++;
                                }
                                else
                                {
                                    exprSplit = ti;
                                    break;
                                }
                            }
                        }
                        // The words ran out before a command word followed the last comparison.
                        if (exprSplit == -1)
                        {
                            ShowScriptError(script, (ifBlock ? "/if: " : "/while: ") + Language.InsufficientParameters, cToken.Line);
                            return string.Empty;
                        }
                        // When the condition holds, the command runs, and in a while i returns to
                        // whileIndex so the While is processed and its condition tested again. A
                        // false condition runs nothing.
                        if (Expressions.LoopExpression(script, exprList, cToken.Line, ifBlock))
                        {
                            exprSplit++;
                            string retVal1 = ExecuteAlias(string.Join(" ", tempArray1, exprSplit, tempArray1.Length - exprSplit),
                                                      script.Window, script, cToken.Line, false, false, false);
                            if (script.Error)
                            {
                                break;
                            }
                            if (script.Halt || script.FakeHalt)
                            {
                                return string.Empty;
                            }
                            if (script.Exit)
                            {
                                return retVal1;
                            }
                            if (script.Break)
                            {
                                return string.Empty;
                            }
                            if (whileMet)
                                i = whileIndex;
                        }
                        // Like BlockEnd, a following else or elseif keeps the chain; otherwise the
                        // state resets.
                        if (ifBlock && i + 1 <= script.Tokens[index].Count - 1 &&
                            (script.Tokens[index][i + 1].TokenIdent == Parser.TokenIdent.InvalidElse ||
                            script.Tokens[index][i + 1].TokenIdent == Parser.TokenIdent.Else ||
                            script.Tokens[index][i + 1].TokenIdent == Parser.TokenIdent.Elseif))
                            break;
                        loopMet = false;
                        whileMet = false;
                        ifBlock = false;
                        whileBlock = false;
                        elseBlock = false;
                        break;
                    // Block form: the condition stands alone and the following tokens form the
                    // body.
                    case Parser.TokenIdent.Expression:
                        {
                            if (loopMet)
                                break;

                            if (!ifMet || (!ifBlock && !whileMet))
                            {
                                ShowScriptError(script, "Unexpected expression", cToken.Line);
                                return string.Empty;
                            }
                            if (whileMet && DoBreak(script, cToken.Line))
                            {
                                return string.Empty;
                            }

                            // Only total counts are compared here, so ")(" passes because both
                            // counts are one.
                            int parenCount = Strings.Count(cToken.Code, '(');
                            int parenCount2 = Strings.Count(cToken.Code, ')');
                            if (parenCount != parenCount2)
                            {
                                ShowScriptError(script, (ifBlock ? "/if: " : "/while: ") + Language.InvalidFormat, cToken.Line);
                                return string.Empty;
                            }

                            List<StringToken> nComm = (cToken.ParseFlags & Parser.ParseFlags.Brackets) == Parser.ParseFlags.Brackets
                                                ? MetaIdentifiers.ParseIdentifiers(cToken.Code, true, false, script, cToken.Line, true)
                                                : cToken.VariableTokens;

                            // A true condition sets loopMet and whileBlock, so the body runs and
                            // later elseif or else branches are skipped. A false one clears
                            // whileBlock, so the body is skipped.
                            if (Expressions.LoopExpression(script, nComm, cToken.Line, ifBlock))
                            {
                                loopMet = true;
                                whileBlock = true;
                                break;
                            }
                            whileBlock = false;
                        }
                        break;
                    // Clears ifMet unless a branch of the chain was already taken.
                    case Parser.TokenIdent.BlockStart:
                        if (!loopMet)
                            ifMet = false;
                        break;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Net count of '(' minus ')' across the tokens and their SubTokens. Example: tokens "((a"
        /// and "b)" give 2 - 1 = 1, which ExecuteScript treats as unbalanced.
        /// </summary>
        private static int CountParen(List<StringToken> list)
        {
            int parenCount = 0;
            for (int i = 0; i < list.Count; i++)
            {
                parenCount += Strings.Count(list[i].Code, '(');
                parenCount -= Strings.Count(list[i].Code, ')');
                if (list[i].SubTokens != null)
                {
                    parenCount += CountParen(list[i].SubTokens);
                }
            }
            return parenCount;
        }

        /// <summary>
        /// Runs one command line. Prefix characters set flags: '.' hides output, '!' skips user
        /// aliases, and '!&amp;' also replaces a trailing %variable with its value; ':' and ';'
        /// lines do nothing. The rest goes to a user alias found by FindAlias, else a v1 or v2
        /// plugin command, else OutputControl.ExecuteCommand. Returns the alias or built-in result,
        /// and empty for plugin commands.
        /// </summary>
        internal static string ExecuteAlias(string text, string window, Script script = null, int line = 0, bool fromEditbox = false, bool cmdBox = false, bool notTrim = false)
        {
            // fromEditbox and cmdBox are taken from the script only while its call chain is empty,
            // so the first alias level keeps the origin of the line and deeper levels use the
            // values passed in.
            if (script != null && script.Calias.Count == 0 && script.FromEditbox)
            {
                fromEditbox = true;
            }
            if (script != null && script.Calias.Count == 0 && script.CmdBox)
            {
                cmdBox = true;
            }

            if (string.IsNullOrEmpty(text)) return string.Empty;

            if (Options.Options.MainForm.DebugScripts != null)
                Options.Options.MainForm.DebugScripts.DebugScript(text, script, line, true);
            // A line starting with ':' is dropped before any prefix handling.
            if (text.StartsWith(":", StringComparison.Ordinal)) return string.Empty;

            bool hideConsoleOutput = false;
            bool cancelHandling = false;
            bool extraSlashSuppliedAsCommand = false;
            int extraSlashCount = 0;
            // Prefixes before the slash: ".!" and "!." hide and cancel, "." hides, "!&" cancels
            // and substitutes, "!" cancels. Only one of these is stripped.
            if (text.StartsWith(".!", StringComparison.Ordinal))
            {
                hideConsoleOutput = true;
                cancelHandling = true;
                text = text.Substring(2);
            }
            else if (text.StartsWith("!.", StringComparison.Ordinal))
            {
                hideConsoleOutput = true;
                cancelHandling = true;
                text = text.Substring(2);
            }
            else if (text.StartsWith(".", StringComparison.Ordinal))
            {
                hideConsoleOutput = true;
                text = text.Substring(1);
            }
            else if (text.StartsWith("!&", StringComparison.Ordinal))
            {
                cancelHandling = true;
                extraSlashSuppliedAsCommand = true;
                text = text.Substring(2);
            }
            else if (text.StartsWith("!", StringComparison.Ordinal))
            {
                cancelHandling = true;
                text = text.Substring(1);
            }
            // All leading slashes are counted and removed, then exactly one is put back, so
            // "//msg" and "msg" both become "/msg".
            while (text.StartsWith("/", StringComparison.Ordinal))
            {
                extraSlashCount++;
                text = text.Substring(1);
            }
            text = '/' + text;
            // A ";" after the slashes makes the line do nothing. The same prefixes are then
            // accepted after the slash: "//.!msg x" strips to "/.!msg x" and becomes "/msg x" with
            // output hidden and alias lookup cancelled.
            if (text.StartsWith("/;", StringComparison.Ordinal))
            {
                return string.Empty;
            }
            else if (text.StartsWith("/!&.", StringComparison.Ordinal) || text.StartsWith("/.!&", StringComparison.Ordinal))
            {
                hideConsoleOutput = true;
                cancelHandling = true;
                extraSlashSuppliedAsCommand = true;
                text = '/' + text.Substring(4, text.Length - 4);
            }
            else if (text.StartsWith("/!&", StringComparison.Ordinal))
            {
                cancelHandling = true;
                extraSlashSuppliedAsCommand = true;
                text = '/' + text.Substring(3, text.Length - 3);
            }
            else if (text.StartsWith("/!.", StringComparison.Ordinal))
            {
                hideConsoleOutput = true;
                cancelHandling = true;
                text = '/' + text.Substring(3, text.Length - 3);
            }
            else if (text.StartsWith("/.!", StringComparison.Ordinal))
            {
                hideConsoleOutput = true;
                cancelHandling = true;
                text = '/' + text.Substring(3, text.Length - 3);
            }
            else if (text.StartsWith("/.", StringComparison.Ordinal))
            {
                hideConsoleOutput = true;
                text = '/' + text.Substring(2, text.Length - 2);
            }
            else if (text.StartsWith("/!", StringComparison.Ordinal))
            {
                cancelHandling = true;
                text = '/' + text.Substring(2, text.Length - 2);
            }

            // Whitespace is collapsed with FilterWhiteSpaces unless notTrim is set. Set and
            // returnex lines and identifier calls (Isid) keep their spacing, except that an echo
            // line in an identifier call is still collapsed unless notTrim.
            bool echoCheck = text.StartsWith("/echo ", StringComparison.OrdinalIgnoreCase);
            bool setCheck = text.StartsWith("/set ", StringComparison.OrdinalIgnoreCase);
            bool returnCheck = text.StartsWith("/returnex", StringComparison.OrdinalIgnoreCase);
            // orgTextx keeps the unfiltered text; a user alias gets its Messagex from it, so
            // repeated spaces survive there.
            string orgTextx = text;
            if (!setCheck && !returnCheck && (script == null || !script.Isid))
            {
                if (!notTrim)
                {
                    text = Strings.FilterWhiteSpaces(text);
                }
            }
            else if (!notTrim && echoCheck)
            {
                text = Strings.FilterWhiteSpaces(text);
            }
            // Slashes beyond four are restored in front: six leading slashes give "//" + "/cmd",
            // that is "///cmd".
            if (extraSlashCount > 4)
                text = Strings.Repeat("/", extraSlashCount - 4) + text;
            if (extraSlashCount > 4)
                orgTextx = Strings.Repeat("/", extraSlashCount - 4) + orgTextx;

            // our return command doesnt want to be trimmed
            if (!returnCheck) text = text.TrimEnd(' ');

            // Words are split on single spaces; spliderino[0] is the command with its slash.
            string[] spliderino = text.Split(' ');
            // if our regular alias is an uservar we want to use the value of it
            // not the variable name. needed for hash tables and arrays which use
            // the name as key but still we need it to work with /alias %a command
            if (extraSlashSuppliedAsCommand && spliderino.Length != 0 && spliderino[spliderino.Length - 1].StartsWith("%", StringComparison.Ordinal))
            {
                // For !&, a last word naming a %variable is replaced by the script's local
                // variable value, or else the global one, or empty when neither exists. Example:
                // "!&alias %a" with %a = hello runs as "/alias hello".
                string t1 = string.Empty;
                if (script != null && script.UserVariables != null && script.UserVariables.ContainsKey(spliderino[spliderino.Length - 1]))
                {
                    t1 = script.UserVariables[spliderino[spliderino.Length - 1]].Val;
                }
                else if (GlobalVariables.ContainsKey(spliderino[spliderino.Length - 1]))
                {
                    t1 = GlobalVariables[spliderino[spliderino.Length - 1]].Val;
                }
                spliderino = (string.Join(" ", spliderino, 0, spliderino.Length - 1) + " " + t1).Split(' ');
            }

            // A bare slash, or nothing, has no command.
            if (spliderino.Length == 0 || spliderino[0].Compare("/", false))
                return string.Empty;

            // A calling script's window always overrides the window argument, and an empty window
            // falls back to the selected one.
            if (script != null)
                window = script.Window;
            if (string.IsNullOrEmpty(window))
            {
                window = WindowControl.SelectedWindow;
            }

            // Context comes from the script when there is one; otherwise it comes from the window,
            // with no user.
            Server server = null;
            Channel channel = null;
            User user = null;
            if (script != null)
            {
                server = script.Server;
                channel = script.Channel;
                user = script.User;
            }
            else
            {
                FormWindow cw = WindowControl.GetFormWindow(window);
                if (cw != null)
                {
                    server = cw.Server;
                    channel = FindChannel(cw);
                }
            }

            // User defined commands
            if(!cancelHandling && spliderino.Length != 0)
            {
                string program = spliderino[0];
                // Lookup uses the calling script's file, so that file's own aliases are found
                // first.
                CoreScript cs = FindAlias(program, script != null ? script.FullPath : string.Empty);
                // A script calling a command of its own name does not recurse into itself; the
                // call falls through to plugin and built-in commands.
                if((script == null || cs != script.CoreScript) && cs != null)
                {
                    // Parameters exclude the command word; an all-space remainder gives an empty
                    // array instead of one empty element.
                    string parameters = string.Join(" ", spliderino, 1, spliderino.Length - 1);
                    string[] splitted = parameters.Trim(' ').Length == 0
                                            ? new string[0]
                                            : parameters.Split(' ');

                    string[] nS = orgTextx.Trim(' ').Split(' ');
                    string[] nosCommand = new string[0];
                    if (nS.Length > 1)
                    {
                        nosCommand = string.Join(" ", nS, 1, nS.Length - 1).Split(' ');
                    }
                    // The caller's $ variables and binary variables are shared by reference, so
                    // changes made by the alias come back. Local %variables start empty, and the
                    // call chain is copied with a new frame added.
                    Dictionary<string, string> vars = script != null && script.Variables != null
                                     ? script.Variables
                                     : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    Dictionary<string, UserVariable> binVars = script != null && script.BinaryVariables != null
                ? script.BinaryVariables
                : new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase);
                    List<Calias> calias = script != null
                                      ? new List<Calias>(script.Calias)
                                      : new List<Calias>();

                    Calias al = new Calias { Alias = program, Line = line, Filename = script != null ? script.FullPath : string.Empty, IsId = false, FromEditbox = fromEditbox };
                    calias.Add(al);

                    // Hidden output is signalled as $show = $false in that shared dictionary, so
                    // the setting also stays in the caller's variables.
                    if (hideConsoleOutput)
                    {
                        if (vars.ContainsKey("$show"))
                            vars.Remove("$show");
                        vars.Add("$show", "$false");
                    }

                    // The alias runs in a new Script that inherits the editbox, command box and
                    // DCC file settings. doRunAfter is true only when there is no calling script.
                    Script us = new Script(cs) { FromEditbox = fromEditbox, CmdBox = cmdBox, DccFile = script != null ? script.DccFile : null };
                    string aliasResult = OnEvent(us, script != null ? script.EventCode : string.Empty, script != null ? script.EventId : 0, script != null ? script.Alias : program, user, channel, server, window,
                        splitted, script != null ? script.RawMessage : new string[0],
                        nosCommand, script != null ? script.RawMessagex : new string[0], script != null ? script.RawBytes : new string[0],
                        script != null ? script.ParmMessagex : new string[0],
                        vars,
                        new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), binVars,
                        script != null && script.RunAfter != null ? script.RunAfter : new List<string>(),
                        calias, script != null ? script.ModeStructs : new List<ModesStruct>(),
                        script != null ? script.Socket : null, script != null ? script.Dns : null, script != null && script.BlockDebug, script == null, script != null ? script.ErrorMsg : string.Empty,
                        false, string.Empty);
                    // $result gives what the alias called as a command returned.
                    ReturnString = aliasResult;
                    // The alias's halt, error, variables, RunAfter list and last label position
                    // are copied back to the caller, so a halt inside an alias also stops the
                    // calling script. HaltDef is only ever turned on here, never off.
                    if (script != null)
                    {
                        if (us.HaltDef)
                            script.HaltDef = true;
                        script.Variables = us.Variables;
                        script.BinaryVariables = us.BinaryVariables;
                        script.RunAfter = us.RunAfter;
                        script.Halt = us.Halt;
                        script.FakeHalt = us.FakeHalt;
                        script.Error = us.Error;
                        script.ErrorMsg = us.ErrorMsg;
                        script.LastLabelIndex = us.LastLabelIndex;
                        script.LastLabelSubIndex = us.LastLabelSubIndex;
                    }
                    return aliasResult;
                }
            }

            // commands from plugins
            if (spliderino.Length != 0 && PluginHost.FindCommand(spliderino[0].TrimStart('/')))
            {
                // v1 plugin commands get a wrapper chosen by window type: the server for a
                // console, the user named by a query window, the channel for a channel window.
                // Other window types do not call the command.
                string pm = string.Join(" ", spliderino, 1, spliderino.Length - 1);
                FormWindow f = WindowControl.GetFormWindow(window);
                if (f == null) return string.Empty;
                if (f.WindowType == WindowType.Console)
                    PluginHost.CallCommand(server != null ? server.ServerWrapper : null, spliderino[0], pm);
                if (f.WindowType == WindowType.Private)
                {
                    ZensaLix.Plugins.Interfaces.UserWrapper o = null;
                    if (server != null)
                    {
                        ChannelUser usr = server.FindUser(f.WindowName);
                        if (usr != null)
                            o = usr.UserWrapper;
                    }
                    PluginHost.CallCommand(o, spliderino[0], pm);
                }
                if (f.WindowType == WindowType.Channel)
                    PluginHost.CallCommand(channel != null ? channel.ChannelWrapper : null, spliderino[0], pm);
            }
            else if (spliderino.Length != 0 && PluginHostv2.FindCommand(spliderino[0].TrimStart('/')))
            {
                // v2 plugins get the window wrapper, the command name without its slash, and the
                // whole line including the command word.
                FormWindow f = WindowControl.GetFormWindow(window);
                if (f == null) return string.Empty;
                PluginHostv2.CallCommand(f.WindowWrapperv2, spliderino[0].TrimStart('/'), string.Join(" ", spliderino));
            }
            // standard irc commands
            else
            {
                // Everything else is a built-in command, and its result is returned; the plugin
                // paths fall through to the empty return below.
                return OutputControl.ExecuteCommand(spliderino, script, hideConsoleOutput, window, server, channel, line);
            }
            return string.Empty;
        }

        /// <summary>
        /// Evaluates identifiers outside a normal run. ErrorMsg is cleared first so only errors
        /// from this evaluation are shown, and any error turns the result into empty text.
        /// </summary>
        internal static string ExecuteIdentifiersWrapper(Script script, int line, List<StringToken> variableTokens)
        {
            script.ErrorMsg = string.Empty;
            string ret = MetaIdentifiers.ExecuteIdentifiers(script, line, variableTokens, false);
            if (!string.IsNullOrEmpty(script.ErrorMsg))
            {
                ShowScriptError(script.ErrorMsg, script.Window);
                return string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// Tidies one menu level in place: drops CustomMenuItems with empty text, trims separators
        /// from both ends, and disables top items (IsTopMenu2) that have no children. Removal goes
        /// over a copied array so the list can shrink during the loop.
        /// </summary>
        private static void MenuClear(IList<ToolStripItem> items)
        {
            if (items == null) return;
            ToolStripItem[] itemsArray = new ToolStripItem[items.Count];
            items.CopyTo(itemsArray, 0);
            for (int i = 0; i < itemsArray.Length; i++)
            {
                if (itemsArray[i] is CustomMenuItem && string.IsNullOrEmpty(itemsArray[i].Text))
                {
                    items.Remove(itemsArray[i]);
                }
            }
            // The GetType() equality matches ToolStripSeparator itself and not its subclasses.
            while (items.Count > 0 && items[items.Count - 1].GetType() == typeof(ToolStripSeparator))
                items.RemoveAt(items.Count - 1);
            while (items.Count > 0 && items[0].GetType() == typeof(ToolStripSeparator))
                items.RemoveAt(0);
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] is ScriptMenuItem && ((ScriptMenuItem)items[i]).IsTopMenu2 && ((ScriptMenuItem)items[i]).DropDownItems.Count == 0)
                {
                    ((ScriptMenuItem)items[i]).Enabled = false;
                }
            }
        }
    }
}
