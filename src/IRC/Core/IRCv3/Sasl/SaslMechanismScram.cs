/*
 * Runs the client side of one SCRAM login as a three-call state machine driven by step. The first
 * call sends a fresh nonce and the escaped user name, and the second checks the server-first
 * message, derives the keys from the password and returns the proof while keeping the expected
 * server signature. The third call checks the server's final message against that signature and
 * sets IsAuthenticated. Subclasses choose the HMAC and hash, which fixes the key lengths, and any
 * call after the third returns an empty answer.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace ZensaLix.IRC.Core.IRCv3.Sasl
{
    /// <summary>
    /// The client side of SCRAM (RFC 5802, RFC 7677), without channel binding: client-first,
    /// client-final with the proof, then the check of the server's signature.
    /// </summary>
    internal abstract class SaslMechanismScram : SaslMechanism
    {
        /// <summary>
        /// No channel binding and no authorization identity; the same header is echoed in Base64 as
        /// the c= value of client-final, "biws".
        /// </summary>
        private const string Gs2Header = "n,,";

        private readonly NetworkCredential credential;
        /// <summary>
        /// Counts 0 to 3, so each Challenge call handles the next message, and calls must come in
        /// order.
        /// </summary>
        private int step;
        private string clientNonce;
        /// <summary>
        /// Kept from the first step because the AuthMessage signed in the second step begins with
        /// it.
        /// </summary>
        private string clientFirstBare;
        private byte[] serverSignature;

        protected SaslMechanismScram(NetworkCredential credential)
        {
            this.credential = credential;
        }

        protected abstract HMAC CreateHmac(byte[] key);

        protected abstract HashAlgorithm CreateHash();

        internal override string Challenge(string challenge)
        {
            switch (step)
            {
                case 0:
                {
                    // 24 bytes make a 32-character Base64 nonce with no padding, since 24 / 3 * 4
                    // = 32.
                    var nonce = new byte[24];
                    using (var rng = RandomNumberGenerator.Create())
                        rng.GetBytes(nonce);
                    clientNonce = Convert.ToBase64String(nonce);
                    clientFirstBare = "n=" + EscapeName(credential.UserName) + ",r=" + clientNonce;
                    step = 1;
                    return ToBase64(Gs2Header + clientFirstBare);
                }
                case 1:
                {
                    var serverFirst = FromBase64(challenge);
                    var nonce = GetAttribute(serverFirst, 'r');
                    var salt = Convert.FromBase64String(GetAttribute(serverFirst, 's'));
                    // int.Parse throws when the server sends no i= attribute, since GetAttribute
                    // then returns an empty string.
                    var iterations = int.Parse(GetAttribute(serverFirst, 'i'));
                    // The server's nonce must extend ours, so a reply to some other exchange is
                    // refused.
                    if (!nonce.StartsWith(clientNonce, StringComparison.Ordinal) || iterations < 1)
                        throw new InvalidOperationException("SCRAM: invalid server-first-message");

                    var clientFinalBare = "c=" + ToBase64(Gs2Header) + ",r=" + nonce;
                    // Both sides sign this exact text, so serverFirst is used as decoded,
                    // unchanged.
                    var authMessage = Encoding.UTF8.GetBytes(clientFirstBare + "," + serverFirst + "," + clientFinalBare);

                    var saltedPassword = Hi(Encoding.UTF8.GetBytes((credential.Password ?? string.Empty).Normalize(NormalizationForm.FormKC)), salt, iterations);
                    var clientKey = Hmac(saltedPassword, Encoding.ASCII.GetBytes("Client Key"));
                    byte[] storedKey;
                    using (var hash = CreateHash())
                        storedKey = hash.ComputeHash(clientKey);
                    var clientSignature = Hmac(storedKey, authMessage);
                    // ClientKey and ClientSignature are both HMAC outputs, 20 bytes for SHA-1 and
                    // 32 for SHA-256, so the XOR covers all bytes.
                    var proof = new byte[clientKey.Length];
                    for (var i = 0; i < proof.Length; i++)
                        proof[i] = (byte)(clientKey[i] ^ clientSignature[i]);

                    // Worked out now, while saltedPassword is at hand, and only compared in the
                    // next step.
                    serverSignature = Hmac(Hmac(saltedPassword, Encoding.ASCII.GetBytes("Server Key")), authMessage);
                    step = 2;
                    return ToBase64(clientFinalBare + ",p=" + Convert.ToBase64String(proof));
                }
                case 2:
                {
                    var serverFinal = FromBase64(challenge);
                    // An e= attribute means the server refused the login, so nothing else in the
                    // message is checked.
                    var error = GetAttribute(serverFinal, 'e');
                    if (!string.IsNullOrEmpty(error))
                        throw new InvalidOperationException("SCRAM: server error " + error);
                    if (GetAttribute(serverFinal, 'v') != Convert.ToBase64String(serverSignature))
                        throw new InvalidOperationException("SCRAM: invalid server signature");
                    IsAuthenticated = true;
                    step = 3;
                    return string.Empty;
                }
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Hi() of RFC 5802: PBKDF2 with this mechanism's HMAC and one block of output.
        /// </summary>
        private byte[] Hi(byte[] password, byte[] salt, int iterations)
        {
            // The salt followed by the 32-bit big-endian block number 1, that is 00 00 00 01.
            var first = new byte[salt.Length + 4];
            Array.Copy(salt, first, salt.Length);
            first[first.Length - 1] = 1;

            using (var hmac = CreateHmac(password))
            {
                var u = hmac.ComputeHash(first);
                var result = (byte[])u.Clone();
                // With 4096 iterations this does 4095 more HMACs after U1, XORing each into the
                // result.
                for (var i = 1; i < iterations; i++)
                {
                    u = hmac.ComputeHash(u);
                    for (var j = 0; j < result.Length; j++)
                        result[j] ^= u[j];
                }
                return result;
            }
        }

        private byte[] Hmac(byte[] key, byte[] data)
        {
            using (var hmac = CreateHmac(key))
                return hmac.ComputeHash(data);
        }

        private static string EscapeName(string name)
        {
            // '=' is escaped before ',' so the "=2C" it writes is not escaped again, as in "a,b=c"
            // to "a=2Cb=3Dc".
            return (name ?? string.Empty).Normalize(NormalizationForm.FormKC).Replace("=", "=3D").Replace(",", "=2C");
        }

        private static string GetAttribute(string message, char name)
        {
            foreach (var part in message.Split(','))
            {
                // The first part starting with the letter and '=' wins, and a missing attribute
                // gives an empty string.
                if (part.Length > 1 && part[0] == name && part[1] == '=')
                    return part.Substring(2);
            }
            return string.Empty;
        }

        private static string ToBase64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        private static string FromBase64(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }

    /// <summary>
    /// SCRAM-SHA-1 (RFC 5802).
    /// </summary>
    internal sealed class SaslMechanismScramSha1 : SaslMechanismScram
    {
        internal SaslMechanismScramSha1(NetworkCredential credential)
            : base(credential)
        {
        }

        protected override HMAC CreateHmac(byte[] key)
        {
            return new HMACSHA1(key);
        }

        protected override HashAlgorithm CreateHash()
        {
            return SHA1.Create();
        }
    }

    /// <summary>
    /// SCRAM-SHA-256 (RFC 7677).
    /// </summary>
    internal sealed class SaslMechanismScramSha256 : SaslMechanismScram
    {
        internal SaslMechanismScramSha256(NetworkCredential credential)
            : base(credential)
        {
        }

        protected override HMAC CreateHmac(byte[] key)
        {
            return new HMACSHA256(key);
        }

        protected override HashAlgorithm CreateHash()
        {
            return SHA256.Create();
        }
    }
}
