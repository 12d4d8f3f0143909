using System;

namespace ZensaLix.IRC.Core.ServerEventArgs
{
    /// <summary>
    /// One line read from a server: the decoded text, the raw bytes as one char per byte, and
    /// whether it was made up by the client (/fakeraw) rather than received.
    /// </summary>
    internal class ReadLineEventArgs : EventArgs
    {
        internal ReadLineEventArgs(Server server, string line, string rawLine, bool fake)
        {
            Server = server;
            Line = line;
            RawLine = rawLine;
            Fake = fake;
        }

        internal Server Server { get; }

        internal string Line { get; }

        internal string RawLine { get; }

        internal bool Fake { get; }
    }
}
