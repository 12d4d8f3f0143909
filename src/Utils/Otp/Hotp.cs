using System.Security.Cryptography;

namespace ZensaLix.Utils.Otp
{
    // Source:
    //   https://en.wikipedia.org/wiki/HMAC-based_One-time_Password_Algorithm
    //   https://www.ietf.org/rfc/rfc2104.txt
    //   https://www.ietf.org/rfc/rfc4226.txt
    //   https://www.ietf.org/rfc/rfc6238.txt

    internal class Hotp : Otp
    {
        private readonly int hotpSize;


        /// <summary>
        /// totpSize is the number of digits in the result.
        /// </summary>
        internal Hotp(byte[] secretKey, OtpHashMode mode = OtpHashMode.Sha1, int totpSize = 6)
            : base(secretKey, mode)
        {

            this.hotpSize = totpSize;
        }

        /// <summary>
        /// Computes an HMAC & HOTP value from the given counter value
        /// </summary>
        internal string ComputeHotp(ulong counter)
        {
            // Uses the hash mode given at construction.
            return Compute(counter, HashMode);
        }

        internal string Compute(ulong counter, OtpHashMode mode)
        {
            byte[] hmacComputedHash;
            // HOTP hashes the counter as 8 bytes in big-endian order.
            byte[] counterBytes = KeyUtilities.GetBigEndianBytes(counter);
            ulong otp = CalculateOtp(counterBytes, mode, out hmacComputedHash);
            return Otp.Digits(otp, hotpSize, hmacComputedHash);
        }
    }
}
