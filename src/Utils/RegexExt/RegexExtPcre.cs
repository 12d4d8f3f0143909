/*
 * Prepares a PCRE-style pattern for the PCRE library, then matches and replaces with it and turns
 * the results into MetaMatch. The constructor only parses: it handles the m delimiter, color
 * escapes, UTF and UCP markers, the delimiter, option letters and byte encoding, and leaves
 * recursion and POSIX classes to PCRE. Each call hands the processed pattern and options to
 * PcreRegex, so a bad pattern only appears as an exception at call time, which sets LastError and
 * clears validRegex. Matches fills one reused list, and Replace builds its output from that list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PCRE;

namespace ZensaLix.Utils.RegexExt
{
    // New Meta regex PCRE
    internal sealed class RegexExtPcre
    {
        internal RegexExtPcre(string pattern)
        {
            // Kept only for error messages; the processed text is stored in varpattern at the end.
            varPattern = pattern;
            char delimiter = '/';
            // Check for 'm' as a delimiter
            if (pattern.Length > 1 && pattern.StartsWith("m", StringComparison.OrdinalIgnoreCase)
                && !char.IsLetterOrDigit(pattern[1]) && !char.IsWhiteSpace(pattern[1]) && pattern[1] != '\\'
                && pattern.IndexOf(pattern[1], 2) > 0)
            {
                // A pattern that starts with m or M followed by a sign that appears again takes
                // that sign as the delimiter, so "m#a/b#i" uses '#' while "match" stays as it is.
                delimiter = pattern[1];
                pattern = pattern.Substring(1);
            }

            // Color codes support
            pattern = pattern.Replace("\\cc", "\x03");
            pattern = pattern.Replace("\\co", "\x0F");
            pattern = pattern.Replace("\\cb", "\x02");

            // Decided before the markers are removed below. (*UCP) also adds the Unicode option,
            // while (*UTF) only turns encoding off.
            ascii = pattern.IndexOf("(*UTF8)", StringComparison.Ordinal) < 0
                    && pattern.IndexOf("(*UTF)", StringComparison.Ordinal) < 0;
            // (*UCP)
            if (pattern.IndexOf("(*UCP)", StringComparison.Ordinal) > -1)
            {
                options |= PcreOptions.Unicode;
            }

            pattern = pattern.Replace("(*UTF8)", string.Empty);
            pattern = pattern.Replace("(*UTF)", string.Empty);
            pattern = pattern.Replace("(*UCP)", string.Empty);

            // Delimiter:
            if (pattern.Length > 0 && pattern[0] == delimiter)
            {
                // Delim
                pattern = pattern.Substring(1);
                // /abc/gi leaves abc with global and IgnoreCase set; with no later delimiter, or
                // an escaped one, only the opening delimiter is removed.
                int ldl = pattern.LastIndexOf(delimiter);
                if (ldl > -1)
                {
                    // Options
                    if (ldl == 0 || pattern[ldl - 1] != '\\')
                    {
                        int i = ldl + 1;
                        for (; i < pattern.Length; i++)
                        {
                            // Unknown letters are skipped but removed with the suffix. Unlike
                            // RegexExt2, U maps straight to PCRE's Ungreedy option, and u also
                            // sets Unicode.
                            if (pattern[i] == 'g' || pattern[i] == 'G')
                            {
                                global = true;
                            }
                            else if (pattern[i] == 'i' || pattern[i] == 'I')
                            {
                                options |= PcreOptions.IgnoreCase;
                            }
                            else if (pattern[i] == 'S')
                            {
                                strip = true;
                            }
                            else if (pattern[i] == 's')
                            {
                                options |= PcreOptions.Singleline;
                            }
                            else if (pattern[i] == 'm' || pattern[i] == 'M' || pattern[i] == 'c' || pattern[i] == 'C')
                            {
                                options |= PcreOptions.MultiLine;
                            }
                            else if (pattern[i] == 'x' || pattern[i] == 'X')
                            {
                                options |= PcreOptions.IgnorePatternWhitespace;
                            }
                            else if (pattern[i] == 'U')
                            {
                                options |= PcreOptions.Ungreedy;
                            }
                            else if (pattern[i] == 'u')
                            {
                                options |= PcreOptions.Unicode;
                                ascii = false;
                            }
                            else if (pattern[i] == 'F')
                            {
                                captureEmpty = true;
                            }
                        }

                        pattern = pattern.Remove(ldl, i - ldl);
                    }
                }
            }

            // Encoded after parsing so the pattern has the same one-char-per-UTF-8-byte form as
            // the inputs from FormatString.
            if (ascii)
            {
                pattern = EncodeString(pattern);
            }

            varpattern = pattern;
        }


        // Stored vars

        // parsed Regex:
        private readonly bool global;
        private readonly bool ascii;
        /// <summary>
        /// varPattern is the caller's text, used in log messages; varpattern is the processed text
        /// passed to every PcreRegex call.
        /// </summary>
        private readonly string varPattern;

        readonly string varpattern;
        readonly PcreOptions options;
        private bool strip;
        private readonly bool captureEmpty;
        private string matchText = string.Empty;

        /// <summary>
        /// One list serves the object's whole lifetime, and Matches clears and refills it.
        /// </summary>
        private readonly List<MetaRegexExt.MetaMatch> cachedMatches = new List<MetaRegexExt.MetaMatch>();
        /// <summary>
        /// Starts true because nothing is compiled in advance; the first call that throws sets it
        /// false, and it is never set back.
        /// </summary>
        private bool validRegex = true;

        internal bool Global => global;
        internal bool ValidRegex => validRegex;
        internal bool Strip { set => strip = value; }
        internal bool CaptureEmpty => captureEmpty;
        internal List<MetaRegexExt.MetaMatch> CachedMatches => cachedMatches;
        internal string MatchText => matchText;

        /// <summary>
        /// Without the g option only the first match is kept. On an exception the list is emptied,
        /// LastError gets the message, the static RegularExp.MetaRegexExt is set to null and
        /// validRegex becomes false.
        /// </summary>
        internal void Matches(string input)
        {
            matchText = FormatString(input);

            cachedMatches.Clear();
            try
            {
                MetaRegexExt.LastError = string.Empty;

                foreach (PCRE.PcreMatch match in PCRE.PcreRegex.Matches(matchText, varpattern, options))
                {
                    cachedMatches.Add(ConvertMatch(match));
                    if (!global)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                cachedMatches.Clear();
                MetaRegexExt.LastError = ex.Message;
                ZensaLix.IRC.Scripting.Classes.RegularExp.MetaRegexExt = null;
                Tools.SDebug("Invalid regular expression " + varPattern + " (" + varpattern + ") (" + ex.Message + ")");
                // Stack trace
                Tools.SDebug(Environment.StackTrace);
                validRegex = false;
            }
        }

        /// <summary>
        /// Never returns null, because an exception gives an unsuccessful MetaMatch through
        /// ConvertMatch(null); cachedMatches is left untouched.
        /// </summary>
        internal MetaRegexExt.MetaMatch Match(string input)
        {
            matchText = FormatString(input);

            try
            {
                MetaRegexExt.LastError = string.Empty;
                return ConvertMatch(PCRE.PcreRegex.Match(matchText, varpattern, options));
            }
            catch (Exception ex)
            {
                MetaRegexExt.LastError = ex.Message;
                ZensaLix.IRC.Scripting.Classes.RegularExp.MetaRegexExt = null;
                Tools.SDebug("Invalid regular expression " + varPattern + " (" + varpattern + ") (" + ex.Message + ")");
                // Stack trace
                Tools.SDebug(Environment.StackTrace);
                validRegex = false;
                return ConvertMatch(null); // unsuccessful match
            }
        }

        /// <summary>
        /// Test if PCR regex code is installed
        /// </summary>
        /// <returns>True if PCR regex works on this machine</returns>
        internal static bool TestRegx()
        {
            // Matches an empty string against a PCRE conditional group; any exception means the
            // library cannot be used.
            try
            {
                PCRE.PcreRegex.Match(string.Empty, "(?(DEFINE))", PcreOptions.None);
            }
            catch (Exception ex)
            {
                Tools.SDebug("PCRE regex not available (" + ex.Message + ")");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Formatting failures and matching failures are caught apart, so the log shows which step
        /// failed. Either way validRegex becomes false, cachedMatches is emptied and the result is
        /// false.
        /// </summary>
        internal bool IsMatch(string input)
        {
            try
            {
                matchText = FormatString(input);
            }
            catch (Exception ex)
            {
                MetaRegexExt.LastError = ex.Message;
                ZensaLix.IRC.Scripting.Classes.RegularExp.MetaRegexExt = null;
                Tools.SDebug("Invalid regular expression input: " + varPattern + " (" + varpattern + ") (" + ex.Message + ")");
                Tools.SDebug("Regular expression input: " + input);
                // Stack trace
                Tools.SDebug(Environment.StackTrace);
                validRegex = false;
                cachedMatches.Clear();
                return false;
            }

            try
            {
                MetaRegexExt.LastError = string.Empty;
                return PCRE.PcreRegex.IsMatch(matchText, varpattern, options);
            }
            catch (Exception ex)
            {
                MetaRegexExt.LastError = ex.Message;
                ZensaLix.IRC.Scripting.Classes.RegularExp.MetaRegexExt = null;
                Tools.SDebug("Invalid regular expression: " + varPattern + " (" + varpattern + ") (" + ex.Message + ")");
                // Stack trace
                Tools.SDebug(Environment.StackTrace);
                validRegex = false;
                cachedMatches.Clear();
                return false;
            }
        }

        internal string Replace(string input, MetaRegexExt.MetaMatchEvaluator matchEvaluator, bool useCache)
        {
            return Replace(input, matchEvaluator, -1, 0, useCache);
        }

        /// <summary>
        /// A count of 0 returns the input without formatting or decoding. With useCache true, the
        /// positions come from an earlier Matches call, which must have used the same input and
        /// strip setting. Without g the list holds one match, so only the first occurrence is
        /// replaced.
        /// </summary>
        internal string Replace(string input, MetaRegexExt.MetaMatchEvaluator matchEvaluator, int count, int startat, bool useCache)
        {
            if (count == 0)
            {
                return input;
            }

            if (!useCache)
            {
                Matches(input);
            }

            matchText = FormatString(input);
            string buf = matchText;
            StringBuilder result = new StringBuilder((int)(buf.Length * 1.2));//capacity is increased a bit for the replacements that would be inserted

            int prev = 0;
            for (int index = 0; index < cachedMatches.Count; index++)
            {
                MetaRegexExt.MetaMatch match = cachedMatches[index];
                // Indexes refer to the encoded text, so each unmatched piece is cut from buf and
                // decoded, while the evaluator's result is appended as returned.
                result.Append(DecodeString(buf.Substring(prev, match.Index - prev)));// inserting unmatched part of the string
                //inserting the replacement
                result.Append(matchEvaluator(match));

                // The next piece starts at the end of this match; a match from 2 to 5 sets prev to
                // 5.
                prev = Math.Max(match.Index, match.EndIndex);
                if (--count == 0)
                {
                    break;
                }
            }

            // Everything after the last match used is decoded and appended, so with no matches the
            // output is the decoded formatted input.
            buf = buf.Substring(prev, buf.Length - prev);
            result.Append(DecodeString(buf));

            return result.ToString();
        }

        internal string DecodeString(string input)
        {
            if (ascii)
            {
                return Strings.DecodeString(input);
            }

            return input;
        }

        private string FormatString(string input)
        {
            input = strip ? Strings.StripAll(input) : input;
            // Encode the string into ascii if not specified, so the Regex class matches against unicode
            return EncodeString(input);
        }

        /// <summary>
        /// Same encoding as RegexExt2: ASCII text is unchanged, and é becomes two chars.
        /// </summary>
        private string EncodeString(string input)
        {
            if (ascii)
            {
                byte[] buf = Encoding.UTF8.GetBytes(input);
                StringBuilder sb = new StringBuilder();
                for (int index = 0; index < buf.Length; index++)
                {
                    sb.Append((char)buf[index]);
                }

                return sb.ToString();
            }

            return input;
        }

        /// <summary>
        /// Null gives an unsuccessful record with Value left null and no groups. A successful match
        /// copies its groups, entry zero being the whole match, while an unsuccessful one keeps an
        /// empty Groups list.
        /// </summary>
        private MetaRegexExt.MetaMatch ConvertMatch(PCRE.PcreMatch m)
        {
            if (m == null)
            {
                return new MetaRegexExt.MetaMatch()
                {
                    Success = false,
                    Groups = new List<MetaRegexExt.MetaMatch>(),
                    Ascii = ascii
                };
            }
            else
            {
                MetaRegexExt.MetaMatch newMatch = new MetaRegexExt.MetaMatch()
                {
                    Index = m.Index,
                    EndIndex = m.EndIndex,
                    Length = m.Length,
                    Success = m.Success,
                    Value = m.Value,
                    Groups = new List<MetaRegexExt.MetaMatch>(),
                    Ascii = ascii
                };

                // We don't want to get partial matches
                if (newMatch.Success)
                {
                    for (int i = 0; i < m.Groups.Count; i++)
                    {
                        PcreGroup group = m.Groups[i];

                        MetaRegexExt.MetaMatch newGroup = new MetaRegexExt.MetaMatch()
                        {
                            Index = group.Index,
                            Length = group.Length,
                            Success = group.Success,
                            Value = group.Value,
                            Groups = new List<MetaRegexExt.MetaMatch>(),
                            Ascii = ascii
                        };

                        newMatch.Groups.Add(newGroup);
                    }
                }

                return newMatch;
            }
        }
    }
}
