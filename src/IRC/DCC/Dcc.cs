/*
 * Runs DCC file transfers and DCC chat sessions, each on its own background thread, and reflects
 * their state in the transfers grid, the status bar, the toolbar, the taskbar and the script event
 * system. AddDccFile and AddDccChat create or reuse the shared DccFile records held in Threads and
 * Chats. Send, Receive, ChatSend and ChatRecive then either connect out to the peer's advertised
 * address, or bind a port from the configured range, advertise it over CTCP and accept one
 * connection. File loops move buffer-sized chunks, optionally paced by 4-byte acknowledgements,
 * and stop at the next chunk once their record leaves Threads; chat loops split decoded text at LF
 * and hand each line to OnDccChat. Worker threads never touch controls directly: WriteLine,
 * WriteNotify, WriteChatNotify and OnDccChat go through Invoke on the main form, while
 * UpdateProgress folds every connected transfer into one overall percentage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Core.Proxy;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using static ZensaLix.IRC.Scripting.Classes.Sockets;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using Sysinfo = ZensaLix.Utils.Sysinfo;

namespace ZensaLix.IRC.DCC
{
    /// <summary>
    /// Static holder for all DCC state. Every member is shared by all transfers and chats, and the
    /// worker threads read Threads and Chats while AddDccFile, AddDccChat and the chat threads add
    /// and remove entries.
    /// </summary>
    internal static class Dcc
    {
        /// <summary>
        /// Tracks whether UpdateProgress has asked the system to stay awake, so the execution-state
        /// call is made only when the state flips between active and finished, not on every update.
        /// </summary>
        internal static bool IsPreventingSleep;
        /// <summary>
        /// Last percentage pushed to the taskbar button; UpdateProgress compares against it so
        /// TaskbarProgress.SetValue is called only when the value actually changes.
        /// </summary>
        internal static int Progress;
        /// <summary>
        /// Every file transfer record, sending and receiving, finished or not. Each transfer loop
        /// tests Threads.Contains before every chunk, so removing a record from this list is what
        /// stops its running worker. UpdateProgress counts all entries for the connected/total
        /// caption of the Transfers window.
        /// </summary>
        internal static List<DccFile> Threads = new List<DccFile>();
        /// <summary>
        /// Chat sessions keyed by DccId. AddDccChat inserts or replaces entries; each chat thread
        /// loops only while its DccId is present and removes the entry itself when the session
        /// closes.
        /// </summary>
        internal static readonly Dictionary<string, DccFile> Chats = new Dictionary<string, DccFile>();
        /// <summary>
        /// Quotes a file name for a CTCP offer only when it contains a space, so 'report.txt' goes
        /// out bare while 'my report.txt' goes through Strings.Qt and stays one token in the offer
        /// line.
        /// </summary>
        internal static string Qt(string text) => text.IndexOf(" ", StringComparison.Ordinal) > -1 ? Strings.Qt(text) : text;

        /// <summary>
        /// Folds every connected transfer into per-row speed and remaining-time text, a
        /// connected/total caption on the Transfers window, one overall percentage for the status
        /// bar, toolbar and taskbar, and the sleep-prevention state. Any exception is logged and
        /// swallowed, so a failure only leaves the displays stale instead of reaching the caller.
        /// </summary>
        internal static void UpdateProgress()
        {
            // The totals are doubles so the percentage below is computed in floating point; two
            // transfers of 100 and 300 bytes with 50 and 150 bytes done give 200 * 100 / 400 = 50.
            double fileSizeTotal = 0;
            double bytesSentTotal = 0;
            try
            {
                // i counts every record in Threads, including ended and not yet connected ones,
                // while numConnected counts only those with IsConnected set; together they form a
                // caption such as 2/5.
                var i = 0;
                var numConnected = 0;
                foreach (var th in Threads)
                {
                    i++;
                    if (th.IsConnected)
                    {
                        numConnected++;
                        fileSizeTotal += th.FileSize;
                        bytesSentTotal += th.BytesTransfered;
                        // Rate is the number of bytes moved since the previous UpdateProgress
                        // call, measured from LastBytes, so its unit depends on how often this
                        // method is called.
                        th.Rate = th.BytesTransfered - th.LastBytes;
                        // Rows are rewritten only while data is moving, so a stalled transfer
                        // keeps its last text, and the guard keeps the remaining-time division
                        // below from using a zero divisor.
                        if (th.Rate > 0)
                        {
                            var text = string.Format(Language._0of1done2, th.BytesTransfered.BytesToReadable(false, true), th.FileSize.BytesToReadable(false, true), th.Percentage);
                            // The estimate divides the bytes still missing by Rate and hands the
                            // result over as seconds: FileSize 10,000,000, BytesTransfered
                            // 4,000,000 and LastBytes 3,000,000 give Rate 1,000,000 and an
                            // estimate of 6.
                            Dcc.WriteLine(th, text, th.Rate.BytesToReadable(true, true), Date.SecondsToReadable((th.FileSize - th.BytesTransfered) / th.Rate));
                        }
                        // LastBytes is refreshed only for connected transfers, so the next call
                        // measures the rate from this point.
                        th.LastBytes = th.BytesTransfered;
                    }
                }
                var window = WindowControl.GetFormWindow("\u0003" + Language.Transfers);
                if (window != null)
                {
                    // With no records at all the caption is cleared rather than showing 0/0.
                    window.CustomWindowText = i > 0 ? numConnected + "/" + i : string.Empty;
                    var text = window.WindowText;
                    // Text is assigned only when Strings.Compare reports a difference, which
                    // avoids redundant caption updates on every call.
                    if (!Strings.Compare(text, window.Text, true))
                    {
                        window.Text = text;
                    }
                }
                // With nothing transferring, percent stays 0 and taskbarPercent stays 100, so an
                // idle state shows an empty bar but counts as finished for sleep prevention.
                var percent = 0;
                var taskbarPercent = 100;
                // Both totals must be positive: zero-size files or transfers that have not moved
                // any bytes yet leave the defaults in place, and the division never sees a zero
                // denominator.
                if (bytesSentTotal > 0 && fileSizeTotal > 0)
                {
                    try
                    {
                        percent = (int) (bytesSentTotal * 100 / fileSizeTotal);
                        taskbarPercent = percent;
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("UpdateProgress2: (dcc) " + ex.Message);
                    }
                }
                // With ES_CONTINUOUS the requested state lasts until the next call that passes
                // ES_CONTINUOUS, so the system-required and away-mode flags are set once when work
                // starts and cleared once when it ends; IsPreventingSleep keeps those two calls
                // paired.
                if (Options.Dcc.PreventSleep)
                {
                    // Any overall percentage below 100 counts as active work, including the 0
                    // produced when bytes are flowing but the combined progress is still under one
                    // percent.
                    if (taskbarPercent < 100 && !IsPreventingSleep)
                    {
                        IsPreventingSleep = true;
                        NativeMethods.SetThreadExecutionState(NativeMethods.EXECUTION_STATE.ES_AWAYMODE_REQUIRED | NativeMethods.EXECUTION_STATE.ES_CONTINUOUS | NativeMethods.EXECUTION_STATE.ES_SYSTEM_REQUIRED);
                    }
                    else if (taskbarPercent >= 100 && IsPreventingSleep)
                    {
                        IsPreventingSleep = false;
                        NativeMethods.SetThreadExecutionState(NativeMethods.EXECUTION_STATE.ES_CONTINUOUS);
                    }
                }
                // The status bar value is written only while the bar is visible and only when it
                // differs, so a hidden bar is left untouched.
                if (Options.Options.MainForm.Statusbar.ToolStripProgressBar.Visible && percent != Options.Options.MainForm.Statusbar.ToolStripProgressBar.Value)
                {
                    Options.Options.MainForm.Statusbar.ToolStripProgressBar.Value = percent;
                }
                // The toolbar item Tsb24 is updated only while it is actually present in the
                // toolbar's Items.
                if (Options.Options.MainForm.Toolbar.Items.Contains(Options.Options.MainForm.Toolbar.Tsb24) && percent != Options.Options.MainForm.Toolbar.Tsb24.Value)
                {
                    Options.Options.MainForm.Toolbar.Tsb24.Value = percent;
                }
                // Taskbar updates are deduplicated through Progress; any exception from
                // TaskbarProgress.SetValue is ignored so it does not reach the outer handler and
                // skip nothing else.
                if (Options.Dcc.ShowTaskbarProgress && percent != Progress)
                {
                    Progress = percent;
                    try
                    {
                        TaskbarProgress.SetValue(Options.Options.MainForm.Handle, percent, 100);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.SDebug("UpdateProgress: (dcc) " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the first record whose Nick and OrgFileName match through Strings.Compare with
        /// its third argument true and whose IsSend equals send, or null when none matches.
        /// AddDccFile uses it to find an earlier record for a repeated offer of the same file.
        /// </summary>
        internal static DccFile GetDccFile(bool send, string nick, string filename)
        {
            for (var i = 0; i < Threads.Count; i++)
            {
                if (Strings.Compare(Threads[i].Nick, nick, true) && Strings.Compare(Threads[i].OrgFileName, filename, true) && Threads[i].IsSend == send)
                {
                    return Threads[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the nick directly as the Chats key and returns null when no entry has that key; the
        /// send argument plays no part in the lookup.
        /// </summary>
        internal static DccFile GetDccChat(bool send, string nick)
        {
            return Chats.ContainsKey(nick) ? Chats[nick] : null;
        }

        /// <summary>
        /// Sending side of a passive DCC, reached from Send once HostPort holds the peer's port:
        /// the worker connects out to HostIp and HostPort, through the configured proxy when one
        /// applies, optionally authenticates as SSL client, then streams the file from FilePath. A
        /// null record is ignored, and every path of the worker ends in Cleanup.
        /// </summary>
        internal static void PassiveSend(DccFile dccFile)
        {
            if (dccFile == null)
            {
                return;
            }
            // The waiting text is written before the worker starts, so the grid row shows a state
            // even before the thread runs.
            WriteLine(dccFile, Language.Waiting, string.Empty, string.Empty);
            dccFile.Thread = new System.Threading.Thread(() =>
            {
                WriteLine(dccFile, Language.Connecting, string.Empty, string.Empty);
                // The chunk size comes from the SendBuffer option index through GetBufferSize;
                // index 4, for example, gives 8192-byte chunks.
                var buffer = new byte[GetBufferSize(Options.Dcc.SendBuffer)];
                IPAddress proxyAddress = null, ipAddress = null;
                // opened records whether usable proxy and peer addresses were obtained, validSend
                // whether the connect and optional SSL handshake succeeded. Each failure writes
                // its own notice and sets Ended, and later steps test these flags instead of
                // returning, so the worker still reaches Cleanup.
                var opened = true;
                var validSend = true;
                // A proxy applies when the server uses custom proxy settings and its UseProxy is 2
                // or 3, or when it does not and the global IrcCore.UseProxy is 2 or 3; every proxy
                // field below follows the same custom-or-global choice.
                if (
                    (dccFile.Server.CustomProxy
                     && (dccFile.Server.UseProxy == 2 || dccFile.Server.UseProxy == 3))
                    ||
                    (!dccFile.Server.CustomProxy
                     && (IrcCore.UseProxy == 2 || IrcCore.UseProxy == 3)))
                {
                    // we have a custom socks proxy set
                    var proxyHost = dccFile.Server.CustomProxy
                        ? dccFile.Server.ProxyHostname
                        : IrcCore.ProxyHostname;
                    // A literal IP is used as it is; otherwise the name is resolved and the first
                    // address after DnsUtils.SortAddresses, which is given the server's
                    // PrioritizeIpv6, is taken. Resolution errors, including an empty result where
                    // index 0 throws, are caught and mark the connection as not opened.
                    if (!IPAddress.TryParse(proxyHost, out proxyAddress))
                    {
                        // try to resolve as hostname
                        try
                        {
                            proxyAddress = DnsUtils.SortAddresses(Dns.GetHostEntry(proxyHost), dccFile.Server.PrioritizeIpv6, true, true)[0];
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug("Passive Send DCC 0: " + ex.Message);
                            opened = false;
                        }
                    }
                }
                if (opened)
                {
                    try
                    {
                        // HostIp must hold a literal address; a malformed value throws here and is
                        // reported as an unknown host rather than as a connection failure.
                        ipAddress = IPAddress.Parse(dccFile.HostIp);
                        WriteLine(dccFile, Language.Connecting, string.Empty, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Passive Send DCC 1: " + ex.Message);
                        opened = false;
                    }
                }
                if (!opened)
                {
                    // Proxy and peer address failures both end up here with the same unknown-host
                    // reason; WriteNotify also sets the record's status to failed and calls its
                    // Cleanup.
                    WriteNotify(string.Format(Language.DCCSendOf0To1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.UnknownHost), dccFile, "SENDFAIL");
                    WriteLine(dccFile, Language.ConnectionFailedUnknownHost, string.Empty, string.Empty);
                    dccFile.Ended = true;
                    dccFile.EndedAt = DateTime.UtcNow;
                }
                else
                {
                    // The socket's address family follows the peer address, so an IPv6 peer gets
                    // an IPv6 socket.
                    var hostEndPoint = new IPEndPoint(ipAddress, dccFile.HostPort);
                    dccFile.Socket = new ProxySocket(hostEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    dccFile.Socket.ReceiveTimeout = Constants.DccTimeout;
                    dccFile.Socket.SendTimeout = Constants.DccTimeout;
                    // Proxy details are filled in only when a proxy address was found; Hostname
                    // and Port are set to the peer's address and port, while Connect is still
                    // given hostEndPoint.
                    if (proxyAddress != null)
                    {
                        dccFile.Socket.ProxyEndPoint = new IPEndPoint(proxyAddress, dccFile.Server.CustomProxy ? dccFile.Server.ProxyPort : IrcCore.ProxyPort);
                        dccFile.Socket.ProxyUser = dccFile.Server.CustomProxy ? dccFile.Server.ProxyUsername : IrcCore.ProxyUsername;
                        dccFile.Socket.ProxyPass = dccFile.Server.CustomProxy ? dccFile.Server.ProxyPassword : IrcCore.ProxyPassword;
                        dccFile.Socket.ProxyType = dccFile.Server.CustomProxy ? dccFile.Server.ProxyProtocol : IrcCore.ProxyProtocol;
                        dccFile.Socket.Hostname = ipAddress.ToString();
                        dccFile.Socket.Port = dccFile.HostPort;
                    }
                    try
                    {
                        // A connect failure marks the send invalid, so the SSL and streaming steps
                        // below are skipped and only Cleanup remains.
                        dccFile.Socket.Connect(hostEndPoint);
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Passive Send DCC 2: " + ex.Message);
                        validSend = false;
                        WriteNotify(string.Format(Language.DCCSendOf0To1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.UnableToConnect), dccFile, "SENDFAIL");
                        WriteLine(dccFile, Language.ConnectionFailedCouldNotConnect, string.Empty, string.Empty);
                        dccFile.Ended = true;
                        dccFile.EndedAt = DateTime.UtcNow;
                    }
                    // SSL runs only after a successful connect. The client certificate path comes
                    // from the server's own settings when CustomCert is set, otherwise from
                    // ServerOptions.Certificate.
                    if (validSend && dccFile.Ssl)
                    {
                        dccFile.NetworkStream = new NetworkStream(dccFile.Socket);
                        try
                        {
                            Web.ClearSslCache();
                            var certificateFile = dccFile.Server != null && dccFile.Server.CustomCert ? dccFile.Server.ClientCertificate : ServerOptions.Certificate;

                            X509Certificate2Collection clientCertificates = null;
                            if (!string.IsNullOrEmpty(certificateFile) && File.Exists(certificateFile))
                            {
                                // The certificate is loaded with an empty password; if loading
                                // fails the error is logged and the handshake goes ahead with an
                                // empty collection, and with no file at all the collection stays
                                // null.
                                clientCertificates = new X509Certificate2Collection();
                                try
                                {
                                    clientCertificates.Add(new X509Certificate2(certificateFile, string.Empty));
                                }
                                catch (System.Security.Cryptography.CryptographicException cex)
                                {
                                    Tools.SDebug("Passive Send DCC: invalid client certificate ( " + certificateFile + ") " + cex.Message);
                                }
                            }

                            // The stream is built by SslStreamWrapper over the connected socket,
                            // with certificate validation taken from
                            // ServerOptions.ValidateCertificates; the handshake names the peer by
                            // its IP string, offers Ssl3, Tls, Tls11, Tls12 and Tls13, and does
                            // not check revocation.
                            dccFile.SslStream = new SslStreamWrapper(ServerOptions.ValidateCertificates, false).GetSslStream(dccFile.TextIp, dccFile.TextIp, dccFile.HostPort, dccFile.Socket);
                            dccFile.SslStream.AuthenticateAsClient(ipAddress.ToString(), clientCertificates, System.Security.Authentication.SslProtocols.Ssl3 | System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls11
                                                                                                                                           | System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13, false);
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug("Passive Send DCC 4: " + ex.Message);
                            validSend = false;
                            WriteLine(dccFile, Language.ConnectionFailedCouldNotConnect, string.Empty, string.Empty);
                            dccFile.Ended = true;
                            dccFile.EndedAt = DateTime.UtcNow;
                            WriteNotify(string.Format(Language.DCCSendOf0To1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.UnableToConnect), dccFile, "SENDFAIL");
                        }
                    }
                    // Only a connected socket, and for SSL an authenticated one, reaches the
                    // transfer; setting IsConnected is what makes UpdateProgress include this
                    // record in its totals.
                    if (validSend)
                    {
                        dccFile.IsConnected = true;
                        dccFile.Status = "active";
                        WriteLine(dccFile, Language.Connected, string.Empty, string.Empty);
                        try
                        {
                            // The file is opened read-only with FileShare.Read so other readers
                            // can still open it; for a resume the read position skips the bytes
                            // the peer already holds.
                            dccFile.FileStream = File.Open(dccFile.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                            if (dccFile.ResumeBytes > 0)
                            {
                                dccFile.FileStream.Seek(dccFile.ResumeBytes, SeekOrigin.Begin);
                            }
                            int read;
                            var ackbuff = new byte[4];
                            // size starts at ResumeBytes so it tracks the absolute file position,
                            // which the completion check below compares against FileSize.
                            long size = dccFile.ResumeBytes;
                            // The loop ends at end of file or as soon as the record is no longer
                            // in Threads, which is how a removal from outside stops a running send
                            // between chunks.
                            while ((read = dccFile.FileStream.Read(buffer, 0, buffer.Length)) > 0 && Threads.Contains(dccFile))
                            {
                                // Over SSL every byte goes through SslStream; raw socket writes
                                // would bypass the encryption layer and break the stream.
                                if (dccFile.Ssl)
                                {
                                    dccFile.SslStream.Write(buffer, 0, read);
                                }
                                else
                                {
                                    dccFile.Socket.Send(buffer, 0, read, SocketFlags.None);
                                }
                                size += read;
                                dccFile.BytesTransfered += read;
                                // Without fast send, and never over SSL, each chunk waits for one
                                // 4-byte acknowledgement before the next is read, so throughput is
                                // paced by the receiver's replies and a missing reply ends in a
                                // timeout exception.
                                if (!Options.Dcc.UseFastSend && !dccFile.Ssl)
                                {
                                    dccFile.Socket.Receive(ackbuff);
                                }
                            }
                            // After the last chunk, acknowledgements are read until one equals
                            // BytesTransfered or a new one repeats the previous value. If the last
                            // ack read was 8192 for a 10,000-byte send, one more read returning
                            // 10000 ends the wait; a first value of 0 skips the loop entirely.
                            if (!Options.Dcc.UseFastSend && !dccFile.Ssl)
                            {
                                long old = 0;
                                var num = DccBytesToLong(ackbuff);
                                while (num != dccFile.BytesTransfered && num != old)
                                {
                                    dccFile.Socket.Receive(ackbuff);
                                    old = num;
                                    num = DccBytesToLong(ackbuff);
                                }
                            }
                            // The record is marked ended before the outcome is chosen, so
                            // UpdateProgress stops counting it while the notices are still being
                            // written.
                            dccFile.Status = "inactive";
                            dccFile.IsConnected = false;
                            dccFile.Ended = true;
                            dccFile.EndedAt = DateTime.UtcNow;
                            // Aborted is checked before the size, so a user abort is reported as
                            // aborted even when every byte had already been read.
                            if (dccFile.Aborted)
                            {
                                WriteNotify(string.Format(Language.DCCSendOf0To1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.Aborted.ToLower()), dccFile, "SENDFAIL");
                                WriteLine(dccFile, Language.Aborted, string.Empty, string.Empty);
                            }
                            else if (size >= dccFile.FileSize)
                            {
                                // TimeData.Duration receives the elapsed seconds with any comma
                                // turned into a dot, plus the argument '3'; TextNumbers.Bytes
                                // formats AverageSpeed with '.suf'. Together they produce the
                                // duration and speed text of the completion notice.
                                var parm = new CsList();
                                parm.Add(DateTime.UtcNow.Subtract(dccFile.StartedAt).TotalSeconds.ToString().Replace(",", "."));
                                parm.Add("3");
                                var p = new CsList();
                                p.Add(dccFile.AverageSpeed.ToString());
                                WriteNotify(string.Format(Language.DCCSendOf0To1,
                                                          Options.Options.BoldiFyText(dccFile.OrgFileName),
                                                          Options.Options.BoldiFyText(dccFile.Nick),
                                                          TimeData.Duration(parm).Trim(' ') + " " + TextNumbers.Bytes(p, ".suf") + "/Sec"),
                                            dccFile,
                                            "FILESENT");
                                // The completion row shows the duration text followed by the final
                                // absolute size in bytes.
                                WriteLine(dccFile, string.Format(Language.TransferComplete0, TimeData.Duration(parm).Trim(' ') + " - " + size), string.Empty, string.Empty);
                            }
                            else
                            {
                                // Stopping short of FileSize, for instance because the record left
                                // Threads or the file ended before its advertised size, is
                                // reported as a failed transfer.
                                WriteNotify(string.Format(Language.DCCSendOf0To1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.TransferFailed.ToLower()), dccFile, "SENDFAIL");
                                WriteLine(dccFile, Language.TransferFailed, string.Empty, string.Empty);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors from the file, the socket or an acknowledgement that timed
                            // out after DccTimeout land here; Aborted decides whether the notice
                            // says aborted or carries the exception message.
                            Tools.SDebug("Passive Send Fail: " + ex.Message);
                            if (dccFile.Aborted)
                            {
                                WriteNotify(string.Format(Language.DCCSendOf0To1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.Aborted.ToLower()), dccFile, "SENDFAIL");
                                WriteLine(dccFile, Language.Aborted, string.Empty, string.Empty);
                            }
                            else
                            {
                                WriteNotify(string.Format(Language.DCCSendOf0To1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), ex.Message), dccFile, "SENDFAIL");
                                WriteLine(dccFile, string.Format(Language.UnknownError0, ex.Message), string.Empty, string.Empty);
                            }
                        }
                    }
                }
                // Cleanup is the single exit point of the worker, reached after whichever notice
                // path ran.
                dccFile.Cleanup();
            });
            // As a background thread the worker does not keep the process alive, so an unfinished
            // transfer ends with the application.
            dccFile.Thread.IsBackground = true;
            dccFile.Thread.Name = "DCC Passive Send";
            dccFile.Thread.Start();
        }

        /// <summary>
        /// Receiving side of a passive DCC, entered from Receive when the sender offered port 0:
        /// the worker binds a port from the configured range, replies with a SEND or SSEND offer
        /// carrying this side's bind address, the port and the PassiveId, accepts the sender's
        /// single connection and writes the incoming data to FilePath. It expects a non-null
        /// record; Receive checks that before calling.
        /// </summary>
        internal static void PassiveRecieve(DccFile dccFile)
        {
            WriteLine(dccFile, Language.Waiting, string.Empty, string.Empty);
            dccFile.Thread = new System.Threading.Thread(() =>
            {
                var ipAddress = IPAddress.Any; // using ipv6 any then then also works over ipv4
                // The address advertised in the reply is the server's bind IP from
                // Sysinfo.GetBindIp, turned by Num.IpToLong into the numeric form DCC offers
                // carry.
                var hostIp = Num.IpToLong(Sysinfo.GetBindIp(dccFile.Server));
                dccFile.Socket = null;
                var port = 0;
                var buffer = new byte[GetBufferSize(Options.Dcc.GetBuffer)];
                // Ports are tried from DccStartPort up to but excluding DccEndPort, so 5000 and
                // 5003 give the candidates 5000, 5001 and 5002. A bind failure such as a port in
                // use is logged and the next port is tried; the first success breaks out of the
                // loop.
                for (var i = Options.Dcc.DccStartPort; i < Options.Dcc.DccEndPort; i++)
                {
                    try
                    {
                        var hostEndPoint = new IPEndPoint(ipAddress, i);
                        var sock = new ProxySocket(hostEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        sock.ReceiveTimeout = Constants.DccTimeout;
                        sock.SendTimeout = Constants.DccTimeout;
                        sock.Bind(hostEndPoint);
                        dccFile.Socket = sock;
                        port = i;
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Send DCC 1: " + ex.Message);
                        continue;
                    }
                    break;
                }
                // No bindable port, including an empty range where the loop never ran, ends the
                // receive here with a failure notice and its own Cleanup.
                if (dccFile.Socket == null || port == 0)
                {
                    WriteNotify(string.Format(Language.DCCGetOf0From1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), "unable to create listening socket/port"), dccFile,
                                "GETFAIL");
                    dccFile.Cleanup();
                    return;
                }

                if (port != 0)
                {
                    // start UPnP
                    if (Upnp.UseUpnpDcc)
                    {
                        // With UPnP for DCC enabled, the bound port is mapped over TCP and
                        // remembered in UseUpnp and UpnpPort on the record.
                        dccFile.UseUpnp = true;
                        dccFile.UpnpPort = port;
                        Upnp.Add(dccFile.UpnpPort, "TCP", string.Empty);
                    }
                    // HostPort holds the listening port until a peer connects; after Accept it is
                    // replaced with the peer's port for the grid's address column.
                    dccFile.HostPort = port;
                    WriteLine(dccFile, Language.Waiting, string.Empty, string.Empty);
                    // The reply reuses the original file name, quoted only when it contains
                    // spaces, and carries FileSize and PassiveId so the sender can tie it to its
                    // own port-0 offer; it is sent as a CTCP through the /!.ctcp alias on this
                    // record's server.
                    var txt = string.Format("DCC {0} {1} {2} {3} {4} {5}", dccFile.Ssl ? "SSEND" : "SEND", Qt(dccFile.OrgFileName), hostIp, port, dccFile.FileSize, dccFile.PassiveId);
                    Scripting.Scripting.ExecuteAlias("/!.ctcp " + dccFile.Nick + " " + txt, dccFile.Server.Name, null, 0, false, false, false);
                    try
                    {
                        // With a backlog of 1 and a single Accept, only the first incoming
                        // connection is served, and Accept blocks this worker until it arrives;
                        // the listening socket is closed right after so nothing else can connect
                        // to that port.
                        dccFile.Socket.Listen(1);
                        dccFile.ClientSocket = dccFile.Socket.Accept();
                        dccFile.ClientSocket.ReceiveTimeout = Constants.DccTimeout;
                        dccFile.ClientSocket.SendTimeout = Constants.DccTimeout;
                        dccFile.HostPort = ((IPEndPoint) dccFile.ClientSocket.RemoteEndPoint).Port;
                        dccFile.Socket.Close();
                        // Here this side is the SSL server and authenticates with the configured
                        // certificate; when no file is set, it does not exist or it fails to load,
                        // an empty X509Certificate2 is passed, and any handshake exception is
                        // caught by the outer handler below.
                        if (dccFile.Ssl)
                        {
                            dccFile.NetworkStream = new NetworkStream(dccFile.ClientSocket);
                            dccFile.SslStream = new SslStream(dccFile.NetworkStream);
                            var certificateFile = dccFile.Server.CustomCert ? dccFile.Server.ClientCertificate : ServerOptions.Certificate;
                            // The password follows the same choice as the file: the server's own
                            // when CustomCert is set, otherwise the global one.
                            var certificatePassword = dccFile.Server.CustomCert ? dccFile.Server.ClientCertificatePassword : ServerOptions.CertitifcatePassword;
                            var cert = new X509Certificate2();
                            if (!string.IsNullOrEmpty(certificateFile) && File.Exists(certificateFile))
                            {
                                try
                                {
                                    cert = new X509Certificate2(certificateFile, certificatePassword);
                                }
                                catch (System.Security.Cryptography.CryptographicException)
                                {
                                }
                            }
                            dccFile.SslStream.AuthenticateAsServer(cert, false, System.Security.Authentication.SslProtocols.Ssl3 | System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13, false);
                        }
                        dccFile.Status = "active";
                        dccFile.IsConnected = true;
                        WriteLine(dccFile, Language.Connected, string.Empty, string.Empty);
                        try
                        {
                            // OpenOrCreate keeps existing content, so a resume can seek past the
                            // bytes already on disk and continue writing at ResumeBytes.
                            dccFile.FileStream = File.Open(dccFile.FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                            if (dccFile.ResumeBytes > 0)
                            {
                                dccFile.FileStream.Seek(dccFile.ResumeBytes, SeekOrigin.Begin);
                            }
                            // size counts from ResumeBytes, so the loop bound, BytesTransfered and
                            // the acknowledgements all use absolute file positions.
                            var size = dccFile.ResumeBytes;
                            // Reading stops once FileSize bytes are in, when the record leaves
                            // Threads, or when the peer closes and a read returns zero bytes.
                            while (size < dccFile.FileSize && Threads.Contains(dccFile))
                            {
                                // get bytes from server
                                var read = dccFile.Ssl ? dccFile.SslStream.Read(buffer, 0, buffer.Length) : dccFile.ClientSocket.Receive(buffer);
                                var cb = read;
                                // if connection is closed by remote host
                                if (read == 0)
                                {
                                    break;
                                }
                                // resulting buffer size
                                size += cb;
                                dccFile.FileStream.Write(buffer, 0, cb);
                                // Every chunk is written and flushed before it is acknowledged, so
                                // an acknowledged count never runs ahead of what has reached the
                                // file stream.
                                dccFile.FileStream.Flush();
                                // BytesTransfered is set to the absolute size rather than
                                // incremented, so a resumed transfer reports its full position to
                                // UpdateProgress and WriteLine.
                                dccFile.BytesTransfered = size;
                                // ack received bytes
                                if (!Options.Dcc.UseFastGet)
                                {
                                    // Unless fast get is on, the absolute size goes back as a
                                    // 4-byte acknowledgement built by DccBytesReceivedFormat;
                                    // after 5000 bytes the sender receives 00 00 13 88.
                                    dccFile.ClientSocket.Send(DccBytesReceivedFormat(size));
                                }
                            }
                            // The outcome is chosen in a fixed order: abort first, then a complete
                            // size, otherwise failure; each branch marks the record inactive and
                            // ended before notifying.
                            if (dccFile.Aborted)
                            {
                                dccFile.Status = "inactive";
                                dccFile.IsConnected = false;
                                dccFile.Ended = true;
                                dccFile.EndedAt = DateTime.UtcNow;
                                WriteNotify(string.Format(Language.DCCGetOf0From1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.Aborted.ToLower()), dccFile, "GETFAIL");
                                WriteLine(dccFile, Language.Aborted, string.Empty, string.Empty);
                            }
                            else if (size >= dccFile.FileSize)
                            {
                                dccFile.Status = "inactive";
                                dccFile.IsConnected = false;
                                dccFile.Ended = true;
                                dccFile.EndedAt = DateTime.UtcNow;
                                var parm = new CsList();
                                parm.Add(DateTime.UtcNow.Subtract(dccFile.StartedAt).TotalSeconds.ToString().Replace(",", "."));
                                parm.Add("3");
                                var p = new CsList();
                                p.Add(dccFile.AverageSpeed.ToString());
                                WriteNotify(string.Format(Language.DCCGetOf0From1,
                                                          Options.Options.BoldiFyText(dccFile.OrgFileName),
                                                          Options.Options.BoldiFyText(dccFile.Nick),
                                                          TimeData.Duration(parm).Trim(' ') + " " + TextNumbers.Bytes(p, ".suf") + "/Sec"),
                                            dccFile,
                                            "FILERCVD");
                                WriteLine(dccFile, string.Format(Language.TransferComplete0, TimeData.Duration(parm).Trim(' ') + " - " + size), string.Empty, string.Empty);
                            }
                            else
                            {
                                dccFile.Status = "inactive";
                                dccFile.IsConnected = false;
                                dccFile.Ended = true;
                                dccFile.EndedAt = DateTime.UtcNow;
                                WriteNotify(string.Format(Language.DCCGetOf0From1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.TransferFailed.ToLower()), dccFile, "GETFAIL");
                                WriteLine(dccFile, Language.TransferFailed, string.Empty, string.Empty);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Read, write and acknowledgement errors, including socket timeouts
                            // after DccTimeout, close the record out the same way, and Aborted
                            // selects the notice text.
                            Tools.SDebug("Getfail: " + ex.Message);
                            dccFile.Status = "inactive";
                            dccFile.IsConnected = false;
                            dccFile.Ended = true;
                            dccFile.EndedAt = DateTime.UtcNow;
                            if (dccFile.Aborted)
                            {
                                WriteNotify(string.Format(Language.DCCGetOf0From1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.Aborted.ToLower()), dccFile, "GETFAIL");
                                WriteLine(dccFile, Language.Aborted, string.Empty, string.Empty);
                            }
                            else
                            {
                                WriteNotify(string.Format(Language.DCCGetOf0From1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), ex.Message), dccFile, "GETFAIL");
                                WriteLine(dccFile, string.Format(Language.UnknownError0, ex.Message), string.Empty, string.Empty);
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        // Errors while listening, accepting or during the SSL handshake are only
                        // logged here; unlike errors inside the data loop, they produce no notice.
                        Tools.SDebug("Send DCC 3: " + ex.Message);
                    }
                }
                else
                {
                    RtlAwareBox.Show(
                                     Language.DidNotFoundAnyAvailablePorts,
                                     Language.Error,
                                     MessageBoxButtons.OK,
                                     MessageBoxIcon.Hand);
                }
                // Cleanup runs after every outcome except the missing-port return above, which
                // cleans up on its own.
                dccFile.Cleanup();
            });
            dccFile.Thread.IsBackground = true;
            dccFile.Thread.Name = "DCC Passive Receive";
            dccFile.Thread.Start();
        }

        /// <summary>
        /// Entry point for an incoming file. A HostPort of 0 means the sender asked for passive
        /// DCC, so PassiveRecieve takes over and this side listens; otherwise a worker connects to
        /// HostIp and HostPort, through the proxy when one applies, optionally authenticates as SSL
        /// client and writes the data to FilePath.
        /// </summary>
        internal static void Receive(DccFile dccFile)
        {
            if (dccFile == null)
            {
                return;
            }
            if (dccFile.HostPort == 0)
            {
                PassiveRecieve(dccFile);
                return;
            }
            WriteLine(dccFile, Language.Waiting, string.Empty, string.Empty);
            dccFile.Thread = new System.Threading.Thread(() =>
            {
                WriteLine(dccFile, Language.Connecting, string.Empty, string.Empty);
                IPAddress proxyAddress = null, ipAddress = null;
                // The proxy selection, name resolution and address parsing below work exactly as
                // in PassiveSend; any failure clears opened and ends in an unknown-host notice.
                var opened = true;
                var validRecv = true;
                if (
                    (dccFile.Server.CustomProxy
                     && (dccFile.Server.UseProxy == 2 || dccFile.Server.UseProxy == 3))
                    ||
                    (!dccFile.Server.CustomProxy
                     && (IrcCore.UseProxy == 2 || IrcCore.UseProxy == 3)))
                {
                    // we have a custom socks proxy set
                    var proxyHost = dccFile.Server.CustomProxy
                        ? dccFile.Server.ProxyHostname
                        : IrcCore.ProxyHostname;
                    if (!IPAddress.TryParse(proxyHost, out proxyAddress))
                    {
                        // try to resolve as hostname
                        try
                        {
                            proxyAddress = DnsUtils.SortAddresses(Dns.GetHostEntry(proxyHost), dccFile.Server.PrioritizeIpv6, true, true)[0];
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug("Receive DCC 0: " + ex.Message);
                            opened = false;
                        }
                    }
                }
                if (opened)
                {
                    try
                    {
                        // HostIp must hold a literal address; a parse failure is reported as an
                        // unknown host, not as a connection failure.
                        ipAddress = IPAddress.Parse(dccFile.HostIp);
                        WriteLine(dccFile, Language.Connecting, string.Empty, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Receive DCC 1: " + ex.Message);
                        opened = false;
                    }
                }
                if (!opened)
                {
                    WriteNotify(string.Format(Language.DCCGetOf0From1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.UnknownHost), dccFile, "GETFAIL");
                    WriteLine(dccFile, Language.ConnectionFailedUnknownHost, string.Empty, string.Empty);
                    dccFile.Ended = true;
                    dccFile.EndedAt = DateTime.UtcNow;
                }
                else
                {
                    // create host ip end point using the host ip address and port number
                    var hostEndPoint = new IPEndPoint(ipAddress, dccFile.HostPort);
                    // create socket
                    dccFile.Socket = new ProxySocket(hostEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    // The timeouts make blocking Send and Receive calls throw after DccTimeout,
                    // which ends the transfer through the catch below instead of waiting forever.
                    dccFile.Socket.ReceiveTimeout = Constants.DccTimeout;
                    dccFile.Socket.SendTimeout = Constants.DccTimeout;
                    if (proxyAddress != null)
                    {
                        dccFile.Socket.ProxyEndPoint = new IPEndPoint(proxyAddress, dccFile.Server.CustomProxy ? dccFile.Server.ProxyPort : IrcCore.ProxyPort);
                        dccFile.Socket.ProxyUser = dccFile.Server.CustomProxy ? dccFile.Server.ProxyUsername : IrcCore.ProxyUsername;
                        dccFile.Socket.ProxyPass = dccFile.Server.CustomProxy ? dccFile.Server.ProxyPassword : IrcCore.ProxyPassword;
                        dccFile.Socket.ProxyType = dccFile.Server.CustomProxy ? dccFile.Server.ProxyProtocol : IrcCore.ProxyProtocol;
                        dccFile.Socket.Hostname = ipAddress.ToString();
                        dccFile.Socket.Port = dccFile.HostPort;
                    }
                    // connect to host
                    try
                    {
                        dccFile.Socket.Connect(hostEndPoint);
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Receive DCC 2: " + ex.Message);
                        validRecv = false;
                        WriteNotify(string.Format(Language.DCCGetOf0From1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.UnableToConnect), dccFile, "GETFAIL");
                        WriteLine(dccFile, Language.ConnectionFailedCouldNotConnect, string.Empty, string.Empty);
                        dccFile.Ended = true;
                        dccFile.EndedAt = DateTime.UtcNow;
                    }
                    // get ready for ssl
                    if (validRecv && dccFile.Ssl)
                    {
                        // The NetworkStream is created over the connected socket before the
                        // handshake, while the SSL stream itself comes from SslStreamWrapper on
                        // the same socket.
                        dccFile.NetworkStream = new NetworkStream(dccFile.Socket);
                        try
                        {
                            Web.ClearSslCache();
                            // Certificate selection and loading match PassiveSend: an empty
                            // password, and a load failure leaves an empty collection so the
                            // handshake runs without a client certificate.
                            var certificateFile = dccFile.Server != null && dccFile.Server.CustomCert ? dccFile.Server.ClientCertificate : ServerOptions.Certificate;

                            X509Certificate2Collection clientCertificates = null;
                            if (!string.IsNullOrEmpty(certificateFile) && File.Exists(certificateFile))
                            {
                                clientCertificates = new X509Certificate2Collection();
                                try
                                {
                                    clientCertificates.Add(new X509Certificate2(certificateFile, string.Empty));
                                }
                                catch (System.Security.Cryptography.CryptographicException cex)
                                {
                                    Tools.SDebug("Receive DCC: invalid client certificate ( " + certificateFile + ") " + cex.Message);
                                }
                            }

                            dccFile.SslStream = new SslStreamWrapper(ServerOptions.ValidateCertificates, false).GetSslStream(dccFile.TextIp, dccFile.TextIp, dccFile.HostPort, dccFile.Socket);
                            dccFile.SslStream.AuthenticateAsClient(ipAddress.ToString(), clientCertificates, System.Security.Authentication.SslProtocols.Ssl3 | System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls11
                                                                                                                                           | System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13, false);
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug("Receive DCC 4: " + ex.Message);
                            validRecv = false;
                            WriteLine(dccFile, Language.ConnectionFailedCouldNotConnect, string.Empty, string.Empty);
                            dccFile.Ended = true;
                            dccFile.EndedAt = DateTime.UtcNow;
                            WriteNotify(string.Format(Language.DCCGetOf0From1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.UnableToConnect), dccFile, "GETFAIL");
                        }
                    }
                    if (validRecv)
                    {
                        dccFile.Status = "active";
                        dccFile.IsConnected = true;
                        WriteLine(dccFile, Language.Connected, string.Empty, string.Empty);
                        try
                        {
                            // OpenOrCreate does not truncate, so after the seek writing continues
                            // at ResumeBytes; a fresh transfer starts writing at offset 0.
                            dccFile.FileStream = File.Open(dccFile.FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                            if (dccFile.ResumeBytes > 0)
                            {
                                dccFile.FileStream.Seek(dccFile.ResumeBytes, SeekOrigin.Begin);
                            }
                            var size = dccFile.ResumeBytes;
                            // The chunk size here comes from the GetBuffer option, independent of
                            // the send buffer setting.
                            var buffer = new byte[GetBufferSize(Options.Dcc.GetBuffer)];
                            // Same stopping rules as the passive receive: FileSize reached, record
                            // removed from Threads, or a zero-byte read when the sender closes.
                            while (size < dccFile.FileSize && Threads.Contains(dccFile))
                            {
                                // get bytes from server
                                var read = dccFile.Ssl ? dccFile.SslStream.Read(buffer, 0, buffer.Length) : dccFile.Socket.Receive(buffer);
                                var cb = read;
                                // if connection is closed by remote host
                                if (read == 0)
                                {
                                    break;
                                }
                                // resulting buffer size
                                size += cb;
                                dccFile.FileStream.Write(buffer, 0, cb);
                                dccFile.FileStream.Flush();
                                dccFile.BytesTransfered = size;
                                // ack received bytes
                                if (!Options.Dcc.UseFastGet)
                                {
                                    // The acknowledgement carries the absolute position, so a
                                    // receive resumed at 1,000,000 reports 1,004,096 after its
                                    // first 4096-byte chunk.
                                    dccFile.Socket.Send(DccBytesReceivedFormat(size));
                                }
                            }
                            // Abort is tested before the size, so an aborted receive is never
                            // reported as finished.
                            if (dccFile.Aborted)
                            {
                                dccFile.Status = "inactive";
                                dccFile.IsConnected = false;
                                dccFile.Ended = true;
                                dccFile.EndedAt = DateTime.UtcNow;
                                WriteNotify(string.Format(Language.DCCGetOf0From1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.Aborted.ToLower()), dccFile, "GETFAIL");
                                WriteLine(dccFile, Language.Aborted, string.Empty, string.Empty);
                            }
                            else if (size >= dccFile.FileSize)
                            {
                                dccFile.Status = "inactive";
                                dccFile.IsConnected = false;
                                dccFile.Ended = true;
                                dccFile.EndedAt = DateTime.UtcNow;
                                var parm = new CsList();
                                parm.Add(DateTime.UtcNow.Subtract(dccFile.StartedAt).TotalSeconds.ToString().Replace(",", "."));
                                parm.Add("3");
                                var p = new CsList();
                                p.Add(dccFile.AverageSpeed.ToString());
                                WriteNotify(string.Format(Language.DCCGetOf0From1,
                                                          Options.Options.BoldiFyText(dccFile.OrgFileName),
                                                          Options.Options.BoldiFyText(dccFile.Nick), TimeData.Duration(parm).Trim(' ') + " " + TextNumbers.Bytes(p, ".suf") + "/Sec"),
                                            dccFile,
                                            "FILERCVD");
                                WriteLine(dccFile, string.Format(Language.TransferComplete0, TimeData.Duration(parm).Trim(' ') + " - " + size), string.Empty, string.Empty);
                            }
                            else
                            {
                                dccFile.Status = "inactive";
                                dccFile.IsConnected = false;
                                dccFile.Ended = true;
                                dccFile.EndedAt = DateTime.UtcNow;
                                WriteNotify(string.Format(Language.DCCGetOf0From1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.TransferFailed.ToLower()), dccFile, "GETFAIL");
                                WriteLine(dccFile, Language.TransferFailed, string.Empty, string.Empty);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors in the file or socket work close the record out here and
                            // report either the abort or the exception text.
                            Tools.SDebug("Getfail: " + ex.Message);
                            dccFile.Status = "inactive";
                            dccFile.IsConnected = false;
                            dccFile.Ended = true;
                            dccFile.EndedAt = DateTime.UtcNow;
                            if (dccFile.Aborted)
                            {
                                WriteNotify(string.Format(Language.DCCGetOf0From1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), Language.Aborted.ToLower()), dccFile, "GETFAIL");
                                WriteLine(dccFile, Language.Aborted, string.Empty, string.Empty);
                            }
                            else
                            {
                                WriteNotify(string.Format(Language.DCCGetOf0From1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), ex.Message), dccFile, "GETFAIL");
                                WriteLine(dccFile, string.Format(Language.UnknownError0, ex.Message), string.Empty, string.Empty);
                            }
                        }
                    }
                }
                // Every path, including the early address and connect failures, reaches this
                // Cleanup.
                dccFile.Cleanup();
            });
            dccFile.Thread.IsBackground = true;
            dccFile.Thread.Name = "DCC Receive";
            dccFile.Thread.Start();
        }

        /// <summary>
        /// Starts sending a file. Any earlier run on the same record is cleaned up and its thread
        /// aborted first, so only one worker uses the record's sockets. In passive mode the offer
        /// goes out with port 0 and the data connection is made by PassiveSend once HostPort holds
        /// the peer's port; otherwise a worker listens on a port from the configured range and the
        /// peer connects in.
        /// </summary>
        internal static void Send(DccFile dccFile)
        {
            if (dccFile == null)
            {
                return;
            }
            dccFile.Cleanup();
            if (dccFile.Thread != null)
            {
                // Any exception from aborting the old thread is ignored.
                try
                {
                    dccFile.Thread.Abort();
                }
                catch
                {
                }
            }
            if (Options.Dcc.UsePassiveDcc)
            {
                // HostPort 0 means no peer port is known yet: the port-0 offer is sent, with
                // PassiveId appended only when one is set, and the method returns without starting
                // a thread. With a HostPort already set, the record goes to PassiveSend to connect
                // out.
                if (dccFile.HostPort == 0)
                {
                    // This offer converts dccFile.HostIp with Num.IpToLong and puts the literal 0
                    // in the port position between the address and FileSize.
                    var txt = string.Format("DCC {0} {1} {2} {3} {4}{5}", dccFile.Ssl ? "SSEND" : "SEND", Qt(dccFile.OrgFileName), Num.IpToLong(dccFile.HostIp), "0", dccFile.FileSize, !string.IsNullOrEmpty(dccFile.PassiveId) ? " " + dccFile.PassiveId : string.Empty);
                    Scripting.Scripting.ExecuteAlias("/!.ctcp " + dccFile.Nick + " " + txt, dccFile.Server.Name, null, 0, false, false, false);
                    return;
                }
                PassiveSend(dccFile);
                return;
            }
            dccFile.Thread = new System.Threading.Thread(() =>
            {
                var ipAddress = IPAddress.Any; // using ipv6 any then then also works over ipv4
                // The advertised address is HostIp in numeric form, while the listener itself
                // binds to IPAddress.Any.
                var hostIp = Num.IpToLong(dccFile.HostIp);
                dccFile.Socket = null;
                var port = 0;
                var buffer = new byte[GetBufferSize(Options.Dcc.SendBuffer)];
                // Same port scan as PassiveRecieve: the end of the range is exclusive and the
                // first bindable port wins.
                for (var i = Options.Dcc.DccStartPort; i < Options.Dcc.DccEndPort; i++)
                {
                    try
                    {
                        var hostEndPoint = new IPEndPoint(ipAddress, i);
                        var sock = new ProxySocket(hostEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        sock.ReceiveTimeout = Constants.DccTimeout;
                        sock.SendTimeout = Constants.DccTimeout;
                        sock.Bind(hostEndPoint);
                        dccFile.Socket = sock;
                        port = i;
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Send DCC 1: " + ex.Message);
                        continue;
                    }
                    break;
                }
                if (dccFile.Socket == null || port == 0)
                {
                    WriteNotify(string.Format(Language.DCCSendOf0To1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), "unable to create listening socket/port"), dccFile,
                                "SENDFAIL");
                    dccFile.Cleanup();
                    return;
                }
                if (port != 0)
                {
                    // With UPnP for DCC enabled, the bound port is mapped over TCP and recorded in
                    // UseUpnp and UpnpPort.
                    if (Upnp.UseUpnpDcc)
                    {
                        dccFile.UseUpnp = true;
                        dccFile.UpnpPort = port;
                        Upnp.Add(dccFile.UpnpPort, "TCP", string.Empty);
                    }
                    dccFile.HostPort = port;
                    try
                    {
                        // The file is opened before the offer is sent, so a missing or locked file
                        // fails with a notice and the peer is never invited to connect.
                        dccFile.FileStream = File.Open(dccFile.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                        if (dccFile.ResumeBytes > 0)
                        {
                            dccFile.FileStream.Seek(dccFile.ResumeBytes, SeekOrigin.Begin);
                            // For a resume the counter starts at ResumeBytes, so BytesTransfered,
                            // the acknowledgement comparison and the completion check all use
                            // absolute positions; resuming at 6,000 of a 10,000-byte file needs
                            // 4,000 more bytes to reach FileSize.
                            dccFile.BytesTransfered = dccFile.ResumeBytes;
                        }
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Send DCC 4: " + ex.Message);
                        WriteNotify(string.Format(Language.DCCSendOf0To1Incomplete, Options.Options.BoldiFyText(dccFile.OrgFileName), Options.Options.BoldiFyText(dccFile.Nick), "unable to open the file"), dccFile, "SENDFAIL");
                        dccFile.Cleanup();
                        return;
                    }
                    WriteLine(dccFile, Language.Waiting, string.Empty, string.Empty);
                    // The active offer carries the real listening port and no passive id; the
                    // empty last argument leaves nothing after the size.
                    var txt = string.Format("DCC {0} {1} {2} {3} {4}{5}", dccFile.Ssl ? "SSEND" : "SEND", Qt(dccFile.OrgFileName), hostIp, port, dccFile.FileSize, string.Empty);
                    Scripting.Scripting.ExecuteAlias("/!.ctcp " + dccFile.Nick + " " + txt, dccFile.Server.Name, null, 0, false, false, false);
                    try
                    {
                        // Only one peer is accepted; the listening socket is closed right after
                        // Accept and all traffic uses ClientSocket.
                        dccFile.Socket.Listen(1);
                        dccFile.ClientSocket = dccFile.Socket.Accept();
                        dccFile.ClientSocket.ReceiveTimeout = Constants.DccTimeout;
                        dccFile.ClientSocket.SendTimeout = Constants.DccTimeout;
                        dccFile.Socket.Close();
                        if (dccFile.Ssl)
                        {
                            dccFile.NetworkStream = new NetworkStream(dccFile.ClientSocket);
                            dccFile.SslStream = new SslStream(dccFile.NetworkStream);
                            var certificateFile = dccFile.Server.CustomCert ? dccFile.Server.ClientCertificate : ServerOptions.Certificate;
                            var certificatePassword = dccFile.Server.CustomCert ? dccFile.Server.ClientCertificatePassword : ServerOptions.CertitifcatePassword;
                            var cert = new X509Certificate2();
                            if (!string.IsNullOrEmpty(certificateFile) && File.Exists(certificateFile))
                            {
                                try
                                {
                                    cert = new X509Certificate2(certificateFile, certificatePassword);
                                }
                                catch (System.Security.Cryptography.CryptographicException)
                                {
                                }
                            }
                            dccFile.SslStream.AuthenticateAsServer(cert, false, System.Security.Authentication.SslProtocols.Ssl3 | System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13, false);
                        }
                        // Accepted and the active status are set only after any SSL handshake
                        // succeeded, so a failed handshake never shows as active.
                        WriteLine(dccFile, Language.Accepted, string.Empty, string.Empty);
                        dccFile.Status = "active";
                        dccFile.IsConnected = true;
                        // ackBuf keeps the most recent acknowledgement across the chunk loop and
                        // the drain loop below.
                        var ackBuf = new byte[4];
                        int read;
                        // Same pacing as PassiveSend: one read-and-send step per iteration, and
                        // removal from Threads stops the loop before the next chunk.
                        while ((read = dccFile.FileStream.Read(buffer, 0, buffer.Length)) > 0 && Threads.Contains(dccFile))
                        {
                            if (dccFile.Ssl)
                            {
                                dccFile.SslStream.Write(buffer, 0, read);
                            }
                            else
                            {
                                dccFile.ClientSocket.Send(buffer, 0, read, SocketFlags.None);
                            }
                            dccFile.BytesTransfered += read;
                            if (!Options.Dcc.UseFastSend && !dccFile.Ssl)
                            {
                                dccFile.ClientSocket.Receive(ackBuf);
                            }
                        }
                        // The drain stops when an acknowledgement matches BytesTransfered or
                        // repeats the previous value; two successive reads both returning 8192 end
                        // the wait even though 10,000 bytes were sent.
                        if (!Options.Dcc.UseFastSend && !dccFile.Ssl)
                        {
                            long old = 0;
                            var num = DccBytesToLong(ackBuf);
                            while (num != dccFile.BytesTransfered && num != old)
                            {
                                dccFile.ClientSocket.Receive(ackBuf);
                                old = num;
                                num = DccBytesToLong(ackBuf);
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Send DCC 3: " + ex.Message);
                    }
                    // Here the outcome ignores Aborted and depends only on BytesTransfered against
                    // FileSize, and the exception paths above also reach this summary.
                    dccFile.Status = "inactive";
                    dccFile.IsConnected = false;
                    dccFile.Ended = true;
                    dccFile.EndedAt = DateTime.UtcNow;
                    var parm = new CsList();
                    parm.Add(DateTime.UtcNow.Subtract(dccFile.StartedAt).TotalSeconds.ToString().Replace(",", "."));
                    parm.Add("3");
                    var p = new CsList();
                    p.Add(dccFile.AverageSpeed.ToString());
                    // Because BytesTransfered started at ResumeBytes, a resumed send counts as
                    // complete once the remaining bytes are out.
                    if (dccFile.BytesTransfered >= dccFile.FileSize)
                    {
                        WriteNotify(string.Format(Language.DCCSendOf0To1,
                                                  Options.Options.BoldiFyText(dccFile.OrgFileName),
                                                  Options.Options.BoldiFyText(dccFile.Nick), TimeData.Duration(parm).Trim(' ') + " " + TextNumbers.Bytes(p, ".suf") + "/Sec"),
                                    dccFile,
                                    "FILESENT");
                        WriteLine(dccFile, string.Format(Language.TransferComplete0, TimeData.Duration(parm).Trim(' ') + " - " + dccFile.BytesTransfered), string.Empty, string.Empty);
                    }
                    else
                    {
                        // The incomplete notice carries the duration and average speed text as its
                        // reason, and the row shows how much of FileSize was sent.
                        WriteNotify(string.Format(Language.DCCSendOf0To1Incomplete,
                                                  Options.Options.BoldiFyText(dccFile.OrgFileName),
                                                  Options.Options.BoldiFyText(dccFile.Nick), TimeData.Duration(parm).Trim(' ') + " " + TextNumbers.Bytes(p, ".suf") + "/Sec"),
                                    dccFile,
                                    "SENDFAIL");
                        WriteLine(dccFile, string.Format(Language.TransferIncomplete0of1, dccFile.BytesTransfered.BytesToReadable(false, true), dccFile.FileSize.BytesToReadable(false, true)), string.Empty, string.Empty);
                    }
                }
                else
                {
                    RtlAwareBox.Show(
                                     Language.DidNotFoundAnyAvailablePorts,
                                     Language.Error,
                                     MessageBoxButtons.OK,
                                     MessageBoxIcon.Hand);
                }
                // Cleanup runs after the summary; the early failures above clean up and return on
                // their own.
                dccFile.Cleanup();
            });
            dccFile.Thread.IsBackground = true;
            dccFile.Thread.Name = "DCC Send";
            dccFile.Thread.Start();
        }

        /// <summary>
        /// Connecting side of a DCC chat. A HostPort of 0 means the peer wants this side to listen,
        /// so ChatSend takes over; otherwise a background thread connects to TextIp and HostPort,
        /// through the proxy when one applies, optionally as SSL client, and reads lines until the
        /// socket closes or the DccId leaves Chats.
        /// </summary>
        internal static void ChatRecive(DccFile dccChat)
        {
            if (dccChat == null)
            {
                return;
            }
            if (dccChat.HostPort == 0)
            {
                ChatSend(dccChat);
                return;
            }
            // This worker is not stored in dccChat.Thread, unlike the other workers, and runs as a
            // background thread.
            new System.Threading.Thread(() =>
            {
                // The chat window name is '=' plus the nick, the ¦ separator and the server name,
                // e.g. '=nick¦server'; every notice and line of this session goes to that window.
                var window = "=" + dccChat.Nick + "¦" + dccChat.Server.Name;
                IPAddress proxyAddress = null, ipAddress;
                var opened = true;
                if (
                    (dccChat.Server.CustomProxy
                     && (dccChat.Server.UseProxy == 2 || dccChat.Server.UseProxy == 3))
                    ||
                    (!dccChat.Server.CustomProxy
                     && (IrcCore.UseProxy == 2 || IrcCore.UseProxy == 3)))
                {
                    // we have a custom socks proxy set
                    var proxyHost = dccChat.Server.CustomProxy
                        ? dccChat.Server.ProxyHostname
                        : IrcCore.ProxyHostname;
                    // The proxy address is resolved as in the file transfers: a literal IP is used
                    // as is, otherwise the first sorted DNS result is taken.
                    if (!IPAddress.TryParse(proxyHost, out proxyAddress))
                    {
                        // try to resolve as hostname
                        try
                        {
                            proxyAddress = DnsUtils.SortAddresses(Dns.GetHostEntry(proxyHost), dccChat.Server.PrioritizeIpv6, true, true)[0];
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug("Receive DCC 0: " + ex.Message);
                            opened = false;
                        }
                    }
                }
                // The peer address is parsed from TextIp here, not HostIp; a parse failure
                // notifies the chat window with the exception text and ends the thread.
                if (opened)
                {
                    try
                    {
                        ipAddress = IPAddress.Parse(dccChat.TextIp);
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Receive DCC Chat 1: " + ex.Message);
                        WriteChatNotify(string.Format(Language.UnableToEstablishConnectionTo, dccChat.TextIp, dccChat.HostPort, ex.Message), dccChat.Nick, window, false);
                        return;
                    }
                }
                else
                {
                    // A proxy resolution failure is reported with the fixed reason 'no such host'.
                    WriteChatNotify(string.Format(Language.UnableToEstablishConnectionTo, dccChat.TextIp, dccChat.HostPort, "no such host"), dccChat.Nick, window, false);
                    return;
                }
                // create host ip endpoint using the host ip address and port number
                var hostEndPoint = new IPEndPoint(ipAddress, dccChat.HostPort);
                // create socket
                dccChat.Socket = new ProxySocket(hostEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                dccChat.Socket.ReceiveTimeout = Constants.DccTimeout;
                dccChat.Socket.SendTimeout = Constants.DccTimeout;
                // Proxy details follow the same custom-or-global choice as the file transfers,
                // with Hostname and Port set to the peer's address and port.
                if (proxyAddress != null)
                {
                    dccChat.Socket.ProxyEndPoint = new IPEndPoint(proxyAddress, dccChat.Server.CustomProxy ? dccChat.Server.ProxyPort : IrcCore.ProxyPort);
                    dccChat.Socket.ProxyUser = dccChat.Server.CustomProxy ? dccChat.Server.ProxyUsername : IrcCore.ProxyUsername;
                    dccChat.Socket.ProxyPass = dccChat.Server.CustomProxy ? dccChat.Server.ProxyPassword : IrcCore.ProxyPassword;
                    dccChat.Socket.ProxyType = dccChat.Server.CustomProxy ? dccChat.Server.ProxyProtocol : IrcCore.ProxyProtocol;
                    dccChat.Socket.Hostname = ipAddress.ToString();
                    dccChat.Socket.Port = dccChat.HostPort;
                }
                dccChat.Socket.ReceiveTimeout = Constants.DccTimeout;
                dccChat.Socket.SendTimeout = Constants.DccTimeout;
                // connect to host
                try
                {
                    // A connect failure is reported in the chat window with the exception text and
                    // the thread ends.
                    dccChat.Socket.Connect(hostEndPoint);
                }
                catch (Exception ex)
                {
                    Tools.SDebug("Receive DCC Chat 2: " + ex.Message);
                    WriteChatNotify(string.Format(Language.UnableToEstablishConnectionTo, dccChat.TextIp, dccChat.HostPort, ex.Message), dccChat.Nick, window, false);
                    return;
                }
                // got here, we are connected!
                dccChat.IsConnected = true;
                // The record is marked active as soon as TCP is connected, before any SSL
                // handshake.
                dccChat.Status = "active";
                // get ready for ssl
                if (dccChat.Ssl)
                {
                    dccChat.NetworkStream = new NetworkStream(dccChat.Socket);
                    try
                    {
                        Web.ClearSslCache();
                        var certificateFile = dccChat.Server != null && dccChat.Server.CustomCert ? dccChat.Server.ClientCertificate : ServerOptions.Certificate;

                        X509Certificate2Collection clientCertificates = null;
                        if (!string.IsNullOrEmpty(certificateFile) && File.Exists(certificateFile))
                        {
                            clientCertificates = new X509Certificate2Collection();
                            try
                            {
                                clientCertificates.Add(new X509Certificate2(certificateFile, string.Empty));
                            }
                            catch (System.Security.Cryptography.CryptographicException cex)
                            {
                                Tools.SDebug("Receive DCC Chat: invalid client certificate ( " + certificateFile + ") " + cex.Message);
                            }
                        }

                        dccChat.SslStream = new SslStreamWrapper(ServerOptions.ValidateCertificates, false).GetSslStream(dccChat.TextIp, dccChat.TextIp, dccChat.HostPort, dccChat.Socket);
                        // The offered protocol set depends on the OS build number: at 22000 or
                        // above it lists Ssl3, Tls, Tls11, Tls12 and Tls13; below that Tls11,
                        // Tls12 and SslProtocols.Default.
                        if (Environment.OSVersion.Version.Build >= 22000)
                        {
                            dccChat.SslStream.AuthenticateAsClient(ipAddress.ToString(), clientCertificates, System.Security.Authentication.SslProtocols.Ssl3 | System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls11
                                                                                                                                            | System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13, false);
                        }
                        else
                        {
                            dccChat.SslStream.AuthenticateAsClient(ipAddress.ToString(), clientCertificates, System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12
                                                                                                              | System.Security.Authentication.SslProtocols.Default, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Receive DCC Chat 3: " + ex.Message);
                        WriteChatNotify(string.Format(Language.UnableToEstablishConnectionTo, dccChat.TextIp, dccChat.HostPort, ex.Message), dccChat.Nick, window, false);
                        return;
                    }
                }
                // The established notice goes through WriteChatNotify, which fires the OPEN script
                // events before any data is read.
                WriteChatNotify(Language.DCCChatConnectionEstablished, dccChat.Nick, window, true);
                try
                {
                    var line = new StringBuilder();
                    // One decoder for the whole chat keeps a character cut at the end of a read for the next.
                    var decoder = Encoding.GetEncoding(Encoding.UTF8.CodePage, new EncoderExceptionFallback(), new DecoderExceptionFallback()).GetDecoder();
                    // The loop runs while IsConnected sees no close, the socket reports Connected
                    // and the DccId is still in Chats; removing the entry ends the session once
                    // the current blocking poll or read returns.
                    while (IsConnected(dccChat.Socket) && dccChat.Socket.Connected && Chats.ContainsKey(dccChat.DccId))
                    {
                        // Over SSL the stream can hold data already taken off the socket, which Poll
                        // does not see, so the SSL read is not gated on Poll.
                        if (dccChat.Ssl || dccChat.Socket.Poll(-1, SelectMode.SelectRead))
                        {
                            // A fresh 4096-byte buffer serves the SSL read; on the plain path it
                            // is replaced by one sized to Available.
                            var buffer = new byte[4096];
                            var bytesReceived = 0;
                            if (dccChat.Ssl)
                            {
                                bytesReceived = dccChat.SslStream.Read(buffer, 0, buffer.Length);
                                // Zero bytes means the peer closed the SSL stream.
                                if (bytesReceived == 0)
                                    break;
                            }
                            else
                            {
                                // Poll has just reported the socket readable, so Available is the
                                // byte count ready now; after the peer closes, Available is 0,
                                // Receive returns 0 and the next IsConnected check ends the loop.
                                buffer = new byte[dccChat.Socket.Available];
                                bytesReceived = dccChat.Socket.Receive(buffer);
                            }
                            // The buffer is cut to bytesReceived through SliceArray so the decoder
                            // sees only bytes that were read; the SSL buffer of 4096 is usually
                            // only partly filled.
                            buffer = Utils.Strings.SliceArray(buffer, bytesReceived);
                            char[] result;
                            try
                            {
                                // The UTF-8 decoder throws on invalid input instead of
                                // substituting characters; GetCharCount sizes the array, and bytes
                                // of a character split across reads stay pending inside the
                                // decoder until the next call.
                                result = new char[decoder.GetCharCount(buffer, 0, buffer.Length)];
                                decoder.GetChars(buffer, 0, buffer.Length, result, 0);
                            }
                            catch (DecoderFallbackException)
                            {
                                // Invalid UTF-8 resets the decoder, discarding any pending partial
                                // character, and the whole chunk is decoded with Encoding.Default
                                // instead, so text in a legacy code page still arrives.
                                decoder.Reset();
                                result = Encoding.Default.GetChars(buffer);
                            }
                            // NUL and CR are dropped, LF completes a line and hands it to
                            // OnDccChat, and everything else is buffered; 'hi\r\nyo' delivers 'hi'
                            // and keeps 'yo' until the next LF. Text after the last LF is not
                            // delivered when the loop ends.
                            for (var i = 0; i < result.Length; i++)
                            {
                                switch (result[i])
                                {
                                    case '\u0000':
                                        continue;
                                    case '\r':
                                        continue;
                                    case '\n':
                                        OnDccChat(line.ToString(), dccChat.Nick, dccChat.Server, window);
                                        line.Length = 0;
                                        continue;
                                    default:
                                        line.Append(result[i]);
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Read and decode errors end the session through this log line and fall
                    // through to the close-out below.
                    Tools.SDebug("Receive DCC Chat 4: " + ex.Message);
                }
                // Closing marks the record inactive, fires the CLOSE events through the
                // session-closed notice, calls Cleanup and finally drops the DccId from Chats if
                // it is still there.
                dccChat.IsConnected = false;
                dccChat.Status = "inactive";
                WriteChatNotify(Language.DCCChatSessionClosed, dccChat.Nick, window, false);
                dccChat.Cleanup();
                if (Chats.ContainsKey(dccChat.DccId))
                {
                    Chats.Remove(dccChat.DccId);
                }
            })
            {
                // As a background thread the session does not keep the process running.
                IsBackground = true,
                Name = "DCC Chat Receive"
            }.Start();
        }

        /// <summary>
        /// Listening side of a DCC chat, or the offer step of a passive one. With passive DCC on
        /// and an outgoing chat, a HostPort of 0 sends a port-0 offer and a known HostPort connects
        /// out through ChatRecive. Otherwise a worker binds a port from the range, advertises it,
        /// accepts one connection and runs the same line reader as ChatRecive.
        /// </summary>
        internal static void ChatSend(DccFile dccChat)
        {
            if (dccChat == null)
            {
                return;
            }
            if (Options.Dcc.UsePassiveDcc && dccChat.IsSend)
            {
                if (dccChat.HostPort == 0)
                {
                    // The passive offer puts the word 'chat' where a file name would stand, then
                    // the server's bind IP in numeric form, port 0 and, only when set, the
                    // PassiveId.
                    var txt1 = string.Format("DCC " + (dccChat.Ssl ? "SCHAT" : "CHAT") + " chat {0} {1}{2}", Num.IpToLong(Sysinfo.GetBindIp(dccChat.Server)), "0", !string.IsNullOrEmpty(dccChat.PassiveId) ? " " + dccChat.PassiveId : string.Empty);
                    Scripting.Scripting.ExecuteAlias("/!.ctcp " + dccChat.Nick + " " + txt1, dccChat.Server.Name, null, 0, false, false, false);
                }
                else
                {
                    // With the peer's port known, ChatRecive connects out; HostPort is non-zero
                    // there, so it does not hand the record back here.
                    ChatRecive(dccChat);
                }
                return;
            }
            dccChat.Thread = new System.Threading.Thread(() =>
            {
                var window = "=" + dccChat.Nick + "¦" + dccChat.Server.Name;
                var port = 0;
                // upnp records whether this worker added a mapping, so the matching Upnp.Remove at
                // the end runs only in that case.
                var upnp = false;
                // Port scan as for file transfers, end exclusive; on a bind failure Cleanup is
                // called on the record before the next port is tried.
                for (var i = Options.Dcc.DccStartPort; i < Options.Dcc.DccEndPort; i++)
                {
                    try
                    {
                        var hostEndPoint = new IPEndPoint(IPAddress.Any, i); // using ipv6 any then then also works over ipv4
                        dccChat.Socket = new ProxySocket(hostEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        dccChat.Socket.Bind(hostEndPoint);
                        dccChat.Socket.ReceiveTimeout = Constants.DccTimeout;
                        dccChat.Socket.SendTimeout = Constants.DccTimeout;
                        port = i;
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("DCC Chat 1: " + ex.Message);
                        dccChat.Cleanup();
                        continue;
                    }
                    break;
                }
                // HostPort becomes the bound port, or 0 when every port failed; in that case
                // everything below is skipped straight to the close-out, which still reports the
                // session as closed.
                dccChat.HostPort = port; // host port used by receiving client
                if (dccChat.Socket != null && port != 0)
                {
                    // start uPnP
                    if (Upnp.UseUpnpDcc)
                    {
                        upnp = true;
                        dccChat.UseUpnp = true;
                        dccChat.UpnpPort = port;
                        Upnp.Add(dccChat.UpnpPort, "TCP", string.Empty);
                    }
                    // The active offer advertises HostIp in numeric form and the bound port, with
                    // nothing appended after the port.
                    var txt = string.Format("DCC " + (dccChat.Ssl ? "SCHAT" : "CHAT") + " chat {0} {1}{2}", Num.IpToLong(dccChat.HostIp), port, string.Empty);
                    Scripting.Scripting.ExecuteAlias("/!.ctcp " + dccChat.Nick + " " + txt, dccChat.Server.Name, null, 0, false, false, false);
                    try
                    {
                        var line = new StringBuilder();
                        // One decoder for the whole chat keeps a character cut at the end of a read for the next.
                        var decoder = Encoding.GetEncoding(Encoding.UTF8.CodePage, new EncoderExceptionFallback(), new DecoderExceptionFallback()).GetDecoder();
                        // The backlog is 100 but only one Accept is made; the listening socket is
                        // not closed here, unlike the file transfer listeners.
                        dccChat.Socket.Listen(100);
                        dccChat.ClientSocket = dccChat.Socket.Accept();
                        // ClientIp is overwritten with the address that actually connected,
                        // replacing the advertised address set by AddDccChat.
                        dccChat.ClientIp = ((IPEndPoint) dccChat.ClientSocket.RemoteEndPoint).Address.ToString();
                        dccChat.IsConnected = true;
                        // Active is set as soon as the connection is accepted, before the SSL
                        // handshake.
                        dccChat.Status = "active";
                        // With SSL this side authenticates as server using the configured
                        // certificate and password, falling back to an empty X509Certificate2 when
                        // none loads; a handshake exception ends the session through the outer
                        // catch.
                        if (dccChat.Ssl)
                        {
                            // catch closed socket
                            dccChat.NetworkStream = new NetworkStream(dccChat.ClientSocket);
                            dccChat.SslStream = new SslStream(dccChat.NetworkStream);
                            var certificateFile = dccChat.Server != null && dccChat.Server.CustomCert ? dccChat.Server.ClientCertificate : ServerOptions.Certificate;
                            var certificatePass = dccChat.Server != null && dccChat.Server.CustomCert ? dccChat.Server.ClientCertificatePassword : ServerOptions.CertitifcatePassword;
                            var cert = new X509Certificate2();
                            if (!string.IsNullOrEmpty(certificateFile)
                                && File.Exists(certificateFile))
                            {
                                try
                                {
                                    cert = new X509Certificate2(certificateFile, certificatePass);
                                }
                                catch (System.Security.Cryptography.CryptographicException)
                                {
                                }
                            }
                            dccChat.SslStream.AuthenticateAsServer(cert, false, System.Security.Authentication.SslProtocols.Ssl3 | System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13, false);
                        }
                        WriteChatNotify(Language.DCCChatConnectionEstablished, dccChat.Nick, window, true);
                        // Reading uses ClientSocket, the accepted connection; the listening Socket
                        // only served the Accept, and the loop keeps the same three conditions as
                        // ChatRecive.
                        while (IsConnected(dccChat.ClientSocket) && dccChat.ClientSocket.Connected && Chats.ContainsKey(dccChat.DccId))
                        {
                            // Over SSL the stream can hold data already taken off the socket, which
                            // Poll does not see, so the SSL read is not gated on Poll.
                            if (dccChat.Ssl || dccChat.ClientSocket.Poll(-1, SelectMode.SelectRead))
                            {
                                var buffer = new byte[4096];
                                var bytesReceived = 0;
                                if (dccChat.Ssl)
                                {
                                    bytesReceived = dccChat.SslStream.Read(buffer, 0, buffer.Length);
                                    // Zero bytes means the peer closed the SSL stream.
                                    if (bytesReceived == 0)
                                        break;
                                }
                                else
                                {
                                    buffer = new byte[dccChat.ClientSocket.Available];
                                    bytesReceived = dccChat.ClientSocket.Receive(buffer);
                                }
                                // The buffer is cut to the received count before decoding, exactly
                                // as in ChatRecive.
                                buffer = Utils.Strings.SliceArray(buffer, bytesReceived);
                                char[] result;
                                try
                                {
                                    result = new char[decoder.GetCharCount(buffer, 0, buffer.Length)];
                                    decoder.GetChars(buffer, 0, buffer.Length, result, 0);
                                }
                                catch (DecoderFallbackException)
                                {
                                    decoder.Reset();
                                    result = Encoding.Default.GetChars(buffer);
                                }
                                // Same line splitting as ChatRecive: NUL and CR dropped, LF ends a
                                // line for OnDccChat, other characters buffered.
                                for (var i = 0; i < result.Length; i++)
                                {
                                    switch (result[i])
                                    {
                                        case '\u0000':
                                            continue;
                                        case '\r':
                                            continue;
                                        case '\n':
                                            OnDccChat(line.ToString(), dccChat.Nick, dccChat.Server, window);
                                            line.Length = 0;
                                            continue;
                                        default:
                                            line.Append(result[i]);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Send DCC Chat 3: " + ex.Message);
                    }
                }
                // close chat socket
                dccChat.Cleanup();
                // The close-out runs whether or not a port was found or a peer connected, so a
                // failed listen still produces a session-closed notice and CLOSE events.
                dccChat.IsConnected = false;
                dccChat.Status = "inactive";
                // remove upnp
                if (upnp)
                {
                    // The mapping is removed using the local port captured at bind time.
                    Upnp.Remove(port, "TCP");
                }
                WriteChatNotify(Language.DCCChatSessionClosed, dccChat.Nick, window, false);
                // The entry is removed only if still present, since another path may already have
                // taken it out of Chats.
                if (Chats.ContainsKey(dccChat.DccId))
                {
                    Chats.Remove(dccChat.DccId);
                }
            });
            dccChat.Thread.IsBackground = true;
            dccChat.Thread.Name = "DCC Chat Send";
            dccChat.Thread.Start();
        }

        /// <summary>
        /// Updates the grid row of a transfer with its current path, size, remaining bytes,
        /// percentage, rates, estimate and status text. The work runs through Invoke, which blocks
        /// the calling worker until the UI thread has run it; an exception such as Invoke on a
        /// disposed form is logged and ignored.
        /// </summary>
        internal static void WriteLine(DccFile dccFile, string message, string rate, string estimate)
        {
            try
            {
                Options.Options.MainForm.Invoke(new MethodInvoker(() =>
                                                                  {
                                                                      for (var i = 0; i < Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows.Count; i++)
                                                                      {
                                                                          // Rows are matched on column 0 (original file name),
                                                                          // column 3 (nick) and column 4 (type) through
                                                                          // Strings.Compare, the same key AddDccFile uses when
                                                                          // creating the row; only the first match is updated.
                                                                          if (Strings.Compare(Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[0].Text, dccFile.OrgFileName, true) && Strings.Compare(Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[3].Text, dccFile.Nick, true)
                                                                              && Strings.Compare(Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[4].Text, dccFile.Type, true))
                                                                          {
                                                                              var remaining = string.Empty;
                                                                              // Remaining bytes are shown only while positive, so
                                                                              // a finished transfer, or one with more bytes than
                                                                              // FileSize, shows an empty cell instead of 0 or a
                                                                              // negative size.
                                                                              if ((dccFile.FileSize - dccFile.BytesTransfered) > 0)
                                                                              {
                                                                                  remaining = (dccFile.FileSize - dccFile.BytesTransfered).BytesToReadable(false, true);
                                                                              }
                                                                              // update existing row
                                                                              Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[1].Text = dccFile.FilePath;
                                                                              Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[2].Text = dccFile.FileName;
                                                                              Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[4].Text = dccFile.Type;
                                                                              // Column 5 shows TextIp with HostPort, which in
                                                                              // PassiveRecieve is switched to the peer's port
                                                                              // after Accept.
                                                                              Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[5].Text = dccFile.TextIp + ":" + dccFile.HostPort;
                                                                              Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[6].Text = dccFile.FileSize.BytesToReadable(false, true);
                                                                              Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[7].Text = remaining;
                                                                              Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[8].Text = dccFile.Percentage + "%";
                                                                              // rate and estimate come from the caller; every call
                                                                              // in this class except the one in UpdateProgress
                                                                              // passes empty strings for them.
                                                                              Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[9].Text = rate;
                                                                              Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[10].Text = dccFile.AverageSpeed.BytesToReadable(true, true);
                                                                              Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[11].Text = estimate;
                                                                              Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[12].Text = message;
                                                                              Options.Options.MainForm.DockManager.DccTransferDataGrid.Invalidate();
                                                                              return;
                                                                          }
                                                                      }
                                                                  }));
            }
            catch (Exception ex)
            {
                Tools.SDebug("DCC Writeline Monitor: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the record for a new transfer, replaces any record for the same nick, original
        /// file name and direction, and makes sure the transfers grid has a row for it. Returns
        /// null with no side effects when nick or orgFileName is empty. The returned record is not
        /// started yet; Send or Receive start its worker.
        /// </summary>
        internal static DccFile AddDccFile(string nick, string hostIp, int hostPort, string orgFileName, string filePath, Server server, long fileSize, bool isSend, string type, bool isSsl, string passiveId)
        {
            if (string.IsNullOrEmpty(nick) || string.IsNullOrEmpty(orgFileName))
            {
                return null;
            }
            // if the filepath was hurting, $nopath will still give us the filename
            var shortFileName = orgFileName;
            try
            {
                // The display name is taken from filePath; if Path.GetFileName throws, the
                // original offered name stays as the display name.
                shortFileName = Path.GetFileName(filePath);
            }
            catch
            {
            }
            // some people send the same file from more than 1 source!?!?!?!?!
            var existingDcc = GetDccFile(isSend, nick, orgFileName);
            // A record with the same nick, name and direction is removed from Threads, which makes
            // its worker, if one is running, leave its transfer loop before the next chunk; the
            // new record then takes its place.
            if (existingDcc != null)
            {
                Tools.SDebug("Thread already exists " + orgFileName);
                Threads.Remove(existingDcc);
            }
            var dccFile = new DccFile();
            dccFile.Nick = nick;
            dccFile.HostIp = hostIp;
            dccFile.HostPort = hostPort;
            dccFile.OrgFileName = orgFileName;
            dccFile.FileName = shortFileName;
            dccFile.FilePath = filePath;
            dccFile.Server = server;
            dccFile.IsSend = isSend;
            dccFile.FileSize = fileSize;
            dccFile.Type = type;
            dccFile.Ssl = isSsl;
            dccFile.PassiveId = passiveId;
            // The record is added before the grid is touched, so UpdateProgress already counts it.
            Threads.Add(dccFile);
            // update existing dcc transfer displays
            var i = -1;
            // This method reads and writes the grid directly, without Invoke, so it has to run on
            // the thread that owns the main form.
            for (var j = 0; j < Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows.Count; j++)
            {
                if (Strings.Compare(Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[j].Cells[0].Text, dccFile.OrgFileName, true) && Strings.Compare(Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[j].Cells[3].Text, dccFile.Nick, true)
                    && Strings.Compare(Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[j].Cells[4].Text, dccFile.Type, true))
                {
                    i = j;
                    break;
                }
            }
            // A new row gets 13 cells in the column order WriteLine uses: original name, path,
            // short name, nick, type, address, size, remaining, percentage '0', then empty rate,
            // average speed, estimate and status.
            if (i == -1)
            {
                var subitems = new[]
                               {
                                   dccFile.OrgFileName,
                                   dccFile.FilePath,
                                   dccFile.FileName,
                                   dccFile.Nick,
                                   dccFile.Type,
                                   dccFile.TextIp + ":" + dccFile.HostPort,
                                   dccFile.FileSize.BytesToReadable(false, true),
                                   (dccFile.FileSize - dccFile.BytesTransfered).BytesToReadable(false, true),
                                   "0",
                                   string.Empty,
                                   string.Empty,
                                   string.Empty,
                                   string.Empty
                               };
                Options.Options.MainForm.DockManager.DccTransferDataGrid.AddRow(subitems);
            }
            else
            {
                // update existing row
                Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[1].Text = filePath;
                Options.Options.MainForm.DockManager.DccTransferDataGrid.Rows[i].Cells[2].Text = shortFileName;
            }
            return dccFile;
        }

        /// <summary>
        /// Creates or refreshes the chat record for dccId and stores it in Chats. An existing
        /// record is updated in place, so a session thread already holding it sees the new fields.
        /// </summary>
        internal static DccFile AddDccChat(string dccId, string nick, string hostip, int hostport, Server server, bool isSend, bool isSsl, string passiveId)
        {
            var dccFile = new DccFile();
            if (Chats.ContainsKey(dccId))
            {
                dccFile = Chats[dccId];
            }
            // Passive is true for an incoming offer with port 0, where this side has to listen, or
            // for an outgoing chat while the passive option is on; an incoming offer on port 5000
            // gives false.
            dccFile.Passive = (!isSend && hostport == 0) || (isSend && Options.Dcc.UsePassiveDcc);
            dccFile.DccId = dccId;
            dccFile.PassiveId = passiveId;
            dccFile.Nick = nick;
            dccFile.Server = server;
            dccFile.HostIp = hostip;
            dccFile.HostPort = hostport;
            dccFile.PassiveId = passiveId;
            dccFile.Ssl = isSsl;
            // ClientIp starts as the advertised host address; ChatSend later overwrites it with
            // the address that actually connected.
            dccFile.ClientIp = hostip;
            Chats[dccId] = dccFile;
            return dccFile;
        }

        /// <summary>
        /// Poll with a 1-microsecond timeout and SelectRead is true when data is waiting or the
        /// connection was closed or reset, so readable with nothing Available means closed. Not
        /// readable counts as connected, and any exception, such as on a disposed socket, counts as
        /// disconnected.
        /// </summary>
        private static bool IsConnected(Socket socket)
        {
            try
            {
                return !socket.Poll(1, SelectMode.SelectRead) || socket.Available != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reports a finished or failed transfer: sets the final status, calls Cleanup, fires the
        /// script events named by eventText, plays a sound, shows a tip, flashes the Transfers
        /// window and prints the notice unless a script halted it. For FILERCVD it also runs the
        /// folder actions. Everything runs on the UI thread through Invoke, blocking the worker
        /// until done.
        /// </summary>
        private static void WriteNotify(string str, DccFile dccFile, string eventText)
        {
            try
            {
                Options.Options.MainForm.Invoke(new MethodInvoker(() =>
                                                                  {
                                                                      // The status is derived from eventText: FILERCVD
                                                                      // gives 'received', FILESENT gives 'sent', and
                                                                      // SENDFAIL, GETFAIL or any other text gives
                                                                      // 'failed'.
                                                                      if (Strings.Compare(eventText, "FILERCVD", true))
                                                                      {
                                                                          dccFile.Status = "received";
                                                                      }
                                                                      else if (Strings.Compare(eventText, "FILESENT", true))
                                                                      {
                                                                          dccFile.Status = "sent";
                                                                      } // SENDFAIL and GETFAIL
                                                                      else
                                                                      {
                                                                          dccFile.Status = "failed";
                                                                      }
                                                                      // Cleanup runs here, before any script handler is
                                                                      // invoked.
                                                                      dccFile.Cleanup();
                                                                      // print and trigger mIRC events for this event
                                                                      var halted = EatData.EatNone;
                                                                      var ol = Options.Options.GetOutputWin(EventName.Notice, dccFile.Server != null ? dccFile.Server.Name : string.Empty);
                                                                      if (Scripting.Scripting.Events)
                                                                      {
                                                                          // The access-level mask is this client's own nick on
                                                                          // the server, or QuickConnect.Nick when there is no
                                                                          // server, with wildcard user and host.
                                                                          var mask = (dccFile.Server != null ? dccFile.Server.Nick : QuickConnect.Nick) + "!*@*";
                                                                          var lastScript = string.Empty;
                                                                          // Before-events run first. A script qualifies when
                                                                          // its trigger name equals eventText,
                                                                          // Grouping.CheckGroup passes and CheckAccessLevel
                                                                          // accepts the mask; its evaluated third trigger
                                                                          // parameter must then match FilePath through
                                                                          // Tokens.IsDialogTok.
                                                                          for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                                                                          {
                                                                              var script = Scripting.Scripting.OnBeforeEvents[i];
                                                                              string ulvl;
                                                                              // lastScript holds the file of the last script that
                                                                              // matched, so further entries from that same file
                                                                              // are skipped until a script from another file
                                                                              // matches.
                                                                              if (!Strings.Compare(lastScript, script.FullPath, true) && script.TriggerParams != null && Strings.Compare(script.TriggerParams[1], eventText, true) && Grouping.CheckGroup(script) && UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], mask, out ulvl))
                                                                              {
                                                                                  // Scripts flagged NotHalted run only while nothing
                                                                                  // has halted yet.
                                                                                  if (!script.NotHalted || halted == EatData.EatNone)
                                                                                  {
                                                                                      var t = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, null, null, dccFile.Server, dccFile.Server != null ? dccFile.Server.Name : string.Empty, string.Empty, string.Empty,
                                                                                                                      string.Empty);
                                                                                      if (Tokens.IsDialogTok(dccFile.FilePath, t))
                                                                                      {
                                                                                          lastScript = script.FullPath;
                                                                                          var localVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                                                                          localVars.Add("$halted", halted != EatData.EatNone ? "$true" : "$false");
                                                                                          localVars.Add("$ulevel", ulvl);
                                                                                          localVars.Add("$clevel", script.TriggerParams[0].TrimStart('+'));
                                                                                          localVars.Add("$filename", dccFile.FilePath);
                                                                                          localVars.Add("$nick", dccFile.Nick);
                                                                                          var nohalt = Scripting.Scripting.OnBeforeEvent(new Script(script) {DccFile = dccFile}, eventText, null, null, dccFile.Server, ol, new string[0], new string[0], new string[0], new string[0], new string[0],
                                                                                                                               new string[0], localVars, new List<ModesStruct>(), halted != EatData.EatNone);
                                                                                          // A true result from OnBeforeEvent sets halted to
                                                                                          // EatText; the single & evaluates both operands but
                                                                                          // yields the same result as && here. Once set,
                                                                                          // halted suppresses the Messages.Insert below and
                                                                                          // reaches later scripts as $halted.
                                                                                          if (halted == EatData.EatNone & nohalt)
                                                                                          {
                                                                                              halted = EatData.EatText;
                                                                                          }
                                                                                      }
                                                                                  }
                                                                              }
                                                                          }
                                                                          lastScript = string.Empty;
                                                                          // Regular events then run under the same selection
                                                                          // rules; they still run after a halt, except for
                                                                          // NotHalted scripts.
                                                                          for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                                                                          {
                                                                              var script = Scripting.Scripting.OnEvents[i];
                                                                              string ulvl;
                                                                              if (!Strings.Compare(lastScript, script.FullPath, true) && script.TriggerParams != null && Strings.Compare(script.TriggerParams[1], eventText, true) && Grouping.CheckGroup(script) && UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], mask, out ulvl))
                                                                              {
                                                                                  if (!script.NotHalted || halted == EatData.EatNone)
                                                                                  {
                                                                                      var t = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, null, null, dccFile.Server, ol, string.Empty, string.Empty, string.Empty);
                                                                                      if (Tokens.IsDialogTok(dccFile.FilePath, t))
                                                                                      {
                                                                                          lastScript = script.FullPath;
                                                                                          var localVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                                                                          localVars.Add("$halted", halted != EatData.EatNone ? "$true" : "$false");
                                                                                          localVars.Add("$ulevel", ulvl);
                                                                                          localVars.Add("$clevel", script.TriggerParams[0].TrimStart('+'));
                                                                                          localVars.Add("$filename", dccFile.FilePath);
                                                                                          localVars.Add("$nick", dccFile.Nick);
                                                                                          // EventId is pre-incremented for each event, except
                                                                                          // that once it reaches long.MaxValue - 1 the value 0
                                                                                          // is passed and EventId is left as it is.
                                                                                          Scripting.Scripting.OnEvent(new Script(script) {DccFile = dccFile}, eventText, Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0, string.Empty, null, null, dccFile.Server, dccFile.Server != null ? dccFile.Server.Name : string.Empty, new string[0], new string[0], new string[0], new string[0], new string[0], new string[0], localVars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                                                                                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false,
                                                                                                            string.Empty);
                                                                                      }
                                                                                  }
                                                                              }
                                                                          }
                                                                      }
                                                                      // beep on completion (we only want this to occur once)
                                                                      if (Strings.Compare(eventText, "FILERCVD", true) || Strings.Compare(eventText, "FILESENT", true))
                                                                      {
                                                                          Highlights.PlayEventSound(SoundEvent.DccSuccess, string.Empty, null);
                                                                      }
                                                                      else
                                                                      {
                                                                          Highlights.PlayEventSound(SoundEvent.DccFail, string.Empty, null);
                                                                      }
                                                                      // show tip for this event
                                                                      if (Options.TipsOptions.UseTips)
                                                                      {
                                                                          // Tips use TipsItem.PrivateMessageCtcp for receives
                                                                          // and PrivateNoticeCtcp for sends, and appear only
                                                                          // when that entry of TipsList is 1.
                                                                          if (Options.TipsOptions.TipsList[!dccFile.IsSend ? TipsItem.PrivateMessageCtcp : TipsItem.PrivateNoticeCtcp] == 1)
                                                                          {
                                                                              Options.Options.MainForm.ShowTip(Options.TipsOptions.TipTimes,
                                                                                                               (!dccFile.IsSend ? Language.DccGet : Language.DccSend) + Environment.NewLine + (dccFile.Server != null ? dccFile.Server.Network : string.Empty),
                                                                                                               str,
                                                                                                               Options.Options.GetOutputWin(EventName.Notice, dccFile.Server != null ? dccFile.Server.Name : string.Empty),
                                                                                                               !dccFile.IsSend ? TipsItem.PrivateMessageCtcp : TipsItem.PrivateNoticeCtcp, string.Empty, dccFile.Server);
                                                                          }
                                                                      }
                                                                      // make transfer tab flash
                                                                      var frm = WindowControl.GetFormWindow("\u0003" + Language.Transfers);
                                                                      if (frm != null)
                                                                      {
                                                                          // The Transfers window starts flashing only if it is
                                                                          // not flashing already and either the main form or
                                                                          // the window itself is inactive.
                                                                          if (!frm.IsFlashing)
                                                                          {
                                                                              if (!Options.Options.MainForm.IsActive || !frm.IsActive)
                                                                              {
                                                                                  frm.IsFlashing = true;
                                                                                  var actve = Strings.Compare(frm.Name, WindowControl.SelectedWindow, true);
                                                                                  // MDI children test whether the main form is active,
                                                                                  // other windows whether they are the selected
                                                                                  // window; the taskbar flashes only then and only
                                                                                  // when the window name is not in
                                                                                  // FlashingExcludeList.
                                                                                  if ((frm.IsMdiChild && !Options.Options.MainForm.IsActive) || (!frm.IsMdiChild && !actve))
                                                                                  {
                                                                                      if (!Options.Options.FlashingExcludeList.Contains(frm.WindowName))
                                                                                      {
                                                                                          Highlights.FlashWindow(null, 0); // flash the taskbar
                                                                                      }
                                                                                  }
                                                                              }
                                                                          }
                                                                      }
                                                                      // The notice goes to the notice output window chosen
                                                                      // earlier, and only when no before-event halted it.
                                                                      if (halted == EatData.EatNone)
                                                                      {
                                                                          // this has to go after the trigger since commands inside might be output troubled
                                                                          Messages.Insert(null, string.Empty, string.Empty, str, ol, MessageType.MsgCtcp, -1, DateTime.UtcNow);
                                                                      }
                                                                      #region Folder Magic :ph34r:
                                                                      // dont do any run if this is not a folder magic dcc
                                                                      if (!Strings.Compare(eventText, "FILERCVD", true))
                                                                      {
                                                                          return;
                                                                      }
                                                                      // Folder actions are looked up by the original file
                                                                      // name; with no matching DccFolders entry nothing
                                                                      // more happens.
                                                                      var folderItem = DccFolders.GetFolderItem(dccFile.OrgFileName);
                                                                      if (folderItem != null)
                                                                      {
                                                                          if (!string.IsNullOrEmpty(folderItem.OpenWith.Trim()))
                                                                          {
                                                                              try
                                                                              {
                                                                                  // OpenWith starts the configured program with the
                                                                                  // quoted saved path as its argument; start failures
                                                                                  // are ignored.
                                                                                  Process.Start(new ProcessStartInfo(folderItem.OpenWith.Trim(), Strings.Qt(dccFile.FilePath)));
                                                                              }
                                                                              catch
                                                                              {
                                                                              }
                                                                          }
                                                                          if (!string.IsNullOrEmpty(folderItem.Run.Trim(' ')))
                                                                          {
                                                                              // Run text is parsed into a fresh CoreScript and
                                                                              // executed as an event whose parameter arrays are
                                                                              // FilePath split on spaces, so a path containing one
                                                                              // space arrives as two words.
                                                                              var owner = new CoreScript(string.Empty);
                                                                              Parser.Parse(owner, folderItem.Run.Trim(' '), 0, false);
                                                                              Scripting.Scripting.OnEvent(new Script(owner)
                                                                                                {DccFile = dccFile}, string.Empty, 0, string.Empty,
                                                                                                dccFile.Server != null && dccFile.Server.Users.ContainsKey(dccFile.Nick) ? dccFile.Server.Users[dccFile.Nick] : null, null, dccFile.Server,
                                                                                                dccFile != null ? dccFile.Server.Name : WindowControl.SelectedWindow, dccFile.FilePath.Split(' '), new string[0], dccFile.FilePath.Split(' '), new string[0], new string[0],
                                                                                                dccFile.FilePath.Split(' '), new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                                                                                new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty,
                                                                                                false, string.Empty);
                                                                          }
                                                                      }
                                                                      #endregion
                                                                  }));
            }
            catch (Exception ex)
            {
                // Exceptions anywhere in the notice, including from Invoke itself, are logged
                // here, and the worker continues to its own cleanup.
                Tools.SDebug("DCC WriteNotify: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the start or end of a DCC chat in its window and fires OPEN events when start is
        /// true, CLOSE events otherwise. It runs on the UI thread through Invoke and has no catch,
        /// unlike WriteNotify, so an exception comes back out of Invoke into the calling chat
        /// thread.
        /// </summary>
        private static void WriteChatNotify(string str, string nick, string window, bool start)
        {
            Options.Options.MainForm.Invoke(new MethodInvoker(() =>
                                                              {
                                                                  // tw is the chat window if it exists; its Server
                                                                  // supplies the user lookup and the server for script
                                                                  // evaluation, and both fall back to null.
                                                                  var tw = WindowControl.GetFormWindow(window);
                                                                  // show tip
                                                                  if (Options.TipsOptions.UseTips && Options.TipsOptions.TipsList[TipsItem.OtherChat] == 1)
                                                                  {
                                                                      Options.Options.MainForm.ShowTip(Options.TipsOptions.TipTimes, Language.DccChat + Environment.NewLine + nick, str, window, TipsItem.OtherChat, nick + "!*@*", null);
                                                                  }
                                                                  // show session start/end in the chat window
                                                                  Scripting.Scripting.ClientMessage(str, window, false, false);
                                                                  // loop through each event
                                                                  var lastScript = string.Empty;
                                                                  // mask stays empty, so access levels are checked
                                                                  // against an empty mask; halted only feeds $halted
                                                                  // and the NotHalted gate, because the message was
                                                                  // already written above.
                                                                  var mask = string.Empty;
                                                                  var halted = EatData.EatNone;
                                                                  // finally mirc event support
                                                                  if (Scripting.Scripting.Events)
                                                                  {
                                                                      for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                                                                      {
                                                                          var script = Scripting.Scripting.OnBeforeEvents[i];
                                                                          if (!Strings.Compare(lastScript, script.FullPath, true) && script.TriggerParams != null)
                                                                          {
                                                                              string ul;
                                                                              if (Strings.Compare(script.TriggerParams[1], start ? "OPEN" : "CLOSE", true) && Grouping.CheckGroup(script) && UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], mask, out ul))
                                                                              {
                                                                                  if (!script.NotHalted || halted == EatData.EatNone)
                                                                                  {
                                                                                      var t = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, null, null, tw != null ? tw.Server : null, window, string.Empty, string.Empty, string.Empty);
                                                                                      string match2;
                                                                                      // Before-events match their evaluated target against
                                                                                      // the bare nick.
                                                                                      if (Tokens.IsWindowTok(WindowType.Chat, nick, t, out match2))
                                                                                      {
                                                                                          lastScript = script.FullPath;
                                                                                          var localVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                                                                          localVars.Add("$halted", halted != EatData.EatNone ? "$true" : "$false");
                                                                                          localVars.Add("$ulevel", ul);
                                                                                          localVars.Add("$clevel", script.TriggerParams[0].TrimStart('+'));
                                                                                          localVars.Add("$nick", nick);
                                                                                          localVars.Add("$matchkey", match2);
                                                                                          var noHalt = Scripting.Scripting.OnBeforeEvent(new Script(script), start ? "OPEN" : "CLOSE", tw != null && tw.Server != null && tw.Server.Users.ContainsKey(nick) ? tw.Server.Users[nick] : null, null, tw != null ? tw.Server : null,
                                                                                                                               WindowControl.SelectedWindow, new string[0], new string[0], new string[0], new string[0], new string[0], new string[0], localVars, new List<ModesStruct>(), halted != EatData.EatNone);
                                                                                          if (halted == EatData.EatNone & noHalt)
                                                                                          {
                                                                                              halted = EatData.EatText;
                                                                                          }
                                                                                      }
                                                                                  }
                                                                              }
                                                                          }
                                                                      }
                                                                      lastScript = string.Empty;
                                                                      for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                                                                      {
                                                                          var script = Scripting.Scripting.OnEvents[i];
                                                                          if (!Strings.Compare(lastScript, script.FullPath, true) && script.TriggerParams != null)
                                                                          {
                                                                              string ul;
                                                                              if (Strings.Compare(script.TriggerParams[1], start ? "OPEN" : "CLOSE", true) && Grouping.CheckGroup(script) && UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], mask, out ul))
                                                                              {
                                                                                  if (!script.NotHalted || halted == EatData.EatNone)
                                                                                  {
                                                                                      var t = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, null, null, tw != null ? tw.Server : null, window, string.Empty, string.Empty, string.Empty);
                                                                                      string match2;
                                                                                      // Regular events match their evaluated target
                                                                                      // against '=' plus the nick.
                                                                                      if (Tokens.IsWindowTok(WindowType.Chat, "=" + nick, t, out match2))
                                                                                      {
                                                                                          lastScript = script.FullPath;
                                                                                          var localVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                                                                          localVars.Add("$halted", halted != EatData.EatNone ? "$true" : "$false");
                                                                                          localVars.Add("$ulevel", ul);
                                                                                          localVars.Add("$clevel", script.TriggerParams[0].TrimStart('+'));
                                                                                          localVars.Add("$nick", nick);
                                                                                          localVars.Add("$matchkey", match2);
                                                                                          Scripting.Scripting.OnEvent(new Script(script), start ? "OPEN" : "CLOSE", Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0L, string.Empty, tw != null && tw.Server != null && tw.Server.Users.ContainsKey(nick) ? tw.Server.Users[nick] : null, null,
                                                                                                            tw != null ? tw.Server : null, WindowControl.SelectedWindow, new string[0], new string[0], new string[0], new string[0], new string[0], new string[0], localVars,
                                                                                                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(),
                                                                                                            new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
                                                                                      }
                                                                                  }
                                                                              }
                                                                          }
                                                                      }
                                                                  }
                                                              }));
        }

        #region Bytes Received Handlers

        /// <summary>
        ///     Function required for large files > 2GB
        ///     Unable to find any info on 64 bit format for ack received so assuming
        ///     it's the same as the send 64 bit file size format :/
        /// </summary>
        /// <param name="received">bytes received from client</param>
        /// <returns>long variable of total bytes received</returns>
        private static long DccBytesToLong(byte[] received) => IPAddress.NetworkToHostOrder(BitConverter.ToInt32(received, 0));

        /// <summary>
        /// Packs an absolute received count into the 4-byte acknowledgement: NetworkUnsignedLong
        /// yields the low 32 bits in network order, and on a little-endian host the first four
        /// bytes of BitConverter.GetBytes are exactly those bytes. For 5000 the result is 00 00 13
        /// 88.
        /// </summary>
        private static byte[] DccBytesReceivedFormat(long bytesReceived)
        {
            var array = new byte[4];
            Array.Copy(BitConverter.GetBytes(NetworkUnsignedLong(bytesReceived)), 0, array, 0, 4);
            return array;
        }

        /// <summary>
        /// On a little-endian host HostToNetworkOrder reverses all eight bytes, moving the low 32
        /// bits to the top; the arithmetic shift by 32 brings them down and the mask clears the
        /// sign bits it copies in. 5000 (0x1388) becomes 0x8813000000000000, then
        /// 0xFFFFFFFF88130000, then 0x88130000. Counts of 4 GiB or more keep only their low 32
        /// bits, so 4,294,967,306 is sent as 10.
        /// </summary>
        private static long NetworkUnsignedLong(long hostOrderLong) => (IPAddress.HostToNetworkOrder(hostOrderLong) >> 32) & uint.MaxValue; // long.maxvalue causes weird negative to back to huge conversion on client side

        #endregion

        /// <summary>
        /// Maps a buffer option index to a chunk size: 0 gives 512 and each step doubles, so 3
        /// gives 4096 and 7 gives 65536; any other value, negative or above 7, falls back to 4096.
        /// </summary>
        private static int GetBufferSize(int buffer)
        {
            switch (buffer)
            {
                case 0:
                    return 512;
                case 1:
                    return 1024;
                case 2:
                    return 2048;
                case 3:
                    return 4096;
                case 4:
                    return 8192;
                case 5:
                    return 16384;
                case 6:
                    return 32768;
                case 7:
                    return 65536;
                default:
                    return 4096;
            }
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private static void OnDccChat(string message, string usernick, Server server, string window)
        {
            Options.Options.MainForm.Invoke(new MethodInvoker(
                                                              () =>
                                                              {
                                                                  var isAction = false;
                                                                  if (message.StartsWith('\u0001'.ToString(), StringComparison.Ordinal))
                                                                  {
                                                                      if (message.EndsWith('\u0001'.ToString(), StringComparison.Ordinal))
                                                                      {
                                                                          var values = message.Substring(1, message.Length - 2).Split(' ');
                                                                          if (Strings.Compare(values[0].ToLower(), "action", true))
                                                                          {
                                                                              isAction = true;
                                                                          }
                                                                          message = string.Join(" ", values, 1, values.Length - 1);
                                                                      }
                                                                  }
                                                                  // Access levels are checked against the peer's nick
                                                                  // with wildcard user and host.
                                                                  var mask = usernick + "!*@*";
                                                                  // loop through each event
                                                                  var lastScript = string.Empty;
                                                                  var halted = EatData.EatNone;
                                                                  // finally mirc event support
                                                                  if (Scripting.Scripting.Events)
                                                                  {
                                                                      for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                                                                      {
                                                                          var script = Scripting.Scripting.OnBeforeEvents[i];
                                                                          string ul;
                                                                          if (!Strings.Compare(lastScript, script.FullPath, true) && script.TriggerParams != null && Strings.Compare(script.TriggerParams[1], "CHAT", true) && Grouping.CheckGroup(script) && UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], mask, out ul))
                                                                          {
                                                                              var t = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, null, null, server, window, message, string.Empty, string.Empty);
                                                                              // check regex without the script engine validating the regex
                                                                              var mre = script.Regex ? new MetaRegexExt(t) : new MetaRegexExt(t, true);
                                                                              // Regex scripts also store their matcher in
                                                                              // RegularExp.MetaRegexExt, shared state that each
                                                                              // regex script reaching this point overwrites,
                                                                              // whether or not it then matches.
                                                                              if (script.Regex)
                                                                              {
                                                                                  RegularExp.MetaRegexExt = mre;
                                                                              }
                                                                              // An invalid pattern skips the script silently; a
                                                                              // valid one must find at least one match in the
                                                                              // line.
                                                                              if (mre.ValidRegex)
                                                                              {
                                                                                  if (mre.Matches(message).Count != 0)
                                                                                  {
                                                                                      lastScript = script.FullPath;
                                                                                      var localVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                                                                      localVars.Add("$nick", usernick);
                                                                                      localVars.Add("$target", usernick);
                                                                                      localVars.Add("$ulevel", ul);
                                                                                      localVars.Add("$clevel", script.TriggerParams[0].TrimStart('+'));
                                                                                      localVars.Add("$halted", halted != EatData.EatNone ? "$true" : "$false");
                                                                                      localVars.Add("$matchkey", t);
                                                                                      // Parameters are the line split on single spaces,
                                                                                      // once with empty entries removed and otherwise as
                                                                                      // is, so two consecutive spaces produce an empty
                                                                                      // word only in the unfiltered arrays.
                                                                                      var noHalt = Scripting.Scripting.OnBeforeEvent(new Script(script), "CHAT", null, null, server, window, message.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries), new string[0], message.Split(' '), new string[0],
                                                                                                                           new string[0],
                                                                                                                           message.Split(' '), localVars, new List<ModesStruct>(), halted != EatData.EatNone);
                                                                                      // As in WriteNotify, a true result from
                                                                                      // OnBeforeEvent marks the line halted.
                                                                                      if (halted == EatData.EatNone & noHalt)
                                                                                      {
                                                                                          halted = EatData.EatText;
                                                                                      }
                                                                                  }
                                                                              }
                                                                          }
                                                                      }
                                                                  }
                                                                  // if we arnt talking in the window show highlights
                                                                  if (halted == EatData.EatNone)
                                                                  {
                                                                      // An unhalted line plays the chat sound for the
                                                                      // sender and is written to the chat window as an
                                                                      // action or a normal message.
                                                                      Highlights.PlayEventSound(SoundEvent.DccChatMsg, usernick, null);
                                                                      // write to screen
                                                                      Messages.Insert(usernick, string.Empty, string.Empty, message, window, isAction ? MessageType.Action : MessageType.Message, -1, DateTime.UtcNow);
                                                                  }
                                                                  // finally mirc event support
                                                                  lastScript = string.Empty;
                                                                  // CHAT events run after the line is shown and
                                                                  // regardless of halted; there is no NotHalted gate
                                                                  // in this loop.
                                                                  if (Scripting.Scripting.Events)
                                                                  {
                                                                      for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
                                                                      {
                                                                          var script = Scripting.Scripting.OnEvents[i];
                                                                          string ul;
                                                                          if (!Strings.Compare(lastScript, script.FullPath, true) && script.TriggerParams != null && Strings.Compare(script.TriggerParams[1], "CHAT", true) && Grouping.CheckGroup(script) && UserAccessLevels.CheckAccessLevel(script.TriggerParams[0], mask, out ul))
                                                                          {
                                                                              var t = Scripting.Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, null, null, server, window, message, string.Empty, string.Empty);
                                                                              // check regex without the script engine validating the regex
                                                                              var mre = script.Regex ? new MetaRegexExt(t) : new MetaRegexExt(t, true);
                                                                              if (script.Regex)
                                                                              {
                                                                                  RegularExp.MetaRegexExt = mre;
                                                                              }
                                                                              if (mre.ValidRegex)
                                                                              {
                                                                                  if (mre.Matches(message).Count != 0)
                                                                                  {
                                                                                      lastScript = script.FullPath;
                                                                                      var localVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                                                                      localVars.Add("$nick", usernick);
                                                                                      localVars.Add("$target", usernick);
                                                                                      localVars.Add("$ulevel", ul);
                                                                                      localVars.Add("$clevel", script.TriggerParams[0].TrimStart('+'));
                                                                                      localVars.Add("$halted", halted != EatData.EatNone ? "$true" : "$false");
                                                                                      localVars.Add("$matchkey", t);
                                                                                      Scripting.Scripting.OnEvent(new Script(script), "CHAT", Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0, string.Empty, null, null, server, window, message.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries),
                                                                                                        new string[0], message.Split(' '), new string[0], new string[0], message.Split(' '), localVars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                                                                                        new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false,
                                                                                                        string.Empty);
                                                                                  }
                                                                              }
                                                                          }
                                                                      }
                                                                  }
                                                              }));
        }
    }
}
