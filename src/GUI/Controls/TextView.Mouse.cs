/*
 * Draws on the back buffer and handles keyboard, resize, disposal and mouse input for the partial
 * TextView control, which holds its text as formattedLines (token arrays) and lines (wrapped
 * tokens). A left press stores a zero-length selection in selectionItems[0] and sets either
 * isSelectingText or isResizingNickColumn. While the mouse is captured, moves extend that
 * selection or drag the nick column divider. Release resets those flags, copies the selection to
 * the clipboard when AutoCopyClipboard is set, and returns focus to the editbox. ReMeasureLines
 * recomputes token widths and prefix widths on one shared device context. PaintImage redraws a
 * single image into the buffered graphics and pushes the buffer to the screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.IRC;
using Client = ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.GUI.Controls
{
    public sealed partial class TextView : Control
	{
		// Key Press/Key Downs
		protected override bool IsInputKey(Keys keyData)
		{
			// Reports plain and Shift-modified arrow keys as input keys, so the control receives
			// them instead of WinForms using them for focus navigation.
			switch(keyData)
			{
				case Keys.Up:
				case Keys.Left:
				case Keys.Down:
				case Keys.Right:
				case Keys.Shift | Keys.Up:
				case Keys.Shift | Keys.Left:
				case Keys.Shift | Keys.Down:
				case Keys.Shift | Keys.Right:
					return true;
			}
			// Every other key keeps the default handling.
			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// Calling OnResize when visibility changes catches up on the layout it skipped while the
		/// control was hidden.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			OnResize(EventArgs.Empty);
		}

		/// <summary>
		/// When disposing, the line buffers and graphics resources are released before the base
		/// dispose runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// this DOES need to be here for garbage collection
				RemoveLines(0, formattedLines.Count, false);
				// Setting Capacity to 0 after the removal lets the list drop its backing array,
				// not just its items.
				formattedLines.Capacity = 0;
				lines.Clear();
				lines.Capacity = 0;

				// Exceptions from disposing the graphics objects are swallowed, so the scroll-bar
				// unsubscribe and MemoryCleanup still run.
				try {
					if (bufferedGraphics != null)
						bufferedGraphics.Dispose();

					if(bufferedGraphicsContext != null)
						bufferedGraphicsContext.Dispose();
				}
				catch (Exception) { }

				// unsubscribe from scroll events
				if (scrollBar != null)
				{
					// Unhooks the handler so the scroll bar no longer references this control
					// after disposal.
					scrollBar.ValueChanged -= OnScrollBarScroll;
				}
			}

			// MemoryCleanup runs whether disposing is true or false.
			MemoryCleanup();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Handles resizing, with early exits that still call base.OnResize so the Resize event is
		/// raised.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			// When BlockResize is set nothing runs, not even base.OnResize.
			if (BlockResize) return;

			// No resizing of non-visible log windows
			if (textViewType == TextViewType.IsLog)
			{
				// A log view in a minimized form skips re-layout, which avoids wrapping lines to a
				// size nobody can see.
				Form form = FindForm();
				if (form != null && form.WindowState == FormWindowState.Minimized)
				{
					base.OnResize(e);
					return;
				}
			}

			// Hidden, return
			if (Visible == false)
			{
				base.OnResize(e);
				return;
			}

			// Reset find
			ResetSearch(true);

			// Proceed as normal
			base.OnResize(e);

			// Resize window
			ResizeMessages();

			// Resize image
			ResizeBackgroundImage();
		}

		/// <summary>
		/// Recomputes the Width (and, for previews, Lines) of every token in formattedLines, plus
		/// each line's prefix width, then passes the largest prefix to SetColumnMaxWidth. It
		/// returns without doing anything when no buffered graphics exist.
		/// </summary>
		internal void ReMeasureLines()
		{
			if (bufferedGraphics == null || bufferedGraphics.Graphics == null) return;

			// One HDC is taken for the whole pass and handed to MeasureString and CalculatePrefix;
			// it is released after the loop.
			IntPtr deviceContext = bufferedGraphics.Graphics.GetHdc();

			// Rebuilds each line's text with control codes and image markers; this string is what
			// CalculatePrefix measures.
			StringBuilder currentWrap = new StringBuilder();

			int tmpMaxPrefixSize = 0;

			for (int i = 0; i < formattedLines.Count; i++)
			{
				currentWrap.Length = 0;

				// -1 means no prefix-carrying token has been found on this line yet.
				int prefixToken = -1;

				selcolor = -1;
				selbackcolor = -1;
				selbold = false;
				selitalic = false;
				selunderline = false;
				selReverse = false;
				bool missingGlyphs = false;
				selStrikeOut = false;

				MessageToken[] tokens = formattedLines[i];
				Style prefixStyle = Style.Regular;

				for (int j = 0; j < tokens.Length; j++)
				{
					MessageToken cachedWrap = tokens[j];

					if ((cachedWrap.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs)
						missingGlyphs = true;

					// The first token with Prefix > -1 that is not itself flagged Prefix carries
					// the line's prefix width, and its font is used to measure it.
					if (prefixToken == -1 && cachedWrap.Prefix > -1 && (cachedWrap.Type & TokenType.Prefix) != TokenType.Prefix)
					{
						prefixStyle = cachedWrap.Font;
						prefixToken = j;
					}

					AddControlCodes(cachedWrap, currentWrap);
					if ((cachedWrap.Type & TokenType.Emoticon) == TokenType.Emoticon)
					{
						ImageItem ii = null;
						if (ZensaLix.Options.Emoticons.EmoticonsInWindow(formWindow))
							ii = ZensaLix.Options.Emoticons.GetImage(formWindow, cachedWrap.Text, ImageHeight, false);
						if (ii != null && ii.Image != null)
						{
							cachedWrap.Width = (short)ii.Size.Width;
							currentWrap.Append('\uF001');
							currentWrap.Append(cachedWrap.Text);
							currentWrap.Append('\uF001');
						}
						else
						{
							currentWrap.Append(cachedWrap.Text);
							cachedWrap.Width = (short)MeasureString(cachedWrap.Text, deviceContext, 0, out _, cachedWrap.Font, false, (cachedWrap.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
						}
					}
					else if ((cachedWrap.Type & TokenType.PicturePreview) == TokenType.PicturePreview)
					{
						// For a preview, Lines is the number of InlineImageHeight rows the image
						// spans. For example, a height of 250 with InlineImageHeight 100 gives
						// ceil(2.5) = 3. Nothing is appended to currentWrap for previews.
						InlineImageItem ii = InlineImages.GetPreview(formWindow, cachedWrap.Text, InlineImageHeight);
						if (ii != null && ii.Image != null)
						{
							cachedWrap.Lines = (short)(ii != null
								? Math.Ceiling((double)ii.Size.Height / InlineImageHeight)
								: 0);
							cachedWrap.Width = (short)ii.Size.Width;
						}
						else
							cachedWrap.Width = 0;
					}
					else if ((cachedWrap.Type & TokenType.NickIcon) == TokenType.NickIcon)
					{
						var ii = GetNickIcon(cachedWrap.Text);

						if (ii != null && ii.Image != null)
						{
							cachedWrap.Width = (short)ii.Size.Width;
							currentWrap.Append('\uF005');
							currentWrap.Append(cachedWrap.Text);
							currentWrap.Append('\uF005');
						}
						else
							cachedWrap.Width = 0;
					}
					else
					{
						const string tmpTag = "\uE210";

						currentWrap.Append(cachedWrap.Text);
						cachedWrap.Width = (short)MeasureString(cachedWrap.Text.Replace(tmpTag, string.Empty), deviceContext, 0, out _, cachedWrap.Font, false, (cachedWrap.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);
					}
					// Stores the updated Width or Lines back into the token array held by
					// formattedLines[i].
					tokens[j] = cachedWrap;
				}

				if (prefixToken > -1)
				{
					// Without a nick column the prefix width is 0. Otherwise it is LeftBorder plus
					// the measured prefix; for example, LeftBorder 4 and a 60px prefix give 64.
					int tmpPrefixSize = useNickColumn == false
						? 0
						: (short)(ZensaLix.IRC.Client.Messages.LeftBorder + CalculatePrefix(currentWrap.ToString(), deviceContext, prefixStyle, missingGlyphs));

					MessageToken prefixWrap = tokens[prefixToken];
					prefixWrap.Prefix = (short)tmpPrefixSize;
					tokens[prefixToken] = prefixWrap;

					// Keeps the widest prefix across all lines for SetColumnMaxWidth.
					if (tmpPrefixSize > tmpMaxPrefixSize)
						tmpMaxPrefixSize = tmpPrefixSize;
				}
			}

			bufferedGraphics.Graphics.ReleaseHdc(deviceContext);

			SetColumnMaxWidth(tmpMaxPrefixSize);
		}

		/// <summary>
		/// The checks run in a fixed order, and several return early: scroll-bar reveal, topic
		/// reveal, nick column divider, icons, find, tooltip, and finally selection extension.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// allow scrollbar to be shown when hiding with mouse
			if (scrollBar.AutoHide && Capture == false && scrollBar.Visible == false && e.X >= Width - SystemInformation.VerticalScrollBarWidth)
			{
				// A hidden auto-hide scroll bar is shown when the pointer comes within one
				// scroll-bar width of the right edge and nothing is captured.
				if (scrollBar.Visible == false) ToggleScrollbar(true);
				return;
			}

			// nicklist and topic handling
			if (ShowNicklist(e.X) == false && Capture == false && formWindow != null && formWindow.TopicBox != null &&
				formWindow.TopicBox.VisibilityStyle != VisibilityStyle.Off
				&& TopicBox.AutoHide && formWindow.IsActive && formWindow.TopicBox.Visible == false 
				&& e.Y < formWindow.TopicBox.Height)
			{
				// Reveals an auto-hidden topic box when the pointer enters its height at the top
				// of the active window, but only when ShowNicklist(e.X) returned false.
				formWindow.TopicBox.Show();
				return;
			}

			// Convert from coordinates to char
			int tempSelectionHoverLine = selectionHoverLine;
			// The previous hover position is kept so the tooltip is only replaced when the hovered
			// line or char actually changes.
			int tempSelectionHoverChar = selectionHoverChar;
			selectionHoverLine = WrappedLineFromPos(e.Y);
			selectionHoverChar = CharFromIndex(selectionHoverLine, e.X, true);

			bool isNewSelectionHover = tempSelectionHoverLine != selectionHoverLine || selectionHoverChar != tempSelectionHoverChar;

			// Handle nick column width resizing
			if (useNickColumn && ZensaLix.IRC.Client.Messages.NickColumnDivider != 1 && ZensaLix.IRC.Client.Messages.NickColumnDivider != 3)
			{
				// The divider grab zone is the strip strictly between internalColumnWidth -
				// NickColumnSize + 1 and internalColumnWidth. In divider mode 2 the divider is
				// drawn only while it is hovered; modes 1 and 3 skip this block.
				if (e.X > (internalColumnWidth - NickColumnSize + 1) && e.X < internalColumnWidth && !isSelectingText)
				{
					if (Cursor != Cursors.SizeWE) Cursor = Cursors.SizeWE;
					if (ZensaLix.IRC.Client.Messages.NickColumnDivider == 2)
					{
						showNickColumn = true;
						Invalidate();
					}
				}
				else if (!isResizingNickColumn && Cursor == Cursors.SizeWE)
				{
					Cursor = Cursors.Arrow;
					if (showNickColumn)
					{
						showNickColumn = false;
						Invalidate();
					}
				}
				else if (showNickColumn)
				{
					showNickColumn = false;
					Invalidate();
				}

				// While a drag started on the divider is captured, the column width follows the
				// mouse X and the rest of the method is skipped.
				if (Capture && isResizingNickColumn)
				{
					SetColumnWidth(e.X);
					return;
				}
			}

			// Give options for nick column special input
			if (useNickColumn && e.X > (internalColumnWidth - NickColumnSize + 1) && e.X < internalColumnWidth && !isSelectingText)
			{
				// Hovering the divider zone outside a selection switches the context menu to the
				// nick column menu.
				MenuType = MenuType.NickColumn;
				return;
			}

			// While the resize cursor is showing, no hover, find or selection work is done.
			if (Cursor == Cursors.SizeWE) return;

			// Mouse over scroll area
			if (ZensaLix.IRC.Client.Messages.ShowScrollIcon && !IsBottom)
			{
				// A missing icon falls back to a 32x32 box placed 5px from the right edge, above
				// the bottom border and one more line spacing up when MsgEmptyLine is set. For
				// example, messageWidth 800 gives iconX 763. The hit test excludes the edges.
				int iconWidth = ZensaLix.Options.Icons.ScrollToBottom != null ? ZensaLix.Options.Icons.ScrollToBottom.Width : 32;
				int iconHeight = ZensaLix.Options.Icons.ScrollToBottom != null ? ZensaLix.Options.Icons.ScrollToBottom.Height : 32;
				int iconX = messageWidth - iconWidth - 5;
				int iconY = messageHeight - ZensaLix.IRC.Client.Messages.BottomBorder - iconHeight - (ZensaLix.IRC.Client.Messages.MsgEmptyLine ? lineHeightPixelSpacing : 0);

				// This is the same box OnMouseDown uses, so the hand cursor appears exactly where
				// a click will scroll to the end.
				if (e.X > iconX && e.X < iconX + iconWidth && e.Y > iconY && e.Y < iconY + iconHeight)
				{
					if (Cursor != Cursors.Hand) Cursor = Cursors.Hand;
					return;
				}
			}

			// Mouse over linemarker icon
			if (ZensaLix.IRC.Client.Messages.ShowLineMarkerIcon && HasNotVisibleMarker())
			{
				// display linemarker icon
				int iconWidth = ZensaLix.Options.Icons.LineMarker != null ? ZensaLix.Options.Icons.LineMarker.Width : 32;
				// The line marker icon uses the same size fallback but sits at the top-right
				// corner, at Y 0.
				int iconHeight = ZensaLix.Options.Icons.LineMarker != null ? ZensaLix.Options.Icons.LineMarker.Height : 32;
				int iconX = messageWidth - iconWidth - 5;
				int iconY = 0;

				if (e.X > iconX && e.X < iconX + iconWidth && e.Y > iconY && e.Y < iconY + iconHeight)
				{
					if (Cursor != Cursors.Hand) Cursor = Cursors.Hand;
					return;
				}
			}

			// Update regex to point to current line
			try
			{
				// Exceptions from FindText are swallowed so a failed lookup doesn't stop tooltip
				// or selection handling.
				FindText(false);
			}
			catch { }

			// Tooltip helper
			if (ZensaLix.IRC.Client.Messages.ShowTooltips)
			{
				// Tooltips apply only to channel, private and chat windows, and only while the
				// hovered item is a nick; in all other cases any tooltip text is cleared.
				if (formWindow != null && (formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Private ||
					formWindow.WindowType == WindowType.Chat))
				{
					if (menuType == MenuType.Nick)
					{
						// Set up tooltips?
						if (toolTip == null)
						{
							toolTip = new ToolTip();
						}

						// A script context is built around the hovered word: the user is looked up
						// by that word in the server's users, and each message array is the word
						// split on spaces.
						var script = new Script(new CoreScript(string.Empty))
						{
							User = formWindow != null && formWindow.Server != null && formWindow.Server.Users.ContainsKey(lastFormattedWord) ? formWindow.Server.Users[lastFormattedWord] : null,
							Channel = Scripting.FindChannel(formWindow),
							Server = formWindow != null ? formWindow.Server : null,
							Window = formWindow != null ? formWindow.Name : string.Empty,
							Message = lastFormattedWord.Split(' '),
							Messagex = lastFormattedWord.Split(' '),
							ParmMessagex = lastFormattedWord.Split(' '),
						};

						// The TooltipText setting is parsed for identifiers and evaluated against
						// that context, then trimmed of spaces.
						var tokens = MetaIdentifiers.ParseIdentifiers(ZensaLix.IRC.Client.Messages.TooltipText, false, false, null, 1, false);
						string tooltipText = Scripting.ExecuteIdentifiersWrapper(script, 1, tokens).Trim(' ');

						// The text is evaluated on every move but assigned only when the hover
						// position changed, so the tooltip isn't reset on each pixel of movement.
						if (isNewSelectionHover)
							toolTip.SetToolTip(this, tooltipText);
					}
					else
					{
						if (toolTip != null)
							toolTip.SetToolTip(this, string.Empty);
					}
				}
				else
				{
					if (toolTip != null)
						toolTip.SetToolTip(this, string.Empty);
				}
			}

			// Everything below extends a selection, which only happens while the mouse is
			// captured.
			if (Capture == false) return;

			// Uses the live cursor position rather than e for the selection end.
			Point currentMousePosition = PointToClient(Cursor.Position);

			if (selectionItems.Count > 0)
			{
				if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && selectionItems[0].SelectionStartLine > -1) // Shift Held
				{
					SelectionItem si = selectionItems[0];
					selectionItems.Clear();
					selectionItems.Add(si);
					si.SelectionEndLine = si.SelectionStartLine;
					si.SelectionEndChar = CharFromIndex(si.SelectionEndLine, currentMousePosition.X, false);
					si.SelectionScrollEnd = LineFromWrappedLine(si.SelectionEndLine);
					si.SelectionScrollEndChar = FindPhysicalChar(si.SelectionEndChar, si.SelectionEndLine);

					if (selectionHoverLine > -1)
					{

						// Select missing lines
						int firstSelectionLine = (selectionHoverLine < si.SelectionStartLine ? selectionHoverLine : si.SelectionStartLine + 1);
						int lastSelectionLine = (selectionHoverLine < si.SelectionStartLine ? si.SelectionStartLine : selectionHoverLine + 1);

						for (int i = firstSelectionLine; i < lastSelectionLine; i++)
						{
							SelectionItem newSi = new SelectionItem();

							newSi.SelectionStartLine = i;
							newSi.SelectionStartChar = CharFromIndex(newSi.SelectionStartLine, LastClickLocation.X, false);
							newSi.SelectionScrollStart = LineFromWrappedLine(newSi.SelectionStartLine);
							newSi.SelectionScrollStartChar = FindPhysicalChar(newSi.SelectionStartChar, newSi.SelectionStartLine);

							newSi.SelectionEndLine = i;
							newSi.SelectionEndChar = CharFromIndex(newSi.SelectionEndLine, currentMousePosition.X, false);
							newSi.SelectionScrollEnd = LineFromWrappedLine(newSi.SelectionEndLine);
							newSi.SelectionScrollEndChar = FindPhysicalChar(newSi.SelectionEndChar, newSi.SelectionEndLine);

							selectionItems.Add(newSi);
						}
					}

					// Redraws so the block selection appears.
					Invalidate();
				}
				else
				{
					// If mouse down has been called and mouse has moved
					selectionItems[0].SelectionEndLine = selectionHoverLine;
					// Without Shift, the end of item 0 follows the hovered wrapped line and the
					// char under the current X, and the Scroll fields map that end to the physical
					// line and char.
					selectionItems[0].SelectionEndChar = CharFromIndex(selectionItems[0].SelectionEndLine, currentMousePosition.X, false);
					selectionItems[0].SelectionScrollEnd = LineFromWrappedLine(selectionItems[0].SelectionEndLine);
					selectionItems[0].SelectionScrollEndChar = FindPhysicalChar(selectionItems[0].SelectionEndChar, selectionItems[0].SelectionEndLine);

					// as long as there's valid start and end values
					if (selectionItems[0].SelectionStartLine > -1 && selectionItems[0].SelectionEndLine > -1)
					{
						// redraw
						Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// On leave, the tooltip is cleared, the window is recorded as Identifiers.LeftWindow, and
		/// the menu state is reset.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			if (toolTip != null && toolTip.Active)
			{
				toolTip.SetToolTip(this, string.Empty);
			}

			if (formWindow != null)
				Identifiers.LeftWindow = formWindow;

			ResetMenu();

			base.OnMouseLeave(e);
		}

		internal string GetLine(int start, bool controlCodes, bool nickcolumn)
		{
			// Holds per line
			StringBuilder sb = new StringBuilder();
			if (start > -1 && formattedLines.Count > 0 && start < formattedLines.Count)
			{
				// Reset values
				selcolor = -1;
				selbackcolor = -1;
				selbold = false;
				selitalic = false;
				selunderline = false;
				selReverse = false;
				selStrikeOut = false;

				// Draw formatted line
				foreach (MessageToken cachedWrap in formattedLines[start])
				{
					// Draw formatting
					if (controlCodes)
						AddControlCodes(cachedWrap, sb);

					// Draw the line
					sb.Append(nickcolumn ? cachedWrap.Text : cachedWrap.Text.Replace('\uE210'.ToString(), string.Empty));
				}
			}

			return sb.ToString();
		}

		internal List<string> FindAllMatches(string text, bool exact, bool regex)
		{
			var matchClass = new List<string>();

			MetaRegexExt r = null;
			if (regex)
			{
				try
				{
					// Builds the pattern as "/(*UTF8)" + text + "/s", adding "i" unless exact; for
					// example, "foo" without exact gives "/(*UTF8)foo/si". A constructor exception
					// returns an empty list.
					r = new MetaRegexExt("/(*UTF8)" + text + "/s" + (exact ? string.Empty : "i"));
				}
				catch (Exception)
				{
					return matchClass;
				}
			}

			for (int i = formattedLines.Count - 1; i > -1; i--)
			{
				StringBuilder lineText = new StringBuilder();

				MessageToken[] lineTokens = formattedLines[i];
				for (int j = 0; j < lineTokens.Length; j++)
				{
					if ((lineTokens[j].Type & TokenType.NickIcon) == TokenType.NickIcon) continue;

					lineText.Append(lineTokens[j].Text.Replace('\uE210'.ToString(), string.Empty));
				}

				string s = lineText.ToString();
				if (r != null)
				{
					// Stops scanning once the regex reports itself invalid, returning whatever was
					// collected so far.
					if (r.ValidRegex == false)
						break;

					if (r.IsMatch(s))
					{
						matchClass.Add(r.Replace(s, match => "\u0002" + match.Value + "\u0002", false));
					}
				}
				else if (s.IndexOf(text, 0, exact ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) > -1)
				{
					// The plain-text path highlights with the same ordinal comparison it used to
					// detect the match.
					matchClass.Add(Strings.Replace(s, text, "\u0002" + text + "\u0002", exact ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
				}
			}
			return matchClass;
		}

		/// <summary>
		/// Redraws only the image whose key matches — a preview URL, or emoticon text when emote is
		/// set — across the visible lines on the back buffer, then renders the buffer to the
		/// control. Returns true if at least one image was drawn, and false when the control is
		/// hidden or smaller than 2px.
		/// </summary>
		internal bool PaintImage(string key, bool emote)
		{
			if (!Visible)
				return false;

			// Nothing to draw, just leave
			if (messageWidth < 2 || messageHeight < 2 || bufferedGraphics == null || bufferedGraphics.Graphics == null)
				return false;

			var ret = false;

			IntPtr deviceContext = bufferedGraphics.Graphics.GetHdc();

			Rectangle rec = new Rectangle();
			rec.X = ZensaLix.IRC.Client.Messages.LeftBorder;
			// Drawing starts at the bottom line: messageHeight minus BottomBorder minus one line
			// spacing, minus another when MsgEmptyLine is set. It then walks upward from the last
			// visible wrapped line.
			rec.Y = messageHeight - ZensaLix.IRC.Client.Messages.BottomBorder -
					lineHeightPixelSpacing - (ZensaLix.IRC.Client.Messages.MsgEmptyLine ? lineHeightPixelSpacing : 0);
			rec.Width = messageWidth - ZensaLix.IRC.Client.Messages.LeftBorder;
			rec.Height = lineHeight;

			int inY = GetLastVisibleWrappedLine();
			// Half of PixelSpacing, when PixelSpacing is above 1, becomes the vertical offset for
			// non-stretched emoticons.
			int pixelSpacing = ZensaLix.IRC.Client.Messages.PixelSpacing > 1 ? ZensaLix.IRC.Client.Messages.PixelSpacing / 2 : 0;

			int lastLine = -1;

			// Draw the text to the message box
			while (inY > -1)
			{
				if (inY > -1 && inY < lines.Count)
				{
					List<WrappedToken> wrapTokens = lines[inY];

					rec.X = ZensaLix.IRC.Client.Messages.LeftBorder;
					int offset = rec.Y + pixelSpacing;
					// On the unread line, when the large line marker is used, drawing moves up one
					// line height for that line and every line above it.
					if (RealUseLineMarker && inY == tmpUnreadline && !ZensaLix.IRC.Client.Messages.UseSmallLineMarker)
						rec.Y -= lineHeight;

					for (int i = 0; i < wrapTokens.Count; i++)
					{
						WrappedToken token = wrapTokens[i];

						// Each token's WrapSize is added as horizontal offset before the token is
						// placed.
						rec.X = rec.X + (token.WrapSize);

						int xWidth;

						if (emote == false && (token.Type & TokenType.PicturePreview) == TokenType.PicturePreview)
						{
							// Draw text or emotion
							InlineImageItem ii = InlineImages.GetPreview(formWindow, token.Text, InlineImageHeight, true);

							if (ii != null && ii.Image != null && Strings.Compare(ii.Url, key, true))
							{
								ret = true;

								// The HDC is released before drawing with GDI+ on the same
								// Graphics and reacquired afterwards, because the Graphics can't
								// draw while its HDC is held.
								bufferedGraphics.Graphics.ReleaseHdc(deviceContext);

								// clear image portion behind
								using (var brushBackground = new SolidBrush(BackColor))
								{
									bufferedGraphics.Graphics.FillRectangle(brushBackground,
										new Rectangle(rec.X, rec.Y, ii.Size.Width, ii.Size.Height));
								}

								try
								{
									bufferedGraphics.Graphics.DrawImage(ii.Image, rec.X, rec.Y,
										ii.Size.Width, ii.Size.Height);
								}
								catch (Exception ex)
								{
									Tools.SDebug("Textview error1:" + ex.Message);
								}

								rec.X += ii.Size.Width;

								deviceContext = bufferedGraphics.Graphics.GetHdc();
							}
						}
						else
						{
							if (emote && (token.Type & TokenType.Emoticon) == TokenType.Emoticon)
							{
								// Draw text or emotion
								ImageItem ii = ZensaLix.Options.Emoticons.GetImage(formWindow, token.Text, ImageHeight, true);

								if (ii != null && ii.Image != null)
								{
									if (Strings.Compare(token.Text, key, true))
									{
										ret = true;

										bufferedGraphics.Graphics.ReleaseHdc(deviceContext);

										// clear image portion behind
										using (var brushBackground = new SolidBrush(BackColor))
										{
											bufferedGraphics.Graphics.FillRectangle(brushBackground,
											new Rectangle(rec.X, rec.Y, ii.Size.Width, ii.Size.Height));
										}

										// The emoticon is drawn resized to ImageHeight, at the row
										// top when Stretch is set, otherwise at the pixelSpacing
										// offset.
										bufferedGraphics.Graphics.DrawImage(ZensaLix.Utils.Drawing.ResizeImageHeight(ii.Image, ImageHeight), rec.X,
											ZensaLix.Options.Emoticons.Stretch ? rec.Y : offset);
										deviceContext = bufferedGraphics.Graphics.GetHdc();
									}
									// X moves past every emoticon that has an image, matched or
									// not, and continue skips the text-width advance below.
									rec.X = rec.X + ii.Size.Width;
									continue;
								}
							}

							// All other tokens advance X by the width ReMeasureLines stored.
							xWidth = token.Width;
							rec.X += xWidth;
						}
					}

					lastLine = wrapTokens.Count > 0 ? wrapTokens[0].ParentLine : lastLine;

					// Write the text and highlighting at the specified location
					rec.Y = rec.Y - lineHeight;
				}

				// Next line please
				inY -= 1;
			}

			// Releases the last HDC, then copies the whole buffer to the screen through a fresh
			// Graphics.
			bufferedGraphics.Graphics.ReleaseHdc(deviceContext);

			using (Graphics deviceConText = CreateGraphics())
			{
				bufferedGraphics.Render(deviceConText);
			}

			return ret;
		}

		#region Mouse

		/// <summary>
		/// Handles a press in order: focus, window activation, clearing the selection, icon clicks,
		/// find and script events, then starting a selection or a column resize.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// This is to stop the selection from highlighting the text under the request scroll
			if (e.Button == MouseButtons.Left)
			{
				if (IsBottom)
				{
					// mouseDown is set only when the view is already at the bottom, so OnMouseUp
					// can scroll back to the end after the click.
					mouseDown = true;
				}

				// The view takes focus itself for server, channel and log views, in a RawLog form,
				// or when auto-copy is off; otherwise focus goes back to the editbox on release.
				if (textViewType == TextViewType.IsServer || textViewType == TextViewType.IsChannel || 
					textViewType == TextViewType.IsLog || !ZensaLix.IRC.Client.Messages.AutoCopyClipboard ||
					FindForm() is RawLog)
				{
					Focus();
				}
			}

			// for window selection
			click = true;

			base.OnMouseDown(e);

			// Select window - ignore RMB as it actually selects too much (multiple times!)
			if (formWindow != null)
			{
				// An inactive window is activated; for an already active window, the tree bar
				// selection is reset instead.
				if (formWindow.IsActive == false)
					formWindow.Activate();
				else
					ZensaLix.Options.Options.MainForm.DockManager.Treebar.ResetSelected();
			}

			// Each press clears the previous selection and search.
			ClearSelection();
			ResetSearch(true);

			// Mouse over scroll area
			if (ZensaLix.IRC.Client.Messages.ShowScrollIcon && IsBottom == false)
			{
				int iconWidth = ZensaLix.Options.Icons.ScrollToBottom != null ? ZensaLix.Options.Icons.ScrollToBottom.Width : 32;
				int iconHeight = ZensaLix.Options.Icons.ScrollToBottom != null ? ZensaLix.Options.Icons.ScrollToBottom.Height : 32;
				int iconX = messageWidth - iconWidth - 5;
				int iconY = messageHeight - ZensaLix.IRC.Client.Messages.BottomBorder - iconHeight - (ZensaLix.IRC.Client.Messages.MsgEmptyLine ? lineHeightPixelSpacing : 0);

				// A click on the scroll-to-bottom icon scrolls to the end and returns without
				// starting a selection.
				if (e.X > iconX && e.X < iconX + iconWidth && e.Y > iconY && e.Y < iconY + iconHeight)
				{
					if (formWindow != null && formWindow.Nicklist != null && formWindow.Nicklist.AutoHide)
					{
						formWindow.Nicklist.BlockShow = true;
						formWindow.Nicklist.StartAutoShow();
					}

					ScrollEnd(true);
					return;
				}
			}

			// Mouse over linemarker icon
			if (ZensaLix.IRC.Client.Messages.ShowLineMarkerIcon && HasNotVisibleMarker())
			{
				// display linemarker icon
				int iconWidth = ZensaLix.Options.Icons.LineMarker != null ? ZensaLix.Options.Icons.LineMarker.Width : 32;
				int iconHeight = ZensaLix.Options.Icons.LineMarker != null ? ZensaLix.Options.Icons.LineMarker.Height : 32;
				int iconX = messageWidth - iconWidth - 5;
				int iconY = 0;

				if (e.X > iconX && e.X < iconX + iconWidth && e.Y > iconY && e.Y < iconY + iconHeight)
				{
					if (formWindow != null && formWindow.Nicklist != null && formWindow.Nicklist.AutoHide)
					{
						formWindow.Nicklist.BlockShow = true;
						formWindow.Nicklist.StartAutoShow();
					}

					// A click on the line marker icon jumps to the unread line instead of
					// selecting.
					ScrollToUnreadLine();
					return;
				}
			}

			// Update find to include scroll
			selectionHoverLine = WrappedLineFromPos(e.Y);
			// The hover position is recomputed from e so FindText(true) resolves the clicked word
			// into lastWord.
			selectionHoverChar = CharFromIndex(selectionHoverLine, e.X, true);
			try
			{
				FindText(true);
			}
			catch { }

			// The event name is chosen with right button first, so a right double-click still
			// gives "rclick". It is replaced by "mouse" unless preFiltered is set or the menu type
			// is not the default.
			if (string.IsNullOrEmpty(lastWord) == false && formWindow != null && formWindow.WindowType != WindowType.Panel)
			{
				string eventType;
				if (e.Button == MouseButtons.Right)
				{
					eventType = "rclick";
				}
				else if (e.Clicks > 1)
				{
					eventType = "dclick";
				}
				else if (e.Button == MouseButtons.Middle)
				{
					eventType = "mclick";
				}
				else
				{
					eventType = "sclick";
				}

				eventType = preFiltered || MenuType != MenuType.Default ? eventType : "mouse";
				TestBeforeEvents(out _, eventType);
			}
			// Only the left button starts a selection or a column resize.
			if (e.Button != MouseButtons.Left) return;

			Point currentMousePosition = PointToClient(Cursor.Position);
			// LastClickLocation supplies the left edge of each row in a Shift block selection in
			// OnMouseMove.
			LastClickLocation = currentMousePosition;

			if (selectionItems.Count == 0)
			{
				selectionItems.Add(new SelectionItem());
			}

			// Item 0 starts as a zero-length selection at the click point, with the Scroll fields
			// mapped to the physical line and char.
			selectionItems[0].SelectionStartLine = WrappedLineFromPos(currentMousePosition.Y);
			selectionItems[0].SelectionStartChar = CharFromIndex(selectionItems[0].SelectionStartLine, currentMousePosition.X, false);
			selectionItems[0].SelectionEndLine = selectionItems[0].SelectionStartLine;
			selectionItems[0].SelectionEndChar = selectionItems[0].SelectionStartChar;
			selectionItems[0].SelectionScrollStart = LineFromWrappedLine(selectionItems[0].SelectionStartLine);
			selectionItems[0].SelectionScrollStartChar = FindPhysicalChar(selectionItems[0].SelectionStartChar, selectionItems[0].SelectionStartLine);
			selectionItems[0].SelectionScrollEnd = selectionItems[0].SelectionScrollStart;
			selectionItems[0].SelectionScrollEndChar = selectionItems[0].SelectionScrollStartChar;

			// nickcolumn resizing
			if (useNickColumn && e.X > internalColumnWidth - NickColumnSize + 1 && e.X < internalColumnWidth)
			{
				// A press inside the divider zone starts a column resize instead of a selection,
				// so isSelectingText stays false.
				isResizingNickColumn = true;
				return;
			}

			isSelectingText = true;
		}

		/// <summary>
		/// Ends a press: scroll back if needed, reset menu and selection flags, fire "uclick", copy
		/// the selection, then restore focus.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			// Scroll to end
			if (e.Button == MouseButtons.Left && mouseDown)
			{
				mouseDown = false;
				// A left press that began at the bottom scrolls back to the end on release.
				ScrollEnd(false);
			}

			// cleanup
			customMenu = string.Empty;
			useCustomMenu = false;
			useDefaultMenu = false;

			isSelectingText = false;
			LastClickLocation = Point.Empty;

			// The rest runs only for presses that started in this control, since click is set in
			// OnMouseDown.
			if (click == false) return;
			click = false;

			if (string.IsNullOrEmpty(lastWord) == false && formWindow != null && formWindow.WindowType != WindowType.Panel)
			{
				if (e.Button != MouseButtons.Right)
				{
					// A right release fires no event, and a preFiltered release returns before any
					// copying or focus change.
					TestBeforeEvents(out _, preFiltered || MenuType != MenuType.Default ? "uclick" : "mouse");
				}

				if (preFiltered) return;
			}

			// We need to copy button
			if (e.Button != MouseButtons.Left)
			{
				// For buttons other than left, focus just returns to the editbox.
				FocusEditbox();
				return;
			}

			if (doubleclick == false && ZensaLix.IRC.Client.Messages.AutoCopyClipboard && selectedTextFormatted.Length > 0)
			{
				bool isControl = ((Control.ModifierKeys & Keys.Control) == Keys.Control);

				// Formatted
				string stringToCopy = selectedTextFormatted.ToString().Replace('\uF005'.ToString(), string.Empty).TrimEnd('\r', '\n');

				// none formatted
				if (isControl == false && skipControlCodes == false)
				{
					stringToCopy = selectedText.ToString().Replace('\uF005'.ToString(), string.Empty).TrimEnd('\r', '\n');
				}

				ClipBoard.Copy(stringToCopy, false);

				// Display Tip
				if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.CopyText] == 1)
				{
					// The clipboard tip is shown only when tips are on and the CopyText entry is
					// 1.
					ZensaLix.Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, "Clipboard",
						string.Format(Language.Copied0CharactersToClipboard, stringToCopy.Length) +
						Environment.NewLine + stringToCopy, formWindow != null ? formWindow.Name : Client.WindowControl.SelectedWindow, TipsItem.CopyText, string.Empty, null);
				}
			}

			// Clear selection and search
			if (ZensaLix.IRC.Client.Messages.AutoCopyClipboard)
			{
				// With auto-copy on, the selection and search highlight are cleared once the copy
				// is done.
				ClearSelection();
				ResetSearch(true);
			}

			// Unless this is from double click back to the input box
			if (doubleclick == false)
			{
				// A double-click leaves focus where it is; doubleclick is reset on every release.
				FocusEditbox();
			}

			doubleclick = false;

			// Reset nicklist resize
			if (isResizingNickColumn)
			{
				// Ends a column resize and restores the normal cursor.
				Cursor = Cursors.Arrow;
				isResizingNickColumn = false;
			}
		}
		#endregion Mouse
	}
}
