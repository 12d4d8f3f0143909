/*
 * Opens and tears down one client connection for a Server on a background thread. Start runs
 * RunLoop, which resolves the host, connects a TCP socket and, when the Server asks for it, wraps
 * the socket in an SslStream. On success, RunLoop hands the socket and stream to new read, write,
 * ping and listen workers and updates the Server's status flags and callbacks. Stop sets the
 * shared isClosed flag, detaches the Server and releases the workers, stream, socket and thread;
 * it is called by the owner, by Dispose, or by RunLoop after a failure.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography.X509Certificates;

namespace ZensaLix
{
    public class ConnectThread : IDisposable
    {
        private static RemoteCertificateValidationCallback dp;
        /// <summary>
        /// Name as given by the caller, used both for the DNS lookup and as the expected TLS server
        /// name.
        /// </summary>
        private readonly string host;
        private readonly int port;
        /// <summary>
        /// Set by Stop or the IsClosed setter. RunLoop reads it after Connect and in its error
        /// handler to tell a requested close from a failure.
        /// </summary>
        private bool isClosed;
        private PingThread pingThread;
        private ReadThread readThread;
        /// <summary>
        /// Cleared by Stop, so RunLoop works on a local copy taken when it starts.
        /// </summary>
        private Server server;
        private Socket socket;
        private Thread thread;
        private WriteThread writeThread;
        private SslStream sslStream;

        public ConnectThread(Server server, string host, int port)
        {
            this.host = host;
            this.port = port;
            this.server = server;
        }

        /// <summary>
        /// The finalizer passes false, which returns at once without touching any managed member.
        /// </summary>
        ~ConnectThread()
        {
            Dispose(false);
        }

        public bool IsClosed
        {
            get { return isClosed; }
            set { isClosed = value; }
        }

        /// <summary>
        /// Each worker, the stream and the socket are stopped only if non-null and are then set to
        /// null, so a repeated call finds nothing left to release.
        /// </summary>
        public void Stop()
        {
            isClosed = true;

            server = null;

            if (readThread != null)
            {
                readThread.Stop();
                readThread = null;
            }
            if (writeThread != null)
            {
                writeThread.Stop();
                writeThread = null;
            }
            if (pingThread != null)
            {
                pingThread.Stop();
                pingThread = null;
            }
            if (sslStream != null)
            {
                sslStream.Close();
                sslStream = null;
            }

            if (socket != null)
            {
                if (socket.Connected)
                {
                    // Shutdown and Disconnect are tried only when the major version exceeds 4 and
                    // the minor exceeds 0, so 5.1 qualifies but 5.0 and 6.0 do not; otherwise the
                    // socket is closed directly. A SocketException from them is logged, and Close
                    // still runs.
                    if (Environment.OSVersion.Version.Major > 4 && Environment.OSVersion.Version.Minor > 0)
                    {
                        try
                        {
                            socket.Shutdown(SocketShutdown.Both);
                            socket.Disconnect(true);
                        }
                        catch (SocketException e)
                        {
                            Tools.SDebug("ConnectThread: " + e.Message);
                        }
                    }
                    socket.Close();
                }
                // The thread is aborted only inside this branch, so it is aborted only when a
                // socket had been created.
                socket = null;

                if (thread != null)
                {
                    thread.Abort();
                    thread = null;
                }
            }
        }

        public void Start()
        {
            // A background thread does not keep the process alive. RunLoop runs once per Start and
            // contains no retry loop.
            thread = new Thread(RunLoop);
            thread.IsBackground = true;
            thread.Name = "ConnectThread";
            thread.Start();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Only the Dispose() path, where disposing is true, releases anything, and it stops the
        /// connection first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            Stop();
            if (sslStream != null)
                sslStream.Dispose();
            if (pingThread != null)
            {
                pingThread.Dispose();
            }
            if (readThread != null)
                readThread.Dispose();
            if (writeThread != null)
                writeThread.Dispose();
        }

        private void RunLoop()
        {
            NetworkStream networkStream = null;
            bool connectHost = true;
            // Stop may null the field from another thread while this method is still updating the
            // Server.
            Server server = this.server;

            Tools.SDebug("ConnectLoop started");

            if (server == null)
            {
                Tools.SDebug("Server = null?");
                return;
            }

            // Retrys counts attempts since the last success and is reset to 0 once connected. The
            // status flags are reset before the lookup so that CallbackOnLookingUp sees a fresh
            // connecting state.
            server.Retrys++;
            server.Error = false;
            server.IsConnecting = true;
            server.HostIP = null;
            server.IsConnected = false;
            server.IsRegistered = false;
            server.CallbackOnLookingUp();
            try
            {
                var ipHost = System.Net.Dns.GetHostEntry(host);
                // Takes the first resolved address; the socket below is created for that
                // address's family (IPv4 or IPv6).
                server.HostIP = ipHost.AddressList[0];
                server.Host = ipHost.HostName;
            }
            catch (ArgumentException e)
            {
                // A failed resolution marks HostNotFound and skips connecting; the else branch at
                // the end then also sets Error.
                Tools.SDebug("ConnectLoop hostnotfound " + e.Message);
                connectHost = false;
                server.HostNotFound = true;
                server.IsConnecting = false;
                server.HostIP = null;
            }
            catch (SocketException e)
            {
                Tools.SDebug("ConnectLoop hostnotfound " + e.Message);
                connectHost = false;
                server.HostNotFound = true;
                server.IsConnecting = false;
                server.HostIP = null;
            }

            if (connectHost && server.HostIP != null)
            {
                Tools.SDebug("ConnectLoop hostok");
                server.CallbackOnConnecting();
                try
                {
                    Tools.SDebug("ConnectLoop socket init");
                    var endPoint = new System.Net.IPEndPoint(server.HostIP, port);
                    socket = new Socket(endPoint.AddressFamily, SocketType.Stream,
                                        ProtocolType.Tcp);
                    socket.NoDelay = true;
                    socket.ReceiveTimeout = 600000; //10min receivetimeout
                    socket.SendTimeout = 600000; //10min sendtimeout
                    socket.Connect(endPoint);
                    Tools.SDebug("ConnectLoop socket startet");
                    Tools.SDebug("ConnectLoop isClosed = " + isClosed);
                    // If Stop ran while Connect was in progress, isClosed is true and no worker is
                    // started.
                    if (!isClosed)
                    {
                        if (server.IsUsingSSL)
                        {
                            networkStream = new NetworkStream(socket);
                            // The validation callback accepts the certificate only when there are
                            // no policy errors; otherwise AuthenticateAsClient throws and the
                            // catch below handles it.
                            sslStream = new SslStream(networkStream, false, (sender, certificate, chain, policyErrors) => policyErrors == SslPolicyErrors.None);
                            // Authenticates against the host name the user typed, not the
                            // DNS-resolved name stored in server.Host.
                            sslStream.AuthenticateAsClient(host);

                            if (sslStream.IsAuthenticated && sslStream.IsEncrypted)
                            {
                               Tools.SDebug("Connection is secure");
                            }
                            else
                            {
                               Tools.SDebug("Connection is not secure");
                            }
                        }
                        // For plain connections sslStream stays null and is passed to the read and
                        // write workers as is.
                        server.Retrys = 0;
                        server.IsConnected = true;
                        server.IsConnecting = false;
                        server.Error = false;
                        server.HostNotFound = false;
                        server.ConnectError = false;
                        Tools.SDebug("Start Readthread");
                        readThread = new ReadThread(server, socket, sslStream);
                        Tools.SDebug("Readthread startet");
                        Tools.SDebug("Start Writethread");
                        writeThread = new WriteThread(server, socket, sslStream);
                        Tools.SDebug("Writethread startet");
                        Tools.SDebug("Start Pingthread");
                        pingThread = new PingThread(server);
                        Tools.SDebug("Pingthread started");
                        Tools.SDebug("Start Listenthread");
                        // The listen worker is stored on the Server rather than in this class, so
                        // Stop does not stop it.
                        server.ListenThread = new ListenThread(server);
                        Tools.SDebug("Listenthread startet");
                        server.CallbackOnConnected();
                        Tools.SDebug("YOU ARE 100% CONNECTED");
                    }
                    else
                    {
                        Tools.SDebug("YOU ARE NOT CONNECTED, ERROR");
                    }
                }
                catch (Exception e)
                {
                    Tools.SDebug("Socket error " + e.Message);
                    if(sslStream != null)
                        sslStream.Close();
                    if(networkStream != null)
                        networkStream.Close();
                    // When the close was requested, the failure flags are left untouched.
                    // Otherwise ConnectError marks a failure that happened before IsConnected was
                    // set, such as a refused connection or a rejected certificate, and Error marks
                    // one after it, such as a worker failing to start.
                    if (!isClosed)
                    {
                        Tools.SDebug("Socket error isclosed && server != null");
                        if (!server.IsConnected)
                        {
                            Tools.SDebug("Socket error server isconnected == false");
                            server.ConnectError = true;
                        }
                        else
                        {
                            Tools.SDebug("Socket error, error = true");
                            server.Error = true;
                        }
                    }
                    // Releases the socket and clears the Server reference, so a later Stop or
                    // Dispose finds them already null.
                    Stop();
                }
            }
            else
            {
                // Reached when the lookup failed, so Error is set alongside HostNotFound.
                Tools.SDebug("Socket error, noip?");
                server.Error = true;
            }
        }
    }
}
