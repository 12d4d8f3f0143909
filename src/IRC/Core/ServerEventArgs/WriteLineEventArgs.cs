using System;

namespace ZensaLix.IRC.Core.ServerEventArgs
{
    /// <summary>
    /// One line written to a server, with the server it went to.
    /// </summary>
    internal class WriteLineEventArgs : EventArgs
    {
        internal WriteLineEventArgs(Server server, string line)
        {
            Server = server;
            Line = line;
        }

        internal Server Server { get; }

        internal string Line { get; }
    }
}
