using System.Collections.Generic;

namespace ZensaLix.IRC.Core
{
    /// <summary>
    /// Cuts a sequence into pieces for line limits, such as the 400-byte AUTHENTICATE payloads.
    /// </summary>
    internal static class Chunks
    {
        /// <summary>
        /// Pieces of at most size items, in order; the last may be shorter, and an empty sequence
        /// gives no pieces.
        /// </summary>
        internal static List<List<T>> ToChunks<T>(this IEnumerable<T> source, int size)
        {
            var chunks = new List<List<T>>();
            List<T> chunk = null;
            foreach (var item in source)
            {
                if (chunk == null || chunk.Count == size)
                {
                    chunk = new List<T>(size);
                    chunks.Add(chunk);
                }
                chunk.Add(item);
            }
            return chunks;
        }
    }
}
