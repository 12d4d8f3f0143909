// Stand-in for PCRE.NET, the wrapper around the native PCRE library that the program loads on
// Windows when the Visual C++ runtime is present. It hands the calls on to
// System.Text.RegularExpressions, whose syntax covers the common PCRE patterns; Ungreedy and
// Unicode have no .NET counterpart and are ignored. Only the members the program calls
// (Utils/RegexExt/RegexExtPcre.cs).

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PCRE
{
    [Flags]
    internal enum PcreOptions
    {
        None = 0,
        IgnoreCase = 1,
        MultiLine = 2,
        Singleline = 4,
        IgnorePatternWhitespace = 8,
        Ungreedy = 16,
        Unicode = 32
    }

    internal static class PcreRegex
    {
        internal static PcreMatch Match(string subject, string pattern, PcreOptions options)
        {
            return new PcreMatch(Regex.Match(subject, pattern, ToRegexOptions(options)));
        }

        internal static IEnumerable<PcreMatch> Matches(string subject, string pattern, PcreOptions options)
        {
            foreach (Match match in Regex.Matches(subject, pattern, ToRegexOptions(options)))
                yield return new PcreMatch(match);
        }

        internal static bool IsMatch(string subject, string pattern, PcreOptions options)
        {
            return Regex.IsMatch(subject, pattern, ToRegexOptions(options));
        }

        private static RegexOptions ToRegexOptions(PcreOptions options)
        {
            var regexOptions = RegexOptions.None;
            if ((options & PcreOptions.IgnoreCase) != 0) regexOptions |= RegexOptions.IgnoreCase;
            if ((options & PcreOptions.MultiLine) != 0) regexOptions |= RegexOptions.Multiline;
            if ((options & PcreOptions.Singleline) != 0) regexOptions |= RegexOptions.Singleline;
            if ((options & PcreOptions.IgnorePatternWhitespace) != 0) regexOptions |= RegexOptions.IgnorePatternWhitespace;
            return regexOptions;
        }
    }

    /// <summary>
    /// One capture group of a match.
    /// </summary>
    internal class PcreGroup
    {
        internal PcreGroup(Group group)
        {
            Success = group.Success;
            Index = group.Index;
            Length = group.Length;
            Value = group.Value;
        }

        internal bool Success { get; }

        internal int Index { get; }

        internal int Length { get; }

        /// <summary>
        /// The index just past the match.
        /// </summary>
        internal int EndIndex => Index + Length;

        internal string Value { get; }
    }

    /// <summary>
    /// A match; group 0 is the whole match.
    /// </summary>
    internal sealed class PcreMatch : PcreGroup
    {
        internal PcreMatch(Match match) : base(match)
        {
            foreach (Group group in match.Groups)
                Groups.Add(new PcreGroup(group));
        }

        internal List<PcreGroup> Groups { get; } = new List<PcreGroup>();
    }
}
