using System;

namespace ZensaLix.IRC.Core.ServerEventArgs
{
    /// <summary>
    /// One debug text from the IRC core. Server may be null when no server is involved.
    /// </summary>
    internal class DebugEventArgs : EventArgs
    {
        internal DebugEventArgs(Server server, string line)
        {
            Server = server;
            Line = line;
        }

        internal Server Server { get; }

        internal string Line { get; }
    }
}
