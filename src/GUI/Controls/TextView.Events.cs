/*
 * Handles user input and painting for the TextView control. The click handlers act on the MenuType
 * and LastFormattedWord state: they open a link, join or switch to a channel, select a nick or
 * fire scripting click events, and a click in the nick column strip sets MenuType itself. The
 * wheel and key handlers scroll, zoom the font, copy the selection, save the text and switch
 * windows. OnPaint draws the wrapped lines from the bottom up into bufferedGraphics, then renders
 * that buffer to the screen. The drag handlers accept file drops in chat-type windows and pass
 * dock drag feedback to the tab control that holds the server or channel monitor.
 */
#region Using Directives

using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Commands;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using Shortcuts = ZensaLix.Options.Shortcuts;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using System;
using System.Drawing;
using Color = System.Drawing.Color;
using ColorMappings = ZensaLix.Utils.Enums.Color;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

#endregion

namespace ZensaLix.GUI.Controls {
	public sealed partial class TextView : Control {
		#region Events

		#region Mouse

		/// <summary>
		/// Only a left double click acts on the word under the pointer. Right and middle double
		/// clicks can only raise custom script events.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseEventArgs e) {
			base.OnMouseDoubleClick(e);


			if (e.Button != MouseButtons.Left) {
				// Right and middle double clicks reach scripting only in custom windows where no
				// word-specific menu applies. Any other non-left double click does nothing.
				if(formWindow != null && formWindow.WindowType == WindowType.Custom && MenuType == MenuType.Default) {
					switch (e.Button) {
					case MouseButtons.Right:
							Scripting.OnMouse(Scripting.CustomEventsEnum.DoubleRightClick, formWindow);
							break;
						case MouseButtons.Middle:
							Scripting.OnMouse(Scripting.CustomEventsEnum.DoubleMiddleclick, formWindow);
							break;
						}
						
				}
				return;
			}

			// The flag is set and the edit box focused before the theme and prefilter checks, so
			// this happens on every left double click even when nothing else does.
			doubleclick = true;
			FocusEditbox();

			if (textViewType == TextViewType.IsTheme) return;
			if (preFiltered) {
				return;
			}

			// In server, channel, log and raw log views, a link that needs a double click goes to
			// DoubleClickPanelLog. For those views the Link case below is never reached.
			if (MenuType == MenuType.Link && !Links.SingleClickLinks) {
				switch (textViewType) {
					case TextViewType.IsServer:
					case TextViewType.IsChannel:
					case TextViewType.IsLog:
					case TextViewType.IsRawlog:
						DoubleClickPanelLog();
						return;
				}
			}
			String link;
			switch (MenuType) {
					case MenuType.Link:
					// The link opens only when LinkWarning returns true, and it hands back the
					// link to open through its out parameter.
					if (!Links.SingleClickLinks && LinkWarnings.LinkWarning(LastFormattedWord, FindForm(), out link)) {
						Files.OpenLink(link);
					}
						break;
					// The server is found in this order: the selected window's server for log
					// views, then a network name taken from the first two words of
					// hotlineFormatted, then this window's server or FindServer, and last the
					// first known server.
					case MenuType.Channel:
						Server server = null;
					if (textViewType == TextViewType.IsLog) {
					var tmpWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
					if (tmpWindow != null) {
						server = tmpWindow.Server;
					}
					} else if (textViewType == TextViewType.IsChannel || textViewType == TextViewType.IsServer) {
					// The marker character and all formatting are removed before splitting. Each
					// server's Network is compared case-insensitively with the first and then the
					// second word. The first server in enumeration order that matches either word
					// wins.
					var netWork = hotlineFormatted.Replace(((char)0xE210).ToString(), string.Empty);
					var split = Strings.StripAll(netWork).Split(' ');
							foreach (Server tmpServer in Options.Options.MainForm.IrcCore.Servers.Values) {
								if (split.Length != 0 && Strings.Compare(tmpServer.Network, split[0], true)) {
									server = tmpServer;
									break;
								}
								if (split.Length > 1 && Strings.Compare(tmpServer.Network, split[1], true)) {
									server = tmpServer;
									break;
								}
					}
				}
				// The null-coalescing operator keeps a server found above. It only falls back to
				// this window's server, or to FindServer on the word, when nothing was found.
				server = server ?? (formWindow != null && formWindow.Server != null ? formWindow.Server : IrcClient.FindServer(LastFormattedWord));

					// Picks the first server in the collection. With no servers at all, server
					// stays null and the double click does nothing.
					if (server == null) {
						foreach (Server tmpServer in Options.Options.MainForm.IrcCore.Servers.Values) {
							server = tmpServer;
							break;
						}
					}

					if (server != null) {
					// The lookup key joins the word and the server name with '¦', so "#test" on
					// server "srv" looks up "#test¦srv". An enabled window found this way is
					// selected; otherwise the channel is joined.
					var windowName = LastFormattedWord + "¦" + server.Name;
					var windowTmp = WindowControl.GetFormWindow(windowName);
					if (windowTmp != null && windowTmp.IsEnabled) {
					WindowControl.SetSelectedWindow(windowTmp.Name);
					} else {
						IrcClient.Join(LastFormattedWord, server);
					}
					}
						break;
					case MenuType.Nick:
					// A nick double click runs the configured click-message script with the nick
					// as its argument.
					if (formWindow != null && !string.IsNullOrEmpty(LastFormattedWord)) {
					Scripting.ClickEvent(MouseOptions.MouseClickMessage, LastFormattedWord, formWindow);
				}
					break;
				case MenuType.Default:
					// When auto copy is off and ToggleWordSelection(false) returns true, the
					// double click ends here. Otherwise the window type picks the script event,
					// and Chat and Tool windows fire none.
					if (!Messages.AutoCopyClipboard && ToggleWordSelection(false)) {
						return;
					}
					if (formWindow != null) {
					switch (formWindow.WindowType) {
						case WindowType.Chat:
						case WindowType.Tool:
							return;
						case WindowType.Server:
							Scripting.ClickEvent(MouseOptions.MouseClickServer, string.Empty, formWindow);
							break;
						case WindowType.Channel:
							Scripting.ClickEvent(MouseOptions.MouseClickChannel, string.Empty, formWindow);
							break;
						case WindowType.Private:
							Scripting.ClickEvent(MouseOptions.MouseClickPrivate, formWindow.WindowName, formWindow);
							break;
						case WindowType.Custom:
							Scripting.OnMouse(Scripting.CustomEventsEnum.DoubleClick, formWindow);
							break;
					}
				}
					break;
			}
		}

		protected override void OnMouseClick(MouseEventArgs e) {
			base.OnMouseClick(e);

			// Clicks strictly inside the NickColumnSize-wide strip to the left of
			// internalColumnWidth set MenuType to NickColumn and skip everything else, unless text
			// is being selected. With internalColumnWidth 120 and NickColumnSize 10, X from 112 to
			// 119 qualifies.
			if (useNickColumn) {
				if (e.X > internalColumnWidth - NickColumnSize + 1) {
					if (e.X < internalColumnWidth) {
						if (!isSelectingText) {
							MenuType = MenuType.NickColumn;
							return;
						}
					}
				}
			}

			if (preFiltered) {
				return;
			}

			// A single click on a nick in a channel window also selects that nick in the nicklist.
			if (MenuType == MenuType.Nick) {
				if (formWindow != null && formWindow.WindowType == WindowType.Channel && formWindow.Nicklist != null && !string.IsNullOrEmpty(LastFormattedWord)) {
					formWindow.Nicklist.SelectNick(LastFormattedWord);
				}
			}

			String link;
			// Single-click links open on any button but right. Shift held on its own blocks them,
			// and so does a non-empty formatted selection, so a click that ends a selection does
			// not open the link.
			if (e.Button != MouseButtons.Right && MenuType == MenuType.Link && Links.SingleClickLinks && ModifierKeys != Keys.Shift && selectedTextFormatted.Length == 0) {
				if (LinkWarnings.LinkWarning(LastFormattedWord, FindForm(), out link)) {
					Files.OpenLink(link);
				}
			}

		}

		protected override void OnMouseWheel(MouseEventArgs e) {
			base.OnMouseWheel(e);

			// With exactly Ctrl held, each wheel event scrolls one line, whatever the size of
			// Delta.
			if (ModifierKeys == Keys.Control) {
				if (e.Delta > 0) {
					ScrollUp();
				} else if (e.Delta < 0) {
					ScrollDown();
				}
				return;
			}

			// Shift plus wheel switches windows instead of scrolling, except in log views. The
			// first argument is true when wheeling down.
			if (ModifierKeys == Keys.Shift && textViewType != TextViewType.IsLog) {
				if (e.Delta > 0) {
					WindowControl.ActivateNextChild(false, true, false, false, false, false);
				} else if (e.Delta < 0) {
					WindowControl.ActivateNextChild(true, true, false, false, false, false);
				}
				return;
			}

			// A system setting of -1 means the wheel scrolls by pages, so each event moves one
			// page.
			if (SystemInformation.MouseWheelScrollLines == -1) {
				if (e.Delta > 0) {
					ScrollPageUp();
				} else if (e.Delta < 0) {
					ScrollPageDown();
				}
			} else {
				// A Messages setting of 0 falls back to the system line count. Each event repeats
				// a one-line scroll that many times, so a value of 3 calls ScrollUp three times
				// per upward event.
				var iRuns = (Messages.MouseWheelScrollLines == 0 ? SystemInformation.MouseWheelScrollLines : Messages.MouseWheelScrollLines);
				for (var i = 0; i < iRuns; i++) {
					if (e.Delta > 0) {
						ScrollUp();
					} else if (e.Delta < 0) {
						ScrollDown();
					}
				}
			}
		}

		#endregion

		protected override void OnPaint(PaintEventArgs e) {
			if (!Visible) {
				return;
			}

			// Too small an area or a missing buffer means nothing is drawn or rendered on this
			// pass.
			if (messageWidth < 2 || messageHeight < 2 || bufferedGraphics == null || bufferedGraphics.Graphics == null) return;
			IntPtr hdc;
			try {
				// SourceCopy is used only for the clear and the nick column fill. It is switched
				// to SourceOver before the images and text, so their transparent parts blend with
				// what lies below.
				bufferedGraphics.Graphics.CompositingMode = CompositingMode.SourceCopy;
				bufferedGraphics.Graphics.Clear(BackColor);

				if (useNickColumn && Messages.SeparateNickColumnColors) {
					using (var drawbrush = new SolidBrush(ColorOptions.GetColor(ColorMappings.NickColumn))) {
						// The nick column background reaches to half of NickColumnSize short of
						// NickColumnWidth.
						bufferedGraphics.Graphics.FillRectangle(drawbrush, 0, 0, NickColumnWidth - NickColumnSize / 2, Height);
					}
				}
			} catch (Exception exception) {
				Tools.SDebug("TextView OnPaint: " + exception.Message);
				return;
			}

			// The background image is drawn unscaled at the top-left with the fastest settings,
			// and the graphics settings are reset afterwards.
			if (BackgroundImage != null) {
				bufferedGraphics.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
				bufferedGraphics.Graphics.SmoothingMode = SmoothingMode.None;
				bufferedGraphics.Graphics.PixelOffsetMode = PixelOffsetMode.None;
				bufferedGraphics.Graphics.CompositingQuality = CompositingQuality.HighSpeed;
				try {
					bufferedGraphics.Graphics.DrawImageUnscaled(BackgroundImage, 0, 0);
				} catch (Exception exception) {
					Tools.SDebug("Textview error8:" + exception.Message);
				}				
				Drawing.ResetGraphics(bufferedGraphics.Graphics);
			}
			bufferedGraphics.Graphics.CompositingMode = CompositingMode.SourceOver;

			// A GDI device context is held for text drawing. Each GDI+ fill or image draw below
			// first calls ReleaseHdc and then takes a new HDC, because a Graphics with an
			// outstanding HDC rejects GDI+ calls.
			hdc = bufferedGraphics.Graphics.GetHdc();
			// Drawing starts at the bottom row and moves up by lineHeight per row. With
			// messageHeight 400, BottomBorder 4, lineHeightPixelSpacing 16 and no empty line, the
			// first Y is 380. MsgEmptyLine moves it up one more row.
			var bounds = new Rectangle {
				X = Messages.LeftBorder,
				Y = (messageHeight - Messages.BottomBorder) - lineHeightPixelSpacing - (Messages.MsgEmptyLine ? lineHeightPixelSpacing : 0),
				Width = messageWidth - Messages.LeftBorder,
				Height = lineHeight
			};

			var markerPos = -1;

			// Holds the source line of the previously drawn row, which is the row below.
			// Per-message work runs only when this changes, so all wrapped rows of one message
			// share it.
			var lastParentLine = -1;
			var lastIndex = GetLastVisibleWrappedLine();
			bool hoverHighlight = false;
			// Walks the wrapped lines from the last visible one down to index 0. Indexes outside
			// the lines list are skipped.
			for (var i = lastIndex; i > - 1; i--) {
				if (i >= lines.Count || i < 0) continue;
				var line = lines[i];
				// While the pointer is over a nick, a message is highlighted when any
				// space-separated word of its plain text matches that nick by CheckNick. The
				// result is recomputed only at a new parent line.
				if (Messages.HoverMatch && !string.IsNullOrEmpty(LastFormattedWord) && MenuType == MenuType.Nick && !Capture && line.Count > 0 && line[0].ParentLine != lastParentLine) {
					hoverHighlight = false;
					var nicksOnLine = GetLine(line[0].ParentLine, false, false).Split(' ');
					foreach (var s in nicksOnLine) {
						if (Strings.CheckNick(s, lastFormattedWord)) {
							hoverHighlight = true;
							break;
						}
					}
				}
				bounds.X = Messages.LeftBorder;

				// Records where the unread marker goes. A full-size marker moves this row up by
				// one lineHeight, leaving a gap for the bar drawn later.
				if(RealUseLineMarker && i == tmpUnreadline) {
					markerPos = bounds.Y;
					if (!Messages.UseSmallLineMarker) {
						bounds.Y -= lineHeight;
					}
				}

				// Images that are not stretched sit half the pixel spacing lower. For example, a
				// PixelSpacing of 4 adds 2.
				var bottomEmojiMargin = bounds.Y + (Messages.PixelSpacing > 1 ? Messages.PixelSpacing / 2 : 0);
				for (var j = 0; j < line.Count; j++) {
					var t = line[j];

					// The token's wrap indent is added before the token is placed.
					bounds.X += t.WrapSize;
					// font + background
					var reverse = (t.Type & TokenType.Reverse) == TokenType.Reverse;
					// Reverse video without ReverseWithColors takes the Normal event color as its
					// background index.
					var tmpBackColor = reverse && !Messages.ReverseWithColors ? ColorOptions.GetEventColor(EventNameColors.Normal) : t.BackColor;

					var thisBackgroundColor = Color.Transparent;

					// Indexes 0–98 take their colour from OrgMessageColors and larger ones from
					// MessageColors. A back color of 99 or below 0 leaves the background
					// transparent.
					var originalColors = tmpBackColor > -1 && tmpBackColor < 99;
					if (tmpBackColor > -1 && tmpBackColor != 99) {
						if(textViewType == TextViewType.IsTheme) {
							if (tmpBackColor < ThemeManager.MessageColors.Count) {
								thisBackgroundColor = ThemeManager.MessageColors[tmpBackColor];
							}
						} else {
							if (tmpBackColor < Messages.MessageColors.Count) {
								thisBackgroundColor = originalColors ? Messages.OrgMessageColors[tmpBackColor] : Messages.MessageColors[tmpBackColor];
							}
						}
					}

					// back + font
					var tmpForeColor = textViewType == TextViewType.IsTheme ? (Color) ThemeManager.Colors[17] : Messages.OrgMessageColors[ColorOptions.GetEventColor(EventNameColors.Normal)];

					// The foreground index is t.Color if set, else RgbLineColor if non-negative,
					// else LineColor. Reverse video without ReverseWithColors uses the Background
					// event color instead.
					var tmpLineColor = !reverse || Messages.ReverseWithColors ? t.Color != -1 ? t.Color : t.RgbLineColor > -1 ? t.RgbLineColor : t.LineColor : ColorOptions.GetEventColor(EventNameColors.Background);

					// A value of 99 falls back to the token's LineColor, and to index 17 when that
					// is negative.
					if (tmpLineColor == 99) {
						var tmpFore = t.LineColor;
						if (tmpFore < 0) tmpFore = 17;
						tmpForeColor = originalColors ? Messages.OrgMessageColors[tmpFore] : Messages.MessageColors[tmpFore];
					} else if (tmpLineColor > -1) {
						if (textViewType == TextViewType.IsTheme) {
							if (tmpLineColor < ThemeManager.MessageColors.Count) {
								tmpForeColor = ThemeManager.MessageColors[tmpLineColor];
							}
						} else {
							if (tmpLineColor < Messages.MessageColors.Count) {
								tmpForeColor = originalColors ? Messages.OrgMessageColors[tmpLineColor] : Messages.MessageColors[tmpLineColor];
							}
						}
					}

					// The hover highlight overrides both colors for every token on the row,
					// including image backgrounds.
					if (hoverHighlight) {
						tmpForeColor = ColorOptions.GetColor(ColorMappings.HoverNickForecolor);
						thisBackgroundColor = ColorOptions.GetColor(ColorMappings.HoverNickBackcolor);
					}

					// swap colors
					if (reverse && Messages.ReverseWithColors) {
						// A transparent background is replaced by the control's BackColor before
						// the swap, so the reversed text gets a solid color.
						var backupBackColor = thisBackgroundColor;
						if (backupBackColor == Color.Transparent) {
							backupBackColor = BackColor;
						}
						thisBackgroundColor = tmpForeColor;
						tmpForeColor = backupBackColor;
					}

					// ClassicTerm tokens get a foreground lightened by a factor of 1.5.
					if ((t.Type & TokenType.ClassicTerm) == TokenType.ClassicTerm) {
						tmpForeColor = ControlPaint.Light(tmpForeColor, 1.5f);
					}

					// draw emoticons
					if (Emoticons.EmoticonsInWindow(formWindow) && (t.Type & TokenType.Emoticon) == TokenType.Emoticon) {
						// An emoticon with no image found is drawn as plain text. A found image
						// fills its own size with the background and is resized to ImageHeight.
						var imageItem = Emoticons.GetImage(formWindow, t.Text, ImageHeight, true);
						if (imageItem != null && imageItem.Image != null) {
							bufferedGraphics.Graphics.ReleaseHdc(hdc);
							using (SolidBrush backgroundColorBrush = new SolidBrush(hoverHighlight ? ColorOptions.GetColor(ColorMappings.HoverNickBackcolor) : thisBackgroundColor)) {
								bufferedGraphics.Graphics.FillRectangle(backgroundColorBrush, bounds.X, bounds.Y, imageItem.Size.Width, imageItem.Size.Height);
							}
							
							bufferedGraphics.Graphics.DrawImage(Drawing.ResizeImageHeight(imageItem.Image, ImageHeight), bounds.X, Emoticons.Stretch ? bounds.Y : bottomEmojiMargin);
							bounds.X = bounds.X + imageItem.Size.Width;
							hdc = bufferedGraphics.Graphics.GetHdc();
							continue;
						}
					} else if ((t.Type & TokenType.PicturePreview) == TokenType.PicturePreview) {
						// Preview images are drawn at their stored size, and bounds.X moves past
						// them.
						var pic = InlineImages.GetPreview(formWindow, t.Text, InlineImageHeight, true);
						if (pic != null && pic.Image != null) {
							bufferedGraphics.Graphics.ReleaseHdc(hdc);
							using (SolidBrush backgroundColorBrush = new SolidBrush(hoverHighlight ? ColorOptions.GetColor(ColorMappings.HoverNickBackcolor) : thisBackgroundColor)) {
								bufferedGraphics.Graphics.FillRectangle(backgroundColorBrush, bounds.X, bounds.Y, pic.Size.Width, pic.Size.Height);
							}
							try {
								bufferedGraphics.Graphics.DrawImage(pic.Image, bounds.X, bounds.Y, pic.Size.Width, pic.Size.Height);
							} catch (Exception exception) {
								Tools.SDebug("Textview error2:" + exception.Message);
							}
							
							bounds.X += pic.Size.Width;
							hdc = bufferedGraphics.Graphics.GetHdc();
							continue;
						}
						// A preview token with no image draws nothing and takes no width.
						continue;
					} else if ((t.Type & TokenType.NickIcon) == TokenType.NickIcon) {
						// Nick icons are resized to an ImageHeight square. A missing icon draws
						// nothing, like a missing preview.
						var imageItem = GetNickIcon(t.Text);
						if (imageItem != null && imageItem.Image != null) {
							bufferedGraphics.Graphics.ReleaseHdc(hdc);
							using (SolidBrush backgroundColorBrush = new SolidBrush(hoverHighlight ? ColorOptions.GetColor(ColorMappings.HoverNickBackcolor) : thisBackgroundColor)) {
								bufferedGraphics.Graphics.FillRectangle(backgroundColorBrush, bounds.X, bounds.Y, imageItem.Size.Width, imageItem.Size.Height);
							}
							bufferedGraphics.Graphics.DrawImage(Drawing.ResizeImage(imageItem.Image, ImageHeight, ImageHeight), bounds.X, Emoticons.Stretch ? bounds.Y : bottomEmojiMargin);
							bounds.X = bounds.X + imageItem.Size.Width;
							hdc = bufferedGraphics.Graphics.GetHdc();
							continue;
						}
						continue;
					}

					// draw text
					var w = t.Width;
					// DrawText receives the right edge and the left edge of the token. The
					// MissingGlyphs flag is passed through.
					DrawText(hdc, t.Text, bounds.X + w, bounds.X, bounds.Y, t.Font, thisBackgroundColor, tmpForeColor, (t.Type & TokenType.MissingGlyphs) == TokenType.MissingGlyphs);

					bounds.X += w;
				}

				// draw a line below to differentiate lines
				if (Messages.DrawLines && !IsPicturePreview(i)) {
					// The separator is drawn under a row that is empty or that starts a different
					// message from the row below, which places it beneath each message's last
					// wrapped row.
					if (line.Count == 0 || (line[0].ParentLine != lastParentLine)) {
						using (var drawbrush = new SolidBrush(textViewType == TextViewType.IsTheme ? ColorOptions.GetColor(ColorMappings.HorizontalLine) : ColorOptions.GetColor(ColorMappings.HorizontalLine))) {
							bufferedGraphics.Graphics.ReleaseHdc(hdc);
							bufferedGraphics.Graphics.FillRectangle(drawbrush, 0, bounds.Y + lineHeight - (Messages.PixelSpacing / 2), messageWidth, 1);
						}
						hdc = bufferedGraphics.Graphics.GetHdc();
					}
				}
				// Empty rows keep the previous parent, so they never count as a message change.
				lastParentLine = line.Count > 0 ? line[0].ParentLine : lastParentLine;
				bounds.Y -= lineHeight;
			}

			// The selection is drawn over all the text while the HDC is still held.
			DrawSelection(hdc);

			bufferedGraphics.Graphics.ReleaseHdc(hdc);

			// The marker bar goes at the recorded row. A full-size marker is offset by lineHeight2
			// into the gap left above the row.
			if (markerPos > -1) {
				using (SolidBrush drawbrush = new SolidBrush(textViewType == TextViewType.IsTheme ? ColorOptions.GetColor(ColorMappings.MessageLine) : ColorOptions.GetColor(ColorMappings.MessageLine))) {
					bufferedGraphics.Graphics.FillRectangle(drawbrush, 0, markerPos + (!Messages.UseSmallLineMarker ? lineHeight2 : 0f), messageWidth, Messages.MarkerSize);
				}
			} else if (Messages.ShowLineMarkerIcon && RealUseLineMarker && unreadLine > -1) {
				if (Options.Icons.LineMarker != null) {
					try {
						bufferedGraphics.Graphics.DrawImageUnscaled(Options.Icons.LineMarker, messageWidth - Options.Icons.LineMarker.Width - 5, 0);
					} catch (Exception exception) {
						Tools.SDebug("Textview error9:" + exception.Message);
					}
				} else {
					Color diff = Drawing.PerceivedBrightness(BackColor) > 130 ? Color.Black : Color.White;
					using (SolidBrush drawbrush = new SolidBrush(diff)) {
						bufferedGraphics.Graphics.FillRectangle(drawbrush, messageWidth - 32 - 5, (32 - Messages.MarkerSize) / 2, 32, Messages.MarkerSize);
					}
				}
			}

			// The divider is centred on the nick column gap. With internalColumnWidth 120,
			// NickColumnSize 10 and a divider width of 2, it starts at x = 114.
			if (useNickColumn && (Messages.NickColumnDivider == NickColumnDividerTypes.Normal || Messages.NickColumnDivider == NickColumnDividerTypes.Always || showNickColumn)) {
				using (var drawbrush = new SolidBrush(textViewType == TextViewType.IsTheme ? ColorOptions.GetColor(ColorMappings.Divider) : ColorOptions.GetColor(ColorMappings.Divider))) {
					bufferedGraphics.Graphics.FillRectangle(drawbrush, internalColumnWidth - (int) Math.Floor((NickColumnSize + Messages.NickColumnDividerWidth) / 2d), 0, Messages.NickColumnDividerWidth, Height);
				}
			}

			// When the view is not scrolled to the bottom, a scroll-to-bottom icon is drawn at the
			// lower right. It is the configured icon, or a built-in one chosen by background
			// brightness.
			if (Messages.ShowScrollIcon && !IsBottom) {
				Bitmap icon;
				if(Options.Icons.ScrollToBottom != null) {
					icon = Options.Icons.ScrollToBottom;
				} else {
					icon = (Drawing.PerceivedBrightness(BackColor) > 130) ? Resources.scroll : Resources.scroll_white;
				}
				if (icon != null) {
					var yIconPosition = messageHeight - Messages.BottomBorder - icon.Width - (Messages.MsgEmptyLine ? lineHeightPixelSpacing : 0);
					try {
						bufferedGraphics.Graphics.DrawImageUnscaled(icon, messageWidth - icon.Width - 5, yIconPosition);
					} catch (Exception exception) {
						Tools.SDebug("Textview error10:" + exception.Message);
					}
				}
			}
			// Copies the finished buffer to the screen in one step.
			bufferedGraphics.Render(e.Graphics);
		}

		/// <summary>
		/// Left empty: OnPaint clears and fills the whole buffer, so erasing the background here
		/// would only add a separate paint of the screen.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) {
		}

		protected override void OnKeyDown(KeyEventArgs e) {

			// The find shortcut is configurable and is compared with the full KeyData, modifiers
			// included.
			if (Shortcuts.GlobalShortcuts.ContainsKey(Shortcuts.GlobalShortcutsEnum.CtrlF) && Shortcuts.GlobalShortcuts[Shortcuts.GlobalShortcutsEnum.CtrlF] == e.KeyData) {
			e.Handled = e.SuppressKeyPress = true;
				if (searchBox != null) {
					searchBox.ToggleSearch(true);
				}
		}

			// F5 in a log view reloads the file with the current search settings. It shows a
			// tooltip for 3000 ms, made once and then reused.
			if (textViewType == TextViewType.IsLog && e.KeyCode == Keys.F5) {
				e.Handled = e.SuppressKeyPress = true;
				var logForm = this.FindForm() as ViewLogForm;
				if (logForm != null) {
					logForm.ShowLog(logForm.Filename, string.Empty, logForm.UseRegex, logForm.UseExact, -1);
					if (toolTip == null) {
						toolTip = new ToolTip();
					}
					toolTip.Show(Language.FileWasReloaded, this, 0, 0, 3000);
				}
			}

			// Ctrl+C copies the selection without nick icon characters and without trailing CR or
			// LF characters.
			if (e.Modifiers == Keys.Control && e.KeyCode == Keys.C && selectedText.Length > 0) {
				e.Handled = e.SuppressKeyPress = true;
				ClipBoard.Copy(selectedText.ToString().Replace(Constants.NickIconChar.ToString(), string.Empty).TrimEnd(new char[] { (char)0x0a, (char)0x0d }), false);
			}

			// Zoom accepts Ctrl with either the main or keypad plus and minus keys, but not with
			// Alt. Ctrl+0 needs Ctrl alone. The font is rebuilt after each change.
			if (!e.Alt && (e.Control && e.KeyCode == Keys.Oemplus || e.Control && e.KeyCode == Keys.Add)) {
				e.Handled = e.SuppressKeyPress = true;
				Zoom++;
				CreateFont(MessageFont, MessageFontSize, MessageFontStyle);
			} else if (!e.Alt && (e.Control && e.KeyCode == Keys.OemMinus || e.Control && e.KeyCode == Keys.Subtract)) {
				e.Handled = e.SuppressKeyPress = true;
				Zoom--;
				CreateFont(MessageFont, MessageFontSize, MessageFontStyle);
			} else if (e.Modifiers == Keys.Control && (e.KeyCode == Keys.D0 || e.KeyCode == Keys.NumPad0)) {
				e.Handled = e.SuppressKeyPress = true;
				Zoom = 0;
				CreateFont(MessageFont, MessageFontSize, MessageFontStyle);
			}

			// Ctrl+S saves the formatted text. The default file name depends on whether this
			// control is the dock manager's server text view. A cancelled dialog returns before
			// base.OnKeyDown is called.
			if (e.Modifiers == Keys.Control && e.KeyCode == Keys.S) {
				e.Handled = e.SuppressKeyPress = true;
				var tmp = MainForm.GetTopForm(FindForm());
				string fileName;
				if (Equals(Options.Options.MainForm.DockManager.ServerTextView)) {
					fileName = Language.ServerMessages + ".log";
				} else {
					fileName = Language.ChannelMessages + ".log";
				}

				var saveFileName = EventHandlers.Choose.SaveFile(tmp, fileName, "4", true);
				if (string.IsNullOrEmpty(saveFileName)) {
					return;
				}
				var text = FormattedText(false, false);
				Files.WriteFileNoBom(saveFileName, text, true);
			}

			// Navigation keys are always marked handled, but Up and Down scroll only with exactly
			// Ctrl held.
			switch (e.KeyCode) {
				case Keys.Up:
					e.Handled = e.SuppressKeyPress = true;
					if (e.Modifiers == Keys.Control) {
						ScrollUp();
					}
					break;
				case Keys.Down:
					e.Handled = e.SuppressKeyPress = true;
					if (e.Modifiers == Keys.Control) {
						ScrollDown();
					}
					break;
				case Keys.Home:
					e.Handled = e.SuppressKeyPress = true;
					ScrollHome();
					break;
				case Keys.End:
					e.Handled = e.SuppressKeyPress = true;
					ScrollEnd(true);
					break;
				case Keys.Prior:
					e.Handled = e.SuppressKeyPress = true;
					ScrollPageUp();
					break;
				case Keys.Next:
					e.Handled = e.SuppressKeyPress = true;
					ScrollPageDown();
					break;
			}
			// The base handler runs last, so it sees the Handled flags set above.
			base.OnKeyDown(e);
		}

		#endregion

		#region Drag & Drop

		/// <summary>
		/// Dragging over the view shows the nicklist for the pointer's client X. The event is also
		/// passed to the monitor's tab control when that is the monitor's parent.
		/// </summary>
		protected override void OnDragOver(DragEventArgs e) {
			base.OnDragOver(e);
			ShowNicklist(PointToClient(new Point(e.X, e.Y)).X);

			if (textViewType == TextViewType.IsServer && Options.Options.MainForm.DockManager.ServerMonitor.Parent is CustomTabControl) {
				(Options.Options.MainForm.DockManager.ServerMonitor.Parent as CustomTabControl).DockDragOver(e);
			} else if (textViewType == TextViewType.IsChannel && Options.Options.MainForm.DockManager.ChannelMonitor.Parent is CustomTabControl) {
				(Options.Options.MainForm.DockManager.ChannelMonitor.Parent as CustomTabControl).DockDragOver(e);
			}
		}

		/// <summary>
		/// Only file drops are accepted, and only in channel, chat and private windows. Everything
		/// else is refused.
		/// </summary>
		protected override void OnDragEnter(DragEventArgs e) {
			base.OnDragEnter(e);
			if (formWindow != null && (formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Chat || formWindow.WindowType == WindowType.Private)) {
				if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
					e.Effect = DragDropEffects.All;
				} else {
					e.Effect = DragDropEffects.None;
				}
			} else {
				e.Effect = DragDropEffects.None;
			}
		}

		/// <summary>
		/// Clears the dock drag feedback on the same tab control that OnDragOver forwarded to.
		/// </summary>
		protected override void OnDragLeave(EventArgs e) {
			base.OnDragLeave(e);
			if (textViewType == TextViewType.IsServer && Options.Options.MainForm.DockManager.ServerMonitor.Parent is CustomTabControl) {
				(Options.Options.MainForm.DockManager.ServerMonitor.Parent as CustomTabControl).DockDragLeave();
			} else if (textViewType == TextViewType.IsChannel && Options.Options.MainForm.DockManager.ChannelMonitor.Parent is CustomTabControl) {
				(Options.Options.MainForm.DockManager.ChannelMonitor.Parent as CustomTabControl).DockDragLeave();
			}
		}

		#endregion
	}
}
