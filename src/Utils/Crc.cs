using System.Security.Cryptography;
using System.Text;

namespace ZensaLix.Utils
{
    /// <summary>
    /// CRC-32 (the zip/PNG polynomial 0xEDB88320). The hash bytes are the checksum in little
    /// endian order.
    /// </summary>
    internal sealed class Crc32 : HashAlgorithm
    {
        /// <summary>
        /// The table is built once and shared by every instance; lookups only read it.
        /// </summary>
        private static readonly uint[] Table = CreateTable();

        /// <summary>
        /// The register starts at all ones and is inverted at the end, so empty input gives 0.
        /// </summary>
        private uint crc = 0xFFFFFFFF;

        internal Crc32()
        {
            HashSizeValue = 32;
        }

        /// <summary>
        /// The checksum of the text's UTF-8 bytes.
        /// </summary>
        internal byte[] ComputeHash2(string text)
        {
            // A null string is hashed as the empty string, which gives a checksum of 0.
            return ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public override void Initialize()
        {
            crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (var i = ibStart; i < ibStart + cbSize; i++)
            {
                // This is the reflected table step: the register's low byte XORed with the input
                // byte picks the table entry. The input "123456789" gives 0xCBF43926.
                crc = (crc >> 8) ^ Table[(crc ^ array[i]) & 0xFF];
            }
        }

        protected override byte[] HashFinal()
        {
            var result = System.BitConverter.GetBytes(~crc);
            // Resetting the register here lets the same instance hash another input.
            crc = 0xFFFFFFFF;
            return result;
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                var entry = i;
                for (var j = 0; j < 8; j++)
                {
                    // Each byte value goes through eight shifts, folding in the polynomial
                    // whenever the low bit is 1.
                    entry = (entry & 1) == 1 ? (entry >> 1) ^ 0xEDB88320 : entry >> 1;
                }
                table[i] = entry;
            }
            return table;
        }
    }

    /// <summary>
    /// CRC-64 (the ECMA-182 polynomial, as xz uses it). The hash bytes are the checksum in little
    /// endian order.
    /// </summary>
    internal sealed class Crc64 : HashAlgorithm
    {
        private static readonly ulong[] Table = CreateTable();

        private ulong crc = ulong.MaxValue;

        internal Crc64()
        {
            HashSizeValue = 64;
        }

        /// <summary>
        /// The checksum of the text's UTF-8 bytes.
        /// </summary>
        internal byte[] ComputeHash2(string text)
        {
            return ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public override void Initialize()
        {
            crc = ulong.MaxValue;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (var i = ibStart; i < ibStart + cbSize; i++)
            {
                // This is the same reflected step as in Crc32, on 64 bits. The input "123456789"
                // gives 0x995DC9BBDF1939FA.
                crc = (crc >> 8) ^ Table[(crc ^ array[i]) & 0xFF];
            }
        }

        protected override byte[] HashFinal()
        {
            var result = System.BitConverter.GetBytes(~crc);
            // Resetting the register here lets the same instance be reused.
            crc = ulong.MaxValue;
            return result;
        }

        private static ulong[] CreateTable()
        {
            var table = new ulong[256];
            for (ulong i = 0; i < 256; i++)
            {
                var entry = i;
                for (var j = 0; j < 8; j++)
                {
                    entry = (entry & 1) == 1 ? (entry >> 1) ^ 0xC96C5795D7870F42 : entry >> 1;
                }
                table[i] = entry;
            }
            return table;
        }
    }
}
