using System;
using System.Collections.Generic;
using System.Numerics;

namespace ZensaLix.Utils
{
    /// <summary>
    /// Blowfish in ECB mode with the "old" IRC text format ($decrypt): 12 characters of the
    /// alphabet ./0-9a-zA-Z per 8-byte block, each 32-bit half written low bits first. The
    /// Blowfish start tables are the hexadecimal digits of pi, computed once.
    /// </summary>
    internal sealed class OldBlowfish
    {
        private const string Alphabet = "./0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const int Rounds = 16;

        private static uint[] piWords;

        private readonly uint[] p = new uint[Rounds + 2];
        private readonly uint[] s = new uint[4 * 256];

        /// <summary>
        /// Sets up the cipher for a key of 1 to 56 bytes (longer keys are cut).
        /// </summary>
        internal OldBlowfish(byte[] key)
        {
            if (key == null || key.Length == 0) throw new ArgumentException("key");
            var words = GetPiWords();
            Array.Copy(words, 0, p, 0, p.Length);
            Array.Copy(words, p.Length, s, 0, s.Length);
            var length = Math.Min(key.Length, 56);
            var k = 0;
            for (var i = 0; i < p.Length; i++)
            {
                uint data = 0;
                for (var j = 0; j < 4; j++)
                {
                    data = (data << 8) | key[k];
                    k = (k + 1) % length;
                }
                p[i] ^= data;
            }
            uint left = 0, right = 0;
            for (var i = 0; i < p.Length; i += 2)
            {
                Encrypt(ref left, ref right);
                p[i] = left;
                p[i + 1] = right;
            }
            for (var i = 0; i < s.Length; i += 2)
            {
                Encrypt(ref left, ref right);
                s[i] = left;
                s[i + 1] = right;
            }
        }

        /// <summary>
        /// Decrypts text in the old format; a "+OK " or "mcps " prefix is skipped, and characters
        /// after the last whole block are ignored. Zero bytes at the end are removed.
        /// </summary>
        internal string Decrypt(string text)
        {
            if (text.StartsWith("+OK ", StringComparison.Ordinal)) text = text.Substring(4);
            else if (text.StartsWith("mcps ", StringComparison.Ordinal)) text = text.Substring(5);
            var bytes = new List<byte>();
            for (var pos = 0; pos + 12 <= text.Length; pos += 12)
            {
                uint right = 0, left = 0;
                for (var i = 0; i < 6; i++) right |= (uint)Index(text[pos + i]) << (i * 6);
                for (var i = 0; i < 6; i++) left |= (uint)Index(text[pos + 6 + i]) << (i * 6);
                Decrypt(ref left, ref right);
                for (var i = 0; i < 4; i++) bytes.Add((byte)(left >> (24 - i * 8)));
                for (var i = 0; i < 4; i++) bytes.Add((byte)(right >> (24 - i * 8)));
            }
            return Strings.DecodeString(bytes.ToArray().TrimBytes());
        }

        private static int Index(char c)
        {
            var index = Alphabet.IndexOf(c);
            if (index < 0) throw new FormatException("Invalid character: " + c);
            return index;
        }

        private uint F(uint x)
        {
            return ((s[x >> 24] + s[256 + ((x >> 16) & 0xFF)]) ^ s[512 + ((x >> 8) & 0xFF)]) + s[768 + (x & 0xFF)];
        }

        private void Encrypt(ref uint left, ref uint right)
        {
            for (var i = 0; i < Rounds; i++)
            {
                left ^= p[i];
                right ^= F(left);
                var swap = left;
                left = right;
                right = swap;
            }
            var last = left;
            left = right ^ p[Rounds + 1];
            right = last ^ p[Rounds];
        }

        private void Decrypt(ref uint left, ref uint right)
        {
            for (var i = Rounds + 1; i > 1; i--)
            {
                left ^= p[i];
                right ^= F(left);
                var swap = left;
                left = right;
                right = swap;
            }
            var last = left;
            left = right ^ p[0];
            right = last ^ p[1];
        }

        /// <summary>
        /// The first 1042 32-bit words of the fraction of pi in hexadecimal (243F6A88 ...): the 18
        /// words of the P-array and the four 256-word S-boxes. Computed with Machin's formula,
        /// pi = 16 atan(1/5) - 4 atan(1/239), in fixed point.
        /// </summary>
        private static uint[] GetPiWords()
        {
            if (piWords != null) return piWords;
            const int count = Rounds + 2 + 4 * 256;
            const int bits = count * 32;
            const int guard = 64;
            var one = BigInteger.One << (bits + guard);
            var pi = 16 * ArcTanInverse(5, one) - 4 * ArcTanInverse(239, one);
            var fraction = (pi - 3 * one) >> guard;
            var words = new uint[count];
            var mask = new BigInteger(uint.MaxValue);
            for (var i = 0; i < count; i++)
            {
                words[i] = (uint)((fraction >> (bits - 32 * (i + 1))) & mask);
            }
            piWords = words;
            return words;
        }

        private static BigInteger ArcTanInverse(int x, BigInteger one)
        {
            var sum = BigInteger.Zero;
            var term = one / x;
            var square = x * x;
            for (var k = 0; !term.IsZero; k++)
            {
                if (k % 2 == 0) sum += term / (2 * k + 1);
                else sum -= term / (2 * k + 1);
                term /= square;
            }
            return sum;
        }
    }
}
