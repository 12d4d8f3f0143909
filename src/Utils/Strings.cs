using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core.Channel;

namespace ZensaLix.Utils
{
    /// <summary>
    /// String helpers shared by the whole program. Most take the text first and can be called as
    /// extension methods, e.g. <c>"text".NoQt()</c> or <c>a.Compare(b, true)</c>.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// A list of key/value pairs that keeps duplicate keys, in the order they were added.
        /// </summary>
        internal sealed class ListDuplicates : List<KeyValuePair<string, string>>
        {
            internal void Add(string key, string value)
            {
                Add(new KeyValuePair<string, string>(key, value));
            }
        }

        /// <summary>
        /// Compares two strings, by default ignoring case. Null equals null only.
        /// </summary>
        internal static bool Compare(this string text, string text2, bool ignoreCase = true)
        {
            return string.Equals(text, text2, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        /// <summary>
        /// True for "true", "1", "on", "yes" and "$true", in any case.
        /// </summary>
        internal static bool IsBool(this string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            text = text.Trim();
            return Compare(text, "true") || text == "1" || Compare(text, "on") || Compare(text, "yes") || Compare(text, "$true");
        }

        /// <summary>
        /// Puts the text in double quotes.
        /// </summary>
        internal static string Qt(this string text)
        {
            return "\"" + text + "\"";
        }

        /// <summary>
        /// Removes one pair of double quotes around the text, if it has them.
        /// </summary>
        internal static string NoQt(this string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
            {
                return text.Substring(1, text.Length - 2);
            }
            return text;
        }

        /// <summary>
        /// Substring that clips start and length to the text instead of throwing.
        /// </summary>
        internal static string SafeSubstring(this string text, int start, int length)
        {
            if (string.IsNullOrEmpty(text) || length <= 0) return string.Empty;
            if (start < 0)
            {
                length += start;
                start = 0;
            }
            if (start >= text.Length || length <= 0) return string.Empty;
            if (start + length > text.Length) length = text.Length - start;
            return text.Substring(start, length);
        }

        /// <summary>
        /// Number of times c occurs in the text.
        /// </summary>
        internal static int Count(this string text, char c)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            var count = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == c) count++;
            }
            return count;
        }

        /// <summary>
        /// Number of times search occurs in the text, the occurrences not overlapping.
        /// </summary>
        internal static int Count(string text, string search, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(search)) return 0;
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var count = 0;
            var index = text.IndexOf(search, comparison);
            while (index > -1)
            {
                count++;
                index = text.IndexOf(search, index + search.Length, comparison);
            }
            return count;
        }

        /// <summary>
        /// Number of times c occurs at the start of the text, e.g. 2 for "..item".
        /// </summary>
        internal static int CountStart(string text, char c)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            var count = 0;
            while (count < text.Length && text[count] == c) count++;
            return count;
        }

        /// <summary>
        /// Index of the first c in the text, or -1.
        /// </summary>
        internal static int FindFirstChar(this string text, char c)
        {
            return string.IsNullOrEmpty(text) ? -1 : text.IndexOf(c);
        }

        /// <summary>
        /// Splits on spaces, keeping text inside double quotes as one item; empty items are
        /// dropped. With commas it splits on commas instead and keeps empty items (fields). With
        /// keepQuotes the quotes stay on the item, otherwise they are removed.
        /// </summary>
        internal static List<string> SplitQuotes(this string text, bool keepQuotes, bool commas = false)
        {
            var list = new List<string>();
            if (string.IsNullOrEmpty(text)) return list;
            var separator = commas ? ',' : ' ';
            var current = new StringBuilder();
            var inQuotes = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    if (keepQuotes) current.Append(c);
                    continue;
                }
                if (c == separator && !inQuotes)
                {
                    if (commas || current.Length > 0) list.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (commas || current.Length > 0) list.Add(current.ToString());
            return list;
        }

        /// <summary>
        /// Splits on commas, keeping text inside double quotes as one item; the quotes are
        /// removed and each item is trimmed.
        /// </summary>
        internal static List<string> SplitCommaQuotes(string text)
        {
            var list = new List<string>();
            if (text == null) return list;
            var current = new StringBuilder();
            var inQuotes = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    continue;
                }
                if (c == ',' && !inQuotes)
                {
                    list.Add(current.ToString().Trim());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            list.Add(current.ToString().Trim());
            return list;
        }

        /// <summary>
        /// Splits on a whole string rather than on single characters.
        /// </summary>
        internal static string[] SplitString(string text, string splitBy)
        {
            if (text == null) return new string[0];
            return text.Split(new[] { splitBy }, StringSplitOptions.None);
        }

        /// <summary>
        /// Splits "key=value" at the first '='. A line without '=' gives one item.
        /// </summary>
        internal static string[] SplitOption(string text)
        {
            return (text ?? string.Empty).Split(new[] { '=' }, 2);
        }

        /// <summary>
        /// Cuts the text into pieces of at most length characters.
        /// </summary>
        internal static List<string> SplitByLen(string text, int length)
        {
            var list = new List<string>();
            if (string.IsNullOrEmpty(text) || length <= 0) return list;
            for (var i = 0; i < text.Length; i += length)
            {
                list.Add(text.Substring(i, Math.Min(length, text.Length - i)));
            }
            return list;
        }

        /// <summary>
        /// Wildcard match: '*' matches any run of characters, '?' any one character. The whole
        /// text must match, ignoring case.
        /// </summary>
        internal static bool IsMatch(this string pattern, string text)
        {
            if (pattern == null || text == null) return false;
            int p = 0, t = 0, star = -1, mark = 0;
            while (t < text.Length)
            {
                if (p < pattern.Length && pattern[p] == '*')
                {
                    star = p++;
                    mark = t;
                }
                else if (p < pattern.Length && (pattern[p] == '?' || char.ToLowerInvariant(pattern[p]) == char.ToLowerInvariant(text[t])))
                {
                    p++;
                    t++;
                }
                else if (star > -1)
                {
                    p = star + 1;
                    t = ++mark;
                }
                else
                {
                    return false;
                }
            }
            while (p < pattern.Length && pattern[p] == '*') p++;
            return p == pattern.Length;
        }

        /// <summary>
        /// Turns an address or nick into a full nick!ident@host pattern: "nick" gives
        /// "nick!*@*", "*@host" gives "*!*@host", "ident@host" gives "*!ident@host".
        /// </summary>
        internal static string FormatPattern(string text)
        {
            if (string.IsNullOrEmpty(text)) return "*!*@*";
            if (text.IndexOf('!') > -1)
            {
                return text.IndexOf('@') > -1 ? text : text + "@*";
            }
            if (text.IndexOf('@') > -1) return "*!" + text;
            return text + "!*@*";
        }

        /// <summary>
        /// True when word, stripped of the characters around a nick such as ':' or ',', is nick.
        /// </summary>
        internal static bool CheckNick(string word, string nick)
        {
            if (string.IsNullOrEmpty(word) || string.IsNullOrEmpty(nick)) return false;
            word = StripAll(word);
            if (Compare(word, nick)) return true;
            return Compare(word.Trim(NickTrimChars), nick);
        }

        private static readonly char[] NickTrimChars = { ':', ',', ';', '.', '!', '?', '(', ')', '<', '>', '"', '\'', '@', '+', '%', '~', '&' };

        /// <summary>
        /// Finds the nick of the window's channel that word holds, e.g. "nick:" or "nick,", and
        /// returns it with the window's spelling, or an empty string.
        /// </summary>
        internal static string FormatNick(string word, FormWindow formWindow)
        {
            var user = FormatChannelNick(word, formWindow);
            return user == null ? string.Empty : user.Nick;
        }

        /// <summary>
        /// Finds the user of the window's channel whose nick word holds, ignoring the characters
        /// around a nick such as ':' or ','. Null when the window is no channel or none matches.
        /// </summary>
        internal static ChannelUser FormatChannelNick(string word, FormWindow formWindow)
        {
            if (string.IsNullOrEmpty(word) || formWindow == null || formWindow.Server == null) return null;
            IRC.Core.Channel.Channel channel;
            if (!formWindow.Server.Channels.TryGetValue(formWindow.WindowName, out channel) || channel == null) return null;
            var nick = StripAll(word);
            ChannelUser user;
            if (channel.Users.TryGetValue(nick, out user)) return user;
            nick = nick.Trim(NickTrimChars);
            if (nick.Length > 0 && channel.Users.TryGetValue(nick, out user)) return user;
            return null;
        }

        /// <summary>
        /// The word around position index in text, and where it starts. Words are split by
        /// spaces.
        /// </summary>
        internal static string FindWord(string text, int index, out int start)
        {
            start = 0;
            if (string.IsNullOrEmpty(text)) return string.Empty;
            if (index < 0) index = 0;
            if (index >= text.Length) index = text.Length - 1;
            var begin = text.LastIndexOf(' ', index);
            start = begin + 1;
            if (text[index] == ' ') return string.Empty;
            var end = text.IndexOf(' ', index);
            if (end < 0) end = text.Length;
            return text.Substring(start, end - start);
        }

        /// <summary>
        /// The channel name in word, e.g. "#chan" in "(#chan)," and its position in the word.
        /// With strict, only punctuation may stand before the channel prefix.
        /// </summary>
        internal static string ExtractChannelName(string word, out int position, bool strict)
        {
            position = -1;
            if (string.IsNullOrEmpty(word)) return string.Empty;
            var start = word.IndexOf('#');
            if (start < 0) return string.Empty;
            if (strict)
            {
                for (var i = 0; i < start; i++)
                {
                    if (char.IsLetterOrDigit(word[i])) return string.Empty;
                }
            }
            var end = word.Length;
            while (end > start + 1 && ".,;:!?)]}>\"'".IndexOf(word[end - 1]) > -1) end--;
            var channel = word.Substring(start, end - start);
            if (channel.Length < 2) return string.Empty;
            position = start;
            return channel;
        }

        /// <summary>
        /// Pads an mIRC colour number to two digits, e.g. 4 gives "04".
        /// </summary>
        internal static string ColorPad(this int color)
        {
            return color >= 0 && color < 10 ? "0" + color : color.ToString(CultureInfo.InvariantCulture);
        }

        internal static string ColorPad(this short color)
        {
            return ColorPad((int)color);
        }

        /// <summary>
        /// "#RRGGBB" for a colour.
        /// </summary>
        internal static string ToHtmlColor(this Color color)
        {
            return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        /// <summary>
        /// True when the text is only hexadecimal digits.
        /// </summary>
        internal static bool IsHex(this string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            for (var i = 0; i < text.Length; i++)
            {
                if (!Uri.IsHexDigit(text[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// True when the text is an IPv4 or IPv6 address.
        /// </summary>
        internal static bool IsIp(string text)
        {
            IPAddress address;
            return !string.IsNullOrEmpty(text) && IPAddress.TryParse(text, out address);
        }

        /// <summary>
        /// True when the text has no upper case letter.
        /// </summary>
        internal static bool IsLower(string text)
        {
            return text != null && text == text.ToLowerInvariant();
        }

        /// <summary>
        /// True when the text has no lower case letter.
        /// </summary>
        internal static bool IsUpper(string text)
        {
            return text != null && text == text.ToUpperInvariant();
        }

        /// <summary>
        /// True when every character of text is one of validChars.
        /// </summary>
        internal static bool OnlyValidChars(string validChars, string text)
        {
            if (text == null) return false;
            for (var i = 0; i < text.Length; i++)
            {
                if (validChars.IndexOf(text[i]) < 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the non printable characters (control codes, zero width spaces) and trims.
        /// </summary>
        internal static string TrimNonVisible(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (char.IsControl(c) || c == '\u200B' || c == '\u200C' || c == '\u200D' || c == '\uFEFF') continue;
                sb.Append(c);
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Collapses runs of white space into one space and trims the text.
        /// </summary>
        internal static string FilterWhiteSpaces(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        /// <summary>
        /// Removes the first of the given words the text starts with, and the spaces and comma
        /// after it.
        /// </summary>
        internal static string TrimStart(string text, string[] words)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            foreach (var word in words)
            {
                if (text.StartsWith(word, StringComparison.OrdinalIgnoreCase))
                {
                    return text.Substring(word.Length).TrimStart(' ', ',');
                }
            }
            return text;
        }

        /// <summary>
        /// The text repeated count times.
        /// </summary>
        internal static string Repeat(string text, int count)
        {
            if (string.IsNullOrEmpty(text) || count <= 0) return string.Empty;
            var sb = new StringBuilder(text.Length * count);
            for (var i = 0; i < count; i++) sb.Append(text);
            return sb.ToString();
        }

        /// <summary>
        /// Replace with a chosen comparison.
        /// </summary>
        internal static string Replace(this string text, string oldValue, string newValue, StringComparison comparison)
        {
            int count;
            return Replace(text, oldValue, newValue, comparison, out count);
        }

        /// <summary>
        /// Replace with a chosen comparison; count is the number of replacements.
        /// </summary>
        internal static string Replace(string text, string oldValue, string newValue, StringComparison comparison, out int count)
        {
            count = 0;
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldValue)) return text;
            var sb = new StringBuilder();
            var previous = 0;
            var index = text.IndexOf(oldValue, comparison);
            while (index > -1)
            {
                sb.Append(text, previous, index - previous);
                sb.Append(newValue);
                count++;
                previous = index + oldValue.Length;
                index = text.IndexOf(oldValue, previous, comparison);
            }
            sb.Append(text, previous, text.Length - previous);
            return sb.ToString();
        }

        /// <summary>
        /// Replaces only the first occurrence of search.
        /// </summary>
        internal static string ReplaceFirst(string text, string search, string replace)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(search)) return text;
            var pos = text.IndexOf(search, StringComparison.Ordinal);
            return pos < 0 ? text : text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        /// <summary>
        /// The text backwards.
        /// </summary>
        internal static string Reverse(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            var chars = text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        /// <summary>
        /// The characters of the text in sorted order.
        /// </summary>
        internal static string SortString(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            var chars = text.ToCharArray();
            Array.Sort(chars);
            return new string(chars);
        }

        /// <summary>
        /// ROT13 of the letters a-z and A-Z.
        /// </summary>
        internal static string Rot13(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            var chars = text.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                var c = chars[i];
                if (c >= 'a' && c <= 'z') chars[i] = (char)('a' + (c - 'a' + 13) % 26);
                else if (c >= 'A' && c <= 'Z') chars[i] = (char)('A' + (c - 'A' + 13) % 26);
            }
            return new string(chars);
        }

        /// <summary>
        /// MD5 of the UTF-8 text as 32 lower case hex digits.
        /// </summary>
        internal static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Bytes as a size text: 1536 gives "1.50 Kb" (or "Kb/s" with network). Without trail the
        /// unit is left out.
        /// </summary>
        internal static string BytesToReadable(this long bytes, bool network = false, bool trail = true)
        {
            if (bytes >= Constants.OnePb) return FormatedBytes(bytes / Constants.OnePb) + (trail ? (network ? " Pb/s" : " Pb") : string.Empty);
            if (bytes >= Constants.OneTb) return FormatedBytes(bytes / Constants.OneTb) + (trail ? (network ? " Tb/s" : " Tb") : string.Empty);
            if (bytes >= Constants.OneGb) return FormatedBytes(bytes / Constants.OneGb) + (trail ? (network ? " Gb/s" : " Gb") : string.Empty);
            if (bytes >= Constants.OneMb) return FormatedBytes(bytes / Constants.OneMb) + (trail ? (network ? " Mb/s" : " Mb") : string.Empty);
            if (bytes >= Constants.OneKb) return FormatedBytes(bytes / Constants.OneKb) + (trail ? (network ? " Kb/s" : " Kb") : string.Empty);
            return bytes + (trail ? (network ? " b/s" : " bytes") : string.Empty);
        }

        private static string FormatedBytes(double value)
        {
            if (value >= 100) return ((int)value).ToString(CultureInfo.InvariantCulture);
            if (value >= 10) return value.ToString("0.0", CultureInfo.InvariantCulture);
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text to bytes for a server or script without UTF-8: UTF-8 bytes.
        /// </summary>
        internal static byte[] Encode32(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        /// <summary>
        /// The bytes of the text, one per character for text in the 0-255 range, UTF-8 otherwise.
        /// </summary>
        internal static List<byte> GetBytes(string text)
        {
            var list = new List<byte>();
            if (string.IsNullOrEmpty(text)) return list;
            foreach (var c in text)
            {
                if (c < 256) list.Add((byte)c);
                else list.AddRange(Encoding.UTF8.GetBytes(c.ToString()));
            }
            return list;
        }

        /// <summary>
        /// Decodes bytes as UTF-8 when they are valid UTF-8, and as Windows-1252 otherwise.
        /// </summary>
        internal static string DecodeString(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return string.Empty;
            try
            {
                return StrictUtf8.GetString(bytes);
            }
            catch (DecoderFallbackException)
            {
                return FallbackEncoding.GetString(bytes);
            }
        }

        /// <summary>
        /// Decodes a text whose characters are bytes (0-255), e.g. from $utfencode.
        /// </summary>
        internal static string DecodeString(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            foreach (var c in text)
            {
                if (c > 255) return text;
            }
            return DecodeString(text.Select(c => (byte)c).ToArray());
        }

        /// <summary>
        /// Like DecodeString, but stops at the first zero byte.
        /// </summary>
        internal static string DecodeStringNull(byte[] bytes)
        {
            if (bytes == null) return string.Empty;
            var end = Array.IndexOf(bytes, (byte)0);
            if (end > -1)
            {
                var part = new byte[end];
                Array.Copy(bytes, part, end);
                bytes = part;
            }
            return DecodeString(bytes);
        }

        private static readonly Encoding StrictUtf8 = new UTF8Encoding(false, true);

        private static Encoding fallbackEncoding;

        private static Encoding FallbackEncoding
        {
            get
            {
                if (fallbackEncoding == null)
                {
                    try
                    {
                        fallbackEncoding = Encoding.GetEncoding(1252);
                    }
                    catch (Exception)
                    {
                        fallbackEncoding = Encoding.GetEncoding(28591);
                    }
                }
                return fallbackEncoding;
            }
        }

        /// <summary>
        /// "0100000101000010" gives the bytes 0x41 0x42. Groups of 8 binary digits; a short last
        /// group is read as it is.
        /// </summary>
        internal static byte[] GetBytesFromBinaryString(this string binary)
        {
            var list = new List<byte>();
            if (string.IsNullOrEmpty(binary)) return list.ToArray();
            for (var i = 0; i < binary.Length; i += 8)
            {
                var part = binary.Substring(i, Math.Min(8, binary.Length - i));
                list.Add(Convert.ToByte(part, 2));
            }
            return list.ToArray();
        }

        /// <summary>
        /// "4142" gives the bytes 0x41 0x42.
        /// </summary>
        internal static byte[] HexToByteArray(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// The first length bytes of buffer.
        /// </summary>
        internal static byte[] SliceArray(byte[] buffer, int length)
        {
            if (length >= buffer.Length) return buffer;
            var result = new byte[Math.Max(0, length)];
            Array.Copy(buffer, result, result.Length);
            return result;
        }

        /// <summary>
        /// GZip of the UTF-8 text.
        /// </summary>
        internal static byte[] CompressString(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// The text CompressString compressed.
        /// </summary>
        internal static string DeCompressString(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return string.Empty;
            using (var input = new MemoryStream(bytes))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// HTML-encodes the text, writing every character outside printable ASCII as a numeric
        /// character reference.
        /// </summary>
        internal static string HtmEncodeCodes(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            var sb = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                switch (c)
                {
                    case '<':
                        sb.Append("&lt;");
                        break;
                    case '>':
                        sb.Append("&gt;");
                        break;
                    case '&':
                        sb.Append("&amp;");
                        break;
                    case '"':
                        sb.Append("&quot;");
                        break;
                    default:
                        if (c < 32 || c > 126)
                        {
                            var code = char.IsHighSurrogate(c) && i + 1 < text.Length ? char.ConvertToUtf32(c, text[++i]) : c;
                            sb.Append("&#").Append(code).Append(';');
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decodes HTML entities.
        /// </summary>
        internal static string HtmlDecode(string text)
        {
            return WebUtility.HtmlDecode(text ?? string.Empty);
        }

        /// <summary>
        /// Removes the HTML tags.
        /// </summary>
        internal static string HtmlStrip(string text)
        {
            return string.IsNullOrEmpty(text) ? string.Empty : Regex.Replace(text, "<[^>]*>", string.Empty);
        }

        /// <summary>
        /// Splits "[host]:port", "host:port" (one colon) or a bare IPv6 address into host and
        /// port. The port is empty when there is none.
        /// </summary>
        internal static void ParseIpv6(string text, out string host, out string port)
        {
            host = text ?? string.Empty;
            port = string.Empty;
            if (string.IsNullOrEmpty(text)) return;
            if (text.StartsWith("[", StringComparison.Ordinal))
            {
                var end = text.IndexOf(']');
                if (end > 0)
                {
                    host = text.Substring(1, end - 1);
                    if (end + 1 < text.Length && text[end + 1] == ':')
                    {
                        port = text.Substring(end + 2);
                    }
                    return;
                }
            }
            if (Count(text, ':') == 1)
            {
                var pos = text.IndexOf(':');
                host = text.Substring(0, pos);
                port = text.Substring(pos + 1);
            }
        }

        /// <summary>
        /// The character a key gives on the current keyboard layout, or '\0'. altGr is Ctrl+Alt.
        /// </summary>
        internal static char GetCharsFromKeys(int keyValue, bool shift, bool altGr)
        {
            var buffer = new StringBuilder(4);
            var keyboardState = new byte[256];
            if (shift) keyboardState[(int)Keys.ShiftKey] = 0xff;
            if (altGr)
            {
                keyboardState[(int)Keys.ControlKey] = 0xff;
                keyboardState[(int)Keys.Menu] = 0xff;
            }
            try
            {
                if (NativeMethods.ToUnicode((uint)keyValue, 0, keyboardState, buffer, buffer.Capacity, 0) > 0 && buffer.Length > 0)
                {
                    return buffer[0];
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            return '\0';
        }

        /// <summary>
        /// Whether the form is top most, read from its window style once the handle exists.
        /// </summary>
        internal static bool CheckTopMost(this Form form)
        {
            if (form == null) return false;
            if (!form.IsHandleCreated) return form.TopMost;
            try
            {
                return (NativeMethods.GetWindowLong(form.Handle, NativeMethods.GWL_EXSTYLE) & NativeMethods.WS_EX_TOPMOST) == NativeMethods.WS_EX_TOPMOST;
            }
            catch (DllNotFoundException)
            {
                return form.TopMost;
            }
            catch (EntryPointNotFoundException)
            {
                return form.TopMost;
            }
        }

        /// <summary>
        /// Removes colour codes: ^C with up to two digits and an optional comma and up to two
        /// digits, and ^D with a six digit hex colour and an optional comma and hex colour.
        /// </summary>
        internal static string StripColors(string text)
        {
            if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
            if (text.IndexOf(Constants.ColorChar) < 0 && text.IndexOf(Constants.ColorChar3) < 0) return text;
            var sb = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == Constants.ColorChar)
                {
                    i = SkipColor(text, i + 1, 2, char.IsDigit) - 1;
                    continue;
                }
                if (c == Constants.ColorChar3)
                {
                    i = SkipColor(text, i + 1, 6, Uri.IsHexDigit) - 1;
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Index after a colour code's "fore[,back]" starting at pos, each part at most max
        /// characters that pass isPart. A comma not followed by a part is left in the text.
        /// </summary>
        private static int SkipColor(string text, int pos, int max, Func<char, bool> isPart)
        {
            var n = 0;
            while (pos < text.Length && n < max && isPart(text[pos]))
            {
                pos++;
                n++;
            }
            if (n > 0 && pos + 1 < text.Length && text[pos] == ',' && isPart(text[pos + 1]))
            {
                pos++;
                n = 0;
                while (pos < text.Length && n < max && isPart(text[pos]))
                {
                    pos++;
                    n++;
                }
            }
            return pos;
        }

        /// <summary>
        /// Removes every formatting code: colours, bold, underline, italic, strike through,
        /// reverse, monospace and the plain (reset) code.
        /// </summary>
        internal static string StripAll(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
            text = StripColors(text);
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                switch (c)
                {
                    case Constants.BoldChar:
                    case Constants.UnderLineChar:
                    case Constants.ItalicChar:
                    case Constants.StrikeChar:
                    case Constants.ReverseChar:
                    case Constants.StopTags:
                    case '\u0011':
                        continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Like StripAll; stripped is the number of formatting codes removed (a colour code with
        /// its numbers counts once).
        /// </summary>
        internal static string StripAll(this string text, out int stripped)
        {
            stripped = 0;
            if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
            foreach (var c in text)
            {
                switch (c)
                {
                    case Constants.ColorChar:
                    case Constants.ColorChar3:
                    case Constants.BoldChar:
                    case Constants.UnderLineChar:
                    case Constants.ItalicChar:
                    case Constants.StrikeChar:
                    case Constants.ReverseChar:
                    case Constants.StopTags:
                    case '\u0011':
                        stripped++;
                        break;
                }
            }
            return StripAll(text);
        }

        /// <summary>
        /// string.Format called on the format text, e.g. Language.X.Format(value).
        /// </summary>
        internal static string Format(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// Removes the codes of the styles the whole line already has (its font style), so they
        /// cannot switch the style off. With addCodes the line starts with those codes instead,
        /// for text that is shown without the line's font (logs, monitor panels).
        /// </summary>
        internal static string StripControlCodes(string text, bool bold, bool italic, bool underline, bool strike, bool addCodes)
        {
            if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
            var sb = new StringBuilder(text.Length + 4);
            if (addCodes)
            {
                if (bold) sb.Append(Constants.BoldChar);
                if (italic) sb.Append(Constants.ItalicChar);
                if (underline) sb.Append(Constants.UnderLineChar);
                if (strike) sb.Append(Constants.StrikeChar);
            }
            foreach (var c in text)
            {
                if ((bold && c == Constants.BoldChar) || (italic && c == Constants.ItalicChar) ||
                    (underline && c == Constants.UnderLineChar) || (strike && c == Constants.StrikeChar))
                {
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Turns formatting codes into RTF: bold, italic, underline, strike through and mIRC
        /// colours (\cf and \highlight take the colour number plus one, the first table entry
        /// being the default). The codes start from the given font style. With strip the codes
        /// are removed instead.
        /// </summary>
        internal static string StripAllRtf(string text, FontStyle fontStyle, bool strip)
        {
            if (strip) return StripAll(text);
            if (string.IsNullOrEmpty(text)) return string.Empty;
            var bold = (fontStyle & FontStyle.Bold) == FontStyle.Bold;
            var italic = (fontStyle & FontStyle.Italic) == FontStyle.Italic;
            var underline = (fontStyle & FontStyle.Underline) == FontStyle.Underline;
            var strikeOut = (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout;
            var sb = new StringBuilder(text.Length * 2);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                switch (c)
                {
                    case Constants.BoldChar:
                        bold = !bold;
                        sb.Append(bold ? "\\b " : "\\b0 ");
                        break;
                    case Constants.ItalicChar:
                        italic = !italic;
                        sb.Append(italic ? "\\i " : "\\i0 ");
                        break;
                    case Constants.UnderLineChar:
                        underline = !underline;
                        sb.Append(underline ? "\\ul " : "\\ulnone ");
                        break;
                    case Constants.StrikeChar:
                        strikeOut = !strikeOut;
                        sb.Append(strikeOut ? "\\strike " : "\\strike0 ");
                        break;
                    case Constants.StopTags:
                        bold = (fontStyle & FontStyle.Bold) == FontStyle.Bold;
                        italic = (fontStyle & FontStyle.Italic) == FontStyle.Italic;
                        underline = (fontStyle & FontStyle.Underline) == FontStyle.Underline;
                        strikeOut = (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout;
                        sb.Append(bold ? "\\b " : "\\b0 ");
                        sb.Append(italic ? "\\i " : "\\i0 ");
                        sb.Append(underline ? "\\ul " : "\\ulnone ");
                        sb.Append(strikeOut ? "\\strike " : "\\strike0 ");
                        sb.Append("\\cf1 \\highlight0 ");
                        break;
                    case Constants.ColorChar:
                    {
                        var end = SkipColor(text, i + 1, 2, char.IsDigit);
                        var code = text.Substring(i + 1, end - i - 1);
                        if (code.Length == 0)
                        {
                            sb.Append("\\cf1 \\highlight0 ");
                        }
                        else
                        {
                            var parts = code.Split(',');
                            sb.Append("\\cf").Append(Num.ToInt(parts[0], 0) % 16 + 1).Append(' ');
                            if (parts.Length > 1) sb.Append("\\highlight").Append(Num.ToInt(parts[1], 0) % 16 + 1).Append(' ');
                        }
                        i = end - 1;
                        break;
                    }
                    case Constants.ColorChar3:
                        i = SkipColor(text, i + 1, 6, Uri.IsHexDigit) - 1;
                        break;
                    case Constants.ReverseChar:
                    case '\u0011':
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The grid's rows in the order they came, one a line, cells separated by tabs. With
        /// keepSortKeys each cell starts with its sort number and '¦', as StringToDataGrid reads
        /// it back.
        /// </summary>
        internal static string DataGridToString(CustomDataGrid grid, bool keepSortKeys)
        {
            var sb = new StringBuilder();
            foreach (var row in grid.NonSortedRows)
            {
                for (var i = 0; i < row.Cells.Count; i++)
                {
                    if (i > 0) sb.Append('\t');
                    if (keepSortKeys)
                    {
                        sb.Append(row.Cells[i].Numeric.ToString(CultureInfo.InvariantCulture)).Append('¦');
                    }
                    sb.Append((row.Cells[i].Text ?? string.Empty).Replace('\t', ' ').Replace("\r", string.Empty).Replace('\n', ' '));
                }
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds the lines DataGridToString wrote with keepSortKeys back to the grid.
        /// </summary>
        internal static void StringToDataGrid(CustomDataGrid grid, string[] lines)
        {
            foreach (var line in lines)
            {
                var cells = line.Split('\t');
                var texts = new string[cells.Length];
                var columns = new List<int>();
                var numbers = new List<long>();
                for (var i = 0; i < cells.Length; i++)
                {
                    var pos = cells[i].IndexOf('¦');
                    long number = 0;
                    if (pos > -1 && long.TryParse(cells[i].Substring(0, pos), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        texts[i] = cells[i].Substring(pos + 1);
                        if (number != 0)
                        {
                            columns.Add(i);
                            numbers.Add(number);
                        }
                    }
                    else
                    {
                        texts[i] = cells[i];
                    }
                }
                if (columns.Count == 0)
                {
                    grid.AddRow(texts);
                }
                else
                {
                    grid.AddRow(texts, columns[0], numbers[0], columns.Count > 1 ? columns[1] : columns[0], columns.Count > 1 ? numbers[1] : numbers[0]);
                }
            }
        }
    }
}
