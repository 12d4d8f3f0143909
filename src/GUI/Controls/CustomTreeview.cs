/*
 * A tree view that draws its own node text, outlines the node under a drag, and scrolls itself
 * when a drag comes near its top or bottom edge. OnDragOver sets the shared hover node and
 * OnDragDrop clears it, and each one forces a repaint so OnDrawNode can draw or remove the dotted
 * outline. Pressing Space toggles whether the selected node is expanded, and a right click makes
 * the clicked node the selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Controls
{
    internal sealed class CustomTreeview : TreeView
    {
        /// <summary>
        /// Node under the cursor during a drag, read by OnDrawNode; it is null when there is no
        /// drag target.
        /// </summary>
        private TreeNode? hover;

        internal CustomTreeview()
        {
            // With OwnerDrawText the native control still draws lines, glyphs and icons, and only
            // the text area goes through OnDrawNode.
            DrawMode = TreeViewDrawMode.OwnerDrawText;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            UpdateStyles();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.Style |= 32768; // TVS_NOHSCROLL
                return cp;
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            var point = PointToClient(new Point(e.X, e.Y));
            // Within 20 pixels of the bottom edge the tree scrolls one line down (SB_LINEDOWN is
            // 1), and within 20 pixels of the top it scrolls one line up (0). On a 200-pixel-tall
            // control, a cursor at Y 185 scrolls down, at Y 10 scrolls up, and at Y 100 does
            // nothing.
            if (point.Y + 20 > Height)
                NativeMethods.SendMessage(Handle, NativeMethods.WM_VSCROLL, 1, 0);
            else if (point.Y < 20)
                NativeMethods.SendMessage(Handle, NativeMethods.WM_VSCROLL, 0, 0);
            // GetNodeAt returns null over empty space, so no outline is drawn there.
            hover = GetNodeAt(point);
            Invalidate();
            base.OnDragOver(e);
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            // Clearing hover before Invalidate makes the next paint drop the drop-target outline.
            hover = null;
            Invalidate();
            base.OnDragDrop(drgevent);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            NativeMethods.SendMessage(Handle, 4396, 4, 4);
            base.OnHandleCreated(e);
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs? e)
        {
            if (e == null) return;
            // A node with no font or color of its own inherits the tree's, because Color.Empty
            // means the node color is unset.
            var nodeFont = e.Node.NodeFont ?? e.Node.TreeView.Font;
            var color = e.Node.ForeColor;
            if (color == Color.Empty) color = e.Node.TreeView.ForeColor;
            // The font size is cut to whole points before it is passed on, so 9.75 becomes 9.
            var fontSize = Fonts.FontSize((int)nodeFont.Size, e.Graphics);
            var size = Fonts.MeasureString(IntPtr.Zero, e.Graphics, e.Node.Text, nodeFont.Name, fontSize,
                nodeFont.Style, e.Bounds.Width, e.Bounds.Height, out var _, true);
            // The whole row is cleared first. Then bounds is narrowed to the measured text width
            // plus 4 pixels, so the highlight and outlines fit the text instead of spanning the
            // row.
            var bounds = e.Bounds;
            using (var solidBrush = new SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(solidBrush, e.Bounds);
                bounds.Width = size.Width + 4;
                if (e.Node == e.Node.TreeView.SelectedNode)
                {
                    using (var solidBrush2 = new SolidBrush(ThemeColors.Highlight))
                    {
                        e.Graphics.FillRectangle(solidBrush2, bounds);
                    }

                    ControlPaint.DrawFocusRectangle(e.Graphics, bounds, ThemeColors.HighlightText,
                        ThemeColors.Highlight);
                    // Text starts 2 pixels in, which leaves a 2-pixel margin on each side of the
                    // width-plus-4 box.
                    Fonts.DrawString(IntPtr.Zero, e.Graphics, e.Node.Text, nodeFont.Name, fontSize, nodeFont.Style,
                        ThemeColors.HighlightText, Color.Empty, e.Bounds.X + 2, e.Bounds.Y, true, true);
                }
                else
                {
                    e.Graphics.FillRectangle(solidBrush, bounds);
                    Fonts.DrawString(IntPtr.Zero, e.Graphics, e.Node.Text, nodeFont.Name, fontSize, nodeFont.Style,
                        color, Color.Empty, e.Bounds.X + 2, e.Bounds.Y, true, true);
                    // The dotted outline marks the drag target that OnDragOver set.
                    if (e.Node == hover) ControlPaint.DrawFocusRectangle(e.Graphics, bounds);
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only a bare Space is handled here; Ctrl+Space and other combinations pass through
            // unchanged.
            if (e.KeyCode == Keys.Space && e.Modifiers == Keys.None)
            {
                if (SelectedNode != null)
                {
                    if (SelectedNode.IsExpanded)
                    {
                        SelectedNode.Collapse();
                    }
                    else
                    {
                        SelectedNode.Expand();
                    }
                }
                // The key is marked handled and its KeyPress suppressed even when no node is
                // selected, so the base tree never acts on a bare Space.
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            // Left clicks keep the default behavior. A right click moves the selection to the
            // clicked node, after the base handlers have already run.
            if (e.Button != MouseButtons.Right) return;
            SelectedNode = e.Node;
        }
    }
}
