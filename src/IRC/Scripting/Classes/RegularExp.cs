/*
 * Implements the script regex functions: matching (Regex), reading captured groups (Regml,
 * Regmlex) and substitution (Regsub, RegsubEx). Each call compiles its pattern into a MetaRegexExt
 * and caches its matches. A named call stores that object in RegexMatches, replacing any entry of
 * the same name. An unnamed call overwrites the single static MetaRegexExt slot, which later
 * unnamed Regml/Regmlex calls read. Substitution separates backslash escapes from their neighbours
 * with $+, evaluates identifiers for each match, and fills group values from a MatchVars table
 * built by BuildMatchVars; results are stored by issuing /set or /bset command text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZensaLix.Utils;
using System.Text;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting.Classes {
    static class RegularExp {
        /// <summary>
        /// Regex from the most recent unnamed Regex, Regsub or RegsubEx call. It stays null until
        /// one runs, and unnamed Regml/Regmlex lookups then find no matches.
        /// </summary>
        internal static MetaRegexExt MetaRegexExt;
        /// <summary>
        /// Named regexes, oldest first. AddMetaRegex trims the list to 50 by dropping index 0, and
        /// every caller here removes a same-named entry before adding, so a name added through them
        /// has one entry.
        /// </summary>
        internal static readonly List<MetaRegexExt> RegexMatches = new List<MetaRegexExt>();

        /// <summary>
        /// Linear scan testing each stored Name with Compare(name, true). GetMetaRegex and
        /// RemoveMetaRegex use the same test, so all three agree on which entry a name refers to.
        /// </summary>
        internal static bool ContainsMetaRegex(string name)
        {
            for (var i = 0; i < RegexMatches.Count; i++)
                if (RegexMatches[i].Name.Compare(name, true))
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the first entry whose name passes the test, or null. Regml and Regmlex call
        /// ContainsMetaRegex first, so they never dereference the null.
        /// </summary>
        internal static MetaRegexExt GetMetaRegex(string name)
        {
            for (var i = 0; i < RegexMatches.Count; i++)
                if (RegexMatches[i].Name.Compare(name, true))
                    return RegexMatches[i];
            return null;
        }

        /// <summary>
        /// Removes only the first matching entry and returns straight after, so the loop never runs
        /// on over a list that has just shifted.
        /// </summary>
        internal static void RemoveMetaRegex(string name)
        {
            for (var i = 0; i < RegexMatches.Count; i++)
                if (RegexMatches[i].Name.Compare(name, true))
                {
                    RegexMatches.Remove(RegexMatches[i]);
                    return;
                }
        }

        /// <summary>
        /// Overwrites the regex's own Name, then appends. Example: with 50 entries stored, adding
        /// one makes 51 and RemoveAt(0) evicts the oldest, leaving 50.
        /// </summary>
        internal static void AddMetaRegex(string name, MetaRegexExt metaRegexExt)
        {
            metaRegexExt.Name = name;
            RegexMatches.Add(metaRegexExt);
            if (RegexMatches.Count > 50)
                RegexMatches.RemoveAt(0);
        }

        /// <summary>
        /// Forms are (text, pattern), which uses the unnamed slot, and (name, text, pattern), which
        /// stores the regex under name. An invalid pattern returns "-14". Otherwise the result is
        /// "1"/"0" for whether anything matched, or the match count when the pattern is global.
        /// </summary>
        internal static string Regex(Script script, List<string> parameters)
        {
            // The pattern is always the last argument: index 2 in the named form, index 1
            // otherwise.
            var metaRegex = new MetaRegexExt(parameters.Count > 2 ? parameters[2] : parameters[1]);
            if (!metaRegex.ValidRegex)
                return "-14";
            if (parameters.Count > 2)
            {
                // The old entry is dropped before matching, so a later lookup by this name never
                // sees matches from an earlier call.
                RemoveMetaRegex(parameters[0]);
                metaRegex.Matches(parameters[1]);
                AddMetaRegex(parameters[0], metaRegex);
                if (!metaRegex.Global)
                    return metaRegex.CachedMatches.Count > 0 ? "1" : "0";
                return metaRegex.CachedMatches.Count.ToString();
            }
            // Unnamed form: the slot is replaced only after the second validity check passes, so a
            // failure leaves the previous unnamed regex in place.
            metaRegex.Matches(parameters[0]);
            if (!metaRegex.ValidRegex)
                return "-14";
            MetaRegexExt = metaRegex;
            if (!metaRegex.Global)
                return MetaRegexExt.CachedMatches.Count > 0 ? "1" : "0";
            return MetaRegexExt.CachedMatches.Count.ToString();
        }

        /// <summary>
        /// Returns the Nth qualifying captured group, counted across matches. Forms are (N) and (N,
        /// &amp;binvar) on the unnamed regex, plus (name, N) and (name, N, &amp;binvar). A
        /// non-empty property (.full, .group, .pos) returns metadata instead of group text.
        /// </summary>
        internal static string Regml(Script script, List<string> parameters, string property, int line)
        {
            // An empty first or second argument returns an empty string before any lookup.
            if (string.IsNullOrEmpty(parameters[0]) ||
                (parameters.Count > 1 && string.IsNullOrEmpty(parameters[1])))
                return string.Empty;
            
            List<MetaRegexExt.MetaMatch> metaMatches = null;
            var global = false;

            MetaRegexExt metaRegexExt = null;
            // A leading "default" is dropped when more arguments follow. Example: ("default", "2")
            // becomes ("2") and reads group 2 of the unnamed regex, while ("default") alone
            // becomes ("0") and returns the group count.
            if (parameters[0].Compare("default", true))
            {
                if (parameters.Count > 1)
                    parameters.RemoveAt(0);
                else
                    parameters[0] = "0";
            }

            var binvar = string.Empty;
            var num = parameters[0].ToInt(-1);
            switch (parameters.Count)
            {
                case 2:
                    // Two arguments start as (name, N). If the second is a &binary variable, the
                    // form is re-read as (N, &binvar) against the unnamed regex.
                    num = parameters[1].ToInt(-1);
                    if (parameters[1].StartsWith("&", StringComparison.Ordinal))
                    {
                        num = parameters[0].ToInt(-1);
                        binvar = parameters[1];
                        // With no unnamed regex yet, metaMatches stays null and the steps below
                        // return "0" or empty.
                        if (MetaRegexExt != null)
                        {
                            metaRegexExt = MetaRegexExt;
                            metaMatches = MetaRegexExt.CachedMatches;
                            global = MetaRegexExt.Global;
                        }
                    }
                    else
                    {
                        if (ContainsMetaRegex(parameters[0]))
                        {
                            metaRegexExt = GetMetaRegex(parameters[0]);
                            metaMatches = metaRegexExt.CachedMatches;
                            global = metaRegexExt.Global;
                        }
                    }
                    break;
                case 3:
                    // Three arguments are always (name, N, third). The third is kept as a target
                    // only when it begins with &.
                    num = parameters[1].ToInt(-1);
                    if (parameters[2].StartsWith("&", StringComparison.Ordinal))
                    {
                        binvar = parameters[2];
                    }
                    if (ContainsMetaRegex(parameters[0]))
                    {
                        metaRegexExt = GetMetaRegex(parameters[0]);
                        metaMatches = metaRegexExt.CachedMatches;
                        global = metaRegexExt.Global;
                    }
                    break;
                // One argument, or more than three, uses parameters[0] as N against the unnamed
                // regex.
                default:
                    if (MetaRegexExt != null)
                    {
                        metaRegexExt = MetaRegexExt;
                        metaMatches = MetaRegexExt.CachedMatches;
                        global = MetaRegexExt.Global;
                    }
                    break;
            }
            // A property asks for metadata rather than text, so no binary variable is written.
            if (!string.IsNullOrEmpty(property))
                binvar = string.Empty;
            // A negative N returns empty, including the -1 passed to ToInt as its fallback.
            if (num < 0)
                return string.Empty;
            // N = 0 returns how many groups qualify. A group counts when it succeeded, or always
            // when the regex has CaptureEmpty set. Group 0, the whole match, is never counted.
            if (num == 0)
            {
                if (metaMatches != null)
                {
                    var count = 0;
                    if (global)
                    {
                        foreach (var match in metaMatches)
                            for (var j = 1; j < match.Groups.Count; j++)
                                if (match.Groups[j].Success || metaRegexExt.CaptureEmpty)
                                    count++;
                        return count.ToString();
                    }
                    // Non-global: the loop returns during its first pass, so only the first
                    // match's groups are counted.
                    foreach (var match in metaMatches)
                    {
                        for (var j = 1; j < match.Groups.Count; j++)
                        {
                            if (match.Groups[j].Success || metaRegexExt.CaptureEmpty)
                                count++;
                        }
                        return count.ToString();
                    }
                }
                return "0";
            }
            // N > 0: walk the qualifying groups in order and stop at the Nth.
            if (metaRegexExt != null && metaMatches != null && metaMatches.Count > 0)
            {
                var count = 0;
                if (global)
                {
                    // In global mode i keeps rising across matches and counts every group,
                    // qualifying or not, so .group reports the running group position. Example:
                    // two matches with successful groups 1 and 2 each; N = 3 lands on match two,
                    // group 1, where count = 3 and i = 3.
                    var i = 0;
                    foreach (var match in metaMatches)
                    {
                        for (var j = 1; j < match.Groups.Count; j++)
                        {
                            i++;
                            if (match.Groups[j].Success || metaRegexExt.CaptureEmpty)
                            {
                                count++;
                                if (count == num)
                                {
                                    // Any property other than .full, .group and .pos falls to the
                                    // default and returns the group text, or the &binary result
                                    // when a target was given.
                                    switch (property)
                                    {
                                        case ".full":
                                            return match.Value;
                                        case ".group":
                                            return i.ToString();
                                        case ".pos":
                                            // Capture indexes are zero-based; .pos reports them
                                            // one-based.
                                            return (match.Groups[j].Index + 1).ToString();
                                        default:
                                            return GetRegmlValue(script, line, match.Groups[j].GetDecodedValue, binvar);
                                    }
                                }
                            }
                        }
                    }
                    // N exceeds the number of qualifying groups in all matches.
                    return string.Empty;
                }

                // Non-global: i restarts for the match, and the return after the inner loop ends
                // the scan after the first match, so an N beyond its groups gives empty.
                foreach (var match in metaMatches)
                {
                    var i = 0;
                    for (var j = 1; j < match.Groups.Count; j++)
                    {
                        i++;
                        if (match.Groups[j].Success || metaRegexExt.CaptureEmpty)
                        {
                            count++;
                            if (count == num)
                            {
                                switch (property)
                                {
                                    case ".full":
                                        return match.Value;
                                    case ".group":
                                        return i.ToString();
                                    case ".pos":
                                        return (match.Groups[j].Index + 1).ToString();
                                    default:
                                        return GetRegmlValue(script, line, match.Groups[j].GetDecodedValue,
                                            binvar);
                                }
                            }
                        }
                    }
                    return string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// When binvar begins with &amp;, stores text in that binary variable through a /bset -t
        /// command and returns the Count of its Bvalue, or "0" if no variable exists afterwards.
        /// Any other binvar returns text unchanged. The existing variable is removed first, so Bset
        /// starts without it. The command is split on spaces, so Bset receives the text as separate
        /// words.
        /// </summary>
        private static string GetRegmlValue(Script script, int line, string text, string binvar)
        {
            if (binvar.StartsWith("&", StringComparison.Ordinal))
            {
                if (script.BinaryVariables.ContainsKey(binvar))
                    script.BinaryVariables.Remove(binvar);
                text = "/bset -t " + binvar + " 1 " + text;
                BinaryFiles.Bset(text.Split(' '), script, line);
                return script.BinaryVariables.ContainsKey(binvar) ? script.BinaryVariables[binvar].Bvalue.Count.ToString() : "0";
            }
            return text;
        }

        /// <summary>
        /// Returns group M of match N, both one-based, unlike Regml, which counts groups across all
        /// matches. Forms: (name, N) reads group 1; (N, M) and (N, M, &amp;binvar) use the unnamed
        /// regex; (name, N, M) and (name, N, M, &amp;binvar) use a stored one. M = 0 returns the
        /// qualifying group count of match N, and N = 0 the match count.
        /// </summary>
        internal static string Regmlex(Script script, List<string> parameters, string property, int line)
        {
            List<MetaRegexExt.MetaMatch> metaMatches = null;
            var global = false;
            
            MetaRegexExt metaRegexExt = null;
            // n is the match number and rn the group number. rn keeps 1 for the (name, N) form. n
            // keeps 0 when no case below applies, so a single argument ends in the count branch
            // and returns "0".
            var n = 0;
            var rn = 1;
            string binvar = string.Empty;

            // "default" followed by more arguments becomes match number 1, so ("default", M) reads
            // group M of the first unnamed match.
            if (parameters[0].Compare("default", true) && parameters.Count > 1)
                parameters[0] = "1";

            switch (parameters.Count)
            {
                case 2:
                    // A non-numeric first argument is a regex name; a numeric one makes the form
                    // (N, M) on the unnamed regex.
                    if (!parameters[0].IsNumeric())
                    {
                        n = parameters[1].ToInt(0);
                        if (ContainsMetaRegex(parameters[0]))
                        {
                            metaRegexExt = GetMetaRegex(parameters[0]);
                            metaMatches = metaRegexExt.CachedMatches;
                            global = metaRegexExt.Global;
                        }
                    }
                    else
                    {
                        n = parameters[0].ToInt(0);
                        rn = parameters[1].ToInt(0);
                        if (MetaRegexExt != null)
                        {
                            metaRegexExt = MetaRegexExt;
                            metaMatches = MetaRegexExt.CachedMatches;
                            global = MetaRegexExt.Global;
                        }
                    }
                    break;
                case 3:
                {
                    n = parameters[1].ToInt(0);
                    rn = parameters[2].ToInt(0);
                    // A &binary third argument turns the form into (N, M, &binvar) on the unnamed
                    // regex, replacing the n and rn read just above.
                    if (parameters[2].StartsWith("&", StringComparison.Ordinal))
                    {
                        n = parameters[0].ToInt(0);
                        rn = parameters[1].ToInt(0);
                        binvar = parameters[2];
                        if (MetaRegexExt != null)
                        {
                            metaRegexExt = MetaRegexExt;
                            metaMatches = MetaRegexExt.CachedMatches;
                            global = MetaRegexExt.Global;
                        }
                    }
                    else
                    if (ContainsMetaRegex(parameters[0]))
                    {
                        metaRegexExt = GetMetaRegex(parameters[0]);
                        metaMatches = metaRegexExt.CachedMatches;
                        global = metaRegexExt.Global;
                    }
                    break;
                }
                case 4:
                {
                    n = parameters[1].ToInt(0);
                    rn = parameters[2].ToInt(0);
                    if (ContainsMetaRegex(parameters[0]))
                    {
                        metaRegexExt = GetMetaRegex(parameters[0]);
                        metaMatches = metaRegexExt.CachedMatches;
                        global = metaRegexExt.Global;
                    }
                    if (parameters[3].StartsWith("&", StringComparison.Ordinal))
                    {
                        binvar = parameters[3];
                    }
                    break;
                }
            }
            if (!string.IsNullOrEmpty(property))
                binvar = string.Empty;
            if (n < 0)
                return string.Empty;
            // N = 0: global mode counts matches whose Success is set, or all of them under
            // CaptureEmpty. Non-global returns "1" as soon as one match exists.
            if (n == 0)
            {
                if (metaMatches != null)
                {
                    var count = 0;
                    if (global)
                    {
                        foreach (var match in metaMatches)
                            if (match.Success || metaRegexExt.CaptureEmpty)
                                count++;
                        return count.ToString();
                    }
                    foreach (var match in metaMatches)
                    {
                        count++;
                        return count.ToString();
                    }
                }
                return "0";
            }
            // M = 0 returns the qualifying group count of match N, after n is made zero-based. A
            // non-global regex answers only for the first match. Example: global with N = 2 reads
            // metaMatches[1]; an N past the end returns "0".
            if (rn == 0)
            {
                n--;
                var count = 0;
                if (global || n == 0)
                    if (metaRegexExt != null && metaMatches != null && metaMatches.Count > 0)
                    {
                        if (n > -1 && n < metaMatches.Count)
                        {
                            var match = metaMatches[n];
                            for (var j = 1; j < match.Groups.Count; j++)
                                if (match.Groups[j].Success || metaRegexExt.CaptureEmpty)
                                    count++;
                        }
                            
                    }
                return count.ToString();
            }
            if (metaRegexExt != null && metaMatches != null && metaMatches.Count > 0)
            {
                var count = 0;
                var i = 0;
                // Global: count finds the Nth match, then i walks its groups to the Mth. i is the
                // raw group number, so a failed group at that position returns empty unless
                // CaptureEmpty is set; it never skips ahead.
                if (global)
                {
                    foreach (var match in metaMatches)
                    {
                        count++;
                        if (count == n)
                            for (var j = 1; j < match.Groups.Count; j++)
                            {
                                i++;
                                if (i == rn)
                                {
                                    if (!match.Groups[j].Success && !metaRegexExt.CaptureEmpty)
                                        return string.Empty;
                                    switch (property)
                                    {
                                        case ".group":
                                            return i.ToString();
                                        case ".pos":
                                            return (match.Groups[j].Index + 1).ToString();
                                        default:
                                            return GetRegmlValue(script, line, match.Groups[j].GetDecodedValue, binvar);
                                    }
                                }
                            }
                    }
                    return string.Empty;
                }
                // Non-global walk: a group that did not succeed returns empty whatever
                // CaptureEmpty says, and the return after the inner loop stops the scan at match
                // N.
                foreach (var match in metaMatches)
                {
                    count++;
                    if (count == n)
                    {
                        for (var j = 1; j < match.Groups.Count; j++)
                        {
                            i++;
                            if (i == rn)
                            {
                                if (!match.Groups[j].Success)
                                    return string.Empty;
                        
                                switch (property)
                                {
                                    case ".group":
                                        return i.ToString();
                                    case ".pos":
                                        return (match.Groups[j].Index + 1).ToString();
                                    default:
                                        return GetRegmlValue(script, line, match.Groups[j].GetDecodedValue, binvar);
                                }
                            }
                        }
                        return string.Empty;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces each match in text with an evaluated replacement, writes the result to a
        /// %variable or &amp;binary variable, and returns the number of replacements. Forms: (name,
        /// text, pattern, replacement, target) stores the regex under name; (text, pattern,
        /// replacement, target) uses the unnamed slot. A bad pattern returns "-14". A target that
        /// is not a %/&amp; name, or is a bare "&amp;", reports an error and returns empty.
        /// </summary>
        internal static string Regsub(Script script, int line, List<string> parameters)
        {
            if (parameters.Count > 4)
            {
                // && binds tighter than ||, so the test reads: (no % and no & prefix) or exactly
                // "&".
                if (!parameters[4].StartsWith("%", StringComparison.Ordinal) && 
                    !parameters[4].StartsWith("&", StringComparison.Ordinal) || 
                    parameters[4].Compare("&", false))
                {
                    Scripting.ShowScriptError(script, "$regsub: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
                    
                // Name, text and pattern are evaluated once here. The replacement is evaluated
                // separately inside the callback for every match.
                var tokens = MetaIdentifiers.ParseIdentifiers(parameters[0], false, false, null, 1, false);
                parameters[0] = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

                tokens = MetaIdentifiers.ParseIdentifiers(parameters[1], false, false, null, 1, false);
                parameters[1] = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

                tokens = MetaIdentifiers.ParseIdentifiers(parameters[2], false, false, null, 1, false);
                parameters[2] = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

                var name = parameters[0];
                // The old entry is removed before the validity check, so an invalid pattern still
                // clears an earlier regex of that name.
                RemoveMetaRegex(name);
                var matches = 0;
                var metaRegex = new MetaRegexExt(parameters[2]);
                if (!metaRegex.ValidRegex)
                    return "-14";
                // Matches fills CachedMatches, which the global callback and BuildMatchVars read,
                // so it must run before Replace.
                metaRegex.Matches(parameters[1]);
                AddMetaRegex(name, metaRegex);

                string result;
                if (metaRegex.Global)
                {
                    // For each match, ReplaceEscapeCodes separates every \N back-reference from
                    // its neighbours with $+, identifiers are evaluated, and RecurseReplace swaps
                    // the remaining \N for group values. matches also serves as the one-based
                    // match number that picks this match's slice of the group table.
                    result = metaRegex.Replace(parameters[1], match =>
                    {
                        matches++;

                        tokens = MetaIdentifiers.ParseIdentifiers(ReplaceEscapeCodes(parameters[3], true), false, false,
                            null, 1, false);
                        return RecurseReplace(MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false), true,
                            matches, metaRegex, metaRegex.CachedMatches, parameters[1],
                            BuildMatchVars(match, matches, metaRegex, metaRegex.CachedMatches));
                    }, true);
                }
                else
                {
                    // Non-global: the table holds only the current match's groups, at
                    // GroupStartAt[0], which RecurseReplace reaches while matches is 1.
                    result = metaRegex.Replace(parameters[1], match =>
                    {
                        matches++;
                        tokens = MetaIdentifiers.ParseIdentifiers(ReplaceEscapeCodes(parameters[3], true), false, false,
                            null, 1, false);
                        return RecurseReplace(MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false), true,
                            matches, metaRegex, null, parameters[1],
                            BuildMatchVars(match, matches, metaRegex, null));
                    }, 1, true);
                }

                // The result is written by building command text and splitting it on spaces. A
                // &target is removed first; a %target goes through UserVariables.Set with the
                // script's window.
                if (parameters[4].StartsWith("&", StringComparison.Ordinal))
                {
                    if (script.BinaryVariables.ContainsKey(parameters[4]))
                        script.BinaryVariables.Remove(parameters[4]);
                    result = "/bset -t " + parameters[4] + " 1 " + result;
                    BinaryFiles.Bset(result.Split(' '), script, line);
                }
                else
                {
                    result = "/set " + parameters[4] + " " + result;
                    UserVariables.Set(result.Split(' '), script.Window, script, line);
                }
                return matches.ToString();
            }
            // Four-argument form: the same checks and steps, with every index one lower and no
            // name.
            if (!parameters[3].StartsWith("%", StringComparison.Ordinal) && !parameters[3].StartsWith("&", StringComparison.Ordinal) || parameters[3].Compare("&", false))
            {
                Scripting.ShowScriptError(script, "$regsub: " + Language.InvalidParameters, line);
                return string.Empty;
            }
            
            var tokens2 = MetaIdentifiers.ParseIdentifiers(parameters[0], false, false, null, 1, false);
            parameters[0] = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens2, false);

            tokens2 = MetaIdentifiers.ParseIdentifiers(parameters[1], false, false, null, 1, false);
            parameters[1] = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens2, false);

            var matches2 = 0;
            // Here parameters[1] is the pattern and parameters[0] the text.
            var metaRegex2 = new MetaRegexExt(parameters[1]);
            if (!metaRegex2.ValidRegex)
                return "-14";
            metaRegex2.Matches(parameters[0]);
            // Stored in the unnamed slot before Replace, because the global callback below reads
            // MetaRegexExt rather than metaRegex2.
            MetaRegexExt = metaRegex2;

            string result2;
            if (metaRegex2.Global)
            {
                result2 = metaRegex2.Replace(parameters[0], match =>
                {
                    matches2++;
                    tokens2 = MetaIdentifiers.ParseIdentifiers(ReplaceEscapeCodes(parameters[2], true), false, false,
                        null, 1, false);
                        return RecurseReplace(MetaIdentifiers.ExecuteIdentifiers(script, line, tokens2, false), true,
                            matches2, MetaRegexExt, MetaRegexExt.CachedMatches, parameters[0],
                            BuildMatchVars(match, matches2, metaRegex2, metaRegex2.CachedMatches));
                }, true);
            }
            else
            {
                result2 = metaRegex2.Replace(parameters[0], match =>
                {
                    matches2++;
                    tokens2 = MetaIdentifiers.ParseIdentifiers(ReplaceEscapeCodes(parameters[2], true), false, false,
                        null, 1, false);
                    return RecurseReplace(MetaIdentifiers.ExecuteIdentifiers(script, line, tokens2, false), true,
                        matches2, metaRegex2, null, parameters[0],
                        BuildMatchVars(match, matches2, metaRegex2, null));
                }, 1, true);
            }

            if (parameters[3].StartsWith("&", StringComparison.Ordinal))
            {
                if (script.BinaryVariables.ContainsKey(parameters[3]))
                    script.BinaryVariables.Remove(parameters[3]);
                result2 = "/bset -t " + parameters[3] + " 1 " + result2;
                BinaryFiles.Bset(result2.Split(' '), script, line);
            }
            else
            {
                result2 = "/set " + parameters[3] + " " + result2;
                UserVariables.Set(result2.Split(' '), script.Window, script, line);
            }
            return matches2.ToString();
        }

        /// <summary>
        /// Like Regsub, but each escape in the replacement becomes a $k placeholder whose value is
        /// computed per match, and \n, \t, \a, \A and \@ are available besides \N. (text, pattern,
        /// replacement) and (name, text, pattern, replacement) return the new text. A fifth %/&amp;
        /// target stores the text there and returns the replacement count. An invalid pattern
        /// returns the input text unchanged.
        /// </summary>
        internal static string RegsubEx(Script script, int line, List<string> parameters)
        {
            if (parameters.Count > 3)
            {
                // Only a fifth argument is checked. It passes when it starts with %, or when it
                // starts with & and is longer than a bare "&".
                if (parameters.Count > 4 &&
                    !parameters[4].StartsWith("%", StringComparison.Ordinal))
                {
                    if (!parameters[4].StartsWith("&", StringComparison.Ordinal) ||
                        parameters[4].Compare("&", false))
                    {
                        Scripting.ShowScriptError(script, "$regsubex: " + Language.InvalidParameters, line);
                        return string.Empty;
                    }
                }

                var tokens = MetaIdentifiers.ParseIdentifiers(parameters[0], false, false, null, 1, false);
                parameters[0] = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

                tokens = MetaIdentifiers.ParseIdentifiers(parameters[1], false, false, null, 1, false);
                parameters[1] = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

                tokens = MetaIdentifiers.ParseIdentifiers(parameters[2], false, false, null, 1, false);
                parameters[2] = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

                var name = parameters[0];
                RemoveMetaRegex(name);
                var metaRegex = new MetaRegexExt(parameters[2]);
                if (!metaRegex.ValidRegex)
                    return parameters[1];
                metaRegex.Matches(parameters[1]);
                AddMetaRegex(name, metaRegex);
                // script.Message is borrowed to hold each match's placeholder values and is put
                // back after Replace.
                var org = script.Message;
                var matches = 0;

                string result;
                if (metaRegex.Global)
                {
                    // Global: the table is built once from all cached matches, and matchnum
                    // selects the current match's slice of it.
                    var matchVars = BuildMatchVars(null, 0, metaRegex, metaRegex.CachedMatches);
                    var matchnum = 0;
                    result = metaRegex.Replace(parameters[1], match =>
                    {
                        matches++;
                        matchnum++;
                        List<string> varTokens;
                        // output is the replacement with each escape swapped for $k, and varTokens
                        // holds the value for each k. script.Message is set to varTokens just
                        // before evaluation, pairing each $k with its value.
                        var output = ReplaceEscapeCodes(parameters[3], match, false, matchnum, metaRegex, metaRegex.CachedMatches, parameters[1], out varTokens, matchVars);
                        tokens = MetaIdentifiers.ParseIdentifiers(output, false, false, script, 1, true);
                        script.Message = varTokens.ToArray();
                        return MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);
                    }, true);
                }
                else
                {
                    result = metaRegex.Replace(parameters[1], match =>
                    {
                        matches++;
                        List<string> varTokens;
                        // Non-global: the table covers only this match, and matchnum is fixed at
                        // 1.
                        var output = ReplaceEscapeCodes(parameters[3], match, false, 1, metaRegex, null,
                            parameters[1], out varTokens, BuildMatchVars(match, matches, metaRegex, null));
                        tokens = MetaIdentifiers.ParseIdentifiers(output, false, false, null, 1, false);
                        script.Message = varTokens.ToArray();
                        return MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);
                    }, 1, true);
                }

                // Restores the caller's message tokens once every match is processed.
                script.Message = org;

                if (parameters.Count > 4)
                {
                    if (parameters[4].StartsWith("&", StringComparison.Ordinal))
                    {
                        if (script.BinaryVariables.ContainsKey(parameters[4]))
                            script.BinaryVariables.Remove(parameters[4]);
                        result = "/bset -t " + parameters[4] + " 1 " + result;
                        BinaryFiles.Bset(result.Split(' '), script, line);
                    }
                    else
                    {
                        result = "/set " + parameters[4] + " " + result;
                        UserVariables.Set(result.Split(' '), script.Window, script, line);
                    }
                    return matches.ToString();
                }
                // Four arguments and no target: the new text itself is the result.
                return result;
            }
            else
            {
                // Three-argument form (text, pattern, replacement): the regex goes to the unnamed
                // slot and the new text is returned.
                var tokens = MetaIdentifiers.ParseIdentifiers(parameters[0], false, false, null, 1, false);
                parameters[0] = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

                tokens = MetaIdentifiers.ParseIdentifiers(parameters[1], false, false, null, 1, false);
                parameters[1] = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

                var metaRegex = new MetaRegexExt(parameters[1]);
                if (!metaRegex.ValidRegex)
                    return parameters[0];
                metaRegex.Matches(parameters[0]);
                MetaRegexExt = metaRegex;
                var org = script.Message;

                string result;
                if (metaRegex.Global)
                {
                    
                    var matchnum = 0;
                    var matchVars = BuildMatchVars(null, 0, metaRegex, metaRegex.CachedMatches);
                    result = metaRegex.Replace(parameters[0], match =>
                    {
                        matchnum++;
                        List<string> varTokens;
                        var output = ReplaceEscapeCodes(parameters[2], match, false, matchnum, metaRegex, metaRegex.CachedMatches, parameters[0], out varTokens, matchVars);
                        tokens = MetaIdentifiers.ParseIdentifiers(output, false, false, null, 1, false);
                        script.Message = varTokens.ToArray();
                        return MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);
                    }, true);
                }
                else
                {
                    result = metaRegex.Replace(parameters[0], match =>
                    {
                        List<string> varTokens;
                        // BuildMatchVars does not read its match-number argument, so the 0 here
                        // has no effect. RecurseReplace gets matchnum 1 to reach GroupStartAt[0].
                        var output = ReplaceEscapeCodes(parameters[2], match, false, 1, metaRegex, null,
                            parameters[0], out varTokens, BuildMatchVars(match, 0, metaRegex, null));
                        tokens = MetaIdentifiers.ParseIdentifiers(output, false, false, null, 1, false);
                        script.Message = varTokens.ToArray();
                        return MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);
                    }, 1, true);
                }
                script.Message = org;

                return result;
            }
        }

        /// <summary>
        /// Prepares a Regsub replacement for identifier evaluation. Each \N back-reference stays in
        /// the text but is separated from adjacent characters by " $+ ", so it forms a word of its
        /// own. Example: "x\1y" becomes "x $+ \1 $+ y", while "(\1)" gets no joiners because '('
        /// and ')' already delimit it.
        /// </summary>
        private static string ReplaceEscapeCodes(string text, bool regsub)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\\')
                {
                    // In regsub mode a backslash next to another backslash is copied as is, so a
                    // doubled backslash reaches RecurseReplace intact and is collapsed there.
                    if (regsub)
                    {
                        if (i > 0)
                            if (text[i - 1] == '\\')
                            {
                                sb.Append(c);
                                continue;
                            }
                        if (i + 1 < text.Length)
                            if (text[i + 1] == '\\')
                            {
                                sb.Append(c);
                                continue;
                            }
                    }
                    var j = i + 1;
                    if (j >= text.Length)
                    {
                        sb.Append(c);
                        continue;
                    }
                    // Regsub handles only \digits; any other backslash is copied literally.
                    if (regsub)
                        if (!char.IsNumber(text[j]))
                        {
                            sb.Append(c);
                            continue;
                        }
                    // The non-regsub path also accepts the single letters t, A, a and n. Otherwise
                    // all following digits are consumed: "\12x" takes "\12".
                    if (!regsub && (text[j] == 't' || text[j] == 'A' || text[j] == 'a' || text[j] == 'n'))
                        j++;
                    else
                        while (j < text.Length && char.IsNumber(text[j]))
                            j++;
                    // No joiner is added when the text already ends in "$+ ". Example: "\1\2" gets
                    // one joiner between the two escapes, not two.
                    if (i > 0)
                        if (text[i - 1] != '(' && text[i - 1] != ',' && text[i - 1] != ' ')
                            if (!sb.ToString().EndsWith("$+ "))
                                sb.Append(" $+ ");
                    sb.Append(text.Substring(i, j - i));
                    if (j < text.Length)
                        if (text[j] != ')' && text[j] != ',' && text[j] != ' ')
                            sb.Append(" $+ ");
                    // Resume just after the escape; the loop's i++ lands on j.
                    i = j - 1;
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Expands escapes in text that has already been evaluated. \0 is orgText in regsub mode
        /// and the group count otherwise; \N is group N of match matchnum; a doubled backslash
        /// becomes one. In regsub mode other backslashes are dropped. Otherwise \@, \n, \a, \A and
        /// \t expand and any other backslash is kept. With no regex, text is returned untouched.
        /// </summary>
        private static string RecurseReplace(string text, bool regsub, int matchnum, MetaRegexExt metaRegexExt, 
            ICollection matchCollection, string orgText, MatchVars matchVars)
        {
            if (metaRegexExt == null)
                return text;
            var len = text.Length;
            var sb = new StringBuilder(len);
            for (var i = 0; i < len; i++)
            {
                var c = text[i];
                if (c == '\\')
                {
                    if (i + 1 < len && char.IsNumber(text[i + 1]))
                    {
                        var j = i + 1;
                        while (j < len && char.IsNumber(text[j]))
                            j++;
                        var str = text.Substring(i, j - i);
                        // \0 does not continue here. It falls through to the code below, where num
                        // is 0 and nothing more is appended.
                        if (Strings.Compare(str, "\\0", false))
                        {
                            if (regsub)
                                sb.Append(orgText);
                            else if (matchCollection != null)
                                sb.Append(matchVars.Groups.Count);
                            else
                                sb.Append(matchVars.Groups.Count);
                        }

                        // GroupStartAt[matchnum - 1] is where this match's groups begin in the
                        // flat Groups list. Example: with GroupStartAt = [0, 2], matchnum 2 and
                        // \2, the index is 2 + 1 = 3. An index outside the list appends nothing.
                        var num = str.Substring(1).ToInt(0);
                        if (num > 0)
                        {
                            var cim = matchnum - 1;
                            num--;
                            if (cim > -1 && matchVars.GroupStartAt.Count > 0 && cim < matchVars.GroupStartAt.Count)
                            {
                                var index = matchVars.GroupStartAt[cim] + num;
                                if (index > -1 && index < matchVars.Groups.Count)
                                    sb.Append(matchVars.Groups[index]);
                            }
                        }
                        i = j - 1;
                        continue;
                    }
                    if (i + 1 < len && text[i + 1] == '\\')
                    {
                        sb.Append(c);
                        i++;
                        continue;
                    }
                    // Regsub mode removes any backslash that does not start \digits or a doubled
                    // backslash.
                    if (regsub)
                        continue;
                    if (i + 1 < len && text[i + 1] == '@')
                    {
                        // \@ is the number of cached matches, or 1 when no collection was passed.
                        if (matchCollection != null)
                            sb.Append(matchCollection.Count);
                        else
                            sb.Append("1");
                        i++;
                        continue;
                    }
                    if (i + 1 < len && text[i + 1] == 'n')
                    {
                        sb.Append(matchnum.ToString());
                        i++;
                        continue;
                    }
                    if (i + 1 < len && text[i + 1] == 'a')
                    {
                        // \a is the table's A text with trailing whitespace trimmed; \A is AA
                        // unchanged.
                        sb.Append(matchVars.A.ToString().TrimEnd());
                        i++;
                        continue;
                    }
                    if (i + 1 < len && text[i + 1] == 'A')
                    {
                        sb.Append(matchVars.AA);
                        i++;
                        continue;
                    }
                    if (i + 1 < len && text[i + 1] == 't')
                    {
                        // \t is the first qualifying group of the current match, read at
                        // GroupStartAt[matchnum - 1].
                        var cim = matchnum - 1;
                        if (cim > -1 && matchVars.GroupStartAt.Count > 0 && cim < matchVars.GroupStartAt.Count)
                        {
                            var index = matchVars.GroupStartAt[cim];
                            if (index > -1 && index < matchVars.Groups.Count)
                                sb.Append(matchVars.Groups[index]);
                        }

                        i++;
                        continue;
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the lookup table that RecurseReplace reads. With a collection, every match adds
        /// its value to A (each followed by a space) and to AA (run together), its start offset to
        /// GroupStartAt, and its qualifying groups (succeeded, or any under CaptureEmpty) to
        /// Groups. Without one, only match is used, and A/AA hold its group values instead of the
        /// match value. Example: matches "ab" and "cd" with one group each give A "ab cd ", AA
        /// "abcd" and GroupStartAt [0, 1].
        /// </summary>
        private static MatchVars BuildMatchVars(MetaRegexExt.MetaMatch match, int matchnum, 
            MetaRegexExt metaRegexExt, ICollection matchCollection)
        {

            var matchVars = new MatchVars();

            var v = 0;
            if (matchCollection != null)
            {
                foreach (MetaRegexExt.MetaMatch match2 in matchCollection)
                {
                    matchVars.A.Append(match2.Value);
                    matchVars.A.Append(" ");
                    matchVars.AA.Append(match2.Value);
                    // Recorded before this match's groups are added, so it is the index of its
                    // first group.
                    matchVars.GroupStartAt.Add(matchVars.Groups.Count);
                    for (var j = 1; j < match2.Groups.Count; j++)
                    {
                        if (!match2.Groups[j].Success && !metaRegexExt.CaptureEmpty)
                            continue;
                        v++;
                        matchVars.Groups.Add(match2.Groups[j].GetDecodedValue);
                    }
                }
            }
            else
            {
                // Single match: its groups start at index 0, which RecurseReplace reaches with
                // matchnum 1.
                matchVars.GroupStartAt.Add(0);
                for (var j = 1; j < match.Groups.Count; j++)
                {
                    if (!match.Groups[j].Success && !metaRegexExt.CaptureEmpty)
                        continue;
                    v++;
                    // Each qualifying group is decoded once, and that value goes into A, AA and
                    // Groups.
                    var val = match.Groups[j].GetDecodedValue;
                    matchVars.A.Append(val);
                    matchVars.A.Append(" ");
                    matchVars.AA.Append(val);
                    matchVars.Groups.Add(val);
                }
            }
            return matchVars;
        }

        /// <summary>
        /// RegsubEx variant: instead of keeping each escape in the text, it writes a $k placeholder
        /// (k from 1) and adds the value from RecurseReplace to tokens at index k - 1. Joiners are
        /// added as in the other overload, and \@ is also accepted. Example: "\1-\n" for match 2
        /// becomes "$1 $+ - $+ $2", with tokens [group 1 of match 2, "2"].
        /// </summary>
        private static string ReplaceEscapeCodes(string text, MetaRegexExt.MetaMatch match, 
            bool regsub, int matchnum, MetaRegexExt metaRegexExt, ICollection matchCollection, 
            string orgText, out List<string> tokens, MatchVars matchVars)
        {
            tokens = new List<string>();
            var sb = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\\')
                {
                    if (regsub)
                    {
                        if (i > 0)
                            if (text[i - 1] == '\\')
                            {
                                sb.Append(c);
                                continue;
                            }
                        if (i + 1 < text.Length)
                            if (text[i + 1] == '\\')
                            {
                                sb.Append(c);
                                continue;
                            }
                    }
                    var j = i + 1;
                    if (j >= text.Length)
                    {
                        sb.Append(c);
                        continue;
                    }
                    if (regsub)
                        if (!char.IsNumber(text[j]))
                        {
                            sb.Append(c);
                            continue;
                        }
                    if (!regsub && (text[j] == 't' || text[j] == 'A' || text[j] == 'a' || text[j] == 'n' || text[j] == '@'))
                        j++;
                    else
                        while (j < text.Length && char.IsNumber(text[j]))
                            j++;
                    if (i > 0)
                        if (text[i - 1] != '(' && text[i - 1] != ',' && text[i - 1] != ' ')
                            if (!sb.ToString().EndsWith("$+ ", StringComparison.Ordinal))
                                sb.Append(" $+ ");
                    // The placeholder number is taken before the value is added, which keeps $k
                    // and tokens[k - 1] in step.
                    sb.Append("$" + (tokens.Count + 1));
                    tokens.Add(RecurseReplace(text.Substring(i, j - i), regsub, matchnum, metaRegexExt, matchCollection, orgText, matchVars));
                    if (j < text.Length)
                        if (text[j] != ')' && text[j] != ',' && text[j] != ' ')
                            sb.Append(" $+ ");
                    i = j - 1;
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
