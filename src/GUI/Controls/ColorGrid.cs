/*
 * An owner-drawn, scrollable grid of coloured text cells, stored as a list of rows. AddItem builds
 * the rows and RefreshLayout sizes and shows the two scroll bars from the row count and column
 * widths. OnPaint and GetItemAt walk the same visible-row window with the same column widths, so a
 * hit test matches what was drawn. The selection (selectedRow, selectedColumn) changes on mouse
 * down and arrow keys, and a click on a cell raises CellClick. After adding items or calling
 * Clear, call RefreshLayout so the scroll ranges match the rows; OnResize also calls it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Controls {

    internal class ColorGrid : UserControl {
        /// <summary>
        /// Raised from OnMouseClick only when GetItemAt finds a cell under the pointer. The args
        /// carry the item, its row and column, and the mouse location.
        /// </summary>
        internal event EventHandler<ColorGridItemClickedEventArgs> CellClick;

        /// <summary>
        /// Each inner list is one row. Normal rows take up to four cells, while a span row always
        /// holds four span cells and only the first of them has text.
        /// </summary>
        private readonly List<List<ColorGridItem>> rows = new List<List<ColorGridItem>>();
        /// <summary>
        /// Height of one text line. RowHeight adds the 2px gap that OnPaint and GetItemAt leave
        /// between rows.
        /// </summary>
        private int rowHeight = 15;
        /// <summary>
        /// Drawn widths of columns 0 and 2. AddText widens them to the widest measured text, and
        /// Clear resets them to 20. Columns 1 and 3 are always 100px.
        /// </summary>
        private int leftWidth = 20;
        private int rightWidth = 20;
        private const int BorderSize = 2;
        private readonly VScrollBar vScrollBar;
        private readonly HScrollBar hScrollBar;
        private int selectedRow;
        private int selectedColumn;
        /// <summary>
        /// Items added since the current row began. When AddItem's increment brings it to 4, a new
        /// row is opened.
        /// </summary>
        private int countRow;

        internal ColorGrid() {
            DoubleBuffered = true;
            // Setup a vertical scrollbar
            vScrollBar = new VScrollBar();
            vScrollBar.Width = SystemInformation.VerticalScrollBarWidth;
            vScrollBar.Parent = this;
            vScrollBar.Visible = false;
            vScrollBar.SmallChange = 1;
            // Scrolling only changes the offsets OnPaint reads, so a repaint is all that is
            // needed.
            vScrollBar.ValueChanged += delegate { Invalidate(); };
            vScrollBar.Minimum = 0;
            vScrollBar.Dock = DockStyle.Right;
            vScrollBar.VisibleChanged += delegate { };
            // Setup horizontal scrollbars
            hScrollBar = new HScrollBar();
            hScrollBar.Height = SystemInformation.HorizontalScrollBarHeight;
            hScrollBar.Parent = this;
            hScrollBar.Visible = false;
            hScrollBar.SmallChange = 1;
            hScrollBar.ValueChanged += delegate { Invalidate(); };
            hScrollBar.Minimum = 0;
            hScrollBar.Dock = DockStyle.Bottom;

            Controls.Add(vScrollBar);
            Controls.Add(hScrollBar);
            BackColor = ThemeColors.Window;

            // The height of "W" in the control's Font at construction, plus 1, sets the line
            // height used for every row.
            rowHeight = TextRenderer.MeasureText("W", Font).Height + 1;
        }

        internal int SelectedRow { get { return selectedRow; } }
        internal int SelectedColumn { get { return selectedColumn; } }

        internal ColorGridItem SelectedItem {
            get {
                // Yields null whenever the selection lies outside the stored cells. Examples are
                // column 3 on a row holding two cells, or any selection after Clear empties rows.
                if (selectedRow > -1 && selectedColumn > -1 && rows.Count > 0 && selectedRow < rows.Count &&
                    rows[selectedRow].Count > 0 && selectedColumn < rows[selectedRow].Count) {
                    return rows[selectedRow][selectedColumn];
                }
                return null;
            }
        }

        private int RowHeight { get { return rowHeight + 2; } }

        private int HScrollbarValue {
            get {
                // A hidden bar may keep an old Value, so it reads as 0 so that drawing is not
                // shifted.
                if (!hScrollBar.Visible) {
                    return 0;
                }
                return hScrollBar.Value;
            }
        }


        private int RowAreaHeight {
            get {
                return (ClientSize.Height - HScrollbarValue) - RowHeight;
            }
        }


        /// <summary>
        /// Clear all items from the colorgrid
        /// </summary>
        internal void Clear() {
            // Nothing is repainted and the scroll bars keep their old ranges until RefreshLayout
            // is called.
            rows.Clear();

            selectedColumn = 0;
            selectedRow = 0;

            leftWidth = 20;
            rightWidth = 20;

            countRow = 0;
        }

        /// <summary>
        /// Refresh the colorgrid after explorer item changes.
        /// </summary>
        internal void RefreshLayout() {
            // The 200 is the two fixed 100px columns; the 8 is the 2px gap drawn before each of
            // the four cells.
            var allItemsWidth = (leftWidth + rightWidth + 200 + 8);
            var allItemsHeight = ClientSize.Height - RowHeight;
            var nVisibleItems = allItemsHeight / RowHeight;
            // The second count assumes the horizontal bar takes room at the bottom.
            var nVisibleItems2 = (allItemsHeight - hScrollBar.Height) / RowHeight;

            if (nVisibleItems < 0)
                nVisibleItems = 0;

            if (nVisibleItems2 < 0)
                nVisibleItems2 = 0;

            var canvasWidth = ClientSize.Width;
            if (canvasWidth < 0)
                canvasWidth = 0;

            // X1 and X2 are true when the rows overflow vertically, without and with a horizontal
            // bar. Y1 and Y2 are true when the content overflows horizontally, without and with a
            // vertical bar.
            var visiblePartX1 = (nVisibleItems > 0) && (rows.Count > nVisibleItems);
            var visiblePartX2 = (nVisibleItems2 > 0) && (rows.Count > nVisibleItems2);

            var visiblePartY1 = allItemsWidth > canvasWidth;
            var visiblePartY2 = allItemsWidth > (canvasWidth - vScrollBar.Width);

            int nItemsPage = Math.Min(rows.Count, nVisibleItems) + 1;

            // Both bars are shown when an overflow in one direction, together with the space the
            // other bar takes, forces the second bar. For example, 30 rows overflowing vertically
            // plus content that is wider only once the vertical bar is shown (Y2) gives both bars.
            // The page then counts the rows that fit above the horizontal bar.
            if ((visiblePartX1 && visiblePartY1) || (visiblePartX1 && visiblePartY2) || (visiblePartY1 && visiblePartX2)) {
                vScrollBar.Visible = true;
                nItemsPage = Math.Min(rows.Count, nVisibleItems2) + 1;
                hScrollBar.Visible = true;
            } else {
                if (visiblePartX1) {
                    vScrollBar.Visible = true;
                    hScrollBar.Visible = false;
                } else if (visiblePartY1) {
                    vScrollBar.Visible = false;
                    hScrollBar.Visible = true;
                } else {
                    vScrollBar.Visible = false;
                    hScrollBar.Visible = false;
                }
            }

            // The width range includes the vertical bar when it is shown. LargeChange is the
            // client width, so one page is one view.
            hScrollBar.Maximum = allItemsWidth + (vScrollBar.Visible ? vScrollBar.Width : 0);
            hScrollBar.LargeChange = canvasWidth < 0 ? 0 : canvasWidth;
            hScrollBar.Minimum = 0;

            // The vertical bar counts rows. LargeChange is one more than the number of rows that
            // fit, and that is the window OnPaint draws.
            vScrollBar.Maximum = rows.Count;
            vScrollBar.LargeChange = nItemsPage < 0 ? 0 : nItemsPage;
            vScrollBar.Minimum = 0;

            Invalidate();
        }

        internal void MouseScrollDown() {
            if (!vScrollBar.Visible) {
                return;
            }

            int value = vScrollBar.Value + 1;
            // A scroll bar's highest reachable Value is Maximum - LargeChange + 1. With 30 rows
            // and LargeChange 11, scrolling down stops at 20.
            int maxValue = vScrollBar.Maximum - vScrollBar.LargeChange + 1;
            if (value >= maxValue) {
                value = maxValue;
            }
            if (value < vScrollBar.Minimum) {
                value = vScrollBar.Minimum;
            }
            if (value > vScrollBar.Maximum) {
                value = rows.Count;
            }

            vScrollBar.Value = value;
        }

        internal void MouseScrollUp() {
            if (!vScrollBar.Visible) {
                return;
            }

            int value = vScrollBar.Value - 1;
            if (value > rows.Count) {
                value = rows.Count;
            }
            if (value < vScrollBar.Minimum) {
                value = vScrollBar.Minimum;
            }
            vScrollBar.Value = value;
        }

        internal void ScrollToEnd() {
            SetIndex(rows.Count);
        }

        /// <summary>
        /// A span adds a full-width heading row. Otherwise the item is appended to the last row,
        /// and a new row opens every fourth item. The first call after Clear must be a span,
        /// because a normal item indexes rows[rows.Count - 1] and rows is empty.
        /// </summary>
        internal void AddItem(string text, Color foreColor, Color backColor, bool span) {
            countRow++;
            if (span) {
                // Setting 3 makes the next normal item's increment reach 4 and open a fresh row.
                // Four normal items then fill that row as columns 0 to 3.
                countRow = 3;
                rows.Add(new List<ColorGridItem>());
                var item = new ColorGridItem {
                    Color = foreColor,
                    BackColor = backColor,
                    Text = AddText(text, 0),
                    Span = true
                };
                rows[rows.Count - 1].Add(item);

                item = new ColorGridItem {
                    Color = foreColor,
                    BackColor = backColor,
                    Span = true
                };
                rows[rows.Count - 1].Add(item);
                item = new ColorGridItem {
                    Color = foreColor,
                    BackColor = backColor,
                    Span = true
                };
                rows[rows.Count - 1].Add(item);
                item = new ColorGridItem {
                    Color = foreColor,
                    BackColor = backColor,
                    Span = true
                };
                rows[rows.Count - 1].Add(item);
            } else {
                if (countRow == 4) {
                    countRow = 0;
                    rows.Add(new List<ColorGridItem>());
                }

                var item = new ColorGridItem {
                    Color = foreColor,
                    BackColor = backColor,
                    Text = AddText(text, rows[rows.Count - 1].Count),
                    Span = false
                };
                rows[rows.Count - 1].Add(item);
            }
        }

        /// <summary>
        /// If the row is already inside the window, or every row fits, only a repaint happens.
        /// Otherwise the window scrolls just far enough to include the row.
        /// </summary>
        internal void EnsureVisible(int index) {
            var nVisibleItems = RowAreaHeight / RowHeight;
            if ((rows.Count < nVisibleItems) ||
                (index >= vScrollBar.Value && index <= (vScrollBar.Value + vScrollBar.LargeChange) - 1)) {
                Invalidate();
                return;
            }
            if (index >= vScrollBar.Value + vScrollBar.LargeChange) {
                // A row below the window becomes its last row. For example, Value 10, LargeChange
                // 5 and index 17 give 10 + (17 - 15) + 1 = 13, which shows rows 13 to 17. A row
                // above the window becomes the new top.
                index = vScrollBar.Value + ((index - (vScrollBar.Value + vScrollBar.LargeChange)) + 1);
            }
            vScrollBar.Value = Num.Between(index, vScrollBar.Minimum, vScrollBar.Maximum);
        }

        /// <summary>
        /// Measures the text and widens column 0 or 2 when it is wider. Positions 1 and 3 keep
        /// their fixed width, and the text is returned unchanged.
        /// </summary>
        private string AddText(string text, int pos) {
            int width = TextRenderer.MeasureText(text, Font, new Size(1000, 1000)).Width;
            if (pos == 0 && width > leftWidth) {
                leftWidth = width;
            } else if (pos == 2 && width > rightWidth) {
                rightWidth = width;
            }
            return text;
        }

        private void SetIndex(int index) {
            if (index < 0) {
                index = 0;
            }
            // Clamps the index to the last row; the lower bound was applied just above.
            if (index >= rows.Count - 1) {
                index = rows.Count - 1;
            }

            EnsureVisible(index);
        }

        private void PageDown() {
            int index = vScrollBar.Value;
            // Moves by one page from the current top row, not from the selection.
            SetIndex(index + vScrollBar.LargeChange);
        }

        private void PageUp() {
            int index = vScrollBar.Value;
            SetIndex(index - vScrollBar.LargeChange );
        }

        /// <summary>
        /// Returns (column, row) of the cell under p, or (-1, -1) when p is over a gap, past the
        /// last cell, or outside the visible rows. It mirrors OnPaint's layout: x starts at the
        /// horizontal scroll offset, y starts at BorderSize, and each row is rowHeight tall plus a
        /// 2px gap.
        /// </summary>
        private Point GetItemAt(Point p) {
            int x = -HScrollbarValue;
            int y = BorderSize;

            int firstItem = vScrollBar.Value;
            if (firstItem < 0) {
                firstItem = 0;
            }
            // Normally one row more than the page. Near the end the window shrinks to the rows
            // left before Maximum, and lastItem never passes rows.Count.
            int visibleParts = vScrollBar.LargeChange + 1;
            if (firstItem + vScrollBar.LargeChange > vScrollBar.Maximum) {
                visibleParts = vScrollBar.Maximum - vScrollBar.Value + 1;
            }

            int lastItem = firstItem + visibleParts;
            if (lastItem > rows.Count) {
                lastItem = rows.Count;
            }
            for (int i = firstItem; i < lastItem; ++i) {
                if (p.Y >= y && p.Y <= (y + rowHeight)) {
                    List<ColorGridItem> items = rows[i];
                    for (int j = 0; j < items.Count; ++j) {
                        // The 2px gap before each cell is not part of any cell, so a click there
                        // matches nothing.
                        x += 2;
                        int width = 100;
                        if (j == 0) {
                            width = leftWidth;
                        } else if (j == 2) {
                            width = rightWidth;
                        }
                        if (p.X >= x && p.X <= (x + width)) {
                            return new Point(j, i);
                        }
                        x += width;
                    }
                }
                x = -HScrollbarValue;
                y += 2;
                y += rowHeight;
            }

            return new Point(-1, -1);
        }

        protected override void OnMouseClick(MouseEventArgs e) {
            base.OnMouseClick(e);

            Point p = GetItemAt(e.Location);
            if (p.X > -1 && p.Y > -1 && CellClick != null) {
                CellClick(this, new ColorGridItemClickedEventArgs(rows[p.Y][p.X], p.Y, p.X, e.Location));
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            base.OnMouseWheel(e);

            // Holding Control alone moves one row per wheel event.
            if (ModifierKeys == Keys.Control) {
                if (e.Delta > 0) {
                    MouseScrollUp();
                    return;
                }
                if (e.Delta < 0) {
                    MouseScrollDown();
                    return;
                }
                return;
            }

            // A system setting of -1 means the wheel scrolls a page at a time. Otherwise the wheel
            // scrolls one row per configured line.
            if (SystemInformation.MouseWheelScrollLines == -1) {
                if (e.Delta > 0) {
                    PageUp();
                } else if (e.Delta < 0) {
                    PageDown();
                }
            } else {
                for (int i = 0; i < SystemInformation.MouseWheelScrollLines; i++) {
                    if (e.Delta > 0) {
                        MouseScrollUp();
                    } else if (e.Delta < 0) {
                        MouseScrollDown();
                    }
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            Point p = GetItemAt(e.Location);
            if (p.X > -1 && p.Y > -1) {
                selectedColumn = p.X;
                selectedRow = p.Y;
                Invalidate();
            }
        }

        /// <summary>
        /// Arrow keys, with or without Shift, are claimed so that they reach OnKeyDown instead of
        /// moving focus to another control.
        /// </summary>
        protected override bool IsInputKey(Keys keyData) {
            switch (keyData) {
                case Keys.Left:
                case Keys.Down:
                case Keys.Up:
                case Keys.Right:
                case Keys.Shift | Keys.Left:
                case Keys.Shift | Keys.Down:
                case Keys.Shift | Keys.Up:
                case Keys.Shift | Keys.Right:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    if (selectedRow > 0) {
                        selectedRow--;
                        EnsureVisible(selectedRow);
                        Invalidate();
                    }
                    break;
                case Keys.Down:
                    if (selectedRow < rows.Count - 1) {
                        selectedRow++;
                        EnsureVisible(selectedRow);
                        Invalidate();
                    }
                    break;
                case Keys.Left:
                    if (selectedColumn > 0) {
                        selectedColumn--;
                        Invalidate();
                    }
                    break;
                case Keys.Right:
                    // Columns stop at 3, the last of four cells, whatever the current row holds.
                    // SelectedItem returns null for a column the row lacks.
                    if (selectedColumn < 3) {
                        selectedColumn++;
                        Invalidate();
                    }
                    break;
                case Keys.PageDown:
                    // Paging, Home and End scroll the view but leave the selection where it is.
                    PageDown();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;
                case Keys.PageUp:
                    PageUp();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;
                case Keys.Home:
                    SetIndex(0);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;
                case Keys.End:
                    ScrollToEnd();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;
            }
            base.OnKeyDown(e);
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            RefreshLayout();
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            string searchText = string.Empty;
            // Search text typed on the options form, when that form exists, marks matching cells.
            if (Options.Options.MainForm != null && Options.Options.MainForm.OptionsForm != null) {
                searchText = Options.Options.MainForm.OptionsForm.SearchText;
            }

            var x = -HScrollbarValue;
            var y = BorderSize;

            int firstItem = vScrollBar.Value;
            if (firstItem < 0) {
                firstItem = 0;
            }
            int visibleParts = vScrollBar.LargeChange + 1;
            if (firstItem + vScrollBar.LargeChange > vScrollBar.Maximum) {
                visibleParts = vScrollBar.Maximum - vScrollBar.Value + 1;
            }

            int lastItem = firstItem + visibleParts;
            if (lastItem > rows.Count) {
                lastItem = rows.Count;
            }
            for (int i = firstItem; i < lastItem; ++i) {
                List<ColorGridItem> items = rows[i];
                for (int j = 0; j < items.Count; ++j) {
                    x += 2;
                    int width = 100;
                    if (j == 0) {
                        width = leftWidth;
                    } else if (j == 2) {
                        width = rightWidth;
                    }
                    ColorGridItem item = items[j];
                    // Color.Empty falls back to the control's own back and fore colours.
                    Color backColor = item.BackColor == Color.Empty ? BackColor : item.BackColor;
                    Color color = item.Color == Color.Empty ? ForeColor : item.Color;
                    if (item.Span) {
                        // Only the first cell of a span row paints. It fills the whole row width
                        // (200 + both text columns + 6) and draws bold text. The other span cells
                        // draw nothing but still advance x.
                        if (j == 0) {
                            using (var brush = new SolidBrush(backColor))
                            using (var boldFont = new Font(Font.Name, Font.Size, FontStyle.Bold)) {
                                e.Graphics.FillRectangle(brush, x, y, 200 + leftWidth + rightWidth + 6, rowHeight);
                                TextRenderer.DrawText(e.Graphics, item.Text, boldFont, new Point(x, y), color);
                            }
                        }                        
                    } else {
                        using (var brush = new SolidBrush(backColor)) {
                            // The fill uses the item's Width, 100 by default, while the outline
                            // and the advance use the column width.
                            e.Graphics.FillRectangle(brush, x, y, item.Width, rowHeight);
                        }
                        TextRenderer.DrawText(e.Graphics, item.Text, Font, new Point(x, y), color);
                    }
                    // The selected cell gets a dashed outline. Otherwise, a text column (0 or 2)
                    // whose text contains the search text, ignoring case, is outlined in the alert
                    // colour.
                    if (i == selectedRow && j == selectedColumn) {
                        using (var focusPen = new Pen(Messages.InvertColor(backColor, backColor), 1)) {
                            focusPen.DashStyle = DashStyle.Dash;
                            e.Graphics.DrawRectangle(focusPen, new Rectangle(x, y, width, rowHeight));
                        }
                    } else if (j == 0 || j == 2) {
                        if (!string.IsNullOrEmpty(searchText) && !string.IsNullOrEmpty(item.Text) && item.Text.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) > -1) {
                            using (var favoritePen = new Pen(ThemeColors.AlertColor, 1)) {
                                e.Graphics.DrawRectangle(favoritePen, new Rectangle(x, y, width, rowHeight));
                            }
                        }
                    }
                    x += width;
                }
                x = -HScrollbarValue;
                y += 2; // border
                y += rowHeight;
            }
        }
    }

    /// <summary>
    /// One cell's colours, text and span flag. Width sets the fill width of a non-span cell.
    /// </summary>
    internal class ColorGridItem {
        internal Color BackColor;
        internal Color Color;
        internal string Text;
        internal bool Span;
        internal int Width = 100;

        public ColorGridItem() {
        }
    }

    /// <summary>
    /// Immutable data for CellClick: the clicked item, its row and column, and the mouse position.
    /// </summary>
    internal sealed class ColorGridItemClickedEventArgs : EventArgs {
        private readonly ColorGridItem colorGridItem;
        private readonly int rowIndex;
        private readonly int columnIndex;
        private readonly Point location;

        internal ColorGridItemClickedEventArgs(ColorGridItem colorGridItem, int rowIndex, int columnIndex, Point p) {
            this.colorGridItem = colorGridItem;
            this.rowIndex = rowIndex;
            this.columnIndex = columnIndex;
            location = p;
        }

        internal ColorGridItem ColorGridItem { get { return colorGridItem; } }
        internal int RowIndex { get { return rowIndex; } }
        internal int ColumnIndex { get { return columnIndex; } }
        internal Point Location { get { return location; } }
    }
}
