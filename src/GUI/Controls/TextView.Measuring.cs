/*
 * Measures and draws styled text runs for a text view through GDI and Uniscribe calls, and builds
 * the view's context menus, selection text and scrollbar range. MeasureString and DrawText begin
 * the same way: any of bold, italic or underline set in messageFontStyle inverts that bit in the
 * requested style. Each then selects a font handle into the device context before it measures or
 * draws. CalculatePrefix splits a control-coded line into runs of one style and sums their widths
 * through MeasureString. CombineWrapped joins the wrapped rows that share one ParentLine back into
 * a single string. The Show*Menu methods only append items to ContextMenuStrip; they never clear
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using ZensaLix.EventHandlers;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Urls;
using Client = ZensaLix.IRC.Client;

namespace ZensaLix.GUI.Controls
{
	public sealed partial class TextView : Control
	{
		/// <summary>
		/// Returns the pixel width of the whole text and sets chars to how many characters fit in
		/// width. Callers pass width 0 with clip false when they only want the total width.
		/// </summary>
		private int MeasureString(string text, IntPtr hdc, int width, out int chars, Style fontStyle, bool clip, bool missingGlyphs)
		{
			// Turn font style off
			if (this.messageFontStyle > 0)
			{
				if ((this.messageFontStyle & Style.Bold) == Style.Bold)
				{
					if ((fontStyle & Style.Bold) == Style.Bold)
						fontStyle ^= Style.Bold;
					else
						fontStyle |= Style.Bold;
				}
				if ((this.messageFontStyle & Style.Italic) == Style.Italic)
				{
					if ((fontStyle & Style.Italic) == Style.Italic)
						fontStyle ^= Style.Italic;
					else
						fontStyle |= Style.Italic;
                        }
				if ((this.messageFontStyle & Style.Underline) == Style.Underline)
				{
					if ((fontStyle & Style.Underline) == Style.Underline)
						fontStyle ^= Style.Underline;
					else
						fontStyle |= Style.Underline;
                        }
            }

			// Monospace fonts are measured from cached per-style average widths, with no native
			// call. When UseDrawText and missingGlyphs are both set, the Uniscribe path below is
			// used instead, because fallback glyphs need not match the cached width.
			if (fixedwidth && !(Client.Messages.UseDrawText && missingGlyphs))
			{
				var avgCharactwidth = this.avgCharacterWidth;
				bool italic = false;
				// Each of the fifteen non-empty mixes of the four style bits has its own cached
				// width, and italic is set for every mix that contains Italic. Regular keeps
				// avgCharacterWidth.
				switch (fontStyle)
				{
					case Style.Bold:
						avgCharactwidth = this.avgCharacterWidth2;
						break;
					case Style.Italic:
						italic = true;
						avgCharactwidth = this.avgCharacterWidth3;
						break;
					case Style.Underline:
						avgCharactwidth = this.avgCharacterWidth4;
						break;
					case Style.Bold | Style.Italic | Style.Underline:
						italic = true;
						avgCharactwidth = this.avgCharacterWidth5;
						break;
					case Style.Bold | Style.Italic:
						italic = true;
						avgCharactwidth = this.avgCharacterWidth6;
						break;
					case Style.Bold | Style.Underline:
						avgCharactwidth = this.avgCharacterWidth7;
						break;
					case Style.Italic | Style.Underline:
						italic = true;
						avgCharactwidth = this.avgCharacterWidth8;
						break;
					case Style.Strikeout:
						avgCharactwidth = this.avgCharacterWidth9;
						break;
					case Style.Bold | Style.Strikeout:
						avgCharactwidth = this.avgCharacterWidth10;
						break;
					case Style.Italic | Style.Strikeout:
						italic = true;
						avgCharactwidth = this.avgCharacterWidth11;
						break;
					case Style.Underline | Style.Strikeout:
						avgCharactwidth = this.avgCharacterWidth12;
						break;
					case Style.Bold | Style.Italic | Style.Underline | Style.Strikeout:
						italic = true;
						avgCharactwidth = this.avgCharacterWidth13;
						break;
					case Style.Bold | Style.Italic | Style.Strikeout:
						italic = true;
						avgCharactwidth = this.avgCharacterWidth14;
						break;
					case Style.Bold | Style.Underline | Style.Strikeout:
						avgCharactwidth = this.avgCharacterWidth15;
						break;
					case Style.Italic | Style.Underline | Style.Strikeout:
						italic = true;
						avgCharactwidth = this.avgCharacterWidth16;
						break;
				}

				// A cached width below 1 falls back to 9, which also keeps the division below from
				// dividing by zero.
				if (avgCharactwidth < 1)
					avgCharactwidth = 9;

				// Example: width 100, average 8 and 20 characters give chars 12 and a returned
				// width of 160. A negative width gives negative chars, which is clamped to 0.
				chars = width / avgCharactwidth;
				var len = text.Length;
				if (chars > len) chars = len;
				if (chars < 0) chars = 0;
				// The returned width covers the full text, not only the characters that fit. For
				// italic runs in the two fixedsys modes, extra pixels are added, for example 160
				// becomes 168.
				var neededwidth = len * avgCharactwidth;
				if (fixedsys && neededwidth > 0 && italic) neededwidth += 8;
				if (fixedsysExcel && neededwidth > 0 && italic) neededwidth += 6;
				return neededwidth;
			}

			Size skSize;
			// Starts at 0 so the Uniscribe path reports no fitting characters when clip is false
			// or the clipped analysis fails.
			chars = 0;
			var hFont = GetFontHandle(fontStyle);
			// The font must be selected before measuring so the extents match the style. The
			// previous object is not restored here.
			NativeMethods.SelectObject(hdc, hFont);

			if (Client.Messages.UseDrawText && missingGlyphs)
			{
				var pss = IntPtr.Zero;

				// The first analysis uses CLIP to limit layout to width and only supplies chars.
				// The second analysis has no CLIP and measures the full extent. A return of 0
				// means success, and each analysis is freed right after it is read.
				if (clip && NativeMethods.ScriptStringAnalyse(hdc, text, text.Length, 0, -1, NativeMethods.ScripStringAnalyseOptions.CLIP | NativeMethods.ScripStringAnalyseOptions.FALLBACK | NativeMethods.ScripStringAnalyseOptions.GLYPHS, width, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref pss) == 0)
				{
					chars = Fonts.GetPcOutChars(pss);
					NativeMethods.ScriptStringFree(ref pss);
				}

				if (NativeMethods.ScriptStringAnalyse(hdc, text, text.Length, 0, -1, NativeMethods.ScripStringAnalyseOptions.FALLBACK | NativeMethods.ScripStringAnalyseOptions.GLYPHS, width, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref pss) == 0)
				{
					skSize = Fonts.GetScriptStringExtent(pss);
					NativeMethods.ScriptStringFree(ref pss);
				}
				else
					skSize = Size.Empty;
			}
			else
			{
				// One call gives both the count of characters that fit in width and the extent of
				// the whole string.
				NativeMethods.GetTextExtentExPointW(hdc, text, text.Length, width, out chars, null, out skSize);
			}

			// A negative width always reports zero fitting characters, whatever the native call
			// returned.
			if (width < 0)
				chars = 0;

			return skSize.Width;
		}
		/// <summary>
		/// Draws one run with its baseline box starting at y, clipped horizontally between max(x,
		/// 0) and endX.
		/// </summary>
		private void DrawText(IntPtr hdc, string text, int endX, int x, int y, Style fontStyle, Color backColor, Color frontColor, bool missingGlyphs)
		{
			if (text.Length == 0)
				return;

			// Turn font style off
			if (this.messageFontStyle > 0)
			{
				// Uses the same style inversion as MeasureString, so drawn runs match their
				// measured widths.
				if ((this.messageFontStyle & Style.Bold) == Style.Bold)
				{
					if ((fontStyle & Style.Bold) == Style.Bold)
						fontStyle ^= Style.Bold;
					else
						fontStyle |= Style.Bold;
				}
				if ((this.messageFontStyle & Style.Italic) == Style.Italic)
				{
					if ((fontStyle & Style.Italic) == Style.Italic)
						fontStyle ^= Style.Italic;
					else
						fontStyle |= Style.Italic;
				}
				if ((this.messageFontStyle & Style.Underline) == Style.Underline)
				{
					if ((fontStyle & Style.Underline) == Style.Underline)
						fontStyle ^= Style.Underline;
					else
						fontStyle |= Style.Underline;
				}
			}

			// Windows versions above major 4 draw natively. Older ones go through TextRenderer
			// with a Font built from this control's family and size.
			if (Sysinfo.OSVersion.Version.Major > 4)
			{
				var hFont = GetFontHandle(fontStyle);
				NativeMethods.SelectObject(hdc, hFont);

				// transparent dont draw anything, which is faster than filling in the entire block every time
				var transparent = false;
				// A transparent back colour puts the context in TRANSPARENT mode so whatever is
				// already painted, such as a background image, shows through. Any other colour is
				// filled as an opaque background.
				if ((BackgroundImage != null && backColor == Color.Transparent) || (backColor == Color.Transparent))
				{
					transparent = true;
					NativeMethods.SetBkMode(hdc, NativeMethods.TRANSPARENT);
				}
				else
				{
					NativeMethods.SetBkMode(hdc, NativeMethods.OPAQUE);
					NativeMethods.SetBkColor(hdc, (uint)ColorTranslator.ToWin32(backColor));
				}

				NativeMethods.SetTextColor(hdc, (uint)ColorTranslator.ToWin32(frontColor));

				// In ExtTextOut terms, 2 is ETO_OPAQUE (fill the rectangle with the back colour)
				// and 4 is ETO_CLIPPED. Clipping is added only with pixel spacing, so text that is
				// shifted down cannot spill past the rectangle.
				var nativeFlags = !transparent ? 2u : 0u;
				if (Client.Messages.PixelSpacing > 0)
					nativeFlags |= 4u;

				// Only the rectangle is clamped to 0. The text origin x may stay negative, so a
				// run scrolled partly off the left edge still lines up.
				var nativeStart = x < 0 ? 0 : x;

				// The rectangle is built from the unshifted y, so the background still covers the
				// whole line including its spacing.
				var rect = new NativeMethods.Rect
				{
					Left = nativeStart,
					Right = endX,
					Top = y,
					Bottom = y + this.lineHeightPixelSpacing
				};

				// need to draw the text lower if there is pixel spacing enabled as its drawing from the top of the helper line, not the background line
				// that window draws the text relative to
				var adjustmentVal = Client.Messages.PixelSpacing / 2;
				// Example: PixelSpacing 3 shifts the text down by 1 pixel, because of integer
				// division, while the rectangle stays put.
				y += adjustmentVal;

				if (Client.Messages.UseDrawText && missingGlyphs)
				{
					// We are using drawtext as well, as we may have some missing glyphs that windows wont draw for us.
					var pss = IntPtr.Zero;

					// FALLBACK lets Uniscribe take glyphs from other fonts when the selected one
					// lacks them. If the analysis fails, nothing is drawn for this run.
					if (NativeMethods.ScriptStringAnalyse(hdc, text, text.Length, 0, -1, NativeMethods.ScripStringAnalyseOptions.FALLBACK | NativeMethods.ScripStringAnalyseOptions.GLYPHS, x, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref pss) == 0)
					{
						NativeMethods.ScriptStringOut(pss, x, y, nativeFlags, ref rect, 0, 0, false);
						NativeMethods.ScriptStringFree(ref pss);
					}
				}
				else
				{
					NativeMethods.ExtTextOut(hdc, x, y, nativeFlags, ref rect, text, (uint)text.Length, null);
				}

			}
			else
			{
				using (var g = Graphics.FromHdc(hdc))
				{
					TextRenderer.DrawText(g, text, new Font(Font.FontFamily, Font.Size, (FontStyle)fontStyle), new Point(x, y), frontColor, backColor);
				}
			}
		}
		/// <summary>
		/// Returns the plain text of the logical line that owns the wrapped row at
		/// selectionHoverLine. pos receives the character offset at which that row begins inside
		/// the returned text.
		/// </summary>
		private string CombineWrapped(out int pos, bool setHotline)
		{
			// Out-of-range hover rows and empty rows yield pos -1 and an empty string.
			if (lines.Count == 0 || selectionHoverLine < 0 || selectionHoverLine >= lines.Count || lines[selectionHoverLine].Count == 0)
			{
				pos = -1;
				return string.Empty;
			}

			var currentPos = 0;
			var line = lines[selectionHoverLine][0].ParentLine;
			var sb = new StringBuilder();
			var sbFormatted = new StringBuilder();

			var s = selectionHoverLine;
			// Scans from the top for the first row whose first word has the same ParentLine, which
			// is where the logical line starts. If none is found, s stays at the hovered row.
			for (var i = 0; i < lines.Count; i++)
			{
				var inner = lines[i];
				if (inner.Count > 0 && inner[0].ParentLine == line)
				{
					s = i;
					break;
				}
			}

			// These selection style fields are cleared before the word loop, which calls
			// AddControlCodes once per word.
			selcolor = -1;
			selbackcolor = -1;
			selbold = false;
			selitalic = false;
			selunderline = false;
			selReverse = false;
			selStrikeOut = false;

			// Empty rows are skipped, and the loop stops at the first non-empty row that belongs
			// to another line.
			for (var i = s; i < lines.Count; i++)
			{
				var inner = lines[i];
				if (inner.Count == 0)
					continue;

				if (inner[0].ParentLine != line)
					break;

				foreach (var word in inner)
				{
					// Add to index count
					var text = word.Text;

					if ((word.Type & TokenType.NickIcon) == TokenType.NickIcon)
					{
						if (GetNickIcon(text) != null)
							text = '\uF005'.ToString();
						else
							text = string.Empty;
					}

					// Only rows above the hovered one add to pos. Example: rows of 10 and 12
					// characters before the hovered row give pos 22.
					if (i < selectionHoverLine)
						currentPos += text.Length;

					AddControlCodes(word, sbFormatted);
					sbFormatted.Append(text);
					sb.Append(text);
				}
			}
			pos = currentPos;

			// The formatted copy with control codes is stored only when asked for. The plain text
			// is returned either way.
			if (setHotline) this.hotlineFormatted = sbFormatted.ToString();

			return sb.ToString();
		}

		private bool IsMarkerVisible()
		{
			// Shares RealUseLineMarker with HasNotVisibleMarker. The two cannot both be true,
			// since this one needs tmpUnreadline at 0 or above and the other needs it below 0.
			return RealUseLineMarker && tmpUnreadline > -1;
		}
		private bool HasNotVisibleMarker()
		{
			return RealUseLineMarker && tmpUnreadline < 0 && unreadLine > -1;
		}

		/// <summary>
		/// Both handlers read LastFormattedWord when clicked, not when the menu is built. The link
		/// opens only if LinkWarning returns true, and it opens the link that call hands back.
		/// </summary>
		private void ShowLinkMenu()
		{
			var menuOpenItem = new CustomMenuItem { Text = Language.OpenInBrowser };
			menuOpenItem.Click += (a, b) =>
			{
				if (LinkWarnings.LinkWarning(LastFormattedWord, FindForm(), out var link))
					Files.OpenLink(link);
			};
			ContextMenuStrip.Items.Add(menuOpenItem);

			var menuCopyItem = new CustomMenuItem { Text = Language.CopyLink };
			menuCopyItem.Click += (a, b) => { ClipBoard.Copy(LastFormattedWord, false); };
			ContextMenuStrip.Items.Add(menuCopyItem);
		}
		/// <summary>
		/// Copy takes the plain Text. Copy formatted and Save as both use FormattedText(false,
		/// false), and the saved file has no byte order mark.
		/// </summary>
		private void ShowRawlogMenu()
		{
			var menuCopyItem = new CustomMenuItem { Text = Language.Copy };
			menuCopyItem.Click += (a, b) => { ClipBoard.Copy(Text, false); };
			ContextMenuStrip.Items.Add(menuCopyItem);

			menuCopyItem = new CustomMenuItem { Text = Language.CopyFormatted };
			menuCopyItem.Click += (a, b) => { ClipBoard.Copy(FormattedText(false, false), false); };
			ContextMenuStrip.Items.Add(menuCopyItem);

			var menuSaveAs = new CustomMenuItem { Text = Language.SaveAs };
			menuSaveAs.Click += (a, b) =>
			{
				var fileoutput = Choose.SaveFile(MainForm.GetTopForm(FindForm()), "rawlog.log", "4");
				// An empty path from the save dialog means it was cancelled, and nothing is
				// written.
				if (string.IsNullOrEmpty(fileoutput)) return;
				Files.WriteFileNoBom(fileoutput, FormattedText(false, false));
			};
			ContextMenuStrip.Items.Add(menuSaveAs);

			var menuClear = new CustomMenuItem { Text = Language.Clear };
			menuClear.Click += (a, b) => { Clear(); };
			ContextMenuStrip.Items.Add(menuClear);
		}
		private void ShowPanelMenu()
		{
			var menuCopyItem = new CustomMenuItem { Text = Language.Copy };
			menuCopyItem.Click += (a, b) => { ClipBoard.Copy(Text, false); };
			ContextMenuStrip.Items.Add(menuCopyItem);

			menuCopyItem = new CustomMenuItem { Text = Language.CopyFormatted };
			menuCopyItem.Click += (a, b) => { ClipBoard.Copy(FormattedText(false, false), false); };
			ContextMenuStrip.Items.Add(menuCopyItem);

			var menuSaveAs = new CustomMenuItem { Text = Language.SaveAs };
			menuSaveAs.Click += (a, b) =>
			{
				// The suggested file name depends on whether this view is the dock manager's
				// server view.
				string fileoutput = Choose.SaveFile(MainForm.GetTopForm(FindForm()), (Equals(Options.Options.MainForm.DockManager.ServerTextView) ? Language.ServerMessages : Language.ChannelMessages) + ".log", "4");
				if (string.IsNullOrEmpty(fileoutput)) return;
				Files.WriteFileNoBom(fileoutput, FormattedText(false, false));
			};
			ContextMenuStrip.Items.Add(menuSaveAs);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			var menuOptions = new CustomMenuItem();
			// The label is fixed when the menu is built. A click flips the server or channel
			// monitor flag and saves it right away.
			if (textViewType == TextViewType.IsServer)
			{
				menuOptions.Text = DockManager.MonitorServers ? Language.StopMonitoring : Language.StartMonitoring;
				menuOptions.Click += (a, b) =>
				{
					DockManager.MonitorServers = !DockManager.MonitorServers;
					DockManager.SaveMonitors();
				};
			}
			else
			{
				menuOptions.Text = DockManager.MonitorChannels ? Language.StopMonitoring : Language.StartMonitoring;
				menuOptions.Click += (a, b) =>
				{
					DockManager.MonitorChannels = !DockManager.MonitorChannels;
					DockManager.SaveMonitors();
				};
			}
			ContextMenuStrip.Items.Add(menuOptions);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			var menuChangeFont = new CustomMenuItem { Text = Language.ChangeFont };
			// The dialog gets Verdana, 9, Regular as its defaults, together with the current
			// server or channel font settings.
			if (textViewType == TextViewType.IsServer)
			{
				menuChangeFont.Click += (a, b) => new CustomFontDialog(MainForm.GetTopForm(FindForm()), null, CustomFontDialog.FontDialogType.MonitorServer, false, false, "Verdana", 9, FontStyle.Regular, DockManager.ServerFont, DockManager.ServerFontSize, DockManager.ServerFontStyle).Show(MainForm.GetTopForm(FindForm()));
			}
			else
			{
				menuChangeFont.Click += (a, b) => new CustomFontDialog(MainForm.GetTopForm(FindForm()), null, CustomFontDialog.FontDialogType.MonitorChannel, false, false, "Verdana", 9, FontStyle.Regular, DockManager.ChannelFont, DockManager.ChannelFontSize, DockManager.ChannelFontStyle).Show(MainForm.GetTopForm(FindForm()));
			}
			ContextMenuStrip.Items.Add(menuChangeFont);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			var menuClear = new CustomMenuItem { Text = Language.Clear };
			menuClear.Click += (a, b) => { Clear(); };
			ContextMenuStrip.Items.Add(menuClear);

			// The check mark mirrors whether the search box is visible at build time. Nothing
			// happens when there is no search box.
			var menuSearch = new CustomMenuItem { Text = Language.Search, Checked = searchBox != null && searchBox.Visible };
			menuSearch.Click += (a, b) => { if (searchBox != null) searchBox.ToggleSearch(true); };
			ContextMenuStrip.Items.Add(menuSearch);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			var menuOptionsClose = new CustomMenuItem { Text = Language.Options };
			menuOptionsClose.Click += (a, b) => { Scripting.ExecuteAlias("/.!options -t " + Language.Monitor, WindowControl.SelectedWindow, null); };
			ContextMenuStrip.Items.Add(menuOptionsClose);
		}
		private void ShowLogMenu()
		{
			// Only a ViewLogForm gets this menu. On any other form nothing is added.
			if (!(FindForm() is ViewLogForm viewLogForm)) return;
			// Both copy items go straight into the menu. The items after them are collected here
			// and added together by the AddRange at the end.
			var mnuItems = new List<ToolStripItem>();

			var menuCopyItem = new CustomMenuItem { Text = Language.Copy };
			menuCopyItem.Click += (a, b) => { ClipBoard.Copy(Text, false); };
			ContextMenuStrip.Items.Add(menuCopyItem);

			menuCopyItem = new CustomMenuItem { Text = Language.CopyFormatted };
			menuCopyItem.Click += (a, b) => { ClipBoard.Copy(FormattedText(false, false), false); };
			ContextMenuStrip.Items.Add(menuCopyItem);

			ContextMenuStrip.Items.Add(new ToolStripSeparator());

			var menuEdit = new CustomMenuItem { Text = Language.Edit };
			menuEdit.Click += (a, b) => { Files.OpenExternalLogEditor(viewLogForm.Filename); };
			mnuItems.Add(menuEdit);

			var menuOpenFolder = new CustomMenuItem { Text = Language.OpenFolder };
			menuOpenFolder.Click += (a, b) =>
			{
				if (!string.IsNullOrEmpty(viewLogForm.Filename))
				{
					try
					{
						// Asks Explorer to open the folder with the log file selected. Any failure
						// to start it is ignored.
						Process.Start("Explorer", "/select," + viewLogForm.Filename);
					}
					catch
					{
						// ignored
					}
				}
			};
			mnuItems.Add(menuOpenFolder);

			var menuReload = new CustomMenuItem { Text = Language.Reload };
			// Reloads the same file with an empty search string, keeping the form's regex and
			// exact-match settings.
			menuReload.Click += (a, b) => { viewLogForm.ShowLog(viewLogForm.Filename, string.Empty, viewLogForm.UseRegex, viewLogForm.UseExact, -1); };
			mnuItems.Add(menuReload);

			var menuSaveAs = new CustomMenuItem { Text = Language.SaveAs };
			menuSaveAs.Click += (a, b) =>
			{
				var fileoutput = Choose.SaveFile(MainForm.GetTopForm(FindForm()), viewLogForm.Filename, "4");
				if (string.IsNullOrEmpty(fileoutput)) return;
				try
				{
					// Copies the log file itself rather than the rendered text. Any exception from
					// File.Copy is swallowed, which includes an existing target, since overwrite
					// is not requested.
					File.Copy(viewLogForm.Filename, fileoutput);
				}
				catch
				{
					// ignored
				}
			};
			mnuItems.Add(menuSaveAs);

			mnuItems.Add(new ToolStripSeparator());

			var menuSearch = new CustomMenuItem { Text = Language.Search, Checked = searchBox != null && searchBox.Visible };
			menuSearch.Click += (a, b) => { viewLogForm.ToggleSearch(true); };
			mnuItems.Add(menuSearch);

			mnuItems.Add(new ToolStripSeparator());

			var menuClear = new CustomMenuItem { Text = Language.Clear };
			menuClear.Click += (a, b) =>
			{
				// Clear deletes the log file from disk, so it needs OK in a warning box first. The
				// view is cleared after the delete.
				if (RtlAwareBox.Show(FindForm(), Language.Areyousureyouwanttodeletethislogfile, Language.Delete, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
					return;
				if (File.Exists(viewLogForm.Filename)) Files.DeleteFile(viewLogForm.Filename);
				Clear();
			};
			mnuItems.Add(menuClear);

			mnuItems.Add(new ToolStripSeparator());

			var menuClose = new CustomMenuItem { Text = Language.Close };
			menuClose.Click += (a, b) =>
			{
				var window = FindForm();
				window?.Close();
			};
			mnuItems.Add(menuClose);

			ContextMenuStrip.Items.AddRange(mnuItems.ToArray());
		}

		private void FocusEditbox()
		{
			// Focus moves only when auto-copy is on, this view's window is the selected one and
			// its edit box is not already focused.
			if (Client.Messages.AutoCopyClipboard && formWindow != null && formWindow.Editbox != null && Strings.Compare(formWindow.Name, WindowControl.SelectedWindow) && !formWindow.Editbox.Focused)
				formWindow.Editbox.Focus();
		}
		private void DoubleClickPanelLog()
		{
			// Colons are removed before the server lookup, but the URL parse below uses the
			// original word, because URLs need their colons.
			var text = lastWord.Replace(":", string.Empty);
			var server = IrcClient.FindServer(text);
			if (server != null)
			{
				// The window key is the lowercased word, then '¦', then the server name. A missing
				// or disabled window leaves the selection unchanged.
				var window = WindowControl.GetFormWindow(text.ToLower() + "¦" + server.Name);
				if (window == null || !window.IsEnabled)
					return;
				WindowControl.SetSelectedWindow(window.Name);
			}
			else
			{
				var urls = new List<UrlItem>();
				Urls.ParseUrl(lastWord, false, false, urls);
				// Only the first URL found is opened, and only after LinkWarning agrees.
				if (urls.Count <= 0) return;
				var urlStr = urls[0].Url;
				if (LinkWarnings.LinkWarning(urlStr, FindForm(), out var link))
					Files.OpenLink(link);
			}
		}

		private void SetScrollbar()
		{
			int lines = shownLines <= wrappedLineCount ? shownLines : wrappedLineCount;
			if (lines < 0) lines = 0;
			var max = wrappedLineCount + lines - 1;
			if (max < 0) max = 0;
			scrollBar.Enabled = wrappedLineCount > 1;
			scrollBar.Maximum = (max);
			scrollBar.Minimum = 1;
			scrollBar.LargeChange = (lines);
			// Runs the scroll handler right away so the view matches the new range without waiting
			// for user input.
			OnScrollBarScroll(scrollBar, EventArgs.Empty);
		}

		private short CalculatePrefix(string line, IntPtr hdc, Style fontStyle, bool glyphsMissing)
		{
			int WidthOut = 0;
			if (line.IndexOf('\uE210') == -1)
				return 0;

			var bold = false;
			var italic = false;
			var underline = false;
			var inLinkTag = false;
			var isEmoticon = false;
			var isNickIcon = false;

			var linestr = new StringBuilder();
			var isPrefix = false;
			var nickLen = 0;

			// Text gathers in linestr until a code changes how it is measured; then it is flushed
			// with the style that was active while it gathered.
			for (var i = 0; i < line.Length; i++)
			{
				// End of the prefix
				if (line[i] == '\uE210' && isPrefix)
					break;

				switch (line[i])
				{
					case '\u0016':
						continue;
					case '\uF001':
						{
							if (isEmoticon)
							{
								if (!inLinkTag)
								{
									if (linestr.Length > 0)
									{
										var image = Emoticons.GetImage(this.formWindow, linestr.ToString(), this.ImageHeight);

										if (image != null && image.Image != null)
										{
											WidthOut += image.Size.Width;
										}
										else
										{
											WidthOut += MeasureString(linestr.ToString(), hdc, 0, out _, fontStyle, false, glyphsMissing);
										}
										linestr.Length = 0;
									}
								}
								isEmoticon = false;
							}
							else
							{
								if (!inLinkTag)
								{
									if (linestr.Length > 0)
									{
										WidthOut += MeasureString(linestr.ToString(), hdc, 0, out _, fontStyle, false, glyphsMissing);
										linestr.Length = 0;
									}
								}
								isEmoticon = true;
							}
							continue;
						}
					// nick icon
					case '\uF005':
						{
							if (isNickIcon)
							{
								if (!inLinkTag)
								{
									if (linestr.Length > 0)
									{
										var icon = GetNickIcon(linestr.ToString());
										if (icon != null && icon.Image != null)
										{
											WidthOut += icon.Size.Width;
										}
										else
										{
											WidthOut += 0;
										}
										linestr.Length = 0;
									}
								}
								isNickIcon = false;
							}
							else
							{
								if (!inLinkTag)
								{
									if (linestr.Length > 0)
									{
										WidthOut += MeasureString(linestr.ToString(), hdc, 0, out _, fontStyle, false, glyphsMissing);
										linestr.Length = 0;
									}
								}
								isNickIcon = true;
							}
							continue;
						}

					// The first marker flushes pending text and starts counting prefix characters.
					// The second marker breaks the loop before this case, and the flush after the
					// loop measures what is left.
					case '\uE210':
						{
							if (linestr.Length > 0)
							{
								if (inLinkTag)
								{
									var displayText = FormatLinkStyleColor(linestr.ToString(), fontStyle, -1, -1, out var ownLinkStyle, out _, out _);
									WidthOut += MeasureString(displayText, hdc, 0, out _, ownLinkStyle, false, glyphsMissing);
								}
								else
								{
									WidthOut += MeasureString(linestr.ToString(), hdc, 0, out _, fontStyle, false, glyphsMissing);
								}
								linestr.Length = 0;
							}
							isPrefix = true;
							continue;
						}

					// Link text is measured as the display text from FormatLinkStyleColor, in the
					// style that call returns. Style codes inside a link do not flush, so the
					// whole link is measured at once.
					case '\uF000':
						{
							if (linestr.Length > 0)
							{
								if (inLinkTag)
								{
									var displayText = FormatLinkStyleColor(linestr.ToString(), fontStyle, -1, -1, out var ownLinkStyle, out _, out _);
									WidthOut += MeasureString(displayText, hdc, 0, out _, ownLinkStyle, false, glyphsMissing);
								}
								else
								{
									WidthOut += MeasureString(linestr.ToString(), hdc, 0, out _, fontStyle, false, glyphsMissing);
								}
								linestr.Length = 0;
							}
							inLinkTag = !inLinkTag;
							continue;
						}

					#region Style

					case Constants.StopTags:
						if (!inLinkTag)
						{
							if (linestr.Length > 0)
							{
								WidthOut += MeasureString(linestr.ToString(), hdc, 0, out _, fontStyle, false, glyphsMissing);
								linestr.Length = 0;
							}
						}
						// StopTags resets to Regular even when the caller passed in a styled
						// fontStyle.
						fontStyle = Style.Regular;
						bold = false; italic = false; underline = false;
						continue;
					case Constants.BoldChar:
						if (!inLinkTag)
						{
							if (linestr.Length > 0)
							{
								WidthOut += MeasureString(linestr.ToString(), hdc, 0, out _, fontStyle, false, glyphsMissing);
								linestr.Length = 0;
							}
						}
						// bold, italic and underline record whether this method switched the style
						// on. If the incoming style already has bold, the first BOLD code leaves it
						// set and the second clears it.
						if (bold)
						{
							fontStyle ^= Style.Bold;
							bold = false;
						}
						else
						{
							fontStyle |= Style.Bold;
							bold = true;
						}
						continue;
					// Like bold, each toggle flag records whether this method turned the style on,
					// so a second code clears only what the first one set.
					case Constants.UnderLineChar:
						if (!inLinkTag)
						{
							if (linestr.Length > 0)
							{
								WidthOut += MeasureString(linestr.ToString(), hdc, 0, out _, fontStyle, false, glyphsMissing);
								linestr.Length = 0;
							}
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
					case Constants.ItalicChar:
						if (!inLinkTag)
						{
							if (linestr.Length > 0)
							{
								WidthOut += MeasureString(linestr.ToString(), hdc, 0, out _, fontStyle, false, glyphsMissing);
								linestr.Length = 0;
							}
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
					// Skips six following hex digits, and then a comma with six more if they are
					// present. Example: the code, then FF0000,00FF00 skips 13 characters. The six
					// digits are skipped only when at least one character follows them.
					case '\u0004':
					case '\uF002':
						if (!inLinkTag)
						{
							if (linestr.Length > 0)
							{
								WidthOut += MeasureString(linestr.ToString(), hdc, 0, out _, fontStyle, false, glyphsMissing);
								linestr.Length = 0;
							}
						}
						if (i + 6 < line.Length)
						{
							if (line.Substring(i + 1, 6).IsHex())
							{
								i += 6;
								if (i + 7 < line.Length)
								{
									if (line[i + 1] == ',' && line.Substring(i + 2, 6).IsHex())
										i += 7;
								}
							}
						}
						continue;

					// Skips one or two digits, and optionally a comma with one or two more.
					// Example: 4,12 after the code is skipped whole, while a comma with no digit
					// after it stays as text.
					case Constants.ColorChar:
						if (!inLinkTag)
						{
							if (linestr.Length > 0)
							{
								WidthOut += MeasureString(linestr.ToString(), hdc, 0, out _, fontStyle, false, glyphsMissing);
								linestr.Length = 0;
							}
						}
						if (i + 1 < line.Length && char.IsNumber(line[i + 1]))
						{
							// Skip first digit
							i++;

							// Skip Second digit
							if (i + 1 < line.Length && char.IsNumber(line[i + 1]))
								i++;


							// Skip comma
							if (i + 1 < line.Length)
							{
								if (line[i + 1] == ',')
								{
									// Skip comma
									if (i + 2 < line.Length)
									{
										if (char.IsNumber(line[i + 2]))
										{
											i++;
											i++;

											// Skip second number if available
											if (i + 1 < line.Length && char.IsNumber(line[i + 1]))
												i++;
										}
									}
								}
							}
						}
						continue;
					#endregion
				}


				// Calculate length
				if (isPrefix) ++nickLen;

				// Add string to widthout
				linestr.Append(line[i]);
			}


            // Measures the text still pending when the loop ends, in the last active style.
            if (linestr.Length > 0)
				WidthOut += MeasureString(linestr.ToString(), hdc, 0, out _, fontStyle, false, glyphsMissing);

			// Add Nick Column
			if (nickLen > 0)
				WidthOut += NickColumnSize;

			return (short)WidthOut;
		}
	}
}
