/*
 * Converts bytes to and from uuencoded text lines, with no begin or end lines. Encode turns each
 * chunk of up to 45 bytes into one line: a length character, then four characters for each three
 * bytes, with lines joined by '\n'. Decode reverses this line by line and uses each line's length
 * character to drop the padding bytes of the last group. Both return a memory stream rewound to
 * its start.
 */
using System;
using System.IO;
using System.Text;

namespace ZensaLix.Utils
{
    /// <summary>
    /// uuencoding of data without the begin and end lines: each line holds up to 45 bytes, its
    /// first character giving the count; 0 is written as '`'.
    /// </summary>
    internal static class UuCode
    {
        private const int LineBytes = 45;

        internal static MemoryStream Encode(Stream input)
        {
            var output = new MemoryStream();
            var line = new byte[LineBytes];
            int count;
            var first = true;
            // Each Read fills one line; a stream that returns fewer bytes than asked gives a
            // shorter line, and that line's length character records the smaller count.
            while ((count = input.Read(line, 0, LineBytes)) > 0)
            {
                if (!first) output.WriteByte((byte)'\n');
                first = false;
                output.WriteByte(EncodeByte(count));
                // Three bytes become four 6-bit values, each shifted into printable text: "Cat"
                // (0x43 0x61 0x74) gives 16, 54, 5, 52, written as "0V%T". A short last group is
                // padded with zero bytes.
                for (var i = 0; i < count; i += 3)
                {
                    var b0 = line[i];
                    var b1 = i + 1 < count ? line[i + 1] : (byte)0;
                    var b2 = i + 2 < count ? line[i + 2] : (byte)0;
                    output.WriteByte(EncodeByte(b0 >> 2));
                    output.WriteByte(EncodeByte(((b0 << 4) | (b1 >> 4)) & 0x3F));
                    output.WriteByte(EncodeByte(((b1 << 2) | (b2 >> 6)) & 0x3F));
                    output.WriteByte(EncodeByte(b2 & 0x3F));
                }
            }
            output.Position = 0;
            return output;
        }

        internal static MemoryStream Encode(byte[] input)
        {
            return Encode(new MemoryStream(input));
        }

        /// <summary>
        /// Decodes uuencoded lines; a line's count decides how many of its bytes are kept.
        /// </summary>
        internal static MemoryStream Decode(Stream input)
        {
            var output = new MemoryStream();
            string text;
            // The last argument leaves the caller's stream open.
            using (var reader = new StreamReader(input, Encoding.ASCII, false, 1024, true))
            {
                text = reader.ReadToEnd();
            }
            foreach (var rawLine in text.Split('\n'))
            {
                var line = rawLine.TrimEnd('\r');
                if (line.Length == 0) continue;
                // The mask makes '`' decode to 0, the same as a space, so an empty line written
                // either way gives no bytes.
                var count = DecodeChar(line[0]);
                var written = 0;
                for (var i = 1; i + 1 < line.Length && written < count; i += 4)
                {
                    var c0 = DecodeChar(line[i]);
                    var c1 = DecodeChar(line[i + 1]);
                    var c2 = i + 2 < line.Length ? DecodeChar(line[i + 2]) : 0;
                    var c3 = i + 3 < line.Length ? DecodeChar(line[i + 3]) : 0;
                    // The byte casts keep only the low eight bits of each shifted value.
                    var bytes = new[] { (byte)((c0 << 2) | (c1 >> 4)), (byte)((c1 << 4) | (c2 >> 2)), (byte)((c2 << 6) | c3) };
                    for (var j = 0; j < 3 && written < count; j++, written++)
                    {
                        output.WriteByte(bytes[j]);
                    }
                }
            }
            output.Position = 0;
            return output;
        }

        /// <summary>
        /// The bytes without the zero bytes at their end.
        /// </summary>
        internal static byte[] TrimBytes(this byte[] bytes)
        {
            var length = bytes.Length;
            while (length > 0 && bytes[length - 1] == 0) length--;
            // When nothing is trimmed, the same array is returned rather than a copy; an all-zero
            // array gives an empty one.
            if (length == bytes.Length) return bytes;
            var result = new byte[length];
            Array.Copy(bytes, result, length);
            return result;
        }

        private static byte EncodeByte(int value)
        {
            return (byte)(value == 0 ? '`' : value + 32);
        }

        private static int DecodeChar(char c)
        {
            return (c - 32) & 0x3F;
        }
    }
}
