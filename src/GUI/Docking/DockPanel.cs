/*
 * Wraps one CustomTabControl in a docked panel that fills one slot of a DockContainer's panels
 * list. While a Tab is dragged over the panel, DockManager's shared overlay form covers it; on
 * drop, the tab joins this tab control, DockManager.RemovePanels runs and the tab leaves
 * FormDocks. Unless toolbars are locked, the user can drag the padded edge that RefreshPanels
 * gives every panel but the last; OnMouseMove then trades size with the next panel in the list,
 * keeping their sum. The tab strip is hidden for fewer than two tabs unless the container has a
 * pinned tab control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.Options;
using ZensaLix.Utils;
using Tab = ZensaLix.GUI.Controls.NewTabControl.Tab;

namespace ZensaLix.GUI.Docking
{
    internal sealed class DockPanel : Panel
    {
        private readonly DockContainer dockContainer;

        private readonly CustomTabControl customTabControl;

        /// <summary>
        /// Set by OnMouseDown over a grip; cleared on mouse up or when the pointer leaves.
        /// </summary>
        private bool isResizing;

        /// <summary>
        /// Pointer position in client coordinates at mouse down or at the last recorded move;
        /// resize deltas are measured from it.
        /// </summary>
        private Point lastPoint;

        internal DockPanel(DockStyle dockStyle, DockContainer dockContainer)
        {
            // Custom, double-buffered painting that redraws on every resize.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            this.dockContainer = dockContainer;

            BorderStyle = BorderStyle.None;
            Dock = dockStyle;
            Margin = new Padding(0);
            Padding = new Padding(0);

            AllowDrop = true;

            // The tab control fills the panel; its add and remove events keep HideTabs in step
            // with the tab count.
            customTabControl = new CustomTabControl(this) { TabLocation = TabLocation.BottomLeft, AllowDrop = true, TabIndex = 0, Dock = DockStyle.Fill };
            customTabControl.ControlAdded += TabControlOnControlAdded;
            customTabControl.ControlRemoved += TabControlOnControlRemoved;
            Controls.Add(customTabControl);
        }

        /// <summary>
        /// Write-only: false clears the padding and with it the resize grip; true leaves the
        /// padding as it is.
        /// </summary>
        internal bool ShowNav { set { if (!value) { Padding = new Padding(0); } } }

        internal DockContainer DockContainer => dockContainer;

        internal CustomTabControl CustomTabControl => customTabControl;

        /// <summary>
        /// Accepts only Tab data. The drag point arrives in screen coordinates and is converted
        /// before it is tested against DisplayRectangle; inside that area, the overlay is sized and
        /// placed over this panel on screen.
        /// </summary>
        internal void DockDragOver(DragEventArgs e)
        {
            var point = new Point(e.X, e.Y);
            point = PointToClient(point);
            if (!e.Data.GetDataPresent(typeof(Tab)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            if (DisplayRectangle.Contains(point))
            {
                e.Effect = DragDropEffects.Move;
                DockManager.OverlayForm.Size = Size;
                DockManager.OverlayForm.Location = PointToScreen(Point.Empty);
                if (!DockManager.OverlayForm.Visible)
                {
                    DockManager.OverlayForm.Visible = true;
                }
            }
        }

        internal void DockDragDrop(DragEventArgs e)
        {
            var point = new Point(e.X, e.Y);
            point = PointToClient(point);
            if (!e.Data.GetDataPresent(typeof(Tab)))
            {
                return;
            }

            // The tab is added, then selected, only if the drop lands inside the panel and the tab
            // is not already here.
            var toDock = (Tab)e.Data.GetData(typeof(Tab));
            if (DisplayRectangle.Contains(point) && !CustomTabControl.Tabs.Contains(toDock))
            {
                CustomTabControl.Tabs.Add(toDock);
                CustomTabControl.SelectedTab = toDock;
                Options.Options.MainForm.DockManager.RemovePanels();
            }

            // The overlay is reset on every Tab drop, inside or outside.
            DockManager.OverlayForm.Visible = false;
            DockManager.OverlayForm.Dock = DockStyle.None;

            // The dropped tab leaves FormDocks whether or not it was added here.
            if (Options.Options.MainForm.DockManager.FormDocks.ContainsKey(toDock))
            {
                Options.Options.MainForm.DockManager.FormDocks.Remove(toDock);
            }
        }

        /// <summary>
        /// Leaving the panel during a drag hides the overlay.
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            DockManager.OverlayForm.Visible = false;
            DockManager.OverlayForm.Dock = DockStyle.None;
            base.OnDragLeave(e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            DockDragDrop(e);
            base.OnDragDrop(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            DockDragOver(e);
            base.OnDragOver(e);
        }

        /// <summary>
        /// Releasing the button or leaving the panel ends any resize and restores the cursor.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            isResizing = false;
            Cursor = Cursors.Default;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            isResizing = false;
            Cursor = Cursors.Default;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Nothing happens while toolbars are locked, when the pointer has not moved, or when
            // there is no second panel to trade size with.
            if (General.LockToolbars || e.X == lastPoint.X && e.Y == lastPoint.Y)
            {
                base.OnMouseMove(e);
                return;
            }

            if (dockContainer.Panels.Count < 2)
            {
                base.OnMouseMove(e);
                return;
            }

            // While hovering, a sizing cursor appears within 6 pixels of the grip edge, but only
            // on a side where RefreshPanels left padding. OnMouseDown starts a resize only under
            // such a cursor.
            if (!isResizing)
            {
                if (Dock == DockStyle.Left && Padding.Right > 0 && e.X > ClientRectangle.Right - 6)
                {
                    Cursor = Cursors.SizeWE;
                }
                else if (Dock == DockStyle.Right && Padding.Left > 0 && e.X > -1 && e.X < 6)
                {
                    Cursor = Cursors.SizeWE;
                }
                else if (Dock == DockStyle.Bottom && Padding.Top > 0 && e.Y < 6)
                {
                    Cursor = Cursors.SizeNS;
                }
                else if (Dock == DockStyle.Top && Padding.Bottom > 0 && e.Y > ClientRectangle.Bottom - 6)
                {
                    Cursor = Cursors.SizeNS;
                }
                else
                {
                    Cursor = Cursors.Default;
                }
            }
            else
            {
                switch (Dock)
                {
                    case DockStyle.Left:
                    case DockStyle.Right:
                        {
                            // This panel grows or shrinks by the pointer movement and the next
                            // panel in the list changes by the opposite amount, so their total
                            // stays constant. Example: for a left-docked panel, X moving from 100
                            // to 104 adds 4 to this width and removes 4 from the next. A
                            // right-docked panel's grip is its left edge, so the sign is reversed.
                            // The last panel has no next one.
                            var xdif = Math.Max(e.X, lastPoint.X) - Math.Min(e.X, lastPoint.X);
                            var growsX = Dock == DockStyle.Left ? e.X > lastPoint.X : lastPoint.X > e.X;
                            if (growsX)
                            {
                                Width += xdif;
                                var point = dockContainer.FindPanelIndex(this);
                                if (dockContainer.Panels.Count > 1 && point + 1 < dockContainer.Panels.Count)
                                {
                                    dockContainer.Panels[point + 1].Width -= xdif;
                                }
                            }
                            else if (e.X != lastPoint.X)
                            {
                                Width -= xdif;
                                var point = dockContainer.FindPanelIndex(this);
                                if (dockContainer.Panels.Count > 1 && point + 1 < dockContainer.Panels.Count)
                                {
                                    dockContainer.Panels[point + 1].Width += xdif;
                                }
                            }

                            // The left edge of a right-docked panel follows the pointer, so the
                            // pointer's client position stays at lastPoint.
                            if (Dock == DockStyle.Right)
                            {
                                base.OnMouseMove(e);
                                return;
                            }

                            break;
                        }

                    case DockStyle.Top:
                    case DockStyle.Bottom:
                        {
                            // Same trade on the height: a top-docked panel grows as Y increases, a
                            // bottom-docked one as Y decreases.
                            var ydif = Math.Max(e.Y, lastPoint.Y) - Math.Min(e.Y, lastPoint.Y);
                            var growsY = Dock == DockStyle.Top ? e.Y > lastPoint.Y : lastPoint.Y > e.Y;
                            if (growsY)
                            {
                                Height += ydif;
                                var point = dockContainer.FindPanelIndex(this);
                                if (dockContainer.Panels.Count > 1 && point + 1 < dockContainer.Panels.Count)
                                {
                                    dockContainer.Panels[point + 1].Height -= ydif;
                                }
                            }
                            else if (e.Y != lastPoint.Y)
                            {
                                Height -= ydif;
                                var point = dockContainer.FindPanelIndex(this);
                                if (dockContainer.Panels.Count > 1 && point + 1 < dockContainer.Panels.Count)
                                {
                                    dockContainer.Panels[point + 1].Height += ydif;
                                }
                            }

                            // The top edge of a bottom-docked panel follows the pointer, so the
                            // pointer's client position stays at lastPoint.
                            if (Dock == DockStyle.Bottom)
                            {
                                base.OnMouseMove(e);
                                return;
                            }

                            break;
                        }
                }
            }

            // Left and Top panels record the pointer, because moving their far edge does not shift
            // their client origin.
            lastPoint = new Point(e.X, e.Y);
            base.OnMouseMove(e);
        }

        /// <summary>
        /// A resize starts only if OnMouseMove has set a sizing cursor; the press point becomes the
        /// first reference.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (Cursor == Cursors.Default)
            {
                return;
            }

            isResizing = true;
            lastPoint = new Point(e.X, e.Y);
        }

        /// <summary>
        /// Tabs are hidden only when the container has no pinned tab control and Tabs.Count - 1 is
        /// below 2; a count of 2 hides them and a count of 3 keeps them.
        /// </summary>
        private void TabControlOnControlRemoved(object sender, ControlEventArgs e)
        {
            CustomTabControl.HideTabs = (dockContainer == null || dockContainer.CustomTabControl == null) &&
                                    CustomTabControl.Tabs.Count - 1 < 2;
        }

        /// <summary>
        /// On add, tabs are hidden for a count below 2, that is a single tab, unless the container
        /// has a pinned tab control.
        /// </summary>
        private void TabControlOnControlAdded(object sender, ControlEventArgs e)
        {
            CustomTabControl.HideTabs = (dockContainer == null || dockContainer.CustomTabControl == null) &&
                                    CustomTabControl.Tabs.Count < 2;
        }
    }
}
