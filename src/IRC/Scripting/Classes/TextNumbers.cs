using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using static ZensaLix.GUI.Controls.TextView;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.BaseConverter;

namespace ZensaLix.IRC.Scripting.Classes
{
    internal static class TextNumbers
    {
        /// <summary>
        /// Unary minus operator.
        /// </summary>
        private const string UnaryMinus = "\u0080";

        /// <summary>
        /// Shared non-cryptographic generator. Rand uses it for both numeric and character results,
        /// and Rands uses it only for its character branch.
        /// </summary>
        internal static readonly Random Randgen = new Random();
        /// <summary>
        /// Cryptographic generator used only by the numeric branch of Rands to fill its 8-byte
        /// sample.
        /// </summary>
        private static readonly RNGCryptoServiceProvider RngCsp = new RNGCryptoServiceProvider();
        #region Text and Numbers
        /// <summary>
        /// Builds a string with one char per byte returned by Strings.Encode32, each char holding
        /// that byte's value from 0 to 255, so the byte sequence is carried unchanged inside a
        /// string.
        /// </summary>
        internal static string UtfEncode(List<string> parameters)
        {
            var stringBuilder = new StringBuilder();
            var bytes = Strings.Encode32(parameters[0]);
            for (var i = 0; i < bytes.Length; i++)
            {
                stringBuilder.Append((char)bytes[i]);
            }
            return stringBuilder.ToString();
        }

        internal static string UtfDecode(List<string> parameters)
        {
            return Strings.DecodeString(parameters[0]);
        }

        /// <summary>
        /// Returns the absolute value of the first argument. It chooses between exact BigInteger
        /// arithmetic and double arithmetic depending on whether the text has a decimal point and
        /// whether it fits in a long. Empty input gives an empty string, while a failed conversion
        /// gives "0".
        /// </summary>
        internal static string Abs(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            // Determine if we are using integer or decimal for parameters[0]
            if (!parameters[0].Contains("."))
            {
                // Integers at or beyond the long limits go through BigInteger so that every digit
                // is kept. For example, "-99999999999999999999" returns "99999999999999999999"
                // instead of being rounded through double.
                var number = parameters[0].ToBigInteger();
                if (number <= long.MinValue || number >= long.MaxValue)
                    return BigInteger.Abs(number).ToString();
            }
            // Everything else, including any text containing a '.', is converted through double.
            // Precision is therefore limited to what Convert.ToDecimal keeps from the double,
            // which is 15 significant digits.
            var param = parameters[0].ExtractDecimal();
            try
            {
                var dec = Convert.ToDecimal(Math.Abs(param.ToDouble()));
                return dec.ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                // ignored
            }
            // Reached when the conversion threw, for example when the value exceeds decimal's
            // range. That failure is reported as "0", not as an empty string.
            return "0";
        }

        /// <summary>
        /// Arc cosine of the first argument in radians, or in degrees when the property is exactly
        /// ".deg". The match is case-sensitive here, unlike in Atan2.
        /// </summary>
        internal static string Acos(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractDecimal();
            try
            {
                if (property == ".deg")
                {
                    // 57.29577951308232 is 180/π, the radians-to-degrees factor, so Acos(0) gives
                    // 90 in degree mode.
                    var dec = Convert.ToDecimal(Math.Acos(param.ToDouble()) * 57.29577951308232D);
                    return dec.ToString(Options.Options.ScriptCulture);
                }
                else
                {
                    var dec = Convert.ToDecimal(Math.Acos(param.ToDouble()));
                    return dec.ToString(Options.Options.ScriptCulture);
                }
            }
            catch
            {
                // For inputs outside [-1, 1], Math.Acos returns NaN and Convert.ToDecimal throws
                // on NaN, so out-of-domain input ends here as an empty string.
                return string.Empty;
            }
        }

        /// <summary>
        /// Bitwise AND of two integers, with the second defaulting to 0 so that a single argument
        /// yields 0. It is computed on BigInteger, so operands wider than 64 bits keep all their
        /// bits.
        /// </summary>
        internal static string And(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var p1 = parameters[0].ExtractNumber();
            var p2 = parameters.Count > 1 ? parameters[1].ExtractNumber() : "0";

            var int1 = p1.ToBigInteger();
            var int2 = p2.ToBigInteger();

            var result = int1 > int2 ? int1 & int2 : int2 & int1;

            // A negative result is reduced to its low 32 bits as an unsigned number through the
            // long-to-uint cast. For And(-1, -2) the result -2 becomes 4294967294. Non-negative
            // results are returned as exact BigInteger text of any size.
            return result >= 0 ? result.ToString() : ((uint)result.ToString().ToLong()).ToString();
        }

        /// <summary>
        /// Returns the UTF-16 code unit of the first character only, so "Abc" gives 65. For a
        /// character outside the basic plane, the value returned is that of the high surrogate.
        /// </summary>
        internal static string Asc(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var c = (int)(parameters[0][0]);
            return c.ToString();
        }

        /// <summary>
        /// Arc sine in radians, or in degrees for the exact property ".deg". As in Acos, values
        /// outside [-1, 1] produce NaN, which Convert.ToDecimal rejects, so the catch returns an
        /// empty string.
        /// </summary>
        internal static string ASin(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractDecimal();
            try
            {
                if (property == ".deg")
                {
                    var dec = Convert.ToDecimal(Math.Asin(param.ToDouble()) * 180 / Math.PI);
                    return dec.ToString(Options.Options.ScriptCulture);
                }
                else
                {
                    var dec = Convert.ToDecimal(Math.Asin(param.ToDouble()));
                    return dec.ToString(Options.Options.ScriptCulture);
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Arc tangent in radians or, for the exact property ".deg", in degrees. For example, an
        /// argument of 1 gives 45 in degree mode.
        /// </summary>
        internal static string ATan(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractDecimal();
            try
            {
                if (property == ".deg")
                {
                    var dec = Convert.ToDecimal(Math.Atan(param.ToDouble()) * 180 / Math.PI);
                    return dec.ToString(Options.Options.ScriptCulture);
                }
                else
                {
                    var dec = Convert.ToDecimal(Math.Atan(param.ToDouble()));
                    return dec.ToString(Options.Options.ScriptCulture);
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Two-argument arc tangent, with y as the first argument and x as the second. The result
        /// is in radians or, when the property matches ".deg" case-insensitively, in degrees. Extra
        /// handling lets a literal "-0" for y keep its sign.
        /// </summary>
        internal static string Atan2(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0]) || string.IsNullOrEmpty(parameters[1])) return string.Empty;
            var param1 = parameters[0].ExtractDecimal();
            var param2 = parameters[1].ExtractDecimal();
            var param1Val = param1.ToDouble();
            var param2Val = param2.ToDouble();
            // When y is written as "-0" and x is negative, x is replaced by -1. With y at zero
            // only the sign of x affects the angle, which lands on the ±π boundary. The sign
            // fix-up further down then resolves that boundary.
            if (param1.Compare("-0", false) && param2.Length > 1 && param2.StartsWith("-", StringComparison.Ordinal))
                param2Val = -1;
            try
            {
                if (property.ToLower() == ".deg")
                {
                    var dec = Math.Atan2(param1Val, param2Val);
                    dec = (dec / Math.PI) * 180.0;
                    if (dec.IsZero()) dec = 0;
                    // Forces the negative side for a "-0" y with a negative x. Atan2("-0", "-5")
                    // yields -180 in degree mode, or -3.14159265358979 in radians, even if the
                    // parsed -0 lost its sign and Math.Atan2 returned +π.
                    if (param1.Compare("-0", false) && param2Val < 0 && dec > 0)
                        dec = -dec;
                    var dec2 = Convert.ToDecimal(dec);
                    return dec2.ToString(Options.Options.ScriptCulture);
                }
                else
                {
                    var dec = Math.Atan2(param1Val, param2Val);
                    if (dec.IsZero()) dec = 0;
                    if (param1.Compare("-0", false) && param2Val < 0 && dec > 0)
                        dec = -dec;
                    var dec2 = Convert.ToDecimal(dec);
                    return dec2.ToString(Options.Options.ScriptCulture);
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        internal static string Hypot(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0]) || string.IsNullOrEmpty(parameters[1])) return string.Empty;
            var param1Val = parameters[0].ToDouble();
            var param2Val = parameters[1].ToDouble();
            try
            {
                // Squaring happens in double, so very large inputs overflow to infinity.
                // Convert.ToDecimal then throws, and the result is an empty string.
                var dec = Convert.ToDecimal(Math.Sqrt((param1Val * param1Val) + (param2Val * param2Val)));
                return dec.ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts a number written in one base from 2 to 64 into another. It can optionally
        /// zero-pad the integer part and optionally truncate the fraction. Any invalid base,
        /// invalid digit, empty optional argument or conversion failure returns an empty string.
        /// </summary>
        internal static string Base(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0]) || string.IsNullOrEmpty(parameters[1]) || string.IsNullOrEmpty(parameters[2])) return string.Empty;
            string result;
            // ToInt(0) maps an unparsable base to 0, which the range check below then rejects.
            var fromBase = parameters[1].ExtractNumber().ToInt(0);
            var toBase = parameters[2].ExtractNumber().ToInt(0);
            // Padding and fraction length default to -1, meaning "not requested". A fourth or
            // fifth argument that is given but empty is rejected a few lines below.
            var padding = parameters.Count > 3 ? parameters[3].ExtractNumber().ToInt(-1) : -1;
            var decimalPoints = parameters.Count > 4 ? parameters[4].ExtractNumber().ToInt(-1) : -1;
            if (fromBase < 2 || toBase < 2 || fromBase > 64 || toBase > 64) return string.Empty;
            if (parameters.Count > 3 && string.IsNullOrEmpty(parameters[3])) return string.Empty;
            if (parameters.Count > 4 && string.IsNullOrEmpty(parameters[4])) return string.Empty;

            var number = parameters[0];
            var tmpNum = number.Split('.');

            //Check for validity for number formats xxx.00000 (zeros after fraction important)//
            //First check inputted numbers for incorrect character set values//

            if (tmpNum.Length == 2 && Strings.OnlyValidChars("0", tmpNum[1]))
                number = tmpNum[0];
            // For bases below 64, a run of leading signs collapses to its first character. "--5"
            // becomes "-5", and "+-5" becomes "+5", which the next step reduces to "5". Base-64
            // input keeps its leading characters as written.
            if (fromBase < 64)
                number = (number.Length > 0 && (number.StartsWith("-", StringComparison.Ordinal) || number.StartsWith("+", StringComparison.Ordinal)) ? number[0].ToString() : string.Empty) + number.TrimStart(new[]{ '-', '+' });
            if (number.StartsWith("+", StringComparison.Ordinal))
                number = number.Substring(1);
            // Digits are checked against the full base-64 alphabet plus '.' and '-', whatever the
            // source base is. A digit that is outside fromBase is not rejected here; if the
            // Converter call throws, the catch below turns that into an empty result.
            if (!Strings.OnlyValidChars(Converter.GetCharactersForNumberingScheme(64) + ".-", number))
                return string.Empty;
            // A fraction made only of zeros has already been dropped, so "12.000" arrives here as
            // "12". Text that still contains a '.' goes to the fractional converter, and
            // everything else uses the integer converter.
            if (number.IndexOf(".", StringComparison.Ordinal) > -1)
            {
                try
                {
                    result = Converter.ConvertDouble(number, fromBase, toBase);
                    if (string.IsNullOrEmpty(result)) return string.Empty;
                }
                catch (Exception ex)
                {
                    Tools.SDebug("BaseDec: " + ex.Message);
                    return string.Empty;
                }
            }
            else
            {
                try
                {
                    result = Converter.Convert(fromBase, toBase, number);
                }
                catch (Exception ex)
                {
                    Tools.SDebug("Base: " + ex.Message);
                    return string.Empty;
                }
            }
            // The converted result is split again so that the integer part can be padded and the
            // fraction trimmed independently.
            tmpNum = result.Split('.');
            result = tmpNum[0];
            var dec = tmpNum.Length == 2 ? tmpNum[1] : string.Empty;
            // Padding counts only digits, not the sign. For example, "-101" padded to 5 becomes
            // "-", then two copies of the first character of the target base's digit set, then
            // "101".
            if (padding > -1)
            {
                var neg = result.StartsWith("-", StringComparison.Ordinal);
                if (neg)
                    result = result.Substring(1);
                var zero = Converter.GetCharactersForNumberingScheme(toBase);
                while (result.Length < padding)
                    result = zero[0] + result;
                if (neg)
                    result = "-" + result;
            }
            // The fraction is only touched when a fifth argument exists, and it is truncated
            // rather than rounded. "1.101101" with 3 places gives "1.101", and a count of 0 or any
            // negative count drops both the fraction and the point.
            if (parameters.Count > 4)
            {
                if (decimalPoints < 0)
                    decimalPoints = 0;
                while (dec.Length > decimalPoints)
                    dec = dec.Substring(0, dec.Length - 1);
            }
            // A zero that came out as "-0" with no fraction is normalised to "0".
            if (string.IsNullOrEmpty(dec) && result.Compare("-0", false))
                result = "0";

            return result + (!string.IsNullOrEmpty(dec) ? "." + dec : string.Empty);
        }

        /// <summary>
        /// Sets bit N, counted from 1 for the lowest bit, in the first number, so Biton(8, 1) is 8
        /// | 1 = 9. Shift binds tighter than '|', so the expression means p1 | (1 &lt;&lt; (N -
        /// 1)).
        /// </summary>
        internal static string Biton(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0]) || (parameters.Count > 1 && string.IsNullOrEmpty(parameters[1]))) return string.Empty;
            var p1 = parameters[0].ExtractNumber().ToBigInteger();
            var p2 = (parameters.Count > 1 ? parameters[1].ExtractNumber() : "0").ToInt(0);

            var result = p1 | (BigInteger)1 << (p2 - 1);

            // Negative results are reported as their low 32 bits, unsigned, exactly as in And.
            return result >= 0 ? result.ToString() : ((uint)result.ToString().ToLong()).ToString();
        }

        /// <summary>
        /// Clears bit N (1-based) of the first number by ANDing it with the complement of that
        /// bit's mask. Bitoff(9, 1) returns 8, and clearing a bit that is already 0 returns the
        /// number unchanged.
        /// </summary>
        internal static string Bitoff(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0]) || (parameters.Count > 1 && string.IsNullOrEmpty(parameters[1]))) return string.Empty;
            var p1 = parameters[0].ExtractNumber().ToBigInteger();
            var p2 = (parameters.Count > 1 ? parameters[1].ExtractNumber() : "0").ToInt(0);

            var result = p1 & ~((BigInteger)1 << (p2 - 1));

            return result >= 0 ? result.ToString() : ((uint)result.ToString().ToLong()).ToString();
        }

        /// <summary>
        /// Formats a byte count as a human-readable size. The second argument selects the mode: '3'
        /// gives two fixed decimals with an automatic unit. One of p/t/g/m/k/b forces a unit,
        /// checked in that order so "pk" acts as 'p', and no flag picks the unit automatically. The
        /// ".suf" property appends the unit name.
        /// </summary>
        internal static string Bytes(List<string> parameters, string property)
        {
            if (!parameters[0].Contains("."))
            {
                var byteval = parameters[0].ToBigInteger();
                // Values at or above decimal.MaxValue cannot be held in a decimal, so they go to
                // BigBytes, which works with BigInteger division instead.
                if (byteval >= (BigInteger)decimal.MaxValue) return BigBytes(byteval, parameters, property);
            }

            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;

            // Text that cannot be parsed becomes 0 through ToDecimal(0) and is reported as "0".
            var bytes = parameters[0].ToDecimal(0);

            var bParam = parameters.Count > 1 && parameters[1].IndexOf('b') > -1;
            var kParam = parameters.Count > 1 && parameters[1].IndexOf('k') > -1;
            var mParam = parameters.Count > 1 && parameters[1].IndexOf('m') > -1;
            var gParam = parameters.Count > 1 && parameters[1].IndexOf('g') > -1;
            var tParam = parameters.Count > 1 && parameters[1].IndexOf('t') > -1;
            var pParam = parameters.Count > 1 && parameters[1].IndexOf('p') > -1;

            if (parameters.Count > 1 && parameters[1].IndexOf('3') > -1)
            {
                decimal v;
                // Units are chosen by decimal thresholds (1000, 10^6 and so on) but divided by
                // binary sizes. For example, 1500 bytes passes the 1000 threshold, is divided by
                // 1024, and prints as "1.46", or "1.46KB" with ".suf".
                if (bytes >= 1000000000000000)
                {
                    v = bytes / 1125899906842620m;
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", v) + (property.Compare(".suf", true) ? "PB" : string.Empty);
                }
                if (bytes >= 1000000000000)
                {
                    v = bytes / 1099511627776m;
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", v) + (property.Compare(".suf", true) ? "TB" : string.Empty);
                }
                if (bytes >= 1000000000)
                {
                    v = bytes / 1073741824m;
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", v) + (property.Compare(".suf", true) ? "GB" : string.Empty);
                }
                if (bytes >= 1000000)
                {
                    v = bytes / 1048576m;
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", v) + (property.Compare(".suf", true) ? "MB" : string.Empty);
                }
                if (bytes >= 1000)
                {
                    v = bytes / 1024m;
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", v) + (property.Compare(".suf", true) ? "KB" : string.Empty);
                }
                if (bytes == 0)
                {
                    return "0" + (property.Compare(".suf", true) ? "B" : string.Empty);
                }
                // Below 1000 the count is printed as it is, without the two-decimal format.
                return $"{bytes}" + (property.Compare(".suf", true) ? "B" : string.Empty);
            }

            if (pParam)
            {
                // Forced large units are floored to whole numbers. For example, 5000000000 bytes
                // with 'g' gives floor(4.66), printed as "4".
                var fptb = Math.Floor(bytes / 1125899906842620m);
                // Zero is handled separately because the custom "#,#.##" pattern renders a zero
                // value as an empty string.
                return (bytes != 0 ? string.Format(CultureInfo.InvariantCulture, "{0:#,#.##}", fptb) : "0") + (property.Compare(".suf", true) ? "PB" : string.Empty);
            }
            if (tParam)
            {
                var ftb = Math.Floor(bytes / 1099511627776m);
                return (bytes != 0 ? string.Format(CultureInfo.InvariantCulture, "{0:#,#.##}", ftb) : "0") + (property.Compare(".suf", true) ? "TB" : string.Empty);
            }
            if (gParam)
            {
                var fgb = Math.Floor(bytes / 1073741824m);
                return (bytes != 0 ? string.Format(CultureInfo.InvariantCulture, "{0:#,#.##}", fgb) : "0") + (property.Compare(".suf", true) ? "GB" : string.Empty);
            }
            if (mParam)
            {
                // Megabytes and kilobytes keep their fraction and use the culture's "N" format,
                // which adds group separators and the culture's default number of decimals. For
                // example, 1536 bytes with 'k' is 1.5 before formatting.
                var fmb = bytes / 1048576m;
                return (bytes != 0 ? fmb.ToString("N", Options.Options.ScriptCulture) : "0") + (property.Compare(".suf", true) ? "MB" : string.Empty);
            }
            if (kParam)
            {
                var fkb = bytes / 1024m;
                return (bytes != 0 ? fkb.ToString("N", Options.Options.ScriptCulture) : "0") + (property.Compare(".suf", true) ? "KB" : string.Empty);
            }
            if (bParam)
            {
                // Fractional byte counts are rounded half away from zero, so "2.5" with 'b'
                // becomes 3. Assigning 0 afterwards replaces a zero that kept a sign or scale with
                // a plain 0.
                if (parameters[0].IndexOf(".", StringComparison.Ordinal) > -1)
                {
                    bytes = Math.Round(bytes, MidpointRounding.AwayFromZero);
                    if (bytes == 0)
                        bytes = 0;
                }
                return (bytes != 0 ? decimal.Truncate(bytes).ToString("N0", Options.Options.ScriptCulture) : "0") + (property.Compare(".suf", true) ? "B" : string.Empty);
            }

            // Automatic mode uses the same decimal thresholds and binary divisors as the '3'
            // branch. The difference is that it formats with the culture's "N" pattern instead of
            // a fixed "0.00".
            if (bytes >= 1000000000000000)
            {
                var pt = bytes / 1125899906842620m;
                return pt.ToString("N", Options.Options.ScriptCulture) + (property.Compare(".suf", true) ? "PB" : string.Empty);
            }
            if (bytes >= 1000000000000)
            {
                var t = bytes / 1099511627776m;
                return t.ToString("N", Options.Options.ScriptCulture) + (property.Compare(".suf", true) ? "TB" : string.Empty);
            }
            if (bytes >= 1000000000)
            {
                var g = bytes / 1073741824m;
                return g.ToString("N", Options.Options.ScriptCulture) + (property.Compare(".suf", true) ? "GB" : string.Empty);
            }
            if (bytes >= 1000000)
            {
                var m = bytes / 1048576m;
                return m.ToString("N", Options.Options.ScriptCulture) + (property.Compare(".suf", true) ? "MB" : string.Empty);
            }
            if (bytes >= 1000)
            {
                var k = bytes / 1024m;
                return k.ToString("N", Options.Options.ScriptCulture) + (property.Compare(".suf", true) ? "KB" : string.Empty);
            }
            if (bytes == 0)
            {
                return "0" + (property.Compare(".suf", true) ? "B" : string.Empty);
            }
            return bytes.ToString("N", Options.Options.ScriptCulture) + (property.Compare(".suf", true) ? "B" : string.Empty);
        }

        /// <summary>
        /// Handles byte counts too large for decimal by dividing BigInteger values, so every scaled
        /// result is truncated to a whole number. Terabytes are the largest unit on this path, and
        /// a 'p' flag on its own falls through to automatic scaling.
        /// </summary>
        internal static string BigBytes(BigInteger bytes, List<string> parameters, string property)
        {
            var bParam = parameters.Count > 1 && parameters[1].IndexOf('b') > -1;
            var kParam = parameters.Count > 1 && parameters[1].IndexOf('k') > -1;
            var mParam = parameters.Count > 1 && parameters[1].IndexOf('m') > -1;
            var gParam = parameters.Count > 1 && parameters[1].IndexOf('g') > -1;
            var tParam = parameters.Count > 1 && parameters[1].IndexOf('t') > -1;

            if (parameters.Count > 1 && parameters[1].IndexOf('3') > -1)
            {
                BigInteger v;
                if (bytes >= 1000000000000)
                {
                    v = bytes / 1099511627776;
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", v) + (property.Compare(".suf", true) ? "TB" : string.Empty);
                }
                if (bytes >= 1000000000)
                {
                    v = bytes / 1073741824;
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", v) + (property.Compare(".suf", true) ? "GB" : string.Empty);
                }
                if (bytes >= 1000000)
                {
                    v = bytes / 1048576;
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", v) + (property.Compare(".suf", true) ? "MB" : string.Empty);
                }
                if (bytes >= 1000)
                {
                    v = bytes / 1024;
                    return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", v) + (property.Compare(".suf", true) ? "KB" : string.Empty);
                }
                if (bytes == 0)
                {
                    return "0" + (property.Compare(".suf", true) ? "B" : string.Empty);
                }
                return $"{bytes}" + (property.Compare(".suf", true) ? "B" : string.Empty);
            }

            if (tParam)
            {
                var ftb = bytes / 1099511627776;
                return (bytes != 0 ? string.Format(CultureInfo.InvariantCulture, "{0:#,#.##}", ftb) : "0") + (property.Compare(".suf", true) ? "TB" : string.Empty);
            }
            if (gParam)
            {
                var fgb = bytes / 1073741824;
                return (bytes != 0 ? string.Format(CultureInfo.InvariantCulture, "{0:#,#.##}", fgb) : "0") + (property.Compare(".suf", true) ? "GB" : string.Empty);
            }
            if (mParam)
            {
                var fmb = bytes / 1048576;
                return (bytes != 0 ? fmb.ToString("N", Options.Options.ScriptCulture) : "0") + (property.Compare(".suf", true) ? "MB" : string.Empty);
            }
            if (kParam)
            {
                var fkb = bytes / 1024;
                return (bytes != 0 ? fkb.ToString("N", Options.Options.ScriptCulture) : "0") + (property.Compare(".suf", true) ? "KB" : string.Empty);
            }
            if (bParam)
            {
                return (bytes != 0 ? bytes.ToString("N0", Options.Options.ScriptCulture) : "0") + (property.Compare(".suf", true) ? "B" : string.Empty);
            }

            if (bytes >= 1000000000000)
            {
                var t = bytes / 1099511627776;
                return t.ToString("N", Options.Options.ScriptCulture) + (property.Compare(".suf", true) ? "TB" : string.Empty);
            }
            if (bytes >= 1000000000)
            {
                var g = bytes / 1073741824;
                return g.ToString("N", Options.Options.ScriptCulture) + (property.Compare(".suf", true) ? "GB" : string.Empty);
            }
            if (bytes >= 1000000)
            {
                var m = bytes / 1048576;
                return m.ToString("N", Options.Options.ScriptCulture) + (property.Compare(".suf", true) ? "MB" : string.Empty);
            }
            if (bytes >= 1000)
            {
                var k = bytes / 1024;
                return k.ToString("N", Options.Options.ScriptCulture) + (property.Compare(".suf", true) ? "KB" : string.Empty);
            }
            if (bytes == 0)
            {
                return "0" + (property.Compare(".suf", true) ? "B" : string.Empty);
            }
            return bytes.ToString("N", Options.Options.ScriptCulture) + (property.Compare(".suf", true) ? "B" : string.Empty);
        }

        /// <summary>
        /// Evaluates an arithmetic expression in decimal arithmetic. The arguments are joined, and
        /// identifiers are parsed and executed in two rounds so the second round also expands
        /// identifiers in the first round's results. Calc(string) then converts the text to postfix
        /// tokens, which are evaluated on a stack.
        /// </summary>
        internal static string Calc(Script script, int line, List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0]))
            {
                Scripting.ShowScriptError(script, "Invalid format: $calc", line);
                return string.Empty;
            }
            var sb = new StringBuilder();
            for (var i = 0; i < parameters.Count; i++)
                sb.Append(parameters[i]);
            var tokens = MetaIdentifiers.ParseIdentifiers(sb.ToString(), false, true, null, 1, false);
            tokens = MetaIdentifiers.ParseIdentifiers(MetaIdentifiers.ExecuteIdentifiers(script, line, tokens), false, true, null, 1, false);
            var output = Calc(MetaIdentifiers.ExecuteIdentifiers(script, line, tokens));
            // A null token list means Calc(string) found a malformed expression, such as an
            // unmatched ')' or a number straight after ')'. The whole calculation then yields "0".
            if (output == null) return "0";
            var stack = new Stack<decimal>();

            // Postfix evaluation: numbers are pushed, and each operator pops its right operand
            // first (v1) and then its left operand (v2). For "2+3*4" the tokens are 2 3 4 * +,
            // which gives 3*4 = 12 and then 2+12 = 14.
            foreach (var token in output)
            {
                var isNum = 0;
                for (var i = 0; i < token.Length; i++)
                    if (char.IsDigit(token[i]) || token[i] == '.')
                        isNum++;
                // A token made only of digits and dots counts as a number. This also covers the
                // "0" operands that Calc(string) inserts for missing operands.
                if (isNum == token.Length)
                    stack.Push(token.ToDecimal(0));
                else
                {
                    decimal v1, v2;
                    decimal val;
                    switch (token)
                    {
                        case "+":
                            // A missing operand is taken as zero, so an operator facing an empty
                            // stack still produces a value.
                            v1 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            v2 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            try
                            {
                                val = v1 + v2;
                            }
                            catch
                            {
                                // Decimal overflow throws OverflowException. When that happens,
                                // this step's result becomes 0 and evaluation continues.
                                val = 0;
                            }
                            // Reassigning 0 replaces a zero that carries scale, such as 0.00 from
                            // 1.50 - 1.50, with plain 0 so that it prints as "0". The same
                            // normalisation follows every operator.
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        case "-":
                            v1 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            v2 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            try
                            {
                                // Operands are reversed for subtraction: "10-4" pops 4 as v1 and
                                // 10 as v2, giving 6.
                                val = v2 - v1;
                            }
                            catch
                            {
                                val = 0;
                            }
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        case "*":
                            v1 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            v2 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            try
                            {
                                val = v1 * v2;
                            }
                            catch
                            {
                                val = 0;
                            }
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        case "/":
                            v1 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            v2 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            // Division by zero aborts the whole calculation with "0", not just
                            // this step.
                            if (v1 == 0) return "0";
                            try
                            {
                                val = v2 / v1;
                            }
                            catch
                            {
                                val = 0;
                            }
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        case "^":
                            v1 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            v2 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            // Checks the exponent's text for a '.' to decide between Math.Pow in
                            // double and the exact DecimalPow.Pow used for non-negative integral
                            // exponents. Negative integral exponents also go through double. For
                            // example, 2^10 takes the exact path and gives 1024.
                            var decimals = v1.ToString(Options.Options.ScriptCulture).IndexOf(".", StringComparison.Ordinal);
                            try
                            {
                                if (decimals > -1)
                                    val = Convert.ToDecimal(Math.Pow((double)v2, (double)v1));
                                else
                                    val = v1 < 0 ? Convert.ToDecimal(Math.Pow((double)v2, (double)v1)) :
                                        DecimalPow.Pow(v2, (uint) v1);
                            }
                            catch
                            {
                                // Any failure in a power, such as a double result too large for
                                // decimal, makes the whole calculation return "0".
                                return "0";
                            }
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        case "%":
                            v1 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            v2 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            try
                            {
                                // The remainder takes the sign of the left operand, as C#'s %
                                // does, so -7 % 3 is -1. A zero divisor throws
                                // DivideByZeroException, and the calculation returns "0".
                                val = v2 % v1;
                            }
                            catch
                            {
                                return "0";
                            }
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        case "//":
                            v1 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            v2 = stack.Count > 0 ? stack.Pop() : decimal.Zero;
                            try
                            {
                                if (v1 == 0) return "0";
                                // Floor division rounds toward negative infinity. For example,
                                // "-7//2" is floor(-3.5) = -4, whereas "/" would give -3.5.
                                val = Math.Floor(v2 / v1);
                            }
                            catch
                            {
                                return "0";
                            }
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        // Negates the top of the stack. The parser emits the marker after its
                        // operand's tokens, so by the time it is reached that operand has already
                        // been evaluated.
                        case UnaryMinus:
                            stack.Push(-stack.Pop());
                            break;

                    }
                }
            }
            var result = "0";
            if (stack.Count > 0)
                result = stack.Pop().ToString(Options.Options.ScriptCulture).FormatNumber();
            return result;
        }

        /// <summary>
        /// Integer variant of Calc with the same parsing, but with BigInteger operands. Results are
        /// exact at any size, and every division truncates toward zero.
        /// </summary>
        internal static string CalcInt(Script script, int line, List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0]))
            {
                Scripting.ShowScriptError(script, "Invalid format: $calc", line);
                return string.Empty;
            }
            var sb = new StringBuilder();
            for (var i = 0; i < parameters.Count; i++)
                sb.Append(parameters[i]);
            var tokens = MetaIdentifiers.ParseIdentifiers(sb.ToString(), false, true, null, 1, false);
            tokens = MetaIdentifiers.ParseIdentifiers(MetaIdentifiers.ExecuteIdentifiers(script, line, tokens), false, true, null, 1, false);
            var output = Calc(MetaIdentifiers.ExecuteIdentifiers(script, line, tokens));
            if (output == null) return "0";
            var stack = new Stack<BigInteger>();

            foreach (var token in output)
            {
                var isNum = 0;
                for (var i = 0; i < token.Length; i++)
                    if (char.IsDigit(token[i]) || token[i] == '.')
                        isNum++;
                // Tokens containing a '.' still count as numbers here and are handed to
                // ToBigInteger with a default of 0.
                if (isNum == token.Length)
                    stack.Push(token.ToBigInteger(0));
                else
                {
                    BigInteger v1, v2;
                    BigInteger val;
                    switch (token)
                    {
                        case "+":
                            v1 = stack.Count > 0 ? stack.Pop() : 0;
                            v2 = stack.Count > 0 ? stack.Pop() : 0;
                            try
                            {
                                val = v1 + v2;
                            }
                            catch
                            {
                                val = 0;
                            }
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        case "-":
                            v1 = stack.Count > 0 ? stack.Pop() : 0;
                            v2 = stack.Count > 0 ? stack.Pop() : 0;
                            try
                            {
                                val = v2 - v1;
                            }
                            catch
                            {
                                val = 0;
                            }
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        case "*":
                            v1 = stack.Count > 0 ? stack.Pop() : 0;
                            v2 = stack.Count > 0 ? stack.Pop() : 0;
                            try
                            {
                                val = v1 * v2;
                            }
                            catch
                            {
                                val = 0;
                            }
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        case "/":
                        // Both "/" and "//" use BigInteger.Divide, which truncates toward zero:
                        // 7/2 is 3 and -7/2 is -3. This differs from the decimal evaluator, where
                        // "//" floors.
                        case "//":
                            v1 = stack.Count > 0 ? stack.Pop() : 0;
                            v2 = stack.Count > 0 ? stack.Pop() : 0;
                            if (v1 == 0) return "0";
                            try
                            {
                                val = BigInteger.Divide(v2, v1);
                            }
                            catch
                            {
                                val = 0;
                            }
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        case "^":
                            v1 = stack.Count > 0 ? stack.Pop() : 0;
                            v2 = stack.Count > 0 ? stack.Pop() : 0;
                            try
                            {
                                // The exponent is cast to int. A negative exponent makes
                                // BigInteger.Pow throw, and an exponent beyond int range makes the
                                // cast throw; either way this step becomes 0. 2^100 is computed
                                // exactly.
                                val = BigInteger.Pow(v2, (int)v1);
                            }
                            catch
                            {
                                val = 0;
                            }
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        case "%":
                            v1 = stack.Count > 0 ? stack.Pop() : 0;
                            v2 = stack.Count > 0 ? stack.Pop() : 0;
                            try
                            {
                                // A zero divisor throws DivideByZeroException. Here that only sets
                                // this step to 0, whereas the decimal evaluator aborts the whole
                                // calculation.
                                val = v2 % v1;
                            }
                            catch
                            {
                                val = 0;
                            }
                            if (val == 0) val = 0;
                            stack.Push(val);
                            break;

                        case UnaryMinus:
                            stack.Push(-stack.Pop());
                            break;

                    }
                }
            }
            if (stack.Count > 0)
                return stack.Pop().ToString(Options.Options.ScriptCulture);
            return "0";
        }

        /// <summary>
        /// Rounds up through double, so Ceil("2.1") is 3 and Ceil("-2.1") is -2. An argument with
        /// no extractable number gives "0". A value beyond decimal's range makes the cast throw,
        /// which also gives "0".
        /// </summary>
        internal static string Ceil(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractDecimal();
            if (string.IsNullOrEmpty(param)) return "0";
            try
            {
                var dec = (decimal)Math.Ceiling(param.ToDouble());
                return dec.ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Converts a character code to a one-character string, so Chr(65) is "A". Codes that are
        /// missing, zero, negative or unparsable give an empty string.
        /// </summary>
        internal static string Chr(List<string> parameters)
        {
            var chr = parameters[0].ExtractNumber();
            if (string.IsNullOrEmpty(chr)) return string.Empty;
            var i = chr.ToInt(-1);
            if (i <= 0) return string.Empty;
            var c = (char)i;
            return c.ToString();
        }

        /// <summary>
        /// Compresses a binary variable (flag 'b') or a file in place and returns "1" on success or
        /// "0" on failure. Raw deflate is the default. 'm', 'm0' or 'm2' selects zlib framing, 'm1'
        /// selects raw deflate again, and 'm' followed by any other digit selects gzip.
        /// </summary>
        internal static string Compress(List<string> parameters, Script script, int line)
        {
            var gZip = false;
            var zLib = false;
            var bin = false;

            // Mode letters are lower-cased first, so 'M' and 'B' act like 'm' and 'b'.
            var modes = parameters.Count > 1 ? parameters[1].ToLower() : string.Empty;
            var identifier = parameters[0];

            for (var i = 0; i < modes.Length; i++)
            {
                var mode = modes[i];
                switch (mode)
                {
                        case 'b':
                            bin = true;
                            continue;
                        case 'm':
                            zLib = true;
                            // A digit directly after 'm' is consumed as the format selector, so in
                            // "m1b" the '1' is not read as a separate flag.
                            if (i + 1 < modes.Length && char.IsNumber(modes[i + 1]))
                            {
                                i++;
                                switch (modes[i])
                                {
                                        case '0':
                                            // Inside this nested switch, continue applies to the
                                            // outer for loop and moves on to the next flag
                                            // character.
                                            continue;
                                        case '1':
                                            zLib = false;
                                            continue;
                                        case '2':
                                            continue;
                                        default:
                                            zLib = false;
                                            gZip = true;
                                            break;
                                }
                            }
                            break;
                }
            }
            if (bin)
            {
                if (!script.BinaryVariables.ContainsKey(identifier))
                {
                    Scripting.ShowScriptError(script, "$compress: " + Language.InvalidParameters, line);
                    return "0";
                }
                try
                {
                    using (var ms1 = new MemoryStream())
                    {
                        // The variable's bytes are copied into a memory stream so that the same
                        // read loop serves every format.
                        ms1.Write(script.BinaryVariables[identifier].Bvalue.ToArray(), 0, script.BinaryVariables[identifier].Bvalue.Count);
                        ms1.Position = 0;
                        var buffer = new byte[4096];
                        var adlerB = new byte[] { };
                        using (var ms2 = new MemoryStream())
                        {
                            if (gZip)
                            {
                                using (var zIpStream = new GZipStream(ms2, CompressionMode.Compress))
                                {
                                    int read;
                                    while ((read = ms1.Read(buffer, 0, buffer.Length)) > 0)
                                        zIpStream.Write(buffer, 0, read);
                                }
                            }
                            else if (zLib)
                            {
                                // 0x78 0x9c is the standard two-byte zlib header. DeflateStream
                                // writes only the raw deflate body, so the header is written by
                                // hand first and the Adler-32 trailer is appended after the
                                // compressed bytes.
                                var header = new byte[] { 0x78, 0x9c };
                                var bufferList = new List<byte>();
                                ms2.Write(header, 0, header.Length);
                                ms2.Position = 2;
                                using (var deflateStream = new DeflateStream(ms2, CompressionMode.Compress))
                                {
                                    int read;
                                    while ((read = ms1.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        // All input is gathered into one list first because the
                                        // Adler-32 checksum has to cover the whole uncompressed
                                        // data.
                                        for (var i = 0; i < read; i++) bufferList.Add(buffer[i]);
                                    }
                                    deflateStream.Write(bufferList.ToArray(), 0, bufferList.Count);
                                    var adlerSum = new Adler32Computer();
                                    adlerSum.Update(bufferList.ToArray(), 0, bufferList.Count);
                                    // BitConverter returns the checksum in machine byte order.
                                    // Reversing it gives most-significant-byte-first order on
                                    // little-endian hosts, which is the order the zlib trailer
                                    // uses.
                                    adlerB = BitConverter.GetBytes(adlerSum.Checksum);
                                    Array.Reverse(adlerB);
                                }
                            }
                            else
                            {
                                using (var deflateStream = new DeflateStream(ms2, CompressionMode.Compress))
                                {
                                    int read;
                                    while ((read = ms1.Read(buffer, 0, buffer.Length)) > 0)
                                        deflateStream.Write(buffer, 0, read);
                                }
                            }
                            // The variable is replaced only after compression succeeded.
                            // ms2.ToArray runs after the compression stream's using block has
                            // flushed and closed the stream, which MemoryStream still allows.
                            // adlerB stays empty unless the zlib branch ran.
                            script.BinaryVariables[identifier].Bvalue.Clear();
                            script.BinaryVariables[identifier].Bvalue.AddRange(ms2.ToArray());
                            script.BinaryVariables[identifier].Bvalue.AddRange(adlerB);
                        }
                    }
                    return "1";
                }
                catch(Exception)
                {
                    return "0";
                }
            }

            // Files are compressed into "<name>.tmp", which is then moved over the original. The
            // original is deleted only after the compressed copy has been written completely.
            var file = Files.FindPath(identifier);
            var tmpFile = file + ".tmp";

            if(!File.Exists(file))
                return "0";

            try
            {
                using (var fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var compressedFs = File.Open(tmpFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        if (gZip)
                        {
                            using (var zIpStream = new GZipStream(compressedFs, CompressionMode.Compress, false))
                            {
                                using (var sr = new StreamReader(fs))
                                {
                                    var buffer = new byte[4096];
                                    int read;
                                    while ((read = sr.BaseStream.Read(buffer, 0, buffer.Length)) > 0)
                                        zIpStream.Write(buffer, 0, read);
                                }
                            }
                        }
                        else if (zLib)
                        {
                            var header = new byte[] { 0x78, 0x9c };
                            var bufferList = new List<byte>();
                            compressedFs.Write(header, 0, header.Length);
                            // leaveOpen is true here so that compressedFs remains usable after the
                            // deflate stream closes. This lets the Adler-32 trailer be written
                            // after the flushed compressed data.
                            using (var deflateStream = new DeflateStream(compressedFs, CompressionMode.Compress, true))
                            {
                                using (var sr = new StreamReader(fs))
                                {
                                    var buffer = new byte[4096];
                                    int read;
                                    while ((read = sr.BaseStream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        for (var i = 0; i < read; i++) bufferList.Add(buffer[i]);
                                    }
                                }
                                var adlerSum = new Adler32Computer();
                                adlerSum.Update(bufferList.ToArray(), 0, bufferList.Count);
                                // The header array is reused to hold the big-endian checksum
                                // bytes, which are written once the deflate stream has closed.
                                header = BitConverter.GetBytes(adlerSum.Checksum);
                                Array.Reverse(header);
                                deflateStream.Write(bufferList.ToArray(), 0, bufferList.Count);
                            }
                            compressedFs.Write(header, 0, header.Length);
                        }
                        else
                        {
                            using (var deflateStream = new DeflateStream(compressedFs, CompressionMode.Compress, false))
                            {
                                using (var sr = new StreamReader(fs))
                                {
                                    var buffer = new byte[4096];
                                    int read;
                                    while ((read = sr.BaseStream.Read(buffer, 0, buffer.Length)) > 0)
                                        deflateStream.Write(buffer, 0, read);
                                }
                            }
                        }
                    }
                }
                File.Delete(file);
                File.Move(tmpFile, file);
                return "1";
            }
            catch (Exception)
            {
                return "0";
            }
        }

        /// <summary>
        /// Reverses Compress for a binary variable or a file, with flags matching Compress ('m1'
        /// selects raw deflate here through isZip). With no format flag, the first two bytes are
        /// inspected: 1F 8B means gzip, and 78 followed by 01, 9C or DA means zlib. Anything else
        /// is inflated as raw deflate.
        /// </summary>
        internal static string Decompress(List<string> parameters, Script script, int line)
        {
            var gZip = false;
            var zLib = false;
            var bin = false;
            var isZip = false;

            // As in Compress, the mode letters are lower-cased before parsing.
            var modes = parameters.Count > 1 ? parameters[1].ToLower() : string.Empty;
            var identifier = parameters[0];

            for (var i = 0; i < modes.Length; i++)
            {
                var mode = modes[i];
                switch (mode)
                {
                        case 'b':
                            bin = true;
                            continue;
                        case 'm':
                            zLib = true;
                            if (i + 1 < modes.Length && char.IsNumber(modes[i + 1]))
                            {
                                i++;
                                switch (modes[i])
                                {
                                        case '0':
                                            continue;
                                        case '1':
                                            isZip = true;
                                            zLib = false;
                                            continue;
                                        case '2':
                                            continue;
                                        default:
                                            zLib = false;
                                            gZip = true;
                                            break;
                                }
                            }
                            break;
                }
            }
            if (bin)
            {
                if (!script.BinaryVariables.ContainsKey(identifier))
                {
                    Scripting.ShowScriptError(script, "$decompress: " + Language.InvalidParameters, line);
                    return "0";
                }
                try
                {
                    using (var ms1 = new MemoryStream())
                    {
                        ms1.Write(script.BinaryVariables[identifier].Bvalue.ToArray(), 0, script.BinaryVariables[identifier].Bvalue.Count);
                        ms1.Position = 0;
                        if (!gZip && !zLib && !isZip)
                        {
                            var signature = new byte[2];
                            // Only two bytes are peeked. Shorter data leaves zeros in the
                            // signature array and is therefore treated as raw deflate.
                            ms1.Read(signature, 0, signature.Length);
                            if (signature[0] == 0x1f && signature[1] == 0x8b) //gZip
                                gZip = true;
                            else if (signature[0] == 0x78)
                            {
                                if(signature[1] == 0x01 || 
                                    signature[1] == 0xDA || 
                                    signature[1] == 0x9c)
                                    zLib = true;
                            }
                            // The stream is rewound after peeking at the signature so that each
                            // decoder starts from the first byte.
                            ms1.Position = 0;
                        }
                        using (var ms2 = new MemoryStream())
                        {
                            if (gZip)
                            {
                                using (var zIpStream = new GZipStream(ms1, CompressionMode.Decompress, false))
                                {
                                    var buffer = new byte[4096];
                                    int read;
                                    while ((read = zIpStream.Read(buffer, 0, buffer.Length)) > 0)
                                        ms2.Write(buffer, 0, read);
                                }
                            }
                            else if (zLib)
                            {
                                // For zlib data, Count - 6 bytes starting at offset 2 are written
                                // over the start of the stream before inflating. These are the
                                // bytes between the two-byte header and the four-byte Adler-32
                                // trailer.
                                ms1.Write(script.BinaryVariables[identifier].Bvalue.ToArray(),2, script.BinaryVariables[identifier].Bvalue.Count - 6);
                                ms1.Position = 0;
                                using (var deflateStream = new DeflateStream(ms1, CompressionMode.Decompress, false))
                                {
                                    var buffer = new byte[4096];
                                    int read;
                                    while ((read = deflateStream.Read(buffer, 0, buffer.Length)) > 0)
                                        ms2.Write(buffer, 0, read);
                                }
                            }
                            else
                            {
                                // Raw deflate rewrites the same bytes from position 0, leaving the
                                // stream content as it was, and inflates it from the start.
                                ms1.Write(script.BinaryVariables[identifier].Bvalue.ToArray(), 0, script.BinaryVariables[identifier].Bvalue.Count);
                                ms1.Position = 0;
                                using (var deflateStream = new DeflateStream(ms1, CompressionMode.Decompress, false))
                                {
                                    var buffer = new byte[4096];
                                    int read;
                                    while ((read = deflateStream.Read(buffer, 0, buffer.Length)) > 0)
                                        ms2.Write(buffer, 0, read);
                                }
                            }
                            // As in Compress, the variable keeps its old bytes unless decoding
                            // succeeded.
                            script.BinaryVariables[identifier].Bvalue.Clear();
                            script.BinaryVariables[identifier].Bvalue.AddRange(ms2.ToArray());
                        }
                    }
                    return "1";
                }
                catch (Exception)
                {
                    return "0";
                }
            }

            var file = Files.FindPath(identifier);
            var tmpFile = file + ".tmp";

            if (!File.Exists(file))
                return "0";

            try
            {
                using (var fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (!gZip && !zLib && !isZip)
                    {
                        var signature = new byte[2];
                        fs.Read(signature, 0, signature.Length);
                        if (signature[0] == 0x1f && signature[1] == 0x8b) //gZip
                            gZip = true;
                        else if (signature[0] == 0x78) {
                            if(signature[1] == 0x01 || 
                                signature[1] == 0xDA || 
                                signature[1] == 0x9c)
                                zLib = true;
                        }
                        fs.Position = 0;
                    }
                    // The decoded output goes to "<name>.tmp", which replaces the original only
                    // after every byte has been written.
                    using (var decompressedFs = File.Open(tmpFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        var buffer = new byte[4096];
                        int read;
                        if (gZip)
                        {
                            using (var zIpStream = new GZipStream(fs, CompressionMode.Decompress, false))
                            {
                                while ((read = zIpStream.Read(buffer, 0, buffer.Length)) > 0)
                                    decompressedFs.Write(buffer, 0, read);
                            }
                        }
                        else if (zLib)
                        {
                            // For zlib files, reading starts at offset 2 to skip the header, and
                            // the rest is buffered in memory. SetLength then cuts the last four
                            // bytes, the Adler-32 trailer, before inflating.
                            fs.Position = 2;
                            using (var ms = new MemoryStream())
                            {
                                while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                                    ms.Write(buffer, 0, read);
                                ms.SetLength(ms.Length - 4);
                                ms.Position = 0;
                                using (var deflateStream = new DeflateStream(ms, CompressionMode.Decompress, false))
                                {
                                    while ((read = deflateStream.Read(buffer, 0, buffer.Length)) > 0)
                                        decompressedFs.Write(buffer, 0, read);
                                }
                            }
                        }
                        else
                        {
                            using (var deflateStream = new DeflateStream(fs, CompressionMode.Decompress, false))
                            {
                                while ((read = deflateStream.Read(buffer, 0, buffer.Length)) > 0)
                                    decompressedFs.Write(buffer, 0, read);
                            }
                        }
                    }
                }
                File.Delete(file);
                File.Move(tmpFile, file);
                return "1";
            }
            catch (Exception)
            {
                // On failure the partial temporary file is removed, ignoring any error, and the
                // original file is left untouched.
                try
                {
                    File.Delete(tmpFile);
                }
                catch
                {
                    //ignored
                }
                return "0";
            }
        }

        /// <summary>
        /// Cosine of radians, or of degrees for the exact property ".deg", in which case the
        /// argument is converted with π·x/180 first. Results the IsZero check accepts are replaced
        /// by exact 0 before conversion.
        /// </summary>
        internal static string Cos(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractDecimal();
            try
            {
                double val;
                decimal dec;
                if (property == ".deg")
                {
                    val = Math.Cos(Math.PI * param.ToDouble() / 180);
                    if (val.IsZero()) val = 0;
                    dec = Convert.ToDecimal(val);
                    return dec.ToString(Options.Options.ScriptCulture);
                }
                val = Math.Cos(param.ToDouble());
                if (val.IsZero()) val = 0;
                dec = Convert.ToDecimal(val);
                return dec.ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Hyperbolic cosine, where the ".deg" property also converts the argument from degrees to
        /// radians first. Arguments large enough to overflow decimal give an empty string.
        /// </summary>
        internal static string Cosh(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractDecimal();
            try
            {
                double val;
                decimal dec;
                if (property == ".deg")
                {
                    val = Math.Cosh(Math.PI * param.ToDouble() / 180);
                    if (val.IsZero()) val = 0;
                    dec = Convert.ToDecimal(val);
                    return dec.ToString(Options.Options.ScriptCulture);
                }
                val = Math.Cosh(param.ToDouble());
                if (val.IsZero()) val = 0;
                dec = Convert.ToDecimal(val);
                return dec.ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Sums, over every argument after the first, the number of times that argument occurs in
        /// the first. For example, Count("banana", "a", "n") is 3 + 2 = 5.
        /// </summary>
        internal static string Count(List<string> parameters, bool ignoreCase)
        {
            var i = 0;
            for (var j = 1; j < parameters.Count; j++)
                i += Strings.Count(parameters[0], parameters[j], ignoreCase);
            return i.ToString();
        }

        /// <summary>
        /// Encodes text or a binary variable according to flag letters. 'a' is base32, 'm' is
        /// base64 ('u' cancels 'm'), 'b' means a binary variable ('t' cancels it), 'h' is HTML, 'r'
        /// is URL escaping and 'x' is hex. 'B' gives a bit string, 'R' ROT13 and 'O' octal; with
        /// none of these the data is uuencoded. An optional numeric third argument selects one
        /// 45-byte block, and a value of 0 asks for the block count instead.
        /// </summary>
        internal static string Encode(List<string> parameters, Script script, int line)
        {
            var b64 = false;
            var binVar = false;
            var html = false;
            var b32 = false;
            var e32 = false;
            var encrypt = false;
            var hex = false;
            var url = false; //extra
            var bin = false; //extra
            var rot = false; //extra
            var oct = false; //extra

            // The first argument is both the text to encode and, on the 'b' path, the binary
            // variable's name.
            var hexVar = parameters[0];

            if (parameters.Count > 1)
            {
                // Flags are case-sensitive, so 'b' selects a binary variable while 'B' selects
                // bit-string output.
                for (var i = 0; i < parameters[1].Length; i++)
                {
                    switch (parameters[1][i])
                    {
                            case 'a':
                                b32 = true;
                                continue;
                            case 'm':
                                b64 = true;
                                continue;
                            case 'u':
                                b64 = false;
                                continue;
                            case 'b':
                                binVar = true;
                                continue;
                            case 't':
                                binVar = false;
                                continue;
                            case 'h':
                                html = true;
                                continue;
                            case 'c':
                                e32 = true;
                                continue;
                            case 'e':
                                encrypt = true;
                                continue;
                            case 'x':
                                hex = true;
                                continue;

                            case 'r':
                                url = true;
                                continue;
                            case 'B':
                                bin = true;
                                continue;
                            case 'R':
                                rot = true;
                                continue;
                            case 'O':
                                oct = true;
                                continue;
                    }
                }
            }
            // lines stays -1, meaning no block selection, unless the third argument is numeric.
            var lines = -1;
            var param4 = parameters.Count > 2 ? parameters[2] : string.Empty;
            if (param4.IsNumeric())
                lines = param4.ToInt(-1);

            if (binVar)
            {
                if (!script.BinaryVariables.ContainsKey(hexVar))
                {
                    Scripting.ShowScriptError(script, "$encode: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
                var var = script.BinaryVariables[hexVar];
                var bytes = new byte[var.Bvalue.Count];
                var.Bvalue.CopyTo(bytes, 0);
                if (e32) return string.Empty;
                if (encrypt) return string.Empty;
                byte[] result;
                if (b32)
                {
                    try
                    {
                        // On the binary path, a third argument that is not a positive number
                        // leaves the variable's bytes unencoded, though their count is still
                        // returned.
                        if (parameters.Count > 2 && lines < 1)
                            result = bytes;
                        else
                        {
                            // Block N covers bytes 45·(N-1) through 45·N - 1, so block 2 of a
                            // 100-byte value is bytes 45 to 89. A block past the end becomes empty
                            // rather than failing.
                            if (lines > 0)
                            {
                                lines--;
                                var offset = 45 * lines;
                                if (offset >= bytes.Length) offset = bytes.Length;
                                var end = Math.Min(offset + 45, bytes.Length);
                                var buffer = new List<byte>();
                                for (var i = offset; i < end; i++)
                                    buffer.Add(bytes[i]);
                                bytes = buffer.ToArray();
                            }
                            result = Encoding.UTF8.GetBytes(Base32Encoding.ToString(bytes));
                        }
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
                else if (b64)
                {
                    try
                    {
                        if (parameters.Count > 2 && lines < 1)
                            result = bytes;
                        else
                        {
                            if (lines > 0)
                            {
                                lines--;
                                var offset = 45 * lines;
                                if (offset >= bytes.Length) offset = bytes.Length;
                                var end = Math.Min(offset + 45, bytes.Length);
                                var buffer = new List<byte>();
                                for (var i = offset; i < end; i++)
                                    buffer.Add(bytes[i]);
                                bytes = buffer.ToArray();
                            }
                            result = Encoding.UTF8.GetBytes(Convert.ToBase64String(bytes));
                        }
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
                else if (html)
                    result = Encoding.UTF8.GetBytes(Strings.HtmEncodeCodes(Encoding.UTF8.GetString(bytes)));
                else if (url)
                    result = Encoding.UTF8.GetBytes(Uri.EscapeDataString(Encoding.UTF8.GetString(bytes)));
                else if (hex)
                {
                    // Each byte becomes two uppercase hex digits, so a 3-byte value yields 6
                    // characters.
                    var builder = new StringBuilder();
                    foreach (var b in bytes)
                        builder.Append(string.Format("{0:X2}", b));
                    result = Encoding.UTF8.GetBytes(builder.ToString());
                }
                else
                {
                    try
                    {
                        if (parameters.Count > 2 && lines < 1)
                            result = bytes;
                        else
                        {
                            if (lines > 0)
                            {
                                lines--;
                                var offset = 45 * lines;
                                if (offset >= bytes.Length) offset = bytes.Length;
                                var end = Math.Min(offset + 45, bytes.Length);
                                var buffer = new List<byte>();
                                for (var i = offset; i < end; i++)
                                    buffer.Add(bytes[i]);
                                bytes = buffer.ToArray();
                            }
                            // Uuencodes the selected bytes. When their length is a multiple of 3,
                            // including zero, four backquote characters are appended to the
                            // output.
                            result = UuCode.Encode(new MemoryStream(bytes)).ToArray();
                            if (bytes.Length % 3 == 0)
                            {
                                var buffer = new List<byte>();
                                buffer.AddRange(result);
                                buffer.AddRange(Encoding.ASCII.GetBytes("````"));
                                result = buffer.ToArray();
                            }
                        }
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
                // The variable is overwritten with the encoded bytes and the new length is
                // returned; for example, 3 input bytes base64-encode to 4.
                var.Bvalue.Clear();
                for (var i = 0; i < result.Length; i++)
                    var.Bvalue.Add(result[i]);
                return result.Length.ToString();
            }

            if (e32)
                return string.Empty;
            if (encrypt)
                return string.Empty;

            if (b32)
            {
                try
                {
                    var bytes = Strings.Encode32(parameters[0]);
                    // With a block argument of 0, the text path returns the number of 45-byte
                    // blocks, computed as length/45 + 1. For example, 100 bytes gives 3, and empty
                    // input gives 0.
                    if (lines == 0)
                    {
                        var blocks = bytes.Length == 0 ? 0 : (bytes.Length / 45) + 1;
                        return blocks.ToString();
                    }
                    if (lines > 0)
                    {
                        lines--;
                        var offset = 45 * lines;
                        // Unlike the binary path, a block beyond the data here returns an empty
                        // string.
                        if (offset >= bytes.Length)
                            return string.Empty;
                        var end = Math.Min(offset + 45, bytes.Length);
                        var buffer = new List<byte>();
                        for (var i = offset; i < end; i++)
                            buffer.Add(bytes[i]);
                        bytes = buffer.ToArray();
                    }
                    return Base32Encoding.ToString(bytes);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
            if (b64)
            {
                try
                {
                    var bytes = Strings.Encode32(parameters[0]);
                    if (lines == 0)
                    {
                        var blocks = bytes.Length == 0 ? 0 : (bytes.Length / 45) + 1;
                        return blocks.ToString();
                    }
                    if (lines > 0)
                    {
                        lines--;
                        var offset = 45 * lines;
                        if (offset >= bytes.Length)
                            return string.Empty;
                        var end = Math.Min(offset + 45, bytes.Length);
                        var buffer = new List<byte>();
                        for (var i = offset; i < end; i++)
                            buffer.Add(bytes[i]);
                        bytes = buffer.ToArray();
                    }
                    return Convert.ToBase64String(bytes);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
            if (html)
                return Strings.HtmEncodeCodes(parameters[0]);
            if (url)
                return Uri.EscapeDataString(parameters[0]);
            if (hex)
            {
                var builder = new StringBuilder();
                foreach (var b in Strings.Encode32(parameters[0]))
                    builder.Append(string.Format("{0:X2}", b));
                return builder.ToString();
            }
            if (bin)
            {
                // Each UTF-8 byte becomes eight binary digits, so "A" gives "01000001".
                var bytes = Encoding.UTF8.GetBytes(parameters[0]);
                var sb = new StringBuilder();
                for (var i = 0; i < bytes.Length; i++)
                    sb.Append(Convert.ToString(bytes[i], 2).PadLeft(8, '0'));
                return sb.ToString();
            }
            if (rot)
                return Strings.Rot13(parameters[0]);
            // Octal mode works per UTF-16 character rather than per byte, so "AB" gives "101 102".
            if (oct)
            {
                var result = new StringBuilder();
                foreach (var c in parameters[0])
                {
                    var b = Convert.ToString(c, 8);
                    result.Append(b + ' ');
                }
                return result.ToString().Trim();
            }

            // Default uuencoding of the text. It uses the same 45-byte block selection and the
            // same trailing-backquote rule as the binary path.
            var arrayOut = Strings.Encode32(parameters[0]);
            if (lines == 0)
            {
                var blocks = arrayOut.Length == 0 ? 0 : (arrayOut.Length / 45) + 1;
                return blocks.ToString();
            }
            if (lines > 0)
            {
                lines--;
                var offset = 45 * lines;
                if (offset >= arrayOut.Length)
                    return string.Empty;
                var end = Math.Min(offset + 45, arrayOut.Length);
                var buffer = new List<byte>();
                for (var i = offset; i < end; i++)
                    buffer.Add(arrayOut[i]);
                arrayOut = buffer.ToArray();
            }
            var arrayIn = new MemoryStream(arrayOut);
            try
            {
                var result = Encoding.UTF8.GetString(UuCode.Encode(arrayIn).ToArray());
                return arrayOut.Length % 3 == 0 ? result + "````" : result;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Decrypts the first argument with the OldBlowfish type, using the ASCII bytes of the
        /// second argument as the key. A missing key gives an empty string. Any exception also
        /// gives an empty string, with its message sent to Tools.SDebug.
        /// </summary>
        internal static string Decrypt(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[1])) return string.Empty;
            try
            {
                var bci = new OldBlowfish(Encoding.ASCII.GetBytes(parameters[1]));
                return bci.Decrypt(parameters[0]);
            }
            catch (Exception ex)
            {
                Tools.SDebug("Decrypt: " + ex.Message);
                return string.Empty;
            }
        }

        internal static string Encrypt(List<string> parameters)
        {
            return string.Empty;
        }

        /// <summary>
        /// Reverses Encode for the same flag letters, working on text or on a binary variable
        /// ('b'). Invalid input reports a script error and returns an empty string. The hex and
        /// octal paths skip malformed pieces instead of failing.
        /// </summary>
        internal static string Decode(List<string> parameters, Script script, int line)
        {
            var binVar = false;
            var hex = false;
            var b64 = false;
            var b32 = false;
            var url = false;
            var html = false;
            var bin = false; //extra
            var rot = false; //extra
            var oct = false; //extra
            // The same case-sensitive flag letters as Encode are read here, and later letters
            // override earlier ones where they conflict, as with 'm' followed by 'u'.
            if (parameters.Count > 1)
            for(var i = 0; i < parameters[1].Length; i++) {
                switch (parameters[1][i])
                {
                        case 'a':
                            b32 = true;
                            continue;
                        case 'm':
                            b64 = true;
                            continue;
                        case 'u':
                            b64 = false;
                            continue;
                        case 'b':
                            binVar = true;
                            continue;
                        case 't':
                            binVar = false;
                            continue;
                        case 'h':
                            html = true;
                            continue;
                        case 'x':
                            hex = true;
                            continue;
                            case 'r':
                                url = true;
                                continue;
                            case 'B':
                                bin = true;
                                continue;
                            case 'R': 
                                rot = true;
                                continue;
                            case 'O':
                                oct = true;
                                continue;
                    }
                }
            if (binVar)
            {
                //$decode(<variable>,b)
                if (!script.BinaryVariables.ContainsKey(parameters[0]) || script.BinaryVariables[parameters[0]].Bvalue.Count == 0)
                {
                    Scripting.ShowScriptError(script, "$decode: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
                var var = script.BinaryVariables[parameters[0]];
                var bytes = new byte[var.Bvalue.Count];
                var.Bvalue.CopyTo(bytes, 0);
                byte[] data;
                if (b32)
                {
                    try
                    {
                        // Before base32 decoding, '0', '1' and '8' are replaced by 'o', 'L' and
                        // 'B', so those digits are read as the letters they resemble.
                        data = Base32Encoding.ToBytes(Encoding.UTF8.GetString(bytes).Replace("0", "o").Replace("1", "L").Replace("8", "B"));
                    }
                    catch
                    {
                        Scripting.ShowScriptError(script, "$decode: " + Language.InvalidParameters, line);
                        return string.Empty;
                    }
                }
                else if (b64)
                {
                    // Base64 input is repaired before decoding. Trailing '=' characters are
                    // removed, and a length that leaves remainder 1 when divided by 4 loses its
                    // last character, since that length cannot be valid base64. '=' padding is
                    // then added back up to a multiple of 4, so "QQ" becomes "QQ==" and decodes to
                    // "A".
                    var b64Bytes = new List<byte>(bytes);
                    while (b64Bytes.Count > 0 && b64Bytes[b64Bytes.Count - 1] == 0x3D)
                        b64Bytes.RemoveAt(b64Bytes.Count - 1);
                    var mod = b64Bytes.Count % 4;
                    if (mod == 1 && b64Bytes.Count > 0)
                        b64Bytes.RemoveAt(b64Bytes.Count - 1);
                    mod = b64Bytes.Count % 4;
                    if (mod > 0)
                    {
                        var extra = 4 - mod;
                        for (var i = 0; i < extra; i++)
                        {
                            b64Bytes.Add(0x3D);
                        }
                    }
                    bytes = b64Bytes.ToArray();
                    try
                    {
                        data = Convert.FromBase64String(Encoding.UTF8.GetString(bytes));
                    }
                    catch
                    {
                        Scripting.ShowScriptError(script, "$decode: " + Language.InvalidParameters, line);
                        return string.Empty;
                    }
                }
                else if (html)
                {
                    data = Encoding.UTF8.GetBytes(Strings.HtmlDecode(Encoding.UTF8.GetString(bytes)));
                }
                else if (url)
                {
                    data = Encoding.UTF8.GetBytes(Uri.UnescapeDataString(Encoding.UTF8.GetString(bytes)));
                }
                else if (hex)
                {
                    try
                    {
                        // Hex digits are read in pairs. A pair that does not parse is skipped and
                        // an odd final character is ignored, so "41zz42" yields the bytes 0x41 and
                        // 0x42.
                        var str2 = Encoding.UTF8.GetString(bytes);
                        var count = str2.Length / 2;
                        var output = new List<byte>();
                        for (var i = 0; i < count; i++)
                        {
                            try
                            {
                                output.Add(Convert.ToByte(str2.Substring(i * 2, 2), 16));
                            }
                            catch
                            {
                                //ignored
                            }
                        }
                        data = output.ToArray();
                    }
                    catch
                    {
                        Scripting.ShowScriptError(script, "$decode: " + Language.InvalidParameters, line);
                        return string.Empty;
                    }
                }
                else
                {
                    // Any lowercase character marks the data as not uuencoded. In that case the
                    // input is replaced by no bytes before decoding.
                    var ch = Encoding.UTF8.GetString(bytes);
                    for (var i = 0; i < ch.Length; i++)
                    {
                        if (!char.IsLower(ch[i]))
                            continue;
                        bytes = new byte[] {};
                        break;
                    }
                    var stream = new MemoryStream(bytes);
                    try
                    {
                        data = UuCode.Decode(stream).ToArray();
                    }
                    catch
                    {
                        Scripting.ShowScriptError(script, "$decode: " + Language.InvalidParameters, line);
                        return string.Empty;
                    }
                }
                // The variable's bytes are replaced by the decoded data, and the decoded length is
                // returned.
                var.Bvalue.Clear();
                for (var i = 0; i < data.Length; i++)
                    var.Bvalue.Add(data[i]);
                return data.Length.ToString();
            }

            if (b32)
            {
                try
                {
                    var array = Base32Encoding.ToBytes(parameters[0].Replace("0", "o").Replace("1", "L").Replace("8", "B"));
                    return Encoding.UTF8.GetString(array);
                }
                catch
                {
                    Scripting.ShowScriptError(script, "$decode: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
            }

            if (b64)
            {
                try
                {
                    // Applies the same base64 repair as the binary path, this time to the string
                    // itself.
                    var b64Str = parameters[0].TrimEnd('=');
                    var mod = b64Str.Length % 4;
                    if (mod == 1)
                    {
                        // remove invalid trailing characters
                        b64Str = b64Str.Substring(0, b64Str.Length - 1);
                        mod = b64Str.Length % 4;
                    }
                    if (mod > 0)
                    {
                        var extra = 4 - mod;
                        b64Str += new string('=', extra);
                    }
                    return Encoding.UTF8.GetString(Convert.FromBase64String(b64Str).TrimBytes());
                }
                catch
                {
                    Scripting.ShowScriptError(script, "$decode: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
            }

            if (html)
                return Strings.HtmlDecode(parameters[0]);
            if (url)
                return Uri.UnescapeDataString(parameters[0]);
            if (hex)
            {
                var output = new List<byte>();
                try
                {
                    var count = parameters[0].Length / 2;
                    for (var i = 0; i < count; i++)
                    {
                        try
                        {
                            output.Add(Convert.ToByte(parameters[0].Substring(i * 2, 2), 16));
                        }
                        catch
                        {
                            //ignored
                        }
                    }
                }
                catch
                {
                    Scripting.ShowScriptError(script, "$decode: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
                return Encoding.UTF8.GetString(output.ToArray().TrimBytes());
            }
            if (bin)
            {
                // GetBytesFromBinaryString turns the bit string back into bytes, which are read as
                // UTF-8; this is the reverse of the 'B' encoding.
                var bytes = parameters[0].GetBytesFromBinaryString();
                return Encoding.UTF8.GetString(bytes);
            }
            if (rot)
                return Strings.Rot13(parameters[0]);
            if (oct)
            {
                var sb = new StringBuilder();
                // Octal values are separated by single spaces, and each becomes one UTF-16
                // character. Unparsable values are skipped, so "101 x 102" gives "AB".
                var split = parameters[0].Split(' ');
                for (var i = 0; i < split.Length; i++)
                {
                    try
                    {
                        sb.Append((char) Convert.ToInt32(split[i], 8));
                    }
                    catch
                    {
                        //ignored
                    }
                }
                return sb.ToString();
            }

            // Uudecoding of text. Any lowercase letter rejects the text with an empty result and
            // no error message.
            var str1 = parameters[0];
            for (var i = 0; i < str1.Length; i++)
            {
                if (char.IsLower(str1[i]))
                    return string.Empty;
            }
            var uuStream = new MemoryStream(Encoding.UTF8.GetBytes(str1));
            try
            {
                return Encoding.UTF8.GetString(UuCode.Decode(uuStream).ToArray().TrimBytes());
            }
            catch
            {
                Scripting.ShowScriptError(script, "$decode: " + Language.InvalidParameters, line);
                return string.Empty;
            }
        }

        /// <summary>
        /// Rounds down through double, so Floor("2.9") is 2 and Floor("-2.1") is -3. An empty
        /// extraction or an out-of-range result gives "0".
        /// </summary>
        internal static string Floor(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractDecimal();
            if (string.IsNullOrEmpty(param)) return "0";
            try
            {
                var dec = (decimal)Math.Floor(param.ToDouble());
                return dec.ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Returns the text that ExtractNumber takes from the argument, with "-0" reported as "0".
        /// </summary>
        internal static string Int(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractNumber();
            if (string.IsNullOrEmpty(param)) return "0";
            return param.Compare("-0", false) || string.IsNullOrEmpty(param) ? "0" : param;
        }

        /// <summary>
        /// Tests bit N (1-based) of the first number. For example, IsBit(5, 3) checks 5 &amp; 4,
        /// which is non-zero, so it returns "1".
        /// </summary>
        internal static string IsBit(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0]) || string.IsNullOrEmpty(parameters[1])) return string.Empty;
            var p1 = parameters[0].ExtractNumber();
            var p2 = parameters[1].ExtractNumber();
            if (string.IsNullOrEmpty(p1) || string.IsNullOrEmpty(p2)) return "0";
            return (p1.ToBigInteger() & (BigInteger)1 << (p2.ToInt(0) - 1)) != 0 ? "1" : "0";
        }

        internal static string IsLower(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            return !Strings.IsLower(parameters[0]) ? "$false" : "$true";
        }

        internal static string IsUpper(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            return !Strings.IsUpper(parameters[0]) ? "$false" : "$true";
        }

        /// <summary>
        /// Returns the first N characters, or, for a negative N, everything except the last |N|
        /// characters. Left("hello", -2) is "hel" and Left("hi", 5) is "hi". A negative count that
        /// removes more than the whole string returns an empty string.
        /// </summary>
        internal static string Left(List<string> parameters)
        {
            var length = parameters[1].ExtractNumber();
            
            if (!length.IsNumeric())
                return string.Empty;
            
            var len = length.ToInt(0);

            if (len < 0)
                len = parameters[0].Length - Math.Abs(len);
            
            if (parameters[0].Length == 0 || len < 0)
                return string.Empty;
            
            if (len > parameters[0].Length)
                len = parameters[0].Length;
            
            return parameters[0].Substring(0, len);
        }

        internal static string Len(List<string> parameters)
        {
            return parameters.Count == 0 ? "0" : parameters[0].Length.ToString();
        }

        /// <summary>
        /// Least common multiple of all numeric arguments, folded pairwise as a·b / gcd(a, b), so
        /// Lcm(4, 6) is 24 / 2 = 12. The first argument seeds the result. If it has no number, the
        /// result starts at 0 and stays 0.
        /// </summary>
        internal static string Lcm(List<string> parameters)
        {
            BigInteger result = 0;
            for (var i = 0; i < parameters.Count; i++)
            {
                var numStr = parameters[i].ExtractNumber();
                if (string.IsNullOrEmpty(numStr)) continue;
                var num = numStr.ToBigInteger(0);
                if (i == 0)
                {
                    result = num;
                    continue;
                }

                var larg = result * num;
                var gcd = BigInteger.GreatestCommonDivisor(result, num);
                result = larg / gcd;
            }
            return result.ToString();
        }

        /// <summary>
        /// Greatest common divisor of all numeric arguments, skipping arguments without a number.
        /// Starting from 0 works because gcd(0, n) = |n|, so Gcd(12, 18) goes 12, then 6.
        /// </summary>
        internal static string Gcd(List<string> parameters)
        {
            BigInteger result = 0;
            for (var i = 0; i < parameters.Count; i++)
            {
                var numStr = parameters[i].ExtractNumber();
                if (string.IsNullOrEmpty(numStr)) continue;
                var num = numStr.ToBigInteger(0);
                result = BigInteger.GreatestCommonDivisor(result, num);
            }
            return result.ToString();
        }

        /// <summary>
        /// Modular inverse of A modulo M, computed with the extended Euclidean algorithm. Returns
        /// "-1" when no inverse exists.
        /// </summary>
        internal static string ModInv(List<string> parameters)
        {
            var numA = parameters[0].ExtractNumber();
            var numB = parameters[1].ExtractNumber().TrimStart('-');

            if (string.IsNullOrEmpty(numA) || string.IsNullOrEmpty(numB))
                return string.Empty;

            BigInteger A;
            // Parsing uses the raw arguments, not the extracted numbers checked above. Text that
            // TryParse rejects becomes 0.
            BigInteger.TryParse(parameters[0], out A);
            BigInteger M;
            BigInteger.TryParse(parameters[1], out M);

            // An M of 0 or 1 gives "0", an A of 0 gives "-1" because there is no inverse, and an A
            // of 1 is its own inverse.
            if (M == 0 || M == 1)
                return "0";
            if (A == 0)
                return "-1";
            if (A == 1)
                return "1";

            // A negative A is mapped into the range 1..M, so A = -3 with M = 11 becomes 8.
            if (A < 0)
                A = M - (BigInteger.Abs(A) % M);

            var M2 = M - 2;

            // A negative modulus leaves M2 below zero, so the method returns "0".
            if (M == 0 || M2 < 0)
                return "0";

            var y2 = BigInteger.Zero;
            var y1 = BigInteger.One;
            var rem = A % M;
            var M0 = M;

            // Extended Euclid that keeps only the coefficient of A. For A = 3 and M = 11, the
            // remainders run 3, 2, 1, 0 and y2 ends at 4. Check: 3·4 = 12 ≡ 1 (mod 11).
            while (rem != 0)
            {
                var quotient = M0 / rem;
                var temp = rem;
                rem = M0 - (quotient * rem);
                M0 = temp;
                temp = y1;
                y1 = y2 - (quotient * y1);
                y2 = temp;
            }

            if(y2 < 0)
                y2 += M;
            // M0 ends as gcd(A, M), and an inverse exists only when that gcd is 1. A negative
            // coefficient is moved into range by adding M first.
            return M0 == 1 ? y2.ToString() : "-1";
        }

        /// <summary>
        /// Computes A^B mod M with BigInteger.ModPow, so PowMod(2, 10, 1000) = 1024 mod 1000 = 24.
        /// The modulus is made positive and a negative base is reduced into range. A negative
        /// exponent uses the modular inverse of A.
        /// </summary>
        internal static string PowMod(List<string> parameters)
        {
            var numA = parameters[0].ExtractNumber();
            var numB = parameters[1].ExtractNumber();
            var numM = parameters[2].ExtractNumber();

            if (string.IsNullOrEmpty(numA) || 
                string.IsNullOrEmpty(numB) || 
                string.IsNullOrEmpty(numM))
                return string.Empty;

            BigInteger A;
            BigInteger.TryParse(numA, out A);
            BigInteger B;
            BigInteger.TryParse(numB, out B);
            BigInteger M;
            BigInteger.TryParse(numM, out M);

            if (M < 0)
                M = BigInteger.Abs(M);
            if (M < 2)
                return "0";
            // C#'s % keeps the dividend's sign, so A = -3 with M = 11 becomes 11 + (-3) = 8.
            if (A < 0)
                A = M + (A % M);
            if (B < 2)
            {
                if(B == 0)
                    return "1";
                if(B == 1)
                    return (A % M).ToString();
                // For a negative exponent, the base is replaced by its inverse and the exponent by
                // its magnitude. For example, PowMod(3, -1, 11) uses the inverse 4 and returns 4.
                A = ModInv(new List<string> {A.ToString(), M.ToString()}).ToBigInteger(-1);
                B = BigInteger.Abs(B);
            }
            return BigInteger.ModPow(A, B, M).ToString();
        }

        /// <summary>
        /// Base-2 logarithm. Zero and negative inputs give an empty string instead of NaN or
        /// negative infinity.
        /// </summary>
        internal static string Log2(List<string> parameters)
        {
            
            var param = parameters[0].ExtractDecimal();
            if (string.IsNullOrEmpty(param)) return string.Empty;
            var val = param.ToDouble();
            if (val.IsZero() || val < 0) return string.Empty;
            try
            {
                val = Convert.ToDouble(Math.Log(val, 2));
                return val.IsZero() ? "0" : Convert.ToDecimal(val).ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Cube root that removes the sign first, because Math.Pow returns NaN for a negative base
        /// with a fractional exponent. "-8" is computed as 8^(1/3) and then prefixed with "-". An
        /// empty extraction returns "0", while a value equal to zero returns an empty string.
        /// </summary>
        internal static string Cbrt(List<string> parameters)
        {
            
            var param = parameters[0].ExtractDecimal();
            var sign = param.StartsWith("-", StringComparison.Ordinal);
            if (sign)
                param = param.Substring(1);
            if (string.IsNullOrEmpty(param))
                return "0";
            var val = param.ToDouble();
            if (val.IsZero()) return string.Empty;
            try
            {
                val = Convert.ToDouble(Math.Pow(val, 0.3333333333333333));
                return (sign ? "-" : string.Empty) + (val.IsZero() ? "0" : Convert.ToDecimal(val).ToString(Options.Options.ScriptCulture));
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Natural logarithm with the same input rules as Log2.
        /// </summary>
        internal static string Log(List<string> parameters)
        {
            var param = parameters[0].ExtractDecimal();
            if (string.IsNullOrEmpty(param)) return string.Empty;
            var val = param.ToDouble();
            if (val.IsZero() || val < 0) return string.Empty;
            try
            {
                val = Convert.ToDouble(Math.Log(val));
                return val.IsZero() ? "0" : Convert.ToDecimal(val).ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Base-10 logarithm with the same input rules as Log2.
        /// </summary>
        internal static string Log10(List<string> parameters)
        {
            var param = parameters[0].ExtractDecimal();
            if (string.IsNullOrEmpty(param)) return string.Empty;
            var val = param.ToDouble();
            if (val.IsZero() || val < 0) return string.Empty;
            try
            {
                val = Math.Log10(val);
                return val.IsZero() ? "0" : Convert.ToDecimal(val).ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts between dotted IP text and its numeric form. Text with exactly three dots, or
        /// containing any colon, goes to Num.IpToLong, and a positive result is returned. Otherwise
        /// the text before the first dot is parsed as a number and formatted with Num.LongToIp.
        /// </summary>
        internal static string LongIp(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;

            if (parameters[0].Count('.') == 3 || 
                parameters[0].IndexOf(":", StringComparison.Ordinal) > -1)
            {
                var num = Num.IpToLong(parameters[0]);
                if (num > 0)
                    return num.ToString();
            }

            var bytes = parameters[0].Split('.');
            long numeric;
            // A parsed number outside 32 bits keeps only its low 32 bits through the uint cast
            // before it is formatted.
            return bytes.Length == 0 || !long.TryParse(bytes[0], out numeric) ? string.Empty : 
                Num.LongToIp((uint) numeric);
        }

        /// <summary>
        /// Substring with a 1-based start and an optional length. A start of 0 is treated as 1, and
        /// a negative start counts from the end. A length of 0 returns the number of characters
        /// from the start to the end, and a negative length drops that many characters from the
        /// end.
        /// </summary>
        internal static string Mid(List<string> parameters)
        {
            var identifier = parameters[0];

            if (string.IsNullOrEmpty(identifier)) return string.Empty;
            var offset1 = parameters[1].ExtractNumber().ToInt(0);
            var offset2 = parameters.Count > 2 ? parameters[2].ExtractNumber().ToInt(0) : identifier.Length;
            if (offset1 == 0)
                offset1 = 1;
            offset1 -= 1;
            // Example, Mid("hello", -2): the start -2 becomes -3 after the shift to 0-based, then
            // 5 + 1 - 3 = 3, so the result is "lo".
            if (offset1 < 0)
                offset1 = identifier.Length + 1 - Math.Abs(offset1);
            if (offset1 < 0)
                return string.Empty;
            // Example, Mid("hello", 2, 0) returns "4", the number of characters from the second to
            // the last.
            if (offset2 == 0)
            {
                var remaining = identifier.Length - offset1;
                if (remaining < 0) remaining = 0;
                return remaining.ToString();
            }
            // Example, Mid("hello", 1, -1): the length becomes 5 - 0 - 1 = 4, giving "hell".
            if (offset2 < 0)
                offset2 = identifier.Length - offset1 - Math.Abs(offset2);
            return offset2 < 0 ? string.Empty : Strings.SafeSubstring(identifier, offset1, offset2);
        }

        /// <summary>
        /// Bitwise NOT on a 64-bit value, kept to its low 32 bits as an unsigned number. Not(0) is
        /// 4294967295 and Not(1) is 4294967294.
        /// </summary>
        internal static string Not(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            return ((uint)~parameters[0].ExtractNumber().ToLong(0)).ToString();
        }

        /// <summary>
        /// Bitwise OR, with the same BigInteger handling and 32-bit treatment of negative results
        /// as And.
        /// </summary>
        internal static string Or(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var p1 = parameters[0].ExtractNumber();
            var p2 = parameters.Count > 1 ? parameters[1].ExtractNumber() : "0";

            var int1 = p1.ToBigInteger();
            var int2 = p2.ToBigInteger();

            var result = int1 > int2 ? int1 | int2 : int2 | int1;

            return result >= 0 ? result.ToString() : ((uint)result.ToString().ToLong()).ToString();
        }

        /// <summary>
        /// Appends an English ordinal suffix based on the trailing digits, after removing their
        /// leading zeros. "21" gives "21st", and "112" gives "112th" because endings 11 to 13
        /// always take "th". Text that does not end in a digit is returned unchanged.
        /// </summary>
        internal static string Ord(List<string> parameters)
        {
            var param = parameters[0];
            if (string.IsNullOrEmpty(param) || !char.IsNumber(param[param.Length - 1])) return param;
            var index = param.Length - 1;
            while(index > -1 && char.IsNumber(param[index]))
                index--;
            index++;
            var digit = param.Substring(index, param.Length - index).TrimStart(new[] { '0' });
            if (digit.EndsWith("11", StringComparison.Ordinal) || digit.EndsWith("12", StringComparison.Ordinal) || digit.EndsWith("13", StringComparison.Ordinal))
                return param + "th";
            if (digit.EndsWith("1", StringComparison.Ordinal))
                return param + "st";
            if(digit.EndsWith("2", StringComparison.Ordinal))
                return param + "nd";
            return digit.EndsWith("3", StringComparison.Ordinal) ? param + "rd" : param + "th";
        }

        /// <summary>
        /// Returns the 1-based position of the Nth occurrence of the second argument in the first,
        /// with N defaulting to 1; N = 0 returns the total number of occurrences instead.
        /// Pos("abcabc", "b", 2) is 5 and Pos("abcabc", "b", 0) is 2. A missing occurrence gives an
        /// empty string.
        /// </summary>
        internal static string Pos(List<string> parameters, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(parameters[0]) || string.IsNullOrEmpty(parameters[1])) return string.Empty;
            var occurence = parameters.Count > 2 ? parameters[2].ToInt(0) : 1;
            var count = 0;
            var i = -1;
            do
            {
                // Each search starts one character after the previous hit, so overlapping matches
                // count: "aa" occurs twice in "aaa".
                i = parameters[0].IndexOf(parameters[1], i + 1, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
                if (i <= -1)
                    break;
                count++;
            } while (count != occurence);
            return i > -1 ? (i + 1).ToString() : occurence == 0 ? count.ToString() : string.Empty;
        }

        internal static string Qt(List<string> parameters)
        {
            return Strings.Qt(parameters[0]);
        }

        internal static string NoQt(List<string> parameters)
        {
            return Strings.NoQt(parameters[0]).TrimStart(' ');
        }

        /// <summary>
        /// Returns a random integer between two bounds, inclusive and in either order. If neither
        /// argument is numeric, it returns a random character between the first characters of the
        /// two arguments.
        /// </summary>
        internal static string Rand(List<string> parameters)
        {
            
            if (string.IsNullOrEmpty(parameters[0]) || string.IsNullOrEmpty(parameters[1])) return string.Empty;
            var p1 = parameters[0].ExtractNumber();
            var p2 = parameters[1].ExtractNumber();
            
            var p1Val = p1.ToDecimal(decimal.Zero);
            var p2Val = p2.ToDecimal(decimal.Zero);

            if (!string.IsNullOrEmpty(p1) && !string.IsNullOrEmpty(p2)) // it must be numbers
            {
                // Bounds outside the long range give an empty string.
                if (p1Val < long.MinValue || p1Val > long.MaxValue || p2Val < long.MinValue || p2Val > long.MaxValue)
                    return string.Empty;
                var para1 = p1.ToLong(0);
                var para2 = p2.ToLong(0);
                var min = Math.Min(para1, para2);
                var max = Math.Max(para1, para2);
                // range counts the possible results. For ranges wider than long.MaxValue the long
                // arithmetic wraps, but the cast to ulong restores the true count. For the full
                // long range the count wraps to 0, which the next check handles by returning the
                // raw 64-bit sample shifted by min.
                var range = (ulong)(max - min + 1);
                
                var randBytes = new byte[8];
                Randgen.NextBytes(randBytes);
                var value = (ulong)BitConverter.ToInt64(randBytes, 0);
                if (range == 0)
                    return ((long)value + min).ToString();
                try
                {
                    // Rejection sampling removes modulo bias by redrawing any sample at or above
                    // the largest multiple of range that fits in 2^64. ((2^64-1) % range + 1) %
                    // range equals 2^64 mod range. For Rand(1, 6) that is 4, so a sample is kept
                    // only if it is below 2^64 - 4.
                    while (value > (0xFFFFFFFFFFFFFFFF - (((0xFFFFFFFFFFFFFFFF % range) + 1) % range)))
                    {
                        randBytes = new byte[8];
                        Randgen.NextBytes(randBytes);
                        value = (ulong)BitConverter.ToInt64(randBytes, 0);
                    }
                }
                catch
                {
                    return long.MaxValue.ToString();
                }
                // value % range falls in 0..range-1 and is then shifted by min, so Rand(1, 6) maps
                // a remainder of 0 to 1.
                return ((long)(value % range) + min).ToString();
            }

            // When the two arguments are not both numeric, a negative numeric argument is replaced
            // by the text "0", so it acts as the character '0' in the character range. A
            // non-negative number mixed with text returns an empty string.
            if (p1Val < 0)
            {
                parameters[0] = "0";
                p1 = string.Empty;
            }
            if (p2Val < 0)
            {
                parameters[1] = "0";
                p2 = string.Empty;
            }

            if (string.IsNullOrEmpty(p1) && string.IsNullOrEmpty(p2))
            {
                // Character mode: the result lies between the two first characters inclusive, so
                // Rand(a, z) gives one of 'a' to 'z'. Random.Next excludes its upper bound, which
                // is why 1 is added.
                var minc = Math.Min(parameters[0][0], parameters[1][0]);
                var maxc = Math.Max(parameters[0][0], parameters[1][0]) + 1;
                return ((char)Randgen.Next(minc, maxc)).ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Same as Rand, except that the numeric sample comes from RNGCryptoServiceProvider.
        /// Numeric mode requires both raw arguments to pass IsNumeric; otherwise the character
        /// range is used.
        /// </summary>
        internal static string Rands(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0]) || string.IsNullOrEmpty(parameters[1])) return string.Empty;
            var p1 = parameters[0].ExtractNumber();
            var p2 = parameters[1].ExtractNumber();
            if (parameters[0].IsNumeric() && parameters[1].IsNumeric())
            {
                var p1Val = p1.ToDecimal(decimal.Zero);
                var p2Val = p2.ToDecimal(decimal.Zero);
                if (p1Val < long.MinValue || p1Val > long.MaxValue || p2Val < long.MinValue || p2Val > long.MaxValue)
                    return string.Empty;
                var para1 = p1.ToLong(0);
                var para2 = p2.ToLong(0);
                var min = Math.Min(para1, para2);
                var max = Math.Max(para1, para2);
                var range = (ulong)(max - min + 1);
                
                var randBytes = new byte[8];
                RngCsp.GetBytes(randBytes);
                var value = (ulong)BitConverter.ToInt64(randBytes, 0);
                if (range == 0)
                    return ((long)value + min).ToString();
                try
                {
                    while (value > (0xFFFFFFFFFFFFFFFF - (((0xFFFFFFFFFFFFFFFF % range) + 1) % range)))
                    {
                        randBytes = new byte[8];
                        RngCsp.GetBytes(randBytes);
                        value = (ulong)BitConverter.ToInt64(randBytes, 0);
                    }
                }
                catch
                {
                    return long.MaxValue.ToString();
                }
                return ((long)(value % range) + min).ToString();
            }
            var minc = Math.Min(parameters[0][0], parameters[1][0]);
            var maxc = Math.Max(parameters[0][0], parameters[1][0]) + 1;
            return ((char)Randgen.Next(minc, maxc)).ToString();
        }

        /// <summary>
        /// Removes every occurrence of each later argument from the first, in argument order, so
        /// earlier removals can create new matches. Remove("aab", "ab", "a") first gives "a" and
        /// then "". The caller's list is modified, with parameters[0] holding the result.
        /// </summary>
        internal static string Remove(List<string> parameters, bool ignoreCase)
        {
            for (var i = 1; i < parameters.Count; i++)
                parameters[0] = parameters[0].Replace(parameters[i], string.Empty, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            return parameters[0];
        }

        /// <summary>
        /// Applies find/replace pairs one after another, so a later pair also sees text produced by
        /// an earlier one. Replace("abc", "a", "b", "b", "c") gives "bbc" and then "ccc". An odd
        /// number of pair arguments reports an error.
        /// </summary>
        internal static string Replace(List<string> parameters, bool ignoreCase, Script script, int line)
        {
            if ((parameters.Count - 1) % 2 != 0)
            {
                Scripting.ShowScriptError(script, Language.InvalidParameters + ": " + (ignoreCase ? "$replace" : "$replacecs"), line);
                return string.Empty;
            }
            var newstr = parameters[0];
            for (var i = 1; i < parameters.Count; i += 2)
            {
                if (i + 1 < parameters.Count)
                    newstr = newstr.Replace(parameters[i], parameters[i + 1], ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            }
            return newstr;
        }

        /// <summary>
        /// Replaces all find strings in a single pass, so replacement text is never searched again.
        /// ReplaceX("abc", "a", "b", "b", "c") gives "bcc". Empty finds are skipped, and for
        /// duplicate finds only the first pair is kept.
        /// </summary>
        internal static string ReplaceX(List<string> parameters, bool ignoreCase, Script script, int line)
        {
            if ((parameters.Count - 1) % 2 != 0)
            {
                Scripting.ShowScriptError(script, Language.InvalidParameters + ": " + (ignoreCase ? "$replacex" : "$replacexcs"), line);
                return string.Empty;
            }
            // The dictionary uses the same case rule as the regex, so match.Value finds its
            // replacement whatever its case.
            var finds = new Dictionary<string, string>(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            for (var i = 1; i < parameters.Count; i += 2)
            {
                if (!finds.ContainsKey(parameters[i]) && !string.IsNullOrEmpty(parameters[i]))
                    finds.Add(parameters[i], parameters[i + 1]);
            }
            var regex = new StringBuilder();
            foreach (var find in finds.Keys)
            {
                // The escaped finds form one alternation. At each position the regex tries them in
                // the order the dictionary yields them, so an earlier find that is a prefix of a
                // later one wins at that position.
                regex.Append(Regex.Escape(find));
                regex.Append('|');
            }
            if (regex.Length > 0)
                regex = regex.Remove(regex.Length - 1, 1);

            // If every find was empty, the pattern is empty and matches only empty strings. The
            // evaluator maps those to themselves, so the text comes back unchanged.
            var newRegEx = new Regex(regex.ToString(), ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            return newRegEx.Replace(parameters[0], delegate(Match match) {
                return finds.ContainsKey(match.Value) ? finds[match.Value] : match.Value;
            });
        }

        /// <summary>
        /// Returns the last N characters, or, for a negative N, drops the first |N| characters.
        /// Right("hello", 2) is "lo" and Right("hello", -2) is "llo". A negative N at least as long
        /// as the text gives an empty string.
        /// </summary>
        internal static string Right(List<string> parameters)
        {
            var length = parameters[1].ExtractNumber();

            if (!length.IsNumeric())
                return string.Empty;

            var str = parameters[0];
            var len = length.ToInt(0);
            if (len >= 0)
            {
                if (str.Length - len < 0)
                    len = str.Length;
                return str.Substring(str.Length - len);
            }

            len = Math.Abs(len);
            return len > 0 && len < str.Length ?
                str.Substring(len, str.Length - len) : string.Empty;
        }

        /// <summary>
        /// Rounds to 0 to 6 decimal places (default 6, with out-of-range counts clamped), rounding
        /// halves away from zero. The sign is removed first and added back afterwards, so "-2.5"
        /// with 0 places gives "-3". A comma is accepted as the decimal separator.
        /// </summary>
        internal static string Round(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0]) || (parameters.Count > 1 && string.IsNullOrEmpty(parameters[1])))
                return string.Empty;
            var decimals = parameters.Count > 1 ? parameters[1].ToInt(0) : 6;
            if (decimals < 0) decimals = 0;
            if (decimals > 6) decimals = 6;
            var param = parameters[0].Replace(',', '.');
            param = param.ExtractDecimal();
            var neg = param.StartsWith("-", StringComparison.Ordinal);
            if (neg) param = param.Substring(1);
            try
            {
                var val = Math.Round(param.ToDecimal(decimal.Zero), decimals, MidpointRounding.AwayFromZero);
                if (val == 0) val = 0;
                var str = val.ToString(Options.Options.ScriptCulture);
                return ((neg ? "-" : string.Empty) + str).FormatNumber();
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Sine in radians or, for ".deg", in degrees. Exactly the text "360" returns "0", because
        /// Math.Sin(2π) in double is a tiny non-zero value; other multiples of 360 are computed
        /// normally.
        /// </summary>
        internal static string Sin(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractDecimal();
            try
            {
                decimal val;
                if (property == ".deg")
                {
                    if (param.Compare("360", false))
                        return "0";
                    val = Convert.ToDecimal(Math.Sin(Math.PI * param.ToDouble() / 180));
                    return val.ToString(Options.Options.ScriptCulture);
                }
                val = Convert.ToDecimal(Math.Sin(param.ToDouble()));
                return val.ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Hyperbolic sine, where ".deg" converts degrees to radians first. A result beyond
        /// decimal's range gives an empty string.
        /// </summary>
        internal static string Sinh(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractDecimal();
            try
            {
                decimal val;
                if (property == ".deg")
                {
                    val = Convert.ToDecimal(Math.Sinh(Math.PI * param.ToDouble() / 180));
                    return val.ToString(Options.Options.ScriptCulture);
                }
                val = Convert.ToDecimal(Math.Sinh(param.ToDouble()));
                return val.ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Square root via double. Negative input gives NaN, which Convert.ToDecimal rejects, so
        /// the result is an empty string.
        /// </summary>
        internal static string Sqrt(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractDecimal();
            try
            {
                var val = Math.Sqrt(param.ToDouble());
                if(val.IsZero()) val = 0;
                var dec = Convert.ToDecimal(val);
                return dec.ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Repeats the first argument N times through Strings.Repeat, where an unparsable count
        /// becomes -1. A count of int.MaxValue or more reports "Line too long", and running out of
        /// memory reports an error. Any other failure returns an empty string without a message.
        /// </summary>
        internal static string Str(Script script, int line, List<string> parameters)
        {
            var count = parameters[1].ExtractNumber().ToDouble(-1);
            if (count >= int.MaxValue)
            {
                Scripting.ShowScriptError(script, "Line too long: $str", line);
                return string.Empty;
            }
            try
            {
                return Strings.Repeat(parameters[0], (int)count);
            }
            catch (OutOfMemoryException)
            {
                Scripting.ShowScriptError(script, "$str: " + Language.OutOfMemory, line);
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Removes IRC formatting codes, stripping every code when there are no flags or when the
        /// flags leave "all" set. 'b', 'i', 'u', 'c', 'r', 'e' and 's' each remove one kind of code
        /// only. 'm' and 'o' take the strip-all choice from Messages.StripControlCodes. Flags are
        /// applied left to right, so "bm" can strip everything while "mb" strips only bold.
        /// </summary>
        internal static string Strip(List<string> parameters)
        {
            var all = true;
            var bold = false;
            var italic = false;
            var underline = false;
            var colour = false;
            var reverse = false;
            var strikeOut = false;
            var ctrlK = false;
            if (parameters.Count > 1)
            {
                for (var i = 0; i < parameters[1].Length; i++)
                {
                    var ch = parameters[1][i];
                    switch (ch)
                    {
                            case 'm':
                            case 'o':
                                all = Messages.StripControlCodes; //legacy
                                continue;
                            case 'b':
                                all = false;
                                bold = true;
                                continue;
                            case 'i':
                                all = false;
                                italic = true;
                                continue;
                            case 'u':
                                all = false;
                                underline = true;
                                continue;
                            case 'c':
                                all = false;
                                colour = true;
                                continue;
                            case 'r':
                                all = false;
                                reverse = true;
                                continue;
                            case 's':
                                all = false;
                                ctrlK = true;
                                continue;
                            case 'e':
                                all = false;
                                strikeOut = true;
                                continue;
                    }
                    // Reached only for characters not matched above, because matched ones continue
                    // the loop. Any unknown flag character therefore turns strip-all off.
                    all = false;
                }
            }
            if (all) return parameters[0].StripAll().TrimStart(' ');
            // The 's' flag removes only U+000F, the code that Wrap treats as a reset of all
            // formatting.
            if (ctrlK)
                parameters[0] = parameters[0].Replace("\u000F", string.Empty);
            if (bold)
                parameters[0] = Options.Options.MainForm.Tools.StripBold(parameters[0]);
            if (italic)
                parameters[0] = Options.Options.MainForm.Tools.StripItalic(parameters[0]);
            if (underline)
                parameters[0] = Options.Options.MainForm.Tools.StripUnderline(parameters[0]);
            if (reverse)
                parameters[0] = Options.Options.MainForm.Tools.StripReverse(parameters[0]);
            if (strikeOut)
                parameters[0] = Options.Options.MainForm.Tools.StripStrikeOut(parameters[0]);
            if (colour)
                parameters[0] = Strings.StripColors(parameters[0]);
            return parameters[0].TrimStart(' ');
        }

        /// <summary>
        /// Tangent in radians or degrees, with the same special case for the exact text "360" as
        /// Sin. At 90 degrees, double arithmetic gives a very large finite value rather than an
        /// error.
        /// </summary>
        internal static string Tan(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractDecimal();
            try
            {
                decimal val;
                if (property == ".deg")
                {
                    if (param.Compare("360", false))
                        return "0";
                    val = Convert.ToDecimal(Math.Tan(Math.PI * param.ToDouble() / 180));
                    return val.ToString(Options.Options.ScriptCulture);
                }
                val = Convert.ToDecimal(Math.Tan(param.ToDouble()));
                return val.ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Hyperbolic tangent, where ".deg" converts degrees to radians before the call, as in the
        /// other functions here.
        /// </summary>
        internal static string Tanh(List<string> parameters, string property)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var param = parameters[0].ExtractDecimal();
            try
            {
                decimal val;
                if (property == ".deg")
                {
                    val = Convert.ToDecimal(Math.Tanh(Math.PI * param.ToDouble() / 180));
                    return val.ToString(Options.Options.ScriptCulture);
                }
                val = Convert.ToDecimal(Math.Tanh(param.ToDouble()));
                return val.ToString(Options.Options.ScriptCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        internal static string Upper(List<string> parameters)
        {
            return parameters[0].ToUpperInvariant();
        }

        internal static string Lower(List<string> parameters)
        {
            return parameters[0].ToLowerInvariant();
        }

        /// <summary>
        /// Checks whether the text is a number under the given flags. 'd' allows one decimal point,
        /// but not as the first character, and 's' allows one leading sign. 'e' allows one
        /// lowercase exponent marker followed by an optional sign and a digit, and 'c' enables all
        /// of these plus an uppercase 'E'. For example, "1.5" with "d" is $true, ".5" with "d" is
        /// $false, and "1e-5" with "e" is $true.
        /// </summary>
        internal static string IsNumber(List<string> parameters)
        {
            var decimals = false;
            var signed = false;
            var exponent = false;
            var complex = false;
            if (parameters.Count > 1)
            {
                if (parameters[1].IndexOf("d", StringComparison.OrdinalIgnoreCase) > -1) //allow decimal
                    decimals = true;
                if (parameters[1].IndexOf("s", StringComparison.OrdinalIgnoreCase) > -1) //allow sign (+/-)
                    signed = true;
                if (parameters[1].IndexOf("e", StringComparison.OrdinalIgnoreCase) > -1) //allow scientific notation (1e10)
                    exponent = true;
                if (parameters[1].IndexOf("c", StringComparison.OrdinalIgnoreCase) > -1) //use complex property
                {
                    complex = true;
                    signed = true;
                    decimals = true;
                    exponent = true;
                }
            }
            var str = parameters[0];
            // The sign is stripped before scanning, so "-" on its own leaves an empty string and
            // returns $false.
            if (signed)
            {
                if (str.StartsWith("+", StringComparison.Ordinal) || str.StartsWith("-", StringComparison.Ordinal))
                    str = str.Substring(1);
            }
            var foundExp = false;
            var foundDec = false;
            for (var i = 0; i < str.Length; i++)
            {
                var c = str[i];
                if(c == '0' || IsAsciiDigit(c)) continue;
                // The i > 0 test rejects a leading point, and it applies after any sign has been
                // removed, so "-.5" with "ds" is $false.
                if (i > 0 && decimals && !foundDec && c == '.')
                    foundDec = true;
                else if (exponent && !foundExp && c == 'e')
                {
                    foundExp = true;
                    // A sign after the exponent marker is skipped by advancing i, and the
                    // character after it must then be a digit. "1e" and "1e+" are therefore
                    // $false.
                    if (i + 1 < str.Length)
                    {
                        if (str[i + 1] == '-' || str[i + 1] == '+')
                            i++;
                    }
                    if (i + 1 >= str.Length || !(IsAsciiDigit(str[i + 1])))
                        return "$false";
                }
                else if (complex && !foundExp && c == 'E')
                {
                    foundExp = true;
                    if (i + 1 < str.Length)
                    {
                        if (str[i + 1] == '-' || str[i + 1] == '+')
                            i++;
                    }
                    if (i + 1 >= str.Length || !(IsAsciiDigit(str[i + 1])))
                        return "$false";
                }
                else
                    return "$false";
            }
            return str.Length > 0 ? "$true" : "$false";
        }

        /// <summary>
        /// Accepts only '0' to '9', whereas char.IsDigit would also accept other Unicode decimal
        /// digits.
        /// </summary>
        private static bool IsAsciiDigit(char c)
        {
            switch (c)
            {
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    return true;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Wraps formatted text to a width measured with the given font and size. It returns the
        /// number of lines when the index is 0, or the Nth line (1-based) otherwise. The ".cc"
        /// property makes each continuation line start with codes that restate the active
        /// formatting.
        /// </summary>
        internal static string Wrap(List<string> parameters, string property)
        {
            var text = parameters[0];
            var font = parameters[1];
            // Size defaults to 9 when the third argument has no number. Width uses the same units
            // as the widths returned by Fonts.MeasureString.
            var size = parameters[2].ExtractNumber().ToInt(9);
            var colourCodes = Strings.Compare(property, ".cc", true);
            var width = parameters[3].ExtractNumber().ToInt(0);
            int index;
            var wordWrap = true;
            // With six arguments, the fifth holds flags and the sixth the index. A fifth argument
            // whose number is exactly 0 disables word wrapping. 'w' followed by '1' also disables
            // it, while 'w' alone or with another digit enables it. The 'b', 'i', 'l', 't' and 'p'
            // flags only consume an optional digit here.
            if (parameters.Count == 6)
            {
                wordWrap = !parameters[4].ExtractNumber().Compare("0", false);
                index = parameters[5].ExtractNumber().ToInt(0);

                var flags = parameters[4];
                for (var i = 0; i < flags.Length; i++)
                {
                    switch (flags[i])
                    {
                        case 'b':
                            if (i + 1 < flags.Length && char.IsNumber(flags[i + 1]))
                                i++;
                            continue;
                        case 'i':
                            if (i + 1 < flags.Length && char.IsNumber(flags[i + 1]))
                                i++;
                            continue;
                        case 'l':
                        case 't':
                            if (i + 1 < flags.Length && char.IsNumber(flags[i + 1]))
                                i++; //lines
                            continue;
                        case 'p':
                            if (i + 1 < flags.Length && char.IsNumber(flags[i + 1]))
                                i++;
                            continue;
                        case 'w':
                            if (i + 1 < flags.Length && char.IsNumber(flags[i + 1]))
                            {
                                i++;
                                wordWrap = flags[i] != '1';
                            }
                            else
                            {
                                wordWrap = true;
                            }
                            continue;
                    }
                }
            }
            else
                index = parameters[4].ExtractNumber().ToInt(0);
            var lines = new List<MessageToken>();
            var output = new List<string>();
            var sb = new StringBuilder();
            short fColor = -1, bColor = -1;
            var bold = false;
            var italic = false;
            var underline = false;
            var strikeOut = false;
            var style = Style.Regular;
            var colour = false;
            var ctrlK = false;
            var reverseTokens = false;
            var classic = false;
            // The first pass walks the text while keeping the current style, colours and reverse
            // state. Whenever a formatting code changes that state, the buffered text is flushed
            // as a MessageToken, so each token has uniform formatting.
            using (var graphics = Options.Options.MainForm.CreateGraphics())
            {
                var fontSize = size;
                var hdc = graphics.GetHdc();
                for (var i = 0; i < text.Length; i++)
                {
                    var c = text[i];
                    switch (c)
                    {
                            // The right-to-left override character U+202E is dropped and does not
                            // affect formatting.
                            case '\u202E':
                                continue;
                            case '\u0016':
                                if (sb.Length > 0)
                                {
                                    AddMessageToken(hdc, sb.ToString(), style, fColor, bColor, -1, -1, 0, lines, -1,
                                        TokenType.Regular, reverseTokens, classic, font, fontSize);
                                    sb.Length = 0;
                                }
                                reverseTokens = !reverseTokens;
                                break;
                            // U+000F resets every attribute to its default after the pending text
                            // has been flushed.
                            case '\u000F':
                                {
                                    if (sb.Length > 0)
                                    {
                                        AddMessageToken(hdc, sb.ToString(), style, fColor, bColor, -1, -1, 0, lines, -1,
                                            TokenType.Regular, reverseTokens, classic, font, fontSize);
                                        sb.Length = 0;
                                    }

                                    style = Style.Regular;
                                    fColor = -1;
                                    colour = false;
                                    bold = false;
                                    italic = false;
                                    underline = false;
                                    strikeOut = false;
                                    ctrlK = false;
                                    bColor = -1;
                                    reverseTokens = false;
                                    classic = false;
                                    break;
                                }
                            // U+0002 toggles bold. With Messages.ClassicTerminalBoldHighlight,
                            // bold is tracked through the classic flag instead of the Bold style,
                            // and AddMessageToken turns that flag into TokenType.ClassicTerm.
                            case '\u0002':
                                {
                                    if (sb.Length > 0)
                                    {
                                        AddMessageToken(hdc, sb.ToString(), style, fColor, bColor, -1, -1, 0, lines, -1,
                                            TokenType.Regular, reverseTokens, classic, font, fontSize);
                                        sb.Length = 0;
                                    }

                                    if (bold)
                                    {
                                        if (!Messages.ClassicTerminalBoldHighlight)
                                            style ^= Style.Bold;
                                        classic = false;
                                        bold = false;
                                        break;
                                    }
                                    if (Messages.ClassicTerminalBoldHighlight)
                                        classic = true;
                                    else
                                        style |= Style.Bold;
                                    bold = true;
                                    break;
                                }
                            case '\u001F':
                                {
                                    if (sb.Length > 0)
                                    {
                                        AddMessageToken(hdc, sb.ToString(), style, fColor, bColor, -1, -1, 0, lines, -1,
                                            TokenType.Regular, reverseTokens, classic, font, fontSize);
                                        sb.Length = 0;
                                    }

                                    if (underline)
                                    {
                                        style ^= Style.Underline;
                                        underline = false;
                                        break;
                                    }
                                    style |= Style.Underline;
                                    underline = true;
                                    break;
                                }
                            case '\u001D':
                                {
                                    if (sb.Length > 0)
                                    {
                                        AddMessageToken(hdc, sb.ToString(), style, fColor, bColor, -1, -1, 0, lines, -1,
                                            TokenType.Regular, reverseTokens, classic, font, fontSize);
                                        sb.Length = 0;
                                    }

                                    if (italic)
                                    {
                                        style ^= Style.Italic;
                                        italic = false;
                                        break;
                                    }
                                    style |= Style.Italic;
                                    italic = true;
                                    break;
                                }
                            case '\u001E':
                                {
                                    if (sb.Length > 0)
                                    {
                                        AddMessageToken(hdc, sb.ToString(), style, fColor, bColor, -1, -1, 0, lines, -1,
                                            TokenType.Regular, reverseTokens, classic, font, fontSize);
                                        sb.Length = 0;
                                    }

                                    if (strikeOut)
                                    {
                                        style ^= Style.Strikeout;
                                        strikeOut = false;
                                        break;
                                    }
                                    style |= Style.Strikeout;
                                    strikeOut = true;
                                    break;
                                }
                            // U+0004 and U+F002 take a foreground colour as six hex digits and,
                            // optionally, a comma followed by six more hex digits for the
                            // background. Messages.CacheColor turns the hex text into colour
                            // indexes. Without six hex digits following, the code only clears a
                            // previous foreground.
                            case '\u0004':
                            case '\uF002':
                                {
                                    if (sb.Length > 0)
                                    {
                                        AddMessageToken(hdc, sb.ToString(), style, fColor, bColor, -1, -1, 0, lines, -1,
                                            TokenType.Regular, reverseTokens, classic, font, fontSize);
                                        sb.Length = 0;
                                    }

                                    if (colour)
                                    {
                                        fColor = -1;
                                        colour = false;
                                    }
                                    short foreColor = -1;
                                    short backColor = -1;
                                    // i + 6 < text.Length guarantees that the six characters after
                                    // the code exist. i is then advanced past them, and also past
                                    // the comma and background digits when a valid background
                                    // follows.
                                    if (i + 6 < text.Length)
                                    {
                                        var hexColor = text.Substring(i + 1, 6);
                                        if (Strings.IsHex(hexColor))
                                        {
                                            i = i + 1;
                                            colour = true;
                                            foreColor = Messages.CacheColor(hexColor);
                                            if (foreColor == -1)
                                                colour = false;
                                            i = i + 5;
                                            if (i + 7 < text.Length)
                                            {
                                                if (text[i + 1] == ',')
                                                {
                                                    hexColor = text.Substring(i + 2, 6);
                                                    if (Strings.IsHex(hexColor))
                                                    {
                                                        ctrlK = true;
                                                        backColor = Messages.CacheColor(hexColor);
                                                        if (backColor == -1)
                                                            ctrlK = false;
                                                        i = i + 7;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (foreColor > -1)
                                    {
                                        fColor = foreColor;
                                        if (backColor > -1)
                                            bColor = backColor;
                                    }
                                    break;
                                }
                            case '\u0003':
                                {
                                    if (sb.Length > 0)
                                    {
                                        AddMessageToken(hdc, sb.ToString(), style, fColor, bColor, -1, -1, 0, lines, -1,
                                            TokenType.Regular, reverseTokens, classic, font, fontSize);
                                        sb.Length = 0;
                                    }

                                    if (colour)
                                    {
                                        fColor = -1;
                                        colour = false;
                                    }
                                    var fg = -1;
                                    var bg = -1;
                                    if (i + 1 < text.Length && char.IsNumber(text[i + 1]))
                                    {
                                        colour = true;
                                        i++;
                                        if (i + 1 < text.Length && char.IsNumber(text[i + 1]))
                                        {
                                            if (!int.TryParse(text[i] + text[i + 1].ToString(), out fg))
                                                fg = -1;
                                            i++;
                                        }
                                        else
                                        {
                                            if (!int.TryParse(text[i].ToString(), out fg))
                                                fg = -1;
                                        }
                                        if (i + 1 < text.Length && text[i + 1] == ',' && i + 2 < text.Length &&
                                            char.IsNumber(text[i + 2]))
                                        {
                                            i++;
                                            ctrlK = true;
                                            i++;
                                            if (i + 1 < text.Length && char.IsNumber(text[i + 1]))
                                            {
                                                if (!int.TryParse(text[i] + text[i + 1].ToString(), out bg))
                                                    bg = -1;
                                                i++;
                                            }
                                            else
                                            {
                                                if (!int.TryParse(text[i].ToString(), out bg))
                                                    bg = -1;
                                            }
                                        }
                                    }
                                    else if (ctrlK)
                                    {
                                        ctrlK = false;
                                        bColor = -1;
                                    }
                                    if (fg > -1)
                                    {
                                        fColor = (short)fg;
                                        if (bg > -1)
                                            bColor = (short)bg;
                                    }
                                    break;
                                }
                            default:
                                {
                                    sb.Append(text[i]);
                                    // Long runs without codes are cut into tokens of at most 1024
                                    // characters.
                                    if (sb.Length >= 1024)
                                    {
                                        AddMessageToken(hdc, sb.ToString(), style, fColor, bColor, -1, -1, 0, lines,
                                            -1, TokenType.Regular, reverseTokens, classic, font, fontSize);
                                        sb.Length = 0;
                                    }
                                    break;
                                }
                    }
                }
                // Flushes the trailing text so that the last run is not lost.
                if (sb.Length > 0)
                {
                    AddMessageToken(hdc, sb.ToString(), style, fColor, bColor, -1, -1, 0, lines, -1, TokenType.Regular,
                        reverseTokens, classic, font, fontSize);
                }
                // Second pass: tokens are laid out in order. len is the width left on the current
                // line, and controlCodes records the formatting already written to the output so
                // that only changes are emitted.
                var controlCodes = new ControlCodes();
                var len = width;
                var firstToken = false;
                for (var i = 0; i < lines.Count; i++)
                {
                    var line = lines[i];
                    var row = -1;
                    var tmpString = line.Text;
                    while (tmpString.Length > 0)
                    {
                        // Measures how many characters of the remaining token text fit in the
                        // remaining width; chars receives that count.
                        var sizef = Fonts.MeasureString(hdc, graphics, tmpString, font, fontSize, FontStyle.Regular, len,
                            99999, out var chars, true);
                        var listwidth = sizef.Width;
                        // row holds the previous fit count. If a full-width line again fits no
                        // character, the loop stops instead of adding empty lines forever.
                        if (listwidth == 0 || (chars == 0 && row == 0))
                            break;
                        row = chars;
                        if (chars < tmpString.Length)
                        {
                            // Word wrap moves the break back to just after the last space at or
                            // before the fit point, but only when that space is not at index 0.
                            // Otherwise the token is cut mid-word.
                            if (wordWrap)
                            {
                                var pos = tmpString.LastIndexOf(' ', chars);
                                if (pos > 0)
                                    chars = pos + 1; // wrap at last whitespace
                            }
                            var tokens = new StringBuilder();
                            if (chars > 0)
                            {
                                var lineString = tmpString.Substring(0, chars);
                                // At the start of a continuation line with ".cc", codes for the
                                // token's colour and selected styles are written against a fresh
                                // ControlCodes object. This makes the new line restate them
                                // instead of relying on the previous line.
                                if (colourCodes && firstToken)
                                {
                                    var st = Style.Regular;
                                    if (controlCodes.Bold && (line.Font & Style.Bold) == Style.Bold)
                                        st |= Style.Bold;
                                    if (controlCodes.Italic && (line.Font & Style.Italic) != Style.Italic)
                                        st |= Style.Italic;
                                    if (controlCodes.Underline && (line.Font & Style.Underline) != Style.Underline)
                                        st |= Style.Underline;
                                    if (controlCodes.StrikeOut && (line.Font & Style.Strikeout) != Style.Strikeout)
                                        st |= Style.Strikeout;
                                    AddControlCodes(line.Color, line.BackColor, line.Type, st, string.Empty, tokens,
                                        new ControlCodes());
                                }
                                // A token's own codes are emitted only with its first piece; later
                                // pieces of a split token carry no codes of their own.
                                if (tmpString.Length == line.Text.Length)
                                {
                                    AddControlCodes(line.Color, line.BackColor, line.Type, line.Font, lineString, tokens,
                                        controlCodes);
                                }
                                if (output.Count == 0)
                                    output.Add(tokens + lineString);
                                else
                                    output[output.Count - 1] = output[output.Count - 1] + tokens + lineString;
                                tmpString = tmpString.Substring(chars, tmpString.Length - chars);
                                row = -1;
                            }
                            // After a break, a new empty output line is started with the full
                            // width available again.
                            len = width;
                            output.Add(string.Empty);
                            firstToken = true;
                            continue;
                        }
                        var sr = new StringBuilder();
                        if (colourCodes && firstToken)
                        {
                            var st = Style.Regular;
                            if (controlCodes.Bold && (line.Font & Style.Bold) == Style.Bold)
                                st |= Style.Bold;
                            if (controlCodes.Italic && (line.Font & Style.Italic) != Style.Italic)
                                st |= Style.Italic;
                            if (controlCodes.Underline && (line.Font & Style.Underline) != Style.Underline)
                                st |= Style.Underline;
                            if (controlCodes.StrikeOut && (line.Font & Style.Strikeout) != Style.Strikeout)
                                st |= Style.Strikeout;
                            AddControlCodes(line.Color, line.BackColor, line.Type, st, string.Empty, sr,
                                new ControlCodes());
                            firstToken = false;
                        }
                        AddControlCodes(line.Color, line.BackColor, line.Type, line.Font, tmpString, sr, controlCodes);
                        sr.Append(tmpString);
                        if (output.Count == 0)
                            output.Add(sr.ToString());
                        else
                            output[output.Count - 1] = output[output.Count - 1] + sr;
                        // A token that fits entirely is appended to the current line, and its
                        // measured width is subtracted from the remaining width.
                        len -= listwidth;
                        tmpString = string.Empty;
                    }
                }
                // The device context obtained from GetHdc is released before the Graphics object
                // is disposed.
                graphics.ReleaseHdc(hdc);
            }
            // Index 0 returns the number of lines produced. Any other index is 1-based, and an
            // index outside the lines gives an empty string.
            if (index == 0)
            {
                //return lines
                return output.Count.ToString();
            }
            index--;
            return index > -1 && output.Count > 0 && index < output.Count ? output[index] : string.Empty;
        }

        /// <summary>
        /// Appends to stringBuilder the IRC codes needed to move from the formatting recorded in
        /// controlCodes to the given colour, background and style, then updates controlCodes. Codes
        /// are emitted only for attributes that differ. The text argument is used only for the
        /// digit check at the end.
        /// </summary>
        private static void AddControlCodes(short color, short backColor, TokenType type, Style fontStyle, string text, StringBuilder stringBuilder, ControlCodes controlCodes)
        {
            var codeSet = false;
            var hasCodes = false;
            if (color != controlCodes.Color)
            {
                // Colour indexes below 99 use U+0003 with ColorPad digits. Indexes above 99 within
                // Messages.MessageColors use U+0004 with the colour's hex text minus its first
                // character. A bare U+0003 is written when the new colour is unset but the old one
                // was set, and index 99 falls in neither range.
                if ((color > -1 && color < 99) || (controlCodes.Color > -1 && controlCodes.Color < 99))
                {
                    stringBuilder.Append('\u0003');
                    if (color > -1 && color < 99)
                    {
                        stringBuilder.Append(color.ColorPad());
                        hasCodes = true;
                    }
                }
                else if ((color > 99 && color < Messages.MessageColors.Count) || (controlCodes.Color > 99 && controlCodes.Color < Messages.MessageColors.Count))
                {
                    if (color > 99 && color < Messages.MessageColors.Count)
                    {
                        hasCodes = true;
                        stringBuilder.Append('\u0004');
                        try
                        {
                            stringBuilder.Append(Strings.ToHtmlColor(Messages.MessageColors[color]).Substring(1));
                        }
                        catch
                        {
                            //ignored
                        }
                    }
                    else
                    {
                        stringBuilder.Append('\u0003');
                    }
                }
                codeSet = true;
                controlCodes.Color = color;
            }
            if (backColor != controlCodes.BackColor)
            {
                // When the background changes and no foreground code has been written yet, the
                // foreground code is repeated first, because the background is appended to that
                // code after a comma.
                if (!codeSet && (controlCodes.BackColor > -1 && controlCodes.BackColor < 99))
                {
                    hasCodes = true;
                    stringBuilder.Append('\u0003');
                    stringBuilder.Append(color.ColorPad());
                }
                else if (!codeSet && (controlCodes.BackColor > 99 && controlCodes.BackColor < Messages.MessageColors.Count))
                {
                    hasCodes = true;
                    stringBuilder.Append('\u0004');
                    try
                    {
                        stringBuilder.Append(Strings.ToHtmlColor(Messages.MessageColors[color]).Substring(1));
                    }
                    catch
                    {
                        // ignored
                    }
                }
                if (backColor > -1 && backColor < 99)
                {
                    stringBuilder.Append(',');
                    stringBuilder.Append(backColor.ColorPad());
                }
                else if (backColor > 99 && backColor < Messages.MessageColors.Count)
                {
                    stringBuilder.Append(',');
                    try
                    {
                        stringBuilder.Append(Strings.ToHtmlColor(Messages.MessageColors[backColor]).Substring(1));
                    }
                    catch
                    {
                        // ignored
                    }
                }
                controlCodes.BackColor = backColor;
            }
            // TokenType.ClassicTerm counts as bold, so text marked with classic highlighting gets
            // a bold toggle in the output.
            var bold = (fontStyle & Style.Bold) == Style.Bold ||
                        (type & TokenType.ClassicTerm) == TokenType.ClassicTerm;
            var italic = (fontStyle & Style.Italic) == Style.Italic;
            var underline = (fontStyle & Style.Underline) == Style.Underline;
            var strikeOut = (fontStyle & Style.Strikeout) == Style.Strikeout;
            var reverse = (type & TokenType.Reverse) == TokenType.Reverse;
            // Each style code is a toggle, so it is written only when the wanted state differs
            // from the recorded one.
            if (bold != controlCodes.Bold)
            {
                stringBuilder.Append('\u0002'); // togle
                controlCodes.Bold = bold;
                hasCodes = true;
            }
            if (italic != controlCodes.Italic)
            {
                stringBuilder.Append('\u001D'); // togle
                controlCodes.Italic = italic;
                hasCodes = true;
            }
            if (underline != controlCodes.Underline)
            {
                stringBuilder.Append('\u001F'); // togle
                controlCodes.Underline = underline;
                hasCodes = true;
            }
            if (reverse != controlCodes.Reverse)
            {
                stringBuilder.Append('\u0016'); // togle
                controlCodes.Reverse = reverse;
                hasCodes = true;
            }
            if (strikeOut != controlCodes.StrikeOut)
            {
                stringBuilder.Append('\u001E'); // togle
                controlCodes.StrikeOut = strikeOut;
                hasCodes = true;
            }
            // If the builder ends in a bare U+0003 and the text starts with a digit, a reader
            // would take that digit as a colour number, as Wrap's own parser does. In that case
            // the bare code is replaced by U+000F.
            if (stringBuilder.Length > 0 && stringBuilder[stringBuilder.Length - 1] == 3 && !hasCodes && text.Length > 1 && text[0].ToString().IsIntNumeric())
                stringBuilder[stringBuilder.Length - 1] = '\u000F';
        }

        /// <summary>
        /// Creates one MessageToken with the given colours, style and values and adds it to the
        /// list. The reverse and classic flags are merged into the token type as TokenType.Reverse
        /// and TokenType.ClassicTerm.
        /// </summary>
        private static void AddMessageToken(IntPtr hdc, string text, Style fontStyle, short frontColor, short backColor, 
            short lineColor, short rgblineColor, short indent, ICollection<MessageToken> list, short prefix, TokenType type,
            bool reverse, bool classic, string fontName, int fontSize)
        {
            if (reverse)
                type |= TokenType.Reverse;
            if (classic)
                type |= TokenType.ClassicTerm;

            var messageToken = new MessageToken
            {
                BackColor = backColor,
                Color = frontColor,
                LineColor = lineColor,
                RgbLineColor = rgblineColor,
                Font = fontStyle,
                Text = text,
                Type = type,
                Indent = indent,
                Prefix = prefix
            };
            list.Add(messageToken);
        }


        /// <summary>
        /// Bitwise XOR, with the same BigInteger handling and 32-bit treatment of negative results
        /// as And; for example, Xor(6, 3) is 5.
        /// </summary>
        internal static string Xor(List<string> parameters)
        {
            if (string.IsNullOrEmpty(parameters[0])) return string.Empty;
            var p1 = parameters[0].ExtractNumber();
            var p2 = parameters.Count > 1 ? parameters[1].ExtractNumber() : "0";

            var int1 = p1.ToBigInteger();
            var int2 = p2.ToBigInteger();

            var result = int1 > int2 ? int1 ^ int2 : int2 ^ int1;

            return result >= 0 ? result.ToString() : ((uint)result.ToString().ToLong()).ToString();
        }

        #endregion

        private static Encoding GetEncoding(string text)
        {
            Encoding encoding = null;
            var fTable = text;
            if (fTable != null)
            {
                if (fTable == "128")
                {
                    encoding = Encoding.GetEncoding(932);
                }
                else if (fTable == "129")
                {
                    encoding = Encoding.GetEncoding(949);
                }
                else if (fTable == "130")
                {
                    encoding = Encoding.GetEncoding(1361);
                }
                else if (fTable == "134")
                {
                    encoding = Encoding.GetEncoding(936);
                }
                else if (fTable == "136")
                {
                    encoding = Encoding.GetEncoding(950);
                }
                else if (fTable == "161")
                {
                    encoding = Encoding.GetEncoding(1253);
                }
                else if (fTable == "162")
                {
                    encoding = Encoding.GetEncoding(1254);
                }
                else if (fTable == "165")
                {
                    encoding = Encoding.GetEncoding(1258);
                }
                else if (fTable == "177")
                {
                    encoding = Encoding.GetEncoding(1255);
                }
                else if (fTable == "178")
                {
                    encoding = Encoding.GetEncoding(1256);
                }
                else if (fTable == "186")
                {
                    encoding = Encoding.GetEncoding(1257);
                }
                else if (fTable == "204")
                {
                    encoding = Encoding.GetEncoding(1251);
                }
                else if (fTable == "222")
                {
                    encoding = Encoding.GetEncoding(874);
                }
                else if (fTable == "238")
                {
                    encoding = Encoding.GetEncoding(1250);
                }
                else if (fTable == "255")
                {
                    encoding = Encoding.GetEncoding(437);
                }
                else if (fTable == "77")
                {
                    encoding = Encoding.GetEncoding(10000);
                }
            }
            return encoding;
        }


        #region Calc
        /// <summary>
        /// Parser states for Calc(string): None before any token, Operand after a number, Operator
        /// after a binary operator, and UnaryOperator after a prefix sign. The state decides
        /// whether a '+' or '-' is binary or a sign.
        /// </summary>
        private enum State
        {
            None,
            Operand,
            Operator,
            UnaryOperator,
        }

        /// <summary>
        /// Converts an infix expression into postfix tokens with a shunting-yard pass, returning
        /// null for malformed input. Numbers may contain '.', the operators are + - * / // % ^, and
        /// parentheses group. The first unrecognised character ends parsing, and the rest of the
        /// text is ignored.
        /// </summary>
        private static IEnumerable<string> Calc(string text)
        {
            // Spaces are removed first, so "2 3" reads as the number 23.
            text = text.Replace(" ", string.Empty);
            if (text.Length > 0)
            {
                var str = "+-^%*/";
                // A leading operator gets a 0 in front, so "*5" becomes "0*5". A leading '-' stays
                // a sign when the next character is a digit, so "-5" parses as the negation of 5,
                // but "-(3)" becomes "0-(3)".
                if (str.Contains(text[0].ToString()))
                {
                    if (text[0] == '-')
                    {
                        if (text.Length > 2 && text[1].ToString().IsNumeric() == false)
                        {
                            text = "0" + text;
                        }
                    }
                    else
                    {
                        text = "0" + text;
                    }
                }
            }
            var output = new List<string>();
            var operators = new Stack<string>();
            var state = State.None;
            var parentheses = 0;
            for (var i = 0; i < text.Length; ++i)
            {
                if (!char.IsWhiteSpace(text[i])) // Skip whitespace
                {
                    if (text[i] == '(') // Always push left parentheses
                    {
                        // A '(' directly after a number, as in "2(3)", is rejected with null.
                        // After a prefix sign the state becomes Operator, so the sign stays on the
                        // stack below the parenthesis.
                        if (state == State.Operand) return null;
                        if (state == State.UnaryOperator) state = State.Operator;
                        operators.Push(text[i].ToString());
                        ++parentheses;
                    }
                    else if (text[i] == ')')
                    {
                        // Pop all operators up to but not including the left parentheses
                        if (parentheses == 0) return null;
                        // The matching '(' is popped and discarded, never output. Any '(' still
                        // open at the end is popped into the output with the other operators,
                        // where the evaluators ignore it, so "(2+3" evaluates to 5.
                        var op = operators.Pop();
                        while (op != "(")
                        {
                            output.Add(op);
                            if (operators.Count == 0) break;
                            op = operators.Pop();
                        }
                        --parentheses;
                    }
                    else if ("+-^%*/".Contains(text[i].ToString())) // Operators
                    {
                        var opText = text[i].ToString();
                        // Two adjacent slashes form the single floor-division operator "//".
                        if (text[i] == '/' && i + 1 < text.Length && text[i + 1] == '/')
                        {
                            i++;
                            opText = "//";
                        }
                        switch (state)
                        {
                            case State.Operand:
                                // Move operators of equal or higher precedence to the output first
                                int precedence = GetPrecedence(opText);
                                // Popping on equal precedence makes every binary operator
                                // left-associative, '^' included. "2^3^2" becomes 2 3 ^ 2 ^, which
                                // evaluates to 64.
                                while (operators.Count > 0 && GetPrecedence(operators.Peek()) >= precedence)
                                {
                                    output.Add(operators.Pop());
                                }
                                operators.Push(opText);
                                state = State.Operator;
                                break;

                            case State.UnaryOperator:
                                break;

                            // Handles an operator where an operand was expected. '+' becomes a
                            // no-op sign, '-' pushes the UnaryMinus marker, and any other operator
                            // pushes a literal "0" onto the operator stack, which later reaches
                            // the output as a number.
                            default:
                                switch (text[i])
                                {
                                    case '+':
                                        state = State.UnaryOperator;
                                        break;

                                    case '-':
                                        operators.Push(UnaryMinus);
                                        state = State.UnaryOperator;
                                        break;

                                    default:
                                        operators.Push("0");
                                        break;
                                }
                                break;
                        }
                        // An operator followed by another operator gets a 0 operand, except when
                        // that next operator is a '-' that can act as a sign. "5**2" becomes 5 0 *
                        // 2 * and evaluates to 0, while "5*-2" gives -10. An operator directly
                        // before ')' also gets a 0, so "(5+)" is 5+0.
                        if (i + 1 < text.Length)
                        {
                            if ("+-^%*/".Contains(text[i + 1].ToString()) &&
                                (text[i + 1] != '-' || state == State.UnaryOperator))
                            {
                                output.Add("0");
                                state = State.Operand;
                            }
                            else
                            {
                                if (text[i + 1] == ')')
                                {
                                    output.Add("0");
                                    state = State.Operand;
                                }
                            }
                        }
                    }
                    else if (char.IsDigit(text[i]) || text[i] == '.')
                    {
                        // A number where an operand has already been read, such as after the ')'
                        // in "(2)3", makes the expression invalid.
                        if (state == State.Operand) return null;

                        int tokenPos = i;

                        // Read until end of number
                        while (tokenPos < text.Length && (char.IsDigit(text[tokenPos]) || text[tokenPos] == '.'))
                            ++tokenPos;

                        // Only the first two dot-separated parts are kept, so "1.2.3" is read as
                        // 1.2 and the remaining ".3" is dropped.
                        var values = text.Substring(i, tokenPos - i).Split('.');
                        if (values.Length == 1)
                            output.Add(values[0]);
                        else if (values.Length > 1)
                            output.Add(values[0] + "." + values[1]);

                        state = State.Operand;
                        i = tokenPos - 1;
                    }
                    else
                        break;
                }
            }

            // For "5+" the output is 5 0 + and the result is 5. After a trailing sign, as in
            // "5*-", the marker negates that 0.
            if (state == State.Operator || state == State.UnaryOperator)
            {
                // The last token was an operator, use zero as its operand
                output.Add("0");
            }

            // Pop the remaining operators to the output
            while (operators.Count > 0)
            {
                output.Add(operators.Pop());
            }

            return output;
        }

        /// <summary>
        /// Precedence used by the shunting-yard loop: UnaryMinus binds tightest at 10, then '^' at
        /// 3, then * / // % at 2, then + - at 1. '(' and anything else get 0, so no operator is
        /// ever popped past a parenthesis.
        /// </summary>
        private static int GetPrecedence(string s)
        {
            switch (s)
            {
                case "+":
                case "-":
                    return 1;

                case "*":
                case "//":
                case "/":
                case "%":
                    return 2;

                case "^":
                    return 3;

                case UnaryMinus:
                    return 10;
                default:
                    return 0;
            }
        }
        #endregion

        /// <summary>
        /// Adler-32 checksum as used in the zlib trailer. sumA is 1 plus the sum of all bytes, and
        /// sumB is the sum of the successive sumA values, both modulo 65521. Update can be called
        /// repeatedly to extend the checksum. For the single byte 97 ('a'), both sums become 98 and
        /// Checksum is 98·65536 + 98 = 6422626.
        /// </summary>
        public class Adler32Computer
        {
            private static readonly int Modulus = 65521;
            private int sumA = 1;
            private int sumB;

            /// <summary>
            /// Packs sumB into the high 16 bits and sumA into the low 16 bits. unchecked lets a
            /// sumB of 32768 or more wrap into a negative int with the same bit pattern, which
            /// BitConverter then writes out unchanged.
            /// </summary>
            public int Checksum => unchecked( sumB * 65536 + sumA );

            public void Update(byte[] data, int offset, int length)
            {
                for(var i = 0; i < length; i++)
                {
                    sumA = (sumA + data[offset + i]) % Modulus;
                    sumB = (sumB + sumA) % Modulus;
                }
            }
        }

        /// <summary>
        /// Formatting state already written to an output line by AddControlCodes. A colour value of
        /// -1 means no colour, and each bool records whether that toggle is currently on.
        /// </summary>
        private sealed class ControlCodes
        {
            internal short BackColor = -1;
            internal bool Bold;
            internal short Color = -1;
            internal bool Italic;
            internal bool Reverse;
            internal bool StrikeOut;
            internal bool Underline;
        }
    }
}
