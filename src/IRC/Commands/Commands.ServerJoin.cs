/*
 * Runs the client's commands for connecting to servers and for moving in and out of channels. The
 * server command reads a token list full of flags into local connection settings. If a saved
 * network matches the host, it applies only the settings that were given explicitly and connects
 * that network. Otherwise it builds a server list, either from a default network or from the host
 * and ports, and passes every setting to the main form's ConnectWrap. Part and PartAll send PART
 * lines when connected and close channel windows when offline. Join normalizes channel names,
 * records keys and window states in shared option dictionaries, and hands the channels to
 * SplitJoin, which packs them into JOIN lines that fit the server's line length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Proxy;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Commands
{
    internal static partial class Commands
    {
        #region Server

        /// <summary>
        /// param[0] is the command word itself, so a length of 1 means no arguments were given.
        /// With no arguments, the current server is restarted: it is disconnected first if it is
        /// connected or connecting, then Connect is called. When there is no current server,
        /// nothing happens.
        /// </summary>
        internal static void Server(string[] param, Server server)
        {
            if (param.Length <= 1)
            {
                if (server != null && (server.IsConnected || server.IsConnecting))
                    Options.Options.MainForm.IrcCore.Disconnect(server.Name, true, Options.Options.GetQuitMessage(server));
                if (server != null)
                    server.Connect();
                return;
            }

            // The parsed options collect in the locals below. Later code applies them in one of
            // two ways: onto a matching saved network, or as direct arguments to ConnectWrap.
            string connectHost = string.Empty;
            string connectPorts = string.Empty;
            string connectPassword = string.Empty;
            string loginPassword = string.Empty;
            // The single numeric port is only parsed when connectPorts holds a plain number.
            // connectPorts itself may also hold a list, a range or a prefix.
            var connectPort = ServerOptions.DefaultPortInt;
            var connectEncoding = ServerOptions.DefaultEncoding.CodePage;
            var loginMethod = LoginMethod.Pass;
            // Identity fields start from the QuickConnect values and are overwritten by flags. The
            // set* booleans record which values were typed explicitly, and they matter only when a
            // saved network is matched.
            var connectUser = QuickConnect.UserNick;
            var connectNick = QuickConnect.Nick;
            var connectAltNick = QuickConnect.AlternateNick;
            var connectReal = QuickConnect.RealName;
            var connectCertificate = string.Empty;
            bool setNick = false;
            bool setAltNick = false;
            bool setRealname = false;
            bool setUser = false;
            bool setPass = false;
            // connectEncodingDefined and connectLoginDefined serve the same purpose for encoding
            // and login. They let a saved network keep its own values unless a flag was actually
            // given.
            bool connectEncodingDefined = false;
            bool setCert = false;
            bool connectLoginDefined = false;
            bool prioritizeIpv6 = false;
            bool useProxy = false;
            var proxyType = ProxyType.None;
            string proxyHost = string.Empty;
            string proxyUsername = string.Empty;
            string proxyPassword = string.Empty;
            var proxyPort = 1080;
            bool connectNewWindow = false;
            bool connectSsl = false;
            bool connectIgnoreInvalidSslCert = false;
            bool connectNow = true;
            var channels = new List<string>();
            bool minimizeServer = false;
            // A value of -1 means no -forcessl was given. Both branches below test for it, and the
            // saved-network branch stores sslVersion + 1.
            int sslVersion = -1;
            // These four flags start true and can only be switched off by flags. The saved-network
            // branch therefore only ever turns the matching settings off, never on.
            bool autoJoinChannels = true;
            bool triggerOnConnect = true;
            bool autoCommands = true;
            bool triggerChannelList = true;
            bool minimizeChannels = false;
            bool useIpv4 = false;
            bool useIpv6 = false;
            string certType = string.Empty;

            // Parsing starts at index 1 to skip the command word. Cases that take values advance x
            // themselves, so the loop's own x++ lands on the next unread token.
            for (int x = 1; x < param.Length; x++)
            {
                string curParam = param[x];
                switch (curParam)
                {
                    // -s is accepted and ignored, so it is neither treated as a host nor passed to
                    // the combined-switch handling.
                    case "-s":
                        continue;
                    case "-f":
                        triggerChannelList = false;
                        continue;
                    case "-c":
                        triggerOnConnect = false;
                        continue;
                    case "-o":
                        autoJoinChannels = false;
                        continue;
                    // The form is -x type host port user password. Each value is optional, and
                    // reading stops at the first token that starts with "-". For example, "-x h
                    // host 3128" gives Http with port 3128 and an empty user and password.
                    case "-x":
                        {
                            if (x + 1 >= param.Length || param[x + 1].StartsWith("-", StringComparison.Ordinal))
                                continue;
                            // useProxy is set as soon as a type token is present, even when that
                            // token is not recognized. In that case the proxy type stays None, and
                            // the saved-network branch then stores UseProxy as 0.
                            useProxy = true;
                            x++;
                            switch (param[x])
                            {
                                case "4":
                                    proxyType = ProxyType.Socks4;
                                    break;
                                case "5":
                                    proxyType = ProxyType.Socks5;
                                    break;
                                case "h":
                                    proxyType = ProxyType.Http;
                                    break;
                                default:
                                    proxyType = ProxyType.None;
                                    break;
                            }
                            if (x + 1 >= param.Length || param[x + 1].StartsWith("-", StringComparison.Ordinal))
                                continue;
                            x++;
                            proxyHost = param[x];
                            if (x + 1 >= param.Length || param[x + 1].StartsWith("-", StringComparison.Ordinal))
                                continue;
                            x++;
                            // 1080 is passed to Num.ToInt as the fallback for this port token. It
                            // matches the initial proxyPort value, so an unreadable port leaves
                            // the same default.
                            proxyPort = Num.ToInt(param[x], 1080);
                            if (x + 1 >= param.Length || param[x + 1].StartsWith("-", StringComparison.Ordinal))
                                continue;
                            x++;
                            proxyUsername = param[x];
                            if (x + 1 >= param.Length || param[x + 1].StartsWith("-", StringComparison.Ordinal))
                                continue;
                            x++;
                            proxyPassword = param[x];
                            continue;
                        }
                    case "-g":
                        prioritizeIpv6 = true;
                        continue;
                    // The token after -l is taken as the login method whatever it starts with.
                    // Method names are matched case-insensitively.
                    case "-l":
                        {
                            if (x + 1 >= param.Length)
                                continue;
                            x++;
                            switch (param[x].ToLowerInvariant())
                            {
                                case "pass":
                                    loginMethod = LoginMethod.Pass;
                                    break;
                                case "sasl":
                                    loginMethod = LoginMethod.Sasl;
                                    break;
                                case "external":
                                    loginMethod = LoginMethod.External;
                                    break;
                                case "msg":
                                    loginMethod = LoginMethod.MsgNickserv;
                                    break;
                                case "nickserv":
                                    loginMethod = LoginMethod.Nickserv;
                                    break;
                                case "auth":
                                    loginMethod = LoginMethod.Auth;
                                    break;
                                case "scram":
                                    loginMethod = LoginMethod.Scram;
                                    break;
                                default:
                                    // Any other word goes through Num.ToInt with a fallback of 0
                                    // and is then cast straight to LoginMethod. A numeric token
                                    // such as "-l 3" therefore picks the enum member with that
                                    // value.
                                    loginMethod = (LoginMethod)Num.ToInt(param[x], 0);
                                    break;
                            }
                            // The flag is set even when the method came out as None. This lets a
                            // saved network have its login method overwritten by -l.
                            connectLoginDefined = true;
                            // A password is read only when the method is not None and the next
                            // token is not a flag. So "-l sasl secret" stores both values, while
                            // "-l sasl -e" stores only the method.
                            if (loginMethod == LoginMethod.None || x + 1 >= param.Length || param[x + 1].StartsWith("-", StringComparison.Ordinal))
                                continue;
                            x++;
                            loginPassword = param[x];
                            continue;
                        }
                    case "-6":
                        useIpv6 = true;
                        continue;
                    case "-4":
                        useIpv4 = true;
                        continue;
                    case "-z":
                        minimizeServer = true;
                        continue;
                    // The form is -i nick altnick user realname..., and each part is optional. A
                    // later part is read only if every earlier part was present and none of them
                    // started with "-".
                    case "-i":
                        {
                            if (x + 1 >= param.Length || param[x + 1].StartsWith("-", StringComparison.Ordinal))
                                continue;
                            x++;
                            connectNick = param[x];
                            setNick = true;
                            if (x + 1 >= param.Length || param[x + 1].StartsWith("-", StringComparison.Ordinal))
                                continue;
                            x++;
                            connectAltNick = param[x];
                            setAltNick = true;
                            if (x + 1 >= param.Length || param[x + 1].StartsWith("-", StringComparison.Ordinal))
                                continue;
                            x++;
                            // Only the text before '@' is kept as the user name. For example,
                            // "ident@host" becomes "ident", and a token without '@' is used whole.
                            int pIndex = param[x].IndexOf('@');
                            connectUser = pIndex > -1 ? param[x].Substring(0, pIndex) : param[x];
                            setUser = true;
                            if (x + 1 >= param.Length || param[x + 1].StartsWith("-", StringComparison.Ordinal))
                                continue;
                            x++;
                            // The real name takes every token up to the next one that starts with
                            // "-", so it can contain spaces.
                            int tempIndex = x + 1;
                            bool realIndexFound = false;
                            while (tempIndex < param.Length)
                            {
                                if (param[tempIndex].StartsWith("-", StringComparison.Ordinal))
                                {
                                    realIndexFound = true;
                                    break;
                                }
                                tempIndex++;
                            }
                            connectReal = string.Join(" ", param, x, tempIndex - x);
                            // If a flag ended the real name, x is left just before that flag so
                            // the loop's x++ visits it next. If no flag was found, x becomes
                            // param.Length and parsing ends. Example: for [server, -i, a, b, c,
                            // Real, Name, -e], the real name is "Real Name", x is set to 6, and -e
                            // is read next.
                            x = tempIndex - (realIndexFound ? 1 : 0);
                            setRealname = true;
                            continue;
                        }
                    case "-join":
                    case "-j":
                    case "-jn":
                        {
                            if (x + 1 >= param.Length)
                                continue;
                            // When the flag itself is -jn, the joined channels open minimized.
                            if (Strings.Compare(param[x], "-jn", false))
                                minimizeChannels = true;

                            // A flag-like token right after the join flag is taken as a join
                            // option and consumed. If it contains an 'n', the channels open
                            // minimized.
                            if (param[x + 1].StartsWith("-", StringComparison.Ordinal))
                            {
                                x++;
                                if (param[x].IndexOf("n") > -1)
                                    minimizeChannels = true;
                            }

                            if (x + 1 >= param.Length)
                                continue;
                            x++;
                            // All remaining tokens are rejoined with spaces and split on commas.
                            // This keeps a "#chan key" pair together as one entry: "-j #a key,#b"
                            // gives "#a key" and "#b". The key is separated later, on a space.
                            var joinList = string.Join(" ", param, x, (param.Length - x)).Split(',');
                            for (int j = 0; j < joinList.Length; j++)
                                channels.Add(joinList[j]);
                            continue;
                        }
                    case "-pass":
                    case "-p":
                        {
                            if (x + 1 >= param.Length)
                                continue;
                            x++;
                            // This is the server connection password. setPass records it so a
                            // matched saved network has its password replaced.
                            connectPassword = param[x];
                            setPass = true;
                            continue;
                        }
                    case "-user":
                    case "-u":
                        {
                            if (x + 1 >= param.Length)
                                continue;
                            x++;
                            connectUser = param[x];
                            setUser = true;
                            continue;
                        }
                    case "-nick":
                        {
                            if (x + 1 >= param.Length)
                                continue;
                            x++;
                            connectNick = param[x];
                            setNick = true;
                            continue;
                        }
                    case "-anick":
                    case "-an":
                        {
                            if (x + 1 >= param.Length)
                                continue;
                            x++;
                            connectAltNick = param[x];
                            setAltNick = true;
                            continue;
                        }
                    case "-real":
                    case "-r":
                        {
                            // The real name uses the same rule as in -i. It runs from the next
                            // token up to the next flag, and x is left just before that flag.
                            if (x + 1 >= param.Length || x + 1 >= param.Length || param[x + 1].StartsWith("-", StringComparison.Ordinal))
                                continue;
                            x++;
                            int realTempIndex = x + 1;
                            bool realIndexFound = false;
                            while (realTempIndex < param.Length)
                            {
                                if (param[realTempIndex].StartsWith("-", StringComparison.Ordinal))
                                {
                                    realIndexFound = true;
                                    break;
                                }
                                realTempIndex++;
                            }
                            connectReal = string.Join(" ", param, x, realTempIndex - x);
                            x = realTempIndex - (realIndexFound ? 1 : 0);
                            setRealname = true;
                            continue;
                        }
                    // -itype consumes one value and ignores it. The break leaves the switch, and
                    // the loop then moves past the value.
                    case "-itype":
                        if (x + 1 >= param.Length)
                            continue;
                        x++;
                        break; // Not supported.
                    case "-port":
                        if (x + 1 >= param.Length)
                            continue;
                        x++;
                        // The port text is kept unparsed. A "+" or "*" prefix, comma lists and
                        // ranges are handled only when no saved or default network matches.
                        connectPorts = param[x];
                        continue;
                    // -n opens a new window but defers connecting, because connectNow is cleared.
                    // -m and -new open a new window and connect at once.
                    case "-n":
                        connectNewWindow = true;
                        connectNow = false;
                        continue;
                    case "-new":
                    case "-m":
                        connectNewWindow = true;
                        continue;
                    case "-e":
                    case "-ssl":
                        connectSsl = true;
                        continue;
                    case "-t":
                        {
                            connectIgnoreInvalidSslCert = true;
                            continue;
                        }
                    case "-encoding":
                    case "-d":
                        {
                            if (x + 1 >= param.Length)
                                continue;
                            x++;
                            // An unreadable code page keeps the current value. If
                            // Encoding.GetEncoding then rejects the number, the default encoding's
                            // code page is used. In every case connectEncodingDefined marks the
                            // encoding as given.
                            connectEncoding = Num.ToInt(param[x], connectEncoding);
                            try
                            {
                                connectEncoding = System.Text.Encoding.GetEncoding(connectEncoding).CodePage;
                            }
                            catch (Exception)
                            {
                                connectEncoding = ServerOptions.DefaultEncoding.CodePage;
                            }
                            connectEncodingDefined = true;
                            continue;
                        }
                    case "-forcessl":
                        {
                            if (x + 1 >= param.Length)
                                continue;
                            x++;
                            // The SSL protocol number is passed to ConnectWrap unchanged, but
                            // stored on a saved network as this value plus one.
                            sslVersion = Num.ToInt(param[x], -1);
                            continue;
                        }
                    case "-keytype":
                        if (x + 1 >= param.Length)
                            continue;
                        x++;
                        // Only "global" and "local" have an effect, compared case-insensitively in
                        // both branches. Any other value leaves the default choice in place.
                        certType = param[x];
                        continue;
                    case "-cert":
                    case "-key":
                        {
                            if (x + 1 >= param.Length)
                                continue;
                            setCert = true;
                            x++;
                            // A path that starts with a quote may span several tokens. They are
                            // joined up to the first token that ends with a quote, and the quotes
                            // are removed: ["\"my", "cert.pem\""] gives "my cert.pem", and x moves
                            // to the closing token.
                            if (param[x].StartsWith("\"", StringComparison.Ordinal))
                            {
                                int xTemp = x;
                                while (xTemp < param.Length)
                                {
                                    if (param[xTemp].EndsWith("\"", StringComparison.Ordinal))
                                    {
                                        connectCertificate = string.Join(" ", param, x, (xTemp - x) + 1).Replace("\"", string.Empty);
                                        x = xTemp;
                                        break;
                                    }
                                    xTemp++;
                                }
                            }
                            // If no closing quote was found, the single token is used as it is,
                            // opening quote included. The saved-network branch strips quotes again
                            // before resolving the path.
                            if (string.IsNullOrEmpty(connectCertificate))
                                connectCertificate = param[x];
                            continue;
                        }
                    default:
                        {
                            // Only the first argument can be a block of combined switches, such as
                            // "-e6z" for SSL, IPv6 and a minimized server window. Flags matched by
                            // an earlier case never reach this point. Characters that are not
                            // listed, including the leading "-", are ignored. 'p', which turns off
                            // auto commands, exists only in this form.
                            if (x == 1 && param[x].StartsWith("-", StringComparison.Ordinal))
                            {
                                for (int i = 0; i < param[x].Length; i++)
                                {
                                    switch (param[x][i])
                                    {
                                        case '4':
                                            useIpv4 = true;
                                            break;
                                        case '6':
                                            useIpv6 = true;
                                            break;
                                        case 'e':
                                            connectSsl = true;
                                            break;
                                        case 'm':
                                            connectNewWindow = true;
                                            break;
                                        case 'n':
                                            connectNewWindow = true;
                                            connectNow = false;
                                            break;
                                        case 'p':
                                            autoCommands = false;
                                            break;
                                        case 'o':
                                            autoJoinChannels = false;
                                            break;
                                        case 'f':
                                            triggerChannelList = false;
                                            break;
                                        case 'c':
                                            triggerOnConnect = false;
                                            break;
                                        case 'z':
                                            minimizeServer = true;
                                            break;
                                        case 't':
                                            connectIgnoreInvalidSslCert = true;
                                            break;
                                    }
                                }
                                continue;
                            }
                            else if (!param[x].StartsWith("-", StringComparison.Ordinal))
                            {
                                // Tokens that are not flags and do not look like channel names
                                // fill the host, then the ports, then the password, in that order.
                                // Extra tokens are dropped. Channel-looking tokens are skipped
                                // here, using the current server's channel prefix, or "#" when
                                // there is no server.
                                if (!Tools.IsChan(server != null ? server.ChannelPrefix : "#", param[x]))
                                {
                                    if (string.IsNullOrEmpty(connectHost))
                                    {
                                        // A quoted host may span several tokens, joined the same
                                        // way as a quoted certificate path.
                                        if (param[x].StartsWith("\"", StringComparison.Ordinal))
                                        {
                                            for (int xTemp = x; xTemp < param.Length; xTemp++)
                                            {
                                                if (param[xTemp].EndsWith("\"", StringComparison.Ordinal))
                                                {
                                                    connectHost = string.Join(" ", param, x, (xTemp - x) + 1).Replace("\"", string.Empty);
                                                    x = xTemp;
                                                    break;
                                                }
                                            }
                                        }
                                        if (string.IsNullOrEmpty(connectHost))
                                        {
                                            connectHost = param[x];

                                            // A host that contains colons is first handed to
                                            // Strings.ParseIpv6. If that gives a host, it is used,
                                            // together with any port it found. Otherwise, a host
                                            // with exactly 1 or 6 colons has its text after the
                                            // last colon taken as the port: "host:6697" gives host
                                            // "host" and ports "6697".
                                            int colonCount = Strings.Count(connectHost, ':');
                                            if (colonCount > 0)
                                            {
                                                Strings.ParseIpv6(connectHost, out string parsedHost, out string parsedPort);
                                                if (!string.IsNullOrEmpty(parsedHost))
                                                {
                                                    connectHost = parsedHost;
                                                    if (!string.IsNullOrEmpty(parsedPort))
                                                    {
                                                        connectPorts = parsedPort;
                                                    }
                                                }
                                                else if (colonCount == 1 || colonCount == 6)
                                                {
                                                    // A port number has been appended to the end of the host, so we need to split it off
                                                    int lastColon = connectHost.LastIndexOf(':');
                                                    if (lastColon > -1)
                                                    {
                                                        connectPorts = connectHost.Substring(lastColon + 1, connectHost.Length - lastColon - 1);
                                                        connectHost = connectHost.Substring(0, lastColon);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (string.IsNullOrEmpty(connectPorts))
                                    {
                                        connectPorts = param[x];
                                    }
                                    else if (string.IsNullOrEmpty(connectPassword))
                                    {
                                        connectPassword = param[x];
                                    }
                                }
                            }
                            continue;
                        }
                }
            }

            // When neither -4 nor -6 was given, both address families are allowed.
            if (!useIpv4 && !useIpv6)
            {
                useIpv4 = true;
                useIpv6 = true;
            }

            Networks.Network temp;
            // The saved networks are searched by host only when the networks file exists. A match
            // takes over the whole connection: only explicitly given options are written onto it,
            // it is connected, and the method returns without building a server list.
            if (File.Exists(Networks.NetworksFile))
            {
                temp = Networks.GetNetwork(Networks.SavedNetworks, connectHost);
                if (temp != null)
                {
                    if (setNick)
                        temp.Nick = connectNick;
                    // The given alternate nick is placed at the front of the network's AltNicks
                    // list instead of replacing the list.
                    if (setAltNick)
                        temp.AltNicks.Insert(0, connectAltNick);
                    if (setRealname)
                        temp.Fullname = connectReal;
                    if (setUser)
                        temp.Username = connectUser;
                    if (setPass)
                        temp.Password = connectPassword;
                    if (connectEncodingDefined)
                        temp.Encoding = connectEncoding;
                    // Giving a certificate switches the network to a local client certificate
                    // unless -keytype global was also given. The path is resolved through
                    // Files.FindPath after any quotes are removed.
                    if (setCert)
                    {
                        temp.GlobalClientCert = false;
                        if (!string.IsNullOrEmpty(certType))
                        {
                            if (Strings.Compare(certType, "global", true))
                            {
                                temp.GlobalClientCert = true;
                            }
                            else if (Strings.Compare(certType, "local", true))
                            {
                                temp.GlobalClientCert = false;
                            }
                        }
                        temp.Certificate = Files.FindPath(connectCertificate.Replace("\"", string.Empty));
                    }

                    if (prioritizeIpv6)
                        temp.PrioritizeIpv6 = true;
                    if (connectLoginDefined)
                    {
                        temp.LoginMethod = loginMethod;
                        temp.LoginPassword = loginPassword;
                    }

                    // Options that start true are copied only when they were turned off, so
                    // settings already off on the saved network stay off.
                    if (!autoJoinChannels)
                        temp.AutoJoinChannels = false;
                    if (!autoCommands)
                        temp.AutoCommads = false;
                    if (!triggerOnConnect)
                        temp.TriggerOnConnect = false;
                    if (!triggerChannelList)
                        temp.TriggerChannelList = false;

                    // Any -x overrides the global proxy. UseProxy is 1 only for a recognized type,
                    // and the remaining proxy fields are copied even when they are empty.
                    if (useProxy)
                    {
                        temp.GlobalProxy = false;
                        temp.UseProxy = proxyType == ProxyType.None ? 0 : 1;
                        temp.ProxyProtocol = (int)proxyType;
                        temp.ProxyHostname = proxyHost;
                        temp.ProxyPort = proxyPort;
                        temp.ProxyUsername = proxyUsername;
                        temp.ProxyPassword = proxyPassword;
                    }

                    if (minimizeServer)
                        temp.MinimizeServer = true;
                    // The value is shifted by one before it is stored. For example, "-forcessl 0"
                    // stores SslProtocol 1.
                    if (sslVersion > -1)
                        temp.SslProtocol = sslVersion + 1;
                    // Channels given with -j replace the saved list completely. Each entry splits
                    // at a space into a name and an optional key, every channel is set to
                    // auto-join, and all of them share the single minimize flag.
                    if (channels.Count > 0)
                    {
                        temp.Channels.Clear();
                        for (int x = 0; x < channels.Count; x++)
                        {
                            var split = channels[x].Split(' ');
                            if (split.Length == 0)
                                continue;
                            var channel = new Networks.NetworkChannel
                            {
                                Name = split[0].Trim(),
                                AutoJoin = true,
                                Minimize = minimizeChannels
                            };
                            if (split.Length > 1)
                            {
                                channel.Password = split[1].Trim();
                            }
                            temp.Channels.Add(channel);
                        }
                    }

                    // An empty window name is passed when a new window was asked for or there is
                    // no current server. Otherwise the current server's window is reused.
                    // connectNow is false only after -n.
                    Networks.Connect(temp, connectNewWindow || server == null ? string.Empty : server.Name, connectNow);
                    return;
                }
            }

            var tServer = new List<Networks.NetworkServer>();

            // With no saved match, a built-in default network that matches the host supplies its
            // own server list. The port, SSL and host defaults below then do not apply.
            temp = Networks.GetNetwork(Networks.DefaultNetworks(), connectHost);
            if (temp != null)
            {
                tServer = temp.Servers;
            }
            else
            {
                // A missing port defaults to 6697 when SSL was requested, and to the configured
                // default port otherwise.
                if (string.IsNullOrEmpty(connectPorts.Trim()))
                {
                    if (connectSsl)
                        connectPorts = "6697";
                    else
                        connectPorts = ServerOptions.DefaultPort;
                }
                if (!string.IsNullOrEmpty(connectPorts))
                {
                    // One leading marker is removed. "+" turns SSL on, and "*" sets the Tls field
                    // taken from connectIgnoreInvalidSslCert. For example, "+6697" gives SSL with
                    // ports "6697". A second marker is not looked at.
                    if (connectPorts.Length > 0 && connectPorts[0] == '+')
                    {
                        connectSsl = true;
                        connectPorts = connectPorts.Substring(1);
                    }
                    else if (connectPorts.Length > 0 && connectPorts[0] == '*')
                    {
                        connectIgnoreInvalidSslCert = true;
                        connectPorts = connectPorts.Substring(1);
                    }
                    // Only a single port is checked against 0..65535. "70000" is replaced by the
                    // default port, while lists such as "6667,6668" and ranges such as "6660-6669"
                    // pass through unchecked.
                    if (connectPorts.IndexOf(',') < 0 && connectPorts.IndexOf('-') < 0)
                    {
                        connectPort = Num.ToInt(connectPorts, ServerOptions.DefaultPortInt);
                        if (connectPort > 65535 || connectPort < 0)
                            connectPorts = ServerOptions.DefaultPortInt.ToString();
                    }
                }
                else
                    connectPorts = connectPort.ToString();
                // With no host given, the QuickConnect server host is used. The entry below stores
                // the host lowercased and trimmed.
                if (string.IsNullOrEmpty(connectHost))
                    connectHost = QuickConnect.ServerHost;
                tServer.Add(new Networks.NetworkServer
                {
                    Hostname = connectHost.ToLower().Trim(),
                    Ports = connectPorts,
                    Ssl = connectSsl,
                    Tls = connectIgnoreInvalidSslCert
                });
            }

            // Nick fallbacks run in order: the given value or the QuickConnect value, then the
            // operating system user name. The alternate nick falls back to that user name with "_"
            // appended.
            if (string.IsNullOrEmpty(connectNick.Trim()))
            {
                connectNick = QuickConnect.Nick;
                if (string.IsNullOrEmpty(connectNick.Trim()))
                {
                    connectNick = Environment.UserName;
                }
            }
            if (string.IsNullOrEmpty(connectAltNick.Trim()))
            {
                connectAltNick = QuickConnect.AlternateNick;
                if (string.IsNullOrEmpty(connectAltNick.Trim()))
                {
                    connectAltNick = Environment.UserName + "_";
                }
            }
            // Both the user name and the real name fall back to QuickConnect.UserNick.
            if (string.IsNullOrEmpty(connectUser))
            {
                connectUser = QuickConnect.UserNick;
            }
            if (string.IsNullOrEmpty(connectReal))
            {
                connectReal = QuickConnect.UserNick;
            }
            // The global certificate is used when no certificate path was given. -keytype
            // overrides this either way.
            bool globalCert = string.IsNullOrEmpty(connectCertificate);
            if (Strings.Compare(certType, "global", true))
            {
                globalCert = true;
            }
            else if (Strings.Compare(certType, "local", true))
            {
                globalCert = false;
            }

            // ConnectWrap takes its many settings by position, so this argument order must match
            // its parameters. Channels are passed as typed, so entries may still hold a " key"
            // part. The proxy's use flag is 1 only for a recognized type.
            Options.Options.MainForm.ConnectWrap(connectNewWindow || server == null ? string.Empty : server.Name, connectNick, connectAltNick,
                           connectUser, connectReal, connectPassword, tServer, new List<string>(), channels, true,
                           connectEncoding, string.Empty, connectNow, minimizeServer, sslVersion,
                           globalCert, connectCertificate, useIpv4, useIpv6, prioritizeIpv6,
                           loginMethod, loginPassword, string.Empty, useProxy, proxyType != ProxyType.None ? 1 : 0, proxyType,
                           proxyPort, proxyHost, proxyUsername, proxyPassword, string.Empty, autoCommands,
                           autoJoinChannels, triggerOnConnect, triggerChannelList, minimizeChannels);
        }

        #endregion

        #region Reconnect

        /// <summary>
        /// A reconnect is carried out as a disconnect with a reason, followed by a reconnect by
        /// server name. Without a current server, nothing happens.
        /// </summary>
        internal static void Reconnect(string[] param, Server server)
        {
            if (server == null)
                return;
            // With only the command word, the join covers zero tokens and gives an empty reason,
            // which is then replaced by the configured quit message.
            string reason = string.Join(" ", param, 1, param.Length - 1);
            if (param.Length == 1)
                reason = Options.Options.GetQuitMessage(server);
            // The server's enabled channel windows are disabled before the disconnect.
            foreach (FormWindow child in WindowControl.Windows)
            {
                if (child.Server == server && child.WindowType == WindowType.Channel && child.IsEnabled)
                    child.IsEnabled = false;
            }
            Options.Options.MainForm.IrcCore.Disconnect(server.Name, true, reason);
            Options.Options.MainForm.IrcCore.Reconnect(server.Name);
        }

        #endregion

        #region Part

        /// <summary>
        /// Parting can take an optional switch token, then either a channel with a reason, or a
        /// target with a reason. With no target, the current channel window is parted. When not
        /// connected, the matching window is closed instead, unless keeping it open was asked for.
        /// </summary>
        internal static void Part(string[] param, Server server, string window, Script script, int line)
        {
            if (server == null)
                return;
            int x = 1;
            bool removePm = false;

            // A switch token is recognized only in the first argument position. A 'k' anywhere in
            // it sets removePm, which keeps the window open after leaving.
            if (x < param.Length && !string.IsNullOrEmpty(param[x]) && param[x][0] == '-')
            {
                for (int i = 0; i < param[x].Length; i++)
                {
                    if (param[x][i] == 'k')
                    {
                        removePm = true;
                    }
                }
                x++;
            }

            var tempWindow = WindowControl.GetFormWindow(window);
            var reason = ServerOptions.DefaultPartMsg;
            // window is cleared here and reused to hold the target name. The original window is
            // kept in tempWindow.
            window = string.Empty;

            if (removePm && tempWindow != null)
            {
                // With -k, the current window is marked KeepOpenPart.
                tempWindow.KeepOpenPart = true;
            }

            if (x < param.Length)
            {
                // When the argument looks like a channel, the rest is the reason. Connected: a
                // PART is sent. Offline: the window named channel + "¦" + server name is removed,
                // unless the global KeepOpenPart option or -k applies.
                if (Tools.IsChan(server.ChannelPrefix, param[x]))
                {
                    string chan = param[x];
                    x++;
                    if (x < param.Length)
                        reason = string.Join(" ", param, x, param.Length - x);
                    if (server.IsConnected)
                        server.SendRaw(FormatChanText(chan, reason), false, true);
                    else
                    {
                        if (!Options.General.KeepOpenPart && WindowControl.CheckWindow(chan + "¦" + server.Name) && !removePm)
                            WindowControl.RemoveWindow(chan + "¦" + server.Name);
                    }
                    return;
                }
                // A first argument that is not channel-like is still used as the target. The
                // reason is everything after it, and it may be empty, in which case PART is sent
                // without a message.
                window = param[x];
                x++;
                reason = string.Join(" ", param, x, param.Length - x);
            }
            else if (tempWindow != null && tempWindow.WindowType == WindowType.Channel)
            {
                window = tempWindow.WindowName;
            }

            // From a channel window, PART is sent for window, which is either the typed target or
            // this channel's name. Offline, the current channel window is removed, subject to the
            // same keep-open rules.
            if (tempWindow != null && tempWindow.WindowType == WindowType.Channel)
            {
                if (server.IsConnected)
                    server.SendRaw(FormatChanText(window, reason), false, true);
                else if (!Options.General.KeepOpenPart && !removePm)
                    WindowControl.RemoveWindow(tempWindow.Name);
            }
            else
            {
                // From a window that is not a channel, a target must have been typed. Otherwise a
                // script error is reported.
                if (string.IsNullOrEmpty(window))
                {
                    Scripting.Scripting.ShowScriptError(script, "/part: " + Language.InsufficientParameters, line);
                }
                else if (server.IsConnected)
                {
                    server.SendRaw(FormatChanText(window, reason), false, true);
                }
            }
        }

        /// <summary>
        /// An empty or null reason leaves out the trailing parameter: "PART #a" versus "PART #a
        /// :bye".
        /// </summary>
        private static string FormatChanText(string chan, string text)
        {
            return string.IsNullOrEmpty(text) ? string.Format("PART {0}", chan) : string.Format("PART {0} :{1}", chan, text);
        }

        #endregion

        #region PartAll

        /// <summary>
        /// Without a typed reason, the default part message is used. The reason is always sent as a
        /// trailing ":" parameter.
        /// </summary>
        internal static void PartAll(string[] param, Server server, string window)
        {
            if (server == null)
                return;
            var reason = ServerOptions.DefaultPartMsg;
            if (param.Length > 1)
                reason = string.Join(" ", param, 1, param.Length - 1);
            // The window list is copied into an array first. This way, windows removed while
            // offline are not taken out of the collection being enumerated.
            var windows = new FormWindow[WindowControl.Windows.Count];
            WindowControl.Windows.CopyTo(windows, 0);
            foreach (FormWindow tempWindow in windows.Where(form => form.Server == server && form.WindowType == WindowType.Channel))
            {
                if (server.IsConnected)
                    server.SendRaw(string.Format("PART {0} :{1}", tempWindow.WindowName, reason), false, true);
                else
                    WindowControl.RemoveWindow(tempWindow.Name);
            }
        }

        #endregion

        #region Join

        /// <summary>
        /// Joining requires a connected server. Otherwise a script error is reported and nothing is
        /// sent.
        /// </summary>
        internal static void Join(string[] param, Server server, Script script, string window, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/join: " + Language.NotConnectedToAServer, line);
                return;
            }

            int x = 1;
            bool openMinimized = false;
            bool openMaximized = false;
            bool openInvite = false;

            // A leading switch token may combine i (join the last invited channel), n (open
            // minimized) and x (open maximized). Other characters are ignored.
            if (x < param.Length && !string.IsNullOrEmpty(param[x]) && param[x][0] == '-')
            {
                for (int i = 0; i < param[x].Length; i++)
                {
                    switch (param[x][i])
                    {
                        case 'i':
                            openInvite = true;
                            continue;
                        case 'n':
                            openMinimized = true;
                            continue;
                        case 'x':
                            openMaximized = true;
                            break;
                    }
                }
                x++;
            }

            // The remaining tokens are rejoined with spaces so that "#a key" pairs survive. -i
            // replaces everything typed with the stored last invite.
            string data = string.Join(" ", param, x, param.Length - x);
            if (openInvite)
            {
                data = Options.Options.LastInvite;
            }

            var tempWindow = WindowControl.GetFormWindow(window);

            // With nothing given, the current channel window's name is rejoined. With no channel
            // window either, a script error is reported.
            if (string.IsNullOrEmpty(data) && tempWindow != null && tempWindow.WindowType == WindowType.Channel)
                data = tempWindow.WindowName;
            if (string.IsNullOrEmpty(data))
            {
                Scripting.Scripting.ShowScriptError(script, "/join: " + Language.InsufficientParameters, line);
                return;
            }

            // Entries are comma-separated, trimmed, and skipped when empty.
            param = data.Split(',');
            var chans = new List<string>();
            for (int i = 0; i < param.Length; i++)
            {
                param[i] = param[i].Trim();
                if (string.IsNullOrEmpty(param[i]))
                    continue;
                // An entry without a channel prefix gets "#", so "help" becomes "#help". "0" is
                // left alone because JOIN 0 is the IRC form for leaving all channels.
                if (!Tools.IsChan(server.ChannelPrefix, param[i]) && !Strings.Compare(param[i], "0", false))
                {
                    param[i] = "#" + param[i];
                }

                // "#a secret" stores the key "secret" in ChannelPasswords under the network, "¦"
                // and the channel, replacing any earlier key.
                var keyTemp = param[i].Split(' ');
                if (keyTemp.Length > 1)
                {
                    if (!Options.Options.ChannelPasswords.ContainsKey(server.Network + "¦" + keyTemp[0]))
                    {
                        Options.Options.ChannelPasswords.Add(server.Network + "¦" + keyTemp[0], keyTemp[1]);
                    }
                    else
                    {
                        Options.Options.ChannelPasswords[server.Network + "¦" + keyTemp[0]] = keyTemp[1];
                    }
                    // The requested window states are recorded by channel name only, and only when
                    // no state is already stored for that name. If both n and x were given,
                    // minimized is stored.
                    if (openMinimized && !Options.Options.WindowState.ContainsKey(keyTemp[0]))
                    {
                        Options.Options.WindowState.Add(keyTemp[0], FormWindowState.Minimized);
                    }
                    if (openMaximized && !Options.Options.WindowState.ContainsKey(keyTemp[0]))
                    {
                        Options.Options.WindowState.Add(keyTemp[0], FormWindowState.Maximized);
                    }
                }
                else
                {
                    if (openMinimized && !Options.Options.WindowState.ContainsKey(param[i]))
                    {
                        Options.Options.WindowState.Add(param[i], FormWindowState.Minimized);
                    }
                    if (openMaximized && !Options.Options.WindowState.ContainsKey(param[i]))
                    {
                        Options.Options.WindowState.Add(param[i], FormWindowState.Maximized);
                    }
                }
                // A keyed entry in a list of several is sent on its own JOIN line with its key.
                // For example, "#a k,#b,#c" sends "JOIN #a k" first, then "JOIN #b,#c".
                if (keyTemp.Length > 1 && param.Length > 1)
                {
                    SplitJoin(new List<string> { param[i] }, server, !openMinimized);
                    continue;
                }
                chans.Add(param[i]);
            }

            // A single channel that is already open and joined is not joined again. Its window is
            // minimized, maximized and shown, or selected instead.
            if (param.Length == 1 && WindowControl.ContainsWindow(param[0] + "¦" + server.Name) && server.Channels.ContainsKey(param[0]))
            {
                var chanWin = WindowControl.GetFormWindow(param[0] + "¦" + server.Name);
                if (chanWin == null)
                    return;
                if (openMinimized)
                {
                    chanWin.WindowState = FormWindowState.Minimized;
                    return;
                }
                if (openMaximized)
                {
                    chanWin.WindowState = FormWindowState.Maximized;
                    chanWin.Show();
                    return;
                }
                if (!Strings.Compare(WindowControl.SelectedWindow, chanWin.Name, true))
                {
                    WindowControl.SelectedWindow = chanWin.Name;
                }
            }
            else
            {
                SplitJoin(chans, server, !openMinimized);
            }
        }

        /// <summary>
        /// Channels are packed into as few JOIN lines as fit the server's line length, measured in
        /// bytes of the server's encoding. ignoreWindowSettings (true when not opening minimized)
        /// first resets each channel's saved window state to Normal, keyed by network and channel
        /// in lowercase.
        /// </summary>
        internal static void SplitJoin(List<string> chans, Server server, bool ignoreWindowSettings)
        {
            if (ignoreWindowSettings)
            {
                for (int y = 0; y < chans.Count; y++)
                {
                    var joinKey = string.Format("{0}|{1}", server != null ? server.Network : string.Empty, chans[y]).ToLower();
                    if (WindowOptions.SavedWindows.ContainsKey(joinKey))
                    {
                        WindowOptions.SavedWindows[joinKey].FormWindowState = FormWindowState.Normal;
                    }
                }
            }
            // The budget subtracts 5 for the "JOIN " prefix and the newline's length. For example,
            // a LineLength of 512 with a two-character newline leaves 505 bytes.
            int max = server.LineLength - (5 + Environment.NewLine.Length);
            while (chans.Count > 0)
            {
                int j = chans.Count;
                string sendJoin = string.Join(",", chans.ToArray());
                // An empty joined string, such as from a single empty name, stops the loop instead
                // of sending a bare JOIN.
                if (string.IsNullOrEmpty(sendJoin))
                    break;
                var cBytes = server.Encoding.GetByteCount(sendJoin);
                while (cBytes < max && j < chans.Count)
                {
                    j++;
                    sendJoin = string.Join(",", chans.ToArray(), 0, j);
                    cBytes = server.Encoding.GetByteCount(sendJoin);
                }
                // Channels are dropped from the end until the list fits, but at least one is
                // always kept, even if it alone is over the limit. Example: if three channels are
                // too long together but the first two fit, "JOIN a,b" is sent, then "JOIN c" on
                // the next pass.
                while (j > 1 && cBytes > max)
                {
                    j--;
                    sendJoin = string.Join(",", chans.ToArray(), 0, j);
                    cBytes = server.Encoding.GetByteCount(sendJoin);
                }
                // The channels just sent are removed. The outer loop repeats until the list is
                // empty.
                chans.RemoveRange(0, j);
                server.SendRaw(string.Format("JOIN {0}", sendJoin), false, true);
            }
        }

        #endregion

        #region Mode

        /// <summary>
        /// The MODE is sent through the current window's server. If there is no such window, or it
        /// has no server, the command silently does nothing.
        /// </summary>
        internal static void Mode(string[] param, Server server, string window, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/mode: " + Language.NotConnectedToAServer, line);
                return;
            }
            var tempWindow = WindowControl.GetFormWindow(window);
            if (tempWindow == null || tempWindow.Server == null)
                return;
            // With no arguments, a channel or private window queries its own target's modes. Any
            // other window queries the user's own nick. With arguments, they are sent after MODE
            // unchanged.
            if (param.Length == 1)
            {
                if (tempWindow.WindowType == WindowType.Channel || tempWindow.WindowType == WindowType.Private)
                {
                    tempWindow.Server.SendRaw(string.Format("MODE {0}", tempWindow.WindowName), false, true);
                }
                else
                {
                    tempWindow.Server.SendRaw(string.Format("MODE {0}", tempWindow.Server.Nick), false, true);
                }
            }
            else
                tempWindow.Server.SendRaw("MODE " + string.Join(" ", param, 1, param.Length - 1), false, true);
        }

        #endregion
    }
}
