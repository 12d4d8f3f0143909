/*
 * Keeps a list of nicknames to watch for coming online or going offline. The list is stored in the
 * [Notify] section of config.ini, and each connected server is asked about those nicks with
 * MONITOR, WATCH or ISON, depending on what it uses. NotifyCmd parses /notify to add, remove, list
 * or clear entries. It edits the static NotifyList, calls Save, and sends per-server add or remove
 * commands. Update and Start rebuild the data grid and treebar and re-send the whole list in
 * batches sized to fit one server line. Per-server state (NotifyCache, IsOnNicks, LastIsOnNicks,
 * NotifySent, NotifyHideOffline) is shared across these methods, and all outgoing commands go
 * through SendRaw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.GUI;
using ZensaLix.Utils.RegexExt;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;

namespace ZensaLix.Utils
{
    internal static class Notify
    {
        /// <summary>
        /// One watched nick. Save writes these nine fields in declaration order as one
        /// '¦'-separated value, and Load reads them back in that same order, so the two must change
        /// together.
        /// </summary>
        internal class NotifyItem
        {
            internal string Nickname = string.Empty;
            internal string Network = string.Empty;
            internal string Note = string.Empty;
            internal int OnlineSoundType = 0;
            internal string OnlineSound = string.Empty;
            internal int OfflineSoundType = 0;
            internal string OfflineSound = string.Empty;
            internal bool UseGlobalSound = true;
            /// <summary>
            /// Set when the nick was given with a leading '+' in /notify.
            /// </summary>
            internal bool Whois = false;
        }
        internal class OnlineItem
        {
            internal Server Server;
            internal bool Online = false;
            internal string Nickname = string.Empty;
            internal string Hostname = string.Empty;
        }

        /// <summary>
        /// Keyed by nickname with OrdinalIgnoreCase, so "Bob" and "bob" are the same entry. Load
        /// replaces this whole dictionary with a new one built with the same comparer.
        /// </summary>
        internal static Dictionary<string, NotifyItem> NotifyList = new Dictionary<string, NotifyItem>(StringComparer.OrdinalIgnoreCase);

        static bool enable = true;
        /// <summary>
        /// The setter calls Update(true) only when the value actually changes. Update always
        /// rebuilds the grid and treebar, but Start returns before sending anything while Enable is
        /// false.
        /// </summary>
        internal static bool Enable
        {
            get
            {
                return enable;
            }
            set
            {
                bool tmp = enable;
                enable = value;
                if (tmp != enable)
                    Update(true);
            }
        }

        internal static bool ShowAddress = true;
        internal static bool ShowTime = true;

        /// <summary>
        /// param[0] is the command word itself, so parsing starts at index 1. The order is on/off,
        /// an optional switch group, nick, an optional network, then the note from whatever is
        /// left. Example: "/notify -n +Bob ExampleNet my friend" gives switch n, nick "Bob" with
        /// Whois true, network "ExampleNet" and note "my friend". The switches then pick one
        /// branch: r resets (removes), l lists, no arguments at all rechecks the current server,
        /// and anything else adds.
        /// </summary>
        internal static void NotifyCmd(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            int i = 1;
            // on and off are recognised only as the first argument. Each persists the state under
            // Misc/UseNotify and returns at once.
            if (i < param.Length && param[i].Compare("off", true))
            {
                Enable = false;
                Files.SaveConfig("Misc", "UseNotify", Enable.ToString());
                Scripting.ClientMessage(string.Format(Language.NotifyIs0, Language.Off.ToLower()), window, true, false);
                return;
            }
            if (i < param.Length && param[i].Compare("on", true))
            {
                Enable = true;
                Files.SaveConfig("Misc", "UseNotify", Enable.ToString());
                Scripting.ClientMessage(string.Format(Language.NotifyIs0, Language.On.ToLower()), window, true, false);
                return;
            }

            bool reset = false;
            bool list = false;
            bool clear = false;
            bool remove = false;
            bool showWindow = false;
            bool hideWindow = false;
            // A switch group must start with '-' and may combine letters, such as "-rn". Unknown
            // letters and the '-' itself fall through the switch without effect.
            if (i < param.Length && !string.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                // String Switches
                for (int c = 0; c < param[i].Length; c++)
                {
                    switch (param[i][c])
                    {
                        case 's':
                            showWindow = true;
                            break;

                        case 'h':
                            hideWindow = true;
                            break;

                        case 'l':
                            list = true;
                            break;

                        case 'r':
                            reset = true;
                            break;

                        case 'n':
                            remove = true;
                            break;
                    }
                }
                i += 1;
            }

            // Showing wins if both s and h are given. Either one only toggles the dock tab when
            // needed, then returns without touching the list.
            if (showWindow)
            {
                if (!Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.NotifyMonitor))
                    Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.NotifyMonitor);
                return;
            }

            if (hideWindow)
            {
                if (Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.NotifyMonitor))
                    Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.NotifyMonitor);
                return;
            }

            string nick = string.Empty;
            if (i < param.Length)
            {
                nick = param[i];
                i += 1;
            }
            // A leading '+' requests whois. TrimStart removes every leading '+', then surrounding
            // spaces are trimmed.
            bool whois = nick.StartsWith("+", StringComparison.Ordinal);
            nick = nick.TrimStart('+').Trim(' ');

            // Only a bare "/notify" with no arguments sets clear. Any switch or nick makes param
            // longer than one.
            if (param.Length == 1)
                clear = true;
            string network = string.Empty;
            // The argument after the nick is read as a network only when the n switch is present.
            // Otherwise it becomes the start of the note.
            if (remove && i < param.Length)
            {
                network = param[i];
                i += 1;
            }
            // Joins all remaining arguments. When none are left the count is 0 and the note is an
            // empty string.
            string note = string.Join(" ", param, i, param.Length - i);

            // Reset has three cases: an exact nick, a pattern containing '*', or no nick, which
            // empties the whole list.
            if (reset)
            {
                if (!string.IsNullOrEmpty(nick))
                {
                    if (NotifyList.ContainsKey(nick))
                    {
                        // ISON keeps no list on the server, so ISON servers are collected here.
                        // They get a fresh Start only after the nick has left NotifyList, so the
                        // new query omits it.
                        var isonservers = new List<Server>();
                        foreach (Server iserver in Options.Options.MainForm.IrcCore.Servers.Values)
                        {
                            if (iserver.NotifyCache.ContainsKey(nick))
                                iserver.NotifyCache.Remove(nick);
                            if (iserver.IsConnected)
                            {
                                if (iserver.UseMonitor)
                                    SendRaw(iserver, "MONITOR", "- " + nick);
                                else if (iserver.UseWatch)
                                    SendRaw(iserver, "WATCH", "-" + nick);
                                else if (iserver.UseIson)
                                    isonservers.Add(iserver);
                            }

                            FormWindow changeWindow = new FormWindow("\uE211" + nick + "¦" + iserver.Name, Enums.WindowType.Notify, nick, iserver);
                            Options.Options.MainForm.DockManager.Treebar.RemoveNode(changeWindow, false);
                        }
                        // Removal happens before the Start calls below so the re-sent ISON list no
                        // longer contains the nick.
                        NotifyList.Remove(nick);
                        Save();
                        Options.Options.MainForm.DockManager.NotifyDataGrid.UpdateStatus();
                        for (int x = 0; x < isonservers.Count; x++)
                            Start(isonservers[x], true, true);
                        Scripting.ClientMessage(string.Format(Language.Removed0FfromNotifyList, nick), window, false, false);
                    }
                    else if (nick.IndexOf("*", StringComparison.Ordinal) > -1)
                    {
                        // Wildcard removal. Keys are copied to an array first because entries are
                        // removed inside the loop, and removing from a Dictionary while
                        // enumerating its Keys throws.
                        var isonservers = new List<Server>();
                        int count = 0;
                        var regex = RegexExt.MetaRegexExt.WildCard(nick, true);
                        var keys = new string[NotifyList.Keys.Count];
                        NotifyList.Keys.CopyTo(keys, 0);
                        foreach (string key in keys)
                        {
                            if (regex.IsMatch(key))
                            {
                                count++;
                                foreach (Server iserver in Options.Options.MainForm.IrcCore.Servers.Values)
                                {
                                    if (iserver.NotifyCache.ContainsKey(key))
                                        iserver.NotifyCache.Remove(key);
                                    if (iserver.IsConnected)
                                    {
                                        if (iserver.UseMonitor)
                                            SendRaw(iserver, "MONITOR", "- " + key);
                                        else if (iserver.UseWatch)
                                            SendRaw(iserver, "WATCH", "-" + key);
                                        else if (iserver.UseIson)
                                            isonservers.Add(iserver);
                                    }

                                    FormWindow changeWindow = new FormWindow("\uE211" + key + "¦" + iserver.Name, Enums.WindowType.Notify, key, iserver);
                                    Options.Options.MainForm.DockManager.Treebar.RemoveNode(changeWindow, false);
                                }
                                NotifyList.Remove(key);
                            }
                        }
                        // Saving and re-querying happen only if at least one key matched. The
                        // count message is shown even when it is 0.
                        if (count > 0)
                        {
                            Save();
                            Options.Options.MainForm.DockManager.NotifyDataGrid.UpdateStatus();
                            for (int x = 0; x < isonservers.Count; x++)
                                Start(isonservers[x], true, true);
                        }
                        Scripting.ClientMessage(string.Format(Language.Removed0NicksFromNotifylist, count), window, false, false);
                    }
                    else
                    {
                        Scripting.ClientMessage(string.Format(Language._0IsNotOnTheNotifyList, nick), window, false, false);
                    }
                }
                else
                {
                    // No nick with -r clears everything. MONITOR C and WATCH C empty the lists
                    // held by servers, and Update(false) then rebuilds an empty grid and treebar
                    // without calling Start, because the list is empty.
                    Scripting.ClientMessage(Language.NotifyListCleared, window, false, false);
                    foreach (Server iserver in Options.Options.MainForm.IrcCore.Servers.Values)
                    {
                        iserver.NotifyCache.Clear();
                        if (iserver.IsConnected)
                        {
                            if (iserver.UseMonitor)
                                SendRaw(iserver, "MONITOR", "C");
                            else if (iserver.UseWatch)
                                SendRaw(iserver, "WATCH", "C");
                        }
                    }
                    NotifyList.Clear();
                    Save();
                    Update(false);
                }
            }
            else if (list)
            {
                // Nicks are printed in the dictionary's enumeration order.
                if (NotifyList.Count == 0)
                {
                    Scripting.ClientMessage(Language.NotifyListIsEmpty, window, false, false);
                }
                else
                {
                    Scripting.ClientMessage(Language.NotifyList + ":", window, false, false);
                    foreach (string n in NotifyList.Keys)
                        Scripting.ClientMessage(n, window, false, false);
                }
            }
            else if (clear)
            {
                // A bare /notify needs a connected current server. Unotify passes null here, but
                // it always injects -r, so it never reaches this branch.
                if (server == null || !server.IsConnected)
                {
                    Scripting.ShowScriptError(script, "/notify: " + Language.NotConnectedToAServer, line);
                    return;
                }

                // Clearing the cache before Start makes every nick's state be reported afresh.
                server.NotifyCache.Clear();
                Start(server, true, true);
            }
            else
            {
                if (string.IsNullOrEmpty(nick))
                {
                    Scripting.ShowScriptError(script, "/notify: " + Language.InsufficientParameters, line);
                    return;
                }
                // The check is case-insensitive through the dictionary comparer, so it also keeps
                // NotifyList.Add below from throwing on a duplicate key.
                if (NotifyList.ContainsKey(nick))
                {
                    Scripting.ClientMessage(string.Format(Language.Notify0IsAlready, nick), window, false, false);
                }
                else
                {
                    // Add it to the data grid
                    Options.Options.MainForm.DockManager.AddNotify(new string[] { nick, string.Empty, Language.Offline, string.Empty, note });

                    // Sound fields keep their defaults here, and UseGlobalSound stays true.
                    var notifyItem = new NotifyItem();
                    notifyItem.Nickname = nick;
                    notifyItem.Network = network;
                    notifyItem.Note = note;
                    notifyItem.Whois = whois;
                    NotifyList.Add(nick, notifyItem);

                    Save();
                    // The new entry is saved even while notify is disabled, but no server is told
                    // about it.
                    if (Enable)
                    {
                        var isonservers = new List<Server>();
                        foreach (Server iserver in Options.Options.MainForm.IrcCore.Servers.Values)
                        {
                            // An empty Network matches every server. Otherwise it must equal the
                            // server's Network or HostTarget, ignoring case. Start, StartIsOn and
                            // PopulateTreebar apply the same filter.
                            if (iserver.IsConnected && (string.IsNullOrEmpty(NotifyList[nick].Network) || NotifyList[nick].Network.Compare(iserver.Network, true) || NotifyList[nick].Network.Compare(iserver.HostTarget, true)))
                            {
                                if (iserver.NotifyCache.ContainsKey(nick))
                                    iserver.NotifyCache.Remove(nick);

                                iserver.NotifySent = true;
                                iserver.NotifyHideOffline = true;

                                if (iserver.UseMonitor)
                                    SendRaw(iserver, "MONITOR", "+ " + nick);
                                else if (iserver.UseWatch)
                                    SendRaw(iserver, "WATCH", "+" + nick);
                                else if (iserver.UseIson)
                                    isonservers.Add(iserver);

                                // Don't add to the treebar here, it'll get added on update.
                            }
                        }
                        // ISON servers get a full re-query with the ISON cache cleared, so the new
                        // nick is included.
                        for (int x = 0; x < isonservers.Count; x++)
                            Start(isonservers[x], true, true);
                    }
                    // quiet suppresses only the confirmation message on add. Errors are still
                    // shown.
                    if (!quiet)
                        Scripting.ClientMessage(string.Format(Language.Added0ToNotifyList, nick), window, false, false);
                }
            }

            // Runs at the end of every branch. The early returns (on, off, s, h and errors) skip
            // it.
            NicklistBox.InvalidateAll();
        }

        /// <summary>
        /// Rebuilds the arguments as "/notify -r ..." so removal reuses NotifyCmd. With no nick,
        /// the trailing space produces an empty nick, and the reset branch treats that as clearing
        /// the whole list.
        /// </summary>
        internal static void Unotify(string[] param, string window, bool quiet, Script script, int line)
        {
            // Parse into a standard /notify command
            param = ("/notify -r " + string.Join(" ", param, 1, param.Length - 1)).Split(' ');
            NotifyCmd(param, null, window, quiet, script, line);
        }

        /// <summary>
        /// When Treebar.ShowNotify is not 0, removes this server's treebar nodes for every cached
        /// nick not marked Online. The status grid is refreshed in every case.
        /// </summary>
        internal static void ClearOffline(Server server)
        {
            if (Treebar.ShowNotify != 0)
            {
                foreach (string nick in server.NotifyCache.Keys)
                {
                    if (!server.NotifyCache[nick].Online)
                    {
                        FormWindow changeWindow = new FormWindow("\uE211" + nick + "¦" + server.Name, Enums.WindowType.Notify, nick, server);
                        Options.Options.MainForm.DockManager.Treebar.RemoveNode(changeWindow, false);
                    }
                }
            }
            Options.Options.MainForm.DockManager.NotifyDataGrid.UpdateStatus();
        }

        /// <summary>
        /// Returns 1 as soon as one listed nick is cached as Online on this server while it is
        /// connected, and 0 otherwise.
        /// </summary>
        internal static int Count(Server server)
        {
            int count = 0;
            foreach (string nick in NotifyList.Keys)
            {
                if (server.IsConnected && server.NotifyCache.ContainsKey(nick) && server.NotifyCache[nick].Online)
                {
                    count++;
                    break;
                }
            }
            return count;
        }

        internal static void UpdateNotifyWindowCount()
        {
            var window = WindowControl.GetFormWindow("\u0003" + Language.Notify);
            if (window == null)
                return;
            // A nick counts once if it is online on any connected server; the inner break stops
            // after the first such server. Example: 5 listed nicks with 2 online gives "2/5", and
            // an empty list gives empty text.
            int count = 0;
            foreach (string nick in Notify.NotifyList.Keys)
            {
                foreach (Server server in Options.Options.MainForm.IrcCore.Servers.Values)
                {
                    if (server.IsConnected && server.NotifyCache.ContainsKey(nick) && server.NotifyCache[nick].Online)
                    {
                        count++;
                        break;
                    }
                }
            }
            window.CustomWindowText = Notify.NotifyList.Count > 0 ? count.ToString() + '/' + Notify.NotifyList.Count.ToString() : string.Empty;
            window.Text = window.WindowText;
        }

        /// <summary>
        /// Rebuilds the view from scratch. Every nick gets a row marked Offline, the treebar notify
        /// nodes are cleared, and each connected server's cache is emptied and re-queried.
        /// showResult is passed to Start as notifyHideOffline.
        /// </summary>
        internal static void Update(bool showResult)
        {
            UpdateNotifyWindowCount();
            Options.Options.MainForm.DockManager.NotifyDataGrid.ClearRows();

            Options.Options.MainForm.DockManager.Treebar.ClearNotify(null);

            if (NotifyList.Count > 0)
            {
                foreach (string nick in NotifyList.Keys)
                    Options.Options.MainForm.DockManager.AddNotify(new string[] { nick, string.Empty, Language.Offline, string.Empty, NotifyList.ContainsKey(nick) ? NotifyList[nick].Note : string.Empty });

                foreach (Server iserver in Options.Options.MainForm.IrcCore.Servers.Values)
                {
                    if (iserver.IsConnected)
                    {
                        iserver.NotifyCache.Clear();
                        Start(iserver, showResult, true);
                    }
                }
            }
        }

        /// <summary>
        /// Reads entries from Options.FirstRunOptions. It scans for the "[Notify]" header, then
        /// takes lines until an empty line, a line starting with '[', or the end of the list.
        /// </summary>
        internal static void Load()
        {
            for (int i = 0; i < Options.Options.FirstRunOptions.Count; i += 1)
            {
                if (Options.Options.FirstRunOptions[i].Compare("[Notify]", true))
                {
                    var newItems = new Dictionary<string, NotifyItem>(StringComparer.OrdinalIgnoreCase);
                    for (int j = i + 1; j < Options.Options.FirstRunOptions.Count && !string.IsNullOrEmpty(Options.Options.FirstRunOptions[j]) && Options.Options.FirstRunOptions[j][0] != '['; j++)
                    {
                        string entry = Options.Options.FirstRunOptions[j];
                        // Lines are accepted only when '=' comes after at least one character.
                        // Everything after the first '=' is the '¦'-separated value.
                        int start = Strings.FindFirstChar(entry, '=');
                        if (start > 0)
                        {
                            string[] args = entry.Substring(start + 1, entry.Length - start - 1).Split('¦');
                            // At least nine fields are required. If a nick appears twice, the
                            // first entry wins.
                            if (!newItems.ContainsKey(args[0]) && args.Length > 8)
                            {
                                var notifyItem = new NotifyItem();
                                notifyItem.Nickname = args[0];
                                notifyItem.Network = args[1];
                                notifyItem.Note = args[2];
                                notifyItem.OnlineSoundType = args[3].ToInt();
                                // FindPath here pairs with ReplacePath in Save, which stores sound
                                // paths in that converted form.
                                notifyItem.OnlineSound = Files.FindPath(args[4]);
                                notifyItem.OfflineSoundType = args[5].ToInt();
                                notifyItem.OfflineSound = Files.FindPath(args[6]);
                                notifyItem.UseGlobalSound = args[7].IsBool();
                                notifyItem.Whois = args[8].IsBool();

                                newItems.Add(args[0], notifyItem);
                            }
                        }
                    }

                    // A change counts only if a nick was added or removed, or if its Network or
                    // Note differs. Sound or whois differences replace the list but skip the
                    // Update.
                    bool change = false;
                    foreach (string key in NotifyList.Keys)
                    {
                        if (!newItems.ContainsKey(key) || !NotifyList[key].Network.Compare(newItems[key].Network, false) || !NotifyList[key].Note.Compare(newItems[key].Note, false))
                            change = true;
                    }
                    if (!change)
                    {
                        foreach (string key in newItems.Keys)
                        {
                            if (!NotifyList.ContainsKey(key))
                                change = true;
                        }
                    }
                    // The loaded dictionary replaces the list even when nothing changed. Only the
                    // first [Notify] section is read.
                    NotifyList = newItems;
                    if (change)
                    {
                        Update(false);
                        return;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Reads config.ini, drops the old Notify section, and writes one key per nick, renumbered
        /// n0, n1, ... on every save. The readError flag from the read is passed on to SaveConfig.
        /// Example: nick Bob, network ExampleNet, note hi is written as n0=Bob¦ExampleNet¦hi¦0¦…,
        /// ending in ¦True¦False for the defaults.
        /// </summary>
        internal static void Save()
        {
            var lines = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out bool readError);
            Ini.RemIni(lines, "Notify");
            int i = 0;
            foreach (string snick in Notify.NotifyList.Keys)
            {
                Ini.WriteIni(lines, "Notify", "n" + i.ToString(), snick + "¦" + Notify.NotifyList[snick].Network + "¦" + Notify.NotifyList[snick].Note + "¦" + Notify.NotifyList[snick].OnlineSoundType.ToString() + "¦" + Files.ReplacePath(Notify.NotifyList[snick].OnlineSound) + "¦" + Notify.NotifyList[snick].OfflineSoundType.ToString() + "¦" + Files.ReplacePath(Notify.NotifyList[snick].OfflineSound) + "¦" + Notify.NotifyList[snick].UseGlobalSound.ToString() + "¦" + Notify.NotifyList[snick].Whois.ToString());
                i += 1;
            }
            Files.SaveConfig(string.Join(Environment.NewLine, lines.ToArray()), readError);
        }

        /// <summary>
        /// Updates the online count first, then removes this server's treebar node for each listed
        /// nick, using the same name form PopulateTreebar uses. A null server skips only the node
        /// removal.
        /// </summary>
        internal static void RemoveServer(Server server)
        {
            UpdateNotifyWindowCount();

            if (server != null)
            {
                foreach (string nick in NotifyList.Keys)
                {
                    FormWindow changeWindow = new FormWindow("\uE211" + nick + "¦" + server.Name, Enums.WindowType.Notify, nick, server);
                    Options.Options.MainForm.DockManager.Treebar.RemoveNode(changeWindow, false);
                }
            }
            Options.Options.MainForm.DockManager.UpdateNotify();
            Options.Options.MainForm.DockManager.UpdateNotify();
        }

        /// <summary>
        /// NotifyCheck is stamped even when notify is disabled. clearIsonCache empties IsOnNicks so
        /// StartIsOn re-sends every nick, and LastIsOnNicks is always reset. Servers using neither
        /// WATCH nor MONITOR are handed to StartIsOn.
        /// </summary>
        internal static void Start(Server server, bool notifyHideOffline, bool clearIsonCache)
        {
            server.NotifyCheck = DateTime.UtcNow;

            if (!Enable)
                return;

            if (clearIsonCache)
                server.IsOnNicks.Clear();

            server.LastIsOnNicks.Clear();

            if (!server.UseWatch && !server.UseMonitor)
            {
                StartIsOn(server, notifyHideOffline);
                return;
            }

            // MONITOR / WATCH

            // Check to see if we need to add these nicks to the treebar
            PopulateTreebar(server);

            // :<nick> 781 <nick> :RPL_WATCHOFF
            // Size of :irc.xyz 781 someusername :
            int maxLen = server.LineLength - 2 -
                         (server.UseMonitor ? 11 : server.UseWatch ? 9 : 4);

            // Build the MONITOR / WATCH command so we
            // don't send too much data in one message.
            // Splits based on the server's encoded byte length.
            int currentLen = 0;
            // The first batch replaces the server's list. MONITOR sends "C" before the first add,
            // and WATCH prefixes "C" to its first batch. Later batches only add.
            bool clear = true;
            var sb = new StringBuilder();
            foreach (string nick in NotifyList.Keys)
            {
                // Check to see if we need to add this nick
                if (!string.IsNullOrEmpty(NotifyList[nick].Network) && !NotifyList[nick].Network.Compare(server.Network, true) && !NotifyList[nick].Network.Compare(server.HostTarget, true))
                    continue;

                // Nicks that are blank after trimming are skipped, so they never produce an empty
                // entry.
                string snick = nick.Trim(' ');
                if (string.IsNullOrEmpty(snick))
                    continue;
                
                if (server.UseMonitor)
                {
                    // Length is measured in the server's encoding, so a nick with non-ASCII
                    // characters can cost more than one byte per character. The separating comma
                    // is included in the count.
                    int addLen = server.Encoding.GetBytes(snick + ",").Length;
                    // The length check happens before appending, so a nick that would overflow
                    // starts the next batch. Example: with LineLength 512, MONITOR allows 499
                    // bytes, and "Bob," costs 4.
                    if (addLen + currentLen > maxLen)
                    {
                        server.NotifySent = true;
                        if (clear)
                        {
                            clear = false;
                            SendRaw(server, "MONITOR", "C");
                        }
                        // Each nick was appended with a trailing comma, so the last one is trimmed
                        // off before sending.
                        SendRaw(server, "MONITOR", "+ " + sb.ToString().TrimEnd(','));
                        sb.Length = 0;
                        currentLen = 0;
                    }
                    currentLen += addLen;
                    sb.Append(snick);
                    sb.Append(',');
                }
                else if (server.UseWatch)
                {
                    // Each WATCH entry is " +nick". For example, " +Bob" costs 5 bytes.
                    int addLen = server.Encoding.GetBytes(" +" + snick).Length;
                    if (addLen + currentLen > maxLen)
                    {
                        server.NotifySent = true;
                        if (clear)
                        {
                            clear = false;
                            // sb starts with " +", so the first batch goes out as "C +Bob +Ann".
                            SendRaw(server, "WATCH", "C" + sb);
                        }
                        else
                            SendRaw(server, "WATCH", sb.ToString().TrimStart(' '));
                        sb.Length = 0;
                        currentLen = 0;
                    }
                    currentLen += addLen;
                    sb.Append(" +");
                    sb.Append(snick);
                }
            }

            // Sends whatever is left after the loop. Only the final WATCH line gets " S" appended.
            // If the list produced no nicks, nothing is sent, not even the clear.
            if (sb.Length > 0)
            {
                if (server.UseMonitor)
                {
                    server.NotifySent = true;
                    if (clear)
                        SendRaw(server, "MONITOR", "C");
                    SendRaw(server, "MONITOR", "+ " + sb.ToString().TrimEnd(','));
                }
                else if (server.UseWatch)
                {
                    server.NotifySent = true;
                    if (clear)
                        SendRaw(server, "WATCH", "C" + sb + " S");
                    else
                        SendRaw(server, "WATCH", sb.ToString().TrimStart(' ') + " S");
                }
                else if (server.UseIson)
                {
                    server.NotifySent = true;
                    SendRaw(server, "ISON", sb.ToString().TrimStart(' '));
                }
            }
        }

        /// <summary>
        /// Acts only on servers where ISON is the sole method in use. Unlike Start, it sends at
        /// most one ISON line per call and stops at the first nick that does not fit. Nicks already
        /// in IsOnNicks are skipped, so a later call that keeps IsOnNicks continues with the rest.
        /// </summary>
        internal static void StartIsOn(Server server, bool notifyHideOffline)
        {
            if (server.UseWatch || server.UseMonitor || !server.UseIson)
                return;

            // Check to see if we need to add these nicks to the treebar
            PopulateTreebar(server);

            server.LastIsOnNicks.Clear();

            // Example: LineLength 512 leaves 506 bytes for the nick list.
            int maxLen = server.LineLength - 2 - 4; // ISON ':'
            int currentLen = 0;
            var sb = new StringBuilder();
            foreach (string nick in NotifyList.Keys)
            {
                // Check to see if we need to add this nick
                if (!string.IsNullOrEmpty(NotifyList[nick].Network) && !NotifyList[nick].Network.Compare(server.Network, true) && !NotifyList[nick].Network.Compare(server.HostTarget, true))
                    continue;
     
                string snick = nick.Trim(' ');
                if (string.IsNullOrEmpty(snick) || server.IsOnNicks.Contains(snick))
                    continue;
                
                // Each nick costs its encoded length plus one separating space.
                int addLen = server.Encoding.GetBytes(" " + snick).Length;
                if (addLen + currentLen > maxLen)
                {
                    // NotifyHideOffline is updated only when a query is actually sent.
                    server.NotifyHideOffline = notifyHideOffline;
                    server.NotifySent = true;
                    SendRaw(server, "ISON", sb.ToString().TrimStart(' '));
                    return;
                }
                server.IsOnNicks.Add(snick);
                // LastIsOnNicks holds only the nicks in the query being built. IsOnNicks keeps
                // accumulating across calls.
                server.LastIsOnNicks.Add(snick);
                currentLen += addLen;
                sb.Append(" ");
                sb.Append(snick);
            }

            if (sb.Length > 0)
            {
                server.NotifyHideOffline = notifyHideOffline;
                server.NotifySent = true;
                SendRaw(server, "ISON", sb.ToString().TrimStart(' '));
            }
        }

        /// <summary>
        /// ShowNotify 0 adds a node for every nick matching this server, 1 adds only nicks cached
        /// as Online, and 2 adds none.
        /// </summary>
        internal static void PopulateTreebar(Server server)
        {
            if (Treebar.ShowNotify == 2 || server == null) // Disabled || empty server
                return;

            // Check to see if we need to add these nicks to the treebar
            foreach (string nick in NotifyList.Keys)
            {
                // Check to see if we need to add this nick
                if (!string.IsNullOrEmpty(NotifyList[nick].Network) && !NotifyList[nick].Network.Compare(server.Network, true) && !NotifyList[nick].Network.Compare(server.HostTarget, true))
                    continue;

                string snick = nick.Trim(' ');
                if (string.IsNullOrEmpty(snick))
                    continue;

                if (Treebar.ShowNotify == 0 || (Treebar.ShowNotify == 1 && server.NotifyCache.ContainsKey(snick) && server.NotifyCache[snick].Online))
                {
                    FormWindow changeWindow = new FormWindow("\uE211" + snick + "¦" + server.Name, Enums.WindowType.Notify, snick, server);
                    Options.Options.MainForm.DockManager.Treebar.Add(changeWindow, false);
                }
            }
        }

        /// <summary>
        /// A null server is ignored. Each command sent adds one entry to SentNotifyCommands, in
        /// send order, before the raw line "command args" is written.
        /// </summary>
        internal static void SendRaw(Server server, string command, string args)
        {
            if (server == null)
                return;

            server.SentNotifyCommands.Add(command);
            server.SendRaw(command + " " + args, false, true);
        }
    }
}
