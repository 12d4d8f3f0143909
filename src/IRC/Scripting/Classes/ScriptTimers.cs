/*
 * Implements the script /timer and /timers commands. AddTimer splits the command words into a
 * name, switches, an optional HH:MM timestamp, a repeat count, an interval and a command. It then
 * lists, halts, pauses, resumes, fires, updates or creates entries in the shared Timers
 * dictionary. Each TimerPlus drives either a MultimediaTimer or a System.Threading.Timer; when
 * that elapses it stops itself, runs Execute on the main form's thread, and either re-arms with
 * the next delay or disposes itself once its repetitions are used up. RemoveServerTimers and
 * AssociateServerTimers detach timers from a server connection or bind them to one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class ScriptTimers
    {
        /// <summary>
        /// Live timers keyed by name, compared case-insensitively so /timerFoo and /timerfoo share
        /// one entry. AddTimer inserts entries and TimerPlus.Dispose removes them, so every loop
        /// here that may dispose timers first copies Keys into an array.
        /// </summary>
        internal static readonly Dictionary<string, TimerPlus> Timers = new Dictionary<string, TimerPlus>(StringComparer.OrdinalIgnoreCase);
        private static string lastTimer = string.Empty;

        /// <summary>
        /// Name of the timer most recently created or updated by AddTimer, in the case it was
        /// typed; for an auto-numbered timer it is the number that was chosen.
        /// </summary>
        internal static string LastTimer
        {
            get
            {
                return lastTimer;
            }
        }

        internal static void AddTimer(string[] param, bool quiet, string window, Script script, int line)
        {
            // timervb keeps the name as typed, for LastTimer; timerind becomes the lookup key. The
            // Count value is overwritten on both branches below.
            string timervb = Timers.Count.ToString();
            int tempind = 1;
            string timerind = tempind.ToString();
            bool wildcardmatch = false;

            // param[0] is the command word, and anything past the six characters of /timer is a
            // suffix. For /timerfoo the suffix is foo, wildcardmatch is true and the name is foo.
            // For /timers the suffix compares equal to S, so wildcardmatch stays false and the
            // name is cleared.
            if (param[0].Length > 6)
            {
                // extract number from comand if included eg. /timer2
                timerind = param[0].Substring(6, param[0].Length - 6);
                wildcardmatch = !timerind.Compare("S", true);
                timervb = timerind;
                if (!wildcardmatch)
                    timerind = string.Empty;
            }
            else
            {
                // No suffix: pick the lowest unused number, counting up from 1. With timers 1 and
                // 2 registered, the loop stops at 3.
                while (Timers.ContainsKey(timerind))
                {
                    tempind += 1;
                    timerind = tempind.ToString();
                }
                timervb = timerind;
            }

            // Keys match case-insensitively anyway, but Name and all messages use this lowercased
            // form.
            timerind = timerind.ToLower();
            // Listing mode is a bare command word, or /timers with any arguments except a leading
            // off. A named /timerfoo with no arguments lists the timers matching foo as a wildcard
            // pattern; /timer or /timers lists every timer.
            if (param.Length == 1 || (param[0].Compare("/timers", true) && (param.Length < 2 || !param[1].Compare("off", true))))
            {
                if (wildcardmatch)
                {
                    int hits = 0;
                    var keys = new string[Timers.Count];
                    Timers.Keys.CopyTo(keys, 0);

                    foreach (string timerkey in keys)
                    {
                        // Each key from the snapshot is rechecked with ContainsKey before it is
                        // read.
                        if (Timers.ContainsKey(timerkey) && timerind.WildCard(true).IsMatch(timerkey))
                        {
                            TimerPlus timer = Timers[timerkey];
                            // Interval display is milliseconds for -m and -h timers, otherwise
                            // whole seconds by integer division of OrgInterval, so 1500 shows as
                            // 1s. A timestamp, when present, follows the name.
                            Scripting.ClientMessage(string.Format(Language.Timer0Delay1,
                                                                  timer.Name + (!string.IsNullOrEmpty(timer.Timestamp)
                                                                                    ? " " + timer.Timestamp
                                                                                    : string.Empty),
                                                                  timer.Mmt || timer.High
                                                                      ? timer.OrgInterval + "ms"
                                                                      : (timer.OrgInterval / 1000) + "s", timer.Reps,
                                                                  timer.Max, timer.Command, false), window, false,
                                                    false);
                            hits++;
                        }

                    }
                    if (hits == 0)
                    {
                        Scripting.ClientMessage(Language.Timer0NotActive.Format(timerind), window, false, false);
                    }
                }
                else
                {
                    if (Timers.Count == 0)
                        Scripting.ClientMessage(Language.NoActiveTimers, window, false, false);
                    else
                    {
                        // Prints a header line, then one line per registered timer in dictionary
                        // order.
                        Scripting.ClientMessage("{0}:".Format(Language.ActiveTimers), window, false, false);
                        foreach (string timerkey in Timers.Keys)
                        {
                            TimerPlus timer = Timers[timerkey];
                            Scripting.ClientMessage(string.Format(Language.Timer0Delay1, timer.Name + (!string.IsNullOrEmpty(timer.Timestamp) ? " " + timer.Timestamp : string.Empty), timer.Mmt || timer.High ? timer.OrgInterval + "ms" : (timer.OrgInterval / 1000) + "s", timer.Reps, timer.Max, timer.Command, false), window, false, false);
                        }
                    }
                }
                return;
            }

            // index walks param. Slot 1 holds either off or a switch word starting with '-'; after
            // it come the optional timestamp, then reps, interval and command.
            int index = 1;
            // off is only recognised in slot 1, before any switches are read, so /timer -p off
            // does not reach the off branch.
            bool offTimer = index < param.Length && param[index].Compare("off", true);
            bool ansync = false;
            bool real = false;
            bool pause = false;
            bool resume = false;
            bool execute = false;
            bool high = false;
            bool mmt = false;
            bool offline = false;
            bool catchUp = false;
            // Each letter of the switch word sets one flag. Unknown letters and the leading '-'
            // fall to default and are ignored; q does nothing here because quiet arrives through
            // the quiet parameter.
            if (index < param.Length && string.IsNullOrEmpty(param[index]) == false && param[index][0] == '-')
            {
                for (int j = 0; j < param[index].Length; j++)
                {
                    switch (param[index][j])
                    {
                        case 'q':   // quiet mode
                            continue;
                        case 'c':
                            catchUp = true;
                            continue;
                        case 'e':
                            execute = true;
                            continue;
                        case 'o': // offline timer
                            offline = true;
                            continue;
                        case 'm':   // interval in milliseconds
                            // m only changes the unit of the interval.
                            high = true;
                            continue;
                        case 'h':   // high performance
                            // h implies m and also selects the MultimediaTimer in TimerPlus.
                            high = true;
                            mmt = true;
                            continue;
                        case 'p':
                            // p is a soft pause: the timer keeps firing and counting reps, but
                            // Execute skips the command.
                            pause = true;
                            continue;
                        case 'P':   // Pause real time
                            // P takes the same pause branch and also stops the underlying timer.
                            real = true;
                            continue;
                        case 'r':   // Resume real time
                            resume = true;
                            continue;
                        case 'i':
                            // i makes the timer follow the selected window on every run and
                            // exempts it from RemoveServerTimers.
                            ansync = true;
                            continue;
                        default:
                            continue;
                    }
                }
                // Consume the switch word so index points at the timestamp or reps.
                index++;
            }
            // turn off/stop timer
            if (offTimer)
            {
                // Plain /timer off with no name does nothing and returns. /timers off disposes
                // every timer.
                if (param[0].Compare("/timer", true) == false)
                {
                    if (param[0].Compare("/timers", true))
                    {
                        var tempKeys = new string[Timers.Count];
                        Timers.Keys.CopyTo(tempKeys, 0);

                        foreach (string timerKey in tempKeys)
                        {
                            if (Timers.ContainsKey(timerKey))
                            {
                                // Dispose removes the entry from Timers, which is why the loop
                                // walks a snapshot and rechecks ContainsKey.
                                Timers[timerKey].Dispose();
                            }
                        }


                        Scripting.ClientMessage(Language.AllTimersHalted, window, false, quiet);
                        return;
                    }

                    // A name containing * or ? halts every matching timer and reports how many.
                    // Otherwise only an exact name is halted, and a name that is missing produces
                    // no message.
                    if (timerind.IndexOf("*", StringComparison.Ordinal) > -1 || timerind.IndexOf("?", StringComparison.Ordinal) > -1)
                    {
                        int hits = 0;
                        var keys = new string[Timers.Count];
                        Timers.Keys.CopyTo(keys, 0);

                        foreach (string timerkey in keys)
                        {
                            if (Timers.ContainsKey(timerkey) && timerind.WildCard(true).IsMatch(timerkey))
                            {
                                Timers[timerkey].Dispose();
                                hits++;
                            }
                        }
                        Scripting.ClientMessage(Language._0TimersMatching0Removed.Format(hits.ToString(), timerind), window, false, quiet);
                    }
                    else
                    {

                        if (Timers.ContainsKey(timerind))
                        {
                            // Dispose stops the timer and unregisters it before the halt is
                            // reported.
                            Timers[timerind].Dispose();
                            Scripting.ClientMessage(Language.Timer0Halted.Format(timerind), window, false, quiet);
                        }
                    }
                }
                return;
            }
            // pause the timer
            if (pause || real)
            {
                // An exact name wins; otherwise the name is tried as a wildcard pattern. If
                // nothing matches, control falls through to the resume and creation steps below
                // instead of returning.
                if (Timers.ContainsKey(timerind) == false)
                {
                    int hits = 0;
                    var keys = new string[Timers.Count];
                    Timers.Keys.CopyTo(keys, 0);

                    foreach (string timerkey in keys)
                    {
                        if (Timers.ContainsKey(timerkey) && timerind.WildCard(true).IsMatch(timerkey))
                        {
                            // With real true (the P switch) Pause also disables the underlying
                            // timer.
                            Timers[timerkey].Pause(real);
                            hits++;
                        }
                    }
                    if (hits > 0)
                    {
                        Scripting.ClientMessage(string.Format(Language._0TtimersMatching1Paused, hits, timerind), window, false, quiet);
                        return;
                    }
                }
                else
                {
                    // Pausing an exact name always reports success, even if the timer was already
                    // paused.
                    Timers[timerind].Pause(real);
                    Scripting.ClientMessage(Language.Timer0Paused.Format(timerind), window, false, quiet);
                    return;
                }
            }
            // resume the timer
            if (resume)
            {
                // Same lookup as pausing: exact name first, then wildcard, falling through when
                // nothing matches.
                if (Timers.ContainsKey(timerind) == false)
                {
                    int hits = 0;
                    var keys = new string[Timers.Count];
                    Timers.Keys.CopyTo(keys, 0);

                    foreach (string timerkey in keys)
                    {
                        if (Timers.ContainsKey(timerkey) && timerind.WildCard(true).IsMatch(timerkey))
                        {
                            Timers[timerkey].Resume();
                            hits++;
                        }
                    }
                    if (hits > 0)
                    {
                        Scripting.ClientMessage(string.Format(Language._0TimersMatching1Resumed, hits, timerind), window, false, quiet);
                        return;
                    }
                }
                else
                {
                    // Resume also serves timers that are not paused, because of the
                    // IgnoreFirstDueTime branch inside it.
                    Timers[timerind].Resume();
                    Scripting.ClientMessage(Language.Timer0Resumed.Format(timerind), window, false, quiet);
                    return;
                }

            }
            // -e runs the timer's command immediately through Execute. That counts as a repetition
            // and re-arms or disposes the timer just as a scheduled run would.
            if (execute)
            {
                if (Timers.ContainsKey(timerind))
                {
                    Timers[timerind].Execute();
                }
                return;
            }
            // if not turning off timer then we need at least 3 params
            if (index + 3 > param.Length)
            {
                // An unmatched pause or resume with too few arguments returns without reporting an
                // error.
                if (resume || pause || real)
                    return;
                Scripting.ShowScriptError(script, param[0] + ": " + Language.InsufficientParameters, line);
                return;
            }
            // timestamp timer?
            string timestamp = string.Empty;
            // A word containing ':' is taken as an HH:MM time of day; it shifts reps and interval
            // one slot to the right.
            if (param[index].IndexOf(':') > -1)
            {
                timestamp = param[index];
                index++;
            }
            // repetitions
            double rt = param[index].ExtractNumber().ToDouble(-1);
            index++;

            // interval
            double it = param[index].ExtractNumber().ToDouble(-1);
            index++;
            // index - 2 and index - 1 are the reps and interval words just consumed. Values above
            // Int32.MaxValue are rejected because both are cast to int later.
            if (param[index - 2].IsNumeric() == false ||
                param[index - 1].IsNumeric() == false ||
                rt > Int32.MaxValue ||
                it > Int32.MaxValue)
            {
                Scripting.ShowScriptError(script, param[0] + ": " + Language.InvalidParameters, line);
                return;
            }
            // Negative reps become 0, which Execute treats as unlimited.
            if (rt < 0)
            {
                rt = 0;
            }
            if (string.IsNullOrEmpty(timestamp) == false)
            {
                // min interval of 1 second for timestamps
                if (it < 1)
                    it = 1;
            }
            else
            {
                // Zero is kept for timers without a timestamp, because it selects the run-now path
                // at the end.
                if (it < 0)
                {
                    it = 0;
                }
            }
            //Command to perform
            string command = string.Join(" ", param, index, param.Length - index);
            // The command is parsed once into a CoreScript tied to the calling script's path,
            // which is empty outside a script. Execute replays this CoreScript on every run.
            CoreScript coreScript = new CoreScript(script != null ? script.FullPath : string.Empty);
            Parser.Parse(coreScript, command, line, false);


            Server myServer = null;
            // The window and server come from the calling script when there is one, otherwise from
            // the window the command was typed in.
            FormWindow frmForm = WindowControl.GetFormWindow(window);
            if (script != null)
            {
                frmForm = WindowControl.GetFormWindow(script.Window);
                myServer = script.Server;
            }
            else if (frmForm != null)
            {
                myServer = frmForm.Server;
            }

            // With no server, or one that is neither connected nor connecting, the timer is forced
            // offline, so Execute does not halt it for a missing server and a disconnect does not
            // remove it.
            if (myServer == null || (myServer.IsConnected == false && myServer.IsConnecting == false))
                offline = true;

            ZensaLix.IRC.Core.Channel.Channel channel = null;
            User user = null;
            string windowString = string.Empty;
            // Channel and user are captured now. The user is the client's own User record on that
            // server, looked up by its current nick.
            if (frmForm != null)
            {
                channel = Scripting.FindChannel(frmForm);
                user = myServer != null && myServer.Users.ContainsKey(myServer.Nick) ? myServer.Users[myServer.Nick] : null;
                windowString = frmForm.Name;
            }

            // Reusing a name updates the existing TimerPlus in place instead of creating a second
            // one, and its count restarts at 0.
            if (Timers.ContainsKey(timerind))
            {
                TimerPlus timerPlus = Timers[timerind];
                timerPlus.Enabled = false; // disable the timer so it doesn't get double activated
                // Resume clears any pause state so the updated timer runs normally.
                timerPlus.Resume();
                timerPlus.CurrentCount = 0;
                timerPlus.Command = command;
                timerPlus.CatchUp = catchUp;
                timerPlus.Max = (int)rt;
                timerPlus.Quiet = quiet;
                timerPlus.CoreScript = coreScript;
                timerPlus.Line = line;
                timerPlus.Server = myServer;
                timerPlus.Channel = channel;
                timerPlus.User = user;
                timerPlus.Window = windowString;
                timerPlus.Mmt = mmt;
                timerPlus.High = high;
                timerPlus.Ansync = ansync;
                timerPlus.Offline = offline;
                timerPlus.Timestamp = timestamp;
                // For a timestamped timer, the first delay is the time until the next HH:MM, and
                // OrgInterval keeps the raw interval word for display.
                if (string.IsNullOrEmpty(timestamp) == false)
                {
                    timerPlus.Interval = GetIntervalFromTime(timestamp);
                    timerPlus.OrgInterval = (int)it;
                    timerPlus.Enabled = true;
                }
                else if (it > 0)
                {
                    // Without -m or -h the interval is in seconds, so 5 becomes 5000 ms. A product
                    // too large for int can wrap negative and is then clamped to 0.
                    int newInterval = high ? (int)it : (int)it * 1000;
                    if (newInterval < 0)
                        newInterval = 0;
                    timerPlus.Interval = newInterval;
                    // This reads the same object as timerPlus, so OrgInterval equals the interval
                    // just set.
                    timerPlus.OrgInterval = Timers[timerind].Interval;
                    timerPlus.Enabled = true;
                }
                else
                {
                    // For interval 0, a 1 ms interval is set and the timer stays disabled; the
                    // run-now step at the end decides when it starts.
                    timerPlus.Interval = 1;
                    timerPlus.OrgInterval = 1;
                }
            }
            else
            {
                TimerPlus newTimer = new TimerPlus();
                // Registered under timerind, the same string assigned to Name below, which Dispose
                // later uses to remove the entry.
                Timers.Add(timerind, newTimer);
                newTimer.Command = command;
                newTimer.CatchUp = catchUp;
                newTimer.Name = timerind;
                newTimer.Max = (int)rt;
                newTimer.Quiet = quiet;
                newTimer.CoreScript = coreScript;
                newTimer.Line = line;
                newTimer.Server = myServer;
                newTimer.Channel = channel;
                newTimer.User = user;
                newTimer.Window = windowString;
                newTimer.Mmt = mmt;
                newTimer.High = high;
                newTimer.Ansync = ansync;
                newTimer.Offline = offline;
                newTimer.Timestamp = timestamp;
                if (string.IsNullOrEmpty(timestamp) == false)
                {
                    newTimer.Interval = GetIntervalFromTime(timestamp);
                    newTimer.OrgInterval = (int)it;
                    newTimer.Enabled = true;
                }
                else if (it > 0)
                {
                    int newInterval = high ? (int)it : (int)it * 1000;
                    if (newInterval < 0)
                        newInterval = 0;
                    newTimer.Interval = newInterval;
                    newTimer.OrgInterval = newTimer.Interval;
                    newTimer.Enabled = true;
                }
                else
                {
                    newTimer.Interval = 1;
                    newTimer.OrgInterval = 1;
                }
            }
            // LastTimer gets the name as typed, not the lowercased key.
            lastTimer = timervb;
            Scripting.ClientMessage(Language.Timer0Activated.Format(timerind), window, false, quiet);
            // Interval 0 means run now. Inside a script the start is deferred: IgnoreFirstDueTime
            // is set and a resume (-r) command for this timer is queued on the script's RunAfter
            // list, and Resume then enables the timer. Outside a script the timer is enabled at
            // once with its 1 ms interval.
            if (it == 0)
            {
                // Execute the timer now
                if (script != null)
                {
                    Timers[timerind].IgnoreFirstDueTime = true;
                    script.RunAfter.Add(".!timer" + timerind + " -r");
                }
                else if (Timers.ContainsKey(timerind))
                    Timers[timerind].Enabled = true;
            }
        }

        /// <summary>
        /// Disposes the timers bound to server, skipping -i timers, which follow the selected
        /// window instead. With disconnect true, timers marked offline also survive.
        /// </summary>
        internal static void RemoveServerTimers(Server server, bool disconnect)
        {
            var keys = new string[Timers.Count];
            Timers.Keys.CopyTo(keys, 0);

            foreach (string timerkey in keys)
            {
                if (Timers.ContainsKey(timerkey) && !Timers[timerkey].Ansync && Timers[timerkey].Server == server)
                {
                    if (disconnect && Timers[timerkey].Offline)
                        continue;
                    Timers[timerkey].Dispose();
                }
            }
        }
        /// <summary>
        /// Binds every -i timer to server. Their Execute replaces it again from the selected window
        /// on each run.
        /// </summary>
        internal static void AssociateServerTimers(Server server)
        {
            var keys = new string[Timers.Count];
            Timers.Keys.CopyTo(keys, 0);

            foreach (string timerkey in keys)
            {
                if (Timers.ContainsKey(timerkey) && Timers[timerkey].Ansync)
                {
                    Timers[timerkey].Server = server;
                }
            }
        }
        /// <summary>
        /// Get the time span from the 24 hour timestamp
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        private static long GetIntervalFromTime(string timestamp)
        {
            // Builds today's date plus the hour and minute parts. A missing or non-numeric part
            // counts as 0, and parts after the minutes are ignored. If that moment has passed it
            // moves to tomorrow: at 23:30, 01:15 becomes tomorrow 01:15, which is 6,300,000 ms
            // away. A time equal to now gives 0.
            string[] timeparts = timestamp.Split(':');
            DateTime now = DateTime.Now;
            DateTime future = DateTime.Today;
            if (timeparts.Length >= 1)
            {
                future = future.AddHours(timeparts[0].ToDouble(0));
            }
            if (timeparts.Length >= 2)
            {
                future = future.AddMinutes(timeparts[1].ToDouble(0));
            }
            if (now > future)
            {
                future = future.AddDays(1);
            }
            return (long)(future - now).TotalMilliseconds;
        }

        /// <summary>
        /// Wraps one scheduled command. Enable arms either a MultimediaTimer (-h) or a
        /// System.Threading.Timer. Each fire disables it in Elapsed and runs Execute, and Execute
        /// re-arms it with a newly computed delay, so the timer behaves as one-shot even though it
        /// is created periodic.
        /// </summary>
        internal sealed class TimerPlus
        {
            private System.Threading.Timer timer;
            private MultimediaTimer mmtimer;
            /// <summary>
            /// Serialises the two Elapsed callbacks while they record dueTime and synchronously
            /// invoke Execute.
            /// </summary>
            private readonly object lockObject = new object();
            private bool catchUp;
            private string command = string.Empty;
            private int currentCount;
            private string name = string.Empty;
            /// <summary>
            /// Defaults to 1; Execute treats 0 as unlimited.
            /// </summary>
            private long max = 1;
            private bool quiet;
            private CoreScript coreScript;
            private bool enabled;
            /// <summary>
            /// Milliseconds; 100 until AddTimer sets a value.
            /// </summary>
            private long interval = 100;
            private long orgInterval = 100;
            private bool mmt;
            private bool high;
            private bool ansync;
            private bool offline;
            private Server server;
            private ZensaLix.IRC.Core.Channel.Channel channel;
            private User user;
            private bool paused;
            /// <summary>
            /// Milliseconds remaining when Pause was called; Resume re-arms a real pause with this
            /// value.
            /// </summary>
            private double pauseDueTime;
            /// <summary>
            /// dueTime is when the timer last fired or was enabled, and DueTime and normal
            /// scheduling count from it. firstDueTime is when the interval was last set, and
            /// catch-up scheduling uses it as its base.
            /// </summary>
            private DateTime dueTime = DateTime.UtcNow;
            private DateTime firstDueTime = DateTime.UtcNow;
            /// <summary>
            /// Set by AddTimer for run-now timers so that the next Resume enables the timer even
            /// though it is not paused.
            /// </summary>
            private bool ignoreFirstDueTime;
            private string timestamp = string.Empty;
            private string window = string.Empty;
            private int line;

            /// <summary>
            /// The line this timer was started on
            /// </summary>
            internal int Line
            {
                get { return line; }
                set { line = value; }
            }

            /// <summary>
            /// The timestamp for this timer if it has one, otherwise string.empty
            /// </summary>
            internal string Timestamp
            {
                get { return timestamp; }
                set { timestamp = value; }
            }

            /// <summary>
            /// Should the first Due time be ignored?
            /// </summary>
            internal bool IgnoreFirstDueTime
            {
                set { ignoreFirstDueTime = value; }
            }

            /// <summary>
            /// Is the Timer currently paused?
            /// </summary>
            internal bool Paused
            {
                get { return paused; }
            }

            /// <summary>
            /// The amount of seconds until this timer will trigger
            /// </summary>
            internal double DueTime
            {
                get
                {
                    // Returns 0 once no reps remain. For a real pause it reports the stored
                    // remaining milliseconds rounded to whole seconds; otherwise the time left
                    // until dueTime plus Interval, floored at 0.
                    if (Reps == 0)
                        return 0;
                    if (paused && !enabled)
                    {
                        double pausedTime = Math.Round(pauseDueTime / 1000);
                        if (pausedTime < 0)
                            pausedTime = 0;
                        return pausedTime;
                    }
                    double diff = (dueTime.AddMilliseconds(Interval) - DateTime.UtcNow).TotalSeconds;
                    if (diff < 0) return 0;
                    return diff;
                }
            }
            /// <summary>
            /// The amount of miliseconds until this timer will trigger
            /// </summary>
            internal double DueTimeMs
            {
                get
                {
                    if (Reps == 0)
                        return 0;
                    if (paused && !enabled)
                    {
                        return pauseDueTime;
                    }

                    // Same computation as DueTime, kept in milliseconds and not rounded.
                    double diff = (dueTime.AddMilliseconds(Interval) - DateTime.UtcNow).TotalMilliseconds;
                    if (diff < 0) return 0;
                    return diff;
                }
            }

            /// <summary>
            /// The server the timer belongs to
            /// </summary>
            internal Server Server
            {
                get { return server; }
                set { server = value; }
            }
            /// <summary>
            /// The channel the timer was started from
            /// </summary>
            internal ZensaLix.IRC.Core.Channel.Channel Channel
            {
                get { return channel; }
                set { channel = value; }
            }
            /// <summary>
            /// The user the timer was started as
            /// </summary>
            internal User User
            {
                get { return user; }
                set { user = value; }
            }

            /// <summary>
            /// The Window name the timer runs in
            /// </summary>
            internal string Window
            {
                get { return window; }
                set { window = value; }
            }
            /// <summary>
            /// the command to execute
            /// </summary>
            internal string Command
            {
                get
                {
                    return command;
                }
                set
                {
                    command = value;
                }
            }

            /// <summary>
            /// Should the timer catch up on missed intervals
            /// </summary>
            internal bool CatchUp
            {
                get { return catchUp; }
                set { catchUp = value; }
            }

            /// <summary>
            /// The name of the timer, numeric or user set
            /// </summary>
            internal string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                }
            }

            /// <summary>
            /// the total reps the timer was set for initially or 0 for infinite
            /// </summary>
            internal long Max
            {
                get
                {
                    return max;
                }
                set
                {
                    max = value;
                }
            }

            /// <summary>
            /// the current rep of the timer
            /// </summary>
            internal int CurrentCount
            {
                get
                {
                    return currentCount;
                }
                set
                {
                    currentCount = value;
                }
            }
            /// <summary>
            /// The number of Reps left until the timer stops - Max - CurrentCount
            /// </summary>
            internal long Reps
            {
                get
                {
                    // Max 12 and CurrentCount 5 give 7. With Max 0 (unlimited) the difference is 0
                    // or less, so Reps is 0.
                    long ret = Max - CurrentCount;
                    return ret < 0 ? 0 : (int)ret;
                }
            }

            /// <summary>
            /// Is the Quiet mode set - no messages will be reported
            /// </summary>
            internal bool Quiet
            {
                set { quiet = value; }
            }

            /// <summary>
            /// the CoreScript instance. contains queued commands
            /// </summary>
            internal CoreScript CoreScript
            {
                get { return coreScript; }
                set { coreScript = value; }
            }

            /// <summary>
            /// Is the timer enabled
            /// </summary>
            internal bool Enabled
            {
                get { return enabled; }
                // Goes through Enable with the current interval, so setting the state the timer
                // already has does nothing.
                set { Enable(value, interval); }
            }

            /// <summary>
            /// the interval of the timer in milliseconds
            /// </summary>
            internal long Interval
            {
                get
                {
                    return interval;
                }
                set
                {
                    // Both scheduling bases restart at now. The new period is applied only if the
                    // timer is running; a disabled timer picks it up on its next Enable.
                    interval = value;
                    dueTime = DateTime.UtcNow;
                    firstDueTime = DateTime.UtcNow;
                    Changeinterval(interval);
                }
            }

            /// <summary>
            /// The interval to repeat the timer, generally used for timestamped timers
            /// </summary>
            internal long OrgInterval
            {
                get { return orgInterval; }
                set { orgInterval = value; }
            }

            /// <summary>
            /// Is the timer using multimedia accurate timing
            /// </summary>
            internal bool Mmt
            {
                get { return mmt; }
                set { mmt = value; }
            }

            /// <summary>
            /// Is the interval given in milliseconds
            /// </summary>
            internal bool High
            {
                get { return high; }
                set { high = value; }
            }

            /// <summary>
            /// Does the timer follow the active window instead of the one it was started in
            /// </summary>
            internal bool Ansync
            {
                get { return ansync; }
                set { ansync = value; }
            }

            /// <summary>
            /// Is the timer set to allow being called after a disconnect
            /// </summary>
            internal bool Offline
            {
                get { return offline; }
                set { offline = value; }
            }

            internal void Dispose()
            {
                // Unregistering first means a fire that is already queued finds the name missing
                // in Execute and halts instead of re-arming.
                if (Timers.ContainsKey(name))
                    Timers.Remove(name);

                if (mmtimer != null)
                {
                    // Enabled = false stops the underlying timer before it is disposed. Both timer
                    // fields are cleared, so a later Enable would create new ones.
                    Enabled = false;
                    mmtimer.Dispose();
                    mmtimer = null;
                }
                if (timer != null)
                {
                    Enabled = false;
                    timer.Dispose();
                    timer = null;
                }
            }

            internal void Pause(bool realPause)
            {
                // A real pause stops the underlying timer; a soft pause leaves it firing. The
                // remaining time is captured once, and a second Pause returns early. Example:
                // Interval 10000 with the last fire 4 s ago stores 6000.
                if (realPause)
                    Enabled = false;
                if (paused)
                    return;
                double diff = (dueTime.AddMilliseconds(Interval) - DateTime.UtcNow).TotalMilliseconds;
                if (diff < 0) diff = 0;
                pauseDueTime = Math.Round(diff);
                paused = true;
            }

            internal void Resume()
            {
                // A run-now timer from AddTimer takes this branch once: it clears the flag and
                // enables the timer.
                if (ignoreFirstDueTime)
                {
                    // ignore this cmd from the /timer -e command
                    paused = false;
                    ignoreFirstDueTime = false;
                    Enabled = true;
                    return;
                }
                // After a soft pause the timer is still enabled, so only the flag is cleared.
                // After a real pause it is re-enabled with its first delay set to the stored
                // remainder, so a timer paused with 6000 ms left fires 6 s after resuming.
                if (paused == false)
                    return;
                paused = false;
                if (enabled == false)
                {
                    Enabled = true;
                    Changeinterval((long)pauseDueTime);
                }
            }

            private void Changeinterval(long interval)
            {
                if (!enabled)
                {
                    // reset the timer the next time the enable is set
                    return;
                }
                // The MultimediaTimer restarts with the new period and resolution. If Start
                // returns 0 it is dropped, leaving mmtimer null, so a later Enable creates a new
                // one.
                if (mmt)
                {
                    if (mmtimer != null)
                    {

                        mmtimer.Stop();
                        mmtimer.Interval = (uint)interval;
                        mmtimer.Resolution = (uint)interval;
                        if (mmtimer.Start() == 0)
                        {
                            mmtimer.Stop();
                            mmtimer.Dispose();
                            mmtimer = null;
                        }
                    }
                }
                else
                {
                    // Change sets both the first delay and the period to the new interval.
                    if (timer != null)

                        timer.Change(interval, interval);

                }
            }
            internal void Execute()
            {
                // Stops the timer first so no further fire arrives while the command runs. Every
                // call counts as a repetition, whether or not the timer is paused.
                Enabled = false;
                currentCount++;

                // If the timer has been started with the -i switch, lets get the active channel and use that.
                if (ansync)
                {
                    // The server always follows the selected window. The channel is refreshed and
                    // the user cleared only for timers that are not offline.
                    var windowInfo = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                    if (windowInfo != null)
                    {
                        server = windowInfo.Server;
                        if (!offline)
                        {
                            channel = Scripting.FindChannel(windowInfo);
                            user = null;
                        }
                        // Set the window to the last focused
                        window = windowInfo.Name;
                    }
                }

                // Stop the timer if it's disconnected from the server
                if ((!offline && server != null && !Options.Options.MainForm.IrcCore.Servers.ContainsKey(server.Name)) || !Timers.ContainsKey(name))
                {
                    // Halts when a non-offline timer's server is no longer listed by name in the
                    // core's Servers, or when the timer was unregistered while this run was
                    // pending.
                    Dispose();
                    Scripting.ClientMessage(Language.Timer0Halted.Format(name), window, false, quiet || paused);
                    return;
                }

                // Execute the timer's command
                if (paused == false)
                {
                    // $ctimer gives the command the running timer's name. The command runs only
                    // when not paused and when Grouping.CheckGroup accepts its CoreScript; the
                    // remaining event arguments are empty.
                    var localvars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "$ctimer", name } };
                    var aliaslocalvars = new List<Scripting.Calias>();
                    if (Grouping.CheckGroup(coreScript))
                        Scripting.OnEvent(new Script(coreScript), string.Empty, 0, string.Empty, user, channel,
                                          server, window, new string[0], new string[0], new string[0],
                                          new string[0], new string[0], new string[0], localvars,
                                          new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), 
                                          new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                          new List<string>(), aliaslocalvars,
                                          new List<ModesStruct>(), null, null, false, true,
                                          string.Empty, false, string.Empty);
                }

                // if we are using a timestamp, lets get a new interval every time the timer executes
                if (!string.IsNullOrEmpty(timestamp))
                    Interval = GetIntervalFromTime(timestamp);

                // Re-arms while reps remain, or always when max is 0, using GetDueTime clamped to
                // at least 1 ms; otherwise it disposes and reports the halt, silently when quiet
                // or paused. A timestamped timer has just reset Interval and both bases above, so
                // its next delay is the full time to the same HH:MM.
                if (currentCount < max || max == 0)
                {
                    double nextInterval = GetDueTime();

                    if (nextInterval < 1)
                        nextInterval = 1;

                    Enable(true, (long)nextInterval);
                }
                else
                {
                    // Stop the timer
                    Dispose();
                    Scripting.ClientMessage(Language.Timer0Halted.Format(name), window, false, quiet || paused);
                }
            }



            /// <summary>
            /// Acts only on a change of state.
            /// </summary>
            private void Enable(bool enable, long interval)
            {
                if (enabled == enable)
                    return;
                // Disabling stops the MultimediaTimer and parks the threading timer with
                // Change(-1, -1) without disposing it.
                if (enable == false)
                {
                    enabled = false;
                    if (mmt)
                    {
                        if (mmtimer != null)
                            mmtimer.Stop();
                    }
                    if (timer != null)
                        timer.Change(-1, -1);
                }
                else
                {
                    // Enabling stamps dueTime, then arms the MultimediaTimer for -h timers or the
                    // threading timer otherwise, with interval as both the first delay and the
                    // period.
                    enabled = true;
                    dueTime = DateTime.UtcNow;

                    if (mmt)
                    {
                        if (mmtimer == null)
                        {
                            mmtimer = new MultimediaTimer();
                            mmtimer.Elapsed += Elapsed;
                            mmtimer.Interval = (uint)interval;
                            mmtimer.Resolution = (uint)interval;
                            // Start returning 0 means the MultimediaTimer did not start, so this
                            // timer falls back to a System.Threading.Timer from then on.
                            if (mmtimer.Start() == 0)
                            {
                                // MMTimer Failed to Start!
                                // dispose of the old one + use normal timers
                                mmtimer.Stop();
                                mmtimer.Dispose();
                                mmtimer = null;
                                if (timer == null)
                                    timer = new System.Threading.Timer(Elapsed, null, interval, interval);
                                else
                                    timer.Change(interval, interval);
                            }
                        }
                        else
                        {
                            // An existing MultimediaTimer is restarted with the new period.
                            mmtimer.Stop();
                            mmtimer.Interval = (uint)interval;
                            mmtimer.Resolution = (uint)interval;
                            mmtimer.Start();
                        }
                    }

                    else
                    {
                        if (timer == null)
                            timer = new System.Threading.Timer(Elapsed, null, interval, interval);
                        else
                            timer.Change(interval, interval);
                    }
                }
            }

            /// <summary>
            /// Handler for MultimediaTimer.Elapsed. Disabling before running stops further fires
            /// while Execute runs, and Invoke blocks this thread until Execute finishes on the main
            /// form's thread. Nothing runs while the form is closing, disposed or without a handle,
            /// and any exception is only logged.
            /// </summary>
            private void Elapsed(object obj, EventArgs e)
            {
                if (!enabled)
                    return;
                Enabled = false;
                lock (lockObject)
                {
                    dueTime = DateTime.UtcNow;
                    try
                    {
                        if (MainForm.IsClosing == false && Options.Options.MainForm != null && Options.Options.MainForm.IsHandleCreated && Options.Options.MainForm.Disposing == false && Options.Options.MainForm.IsDisposed == false)
                        {
                            Options.Options.MainForm.Invoke(new MethodInvoker(Execute));
                        }
                    }
                    catch (Exception error)
                    {
                        Tools.SDebug("Timer " + Name + " elapsed: " + error.Message);

                    }
                }
            }


            /// <summary>
            /// TimerCallback for System.Threading.Timer, which runs on a thread-pool thread; it
            /// follows the same steps as the other Elapsed.
            /// </summary>
            private void Elapsed(object state)
            {
                if (!enabled)
                    return;

                Enabled = false;
                lock (lockObject)
                {
                    dueTime = DateTime.UtcNow;

                    try
                    {
                        if (MainForm.IsClosing == false && Options.Options.MainForm != null && Options.Options.MainForm.IsHandleCreated && Options.Options.MainForm.Disposing == false && Options.Options.MainForm.IsDisposed == false)
                        {
                            Options.Options.MainForm.Invoke(new MethodInvoker(Execute));
                        }
                    }
                    catch (Exception error)
                    {
                        Tools.SDebug("Timer " + Name + " elapsed: " + error.Message);

                    }
                }
            }
            /// <summary>
            /// Catch-up keeps a fixed grid from firstDueTime. With interval 1000 and the third run
            /// done (currentCount 3) at 3.5 s, the target is 4000 ms and the delay is 500 ms; a
            /// late run can make it negative, which Execute clamps to 1 ms. Otherwise the delay
            /// counts from the last fire, so a command taking 200 ms of a 1000 ms interval leaves
            /// 800 ms.
            /// </summary>
            private double GetDueTime()
            {
                if (catchUp)
                {
                    return (firstDueTime.AddMilliseconds((currentCount + 1) * interval) - DateTime.UtcNow).TotalMilliseconds;
                }
                else
                {
                    return (dueTime.AddMilliseconds(Interval) - DateTime.UtcNow).TotalMilliseconds;
                }
            }
        }
    }
}
