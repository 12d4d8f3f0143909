/*
 * Reads and rewrites servers.ini, a file of key=value lines. In it, "network=" lines head groups,
 * "server=" lines hold fourteen '¦'-separated fields and "history=" lines record past entries.
 * CheckServerList fills the quick-connect list, the history list and the autoconnect flags.
 * LoadServers turns each autoconnect server line into a connection through the main form.
 * SaveQuickServer, ResetAutoConnect and SaveServerHistory each read the whole file, copy or
 * rebuild its lines in a StringBuilder and pass the text to Files.SaveServerList. New or changed
 * server lines are built by InsertServer, whose field order every reader indexes into. When
 * ServerOptions.UseNewServerlist is set, those three writers hand the work to Networks and return
 * straight after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.Options
{
    #region Static Entry

    /// <summary>
    /// Class to hold struct of the Autojoin (Options) server settings
    /// </summary>
    internal static class Servers
    {
        /// <summary>
        /// Path of the server list inside the configuration folder; every method here reads it with
        /// Files.ReadFile before using or rebuilding its content.
        /// </summary>
        internal static readonly string ServerFile = Files.Combine(Program.ConfDir, "servers.ini");

        /// <summary>
        /// Checks the server file is good to use
        /// </summary>
        internal static void CheckServerList()
        {
            // History is cleared first, so a missing file leaves it empty and a repeated call does
            // not add the same entries twice. QuickServers and the autoconnect flags are not
            // cleared, so they only gain entries or get switched on.
            Options.ServerHistory.Clear();
            if (!File.Exists(ServerFile))
            {
                return;
            }
            // Server File should be ok to load so read all the data
            List<string> data = Files.ReadFile(ServerFile);
            // Parse the data into our Dictionary
            for (int i = 0; i < data.Count; i++)
            {
                // Splitting on every '=' means a line whose value holds another '=' gives more
                // than two parts and is skipped by the check below; LoadServers and the writers
                // split at the first '=' only.
                string[] splitData = data[i].Split('=');
                if (splitData.Length != 2)
                {
                    continue;
                }
                // Keys are matched by prefix, so any key beginning with "autoshowlist", "server"
                // or "history" takes that branch. The option is only ever switched on here; a
                // value other than "true" leaves it as it was.
                if (splitData[0].StartsWith("autoshowlist", StringComparison.OrdinalIgnoreCase))
                {
                    if (Strings.Compare(splitData[1], "true", true))
                    {
                        Options.AutoOpenServerList = true;
                    }
                }
                else if (splitData[0].StartsWith("server", StringComparison.OrdinalIgnoreCase))
                {
                    // Fields follow the InsertServer order: 0 network, 1 label, 2 nick, 3
                    // alternate nick, 4 usernick, 5 real name, 6 host, 7 port, 8 autoconnect, 9
                    // channels, 10 commands, 11 password, 12 encoding, 13 ssl. At least nine
                    // fields are needed because host (6) and autoconnect (8) are read.
                    string[] dString = splitData[1].Split('¦');
                    if (dString.Length <= 8)
                    {
                        continue;
                    }

                    if (!Options.QuickServers.Contains(dString[6]))
                    {
                        Options.QuickServers.Add(dString[6]);
                    }

                    // BlockAutoConnect overrides the file: while it is set, no server line can
                    // turn AutoConnect on.
                    if (Strings.Compare(dString[8], "true", true) && !Options.BlockAutoConnect)
                    {
                        Options.AutoConnect = true;
                    }
                }
                else if (splitData[0].StartsWith("history", StringComparison.OrdinalIgnoreCase))
                {
                    // Add the servers to the history log and send them to the quick connect menu
                    string[] historyString = splitData[1].Trim().Split('¦');
                    // The first '¦' field of each history entry goes into the quick-connect list
                    // beside the configured hosts.
                    if (!Options.QuickServers.Contains(historyString[0]))
                    {
                        Options.QuickServers.Add(historyString[0].Trim());
                    }

                    // The whole trimmed value, all fields included, is stored so SaveServerHistory
                    // can write it back as a history= line.
                    Options.ServerHistory.Add(splitData[1].Trim());
                }
            }
        }

        /// <summary>
        /// Adds one Server to servers for each "server" line whose autoconnect field (8) is
        /// "true". Other entries are not loaded.
        /// </summary>
        internal static void LoadServers(List<Server> servers)
        {
            // Reused for the key and value of every line; only the first '=' separates them, so an
            // '=' inside the value is kept.
            string[] values = new string[2];

            if (!File.Exists(ServerFile))
            {
                return;
            }

            List<string> data = Files.ReadFile(ServerFile);

            for (int i = 0; i < data.Count; i++)
            {
                int pos = data[i].IndexOf("=", StringComparison.Ordinal);

                if (pos <= -1)
                {
                    continue;
                }
                values[0] = data[i].Substring(0, pos);
                pos++;
                values[1] = data[i].Substring(pos, data[i].Length-pos);

                if (!values[0].StartsWith("server", StringComparison.OrdinalIgnoreCase))
                {
                    // Non-server keys are only checked for autoshowlist, which again can only turn
                    // the option on; history, network and other lines are skipped.
                    if (values[0].StartsWith("autoshowlist", StringComparison.OrdinalIgnoreCase) && Strings.Compare(values[1], "true", true))
                    {
                        Options.AutoOpenServerList = true;
                    }
                    continue;
                }
                string[] dString = values[1].Split('¦');
                // At least ten fields (up to channels at 9) are required and the autoconnect field
                // must match "true"; other server lines are not connected here.
                if (dString.Length <= 9 || !Strings.Compare(dString[8], "true", true))
                {
                    continue;
                }
                // The port comes from field 7, with ServerOptions.DefaultPortInt handed to
                // Num.ToInt as the fallback.
                int port = Num.ToInt(dString[7], ServerOptions.DefaultPortInt);
                List<string> channels = new List<string>();
                List<string> commands = new List<string>();

                // Commands are separated by '£'. A line with only ten fields has no commands
                // field, and string.Empty.Split yields one empty string, so commands then holds a
                // single empty entry.
                string[] parts = (dString.Length > 10 ? dString[10] : string.Empty).Split('£');
                for (int j = 0; j < parts.Length; j++)
                {
                    commands.Add(parts[j]);
                }

                // Channels come from field 9 as written by BuildChannels: "#a k,#b" gives "#a k"
                // and "#b" after trimming, so an entry may carry a channel password after a space.
                parts = dString[9].Split(',');
                for (int k = 0; k < parts.Length; k++)
                {
                    channels.Add(parts[k].Trim());
                }

                // Optional trailing fields: 12 is the code page, using the default encoding's code
                // page when the field is missing; 13 turns SSL on only when present and matching
                // "true".
                int encoding = dString.Length > 12 ? Num.ToInt(dString[12], ServerOptions.DefaultEncoding.CodePage) : ServerOptions.DefaultEncoding.CodePage;
                bool ssl = dString.Length > 13 && Strings.Compare(dString[13], "true", true);
                Networks.NetworkServer connectTo = new Networks.NetworkServer();
                // The host is lowercased and trimmed and becomes the only entry in the server list
                // passed on, with Tls set to false.
                connectTo.Hostname = dString[6].ToLower().Trim();
                connectTo.Ports = port.ToString();
                connectTo.Ssl = ssl;
                connectTo.Tls = false;

                List<Networks.NetworkServer> ccList = new List<Networks.NetworkServer>();
                ccList.Add(connectTo);
                // Fields 2 to 5 supply the nicks, usernick and real name, and field 11 the
                // password; the unparsed line itself is passed as well. Each ConnectWrap result is
                // added to the caller's list in file order.
                servers.Add(Options.MainForm.ConnectWrap(string.Empty, dString[2], dString[3], dString[4], dString[5], dString.Length > 11 ? dString[11] : string.Empty, ccList, commands,
                    channels, false, 
                    encoding, data[i], false, false, string.Empty));
            }

            // Runs whenever the file was read, even if no server line was connected, so the file
            // is rewritten with the current history.
            SaveServerHistory();
        }


        /// <summary>
        /// Rewrites servers.ini keeping each key=value line except those keyed "history", then
        /// appends Options.ServerHistory, so the history in memory replaces the history in the
        /// file. Lines without '=' are dropped. Example: "network=N", a server line, "history=old"
        /// and a blank line become "network=N", the server line, and one history= line per
        /// ServerHistory entry.
        /// </summary>
        internal static void SaveServerHistory()
        {
            if (ServerOptions.UseNewServerlist)
            {
                Networks.SaveServerHistory();
                return;
            }

            StringBuilder builder = new StringBuilder();

            // With no file, only the history lines are written.
            if (File.Exists(ServerFile))
            {
                string[] values = new string[2];
                List<string> data = Files.ReadFile(ServerFile);
                for (int i = 0; i < data.Count; i++)
                {
                    int pos = data[i].IndexOf("=", StringComparison.Ordinal);
                    if (pos > -1)
                    {
                        values[0] = data[i].Substring(0, pos);
                        pos++;
                        values[1] = data[i].Substring(pos, data[i].Length-pos);
                        if (!Strings.Compare(values[0], "history", true))
                        {
                            builder.Append(data[i]);
                            builder.Append(Environment.NewLine);
                        }
                    }
                }
            }

            // Each entry is written exactly as stored, its '¦' fields untouched.
            for (int i = 0; i < Options.ServerHistory.Count; i++)
            {
                builder.Append("history=");
                builder.Append(Options.ServerHistory[i]);
                builder.Append(Environment.NewLine);
            }
            
            // Save the serverlist
            Files.SaveServerList(builder.ToString());
        }


        /// <summary>
        /// Saves the settings of the server behind the named window. With updateServerItem left at
        /// its default, the whole line is rebuilt from the live Server. Otherwise only the field it
        /// names is replaced and every other stored field is kept. Returns false when there is no
        /// window or server, or when an update finds no file or no matching line. Returns true
        /// after saving an existing file.
        /// </summary>
        internal static bool SaveQuickServer(string window, bool autoconnect, bool quiet, UpdateServerItem updateServerItem)
        {
            if (ServerOptions.UseNewServerlist)
            {
                return Networks.SaveQuickNetwork(window, autoconnect, quiet, updateServerItem);
            }

            if (string.IsNullOrEmpty(window))
            {
                return false;
            }

            FormWindow formWindow = WindowControl.GetFormWindow(window);
            if (formWindow == null || formWindow.Server == null)
            {
                Scripting.ClientMessage(Language.ERRORCouldNotSaveServerSettings, window, false, false);
                return false;
            }

            bool hasFile = File.Exists(ServerFile);
            // Any value other than the enum's default selects update mode.
            bool updating = (updateServerItem != default(UpdateServerItem));

            // An update needs an existing line to change, so with no file nothing is written.
            if (!hasFile && updating)
            {
                return false;
            }

            if (hasFile)
            {
                string[] values = new string[2];
                // done marks that this server's line has been written, so later lines for it are
                // copied unchanged. isInFile marks that a network= line for this server's network
                // was seen; it stays set for the rest of the file.
                bool done = false, isInFile = false;

                StringBuilder builder = new StringBuilder();

                List<string> data = Files.ReadFile(ServerFile);
                for (int i = 0; i < data.Count; i++)
                {
                    int pos = data[i].IndexOf("=", StringComparison.Ordinal);
                    // Lines without '=' are kept verbatim, so blank lines and other text survive
                    // the rewrite.
                    if (pos <= -1)
                    {
                        builder.Append(data[i]);
                        builder.Append(Environment.NewLine);
                        continue;
                    }
                    values[0] = data[i].Substring(0, pos);
                    pos++;
                    values[1] = data[i].Substring(pos, data[i].Length-pos);

                    if (Strings.Compare(values[0], "network", true) && Strings.Compare(values[1], formWindow.Server.Network, true))
                    {
                        builder.Append(data[i]);
                        builder.Append(Environment.NewLine);
                        isInFile = true;
                        continue;
                    }

                    // First match: the whole line equals the text held in the server's
                    // ConnectString. This is tried on every line, not only under the network
                    // header.
                    if (!done && Strings.Compare(data[i], formWindow.Server.ConnectString, true))
                    {
                        string[] serverStringData = values[1].Split('¦');

                        if (serverStringData.Length > 9)
                        {
                            done = true;
                            // In update mode only the field named by updateServerItem takes the
                            // live value. For example, UpdateServerItem.Nick puts PrefNick into
                            // field 2 and copies the rest, filling missing trailing fields with
                            // empty strings and ssl with "False".
                            if (updating)
                            {
                                string serverString = InsertServer(serverStringData[0], serverStringData[1],
                                    updateServerItem == UpdateServerItem.Nick ? formWindow.Server.PrefNick : serverStringData[2],
                                    updateServerItem == UpdateServerItem.AltNick ? formWindow.Server.PrefNick2 : serverStringData[3],
                                    updateServerItem == UpdateServerItem.Usernick ? formWindow.Server.UserNick : serverStringData[4],
                                    updateServerItem == UpdateServerItem.RealName ? formWindow.Server.RealName : serverStringData[5],
                                    serverStringData[6], serverStringData[7],
                                    updateServerItem == UpdateServerItem.AutoConnect ? autoconnect.ToString() : serverStringData[8],
                                    serverStringData[9], serverStringData.Length > 10 ? serverStringData[10] : string.Empty,
                                    serverStringData.Length > 11 ? serverStringData[11] : string.Empty,
                                    updateServerItem == UpdateServerItem.Encoding ? formWindow.Server.Encoding.CodePage.ToString() : (serverStringData.Length > 12 ? serverStringData[12] : string.Empty),
                                    serverStringData.Length > 13 ? serverStringData[13] : "False");

                                // ConnectString takes the new line so the next save finds it
                                // through the comparison above.
                                formWindow.Server.ConnectString = serverString;

                                builder.Append(serverString);
                                builder.Append(Environment.NewLine);
                            }
                            else
                            {
                                // Full save: nicks, real name, host, port, channels, password,
                                // encoding and SSL come from the live Server, while network, label
                                // and commands are kept. Autoconnect becomes "True" when requested
                                // and otherwise keeps its stored value, so a false argument never
                                // clears it.
                                string serverString = InsertServer(serverStringData[0], serverStringData[1], formWindow.Server.PrefNick, formWindow.Server.PrefNick2,
                                    formWindow.Server.UserNick, formWindow.Server.RealName, formWindow.Server.Host, formWindow.Server.HostPort.ToString(),
                                    autoconnect ? "True" : serverStringData[8], BuildChannels(formWindow), serverStringData.Length > 10 ? serverStringData[10] : string.Empty,
                                    formWindow.Server.Password, formWindow.Server.Encoding.CodePage.ToString(), formWindow.Server.IsUsingSsl.ToString());
                                formWindow.Server.ConnectString = serverString;

                                builder.Append(serverString);
                                builder.Append(Environment.NewLine);
                            }
                        }
                        continue;
                    }

                    // Second match, used while ConnectString has not matched: a server line whose
                    // host field (6) equals Server.Host. It only applies once a matching network
                    // header has appeared earlier in the file.
                    if (!done && isInFile && Strings.Compare(values[0], "server", true))
                    {
                        string[] serverStringData = values[1].Split('¦');
                        if (serverStringData.Length > 9)
                        {
                            if (Strings.Compare(serverStringData[6], formWindow.Server.Host, true))
                            {
                                if (updating)
                                {
                                    done = true;
                                    // Same field-by-field update as above, except that the
                                    // encoding field is always rewritten with the current code
                                    // page.
                                    string serverString = InsertServer(serverStringData[0], serverStringData[1],
                                        updateServerItem == UpdateServerItem.Nick ? formWindow.Server.PrefNick : serverStringData[2],
                                        updateServerItem == UpdateServerItem.AltNick ? formWindow.Server.PrefNick2 : serverStringData[3],
                                        updateServerItem == UpdateServerItem.Usernick ? formWindow.Server.UserNick : serverStringData[4],
                                        updateServerItem == UpdateServerItem.RealName ? formWindow.Server.RealName : serverStringData[5],
                                        serverStringData[6], serverStringData[7],
                                        updateServerItem == UpdateServerItem.AutoConnect ? autoconnect.ToString() : serverStringData[8],
                                        serverStringData[9], serverStringData.Length > 10 ? serverStringData[10] : string.Empty,
                                        serverStringData.Length > 11 ? serverStringData[11] : string.Empty,
                                        formWindow.Server.Encoding.CodePage.ToString(),
                                        serverStringData.Length > 13 ? serverStringData[13] : "False");

                                    formWindow.Server.ConnectString = serverString;

                                    builder.Append(serverString);
                                    builder.Append(Environment.NewLine);
                                }
                                else
                                {
                                    done = true;
                                    // Full save here also replaces the network field with
                                    // Server.Network, keeping only the label (1) and commands (10)
                                    // from the stored line.
                                    string serverString = InsertServer(formWindow.Server.Network, serverStringData[1], formWindow.Server.PrefNick,
                                        formWindow.Server.PrefNick2,
                                        formWindow.Server.UserNick, formWindow.Server.RealName, formWindow.Server.Host,
                                        formWindow.Server.HostPort.ToString(),
                                        autoconnect ? "True" : serverStringData[8], BuildChannels(formWindow), serverStringData.Length > 10 ? serverStringData[10] : string.Empty,
                                        formWindow.Server.Password, formWindow.Server.Encoding.CodePage.ToString(),
                                        formWindow.Server.IsUsingSsl.ToString());
                                    formWindow.Server.ConnectString = serverString;

                                    builder.Append(serverString);
                                    builder.Append(Environment.NewLine);
                                }
                            }
                            else
                            {
                                // Server lines for other hosts are copied unchanged.
                                builder.Append(data[i]);
                                builder.Append(Environment.NewLine);
                            }
                        }
                        continue;
                    }

                    builder.Append(data[i]);
                    builder.Append(Environment.NewLine);
                }

                // An update that found no line returns before saving, so the file keeps its old
                // content.
                if (updating && !done)
                {
                    return false;
                }

                // With no header for this network in the file, one is appended at the end and
                // followed by the new server line below.
                if (!isInFile)
                {
                    builder.Append("network=");
                    builder.Append(formWindow.Server.Network);
                    builder.Append(Environment.NewLine);
                }

                if (!done)
                {

                    // New entry: the host doubles as the label (field 1), commands are empty and
                    // autoconnect follows the argument.
                    string serverString = InsertServer(formWindow.Server.Network, formWindow.Server.Host,
                        formWindow.Server.PrefNick, formWindow.Server.PrefNick2, formWindow.Server.UserNick, formWindow.Server.RealName,
                        formWindow.Server.Host, formWindow.Server.HostPort.ToString(), autoconnect ? "True" : "False",
                        BuildChannels(formWindow), string.Empty, formWindow.Server.Password, formWindow.Server.Encoding.CodePage.ToString(),
                        formWindow.Server.IsUsingSsl.ToString());
                    builder.Append(serverString);
                    builder.Append(Environment.NewLine);
                }

                // Save the serverlist
                Files.SaveServerList(builder.ToString());
                // The confirmation goes to the window through ClientMessage, with quiet passed
                // along.
                Scripting.ClientMessage(Language.ServerSettingsWasSaved, window, false, quiet);

                return true;
            }

            // no file but we are saving a server
            StringBuilder bis = new StringBuilder();

            // With no file yet, it is written with just this network's header and one server line.
            // That line is built like the new entry above, but with autoconnect written as "True".
            bis.Append("network=");
            bis.Append(formWindow.Server.Network);
            bis.Append(Environment.NewLine);

            string serverLine = InsertServer(formWindow.Server.Network, formWindow.Server.Host, formWindow.Server.PrefNick, formWindow.Server.PrefNick2,
                    formWindow.Server.UserNick, formWindow.Server.RealName, formWindow.Server.Host, formWindow.Server.HostPort.ToString(),
                    "True", BuildChannels(formWindow), string.Empty,
                    formWindow.Server.Password, formWindow.Server.Encoding.CodePage.ToString(),
                    formWindow.Server.IsUsingSsl.ToString());

            bis.Append(serverLine);
            bis.Append(Environment.NewLine);

            Files.SaveServerList(bis.ToString());
            Scripting.ClientMessage(Language.ServerSettingsWasSaved, window, false, quiet);
            return false;
        }


        /// <summary>
        /// Rewrites servers.ini with field 8 of every server line set to "False", so neither
        /// LoadServers nor CheckServerList finds an autoconnect server on the next read. Lines
        /// without '=' are dropped; network and other lines are copied.
        /// </summary>
        internal static void ResetAutoConnect()
        {
            if (ServerOptions.UseNewServerlist)
            {
                Networks.ResetAutoConnect();
                return;
            }

            if (!File.Exists(ServerFile))
            {
                return;
            }

            string[] values = new string[2];

            StringBuilder builder = new StringBuilder();

            List<string> data = Files.ReadFile(ServerFile);
            for (int i = 0; i < data.Count; i++)
            {
                int pos = data[i].IndexOf("=", StringComparison.Ordinal);
                if (pos <= -1)
                {
                    continue;
                }
                values[0] = data[i].Substring(0, pos);
                pos++;
                values[1] = data[i].Substring(pos, data[i].Length-pos);

                if (Strings.Compare(values[0], "network", true))
                {
                    builder.Append(data[i]);
                    builder.Append(Environment.NewLine);
                    continue;
                }

                if (Strings.Compare(values[0], "server", true))
                {
                    string[] dString = values[1].Split('¦');
                    if (dString.Length > 9)
                    {
                        // The line is rebuilt through InsertServer, so a stored line of ten to
                        // thirteen fields comes back with all fourteen: missing commands, password
                        // and encoding become empty and ssl becomes "False".
                        string serverString = InsertServer(dString[0], dString[1], dString[2],
                            dString[3], dString[4], dString[5], dString[6], dString[7], "False",
                            dString[9], dString.Length > 10 ? dString[10] : string.Empty, dString.Length > 11 ? dString[11] : string.Empty,
                            dString.Length > 12 ? dString[12] : string.Empty,
                            dString.Length > 13 ? dString[13] : "False");

                        builder.Append(serverString);
                        builder.Append(Environment.NewLine);
                    }
                    continue;
                }
                builder.Append(data[i]);
                builder.Append(Environment.NewLine);
            }

            // Save the serverlist
            Files.SaveServerList(builder.ToString());
        }


        /// <summary>
        /// Insert a Server into the save format string
        /// </summary>
        /// <returns>String representation of a Server</returns>
        static string InsertServer(string network, string serverLabel, string nick, string alternate, string usernick,
            string realname, string serverhost, string serverport, string autoconnect, string autochannels,
            string autocommands, string password, string encoding, string ssl)
        {
            // Placeholder {1} is the '¦' separator placed between every pair of fields. With
            // network "N" and label "L" the line starts "server=N¦L¦", and the remaining arguments
            // fill fields 2 to 13 in parameter order.
            return string.Format("server={0}{1}{2}{1}{3}{1}{4}{1}{5}{1}{6}{1}{7}{1}{8}{1}{9}{1}{10}{1}{11}{1}{12}{1}{13}{1}{14}",
                network, '¦',
                serverLabel, nick, alternate, usernick, realname, serverhost,
                serverport, autoconnect, autochannels, autocommands, password,
                encoding, ssl);
        }


        /// <summary>
        /// Builds the autojoin channel field (9) from this server's open channel windows that are
        /// not in ServerOptions.ExcludeChannels, each with its saved password after a space. Then
        /// ServerOptions.IncludeChannels entries for this network that are not yet listed are
        /// added, all joined with ','. Example: open #a with password k and #b, plus include entry
        /// "Net¦#c", give "#a k,#b,#c".
        /// </summary>
        static string BuildChannels(FormWindow formWindow)
        {
            CsList channelListString = new CsList();

            foreach (FormWindow window in WindowControl.Windows)
            {
                if (window.WindowType == WindowType.Channel && window.Server == formWindow.Server)
                {
                    // Exclusions and passwords are keyed as lowercase "network¦channel", e.g.
                    // "net¦#a".
                    string network = formWindow.Server.Network.ToLower() + "¦" + window.WindowName.ToLower();
                    if (!ServerOptions.ExcludeChannels.Contains(network))
                    {
                        if (Options.ChannelPasswords.ContainsKey(network))
                        {
                            channelListString.Add(window.WindowName + " " + Options.ChannelPasswords[network]);
                        }
                        else
                        {
                            channelListString.Add(window.WindowName);
                        }
                    }
                }
            }

            for (int i = 0; i < ServerOptions.IncludeChannels.Count; i++)
            {
                // Include entries are "network¦channel" pairs; entries without exactly one '¦', or
                // for another network, are ignored.
                string[] tmp = ServerOptions.IncludeChannels[i].Split('¦');
                if (tmp.Length == 2 && Strings.Compare(tmp[0], formWindow.Server.Network, true) && !channelListString.Contains(tmp[1]))
                {
                    channelListString.Add(tmp[1]);
                }
            }
            return string.Join(",", channelListString.ToArray());
        }

    }

    #endregion
}
