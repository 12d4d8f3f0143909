/*
 * Carries one received line and the Server it came from to event handlers; both are fixed at
 * construction and exposed read-only.
 */
namespace ZensaLix
{
    using System;

    public class ReadLineEventArgs : EventArgs
    {
        private readonly string line;
        private readonly Server server;

        internal ReadLineEventArgs(Server server, string line)
        {
            this.line = line;
            this.server = server;
        }

        public string Line
        {
            get
            {
                return this.line;
            }
        }

        public Server Server
        {
            get
            {
                return this.server;
            }
        }
    }
}
