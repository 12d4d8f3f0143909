/*
 * Turns a PCRE-style pattern, with optional delimiters, trailing option letters and some
 * constructs that .NET lacks, into a System.Text.RegularExpressions Regex, then matches and
 * replaces with it. The constructor rewrites the text in a fixed order: m delimiter, quantifier
 * and recursion substitutions, POSIX classes, color codes, \x{...} escapes, delimiter and options,
 * a character pass for ungreedy mode, \Q...\E and short hex escapes, and finally byte encoding.
 * Unless UTF is requested, both the pattern and every input become one char per UTF-8 byte, so
 * result indexes count bytes and returned text goes through DecodeString. Each match call stores
 * its formatted input in matchText.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace ZensaLix.Utils.RegexExt
{
    /// <summary>
    /// Common Regex with extended parameters that can be globalized and such
    /// </summary>
    internal sealed class RegexExt2
    {
        /// <summary>
        /// Set by the g option and reported through Global; Matches in this class still collects
        /// every match.
        /// </summary>
        private readonly bool global;
        /// <summary>
        /// True unless the pattern holds (*UTF8) or (*UTF) or has the u option; it controls both
        /// pattern and input encoding.
        /// </summary>
        private readonly bool ascii;
        private bool strip;
        private bool captureEmpty;
        /// <summary>
        /// Null when the final pattern does not compile; every match method then gives its empty
        /// result.
        /// </summary>
        private Regex regex;
        /// <summary>
        /// Holds the last input after FormatString, so it is stripped and encoded, not the caller's
        /// text.
        /// </summary>
        private string matchText = string.Empty;
        private List<MetaRegexExt.MetaMatch> cachedMatches;

        #region Constructor

        /// <summary>
        /// Builds the regex from a * and ? mask; ascii stays false here, so inputs are matched
        /// without encoding.
        /// </summary>
        internal RegexExt2(string pattern, bool ignoreCase)
        {
            Wildcard(pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        /// <summary>
        /// Handles patterns such as /abc/gi or m#abc#i. Unlike the PCRE engine, this one emulates
        /// ungreedy mode and recursion by rewriting the text.
        /// </summary>
        internal RegexExt2(string pattern)
        {
            char delimiter = '/';

            // Check for 'm' as a delimiter
            if (pattern.Length > 1 && pattern.StartsWith("m", StringComparison.OrdinalIgnoreCase)
                && !char.IsLetterOrDigit(pattern[1]) && !char.IsWhiteSpace(pattern[1]) && pattern[1] != '\\'
                && pattern.IndexOf(pattern[1], 2) > 0)
            {
                // Only the m is dropped; the delimiter stays first, so the delimiter step below
                // removes it and reads the letters after its last occurrence.
                delimiter = pattern[1];
                pattern = pattern.Substring(1);
            }

            // The text as it is after the m is removed, kept only for the error message.
            string cleanPattern = pattern;
            bool ungreedy = false;
            RegexOptions options = RegexOptions.None;

            options |= RegexOptions.CultureInvariant;

            // This must be decided here, before the (*UTF) markers are removed further down.
            ascii = pattern.IndexOf("(*UTF8)", StringComparison.Ordinal) < 0
                    && pattern.IndexOf("(*UTF)", StringComparison.Ordinal) < 0;

            // A possessive ++ becomes a plain greedy +.
            pattern = pattern.Replace("++", "+");

            // Meta support

            pattern = pattern.Replace("(?R)", ".*");
            // .NET does not support recursion or subroutine calls, so these are replaced by .*,
            // and such patterns match more loosely.
            pattern = pattern.Replace("(?2)", ".*");
            pattern = pattern.Replace("(?1)", ".*");

            // POSIX character classes

            pattern = pattern.Replace("[:alnum:]", "a-zA-Z0-9"); //    Alphanumeric characters    = [a-zA-Z0-9]
            // Each POSIX name is replaced by a bare range inside its surrounding brackets, so
            // [[:alpha:]_] becomes [a-zA-Z_].
            pattern = pattern.Replace("[:alpha:]", "a-zA-Z"); //      Alphabetic characters      = [a-zA-Z]
            pattern = pattern.Replace("[:ascii:]", "\x00-\x7F"); //      0-127 ASCII characters     = [\x00-\x7F]
            pattern = pattern.Replace("[:blank:]", "\\s\\t"); //      Space and TAB characters   = [\s\t]
            pattern = pattern.Replace("[:cntrl:]", "\x00-\x1F\x7F"); //      Control characters         = [\x00-\x1F\x7F]
            pattern = pattern.Replace("[:digit:]", "0-9"); //      Numeric character          = [0-9]
            pattern = pattern.Replace("[:graph:]", "!-~"); //      Printable characters       = [!-~]
            pattern = pattern.Replace("[:lower:]", "a-z"); //      Lower case letters         = [a-z]
            pattern = pattern.Replace("[:print:]", " -~"); //      Printable characters      = [ -~]
            pattern = pattern.Replace("[:punct:]", @"!""#$%&'()*+,\-./:;<=>?@[\\\]^_`{|}~"); //      Punctuation characters     = [!"#$%&'()*+,\-./:;<=>?@[\\\]^_`{|}~]
            pattern = pattern.Replace("[:space:]", "\\s\\t\\r\\n\\v\\f"); //      Space, TAB, NL, CR, VT, FF = [\s\t\r\n\v\f]
            pattern = pattern.Replace("[:upper:]", "A-Z"); //      Upper case letters         = [A-Z]
            pattern = pattern.Replace("[:word:]", "A-Za-z0-9_"); //      Word characters            = [A-Za-z0-9_]
            pattern = pattern.Replace("[:xdigit:]", "A-Fa-f0-9"); //      Hexadecimal characters     = [A-Fa-f0-9]
            // The markers are removed only after ascii has been decided from them.
            pattern = pattern.Replace("(*UTF8)", string.Empty);
            pattern = pattern.Replace("(*UTF)", string.Empty);
            pattern = pattern.Replace("(*UCP)", string.Empty);

            // Color codes support
            pattern = pattern.Replace("\\cc", "\x03");
            pattern = pattern.Replace("\\co", "\x0F");
            pattern = pattern.Replace("\\cb", "\x02");

            const string hexRepl = @"\\x\{([A-Fa-f0-9]{1,4})\}";
            Regex regMatch = new Regex(hexRepl);
            pattern = regMatch.Replace(pattern, match =>
            {
                string hex = match.Groups.Count > 0 ? match.Groups[1].Value : string.Empty;
                while (hex.Length < 4)
                {
                    hex = '0' + hex;
                }
                return @"\u" + hex;
            });

            // Delimiter:
            if (pattern.Length > 0 && pattern[0] == delimiter)
            {
                // Delim
                pattern = pattern.Substring(1);
                // The last delimiter ends the pattern and the letters after it are options;
                // /abc/gi leaves abc with global and IgnoreCase set.
                int ldl = pattern.LastIndexOf(delimiter);
                // With no closing delimiter, or an escaped one as in /a\/, only the opening
                // delimiter is removed.
                if (ldl > -1)
                {
                    // Options
                    if (ldl == 0 || pattern[ldl - 1] != '\\')
                    {
                        int i = ldl + 1;
                        for (; i < pattern.Length; i++)
                        {
                            // Unknown letters are skipped but still removed with the suffix. S and
                            // s, and U and u, mean different things, while the other letters
                            // accept either case.
                            if (pattern[i] == 'g' || pattern[i] == 'G')
                            {
                                global = true;
                            }
                            else if (pattern[i] == 'i' || pattern[i] == 'I')
                            {
                                options |= RegexOptions.IgnoreCase;
                            }
                            else if (pattern[i] == 'S')
                            {
                                strip = true;
                            }
                            else if (pattern[i] == 's')
                            {
                                options |= RegexOptions.Singleline;
                            }
                            else if (pattern[i] == 'm' || pattern[i] == 'M' || pattern[i] == 'c' || pattern[i] == 'C')
                            {
                                options |= RegexOptions.Multiline;
                            }
                            else if (pattern[i] == 'x' || pattern[i] == 'X')
                            {
                                options |= RegexOptions.IgnorePatternWhitespace;
                            }
                            else if (pattern[i] == 'U')
                            {
                                // .NET has no such option, so U is carried out by flipping
                                // quantifiers in the character pass below.
                                ungreedy = true;
                            }
                            else if (pattern[i] == 'u')
                            {
                                // u turns encoding off even when there is no (*UTF) marker.
                                ascii = false;
                            }
                            else if (pattern[i] == 'F')
                            {
                                captureEmpty = true;
                            }
                        }

                        // Removes the delimiter and all the letters after it; i equals
                        // pattern.Length at this point.
                        pattern = pattern.Remove(ldl, i - ldl);
                    }
                }
            }

            if (pattern.Length > 0)
            {
                char prevChar;
                char nextChar;
                bool isEscaped = false;
                StringBuilder cleanerPattern = new StringBuilder();
                // In one left-to-right pass, the cases either consume characters and continue, or
                // break and let the character reach the append at the end of the loop.
                for (int i = 0; i < pattern.Length; i++)
                {
                    switch (pattern[i])
                    {
                        case '+':
                            if (!isEscaped)
                            {
                                // Laziness is inverted: a+ becomes a+?, and a+? becomes a+ by
                                // skipping the ?.
                                if (ungreedy)
                                {
                                    cleanerPattern.Append(pattern[i]);
                                    if (i + 1 < pattern.Length && pattern[i + 1] == '?')
                                    {
                                        i++;
                                        continue;
                                    }
                                    cleanerPattern.Append('?');
                                    continue;
                                }
                            }
                            break;
                        case '*':
                            if (!isEscaped)
                            {
                                if (ungreedy)
                                {
                                    cleanerPattern.Append(pattern[i]);

                                    // For *+ only the * is written here, and the + is left to the
                                    // + case on the next pass; * and *? are flipped the same way
                                    // as +.
                                    if (i + 1 < pattern.Length && pattern[i + 1] == '+')
                                    {
                                        continue;
                                    }
                                    else if (i + 1 < pattern.Length && pattern[i + 1] == '?')
                                    {
                                        i++;
                                        continue;
                                    }
                                    cleanerPattern.Append('?');
                                    continue;
                                }
                            }
                            break;
                        case '\\':
                            if (!isEscaped)
                            {
                                // \Q starts literal mode; both characters are skipped, and later
                                // characters are escaped until \E.
                                nextChar = i + 1 < pattern.Length ? pattern[i + 1] : '\0';
                                // BEGIN ESCAPE
                                if (nextChar == 'Q' || nextChar == 'q')
                                {
                                    i++;
                                    isEscaped = true;
                                    continue;
                                }

                                // Convert hex pairs
                                prevChar = i == 0 ? '\0' : pattern[i - 1];
                                nextChar = i + 1 < pattern.Length ? pattern[i + 1] : '\0';
                                // A one-digit \x escape is padded: \x4z becomes \x04z, while \x41
                                // is left as it is. The digits are appended by later passes of the
                                // loop.
                                if (prevChar != '\\' && nextChar == 'x')
                                {
                                    i++;
                                    cleanerPattern.Append(@"\x");

                                    nextChar = i + 1 < pattern.Length ? pattern[i + 1] : '\0';
                                    if (Num.IsHexDigit(nextChar))
                                    {
                                        char nextNextChar = i + 2 < pattern.Length ? pattern[i + 2] : '\0';
                                        if (!Num.IsHexDigit(nextNextChar))
                                        {
                                            cleanerPattern.Append('0');
                                        }
                                    }
                                    continue;
                                }
                            }
                            else
                            {
                                // END ESCAPE:
                                nextChar = i + 1 < pattern.Length ? pattern[i + 1] : '\0';
                                // \E ends literal mode and both characters are dropped.
                                if (nextChar == 'E' || nextChar == 'e')
                                {
                                    i++;
                                    isEscaped = false;
                                    continue;
                                }
                            }
                            break;
                    }

                    // In literal mode every character except letters, digits and _ gets a
                    // backslash, so \Qa.b\E becomes a\.b.
                    if (isEscaped)
                    {
                        // We need to escape special chars when under escape mode only:
                        if (!char.IsLetterOrDigit(pattern[i]) && pattern[i] != '_')
                        {
                            cleanerPattern.Append(@"\");
                        }
                    }

                    cleanerPattern.Append(pattern[i]);
                }

                pattern = cleanerPattern.ToString();
            }

            // Encoding after all rewriting puts the pattern in the same byte-per-char form that
            // FormatString gives the inputs.
            if (ascii)
            {
                pattern = EncodeString(pattern);
            }

            try
            {
                // Cleared before compiling, so after construction it holds this pattern's error or
                // nothing.
                MetaRegexExt.LastError = string.Empty;
                regex = new Regex(pattern, options);
            }
            catch (Exception ex)
            {
                MetaRegexExt.LastError = ex.Message;
                Tools.SDebug("Invalid regular expression " + cleanPattern + " (" + pattern + ")");
                // Stack trace
                Tools.SDebug(Environment.StackTrace);
                // A null regex is what ValidRegex reports and what makes the match methods return
                // empty results.
                regex = null;
            }
        }
        #endregion

        #region Properties

        internal string MatchText => matchText;

        internal Regex Regex => regex;

        internal bool Global => global;

        internal bool Strip { set => strip = value; }

        internal bool CaptureEmpty => captureEmpty;

        internal List<MetaRegexExt.MetaMatch> CachedMatches => cachedMatches;

        /// <summary>
        /// Converts standard wildcard * and ? matches to something
        /// that Regex classes can use
        /// </summary>
        /// <returns></returns>
        internal static Regex WildCard(string text, bool ignoreCase)
        {
            return ignoreCase ? WildCard(text, RegexOptions.IgnoreCase) : WildCard(text, RegexOptions.None);
        }

        internal static Regex WildCard(string text, RegexOptions regexOptions)
        {
            return new Regex(("^" + Regex.Escape(text)
                .Replace("\\*", ".*") + "$")
                .Replace("&\\ ", "[^ ]+\\ ")
                .Replace("&$", "[^ ]+$")
                .Replace("\\?", "."), regexOptions);
        }
        #endregion

        /// <summary>
        /// Rebuilds cachedMatches with all matches in the formatted input; an invalid regex gives
        /// an empty list.
        /// </summary>
        internal void Matches(string input)
        {
            matchText = FormatString(input);

            cachedMatches = new List<MetaRegexExt.MetaMatch>();
            if (regex != null)
            {
                foreach (Match match in regex.Matches(matchText))
                {
                    cachedMatches.Add(ConvertMatch(match));
                }
            }
        }

        /// <summary>
        /// Returns null only for an invalid regex; a failed match gives a MetaMatch with Success
        /// false.
        /// </summary>
        internal MetaRegexExt.MetaMatch Match(string input)
        {
            matchText = FormatString(input);

            return regex == null ? null : ConvertMatch(regex.Match(matchText));
        }

        internal bool IsMatch(string input)
        {
            matchText = FormatString(input);

            return regex != null && regex.IsMatch(matchText);
        }

        /// <summary>
        /// In ascii mode text goes through Strings.DecodeString before it is returned to callers;
        /// otherwise it comes back unchanged.
        /// </summary>
        internal string DecodeString(string input)
        {
            if (ascii)
            {
                return Strings.DecodeString(input);
            }

            return input;
        }

        /// <summary>
        /// The input is formatted once and the formatted text is passed on, so the private overload
        /// must not format it again. A right-to-left regex starts searching from the end.
        /// </summary>
        internal string Replace(string input, MetaRegexExt.MetaMatchEvaluator matchEvaluator, bool useCache)
        {
            matchText = FormatString(input);
            return Replace(matchText, matchEvaluator, -1, regex != null && regex.RightToLeft ? matchText.Length : 0, useCache);
        }

        internal string Replace(string input, MetaRegexExt.MetaMatchEvaluator matchEvaluator, int count, bool useCache)
        {
            matchText = FormatString(input);
            return Replace(matchText, matchEvaluator, count, regex != null && regex.RightToLeft ? matchText.Length : 0, useCache);
        }

        /// <summary>
        /// Joins decoded unmatched pieces with the evaluator's results as returned. count -1 never
        /// reaches zero, while a positive count stops after that many matches. With no regex, a
        /// zero count or no match, the decoded input is returned.
        /// </summary>
        private string Replace(string input, MetaRegexExt.MetaMatchEvaluator matchEvaluator, int count, int startat, bool useCache)
        {
            if (count == 0 || regex == null)
            {
                return DecodeString(input);
            }

            Match match = regex.Match(input, startat);

            if (!match.Success)
            {
                return DecodeString(input);
            }

            StringBuilder result;
            if (!regex.RightToLeft)
            {
                result = new StringBuilder();
                int pos = 0;

                do
                {
                    // Example: input abcabc with regex b gives a, a replacement, ca, a
                    // replacement, then the tail c.
                    if (match.Index != pos)
                    {
                        // copy the unmatched stuff
                        result.Append(DecodeString(input.Substring(pos, match.Index - pos)));
                    }

                    pos = match.Index + match.Length;

                    // Called for each match

                    result.Append(matchEvaluator(ConvertMatch(match)));

                    if (--count == 0)
                    {
                        break;
                    }

                    match = match.NextMatch();
                } while (match.Success);

                if (pos < input.Length)
                {
                    result.Append(DecodeString(input.Substring(pos, input.Length - pos)));
                }
            }
            else
            {
                // Right-to-left matches come from the end backwards, so pieces are collected in
                // reverse and appended backwards after the leading unmatched text.
                ArrayList pieces = new ArrayList();
                int pos = input.Length;

                do
                {
                    // This is the gap between the end of this match and the start of the later
                    // match handled just before it.
                    if (match.Index + match.Length != pos)
                    {
                        pieces.Add(DecodeString(input.Substring(match.Index + match.Length, pos - match.Index - match.Length)));
                    }

                    pos = match.Index;
                    pieces.Add(matchEvaluator(ConvertMatch(match))); // Called for each match
                    if (--count == 0)
                    {
                        break;
                    }

                    match = match.NextMatch();
                } while (match.Success);

                result = new StringBuilder();

                if (pos > 0)
                {
                    result.Append(DecodeString(input.Substring(0, pos)));
                }

                for (int i = pieces.Count - 1; i >= 0; i--)
                {
                    result.Append((string)pieces[i]);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Replaces the current regex with a wildcard regex, built the same way as WildCard.
        /// </summary>
        internal void Wildcard(string regex, RegexOptions regexOptions)
        {
            string newregex = "^" + Regex.Escape(regex).Replace("\\*", ".*") + "$";
            newregex = newregex.Replace("&\\ ", "[^ ]+\\ ");
            newregex = newregex.Replace("&$", "[^ ]+$");
            newregex = newregex.Replace("\\?", ".");
            this.regex = new Regex(newregex, regexOptions);
        }

        /// <summary>
        /// Applies strip first when it was set by S or the Strip setter, then byte encoding; every
        /// match and replace path goes through here.
        /// </summary>
        private string FormatString(string input)
        {
            input = strip ? Strings.StripAll(input) : input;
            // Encode the string into ascii if not specified, so the Regex class matches against unicode
            return EncodeString(input);
        }

        /// <summary>
        /// Each UTF-8 byte becomes one char from 0 to 255, so é becomes two chars and ASCII text is
        /// unchanged.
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
        /// Copies index, length, success and value for the match and each group; the group entries
        /// get empty Groups lists of their own.
        /// </summary>
        private MetaRegexExt.MetaMatch ConvertMatch(Match m)
        {
            if (m == null)
            {
                return null;
            }

            MetaRegexExt.MetaMatch newMatch = new MetaRegexExt.MetaMatch()
            {
                Index = m.Index,
                Length = m.Length,
                Success = m.Success,
                Value = m.Value,
                Groups = new List<MetaRegexExt.MetaMatch>(),
                Ascii = ascii
            };

            for (int i = 0; i < m.Groups.Count; i++)
            {
                MetaRegexExt.MetaMatch newGroup = new MetaRegexExt.MetaMatch()
                {
                    Index = m.Groups[i].Index,
                    Length = m.Groups[i].Length,
                    Success = m.Groups[i].Success,
                    Value = m.Groups[i].Value,
                    Groups = new List<MetaRegexExt.MetaMatch>(),
                    Ascii = ascii
                };
                newMatch.Groups.Add(newGroup);
            }
            return newMatch;
        }
    }
}
