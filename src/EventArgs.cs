#region

using System;
using System.Windows.Forms;

#endregion

namespace ZensaLix
{
    /// <summary>
    ///     Occurs when [write line].
    /// </summary>
    public class WriteLineEventArgs : EventArgs
    {
        /// <summary>
        /// Both fields are set once in the constructor and cannot change afterward. Handlers see
        /// exactly the line and server the event was raised with.
        /// </summary>
        private readonly string line;
        private readonly Server server;

        /// <summary>
        ///     Initializes a new instance of the <see cref="WriteLineEventArgs" /> class.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <param name="line">The line.</param>
        internal WriteLineEventArgs(Server server, string line)
        {
            this.line = line;
            this.server = server;
        }

        /// <summary>
        ///     Gets the line.
        /// </summary>
        public string Line
        {
            get
            {
                return line;
            }
        }

        /// <summary>
        ///     Gets the server.
        /// </summary>
        public Server Server
        {
            get
            {
                return server;
            }
        }
    }

    /// <summary>
    ///     Ding on hotkeys
    /// </summary>
    public class NoDingEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor is internal, so only this assembly creates these args. Handlers get the
        /// sender and keys as they were when the event was raised.
        /// </summary>
        private readonly Keys keys;
        private readonly object sender;

        /// <summary>
        ///     nodingon event args
        /// </summary>
        /// <param name="sender">the sender input</param>
        /// <param name="keys">the keys</param>
        internal NoDingEventArgs(object sender, Keys keys)
        {
            this.sender = sender;
            this.keys = keys;
        }

        /// <summary>
        ///     Gets Input object
        /// </summary>
        public object Sender
        {
            get
            {
                return sender;
            }
        }

        /// <summary>
        ///     Gets the keys
        /// </summary>
        public Keys Keys
        {
            get
            {
                return keys;
            }
        }
    }
}
