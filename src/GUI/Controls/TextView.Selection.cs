/*
 * Draws text selections in the TextView and works out which wrapped line and character lie under
 * the mouse. DrawSelection walks the wrapped lines a selection covers and paints the selected
 * parts over the buffered GDI surface. In the same pass it appends the selected characters to
 * selectedText, and to selectedTextFormatted with IRC control codes from AddControlCodes. Those
 * codes only record changes against the shared sel* formatting fields, so DrawSelection clears the
 * fields before each pass and again at each new logical line. The helpers map a y coordinate to a
 * wrapped line and an x coordinate to a character offset. They also convert between wrapped lines
 * (lines) and logical lines (formattedLines, reached through ParentLine), and between offsets
 * within a wrapped line and offsets within a logical line. Drawing and measuring borrow a device
 * context from bufferedGraphics.Graphics and hand it back around every GDI+ image call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// A fast lightweight alternative to the RichTextBox control using GDI drawing.
    /// </summary>
    public sealed partial class TextView : Control
    {
        #region Private Members

        /// <summary>
        /// Paints one selection item and collects its text in the same walk. Character positions
        /// are offsets within a wrapped line, and the selection runs from firstChar up to but not
        /// including lastChar. pos tracks the x coordinate as tokens are walked left to right, so
        /// text before the start still has to be measured to keep later highlights in place. The
        /// sel* fields and the two selected-text builders are shared with AddControlCodes.
        /// </summary>
        private void DrawSelection(IntPtr hdc, SelectionItem selectionItem)
        {
            // A line index of -1 at either end marks an unset selection, so nothing is drawn.
            if (selectionItem == null || selectionItem.SelectionStartLine == -1 || selectionItem.SelectionEndLine == -1)
                return;
            // The selection can be dragged upward, so the two ends are put in line order first.
            var firstLine = Math.Min(selectionItem.SelectionStartLine, selectionItem.SelectionEndLine);
            var lastLine = Math.Max(selectionItem.SelectionStartLine, selectionItem.SelectionEndLine);

            // When the end line is at or above the start line, the end char belongs to the first
            // line, otherwise the start char does; lastChar takes the other one.
            var firstChar = selectionItem.SelectionEndLine <= selectionItem.SelectionStartLine
                ? selectionItem.SelectionEndChar
                : selectionItem.SelectionStartChar;
            var lastChar = selectionItem.SelectionEndLine >= selectionItem.SelectionStartLine
                ? selectionItem.SelectionEndChar
                : selectionItem.SelectionStartChar;
            // On a single line, line order says nothing about char order, so the chars are ordered
            // directly: start 9 and end 4 give the range 4 to 9.
            if (firstLine == lastLine)
            {
                firstChar = Math.Min(selectionItem.SelectionStartChar, selectionItem.SelectionEndChar);
                lastChar = Math.Max(selectionItem.SelectionStartChar, selectionItem.SelectionEndChar);
            }

            // A negative lastChar moves the stored end line of the item up by one. The item itself
            // changes, while firstLine and lastLine already computed here keep their values for
            // this pass.
            if (lastChar < 0)
                selectionItem.SelectionEndLine--;

            // If the selection is empty. Bail out
            if (firstLine == lastLine && firstChar == lastChar)
                return;

            // Anything before char 0 actually starts on char 0
            if (firstChar < 0)
                firstChar = 0;

            // A full-height unread marker takes a row of its own, so lines at or above it are
            // drawn one lineHeight higher (see yPos below).
            var drawUnreadLine = !Messages.UseSmallLineMarker && IsMarkerVisible();

            // foundstart and foundend carry across tokens and wrapped lines; once foundend is set,
            // the break at the top of the token loop skips every later token.
            bool foundstart = false;
            bool foundend = false;

            var tmpStringBuilder = new StringBuilder();

            // Starting at -1 keeps the first token from adding a newline; each later change of
            // ParentLine separates logical lines in the copied text.
            int parentLine = -1;

            // Clearing the remembered formatting makes the first AddControlCodes call write codes
            // for every attribute of the first selected token.
            selcolor = -1;
            selbackcolor = -1;
            selbold = false;
            selitalic = false;
            selunderline = false;
            selReverse = false;
            selStrikeOut = false;

            // rect.Y starts at the baseline of the bottom visible line, measured up from the
            // bottom border, and goes one line higher when MsgEmptyLine reserves an empty row.
            Rectangle rect = new Rectangle { Y = messageHeight - Messages.BottomBorder - lineHeightPixelSpacing - (Messages.MsgEmptyLine ? lineHeightPixelSpacing : 0), Height = lineHeight };

            // Items with Highlight set use one pair of option colours and other items another
            // pair; the first of each pair fills the background and the second colours the text.
            var selectionColor = selectionItem.Highlight
                ? ColorOptions.GetColor(131)
                : ColorOptions.GetColor(120);
            var selectionColorText = selectionItem.Highlight
                ? ColorOptions.GetColor(132)
                : ColorOptions.GetColor(121);

            var lastVisibleWrappedLine = GetLastVisibleWrappedLine();

            rect.Y -= (lastLine - firstLine + 1 - (lastLine - lastVisibleWrappedLine)) * lineHeight;

            for (var i = firstLine; i < lastLine + 1; i++)
            {
                // A selection can point past the current lines; drawing stops at the last one
                // there is.
                if (i >= lines.Count) return;

                rect.Y += lineHeight;
                // charCount restarts on every wrapped line because firstChar and lastChar are
                // offsets within their own wrapped lines; pos restarts at the left border.
                int charCount = 0;
                int pos = Messages.LeftBorder;

                var yPos = rect.Y;
                // Lines at or above tmpUnreadline were moved up a row by the marker, so they are
                // painted there too.
                if (drawUnreadLine && i <= tmpUnreadline) yPos -= lineHeight;
                // Icons sit half the pixel spacing lower when the spacing exceeds 1, unless a
                // branch below sets yIcon back to yPos.
                var yIcon = yPos + (Messages.PixelSpacing > 1 ? Messages.PixelSpacing / 2 : 0);

                List<WrappedToken> tokenList = lines[i];
                for (var j = 0; j < tokenList.Count; j++)
                {
                    var token = tokenList[j];
                    // Add a new line if this token is on a new message ie: "Has left IRC blah"
                    if (token.ParentLine != parentLine)
                    {
                        // Clearing the state again makes AddControlCodes restate the formatting at
                        // the start of each copied logical line.
                        if (parentLine > -1)
                        {
                            selectedTextFormatted.Append(Environment.NewLine);
                            selectedText.Append(Environment.NewLine);
                            selcolor = -1;
                            selbackcolor = -1;
                            selbold = false;
                            selitalic = false;
                            selunderline = false;
                            selReverse = false;
                            selStrikeOut = false;
                        }
                        parentLine = token.ParentLine;
                    }

                    // The token's WrapSize offset is added before its own width, both for drawing
                    // and for the later x positions.
                    pos += token.WrapSize;

                    var text = token.Text;

                    // This check comes after the pos update and the newline handling, so a token
                    // after the end still adds a newline when it starts a new logical line.
                    if (foundend)
                        break;

                    // Emoticons (only when the window shows them), picture previews and nick icons
                    // are drawn as images, and the image width takes the place of measured text
                    // width.
                    Image emoteOrNickImg = null;
                    Size emoteOrNickImgSize = Size.Empty;
                    if (Emoticons.EmoticonsInWindow(formWindow) && (token.Type & TokenType.Emoticon) == TokenType.Emoticon)
                    {
                        var emoteImgItem = Emoticons.GetImage(formWindow, token.Text, ImageHeight, false);
                        if (emoteImgItem != null && emoteImgItem.Image != null)
                        {
                            // The image is resized to ImageHeight, but it is drawn at
                            // emoteImgItem.Size and scaled by DrawImage whenever the two sizes
                            // differ.
                            emoteOrNickImg = emoteImgItem.Image.ResizeImageHeight(ImageHeight);
                            emoteOrNickImgSize = emoteImgItem.Size;
                            // With Stretch, the icon drops the half-spacing offset and lines up
                            // with the top of the row.
                            if (Emoticons.Stretch)
                                yIcon = yPos;
                        }
                    }
                    else if ((token.Type & TokenType.PicturePreview) == TokenType.PicturePreview)
                    {
                        yIcon = yPos;
                        var inlineImg = InlineImages.GetPreview(formWindow, token.Text, InlineImageHeight);
                        if (inlineImg != null && inlineImg.Image != null)
                        {
                            emoteOrNickImg = inlineImg.Image;
                            emoteOrNickImgSize = inlineImg.Size;
                        }
                    }
                    else if ((token.Type & TokenType.NickIcon) == TokenType.NickIcon)
                    {
                        var nickIconImg = GetNickIcon(token.Text);
                        if (nickIconImg != null && nickIconImg.Image != null)
                        {
                            emoteOrNickImg = NicklistIcons.GetImage(nickIconImg.Image, ImageHeight);
                            emoteOrNickImgSize = nickIconImg.Size;
                            // A nick icon counts as the single NickIconChar when its image exists
                            // and as no text otherwise, the same as in FindLogicalChar and
                            // FindPhysicalChar.
                            text = Constants.NickIconChar.ToString();
                            if (Emoticons.Stretch)
                                yIcon = yPos;
                        }
                        else
                        {
                            text = string.Empty;
                        }
                    }

                    // If this is a single line selection ensure we don't try to
                    // draw any of the partial lines before or after the selection.
                    if (i == firstLine && i == lastLine)
                    {
                        tmpStringBuilder.Length = 0;

                        // Selection has already began
                        if (foundstart)
                        {
                            // A token reached after the start needs its own formatting codes
                            // before its characters are copied.
                            AddControlCodes(token, selectedTextFormatted);
                        }

                        // Each char is tested for the start first and for the end second. A char
                        // at lastChar sets foundend before the copy step below, so that char is
                        // not copied.
                        for (var z = 0; z < text.Length; z++)
                        {
                            // Check if the selection started at this point in the string
                            if (!foundstart && charCount + z == firstChar)
                            {
                                // We don't want to draw what we didn't select
                                if (tmpStringBuilder.Length > 0 && emoteOrNickImg == null)
                                {
                                    // Only text counts here: an image before the start adds its
                                    // whole width in the branch after this loop.
                                    int measuredChars;
                                    pos += MeasureString(tmpStringBuilder.ToString(), hdc, pos, out measuredChars, token.Font, false, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                                    tmpStringBuilder.Length = 0;
                                }

                                foundstart = true;
                                AddControlCodes(token, selectedTextFormatted);
                            }

                            // Selection in over, no point continuing.
                            if (charCount + z == lastChar)
                            {
                                // Text still pending before the end char is drawn in the selection
                                // colours, then the builder starts over.
                                foundend = true;
                                // We don't need to draw the rest of the string if we finished.
                                if (tmpStringBuilder.Length > 0 && emoteOrNickImg == null)
                                {
                                    int measuredChars;
                                    var measure = MeasureString(tmpStringBuilder.ToString(), hdc, pos, out measuredChars, token.Font, false, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                                    // DrawText receives the right edge (pos + measure) as well as
                                    // the left edge pos.
                                    DrawText(hdc, tmpStringBuilder.ToString(), pos + measure, pos, yPos,
                                              token.Font, selectionColor, selectionColorText, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                                    tmpStringBuilder.Length = 0;
                                }

                                tmpStringBuilder.Append(text[z]);
                            }


                            if (foundstart && !foundend)
                            {
                                selectedTextFormatted.Append(text[z]);
                                selectedText.Append(text[z]);
                            }

                            tmpStringBuilder.Append(text[z]);
                        }

                        // The whole token length is added whether or not the start or end fell
                        // inside it.
                        charCount += text.Length;

                        // If the selection has start drawing a selection rectangle under the string
                        if (foundstart && !foundend && tmpStringBuilder.Length > 0)
                        {
                            // An image token is highlighted as a whole: its box is filled with the
                            // selection colour and the image is drawn on top. The Graphics object
                            // cannot be used while its HDC is held, so ReleaseHdc must come first,
                            // and GetHdc afterwards returns the handle that the later GDI text
                            // calls use.
                            if (emoteOrNickImg != null)
                            {
                                bufferedGraphics.Graphics.ReleaseHdc(hdc);
                                using (var sb = new SolidBrush(selectionColor))
                                    bufferedGraphics.Graphics.FillRectangle(sb, pos, yPos, emoteOrNickImgSize.Width, lineHeightPixelSpacing);
                                try
                                {
                                    if (emoteOrNickImgSize.Width != emoteOrNickImg.Width || emoteOrNickImgSize.Height != emoteOrNickImg.Height)
                                        bufferedGraphics.Graphics.DrawImage(emoteOrNickImg, pos, yIcon, emoteOrNickImgSize.Width, emoteOrNickImgSize.Height);
                                    else
                                        bufferedGraphics.Graphics.DrawImageUnscaled(emoteOrNickImg, pos, yIcon);
                                }
                                catch (Exception ex)
                                {
                                    // A failed image draw is only logged; the handle is still
                                    // taken back and pos still moves past the image.
                                    Tools.SDebug("Textview error3:" + ex.Message);
                                }
                                hdc = bufferedGraphics.Graphics.GetHdc();
                                pos += emoteOrNickImgSize.Width;
                            }
                            else
                            {
                                int measuredChars;
                                var measure = MeasureString(tmpStringBuilder.ToString(), hdc, pos, out measuredChars, token.Font, false, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                                DrawText(hdc, tmpStringBuilder.ToString(), pos + measure, pos, yPos,
                                         token.Font, selectionColor, selectionColorText, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                                pos += measure;
                            }
                            tmpStringBuilder.Length = 0;
                        }
                        // We need to measure this string to get the correct location for the next string to be drawn.
                        else if (!foundstart && tmpStringBuilder.Length > 0)
                        {
                            if (emoteOrNickImg != null)
                            {
                                // An unselected image only moves pos by its width.
                                pos += emoteOrNickImgSize.Width;
                            }
                            else
                            {
                                int measuredChars;
                                pos += MeasureString(tmpStringBuilder.ToString(), hdc, pos, out measuredChars, token.Font, false, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                            }
                            tmpStringBuilder.Length = 0;
                        }
                    }
                    // Greater than 1 line selection. Lets draw the first line only considering the start point.
                    else if (i == firstLine)
                    {
                        // If the selection hasn't yet begun we might need to only partially draw this string
                        if (!foundstart)
                        {
                            tmpStringBuilder.Length = 0;

                            for (int z = 0; z < text.Length; z++)
                            {
                                // The first char at or past firstChar ends the unselected prefix.
                                // The prefix is measured, not drawn, to move pos, and the rest of
                                // the token goes into the builder as selected text.
                                if (charCount + z >= firstChar && !foundstart)
                                {
                                    int measuredChars;
                                    pos += MeasureString(tmpStringBuilder.ToString(), hdc, pos, out measuredChars, token.Font, false, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                                    tmpStringBuilder.Length = 0;
                                    foundstart = true;
                                }
                                tmpStringBuilder.Append(text[z]);
                            }
                            charCount += tmpStringBuilder.Length;

                            if (tmpStringBuilder.Length > 0)
                            {
                                int measuredChars;
                                // We need to measure the whole string height rather than just what we draw.
                                // Drawing partial emoticon characters results in mangled unicode characters.
                                var measure = emoteOrNickImg != null
                                    ? emoteOrNickImgSize.Width
                                    : MeasureString(tmpStringBuilder.ToString(), hdc, pos, out measuredChars, token.Font, false, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);

                                // If the start was not in this token, the measurement above only
                                // moves pos past it.
                                if (foundstart)
                                {
                                    AddControlCodes(token, selectedTextFormatted);
                                    selectedTextFormatted.Append(tmpStringBuilder);
                                    selectedText.Append(tmpStringBuilder);
                                    if (emoteOrNickImg != null)
                                    {
                                        bufferedGraphics.Graphics.ReleaseHdc(hdc);
                                        using (var sb = new SolidBrush(selectionColor))
                                            bufferedGraphics.Graphics.FillRectangle(sb, pos, yPos, emoteOrNickImgSize.Width, lineHeightPixelSpacing);
                                        try
                                        {
                                            if (emoteOrNickImgSize.Width != emoteOrNickImg.Width || emoteOrNickImgSize.Height != emoteOrNickImg.Height)
                                                bufferedGraphics.Graphics.DrawImage(emoteOrNickImg, pos, yIcon, emoteOrNickImgSize.Width, emoteOrNickImgSize.Height);
                                            else
                                                bufferedGraphics.Graphics.DrawImageUnscaled(emoteOrNickImg, pos, yIcon);
                                        }
                                        catch (Exception ex)
                                        {
                                            Tools.SDebug("Textview error4:" + ex.Message);
                                        }
                                        hdc = bufferedGraphics.Graphics.GetHdc();
                                    }
                                    else
                                    {
                                        DrawText(hdc, tmpStringBuilder.ToString(), pos + measure, pos, yPos,
                                            token.Font, selectionColor, selectionColorText, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                                    }
                                }

                                pos += measure;
                                tmpStringBuilder.Length = 0;
                            }
                        }
                        // Selection has already begun so just draw this string as it will end somewhere on another line.
                        else
                        {
                            // Every token after the start on the first line is selected whole, and
                            // its width comes from token.Width instead of a fresh measurement.
                            AddControlCodes(token, selectedTextFormatted);
                            selectedTextFormatted.Append(text);
                            selectedText.Append(text);
                            var measure = emoteOrNickImg != null
                                ? emoteOrNickImgSize.Width
                                : token.Width;

                            if (emoteOrNickImg != null)
                            {
                                bufferedGraphics.Graphics.ReleaseHdc(hdc);
                                using (var sb = new SolidBrush(selectionColor))
                                    bufferedGraphics.Graphics.FillRectangle(sb, pos, yPos, emoteOrNickImgSize.Width, lineHeightPixelSpacing);
                                try
                                {
                                    if (emoteOrNickImgSize.Width != emoteOrNickImg.Width || emoteOrNickImgSize.Height != emoteOrNickImg.Height)
                                        bufferedGraphics.Graphics.DrawImage(emoteOrNickImg, pos, yIcon, emoteOrNickImgSize.Width, emoteOrNickImgSize.Height);
                                    else
                                        bufferedGraphics.Graphics.DrawImageUnscaled(emoteOrNickImg, pos, yIcon);
                                }
                                catch (Exception ex)
                                {
                                    Tools.SDebug("Textview error5:" + ex.Message);
                                }
                                hdc = bufferedGraphics.Graphics.GetHdc();
                            }
                            else
                            {
                                DrawText(hdc, text, pos + measure, pos, yPos,
                                    token.Font, selectionColor, selectionColorText, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                            }
                            pos += measure;
                        }
                    }
                    // Last line of a multiline selection found. Lets draw the last line only considering the end point.
                    else if (i == lastLine)
                    {
                        // Chars before lastChar are kept, and foundend is set at lastChar.
                        // Example: tokens "ab" and "cdef" with lastChar 4 keep "ab" (charCount 2),
                        // then "cd", and later tokens are skipped.
                        tmpStringBuilder.Length = 0;

                        for (int z = 0; z < text.Length; z++)
                        {
                            if (!foundend && charCount + z >= lastChar)
                                foundend = true;
                            if (!foundend)
                                tmpStringBuilder.Append(text[z]);
                        }

                        charCount += tmpStringBuilder.Length;

                        if (tmpStringBuilder.Length > 0)
                        {
                            // The control codes go in only when some text of the token is
                            // selected, so a token that starts exactly at the end adds nothing.
                            AddControlCodes(token, selectedTextFormatted);
                            selectedTextFormatted.Append(tmpStringBuilder);
                            selectedText.Append(tmpStringBuilder);
                            int measuredChars;
                            var measure = emoteOrNickImg != null
                                ? emoteOrNickImgSize.Width
                                : MeasureString(tmpStringBuilder.ToString(), hdc, pos, out measuredChars, token.Font, false, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                            if (emoteOrNickImg != null)
                            {
                                bufferedGraphics.Graphics.ReleaseHdc(hdc);
                                using (var sb = new SolidBrush(selectionColor))
                                    bufferedGraphics.Graphics.FillRectangle(sb, pos, yPos, emoteOrNickImgSize.Width, lineHeightPixelSpacing);
                                try
                                {
                                    if (emoteOrNickImgSize.Width != emoteOrNickImg.Width || emoteOrNickImgSize.Height != emoteOrNickImg.Height)
                                        bufferedGraphics.Graphics.DrawImage(emoteOrNickImg, pos, yIcon, emoteOrNickImgSize.Width, emoteOrNickImgSize.Height);
                                    else
                                        bufferedGraphics.Graphics.DrawImageUnscaled(emoteOrNickImg, pos, yIcon);
                                }
                                catch (Exception ex)
                                {
                                    Tools.SDebug("Textview error6:" + ex.Message);
                                }
                                hdc = bufferedGraphics.Graphics.GetHdc();
                            }
                            else
                            {
                                DrawText(hdc, tmpStringBuilder.ToString(),
                                        pos + measure,
                                        pos, yPos,
                                        token.Font, selectionColor, selectionColorText, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                            }
                            pos += measure;
                            tmpStringBuilder.Length = 0;
                        }
                    }
                    // All of this line is selected. Just draw the whole thing!
                    else
                    {
                        // A wrapped line strictly between the first and last lines is copied and
                        // highlighted token by token without any char tests.
                        AddControlCodes(token, selectedTextFormatted);
                        selectedTextFormatted.Append(text);
                        selectedText.Append(text);
                        int width = emoteOrNickImg != null ? emoteOrNickImgSize.Width : token.Width;
                        if (emoteOrNickImg != null)
                        {
                            bufferedGraphics.Graphics.ReleaseHdc(hdc);
                            using (var sb = new SolidBrush(selectionColor))
                                bufferedGraphics.Graphics.FillRectangle(sb, pos, yPos, emoteOrNickImgSize.Width, lineHeightPixelSpacing);
                            try
                            {
                                if (emoteOrNickImgSize.Width != emoteOrNickImg.Width || emoteOrNickImgSize.Height != emoteOrNickImg.Height)
                                    bufferedGraphics.Graphics.DrawImage(emoteOrNickImg, pos, yIcon, emoteOrNickImgSize.Width, emoteOrNickImgSize.Height);
                                else
                                    bufferedGraphics.Graphics.DrawImageUnscaled(emoteOrNickImg, pos, yIcon);
                            }
                            catch (Exception ex)
                            {
                                Tools.SDebug("Textview error7:" + ex.Message);
                            }
                            hdc = bufferedGraphics.Graphics.GetHdc();
                        }
                        else
                        {
                            DrawText(hdc, text, pos + width, pos, yPos,
                                token.Font, selectionColor, selectionColorText, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                        }
                        pos += width;
                    }
                }
            }
        }

        /// <summary>
        /// Passes the token's colour, style, type and text to the main overload so wrapped tokens
        /// and message tokens share one encoder.
        /// </summary>
        private void AddControlCodes(WrappedToken token, StringBuilder stringBuilder)
        {
            AddControlCodes(token.Color, token.BackColor, token.Type, token.Font, token.Text, stringBuilder);
        }

        private void AddControlCodes(MessageToken messageToken, StringBuilder stringBuilder)
        {
            AddControlCodes(messageToken.Color, messageToken.BackColor, messageToken.Type, messageToken.Font, messageToken.Text, stringBuilder);
        }

        /// <summary>
        /// Writes only the IRC codes needed to move from the remembered formatting (selcolor,
        /// selbackcolor and the sel* style flags) to this token's formatting, then stores the new
        /// state, so consecutive tokens in the same style add no codes. Colours 0 to 99 are written
        /// as ColorChar plus a padded number. Colours from 101 up to MessageColors.Count - 1 are
        /// written as ColorChar3 plus a hex value from the message colour table. -1 means no
        /// colour.
        /// </summary>
        private void AddControlCodes(short color, short backColor, TokenType type, Style fontStyle, string text, StringBuilder stringBuilder)
        {
            const int MAX = 100;
            var hasColorCode = false;
            var controlCodeAdded = false;
            var hasHtmlColor = false;
            if (color != selcolor)
            {
                // If either the new or the old colour is a palette number, a ColorChar is written;
                // with no new palette colour it stands alone and turns the colour off. Example:
                // going from 4 to -1 writes a bare ColorChar, and going from -1 to 4 writes
                // ColorChar and ColorPad(4).
                if ((color > -1 && color < MAX) || (selcolor > -1 && selcolor < MAX))
                {
                    stringBuilder.Append(Constants.ColorChar);
                    if (color > -1 && color < MAX)
                    {
                        stringBuilder.Append(Strings.ColorPad(color));
                        controlCodeAdded = true;
                    }
                }
                else
                {
                    if (color > MAX && color < Messages.MessageColors.Count ||
                        (selcolor > MAX && selcolor < Messages.MessageColors.Count))
                    {
                        if (color > MAX && color < Messages.MessageColors.Count)
                        {
                            hasHtmlColor = true;
                            controlCodeAdded = true;
                            stringBuilder.Append(Constants.ColorChar3);
                            try
                            {
                                // Substring(1) drops the first character of the ToHtmlColor
                                // result; if this throws, only the ColorChar3 stays in the output.
                                stringBuilder.Append(Strings.ToHtmlColor(Messages.MessageColors[color]).Substring(1));
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // A bare ColorChar ends an old table colour when the new colour is
                            // outside the table range.
                            stringBuilder.Append(Constants.ColorChar);
                        }
                    }
                }

                // hasColorCode records that the foreground was handled in this call, so a back
                // colour can attach to it as a comma suffix.
                hasColorCode = true;
                selcolor = color;
            }

            if (backColor != selbackcolor)
            {
                // If no foreground code was written, an old palette back colour is cleared by
                // writing the foreground code again without a back colour.
                if (!hasColorCode && selbackcolor > -1 && selbackcolor < MAX)
                {
                    // Reset the backcolor
                    controlCodeAdded = true;
                    stringBuilder.Append(Constants.ColorChar);
                    stringBuilder.Append(Strings.ColorPad(color));
                }
                else if (!hasColorCode && selbackcolor > MAX && selbackcolor < Messages.MessageColors.Count)
                {
                    controlCodeAdded = true;
                    stringBuilder.Append(Constants.ColorChar3);
                    try
                    {
                        stringBuilder.Append(Strings.ToHtmlColor(Messages.MessageColors[color]).Substring(1));
                    }
                    catch
                    {
                    }
                }

                if (backColor > -1 && backColor < MAX)
                {
                    // After a hex foreground, a palette code with the number 99 is written first
                    // so that the comma attaches to a numeric code instead of the hex value.
                    if (hasColorCode && hasHtmlColor)
                    {
                        stringBuilder.Append(Constants.ColorChar);
                        stringBuilder.Append("99");
                    }
                    stringBuilder.Append(',');
                    stringBuilder.Append(Strings.ColorPad(backColor));
                }
                else if (backColor > MAX && backColor < Messages.MessageColors.Count)
                {
                    // A table back colour follows the comma as hex digits, and a lookup failure
                    // leaves the comma on its own.
                    stringBuilder.Append(',');
                    try
                    {
                        stringBuilder.Append(Strings.ToHtmlColor(Messages.MessageColors[backColor]).Substring(1));
                    }
                    catch { }
                }
                selbackcolor = backColor;
            }

            // ClassicTerm tokens count as bold even when their font style does not include Bold.
            bool newbold = (fontStyle & Style.Bold) == Style.Bold || (type & TokenType.ClassicTerm) == TokenType.ClassicTerm;
            bool newitalic = (fontStyle & Style.Italic) == Style.Italic;
            bool newunderline = (fontStyle & Style.Underline) == Style.Underline;
            bool newstrikeout = (fontStyle & Style.Strikeout) == Style.Strikeout;
            bool newreverse = (type & TokenType.Reverse) == TokenType.Reverse;

            // Each style char toggles its attribute, so it is written only when the state flips,
            // and the remembered flag follows.
            if (newbold != selbold)
            {
                stringBuilder.Append(Constants.BoldChar);
                selbold = newbold;
                controlCodeAdded = true;
            }
            if (newitalic != selitalic)
            {
                stringBuilder.Append(Constants.ItalicChar);
                selitalic = newitalic;
                controlCodeAdded = true;
            }
            if (newunderline != selunderline)
            {
                stringBuilder.Append(Constants.UnderLineChar);
                selunderline = newunderline;
                controlCodeAdded = true;
            }
            if (newstrikeout != selStrikeOut)
            {
                stringBuilder.Append(Constants.StrikeChar);
                selStrikeOut = newstrikeout;
                controlCodeAdded = true;
            }
            if (newreverse != selReverse)
            {
                stringBuilder.Append(Constants.ReverseChar);
                selReverse = newreverse;
                controlCodeAdded = true;
            }
            // If this call wrote no code except a bare ColorChar and the token text starts with a
            // digit, that digit would join the ColorChar as a colour number, so the ColorChar is
            // replaced by StopTags. Tokens of one character are left as they are because of the
            // text.Length > 1 check.
            if (stringBuilder.Length > 0 && !controlCodeAdded && stringBuilder[stringBuilder.Length - 1] == Constants.ColorChar && text.Length > 1)
                if (Num.IsIntNumeric(text[0].ToString()))
                    stringBuilder[stringBuilder.Length - 1] = Constants.StopTags;
        }

        /// <summary>
        /// Re-measures the scroll bar, rebuilds search highlights when all matches are highlighted,
        /// and repaints.
        /// </summary>
        private void OnScrollBarScroll(object sender, EventArgs e)
        {
            ScrollbarMeasureLines();
            if (highlightAllMatches)
            {
                SelectionItem tmpItem = null;
                // The last item is kept only when it is not a highlight. It is added back after
                // the highlights are rebuilt, so it stays last in the list.
                if (selectionItems.Count > 0 && !selectionItems[selectionItems.Count - 1].Highlight)
                    tmpItem = selectionItems[selectionItems.Count - 1];
                selectionItems.Clear();
                // The stored search text and options are reused so the matches are found again
                // after the scroll.
                HighlightAllMatches(lastSearchText, exactMatch, metaRegexExt, wildcardRegex, selectAllMatches);
                if (tmpItem != null)
                    selectionItems.Add(tmpItem);
            }
            Invalidate();
            // scrollbarValue is saved after Invalidate, which only queues the repaint.
            scrollbarValue = scrollBar.Value;
        }

        /// <summary>
        /// Turns a formatted line index into a 1-based wrapped line position by adding up the Lines
        /// count of the first token of each earlier formatted line. Formatted lines with no tokens
        /// count for nothing.
        /// </summary>
        private int ScrollbarByLine(int line)
        {
            int realTarget = 1;
            if (line < formattedLines.Count / 2)
            {
                for (int i = 0; i < line; i++)
                    if (formattedLines[i].Length != 0)
                        realTarget += formattedLines[i][0].Lines;
            }
            else
            {
                realTarget = (wrappedLineCount + 1);
                for (int i = formattedLines.Count - 1; i > line - 1; i--)
                    if (formattedLines[i].Length != 0)
                        realTarget -= formattedLines[i][0].Lines;
            }
            return realTarget;
        }

        /// <summary>
        /// Finds the wrapped line under a y coordinate by walking up one lineHeight at a time from
        /// the bottom visible line; a y above every visible line gives -1.
        /// </summary>
        private int WrappedLineFromPos(int y)
        {
            // This is the same baseline DrawSelection starts from, so hits match what was painted.
            var rect = new Rectangle { X = Messages.LeftBorder, Y = messageHeight - Messages.BottomBorder - lineHeightPixelSpacing - (Messages.MsgEmptyLine ? lineHeightPixelSpacing : 0) };

            var lastVisibleWrappedLine = GetLastVisibleWrappedLine();
            var pHitInfo = -1;

            for (var i = lastVisibleWrappedLine; i > -1; i--)
            {
                // At the unread line the extra marker row is skipped. A y inside the line itself
                // clears hoverMarker, and a y below it, in the marker row, sets hoverMarker, which
                // CharFromIndex reads. hoverMarker changes only when the walk reaches this line.
                if (!Messages.UseSmallLineMarker && RealUseLineMarker && i == tmpUnreadline)
                {
                    rect.Y -= lineHeight;

                    if (y >= rect.Y && y < rect.Y + lineHeight)
                        hoverMarker = false;
                    else if (y >= rect.Y)
                        hoverMarker = true;
                }

                // The first line from the bottom whose top is at or above y is the one under the
                // pointer.
                if (y >= rect.Y)
                {
                    pHitInfo = i;
                    break;
                }

                rect.Y -= lineHeight;
            }

            return pHitInfo;
        }

        /// <summary>
        /// Returns the character offset within a wrapped line for an x coordinate, or -1 for a bad
        /// line, a negative x or no graphics. With hover set, it also returns -1 over the nick
        /// column or well past the line end.
        /// </summary>
        private int CharFromIndex(int line, int x, bool hover)
        {
            if (line < 0 || line > lines.Count - 1 || x < 0)
                return -1;

            x -= Messages.LeftBorder;

            if (bufferedGraphics == null || bufferedGraphics.Graphics == null)
                return -1;

            // A pointer in the marker row is treated as far to the right, so it resolves to the
            // end of the line.
            if (!Messages.UseSmallLineMarker && RealUseLineMarker && line == tmpUnreadline && hoverMarker)
                x = messageWidth;

            var hdc = bufferedGraphics.Graphics.GetHdc();
            var charCount = 0;
            List<WrappedToken> tokenList = lines[line];
            // posExtra keeps the pointer x in control coordinates for the nick column test, while
            // posStandard adds up the token widths seen so far.
            int posExtra = x + Messages.LeftBorder;
            int posStandard = 0;

            for (var j = 0; j < tokenList.Count; j++)
            {
                var token = tokenList[j];
                // After this step x is the pointer's distance from the token's left edge.
                x -= token.WrapSize;
                int measuredChars = 0;

                int width;
                if (Emoticons.EmoticonsInWindow(formWindow) && (token.Type & TokenType.Emoticon) == TokenType.Emoticon)
                {
                    var emoteImgItem = Emoticons.GetImage(formWindow, token.Text, ImageHeight, false);
                    if (emoteImgItem != null && emoteImgItem.Image != null)
                    {
                        // An emoticon is taken whole or not at all: its chars count only when the
                        // pointer is past its full width.
                        if (emoteImgItem.Size.Width < x)
                            measuredChars = token.Text.Length;
                        else
                            measuredChars = 0;
                        width = emoteImgItem.Size.Width;
                    }
                    else
                    {
                        // Here the measuredChars that MeasureString reports becomes the char count
                        // for a pointer inside the token.
                        width = MeasureString(token.Text, hdc, x, out measuredChars, token.Font, true, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                    }
                }
                else if ((token.Type & TokenType.PicturePreview) == TokenType.PicturePreview)
                {
                    var inlineImg = InlineImages.GetPreview(formWindow, token.Text, InlineImageHeight);
                    // A picture preview adds width but no chars.
                    width = inlineImg != null && inlineImg.Image != null ? inlineImg.Size.Width : 0;
                }
                else if ((token.Type & TokenType.NickIcon) == TokenType.NickIcon)
                {
                    var nickIconImg = GetNickIcon(token.Text);
                    if (nickIconImg != null && nickIconImg.Image != null)
                    {
                        // A nick icon counts as one char, matching the NickIconChar used when
                        // drawing.
                        if (nickIconImg.Size.Width < x)
                            measuredChars = 1;
                        else
                            measuredChars = 0;
                        width = nickIconImg.Size.Width;
                    }
                    else
                    {
                        width = 0;
                    }
                }
                else
                {
                    width = MeasureString(token.Text, hdc, x, out measuredChars, token.Font, true, (token.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
                }
                // do not allow selection in the column nick
                if (hover && useNickColumn && token.WrapSize > 0 && posExtra < posStandard + token.WrapSize)
                {
                    bufferedGraphics.Graphics.ReleaseHdc(hdc);
                    return -1;
                }
                posStandard += width;
                // The pointer falls inside this token, so the chars before it plus the chars that
                // fit are returned.
                if (width >= x)
                {
                    bufferedGraphics.Graphics.ReleaseHdc(hdc);
                    return charCount + measuredChars;
                }

                x -= width;
                charCount += measuredChars;
            }
            // After the last token, x is the pointer's distance past the end of the line. When
            // hovering, more than 5 px past it gives -1; otherwise the line's total char count is
            // returned.
            bufferedGraphics.Graphics.ReleaseHdc(hdc);
            // allow to select until the end of the line
            if (hover && x > 5)
                return -1;

            return charCount;
        }

        /// <summary>
        /// Convert a wrapped line number into a physical line number
        /// a wrapped line will have lines.Count != formattedLines.Count
        /// while a physical line will have lines.Count == formattedLines.Count
        /// </summary>
        /// <param name="line">The line to convert.</param>
        /// <returns></returns>
        private int LineFromWrappedLine(int line)
        {
            if (line > -1 && lines.Count > 0 && line < lines.Count)
            {
                // A wrapped line with no tokens has no ParentLine to report.
                if (lines[line].Count <= 0)
                    return -1;

                return lines[line][0].ParentLine;
            }
            return -1;
        }

        /// <summary>
        /// Linear scan for the first, lowest-index wrapped line of a logical line; returns -1 when
        /// no wrapped line belongs to it.
        /// </summary>
        private int WrappedLineFromLine(int line)
        {
            for (int i = 0; i < lines.Count; i++)
                if (lines[i].Count > 0 && lines[i][0].ParentLine == line)
                    return i;
            return -1;
        }

        /// <summary>
        /// Runs word wrapping again over one formatted line to find the 1-based wrapped line that
        /// holds char num. If num lies past the text, the total number of wrapped lines is
        /// returned.
        /// </summary>
        private int WrappedLineFromChar(int num, int line)
        {
            if (bufferedGraphics == null || bufferedGraphics.Graphics == null)
                return -1;

            var hdc = bufferedGraphics.Graphics.GetHdc();

            short wrappedLines = 1;
            var charCount = 0;
            var tokenList = formattedLines[line];
            var msgWrapActualWidth = messageWidth - Messages.LeftBorder;
            short wrapForeSizeTotal = 0;
            for (var j = 0; j < tokenList.Length; j++)
            {
                var token = tokenList[j];
                // update for nick colomn
                if (useNickColumn && token.Prefix > -1)
                {
                    if ((token.Type & TokenType.Prefix) != TokenType.Prefix)
                    {
                        var prefixDiff = (short)(internalColumnWidth - (token.Prefix));
                        if (prefixDiff < 0)
                            prefixDiff = 0;
                        msgWrapActualWidth -= prefixDiff;
                        wrapForeSizeTotal += prefixDiff;
                    }
                    else
                    {
                        msgWrapActualWidth -= token.Prefix;
                        wrapForeSizeTotal += token.Prefix;
                    }
                }

                // Every U+E210 char is removed before wrapping, so it takes no room in the wrap
                // calculation.
                var textToFormat = token.Text.Replace(((char)0xE210).ToString(), string.Empty);
                // FindWordWrap advances wrappedLines and charCount through ref. Tokens with an
                // Indent wrap at Indent times the average char width, and other tokens at
                // MsgWrapWidth.
                FindWordWrap(textToFormat, hdc, ref msgWrapActualWidth, token.Font, ref wrapForeSizeTotal, token.Width, token.Indent > 0 ? (short)(token.Indent * avgCharacterWidth) : Messages.MsgWrapWidth, token.Type, num, ref wrappedLines, ref charCount, token.Lines);

                // Stops at the first token after which the count has passed num.
                if (charCount > num)
                {
                    bufferedGraphics.Graphics.ReleaseHdc(hdc);
                    return wrappedLines;
                }
            }
            bufferedGraphics.Graphics.ReleaseHdc(hdc);
            return wrappedLines;
        }

        /// <summary>
        /// Given an offset counted from the start of wrapped line `line`, walks that line and the
        /// following lines of the same logical line. It returns the offset within the wrapped line
        /// that holds it and sets wrappedLine to a 1-based count of the lines walked. Example:
        /// lines of 10 and 8 chars with num 13 give offset 3 and wrappedLine 2.
        /// </summary>
        private int FindLogicalChar(int num, int line, out int wrappedLine)
        {
            if (line < 0 || line >= lines.Count || lines.Count == 0 || lines[line].Count == 0)
            {
                wrappedLine = -1;
                return -1;
            }

            var logicalLine = lines[line][0].ParentLine;
            var charCount = 0;
            wrappedLine = 0;
            for (var i = line; i < lines.Count; i++)
            {
                var tokenList = lines[i];
                if (tokenList.Count == 0 || tokenList[0].ParentLine != logicalLine)
                    break;

                // wrappedLine counts the lines visited, starting at 1 for `line` itself.
                wrappedLine++;

                var offset = 0;
                for (var j = 0; j < tokenList.Count; j++)
                {
                    var token = tokenList[j];
                    var text = token.Text;
                    // A nick icon counts as one char only when its image exists, as it does when
                    // drawing.
                    if ((token.Type & TokenType.NickIcon) == TokenType.NickIcon)
                    {
                        if (GetNickIcon(text) != null)
                            text = Constants.NickIconChar.ToString();
                        else
                            text = string.Empty;
                    }
                    charCount += text.Length;
                    offset += text.Length;
                    if (charCount > num)
                    {
                        // The loop takes away the overshoot charCount - num, leaving the offset
                        // inside the current wrapped line.
                        while (charCount > num)
                        {
                            charCount--;
                            offset--;
                        }
                        return offset;
                    }

                }
            }

            // An offset past the logical line's end comes back unchanged, and wrappedLine holds
            // the number of lines walked.
            return num;
        }

        /// <summary>
        /// Turns an offset within wrapped line `line` into an offset from the start of its logical
        /// line by adding the lengths of the earlier wrapped lines of that logical line. Example:
        /// an earlier line of 10 chars and num 3 give 13, the reverse of FindLogicalChar.
        /// </summary>
        private int FindPhysicalChar(int num, int line)
        {
            if (line < 0 || line >= lines.Count || lines.Count == 0)
                return -1;

            if (lines[line].Count == 0)
                return -1;

            var logicalLine = lines[line][0].ParentLine;
            // Wrapped lines of other logical lines are skipped, and the scan ends at `line`
            // itself.
            for (var i = 0; i < lines.Count; i++)
            {
                var tokenList = lines[i];
                if (tokenList.Count == 0 || tokenList[0].ParentLine != logicalLine)
                    continue;

                if (i == line) break;

                for (var j = 0; j < tokenList.Count; j++)
                {
                    var token = tokenList[j];
                    if ((token.Type & TokenType.NickIcon) == TokenType.NickIcon)
                    {
                        // Nick icons add one char only when their image exists, matching
                        // FindLogicalChar.
                        if (GetNickIcon(token.Text) != null)
                            num++;
                    }
                    else
                    {
                        num += token.Text.Length;
                    }
                }
            }

            return num;
        }

        #endregion
    }
}
