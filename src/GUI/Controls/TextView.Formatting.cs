/*
 * Turns a raw message line full of IRC and internal control characters into an array of measured
 * message tokens stored in formattedLines, and works out what lies under the mouse pointer.
 * FormatLineHdc walks the line once, keeping running style, colour, link and image state. It
 * flushes the gathered text through AddMessageToken whenever that state changes, and it trims the
 * buffer to maxBuffer while keeping wrappedLineCount and the unread markers in step. FindText maps
 * the hovered row and column back to a word in the combined line, then SetMenuType sorts that word
 * into link, channel or nick and sets the cursor and MenuType. Dropped files run scripted commands
 * chosen by wildcard file type, and WM_SETCURSOR is handled so the hand cursor shows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using Microsoft.Win32;
using Strings = ZensaLix.Utils.Strings;
// ReSharper disable JoinDeclarationAndInitializer
// ReSharper disable IntroduceOptionalParameters.Local
// ReSharper disable PossibleNullReferenceException
// ReSharper disable RedundantTernaryExpression

namespace ZensaLix.GUI.Controls
{
    public sealed partial class TextView : Control
    {
        /// <summary>
        /// Dropped files are only acted on in channel, chat or private windows. Each file runs the
        /// command of the first drop rule whose wildcard matches it, and the Shift key picks which
        /// rule list is used. After that the base handler runs. For server or channel monitor views
        /// docked in a CustomTabControl, the same drop is then handed to that tab control.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            if (formWindow != null)
            {
                if (formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Chat || 
                    formWindow.WindowType == WindowType.Private)
                {
                    // Execute Dropped Files
                    if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    {

                        // ModifierKeys must equal Shift exactly, so Shift held together with Ctrl
                        // or Alt picks the no-Shift list.
                        bool shiftDown = (ModifierKeys == Keys.Shift);
                        List<MouseOptions.DragDropItem> lists = shiftDown?
                            MouseOptions.DropShift:MouseOptions.DropNoShift;

                        string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
                        for (int i=0;i<filenames.Length;i++)
                        {
                            // Rules are tried in list order, and the break below stops at the
                            // first match. One file therefore runs at most one command, even when
                            // several patterns match it.
                            for (int j = 0; j < lists.Count; j++)
                            {
                                // File Type Matching
                                Regex rgx = MetaRegexExt.WildCard(lists[j].FileType, true);
                                // A regex is built from the rule's FileType wildcard on every pass
                                // and tested against the full dropped path, not just the file
                                // name.
                                if (rgx.IsMatch(filenames[i]))
                                {
                                    // execute command
                                    CoreScript cScript = new CoreScript(String.Empty);
                                    // The rule's command text is parsed into a new CoreScript with
                                    // an empty name, which is then wrapped in a Script and run
                                    // through Scripting.OnEvent below.
                                    Parser.Parse(cScript, lists[j].Command, 0, false);

                                    // setup args
                                    string[] args = (formWindow.WindowName + " " + Strings.Qt(filenames[i])).Split(' ');
                                    // Both argument arrays are built the same way: the window
                                    // name, a space and the file name passed through Strings.Qt,
                                    // split on every space.
                                    string[] wargs = (formWindow.WindowName + " " +
                                                      Strings.Qt(filenames[i])).Split(' ');

                                    // The user argument is looked up by window name in the
                                    // server's user table, so it is set only when the window name
                                    // is a key there and is null otherwise. Every collection
                                    // passed after the argument arrays starts empty.
                                    Scripting.OnEvent(new Script(cScript),
                                                 String.Empty, 0, String.Empty,
                                                 formWindow.Server != null && formWindow.Server.Users.ContainsKey(formWindow.WindowName) ? formWindow.Server.Users[formWindow.WindowName] : null,
                                                 Scripting.FindChannel(formWindow),
                                                 formWindow.Server, WindowControl.SelectedWindow, args,
                                                 new string[0], wargs,
                                                 new string[0], new string[0], wargs,
                                                 new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                                                 new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                                 new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                                 new List<string>(), new List<Scripting.Calias>(),
                                                 new List<ModeParser.ModesStruct>(),
                                                 null, null, false, true, String.Empty, false, String.Empty);
                                    // Leaves only the rule loop; the outer loop goes on with the
                                    // next dropped file.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The base handler runs for every drop, including drops in other window types and
            // drops that carry no files.
            base.OnDragDrop(e);

            // Server and channel monitor views pass the same event arguments to DockDragDrop of
            // the control hosting the monitor, but only when that parent is a CustomTabControl.
            if (textViewType == TextViewType.IsServer && Options.Options.MainForm.DockManager.ServerMonitor.Parent is CustomTabControl)
            {
                ((CustomTabControl)Options.Options.MainForm.DockManager.ServerMonitor.Parent).DockDragDrop(e);
            }
            else if (textViewType == TextViewType.IsChannel && Options.Options.MainForm.DockManager.ChannelMonitor.Parent is CustomTabControl)
            {
                ((CustomTabControl)Options.Options.MainForm.DockManager.ChannelMonitor.Parent).DockDragDrop(e);
            }

        }

        /// <summary>
        /// Only WM_SETCURSOR is intercepted; every other message goes straight to the base window
        /// procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // 0x020 --> "WM_SETCURSOR"

            if (m.Msg != NativeMethods.WM_SETCURSOR)
            {
                base.WndProc(ref m);
                return;
            }

            // Show the system hand cursor
            if (Cursor == Cursors.Hand)
            {
                // When the control's Cursor is the Hand cursor, the system cursor is loaded and
                // set directly. The message is then given a zero result and the method returns
                // without calling the base procedure for it.
                NativeMethods.SetCursor(NativeMethods.LoadCursor(0, 32649));
                m.Result = IntPtr.Zero;
                return;
            }


            // With any other cursor the message gets the base handling.
            base.WndProc(ref m);
        }

        /// <summary>
        /// Picks the font style and colours for link text. Text starting with # counts as a channel
        /// link and uses the channel-link options; everything else uses the general link options.
        /// Each option only overrides its own part. With the colour option on, the back colour
        /// becomes -1 and the front colour becomes the Links event colour; with it off, the current
        /// values pass through. The text itself is returned unchanged.
        /// </summary>
        private static string FormatLinkStyleColor(string text, Style currentStyle, short currentFrontColor, short currentBackColor, out Style style, out short frontColor, out short backColor)
        {
            bool isChannel = text.StartsWith("#", StringComparison.Ordinal);

            style = currentStyle;
            if (isChannel && Links.UseChannelLinksFont)
                style = Links.LinkStyle;
            else if (!isChannel && Links.UseLinksFont)
                style = Links.LinkStyle;

            frontColor = currentFrontColor;
            backColor = currentBackColor;

            if (isChannel && Links.UseChannelLinksColor)
            {
                backColor = -1;
                frontColor = (short)ColorOptions.GetEventColor(EventNameColors.Links);
            }
            else if (!isChannel && Links.UseLinksColor)
            {
                backColor = -1;
                frontColor = (short)ColorOptions.GetEventColor(EventNameColors.Links);
            }

            return text;
        }

       

        /// <summary>
        /// Returns the width unchanged when it is at least 1 and 9 otherwise, so 0 gives 9 and 7
        /// gives 7.
        /// </summary>
        private static int GetAverageCharWidth(int width)
        {
            if (width < 1) width = 9;
            return width;
        }

        /// <summary>
        /// Builds one WrappedToken from the given values and appends it to list. WrapSize is only
        /// assigned for a positive wrap, so a wrap of 0 or less leaves the token's default
        /// WrapSize.
        /// </summary>
        private static void AddWrappedToken(short backColor, short frontColor, short lineColor, short rgblineColor,Style fontStyle, string text, int parentLine, short wrap, TokenType type, ICollection<WrappedToken> list, short width)
        {
            WrappedToken wrappedToken = new WrappedToken
            {
                BackColor = backColor,
                Color = frontColor,
                LineColor = lineColor,
                RgbLineColor = rgblineColor,
                Font = fontStyle,
                Text = text,
                ParentLine = parentLine,
                Type = type,
                Width = width
            };

            if (wrap > 0) wrappedToken.WrapSize = wrap;
            list.Add(wrappedToken);
        }

        private static int ConvertCharPos(string line, int pos)
        {
            // Starts at -1 so that the first visible character gets index 0.
            int parsedLength = -1;
            for (int i = 0; i < line.Length; i++)
            {
                switch (line[i])
                {
                    case '\u0002': // bold
                    case '\u0004': // hex colour
                    case '\u000F': // reset
                    case '\u0016': // reverse
                    case '\u001D': // italic
                    case '\u001E': // strikethrough
                    case '\u001F': // underline
                    case '\uF000': // link
                    case '\uF002': // hex colour
                        break;

                    case '\u0003': // mIRC colour
                        if (i + 1 < line.Length && char.IsNumber(line[i + 1]))
                        {
                            i++;
                            if (i + 1 < line.Length && char.IsNumber(line[i + 1])) i++;
                            if (i + 1 < line.Length && line[i + 1] == ',' && i + 2 < line.Length && char.IsNumber(line[i + 2]))
                            {
                                i++;
                                i++;
                                if (i + 1 < line.Length && char.IsNumber(line[i + 1])) i++;
                            }
                        }
                        break;

                    default:
                        parsedLength++;

                        // Found it
                        if (pos == parsedLength)
                        {
                            return i;
                        }

                        break;
                }
            }

            // Char was not found
            return (line.Length);
        }

        /// <summary>
        /// Returns how many display rows a formatted line takes, read from the Lines value of its
        /// first token. An out-of-range index, an empty buffer or a line with no tokens counts as
        /// one row.
        /// </summary>
        private int GetLineCount(int line)
        {
            if (line < 0 || formattedLines.Count == 0 || line >= formattedLines.Count ||
                formattedLines[line].Length == 0)
                return 1;
            return formattedLines[line][0].Lines;
        }

        /// <summary>
        /// Splits one raw line into MessageToken entries measured on hdc and stores them in
        /// formattedLines[index]; an index of -1 appends a new entry first. Text gathers in sb and
        /// is flushed as a token whenever a control code changes the running state, so each token
        /// holds a run with one style and colour. Returns the nick column indent, which is 0 when
        /// the nick column is off. With skipControlCodes set, link, image and style codes are kept
        /// as ordinary text, apart from the right-to-left override and the nick column marker,
        /// which are handled in both modes.
        /// </summary>
        internal int FormatLineHdc(IntPtr hdc, string line, short indent, int index, short linecolor, short rgblinecolor,
            short lineBackColor, bool isBottom, bool skipControlCodes = false)
        {
            // A line colour of -1 stands for the Normal event colour.
            linecolor = (linecolor == -1) ? (short)ColorOptions.GetEventColor(EventNameColors.Normal) : linecolor;

            StringBuilder sb = new StringBuilder();

            // A front colour of -1 marks runs with no colour code; the reset code puts it back to
            // -1.
            short frontColor = -1;
            // The background starts as the line's own back colour, and reset returns to it.
            short backColor = lineBackColor;

            bool bold = false;
            bool italic = false;
            bool underline = false;
            bool strikeout = false;
            bool crosscolor = false;
            bool inLinkTag = false;

            Style fontStyle = Style.Regular;

            bool isCustomForeColor = false;
            bool isCustomBackColor = false;

            bool isEmoticon = false;
            bool isPicturePreview = false;
            bool isNickIcon = false;

            bool inVerticalSpaceTag = false;

            // An index of -1 means a new line. An empty entry is appended, index becomes its slot,
            // and only in this case may the buffer be trimmed.
            bool addedNewline = index == -1;
            if (index == -1)
            {
                formattedLines.Add(new MessageToken[] { });
                index = formattedLines.Count - 1;
            }

            // Cleanup Buffered Lines
            if (addedNewline && maxBuffer > 0)
            {
                // Trimming runs only for new lines when maxBuffer is positive. At the bottom of
                // the view the buffer is cut back to maxBuffer lines. Otherwise it may grow to
                // maxBuffer + 1000 lines before being cut back to that mark. Example: with
                // maxBuffer 500, a view scrolled up holds up to 1500 entries, and the next new
                // line then removes one. The counts include the new empty entry.
                if (isBottom || formattedLines.Count > (maxBuffer + 1000))
                {
                    int removeNum = isBottom ? maxBuffer : (maxBuffer + 1000);
                    while (formattedLines.Count > removeNum)
                    {

                        // The row count of the oldest line is read before removal, because
                        // wrappedLineCount must shrink by exactly those rows once RemoveLines
                        // drops it.
                        int lc = GetLineCount(0);

                        int i2 = 0;
                        for (int i = 0; i < formattedLines.Count; i++)
                        {
                            if (formattedLines[i].Length == 0)
                                continue;
                            i2 += formattedLines[i][0].Lines;
                        }

                        RemoveLines(0, 1, false);

                        // wrappedLineCount is clamped at 0 after subtracting the removed rows.
                        wrappedLineCount -= lc;
                        if (wrappedLineCount < 0) wrappedLineCount = 0;

                        i2 = 0;
                        for (int i = 0; i < formattedLines.Count; i++)
                        {
                            if (formattedLines[i].Length == 0 && i == formattedLines.Count - 1)
                                continue;
                            i2 += GetLineCount(i);
                        }
                        // After each removal, wrappedLineCount must equal the sum of the row
                        // counts of the remaining lines, one for a line without tokens, leaving out
                        // the new line, not measured yet. Otherwise an exception is thrown here.
                        if (wrappedLineCount != i2)
                            throw new Exception("fail");

                        // Each removal moves the remaining lines up by one, so the target index
                        // and the unread markers move down with them, and markers at -1 stay -1.
                        // tmpUnreadline is reduced by the removed line's row count lc instead of
                        // by one.
                        index--;
                        if (unreadLine > -1) unreadLine--;
                        if (lastUnreadLine > -1) lastUnreadLine--;
                        if (tmpUnreadline > -1) tmpUnreadline -= lc;
                    }
                }
            }


            // Tokens for this line gather here and are copied into formattedLines at the end.
            List<MessageToken> tokens = new List<MessageToken>();

            bool insideNickColumn = false;
            // With the nick column on, the indent is LeftBorder plus the prefix width that
            // CalculatePrefix measures for this line in regular style. With the column off it is
            // 0.
            short indentSize = useNickColumn ? (short)(Messages.LeftBorder + CalculatePrefix(line, hdc, Style.Regular,
                true)) : (short)0;


            // Each case either handles a control code and continues with the next character, or
            // breaks so that the character is appended to sb after the switch.
            for (int i = 0; i < line.Length; i++)
            {
                switch (line[i])
                {
                    #region emotes/images
                    // Dropped even when skipControlCodes is set, so this character never reaches
                    // sb.
                    case '\u202E':
                        // Skip right-to-left override
                        continue;

                    case '\uE210':
                        // Custom Nick Column
                        if (insideNickColumn && Messages.CustomNickColumnSize > 0)
                        {
                            // Send back what we have
                            if (sb.Length > 0)
                            {
                                // Pending text inside a link tag is flushed with the link style
                                // and colours from FormatLinkStyleColor, and with crosscolor and
                                // the vertical-space flag passed as false.
                                if (inLinkTag)
                                {
                                    short backColor2 = backColor, frontColor2 = frontColor;
                                    Style fontStyle2 = fontStyle;

                                    // Alter link to use theme options
                                    string displayText = FormatLinkStyleColor(sb.ToString(), fontStyle, frontColor, backColor, out fontStyle2,
                                     out frontColor2, out backColor2);

                                    AddMessageToken(hdc, displayText, fontStyle2, frontColor2, backColor2,
                                      linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, false, false);

                                }
                                else
                                {
                                    AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                      linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
                                }
                                sb.Length = 0;
                            }

                            AddMessageToken(hdc, String.Empty, Style.Regular, frontColor, backColor,
                             linecolor, rgblinecolor, indent, tokens, (short)NickColumnSize, TokenType.Prefix, crosscolor, inVerticalSpaceTag);
                        }

                        insideNickColumn = !insideNickColumn;

                        if (insideNickColumn)
                        {
                            // Send back what we have
                            if (sb.Length > 0)
                            {
                                if (inLinkTag)
                                {
                                    short backColor2 = backColor, frontColor2 = frontColor;
                                    Style fontStyle2 = fontStyle;

                                    // Alter link to use theme options
                                    string displayText = FormatLinkStyleColor(sb.ToString(), fontStyle, frontColor, backColor, out fontStyle2,
                                     out frontColor2, out backColor2);

                                    AddMessageToken(hdc, displayText, fontStyle2, frontColor2, backColor2,
                                      linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, false, false);

                                }
                                else
                                {
                                    AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                        linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
                                }
                                sb.Length = 0;
                            }

                            AddMessageToken(hdc, String.Empty, Style.Regular, frontColor, backColor,
                                linecolor, rgblinecolor, indent, tokens, (short)(insideNickColumn ? indentSize : -1), TokenType.Regular, crosscolor, inVerticalSpaceTag);
                        }

                        break;

                    case '\uF000':
                        if (!skipControlCodes)
                        {
                            // Link tag
                            if (sb.Length > 0)
                            {
                                if (inLinkTag)
                                {
                                    short backColor2 = backColor, frontColor2 = frontColor;
                                    Style fontStyle2 = fontStyle;

                                    // Alter link to use theme options
                                    string displayText = FormatLinkStyleColor(sb.ToString(), fontStyle, frontColor, backColor, out fontStyle2,
                                     out frontColor2, out backColor2);

                                    AddMessageToken(hdc, displayText, fontStyle2, frontColor2, backColor2,
                                      linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, false, false);

                                }
                                else
                                {
                                    AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                        linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
                                }

                                sb.Length = 0;
                            }

                            inLinkTag = !inLinkTag;
                            continue;
                        }
                        break;

                    case '\uF001':
                        // Common Emoticon
                        if (!skipControlCodes)
                        {
                            if (isEmoticon)
                            {
                                // only process emote if we aren't inside a link tag
                                if (!inLinkTag)
                                {
                                    // Get the emoticon image
                                    ImageItem image = Emoticons.GetImage(formWindow, sb.ToString(),
                                        ImageHeight, false);
                                    int measuredChars;
                                    int measuredWidth = image != null && image.Image != null
                                        ? image.Size.Width
                                        : MeasureString(sb.ToString(), hdc, 0, out measuredChars, fontStyle, false, false);

                                    tokens.Add(new MessageToken
                                    {
                                        BackColor = backColor,
                                        Color = frontColor,
                                        LineColor = frontColor,
                                        Font = fontStyle,
                                        Text = sb.ToString(),
                                        Width = (short)measuredWidth,
                                        Indent = (indent),
                                        Prefix = -1,
                                        Type = TokenType.Emoticon
                                    });
                                    sb.Length = 0;
                                }

                                isEmoticon = false;
                            }
                            else
                            {
                                if (!inLinkTag)
                                {
                                    if (sb.Length > 0)
                                    {
                                        AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                          linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);

                                        sb.Length = 0;
                                    }
                                }

                                isEmoticon = true;
                            }
                            continue;
                        }
                        break;

                    case '\uF004':
                        // Matched an Inline Image
                        if (!skipControlCodes)
                        {
                            if (isPicturePreview)
                            {

                                // only process emote if we aren't inside a link tag
                                if (!inLinkTag)
                                {
                                    // Get the Picture image
                                    var image = InlineImages.GetPreview(formWindow, sb.ToString(),
                                        InlineImageHeight);
                                    int measuedWidth = image != null && image.Image != null
                                        ? image.Size.Width
                                        : 0;

                                    MessageToken pictureToken = new MessageToken
                                    {
                                        BackColor = backColor,
                                        Color = frontColor,
                                        LineColor = frontColor,
                                        Font = fontStyle,
                                        Text = sb.ToString(),
                                        Width = (short)measuedWidth,
                                        Indent = (indent),
                                        Prefix = -1,
                                        Type = TokenType.PicturePreview,
                                        Lines = image != null ? (short)Math.Ceiling((double)image.Size.Height / (double)(InlineImageHeight)) : (short)0
                                    };
                                    tokens.Add(pictureToken);

                                    // Clear string builder
                                    sb.Length = 0;

                                    // The first token carries the number of lines of the picture
                                    if (tokens.Count > 0)
                                    {
                                        // GetLineCount reads a line's row count from its first
                                        // token, so the picture's Lines value is copied onto
                                        // tokens[0]: the token is read, given the new value and
                                        // stored back. A later picture on the same line overwrites
                                        // it with its own count.
                                        MessageToken firstToken = tokens[0];
                                        firstToken.Lines = pictureToken.Lines;
                                        tokens[0] = firstToken;
                                    }
                                }

                                isPicturePreview = false;
                            }
                            else
                            {
                                if (!inLinkTag)
                                {
                                    if (sb.Length > 0)
                                    {
                                        AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                         linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);

                                        sb.Length = 0;
                                    }
                                }
                                isPicturePreview = true;
                            }
                            continue;
                        }
                        break;

                    case '\uF005':
                        // Matched a nickname
                        if (!skipControlCodes)
                        {
                            if (isNickIcon)
                            {
                                // only process icon if we aren't inside a link tag
                                if (!inLinkTag)
                                {
                                    // Get the nick icon image
                                    ImageItem image = GetNickIcon(sb.ToString());
                                    int measuredWidth = image != null && image.Image != null
                                        ? image.Size.Width
                                        : 0;

                                    tokens.Add(new MessageToken
                                    {
                                        BackColor = backColor,
                                        Color = frontColor,
                                        LineColor = frontColor,
                                        Font = fontStyle,
                                        Text = sb.ToString(),
                                        Width = (short)measuredWidth,
                                        Indent = (indent),
                                        Prefix = -1,
                                        Type = TokenType.NickIcon
                                    });
                                    sb.Length = 0;
                                }

                                isNickIcon = false;
                            }
                            else
                            {
                                if (!inLinkTag)
                                {
                                    if (sb.Length > 0)
                                    {
                                        AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                         linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);

                                        sb.Length = 0;
                                    }
                                }

                                isNickIcon = true;
                            }
                            continue;
                        }
                        break;
                    #endregion

                    #region styles

                    // Reverse flips crosscolor, which later flushes pass to AddMessageToken; the
                    // pending text is flushed first so it keeps the old setting.
                    case '\u0016':
                        // Reverse
                        if (!skipControlCodes)
                        {
                            // Inside a link the pending text is not flushed here, so style codes
                            // within a link only change the style in force when the link closes.
                            if (!inLinkTag && sb.Length > 0)
                            {
                                AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                  linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
                                sb.Length = 0;
                            }

                            crosscolor = !crosscolor;
                            continue;
                        }
                        break;

                    // Reset returns every running attribute to the line defaults, including the
                    // line back colour. It leaves inLinkTag and the emoticon, picture and
                    // nick-icon flags as they are.
                    case '\u000F':
                        // Reset
                        if (!skipControlCodes)
                        {
                            if (!inLinkTag && sb.Length > 0)
                            {
                                AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                  linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
                                sb.Length = 0;
                            }

                            fontStyle = Style.Regular;
                            frontColor = -1;
                            isCustomForeColor = false;
                            bold = false;
                            italic = false;
                            strikeout = false;
                            underline = false;
                            isCustomBackColor = false;
                            backColor = lineBackColor;
                            crosscolor = false;
                            inVerticalSpaceTag = false;
                            continue;
                        }
                        break;

                    // With ClassicTerminalBoldHighlight on, bold does not touch the font; it sets
                    // the vertical-space flag passed to AddMessageToken instead. Turning bold off
                    // clears that flag in both modes. With the option off, it also removes the
                    // Bold bit by XOR, relying on the bold flag to show that the bit was set.
                    case '\u0002':
                        // Bold
                        if (!skipControlCodes)
                        {
                            if (!inLinkTag && sb.Length > 0)
                            {
                                AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                  linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
                                sb.Length = 0;
                            }

                            if (bold)
                            {
                                if (!Messages.ClassicTerminalBoldHighlight)
                                    fontStyle ^= Style.Bold;
                                inVerticalSpaceTag = false;
                                bold = false;
                            }
                            else
                            {
                                if (Messages.ClassicTerminalBoldHighlight)
                                    inVerticalSpaceTag = true;
                                else
                                    fontStyle |= Style.Bold;
                                bold = true;
                            }
                            continue;
                        }
                        break;

                    // Underline, italic and strikethrough each keep a flag, so the closing code
                    // XORs off a bit that the opening code set with OR.
                    case '\u001F':
                        // Underline
                        if (!skipControlCodes)
                        {
                            if (!inLinkTag && sb.Length > 0)
                            {
                                AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                  linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
                                sb.Length = 0;
                            }

                            if (underline)
                            {
                                fontStyle ^= Style.Underline;
                                underline = false;
                            }
                            else
                            {
                                fontStyle |= Style.Underline;
                                underline = true;
                            }
                            continue;
                        }
                        break;

                    case '\u001D':
                        // Italic
                        if (!skipControlCodes)
                        {
                            if (!inLinkTag && sb.Length > 0)
                            {
                                AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                  linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
                                sb.Length = 0;
                            }

                            if (italic)
                            {
                                fontStyle ^= Style.Italic;
                                italic = false;
                            }
                            else
                            {
                                fontStyle |= Style.Italic;
                                italic = true;
                            }
                            continue;
                        }
                        break;

                    case '\u001E':
                        // Strikethrough
                        if (!skipControlCodes)
                        {
                            if (!inLinkTag && sb.Length > 0)
                            {
                                AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                  linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
                                sb.Length = 0;
                            }

                            if (strikeout)
                            {
                                fontStyle ^= Style.Strikeout;
                                strikeout = false;
                            }
                            else
                            {
                                fontStyle |= Style.Strikeout;
                                strikeout = true;
                            }
                            continue;
                        }
                        break;

                    case '\u0004':
                    case '\uF002':
                        // Hexadecimal color code

                        if (!skipControlCodes)
                        {
                            if (!inLinkTag && sb.Length > 0)
                            {
                                AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                  linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
                                sb.Length = 0;
                            }

                            if (isCustomForeColor)
                            {
                                frontColor = -1;
                                isCustomForeColor = false;
                            }

                            int foreColor = -1;
                            int backColor2 = -1;

                            // check to see if foreground color exists
                            if ((i + 6) < line.Length)
                            {
                                string hexStr = line.Substring(i + 1, 6);
                                if (Strings.IsHex(hexStr))
                                {
                                    i++; //remove the color char

                                    isCustomForeColor = true;
                                    foreColor = Messages.CacheColor(hexStr);
                                    if (foreColor == -1)
                                        isCustomForeColor = false;

                                    i += 5;
                                    if ((i + 7) < line.Length && line[i + 1] == ',')
                                    {
                                        hexStr = line.Substring(i + 2, 6);
                                        if (Strings.IsHex(hexStr))
                                        {
                                            isCustomBackColor = true;
                                            backColor2 = Messages.CacheColor(hexStr);

                                            if (backColor2 == -1)
                                                isCustomBackColor = false;

                                            i += 7;
                                        }
                                    }
                                }
                            }

                            // A parsed background is applied only together with a valid
                            // foreground.
                            if (foreColor > -1)
                            {
                                frontColor = (short)foreColor;

                                if (backColor2 > -1)
                                {
                                    backColor = (short)backColor2;
                                }
                            }
                            continue;
                        }
                        break;

                    case '\u0003':
                        // mIRC Color code

                        if (!skipControlCodes)
                        {
                            if (!inLinkTag && sb.Length > 0)
                            {
                                AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                                  linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
                                sb.Length = 0;
                            }

                            if (isCustomForeColor)
                            {
                                frontColor = -1;
                                isCustomForeColor = false;
                            }

                            // mIRC color codes
                            int foreColor = -1;
                            int backColor2 = -1;

                            if (i + 1 < line.Length && char.IsNumber(line[i + 1]))
                            {
                                isCustomForeColor = true;

                                i++;

                                // two digets this time
                                if (i + 1 < line.Length && char.IsNumber(line[i + 1]))
                                {
                                    if (int.TryParse(line[i].ToString() + line[i + 1], out foreColor) == false)
                                        foreColor = -1;

                                    i++;
                                }
                                else if (int.TryParse(line[i].ToString(), out foreColor) == false)
                                    foreColor = -1;

                                // Finished foreground color, grab background color if all is set
                                if (i + 1 < line.Length && line[i + 1] == ',' && i + 2 < line.Length && char.IsNumber(line[i + 2]))
                                {
                                    i++;

                                    isCustomBackColor = true;


                                    i++;
                                    // two digets this time
                                    if (i + 1 < line.Length && char.IsNumber(line[i + 1]))
                                    {
                                        if (int.TryParse(line[i].ToString() + line[i + 1], out backColor2) == false)
                                            backColor2 = -1;
                                        i++;
                                    }
                                    else if (int.TryParse(line[i].ToString(), out backColor2) == false)
                                        backColor2 = -1;
                                }

                            }
                            else
                            {
                                if (isCustomBackColor)
                                {
                                    isCustomBackColor = false;
                                    backColor = lineBackColor;
                                }
                            }

                            if (foreColor > -1)
                            {
                                frontColor = (short)foreColor;

                                if (backColor2 > -1)
                                {
                                    backColor = (short)backColor2;
                                }
                            }
                            continue;
                        }
                        break;

                        #endregion
                }

                // Plain characters, and control codes kept by skipControlCodes, are added to sb. A
                // run that reaches 1024 characters is flushed at once, so a long plain stretch is
                // split into tokens of at most that length.
                sb.Append(line[i]);
                if (sb.Length < 1024)
                    continue;

                AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                  linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
                sb.Length = 0;
            }

            // Text left after the last code becomes the final token.
            if (sb.Length > 0)
            {
                AddMessageToken(hdc, sb.ToString(), fontStyle, frontColor, backColor,
                  linecolor, rgblinecolor, indent, tokens, -1, TokenType.Regular, crosscolor, inVerticalSpaceTag);
            }

            // The finished tokens replace the entry at index, which for a new line is the empty
            // entry added at the start, moved down by any trimming above.
            formattedLines[index] = tokens.ToArray();

            tokens.Clear();
            return indentSize;
        }

        /// <summary>
        /// Works out the word under the mouse and what it is: link, channel or nick. It also runs
        /// the mouse test events when the word changes. skipEvents skips the events and only updates
        /// the cached word.
        /// </summary>
        private void FindText(bool skipEvents)
        {
            // Hover rows outside the wrapped range, and theme views, clear the cached word, the
            // hover position and the menu, then return.
            if (selectionHoverLine < 0 || selectionHoverLine > wrappedLineCount - 1 || textViewType == TextViewType.IsTheme)
            {
                ResetMenu();
                preFiltered = false;
                lastWord = String.Empty;
                LastFormattedWord = String.Empty;
                lastHotline = -1;
                lastHotlineWordPos = -1;
                return;
            }

            // Adjust selectionHoverLine to hover over first line of text with an inline image
            if (InlineImages.InlineImagesInWindow(formWindow) && lines.Count > 0 && selectionHoverLine > -1 &&
                selectionHoverLine < lines.Count)
            {
                // Rows below an image hold no tokens, so the search walks up past empty rows to
                // the row holding the picture token. If the pointer lies horizontally over that
                // picture, hovering moves to that row at character 0.
                int imageHoverLine = selectionHoverLine;

                while (imageHoverLine > 0 && lines[imageHoverLine].Count == 0) imageHoverLine--;

                // x tracks each token's left edge: it starts at LeftBorder, each token adds its
                // WrapSize before the test and its Width after, so the test compares the pointer
                // with the picture's own span.
                int x = Messages.LeftBorder;
                for (int i = 0; i < lines[imageHoverLine].Count; i++)
                {
                    x += lines[imageHoverLine][i].WrapSize;

                    if ((lines[imageHoverLine][i].Type & TokenType.PicturePreview) == TokenType.PicturePreview)
                    {
                        InlineImageItem imageItem = InlineImages.GetPreview(formWindow,
                            lines[imageHoverLine][i].Text, InlineImageHeight, false);

                        int mouseX = PointToClient(Cursor.Position).X;
                        if (imageItem != null && imageItem.Image != null && mouseX < x + imageItem.Size.Width &&
                            mouseX > x)
                        {
                            selectionHoverLine = imageHoverLine;
                            selectionHoverChar = 0;
                            break;
                        }
                    }

                    x += lines[imageHoverLine][i].Width;
                }
            }

            int preCharCount = 0;

            try
            {
                // hotline is built by CombineWrapped, and preCharCount from that call is added to
                // the row position to give hotlineChar. A hover char of -1 or less gives an empty
                // hotline and skips the call. An exception from the call leaves hotline as it was
                // and preCharCount at 0.
                hotline = selectionHoverChar <= -1 ? string.Empty : CombineWrapped(out preCharCount, true);
            }
            catch
            {
            }

            // A position of -1, or one that falls on a space in hotline, clears the cached state
            // just as an out-of-range row does.
            hotlineChar = selectionHoverChar + preCharCount;

            // Nothing at hover position
            if (hotlineChar == -1 || (hotline.Length > 0 && hotlineChar > -1 && hotlineChar <
                hotline.Length && hotline[hotlineChar] == ' '))
            {
                ResetMenu();
                preFiltered = false;
                lastWord = String.Empty;
                LastFormattedWord = String.Empty;
                lastHotline = -1;
                lastHotlineWordPos = -1;
                return;
            }

            // Words are numbered from 1 by spaces: the spaces from the hover position to the end
            // are subtracted from the word count. In "a bc d" with hotlineChar 3, on c, there are
            // 3 words and one space in "c d", giving word 2. A position of 0 or past the end gives
            // word 1.
            int parts = Strings.Count(hotline, ' ') + 1;

            int wordIndex = (hotlineChar <= 0 || hotlineChar > hotline.Length)
                ? 1
                : parts - Strings.Count(hotline.Substring(hotlineChar), ' ');

            hotlineLineWordPosNum = wordIndex;
            // Holds the word number and the one-based line number from LineFromWrappedLine,
            // separated by a space, for example "2 15".
            hotlineLineWordPos = wordIndex + " " + (LineFromWrappedLine(selectionHoverLine) + 1);


            int index;
            // The text that Strings.FindWord gives for hotlineChar is trimmed of spaces; when
            // nothing is left, the state is cleared as for an empty hover.
            string tmp = Strings.FindWord(hotline, hotlineChar, out index).Trim(' ');
            if (String.IsNullOrEmpty(tmp))
            {
                ResetMenu();
                preFiltered = false;
                lastWord = String.Empty;
                LastFormattedWord = String.Empty;
                lastHotline = -1;
                lastHotlineWordPos = -1;
                return;
            }

            // Compares the hovered row and word number with those cached by the last run that went
            // through the event branch.
            bool samePositionAsBefore = lastHotline == selectionHoverLine && lastHotlineWordPos == wordIndex;

            // When the word was already filtered, or skipEvents is set, only the word and the menu
            // are refreshed, and no events run again.
            if (skipEvents || (preFiltered && samePositionAsBefore))
            {
                // Still on the same word, no point redoing the events, just update values
                LastFormattedWord = tmp;
                lastWord = tmp;
                // MenuType is set to Default before SetMenuType runs with reset false, so a word
                // that matches nothing stays Default without ResetMenu being called.
                MenuType = MenuType.Default;
                SetMenuType(tmp, false);
            }
            else
            {
                // Update cached data
                lastHotline = selectionHoverLine;
                // The row and word number are cached, so the next call on the same word can skip
                // the events once they have been filtered.
                lastHotlineWordPos = wordIndex;

                // Make sure the current line & word position is not filtered
                LastFormattedWord = tmp;
                lastWord = tmp;
                // preFiltered starts false for the new word and is set again only if the mouse
                // event test below filters it.
                preFiltered = false;

                // Redraw menu
                SetMenuType(tmp, true);

                if (formWindow != null)
                {
                    // Events run only when the pointer has moved to a different word; staying on
                    // an unfiltered word just refreshes the menu.
                    if (!samePositionAsBefore)
                    {
                        // Don't run the event, if a selection is present
                        if (selectedTextFormatted.Length == 0)
                        {
                            // Test to see if something will happen with this word
                            bool processed;
                            // TestBeforeEvents runs with the mouse event type. When it reports
                            // processed with a false result, the hand cursor is shown and
                            // preFiltered is set, so later calls on this word take the quick path
                            // above.
                            bool testResult = TestBeforeEvents(out processed, "mouse");

                            // Event has been processed with result, cache this so nothing happens again.
                            if (processed && testResult == false)
                            {
                                if (Cursor != Cursors.Hand)
                                    Cursor = Cursors.Hand;

                                preFiltered = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts word by testing, in order, for a URL, a channel name and a nick, and stops at the
        /// first one whose span in hotline contains hotlineChar. On a hit it shows the hand cursor
        /// and sets LastFormattedWord and MenuType. The spans are made absolute with textIndex.
        /// When nothing matches, ResetMenu runs only if reset is true.
        /// </summary>
        private void SetMenuType(string word, bool reset)
        {
            // URL match


            List<Urls.UrlItem> matches = new List<Urls.UrlItem>();
            Urls.ParseUrl(word, false, false, matches);

            // Extract Channel name from last word
            int actualPos;
            string channel;

            // Grab this to update hotlineChar
            int textIndex = 0;
            // Walks left from hotlineChar to the nearest space. After the final increment,
            // textIndex is the one-based start of the word: 3 for bc in "a bc d", and 1 when the
            // word begins the line or hotlineChar is 0 or out of range.
            if (hotline.Length > 0 && hotlineChar > 0 && (hotlineChar < hotline.Length))
            {
                textIndex = hotlineChar;
                while (textIndex > 0)
                {
                    if (hotline[textIndex] == ' ')
                    {

                        textIndex++;
                        break;
                    }
                    textIndex--;
                }
            }
            textIndex++;

            if (matches.Count > 0)
            {
                // realStart and realEnd give the first URL match's span in hotline with an
                // exclusive end; only a pointer inside it makes the word a link.
                int realStart = matches[0].Start - 1 + textIndex;
                int realEnd = matches[0].Start - 1 + matches[0].Length + textIndex;

                if (hotlineChar >= realStart && hotlineChar < realEnd)
                {
                    if (Cursor != Cursors.Hand)
                        Cursor = Cursors.Hand;

                    // Populate the last word
                    LastFormattedWord = matches[0].Url;
                    MenuType = MenuType.Link;
                    return;
                }
            }

            // Channel extraction receives a flag that is true outside channel and server views,
            // and inside those views only from the fifth word on.
            if (!String.IsNullOrEmpty(channel = Strings.ExtractChannelName(word, out actualPos, textViewType != TextViewType.IsChannel && textViewType != TextViewType.IsServer || hotlineLineWordPosNum > 4)))
            {
                // verify we're hovering on a channel
                int indx = actualPos - 1 + textIndex;
                // The channel span includes both ends, so a 5-character channel starting at indx
                // 10 covers positions 10 to 14.
                int indx2 = indx + channel.Length - 1;

                if (hotlineChar >= indx && hotlineChar <= indx2)
                {
                    if (Cursor != Cursors.Hand)
                        Cursor = Cursors.Hand;

                    LastFormattedWord = channel;
                    MenuType = MenuType.Channel;
                    return;
                }
            }

            // Is Word a spam from a nickname? e.g. messages users type in the channel : or ,
            string spamNick = word;
            // The word is passed through Strings.FormatNick with the window. A non-empty result is
            // found in the word without regard to case, and it counts as the nick only if the
            // pointer falls within it.
            spamNick = Strings.FormatNick(spamNick, formWindow);

            if (!String.IsNullOrEmpty(spamNick))
            {
                int startpos = word.IndexOf(spamNick, StringComparison.OrdinalIgnoreCase);

                // Verify we're hovering on a nickname
                int indx = startpos - 1 + textIndex;
                // With textIndex one-based, startpos - 1 + textIndex is the nick's first position
                // in hotline, and the end is exclusive. For "@bob" at the start of hotline with
                // nick bob, startpos 1 gives positions 1 to 3.
                int indx2 = startpos - 1 + spamNick.Length + textIndex;

                if (hotlineChar >= indx && hotlineChar < indx2)
                {
                    if (Cursor != Cursors.Hand)
                        Cursor = Cursors.Hand;

                    // Populate the last word
                    LastFormattedWord = spamNick;
                    MenuType = MenuType.Nick;
                    return;
                }

                // A word with a nick whose span misses the pointer still clears the menu when
                // reset is set.
                if (reset)
                    ResetMenu();
            }
            else if (reset)
            {
                ResetMenu();
            }
        }
    }
}
