/*
 * Loads per-network away settings from away.ini and drives the away/back state of every connected
 * server. LoadAway fills Items, keyed by network name. ToggleAway looks up each server's entry,
 * falling back to "Other Networks". It sends the IRC AWAY and optional NICK commands, echoes the
 * formatted away or back message into that server's channel windows, and runs the configured
 * command list. CheckAway switches to away once the idle time measured from awayTimer exceeds
 * AutoAwayMin. CheckSendMessage answers private or highlight senders with the away message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;

namespace ZensaLix
{
    public class Away
    {
        /// <summary>
        /// Keyed by the value of each "network" line in away.ini; the "Other Networks" entry is the
        /// fallback for servers whose network has no entry of its own.
        /// </summary>
        private readonly Dictionary<string, AwayItems> items = new Dictionary<string, AwayItems>();
        private readonly MainForm mainForm;
        /// <summary>
        /// Idle threshold in whole minutes, 15 by default.
        /// </summary>
        private int autoAwayMin = 15;
        /// <summary>
        /// Moment the user last went away; FixTime formats the back message and automatic replies
        /// against it.
        /// </summary>
        private DateTime awayTime = DateTime.Now;
        /// <summary>
        /// Start of the idle interval CheckAway measures; ToggleAway resets it on every switch, and
        /// callers can reset it through AwayTimer.
        /// </summary>
        private DateTime awayTimer = DateTime.Now;
        private bool isAway;
        private bool useAutoAway;
        private bool useAway;

        public Away(MainForm mainForm)
        {
            this.mainForm = mainForm;
        }

        public Dictionary<string, AwayItems> Items
        {
            get { return items; }
        }

        public bool UseAway
        {
            get { return useAway; }
            set { useAway = value; }
        }

        public bool UseAutoAway
        {
            get { return useAutoAway; }
            set { useAutoAway = value; }
        }

        public bool UseAutoBack { get; set; }

        public int AutoAwayMin
        {
            get { return autoAwayMin; }
            set { autoAwayMin = value; }
        }

        public DateTime AwayTimer
        {
            get { return awayTimer; }
            set { awayTimer = value; }
        }

        public DateTime AwayTime
        {
            get { return awayTime; }
            set { awayTime = value; }
        }

        public bool IsAway
        {
            get { return isAway; }
            set { isAway = value; }
        }

        public void LoadAway()
        {
            // Clearing before the existence check means a missing file leaves no items at all, not
            // the previous ones.
            Items.Clear();
            var vars = new string[2];
            AwayItems awayItem = null;
            if (!File.Exists(MainForm.ConfDir + Path.DirectorySeparatorChar + "away.ini")) return;
            using (
                var Stream =
                    new StreamReader(MainForm.ConfDir + Path.DirectorySeparatorChar + "away.ini")
            )
            {
                while (Stream.Peek() >= 0)
                {
                    string errorline = Stream.ReadLine();
                    // Splits at the first '=' only, so "CONF_awaymsg=a=b" gives key "CONF_awaymsg"
                    // and value "a=b". Here index is 12 and is bumped to 13, and the value takes
                    // Length - 13 characters.
                    int index = errorline.IndexOf("=");
                    if (index <= -1) continue;
                    vars[0] = errorline.Substring(0, index);
                    vars[1] = errorline.Substring(++index, errorline.Length - index);
                    // A network line opens a section, and following keys apply to that item until
                    // the next network line. A repeated network name reuses the existing item, so
                    // its settings merge.
                    if (vars[0].StartsWith("network"))
                    {
                        if (!Items.ContainsKey(vars[1]))
                            Items.Add(vars[1], new AwayItems(vars[1]));
                        awayItem = Items[vars[1]];
                        continue;
                    }
                    // Keys that appear before the first network line have no item to apply to and
                    // are skipped.
                    if (awayItem == null) continue;
                    switch (vars[0])
                    {
                        case "CONF_awaynick":
                            awayItem.AwayNick = vars[1];
                            break;

                        case "CONF_awaynotc":
                            // Flags are true only for a case-insensitive "true"; any other text
                            // gives false.
                            awayItem.ShowAwayChannels = string.Compare(vars[1], "true", true) == 0;
                            break;

                        case "CONF_awaynotp":
                            awayItem.ShowAwayPrivates = string.Compare(vars[1], "true", true) == 0;
                            break;

                        case "CONF_awaynoth":
                            awayItem.ShowAwayHighlights = string.Compare(vars[1], "true", true) == 0;
                            break;

                        case "CONF_awaymsg":
                            awayItem.AwayMessage = vars[1];
                            break;

                        case "CONF_backnotc":
                            awayItem.ShowBackchannels = string.Compare(vars[1], "true", true) == 0;
                            break;

                        case "CONF_awaycnick":
                            awayItem.ChangeNick = string.Compare(vars[1], "true", true) == 0;
                            break;

                        case "CONF_backmsg":
                            awayItem.BackMessage = vars[1];
                            break;

                        default:
                            // List keys are matched by prefix, so any key beginning with awaycmd,
                            // awayignore or backcmd appends to its list. Values already present
                            // are not added again.
                            if (vars[0].StartsWith("awaycmd"))
                            {
                                if (awayItem.AwayCommands.Contains(vars[1])) continue;
                                awayItem.AwayCommands.Add(vars[1]);
                            }
                            else if (vars[0].StartsWith("awayignore"))
                            {
                                if (!awayItem.AwayIgnores.Contains(vars[1]))
                                    awayItem.AwayIgnores.Add(vars[1]);
                            }
                            else if (vars[0].StartsWith("backcmd"))
                            {
                                if (!awayItem.BackCommands.Contains(vars[1]))
                                    awayItem.BackCommands.Add(vars[1]);
                            }
                            break;
                    }
                }
            }
        }

        public void CheckAway()
        {
            // Acts only when away and auto-away are both enabled and the user is not already away.
            if (!useAway || !useAutoAway || isAway) return;
            int idletime = (int) (DateTime.Now - awayTimer).TotalSeconds;
            // Integer division truncates. With the default of 15, 960 seconds gives 16 and
            // triggers, while 959 seconds gives 15 and does not, so the threshold is strictly more
            // than AutoAwayMin whole minutes.
            if (idletime/60 > autoAwayMin)
            {
                // An empty message makes ToggleAway keep each item's stored AwayMessage.
                ToggleAway(true, string.Empty);
            }
        }

        public void ToggleAway(bool isaway, string message)
        {
            isAway = isaway;
            // awayTime changes only when going away, so the back message still sees when the
            // absence began.
            if (isAway) awayTime = DateTime.Now;
            awayTimer = DateTime.Now;
            AwayItems awayItem = null;
            foreach (var server in mainForm.ServerControl.Servers.Values)
            {
                if (Items.ContainsKey(server.Network))
                    awayItem = Items[server.Network];
                else if (Items.ContainsKey("Other Networks")) awayItem = Items["Other Networks"];
                if (awayItem == null) continue;
                string output;
                if (isAway)
                {
                    // A non-empty message overwrites the stored AwayMessage, so later
                    // CheckSendMessage replies use it too.
                    awayItem.AwayMessage = !string.IsNullOrEmpty(message)
                                               ? message
                                               : awayItem.AwayMessage;
                    output = Tools.FixTime(awayItem.AwayMessage, DateTime.Now);
                    server.SendRaw("AWAY :" + output);
                    if (awayItem.ChangeNick)
                    {
                        // The current nick is saved before switching so the back branch can send
                        // it again.
                        awayItem.Nick = server.Nick;
                        server.SendRaw("NICK " + awayItem.AwayNick);
                    }
                }
                else
                {
                    // The back message is formatted against awayTime, the start of the absence,
                    // while the away message uses the current time.
                    output = Tools.FixTime(awayItem.BackMessage, awayTime);
                    // A bare AWAY with no text clears away status on the IRC server.
                    server.SendRaw("AWAY");
                    if (awayItem.ChangeNick) server.SendRaw("NICK " + awayItem.Nick);
                }
                if ((awayItem.ShowAwayChannels && isAway) ||
                    (awayItem.ShowBackchannels && !isAway))
                {
                    foreach (string window in mainForm.WindowControl.Windows.Keys)
                    {
                        // Window keys are split on '¦'. Only keys with exactly two parts, whose
                        // first part is a channel and whose second part matches this server's
                        // window, get the message. A leading \x02 is stripped before the
                        // ignore-list check.
                        var split = window.Split(new[] {'¦'});
                        if (split.Length != 2 || !Tools.IsChan(split[0]) || split[1] != server.Window)
                            continue;
                        if (
                            awayItem.AwayIgnores.Contains((split[0].StartsWith('\x02'.ToString()))
                                                              ? split[0].Substring(1)
                                                              : split[0])
                            ) continue;
                        mainForm.OutputControl.ParseOutput(output, window);
                    }
                }
                // This runs inside the server loop, so the commands are parsed into the selected
                // window once for each server that resolved an item.
                Collection<string> commands = isAway
                                                  ? awayItem.AwayCommands
                                                  : awayItem.BackCommands;
                for (int i = 0; i < commands.Count; i++)
                {
                    if (!string.IsNullOrEmpty(commands[i]))
                        mainForm.OutputControl.ParseOutput(commands[i],
                                                           mainForm.WindowControl.
                                                               SelectedWindow);
                }
            }
        }

        /// <summary>
        /// Resolves the item with the same network-then-"Other Networks" fallback and returns early
        /// for null servers, missing items or ignored users. It does not look at IsAway itself.
        /// </summary>
        public void CheckSendMessage(Server server, string user, bool isPrivate)
        {
            if (server == null) return;
            AwayItems awayItem = null;

            if (Items.ContainsKey(server.Network))
                awayItem = Items[server.Network];
            else if (Items.ContainsKey("Other Networks"))
                awayItem = Items["Other Networks"];

            if (awayItem == null) return;
            if (awayItem.AwayIgnores.Contains(user)) return;

            if ((isPrivate && awayItem.ShowAwayPrivates) ||
                (!isPrivate && awayItem.ShowAwayHighlights))
            {
                server.SendRaw("PRIVMSG " + user + " :" + Tools.FixTime(awayItem.AwayMessage, awayTime));
            }
        }
    }
}
