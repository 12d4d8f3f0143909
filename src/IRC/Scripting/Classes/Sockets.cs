/*
 * Implements the script socket layer: TCP connect, listen and accept, UDP send and listen, reading
 * and writing, pause, mark, rename, close and list commands, and lookups of adapters, IP types and
 * free ports. Every open socket is a Sock stored by name in the shared List. The commands create
 * or find entries there, and background threads (RunLoop, ListenRunLoop, UdpListenRunLoop)
 * connect, accept or receive. Those threads then go through MainForm.Invoke to append bytes to the
 * socket's Incomming buffer and to fire the SOCKOPEN, SOCKREAD, UDPREAD, SOCKLISTEN and SOCKCLOSE
 * script events. Scripts drain Incomming with SockRead, while SockWrite queues bytes in
 * QuededSockWrite for the SockWrite(window) overload to flush. Removing a name from List is the
 * shared stop signal: each loop tests List.ContainsValue and winds down once its Sock is gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// All members are static and share only List. Command handlers start parsing at index 1, so
    /// param[0] is never read as an argument.
    /// </summary>
    internal static class Sockets
    {
        /// <summary>
        /// Default byte count for /sockread into a binary variable when no size is given. For
        /// example, a 10000-byte queue is drained by three plain reads of 4096, 4096 and 1808
        /// bytes.
        /// </summary>
        private const int Maxbuffer = 4096;
        /// <summary>
        /// Chunk size for each SslStream.Read in RunLoop. Plain TCP reads instead size their buffer
        /// from Socket.Available.
        /// </summary>
        private const int MaxbufferSsl = 2048;

        /// <summary>
        /// Registry of every open socket, keyed by script name. Membership is the liveness flag:
        /// reader, listener and UDP threads test ContainsValue on each pass and stop once the entry
        /// is removed. Loops over it copy Keys to an array first and recheck each key with
        /// ContainsKey, so entries removed during the loop do not disturb enumeration.
        /// </summary>
        internal static readonly SafeDictionary<string, Sock> List = new SafeDictionary<string, Sock>();

        /// <summary>
        /// Creates the SslStream for an outgoing /sockopen -e connection and supplies its
        /// certificate check. RunLoop builds one wrapper per connection, so the target fields set
        /// in GetSslStream belong to that single handshake.
        /// </summary>
        internal sealed class SslStreamWrapper
        {
            /// <summary>
            /// 0 rejects any certificate with policy errors, 1 asks the user through
            /// SslCertificateDisplay, and 2 accepts every certificate. RunLoop derives the value
            /// from ServerOptions.ValidateCertificates and the -s, -w and -a or -I switches.
            /// </summary>
            private readonly int validateCertificates;
            /// <summary>
            /// Only forwarded to the certificate dialog. It is set by the /sockopen -p switch.
            /// </summary>
            private readonly bool preventCertCache;

            /// <summary>
            /// hostTarget is the name the user typed and serves as the key into
            /// ServerOptions.Certificates. host is the DNS-resolved name shown in the dialog, and
            /// port is the remote port. All three are written by GetSslStream before the handshake
            /// reads them in the callback.
            /// </summary>
            private string hostTarget;
            private string host;
            private int port;

            internal SslStreamWrapper(int validateCertificates, bool preventCertCache)
            {
                this.validateCertificates = validateCertificates;
                this.preventCertCache = preventCertCache;
            }

            /// <summary>
            /// Records the target for the callback, then wraps the connected socket in a
            /// NetworkStream. Mode 2 attaches a callback that returns true for any certificate;
            /// otherwise CertificateValidationCallBack decides. leaveInnerStreamOpen is false, so
            /// disposing the SslStream also disposes the NetworkStream.
            /// </summary>
            internal SslStream GetSslStream(string hostTarget, string host, int port, Socket socket)
            {
                this.hostTarget = hostTarget;
                this.host = host;
                this.port = port;
                return validateCertificates != 2 ? new SslStream(new NetworkStream(socket), false, CertificateValidationCallBack) : new SslStream(new NetworkStream(socket), false, (a, b, c, d) => true);
            }

            /// <summary>
            /// Runs during AuthenticateAsClient on the RunLoop thread. A certificate without policy
            /// errors is always accepted, and in mode 0 one with errors is always rejected.
            /// Otherwise a fingerprint stored for hostTarget accepts it, and failing that the user
            /// decides.
            /// </summary>
            private bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                    return true;

                // Reject invalid certificates without asking.
                if (validateCertificates == 0)
                    return false;

                // GetCertHashString returns the fingerprint as plain hex. It is reformatted below
                // so it can be compared with stored fingerprints and displayed.
                string hash = certificate.GetCertHashString();

                // Inserts a colon after every two characters and trims the trailing one. For
                // example, A1B2C3 becomes A1:B2:C3, and an odd-length tail keeps its single
                // character. An empty hash is left as it is.
                StringBuilder sb = new StringBuilder();
                if (!String.IsNullOrEmpty(hash))
                {
                    for (int i = 0; i < hash.Length; i += 2)
                    {
                        sb.Append(hash[i]);
                        if (i + 1 < hash.Length)
                            sb.Append(hash[i + 1]);
                        sb.Append(':');
                    }
                    // The formatted value is used both for the stored-fingerprint lookup below and
                    // in the dialog.
                    hash = sb.ToString().TrimEnd(':');
                }

                // Stored hash
                if (ServerOptions.Certificates.ContainsKey(hostTarget) && Strings.Compare(ServerOptions.Certificates[hostTarget], hash, true))
                    return true;

                // Reached only when no fingerprint saved under the typed host name matched. result
                // is captured by the lambda and written on the UI thread. Because Invoke waits for
                // the delegate, the TLS handshake stays blocked until the dialog closes, and any
                // answer other than OK rejects the certificate.
                bool result = false;
                bool isValid;
                // isValid comes back from BuildCertificateString and is passed to the dialog along
                // with the formatted description.
                string desc = ServerOptions.BuildCertificateString(certificate, hostTarget, host, out isValid);
                Options.Options.MainForm.Invoke(new MethodInvoker(() =>
                {
                    // Calls MainFormToggleDisplay when the main window is minimised or not
                    // visible, before the modal dialog is shown over the top form.
                    if (Options.Options.MainForm.WindowState == FormWindowState.Minimized || !Options.Options.MainForm.Visible)
                        Options.Options.MainForm.MainFormToggleDisplay(Options.Options.MainForm, new EventArgs());
                    // Certificate Mismatch
                    if (new SslCertificateDisplay(hostTarget, "+" + port, hash, desc, false, false, isValid, preventCertCache).ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) == DialogResult.OK)
                        result = true;
                }));
                return result;
            }
        }

        /// <summary>
        /// Reads data from a given IRC socket
        /// </summary>
        /// <param name="param">Command Parameters</param>
        /// <param name="script">Script that issued command</param>
        /// <param name="line">Line number</param>
        internal static void SockRead(string[] param, Script script, int line)
        {
            // Expands identifiers in every word except the first (the command) and the last (the
            // target variable), so the variable name itself is not evaluated here. A halt or error
            // raised while evaluating aborts the read.
            if (param.Length > 1)
            {
                // Parse any identifiers that occur before data id parameter
                for (int k = 1; k < param.Length - 1; k++)
                {
                    List<StringToken> stringTokens = MetaIdentifiers.ParseIdentifiers(param[k], false, false, null);
                    param[k] = MetaIdentifiers.ExecuteIdentifiers(script, line, stringTokens, false);
                    if (script.Halt || script.Error || script.FakeHalt)
                        return;
                }
            }
            // Evaluated words may contain spaces or be empty, so the array is rebuilt by joining
            // and re-splitting. After this, a switch word, size word or name may come from an
            // identifier's value.
            param = String.Join(" ", param).Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            // i walks the argument words in order: optional switch word, optional numeric size,
            // then the variable name.
            int i = 1;
            bool storeInBVar = false;

            bool advancedSockRead = false;
            int maxbuffer = Maxbuffer;

            // Check commands
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                // -n makes a binary read stop after the first line feed instead of at the byte
                // count. -f lets a text or -n read that finds no line feed take the whole queue.
                // Other letters are ignored.
                for (int n = 0; n < param[i].Length; n++)
                {
                    switch (param[i][n])
                    {
                        case 'n':
                            storeInBVar = true;
                            break;
                        case 'f':
                            advancedSockRead = true;
                            break;
                    }
                }
                i++;
            }

            // Nothing left after the switches means no target variable was given.
            if (i >= param.Length)
            {
                Scripting.ShowScriptError(script, "/sockread: " + Language.InsufficientParameters, line);
                return;
            }

            // Buffer Size
            if (Num.IsIntNumeric(param[i]))
            {
                // An integer word before the name replaces the 4096 default. Only the plain binary
                // read below uses it; -n and text reads compute their own length.
                maxbuffer = Num.ToInt(param[i], Maxbuffer);
                i++;
            }

            // The read comes from script.Socket, the socket attached to the running script.
            // Without one the command reports an error, since no socket name is taken.
            if (script == null || script.Socket == null)
            {
                Scripting.ShowScriptError(script, "/sockread: " + Language.SocketUnavailable, line);
                return;
            }

            // LastBytes is reset before the empty check, so a read on an empty queue reports zero
            // bytes and leaves the variable unchanged.
            script.Socket.LastBytes = 0;

            if (script.Socket.Incomming.Count <= 0)
                return;

            string name = param[i];
            i++;

            // Handles the form %size &var. When a % word is followed by a & word, the % variable
            // is evaluated and, if numeric, becomes the byte count, and the & word becomes the
            // target. For example, with %n set to 100, /sockread %n &buf reads 100 bytes into
            // &buf.
            if (name.StartsWith("%", StringComparison.Ordinal) && i < param.Length && param[i].StartsWith("&", StringComparison.Ordinal))
            {
                List<StringToken> stringTokens = MetaIdentifiers.ParseIdentifiers(name, false, false, null);
                string buffer2 = MetaIdentifiers.ExecuteIdentifiers(script, line, stringTokens, false);
                if (Num.IsNumeric(buffer2))
                    maxbuffer = Num.ToInt(buffer2, Maxbuffer);
                name = param[i];
            }
            if (String.IsNullOrEmpty(name))
                return;

            // The first character picks the target: % stores one decoded text line, & stores raw
            // bytes, and anything else is rejected.
            switch (name[0])
            {
                case '%':
                    // size starts as 0, or as the whole queue with -f, and is replaced by the
                    // length through the first line feed. For example, the queue a b CR LF c d (6
                    // bytes) gives size 4: the variable gets ab, two bytes stay queued and
                    // LastBytes is 4. With no line feed and no -f, nothing is consumed and the
                    // variable is set to empty text.
                    int size = advancedSockRead ? script.Socket.Incomming.Count : 0;
                    for (int j = 0; j < script.Socket.Incomming.Count; j++)
                    {
                        if (script.Socket.Incomming[j] != '\n')
                            continue;
                        size = j + 1;
                        break;
                    }
                    string tmp = String.Empty;
                    // A UTF-8 encoding that throws on malformed bytes, so invalid input reaches
                    // the Encoding.Default fallback instead of being silently replaced.
                    Encoding IRCEncoder = Encoding.GetEncoding(Encoding.UTF8.CodePage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
                    try
                    {
                        // GetRange returns a copy, so decoding does not touch the queue. The line
                        // ending is trimmed from the decoded text.
                        tmp = (IRCEncoder.GetString(script.Socket.Incomming.GetRange(0, size).ToArray())).TrimEnd('\r', '\n');
                    }
                    catch (DecoderFallbackException)
                    {
                        // UTF8 failed, try with @Default
                        try
                        {
                            tmp = (Encoding.Default.GetString(script.Socket.Incomming.GetRange(0, size).ToArray())).TrimEnd('\r', '\n');
                        }
                        catch (DecoderFallbackException)
                        {
                        }
                    }
                    // The bytes are removed whether or not decoding succeeded. If both decoders
                    // throw, the line is still consumed and the variable gets empty text.
                    script.Socket.Incomming.RemoveRange(0, size);
                    script.Socket.LastBytes = size;
                    // Builds a /set command line and splits it on single spaces, so the variable
                    // is assigned through the same path as a script /set.
                    UserVariables.Set(("/set " + name + " " + tmp).Split(' '), WindowControl.SelectedWindow, script, line);
                    break;
                case '&':
                    byte[] buffer;

                    // With -n, the count becomes the length through the first line feed (or the
                    // whole queue with -f, or zero with neither), replacing any explicit size.
                    if (storeInBVar)
                    {
                        maxbuffer = advancedSockRead ? script.Socket.Incomming.Count : 0;
                        for (int j = 0; j < script.Socket.Incomming.Count; j++)
                        {
                            if (script.Socket.Incomming[j] != '\n') continue;
                            maxbuffer = j + 1;
                            break;
                        }
                        // TrimCrlF works on the GetRange copy and overwrites a trailing LF, and
                        // the CR before it, with zero bytes, so the stored buffer keeps its
                        // length. For example, a b CR LF is stored as a b 0 0, while all four
                        // bytes leave the queue.
                        buffer = TrimCrlF(script.Socket.Incomming.GetRange(0, maxbuffer)).ToArray();
                        maxbuffer = maxbuffer > script.Socket.Incomming.Count ? script.Socket.Incomming.Count : maxbuffer;
                        script.Socket.Incomming.RemoveRange(0, maxbuffer);
                    }
                    else
                    {
                        // Plain binary read: at most maxbuffer bytes, clamped to what is queued.
                        // For example, 100 queued bytes with the default 4096 takes all 100.
                        maxbuffer = maxbuffer > script.Socket.Incomming.Count ? script.Socket.Incomming.Count : maxbuffer;
                        buffer = script.Socket.Incomming.GetRange(0, maxbuffer).ToArray();
                        script.Socket.Incomming.RemoveRange(0, maxbuffer);
                    }
                    // LastBytes counts the bytes taken from the queue, including the line ending
                    // for -n.
                    script.Socket.LastBytes = maxbuffer;

                    // Do this directly right here for speed!
                    UserVariable bVar;
                    // Binary variables are reused by name. The existing buffer is cleared and
                    // refilled rather than replaced, so every reference to that UserVariable sees
                    // the new content.
                    if (script.BinaryVariables.ContainsKey(name))
                    {
                        bVar = script.BinaryVariables[name];
                    }
                    else
                    {
                        bVar = new UserVariable(name);
                        script.BinaryVariables.Add(name, bVar);
                    }
                    bVar.Bvalue.Clear();
                    bVar.Bvalue.AddRange(buffer);
                    break;
                default:
                    Scripting.ShowScriptError(script, "/sockread: " + Language.InvalidParameters, line);
                    break;
            }
        }

        /// <summary>
        /// Udp
        /// </summary>
        /// <param name="param">Command Parameters</param>
        /// <param name="server">IRC Server</param>
        /// <param name="script">Script that issued command</param>
        /// <param name="line">Line number</param>
        internal static void SockUdp(string[] param, Server server, Script script, int line)
        {
            // At least a socket name is required.
            if (param.Length < 2)
            {
                Scripting.ShowScriptError(script, "/sockudp: " + Language.InsufficientParameters, line);
                return;
            }

            int i = 1; // Parameter word index
            bool bindport = false;
            bool newLine = false;
            bool textParam = false;
            bool keepOpen = false;
            bool useBindIp = false;
            bool dualStack = false;
            int bindport2 = 0;
            IPAddress remoteIpAddress = null;
            IPAddress bindIp = null;

            // Check commands
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                // -b takes a byte count for a binary payload, -n appends a newline, -t sends &
                // text literally, -k keeps the socket open as a listener, -d takes a bind address
                // and -u opens a dual-stack IPv6 socket.
                for (int n = 0; n < param[i].Length; n++)
                {
                    switch (param[i][n])
                    {
                        case 'b':
                            bindport = true;
                            break;
                        case 'n':
                            newLine = true;
                            break;
                        case 't':
                            textParam = true;
                            break;
                        case 'k':
                            keepOpen = true;
                            break;
                        case 'd':
                            useBindIp = true;
                            break;
                        case 'u':
                            dualStack = true;
                            break;
                    }
                }
                i++;
            }

            // With -d the next word must be an IP address; a parse failure ends the command.
            if (useBindIp)
            {
                try
                {
                    bindIp = IPAddress.Parse(param[i]);
                }
                catch (Exception)
                {
                    Scripting.ShowScriptError(script, "/sockdup: " + Language.InvalidParameters, line);
                    return;
                }
                i++;
            }

            string name = param[i];
            i++;

            // An integer right after the name is the local port. Giving one without -d binds to
            // 0.0.0.0.
            int localPort = 0;
            if (i < param.Length && Num.IsIntNumeric(param[i]))
            {
                localPort = Num.ToInt(param[i], 0);
                if (bindIp == null)
                    IPAddress.TryParse("0.0.0.0", out bindIp);
                i++;
            }
            // The next word is the remote address. An unparsable value leaves remoteIpAddress null
            // but is still consumed, so the following word is still taken as the port.
            if (i < param.Length)
            {
                try
                {
                    remoteIpAddress = IPAddress.Parse(param[i]);
                }
                catch (Exception)
                {
                }
                i++;
            }

            // Remote port; Num.ToInt turns a non-number into 0.
            int port = 0;
            if (i < param.Length)
            {
                port = Num.ToInt(param[i], 0);
                i++;
            }

            // With -b, the word after the port is the byte count for a binary variable.
            if (bindport && i < param.Length)
            {
                bindport2 = Num.ToInt(param[i], 0);
                i++;
            }

            Sock Socket;
            // Open New Socket
            if (List.ContainsKey(name))
            {
                // An existing UDP socket keeps its binding; only the destination for this send
                // changes.
                Socket = List[name];
                Socket.RemoteIpAddress = remoteIpAddress;
                Socket.RemotePort = port;
            }
            else
            {
                // The entry is registered before any OS socket exists, so the payload queued below
                // has a place to wait. The entry is removed again if socket creation fails.
                List.Add(name, new Sock(name, true));
                Socket = List[name];
                Socket.LocalIpAddress = bindIp;
                Socket.LocalPort = localPort;
                Socket.RemoteIpAddress = remoteIpAddress;
                Socket.RemotePort = port;
                Socket.Udp = true;
                Socket.BindIp = bindIp;
                Socket.BindPort = localPort;
                Socket.UseBindIp = useBindIp;
                Socket.DualStack = dualStack;
                // UseUpnp is set on every UDP socket created here.
                Socket.UseUpnp = true; // was not created, default to true

                if ((Upnp.UsePnpIp && Socket.Keep)) Upnp.Add(port, "UDP", bindIp?.ToString() ?? String.Empty);
            }
            // data param
            if (i < param.Length)
            {
                // Everything after the port (and the -b count) is the payload. -n adds
                // Environment.NewLine unless the payload already ends with one.
                string data = String.Join(" ", param, i, param.Length - i);
                if (newLine && !data.EndsWith(Environment.NewLine, StringComparison.Ordinal))
                    data += Environment.NewLine;

                // A payload starting with & names a binary variable unless -t is given. With -b
                // the count is clamped to the variable's length, and without -b the whole variable
                // is queued. For example, a 100-byte variable with -b 40 queues 40 bytes. Each
                // queued entry carries this send's remote address and port.
                if (!textParam && data.StartsWith("&", StringComparison.Ordinal))
                {
                    if (script == null || !script.BinaryVariables.ContainsKey(param[i]))
                    {
                        Scripting.ShowScriptError(script, "/sockwrite: '" + param[i] + "' does not exist", line);
                        return;
                    }
                    // Set buffer size if default passed ($null).
                    if (!bindport || bindport2 > script.BinaryVariables[data].Bvalue.Count)
                        bindport2 = script.BinaryVariables[data].Bvalue.Count;
                    Socket.QuededSockWrite.Add(new QuededSockWrite { IpAddress = remoteIpAddress, Port = port, OutGoing = new List<byte>(script.BinaryVariables[data].Bvalue.GetRange(0, bindport2)) });
                }
                else
                    Socket.QuededSockWrite.Add(new QuededSockWrite { IpAddress = remoteIpAddress, Port = port, OutGoing = new List<byte>(Encoding.UTF8.GetBytes(data)) });
            }

            // Open New Socket
            if (Socket.Socket != null)
            {
                // For an existing socket: connect it to the new remote endpoint unless -k was
                // given, then return without creating a socket or starting a loop.
                if (remoteIpAddress != null && port > 0 && Socket.Udp && !keepOpen)
                {
                    try
                    {
                        Socket.Socket.Connect(new IPEndPoint(remoteIpAddress, port));
                    }
                    //Can cause an error DataAvailable=false due to data being sent before callback can start reading.
                    catch (Exception)
                    {

                    }
                }

                return;
            }

            try
            {
                // Creates the datagram socket with two-minute send and receive timeouts. -u uses
                // an IPv6 socket with DualMode set, so IPv4 peers can use it too.
                Socket createdSocket;
                if (Socket.DualStack)
                {
                    createdSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
                    createdSocket.DualMode = Socket.DualStack;
                }
                else
                {
                    createdSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                }
                createdSocket.ReceiveTimeout = 120000; // 2 Minutes
                createdSocket.SendTimeout = 120000; // 2 minutes

                // Bound only when a local address is set, by -d or by giving a local port. With no
                // local port, the remote port is used as the local one.
                if (Socket.LocalIpAddress != null)
                    createdSocket.Bind(new IPEndPoint(Socket.LocalIpAddress, Socket.LocalPort > 0 ? Socket.LocalPort : Socket.RemotePort));

                Socket.Socket = createdSocket;
            }
            catch
            {
                // Any failure while creating or binding drops the registered entry, so the name
                // can be used again.
                if (List.ContainsKey(name))
                    List.Remove(name);
                Scripting.ShowScriptError(script, $"/sockudp: port error", line);
                return;
            }

            // Keep is the flag the read loops test to stay running.
            Socket.Keep = keepOpen;

            // -k with a local port and no remote address makes a pure listener, handled by
            // UdpListenRunLoop. Any other case goes through RunLoop, which connects to the remote
            // and flushes the queued sends on the UI thread.
            if (keepOpen && localPort > 0 && remoteIpAddress == null)
            {
                UdpListenRunLoop(name, server);
            }
            else
            {
                // RunLoop/Send From alias we need to delay the runloop until the alias has finished execuiting.
                if (script != null)
                {
                    script.RunAfter.Add("/!runloop " + name);
                }
                else
                {
                    RunLoop(name, server);
                }
            }
        }

        /// <summary>
        /// Writes data to a given IRC socket
        /// </summary>
        /// <param name="param">Command Parameters</param>
        /// <param name="window">IRC window issued from</param>
        /// <param name="script">Script that issued command</param>
        /// <param name="line">Line number</param>
        internal static void SockWrite(string[] param, string window, Script script, int line)
        {
            int i = 1;
            bool newLine = false;
            bool byteArray = false;
            bool textParam = false;
            bool addOnly = false;
            int maxBytes = 0;

            // Check commands
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                // -t sends text beginning with & literally, -n appends a newline, -b reads a byte
                // count after the name, and -a is passed to BinaryFiles.GetBytes.
                for (int n = 0; n < param[i].Length; n++)
                {
                    switch (param[i][n])
                    {
                        case 't':
                            textParam = true;
                            break;
                        case 'n':
                            newLine = true;
                            break;
                        case 'b':
                            byteArray = true;
                            break;
                        case 'a':
                            addOnly = true;
                            break;
                    }
                }
                i++;
            }

            // A name is required, plus a count with -b; for example, /sockwrite -b name fails
            // here. The payload itself may be empty.
            if ((byteArray && i + 2 > param.Length) || (!byteArray && i + 1 > param.Length))
            {
                Scripting.ShowScriptError(script, "/sockwrite: " + Language.InsufficientParameters, line);
                return;
            }

            string name = param[i];
            i++;
            // Extract Byte Size to Send
            if (byteArray)
            {
                // A count that is not a number becomes 0, which sends no bytes from a binary
                // variable.
                maxBytes = Num.ToInt(param[i], 0);
                i++;
            }

            string data = String.Join(" ", param, i, param.Length - i);
            if (newLine && !data.EndsWith(Environment.NewLine, StringComparison.Ordinal))
                data += Environment.NewLine;

            byte[] outgoing;
            // param[i] is the first payload word, so only a single-word & payload is looked up as
            // a binary variable.
            if (!textParam && data.StartsWith("&", StringComparison.Ordinal))
            {
                if (script == null || !script.BinaryVariables.ContainsKey(param[i]))
                {
                    Scripting.ShowScriptError(script, "/sockwrite: '" + param[i] + "' does not exist", line);
                    return;
                }
                // Set buffer size if default passed ($null).
                if (!byteArray || maxBytes > script.BinaryVariables[param[i]].Bvalue.Count)
                    maxBytes = script.BinaryVariables[param[i]].Bvalue.Count;
                outgoing = script.BinaryVariables[param[i]].Bvalue.GetRange(0, maxBytes).ToArray();
            }
            else
            {
                // Text payloads are converted by BinaryFiles.GetBytes.
                outgoing = BinaryFiles.GetBytes(data, addOnly);
            }

            // Send data on matched sockets
            int socknamecount = 0;
            // The name may contain wildcards. The same bytes are queued on every registered socket
            // whose name matches and whose OS socket exists.
            Regex reg = MetaRegexExt.WildCard(name, true);

            string[] keysList = new string[List.Keys.Count];
            List.Keys.CopyTo(keysList, 0);
            foreach (string item in keysList)
            {
                if (!List.ContainsKey(item)) continue;
                if (!reg.IsMatch(item)) continue;
                Sock oldSocket = List[item];
                if (oldSocket.Socket == null) continue;

                socknamecount++;

                // Appends to the newest pending write when there is one, so successive writes in
                // one script go out together in the next flush.
                if (oldSocket.QuededSockWrite.Count > 0)
                    oldSocket.QuededSockWrite[oldSocket.QuededSockWrite.Count - 1].OutGoing.AddRange(outgoing);
                else
                    oldSocket.QuededSockWrite.Add(new QuededSockWrite { IpAddress = null, Port = 0, OutGoing = new List<byte>(outgoing) });
            }
            // No Matches
            if (socknamecount == 0)
            {
                // The error text tells a wildcard that matched nothing apart from a plain name
                // that is not open.
                if (name.IndexOf('*') > -1 || name.IndexOf('?') > -1)
                    Scripting.ShowScriptError(script, "/sockwrite: '" + name + "' no matching sockets", line);
                else
                    Scripting.ShowScriptError(script, "/sockwrite: '" + name + "' no such socket", line);
                return;
            }

            // If called outside a script, send now
            if (script == null)
            {
                // Send queded data
                SockWrite(window);
            }
        }

        /// <summary>
        /// Used for accepting clients on a listening port. If running a script, /sockaccept is unavailable outside of events.<br></br>
        /// Causes the OnSockopen event to be fired allowing you to script based on commands given here.
        /// </summary>
        /// <param name="param">Command Parameters</param>
        /// <param name="script">Script that issued command</param>
        /// <param name="line">Line number</param>
        internal static void SockAccept(string[] param, Script script, int line)
        {
            if (param.Length == 1)
            {
                Scripting.ShowScriptError(script, "/sockaccept: " + Language.InsufficientParameters, line);
                return;
            }
            bool ssl = false;

            int i = 1;
            // Check commands
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                // The only switch letter is n, which sets DisableNagle on the accepted socket.
                for (int n = 0; n < param[i].Length; n++)
                {
                    if (param[i][n] == 'n')
                        ssl = true;
                }
                i++;
            }

            // The new name must not be in use.
            if (List.ContainsKey(param[i]))
            {
                Scripting.ShowScriptError(script, "/sockaccept: " + String.Format(Language.SocketInUse, param[i]), line);
                return;
            }
            // script.Socket is the Sock attached to the running event. ListenRunLoop passes the
            // new client when it fires SOCKLISTEN.
            if (script == null || script.Socket == null)
            {
                Scripting.ShowScriptError(script, "/sockaccept: " + Language.SocketUnavailable, line);
                return;
            }

            // Registering the client in List is what keeps it open: after the handlers return,
            // ListenRunLoop closes any client that List does not contain. RunLoop then finds
            // Socket.Socket already set on a TCP socket, so it skips connecting and goes straight
            // to SOCKOPEN handling and the read loop.
            script.Socket.DisableNagle = ssl;
            script.Socket.Name = param[i];
            List.Add(param[i], script.Socket);
            RunLoop(param[i], script.Server);
        }

        /// <summary>
        /// Speicifies a Port to listen for connections on.
        /// </summary>
        /// <param name="param">Command Parameters</param>
        /// <param name="server">IRC Server</param>
        /// <param name="script">Script that issued command</param>
        /// <param name="line">Line number</param>
        internal static void SockListen(string[] param, Server server, Script script, int line)
        {
            int i = 1;

            // Params
            bool bindIP = false;
            bool upnp = false;
            bool ssl = false;
            bool dualStack = false;
            bool disableNagle = false;

            // Check commands
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                // -E enables TLS, -d takes a bind address, -p asks for a UPnP mapping, -u opens a
                // dual-stack socket and -n disables Nagle.
                for (int n = 0; n < param[i].Length; n++)
                {
                    switch (param[i][n])
                    {
                        case 'E':
                            ssl = true;
                            break;
                        case 'd':
                            bindIP = true;
                            break;
                        case 'p':
                            upnp = true;
                            break;
                        case 'u':
                            dualStack = true;
                            break;
                        case 'n':
                            disableNagle = true;
                            break;
                    }
                }
                i++;
            }

            // A name is required, plus an address before it with -d. The port is optional.
            if (bindIP && i + 2 > param.Length || (!bindIP && i + 1 > param.Length))
            {
                Scripting.ShowScriptError(script, "/socklisten: " + Language.InsufficientParameters, line);
                return;
            }

            // IPAddress.Any unless -d names an address.
            IPAddress bindIp = IPAddress.Any;
            if (bindIP)
            {
                try
                {
                    bindIp = IPAddress.Parse(param[i]);
                }
                catch (Exception)
                {
                    Scripting.ShowScriptError(script, "/socklisten: " + Language.InvalidParameters, line);
                    return;
                }
                i++;
            }

            string name = param[i];
            i++;

            // With -E, a next word that is not a number is taken as the start of the certificate
            // path, and the port stays 0. With port 0, Bind picks a free port; for example,
            // /socklisten -E srv cert.pfx listens on a port the system chooses.
            int port = 0;
            bool validPort = i < param.Length;
            if (validPort && ssl && !Num.IsNumeric(param[i])) validPort = false;
            if (validPort)
            {
                port = Num.ToInt(param[i], -1);
                i++;
            }
            // A given port below 1, such as 0 or a non-number (which becomes -1), ends the command
            // without an error message.
            if (validPort && port < 1)
                return;

            X509Certificate2 cert = null;
            string certFile = String.Empty;
            // TLS listeners need a certificate: the remaining words with quotes removed, or else
            // ServerOptions.Certificate. The path is resolved with Files.FindPath and opened with
            // an empty password. Any load failure is reported as an invalid certificate file.
            if (ssl)
            {
                certFile = Strings.NoQt(String.Join(" ", param, i, param.Length - i));
                if (String.IsNullOrEmpty(certFile))
                    certFile = ServerOptions.Certificate;

                if (String.IsNullOrEmpty(certFile))
                {
                    Scripting.ShowScriptError(script, "/socklisten: " + Language.InvalidParameters, line);
                    return;
                }

                certFile = Files.FindPath(certFile);
                if (!File.Exists(certFile))
                {
                    Scripting.ShowScriptError(script, "/socklisten: " + String.Format(Language.NoSuchFile0, certFile), line);
                    return;
                }

                try
                {
                    cert = new X509Certificate2(certFile, String.Empty);
                }
                catch
                {
                }

                if (cert == null)
                {
                    Scripting.ShowScriptError(script, "/socklisten: not a valid certificate file '" + certFile + "'", line);
                    return;
                }
            }

            // This check comes after certificate loading, so a name already in use is only
            // reported once the certificate has loaded.
            if (List.ContainsKey(name))
            {
                Scripting.ShowScriptError(script, String.Format("/socklisten: " + Language.SocketInUse, name), line);
                return;
            }

            // The UPnP mapping is requested before binding and removed in the catch below if
            // binding fails.
            if (Upnp.UsePnpIp && upnp)
                Upnp.Add(port, "TCP", bindIP ? bindIp.ToString() : String.Empty);

            // Listening entries store the bind address as RemoteIpAddress and Host and the port as
            // RemotePort. That lets $sock().ip and .port show the listening endpoint and lets
            // cleanup release the UPnP mapping by RemotePort.
            List.Add(name, new Sock(name, true));
            Sock Socket = List[name];
            Socket.DualStack = dualStack;
            Socket.RemoteIpAddress = bindIp;
            Socket.Host = bindIp.ToString();
            Socket.RemotePort = port;
            Socket.BindIp = bindIp;
            Socket.BindPort = port;
            Socket.Certificate = cert;
            Socket.Ssl = ssl;
            Socket.UseBindIp = bindIP;
            Socket.CertFile = certFile;
            Socket.DisableNagle = disableNagle;
            Socket.UseUpnp = Upnp.UsePnpIp && upnp;

            try
            {
                Socket createdSocket = null;
                try
                {
                    IPEndPoint ipLocal = new IPEndPoint(bindIp, port);

                    if (Socket.DualStack)
                    {
                        createdSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                        createdSocket.DualMode = Socket.DualStack;
                    }
                    else
                    {
                        createdSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    }

                    // NoDelay is set on the listening socket, and the timeouts are set after Bind.
                    // BindPort is read back from the bound endpoint so a port the system chose is
                    // recorded.
                    createdSocket.NoDelay = Socket.DisableNagle;
                    createdSocket.Bind(ipLocal);
                    createdSocket.ReceiveTimeout = 120000; // 2 Minutes
                    createdSocket.SendTimeout = 120000; // 2 minutes
                    Socket.BindPort = ((IPEndPoint)createdSocket.LocalEndPoint).Port;
                }
                catch (Exception)
                {
                    // Just in case it was partialy created.
                    if (createdSocket != null)
                        createdSocket.Close();

                    if (Upnp.UsePnpIp && upnp)
                        Upnp.Remove(port, "TCP");

                    try
                    {
                        List.Remove(name);
                    }
                    catch { }

                    Scripting.ShowScriptError(script, $"/socklisten: port error", line);
                    return;
                }
                Socket.Socket = createdSocket;

                // The socket is stored before the accept thread starts, because ListenRunLoop
                // reads orgSock.Socket as soon as it runs.
                ListenRunLoop(Socket, server);
            }
            catch (SocketException e)
            {
                // Errors reaching here are stored on the entry for $sock().wserr and .wsmsg
                // instead of being shown, and the entry stays in List.
                Socket.SockErr = ((int)e.SocketErrorCode).ToString();
                Socket.SockErrMsg = e.Message;
            }
            catch (Exception ex)
            {
                Socket.SockErr = "0";
                Socket.SockErrMsg = ex.Message;
            }
        }

        /// <summary>
        /// Renames a Socket
        /// </summary>
        /// <param name="param"></param>
        /// <param name="script"></param>
        /// <param name="line"></param>
        internal static void SockRename(string[] param, Script script, int line)
        {
            if (param.Length < 3)
            {
                Scripting.ShowScriptError(script, "/sockrename: " + Language.InsufficientParameters, line);
                return;
            }

            // Fails when the old name is missing or the new one is taken, so an existing socket is
            // never overwritten.
            if (!List.ContainsKey(param[1]) || List.ContainsKey(param[2]))
            {
                Scripting.ShowScriptError(script, @"/sockrename: " + Language.SocketUnavailable, line);
                return;
            }

            Sock Soc = List[param[1]];

            // The Sock object stays the same, so running loops that test List.ContainsValue keep
            // going under the new key. Name is updated because later cleanup removes entries by
            // Socket.Name.
            Soc.Name = param[2];
            List.Remove(param[1]);
            List.Add(param[2], Soc);
        }

        /// <summary>
        /// Opens a TCP connection to a host and port.
        /// </summary>
        /// <param name="param">Command Parameters</param>
        /// <param name="server">IRC Server</param>
        /// <param name="script">Script that issued command</param>
        /// <param name="line">Line number</param>
        internal static void SockOpen(string[] param, Server server, Script script, int line)
        {
            IPAddress bindIp = null;
            int i = 1;

            // Params
            bool useIpv4 = false;
            bool useIpv6 = false;
            bool bindIP = false;
            bool disableNagle = false;
            bool SSL = false;
            bool AcceptInvalidCert = false;
            bool ClientCert = false;
            bool SkipInvalidCert = false;
            bool DisplayWarning = false;
            bool PreventCertCache = false;

            // -4 and -6 limit the address families, -e enables TLS, -d takes a bind address and -n
            // disables Nagle. -C takes a client certificate path. -s, -w and -a or -I choose how
            // invalid server certificates are handled, and -p is passed to the certificate dialog.
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (int n = 0; n < param[i].Length; n++)
                {
                    switch (param[i][n])
                    {
                        case '4':
                            useIpv4 = true;
                            break;
                        case '6':
                            useIpv6 = true;
                            break;
                        case 'e':
                            SSL = true;
                            break;
                        case 'd':
                            bindIP = true;
                            break;
                        case 'n':
                            disableNagle = true;
                            break;
                        case 'C':
                            ClientCert = true;
                            break;
                        case 's':
                            SkipInvalidCert = true;
                            break;
                        case 'w':
                            DisplayWarning = true;
                            break;
                        case 'a':
                        case 'I':
                            AcceptInvalidCert = true;
                            break;
                        case 'p':
                            PreventCertCache = true;
                            break;
                    }
                }
                i++;
            }

            // Name, host and port are required, with a bind address before them when -d is given.
            if (bindIP && i + 4 > param.Length || (!bindIP && i + 3 > param.Length))
            {
                Scripting.ShowScriptError(script, "/sockopen: " + Language.InsufficientParameters, line);
                return;
            }

            if (bindIP)
            {
                try
                {
                    bindIp = IPAddress.Parse(param[i]);
                }
                catch (Exception)
                {
                    Scripting.ShowScriptError(script, "/sockopen: " + Language.InvalidParameters, line);
                    return;
                }
                i++;
            }

            string name = param[i];
            i++;
            string host = param[i];
            i++;
            // A port word that is not a number becomes -1 and is rejected just below, as is 0.
            int port = Num.ToInt(param[i], -1);
            i++;

            if (port < 1)
            {
                Scripting.ShowScriptError(script, "/sockopen: " + Language.InvalidParameters, line);
                return;
            }

            string certFile = String.Empty;
            // With -e and -C, the remaining words with quotes removed name the client certificate
            // file, which must exist.
            if (SSL && ClientCert)
            {
                certFile = Strings.NoQt(String.Join(" ", param, i, param.Length - i));
                if (String.IsNullOrEmpty(certFile))
                {
                    Scripting.ShowScriptError(script, "/sockopen: " + Language.InvalidParameters, line);
                }

                if (!File.Exists(certFile))
                {
                    Scripting.ShowScriptError(script, String.Format("/sockopen: " + String.Format(Language.NoSuchFile0, certFile), name), line);
                    return;
                }
            }

            if (List.ContainsKey(name))
            {
                Scripting.ShowScriptError(script, $"/sockopen: " + String.Format(Language.SocketInUse, name), line);
                return;
            }

            // Handle unspecified sockopen
            if (!useIpv4 && !useIpv6)
            {
                // Giving neither -4 nor -6 allows both families. RunLoop passes these flags to
                // DnsUtils.SortAddresses when it resolves a host name.
                useIpv4 = true;
                useIpv6 = true;
            }

            // Open New Socket
            Sock Socket = new Sock(name, false);
            List.Add(name, Socket);
            Socket.Ssl = SSL;
            Socket.Host = host;
            Socket.RemotePort = port;
            Socket.Ipv4 = useIpv4;
            Socket.Ipv6 = useIpv6;
            Socket.DisableNagle = disableNagle;

            Socket.AcceptInvalidCert = AcceptInvalidCert;
            Socket.SkipInvalidCert = SkipInvalidCert;
            Socket.DisplayWarning = DisplayWarning;
            Socket.PreventCertCache = PreventCertCache;

            if (SSL)
            {
                // The client certificate source, in order: the -C file, then the server's own
                // ClientCertificate when it has CustomCert set, then ServerOptions.Certificate.
                Socket.CertFile = ClientCert ? certFile : (server is { CustomCert: true }) ? server.ClientCertificate : ServerOptions.Certificate;

                // A missing or unreadable default certificate leaves the connection without one.
                // Only an explicit -C file that fails to load aborts with an error.
                if (!String.IsNullOrEmpty(Socket.CertFile) && File.Exists(Socket.CertFile))
                {
                    // Will also check and accept PEM, CER, crt
                    Socket.Cert = new X509Certificate2Collection();
                    try
                    {
                        Socket.Cert.Add(new X509Certificate2(Socket.CertFile, string.Empty));
                    }
                    catch (CryptographicException c)
                    {
                        Tools.SDebug("/sockopen: invalid client certificate ( " + Socket.CertFile + ") " + c.Message);
                        if (ClientCert)
                        {
                            Scripting.ShowScriptError(script, String.Format("/sockopen: invalid client certificate '" + certFile + "'", name), line);
                            return;
                        }
                    }
                }
            }

            Socket.BindIp = bindIp;

            // RunLoop/Send From alias we need to delay the runloop until the alias has finished execuiting.
            if (script != null)
            {
                script.RunAfter.Add("/!runloop " + name);
            }
            else
            {
                RunLoop(name, server);
            }
        }
        
        /// <summary>
        /// Returns information about open sockets.
        /// </summary>
        /// <param name="parameters">Command parameters</param>
        /// <param name="property">Property</param>
        internal static string Sock(List<string> parameters, string property)
        {
            // count picks the Nth matching socket and defaults to 1. With 0 no match ever equals
            // count, so the loop counts every match and the total is returned. For example, three
            // sockets matching web* give 3 for $sock(web*,0) and the second one's data for
            // $sock(web*,2).
            int count = 1;
            if (parameters.Count == 2)
                count = Num.ToInt(parameters[1], 1);

            Regex reg = MetaRegexExt.WildCard(parameters[0], true);
            int matches = 0;
            string[] keysList = new string[List.Keys.Count];
            List.Keys.CopyTo(keysList, 0);
            foreach (string item in keysList)
            {
                if (!List.ContainsKey(item)) continue;
                if (!reg.IsMatch(item)) continue;
                Sock Socket = List[item];
                if (Socket == null) continue;

                matches++;
                if (matches != count) continue;

                // Properties are compared in lower case. The times .ls, .lr and .to are whole
                // seconds since the stored UTC timestamp, and flag properties return $true or
                // $false.
                switch (property.ToLower())
                {
                    case ".name":
                        return Socket.Name;
                    case ".addr":
                        return Socket.Host;
                    case ".port":
                        return Socket.RemotePort.ToString();
                    case ".laddr":
                        return Socket.LocalIpAddress == null ? String.Empty : Socket.LocalIpAddress.ToString();
                    case ".lport":
                        return Socket.LocalPort.ToString();
                    case ".sent":
                        return Socket.BytesSent.ToString();
                    case ".rcvd":
                        return Socket.BytesReceived.ToString();
                    case ".sq":
                        return Socket.Outgoing.ToString();
                    case ".rq":
                        return Socket.Incomming.Count.ToString();
                    case ".mark":
                        return Socket.Mark;
                    case ".type":
                        return !Socket.Udp ? "tcp" : "udp";
                    case ".status":
                        // .status and .pause both read IsRunning, which /sockpause changes.
                        return Socket.IsRunning ? "active" : "paused";
                    case ".ip":
                        // .ip falls back to Host until an address has been resolved or recorded.
                        return Socket.RemoteIpAddress == null ? Socket.Host : Socket.RemoteIpAddress.ToString();
                    case ".ls":
                        return ((int)(DateTime.UtcNow - Socket.LastSent).TotalSeconds).ToString();
                    case ".lr":
                        return ((int)(DateTime.UtcNow - Socket.LastReceived).TotalSeconds).ToString();
                    case ".to":
                        return ((int)(DateTime.UtcNow - Socket.Started).TotalSeconds).ToString();
                    case ".wsmsg":
                        return Socket.SockErrMsg;
                    case ".wserr":
                        return Socket.SockErr;
                    case ".pause":
                        return Socket.IsRunning ? "$false" : "$true";
                    case ".ssl":
                        return !Socket.Ssl ? "$false" : "$true";
                    case ".starttls":
                        return !Socket.Starttls ? "$false" : "$true";
                    case ".saddr":
                        return Socket.Saddr;
                    case ".sport":
                        return Socket.Sport;
                    case ".bindip":
                        return Socket.BindIp == null ? String.Empty : Socket.BindIp.ToString();
                    case ".bindport":
                        return Socket.BindPort.ToString();
                    case ".certfile":
                        return Socket.CertFile;
                    case ".upnp":
                        return !Socket.UseUpnp ? "$false" : "$true";
                    // An unknown non-empty property only breaks out of the switch. The search then
                    // continues, finds no further match equal to count, and returns empty text.
                    default:
                        if (String.IsNullOrEmpty(property))
                            return Socket.Name;
                        break;
                }
            }

            // Reached when fewer than count sockets matched or the property was unknown. Only
            // count 0 returns the match total.
            if (count != 0)
                return String.Empty;

            return matches.ToString();
        }

        #region ServerLevel

        /// <summary>
        /// /bindip: off sets Dcc.UseIpFromServer, on clears it, and any other text names an adapter
        /// or address to bind to. The current state is printed afterwards in every case, subject to
        /// quiet.
        /// </summary>
        internal static void BindIp(string[] param, bool quiet)
        {
            if (param.Length > 1)
            {
                if (Strings.Compare(param[1], "off", true))
                {
                    Dcc.UseIpFromServer = true;
                }
                else if (Strings.Compare(param[1], "on", true))
                {
                    Dcc.UseIpFromServer = false;
                }
                else
                {
                    // Must be a network adapter
                    string ip = String.Join(" ", param, 1, param.Length - 1).Replace("\"", String.Empty);
                    NetworkInterface[] netinterfaces = Utils.Sysinfo.GetNetworkInterfaces();
                    for (int i = 0; i < netinterfaces.Length; i++)
                    {
                        if (Strings.Compare(netinterfaces[i].Name, ip, true))
                        {
                            IPInterfaceProperties adapterProperties = netinterfaces[i].GetIPProperties();
                            for (int k = 0; k < adapterProperties.UnicastAddresses.Count; k++)
                            {
                                if (adapterProperties.UnicastAddresses[k].Address.AddressFamily != AddressFamily.InterNetwork)
                                    continue;
                                ip = adapterProperties.UnicastAddresses[k].Address.ToString();
                                break;
                            }
                        }
                    }
                    // Any explicit address turns server-supplied IP off, and both settings are
                    // saved in the DCC config section.
                    Dcc.UseIpFromServer = false;
                    Utils.Sysinfo.BindIp = ip;
                    Files.SaveConfig("DCC", "DccExIp", Utils.Sysinfo.BindIp);
                    Files.SaveConfig("DCC", "AutogetIp", Dcc.UseIpFromServer.ToString());
                }
            }

            Scripting.ClientMessage(Dcc.UseIpFromServer ? Language.BindingIsOff : String.Format(Language.BindingIsOn0, Utils.Sysinfo.GetBindIp(null)), WindowControl.SelectedWindow, false, quiet);
        }

        /// <summary>
        /// $bindip: text containing a dot or colon is treated as an address, and an integer as a
        /// 1-based adapter index. 0 or non-numeric text returns the number of adapters.
        /// </summary>
        internal static string BindIp(List<string> parameters, string property)
        {
            if (String.IsNullOrEmpty(parameters[0]))
                return String.Empty;

            NetworkInterface[] adapters = Utils.Sysinfo.GetNetworkInterfaces();
            if (parameters[0].IndexOf('.') > -1 || parameters[0].IndexOf(':') > -1)
            {
                // If given an IP address we can accurately do this, if not, use first active address
                try
                {
                    string ip;
                    if (Strings.Compare(parameters[0], "::", false))
                        ip = Utils.Sysinfo.GetLocalIpV6();
                    else if (Strings.Compare(parameters[0], "0.0.0.0", false))
                        ip = parameters[0];
                    else
                    {
                        var test = new UdpClient(parameters[0], 1); // UDP connection errors imediately, but doesn't work with ::
                        ip = ((IPEndPoint)test.Client.LocalEndPoint).Address.ToString();
                    }

                    // The adapter holding that local address answers .name, .ip, .loopback or the
                    // bare address. An unknown property moves on to the next address.
                    foreach (NetworkInterface adapter in adapters)
                    {
                        foreach (var unicastAddress in adapter.GetIPProperties().UnicastAddresses)
                        {
                            if (!Strings.Compare(unicastAddress.Address.ToString(), ip, true))
                                continue;
                            switch (property)
                            {
                                case ".name":
                                    return adapter.Name;
                                case ".ip":
                                    return unicastAddress.Address.ToString();
                                case ".loopback":
                                    return (IPAddress.IsLoopback(unicastAddress.Address)) ? "$true" : "$false";
                                case "":
                                    return unicastAddress.Address.ToString();
                            }
                        }
                    }
                    // When no adapter holds it, the configured Sysinfo.BindIp is looked up the
                    // same way.
                    foreach (NetworkInterface adapter in adapters)
                    {
                        foreach (var unicastAddress in adapter.GetIPProperties().UnicastAddresses)
                        {
                            if (!Strings.Compare(unicastAddress.Address.ToString(), Utils.Sysinfo.BindIp, true))
                                continue;
                            switch (property)
                            {
                                case ".name":
                                    return adapter.Name;
                                case ".ip":
                                    return unicastAddress.Address.ToString();
                                case ".loopback":
                                    return (IPAddress.IsLoopback(unicastAddress.Address)) ? "$true" : "$false";
                                case "":
                                    return unicastAddress.Address.ToString();
                            }
                        }
                    }
                }
                catch { } // Throws invalid ip address? NetworkInterfaces includes IPV6 too.
                // Lookup exceptions and a failed match both give empty text.
                return String.Empty;
            }

            // Numeric form: 0 counts the adapters, and N selects the Nth in GetNetworkInterfaces
            // order. For example, $bindip(2).ip is the second adapter's first IPv4 address.
            int val = Num.ToInt(parameters[0], 0);

            // Return number of adapters
            if (val == 0)
                return adapters.Length.ToString();

            // Return Name (index). Ip, etc...
            int count = 0;
            foreach (NetworkInterface adapter in adapters)
            {
                IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                count++;

                if (count != val)
                    continue;

                switch (property)
                {
                    case ".name":
                        return adapter.Name;
                    case ".ip":
                        foreach (var t in adapterProperties.UnicastAddresses)
                        {
                            if (t.Address.AddressFamily == AddressFamily.InterNetwork)
                                return t.Address.ToString();
                        }
                        break;
                    case ".loopback":
                        foreach (var t in adapterProperties.UnicastAddresses)
                        {
                            if (t.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                IPAddress address;
                                // Loopback is decided from the first IPv4 address only. An adapter
                                // without one gives empty text.
                                IPAddress.TryParse(t.Address.ToString(), out address);
                                return address != null && IPAddress.IsLoopback(address) ? "$true" : "$false";
                            }
                        }
                        return String.Empty;
                    case "":
                        foreach (var t in adapterProperties.UnicastAddresses)
                        {
                            if (t.Address.AddressFamily == AddressFamily.InterNetwork)
                                return t.Address.ToString();
                        }
                        return String.Empty;
                }
                // An unknown property for a matched adapter, or an index past the last adapter,
                // returns empty text.
                return String.Empty;
            }
            return String.Empty;
        }

        internal static string PortFree(List<string> parameters)
        {
            // $portfree(port[, address or adapter]): an empty port gives empty text.
            if (String.IsNullOrEmpty(parameters[0].Trim()))
                return String.Empty;

            // Without a second argument the port is checked on 0.0.0.0. An adapter name given
            // there is replaced by its first IPv4 address.
            string ip = "0.0.0.0";
            if (parameters.Count > 1)
            {
                ip = parameters[1];
                NetworkInterface[] netinterfaces = Utils.Sysinfo.GetNetworkInterfaces();
                for (int i = 0; i < netinterfaces.Length; i++)
                {
                    if (Strings.Compare(netinterfaces[i].Name, ip, true))
                    {
                        IPInterfaceProperties adapterProperties = netinterfaces[i].GetIPProperties();
                        for (int k = 0; k < adapterProperties.UnicastAddresses.Count; k++)
                        {
                            if (adapterProperties.UnicastAddresses[k].Address.AddressFamily != AddressFamily.InterNetwork)
                                continue;
                            ip = adapterProperties.UnicastAddresses[k].Address.ToString();
                            break;
                        }
                    }
                }
            }
            return !IsPortOpen(Num.ToInt(parameters[0], 0), ip) ? "$false" : "$true";
        }

        /// <summary>
        /// $iptype: text matching the dotted IPv4 pattern returns ipv4 for the bare identifier,
        /// .expand and .compress. Parsable IPv6 text returns ipv6, the expanded form or the
        /// compressed form. Anything else gives empty text.
        /// </summary>
        internal static string IpType(List<string> parameters, string property)
        {
            if (Regex.IsMatch(parameters[0], "^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9\u200C\u200B]{2}|2[0-4][0-9]|25[0-5])$"))
            {
                switch (property.ToLower())
                {
                    case ".expand":
                    case ".compress":
                    case "":
                        return "ipv4";
                }
                return String.Empty;
            }

            IPAddress ip;
            IPAddress.TryParse(parameters[0], out ip);
            if (ip == null || ip.AddressFamily != AddressFamily.InterNetworkV6)
                return String.Empty;

            switch (property.ToLower())
            {
                case ".expand":
                    // .expand writes all eight 16-bit groups, drops the trailing colon, then
                    // strips leading zeros down to one digit per group. For example, ::1 becomes
                    // 0:0:0:0:0:0:0:1.
                    StringBuilder sb = new StringBuilder();
                    byte[] bytes = ip.GetAddressBytes();
                    for (int i = 0; i < 16; i += 2)
                    {
                        sb.AppendFormat("{0:x2}{1:x2}:", bytes[i], bytes[i + 1]);
                    }
                    sb.Length -= 1;
                    string[] splice = sb.ToString().Split(new[] { ':' });
                    for (int i = 0; i < splice.Length; i++)
                    {
                        while (splice[i].Length > 1 && splice[i].StartsWith("0", StringComparison.Ordinal))
                            splice[i] = splice[i].Substring(1);
                    }
                    return string.Join(":", splice, 0, splice.Length);
                case ".compress":
                    // .compress uses IPAddress.ToString, which gives the shortened form; for
                    // example, 0:0:0:0:0:0:0:1 becomes ::1.
                    return ip.ToString();
                case "":
                    return "ipv6";
                default:
                    return String.Empty;
            }
        }
        #endregion

        #region ClientLevel

        /// <summary>
        /// /sockpause name pauses and /sockpause -r name resumes. A paused socket keeps receiving
        /// into Incomming, but DoSockRead fires no read events while IsRunning is false.
        /// </summary>
        internal static void SockPause(string[] param, Script script, int line)
        {
            int i = 1;
            bool run = true;

            // Check commands
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (int n = 0; n < param[i].Length; n++)
                {
                    if (param[i][n] == 'r')
                        run = false;
                }
                i++;
            }

            if (i >= param.Length)
            {
                Scripting.ShowScriptError(script, "/sockpause: " + Language.InsufficientParameters, line);
                return;
            }

            if (!List.ContainsKey(param[i]))
            {
                Scripting.ShowScriptError(script, "/sockpause: " + Language.SocketUnavailable, line);
                return;
            }

            // run is true without -r, so IsRunning becomes false; -r sets it back to true.
            // Wildcards are not used here; the name must match exactly.
            List[param[i]].IsRunning = !run;
        }

        internal static void SockMark(string[] param, Script script, int line)
        {
            if (param.Length == 1)
            {
                Scripting.ShowScriptError(script, "/sockmark: " + Language.InsufficientParameters, line);
                return;
            }

            // Sets the same mark on every socket matching the wildcard. With no text after the
            // name, the mark becomes empty text.
            Regex reg = MetaRegexExt.WildCard(param[1], true);
            string requestedMark = String.Join(" ", param, 2, param.Length - 2);
            string[] keysList = new string[List.Keys.Count];
            List.Keys.CopyTo(keysList, 0);
            foreach (string item in keysList)
            {
                if (!List.ContainsKey(item)) continue;
                if (reg.IsMatch(item))
                    List[item].Mark = requestedMark;
            }
        }

        /// <summary>
        /// Closes every socket matching the wildcard. Each entry leaves List before its thread is
        /// stopped, so a read loop that wakes finds its Sock gone and fires no SOCKCLOSE.
        /// </summary>
        internal static void SockClose(string[] param, Script script, int line)
        {
            if (param.Length == 1)
            {
                Scripting.ShowScriptError(script, "/sockclose: " + Language.InsufficientParameters, line);
                return;
            }

            Regex reg = MetaRegexExt.WildCard(param[1], true);
            string[] keysList = new string[List.Keys.Count];
            List.Keys.CopyTo(keysList, 0);
            foreach (string item in keysList)
            {
                if (!List.ContainsKey(item)) continue;
                if (!reg.IsMatch(item)) continue;

                Sock S = List[item];
                List.Remove(item);
                if (S == null) continue;

                // Kill Socket Thread
                if (S.Thread != null)
                {
                    try
                    {
                        // Errors from Abort are ignored so the socket is still closed below.
                        S.Thread.Abort();
                    }
                    catch (Exception)
                    {
                    }
                }

                // Close listener
                if (S.Listen)
                {
                    // Listening sockets are only closed. Closing them makes a blocked Accept in
                    // ListenRunLoop throw, which ends that thread.
                    if (S.Socket != null)
                        S.Socket.Close();
                }
                // Close socket
                else
                {
                    if (S.Socket != null)
                    {
                        try
                        {
                            S.Socket.Shutdown(SocketShutdown.Both);
                        }
                        catch (Exception)
                        {
                            /* Just in case it's already shutdown. */
                        }
                        S.Socket.Close();
                    }
                }

                // Clear incomming buffer
                S.Incomming.Clear();
                S.QuededSockWrite.Clear();

                // Close ports
                if (S.Listen && !S.Udp && S.UseUpnp) Upnp.Remove(S.RemotePort, "TCP");
                // UPnP mappings are released only for listening sockets that asked for one, by
                // RemotePort and protocol.
                if (S.Listen && S.Udp && S.UseUpnp) Upnp.Remove(S.RemotePort, "UDP");
            }
        }

        /// <summary>
        /// /socklist [-tul] [wildcard]: -t, -u and -l select TCP, UDP and listening sockets, and
        /// without switches everything is listed. The wildcard defaults to *.
        /// </summary>
        internal static void SockList(string[] param, string window)
        {
            int i = 1;

            // Params
            bool tcp = false;
            bool udp = false;
            bool listening = false;

            // Check commands
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (int n = 0; n < param[i].Length; n++)
                {
                    switch (param[i][n])
                    {
                        case 't':
                            tcp = true;
                            break;
                        case 'u':
                            udp = true;
                            break;
                        case 'l':
                            listening = true;
                            break;
                    }
                }
                i++;
            }
            else
            {
                // If no switches, list all sockets.
                tcp = true;
                udp = true;
                listening = true;
            }

            // Allow filtering
            string wild = "*";
            if (i < param.Length)
                wild = param[i];
            Regex reg = MetaRegexExt.WildCard(wild, true);

            int socknamecount = 0;
            foreach (var item in List.Keys)
            {
                Sock Socket = List[item];
                // A socket must be of a selected type, and listening sockets also need -l.
                if (!(udp && Socket.Udp || tcp && !Socket.Udp)) continue;
                if (Socket.Listen && !listening) continue;
                if (!reg.IsMatch(item)) continue;

                socknamecount++;
                // Listening entries show the local address and bind port. TCP listeners also show
                // the bind address when -d was used.
                if (Socket.Listen)
                {
                    if (Socket.Udp)
                        Scripting.ClientMessage(item + " " + Utils.Sysinfo.LocalIp + ":" + Socket.BindPort + " udp " + (!Socket.IsRunning ? Language.Inactive.ToLower() : Language.Active.ToLower() + " (on: " + Socket.BindIp + ":" + Socket.BindPort + ")"), window);
                    else
                    {
                        Scripting.ClientMessage(item + " " + Utils.Sysinfo.LocalIp + ":" + Socket.BindPort + (Socket.UseBindIp ? " (" + Socket.BindIp + ")" : String.Empty) + " tcp " + (!Socket.IsRunning ? Language.Paused.ToLower() : Language.Listening.ToLower()), window);
                    }
                }
                else
                {
                    IPEndPoint localEndpoint = Socket.Socket != null ? Socket.Socket.LocalEndPoint as IPEndPoint : null;
                    IPEndPoint remoteEndpoint = Socket.Socket != null ? Socket.Socket.RemoteEndPoint as IPEndPoint : null;
                    int localport = localEndpoint != null ? localEndpoint.Port : Socket.LocalPort;
                    int remoteport = remoteEndpoint != null ? remoteEndpoint.Port : Socket.RemotePort;
                    string localip = localEndpoint != null && localEndpoint.Address != null ? localEndpoint.Address.ToString() : (Socket.LocalIpAddress != null ? Socket.LocalIpAddress.ToString() : "0.0.0.0");
                    string remoteip = remoteEndpoint != null && remoteEndpoint.Address != null ? remoteEndpoint.Address.ToString() : (Socket.RemoteIpAddress != null ? Socket.RemoteIpAddress.ToString() : "0.0.0.0");

                    if (remoteEndpoint != null)
                    {
                        Scripting.ClientMessage(item + " " + remoteip + ":" + remoteport + " " + (Socket.Udp ? "udp" : "tcp") + " " + (!Socket.IsRunning ? Language.Paused.ToLower() : Language.Active.ToLower()) + " (on: " + localip + ":" + localport + ")", window);
                    }
                    else
                    {
                        Scripting.ClientMessage(item + " " + remoteip + ":" + remoteport + " " + (Socket.Udp ? "udp" : "tcp") + " connecting", window);
                    }
                }
            }

            if (socknamecount == 0)
            {
                Scripting.ClientMessage("/socklist: " + Language.NoOpenSockets, window);
            }
        }

        #endregion
        
        /// <summary>
        /// RunLoop thread
        /// </summary>
        /// <param name="name">Socket Name</param>
        /// <param name="server">IRC Server</param>
        internal static void RunLoop(string name, Server server)
        {
            // basic sanity check
            if (!List.ContainsKey(name))
                return;

            Sock Socket;
            try
            {
                // The lookup can still fail if another thread removed the name after the check.
                // The failure is logged on the UI thread.
                Socket = List[name];
            }
            catch (Exception err)
            {
                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                                                                  {
                                                                      Tools.SDebug("SockOpen RunLoop: '" + name + "' " + err.Message);
                                                                  }));
                return;
            }

            if (Socket == null)
            {
                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                {
                    Tools.SDebug("SockOpen RunLoop: '" + name + "' socket missing");
                }));
                return;
            }

            Thread T = null;
            // Everything below runs on a background thread named SockRead plus the name, so
            // blocking connects, DNS lookups and reads never hold up the UI. Every event dispatch
            // and log call goes through MainForm.Invoke.
            T = new Thread(delegate()
            {
                // We need the thread so we can stop it easily.
                Socket.Thread = T;

                // Keeps the inner exception, if any, so the connect failure log can show both
                // messages.
                Exception errorMessage = null;

                // Open Connection
                try
                {
                    // UDP sockets already exist; they are only connected when a remote address was
                    // given.
                    if (Socket.Udp)
                    {
                        if (Socket.RemoteIpAddress != null)
                            Socket.Socket.Connect(new IPEndPoint(Socket.RemoteIpAddress, Socket.RemotePort));
                    }
                    // Incase we opened the connection on our end.
                    else if (Socket.Socket == null)
                    {
                        // DNS Lookup
                        string hostentry = Socket.Host;
                        // Dotted IPv4 text is parsed directly. Any other host goes through DNS,
                        // and the first IPv4 or IPv6 address in the list sorted by the socket's -4
                        // and -6 preferences is used. The canonical host name is kept for the
                        // certificate dialog.
                        if (Regex.IsMatch(Socket.Host, "^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9\u200C\u200B]{2}|2[0-4][0-9]|25[0-5])$"))
                        {
                            try
                            {
                                IPAddress ip;
                                IPAddress.TryParse(Socket.Host, out ip);
                                Socket.RemoteIpAddress = ip;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            IPHostEntry iPHostEntry = Dns.GetHostEntry(Socket.Host);
                            hostentry = iPHostEntry.HostName;
                            List<IPAddress> addresses = DnsUtils.SortAddresses(iPHostEntry, false, Socket.Ipv6, Socket.Ipv4);
                            for (int i = 0; i < addresses.Count; i++)
                            {
                                if (addresses[i].AddressFamily == AddressFamily.InterNetwork || addresses[i].AddressFamily == AddressFamily.InterNetworkV6)
                                {
                                    Socket.RemoteIpAddress = addresses[i];
                                    break;
                                }
                            }
                        }

                        // If resolution gave no usable address, RemoteIpAddress stays null and the
                        // IPEndPoint constructor throws. That lands in the general catch with
                        // SockErr 1.
                        IPEndPoint ipPort = new IPEndPoint(Socket.RemoteIpAddress, Socket.RemotePort);
                        Socket createdSocket = new Socket(Socket.RemoteIpAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                        if (Socket.BindIp != null)
                        {
                            // Binding to port 0 lets the system pick the local port; only the
                            // address is fixed by -d.
                            IPEndPoint prevSendIpPort = new IPEndPoint(Socket.BindIp, 0);
                            createdSocket.Bind(prevSendIpPort);
                        }
                        createdSocket.SendTimeout = 120000; // 2 Minutes

                        createdSocket.NoDelay = Socket.DisableNagle;
                        createdSocket.Connect(ipPort);
                        // BindPort records the local port actually used.
                        Socket.BindPort = ((IPEndPoint)createdSocket.LocalEndPoint).Port;

                        if (Socket.Ssl)
                        {
                            // Cache free https connections
                            Web.ClearSslCache();

                            // The mode starts from the global setting and the switches override it
                            // in this order, so -a or -I wins over -w, which wins over -s.
                            int validateCertificates = ServerOptions.ValidateCertificates;

                            // 0 = Reject invalid
                            // 1 = Ask
                            // 2 = Force Accept
                            if (Socket.SkipInvalidCert)
                                validateCertificates = 0;
                            if (Socket.DisplayWarning)
                                validateCertificates = 1;
                            if (Socket.AcceptInvalidCert)
                                validateCertificates = 2;

                            // Socket.Host is both the TLS target name and the key for stored
                            // fingerprints, while hostentry is the resolved name shown to the
                            // user. The handshake blocks this thread, and in mode 1 it also waits
                            // for the user's answer.
                            SslStream _ssl = new SslStreamWrapper(validateCertificates, Socket.PreventCertCache).GetSslStream(Socket.Host, hostentry, Socket.RemotePort, createdSocket);
#pragma warning disable 618
                            // Client certificates come from Socket.Cert, which is null when none
                            // was loaded. The last argument turns off revocation checking.
                            _ssl.AuthenticateAsClient(Socket.Host, Socket.Cert, SslProtocols.Tls13 | SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Default, false);
#pragma warning restore 618
                            // Socket and SslStream are set only after the handshake, so a failed
                            // handshake leaves Socket.Socket null.
                            Socket.Socket = createdSocket;
                            Socket.SslStream = _ssl;
                        }
                        else
                        {
                            Socket.Socket = createdSocket;
                        }
                    }
                }
                catch (SocketException e)
                {
                    // Connect errors are recorded rather than thrown. SockErr holds the
                    // SocketError code, or 1 for other exceptions.
                    Socket.SockErr = ((int)e.SocketErrorCode).ToString();
                    Socket.SockErrMsg = e.Message;
                    errorMessage = e.InnerException;
                }
                catch (Exception e)
                {
                    Socket.SockErr = "1";
                    Socket.SockErrMsg = e.Message;
                    errorMessage = e.InnerException;
                }

                // Back on the UI thread: failures are logged and queued UDP data is flushed. For
                // TCP, the SOCKOPEN handlers fire whether or not the connect succeeded, and they
                // can inspect $sock().wserr.
                Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                {
                    if (!String.IsNullOrEmpty(Socket.SockErrMsg))
                    {
                        Tools.SDebug("RunLoop: " + string.Format("Unable to connect to {0}:{1} ({2})", Socket.RemoteIpAddress != null ? Socket.RemoteIpAddress.ToString() : Socket.Host, Socket.RemotePort, Socket.SockErrMsg + (errorMessage != null ? " - " + errorMessage.Message : string.Empty)));
                    }
                    if (!Scripting.Events)
                        return;
                    // Handlers are checked for access against the local nick as nick!*@*, using
                    // the server's nick, or QuickConnect.Nick when there is no server.
                    string hostmask = ((server != null) ? server.Nick : QuickConnect.Nick) + "!*@*";
                    if (Socket.Udp && Socket.QuededSockWrite.Count > 0)
                    {
                        SockWrite(String.Empty);
                    }
                    if (Socket.Udp) return;
                    string lastEvent = String.Empty;
                    // Handler scan shared by every event in this file. TriggerParams holds the
                    // level, the event name and the match text. A handler must pass
                    // Grouping.CheckGroup and the access check, and match the socket name by
                    // wildcard or, for regex handlers, by a regex that is also stored in
                    // RegularExp.MetaRegexExt. After one handler from a file fires, later entries
                    // from the same file are skipped until another file's handler fires.
                    for (int i = 0; i < Scripting.OnEvents.Count; i++)
                    {
                        CoreScript script = Scripting.OnEvents[i];
                        if (Strings.Compare(lastEvent, script.FullPath, true))
                            continue;
                        if (script.TriggerParams == null)
                            continue;
                        if (!Strings.Compare(script.TriggerParams[1], "SOCKOPEN", true))
                            continue;

                        if (!Grouping.CheckGroup(script))
                            continue;

                        // $ulevel for hostmask
                        string userLevel;
                        // Validate user has access ($ulevel>=$clevel)
                        if (!UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], hostmask, out userLevel))
                            continue;

                        // Match wild
                        MetaRegexExt reg = script.Regex ? new MetaRegexExt(script.TriggerParams[2]) : new MetaRegexExt(script.TriggerParams[2], true);
                        if (script.Regex)
                            RegularExp.MetaRegexExt = reg;
                        if (!reg.ValidRegex || reg.Matches(Socket.Name).Count == 0) continue;
                        lastEvent = script.FullPath;

                        Dictionary<string, string> localEventVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) // Locals for scripting
                                                                    {
                                                                        {"$ulevel", userLevel},
                                                                        {"$clevel", script.TriggerParams[0].TrimStart('+')},
                                                                        {"$matchkey", script.TriggerParams[2]}
                                                                    };



                        // Each handler runs in a fresh Script copy with this Sock attached. The
                        // event id is incremented, but 0 is passed instead once the counter
                        // reaches long.MaxValue - 1.
                        Script s = new Script(script);
                        Scripting.OnEvent(s, "SOCKOPEN", Scripting.EventId != long.MaxValue - 1 ? ++Scripting.EventId : 0, String.Empty, null, null, server, (server != null) ? server.Name : WindowControl.SelectedWindow, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, localEventVars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), Socket, null, false, true, String.Empty, false, String.Empty);
                    }
                }));
                // Some sort of serious error just abort.
                if (!String.IsNullOrEmpty(Socket.SockErr))
                {
                    // No longer in list, safe to assume there was no error.
                    if (!List.ContainsValue(Socket)) return;

                    // After a failed connect, the socket is closed, its UPnP mapping released and
                    // its name removed, so no read loop starts and no SOCKCLOSE fires. If a
                    // handler already closed it, the entry is gone and the thread simply ends.
                    if (Socket.Socket != null)
                    {
                        try
                        {
                            Socket.Socket.Shutdown(SocketShutdown.Both);
                        }
                        catch (Exception)
                        {
                        }
                        Socket.Socket.Close();
                    }

                    if (Socket.Listen && !Socket.Udp && Socket.UseUpnp) Upnp.Remove(Socket.RemotePort, "TCP");
                    if (Socket.Listen && Socket.Udp && Socket.UseUpnp) Upnp.Remove(Socket.RemotePort, "UDP");

                    // remove socket
                    List.Remove(Socket.Name);
                    return;
                }
                try
                {
                    // start read loop
                    try
                    {
                        // Reads while Keep is set, the entry is still registered and the socket is
                        // connected. A UDP socket with no remote address is never connected, so
                        // for it the connected test is skipped.
                        while (Socket.Keep && List.ContainsValue(Socket) && Socket.Socket != null && (Socket.Socket.Connected || ((Socket.Udp && Socket.RemoteIpAddress == null)))) // if udp, endpoint can always be null :/
                        {
                            Socket consoc = Socket.Socket;

                            // Poll with -1 blocks until data, a close or an error is pending.
                            if (!consoc.Poll(-1, SelectMode.SelectRead))
                                continue;

                            // Validate
                            if (!List.ContainsValue(Socket))
                                return;

                            // For plain sockets, readable with nothing available means the peer
                            // closed the connection.
                            if (!Socket.Ssl)
                            {
                                // TCP sockets with a remote shutdown have Available = 0
                                if (consoc.Available == 0)
                                    break;
                            }

                            if (Socket.Ssl)
                            {
                                // if threaded the sslstream gets set to null
                                if (Socket.SslStream == null)
                                    break;

                                // TLS data is read in 2048-byte chunks, and each chunk is copied
                                // into an exact-size array before DoSockRead. The inner loop keeps
                                // reading until Read returns 0 or the stream or entry disappears.
                                byte[] buffer2 = new byte[MaxbufferSsl];
                                int i = Socket.SslStream.Read(buffer2, 0, MaxbufferSsl);
                                if (i == 0)
                                    break;
                                bool stop = false;
                                while (i > 0)
                                {
                                    byte[] buffer = new byte[i];
                                    for (int j = 0; j < i; j++)
                                        buffer[j] = buffer2[j];
                                    Socket.BytesReceived += i;
                                    DoSockRead(Socket, buffer, server);
                                    if (Socket.SslStream == null || !List.ContainsValue(Socket))
                                    {
                                        stop = true;
                                        break;
                                    }
                                    i = Socket.SslStream.Read(buffer2, 0, MaxbufferSsl);
                                }
                                if (stop)
                                    break;
                            }
                            else
                            {
                                // The buffer is sized from Available and trimmed to the received
                                // count before it is handed on.
                                byte[] buffer = new byte[consoc.Available];
                                int i = consoc.Receive(buffer);

                                // Normaly if i == 0, the connection was closed.
                                if (i == 0)
                                    break;

                                Socket.BytesReceived += i;
                                buffer = Strings.SliceArray(buffer, i);
                                DoSockRead(Socket, buffer, server);
                            }
                        }

                        // The other end shutdown
                        if (Socket.Socket != null)
                        {
                            // Whatever ended the loop, the socket is shut down and closed, and
                            // errors from either step are ignored.
                            try
                            {
                                Socket.Socket.Shutdown(SocketShutdown.Both);
                            }
                            catch
                            {
                                // can throw exception.
                            }
                            try
                            {
                                Socket.Socket.Close();
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (SocketException e)
                    {
                        Socket.SockErr = ((int)e.SocketErrorCode).ToString();
                        Socket.SockErrMsg = e.Message;
                    }

                    if (Socket.Listen && !Socket.Udp && Socket.UseUpnp) Upnp.Remove(Socket.RemotePort, "TCP");
                    if (Socket.Listen && Socket.Udp && Socket.UseUpnp) Upnp.Remove(Socket.RemotePort, "UDP");

                    // SOCKCLOSE fires only while the entry is still in List, that is, when the
                    // peer or an error ended the connection rather than /sockclose. The entry is
                    // removed afterwards.
                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                    {
                        // Set the error message so users can see what closed the socket.
                        if (!String.IsNullOrEmpty(Socket.SockErrMsg))
                            Tools.SDebug("SockRead: " + Socket.SockErrMsg);

                        if (!List.ContainsKey(Socket.Name))
                            return;

                        // OnSockClose Event
                        if (Scripting.Events)
                        {
                            string hostmask = ((server != null) ? server.Nick : QuickConnect.Nick) + "!*@*";
                            string lastEvent = String.Empty;
                            for (int i = 0; i < Scripting.OnEvents.Count; i++)
                            {
                                CoreScript script = Scripting.OnEvents[i];
                                if (Strings.Compare(lastEvent, script.FullPath, true))
                                    continue;
                                if (script.TriggerParams == null)
                                    continue;
                                if (!Strings.Compare(script.TriggerParams[1], "SOCKCLOSE", true))
                                    continue;

                                if (!Grouping.CheckGroup(script))
                                    continue;

                                // $ulevel for hostmask
                                string userLevel;
                                // Validate user has access ($ulevel>=$clevel)
                                if (!UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], hostmask, out userLevel))
                                    continue;

                                // Match wild
                                MetaRegexExt reg = script.Regex ? new MetaRegexExt(script.TriggerParams[2]) : new MetaRegexExt(script.TriggerParams[2], true);
                                if (script.Regex)
                                    RegularExp.MetaRegexExt = reg;
                                if (!reg.ValidRegex || reg.Matches(Socket.Name).Count == 0) continue;
                                lastEvent = script.FullPath;

                                Dictionary<string, string> localEventVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) // Locals for scripting
                                                                            {
                                                                                {"$ulevel", userLevel},
                                                                                {"$clevel", script.TriggerParams[0].TrimStart('+')},
                                                                                {"$matchkey", script.TriggerParams[2]}
                                                                            };



                                Script s = new Script(script);
                                Scripting.OnEvent(s, "SOCKCLOSE", Scripting.EventId != long.MaxValue - 1 ? ++Scripting.EventId : 0, String.Empty, null, null, server, (server != null) ? server.Name : WindowControl.SelectedWindow, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, localEventVars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), Socket, null, false, true, String.Empty, false, String.Empty);
                            }
                        }

                        List.Remove(Socket.Name);
                    }));
                }
                catch (Exception err)
                {
                    // Other exceptions in the read phase are only logged.
                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                    {
                        Tools.SDebug("SockClose: " + err.Message);
                    }));
                }
            });
            // A background thread does not keep the process alive at exit.
            T.IsBackground = true;
            T.Name = "SockRead " + name;
            T.Start();
        }

        /// <summary>
        /// Processes data from sockets
        /// </summary>
        /// <param name="Socket"></param>
        /// <param name="buffer"></param>
        /// <param name="server"></param>
        private static void DoSockRead(Sock Socket, byte[] buffer, Server server)
        {
            // Runs synchronously on the UI thread, so the reader thread waits until every read
            // handler has finished before reading again.
            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
            {
                Socket.Incomming.AddRange(buffer);
                Socket.LastReceived = DateTime.UtcNow;

                // origion is the queue length before each pass; handlers drain Incomming with
                // /sockread.
                int origion = Socket.Incomming.Count;

                // Fires the read handlers again and again while they keep consuming data. For
                // example, if three lines arrive and each pass reads one, three passes run and the
                // loop ends when the queue is empty. A pass that removes nothing ends the loop and
                // leaves the rest queued until more data arrives.
                while (Socket.IsRunning && Socket.Incomming.Count > 0)
                {
                    // Socket grabed arrive, check if socket exists & fire SockRead
                    if (!List.ContainsValue(Socket))
                        break;

                    // OnSockRead Event
                    if (Scripting.Events)
                    {
                        string hostmask = ((server != null) ? server.Nick : QuickConnect.Nick) + "!*@*";
                        string lastEvent = String.Empty;
                        // UDP sockets fire UDPREAD here and TCP sockets fire SOCKREAD.
                        string eventname = Socket.Udp ? "UDPREAD" : "SOCKREAD";
                        for (int i = 0; i < Scripting.OnEvents.Count; i++)
                        {
                            CoreScript script = Scripting.OnEvents[i];
                            if (Strings.Compare(lastEvent, script.FullPath, true))
                                continue;
                            if (script.TriggerParams == null)
                                continue;
                            if (!Strings.Compare(script.TriggerParams[1], eventname, true))
                                continue;

                            if (!Grouping.CheckGroup(script))
                                continue;

                            // $ulevel for hostmask
                            string userLevel;
                            // Validate user has access ($ulevel>=$clevel)
                            if (!UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], hostmask, out userLevel))
                                continue;

                            // Match wild
                            MetaRegexExt reg = script.Regex ? new MetaRegexExt(script.TriggerParams[2]) : new MetaRegexExt(script.TriggerParams[2], true);
                            if (script.Regex)
                                RegularExp.MetaRegexExt = reg;
                            if (!reg.ValidRegex || reg.Matches(Socket.Name).Count == 0) continue;
                            lastEvent = script.FullPath;

                            Dictionary<string, string> localEventVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) // Locals for scripting
                                                                    {
                                                                        {"$ulevel", userLevel},
                                                                        {"$clevel", script.TriggerParams[0].TrimStart('+')},
                                                                        {"$matchkey", script.TriggerParams[2]}
                                                                    };

                            Script s = new Script(script);
                            Scripting.OnEvent(s, eventname, Scripting.EventId != long.MaxValue - 1 ? ++Scripting.EventId : 0, String.Empty, null, null, server, (server != null) ? server.Name : WindowControl.SelectedWindow, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, localEventVars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), Socket, null, false, true, String.Empty, false, String.Empty);
                        }
                    }

                    // If the queue is the same, the last event did not handle sockread
                    if (origion == Socket.Incomming.Count)
                        break;
                    else // Process remains incase not all data was removed
                        origion = Socket.Incomming.Count;
                }
            }));
        }

        #region SockWrite

        /// <summary>
        /// Flushes the pending writes of every registered socket that has an OS socket, then fires
        /// SOCKWRITE once, for the last socket that had data.
        /// </summary>
        internal static void SockWrite(string window)
        {

            Sock last = null;

            foreach (Sock socket in List.Values)
            {
                if (socket == null)
                    continue;
                if (socket.QuededSockWrite.Count <= 0)
                    continue;
                if (socket.Socket == null)
                    continue;

                last = socket;

                try
                {
                    // The queue is copied and cleared before sending, so writes queued while
                    // sending go out on the next flush.
                    QuededSockWrite[] queded = new QuededSockWrite[socket.QuededSockWrite.Count];
                    socket.QuededSockWrite.CopyTo(queded);
                    socket.QuededSockWrite.Clear();
                    for (int i = 0; i < queded.Length; i++)
                    {
                        QuededSockWrite currentSock = queded[i];
                        // TLS writes go through the SslStream. UDP sends each entry to the address
                        // and port it was queued with, and RemoteIpAddress and RemotePort are
                        // updated to match. Plain TCP uses Send.
                        if (socket.Ssl)
                        {
                            socket.SslStream.Write(currentSock.OutGoing.ToArray());
                        }
                        else if (socket.Udp)
                        {
                            socket.RemoteIpAddress = currentSock.IpAddress;
                            socket.RemotePort = currentSock.Port;
                            socket.Socket.SendTo(currentSock.OutGoing.ToArray(), new IPEndPoint(socket.RemoteIpAddress, socket.RemotePort));
                        }
                        else
                        {
                            socket.Socket.Send(currentSock.OutGoing.ToArray());
                        }
                        socket.BytesSent += currentSock.OutGoing.Count;
                        socket.LastSent = DateTime.UtcNow;
                    }
                }
                catch (SocketException e)
                {
                    // Send errors are stored on the socket and logged; the socket stays open.
                    socket.SockErr = ((int)e.SocketErrorCode).ToString();
                    socket.SockErrMsg = e.Message;
                    Tools.SDebug("SockWrite: " + e.Message);
                }
                catch (Exception e)
                {
                    socket.SockErr = "0";
                    socket.SockErrMsg = e.Message;
                    Tools.SDebug("SockWrite: " + e.Message);
                }
            }

            if (last == null)
                return;

            // OnSockWrite Event
            string lastEvent = String.Empty;
            for (int i = 0; i < Scripting.OnEvents.Count; i++)
            {
                CoreScript script = Scripting.OnEvents[i];
                if (Strings.Compare(lastEvent, script.FullPath, true))
                    continue;
                if (script.TriggerParams == null)
                    continue;
                if (!Strings.Compare(script.TriggerParams[1], "SOCKWRITE", true))
                    continue;

                if (!Grouping.CheckGroup(script))
                    continue;

                // Match wild
                MetaRegexExt reg = script.Regex ? new MetaRegexExt(script.TriggerParams[2]) : new MetaRegexExt(script.TriggerParams[2], true);
                if (script.Regex)
                    RegularExp.MetaRegexExt = reg;
                if (!reg.ValidRegex || reg.Matches(last.Name).Count == 0) continue;
                lastEvent = script.FullPath;

                // SOCKWRITE handlers skip the access check, get only $matchkey, and run against
                // the given window with no server.
                Dictionary<string, string> localEventVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) // Locals for scripting
                                                                    {
                                                                        {"$matchkey", script.TriggerParams[2]}
                                                                    };

                Script s = new Script(script);
                Scripting.OnEvent(s, "SOCKWRITE", Scripting.EventId != long.MaxValue - 1 ? ++Scripting.EventId : 0, String.Empty, null, null, null, window, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, localEventVars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), last, null, false, true, String.Empty, false, String.Empty);
            }
        }
        #endregion

        /// <summary>
        /// Accept loop for one /socklisten entry, on a background thread named SockWrite. Each
        /// accepted client becomes an unnamed Sock offered to the SOCKLISTEN handlers. A handler
        /// keeps it with /sockaccept; otherwise it is closed at once.
        /// </summary>
        private static void ListenRunLoop(Sock orgSock, Server server)
        {
            Thread _T = new Thread(delegate()
            {
                try
                {
                    Socket serverSocket = orgSock.Socket;
                    SslStream ssl = null;

                    // Runs until the listener leaves List. Listen(100) is called on every pass
                    // with a backlog of 100, and Accept blocks until the next client arrives.
                    while (List.ContainsValue(orgSock))
                    {
                        serverSocket.Listen(100);
                        ssl = null;
                        Socket clientSocket = serverSocket.Accept();
                        // TLS listeners do the handshake on this thread before any event fires. A
                        // failed handshake is ignored, and the client is still offered with its
                        // SslStream.
                        if (orgSock.Ssl)
                        {
                            // Cache free https connections
                            Web.ClearSslCache();

                            try
                            {
                                ssl = new SslStream(new NetworkStream(clientSocket));
#pragma warning disable 618
                                // TLS 1.3 is offered only on OS build 22000 or later.
                                if (Environment.OSVersion.Version.Build >= 22000)
                                    ssl.AuthenticateAsServer(orgSock.Certificate, false, SslProtocols.Tls13 | SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Default, false);
                                else ssl.AuthenticateAsServer(orgSock.Certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Default, false);
#pragma warning restore 618
                            }
                            catch
                            {
                            }
                        }
                        // The client starts with an empty name; /sockaccept gives it one.
                        Sock client = new Sock(String.Empty, false) { Socket = clientSocket };

                        try
                        {
                            if (client.DualStack && client.Socket.AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                client.Socket.DualMode = client.DualStack;
                            }
                        }
                        catch
                        {
                        }

                        // Records the peer address for $sock().ip.
                        if (clientSocket.RemoteEndPoint != null)
                        {
                            client.RemoteIpAddress = ((IPEndPoint)clientSocket.RemoteEndPoint).Address;
                        }
                        client.SslStream = ssl;
                        client.Ssl = orgSock.Ssl;

                        // Handlers run synchronously on the UI thread, so the check below sees the
                        // result of any /sockaccept. They get $sockname set to the listener's
                        // name, while the attached socket is the client.
                        Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                        {
                            // OnSockListen event.
                            if (!Scripting.Events)
                                return;
                            // Format hostmask
                            string hostmask = QuickConnect.Nick + "!*@*";
                            string lastEvent = String.Empty;
                            for (int i = 0; i < Scripting.OnEvents.Count; i++)
                            {
                                CoreScript script = Scripting.OnEvents[i];

                                // Same event just different event id
                                if (Strings.Compare(lastEvent, script.FullPath, true))
                                    continue;

                                if (script.TriggerParams == null)
                                    continue;
                                if (!Strings.Compare(script.TriggerParams[1], "SOCKLISTEN", true))
                                    continue;

                                if (!Grouping.CheckGroup(script))
                                    continue;

                                // $ulevel for hostmask
                                string userLevel;
                                // Validate user has access ($ulevel>=$clevel)
                                if (!UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], hostmask, out userLevel))
                                    continue;

                                // Match wild
                                MetaRegexExt reg = script.Regex ? new MetaRegexExt(script.TriggerParams[2]) : new MetaRegexExt(script.TriggerParams[2], true);
                                if (script.Regex)
                                    RegularExp.MetaRegexExt = reg;
                                if (!reg.ValidRegex || reg.Matches(orgSock.Name).Count == 0) continue;
                                lastEvent = script.FullPath;

                                Dictionary<string, string> localEventVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) // Locals for scripting
                                                                        {
                                                                            {"$ulevel", userLevel},
                                                                            {"$clevel", script.TriggerParams[0].TrimStart('+')},
                                                                            {"$matchkey", script.TriggerParams[2]},
                                                                            {"$sockname", orgSock.Name}
                                                                        };

                                Script s = new Script(script);
                                Scripting.OnEvent(s, "SOCKLISTEN", Scripting.EventId != long.MaxValue - 1 ? ++Scripting.EventId : 0, String.Empty, null, null, server, (server != null) ? server.Name : WindowControl.SelectedWindow, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, localEventVars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), client, null, false, true, String.Empty, false, String.Empty);
                            }
                        }));

                        // Close the client if no script accepted it.
                        if (!List.ContainsValue(client))
                        {
                            // Not accepted: the TLS stream is closed and the client is shut down
                            // and closed, with errors from an already closed peer ignored.
                            try
                            {
                                ssl?.Close();
                            }
                            catch { }
                            try
                            {
                                clientSocket.Shutdown(SocketShutdown.Both);
                            }
                            catch (Exception)
                            {
                                // fails if client disconnected already.
                            }
                            try
                            {
                                clientSocket.Close();
                            }
                            catch
                            {
                            }
                        }

                    }
                    // Reached once the listener is no longer in List. Disconnect errors are
                    // ignored so Close still runs.
                    try
                    {
                        serverSocket.Disconnect(false);
                    }
                    catch (Exception)
                    {
                        // Disconnect fails if shutdown - but not closed.
                    }
                    serverSocket.Close();
                }
                catch (SocketException e)
                {
                    // When /sockclose closed the listener, Accept throws and the entry is already
                    // gone, so the thread ends quietly. Otherwise the error is stored on the entry
                    // and logged.
                    if (!List.ContainsValue(orgSock))
                        return;

                    orgSock.SockErr = ((int)e.SocketErrorCode).ToString();
                    orgSock.SockErrMsg = e.Message;
                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                    {
                        Tools.SDebug("SockWrite: " + e.Message);
                    }));
                }
                catch (Exception e)
                {
                    if (!List.ContainsValue(orgSock))
                        return;

                    orgSock.SockErr = "1";
                    orgSock.SockErrMsg = e.Message;
                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                    {
                        Tools.SDebug("SockWrite: " + e.Message);
                    }));
                }
            })
            { IsBackground = true, Name = "SockWrite" };
            _T.Start();
        }

        /// <summary>
        /// UDPListen RunLoop thread
        /// </summary>
        /// <param name="name">Socket Name</param>
        /// <param name="server">IRC Server</param>
        internal static void UdpListenRunLoop(string name, Server server)
        {
            // basic sanity check
            if (!List.ContainsKey(name)) return;

            Sock Socket = List[name];

            Thread T = null;
            T = new Thread(delegate()
            {
                // We need the thread so we can stop it easily.
                Socket.Thread = T;

                // Some sort of serious error just abort.
                if (!String.IsNullOrEmpty(Socket.SockErr))
                {
                    // No longer in list, safe to assume there was no error.
                    if (!List.ContainsValue(Socket)) return;

                    // An error recorded before the thread started closes and removes the entry
                    // instead of listening.
                    if (Socket.Socket != null)
                    {
                        try
                        {
                            Socket.Socket.Shutdown(SocketShutdown.Both);
                        }
                        catch (Exception)
                        {
                        }
                        Socket.Socket.Close();
                    }
                    if (Socket.Listen && !Socket.Udp && Socket.UseUpnp) Upnp.Remove(Socket.RemotePort, "TCP");
                    if (Socket.Listen && Socket.Udp && Socket.UseUpnp) Upnp.Remove(Socket.RemotePort, "UDP");


                    List.Remove(Socket.Name);
                    return;
                }
                try
                {
                    // start read loop
                    try
                    {
                        while (Socket.Keep && List.ContainsValue(Socket) && Socket.Socket != null)
                        {
                            Socket consoc = Socket.Socket;

                            if (!consoc.Poll(-1, SelectMode.SelectRead)) continue;

                            // Validate
                            if (!List.ContainsValue(Socket))
                                return;

                            // Each datagram is read with ReceiveFrom into a buffer sized from
                            // Available. The sender's address and port are stored in Saddr and
                            // Sport, readable as $sock().saddr and .sport.
                            byte[] buffer = new byte[Socket.Socket.Available];
                            EndPoint remoteEndpoint = consoc.AddressFamily == AddressFamily.InterNetwork ? new IPEndPoint(IPAddress.Any, 0) : new IPEndPoint(IPAddress.IPv6Any, 0);
                            int recv = consoc.ReceiveFrom(buffer, buffer.Length, SocketFlags.None, ref remoteEndpoint);
                            IPEndPoint remoteEP = (IPEndPoint)remoteEndpoint;
                            Socket.Saddr = remoteEP.Address.ToString();
                            Socket.Sport = remoteEP.Port.ToString();

                            // A zero-byte read ends the loop.
                            if (recv == 0)
                                break;

                            Socket.BytesReceived += recv;
                            buffer = Strings.SliceArray(buffer, recv);

                            // Read data, check for loc vars & fire sock read

                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                            {
                                // Same drain loop as DoSockRead, but it always fires UDPREAD and
                                // passes no $matchkey.
                                Socket.Incomming.AddRange(buffer);
                                Socket.LastReceived = DateTime.UtcNow;

                                int origion = Socket.Incomming.Count;

                                while (List.ContainsValue(Socket) && Socket.IsRunning && Socket.Incomming.Count > 0)
                                {
                                    // OnSockRead Event
                                    if (Scripting.Events)
                                    {
                                        string hostmask = ((server != null) ? server.Nick : QuickConnect.Nick) + "!*@*";
                                        string lastEvent = String.Empty;
                                        for (int i = 0; i < Scripting.OnEvents.Count; i++)
                                        {
                                            CoreScript script = Scripting.OnEvents[i];
                                            if (Strings.Compare(lastEvent, script.FullPath, true))
                                                continue;
                                            if (script.TriggerParams == null)
                                                continue;
                                            if (!Strings.Compare(script.TriggerParams[1], "UDPREAD", true))
                                                continue;

                                            if (!Grouping.CheckGroup(script))
                                                continue;

                                            // $ulevel for hostmask
                                            string userLevel;
                                            // Validate user has access ($ulevel>=$clevel)
                                            if (!UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], hostmask, out userLevel))
                                                continue;

                                            // Match wild
                                            MetaRegexExt reg = script.Regex ? new MetaRegexExt(script.TriggerParams[2]) : new MetaRegexExt(script.TriggerParams[2], true);
                                            if (script.Regex)
                                                RegularExp.MetaRegexExt = reg;
                                            if (!reg.ValidRegex || reg.Matches(Socket.Name).Count == 0) continue;
                                            lastEvent = script.FullPath;

                                            Dictionary<string, string> localEventVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) // Locals for scripting
                                                                                    {
                                                                                        {"$ulevel", userLevel},
                                                                                        {"$clevel", script.TriggerParams[0].TrimStart('+')}
                                                                                    };

                                            Script s = new Script(script);
                                            Scripting.OnEvent(s, "UDPREAD", Scripting.EventId != long.MaxValue - 1 ? ++Scripting.EventId : 0, String.Empty, null, null, server, (server != null) ? server.Name : WindowControl.SelectedWindow, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { }, localEventVars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), Socket, null, false, true, String.Empty, false, String.Empty);
                                        }
                                    }
                                    if (origion == Socket.Incomming.Count)
                                        break;
                                    else // Process remains incase not all data was removed
                                        origion = Socket.Incomming.Count;
                                }
                            }));
                        }
                    }
                    catch (SocketException e)
                    {
                        Socket.SockErr = ((int)e.SocketErrorCode).ToString();
                        Socket.SockErrMsg = e.Message;

                        Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                        {
                            Tools.SDebug("UdpRead: " + e.Message);
                        }));
                    }

                    // If the entry was removed elsewhere, closing is left to that code. Otherwise
                    // the socket is closed, UPnP is released and the entry removed.
                    if (!List.ContainsValue(Socket))
                        return;

                    // The other end shutdown
                    if (Socket.Socket != null)
                    {
                        try
                        {
                            Socket.Socket.Shutdown(SocketShutdown.Both);
                        }
                        catch (Exception)
                        {
                        }
                        Socket.Socket.Close();
                    }
                    if (Socket.Listen && !Socket.Udp && Socket.UseUpnp) Upnp.Remove(Socket.RemotePort, "TCP");
                    if (Socket.Listen && Socket.Udp && Socket.UseUpnp) Upnp.Remove(Socket.RemotePort, "UDP");

                    List.Remove(Socket.Name);
                }
                catch (Exception err)
                {
                    Options.Options.MainForm.Invoke(new MethodInvoker(delegate
                    {
                        Tools.SDebug("SockClose2: " + err.Message);
                    }));
                }
            });
            T.IsBackground = true;
            T.Name = "UdpRead " + name;
            T.Start();
        }

        #region Winsock
        /// <summary>
        /// Returns false when an active TCP listener has the same port and an address whose text
        /// equals ip. UDP listeners are not checked.
        /// </summary>
        private static bool IsPortOpen(int port, string ip)
        {
            foreach (IPEndPoint endPoint in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
                if (endPoint.Port == port && Strings.Compare(endPoint.Address.ToString(), ip, true))
                    return false;

            return true;
        }

        /// <summary>
        /// Overwrites a trailing LF, and a CR just before it, with zero bytes in place. The count
        /// does not change, and a list that does not end in LF is returned untouched.
        /// </summary>
        private static List<byte> TrimCrlF(List<byte> list)
        {
            if (list.Count <= 0 || list[list.Count - 1] != '\n')
                return list;
            list[list.Count - 1] = (byte)'\0';
            if (list.Count > 1 && list[list.Count - 2] == '\r')
                list[list.Count - 2] = (byte)'\0';
            return list;
        }
        #endregion
    }
}
