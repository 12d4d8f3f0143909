/*
 * Keeps the saved IRC network list: it reads it from and writes it to networks.ini, and it moves
 * each network's settings onto live server connections. LoadNetworks parses the `[Networks]`,
 * `[Servers]`, `[Channels]`, `[Nicks]` and `[Perform]` sections into Network objects, and
 * BuildNetworkList writes the same layout back. AddNetwork is the one merge point, so lines in
 * different sections that name the same network join into one object. Connect and UpdateNetworks
 * copy a Network onto a server through UpdateServerFromNetwork. SaveQuickNetwork goes the other
 * way: it writes a live server's state back into SavedNetworks, then rewrites the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Math = System.Math;

namespace ZensaLix.Options
{
    internal static class Networks
    {
        #region Variables
        /// <summary>
        /// Path of the settings file inside the configuration directory. Every load, auto-connect
        /// reset and save in this class reads or writes this one file.
        /// </summary>
        internal static readonly string NetworksFile = Files.Combine(Program.ConfDir, "networks.ini");

        /// <summary>
        /// Shared in-memory copy of the file's networks. LoadNetworks replaces it, and
        /// SaveQuickNetwork, ResetAutoConnect and SaveServerHistory change it and then serialize
        /// all of it back.
        /// </summary>
        internal static List<Network> SavedNetworks = new List<Network>();

        #endregion

        #region Internal Methods

        /// <summary>
        /// Copies settings from network into net2. Name, Favourite and the trigger flags are not
        /// copied. Servers, channels, alt nicks and commands are appended to net2's existing lists
        /// rather than replacing them, so calling it twice on the same target duplicates those
        /// entries.
        /// </summary>
        internal static void Clone(Network network, Network net2)
        {
            if (network == null || net2 == null) return;
            net2.Nick = network.Nick;
            net2.Fullname = network.Fullname;
            net2.Username = network.Username;
            net2.Password = network.Password;
            net2.LoginPassword = network.LoginPassword;
            net2.LoginUsername = network.LoginUsername;
            net2.Certificate = network.Certificate;
            net2.LoginMethod = network.LoginMethod;
            net2.Encoding = network.Encoding;

            net2.AutoConnect = network.AutoConnect;
            net2.AcceptInvalidCert = network.AcceptInvalidCert;
            net2.GlobalClientCert = network.GlobalClientCert;

            net2.MinimizeServer = network.MinimizeServer;
            net2.AutoJoinChannels = network.AutoJoinChannels;
            net2.ChannelDelay = network.ChannelDelay;
            net2.DelayBetweenJoins = network.DelayBetweenJoins;
            net2.AutoCommads = network.AutoCommads;
            net2.PrioritizeIpv6 = network.PrioritizeIpv6;
            net2.SslProtocol = network.SslProtocol;
            net2.NetworkLabel = network.NetworkLabel;

            net2.GlobalProxy = network.GlobalProxy;
            net2.ProxyHostname = network.ProxyHostname;
            net2.ProxyPort = network.ProxyPort;
            net2.ProxyUsername = network.ProxyUsername;
            net2.ProxyPassword = network.ProxyPassword;
            net2.ProxyProtocol = network.ProxyProtocol;
            net2.UseProxy = network.UseProxy;

            net2.RegainNick = network.RegainNick;
            net2.Usermode = network.Usermode;
            net2.BanType = network.BanType;
            net2.UseGlobalQuitMessage = network.UseGlobalQuitMessage;
            net2.QuitMessage = network.QuitMessage;
            net2.UseEchoMesage = network.UseEchoMesage;
            net2.UseSts = network.UseSts;
            net2.UseSaslError = network.UseSaslError;
            net2.UseServerTime = network.UseServerTime;
            net2.TrackAwayStatus = network.TrackAwayStatus;

            // Each server and channel is rebuilt as a new object, so later edits to the copy do
            // not reach the source entries. Assigning Ports also rebuilds the copy's PortRange.
            for (int i = 0; i < network.Servers.Count; i++)
            {
                var server = new NetworkServer();
                server.Description = network.Servers[i].Description;
                server.Hostname = network.Servers[i].Hostname;
                server.Ports = network.Servers[i].Ports;
                server.Ssl = network.Servers[i].Ssl;
                server.Tls = network.Servers[i].Tls;
                server.Password = network.Servers[i].Password;
                server.NetworkName = network.Servers[i].NetworkName;
                net2.Servers.Add(server);
            }
            for (int i = 0; i < network.Channels.Count; i++)
            {
                var chan = new NetworkChannel();
                chan.Description = network.Channels[i].Description;
                chan.Name = network.Channels[i].Name;
                chan.Password = network.Channels[i].Password;
                chan.AutoJoin = network.Channels[i].AutoJoin;
                chan.Minimize = network.Channels[i].Minimize;
                net2.Channels.Add(chan);
            }
            // Alt nicks and commands are plain strings, so adding the same references is enough.
            for (int i = 0; i < network.AltNicks.Count; i++)
            {
                net2.AltNicks.Add(network.AltNicks[i]);
            }
            for (int i = 0; i < network.Commands.Count; i++)
            {
                net2.Commands.Add(network.Commands[i]);
            }
        }

        /// <summary>
        /// Prepares a server for a saved network using its first server entry, reusing the server
        /// under connectionId if one exists and otherwise creating a new server window. It returns
        /// null when there is no network, no server entry, or no server could be obtained. When
        /// connect is false, the server is configured but not connected.
        /// </summary>
        internal static ZensaLix.IRC.Core.Server Connect(Network network, string connectionId, bool connect)
        {
            // Only Servers[0] is used to pick host, port and SSL. The full list is still copied
            // onto the server later by UpdateServerFromNetwork.
            if (network == null || network.Servers.Count == 0) return null;
            var svr = network.Servers[0];
            ZensaLix.IRC.Core.Server ircserver;

            // A blank id or an id that is not in IrcCore.Servers falls through to the branch that
            // creates a new window and server.
            if (!string.IsNullOrEmpty(connectionId) && Options.MainForm.IrcCore.Servers.ContainsKey(connectionId))
            {
                ircserver = Options.MainForm.IrcCore.Servers[connectionId];
            }
            else
            {
                // Create new Server.
                WindowControl.ConnectionId++;
                // The counter is incremented before it is read, so every new server window gets a
                // fresh number.
                connectionId = WindowControl.ConnectionId.ToString();
                var netname = "\u0001" + connectionId;
                // Check if we should minimize this window
                if (network.MinimizeServer && !Options.WindowState.ContainsKey(netname))
                    Options.WindowState.Add(netname, FormWindowState.Minimized);

                // AddWindow takes the bare number. The prefix is added just after, because
                // GetServer and GetFormWindow both use the prefixed key.
                WindowControl.AddWindow(connectionId, connectionId, string.Empty, true, WindowType.Server,
                    svr.Hostname, true);
                connectionId = "\u0001" + connectionId;
                ircserver = Options.MainForm.IrcCore.GetServer(connectionId);
            }

            if (ircserver == null) return null;
            // The window is looked up with the same prefixed key, so a reused or new server is
            // attached to its window before the settings below refresh the tab and title.
            var fw = WindowControl.GetFormWindow(connectionId);
            if (fw != null) fw.Server = ircserver;


            // If connected disconnect
            if (ircserver.IsConnected)
                ircserver.Disconnect(false);

            // NetworkLabel keeps the saved network's name. UpdateNetworks and SaveQuickNetwork
            // later use it to find this server's Network again.
            ircserver.NetworkLabel = network.Name;
            ircserver.Nick = network.Nick;
            // Reset network name
            ZensaLix.IRC.Core.IrcCore.SetNetworkName(string.Empty, ircserver);

            // A server entry's own NetworkName overrides the network name, for example when one
            // saved network lists servers that belong to differently named networks.
            ircserver.Network = !string.IsNullOrEmpty(svr.NetworkName) ? svr.NetworkName : network.Name;
            // PortRange is parsed from Ports when that is set. For example, Ports "+6697,7000"
            // gives 6697 here. An empty range falls back to 6667.
            ircserver.Port = svr.PortRange.Count > 0 ? svr.PortRange[0] : 6667;

            // A leading "+" on the Ports string means SSL even if the Ssl flag is off. For
            // example, "+6697" sets IsUsingSsl.
            ircserver.IsUsingSsl = svr.Ssl || svr.Ports.StartsWith("+", StringComparison.Ordinal);
            // TLS is chosen only when SSL is not, from the Tls flag or a leading "*". So "+6697"
            // with Tls set still ends up SSL only.
            ircserver.IsUsingTls = !ircserver.IsUsingSsl && (svr.Tls || svr.Ports.StartsWith("*", StringComparison.Ordinal));

            // SkipJoin is the inverse of the network's auto-join setting.
            ircserver.SkipJoin = !network.AutoJoinChannels;
            ircserver.TriggerOnConnect = network.TriggerOnConnect;
            ircserver.TriggerChannelList = network.TriggerChannelList;

            ircserver.PerServerPassword = svr.Password;
            if (!string.IsNullOrEmpty(svr.Hostname))
            {
                ircserver.Host = svr.Hostname.ToLower();
                ircserver.HostTarget = svr.Hostname.ToLower();
            }

            // The tab, bar and title are refreshed after Network and Host are set, so they show
            // the new values rather than those of a previous connection.
            WindowControl.SetWindowTabText(ircserver.Name, ircserver.Network);
            WindowControl.SetBarText(fw, string.Empty);
            WindowControl.RefreshServerWindowTitle(fw);

            WindowControl.RefreshNick();
            WindowControl.RefreshServer();

            // Copy settings to new instance
            UpdateServerFromNetwork(ircserver, network, true);

            // When QuickConnect auto-update is on, the resolved host, port and identity are
            // mirrored into the quick-connect settings and saved, so the quick-connect form
            // reflects the last network used.
            if (QuickConnect.AutoUpdate)
            {
                QuickConnect.ServerHost = ircserver.HostTarget;
                QuickConnect.ServerPort = ircserver.Port.ToString();
                QuickConnect.UserNick = ircserver.UserNick;
                QuickConnect.RealName = ircserver.RealName;
                QuickConnect.Nick = ircserver.Nick;
                // UpdateServerFromNetwork has just rebuilt NickList with the current nick first,
                // so entry 0 is what is stored as the alternate nick here.
                if (ircserver.NickList.Count > 0)
                    QuickConnect.AlternateNick = ircserver.NickList[0];
                QuickConnect.Password = ircserver.Password;
                QuickConnect.EnableSsl = ircserver.IsUsingSsl;
                QuickConnect.Save();
            }

            // With connect false, callers get a fully configured server and window without
            // starting a connection.
            if (!connect) return ircserver;

            // Start the connection
            Options.MainForm.IrcCore.Connect(ircserver.Name);

            return ircserver;
        }

        /// <summary>
        /// Loads SavedNetworks and the server history from the file. It returns false only when the
        /// file exists but could not be read. A missing file counts as success and leaves
        /// SavedNetworks as it was. The restart flag only changes the wording of the error box.
        /// </summary>
        internal static bool LoadNetworks(bool restart)
        {
            // The history is cleared first, so a missing or unreadable file leaves an empty
            // history instead of stale entries.
            Options.ServerHistory.Clear();
            if (!File.Exists(NetworksFile)) return true;

            var read = Files.ReadFileInternal(NetworksFile, out var failed);
            if (failed)
            {
                if (restart)
                    RtlAwareBox.Show("There was an error reading the serverlist file, AdiIRC will now close", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                else
                    RtlAwareBox.Show("There was an error reading the serverlist file", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            // The parsing overload builds a new list. The shared list is replaced only after a
            // successful read.
            SavedNetworks = LoadNetworks(read);

            // Options.AutoConnect is only ever set to true here, and only by a network that both
            // auto-connects and has at least one server. It is never reset to false by this
            // method.
            for (int i = 0; i < SavedNetworks.Count; i++)
            {
                if (SavedNetworks[i].AutoConnect && SavedNetworks[i].Servers.Count > 0)
                {
                    Options.AutoConnect = true;
                    break;
                }
            }

            // The [History] section is read from the same lines. Each entry contributes the
            // trimmed text after its first '=', and lines without '=' after position 0 are
            // skipped. Reading stops at a blank line or the next header.
            for (var i = 0; i < read.Count; i++)
            {
                if (Strings.Compare(read[i], "[History]", true))
                {
                    var x = i + 1;
                    while ((x < read.Count) && (string.IsNullOrEmpty(read[x]) == false) && (read[x][0] != '['))
                    {
                        var p = read[x].IndexOf("=", StringComparison.Ordinal);
                        if (p > 0)
                        {
                            p++;
                            Options.ServerHistory.Add(read[x].Substring(p, read[x].Length - p).Trim());
                        }
                        x++;
                    }
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses settings lines into networks. Each section runs from its header to the first
        /// blank line or the next line starting with '['. Values are '¦'-separated fields after the
        /// first '='. The key before '=' is ignored. Network objects are created or found by name
        /// through AddNetwork, so sections can appear in any order.
        /// </summary>
        internal static List<Network> LoadNetworks(List<string> lines)
        {
            var result = new List<Network>();
            for (int i = 0; i < lines.Count; i++)
            {
                #region Networks
                // Headers are matched with Strings.Compare using its true flag, the same call used
                // for network names.
                if (Strings.Compare(lines[i], "[Networks]", true))
                {
                    var x = i + 1;
                    // A section ends at a blank line, which is why BuildNetworkList writes an
                    // empty line after each section. An entry line starting with '[' would also
                    // end the section.
                    while ((x < lines.Count) && (string.IsNullOrEmpty(lines[x]) == false) && (lines[x][0] != '['))
                    {
                        var p = lines[x].IndexOf("=", StringComparison.Ordinal);
                        if (p > 0)
                        {
                            // The split result is overwritten with everything after the first '=',
                            // so values that contain '=' survive. For example, "n0=Net¦a=b" yields
                            // "Net¦a=b".
                            var splitLines = lines[x].Split(new[] { "=" }, StringSplitOptions.None);
                            p++;
                            splitLines[1] = lines[x].Substring(p, lines[x].Length - p);
                            var data = splitLines[1].Split('¦');
                            // A network line needs at least 26 fields, index 0 through 25. Shorter
                            // lines are skipped, though the network can still be created from its
                            // server, channel, nick or perform lines.
                            if (data.Length > 25)
                            {
                                var network = UnEscape(data[0]);
                                // AddNetwork merges duplicate names, so a second [Networks] line
                                // for the same name overwrites the fields set by the first.
                                var netObj = AddNetwork(result, network);
                                if (netObj != null)
                                {
                                    netObj.Name = network;
                                    netObj.Favourite = Strings.IsBool(data[1]);
                                    netObj.Nick = UnEscape(data[2]);
                                    netObj.Fullname = UnEscape(data[3]);
                                    netObj.Username = UnEscape(data[4]);
                                    // LoginUsername starts as the username from field 4 and is
                                    // replaced by field 34 when the line has it.
                                    netObj.LoginUsername = UnEscape(data[4]);
                                    netObj.Password = UnEscape(data[5]);
                                    // The certificate path is trimmed and resolved through
                                    // Files.FindPath. It is the counterpart of Files.ReplacePath
                                    // used when saving.
                                    var certPath = UnEscape(data[6]).Trim();
                                    if (!string.IsNullOrEmpty(certPath))
                                    {
                                        netObj.Certificate = Files.FindPath(certPath);
                                    }
                                    netObj.Encoding = Num.ToInt(data[8], 0);
                                    netObj.AutoConnect = Strings.IsBool(data[9]);
                                    netObj.AcceptInvalidCert = Strings.IsBool(data[10]);
                                    netObj.GlobalClientCert = Strings.IsBool(data[11]);
                                    netObj.MinimizeServer = Strings.IsBool(data[12]);
                                    netObj.AutoJoinChannels = Strings.IsBool(data[13]);
                                    netObj.ChannelDelay = Num.ToInt(data[14], 0);
                                    netObj.DelayBetweenJoins = Num.ToInt(data[15], 0);
                                    netObj.AutoCommads = Strings.IsBool(data[16]);
                                    netObj.PrioritizeIpv6 = Strings.IsBool(data[17]);
                                    netObj.SslProtocol = Num.ToInt(data[18], 0);
                                    netObj.NetworkLabel = Strings.IsBool(data[19]);
                                    netObj.GlobalProxy = Strings.IsBool(data[20]);
                                    netObj.ProxyHostname = UnEscape(data[21]);
                                    // Field 22 falls back to the standard SOCKS port 1080 when it
                                    // is not a number.
                                    netObj.ProxyPort = Num.ToInt(data[22], 1080);
                                    netObj.ProxyUsername = UnEscape(data[23]);
                                    netObj.ProxyPassword = UnEscape(data[24]);

                                    // Field 25 is written empty by BuildNetworkList. A non-empty
                                    // value comes from the older layout: 0 there means no proxy,
                                    // so UseProxy is cleared and the protocol reset to 3.
                                    if (!string.IsNullOrEmpty(data[25]))
                                    {
                                        netObj.ProxyProtocol = Num.ToInt(data[25], 3);
                                        if (netObj.ProxyProtocol == 0)
                                        {
                                            netObj.UseProxy = 0;
                                            netObj.ProxyProtocol = 3;
                                        }
                                    }

                                    // Fields 26 and 27 take precedence over what field 25 set.
                                    // UseProxy keeps its current value when field 27 is missing.
                                    if (data.Length > 26) netObj.ProxyProtocol = Num.ToInt(data[26], 3);
                                    netObj.UseProxy = (data.Length > 27) ? Num.ToInt(data[27], 0) : netObj.UseProxy;
                                    if (data.Length > 28) netObj.RegainNick = Num.ToInt(data[28], 0);
                                    if (data.Length > 29) netObj.Usermode = data[29];
                                    if (data.Length > 30) netObj.BanType = data[30];
                                    if (data.Length > 31) netObj.UseGlobalQuitMessage = Strings.IsBool(data[31]);
                                    if (data.Length > 32) netObj.QuitMessage = data[32];
                                    // A line with a field 33 uses the current layout, where field
                                    // 7 is the LoginMethod and field 33 the login password.
                                    // Shorter lines take the older mapping in the else branch.
                                    if (data.Length > 33)
                                    {
                                        netObj.LoginMethod = (LoginMethod)Num.ToInt(data[7], 0);
                                        netObj.LoginPassword = UnEscape(data[33]);
                                    }
                                    else
                                    {
                                        // In the older layout field 7 is a code, and the single
                                        // Password held the login secret. For codes 1, 2, 4, 5 and
                                        // 6 it is moved into LoginPassword, and the server
                                        // password is emptied. Any other code keeps the Pass
                                        // method with the password where it was.
                                        netObj.LoginMethod = LoginMethod.Pass;
                                        switch (Num.ToInt(data[7], 0))
                                        {
                                            case 1:
                                                netObj.LoginPassword = netObj.Password;
                                                netObj.Password = string.Empty;
                                                netObj.LoginMethod = LoginMethod.Sasl;
                                                break;
                                            case 2:
                                                netObj.LoginPassword = netObj.Password;
                                                netObj.Password = string.Empty;
                                                netObj.LoginMethod = LoginMethod.External;
                                                break;
                                            case 4:
                                                netObj.LoginPassword = netObj.Password;
                                                netObj.Password = string.Empty;
                                                netObj.LoginMethod = LoginMethod.MsgNickserv;
                                                break;
                                            case 5:
                                                netObj.LoginPassword = netObj.Password;
                                                netObj.Password = string.Empty;
                                                netObj.LoginMethod = LoginMethod.Nickserv;
                                                break;
                                            case 6:
                                                netObj.LoginPassword = netObj.Password;
                                                netObj.Password = string.Empty;
                                                netObj.LoginMethod = LoginMethod.Auth;
                                                break;
                                        }
                                    }

                                    // Fields 34 to 39 are optional, so files written before these
                                    // settings existed still load with each value at its default.
                                    if (data.Length > 34) netObj.LoginUsername = UnEscape(data[34]);
                                    if (data.Length > 35) netObj.UseEchoMesage = Num.ToInt(data[35], 0);
                                    if (data.Length > 36) netObj.UseSts = Num.ToInt(data[36], 0);
                                    if (data.Length > 37) netObj.UseSaslError = Num.ToInt(data[37], 0);
                                    if (data.Length > 38) netObj.UseServerTime = Num.ToInt(data[38], 0);
                                    if (data.Length > 39) netObj.TrackAwayStatus = Num.ToInt(data[39], 0);
                                }
                            }
                        }
                        x++;
                    }
                    // The outer loop's i++ then lands on the blank or header line that ended this
                    // section, so the next header is tested on the following pass.
                    i = x - 1;
                }
                #endregion

                #region Servers
                if (Strings.Compare(lines[i], "[Servers]", true))
                {
                    var x = i + 1;
                    while ((x < lines.Count) && (string.IsNullOrEmpty(lines[x]) == false) && (lines[x][0] != '['))
                    {
                        var p = lines[x].IndexOf("=", StringComparison.Ordinal);
                        if (p > 0)
                        {
                            var splitLines = lines[x].Split(new[] { "=" }, StringSplitOptions.None);
                            p++;
                            splitLines[1] = lines[x].Substring(p, lines[x].Length - p);
                            var data = splitLines[1].Split('¦');
                            // A server line needs network, host, ports, description, Ssl and Tls.
                            // Password and network name at indexes 6 and 7 are optional.
                            if (data.Length > 5)
                            {
                                var network = UnEscape(data[0]);
                                var netObj = AddNetwork(result, network);
                                if (netObj != null)
                                {
                                    var ns = new NetworkServer();
                                    ns.Hostname = UnEscape(data[1]);
                                    ns.Ports = UnEscape(data[2]);
                                    ns.Description = UnEscape(data[3]);
                                    ns.Ssl = Strings.IsBool(data[4]);
                                    ns.Tls = Strings.IsBool(data[5]);
                                    if (data.Length > 6) ns.Password = UnEscape(data[6]);
                                    if (data.Length > 7) ns.NetworkName = UnEscape(data[7]);
                                    netObj.Servers.Add(ns);
                                }
                            }
                        }
                        x++;
                    }
                    i = x - 1;
                }
                #endregion

                #region Channels
                if (Strings.Compare(lines[i], "[Channels]", true))
                {
                    var x = i + 1;
                    while ((x < lines.Count) && (string.IsNullOrEmpty(lines[x]) == false) && (lines[x][0] != '['))
                    {
                        var p = lines[x].IndexOf("=", StringComparison.Ordinal);
                        if (p > 0)
                        {
                            var splitLines = lines[x].Split(new[] { "=" }, StringSplitOptions.None);
                            p++;
                            splitLines[1] = lines[x].Substring(p, lines[x].Length - p);
                            var data = splitLines[1].Split('¦');
                            // Channel lines need at least six fields: network, name, password,
                            // description, AutoJoin and Minimize.
                            if (data.Length > 5)
                            {
                                var network = UnEscape(data[0]);
                                var netObj = AddNetwork(result, network);
                                if (netObj != null)
                                {
                                    var nc = new NetworkChannel();
                                    nc.Name = UnEscape(data[1]);
                                    nc.Password = UnEscape(data[2]);
                                    nc.Description = UnEscape(data[3]);
                                    nc.AutoJoin = Strings.IsBool(data[4]);
                                    nc.Minimize = Strings.IsBool(data[5]);
                                    netObj.Channels.Add(nc);
                                }
                            }
                        }
                        x++;
                    }
                    i = x - 1;
                }
                #endregion

                #region AltNicks
                if (Strings.Compare(lines[i], "[Nicks]", true))
                {
                    var x = i + 1;
                    while ((x < lines.Count) && (string.IsNullOrEmpty(lines[x]) == false) && (lines[x][0] != '['))
                    {
                        var p = lines[x].IndexOf("=", StringComparison.Ordinal);
                        if (p > 0)
                        {
                            var splitLines = lines[x].Split(new[] { "=" }, StringSplitOptions.None);
                            p++;
                            splitLines[1] = lines[x].Substring(p, lines[x].Length - p);
                            var data = splitLines[1].Split('¦');
                            // Alt nick and perform lines are "network¦value". AddNetwork never
                            // returns null, so the result is used directly. Entries are appended
                            // in file order, which sets the nick fallback order.
                            if (data.Length > 1)
                            {
                                var network = UnEscape(data[0]);
                                var netObj = AddNetwork(result, network);
                                netObj.AltNicks.Add(UnEscape(data[1]));
                            }
                        }
                        x++;
                    }
                    i = x - 1;
                }
                #endregion

                #region Commands
                if (Strings.Compare(lines[i], "[Perform]", true))
                {
                    var x = i + 1;
                    while ((x < lines.Count) && (string.IsNullOrEmpty(lines[x]) == false) && (lines[x][0] != '['))
                    {
                        var p = lines[x].IndexOf("=", StringComparison.Ordinal);
                        if (p > 0)
                        {
                            var splitLines = lines[x].Split(new[] { "=" }, StringSplitOptions.None);
                            p++;
                            splitLines[1] = lines[x].Substring(p, lines[x].Length - p);
                            var data = splitLines[1].Split('¦');
                            if (data.Length > 1)
                            {
                                var network = UnEscape(data[0]);
                                var netObj = AddNetwork(result, network);
                                netObj.Commands.Add(UnEscape(data[1]));
                            }
                        }
                        x++;
                    }
                    i = x - 1;
                }
                #endregion
            }
            return result;
        }

        /// <summary>
        /// Serializes networks into the ini layout that LoadNetworks reads. Each network adds one
        /// [Networks] line plus one line per server, channel, alt nick and command in their own
        /// sections. Every value is linked to its network by the escaped network name in field 0.
        /// </summary>
        internal static string BuildNetworkList(List<Network> networks)
        {
            var nets = new StringBuilder();
            var svrs = new StringBuilder();
            var chans = new StringBuilder();
            var cmds = new StringBuilder();
            var alts = new StringBuilder();
            var favs = new StringBuilder();
            // x, y, j, z and k are running key counters, one each for networks, servers, channels,
            // alt nicks and commands. They continue across networks, so two networks with two
            // servers each give server keys n0 to n3.
            int x = 0;
            int y = 0;
            int j = 0;
            int k = 0;
            int z = 0;

            for (int i = 0; i < networks.Count; i++)
            {
                var network = networks[i];
                var networkName = Escape(network.Name);
                // The field order here must match the indexes read in LoadNetworks, with field 0
                // the name and field 39 TrackAwayStatus, 40 fields in all. Booleans are appended
                // with StringBuilder's bool overload as "True" or "False".
                nets.Append("n" + x + "=" + networkName);
                nets.Append('¦');
                nets.Append(network.Favourite);
                nets.Append('¦');
                nets.Append(Escape(network.Nick));
                nets.Append('¦');
                nets.Append(Escape(network.Fullname));
                nets.Append('¦');
                nets.Append(Escape(network.Username));
                nets.Append('¦');
                nets.Append(Escape(network.Password));
                nets.Append('¦');
                // The certificate path is escaped and then passed through Files.ReplacePath.
                // LoadNetworks resolves it back with Files.FindPath.
                nets.Append(Files.ReplacePath(Escape(network.Certificate)));
                nets.Append('¦');
                // LoginMethod is written as its integer value. Field 33 is always written, so on
                // reload this value is read directly, not through the older code mapping.
                nets.Append((int)network.LoginMethod);
                nets.Append('¦');
                nets.Append(network.Encoding);
                nets.Append('¦');
                nets.Append(network.AutoConnect);
                nets.Append('¦');
                nets.Append(network.AcceptInvalidCert);
                nets.Append('¦');
                nets.Append(network.GlobalClientCert);
                nets.Append('¦');
                nets.Append(network.MinimizeServer);
                nets.Append('¦');
                nets.Append(network.AutoJoinChannels);
                nets.Append('¦');
                nets.Append(network.ChannelDelay);
                nets.Append('¦');
                nets.Append(network.DelayBetweenJoins);
                nets.Append('¦');
                nets.Append(network.AutoCommads);
                nets.Append('¦');
                nets.Append(network.PrioritizeIpv6);
                nets.Append('¦');
                nets.Append(network.SslProtocol);
                nets.Append('¦');
                nets.Append(network.NetworkLabel);
                nets.Append('¦');
                nets.Append(network.GlobalProxy);
                nets.Append('¦');
                nets.Append(Escape(network.ProxyHostname));
                nets.Append('¦');
                nets.Append(network.ProxyPort);
                nets.Append('¦');
                nets.Append(Escape(network.ProxyUsername));
                nets.Append('¦');
                nets.Append(Escape(network.ProxyPassword));
                nets.Append('¦'); // Removed Protocol
                nets.Append('¦');
                // The second separator leaves field 25 empty, so ProxyProtocol lands at index 26
                // and UseProxy at 27, where the loader expects them.
                nets.Append(network.ProxyProtocol);
                nets.Append('¦');
                nets.Append(network.UseProxy);

                nets.Append('¦');
                nets.Append(network.RegainNick);
                nets.Append('¦');
                nets.Append(network.Usermode);
                nets.Append('¦');
                nets.Append(network.BanType);
                nets.Append('¦');
                nets.Append(network.UseGlobalQuitMessage);
                nets.Append('¦');
                // Usermode, BanType and QuitMessage are appended as they are, without Escape, and
                // LoadNetworks also reads them without UnEscape.
                nets.Append(network.QuitMessage);
                nets.Append('¦');
                nets.Append(Escape(network.LoginPassword));
                nets.Append('¦');
                nets.Append(Escape(network.LoginUsername));
                nets.Append('¦');
                nets.Append(network.UseEchoMesage);
                nets.Append('¦');
                nets.Append(network.UseSts);
                nets.Append('¦');
                nets.Append(network.UseSaslError);
                nets.Append('¦');
                nets.Append(network.UseServerTime);
                nets.Append('¦');
                nets.Append(network.TrackAwayStatus);
                // Each network line ends with a newline. A blank line is added only after a whole
                // section, so no network line is ever followed directly by a blank one.
                nets.Append(Environment.NewLine);

                foreach (var server in network.Servers)
                {
                    svrs.Append("n" + y + "=" + networkName);
                    svrs.Append('¦');
                    svrs.Append(Escape(server.Hostname));
                    svrs.Append('¦');
                    svrs.Append(Escape(server.Ports));
                    svrs.Append('¦');
                    svrs.Append(Escape(server.Description));
                    svrs.Append('¦');
                    svrs.Append(server.Ssl);
                    svrs.Append('¦');
                    svrs.Append(server.Tls);
                    svrs.Append('¦');
                    svrs.Append(Escape(server.Password));
                    svrs.Append('¦');
                    svrs.Append(Escape(server.NetworkName));
                    // Server lines end with a trailing separator, giving an extra empty ninth
                    // field on reload. LoadNetworks ignores fields past index 7.
                    svrs.Append('¦');
                    svrs.Append(Environment.NewLine);
                    y++;
                }

                foreach (var channel in network.Channels)
                {
                    chans.Append("n" + j + "=" + networkName);
                    chans.Append('¦');
                    chans.Append(Escape(channel.Name));
                    chans.Append('¦');
                    chans.Append(Escape(channel.Password));
                    chans.Append('¦');
                    chans.Append(Escape(channel.Description));
                    chans.Append('¦');
                    chans.Append(channel.AutoJoin);
                    chans.Append('¦');
                    chans.Append(channel.Minimize);
                    chans.Append(Environment.NewLine);
                    j++;
                }

                foreach (var altnick in network.AltNicks)
                {
                    alts.Append("n" + z + "=" + networkName);
                    alts.Append('¦');
                    alts.Append(Escape(altnick));
                    alts.Append(Environment.NewLine);
                    z++;
                }

                foreach (var command in network.Commands)
                {
                    cmds.Append("n" + k + "=" + networkName);
                    cmds.Append('¦');
                    cmds.Append(Escape(command));
                    cmds.Append(Environment.NewLine);
                    k++;
                }
                x++;
            }

            // Sections are written only when they have entries, each as header, lines and a blank
            // line. An empty network list gives an empty string.
            var sb = new StringBuilder();
            if (nets.Length > 0)
            {
                sb.Append("[Networks]" + Environment.NewLine);
                sb.Append(nets);
                sb.Append(Environment.NewLine);
            }
            if (svrs.Length > 0)
            {
                sb.Append("[Servers]" + Environment.NewLine);
                sb.Append(svrs);
                sb.Append(Environment.NewLine);
            }
            if (chans.Length > 0)
            {
                sb.Append("[Channels]" + Environment.NewLine);
                sb.Append(chans);
                sb.Append(Environment.NewLine);
            }
            if (alts.Length > 0)
            {
                sb.Append("[Nicks]" + Environment.NewLine);
                sb.Append(alts);
                sb.Append(Environment.NewLine);
            }
            if (cmds.Length > 0)
            {
                sb.Append("[Perform]" + Environment.NewLine);
                sb.Append(cmds);
                sb.Append(Environment.NewLine);
            }
            if (favs.Length > 0)
            {
                sb.Append("[Favorites]" + Environment.NewLine);
                sb.Append(favs);
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Clears auto-connect on every saved network and rewrites the file. It does nothing when
        /// the file does not exist, so SavedNetworks is left unchanged in that case.
        /// </summary>
        internal static void ResetAutoConnect()
        {
            if (!File.Exists(NetworksFile)) return;
            for (int i = 0; i < SavedNetworks.Count; i++)
            {
                SavedNetworks[i].AutoConnect = false;
            }
            Files.SaveNetworkList(BuildNetworkList(SavedNetworks), MainForm.GetTopForm(Options.MainForm));
        }

        /// <summary>
        /// Pushes saved settings onto every live server whose NetworkLabel matches a network name,
        /// matched the same way as in GetNetwork. The channels argument is false, so the auto-join
        /// lists of running servers are kept.
        /// </summary>
        internal static void UpdateNetworks()
        {
            foreach (var net in SavedNetworks)
            {
                foreach (var server in Options.MainForm.IrcCore.Servers.Values)
                {
                    // Is this server the same name as the network
                    if (Strings.Compare(net.Name, server.NetworkLabel, true))
                    {
                        UpdateServerFromNetwork(server, net, false);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the built-in network list from the DefaultNetworks resource. Each non-empty line
        /// gives a network name, a host and optionally ports, separated by '¦'.
        /// </summary>
        internal static List<Network> DefaultNetworks()
        {
            var result = new List<Network>();
            string[] lines = Resources.DefaultNetworks.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var nLine in lines)
            {
                var dat = nLine.Split('¦');
                if (dat.Length == 0) continue;
                // Several lines with the same name merge into one network with several servers,
                // because AddNetwork returns the existing entry.
                var netObj = AddNetwork(result, dat[0]);
                var server = new NetworkServer();
                server.Hostname = dat[1];
                // A line with only a name and host gets ServerOptions.DefaultPort, which
                // ParsePorts turns into PortRange.
                server.Ports = dat.Length > 2 ? dat[2] : ServerOptions.DefaultPort;
                netObj.Servers.Add(server);
            }
            return result;
        }

        /// <summary>
        /// Saves the server behind the named window into SavedNetworks and rewrites the file. With
        /// UpdateServerItem.None it does a full save or creates the network. Any other item changes
        /// just that field on an existing network. Returns false when there is no window or server,
        /// or when a quick update finds no file or no network.
        /// </summary>
        internal static bool SaveQuickNetwork(string window, bool autoconnect, bool quiet, UpdateServerItem updateServerItem)
        {
            if (String.IsNullOrEmpty(window)) return false;
            var fw = WindowControl.GetFormWindow(window);

            if (fw == null || fw.Server == null)
            {
                Scripting.ClientMessage(Language.ERRORCouldNotSaveServerSettings, window, false, false);
                return false;
            }
            // The existence of the file decides whether SavedNetworks is searched. With no file, a
            // full save always creates a new network.
            var networkSettingsExist = File.Exists(NetworksFile);
            // Any item other than None marks a quick update, which only changes one field on a
            // network that already exists.
            var quickUpdate = updateServerItem != UpdateServerItem.None;

            // If we want to update networks and it doesn't exist just return
            if (!networkSettingsExist && quickUpdate)
            {
                return false;
            }

            var found = false;
            if (networkSettingsExist)
            {
                // The server's NetworkLabel, set by Connect or by an earlier save, is the name
                // used to find its saved network.
                Network netObj = GetNetwork(SavedNetworks, fw.Server.NetworkLabel);
                found = netObj != null;
                if (found)
                {
                    if (quickUpdate)
                    {
                        // Each line keeps the stored value unless it is the selected item, so
                        // exactly one setting changes, or the proxy group as a whole.
                        netObj.Nick = updateServerItem == UpdateServerItem.Nick ? fw.Server.PrefNick : netObj.Nick;
                        netObj.Username = updateServerItem == UpdateServerItem.Usernick ? fw.Server.UserNick : netObj.Username;
                        netObj.Fullname = updateServerItem == UpdateServerItem.RealName ? fw.Server.RealName : netObj.Fullname;
                        netObj.Encoding = updateServerItem == UpdateServerItem.Encoding ? fw.Server.Encoding.CodePage : netObj.Encoding;
                        netObj.AutoCommads = updateServerItem == UpdateServerItem.Perform ? fw.Server.UseAutoCommands : netObj.AutoCommads;
                        netObj.AutoConnect = updateServerItem == UpdateServerItem.AutoConnect ? autoconnect : netObj.AutoConnect;
                        // The proxy item copies the whole proxy group. GlobalProxy is the inverse
                        // of the server's CustomProxy, which mirrors how UpdateServerFromNetwork
                        // sets CustomProxy.
                        if (updateServerItem == UpdateServerItem.Proxy)
                        {
                            netObj.GlobalProxy = !fw.Server.CustomProxy;
                            netObj.UseProxy = fw.Server.UseProxy;
                            netObj.ProxyHostname = fw.Server.ProxyHostname;
                            netObj.ProxyPort = fw.Server.ProxyPort;
                            netObj.ProxyUsername = fw.Server.ProxyUsername;
                            netObj.ProxyPassword = fw.Server.ProxyPassword;
                            netObj.ProxyProtocol = (int)fw.Server.ProxyProtocol;
                        }
                    }
                    else
                    {
                        // Update Details
                        netObj.Nick = fw.Server.Nick;
                        // The full update copies identity and login details from the live server
                        // but leaves its servers, proxy and alt nicks as saved.
                        netObj.Username = fw.Server.UserNick;
                        netObj.Fullname = fw.Server.RealName;
                        netObj.Password = fw.Server.Password;
                        netObj.LoginPassword = fw.Server.LoginPassword;
                        netObj.LoginUsername = fw.Server.LoginUsername;
                        // The flag can be turned on here but never off, so a full save keeps
                        // auto-connect that was enabled earlier.
                        netObj.AutoConnect = autoconnect || netObj.AutoConnect;
                        netObj.Encoding = fw.Server.Encoding.CodePage;
                        // Network values are one higher than the server's SslProtocol.
                        // UpdateServerFromNetwork subtracts one, so a stored 0 becomes -1 on the
                        // server.
                        netObj.SslProtocol = fw.Server.SslProtocol + 1;

                        // Update Channels
                        var channels = BuildChannels(fw);

                        // Currently open or included channels come from BuildChannels. Saved
                        // channels without auto-join that are not in that list are carried over.
                        // Saved auto-join channels that are no longer open are dropped.
                        foreach (var chan in netObj.Channels)
                        {
                            if (!chan.AutoJoin)
                            {
                                var found2 = false;
                                for (var i = 0; i < channels.Count; i++)
                                {
                                    if (Strings.Compare(channels[i].Name, chan.Name, true))
                                    {
                                        found2 = true;
                                        break;
                                    }
                                }
                                if (!found2) channels.Add(chan);
                            }
                        }
                        // The merged list replaces the saved one, and the auto-command flag is
                        // taken from the live server.
                        netObj.Channels = channels;
                        netObj.AutoCommads = fw.Server.UseAutoCommands;
                    }
                }
            }

            if (quickUpdate && !found)
            {
                // We didn't find the network from the label and we need a network to save.
                return false;
            }


            if (!found)
            {
                // Network doesn't exist create a new one.
                string netName = fw.Server.Network;
                // The name gets a numeric suffix until it is unique. For example, if "Net" and
                // "Net(1)" exist, the new network is "Net(2)".
                int i = 0;
                while (GetNetwork(SavedNetworks, netName) != null)
                {
                    i++;
                    netName = fw.Server.Network + "(" + i + ")";
                }

                // A new network has one server built from the live connection's host, port, SSL
                // and TLS state, plus the channels from BuildChannels.
                var netObj = new Network(netName);

                netObj.Nick = fw.Server.Nick;
                netObj.Username = fw.Server.UserNick;
                netObj.Fullname = fw.Server.RealName;
                netObj.Password = fw.Server.Password;
                netObj.LoginPassword = fw.Server.LoginPassword;
                netObj.LoginUsername = fw.Server.LoginUsername;
                netObj.AutoConnect = autoconnect;
                netObj.Encoding = fw.Server.Encoding.CodePage;
                netObj.AutoCommads = fw.Server.UseAutoCommands;
                netObj.ChannelDelay = fw.Server.DelayJoin;
                netObj.DelayBetweenJoins = fw.Server.DelayBetweenJoins;
                netObj.SslProtocol = fw.Server.SslProtocol + 1;

                var netSvr = new NetworkServer();
                netSvr.Hostname = fw.Server.HostTarget;
                netSvr.Ports = fw.Server.Port.ToString();
                netSvr.Ssl = fw.Server.IsUsingSsl;
                netSvr.Tls = fw.Server.IsUsingTls;
                netSvr.Password = fw.Server.PerServerPassword;
                netSvr.NetworkName = fw.Server.Network;
                netObj.Servers.Add(netSvr);
                netObj.Channels = BuildChannels(fw);

                // Add the alternate nicknames
                netObj.AltNicks.Add(fw.Server.PrefNick2);
                // Four alt nicks are seeded from PrefNick2 with zero to three underscores, the
                // same pattern UpdateServerFromNetwork uses when a network has none.
                netObj.AltNicks.Add(fw.Server.PrefNick2 + "_");
                netObj.AltNicks.Add(fw.Server.PrefNick2 + "__");
                netObj.AltNicks.Add(fw.Server.PrefNick2 + "___");

                SavedNetworks.Add(netObj);
                // The live server is labelled with the chosen name, so later quick updates from
                // this window find this network.
                fw.Server.NetworkLabel = netName;
            }

            // The confirmation message is shown only when the save reports success. The method
            // returns true even if the write failed, and quiet is passed through to ClientMessage.
            if (Files.SaveNetworkList(BuildNetworkList(SavedNetworks), MainForm.GetTopForm(Options.MainForm)))
                Scripting.ClientMessage(Language.ServerSettingsWasSaved, window, false, quiet);
            return true;
        }

        /// <summary>
        /// Rewrites the file from SavedNetworks as it is now.
        /// </summary>
        internal static void SaveServerHistory()
        {
            Files.SaveNetworkList(BuildNetworkList(SavedNetworks), MainForm.GetTopForm(Options.MainForm));
        }

        /// <summary>
        /// Returns the first network whose name matches through Strings.Compare with its true flag,
        /// or null. Unlike AddNetwork, it never adds to the list.
        /// </summary>
        internal static Network GetNetwork(List<Network> networks, string network)
        {
            for (int i = 0; i < networks.Count; i++)
            {
                if (Strings.Compare(networks[i].Name, network, true))
                    return networks[i];
            }
            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies a Network's settings onto a live server, replacing its nick list, server list and
        /// auto commands each time. The auto-join list is replaced only when channels is true.
        /// Connect passes true and UpdateNetworks false.
        /// </summary>
        private static void UpdateServerFromNetwork(ZensaLix.IRC.Core.Server server, Network network, bool channels)
        {
            // Update our nicks
            if (!server.IsConnected)
                server.PrefNick = network.Nick;

            // The second preferred nick is the first alt nick, or the main nick plus "_" when
            // there are none. For example, "bob" with no alt nicks gives "bob_".
            server.PrefNick2 = network.AltNicks.Count > 0 ? network.AltNicks[0] : network.Nick + "_";
            server.UserNick = network.Username;
            server.RealName = network.Fullname;
            server.UseNetworkLabel = network.NetworkLabel;
            server.Password = network.Password;
            server.LoginPassword = network.LoginPassword;
            server.LoginUsername = network.LoginUsername;
            // Encoding -1 or the default code page both select ServerOptions.DefaultEncoding. Any
            // other value is looked up with Encoding.GetEncoding. For example, 65001 gives UTF-8
            // unless that is already the default.
            server.Encoding = network.Encoding != ServerOptions.DefaultEncoding.CodePage && network.Encoding > -1 ?
                Encoding.GetEncoding(network.Encoding) : ServerOptions.DefaultEncoding;

            // Removes the +1 offset used in the network's stored value.
            server.SslProtocol = network.SslProtocol - 1;
            // The network stores "use global" flags. The server stores their inverse as Custom
            // flags, for both the client certificate and the proxy.
            server.CustomCert = !network.GlobalClientCert;
            server.ClientCertificate = network.Certificate;
            server.AcceptInvalidCert = network.AcceptInvalidCert;
            server.LoginMethod = network.LoginMethod;

            server.PrioritizeIpv6 = network.PrioritizeIpv6;
            server.Ipv4 = network.Ipv4;
            server.Ipv6 = network.Ipv6;
            server.CustomProxy = !network.GlobalProxy;
            server.UseProxy = network.UseProxy;
            server.ProxyHostname = network.ProxyHostname;
            server.ProxyUsername = network.ProxyUsername;
            server.ProxyPassword = network.ProxyPassword;
            server.ProxyPort = network.ProxyPort;
            server.ProxyProtocol = (IRC.Core.Proxy.ProxyType)network.ProxyProtocol;

            server.DelayJoin = network.ChannelDelay;
            server.DelayBetweenJoins = network.DelayBetweenJoins;

            server.UseRegainNick = network.RegainNick;
            server.Usermode = network.Usermode;
            server.BanType = network.BanType;
            server.UseGlobalQuitMessage = network.UseGlobalQuitMessage;
            server.QuitMessage = network.QuitMessage;
            server.UseEchoMessage = network.UseEchoMesage;
            server.UseSts = network.UseSts;
            server.UseSaslError = network.UseSaslError;
            server.UseServerTime = network.UseServerTime;
            server.UseTrackAway = network.TrackAwayStatus;

            // Copy Alt nick
            server.NickList.Clear();
            // The list starts with the server's current Nick, then adds the alt nicks in order,
            // skipping any already in the list, so no nick appears twice.
            server.NickList.Add(server.Nick);
            if (network.AltNicks.Count > 0)
            {
                for (int i = 0; i < network.AltNicks.Count; i++)
                {
                    if (!server.NickList.Contains(network.AltNicks[i]))
                        server.NickList.Add(network.AltNicks[i]);
                }
            }
            else
            {
                // With no alt nicks, the fallback is PrefNick2 followed by one, two and three more
                // underscores. For example, from "bob": bob_, bob__, bob___, bob____.
                server.NickList.Add(server.PrefNick2);
                server.NickList.Add(server.PrefNick2 + @"_");
                server.NickList.Add(server.PrefNick2 + @"__");
                server.NickList.Add(server.PrefNick2 + @"___");
            }

            // Copy servers
            server.Servers.Clear();
            for (int i = 0; i < network.Servers.Count; i++)
            {
                var server2 = new NetworkServer();
                server2.Description = network.Servers[i].Description;
                server2.Hostname = network.Servers[i].Hostname;
                server2.Ports = network.Servers[i].Ports;
                server2.Ssl = network.Servers[i].Ssl;
                server2.Tls = network.Servers[i].Tls;
                server2.Password = network.Servers[i].Password;
                server2.NetworkName = network.Servers[i].NetworkName;
                server.Servers.Add(server2);
            }

            // Copy auto join
            if (channels)
            {
                // Auto-join channels are copied as new objects, so edits on the server do not
                // change the saved Network.
                server.AutoChannels.Clear();
                for (int i = 0; i < network.Channels.Count; i++)
                {
                    var nc2 = network.Channels[i];
                    var chan = new NetworkChannel();
                    chan.AutoJoin = nc2.AutoJoin;
                    chan.Minimize = nc2.Minimize;
                    chan.Description = nc2.Description;
                    chan.Name = nc2.Name;
                    chan.Password = nc2.Password;
                    server.AutoChannels.Add(chan);
                }
            }

            // Copy commands
            server.AutoCommands.Clear();
            // Auto commands are always replaced, whether or not channels are copied.
            server.UseAutoCommands = network.AutoCommads;
            for (int i = 0; i < network.Commands.Count; i++)
            {
                server.AutoCommands.Add(network.Commands[i]);
            }
        }

        /// <summary>
        /// One saved network as held in SavedNetworks and the file. Field defaults apply to values
        /// that a shorter line in the file does not carry.
        /// </summary>
        internal sealed class Network
        {
            internal Network(string name)
            {
                Name = name;
            }

            internal string Name;
            internal string Nick;
            internal string Fullname;
            internal string Username;
            internal string Password;
            internal string LoginPassword;
            internal string LoginUsername;
            internal string Certificate;
            /// <summary>
            /// True means the global client certificate is used. UpdateServerFromNetwork turns it
            /// into the server's CustomCert as the inverse.
            /// </summary>
            internal bool GlobalClientCert = true;
            internal bool AcceptInvalidCert;
            /// <summary>
            /// -1 means no specific encoding, so the default encoding is used. Other values are
            /// code page numbers.
            /// </summary>
            internal int Encoding = -1;

            internal readonly List<string> AltNicks = new List<string>();
            internal readonly List<string> Commands = new List<string>();

            /// <summary>
            /// Servers[0] is the entry Connect uses to connect. The rest are copied to the server's
            /// list.
            /// </summary>
            internal List<NetworkServer> Servers = new List<NetworkServer>();
            internal List<NetworkChannel> Channels = new List<NetworkChannel>();

            internal bool AutoConnect;
            internal bool AutoJoinChannels = true;
            internal bool AutoCommads = true;
            internal LoginMethod LoginMethod;
            internal int ChannelDelay;
            internal int DelayBetweenJoins;

            internal bool GlobalProxy = true;
            internal int UseProxy;
            internal string ProxyHostname;
            internal string ProxyUsername;
            internal string ProxyPassword;
            /// <summary>
            /// Proxy protocol is stored as an integer and cast to the proxy type when copied to a
            /// server.
            /// </summary>
            internal int ProxyProtocol = 2;
            internal int ProxyPort = 1080;

            internal bool MinimizeServer;
            /// <summary>
            /// These flags and the Ipv4/Ipv6 fields are not written by BuildNetworkList, so they
            /// stay at these defaults after a reload.
            /// </summary>
            internal bool TriggerOnConnect = true;
            internal bool TriggerChannelList = true;
            internal bool Ipv6 = true;
            internal bool Ipv4 = true;
            internal bool PrioritizeIpv6;
            internal int SslProtocol;
            internal bool NetworkLabel;
            internal bool Favourite;
            internal int RegainNick;
            internal string Usermode;
            internal string BanType;
            internal bool UseGlobalQuitMessage = true;
            internal string QuitMessage;
            internal int UseEchoMesage;
            internal int UseSts;
            internal int UseSaslError;
            internal int UseServerTime;
            internal int TrackAwayStatus;
        }

        /// <summary>
        /// One server entry of a network. Setting Ports rebuilds PortRange at once, so the two
        /// always match.
        /// </summary>
        internal sealed class NetworkServer
        {
            internal bool Ssl;
            internal bool Tls;
            /// <summary>
            /// The hostname is stored with non-visible characters removed by
            /// Strings.TrimNonVisible.
            /// </summary>
            internal string Hostname
            {
                get { return hostname; }
                set { hostname = Strings.TrimNonVisible(value); }
            }

            internal string Password
            {
                get { return password; }
                set { password = value; }
            }

            internal string Ports
            {
                get { return ports; }
                set
                {
                    ports = value;
                    ParsePorts();
                }
            }

            /// <summary>
            /// Parses Ports into PortRange. An optional leading "+" or "*" (the SSL and TLS
            /// markers) is removed, then comma-separated single ports and "low-high" ranges are
            /// read. Ports outside 1 to 65534 and duplicates are skipped.
            /// </summary>
            private void ParsePorts()
            {
                PortRange.Clear();
                var splitpstr = Ports;
                // Only one marker character is removed. For example, "+6697,7000" is parsed as
                // "6697,7000".
                if (splitpstr.StartsWith("+", StringComparison.Ordinal) || splitpstr.StartsWith("*", StringComparison.Ordinal))
                    splitpstr = splitpstr.Substring(1);

                foreach (var plr in splitpstr.Split(','))
                {
                    var splitpr = plr.Split('-');
                    // Both ends must be numeric for a range. The ends may be in either order,
                    // because min and max swap them. For example, "7002-7000" adds 7000, 7001 and
                    // 7002.
                    if (splitpr.Length == 2 && Num.IsIntNumeric(splitpr[0]) && Num.IsIntNumeric(splitpr[1]))
                    {
                        var a1 = Num.ToInt(splitpr[0], ServerOptions.DefaultPortInt);
                        var b1 = Num.ToInt(splitpr[1], ServerOptions.DefaultPortInt);

                        // We want smaller value first
                        var temp = Math.Min(a1, b1);
                        // We want bigger value second
                        b1 = Math.Max(temp, b1);

                        for (int i = temp; i < b1 + 1; i++)
                        {
                            // 0 and 65535 are both excluded by this bound.
                            if (i > 0 && i < 65535 && !PortRange.Contains(i)) PortRange.Add(i);
                        }
                        continue;
                    }
                    // A part that is not a full range uses its first piece when numeric. For
                    // example, "6667-abc" still adds 6667.
                    if (Num.IsIntNumeric(splitpr[0]))
                    {
                        var p1 = Num.ToInt(splitpr[0], ServerOptions.DefaultPortInt);
                        if (p1 > 0 && p1 < 65535 && !PortRange.Contains(p1)) PortRange.Add(p1);
                    }
                }
                // When nothing parsed, one entry is added from the whole stripped string through
                // Num.ToInt, with ServerOptions.DefaultPortInt as its fallback. So PortRange is
                // never left empty.
                if (PortRange.Count == 0) PortRange.Add(Num.ToInt(splitpstr, ServerOptions.DefaultPortInt));
            }
            /// <summary>
            /// PortRange is readonly and only cleared and refilled by ParsePorts.
            /// </summary>
            internal readonly List<int> PortRange = new List<int>();
            internal string NetworkName = string.Empty;
            internal string Description = string.Empty;
            private string ports = string.Empty;
            private string hostname = string.Empty;
            private string password = string.Empty;
        }

        internal sealed class NetworkChannel
        {
            internal string Name;
            internal string Password;
            internal string Description;
            internal bool AutoJoin;
            internal bool Minimize;

        }

        /// <summary>
        /// Escapes backslashes first and then the '¦' separator, so a value is written as a single
        /// field. For example, "a¦b" becomes "a\¦b". Null or empty values give an empty string.
        /// </summary>
        private static string Escape(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Replace("\\", "\\\\").Replace("¦", "\\¦");
        }

        /// <summary>
        /// Reverses Escape: "\¦" becomes "¦" and then "\\" becomes "\". Null or empty input gives
        /// an empty string.
        /// </summary>
        private static string UnEscape(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Replace("\\¦", "¦").Replace("\\\\", "\\");
        }

        /// <summary>
        /// Builds the auto-join channel list for the window's server. It takes open channel windows
        /// of that server that are not excluded, then the manually included channels for its
        /// network that are not already listed. Every result has AutoJoin set.
        /// </summary>
        private static List<NetworkChannel> BuildChannels(FormWindow fw)
        {
            var result = new List<NetworkChannel>();
            var current = fw;

            // Add windows that have been rejoined
            foreach (var window in WindowControl.Windows)
            {
                // Server objects are compared by reference, so only channel windows attached to
                // this exact connection are taken.
                if (window.WindowType == WindowType.Channel && window.Server == current.Server)
                {
                    // The key is "network¦channel" in lower case. The same key is used to check
                    // exclusion, the minimized window state and the stored channel password.
                    var key = current.Server.Network.ToLower() + "¦" + window.WindowName.ToLower();
                    if (!ServerOptions.ExcludeChannels.Contains(key))
                    {
                        var nc = new NetworkChannel();
                        nc.Name = window.WindowName;
                        nc.AutoJoin = true;
                        nc.Minimize = Options.WindowState.ContainsKey(key) &&
                            Options.WindowState[key] == FormWindowState.Minimized;
                        nc.Password = Options.ChannelPasswords.ContainsKey(key)
                            ? Options.ChannelPasswords[key]
                            : string.Empty;
                        result.Add(nc);
                    }
                }
            }

            // Add channels that have been manually added
            for (int i = 0; i < ServerOptions.IncludeChannels.Count; i++)
            {
                // Include entries are "network¦channel". Only entries that split into exactly two
                // parts and whose network matches the server's network are used.
                var chan = ServerOptions.IncludeChannels[i].Split('¦');
                if (chan.Length == 2 && Strings.Compare(chan[0], current.Server.Network, true))
                {
                    var found = false;
                    // Channels already taken from open windows are skipped, so each channel is
                    // listed once.
                    for (int j = 0; j < result.Count; j++)
                    {
                        if (Strings.Compare(result[j].Name, chan[1], true))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // For included channels, window state and password are looked up with the
                        // entry exactly as stored, not a lower-cased key.
                        var key = ServerOptions.IncludeChannels[i];
                        var nc = new NetworkChannel();
                        nc.Name = chan[1];
                        nc.AutoJoin = true;
                        nc.Minimize = Options.WindowState.ContainsKey(key) &&
                            Options.WindowState[key] == FormWindowState.Minimized;
                        nc.Password = Options.ChannelPasswords.ContainsKey(key)
                            ? Options.ChannelPasswords[key]
                            : string.Empty;
                        result.Add(nc);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds a new network to the list of networks if it doesn't exist
        /// </summary>
        /// <param name="networks"></param>
        /// <param name="networkName"></param>
        /// <returns></returns>
        private static Network AddNetwork(IList<Network> networks, string networkName)
        {
            // Names are matched through Strings.Compare with its true flag. A match returns the
            // existing object unchanged, so a caller sees every earlier field and list entry for
            // that name.
            for (int i = 0; i < networks.Count; i++)
            {
                if (Strings.Compare(networks[i].Name, networkName, true))
                {
                    return networks[i];
                }
            }
            // A new network has only its name set. Everything else keeps the Network field
            // defaults until the caller fills it in. The method never returns null.
            var net = new Network(networkName);
            networks.Add(net);
            return net;
        }

        #endregion
    }
}
