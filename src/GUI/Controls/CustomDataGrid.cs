/*
 * Renders a scrollable, sortable, multi-column grid by hand. Rows live in two lists: nonSortedRows
 * keeps insertion order and rows keeps the order set by SortDataGrid, and every index used for
 * painting, hit-testing, selection and scrolling refers to the sorted rows list. Adding, removing,
 * resizing and font changes go through RefreshLayout, which sizes auto-expanding columns in
 * UpdateColumnBounds and then sets both scroll bars' visibility and ranges; OnPaint reads
 * vScrollBar.Value and LargeChange to choose which rows to draw into BufferedGraphics. Selection
 * is held as selectedRows plus a focused selectedRow and a range anchor lastClick, and mouse,
 * keys, type-ahead and search change it mostly through AddSelection, RemoveSelection and SetIndex.
 * Cells in columns flagged Tags are measured and drawn by walking formatting codes that switch
 * bold, italic, underline, strikeout, reverse video and indexed or hex colors.
 */
using ZensaLix.GUI.Accessibility;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    using Environment = System.Environment;
    using Num = Utils.Num;
    using Strings = Utils.Strings;

    /// <summary>
    /// Relies on the base class's BufferedGraphics, LineHeight, FontStyle, MeasureString and
    /// DrawText for all measuring and drawing; the layout code assumes a 2-pixel border around the
    /// header and rows, and a row area that starts 4 pixels below the header line.
    /// </summary>
    internal class CustomDataGrid : DrawTextControl
    {
        private const int LeftBorder = 2;
        private const int TopBorder = 2;
        private const int CutOffWidth = 5;

        /// <summary>
        /// Rows in display order, kept sorted by sortDataGrid on insert (AddRow) and fully
        /// re-sorted by Sort. Indexes from GetRowIndexByPoint, SetIndex, EnsureVisible and
        /// CustomRow.Index all refer to this list, so any change to it shifts them.
        /// </summary>
        private readonly List<CustomRow> rows = new List<CustomRow>();
        /// <summary>
        /// The same rows in the order they were added; RemoveOldestRow takes its first entry. Both
        /// lists are updated together by AddRow, RemoveRow and ClearRows, and must stay holding the
        /// same rows.
        /// </summary>
        private readonly List<CustomRow> nonSortedRows = new List<CustomRow>();
        /// <summary>
        /// Column definitions; a row's cell at position i belongs to columns[i], and AddRow,
        /// CreateFont and OnPaint index columns[b] for every cell, so a row must not have more
        /// cells than there are columns.
        /// </summary>
        private readonly List<CustomColumn> columns = new List<CustomColumn>();
        private readonly VScrollBar vScrollBar;
        private readonly HScrollBar hScrollBar;
        /// <summary>
        /// Comparer holding the sort column index, direction and numeric flag; used for full sorts
        /// in Sort and for the ordered insert in AddRow, so both paths agree on the order.
        /// </summary>
        private readonly SortDataGrid sortDataGrid = new SortDataGrid();
        /// <summary>
        /// Fires every 50 ms while a drag-select holds the pointer on the top or bottom row strip,
        /// extending the selection one row per tick; stopped on mouse up, on mouse leave, and when
        /// the pointer moves back into the middle.
        /// </summary>
        private readonly System.Windows.Forms.Timer scrollTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Created on the first ToggleSearchBox call and added to the grid's Parent, not to the
        /// grid itself.
        /// </summary>
        private DockSearchBox searchBox;
        /// <summary>
        /// The focused row: arrow keys, paging and Space start from it. It is usually the last row
        /// added to the selection, but MouseSelect and SetIndex set it explicitly afterwards.
        /// </summary>
        private CustomRow selectedRow;
        /// <summary>
        /// Anchor for Shift range selection; set by every row press and by non-Shift SetIndex
        /// calls.
        /// </summary>
        private CustomRow lastClick;
        /// <summary>
        /// Palettes for indexed color codes used by GetColor; colors is built against this
        /// control's BackColor and orgColors against Color.Empty, both by UpdateColors.
        /// </summary>
        private List<Color> colors = new List<Color>();
        private List<Color> orgColors = new List<Color>();
        private List<CustomRow> selectedRows = new List<CustomRow>();
        /// <summary>
        /// Rows gathered by Ctrl-clicks and kept when the mouse is released with Ctrl held;
        /// MouseSelect adds them to every drag range so a drag doesn't drop earlier Ctrl picks.
        /// </summary>
        private readonly List<CustomRow> ctrlSelectedRows = new List<CustomRow>();
        /// <summary>
        /// Environment.TickCount of the last type-ahead key; a gap over 800 ms restarts the typed
        /// prefix in OnKeyPress.
        /// </summary>
        private int lastTick;
        /// <summary>
        /// Column drag-resize state: resizeColumn is the columns index being resized and resizeX
        /// the pointer X last applied, so each mouse move adds only the delta since the previous
        /// one.
        /// </summary>
        private bool isResizingColumn;
        private int resizeColumn;
        private int resizeX;
        private bool multiSelect;
        /// <summary>
        /// Index into columns of the column whose text type-ahead matches against; 0 until
        /// ColumnMatch is set.
        /// </summary>
        private int columnMatch;
        private int lastSize;
        private int lastPadding;
        private bool allowDelete;
        private int selectedColumn;
        private bool useColors;
        /// <summary>
        /// Set by a non-right press on a row and cleared on mouse up; only while it is set does
        /// OnMouseMove drag-select and start the auto-scroll timer.
        /// </summary>
        private bool mousedown;
        /// <summary>
        /// Search settings from the last SearchForward or SearchBackward call, cleared by
        /// ResetSearch(true); metaRegexExt and wildcardRegex hold the compiled pattern for the
        /// active mode, and at most one of them is non-null.
        /// </summary>
        private bool highlightAllMatches;
        private bool exactMatch;
        private bool regexMatch;
        private bool wildcardMatch;
        private bool selectAllMatches;
        private MetaRegexExt metaRegexExt;
        private Regex wildcardRegex;
        private bool scrollTimerUp;
        private bool selectFirstRaw = true;
        /// <summary>
        /// Type-ahead state: rowMatch is the typed prefix, lastnickchar the previous key, lastRow
        /// the match-column text of the row last jumped to, and lastCheck the prefix that jump
        /// used.
        /// </summary>
        private string rowMatch = String.Empty;
        private string lastnickchar = String.Empty;
        private string lastRow = String.Empty;
        private string lastCheck = String.Empty;
        private bool verticalScrollVisible = true;
        private bool horizontalScrollVisible = true;
        private Color borderColor = ThemeColors.ControlDark;
        private Color columnBackColor = ThemeColors.Control;
        private Color columnForeColor = ThemeColors.ControlText;
        private Color selectedBackColor = ThemeColors.Highlight;
        private Color selectedForeColor = ThemeColors.HighlightText;
        /// <summary>
        /// True when the last row is in view; recomputed on every vertical scroll change.
        /// </summary>
        private bool isBottom = true;
        /// <summary>
        /// Location of the latest mouse press; the context menu's Opening is forwarded to MenuPopup
        /// only when this lies below the header.
        /// </summary>
        private Point lastClickPos = Point.Empty;
        /// <summary>
        /// Row index of the previous search hit, or -1 when no step search is under way; the search
        /// loops skip rows on the near side of it so repeated calls step through matches one at a
        /// time.
        /// </summary>
        private int lastSearchLine = -1;
        private string lastSearchText = String.Empty;

        public new Font Font
        {
            get => base.Font;
            set
            {
                base.Font = value;
                // The base font is rebuilt from a "name,size,style" string with the style as its
                // integer value, and CreateFont then remeasures every cell and relayouts, because
                // cell widths are cached in CustomRowCell.Width.
                CreateFont(base.Font.Name + "," + base.Font.Size.ToString() + "," + ((int)base.Font.Style).ToString());
            }
        }

        /// <summary>
        /// True when the search box or any control nested in it has focus, found through GetFocus's
        /// recursive walk; false before the box exists.
        /// </summary>
        internal bool SearchBoxFocused => searchBox != null && GetFocus(searchBox) != null;
        internal DockSearchBox SearchBox => searchBox;
        /// <summary>
        /// Cell of the focused row in the column picked by the last mouse press; null when no row
        /// is focused or the column index is outside the columns list.
        /// </summary>
        internal CustomRowCell CurrentCell => selectedRow != null && selectedColumn > -1 && selectedColumn < Columns.Count && Columns.Count > 0 ? selectedRow.Cells[selectedColumn] : null;

        internal bool VerticalScrollVisible
        {
            get => verticalScrollVisible;
            set
            {
                // RefreshLayout reads this flag when it decides whether to show the bar, so a
                // relayout is only needed when the value actually changes.
                if (value == verticalScrollVisible) return;
                verticalScrollVisible = value;
                RefreshLayout(true);
            }
        }

        internal bool HorizontalScrollVisible
        {
            get => horizontalScrollVisible;
            set
            {
                if (value == horizontalScrollVisible) return;
                horizontalScrollVisible = value;
                RefreshLayout(true);
            }
        }

        internal bool IsBottom => isBottom;

        internal Color BorderColor 
        { 
            get => borderColor; 
            set => borderColor = value; 
        }

        internal Color ColumnBackColor 
        { 
            get => columnBackColor; 
            set => columnBackColor = value; 
        }

        internal Color ColumnForeColor 
        { 
            get => columnForeColor; 
            set => columnForeColor = value; 
        }

        internal Color SelectedBackColor 
        { 
            get => selectedBackColor; 
            set => selectedBackColor = value; 
        }

        internal Color SelectedForeColor 
        { 
            get => selectedForeColor; 
            set => selectedForeColor = value; 
        }

        /// <summary>
        /// Exposed live: callers get the internal list, so changes made through it bypass
        /// SelectionChanged.
        /// </summary>
        internal int SelectedColumn => selectedColumn;
        internal List<CustomRow> SelectedRows => selectedRows;
        /// <summary>
        /// Setting replaces the whole selection with one row. SelectionChanged is raised once, from
        /// ClearSelection, before the new row is added; a null value leaves nothing selected.
        /// </summary>
        internal CustomRow SelectedRow
        {
            get => selectedRow;
            set
            {
                ClearSelection();
                AddSelection(value);
            }
        }

        internal CustomColumn ColumnMatch
        {
            // Looked up by index, so this returns the column at columnMatch, which is 0 until a
            // setter call finds a name.
            get => columns[columnMatch];
            set
            {
                // Finds the column by name through Strings.Compare; a name with no matching column
                // leaves columnMatch unchanged.
                for (var a = 0; a < columns.Count; a++)
                {
                    if (!Strings.Compare(columns[a].Name, value.Name, true)) continue;
                    columnMatch = a;
                    return;
                }
            }
        }

        internal bool MultiSelect 
        { 
            get => multiSelect; 
            set => multiSelect = value; 
        }

        internal bool SelectFirstRaw
        {
            get => selectFirstRaw;
            set => selectFirstRaw = value;
        }

        internal bool AllowDelete
        {
            get => allowDelete;
            set => allowDelete = value;
        }

        internal bool UseColors
        {
            get => useColors;
            set
            {
                // Turning colors on fills both palettes at once; turning them off leaves the
                // current palettes in place, and GetColor keeps reading them.
                useColors = value;
                if (useColors)
                {
                    UpdateColors();
                }
            }
        }

        internal void UpdateColors()
        {
            // Rebuilds both palettes from the color options; colors depends on BackColor, so it
            // has to be rebuilt when BackColor changes for tag cells to match.
            colors.Clear();
            orgColors = Messages.ExtractMessageColors(ColorOptions.Colors, Color.Empty, ColorOptions.UseRgbColors);
            colors = Messages.ExtractMessageColors(ColorOptions.Colors, this.BackColor, ColorOptions.UseRgbColors);
        }

        internal int SelectedIndex
        {
            get
            {
                // Linear scan of the sorted rows; returns 0 both when the first row is focused and
                // when no row is focused.
                for (var a = 0; a < rows.Count; a++)
                {
                    if (rows[a] != selectedRow) continue;
                    return a;
                }

                return 0;
            }
        }

        internal CustomColumn SortedColumn
        {
            // Maps the comparer's stored index back to a column; OnPaint reads it for every column
            // to place the sort arrow.
            get => columns[sortDataGrid.SortedColumn];

            set
            {
                // Finds the column by name, copies its Numeric flag into the comparer so numeric
                // columns sort by CustomRowCell.Numeric instead of text, then re-sorts and
                // repaints; an unknown name changes nothing.
                for (var a = 0; a < columns.Count; a++)
                {
                    if (!Strings.Compare(columns[a].Name, value.Name, true)) continue;
                    sortDataGrid.Numeric = columns[a].Numeric;
                    sortDataGrid.SortedColumn = a;
                    Sort();
                    this.Invalidate();
                    return;
                }
            }
        }

        internal bool SortAscending
        {
            get => sortDataGrid.SortAscending;

            set
            {
                // A direction change needs a full re-sort, because AddRow's ordered insert assumes
                // the rows already follow the comparer's current order.
                sortDataGrid.SortAscending = value;
                Sort();
                this.Invalidate();
            }
        }

        /// <summary>
        /// These return the internal lists themselves; adding or removing through them skips the
        /// other list, the selection and the layout, which AddRow and RemoveRow keep in step.
        /// </summary>
        internal List<CustomRow> Rows => rows;
        internal List<CustomRow> NonSortedRows => nonSortedRows;
        internal List<CustomColumn> Columns => columns;

        /// <summary>
        /// SelectionChanged is raised by ClearSelection, RemoveSelection and the list form of
        /// AddSelection; RowsAdded after each AddRow with trigger set; MenuPopup when the context
        /// menu opens over the row area, with the Opening event's CancelEventArgs so a handler can
        /// cancel it.
        /// </summary>
        internal event EventHandler SelectionChanged;
        internal event EventHandler SortedChanged;
        internal event EventHandler RowsAdded;
        internal event EventHandler<CustomCellClickedEventArgs> CellClick;
        internal event EventHandler<CancelEventArgs> MenuPopup;

        internal CustomDataGrid()
        {
            // Both scroll bars are child controls docked right and bottom, hidden until
            // RefreshLayout decides they are needed; SmallChange 1 means one row vertically and
            // one pixel horizontally.
            this.vScrollBar = new VScrollBar();
            this.vScrollBar.Width = SystemInformation.VerticalScrollBarWidth;
            this.vScrollBar.Parent = this;
            this.vScrollBar.Visible = false;
            this.vScrollBar.SmallChange = 1;
            this.vScrollBar.ValueChanged +=
                (a, b) =>
                {
                    // isBottom is false when vertical scrolling is allowed but the bar is hidden,
                    // or when Value + LargeChange is still below the row count; e.g. 100 rows,
                    // LargeChange 20 and Value 80 give 100, not below 100, so isBottom is true.
                    isBottom = !vScrollBar.Visible && verticalScrollVisible || ((vScrollBar.Value + vScrollBar.LargeChange) < Rows.Count) ? false : true;
                    this.Invalidate();
                };
            this.vScrollBar.Minimum = 0;
            this.vScrollBar.Dock = DockStyle.Right;
            this.vScrollBar.VisibleChanged +=
                (a, b) =>
                {
                    // Column widths are refitted whenever the vertical bar appears or disappears,
                    // because UpdateColumnBounds subtracts the bar's width from the space shared
                    // by auto-expanding columns.
                    lastSize = this.ClientSize.Width + (vScrollBar.Visible ? vScrollBar.Width : -vScrollBar.Width);
                    UpdateColumnBounds(true);
                    lastSize = this.ClientSize.Width;
                };

            this.hScrollBar = new HScrollBar();
            this.hScrollBar.Height = SystemInformation.HorizontalScrollBarHeight;
            this.hScrollBar.Parent = this;
            this.hScrollBar.Visible = false;
            this.hScrollBar.SmallChange = 1;
            this.hScrollBar.ValueChanged += (a, b) => this.Invalidate();
            this.hScrollBar.Minimum = 0;
            this.hScrollBar.Dock = DockStyle.Bottom;

            this.Controls.Add(this.vScrollBar);
            this.Controls.Add(this.hScrollBar);

            // User-painted and opaque with the framework's double buffering switched off: every
            // frame is composed in BufferedGraphics and copied to the screen by OnPaint in one
            // Render, and OnPaintBackground draws nothing.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.SupportsTransparentBackColor |
                          ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
            this.SetStyle(ControlStyles.DoubleBuffer, false);
            this.UpdateStyles();
            // The base font starts from the control's current font name and size with Regular
            // style.
            this.CreateFont(this.Font.Name + "," + this.Font.Size.ToString() + "," + ((int)FontStyle.Regular).ToString());
            AccessibleName = "DataGridView";
            scrollTimer.Tick += ScrollTimerOnTick;
            scrollTimer.Interval = 50;
            ContextMenuStrip = new CustomContextMenu();
            this.ContextMenuStrip.Opening += (sender, e) =>
            {
                // Right-clicks on the header use the column checklist built in OnMouseDown without
                // raising MenuPopup; only openings from a press below 2 + LineHeight let listeners
                // fill or cancel the menu.
                if (MenuPopup != null && lastClickPos.Y > 2 + LineHeight) MenuPopup(this, e);
            };
        }

        /// <summary>
        /// Every cell width is measured again with the new font, tag columns through
        /// MeasureStringTags, before RefreshLayout recomputes column widths and scroll ranges;
        /// every row must have no more cells than there are columns.
        /// </summary>
        internal void CreateFont(string font)
        {
            base.CreateFont(font);
            for (var a = 0; a < rows.Count; a++)
            {
                var row = rows[a];
                for (var b = 0; b < row.Cells.Count; b++)
                {
                    row.Cells[b].Width = columns[b].Tags ? MeasureStringTags(row.Cells[b].Text) : this.MeasureString(row.Cells[b].Text, FontStyle).Width;
                }
            }
            RefreshLayout(true);
        }

        /// <summary>
        /// Three states: a visible box is hidden and focus returns to the grid; a box never created
        /// is built and added to the grid's Parent, so the grid needs a parent by then; a created
        /// but hidden box is shown and focused.
        /// </summary>
        internal void ToggleSearchBox()
        {
            if (searchBox != null && searchBox.Visible)
            {
                this.Focus();
                searchBox.Visible = false;
            }
            else if (searchBox == null)
            {
                searchBox = new DockSearchBox(this);
                this.Parent.Controls.Add(searchBox);
                searchBox.Visible = true;
                searchBox.Focus();
            }
            else
            {
                searchBox.Visible = true;
                searchBox.Focus();
            }
        }

        internal void ClearSelection() => ClearSelection(true, true);

        internal void ClearRows()
        {
            // Empties both row lists and the selection, raising SelectionChanged, then relayouts
            // so the scroll bars hide and ranges reset to zero rows.
            nonSortedRows.Clear();
            rows.Clear();
            this.ClearSelection();
            this.RefreshLayout(true);
        }

        /// <summary>
        /// List.Sort is not a stable sort, so rows that compare equal can change places relative to
        /// each other on each call.
        /// </summary>
        internal void Sort() => rows.Sort(sortDataGrid);

        /// <summary>
        /// Builds text from the selected rows in selection order, one line per row, trimming each
        /// cell. A tab follows a cell only when it is non-empty and not the row's last, so cells
        /// "a", "" and "c" give "a", a tab, then "c", with no separator for the empty cell.
        /// </summary>
        internal void Copy()
        {
            var n = new StringBuilder();

            for (var a = 0; a < selectedRows.Count; a++)
            {
                for (var b = 0; b < selectedRows[a].Cells.Count; b++)
                {
                    var s = selectedRows[a].Cells[b].Text.Trim();
                    n.Append(s);
                    if (b + 1 < selectedRows[a].Cells.Count && !String.IsNullOrEmpty(s))
                    {
                        n.Append("\t");
                    }
                }
                n.Append(Environment.NewLine);
            }
            ClipBoard.Copy(n.ToString(), false);
        }

        /// <summary>
        /// Builds a row of measured cells from the strings and inserts it with trigger set, so it
        /// may be auto-selected and RowsAdded fires; an empty array adds nothing.
        /// </summary>
        internal void AddRow(string[] row)
        {
            if (row.Length <= 0)
            {
                return;
            }
            var newRow = new CustomRow();
            newRow.CustomDataGrid = this;
            for (var a = 0; a < row.Length; a++)
            {
                var cell = new CustomRowCell(newRow);
                cell.Text = row[a];
                cell.Width = columns[a].Tags ? MeasureStringTags(cell.Text) : this.MeasureString(cell.Text, FontStyle).Width;
                newRow.Cells.Add(cell);
            }
            AddRow(newRow, true);
        }

        /// <summary>
        /// Same as the plain overload but also stores numeric sort keys: the cell at index column
        /// gets numeric and the cell at column2 gets numeric2. If both indices are equal only
        /// numeric is stored, and every other cell keeps 0.
        /// </summary>
        internal void AddRow(string[] row, int column, long numeric, int column2, long numeric2 = 0)
        {
            if (row.Length <= 0)
            {
                return;
            }
            var newRow = new CustomRow();
            newRow.CustomDataGrid = this;
            for (var a = 0; a < row.Length; a++)
            {
                var cell = new CustomRowCell(newRow);
                cell.Text = row[a];
                cell.Width = columns[a].Tags ? MeasureStringTags(cell.Text) : this.MeasureString(cell.Text, FontStyle).Width;
                if (a == column)
                {
                    cell.Numeric = numeric;
                }
                else if (a == column2)
                {
                    cell.Numeric = numeric2;
                }
                newRow.Cells.Add(cell);
            }
            AddRow(newRow, true);
        }

        /// <summary>
        /// Ordered insert into rows, so no full sort is needed per row: append when the new row
        /// sorts at or after the last row, prepend when the first row sorts at or after it,
        /// otherwise binary search for the slot.
        /// </summary>
        internal void AddRow(CustomRow customRow, bool trigger)
        {
            nonSortedRows.Add(customRow);
            if (rows.Count == 0)
            {
                rows.Add(customRow);
            }
            else if (sortDataGrid.Compare(rows[rows.Count - 1], customRow) <= 0)
            {
                rows.Add(customRow);
            }
            else if (sortDataGrid.Compare(rows[0], customRow) >= 0)
            {
                rows.Insert(0, customRow);
            }
            else
            {
                // List.BinarySearch returns the bitwise complement of the insertion point when
                // there is no equal element; e.g. for keys 1, 3, 5 and a new key 4 it returns ~2,
                // which is -3, and ~(-3) = 2 inserts the row before 5.
                var index = rows.BinarySearch(customRow, sortDataGrid);
                if (index < 0)
                {
                    index = ~index;
                }
                rows.Insert(index, customRow);
            }

            // With trigger false the row is only stored: no auto-select, no relayout and no
            // RowsAdded, so a caller adding many rows this way has to call RefreshLayout
            // afterwards.
            if (!trigger)
            {
                return;
            }

            // The first row added to an empty grid is selected and focused when SelectFirstRaw is
            // set.
            if (rows.Count == 1)
            {
                if (SelectFirstRaw)
                {
                    AddSelection(new CustomRow[] { rows[0] }, true, true);
                }
            }
            // Auto-expand columns first take the new row's cell width; the RefreshLayout call then
            // recomputes them from all rows in UpdateColumnBounds.
            if (horizontalScrollVisible)
            {
                for (var a = 0; a < Columns.Count; a++)
                {
                    if (columns[a].AutoExpand)
                    {
                        Columns[a].Width = customRow.Cells[a].Width;
                    }
                }
                this.RefreshLayout(false);
            }
            else
            {
                this.RefreshLayout(true);
            }
            RowsAdded?.Invoke(this, EventArgs.Empty);
        }

        internal void AddColumn(CustomColumn column)
        {
            columns.Add(column);
        }

        internal void AddColumnRange(params CustomColumn[] columns)
        {
            for (var a = 0; a < columns.Length; a++)
            {
                this.columns.Add(columns[a]);
            }
        }

        /// <summary>
        /// When the focused row is removed it is first dropped from both selection lists and focus
        /// moves to its neighbour, the row below or the row above for the last row, before the row
        /// leaves both row lists.
        /// </summary>
        internal void RemoveRow(CustomRow row)
        {
            if (row == null)
            {
                return;
            }
            if (row == selectedRow)
            {
                if (this.selectedRows.Contains(row))
                {
                    this.selectedRows.Remove(row);
                }
                if (this.ctrlSelectedRows.Contains(row))
                {
                    this.ctrlSelectedRows.Remove(row);
                }
                // AddSelection with clear false keeps the remaining selected rows, adds the
                // neighbour found by GetNextRow and raises SelectionChanged.
                AddSelection(new CustomRow[] { GetNextRow() }, false, false);
            }
            if (rows.Contains(row))
            {
                rows.Remove(row);
            }
            if (nonSortedRows.Contains(row))
            {
                nonSortedRows.Remove(row);
            }
            RefreshLayout(true);
        }

        internal void RemoveRow(int index)
        {
            RemoveRow(GetRowByIndex(index));
        }

        /// <summary>
        /// "Oldest" means first added, taken from nonSortedRows, wherever that row currently sits
        /// in the sorted order.
        /// </summary>
        internal void RemoveOldestRow()
        {
            if (nonSortedRows.Count == 0)
            {
                return;
            }
            RemoveRow(nonSortedRows[0]);
        }

        /// <summary>
        /// Only repaints when all rows fit or the index already lies in the window Value to Value +
        /// LargeChange - 1. An index above the window becomes the top row; an index below it
        /// scrolls just enough to become the bottom row: with Value 10, LargeChange 20 and index 35
        /// the new Value is 10 + (35 - 30) + 1 = 16, showing rows 16 to 35.
        /// </summary>
        internal void EnsureVisible(int index)
        {
            var visibleRows = RowAreaHeight / LineHeight;
            if (rows.Count < visibleRows || (index >= vScrollBar.Value && index <= (vScrollBar.Value + vScrollBar.LargeChange - 1)))
            {
                this.Invalidate();
                return;
            }

            if (index >= (vScrollBar.Value + vScrollBar.LargeChange))
            {
                index = vScrollBar.Value + (index - (vScrollBar.Value + vScrollBar.LargeChange)) + 1;
            }
            vScrollBar.Value = Utils.Num.Between(index, vScrollBar.Minimum, vScrollBar.Maximum);
        }

        /// <summary>
        /// Selects every row not currently selected, replacing the selection; focus moves to the
        /// last such row in sorted order, and when every row was selected the selection ends empty.
        /// </summary>
        internal void InvertSelection()
        {
            var invertedSelection = new List<CustomRow>();
            for (var a = 0; a < rows.Count; a++)
            {
                if (selectedRows.Contains(rows[a]))
                {
                    continue;
                }
                invertedSelection.Add(rows[a]);
            }
            AddSelection(invertedSelection.ToArray(), true, true);
            this.Invalidate();
        }

        /// <summary>
        /// Only in multi-select mode; selectedRows becomes a copy of rows, while selectedRow and
        /// lastClick stay as they were.
        /// </summary>
        internal void SelectAll()
        {
            if (!multiSelect)
            {
                return;
            }
            selectedRows = new List<CustomRow>(rows);
            this.Invalidate();
        }

        /// <summary>
        /// First column whose name matches through Strings.Compare, or null.
        /// </summary>
        internal CustomColumn GetColumnByName(string name)
        {
            for (var a = 0; a < columns.Count; a++)
            {
                if (!Strings.Compare(columns[a].Name, name, true))
                {
                    continue;
                }
                return columns[a];
            }
            return null;
        }

        /// <summary>
        /// Moves the view one row down when a vertical bar is in use, capping Value at Maximum -
        /// LargeChange + 1, the highest value a scroll bar can reach; e.g. 100 rows and LargeChange
        /// 20 cap it at 81.
        /// </summary>
        internal void MouseScrollDown()
        {
            if (!vScrollBar.Visible && verticalScrollVisible)
            {
                return;
            }
            var y = vScrollBar.Value + 1;
            if (y >= (vScrollBar.Maximum - vScrollBar.LargeChange + 1))
            {
                y = vScrollBar.Maximum - vScrollBar.LargeChange + 1;
            }
            if (y < vScrollBar.Minimum)
            {
                y = vScrollBar.Minimum;
            }
            if (y > vScrollBar.Maximum)
            {
                y = this.rows.Count;
            }

            vScrollBar.Value = y;
        }

        /// <summary>
        /// Scrolls left by one average character width, clamped to 0 through Maximum - LargeChange
        /// + 1, the highest value the horizontal bar can reach.
        /// </summary>
        internal void MouseShiftScrollUp()
        {
            if (!hScrollBar.Visible && horizontalScrollVisible)
            {
                return;
            }
            var x = hScrollBar.Value - AverageCharwidth;
            if (x > (hScrollBar.Maximum - hScrollBar.LargeChange + 1))
            {
                x = hScrollBar.Maximum - hScrollBar.LargeChange + 1;
            }
            if (x < hScrollBar.Minimum)
            {
                x = hScrollBar.Minimum;
            }

            hScrollBar.Value = x;
        }

        /// <summary>
        /// Scrolls right by one average character width under the same clamp as MouseShiftScrollUp.
        /// </summary>
        internal void MouseShiftScrollDown()
        {
            if (!hScrollBar.Visible && horizontalScrollVisible)
            {
                return;
            }
            var x = hScrollBar.Value + AverageCharwidth;
            if (x > (hScrollBar.Maximum - hScrollBar.LargeChange + 1))
            {
                x = hScrollBar.Maximum - hScrollBar.LargeChange + 1;
            }
            if (x < hScrollBar.Minimum)
            {
                x = hScrollBar.Minimum;
            }

            hScrollBar.Value = x;
        }

        /// <summary>
        /// Moves the view one row up, never below Minimum.
        /// </summary>
        internal void MouseScrollUp()
        {
            if (!vScrollBar.Visible && verticalScrollVisible)
            {
                return;
            }
            var y = vScrollBar.Value - 1;
            if (y > this.rows.Count)
            {
                y = this.rows.Count;
            }
            if (y < vScrollBar.Minimum)
            {
                y = vScrollBar.Minimum;
            }
            vScrollBar.Value = y;
        }

        /// <summary>
        /// Passes rows.Count, one past the end, which SetIndex clamps to the last row; with shift
        /// it extends the range from lastClick in multi-select mode.
        /// </summary>
        internal void ScrollToEnd(bool shift)
        {
            SetIndex(rows.Count, shift, true);
        }

        /// <summary>
        /// The row area is the client height minus the header line and 4 border pixels, and
        /// visibleRows is how many whole rows fit, with visibleRowsH the same once a horizontal bar
        /// takes its height. E.g. height 200 and LineHeight 16 give (200 - 16 - 4) / 16 = 11 rows,
        /// and with a 17-pixel horizontal bar (180 - 17) / 16 = 10.
        /// </summary>
        internal void RefreshLayout(bool recalcWidth)
        {
            var totalWidth = UpdateColumnBounds(recalcWidth);
            var height = this.ClientSize.Height - LineHeight - 4;
            var visibleRows = height / LineHeight;
            var visibleRowsH = (height - hScrollBar.Height) / LineHeight;
            if (visibleRows < 0)
            {
                visibleRows = 0;
            }
            if (visibleRowsH < 0)
            {
                visibleRowsH = 0;
            }
            var width = this.ClientSize.Width - 2;
            if (width < 0)
            {
                width = 0;
            }

            // vBar: more rows than fit; hBar: more rows than fit above a horizontal bar; hBar2:
            // columns wider than the client; hBar3: columns wider than the client minus a vertical
            // bar.
            var vBar = visibleRows > 0 && rows.Count > visibleRows;
            var hBar = visibleRowsH > 0 && rows.Count > visibleRowsH;
            var hBar2 = totalWidth > width;
            var hBar3 = totalWidth > (width - vScrollBar.Width);
            var largeChange = Math.Min(Rows.Count, visibleRows);

            // Both bars are shown when one bar's space forces the other: rows overflow while
            // columns overflow with or without the vertical bar, or columns overflow while rows
            // overflow once the horizontal bar takes its height. Then the page size uses the
            // smaller count visibleRowsH.
            if (vBar && hBar2 || vBar && hBar3 || hBar2 && hBar)
            {
                // VerticalScrollVisible and HorizontalScrollVisible can keep a needed bar hidden;
                // the bar's Value, Maximum and LargeChange are still set below, so keyboard and
                // wheel scrolling keep working against them.
                vScrollBar.Visible = verticalScrollVisible;
                largeChange = Math.Min(Rows.Count, visibleRowsH);
                hScrollBar.Visible = horizontalScrollVisible;
            }
            else if (vBar)
            {
                vScrollBar.Visible = verticalScrollVisible;
                hScrollBar.Visible = false;
            }
            else if (hBar2)
            {
                vScrollBar.Visible = false;
                hScrollBar.Visible = horizontalScrollVisible;
            }
            else
            {
                vScrollBar.Visible = false;
                hScrollBar.Visible = false;
            }

            // The horizontal range is in pixels: the total column width plus the vertical bar's
            // width when shown, with a page of the client width less 2.
            hScrollBar.Maximum = totalWidth + (vScrollBar.Visible ? vScrollBar.Width : 0);
            hScrollBar.LargeChange = width < 0 ? 0 : width;
            hScrollBar.Minimum = 0;

            // The vertical range is in rows: Maximum is the row count and LargeChange the number
            // of rows shown, which OnPaint and EnsureVisible both rely on.
            vScrollBar.Maximum = Rows.Count;
            vScrollBar.LargeChange = largeChange < 0 ? 0 : largeChange;
            vScrollBar.Minimum = 0;

            this.Invalidate();
        }

        /// <summary>
        /// Width of a cell's text in pixels, with formatting codes left out of the measurement when
        /// tags is true.
        /// </summary>
        internal int MeasureString(string text, bool tags)
        {
            return !tags ? this.MeasureString(text, FontStyle).Width : MeasureStringTags(text);
        }

        /// <summary>
        /// Rows start at y = 4 + LineHeight under the header, and row i sits (i - Value) lines
        /// lower, so rows scrolled above the view get negative Y. An index outside the rows gives
        /// an empty rectangle.
        /// </summary>
        internal Rectangle GetRowBounds(int index)
        {
            var y2 = 4 + LineHeight;
            var rect = new Rectangle();
            if (index >= 0 && index < Rows.Count)
            {
                rect.X = 2 - HScrollbarValue;
                rect.Y = y2 + (index - vScrollBar.Value) * LineHeight;
                rect.Width = this.ClientSize.Width - 2 - HScrollbarValue;
                rect.Height = LineHeight;
            }
            return rect;
        }

        /// <summary>
        /// Walks the visible, enabled columns summing widths to find the left edge of the column at
        /// index; a hidden or disabled index, or -1, leaves the whole-row rectangle.
        /// </summary>
        internal Rectangle GetCellBounds(int index, int rowIndex)
        {
            var rowRect = GetRowBounds(rowIndex);
            var x2 = 2 - HScrollbarValue;
            if (index > -1)
            {
                for (var a = 0; a < columns.Count; a++)
                {
                    if (!columns[a].Visible || !columns[a].Enabled) continue;

                    if (a == index)
                    {
                        rowRect.X = x2;
                        rowRect.Width = columns[a].Width;
                        break;
                    }
                    x2 += columns[a].Width;
                }
            }
            return rowRect;
        }

        internal Rectangle GetColumnHeaderBounds()
        {
            return new Rectangle(0, 0, this.ClientSize.Width - 2 - HScrollbarValue, LineHeight);
        }

        private int RowAreaHeight => this.ClientSize.Height - HScrollbarValue - 4 - LineHeight;

        /// <summary>
        /// Converts a position among visible, enabled columns into a columns index; e.g. with
        /// column 1 disabled, visible position 1 maps to columns index 2. Out of range gives 0.
        /// </summary>
        internal int GetIndexFromVisibleColumn(int index)
        {
            var visibleIndex = 0;
            for (var a = 0; a < columns.Count; a++)
            {
                if (!columns[a].Visible || !columns[a].Enabled) continue;
                if (visibleIndex == index)
                {
                    return a;
                }
                visibleIndex++;
            }
            return 0;
        }

        /// <summary>
        /// Inverse of GetIndexFromVisibleColumn; a hidden, disabled or unknown column gives 0.
        /// </summary>
        internal int GetVisibleColumnFromIndex(int index)
        {
            var visibleIndex = 0;
            for (var a = 0; a < columns.Count; a++)
            {
                if (!columns[a].Visible || !columns[a].Enabled) continue;
                if (a == index)
                {
                    return visibleIndex;
                }
                visibleIndex++;
            }
            return 0;
        }

        /// <summary>
        /// Counts columns that are both Visible and Enabled, the same test layout and painting use.
        /// </summary>
        internal int VisibleColumnCount()
        {
            var visibleIndex = 0;
            for (var a = 0; a < columns.Count; a++)
            {
                if (columns[a].Visible && columns[a].Enabled)
                {
                    visibleIndex++;
                }
            }
            return visibleIndex;
        }

        /// <summary>
        /// Points in the header (y below LineHeight + 4) give -1; otherwise the result counts from
        /// the top visible row. E.g. LineHeight 16, Value 5 and y 52 give 5 + (52 - 20) / 16 = 7.
        /// The result can pass the last row, which GetRowByIndex turns into null.
        /// </summary>
        internal int GetRowIndexByPoint(int y2)
        {
            if (y2 < LineHeight + 4)
            {
                return -1;
            }
            return vScrollBar.Value + (y2 - (LineHeight + 2 + 2)) / LineHeight;
        }

        /// <summary>
        /// Walks visible, enabled columns from the scrolled left edge; a boundary pixel shared by
        /// two columns goes to the left one, and an x past every column gives 0, not -1.
        /// </summary>
        internal int GetColumnByPoint(int x2)
        {
            var x1 = 2 - HScrollbarValue;
            for (var a = 0; a < columns.Count; a++)
            {
                if (!columns[a].Visible || !columns[a].Enabled) continue;

                if (x2 >= x1 && x2 <= x1 + columns[a].Width)
                {
                    return a;
                }
                x1 += columns[a].Width;
            }
            return 0;
        }

        internal CustomRow GetRowByPoint(int y2)
        {
            return GetRowByIndex(GetRowIndexByPoint(y2));
        }

        /// <summary>
        /// Treats a horizontal bar that doesn't exist yet as scrolled to 0.
        /// </summary>
        private int HScrollbarValue => hScrollBar?.Value ?? 0;

        /// <summary>
        /// Steps upward from the bottom row, continuing above lastSearchLine on repeated calls. An
        /// empty text resets all search state, clears the selection and focuses the last row,
        /// returning true; an invalid pattern returns false with the selection already cleared.
        /// </summary>
        internal bool SearchForward(string text, bool exact, bool regex, bool wildcard, bool highlightAll, bool selectAll)
        {
            if (String.IsNullOrEmpty(text))
            {
                ResetSearch(true);
                this.ClearSelection();
                this.ScrollToEnd(false);
                return true;
            }

            // The settings are remembered in fields, and the compiled pattern fields are rebuilt
            // on every call.
            this.ClearSelection();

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
                    // The text is wrapped as a delimited pattern /(*UTF8)text/s, with an i flag
                    // added unless exact, for MetaRegexExt to parse; a constructor exception or
                    // ValidRegex being false returns false.
                    metaRegexExt = new MetaRegexExt("/(*UTF8)" + text + "/s" + (exact ? "" : "i"));
                }
                catch (System.Exception)
                {
                    metaRegexExt = null;
                    return false;
                }

                if (!metaRegexExt.ValidRegex)
                {
                    metaRegexExt = null;
                    return false;
                }
            }
            else if (wildcard)
            {
                try
                {
                    // The wildcard text becomes a Regex through MetaRegexExt.WildCard, with !exact
                    // as its second argument; an exception returns false.
                    wildcardRegex = MetaRegexExt.WildCard(text, !exact);
                }
                catch (System.Exception)
                {
                    wildcardRegex = null;
                    return false;
                }
            }

            var invalidate = false;
            // With highlightAll every matching row is added to the selection before the step
            // search runs, and the step search then keeps them because it passes selectAll ||
            // highlightAll.
            if (highlightAll)
            {
                invalidate = HighlightAllMatches(text, exact, metaRegexExt, wildcardRegex, false);
            }

            // At row 0 the search has already reached the top: row 0 is tested again and, if it
            // still matches, it is focused and the call returns; otherwise the position resets so
            // the loop below starts again from the bottom.
            if (lastSearchLine == 0)
            {
                if (CombineSearchLine(0, text, exact, true, metaRegexExt, wildcardRegex, selectAll || highlightAll))
                {
                    return true;
                }
                ResetSearch(false);
            }
            else if (lastSearchLine < 1)
            {
                ResetSearch(false);
            }

            // Walks upward from the last row, skipping rows at or below the previous hit, so each
            // call lands on the next match above; e.g. after a hit at row 7 the next call starts
            // at row 6. A full miss leaves lastSearchLine at 0.
            for (var a = this.Rows.Count - 1; a > -1; a--)
            {
                if (lastSearchLine > -1 && a >= lastSearchLine)
                {
                    continue;
                }

                lastSearchLine = a;
                if (!CombineSearchLine(a, text, exact, true, metaRegexExt, wildcardRegex, selectAll || highlightAll))
                {
                    continue;
                }

                lastSearchLine = a;
                return true;
            }
            if (invalidate)
            {
                this.Invalidate();
            }
            return false;
        }

        /// <summary>
        /// Mirror of SearchForward that steps downward from the top row, continuing below
        /// lastSearchLine; with an empty text it resets search state and focuses the last row but
        /// leaves the selection as it was.
        /// </summary>
        internal bool SearchBackward(string text, bool exact, bool regex, bool wildcard, bool highlightAll, bool selectAll)
        {
            if (String.IsNullOrEmpty(text))
            {
                ResetSearch(true);
                this.ScrollToEnd(false);
                return true;
            }

            this.ClearSelection();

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
                    metaRegexExt = new MetaRegexExt("/(*UTF8)" + text + "/s" + (exact ? "" : "i"));
                }
                catch (System.Exception)
                {
                    metaRegexExt = null;
                    return false;
                }

                if (!metaRegexExt.ValidRegex)
                {
                    metaRegexExt = null;
                    return false;
                }
            }
            else if (wildcard)
            {
                try
                {
                    wildcardRegex = MetaRegexExt.WildCard(text, !exact);
                }
                catch (System.Exception)
                {
                    wildcardRegex = null;
                    return false;
                }
            }

            var invalidate = false;
            if (highlightAll)
            {
                invalidate = HighlightAllMatches(text, exact, metaRegexExt, wildcardRegex, false);
            }

            // At the last row the previous hit is tested again; a position past the last row, as
            // after rows are removed, resets to -1.
            if (lastSearchLine == (this.Rows.Count - 1))
            {
                if (CombineSearchLine(this.Rows.Count - 1, text, exact, false, metaRegexExt, wildcardRegex, selectAll || highlightAll))
                {
                    return true;
                }
                ResetSearch(false);
            }
            else if (lastSearchLine > (this.Rows.Count - 1))
            {
                ResetSearch(false);
            }

            // Skips rows at or above the previous hit, so after a hit at row 7 the next call tests
            // row 8 onward; a full miss leaves lastSearchLine on the last row.
            for (var a = 0; a < this.Rows.Count; a++)
            {
                if (lastSearchLine > -1 && a <= lastSearchLine)
                {
                    continue;
                }

                lastSearchLine = a;
                if (!CombineSearchLine(a, text, exact, false, metaRegexExt, wildcardRegex, selectAll || highlightAll))
                {
                    continue;
                }

                lastSearchLine = a;
                return true;
            }
            if (invalidate)
            {
                this.Invalidate();
            }
            return false;
        }

        /// <summary>
        /// Joins each row's visible columns, each followed by a space, and adds the row to the
        /// selection when the regex, the wildcard or the plain substring matches; the plain test
        /// ignores case unless exact. It uses the single-row AddSelection, so no SelectionChanged
        /// is raised here and focus ends on the last matching row.
        /// </summary>
        private bool HighlightAllMatches(string text, bool exact, MetaRegexExt metaRegexExt, Regex wildcardRegex, bool selectAll)
        {
            const bool found = false;
            for (var b = 0; b < rows.Count; b++)
            {
                var sb = new StringBuilder();
                var currentRow = this.Rows[b];
                for (var a = 0; a < this.Columns.Count; a++)
                {
                    if (!this.Columns[a].Visible)
                    {
                        continue;
                    }

                    sb.Append(currentRow.Cells[a].Text + " ");
                }

                var line = sb.ToString();
                if (metaRegexExt != null)
                {
                    if (metaRegexExt.Matches(line).Count != 0)
                    {
                        AddSelection(currentRow);
                    }
                }
                else if (wildcardRegex != null)
                {
                    if (wildcardRegex.IsMatch(line))
                    {
                        AddSelection(currentRow);
                    }
                }
                else if (line.IndexOf(text, 0, exact ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    AddSelection(currentRow);
                }
            }
            return found;
        }

        /// <summary>
        /// Always rewinds the step position to -1; with clearHighlightAll it also forgets the text,
        /// the flags and the compiled patterns.
        /// </summary>
        internal void ResetSearch(bool clearHighlightAll)
        {
            this.lastSearchLine = -1;
            if (clearHighlightAll)
            {
                lastSearchText = String.Empty;
                highlightAllMatches = false;
                exactMatch = false;
                regexMatch = false;
                wildcardMatch = false;
                selectAllMatches = false;
                metaRegexExt = null;
                wildcardRegex = null;
            }
        }

        /// <summary>
        /// Supplies the grid's accessible object, built from this instance.
        /// </summary>
        protected override AccessibleObject CreateAccessibilityInstance()
        {
            return new CustomDataGridAccessibleObject(this);
        }

        /// <summary>
        /// Double-clicking within 5 pixels left of a column's right edge in the header sizes that
        /// column to its widest cell plus 8 pixels, never narrower than it already is; auto-expand
        /// columns are left alone. Double-clicks in the header run no base handling; those in the
        /// row area go to the base class.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Y < LineHeight)
            {
                if (e.Y >= 2 && e.Button == MouseButtons.Left)
                {
                    var x2 = 2 - HScrollbarValue;
                    for (var a = 0; a < columns.Count; a++)
                    {
                        if (!columns[a].Visible || !columns[a].Enabled) continue;
                        x2 += columns[a].Width;
                        // The grip is the 5 pixels left of each column boundary, the same zone
                        // OnMouseMove and OnMouseDown use.
                        if (e.X < x2 - 5 || e.X > x2) continue;
                        if (columns[a].AutoExpand)
                        {
                            break;
                        }
                        columns[a].Width = GetPreferredWidth(columns[a].Width, a);
                        this.RefreshLayout(true);
                        return;
                    }
                }
            }
            else
            {
                base.OnMouseDoubleClick(e);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // Esc acts only once a search box exists; ToggleSearchBox then hides it if
                // visible, or shows and focuses it if hidden.
                case Keys.Escape when searchBox != null:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    ToggleSearchBox();
                    break;

                // Ctrl+C copies the selected rows as tab-separated lines.
                case Keys.C when e.Modifiers == Keys.Control:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    Copy();
                    break;

                case Keys.I when e.Modifiers == Keys.Control:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    InvertSelection();
                    break;

                // Space with no modifier in single-select mode reselects the focused row alone; in
                // every case it scrolls the row into view and opens the context menu at the left
                // border.
                case Keys.Space:
                    if (selectedRow != null)
                    {
                        if (!e.Shift && !e.Control && !multiSelect)
                        {
                            AddSelection(new CustomRow[] { selectedRow }, true, true);
                        }
                        var index = this.GetIndexByRow(selectedRow);
                        EnsureVisible(index);
                        var indexAdjusted = index - (VScrollbarWidth);
                        var y = (LineHeight) * indexAdjusted;
                        // The menu's y is clamped into 0 to ClientSize.Height so the menu opens
                        // against the control.
                        if (y < 0)
                        {
                            y = 0;
                        }

                        if (y > ClientSize.Height)
                        {
                            y = ClientSize.Height;
                        }

                        ShowMenu(new Point(2, y));
                    }
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                // Backspace trims the type-ahead prefix by one character without moving the
                // selection.
                case Keys.Back:
                    e.Handled = true;
                    e.SuppressKeyPress = true;

                    if (rowMatch.Length > 0)
                    {
                        this.rowMatch = rowMatch.Substring(0, rowMatch.Length - 1);
                    }
                    break;

                // Shift extends the range from lastClick only in multi-select mode; otherwise
                // focus moves alone.
                case Keys.Down:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    ScrollDown(multiSelect && e.Shift);
                    break;

                case Keys.Up:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    ScrollUp(multiSelect && e.Shift);
                    break;

                // Left and Right nudge the horizontal scroll by one pixel, limited to the bar's
                // range through Num.Between.
                case Keys.Left:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    hScrollBar.Value = Num.Between((hScrollBar.Value - 1), hScrollBar.Minimum, hScrollBar.Maximum);
                    break;

                case Keys.Right:
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    hScrollBar.Value = Num.Between((hScrollBar.Value + 1), hScrollBar.Minimum, hScrollBar.Maximum);
                    break;

                // PageUp and PageDown move focus by LargeChange rows, the number of rows shown,
                // and SetIndex clamps at either end.
                case Keys.PageDown:
                    PageDown(e.Shift);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.PageUp:
                    PageUp(e.Shift);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.Home:
                    SetIndex(0, e.Shift, true);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.End:
                    ScrollToEnd(e.Shift);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                // Ctrl+A isn't marked handled, so the key press also goes through base handling.
                case Keys.A when e.Modifiers == Keys.Control:
                    SelectAll();
                    break;

                // Only when AllowDelete is set and no modifier is held; the selection is copied to
                // an array first because RemoveRow changes selectedRows during the loop.
                case Keys.Delete:
                    {
                        if (!allowDelete || e.Modifiers != Keys.None)
                        {
                            break;
                        }
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        var rowsToDelete = selectedRows.ToArray();
                        for (var a = 0; a < rowsToDelete.Length; a++)
                        {
                            this.RemoveRow(rowsToDelete[a]);
                        }
                        break;
                    }
            }
            // base.OnKeyDown runs for every key, so KeyDown subscribers still see keys this method
            // handled, with Handled set.
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Arrow keys, with or without Shift, are claimed as input keys so they reach OnKeyDown
        /// instead of moving focus to another control.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Right:
                case Keys.Left:
                case Keys.Down:
                case Keys.Up:
                case Keys.Shift | Keys.Right:
                case Keys.Shift | Keys.Left:
                case Keys.Shift | Keys.Down:
                case Keys.Shift | Keys.Up:
                    return true;

                default:
                    return base.IsInputKey(keyData);
            }
        }

        /// <summary>
        /// Depth-first search for the focused control inside control, itself included; null when
        /// focus is elsewhere.
        /// </summary>
        private static Control GetFocus(Control control)
        {
            if (control.Focused != false)
            {
                return control;
            }

            foreach (Control childControl in control.Controls)
            {
                if (childControl.Focused)
                {
                    return childControl;
                }

                var innerFocus = GetFocus(childControl);
                if (innerFocus != null)
                {
                    return innerFocus;
                }
            }

            return null;
        }

        /// <summary>
        /// Paints the header, sort arrow and visible rows into BufferedGraphics, then copies it to
        /// the screen in one Render; painting is skipped while hidden, below 2 by 2 pixels, or
        /// before the buffer exists.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!this.Visible)
            {
                return;
            }

            if (this.ClientSize.Width < 2 || this.ClientSize.Height < 2 || BufferedGraphics == null || BufferedGraphics.Graphics == null)
            {
                return;
            }
            try
            {
                // A failing Clear is swallowed so the rest of the frame still draws over the old
                // content.
                BufferedGraphics.Graphics.Clear(BackColor);
            }
            catch { }

            // Drawing starts at the 2-pixel left border shifted by the horizontal scroll, so
            // columns move left as the bar moves right.
            var x = 2 - HScrollbarValue;
            var y = 2;

            // Draw column headers
            using (var colBrush = new SolidBrush(columnBackColor))
            {
                BufferedGraphics.Graphics.FillRectangle(colBrush, 0, 0, ClientSize.Width, LineHeight + 1);
            }
            for (var a = 0; a < columns.Count; a++)
            {
                if (!columns[a].Visible || !columns[a].Enabled) continue;
                var col = columns[a];
                DrawText(col.Text, x + col.Width, x, y, FontStyle, columnBackColor, columnForeColor);
                // A separator is drawn 4 pixels inside a column's right edge only when a later
                // visible column exists, so none follows the last one.
                if (a + 1 < columns.Count && NextVisibleColumn(a + 1) != null)
                {
                    using (var pen = new Pen(borderColor, 1))
                    {
                        BufferedGraphics.Graphics.DrawLine(pen, x + col.Width - 4, 4, x + col.Width - 4, LineHeight - 2);
                    }
                }
                x += col.Width;

                // Only the sorted column gets a triangle, placed 17 pixels left of its right edge:
                // 2 for the margin, 10 for the triangle's width and 5 for the gap.
                if (SortedColumn != col)
                {
                    continue;
                }

                var px = x - 2 - 10 - 5;
                var py = (LineHeight - 5) / 2;
                // Descending draws a triangle 10 wide and 5 high pointing down; ascending moves
                // the base 5 pixels lower and points the tip up.
                if (!SortAscending)
                {
                    var points = new Point[] { new Point(px, py), new Point(px + 10, py), new Point(px + 5, py + 5) };
                    using (var brush = new SolidBrush(columnForeColor))
                    {
                        BufferedGraphics.Graphics.FillPolygon(brush, points);
                    }
                }
                else
                {
                    py += 5;
                    var points = new Point[] { new Point(px - 1, py), new Point(px + 10, py), new Point(px + 5, py - 6) };
                    using (var brush = new SolidBrush(columnForeColor))
                    {
                        BufferedGraphics.Graphics.FillPolygon(brush, points);
                    }
                }
            }
            using (var pen = new Pen(borderColor))
            {
                // The header frame's width leaves out the vertical bar so the border ends where
                // the bar begins.
                BufferedGraphics.Graphics.DrawRectangle(pen, 1, 1, ClientSize.Width - 2 - VScrollbarWidth, LineHeight + 1);
            }

            // Rows start 4 pixels below the header line, matching GetRowBounds and
            // GetRowIndexByPoint, so hit-testing and drawing agree.
            y += 2;
            y += LineHeight;

            // Draws up to LargeChange + 1 rows from Value, limited by Maximum and the row count.
            // E.g. Value 10, LargeChange 20 and 25 rows: 30 exceeds 25, so endPos = 25 - 10 + 1 =
            // 16, then 10 + 16 = 26, cut to 25.
            var startPos = vScrollBar.Value;
            if (startPos < 0)
            {
                startPos = 0;
            }
            var endPos = vScrollBar.LargeChange + 1;
            if (startPos + vScrollBar.LargeChange > vScrollBar.Maximum)
            {
                endPos = vScrollBar.Maximum - vScrollBar.Value + 1;
            }

            endPos = startPos + endPos;
            if (endPos > this.rows.Count)
            {
                endPos = this.rows.Count;
            }

            for (var a = startPos; a < endPos; a++)
            {
                x = 2 - HScrollbarValue;
                // Selected rows get a full-width highlight behind all of their cells.
                var selected = this.selectedRows.Contains(this.rows[a]);
                if (selected)
                {
                    using (var selBrush = new SolidBrush(selectedBackColor))
                    {
                        BufferedGraphics.Graphics.FillRectangle(selBrush, 0, y, ClientSize.Width, LineHeight);
                    }
                }

                var cells = this.rows[a].Cells;
                // Iterates the row's own cells, each drawn under columns[b], skipping hidden or
                // disabled columns while still advancing only for drawn ones.
                for (var b = 0; b < cells.Count; b++)
                {
                    var col = columns[b];
                    if (!col.Visible || !col.Enabled) continue;
                    // Columns other than the last keep 5 pixels clear on the right so text stops
                    // before the separator line.
                    var sep = (b + 1) < columns.Count ? 5 : 0;
                    // Tag cells are drawn run by run through DrawTags, without the column's right
                    // edge as a limit.
                    if (col.Tags)
                    {
                        DrawTags(cells[b].Text, x, y, selected);
                    }
                    else
                    {
                        DrawText(cells[b].Text, x + col.Width - sep, x, y,
                            FontStyle, selected ? selectedBackColor : this.BackColor,
                            selected ? selectedForeColor : this.ForeColor, col.Width != -1);
                    }
                    x += col.Width;
                }

                y += LineHeight;
            }
            BufferedGraphics.Render(e.Graphics);
        }

        /// <summary>
        /// OnPaint clears and fills the whole buffer itself, so painting the background here would
        /// only cause flicker underneath it.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            //do nothing
        }

        protected override void OnResize(EventArgs e)
        {
            // The off-screen buffer has to match the new client size; ResizeClientBuffer
            // reallocates it and relayouts.
            base.OnResize(e);
            this.ResizeClientBuffer();
            lastSize = this.ClientSize.Width;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Ctrl alone with the wheel moves the focused row one step per event.
            if (ModifierKeys == Keys.Control)
            {
                if (e.Delta > 0)
                {
                    ScrollUp(false);
                }
                else if (e.Delta < 0)
                {
                    ScrollDown(false);
                }
                return;
            }

            // When MouseWheelScrollLines is -1 each wheel event moves the focused row by a page.
            if (SystemInformation.MouseWheelScrollLines == -1)
            {
                if (e.Delta > 0)
                {
                    PageUp(false);
                }
                else if (e.Delta < 0)
                {
                    PageDown(false);
                }
                return;
            }

            // Otherwise the view scrolls MouseWheelScrollLines rows per wheel event, or
            // horizontally by that many character widths while Shift is held.
            for (var a = 0; a < SystemInformation.MouseWheelScrollLines; a++)
            {
                if (e.Delta > 0)
                {
                    if ((ModifierKeys & Keys.Shift) == Keys.Shift)
                    {
                        MouseShiftScrollUp();
                    }
                    else
                    {
                        MouseScrollUp();
                    }
                }
                else if (e.Delta < 0)
                {
                    if ((ModifierKeys & Keys.Shift) == Keys.Shift)
                    {
                        MouseShiftScrollDown();
                    }
                    else
                    {
                        MouseScrollDown();
                    }
                }
            }
        }

        /// <summary>
        /// Three jobs per move: show the resize cursor over a header grip, apply column
        /// drag-resizing, and drive drag-selection with auto-scroll near the top or bottom row.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var x2 = 2 - HScrollbarValue;
            var headerResize = false;
            for (var a = 0; a < columns.Count; a++)
            {
                var col = columns[a];
                if (!col.Visible || !col.Enabled) continue;
                x2 += col.Width;
                // The grip zone is the 5 pixels left of each column's right edge, and only while
                // the pointer is in the header line.
                if (e.Y > LineHeight || e.X < x2 - 5 || e.X > x2)
                {
                    continue;
                }
                if (!col.AutoExpand && Cursor != Cursors.SizeWE)
                {
                    Cursor = Cursors.SizeWE;
                }
                headerResize = true;
                break;
            }

            // The arrow cursor comes back only when no resize is under way and the pointer has
            // left every grip.
            if (!isResizingColumn && !headerResize && Cursor == Cursors.SizeWE)
            {
                Cursor = Cursors.Arrow;
            }

            // Resizing applies the movement since the last event; a move that would leave the
            // column at 50 pixels or less is ignored and resizeX is kept. E.g. width 60 and a
            // 15-pixel move left would give 45, so nothing changes until the pointer returns.
            if (Capture && isResizingColumn)
            {
                var diff = resizeX - e.X;
                var col = columns[resizeColumn];
                if (col.Width - diff > 50)
                {
                    col.Width -= diff;
                    resizeX = e.X;
                    this.RefreshLayout(true);
                }
            }

            if (mousedown && !isResizingColumn)
            {
                // A pointer on the first row strip just under the header, or within LineHeight
                // above the bottom edge or the horizontal bar, starts the timer in the matching
                // direction; anywhere else stops it and extends the selection to the row under the
                // pointer.
                if (e.Y >= LineHeight + 2 && e.Y <= (LineHeight + 2 + LineHeight))
                {
                    scrollTimerUp = true;
                    if (!scrollTimer.Enabled)
                    {
                        scrollTimer.Enabled = true;
                    }
                }
                else if (e.Y >= ClientSize.Height - (hScrollBar.Visible ? hScrollBar.Height : 0) - LineHeight && e.Y <= ClientSize.Height - (hScrollBar.Visible ? hScrollBar.Height : 0))
                {
                    scrollTimerUp = false;
                    if (!scrollTimer.Enabled)
                    {
                        scrollTimer.Enabled = true;
                    }
                }
                else
                {
                    if (scrollTimer.Enabled)
                    {
                        scrollTimer.Enabled = false;
                        MouseSelect(e.Y, false, false);
                    }
                    else
                    {
                        MouseSelect(e.Y, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Restores the cursor and stops auto-scroll so drag-scrolling ends when the pointer leaves
        /// the control.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (Cursor != Cursors.Arrow)
            {
                Cursor = Cursors.Arrow;
            }
            scrollTimer.Enabled = false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.lastClickPos = e.Location;
            // selectedColumn is set on every press, header or row, so CurrentCell follows the last
            // pressed column.
            this.selectedColumn = GetColumnByPoint(e.X);

            // In the header a non-left press rebuilds the context menu as a checklist of the
            // visible columns, whose items toggle Enabled; a left press on a grip of a
            // non-auto-expand column starts resizing.
            if (e.Y >= 2 && e.Y <= LineHeight)
            {
                if (e.Button != MouseButtons.Left)
                {
                    this.ContextMenuStrip.Items.Clear();
                    for (var a = 0; a < columns.Count; a++)
                    {
                        var column = columns[a];
                        if (!column.Visible)
                        {
                            continue;
                        }
                        var m = new CustomMenuItem();
                        m.Text = column.Text;
                        m.Checked = column.Enabled;
                        // column is declared inside the loop body, so each lambda captures its own
                        // column and each item toggles the right one.
                        m.Click += (sender, args) =>
                        {
                            column.Enabled = !column.Enabled;
                            this.RefreshLayout(true);
                        };
                        this.ContextMenuStrip.Items.Add(m);
                    }
                    return;
                }
                var x1 = 2 - HScrollbarValue;
                for (var a = 0; a < columns.Count; a++)
                {
                    if (!columns[a].Visible || !columns[a].Enabled) continue;
                    x1 += columns[a].Width;
                    if (e.X < x1 - 5 || e.X > x1 || columns[a].AutoExpand)
                    {
                        continue;
                    }
                    resizeColumn = a;
                    isResizingColumn = true;
                    resizeX = e.X;
                    return;
                }
                return;
            }

            var index = GetRowIndexByPoint(e.Y);
            var row = GetRowByIndex(index);
            if (row == null)
            {
                return;
            }

            // A right press keeps the current selection when the row is already part of it;
            // otherwise that row alone becomes the selection. Right presses never start
            // drag-selection.
            if (e.Button == MouseButtons.Right)
            {
                if (!selectedRows.Contains(row))
                {
                    AddSelection(new CustomRow[] { row }, true, true);
                }
                this.Invalidate();
                return;
            }

            mousedown = true;
            var shift = (ModifierKeys & Keys.Shift) != 0;
            var control = (ModifierKeys & Keys.Control) != 0;
            // In multi-select mode Ctrl toggles one row while keeping the others, and Shift
            // replaces the selection with the range from lastClick to this row; Shift with no
            // anchor selects nothing new.
            if ((shift || control) && multiSelect)
            {
                if (control)
                {
                    if (selectedRows.Contains(row))
                    {
                        RemoveSelection(row);
                    }
                    else
                    {
                        AddSelection(new CustomRow[] { row }, false, false);
                    }
                }
                else
                {
                    if (lastClick != null)
                    {
                        // E.g. anchor at row 8 and a Shift press on row 3 select rows 3 through 8,
                        // and focus ends on row 8 because AddSelection focuses the last row added.
                        var l1 = Math.Min(lastClick.Index, index);
                        var l2 = Math.Max(lastClick.Index, index);

                        var selecteRowsList = new List<CustomRow>();
                        for (var a = l1; a < (l2 + 1); a++)
                        {
                            selecteRowsList.Add(GetRowByIndex(a));
                        }
                        AddSelection(selecteRowsList.ToArray(), true, true);
                    }
                }
            }
            else
            {
                AddSelection(new CustomRow[] { row }, true, true);
            }
            // Every non-right press on a row moves the anchor, Shift presses included, so the next
            // Shift press ranges from here.
            lastClick = row;
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (isResizingColumn)
            {
                Cursor = Cursors.Arrow;
                isResizingColumn = false;
            }
            else if (mousedown)
            {
                // After a selection press, releasing with Ctrl held stores the selected rows in
                // ctrlSelectedRows so a later drag keeps them; releasing without Ctrl forgets
                // them.
                if ((ModifierKeys & Keys.Control) != 0)
                {
                    for (var a = 0; a < selectedRows.Count; a++)
                    {
                        if (!ctrlSelectedRows.Contains(selectedRows[a]))
                        {
                            ctrlSelectedRows.Add(selectedRows[a]);
                        }
                    }
                }
                else
                {
                    ctrlSelectedRows.Clear();
                }
            }
            // The drag flag and the auto-scroll timer are reset on every release, whatever the
            // press did.
            mousedown = false;
            scrollTimer.Enabled = false;
        }

        /// <summary>
        /// A left click in the header toggles direction when the column is already sorted,
        /// otherwise sorts by it, then raises SortedChanged; a click in the row area raises
        /// CellClick for the column under the pointer.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // The sort band reaches LineHeight + 2, slightly deeper than OnMouseDown's header band
            // of LineHeight.
            if (!isResizingColumn && e.Y >= 2 && e.Y <= LineHeight + 2)
            {
                var col = GetColumnByIndex(GetColumnByPoint(e.X));
                if (col != null)
                {
                    if (col == SortedColumn)
                    {
                        SortAscending = !SortAscending;
                    }
                    else
                    {
                        SortedColumn = col;
                    }
                    SortedChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            // Header clicks end here, because GetRowByPoint returns null above LineHeight + 4.
            var row = GetRowByPoint(e.Y);
            if (row == null)
            {
                return;
            }

            var x = 2 - HScrollbarValue;
            for (var a = 0; a < columns.Count; a++)
            {
                var col = columns[a];
                if (!col.Visible || !col.Enabled) continue;
                if (e.X >= x && e.X <= x + col.Width)
                {
                    CellClick?.Invoke(this, new CustomCellClickedEventArgs(col, row));
                    break;
                }
                x += col.Width;
            }
        }

        /// <summary>
        /// Type-ahead: letters and digits typed close together build a prefix matched
        /// case-insensitively against the start of each row's text in columnMatch, and the next row
        /// with that prefix is focused.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // A pause over 800 ms starts a fresh prefix; e.g. "a" then "b" 300 ms later search
            // "ab", but "b" typed a second later searches "b" alone.
            if ((Environment.TickCount - this.lastTick) > 800)
            {
                this.rowMatch = String.Empty;
                this.lastnickchar = String.Empty;
            }
            if (!Char.IsLetterOrDigit(e.KeyChar))
            {
                return;
            }
            // Pressing the same key again while the prefix is one character keeps the one-letter
            // prefix, so each press moves on to the next row starting with that letter instead of
            // searching "bb".
            if (Strings.Compare(e.KeyChar.ToString(), this.lastnickchar, true) && this.rowMatch.Length < 2)
            {
                this.rowMatch = e.KeyChar.ToString();
            }
            else
            {
                this.rowMatch += e.KeyChar.ToString();
            }
            this.lastnickchar = e.KeyChar.ToString();
            this.lastTick = Environment.TickCount;
            // A changed prefix forgets the last hit, so the search starts over from the top.
            if (this.rowMatch != this.lastCheck)
            {
                this.lastRow = String.Empty;
            }
            this.lastCheck = this.rowMatch;
            var line = -1;
            // Finds the row whose match text equals the previous hit; when several rows share that
            // text the loop keeps the last one.
            if (!String.IsNullOrEmpty(this.lastRow))
            {
                for (var a = 0; a < this.rows.Count; a++)
                {
                    if (!Strings.Compare(this.rows[a].Cells[this.columnMatch].Text, this.lastRow, true))
                    {
                        continue;
                    }
                    line = a;
                }
            }
            else
            {
                line = -1;
            }
            // Searches from that row onward, skipping rows whose text equals the last hit. A line
            // of -1 makes GetNextSearchRow find nothing, so the second call from row 0 covers both
            // the first key and wrap-around past the last row.
            line = this.GetNextSearchRow(this.rowMatch, line);
            if (line == -1)
            {
                line = this.GetNextSearchRow(this.rowMatch, 0);
            }
            if (line <= -1)
            {
                return;
            }
            // The hit is remembered by its text, not its index, and that text is what the next key
            // press looks for.
            this.lastRow = this.rows[line].Cells[this.columnMatch].Text;
            SetIndex(line, false, true);
        }

        /// <summary>
        /// Tests one row, its visible columns joined by spaces and trimmed, against the regex, the
        /// wildcard or the plain text, and on a match focuses it through SetIndex, which scrolls it
        /// into view. With selectAll the existing selection is kept and the row added; otherwise
        /// the row replaces it.
        /// </summary>
        private bool CombineSearchLine(int line, string text, bool exact, bool forward, MetaRegexExt metaRegexExt, Regex wildcardRegex, bool selectAll)
        {
            if (Rows.Count == 0 || line < 0 || line >= Rows.Count)
            {
                return false;
            }

            var sb = new StringBuilder();
            var currentRow = this.Rows[line];
            for (var a = 0; a < this.Columns.Count; a++)
            {
                if (!this.Columns[a].Visible)
                {
                    continue;
                }

                sb.Append(currentRow.Cells[a].Text + " ");
            }

            var lineText = sb.ToString().Trim();
            // For plain text, forward uses LastIndexOf over the whole line and backward IndexOf
            // from position 0 (startFrom + 1); either way a row matches when the text occurs
            // anywhere in it, ignoring case unless exact.
            var startFrom = forward ? lineText.Length : -1;
            if (forward)
            {
                if (metaRegexExt != null)
                {
                    if (metaRegexExt.Matches(lineText).Count == 0)
                    {
                        return false;
                    }
                }
                else if (wildcardRegex != null)
                {
                    if (!wildcardRegex.IsMatch(lineText))
                    {
                        return false;
                    }
                }
                else if (lineText.LastIndexOf(text, exact ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }
            else
            {
                if (metaRegexExt != null)
                {
                    if (metaRegexExt.Matches(lineText).Count == 0)
                    {
                        return false;
                    }
                }
                else if (wildcardRegex != null)
                {
                    if (!wildcardRegex.IsMatch(lineText))
                    {
                        return false;
                    }
                }
                else if (lineText.IndexOf(text, startFrom + 1, exact ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }

            this.SetIndex(line, false, !selectAll);
            return true;
        }

        /// <summary>
        /// Empties the selection and focus. clearCtrl false keeps the Ctrl-picked rows for
        /// MouseSelect to add back, and trigger false lets AddSelection raise a single
        /// SelectionChanged after refilling.
        /// </summary>
        private void ClearSelection(bool trigger, bool clearCtrl)
        {
            if (clearCtrl)
            {
                ctrlSelectedRows.Clear();
            }
            selectedRows.Clear();
            selectedRow = null;
            if (trigger)
            {
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// When the focused row is unselected, focus moves to the first remaining selected row, the
        /// earliest added, or to null when none remain.
        /// </summary>
        private void RemoveSelection(CustomRow row)
        {
            if (selectedRows.Contains(row))
            {
                selectedRows.Remove(row);
            }
            if (ctrlSelectedRows.Contains(row))
            {
                ctrlSelectedRows.Remove(row);
            }

            if (selectedRows.Count == 0)
            {
                selectedRow = null;
            }
            else if (!selectedRows.Contains(selectedRow))
            {
                selectedRow = selectedRows[0];
            }

            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Optionally clears, then adds each row through the single-row overload, which also moves
        /// focus, so focus ends on the last row in the list; SelectionChanged is raised once, even
        /// for an empty list.
        /// </summary>
        private void AddSelection(IList<CustomRow> row, bool clear, bool clearctrl)
        {
            if (clear)
            {
                ClearSelection(false, clearctrl);
            }

            foreach (var t in row)
            {
                AddSelection(t);
            }
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Skips null; a row is added to selectedRows once and only while it belongs to rows, and
        /// becomes the focused row.
        /// </summary>
        private void AddSelection(CustomRow row)
        {
            if (row == null)
            {
                return;
            }
            if (!selectedRows.Contains(row) && rows.Contains(row))
            {
                selectedRows.Add(row);
            }
            selectedRow = row;
        }

        /// <summary>
        /// Drag selection: takes the row under y, or for auto-scroll the one above or below it and
        /// scrolls that into view, then selects the range from lastClick to it plus any Ctrl-picked
        /// rows while keeping focus where it was. Without multi-select, a focused row or an anchor
        /// it only scrolls.
        /// </summary>
        private void MouseSelect(int y, bool up, bool down)
        {
            CustomRow row = GetRowByPoint(y);
            if (row == null)
            {
                return;
            }

            int newIndex = row.Index;
            if (up | down)
            {
                if (up)
                {
                    newIndex--;
                }
                else
                {
                    newIndex++;
                }
                if (newIndex < 0)
                {
                    return;
                }
                // An index equal to the row count passes this check but gives a null row, so the
                // range step below is skipped.
                if (newIndex > rows.Count)
                {
                    return;
                }
                row = GetRowByIndex(newIndex);

                EnsureVisible(newIndex);
            }
            if (!multiSelect || selectedRow == null || row == null || Rows.Count == 0 || lastClick == null)
            {
                return;
            }

            var previousSelectedRow = selectedRow;
            var l1 = Math.Min(lastClick.Index, newIndex);
            var l2 = Math.Max(lastClick.Index, newIndex);
            var selecteRowsList = new List<CustomRow>();
            // Indices outside the rows are dropped; e.g. anchor at row 4 and the pointer on row 9
            // select rows 4 through 9.
            for (var a = l1; a < l2 + 1; a++)
            {
                if (a < 0 || a >= Rows.Count)
                {
                    continue;
                }

                selecteRowsList.Add(this.rows[a]);
            }

            for (var a = 0; a < ctrlSelectedRows.Count; a++)
            {
                if (!selecteRowsList.Contains(ctrlSelectedRows[a]))
                {
                    selecteRowsList.Add(ctrlSelectedRows[a]);
                }
            }

            // clearCtrl false keeps ctrlSelectedRows, and focus is restored afterwards because
            // AddSelection leaves it on the last row added.
            AddSelection(selecteRowsList.ToArray(), true, false);
            selectedRow = previousSelectedRow;
            Invalidate();
        }

        /// <summary>
        /// Pixel width the vertical bar takes from the client area, 0 while hidden.
        /// </summary>
        private int VScrollbarWidth => vScrollBar.Visible ? vScrollBar.Width : 0;

        private void ShowMenu(Point p)
        {
            if (this.ContextMenuStrip != null)
            {
                ContextMenuStrip.Show(this, p);
            }
        }

        /// <summary>
        /// Disposes the old off-screen buffer and allocates one of the current client size, at
        /// least 1 by 1, from the base class's buffer context, then relayouts; skipped after
        /// disposal or before a context exists.
        /// </summary>
        private void ResizeClientBuffer()
        {
            if (this.IsDisposed || BufferedGraphicsContext == null)
            {
                return;
            }
            var w = this.ClientSize.Width;
            var h = this.ClientSize.Height;

            if (BufferedGraphics != null)
            {
                BufferedGraphics.Dispose();
            }

            if (w < 1)
            {
                w = 1;
            }

            if (h < 1)
            {
                h = 1;
            }

            var size = new Rectangle();
            size.X = 0;
            size.Y = 0;
            size.Width = w;
            size.Height = h;

            // MaximumBuffer is raised to the client size so Allocate can serve this size from the
            // context's own buffer.
            BufferedGraphicsContext.MaximumBuffer = new Size(w, h);
            using (var g = this.CreateGraphics())
            {
                BufferedGraphics = BufferedGraphicsContext.Allocate(g, size);
                Utils.Drawing.ResetGraphics(BufferedGraphics.Graphics);
            }
            this.RefreshLayout(true);
        }

        /// <summary>
        /// Moves focus one row from the focused row; with no focus GetIndexByRow gives 0, so
        /// ScrollUp focuses row 0 and ScrollDown focuses row 1.
        /// </summary>
        internal void ScrollUp(bool shift)
        {
            var index = GetIndexByRow(selectedRow);
            SetIndex(index - 1, shift, true);
        }

        internal void ScrollDown(bool shift)
        {
            var index = GetIndexByRow(selectedRow);
            SetIndex(index + 1, shift, true);
        }

        /// <summary>
        /// Moves by LargeChange, the number of rows shown, from the focused row; SetIndex clamps at
        /// either end.
        /// </summary>
        internal void PageDown(bool shift)
        {
            var index = GetIndexByRow(selectedRow);
            SetIndex(index + vScrollBar.LargeChange, shift, true);
        }

        internal void PageUp(bool shift)
        {
            var index = GetIndexByRow(selectedRow);
            SetIndex(index - vScrollBar.LargeChange, shift, true);
        }

        /// <summary>
        /// Sets each visible, enabled auto-expand column to its widest cell, then shares any width
        /// left in the client area among them and returns the total width of visible columns, which
        /// RefreshLayout uses for the horizontal range.
        /// </summary>
        private int UpdateColumnBounds(bool recalcWidth)
        {
            var width = this.ClientSize.Width - VScrollbarWidth - 2;
            var normalWidth = 0;
            var expandedColumns = 0;
            for (var a = 0; a < columns.Count; a++)
            {
                if (!columns[a].Visible || !columns[a].Enabled) continue;
                if (columns[a].AutoExpand)
                {
                    expandedColumns++;
                    //find the column with the most padding
                    var maxWidth = 50;
                    for (var b = 0; b < rows.Count; b++)
                    {
                        var currentWidth = rows[b].Cells.Count > a
                            ? rows[b].Cells[a].Width + (((a + 1) < columns.Count) ? 5 : 0)
                            : 100;
                        if (currentWidth > maxWidth)
                        {
                            maxWidth = currentWidth;
                        }
                    }
                    columns[a].Width = maxWidth;
                }
                normalWidth += columns[a].Width;
            }

            // The surplus is split with integer division by the count of auto-expand columns, each
            // taking that share of what remains; e.g. 100 pixels over 3 columns gives 33, then 22
            // of the remaining 67, then 15 of 45, leaving 30.
            var extraWidth = width - normalWidth;
            if (extraWidth > 0)
            {
                for (var a = 0; a < columns.Count; a++)
                {
                    if (!columns[a].Visible || !columns[a].Enabled || !columns[a].AutoExpand) continue;
                    var perColWidth = extraWidth / expandedColumns;
                    columns[a].Width = columns[a].Width + perColWidth;
                    extraWidth -= perColWidth;
                }
            }
            // Any remainder goes to the rightmost auto-expand column; continuing the example it
            // gets the last 30, so the three columns grow by 33, 22 and 45.
            if (extraWidth > 0)
            {
                for (var a = columns.Count - 1; a >= 0; a--)
                {
                    if (!columns[a].Visible || !columns[a].Enabled || !columns[a].AutoExpand) continue;
                    columns[a].Width = columns[a].Width + extraWidth;
                    break;
                }
            }

            // The total is recomputed after expansion, so it equals the available width whenever
            // an auto-expand column took the surplus.
            normalWidth = 0;
            for (var a = 0; a < columns.Count; a++)
            {
                if (!columns[a].Visible || !columns[a].Enabled) continue;
                normalWidth += columns[a].Width;
            }
            return normalWidth;
        }

        /// <summary>
        /// Clamps index into the rows, then either selects the range from lastClick (shift,
        /// multi-select and an anchor) or makes this row the anchor and selects it, clearing the
        /// others when clear is set; finally focuses it and scrolls it into view.
        /// </summary>
        private void SetIndex(int index, bool shift, bool clear)
        {
            if (index < 0)
            {
                index = 0;
            }
            // E.g. 10 rows and index 12 give 9. On an empty grid the index becomes -1 and the row
            // is null.
            if (index >= rows.Count - 1)
            {
                index = rows.Count - 1;
            }
            var row = GetRowByIndex(index);
            if (shift && multiSelect && lastClick != null)
            {
                var l1 = Math.Min(lastClick.Index, index);
                var l2 = Math.Max(lastClick.Index, index);

                var selectRowList = new List<CustomRow>();
                for (var a = l1; a < l2 + 1; a++)
                {
                    selectRowList.Add(GetRowByIndex(a));
                }

                AddSelection(selectRowList.ToArray(), true, true);
            }
            else
            {
                lastClick = row;
                AddSelection(new CustomRow[] { GetRowByIndex(index) }, clear, true);
            }

            // Focus is set again because the Shift branch leaves it on the range's higher index,
            // which need not be this row.
            selectedRow = row;
            EnsureVisible(index);
        }

        /// <summary>
        /// Row after the focused one, or the row before it when focus is on the last row; null when
        /// it is the only row or is not in rows.
        /// </summary>
        private CustomRow GetNextRow()
        {
            for (var a = this.rows.Count - 1; a > -1; a--)
            {
                if (this.rows[a] != this.selectedRow)
                {
                    continue;
                }

                if ((a + 1) < this.rows.Count)
                {
                    return this.rows[a + 1];
                }

                if ((a - 1) >= 0)
                {
                    return this.rows[a - 1];
                }
            }
            return null;
        }

        /// <summary>
        /// Null for any index outside the rows, so callers can pass raw hit-test results.
        /// </summary>
        private CustomRow GetRowByIndex(int index)
        {
            return (rows.Count > 0 && index > -1 && index < rows.Count) ? rows[index] : null;
        }

        private CustomColumn GetColumnByIndex(int index)
        {
            return index > -1 && Columns.Count > 0 && index < Columns.Count ? Columns[index] : null;
        }

        /// <summary>
        /// Returns 0 for null or a row not in the grid, the same as for the first row.
        /// </summary>
        private int GetIndexByRow(CustomRow row)
        {
            for (var a = 0; a < rows.Count; a++)
            {
                if (row == rows[a])
                {
                    return a;
                }
            }
            return 0;
        }

        /// <summary>
        /// First row from lastIndex onward whose match-column text starts with checkText ignoring
        /// case and doesn't equal the last hit; a negative lastIndex finds nothing.
        /// </summary>
        private int GetNextSearchRow(string checkText, int lastIndex)
        {
            for (var a = lastIndex; a < rows.Count; a++)
            {
                if (lastIndex <= -1)
                {
                    continue;
                }
                if (!rows[a].Cells[this.columnMatch].Text.StartsWith(checkText, StringComparison.OrdinalIgnoreCase) ||
                    Strings.Compare(rows[a].Cells[this.columnMatch].Text, this.lastRow, true))
                {
                    continue;
                }
                return a;
            }
            return -1;
        }

        /// <summary>
        /// Used by OnPaint to decide whether a separator is drawn after a column.
        /// </summary>
        private CustomColumn NextVisibleColumn(int index)
        {
            for (var a = index; a < columns.Count; a++)
            {
                if (columns[a].Visible && columns[a].Enabled)
                {
                    return columns[a];
                }
            }
            return null;
        }

        /// <summary>
        /// Each tick extends the drag selection one row toward the edge the pointer rests on,
        /// reading the pointer's current position.
        /// </summary>
        private void ScrollTimerOnTick(object sender, EventArgs e)
        {
            if (scrollTimerUp)
            {
                if (vScrollBar.Value >= 0)
                {
                    this.MouseSelect(this.PointToClient(MousePosition).Y, true, false);
                }
                else
                {
                    scrollTimer.Stop();
                }
            }
            else
            {
                if (vScrollBar.Value <= this.rows.Count)
                {
                    this.MouseSelect(this.PointToClient(MousePosition).Y, false, true);
                }
                else
                {
                    scrollTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Sums the widths of text runs between formatting codes, measuring each run in the font
        /// style active at that point; color codes with their digits or hex values take no width
        /// and are skipped. The buffer's device context is obtained once and released at the end,
        /// so BufferedGraphics must exist.
        /// </summary>
        private int MeasureStringTags(string line)
        {
            var boldOn = false;
            var italicOn = false;
            var uderlineOn = false;
            var strikethroughOn = false;
            var width = 0;

            var tempStyle = FontStyle;
            var hdc = BufferedGraphics.Graphics.GetHdc();
            var sb = new StringBuilder();
            for (var a = 0; a < line.Length; a++)
            {
                switch (line[a])
                {
                    case (char)IrcFormat.ReverseColor://ignore these codes as it has nothing todo with the width of the text.
                        break;

                    // NormalColor closes the current run and returns to the base font style.
                    case (char)IrcFormat.NormalColor:
                        if (sb.Length > 0)
                        {
                            width += MeasureString(hdc, sb.ToString(), tempStyle).Width;
                            sb.Length = 0;
                        }

                        tempStyle = FontStyle;
                        boldOn = false;
                        italicOn = false;
                        uderlineOn = false;
                        break;

                    case (char)IrcFormat.Color://ignore these codes as it has nothing todo with the width of the text.
                        // Skips one or two digits, then an optional comma with one or two more;
                        // e.g. "4,12" after the code skips those four characters.
                        if (a + 1 < line.Length && Char.IsNumber(line[a + 1]))
                        {
                            a++;
                            if (a + 1 < line.Length && Char.IsNumber(line[a + 1]))
                            {
                                a++;
                            }
                            if (a + 1 < line.Length && line[a + 1] == ',' && a + 2 < line.Length &&
                                Char.IsNumber(line[a + 2]))
                            {
                                a++;
                                a++;
                                if (a + 1 < line.Length && Char.IsNumber(line[a + 1]))
                                {
                                    a++;
                                }
                            }
                        }
                        break;

                    case (char)IrcFormat.RgbBackColour:
                    case (char)IrcFormat.RgbColour:
                        // Skips six hex digits after the code, plus a comma and six more for a
                        // background; a is left on the last digit so the loop's increment moves
                        // past it.
                        if (a + 6 < line.Length && Strings.IsHex(line.Substring(a + 1, 6)))
                        {
                            a++;
                            a += 5;
                            if (a + 1 < line.Length && line[a + 1] == ',' && a + 7 < line.Length &&
                                Strings.IsHex(line.Substring(a + 2, 6)))
                            {
                                a++;
                                a++;
                                a += 5;
                            }
                        }
                        break;

                    case (char)IrcFormat.Bold:
                        if (sb.Length > 0)
                        {
                            width += MeasureString(hdc, sb.ToString(), tempStyle).Width;
                            sb.Length = 0;
                        }

                        // A second Bold closes bold: the bit is removed only when the base style
                        // lacks bold, so a bold base font stays bold; the XOR clears the bit the
                        // earlier OR set.
                        if (boldOn)
                        {
                            if ((FontStyle & FontStyle.Bold) != FontStyle.Bold)
                            {
                                tempStyle ^= FontStyle.Bold;
                            }
                            boldOn = false;
                        }
                        else
                        {
                            tempStyle |= FontStyle.Bold;
                            boldOn = true;
                        }

                        break;

                    case (char)IrcFormat.Italic:
                        if (sb.Length > 0)
                        {
                            width += MeasureString(hdc, sb.ToString(), tempStyle).Width;
                            sb.Length = 0;
                        }

                        if (italicOn)
                        {
                            if ((FontStyle & FontStyle.Italic) != FontStyle.Italic)
                            {
                                tempStyle ^= FontStyle.Italic;
                            }
                            italicOn = false;
                        }
                        else
                        {
                            tempStyle |= FontStyle.Italic;
                            italicOn = true;
                        }

                        break;

                    case (char)IrcFormat.Underline:
                        if (sb.Length > 0)
                        {
                            width += MeasureString(hdc, sb.ToString(), tempStyle).Width;
                            sb.Length = 0;
                        }

                        if (uderlineOn)
                        {
                            if ((FontStyle & FontStyle.Underline) != FontStyle.Underline)
                            {
                                tempStyle ^= FontStyle.Underline;
                            }
                            uderlineOn = false;
                        }
                        else
                        {
                            tempStyle |= FontStyle.Underline;
                            uderlineOn = true;
                        }

                        break;

                    case (char)IrcFormat.Strikethrough:
                        if (sb.Length > 0)
                        {
                            width += MeasureString(hdc, sb.ToString(), tempStyle).Width;
                            sb.Length = 0;
                        }

                        if (strikethroughOn)
                        {
                            if ((FontStyle & FontStyle.Strikeout) != FontStyle.Strikeout)
                            {
                                tempStyle ^= FontStyle.Strikeout;
                            }
                            strikethroughOn = false;
                        }
                        else
                        {
                            tempStyle |= FontStyle.Strikeout;
                            strikethroughOn = true;
                        }

                        break;

                    default:
                        sb.Append(line[a]);
                        break;
                }
            }

            if (sb.Length > 0)
            {
                width += MeasureString(hdc, sb.ToString(), tempStyle).Width;
            }
            BufferedGraphics.Graphics.ReleaseHdc();
            return width;
        }

        /// <summary>
        /// Draws a tag cell left to right: text builds up in sb and is drawn in the current style
        /// and colors whenever a code arrives, advancing x by the measured width. A selected row
        /// uses the selection colors; otherwise reverse mode swaps ForeColor and BackColor, and
        /// plain mode uses the current foreground and background.
        /// </summary>
        private void DrawTags(string line, int x, int y, bool selected)
        {
            var sb = new StringBuilder();
            var col = ForeColor;
            var back = BackColor;
            var boldOn = false;
            var italicOn = false;
            var uderlineOn = false;
            var strikethroughOn = false;
            var tempStyle = FontStyle;
            var haveColor = false;
            var haveBackColor = false;
            var rgb = false;
            var reverseColor = false;
            int width;

            for (var a = 0; a < line.Length; a++)
            {
                switch (line[a])
                {
                    // Reverse toggles on each code; while on, the swapped colors are the control's
                    // defaults, not the colors set by codes.
                    case (char)IrcFormat.ReverseColor:
                        if (sb.Length > 0)
                        {
                            width = MeasureString(sb.ToString(), tempStyle).Width;
                            DrawText(sb.ToString(), x + width, x, y, tempStyle,
                                selected ? selectedBackColor : reverseColor ? ForeColor : back,
                                selected ? selectedForeColor : reverseColor ? BackColor : col);
                            x += width;
                            sb.Length = 0;
                        }

                        reverseColor = !reverseColor;
                        break;

                    // NormalColor resets style, colors and every flag to the control defaults.
                    case (char)IrcFormat.NormalColor:
                        if (sb.Length > 0)
                        {
                            width = MeasureString(sb.ToString(), tempStyle).Width;
                            DrawText(sb.ToString(), x + width, x, y, tempStyle,
                                selected ? selectedBackColor : reverseColor ? ForeColor : back,
                                selected ? selectedForeColor : reverseColor ? BackColor : col);
                            x += width;
                            sb.Length = 0;
                        }
                        tempStyle = FontStyle;
                        col = ForeColor;
                        haveColor = false;
                        boldOn = false;
                        italicOn = false;
                        strikethroughOn = false;
                        uderlineOn = false;
                        haveBackColor = false;
                        rgb = false;
                        back = BackColor;
                        break;

                    case (char)IrcFormat.Bold:
                        if (sb.Length > 0)
                        {
                            width = MeasureString(sb.ToString(), tempStyle).Width;
                            DrawText(sb.ToString(), x + width, x, y, tempStyle,
                                selected ? selectedBackColor : reverseColor ? ForeColor : back,
                                selected ? selectedForeColor : reverseColor ? BackColor : col);
                            x += width;
                            sb.Length = 0;
                        }

                        if (boldOn)
                        {
                            if ((FontStyle & FontStyle.Bold) != FontStyle.Bold)
                            {
                                tempStyle ^= FontStyle.Bold;
                            }
                            boldOn = false;
                        }
                        else
                        {
                            tempStyle |= FontStyle.Bold;
                            boldOn = true;
                        }

                        break;

                    case (char)IrcFormat.Italic:
                        if (sb.Length > 0)
                        {
                            width = MeasureString(sb.ToString(), tempStyle).Width;
                            DrawText(sb.ToString(), x + width, x, y, tempStyle,
                                selected ? selectedBackColor : reverseColor ? ForeColor : back,
                                selected ? selectedForeColor : reverseColor ? BackColor : col);
                            x += width;
                            sb.Length = 0;
                        }

                        if (italicOn)
                        {
                            if ((FontStyle & FontStyle.Italic) != FontStyle.Italic)
                            {
                                tempStyle ^= FontStyle.Italic;
                            }
                            italicOn = false;
                        }
                        else
                        {
                            tempStyle |= FontStyle.Italic;
                            italicOn = true;
                        }

                        break;

                    case (char)IrcFormat.Underline:
                        if (sb.Length > 0)
                        {
                            width = MeasureString(sb.ToString(), tempStyle).Width;
                            DrawText(sb.ToString(), x + width, x, y, tempStyle,
                                selected ? selectedBackColor : reverseColor ? ForeColor : back,
                                selected ? selectedForeColor : reverseColor ? BackColor : col);
                            x += width;
                            sb.Length = 0;
                        }

                        if (uderlineOn)
                        {
                            if ((FontStyle & FontStyle.Underline) != FontStyle.Underline)
                            {
                                tempStyle ^= FontStyle.Underline;
                            }
                            uderlineOn = false;
                        }
                        else
                        {
                            tempStyle |= FontStyle.Underline;
                            uderlineOn = true;
                        }

                        break;

                    case (char)IrcFormat.Strikethrough:
                        if (sb.Length > 0)
                        {
                            width = MeasureString(sb.ToString(), tempStyle).Width;
                            DrawText(sb.ToString(), x + width, x, y, tempStyle,
                                selected ? selectedBackColor : reverseColor ? ForeColor : back,
                                selected ? selectedForeColor : reverseColor ? BackColor : col);
                            x += width;
                            sb.Length = 0;
                        }

                        if (strikethroughOn)
                        {
                            if ((FontStyle & FontStyle.Strikeout) != FontStyle.Strikeout)
                            {
                                tempStyle ^= FontStyle.Strikeout;
                            }
                            strikethroughOn = false;
                        }
                        else
                        {
                            tempStyle |= FontStyle.Strikeout;
                            strikethroughOn = true;
                        }

                        break;

                    case (char)IrcFormat.RgbColour:
                    case (char)IrcFormat.RgbBackColour:
                        if (sb.Length > 0)
                        {
                            width = MeasureString(sb.ToString(), tempStyle).Width;
                            DrawText(sb.ToString(), x + width, x, y, tempStyle,
                                selected ? selectedBackColor : reverseColor ? ForeColor : back,
                                selected ? selectedForeColor : reverseColor ? BackColor : col);
                            x += width;
                            sb.Length = 0;
                        }

                        // A new hex code first drops any earlier foreground, so a cut-off or
                        // invalid code leaves the default color.
                        if (haveColor)
                        {
                            col = ForeColor;
                            haveColor = false;
                        }

                        // Six characters must follow the code; e.g. a code at position 10 in a
                        // 16-character line gives 16 >= 16 and is treated as having no color.
                        if (a + 6 >= line.Length)
                        {
                            continue;
                        }

                        var rgbline = line.Substring(a + 1, 6);
                        if (!Strings.IsHex(rgbline))
                        {
                            continue;
                        }

                        a++;
                        haveColor = true;
                        try
                        {
                            // On a parse failure the flag is cleared and col keeps its previous
                            // value.
                            col = ColorTranslator.FromHtml("#" + rgbline);
                        }
                        catch
                        {
                            haveColor = false;
                        }
                        a += 5;
                        // A background needs a comma right after the six digits plus six more
                        // characters; otherwise only the foreground applies.
                        if (a + 1 >= line.Length || line[a + 1] != ',' || a + 7 >= line.Length)
                        {
                            continue;
                        }

                        rgbline = line.Substring(a + 2, 6);
                        if (!Strings.IsHex(rgbline))
                        {
                            continue;
                        }

                        a++;
                        a++;
                        haveBackColor = true;
                        try
                        {
                            // a now points at the first background digit, so Substring(a, 6) reads
                            // the same six characters checked above.
                            back = ColorTranslator.FromHtml("#" + line.Substring(a, 6));
                        }
                        catch
                        {
                            haveBackColor = false;
                        }
                        // a ends on the last hex digit so the for loop's increment steps past it.
                        a += 5;
                        break;

                    case (char)IrcFormat.Color:
                        if (sb.Length > 0)
                        {
                            width = MeasureString(sb.ToString(), tempStyle).Width;
                            DrawText(sb.ToString(), x + width, x, y, tempStyle,
                                selected ? selectedBackColor : reverseColor ? ForeColor : back,
                                selected ? selectedForeColor : reverseColor ? BackColor : col);
                            x += width;
                            sb.Length = 0;
                        }

                        if (haveColor)
                        {
                            col = ForeColor;
                            haveColor = false;
                        }

                        // One or two digits pick the foreground index and an optional comma with
                        // one or two digits the background index; a bare code with no digit leaves
                        // the default foreground and also clears a background set earlier.
                        var forecolorcode = -1;
                        var backcolorcode = -1;
                        if (a + 1 < line.Length && Char.IsNumber(line[a + 1]))
                        {
                            haveColor = true;
                            a++;
                            if (a + 1 < line.Length && Char.IsNumber(line[a + 1]))
                            {
                                if (!Int32.TryParse(line[a].ToString() + line[a + 1], out forecolorcode))
                                {
                                    forecolorcode = -1;
                                }

                                a++;
                            }
                            else if (!Int32.TryParse(line[a].ToString(), out forecolorcode))
                            {
                                forecolorcode = -1;
                            }

                            if (a + 1 < line.Length && line[a + 1] == ',' && a + 2 < line.Length &&
                                Char.IsNumber(line[a + 2]))
                            {
                                a++;
                                haveBackColor = true;
                                a++;
                                if (a + 1 < line.Length && Char.IsNumber(line[a + 1]))
                                {
                                    if (!Int32.TryParse(line[a].ToString() + line[a + 1], out backcolorcode))
                                    {
                                        backcolorcode = -1;
                                    }

                                    a++;
                                }
                                else if (!Int32.TryParse(line[a].ToString(), out backcolorcode))
                                {
                                    backcolorcode = -1;
                                }
                            }
                        }
                        else if (haveBackColor)
                        {
                            rgb = false;
                            haveBackColor = false;
                            back = BackColor;
                        }

                        if (forecolorcode <= -1)
                        {
                            continue;
                        }

                        // A background index from 0 to 98 sets rgb, which makes GetColor read both
                        // this foreground and background from orgColors; rgb stays set until a
                        // NormalColor code or a bare code that clears the background.
                        if (backcolorcode > -1 && backcolorcode < 99)
                        {
                            rgb = true;
                        }

                        // E.g. the code followed by "4,1" reads indices 4 and 1 from orgColors,
                        // while the code followed by "4" alone reads index 4 from colors unless
                        // rgb is still set.
                        col = GetColor((short)forecolorcode, rgb);
                        if (backcolorcode <= -1)
                        {
                            continue;
                        }

                        back = GetColor((short)backcolorcode, rgb);
                        break;

                    default:
                        sb.Append(line[a]);
                        break;
                }
            }

            // Draws whatever text follows the last code.
            if (sb.Length <= 0)
            {
                return;
            }
            width = MeasureString(sb.ToString(), tempStyle).Width;
            DrawText(sb.ToString(), x + width, x, y, tempStyle,
                selected ? selectedBackColor : reverseColor ? ForeColor : back,
                selected ? selectedForeColor : reverseColor ? BackColor : col);
        }

        /// <summary>
        /// Widest cell in the column plus 8 pixels, but never less than the width passed in, so a
        /// double-click only widens.
        /// </summary>
        private int GetPreferredWidth(int width, int column)
        {
            for (var a = 0; a < Rows.Count; a++)
            {
                if (rows[a].Cells[column].Width + 8 > width)
                {
                    width = rows[a].Cells[column].Width + 8;
                }
            }
            return width;
        }

        /// <summary>
        /// Indices outside the colors list, including every index before UpdateColors has run, fall
        /// back to ForeColor; bbackcolor picks orgColors over colors.
        /// </summary>
        private Color GetColor(short color, bool bbackcolor)
        {
            if (color < 0 || color > colors.Count - 1)
            {
                return ForeColor;
            }

            return !bbackcolor ? colors[color] : orgColors[color];
        }

        /// <summary>
        /// Column definition; hidden or disabled columns are skipped by layout, painting and
        /// hit-testing, while search checks only Visible. Enabled is what the header's context menu
        /// toggles.
        /// </summary>
        internal sealed class CustomColumn
        {
            internal bool Visible = true;
            internal bool Enabled = true;
            internal string Text;
            internal string Name;
            /// <summary>
            /// Width in pixels; UpdateColumnBounds overwrites it for auto-expand columns on every
            /// layout.
            /// </summary>
            internal int Width;
            internal int Padding;
            /// <summary>
            /// AutoExpand columns size to their content and take spare client width, and can't be
            /// resized by dragging or double-clicking.
            /// </summary>
            internal bool AutoExpand;
            /// <summary>
            /// Tags marks cells whose text holds formatting codes, measured by MeasureStringTags
            /// and drawn by DrawTags.
            /// </summary>
            internal bool Tags;
            /// <summary>
            /// Numeric makes SortedColumn sort by each cell's Numeric value instead of its text.
            /// </summary>
            internal bool Numeric;
            internal CustomDataGrid CustomDataGrid;
            private CustomDataGridHeaderAccessibleObject accessibleObject;

            internal CustomColumn(CustomDataGrid customDataGrid)
            {
                this.CustomDataGrid = customDataGrid;
            }

            /// <summary>
            /// Created on first use and reused afterwards.
            /// </summary>
            internal CustomDataGridHeaderAccessibleObject AccessibilityObject
            {
                get
                {
                    if (accessibleObject == null)
                    {
                        accessibleObject = new CustomDataGridHeaderAccessibleObject(this);
                    }
                    return accessibleObject;
                }
            }
        }

        /// <summary>
        /// A row of cells in column order; CustomDataGrid links it to the grid whose rows list
        /// Index searches.
        /// </summary>
        internal sealed class CustomRow
        {
            internal List<CustomRowCell> Cells = new List<CustomRowCell>();
            internal CustomDataGrid CustomDataGrid;
            private CustomDataRowAccessibleObject accessibleObject;

            internal CustomDataRowAccessibleObject AccessibilityObject
            {
                get
                {
                    if (accessibleObject == null)
                    {
                        accessibleObject = new CustomDataRowAccessibleObject(this);
                    }
                    return accessibleObject;
                }
            }

            /// <summary>
            /// Linear search of the grid's sorted rows, so the value changes after sorting and is
            /// -1 for a row not in the grid; range selection calls it per range, so cost grows with
            /// the row count.
            /// </summary>
            internal int Index
            {
                get
                {
                    if (this.CustomDataGrid != null)
                    {
                        for (var a = 0; a < this.CustomDataGrid.rows.Count; a++)
                        {
                            if (this == this.CustomDataGrid.rows[a])
                            {
                                return a;
                            }
                        }
                    }
                    return -1;
                }
            }
        }

        /// <summary>
        /// One cell: Text is shown, Width is its cached measured pixel width for layout, and
        /// Numeric is the sort key when its column is numeric.
        /// </summary>
        internal sealed class CustomRowCell
        {
            internal string Text;
            internal int Width;
            internal long Numeric;
            internal CustomRow CustomRow;
            internal List<string> Cells = new List<string>();

            internal CustomRowCell(CustomRow customRow)
            {
                this.CustomRow = customRow;
            }
        }

        /// <summary>
        /// Ordering used for every sort and insert; descending order comes from swapping the two
        /// rows before comparing, not from negating the result.
        /// </summary>
        internal sealed class SortDataGrid : IComparer<CustomRow>
        {
            internal int SortedColumn
            {
                get => sortedColumn;
                set => sortedColumn = value;
            }

            internal bool SortAscending
            {
                get => sortAscending;
                set => sortAscending = value;
            }

            internal bool Numeric
            {
                set => numeric = value;
            }

            private int sortedColumn;
            private bool sortAscending = true;
            private bool numeric;

            public int Compare(CustomRow x, CustomRow y)
            {
                // A null on either side compares equal.
                if (x == null)
                {
                    return 0;
                }

                if (y == null)
                {
                    return 0;
                }

                // Numeric columns compare the stored long keys and ignore the text.
                if (numeric)
                {
                    var xTemp = sortAscending ? x.Cells[sortedColumn].Numeric : y.Cells[sortedColumn].Numeric;
                    var yTemp = sortAscending ? y.Cells[sortedColumn].Numeric : x.Cells[sortedColumn].Numeric;
                    return xTemp.CompareTo(yTemp);
                }

                // Text is compared run by run: both strings are split into alternating stretches
                // of digits and non-digits, digit stretches are converted with Num.ToInt (default
                // 0) and compared as numbers, others with string.CompareTo; e.g. "item10" splits
                // into "item" and "10". The first unequal pair decides.
                var xt = sortAscending ? x.Cells[sortedColumn].Text : y.Cells[sortedColumn].Text;
                var yt = sortAscending ? y.Cells[sortedColumn].Text : x.Cells[sortedColumn].Text;
                var lx = xt.Length;
                var ly = yt.Length;
                var mark1 = 0;
                var mark2 = 0;

                while ((mark1 < lx) && (mark2 < ly))
                {
                    var ch1 = xt[mark1];
                    var ch2 = yt[mark2];

                    var space1 = new char[lx];
                    var loc1 = 0;
                    var space2 = new char[ly];
                    var loc2 = 0;

                    // A run grows until a character's digit-ness differs from the run's first
                    // character, or the string ends.
                    do
                    {
                        space1[loc1++] = ch1;
                        mark1++;

                        if (mark1 >= lx)
                        {
                            break;
                        }

                        ch1 = xt[mark1];
                    }
                    while (Char.IsDigit(ch1) == Char.IsDigit(space1[0]));

                    do
                    {
                        space2[loc2++] = ch2;
                        mark2++;

                        if (mark2 >= ly)
                        {
                            break;
                        }

                        ch2 = yt[mark2];
                    }
                    while (Char.IsDigit(ch2) == Char.IsDigit(space2[0]));

                    var str1 = new string(space1);
                    var str2 = new string(space2);

                    int result;

                    if (Char.IsDigit(space1[0]) && Char.IsDigit(space2[0]))
                    {
                        var firstNumber = Num.ToInt(str1, 0);
                        var secondNumber = Num.ToInt(str2, 0);
                        result = firstNumber.CompareTo(secondNumber);
                    }
                    else
                    {
                        result = str1.CompareTo(str2);
                    }

                    if (result != 0)
                    {
                        return result;
                    }
                }
                // When every compared pair ties, the length difference decides, so the shorter
                // text sorts first.
                return lx - ly;
            }
        }

        /// <summary>
        /// Carries the column and row under a left click in the row area to CellClick handlers.
        /// </summary>
        internal sealed class CustomCellClickedEventArgs : EventArgs
        {
            private readonly CustomColumn customColumn;
            private readonly CustomRow customRow;

            internal CustomCellClickedEventArgs(CustomColumn customColumn, CustomRow customRow)
            {
                this.customColumn = customColumn;
                this.customRow = customRow;
            }

            internal CustomColumn CustomColumn => customColumn;
            internal CustomRow CustomRow => customRow;
        }
    }
}
