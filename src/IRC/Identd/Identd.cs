/*
 * Answers ident queries on a TCP port with a USERID line naming the user behind a connection.
 * Start launches one background thread that runs Run, which listens on a dual-stack IPv6 socket
 * and serves one client at a time. Stop closes the listener, which makes the blocking accept
 * throw, so Run leaves through its outer catch. The running flag is shared between the calling
 * thread and the listener thread and prevents a second listener. The UseIdent and
 * OnlyWhileConnecting setters start or stop the listener immediately.
 */
#region Using Directives

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;

#endregion

namespace ZensaLix.IRC.Identd
{
    /// <summary>
    /// AdiIRC Identd
    /// </summary>
    internal static class Identd
    {
        /// <summary>
        /// Created on the listener thread and closed by Stop from another thread.
        /// </summary>
        private static TcpListener tcpListener;

        internal static bool UseIdent
        {
            get => useIdent;
            set
            {
                useIdent = value;
                // Starts the listener when ident is on and not limited to connection time, and
                // stops it when ident is turned off.
                if (useIdent && !running && !onlyWhileConnecting) Start();
                else if (!useIdent && running) Stop();
            }
        }

        internal static bool OnlyWhileConnecting
        {
            get => onlyWhileConnecting;
            set
            {
                onlyWhileConnecting = value;
                // Turning OnlyWhileConnecting on while the listener runs does not stop it, because
                // neither branch applies.
                if (useIdent && !running && !onlyWhileConnecting) Start();
                else if (!useIdent && running) Stop();
            }
        }

        internal static string IdentNick
        {
            get => identNick;
            // '@' and '!' are removed, so "ab@c!" becomes "abc". A null value throws.
            set => identNick = value.Replace("@", string.Empty).Replace("!", string.Empty);
        }

        private static bool useIdent = true;
        private static bool onlyWhileConnecting = true;
        private static string identNick = "AdiIRC";
        /// <summary>
        /// 113 is the standard ident port.
        /// </summary>
        internal static int IdentPort = 113;
        internal static string IdentSys = "UNIX";
        internal static bool ShowIdentdRequests = true;
        internal static bool IdentUseUsername = true;
        private static bool running;

        /// <summary>
        /// Start the Identd Listener
        /// </summary>
        internal static void Start()
        {
            // running is set before the thread starts, so a repeated call cannot create a second
            // listener.
            if (running) return;

            running = true;
            var thread = new Thread(Run) { Name = "Identd" };

            thread.Start();
        }

        /// <summary>
        /// Check if Identd is Running
        /// </summary>
        /// <returns>True if Identd is Running</returns>
        internal static bool IsRunning()
        {
            return running;
        }

        /// <summary>
        /// Stop the Identd
        /// </summary>
        internal static void Stop()
        {
            if (!running)
                return;

            // With OnlyWhileConnecting set, the listener stays up while any server is still
            // connecting. In that case Stop returns without change and has to be called again
            // later.
            if (OnlyWhileConnecting)
                foreach (var server in Options.Options.MainForm.IrcCore.Servers.Values)
                    if (server.IsConnecting)
                        return;

            if (tcpListener != null) 
                tcpListener.Stop();

            tcpListener = null;
            running = false;
        }

        /// <summary>
        /// Identd Listener 
        /// </summary>
        private static void Run()
        {
            try
            {
                // Binding IPv6Any with IPv6Only turned off accepts both IPv4 and IPv6 clients on
                // one socket.
                tcpListener = new TcpListener(IPAddress.IPv6Any, IdentPort);
                tcpListener.Server.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
                tcpListener.Start();
                
                do
                {
                    // Clients are handled one at a time on this thread, so a slow client delays
                    // the next one.
                    var incoming = tcpListener.AcceptTcpClient();
                    try
                    {
                    var remote = (IPEndPoint)incoming.Client.RemoteEndPoint;

                    // The server used for messages is chosen in this order: one whose host IP
                    // matches the caller, then the selected window's server, then the first server
                    // in the list.
                    Server server = null;
                    foreach (var srv in Options.Options.MainForm.IrcCore.Servers.Values)
                    {
                        if (remote.Address.Equals(srv.HostIp))
                        {
                            server = srv;
                            break;
                        }
                    }

                    if (server == null)
                    {
                        var currentWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                        if (currentWindow?.Server != null)
                            server = currentWindow.Server;
                    }

                    if (server == null)
                    {
                        foreach (var srv in Options.Options.MainForm.IrcCore.Servers.Values)
                        {
                            server = srv;
                            break;
                        }
                    }

                    using (var incomingStream = new StreamReader(incoming.GetStream()))
                    {
                        var request = incomingStream.ReadLine();
                        if (request != null && !string.IsNullOrEmpty(request))
                        {
                            var allIds = request.Split(',');
                            string replyUser = IdentNick;
                            // The request is "local port, remote port". The first number is
                            // matched against each server's LocalPort, and with IdentUseUsername
                            // set the matching server's UserNick becomes the reply; otherwise
                            // IdentNick is used.
                            int ourPort = (allIds.Length > 0 ? allIds[0].Trim().ToInt() : 0);
                            if (IdentUseUsername && ourPort > 0)
                            {
                                foreach (var srv in Options.Options.MainForm.IrcCore.Servers.Values)
                                {
                                    if (srv.LocalPort == ourPort)
                                    {
                                        server = srv;
                                        replyUser = srv.UserNick;
                                        break;
                                    }
                                }
                            }

                            if (ShowIdentdRequests && server != null)
                            {
                                // ClientMessage runs through Invoke so output is written on the
                                // form's thread.
                                Options.Options.MainForm.Invoke(new MethodInvoker(delegate ()
                                {
                                    Options.Options.MainForm.Invoke(new MethodInvoker(() =>
                                        Scripting.Scripting.ClientMessage(
                                            string.Format(Language.IdentdRequestFrom0,
                                                ((IPEndPoint) incoming.Client.RemoteEndPoint).Address), server.Name,
                                            false, false)));
                                }));
                            }

                            // Both ports are trimmed and rejoined with ", ". For example, "6193 ,
                            // 6667" yields "6193, 6667 : USERID : UNIX : nick". A request without
                            // a comma is echoed unchanged.
                            string reply = allIds.Length > 1 ? allIds[0].Trim() + ", " + allIds[1].Trim() : request;
                            using (var outgoingStream = new StreamWriter(incoming.GetStream()))
                            {
                                if (server != null)
                                    Options.Options.MainForm.Invoke(new MethodInvoker(() =>
                                        Scripting.Scripting.ClientMessage(
                                            string.Format(Language.IdentdReplied, reply + string.Format(" : USERID : {0} : {1}", IdentSys, replyUser)),
                                            server.Name, false, false)));
                                outgoingStream.WriteLine(reply + string.Format(" : USERID : {0} : {1}", IdentSys, replyUser));
                                outgoingStream.Flush();
                            }
                        }
                        else if (ShowIdentdRequests && server != null)
                        {
                            // An empty line gets no reply, only a note of the request when
                            // ShowIdentdRequests is on.
                            Options.Options.MainForm.Invoke(new MethodInvoker(delegate ()
                            {

                                Options.Options.MainForm.Invoke(new MethodInvoker(() =>
                                    Scripting.Scripting.ClientMessage(
                                        string.Format(Language.IdentdRequestFrom0,
                                            ((IPEndPoint)incoming.Client.RemoteEndPoint).Address), server.Name,
                                        false, false)));
                            }));
                        }
                    }
                    }
                    catch (Exception ex) when (ex is IOException || ex is SocketException)
                    {
                        // I/O and socket errors on one client are logged and the loop moves on to
                        // the next client. The finally block closes every accepted client.
                        Tools.SDebug($"Identd :{ex.Message}");
                    }
                    finally
                    {
                        incoming.Close();
                    }

                } while (true);
            }
            catch (Exception ex)
            {
                // Any other error, including the one raised when Stop closes the listener, ends
                // the thread.
                Tools.SDebug($"Identd :{ex.Message}");
            }
            finally
            {
                // Clearing running here lets a later Start create a new listener.
                running = false;
            }
        }
    }
}
