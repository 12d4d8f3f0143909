/*
 * Implements a set of script identifiers and the editbox command. Most methods take the already
 * split identifier parameters, often a trailing property such as ".hex", and the calling Script,
 * and return the identifier's value as text. Many failures are reported through
 * Scripting.ShowScriptError and answered with an empty string, and yes/no answers are the literal
 * strings "$true" and "$false". Several handlers share one indexing scheme, where 0 returns a
 * count and N returns the Nth entry counted from 1. The static hotlink fields hold state that
 * Hotlink reads back, and the private helpers at the end do hashing, colour packing, menu building
 * and alias extraction for the public handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Identd;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;

using ZensaLix.IRC.Core.IRCv3;
using Otp = ZensaLix.Utils.Otp;

namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// The class is static, so the hotlink fields below are shared by every script and keep their
    /// values between calls.
    /// </summary>
    internal static class Other
    {
        /// <summary>
        /// Text of the hotlinked line, which Hotlink returns for "line" when no property is given.
        /// Within this class it is only read, by Hotlink.
        /// </summary>
        internal static string Hotline;
        /// <summary>
        /// Position text that Hotlink returns for "line" with .pos. It is kept as a string, so it
        /// is handed back without any parsing.
        /// </summary>
        internal static string HotlinePos;
        /// <summary>
        /// Hotword and HotWordPos serve "word" in the same way as the line pair: no property gives
        /// the text and .pos gives the position.
        /// </summary>
        internal static string Hotword;
        internal static string HotWordPos;
        /// <summary>
        /// HotChar and HotCharPos serve "char", following the same text and .pos pattern.
        /// </summary>
        internal static string HotChar;
        internal static string HotCharPos;
        /// <summary>
        /// Match, MatchPos and MatchType serve "match". MatchType is the only one with a default,
        /// so .type yields "other" until something assigns it.
        /// </summary>
        internal static string Match;
        internal static string MatchPos;
        internal static string MatchType = "other";

        /// <summary>
        /// Returns a fingerprint of the local client certificate ("p") or of the certificate the
        /// server presented ("s"), chosen by the second parameter. The first parameter names the
        /// hash (md5, sha1, sha256 or sha512). If it starts with '&amp;', it instead names a binary
        /// variable that receives the raw certificate bytes. Properties .babble and .colons change
        /// the output format. A missing certificate, or one that fails to load, yields an empty
        /// string with no error.
        /// </summary>
        internal static string SslHash(List<string> parameters, string property, Script script, int line)
        {
            // Only p and s are accepted, compared case-insensitively. Anything else is reported
            // before any certificate is touched.
            if (!Utils.Strings.Compare(parameters[1], "p", true) &&
                !Utils.Strings.Compare(parameters[1], "s", true))
            {
                Scripting.ShowScriptError(script, "$sslhash: " + Language.InvalidParameters, line);
                return string.Empty;
            }

            System.Security.Cryptography.X509Certificates.X509Certificate2 x509Cert = null;

            if (Utils.Strings.Compare(parameters[1], "p", true))
            {
                // get local certificate
                var certificatePath = ((script.Server.CustomCert) ? script.Server.ClientCertificate : Options.ServerOptions.Certificate);
                // A per-server custom certificate takes priority over the global one. An empty
                // path, or a file that does not exist, leaves x509Cert null, and the null check
                // below then ends the call.
                if (!string.IsNullOrEmpty(certificatePath) && File.Exists(certificatePath))
                {
                    // The password comes from the same source as the path, so a custom certificate
                    // is paired with its own password and the global one with the global password.
                    var certificatePassword = (script.Server.CustomCert) ? script.Server.ClientCertificatePassword : Options.ServerOptions.CertitifcatePassword;
                    try
                    {
                        // A wrong password or an unreadable file makes the constructor throw. The
                        // empty catch turns that into a null certificate, and so into an empty
                        // result rather than a script error.
                        x509Cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(certificatePath, certificatePassword);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                try
                {
                    // Builds a certificate from the one the connection holds. If none is available
                    // the constructor throws, and the catch leaves x509Cert null.
                    x509Cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(script.Server.X509Certificate);
                }
                catch (Exception)
                {
                }
            }

            if (x509Cert == null)
                return string.Empty;

            // A name starting with '&' selects binary output. Any existing binary variable of that
            // name is removed and replaced by one holding the certificate's raw bytes, and the
            // byte count is returned, so no hashing takes place.
            if (parameters[0].StartsWith("&", StringComparison.Ordinal))
            {
                if (script.BinaryVariables.ContainsKey(parameters[0]))
                    script.BinaryVariables.Remove(parameters[0]);
                var userVariable = new UserVariable(parameters[0], string.Empty);
                userVariable.Bvalue.AddRange(x509Cert.GetRawCertData());
                script.BinaryVariables.Add(parameters[0], userVariable);
                return userVariable.Bvalue.Count.ToString();
            }

            switch (parameters[0])
            {
                case "md5":
                    // MD5 is computed over the raw certificate bytes. With .babble the result is
                    // BubbleBabble text, with .colons it is uppercase hex grouped in pairs, and
                    // otherwise it is plain uppercase hex.
                    using (MD5 md5 = new MD5CryptoServiceProvider())
                    {
                        var byt = md5.ComputeHash(x509Cert.GetRawCertData());
                        if (Utils.Strings.Compare(property, ".babble", true))
                            return BubbleBabble.Convert(byt);
                        if (Utils.Strings.Compare(property, ".colons", true))
                        {
                            // The regex appends ':' after every two hex digits and Trim removes
                            // the trailing one. For example "A1B2C3" becomes "A1:B2:C3:" and then
                            // "A1:B2:C3".
                            return Regex.Replace(BitConverter.ToString(byt).Replace("-", string.Empty).ToUpperInvariant(), ".{2}", "$0:").Trim(new char[] { ':' });
                        }
                        return BitConverter.ToString(byt).Replace("-", string.Empty).ToUpperInvariant();
                    }
                // SHA-1 uses the certificate's own GetCertHash, which the framework computes as
                // SHA-1. Only .babble is handled here; every other property breaks out to the
                // shared formatting after the switch.
                case "sha1":
                    if (Utils.Strings.Compare(property, ".babble", true))
                    {
                        return BubbleBabble.Convert(x509Cert.GetCertHash());
                    }
                    break;
                case "sha256":
                    // Same layout as the MD5 case, with SHA-256 over the raw certificate bytes.
                    // The SHA-512 case below repeats it with the larger digest.
                    using (SHA256Managed sha256 = new SHA256Managed())
                    {
                        var bytes = sha256.ComputeHash(x509Cert.GetRawCertData());
                        if (Utils.Strings.Compare(property, ".babble", true))
                            return BubbleBabble.Convert(bytes);
                        if (Utils.Strings.Compare(property, ".colons", true))
                        {
                            return Regex.Replace(BitConverter.ToString(bytes).Replace("-", string.Empty).ToUpperInvariant(), ".{2}", "$0:").Trim(new char[] { ':' });
                        }
                        return BitConverter.ToString(bytes).Replace("-", string.Empty).ToUpperInvariant();
                    }
                case "sha512":
                    using (SHA512Managed sha512 = new SHA512Managed())
                    {
                        var bytes = sha512.ComputeHash(x509Cert.GetRawCertData());
                        if (Utils.Strings.Compare(property, ".babble", true))
                            return BubbleBabble.Convert(bytes);
                        if (Utils.Strings.Compare(property, ".colons", true))
                        {
                            return Regex.Replace(BitConverter.ToString(bytes).Replace("-", string.Empty).ToUpperInvariant(), ".{2}", "$0:").Trim(new char[] { ':' });
                        }
                        return BitConverter.ToString(bytes).Replace("-", string.Empty).ToUpperInvariant();
                    }
                // Returns before any hashing is done and without reporting an error.
                case "ecdsa":
                    return string.Empty; // not supported
                // An unknown hash name with no property gives an empty string silently. With a
                // property it is reported as an invalid parameter.
                default:
                    if (string.IsNullOrEmpty(property))
                        return string.Empty;
                    Scripting.ShowScriptError(script, "$sslhash: " + Language.InvalidParameters, line);
                    return string.Empty;
            }

            // Only the sha1 case reaches this point. GetCertHashString already gives hex, so only
            // upper-casing and optional colon grouping remain.
            if (Utils.Strings.Compare(property, ".colons", true))
            {
                return Regex.Replace(x509Cert.GetCertHashString().ToUpperInvariant(), ".{2}", "$0:").Trim(new char[] { ':' });
            }
            return x509Cert.GetCertHashString().ToUpperInvariant();
        }

        /// <summary>
        /// Looks up an entry of Options.EncodingInfo by the 1-based position in the first
        /// parameter; a non-numeric parameter yields empty. With no property the entry's code page
        /// number is returned. .desc gives the lower-cased display name, .name gives the encoding
        /// name and .id gives the code page again.
        /// </summary>
        internal static string Codepage(List<string> parameters, string property)
        {
            if (!Utils.Num.IsNumeric(parameters[0]))
                return string.Empty;

            // The position is made 0-based here: "1" becomes 0, while "0" becomes -1 and selects
            // the count branch below. Text that ToInt cannot read falls back to -1, becomes -2 and
            // also lands there.
            var num = Utils.Num.ToInt(Utils.Num.ExtractNumber(parameters[0]), -1) - 1;
            if (num < 0)
                return (Options.Options.EncodingInfo.Length + 1).ToString();

            // Positions past the end fall through to the empty result, and so does any property
            // other than the three listed.
            if (num < Options.Options.EncodingInfo.Length)
            {
                if (string.IsNullOrEmpty(property))
                    return Options.Options.EncodingInfo[num].CodePage.ToString();
                switch (property)
                {
                    case ".desc":
                        return Options.Options.EncodingInfo[num].DisplayName.ToLowerInvariant();
                    case ".name":
                        return Options.Options.EncodingInfo[num].Name;
                    case ".id":
                        return Options.Options.EncodingInfo[num].CodePage.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Computes a time-based one-time password. The parameters are, in order: secret, Unix
        /// time, hash name, digit count, step in seconds and secret format letter. Only the secret
        /// is required, and every parameter present must be non-blank. The counter given to the OTP
        /// code is the time divided by the step, so with the default 30-second step a time of 95
        /// gives counter 3.
        /// </summary>
        internal static string Totp(List<string> parameters, Script script, int line)
        {
            // A blank parameter anywhere, even an optional one, is rejected before any default is
            // applied.
            for (var i = 0; i < parameters.Count; i++)
            {
                if (string.IsNullOrEmpty(parameters[i].Trim(' ')))
                {
                    Scripting.ShowScriptError(script, "$totp: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
            }

            // The default time is the current UTC Unix time. It passes through ToString because
            // CastUlong is given a string here.
            var epoch = (long)Date.DateToUnixTime(DateTime.UtcNow);
            var time = Utils.Num.CastUlong(epoch.ToString());
            var hashMode = Otp.OtpHashMode.Sha1;
            var digits = 6;
            var step = (ulong)30;
            var secretFormat = -1; // auto

            // A supplied time replaces the current one, so codes for other moments can be
            // produced. The value first goes through ExtractNumber.
            if (parameters.Count > 1)
                time = Utils.Num.CastUlong(Utils.Num.ExtractNumber(parameters[1]));
            // Hash names are matched case-sensitively. Any name outside the five listed is an
            // error rather than a fallback to SHA-1.
            if (parameters.Count > 2)
            {
                switch (parameters[2])
                {
                    case "sha1":
                        hashMode = Otp.OtpHashMode.Sha1;
                        break;
                    case "sha256":
                        hashMode = Otp.OtpHashMode.Sha256;
                        break;
                    case "sha384":
                        hashMode = Otp.OtpHashMode.Sha384;
                        break;
                    case "sha512":
                        hashMode = Otp.OtpHashMode.Sha512;
                        break;
                    case "md5":
                        hashMode = Otp.OtpHashMode.Md5;
                        break;
                    default:
                        Scripting.ShowScriptError(script, "$totp: " + Language.InvalidParameters, line);
                        return string.Empty;
                }
            }
            if (parameters.Count > 3)
            {
                // Digit counts from 0 to 10 are accepted. A value ToInt cannot read becomes 0,
                // which passes this check.
                digits = Utils.Num.ToInt(Utils.Num.ExtractNumber(parameters[3]), 0);
                if (digits < 0 || digits > 10)
                {
                    Scripting.ShowScriptError(script, "$totp: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
            }
            // A step of 0 is not rejected here. The later division by the step then throws, and
            // the catch at the end reports the usual parameter error.
            if (parameters.Count > 4) step = Utils.Num.CastUlong(Utils.Num.ExtractNumber(parameters[4]));

            // Only x, a and t change the format. Any other letter keeps -1, which means the secret
            // format is guessed further down.
            if (parameters.Count > 5)
            {
                switch (parameters[5])
                {
                    case "x":
                        secretFormat = 1;
                        break; // hex
                    case "a":
                        secretFormat = 2;
                        break; // base32
                    case "t":
                        secretFormat = 0;
                        break; // text
                }
            }

            try
            {
                string totp;
                var text = parameters[0];
                // Spaces are removed before validating or decoding, so grouped secrets such as
                // "JBSW Y3DP" are accepted. The text format and the guessing fallbacks still pass
                // the original text, spaces included, to Encode32.
                string cleanText = text.Replace(" ", string.Empty);
                if (secretFormat == 1)
                {
                    // is valid hex, or it's invalid
                    if (cleanText.Length % 2 == 0 && Regex.IsMatch(cleanText, "^[a-fA-F0-9]+$"))
                    {
                        // Hex needs an even number of digits. Upper-casing before HexToByteArray
                        // lets lower-case digits through. Worked counter: time 60 with step 30
                        // gives counter 2.
                        var totp2 = new Otp.Totp(Strings.HexToByteArray(cleanText.ToUpper()), step: step, mode: hashMode, totpSize: digits);
                        totp = totp2.ComputeTotp((time / step));
                    }
                    else
                    {
                        Scripting.ShowScriptError(script, "$totp: " + Language.InvalidParameters, line);
                        return string.Empty;
                    }

                }
                else if (secretFormat == 2)
                {
                    // is valid base32, or it's invalid
                    if (cleanText.Length > 1 && Regex.IsMatch(cleanText, "^[a-zA-Z2-7]+$"))
                    {
                        // A base32 secret must be at least two characters drawn from A-Z and 2-7,
                        // in either case. The '=' padding character is not in the accepted set.
                        var totp2 = new Otp.Totp(Base32Encoding.ToBytes(cleanText), step: step, mode: hashMode, totpSize: digits);
                        totp = totp2.ComputeTotp((time / step));
                    }
                    else
                    {
                        Scripting.ShowScriptError(script, "$totp: " + Language.InvalidParameters, line);
                        return string.Empty;
                    }
                }
                else
                {
                    // Guessing applies only when no format was given. Lengths 40, 64, 128 or 256
                    // made only of hex digits are decoded as hex. Lengths 16, 26 or 32 made of
                    // base32 characters are decoded as base32. Everything else, including format
                    // t, is used as text through Encode32. For example, a 32-character secret of
                    // letters and the digits 2-7 is base32, but the same length containing an '8'
                    // is text.
                    Otp.Totp totp2;
                    // try to guess the secret format
                    if (secretFormat == -1 && (cleanText.Length == 40 || cleanText.Length == 64 || cleanText.Length == 128 || cleanText.Length == 256))
                    {
                        // could be hex
                        if (Regex.IsMatch(cleanText, "^[a-fA-F0-9]+$"))
                        {
                            totp2 = new Otp.Totp(Strings.HexToByteArray(cleanText.ToUpper()), step: step, mode: hashMode, totpSize: digits);
                        }
                        else
                        {
                            totp2 = new Otp.Totp(Strings.Encode32(text), step: step, mode: hashMode, totpSize: digits);
                        }
                    }
                    else if (secretFormat == -1 && (cleanText.Length == 16 || cleanText.Length == 26 || cleanText.Length == 32))
                    {
                        // could be base32
                        if (Regex.IsMatch(cleanText, "^[a-zA-Z2-7]+$"))
                        {
                            totp2 = new Otp.Totp(Base32Encoding.ToBytes(cleanText), step: step, mode: hashMode, totpSize: digits);
                        }
                        else
                        {
                            totp2 = new Otp.Totp(Strings.Encode32(text), step: step, mode: hashMode, totpSize: digits);
                        }
                    }
                    else
                    {
                        // cannot guess, assume it's ascii
                        totp2 = new Otp.Totp(Strings.Encode32(text), step: step, mode: hashMode, totpSize: digits);
                    }
                    // All three guessed branches share this one computation, with counter time /
                    // step.
                    totp = totp2.ComputeTotp((time / step));
                }
                return totp;
            }
            catch (Exception)
            {
                // Any exception from decoding or OTP generation ends here as a parameter error and
                // an empty result.
                Scripting.ShowScriptError(script, "$totp: " + Language.InvalidParameters, line);
            }
            return string.Empty;
        }


        /// <summary>
        /// Counter-based version of Totp. The parameters are secret, counter, hash name, digit
        /// count and secret format letter. The counter is required and used as given, with no step
        /// division, and the same validation and secret-format guessing as in Totp apply.
        /// </summary>
        internal static string Hotp(List<string> parameters, Script script, int line)
        {
            var hashMode = Otp.OtpHashMode.Sha1;
            var digits = 6;
            var secretFormat = -1; // auto

            for (var i = 0; i < parameters.Count; i++)
            {
                if (string.IsNullOrEmpty(parameters[i].Trim(' ')))
                {
                    Scripting.ShowScriptError(script, "$hotp: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
            }

            // parameters[1] is read without a count check, so callers must pass at least two
            // parameters. A counter with no extractable number is an error.
            var counter = Utils.Num.ExtractNumber(parameters[1]);
            if (string.IsNullOrEmpty(counter))
            {
                Scripting.ShowScriptError(script, "$hotp: " + Language.InvalidParameters, line);
                return string.Empty;
            }

            // The counter reaches ComputeHotp unchanged; for example "7" computes the code for
            // counter 7.
            var hotCounter = Utils.Num.CastUlong(counter);
            if (parameters.Count > 2)
            {
                switch (parameters[2])
                {
                    case "sha1":
                        hashMode = Otp.OtpHashMode.Sha1;
                        break;
                    case "sha256":
                        hashMode = Otp.OtpHashMode.Sha256;
                        break;
                    case "sha384":
                        hashMode = Otp.OtpHashMode.Sha384;
                        break;
                    case "sha512":
                        hashMode = Otp.OtpHashMode.Sha512;
                        break;
                    case "md5":
                        hashMode = Otp.OtpHashMode.Md5;
                        break;
                    default:
                        Scripting.ShowScriptError(script, "$hotp: " + Language.InvalidParameters, line);
                        return string.Empty;
                }
            }
            if (parameters.Count > 3)
            {
                digits = Utils.Num.ToInt(Utils.Num.ExtractNumber(parameters[3]), 0);
                if (digits < 0 || digits > 10)
                {
                    Scripting.ShowScriptError(script, "$hotp: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
            }

            // The format letter sits at index 4 here, one earlier than in Totp, because there is
            // no step parameter.
            if (parameters.Count > 4)
            {
                switch (parameters[4])
                {
                    case "x":
                        secretFormat = 1;
                        break; // hex
                    case "a":
                        secretFormat = 2;
                        break; // base32
                    case "t":
                        secretFormat = 0;
                        break; // text
                }
            }

            // Decoding follows Totp branch for branch: even-length hex for x, base32 characters
            // for a, and the same length-based guessing when no format letter was given.
            try
            {
                string hotp;
                var text = parameters[0];
                string cleanText = text.Replace(" ", string.Empty);
                if (secretFormat == 1)
                {
                    // is valid hex, or it's invalid
                    if (cleanText.Length % 2 == 0 && Regex.IsMatch(cleanText, "^[a-fA-F0-9]+$"))
                    {
                        var hotp2 = new Otp.Hotp(Strings.HexToByteArray(cleanText.ToUpper()), mode: hashMode, totpSize: digits);
                        hotp = hotp2.ComputeHotp(hotCounter);
                    }
                    else
                    {
                        Scripting.ShowScriptError(script, "$hotp: " + Language.InvalidParameters, line);
                        return string.Empty;
                    }

                }
                else if (secretFormat == 2)
                {
                    // is valid base32, or it's invalid
                    if (cleanText.Length > 1 && Regex.IsMatch(cleanText, "^[a-zA-Z2-7]+$"))
                    {
                        var hotp2 = new Otp.Hotp(Base32Encoding.ToBytes(cleanText), mode: hashMode, totpSize: digits);
                        hotp = hotp2.ComputeHotp(hotCounter);
                    }
                    else
                    {
                        Scripting.ShowScriptError(script, "$hotp: " + Language.InvalidParameters, line);
                        return string.Empty;
                    }
                }
                else
                {
                    Otp.Hotp hotp2;
                    // try to guess the secret format
                    if (secretFormat == -1 && (cleanText.Length == 40 || cleanText.Length == 64 || cleanText.Length == 128 || cleanText.Length == 256))
                    {
                        // could be hex
                        if (Regex.IsMatch(cleanText, "^[a-fA-F0-9]+$"))
                        {
                            hotp2 = new Otp.Hotp(Strings.HexToByteArray(cleanText.ToUpper()), mode: hashMode, totpSize: digits);
                        }
                        else
                        {
                            hotp2 = new Otp.Hotp(Strings.Encode32(text), mode: hashMode, totpSize: digits);
                        }
                    }
                    else if (secretFormat == -1 && (cleanText.Length == 16 || cleanText.Length == 26 || cleanText.Length == 32))
                    {
                        // could be base32
                        if (Regex.IsMatch(cleanText, "^[a-zA-Z2-7]+$"))
                        {
                            hotp2 = new Otp.Hotp(Base32Encoding.ToBytes(cleanText), mode: hashMode, totpSize: digits);
                        }
                        else
                        {
                            hotp2 = new Otp.Hotp(Strings.Encode32(text), mode: hashMode, totpSize: digits);
                        }
                    }
                    else
                    {
                        // cannot guess, assume it's ascii
                        hotp2 = new Otp.Hotp(Strings.Encode32(text), mode: hashMode, totpSize: digits);
                    }
                    hotp = hotp2.ComputeHotp(hotCounter);
                }
                return hotp;
            }
            catch
            {
                // Any exception from decoding or hashing is reported once, and the method then
                // returns empty.
                Scripting.ShowScriptError(script, "$hotp: " + Language.InvalidParameters, line);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the current server's key/value map. A whole-number parameter of 0 returns the
        /// entry count, and N returns entry N in the map's enumeration order. Any other text
        /// returns the first key that begins with it, ignoring case. .key gives the key, .value or
        /// no property gives the value, and any other property gives an empty string.
        /// </summary>
        internal static string ServerVariables(List<string> parameters, string property, Script script)
        {
            // With no server attached to the script there is nothing to look up.
            if (script.Server == null)
                return string.Empty;

            if (Utils.Num.IsIntNumeric(parameters[0]))
            {
                var bitem = Utils.Num.ToInt(parameters[0], 0);
                if (bitem == 0)
                    return script.Server.ServerVariables.Count.ToString();
                bitem--;
                if (bitem > -1 && bitem < script.Server.ServerVariables.Count)
                {
                    // The counter starts at -1 and is bumped before the comparison, so the first
                    // key matches index 0, which is the caller's 1.
                    var i = -1;
                    foreach (var item in script.Server.ServerVariables.Keys)
                    {
                        i++;
                        if (i != bitem)
                            continue;
                        // property is lower-cased here, so it must not be null. An empty property
                        // falls into default and returns the value.
                        switch (property.ToLower())
                        {
                            case ".value":
                                return script.Server.ServerVariables[item];
                            case ".key":
                                return item;
                            default:
                                return !string.IsNullOrEmpty(property) ? string.Empty : script.Server.ServerVariables[item];
                        }
                    }
                }
            }
            else
            {
                // This is a prefix match: "NET" matches a key "NETWORK". The first such key in
                // enumeration order wins, even if an exact match comes later.
                foreach (var item in script.Server.ServerVariables.Keys)
                {
                    if (!item.StartsWith(parameters[0], StringComparison.OrdinalIgnoreCase))
                        continue;
                    switch (property.ToLower())
                    {
                        case ".value":
                            return script.Server.ServerVariables[item];
                        case ".key":
                            return item;
                        default:
                            return !string.IsNullOrEmpty(property) ? string.Empty : script.Server.ServerVariables[item];
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns false as soon as a character's code is above 255, so Latin-1 accented letters
        /// still pass. An empty string returns true.
        /// </summary>
        internal static bool IsAscii(string data)
        {
            for (var i = 0; i < data.Length; i++)
            {
                if (data[i] > 255)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the same above-255 test to each byte of the list. An empty list returns true.
        /// </summary>
        internal static bool IsAscii(List<byte> data)
        {
            for (var i = 0; i < data.Count; i++)
            {
                if (data[i] > 255)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Tests whether the text forms valid UTF-8 once it is turned into bytes with the system
        /// default encoding. The decoder is built with an exception fallback, so it throws on the
        /// first invalid sequence, which gives "0"; a clean decode gives "1".
        /// </summary>
        internal static string IsUtf(List<string> parameters)
        {
            var utf8 = System.Text.Encoding.GetEncoding(
                System.Text.Encoding.UTF8.CodePage,
                new System.Text.EncoderExceptionFallback(),
                new System.Text.DecoderExceptionFallback());

            try
            {
                // The decoded string is thrown away; only whether decoding throws matters.
                utf8.GetString(System.Text.Encoding.Default.GetBytes(parameters[0]));
                return "1";
            }
            catch (System.Text.DecoderFallbackException)
            {
                return "0";
            }
        }

        /// <summary>
        /// Reads message tags from the script's $msgtags variable, which counts as empty when
        /// absent or when there is no script. Tags are indexed like ServerVariables. .tag returns
        /// the tag name, while .key and no property return the tag's value.
        /// </summary>
        internal static string Msgtags(List<string> parameters, string property, Script script)
        {
            var tags = string.Empty;
            if (script != null && script.Variables.ContainsKey("$msgtags"))
            {
                tags = script.Variables["$msgtags"];
            }

            MessageTags.Split(tags);
            // MessageTagsArray produces the dictionary that both lookups below walk.
            var tagsArray = MessageTags.MessageTagsArray(tags);

            if (Utils.Num.IsIntNumeric(parameters[0]))
            {
                var bitem = Utils.Num.ToInt(parameters[0], 0);
                if (bitem == 0)
                    return tagsArray.Count.ToString();
                // The counter starts at 0 and increments before the comparison, so position 1 is
                // the first tag. A position past the end, or a negative one, falls through to
                // empty.
                var i = 0;
                foreach (var item in tagsArray.Keys)
                {
                    i++;
                    if (i != bitem)
                        continue;
                    switch (property.ToLower())
                    {
                        case ".tag":
                            return item;
                        case ".key":
                            return tagsArray[item];
                        default:
                            return !string.IsNullOrEmpty(property) ? string.Empty : tagsArray[item];
                    }

                }
            }
            else
            {
                // Non-numeric input returns the first tag whose name starts with it, ignoring
                // case.
                foreach (var item in tagsArray.Keys)
                {
                    if (!item.StartsWith(parameters[0], StringComparison.OrdinalIgnoreCase))
                        continue;
                    switch (property.ToLower())
                    {
                        case ".tag":
                            return item;
                        case ".key":
                            return tagsArray[item];
                        default:
                            return !string.IsNullOrEmpty(property) ? string.Empty : tagsArray[item];
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Exposes environment variables with their names sorted. A position of 0 or less gives the
        /// count, and N gives the Nth sorted name, or its value with .value. A name is matched
        /// case-insensitively and, with no property, returns the value rather than the name.
        /// </summary>
        internal static string Envvar(List<string> parameters, string property)
        {
            // The variable table is fetched again for each use. Its keys are copied into a string
            // array so Array.Sort can order them.
            var keys = new string[Environment.GetEnvironmentVariables().Count];
            Environment.GetEnvironmentVariables().Keys.CopyTo(keys, 0);
            Array.Sort(keys);
            if (Utils.Num.IsIntNumeric(parameters[0]))
            {
                var bitem = Utils.Num.ToInt(parameters[0], 0);
                if (bitem < 1)
                    return Environment.GetEnvironmentVariables().Count.ToString();
                bitem--;
                // A numeric lookup with no property returns the name. The name lookup below
                // returns the value in that case.
                switch (property.ToLower())
                {
                    case ".name":
                        return bitem >= keys.Length ? string.Empty : keys[bitem];
                    case ".value":
                        return bitem >= keys.Length ? string.Empty : Environment.GetEnvironmentVariables()[keys[bitem]].ToString();
                    default:
                        return !string.IsNullOrEmpty(property) ? string.Empty : (bitem >= keys.Length ? string.Empty : keys[bitem]);
                }
            }

            // Linear search through the sorted names; the first case-insensitive exact match
            // decides. Here property is compared as written, without lower-casing.
            for (var i = 0; i < keys.Length; i++)
            {
                if (Utils.Strings.Compare(keys[i], parameters[0], true))
                {
                    switch (property)
                    {
                        case ".name":
                            return keys[i];
                        case ".value":
                            return Environment.GetEnvironmentVariables()[keys[i]].ToString();
                        default:
                            return string.IsNullOrEmpty(property)
                                ? Environment.GetEnvironmentVariables()[keys[i]].ToString()
                                : string.Empty;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the hotlink values stored in the static fields. "event" reads the script's event
        /// variable and defaults to "mouse". For line, word, char and match, .pos returns the
        /// stored position, no property returns the stored text and any other property returns
        /// empty; match also answers .type.
        /// </summary>
        internal static string Hotlink(List<string> parameters, string property, Script script)
        {
            // The selector is lower-cased, so "LINE" works too. Unknown selectors return empty.
            switch (parameters[0].ToLower())
            {
                case "event":
                    return script.Variables.ContainsKey("event") ? script.Variables["event"] : "mouse";
                case "line":
                    if (Utils.Strings.Compare(property, ".pos", true))
                        return HotlinePos;
                    return string.IsNullOrEmpty(property) ? Hotline : string.Empty;
                case "word":
                    if (Utils.Strings.Compare(property, ".pos", true))
                        return HotWordPos;
                    return string.IsNullOrEmpty(property) ? Hotword : string.Empty;
                case "char":
                    if (Utils.Strings.Compare(property, ".pos", true))
                        return HotCharPos;
                    return string.IsNullOrEmpty(property) ? HotChar : string.Empty;
                case "match":
                    if (Utils.Strings.Compare(property, ".pos", true))
                        return MatchPos;
                    if (Utils.Strings.Compare(property, ".type", true))
                        return MatchType;
                    return string.IsNullOrEmpty(property) ? Match : string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds popup menu items from a generator expression. The expression is evaluated
        /// repeatedly with the script's message set to "begin", then "1", "2" and so on, and each
        /// result is turned into an item by the private Submenu overload. Generation stops once an
        /// item evaluates to nothing (after one last pass with "end") or after item 250. It does
        /// nothing unless the script is building a menu.
        /// </summary>
        internal static string Submenu(List<string> parameters, Script script, int line)
        {
            if (!script.Menu)
                return string.Empty;

            var wrap = -1;
            // The wrap count is read only when exactly two parameters are given. Otherwise it
            // stays -1, meaning no wrapping, and leading dots are stripped from item text.
            if (parameters.Count == 2)
            {
                wrap = Utils.Num.ToInt(parameters[1], -1);
            }

            var item = "begin";
            // The current message is saved so it can be restored after the loop has overwritten it
            // for each item.
            var temp = script.Message;
            var tokens = MetaIdentifiers.ParseIdentifiers(parameters[0], false, false, script, 1, false);
            // The expression must parse to a block whose first element is a function call.
            // Anything else produces no items and no error.
            if (tokens.Count == 0 || tokens[0].TokenIdent != Parser.TokenIdent.Block || tokens[0].SubTokens.Count == 0 ||
                tokens[0].SubTokens[0].TokenIdent != Parser.TokenIdent.Function)
            {
                return string.Empty;
            }

            // Trace: "begin" is evaluated first and is always followed by "1". If items 1 to 3
            // give text and item 4 gives nothing, the item becomes "end", "end" is evaluated once
            // more, and the loop stops.
            while (true)
            {
                // The message is replaced, not extended, so the expression sees only the current
                // item.
                script.Message = new[] { item };

                var result = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

                var submenu = Submenu(result, script, wrap, line);

                // Handle: $submenu($read(-s, *someitem*).fname, $iif($prop >= 100, $iif($prop == 100, -, +ec))Some Item)
                if (Utils.Strings.Compare(item, "begin", true))
                {
                    item = "1";
                    continue;
                }
                if (Utils.Strings.Compare(item, "end", true))
                    break;
                if (string.IsNullOrEmpty(submenu.Trim()))
                    item = "end";
                else
                {
                    var val = Utils.Num.ToInt(item, 1) + 1;
                    item = val.ToString();
                    // This cap ends an expression that never returns empty. After item 250 is
                    // evaluated, val becomes 251 and the loop stops.
                    if (val > 250)
                        break;
                }
            }
            script.Message = temp;
            return string.Empty;
        }

        /// <summary>
        /// Evaluates each parameter as script code and joins the results with no separator.
        /// Parameters that are empty or contain only spaces are skipped. For example, parameters
        /// "a" and "b" give "ab".
        /// </summary>
        internal static string Plus(List<string> parameters, Script script, int line)
        {
            var sb = new StringBuilder();
            for (var x = 0; x < parameters.Count; x++)
            {
                if (string.IsNullOrEmpty(parameters[x].Trim(' ')))
                    continue;

                var tokens = MetaIdentifiers.ParseIdentifiers(parameters[x], false, false, null, 1, false);
                var result = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

                sb.Append(result);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Looks up an entry in the nick colour list. A number selects by position: 0 gives the
        /// count, and no property gives the entry's original nick. Other text, when nick colours
        /// are enabled, is matched against each entry's nick list; with no property the entry's
        /// 1-based position, or "0", is returned. The properties below read the chosen entry and
        /// have defaults for when none was found.
        /// </summary>
        internal static string Cnick(List<string> parameters, string property, Script script)
        {
            NickItem nickItem = null;
            if (Utils.Num.IsNumeric(parameters[0]))
            {
                var item = Utils.Num.ToInt(parameters[0], 0);
                if (item == 0)
                    return Options.NicklistColors.NickColorItems.Count.ToString();
                item--;
                // An out-of-range position leaves nickItem null, so later properties give their
                // not-found defaults. Text that ToInt cannot read becomes 0 and returns the count.
                if (Options.NicklistColors.NickColorItems.Count > 0 && item < Options.NicklistColors.NickColorItems.Count)
                    nickItem = Options.NicklistColors.NickColorItems[item];
                if (string.IsNullOrEmpty(property))
                    return nickItem == null ? string.Empty : nickItem.OrgNick;
            }
            else if (Options.NicklistColors.UseNickColors)
            {
                // The nick goes through FormatPattern before comparison. Inside the loop, each
                // entry's "$me" is replaced by the current nick, so an entry can refer to the
                // user's own name.
                var nick = Utils.Strings.FormatPattern(parameters[0]);
                int x = -1;
                var item = 0;
                // The break below leaves only the inner loop, so later entries are still scanned
                // and the last entry that lists the nick wins. For example, a nick listed in
                // entries 2 and 5 returns "5".
                foreach (var ni in Options.NicklistColors.NickColorItems)
                {
                    x++;
                    if (ni.Nicks.Count < 1)
                        continue;
                    for (var i = 0; i < ni.Nicks.Count; i++)
                    {
                        var tNick = ni.Nicks[i];
                        if (script.Server != null)
                            tNick = tNick.Replace("$me", script.Server.Nick);

                        if (!Utils.Strings.Compare(tNick, nick, true))
                            continue;
                        item = x;
                        nickItem = ni;
                        break;
                    }
                }
                if (string.IsNullOrEmpty(property))
                    return nickItem != null ? (item + 1).ToString() : "0";
            }

            switch (property.ToLower())
            {
                case ".color":
                    // Colour 17 and random-colour entries report "1", the same value as when no
                    // entry was found.
                    return nickItem == null || nickItem.Color == 17 || nickItem.RandomColor ? "1" : nickItem.Color.ToString();
                case ".rgbcolor":
                    if (nickItem != null && !string.IsNullOrEmpty(nickItem.RgbColor))
                    {
                        var col = nickItem.GetRgbColor();
                        return ToDouble(col.R, col.G, col.B);
                    }
                    return string.Empty;
                case ".backcolor":
                    return nickItem == null || nickItem.BackColor == 17 || nickItem.RandomColor ? "1" : nickItem.BackColor.ToString();
                case ".rgbbackcolor":
                    if (nickItem != null && !string.IsNullOrEmpty(nickItem.RgbBackColor))
                    {
                        var col = nickItem.GetRgbBackColor();
                        return ToDouble(col.R, col.G, col.B);
                    }
                    return string.Empty;
                case ".modes":
                    return nickItem == null ? string.Empty : nickItem.ChannelModes;
                case ".levels":
                    return nickItem == null ? string.Empty : nickItem.Levels;
                case ".method":
                    return nickItem == null ? string.Empty : nickItem.NickItemMethod.ToString();
                case ".anymode":
                    // The flag properties share one pattern: "$false" when no entry was found or
                    // the flag is off, and "$true" otherwise.
                    return nickItem == null || !nickItem.AnyMode ? "$false" : "$true";
                case ".nomode":
                    return nickItem == null || !nickItem.NoMode ? "$false" : "$true";
                case ".ignore":
                    return nickItem == null || !nickItem.Ignore ? "$false" : "$true";
                case ".op":
                    return nickItem == null || !nickItem.Aop ? "$false" : "$true";
                case ".voice":
                    return nickItem == null || !nickItem.Vop ? "$false" : "$true";
                case ".protect":
                    return nickItem == null || !nickItem.Protect ? "$false" : "$true";
                case ".away":
                    return nickItem == null || !nickItem.Away ? "$false" : "$true";
                case ".notify":
                    return nickItem == null || !nickItem.Notify ? "$false" : "$true";
                case ".abook":
                    return nickItem == null || !nickItem.AddressBook ? "$false" : "$true";
                case ".auto":
                    return nickItem == null || !nickItem.RandomColor ? "$false" : "$true";
                case ".idle":
                    return nickItem == null ? "0" : nickItem.IdleTime.ToString();
                case ".network":
                    // Networks are joined with commas, so an entry with no networks yields an
                    // empty string.
                    return nickItem == null ? string.Empty : string.Join(",", nickItem.Networks.ToArray());
                case ".channel":
                    return nickItem == null ? string.Empty : string.Join(",", nickItem.Networks.ToArray());
                case ".fontbold":
                    // The font properties each test one bit of the FontStyle flags, so an entry
                    // that is both bold and italic answers $true to both.
                    return nickItem == null || (nickItem.FontStyle & System.Drawing.FontStyle.Bold) != System.Drawing.FontStyle.Bold ? "$false" : "$true";
                case ".fontitalic":
                    return nickItem == null || (nickItem.FontStyle & System.Drawing.FontStyle.Italic) != System.Drawing.FontStyle.Italic ? "$false" : "$true";
                case ".fontunderline":
                    return nickItem == null || (nickItem.FontStyle & System.Drawing.FontStyle.Underline) != System.Drawing.FontStyle.Underline ? "$false" : "$true";

            }
            return string.Empty;
        }

        internal static string Boldify(List<string> parameters)
        {
            return string.IsNullOrEmpty(parameters[0]) ? string.Empty :
                (!Client.Messages.BoldiFy ? parameters[0] : "\u0002" + parameters[0] + "\u0002");
        }

        /// <summary>
        /// Protects text from later evaluation by replacing it with a call to this same identifier.
        /// With no property, the text becomes "$unsafe(" + Base64 of its UTF-8 bytes + ").undo".
        /// The Base64 alphabet has no '$', so none of the original identifiers survive. Evaluating
        /// that call with .undo decodes the bytes back. For example, "hi" becomes
        /// "$unsafe(aGk=).undo".
        /// </summary>
        internal static string Unsafe(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            if (Utils.Strings.Compare(property, ".undo", true))
            {
                try
                {
                    // Invalid Base64 makes the catch return an empty string instead of an error.
                    return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parameters[0]));
                }
                catch
                {
                    return string.Empty;
                }
            }
            if (string.IsNullOrEmpty(property))
                return "$unsafe(" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(parameters[0])) + ").undo";
            // Any property other than .undo gives empty.
            return string.Empty;
        }

        internal static string Prompt(List<string> parameters)
        {
            return string.Empty;
        }

        internal static string Ansi2Mirc(string text)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                // An ESC not followed by '[' is dropped with no output. Every character of a
                // recognised sequence, including its final letter, is dropped too.
                if (c == (char)27)
                {
                    if (i + 1 < text.Length && text[i + 1] == '[')
                    {
                        // i now points at the first parameter character. The for loop's own
                        // increment later skips the character where parsing stopped, which is the
                        // sequence's final letter such as 'm'.
                        i += 2; // '[' + 1 for start loop;
                        // Got first number
                        var nums = new List<string>();
                        // A sequence with no leading digit, such as ESC [ m, collects no numbers
                        // and emits nothing. Its first character after '[' is then skipped by the
                        // loop.
                        if (i < text.Length && char.IsNumber(text[i]))
                        {
                            var str = ExtractAnsi(text, ref i);
                            nums.Add(str);

                            // Reads further numbers after each ';'. An empty field, as in ";;",
                            // adds an empty string and then stops the loop, because ExtractAnsi
                            // did not move i.
                            while (true)
                            {
                                if (i < text.Length && text[i] == ';')
                                {
                                    i++; // move past ;
                                }
                                else break;

                                var pos = i;
                                str = ExtractAnsi(text, ref i);
                                nums.Add(str);

                                if (pos == i)
                                    break;
                            }
                        }

                        if (nums.Count > 0)
                        {
                            var fnt = 0;
                            var fg = -1;
                            var bg = -1;
                            for (int x = 0; x < nums.Count; x++)
                            {
                                // Only the first three characters of a field are used. An empty or
                                // unreadable field counts as 0, which changes nothing.
                                var cNum = Utils.Num.ToInt(Strings.SafeSubstring(nums[x], 0, 3), 0);

                                if (fnt == 1)
                                {
                                    if (fg == -1)
                                        fg = 14;
                                    switch (cNum)
                                    {
                                        case 0: // reset
                                        case 2: // bright off
                                        case 5: // blink off
                                        case 6: // inverse off
                                        case 38: // underline off
                                        case 39: // default fg (underline off)
                                        case 98: // default bg
                                        case 99: // default fg
                                            break;
                                        case 1: // bright on
                                            fnt = 1;
                                            break;
                                        case 3: // dim on
                                            fnt = 3;
                                            break;
                                        case 4: // underline on
                                            fnt = 4;
                                            break;
                                        case 7: // inverse
                                            fnt = 7;
                                            break;
                                        case 30: // black text
                                            fg = 14;
                                            break;
                                        case 31: // red text
                                            fg = 4;
                                            break;
                                        case 32: // green text
                                            fg = 9;
                                            break;
                                        case 33: // yellow text
                                            fg = 8;
                                            break;
                                        case 34: // blue text
                                            fg = 12;
                                            break;
                                        case 35: // magenta text
                                            fg = 13;
                                            break;
                                        case 36: // cyan text
                                            fg = 11;
                                            break;
                                        case 37: // white text
                                            fg = 15;
                                            break;
                                        case 40: // black bg
                                            bg = 1;
                                            break;
                                        case 41: // red bg
                                            bg = 5;
                                            break;
                                        case 42: // green bg
                                            bg = 3;
                                            break;
                                        case 43: // yellow bg
                                            bg = 7;
                                            break;
                                        case 44: // blue bg
                                            bg = 2;
                                            break;
                                        case 45: // magenta bg
                                            bg = 6;
                                            break;
                                        case 46: // cyan bg
                                            bg = 10;
                                            break;
                                        case 47: // white bg
                                            bg = 15;
                                            break;
                                        case 91: // bright red text
                                            fg = 4;
                                            break;
                                        case 92: // bright green text
                                            fg = 9;
                                            break;
                                        case 93: // bright yellow text
                                            fg = 8;
                                            break;
                                        case 94: // bright blue text
                                            fg = 12;
                                            break;
                                        case 95: // bright magenta text
                                            fg = 13;
                                            break;
                                        case 96: // bright cyan text
                                            fg = 11;
                                            break;
                                        case 97: // bright white text
                                            fg = 15;
                                            break;
                                        case 100: // bright black bg
                                            bg = 1;
                                            break;
                                        case 101: // bright red bg
                                            bg = 5;
                                            break;
                                        case 102: // bright green bg
                                            bg = 3;
                                            break;
                                        case 103: // bright yellow bg
                                            bg = 7;
                                            break;
                                        case 104: // bright blue bg
                                            bg = 2;
                                            break;
                                        case 105: // bright magenta bg
                                            bg = 6;
                                            break;
                                        case 106: // bright cyan bg
                                            bg = 10;
                                            break;
                                        case 107: // bright white bg
                                            bg = 15;
                                            break;
                                    }
                                }
                                else
                                {
                                    // Without bright, the normal palette applies, so ESC[31m gives
                                    // fg 5. Most background codes also set the foreground to 99,
                                    // while black backgrounds pair with foreground 14. For
                                    // example, ESC[44m gives fg 99 and bg 2.
                                    switch (cNum)
                                    {
                                        case 0: // reset
                                        case 2: // bright off
                                        case 5: // blink off
                                        case 6: // inverse off
                                        case 38: // underline off
                                        case 39: // default fg (underline off)
                                        case 98: // default bg
                                        case 99: // default fg
                                            break;
                                        case 1: // bright on
                                            fnt = 1;
                                            break;
                                        case 3: // dim on
                                            fnt = 3;
                                            break;
                                        case 4: // underline on
                                            fnt = 4;
                                            break;
                                        case 7: // inverse
                                            fnt = 7;
                                            break;
                                        case 31: // red text
                                            fg = 5;
                                            break;
                                        case 32: // Green text
                                            fg = 3;
                                            break;
                                        case 33: // Yellow text
                                            fg = 7;
                                            break;
                                        case 34: // blue text
                                            fg = 2;
                                            break;
                                        case 35: // magenta text
                                            fg = 6;
                                            break;
                                        case 36: // cyan text
                                            fg = 10;
                                            break;
                                        case 37: // white text
                                            fg = 15;
                                            break;
                                        case 40: // black bg
                                            fg = 14;
                                            bg = 1;
                                            break;
                                        case 41: // red bg
                                            fg = 99;
                                            bg = 5;
                                            break;
                                        case 42: // Green bg
                                            fg = 99;
                                            bg = 3;
                                            break;
                                        case 43: // Yellow bg
                                            fg = 99;
                                            bg = 7;
                                            break;
                                        case 44: // blue bg
                                            fg = 99;
                                            bg = 2;
                                            break;
                                        case 45: // magenta bg
                                            fg = 99;
                                            bg = 6;
                                            break;
                                        case 46: // cyan bg
                                            fg = 99;
                                            bg = 10;
                                            break;
                                        case 47: // white bg
                                            fg = 99;
                                            bg = 15;
                                            break;
                                        case 90: // bright black text
                                            fg = 14;
                                            break;
                                        case 91: // bright red text
                                            fg = 4;
                                            break;
                                        case 92: // bright green text
                                            fg = 9;
                                            break;
                                        case 93: // bright yellow text
                                            fg = 8;
                                            break;
                                        case 94: // bright blue text
                                            fg = 12;
                                            break;
                                        case 95: // bright magenta text
                                            fg = 13;
                                            break;
                                        case 96: // bright cyan text
                                            fg = 11;
                                            break;
                                        case 97: // bright white text
                                            fg = 15;
                                            break;
                                        case 100: // bright black bg
                                            fg = 14;
                                            bg = 1;
                                            break;
                                        case 101: // bright red bg
                                            fg = 99;
                                            bg = 5;
                                            break;
                                        case 102: // bright green bg
                                            fg = 99;
                                            bg = 3;
                                            break;
                                        case 103: // bright yellow bg
                                            fg = 99;
                                            bg = 7;
                                            break;
                                        case 104: // bright blue bg
                                            fg = 99;
                                            bg = 2;
                                            break;
                                        case 105: // bright magenta bg
                                            fg = 99;
                                            bg = 6;
                                            break;
                                        case 106: // bright cyan bg
                                            fg = 99;
                                            bg = 10;
                                            break;
                                        case 107: // bright white bg
                                            fg = 99;
                                            bg = 15;
                                            break;
                                    }
                                }
                            }

                            if (fnt != 1)
                            {
                                if (fnt == 3)
                                    sb.Append('\u001D');
                                else if (fnt == 4)
                                    sb.Append('\u001F');
                            }

                            if (fg > -1 || bg > -1)
                            {
                                sb.Append('\u0003');
                                if (fg > -1)
                                    sb.Append(Utils.Strings.ColorPad(fg));
                                if (bg > -1)
                                    sb.Append("," + Utils.Strings.ColorPad(bg));
                            }

                            // Inverse is appended after the colour code, while dim and underline
                            // are written before it.
                            if (fnt == 7)
                                sb.Append('\u0016');
                        }
                    }
                }
                else
                {
                    // Ordinary characters pass through untouched, and so do control codes other
                    // than ESC.
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the run of numeric characters starting at pos and moves pos to the first
        /// non-numeric character, or to the end of the text. If pos is not on a numeric character,
        /// it returns an empty string and leaves pos where it was. char.IsNumber also accepts
        /// non-ASCII numeric characters.
        /// </summary>
        private static string ExtractAnsi(string text, ref int pos)
        {
            var i = pos;
            for (; i < text.Length; i++)
            {
                if (!(char.IsNumber(text[i])))
                {
                    break;
                }
            }
            var str = text.Substring(pos, i - pos);
            pos = i;
            return str;
        }

        internal static string Chat(List<string> parameters)
        {
            return string.Empty;
        }

        /// <summary>
        /// Parses an HTML colour, adding '#' when it is missing, and returns it packed as
        /// blue*65536 + green*256 + red, or as "r,g,b" with .rgb. For example, "ff8000" gives 0 +
        /// 128*256 + 255 = 33023, and .rgb gives "255,128,0". Text that ColorTranslator cannot
        /// parse yields empty.
        /// </summary>
        internal static string HexColor(List<string> parameters, string property)
        {
            try
            {
                var color = System.Drawing.ColorTranslator.FromHtml(((!parameters[0].StartsWith("#", StringComparison.Ordinal)) ? "#" : string.Empty) + parameters[0]);
                if (Utils.Strings.Compare(property, ".rgb", true))
                    return color.R.ToString() + "," + color.G + "," + color.B;
                return (color.B * 65536 + color.G * 256 + color.R).ToString();
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Converts between colour indexes, names and colour values. A number selects an entry of
        /// Client.Messages.OrgMessageColors and returns its packed integer value, or six hex digits
        /// with .hex. A name is resolved to a colour index, which is returned as is, padded by
        /// ColorPad with .dd, or as the current message colour in hex with .hex.
        /// </summary>
        internal static string Color(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0].Trim()))
                return string.Empty;

            if (Utils.Num.IsNumeric(parameters[0]))
            {
                var item = Utils.Num.ToInt(parameters[0], 0);
                // Indexes of 0 or less, or not below both 100 and the list size, fall back to
                // index 0. For example, with 16 colours, "20" returns colour 0.
                if (item <= 0 || item >= Math.Min(100, Client.Messages.OrgMessageColors.Count))
                    item = 0;
                // FromArgb with alpha 0 copies only the RGB channels; the packed integer ignores
                // alpha anyway.
                var col = System.Drawing.Color.FromArgb(0, Client.Messages.OrgMessageColors[item].R,
                    Client.Messages.OrgMessageColors[item].G, Client.Messages.OrgMessageColors[item].B);
                // Index 99 can only be reached when at least 100 colours exist. It takes the
                // list-box text event colour instead of the table value.
                if (item == 99)
                    col = Options.ColorOptions.GetRealEventColor(EventNameColors.ListboxText, 28);
                if (!Utils.Strings.Compare(property, ".hex", true))
                    return (col.B * 65536 + col.G * 256 + col.R).ToString();
                // Substring(1) drops the leading '#' from the HTML form.
                return Utils.Strings.ToHtmlColor(col).Substring(1);
            }

            var cnum = Options.ColorOptions.GetColorFromName(parameters[0].ToLower(), false);
            if (Utils.Strings.Compare(property, ".dd", true))
                return Utils.Strings.ColorPad(cnum);
            if (Utils.Strings.Compare(property, ".hex", true))
                return Utils.Strings.ToHtmlColor(Client.Messages.MessageColors[cnum]).Substring(1);
            return cnum.ToString();
        }

        /// <summary>
        /// Reads Options.ColorOptions.Colors by position and returns the colour packed as an
        /// integer, as "r,g,b" with .rgb, or as hex with .hex. Input with no extractable number
        /// yields empty.
        /// </summary>
        internal static string Ocolor(List<string> parameters, string property)
        {
            var exnum = Utils.Num.ExtractNumber(parameters[0]);
            if (Utils.Num.IsNumeric(exnum))
            {
                var item = Utils.Num.ToInt(exnum, 0);
                // Positions below 1 are raised to 1, and positions at or above the count are
                // lowered to the count.
                if (item <= 0) item = 1;
                else if (item >= Options.ColorOptions.Colors.Count) item = Options.ColorOptions.Colors.Count;
                // The entry is cast to System.Drawing.Color, so the list must hold Color values.
                var optionColor = (System.Drawing.Color)Options.ColorOptions.Colors[item];
                var col = System.Drawing.Color.FromArgb(0, optionColor.R, optionColor.G, optionColor.B);
                switch (property.ToLower())
                {
                    case ".rgb":
                        return col.R.ToString() + "," + col.G + "," + col.B;
                    case ".hex":
                        return Utils.Strings.ToHtmlColor(col).Substring(1);
                    default:
                        return string.IsNullOrEmpty(property) ? (col.B * 65536 + col.G * 256 + col.R).ToString() : string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the wildcard list DccIgnore works on: the accept list for method 0, the ignore
        /// list for method 1, and nothing otherwise. When the feature is off an empty array is
        /// returned, so counts read 0.
        /// </summary>
        private static string[] GetDccList()
        {
            if (!Dcc.EnableDccIgnore)
                return new string[0];

            // Split keeps empty entries, so an empty list string yields one empty wildcard and a
            // count of 1.
            return Dcc.DccIgnoreMethod == 0 ? Dcc.DccAccept.Split(new[] { ',' }) :
                (Dcc.DccIgnoreMethod == 1 ? Dcc.DccIgnore.Split(new[] { ',' }) : new string[0]);
        }

        /// <summary>
        /// Answers whether DCC from an address is ignored. Given a number, it lists the active
        /// wildcards instead: 0 for the count, N for the Nth entry. When the feature is off the
        /// answer is $false.
        /// </summary>
        internal static string DccIgnore(List<string> parameters)
        {
            var exnum = Utils.Num.ExtractNumber(parameters[0]);
            var wildcards = GetDccList();
            if (Utils.Num.IsIntNumeric(exnum))
            {
                var item = Utils.Num.ToInt(exnum, 0);
                if (item < 1)
                    return wildcards.Length.ToString();
                item--;
                return item < wildcards.Length ? wildcards[item] : string.Empty;
            }

            if (!Dcc.EnableDccIgnore)
                return "$false";

            // With method 0 the list holds accepted patterns, so an address that matches none of
            // them is ignored and gets $true. With method 1 the list holds ignored patterns, and a
            // match gives $true.
            if (Dcc.DccIgnoreMethod == 0)
            {
                var found = false;
                for (int i = 0; i < wildcards.Length; i++)
                {
                    if (!Utils.Strings.IsMatch(wildcards[i], parameters[0]))
                        continue;
                    found = true;
                    break;
                }
                return !found ? "$true" : "$false";
            }
            if (Dcc.DccIgnoreMethod == 1)
            {
                for (int i = 0; i < wildcards.Length; i++)
                {
                    if (!Utils.Strings.IsMatch(wildcards[i], parameters[0]))
                        continue;
                    return "$true";
                }
            }
            return "$false";
        }

        /// <summary>
        /// Lists known commands: .builtin gives built-in ones, .aliases gives aliases, no property
        /// gives both, and any other property gives an empty list. A number selects by position,
        /// with 0 or less giving the count. Other text is checked for membership, giving $true or
        /// $false.
        /// </summary>
        internal static string Commands(List<string> parameters, string property)
        {
            // ExtractDecimal runs before the integer test, so the position is taken from the
            // number found inside the parameter.
            var td = Utils.Num.ExtractDecimal(parameters[0]);
            var list = new List<string>();
            switch (property)
            {
                case ".builtin":
                    Options.Options.InitCommands(list, true, false);
                    break;
                case ".aliases":
                    Options.Options.InitCommands(list, false, true);
                    break;
                default:
                    if (string.IsNullOrEmpty(property))
                    {
                        Options.Options.InitCommands(list, true, true);
                    }
                    break;
            }
            if (Utils.Num.IsIntNumeric(td))
            {
                int item = Utils.Num.ToInt(td, 0);
                if (item < 1)
                    return list.Count.ToString();
                item--;
                return item < list.Count ? list[item] : string.Empty;
            }
            // The parameter is lower-cased before an exact Contains check, so it matches entries
            // stored in lower case.
            return list.Contains(parameters[0].ToLower()) ? "$true" : "$false";
        }

        /// <summary>
        /// Reads the state of an input box. "editor" targets the rich text box of the active script
        /// editor form; any other name targets a window of the script's server. With no property
        /// the text is returned. Positions (.currline, .selstart, .selend) are 1-based, and colours
        /// come packed as integers or as "r,g,b".
        /// </summary>
        internal static string Editbox(Script script, List<string> parameters, string property)
        {
            FormWindow win;
            if (Utils.Strings.Compare(parameters[0], "editor", true))
            {
                var f = (System.Windows.Forms.Form.ActiveForm as EditForm);
                if (f == null || f.CustomRichTextBox == null)
                    return string.Empty;
                if (string.IsNullOrEmpty(property))
                    return f.CustomRichTextBox.RealText;
                switch (property.ToLower())
                {
                    case ".currline":
                        var res = f.CustomRichTextBox.GetLineFromCharIndex(f.CustomRichTextBox.SelectionStart) + 1; // zero based index so need to change the result by 1
                        if (res < 1)
                            res = 1;
                        return res.ToString();
                    case ".lines":
                        return (f.CustomRichTextBox.GetLineFromCharIndex(f.CustomRichTextBox.RealText.Length) + 1).ToString();
                    case ".selstart":
                        // With nothing selected and the caret at the start, .selstart and .selend
                        // both give "1". Selecting the first five characters gives 1 and 6.
                        return (f.CustomRichTextBox.SelectionStart + 1).ToString();
                    case ".selend":
                        return (f.CustomRichTextBox.SelectionStart + f.CustomRichTextBox.SelectionLength + 1).ToString();
                    default:
                        return string.Empty;
                }
            }
            if (script.Server == null)
                return string.Empty;
            // A window that cannot be found, or that has no editbox, yields an empty string.
            win = WindowControl.FindWindow(parameters[0], script.Server);
            if (win == null || win.Editbox == null)
                return string.Empty;
            if (string.IsNullOrEmpty(property))
                return win.Editbox.Text;
            switch (property.ToLower())
            {
                case ".currline":
                    var res = win.Editbox.GetLineFromCharIndex(win.Editbox.SelectionStart) + 1; // zero based index so need to change the result by 1
                    if (res < 1)
                        res = 1;
                    return res.ToString();
                case ".lines":
                    return (win.Editbox.GetLineFromCharIndex(win.Editbox.Text.Length) + 1).ToString();
                case ".spellcheckword":
                    return win.Editbox.SpellcheckWord;
                case ".selstart":
                    return (win.Editbox.SelectionStart + 1).ToString();
                case ".selend":
                    return (win.Editbox.SelectionStart + win.Editbox.SelectionLength + 1).ToString();
                case ".color":
                    return (win.Editbox.ForeColor.B * 65536 + win.Editbox.ForeColor.G * 256 + win.Editbox.ForeColor.R).ToString();
                case ".backcolor":
                    return (win.Editbox.BackColor.B * 65536 + win.Editbox.BackColor.G * 256 + win.Editbox.BackColor.R).ToString();
                case ".rgbcolor":
                    return win.Editbox.ForeColor.R + "," + win.Editbox.ForeColor.G + "," + win.Editbox.ForeColor.B;
                case ".rgbbackcolor":
                    return win.Editbox.BackColor.R + "," + win.Editbox.BackColor.G + "," + win.Editbox.BackColor.B;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same lookups as Editbox but for a window's topic box, without line counting or the
        /// spellcheck word. A window without a topic box yields empty.
        /// </summary>
        internal static string Topicbox(Script script, List<string> parameters, string property)
        {
            if (script.Server == null)
                return string.Empty;
            var win = WindowControl.FindWindow(parameters[0], script.Server);
            if (win == null || win.TopicBox == null)
                return string.Empty;
            if (string.IsNullOrEmpty(property))
                return win.TopicBox.Text;
            switch (property.ToLower())
            {
                case ".selstart":
                    return (win.TopicBox.SelectionStart + 1).ToString();
                case ".selend":
                    return (win.TopicBox.SelectionStart + win.TopicBox.SelectionLength + 1).ToString();
                case ".color":
                    return (win.TopicBox.ForeColor.B * 65536 + win.TopicBox.ForeColor.G * 256 + win.TopicBox.ForeColor.R).ToString();
                case ".backcolor":
                    return (win.TopicBox.BackColor.B * 65536 + win.TopicBox.BackColor.G * 256 + win.TopicBox.BackColor.R).ToString();
                case ".rgbcolor":
                    return win.TopicBox.ForeColor.R + "," + win.TopicBox.ForeColor.G + "," + win.TopicBox.ForeColor.B;
                case ".rgbbackcolor":
                    return win.TopicBox.BackColor.R + "," + win.TopicBox.BackColor.G + "," + win.TopicBox.BackColor.B;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Evaluates text as script code one or more times, feeding each result back in for the
        /// next pass. Parameters are joined with single spaces, and a trailing whole-number
        /// parameter gives the number of passes, which defaults to 1.
        /// </summary>
        internal static string Eval(Script script, int line, List<string> parameters, bool testraw)
        {
            int number;
            var sb = new StringBuilder();
            // An empty first parameter with exactly two parameters means the second one is
            // evaluated twice. For example, ("", "$x") runs two passes over "$x".
            if (string.IsNullOrEmpty(parameters[0]) && parameters.Count == 2)
            {
                number = 2;
                sb.Append(parameters[1]);
            }
            else
            {
                var s = parameters.Count;
                // The last parameter counts as the pass number only when there is more than one
                // parameter. So ("$me", "3") evaluates "$me" three times, while ("3") evaluates
                // the text "3" once.
                if (parameters.Count > 1 && Utils.Num.IsIntNumeric(parameters[parameters.Count - 1]))
                {
                    s = parameters.Count - 1;
                    number = Utils.Num.ToInt(parameters[parameters.Count - 1], 1); //extract last parameter as number
                }
                else number = 1;
                for (int i = 0; i < s; i++)
                {
                    // Empty parameters are skipped, but whether a space follows a parameter
                    // depends on its position. An empty last parameter can therefore leave a
                    // trailing space.
                    if (!string.IsNullOrEmpty(parameters[i]))
                    {
                        sb.Append(parameters[i]);
                        if (i < s - 1)
                            sb.Append(" ");
                    }
                }
            }

            // Zero passes return the joined text unevaluated. A negative count also runs no pass,
            // because the loop below does not execute.
            if (number == 0) return sb.ToString(); // just in case they try to do some weird repeats
            for (int xx = 0; xx < number; xx++)
            {
                // slight change in the way patterns are parsed so handle extra closing tags (something common with urls)
                var s = sb.ToString().Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (s.Length != 0)
                {
                    // When the last word is a single character, the text is rebuilt from its
                    // space-separated words, which collapses runs of spaces into one.
                    if (s[s.Length - 1].Length == 1)
                    {
                        sb.Length = 0;
                        sb.Append(String.Join(" ", s, 0, s.Length));
                    }
                }

                // Parsing is done without a script; the caller's script and line are passed only
                // to execution. The buffer is cleared in between, so it ends each pass holding
                // just that pass's result.
                var tokens = MetaIdentifiers.ParseIdentifiers(sb.ToString(), false, false, null, 1, false);
                sb.Length = 0;
                var result = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, testraw);
                sb.Append(result);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Works like Eval but always runs one more pass than requested: no count gives 2 passes
        /// and a trailing "3" gives 4. An empty first parameter returns empty. A trailing "-1"
        /// makes the count 0, which returns the joined text unevaluated.
        /// </summary>
        internal static string EvalNext(Script script, int line, List<string> parameters, bool testraw)
        {
            int number;
            var sb = new StringBuilder();
            if (string.IsNullOrEmpty(parameters[0]))
                return string.Empty;
            var s = parameters.Count;
            if (parameters.Count > 1 && Utils.Num.IsIntNumeric(parameters[parameters.Count - 1]))
            {
                s = parameters.Count - 1;
                number = Utils.Num.ToInt(parameters[parameters.Count - 1], 1) + 1; //extract last parameter as number
            }
            else
                number = 2;
            for (int i = 0; i < s; i++)
            {
                if (string.IsNullOrEmpty(parameters[i]))
                    continue;
                sb.Append(parameters[i]);
                if (i < s - 1)
                    sb.Append(" ");
            }
            if (number == 0) return sb.ToString(); // just in case they try to do some weird repeats
            for (int xx = 0; xx < number; xx++)
            {
                // slight change in the way patterns are parsed so handle extra closing tags (somthing common with urls)
                var s2 = sb.ToString().Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (s2.Length != 0 && s2[s2.Length - 1].Length == 1)
                {
                    sb.Length = 0;
                    sb.Append(String.Join(" ", s2, 0, s2.Length));
                }

                var tokens = MetaIdentifiers.ParseIdentifiers(sb.ToString(), false, false, null, 1, false);
                sb.Length = 0;
                sb.Append(MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, testraw));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Computes a small hash of the text, reduced to the given number of bits. Without a bits
        /// parameter, or with one ToInt cannot read, the text itself is returned. Values outside 2
        /// to 32 give empty.
        /// </summary>
        internal static string Hash(List<string> parameters)
        {
            var bits = parameters.Count > 1 ? Utils.Num.ToInt(parameters[1], -1) : -1;
            if (bits == -1)
                return parameters[0];
            if (bits < 2 || bits > 32)
                return string.Empty;
            ulong hash = 0;
            // For each character, the byte in bits 24-31 is read, then the character code and that
            // byte are added and the whole value is shifted left by 8. The value is a ulong, so
            // bits above 32 are kept until the final mask.
            for (int i = 0; i < parameters[0].Length; i++)
            {
                var high = (uint)((hash & 0xFF000000) >> 24);
                hash += parameters[0][i];
                hash += high;
                hash <<= 8;
            }

            // Runs 32 - bits times. Each step shifts right and adds the dropped low bit back at
            // bit 0. Trace for "a" with 8 bits: the first loop leaves 97 << 8 = 24832; eight
            // shifts give 97, the next eight step down to 1, and the remaining ones keep 1, so the
            // mask gives "1".
            for (int i = 0; i < (32 - bits); i++)
            {
                var leftbit = (uint)(hash & 1);
                hash >>= 1;
                hash += leftbit;
            }

            // The mask keeps the low bits, e.g. 2^8 - 1 = 255 for 8 bits.
            return (hash & ((ulong)Math.Pow(2, bits) - 1)).ToString();
        }

        /// <summary>
        /// Returns a user folder path with a trailing separator for profile, desktop, documents,
        /// music, pictures, videos and downloads. Any other name, or a failed registry read, yields
        /// empty.
        /// </summary>
        internal static string Sysdir(List<string> parameters)
        {
            switch (parameters[0].ToLower())
            {
                case "profile":
                    // SHGetFolderPath writes the folder for the given identifier into this
                    // 260-character buffer.
                    var path = new System.Text.StringBuilder(260);
                    NativeMethods.SHGetFolderPath(IntPtr.Zero, 0x0028, IntPtr.Zero, 0, path);
                    return Utils.Files.TrailingSlash(path.ToString());
                case "desktop":
                    return Utils.Files.TrailingSlash(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                case "documents":
                    return Utils.Files.TrailingSlash(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                case "music":
                    return Utils.Files.TrailingSlash(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
                case "pictures":
                    return Utils.Files.TrailingSlash(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
                case "videos":
                    var vid = new System.Text.StringBuilder(260);
                    NativeMethods.SHGetFolderPath(IntPtr.Zero, 0x000E, IntPtr.Zero, 0, vid);
                    return Utils.Files.TrailingSlash(vid.ToString());
                case "downloads":
                    try
                    {
                        // Reads the folder from the current user's Shell Folders registry key. A
                        // missing value becomes an empty string through the default argument
                        // before TrailingSlash.
                        return Utils.Files.TrailingSlash(
                            Convert.ToString(Microsoft.Win32.Registry.GetValue(
                                "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders",
                                @"{374DE290-123F-4565-9164-39C4925E467B}", string.Empty)));
                    }
                    catch { }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds a highlight entry by position (0 or less gives the count) or by testing text
        /// against each entry's pattern, then returns its text or one of its properties. For text,
        /// control codes are stripped first and the first entry whose pattern matches wins.
        /// </summary>
        internal static string Highlight(List<string> parameters, Script script, string property)
        {
            HighlightItem highlightitem = null;
            if (Utils.Num.IsIntNumeric(parameters[0]))
            {
                var item = Utils.Num.ToInt(parameters[0], 0);
                if (item < 1)
                    return Options.Options.HighlightItems.Count.ToString();
                item--;
                if (item < Options.Options.HighlightItems.Count)
                    highlightitem = Options.Options.HighlightItems[item];
            }
            else
            {
                var text = Utils.Strings.StripAll(parameters[0]);
                var count = Options.Options.HighlightItems.Count;
                for (int i = 0; i < count; i++)
                {
                    var hitem = Options.Options.HighlightItems[i];
                    // A separate Script carries the stripped text, split into words, as its
                    // message, along with the caller's user, channel, server and window.
                    var s = new Script(new CoreScript(string.Empty));
                    s.User = script.User;
                    s.Channel = script.Channel;
                    s.Server = script.Server;
                    s.Message = text.Split(' ');
                    s.Messagex = text.Split(' ');
                    s.ParmMessagex = text.Split(' ');
                    s.Window = script.Window;

                    // The entry's text is evaluated as script code first, so patterns may contain
                    // identifiers.
                    var tokens = MetaIdentifiers.ParseIdentifiers(hitem.Text, false, false, script, 1, true);
                    var finalPattern = MetaIdentifiers.ExecuteIdentifiers(script, 1, tokens, false);
                    MetaRegexExt regex;
                    // A case-sensitive regex entry uses the evaluated pattern as is; a
                    // case-insensitive one is wrapped as /pattern/gi. A plain entry becomes an
                    // escaped literal that must sit between non-word characters or the ends of the
                    // text, with i added when case-insensitive. For example, "bob" matches "hi
                    // bob!" but not "bobby".
                    if (hitem.Regex)
                        regex = new MetaRegexExt(hitem.CaseSensetive ? MetaRegexExt.StripSep(finalPattern) : "/" + MetaRegexExt.StripSep(finalPattern) + "/gi");
                    else
                        regex = new MetaRegexExt("/(*UTF8)(?<=\\W|^)(" + Regex.Escape(finalPattern) +
                                     ")(?=\\W|$)/g" + (!hitem.CaseSensetive ? "i" : ""));
                    // Invalid patterns are skipped rather than reported.
                    if (!regex.ValidRegex || !regex.IsMatch(text)) continue;
                    highlightitem = Options.Options.HighlightItems[i];
                    break;
                }
            }

            if (highlightitem == null)
                return string.Empty;

            if (string.IsNullOrEmpty(property))
                return highlightitem.Text;

            switch (property.ToLower())
            {
                case ".text":
                    return highlightitem.Text;
                case ".backcolor":
                    // Stored colour numbers are one higher than the reported ones, so a stored 5
                    // reports "4". A stored 0 or 100, or RGB colours being disabled, gives an
                    // empty background.
                    return (highlightitem.BackColor - 1) < 0 || highlightitem.BackColor == 100 || !Options.ColorOptions.UseRgbColors ? string.Empty : (highlightitem.BackColor - 1).ToString();
                case ".color":
                    // The foreground falls back to the highlight event colour rather than to
                    // empty.
                    return (highlightitem.Color - 1) < 0 || highlightitem.Color == 100 || !Options.ColorOptions.UseRgbColors
                        ? Options.ColorOptions.EventColors[EventNameColors.Highlight].ToString()
                        : (highlightitem.Color - 1).ToString();
                case ".sound":
                    // Beep mode 1 reports "beep" and mode 2 reports the sound file; other modes
                    // give empty.
                    switch (highlightitem.Beep)
                    {
                        case 1:
                            return "beep";
                        case 2:
                            return highlightitem.SoundFile;
                    }
                    return string.Empty;
                case ".flash":
                    // Flash and tip report their repeat counts only when enabled; otherwise they
                    // give "0".
                    return highlightitem.Flash ? highlightitem.FlashTimes.ToString() : "0";
                case ".tip":
                    return highlightitem.Tip ? highlightitem.TipTimes.ToString() : "0";
                case ".message":
                    return highlightitem.TipMessage;
                case ".command":
                    return highlightitem.Command;
                case ".network":
                    return highlightitem.Network;
                case ".chans":
                case ".channel":
                    return highlightitem.Channel;
                case ".rnick":
                    return string.Join(",", highlightitem.Nicks.ToArray());
                case ".nicks":
                    return (highlightitem.HighlightMethod & HighlightMethod.Nickname) != HighlightMethod.Nickname ? "$false" : "$true";
                case ".regex":
                    return !highlightitem.Regex ? "$false" : "$true";
                case ".cs":
                    return !highlightitem.CaseSensetive ? "$false" : "$true";
                case ".rgbcolor":
                    if (!string.IsNullOrEmpty(highlightitem.RgbColor))
                    {
                        var col = highlightitem.GetRgbColor();
                        return ToDouble(col.R, col.G, col.B);
                    }
                    return string.Empty;
                case ".rgbbackcolor":
                    if (!string.IsNullOrEmpty(highlightitem.RgbBackColor))
                    {
                        var col = highlightitem.GetRgbBackColor();
                        return ToDouble(col.R, col.G, col.B);
                    }
                    return string.Empty;
                case ".fontbold":
                    return (highlightitem.FontStyle & System.Drawing.FontStyle.Bold) != System.Drawing.FontStyle.Bold ? "$false" : "$true";
                case ".fontitalic":
                    return (highlightitem.FontStyle & System.Drawing.FontStyle.Italic) != System.Drawing.FontStyle.Italic ? "$false" : "$true";
                case ".fontunderline":
                    return (highlightitem.FontStyle & System.Drawing.FontStyle.Underline) != System.Drawing.FontStyle.Underline ? "$false" : "$true";
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the ignore list by position (0 gives the count) or finds the first entry whose
        /// mask matches an address. Properties give the note, match text, flags, channels, network
        /// or seconds until automatic removal. No property, or an unknown one, gives the mask.
        /// </summary>
        internal static string Ignore(List<string> parameters, Script script, string property)
        {
            if (Utils.Num.IsNumeric(parameters[0]))
            {
                var num = Utils.Num.ToInt(parameters[0], 0);
                if (num == 0)
                    return Options.Options.IgnoreList.Count.ToString();
                // Negative positions and positions past the end give empty.
                if (num <= 0 || (num - 1) >= Options.Options.IgnoreList.Count) return string.Empty;
                var item = Options.Options.IgnoreList[num - 1];
                // This switch compares property as written, while the address branch below
                // lower-cases it first.
                switch (property)
                {
                    case ".note":
                        return item.Note;
                    case ".text":
                        return item.MatchText;
                    case ".cs":
                        return !item.CaseSensetive ? "$false" : "$true";
                    case ".regex":
                        return !item.Regex ? "$false" : "$true";
                    case ".channel":
                        return string.Join(",", item.Channels.ToArray());
                    case ".network":
                        return item.Network;
                    case ".type":
                        return item.IgnoreFlags.ToString().ToLower().Replace(" ", string.Empty);
                    case ".secs":
                        // Seconds left are rounded from UnsetAt minus now, so an entry past its
                        // time shows a negative number such as -3.
                        return !item.AutoRemove ? "0" : Math.Round((item.UnsetAt - DateTime.Now).TotalSeconds).ToString();
                    default: // mask
                        return item.Mask;
                }
            }

            var scriptNetwork = script.Server != null ? script.Server.Network : string.Empty;
            for (int i = 0; i < Options.Options.IgnoreList.Count; i++)
            {
                var item = Options.Options.IgnoreList[i];
                // Entries without a network apply everywhere. Others apply only when their network
                // equals the script server's network, ignoring case. With no server, scriptNetwork
                // is empty.
                if (string.IsNullOrEmpty(item.Network) || Utils.Strings.Compare(scriptNetwork, item.Network, true))
                {
                    // A leading ':' is trimmed from the address before wildcard matching. Entries
                    // flagged Exclude are skipped here.
                    if (Utils.Strings.IsMatch(item.Mask, parameters[0].TrimStart(':')) &&
                        (item.IgnoreFlags & IgnoreFlags.Exclude) != IgnoreFlags.Exclude)
                    {
                        switch (property.ToLower())
                        {
                            case ".note":
                                return item.Note;
                            case ".text":
                                return item.MatchText;
                            case ".cs":
                                return !item.CaseSensetive ? "$false" : "$true";
                            case ".regex":
                                return !item.Regex ? "$false" : "$true";
                            case ".channel":
                                return string.Join(",", item.Channels.ToArray());
                            case ".network":
                                return item.Network;
                            case ".type":
                                return item.IgnoreFlags.ToString().ToLower().Replace(" ", string.Empty);
                            case ".secs":
                                return !item.AutoRemove ? "0" : Math.Round((item.UnsetAt - DateTime.Now).TotalSeconds).ToString();
                            default: // mask
                                return item.Mask;
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Shows a modal input popup and returns the text it reports. Parameters are read in order:
        /// message, options, a target window (only when the options contain 's'), title, default
        /// text, and any list items.
        /// </summary>
        internal static string Input(List<string> parameters, Script script = null, int line = 0)
        {
            var next = 0;

            var message = parameters[next];
            next++;

            var options = string.Empty;
            if (next < parameters.Count)
            {
                options = parameters[next];
                next++;
            }

            // convert insane numbers to letters
            if (Utils.Strings.Compare(options, "1", false))
                options = "e";
            else if (Utils.Strings.Compare(options, "2", false))
                options = "p";
            else if (Utils.Strings.Compare(options, "4", false))
                options = "o";
            else if (Utils.Strings.Compare(options, "8", false))
                options = "y";
            else if (Utils.Strings.Compare(options, "16", false))
                options = "n";
            else if (Utils.Strings.Compare(options, "32", false))
                options = "v";
            else if (Utils.Strings.Compare(options, "64", false))
                options = "i";
            else if (Utils.Strings.Compare(options, "128", false))
                options = "q";
            else if (Utils.Strings.Compare(options, "256", false))
                options = "w";
            else if (Utils.Strings.Compare(options, "512", false))
                options = "h";

            // The numeric forms above replace the option string only when it is exactly one of
            // those numbers. For example, "8" becomes "y", while "9" or "8e" stay as written.
            // After that, 's' decides whether the next parameter names the owner window.
            var hasTarget = options.IndexOf('s') > -1;
            var t = string.Empty;
            if (hasTarget && next < parameters.Count)
            {
                t = parameters[next];
                next++;
            }

            // The title defaults to the localised input request text when none is given.
            var title = Language.InputRequest;
            var s = string.Empty;
            if (next < parameters.Count)
            {
                title = parameters[next];
                next++;
            }

            var items = new List<string>();

            if (next < parameters.Count)
            {
                s = parameters[next];
                next++;
            }

            // More than one list item needs the 'm' option, while a single item is accepted
            // without it. For example, message, options "e", title, default text and two items is
            // an error unless the options contain m.
            if (next + 1 < parameters.Count && options.IndexOf('m') < 0)
            {
                Scripting.ShowScriptError(script, "$input: " + Language.InvalidParameters, line);
                return string.Empty;
            }

            for (int i = next; i < parameters.Count; i++)
            {
                items.Add(parameters[i]);
            }

            // Owner priority: 'u' uses the active form, then a named target window, then the main
            // form. A target that is not found leaves owner null.
            var owner = Options.Options.MainForm as System.Windows.Forms.Form;
            if (options.IndexOf('u') > -1)
                owner = System.Windows.Forms.Form.ActiveForm;
            else if (!string.IsNullOrEmpty(t))
                owner = WindowControl.FindWindow(t, script != null ? script.Server : null) as System.Windows.Forms.Form;
            var inputbox = new GUI.Popup(owner, title, message, s, options, items);
            // The popup is stored on MainForm.Popup and used through it. The using block disposes
            // it after the dialog has closed and ResultText has been read.
            MainForm.Popup = inputbox;
            using (inputbox)
            {
                MainForm.Popup.ShowDialog(MainForm.GetTopForm(owner));
                return MainForm.Popup.ResultText;
            }
        }

        /// <summary>
        /// Looks up an alias by name in the context of the calling script's file, adding a leading
        /// '/' when missing. With no property it answers $true or $false. .fname and .ftype
        /// describe where the alias lives, .line gives its first line number, and .alias returns a
        /// line of its source text, with 0 giving the line count.
        /// </summary>
        internal static string IsAlias(List<string> parameters, string property, Script script)
        {
            parameters[0] = (!parameters[0].StartsWith("/", StringComparison.Ordinal)) ? "/" + parameters[0] : parameters[0];
            // The optional second parameter picks the source line for .alias and defaults to 1.
            var num = (parameters.Count > 1) ? Utils.Num.ToInt(parameters[1], 0) : 1;
            var alias = Scripting.FindAlias(parameters[0], script != null ? script.FullPath : string.Empty);
            switch (property.ToLower())
            {
                case ".line":
                    return alias != null && alias.Tokens.Count > 0 && alias.Tokens[0].Count > 0 ? alias.Tokens[0][0].Line.ToString() : "1";
                case ".fname":
                    return alias == null ? string.Empty : alias.FullPath;
                case ".ftype":
                    // Aliases whose file is in LoadedAliases are reported as "alias", and others
                    // as "remote".
                    return alias == null ? string.Empty : (!Scripting.LoadedAliases.Contains(alias.FullPath) ? "remote" : "alias");
                case ".alias":
                    if (alias != null)
                    {
                        // The source is read again from disk, starting at the alias's first line
                        // and ending where braces balance, then split into lines.
                        string[] lines = ExtractAlias(alias.FullPath, parameters[0], alias.Tokens.Count > 0 && alias.Tokens[0].Count > 0 ? alias.Tokens[0][0].Line : -1).TrimEnd(new char[0]).Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        if (num == 0)
                            return lines.Length.ToString();
                        num--;
                        if (num > -1 && num < lines.Length && lines.Length > 0)
                            return lines[num];
                    }
                    return string.Empty;
                default:
                    return (alias != null) ? "$true" : "$false";
            }
        }

        /// <summary>
        /// Answers $false for each listed feature name and empty for anything else; no state is
        /// consulted.
        /// </summary>
        internal static string Lock(List<string> parameters)
        {
            switch (parameters[0].ToLower())
            {
                case "send":
                case "get":
                case "chat":
                case "query":
                case "fserv":
                case "channels":
                case "com":
                case "decode":
                case "dll":
                case "run":
                    return "$false";
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a lower-case hex MD5 digest. The second parameter selects the input: 1 reads a
        /// binary variable, 2 reads a file located with FindPath, and anything else, including no
        /// parameter, hashes the text through Encode32. A missing variable or file is reported as
        /// an error.
        /// </summary>
        internal static string Md5(List<string> parameters, Script script, int line)
        {
            var useFile = 0;
            if (parameters.Count > 1)
                useFile = Utils.Num.ToInt(parameters[1], 0);

            // Variable and file modes need a name, but text mode may hash an empty string.
            if (useFile > 0 && string.IsNullOrEmpty(parameters[0]))
            {
                Scripting.ShowScriptError(script, "$md5: " + Language.InvalidParameters, line);
                return string.Empty;
            }

            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                var data = new StringBuilder();
                byte[] strdata;
                switch (useFile)
                {
                    case 1:
                        if (!script.BinaryVariables.ContainsKey(parameters[0]))
                        {
                            Scripting.ShowScriptError(script, "$md5: " + Language.InvalidParameters, line);
                            return string.Empty;
                        }
                        else
                        {
                            // Copy of the variable's bytes is hashed, and the digest is read back
                            // from md5.Hash after ComputeHash.
                            strdata = script.BinaryVariables[parameters[0]].Copy;
                            md5.ComputeHash(strdata);
                            strdata = md5.Hash;
                            foreach (var t in strdata)
                                data.Append(t.ToString("X2"));
                            return data.ToString().ToLower();
                        }
                    case 2:
                        try
                        {
                            var fname = Utils.Files.FindPath(parameters[0]);
                            if (!File.Exists(fname))
                            {
                                Scripting.ShowScriptError(script, "$md5: " + Language.ErrorAccessingFile, line);
                                return string.Empty;
                            }
                            // The file is opened read-only with read sharing. Any I/O exception
                            // becomes a file access error in the catch below.
                            using (FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read))
                                md5.ComputeHash(fs);
                            strdata = md5.Hash;
                            foreach (var t in strdata)
                                data.Append(t.ToString("X2"));
                            return data.ToString().ToLower();
                        }
                        catch (Exception)
                        {
                            Scripting.ShowScriptError(script, "$md5: " + Language.ErrorAccessingFile, line);
                        }
                        return string.Empty;
                    default:
                        strdata = Utils.Strings.Encode32(parameters[0]);
                        md5.ComputeHash(strdata);
                        strdata = md5.Hash;
                        foreach (var t in strdata)
                            data.Append(t.ToString("X2"));
                        return data.ToString().ToLower();
                }
            }
        }

        /// <summary>
        /// Converts between colour forms. Three numbers give the packed integer blue*65536 +
        /// green*256 + red, or hex with .hex. A single number is unpacked to "r,g,b" or hex. The
        /// names face, shadow, hilight, 3dlight, frame and text return system colours as packed
        /// integers.
        /// </summary>
        internal static string Rgb(List<string> parameters, string property)
        {
            if (parameters.Count == 3)
            {
                if (Utils.Strings.Compare(property, ".hex", true))
                {
                    try
                    {
                        // FromArgb throws for channels outside 0 to 255, and the catch turns that
                        // into an empty result. The integer form below performs no such range
                        // check.
                        var col = System.Drawing.Color.FromArgb(Utils.Num.ToInt(Utils.Num.ExtractNumber(parameters[0]), 0),
                            Utils.Num.ToInt(Utils.Num.ExtractNumber(parameters[1]), 0),
                            Utils.Num.ToInt(Utils.Num.ExtractNumber(parameters[2]), 0));
                        return Utils.Strings.ToHtmlColor(col).Substring(1);
                    }
                    catch
                    {
                    }
                    return string.Empty;
                }
                return ToDouble(Utils.Num.ToDouble(Utils.Num.ExtractNumber(parameters[0]), 0),
                    Utils.Num.ToDouble(Utils.Num.ExtractNumber(parameters[1]), 0),
                    Utils.Num.ToDouble(Utils.Num.ExtractNumber(parameters[2]), 0));
            }
            // For example, "65280" unpacks to 0,255,0.
            if (Utils.Num.IsNumeric(parameters[0]))
            {
                var col = FromRgb(parameters[0]);
                if (Utils.Strings.Compare(property, ".hex", true))
                    return Utils.Strings.ToHtmlColor(col).Substring(1);
                return col.R + "," + col.G + "," + col.B;
            }

            switch (parameters[0].ToLower())
            {
                case "face":
                    return ToDouble(System.Drawing.SystemColors.ButtonFace.R, System.Drawing.SystemColors.ButtonFace.G, System.Drawing.SystemColors.ButtonFace.B);
                case "shadow":
                    return ToDouble(System.Drawing.SystemColors.ButtonShadow.R, System.Drawing.SystemColors.ButtonShadow.G, System.Drawing.SystemColors.ButtonShadow.B);
                case "hilight":
                    return ToDouble(System.Drawing.SystemColors.Highlight.R, System.Drawing.SystemColors.Highlight.G, System.Drawing.SystemColors.Highlight.B);
                case "3dlight":
                    return ToDouble(System.Drawing.SystemColors.ControlLight.R, System.Drawing.SystemColors.ControlLight.G, System.Drawing.SystemColors.ControlLight.B);
                case "frame":
                    return ToDouble(System.Drawing.SystemColors.WindowFrame.R, System.Drawing.SystemColors.WindowFrame.G, System.Drawing.SystemColors.WindowFrame.B);
                case "text":
                    return ToDouble(System.Drawing.SystemColors.WindowText.R, System.Drawing.SystemColors.WindowText.G, System.Drawing.SystemColors.WindowText.B);
            }
            return string.Empty;
        }

        internal static System.Drawing.Color FromRgb(string rgb)
        {
            var bytes = BitConverter.GetBytes(Utils.Num.ToLong(rgb, 0));
            // On big-endian hosts the bytes are reversed first, so the low-order byte is still
            // read as red.
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            var red = bytes[0];
            var green = bytes[1];
            var blue = bytes[2];

            if (red < 0) red = 0;
            if (red > 255) red = 255;
            if (green < 0) green = 0;
            if (green > 255) green = 255;
            if (blue < 0) blue = 0;
            if (blue > 255) blue = 255;

            return System.Drawing.Color.FromArgb(red, green, blue);
        }

        /// <summary>
        /// Looks up a saved server and reports one of its settings. "-1" selects the server of the
        /// selected window. A number selects by position across all saved networks, optionally
        /// limited to the network named in the second parameter. Other text is matched against host
        /// names. If "-1" finds no saved entry, the live connection's settings are reported
        /// instead.
        /// </summary>
        internal static string Server(List<string> parameters, string property)
        {
            Options.Networks.NetworkServer networkServer = null;
            Options.Networks.Network network = null;
            var activeWindow = Utils.Strings.Compare(parameters[0], "-1", false);
            Server server = null;
            if (activeWindow)
            {
                // The "-1" form is swapped for that window's network label, which is then looked
                // up like other text. If the window has no server the parameter stays empty.
                parameters[0] = string.Empty;
                var fw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                if (fw != null && fw.Server != null)
                {
                    server = fw.Server;
                    parameters[0] = fw.Server.NetworkLabel;
                }
            }

            if (Utils.Num.IsIntNumeric(parameters[0]))
            {
                var bitem = Utils.Num.ToInt(parameters[0], 0);
                var x = 0;
                // A position of 0 or less gives the number of servers. For example, networks with
                // 2 and 3 servers give "5", or "3" when filtered to the second network.
                if (bitem < 1)
                {
                    foreach (var net in Options.Networks.SavedNetworks)
                    {
                        if (parameters.Count == 1 || Utils.Strings.Compare(net.Name, parameters[1], true))
                            x += net.Servers.Count;
                    }
                    return x.ToString();
                }

                // Servers are counted network by network. With 2 and 3 servers, position 4 is the
                // second server of the second network.
                foreach (var net in Options.Networks.SavedNetworks)
                {
                    if (x >= bitem)
                        break;
                    if (parameters.Count == 1 || Utils.Strings.Compare(net.Name, parameters[1], true))
                    {
                        foreach (var server2 in net.Servers)
                        {
                            x++;
                            if (x != bitem)
                                continue;
                            networkServer = server2;
                            network = net;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Host names are compared whole and case-insensitively, and the first match in
                // saved order wins.
                foreach (var net in Options.Networks.SavedNetworks)
                {
                    if (networkServer != null)
                        break;
                    if (parameters.Count > 1 && !Utils.Strings.Compare(net.Name, parameters[1], true))
                        continue;

                    foreach (var server2 in net.Servers)
                    {
                        if (!Utils.Strings.Compare(server2.Hostname, parameters[0], true))
                            continue;
                        networkServer = server2;
                        network = net;
                        break;
                    }
                }
            }

            // The live Server fallback needs both the -1 selector and a window with a server.
            // Otherwise an unmatched lookup returns empty.
            if (networkServer == null & activeWindow && server != null)
            {
                switch (property)
                {
                    case ".desc":
                        return string.Empty;
                    case ".port":
                        return server.Port.ToString();
                    case ".group":
                        return server.Network;
                    case ".pass":
                        return server.Password;
                    case ".ssl":
                        return !server.IsUsingSsl ? "$false" : "$true";
                    case ".tls":
                        return !server.IsUsingTls ? "$false" : "$true";
                    case ".method":
                        switch (server.LoginMethod)
                        {
                            case LoginMethod.Sasl:
                                return "sasl";
                            case LoginMethod.External:
                                return "external";
                            case LoginMethod.MsgNickserv:
                                return "msg";
                            case LoginMethod.Nickserv:
                                return "nickserv";
                            case LoginMethod.Auth:
                                return "auth";
                            case LoginMethod.Scram:
                                return "scram";
                            default:
                                return "pass";
                        }
                    case ".methodpass":
                        return server.LoginPassword;
                    case ".methoduser":
                        return server.LoginUsername;
                    case ".mnick":
                        return server.Nick;
                    case ",key": // for /didtok when selecting key/cert
                        return server.ClientCertificate;
                    case ".itype":
                        return "local";
                    case ".keytype":
                        return !server.CustomCert ? "global" : "local";
                    case ".nick":
                        return server.Nick;
                    case ".anick":
                        return server.PrefNick2;
                    case ".email":
                        return Identd.Identd.IdentNick + "@chatclient.example";
                    case ".user":
                        return server.UserNick;
                    case ".encoding":
                        return server.Encoding.ToString();
                    default:
                        return string.IsNullOrEmpty(property) ? server.Host : string.Empty;
                }
            }

            if (networkServer == null) return string.Empty;
            switch (property)
            {
                case ".desc":
                    return networkServer.Description;
                case ".port":
                    return networkServer.Ports;
                case ".group":
                    return network.Name;
                case ".pass":
                    return network.Password;
                case ".ssl":
                    // SSL is reported when the flag is set or the port list starts with '+'; TLS
                    // is checked the same way with '*'.
                    return !networkServer.Ssl && !networkServer.Ports.StartsWith("+", StringComparison.Ordinal) ? "$false" : "$true";
                case ".tls":
                    if (!networkServer.Tls && !networkServer.Ports.StartsWith("*", StringComparison.Ordinal))
                        return "$false";
                    return "$true";
                case ".method":
                    switch (network.LoginMethod)
                    {
                        case LoginMethod.Sasl:
                            return "sasl";
                        case LoginMethod.External:
                            return "external";
                        case LoginMethod.MsgNickserv:
                            return "msg";
                        case LoginMethod.Nickserv:
                            return "nickserv";
                        case LoginMethod.Auth:
                            return "auth";
                        case LoginMethod.Scram:
                            return "scram";
                        default:
                            return "pass";
                    }
                case ".methodpass":
                    return network.LoginPassword;
                case ".methoduser":
                    return network.LoginUsername;
                case ".mnick":
                    return network.Nick;
                case ",key":
                    return network.Certificate;
                case ".itype":
                    return "local";
                case ".keytype":
                    return !network.GlobalClientCert ? "local" : "global";
                case ".nick":
                    return network.Nick;
                case ".anick":
                    // Only the first alternate nick is reported, and an empty list gives an empty
                    // string.
                    return network.AltNicks.Count <= 0 ? string.Empty : network.AltNicks[0];
                case ".email":
                    return Identd.Identd.IdentNick + "@chatclient.example";
                case ".user":
                    return network.Username;
                case ".encoding":
                    return network.Encoding.ToString();
                default:
                    return string.IsNullOrEmpty(property) ? networkServer.Hostname : string.Empty;
            }
        }

        /// <summary>
        /// Returns a lower-case hex SHA-1 digest, with the same input modes as Md5: 1 for a binary
        /// variable, 2 for a file, and anything else for text.
        /// </summary>
        internal static string Sha1(List<string> parameters, Script script, int line)
        {
            int number = 0;
            if (parameters.Count > 1)
                number = Utils.Num.ToInt(parameters[1], 0);


            using (SHA1Managed SHA1 = new SHA1Managed())
            {
                var data = new StringBuilder();
                byte[] strdata;
                switch (number)
                {
                    case 1: // variable
                        if (!script.BinaryVariables.ContainsKey(parameters[0]))
                        {
                            Scripting.ShowScriptError(script, "$sha1: " + Language.InvalidParameters, line);
                            return string.Empty;
                        }
                        else
                        {
                            strdata = script.BinaryVariables[parameters[0]].Copy;
                            SHA1.ComputeHash(strdata);
                            strdata = SHA1.Hash;
                            foreach (var t in strdata)
                                data.Append(t.ToString("X2"));
                            return data.ToString().ToLower();
                        }
                    case 2: // file
                        try
                        {
                            var fname = Utils.Files.FindPath(parameters[0]);
                            // The empty-name check runs after FindPath. A path that cannot be
                            // opened is reported by the catch as a file access error.
                            if (string.IsNullOrEmpty(parameters[0]))
                            {
                                Scripting.ShowScriptError(script, "$sha1: " + Language.InvalidParameters, line);
                                return string.Empty;
                            }
                            using (FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read))
                                SHA1.ComputeHash(fs);
                            strdata = SHA1.Hash;
                            foreach (var t in strdata)
                                data.Append(t.ToString("X2"));
                            return data.ToString().ToLower();
                        }
                        catch (Exception)
                        {
                            Scripting.ShowScriptError(script, "sha1: " + Language.ErrorAccessingFile, line);
                        }
                        return string.Empty;
                    default:
                        strdata = Utils.Strings.Encode32(parameters[0]);
                        SHA1.ComputeHash(strdata);
                        strdata = SHA1.Hash;
                        foreach (var t in strdata)
                            data.Append(t.ToString("X2"));
                        return data.ToString().ToLower();
                }
            }
        }

        /// <summary>
        /// Appends selector 1 (SHA-256) to the caller's list and passes it on to Sha2, so the list
        /// passed in is changed.
        /// </summary>
        internal static string Sha256(List<string> parameters, Script script, int line)
        {
            parameters.Add("1");
            return Sha2(parameters, script, line, "$sha256");
        }

        /// <summary>
        /// Appends selector 2 (SHA-384) to the caller's list before handing it to Sha2.
        /// </summary>
        internal static string Sha384(List<string> parameters, Script script, int line)
        {
            parameters.Add("2");
            return Sha2(parameters, script, line, "$sha384");
        }

        /// <summary>
        /// Appends selector 3 (SHA-512) to the caller's list before handing it to Sha2.
        /// </summary>
        internal static string Sha512(List<string> parameters, Script script, int line)
        {
            parameters.Add("3");
            return Sha2(parameters, script, line, "$sha512");
        }

        /// <summary>
        /// Shared SHA-2 implementation. After a wrapper appends its selector, two parameters mean
        /// text plus selector, and three mean input name, input mode and selector. Mode 1 reads a
        /// binary variable, 2 reads a file, and anything else hashes the text. The selector picks
        /// SHA-256, SHA-384 or SHA-512, and out-of-range values fall back to SHA-256.
        /// </summary>
        internal static string Sha2(List<string> parameters, Script script, int line, string identifier)
        {
            var n1 = 0;
            var n2 = 1;
            byte[] data;
            // For example, Sha512 given ("abc") arrives as ("abc", "3") and hashes the text with
            // SHA-512. Sha256 given ("&v", "1") arrives as ("&v", "1", "1") and hashes binary
            // variable &v.
            if (parameters.Count == 2)
            {
                if (string.IsNullOrEmpty(parameters[1]))
                    return string.Empty;
                n2 = Utils.Num.ToInt(Utils.Num.ExtractNumber(parameters[1]), 1);
            }
            else if (parameters.Count == 3)
            {
                var exN1 = Utils.Num.ExtractNumber(parameters[1]);
                var exN2 = Utils.Num.ExtractNumber(parameters[2]);
                if (string.IsNullOrEmpty(exN1) || string.IsNullOrEmpty(exN2))
                    return string.Empty;
                // An unreadable mode falls back to 1 and an unreadable selector to 0, which the
                // range check then turns into 1.
                n1 = Utils.Num.ToInt(exN1, 1);
                n2 = Utils.Num.ToInt(exN2, 0);
            }
            if (n2 < 1 || n2 > 3)
                n2 = 1;

            data = new byte[0];
            switch (n1)
            {
                case 1: // variable
                    if (!script.BinaryVariables.ContainsKey(parameters[0]))
                    {
                        Scripting.ShowScriptError(script, identifier + ": " + Language.InvalidParameters, line);
                        return string.Empty;
                    }
                    else
                    {
                        data = script.BinaryVariables[parameters[0]].Copy;

                        return GetSha2Hash(data, null, n2).ToLower();
                    }
                case 2: // file
                    try
                    {
                        var fname = Utils.Files.FindPath(parameters[0]);
                        if (string.IsNullOrEmpty(parameters[0]))
                        {
                            Scripting.ShowScriptError(script, identifier + ": " + Language.InvalidParameters, line);
                            return string.Empty;
                        }
                        using (FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read))
                            return GetSha2Hash(data, fs, n2).ToLower();
                    }
                    catch (Exception)
                    {
                        Scripting.ShowScriptError(script, identifier + ": " + Language.ErrorAccessingFile, line);
                        return string.Empty;
                    }
            }
            // default
            data = Utils.Strings.Encode32(parameters[0]);
            return GetSha2Hash(data, null, n2).ToLower();
        }

        /// <summary>
        /// Returns a lower-case hex HMAC. The parameters are input, key, hash name and input mode
        /// (0 text, 1 binary variable, 2 file). The key's UTF-8 bytes are the HMAC key, and without
        /// a key parameter an empty key is used.
        /// </summary>
        internal static string Hmac(List<string> parameters, Script script, int line)
        {
            var n1 = 0;
            var key = parameters.Count > 1 ? parameters[1] : string.Empty;
            var type = "sha1";
            if (parameters.Count > 3)
            {
                n1 = Utils.Num.ToInt(parameters[3], 0);
                if (n1 < 0 || n1 > 2)
                {
                    Scripting.ShowScriptError(script, "$hmac: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
            }

            if (parameters.Count > 2)
            {
                if (string.IsNullOrEmpty(parameters[2]))
                    return string.Empty;
                // Hash names are found by case-sensitive substring search, in this order, so
                // "hmac-sha256" selects sha256. A name containing none of them is an error.
                if (parameters[2].IndexOf("md5", StringComparison.Ordinal) > -1)
                    type = "md5";
                else if (parameters[2].IndexOf("sha1", StringComparison.Ordinal) > -1)
                    type = "sha1";
                else if (parameters[2].IndexOf("sha256", StringComparison.Ordinal) > -1)
                    type = "sha256";
                else if (parameters[2].IndexOf("sha384", StringComparison.Ordinal) > -1)
                    type = "sha384";
                else if (parameters[2].IndexOf("sha512", StringComparison.Ordinal) > -1)
                    type = "sha512";
                else
                {
                    Scripting.ShowScriptError(script, "$hmac: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
            }

            byte[] data = new byte[0];
            switch (n1)
            {
                case 1: // variable
                    if (!script.BinaryVariables.ContainsKey(parameters[0]))
                    {
                        Scripting.ShowScriptError(script, "$hmac: " + Language.InvalidParameters, line);
                        return string.Empty;
                    }
                    else
                    {
                        data = script.BinaryVariables[parameters[0]].Copy;
                        return GetHmac(data, key, null, type).ToLower();
                    }
                case 2: // file
                    try
                    {
                        var fname = Utils.Files.FindPath(parameters[0]);
                        // File mode checks File.Exists first and reports a missing file directly,
                        // before any stream is opened.
                        if (!File.Exists(fname))
                        {
                            Scripting.ShowScriptError(script, "$hmac: " + Language.ErrorAccessingFile, line);
                            return string.Empty;
                        }
                        using (FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read))
                            return GetHmac(data, key, fs, type).ToLower();
                    }
                    catch (Exception)
                    {
                        Scripting.ShowScriptError(script, "$hmac: " + Language.ErrorAccessingFile, line);
                        return string.Empty;
                    }
            }
            // default
            data = Utils.Strings.Encode32(parameters[0]);
            // GetHmac already produces lower-case hex, so this path needs no ToLower.
            return GetHmac(data, key, null, type);
        }

        /// <summary>
        /// Reads the URL catcher grid: 0 gives the row count, and N returns the text of cell 4 in
        /// row N. Other positions give empty.
        /// </summary>
        internal static string Url(List<string> parameters)
        {
            var item = Utils.Num.ToInt(parameters[0], 0);
            if (item == 0)
                return Options.Options.MainForm.DockManager.UrlCatcherDataGrid.Rows.Count.ToString();
            if (item < 1 || item > Options.Options.MainForm.DockManager.UrlCatcherDataGrid.Rows.Count)
                return string.Empty;
            item--;
            return Options.Options.MainForm.DockManager.UrlCatcherDataGrid.Rows[item].Cells[4].Text;
        }

        /// <summary>
        /// Implements the editbox command. param[0] is not read. An optional switch word at
        /// param[1] starting with '-' sets flags, the next word may name the target window, and the
        /// rest is the text. The steps run in a fixed order: history recall, focus, colour change,
        /// text replacement or insertion, then an optional simulated Enter. Several steps return
        /// early.
        /// </summary>
        internal static void EditBox(string[] param, Server server, string window, Script script, int line)
        {
            var offset = 1;
            bool selected = false;
            bool popactivewin = false;
            bool activewin = false;
            bool setcolor = false;
            bool setbackcolor = false;
            bool insert = false;
            bool keepText = false;
            bool enter = false;
            bool realOnly = false;

            var start = -1;
            var end = -1;
            bool append = false;
            var histXpos = -1;

            // Flags are read one character at a time. Letters that take a number (b, e, f, h) read
            // the digits after them; the loop then visits those digits as well, but they match no
            // case. For example, "-ib3e7" inserts the text and selects from position 3 to 7.
            if (offset < param.Length && !string.IsNullOrEmpty(param[offset]) && param[offset][0] == '-')
            {
                for (int i = 0; i < param[offset].Length; i++)
                {
                    //initial switch loop required for the extended start/end property markers
                    switch (param[offset][i])
                    {
                        // These letters are accepted but set nothing in this method.
                        case 'd': // deactivate
                        case 'g': // getselpos
                        case 'j': // jump to target
                        case 'l': // giveme
                        case 'm': // showmenu
                        case 'o': // clear
                        case 'q': // close
                        case 'r': // replace
                        case 't': // topicmenu
                        case 'u': // picwindow
                            break;
                        case 'E':
                            realOnly = true;
                            break; // select pre-expanded text
                        case 'a':
                            activewin = true;
                            break; // use active window
                        case 'b':
                            var j = i + 1;
                            for (; j < param[offset].Length; j++)
                            {
                                if (!char.IsDigit(param[offset][j]))
                                    break;
                            }
                            // start is 1-based. With no digits ToInt returns -1, meaning no
                            // explicit selection start.
                            start = Utils.Num.ToInt(param[offset].Substring(i + 1, j - (i + 1)), -1);
                            break;
                        case 'e':
                            j = i + 1;
                            for (; j < param[offset].Length; j++)
                            {
                                if (!char.IsDigit(param[offset][j]))
                                    break;
                            }

                            end = Utils.Num.ToInt(param[offset].Substring(i + 1, j - (i + 1)), -1);
                            break;
                        case 'i':
                            insert = true;
                            break;
                        case 'f':
                            j = i + 1;
                            for (; j < param[offset].Length; j++)
                            {
                                if (!char.IsDigit(param[offset][j]))
                                    break;
                            }

                            var str = param[offset].Substring(i + 1, j - (i + 1));
                            var n = Utils.Num.ToInt(str, 1);
                            // f with no number, or with 1, brings the window to the front and
                            // focuses its editbox; "f0" turns this off.
                            popactivewin = string.IsNullOrEmpty(str) || n == 1;
                            break;
                        case 'n':
                            enter = true;
                            break;
                        case 'p':
                            append = true;
                            break;
                        case 's':
                            selected = true;
                            break;
                        case 'v':
                            keepText = true;
                            break;
                        case 'c':
                            setcolor = true;
                            break;
                        case 'k':
                            setbackcolor = true;
                            break;
                        case 'h':
                            j = i + 1;
                            for (; j < param[offset].Length; j++)
                            {
                                if (!char.IsDigit(param[offset][j]))
                                    break;
                            }

                            // With no digits the history position defaults to 1.
                            histXpos = Utils.Num.ToInt(param[offset].Substring(i + 1, j - (i + 1)), 1);
                            break;
                    }
                }
                offset++;
            }

            // E targets the active script editor form instead of a window and returns once its
            // text is updated.
            if (realOnly)
            {
                var form = System.Windows.Forms.Form.ActiveForm as EditForm;
                if (form == null || form.CustomRichTextBox == null)
                    return;
                StringBuilder text = new StringBuilder();
                for (int i = offset; i < param.Length; i++)
                {
                    text.Append((i - offset > 0 ? " " : string.Empty) + param[i]);
                }
                if (append)
                    text.Append(" ");

                // Repaint is suspended around the changes. Exceptions from the text and selection
                // updates are swallowed, so StartRepaint still runs.
                form.CustomRichTextBox.StopRepaint();
                try
                {
                    if (insert)
                    {
                        if (start == -1)
                        {
                            // Without an explicit start, the caret is placed after the inserted
                            // text. Caret 10 with text of length 5 gives start 16, and
                            // SelectionStart = start - 1 = 15.
                            start = form.CustomRichTextBox.SelectionStart + text.Length + 1;
                        }
                        form.CustomRichTextBox.SelectedText = text.ToString();
                    }
                    else
                    {
                        // Without insert, the whole text is selected and replaced.
                        form.CustomRichTextBox.Select(0, form.CustomRichTextBox.RealText.Length);
                        form.CustomRichTextBox.SelectedText = text.ToString();
                    }
                    if (start > 0)
                    {
                        form.CustomRichTextBox.SelectionStart = start - 1;
                        // end is 1-based and exclusive: start 3 and end 7 select four characters
                        // beginning at index 2.
                        if (end > 0) form.CustomRichTextBox.SelectionLength = end - start;
                    }
                    else
                    {
                        // Without a start, the caret moves to the length of the new text, which is
                        // the end of the box only when the whole box was replaced.
                        form.CustomRichTextBox.SelectionStart = text.Length;
                    }
                }
                catch { }
                form.CustomRichTextBox.StartRepaint();
                return;
            }

            FormWindow win;
            // Window choice: s uses the server window, a uses the selected window, and otherwise
            // the next word names the window.
            if (selected)
                win = WindowControl.GetFormWindow(server.Name);
            else if (activewin)
                win = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            else
            {
                // With no words left, f focuses the selected window and ends the command; without
                // f the command lacks parameters.
                if ((offset + 1) > param.Length)
                {
                    if (popactivewin)
                    {
                        win = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                        if (win == null || win.Editbox == null)
                            return;
                        WindowControl.ActivateWindow(win, true);
                        win.Editbox.Focus();
                        return;
                    }
                    Scripting.ShowScriptError(script, "/editbox: " + Language.InsufficientParameters, line);
                    return;
                }
                // If the word is not a window name, it stays part of the text and the window the
                // command came from is used.
                win = WindowControl.FindWindow(param[offset], server);
                if (win != null)
                    offset++;
                else
                    win = WindowControl.GetFormWindow(window);
            }

            if (win == null || win.Editbox == null)
                return;

            // handle undo now, before deactivating the editbox (forecolor)
            if (histXpos > -1)
            {
                // h recalls history and ends the command. The 1-based position becomes 0-based and
                // is clamped to 0..History.Count, so h0 becomes 0 and h99 with 20 entries becomes
                // 20.
                histXpos--;
                if (histXpos < 0) histXpos = 0;
                if (histXpos > win.Editbox.History.Count) histXpos = win.Editbox.History.Count;
                win.SetHistoryPointer(histXpos);
                return;
            }

            if (popactivewin)
            {
                WindowControl.ActivateWindow(win, true);
                win.Editbox.Focus();
            }
            // c and k set the colour from the next word through ExtractColor and end the command,
            // so the text is not changed in the same call.
            if (setcolor)
            {
                if (offset >= param.Length)
                {
                    Scripting.ShowScriptError(script, "/editbox: " + Language.InsufficientParameters, line);
                    return;
                }
                var col = Utils.Drawing.ExtractColor(param[offset]);
                if (col != win.Editbox.ForeColor)
                    win.Editbox.ForeColor = col;
                return;
            }
            if (setbackcolor)
            {
                if (offset >= param.Length)
                {
                    Scripting.ShowScriptError(script, "/editbox: " + Language.InsufficientParameters, line);
                    return;
                }
                var col = Utils.Drawing.ExtractColor(param[offset]);
                if (col != win.Editbox.BackColor)
                    win.Editbox.BackColor = col;
                return;
            }
            // v keeps the current text, which lets n send it unchanged.
            if (!keepText)
            {
                StringBuilder text = new StringBuilder();
                for (int i = offset; i < param.Length; i++)
                {
                    text.Append((i - offset > 0 ? " " : string.Empty) + param[i]);
                }
                if (append)
                    text.Append(" ");
                win.Editbox.StopRepaint();
                if (insert)
                {
                    if (start == -1)
                    {
                        start = win.Editbox.SelectionStart + text.Length + 1;
                    }
                    win.Editbox.SelectedText = text.ToString();
                    // ResizeByText runs after each text change so the box size can follow the new
                    // text.
                    win.Editbox.ResizeByText();
                }
                else
                {
                    win.Editbox.Select(0, win.Editbox.Text.Length);
                    win.Editbox.SelectedText = text.ToString();
                    win.Editbox.ResizeByText();
                }
                try
                {
                    if (start > 0)
                    {
                        win.Editbox.SelectionStart = start - 1;
                        if (end > 0) win.Editbox.SelectionLength = end - start;
                    }
                    else win.Editbox.SelectionStart = text.Length;
                }
                catch
                {
                }
                win.Editbox.StartRepaint();
            }
            // n simulates pressing Enter. The text and lines are captured, the box is reset, and
            // InputEnter.Enter processes them. The text is added to history only if Enter returns
            // true and the text is non-empty.
            if (!enter) return;

            var text2 = win.Editbox.Text;
            // Lines is cloned, so resetting the box afterwards does not alter the array handed to
            // the handler.
            param = (string[])win.Editbox.Lines.Clone();

            win.Editbox.SetDefaultText();
            if (EventHandlers.InputEnter.Enter(win, text2, param, false, false) &&
                !string.IsNullOrEmpty(text2))
                win.UpdateHistory(text2);
        }

        /// <summary>
        /// Returns the localised resource string with the given name, or null when the resource
        /// manager has none.
        /// </summary>
        internal static string AdiLang(List<string> parameters)
        {
            return Language.ResourceManager.GetString(parameters[0]);
        }

        /// <summary>
        /// Turns one evaluated generator result into a menu item. The text before the first ':' is
        /// the label, and the rest becomes the item's command, parsed into a new script that shares
        /// the caller's group, channel, user and server. An empty label returns empty, which tells
        /// the public Submenu to finish.
        /// </summary>
        private static string Submenu(string result, Script script, int wrap, int line)
        {
            // The pending image is taken and cleared, so it attaches to this item only.
            var image = script.Image;
            script.Image = null;

            var x = result.IndexOf(':');
            var cResult = x > -1 ? result.Substring(0, x) : result;
            var iResult = x > -1 ? result.Substring(x + 1, result.Length - x - 1) : string.Empty;
            var style = 0;
            // $submenu(text$style(1) $submenu(text$style(2) $submenu(text$style(3)
            if (cResult.IndexOf("$style(0)", StringComparison.OrdinalIgnoreCase) > -1)
                cResult = cResult.Replace("$style(0)", "");
            // Style markers are removed from the label. If several appear, the highest number wins
            // because the checks run from 0 to 3. Style 1 checks the item, 2 disables it, and 3
            // does both.
            if (cResult.IndexOf("$style(1)", StringComparison.OrdinalIgnoreCase) > -1)
            {
                cResult = cResult.Replace("$style(1)", "");
                style = 1;
            }
            if (cResult.IndexOf("$style(2)", StringComparison.OrdinalIgnoreCase) > -1)
            {
                cResult = cResult.Replace("$style(2)", "");
                style = 2;
            }
            if (cResult.IndexOf("$style(3)", StringComparison.OrdinalIgnoreCase) > -1)
            {
                cResult = cResult.Replace("$style(3)", "");
                style = 3;
            }
            cResult = cResult.Trim();
            if (string.IsNullOrEmpty(cResult))
                return string.Empty;

            // With wrapping, dots mark each group. With wrap 10 and 10 existing items, dots is 1,
            // a "More" item with no dots is added, and the new label gets one leading dot. At 20
            // items, "More" gets one dot and the label two.
            if (wrap > 0 && script.ToolMenuItems.Count >= wrap)
            {
                var dots = script.ToolMenuItems.Count / wrap;
                if (script.ToolMenuItems.Count % wrap == 0)
                {
                    script.ToolMenuItems.Add(new ScriptMenuItem(new string('.', dots - 1) + "More", string.Empty));
                }
                if (script.ToolMenuItems.Count % wrap == 0)
                {
                    script.ToolMenuItems.Add(new ScriptMenuItem(new string('.', dots - 1) + "More", string.Empty));
                }
                cResult = new string('.', dots) + cResult;
            }

            // The command text is parsed with the caller's file path and line number.
            var cs = new CoreScript(script.FullPath);
            Parser.Parse(cs, iResult, line, false);
            cs.Group = script.Group;
            var s = new Script(cs);
            s.Channel = script.Channel;
            s.User = script.User;
            s.Server = script.Server;
            var item = new ScriptMenuItem(cResult, s);
            item.Image = image;
            switch (style)
            {
                case 1:
                    item.Checked = true;
                    break;
                case 2:
                    item.Enabled = false;
                    break;
                case 3:
                    item.Checked = true;
                    item.Enabled = false;
                    break;
            }

            // Without wrapping, leading dots and spaces are stripped from the item's text. The
            // returned label keeps them, but it is only checked for emptiness.
            if (wrap == -1)
                item.Text = item.Text.TrimStart('.', ' ');
            script.ToolMenuItems.Add(item);
            return cResult;
        }

        /// <summary>
        /// Computes an HMAC keyed with the UTF-8 bytes of key, over the stream when one is given
        /// and otherwise over the byte array. Unknown type names fall back to HMAC-SHA1. The output
        /// is lower-case hex, two characters per byte, so SHA-1's 20 bytes give 40 characters.
        /// </summary>
        internal static string GetHmac(byte[] bytes, string key, System.IO.Stream fileStream, string type)
        {
            var data = new StringBuilder();
            KeyedHashAlgorithm hmac;
            switch (type.ToLower())
            {
                case "md5":
                    hmac = new HMACMD5(System.Text.Encoding.UTF8.GetBytes(key));
                    break;
                case "sha256":
                    hmac = new HMACSHA256(System.Text.Encoding.UTF8.GetBytes(key));
                    break;
                case "sha384":
                    hmac = new HMACSHA384(System.Text.Encoding.UTF8.GetBytes(key));
                    break;
                case "sha512":
                    hmac = new HMACSHA512(System.Text.Encoding.UTF8.GetBytes(key));
                    break;
                default:
                    hmac = new HMACSHA1(System.Text.Encoding.UTF8.GetBytes(key));
                    break;
            }
            if (fileStream != null)
                hmac.ComputeHash(fileStream);
            else
                hmac.ComputeHash(bytes);
            bytes = hmac.Hash;
            foreach (var t in bytes)
                data.Append(t.ToString("x2"));
            return data.ToString();
        }

        /// <summary>
        /// Hashes the stream if one is given, or else the bytes, with SHA-256, SHA-384 or SHA-512
        /// for types 1 to 3, and returns upper-case hex. For any other type no hashing happens and
        /// the input bytes themselves are hex-encoded.
        /// </summary>
        private static string GetSha2Hash(byte[] bytes, System.IO.Stream fileStream, int type)
        {
            var data = new StringBuilder();
            switch (type)
            {
                case 1: // SHA-256
                    using (SHA256Managed sha2 = new SHA256Managed())
                    {
                        if (fileStream != null)
                            sha2.ComputeHash(fileStream);
                        else
                            sha2.ComputeHash(bytes);
                        bytes = sha2.Hash;
                    }
                    break;
                case 2: // SHA-384
                    using (SHA384Managed sha2 = new SHA384Managed())
                    {
                        if (fileStream != null)
                            sha2.ComputeHash(fileStream);
                        else
                            sha2.ComputeHash(bytes);
                        bytes = sha2.Hash;
                    }
                    break;
                case 3: // SHA-512
                    using (SHA512Managed sha2 = new SHA512Managed())
                    {
                        if (fileStream != null)
                            sha2.ComputeHash(fileStream);
                        else
                            sha2.ComputeHash(bytes);
                        bytes = sha2.Hash;
                    }
                    break;
            }
            foreach (var t in bytes)
                data.Append(t.ToString("X2"));
            return data.ToString();
        }

        /// <summary>
        /// Packs colour channels as blue*65536 + green*256 + red and truncates to int. For example,
        /// (255, 128, 0) gives 33023.
        /// </summary>
        private static string ToDouble(double r, double g, double b)
        {
            return ((int)(b * 65536 + g * 256 + r)).ToString();
        }

        /// <summary>
        /// Reads the file with ReadInvalidFile and copies lines from the 1-based start line until
        /// the braces opened and closed so far balance, returning them joined with newlines. A
        /// first line without braces balances at 0 and 0, so a one-line alias returns just that
        /// line.
        /// </summary>
        private static string ExtractAlias(string file, string alias, int start)
        {
            int openBraces = 0;
            int closeBraces = 0;
            bool inComment = false;
            var text = new StringBuilder();
            int commentDepth = 0;
            var list = Utils.Files.ReadInvalidFile(file);
            for (int i = start - 1; i < list.Count; i++)
            {
                string currentLine = list[i].TrimEnd(new char[0]);
                text.Append(currentLine);
                text.Append(Environment.NewLine);
                if (Utils.Strings.SafeSubstring(currentLine, 0, 2) == "/*")
                {
                    commentDepth++;
                    inComment = true;
                }
                if (Utils.Strings.SafeSubstring(currentLine, currentLine.Length - 2, 2) == "*/")
                {
                    commentDepth--;
                    if (commentDepth < 0)
                    {
                        commentDepth = 0;
                    }
                    if (inComment && commentDepth == 0)
                    {
                        inComment = false;
                        continue;
                    }
                }
                // Lines that start with ';' after leading spaces are copied but not scanned for
                // braces.
                if (!inComment && !currentLine.TrimStart(new char[]
                {
                    ' '
                }).StartsWith(";", StringComparison.Ordinal))
                {
                    for (int j = 0; j < currentLine.Length; j++)
                    {
                        if (currentLine[j] == '{')
                        {
                            if ((j == 0 || currentLine[j - 1] == ' ') && (j + 1 >= currentLine.Length || currentLine[j + 1] == ' '))
                            {
                                openBraces++;
                            }
                        }
                        else if (currentLine[j] == '}' && (j == 0 || currentLine[j - 1] == ' ') && (j + 1 >= currentLine.Length || currentLine[j + 1] == ' '))
                        {
                            closeBraces++;
                        }
                    }
                    if (openBraces == closeBraces)
                    {
                        break;
                    }
                }
            }
            return text.ToString();
        }
    }
}
