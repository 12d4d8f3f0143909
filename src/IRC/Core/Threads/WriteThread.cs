/*
 * Sends lines to the server over either the plain socket or the SSL stream, chosen on each write
 * by server.SslConnected. A background loop drains server.Outgoing and sleeps SendDelay whenever
 * the queue is empty; WriteRaw and WriteRawBytes can also be called directly. Each text line
 * passes through CallBackBeforeWriteBytes, which may replace or empty the bytes, and is then
 * written and echoed through CallbackOnWriteLine. A failure is logged and sets WriteError, which
 * also ends the loop.
 */
using ZensaLix.Utils;
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZensaLix.IRC.Core.Threads
{
    internal sealed class WriteThread
    {
        private readonly Server server;
        private readonly Socket socket;
        private SslStream sslStream;
        private Thread thread;
        private bool isRunning;
        private readonly object lockObject = new object();

        internal WriteThread(Server server, Socket socket, SslStream sslStream)
        {
            this.server = server;
            this.socket = socket;
            this.sslStream = sslStream;
            Start();
        }

        internal void Stop()
        {
            IrcCore.WriteLine(server, "WriteThread Stop() called");
            isRunning = false;
            thread = null;
        }

        /// <summary>
        /// Lets the SSL stream be swapped after construction; each write uses whichever stream is
        /// set at that moment.
        /// </summary>
        internal SslStream SslStream
        {
            set { sslStream = value; }
        }
        
        internal void WriteRaw(string data)
        {
            try
            {
                // CRLF is added before encoding, so the hook sees the full line as it goes on the
                // wire.
                byte[] bytes = server.Encoding.GetBytes(data + "\r\n");
                var rdata = new IrcCore.RawDataArgs(server, bytes);
                
                server.CallBackBeforeWriteBytes(rdata);
                // A hook that sets the bytes to null or empty drops the line, with no write and no
                // echo.
                if (rdata.Bytes == null || rdata.Bytes.Length < 1)
                    return;

                // False means there was no stream or socket to write to; the line is neither sent
                // nor echoed.
                if (!WriteBytes(rdata.Bytes))
                    return;

                // The echo is decoded from the bytes actually sent, so changes made by the hook
                // appear in it.
                server.CallbackOnWriteLine(server.Encoding.GetString(rdata.Bytes) + "\r\n");
            }
            catch (ThreadAbortException) { }
            catch (Exception extpt)
            {
                IrcCore.WriteLine(server, "WriteRaw SocketWrite error: " + extpt.Message);
                // Errors after Stop, or after another error is already set, are only logged, so
                // the first recorded cause is kept.
                if (isRunning && server != null && server.Error == ServerError.None)
                    server.Error = ServerError.WriteError;
            }
        }

        internal void WriteRawBytes(byte[] data)
        {
            try
            {
                if (!WriteBytes(data))
                    return;

                var sb = new StringBuilder();
                // Each byte is cast straight to a char instead of being decoded with
                // server.Encoding, and no CRLF is added here.
                for (int i = 0; i < data.Length; i++) sb.Append((char)data[i]);
                server.CallbackOnWriteLine(sb.ToString());
            }
            catch (ThreadAbortException) { }
            catch (Exception extpt)
            {
                IrcCore.WriteLine(server, "WriteRawBytes SocketWrite error: " + extpt.Message);
                if (isRunning && server != null && server.Error == ServerError.None)
                    server.Error = ServerError.WriteError;
            }
        }

        internal void Dispose()
        {
            Dispose(true);
        }

        private bool WriteBytes(byte[] bytes)
        {
            // Serializes writes from the loop and from direct callers, so the bytes of two lines
            // never interleave on the connection.
            lock (lockObject)
            {
                if (server.SslConnected)
                {
                    if (sslStream == null)
                        return false;
                    sslStream.Write(bytes);
                }
                else
                {
                    if (socket == null)
                        return false;
                    socket.Send(bytes);
                }
            }
            return true;
        }

        private void Start()
        {
            isRunning = true;
            thread = new Thread(RunLoop) {IsBackground = true, Name = "WriteThread"};
            thread.Start();
        }

        private void RunLoop()
        {
            try
            {
                while (isRunning && server != null && server.Error == ServerError.None && server.IsConnected && socket != null && socket.Connected)
                {
                    // Polls with a sleep instead of a blocking wait, so an empty queue costs one
                    // SendDelay per check.
                    if (server.Outgoing.Count == 0)
                    {
                        Thread.Sleep(IrcCore.SendDelay);
                        continue;
                    }
                    // Items are cast to string; anything else throws InvalidCastException, which
                    // the catch below reports as a write error, ending the loop.
                    var data = (string)server.Outgoing.Dequeue();
                    WriteRaw(data);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception extpt)
            {
                IrcCore.WriteLine(server, "SocketWrite error: " + extpt.Message);
                if (isRunning && server != null && server.Error == ServerError.None)
                    server.Error = ServerError.WriteError;
            }
        }

        /// <summary>
        /// Called with false, it only logs.
        /// </summary>
        private void Dispose(bool disposing)
        {
            IrcCore.WriteLine(server, "WriteThread Dispose() called");
            
            if (!disposing)
                return;

            Stop();
        }
    }
}
