using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using ZensaLix.IRC.Core.Proxy;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Core.Threads
{
    /// <summary>
    /// Opens one connection for a server on its own thread: looks the host up, connects directly
    /// or through the proxy, wraps the socket in TLS (with the client certificate when one is
    /// set) for SSL ports, then starts the read, write and ping threads and reports the server
    /// connected. Identd is started here when it only runs while connecting.
    /// </summary>
    internal sealed class ConnectThread
    {
        private readonly Server server;
        private Thread thread;
        private ProxySocket socket;
        private SslStream sslStream;
        private ReadThread readThread;
        private WriteThread writeThread;
        private PingThread pingThread;
        private bool isClosed;

        internal ConnectThread(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// The server's certificate, once a TLS connection is up.
        /// </summary>
        internal X509Certificate X509Certificate => sslStream?.RemoteCertificate;

        internal void Start()
        {
            thread = new Thread(RunLoop) { IsBackground = true, Name = "ConnectThread" };
            thread.Start();
        }

        /// <summary>
        /// Stops the worker threads and closes the connection. A connect still in progress fails
        /// once its socket is closed.
        /// </summary>
        internal void Stop()
        {
            IrcCore.WriteLine(server, "ConnectThread Stop() called");
            isClosed = true;

            readThread?.Stop();
            readThread = null;
            writeThread?.Stop();
            writeThread = null;
            pingThread?.Stop();
            pingThread = null;

            try
            {
                sslStream?.Close();
            }
            catch (Exception e)
            {
                IrcCore.WriteLine(server, "ConnectThread: " + e.Message);
            }

            if (socket != null)
            {
                try
                {
                    if (socket.Connected)
                        socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception e)
                {
                    IrcCore.WriteLine(server, "ConnectThread: " + e.Message);
                }
                socket.Close();
            }
            thread = null;
        }

        internal void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Sends at once, bypassing the outgoing queue.
        /// </summary>
        internal void WriteRaw(string data)
        {
            writeThread?.WriteRaw(data);
        }

        internal void WriteRawBytes(byte[] data)
        {
            writeThread?.WriteRawBytes(data);
        }

        /// <summary>
        /// STARTTLS: after the server's 670 reply the plain connection is switched to TLS, and the
        /// read and write threads go on over the TLS stream. Throws when the handshake fails.
        /// </summary>
        internal void ConnectSsl()
        {
            sslStream = Authenticate();
            readThread.SslStream = sslStream;
            writeThread.SslStream = sslStream;
            server.SslConnected = true;
            IrcCore.WriteLine(server, "STARTTLS: connection is secure");
        }

        private void RunLoop()
        {
            server.IsConnecting = true;
            server.IsConnected = false;
            server.IsRegistered = false;
            server.SslConnected = false;
            server.HostIp = null;

            if (Identd.Identd.UseIdent && Identd.Identd.OnlyWhileConnecting)
                Identd.Identd.Start();

            var useProxy = server.CustomProxy ? server.UseProxy == 1 || server.UseProxy == 3 : IrcCore.UseProxy == 1 || IrcCore.UseProxy == 3;

            server.CallbackOnLookingUp();
            IPAddress address;
            IPEndPoint proxyEndPoint = null;
            try
            {
                if (useProxy)
                {
                    var proxyHost = server.CustomProxy ? server.ProxyHostname : IrcCore.ProxyHostname;
                    var proxyPort = server.CustomProxy ? server.ProxyPort : IrcCore.ProxyPort;
                    proxyEndPoint = new IPEndPoint(Resolve(proxyHost), proxyPort);
                }
                address = Resolve(server.Host);
            }
            catch (Exception e)
            {
                // Through a proxy the name can still be resolved by the proxy itself.
                if (proxyEndPoint == null)
                {
                    Fail(ServerError.HostNotFound, "ConnectThread: host not found " + e.Message);
                    return;
                }
                address = null;
            }

            if (isClosed)
                return;

            server.HostIp = address;
            server.CallbackOnConnecting();

            try
            {
                var endPoint = new IPEndPoint(address ?? IPAddress.Any, server.Port);
                socket = new ProxySocket(proxyEndPoint != null ? proxyEndPoint.AddressFamily : endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp)
                {
                    NoDelay = true,
                    ReceiveTimeout = 600000,
                    SendTimeout = 600000
                };
                if (proxyEndPoint != null)
                {
                    socket.ProxyEndPoint = proxyEndPoint;
                    socket.ProxyType = server.CustomProxy ? server.ProxyProtocol : IrcCore.ProxyProtocol;
                    socket.ProxyUser = server.CustomProxy ? server.ProxyUsername : IrcCore.ProxyUsername;
                    socket.ProxyPass = server.CustomProxy ? server.ProxyPassword : IrcCore.ProxyPassword;
                    socket.Hostname = server.Host;
                    socket.Port = server.Port;
                }
                socket.Connect(endPoint);
            }
            catch (Exception e)
            {
                if (!isClosed)
                {
                    // The next attempt tries the next address of the host.
                    server.Ipindex++;
                    Fail(ServerError.ConnectError, "ConnectThread: socket error " + e.Message);
                }
                return;
            }

            if (isClosed)
                return;

            if (server.IsUsingSsl)
            {
                try
                {
                    sslStream = Authenticate();
                    server.SslConnected = true;
                }
                catch (ClientCertificateException e)
                {
                    Fail(ServerError.ClientCertificate, "ConnectThread: " + e.Message);
                    return;
                }
                catch (Exception e)
                {
                    if (!isClosed)
                        Fail(ServerError.ServerCertificate, "ConnectThread: SSL error " + e.Message);
                    return;
                }
            }

            server.LocalPort = ((IPEndPoint)socket.LocalEndPoint).Port;
            server.Retrys = 0;
            server.IsReconnecting = false;
            server.ConnectionSuccess = true;
            server.ConnectedAt = DateTime.UtcNow;
            server.IsConnected = true;
            server.IsConnecting = false;

            readThread = new ReadThread(server, socket, sslStream);
            writeThread = new WriteThread(server, socket, sslStream);
            pingThread = new PingThread(server);

            server.CallbackOnConnected();
        }

        /// <summary>
        /// The server's addresses in the order the server's IPv4/IPv6 settings ask for; each
        /// retry takes the next one.
        /// </summary>
        private IPAddress Resolve(string host)
        {
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
                return address;

            var addresses = DnsUtils.SortAddresses(Dns.GetHostEntry(host), server.PrioritizeIpv6, server.Ipv6, server.Ipv4);
            if (addresses.Count == 0)
                throw new SocketException((int)SocketError.HostNotFound);
            return addresses[server.Ipindex % addresses.Count];
        }

        /// <summary>
        /// TLS over the connected socket, offering the server's or the global client certificate.
        /// Certificates are checked as the options say, unless the server accepts any.
        /// </summary>
        private SslStream Authenticate()
        {
            var certificateFile = server.CustomCert ? server.ClientCertificate : ServerOptions.Certificate;
            var certificatePassword = server.CustomCert ? server.ClientCertificatePassword : ServerOptions.CertitifcatePassword;

            X509Certificate2Collection clientCertificates = null;
            if (!string.IsNullOrEmpty(certificateFile))
            {
                try
                {
                    clientCertificates = new X509Certificate2Collection(new X509Certificate2(certificateFile, certificatePassword ?? string.Empty));
                }
                catch (Exception e)
                {
                    throw new ClientCertificateException("invalid client certificate (" + certificateFile + ") " + e.Message);
                }
            }

            Web.ClearSslCache();
            var stream = new Sockets.SslStreamWrapper(server.AcceptInvalidCert ? 2 : ServerOptions.ValidateCertificates, false)
                .GetSslStream(server.HostTarget, server.Host, server.Port, socket);
            stream.AuthenticateAsClient(server.Host, clientCertificates, GetSslProtocols(), false);

            try
            {
                server.ValidRemoteCert = stream.RemoteCertificate != null && new X509Certificate2(stream.RemoteCertificate).Verify();
            }
            catch (Exception)
            {
                server.ValidRemoteCert = false;
            }
            return stream;
        }

        /// <summary>
        /// The protocol picked for the server: -1 is automatic, then SSL2, SSL3, TLS 1.0, 1.1,
        /// 1.2 and 1.3.
        /// </summary>
        private SslProtocols GetSslProtocols()
        {
            switch (server.SslProtocol)
            {
#pragma warning disable 618
                case 0:
                    return SslProtocols.Ssl2;
                case 1:
                    return SslProtocols.Ssl3;
#pragma warning restore 618
                case 2:
                    return SslProtocols.Tls;
                case 3:
                    return SslProtocols.Tls11;
                case 4:
                    return SslProtocols.Tls12;
                case 5:
                    return (SslProtocols)12288; // TLS 1.3
                default:
                    return SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            }
        }

        private void Fail(ServerError error, string text)
        {
            IrcCore.WriteLine(server, text);
            Stop();
            server.IsConnecting = false;
            // A retry goes on to the network's next server.
            server.ServerIndex = server.ServerIndex + 1 < server.Servers.Count ? server.ServerIndex + 1 : 0;
            server.Error = error;
        }

        /// <summary>
        /// The client certificate file could not be read.
        /// </summary>
        private sealed class ClientCertificateException : IOException
        {
            internal ClientCertificateException(string message)
                : base(message)
            {
            }
        }
    }
}
