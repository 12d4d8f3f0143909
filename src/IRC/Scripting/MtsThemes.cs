/*
 * Builds a theme script from an ini file and writes it beside the file as ThemeCache.ini, and also
 * copies theme colour entries into a caller's colour table. Parse reads the mts section, lets an
 * optional named theme section override it, and converts the prefix and parentext values with
 * ReplaceTag. It then calls one Build method per recognised key; each appends an event handler or
 * alias to one shared StringBuilder, in a fixed order. Theme lines are converted by ReplaceTag and
 * CheckTag, which swap the tag names from Tags for %:: variables; the generated handlers set these
 * variables before their echo line and unset them afterwards. ParseRgbColors and ParseColors fill
 * or remap entries of a caller's dictionary, and RemoveCache unloads any loaded script whose name
 * ends in ThemeCache.ini.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using ZensaLix.Utils;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting.Classes;

namespace ZensaLix.IRC.Scripting {
    /// <summary>
    /// Holds no fields. Each member works only on its arguments, on the files it reads or writes,
    /// and on script engine state reached through Scripting, so calls share nothing between them.
    /// </summary>
    internal static class MtsThemes {
        #region Theme Tags

        /// <summary>
        /// Returns a new case-insensitive map from each theme tag to the text ReplaceTag puts in
        /// its place. Each call builds a fresh instance, so a caller may change its copy without
        /// affecting anyone else. Most tags map to a %:: variable, which only shows something
        /// inside a generated handler that sets that variable; for example &lt;cmode&gt; needs a
        /// handler that sets %::cmode. Both &lt;idle&gt; and &lt;idletime&gt; map to %::idletime,
        /// and &lt;lt&gt; and &lt;gt&gt; produce literal &lt; and &gt; characters.
        /// </summary>
        internal static Dictionary<string, string> Tags() {
            // The OrdinalIgnoreCase comparer makes lookups by key case-insensitive. ReplaceTag,
            // however, only indexes with the exact key spelling that CheckTag returns, so whether
            // a tag is found in theme text depends on the comparison inside CheckTag.
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                {"<cmode>", "%::cmode"},
                {"<modes>", "%::modes"},
                {"<me>", "%::me"},
                {"<nick>", "%::nick"},
                {"<cnick>", "%::cnick"},
                {"<text>", "%::text"},
                {"<ctcp>", "%::ctcp"},
                {"<chan>", "%::chan"},
                {"<knick>", "%::knick"},
                {"<newnick>", "%::newnick"},
                {"<target>", "%::target"},
                {"<parentext>", "%::parentext"},
                {"<address>", "%::address"},
                {"<value>", "%::value"},
                {"<numeric>", "%::numeric"},
                {"<isoper>", "%::isoper"},
                {"<operline>", "%::operline"},
                {"<idletime>", "%::idletime"},
                {"<idle>", "%::idletime"},
                {"<signontime>", "%::signontime"},
                {"<wserver>", "%::wserver"},
                {"<server>", "%::server"},
                {"<serverinfo>", "%::serverinfo"},
                {"<isregd>", "%::isregd"},
                {"<isauthd>", "%::isauthd"},
                {"<authnick>", "%::authnick"},
                {"<timestamp>", "%::timestamp"},
                {"<userident>", "%::userident"},
                {"<userhost>", "%::userhost"},
                {"<realname>", "%::realname"},
                {"<bantime>", "%::bantime"},
                {"<t>", "%:t"},
                {"<c0>", "%::c0"},
                {"<c1>", "%::c1"},
                {"<c2>", "%::c2"},
                {"<c3>", "%::c3"},
                {"<c4>", "%::c4"},
                {"<pre>", "%::pre"},
                {"<lt>", "<"},
                {"<gt>", ">"}
            };
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Builds the whole cache script from one ini file. Keys from the theme section override
        /// those from the mts section. Each recognised key triggers its Build method, each raw.*
        /// key produces a raw handler, and a script key appends an external file verbatim. The
        /// result is written as ThemeCache.ini in the ini's own directory. When file has no
        /// directory part, the building still runs but nothing is written.
        /// </summary>
        internal static void Parse(string file, string themesection) {
            // Keys are case-insensitive, so TextChan and textchan in the ini are the same setting,
            // and every ContainsKey check below matches either spelling.
            var iniSettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // read our ini
            foreach (var s in Ini.ReadIni(file, "mts", false)) {
                // RemoveEmptyEntries collapses runs of spaces: the line 'textchan   <nick> says'
                // gives key 'textchan' and value '<nick> says'. A line made only of spaces yields
                // no entries and is passed over by the length check.
                var s2 = s.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                // Only the first occurrence of a key in the mts section is kept. A later line with
                // the same key is ignored rather than overwriting the earlier value.
                if (s2.Length >= 1 && !iniSettings.ContainsKey(s2[0])) {
                    // string.Join over the remaining words rebuilds the value with single spaces.
                    // A key with no words after it gets an empty string, because Join with a count
                    // of zero returns empty.
                    iniSettings.Add(s2[0], string.Join(" ", s2, 1, s2.Length - 1));
                }
            }

            // A named theme section is read only when themesection is non-empty; with null or an
            // empty name, the mts values stand alone.
            if (!String.IsNullOrEmpty(themesection)) {
                foreach (var s in Ini.ReadIni(file, themesection, false)) {
                    // Unlike the mts pass, this split keeps empty entries, so extra spaces survive
                    // the join: 'textchan  <nick>' gives the value ' <nick>' with a leading space.
                    // An empty string would split into one empty token and store an empty key with
                    // an empty value.
                    var s2 = s.Split(' ');
                    if (s2.Length >= 1) {
                        // Remove then Add lets a theme line replace an mts value, and makes the
                        // last line for a key win within the theme section. It also avoids the
                        // duplicate-key exception that Add alone would throw.
                        if (iniSettings.ContainsKey(s2[0])) {
                            iniSettings.Remove(s2[0]);
                        }
                        iniSettings.Add(s2[0], string.Join(" ", s2, 1, s2.Length - 1));
                    }
                }
            }

            // parse our theme tags
            var tags = Tags();

            // cache our theme aliases in here
            var sb = new StringBuilder();

            // apply the pre-fix to lines, default is ""
            var pre = iniSettings.ContainsKey("prefix") ? ReplaceTag(iniSettings["prefix"], tags) : string.Empty;

            // apply the parent extension
            var parentext = iniSettings.ContainsKey("parentext") ? ReplaceTag(iniSettings["parentext"], tags) : string.Empty;

            // apply the base mirc colours
            var basecolors = iniSettings.ContainsKey("basecolors") ? iniSettings["basecolors"].Split(',') : new string[0];

            // Every Build method appends to the same StringBuilder, so the order of these calls
            // fixes the order of handlers and aliases in ThemeCache.ini. Each call receives the
            // tag-converted prefix and parentext and the unconverted basecolors list. A key that
            // is present with an empty value still reaches its Build method; most of them then
            // return without output.
            if (iniSettings.ContainsKey("connect"))
                BuildConnect(iniSettings["connect"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("disconnect"))
                BuildDisconnect(iniSettings["disconnect"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("logon"))
                BuildLogon(iniSettings["logon"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("textchan"))
                BuildTextChan(iniSettings["textchan"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("textquery"))
                BuildTextQuery(iniSettings["textquery"], pre, parentext, basecolors, sb, tags);

            // ctcpreply themes CTCP replies that arrive from others, while ctcpreplyself below
            // overrides the user's own ctcpreply command.
            if (iniSettings.ContainsKey("ctcpreply"))
                BuildCtcpReply(iniSettings["ctcpreply"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("ctcpreplyself"))
                BuildCtcpReplySelf(iniSettings["ctcpreplyself"], pre, parentext, basecolors, sb, tags);

            // For paired keys the Build method is called when either key is present, and the
            // missing one is passed as an empty string. Each paired Build method decides on its
            // own how an empty half is handled; the rules differ between methods.
            if (iniSettings.ContainsKey("ctcpself") || iniSettings.ContainsKey("ctcpchanself"))
                BuildCtcpSelf(iniSettings.ContainsKey("ctcpself") ? iniSettings["ctcpself"] : String.Empty, iniSettings.ContainsKey("ctcpchanself") ? iniSettings["ctcpchanself"] : String.Empty, pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("actionchan"))
                BuildActionChan(iniSettings["actionchan"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("actionquery"))
                BuildActionQuery(iniSettings["actionquery"], pre, parentext, basecolors, sb, tags);

            // actionchanself is passed first and actionqueryself second, matching
            // BuildActionMsgQuerySelf, whose first parameter receives the channel value.
            if (iniSettings.ContainsKey("actionchanself") || iniSettings.ContainsKey("actionqueryself"))
                BuildActionMsgQuerySelf(iniSettings.ContainsKey("actionchanself") ? iniSettings["actionchanself"] : String.Empty, iniSettings.ContainsKey("actionqueryself") ? iniSettings["actionqueryself"] : String.Empty, pre, parentext, basecolors, sb, tags);

            // textqueryself comes first and textchanself second here, the reverse of the ini
            // naming elsewhere, matching BuildTextChanQuerySelf's parameter order.
            if (iniSettings.ContainsKey("textqueryself") || iniSettings.ContainsKey("textchanself"))
                BuildTextChanQuerySelf(iniSettings.ContainsKey("textqueryself") ? iniSettings["textqueryself"] : String.Empty, iniSettings.ContainsKey("textchanself") ? iniSettings["textchanself"] : String.Empty, pre, parentext, basecolors, sb, tags);

            // For kick, and likewise nick and join below, the call happens even when only the self
            // key exists. Those Build methods emit nothing, though, unless the non-self value is
            // non-empty.
            if (iniSettings.ContainsKey("kick") || iniSettings.ContainsKey("kickself"))
                BuildKick(iniSettings.ContainsKey("kick") ? iniSettings["kick"] : String.Empty, iniSettings.ContainsKey("kickself") ? iniSettings["kickself"] : String.Empty, pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("nick") || iniSettings.ContainsKey("nickself"))
                BuildNick(iniSettings.ContainsKey("nick") ? iniSettings["nick"] : String.Empty, iniSettings.ContainsKey("nickself") ? iniSettings["nickself"] : String.Empty, pre, parentext, basecolors, sb, tags);

            // Three notice keys feed three separate handlers: noticeserver for server notices,
            // noticechan for channel notices and notice for private ones.
            if (iniSettings.ContainsKey("noticeserver"))
                BuildNoticeServer(iniSettings["noticeserver"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("noticechan"))
                BuildNoticeChan(iniSettings["noticechan"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("notice"))
                BuildNotice(iniSettings["notice"], pre, parentext, basecolors, sb, tags);

            // The ini key noticeselfchan feeds the parameter named noticechanself; noticeself
            // comes first, as BuildNoticeSelf expects.
            if (iniSettings.ContainsKey("noticeself") || iniSettings.ContainsKey("noticeselfchan"))
                BuildNoticeSelf(iniSettings.ContainsKey("noticeself") ? iniSettings["noticeself"] : String.Empty, iniSettings.ContainsKey("noticeselfchan") ? iniSettings["noticeselfchan"] : String.Empty, pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("ctcp"))
                BuildCtcp(iniSettings["ctcp"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("join") || iniSettings.ContainsKey("joinself"))
                BuildJoin(iniSettings.ContainsKey("join") ? iniSettings["join"] : String.Empty, iniSettings.ContainsKey("joinself") ? iniSettings["joinself"] : String.Empty, pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("part"))
                BuildPart(iniSettings["part"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("quit"))
                BuildQuit(iniSettings["quit"], pre, parentext, basecolors, sb, tags);

            // mode produces a RAWMODE handler for channel modes, while modeuser below produces a
            // USERMODE handler.
            if (iniSettings.ContainsKey("mode"))
                BuildMode(iniSettings["mode"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("modeuser"))
                BuildModeUser(iniSettings["modeuser"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("topic"))
                BuildTopic(iniSettings["topic"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("invite"))
                BuildInvite(iniSettings["invite"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("wallop"))
                BuildWallop(iniSettings["wallop"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("servererror"))
                BuildServerError(iniSettings["servererror"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("connecterror"))
                BuildConnectError(iniSettings["connecterror"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("load"))
                BuildLoad(iniSettings["load"], pre, parentext, basecolors, sb, tags);

            if (iniSettings.ContainsKey("unload"))
                BuildUnLoad(iniSettings["unload"], pre, parentext, basecolors, sb, tags);

            // The ini key clienttext produces a CLIENTTEXT handler.
            if (iniSettings.ContainsKey("clienttext"))
                BuildClient(iniSettings["clienttext"], pre, parentext, basecolors, sb, tags);

            // Every key starting with raw., in any case, becomes one raw handler. Key and value
            // are rejoined with a space and trimmed, so BuildRaw can split the numeric off again;
            // a key raw.332 with an empty value arrives as just 'raw.332'. The dictionary's
            // enumeration order sets the order of these handlers in the output.
            foreach (var raw in iniSettings.Keys) {
                if (raw.StartsWith("raw.", StringComparison.OrdinalIgnoreCase))
                    BuildRaw((raw + " " + iniSettings[raw]).Trim(), pre, parentext, basecolors, sb, tags);
            }

            // The script value is a path relative to the ini's directory. The file's text is
            // appended as it stands after all generated handlers, and a missing file adds nothing.
            if (iniSettings.ContainsKey("script")) {
                string path = Path.GetDirectoryName(file);
                if (!string.IsNullOrEmpty(path)) {
                    string script = Files.Combine(path, iniSettings["script"]);
                    if (File.Exists(script))
                        sb.Append(Files.ReadFileStrDetect(script));
                }
            }

            // A bare file name such as 'theme.ini' has an empty directory, so the built text is
            // discarded and no cache file is written.
            var dir = Path.GetDirectoryName(file);
            if (string.IsNullOrEmpty(dir))
                return;
            // The whole script goes out in one write; every generated line ends with
            // Environment.NewLine.
            Files.WriteFileNoBom(Files.Combine(dir, "ThemeCache.ini"), sb.ToString(), false);
        }

        #endregion

        #region RGB and Colors

        /// <summary>
        /// Reads a space-separated list of colour entries into ocolors, keyed by boxed ints. An
        /// entry is either 'r,g,b', keyed by its 1-based position, or 'n=r,g,b', keyed by n. A null
        /// or empty string, or fewer than 16 entries, leaves ocolors untouched. Example: an entry
        /// '5=255,0,0' sets key 5 to red wherever it sits in the list, and a plain third entry
        /// '0,0,300' sets key 3 to (0,0,255) after clamping.
        /// </summary>
        internal static void ParseRgbColors(string rgbcolors, IDictionary ocolors) {
            if (string.IsNullOrEmpty(rgbcolors))
                return;

            var colors = rgbcolors.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            // The 16-entry minimum is checked before any entry is looked at, so a short list
            // changes nothing even if every entry in it is valid.
            if (colors.Length < 16) return;

            for (int i = 0; i < colors.Length; i++) {
                // The default key is the position plus one: the first entry is key 1 and the
                // sixteenth is key 16.
                int color = i + 1;
                string rgbcolor = colors[i];

                var s = rgbcolor.Split('=');
                // Only exactly one '=' switches to an explicit key. 'a=b=c' splits into three
                // parts, keeps the positional key and is then split on commas as a whole.
                if (s.Length == 2) {
                    color = Num.ToInt(s[0], -1);
                    // Num.ToInt gets -1 as its second argument here; any result below 1 skips the
                    // entry without touching ocolors, so keys 0 and below can never be set.
                    if (color < 1) continue;
                    rgbcolor = s[1];
                }

                var rgb = rgbcolor.Split(',');
                // Entries with fewer than three components, or with an empty one such as '255,,0',
                // are skipped before the old value is removed, so the existing colour at that key
                // stays. Components beyond the third are ignored.
                if (rgb.Length < 3)
                    continue;

                if (string.IsNullOrEmpty(rgb[0]) || string.IsNullOrEmpty(rgb[1]) || string.IsNullOrEmpty(rgb[2]))
                    continue;

                // Removing before adding replaces any existing value, since IDictionary.Add would
                // throw for a key already present. Removing a key that is not there leaves the
                // dictionary as it was.
                ocolors.Remove(color);

                var r = Num.ToInt(rgb[0]);
                var g = Num.ToInt(rgb[1]);
                var b = Num.ToInt(rgb[2]);
                // Each component is clamped to 0 to 255, the range Color.FromArgb accepts, so
                // out-of-range numbers never make it throw: 300 becomes 255 and -5 becomes 0.
                if (r < 0) r = 0;
                if (r > 255) r = 255;
                if (g < 0) g = 0;
                if (g > 255) g = 255;
                if (b < 0) b = 0;
                if (b > 255) b = 255;

                // The three-argument Color.FromArgb gives a fully opaque colour.
                ocolors.Add(color, Color.FromArgb(r, g, b));
            }
        }

        /// <summary>
        /// Copies colours already in ocolors to fixed target keys. The entry at position i of the
        /// comma-separated list names a source key: leading zeros are trimmed and one is added, so
        /// '04' reads key 5. The position alone decides which target keys receive that colour.
        /// Positions 6, 14 and 19, and any beyond 27, fall through the switch and change nothing,
        /// while 25 to 27 are skipped explicitly. ocolors must already hold the source keys, for
        /// example ones filled by ParseRgbColors.
        /// </summary>
        internal static void ParseColors(string colors, IDictionary ocolors) {
            // colors must not be null, since it is split without a check.
            var cols = colors.Split(',');
            for (int i = 0; i < cols.Length; i++) {
                // TrimStart('0') drops leading zeros, so '07' and '7' both give source key 8.
                // Example: the entry '04' at position 0 reads ocolors[5] and writes that value to
                // key 22.
                int color = Num.ToInt(cols[i].TrimStart('0')) + 1;

                // Targets are written in place while the loop runs, so a later position whose
                // source key equals a target written earlier copies the already remapped value.
                // Example: position 4 writes key 18; if position 10 holds '17', then 17 + 1 = 18,
                // and key 77 receives the value that position 4 copied, not the original key 18.
                switch (i) {
                    case 25: case 26: case 27: continue;
                    case 0: ocolors[22] = ocolors[color]; continue;
                    case 1: ocolors[20] = ocolors[color]; continue;
                    case 2: ocolors[21] = ocolors[color]; continue;
                    case 3: ocolors[19] = ocolors[color]; continue;
                    // Position 4 sends its source to two targets, 18 and 48; positions 11, 21 and
                    // 22 also fan out to more than one key.
                    case 4: ocolors[18] = ocolors[color]; ocolors[48] = ocolors[color]; continue;
                    case 5: ocolors[38] = ocolors[color]; continue;
                    case 7: ocolors[43] = ocolors[color]; continue;
                    case 8: ocolors[50] = ocolors[color]; continue;
                    case 9: ocolors[47] = ocolors[color]; continue;
                    case 10: ocolors[77] = ocolors[color]; continue;
                    case 11: ocolors[17] = ocolors[color]; ocolors[35] = ocolors[color]; continue;
                    case 12: ocolors[37] = ocolors[color]; continue;
                    case 13: ocolors[124] = ocolors[color]; continue;
                    case 15: ocolors[31] = ocolors[color]; continue;
                    case 16: ocolors[44] = ocolors[color]; continue;
                    case 17: ocolors[45] = ocolors[color]; continue;
                    case 18: ocolors[46] = ocolors[color]; continue;
                    case 20: ocolors[49] = ocolors[color]; continue;
                    case 21: ocolors[29] = ocolors[color]; ocolors[51] = ocolors[color]; continue;
                    case 22: ocolors[30] = ocolors[color]; ocolors[52] = ocolors[color]; ocolors[53] = ocolors[color]; continue;
                    case 23: ocolors[27] = ocolors[color]; continue;
                    // Position 24 fans one source colour out to twelve target keys.
                    case 24: {
                        ocolors[28] = ocolors[color]; ocolors[32] = ocolors[color]; ocolors[33] = ocolors[color];
                        ocolors[34] = ocolors[color]; ocolors[39] = ocolors[color]; ocolors[40] = ocolors[color];
                        ocolors[41] = ocolors[color]; ocolors[42] = ocolors[color]; ocolors[95] = ocolors[color];
                        ocolors[96] = ocolors[color]; ocolors[97] = ocolors[color]; ocolors[98] = ocolors[color];
                        continue;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Converts theme text into script text in a single pass, character by character. A known
        /// tag is replaced by its mapped value, and ' $+ ' glues it to any non-space character it
        /// touches on either side. A '[' or ']' standing alone as a word becomes '[[ $+ ' or ' $+
        /// ]]', and everything else is copied. Example: '&lt;nick&gt;: &lt;text&gt;' gives '%::nick
        /// $+ : %::text', because ':' follows the first tag directly while the second tag sits
        /// after a space and ends the string.
        /// </summary>
        internal static string ReplaceTag(string text, Dictionary<string, string> list) {
            var sbuilder = new StringBuilder();
            for (int i = 0; i < text.Length; i++) {
                switch (text[i]) {
                    case '[':
                        // A '[' is rewritten only when it stands alone: at the start of the output
                        // or after a space, and followed by a space or the end of the text. '[x'
                        // and 'a[' fall through to the plain copy below.
                        if (sbuilder.Length == 0 || sbuilder[sbuilder.Length - 1] == ' ') {
                            if (i + 1 >= text.Length || text[i + 1] == ' ') {
                                sbuilder.Append("[[ $+ ");
                                continue;
                            }
                        }
                        break;
                    // The ']' rule mirrors the '[' rule. Because it looks at the output built so
                    // far, a ' $+ ' just appended after a tag counts as a preceding space.
                    case ']':
                        if (sbuilder.Length == 0 || sbuilder[sbuilder.Length - 1] == ' ') {
                            if (i + 1 >= text.Length || text[i + 1] == ' ') {
                                sbuilder.Append(" $+ ]]");
                                continue;
                            }
                        }
                        break;
                    case '<':
                        // CheckTag returns the matching key or an empty string; a '<' that begins
                        // no known tag is copied literally.
                        var tag = CheckTag(text, i, list);
                        if (!string.IsNullOrEmpty(tag)) {
                            // Glue to the previous character: if the output so far ends in
                            // something other than a space, ' $+ ' is inserted, so 'x<nick>' gives
                            // 'x $+ %::nick'.
                            if (sbuilder.Length > 0 && sbuilder[sbuilder.Length - 1] != ' ')
                                sbuilder.Append(" $+ ");
                            // The index uses the key exactly as CheckTag returned it, taken from
                            // the dictionary's own keys, so the lookup succeeds whatever case the
                            // tag had in the text.
                            sbuilder.Append(list[tag]);
                            // Skips past the tag: i moves to the tag's last character and the
                            // loop's i++ moves beyond it. For '<nick>' at index 0, i becomes 5 and
                            // the next pass reads index 6.
                            i = i + tag.Length - 1;
                            // If the tag ends the text or is followed by a space, nothing more is
                            // added. Otherwise ' $+ ' joins it to the next character, as '<nick>:'
                            // gives '%::nick $+ :'.
                            if (i + 1 >= text.Length || text[i+1] == ' ')
                                continue;
                            sbuilder.Append(" $+ ");
                            continue;
                        }
                        break;
                }

                // Reached by every ordinary character, and by any '[', ']' or '<' that matched
                // none of the rules above.
                sbuilder.Append(text[i]);
            }

            return sbuilder.ToString();
        }

        /// <summary>
        /// Remove all theme caches
        /// </summary>
        internal static void RemoveCache() {
            // Copies the loaded-script list into an array first, so the loop stays valid even if
            // the unload alias changes Scripting.LoadedScripts while it runs. CopyTo needs an
            // array at least as long as the collection, which holds because the array is sized
            // from Count just before.
            var thescripts = new string[Scripting.LoadedScripts.Count];
            Scripting.LoadedScripts.CopyTo(thescripts);
            for (int i = 0; i < thescripts.Length; i++) {
                // Contains is checked again for each entry, so a name that has already left the
                // list is not unloaded a second time. Any loaded script whose path ends in
                // ThemeCache.ini, in any case, qualifies; that includes names such as
                // OldThemeCache.ini.
                if (Scripting.LoadedScripts.Contains(thescripts[i]) &&
                    thescripts[i].EndsWith("ThemeCache.ini", StringComparison.OrdinalIgnoreCase)) {
                    // Unloading goes through the script engine's own alias, run against the
                    // currently selected window, rather than editing the list directly.
                    Scripting.ExecuteAlias("/!.unload -rs " + thescripts[i], WindowControl.SelectedWindow, null);
                }
            }
        }

        /// <summary>
        /// Checks if there is a known tag at the specified location
        /// </summary>
        private static string CheckTag(string text, int pos, Dictionary<string, string> list) {
            // Tests each tag key against the text at pos and returns the first key that matches,
            // or an empty string. With the keys from Tags, each key starts with '<' and ends with
            // '>' with no '>' inside, so at most one key can match at a given position and the
            // enumeration order does not change the result. SafeSubstring is used in place of
            // Substring, which would throw when pos plus a key's length runs past the end of text,
            // as with '<ni' at the end of a line.
            foreach (var tag in list.Keys) {
                if (Strings.Compare(Strings.SafeSubstring(text, pos, tag.Length), tag, true)) {
                    return tag;
                }
            }
            return string.Empty;
        }


        // Build theme scripts
        #region Build

        private static void BuildConnect(string ctcpreply, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            // Appends an on CONNECT handler and shows the template most Build methods follow. The
            // handler returns at once if $halted is set, stores an echo command in %:echo, and
            // sets the %:: variables the tags refer to, with %::c1 to %::c4 taken from basecolors
            // and %::pre from the converted prefix. It then runs the theme line, unsets the
            // variables and halts. An empty value emits nothing. The parameter is named ctcpreply
            // here and in the next two methods, but it holds the connect, disconnect or logon
            // value.
            if (string.IsNullOrEmpty(ctcpreply)) return;
            // CONNECT, LOGON, CONNECTFAIL, LOAD, UNLOAD and the INPUT handler are emitted without
            // the ^ before the level that the other event handlers carry.
            stringBuilder.Append("on *:CONNECT:{"); stringBuilder.Append(Environment.NewLine);
            // Each generated event handler checks $halted first and returns when it is set,
            // skipping all its variables and output.
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            // %:echo holds an echo command together with its colour and switches. The theme line
            // is later emitted as '%:echo ' followed by the converted text, so a change of window
            // or colour only needs a change to this value.
            stringBuilder.Append("  set %:echo echo $color(info) -ts "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            // Up to four base colours fill %::c1 to %::c4, used as they are, without trimming or
            // tag conversion; a missing one still emits its set with nothing after it. Example:
            // basecolors '04,07' gives 'set %::c1 04 | set %::c2 07 | set %::c3  | set %::c4 ',
            // and '04, 07' would keep the space before 07.
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            // pre was converted by ReplaceTag in Parse, so any tags written in the prefix appear
            // here as %:: variable references.
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            // %::parentext is set only when %::text holds something; its value is the converted
            // parentext with the \x03 control character in front.
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            // A value whose first word is !script, with at least one more word after it, is
            // emitted as script code minus that word, in place of an echo line; a bare '!script'
            // falls to the echo branch. Example: '!script echo -s hi' emits '  echo -s hi'.
            var parts = ctcpreply.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                // Any other value is tag-converted and appended to %:echo: '<me> connected to
                // <server>' becomes '%:echo %::me connected to %::server'.
                stringBuilder.Append("  %:echo " + ReplaceTag(ctcpreply, list));
                stringBuilder.Append(Environment.NewLine);
            }
            // The unset line clears the temporary variables after the echo, so values from this
            // event are not left over for the next one; %::c? uses a wildcard to cover %::c1 to
            // %::c4.
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends an on DISCONNECT handler that runs the theme line once per open window. Status
        /// windows echo to status, and channel and query windows echo into that window. For a
        /// window of any other type, %:echo keeps what it held on the previous pass, which starts
        /// as the status echo set just above.
        /// </summary>
        private static void BuildDisconnect(string ctcpreply, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(ctcpreply)) return;
            stringBuilder.Append("on ^*:DISCONNECT:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(info) -ts "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            // %i counts from 1 up to $window(*, 0); it is incremented before use, so the first
            // pass reads window 1.
            stringBuilder.Append("  var %i = 0"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  while (%i < $window(*, 0)) {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("    inc %i"); stringBuilder.Append(Environment.NewLine);
            // The window type decides the echo target on each pass, so one disconnect can produce
            // a line in every channel and query window as well as in status.
            stringBuilder.Append("    if ($window(*, %i).type == status) {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("      set %:echo echo $color(info) -ts"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("    }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("    else if ($window(*, %i).type == channel || $window(*, %i).type == query) {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("      set %:echo echo $color(info) -t $window(*, %i)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("    }"); stringBuilder.Append(Environment.NewLine);
            // The theme line sits inside the while loop, so a !script value also runs once per
            // window rather than once per event.
            var parts = ctcpreply.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(ctcpreply, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends an on LOGON handler built on the same template as CONNECT. Unlike the CONNECT
        /// handler, it has no halt line after the unset.
        /// </summary>
        private static void BuildLogon(string ctcpreply, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(ctcpreply)) return;
            stringBuilder.Append("on *:LOGON:*:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(info) -ts "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = ctcpreply.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(ctcpreply, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a channel TEXT handler. Besides the shared variables it sets %::text from the
        /// message with $strip(..., o), and %::cmode and %::cnick from the sender's entry in
        /// $nick(#, $nick), so &lt;cmode&gt; and &lt;cnick&gt; show something here. The echo goes
        /// into the channel window given by #.
        /// </summary>
        private static void BuildTextChan(string textchan, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(textchan)) return;
            stringBuilder.Append("on ^*:TEXT:*:#:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(normal) -mlbft #"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cmode $nick(#, $nick).cmode"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cnick $nick(#, $nick).color"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = textchan.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(textchan, list));
                stringBuilder.Append(Environment.NewLine);
            }
            // The unset list here adds %::cmode and %::cnick to the shared names, because this
            // handler sets them.
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::cmode %::cnick %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a private TEXT handler whose echo target is chosen when the event fires. An open
        /// query window for the sender gets the line; otherwise $eventtarget(private, #) picks the
        /// switches, with 0 choosing -mtbfa and any other value -mtbfs.
        /// </summary>
        private static void BuildTextQuery(string textquery, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(textquery)) return;
            stringBuilder.Append("on ^*:TEXT:*:?:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(normal) $iif($query($nick), -mtbf $nick, $iif($eventtarget(private, #) == 0, -mtbfa ,-mtbfs)) "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cmode $nick(#, $nick).cmode"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cnick $nick(#, $nick).color"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = textquery.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(textquery, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::cmode %::cnick %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Overrides the ctcp command with an alias that sends through the built-in command and
        /// then echoes a themed line in the active window. Each value fills in for the other when
        /// empty, so setting only ctcpself makes channel targets use it too; the alias is omitted
        /// when both are empty.
        /// </summary>
        private static void BuildCtcpSelf(string ctcpself, string ctcpchanself, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(ctcpself) && string.IsNullOrEmpty(ctcpchanself)) return;
            if (string.IsNullOrEmpty(ctcpchanself)) ctcpchanself = ctcpself;
            else if (string.IsNullOrEmpty(ctcpself)) ctcpself = ctcpchanself;
            stringBuilder.Append("alias ctcp {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($isid) { return }"); stringBuilder.Append(Environment.NewLine);
            // The generated alias passes straight to !ctcp, with no themed output, when it has
            // fewer than two arguments, when $server is empty, or when $2 is DCC.
            stringBuilder.Append("  if ($0 < 2) || (!$server) || ($2 == DCC) { !ctcp $1- | return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  .!ctcp $1-"); stringBuilder.Append(Environment.NewLine);
            // After sending with .!ctcp, the themed echo is skipped whenever $show is false.
            stringBuilder.Append("  if (!$show) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(ctcp) -t $active"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            // In this alias $1 is the target and $2 the request type, so %::ctcp is the
            // upper-cased $2 and %::target is set from $1 below.
            stringBuilder.Append("  set %::ctcp $upper($2)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($1 == PING) && ($2- isnum 1- $+ $ctime) { set %::text $duration($calc($ctime - $2)) }"); stringBuilder.Append(Environment.NewLine);
            // In the else case %::text takes $3-, the words after the target and request type,
            // with $strip(..., o) applied.
            stringBuilder.Append("  else { set %::text $strip($3-, o) }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $1"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            // A channel target in $1 selects the ctcpchanself line; anything else selects the
            // ctcpself line.
            stringBuilder.Append("  if ($1 ischan) {"); stringBuilder.Append(Environment.NewLine);
            var parts = ctcpchanself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(ctcpchanself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  else {"); stringBuilder.Append(Environment.NewLine);
            parts = ctcpself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(ctcpself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  unset %:echo %::ctcp %::text %::me %::server %::port %::pre %::c? %::nick %::address %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a CTCPREPLY handler for replies received from others. $1 is the reply type, so
        /// %::ctcp is the upper-cased $1 and the text starts at $2. For a PING reply whose $2- is a
        /// number between 1 and $ctime, %::text is $duration of $ctime minus $2: a reply carrying a
        /// time 3 seconds before $ctime passes 3 to $duration.
        /// </summary>
        private static void BuildCtcpReply(string ctcpreply, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(ctcpreply)) return;
            stringBuilder.Append("on ^*:CTCPREPLY:*:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            // This and the other two-way $eventtarget choices follow one rule: a result of 0 picks
            // the first form (-ta here), and any other result picks the second (-ts).
            stringBuilder.Append("  set %:echo echo $color(ctcp) $iif($eventtarget(ctcp) == 0,-ta, -ts) "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::ctcp $upper($1)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($1 == PING) && ($2- isnum 1- $+ $ctime) { set %::text $duration($calc($ctime - $2)) }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  else { set %::text $strip($2-, o) }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = ctcpreply.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(ctcpreply, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::ctcp %::text %::me %::server %::port %::pre %::c? %::nick %::address %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Overrides the ctcpreply command with an alias that sends the reply through .!ctcpreply
        /// and then echoes it in the active window. There is no DCC exception; fewer than two
        /// arguments or an empty $server simply pass the call through to !ctcpreply.
        /// </summary>
        private static void BuildCtcpReplySelf(string ctcpreplyself, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(ctcpreplyself)) return;
            stringBuilder.Append("alias ctcpreply {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($isid) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($0 < 2) || (!$server) { !ctcpreply $1- | return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  .!ctcpreply $1-"); stringBuilder.Append(Environment.NewLine);
            // As in the ctcp alias, a false $show ends the alias after sending, before any
            // variable is set.
            stringBuilder.Append("  if (!$show) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(ctcp) -t $active"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::ctcp $upper($1)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($2-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = ctcpreplyself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(ctcpreplyself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::ctcp %::text %::me %::server %::port %::pre %::c? %::nick %::address %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Emits three aliases. me and action both call describe with the active window as target,
        /// and describe sends quietly and then echoes a themed action. Channel targets use
        /// actionmsgself, query windows and targets matching =* use actionqueryself, and anything
        /// else echoes actionmsgself in the active window. Only actionqueryself falls back: when
        /// empty it takes actionmsgself.
        /// </summary>
        private static void BuildActionMsgQuerySelf(string actionmsgself, string actionqueryself, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(actionmsgself) && string.IsNullOrEmpty(actionqueryself)) return;
            if (string.IsNullOrEmpty(actionqueryself)) actionqueryself = actionmsgself;
            stringBuilder.Append("alias me {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($isid) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (!$server) || (!$0) || (($active !ischan) && (!$query($active))) && (=* !iswm $active) { !me $1- | halt }"); stringBuilder.Append(Environment.NewLine);
            // Both me and action end in 'describe $active $1-', so every themed action line is
            // produced by the describe alias below.
            stringBuilder.Append("  describe $active $1-"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("alias action {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($isid) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (!$server) || (!$0) || (($active !ischan) && (!$query($active))) && (=* !iswm $active) { !me $1- | halt }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  describe $active $1-"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("alias describe {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($isid) { return }"); stringBuilder.Append(Environment.NewLine);
            // describe passes through to !describe without themed output when $server is empty or
            // it has fewer than two arguments, meaning a target and at least one word.
            stringBuilder.Append("  if (!$server) || ($0 < 2) { !describe $1- | halt }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  .!describe $1-"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (!$show) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(action) -t $1"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $2-"); stringBuilder.Append(Environment.NewLine);
            // %::cmode and %::cnick are read for $me, and %::nick is set to $me below, since the
            // line shows the user's own action.
            stringBuilder.Append("  set %::cmode $nick(#, $me).cmode"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cnick $nick(#, $me).color"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $1"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($1 ischan) {"); stringBuilder.Append(Environment.NewLine);
            var parts = actionmsgself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(actionmsgself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            // Targets matching =* share the query branch with open query windows.
            stringBuilder.Append("  else if ($query($1)) || (=* iswm $1) {"); stringBuilder.Append(Environment.NewLine);
            parts = actionqueryself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(actionqueryself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  else {"); stringBuilder.Append(Environment.NewLine);
            // The fallback branch resets %:echo to the active window before echoing the
            // actionmsgself line, since $1 is then neither a channel nor an open query.
            stringBuilder.Append("  set %:echo echo $color(action) -t $active"); stringBuilder.Append(Environment.NewLine);
            parts = actionmsgself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(actionmsgself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::cmode %::cnick %::chan %::address %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a channel ACTION handler. Apart from the event line and $color(action), it has
        /// the same shape as BuildTextChan, including %::cmode and %::cnick.
        /// </summary>
        private static void BuildActionChan(string actionchan, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(actionchan)) return;
            stringBuilder.Append("on ^*:ACTION:*:#:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(action) -mlbft #"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cmode $nick(#, $nick).cmode"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cnick $nick(#, $nick).color"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = actionchan.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(actionchan, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::cmode %::cnick %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a private ACTION handler with the same window choice as BuildTextQuery. It does
        /// not set %::cmode or %::cnick, and they are not in its unset line either.
        /// </summary>
        private static void BuildActionQuery(string actionquery, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(actionquery)) return;
            stringBuilder.Append("on ^*:ACTION:*:?:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(action) $iif($query($nick), -mtbf $nick, $iif($eventtarget(private, #) == 0, -mtbfa ,-mtbfs)) "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = actionquery.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(actionquery, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends an SNOTICE handler for server notices. It sets no %::chan, and its unset line
        /// leaves %::chan out as well.
        /// </summary>
        private static void BuildNoticeServer(string noticeserver, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(noticeserver)) return;
            stringBuilder.Append("on ^*:SNOTICE:*:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(notice) $iif($eventtarget(snotice) == 0, -ta, -ts) "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = noticeserver.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(noticeserver, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a channel NOTICE handler that echoes into the channel window given by # and sets
        /// %::cmode and %::cnick, as the channel text handler does.
        /// </summary>
        private static void BuildNoticeChan(string noticechan, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(noticechan)) return;
            stringBuilder.Append("on ^*:NOTICE:*:#:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(notice) -mlbft #"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cmode $nick(#, $nick).cmode"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cnick $nick(#, $nick).color"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = noticechan.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(noticechan, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::cmode %::cnick %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a private NOTICE handler. A $eventtarget(notice) result of 0 chooses the -mlbfta
        /// switches, and any other result -mlbfts.
        /// </summary>
        private static void BuildNotice(string notice, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(notice)) return;
            stringBuilder.Append("on ^*:NOTICE:*:?:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(notice) $iif($eventtarget(notice) == 0, -mlbfta, -mlbfts)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = notice.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(notice, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Overrides the notice command: the alias sends through .!notice, then echoes in the
        /// active window, using noticechanself for channel targets and noticeself for any other.
        /// Each value fills in for the other when empty, and nothing is emitted when both are
        /// empty. Both %::nick and %::target hold the recipient in $1.
        /// </summary>
        private static void BuildNoticeSelf(string noticeself, string noticechanself, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(noticeself) && string.IsNullOrEmpty(noticechanself)) return;
            if (string.IsNullOrEmpty(noticechanself)) noticechanself = noticeself;
            else if (string.IsNullOrEmpty(noticeself)) noticeself = noticechanself;
            stringBuilder.Append("alias notice {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($isid) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (!$server) || ($0 < 2) { !notice $1- | halt }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  .!notice $1-"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (!$show) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(notice) -t $active"); stringBuilder.Append(Environment.NewLine);
            // The text skips $1, the recipient, so %::text is only the notice body.
            stringBuilder.Append("  set %::text $strip($2-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $1"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $1"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($1 ischan) {"); stringBuilder.Append(Environment.NewLine);
            var parts = noticechanself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(noticechanself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  else {"); stringBuilder.Append(Environment.NewLine);
            parts = noticeself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(noticeself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a handler for incoming CTCP requests. It echoes the request and, for PING, TIME,
        /// FINGER and VERSION, sends its own reply through !.ctcpreply after the echo. A DCC
        /// request addressed to $me returns at once, before any variable is set.
        /// </summary>
        private static void BuildCtcp(string ctcp, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(ctcp)) return;
            stringBuilder.Append("ctcp ^*:*:*:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("if (($target == $me) && ($1 == DCC)) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(ctcp) $iif($eventtarget(ctcp) == 0,-ta, -ts) "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::ctcp $upper($1)"); stringBuilder.Append(Environment.NewLine);
            // PING replies with the request's own words in $1- and leaves %::text empty. The other
            // three compare $1-, the whole request, so 'TIME extra' does not take the TIME branch
            // and gets no reply.
            stringBuilder.Append("  if ($1 == PING) { set %::text | var %reply = $1- }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  elseif ($1- == TIME) { set %::text $strip($2-, o) | var %reply $1 $fulldate }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  elseif ($1- == FINGER) { set %::text $strip($2-, o) | var %reply $1 $($fullname, 2) (-) Idle $idle second $+ $iif(($idle != 1), s) }"); stringBuilder.Append(Environment.NewLine);
            // The VERSION reply is assembled from $beta, $builddate and $appbits, and in this
            // branch %::text is $1- rather than $2-.
            stringBuilder.Append("  elseif ($1- == VERSION) { set %::text $strip($1-, o) | var %reply $1 AdiIRC $iif($beta, Beta Build $chr(32),) $+ $builddate $appbits Bit }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  else { set %::text $strip($2-, o) }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cmode $nick(#, $nick).cmode"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cnick $nick(#, $nick).color"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = ctcp.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(ctcp, list));
                stringBuilder.Append(Environment.NewLine);
            }
            // %reply is a local variable created only by the branches above, so a reply goes out
            // only for those requests; any other request gets none from this handler.
            stringBuilder.Append("  if (%reply) { !.ctcpreply $nick %reply }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  unset %:echo %::ctcp %::text %::me %::server %::port %::pre %::c? %::nick %::address %::chan %::cmode %::cnick %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a JOIN handler with one branch for the user's own join ($nick == $me) and one
        /// for everyone else. Only join decides whether anything is emitted; joinself falls back to
        /// join when empty. A $eventtarget(join, #, $nick) result of 2 halts before any output, 0
        /// echoes in the channel, and any other value echoes to status.
        /// </summary>
        private static void BuildJoin(string join, string joinself, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(join)) return;
            if (string.IsNullOrEmpty(joinself)) joinself = join;
            stringBuilder.Append("on ^*:JOIN:#:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($eventtarget(join, #, $nick) == 2) { halt }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(join) $iif($eventtarget(join, #, $nick) == 0,-t #,-ts) "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cmode $nick(#, $nick).cmode"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cnick $nick(#, $nick).color"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($nick == $me) {"); stringBuilder.Append(Environment.NewLine);
            var parts = joinself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(joinself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  else {"); stringBuilder.Append(Environment.NewLine);
            parts = join.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(join, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::cmode %::cnick %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a PART handler with the same $eventtarget filtering as BuildJoin (2 halts, 0
        /// echoes in the channel, anything else goes to status). A single theme line serves every
        /// parting nick, including the user.
        /// </summary>
        private static void BuildPart(string part, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(part)) return;
            stringBuilder.Append("on ^*:PART:#:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($eventtarget(part, #, $nick) == 2) { halt }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(part) $iif($eventtarget(part, #, $nick) == 0,-t #,-ts) "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cmode $nick(#, $nick).cmode"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cnick $nick(#, $nick).color"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = part.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(part, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::cmode %::cnick %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a KICK handler that branches on whether $knick, the kicked nick, is $me. The
        /// self branch always echoes to status with -st. The other branch follows
        /// $eventtarget(kick, #), where a result of 2 has already halted above. kickself falls back
        /// to kick, and an empty kick emits nothing even when kickself is set.
        /// </summary>
        private static void BuildKick(string kick, string kickself, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(kick)) return;
            if (string.IsNullOrEmpty(kickself)) kickself = kick;
            stringBuilder.Append("on ^*:KICK:#:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($eventtarget(kick, #) == 2) { halt }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            // %::knick holds the kicked nick while %::nick is set from $nick, so a theme can show
            // both through <knick> and <nick>.
            stringBuilder.Append("  set %::knick $knick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cmode $nick(#, $nick).cmode"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cnick $nick(#, $nick).color"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($knick == $me) {"); stringBuilder.Append(Environment.NewLine);
            // %:echo is set inside each branch, not before them, because the two branches echo to
            // different places.
            stringBuilder.Append("    set %:echo echo $color(kick) -st"); stringBuilder.Append(Environment.NewLine);
            var parts = kickself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(kickself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  else {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("    set %:echo echo $color(kick) $iif($eventtarget(kick, #) == 0,-t #,-ts) "); stringBuilder.Append(Environment.NewLine);
            parts = kick.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(kick, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  unset %:echo %::text %::knick %::me %::server %::port %::pre %::c? %::nick %::address %::cmode %::cnick %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a QUIT handler that echoes the line once into each channel shared with the
        /// quitting nick, and once more into an open query with that nick. Shared channels are
        /// walked from $comchan($nick, 0) down to 1. A channel whose $eventtarget is 2 is skipped,
        /// 0 echoes into it, and anything else goes to status, so several non-zero results can put
        /// several copies in the status window.
        /// </summary>
        private static void BuildQuit(string quit, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(quit)) return;
            stringBuilder.Append("on ^*:QUIT:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  var %i = $comchan($nick, 0)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  while (%i) {"); stringBuilder.Append(Environment.NewLine);
            // The dec before continue is required: without it %i would stay the same and the while
            // loop would never end.
            stringBuilder.Append("    if ($eventtarget(quit, $comchan($nick, %i), $nick) == 2) { dec %i | continue }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("    set %:echo echo $color(quit) $iif($eventtarget(quit, $comchan($nick, %i), $nick) == 0,-t $comchan($nick, %i),-ts) "); stringBuilder.Append(Environment.NewLine);
            var parts = quit.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(quit, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("    dec %i"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            // The query echo is checked with $eventtarget(quit, #, $nick) outside the channel
            // loop; only a result of 2 suppresses it.
            stringBuilder.Append("  if ($query($nick)) {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("    if ($eventtarget(quit, #, $nick) != 2) {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("      set %:echo echo $color(quit) -t $nick"); stringBuilder.Append(Environment.NewLine);
            parts = quit.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("      " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("      %:echo " + ReplaceTag(quit, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("    }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a NICK handler. When the user changes nick, the nickself line goes to status
        /// first. Then, for everyone including the user, the nick line is echoed in each shared
        /// channel whose $eventtarget is exactly 0, and in an open query under the new nick.
        /// nickself falls back to nick, and an empty nick emits nothing.
        /// </summary>
        private static void BuildNick(string nick, string nickself, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(nick)) return;
            if (string.IsNullOrEmpty(nickself)) nickself = nick;
            stringBuilder.Append("on ^*:NICK:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            // %::newnick holds the new name and %::nick the old one, so <nick> and <newnick> can
            // show both.
            stringBuilder.Append("  set %::newnick $newnick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($nick == $me) {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("    set %:echo echo $color(nick) -st"); stringBuilder.Append(Environment.NewLine);
            var parts = nickself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(nickself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            // Shared channels and the query window are looked up under $newnick, not $nick; the
            // loop counts down from the number of shared channels.
            stringBuilder.Append("  var %i = $comchan($newnick, 0)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  while (%i) {"); stringBuilder.Append(Environment.NewLine);
            // Unlike QUIT, only a result of exactly 0 echoes here; any other result skips the
            // channel, again decrementing %i first so the loop ends.
            stringBuilder.Append("    if ($eventtarget(nick, $comchan($newnick, %i), $newnick) != 0) { dec %i | continue }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("    set %:echo echo $color(nick) -t $comchan($newnick, %i) "); stringBuilder.Append(Environment.NewLine);
            parts = nick.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(nick, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("    dec %i"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($query($newnick)) {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("    set %:echo echo $color(nick) -t $newnick"); stringBuilder.Append(Environment.NewLine);
            parts = nick.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(nick, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  unset %:echo %::newnick %::text %::me %::server %::port %::pre %::c? %::nick %::address %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a RAWMODE handler for channel modes. %::modes and %::text both hold the mode
        /// string. A $eventtarget result of 2 halts, 0 echoes in the channel, and anything else
        /// goes to status.
        /// </summary>
        private static void BuildMode(string mode, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(mode)) return;
            stringBuilder.Append("on ^*:RAWMODE:#:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($eventtarget(mode, $chan) == 2) { halt }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(mode) $iif($eventtarget(mode, #) == 0, -t #, -ts)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::modes $1-"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cmode $nick(#, $nick).cmode"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cnick $nick(#, $nick).color"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = mode.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(mode, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::modes %::text %::me %::server %::port %::pre %::c? %::nick %::address %::cmode %::cnick %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a USERMODE handler that always echoes to status with -st; %::modes holds the
        /// mode text from $1-.
        /// </summary>
        private static void BuildModeUser(string modeuser, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(modeuser)) return;
            stringBuilder.Append("on ^*:USERMODE:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(mode) -st"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::modes $1-"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = modeuser.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(modeuser, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::modes %::text %::me %::server %::port %::pre %::c? %::nick %::address %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a channel TOPIC handler with $eventtarget(topic, #) filtering: 2 halts, 0 echoes
        /// in the channel, and any other value goes to status.
        /// </summary>
        private static void BuildTopic(string topic, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(topic)) return;
            stringBuilder.Append("on ^*:TOPIC:#:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($eventtarget(topic, #) == 2) { halt }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(topic) $iif($eventtarget(topic, #) == 0,-t #,-ts) "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cmode $nick(#, $nick).cmode"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cnick $nick(#, $nick).color"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = topic.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(topic, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::cmode %::cnick %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends an INVITE handler. A $eventtarget(invite) result of 0 chooses -ta and anything
        /// else -ts. %::chan is set here and listed first in the unset line.
        /// </summary>
        private static void BuildInvite(string invite, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(invite)) return;
            stringBuilder.Append("on ^*:INVITE:#:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(invite) $iif($eventtarget(invite) == 0, -ta, -ts) "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = invite.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(invite, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::chan %::text %::me %::server %::port %::pre %::c? %::nick %::address %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a WALLOPS handler. The $eventtarget call uses the name wallops, while the ini
        /// key and the $color name use wallop.
        /// </summary>
        private static void BuildWallop(string wallop, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(wallop)) return;
            stringBuilder.Append("on ^*:WALLOPS:*:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(wallop) $iif($eventtarget(wallops) == 0, -ta, -ts) "); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = wallop.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(wallop, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends an ERROR handler for the servererror key; it always echoes to status using
        /// $color(other).
        /// </summary>
        private static void BuildServerError(string servererror, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(servererror)) return;
            stringBuilder.Append("on ^*:ERROR:*:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(other) -st"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = servererror.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(servererror, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a CONNECTFAIL handler for the connecterror key. The parameter is named
        /// servererror but holds the connecterror value. Echoes always go to status with
        /// $color(info2).
        /// </summary>
        private static void BuildConnectError(string servererror, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(servererror)) return;
            stringBuilder.Append("on *:CONNECTFAIL:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(info2) -st"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = servererror.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(servererror, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a CLIENTTEXT handler for the clienttext key, echoing to status with
        /// $color(info).
        /// </summary>
        private static void BuildClient(string clienttext, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(clienttext)) return;
            stringBuilder.Append("on ^*:CLIENTTEXT:*:*:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(info) -st"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = clienttext.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(clienttext, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        private static void BuildTextChanQuerySelf(string textqueryself, string textchanself, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            stringBuilder.Append("on *:INPUT:*:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($0) && ((/* !iswm $1) || ($ctrlenter)) && (($active ischan) || ($query($active)) || (=* iswm $active)) {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("    say $1- | halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("alias say {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($isid) { return }"); stringBuilder.Append(Environment.NewLine);
            // say passes through to !say, with no themed output, when $status is disconnected,
            // when there is no text, or when the active window is neither a channel nor an open
            // query and does not match =*.
            stringBuilder.Append("  if ($status == disconnected) || (!$0) || (($active !ischan) && (!$query($active))) && (=* !iswm $active) {"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("    !say $1- | halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  .!msg $active $1-"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (!$show) { return }"); stringBuilder.Append(Environment.NewLine);
            // -at sends the echo to the active window, the same window .!msg $active sent the text
            // to.
            stringBuilder.Append("  set %:echo echo $color(own) -at"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cmode $nick(#, $nick).cmode"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::cnick $nick(#, $nick).color"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::chan $chan"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            // The branch tests $active rather than a target argument, because say always sends to
            // the active window.
            stringBuilder.Append("  if ($active ischan) {"); stringBuilder.Append(Environment.NewLine);
            var parts = textchanself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(textchanself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  else {"); stringBuilder.Append(Environment.NewLine);
            parts = textqueryself.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("    " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("    %:echo " + ReplaceTag(textqueryself, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  }"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::cmode %::cnick %::chan %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a raw handler for one numeric from a 'raw.NNN value' string. An empty value
        /// emits a one-line handler that just halts. Otherwise each numeric group sets its own %::
        /// variables and records their names in unset, and the echo window is chosen when the
        /// handler runs, from %::chan or the numeric's group. Example: 'raw.332 &lt;chan&gt;:
        /// &lt;text&gt;' sets %::chan and %::nick from $2 and %::text from $3-, uses $color(topic),
        /// and echoes '%::chan $+ : %::text'.
        /// </summary>
        private static void BuildRaw(string raw, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            // remove the first parameter to get the raw number
            var parts = raw.Split(' ');
            // Split('.')[1] takes the text between the first and second dot, so 'raw.332' gives
            // '332' and 'raw.3.2' gives '3'. Parse only passes keys starting with 'raw.', so index
            // 1 always exists.
            var rnum = parts[0].Split('.')[1];
            // unset starts with the variables every raw handler sets and grows in each branch
            // below; its trailing space lets the branch names be appended directly.
            var unset = new StringBuilder();
            unset.Append("%:echo %::timestamp %::me %::server %::port %::c? %::pre %::target %::parentext ");

            // check we have contents after the number
            raw = string.Join(" ", parts, 1, parts.Length - 1);
            // With no theme text after the numeric, the output is the single line 'raw NNN:*:halt'
            // and no variables are set for that numeric.
            if (string.IsNullOrEmpty(raw.Trim())) {
                stringBuilder.Append("raw " + rnum + ":*:halt"); stringBuilder.Append(Environment.NewLine);
                return;
            }
            stringBuilder.Append("raw " + rnum + ":*:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if ($halted) { return }"); stringBuilder.Append(Environment.NewLine);
            // Some numerics get an early $eventtarget check on $2: 329 and 324 use the mode
            // target, 332 and 333 the topic target, and 353 and 366 the names target, each halting
            // on 2; 372 uses the motd target and halts on 1 instead.
            if (rnum == "329" || rnum == "324") {
                stringBuilder.Append("  if ($eventtarget(mode, $2) == 2) { halt }"); stringBuilder.Append(Environment.NewLine);
            } else if (rnum == "332" || rnum == "333") {
                stringBuilder.Append("  if ($eventtarget(topic, $2) == 2) { halt }"); stringBuilder.Append(Environment.NewLine);
            } else if (rnum == "353" || rnum == "366") {
                stringBuilder.Append("  if ($eventtarget(names, $2) == 2) { halt }"); stringBuilder.Append(Environment.NewLine);
            } else if (rnum == "372") {
                stringBuilder.Append("  if ($eventtarget(motd) == 1) { halt }"); stringBuilder.Append(Environment.NewLine);
            }
            // Only 331, 332 and 333 use $color(topic); every other numeric uses $color(info2).
            var messagetype = Tokens.BIsTok("331 332 333", rnum, 32, true) ? "topic" : "info2";

            // Numerics in this list get channel-oriented variables. The inner checks pick the
            // parameter layout for particular numerics, and the final else gives any other listed
            // numeric, such as 328, 331, 352, 366, 368 or 482, %::chan from $2 and %::text from
            // $3-.
            if (Tokens.BIsTok("324 328 329 331 332 333 352 353 366 367 368 404 482", rnum, 32, true)) {
                if (Strings.Compare(rnum, "329", false)) {
                    stringBuilder.Append("  set %::chan $2"); stringBuilder.Append(Environment.NewLine);
                    // $asctime turns the numeric parameter into formatted text, so <value> shows a
                    // formatted time instead of a raw number; 333, 367 and 317 below do the same
                    // for their time fields.
                    stringBuilder.Append("  set %::value $asctime($3)"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::text $3-"); stringBuilder.Append(Environment.NewLine);
                    unset.Append("%::chan %::value %::text");
                } else if (Strings.Compare(rnum, "324", false)) {
                    stringBuilder.Append("  set %::chan $2"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::modes $3-"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::value $3-"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::text $3-"); stringBuilder.Append(Environment.NewLine);
                    unset.Append("%::chan %::modes %::value %::text");
                } else if (Strings.Compare(rnum, "332", false)) {
                    stringBuilder.Append("  set %::chan $2"); stringBuilder.Append(Environment.NewLine);
                    // For 332, %::nick is set from $2, the same parameter used for %::chan.
                    stringBuilder.Append("  set %::nick $2"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::text $3-"); stringBuilder.Append(Environment.NewLine);
                    unset.Append("%::chan %::nick %::text");
                } else if (Strings.Compare(rnum, "333", false)) {
                    stringBuilder.Append("  set %::chan $2"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::nick $3"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::text $asctime($4)"); stringBuilder.Append(Environment.NewLine);
                    unset.Append("%::chan %::nick %::text");
                } else if (Strings.Compare(rnum, "353", false)) {
                    stringBuilder.Append("  set %::chan $3"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::text $4-"); stringBuilder.Append(Environment.NewLine);
                    unset.Append("%::chan %::text");
                } else if (Strings.Compare(rnum, "404", false)) {
                    stringBuilder.Append("  set %::nick $2"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::chan $3"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::text $4-"); stringBuilder.Append(Environment.NewLine);
                    unset.Append("%::nick %::chan %::text");
                } else if (Strings.Compare(rnum, "367", false) || Strings.Compare(rnum, "348", false) || Strings.Compare(rnum, "346", false) || Strings.Compare(rnum, "728", false)) {
                    stringBuilder.Append("  set %::nick $4"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::chan $2"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::text $4-"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::address $3"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::bantime $asctime($5)"); stringBuilder.Append(Environment.NewLine);
                    unset.Append("%::nick %::chan %::text %::address %::bantime");
                } else {
                    stringBuilder.Append("  set %::chan $2"); stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append("  set %::text $3-"); stringBuilder.Append(Environment.NewLine);
                    unset.Append("%::chan %::text");
                }
            } else if (Tokens.BIsTok("403 405 437 442 467 468 471 473 474 475 477 478", rnum, 32, true)) {
                stringBuilder.Append("  set %::chan $2"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::text $3-"); stringBuilder.Append(Environment.NewLine);
                unset.Append("%::chan %::text");
            } else if (Strings.Compare(rnum, "311", false) || Strings.Compare(rnum, "314", false)) {
                stringBuilder.Append("  set %::nick $2"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::realname $6-"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::address $+($3, @, $4)"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::userident $3"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::userhost $4"); stringBuilder.Append(Environment.NewLine);
                unset.Append("%::nick %::realname %::address %::userident %::userhost");
            } else if (Strings.Compare(rnum, "319", false)) {
                stringBuilder.Append("  set %::nick $2"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::chan $3-"); stringBuilder.Append(Environment.NewLine);
                unset.Append("%::nick %::chan");
            } else if (Strings.Compare(rnum, "312", false)) {
                stringBuilder.Append("  set %::nick $2"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::text $3-"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::wserver $3"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::serverinfo $4-"); stringBuilder.Append(Environment.NewLine);
                unset.Append("%::nick %::text %::wserver %::serverinfo");
            } else if (Strings.Compare(rnum, "301", false)) {
                stringBuilder.Append("  set %::nick $2"); stringBuilder.Append(Environment.NewLine);
                // %::away has no entry in Tags, so only a !script line can read it; <text> carries
                // the same words.
                stringBuilder.Append("  set %::away $3-"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::text $3-"); stringBuilder.Append(Environment.NewLine);
                unset.Append("%::nick %::away %::text");
            } else if (Strings.Compare(rnum, "313", false)) {
                stringBuilder.Append("  set %::nick $2"); stringBuilder.Append(Environment.NewLine);
                // 313, 307 and 330 set a flag variable to the word 'is', which <isoper>, <isregd>
                // or <isauthd> then inserts into the line.
                stringBuilder.Append("  set %::isoper is"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::operline $3-"); stringBuilder.Append(Environment.NewLine);
                unset.Append("%::nick %::isoper %::operline");
            } else if (Strings.Compare(rnum, "317", false)) {
                stringBuilder.Append("  set %::nick $2"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::idletime $3"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::signontime $asctime($4)"); stringBuilder.Append(Environment.NewLine);
                unset.Append("%::nick %::idletime %::signontime");
            } else if (Strings.Compare(rnum, "318", false)) {
                stringBuilder.Append("  set %::nick $2"); stringBuilder.Append(Environment.NewLine);
                unset.Append("%::nick");
            } else if (Strings.Compare(rnum, "307", false)) {
                stringBuilder.Append("  set %::nick $2"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::isregd is"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::text $3-"); stringBuilder.Append(Environment.NewLine);
                unset.Append("%::nick %::isregd %::text");
            } else if (Strings.Compare(rnum, "330", false)) {
                stringBuilder.Append("  set %::nick $2"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::isauthd is"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::authnick $3"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::text $4-"); stringBuilder.Append(Environment.NewLine);
                unset.Append("%::nick %::isauthd %::text %::authnick");
            } else if (Strings.Compare(rnum, "401", false)) {
                stringBuilder.Append("  set %::nick $2"); stringBuilder.Append(Environment.NewLine);
                unset.Append("%::nick");
            } else {
                stringBuilder.Append("  set %::value $2"); stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append("  set %::text $2-"); stringBuilder.Append(Environment.NewLine);
                unset.Append("%::value %::text");
            }
            // In raw handlers the numeric-specific variables are set before the shared ones, the
            // reverse of the other Build methods; nothing in between reads them, so the order only
            // changes the layout of the output.
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            // When %::chan names a channel the echo goes there. Otherwise the else line emitted
            // next picks the window by numeric group: listed whois numerics follow
            // $eventtarget(whois), mode, topic and names numerics follow their own target for
            // %::chan, 305 and 306 follow the away target, and the rest go to status.
            stringBuilder.Append("  if (%::chan ischan) { set %:echo echo $color(" + messagetype + ") -t %::chan }"); stringBuilder.Append(Environment.NewLine);
            // Tokens.BIsTok checks whether rnum is one of the space-separated tokens in this list;
            // numbers not listed here fall to the branches below.
            if (Tokens.BIsTok("330 311 312 319 314 301 310 286 287 290 291 275 307 308 309 313 316 320 335 378 379 614 615 616 671 369 318 317", rnum, 32, true)) {
                stringBuilder.Append("  else { set %:echo echo $color(" + messagetype + ") $iif($eventtarget(whois) == 0,-ta,-ts) }"); stringBuilder.Append(Environment.NewLine);
            } else if (rnum == "329" || rnum == "324") {
                stringBuilder.Append("  else { set %:echo echo $color(" + messagetype + ") $iif($eventtarget(mode, %::chan) == 0,-t %::chan, -ts) }"); stringBuilder.Append(Environment.NewLine);
            } else if (rnum == "332" || rnum == "333") {
                stringBuilder.Append("  else { set %:echo echo $color(" + messagetype + ") $iif($eventtarget(topic, %::chan) == 0,-t %::chan, -ts) }"); stringBuilder.Append(Environment.NewLine);
            } else if (rnum == "305" || rnum == "306") {
                stringBuilder.Append("  else { set %:echo echo $color(" + messagetype + ") $iif($eventtarget(away) == 0,-ta, -ts) }"); stringBuilder.Append(Environment.NewLine);
            } else if (rnum == "353" || rnum == "366") {
                stringBuilder.Append("  else { set %:echo echo $color(" + messagetype + ") $iif($eventtarget(names, %::chan) == 0,-t %::chan, -ts) }"); stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  else { set %:echo echo $color(" + messagetype + ") -st }"); stringBuilder.Append(Environment.NewLine);
            }
            // raw now holds only the value after the numeric, so the !script check and ReplaceTag
            // see the theme text alone. Here a first word of !script is enough to pick the
            // verbatim branch.
            parts = raw.Split(' ');
            if (parts.Length > 0 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(raw, list));
                stringBuilder.Append(Environment.NewLine);
            }
            // unset holds the shared names plus those added by this numeric's branch, so every
            // variable set above is named in the emitted unset line.
            stringBuilder.Append("  unset " + unset); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends an on LOAD handler that echoes to status with $color(info2). Unlike the event
        /// handlers above, it has no $halted check at the top.
        /// </summary>
        private static void BuildLoad(string load, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(load)) return;
            stringBuilder.Append("on *:LOAD:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(info2) -st"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = load.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(load, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends the matching on UNLOAD handler from the unload key, built the same way as
        /// BuildLoad.
        /// </summary>
        private static void BuildUnLoad(string unload, string pre, string parentext, IList<string> basecolors, StringBuilder stringBuilder, Dictionary<string, string> list) {
            if (string.IsNullOrEmpty(unload)) return;
            stringBuilder.Append("on *:UNLOAD:{"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %:echo echo $color(info2) -st"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::timestamp $timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::text $strip($1-, o)"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::me $me"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::server $server"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::port $port"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::c1 " + (basecolors.Count > 0 ? basecolors[0] : string.Empty) + " | set %::c2 " + (basecolors.Count > 1 ? basecolors[1] : string.Empty) + " | set %::c3 " + (basecolors.Count > 2 ? basecolors[2] : string.Empty) + " | set %::c4 " + (basecolors.Count > 3 ? basecolors[3] : string.Empty)); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::pre " + pre); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::nick $nick"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::address $address"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  set %::target $target"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  if (%::text) { set %::parentext \x03" + parentext + " }"); stringBuilder.Append(Environment.NewLine);
            var parts = unload.Split(' ');
            if (parts.Length > 1 && Strings.Compare(parts[0], "!script", true)) {
                stringBuilder.Append("  " + string.Join(" ", parts, 1, parts.Length - 1));
                stringBuilder.Append(Environment.NewLine);
            } else {
                stringBuilder.Append("  %:echo " + ReplaceTag(unload, list));
                stringBuilder.Append(Environment.NewLine);
            }
            stringBuilder.Append("  unset %:echo %::text %::me %::server %::port %::pre %::c? %::nick %::address %::target %::parentext %::timestamp"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("  halt"); stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("}"); stringBuilder.Append(Environment.NewLine);
        }

        #endregion
    }
}
