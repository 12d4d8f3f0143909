/*
 * Handles each raw server reply the IRC client receives. The reply passes through v1 plugins, then
 * v2 plugins, then script RAW handlers, and each stage can mark it as eaten. A later stage sees
 * the eat state left by the earlier ones, and EatAll from v1 plugins ends processing at once. The
 * reply is then acted on by its code and, unless eaten or ignored, printed in a channel window
 * when one is open or else in the server window. On the welcome reply the client also resolves its
 * external address on a background thread and may save it to config.ini.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

using ZensaLix.GUI;
using ZensaLix.IRC.Core;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using ZensaLix.Plugins;
using Sysinfo = ZensaLix.Utils.Sysinfo;

namespace ZensaLix.IRC.Client.Events
{
    /// <summary>
    /// Holds no state of its own; it reads and writes Server fields and the static Scripting,
    /// Sysinfo, Options and WindowControl members.
    /// </summary>
    static class OnRaw
    {
        #region IRCCore Events

        /// <summary>
        /// Flow is plugins, then RAW scripts, then the per-code switch. For most codes ignore only
        /// suppresses printing, but for the list-end codes 347/349/368/729 and for 366 it selects a
        /// refresh path instead.
        /// </summary>
        internal static void IRCCore_OnRaw(Server server, User user, string ircCode, string message, string rawMessage, string rawBytes, 
            bool ignore, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags, string address, string fulladdress)
        {
            // Starts at EatNone, and each stage below takes the current value and returns the new
            // one, so a halt by an earlier stage is visible to later ones.
            EatData eatData = EatData.EatNone;

            // plugins v1
            eatData = PluginControl.PluginHost.GetData(server.ServerWrapper, rawMessage, eatData);

            if (eatData == EatData.EatAll)
                return;

            // Splits on single spaces, so repeated spaces yield empty tokens and shift indexes;
            // for ":srv 001 nick :Welcome" p[0] is ":srv", p[1] is "001" and p[2] is "nick".
            var p = rawMessage.Split(' ');
            var msg = IrcCore.GetMessage(rawMessage);
            var srvMask = server.Nick + "!*@*";

            if (Strings.Compare(ircCode, "AWAY", true))
            {
                // For AWAY, the text after the first two tokens becomes both msg and message with
                // one leading colon removed, e.g. ":nick!u@h AWAY :gone out" gives "gone out".
                msg = string.Join(" ", p, 2, p.Length - 2);
                message = msg.StartsWith(":", StringComparison.Ordinal) ? msg.Substring(1) : msg;
                msg = msg.StartsWith(":", StringComparison.Ordinal) ? msg.Substring(1) : msg;
            }

            // A line without a prefix, such as "PING :abc def", has the command at p[0], so msg
            // becomes everything after it, here ":abc def" with its colon kept.
            if (!rawMessage.StartsWith(":", StringComparison.Ordinal) && p.Length > 1)
            {
                msg = string.Join(" ", p, 1, p.Length - 1);
            }

            // plugins v2
            if (PluginControl.PluginHostv2 != null)
            {
                // v2 plugins receive msg after the AWAY and no-prefix adjustments, plus the tags
                // split into an array.
                eatData = PluginControl.PluginHostv2.SendRawServerEventReceived(server.ServerWrapperv2, ircCode, msg, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatData);
            }

            // On $raw Event
            eatData = LoopOnRaw(ircCode, eatData, server, user, msg, rawMessage, rawBytes, localTime, serverTime, serverStamp, messageTags, address, fulladdress);

            // The local receive time is used as the display time for every message printed by the
            // switch.
            DateTime eventTime = localTime;
            var parv = rawMessage.Split(' ');

            switch (ircCode)
            {
                #region 001
                // Welcome reply: activates the server window, then learns the client's own host
                // from the last token when it is a nick!user@host mask, otherwise asks the server
                // with USERHOST.
                case "001":
                    if (!WindowControl.IsActive(server.Name))
                        WindowControl.ToggleActive(server.Name);

                    try
                    {
                        if (parv[parv.Length - 1].Contains("@"))
                        {
                            string[] sTmpS = parv[parv.Length - 1].Split('@');
                            GetHostIp(server, sTmpS[1]);
                        }
                        else
                        {
                            // The flag is set before sending so that the USERHOST reply can be
                            // recognised as the client's own request; parv[2] is the client's nick
                            // as the server sees it.
                            server.UserhostSent = true;
                            server.SendRaw(string.Format("USERHOST {0}", parv[2]), false, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Too few tokens or a failing lookup setup is only logged, so registration
                        // handling below still runs.
                        Tools.SDebug(string.Format("Parse 001: {0}", ex.Message));
                    }

                    // plugins
                    PluginControl.PluginHostv2.SendRegistered(server.ServerWrapperv2, EatData.EatNone);
                    // Both plugin generations are told about registration regardless of whether an
                    // earlier stage ate the reply.
                    PluginControl.PluginHost.SendRegistered(server.ServerWrapper);

                    WindowControl.RefreshNick();
                    WindowControl.RefreshServer();

                    // The same rule is used by most cases: print only when no stage ate the reply
                    // and it is not ignored.
                    if (eatData == EatData.EatNone && !ignore)
                        Messages.Insert(null, string.Empty, string.Empty, message, server.Name, MessageType.MsgServer, -1, eventTime);
                    break;
                #endregion

                case "265":
                case "266":
                    if (eatData == EatData.EatNone && !ignore)
                    {
                        string mMsg = message;
                        // Searching from index 1 skips the prefix colon at position 0 and finds
                        // the trailing-parameter colon, so ":srv 265 me :Current local users: 5"
                        // prints "Current local users: 5"; without a colon the parsed message is
                        // kept.
                        int iMsgIdx = rawMessage.IndexOf(':', 1);
                        if (iMsgIdx > -1)
                            mMsg = rawMessage.Substring(iMsgIdx + 1);
                        Messages.Insert(null, string.Empty, string.Empty, mMsg, server.Name, MessageType.MsgServer, -1, eventTime);
                    }
                    break;
                #region 341
                case "341":

                    // The invite reply needs the channel at parv[4]; with four tokens or fewer it
                    // is printed as plain server text.
                    if (parv.Length <= 4)
                    {
                        if (eatData == EatData.EatNone && !ignore)
                            Messages.Insert(null, string.Empty, string.Empty, message, server.Name, MessageType.MsgServer, -1, eventTime);
                        break;
                    }

                    string c3 = parv[4].TrimStart(':');

                    if (eatData == EatData.EatNone && !ignore)
                    {
                        // Channel window keys are the channel name, "¦" and the server name, and
                        // the text goes to that window only if it exists in WindowControl.Windows.
                        string invchan = c3 + "¦" + server.Name;
                        string invmsg = string.Format(Language.HasBeenInvitedTo1, parv[3], c3);
                        Messages.Insert(null, string.Empty, string.Empty, invmsg, WindowControl.Windows.Contains(WindowControl.GetFormWindow(invchan)) ? invchan : server.Name, MessageType.MsgServer, -1, eventTime);
                    }
                    break;
                #endregion
                #region 345
                case "345":

                    if (eatData == EatData.EatNone && !ignore)
                    {
                        // parv[2] is used as the window name here, and the text after the second
                        // colon is printed as in the 265/266 case.
                        string i9 = parv[2] + "¦" + server.Name;
                        string m9 = message;
                        int iMsgIdx = rawMessage.IndexOf(':', 1);
                        if (iMsgIdx > -1)
                            m9 = rawMessage.Substring(iMsgIdx + 1);
                        Messages.Insert(null, string.Empty, string.Empty, m9, WindowControl.Windows.Contains(WindowControl.GetFormWindow(i9)) ? i9 : server.Name, MessageType.MsgServer, -1, eventTime);
                    }
                    break;
                #endregion
                #region 347
                case "347":
                case "349":
                case "368":
                case "729":
                    // End-of-list replies: when marked ignore they refresh the open channel edit
                    // form instead of printing anything.
                    if (ignore)
                    {
                        if (Options.Options.MainForm.ChannelEditForm != null)
                            Options.Options.MainForm.ChannelEditForm.RefreshChannel(string.Empty);
                    }
                    else if (eatData == EatData.EatNone)
                    {
                        Messages.Insert(null, string.Empty, string.Empty, message, server.Name, MessageType.MsgServer, -1, eventTime);
                    }
                    break;
                #endregion
                #region 404
                case "404":

                    if (eatData == EatData.EatNone && !ignore)
                    {
                        // parv[3] is the channel the message could not be sent to, used to route
                        // the error to its window.
                        string c4 = parv[3];
                        string k2 = c4 + "¦" + server.Name;
                        Messages.Insert(null, string.Empty, string.Empty, message, WindowControl.Windows.Contains(WindowControl.GetFormWindow(k2)) ? k2 : server.Name, MessageType.MsgServer, -1, eventTime);
                    }
                    break;
                #endregion
                #region 328
                case "328":

                    if (eatData == EatData.EatNone && !ignore)
                    {
                        // With exactly four tokens the join starts at the end of the array with a
                        // count of zero, so t is empty and only the format text is shown.
                        string t = parv.Length > 3 ? string.Join(" ", parv, 4, parv.Length - 4) : string.Empty;
                        t = t.StartsWith(":", StringComparison.Ordinal) ? t.Substring(1) : t;
                        Messages.Insert(null, string.Empty, string.Empty, string.Format(Language.ChannelUrlis0, t), parv.Length > 3 ? parv[3] + "¦" + server.Name : server.Name, MessageType.MsgServer | MessageType.MsgNoHighlight, Options.ColorOptions.GetEventColor(EventNameColors.Topic), eventTime);
                    }
                    break;
                #endregion
                #region 372
                case "372":
                    // MOTD lines print once commands have been sent for this connection, or
                    // whenever the Motd event option is not 1.
                    if (eatData == EatData.EatNone && !ignore && (server.SentCommands || Options.Options.EventList[EventName.Motd] != 1))
                        Messages.Insert(null, string.Empty, string.Empty, message, server.Name, MessageType.MsgServer, -1, eventTime);

                    break;
                #endregion
                #region 376
                // End of MOTD and the no-MOTD reply both finish connection setup; once
                // server.SentCommands is set, later ones only print.
                case "422":
                case "376":
                    if (eatData == EatData.EatNone && !ignore)
                        Messages.Insert(null, string.Empty, string.Empty, message, server.Name, MessageType.MsgServer, -1, eventTime);

                    if (server.SentCommands)
                        break;
                    
                    server.SuccessfulConnection = true;

                    // do auth challenge when connected
                    if (server.LoginMethod == LoginMethod.Auth && !string.IsNullOrEmpty(server.LoginPassword))
                    {
                        server.ChallengeSent = true;
                        Scripting.Scripting.ExecuteAlias("/!.msg Q@CServe.quakenet.org CHALLENGE", server.Name, null, 0,false, false, false);
                    }

                    // ON CONNECT SCRIPT EVENT
                    if (Scripting.Scripting.Events && server.TriggerOnConnect)
                    {
                        // lastScript remembers the script file of the last CONNECT handler that
                        // fired, and further consecutive entries from that file are skipped. An
                        // entry from that file that comes after another file's handler can fire
                        // again.
                        var lastScript = string.Empty;
                        // Entries are visited in list order, and lastScript skips further
                        // consecutive entries from a file whose CONNECT handler already fired.
                        for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                        {
                            var osc = Scripting.Scripting.OnEvents[i];
                            if (Strings.Compare(lastScript, osc.FullPath, true)) continue;
                            // An entry runs only if it has trigger parameters, its event is
                            // CONNECT, its group passes, and its access level passes against
                            // srvMask, the client's nick followed by "!*@*".
                            if (osc.TriggerParams == null || !Strings.Compare(osc.TriggerParams[1], "CONNECT", true) || !Grouping.CheckGroup(osc) ||
                                !UserAccessLevels.CheckAccessLevel(osc.TriggerParams[0], srvMask, out var alevel)) continue;
                            lastScript = osc.FullPath;
                            var parms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                            {
                                {"$halted", eatData != EatData.EatNone ? "$true" : "$false"},
                                {"$ulevel", alevel},
                                {"$clevel", osc.TriggerParams[0].TrimStart('+')},
                                {"$msgtags", messageTags},
                            };
                            if (serverStamp)
                                parms.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                            // When EventId has reached long.MaxValue - 1 it is left unchanged and
                            // 0 is passed, so the pre-increment can never overflow.
                            Scripting.Scripting.OnEvent(new Script(osc), "CONNECT", Scripting.Scripting.EventId == long.MaxValue - 1 ? 0 : ++Scripting.Scripting.EventId, string.Empty, null, null, server, server.Name, new string[] { }, rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), new string[] { }, rawMessage.Split(' '), rawBytes.Split(' '), new string[] { }, parms, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                        }
                    }

                    // Auto commands run after the CONNECT scripts, followed by the notify list
                    // start and the connect sound.
                    IrcClient.AutoCommands(server);

                    // START NOTIFY LIST
                    Notify.Start(server, true, true);
                    Highlights.PlayEventSound(SoundEvent.Connect, string.Empty, null);
                    break;
                #endregion
                #region 005
                // Server information reply: updates the tab text, bar and title. If the network
                // the server reports differs from the one this server started with, it closes
                // every channel and private window of this server.
                case "005":
                    WindowControl.SetWindowTabText(server.Name, server.Network);
                    WindowControl.SetBarText(WindowControl.GetFormWindow(server.Name),string.Empty);
                    WindowControl.RefreshServerWindowTitle(WindowControl.GetFormWindow(server.Name));
                    if (!Strings.Compare(server.NetworkFromServer, server.OrgNetwork, true))
                    {
                        var formwindows = new List<FormWindow>();

                        // Windows to close are collected first, with their close warning disabled,
                        // so the loop over WindowControl.Windows does not close anything while it
                        // is enumerating.
                        foreach (FormWindow f in WindowControl.Windows)
                        {
                            if (f.Server != server) continue;
                            if (f.WindowType != WindowType.Channel && f.WindowType != WindowType.Private) continue;
                            f.DisableWarning = true;
                            formwindows.Add(f);
                        }

                        for (var i = 0; i < formwindows.Count; i++)
                        {
                            formwindows[i].Hide();
                            formwindows[i].Close();
                        }

                        // Recording the new network means the windows are closed only once per
                        // change of network.
                        server.OrgNetwork = server.NetworkFromServer;
                    }

                    if (eatData == EatData.EatNone && !ignore)
                        Messages.Insert(null, string.Empty, string.Empty, message, server.Name, MessageType.MsgServer, -1, eventTime);
                    break;
                #endregion
                #region 353
                case "353":
                    
                    // Names option 2 hides NAMES output, 0 sends it to the channel window when one
                    // is open, and any other value sends it to the server window.
                    if (eatData != EatData.EatNone || ignore || Options.Options.EventList[EventName.Names] == 2) break;

                    var name2 = parv.Length > 4 ? parv[4] : string.Empty;
                    var ch2 = name2 + "¦" + server.Name;
                    // For ":srv 353 me = #chan :a b" the channel is parv[4] and the names from
                    // parv[5] on have every colon removed, giving "#chan a b".
                    var mtxt = string.Format("{0} {1}", name2, parv.Length > 5 ? string.Join(" ", parv, 5, parv.Length - 5).Replace(":", string.Empty) : string.Empty);
                    Messages.Insert(null, string.Empty, string.Empty, mtxt, (Options.Options.EventList[EventName.Names] == 0) && WindowControl.GetFormWindow(ch2) != null ? ch2 : server.Name, MessageType.MsgServer, Options.ColorOptions.GetEventColor(EventNameColors.Names), eventTime);

                    break;
                #endregion
                #region 366
                // End of NAMES: the channel is parv[3], one index earlier than in 353 because
                // there is no channel-type token.
                case "366":
                    var name3 = parv.Length > 3 ? parv[3] : string.Empty;
                    var ch3 = name3 + "¦" + server.Name;

                    // An ignored end of NAMES for the selected channel only refreshes that
                    // window's title before the print check below.
                    if (ignore && Strings.Compare(ch3, WindowControl.SelectedWindow, true))
                    {
                        WindowControl.RefreshChannelWindowTitle(WindowControl.GetFormWindow(ch3));
                    }

                    if (eatData != EatData.EatNone || ignore || Options.Options.EventList[EventName.Names] == 2) break; 
                    var mtxt2 = string.Format("{0} {1}", name3, parv.Length > 4 ? string.Join(" ", parv, 4, parv.Length - 4).Replace(":", string.Empty) : string.Empty);
                    Messages.Insert(null, string.Empty, string.Empty, mtxt2, (Options.Options.EventList[EventName.Names] == 0) && WindowControl.GetFormWindow(ch3) != null ? ch3 : server.Name, MessageType.MsgServer, Options.ColorOptions.GetEventColor(EventNameColors.Names), eventTime);
 
                    break;
                #endregion
                #region 391
                case "391":
                    if (eatData == EatData.EatNone && !ignore)
                    {
                        // For ":srv 391 me srv :text" parv[3] is the server name and the time text
                        // starts at parv[4], with its colon stripped.
                        var stim = parv.Length > 4 ? string.Join(" ", parv, 4, parv.Length - 4) : string.Empty;
                        stim = stim.StartsWith(":", StringComparison.Ordinal) ? stim.Substring(1) : stim;
                        Messages.Insert(null, string.Empty, string.Empty, stim, server.Name, MessageType.MsgServer, -1, eventTime);
                    }
                    break;
                #endregion
                #region CAP
                case "CAP":
                    // CAP replies print only when the client has not sent CAP itself.
                    if (eatData == EatData.EatNone && !server.CapSent && !ignore)
                        Messages.Insert(null, string.Empty, string.Empty, message, server.Name, MessageType.MsgServer, -1, eventTime);
                    break;
                #endregion
                #region 733
                case "733":
                    // End of a MONITOR list: pending notify commands are dropped, an empty notify
                    // list is reported if the client asked, and the notify flags are reset.
                    server.SentNotifyCommands.Clear();
                    if (server.NotifySent && server.UseMonitor && Notify.Count(server) == 0)
                        Scripting.Scripting.ClientMessage(Language.NoOneInYourNotifyList, server.Name, false, false);
                    server.NotifySent = false;
                    server.NotifyHideOffline = false;
                    break;
                #endregion
                #region 607
                case "607":
                    // Same handling as 733 for the end of a WATCH list.
                    server.SentNotifyCommands.Clear();
                    if (server.NotifySent && server.UseWatch && Notify.Count(server) == 0)
                        Scripting.Scripting.ClientMessage(Language.NoOneInYourNotifyList, server.Name, false, false);
                    server.NotifySent = false;
                    server.NotifyHideOffline = false;
                    break;
                #endregion
                #region 303
                case "303":
                    server.SentNotifyCommands.Clear();
                    // Offline entries are cleared only when ISON is the notify method in use,
                    // hiding offline was requested, and no ISON batch is still pending in
                    // LastIsOnNicks.
                    if (server.NotifySent && server.NotifyHideOffline && !server.UseWatch && !server.UseMonitor && server.UseIson && server.LastIsOnNicks.Count == 0)
                    {
                        Notify.ClearOffline(server);
                        if (Notify.Count(server) == 0)
                            Scripting.Scripting.ClientMessage(Language.NoOneInYourNotifyList, server.Name, false, false);
                    }
                    // While LastIsOnNicks still holds names, the notify flags stay set for the
                    // later ISON replies.
                    if (server.LastIsOnNicks.Count == 0)
                    {
                        server.NotifySent = false;
                        server.NotifyHideOffline = false;
                    }
                    if (eatData == EatData.EatNone && !ignore)
                        Messages.Insert(null, string.Empty, string.Empty, "ison: " + (string.IsNullOrEmpty(message) ? "no such user" : message), server.Name, MessageType.MsgServer, -1, eventTime);
                    break;
                #endregion
                #region INFO NOTE WARN
                case "INFO":
                case "NOTE":
                case "WARN":
                    if (eatData == EatData.EatNone && !ignore)
                    {
                        // The text is re-parsed from every token after the prefix, so the command
                        // word and its arguments are passed to GetMessage.
                        message = IrcCore.GetMessage(string.Join(" ", parv, 1, parv.Length - 1), 0);
                        Messages.Insert(null, string.Empty, string.Empty, message, server.Name, MessageType.MsgServer, -1, eventTime);
                    }
                    break;
                #endregion
                #region CHAN INVITE
                // List entries: 346, 348 and 367 carry channel, mask, setter and time at parv[3]
                // to parv[6], while 728 has an extra mode token at parv[4], which shifts the last
                // three by one.
                case "346":
                case "348":
                case "367":
                case "728":
                    if (eatData == EatData.EatNone && !ignore)
                    {
                        try
                        {
                            string tolocal = IrcCore.TrimColon(Strings.Compare("728", ircCode, false) ? parv[7] : parv[6]);
                            string eparam = IrcCore.TrimColon(Strings.Compare("728", ircCode, false) ? parv[5] : parv[4]);
                            string by = IrcCore.TrimColon(Strings.Compare("728", ircCode, false) ? parv[6] : parv[5]);
                            // The time is Unix seconds shown in local time, e.g. "#chan *!*@host
                            // set by op (formatted date)".
                            message = parv[3] + " " + eparam + " set by " + by + " (" + Date.FixTime("%ddd %mmm %dd %HH:%ii:%ss %yyyy", Date.UnixTimeToDate(Convert.ToDouble(tolocal)).ToLocalTime()) + ")";
                            Messages.Insert(null, string.Empty, string.Empty, message, server.Name, MessageType.MsgServer, -1, eventTime);
                        }
                        catch
                        {
                            // A short line or a time that does not convert falls back to the
                            // unmodified message.
                            Messages.Insert(null, string.Empty, string.Empty, message, server.Name, MessageType.MsgServer, -1, eventTime);
                        }
                    }
                    break;
                #endregion
                #region 602/606/603
                // These codes, and ACCOUNT and AWAY below, are never printed here.
                case "606":
                case "602":
                case "603":
                    break;
                #endregion
                #region ACCOUNT AWAY
                case "ACCOUNT":
                case "AWAY":
                    break;
                #endregion
                // Any other code prints as server text unless eaten or ignored.
                default:
                    // If message wasn't halted by an on RAW event
                    if (eatData == EatData.EatNone && !ignore)
                    {
                        Messages.Insert(null, string.Empty, string.Empty, message, server.Name, MessageType.MsgServer, -1, eventTime);
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Runs the script RAW handlers for one reply in list order and returns the resulting eat
        /// state. Each handler's first trigger parameter is a comma list of codes or "*", and its
        /// second is a pattern matched against message. The state is never lowered: it moves from
        /// EatNone to EatText only.
        /// </summary>
        internal static EatData LoopOnRaw(string raw, EatData eatData, Server server, User user, string message, string rawMessage, 
            string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags, string address = "", string fulladdress = "")
        {
            // On RAW Script Event
            if (Scripting.Scripting.Raw)
            {
                var lastScript = string.Empty;
                for (var i = 0; i < Scripting.Scripting.OnRaw.Count; i++)
                {
                    var osc = Scripting.Scripting.OnRaw[i];
                    // lastScript is set only when a handler fires, so after that further
                    // consecutive entries from the same file are skipped.
                    if (Strings.Compare(lastScript, osc.FullPath, true)) continue;
                    if (!Tokens.BIsTok(osc.TriggerParams[0], "*", ',', true) && !Tokens.BIsTok(osc.TriggerParams[0], raw, ',', true)) continue;
                    if (!Grouping.CheckGroup(osc)) continue;
                    // Handlers marked NotHalted do not run once any earlier stage has eaten the
                    // reply.
                    if (osc.NotHalted && eatData != EatData.EatNone) continue;
                    // The pattern is evaluated as a script expression first, so it can contain
                    // identifiers, and the result is exposed to the handler as $matchkey.
                    var matchkey = Scripting.Scripting.EvalParameter(osc.TriggerParams[1], osc.FullPath, null, null, server, server.Name, message, rawMessage, rawBytes);
                    // osc.Regex chooses between the two MetaRegexExt constructors, and only a
                    // regex handler's matcher is stored in the shared RegularExp.MetaRegexExt;
                    // this happens before the match test, so it is stored even when the match
                    // fails.
                    var regvar = osc.Regex ? new MetaRegexExt(matchkey) : new MetaRegexExt(matchkey, true);
                    if (osc.Regex) RegularExp.MetaRegexExt = regvar;
                    // An invalid pattern or no match skips the handler without marking its file as
                    // fired.
                    if (!regvar.ValidRegex || regvar.Matches(message).Count == 0) continue;
                    lastScript = osc.FullPath;
                    var parms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                        { "$halted", eatData != EatData.EatNone ? "$true" : "$false" },
                        { "$event", raw },
                        { "$matchkey", matchkey},
                        { "$msgtags", messageTags}
                    };
                    if (!string.IsNullOrEmpty(address))
                        parms.Add("$address", address);
                    if (!string.IsNullOrEmpty(fulladdress))
                        parms.Add("$fulladdress", fulladdress);
                    if (serverStamp)
                        parms.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                    // A true result halts the text, but only when nothing ate it before; an
                    // existing EatAll or EatText is kept.
                    if (Scripting.Scripting.OnBeforeEvent(new Script(osc), "RAW", user, null, server, server.Name, message.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), message.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), message.Split(' '), parms, new List<ModesStruct>(), eatData != EatData.EatNone) && eatData == EatData.EatNone)
                        eatData = EatData.EatText;
                }
            }
            return eatData;
        }
        
        #region GetHostIp
        /// <summary>
        /// Resolves the client's external IP and hostname once per server on a background thread,
        /// then reports them on the UI thread.
        /// </summary>
        internal static void GetHostIp(Server server, string host)
        {
            if (string.IsNullOrEmpty(host)) return;
            host = host.Trim();
            // ExipFetched is set only after a successful lookup, so earlier calls that found no
            // address leave room for a retry.
            if (server.ExipFetched) return;
            // oip holds the previous external host and orhost the previous external IP; they are
            // compared later to decide whether config.ini needs rewriting.
            var oip = Sysinfo.ExternalHost;
            var orhost = Sysinfo.ExternalIp;
            var t = new System.Threading.Thread(delegate()
                {
                    var realhost = string.Empty;
                    IPAddress ipaddress;
                    // A host that is not an IP literal is resolved by DNS, and the first address
                    // matching the server connection's address family is used.
                    if (!IPAddress.TryParse(host, out ipaddress))
                    {
                        try
                        {
                            var ips = Dns.GetHostEntry(host).AddressList;
                            for (var i=0;i < ips.Length;i++)
                            {
                                if (server.AddressFamily != ips[i].AddressFamily) continue;
                                ipaddress = ips[i];
                                server.ExternalIp = ipaddress.ToString();
                                Sysinfo.ExternalIp = ipaddress.ToString();
                                break;
                            }
                        }
                        catch { /* don't throw */ }
                    }
                    else
                    {
                        server.ExternalIp = ipaddress.ToString();
                        Sysinfo.ExternalIp = ipaddress.ToString();
                    }
                    // If the parse failed and no DNS address matched, ipaddress is still null and
                    // the thread ends without setting ExipFetched.
                    if (ipaddress == null) return;
                    try
                    {
                        // The reverse lookup uses GetHostEntry first and GetHostByAddress as a
                        // fallback; if both fail, realhost stays empty.
                        realhost = Dns.GetHostEntry(ipaddress).HostName;
                    }
                    catch
                    {
                        try
                        {
                            realhost = Dns.GetHostByAddress(ipaddress).HostName;
                        }
                        catch
                        {
                            // don't throw anything
                        }
                    }

                    server.ExipFetched = true;
                    // The hostname is stored only for a non-local IP. If the IP is local but the
                    // host the server reported is not, Sysinfo keeps that reported host while the
                    // server keeps the reverse-lookup name.
                    if (!string.IsNullOrEmpty(Sysinfo.ExternalIp) && !IsLocalIp(Sysinfo.ExternalIp))
                    {
                        server.ExternalHost = realhost;
                        Sysinfo.ExternalHost = realhost;
                    }
                    else if (!string.IsNullOrEmpty(host) && !IsLocalIp(host))
                    {
                        server.ExternalHost = realhost;
                        Sysinfo.ExternalHost = host;
                    }
                    // Skipping Invoke while the main form closes keeps the background thread from
                    // marshalling into a form that is being torn down; Invoke blocks this thread
                    // until the UI work finishes.
                    if (!MainForm.IsClosing)
                    {
                        Options.Options.MainForm.Invoke(new MethodInvoker(() =>
                            {
                                Scripting.Scripting.ClientMessage(string.Format(Language.GotExternalHost01, Sysinfo.ExternalIp, (string.IsNullOrEmpty(realhost) ? "unknown" : realhost)), server.Name, false, false);
                                // config.ini is rewritten only when the external host or IP
                                // differs from the values captured before the lookup, and empty
                                // values are not written.
                                if (!Strings.Compare(oip, Sysinfo.ExternalHost, true) || !Strings.Compare(orhost, Sysinfo.ExternalIp, true))
                                {
                                    bool o;
                                    var f = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out o);
                                    if (!string.IsNullOrEmpty(Sysinfo.ExternalIp))
                                    {
                                        Ini.WriteIni(f, "Misc", "RemoteIpAddress", Sysinfo.ExternalIp);
                                    }
                                    if (!string.IsNullOrEmpty(Sysinfo.ExternalHost))
                                    {
                                        Ini.WriteIni(f, "Misc", "RemoteHostname", Sysinfo.ExternalHost);
                                    }                                        
                                    Files.SaveConfig(string.Join(Environment.NewLine, f.ToArray()), o);
                                }
                            }));
                    }
                }) {IsBackground = true, Name = "GetHostIP"};
            t.Start();
        }
        #endregion

        private static bool IsLocalIp(string ipaddress)
        {
            var p = ipaddress.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length != 4) return true;

            int[] n = { Num.ToInt(p[0], 0), Num.ToInt(p[1], 0), Num.ToInt(p[2], 0), Num.ToInt(p[3], 0) };

            if (n[0] == 0 || n[0] == 127 || n[0] == 10 || (n[0] == 192 && n[1] == 168) || (n[0] == 172 && (n[1] >= 16 && n[1] <= 31)))
                return true;
            return false;
        }
    }
}
