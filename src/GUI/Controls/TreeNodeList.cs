/*
 * Presents a TreebarNode's Children list as an IList, keeping parent links, the owning tree and
 * its selection in step with each change. Adding, inserting or replacing sets the node's Parent to
 * the owner and its Treebar to the owner's tree, and most changes then call Refresh so the tree
 * redoes its layout. Removal first drops the node from the tree's SelectedNodes unless a drag is
 * in progress. It then picks a replacement selection while the node is still listed and assigns it
 * after the node is gone. CompareNodes puts nodes with children ahead of leaves and then orders by
 * text, and the two event-args classes carry a node, one of them with a y value as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Controls {
    internal class TreeNodeList : IList<TreebarNode> {
        /// <summary>
        /// The node whose Children this list edits; all storage lives there.
        /// </summary>
        private readonly TreebarNode owner;

        internal TreeNodeList(TreebarNode treebarNode) {
            owner = treebarNode;
        }

        public TreebarNode this[int index] {
            get {
                // Out-of-range indexes throw, both when getting and when setting.
                if (index < 0 || index >= owner.Children.Count) {
                    throw new ArgumentOutOfRangeException("index");
                }

                return owner.Children[index];
            }
            set {
                if (index < 0 || index >= owner.Children.Count) {
                    throw new ArgumentOutOfRangeException("index");
                }

                // The owner and its tree adopt the replacement node, while the replaced node's
                // links are left as they were.
                value.Parent = owner;
                value.Treebar = owner.Treebar;
                owner.Children[index] = value;
            }
        }

        public TreebarNode this[string key] {
            get {
                // Names are matched with Compare(key, true); getting returns the first match or
                // null.
                for (int i = 0; i < owner.Children.Count; ++i) {
                    if (owner.Children[i].Name.Compare(key, true)) {
                        return owner.Children[i];
                    }
                }

                return null;
            }
            set {
                // Setting replaces every child whose name matches, not only the first; when
                // nothing matches, nothing is added.
                for (int i = 0; i < owner.Children.Count; ++i) {
                    if (owner.Children[i].Name.Compare(key, true)) {
                        value.Parent = owner;
                        value.Treebar = owner.Treebar;
                        owner.Children[i] = value;
                    }
                }
            }
        }

        public int Count {
            get { return owner.Children.Count; }
        }

        public bool Remove(TreebarNode node) {
            // Selection bookkeeping is skipped while the tree is dragging.
            if (owner.Treebar != null && !owner.Treebar.IsDragging) {
                if (owner.Treebar.SelectedNodes.Contains(node)) {
                    owner.Treebar.SelectedNodes.Remove(node);
                }
            }

            if (owner.Children.Contains(node)) {
                // The replacement selection is chosen while the node is still in the list.
                var nextSelection = GetNextSelection(node);
                owner.Children.Remove(node);
                Refresh();
                if (owner.Treebar != null) {
                    // Assigned even when GetNextSelection returned null.
                    owner.Treebar.SelectedNode = nextSelection;
                }
                return true;
            }
            // Returns false for a node that is not in this list.
            return false;
        }

        /// <summary>
        /// Removes only the first child whose name matches, with the same selection steps as
        /// Remove.
        /// </summary>
        public bool RemoveByKey(string key) {
            for (int i = 0; i < owner.Children.Count; ++i) {
                TreebarNode node = owner.Children[i];
                if (node.Name.Compare(key, true)) {
                    if (owner.Treebar != null && !owner.Treebar.IsDragging) {
                        if (owner.Treebar.SelectedNodes.Contains(node)) {
                            owner.Treebar.SelectedNodes.Remove(node);
                        }
                    }

                    var nextSelection = GetNextSelection(node);
                    owner.Children.RemoveAt(i);
                    Refresh();
                    if (owner.Treebar != null) {
                        owner.Treebar.SelectedNode = nextSelection;
                    }
                    return true;
                }
            }
            return false;
        }

        public virtual void RemoveAt(int index) {
            // An out-of-range index is ignored here instead of throwing, unlike the indexer.
            if (index < 0 || index >= owner.Children.Count) {
                return;
            }

            TreebarNode node = owner.Children[index];
            if (owner.Treebar != null && !owner.Treebar.IsDragging) {
                if (owner.Treebar.SelectedNodes.Contains(node)) {
                    owner.Treebar.SelectedNodes.Remove(node);
                }
            }

            var nextSelection = GetNextSelection(node);
            owner.Children.RemoveAt(index);
            Refresh();
            if (owner.Treebar != null) {
                owner.Treebar.SelectedNode = nextSelection;
            }
        }

        public bool Contains(TreebarNode node) {
            return (IndexOf(node) != -1);
        }

        public bool ContainsKey(string key) {
            for (int i = 0; i < owner.Children.Count; ++i) {
                if (owner.Children[i].Name.Compare(key, true)) {
                    return true;
                }
            }
            return false;
        }

        public int IndexOf(TreebarNode node) {
            for (int i = 0; i < Count; ++i) {
                // Compares nodes by reference.
                if (this[i] == node) {
                    return i;
                }
            }
            return -1;
        }

        public void Sort() {
            // Sorts a copy and refills Children in sorted order; no Refresh is made here.
            var array = owner.Children.ToArray();
            Array.Sort(array, 0, Count, new CompareNodes());
            owner.Children.Clear();
            for (int i = 0; i < array.Length; ++i) {
                owner.Children.Add(array[i]);
            }
        }

        public void Insert(int index, TreebarNode node) {
            // index may equal Count, which appends the node.
            if (index < 0 || index > owner.Children.Count) {
                throw new ArgumentOutOfRangeException("index");
            }
            node.Parent = owner;
            node.Treebar = owner.Treebar;
            owner.Children.Insert(index, node);
            Refresh();
        }

        public void Clear() {
            if (owner.Treebar != null) {
                // Drops each child from SelectedNodes and clears SelectedNode if it points at one,
                // so the tree is not left referring to removed nodes.
                for (int i = 0; i < owner.Children.Count; ++i) {
                    if (owner.Treebar.SelectedNodes.Contains(owner.Children[i])) {
                        owner.Treebar.SelectedNodes.Remove(owner.Children[i]);
                    }
                    if (owner.Treebar.SelectedNode == owner.Children[i]) {
                        owner.Treebar.SelectedNode = null;
                    }
                }
            }
            owner.Children.Clear();
            Refresh();
        }

        public void Add(string name, string text) {
            // The node's text doubles as its tooltip.
            var node = new TreebarNode {
                Name = name,
                Text = text,
                ToolTipText = text,
            };
            Add(node);
        }

        public void Add(TreebarNode node) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }

            node.Parent = owner;
            node.Treebar = owner.Treebar;
            owner.Children.Add(node);
            Refresh();
        }

        public void AddRange(TreebarNode[] nodes) {
            if (nodes == null) {
                throw new ArgumentNullException("nodes");
            }

            // Every node is adopted first and the layout refreshes once at the end; a null element
            // throws partway through, leaving the earlier nodes added.
            for (int i = 0; i < nodes.Length; i++) {
                TreebarNode node = nodes[i];
                node.Parent = owner;
                node.Treebar = owner.Treebar;
                owner.Children.Add(node);
            }

            Refresh();
        }

        public void CopyTo(TreebarNode[] array, int i) {
            // An empty list copies nothing.
            if (owner.Children.Count <= 0) return;
            Array.Copy(owner.Children.ToArray(), 0, array, i, owner.Children.Count);
        }

        public bool IsReadOnly {
            get { return false; }
        }

        public IEnumerator<TreebarNode> GetEnumerator() {
            return owner.Children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        internal void Refresh() {
            if (owner != null && owner.Treebar != null) {
                owner.Treebar.RefreshLayout();
            }
        }

        /// <summary>
        /// Returns a node to select only when the tree has RemoveUpdateSelection set and node is
        /// the selected node. It tries the next sibling, then the previous one, then the owner if
        /// node's parent is not the root, and otherwise returns null. For example, removing the
        /// selected only child of a non-root node selects that node.
        /// </summary>
        internal TreebarNode GetNextSelection(TreebarNode node) {
            if (owner.Treebar != null) {
                if (owner.Treebar.RemoveUpdateSelection) {
                    if (node == owner.Treebar.SelectedNode) {
                        TreebarNode nodeInfo;

                        nodeInfo = node.NextNode;
                        if (nodeInfo != null) {
                            return nodeInfo;
                        }

                        nodeInfo = node.PrevNode;
                        if (nodeInfo != null) {
                            return nodeInfo;
                        }

                        if (node.Parent != null && node.Parent != owner.Treebar.Root) {
                            return owner;
                        }
                    }
                }
            }
            return null;
        }
    }

    internal sealed class TreebarEventArgs : EventArgs {
        private readonly TreebarNode node;

        /// <summary>
        /// Carries the node the event refers to.
        /// </summary>
        internal TreebarEventArgs(TreebarNode node) {
            this.node = node;
        }

        internal TreebarNode Node {
            get { return node; }
        }
    }

    internal sealed class TreebarDrawNodeEventArgs : EventArgs {
        private readonly TreebarNode node;
        private readonly int y;

        /// <summary>
        /// Stores the node together with the y value it is given.
        /// </summary>
        internal TreebarDrawNodeEventArgs(TreebarNode node, int y) {
            this.node = node;
            this.y = y;
        }

        internal TreebarNode Node {
            get { return node; }
        }

        internal int Y {
            get { return y; }
        }
    }

    internal sealed class CompareNodes : IComparer<TreebarNode> {
        public int Compare(TreebarNode left, TreebarNode right) {
            // A null on either side compares as equal.
            if (left == null || right == null) {
                return 0;
            }

            // Nodes with children sort before nodes without, so a parent "zeta" comes before a
            // leaf "alpha".
            if (left.Nodes.Count > 0 && right.Nodes.Count == 0) {
                return -1;
            }

            if (right.Nodes.Count > 0 && left.Nodes.Count == 0) {
                return 1;
            }
            // Between two parents or two leaves, the text decides, compared ordinally and ignoring
            // case.
            return String.Compare(left.Text, right.Text, StringComparison.OrdinalIgnoreCase);
        }
    }
}
