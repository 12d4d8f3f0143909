/*
 * Runs a background thread that keeps a server connection alive by sending PING lines and marks a
 * timeout when replies stop. The constructor starts the thread immediately, stamping the server's
 * PingSent and PongRec with the current time so the first check counts from creation. The loop
 * reads and writes those timestamps and HasSentPing on the shared Server object, sleeps
 * LagCheckInt between passes, and exits on server error, disconnect or timeout. Disposing stops
 * the thread and also disposes the server.
 */
namespace ZensaLix
{
    using System;
    using System.Threading;

    public class PingThread : IDisposable
    {
        private readonly Server server;
        private Thread thread;

        public PingThread(Server server)
        {
            this.server = server;
            this.Start();
        }

        // Destructor
        ~PingThread()
        {
            this.Dispose(false);
        }

        public void Start()
        {
            var dt = DateTime.Now;
            this.server.PingSent = dt;
            this.server.PongRec = dt;
            this.thread = new Thread(this.RunLoop);
            this.thread.IsBackground = true;
            this.thread.Name = "PingThread";
            this.thread.Start();
        }

        public void Stop()
        {
            if (this.thread == null)
            {
                return;
            }

            // Abort raises an exception inside the loop thread to end it; clearing the field
            // afterwards makes a second Stop call return early.
            this.thread.Abort();
            this.thread = null;
        }

        public void RunLoop()
        {
            // Holds the time of the last ping sent here; PongRec still equal to it means no reply
            // has updated PongRec since.
            var pongMark = DateTime.MinValue;
            while (this.server != null && !this.server.Error && this.server.IsConnected)
            {
                if (this.server.IsRegistered)
                {
                    var now = DateTime.Now;
                    int sentSeconds, recSeconds;
                    var sentSpan = now - this.server.PingSent;
                    sentSeconds = (int)sentSpan.TotalSeconds;
                    recSeconds = (int)(now - this.server.PongRec).TotalSeconds;
                    // Seconds since the first unanswered ping must stay under PingTime; reaching it ends
                    // the loop with PingTimeout set.
                    if (sentSeconds < this.server.PingTime)
                    {
                        // With PingInt 60, a ping goes out once PongRec is more than 60 seconds
                        // old.
                        if (recSeconds > this.server.PingInt)
                        {
                            this.server.HasSentPing = true;
                            // PingSent only moves when a reply has come in since the last ping,
                            // so repeated pings cannot push the timeout back.
                            if (this.server.PongRec != pongMark)
                            {
                                this.server.PingSent = now;
                            }

                            // Resetting PongRec spaces repeat pings PingInt apart even when no
                            // reply arrives.
                            this.server.PongRec = now;
                            pongMark = now;
                            this.server.SendRaw("PING " + this.server.HostFromServ);
                        }
                    }
                    else
                    {
                        this.server.PingTimeout = true;
                        return;
                    }
                }

                Thread.Sleep(this.server.LagCheckInt);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path skips stopping the thread and disposing the server.
            if (!disposing)
            {
                return;
            }

            this.Stop();
            if (this.server != null)
            {
                this.server.Dispose();
            }
        }
    }
}
