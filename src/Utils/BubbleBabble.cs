using System.Text;

namespace ZensaLix.Utils
{
    /// <summary>
    /// The Bubble Babble encoding of binary data (e.g. certificate fingerprints), which gives
    /// pronounceable words such as "xesef-disof-gytuf-katof-movif-baxux".
    /// </summary>
    internal static class BubbleBabble
    {
        private const string Vowels = "aeiouy";
        private const string Consonants = "bcdfghklmnprstvzx";

        /// <summary>
        /// data must not be null. Empty input still produces the closing round and gives "xexax".
        /// </summary>
        internal static string Convert(byte[] data)
        {
            var sb = new StringBuilder("x");
            var seed = 1;
            // There is one round per byte pair, plus one more. For example, 3 bytes give 2 rounds,
            // and the second round takes the odd last byte.
            var rounds = data.Length / 2 + 1;
            for (var i = 0; i < rounds; i++)
            {
                // A full round consumes a byte pair. The last round of odd-length data takes its
                // single byte and does not update the seed.
                if (i + 1 < rounds || data.Length % 2 != 0)
                {
                    int byte1 = data[2 * i];
                    sb.Append(Vowels[(((byte1 >> 6) & 3) + seed) % 6]);
                    sb.Append(Consonants[(byte1 >> 2) & 15]);
                    sb.Append(Vowels[((byte1 & 3) + seed / 6) % 6]);
                    if (i + 1 < rounds)
                    {
                        int byte2 = data[2 * i + 1];
                        sb.Append(Consonants[(byte2 >> 4) & 15]);
                        sb.Append('-');
                        sb.Append(Consonants[byte2 & 15]);
                        // The seed stays in the range 0..35, so seed / 6 in the closing round
                        // always indexes one of the 6 vowels.
                        seed = (seed * 5 + byte1 * 7 + byte2) % 36;
                    }
                }
                else
                {
                    sb.Append(Vowels[seed % 6]);
                    sb.Append(Consonants[16]);
                    sb.Append(Vowels[seed / 6]);
                }
            }
            sb.Append('x');
            return sb.ToString();
        }
    }
}
