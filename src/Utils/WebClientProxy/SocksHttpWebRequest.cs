/*
 * Sends one HTTP or HTTPS request through a proxy socket and returns the entire reply held in
 * memory. The caller gets an instance from Create, sets the Proxy fields and, for a body, writes
 * into GetRequestStream. Nothing goes over the network until GetResponse, which connects, wraps
 * the connection in TLS for https, writes an HTTP/1.0 request with the buffered body and reads
 * until the server closes the connection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using ZensaLix.IRC.Core.Proxy;

namespace ZensaLix.Utils.WebClientProxy
{
    /// <summary>
    /// An HTTP(S) request sent through a SOCKS4, SOCKS5 or HTTP CONNECT proxy with ProxySocket.
    /// The whole reply is read and handed to SocksHttpWebResponse.
    /// </summary>
    internal class SocksHttpWebRequest : WebRequest
    {
        private readonly Uri requestUri;
        private WebHeaderCollection headers = new WebHeaderCollection();
        private MemoryStream requestBody;

        private SocksHttpWebRequest(Uri requestUri)
        {
            this.requestUri = requestUri;
            Method = "GET";
            Timeout = 100000;
        }

        /// <summary>
        /// Only GetResponse reads these, so they must be set before it is called; a null user name
        /// or password is sent as empty.
        /// </summary>
        internal string ProxyHostname;
        internal int ProxyPort;
        internal ProxyType ProxyType;
        internal string ProxyUsername;
        internal string ProxyPassword;

        public override Uri RequestUri => requestUri;

        public override string Method { get; set; }

        public override WebHeaderCollection Headers
        {
            get { return headers; }
            set { headers = value; }
        }

        public override IWebProxy Proxy { get; set; }

        public override int Timeout { get; set; }

        public override string ContentType
        {
            get { return headers[HttpRequestHeader.ContentType]; }
            set { headers[HttpRequestHeader.ContentType] = value; }
        }

        public override long ContentLength { get; set; }

        /// <summary>
        /// The new modifier hides WebRequest.Create, so this runs only when called through this
        /// class by name.
        /// </summary>
        internal new static WebRequest Create(Uri requestUri)
        {
            return new SocksHttpWebRequest(requestUri);
        }

        public override Stream GetRequestStream()
        {
            // Each call returns the same buffer, so separate writes add up to one body.
            return requestBody ?? (requestBody = new MemoryStream());
        }

        public override WebResponse GetResponse()
        {
            var port = requestUri.Port;
            using (var socket = new ProxySocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // Both take the request Timeout in milliseconds and apply to each socket send or
                // receive, not to the request as a whole.
                socket.SendTimeout = Timeout;
                socket.ReceiveTimeout = Timeout;
                socket.ProxyType = ProxyType;
                socket.ProxyUser = ProxyUsername ?? string.Empty;
                socket.ProxyPass = ProxyPassword ?? string.Empty;
                socket.Hostname = requestUri.Host;
                socket.Port = port;
                // Only the first address the proxy host name resolves to is used.
                socket.ProxyEndPoint = new IPEndPoint(Dns.GetHostAddresses(ProxyHostname)[0], ProxyPort);
                socket.Connect(new DnsEndPoint(requestUri.Host, port));

                // This stream does not own the socket; the outer using block closes it.
                using (var network = new NetworkStream(socket, false))
                {
                    Stream stream = network;
                    if (requestUri.Scheme == Uri.UriSchemeHttps)
                    {
                        var ssl = new SslStream(network, false);
                        ssl.AuthenticateAsClient(requestUri.Host);
                        stream = ssl;
                    }
                    using (stream)
                    {
                        var body = requestBody?.ToArray() ?? new byte[0];
                        var request = new StringBuilder();
                        // A URI with path /a?b=1 on port 8443 gives "GET /a?b=1 HTTP/1.0" and,
                        // from Authority, "Host: <host>:8443". A Host entry in headers is skipped
                        // below so only one is sent.
                        request.Append(Method).Append(' ').Append(requestUri.PathAndQuery).Append(" HTTP/1.0\r\n");
                        request.Append("Host: ").Append(requestUri.Authority).Append("\r\n");
                        foreach (string name in headers)
                        {
                            if (string.Equals(name, "Host", StringComparison.OrdinalIgnoreCase)) continue;
                            request.Append(name).Append(": ").Append(headers[name]).Append("\r\n");
                        }
                        if (body.Length > 0) request.Append("Content-Length: ").Append(body.Length).Append("\r\n");
                        request.Append("Connection: close\r\n\r\n");
                        var bytes = Encoding.ASCII.GetBytes(request.ToString());
                        stream.Write(bytes, 0, bytes.Length);
                        if (body.Length > 0) stream.Write(body, 0, body.Length);
                        stream.Flush();

                        var reply = new MemoryStream();
                        // Reads until the server closes the connection, as Connection: close asks,
                        // so the raw reply, status line and headers included, ends up in memory.
                        stream.CopyTo(reply);
                        reply.Position = 0;
                        return new SocksHttpWebResponse(reply);
                    }
                }
            }
        }
    }
}
