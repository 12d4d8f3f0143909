/*
 * Defines data holders for a rich text input box and a three-column emoticon picker control. The
 * holders are an undo snapshot of text with caret, selection and scroll positions, and a line of
 * text with a measured width and a missing-glyph flag. The picker keeps its items in a flat list
 * and addresses them as (column, row) points, where item index = row × 3 + column. The vertical
 * scrollbar's Value is the first visible row, and painting, hit testing and keyboard moves all
 * derive positions from that pair. RefreshLayout must run after the item list changes so the
 * scrollbar range matches; Remove and OnResize call it, AddItem and Clear do not. Mouse and
 * arrow-key handlers maintain a set of selected points, a focused point and a Shift-range anchor,
 * raising SelectionChanged, while clicks raise events carrying the hit item and its coordinates.
 */
using System.Windows.Forms;
using System;
using ZensaLix.Utils;
using System.Drawing;

namespace ZensaLix.GUI.Controls {
	/// <summary>
	/// Snapshot of the editor's text with caret, selection and scroll state, all positions held as
	/// line/character pairs rather than absolute offsets.
	/// </summary>
	internal sealed class UndoItem {
		#region Class Properties

		internal string Text;
		internal int VScrollPos;
		internal int HScrollPos;
		internal int CaretLine;
		internal int CaretChar;
		internal int SelectionStartLine;
		internal int SelectionStartChar;
		internal int SelectionEndLine;
		internal int SelectionEndChar;
		internal UndoItem AddItem;
		internal bool Mark;

		#endregion

		/// <summary>
		/// Used to store the original text, and the position of the caret
		/// before text is manipulated / changed in an RTF Document
		/// </summary>
		/// <param name="text">The text that will be stored</param>
		/// <param name="caretLine">The line containing the caret</param>
		/// <param name="caretChar">The char index within the line that the caret is located</param>
		internal UndoItem(string text, int caretLine, int caretChar, int vScrollPos, int hScrollPos, int selectionStartLine, int selectionStartChar, int selectionEndLine, int selectionEndChar) {
			// The parameters list the caret before the scroll positions, while the fields list
			// scroll first, so positional callers must follow the signature order.
			Text = text;
			VScrollPos = vScrollPos;
			HScrollPos = hScrollPos;
			CaretLine = caretLine;
			CaretChar = caretChar;
			SelectionStartLine = selectionStartLine;
			SelectionStartChar = selectionStartChar;
			SelectionEndLine = selectionEndLine;
			SelectionEndChar = selectionEndChar;
		}
	}

	/// <summary>
	/// A structure containing information about a line of text in the rich text box
	/// </summary>
	internal class LineStruct {
		private string text;
		private int width;
		private bool missingGlyphs;

		internal LineStruct(string text, int width, bool missingGlyphs) {
			this.text = text;
			this.width = width;
			this.missingGlyphs = missingGlyphs;
		}

		internal string Text {
			get { return text; }
			set {
				// Width is stored separately and is not recomputed here, so a caller that changes
				// Text must update Width itself.
				text = value;
			}
		}

		internal int Width {
			get { return width; }
			set { width = value; }
		}

		internal bool MissingGlyphs {
			get { return missingGlyphs; }
			set { missingGlyphs = value; }
		}
	}

	/// <summary>
	/// A list of emoticons from the emoticon thememanger
	/// Can display to 3 colums
	/// </summary>
	internal class EmoticonsGrid : UserControl {
		/// <summary>
		/// Only the painted band height; RowHeight adds BorderSize, so each row occupies 22 pixels.
		/// </summary>
		private const int rowHeight = 20;
		private const int BorderSize = 2;
		private const int ColumnCount = 3;
		/// <summary>
		/// Wheel messages are caught in WndProc and routed straight to OnMouseWheel instead of the
		/// base handling.
		/// </summary>
		private const int WM_MOUSEWHEEL = 0x020A;

		private readonly System.Windows.Forms.VScrollBar vScrollBar;
		private readonly System.Collections.Generic.List<EmoticonItem> items = new System.Collections.Generic.List<EmoticonItem>();
		/// <summary>
		/// Selection is stored as (column, row) points rather than item references, so the points
		/// go stale whenever items shift; Remove clears the selection for that reason.
		/// </summary>
		private readonly System.Collections.Generic.List<Point> selectedItems = new System.Collections.Generic.List<Point>();
		private readonly EmoticonComparer comparer = new EmoticonComparer();
		/// <summary>
		/// The focused point that arrow keys move from; lastClick is the anchor for Shift ranges,
		/// and (-1, -1) means none.
		/// </summary>
		private Point selectedItem = new Point(-1, -1);
		private Point lastClick= new Point(-1, -1);
		private bool multiSelect = false;

		internal event EventHandler<EmoticonItemClickedEventArgs> ItemClick;
		internal event EventHandler<EmoticonItemClickedEventArgs> ItemDoubleClick;
		internal event EventHandler<EventArgs> SelectionChanged;

		internal EmoticonsGrid() {
			// Double buffering lets OnPaint clear and redraw the whole grid on each scroll without
			// flicker.
			DoubleBuffered = true;
			BorderStyle = BorderStyle.FixedSingle;
			vScrollBar = new System.Windows.Forms.VScrollBar();
			vScrollBar.Width = SystemInformation.VerticalScrollBarWidth;
			vScrollBar.Parent = this;
			vScrollBar.Visible = false;
			vScrollBar.SmallChange = 1;
			// Scrolling changes which rows are drawn, so any Value change repaints, but only while
			// the control is shown.
			vScrollBar.ValueChanged += (a, b) => { if (Visible) { Invalidate(); } };
			vScrollBar.Minimum = 0;
			vScrollBar.Dock = DockStyle.Right;
			Controls.Add(this.vScrollBar);

			BackColor = Options.ThemeColors.Window;
		}

		/// <summary>
		/// Are we allowed to select multiple items in this control?
		/// </summary>
		internal bool MultiSelect {
			set { multiSelect = value; }
		}

		/// <summary>
		/// A collection of EmoticonItems
		/// </summary>
		internal System.Collections.Generic.List<EmoticonItem> Items {
			get { return items; }
		}

		/// <summary>
		/// A list of currently selected EmoticonItems
		/// </summary>
		internal System.Collections.Generic.List<EmoticonItem> SelectedItems {
			get {
				var retVal = new System.Collections.Generic.List<EmoticonItem>();
				if (items.Count > 0) {
					for (int i = 0; i < selectedItems.Count; i++) {
						// Points past the end of the list (for example, the extra ones SelectAll
						// adds) are dropped by the range check.
						int index = RowToItem(selectedItems[i].Y) + selectedItems[i].X;
						if (index > -1 && index < items.Count) {
							retVal.Add(items[index]);
						}
					}
				}
				return retVal;
			}
		}

		/// <summary>
		/// The highlighted EmoticonItem in the list of EmoticonItems
		/// </summary>
		internal EmoticonItem SelectedItem {
			get {
				if ((selectedItem.Y > -1) && (selectedItem.X > -1)) {
					if (items.Count > 0) {
						int emoIndex = RowToItem(selectedItem.Y) + selectedItem.X;
						if ((emoIndex > -1) && (emoIndex < items.Count)) {
							return items[emoIndex];
						}
					}
				}
				return null;
			}
		}
		
		private int RowHeight {
			get { return rowHeight + BorderSize; }
		}

		private int RowAreaHeight {
			// Client height minus one row; dividing it by RowHeight gives the same visible-row
			// count RefreshLayout uses.
			get { return ClientSize.Height - RowHeight; }
		}

		private int RowCount {
			// Integer division counts only full rows: 7 items give 2, and the partial third row is
			// reached by the inclusive loop bounds in OnPaint and GetItemAt.
			get { return items.Count / 3; }
		}

		/// <summary>
		/// Remove an Emoticon from the EmoticonsGrid and update the grid
		/// </summary>
		/// <param name="EmoticonItem">EmoticonItem to be removed</param>
		internal void Remove(EmoticonItem emoticonItem) {
			if (items.Contains(emoticonItem)) {
				items.Remove(emoticonItem);
			}
			// Called even when the item was absent, so selection is always reset and the scroll
			// range recomputed.
			ClearSelection();
			RefreshLayout();
		}

		/// <summary>
		/// Remove multiple Emoticons from the EmoticonsGrid and update the grid
		/// </summary>
		/// <param name="EmoticonItems">EmoticonItem[] containing the items to remove</param>
		internal void Remove(EmoticonItem[] emoticonItems) {
			for (int i = 0; i < emoticonItems.Length; i++) {
				if (items.Contains(emoticonItems[i])) {
					items.Remove(emoticonItems[i]);
				}
			}
			ClearSelection();
			RefreshLayout();
		}

		internal void SelectAll() {
			var points = new System.Collections.Generic.List<Point>();
			// Builds Count + 1 points in the order (2,0), (0,0), (1,0), (2,1), (0,1)… so the last
			// point added becomes the focused item.
			for (int i = 0; i < items.Count + 1; i++) {
				int index = (i % ColumnCount);
				points.Add(new Point(index == 0 ? 2 : index - 1, i / 3));
			}
			// With scroll false, AddSelection raises no event and keeps the view in place, so
			// SelectionChanged is raised here instead.
			AddSelection(points, false, false);
			if (SelectionChanged != null) {
				SelectionChanged(this, EventArgs.Empty);
			}
		}

		internal void Sort() {
			// Sorts by text alone, case-insensitively, without the numeric ordering
			// EmoticonComparer applies.
			items.Sort((c1, c2) => string.Compare(c1.Text, c2.Text, StringComparison.OrdinalIgnoreCase));
		}

		internal void Clear() {
			// The scrollbar range is left as it was until RefreshLayout runs.
			items.Clear();
			ClearSelection();
		}

		/// <summary>
		/// Readjust the scrollbar to the current size of the control.
		/// </summary>
		internal void RefreshLayout() {
			// Example: a height of 200 gives (200 − 22) / 22 = 8 rows; 30 items give RowCount 10,
			// so the bar shows with LargeChange 9 and Maximum 10, letting Value reach 10 − 9 + 1 =
			// 2.
			var visibleItems = (ClientSize.Height - RowHeight) / RowHeight;
			if (visibleItems < 0) {
				visibleItems = 0;
			}
			var scrollVisible = visibleItems > 0 && RowCount > visibleItems;

			var largeChange = Math.Min(RowCount, visibleItems) + 1;
			vScrollBar.Visible = scrollVisible;
			vScrollBar.Maximum = RowCount;
			vScrollBar.LargeChange = largeChange < 0 ? 0 : largeChange;
			vScrollBar.Minimum = 0;
			this.Invalidate();
		}

		/// <summary>
		/// Simulate Mouse Wheel down
		/// </summary>
		internal void MouseScrollDown() {
			if (vScrollBar.Visible) {
				int iNewScrollValue;
				iNewScrollValue = vScrollBar.Value + 1;
				// Maximum − LargeChange + 1 is the highest Value a WinForms scrollbar reaches by
				// user scrolling, so the wheel stops where the thumb would.
				if (iNewScrollValue >= (vScrollBar.Maximum - vScrollBar.LargeChange + 1)) {
					iNewScrollValue = (vScrollBar.Maximum - vScrollBar.LargeChange + 1);
				}
				if (iNewScrollValue < vScrollBar.Minimum) { iNewScrollValue = vScrollBar.Minimum; }
				if (iNewScrollValue > vScrollBar.Maximum) { iNewScrollValue = RowCount; }
				vScrollBar.Value = iNewScrollValue;
			}
		}

		/// <summary>
		/// Simulate Mouse Wheel up
		/// </summary>
		internal void MouseScrollUp() {
			if (vScrollBar.Visible) {
				int iNewScrollValue;
				iNewScrollValue = vScrollBar.Value - 1;
				if (iNewScrollValue > RowCount) { iNewScrollValue = RowCount; }
				if (iNewScrollValue < vScrollBar.Minimum) { iNewScrollValue = vScrollBar.Minimum; }
				vScrollBar.Value = iNewScrollValue;
			}
		}
		
		internal void ScrollToEnd() {
			SetIndex(RowCount);
		}

		internal void AddItem(string text, Image image, string filename) {
			// The measured text width is stored so GetItemAt can limit each item's clickable area
			// to its icon plus text.
			var newEmoticon = new EmoticonItem(text, filename, TextRenderer.MeasureText(text, this.Font).Width, image);
			items.Add(newEmoticon);
		}
		
		internal void EnsureVisible(int index) {
			var vi = RowAreaHeight / RowHeight;
			// Scrolls only when the row lies outside the window [Value, Value + LargeChange − 1].
			// A row below the window is placed as its last row: Value 0, LargeChange 9, row 12
			// gives Value 0 + (12 − 9) + 1 = 4. A row above becomes the top.
			if (RowCount >= vi && (index < vScrollBar.Value || index > (vScrollBar.Value + vScrollBar.LargeChange - 1))) {
				if (index >= (vScrollBar.Value + vScrollBar.LargeChange)) {
					index = vScrollBar.Value + (index - (vScrollBar.Value + vScrollBar.LargeChange)) + 1;
				}
				vScrollBar.Value = Between(index, vScrollBar.Minimum, vScrollBar.Maximum);
			} else {
				Invalidate();
			}
		}

		private void SetIndex(int index) {
			if (index < 0) { index = 0; }
			// Clamps the requested row to 0 … RowCount − 1 before EnsureVisible; with RowCount 0
			// the index ends at −1, and Between later raises it to Minimum.
			if (index >= RowCount - 1) { index = RowCount - 1; }

			EnsureVisible(index);
		}

		private void PageDown() {
			var val = vScrollBar.Value;
			// Requests the row one page below the top. With Value 0 and LargeChange 9 that is row
			// 9, which EnsureVisible places last by setting Value to 1.
			SetIndex(val + vScrollBar.LargeChange);
		}

		private void PageUp() {
			var val = vScrollBar.Value;
			SetIndex(val - vScrollBar.LargeChange);
		}

		internal static int Between(int num, int min, int max) {
			// Clamps inclusively: values at or below min return min, and values at or above max
			// return max.
			if (num <= min) { return min; }
			return (num < max) ? num : max;
		}

		private Point GetItemAt(Point p) {
			// Walks the same visible item range OnPaint draws, using the same 2-pixel top offset
			// and 22-pixel row step, so hit boxes line up with the painted rows.
			var rowTop = 2;
			var start = vScrollBar.Value;
			if (start < 0) { start = 0; }
			var size = vScrollBar.LargeChange + 1;
			if (((start + vScrollBar.LargeChange)) > vScrollBar.Maximum) {
				size = vScrollBar.Maximum - vScrollBar.Value + 1;
			}
			size = start + size;
			if (size > RowCount) { size = RowCount; }
			start = RowToItem(start);
			size = RowToItem(size);
			// j is the item index of each row's first cell; the inner loop tests its three cells,
			// and reaching an index past the list ends the search with (-1, -1).
			for (int j = start; j < size + 1; j++) {
				var columnPosition = 2;
				for (int i = j; i < j + 3; i++) {
					if (i >= items.Count) {
						return new Point(-1, -1);
					}
					if (p.Y >= rowTop && p.Y <= (rowTop + rowHeight)) {
						// The hit area is the 16-pixel icon plus the measured text width, capped
						// at one column, so blank space to the right of a short label does not
						// count as a hit.
						var maxWidth = Math.Min(16 + items[i].Width, this.ClientSize.Width / 3);
						if (p.X >= columnPosition && p.X <= columnPosition + maxWidth) {
							// Returns the column within the row and the absolute row, not a row
							// relative to the scroll position.
							return new Point(i - j, ItemToRow(j));
						}
						columnPosition += (this.ClientSize.Width / 3);
					}
				}
				// Together with the loop's increment this advances j by 3, to the next row's first
				// item.
				j += 2;
				rowTop += 2;
				rowTop += rowHeight;
			}
			return new Point(-1, -1);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e) {
			base.OnMouseDoubleClick(e);
			var emo = GetItemAt(e.Location);
			int index = RowToItem(emo.Y) + emo.X;
			if (emo.X > -1 && emo.Y > -1 && ItemDoubleClick != null) {
				if (index > -1 && index < items.Count) {
					ItemDoubleClick(this, new EmoticonItemClickedEventArgs(items[index], emo.Y, emo.X, e.Location));
				}
			}
		}

		protected override void OnMouseClick(MouseEventArgs e) {
			base.OnMouseClick(e);
			var emo = GetItemAt(e.Location);
			int index = RowToItem(emo.Y) + emo.X;
			if (emo.X > -1 && emo.Y > -1 && ItemClick != null) {
				if (index > -1 && index < items.Count) {
					ItemClick(this, new EmoticonItemClickedEventArgs(items[index], emo.Y, emo.X, e.Location));
				}
			}
		}

		protected override void WndProc(ref System.Windows.Forms.Message m) {
			if (m.Msg == WM_MOUSEWHEEL) {
				// Casting through long keeps only the low 32 bits, the shift takes the high word,
				// and the short cast restores the sign: a high word of 0xFF88 gives −120.
				var delta = (short)(ushort)((uint)(long)m.WParam >> 16);
				OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta));
			} else {
				base.WndProc(ref m);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e) {
			// Only the Control key alone scrolls exactly one row per notch; only the sign of Delta
			// is used, never its size.
			if (Control.ModifierKeys == Keys.Control) {
				if (e.Delta > 0) {
					MouseScrollUp();
				} else if (e.Delta < 0) {
					MouseScrollDown();
				}
			} else {
				// −1 is what Windows reports when the wheel is set to scroll one screen at a time,
				// so a notch pages instead.
				if (SystemInformation.MouseWheelScrollLines == -1) {
					if (e.Delta > 0) {
						PageUp();
					} else if (e.Delta < 0) {
						PageDown();
					}
				} else {
					// Otherwise each notch repeats the one-row scroll as many times as the
					// system's lines-per-notch setting.
					for (int i = 0; i < SystemInformation.MouseWheelScrollLines; i++) {
						if (e.Delta > 0) {
							MouseScrollUp();
						} else if (e.Delta < 0) {
							MouseScrollDown();
						}
					}
				}
			}
		}

		private int RowToItem(int row) {
			return row * 3;
		}

		private int ItemToRow(int index) {
			return index / 3;
		}

		private void ClearSelection() {
			selectedItem = new Point(-1, -1);
			selectedItems.Clear();
			lastClick = new Point(-1, -1);
			this.Invalidate();
			if (SelectionChanged != null) {
				SelectionChanged(this, EventArgs.Empty);
			}
		}

		private void AddSelection(System.Collections.Generic.IList<Point> p, bool clear, bool scroll) {
			if (clear) {
				selectedItems.Clear();
			}
			for (int i = 0; i < p.Count; i++) {
				AddSelection(p[i], scroll);
			}
			// The event is tied to scroll, so callers that pass false must raise SelectionChanged
			// themselves.
			if (scroll && SelectionChanged != null) {
				SelectionChanged(this, EventArgs.Empty);
			}
		}

		private void AddSelection(Point p, bool scroll) {
			// Duplicates are ignored, but the point always becomes the focus, even if it was
			// already selected.
			if (!selectedItems.Contains(p)) {
				selectedItems.Add(p);
			}
			this.selectedItem = p;
			if (scroll) {
				EnsureVisible(selectedItem.Y);
			}
			this.Invalidate();
		}

		private void RemoveSelection(Point p) {
			if (selectedItems.Contains(p)) {
				selectedItems.Remove(p);
			}
			// Removing the last point moves focus to (0, 0) rather than to "none"; otherwise focus
			// falls back to the first remaining point if its own point was removed.
			if (selectedItems.Count == 0) {
				selectedItem = new Point(0, 0);
			} else {
				if (!selectedItems.Contains(selectedItem)) {
					selectedItem = selectedItems[0];
				}
			}
			this.Invalidate();
			if (SelectionChanged != null) {
				SelectionChanged(this, EventArgs.Empty);
			}
		}

		protected override bool IsInputKey(System.Windows.Forms.Keys keyData) {
			switch (keyData) {
				case Keys.Right:
				case Keys.Left:
				case Keys.Down:
				case Keys.Up:
					return true;
				// Shift+arrow is claimed too; since OnKeyDown switches on KeyCode, which drops
				// modifiers, it moves the single selection exactly as the plain arrow does.
				case Keys.Right | Keys.Shift:
				case Keys.Left | Keys.Shift:
				case Keys.Down | Keys.Shift:
				case Keys.Up | Keys.Shift:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			switch (e.KeyCode) {
				case Keys.A:
					// Requires Control alone; Ctrl+Shift+A falls through untouched.
					if (ModifierKeys == Keys.Control) {
						e.Handled = true;
						e.SuppressKeyPress = true;
						SelectAll();
					}
					break;
				case Keys.Delete:
					// Delete is consumed here and triggers no removal in this control.
					e.Handled = true;
					e.SuppressKeyPress = true;
					break;
				case Keys.Up:
					e.Handled = true;
					e.SuppressKeyPress = true;
					if (selectedItem.Y > 0) {
						AddSelection(new Point[] { new Point(selectedItem.X, selectedItem.Y - 1) }, true, true);
					}
					break;
				case Keys.Down:
					e.Handled = true;
					e.SuppressKeyPress = true;
					// Moves down only when an item exists at the same column of the next row, so a
					// short last row blocks it.
					if (RowToItem(selectedItem.Y + 1) + selectedItem.X < items.Count) {
						AddSelection(new Point[] { new Point(selectedItem.X, selectedItem.Y + 1) }, true, true);
					}
					break;
				case Keys.Left:
					e.Handled = true;
					e.SuppressKeyPress = true;
					if (selectedItem.X > 0) {
						AddSelection(new Point[] { new Point(selectedItem.X - 1, selectedItem.Y) }, true, true);
					} else if (selectedItem.Y > 0) {
						// From column 0, Left wraps to column 2 of the previous row.
						AddSelection(new Point[] { new Point(2, selectedItem.Y - 1) }, true, true);
					}
					break;
				case Keys.Right:
					e.Handled = true;
					e.SuppressKeyPress = true;
					if (selectedItem.X < 2) {
						AddSelection(new Point[] { new Point(selectedItem.X + 1, selectedItem.Y) }, true, true);
					} else if (RowToItem(selectedItem.Y + 1) < items.Count) {
						AddSelection(new Point[] { new Point(0, selectedItem.Y + 1) }, true, true);
					}
					break;
				case Keys.PageDown:
					e.Handled = true;
					e.SuppressKeyPress = true;
					PageDown();
					break;
				case Keys.PageUp:
					e.Handled = true;
					e.SuppressKeyPress = true;
					PageUp();
					break;
				case Keys.Home:
					e.Handled = true;
					e.SuppressKeyPress = true;
					SetIndex(0);
					break;
				case Keys.End:
					e.Handled = true;
					e.SuppressKeyPress = true;
					ScrollToEnd();
					break;
			}
			// The base call comes after the switch, so KeyDown subscribers still receive keys
			// already marked handled.
			base.OnKeyDown(e);
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			// The number of visible rows depends on height, so the scrollbar range is recomputed
			// on every resize.
			RefreshLayout();
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			var shift = ((Control.ModifierKeys & Keys.Shift) != 0);
			var ctrl = ((Control.ModifierKeys & Keys.Control) != 0);
			var p = GetItemAt(e.Location);
			if (p.X > -1 && p.Y > -1) {
				// Mouse-down leaves a multi-selection in place on a plain click; this release
				// collapses it to the clicked item and resets the Shift anchor. A release over
				// empty space clears everything, whichever button was used.
				if (!shift && !ctrl && e.Button != MouseButtons.Right) {
					lastClick = p;
					AddSelection(new Point[] { p }, true, true);
				}
			} else {
				//No Item selected, deselect all!
				ClearSelection();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			var p = GetItemAt(e.Location);
			if (p.X > -1 && p.Y > -1) {
				if (e.Button == MouseButtons.Right) {
					// Right-clicking an already-selected item keeps the whole selection, so a
					// following action can apply to all of it.
					if(!selectedItems.Contains(p))
						AddSelection(new Point[] { p }, true, true);
				} else if (e.Button == MouseButtons.Left) {
					var shift = ((Control.ModifierKeys & Keys.Shift) != 0);
					var ctrl = ((Control.ModifierKeys & Keys.Control) != 0);
					if ((shift || ctrl) && multiSelect) {
						if (ctrl) {
							if (selectedItems.Contains(p)) {
								// Ctrl+click toggles the item but never removes the last remaining
								// selection.
								if (selectedItems.Count > 1) {
									RemoveSelection(p);
								}
							} else {
								AddSelection(new Point[] { p }, false, true);
							}
						} else {
							// Selects in reading order from the anchor to the clicked point. The
							// anchor (1,2) and click (0,4) select row 2, columns 1–2, all of row
							// 3, and row 4, column 0. Without an anchor, Shift does nothing.
							if (lastClick.X > -1 && lastClick.Y > -1) {
								int sy = Math.Min(lastClick.Y, p.Y);
								int ey = Math.Max(lastClick.Y, p.Y);
								var selPoints = new System.Collections.Generic.List<Point>();
								for (int i = sy; i < ey + 1; i++) {
									//We have first row, last row, or a middle row
									if (i == sy) { //first row
										if (sy == ey) {
											for (int j = Math.Min(p.X, lastClick.X); j < Math.Max(p.X, lastClick.X) + 1; j++) {
												selPoints.Add(new Point(j, i));
											}
										} else if (p.Y == sy) {
											for (int j = p.X; j < 3; j++) {
												selPoints.Add(new Point(j, i));
											}
										} else {
											for (int j = lastClick.X; j < 3; j++) {
												selPoints.Add(new Point(j, i));
											}
										}
									} else if (i == ey) {
										if (p.Y == ey) {
											for (int j = 0; j < p.X + 1; j++) {
												selPoints.Add(new Point(j, i));
											}
										} else {
											for (int j = 0; j < lastClick.X + 1; j++) {
												selPoints.Add(new Point(j, i));
											}
										}
									} else {
										for (int j = 0; j < 3; j++) {
											selPoints.Add(new Point(j, i));
										}
									}
								}
								AddSelection(selPoints.ToArray(), true, true);
							}
						}
					} else {
						// With two or more selected, the plain click is left to OnMouseUp, which
						// collapses the selection on release.
						if(selectedItems.Count < 2) {
							lastClick = p;
							AddSelection(new Point[] { p }, true, true);
						}
					}
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			e.Graphics.Clear(this.BackColor);
			int top = BorderSize;
			var start = vScrollBar.Value;
			if (start < 0) { start = 0; }
			// Draws from the top visible row through one row past the window, capped at RowCount;
			// then converts both bounds from rows to item indices.
			var size = vScrollBar.LargeChange + 1;
			if (((start + vScrollBar.LargeChange)) > vScrollBar.Maximum) {
				size = vScrollBar.Maximum - vScrollBar.Value + 1;
			}
			size = start + size;
			if (size > RowCount) { size = RowCount; }
			start = RowToItem(start);
			size = RowToItem(size);
			//	- Handle missing emoticons -
			for (int row = start; row < size + 1; row++) {
				var left = BorderSize;
				for (int index = row; index < row + 3; index++) {
					// Reaching the end of the list inside a row stops that row; the extra step
					// pushes row beyond the range so no further rows are drawn.
					if (index >= items.Count) { //missing emoticon, tell the loop to quit.
						row += 2;
						break;
					}
					var item = items[index];
					var p = new Point(index - row, ItemToRow(row));
					// Each column is a third of the client width; text starts after the 16-pixel
					// icon and is cut with an ellipsis to fit.
					var maxWidth = ClientSize.Width / 3 - 2;
					var textRect = new Rectangle(left + 16, top, maxWidth - 16, RowHeight);
					if (selectedItems.Contains(p)) {
						var size2 = TextRenderer.MeasureText(item.Text, this.Font, textRect.Size, TextFormatFlags.EndEllipsis);
						using (var brush = new SolidBrush(Options.ThemeColors.Highlight)) {
							// The highlight covers the icon plus the ellipsized text width, not
							// the full column.
							e.Graphics.FillRectangle(brush, left, top, 16 + size2.Width, 17);
						}
						if (item.Image != null) {
							try {
								e.Graphics.DrawImage(item.Image, left, top, 16, 16);
							} catch (Exception ex) {
								Tools.SDebug("DrawEmoticon: " + ex.Message);
							}
						}
						TextRenderer.DrawText(e.Graphics, item.Text, this.Font, textRect, Options.ThemeColors.HighlightText, Options.ThemeColors.Highlight, TextFormatFlags.EndEllipsis);
					} else {
						if (item.Image != null) {
							try {
								e.Graphics.DrawImage(item.Image, left, top, 16, 16);
							} catch (Exception ex) {
								Tools.SDebug("DrawEmoticon: " + ex.Message);
							}
						}
						TextRenderer.DrawText(e.Graphics, item.Text, this.Font, textRect, Options.ThemeColors.ControlText, TextFormatFlags.EndEllipsis);
					}
					left += this.ClientSize.Width / 3;
				}
				row += 2;
				top += BorderSize;
				top += rowHeight;
			}
		}
	}

	/// <summary>
	/// A structure containing the emoticons text, its assoiciated image, 
	/// and the width of the text
	/// </summary>
	internal class EmoticonItem {
		internal Image Image;
		internal string Text;
		internal string Filename;
		internal int Width = 100;

		internal EmoticonItem(string text, string filename, int width, Image image) {
			Text = text;
			Filename = filename;
			Width = width;
			Image = image;
		}
	}

	/// <summary>
	/// A comparer class for emoticons to be sorted with basic sorting requests
	/// </summary>
	sealed class EmoticonComparer : System.Collections.IComparer {
		/// <summary>
		/// Arguments that are not EmoticonItem compare as empty text.
		/// </summary>
		public int Compare(object x, object y) {
			string x1 = string.Empty;
			string y1 = string.Empty;
			if (x is EmoticonItem) {
				x1 = ((EmoticonItem)x).Text;
			}
			if (y is EmoticonItem) {
				y1 = ((EmoticonItem)y).Text;
			}

			// Texts that Num.IsNumeric accepts sort after all other texts and are ordered by their
			// numeric value among themselves.
			if ((Num.IsNumeric(x1) == true) && (Num.IsNumeric(y1) == false)) { return 1; }
			if ((Num.IsNumeric(x1) == false) && (Num.IsNumeric(y1) == true)) { return -1; }
			if ((Num.IsNumeric(x1) == true) && (Num.IsNumeric(y1) == true)) {
				if (Num.ToDouble(x1, 0) == Num.ToDouble(y1, 0)) {
					return 0;
				} else if (Num.ToDouble(x1, 0) > Num.ToDouble(y1, 0)) {
					return 1;
				} else {
					return -1;
				}
			}
			if ((Num.IsNumeric(x1) == false) && (Num.IsNumeric(y1) == false)) {
				// Non-numeric texts compare ordinally, ignoring case.
				return String.Compare(x1, y1, StringComparison.OrdinalIgnoreCase);
			}

			int x2 = x1.Length;
			int y2 = y1.Length;

			return x2 - y2;
		}
	}

	/// <summary>
	/// A class containing arguments about an EmoticonItem that was clicked / double clicked
	/// </summary>
	internal sealed class EmoticonItemClickedEventArgs : EventArgs {
		private readonly EmoticonItem emoticonItem;
		private readonly int rowIndex;
		private readonly int columnIndex;
		private readonly Point location;

		/// <summary>
		/// Store data about the clicked EmoticonItem
		/// </summary>
		/// <param name="emoticonItem">The EmoticonItem object that was clicked</param>
		/// <param name="rowIndex">The row index that we clicked the item in</param>
		/// <param name="columnIndex">The column index that the item was clicked in</param>
		/// <param name="p">The cursor position when the item was clicked</param>
		internal EmoticonItemClickedEventArgs(EmoticonItem emoticonItem, int rowIndex, int columnIndex, Point p) {
			// The grid passes the hit point's Y as rowIndex and its X as columnIndex.
			this.emoticonItem = emoticonItem;
			this.rowIndex = rowIndex;
			this.columnIndex = columnIndex;
			this.location = p;
		}

		/// <summary>
		/// The EmoticonItem that was clicked
		/// </summary>
		internal EmoticonItem EmoticonItem {
			get { return emoticonItem; }
		}

		/// <summary>
		/// The row that the EmoticonItem was clicked on
		/// </summary>
		internal int RowIndex {
			get { return rowIndex; }
		}

		/// <summary>
		/// The column that the EmoticonItem was clicked on
		/// </summary>
		internal int ColumnIndex {
			get { return columnIndex; }
		}

		/// <summary>
		/// The point of the mouse-click
		/// </summary>
		internal Point Location {
			get { return location; }
		}
	}
}
