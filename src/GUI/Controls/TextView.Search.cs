/*
 * Handles the word-under-pointer script hooks, the right-click menu and text search for the text
 * view. TestBeforeEvents runs script HOTLINK before-events whose pattern matches lastWord, and
 * SetHotlink publishes the hovered line, word and match into the shared Other fields for those
 * scripts to read. ContextMenuStripOnOpening rebuilds the menu each time it opens, choosing its
 * content from MenuType and then the view type. Both search methods flatten a logical line's
 * tokens into plain text without nick icons, search it by MetaRegexExt, wildcard Regex or plain
 * text, then map hits back to display positions with GetMatchOffSet. HighlightAllMatches adds a
 * highlight for every visible hit, while CombineSearchLine picks one hit, using lastSearchChar and
 * lastWrappedSearchLine to step past the previous one between calls, and scrolls to it.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZensaLix.IRC.Scripting.Classes;
using Regex = System.Text.RegularExpressions.Regex;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core.Channel;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.GUI.Controls
{
    public sealed partial class TextView : Control
    {
        /// <summary>
        /// Runs every HOTLINK before-event handler whose pattern matches lastWord and whose window
        /// filter accepts this window. Returns true only when at least one handler returned true
        /// and none returned false. found reports whether any handler matched, whatever the
        /// handlers returned.
        /// </summary>
        private bool TestBeforeEvents(out bool found, string mouseEvent)
        {
            // found is cleared first so that both early returns report no match.
            found = false;
            if (formWindow == null)
                return false;

            var channel = Scripting.FindChannel(formWindow);

            // With scripting events switched off no handler runs and the result is false.
            if (!Scripting.Events)
                return false;

            // breakEvent records that some handler returned true and doBreak that some handler
            // returned false; the two are combined at the return.
            var breakEvent = false;
            var doBreak = false;
            // Access levels are checked against the local user's own mask, built from the server's
            // current nick or, with no server, from QuickConnect.Nick; a nick of abc gives
            // "abc!*@*".
            var selfMask = (formWindow.Server != null ? formWindow.Server.Nick : QuickConnect.Nick) + "!*@*";
            // Holds the path of the most recently matched handler; entries with that same path are
            // skipped until a different handler matches.
            var lastFunction = string.Empty;
            for (int i = 0; i < Scripting.OnBeforeEvents.Count; i++)
            {
                var function = Scripting.OnBeforeEvents[i];
                string userLevel;
                // TriggerParams is used as level, event name, pattern and window filter at indexes
                // 0 to 3. Handlers flagged NotHalted are skipped once an earlier handler has
                // returned true.
                if (!lastFunction.Compare(function.FullPath, true) && function.TriggerParams != null &&
                    function.TriggerParams[1].Compare("HOTLINK", true) &&
                    Grouping.CheckGroup(function) &&
                    UserAccessLevels.CheckAccessLevel(function.TriggerParams[0], selfMask, out userLevel) &&
                    (!function.NotHalted || !breakEvent))
                {
                    // The pattern is the third trigger parameter evaluated as a script expression,
                    // with lastWord passed in.
                    var addOn =
                        Scripting
                            .EvalParameter(function.TriggerParams[2], function.FullPath, channel, null, formWindow.Server,
                                           formWindow.Name, lastWord, string.Empty, string.Empty);

                    MetaRegexExt addOnMetaRegex;
                    // Only regex handlers replace the shared RegularExp.MetaRegexExt. Other
                    // handlers build their matcher with the second constructor argument set to
                    // true and leave the shared value as it was.
                    if (function.Regex)
                    {
                        addOnMetaRegex = new MetaRegexExt(addOn);
                        RegularExp.MetaRegexExt = addOnMetaRegex;
                    }
                    else
                    {
                        addOnMetaRegex = new MetaRegexExt(addOn, true);
                    }

                    // An invalid pattern, or one with no match in lastWord, skips the handler.
                    if (addOnMetaRegex.ValidRegex && addOnMetaRegex.Matches(lastWord).Count != 0)
                    {
                        // The fourth trigger parameter is evaluated into a window filter, and
                        // IsWindowTok decides whether this window's type and name satisfy it.
                        var window = Scripting
                            .EvalParameter(function.TriggerParams[3], function.FullPath, channel, null,
                                           formWindow.Server, formWindow.Name, lastWord, string.Empty, string.Empty);

                        if (Tokens.IsWindowTok(formWindow.WindowType, formWindow.WindowName, window, out string matchKey))
                        {
                            // found is set before the handler runs, so it stays true even if the
                            // handler then returns false.
                            found = true;
                            lastFunction = function.FullPath;
                            // Keys are compared ignoring case. $clevel is the trigger's level
                            // without leading '+', and $matchkey is the evaluated pattern rather
                            // than the matched text.
                            var sParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                            {
                                { "$hotline", hotlineFormatted },
                                { "$hotlinepos", hotlineLineWordPos },
                                { "$ulevel", userLevel },
                                { "$clevel", function.TriggerParams[0].TrimStart('+') },
                                { "event", mouseEvent },
                                { "$matchkey", addOn }
                            };

                            // The first match's text and index go into the shared Other fields
                            // before the handler is called.
                            SetHotlink(addOnMetaRegex.Matches(lastWord)[0].Value, addOnMetaRegex.Matches(lastWord)[0].Index);

                            // lastWord is passed split on spaces with empty entries removed, and
                            // twice split on single spaces with empty entries kept.
                            var ret = Scripting.OnBeforeEvent(new Script(function), "HOTLINK", null, channel,
                                formWindow.Server, formWindow.Name, lastWord.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                                new string[] { }, lastWord.Split(' '), new string[] { }, new string[] { },
                                lastWord.Split(' '), sParams, new List<ModesStruct>(), false);

                            // Tracing two handlers that return true and then false: breakEvent and
                            // doBreak both end true, so the method returns false.
                            if (!ret)
                                doBreak = true;

                            if (!breakEvent & ret)
                                breakEvent = true;
                        }
                    }
                }
            }
            return breakEvent && !doBreak;
        }

        /// <summary>
        /// Fills the shared Other fields with the hovered line, character, word and match for
        /// script use, then sets MatchType from MenuType.
        /// </summary>
        private void SetHotlink(string match, int matchPos)
        {
            try
            {
                // Counts the space-separated words in the line as spaces plus one; "hi there you"
                // gives 3.
                var wordOffsetStart = Strings.Count(hotlineFormatted, ' ') + 1;

                // ConvertCharPos turns hotlineChar into an offset within hotlineFormatted.
                var charOffset = ConvertCharPos(hotlineFormatted, hotlineChar);
                Other.Hotline = hotlineFormatted;
                // HotlinePos is the 1-based logical line that contains the hovered wrapped row.
                Other.HotlinePos = (LineFromWrappedLine(selectionHoverLine) + 1).ToString();
                // An empty line gives an empty HotChar. Offsets at or past the last character
                // clamp to the last one, so "hi there" (8 characters) gives "e" for offset 7 or
                // more and "t" for offset 3.
                Other.HotChar = hotlineFormatted.Length > 0
                                    ? charOffset + 1 >= hotlineFormatted.Length
                                          ? hotlineFormatted.Substring(hotlineFormatted.Length - 1)
                                          : hotlineFormatted.Substring(charOffset, 1)
                                    : string.Empty;
                // Offsets 0 and 1 both give "1"; larger offsets are written as they are.
                Other.HotCharPos = charOffset > 0 ? charOffset.ToString() : "1";
                var hotwordStart = 0;
                // Takes the word that contains the offset, trimmed of spaces.
                Other.Hotword = Strings.FindWord(hotlineFormatted, charOffset, out hotwordStart).Trim(' ');
                // The word position is the total word count minus the spaces from the offset
                // onward. In "hi there you" at offset 5, "ere you" holds one space, so 3 - 1 gives
                // 2; offset 0 gives 1.
                Other.HotWordPos = (charOffset > 0 ? wordOffsetStart - Strings.Count(hotlineFormatted.Substring(charOffset), ' ') : 1).ToString();
                Other.Match = match;
                Other.MatchPos = matchPos.ToString();
            }
            catch (Exception ex)
            {
                // A failure is only logged. Fields assigned before the failing step keep their new
                // values, and later ones keep their old values.
                Tools.SDebug("Sethotlink: " + ex.Message);
            }

            // This runs outside the try, so MatchType is set even when the steps above throw.
            // Types not listed, such as Default and NickColumn, become "other".
            switch (MenuType)
            {
                case MenuType.Channel:
                    Other.MatchType = "channel";
                    break;
                case MenuType.Link:
                    Other.MatchType = "url";
                    break;
                case MenuType.Nick:
                    Other.MatchType = "nick";
                    break;
                default:
                    Other.MatchType = "other";
                    break;
            }
        }

        /// <summary>
        /// Puts the pointer back to the arrow, assigning only when it differs, and returns MenuType
        /// to Default.
        /// </summary>
        private void ResetMenu()
        {
            if (Cursor != Cursors.Arrow)
                Cursor = Cursors.Arrow;

            MenuType = MenuType.Default;
        }

        /// <summary>
        /// Rebuilds the context menu on every opening. MenuType is checked first, then
        /// textViewType, and e.Cancel suppresses the menu whenever no content applies.
        /// </summary>
        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            // Cancel starts false so the menu opens unless a branch below cancels it.
            e.Cancel = false;
            // Items from the previous opening are removed before any branch adds new ones.
            ContextMenuStrip.Items.Clear();

            // The nick column divider menu has four check items for modes 0 to 3, with the current
            // mode checked. Each click saves the mode to the Messages config, updates the static
            // value and repaints. It returns before the view-type checks, so it applies even in
            // theme views.
            if (MenuType == MenuType.NickColumn)
            {
                var item1 = new CustomMenuItem();
                item1.Text = Language.On;
                item1.Checked = Messages.NickColumnDivider == 0;
                item1.Click += (a, b) =>
                {
                    Files.SaveConfig("Messages", "NickColumnDivider", "0");
                    Messages.NickColumnDivider = 0;
                    Invalidate();
                };
                ContextMenuStrip.Items.Add(item1);

                item1 = new CustomMenuItem();
                item1.Text = Language.Off;
                item1.Checked = Messages.NickColumnDivider == 1;
                item1.Click += (a, b) =>
                {
                    Files.SaveConfig("Messages", "NickColumnDivider", "1");
                    Messages.NickColumnDivider = 1;
                    Invalidate();
                };
                ContextMenuStrip.Items.Add(item1);

                item1 = new CustomMenuItem();
                item1.Text = Language.Autohide;
                item1.Checked = Messages.NickColumnDivider == 2;
                item1.Click += (a, b) =>
                {
                    Files.SaveConfig("Messages", "NickColumnDivider", "2");
                    Messages.NickColumnDivider = 2;
                    Invalidate();
                };
                ContextMenuStrip.Items.Add(item1);

                item1 = new CustomMenuItem();
                item1.Text = Language.Locked;
                item1.Checked = Messages.NickColumnDivider == 3;
                item1.Click += (a, b) =>
                {
                    Files.SaveConfig("Messages", "NickColumnDivider", "3");
                    Messages.NickColumnDivider = 3;
                    Invalidate();
                };
                ContextMenuStrip.Items.Add(item1);
                return;
            }

            // Theme views never show a menu.
            if (textViewType == TextViewType.IsTheme)
            {
                e.Cancel = true;
                return;
            }

            // In log, raw log, server and channel views, a link under the pointer takes precedence
            // over the view's own menu.
            if (textViewType == TextViewType.IsLog || textViewType == TextViewType.IsRawlog ||
                textViewType == TextViewType.IsServer || textViewType == TextViewType.IsChannel)
            {
                if (MenuType == MenuType.Link)
                {
                    // The link menu is built for the currently selected window rather than this
                    // view's formWindow; when no form window is selected, ShowLinkMenu is used
                    // instead.
                    var fw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                    if (fw != null)
                    {
                        // customMenu is passed only when preFiltered is set together with
                        // useDefaultMenu or useCustomMenu. The last argument asks for the default
                        // items when not prefiltered or when useDefaultMenu is set.
                        Menus.GenerateWindowMenu(fw,  LastFormattedWord, "window", MenuType, ContextMenuStrip, preFiltered && (useDefaultMenu || useCustomMenu) ? customMenu : string.Empty, !preFiltered || useDefaultMenu);

                        if (ContextMenuStrip.Items.Count == 0)
                        {
                            e.Cancel = true;
                        }
                    }
                    else
                    {
                        ShowLinkMenu();
                    }
                    return;
                }
            }

            // Without a link, each of these view types gets its own menu.
            if (textViewType == TextViewType.IsLog)
            {
                ShowLogMenu();
                return;
            }

            if (textViewType == TextViewType.IsServer || textViewType == TextViewType.IsChannel)
            {
                ShowPanelMenu();
                return;
            }

            if (textViewType == TextViewType.IsRawlog)
            {
                ShowRawlogMenu();
                return;
            }

            // Any other view needs a form window with a name, or the menu is cancelled.
            if (formWindow == null || string.IsNullOrEmpty(formWindow.Name))
            {
                e.Cancel = true;
                return;
            }

            Menus.GenerateWindowMenu(formWindow, LastFormattedWord, "window", MenuType, ContextMenuStrip,
                                     preFiltered && (useDefaultMenu || useCustomMenu) ? customMenu : string.Empty, !preFiltered || useDefaultMenu);

            // When the generated menu is empty, a custom window first gets the RightClick script
            // event, and the menu is then cancelled.
            if (ContextMenuStrip.Items.Count == 0)
            {
                if (formWindow != null && formWindow.WindowType == WindowType.Custom)
                    Scripting.OnMouse(Scripting.CustomEventsEnum.RightClick, formWindow);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Marks every hit of the search in all logical lines. metaRegexExt takes priority, then
        /// wildcardRegex, then plain text, where exact chooses an ordinal match over one that
        /// ignores case. Returns true if any line has a hit, even when every hit lies outside the
        /// visible rows and adds no highlight.
        /// </summary>
        private bool HighlightAllMatches(string text, bool exact, MetaRegexExt metaRegexExt, Regex wildcardRegex, bool selectAll)
        {
            var resultFound = false;
            // lines holds wrapped rows, and rows of one logical line share ParentLine. lastLine
            // makes each logical line be searched only once, provided its rows are consecutive.
            var lastLine = -1;
            for (var i = 0; i < lines.Count; i++)
            {
                if (lines[i].Count > 0)
                {
                    var parentLine = lines[i][0].ParentLine;
                    if (parentLine != lastLine)
                    {
                        var lineBuilder = new StringBuilder();
                        lastLine = parentLine;
                        var formattedLine = formattedLines[lastLine];
                        var offsets = new List<int>();
                        var offset = 0;
                        // Nick icon tokens add no text but record the plain-text length at that
                        // point, and StopTags characters are stripped. Tokens [icon, "ab", icon,
                        // "cd"] give "abcd" with offsets [0, 2].
                        for (var j = 0; j < formattedLine.Length; j++)
                        {
                            if ((formattedLine[j].Type & TokenType.NickIcon) == TokenType.NickIcon)
                            {
                                offsets.Add(offset);
                            }
                            else
                            {
                                var tokenText = formattedLine[j].Text.Replace(Constants.StopTags.ToString(),
                                                                          string.Empty);
                                offset += tokenText.Length;
                                lineBuilder.Append(tokenText);
                            }
                        }
                        var lineText = lineBuilder.ToString();
                        if (metaRegexExt != null)
                        {
                            var matches = metaRegexExt.Matches(lineText);
                            if (matches.Count != 0)
                            {
                                resultFound = true;
                                for (var j = 0; j < matches.Count; j++)
                                {
                                    var metaMatch = matches[j];
                                    var matchStart = metaMatch.Index;
                                    var matchLength = metaMatch.Value.Length;
                                    var matchEnd = matchStart + metaMatch.Value.Length;
                                    // Hit positions on the plain text are shifted by
                                    // GetMatchOffSet into display positions, where each icon takes
                                    // one place. The length grows by the amount the end was
                                    // shifted.
                                    var matchEndOffset = GetMatchOffSet(offsets, lineText, matchEnd);
                                    matchStart = GetMatchOffSet(offsets, lineText, matchStart);
                                    matchLength = metaMatch.Value.Length + (matchEndOffset - matchEnd);
                                    // WrappedLineFromChar gives the 1-based row of the logical
                                    // line on which the hit ends.
                                    var wrapMatchEnd = WrappedLineFromChar(matchStart + matchLength, lastLine);
                                    AddSearchMatch(matchStart, matchLength, wrapMatchEnd, lineText, lastLine, offsets, selectAll);
                                }
                            }
                        }
                        else if (wildcardRegex != null)
                        {
                            // Wildcard hits are mapped to display positions exactly as regex hits
                            // are.
                            var wildcardMatches = wildcardRegex.Matches(lineText);
                            if (wildcardMatches.Count != 0)
                            {
                                resultFound = true;
                                for (var j = 0; j < wildcardMatches.Count; j++)
                                {
                                    var match = wildcardMatches[j];
                                    var matchStart = match.Index;
                                    var matchLength = match.Value.Length;
                                    var matchEnd = matchStart + match.Value.Length;
                                    var matchEndOffset = GetMatchOffSet(offsets, lineText, matchEnd);
                                    matchStart = GetMatchOffSet(offsets, lineText, matchStart);
                                    matchLength = match.Value.Length + (matchEndOffset - matchEnd);
                                    var wrapMatchEnd = WrappedLineFromChar(matchStart + matchLength, lastLine);
                                    AddSearchMatch(matchStart, matchLength, wrapMatchEnd, lineText, lastLine, offsets, selectAll);
                                }
                            }
                        }
                        else
                        {
                            var position = -1;
                            var length = -1;
                            while (true)
                            {
                                // Each search starts one past the previous hit, so overlapping
                                // hits are all found; "aa" in "aaa" is found at 0 and 1.
                                position = lineText.IndexOf(text, position + 1, exact ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
                                if (position <= -1)
                                {
                                    break;
                                }
                                var matchEnd = position + text.Length;
                                var matchEndOffset = GetMatchOffSet(offsets, lineText, matchEnd);
                                var matchStart = GetMatchOffSet(offsets, lineText, position);
                                // matchEnd is reused here to hold the display length of the hit.
                                matchEnd = text.Length + (matchEndOffset - matchEnd);
                                var wrapMatchEnd = WrappedLineFromChar(matchStart + matchEnd, lastLine);
                                resultFound = true;
                                length = matchEnd;
                                AddSearchMatch(matchStart, length, wrapMatchEnd, lineText, lastLine, offsets, selectAll);
                            }
                        }
                    }
                }
            }
            return resultFound;
        }

        /// <summary>
        /// Adds a highlight for one match in logical line `line`. With selectAll the whole line is
        /// highlighted instead.
        /// WrappedLineFromChar gives 1-based row numbers, hence the "- 1" when adding them to the
        /// line's first row.
        /// </summary>
        private void AddSearchMatch(int matchStart, int matchLength, int wrapMatchEnd, string lineText, int line, List<int> offsets, bool selectAll)
        {
            if (selectAll)
            {
                matchStart = 0;
                matchLength = GetMatchOffSet(offsets, lineText, lineText.Length);
                wrapMatchEnd = WrappedLineFromChar(matchLength, line);
            }
            // The absolute scrollbar row of the hit's end is the line's first scrollbar row plus
            // the row offset within the line.
            var scrollLine = ScrollbarByLine(line) + (wrapMatchEnd - 1);
            var wrapMatchStart = WrappedLineFromChar(matchStart, line);
            // A hit is kept only when its end row is visible, from scrollBar.Value - shownLines +
            // 2 up to scrollBar.Value; with Value 100 and shownLines 20 that is rows 82 to 100.
            // Other hits are dropped without scrolling.
            if (scrollLine >= scrollBar.Value - shownLines + 2 && scrollLine <= scrollBar.Value)
            {
                // WrappedLineFromLine gives the line's first wrapped row, and -1 means nothing is
                // added.
                var wrappedLine = WrappedLineFromLine(line);
                if (wrappedLine > -1)
                {
                    selectionItems.Add(new SelectionItem());
                    var index = selectionItems.Count - 1;
                    selectionItems[index].Highlight = true;
                    // The scroll fields hold the logical line and its display character range,
                    // while StartLine and EndLine hold the wrapped rows.
                    selectionItems[index].SelectionScrollStart = line;
                    selectionItems[index].SelectionScrollEnd = line;
                    selectionItems[index].SelectionScrollStartChar = matchStart;
                    selectionItems[index].SelectionScrollEndChar = matchStart + matchLength;
                    selectionItems[index].SelectionStartLine = wrappedLine + (wrapMatchStart - 1);
                    selectionItems[index].SelectionEndLine = wrappedLine + (wrapMatchEnd - 1);
                    int logicalLine;
                    // Both the start and the end character are resolved by FindLogicalChar,
                    // counting from the line's first wrapped row.
                    selectionItems[index].SelectionStartChar = FindLogicalChar(matchStart, wrappedLine, out logicalLine);
                    var lineItem = selectionItems[index];
                    var endChar = FindLogicalChar(matchStart + matchLength, wrappedLine, out logicalLine);
                    int endAdjust;
                    // When the hit spans more than one row, the end character is moved back by
                    // one.
                    if (wrapMatchEnd == wrapMatchStart)
                    {
                        endAdjust = 0;
                    }
                    else
                    {
                        endAdjust = 1;
                    }
                    lineItem.SelectionEndChar = endChar - endAdjust;
                }
            }
        }

        /// <summary>
        /// Selects one hit in logical line `line` relative to the previous hit, which is held in
        /// lastSearchChar (a display offset) and lastWrappedSearchLine (a 1-based row); -1 in
        /// either lifts that limit. On success it scrolls the hit into view if needed, adds a
        /// selection item, repaints and returns true. It returns false when the line is out of
        /// range or has no hit that qualifies, and leaves both state fields unchanged.
        /// </summary>
        private bool CombineSearchLine(int line, string text, bool exact, bool forward, MetaRegexExt metaRegexExt, Regex wildcardRegex, bool selectAll)
        {
            if (formattedLines.Count == 0 || line < 0 || line >= formattedLines.Count)
            {
                return false;
            }
            // Builds the same plain text and icon offsets as HighlightAllMatches does.
            var lineBuilder = new StringBuilder();
            var formattedLine = formattedLines[line];
            var offsets = new List<int>();
            var offset = 0;
            for (var i = 0; i < formattedLine.Length; i++)
            {
                var token = formattedLine[i];
                if ((token.Type & TokenType.NickIcon) == TokenType.NickIcon)
                {
                    offsets.Add(offset);
                }
                else
                {
                    var tokenText = token.Text.Replace(Constants.StopTags.ToString(), string.Empty);
                    offset += tokenText.Length;
                    lineBuilder.Append(tokenText);
                }
            }
            var lineText = lineBuilder.ToString();
            // For forward the text scan goes right to left, so it starts past the end; otherwise
            // it starts at -1, so the first IndexOf begins at 0.
            var position = forward ? lineText.Length : -1;
            var matchLength = -1;
            var wrapMatchEnd = -1;
            int textEnd;
            int textEndOffset;
            // With forward set, hits are tried from the line's end toward its start. The first one
            // accepted ends on or above the previous row and starts before the previous hit, so
            // with a previous hit at 10 and hits at 2, 6 and 12, the hit at 6 is chosen.
            if (forward)
            {
                if (metaRegexExt != null)
                {
                    var found = 0;

                    var matches = metaRegexExt.Matches(lineText);
                    if (matches.Count == 0)
                    {
                        return false;
                    }
                    for (var j = matches.Count - 1; j > -1; j--)
                    {
                        var metaMatch = matches[j];
                        position = metaMatch.Index;
                        matchLength = metaMatch.Value.Length;
                        var matchEnd = position + metaMatch.Value.Length;
                        var matchEndOffset = GetMatchOffSet(offsets, lineText, matchEnd);
                        position = GetMatchOffSet(offsets, lineText, position);
                        matchLength = metaMatch.Value.Length + (matchEndOffset - matchEnd);
                        wrapMatchEnd = WrappedLineFromChar(position + matchLength, line);
                        if (((lastWrappedSearchLine <= -1 || wrapMatchEnd <= lastWrappedSearchLine) && (lastSearchChar == -1 ||
                                                                                                (position < lastSearchChar))))
                        {
                            found++;
                            lastSearchChar = position;
                            break;
                        }
                    }
                    // If no hit passed the test, the method fails without touching the state
                    // fields.
                    if (found == 0)
                    {
                        return false;
                    }
                }
                else if (wildcardRegex != null)
                {
                    var found = 0;
                    var wildcardMatches = wildcardRegex.Matches(lineText);
                    if (wildcardMatches.Count == 0)
                    {
                        return false;
                    }
                    for (var j = wildcardMatches.Count - 1; j > -1; j--)
                    {
                        var match = wildcardMatches[j];
                        position = match.Index;
                        matchLength = match.Value.Length;
                        var matchEnd = position + match.Value.Length;
                        var matchEndOffset = GetMatchOffSet(offsets, lineText, matchEnd);
                        position = GetMatchOffSet(offsets, lineText, position);
                        matchLength = match.Value.Length + (matchEndOffset - matchEnd);
                        wrapMatchEnd = WrappedLineFromChar(position + matchLength, line);
                        if (((lastWrappedSearchLine <= -1 || wrapMatchEnd <= lastWrappedSearchLine) && (lastSearchChar == -1 ||
                                                                                                (position < lastSearchChar))))
                        {
                            found++;
                            lastSearchChar = position;
                            break;
                        }
                    }
                    if (found == 0)
                    {
                        return false;
                    }
                }
                else
                {
                    int matchStart;
                    while (true)
                    {
                        // A hit at 0 that was already tried would be found again by searching from
                        // 0, so a second hit at 0 ends the search instead of looping forever.
                        var wasAtStart = position == 0;
                        // LastIndexOf searches back from one before the previous candidate.
                        position = lineText.LastIndexOf(text, (position <= 0) ? 0 : (position - 1), exact ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
                        if (wasAtStart && position == 0)
                        {
                            return false;
                        }
                        if (position <= -1)
                        {
                            return false;
                        }
                        textEnd = position + text.Length;
                        textEndOffset = GetMatchOffSet(offsets, lineText, textEnd);
                        matchStart = GetMatchOffSet(offsets, lineText, position);
                        textEnd = text.Length + (textEndOffset - textEnd);
                        wrapMatchEnd = WrappedLineFromChar(matchStart + textEnd, line);
                        // Hits that end on a later row than the previous one are passed over, and
                        // the scan keeps stepping back.
                        if (lastWrappedSearchLine > -1 && wrapMatchEnd > lastWrappedSearchLine)
                        {
                            continue;
                        }
                        if (lastSearchChar == -1 || (matchStart < lastSearchChar))
                        {
                            break;
                        }
                    }
                    // Commits the hit's display start and length and records the start for the
                    // next call.
                    position = matchStart;
                    matchLength = textEnd;
                    lastSearchChar = position;
                }
            }
            else if (metaRegexExt != null)
            {
                // Without forward the rule is mirrored: the first hit from the start that ends on
                // or below the previous row and starts after the previous hit.
                var found = 0;

                var matches = metaRegexExt.Matches(lineText);
                if (matches.Count == 0)
                {
                    return false;
                }
                for (var j = 0; j < matches.Count; j++)
                {
                    var metaMatch = matches[j];
                    position = metaMatch.Index;
                    matchLength = metaMatch.Value.Length;
                    var matchEnd = position + metaMatch.Value.Length;
                    var matchEndOffset = GetMatchOffSet(offsets, lineText, matchEnd);
                    position = GetMatchOffSet(offsets, lineText, position);
                    matchLength = metaMatch.Value.Length + (matchEndOffset - matchEnd);
                    wrapMatchEnd = WrappedLineFromChar(position + matchLength, line);
                    if (((lastWrappedSearchLine <= -1 || wrapMatchEnd >= lastWrappedSearchLine) && (lastSearchChar == -1 ||
                                                                                            (position > lastSearchChar))))
                    {
                        found++;
                        lastSearchChar = position;
                        break;
                    }
                }
                if (found == 0)
                {
                    return false;
                }
            }
            else if (wildcardRegex != null)
            {
                var found = 0;
                var wildcardMatches = wildcardRegex.Matches(lineText);
                if (wildcardMatches.Count == 0)
                {
                    return false;
                }
                for (var j = 0; j < wildcardMatches.Count; j++)
                {
                    var match = wildcardMatches[j];
                    position = match.Index;
                    matchLength = match.Value.Length;
                    var matchEnd = position + match.Value.Length;
                    var matchEndOffset = GetMatchOffSet(offsets, lineText, matchEnd);
                    position = GetMatchOffSet(offsets, lineText, position);
                    matchLength = match.Value.Length + (matchEndOffset - matchEnd);
                    wrapMatchEnd = WrappedLineFromChar(position + matchLength, line);
                    if (((lastWrappedSearchLine <= -1 || wrapMatchEnd >= lastWrappedSearchLine) && (lastSearchChar == -1 ||
                                                                                            (position > lastSearchChar))))
                    {
                        found++;
                        lastSearchChar = position;
                        break;
                    }
                }
                if (found == 0)
                {
                    return false;
                }
            }
            else
            {
                int matchStart;
                while (true)
                {
                    // Each IndexOf starts one past the previous candidate.
                    position = lineText.IndexOf(text, position + 1, exact ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
                    if (position <= -1)
                    {
                        return false;
                    }
                    textEnd = position + text.Length;
                    textEndOffset = GetMatchOffSet(offsets, lineText, textEnd);
                    matchStart = GetMatchOffSet(offsets, lineText, position);
                    textEnd = text.Length + (textEndOffset - textEnd);
                    wrapMatchEnd = WrappedLineFromChar(matchStart + textEnd, line);
                    // Hits that end on an earlier row than the previous one are passed over.
                    if (lastWrappedSearchLine > -1 && wrapMatchEnd < lastWrappedSearchLine)
                    {
                        continue;
                    }
                    if (lastSearchChar == -1 || (position > lastSearchChar))
                    {
                        break;
                    }
                }
                position = matchStart;
                matchLength = textEnd;
                lastSearchChar = position;
            }
            // The whole line is selected only after a hit has been picked, so lastSearchChar still
            // holds that hit's start for the next call.
            if (selectAll)
            {
                position = 0;
                matchLength = GetMatchOffSet(offsets, lineText, lineText.Length);
                wrapMatchEnd = WrappedLineFromChar(matchLength, line);
            }
            // Saves the row on which the selection ends for the next call's row test.
            lastWrappedSearchLine = wrapMatchEnd;
            var scrollLine = ScrollbarByLine(line) + (wrapMatchEnd - 1);
            var wrapMatchStart = WrappedLineFromChar(position, line);
            // Scrolls only when the end row is outside the visible rows, using the same bounds as
            // AddSearchMatch; Num.Between clamps the new value to the scrollbar's range.
            if (scrollLine < scrollBar.Value - shownLines + 2 || scrollLine > scrollBar.Value)
            {
                scrollBar.Value = Num.Between(scrollLine, scrollBar.Minimum, scrollBar.Maximum);
            }
            var wrappedLine = WrappedLineFromLine(line);
            if (wrappedLine > -1)
            {
                // Unlike AddSearchMatch, this item is not flagged Highlight.
                selectionItems.Add(new SelectionItem());
                var index = selectionItems.Count - 1;
                selectionItems[index].SelectionScrollStart = line;
                selectionItems[index].SelectionScrollEnd = line;
                selectionItems[index].SelectionScrollStartChar = position;
                selectionItems[index].SelectionScrollEndChar = position + matchLength;
                selectionItems[index].SelectionStartLine = wrappedLine + (wrapMatchStart - 1);
                selectionItems[index].SelectionEndLine = wrappedLine + (wrapMatchEnd - 1);
                int logicalLine;
                selectionItems[index].SelectionStartChar = FindLogicalChar(position, wrappedLine, out logicalLine);
                var lineItem = selectionItems[index];
                var endChar = FindLogicalChar(position + matchLength, wrappedLine, out logicalLine);
                int endAdjust;
                if (wrapMatchEnd == wrapMatchStart)
                {
                    endAdjust = 0;
                }
                else
                {
                    endAdjust = 1;
                }
                lineItem.SelectionEndChar = endChar - endAdjust;
            }
            Invalidate();
            return true;
        }

        /// <summary>
        /// Maps a plain-text position to a display position by adding one for each icon offset at
        /// or below it. Each offset is compared with the position as already shifted, which relies
        /// on the offsets being in ascending order, as they are built. With offsets [0, 2],
        /// position 3 becomes 4 and then 5, the place of "d" in icon, a, b, icon, c, d.
        /// </summary>
        private static int GetMatchOffSet(List<int> offsets, string text, int pos)
        {
            for (var i = 0; i < offsets.Count; i++)
            {
                if (offsets[i] <= pos)
                {
                    pos++;
                }
            }
            return pos;
        }

        /// <summary>
        /// With no selection items it returns at once and leaves both text buffers as they were.
        /// Otherwise it empties both buffers and draws each item through the per-item overload.
        /// After each item, a newline is appended to each buffer that already holds text.
        /// </summary>
        private void DrawSelection(IntPtr hdc)
        {
            if (selectionItems.Count == 0)
            {
                return;
            }
            selectedTextFormatted.Length = 0;
            selectedText.Length = 0;
            for (var i = 0; i < selectionItems.Count; i++)
            {
                DrawSelection(hdc, selectionItems[i]);
                if (selectedTextFormatted.Length > 0 && i < selectionItems.Count)
                {
                    selectedTextFormatted.Append(Environment.NewLine);
                }
                if (selectedText.Length > 0 && i < selectionItems.Count)
                {
                    selectedText.Append(Environment.NewLine);
                }
            }
        }
    }
}
