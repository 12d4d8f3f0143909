/*
 * Runs proxy authentication over a socket that is already connected. Subclasses supply a blocking
 * Authenticate and a callback-based BeginAuthenticate, and they share the callback, buffer, byte
 * count and socket through protected properties. AuthNone finishes at once without any I/O.
 * AsyncProxyResult stands for an operation that has already completed.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace ZensaLix.IRC.Core.Proxy
{
    internal abstract class AuthMethod
    {
        private HandShakeComplete callBack;
        private byte[] buffer;
        private int received;
        private Socket socket;

        public abstract void Authenticate();
        public abstract void BeginAuthenticate(HandShakeComplete callback);

        protected AuthMethod(Socket server)
        {
            Server = server;
        }

        protected HandShakeComplete CallBack
        {
            get { return callBack; }
            set { callBack = value; }
        }

        protected byte[] Buffer
        {
            get { return buffer; }
            set { buffer = value; }
        }

        protected int Received
        {
            get { return received; }
            set { received = value; }
        }

        protected Socket Server
        {
            get { return socket; }
            // The private setter is reached only from the constructor, so every instance holds a
            // non-null socket and subclasses cannot replace it.
            private set
            {
                if (value == null)
                    throw new ArgumentNullException();
                socket = value;
            }
        }
    }

    internal sealed class AuthNone : AuthMethod
    {
        public AuthNone(Socket server)
            : base(server)
        {
        }

        public override void Authenticate()
        {
        }

        public override void BeginAuthenticate(HandShakeComplete callback)
        {
            // Completes synchronously on the caller's thread with a null argument; no bytes are
            // exchanged with the proxy.
            callback.Invoke(null);
        }
    }

    /// <summary>
    /// Reports an operation that is already finished: IsCompleted is always true,
    /// CompletedSynchronously is false, AsyncState is the boxed value false, and the wait handle is
    /// created unset the first time it is requested.
    /// </summary>
    internal sealed class AsyncProxyResult : IAsyncResult
    {
        private ManualResetEvent waitHandle;

        public object AsyncState { get { return false; } }
        public WaitHandle AsyncWaitHandle { get { return waitHandle ?? (waitHandle = new ManualResetEvent(false)); } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get { return true; } }
    }
}
