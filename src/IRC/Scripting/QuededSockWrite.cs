/*
 * Groups a socket, target address, port and a growing buffer of outgoing bytes.
 */
using System.Collections.Generic;
using System.Net;

namespace ZensaLix.IRC.Scripting {
    internal class QuededSockWrite {
        internal Sock Sock;
        internal IPAddress IpAddress;
        internal int Port;
        internal List<byte> OutGoing = new List<byte>();
    }
}
