/*
 * Runs a background thread that hands each line on the server's Incoming queue to its read-line
 * callback, in queue order, until the server is neither connected nor connecting. Construction
 * starts the thread at once. Stop aborts the thread, and disposing this object also disposes the
 * server.
 */
using System;
using System.Threading;

namespace ZensaLix
{
    public class ListenThread : IDisposable
    {
        private readonly Server server;

        private Thread thread;

        public ListenThread(Server server)
        {
            this.server = server;
            Start();
        }

        ~ListenThread()
        {
            Dispose(false);
        }

        public void Start()
        {
            // A background thread does not keep the process alive on exit.
            thread = new Thread(RunLoop) {IsBackground = true, Name = "ListenThread"};
            thread.Start();
        }

        public void Stop()
        {
            if (thread == null)
            {
                return;
            }
            thread.Abort();
            thread = null;
        }

        public void RunLoop()
        {
            // The connection state is checked once per pass: each pass drains the whole queue,
            // then sleeps 10 ms before looking again.
            while (server != null && (server.IsConnected || server.IsConnecting))
            {
                while (server.Incoming.Count > 0)
                {
                    string buff = server.Incoming.Dequeue().ToString();
                    server.CallbackOnReadLine(buff);
                }
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The finalizer call does nothing, so the thread and the server are released only
            // through Dispose().
            if (!disposing)
            {
                return;
            }
            Stop();
            if (server != null)
            {
                server.Dispose();
            }
        }
    }
}
