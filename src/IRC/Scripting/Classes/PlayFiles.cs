/*
 * Plays text lines from a file, an INI topic section or the clipboard into a window, one line per
 * timer tick, with a separate queue for each server. PlayCmd parses a /play command, builds a
 * PlayFileItem holding the selected lines and its target, and then either starts it or adds it to
 * that server's PlayFileServer list. The item at index 0 of the list is the one playing, and only
 * that item has its tick handler attached to the server's single shared Timer. When an item runs
 * out of lines, Stop removes it and starts the new head. PlayIdent reports on queued items, and
 * LoadPresets and Save move named presets between the [Play] config section and PlayFilePresets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class PlayFiles
    {
        /// <summary>
        /// One queued playback: the lines to send, how and where to send them, and the read
        /// position Pos that advances by one line per timer tick.
        /// </summary>
        internal class PlayFileItem
        {
            /// <summary>
            /// Owning server queue; this item attaches its tick handler to that queue's Timer and
            /// removes itself from its list when done.
            /// </summary>
            internal PlayFileServer PlayFileServer;
            /// <summary>
            /// Zero-based index into Lines of the next line to play; the item is finished once Pos
            /// reaches Lines.Count.
            /// </summary>
            internal int Pos;
            internal string Filename;
            internal string Alias;
            internal string Topic;
            internal bool Notice;
            internal bool Echo;
            internal bool Offline;
            internal bool Evaluate;
            internal bool Priority;
            internal bool Quiet;
            internal bool Clipboard;
            internal bool Random;
            /// <summary>
            /// Milliseconds between lines; any value below 1 becomes 1 when copied to the timer
            /// interval, so 0 plays at 1ms.
            /// </summary>
            internal int Delay = 1000;
            /// <summary>
            /// Stored from the -m switch, or -1 when it was not given.
            /// </summary>
            internal int MaxRequests;
            internal int MaxQueue;
            /// <summary>
            /// Target window or nick name; set to "Status Window" when the -s switch is used.
            /// </summary>
            internal string Window;
            internal List<string> Lines = new List<string>();
            internal Server Server;
            /// <summary>
            /// Set by Pause and cleared by Start; it makes Start announce "Resuming" instead of
            /// "Playing".
            /// </summary>
            private bool paused;

            internal PlayFileItem(PlayFileServer playFileServer)
            {
                PlayFileServer = playFileServer;
            }

            /// <summary>
            /// Announces that the item is waiting in the queue, but only when the target window can
            /// be found.
            /// </summary>
            internal void Queue()
            {
                var formWindow = WindowControl.FindWindow(Window, Server);
                // Leading dots and backslashes are trimmed from the displayed path, so a relative
                // path such as .\x.txt shows as x.txt.
                if(formWindow != null) Scripting.ClientMessage("Queued '" + Files.ReplacePath(Filename).TrimStart(new [] { '.', '\\' }) + "' to " + Window + " with " + Delay + "ms delay", formWindow.Name, false, Quiet);
            }

            /// <summary>
            /// Detaches the tick handler but leaves the item in the list with its Pos intact, so a
            /// later Start continues from the same line.
            /// </summary>
            internal void Pause(bool show)
            {
                PlayFileServer.Timer.Tick -= TimerOnTick;
                paused = true;
                if(show) Queue();
            }

            /// <summary>
            /// Makes this item the one driving the shared timer. A server-wide pause keeps the
            /// timer off, and the Pause setter enables it again later.
            /// </summary>
            internal void Start()
            {
                var formWindow = WindowControl.FindWindow(Window, Server);
                if(formWindow != null) Scripting.ClientMessage((paused ? "Resuming" : "Playing") + " '" + Files.ReplacePath(Filename).TrimStart(new [] { '.', '\\' }) + "' to " + Window + " with " + Delay + "ms delay", formWindow.Name, false, Quiet);
                paused = false;
                PlayFileServer.Timer.Interval = Delay < 1 ? 1 : Delay;
                // Each call adds one more subscription, so Start is only called while the handler
                // is detached: on first play, or after Pause or Stop has removed it.
                PlayFileServer.Timer.Tick += TimerOnTick;
                if(!PlayFileServer.Pause) PlayFileServer.Timer.Start();
            }

            /// <summary>
            /// Changes the delay of this item and applies it at once to the shared timer, with the
            /// same clamp to at least 1ms.
            /// </summary>
            internal void SetInterval(int interval)
            {
                Delay = interval;
                PlayFileServer.Timer.Interval = Delay < 1 ? 1 : Delay;
            }

            /// <summary>
            /// Ends this item and hands the timer to the next head. With clear set, no next item is
            /// started; ClearPlays and "/play stop" rely on this while they remove items one by
            /// one.
            /// </summary>
            internal void Stop(bool clear)
            {
                PlayFileServer.Timer.Tick -= TimerOnTick;
                // Clipboard plays are named after a playqN.txt file in the config folder, and that
                // file is deleted if it exists. Delete errors are ignored so the rest of Stop
                // still runs.
                if(Clipboard && System.IO.File.Exists(Filename))
                {
                    try
                    {
                        System.IO.File.Delete(Filename);
                    }
                    catch {}
                }
                if (PlayFileServer.PlayFilesList.Contains(this)) PlayFileServer.PlayFilesList.Remove(this);
                // An open PlayCentral window is updated only if it shows this same server queue.
                if (Options.Options.MainForm.PlayCentral != null && Options.Options.MainForm.PlayCentral.PlayFileServer == PlayFileServer) Options.Options.MainForm.PlayCentral.RemoveItem();
                // An empty queue turns the shared timer off, because no handler is attached any
                // more.
                if(PlayFileServer.PlayFilesList.Count == 0)
                {
                    PlayFileServer.Timer.Stop();
                    return;
                }
                // The new head is started. If a priority item had paused it, it resumes from its
                // saved Pos.
                if (!clear) PlayFileServer.PlayFilesList[0].Start();
            }

            /// <summary>
            /// Plays the line at Pos and then advances. An empty line sends nothing but still
            /// counts as played, so the end checks run the same way.
            /// </summary>
            private void TimerOnTick(object sender, EventArgs e)
            {
                var wline = Lines[Pos];
                if (string.IsNullOrEmpty(wline))
                {
                    Pos++;
                    CheckExit();
                    PlayEnd(WindowControl.FindWindow(Window, Server));
                    return;
                }
                var formWindow = WindowControl.FindWindow(Window, Server);
                // By default each line is sent as a message to the target, in the form "/!msg
                // target line".
                var play = "/!msg " + Window + " " + wline;
                // With -c, or with -s and neither echo nor an alias, the line's identifiers are
                // expanded in a fresh Script bound to the target window's channel, server and, for
                // a private window, its user. The result is then run as a command line rather than
                // being wrapped in /!msg. Without a window, the raw line is run unchanged.
                if(Evaluate || (Offline && !Echo && string.IsNullOrEmpty(Alias)))
                {
                    if(formWindow != null)
                    {
                        var script = new Script(new CoreScript(Filename));
                        script.Channel = Scripting.FindChannel(formWindow);
                        script.Server = formWindow.Server;
                        script.Window = formWindow.Name;
                        script.User = (formWindow.WindowType == Utils.Enums.WindowType.Private && formWindow.Server != null && formWindow.Server.Users.ContainsKey(formWindow.WindowName)) ? formWindow.Server.Users[formWindow.WindowName] : null;
                        var parsedTokens = MetaIdentifiers.ParseIdentifiers(wline, false, false, script, 1, true);
                        play = MetaIdentifiers.ExecuteIdentifiers(script, Pos, parsedTokens, false);
                    }
                    else play = wline;
                }
                else if(!string.IsNullOrEmpty(Alias)) play = "/" + Alias + " " + Window + " " + wline;
                else if(Notice) play = "/!notice " + Window + " " + wline;
                // Echo only shows the text locally and replaces the send. With no window found,
                // the already built command text is echoed to status; a Status Window target
                // echoes the raw line to status; any other target echoes it into that window.
                if(Echo)
                {
                    if(formWindow == null) play = "/!echo -s " + play;
                    else if (Strings.Compare(Window, "Status Window", true)) play = "/!echo -s " + wline;
                    else play = "/!echo " + Window + " " + wline;
                }
                // Leading spaces are trimmed because an evaluated line may begin with them. The
                // command runs on this item's server.
                Scripting.ExecuteAlias(play.TrimStart(' '), Server.Name, null, 0, false, false, true);
                Pos++;
                // CheckExit comes first, so on the last line the item is already stopped and the
                // next one started before the PLAYEND handlers run.
                CheckExit();
                PlayEnd(formWindow);
            }

            /// <summary>
            /// Runs the PLAYEND handlers once the last line, sent or empty, has been played.
            /// </summary>
            private void PlayEnd(FormWindow formWindow)
            {
                // Pos only reaches Lines.Count after the final line, so these handlers run once
                // per item.
                if (Scripting.Events && Pos >= Lines.Count)
                {
                    // Without a window or server, the nick is taken from QuickConnect. The mask
                    // nick!*@* is what the handlers' access levels are checked against.
                    var serverNick = formWindow != null && formWindow.Server != null ? formWindow.Server.Nick : QuickConnect.Nick;
                    var userInfo = serverNick + "!*@*";
                    var lastFullPath = string.Empty;
                    for (var i = 0; i < Scripting.OnEvents.Count; i++)
                    {
                        var scriptCommands = Scripting.OnEvents[i];
                        string level;
                        // An entry is skipped if it has no trigger parameters, if its trigger is
                        // not PLAYEND, if its group is off, or if its access level does not match.
                        // It is also skipped if it comes from the same script file as the handler
                        // that fired just before it.
                        if (Strings.Compare(lastFullPath, scriptCommands.FullPath, true) || scriptCommands.TriggerParams == null ||
                            !Strings.Compare(scriptCommands.TriggerParams[1], "PLAYEND", true) || !Grouping.CheckGroup(scriptCommands) || !UserAccessLevels.CheckAccessLevel(scriptCommands.TriggerParams[0], userInfo, out level)) continue;
                        lastFullPath = scriptCommands.FullPath;
                        // Variables exposed to the handler: the matched level, the trigger level
                        // without its leading '+', the played file name, and the target window.
                        var vars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            { "$ulevel", level },
                            { "$clevel", scriptCommands.TriggerParams[0].TrimStart('+') },
                            { "$filename", Filename },
                            { "$pnick", Window }
                        };
                        var sc = new Script(scriptCommands);
                        // The global event counter is incremented for each event. Once it equals
                        // long.MaxValue - 1 it is left as is and 0 is used as the id.
                        var eventId = Scripting.EventId != long.MaxValue - 1 ? ++Scripting.EventId : 0;
                        Scripting.OnEvent(sc, "PLAYEND", eventId, string.Empty, null, null, formWindow != null ? formWindow.Server : null, formWindow != null ? formWindow.Name : string.Empty, new string[0], new string[0], new string[0], new string[0], new string[0], new string[0], vars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                    }
                }
            }

            /// <summary>
            /// If lines remain, it only refreshes the PlayCentral text. Otherwise it reports
            /// completion and calls Stop(false), which starts the next queued item.
            /// </summary>
            private void CheckExit()
            {
                if(Pos < Lines.Count)
                {
                    if (Options.Options.MainForm.PlayCentral != null && Options.Options.MainForm.PlayCentral.PlayFileServer == PlayFileServer)
                        Options.Options.MainForm.PlayCentral.UpdateText(this);
                    return;
                }
                var formWindow = WindowControl.FindWindow(Window, Server);
                if (formWindow != null) Scripting.ClientMessage(string.Format(Language.PlaybackOfComplete, Files.ReplacePath(Filename).TrimStart(new[] { '.', '\\' })), formWindow.Name, false, Quiet);
                Stop(false);
            }
        }

        /// <summary>
        /// Play queue of one server. The item at index 0 plays, while every other item waits or
        /// stays paused until it becomes head.
        /// </summary>
        internal class PlayFileServer
        {
            internal Server Server;
            /// <summary>
            /// A single timer shared by all items of this server; its interval is set by whichever
            /// item last started or changed its delay.
            /// </summary>
            internal Timer Timer = new Timer();
            internal List<PlayFileItem> PlayFilesList = new List<PlayFileItem>();
            private bool pause;
            internal PlayFileServer(Server server)
            {
                Server = server;
            }

            /// <summary>
            /// Server-wide pause. Setting it enables the timer only when not paused and the queue
            /// is not empty; the head keeps its handler, so unpausing continues on the same line.
            /// </summary>
            internal bool Pause
            {
                get { return pause; }
                set
                {
                    pause = value;
                    if (Timer != null) Timer.Enabled = (!pause && PlayFilesList.Count > 0);
                }
            }
        }

        /// <summary>
        /// One queue per server, created by PlayCmd on the first /play for that server.
        /// </summary>
        internal static Dictionary<Server, PlayFileServer> PlayFileServers = new Dictionary<Server, PlayFileServer>();

        /// <summary>
        /// Stops every play on a server. The list is copied to an array first because Stop removes
        /// items from the list during the loop, and clear is passed so no next item is started.
        /// </summary>
        internal static void ClearPlays(Server server)
        {
            if (!PlayFileServers.ContainsKey(server)) return;
            if (PlayFileServers[server].Timer != null) PlayFileServers[server].Timer.Enabled = false;
            var playFilesListArray = new PlayFileItem[PlayFileServers[server].PlayFilesList.Count];
            PlayFileServers[server].PlayFilesList.CopyTo(playFilesListArray);
            foreach (var playFiles in playFilesListArray) playFiles.Stop(true);
        }

        /// <summary>
        /// Handles /play. The arguments are [-switches] followed either by "stop" or by [alias]
        /// [target] filename [delay]; the filename is left out with -b.
        /// </summary>
        internal static void PlayCmd(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            if (server == null) return;

            PlayFileServer playFileServer;
            if (!PlayFileServers.ContainsKey(server))
            {
                playFileServer = new PlayFileServer(server);
                PlayFileServers.Add(server, playFileServer);
            }
            else playFileServer = PlayFileServers[server];

            // The quote-aware split keeps a quoted path together as one argument. Parsing starts
            // at index 1.
            var paramList = Strings.SplitQuotes(string.Join(" ", param), false);
            var i = 1;
            // With no arguments, it opens or focuses the PlayCentral window for this server,
            // closing one that shows another server first.
            if (i >= paramList.Count)
            {
                if (Options.Options.MainForm.PlayCentral != null && Options.Options.MainForm.PlayCentral.PlayFileServer != playFileServer)
                    Options.Options.MainForm.PlayCentral.Close();
                if (Options.Options.MainForm.PlayCentral == null)
                {
                    Options.Options.MainForm.PlayCentral = new PlayCentral(Options.Options.MainForm, playFileServer);
                    Options.Options.MainForm.PlayCentral.Show(MainForm.GetTopForm(Options.Options.MainForm));
                }
                Options.Options.MainForm.PlayCentral.Activate();
                return;
            }

            var thisAlias = string.Empty;
            var useAlias = false;
            var echo = false;
            var offline = false;
            var evaluate = false;
            var priority = false;
            var preset = false;
            var notice = false;
            var isTopic = false;
            var random = false;
            var topic = string.Empty;
            var maxQueue = -1;
            var maxRequests = -1;
            var randLine = -1;
            var singleLine = -1;

            //Parse params - params start with a '-'
            if (i < paramList.Count && !string.IsNullOrEmpty(paramList[i]) && paramList[i][0] == '-')
            {
                // Switch letters can be combined in one token. t takes the rest of the token as
                // the topic, so it must come last. q, m, l and f each read the digits that follow
                // them, with fallbacks of -1 for q and m and 1 for l and f. For example, "-cq5m2"
                // gives evaluate, queue limit 5 and request limit 2.
                for (var a = 0; a < paramList[i].Length; a++)
                {
                    int j;
                    switch (paramList[i][a])
                    {
                        case 'a':
                            useAlias = true;
                            break;
                        case 'e':
                            echo = true;
                            break;
                        case 's':
                            offline = true;
                            break;
                        case 'c':
                            evaluate = true;
                            break;
                        case 'p':
                            priority = true;
                            break;
                        case 'b':
                            preset = true;
                            break;
                        case 'n':
                            notice = true;
                            break;
                        case 'r':
                            random = true;
                            break;
                        case 'x':
                            isTopic = true;
                            break;
                        case 't':
                            //Topics
                            for (j = a + 1; j < paramList[i].Length; j++) { }
                            topic = paramList[i].Substring(a + 1, j - (a + 1));
                            a = j - 1;
                            break;
                        case 'q':
                            //Max queue size
                            for (j = a + 1; j < paramList[i].Length && Char.IsDigit(paramList[i][j]); j++) { }
                            maxQueue = Num.ToInt(paramList[i].Substring(a + 1, j - (a + 1)), -1);
                            a = j - 1;
                            break;
                        case 'm':
                            //Max requests
                            for (j = a + 1; j < paramList[i].Length && Char.IsDigit(paramList[i][j]); j++) { }
                            maxRequests = Num.ToInt(paramList[i].Substring(a + 1, j - (a + 1)), -1);
                            a = j - 1;
                            break;
                        case 'l':
                            //Random line from selection
                            for (j = a + 1; j < paramList[i].Length && Char.IsDigit(paramList[i][j]); j++) { }
                            randLine = Num.ToInt(paramList[i].Substring(a + 1, j - (a + 1)), 1);
                            a = j - 1;
                            break;
                        case 'f':
                            //Play from selection
                            for (j = a + 1; j < paramList[i].Length && Char.IsDigit(paramList[i][j]); j++) { }
                            singleLine = Num.ToInt(paramList[i].Substring(a + 1, j - (a + 1)), 1);
                            a = j - 1;
                            break;
                    }
                }
                i++;
            }

            var formWindow = WindowControl.GetFormWindow(window);
            // The default target is the Status Window when -s is used, and otherwise the current
            // window's name.
            var channel = offline ? "Status Window" : (formWindow != null ? formWindow.WindowName : string.Empty);
            var filename = string.Empty;
            var interval = 1000;

            // "stop" stops every item from the end of the list with clear set, so none of them
            // starts the next one, and then empties the queue.
            if (i < paramList.Count && Strings.Compare(paramList[i], "stop", true))
            {
                if (Options.Options.MainForm.PlayCentral != null && Options.Options.MainForm.PlayCentral.PlayFileServer == playFileServer)
                    Options.Options.MainForm.PlayCentral.Clear();
                for (var pos = playFileServer.PlayFilesList.Count - 1; pos >= 0; pos--)
                {
                    playFileServer.PlayFilesList[pos].Stop(true);
                }
                playFileServer.PlayFilesList.Clear();
                Scripting.ClientMessage("Play queue has been cleared", window, false, quiet);
                return;
            }

            //set alias <window> <text> - use alias instead of /msg
            if (useAlias && i < paramList.Count)
            {
                thisAlias += paramList[i];
                i++;
            }

            // The argument is taken as the target only if another argument follows it and that
            // next argument is not numeric. In "/play #chan a.txt" the target is #chan; in "/play
            // a.txt 500" it stays the current window.
            if (!offline && i + 1 < paramList.Count && !Num.IsNumeric(paramList[i + 1]))
            {
                channel = paramList[i]; //set target
                i++;
            }
            else if (!offline && formWindow != null && formWindow.WindowType == Utils.Enums.WindowType.Status)
            {
                Scripting.ShowScriptError(script, "/play: cannot play to this window", line);
                return;
            }

            //check maximum queue size
            if (maxQueue > 0 && playFileServer.PlayFilesList.Count > maxQueue)
            {
                Scripting.ClientMessage("Play queue at max. size of " + (playFileServer.PlayFilesList.Count - 1), window, false, quiet);
                return;
            }

            //check maximum requests
            if (maxRequests > 0 && GetRequestCount(playFileServer, channel) + 1 > maxRequests)
            {
                Scripting.ClientMessage("User exceeded play request limit of " + maxRequests, window, false, quiet);
                return;
            }

            //Get filename
            if (!preset)
            {
                if (i >= paramList.Count)
                {
                    Scripting.ShowScriptError(script, "/play: " + Language.InvalidParameters, line);
                    return;
                }
                // The path is resolved through FindPath and must exist before any lines are read.
                filename = Files.FindPath(paramList[i]);
                if (!File.Exists(filename))
                {
                    Scripting.ShowScriptError(script, "/play: " + string.Format(Language.UnableToOpen0, filename), line);
                    return;
                }
                i++;
            }

            //Get interval (if any)
            if (i < paramList.Count) interval = Num.ToInt(paramList[i], 0);

            List<string> line1 = new List<string>();
            // Reads clipboard text, preferring Unicode, and splits it on Environment.NewLine. An
            // empty first line, or any exception while reading, ends with the clipboard error.
            if (preset)
            {
                try
                {
                    var iData = Clipboard.GetDataObject() as DataObject;
                    if (iData != null)
                    {
                        var text = string.Empty;
                        if (iData.GetDataPresent(DataFormats.UnicodeText)) text = (string)iData.GetData(DataFormats.UnicodeText);
                        else if (iData.GetDataPresent(DataFormats.Text)) text = (string)iData.GetData(DataFormats.Text);
                        var lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                        if (lines.Length == 0 || string.IsNullOrEmpty(lines[0]))
                        {
                            Scripting.ShowScriptError(script, "/play: " + Language.CannotPlayClipboard, line);
                            return;
                        }
                        for (var j = 0; j < lines.Length; j++) line1.Add(lines[j]);
                    }
                }
                catch
                {
                    Scripting.ShowScriptError(script, "/play: " + Language.CannotPlayClipboard, line);
                    return;
                }

                // Picks the first unused name playqN.txt in the config folder; if playq1 and
                // playq2 exist, it picks playq3.txt. This code only chooses the name, and Stop
                // deletes that file if it exists.
                var k = 1;
                while (File.Exists(Path.Combine(Program.ConfDir, "playq" + k + ".txt"))) k++;
                filename = Path.Combine(Program.ConfDir, "playq" + k + ".txt");
            }
            else if (!string.IsNullOrEmpty(topic))
            {
                bool found;
                // With -t, only the lines of that INI section are played, and a missing section is
                // an error.
                line1 = Ini.ReadIni(Files.ReadInvalidFile(filename), topic, false, out found);
                if (!found)
                {
                    Scripting.ShowScriptError(script, "/play: topic section '" + topic + "' not found in '" + filename + "'", line);
                    return;
                }
            }
            else line1 = Files.ReadInvalidFile(filename);
            if(string.IsNullOrEmpty(topic) && !isTopic && (random || randLine > -1 || singleLine > -1))
            {
                if (line1.Count > 0 && Num.IsIntNumeric(paramList[0])) paramList.RemoveAt(0);
            }
            // Nothing to play: it returns without a message.
            if (line1.Count == 0) return;

            if (string.IsNullOrEmpty(topic))
            {
                if (randLine > -1)
                {
                    if (randLine > line1.Count) return;
                    randLine = randLine > 0 ? randLine - 1 : randLine;
                    line1 = new List<string> { line1[randLine] };
                }
                else if (random) line1 = new List<string> {line1[TextNumbers.Randgen.Next(0, line1.Count)]};
                else if (singleLine > -1)
                {
                    if (singleLine > line1.Count) return;
                    singleLine = singleLine > 0 ? singleLine - 1 : singleLine;
                    var f = new List<string>();
                    for (var j = singleLine; j < line1.Count; j++) f.Add(line1[j]);
                    line1 = f;
                }
            }

            var playFileItem = new PlayFileItem(playFileServer)
            {
                Filename = filename,
                Alias = thisAlias,
                Notice = notice,
                Echo = echo,
                Offline = offline,
                Evaluate = evaluate,
                Priority = priority,
                Quiet = quiet,
                Clipboard = preset,
                Random = random,
                Topic = topic,
                Delay = interval,
                Window = channel,
                Server = server,
                MaxRequests = maxRequests,
                MaxQueue = maxQueue,
                Lines = line1
            };

            // A priority item pauses the current head, which stays in the list at index 1, then
            // takes index 0 and starts. When it finishes, Stop resumes the paused item.
            if (priority)
            {
                //Priority always at top of queue, & pause current playback
                if (playFileServer.PlayFilesList.Count > 0) playFileServer.PlayFilesList[0].Pause(true);
                playFileServer.PlayFilesList.Insert(0, playFileItem);
                if (Options.Options.MainForm.PlayCentral != null && Options.Options.MainForm.PlayCentral.PlayFileServer == playFileServer)
                    Options.Options.MainForm.PlayCentral.AddItem(playFileItem, true);
                playFileItem.Start();
            }
            else
            {
                playFileServer.PlayFilesList.Add(playFileItem);
                if (Options.Options.MainForm.PlayCentral != null && Options.Options.MainForm.PlayCentral.PlayFileServer == playFileServer)
                    Options.Options.MainForm.PlayCentral.AddItem(playFileItem, false);
                // A normal item starts only when it is the only item in the queue; otherwise it is
                // just announced as queued.
                if (playFileServer.PlayFilesList.Count == 1) playFileItem.Start();
                else playFileItem.Queue();
            }
        }

        /// <summary>
        /// Returns a property of a queued item on the script's server. A single numeric parameter
        /// is a 1-based position, where 0 returns the total count. A single name finds the first
        /// item for that window. A name and a number N finds the Nth item for that window, where 0
        /// returns GetRequestCount for it. An empty string is returned when no item is found or the
        /// property is unknown.
        /// </summary>
        internal static string PlayIdent(List<string> parameters, Script script, string property)
        {
            var playFilesList = new List<PlayFileItem>();
            PlayFileServer playFileServer = null;
            if (script != null && script.Server != null && PlayFileServers.ContainsKey(script.Server))
            {
                playFileServer = PlayFileServers[script.Server];
                playFilesList = PlayFileServers[script.Server].PlayFilesList;
            }
            PlayFileItem playFileItem = null;
            if (parameters.Count == 1)
            {
                if (Num.IsNumeric(parameters[0]))
                {
                    //play(position)
                    var position1 = Num.ToInt(parameters[0], 0);
                    if (position1 == 0) return playFilesList.Count.ToString(); //return count
                    position1--;
                    if (position1 > -1 && playFilesList.Count > 0 && position1 < playFilesList.Count)
                        playFileItem = playFilesList[position1];
                }
                else
                {
                    //this window position
                    for (var position1 = 0; position1 < playFilesList.Count; position1++)
                    {
                        if (!Strings.Compare(parameters[0], playFilesList[position1].Window, true)) continue;
                        playFileItem = playFilesList[position1];
                        break;
                    }
                }
            }
            else
            {
                var position1 = Num.ToInt(parameters[1], 0);
                if (position1 == 0) return GetRequestCount(playFileServer, parameters[0]).ToString(); //return count

                var count = 0;
                for (var j = 0; j < playFilesList.Count; j++)
                {
                    if (!Strings.Compare(parameters[0], playFilesList[j].Window, true)) continue;
                    count++;
                    if (count != position1) continue;
                    playFileItem = playFilesList[j];
                    break;
                }
            }

            if (playFileItem != null)
            {
                switch (property.ToLower())
                {
                    case ".type":
                        return string.IsNullOrEmpty(playFileItem.Topic) ? "file" : "topic";
                    case ".fname":
                        return playFileItem.Filename;
                    case ".topic":
                        return playFileItem.Topic;
                    case ".pos":
                        return playFileItem.Pos.ToString();
                    case ".lines":
                        return playFileItem.Lines.Count.ToString();
                    case ".delay":
                        return playFileItem.Delay.ToString();
                    case ".status":
                        // A server-wide pause reports "paused" for every item. Otherwise only the
                        // head reports "playing".
                        if (playFileServer != null && playFileServer.Pause) return "paused";
                        if (playFilesList.Count > 0 && playFilesList[0] == playFileItem) return "playing";
                        return "queued";
                    default:
                        // An empty property returns the item's target window name, or "Status
                        // Window" for a status window.
                        if (string.IsNullOrEmpty(property))
                        {
                            var formWindow = WindowControl.FindWindow(playFileItem.Window, playFileItem.Server);
                            if (formWindow != null) return formWindow.WindowType != Utils.Enums.WindowType.Status ? formWindow.WindowName : "Status Window";
                        }
                        break;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Rewrites the [Play] section of config.ini with keys n0, n1 and so on, in the
        /// dictionary's enumeration order, keeping the rest of the file.
        /// </summary>
        internal static void Save()
        {
            bool readError;
            var lines = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out readError);
            Ini.RemIni(lines, "Play");
            var pos = 0;
            foreach(var playFilePreset in PlayFilePresets.Values)
            {
                Ini.WriteIni(lines, "Play", "n" + pos, BuildItem(playFilePreset));
                pos++;
            }
            Files.SaveConfig(String.Join(Environment.NewLine, lines.ToArray()), readError);
        }

        /// <summary>
        /// Joins a preset's fields with '¦' in the order LoadPresets reads them back: name, quoted
        /// file path, method, text, window, delay, priority and hide.
        /// </summary>
        internal static string BuildItem(PlayFilePreset playFilePreset)
        {
            return playFilePreset.Name + "¦" + Strings.Qt(Files.ReplacePath(playFilePreset.File)) + "¦" + playFilePreset.Method + "¦" + playFilePreset.Text + "¦" + playFilePreset.Window + "¦" + playFilePreset.Delay + "¦" + playFilePreset.Priority + "¦" + playFilePreset.Hide;
        }

        internal class PlayFilePreset
        {
            internal string Name;
            internal string File;
            internal int Method;
            internal string Text;
            internal string Window;
            internal int Delay;
            internal bool Priority;
            internal bool Hide;
        }

        /// <summary>
        /// Preset names are case-insensitive; on load, a later duplicate name is ignored and the
        /// first one is kept.
        /// </summary>
        internal static Dictionary<string, PlayFilePreset> PlayFilePresets = new Dictionary<string, PlayFilePreset>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Finds the [Play] header in the loaded config lines and reads entries until a blank line
        /// or the next section header. Lines with no '=' or starting with '=' are skipped. The
        /// value after '=' is split on '¦' into at least eight fields.
        /// </summary>
        internal static void LoadPresets()
        {
            PlayFilePresets.Clear();
            for (var i = 0; i < Options.Options.FirstRunOptions.Count; i++)
            {
                if (!Strings.Compare(Options.Options.FirstRunOptions[i], "[Play]", true)) continue;
                for (var j = i + 1; j < Options.Options.FirstRunOptions.Count; j++)
                {
                    if (string.IsNullOrEmpty(Options.Options.FirstRunOptions[j])) return;
                    if (Options.Options.FirstRunOptions[j][0] == '[') return;

                    var line = Options.Options.FirstRunOptions[j];
                    var pos = Strings.FindFirstChar(line, '=');
                    if (pos <= 0) continue;
                    var itemParam = line.Substring(pos + 1, line.Length - pos - 1).Split('¦');
                    if (PlayFilePresets.ContainsKey(itemParam[0])) continue;
                    PlayFilePresets.Add(itemParam[0], new PlayFilePreset
                    {
                        Name = itemParam[0],
                        File = Files.FindPath(itemParam[1]),
                        Method = Num.ToInt(itemParam[2], 0),
                        Text = itemParam[3],
                        Window = itemParam[4],
                        Delay = Num.ToInt(itemParam[5], 1000),
                        Priority = Strings.IsBool(itemParam[6]),
                        Hide = Strings.IsBool(itemParam[7])
                    });
                }
            }
        }

        /// <summary>
        /// Counts the items whose target matches the window name case-insensitively, skipping index
        /// 0, the playing item. For the queue [#a, #a, #b, #a] and the name #a it returns 2.
        /// </summary>
        private static int GetRequestCount(PlayFileServer playFileServer, string window)
        {
            if (playFileServer == null) return 0;
            var count = 0;
            for (int i = 0; i < playFileServer.PlayFilesList.Count; i++)
            {
                if (Strings.Compare(window, playFileServer.PlayFilesList[i].Window, true) && i != 0) count++;
            }
            return count;
        }
    }
}
