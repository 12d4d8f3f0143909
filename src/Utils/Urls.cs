using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ZensaLix.Utils
{
    /// <summary>
    /// Finds links and channel names in message text and marks them with Constants.LinkChar,
    /// which the text view draws in the link style.
    /// </summary>
    internal static class Urls
    {
        /// <summary>
        /// One link found in a text: its address and where it stands in the text it was found in
        /// (before any marking).
        /// </summary>
        internal sealed class UrlItem
        {
            internal string Url { get; set; }

            internal int Start { get; set; }

            internal int Length { get; set; }
        }

        /// <summary>
        /// Addresses with a scheme (http, https, ftp, irc, ircs, irc6, ircs6, xdcc, file, mailto,
        /// news...) or starting with "www.". Trailing punctuation is not part of the link.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(
            @"(?:\b(?:https?|ftps?|ircs?6?|xdcc|file|news|mailto|gopher|telnet|ssh|magnet|spotify)(?::\/\/|:)|\bwww\.)[^\s\u0002\u0003\u0004\u000F\u0016\u001D\u001E\u001F\uF000<>""]+(?<![.,;:!?)\]}'])",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex ChannelRegex = new Regex(
            @"(?<=^|[\s(\[{,""'])#[^\s,\u0007\u0002\u0003\u0004\u000F\u0016\u001D\u001E\u001F\uF000]+(?<![.,;:!?)\]}'""])",
            RegexOptions.Compiled);

        private static string lastUrl = string.Empty;

        /// <summary>
        /// The last link found in a message.
        /// </summary>
        internal static string Url()
        {
            return lastUrl;
        }

        /// <summary>
        /// Adds every link of text to urls. With style (or colour), each link is enclosed in
        /// Constants.LinkChar so the view draws it as a link; the text is returned with the marks.
        /// </summary>
        internal static string ParseUrl(string text, bool style, bool useColor, List<UrlItem> urls)
        {
            if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
            var matches = UrlRegex.Matches(text);
            if (matches.Count == 0) return text;
            var sb = new StringBuilder(text.Length + matches.Count * 2);
            var previous = 0;
            foreach (Match match in matches)
            {
                urls?.Add(new UrlItem { Url = match.Value, Start = match.Index, Length = match.Length });
                lastUrl = match.Value;
                if (!style && !useColor) continue;
                sb.Append(text, previous, match.Index - previous);
                sb.Append(Constants.LinkChar).Append(match.Value).Append(Constants.LinkChar);
                previous = match.Index + match.Length;
            }
            if (!style && !useColor) return text;
            sb.Append(text, previous, text.Length - previous);
            return sb.ToString();
        }

        /// <summary>
        /// Encloses each channel name (#name standing after a space, bracket or quote) that is
        /// not already inside a link in Constants.LinkChar.
        /// </summary>
        internal static string ParseChannelLink(string text, bool useColor)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('#') < 0) return text ?? string.Empty;
            var sb = new StringBuilder(text.Length + 8);
            var inLink = false;
            var start = 0;
            for (var i = 0; i <= text.Length; i++)
            {
                if (i < text.Length && text[i] != Constants.LinkChar) continue;
                var part = text.Substring(start, i - start);
                sb.Append(inLink ? part : ChannelRegex.Replace(part, m => Constants.LinkChar + m.Value + Constants.LinkChar));
                if (i < text.Length) sb.Append(Constants.LinkChar);
                inLink = !inLink;
                start = i + 1;
            }
            return sb.ToString();
        }
    }
}
