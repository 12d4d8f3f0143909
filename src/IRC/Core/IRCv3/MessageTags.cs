using System.Collections.Generic;
using System.Text;

namespace ZensaLix.IRC.Core.IRCv3
{
    /// <summary>
    /// IRCv3 message tags: the text after '@' and before the first space, "name=value" items
    /// split at ';', with values escaped as \: (;) \s (space) \\ \r and \n.
    /// </summary>
    internal static class MessageTags
    {
        /// <summary>
        /// The tag items as sent, still escaped, for example "time=2020-01-01T00:00:00.000Z".
        /// </summary>
        internal static string[] Split(string tags)
        {
            if (string.IsNullOrEmpty(tags))
                return new string[0];
            return tags.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Tag names mapped to their unescaped values, in the order sent; a tag without '=' has
        /// an empty value, and a repeated name keeps the last value.
        /// </summary>
        internal static IDictionary<string, string> MessageTagsArray(string tags)
        {
            var result = new Dictionary<string, string>();
            foreach (var item in Split(tags))
            {
                var idx = item.IndexOf('=');
                var name = idx > -1 ? item.Substring(0, idx) : item;
                var value = idx > -1 ? Unescape(item.Substring(idx + 1)) : string.Empty;
                result[name] = value;
            }
            return result;
        }

        private static string Unescape(string value)
        {
            if (value.IndexOf('\\') < 0)
                return value;

            var sb = new StringBuilder(value.Length);
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] != '\\')
                {
                    sb.Append(value[i]);
                    continue;
                }
                // A lone trailing backslash is dropped, and an unknown escape keeps only the
                // character after the backslash.
                if (++i >= value.Length)
                    break;
                switch (value[i])
                {
                    case ':': sb.Append(';'); break;
                    case 's': sb.Append(' '); break;
                    case 'r': sb.Append('\r'); break;
                    case 'n': sb.Append('\n'); break;
                    default: sb.Append(value[i]); break;
                }
            }
            return sb.ToString();
        }
    }
}
