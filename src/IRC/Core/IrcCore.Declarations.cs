/*
 * Holds the IRC core's shared state: a strict UTF-8 encoding, a global raw-log buffer, static
 * retry, proxy and buffer defaults, a server dictionary and small event-argument types. The
 * protocol methods pass server writes, reconnects and raw reads on to IrcCore's own events.
 * InsertRaw rebuilds the message text of error and raw lines and hands it to the error or raw
 * handler on the main form's thread. The utility methods remove a channel along with users who no
 * longer share any channel, split CAP REQ lines to fit the server line length, format connection
 * errors, normalise network names and look up channel list masks.
 */
#region

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Client.Events;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.Proxy;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

#endregion

namespace ZensaLix.IRC.Core
{
    internal sealed partial class IrcCore
    {
        #region Declarations

        /// <summary>
        /// Both fallbacks are exception fallbacks, so invalid UTF-8 input or unencodable text
        /// throws instead of being silently replaced.
        /// </summary>
        internal static readonly Encoding Utf8Encoding = Encoding.GetEncoding(Encoding.UTF8.CodePage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);

        /// <summary>
        /// Static and shared by all servers, unlike the per-server Server.RawlogBuffer that
        /// WriteLine fills.
        /// </summary>
        internal static readonly SafeList<RawlogLine> RawlogBuffer = new SafeList<RawlogLine>();

        internal static bool UseServerTime = true;

        private readonly Dictionary<string, Server> servers = new Dictionary<string, Server>();

        private static bool autoRetry = true;
        private static int autoRetrys = 99;
        private static int autoRetryTime = 5;
        private static bool autoReconnect = true;

        private static int trackAwayMax = 100;

        private static int sendDelay = 200;

        /// <summary>
        /// Proxy defaults: no host, port 1080, HTTP protocol.
        /// </summary>
        private static string proxyHostname = string.Empty;
        private static int proxyPort = 1080;
        private static string proxyUsername = string.Empty;
        private static string proxyPassword = string.Empty;
        private static ProxyType proxyProtocol = ProxyType.Http;

        private static int rawlogMaxBuffer = 100;

        /// <summary>
        /// Carries the undecoded bytes of a line read from a server, as passed to OnReadRawLine.
        /// </summary>
        internal class RawDataArgs : EventArgs
        {
            public RawDataArgs(Server server, byte[] bytes)
            {
                Server = server;
                Bytes = bytes;
            }

            public Server Server { get; set; }

            public byte[] Bytes { get; set; }
        }

        /// <summary>
        /// Properties are settable, so a handler of OnBeforeWriteLine that receives this object can
        /// replace Data or EatData.
        /// </summary>
        internal class StringDataArgs : EventArgs
        {
            public StringDataArgs(Server server, string data, EatData eatData)
            {
                Server = server;
                Data = data;
                EatData = eatData;
            }

            public Server Server { get; set; }

            public string Data { get; set; }

            public EatData EatData { get; set; }
        }

        internal class LoginInfo
        {
            internal string Username;
            internal string Password;

            internal LoginInfo(string username, string password)
            {
                this.Username = username;
                this.Password = password;

                // With no username, the password is read as "user:pass". For example, username ""
                // and password "user1:pw" give Username "user1" and Password "pw". Without a
                // colon, both fields hold the whole password string.
                if (string.IsNullOrEmpty(username))
                {
                    this.Username = password;
                    var offset = password.IndexOf(":", StringComparison.Ordinal);
                    if (offset > -1)
                    {
                        this.Username = password.Substring(0, offset);
                        // Step past the colon. Only the first colon splits, so "a:b:c" gives
                        // Username "a" and Password "b:c".
                        offset++;
                        this.Password = password.Substring(offset, password.Length - offset);
                    }
                }
            }
        }

        /// <summary>
        /// One line of the raw log: the text, whether it was sent (true) or received, and when.
        /// </summary>
        internal class RawlogLine
        {
            internal bool IsOut { get; set; }

            internal string Line { get; set; }

            internal DateTime Timestamp { get; set; }
        }

        #endregion

        #region IrcCore

        public IrcCore()
        {
        }

        #endregion

        #region Protocol

        private void InsertRaw(string[] param, bool isError, string serverLine, ServerEventArgs.ReadLineEventArgs e, User user, bool ignore, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags, string address, string fullAddress, int start)
        {
            var message = new StringBuilder();
            var colonIndex = -1;

            // Tokens from start onward are joined with single spaces. The first token that begins
            // with ':' loses that colon, and later tokens are copied as they are, even if they
            // begin with ':'.
            for (var i = start; i < param.Length; i++)
            {
                // Concatenate strings starting with :
                if (colonIndex == -1 && param[i].StartsWith(":", StringComparison.Ordinal))
                {
                    message.Append(param[i].Substring(1));
                    if (i < param.Length - 1)
                        message.Append(' ');
                    colonIndex = i;
                }
                else
                {
                    // Remove ER ":" string from message
                    if (isError && param.Length - 1 > i + 1 && i == 3 && param[i + 1].StartsWith(":", StringComparison.Ordinal))
                        continue;

                    message.Append(param[i]);
                    if (i < param.Length - 1)
                        message.Append(' ');
                }
            }

            if (isError)
            {
                var message1 = colonIndex == 4 ? string.Format("{0} {1}", param.Length > 3 ? param[3] : string.Empty, message) : message.ToString();
                // Control.Invoke runs the handler on the UI thread and blocks the calling thread
                // until it returns. param[1] is passed as the numeric or command.
                Options.Options.MainForm.Invoke(new MethodInvoker(() =>
                    OnError.IRCCore_OnError(e.Server, user, param[1], message1, serverLine, e.RawLine, ignore, localTime, serverTime, serverStamp, messageTags)));
            }
            else
            {
                var message1 = message.ToString();
                // With a ':' prefix, param[1] is the command. Otherwise param[0] is used.
                var raw = param.Length > 1 ? param[1] : param[0];

                // A line without a prefix is taken as "COMMAND args". The message is the remaining
                // tokens joined as they are, so "PING :abc" gives raw "PING" and message ":abc"
                // with its colon kept.
                if (!serverLine.StartsWith(":", StringComparison.Ordinal) && param.Length > 1)
                {
                    raw = param[0];
                    message1 = string.Join(" ", param, 1, param.Length - 1);
                }
                Options.Options.MainForm.Invoke(new MethodInvoker(() =>
                    OnRaw.IRCCore_OnRaw(e.Server, user, raw, message1, serverLine, e.RawLine, ignore, localTime, serverTime, serverStamp, messageTags, address, fullAddress)));
            }
        }

        private void WriteLine(object sender, ServerEventArgs.WriteLineEventArgs e)
        {
            OnWriteLine?.Invoke(e.Server, e);

            // Runs after the OnWriteLine handlers and records the line as outgoing (true) in that
            // server's own buffer.
            UpdateRawlogBuffer(e.Line, true, e.Server.RawlogBuffer);
        }

        private void Reconnecting(object sender, EventArgs e)
        {
            OnReconnect?.Invoke(sender, e);
        }

        private void ServerOnBeforeWriteLine(StringDataArgs e)
        {
            OnBeforeWriteLine?.Invoke(e);
        }

        private void RawReadLine(object sender, RawDataArgs e)
        {
            OnReadRawLine?.Invoke(sender, e);
        }

        #endregion

        #region Utilities

        // Remove a channel from a server (also removes users from the server)
        private static void RemoveChannel(Server server, string channelName)
        {
            // Deletions are gathered into a list, because removing from server.Users inside the
            // foreach would break the enumeration. A user leaves server.Users only when this was
            // their last channel and no window exists for them, such as a query.
            lock (server.Users.SyncRoot)
            {
                var usersToDelete = new List<string>();

                foreach (var userHost in server.Users.Keys)
                {
                    var user = server.Users[userHost];
                    if (user.Channels.ContainsKey(channelName))
                    {
                        user.Channels.Remove(channelName);
                        if (user.Channels.Count == 0)
                        {
                            // Check no query exists
                            if (WindowControl.FindWindow(userHost, server) == null)
                                usersToDelete.Add(userHost);
                        }
                    }
                }

                for (var i = 0; i < usersToDelete.Count; i++)
                    server.Users.Remove(usersToDelete[i]);
            }

            // Done after the users lock is released.
            server.Channels.Remove(channelName);
        }

        // Split supported caps up due to line limits
        private static void SplitCaps(Server server, CsList caps)
        {
            // The 9 covers "CAP REQ :". For example, a LineLength of 512 with a two-character
            // newline leaves 501 bytes for the caps.
            var lineLimit = server.LineLength - Environment.NewLine.Length - 9; // - length of CAP REQ :
            var sb = new StringBuilder();
            var sbLength = 0;

            for (var i = 0; i < caps.Count; i++)
            {
                // Counted in bytes of the server's encoding, plus 1 for the separating space.
                var wordLength = server.Encoding.GetByteCount(caps[i]) + 1;

                // The current batch is sent before the cap that would overflow it, so that cap
                // starts the next line. Trim drops the trailing space.
                if (sbLength + wordLength > lineLimit)
                {
                    server.SendRaw("CAP REQ :" + sb.ToString().Trim(), false, true);
                    sbLength = 0;
                    sb.Length = 0;
                }

                sbLength += wordLength;
                sb.Append(caps[i]);
                sb.Append(' ');
            }

            // Sends whatever is left after the loop.
            if (sb.Length > 0)
            {
                server.SendRaw("CAP REQ :" + sb.ToString().Trim(), false, true);
            }
        }

        /// <summary>
        /// Returns the enum name followed by a short description. Values without a case return only
        /// the name.
        /// </summary>
        private static string GetError(ServerError errorCode)
        {
            switch (errorCode)
            {
                case ServerError.ConnectError:
                    return errorCode + " (Connect error)";
                case ServerError.HostNotFound:
                    return errorCode + " (Host not found)";
                case ServerError.ReadError:
                    return errorCode + " (Read error)";
                case ServerError.WriteError:
                    return errorCode + " (Write error)";
                case ServerError.PingTimeout:
                    return errorCode + " (Ping timeout)";
                case ServerError.ClientCertificate:
                    return errorCode + " (Invalid client certificate)";
                case ServerError.ServerCertificate:
                    return errorCode + " (Invalid server certificate)";
                case ServerError.Starttls:
                    return errorCode + " (STARTTLS)";
                case ServerError.Sasl:
                    return errorCode + " (SASL)";
                default:
                    return errorCode.ToString();
            }
        }

        internal static void SetNetworkName(string network, Server server)
        {
            // Turns the ISUPPORT "\x20" escape and real spaces into underscores and drops '$' and
            // '%', so "Example Net" becomes "Example_Net". Only NetworkFromServer is set here.
            server.NetworkFromServer = network.Replace("\\x20", "_").Replace(" ", "_").Replace("$", string.Empty).Replace("%", string.Empty);
        }

        private static void SetNetworkNameText(string network, Server server)
        {
            // Applies the same rules but stores the result in Network.
            server.Network = network.Replace("\\x20", "_").Replace(" ", "_").Replace("$", string.Empty).Replace("%", string.Empty);
        }

        /// <summary>
        /// Returns the index of the first mask that Strings.Compare matches with its flag set to
        /// true, or -1 when none matches.
        /// </summary>
        private static int CheckChannelListMask(System.Collections.ObjectModel.Collection<Channel.ChannelMask> masks, string mask)
        {
            for (var i = 0; i < masks.Count; i++)
            {
                if (Strings.Compare(masks[i].Mask, mask, true))
                    return i;
            }
            return -1;
        }

        #endregion
    }
}
