/*
 * Runs a background thread that sends lines from the server's Outgoing queue over the connection.
 * It writes through the SSL stream when the server uses SSL and a stream was given, and straight
 * to the socket otherwise. Each line gets CRLF appended, is encoded with the server's encoding and
 * written, and is then passed with its CRLF to the write-line callback. The loop ends when the
 * server reports an error or loses its connection, or the socket disconnects. Construction starts
 * the thread; Stop aborts it, and Dispose also disposes the shared server.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;

namespace ZensaLix
{
    public class WriteThread : IDisposable
    {
        private readonly Server server;
        private readonly Socket socket;
        private readonly SslStream sslStream;

        private Thread thread;

        public WriteThread(Server server, Socket socket, SslStream sslStream)
        {
            this.server = server;
            this.socket = socket;
            this.sslStream = sslStream;
            Start();
        }

        ~WriteThread()
        {
            Dispose(false);
        }

        /// <summary>
        /// Setting this replaces the thread that Stop will abort; the running thread itself is not
        /// touched.
        /// </summary>
        public Thread WThread
        {
            set { thread = value; }
            get { return thread; }
        }

        public void Start()
        {
            thread = new Thread(RunLoop) {IsBackground = true, Name = "WriteThread"};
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
            try
            {
                // The conditions are rechecked before every line, so a disconnect ends the loop
                // before the next write.
                while (server != null && (!server.Error && (server.IsConnected && socket != null && socket.Connected)))
                {
                    // At most one line goes out per pass and each pass sleeps 10 ms, so a backlog
                    // of 50 lines takes at least about half a second to send.
                    if (server.Outgoing.Count > 0)
                    {
                        string buff = (string)server.Outgoing.Dequeue();
                        if (server.IsUsingSSL && sslStream != null)
                        {
                            sslStream.Write(server.Encoding.GetBytes(buff + "\r\n"));
                        }
                        else
                        {
                            socket.Send(server.Encoding.GetBytes(buff + "\r\n"));
                        }
                        server.CallbackOnWriteLine(buff + "\r\n");
                    }
                    Thread.Sleep(10);
                }
            }
            catch (ThreadAbortException)
            {
                // nothing important
            }
            catch (Exception e)
            {
                // Any other failure is logged and flags the server as errored, and the thread ends
                // here.
                Tools.SDebug("SocketWrite error: " + e.Message);
                if (server != null)
                {
                    server.Error = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The finalizer call does nothing; only an explicit Dispose stops the thread and
            // disposes the server.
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
