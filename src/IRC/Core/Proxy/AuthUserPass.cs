/*
 * Sends the SOCKS5 username and password request on the proxy socket and blocks until the two-byte
 * reply shows acceptance, throwing otherwise. BeginAuthenticate runs the same steps at once and
 * reports the outcome, success or exception, through its callback.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ZensaLix.IRC.Core.Proxy
{
    /// <summary>
    /// SOCKS5 username/password login (RFC 1929): version 1, the name and the password, each
    /// with a length byte; the proxy answers version and status, 0 meaning accepted.
    /// </summary>
    internal sealed class AuthUserPass : AuthMethod
    {
        private readonly string username;
        private readonly string password;

        public AuthUserPass(Socket server, string username, string password)
            : base(server)
        {
            this.username = username ?? string.Empty;
            this.password = password ?? string.Empty;
        }

        public override void Authenticate()
        {
            var user = Encoding.UTF8.GetBytes(username);
            var pass = Encoding.UTF8.GetBytes(password);
            // Each length must fit in the single length byte that precedes it.
            if (user.Length > 255 || pass.Length > 255)
                throw new ProtocolViolationException("SOCKS5: username or password longer than 255 bytes");

            // For user "ab" and password "xyz" this is 8 bytes: 1, 2, a, b, 3, x, y, z.
            var request = new byte[3 + user.Length + pass.Length];
            request[0] = 1;
            request[1] = (byte)user.Length;
            Array.Copy(user, 0, request, 2, user.Length);
            request[2 + user.Length] = (byte)pass.Length;
            Array.Copy(pass, 0, request, 3 + user.Length, pass.Length);
            Server.Send(request);

            Buffer = new byte[2];
            Received = 0;
            // Receive may return one byte at a time, so the loop reads until both bytes are in,
            // and a read of 0 means the proxy closed the connection.
            while (Received < 2)
            {
                var read = Server.Receive(Buffer, Received, 2 - Received, SocketFlags.None);
                if (read <= 0)
                    throw new SocketException((int)SocketError.ConnectionReset);
                Received += read;
            }
            // The second byte is the status; the first, the version, is not checked.
            if (Buffer[1] != 0)
                throw new ProtocolViolationException("SOCKS5: the proxy refused the username or password");
        }

        public override void BeginAuthenticate(HandShakeComplete callback)
        {
            CallBack = callback;
            try
            {
                Authenticate();
                // The callback runs on the caller's thread before BeginAuthenticate returns.
                CallBack(null);
            }
            catch (Exception ex)
            {
                CallBack(ex);
            }
        }
    }
}
