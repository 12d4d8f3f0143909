/*
 * IrcCore keeps one Server object per window name in a dictionary and relays that server's events
 * through its own events. Add subscribes its handlers to each server's events, and Remove
 * unsubscribes them and disposes the server. A set of static properties holds settings shared by
 * every server: proxy, send delay, away tracking, retries and rawlog size. Some of their setters
 * push the new value out to the live servers. Static helpers parse raw IRC lines: they strip
 * colons, map nick prefixes to mode letters and pull out message text. ServerOnServerError decides
 * whether a failed connection is retried, using AutoReconnect and the retry count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.Proxy;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Core
{
    internal sealed partial class IrcCore
    {
        #region Public Events

        /// <summary>
        /// Occurs when there is a Debug String to Write.
        /// </summary>
        internal static event EventHandler<ServerEventArgs.DebugEventArgs> OnDebug;

        /// <summary>
        /// Occurs just before a line is about to be written.
        /// </summary>
        internal event Server.BeforeWriteLine OnBeforeWriteLine;

        /// <summary>
        /// Occurs when readline.
        /// </summary>
        internal event EventHandler<RawDataArgs> OnReadRawLine;

        /// <summary>
        /// Occurs when lagging.
        /// </summary>
        internal event EventHandler OnLag;

        /// <summary>
        /// Occurs when Looking Up.
        /// </summary>
        internal event EventHandler OnLookingUp;

        /// <summary>
        /// Occurs when connecting.
        /// </summary>
        internal event EventHandler OnConnecting;

        /// <summary>
        /// Occurs connected.
        /// </summary>
        internal event EventHandler OnConnected;

        /// <summary>
        /// Occurs when disconnected.
        /// </summary>
        internal event EventHandler OnDisconnect;

        /// <summary>
        /// Occurs when an error occured.
        /// </summary>
        internal event EventHandler OnConnectionError;

        /// <summary>
        /// Occurs when connecting fails.
        /// </summary>
        internal event EventHandler OnConnectError;

        /// <summary>
        /// Occurs Server Reconnecting.
        /// </summary>
        internal event EventHandler OnReconnect;

        /// <summary>
        /// Occurs when Nick is Registered.
        /// </summary>
        internal event EventHandler OnRegistered;

        /// <summary>
        /// Occurs when read line.
        /// </summary>
        internal event EventHandler<ServerEventArgs.ReadLineEventArgs> OnReadLine;

        /// <summary>
        /// Occurs when ouput.
        /// </summary>
        internal event EventHandler<ServerEventArgs.WriteLineEventArgs> OnWriteLine;

        #endregion

        internal static bool UseUtf8Fallback2;

        internal static int LabelId;

        private static bool useUtf8Fallback;
        private static bool trackAway;
        private static bool regainNick;
        private static int useProxy;

        /// <summary>
        /// Size limit for the rawlog buffers; 0 turns logging off in UpdateRawlogBuffer.
        /// </summary>
        internal static int RawlogMaxBuffer
        {
            get
            {
                return rawlogMaxBuffer;
            }

            set
            {
                var oldval = rawlogMaxBuffer;
                rawlogMaxBuffer = value;
                // Leaving early when the value is unchanged skips walking every server's buffer.
                if (oldval == rawlogMaxBuffer) return;

                // The shared buffer never drops below 100 lines, but each server buffer is cut to
                // the exact value. For example, setting 50 leaves 100 lines in the shared buffer
                // and 50 in each server buffer.
                while (RawlogBuffer.Count > Math.Max(100, rawlogMaxBuffer))
                    RawlogBuffer.RemoveAt(0);

                // Reaches the servers through the main form's IrcCore, so the main form and its
                // IrcCore must already exist whenever this setter changes the value.
                foreach (Server server in Options.Options.MainForm.IrcCore.Servers.Values)
                {
                    while (server.RawlogBuffer.Count > rawlogMaxBuffer)
                        server.RawlogBuffer.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// The proxy settings are static, so every server shares them, and their setters store the
        /// value as given with no checks.
        /// </summary>
        internal static int UseProxy
        {
            get
            {
                return useProxy;
            }

            set
            {
                useProxy = value;
            }
        }

        internal static string ProxyHostname
        {
            get
            {
                return proxyHostname;
            }

            set
            {
                proxyHostname = value;
            }
        }

        internal static int ProxyPort
        {
            get
            {
                return proxyPort;
            }

            set
            {
                proxyPort = value;
            }
        }

        internal static ProxyType ProxyProtocol
        {
            get
            {
                return proxyProtocol;
            }

            set
            {
                proxyProtocol = value;
            }
        }

        internal static string ProxyUsername
        {
            get
            {
                return proxyUsername;
            }

            set
            {
                proxyUsername = value;
            }
        }

        internal static string ProxyPassword
        {
            get
            {
                return proxyPassword;
            }

            set
            {
                proxyPassword = value;
            }
        }

        /// <summary>
        /// Gets or sets Time to wait between sends.
        /// </summary>
        /// <value>
        /// Send Delay.
        /// </value>
        internal static int SendDelay
        {
            get
            {
                return sendDelay;
            }

            set
            {
                // Values below 1 are clamped, so 0 or -5 becomes a delay of 1.
                sendDelay = (value < 1) ? 1 : value;
            }
        }

        internal static bool TrackAway
        {
            get
            {
                return trackAway;
            }

            set
            {
                trackAway = value;
            }
        }

        internal static int TrackAwayMax
        {
            get
            {
                return trackAwayMax;
            }

            set
            {
                trackAwayMax = value;
            }
        }

        internal static bool AutoRetry
        {
            get
            {
                return autoRetry;
            }

            set
            {
                autoRetry = value;
            }
        }

        /// <summary>
        /// Limit read by ServerOnServerError, where 0 means retry without limit.
        /// </summary>
        internal static int AutoRetrys
        {
            get
            {
                return autoRetrys;
            }

            set
            {
                autoRetrys = value;
            }
        }

        internal static bool RegainNick
        {
            get
            {
                return regainNick;
            }

            set
            {
                regainNick = value;
                // Recomputes each server's RegainNick. UseRegainNick 0 follows this global value,
                // 1 forces it on, and any other value forces it off. For example, with the global
                // true a server set to 2 ends up false.
                foreach (var server in Options.Options.MainForm.IrcCore.Servers.Values)
                    server.RegainNick = (RegainNick && server.UseRegainNick == 0) || (server.UseRegainNick == 1);
            }
        }

        internal static int AutoRetryTime
        {
            get
            {
                return autoRetryTime;
            }

            set
            {
                autoRetryTime = value;
            }
        }

        internal static bool AutoReconnect
        {
            get
            {
                return autoReconnect;
            }

            set
            {
                autoReconnect = value;
            }
        }

        internal static bool UseUtf8Fallback
        {
            get
            {
                return useUtf8Fallback;
            }

            set
            {
                useUtf8Fallback = value;
            }
        }
        
        /// <summary>
        /// Gets the servers.
        /// </summary>
        /// <value>
        /// The servers.
        /// </value>
        internal Dictionary<string, Server> Servers
        {
            // Returns the field itself rather than a copy, so callers see and change the same
            // dictionary instance.
            get { return servers; }
        }

        /// <summary>
        /// Gets the character from prefix.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <param name="server">The server.</param>
        /// <returns></returns>
        internal static char GetCharFromPrefix(char c, Server server)
        {
            if (server == null) return GetHardCodedChar(c);
            for (var i = 0; i < server.UserPrefix.Length; i++)
            {
                if (c != server.UserPrefix[i]) continue;
                return i >= server.UserPrefixChars.Length ? GetHardCodedChar(c) : server.UserPrefixChars[i];
            }
            return GetHardCodedChar(c);
        }


        /// <summary>
        /// Strips only the leading colon from the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        internal static string TrimColon(string text)
        {
            // Removes one colon at most, so "::x" becomes ":x"; a null text throws.
            return text.StartsWith(":", StringComparison.Ordinal) ? text.Substring(1) : text;
        }

        /// <summary>
        /// Strips the leading colon from each of the specified parameters and joins them.
        /// </summary>
        /// <param name="param">The array.</param>
        /// <returns>string</returns>
        internal static string TrimColon(string[] param)
        {
            // Changes the caller's array in place and handles every element, not just the first.
            // For example, ["a", ":b", "(:c"] becomes "a b (c".
            for (int i = 0; i < param.Length; i++)
            {
                if (param[i].StartsWith("(:", StringComparison.Ordinal))
                    param[i] = "(" + param[i].Substring(2);
                else if (param[i].StartsWith(":", StringComparison.Ordinal))
                    param[i] = param[i].Substring(1);
            }

            return string.Join(" ", param);
        }

        /// <summary>
        /// True when the server flags the user as an operator, or when the own nick is in the
        /// channel with half-op, op, owner, admin or cop status; voice alone does not count.
        /// </summary>
        internal static bool IsOperator(Channel.Channel channel)
        {
            if (channel == null) return false;
            if (channel.RealServer.IsOperator) return true;
            // Locks the channel's user list so it cannot change while being scanned.
            lock (channel.Users.SyncRoot)
            {
                foreach (string k in channel.Users.Keys)
                {
                    if (!Strings.Compare(k, channel.Server.Nick, true)) continue;
                    var o = channel.Users[k];
                    if (o.IsHalfOp || o.IsOperator || o.IsOwner || o.IsAdmin || o.IsCop)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Splits on commas, trims each name and drops empty entries. For example, " #a, ,#b" gives
        /// ["#a", "#b"].
        /// </summary>
        internal static List<string> FormatChannels(string channels, string prefix)
        {
            var chanList = new List<string>();
            var channelArray = channels.Split(',');

            for (var i = 0; i < channelArray.Length; i++)
            {
                channelArray[i] = channelArray[i].Trim();
                if (!string.IsNullOrEmpty(channelArray[i]))
                    chanList.Add(channelArray[i]);
            }

            return chanList;
        }

        internal static string StripPrefixfromNick(string nick, Server server)
        {
            var nickPrefix = server != null ? server.UserPrefix.ToCharArray() : "@%+".ToCharArray();
            // Walks the prefix characters in their order and removes at most one character for
            // each. With "@%+", "@+nick" becomes "nick", but "+@nick" only loses the '+' and
            // returns "@nick".
            for (var i = 0; i < nickPrefix.Length; i++)
            {
                if (nick.StartsWith(nickPrefix[i].ToString(), StringComparison.Ordinal))
                    nick = nick.Substring(1);
            }
            return nick;
        }

        /// <summary>
        /// Writes the specified text.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="text">The text.</param>
        internal static void WriteLine(Server server, string text)
        {
            // Debug output goes through the static OnDebug event with a null sender; the server
            // travels inside the event args.
            if (OnDebug != null)
                OnDebug(null, new ServerEventArgs.DebugEventArgs(server, text));
        }

        /// <summary>
        /// Gets the channel prefix.
        /// </summary>
        /// <param name="rawMessage">The raw message.</param>
        /// <param name="server">The server.</param>
        /// <returns></returns>
        internal static string GetChannelPrefix(string rawMessage, Server server)
        {
            // Looks only at the third space-separated token, and only if it contains '#'
            // somewhere. It returns the first prefix character that token starts with. For
            // example, ":n!u@h PRIVMSG @#chan :hi" gives "@". With fewer than three tokens it
            // returns an empty string.
            var prefix = String.Empty;
            string[] msg = rawMessage.Split(' ');
            if (msg.Length > 2)
            {
                var chanPrefix = server != null
                    ? server.UserPrefix.ToCharArray()
                    : "@%+".ToCharArray();
                string chan = msg[2];
                if (chan.IndexOf("#", StringComparison.Ordinal) > -1)
                {
                    for (int i = 0; i < chanPrefix.Length; i++)
                    {
                        if (
                            chan.StartsWith(chanPrefix[i].ToString(),
                                            StringComparison.Ordinal))
                        {
                            prefix = chanPrefix[i].ToString();
                            break;
                        }
                    }
                }
            }
            return prefix;
        }

        internal static void UpdateRawlogBuffer(string line, bool isout, SafeList<RawlogLine> lines)
        {
            // A limit of 0 turns logging off entirely, so nothing is stored.
            if (RawlogMaxBuffer == 0) return;
            var ln = new RawlogLine { IsOut = isout, Line = line, Timestamp = DateTime.Now };
            // Adds the new line at the end and then drops lines from the front, so the oldest
            // lines go first. Timestamps use local time.
            lines.Add(ln);

            while (lines.Count > RawlogMaxBuffer)
                lines.RemoveAt(0);
        }

        /// <summary>
        /// Gets the specified Server.
        /// If Server object does not exist null is returned.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <returns>Server</returns>
        internal Server GetServer(string window)
        {
            // Returns null for an unknown window instead of throwing.
            return servers.ContainsKey(window) ? servers[window] : null;
        }

        /// <summary>
        /// Really removes the server from the dictionary.
        /// </summary>
        /// <param name="window">The window name.</param>
        private void RealRemove(string window)
        {
            if (servers.ContainsKey(window))
                servers.Remove(window);
        }

        /// <summary>
        /// Adds the specified window.
        /// </summary>
        /// <param name="window">The window name.</param>
        internal void Add(string window)
        {
            // Re-adding a window first disconnects the old server without QUIT and removes it,
            // which disposes it, so two servers never share one key.
            if (servers.ContainsKey(window))
            {
                Disconnect(window, false, string.Empty);
                Remove(window);
            }

            var server = new Server(window);

            // Handlers are attached before the server is stored, so every event it raises goes
            // through this core's relays.
            server.OnLookingUp += LookingUp;
            server.OnConnecting += Connecting;
            server.OnConnected += Connected;
            server.OnReadLine += ReadLine;
            server.OnRawReadLine += RawReadLine;
            server.OnWriteLine += WriteLine;
            server.OnBeforeWriteLine += ServerOnBeforeWriteLine;
            server.OnDisconnect += Disconnect;
            server.OnServerError += ServerOnServerError;
            server.OnReconnect += Reconnecting;

            servers.Add(window, server);
        }

        /// <summary>
        /// Removes the specified window.
        /// </summary>
        /// <param name="window">The window name.</param>
        internal void Remove(string window)
        {
            if (!servers.ContainsKey(window))
                return;

            Server server = servers[window];
            // Detaches the same handlers Add attached, so the disposed server can no longer call
            // back into this core.
            server.OnLookingUp -= LookingUp;
            server.OnConnecting -= Connecting;
            server.OnConnected -= Connected;
            server.OnReadLine -= ReadLine;
            server.OnRawReadLine -= RawReadLine;
            server.OnBeforeWriteLine -= ServerOnBeforeWriteLine;
            server.OnWriteLine -= WriteLine;
            server.OnDisconnect -= Disconnect;
            server.OnServerError -= ServerOnServerError;
            server.OnReconnect -= Reconnecting;
            server.Dispose();

            RealRemove(window);
        }

        /// <summary>
        /// Connects the specified window.
        /// </summary>
        /// <param name="window">The window name.</param>
        internal void Connect(string window)
        {
            // Missing windows are only reported through the debug output.
            if (!servers.ContainsKey(window))
            {
                WriteLine(null, "Connect - server missing");
                return;
            }
            // An active, connecting or reconnecting server is torn down with Disconnect(false)
            // before Connect starts a new attempt.
            if (servers[window].IsConnected || servers[window].IsConnecting || servers[window].IsReconnecting)
            {
                servers[window].Disconnect(false);
            }
            servers[window].Connect();
        }

        /// <summary>
        /// Disconnects the specified window.
        /// </summary>
        /// <param name="window">The window name.</param>
        /// <param name="quit">Whether to send a QUIT message first.</param>
        /// <param name="quitMsg">The quit MSG.</param>
        internal void Disconnect(string window, bool quit, string quitMsg)
        {
            if (!servers.ContainsKey(window))
                return;

            // QUIT is sent only when quit is requested and the server is neither connecting nor
            // reconnecting; otherwise the socket is simply dropped.
            if (!quit || servers[window].IsConnecting || servers[window].IsReconnecting)
            {
                servers[window].Disconnect(false);
            }
            else
            {
                // Marks the server as quitting and records the message before anything is sent, so
                // the state is already set when the disconnect follows.
                servers[window].IsQutting = true;
                servers[window].LastQuitMessage = quitMsg;
                // Clearing the outgoing queue keeps pending lines from going out before or in
                // place of the QUIT.
                servers[window].QueueOutgoing.Clear();
                // For example, "bye" gives "QUIT :bye", and an empty message gives a bare "QUIT".
                servers[window].SendForcedRaw("QUIT" + (!string.IsNullOrEmpty(quitMsg) ? " :" + quitMsg : string.Empty));
                servers[window].Disconnect(false);
            }
        }

        /// <summary>
        /// Disconnects all.
        /// </summary>
        internal void DisconnectAll(bool quit, string quitMsg)
        {
            foreach (string w in servers.Keys)
            {
                Server server = servers[w];

                if (!quit || server.IsConnecting || server.IsReconnecting)
                {
                    server.Disconnect(false);
                }
                else
                {
                    // An empty quitMsg falls back to a quit message looked up for each server
                    // through Options.GetQuitMessage.
                    var quitMessage = string.IsNullOrEmpty(quitMsg)
                        ? Options.Options.GetQuitMessage(server)
                        : quitMsg;

                    server.IsQutting = true;
                    servers[w].LastQuitMessage = quitMessage;
                    servers[w].QueueOutgoing.Clear();
                    server.SendForcedRaw("QUIT" +
                                         (!string.IsNullOrEmpty(quitMessage) ? " :" + quitMessage : string.Empty));
                    server.Disconnect(false);
                }
            }
        }



        /// <summary>
        /// Reconnects the specified window.
        /// </summary>
        /// <param name="window">The window name.</param>
        internal void Reconnect(string window)
        {
            // Works like Connect, except that a missing window is ignored without any debug
            // output.
            if (!servers.ContainsKey(window))
                return;

            if (servers[window].IsConnected || servers[window].IsConnecting || servers[window].IsReconnecting)
            {
                servers[window].Disconnect(false);
            }

            servers[window].Connect();
        }

        /// <summary>
        /// Parts the specified server.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="partMessage">The part message.</param>
        internal void Part(Server server, string channel, string partMessage)
        {
            if (server == null) return;

            // For example, channel "#c" with message "bye" gives "PART #c :bye".
            var cmd = string.Format("PART {0}{1}", channel,
                                    !string.IsNullOrEmpty(partMessage) ? " :" + partMessage : string.Empty);

            // The local user's mask is used when the server knows it; otherwise it falls back to
            // nick + "!@".
            var localUser = server.Users.ContainsKey(server.Nick) ? server.Users[server.Nick] : null;
            // Feeds a server-style copy of the PART, prefixed with the own mask, through
            // SendFakeRaw before sending the real command. For example, nick "me" gives ":me!@
            // PART #c :bye".
            server.SendFakeRaw(":" + (localUser != null ? localUser.Mask : (server.Nick + "!@")) + " " + cmd);
            server.SendRaw(cmd, false, true);
        }

        /// <summary>
        /// Determines whether the specified window is connected.
        /// </summary>
        /// <param name="window">The window name.</param>
        /// <returns>
        ///   <c>true</c> if the specified window is connected; otherwise, <c>false</c>.
        /// </returns>
        internal bool IsConnected(string window)
        {
            // Also true while connecting or reconnecting, not only once fully connected.
            return servers.ContainsKey(window) &&
                   (servers[window].IsConnected || servers[window].IsConnecting || servers[window].IsReconnecting);
        }

        /// <summary>
        /// Determines whether the specified window is connecting.
        /// </summary>
        /// <param name="window">The window name.</param>
        /// <returns>
        ///   <c>true</c> if the specified window is connecting; otherwise, <c>false</c>.
        /// </returns>
        internal bool IsConnecting(string window)
        {
            return servers.ContainsKey(window) && (servers[window].IsConnecting || servers[window].IsReconnecting);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        internal void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Gets the prefix.
        /// </summary>
        internal char[] GetPrefix(Server server)
        {
            // Falls back to the hard-coded "@%+" when no server is given.
            return server == null ? "@%+".ToCharArray() : server.UserPrefix.ToCharArray();
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <param name="rawMessage">The raw message.</param>
        /// <param name="start">The start.</param>
        /// <returns></returns>
        internal static string GetMessage(string rawMessage, int start)
        {
            // Splits on single spaces and strips the colon only from the first token at or after
            // start that begins with ':'. Everything from start onward is joined back together.
            // For example, "a b :hello world" with start 2 gives "hello world". start must not be
            // greater than the token count, or Join gets a negative count.
            var msg = rawMessage.Split(' ');
            for (int i = start; i < msg.Length; i++)
            {
                if (string.IsNullOrEmpty(msg[i]))
                    continue;
                if (msg[i][0] != ':') continue;
                msg[i] = msg[i].Substring(1);
                break;
            }
            return string.Join(" ", msg, start, msg.Length - start);
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <param name="rawMessage">The raw message.</param>
        /// <returns></returns>
        internal static string GetMessage(string rawMessage)
        {
            return GetMessage(rawMessage, 2);
        }

        /// <summary>
        /// Formats the time span.
        /// </summary>
        /// <param name="timeSpan">The time span.</param>
        /// <returns></returns>
        private static string FormatDate(TimeSpan timeSpan)
        {
            // Breaks the span into weeks, days, hours, minutes and seconds, writes only the
            // nonzero parts and ignores milliseconds. Each part keeps a trailing space. For
            // example, 9 days, 1 hour and 5 seconds give "1wk 2days 1hr 5secs ". A zero span gives
            // an empty string.
            var timeSpanString = new StringBuilder();
            var tmpWeeks = timeSpan.Days / 7;
            var tmpDays = timeSpan.Days - (tmpWeeks * 7);

            if (tmpWeeks > 0)
            {
                timeSpanString.Append(tmpWeeks);
                timeSpanString.Append((tmpWeeks == 1) ? "wk " : "wks ");
            }
            if (tmpDays > 0)
            {
                timeSpanString.Append(tmpDays);
                timeSpanString.Append((tmpDays == 1) ? "day " : "days ");
            }
            if (timeSpan.Hours > 0)
            {
                timeSpanString.Append(timeSpan.Hours);
                timeSpanString.Append((timeSpan.Hours == 1) ? "hr " : "hrs ");
            }
            if (timeSpan.Minutes > 0)
            {
                timeSpanString.Append(timeSpan.Minutes);
                timeSpanString.Append((timeSpan.Minutes == 1) ? "min " : "mins ");
            }
            if (timeSpan.Seconds > 0)
            {
                timeSpanString.Append(timeSpan.Seconds);
                timeSpanString.Append((timeSpan.Seconds == 1) ? "sec " : "secs ");
            }
            return timeSpanString.ToString();
        }

        /// <summary>
        /// Sets the flags.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <param name="channelUser">The channel user.</param>
        /// <param name="who">if set to <c>true</c> [who].</param>
        private static void SetFlags(string flags, ChannelUser channelUser, bool who)
        {
            var prefix = channelUser.Server.UserPrefix.ToCharArray();

            // For WHO replies, keeps only the flag characters that appear in the server's
            // UserPrefix, so other letters in the reply do not block the match below.
            if (who)
            {
                string uprefix = channelUser.Server == null ? "@%+" : channelUser.Server.UserPrefix;
                var trimflags = new StringBuilder();

                for (var i = 0; i < flags.Length; i++)
                {
                    if (uprefix.IndexOf(flags[i]) > -1)
                        trimflags.Append(flags[i]);
                }

                flags = trimflags.ToString();
            }

            // Walks the prefix list in order and consumes the front flag character each time it
            // matches, so the flags must come in prefix order. With "@%+", the flags "@+" set
            // operator and voice, but "+@" sets only voice.
            for (var i = 0; i < prefix.Length; i++)
            {
                if (!flags.StartsWith(prefix[i].ToString(), StringComparison.Ordinal)) continue;
                var pp = GetCharFromPrefix(prefix[i], channelUser.Server);
                // A '\0' result means the prefix has no known mode letter, so nothing is set.
                if (pp == 0x00) continue;
                channelUser.ToggleFlag(pp.ToString(), true);
                channelUser.Server.UserPrefix.Contains(pp.ToString());
                switch (pp)
                {
                    case 'v':
                        channelUser.HasVoice = true;
                        break;
                    case 'h':
                        channelUser.IsHalfOperator = true;
                        break;
                    case 'o':
                        channelUser.IsOperator = true;
                        break;
                    case 'a':
                        channelUser.IsPOperator = true;
                        break;
                    case 'q':
                        channelUser.IsOwner = true;
                        break;
                    case 'y':
                        channelUser.IsCop = true;
                        break;
                }

                flags = flags.Substring(1);
            }
        }

        /// <summary>
        /// Gets the character.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        private static char GetHardCodedChar(char c)
        {
            // Fixed prefix-to-mode table used when a server gives no mapping; any other character
            // returns '\0'.
            switch (c)
            {
                case '+':
                    return 'v';

                case '%':
                    return 'h';

                case '@':
                    return 'o';

                case '!':
                case '&':
                    return 'a';

                case '*':
                case '.':
                case '~':
                    return 'q';

                default:
                    return '\0';
            }
        }

        /// <summary>
        /// Adds flag only if absent; removing deletes every occurrence. For example, ("ov", "o",
        /// false) gives "v". A multi-character flag is matched as a substring.
        /// </summary>
        internal static string ToggleFlag(string flags, string flag, bool plusorminus)
        {
            if (plusorminus)
            {
                if (flags.IndexOf(flag, StringComparison.Ordinal) == -1)
                    flags += flag;
            }
            else
            {
                if (flags.IndexOf(flag, StringComparison.Ordinal) > -1)
                    flags = flags.Replace(flag, string.Empty);
            }

            return flags;
        }

        private static void ChangeIal(User user, string ident, string hostname, string realname, string account,
                                      bool away, bool bot, string rawMessage, string rawBytes, string messageTags,
                                      DateTime serverTime, bool serverStamp, string awayMessage)
        {
            // Returns early when the stored values already match, before doing the per-field pass.
            if (user == null)
                return;

            if (user != null && (Strings.Compare(user.Host, hostname, true) &&
                                 Strings.Compare(user.Ident, ident, true) &&
                                 Strings.Compare(user.RealHost, realname, true) &&
                                 Strings.Compare(user.AccountName, account, true) &&
                                 user.IsAway == away && user.IsBot == bot))
                return;

            bool change = false;

            // Each differing field is copied onto the user and marks a change; the OnIalChanged
            // handler runs only if at least one field changed.
            if (!Strings.Compare(user.Host, hostname, true))
            {
                change = true;
                user.Host = hostname;
            }
            if (!Strings.Compare(user.Ident, ident, true))
            {
                change = true;
                user.Ident = ident;
            }
            if (!Strings.Compare(user.RealName, realname, true))
            {
                change = true;
                user.RealName = realname;
            }
            if (!Strings.Compare(user.AccountName, account, true))
            {
                change = true;
                user.AccountName = account;
            }
            if (user.IsAway != away)
            {
                change = true;
                user.IsAway = away;
            }
            if (user.IsBot != bot)
            {
                change = true;
                user.IsBot = bot;
            }
            if (!Strings.Compare(user.AwayMessage, awayMessage, true))
            {
                change = true;
                user.AwayMessage = awayMessage;
            }


            if (!change) return;

            // Runs the OnIalChanged handler on the main form's thread through Invoke, which waits
            // until the handler finishes.
            Options.Options.MainForm.Invoke((MethodInvoker) (() => Client.Events.OnIalChanged.IRCCore_OnIalChanged(user.Server, user,
                                       rawMessage, rawBytes, messageTags, serverTime, serverStamp)));
        }

        /// <summary>
        /// Returns when the nick already matches from under Strings.Compare with false. Otherwise
        /// it records the channel prefix for each of the user's channels, keyed by channel name,
        /// sets the user's nick to from and updates the server's user list.
        /// </summary>
        private static void ChangedNickCasing(User user, string from)
        {
            if (Strings.Compare(user.Nick, from, false))
                return;

            var oldNick = user.Nick;
            var channelPrefix = new SafeDictionary<string, string>();
            // Locks the user's channel list while collecting the per-channel prefixes.
            lock (user.Channels.SyncRoot)
            {
                foreach (string s in user.Channels.Keys)
                {
                    Channel.Channel key = user.Channels[s];
                    ChannelUser value = key.Users[from];
                    value.Nick = from;
                    key.Users.Change(from, from);

                    channelPrefix.Add(key.Name, value.ChannelPrefix);
                    value.Nick = from;
                    key.Users.Change(from, from);
                }

            }

            user.Nick = from;
            user.Server.Users.Change(user.Nick, from);

            // Passes the old nick and the collected prefixes to the nick-change handler, which
            // runs on the main form's thread.
            Options.Options.MainForm.Invoke((MethodInvoker) (() => Client.Events.OnNickChanged.IRCCore_OnNickChanged(user.Server, oldNick, from,
                                          channelPrefix)));
        }

        /// <summary>
        /// Disconnects all servers when disposing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Disposing drops every server without sending QUIT.
            if (disposing)
                DisconnectAll(false, string.Empty);
        }

        #region Private Events

        private void Connecting(object sender, EventArgs e)
        {
            if (OnConnecting != null)
                OnConnecting(sender, e);
        }

        private void LookingUp(object sender, EventArgs e)
        {
            if (OnLookingUp != null)
                OnLookingUp(sender, e);
        }
     
        /// <summary>
        /// The cast throws if sender is not a Server; a null sender returns.
        /// </summary>
        private void Connected(object sender, EventArgs e)
        {
            var s = (Server) sender;
            if (s == null)
                return;

            WriteLine(s, "OnConnected running");
            // On TLS connections this starts capability negotiation with "CAP LS 302", after
            // clearing the requested and available lists and setting CapSent. OnConnected is not
            // raised on this path.
            if (s.IsUsingTls)
            {
                s.CapSent = true;
                s.CapsRequested.Clear();
                s.CapsAvailable.Clear();             
                s.SendRaw("CAP LS 302", false, true);
            }
            else
            {
                // On non-TLS connections OnConnected is raised at once, which signals that login
                // can proceed.
                if (OnConnected != null)
                    OnConnected(sender, e);

                WriteLine(s, "OnConnected server = ok, sent login info");
            }
        }

        private void Disconnect(object sender, EventArgs e)
        {
            // OnDisconnect is raised before channels and users are cleared, so subscribers still
            // see them.
            if (OnDisconnect != null)
                OnDisconnect(sender, e);

            var s = (Server) sender;
            if (s == null)
                return;
            s.Channels.Clear();
            s.Users.Clear();
        }

        private void ServerOnServerError(object sender, EventArgs e)
        {
            var s = (Server) sender;
            if (s == null) return;
            // A server whose error is None is ignored.
            if (s.Error == Core.ServerError.None)
                return;

            WriteLine(s, string.Format("OnError called Error = {0}", GetError(s.Error)));

            switch (s.Error)
            {
                case Core.ServerError.ConnectError:
                    if (OnConnectError != null)
                        OnConnectError(s, EventArgs.Empty);
                    break;
                case Core.ServerError.HostNotFound:
                case Core.ServerError.PingTimeout:
                    if (OnConnectionError != null)
                        OnConnectionError(s, EventArgs.Empty);
                    break;
                // Certificate and STARTTLS errors raise OnConnectError and end without the retry
                // logic below.
                case Core.ServerError.ClientCertificate:
                case Core.ServerError.ServerCertificate:
                case Core.ServerError.Starttls:
                    if (OnConnectError != null)
                        OnConnectError(s, EventArgs.Empty);
                    s.Disconnect(false);
                    return;
                // SASL errors raise OnConnectionError and also end without the retry logic.
                case Core.ServerError.Sasl:
                    if (OnConnectionError != null)
                        OnConnectionError(s, EventArgs.Empty);
                    s.Disconnect(false);
                    return;
            }

            // ConnectError, HostNotFound, PingTimeout and any other error reach this point, where
            // the retry decision is made.
            if (autoReconnect)
            {
                WriteLine(s, "AutoReconnect enabled");
                // The error is reset so the reconnect attempt starts clean.
                s.Error = Core.ServerError.None;
                WriteLine(s, string.Format("AutoReconnect: {0} <= {1}", s.Retrys, autoRetrys));

                // An autoRetrys of 0 means no limit. Otherwise, with autoRetrys 3, a server whose
                // Retrys is 3 is retried and one at 4 gives up. Retrys is not increased in this
                // method.
                if (autoRetrys == 0 || s.Retrys <= autoRetrys)
                {
                    WriteLine(s, "AutoReconnect: disconnecting");
                    // IsReconnecting is set before Disconnect(true), so the server is already
                    // marked as reconnecting when it is torn down.
                    s.IsReconnecting = true;
                    s.Disconnect(true);
                }
                else
                {
                    WriteLine(s, "No retry?");
                    s.IsReconnecting = false;
                    s.Disconnect(false);
                }
            }
            else
            {
                // With auto-reconnect off, OnConnectionError is raised here even if the switch
                // above already raised an error event.
                if (OnConnectionError != null)
                    OnConnectionError(s, EventArgs.Empty);
                WriteLine(s, "AutoReconnect disabled");
                s.Disconnect(false);
            }
        }

        #endregion
    }
}
