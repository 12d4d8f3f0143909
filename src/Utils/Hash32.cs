/*
 * Computes a 32-bit FNV-1a hash of a string, using only the low byte of each character, so
 * characters differing only above 0xFF hash alike.
 */
using System.Collections.Generic;

namespace ZensaLix.Utils
{
    internal static class Hash32
    {
        #region Public Fields

        private const uint FnvPrime32 = 16777619u;

        private const uint FnvOffset32 = unchecked(2166136261u);
        #endregion Public Fields

        #region Public Methods

        internal static uint To32BitFnv1AHash(string toHash)
        {
            var bytes = new List<byte>();
            var chars = toHash.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                bytes.Add((byte)chars[i]);
            }
            var hash = FnvOffset32;
            foreach (var atom in bytes)
            {
                hash ^= atom; // xor the low 8 bits
                // Multiplication wraps modulo 2^32 in the default unchecked context; an empty
                // string returns the offset basis.
                hash *= FnvPrime32; // multiply by the magic number
            }
            return hash;
        }

        #endregion Public Methods
    }
}
