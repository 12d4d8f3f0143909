using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ZensaLix.IRC.Core.Proxy
{
    /// <summary>
    /// A socket that connects through a SOCKS4, SOCKS5 or HTTP CONNECT proxy when ProxyType and
    /// ProxyEndPoint are set, and directly otherwise. The handshake runs inside Connect, on the
    /// caller's thread, under the socket's send and receive timeouts. Listening sockets use the
    /// plain Socket members.
    /// </summary>
    internal sealed class ProxySocket : Socket
    {
        internal ProxySocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
            : base(addressFamily, socketType, protocolType)
        {
        }

        /// <summary>
        /// Where the proxy listens.
        /// </summary>
        internal IPEndPoint ProxyEndPoint { get; set; }

        internal ProxyType ProxyType { get; set; } = ProxyType.None;

        internal string ProxyUser { get; set; } = string.Empty;

        internal string ProxyPass { get; set; } = string.Empty;

        /// <summary>
        /// The host the proxy is asked to reach: a name, which the proxy resolves, or an address.
        /// When empty, the address of the end point given to Connect is used.
        /// </summary>
        internal string Hostname { get; set; } = string.Empty;

        /// <summary>
        /// The port the proxy is asked to reach. When 0, the end point's port is used.
        /// </summary>
        internal int Port { get; set; }

        /// <summary>
        /// Connects to remoteEP, through the proxy when one is set.
        /// </summary>
        internal new void Connect(EndPoint remoteEP)
        {
            if (ProxyType == ProxyType.None || ProxyEndPoint == null)
            {
                base.Connect(remoteEP);
                return;
            }

            var ipEndPoint = remoteEP as IPEndPoint;
            var host = !string.IsNullOrEmpty(Hostname) ? Hostname : ipEndPoint != null ? ipEndPoint.Address.ToString() : string.Empty;
            var port = Port > 0 ? Port : ipEndPoint != null ? ipEndPoint.Port : 0;

            base.Connect(ProxyEndPoint);
            switch (ProxyType)
            {
                case ProxyType.Socks4:
                    Socks4(host, port);
                    break;
                case ProxyType.Socks5:
                    Socks5(host, port);
                    break;
                case ProxyType.Http:
                    HttpConnect(host, port);
                    break;
            }
        }

        /// <summary>
        /// SOCKS4 CONNECT: version 4, command 1, port, IPv4 address, user id, NUL. A host name
        /// goes the SOCKS4a way, as address 0.0.0.1 followed by the name. Reply code 90 grants.
        /// </summary>
        private void Socks4(string host, int port)
        {
            IPAddress address;
            var isAddress = IPAddress.TryParse(host, out address) && address.AddressFamily == AddressFamily.InterNetwork;
            var user = Encoding.ASCII.GetBytes(ProxyUser ?? string.Empty);
            var name = isAddress ? new byte[0] : Encoding.ASCII.GetBytes(host);

            var request = new byte[9 + user.Length + (isAddress ? 0 : name.Length + 1)];
            request[0] = 4;
            request[1] = 1;
            request[2] = (byte)(port >> 8);
            request[3] = (byte)port;
            if (isAddress)
                Array.Copy(address.GetAddressBytes(), 0, request, 4, 4);
            else
                request[7] = 1;
            Array.Copy(user, 0, request, 8, user.Length);
            if (!isAddress)
                Array.Copy(name, 0, request, 9 + user.Length, name.Length);
            Send(request);

            var reply = ReceiveExact(8);
            if (reply[1] != 90)
                throw new ProtocolViolationException("SOCKS4: the proxy refused the connection (code " + reply[1] + ")");
        }

        /// <summary>
        /// SOCKS5 (RFC 1928): offers no login, and username/password when a user is set, then
        /// sends CONNECT with an IPv4, IPv6 or domain address and reads the bound address back.
        /// </summary>
        private void Socks5(string host, int port)
        {
            var withLogin = !string.IsNullOrEmpty(ProxyUser);
            Send(withLogin ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
            var method = ReceiveExact(2);
            switch (method[1])
            {
                case 0:
                    new AuthNone(this).Authenticate();
                    break;
                case 2:
                    new AuthUserPass(this, ProxyUser, ProxyPass).Authenticate();
                    break;
                default:
                    throw new ProtocolViolationException("SOCKS5: the proxy accepts none of the offered login methods");
            }

            IPAddress address;
            byte[] target;
            if (IPAddress.TryParse(host, out address))
            {
                var bytes = address.GetAddressBytes();
                target = new byte[1 + bytes.Length];
                target[0] = (byte)(address.AddressFamily == AddressFamily.InterNetworkV6 ? 4 : 1);
                Array.Copy(bytes, 0, target, 1, bytes.Length);
            }
            else
            {
                var name = Encoding.ASCII.GetBytes(host);
                if (name.Length > 255)
                    throw new ProtocolViolationException("SOCKS5: host name longer than 255 bytes");
                target = new byte[2 + name.Length];
                target[0] = 3;
                target[1] = (byte)name.Length;
                Array.Copy(name, 0, target, 2, name.Length);
            }

            var request = new byte[3 + target.Length + 2];
            request[0] = 5;
            request[1] = 1;
            request[2] = 0;
            Array.Copy(target, 0, request, 3, target.Length);
            request[request.Length - 2] = (byte)(port >> 8);
            request[request.Length - 1] = (byte)port;
            Send(request);

            var reply = ReceiveExact(4);
            if (reply[1] != 0)
                throw new ProtocolViolationException("SOCKS5: the proxy refused the connection (code " + reply[1] + ")");
            switch (reply[3])
            {
                case 1:
                    ReceiveExact(4 + 2);
                    break;
                case 4:
                    ReceiveExact(16 + 2);
                    break;
                case 3:
                    ReceiveExact(ReceiveExact(1)[0] + 2);
                    break;
                default:
                    throw new ProtocolViolationException("SOCKS5: unknown address type in the reply");
            }
        }

        /// <summary>
        /// HTTP CONNECT, with Basic proxy login when a user is set. Any 2xx status opens the
        /// tunnel; the reply headers are read up to the empty line.
        /// </summary>
        private void HttpConnect(string host, int port)
        {
            var target = (host.IndexOf(':') > -1 ? "[" + host + "]" : host) + ":" + port;
            var request = new StringBuilder();
            request.Append("CONNECT ").Append(target).Append(" HTTP/1.1\r\n");
            request.Append("Host: ").Append(target).Append("\r\n");
            if (!string.IsNullOrEmpty(ProxyUser))
            {
                var login = Convert.ToBase64String(Encoding.UTF8.GetBytes(ProxyUser + ":" + (ProxyPass ?? string.Empty)));
                request.Append("Proxy-Authorization: Basic ").Append(login).Append("\r\n");
            }
            request.Append("\r\n");
            Send(Encoding.ASCII.GetBytes(request.ToString()));

            // Byte by byte, so nothing after the headers is taken from the tunnel.
            var reply = new StringBuilder();
            while (!reply.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                reply.Append((char)ReceiveExact(1)[0]);
                if (reply.Length > 8192)
                    throw new ProtocolViolationException("HTTP proxy: reply headers too long");
            }

            var status = reply.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(' ');
            if (status.Length < 2 || !status[0].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase) || !status[1].StartsWith("2", StringComparison.Ordinal))
                throw new ProtocolViolationException("HTTP proxy: " + reply.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None)[0]);
        }

        private byte[] ReceiveExact(int count)
        {
            var buffer = new byte[count];
            var received = 0;
            while (received < count)
            {
                var read = Receive(buffer, received, count - received, SocketFlags.None);
                if (read <= 0)
                    throw new SocketException((int)SocketError.ConnectionReset);
                received += read;
            }
            return buffer;
        }
    }
}
