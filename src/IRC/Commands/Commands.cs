/*
 * Implements a group of slash commands that read and change client settings. They cover DCC send
 * and chat request handling, a Windows Search lookup, scrolling a window's text, a saved network's
 * channel list, fast get and send, the raw log, script pauses, icons, and a global or per-server
 * proxy. Each handler skips the first token of param and reads its arguments from index 1 (Icon
 * works on re-split arguments from index 0). Most read an optional leading '-' token whose letters
 * set switches, then take positional arguments. Changes go into static Options or IrcCore state,
 * are persisted through Utils.Files, and are reported with ClientMessage or, on bad input,
 * ShowScriptError with the script and line.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;

namespace ZensaLix.IRC.Commands
{
    internal static partial class Commands
    {
        private static bool MouseTriggered;

        /// <summary>
        /// Sets how incoming DCC send requests are handled (ask, auto or ignore), persists both
        /// flags under "Dcc", then reports the resulting mode. A word other than the three modes,
        /// or no word, changes nothing and only reports the current mode.
        /// </summary>
        internal static void Sreq(string[] param, string window, bool quiet)
        {
            int index = 1;

            // param.Length > 1 guarantees param[1] exists before it is compared. A leading "-m" or
            // "+m" token is skipped so the mode word is read from the next slot. For example,
            // "sreq -m auto" gives param = [sreq, -m, auto], index becomes 2, and auto mode is
            // chosen.
            if (param.Length > 1)
            {
                if (Utils.Strings.Compare(param[index], "-m", true) ||
                    Utils.Strings.Compare(param[index], "+m", true))
                    index++;
            }

            if (index < param.Length)
            {
                if (Utils.Strings.Compare(param[index], "ask", true))
                {
                    // Each branch writes both flags so that at most one of them is true
                    // afterwards. "ask" clears both, which makes the report fall through to the
                    // dialog message.
                    Options.Dcc.AutoStartDccAll = false;
                    Options.Dcc.IgnoreDccSend = false;
                    Utils.Files.SaveConfig("Dcc", "DccAutoAll", Options.Dcc.AutoStartDccAll.ToString());
                    Utils.Files.SaveConfig("Dcc", "DccIgnoreSend", Options.Dcc.IgnoreDccSend.ToString());
                }
                else if (Utils.Strings.Compare(param[index], "auto", true))
                {
                    Options.Dcc.AutoStartDccAll = true;
                    Options.Dcc.IgnoreDccSend = false;
                    Utils.Files.SaveConfig("Dcc", "DccAutoAll", Options.Dcc.AutoStartDccAll.ToString());
                    Utils.Files.SaveConfig("Dcc", "DccIgnoreSend", Options.Dcc.IgnoreDccSend.ToString());
                }
                else if (Utils.Strings.Compare(param[index], "ignore", true))
                {
                    Options.Dcc.AutoStartDccAll = false;
                    Options.Dcc.IgnoreDccSend = true;
                    Utils.Files.SaveConfig("Dcc", "DccAutoAll", Options.Dcc.AutoStartDccAll.ToString());
                    Utils.Files.SaveConfig("Dcc", "DccIgnoreSend", Options.Dcc.IgnoreDccSend.ToString());
                }
            }

            // The ignore flag is checked before auto-accept, so if both ever hold true (for
            // example when loaded from config) the ignore message wins. Each branch returns so
            // that only one message is shown.
            if (Options.Dcc.IgnoreDccSend)
            {
                Scripting.Scripting.ClientMessage("DCC Send requests are ignored", window, false, quiet, null, false);
                return;
            }

            if (Options.Dcc.AutoStartDccAll)
            {
                Scripting.Scripting.ClientMessage("DCC Send requests are auto accepted", window, false, quiet, null, false);
                return;
            }

            Scripting.Scripting.ClientMessage("DCC Send requests pop up a dialog", window, false, quiet, null, false);
        }

        /// <summary>
        /// Chat counterpart of Sreq. It takes the same optional "-m"/"+m" token and the same ask,
        /// auto or ignore word, but drives the DccAutoChat and DccIgnoreChat settings instead of
        /// the send ones.
        /// </summary>
        internal static void Creq(string[] param, string window, bool quiet)
        {
            int index = 1;

            // Skips an optional "-m" or "+m" token so that the mode word is read from param[2]
            // instead of param[1].
            if (param.Length > 1)
            {
                if (Utils.Strings.Compare(param[index], "-m", true) ||
                    Utils.Strings.Compare(param[index], "+m", true))
                    index++;
            }

            if (index < param.Length)
            {
                if (Utils.Strings.Compare(param[index], "ask", true))
                {
                    // "ask" clears both chat flags, "auto" sets only AutoStartDccChat and "ignore"
                    // sets only IgnoreDccChat. Both values are saved on every change so the stored
                    // pair matches memory.
                    Options.Dcc.AutoStartDccChat = false;
                    Options.Dcc.IgnoreDccChat = false;
                    Utils.Files.SaveConfig("Dcc", "DccAutoChat", Options.Dcc.AutoStartDccChat.ToString());
                    Utils.Files.SaveConfig("Dcc", "DccIgnoreChat", Options.Dcc.IgnoreDccChat.ToString());
                }
                else if (Utils.Strings.Compare(param[index], "auto", true))
                {
                    Options.Dcc.AutoStartDccChat = true;
                    Options.Dcc.IgnoreDccChat = false;
                    Utils.Files.SaveConfig("Dcc", "DccAutoChat", Options.Dcc.AutoStartDccChat.ToString());
                    Utils.Files.SaveConfig("Dcc", "DccIgnoreChat", Options.Dcc.IgnoreDccChat.ToString());
                }
                else if (Utils.Strings.Compare(param[index], "ignore", true))
                {
                    Options.Dcc.AutoStartDccChat = false;
                    Options.Dcc.IgnoreDccChat = true;
                    Utils.Files.SaveConfig("Dcc", "DccAutoChat", Options.Dcc.AutoStartDccChat.ToString());
                    Utils.Files.SaveConfig("Dcc", "DccIgnoreChat", Options.Dcc.IgnoreDccChat.ToString());
                }
            }

            // Ignore is tested first, then auto-accept, and the dialog message is the fallback
            // when neither flag is set.
            if (Options.Dcc.IgnoreDccChat)
            {
                Scripting.Scripting.ClientMessage("DCC Chat requests are ignored", window, false, quiet, null, false);
                return;
            }

            if (Options.Dcc.AutoStartDccChat)
            {
                Scripting.Scripting.ClientMessage("DCC Chat requests are auto accepted", window, false, quiet, null, false);
                return;
            }

            Scripting.Scripting.ClientMessage("DCC Chat requests pop up a dialog", window, false, quiet, null, false);
        }

        /// <summary>
        /// Runs a free-text query against the Windows Search index and prints up to N matching item
        /// paths into the window, numbered from 1. By default N is 1, and it can be raised with an
        /// "-n&lt;digits&gt;" flag.
        /// </summary>
        internal static void WinSearch(string[] param, string window, Scripting.Script script, int line)
        {
            var numResults = 1;
            var index = 1;

            // The flag token is only recognised when it starts with '-'. Every character is
            // scanned, so if 'n' appears more than once the last occurrence sets the count.
            if (index < param.Length && !string.IsNullOrEmpty(param[index]) && param[index][0] == '-')
            {
                for (int colorcodeCounter = 0; colorcodeCounter < param[index].Length; colorcodeCounter++)
                {
                    if (param[index][colorcodeCounter] == 'n')
                    {
                        // Collects the run of digits right after 'n'. For "-n12", digitNext stops
                        // at index 4, the substring is "12" and numResults becomes 12.
                        int digitNext = colorcodeCounter + 1;
                        while (digitNext < param[index].Length && char.IsDigit(param[index][digitNext]))
                            digitNext++;
                        numResults = Utils.Num.ToInt(param[index].Substring(colorcodeCounter + 1, digitNext - (colorcodeCounter + 1)), 0);
                    }
                }

                index++;
            }

            // All remaining tokens are rejoined with single spaces to form the query text. If
            // nothing follows the flags, this is empty and the command reports insufficient
            // parameters.
            var searchString = String.Join(" ", param, index, param.Length - index);
            if (string.IsNullOrEmpty(searchString))
            {
                Scripting.Scripting.ShowScriptError(script, "/winsearch: " + Language.InsufficientParameters, line);
                return;
            }

            // The Search.CollatorDSO OLE DB provider exposes the Windows Search index, and
            // SystemIndex is its catalog of indexed items.
            var conn = new OleDbConnection("Provider=Search.CollatorDSO;Extended Properties=\"Application=Windows\"");
            // Single quotes are doubled so the text stays inside the quoted FREETEXT literal. Only
            // the display path column is selected, and the row limit is enforced by the read loop
            // instead of in the query.
            var command = new OleDbCommand($"SELECT System.ItemPathDisplay FROM SystemIndex WHERE FREETEXT('{searchString.Replace("'", "''")}')", conn);
            conn.Open();
            var results = new List<string>();
            var reader = command.ExecuteReader();
            int count = 0;
            // The count is checked after each row is added, so at least one row is returned
            // whenever any match exists. A requested count of 0 or 1 therefore both yield a single
            // path.
            while (reader.Read())
            {
                count++;
                results.Add(reader.GetString(0));
                if (count >= numResults)
                    break;
            }
            conn.Close();

            // Prints each path as "#k - path" with k starting at 1. When the index has no match, a
            // single no-results line is shown instead.
            if (results.Count > 0)
            {
                for (int resultsCounter = 0; resultsCounter < results.Count; resultsCounter++)
                    Scripting.Scripting.ClientMessage("/winsearch: #" + (resultsCounter + 1) + " - " + results[resultsCounter], window, false, false, null, false);
            }
            else
                Scripting.Scripting.ClientMessage("/winsearch: " + Language.NoResults, window, false, false, null, false);
        }

        /// <summary>
        /// Scrolls the text view of the current window, or of a named window, according to a
        /// required flag token. Without a leading '-' token the command fails with insufficient
        /// parameters.
        /// </summary>
        internal static void ScrollText(string[] param, string window, IRC.Core.Server server, Scripting.Script script, int line)
        {
            int scrollup = -1;
            int scrolldown = -1;
            int scrollpageup = -1;
            int scrollpagedown = -1;
            var scrollhome = false;
            var scrollend = false;
            var scrollgoto = -1;
            var index = 1;

            if (index < param.Length && !string.IsNullOrEmpty(param[index]) && param[index][0] == '-')
            {
                // The letters f, g, m and n are accepted and ignored. u, d, p and o read a
                // following digit run as a line or page count, h and e jump to the top or bottom,
                // and l reads a target line. Unknown letters are skipped.
                for (int colorcodeCounter = 0; colorcodeCounter < param[index].Length; colorcodeCounter++)
                {
                    int digitNext;
                    switch (param[index][colorcodeCounter])
                    {
                        case 'f':
                        case 'g':
                        case 'm':
                        case 'n':
                            break;
                        case 'u':
                            digitNext = colorcodeCounter + 1;
                            while (digitNext < param[index].Length && char.IsDigit(param[index][digitNext]))
                                digitNext++;
                            // The count is taken from the digits right after the letter. For
                            // "-u5", scrollup becomes 5. A parsed 0 is later raised to 1, so "-u0"
                            // scrolls one line.
                            scrollup = Utils.Num.ToInt(param[index].Substring(colorcodeCounter + 1, digitNext - (colorcodeCounter + 1)), 0);
                            break;
                        case 'd':
                            digitNext = colorcodeCounter + 1;
                            while (digitNext < param[index].Length && char.IsDigit(param[index][digitNext]))
                                digitNext++;
                            scrolldown = Utils.Num.ToInt(param[index].Substring(colorcodeCounter + 1, digitNext - (colorcodeCounter + 1)), 0);
                            break;
                        case 'p':
                            digitNext = colorcodeCounter + 1;
                            while (digitNext < param[index].Length && char.IsDigit(param[index][digitNext]))
                                digitNext++;
                            scrollpageup = Utils.Num.ToInt(param[index].Substring(colorcodeCounter + 1, digitNext - (colorcodeCounter + 1)), 0);
                            break;
                        case 'o':
                            digitNext = colorcodeCounter + 1;
                            while (digitNext < param[index].Length && char.IsDigit(param[index][digitNext]))
                                digitNext++;
                            scrollpagedown = Utils.Num.ToInt(param[index].Substring(colorcodeCounter + 1, digitNext - (colorcodeCounter + 1)), 0);
                            break;
                        case 'h':
                            scrollhome = true;
                            break;
                        case 'e':
                            scrollend = true;
                            break;
                        case 'l':
                            digitNext = colorcodeCounter + 1;
                            while (digitNext < param[index].Length && char.IsDigit(param[index][digitNext]))
                                digitNext++;
                            // Unlike the counts, the goto target uses -1 as its fallback, so "-l"
                            // without a number does not select an action.
                            scrollgoto = Utils.Num.ToInt(param[index].Substring(colorcodeCounter + 1, digitNext - (colorcodeCounter + 1)), -1);
                            break;
                    }
                }
                index++;
            }
            else
            {
                Scripting.Scripting.ShowScriptError(script, "/scrolltext: " + Language.InsufficientParameters, line);
                return;
            }

            // Any text after the flag token names the target window. It is passed through NoQt
            // before the lookup, which is limited to the given server. Without it, the window the
            // command ran in is used.
            var windowName = string.Join(" ", param, index, param.Length - index);
            GUI.FormWindow fWindow = Client.WindowControl.GetFormWindow(window);
            if (!string.IsNullOrEmpty(windowName))
                fWindow = Client.WindowControl.FindWindow(Utils.Strings.NoQt(windowName), server);

            // Both the window and its TextView must exist. For example, a window name that matches
            // nothing leaves fWindow null and reports an invalid window.
            if (fWindow == null || fWindow.TextView == null)
            {
                Scripting.Scripting.ShowScriptError(script, "/scrolltext: " + Language.InvalidWindow, line);
                return;
            }

            // Only one action runs, chosen in this order: up, down, page up, page down, home, end,
            // goto. For "-u2e", only ScrollUp(2) happens. If no action letter was given, the
            // command reports invalid parameters.
            if (scrollup > -1)
                fWindow.TextView.ScrollUp(scrollup == 0 ? 1 : scrollup);
            else if (scrolldown > -1)
                fWindow.TextView.ScrollDown(scrolldown == 0 ? 1 : scrolldown);
            else if (scrollpageup > -1)
                fWindow.TextView.ScrollPageUp(scrollpageup == 0 ? 1 : scrollpageup);
            else if (scrollpagedown > -1)
                fWindow.TextView.ScrollPageDown(scrollpagedown == 0 ? 1 : scrollpagedown);
            else if (scrollhome)
                fWindow.TextView.ScrollHome();
            else if (scrollend)
                fWindow.TextView.ScrollEnd(true);
            else if (scrollgoto > -1)
                fWindow.TextView.ScrollTo(scrollgoto);
            else
                Scripting.Scripting.ShowScriptError(script, "/scrolltext: " + Language.InvalidParameters, line);
        }

        /// <summary>
        /// Adds, updates or deletes one channel in the saved network entry for the server's network
        /// label, and saves the network list after each change. It does nothing unless the new
        /// server list is enabled and a server is given.
        /// </summary>
        internal static void Channels(string[] param, IRC.Core.Server server, string window, bool quiet, Scripting.Script script, int line)
        {
            if (!Options.ServerOptions.UseNewServerlist || server == null)
                return;

            var autojoin = false;
            var keys = false;
            var minimize = false;
            var delete = false;
            var index = 1;

            // Flag letters are a (autojoin), p (the next token is a key), n (minimize) and d
            // (delete). Other letters are ignored.
            if (index < param.Length && !string.IsNullOrEmpty(param[index]) && param[index][0] == '-')
            {
                for (int paramCounter = 0; paramCounter < param[index].Length; paramCounter++)
                {
                    switch (param[index][paramCounter])
                    {
                        case 'a': // Autojoin
                            autojoin = true;
                            break;
                        case 'p': // Password
                            keys = true;
                            break;
                        case 'n': // Minimize
                            minimize = true;
                            break;
                        case 'd': // Delete
                            delete = true;
                            break;
                    }
                }

                index++;
            }

            if (index >= param.Length)
            {
                Scripting.Scripting.ShowScriptError(script, "/channels: " + Language.InsufficientParameters, line);
                return;
            }

            // Positional arguments are the channel, then a key only when -p was given, then the
            // rest as the description. For example, "-ap #room secret Main room" gives channel
            // #room, key "secret", description "Main room" and autojoin on.
            var channel = param[index];
            index++;
            var pass = string.Empty;
            if (keys && index < param.Length)
            {
                pass = param[index];
                index++;
            }
            var description = String.Join(" ", param, index, param.Length - index);

            // The saved entry is found by the server's NetworkLabel. A server whose network is not
            // in the saved list gets an error and no change.
            Options.Networks.Network entry = Options.Networks.GetNetwork(Options.Networks.SavedNetworks, server.NetworkLabel);
            if (entry == null)
            {
                Scripting.Scripting.ShowScriptError(script, "/channels: " + Language.SsavedNetworkNotFound, line);
                return;
            }

            var update = false;
            // Channel names are compared case-insensitively. A matching entry is removed and the
            // list saved at once, and with -d the command reports the deletion and stops here.
            for (int channelsCounter = 0; channelsCounter < entry.Channels.Count; channelsCounter++)
            {
                if (!Utils.Strings.Compare(entry.Channels[channelsCounter].Name, channel, true))
                    continue;

                update = true;
                entry.Channels.RemoveAt(channelsCounter);
                Utils.Files.SaveNetworkList(Options.Networks.BuildNetworkList(Options.Networks.SavedNetworks), GUI.MainForm.GetTopForm(Options.Options.MainForm));

                if (delete)
                {
                    Scripting.Scripting.ClientMessage("/channels: " + string.Format(Language.Channel0Deleted, channel), window, false, quiet, null, false);
                    return;
                }
            }

            // Reaching this point with -d means no saved channel matched the name.
            if (delete)
            {
                Scripting.Scripting.ShowScriptError(script, "/channels: " + string.Format(Language.Channel0NotFound, channel), line);
                return;
            }

            // An update does not merge with the old entry. It builds a fresh one, so any flag, key
            // or description left out of the command is reset to false or empty, and the entry is
            // appended at the end of the list.
            var channelInfo = new Options.Networks.NetworkChannel
            {
                AutoJoin = autojoin,
                Minimize = minimize,
                Password = pass,
                Description = description,
                Name = channel
            };

            // The message says updated when a matching entry was removed above and added
            // otherwise, and the list is saved again with the new entry.
            entry.Channels.Add(channelInfo);
            Scripting.Scripting.ClientMessage("/channels: " + (update ? string.Format(Language.Channel0Updated, channel) : string.Format(Language.Channel0Added, channel)), window, false, quiet, null, false);
            Utils.Files.SaveNetworkList(Options.Networks.BuildNetworkList(Options.Networks.SavedNetworks), GUI.MainForm.GetTopForm(Options.Options.MainForm));
        }

        /// <summary>
        /// Switches fast get on or off when the first argument is "on" or "off" (case-insensitive)
        /// and saves it. Any other argument, or none, only reports the current state in lowercase.
        /// </summary>
        internal static void Fget(string[] param, string window, bool quiet)
        {
            if (param.Length > 1 && Utils.Strings.Compare(param[1], "on", true))
            {
                Options.Dcc.UseFastGet = true;
                Utils.Files.SaveConfig("DCC", "UseFastGet", Options.Dcc.UseFastGet.ToString());
            }
            if (param.Length > 1 && Utils.Strings.Compare(param[1], "off", true))
            {
                Options.Dcc.UseFastGet = false;
                Utils.Files.SaveConfig("DCC", "UseFastGet", Options.Dcc.UseFastGet.ToString());
            }
            Scripting.Scripting.ClientMessage(string.Format(Language.FastGetIs0, (Options.Dcc.UseFastGet ? Language.On.ToLower() : Language.Off.ToLower())), window, false, quiet, null, false);
        }

        /// <summary>
        /// Same as Fget, but for the fast send setting under the UseFastSend key.
        /// </summary>
        internal static void Fsend(string[] param, string window, bool quiet)
        {
            if (param.Length > 1 && Utils.Strings.Compare(param[1], "on", true))
            {
                Options.Dcc.UseFastSend = true;
                Utils.Files.SaveConfig("DCC", "UseFastSend", Options.Dcc.UseFastSend.ToString());
            }
            if (param.Length > 1 && Utils.Strings.Compare(param[1], "off", true))
            {
                Options.Dcc.UseFastSend = false;
                Utils.Files.SaveConfig("DCC", "UseFastSend", Options.Dcc.UseFastSend.ToString());
            }
            Scripting.Scripting.ClientMessage(string.Format(Language.FastSendIs0, (Options.Dcc.UseFastSend ? Language.On.ToLower() : Language.Off.ToLower())), window, false, quiet, null, false);
        }

        /// <summary>
        /// Optionally changes rawlog timestamping, then always opens the raw log window. In the
        /// flag token, d turns timestamps off and t turns them on, and each letter is saved as it
        /// is read, so "-dt" ends with timestamps on.
        /// </summary>
        internal static void Rawlog(string[] param)
        {
            if (1 < param.Length && !string.IsNullOrEmpty(param[1]) && param[1][0] == '-')
            {
                for (int colorcodeCounter = 0; colorcodeCounter < param[1].Length; colorcodeCounter++)
                {
                    switch (param[1][colorcodeCounter])
                    {
                        case 'd':
                            GUI.RawLog.RawlogTimestamp = false;
                            Utils.Files.SaveConfig("Misc", "RawlogTimestamp", GUI.RawLog.RawlogTimestamp.ToString());
                            break;
                        case 't':
                            GUI.RawLog.RawlogTimestamp = true;
                            Utils.Files.SaveConfig("Misc", "RawlogTimestamp", GUI.RawLog.RawlogTimestamp.ToString());
                            break;
                    }
                }
            }

            // Calls the main form's open handler directly with a null sender, as if it were a UI
            // event.
            Options.Options.MainForm.OpenRawLog(null, EventArgs.Empty);
        }

        /// <summary>
        /// Waits inside a running script for a number of seconds, or milliseconds with the -m flag.
        /// Calls without a script return at once.
        /// </summary>
        internal static void Pause(string[] param, Scripting.Script script, int line)
        {
            if (script == null)
                return;

            bool milliseconds = false;
            int index = 1;

            if (index < param.Length && !string.IsNullOrEmpty(param[index]) && param[index][0] == '-')
            {
                for (int colorcodeCounter = 0; colorcodeCounter < param[index].Length; colorcodeCounter++)
                {
                    if (param[index][colorcodeCounter] == 'm')
                        milliseconds = true;
                }

                index++;
            }

            if (!(index < param.Length))
            {
                Scripting.Scripting.ShowScriptError(script, "/pause: " + Language.InsufficientParameters, line);
                return;
            }

            // The duration must parse to at least 1. For example, "pause -m 250" waits 250 ms and
            // "pause 2" waits 2 seconds, while "pause 0" or a non-number reports invalid
            // parameters.
            int ms = Utils.Num.ToInt(param[index], 0);
            if (ms < 1)
            {
                Scripting.Scripting.ShowScriptError(script, "/pause: " + Language.InvalidParameters, line);
                return;
            }

            // The deadline is computed in UTC, so changes to the local clock or time zone do not
            // stretch or cut the wait.
            var timeNow = milliseconds ? DateTime.UtcNow.AddMilliseconds(ms) : DateTime.UtcNow.AddSeconds(ms);

            // Busy-waits while pumping the Windows Forms message queue, so the UI keeps
            // responding. Events handled during the wait can run other code before this method
            // returns.
            while (DateTime.UtcNow < timeNow)
                System.Windows.Forms.Application.DoEvents();
        }

        internal static void Icon(string[] param, IRC.Core.Server server, string window, Scripting.Script script, int line)
        {
            // Rejoins the arguments after the command and re-splits them with quote awareness, so
            // a quoted path containing spaces stays one item. Indexing here is into split,
            // starting at 0.
            List<string> split = Utils.Strings.SplitQuotes(string.Join(" ", param, 1, param.Length - 1).Trim(), false);

            if (split.Count < 1) // No icon
                return;

            var mainIcon = false;
            var serverIcon = false;
            var channelIcon = false;
            var queryIcon = false;
            var toolIcon = false;
            var customIcon = false;
            var folderIcon = false;
            var notifyIcon = false;
            var targetSetDefault = true;
            var resetAll = false;
            var highlightIcon = false;
            var downIcon = false;
            var rightIcon = false;
            var bottomIcon = false;
            var closeIcon = false;
            var index = 0;

            // Each letter except r selects a global icon slot and turns off targeting a single
            // window. r marks a reset, which skips the file checks below, so the file may be
            // empty.
            if (index < split.Count && !string.IsNullOrEmpty(split[index]) && split[index][0] == '-')
            {
                for (int colorcodeCounter = 0; colorcodeCounter < split[index].Length; colorcodeCounter++)
                {
                    switch (split[index][colorcodeCounter])
                    {
                        case 'm':
                            mainIcon = true;
                            targetSetDefault = false;
                            break;
                        case 's':
                            serverIcon = true;
                            targetSetDefault = false;
                            break;
                        case 'c':
                            channelIcon = true;
                            targetSetDefault = false;
                            break;
                        case 'p':
                            queryIcon = true;
                            targetSetDefault = false;
                            break;
                        case 't':
                            toolIcon = true;
                            targetSetDefault = false;
                            break;
                        case 'u':
                            customIcon = true;
                            targetSetDefault = false;
                            break;
                        case 'f':
                            folderIcon = true;
                            targetSetDefault = false;
                            break;
                        case 'n':
                            notifyIcon = true;
                            targetSetDefault = false;
                            break;
                        case 'r':
                            resetAll = true;
                            break;
                        case 'h':
                            highlightIcon = true;
                            targetSetDefault = false;
                            break;
                        case 'e':
                            downIcon = true;
                            targetSetDefault = false;
                            break;
                        case 'i':
                            rightIcon = true;
                            targetSetDefault = false;
                            break;
                        case 'o':
                            bottomIcon = true;
                            targetSetDefault = false;
                            break;
                        case 'b':
                            closeIcon = true;
                            targetSetDefault = false;
                            break;
                    }
                }
                index++;
            }

            GUI.FormWindow fWindow = null;
            // With no slot letters, the first item is tried as a window name on this server. If it
            // matches, it is consumed. Otherwise the current window is used and the item stays
            // part of the file path. For example, "#room a.ico" targets #room, while "a.ico" alone
            // targets the current window.
            if (targetSetDefault)
            {
                if (index < split.Count)
                    fWindow = Client.WindowControl.FindWindow(split[index], server);

                if (fWindow == null)
                {
                    fWindow = Client.WindowControl.GetFormWindow(window);
                    if (fWindow == null)
                    {
                        Scripting.Scripting.ShowScriptError(script, "/icon: " + string.Format(Language.UnknownWindow0, param[index]), line);
                        return;
                    }
                }
                else
                {
                    index++;
                }
            }

            // Everything left is taken as the icon path. Unless -r was given, the path must be
            // non-empty and name an existing file.
            string file = Utils.Strings.NoQt(string.Join(" ", split.ToArray(), index, split.Count - index));
            if (!resetAll && string.IsNullOrEmpty(file))
            {
                Scripting.Scripting.ShowScriptError(script, "/icon: " + Language.InsufficientParameters, line);
                return;
            }
            if (!resetAll && !File.Exists(file))
            {
                Scripting.Scripting.ShowScriptError(script, "/icon: " + string.Format(Language.NoSuchFile0, file), line);
                return;
            }

            // Each selected slot is written to the "Icons" config section and applied immediately.
            // Several letters, such as "-sc", set the same file into every chosen slot.
            if (mainIcon)
            {
                Utils.Files.SaveConfig("Icons", "MainIcon", file);
                Options.Icons.SetMainIcon(file, true);
            }
            if (serverIcon)
            {
                Utils.Files.SaveConfig("Icons", "ServerIcon", file);
                Options.Icons.SetServerConnectedIcon(file, true);
            }
            if (channelIcon)
            {
                Utils.Files.SaveConfig("Icons", "ChannelIcon", file);
                Options.Icons.SetChannelIcon(file, true);
            }
            if (queryIcon)
            {
                Utils.Files.SaveConfig("Icons", "PrivIcon", file);
                Options.Icons.SetPrivIcon(file, true);
            }
            if (toolIcon)
            {
                Utils.Files.SaveConfig("Icons", "ToolIcon", file);
                Options.Icons.SetToolIcon(file, true);
            }
            if (customIcon)
            {
                Utils.Files.SaveConfig("Icons", "CustomIcon", file);
                Options.Icons.SetCustomCustomIcon(file, true);
            }
            if (folderIcon)
            {
                Utils.Files.SaveConfig("Icons", "FolderIcon", file);
                Options.Icons.SetFolderIcon(file, true);
            }
            if (notifyIcon)
            {
                Utils.Files.SaveConfig("Icons", "NotifyIcon", file);
                Options.Icons.SetNotifyIcon(file, true);
            }
            if (highlightIcon)
            {
                Utils.Files.SaveConfig("Icons", "HighlightIcon", file);
                Options.Icons.SetHighlightIcon(file, true);
            }
            if (downIcon)
            {
                Utils.Files.SaveConfig("Icons", "TreebarArrowDownIcon", file);
                Options.Icons.SetTreebarArrowDownIcon(file, true);
            }
            if (rightIcon)
            {
                Utils.Files.SaveConfig("Icons", "TreebarArrowRightIcon", file);
                Options.Icons.SetTreebarArrowRightIcon(file, true);
            }
            if(bottomIcon)
            {
                Utils.Files.SaveConfig("Icons", "ScrollToBottomIcon", file);
                Options.Icons.SetScrollToBottomIcon(file, true);
            }
            if(closeIcon)
            {
                Utils.Files.SaveConfig("Icons", "TreebarCloseIcon", file);
                Options.Icons.SetTreebarCloseIcon(file, true);
            }

            // fWindow is only set when no slot letter was given, so the per-window icon and the
            // global slots are never changed by the same call.
            if (fWindow != null)
            {
                Options.Icons.SetCustomIcon(fWindow, file);
            }

            // Need to update all windows and treebar
            foreach (var win in Client.WindowControl.Windows)
                Options.Icons.SetIcon(win);

            // After every window's icon has been refreshed, the treebar images are rebuilt and the
            // treebar is repainted so the new icons appear.
            Options.Options.MainForm.DockManager.Treebar.ToggleImages();
            Options.Options.MainForm.DockManager.Treebar.Invalidate();
        }

        /// <summary>
        /// Shows and changes proxy settings, either the global ones on IrcCore or, with -s, those
        /// of the given server. Changes are saved only when something was set, and the final state
        /// is always reported.
        /// </summary>
        internal static void Proxy(string[] param, bool quiet, IRC.Core.Server server, string window, Scripting.Script script, int line)
        {
            var create = false;
            var server_proxy = false;
            var global = -1;
            var index = 1;
            var type = string.Empty;
            var defaultProxy = -1;

            if (index < param.Length && !string.IsNullOrEmpty(param[index]) && param[index][0] == '-')
            {
                // In the flag token, c clears credentials, s targets the server, g reads the next
                // character as a digit, and m reads the next character as the proxy type (4, 5 or
                // p). d or -d clear the default flag, and +d sets it. For example, "-sm5g0"
                // targets the server with SOCKS5 and g0.
                for (int paramCounter = 0; paramCounter < param[index].Length; paramCounter++)
                {
                    switch (param[index][paramCounter])
                    {
                        case 'c':
                            create = true;
                            break;

                        case 's':
                            server_proxy = true;
                            break;

                        case 'g':
                            // The option letter consumes the character after it by advancing
                            // paramCounter, so that character is not read again as a flag. A
                            // trailing letter with nothing after it is ignored.
                            if (paramCounter + 1 < param[index].Length)
                            {
                                paramCounter++;
                                global = Utils.Num.ToInt(param[index][paramCounter].ToString(), -1);
                            }

                            break;

                        case 'm':
                            if (paramCounter + 1 < param[index].Length)
                            {
                                paramCounter++;
                                type = param[index][paramCounter].ToString();
                            }

                            break;

                        case 'd':
                            defaultProxy = 0;
                            break;

                        case '+':
                            if (paramCounter + 1 < param[index].Length && param[index][paramCounter + 1] == 'd')
                            {
                                defaultProxy = 1;
                                paramCounter++;
                            }
                            break;

                        case '-':
                            if (paramCounter + 1 < param[index].Length && param[index][paramCounter + 1] == 'd')
                            {
                                defaultProxy = 0;
                                paramCounter++;
                            }

                            break;
                    }
                }

                index++;
            }
            else if (index < param.Length && !string.IsNullOrEmpty(param[index]) && param[index][0] == '+')
            {
                for (int paramCounter = 0; paramCounter < param[index].Length; paramCounter++)
                {
                    switch (param[index][paramCounter])
                    {
                        case 'd':
                            defaultProxy = 1;
                            break;
                    }
                }
            }

            var syncNeeded = false;

            // -c takes precedence over on/off. It only clears the username and password of the
            // chosen scope and leaves host, port and type as they were.
            if (create)
            {
                if (server_proxy)
                {
                    server.ProxyUsername = string.Empty;
                    server.ProxyPassword = string.Empty;
                }
                else
                {
                    IRC.Core.IrcCore.ProxyUsername = string.Empty;
                    IRC.Core.IrcCore.ProxyPassword = string.Empty;
                }

                syncNeeded = true;
            }
            else if (index < param.Length && Utils.Strings.Compare(param[index], "on", true))
            {
                syncNeeded = true;
                index++;
                if (index < param.Length)
                {
                    if (server_proxy)
                        server.ProxyHostname = param[index];
                    else
                        IRC.Core.IrcCore.ProxyHostname = param[index];
                    index++;
                }
                if (index < param.Length)
                {
                    if (server_proxy)
                        server.ProxyPort = Utils.Num.ToInt(param[index], server.ProxyPort);
                    else
                        IRC.Core.IrcCore.ProxyPort = Utils.Num.ToInt(param[index], IRC.Core.IrcCore.ProxyPort);

                    index++;
                }
                if (index < param.Length)
                {
                    if (server_proxy)
                        server.ProxyUsername = param[index];
                    else
                        IRC.Core.IrcCore.ProxyUsername = param[index];

                    index++;
                }
                if (index < param.Length)
                {
                    if (server_proxy)
                        server.ProxyPassword = param[index];
                    else
                        IRC.Core.IrcCore.ProxyPassword = param[index];
                }
                // The type from -m is applied only together with "on". Any other character leaves
                // the protocol unchanged.
                switch (type)
                {
                    case "4":
                        if (server_proxy)
                            server.ProxyProtocol = IRC.Core.Proxy.ProxyType.Socks4;
                        else
                            IRC.Core.IrcCore.ProxyProtocol = IRC.Core.Proxy.ProxyType.Socks4;
                        break;

                    case "5":
                        if (server_proxy)
                            server.ProxyProtocol = IRC.Core.Proxy.ProxyType.Socks5;
                        else
                            IRC.Core.IrcCore.ProxyProtocol = IRC.Core.Proxy.ProxyType.Socks5;
                        break;

                    case "p":
                        if (server_proxy)
                            server.ProxyProtocol = IRC.Core.Proxy.ProxyType.Http;
                        else
                            IRC.Core.IrcCore.ProxyProtocol = IRC.Core.Proxy.ProxyType.Http;

                        break;
                }
                // The g digit only matters for a server proxy. g0 sets CustomProxy and g1 clears
                // it, while any other value leaves it alone.
                if (server_proxy && global == 0)
                    server.CustomProxy = true;
                else if (server_proxy && global == 1)
                    server.CustomProxy = false;

                // The new UseProxy value comes from ProxyStatus, given the on request (1), no
                // default change (-1) and the current value.
                if (server_proxy)
                    server.UseProxy = ProxyStatus(1, -1, server.UseProxy);
                else
                    IRC.Core.IrcCore.UseProxy = ProxyStatus(1, -1, IRC.Core.IrcCore.UseProxy);
            }
            else if (index < param.Length && Utils.Strings.Compare(param[index], "off", true))
            {
                syncNeeded = true;
                if (server_proxy)
                    server.UseProxy = ProxyStatus(0, -1, server.UseProxy);
                else
                    IRC.Core.IrcCore.UseProxy = ProxyStatus(0, -1, IRC.Core.IrcCore.UseProxy);
            }
            // The default flag is applied after on/off, in a separate ProxyStatus call that leaves
            // on/off unrequested (-1). This way "-d on" applies both changes in turn.
            if (defaultProxy > -1)
            {
                syncNeeded = true;
                if (server_proxy)
                    server.UseProxy = ProxyStatus(-1, defaultProxy, server.UseProxy);
                else
                    IRC.Core.IrcCore.UseProxy = ProxyStatus(-1, defaultProxy, IRC.Core.IrcCore.UseProxy);
            }

            // A server proxy is saved through SaveQuickServer for this window with the Proxy item,
            // and a global one through SaveProxy. Nothing is saved when no setting changed.
            if (syncNeeded)
            {
                if (server_proxy)
                    Options.Servers.SaveQuickServer(window, false, true, Utils.Enums.UpdateServerItem.Proxy);
                else
                    Options.Options.SaveProxy();
            }

            // The proxy is reported as on only when UseProxy is positive and a hostname is set,
            // together with the protocol, host and port. Otherwise it is reported as off, with a
            // no-address note added when the hostname is empty.
            if (server_proxy)
            {
                if (server.UseProxy > 0 && !string.IsNullOrEmpty(server.ProxyHostname))
                    Scripting.Scripting.ClientMessage(string.Format(Language.ProxyIs0, Language.On.ToLower() + " " + server.ProxyProtocol.ToString() + " (" + server.ProxyHostname + " " + server.ProxyPort + ")"), window, false, quiet, null, false);
                else
                    Scripting.Scripting.ClientMessage(string.Format(Language.ProxyIs0, Language.Off.ToLower() + (string.IsNullOrEmpty(server.ProxyHostname) ? Language.NoAddressSpecified_ : string.Empty)), window, false, quiet, null, false);
            }
            else
            {
                if (IRC.Core.IrcCore.UseProxy > 0 && !string.IsNullOrEmpty(IRC.Core.IrcCore.ProxyHostname))
                    Scripting.Scripting.ClientMessage(string.Format(Language.ProxyIs0, Language.On.ToLower() + " " + IRC.Core.IrcCore.ProxyProtocol.ToString() + " (" + IRC.Core.IrcCore.ProxyHostname + " " + IRC.Core.IrcCore.ProxyPort + ")"), window, false, quiet, null, false);
                else
                    Scripting.Scripting.ClientMessage(string.Format(Language.ProxyIs0, Language.Off.ToLower() + (string.IsNullOrEmpty(IRC.Core.IrcCore.ProxyHostname) ? Language.NoAddressSpecified_ : string.Empty)), window, false, quiet, null, false);
            }
        }
    }
}
