/*
 * SocksHttpWebResponse turns a raw HTTP reply held in a MemoryStream into a WebResponse. The
 * constructor locates the blank line that ends the headers and parses the header lines into
 * Headers. It then moves the body bytes to the front of the same stream, which becomes the
 * response stream. ContentLength is the remaining body length, and an empty body is served as
 * Stream.Null.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ZensaLix.Utils.WebClientProxy
{
    public class SocksHttpWebResponse : WebResponse
    {
        /// <summary>
        /// This is created lazily by the Headers getter, so it exists even when the reply had no
        /// headers.
        /// </summary>
        private WebHeaderCollection httpResponseHeaders;
        /// <summary>
        /// This is the caller's stream, reused after the headers are cut off. It is not copied.
        /// </summary>
        private MemoryStream memoryStream;
        public SocksHttpWebResponse(MemoryStream httpResponseMessage)
        {
            SetHeadersAndResponseContent(httpResponseMessage);
        }

        public override System.IO.Stream GetResponseStream()
        {
            // A zero-length body yields Stream.Null rather than the empty stream.
            if (memoryStream != null && memoryStream.Length != 0)
            {
                return memoryStream;
            }
            else
            {
                return System.IO.Stream.Null;
            }
        }

        public override void Close()
        {
        }

        public override WebHeaderCollection Headers
        {
            get
            {
                if (httpResponseHeaders == null)
                {
                    httpResponseHeaders = new WebHeaderCollection();
                }

                return httpResponseHeaders;
            }
        }

        public override long ContentLength
        {
            get
            {
                if (memoryStream == null)
                    return 0;
                else
                    return memoryStream.Length;
            }
            set
            {
                // The length comes only from the parsed body, so it cannot be set.
                throw new NotSupportedException();
            }
        }
        //Turn bytestream into a string - kinda wasteful if def HTML but need to know where headers end and content begins
        //Then deal with it accordingly at that point
        private void SetHeadersAndResponseContent(MemoryStream responseMessage)
        {

            // If no CR LF CR LF sequence is found, this stays empty, no headers are added, and the
            // whole stream is kept as the body.
            string strResponseMessage = string.Empty;

            byte[] mSearchBuffer = new byte[4];

            responseMessage.Position = 0;
            // The loop reads four bytes at a time and rewinds three after each miss, so the window
            // slides one byte forward and i is the window's start offset. For "HTTP/1.1 200
            // OK\r\n\r\nabc" the match is at i = 15, giving 15 header bytes and a shift of 19,
            // which leaves the body "abc".
            for (var i = 0; i < responseMessage.Length; i++)
            {
                responseMessage.Read(mSearchBuffer, 0, mSearchBuffer.Length);
                if (mSearchBuffer[0] == 13 && mSearchBuffer[1] == 10 && mSearchBuffer[2] == 13 && mSearchBuffer[3] == 10)
                {
                    byte[] headers = new byte[i];

                    responseMessage.Position = 0;
                    responseMessage.Read(headers, 0, i);
                    // Header bytes are decoded with the system default ANSI encoding.
                    strResponseMessage = System.Text.Encoding.Default.GetString(headers);

                    // GetBuffer requires a stream whose buffer is publicly visible. The body is
                    // moved down over the headers and the length is cut, so the stream then holds
                    // only the body.
                    var buffer = responseMessage.GetBuffer();
                    var shift = i + 4;
                    Buffer.BlockCopy(buffer, shift, buffer, 0, (int)responseMessage.Length - shift);
                    responseMessage.SetLength(responseMessage.Length - shift);
                    break;
                }
                else
                {
                    responseMessage.Position = responseMessage.Position - 3;
                }
            }

            string[] lines = strResponseMessage.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Starting at 1 skips the status line.
            for (var i = 1; i < lines.Length; i++)
            {
                var s = lines[i];
                // The split is at the first colon, so values that contain colons, such as times or
                // URLs, stay whole.
                var loc = lines[i].IndexOf(':');
                if (loc > -1)
                    this.Headers.Add(s.Substring(0, loc), s.Substring(loc + 1, s.Length - loc - 1));
                else
                    this.Headers.Add(s, string.Empty);
            }
            // The stream is rewound so readers start at the first body byte.
            responseMessage.Position = 0;
            memoryStream = responseMessage;
        }
    }
}
