/*
 * Holds the nested types and helper methods the text view uses to lay out, style and select
 * message text. Incoming lines are queued as LineQueueItem records and split into MessageToken
 * entries that carry colours, indent and Style/TokenType flags. Those entries are then wrapped
 * into WrappedToken entries. The helpers read shared view state such as the nick-column width,
 * message width, hover position and the lines list. NewMessageWidth sizes wrapped text,
 * GetFontHandle picks a stored handle for a style combination, and ToggleWordSelection,
 * IsPicturePreview and ShowNicklist answer mouse-driven questions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Client = ZensaLix.IRC.Client;
using Messages = ZensaLix.IRC.Client.Messages;

namespace ZensaLix.GUI.Controls {
    public sealed partial class TextView : Control {
        /// <summary>
        /// Style values are bit flags combined with |, and GetFontHandle maps each combination to
        /// its own handle.
        /// </summary>
        [Flags]
        internal enum Style : byte {
            Regular = 0,
            Bold = 1,
            Italic = 2,
            Underline = 4,
            Strikeout = 8
        }

        /// <summary>
        /// These are bit flags, so one token can carry several types at once; test them with a
        /// mask, as IsPicturePreview does.
        /// </summary>
        [Flags]
        internal enum TokenType : byte {
            Regular = 0x0,
            Emoticon = 0x1,
            Prefix = 0x2,
            NickIcon = 0x4,
            PicturePreview = 0x8,
            MissingGlyphs = 0x10,
            Reverse = 0x20,
            ClassicTerm = 0x40
        }

        /// <summary>
        /// These are plain values, not flags: they run sequentially, so combining them with | would
        /// produce another member.
        /// </summary>
        internal enum TextViewType {
            Normal = 0x1,
            IsTheme = 0x2,
            IsLog = 0x3,
            IsRawlog = 0x4,
            IsServer = 0x5,
            IsChannel = 0x6
        }

        /// <summary>
        /// Only widens the nick column, and only when the column is in use and expansion is
        /// enabled; a smaller width is ignored.
        /// </summary>
        private void SetColumnMaxWidth(int width) {
            if (useNickColumn && Messages.NickColumExpand && width > internalColumnWidth) {
                SetColumnWidth(width);
            }
        }

        /// <summary>
        /// Each of the sixteen combinations of Bold, Italic, Underline and Strikeout has its own
        /// case. Any other value, such as one with undefined bits, falls back to the regular
        /// handle.
        /// </summary>
        private IntPtr GetFontHandle(Style fontStyle) {
            IntPtr returnValue;
            switch (fontStyle) {
                case Style.Regular:
                    returnValue = style1;
                    break;
                case Style.Bold:
                    returnValue = style2;
                    break;
                case Style.Italic:
                    returnValue = style3;
                    break;
                case Style.Underline:
                    returnValue = style4;
                    break;
                case Style.Italic | Style.Underline | Style.Bold:
                    returnValue = style5;
                    break;
                case Style.Bold | Style.Italic:
                    returnValue = style6;
                    break;
                case Style.Bold | Style.Underline:
                    returnValue = style7;
                    break;
                case Style.Italic | Style.Underline:
                    returnValue = style8;
                    break;
                case Style.Strikeout:
                    returnValue = style9;
                    break;
                case Style.Bold | Style.Strikeout:
                    returnValue = style10;
                    break;
                case Style.Italic | Style.Strikeout:
                    returnValue = style11;
                    break;
                case Style.Underline | Style.Strikeout:
                    returnValue = style12;
                    break;
                case Style.Italic | Style.Underline | Style.Bold | Style.Strikeout:
                    returnValue = style13;
                    break;
                case Style.Bold | Style.Italic | Style.Strikeout:
                    returnValue = style14;
                    break;
                case Style.Bold | Style.Underline | Style.Strikeout:
                    returnValue = style15;
                    break;
                case Style.Italic | Style.Underline | Style.Strikeout:
                    returnValue = style16;
                    break;
                default:
                    returnValue = style1;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the pixel width available for text and sets wrap to the left offset of
        /// continuation lines. With a nick column of 104, LeftBorder 4 and messageWidth 500, wrap
        /// is 100 and the result is 396. Without a column, an indent of 30 with maxCharacterWidth
        /// 10 passes the check (40 &lt; 466), so wrap is 30 and the result is 466.
        /// </summary>
        private int NewMessageWidth(short indent, out short wrap) {
            wrap = 0;
            if (useNickColumn) {
                wrap = (short) (internalColumnWidth - Messages.LeftBorder);

                return messageWidth - Messages.LeftBorder - wrap;
            }
            if (indent > 0 && indent + maxCharacterWidth < messageWidth - Messages.LeftBorder - indent) {
                wrap = indent;
                return messageWidth - Messages.LeftBorder - indent;
            }
            // The result is never below one character width plus one pixel, so even a very narrow
            // view still lays out a glyph per line.
            return messageWidth - Messages.LeftBorder <= maxCharacterWidth + 1
                ? maxCharacterWidth + 1
                : messageWidth - Messages.LeftBorder;
        }

        /// <summary>
        /// Selects the word under the pointer, or the whole combined line on a triple click, by
        /// rewriting the first selection item. Returns true only when a word was found and a
        /// repaint was requested.
        /// </summary>
        private bool ToggleWordSelection(bool trippleClick) {
            if (selectionHoverLine < 0 || selectionHoverLine > wrappedLineCount - 1 ||
                textViewType == TextViewType.IsTheme) {
                return false;
            }
            int charCorrection = 0;
            string currentLine = string.Empty;
            // If combining the wrapped parts throws, currentLine stays empty, and a triple click
            // then gets an end position of zero.
            try {
                currentLine = selectionHoverChar > -1 ? CombineWrapped(out charCorrection, false) : string.Empty;
            } catch { }
            // charCorrection shifts the hover character from the wrapped row into the combined
            // line.
            int selectionHoverPos = selectionHoverChar + charCorrection;
            // Hovering off any character, or on a space, ends the method without selecting.
            if (selectionHoverPos == -1 || (currentLine.Length > 0 && selectionHoverPos > -1 &&
                selectionHoverPos < currentLine.Length && currentLine[selectionHoverPos] == ' ')) {
                return false;
            }
            int startWord;
            // The word comes from hotline at hotlineChar, not from currentLine, which only
            // supplies the triple-click range.
            string word = Utils.Strings.FindWord(hotline, hotlineChar, out startWord).Trim(' ');
            if (!string.IsNullOrEmpty(word)) {
                if (trippleClick) {
                    if (selectionItems.Count == 0) {
                        selectionItems.Add(new SelectionItem());
                    }
                    selectionItems[0].SelectionStartChar = 0;
                    selectionItems[0].SelectionEndChar = currentLine.Length;
                } else {
                    if (selectionItems.Count == 0) {
                        selectionItems.Add(new SelectionItem());
                    }
                    selectionItems[0].SelectionStartChar = startWord;
                    selectionItems[0].SelectionEndChar = startWord + word.Length;
                }
                Invalidate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every position starts at -1, meaning not set.
        /// </summary>
        internal class SelectionItem {
            internal bool Highlight;
            internal int SelectionStartLine = -1;
            internal int SelectionStartChar = -1;
            internal int SelectionEndLine = -1;
            internal int SelectionEndChar = -1;
            internal int SelectionScrollStart = -1;
            internal int SelectionScrollEnd = -1;
            internal int SelectionScrollStartChar = -1;
            internal int SelectionScrollEndChar = -1;
        }

        /// <summary>
        /// True when the line at index holds a picture-preview token, or when index sits among
        /// trailing empty rows and the last non-empty line before them holds one. A non-empty
        /// following line rules it out. For example, with lines [A with preview, empty, empty],
        /// index 2 walks back to 0 and returns true.
        /// </summary>
        private bool IsPicturePreview(int index) {
            if (index < 0 || lines.Count == 0 || index >= lines.Count) {
                return false;
            }
            if (index + 1 < lines.Count && lines[index + 1].Count > 0) {
                return false;
            }
            while (index > 0 && lines[index].Count == 0) {
                index--;
            }
            for (int i = 0; i < lines[index].Count; i++) {
                if ((lines[index][i].Type & TokenType.PicturePreview) == TokenType.PicturePreview) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when there is no window or server, the nick is not a known server user, or
        /// nicklist icons are off. Otherwise it passes the user's nick, mask and channel prefix
        /// (empty outside a channel) to the icon lookup at the current image height.
        /// </summary>
        private Options.ImageItem GetNickIcon(string nick) {
            string channelPrefix = string.Empty;
            if (formWindow == null || formWindow.Server == null || !formWindow.Server.Users.ContainsKey(nick) ||
                !Options.NicklistIcons.ShowNicklistIcons) {
                return null;
            }
            var user = formWindow.Server.Users[nick];
            var channel = Client.WindowControl.GetChannel(formWindow);
            if (channel != null && channel.Users.ContainsKey(nick)) {
                channelPrefix = channel.Users[nick].ChannelPrefix;
            }
            return Options.NicklistIcons.FindNickIcon(user.Nick, user.Mask, channelPrefix,
                channel != null ? channel.Name : string.Empty, Utils.Enums.NickItemMethod.Message, -1, formWindow.Server,
                ImageHeight);
        }

        /// <summary>
        /// Shows an auto-hiding nicklist when the pointer nears its docked edge, and returns true
        /// in that case so the caller can cancel its own handling. The hot zone is
        /// Nicklist.Width/1.75 wide: with Width 800 and a 175-wide right-docked list, any x from
        /// 700 upward triggers it.
        /// </summary>
        private bool ShowNicklist(int x) {
            bool cancel = false;
            if (!Capture && formWindow != null && formWindow.Nicklist != null && !formWindow.Nicklist.Off &&
                formWindow.Nicklist.AutoHide && formWindow.IsActive && !formWindow.Nicklist.Visible) {
                if ((formWindow.Nicklist.Dock == DockStyle.Right && x >= Width - formWindow.Nicklist.Width / 1.75) ||
                    (formWindow.Nicklist.Dock == DockStyle.Left && x <= formWindow.Nicklist.Width / 1.75 && x > 0)) {
                    cancel = true;
                    // For a right-docked list, StartAutoShow is called when the scroll icon or
                    // line-marker icon applies. The direct Show below runs only when no show timer
                    // is running.
                    if (Messages.ShowScrollIcon && !IsBottom &&
                        formWindow.Nicklist.Dock == DockStyle.Right) {
                        formWindow.Nicklist.StartAutoShow();
                    }
                    if (Messages.ShowLineMarkerIcon && HasNotVisibleMarker() &&
                        formWindow.Nicklist.Dock == DockStyle.Right) {
                        formWindow.Nicklist.StartAutoShow();
                    }
                    if (!formWindow.Nicklist.ShowTimerRunning()) formWindow.Nicklist.Show();
                }
            }
            return cancel;
        }

        /// <summary>
        /// One pending line with its colours, indent, flags and URLs, before it is split into
        /// tokens.
        /// </summary>
        private struct LineQueueItem {
            internal string Message;
            internal short Indent;
            internal short LineColor;
            internal short RgbColor;
            internal short LineBackColor;
            internal bool Beep;
            internal bool SkipControlCodes;
            internal List<Utils.Urls.UrlItem> Urls;
        }

        /// <summary>
        /// Sequential layout with Pack = 1 keeps the fields in declared order with no padding
        /// between them.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        internal struct MessageToken {
            internal string Text;
            internal short Width;
            internal short Color;
            internal short BackColor;
            internal short LineColor;
            internal short RgbLineColor;
            internal short Indent;
            internal short Prefix;
            internal short Lines;
            internal Style Font;
            internal TokenType Type;
        }

        /// <summary>
        /// Uses the same packed layout as MessageToken, and adds ParentLine and WrapSize.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        internal struct WrappedToken {
            internal string Text;
            internal int ParentLine;
            internal short Color;
            internal short BackColor;
            internal short LineColor;
            internal short RgbLineColor;
            internal short WrapSize;
            internal short Width;
            internal Style Font;
            internal TokenType Type;
        }
    }
}
