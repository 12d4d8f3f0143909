/*
 * Partial TextView holding the internal operations that feed, format, search, scroll and size a
 * scrolling message view drawn through a shared off-screen buffer. Font setup reads GDI text
 * metrics from that buffer's device context and stores the line heights and character widths that
 * later measuring, resizing and scrolling depend on, so CreateFont has to run before lines are
 * formatted. Incoming lines either go straight through FormatLine and MeasureLines or wait in
 * lineQueue for paintTimer, and each path that changes lines recomputes the scrollbar with
 * blockPaint raised. Searches keep their position in lastSearchLine, lastWrappedSearchLine and
 * lastSearchChar, so repeated calls continue from the previous match instead of restarting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    public sealed partial class TextView : Control
    {
        #region Method overloads

        /// <summary>
        /// Rebuilds all sixteen style fonts for the given face and size, reads their metrics from
        /// the buffered device context, then re-lays out every stored line with the new sizes.
        /// Existing URL marks are removed across all of formattedLines before anything about the
        /// font changes.
        /// </summary>
        internal void CreateFont(string font, int size, FontStyle fontStyle)
        {
            MemoryCleanup();
            RemoveUrl(0, formattedLines.Count, false, false);

            MessageFont = font;
            MessageFontSize = size;
            MessageFontStyle = fontStyle;

            try
            {
				// The FontStyle flag value is converted to the internal Style enum through a byte;
				// if that conversion throws, Regular is used instead.
				messageFontStyle = (Style)(byte)(int)fontStyle;
            }
            catch
            {
                messageFontStyle = Style.Regular;
            }

            // Every variant uses the stored size plus the current zoom offset, so size 10 with
            // zoom 2 creates each font at size 12.
            var overrideSize = MessageFontSize + zoom;
            // style1 to style16 cover each combination of bold, italic, underline and strikeout,
            // but the numbering does not follow flag order, so a style's width must be read from
            // its own named field rather than by position.
            style1 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Regular, bufferedGraphics.Graphics);
            style2 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Bold, bufferedGraphics.Graphics);
            style3 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Italic, bufferedGraphics.Graphics);
            style4 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Underline, bufferedGraphics.Graphics);
            style5 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Bold | FontStyle.Italic | FontStyle.Underline, bufferedGraphics.Graphics);
            style6 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Bold | FontStyle.Italic, bufferedGraphics.Graphics);
            style7 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Bold | FontStyle.Underline, bufferedGraphics.Graphics);
            style8 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Italic | FontStyle.Underline, bufferedGraphics.Graphics);
            style9 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Strikeout, bufferedGraphics.Graphics);
            style10 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Bold | FontStyle.Strikeout, bufferedGraphics.Graphics);
            style11 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Italic | FontStyle.Strikeout, bufferedGraphics.Graphics);
            style12 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Underline | FontStyle.Strikeout, bufferedGraphics.Graphics);
            style13 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Bold | FontStyle.Italic | FontStyle.Underline | FontStyle.Strikeout, bufferedGraphics.Graphics);
            style14 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Bold | FontStyle.Italic | FontStyle.Strikeout, bufferedGraphics.Graphics);
            style15 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Bold | FontStyle.Underline | FontStyle.Strikeout, bufferedGraphics.Graphics);
            style16 = Utils.Fonts.CreateFont(MessageFont, overrideSize, FontStyle.Italic | FontStyle.Underline | FontStyle.Strikeout, bufferedGraphics.Graphics);

            // fixedsys is set when Utils.Strings.Compare matches the face name against FixedSys
            // ignoring case; fixedsysExcel is set when the name starts with FixedSys Excel, also
            // ignoring case.
            fixedsys = Utils.Strings.Compare("FixedSys", font, true);
            fixedsysExcel = font.StartsWith("FixedSys Excel", StringComparison.OrdinalIgnoreCase);

            // While this HDC is held, GDI+ drawing on bufferedGraphics.Graphics is not possible,
            // so it is released right after the space width is measured and before the relayout
            // calls at the end.
            var bufferedHdc = bufferedGraphics.Graphics.GetHdc();

            NativeMethods.Textmetric textmetric;
            // Each variant is selected into the HDC before GetTextMetrics, because the metrics
            // returned always describe the currently selected font.
            NativeMethods.SelectObject(bufferedHdc, style2);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth2 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style3);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth3 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style4);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth4 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style5);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth5 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style6);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth6 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style7);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth7 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style9);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth9 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style10);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth10 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style11);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth11 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style12);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth12 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style13);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth13 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style14);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth14 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style15);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth15 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            NativeMethods.SelectObject(bufferedHdc, style16);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);
            avgCharacterWidth16 = GetAverageCharWidth(textmetric.tmAveCharWidth);

            // style1 is selected last so that the pitch, maximum width, charset and height read
            // below all describe the regular font; the metrics read for style8 are replaced by
            // that call.
            NativeMethods.SelectObject(bufferedHdc, style8);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);

            NativeMethods.SelectObject(bufferedHdc, style1);
            NativeMethods.GetTextMetrics(bufferedHdc, out textmetric);

            // Check for the 'fixed-width' property in the font metrics to determine 
            // if the specified font is fixed width or proportional width.
            // We must also check if it the MS Gothic (Win10 default CJK font) since it is
            // a monospace font, however GDI does not recognise it as a fixed width font
            fixedwidth = !Utils.Sysinfo.Wine && (textmetric.tmPitchAndFamily & 1) == 0 &&
                         !Utils.Strings.Compare(MessageFont, "MS Gothic", true);

            // maxCharacterWidth is later used by ResizeMessages to keep room for two of the widest
            // characters beside the nick column.
            maxCharacterWidth = textmetric.tmMaxCharWidth;
            charset = textmetric.tmCharSet;
            avgCharacterWidth = GetAverageCharWidth(textmetric.tmAveCharWidth);

            // Worked example: tmHeight 16, Spacing 1 and PixelSpacing 2 give
            // lineHeightPixelSpacing 18 and lineHeight 16 + (16 / 2 * 1) + 2 = 26; the halving is
            // integer division, so an odd height of 15 adds 7 per spacing step.
            lineHeightPixelSpacing = textmetric.tmHeight + IRC.Client.Messages.PixelSpacing;
            realLineHeight = textmetric.tmHeight;
            lineHeight = textmetric.tmHeight + (textmetric.tmHeight / 2 * IRC.Client.Messages.Spacing) + IRC.Client.Messages.PixelSpacing;
            // A zero height would make the division for shownLines in ResizeMessages fail, so 8 is
            // used as the fallback.
            if (lineHeight == 0)
                lineHeight = 8;
            // Unlike the other widths, this one is the regular font's raw tmAveCharWidth and is
            // not passed through GetAverageCharWidth.
            avgCharacterWidth8 = textmetric.tmAveCharWidth;
            // Worked example: lineHeightPixelSpacing 18 and MarkerSize 4 give (18 + 4) / 2 = 11.
            lineHeight2 = (lineHeightPixelSpacing + IRC.Client.Messages.MarkerSize) / 2;

            int width;
            // spacesize is the pixel width of one space in the regular style, measured on the same
            // HDC as the metrics.
            spacesize = MeasureString(" ", bufferedHdc, 0, out width, Style.Regular, false, false);
            bufferedGraphics.Graphics.ReleaseHdc();

            // The column width, line measurements and resize all depend on the metrics just
            // stored, so they must run after them and after the HDC is released.
            ResetColumnWidth();
            ReMeasureLines();
            OnResize(new EventArgs());     
        }

        // Special function that will run the OnResize function without override properties
        internal void DoResize()
        {
            OnResize(new EventArgs());
        }

        /// <summary>
        /// Replaces nothing and appends every line of a UTF-8 file through FormatLineHdc, then sets
        /// UseNickColumn from what the file contained. Without a buffered Graphics there is no HDC
        /// to measure with, so it returns at once.
        /// </summary>
        internal void LoadFile(string file)
        {
            if (bufferedGraphics == null || bufferedGraphics.Graphics == null)
                return;

            var bufferedHdc = bufferedGraphics.Graphics.GetHdc();
            var useNickcolumn = false;

            try
            {
                // FileShare.Read lets the file stay open for reading by others while it is loaded.
                using (var fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var sr = new StreamReader(fs, Encoding.UTF8))
                {
                    // While not at the end of the file, read lines from the file.
                    while (sr.Peek() >= 0)
                    {
                        // ReadLine can still return null at the very end of the stream, so a null
                        // line is skipped rather than formatted.
                        var line = sr.ReadLine();
                        if (line == null)
                            continue;

                        short sub1col, sub2col;
                        // Utils.Logging.GetLineColor yields the text to format plus two colour
                        // values, which are passed on as the line colour and RGB colour.
                        line = Utils.Logging.GetLineColor(line, out sub1col, out sub2col);

                        // When nick columns are on for both display and logs, a line without the
                        // private-use marker U+E210 gets two of them prepended; the flag is raised
                        // only if at least one line already carried the marker.
                        if (IRC.Client.Messages.UseNickColumn && Utils.Logging.LogNickcolumn)
                        {
                            if (line.IndexOf('\uE210') < 0)
                                line = '\uE210'.ToString() + '\uE210' + line;
                            else
                                useNickcolumn = true;
                        }

                        // No indent, no insert index and no back colour are given, and isBottom is
                        // true for every line.
                        FormatLineHdc(bufferedHdc, line, -1, -1, sub1col, sub2col, -1, true, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure to open or read the file is reported as a client message in the
                // selected window; lines formatted before the failure stay in the view.
                IRC.Scripting.Scripting.ClientMessage("/viewlog: unable to open file '" + file + "' (" + ex.Message + ")",
                    IRC.Client.WindowControl.SelectedWindow, false, false);
            }
            finally
            {
                // Released in finally so the HDC is returned even when reading throws.
                bufferedGraphics.Graphics.ReleaseHdc(bufferedHdc);
            }

            // Disable the nicklist column width/position if the nicknames are the same width (for /viewlog)
            UseNickColumn = useNickcolumn;

            return;
        }

        #endregion

        #region Add message functions

        /// <summary>
        /// Formats a plain message with no indent or colours, keeping the view pinned to the end
        /// only if it was already there.
        /// </summary>
        internal void Add(string message)
        {
            FormatLine(message, -1, -1, -1, -1, -1, IsBottom, false);
        }

        /// <summary>
        /// Adds a line either immediately or through lineQueue, depending on whether paintTimer is
        /// already running, on RefreshTime and on how soon this call follows the previous one. When
        /// URLs are given they travel in a separate queue item right after the message item,
        /// carrying only Urls.
        /// </summary>
        internal void AddLine(string message, short indent, bool beep, short linecolor, short rgbcolor = -1, short backColor = -1,
                              List<Utils.Urls.UrlItem> urls = null, bool skipControlCodes = false)
        {
            // Milliseconds since Utils.Sysinfo.UptimeDate, compared with lasttick from the
            // previous call to measure the gap between lines.
            var currentTick = (long)(DateTime.Now - Utils.Sysinfo.UptimeDate).TotalMilliseconds;

            // While the timer is running, every new line is queued so that lines keep their order
            // with those still waiting.
            if (paintTimer.Enabled)
            {
                var lineQueueItem = new LineQueueItem
                                        {
                                            Message = message,
                                            Beep = beep,
                                            Indent = indent,
                                            LineColor = linecolor,
                                            RgbColor = rgbcolor,
                                            SkipControlCodes = skipControlCodes,
                                            LineBackColor = backColor
                                        };
                lineQueue.Add(lineQueueItem);

                if (urls != null)
                {
                    lineQueueItem = new LineQueueItem { Urls = urls };
                    lineQueue.Add(lineQueueItem);
                }
            }
            else
            {
                // No point using the paint timer event if the refresh rate is immediately or the rate is 
                // less than 1 millisecond behind the last line insert (for performance)
                // Better for client messages such as '/echo' and scripting '/var'
                if (IRC.Client.Messages.RefreshTime < 0)
                {
                    // A negative RefreshTime inserts at once; -1 also calls Update, which paints
                    // the invalidated area synchronously rather than on a later paint message.
                    InsertProfileLine(message, indent, beep, linecolor, rgbcolor, backColor, urls, skipControlCodes);
                    if (IRC.Client.Messages.RefreshTime == -1)
                        Update();
                }
                else
                {
                    var time = (int)(currentTick - lasttick);
                    if (time > 0 && time <= 100)
                    {
                        var lineQueueItem = new LineQueueItem
                                                {
                                                    Message = message,
                                                    Beep = beep,
                                                    Indent = indent,
                                                    LineColor = linecolor,
                                                    RgbColor = rgbcolor,
                                                    SkipControlCodes = skipControlCodes,
                                                    LineBackColor = backColor
                                                };
                        lineQueue.Add(lineQueueItem);

                        if (urls != null)
                        {
                            lineQueueItem = new LineQueueItem {Urls = urls};
                            lineQueue.Add(lineQueueItem);
                        }

                        // lastTimer records in UTC when the queue was last fed.
                        lastTimer = DateTime.UtcNow;

                        if (IRC.Client.Messages.RefreshTime == 0 && time != paintTimer.Interval)
                            paintTimer.Interval = time;

                        paintTimer.Start(); //start the timer
                    }
                    else
                        InsertProfileLine(message, indent, beep, linecolor, rgbcolor, backColor, urls, skipControlCodes);
                }
            }

            // Updated on every path, including the queued ones, so the next gap is always measured
            // from this call.
            lasttick = currentTick;
        }

        /// <summary>
        /// Formats one line at the end of the view, then updates unread tracking, measurement,
        /// column width, scrollbar, scrolling, sound, inline images and the text-added script
        /// event, in that order. Index -1 is passed to FormatLine, and the code then treats the
        /// last entry of formattedLines as the new line.
        /// </summary>
        private void InsertProfileLine(string message, short indent, bool beep, short linecolor, short rgbcolor,
                                       short backColor, List<Utils.Urls.UrlItem> urls, bool skipControlCodes)
        {
            // Captured before formatting so the scroll and beep decisions reflect where the view
            // was before the new line was added.
            var isBottom = IsBottom;
            var colindex = FormatLine(message, indent, -1, linecolor, rgbcolor, backColor, isBottom, skipControlCodes);

            var maxout = formattedLines.Count;
            if (formWindow != null)
            {
                if (Options.Options.MainForm.ActiveMdiChild != formWindow ||
                    !Options.Options.MainForm.IsActive)
                {
                    // Only the first unseen line while the window is inactive sets the unread
                    // markers; later lines leave them alone until lastUnreadLine is reset to -1.
                    if (lastUnreadLine == -1)
                    {
                        lastUnreadLine = maxout - 1;
                        unreadLine = maxout - 1;
                    }
                }
            }

            // Only the new last line is measured, not the whole buffer.
            MeasureLines(maxout - 1, maxout, false);
            SetColumnMaxWidth(colindex);

            // blockPaint suppresses painting while SetScrollbar changes scroll values, avoiding a
            // paint with half-updated state.
            blockPaint = true;
            SetScrollbar();
            blockPaint = false;

            // A view pinned to the end follows the new line unless the mouse is held down, so a
            // selection drag is not disturbed.
            if (isBottom && !mouseDown)
                ScrollEnd(false);
            else
                Invalidate();

            // The buffer sound plays only when the user is scrolled back in a channel, chat,
            // custom, private or status window, signalling text below the visible area.
            if (beep && !isBottom && formWindow != null &&
                (formWindow.WindowType == Utils.Enums.WindowType.Channel || formWindow.WindowType == Utils.Enums.WindowType.Chat ||
                 formWindow.WindowType == Utils.Enums.WindowType.Custom || formWindow.WindowType == Utils.Enums.WindowType.Private ||
                 formWindow.WindowType == Utils.Enums.WindowType.Status))
            {
                Utils.Highlights.PlayEventSound(Utils.Enums.SoundEvent.Buffer, string.Empty, null);
            }

            // Create inline images, if enabled
            if (urls != null) Utils.InlineImages.CheckUrls(urls, formWindow, true);

            // IsTriggering blocks re-entry, since a script handling the event may itself add text
            // and call back into this method.
            if (!IRC.Scripting.Scripting.Events || formWindow == null || formWindow.Server == null ||
                !IRC.Scripting.Scripting.TextAdded || IsTriggering)
                return;

            IsTriggering = true;
            
            // sends a script event with the connection id and the window name
            var oldEvent = IRC.Scripting.Scripting.OnSignal("adiirc_to_web_textadded",
                (formWindow.Server != null ? formWindow.Server.ConnectionId : "-1") + " " +
                (formWindow.WindowType == Utils.Enums.WindowType.Status ? "Status Window" : formWindow.WindowName),
                new Dictionary<string, IRC.Scripting.UserVariable>());

            // When OnSignal returns false, TextAdded is cleared, so later lines skip the event
            // until it is set again.
            if (!oldEvent) IRC.Scripting.Scripting.TextAdded = false;
            IsTriggering = false;
        }

        /// <summary>
        /// Inserts a new line at index, or replaces the existing one, and formats the message into
        /// it. With replace, the old line's wrapped-line count comes off wrappedLineCount first; an
        /// empty token array holds the slot until FormatLine fills it.
        /// </summary>
        internal void InsertReplaceLine(string message, short indent, int index, bool isBottom, bool replace,
                                        short linecolor, short rgblinecolor)
        {
            if (replace)
            {
                // A line with no tokens contributes no wrapped lines, so nothing is subtracted for
                // it.
                if (formattedLines[index].Length != 0)
                    wrappedLineCount -= formattedLines[index][0].Lines;

                ReplaceLine(index, new MessageToken[0]);
            }
            else
                InsertLine(index, new MessageToken[0]);

            var colindex = FormatLine(message, indent, index, linecolor, rgblinecolor, -1, isBottom, false);

            MeasureLines(index, index + 1, false);
            SetColumnMaxWidth(colindex);

            blockPaint = true;
            SetScrollbar();
            blockPaint = false;
            Invalidate();

            // When pinned to the end, the scrollbar moves forward by the new line's wrapped count
            // so the same content stays visible, clamped to the scrollbar range.
            if (!isBottom) return;
            MessageToken[] temptokens = formattedLines[index];

            if (temptokens.Length != 0)
                scrollBar.Value = Utils.Num.Between(scrollBar.Value + temptokens[0].Lines, scrollBar.Minimum,
                                                    scrollBar.Maximum);
        }

        #endregion

        #region Search functions

        internal bool SearchForward(string text, bool exact, bool regex, bool wildcard, bool highlightAll,
                                    bool selectAll)
        {
            if (String.IsNullOrEmpty(text))
            {
                ResetSearch(true);
                ScrollEnd(true);
                return true;
            }

            ClearSelection();

            // The text and options are stored so highlighting and later calls reuse them.
            lastSearchText = text;

            highlightAllMatches = highlightAll;
            exactMatch = exact;
            regexMatch = regex;
            wildcardMatch = wildcard;
            selectAllMatches = selectAll;
            metaRegexExt = null;
            wildcardRegex = null;

            if (regex)
            {
                try
                {
                    // Worked example: text foo with exact false becomes /(*UTF8)foo/si; exact
                    // drops the trailing i so the match is case-sensitive.
                    metaRegexExt = new ZensaLix.Utils.RegexExt.MetaRegexExt("/(*UTF8)" + text + "/s" + (exact ? string.Empty : "i"));
                }
                catch (Exception)
                {
                    metaRegexExt = null;
                }
                // A pattern that threw or was reported invalid ends the search with false and
                // leaves no compiled pattern behind.
                if (metaRegexExt == null || !metaRegexExt.ValidRegex)
                {
                    metaRegexExt = null;
                    return false;
                }
            }
            else if (wildcard)
            {
                try
                {
                    // The second argument asks for case-insensitive matching when exact is false;
                    // a throwing pattern returns false.
                    wildcardRegex = ZensaLix.Utils.RegexExt.MetaRegexExt.WildCard(text, !exact);
                }
                catch (Exception)
                {
                    wildcardRegex = null;
                    return false;
                }
            }

            var didhighlight = false;
            // Highlighting every match is independent of finding the next one; its result only
            // decides whether to repaint when no next match is found.
            if (highlightAll)
                didhighlight = HighlightAllMatches(text, exact, metaRegexExt, wildcardRegex, false);

            if (lastSearchLine == 0)
            {
                if (CombineSearchLine(0, text, exact, true, metaRegexExt, wildcardRegex, selectAll))
                    return true;
                ResetSearch(false);
            }
            else if (lastSearchLine < 1)
            {
                // Any position below 1 other than 0, such as -1 after a reset, also starts from
                // the last line.
                ResetSearch(false);
            }

            // Lines after lastSearchLine were already searched and are skipped; moving to a new
            // line clears the wrapped and character offsets so CombineSearchLine starts that line
            // from the beginning.
            for (var i = formattedLines.Count - 1; i > -1; i--)
            {
                if (lastSearchLine > -1 && i > lastSearchLine) continue;
                if (i != lastSearchLine)
                {
                    lastWrappedSearchLine = -1;
                    lastSearchChar = -1;
                }
                lastSearchLine = i;
                var combinedLine = CombineSearchLine(i, text, exact, true, metaRegexExt, wildcardRegex, selectAll);
				
                if (combinedLine)
                {
                    lastSearchLine = i;
                    return true;
                }
            }

            // Highlights may have changed even with no next match, so the view is repainted.
            if (didhighlight)
                Invalidate();
            return false;
        }

        internal bool SearchBackward(string text, bool exact, bool regex, bool wildcard, bool highlightAll,
                                     bool selectAll)
        {
            if (String.IsNullOrEmpty(text))
            {
                ResetSearch(true);
                ScrollEnd(true);
                return true;
            }

            ClearSelection();

            lastSearchText = text;

            highlightAllMatches = highlightAll;
            exactMatch = exact;
            regexMatch = regex;
            wildcardMatch = wildcard;
            selectAllMatches = selectAll;
            metaRegexExt = null;
            wildcardRegex = null;

            if (regex)
            {
                try
                {
                    metaRegexExt = new ZensaLix.Utils.RegexExt.MetaRegexExt("/(*UTF8)" + text + "/s" + (exact ? string.Empty : "i"));
                }
                catch (Exception)
                {
                    metaRegexExt = null;
                }

                if (metaRegexExt == null || !metaRegexExt.ValidRegex)
                {
                    metaRegexExt = null;
                    return false;
                }
            }
            else if (wildcard)
            {
                try
                {
                    wildcardRegex = ZensaLix.Utils.RegexExt.MetaRegexExt.WildCard(text, !exact);
                }
                catch (Exception)
                {
                    wildcardRegex = null;
                    return false;
                }
            }

            var didhighlight = false;
            if (highlightAll)
                didhighlight = HighlightAllMatches(text, exact, metaRegexExt, wildcardRegex, false);

            if (lastSearchLine == formattedLines.Count - 1)
            {
                if (CombineSearchLine(formattedLines.Count - 1, text, exact, false, metaRegexExt, wildcardRegex, selectAll))
                    return true;
                ResetSearch(false);
            }
            else if (lastSearchLine > formattedLines.Count - 1)
            {
                ResetSearch(false);
            }

            // Lines before lastSearchLine are skipped; entering a different line clears the
            // wrapped and character offsets.
            for (var i = 0; i < formattedLines.Count; i++)
            {
                if (lastSearchLine > -1 && i < lastSearchLine) continue;
                if (i != lastSearchLine)
                {
                    lastWrappedSearchLine = -1;
                    lastSearchChar = -1;
                }
                lastSearchLine = i;
                if (CombineSearchLine(i, text, exact, false, metaRegexExt, wildcardRegex, selectAll))
                {
                    lastSearchLine = i;
                    return true;
                }
            }

            if (didhighlight)
                Invalidate();
            return false;
        }

        /// <summary>
        /// Always clears the search position; with clearHighlightAll it also drops the stored text,
        /// options and compiled patterns, so later searches start without them.
        /// </summary>
        internal void ResetSearch(bool clearHighlightAll)
        {
            lastSearchChar = -1;
            lastSearchLine = -1;
            lastWrappedSearchLine = -1;
            if (clearHighlightAll)
            {
                lastSearchText = string.Empty;
                highlightAllMatches = false;
                exactMatch = false;
                regexMatch = false;
                wildcardMatch = false;
                selectAllMatches = false;
                metaRegexExt = null;
                wildcardRegex = null;
            }
        }

        #endregion

        #region Select/Scroll functions

        /// <summary>
        /// Empties both selection text buffers and the selection item list, then repaints so no
        /// highlight remains.
        /// </summary>
        internal void ClearSelection()
        {
            selectedTextFormatted.Length = 0;
            selectedText.Length = 0;
            selectionItems.Clear();
            Invalidate();
        }

        /// <summary>
        /// Moves the view to the last wrapped line; does nothing while no wrapped lines exist.
        /// OnScrolling is raised only when trigger is true.
        /// </summary>
        internal void ScrollEnd(bool trigger)
        {
            if (wrappedLineCount <= 0)
                return;

            CurrentLine = formattedLines.Count - 1;
            // currentWrappedLine is set to the wrapped-line count of the last line, pointing at
            // its final row.
            currentWrappedLine = GetLineCount(CurrentLine);
            scrollbarValue = Utils.Num.Between(wrappedLineCount, scrollBar.Minimum, scrollBar.Maximum);

            // The scrollbar is assigned only when the value changes, avoiding a redundant change
            // for the same value.
            if (scrollBar.Value != scrollbarValue)
                scrollBar.Value = scrollbarValue;

            Invalidate();
            if (trigger)
                OnScrolling();
        }

        /// <summary>
        /// Moves the view up by the given number of wrapped lines, clamped to the scrollbar range.
        /// </summary>
        internal void ScrollUp(int lines)
        {
            if (wrappedLineCount == 0)
                return;

            // An auto-hidden scrollbar is shown first so the scroll is visible.
            if (scrollBar.AutoHide && !scrollBar.Visible)
                ToggleScrollbar(true);

            var val = scrollBar.Value - lines;
            scrollBar.Value = Utils.Num.Between(val, scrollBar.Minimum, scrollBar.Maximum);
            OnScrolling();
        }

        /// <summary>
        /// Moves the view down by the given number of wrapped lines, never past wrappedLineCount.
        /// </summary>
        internal void ScrollDown(int lines)
        {
            if (wrappedLineCount == 0)
                return;

            if (scrollBar.AutoHide && !scrollBar.Visible)
                ToggleScrollbar(true);

            var val = scrollBar.Value + lines;
            // wrappedLineCount is applied before the scrollbar range clamp, so the tighter of the
            // two limits wins.
            if (val > wrappedLineCount)
                val = wrappedLineCount;

            scrollBar.Value = Utils.Num.Between(val, scrollBar.Minimum, scrollBar.Maximum);
            OnScrolling();
        }

        /// <summary>
        /// Worked example: Value 100, LargeChange 20, one page gives 100 - 20 + 1 = 81, so one line
        /// from the previous page stays in view.
        /// </summary>
        internal void ScrollPageUp(int pages)
        {
            if (wrappedLineCount == 0)
                return;

            var val = scrollBar.Value - (scrollBar.LargeChange * pages) + 1;

            scrollBar.Value = Utils.Num.Between(val, scrollBar.Minimum, scrollBar.Maximum);
            OnScrolling();
        }

        internal void ScrollPageDown(int pages)
        {
            if (wrappedLineCount == 0)
                return;

            // Worked example: Value 100, LargeChange 20, one page gives 100 + 20 - 1 = 119, then
            // capped at wrappedLineCount and clamped to the scrollbar range.
            var val = scrollBar.Value + (scrollBar.LargeChange * pages) - 1;
            if (val > wrappedLineCount)
                val = wrappedLineCount;

            scrollBar.Value = Utils.Num.Between(val, scrollBar.Minimum, scrollBar.Maximum);
            OnScrolling();
        }

        #endregion

        #region Miscellaneous functions

        /// <summary>
        /// Recomputes the message area from the client size, reallocates the off-screen buffer when
        /// that size changes, remeasures every line and restores the scrollbar. Returns at once
        /// when disposed or without a buffer context.
        /// </summary>
        internal void ResizeMessages()
        {
            if (IsDisposed || bufferedGraphicsContext == null)
                return;

            var hasBottom = IsBottom;
            messageWidth = ClientRectangle.Width - ScrollbarWidth;
            messageHeight = ClientRectangle.Height;

            // With a nick column, the area is kept at least as wide as the column plus two of the
            // widest characters, even if that exceeds the client width.
            if (useNickColumn && messageWidth < internalColumnWidth + maxCharacterWidth * 2)
                messageWidth = internalColumnWidth + maxCharacterWidth * 2;

            // A 1x1 minimum keeps buffer allocation and the division below valid when the control
            // is collapsed.
            if (messageWidth < 1) messageWidth = 1;
            if (messageHeight < 1) messageHeight = 1;

            var newRec = new Rectangle(0, 0, messageWidth, messageHeight);
            var newSize = new Size(messageWidth, messageHeight);
            // The buffer is recreated only when the context's maximum size differs from the new
            // size; the old buffer is disposed first.
            if (bufferedGraphics == null || (bufferedGraphicsContext != null && (bufferedGraphicsContext.MaximumBuffer.Width != newSize.Width || bufferedGraphicsContext.MaximumBuffer.Height != newSize.Height)))
            {
                if (bufferedGraphics != null)
                    bufferedGraphics.Dispose();
                
                bufferedGraphicsContext.MaximumBuffer = newSize;
                using (var g = CreateGraphics())
                {
                    bufferedGraphics = bufferedGraphicsContext.Allocate(g, newRec);
                    Utils.Drawing.ResetGraphics(bufferedGraphics.Graphics);
                }
            }

            // Worked example: height 300 and lineHeight 26 give 300 / 26 + 1 = 12 lines, counting
            // a partly visible one.
            shownLines = messageHeight / lineHeight + 1;
            // All lines are remeasured because wrapping depends on the new width.
            MeasureLines(0, formattedLines.Count, true);

            blockPaint = true;
            SetScrollbar();

            // Scrolling to the end while blockPaint is still raised keeps the view pinned, based
            // on the position captured before the resize.
            if (hasBottom) ScrollEnd(false);

            blockPaint = false;
            Invalidate();
        }

        /// <summary>
        /// Reapplies the current column width so the clamping in SetColumnWidth runs again; a
        /// resize only follows when clamping changes the value.
        /// </summary>
        internal void ResetColumnWidth()
        {
            SetColumnWidth(internalColumnWidth);
        }

        /// <summary>
        /// Sets the nick column width, clamped to the visible client area, and raises OnResize only
        /// when the width actually changes. Clamping is skipped while the control is hidden or has
        /// no size.
        /// </summary>
        internal void SetColumnWidth(int width)
        {
            var cwidth = width;

            if (Visible && ClientSize.Width > 0 && ClientSize.Height > 0)
            {
                // When the nicklist auto-hides and is currently hidden, its width is reserved too,
                // so the column still fits once the list reappears.
                if (formWindow != null && formWindow.Nicklist != null && !formWindow.Nicklist.Off && formWindow.Nicklist.AutoHide && !formWindow.Nicklist.Visible)
                {
                    if (cwidth > ClientSize.Width - formWindow.Nicklist.Width - ScrollbarWidth - 5)
                        cwidth = ClientSize.Width - formWindow.Nicklist.Width - ScrollbarWidth - 5;
                }

                // Worked example: client width 500 and scrollbar 17 limit a requested 600 to 500 -
                // 17 - 5 = 478.
                if (cwidth > ClientSize.Width - ScrollbarWidth - 5)
                    cwidth = ClientSize.Width - ScrollbarWidth - 5;
            }

            // A negative result, from a very narrow window, leaves the width unchanged.
            if (cwidth < 0)
                return;

            // If the new width is the same as the existing one then return
            if (internalColumnWidth == cwidth)
                return;

            internalColumnWidth = cwidth;
            // OnResize runs so the message layout picks up the new column width.
            OnResize(EventArgs.Empty);
        }

        /// <summary>
        /// Wraps FormatLineHdc with acquiring and releasing the buffer's HDC and returns its column
        /// index. Returns 0 when no buffer exists or when formatting throws; the error is logged
        /// with the line text.
        /// </summary>
        internal int FormatLine(string line, short indent, int index, short linecolor, short rgbcolor, short backColor,
                                bool isBottom, bool skipControlCodes)
        {
            if (bufferedGraphics == null || bufferedGraphics.Graphics == null)
                return 0;

            var bufferedHdc = bufferedGraphics.Graphics.GetHdc();
            var colindex = 0;
            try
            {
                colindex = FormatLineHdc(bufferedHdc, line, indent, index, linecolor, rgbcolor, backColor, isBottom,
                                         skipControlCodes);
            }
            catch (Exception)
            {
                Utils.Tools.SDebug("FormatLine error: " + line);
            }
            // Released after the catch so the HDC is returned whether or not formatting failed.
            bufferedGraphics.Graphics.ReleaseHdc(bufferedHdc);

            return colindex;
        }

        /// <summary>
        /// Builds a background bitmap by copying the part of the scaled main background image that
        /// lies behind this control, giving a see-through look. Returns early when the control is
        /// empty or hidden, there is no window, or transparency is off; without a scaled image any
        /// existing background is cleared.
        /// </summary>
        internal void ResizeTransparentImage()
        {
            if (ClientSize.Width < 1 || ClientSize.Height < 1 || formWindow == null ||
                !Options.Backgrounds.UseTransparency || !Visible)
                return;

            // Clear out the main background image, if it exists
            if (Options.Backgrounds.ScaledMainBackgroundImage == null)
            {
                if (BackgroundImage != null)
                {
                    BackgroundImage = null;
                    Invalidate();
                }
                return;
            }

            // The new bitmap replaces BackgroundImage without disposing the previous one here.
            var newImg = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);

            using (var g = Graphics.FromImage(newImg))
            {
                // Clearing to BackColor first fills any area the source image does not cover; a
                // failure to clear is ignored.
                try { g.Clear(BackColor); }
                catch { /* invalid colour? */ }

                // Worked example: window width 800 with client width 784 gives side borders of 8;
                // height 600 with client height 561 gives 600 - 561 - 8 = 31 for the top edge,
                // treating the bottom border as equal to a side border.
                var borderWidth = (formWindow.Width - formWindow.ClientSize.Width) / 2;
                var borderHeight = formWindow.Height - formWindow.ClientSize.Height - borderWidth;

                var destRect = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);
                // The source rectangle is offset by the window location, this control's location
                // and the borders, so it matches the control's position over the main background.
                var sourceRect = new Rectangle(formWindow.Location.X + Location.X + borderWidth,
                                               formWindow.Location.Y + Location.Y + borderHeight, ClientRectangle.Width,
                                               ClientRectangle.Height);

                g.DrawImage(Options.Backgrounds.ScaledMainBackgroundImage, destRect, sourceRect,
                            GraphicsUnit.Pixel);
            }

            BackgroundImage = newImg;
            Invalidate();
        }

        /// <summary>
        /// Chooses the background by priority: the theme manager's channel image when the window is
        /// a ThemeManager, transparency for MDI children, the window's own image, the global
        /// channel image, and otherwise none. Each chosen image is resized to the client rectangle
        /// with its own layout.
        /// </summary>
        internal void ResizeBackgroundImage()
        {
            if (ClientSize.Width < 1 || ClientSize.Height < 1 || formWindow == null || !Visible)
                return;

            // The cast to object lets the type test compile for a window type that is not
            // statically related to ThemeManager.
            if ((object)formWindow is ThemeManager && Options.Options.MainForm.ThemeManager != null)
            {
                BackgroundImage = Utils.Drawing.ResizeImage(Options.Options.MainForm.ThemeManager.ChannelImage,
                    BackColor, Options.Options.MainForm.ThemeManager.ChannelImageLayout, ClientRectangle, ClientRectangle);
                Invalidate();
            }
            else if (formWindow.IsMdiChild && Options.Backgrounds.UseTransparency)
            {
                ResizeTransparentImage();
            }
            else if (formWindow.BackgroundImage != null)
            {
                BackgroundImage = Utils.Drawing.ResizeImage(formWindow.BackgroundImage, BackColor,
                                                            formWindow.BackgroundImageLayout, ClientRectangle,
                                                            ClientRectangle);
                Invalidate();
            }
            else if (Options.Backgrounds.ChannelBackgroundImage != null)
            {
                BackgroundImage = Utils.Drawing.ResizeImage(Options.Backgrounds.ChannelBackgroundImage, BackColor,
                                                            Options.Backgrounds.ChannelBackgroundLayout, ClientRectangle,
                                                            ClientRectangle);
                Invalidate();
            }
            else
            {
                // With no source left, an existing image is cleared and repainted; when none is
                // set, nothing is invalidated.
                if (BackgroundImage != null)
                {
                    BackgroundImage = null;
                    Invalidate();
                }
            }
        }

        #endregion
    }
}
