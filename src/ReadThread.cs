/*
 * Reads bytes from a server connection on a background thread, splits them into lines and enqueues
 * each non-empty line onto server.Incoming. The constructor starts the thread right away. The loop
 * runs while the server reports it is connected without error and the socket is still connected.
 * It reads through the SslStream when the server uses SSL and a stream was given, and otherwise
 * from the socket directly. Any failure other than a thread abort sets server.Error and ends the
 * loop. Dispose stops the thread and disposes the server, so this object owns the server's
 * lifetime.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net.Security;
using System.Threading;

namespace ZensaLix {
    public class ReadThread : IDisposable {
        private readonly Server server;
        private readonly Socket socket;
        private readonly SslStream sslStream;
        private Thread thread;

        public ReadThread(Server server, Socket socket, SslStream sslStream) {
            this.server = server;

            this.socket = socket;
            this.sslStream = sslStream;

            // Reading begins as soon as construction finishes; Start is not called separately.
            this.Start();
        }

        ~ReadThread() {
            this.Dispose(false);
        }

        public void Start() {
            this.thread = new Thread(this.RunLoop) { IsBackground = true, Name = "ReadThread" };
            this.thread.Start();
        }

        public void Stop() {
            if (this.thread == null)
                return;
            // Aborting the thread raises ThreadAbortException inside RunLoop, which catches it
            // without setting server.Error.
            this.thread.Abort();
            this.thread = null;
        }

        public void RunLoop() {
            try {
                // The pending partial line is kept across reads, so a line split over two packets
                // is joined. Any text still pending when the loop ends is dropped.
                var sBuffer = new StringBuilder();
                // A single decoder is kept for the whole connection so that a multi-byte UTF-8
                // character split between two reads still decodes correctly.
                Decoder utf8Decoder = null;
                while (this.server != null && !this.server.Error && this.server.IsConnected && this.socket != null && this.socket.Connected) {
                    // Poll with -1 blocks with no timeout until data is readable or the connection
                    // closes, so the loop does not spin. The SSL read blocks by itself.
                    if (!(this.server.IsUsingSSL && this.sslStream != null) && !socket.Poll(-1, SelectMode.SelectRead))
                        continue;

                    // A fresh zeroed buffer each pass; unused bytes stay zero and are dropped
                    // as '\0' below. A zero-byte read means the peer closed the connection.
                    var data = new Byte[4096];
                    int read;
                    if (this.server.IsUsingSSL && this.sslStream != null)
                        read = this.sslStream.Read(data, 0, 4096);
                    else
                        read = this.socket.Receive(data);
                    // A read of zero bytes means the peer closed the connection, and the loop
                    // ends.
                    if (read <= 0)
                        break;

                    var serverEncoding = this.server.Encoding;
                    if (serverEncoding == Encoding.UTF8) {
                        // With exception fallbacks, invalid UTF-8 throws a
                        // DecoderFallbackException instead of producing replacement characters.
                        serverEncoding = Encoding.GetEncoding(serverEncoding.CodePage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
                        if (utf8Decoder == null)
                            utf8Decoder = serverEncoding.GetDecoder();
                        char[] messageData;
                        try {
                            messageData = new char[serverEncoding.GetMaxCharCount(read)];
                            utf8Decoder.GetChars(data, 0, read, messageData, 0);
                        } catch (DecoderFallbackException) {
                            // After a decode error, the decoder's carried state is cleared and the
                            // whole buffer is decoded with the system default code page. Zero
                            // bytes past the read count become '\0' and are skipped.
                            utf8Decoder.Reset();
                            messageData = Encoding.Default.GetChars(data);
                        }
                        foreach (var k in messageData) {
                            switch (k) {
                                case '\0':
                                    continue;
                                // Either CR or LF ends a line. A CRLF pair yields one line because
                                // the second character finds the buffer empty.
                                case '\r':
                                case '\n':
                                    if (sBuffer.Length <= 0)
                                        continue;
                                    this.server.Incoming.Enqueue(sBuffer.ToString());
                                    sBuffer.Remove(0, sBuffer.Length);
                                    continue;
                                default:
                                    sBuffer.Append(k);
                                    continue;
                            }
                        }
                    } else {
                        // Other encodings decode the full 4096-byte buffer with no state carried
                        // between reads, so the unread tail shows up as '\0' characters that are
                        // skipped.
                        var messageData = serverEncoding.GetChars(data);
                        foreach (var k in messageData) {
                            switch (k) {
                                case '\0':
                                    continue;
                                case '\r':
                                case '\n':
                                    if (sBuffer.Length <= 0)
                                        continue;
                                    this.server.Incoming.Enqueue(sBuffer.ToString());
                                    sBuffer.Remove(0, sBuffer.Length);
                                    continue;
                                default:
                                    sBuffer.Append(k);
                                    continue;
                            }
                        }
                    }
                }
            } catch (ThreadAbortException) {
            } catch (Exception ex) {
                // The error flag also stops this loop's condition from passing if it were re-run,
                // and it tells the server that reading failed.
                Tools.SDebug("SocketRead error: " + ex.Message);
                if (this.server != null)
                    this.server.Error = true;
            }
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // From the finalizer nothing is released, because the thread and server may already be
            // finalized.
            if (!disposing) return;
            this.Stop();
            if (this.server != null)
                this.server.Dispose();
        }
    }
}
