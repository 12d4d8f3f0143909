/*
 * Builds hexadecimal challenge responses from a username, a password and a server message, in a
 * SHA-1 form and a SHA-256 form of the same scheme. The password is cut to its first 10 characters
 * and hashed. The username is lowercased and folded, the two are joined as "user:hash" and hashed
 * again. The ASCII bytes of that lowercase hex text become the HMAC key for the message.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZensaLix.IRC.Core
{
    internal static class ChallengeAuth
    {
        /// <summary>
        /// HMAC-SHA1 challenge response
        /// </summary>
        internal static string CreateHmac(string username, string password, string message)
        {
            // The key is the 40-character lowercase hex text from CreateHash, not the 20 raw
            // digest bytes.
            var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(CreateHash(username, password)));
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(message)))
            {
                var sb = new StringBuilder();
                var hash = hmac.ComputeHash(stream);

                for (var i = 0; i < hash.Length; i++)
                {
                    // Each of the 20 digest bytes becomes two lowercase hex digits, so the
                    // response is 40 characters long.
                    sb.Append(string.Format("{0:x2}", hash[i]));
                }
                return sb.ToString().ToLower();
            }
        }

        /// <summary>
        /// HMAC-SHA256 challenge response
        /// </summary>
        internal static string CreateHmac2(string username, string password, string message)
        {
            // Same scheme as CreateHmac but with SHA-256, so both the hex key text and the
            // response are 64 characters long.
            var hmac = new HMACSHA256(Encoding.ASCII.GetBytes(CreateHash2(username, password)));
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(message)))
            {
                var sb = new StringBuilder();
                var hash = hmac.ComputeHash(stream);

                for (var i = 0; i < hash.Length; i++)
                {
                    sb.Append(string.Format("{0:x2}", hash[i]));
                }
                return sb.ToString().ToLower();
            }
        }


        private static string CreateHash(string user, string pass)
        {
            // Example: the password "abcdefghijkl" is hashed as "abcdefghij", and a password of 10
            // characters or fewer is used whole.
            return Sha1("" + Replace(user) + ":" + Sha1(pass.Substring(0, pass.Length > 10 ? 10 : pass.Length)));
        }

        private static string CreateHash2(string user, string pass)
        {
            return Sha2("" + Replace(user) + ":" + Sha2(pass.Substring(0, pass.Length > 10 ? 10 : pass.Length)));
        }

        private static string Replace(string text)
        {
            // Lowercases the text and maps [ ] \ ^ to { } | ~, so "Nick[1]" folds to "nick{1}".
            return text.ToLower().Replace('[', '{').Replace(']', '}').Replace(']', '}').Replace('\\', '|').Replace('^', '~');
        }

        private static string Sha1(string text)
        {
            using (var sha1 = new SHA1Managed())
            {
                var sb = new StringBuilder();
                var vals = Encoding.UTF8.GetBytes(text);
                sha1.ComputeHash(vals);
                // The return value of ComputeHash is ignored, and the digest is read back from the
                // Hash property instead.
                vals = sha1.Hash;
                foreach (var b in vals)
                    sb.Append(string.Format("{0:X2}", b));

                return sb.ToString().ToLower();
            }
        }

        private static string Sha2(string text)
        {
            using (var sha1 = new SHA256Managed())
            {
                var sb = new StringBuilder();
                var vals = Encoding.UTF8.GetBytes(text);
                sha1.ComputeHash(vals);
                vals = sha1.Hash;
                foreach (var b in vals)
                    sb.Append(string.Format("{0:X2}", b));

                return sb.ToString().ToLower();
            }
        }
    }
}
