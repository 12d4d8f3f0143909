using System.Text.RegularExpressions;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.Utils
{
    /// <summary>
    /// Lets a wildcard pattern be turned into a Regex as "pattern".WildCard(); MetaRegexExt is not
    /// static, so it cannot hold the extension itself.
    /// </summary>
    internal static class RegexExtensions
    {
        internal static Regex WildCard(this string text, bool ignoreCase = true)
        {
            return MetaRegexExt.WildCard(text, ignoreCase);
        }
    }
}
