using System;
using System.Security.Cryptography;

namespace ZensaLix.Utils.Otp
{
    // Source:
    //   https://www.ietf.org/rfc/rfc4226.txt
    //   https://www.ietf.org/rfc/rfc6238.txt

    /// <summary>
    /// The hash a one-time password is computed with.
    /// </summary>
    internal enum OtpHashMode
    {
        Sha1,
        Sha256,
        Sha384,
        Sha512,
        Md5
    }

    /// <summary>
    /// The part HOTP and TOTP share: the secret key, the HMAC of a counter and its dynamic
    /// truncation to a number of digits (RFC 4226, section 5.3).
    /// </summary>
    internal abstract class Otp
    {
        private readonly byte[] secretKey;

        private readonly OtpHashMode hashMode;

        protected Otp(byte[] secretKey, OtpHashMode mode)
        {
            if (secretKey == null || secretKey.Length == 0) throw new ArgumentException("secretKey");
            this.secretKey = (byte[])secretKey.Clone();
            hashMode = mode;
        }

        /// <summary>
        /// The hash given at construction.
        /// </summary>
        internal OtpHashMode HashMode => hashMode;

        /// <summary>
        /// The HMAC of data with the secret key, dynamically truncated to a 31 bit number.
        /// </summary>
        protected ulong CalculateOtp(byte[] data, OtpHashMode mode, out byte[] hmacComputedHash)
        {
            using (var hmac = CreateHmac(mode))
            {
                hmacComputedHash = hmac.ComputeHash(data);
            }
            var offset = hmacComputedHash[hmacComputedHash.Length - 1] & 0x0F;
            return (ulong)(((hmacComputedHash[offset] & 0x7F) << 24)
                           | (hmacComputedHash[offset + 1] << 16)
                           | (hmacComputedHash[offset + 2] << 8)
                           | hmacComputedHash[offset + 3]);
        }

        /// <summary>
        /// The last digitCount decimal digits of input, padded with zeros. With no digits the
        /// whole HMAC is given as hex.
        /// </summary>
        internal static string Digits(ulong input, int digitCount, byte[] hmacComputedHash)
        {
            if (digitCount <= 0)
            {
                return BitConverter.ToString(hmacComputedHash).Replace("-", string.Empty).ToLowerInvariant();
            }
            var modulo = (ulong)Math.Pow(10, digitCount);
            return (input % modulo).ToString().PadLeft(digitCount, '0');
        }

        private HMAC CreateHmac(OtpHashMode mode)
        {
            switch (mode)
            {
                case OtpHashMode.Sha256:
                    return new HMACSHA256(secretKey);
                case OtpHashMode.Sha384:
                    return new HMACSHA384(secretKey);
                case OtpHashMode.Sha512:
                    return new HMACSHA512(secretKey);
                case OtpHashMode.Md5:
                    return new HMACMD5(secretKey);
                default:
                    return new HMACSHA1(secretKey);
            }
        }
    }

    /// <summary>
    /// Time based one-time passwords (RFC 6238): a HOTP of the number of steps since 1970.
    /// </summary>
    internal class Totp : Otp
    {
        private readonly int totpSize;

        /// <summary>
        /// step is the length of one step in seconds (callers divide the time by it before
        /// ComputeTotp), totpSize the number of digits.
        /// </summary>
        internal Totp(byte[] secretKey, ulong step = 30, OtpHashMode mode = OtpHashMode.Sha1, int totpSize = 6)
            : base(secretKey, mode)
        {
            this.totpSize = totpSize;
        }

        /// <summary>
        /// The password for a step counter (Unix time divided by the step).
        /// </summary>
        internal string ComputeTotp(ulong counter)
        {
            byte[] hmacComputedHash;
            var otp = CalculateOtp(KeyUtilities.GetBigEndianBytes(counter), HashMode, out hmacComputedHash);
            return Digits(otp, totpSize, hmacComputedHash);
        }
    }

    /// <summary>
    /// Byte helpers of the one-time password classes.
    /// </summary>
    internal static class KeyUtilities
    {
        /// <summary>
        /// The counter as 8 bytes, most significant first.
        /// </summary>
        internal static byte[] GetBigEndianBytes(ulong input)
        {
            var bytes = BitConverter.GetBytes(input);
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return bytes;
        }
    }
}
