/*
 * A node of a custom tree control that holds its own text, font style, colour, expand state and
 * child list, and uses the owning CustomTreeview2 to measure, lay out and repaint itself. Setters
 * for text and font style re-measure the text through UpdateWidth and then ask the owner to
 * refresh its layout, while a colour change only repaints. Collapsing or expanding raises the
 * owner's collapse or expand event, but only when the state actually changes, an owner is attached
 * and Nodes is not empty. Index and sibling navigation scan the private parent's Nodes list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.Controls {
    internal class TreebarNode {
        internal string Name;
        internal bool   Visible;

        private        FontStyle         fontStyle;
        private        bool              collapsed;
        internal       List<TreebarNode> Children  = new List<TreebarNode>();
        internal       Size              Size      = Size.Empty;
        internal       Point             Location  = Point.Empty;
        internal       Size              TextSize;
        internal       TreeNodeList      Nodes;
        private        string            text;
        private        TreebarNode       parent;
        private        Color             foreColor = Color.Empty;
        private        CustomTreeview2   treebar;
        private        string            tooltipText;
        private        string            imageKey;
        private        object            tag;

        /// <summary>
        /// Nodes is created in the constructor because it is given this node, which a field
        /// initializer cannot reference.
        /// </summary>
        internal TreebarNode() {
            Nodes = new TreeNodeList(this);
        }

        internal FontStyle FontStyle {
            get => fontStyle;
            set {
                // An unchanged value returns early, which avoids a needless re-measure and layout
                // pass.
                if (value == fontStyle) return;
                fontStyle = value;
                UpdateWidth();
                treebar?.RefreshLayout();
            }
        }

        internal bool Collapsed {
            get => collapsed;
            set {
                var was = collapsed;
                collapsed = value;
                // The new state is stored before this guard, so a detached or childless node still
                // records it but gets no layout refresh and raises no event.
                if (was == collapsed || treebar == null || Nodes.Count <= 0) return;
                treebar.RefreshLayout();
                if (collapsed)
                    treebar.RaiseOnAfterCollapse(treebar, new TreebarEventArgs(this));
                else
                    treebar.RaiseOnAfterExpand(treebar, new TreebarEventArgs(this));
            }
        }

        /// <summary>
        /// This is the inverse view of the same collapsed field, with the same guard and events as
        /// Collapsed.
        /// </summary>
        internal bool IsExpanded {
            get => !collapsed;
            set {
                var was = collapsed;
                collapsed = !value;
                if (was == collapsed || treebar == null || Nodes.Count <= 0) return;
                treebar.RefreshLayout();
                if (collapsed)
                    treebar.RaiseOnAfterCollapse(treebar, new TreebarEventArgs(this));
                else
                    treebar.RaiseOnAfterExpand(treebar, new TreebarEventArgs(this));
            }
        }

        internal TreebarNode Parent {
            // When the parent is the owner's Root, this reports null so top-level nodes look
            // parentless, but Index, NextNode and PrevNode read the raw field and still walk
            // Root's list.
            get => treebar != null && parent == treebar.Root ? null : parent;
            set => parent = value;
        }

        internal CustomTreeview2 Treebar {
            get => treebar;
            set {
                treebar = value;
                // TextSize depends on the owner's MeasureString, so attaching an owner
                // re-measures; setting null leaves the old TextSize in place.
                UpdateWidth();
            }
        }

        internal int Index {
            get {
                // A result of 0 can mean the first child, no parent, or not found in the parent's
                // list.
                if (parent == null) return 0;
                for (var i = 0; i < parent.Nodes.Count; i++)
                    if (parent.Nodes[i] == this)
                        return i;
                return 0;
            }
        }

        internal TreebarNode NextNode {
            get {
                if (parent == null) return null;
                var find = false;
                // After this node is matched, the next entry is returned, so the last child yields
                // null.
                for (var i = 0; i < parent.Nodes.Count; i++) {
                    if (parent.Nodes[i] == this)
                        find = true;
                    else if (find) {
                        return parent.Nodes[i];
                    }
                }

                return null;
            }
        }

        internal TreebarNode PrevNode {
            get {
                if (parent == null) return null;
                var find = false;
                // This mirrors NextNode backwards: with siblings A, B and C, B's PrevNode is A and
                // A's is null.
                for (var i = parent.Nodes.Count - 1; i > -1; i--) {
                    if (parent.Nodes[i] == this)
                        find = true;
                    else if (find) {
                        return parent.Nodes[i];
                    }
                }

                return null;
            }
        }

        internal string ToolTipText {
            get => tooltipText;
            set => tooltipText = value;
        }

        internal string ImageKey {
            get => imageKey;
            set => imageKey = value;
        }

        internal object Tag {
            get => tag;
            set => tag = value;
        }

        internal Color ForeColor {
            get => foreColor;
            set {
                if (value == foreColor) return;
                foreColor = value;
                treebar?.Invalidate();
            }
        }

        internal string Text {
            get => text;
            set {
                // When Strings.Compare reports the text unchanged, the setter returns before
                // re-measuring and refreshing layout.
                if (ZensaLix.Utils.Strings.Compare(text, value, false)) return;
                text = value;
                UpdateWidth();
                treebar?.RefreshLayout();
            }
        }

        /// <summary>
        /// Y is shifted by the absolute RelativeHeight, so Location.Y 120 with RelativeHeight -40
        /// gives 80; with no owner, Location is used unchanged.
        /// </summary>
        internal Rectangle Bounds =>
            new Rectangle(Location.X, treebar != null ? Location.Y - Math.Abs(treebar.RelativeHeight) : Location.Y,
                Size.Width, Size.Height);

        internal void Collapse() => IsExpanded = false;
        internal void Expand() => IsExpanded = true;

        /// <summary>
        /// Only direct children are collapsed, and each raises its own event; grandchildren keep
        /// their state.
        /// </summary>
        internal void CollapseAll() {
            for (var i = 0; i < Nodes.Count; i++)
                Nodes[i].Collapse();
        }

        internal void ExpandAll() {
            for (var i = 0; i < Nodes.Count; i++)
                Nodes[i].Expand();
        }

        /// <summary>
        /// Only TextSize is updated here; Size is not changed.
        /// </summary>
        internal void UpdateWidth() {
            if (treebar == null) return;
            TextSize = treebar.MeasureString(text, FontStyle);
        }
    }
}
