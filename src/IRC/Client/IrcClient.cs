/*
 * Static glue between the IRC connection core and the rest of the client. It wires the core's
 * events to handlers, decides whether an incoming line is ignored using the shared ignore list,
 * checks DCC host entries, and strips a bracketed h:m:s timestamp from message text. After
 * connecting, AutoCommands sets the user mode, identifies, runs the per-server script commands and
 * then calls AutoChannels. AutoChannels fills server.AutoChannels from open channel windows,
 * favorites and saved network channels, then passes the list to JoinChannels at once or through a
 * WinForms timer. Most members read and write shared static state on Options.Options and the
 * Server object, and UI-touching handlers move themselves onto the main form's thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client.Events;
using ZensaLix.IRC.Commands;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Options.Networks;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Client
{
    internal static class IrcClient
    {
        /// <summary>
        /// Subscribes with +=, so a second call without DeEvents in between adds each handler again
        /// and every event would then run its handler twice.
        /// </summary>
        internal static void Events()
        {
            Options.Options.MainForm.IrcCore.OnLag += OnLag.IRCCore_OnLag;
            Options.Options.MainForm.IrcCore.OnReadRawLine += IRCCore_OnReadRawLine;
            Options.Options.MainForm.IrcCore.OnLookingUp += OnLookingUp.IRCCore_OnLookingUp;
            Options.Options.MainForm.IrcCore.OnConnecting += OnConnecting.IRCCore_OnConnecting;
            Options.Options.MainForm.IrcCore.OnConnected += OnConnected.IRCCore_OnConnected;
            Options.Options.MainForm.IrcCore.OnDisconnect += OnDisconnect.IRCCore_OnDisconnect;
            Options.Options.MainForm.IrcCore.OnConnectionError += OnConnectionError.IRCCore_OnConnectionError;
            Options.Options.MainForm.IrcCore.OnConnectError += OnConnectError.IRCCore_OnConnectError;
            Options.Options.MainForm.IrcCore.OnReconnect += OnReconnect.IRCCore_OnReconnect;
            Options.Options.MainForm.IrcCore.OnBeforeWriteLine += IRCCore_OnBeforeWriteLine;
        }

        /// <summary>
        /// Removes the same method-group delegates that Events adds, so after one Events call each
        /// removal detaches exactly one subscription.
        /// </summary>
        internal static void DeEvents()
        {
            Options.Options.MainForm.IrcCore.OnLag -= OnLag.IRCCore_OnLag;
            Options.Options.MainForm.IrcCore.OnReadRawLine -= IRCCore_OnReadRawLine;
            Options.Options.MainForm.IrcCore.OnLookingUp -= OnLookingUp.IRCCore_OnLookingUp;
            Options.Options.MainForm.IrcCore.OnConnecting -= OnConnecting.IRCCore_OnConnecting;
            Options.Options.MainForm.IrcCore.OnConnected -= OnConnected.IRCCore_OnConnected;
            Options.Options.MainForm.IrcCore.OnDisconnect -= OnDisconnect.IRCCore_OnDisconnect;
            Options.Options.MainForm.IrcCore.OnConnectionError -= OnConnectionError.IRCCore_OnConnectionError;
            Options.Options.MainForm.IrcCore.OnConnectError -= OnConnectError.IRCCore_OnConnectError;
            Options.Options.MainForm.IrcCore.OnReconnect -= OnReconnect.IRCCore_OnReconnect;
            Options.Options.MainForm.IrcCore.OnBeforeWriteLine -= IRCCore_OnBeforeWriteLine;
        }

        /// <summary>
        /// Returns the first server whose Channels dictionary has the given key, in the copied
        /// dictionary's enumeration order, or null when none does. The loop enumerates a copy, so
        /// changes to the core's Servers during the loop cannot break the enumeration.
        /// </summary>
        internal static Server FindServer(String channel)
        {
            var servers = new Dictionary<String, Server>(Options.Options.MainForm.IrcCore.Servers);
            foreach (var server in servers.Keys.Where(server => servers[server].Channels.ContainsKey(channel))) { return servers[server]; }
            return null;
        }

        /// <summary>
        /// With the global UseIgnore option off this returns false without scanning the list;
        /// otherwise the full rule check in CheckIgnore2 decides.
        /// </summary>
        internal static Boolean CheckIgnore(String mask, IgnoreFlags ignoreflag, Server server, String channel, String message)
        {
            return Options.Options.UseIgnore && CheckIgnore2(mask, ignoreflag, server, channel, message);
        }

        /// <summary>
        /// An item applies when its Network is empty or matches the server's network or connected
        /// host, its channel list is empty or matches, its flags hold every bit of ignoreflag, and
        /// its Mask matches the sender with any leading ':' removed. A matching Exclude item
        /// returns false at once, and an earlier include does not set the result early. So any
        /// matching exclude overrides include items wherever it sits in the list.
        /// </summary>
        internal static Boolean CheckIgnore2(String mask, IgnoreFlags ignoreflag, Server server, String channel, String message)
        {
            var ignore = false;
            for (var i = 0; i < Options.Options.IgnoreList.Count; i++)
            {
                var ignoreItem = Options.Options.IgnoreList[i];
                // With a null server only items with an empty Network can apply.
                if (String.IsNullOrEmpty(ignoreItem.Network) || (server != null && (server.Network.Compare(ignoreItem.Network, true) || server.HostFromServConnected.Compare(ignoreItem.Network, true))))
                {
                    if (ignoreItem.Channels.Count <= 0 || ContainsChannel(channel, ignoreItem.Channels))
                    {
                        // The flag test needs all requested bits, so a combined ignoreflag only
                        // matches items holding each of them; a zero ignoreflag passes for every
                        // item.
                        if ((ignoreItem.IgnoreFlags & ignoreflag) == ignoreflag && ignoreItem.Mask.IsMatch(mask.TrimStart(':')))
                        {
                            if (!String.IsNullOrEmpty(ignoreItem.MatchText))
                            {
                                // An item that sets match text cannot apply to a line with no
                                // message text, so it is skipped rather than counted as a match.
                                if (String.IsNullOrEmpty(message)) { continue; }

                                if (ignoreItem.Regex)
                                {
                                    // Case-insensitive items are wrapped as /text/gi before being
                                    // passed to MetaRegexExt; case-sensitive ones are passed as
                                    // the stripped text alone. An invalid pattern skips the item
                                    // instead of throwing.
                                    var regex = new MetaRegexExt((ignoreItem.CaseSensetive) ? MetaRegexExt.StripSep(ignoreItem.MatchText) : "/" + MetaRegexExt.StripSep(ignoreItem.MatchText) + "/gi");
                                    if (!regex.ValidRegex) { continue; }
                                    if (!regex.IsMatch(message)) { continue; }
                                }
                                else
                                {
                                    // A '*' anywhere in the match text switches to mask matching
                                    // against the whole message. Otherwise it is a plain substring
                                    // search, so "spam" matches "no SPAM here" when the item is
                                    // not case-sensitive.
                                    var isMask = (ignoreItem.MatchText.IndexOf("*", StringComparison.Ordinal) > -1);
                                    if (isMask)
                                    {
                                        if (!ignoreItem.MatchText.IsMatch(message)) { continue; }
                                    }
                                    else
                                    {
                                        if (message.IndexOf(ignoreItem.MatchText, ignoreItem.CaseSensetive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) < 0) { continue; }
                                    }
                                }
                            }

                            if ((ignoreItem.IgnoreFlags & IgnoreFlags.Exclude) == IgnoreFlags.Exclude) { return false; }
                            ignore = true;
                        }
                    }
                }
            }
            return ignore;
        }

        /// <summary>
        /// Reduced form of CheckIgnore2 that takes a network name string and only tests network,
        /// channel and sender mask. It reads neither the ignore flags nor message text nor the
        /// UseIgnore option, though a matching Exclude item still forces false.
        /// </summary>
        internal static Boolean CheckIgnore3(String mask, String network, String channel, String message)
        {
            var ignore = false;
            for (var i = 0; i < Options.Options.IgnoreList.Count; i++)
            {
                var ignoreItem = Options.Options.IgnoreList[i];
                if (String.IsNullOrEmpty(ignoreItem.Network) || network.Compare(ignoreItem.Network, true))
                {
                    if (ignoreItem.Channels.Count <= 0 || ContainsChannel(channel, ignoreItem.Channels))
                    {
                        if (ignoreItem.Mask.IsMatch(mask.TrimStart(':')))
                        {
                            if ((ignoreItem.IgnoreFlags & IgnoreFlags.Exclude) == IgnoreFlags.Exclude) { return false; }
                            ignore = true;
                        }
                    }
                }
            }
            return ignore;
        }

        /// <summary>
        /// Each DCC host entry may carry a network as "network:host". Only a split into exactly two
        /// parts is treated that way, so an entry with no colon or with several colons is used
        /// whole as the host and applies on every network. The first entry whose host matches the
        /// mask, directly or through an access level check, returns true.
        /// </summary>
        internal static Boolean CheckDcChosts(String network, String mask)
        {
            for (var i = 0; i < Dcc.DccHosts.Count; i++)
            {
                var dccnetwork = String.Empty;
                var dhost = Dcc.DccHosts[i];

                // Example: "net:*!*@example.host" gives network "net" and host "*!*@example.host";
                // the host is then compared to the mask only when the current network equals
                // "net", ignoring case.
                var networkSplit = dhost.Split(':');
                if (networkSplit.Length == 2)
                {
                    dccnetwork = networkSplit[0];
                    dhost = networkSplit[1];
                }

                if (String.IsNullOrEmpty(dccnetwork) || dccnetwork.Compare(network, true))
                {
                    // The level found by CheckAccessLevel is not used; only whether the check
                    // succeeded matters.
                    String level;
                    if (dhost.IsMatch(mask) || UserAccessLevels.CheckAccessLevel(dhost, mask, out level))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first [h:m:s] stamp, each part one or two digits; both regex alternatives are
        /// the same pattern. GetGroupNumbers()[0] is group 0, so timeResult is the whole matched
        /// stamp, brackets included. With no stamp, text and date are returned unchanged.
        /// </summary>
        internal static void FormatZncMessage(String text, DateTime date, out String message, out DateTime rdate)
        {
            var regex = new Regex(@"(\[\d{1,2}\:\d{1,2}\:\d{1,2}\]|\[\d{1,2}\:\d{1,2}\:\d{1,2}\])", RegexOptions.IgnoreCase);
            var n = regex.GetGroupNumbers();
            var match = regex.Match(text);

            if (!match.Success)
            {
                message = text;
                rdate = date;
                return;
            }

            var timeResult = match.Groups[n[0]].ToString();
            if (String.IsNullOrEmpty(timeResult))
            {
                message = text;
                rdate = date;
                return;
            }

            var timeSplit = timeResult.Replace("[", String.Empty).Replace("]", String.Empty).Split(':');
            if (timeSplit.Length == 3)
            {
                // The hour, minute and second of the supplied date are passed to Num.ToInt as
                // fallbacks for each parsed part.
                var h = Num.ToInt(timeSplit[0], date.Hour);
                var m = Num.ToInt(timeSplit[1], date.Minute);
                var s = Num.ToInt(timeSplit[2], date.Second);
                // The time is placed on today's local date, not the supplied date's day, and
                // converted to UTC. Example: "[12:05:09] hello" yields today's local 12:05:09 as
                // UTC.
                rdate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, h, m, s).ToUniversalTime();
            }
            else
            {
                rdate = date;
            }
            // Regex.Replace removes every copy of the stamp text, not only the first, and the trim
            // drops the space left behind, so the example above gives "hello".
            message = Regex.Replace(text, Regex.Escape(timeResult), String.Empty).Trim();
        }

        internal static void AutoCommands(Server server)
        {
            // The status line is written before the SentCommands guard, so it appears even when
            // the guard then returns.
            IrcCore.WriteLine(server, "Performing auto commands");
            if (server.SentCommands) { return; }
            // The window key is the network name followed by "|", the same key AutoChannels and
            // AutoLoadChannels look up in SavedWindows.
            WindowControl.LoadWindow(server.Network + "|", WindowControl.GetFormWindow(server.Name));
            server.SentCommands = true;

            if (!String.IsNullOrEmpty(server.Usermode))
            {
                // A mode without a leading '+' gets one, so a Usermode of "ix" sends "MODE <nick>
                // +ix".
                server.SendRaw("MODE " + server.Nick + " " + ((!server.Usermode.StartsWith("+", StringComparison.Ordinal)) ? "+" : "") + server.Usermode, false, true);
            }

            // MsgNickserv sends IDENTIFY through the alias executor as a message to NickServ,
            // while Nickserv sends a raw "NickServ IDENTIFY" line. Both do nothing when no login
            // password is set.
            if (server.LoginMethod == LoginMethod.MsgNickserv)
            {
                if (!String.IsNullOrEmpty(server.LoginPassword))
                {
                    Scripting.Scripting.ExecuteAlias("/!.msg NickServ IDENTIFY " + server.LoginPassword, server.Name, null, 0, false, false, false);
                }
            }
            else if (server.LoginMethod == LoginMethod.Nickserv)
            {
                if (!String.IsNullOrEmpty(server.LoginPassword))
                {
                    server.SendRaw("NickServ IDENTIFY " + server.LoginPassword, false, true);
                }
            }

            if (server.UseAutoCommands)
            {
                for (var i = 0; i < server.AutoCommands.Count; i++)
                {
                    // Null and blank entries are skipped. Each remaining entry is parsed into its
                    // own CoreScript and run through OnEvent with only $nick bound, to the current
                    // nick, and every other argument empty.
                    if (server.AutoCommands[i] != null && !String.IsNullOrEmpty(server.AutoCommands[i].Trim()))
                    {
                        var script = new CoreScript(String.Empty);
                        Scripting.Parser.Parse(script, server.AutoCommands[i].Trim(), 0, false);
                        var nullDictionary = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase) { { "$nick", server.Nick } };
                        Scripting.Scripting.OnEvent(new Script(script), String.Empty, 0, String.Empty, null, null, server, server.Name, new String[0], new String[0], new String[0], new String[0], new String[0], new String[0], nullDictionary, new Dictionary<String, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<String, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<String>(), new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>(), null, null, false, true, String.Empty, false, String.Empty);
                    }
                }
            }

            // The previous value is read before the flag is set, so a later call can tell that
            // joins were already sent on an earlier connection.
            var sentJoinChannels = server.SentJoinChannels;
            server.SentJoinChannels = true;

            if (server.ShowFavoriteList && FavoriteList.PopupFavorites)
            {
                Options.Options.MainForm.OpenFavorites(server);
            }

            // On a skip this returns before AutoChannels runs, so nothing is added to or removed
            // from server.AutoChannels.
            if (server.SkipJoin || (sentJoinChannels && !Options.General.RejoinReconnect))
            { IrcCore.WriteLine(server, "Channel joins was skipped"); return; }

            var chancount = AutoChannels(server);

            // AutoChannels returns zero only when the auto-join list is empty, so the channel list
            // window opens only when there is nothing to join, no server password of either kind,
            // and both the option and the server flag allow it. An existing window for this server
            // is reused, restored if minimized, and focused.
            if (chancount == 0 && String.IsNullOrEmpty(server.Password) && String.IsNullOrEmpty(server.PerServerPassword) && QuickConnect.ShowChannelListStart && server.TriggerChannelList)
            {
                if (!Options.Options.MainForm.ChannelList.ContainsKey(server.Name))
                {
                    Options.Options.MainForm.ChannelList.Add(server.Name, new ChannelListForm(server, 0));
                }

                if (Options.Options.MainForm.ChannelList[server.Name].WindowState == FormWindowState.Minimized)
                {
                    Options.Options.MainForm.ChannelList[server.Name].WindowState = FormWindowState.Normal;
                }

                Options.Options.MainForm.ChannelList[server.Name].Focus();
            }
        }

        /// <summary>
        /// Does nothing once the main form is gone or closing. Calls from another thread re-enter
        /// through Invoke, so the refresh below always runs on the UI thread.
        /// </summary>
        internal static void ConnectionChanged(Server server)
        {
            if (Options.Options.MainForm == null || MainForm.IsClosing)
            {
                return;
            }

            if (Options.Options.MainForm.InvokeRequired)
            {
                Options.Options.MainForm.Invoke(new MethodInvoker(() => ConnectionChanged(server)));
                return;
            }

            WindowControl.RefreshAllWindowTitlesByServer(server.Name);
            WindowControl.RefreshConnection(server);
            WindowControl.RefreshLag(server);

            if (WindowOptions.SortServerWindowsByConnection)
            {
                var formwindow = WindowControl.GetFormWindow(server.Name);
                Options.Options.MainForm.DockManager.Treebar.ResortNode(formwindow);
            }
        }

        internal static void IrcCoreOnUpdateTitles(Server server, String channel)
        {
            // Channel windows are keyed as channel name, '¦', server name.
            WindowControl.RefreshChannelWindowTitle(WindowControl.GetFormWindow(channel + "¦" + server.Name));
        }

        /// <summary>
        /// Example: "#a key,#b" becomes two entries, #a with password "key" and #b without. All are
        /// joined at once (index -1) with windows not collapsed.
        /// </summary>
        internal static void Join(String channels, Server server)
        {
            var chansplit = channels.Split(',');
            var channelList = new List<NetworkChannel>();
            for (var i = 0; i < chansplit.Length; i++)
            {
                channelList.Add(ParseChannel(chansplit[i]));
            }

            JoinChannels(channelList, server, false, -1);
        }

        /// <summary>
        /// The first space-separated token is the name and the second the password; further tokens
        /// are ignored. AutoJoin is set true because JoinChannels skips entries without it.
        /// </summary>
        internal static NetworkChannel ParseChannel(String channelName)
        {
            var split = channelName.Split(' ');
            if (split.Length > 0)
            {
                var channel = new NetworkChannel {Name = split[0], AutoJoin = true};
                if (split.Length > 1)
                {
                    channel.Password = split[1];
                }
                return channel;
            }
            return null;
        }

        /// <summary>
        /// Each list entry is tried as a pattern against the channel through IsMatch; an empty list
        /// returns false, so callers test for an empty list first when empty means every channel.
        /// </summary>
        internal static Boolean ContainsChannel(String channel, List<String> channels)
        {
            for (var i = 0; i < channels.Count; i++)
            {
                if (channels[i].IsMatch(channel))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends to server.AutoChannels from three sources, each added only when no entry of that
        /// name exists (case-insensitive): open channel windows of this server, auto-join
        /// favorites, and the saved network's auto-join channels. It then starts the joins and
        /// clears the list once every channel has been joined. The return value is zero only when
        /// the list is empty; the logged "auto channels" count is the list size before this method
        /// added anything.
        /// </summary>
        private static Int32 AutoChannels(Server server)
        {
            var channelCount = 0;

            var favChannelCount = 0;
            var recoveredChannelCount = 0;
            var originalAutoCount = server.AutoChannels.Count;

            foreach (FormWindow win in WindowControl.Windows)
            {
                if (win.Server == server && win.WindowType == WindowType.Channel)
                {
                    var inList = false;
                    for (var i = 0; i < server.AutoChannels.Count; i++)
                    {
                        if (server.AutoChannels[i].Name.Compare(win.WindowName, true))
                        {
                            inList = true;
                            break;
                        }
                    }

                    if (!inList)
                    {
                        recoveredChannelCount++;
                        // The password key lowercases both network and channel, the same form
                        // JoinChannels uses when it stores passwords, so a password saved on an
                        // earlier join is found again here.
                        var pKey = server.Network.ToLower() + "¦" + win.WindowName.ToLower();
                        var channel = new NetworkChannel
                        {
                            AutoJoin = true,
                            Name = win.WindowName,
                            Password = (Options.Options.ChannelPasswords.ContainsKey(pKey)) ? Options.Options.ChannelPasswords[pKey] : String.Empty
                        };
                        server.AutoChannels.Add(channel);
                    }
                }
            }

            if (server.ShowFavoriteList && FavoriteList.AutoJoinFavorites)
            {
                for (var i = 0; i < FavoriteList.GlobalFavoriteList.Count; i++)
                {
                    var item = FavoriteList.GlobalFavoriteList[i];
                    if (item.Autojoin)
                    {
                        // A favorite with no networks listed applies on every network; otherwise
                        // the server's NetworkLabel must be in its list.
                        if (item.Networks.Count == 0 || item.Networks.Contains(server.NetworkLabel))
                        {
                            var inList = false;
                            for (var i2 = 0; i2 < server.AutoChannels.Count; i2++)
                            {
                                if (server.AutoChannels[i2].Name.Compare(item.Channel, true))
                                {
                                    inList = true;
                                    break;
                                }
                            }

                            if (!inList)
                            {
                                favChannelCount++;
                                var channel = new NetworkChannel
                                {
                                    AutoJoin = true,
                                    Name = item.Channel,
                                    Minimize = item.Minimize,
                                    Description = item.Description,
                                    Password = item.Password
                                };
                                server.AutoChannels.Add(channel);
                            }
                        }
                    }
                }
            }

            // Saved network channels are added only when AlwaysAutoJoin is on, the server has a
            // network label, and the saved network itself has auto-join enabled.
            if (ServerOptions.AlwaysAutoJoin && !String.IsNullOrEmpty(server.NetworkLabel))
            {
                var savednetwork = Networks.GetNetwork(Networks.SavedNetworks, server.NetworkLabel);
                if (savednetwork != null && savednetwork.AutoJoinChannels)
                {
                    for (var i = 0; i < savednetwork.Channels.Count; i++)
                    {
                        if (savednetwork.Channels[i].AutoJoin)
                        {
                            var inList = false;
                            for (var i2 = 0; i2 < server.AutoChannels.Count; i2++)
                            {
                                if (server.AutoChannels[i2].Name.Compare(savednetwork.Channels[i].Name, true))
                                {
                                    inList = true;
                                    break;
                                }
                            }

                            if (!inList)
                            {
                                channelCount++;
                                var channel = new NetworkChannel
                                {
                                    AutoJoin = true,
                                    Name = savednetwork.Channels[i].Name,
                                    Minimize = savednetwork.Channels[i].Minimize,
                                    Description = savednetwork.Channels[i].Description,
                                    Password = savednetwork.Channels[i].Password
                                };
                                server.AutoChannels.Add(channel);
                            }
                        }
                    }
                }
            }

            channelCount += server.AutoChannels.Count;

            IrcCore.WriteLine(server, "Joining " + (recoveredChannelCount) + " open channels, " + favChannelCount + " favorite channels, " + originalAutoCount + " auto channels");

            if (server.AutoChannels.Count > 0)
            {
                var collapsed = false;
                // When the saved server tree node is not expanded, joined channel windows are
                // recorded to open minimized.
                if (WindowOptions.SavedWindows.ContainsKey(server.Network + "|"))
                {
                    collapsed = !WindowOptions.SavedWindows[server.Network + "|"].IsExpanded;
                }

                // A timer left from an earlier connection is stopped and disposed first, so two
                // timers never walk the same list.
                if (server.JoinTimer != null)
                {
                    server.JoinTimer.Stop();
                    server.JoinTimer.Dispose();
                    server.JoinTimer = null;
                }

                // Example with DelayJoin 0, DelayBetweenJoins 2 and three channels: index 0 is
                // joined now, the timer starts at 2000 ms with Tag 1, ticks join 1 and then 2, and
                // the third tick stops it and clears the list. With DelayJoin 5 and no per-join
                // delay, the index is -1, so one tick after 5000 ms joins everything. With both
                // set, the first channel waits 5 s and the rest follow every 2 s.
                if (server.DelayJoin > 0 || server.DelayBetweenJoins > 0)
                {
                    var performTimerJoin = true;
                    var index = (server.DelayBetweenJoins > 0) ? 0 : -1;

                    if (server.DelayJoin == 0 && index == 0)
                    {
                        JoinChannels(server.AutoChannels, server, collapsed, index);
                        index++;
                        performTimerJoin = index < server.AutoChannels.Count;
                    }

                    if (performTimerJoin)
                    {
                        server.JoinTimer = new Timer();
                        server.JoinTimer.Interval = (server.DelayJoin > 0) ? (server.DelayJoin * 1000) : (server.DelayBetweenJoins * 1000);
                        server.JoinTimer.Tag = index;
                        // This is the WinForms timer, so Tick runs on the UI thread. Tag holds the
                        // index of the next channel to join, and the handler reads it from
                        // server.JoinTimer, not from a captured local.
                        server.JoinTimer.Tick += delegate(Object sender, EventArgs e)
                        {
                            var i = (Int32)server.JoinTimer.Tag;
                            JoinChannels(server.AutoChannels, server, collapsed, i);

                            // An index of -1 means the whole list was just joined; otherwise the
                            // last position has been reached. Either way the timer ends and the
                            // list is cleared.
                            if (i < 0 || i + 1 >= server.AutoChannels.Count)
                            {
                                server.JoinTimer.Stop();
                                server.JoinTimer.Dispose();
                                server.AutoChannels.Clear();
                                return;
                            }
                            server.JoinTimer.Tag = ++i;
                            // After the first tick the interval changes from the initial DelayJoin
                            // wait to the per-join spacing.
                            if (server.DelayBetweenJoins > 0 && server.JoinTimer.Interval != (server.DelayBetweenJoins * 1000))
                            {
                                server.JoinTimer.Interval = (server.DelayBetweenJoins * 1000);
                            }
                        };
                        server.JoinTimer.Start();
                    }
                }
                else
                {
                    // With no delays configured every channel is joined right away and the list
                    // cleared.
                    AutoLoadChannels(server);
                }
            }

            return channelCount;
        }

        /// <summary>
        /// With index -1 every entry is joined; otherwise only the entry at that position. Entries
        /// with an empty name or without AutoJoin are skipped, and a name that is not a channel
        /// under the server's prefixes gets '#', so "chat" becomes "#chat".
        /// </summary>
        private static void JoinChannels(IList<NetworkChannel> channels, Server server, Boolean collapsed, Int32 index)
        {
            if (server == null)
            {
                return;
            }

            var chanlist = new List<String>();

            for (var i = 0; i < channels.Count; i++)
            {
                if (index == -1 || (index == i))
                {
                    var chl = channels[i];
                    var ch = chl.Name;
                    if (!String.IsNullOrEmpty(ch))
                    {
                        if (!chl.AutoJoin) { continue; }
                        if (!Tools.IsChan(server.ChannelPrefix, ch))
                        {
                            ch = "#" + ch;
                        }
                        // The key is built after the '#' prefix, so "chat" on network "Net" uses
                        // "net¦#chat".
                        var pKey = server.Network.ToLower() + "¦" + ch.ToLower();
                        if (collapsed || chl.Minimize)
                        {
                            // The minimized state is keyed by the channel name alone, not by
                            // server, and an existing entry is left unchanged.
                            if (!Options.Options.WindowState.ContainsKey(ch))
                            {
                                Options.Options.WindowState.Add(ch, FormWindowState.Minimized);
                            }
                        }

                        // An explicit password replaces any stored one and is sent in its own
                        // JOIN. Without one, a stored password is reused in the same way; only
                        // channels with no known key are collected for the batched join.
                        if (!String.IsNullOrEmpty(chl.Password))
                        {
                            if (!Options.Options.ChannelPasswords.ContainsKey(pKey))
                            {
                                Options.Options.ChannelPasswords.Add(pKey, chl.Password);
                            }
                            else
                            {
                                Options.Options.ChannelPasswords[pKey] = chl.Password;
                            }

                            server.SendRaw(String.Format("JOIN {0} {1}", ch, chl.Password), false, true);
                        }
                        else
                        {
                            if (Options.Options.ChannelPasswords.ContainsKey(pKey))
                            {
                                server.SendRaw(String.Format("JOIN {0} {1}", ch, Options.Options.ChannelPasswords[pKey]), false, true);
                            }
                            else
                            {
                                chanlist.Add(ch);
                            }
                        }
                    }
                }
            }

            // Keyless channels go to SplitJoin together instead of as separate JOIN lines.
            Commands.Commands.SplitJoin(chanlist, server, false);
        }

        /// <summary>
        /// Joins the whole list at once, with windows collapsed when the saved server node is not
        /// expanded, then clears it so the next connection rebuilds the list.
        /// </summary>
        internal static void AutoLoadChannels(Server server)
        {
            var collapsed = false;

            if (WindowOptions.SavedWindows.ContainsKey(server.Network + "|"))
            {
                collapsed = !WindowOptions.SavedWindows[server.Network + "|"].IsExpanded;
            }

            JoinChannels(server.AutoChannels, server, collapsed, -1);
            server.AutoChannels.Clear();
        }

        private static void IRCCore_OnBeforeWriteLine(IrcCore.StringDataArgs e)
        {
            // The first plugin host gets the current EatData and its return value replaces it; the
            // args object is then passed to the second host.
            e.EatData = PluginHost.SendData(e.Server.ServerWrapper, e.Data, e.EatData);
            PluginHostv2.SendStringDataSent(e);
        }

        /// <summary>
        /// Invoke is synchronous, so the calling thread waits until both plugin hosts have handled
        /// the line on the UI thread, old host first.
        /// </summary>
        private static void IRCCore_OnReadRawLine(object sender, IrcCore.RawDataArgs e)
        {
            if (Options.Options.MainForm.InvokeRequired)
            {
                Options.Options.MainForm.Invoke(new MethodInvoker(() => IRCCore_OnReadRawLine(sender, e)));
                return;
            }
            PluginHost.SendRawLine(sender, e);
            PluginHostv2.SendRawBytesReceived(e);
        }
    }
}
