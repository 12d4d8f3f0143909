using System;
using System.Text;

namespace ZensaLix.Utils
{
    /// <summary>
    /// Base32 (RFC 4648: A-Z and 2-7, '=' padding), as used for one-time password secrets.
    /// </summary>
    internal static class Base32Encoding
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// Decodes base32 text; case, spaces, dashes and padding are ignored. Throws
        /// ArgumentException for a character outside the alphabet.
        /// </summary>
        internal static byte[] ToBytes(string input)
        {
            if (string.IsNullOrEmpty(input)) return new byte[0];
            input = input.Replace(" ", string.Empty).Replace("-", string.Empty).TrimEnd('=').ToUpperInvariant();
            var bytes = new byte[input.Length * 5 / 8];
            int buffer = 0, bits = 0, index = 0;
            foreach (var c in input)
            {
                var value = Alphabet.IndexOf(c);
                if (value < 0) throw new ArgumentException("Invalid base32 character: " + c);
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    if (index < bytes.Length) bytes[index++] = (byte)(buffer >> bits);
                    buffer &= (1 << bits) - 1;
                }
            }
            return bytes;
        }

        /// <summary>
        /// Encodes bytes as base32 text with '=' padding to a multiple of 8 characters.
        /// </summary>
        internal static string ToString(byte[] input)
        {
            if (input == null || input.Length == 0) return string.Empty;
            var sb = new StringBuilder((input.Length + 4) / 5 * 8);
            int buffer = 0, bits = 0;
            foreach (var b in input)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    sb.Append(Alphabet[(buffer >> bits) & 0x1F]);
                }
                buffer &= (1 << bits) - 1;
            }
            if (bits > 0) sb.Append(Alphabet[(buffer << (5 - bits)) & 0x1F]);
            while (sb.Length % 8 != 0) sb.Append('=');
            return sb.ToString();
        }
    }
}
