using ZensaLix.Utils;
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;

namespace ZensaLix.IRC.Core.Threads
{
    internal sealed class ReadThread
    {
        private readonly Server server;
        private readonly Socket socket;
        private SslStream sslStream;
        private Thread thread;
        private bool isRunning;

        internal ReadThread(Server server, Socket socket, SslStream sslStream)
        {
            this.server = server;
            this.socket = socket;
            this.sslStream = sslStream;
            Start();
        }

        internal SslStream SslStream
        {
            set { sslStream = value; }
        }

        internal void Stop()
        {
            IrcCore.WriteLine(server, "ReadThread Stop() called");
            isRunning = false;
            thread = null;
        }

        internal void Dispose()
        {
            Dispose(true);
        }

        private void RunLoop()
        {
            try
            {
                // Holds a partial line across reads, so a line split over several reads is joined
                // before delivery.
                var data = new List<byte>(512);
                while (isRunning && server != null && server.Error == ServerError.None && server.IsConnected && socket != null && socket.Connected)
                {
                    // Because Poll and the SSL read block, Stop only takes effect once data arrives
                    // or the socket closes. Over SSL the stream can hold data already taken off the
                    // socket, which Poll does not see, so the SSL read is not gated on Poll.
                    if (server.SslConnected || socket.Poll(-1, SelectMode.SelectRead)) //timeout -1 = wait forever. blocking using separate thread.
                    {
                        byte[] buffer;
                        int rcount = 0;

                        // Over SSL the socket carries ciphertext, so its Available count says
                        // nothing about readable text; read from the stream instead.
                        if (server.SslConnected)
                        {
                            if (sslStream == null)
                                break;
                            buffer = new byte[1024 * 4]; //4k buffer
                            rcount = sslStream.Read(buffer, 0, buffer.Length);
                            // Zero bytes means the peer closed the connection, or, after
                            // Stop, that our own disconnect shut it down, which is not reported.
                            if (rcount == 0)
                            {
                                IrcCore.WriteLine(server, "SocketRead error: 0 bytes read");
                                if (isRunning)
                                    server.Error = ServerError.ReadError;
                                break;
                            }
                        }
                        else
                        {
                            // Readable with nothing available means the peer closed the
                            // connection, or, after Stop, that our own disconnect shut it down,
                            // which is not reported.
                            if (socket.Available == 0)
                            {
                                IrcCore.WriteLine(server, "SocketRead error: 0 bytes available");
                                if (isRunning)
                                    server.Error = ServerError.ReadError;
                                break;
                            }
                            buffer = new byte[socket.Available];
                            rcount = socket.Receive(buffer);
                        }

                        // Trim to the bytes actually read.
                        buffer = Strings.SliceArray(buffer, rcount);

                        for (int i = 0; i < buffer.Length; i++)
                        {
                            switch (buffer[i])
                            {
                                // NUL and CR are dropped anywhere in the data, not only at line
                                // ends.
                                case 0x00: /*\0*/ continue;
                                case 0x0D: /*\r*/ continue;
                                case 0x0A: /*\n*/
                                    // Lines go out without the LF; an empty line yields an empty
                                    // array.
                                    server.CallbackOnReadLine(data.ToArray(), Scripting.Scripting.ParseLine, true);
                                    data.Clear();
                                    continue;
                            }
                            data.Add(buffer[i]);
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception extpt)
            {
                IrcCore.WriteLine(server, "SocketRead error: " + extpt.Message);
                // Only the first error is recorded, and none after Stop, so a shutdown is not
                // reported as a read failure.
                if (isRunning && server != null && server.Error == ServerError.None)
                    server.Error = ServerError.ReadError;
            }
        }

        private void Start()
        {
            isRunning = true;
            thread = new Thread(RunLoop) {IsBackground = true, Name = "ReadThread"};
            thread.Start();
        }

        private void Dispose(bool disposing)
        {
            IrcCore.WriteLine(server, "ReadThread Dispose() called");
            
            if (!disposing)
                return;

            Stop();
        }
    }
}
