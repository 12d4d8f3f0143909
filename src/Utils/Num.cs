/*
 * Static helpers for numbers held as text and as values. They parse with defaults, tidy the sign
 * and zeros of numeric strings, pull a leading number out of mixed text, clamp and round, and
 * convert between dotted IPv4 text and 32-bit integers. Most parsers read
 * Options.Options.ScriptCulture, while ToLong, ToUlong, IsIntNumeric and IsLong use the default
 * integer parsing of the current culture. The methods keep no state and do not depend on each
 * other, except that CastUlong goes through ToDecimal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Numerics;
using System.Text;
using ZensaLix.Options;

namespace ZensaLix.Utils
{
    internal static class Num
    {
        /// <summary>
        /// Finds the closest number within a list compared to given target
        /// </summary>
        /// <param name="collection">Enumerable of ints to search</param>
        /// <param name="target">Target number to round to</param>
        /// <returns>Closest int to target within the collection</returns>
        public static int ClosestTo(IEnumerable<int> collection, int target)
        {
            // Starting at Int32.MaxValue means an empty collection returns Int32.MaxValue. The
            // strict comparison keeps the first of equally close items, so {10, 20} with target 15
            // returns 10.
            int closest = Int32.MaxValue;
            int minDifference = Int32.MaxValue;

            foreach (var item in collection)
            {
                // Widening to long keeps the subtraction from overflowing when item and target are
                // far apart.
                var difference = Math.Abs((long)item - target);

                if (minDifference > difference)
                {
                    minDifference = (int)difference;
                    closest = item;
                }
            }
            return closest;
        }

        internal static bool IsWithin(Decimal value, Decimal minimum, Decimal maximum)
        {
            return value >= minimum && value <= maximum;
        }

        /// <summary>
        /// Normalises a numeric string. The sign is lifted off, the fraction loses trailing zeros,
        /// and leading zeros are cut entirely when isIf is set or reduced to one otherwise. A '+'
        /// sign is dropped. For example "-007.500" gives "-07.5", or "-7.5" with isIf, and "0.50"
        /// with isIf gives ".5".
        /// </summary>
        internal static string FormatNumber(this string text, bool isIf = false)
        {
            var negative = text.StartsWith("-", StringComparison.Ordinal);
            var positive = text.StartsWith("+", StringComparison.Ordinal);
            if (negative || positive)
                text = text.Substring(1);

            string decimalPart = string.Empty;
            // Only text with exactly one dot is split; text with two or more dots keeps them all
            // in the integral part.
            string[] parts = text.Split('.');
            if (parts.Length == 2)
            {
                text = parts[0]; // Integral part
                decimalPart = parts[1].TrimEnd('0'); // Fractional part without trailing zeros
                if (decimalPart.EndsWith(".", StringComparison.Ordinal))
                    decimalPart = string.Empty;
            }

            if (isIf)
            {
                text = text.TrimStart('0');
            }
            else
            {
                // Collapses a run of leading zeros to a single zero, so "000" becomes "0" rather
                // than empty.
                while (text.StartsWith("00", StringComparison.Ordinal))
                    text = text.Substring(1);
            }

            if (negative)
                text = "-" + text;

            if (!string.IsNullOrEmpty(decimalPart))
                text = text + "." + decimalPart;

            // An empty or sign-only result, such as "000" with isIf or "-0", is reported as "0".
            if (string.IsNullOrEmpty(text) || Strings.Compare(text, "-0") || Strings.Compare(text, "-"))
                text = "0";

            return text;
        }

        internal static uint RoundByMultiple(uint num)
        {
            // Adding half of 32 before the integer division rounds to the nearest multiple of 32
            // with halves going up: 47 gives 32 and 48 gives 64.
            return ((num + 16) / 32) * 32;
        }

        internal static long RoundByMultiple(long num)
        {
            // Division truncates toward zero, so negative inputs round toward zero as well: -20
            // gives 0 and -48 gives -32.
            return ((num + 16) / 32) * 32;
        }

        internal static int Between(int num, int min, int max)
        {
            // Clamps num into the range from min to max, with both bounds included.
            if (num <= min) return min;
            if (num >= max) return max;
            return num;
        }

        internal static bool IsHexDigit(char c)
        {
            if ('0' <= c && c <= '9')
                return true;

            if ('a' <= c && c <= 'f')
                return true;

            return 'A' <= c && c <= 'F';
        }

        internal static string ExtractNumber(this string text)
        {
            // Reads an optional sign and then the run of digits right after it. Leading zeros are
            // trimmed and an all-zero run becomes "0"; '+' is dropped while '-' is kept. For
            // example "+0042abc" gives "42" and "-0" gives "-0", while text with no digits after
            // the sign, including an empty string, gives an empty string.
            bool isNegative = text.Length > 0 && text[0] == '-';
            bool isPositive = text.Length > 0 && text[0] == '+';
            int offset = isNegative || isPositive ? 1 : 0;

            int pos = offset;
            for (int i = offset; i < text.Length; i++)
            {
                if (!char.IsDigit(text[i])) break;
                pos++;
            }

            if (pos > offset)
            {
                text = text.Substring(offset, pos - offset).TrimStart('0');
                if (string.IsNullOrEmpty(text))
                    text = "0";
                return (isNegative ? "-" : string.Empty) + text;
            }

            return string.Empty;
        }

        internal static bool IsValidDecimal(string text)
        {
            // Accepts a sign only at the first position and any number of digits and dots
            // anywhere, so "1.2.3" passes and an empty string returns true.
            for (int i = 0; i < text.Length; i++)
            {
                if (i == 0 && (text[i] == '-' || text[i] == '+')) continue;
                if (text[i] == '.' || char.IsDigit(text[i])) continue;
                return false;
            }
            return true;
        }

        internal static string ExtractDecimal(this string text)
        {
            var sb = new StringBuilder();
            int offset = 0;

            if (text.Length > 0 && text.StartsWith("+", StringComparison.Ordinal))
            {
                offset = 1;
            }
            else if (text.Length > 0 && text.StartsWith("-", StringComparison.Ordinal))
            {
                sb.Append('-');
                offset = 1;
            }

            for (int i = offset; i < text.Length; i++)
            {
                var c = text[i];
                // Copies digits, commas and dots up to the first other character, so "-1,234.5kg"
                // gives "-1,234.5"; where the separators sit is not checked.
                if (!char.IsDigit(c) && c != ',' && c != '.')
                    break;
                sb.Append(c);
            }
            return sb.ToString();
        }

        internal static string LongToIp(long longIp)
        {
            var ip = string.Empty;

            for (int i = 0; i < 4; i++)
            {
                // Peels off octets from the most significant down by dividing by 256 to the power
                // 3-i and subtracting the part taken, so 3232235777 becomes 192.168.1.1.
                var num = (int)(longIp / Math.Pow(256, (3 - i)));
                longIp = longIp - (long)(num * Math.Pow(256, (3 - i)));
                if (i == 0)
                    ip = num.ToString();
                else
                    ip = ip + "." + num;
            }

            return ip;
        }

        internal static uint IpToLong(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            uint ipAddress = 0;
            IPAddress address;
            if (!IPAddress.TryParse(text, out address)) return ipAddress;
            byte[] octets = address.GetAddressBytes();
            ipAddress = (uint)octets[0] << 24;
            ipAddress += (uint)octets[1] << 16;
            ipAddress += (uint)octets[2] << 8;
            ipAddress += (uint)octets[3];
            return ipAddress;
        }

        internal static long NetworkUnsignedLong(long hostOrder)
        {
            // On a little-endian host HostToNetworkOrder reverses all eight bytes, moving the low
            // four into the high half in reverse order. The shift brings them back down and the
            // mask drops the sign bits the arithmetic shift copies in, so 0xAABBCCDD gives
            // 0xDDCCBBAA.
            return ((IPAddress.HostToNetworkOrder(hostOrder)) >> 32) & 0x00000000FFFFFFFF;
        }

        internal static bool IsZero(this double num)
        {
            // NaN, either infinity and any value within 1e-7 of zero all count as zero.
            return double.IsNaN(num) || Math.Abs(num - 0.0) <= 0.0000001 || double.IsInfinity(num);
        }

        internal static int ToInt(this string text, int defaultInt = 0)
        {
            // Null or empty text returns 0 rather than defaultInt; only unparsable text returns
            // the default. AllowLeadingSign alone rejects surrounding spaces, thousands separators
            // and decimal points.
            if (string.IsNullOrEmpty(text)) return 0;
            int i;
            return !int.TryParse(text, NumberStyles.AllowLeadingSign, Options.Options.ScriptCulture, out i) ? defaultInt : i;
        }

        internal static short ToShort(this string text, short defaultInt = 0)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            short i;
            return !short.TryParse(text, NumberStyles.AllowLeadingSign, Options.Options.ScriptCulture, out i) ? defaultInt : i;
        }

        internal static double ToDouble(this string text, double defaultDouble = 0)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            double result;
            // A decimal point is allowed using the ScriptCulture separator, while exponent
            // notation and thousands separators are rejected.
            return !double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Options.Options.ScriptCulture, out result) ? defaultDouble : result;
        }

        internal static BigInteger ToBigInteger(this string text, BigInteger defaultDecimal = default(BigInteger))
        {
            BigInteger result;
            if (string.IsNullOrEmpty(text)) return 0;
            return !BigInteger.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Options.Options.ScriptCulture, out result) ? defaultDecimal : result;
        }

        internal static decimal ToDecimal(this string text, decimal defaultDecimal = 0)
        {
            Decimal result;
            if (string.IsNullOrEmpty(text)) return Decimal.Zero;
            return !Decimal.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Options.Options.ScriptCulture, out result) ? defaultDecimal : result;
        }

        internal static float ToFloat(string text, float defaultFloat = 0)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            float result;
            return !float.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Options.Options.ScriptCulture, out result) ? defaultFloat : result;
        }

        internal static long ToLong(this string text, long defaultLong = 0)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            long l;
            // Unlike the parsers above, this uses long.TryParse without a culture, meaning integer
            // style under the current culture, which also allows surrounding whitespace.
            return !long.TryParse(text, out l) ? defaultLong : l;
        }

        internal static ulong ToUlong(string text, ulong defaultLong)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            ulong l;
            return !ulong.TryParse(text, out l) ? defaultLong : l;
        }

        internal static bool IsRealNumeric(string text)
        {
            // Null or empty text is false. A sign is allowed only at index 0 and a single dot
            // anywhere, so a lone "-" or "." passes, and char.IsNumber also admits Unicode numeric
            // characters beyond 0-9.
            if (string.IsNullOrEmpty(text)) return false;
            bool hasDecimalPoint = false;

            for (int i = 0; i < text.Length; i++)
            {
                if (Char.IsNumber(text[i])) continue;
                switch (text[i])
                {
                    case '+':
                    case '-':
                        if (i != 0)
                            return false;
                        break;
                    case '.':
                        if (hasDecimalPoint)
                            return false;
                        hasDecimalPoint = true;
                        break;
                    default:
                        return false;
                }
            }
            return true;
        }

        internal static bool IsBigInteger(this string text)
        {
            return !string.IsNullOrEmpty(text) && BigInteger.TryParse(text, NumberStyles.AllowLeadingSign, Options.Options.ScriptCulture, out BigInteger _);
        }

        internal static bool IsNumeric(this string text)
        {
            return !string.IsNullOrEmpty(text) && double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Options.Options.ScriptCulture, out double _);
        }

        internal static bool IsIntNumeric(this string text)
        {
            return !string.IsNullOrEmpty(text) && int.TryParse(text, out int _);
        }

        internal static bool IsLong(string text)
        {
            return !string.IsNullOrEmpty(text) && long.TryParse(text, out long _);
        }

        internal static ulong CastUlong(string num)
        {
            // Reads the text as an unsigned 64-bit value with wraparound. A '-' is stripped, the
            // magnitude is parsed as decimal and clamped to UInt64.MaxValue, and then it is
            // negated modulo 2^64. So "5" gives 5, "-1" gives 18446744073709551615 and "-5" gives
            // 18446744073709551611.
            var isNegative = num.StartsWith("-", StringComparison.Ordinal);
            if (isNegative)
                num = num.Substring(1);

            var number = ToDecimal(num, Decimal.Zero);

            // If decimal is 0 because we hit max value, reset it to max value if the length of the input num is more than 1
            if (num.Length > 1 && !Decimal.TryParse(num, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Options.Options.ScriptCulture, out _))
            {
                if (number == Decimal.Zero)
                {
                    number = new Decimal(UInt64.MaxValue);
                }
            }

            // Decimal reaches beyond the ulong range, so parsed values between UInt64.MaxValue and
            // Decimal.MaxValue are clamped here.
            if (number > new Decimal(UInt64.MaxValue))
            {
                number = new Decimal(UInt64.MaxValue);
            }

            // Casting decimal to ulong truncates any fraction, so "3.9" gives 3.
            return !isNegative ? (ulong) number : ((ulong) (new Decimal(UInt64.MaxValue) - number + (number > 0 ? 1 : 0)));
        }
    }
}
