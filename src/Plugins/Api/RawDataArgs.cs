using System;

namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// The raw bytes of a server line; a handler may replace Bytes.
    /// </summary>
    public class RawDataArgs : EventArgs
    {
        public RawDataArgs(IServer server, byte[] bytes)
        {
            this.Server = server;
            this.Bytes = bytes;
        }

        public IServer Server { get; }

        public byte[] Bytes { get; set; }
    }
}
