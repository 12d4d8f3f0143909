/*
 * Keeps a window's buffer of formatted lines (arrays of MessageToken), works out how each line
 * wraps to the control's width, builds the wrapped rows around the scroll position, and raises
 * scroll notifications for plugins and scripts. InsertLine, RemoveLines and ReplaceLine change
 * formattedLines, and keep the inline-image download queue and preview images in step with the
 * line indexes. MeasureLines runs WordWrap on each token to count a line's wrapped rows and stores
 * the count in the first token's Lines. ScrollbarMeasureLines relies on those counts to move
 * CurrentLine/currentWrappedLine by the scrollbar change, then wraps lines again with
 * ScrollWordWrap to fill the lines list from the bottom up, and finally maps selections onto the
 * rows. The three wrap methods share the same rules for fitting, breaking at spaces and placing
 * images, so a change to one usually has to be made in the others too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Plugins;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Controls {

    public sealed partial class TextView : Control {

        #region Scroll Fix
        /// <summary>
        /// Runs on every scroll. It returns at once without a window, and otherwise notifies the
        /// plugin host before any script work, so plugins still hear about the scroll when
        /// scripting events or MSCROLL are disabled.
        /// </summary>
        private void OnScrolling() {
            if (formWindow == null) { return; }

            // The unread-message state is refreshed only when the tree bar option ties unread
            // tracking to the scrollbar.
            if (Treebar.UnreadFollowsScrollbar) {
                formWindow.UpdateUnreadMessages();
            }

            Plugins.PluginControl.PluginHostv2.SendWindowBufferScrolled(formWindow.WindowWrapperv2);

            // MSCROLL Event
            if (!Scripting.Events || !Scripting.Mscroll) { return; }
            // The user is looked up by the window's own name in the server's Users table and is
            // null when there is no server or no such entry.
            var channel = Scripting.FindChannel(formWindow);
            var user = formWindow.Server != null &&
                       formWindow.Server.Users.ContainsKey(formWindow.WindowName)
                           ? formWindow.Server.Users[formWindow.WindowName]
                           : null;
            // The access-level check is made against the local nick with a "!*@*" wildcard mask,
            // taking QuickConnect.Nick when the window has no server.
            var prefix = (formWindow.Server != null ? formWindow.Server.Nick : QuickConnect.Nick) + "!*@*";
            var lastCheckedEvent = string.Empty;
            for (var i = 0; i < Scripting.OnEvents.Count; i++) {
                var coreScript = Scripting.OnEvents[i];
                // TriggerParams[0] is the access level, [1] the event name and [2] the window
                // pattern. An entry is skipped if it has the same FullPath as the last handler
                // that matched, has no trigger params, is not MSCROLL, is in a disabled group or
                // fails the access check.
                if (Strings.Compare(lastCheckedEvent, coreScript.FullPath, true) ||
                    coreScript.TriggerParams == null ||
                    !Strings.Compare(coreScript.TriggerParams[1], "MSCROLL", true) ||
                    !Grouping.CheckGroup(coreScript) ||
                    !UserAccessLevels.CheckAccessLevel(coreScript.TriggerParams[0], prefix, out var userAccess)) {
                    continue;
                }
                // The window pattern is evaluated before matching, and IsWindowTok also returns
                // the matchKey that the handler receives as $matchkey.
                var param2 = Scripting.EvalParameter(coreScript.TriggerParams[2], coreScript.FullPath,
                    channel, user, formWindow.Server, formWindow.Name, lastWord, string.Empty, string.Empty);
                if (!Tokens.IsWindowTok(formWindow.WindowType, formWindow.WindowName, param2, out var matchKey)) {
                    continue;
                }
                // This is set only after a full match, so a later entry whose FullPath equals the
                // most recently matched one is skipped by the first check.
                lastCheckedEvent = coreScript.FullPath;
                // The lookup ignores case, and $clevel is the level with any leading '+' signs
                // removed.
                var eventVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    {"$ulevel", userAccess},
                    {"$clevel", coreScript.TriggerParams[0].TrimStart('+')},
                    {"$matchkey", matchKey}
                };
                var script = new Script(coreScript);
                long eventId;
                // Event ids count upward. Once the shared counter reaches long.MaxValue - 1, this
                // event gets id 0 instead of incrementing the counter.
                if (Scripting.EventId != long.MaxValue - 1) {
                    eventId = Scripting.EventId + 1;
                    Scripting.EventId = eventId;
                }
                else {
                    eventId = 0;
                }
                Scripting.OnEvent(script, "MSCROLL", eventId,
                    string.Empty, user, channel, formWindow.Server, formWindow.Name, new string[0], new string[0], new string[0], new string[0], new string[0], new string[0], eventVars, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
            }
        }
        #endregion

        #region Formatted Lines

        /// <summary>
        /// Any pending image download for this window whose target Index is at or after the insert
        /// position is shifted down by one, so it still points at its own line. For example,
        /// inserting at 5 moves Index 5 to 6 and leaves Index 4 alone.
        /// </summary>
        internal void InsertLine(int index, MessageToken[] messageTokens) {
            if (InlineImages.InlineImagesInWindow(formWindow)) {
                for (var i = 0; i < InlineImages.DownloadImageItems.Count; i++) {
                    for (var k = 0; k < InlineImages.DownloadImageItems[i].DownloadImageWindows.Count; k++) {
                        if (ReferenceEquals(InlineImages.DownloadImageItems[i].DownloadImageWindows[k].FormWindow, formWindow) && index <= InlineImages.DownloadImageItems[i].DownloadImageWindows[k].Index) {
                            InlineImages.DownloadImageItems[i].DownloadImageWindows[k].Index = InlineImages.DownloadImageItems[i].DownloadImageWindows[k].Index + 1;
                        }
                    }
                }
            }

            // The line is inserted only after the queue indexes are adjusted, though the
            // adjustment does not read formattedLines.
            formattedLines.Insert(index, messageTokens);
        }

        /// <summary>
        /// RemoveUrl must run before RemoveRange because it reads the tokens of the lines being
        /// removed. Passing force releases preview images even when inline images are off for the
        /// window.
        /// </summary>
        internal void RemoveLines(int start, int count, bool force) {
            if (formattedLines.Count == 0) {
                return;
            }

            RemoveUrl(start, count, true, force);
            formattedLines.RemoveRange(start, count);
        }

        /// <summary>
        /// The old line's preview images are released through RemoveUrl before its tokens are
        /// overwritten.
        /// </summary>
        internal void ReplaceLine(int index, MessageToken[] messageTokens) {
            RemoveUrl(index, 1, true, false);
            formattedLines[index] = messageTokens;
        }

        /// <summary>
        /// Reloads each preview at InlineImageHeight and sets how many text rows it spans. The
        /// count goes on both the preview token and the line's first token, which MeasureLines
        /// leaves untouched for preview lines. ResizeMessages then re-lays out the buffer.
        /// </summary>
        internal void UpdateAllPreviews() {
            if (!InlineImages.InlineImagesInWindow(formWindow)) { return; }
            for (var i = formattedLines.Count - 1; i >= 0; i--) {
                for (var j = 0; j < formattedLines[i].Length; j++) {
                    if ((formattedLines[i][j].Type & TokenType.PicturePreview) != TokenType.PicturePreview) {
                        continue;
                    }

                    var image = InlineImages.GetPreview(formWindow, formattedLines[i][j].Text, InlineImageHeight);
                    if (image == null || image.Image == null) {
                        continue;
                    }

                    image.LineHeight = InlineImageHeight;
                    // Rows are rounded up. An image 250 pixels tall with InlineImageHeight 100
                    // spans ceil(2.5) = 3 rows.
                    var lines = (short)Math.Ceiling(image.Size.Height / (double)InlineImageHeight);
                    formattedLines[i][0].Lines = lines;
                    formattedLines[i][j].Lines = lines;
                }
            }
            ResizeMessages();
        }

        /// <summary>
        /// Lines are visited from the end, so removing line i does not shift lines not yet visited.
        /// After a line is removed the inner loop breaks, because that line's tokens are gone.
        /// </summary>
        internal void RemoveUrl(string url) {
            for (var i = formattedLines.Count - 1; i >= 0; i--) {
                for (var j = 0; j < formattedLines[i].Length; j++) {
                    if ((formattedLines[i][j].Type & TokenType.PicturePreview) != TokenType.PicturePreview ||
                        !Strings.Compare(formattedLines[i][j].Text, url, true)) { continue; }
                    RemoveLines(i, 1, true);
                    break;
                }
            }
            ResizeMessages();
        }

        /// <summary>
        /// Uses the same backward walk as RemoveUrl(string), but removes every line that holds any
        /// preview token.
        /// </summary>
        internal void RemoveAllPreviews() {
            for (var i = formattedLines.Count - 1; i >= 0; i--) {
                for (var j = 0; j < formattedLines[i].Length; j++) {
                    if ((formattedLines[i][j].Type & TokenType.PicturePreview) != TokenType.PicturePreview) { continue; }
                    RemoveLines(i, 1, true);
                    break;
                }
            }
            ResizeMessages();
        }

        private void RemoveUrl(int start, int count, bool adjustQueue, bool force) {
            if (!InlineImages.InlineImagesInWindow(formWindow) && !force) { return; }
            for (var i = start; i < start + count; i++) {
                if (i < 0 || i >= formattedLines.Count) {
                    continue;
                }

                for (var j = 0; j < formattedLines[i].Length; j++) {
                    if ((formattedLines[i][j].Type & TokenType.PicturePreview) == TokenType.PicturePreview) {
                        InlineImages.RemoveUrl(formWindow, formattedLines[i][j].Text, InlineImageHeight);
                    }
                }
                // Update download queue
                if (!adjustQueue) {
                    continue;
                }

                for (var j = 0; j < InlineImages.DownloadImageItems.Count; j++) {
                    // The threshold is based on start, not on i, so every pass over the range uses
                    // the same cutoff.
                    var startIndex = start + 1;
                    for (var k = 0; k < InlineImages.DownloadImageItems[j].DownloadImageWindows.Count; k++) {
                        if (ReferenceEquals(InlineImages.DownloadImageItems[j].DownloadImageWindows[k].FormWindow, formWindow) &&
                            startIndex <= InlineImages.DownloadImageItems[j].DownloadImageWindows[k].Index) {
                            InlineImages.DownloadImageItems[j].DownloadImageWindows[k].Index = InlineImages.DownloadImageItems[j].DownloadImageWindows[k].Index - 1;
                        }
                    }
                }
            }
        }
        #endregion

        #region Measure Lines
        /// <summary>
        /// Uses the same fitting rules as WordWrap but also adds up the characters consumed in
        /// count, and returns as soon as count passes num. At that point wrapcount is the row
        /// reached and size is the width still left on it.
        /// </summary>
        private void FindWordWrap(string text, IntPtr hdc, ref int size, Style fontStyle, ref short wrap, int width, short indent, TokenType type, int num, ref short wrapcount, ref int count, short lineCount) {
            // Wrapping is needed only when the token is wider than the space left on the current
            // row. Otherwise the tail of the method consumes it whole.
            if (width > size) {
                // An emoticon with a loaded image is never split. It starts a new row (wrapcount +
                // 1) and takes its width from that row.
                if (type == TokenType.Emoticon && Emoticons.EmoticonsInWindow(formWindow)) {
                    var imageItem = Emoticons.GetImage(formWindow, text, ImageHeight, false);
                    if (imageItem != null && imageItem.Image != null) {
                        size = NewMessageWidth(indent, out wrap);
                        wrap = 0;
                        wrapcount++;
                        size -= width;
                        return;
                    }
                }
                else {
                    // A preview starts a new row and advances wrapcount by the number of rows the
                    // image spans.
                    if (type == TokenType.PicturePreview) {
                        size = NewMessageWidth(indent, out wrap);
                        wrap = 0;
                        wrapcount += lineCount;
                        size -= width;
                        return;
                    }
                    if (type == TokenType.NickIcon) {
                        var imageItem = GetNickIcon(text);
                        if (imageItem != null && imageItem.Image != null) {
                            size = NewMessageWidth(indent, out wrap);
                            wrap = 0;
                            wrapcount++;
                            size -= width;
                            return;
                        }
                        // A nick icon with no image is treated as empty text, so the loop below is
                        // skipped and nothing is counted.
                        text = String.Empty;
                    }
                }

                // MeasureString, limited to size, returns the fitted width and how many characters
                // fit. The loop stops on zero width, or when two fits in a row place no
                // characters, meaning not even one character fits on a fresh row.
                var lastCharCount = -1;
                while (text.Length > 0) {
                    int charCount;
                    var strSize = MeasureString(text, hdc, size, out charCount, fontStyle, true, (type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                    if (strSize == 0 || (charCount == 0 && lastCharCount == 0)) { return; }
                    lastCharCount = charCount;
                    if (charCount < text.Length) {
                        // The break moves back to the last space at or before the fit point, and
                        // the space stays on the current row. For "hello world" with 8 characters
                        // fitting, LastIndexOf gives 5, so "hello " stays and "world" wraps. A
                        // space at index 0 is ignored.
                        var lastSpace = text.LastIndexOf(' ', charCount);
                        if (lastSpace > 0) {
                            charCount = lastSpace + 1;
                        }
                        // If nothing fit, a new row is still started. lastCharCount stays 0 so
                        // that a second empty fit ends the loop.
                        if (charCount > 0) {
                            text = text.Remove(0, charCount);
                            count += charCount;
                            if (count > num) {
                                return;
                            }
                            lastCharCount = -1;
                        }

                        // NewMessageWidth gives the width of a continuation row for this indent
                        // and sets wrap to the matching offset.
                        size = NewMessageWidth(indent, out wrap);
                        wrapcount++;
                    }
                    else {
                        // The remaining text fits on the current row, so its measured width is
                        // taken from the space left.
                        count += text.Length;
                        wrap = 0;
                        size -= strSize;
                        text = String.Empty;
                    }
                }
                return;
            }

            // The token fits whole, so its stored width is used without measuring again.
            wrap = 0;
            size -= width;
            count += text.Length;
        }

        /// <summary>
        /// lines ends with the rows of CurrentLine. The rows of that line below currentWrappedLine
        /// are subtracted from the last index. With 40 rows, a line of 3 rows and
        /// currentWrappedLine 2, this gives 40 - 1 - (3 - 2) = 38.
        /// </summary>
        private int GetLastVisibleWrappedLine() {
            return lines.Count - 1 - (GetLineCount(CurrentLine) - currentWrappedLine);
        }

        /// <summary>
        /// Releases all eight style combinations of the message font, keyed by MessageFontSize +
        /// zoom, so only the fonts at the current zoom size are freed.
        /// </summary>
        private void MemoryCleanup() {
            Fonts.DestoryFont(MessageFont, MessageFontSize + zoom, FontStyle.Regular);
            Fonts.DestoryFont(MessageFont, MessageFontSize + zoom, FontStyle.Underline | FontStyle.Italic | FontStyle.Bold);
            Fonts.DestoryFont(MessageFont, MessageFontSize + zoom, FontStyle.Italic | FontStyle.Bold);
            Fonts.DestoryFont(MessageFont, MessageFontSize + zoom, FontStyle.Bold | FontStyle.Underline);
            Fonts.DestoryFont(MessageFont, MessageFontSize + zoom, FontStyle.Italic | FontStyle.Underline);
            Fonts.DestoryFont(MessageFont, MessageFontSize + zoom, FontStyle.Bold);
            Fonts.DestoryFont(MessageFont, MessageFontSize + zoom, FontStyle.Italic);
            Fonts.DestoryFont(MessageFont, MessageFontSize + zoom, FontStyle.Underline);
        }

        /// <summary>
        /// Adds the Reverse and ClassicTerm flags as requested, and measures the token's full width
        /// with no limit. The token's Text keeps every character, but U+E210 characters are removed
        /// before measuring. The width is stored as a short.
        /// </summary>
        private void AddMessageToken(IntPtr hdc, string text, Style fontStyle, short frontColor, short backColor, short lineColor, short rgblineColor, short indent, ICollection<MessageToken> list, short prefix, TokenType type, bool reverse, bool classic) {
            if (reverse) {
                type |= TokenType.Reverse;
            }
            if (classic) {
                type |= TokenType.ClassicTerm;
            }

            int charCount;
            var measuredText = text.Replace('\uE210'.ToString(CultureInfo.InvariantCulture), String.Empty);
            var messageItem = new MessageToken();
            messageItem.BackColor = backColor;
            messageItem.Color = frontColor;
            messageItem.LineColor = lineColor;
            messageItem.RgbLineColor = rgblineColor;
            messageItem.Font = fontStyle;
            messageItem.Text = text;
            messageItem.Type = type;
            // When DrawText is in use and the font lacks a glyph for the text, the token is
            // flagged MissingGlyphs. It is measured on that path here, and the wrap methods pass
            // the flag to MeasureString later.
            if (Messages.UseDrawText && !Fonts.DoesGlyphExist(measuredText, GetFontHandle(fontStyle), hdc)) {
                messageItem.Type = type | TokenType.MissingGlyphs;
                messageItem.Width = (short)MeasureString(measuredText, hdc, 0, out charCount, fontStyle, false, true);
            }
            else {
                messageItem.Width = (short)MeasureString(measuredText, hdc, 0, out charCount, fontStyle, false, false);
            }
            messageItem.Indent = indent;
            messageItem.Prefix = prefix;
            list.Add(messageItem);
        }

        /// <summary>
        /// Measuring lines for vertical rendering
        /// </summary>
        /// <param name="start">First line to measure</param>
        private void MeasureLines(int start, int end, bool resize) {
            // Counts wrapped rows for lines start to end - 1 and stores each count in the line's
            // first token. With resize set, the counters start from zero, and the line holding
            // scroll row scrollBar.Value - 1 becomes CurrentLine. Nothing is done until the back
            // buffer exists.
            if (bufferedGraphics == null || bufferedGraphics.Graphics == null) { return; }

            if (resize) {
                wrappedLineCount = 0;
                CurrentLine = 0;
                currentWrappedLine = 1;
            }

            // first is the wrapped-row index the scrollbar points at. WordWrap compares
            // wrappedLineCount with it to find the line and row to anchor on.
            var first = scrollBar.Value - 1;
            // The device context stays taken from the Graphics until ReleaseHdc at the end of the
            // method. No return happens in between.
            var hdc = bufferedGraphics.Graphics.GetHdc();

            var maxSize = messageWidth - Messages.LeftBorder;
            for (var realLine = start; realLine < end; realLine++) {
                if (resize && wrappedLineCount == first) {
                    CurrentLine = realLine;
                    currentWrappedLine = 1;
                }

                // Rows are counted from 1, the line's first row. WordWrap adds one for each break.
                short wrapcount = 1;
                var realChunk = formattedLines[realLine];
                var size = maxSize;
                short prefix = 0;
                var hasPreview = false;
                for (var i = 0; i < realChunk.Length; i++) {
                    var token = realChunk[i];
                    // In nick-column mode, a token that is not a prefix is padded out to
                    // internalColumnWidth; with a column of 120 and Prefix 90 the gap is 30, and a
                    // negative gap becomes 0. A prefix token uses up its own Prefix width instead.
                    if (useNickColumn && token.Prefix > -1) {
                        if ((token.Type & TokenType.Prefix) != TokenType.Prefix) {
                            var gap = (short)(internalColumnWidth - token.Prefix);
                            if (gap < 0) { gap = 0; }
                            size -= gap;
                            prefix += gap;
                        }
                        else {
                            size -= token.Prefix;
                            prefix += token.Prefix;
                        }
                    }
                    if ((token.Type & TokenType.PicturePreview) == TokenType.PicturePreview) {
                        // Don't wrap this for now
                        hasPreview = true;
                    }
                    // Continuation rows are indented by Indent times the average character width,
                    // or by MsgWrapWidth when the token has no indent. The U+E210 characters are
                    // removed, as they were when the width was measured.
                    WordWrap(token.Text.Replace('\uE210'.ToString(CultureInfo.InvariantCulture), String.Empty), hdc, ref size, token.Font, ref prefix, token.Width, token.Indent > 0 ? (short)(token.Indent * avgCharacterWidth) : Messages.MsgWrapWidth, token.Type, realLine, first, ref wrapcount, token.Lines);
                }
                // Preview lines keep the row count set by UpdateAllPreviews instead of the count
                // found here.
                if (realChunk.Length != 0 && !hasPreview) {
                    realChunk[0].Lines = wrapcount;
                }
                if (!hasPreview) {
                    // Don't count this since we end up with dupes when scrolling to this line
                    wrappedLineCount++;
                }
            }

            bufferedGraphics.Graphics.ReleaseHdc(hdc);
        }

        /// <summary>
        /// Measuring full scroll window screen
        /// </summary>
        private void ScrollbarMeasureLines() {
            // Works in three phases. It moves the anchor (CurrentLine, currentWrappedLine) by the
            // scrollbar change, rebuilds lines by wrapping from the anchor upward, then turns each
            // selection's buffer position into a row and character in lines.
            if (bufferedGraphics == null || bufferedGraphics.Graphics == null) { return; }
            // lines is cleared before the empty-buffer check, so an empty buffer leaves no stale
            // rows behind.
            lines.Clear();

            var height = 0;
            if (formattedLines.Count == 0) { return; }

            var hdc = bufferedGraphics.Graphics.GetHdc();
            var maxSize = messageWidth - Messages.LeftBorder;

            // lineCount is the change in scroll position in wrapped rows. It is negative for
            // scrolling up and positive for scrolling down, and each anchor step below moves it
            // one row toward 0.
            var lineCount = scrollBar.Value - scrollbarValue;
            if (lineCount < 0) {
                for (var realLine = CurrentLine; realLine > -1; realLine--) {
                    if (realLine < 0 || realLine >= formattedLines.Count) {
                        continue;
                    }

                    var realChunk = formattedLines[realLine];
                    var lineWrapped = realChunk.Length == 0 ? 0 : realChunk[0].Lines;

                    if (realLine == CurrentLine) {
                        for (var i = currentWrappedLine; i > 1; i--) {
                            currentWrappedLine--;
                            lineCount++;
                            if (lineCount >= 0) {
                                break;
                            }
                        }
                        if (lineCount >= 0) {
                            break;
                        }
                        continue;
                    }

                    CurrentLine = realLine;
                    currentWrappedLine = lineWrapped + 1;
                    for (var i = currentWrappedLine; i > 1; i--) {
                        currentWrappedLine--;
                        lineCount++;
                        if (lineCount >= 0) {
                            break;
                        }
                    }
                    if (lineCount >= 0) {
                        break;
                    }
                }
            }
            else if (lineCount > 0) {
                // Scrolling down moves to the end of CurrentLine's Lines, then enters each later
                // line at row 0 and counts upward through its rows.
                for (var realLine = CurrentLine; realLine < formattedLines.Count; realLine++) {
                    var realChunk = formattedLines[realLine];
                    var lineWrapped = realChunk.Length == 0 ? 0 : realChunk[0].Lines;

                    if (realLine == CurrentLine) {
                        for (var i = currentWrappedLine; i < lineWrapped; i++) {
                            currentWrappedLine++;
                            lineCount--;
                            if (lineCount <= 0) {
                                break;
                            }
                        }
                        if (lineCount > 0) {
                            continue;
                        }
                        break;
                    }

                    CurrentLine = realLine;
                    currentWrappedLine = 0;
                    for (var i = currentWrappedLine; i < lineWrapped; i++) {
                        currentWrappedLine++;
                        lineCount--;
                        if (lineCount <= 0) {
                            break;
                        }
                    }
                    if (lineCount <= 0) {
                        break;
                    }
                }
            }

            var foundunreadLine = -1;
            tmpUnreadline = -1;
            // One extra line's worth of rows is allowed past shownLines, so the latest line is
            // fully built even when the screen overflows.
            var lastMinutes = GetLineCount(CurrentLine);

            for (var realLine = CurrentLine; realLine > -1; realLine--) {
                if (realLine < 0 || realLine >= formattedLines.Count) {
                    continue;
                }

                var realChunk = formattedLines[realLine];
                // wrappedChunk holds the rows of one line. ScrollWordWrap swaps wrappedSubChunk
                // for a new row each time it breaks, so the caller always keeps adding to the
                // newest row.
                var wrappedChunk = new List<List<WrappedToken>>();
                var wrappedSubChunk = new List<WrappedToken>();

                wrappedChunk.Add(wrappedSubChunk);
                if (realChunk.Length != 0) {
                    // height counts the rows stored in Lines, not the rows built here. This is why
                    // MeasureLines has to have set those counts.
                    height += realChunk[0].Lines;
                }
                var size = maxSize;
                short prefix = 0;
                short wrapcount = 0;
                if (realLine == unreadLine) {
                    foundunreadLine = lines.Count;
                }
                foreach (var token in realChunk) {
                    if (useNickColumn && token.Prefix > -1) {
                        if ((token.Type & TokenType.Prefix) != TokenType.Prefix) {
                            var gap = (short)(internalColumnWidth - token.Prefix);
                            if (gap < 0) { gap = 0; }
                            size -= gap;
                            prefix += gap;
                        }
                        else {
                            size -= token.Prefix;
                            prefix += token.Prefix;
                        }
                    }
                    ScrollWordWrap(token.Text.Replace('\uE210'.ToString(CultureInfo.InvariantCulture), String.Empty), hdc, ref size, token.Font, realLine, ref prefix, token.Color, token.BackColor, token.LineColor, token.RgbLineColor, token.Width, token.Indent > 0 ? (short)(token.Indent * avgCharacterWidth) : Messages.MsgWrapWidth, token.Type, ref wrappedSubChunk, wrappedChunk, ref wrapcount, token.Lines);
                }
                if (realLine == unreadLine) {
                    foundunreadLine = lines.Count + wrappedChunk.Count;
                }
                // Rows are inserted at index 0 in reverse, so the line's rows keep their order
                // above the rows already built.
                for (var j = wrappedChunk.Count - 1; j > -1; j--) {
                    lines.Insert(0, wrappedChunk[j]);
                }

                if (height > shownLines + lastMinutes) { // Make sure the last minute is not missed between refreshes (this means we will fill the screen to the edge or past it)
                    break;
                }
            }
            if (foundunreadLine > -1) {
                tmpUnreadline = lines.Count - (Messages.UseSmallLineMarker ? 0 : 1) - foundunreadLine;
            }

            bufferedGraphics.Graphics.ReleaseHdc(hdc);

            // A selection's line stays -1 when its buffer line is not among the built rows.
            // FindLogicalChar returns a 1-based row within the line, which is why 1 is subtracted
            // when adding it to the line's first wrapped row.
            for (var i = 0; i < selectionItems.Count; i++) {
                var selectionItem = selectionItems[i];

                selectionItem.SelectionStartLine = -1;
                if (selectionItem.SelectionScrollStart > -1) {
                    var wrappedLine = WrappedLineFromLine(selectionItem.SelectionScrollStart);
                    if (wrappedLine > -1) {
                        int lineBreakStart;
                        selectionItem.SelectionStartChar = FindLogicalChar(selectionItem.SelectionScrollStartChar, wrappedLine, out lineBreakStart);
                        selectionItem.SelectionStartLine = wrappedLine + (lineBreakStart - 1);
                    }
                }

                selectionItem.SelectionEndLine = -1;
                if (selectionItem.SelectionScrollEnd > -1) {
                    var wrappedLine = WrappedLineFromLine(selectionItem.SelectionScrollEnd);
                    if (wrappedLine > -1) {
                        int lineBreakEnd;
                        selectionItem.SelectionEndChar = FindLogicalChar(selectionItem.SelectionScrollEndChar, wrappedLine, out lineBreakEnd);
                        selectionItem.SelectionEndLine = wrappedLine + (lineBreakEnd - 1);
                        //Adjust end char for if it's a copy (redundant except for word wrapped)
                        if (selectionItem.SelectionStartLine != selectionItem.SelectionEndLine) {
                            selectionItem.SelectionEndChar++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts rows only and builds nothing. Each new row increments wrappedLineCount, and the
        /// row where it equals firstVisibleLine becomes CurrentLine and currentWrappedLine.
        /// </summary>
        private void WordWrap(string text, IntPtr hdc, ref int size, Style fontStyle, ref short wrap, int width, short indent, TokenType type, int realLine, int firstVisibleLine, ref short wrapcount, short lineCount) {
            // A preview is checked first, without any width test. It takes lineCount rows, and
            // each of those rows can become the anchor.
            if (type == TokenType.PicturePreview) {
                size = NewMessageWidth(indent, out wrap);
                for (var i = 0; i < lineCount; i++) {
                    wrapcount++;
                    wrappedLineCount++;
                    if (wrappedLineCount == firstVisibleLine) {
                        CurrentLine = realLine;
                        currentWrappedLine = wrapcount;
                    }
                }
                return;
            }

            if (width > size) {
                // An emoticon with an image, or a nick icon with one, starts a new row, as in
                // FindWordWrap. Here that row also counts toward wrappedLineCount and the anchor.
                if (type == TokenType.Emoticon && Emoticons.EmoticonsInWindow(formWindow)) {
                    var imageItem = Emoticons.GetImage(formWindow, text, ImageHeight, false);
                    if (imageItem != null && imageItem.Image != null) {
                        size = NewMessageWidth(indent, out wrap);
                        wrap = 0;
                        wrapcount++;
                        wrappedLineCount++;
                        if (wrappedLineCount == firstVisibleLine) {
                            CurrentLine = realLine;
                            currentWrappedLine = wrapcount;
                        }
                        size -= width;
                        return;
                    }
                }
                else if (type == TokenType.NickIcon) {
                    var imageItem = GetNickIcon(text);
                    if (imageItem != null && imageItem.Image != null) {
                        size = NewMessageWidth(indent, out wrap);
                        wrap = 0;
                        wrapcount++;
                        wrappedLineCount++;
                        if (wrappedLineCount == firstVisibleLine) {
                            CurrentLine = realLine;
                            currentWrappedLine = wrapcount;
                        }
                        size -= width;
                        return;
                    }
                    // A nick icon with no image counts as empty text, so no rows are added.
                    text = String.Empty;
                }

                var lastCharCount = -1;
                while (text.Length > 0) {
                    int charCount;
                    var stringWidth = MeasureString(text, hdc, size, out charCount, fontStyle, true, (type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                    if (stringWidth == 0 || (charCount == 0 && lastCharCount == 0)) { return; } // last check is for safety (characters too long to fit in the window, example below:
                    //woooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooa
                    lastCharCount = charCount;
                    if (charCount < text.Length) {
                        // Breaks fall on the last space at or before the fit point. The rule is
                        // the same as in FindWordWrap, so both place breaks at the same
                        // characters.
                        var lastSpace = text.LastIndexOf(' ', charCount);
                        if (lastSpace > 0) {
                            charCount = lastSpace + 1;
                        }
                        if (charCount > 0) {
                            text = text.Remove(0, charCount);
                            lastCharCount = -1;
                        }

                        // Every break, even one where no characters fit, starts a row that counts
                        // toward the anchor check.
                        size = NewMessageWidth(indent, out wrap);
                        wrapcount++;
                        wrappedLineCount++;
                        if (wrappedLineCount == firstVisibleLine) {
                            CurrentLine = realLine;
                            currentWrappedLine = wrapcount;
                        }
                    }
                    else {
                        wrap = 0;
                        size -= stringWidth;
                        text = String.Empty;
                    }
                }
                return;
            }

            wrap = 0;
            size -= width;
        }

        /// <summary>
        /// Uses the same fitting rules as WordWrap but outputs WrappedTokens. list is the current
        /// row and list2 holds the rows of the line. A break adds a new list to list2 and reassigns
        /// list through ref, so the caller goes on adding to it.
        /// </summary>
        private void ScrollWordWrap(string text, IntPtr hdc, ref int size, Style fontStyle, int parentLine, ref short wrap, short frontColor, short backColor, short lineColor, short rgblineColor, short width, short indent, TokenType type, ref List<WrappedToken> list, ICollection<List<WrappedToken>> list2, ref short wrapcount, short lineCount) {
            // The preview token is placed on the current row. Then lineCount - 1 empty rows are
            // added so the image takes up its full height in rows.
            if (type == TokenType.PicturePreview) {
                size = NewMessageWidth(indent, out wrap);
                wrap = 0;
                AddWrappedToken(backColor, frontColor, lineColor, rgblineColor, fontStyle, text, parentLine, wrap, type, list, width);
                for (var i = 1; i < lineCount; i++) {
                    list = new List<WrappedToken>();
                    list2.Add(list);
                }
                wrapcount += lineCount;
                return;
            }

            if (width > size) {
                if (type == TokenType.Emoticon && Emoticons.EmoticonsInWindow(formWindow)) {
                    var imageItem = Emoticons.GetImage(formWindow, text, ImageHeight, false);
                    if (imageItem != null && imageItem.Image != null) {
                        // An emoticon with an image starts its own new row, followed by lineCount
                        // - 1 empty rows. wrapcount goes up by just one here.
                        size = NewMessageWidth(indent, out wrap);
                        list = new List<WrappedToken>();
                        list2.Add(list);
                        AddWrappedToken(backColor, frontColor, lineColor, rgblineColor, fontStyle, text, parentLine, wrap, type, list, width);
                        for (var i = 1; i < lineCount; i++) {
                            list = new List<WrappedToken>();
                            list2.Add(list);
                        }
                        wrap = 0;
                        wrapcount++;
                        size -= width;
                        return;
                    }
                }
                else if (type == TokenType.NickIcon) {
                    var imageItem = GetNickIcon(text);
                    if (imageItem != null && imageItem.Image != null) {
                        // A nick icon with an image is placed the same way as an emoticon. Without
                        // an image its text is cleared below and no token is added.
                        size = NewMessageWidth(indent, out wrap);
                        list = new List<WrappedToken>();
                        list2.Add(list);
                        AddWrappedToken(backColor, frontColor, lineColor, rgblineColor, fontStyle, text, parentLine, wrap, type, list, width);
                        for (var i = 1; i < lineCount; i++) {
                            list = new List<WrappedToken>();
                            list2.Add(list);
                        }
                        wrap = 0;
                        wrapcount++;
                        size -= width;
                        return;
                    }
                    text = String.Empty;
                }

                var lastCharCount = -1;
                while (text.Length > 0) {
                    int charCount;
                    var strSize = (short)MeasureString(text, hdc, size, out charCount, fontStyle, true, (type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                    if (strSize == 0 || (charCount == 0 && lastCharCount == 0)) { return; } // last check is for safety (characters too long to fit in the window, example below:
                    //woooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooooa
                    lastCharCount = charCount;
                    if (charCount < text.Length) {
                        var lastSpace = text.LastIndexOf(' ', charCount);
                        if (lastSpace > 0) {
                            charCount = lastSpace + 1;
                        }
                        if (charCount > 0) {
                            int charCount2;
                            // The piece kept on the current row is measured again on its own, so
                            // the stored width matches the text actually drawn on that row.
                            AddWrappedToken(backColor, frontColor, lineColor, rgblineColor, fontStyle, text.Substring(0, charCount), parentLine, wrap, type, list, (short)MeasureString(text.Substring(0, charCount), hdc, size, out charCount2, fontStyle, true, (type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs));
                            text = text.Remove(0, charCount);
                            lastCharCount = -1;
                        }

                        // A new row always starts after a break, even if nothing fit. The rest of
                        // the text goes on to be measured against the continuation width.
                        size = NewMessageWidth(indent, out wrap);
                        list = new List<WrappedToken>();
                        list2.Add(list);
                        wrapcount++;
                    }
                    else {
                        // The rest fits, so it goes on the current row with the width already
                        // measured.
                        AddWrappedToken(backColor, frontColor, lineColor, rgblineColor, fontStyle, text, parentLine, wrap, type, list, strSize);
                        wrap = 0;
                        size -= strSize;
                        text = String.Empty;
                    }
                }
                return;
            }

            // The whole token fits and is added unsplit with its stored width.
            AddWrappedToken(backColor, frontColor, lineColor, rgblineColor, fontStyle, text, parentLine, wrap, type, list, width);
            wrap = 0;
            size -= width;
        }
        #endregion
    }
}
