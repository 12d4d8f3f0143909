/*
 * Owner-drawn tree control that lays out nested nodes as rows of equal height, paints them into
 * its own back buffer, and handles selection, keyboard navigation, type-ahead search, drag and
 * drop, and an optional border drawn in the non-client area. RefreshLayout uses UpdateNodeBounds
 * to walk the expanded nodes depth-first, giving each row a location and counting the rows, then
 * sizes the scrollbars. The vertical scrollbar value counts rows, and FirstVisibleNode turns it
 * into topNode, which is where DrawRecursive starts painting. GetNodeAt, ArrowClicked,
 * GetNodeIndex and the Prev/Next walks repeat the same depth-first order and skip the children of
 * collapsed nodes, so they must stay in step with each other. Every selection change goes through
 * AddSelection, RemoveSelection or ClearSelection, which keep selectedNode inside selectedNodes
 * and raise AfterSelect. OnResize allocates the buffer that OnPaint and DrawNode draw into.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZensaLix.GUI.Accessibility;
using ZensaLix.Options;
using ZensaLix.Utils;
using WM = ZensaLix.GUI.Controls.WindowsMessages;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// Rows are NodeHeight pixels tall and have no gaps between them, so a row's place in the
    /// depth-first order of expanded nodes times NodeHeight gives its vertical offset in the
    /// content.
    /// </summary>
    internal class CustomTreeview2 : DrawTextControl
    {
        /// <summary>
        /// The constructor fills it with the four arrow images, and callers can add images that
        /// rows look up by ImageKey when ShowIcons is on. Keys compare ignoring case, so "Arrow"
        /// and "arrow" are the same entry.
        /// </summary>
        private readonly Dictionary<string, Image> imageList = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Never drawn itself; its Nodes list holds the top-level rows, and the Nodes property, the
        /// multi-select index keys, drag checks and SelectAll all work on that top-level list.
        /// </summary>
        private readonly TreebarNode root = new TreebarNode();
        /// <summary>
        /// Together with selectedNode: AddSelection and RemoveSelection keep selectedNode either
        /// null or a member of this list, and DrawNode highlights every member.
        /// </summary>
        private readonly List<TreebarNode> selectedNodes = new List<TreebarNode>();
        private readonly ToolTip toolTip = new ToolTip();
        /// <summary>
        /// Size of the box centred on a mouse-down point; the pointer has to leave this box before
        /// OnMouseMove starts a drag.
        /// </summary>
        private readonly Size dragSize = SystemInformation.DragSize;
        private readonly VScrollBar vScrollBar;
        private readonly HScrollBar hScrollBar;
        /// <summary>
        /// Extra pixels added to LineHeight for each row; with LineHeight 15 every row is 21 pixels
        /// tall, and half of the spacing goes above the text.
        /// </summary>
        private int nodeSpacing = 6;
        /// <summary>
        /// Records whether the layout needs vertical scrolling, even when showVerticalScroll keeps
        /// the bar itself hidden; RelativeHeight applies the scroll offset only while this is true.
        /// </summary>
        private bool vScrollbarVisible;
        private bool hScrollbarVisible;
        /// <summary>
        /// First row painted at the top of the client area; it is recomputed from the scroll value
        /// after each layout and each vertical scroll.
        /// </summary>
        private TreebarNode topNode;
        /// <summary>
        /// While true, RefreshLayout returns at once, so the recursive UpdateFonts can re-measure
        /// every node and lay out only once at the end.
        /// </summary>
        private bool blockUpdates;
        /// <summary>
        /// Number of rows in the expanded tree, counted by UpdateNodeBounds; it becomes the
        /// vertical scrollbar's Maximum and drives the scroll limits.
        /// </summary>
        private int visibleNodesCount;
        private bool showHorizontalScroll;
        private bool showVerticalScroll = true;
        private TreebarShowMode showMode;
        private bool showIcons = false;
        private bool showTooltips = true;
        private Image customBackgroundImage;
        private ImageLayout customBackgroundImageLayout = ImageLayout.Stretch;
        private Image cachedBackgroundImage;
        private bool multiSelect;
        private TreebarNode selectedNode;
        private Point lastLocation = Point.Empty;
        private TreebarNode lastClick;
        private bool drawBorder;
        private bool sorted;
        private Rectangle dragBounds = Rectangle.Empty;
        private TreebarNode lastToolTipNode;
        /// <summary>
        /// These two hold the first and last rows of the latest layout pass; Home and End select
        /// them when multiSelect is off.
        /// </summary>
        private TreebarNode firstVisibieNode;
        private TreebarNode lastVisibieNode;
        private bool isDragging;
        /// <summary>
        /// Row under the pointer during a drag over this control; DrawNode outlines it with a focus
        /// rectangle.
        /// </summary>
        private TreebarNode dragHoverNode;
        private TreebarNode hoverNode;
        /// <summary>
        /// Keyboard cursor that Ctrl+Up and Ctrl+Down move in multi-select mode without changing
        /// the selection; Space adds it to the selection, and any selection change clears it.
        /// </summary>
        private TreebarNode keyHoverNode;
        private bool removeUpdateSelection = true;
        private bool showArrows = true;
        private bool expandFoldersOnFocus = true;
        /// <summary>
        /// 0 shows no close icon, 1 shows it only on the hovered row, 2 on every row, and 3 only on
        /// the selected row, as DrawNode and CloseIconClicked read it.
        /// </summary>
        private int showCloseIcon;
        /// <summary>
        /// Type-ahead state for OnKeyPress: the time of the last key, the text typed so far, the
        /// last character, the text last searched for, and the node that search found.
        /// </summary>
        private int lastTick;
        private string nodeMatch = string.Empty;
        private string lastnickchar = string.Empty;
        private string lastNodeMatchCheck = string.Empty;
        private TreebarNode lastNodeMatch;
        private Color selectedBackgroundColor = ThemeColors.Highlight;
        private Color selectedTextColor = ThemeColors.HighlightText;
        /// <summary>
        /// Thickness of each border side, set by WmNccalcsize and read by WmNcpaint to exclude the
        /// client area from border painting.
        /// </summary>
        private NativeMethods.Rect borderRect;
        private bool alwaysShowTooltips;
        private bool allowMoveNodes;

        internal event EventHandler<TreebarEventArgs> OnAfterExpand;
        internal event EventHandler<TreebarEventArgs> OnAfterCollapse;
        internal event EventHandler<TreebarEventArgs> OnNodeDoubleClick;
        internal event EventHandler<TreebarEventArgs> AfterSelect;
        internal event EventHandler<TreebarEventArgs> OnCloseIconClick;
        internal event EventHandler<TreebarDrawNodeEventArgs> OnDrawNode;

        /// <summary>
        /// Gap in pixels between the arrow or icon column and the start of the text; both layout
        /// and drawing add it.
        /// </summary>
        internal const int TextBorder = 3;

        internal CustomTreeview2()
        {
            Name = "Treebar";
            root.Treebar = this;
            root.Nodes = new TreeNodeList(root);
            BackColor = ThemeColors.Window;

            // Both scrollbars are child controls docked to the right and bottom edges; they start
            // hidden, and RefreshLayout decides when they show.
            vScrollBar = new VScrollBar
                         {
                             Width = SystemInformation.VerticalScrollBarWidth,
                             Parent = this,
                             Visible = false,
                             SmallChange = 1
                         };
            vScrollBar.ValueChanged += VScrollBarOnValueChanged;
            vScrollBar.Minimum = 0;
            vScrollBar.Dock = DockStyle.Right;

            hScrollBar = new HScrollBar
                         {
                             Height = SystemInformation.HorizontalScrollBarHeight,
                             Parent = this,
                             Visible = false,
                             SmallChange = 1
                         };
            hScrollBar.ValueChanged += HScrollBarOnValueChanged;
            hScrollBar.Minimum = 0;
            hScrollBar.Dock = DockStyle.Bottom;

            // Built-in double buffering is turned off because OnPaint draws every row into the
            // control's own BufferedGraphics and renders it in one step. Opaque and
            // AllPaintingInWmPaint, together with WndProc ignoring WM_ERASEBKGND, keep the
            // background from being erased separately, which would flicker.
            SetStyle(
                ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw |
                ControlStyles.SupportsTransparentBackColor  | ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
            SetStyle(ControlStyles.DoubleBuffer, false);
            UpdateStyles();

            // Passes the inherited font to SetFont as name, size and numeric style joined by
            // commas, the string form that Fonts.ParseFont reads.
            SetFont(Font.Name + "," + Font.Size + "," + (int)Font.Style);

            imageList.Clear();
            imageList.Add("arrow",       Properties.Resources.arrow);
            imageList.Add("arrow_white", Properties.Resources.arrow_white);
            imageList.Add("right",       Properties.Resources.right);
            imageList.Add("right_white", Properties.Resources.right_white);

            AccessibleName = "TreeView";

            // ResizeBackgroundImage does nothing while the control is hidden, so the cached image
            // is rebuilt once the control becomes visible.
            VisibleChanged += (a, b) => { ResizeBackgroundImage(); };
        }

        public new Color BackColor
        {
            get => base.BackColor;
            set
            {
                base.BackColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Setting the font re-measures LineHeight from the height of a "W", then UpdateFonts
        /// re-measures every node and lays out again, because NodeHeight and all row positions
        /// depend on it.
        /// </summary>
        public new Font Font
        {
            get => base.Font;
            set
            {
                base.Font = value;
                using (Graphics g = CreateGraphics())
                {
                    LineHeight =  (int)g.MeasureString("W", base.Font).Height;
                }
                UpdateFonts();
            }
        }

        internal bool AllowMoveNodes  { get => allowMoveNodes; set => allowMoveNodes = value; }
        internal bool AlwaysShowTooltips { get => alwaysShowTooltips; set => alwaysShowTooltips = value; }

        internal static int IconSize = 16;

        /// <summary>
        /// A static initializer runs once, when the type is initialized, from IconSize's starting
        /// value of 16, so this field is 18 and does not change if IconSize is set later.
        /// </summary>
        internal static int IconSizeBorder =  IconSize + 2;

        internal Dictionary<string, Image> ImageList => imageList;

        internal TreebarNode Root => root;

        internal TreeNodeList Nodes => root.Nodes;

        /// <summary>
        /// The setter replaces the whole selection with the one node. Setting null clears the
        /// selection, raises AfterSelect with null, and leaves nothing selected.
        /// </summary>
        internal TreebarNode SelectedNode
        {
            get => selectedNode;
            set => AddSelection(new[] { value }, true);
        }

        internal TreebarNode HoverNode => hoverNode;

        internal Color SelectedBackgroundColor { get => selectedBackgroundColor; set => selectedBackgroundColor = value; }

        internal Color SelectedTextColor { get => selectedTextColor; set => selectedTextColor = value; }

        internal bool ExpandFoldersOnFocus { get => expandFoldersOnFocus; set => expandFoldersOnFocus = value; }

        internal bool RemoveUpdateSelection { get => removeUpdateSelection; set => removeUpdateSelection = value; }

        internal int ShowCloseIcon
        {
            get => showCloseIcon;
            set
            {
                if (showCloseIcon == value) { return; }
                showCloseIcon = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Row pitch in pixels: the measured line height plus spacing, for example 15 + 6 = 21.
        /// </summary>
        internal int NodeHeight => LineHeight + NodeSpacing;

        internal int NodeSpacing { get => nodeSpacing; set
        {
            int prevNodeSpacing = nodeSpacing;
            nodeSpacing = value;
            if (prevNodeSpacing != nodeSpacing) { RefreshLayout(); }
        }}

        internal bool ShowTooltips { get => showTooltips; set => showTooltips = value; }

        internal bool ShowIcons { get => showIcons; set
        {
            bool prevShowIcons = showIcons;
            showIcons = value;
            if (prevShowIcons != showIcons) { RefreshLayout(); }
        }}

        internal bool IsDragging => isDragging;

        /// <summary>
        /// Returns the copy resized to the client area by ResizeBackgroundImage, not the image set
        /// through CustomBackgroundImage.
        /// </summary>
        public override Image BackgroundImage => cachedBackgroundImage;

        internal Image CustomBackgroundImage { set => customBackgroundImage = value; }

        internal ImageLayout CustomBackgroundImageLayout { set => customBackgroundImageLayout = value; }

        internal bool DrawBorder { get => drawBorder; set
        {
            bool prevDrawBorder = drawBorder;
            drawBorder = value;
            if (prevDrawBorder != drawBorder) { RefreshLayout(); }
        }}

        internal bool Sorted { set
        {
            bool prevSorted = sorted;
            sorted = value;
            if (prevSorted != sorted) { Sort(); }
        }}

        internal bool MultiSelect { set => multiSelect = value; }

        internal List<TreebarNode> SelectedNodes => selectedNodes;

        /// <summary>
        /// Each of these subtracts a scrollbar only while the scrollbar is actually visible, so hit
        /// bands and the close-icon column line up with the painted area.
        /// </summary>
        internal int ClientHeight
        {
            get
            {
                if (hScrollBar.Visible) { return ClientSize.Height - hScrollBar.Height; }
                return ClientSize.Height;
            }
        }

        internal int ClientWidth
        {
            get
            {
                if (vScrollBar.Visible) { return ClientSize.Width - vScrollBar.Width; }
                return ClientSize.Width;
            }
        }

        /// <summary>
        /// Falls back to the first top-level node when no layout has set topNode yet; it stays null
        /// only while the list is empty.
        /// </summary>
        private TreebarNode TopNode
        {
            get
            {
                if (topNode == null && Nodes.Count > 0) { topNode = Nodes[0]; }
                return topNode;
            }
        }

        /// <summary>
        /// Pixel offset at which row walks start: the scroll value times NodeHeight, negated. For
        /// example, value 3 and NodeHeight 21 give -63, so the fourth row lands at y 0. It is 0
        /// when no vertical scrolling is needed.
        /// </summary>
        internal int RelativeHeight
        {
            get
            {
                int pos = vScrollBar.Value;
                return 0 - (vScrollbarVisible && pos > -1 ? pos * NodeHeight : 0);
            }
        }

        internal VScrollBar VScrollBar => vScrollBar;

        internal HScrollBar HScrollBar => hScrollBar;

        internal TreebarShowMode ShowMode { get => showMode; set
        {
            TreebarShowMode prevShowMode = showMode;
            showMode = value;
            if (prevShowMode != showMode) { RefreshLayout(); }
        }}

        internal bool ShowArrows { get => showArrows; set
        {
            if (value == showArrows) { return; }
            showArrows = value;
            RefreshLayout();
        }}

        internal bool ShowVerticalScrollbar { set
        {
            bool prevShowVerticalScroll = showVerticalScroll;
            showVerticalScroll = value;
            if (prevShowVerticalScroll != showVerticalScroll) { RefreshLayout(); }
        }}

        internal bool ShowHorizontalScrollbar { set
        {
            bool prevShowHorizontalScroll = showHorizontalScroll;
            showHorizontalScroll = value;
            if (prevShowHorizontalScroll != showHorizontalScroll) { RefreshLayout(); }
        }}

        internal void SetFont(string font)
        {
            // Check if font has changed
            FontItem currFont = Fonts.ParseFont(font);
            bool fontChanged = !Strings.Compare(currFont.Name, FontName, false) ||
                               currFont.Size != FontSize || currFont.FontStyle != FontStyle;
            // Create the new font
            CreateFont(font);
            if (!fontChanged) { return; }
            UpdateFonts();
        }

        internal void Add(string name, string text)
        {
            TreebarNode node    = new TreebarNode();
            node.Name           = name;
            node.Text           = text;
            node.ToolTipText    = text;
            node.FontStyle      = FontStyle;
            node.ForeColor      = ThemeColors.WindowText;
            Nodes.Add(node);
        }

        internal void AddRange(TreebarNode[] nodes)
        {
            Nodes.AddRange(nodes);
        }

        /// <summary>
        /// Lays out all expanded rows, chooses which scrollbars to show, sets their ranges and the
        /// top row, then repaints. It does nothing while blockUpdates is set.
        /// </summary>
        internal void RefreshLayout()
        {
            if (blockUpdates) { return; }
            int totalNodeDisplayWidth = UpdateNodeBounds();
            // sbV is the number of whole rows that fit in the full height, and sbH the number that
            // fit once a horizontal bar takes its height. For example, 210 px, a 17 px bar and 21
            // px rows give sbV 10 and sbH 9.
            int sbV = ClientSize.Height / NodeHeight;
            int sbH = (ClientSize.Height - hScrollBar.Height) / NodeHeight;
            if (sbV < 0) { sbV = 0; }
            if (sbH < 0) { sbH = 0; }
            bool verticalBar = (sbV > 0) && visibleNodesCount > sbV;
            bool verticalBarH = (sbH > 0) && visibleNodesCount > sbH;
            bool horizontalBar = totalNodeDisplayWidth > ClientSize.Width;
            bool horizontalBarV = totalNodeDisplayWidth > ClientSize.Width - vScrollBar.Width;
            // LargeChange is one more than a page of rows, so with Maximum set to the row count,
            // the largest reachable value (Maximum - LargeChange + 1) shows the last page exactly.
            // For example, 30 rows and 10 fitting give LargeChange 11 and a top value of at most
            // 20, which shows rows 20 to 29.
            int largeChange = Math.Min(visibleNodesCount, sbV) + 1;
            // Both bars are needed when either dimension overflows and the space taken by the
            // other bar makes the second overflow too. In that case the page size is based on sbH,
            // because the horizontal bar shortens the area.
            if (showHorizontalScroll &&
                    ((verticalBar && horizontalBar) || (verticalBar && horizontalBarV) ||
                     (horizontalBar && verticalBarH)))
            {
                if (vScrollBar.Visible != showVerticalScroll) { vScrollBar.Visible = showVerticalScroll; }
                largeChange = Math.Min(visibleNodesCount, sbH) + 1;
                vScrollbarVisible = true;
                if (hScrollBar.Visible != showHorizontalScroll) { hScrollBar.Visible = showHorizontalScroll; }
                // The horizontal range is in pixels and includes the vertical bar's width while it
                // is shown, so content hidden behind that bar can still be scrolled into view.
                hScrollBar.Maximum = totalNodeDisplayWidth + (vScrollBar.Visible ? vScrollBar.Width : 0) ;
                hScrollBar.LargeChange = ClientSize.Width < 0 ? 0 : ClientSize.Width;
                hScrollbarVisible = showHorizontalScroll;
            }
            else if (verticalBar)
            {
                if (vScrollBar.Visible != showVerticalScroll) { vScrollBar.Visible = showVerticalScroll; }
                vScrollbarVisible = true;
                if (hScrollBar.Visible) { hScrollBar.Visible = false; }
                hScrollBar.Maximum = 0;
                hScrollbarVisible = false;
            }
            else if (horizontalBar && showHorizontalScroll)
            {
                if (vScrollBar.Visible) { vScrollBar.Visible = false; }
                vScrollbarVisible = false;
                if (hScrollBar.Visible != showHorizontalScroll) { hScrollBar.Visible = showHorizontalScroll; }
                hScrollBar.Maximum = totalNodeDisplayWidth;
                hScrollBar.LargeChange = ClientSize.Width < 0 ? 0 : ClientSize.Width;
                hScrollbarVisible = showHorizontalScroll;
            }
            else
            {
                if (vScrollBar.Visible) { vScrollBar.Visible = false; }
                vScrollbarVisible = false;
                if (hScrollBar.Visible) { hScrollBar.Visible = false; }
                hScrollBar.Maximum = 0;
                hScrollbarVisible = false;
            }
            // The vertical range is set in every branch, even when no bar shows, so scroll
            // arithmetic elsewhere always reads current values.
            vScrollBar.Maximum = visibleNodesCount;
            vScrollBar.LargeChange = largeChange < 0 ? 0 : largeChange;
            vScrollBar.Minimum = 0;
            // The row count or the scroll range may have changed, so the top row is derived again
            // from the current scroll value.
            topNode = FirstVisibleNode();
            Invalidate();
        }

        /// <summary>
        /// Moves down one page (LargeChange - 1 rows), capped at the largest reachable value. With
        /// LargeChange 11 and Maximum 30, value 0 becomes 10, and value 15 would become 25 but is
        /// capped to 20.
        /// </summary>
        internal void ScrollPageDown()
        {
            int newValue = vScrollBar.Value + vScrollBar.LargeChange - 1;
            if (newValue > vScrollBar.Maximum - vScrollBar.LargeChange + 1) { newValue = vScrollBar.Maximum - vScrollBar.LargeChange + 1; }
            vScrollBar.Value = Num.Between(newValue, vScrollBar.Minimum, vScrollBar.Maximum);
        }

        /// <summary>
        /// Moves up one page of LargeChange - 1 rows and clamps at the minimum; for example, value
        /// 4 with LargeChange 11 goes to 0.
        /// </summary>
        internal void ScrollPageUp()
        {
            int newValue = vScrollBar.Value - vScrollBar.LargeChange + 1;
            vScrollBar.Value = Num.Between(newValue, vScrollBar.Minimum, vScrollBar.Maximum);
        }

        /// <summary>
        /// Rebuilds the cached background from the custom image with the chosen layout and
        /// BackColor against the client rectangle. While the control is hidden or has no area, the
        /// cached image is left unchanged.
        /// </summary>
        internal void ResizeBackgroundImage()
        {
            if (ClientSize.Width < 1 || ClientSize.Height < 1 || !Visible) { return; }
            if (customBackgroundImage == null) { cachedBackgroundImage = null; return; }
            cachedBackgroundImage = Drawing.ResizeImage(customBackgroundImage, BackColor,
                                                        customBackgroundImageLayout, ClientRectangle, ClientRectangle);
            Invalidate();
        }

        internal void RaiseOnAfterExpand(object sender, TreebarEventArgs e)
        {
            if (OnAfterExpand != null) { OnAfterExpand.Invoke(sender, e); }
        }

        internal void RaiseOnAfterCollapse(object sender, TreebarEventArgs e)
        {
            if (OnAfterCollapse != null) { OnAfterCollapse.Invoke(sender, e); }
        }

        internal void Sort()
        {
            Nodes.Sort();
        }

        /// <summary>
        /// Left x of a row's icon or text. In tree mode it is IconSize times the depth, plus one
        /// column for arrows. For example, with arrows on, a node whose Parent chain has two links
        /// before null gets level 3, so x is 48 minus the horizontal scroll.
        /// </summary>
        internal int GetNodePos(TreebarNode node)
        {
            if (showMode == TreebarShowMode.Flat)
            {
                if (!hScrollBar.Visible) { return 0; }
                return hScrollBar.Value;
            }
            int level = showArrows ? 1 : 0;
            for (TreebarNode p = node; p.Parent != null; p = p.Parent) { level++; }
            int pos = level * IconSize;
            if (hScrollBar.Visible) { pos -= hScrollBar.Value; }
            return pos;
        }

        internal TreebarNode GetNodeAt(Point p)
        {
            int relativeHeight = RelativeHeight;
            return GetNodeAt(p.Y, Nodes, ref relativeHeight);
        }

        internal bool ArrowClicked(Point p)
        {
            int relativeHeight = RelativeHeight;
            return ArrowClicked(p, Nodes, ref relativeHeight, 0);
        }

        /// <summary>
        /// Hit test for the close icon: a strip IconSizeBorder pixels wide at the right edge of the
        /// area left of the vertical bar. Mode 3 limits it to the selected node; mode 1 does not
        /// check hover here.
        /// </summary>
        internal bool CloseIconClicked(TreebarNode node, int x)
        {
            if (node == null || showCloseIcon == 0) { return false; }
            if (showCloseIcon == 3 && node != selectedNode) { return false; }
            return x >= ClientWidth - IconSizeBorder && x < ClientWidth;
        }

        /// <summary>
        /// Adds every top-level node not yet selected, keeping the existing selection. If all are
        /// already selected, the empty add still raises AfterSelect.
        /// </summary>
        internal void SelectAll()
        {
            if (!multiSelect) { return; }
            List<TreebarNode> nodes = new List<TreebarNode>();
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (selectedNodes.Contains(Nodes[i])) { continue; }
                nodes.Add(Nodes[i]);
            }
            AddSelection(nodes.ToArray(), false);
            Invalidate();
        }

        protected override AccessibleObject CreateAccessibilityInstance()
        {
            return new CustomTreeviewAccessibleObject(this);
        }

        /// <summary>
        /// A mouse activation takes keyboard focus before normal processing, so clicking the
        /// control lets it receive key events.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)WM.WM_MOUSEACTIVATE)
            {
                if (CanFocus && !Focused) { Focus(); }
            }
            switch (m.Msg)
            {
            // With a border, the client rectangle is shrunk here and the default handling is
            // skipped, so Windows leaves a strip for WmNcpaint to paint.
            case (int)WM.WM_NCCALCSIZE:
                if (!drawBorder) { break; }
                WmNccalcsize(ref m);
                return;
            // Swallowed because OnPaint clears the whole buffer itself; erasing here would cause
            // flicker.
            case (int)WM.WM_ERASEBKGND:
                return;
            default:
                // The border is painted only while the window handle is alive; otherwise default
                // non-client painting runs.
                if (m.Msg == (int)WM.WM_NCPAINT) {
                    if (drawBorder && !IsDisposed && !Disposing && IsHandleCreated) {
                        WmNcpaint(ref m);
                        return;
                    }
                }
                break;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// A repaint is needed only in hover mode, where leaving removes the close icon from the
        /// row that was hovered.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (showCloseIcon == 1 && hoverNode != null) { hoverNode = null; Invalidate(); }
            else { hoverNode = null; }
            if (Cursor != Cursors.Arrow) { Cursor = Cursors.Arrow; }
        }

        /// <summary>
        /// Drag state always ends on mouse-up. The rest only applies with multiSelect, where a
        /// plain click that left a multi-selection in place on mouse-down now narrows it to the
        /// clicked row.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            isDragging = false;
            dragBounds = Rectangle.Empty;
            if (!multiSelect) { return; }
            if (e.Button == MouseButtons.Left)
            {
                TreebarNode node = GetNodeAt(new Point(0, e.Y));
                if (node == null) { return; }
                // Close-icon clicks raise OnCloseIconClick only from here, which is after the
                // early return for single-select mode.
                if (showCloseIcon != 0 && CloseIconClicked(node, e.X)) { OnCloseIconClick?.Invoke(this, new TreebarEventArgs(node)); return; }
                bool shift = (ModifierKeys & Keys.Shift) != 0;
                bool control = (ModifierKeys & Keys.Control) != 0;
                if (!shift && !control) { lastClick = node; AddSelection(new[] { node }, true); }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            dragBounds = Rectangle.Empty;
            TreebarNode node = GetNodeAt(new Point(0, e.Y));
            if (node == null) { return; }
            if (e.Button == MouseButtons.Right)
            {
                if (!selectedNodes.Contains(node)) { AddSelection(new[] { node }, true); }
            }
            else if (e.Button == MouseButtons.Left && node.Nodes.Count > 0 && ArrowClicked(new Point(e.X, e.Y)))
            {
                // A left click in the arrow column of a row with children only toggles it;
                // selection and drag setup are skipped.
                node.Collapsed = !node.Collapsed;
            }
            else
            {
                if (e.Button == MouseButtons.Left && CloseIconClicked(node, e.X)) { return; }
                bool shift = (ModifierKeys & Keys.Shift) != 0;
                bool control = (ModifierKeys & Keys.Control) != 0;
                // Ctrl toggles the clicked row but never removes the last selected row. Shift
                // selects the span between the anchor in lastClick and the clicked row, reading
                // rows by Index from the top-level list; for example, anchor 2 and click 5 select
                // rows 2 to 5. The anchor stays put.
                if ((shift || control) && multiSelect)
                {
                    if (control)
                    {
                        if (selectedNodes.Contains(node))
                        {
                            if (selectedNodes.Count > 1) { RemoveSelection(node); }
                        }
                        else
                        {
                            AddSelection(new [] { node }, false);
                        }
                    }
                    else if (lastClick != null)
                    {
                        int s = Math.Min(lastClick.Index, node.Index), f = Math.Max(lastClick.Index, node.Index);
                        List<TreebarNode> nodesToAdd = new List<TreebarNode>();
                        for (int i = s; i < f + 1; i++) { nodesToAdd.Add(Nodes[i]); }
                        AddSelection(nodesToAdd.ToArray(), true);
                    }
                }
                else
                {
                    // When two or more rows are selected, a plain press keeps them, so the whole
                    // group can be dragged; OnMouseUp narrows the selection if no drag started.
                    if (selectedNodes.Count < 2)
                    {
                        lastClick = node;
                        AddSelection(new[] { node }, true);
                    }
                }
                // A box of the system drag size centred on the press point; OnMouseMove starts a
                // drag once the pointer leaves it.
                dragBounds = new Rectangle(new Point(e.X - dragSize.Width / 2, e.Y - dragSize.Height / 2), dragSize);
            }
            Invalidate();
        }

        /// <summary>
        /// Accepts a move only for a TreebarNode array whose every node is a top-level node of this
        /// control. It then tracks the row under the pointer and scrolls one row when the pointer
        /// sits on the first or last visible row.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            if (AllowDrop && AllowMoveNodes)
            {
                TreebarNode[] arr = e.Data.GetData(typeof(TreebarNode[])) as TreebarNode[];
                if (arr == null || arr.Length == 0) { e.Effect = DragDropEffects.None; return; }
                for (int i = 0; i < arr.Length; i++)
                {
                    if (!Nodes.Contains(arr[i])) { e.Effect = DragDropEffects.None; return; }
                }
                e.Effect = DragDropEffects.Move;
                // DragEventArgs coordinates are screen coordinates, so they are converted before
                // hit testing; only Y matters to GetNodeAt.
                dragHoverNode = GetNodeAt(PointToClient(new Point(0, e.Y)));
                TreebarNode hovernode = GetNodeAt(PointToClient(new Point(e.X, e.Y)));
                if (hovernode != null)
                {
                    if (hovernode == topNode && hovernode.PrevNode != null) { EnsureVisible(hovernode.PrevNode); }
                    else
                    {
                        // The bottom row is found by adding the rows that fit to the top node's
                        // Index, which matches screen rows when the rows are a flat top-level
                        // list.
                        int visibleCount = ClientHeight / NodeHeight;
                        if (hovernode.NextNode != null && TopNode != null && hovernode.Index == TopNode.Index + visibleCount)
                        {
                            EnsureVisible(hovernode.NextNode);
                        }
                    }
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Updates the tooltip, the hover row, the cursor over the close icon, and starts a drag
        /// once the pointer leaves the press box.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            TreebarNode node = GetNodeAt(new Point(0, e.Y));
            // Tooltips are skipped while the mouse is captured (a button is held) and when the
            // pointer has not moved.
            if (showTooltips && !Capture && e.Location != lastLocation)
            {
                lastLocation = e.Location;
                // A tooltip shows only for a row whose right edge reaches ClientWidth, meaning its
                // text is cut off, unless alwaysShowTooltips is set, and never for a row with
                // neither tooltip text nor text.
                if (node == null || (string.IsNullOrEmpty(node.ToolTipText) && string.IsNullOrEmpty(node.Text)) ||
                    (node.Bounds.X + node.Bounds.Width < ClientWidth && !alwaysShowTooltips))
                {
                    toolTip.SetToolTip(this, string.Empty);
                    lastToolTipNode = null;
                }
                else if (node != lastToolTipNode || !toolTip.Active)
                {
                    // The tooltip is cleared first so it shows again for the new row instead of
                    // keeping the old popup.
                    toolTip.SetToolTip(this, string.Empty);
                    toolTip.SetToolTip(this, string.IsNullOrEmpty(node.ToolTipText) ? node.Text : node.ToolTipText);
                    lastToolTipNode = node;
                }
            }
            if (ShowCloseIcon == 1 && node != hoverNode)
            {
                hoverNode = node;
                Invalidate();
            }
            else
            {
                hoverNode = node;
            }
            if (CloseIconClicked(node, e.X))
            {
                if (Cursor != Cursors.Hand) { Cursor = Cursors.Hand; }
            }
            else
            {
                if (Cursor != Cursors.Arrow) { Cursor = Cursors.Arrow; }
            }
            // Drag starts only with the left button held, a press box set by OnMouseDown, a single
            // click, and something selected.
            if (AllowDrop && e.Button == MouseButtons.Left && Capture && dragBounds != Rectangle.Empty &&
                e.Clicks < 2 && !dragBounds.Contains(e.X, e.Y) && selectedNodes.Count > 0)
            {
                isDragging = true;
                dragBounds = Rectangle.Empty;
                // DoDragDrop blocks until the drop ends, so isDragging stays true for the whole
                // drag, and AddSelection and RemoveSelection ignore calls during it.
                DoDragDrop(selectedNodes.ToArray(), DragDropEffects.Move);
                isDragging = false;
                dragHoverNode = null;
                Invalidate();
            }
        }

        /// <summary>
        /// Paints in one pass: clear the buffer, lay the cached background at the origin, draw rows
        /// from TopNode down, then copy the buffer to the screen. Errors from the buffer are
        /// swallowed or logged so a bad frame does not throw out of WM_PAINT.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                BufferedGraphics.Graphics.Clear(BackColor);
            }
            catch
            {
            }
            if (cachedBackgroundImage != null)
            {
                try
                {
                    BufferedGraphics.Graphics.DrawImageUnscaled(cachedBackgroundImage, 0, 0);
                }
                catch (Exception err)
                {
                    Tools.SDebug("Treebar error1; " + err.Message);
                }
            }

            // h is the running y of the next row, starting at the top; nodefound turns true once
            // the walk reaches TopNode.
            int h = 0;
            bool nodefound = false;
            DrawRecursive(Nodes, ref h, ref nodefound);
            BufferedGraphics.Render(e.Graphics);
        }

        /// <summary>
        /// Each handled key is marked Handled and SuppressKeyPress, so it also produces no KeyPress
        /// for type-ahead.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Home and End select the first and last laid-out rows in single-select mode. With
            // multiSelect they go through SetIndex on the top-level list; End passes Nodes.Count,
            // which SetIndex clamps to the last index.
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A) { e.Handled = true; e.SuppressKeyPress = true; SelectAll(); }
            else if (e.KeyCode == Keys.Home)
            { e.Handled = true; e.SuppressKeyPress = true;
              if (!multiSelect) { if (firstVisibieNode != null) { AddSelection(new[] { firstVisibieNode }, true); } }
              else { SetIndex(0, e.Shift); }
            }
            else if (e.KeyCode == Keys.End)
            { e.Handled = true; e.SuppressKeyPress = true;
              if (!multiSelect) { if (lastVisibieNode != null) { AddSelection(new[] { lastVisibieNode }, true); } }
              else { SetIndex(Nodes.Count, e.Shift); }
            }

            else if (e.KeyCode == Keys.PageUp) { e.Handled = true; e.SuppressKeyPress = true;
              // PageUp and PageDown only scroll the view in single-select mode. With multiSelect
              // they move the selection by LargeChange rows; for example, index 15 and LargeChange
              // 11 give 4.
              if (!multiSelect) { ScrollPageUp(); } else { if (selectedNode != null) { SetIndex(selectedNode.Index - vScrollBar.LargeChange, e.Shift); } }
            }
            else if (e.KeyCode == Keys.PageDown) { e.Handled = true; e.SuppressKeyPress = true;
              if (!multiSelect) { ScrollPageDown(); } else { if (selectedNode != null) { SetIndex(selectedNode.Index + vScrollBar.LargeChange, e.Shift); } }
            }

            else if (e.KeyCode == Keys.Down) { e.Handled = true; e.SuppressKeyPress = true;
              // Single-select Down moves to the next expanded row in depth-first order. In
              // multi-select mode, Ctrl+Down moves only the key cursor among top-level rows, while
              // plain Down moves the selection from the key cursor if it is still present,
              // extending it with Shift.
              if (!multiSelect) {    TreebarNode nextVisible = NextVisibleNode(); if (nextVisible != null) { AddSelection(new[] { nextVisible }, true); } }
              else                { if (selectedNode != null) {
                  if (e.Control)  { TreebarNode node = keyHoverNode ?? selectedNode;  if (node.Index < Nodes.Count - 1) { keyHoverNode = Nodes[node.Index + 1];  EnsureVisible(keyHoverNode); Invalidate(); } }
                  else            { TreebarNode node = keyHoverNode != null && Nodes.Contains(keyHoverNode) ? keyHoverNode : selectedNode;  if (node != null && node.Index < Nodes.Count) { SetIndex(node.Index + 1, e.Shift); } } } }
            }
              else if (e.KeyCode == Keys.Up) { e.Handled = true; e.SuppressKeyPress = true;
              // Mirror of Down: single-select moves to the previous expanded row, and multi-select
              // moves either the key cursor (with Ctrl) or the selection from it.
              if (!multiSelect) {    TreebarNode prevVisible = PrevVisibleNode(); if (prevVisible != null) { AddSelection(new[] { prevVisible }, true); } }
              else                { if (selectedNode != null) {
                  if (e.Control)  { TreebarNode node = keyHoverNode ?? selectedNode;  if (node.Index > 0) { keyHoverNode = Nodes[node.Index - 1];  EnsureVisible(keyHoverNode); Invalidate(); } }
                  else            { TreebarNode node = keyHoverNode != null && Nodes.Contains(keyHoverNode) ? keyHoverNode : selectedNode;  if (node != null && node.Index > 0) { SetIndex(node.Index - 1, e.Shift); } } } }
            }

            else if (e.Modifiers == 0 && e.KeyCode == Keys.Right) {     e.Handled = true; e.SuppressKeyPress = true;
              // Right expands a collapsed row with children; if the row is already expanded, Right
              // selects its first child.
              if (SelectedNode != null) {
                  if (SelectedNode.Collapsed && SelectedNode.Nodes.Count > 0) { SelectedNode.Collapsed = false; }
                  else { if (SelectedNode.Nodes.Count > 0) { AddSelection(new[] { SelectedNode.Nodes[0] }, true); } } } }
              else if (e.Modifiers == 0 && e.KeyCode == Keys.Left) {    e.Handled = true; e.SuppressKeyPress = true;
              // Left collapses an expanded row with children; otherwise Left selects the parent
              // row.
              if (SelectedNode != null) {
                  if (!SelectedNode.Collapsed && SelectedNode.Nodes.Count > 0) { SelectedNode.Collapsed = true; }
                  else { if (SelectedNode.Parent != null) { AddSelection(new[] { SelectedNode.Parent }, true); } } } }

            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Left) { e.Handled = true; e.SuppressKeyPress = true; hScrollBar.Value = Num.Between(hScrollBar.Value - 1, hScrollBar.Minimum, hScrollBar.Maximum); }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Right) { e.Handled = true; e.SuppressKeyPress = true; hScrollBar.Value = Num.Between(hScrollBar.Value + 1, hScrollBar.Minimum, hScrollBar.Maximum); }

            // Handled after the chain above: Space adds the key cursor row to the selection, or,
            // with no cursor, opens the context menu at the selected row's location or at the
            // origin.
            if (e.KeyCode == Keys.Space)
            {
                if (keyHoverNode != null && Nodes.Contains(keyHoverNode))
                {
                    AddSelection(new[] { keyHoverNode }, false);
                    Invalidate();
                }
                else if (ContextMenuStrip != null)
                {
                    ContextMenuStrip.Show(this, SelectedNode != null ? SelectedNode.Bounds.Location : new Point(0, 0));
                }
                e.Handled = true; e.SuppressKeyPress = true;
            }
            // Base is called last, so KeyDown subscribers see keys already marked Handled.
            base.OnKeyDown(e);
        }

        /// <summary>
        /// The back buffer is replaced on every resize because its size is fixed at allocation. It
        /// is at least 1x1, so OnPaint has a buffer even at zero size.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            BufferedGraphics?.Dispose();
            Rectangle rect = new Rectangle { X = 0, Y = 0, Width = ClientSize.Width, Height = ClientSize.Height };
            if (rect.Height < 1) { rect.Height = 1; }
            if (rect.Width < 1) { rect.Width = 1; }
            BufferedGraphicsContext.MaximumBuffer = rect.Size;
            using (Graphics g = CreateGraphics()) { BufferedGraphics = BufferedGraphicsContext.Allocate(g, rect); }
            // The background is resized before layout so the next repaint uses an image that fits
            // the new client area.
            if (customBackgroundImage != null) { ResizeBackgroundImage(); }
            RefreshLayout();
        }

        /// <summary>
        /// Ctrl+wheel scrolls one row per event. A system setting of -1 means page-at-a-time
        /// scrolling. Otherwise each event scrolls MouseWheelScrollLines rows whatever the delta
        /// size, for example 3 rows for a setting of 3.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (ModifierKeys == Keys.Control)
            {
                if (e.Delta > 0) { MouseScrollUp(); }
                else if (e.Delta < 0) { MouseScrollDown(); }
                return;
            }
            if (SystemInformation.MouseWheelScrollLines == -1)
            {
                if (e.Delta > 0) { ScrollPageUp(); }
                else if (e.Delta < 0) { ScrollPageDown(); }
                return;
            }
            for (int i = 0; i < SystemInformation.MouseWheelScrollLines; i++)
            {
                if (e.Delta > 0) { MouseScrollUp(); }
                else if (e.Delta < 0) { MouseScrollDown(); }
            }
        }

        /// <summary>
        /// Double-clicking a row toggles its expansion and raises OnNodeDoubleClick. Double-clicks
        /// in the arrow column are ignored because each press there already toggles the row.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button == MouseButtons.Left)
            {
                if (SelectedNode != null && !ArrowClicked(new Point(e.X, e.Y)))
                {
                    if (SelectedNode.Nodes.Count > 0) { SelectedNode.Collapsed = !SelectedNode.Collapsed; }
                    OnNodeDoubleClick?.Invoke(this, new TreebarEventArgs(selectedNode));
                }
            }
        }

        /// <summary>
        /// Makes arrow keys, with or without Shift, reach OnKeyDown instead of moving focus; Tab is
        /// kept as input only when this instance is a Treebar.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
            case Keys.Tab:
                return this is Treebar;
            case Keys.Shift | Keys.Tab:
                return this is Treebar;
            case Keys.Left:
            case Keys.Up:
            case Keys.Right:
            case Keys.Down:
            case Keys.Shift | Keys.Left:
            case Keys.Shift | Keys.Up:
            case Keys.Shift | Keys.Right:
            case Keys.Shift | Keys.Down:
                return true;
            default:
                return base.IsInputKey(keyData);
            }
        }

        /// <summary>
        /// Skips base.OnDragDrop, so DragDrop subscribers hear nothing, when the data is not a
        /// TreebarNode array, holds a node from outside the top-level list, or is dropped onto one
        /// of the dragged rows' own bands. Drag state is reset either way.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            bool cancel = false;
            TreebarNode[] arr = e.Data.GetData(typeof(TreebarNode[])) as TreebarNode[];
            if (arr == null || arr.Length == 0) { cancel = true; }
            else
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    if (!Nodes.Contains(arr[i])) { cancel = true; break; }
                }
                Point pos = PointToClient(new Point(e.X, e.Y));
                for (int i = 0; i < arr.Length; i++)
                {
                    Rectangle nodearea = new Rectangle(0, arr[i].Bounds.Y, ClientWidth, arr[i].Bounds.Height);
                    if (nodearea.Contains(pos)) { cancel = true; break; }
                }
            }
            if (!cancel) { base.OnDragDrop(e); }
            isDragging = false;
            dragHoverNode = null;
            dragBounds = Rectangle.Empty;
        }

        /// <summary>
        /// Gaining focus with nothing selected selects the first top-level row.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (selectedNode == null && Nodes.Count > 0) { AddSelection(new [] { Nodes[0] }, true); }
        }

        /// <summary>
        /// Type-ahead: letters and digits gather into nodeMatch, and a case-insensitive prefix
        /// search selects the match. Typing the same character again while the text has at most one
        /// character cycles to the next row starting with it; for example, "b", "b" picks the
        /// second row starting with b.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // A pause of over 800 ms starts a new search; this check runs before non-alphanumeric
            // keys are filtered, so any key press after the pause resets the search.
            if (Environment.TickCount - lastTick > 800)
            {
                nodeMatch = string.Empty;
                lastnickchar = string.Empty;
            }
            if (!char.IsLetterOrDigit(e.KeyChar)) { return; }

            if (Strings.Compare(e.KeyChar.ToString(), lastnickchar, true) && nodeMatch.Length < 2)
                { nodeMatch = e.KeyChar.ToString(); }
            else { nodeMatch += e.KeyChar.ToString(); }
            lastnickchar = e.KeyChar.ToString();
            lastTick = Environment.TickCount;
            // A changed search text drops the previous match, so the search begins at the top;
            // repeating the same text continues after the last match.
            if (nodeMatch != lastNodeMatchCheck) { lastNodeMatch = null; }
            lastNodeMatchCheck = nodeMatch;
            TreebarNode match = FindNodeByText(nodeMatch, lastNodeMatch);
            // Nothing after the previous match: search again from the top so matches wrap around.
            if (match == null) { match = FindNodeByText(nodeMatch, null); }
            if (match == null) { return; }
            lastNodeMatch = match;
            SelectedNode = match;
        }

        /// <summary>
        /// Makes a row visible: expands its ancestors when expandFoldersOnFocus is set, then
        /// scrolls only if the row is outside the visible range of rows value to value +
        /// LargeChange - 2.
        /// </summary>
        private void EnsureVisible(TreebarNode node)
        {
            if (node == null) { return; }
            for (TreebarNode p = node; p.Parent != null; p = p.Parent)
            {
                if (expandFoldersOnFocus) { p.Parent.Collapsed = false; }
            }
            // Position among expanded rows; a row still under a collapsed ancestor gets the total
            // row count.
            int index = GetNodeIndex(node);
            int visibleCount = ClientHeight / NodeHeight;
            if (visibleNodesCount < visibleCount || index >= vScrollBar.Value && index < vScrollBar.Value + vScrollBar.LargeChange - 1)
            {
                Invalidate();
                return;
            }
            // Scrolling down puts the row on the last whole line. For example, value 0,
            // LargeChange 11 and index 14 give 0 + (14 - 11) + 2 = 5, showing rows 5 to 14.
            // Scrolling up uses the index itself, which puts the row at the top.
            if (index >= vScrollBar.Value + vScrollBar.LargeChange - 1)
            {
                // Scroll down
                index = vScrollBar.Value + (index - (vScrollBar.Value + vScrollBar.LargeChange)) + 2;
            }
            int value = Num.Between(index, vScrollBar.Minimum, vScrollBar.Maximum);
            if (value != vScrollBar.Value)
            {
                vScrollBar.Value = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Recursion is done with blockUpdates set, so the RefreshLayout calls inside it do
        /// nothing; one real layout follows.
        /// </summary>
        private void UpdateFonts()
        {
            blockUpdates = true;
            UpdateFonts(Nodes);
            blockUpdates = false;
            RefreshLayout();
        }

        /// <summary>
        /// Calls UpdateWidth on every node, including the children of collapsed nodes, so widths
        /// are correct when those nodes are expanded.
        /// </summary>
        private void UpdateFonts(IList<TreebarNode> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreebarNode node = nodes[i];
                node.UpdateWidth();
                if (node.Nodes.Count > 0) { UpdateFonts(node.Nodes); }
            }
            RefreshLayout();
        }

        /// <summary>
        /// Returns the row before the selection in depth-first order over expanded rows: null when
        /// the selection is the first row, and the last row when nothing is selected or the
        /// selection is hidden.
        /// </summary>
        internal TreebarNode PrevVisibleNode()
        {
            TreebarNode node = null;
            bool nodefound = false;
            PrevVisibleNode(Nodes, ref node, ref nodefound);
            return node;
        }

        private void PrevVisibleNode(IList<TreebarNode> nodes, ref TreebarNode treebarNode, ref bool nodefound)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreebarNode node = nodes[i];
                // Stops as soon as SelectedNode is reached, so treebarNode still holds the row
                // visited just before it.
                if (!nodefound && node == SelectedNode) { nodefound = true; return; }
                treebarNode = node;
                if (!node.Collapsed && node.Nodes.Count > 0) { PrevVisibleNode(node.Nodes, ref treebarNode, ref nodefound); }
                if (nodefound) { break; }
            }
        }

        /// <summary>
        /// Returns the row after the selection in depth-first order: the first child if the
        /// selection is expanded, otherwise the next row. It is null at the last row or when
        /// nothing is selected.
        /// </summary>
        internal TreebarNode NextVisibleNode()
        {
            TreebarNode node = null;
            bool nodefound = false;
            NextVisibleNode(Nodes, ref node, ref nodefound);
            return node;
        }

        private void NextVisibleNode(IList<TreebarNode> nodes, ref TreebarNode treebarNode, ref bool nodefound)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreebarNode node = nodes[i];
                // Once the selected row has been passed, the next row visited at any depth is the
                // answer.
                if (nodefound) { treebarNode = node; return; }
                if (!nodefound && node == SelectedNode) { nodefound = true; }
                if (!node.Collapsed && node.Nodes.Count > 0) { NextVisibleNode(node.Nodes, ref treebarNode, ref nodefound); }
                if (nodefound && treebarNode != null) { break; }
            }
        }

        private int GetNodeIndex(TreebarNode node)
        {
            int index = 0;
            bool nodefound = false;
            GetNodeIndex(Nodes, node, ref index, ref nodefound);
            return index;
        }

        /// <summary>
        /// index starts at 0 and grows by one for each expanded row passed before the target, so
        /// the first row yields 0 and the second 1.
        /// </summary>
        private void GetNodeIndex(IList<TreebarNode> nodes, TreebarNode target, ref int index, ref bool nodefound)
        {
            // Rows under collapsed nodes are not counted, which matches how rows are laid out and
            // drawn.
            for (int i = 0; i < nodes.Count; i++)
            {
                TreebarNode node = nodes[i];
                if (node == target) { nodefound = true; return; }
                index++;
                if (!node.Collapsed && node.Nodes.Count > 0) { GetNodeIndex(node.Nodes, target, ref index, ref nodefound); }
                if (nodefound) { break; }
            }
        }

        /// <summary>
        /// Finds the row at the top of the view by walking from RelativeHeight; null only when
        /// there are no rows.
        /// </summary>
        private TreebarNode FirstVisibleNode()
        {
            TreebarNode node = null;
            int relativeHeight = RelativeHeight;
            FirstVisibleNode(Nodes, ref relativeHeight, ref node);
            return node;
        }

        private void FirstVisibleNode(IList<TreebarNode> nodes, ref int y, ref TreebarNode firstNode)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreebarNode node = nodes[i];
                // The first row whose running y has reached 0 is the top. For example, with y
                // starting at -63 and 21-pixel rows, three rows are passed and the fourth is
                // returned.
                if (y >= 0) { firstNode = node; return; }
                y += NodeHeight;
                if (!node.Collapsed && node.Nodes.Count > 0) { FirstVisibleNode(node.Nodes, ref y, ref firstNode); }
                if (firstNode != null) { break; }
            }
        }

        /// <summary>
        /// x is the arrow column's right edge at this depth, IconSize per level, so the arrow spans
        /// depth times IconSize to one icon further right. It is false in flat mode or without
        /// arrows, and the horizontal scroll is not applied here.
        /// </summary>
        private bool ArrowClicked(Point p, IList<TreebarNode> nodes, ref int y, int x)
        {
            if (showMode == TreebarShowMode.Flat || !showArrows) { return false; }
            x += IconSize;
            for (int i = 0; i < nodes.Count; i++)
            {
                TreebarNode node = nodes[i];
                // Row bands include both ends, so a y exactly on a boundary counts for the upper
                // row, as in GetNodeAt.
                if (p.Y >= y && p.Y <= y + NodeHeight)
                {
                    int pos = x - IconSize;
                    y += NodeHeight;
                    return p.X >= pos && p.X <= pos + IconSize;
                }
                y += NodeHeight;
                if (!node.Collapsed && node.Nodes.Count > 0 && ArrowClicked(p, node.Nodes, ref y, x)) { return true; }
                // Rows are in vertical order, so once y passes the point no later row can match.
                if (y > p.Y) { return false; }
            }
            return false;
        }

        /// <summary>
        /// Returns the row whose band contains sourceY, with y starting at RelativeHeight. For
        /// example, with 21-pixel rows and no scroll, y 21 hits the first row because both ends of
        /// a band are included.
        /// </summary>
        private TreebarNode GetNodeAt(int sourceY, IList<TreebarNode> nodes, ref int y)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreebarNode node = nodes[i];
                if (sourceY >= y && sourceY <= y + NodeHeight) { return node; }
                y += NodeHeight;
                if (!node.Collapsed && node.Nodes.Count > 0)
                {
                    TreebarNode foundNode = GetNodeAt(sourceY, node.Nodes, ref y);
                    if (foundNode != null) { return foundNode; }
                }
            }
            return null;
        }

        /// <summary>
        /// Resets the row count, then returns the widest right edge among expanded rows;
        /// RefreshLayout compares that width with the client width.
        /// </summary>
        private int UpdateNodeBounds()
        {
            int width = 0, y = 0;
            visibleNodesCount = 0;
            UpdateNodeBounds(Nodes, ref width, ref y);
            return width;
        }

        /// <summary>
        /// y is the position in the content, starting at 0, without the vertical scroll offset; x
        /// comes from GetNodePos and so includes the horizontal scroll.
        /// </summary>
        private void UpdateNodeBounds(IList<TreebarNode> nodes, ref int width, ref int y)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                TreebarNode node = nodes[i];
                visibleNodesCount++;
                // The last-row field is assigned only for rows after the first, so with a single
                // row it keeps its value from an earlier layout.
                if (visibleNodesCount == 1) { firstVisibieNode = node; } else { lastVisibieNode = node; }
                int x = GetNodePos(node);
                node.Location = new Point(x, y);
                bool hasImage = false;
                if (showIcons && !string.IsNullOrEmpty(node.ImageKey))
                {
                    hasImage = true;
                    x += IconSize;
                }
                // Right edge used for the content width: position, optional icon, TextBorder and
                // text width. The node's own Size covers only text and icon.
                x += TextBorder;
                x += node.TextSize.Width;
                node.Size = new Size(node.TextSize.Width + (hasImage ? IconSize : 0), NodeHeight);
                if (x > width) { width = x; }
                y += NodeHeight;
                if (!node.Collapsed && node.Nodes.Count > 0) { UpdateNodeBounds(node.Nodes, ref width, ref y); }
            }
        }

        /// <summary>
        /// Skips rows until it meets TopNode, then draws each row at y and advances by NodeHeight;
        /// it stops once y reaches the client height. Children of collapsed rows are skipped.
        /// </summary>
        private void DrawRecursive(IList<TreebarNode> nodes, ref int y, ref bool nodefound)
        {
            if (y >= ClientSize.Height) { return; }
            for (int i = 0; i < nodes.Count; i++)
            {
                TreebarNode node = nodes[i];
                if (!nodefound && node == TopNode) { nodefound = true; }
                if (nodefound)
                {
                    // A subscriber to OnDrawNode replaces the built-in drawing for every row;
                    // DrawNode is then not called.
                    if (OnDrawNode != null) { OnDrawNode(this, new TreebarDrawNodeEventArgs(node, y)); }
                    else { DrawNode(node, y); }
                    y += NodeHeight;
                    if (y >= ClientSize.Height) { return; }
                }
                if (!node.Collapsed && node.Nodes.Count > 0) { DrawRecursive(node.Nodes, ref y, ref nodefound); }
            }
        }

        /// <summary>
        /// Draws one row into the back buffer: selection fill, expand arrow, optional icon, text,
        /// close icon and focus rectangle, each from x given by GetNodePos.
        /// </summary>
        private void DrawNode(TreebarNode node, int y)
        {
            if (node == null) { return; }
            bool isSelected = node == SelectedNode || selectedNodes.Contains(node);
            Graphics g = BufferedGraphics.Graphics;
            if (g == null) { return; }
            Rectangle nodearea = new Rectangle(0, y, ClientWidth, NodeHeight);
            // Selected rows use the selection colours; other rows use the node's own fore colour,
            // or the control's when the node has none.
            Color backColor = isSelected ? SelectedBackgroundColor : BackColor;
            Color foreColor = isSelected ? SelectedTextColor : (node.ForeColor == Color.Empty) ? ForeColor : node.ForeColor;
            // A selected row in gray text is drawn black on light gray instead of in the selection
            // colours.
            if (isSelected && node.ForeColor == ThemeColors.GrayText) { backColor = Color.LightGray; foreColor = Color.Black; }
            if (isSelected) { using (SolidBrush sb = new SolidBrush(backColor)) {  g.FillRectangle(sb, nodearea); } }
            int x = GetNodePos(node);
            int ty = y + (NodeSpacing / 2);
            // Icons are centred vertically in the row; for example, (21 - 16) / 2 = 2 pixels below
            // the row top.
            int imgy = y + (NodeHeight - IconSize) / 2;
            if (showArrows && node.Nodes.Count > 0)
            {
                string right = "right_white";
                string arrow = "arrow_white";
                if (isSelected)
                {
                    // Dark arrow images are used when the row background has a perceived
                    // brightness over 130, and white ones on darker backgrounds.
                    if (Drawing.PerceivedBrightness(selectedBackgroundColor) > 130)
                    {
                        right = "right";
                        arrow = "arrow";
                    }
                }
                else
                {
                    if (Drawing.PerceivedBrightness(BackColor) > 130)
                    {
                        right = "right";
                        arrow = "arrow";
                    }
                }
                // Arrows are drawn one icon width left of the row's position, in the column
                // ArrowClicked tests.
                if (node.Collapsed && imageList.ContainsKey(right))
                {
                    try { BufferedGraphics.Graphics.DrawImage(imageList[right], x - IconSize, imgy, IconSize, IconSize); }
                    catch (Exception err) { Tools.SDebug("Treebar error2; " + err.Message); }
                }
                else if (!node.Collapsed && imageList.ContainsKey(arrow))
                {
                    try { BufferedGraphics.Graphics.DrawImage(imageList[arrow], x - IconSize, imgy, IconSize, IconSize); }
                    catch (Exception err) { Tools.SDebug("Treebar error3; " + err.Message); }
                }
            }
            if (showIcons && !string.IsNullOrEmpty(node.ImageKey) && ImageList.ContainsKey(node.ImageKey))
            {
                try { g.DrawImage(ImageList[node.ImageKey], x, imgy, IconSize, IconSize); }
                catch (Exception err) { Tools.SDebug("Treebar error4; " + err.Message); }
                x += IconSize;
            }
            x += TextBorder;
            int width = node.TextSize.Width;
            DrawText(node.Text, x + width, x, ty, node.FontStyle, backColor, foreColor);
            // Close icon shown per ShowCloseIcon mode, always at the right edge of the area left
            // of the vertical bar.
            if (ShowCloseIcon == 2 || (ShowCloseIcon == 1 && HoverNode == node) ||
                (ShowCloseIcon == 3 && selectedNode == node))
            {
                try { g.DrawImage(Properties.Resources.Stop, ClientWidth - IconSizeBorder, imgy, IconSize, IconSize); }
                catch (Exception err) { Tools.SDebug("Treebar error5; " + err.Message); }
            }
            // The focus rectangle marks both the drag drop target and the key cursor row.
            if (node == dragHoverNode || node == keyHoverNode)
            {
                ControlPaint.DrawFocusRectangle(BufferedGraphics.Graphics, new Rectangle(0, ty - 1, ClientWidth, LineHeight + 1));
            }
        }

        /// <summary>
        /// Scrolls one row down, clamped to the largest reachable value, Maximum - LargeChange + 1.
        /// It does nothing when there are no rows or when fewer rows exist than fit.
        /// </summary>
        private void MouseScrollDown()
        {
            int visibleCount = ClientHeight / NodeHeight;
            if (visibleNodesCount == 0 || visibleNodesCount < visibleCount) { return; }
            int newvalue = vScrollBar.Value + 1;
            if (newvalue >= vScrollBar.Maximum - vScrollBar.LargeChange + 1) { newvalue = vScrollBar.Maximum - vScrollBar.LargeChange + 1; }
            if (newvalue < vScrollBar.Minimum) { newvalue = vScrollBar.Minimum; }
            if (newvalue > vScrollBar.Maximum) { newvalue = visibleNodesCount; }
            if (visibleNodesCount == vScrollBar.LargeChange) { newvalue = 0; }
            vScrollBar.Value = newvalue;
        }

        /// <summary>
        /// Scrolls one row up, clamped to the scrollbar range; like MouseScrollDown, it does
        /// nothing when the rows fit.
        /// </summary>
        private void MouseScrollUp()
        {
            int visibleCount = ClientHeight / NodeHeight;
            if (visibleNodesCount == 0 || visibleNodesCount < visibleCount) { return; }
            int value = vScrollBar.Value - 1;
            if (value > visibleNodesCount) { value = visibleNodesCount; }
            vScrollBar.Value = Num.Between(value, vScrollBar.Minimum, vScrollBar.Maximum);
        }

        /// <summary>
        /// Every vertical scroll recomputes the top row, because DrawRecursive starts painting from
        /// it.
        /// </summary>
        private void VScrollBarOnValueChanged(object sender, EventArgs e) { topNode = FirstVisibleNode(); Invalidate(); }
        private void HScrollBarOnValueChanged(object sender, EventArgs e) { Invalidate(); }

        /// <summary>
        /// Replaces or extends the selection, raises AfterSelect once with the last non-null node
        /// added, and scrolls that node into view. Calls made during a drag are ignored.
        /// </summary>
        internal void AddSelection(IList<TreebarNode> nodes, bool clear)
        {
            if (isDragging) { return; }
            if (clear) { ClearSelection(false); }
            for (int i = 0; i < nodes.Count; i++) { AddSelection(nodes[i]); }
            // Raised even when nothing was added, for example when an empty list is passed.
            AfterSelect?.Invoke(this, new TreebarEventArgs(selectedNode));
            EnsureVisible(selectedNode);
            Invalidate();
        }

        /// <summary>
        /// Adds one node without duplicating it and makes it the current node; null is ignored.
        /// </summary>
        private void AddSelection(TreebarNode node)
        {
            if (node == null) { return; }
            keyHoverNode = null;
            if (!selectedNodes.Contains(node)) { selectedNodes.Add(node); }
            selectedNode = node;
        }

        /// <summary>
        /// When the removed node was the current one, the first remaining selected node becomes
        /// current, and null becomes current when none remain. Calls made during a drag are
        /// ignored.
        /// </summary>
        private void RemoveSelection(TreebarNode node)
        {
            if (isDragging) { return; }
            keyHoverNode = null;
            if (selectedNodes.Contains(node)) { selectedNodes.Remove(node); }
            if (selectedNodes.Count == 0) { selectedNode = null; }
            else if (!selectedNodes.Contains(selectedNode)) { selectedNode = selectedNodes[0]; }
            AfterSelect?.Invoke(this, new TreebarEventArgs(selectedNode));
        }

        private void ClearSelection(bool trigger)
        {
            keyHoverNode = null;
            selectedNodes.Clear();
            selectedNode = null;
            // AddSelection passes false because it raises AfterSelect itself after adding.
            if (trigger) { AfterSelect?.Invoke(this, new TreebarEventArgs(selectedNode)); }
        }

        /// <summary>
        /// Selects top-level row index, clamped into range: for example, -5 becomes 0, and 12
        /// becomes 9 with 10 rows. With Shift in multi-select mode it selects the span to the
        /// lastClick anchor without moving the anchor.
        /// </summary>
        private void SetIndex(int index, bool shift)
        {
            if (Nodes.Count == 0) { return; }
            if (index < 0) { index = 0; }
            if (index >= Nodes.Count - 1) { index = Nodes.Count - 1; }
            TreebarNode node = Nodes[index];
            if (shift && multiSelect && lastClick != null)
            {
                int s = Math.Min(lastClick.Index, index), f = Math.Max(lastClick.Index, index);
                List<TreebarNode> nodesToAdd = new List<TreebarNode>();
                for (int i = s; i < f + 1; i++) { nodesToAdd.Add(Nodes[i]); }
                AddSelection(nodesToAdd.ToArray(), true);
            }
            else
            {
                lastClick = node;
                AddSelection(new [] { node }, true);
            }
            // A span is added in index order, which leaves the highest row current, so the target
            // is set back as current. For example, anchor 5 and target 2 would otherwise leave 5,
            // and the next Up would continue from the wrong row.
            selectedNode = node;
            EnsureVisible(node);
        }

        /// <summary>
        /// Depth-first, case-insensitive prefix search over all nodes, including children of
        /// collapsed ones, returning the first match after previous, or the first match overall
        /// when previous is null.
        /// </summary>
        private TreebarNode FindNodeByText(string text, TreebarNode previous) {
            bool nodefound = false;
            return FindNodeByText(text, Nodes, previous, ref nodefound);
        }

        private static TreebarNode FindNodeByText(string text, TreeNodeList nodes,
                                                  TreebarNode previous, ref bool nodefound)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                // The match test runs before previous is marked found, so previous itself is never
                // returned again.
                if ((previous == null || nodefound) && nodes[i].Text.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                    { return nodes[i]; }
                if (nodes[i] == previous) { nodefound = true; }
                if (nodes[i].Nodes.Count > 0)
                {
                    TreebarNode next = FindNodeByText(text, nodes[i].Nodes, previous, ref nodefound);
                    if (next != null) { return next; }
                }
            }
            return null;
        }

        /// <summary>
        /// Shrinks the proposed client rectangle by one pixel on each side and records those widths
        /// in borderRect. With WParam zero, LParam points to a plain RECT; otherwise it points to
        /// NCCALCSIZE_PARAMS, whose first rectangle is replaced.
        /// </summary>
        private void WmNccalcsize(ref Message m)
        {
            NativeMethods.NccalcsizeParams p = new NativeMethods.NccalcsizeParams();
            NativeMethods.Rect rectangleClientNewBounds;

            if (m.WParam == IntPtr.Zero) {
                rectangleClientNewBounds = (NativeMethods.Rect)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.Rect)); }
            else {
                p = (NativeMethods.NccalcsizeParams)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NccalcsizeParams));
                rectangleClientNewBounds = p.rgrc0; }

            IntPtr hWindowDC = NativeMethods.GetWindowDC(Handle);
            NativeMethods.Rect rectangleClientCurrentBounds = rectangleClientNewBounds;
            rectangleClientCurrentBounds.Left += 1;
            rectangleClientCurrentBounds.Top += 1;
            rectangleClientCurrentBounds.Right -= 1;
            rectangleClientCurrentBounds.Bottom -= 1;

            borderRect = new NativeMethods.Rect(rectangleClientCurrentBounds.Left - rectangleClientNewBounds.Left,
                               rectangleClientCurrentBounds.Top -  rectangleClientNewBounds.Top,
                               rectangleClientNewBounds.Right - rectangleClientCurrentBounds.Right,
                               rectangleClientNewBounds.Bottom - rectangleClientCurrentBounds.Bottom);

            if (m.WParam == IntPtr.Zero) {
                Marshal.StructureToPtr(rectangleClientCurrentBounds, m.LParam, false); }
            else {
                p.rgrc0 = rectangleClientCurrentBounds;
                Marshal.StructureToPtr(p, m.LParam, false); }

            // The structure is written back to LParam before returning this result, which is how
            // Windows receives the new client rectangle.
            m.Result = new IntPtr(WM.WVR_VALIDRECTS);
            NativeMethods.ReleaseDC(Handle, hWindowDC);
        }

        /// <summary>
        /// Paints the one-pixel border: the window rectangle is made relative to the window origin,
        /// the client area is excluded from the clip, and only the border strip is cleared.
        /// </summary>
        private void WmNcpaint(ref Message m)
        {
            NativeMethods.Rect rc;
            NativeMethods.GetWindowRect(Handle, out rc);

            // Window-relative coordinates are needed because the window DC has its origin at the
            // window's top-left corner.
            rc.Right -= rc.Left;
            rc.Bottom -= rc.Top;
            rc.Top = rc.Left = 0;

            IntPtr hWindowDC = NativeMethods.GetWindowDC(Handle);
            // No window DC (as under Mono): there is no border to paint, and the default handling
            // ends the paint, or the control gets no further paints.
            if (hWindowDC == IntPtr.Zero)
            {
                base.WndProc(ref m);
                return;
            }

            NativeMethods.Rect rectangleClientCurrentBounds = rc;
            rectangleClientCurrentBounds.Left += borderRect.Left;
            rectangleClientCurrentBounds.Top += borderRect.Top;
            rectangleClientCurrentBounds.Right -= borderRect.Right;
            rectangleClientCurrentBounds.Bottom -= borderRect.Bottom;

            // Excluding the client rectangle keeps the clear below from painting over the rows.
            NativeMethods.ExcludeClipRect(hWindowDC, rectangleClientCurrentBounds.Left, rectangleClientCurrentBounds.Top,
                                          rectangleClientCurrentBounds.Right, rectangleClientCurrentBounds.Bottom);
            using (Graphics graphics = Graphics.FromHdc(hWindowDC))
            {
                try
                {
                    // The border colour depends on dark mode; drawing errors are swallowed so
                    // non-client painting does not throw.
                    graphics.Clear(ThemeColors.DarkModeEnabled ? ThemeColors.ControlLightLight : SystemColors.ActiveBorder);
                }
                catch { }
            }
            NativeMethods.ReleaseDC(Handle, hWindowDC);
            m.Result = IntPtr.Zero;
        }
    }
}
