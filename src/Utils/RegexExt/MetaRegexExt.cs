/*
 * Gives callers one regex object that sends every operation to one of two engines: a RegexExt2
 * built on System.Text.RegularExpressions, or a RegexExtPcre built on the PCRE library. The choice
 * is made on each call through PcreReady, and the pattern constructor makes the same test once to
 * decide which engine object to build. Both engines return MetaMatch objects and keep match state
 * themselves, so Matches or Match must run before CachedMatches or MatchText describe an input.
 * When the chosen engine object is null, the forwarding members fall back to an empty string,
 * false, an empty list, null or the unchanged input.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ZensaLix.Utils.RegexExt
{
    /// <summary>
    /// Abstraction layer for different actual regex classes
    /// </summary>
    internal sealed class MetaRegexExt
    {
        /// <summary>
        /// These static switches are shared by every instance. PcreReady needs this one and
        /// PcreInstalled, VcInstalled and PcreWorking all true. Because they are read on each call,
        /// changing one later redirects instances that were already built.
        /// </summary>
        internal static bool UsePcre = true;

        internal static bool PcreInstalled;
        internal static bool PcreWorking;
        internal static bool VcInstalled;
        /// <summary>
        /// The engines reset this to empty before they build or run a regex and store the exception
        /// message when that fails, so it only describes the most recent attempt.
        /// </summary>
        internal static string LastError;
        internal static string LastErrorNum;
        /// <summary>
        /// A constructor sets only one of regexExt and regexExtPcre; the other stays null.
        /// </summary>
        private readonly RegexExt2 regexExt;
        private readonly bool useWildcard;

        private RegexExtPcre regexExtPcre;

        private int offset = -1;
        private string name = string.Empty;

        /// <summary>
        /// This is worked out on every access, not stored, and a wildcard instance never goes to
        /// PCRE.
        /// </summary>
        bool PcreReady => UsePcre && PcreInstalled && VcInstalled && PcreWorking && !useWildcard;

        /// <summary>
        /// An engine-neutral match record; the same type serves as a whole match and as each entry
        /// of Groups, where entry zero is the whole match. Value is the text as matched, which is
        /// in byte-per-char encoded form when Ascii is set.
        /// </summary>
        internal class MetaMatch
        {
            internal List<MetaMatch> Groups;
            internal int Length;
            internal int Index;
            internal int EndIndex;
            internal bool Success;
            internal string Value;
            internal bool Ascii;
            private string decodedValue = string.Empty;
            private bool decoded;

            // Decoded value, cached after the first call
            internal string GetDecodedValue
            {
                get
                {
                    // Decoding happens at most once; later reads return the stored text even if
                    // Value has changed since.
                    if (!decoded)
                    {
                        decoded = true;
                        if (Ascii)
                        {
                            decodedValue = Strings.DecodeString(Value);
                        }
                        else
                        {
                            decodedValue = Value;
                        }
                    }

                    return decodedValue;
                }
            }
        }

        /// <summary>
        /// Receives each match during Replace and returns its replacement, which both engines
        /// append to the output as given, without decoding.
        /// </summary>
        internal delegate string MetaMatchEvaluator(MetaMatch match);

        /// <summary>
        /// Wildcard form: the pattern is a * and ? mask, and useWildcard keeps this instance on
        /// RegexExt2 whatever the static switches are set to.
        /// </summary>
        internal MetaRegexExt(string pattern, bool ignoreCase)
        {
            useWildcard = true;
            this.regexExt = new RegexExt2(pattern, ignoreCase);
        }

        /// <summary>
        /// Regex form: the engine object is chosen here from the switches as they are at
        /// construction time.
        /// </summary>
        internal MetaRegexExt(string pattern)
        {
            // Check for PCRE first

            if (PcreReady)
            {
                SetupPcre(pattern);
            }
            else
            {
                this.regexExt = new RegexExt2(pattern);
            }
        }


        #region Properties

        internal string Name { get => name; set => name = value; }
        internal int Offset { get => offset; set => offset = value; }

        internal string MatchText
        {
            get
            {
                if (!PcreReady)
                {
                    return regexExt == null ? string.Empty : regexExt.MatchText;
                }
                return PcreMatchText();
            }
        }

        internal bool ValidRegex
        {
            get
            {
                if (!PcreReady)
                {
                    // A RegexExt2 whose pattern failed to compile keeps a null Regex, which is how
                    // an invalid pattern shows here.
                    return regexExt != null && regexExt.Regex != null;
                }
                return PcreValidRegex();
            }
        }

        internal bool Global
        {
            get
            {
                if (!PcreReady)
                {
                    return regexExt != null && regexExt.Global;
                }
                return PcreGlobal();
            }
        }

        internal bool Strip
        {
            set
            {
                if (!PcreReady)
                {
                    if (regexExt != null)
                    {
                        regexExt.Strip = value;
                    }
                }
                else
                {
                    PcreStrip(value);
                }
            }
        }

        internal bool CaptureEmpty
        {
            get
            {
                if (!PcreReady)
                {
                    return regexExt != null && regexExt.CaptureEmpty;
                }
                return PcreCaptureEmpty();
            }
        }

        internal List<MetaMatch> CachedMatches
        {
            get
            {
                if (!PcreReady)
                {
                    return regexExt == null ? new List<MetaMatch>() : regexExt.CachedMatches;
                }
                return PcreCachedMatches();
            }
        }

        #endregion
        /// <summary>
        /// Converts standard wildcard * and ? matches to something
        /// that Regex classes can use
        /// </summary>
        /// <returns></returns>
        internal static Regex WildCard(string text, bool ignoreCase = true)
        {
            return WildCard(text, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        /// <summary>
        /// Example: "a?b*" becomes ^a.b.*$. After the anchors are added, &amp; followed by an
        /// escaped space becomes [^ ]+ and a space, and a final &amp; becomes [^ ]+$, so "&amp; *"
        /// gives ^[^ ]+\ .*$.
        /// </summary>
        internal static Regex WildCard(string text, RegexOptions regexOptions)
        {
            return new Regex(("^" + Regex.Escape(text)
                .Replace("\\*", ".*") + "$")
                .Replace("&\\ ", "[^ ]+\\ ")
                .Replace("&$", "[^ ]+$")
                .Replace("\\?", "."), regexOptions);
        }

        /// <summary>
        /// Drops a leading / and, if a later / is found that is neither the first remaining
        /// character nor preceded by a backslash, cuts from it to the end. So "/abc/gi" gives
        /// "abc", "/a\/" gives "a\/", and text without a leading / comes back as it was.
        /// </summary>
        internal static string StripSep(string regex)
        {
            if (regex.Length > 0 && regex[0] == '/')
            {
                regex = regex.Substring(1);
                int ldl;
                if ((ldl = regex.LastIndexOf('/')) > -1)
                {
                    if (ldl > 0)
                    {
                        if (regex[ldl - 1] != '\\')
                        {
                            int z = ldl + 1;
                            while (z < regex.Length)
                            {
                                z++;
                            }

                            regex = regex.Remove(ldl, z - ldl);
                        }
                    }
                }
            }

            return regex;
        }

        /// <summary>
        /// RegexExt2 builds a new list on every call, while RegexExtPcre clears and refills one
        /// list, so a list returned from the PCRE engine changes on the next call.
        /// </summary>
        internal List<MetaMatch> Matches(string input)
        {
            if (!PcreReady)
            {
                regexExt?.Matches(input);
            }
            else
            {
                PcreMatches(input);
            }

            return CachedMatches;
        }

        /// <summary>
        /// An invalid RegexExt2 pattern gives null here, while RegexExtPcre gives an unsuccessful
        /// MetaMatch instead.
        /// </summary>
        internal MetaMatch Match(string input)
        {
            if (!PcreReady)
            {
                return regexExt?.Match(input);
            }
            return PcreMatch(input);
        }

        internal bool IsMatch(string input)
        {
            if (!PcreReady)
            {
                return regexExt != null && regexExt.IsMatch(input);
            }
            return PcreIsMatch(input);
        }

        internal string DecodeString(string input)
        {
            if (!PcreReady)
            {
                return regexExt == null ? input : regexExt.DecodeString(input);
            }
            return PcreDecodeString(input);
        }

        /// <summary>
        /// Only RegexExtPcre reads useCache; true there means it reuses matches from an earlier
        /// Matches call on the same input.
        /// </summary>
        internal string Replace(string input, MetaMatchEvaluator matchEvaluator, bool useCache)
        {
            if (!PcreReady)
            {
                return regexExt == null ? string.Empty : regexExt.Replace(input, matchEvaluator, useCache);
            }
            return PcreReplace(input, matchEvaluator, useCache);
        }

        /// <summary>
        /// count caps the number of replacements; the other overload passes -1, which never counts
        /// down to zero and so replaces every match.
        /// </summary>
        internal string Replace(string input, MetaMatchEvaluator matchEvaluator, int count, bool useCache)
        {
            if (!PcreReady)
            {
                return regexExt == null ? string.Empty : regexExt.Replace(input, matchEvaluator, count, useCache);
            }
            return PcreReplace(input, matchEvaluator, count, useCache);
        }

        #region PCREWrapper

        /// <summary>
        /// RegexExtPcre only parses the pattern here, so a bad pattern is reported through
        /// ValidRegex only after the first match call.
        /// </summary>
        private void SetupPcre(string pattern)
        {
            regexExtPcre = new RegexExtPcre(pattern);
        }

        private void PcreMatches(string input)
        {
            regexExtPcre?.Matches(input);
        }

        private bool PcreCaptureEmpty()
        {
            return regexExtPcre != null && regexExtPcre.CaptureEmpty;
        }

        private bool PcreGlobal()
        {
            return regexExtPcre != null && regexExtPcre.Global;
        }

        private bool PcreValidRegex()
        {
            return regexExtPcre != null && regexExtPcre.ValidRegex;
        }

        private void PcreStrip(bool value)
        {
            if (regexExtPcre != null)
            {
                regexExtPcre.Strip = value;
            }
        }

        private List<MetaMatch> PcreCachedMatches()
        {
            return regexExtPcre == null ? new List<MetaMatch>() : regexExtPcre.CachedMatches;
        }

        private MetaMatch PcreMatch(string input)
        {
            return regexExtPcre?.Match(input);
        }

        private bool PcreIsMatch(string input)
        {
            return regexExtPcre != null && regexExtPcre.IsMatch(input);
        }

        private string PcreDecodeString(string input)
        {
            return regexExtPcre == null ? input : regexExtPcre.DecodeString(input);
        }

        private string PcreReplace(string input, MetaMatchEvaluator matchEvaluator, bool useCache)
        {
            return regexExtPcre == null ? string.Empty : regexExtPcre.Replace(input, matchEvaluator, useCache);
        }

        private string PcreReplace(string input, MetaMatchEvaluator matchEvaluator, int count, bool useCache)
        {
            return regexExtPcre == null ? string.Empty : regexExtPcre.Replace(input, matchEvaluator, count, 0, useCache);
        }

        private string PcreMatchText()
        {
            return regexExtPcre == null ? string.Empty : regexExtPcre.MatchText;
        }
        #endregion

    }
}
