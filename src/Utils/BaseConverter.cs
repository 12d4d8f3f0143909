/*
 * Converts numbers written as text from one base to another. Convert handles integers: it strips a
 * 0x prefix for base 16 and a leading minus sign, reads the digits into a BigInteger by their
 * positions in the source digit set, then writes the value in the target digit set. ConvertDouble
 * handles values with a fractional part through a double, so its results are limited to double
 * precision and 17 characters. Both restore the minus sign only on a non-empty result.
 */
using System;
using System.Numerics;
using System.Text;
using ZensaLix.Options;

namespace ZensaLix.Utils
{
    internal static class BaseConverter
    {
        internal sealed class Converter
        {
            private readonly String fromNumberingScheme;
            private readonly Int32 fromRadix;
            private readonly String toNumberingScheme;
            private readonly Int32 toRadix;
            /// <summary>
            /// Holds both radixes and their digit sets for a single conversion. A radix below 2
            /// leaves the instance with its default field values.
            /// </summary>
            private Converter(Int32 fromRadix, Int32 toRadix)
            {
                if (fromRadix < 2) return;

                if (toRadix < 2) return;
                this.fromRadix = fromRadix;
                fromNumberingScheme = GetCharactersForNumberingScheme(fromRadix);
                this.toRadix = toRadix;
                toNumberingScheme = GetCharactersForNumberingScheme(toRadix);
            }

            /// <summary>
            /// Expects a value with one decimal point. It sums each digit times fromBase raised to
            /// that digit's place, then writes the total in toBase starting from the highest power.
            /// Example: "1.1" from base 2 to 10 gives 1 + 0.5 = "1.5".
            /// </summary>
            internal static String ConvertDouble(string value, double fromBase, double toBase)
            {
                try
                {
                    value = StripPrefix(value, (int) fromBase);
                }
                catch {}
                // Bases up to 36 accept letters in either case by uppercasing them to match their
                // uppercase digit sets.
                if (fromBase < 37)
                    value = value.ToUpper();
                string fromNumbers = GetCharactersForNumberingScheme((int) fromBase);
                char[] toNumbers = GetCharactersForNumberingScheme((int)toBase).ToCharArray();

                if (Strings.Compare(value,"0.0",false))
                    return "0";

                bool negative = value.StartsWith("-", StringComparison.Ordinal);
                if (negative)
                    value = value.Substring(1);

                int pointLocation = value.IndexOf('.');

                // first remove the period
                value = value.Remove(pointLocation, 1);
                if (value.Contains("."))
                    throw new Exception("Multiple Decimal Points");

                // After the point is removed, pointLocation becomes the index of the last
                // whole-number digit, so digit i has power pointLocation - i. For "12.3", the
                // digits of "123" get powers 1, 0 and -1.
                pointLocation--;

                double total = 0; // base 10

                for (int i = 0; i < value.Length; i++)
                {
                    int power = pointLocation - i;
                    double powval = Math.Pow(fromBase, power);
                    char c = value[i];
                    double num = (fromNumbers.IndexOf(c)*powval);
                    total += num;
                }

                // easy! no need for calculation below
                if (toBase.Equals(10))
                {
                    // A base-10 target returns the double's text in ScriptCulture, or an empty
                    // string when Num.IsValidDecimal rejects it.
                    string ret = total.ToString(Options.Options.ScriptCulture);
                    if (!Num.IsValidDecimal(ret))
                        return String.Empty;
                    return ret;
                }

                int decPoint = 0;

                // far from decimal portion
                // eg. binary decPoint = 3; hex = 1;
                if (total == 0)
                    return toNumbers[0].ToString();
                // startPoint is the power of the leading target digit. For 2.5 in base 2, log2 of
                // 2.5 is about 1.32, so startPoint is 1. Totals below 1 start at power 0, so a
                // leading zero is written.
                int startPoint = (int)Math.Floor(Math.Log(total, toBase));
                // start from a single decimal place
                if (startPoint < 0)
                    startPoint = 0;

                // remaining value after left-of-decimal
                double remainder = total;

                StringBuilder builder = new StringBuilder();
                // Stops once the point is written and the remainder is exactly zero, or 17
                // characters, including the point, are written. Fractions that do not end in
                // toBase are cut at that length.
                while ((remainder > 0 || decPoint <= startPoint) && builder.Length < 17)
                {
                    // Tracing 2.5 to base 2: power 1 gives digit 1 and remainder 0.5; power 0
                    // gives digit 0 followed by the point; power -1 gives digit 1 and remainder 0.
                    // The loop then ends with "10.1".
                    int power = startPoint - decPoint;
                    double numb = Math.Pow(toBase, power);

                    int digit = (int)Math.Floor(remainder / numb);

                    // chars arr will hold numbers > 9
                    builder.Append(toNumbers[digit]);

                    // decrease remainder by amount
                    remainder -= digit*numb;

                    // ah! increment digit counter..
                    if (decPoint == startPoint)
                        builder.Append('.');

                    decPoint++;
                }
                string answer = builder.ToString();
                if (!negative || String.IsNullOrEmpty(answer)) return answer;
                return "-" + answer;
            }

            /// <summary>
            /// Entry point for integer conversion; it builds a Converter for the radix pair and
            /// runs its instance Convert.
            /// </summary>
            internal static string Convert(int fromRadix, int toRadix, string value)
            {
                Converter cv = new Converter(fromRadix, toRadix);
                return cv.Convert(value);
            }

            /// <summary>
            /// Returns the digit alphabet for a radix, where a digit's value is its index. Radixes
            /// below 36 use digits then uppercase letters, radixes 36 to 63 add lowercase letters,
            /// and radixes of 64 or more use an alphabet that starts with uppercase letters, so "A"
            /// means zero there.
            /// </summary>
            internal static string GetCharactersForNumberingScheme(int radix)
            {
                if (radix < 36)
                {
                    return "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ+/";
                }
                if (radix < 64)
                {
                    return "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz+/";
                }
                return "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
            }

            /// <summary>
            /// Removes a prefix only for base 16: "0x1F" becomes "1F" and "-0x1F" becomes "-1F",
            /// with either case of x.
            /// </summary>
            private static string StripPrefix(string value, int fromRadix)
            {
                if (fromRadix == 16)
                {
                    if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    {
                        value = value.Substring(2, value.Length - 2);
                    }
                    else if (value.StartsWith("-0x", StringComparison.OrdinalIgnoreCase))
                    {
                        value = "-" + value.Substring(3, value.Length - 3);
                    }
                }
                return value;
            }

            /// <summary>
            /// Reads the digits from the last character backwards, multiplying each digit's index
            /// by fromBase raised to its place. "1F" in base 16 is 15 + 1*16 = 31. A character that
            /// is not in the digit set makes the whole result 0.
            /// </summary>
            private static BigInteger ConvertToBase10(string value, int fromBase, string characters)
            {
                if (fromBase < 37)
                    value = value.ToUpper();

                StringBuilder inputReversed = new StringBuilder(value);
                Int32 counter = 0;
                var result = (BigInteger) 0;
                //NOTE: This assumes characters are ordered least to highest.
                char[] baseCharacterArray = characters.ToCharArray();
                while (inputReversed.Length > 0)
                {
                    int index = Array.IndexOf(baseCharacterArray, inputReversed[inputReversed.Length - 1]);
                    if (index < 0)
                        return 0;
                    result += ((BigInteger) index)*BigInteger.Pow(fromBase, counter);
                    if (result < 0)
                        return 0;
                    inputReversed.Length--;
                    counter++;
                }
                return result;
            }

            private string Convert(string value)
            {
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value");
                }
                value = StripPrefix(value, fromRadix);

                if (Strings.OnlyValidChars("0", value))
                {
                    value = "0";
                }
                Strings.Compare(value, "0", false);

                // The sign is removed before conversion because ConvertToBase10 would treat '-' as
                // an unknown character and return 0.
                bool negative = value.StartsWith("-", StringComparison.Ordinal);
                if (negative)
                    value = value.Substring(1);

                var base10 = ConvertToBase10(value, fromRadix, fromNumberingScheme);

                if (toRadix == 10)
                    value = base10.ToString();
                else
                    value = ConvertFromBase10(base10, toRadix, toNumberingScheme);
                if (!negative || String.IsNullOrEmpty(value)) return value;
                return "-" + value;
            }

            /// <summary>
            /// Builds the digits from least significant upward by repeated division, inserting each
            /// at the front. For example, 31 in base 16 gives 15 ("F"), then 1, so the result is
            /// "1F". Zero yields the digit set's first character, which is "A" for radix 64 or
            /// more.
            /// </summary>
            private static string ConvertFromBase10(BigInteger value, Int32 toBase, string characters)
            {
                StringBuilder result = new StringBuilder();
                //If Value is 0 then set the result the 0 index of 
                //the character set, and ignore the rest.
                if (value == 0)
                {
                    Int32 charValue = (Int32) (value%toBase);
                    result.Insert(0, characters[charValue]);
                    value /= toBase;
                }
                while (value > 0)
                {
                    Int32 charValue = (Int32) (value%toBase);
                    result.Insert(0, characters[charValue]);
                    value /= toBase;
                }
                return result.ToString();
            }
        }
    }
}
