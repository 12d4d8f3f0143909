/*
 * Implements the DCC, ignore-list, message-box, refresh-interval and raw config-setting commands.
 * In each method the command name sits at index 0 and arguments are read from position 1 onward.
 * Settings changes update the static option holders in memory and are written at once with
 * Files.SaveConfig, so the running state and the saved file stay in step. Errors go to
 * Scripting.ShowScriptError with the calling script and line. Status reports go through
 * Scripting.ClientMessage to the given window and are muted by the quiet flag where one is passed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ZensaLix.Utils;
using ZensaLix.IRC.DCC;
using ZensaLix.IRC.Client;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Utils.Enums;
using Sysinfo = ZensaLix.Utils.Sysinfo;

namespace ZensaLix.IRC.Commands
{
    using Scripting = ZensaLix.IRC.Scripting.Scripting;
    using DccOptions = ZensaLix.Options.Dcc;

    internal static partial class Commands
    {
        /// <summary>
        /// Dispatches /dcc subcommands. The arguments are joined and split again with SplitQuotes
        /// so that a quoted file name with spaces stays one item. Index 0 is the command name, so
        /// the subcommand is at 1, and pos moves forward past whatever each branch consumes.
        /// </summary>
        internal static void Dcc(Server server, string[] param, string window, bool quiet, Script script, int line)
        {
            var parameters = Strings.SplitQuotes(string.Join(" ", param), true);
            var pos = 1;
            // With only the command name there is no subcommand to dispatch.
            if (pos >= parameters.Count)
            {
                Scripting.ShowScriptError(script, "/dcc: " + Language.InsufficientParameters, line);
                return;
            }

            // Dialogs opened below belong to the window the command came from, or to the main form
            // when that window has no form.
            var formWindow = WindowControl.GetFormWindow(window) as System.Windows.Forms.Form ?? Options.Options.MainForm;

            var command = parameters[pos];
            pos++;

            switch (command.ToLowerInvariant())
            {
                case "ssend":
                case "send":
                    // The secure variant needs a client certificate up front: the server's own
                    // when it uses a custom one, otherwise the global one. A blank path or a
                    // missing file stops the command before any prompt or transfer.
                    if (Strings.Compare(command, "SSEND", true))
                    {
                        var ccert = server != null && server.CustomCert ? server.ClientCertificate : ServerOptions.Certificate;
                        if (string.IsNullOrEmpty(ccert) || !File.Exists(ccert))
                        {
                            Scripting.ShowScriptError(script, "/dcc: no client ssl certificate found", line);
                            return;
                        }
                    }
                    string remoteNick;
                    // Without a nick argument the user is asked in a popup, and cancelling or
                    // leaving it blank ends the command. The typed text is read back from
                    // MainForm.PopupString, not from the popup object.
                    if (pos >= parameters.Count)
                    {
                        using (var popup = new Popup(formWindow, "DCC Send", Language.Nick, string.Empty, "e", new List<string> { }))
                        {
                            if (popup.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                            remoteNick = Options.Options.MainForm.PopupString.Trim();
                            if (string.IsNullOrEmpty(remoteNick)) return;
                        }
                    }
                    else remoteNick = parameters[pos++];

                    // One argument starting with "-" right after the nick is skipped as a switch;
                    // its letters are not interpreted.
                    if (pos < parameters.Count && parameters[pos].StartsWith("-", StringComparison.Ordinal)) pos++;

                    var files = new List<string>();
                    // Every remaining argument is a file, unquoted and resolved through
                    // Files.FindPath. Only when none are given does a multi-select file dialog
                    // supply them.
                    while (pos < parameters.Count) { files.Add(Files.FindPath(Strings.NoQt(parameters[pos]))); pos++; }
                    if (files.Count == 0) files.AddRange(EventHandlers.Choose.SelectMultiFile(MainForm.GetTopForm(formWindow), string.Empty, "0"));
                    // Files are started one at a time. A blank entry is skipped, but a missing
                    // file or a lost connection ends the whole command, so earlier files are
                    // already queued while later ones are never sent.
                    for (var f = 0; f < files.Count; f++)
                    {
                        var file = files[f];
                        if (string.IsNullOrEmpty(file.Trim())) continue;
                        if (!File.Exists(file))
                        {
                            Scripting.ClientMessage("/dcc: " + string.Format(Language.NoSuchFile0, file), window, false); return;
                        }
                        if (server == null || !server.IsConnected)
                        {
                            Scripting.ShowScriptError(script, "/dcc: " + Language.NotConnectedToAServer, line);
                            return;
                        }
                        // A target that matches the server's channel prefixes is refused, since a
                        // send goes to a single user.
                        if (Tools.IsChan(server.ChannelPrefix, remoteNick))
                        {
                            Scripting.ShowScriptError(script, "/dcc: invalid nick/address", line);
                            return;
                        }
                        // The bind address is resolved for each file. The debug line records every
                        // candidate address source next to the chosen one.
                        var bindip = Sysinfo.GetBindIp(server);
                        Tools.SDebug("DCC ip for " + server.Network + ": " + DccOptions.UseIpFromServer + " - " + server.ExternalIp + " - " + Sysinfo.ExternalIp + " - " + Sysinfo.LocalIp + " - " + Sysinfo.BindIp + " - " + bindip);
                        var fileInfo = new FileInfo(file);
                        // The transfer is registered with port 0 and a fresh id from the shared
                        // PassiveId counter, then started. The boolean before the id is true only
                        // for SSEND.
                        ZensaLix.IRC.DCC.Dcc.Send(ZensaLix.IRC.DCC.Dcc.AddDccFile(remoteNick, bindip, 0, Path.GetFileName(file), file, server, fileInfo.Length, true, "SEND", Strings.Compare(command.ToLowerInvariant(), "SSEND", true), (++DccOptions.PassiveId).ToString()));
                        // Brings the transfer monitor into view for each started file.
                        Options.Options.MainForm.DockManager.EnsureVisible(Options.Options.MainForm.DockManager.TransferMonitor);
                    }
                    break;
                case "schat":
                case "chat":
                    if (Strings.Compare(command, "SCHAT", true))
                    {
                        var ccert = server != null && server.CustomCert ? server.ClientCertificate : ServerOptions.Certificate;
                        if (string.IsNullOrEmpty(ccert) || !File.Exists(ccert))
                        {
                            Scripting.ShowScriptError(script, "/dcc: no client ssl certificate found", line);
                            return;
                        }
                    }
                    // Chat reads only the first argument, as the nick; any later arguments are
                    // ignored.
                    var nick = pos < parameters.Count ? parameters[pos] : string.Empty;
                    if (string.IsNullOrEmpty(nick))
                    {
                        using (var popup = new Popup(formWindow, "DCC Chat", Language.Nick, string.Empty, "e", new List<string> { }))
                        {
                            if (popup.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                            nick = Options.Options.MainForm.PopupString.Trim();
                            if (string.IsNullOrEmpty(nick)) return;
                        }
                    }
                    if (string.IsNullOrEmpty(nick)) { break; }
                    if (server == null || !server.IsConnected)
                    {
                        Scripting.ShowScriptError(script, "/dcc: " + Language.NotConnectedToAServer, line);
                        return;
                    }
                    // The new query tab is tagged with this PassiveId value so the chat can be
                    // tied to it. AddDccChat gets cid plus a second, later counter value as its
                    // last argument.
                    var cid = (++DccOptions.PassiveId).ToString();
                    var newTab = WindowControl.OpenUserTab(window, nick, true);
                    // If no tab could be opened, the chat is not started.
                    if (newTab == null) break;
                    newTab.DccId = cid;
                    Scripting.ClientMessage(string.Format(Language.WaitingForAcknowledgement, nick), newTab.Name);
                    ZensaLix.IRC.DCC.Dcc.ChatSend(ZensaLix.IRC.DCC.Dcc.AddDccChat(cid, nick, Sysinfo.GetBindIp(server), 0, server, true, Strings.Compare(command.ToLowerInvariant(), "SCHAT", true), (++DccOptions.PassiveId).ToString()));
                    break;
                case "ignore":
                    if (pos < param.Length)
                    {
                        // "on" and "off" only toggle the feature. "accept" and "ignore" also turn
                        // it on and set the method to 0 or 1. Any other word changes nothing and
                        // falls through to the report.
                        if (Strings.Compare(param[pos], "off", true)) { DccOptions.EnableDccIgnore = false; Files.SaveConfig("Dcc", "UseDccIgnore", "False"); }
                        else if (Strings.Compare(param[pos], "on", true)) { DccOptions.EnableDccIgnore = true; Files.SaveConfig("Dcc", "UseDccIgnore", "True"); }
                        else if (Strings.Compare(param[pos], "accept", true))
                        {
                            DccOptions.EnableDccIgnore = true; Files.SaveConfig("Dcc", "UseDccIgnore", "True");
                            DccOptions.DccIgnoreMethod = 0; Files.SaveConfig("Dcc", "DccIgnoreMethod", "0");
                        }
                        else if (Strings.Compare(param[pos], "ignore", true))
                        {
                            DccOptions.EnableDccIgnore = true; Files.SaveConfig("Dcc", "UseDccIgnore", "True");
                            DccOptions.DccIgnoreMethod = 1; Files.SaveConfig("Dcc", "DccIgnoreMethod", "1");
                        }
                    }
                    // The report shows off, or on with the method: 0 reads as accept and every
                    // other value as ignore.
                    if (!DccOptions.EnableDccIgnore) Scripting.ClientMessage(string.Format(Language.DCCIgnoreIs0, Language.Off.ToLower()), window, false, quiet);
                    else switch (DccOptions.DccIgnoreMethod)
                        {
                            case 0: Scripting.ClientMessage(string.Format(Language.DCCIgnoreIs0, Language.On.ToLower() + " (" + Language.Accept.ToLower() + ")"), window, false, quiet); break;
                            default: Scripting.ClientMessage(string.Format(Language.DCCIgnoreIs0, Language.On.ToLower() + " (" + Language.Ignore.ToLower() + ")"), window, false, quiet); break;
                        }
                    break;
                case "get":
                    // get and reject act only inside a script that already defines a "dcc"
                    // variable and do nothing elsewhere. get stores the given argument, or "$true"
                    // when none is given.
                    if (script == null || !script.Variables.ContainsKey("dcc")) break;
                    var triggerget = pos < parameters.Count ? parameters[pos] : "$true";
                    script.Variables["dcc"] = triggerget;
                    break;
                case "trust":
                    if (pos < parameters.Count)
                    {
                        // on and off set both auto-start flags together and save both keys.
                        if (Strings.Compare(parameters[pos], "on", true)) { DccOptions.AutoStartDcc = DccOptions.AutoStartDccAll = true; Files.SaveConfig("DCC", "DccAutoAll", "True"); Files.SaveConfig("DCC", "DccAuto", "True"); }
                        else if (Strings.Compare(parameters[pos], "off", true)) { DccOptions.AutoStartDcc = DccOptions.AutoStartDccAll = false; Files.SaveConfig("DCC", "DccAutoAll", "False"); Files.SaveConfig("DCC", "DccAuto", "False"); }
                        else if (parameters[pos].StartsWith("-"))
                        {
                            // "-r host" removes the host, then rewrites the host list in
                            // config.ini. Every DCCHosts_ line is dropped and the remaining hosts
                            // are written back numbered from 0, so removal leaves no gaps. The
                            // file's byte-order-mark status is read and passed back on save.
                            if (Strings.Compare(parameters[pos], "-r", false))
                            {
                                pos++;
                                if (pos < parameters.Count)
                                {
                                    if (DccOptions.DccHosts.Contains(parameters[pos])) DccOptions.DccHosts.Remove(parameters[pos]);
                                    var configData = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out var ldBom);
                                    // Iterates over a copy so that lines can be removed from
                                    // configData during the loop.
                                    var linesToRemove = configData.ToArray();
                                    foreach (var configLine in linesToRemove)
                                        if (configLine.StartsWith("DCCHosts_", StringComparison.OrdinalIgnoreCase)) configData.Remove(configLine);
                                    // Writes the hosts back in list order as DCCHosts_0,
                                    // DCCHosts_1 and so on.
                                    for (int i = 0; i < DccOptions.DccHosts.Count; i++) Ini.WriteIni(configData, "DCC", "DCCHosts_" + i, DccOptions.DccHosts[i]);
                                    Files.SaveConfig(string.Join(Environment.NewLine, configData.ToArray()), ldBom);
                                }
                            }
                        }
                        else
                        {
                            // Any other argument is a host to trust, and a host already in the
                            // list is not added again. Its key uses the count after adding, so the
                            // third host is saved as DCCHosts_3.
                            if (!DccOptions.DccHosts.Contains(parameters[pos]))
                            {
                                DccOptions.DccHosts.Add(parameters[pos]);
                                Files.SaveConfig("DCC", "DCCHosts_" + DccOptions.DccHosts.Count, parameters[pos]);
                            }
                        }
                    }
                    // Trust reads as on when either auto-start flag is set, followed by the number
                    // of trusted hosts.
                    Scripting.ClientMessage(string.Format("DCC trust is {0}", ((DccOptions.AutoStartDcc || DccOptions.AutoStartDccAll) ? Language.On.ToLower() : Language.Off.ToLower())) + " (" + DccOptions.DccHosts.Count + " entries)", window, false, quiet);
                    break;
                case "packetsize":
                    if (pos < parameters.Count)
                    {
                        // SetPacketSize parses the argument into both buffer sizes. The resulting
                        // buffers are saved and then reported as get/send.
                        DccOptions.SetPacketSize(parameters[pos]);
                        Files.SaveConfig("Dcc", "DccGetBuffer", DccOptions.GetBuffer.ToString());
                        Files.SaveConfig("Dcc", "DccSendBuffer", DccOptions.SendBuffer.ToString());
                    }
                    Scripting.ClientMessage(string.Format("DCC Packet Size is {0}/{1}", DccOptions.GetPacketSize(DccOptions.GetBuffer), DccOptions.GetPacketSize(DccOptions.SendBuffer)), window, false, quiet);
                    break;
                case "passive":
                    if (pos < parameters.Count)
                    {
                        // Only on and off change the setting; any other value just reports the
                        // current state.
                        if (Strings.Compare(parameters[pos], "on", true)) { DccOptions.UsePassiveDcc = true; Files.SaveConfig("Dcc", "UsePassiveDcc", DccOptions.UsePassiveDcc.ToString()); }
                        else if (Strings.Compare(parameters[pos], "off", true)) { DccOptions.UsePassiveDcc = false; Files.SaveConfig("Dcc", "UsePassiveDcc", DccOptions.UsePassiveDcc.ToString()); }
                    }
                    Scripting.ClientMessage(string.Format("Passive DCC is {0}", DccOptions.UsePassiveDcc ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
                    break;
                case "reject":
                    if (script == null || !script.Variables.ContainsKey("dcc")) break;
                    script.Variables["dcc"] = "$false";
                    break;
                // These subcommands are accepted without an error but do nothing.
                case "fserve":
                    break;
                case "maxcps":
                    break;
                case "nick":
                    break;
                // Any other subcommand is reported as invalid parameters.
                default:
                    Scripting.ShowScriptError(script, "/dcc: " + Language.InvalidParameters, line);
                    break;
            }
        }

        /// <summary>
        /// Manages the ignore list. The argument form is [-switches] users [level] [channels]
        /// [network]. Each optional part is taken by position only when present: the level only
        /// when numeric, and the channels only with the C switch.
        /// </summary>
        internal static void Ignore(string[] param, string window, Server server, bool quiet, Script script, int line)
        {
            // Handle on|off
            if (param.Length == 2 && Strings.Compare(param[1], "on", false))
            {
                Options.Options.UseIgnore = true;
                Files.SaveConfig("Misc", "UseIgnore", "True");
                Scripting.ClientMessage(string.Format(Language.IgnoreIs0, Options.Options.UseIgnore ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
                return;
            }
            if (param.Length == 2 && Strings.Compare(param[1], "off", false))
            {
                Options.Options.UseIgnore = false;
                Files.SaveConfig("Misc", "UseIgnore", "False");
                Scripting.ClientMessage(string.Format(Language.IgnoreIs0, Options.Options.UseIgnore ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
                return;
            }
            // With no arguments, only reports whether ignoring is enabled.
            if (param.Length == 1)
            {
                Scripting.ClientMessage(string.Format(Language.IgnoreIs0, Options.Options.UseIgnore ? Language.On.ToLower() : Language.Off.ToLower()), window, false, quiet);
                return;
            }

            // A timeout of -1 means the entry is never removed automatically.
            var timeout = -1;
            var remove = false;
            var ignorePrivate = false;
            var ignoreChannel = false;
            var ignoreNotices = false;
            var ignoreCtcps = false;
            var ignoreInvites = false;
            var ignoreDcc = false;
            var ignoreCodes = false;
            var allNetworks = false;
            var ignoreExclude = false;
            var ignoreHighlight = false;
            var ignoreTips = false;
            var ignoreInlineImages = false;
            var ignoreEmoticons = false;
            var listIgnores = false;
            var useChannels = false;

            var pos = 1;
            // A single argument starting with '-' holds all switch letters together, as in
            // "-pdu60". Letters with no case, including the leading '-', are ignored.
            if (pos < param.Length && !string.IsNullOrEmpty(param[pos]) && param[pos][0] == '-')
            {
                for (var i = 0; i < param[pos].Length; i++)
                {
                    switch (param[pos][i])
                    {
                        case 'c': case 'n': ignoreChannel = true; break;
                        case 'd': ignoreDcc = true; break;
                        case 'i': ignoreInvites = true; break;
                        case 'k': ignoreCodes = true; break;
                        case 'l': listIgnores = true; break;
                        case 'p': ignorePrivate = true; break;
                        case 'r': remove = true; break;
                        case 't': ignoreCtcps = true; break;
                        case 'u':
                            // 'u' takes the digits right after it as a timeout in seconds. For
                            // "-u60", i=1, j stops at 4, and Substring(2, 2) gives "60". With no
                            // digits the empty string converts to -1. The loop still visits those
                            // digits afterward, but no case matches them.
                            var j = i + 1;
                            while (j < param[pos].Length && char.IsDigit(param[pos][j])) j++;
                            timeout = Num.ToInt(param[pos].Substring(i + 1, j - (i + 1)), -1);
                            break;
                        case 'w': allNetworks = true; break;
                        case 'x': ignoreExclude = true; break;
                        case 'h': ignoreHighlight = true; break;
                        case 'y': ignoreTips = true; break;
                        case 'I': ignoreInlineImages = true; break;
                        case 'E': ignoreEmoticons = true; break;
                        case 'C': useChannels = true; break;
                    }
                }
                pos++;
            }

            var users = string.Empty;
            if (pos < param.Length)
            {
                // The users argument may be a comma-separated list, and each entry is handled in
                // turn below.
                users = param[pos];
                pos++;
            }

            var ignoredlevel = -1;
            // A numeric argument after the users is a mask level. It treats each entry as a nick
            // whose address must be known before a mask can be built.
            if (pos < param.Length && Num.IsNumeric(param[pos]))
            {
                ignoredlevel = Num.ToInt(param[pos], -1);
                pos++;
            }

            var channelList = string.Empty;
            // Channels are read only with the C switch; without it, this position is taken as the
            // network.
            if (useChannels && pos < param.Length)
            {
                channelList = param[pos];
                pos++;
            }

            var network = string.Empty;
            if (pos < param.Length)
            {
                network = param[pos];
            }

            // Network scoping: an explicit network comes first, then the connected server's
            // network. -w clears it so the entry applies everywhere, since entries with an empty
            // network are global.
            if (string.IsNullOrEmpty(network) && server != null && server.IsConnected)
            {
                network = server.Network;
            }

            if (allNetworks)
            {
                network = string.Empty;
            }

            var userList = users.Split(',');
            foreach (var user in userList)
            {
                var mask = user;
                // With a level, the nick is turned into a mask by ServerOptions.GetBanType from
                // the user's nick, ident and host.
                if (ignoredlevel > -1)
                {
                    if (server == null)
                    {
                        Scripting.ShowScriptError(script, "/ignore: " + Language.NotConnectedToAServer, line);
                        return;
                    }
                    // If the user or their host is unknown, the full argument line is stored on
                    // the server with the nick and a USERHOST query is sent. The method then
                    // returns, so nothing is added now, later users in the list are skipped, and
                    // the nick list refresh at the end is not reached.
                    if (!server.Users.ContainsKey(mask) || string.IsNullOrEmpty(server.Users[mask].Host))
                    {
                        server.Userhosts.Add(new Server.UserHostStruct { Nick = mask, Command = "ignore", Parameters = string.Join(" ", param, 1, param.Length - 1), Quiet = quiet });
                        server.UserhostSent = true;
                        server.SendRaw("USERHOST " + mask, false, true);
                        return;
                    }
                    var usr = server.Users[mask];
                    mask = ServerOptions.GetBanType(ignoredlevel, usr.Nick, usr.Ident, usr.Host, server);
                }

                //Remove
                if (remove)
                {
                    if (!string.IsNullOrEmpty(mask))
                    {
                        // Partial masks are widened: "bob" becomes "bob!*@*" and "bob!id" becomes
                        // "bob!id@*".
                        if (mask.IndexOf('!') == -1) mask += "!*@*";
                        if (mask.IndexOf('@') == -1) mask += "@*";
                        var found = false;
                        // Only an entry matching both network and mask is removed, and at most
                        // one. Quiet is ORed with found, so the "not on the ignore list" message
                        // appears only when nothing was removed.
                        for (var i = 0; i < Options.Options.IgnoreList.Count; i++)
                        {
                            if (Strings.Compare(Options.Options.IgnoreList[i].Network, network, true) &&
                                Strings.Compare(Options.Options.IgnoreList[i].Mask, mask, true))
                            {
                                found = true;
                                Options.Options.IgnoreList.RemoveAt(i);
                                Scripting.ClientMessage(string.Format(Language.RemovedFromIgnorelist, mask), window, false, quiet);
                                break;
                            }
                        }
                        Options.Options.SaveIgnore();
                        Scripting.ClientMessage(string.Format(Language._0IsNotOnTheIgnoreList, mask), window, false, quiet | found);
                    }
                    else
                    {
                        // With no mask, -r clears the current network's entries together with
                        // every global entry.
                        Options.Options.IgnoreList.RemoveAll(item => string.IsNullOrEmpty(item.Network) || Strings.Compare(item.Network, network, true));
                        Options.Options.SaveIgnore();
                        Scripting.ClientMessage(Language.IgnoreListCleared, window, false, quiet);
                    }
                }
                //List
                else if (listIgnores)
                {
                    // Under quiet, listing produces no output at all and returns early. Matching
                    // indexes, global or for the current network, are collected first so that an
                    // empty result can be reported.
                    if (quiet) return;
                    var shown = new List<int>();
                    for (int i = 0; i < Options.Options.IgnoreList.Count; i++)
                    {
                        if (string.IsNullOrEmpty(Options.Options.IgnoreList[i].Network) || Strings.Compare(Options.Options.IgnoreList[i].Network, network, true))
                            shown.Add(i);
                    }
                    if (shown.Count == 0) Scripting.ClientMessage(Language.IgnoreListIsEmpty, window);
                    else
                    {
                        Scripting.ClientMessage(Language.IgnoreList + ":", window);
                        for (var i = 0; i < shown.Count; i++)
                        {
                            var item = Options.Options.IgnoreList[shown[i]];
                            // Each line shows the mask and flag names with spaces removed. Then
                            // come the auto-unset time, match text, channels, and the network, the
                            // last only for network-specific entries.
                            var ignoreMask = item.Mask + " - " + item.IgnoreFlags.ToString().Replace(" ", string.Empty);
                            if (item.AutoRemove) ignoreMask += " " + string.Format(Language.AutoUnsetIn, TimeData.Duration(new List<string> { item.UnsetAfter.ToString() }));
                            if (!string.IsNullOrEmpty(item.MatchText)) ignoreMask += " - " + item.MatchText;
                            if (item.Channels.Count > 0) ignoreMask += " - " + string.Join(",", item.Channels.ToArray());
                            if (!string.IsNullOrEmpty(item.Network) && Strings.Compare(item.Network, network, true)) ignoreMask += " - " + item.Network;
                            Scripting.ClientMessage(ignoreMask, window);
                        }
                    }
                }
                else
                {
                    // Adding needs a mask, so an empty users argument stops here.
                    if (string.IsNullOrEmpty(mask))
                    {
                        Scripting.ShowScriptError(script, "/ignore: " + Language.NickAddressIsMissing, line);
                        return;
                    }
                    //Add
                    if (!ignoreChannel && !ignorePrivate && !ignoreNotices && !ignoreCtcps && !ignoreInvites && !ignoreDcc &&
                        !ignoreCodes && !ignoreTips && !ignoreHighlight && !ignoreInlineImages && !ignoreEmoticons)
                    {
                        ignorePrivate = true; ignoreChannel = true; ignoreNotices = true; ignoreCtcps = true;
                        ignoreInvites = true; ignoreDcc = true; ignoreCodes = true; ignoreTips = true;
                        ignoreHighlight = true; ignoreInlineImages = true; ignoreEmoticons = true;
                    }

                    // Maps each boolean onto its bit in the IgnoreFlags set.
                    var ignoreFlags = IgnoreFlags.Empty;
                    if (ignoreChannel) ignoreFlags |= IgnoreFlags.Channel;
                    if (ignoreCtcps) ignoreFlags |= IgnoreFlags.Ctcp;
                    if (ignorePrivate) ignoreFlags |= IgnoreFlags.Private;
                    if (ignoreNotices) ignoreFlags |= IgnoreFlags.Notice;
                    if (ignoreInvites) ignoreFlags |= IgnoreFlags.Invite;
                    if (ignoreDcc) ignoreFlags |= IgnoreFlags.Dcc;
                    if (ignoreCodes) ignoreFlags |= IgnoreFlags.Codes;
                    if (ignoreExclude) ignoreFlags |= IgnoreFlags.Exclude;
                    if (ignoreTips) ignoreFlags |= IgnoreFlags.Tips;
                    if (ignoreHighlight) ignoreFlags |= IgnoreFlags.Highlight;
                    if (ignoreInlineImages) ignoreFlags |= IgnoreFlags.InlineImages;
                    if (ignoreEmoticons) ignoreFlags |= IgnoreFlags.Emoticons;

                    if (mask.IndexOf('!') == -1) mask += "!*@*";
                    if (mask.IndexOf('@') == -1) mask += "@*";

                    // An entry with the same network and mask is reused. It is removed and
                    // appended again, so it moves to the end and keeps its old channels, with new
                    // ones merged in. Its mask, flags and timeout are replaced.
                    IgnoreItem ignoreItem = null;
                    for (var i = 0; i < Options.Options.IgnoreList.Count; i++)
                    {
                        if (Strings.Compare(Options.Options.IgnoreList[i].Network, network, true) && Strings.Compare(Options.Options.IgnoreList[i].Mask, mask, true))
                        {
                            ignoreItem = Options.Options.IgnoreList[i];
                            break;
                        }
                    }
                    var foundIgnore = false;
                    if (ignoreItem != null)
                    {
                        foundIgnore = true;
                        Options.Options.IgnoreList.Remove(ignoreItem);
                    }
                    else ignoreItem = new IgnoreItem();
                    Options.Options.IgnoreList.Add(ignoreItem);
                    ignoreItem.Network = network;
                    ignoreItem.Mask = mask;
                    ignoreItem.IgnoreFlags = ignoreFlags;
                    foreach (var s in channelList.Split(','))
                    {
                        var channel = s.Trim();
                        if (string.IsNullOrEmpty(channel)) continue;
                        // A channel without '#' gets one unless it holds a wildcard: "help"
                        // becomes "#help", while "he*" stays as it is. Blank items from stray
                        // commas are skipped.
                        channel = (!channel.StartsWith("#", StringComparison.Ordinal) &&
                                   channel.IndexOf("*", StringComparison.Ordinal) < 0)
                            ? "#" + channel
                            : channel;
                        if (!ignoreItem.Channels.Contains(channel)) ignoreItem.Channels.Add(channel);
                    }

                    var tmpadded = string.Empty;
                    // Only the message for a new entry mentions the timeout; the update message
                    // does not.
                    if (timeout > -1)
                        tmpadded = " " + string.Format(Language.For0Seconds, timeout);

                    if (foundIgnore)
                        Scripting.ClientMessage(string.Format(Language.UpdatedIgnoreFor, mask) + (!Options.Options.UseIgnore ? " (" + Language.IgnoreIsOff + ")" : string.Empty), window, false, quiet);
                    else
                        Scripting.ClientMessage(string.Format(Language.AddedToIgnoreList, mask) + tmpadded + (!Options.Options.UseIgnore ? " (" + Language.IgnoreIsOff + ")" : string.Empty), window, false, quiet);
                    // UnsetAt is set either way. With a timeout of -1 it lies one second in the
                    // past and AutoRemove is false.
                    ignoreItem.UnsetAfter = timeout;
                    ignoreItem.AutoRemove = timeout > -1;
                    ignoreItem.UnsetAt = DateTime.Now.AddSeconds(timeout);
                    // The list is saved after every add or update.
                    Options.Options.SaveIgnore();
                }
            }

            // All nick list boxes are invalidated after the loop so they repaint.
            NicklistBox.InvalidateAll();
        }

        /// <summary>
        /// Shows everything after the command name, joined with spaces, in an informational message
        /// box.
        /// </summary>
        internal static void MsgBox(string[] param, Script script, int line)
        {
            if (param.Length < 2)
            {
                Scripting.ShowScriptError(script, "/msgbox: " + Language.InsufficientParameters, line);
                return;
            }
            RtlAwareBox.Show(string.Join(" ", param, 1, param.Length - 1), Language.ScriptOutput, MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// A numeric first argument sets the refresh time and saves it under RefreshMinTime; the
        /// current value is the fallback if conversion fails. The current value is then reported.
        /// </summary>
        internal static void FUpdate(string[] param, string window, bool quiet)
        {
            if (param.Length > 1 && Num.IsNumeric(param[1]))
            {
                Messages.RefreshTime = Num.ToInt(param[1], Messages.RefreshTime);
                Files.SaveConfig("Misc", "RefreshMinTime", Messages.RefreshTime.ToString());
            }
            Scripting.ClientMessage("/fupdate is set to: " + Messages.RefreshTime, window, false, quiet);
        }

        /// <summary>
        /// Writes a raw config value: param[1] is the section, param[2] the key, and the rest,
        /// joined with spaces, the value. The value is empty when exactly three items are given.
        /// With no arguments the command only reloads the config. After a write the whole config is
        /// reloaded so in-memory options match the file.
        /// </summary>
        internal static void SetOption(string[] param, string window, bool quiet, Script script, int line)
        {
            if (param.Length == 1)
            {
                Options.Options.LoadConfig();
                return;
            }
            if (param.Length < 3)
            {
                Scripting.ShowScriptError(script, param[0] + " :" + Language.InsufficientParameters, line);
                return;
            }

            Files.SaveConfig(param[1], param[2], string.Join(" ", param, 3, param.Length - 3));
            Options.Options.LoadConfig();
            Scripting.ClientMessage(string.Format(Language._012IsSetTo3, param[0], param[1], param[2], string.Join(" ", param, 3, param.Length - 3)), window, false, quiet);
        }
    }
}
