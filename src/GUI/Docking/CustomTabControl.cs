/*
 * Hosts the tabs of one dock panel and lets the user drag them to reorder within the strip, move
 * them in from elsewhere, or split the panel in two. A mouse press records the press point, the
 * tab under it and a drag rectangle; moving outside that rectangle starts a drag of the tab under
 * the pointer. While dragging, DockDragOver either reorders tabs live or sizes and places the
 * shared DockManager.OverlayForm as a preview of the drop. DockDragDrop then splits the panel or
 * adds the tab, and closes the tab's previous DockForm host. The right-click menu acts on the tab
 * recorded by the last press.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using ZensaLix.IRC.Scripting;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.Docking
{
    internal sealed class CustomTabControl : NewTabControl
    {
        private readonly Dictionary<object, int> preferredPanelSize = new Dictionary<object, int>();

        /// <summary>
        /// Drag threshold around the last press, sized by SystemInformation.DragSize; while Empty
        /// no drag can start, and it is reset to Empty after each drop.
        /// </summary>
        private Rectangle dragSize = Rectangle.Empty;
        /// <summary>
        /// Client point of the last press; the context menu opens here and only when it lies
        /// outside DisplayRectangle, i.e. on the tab strip.
        /// </summary>
        private Point lastPoint = Point.Empty;
        private readonly DockPanel dockPanel;
        /// <summary>
        /// Tab under the last press, or null; every context-menu action targets this tab.
        /// </summary>
        private Tab lastClicked;
        private bool hideTabs;

        internal CustomTabControl(DockPanel dockPanel)
        {
            this.dockPanel = dockPanel;
            AllowDrop = true;
            Font = new Font(DockManager.OtherFont, (float)DockManager.OtherFontSize, DockManager.OtherFontStyle);
            // Tab colours are applied only once the main form already has a DockManager.
            if (Options.Options.MainForm.DockManager != null) Options.Options.MainForm.DockManager.SetTabColors(this);
        }

        internal bool HideTabs
        {
            get { return hideTabs; }
            set
            {
                hideTabs = value;
                UpdateStyles();
            }
        }

        internal Dictionary<object, int> PreferredPanelSize
        {
            get { return preferredPanelSize; }
        }
        internal DockPanel DockPanel
        {
            get { return dockPanel; }
        }
        /// <summary>
        /// True only when the panel, its container and the container's tab control all exist.
        /// </summary>
        internal bool PinnedTabs
        {
            get { return dockPanel != null && dockPanel.DockContainer != null && dockPanel.DockContainer.CustomTabControl != null; }
        }

        /// <summary>
        /// With tabs hidden the page area is the whole control, which also enlarges the drop zones
        /// tested against DisplayRectangle in DockDragOver and DockDragDrop.
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get
            {
                if (hideTabs)
                {
                    return new Rectangle(0, 0, Width, Height);
                }
                return base.DisplayRectangle;
            }
        }

        /// <summary>
        /// Accepts only Tab data. Over a tab, a tab that already belongs to this control is moved
        /// live to the hovered position; any other case previews where a drop would land using the
        /// overlay form.
        /// </summary>
        internal void DockDragOver(DragEventArgs e)
        {
            var phit = new Point(e.X, e.Y);
            phit = PointToClient(phit);
            var hoveringOnTab = GetPageByPoint(phit);
            if (!e.Data.GetDataPresent(typeof(Tab)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            var movingTab = (Tab)e.Data.GetData(typeof(Tab));
            var mtabIndex = FindIndex(movingTab);
            var htabIndex = FindIndex(hoveringOnTab);
            if ((hoveringOnTab != null) && mtabIndex > -1)
            {
                // Repeated DragOver events over the same tab do nothing until the pointer reaches
                // another tab or mouse up or drag leave clears lastHoverTab; otherwise the tab
                // would be inserted again on every event.
                if (hoveringOnTab == lastHoverTab) return;
                e.Effect = DragDropEffects.Move;
                if (movingTab == hoveringOnTab || mtabIndex == htabIndex)
                {
                    lastHoverTab = null;
                    return;
                }
                lastHoverTab = hoveringOnTab;
                // Moves the dragged tab to the hovered tab's index and selects it, so the reorder
                // is finished before the drop.
                Tabs.Insert(htabIndex, movingTab);
                SelectedTab = movingTab;
                SelectedTab.Visible = true;

            } else
            {
                // Pointer is off the strip, or the tab comes from another control.
                e.Effect = DragDropEffects.Link;
                // More than 18 pixels down inside the page area previews a half-panel split;
                // anywhere else the overlay covers the whole panel.
                if (DisplayRectangle.Contains(phit) && phit.Y > 18)
                {
                    // Top or bottom containers split side by side. E.g. panel width 501: pw =
                    // Math.Round(250.5) = 250 (ties round to even), so pointer X 300 puts a
                    // 250-wide overlay over the right half starting 250 pixels in.
                    if (dockPanel.DockContainer.Dock == DockStyle.Bottom || dockPanel.DockContainer.Dock == DockStyle.Top)
                    {
                        var pw = (int)Math.Round(dockPanel.Width / 2.0);
                        if (phit.X > pw)
                        {
                            var topCorner = dockPanel.PointToScreen(Point.Empty);
                            topCorner.X += pw;
                            DockManager.OverlayForm.Size = new Size(pw, dockPanel.Height);
                            DockManager.OverlayForm.Location = topCorner;
                        }
                        else
                        {
                            var topCorner = dockPanel.PointToScreen(Point.Empty);
                            DockManager.OverlayForm.Size = new Size(pw, dockPanel.Height);
                            DockManager.OverlayForm.Location = topCorner;
                        }
                    }
                    else
                    {
                        // Left or right containers split top and bottom, halving the height the
                        // same way.
                        var ph = (int)Math.Round(dockPanel.Height / 2.0);
                        if (phit.Y > ph)
                        {
                            var topCorner = dockPanel.PointToScreen(Point.Empty);
                            topCorner.Y += ph;
                            DockManager.OverlayForm.Size = new Size(dockPanel.Width, ph);
                            DockManager.OverlayForm.Location = topCorner;
                        }
                        else
                        {
                            var topCorner = dockPanel.PointToScreen(Point.Empty);
                            DockManager.OverlayForm.Size = new Size(dockPanel.Width, ph);
                            DockManager.OverlayForm.Location = topCorner;
                        }

                    }
                    if (!DockManager.OverlayForm.Visible) DockManager.OverlayForm.Visible = true;
                } else
                {
                    DockManager.OverlayForm.Size = dockPanel.Size;
                    DockManager.OverlayForm.Location = dockPanel.PointToScreen(Point.Empty);
                    if (!DockManager.OverlayForm.Visible) DockManager.OverlayForm.Visible = true;
                }
            }

        }

        /// <summary>
        /// Clears the hover memory so a later drag can reorder again, and hides the shared overlay.
        /// </summary>
        internal void DockDragLeave()
        {
            lastHoverTab = null;
            DockManager.OverlayForm.Visible = false;
            DockManager.OverlayForm.Dock = DockStyle.None;
        }

        /// <summary>
        /// Uses the same zones as DockDragOver. In the split zone the container gets a new tab
        /// control holding the tab, docked on the pointer's half and sized to that half; elsewhere
        /// the tab is added here if it is not already present. In both cases the tab's FormDocks
        /// entry is dropped, the overlay hidden and the drag threshold cleared.
        /// </summary>
        internal void DockDragDrop(DragEventArgs e)
        {
            var phit = new Point(e.X, e.Y);
            phit = PointToClient(phit);
            if (!e.Data.GetDataPresent(typeof(Tab)))
            {
                return;
            }
            var tabPage = (Tab)e.Data.GetData(typeof(Tab));
            // Captured before the tab is moved, because afterwards FindForm reports the new host.
            var oldForm = tabPage.FindForm();
            if (DisplayRectangle.Contains(phit) && phit.Y > 18)
            {
                if (dockPanel.DockContainer.Dock == DockStyle.Bottom || dockPanel.DockContainer.Dock == DockStyle.Top)
                {
                    var pw = (int)Math.Round(dockPanel.Width / 2.0);
                    // E.g. width 400, pointer X 250: 250 > 200, so the new control docks Right
                    // with size 200.
                    dockPanel.DockContainer.NewTabControl(dockPanel, new[]{tabPage}, (phit.X > pw) ? 
                        DockStyle.Right : DockStyle.Left, pw);
                } else
                {
                    var ph = (int)Math.Round(dockPanel.Height / 2.0);
                    dockPanel.DockContainer.NewTabControl(dockPanel, new[] { tabPage }, (phit.Y > ph) ? 
                        DockStyle.Bottom : DockStyle.Top, ph);
                }
                
                Options.Options.MainForm.DockManager.RemovePanels();
            }
            else
            {
                // A tab already in this control was reordered during DockDragOver, so only the
                // cleanup below runs.
                if(Tabs.Contains(tabPage) == false)
                {
                    var formTabPage = GetPageByPoint(phit);
                    int tabPageIndex = FindIndex(formTabPage);
                    if (tabPageIndex > -1)
                    {
                        // Inserted before the tab under the pointer; with no tab there it goes to
                        // the end.
                        Tabs.Insert(tabPageIndex, tabPage);
                    } else
                    {
                        Tabs.Add(tabPage);    
                    }
                    
                    SelectedTab = tabPage;
                    Options.Options.MainForm.DockManager.RemovePanels();
                }
            }
            if (Options.Options.MainForm.DockManager.FormDocks.ContainsKey(tabPage))
            {
                Options.Options.MainForm.DockManager.FormDocks.Remove(tabPage);
            }
            DockManager.OverlayForm.Visible = false;
            DockManager.OverlayForm.Dock = DockStyle.None;
            dragSize = Rectangle.Empty;
            // Only a DockForm that hosted the tab is closed; other hosts stay open.
            if (!(oldForm is DockForm)) return;
            oldForm.Close();
        }

        /// <summary>
        /// Passes focus on to the first child of the selected page.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (SelectedTab != null && SelectedTab.Controls.Count > 0)
                SelectedTab.Controls[0].Focus();
        }

        /// <summary>
        /// Each drag override runs the matching Dock handler before the base class raises its
        /// event.
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            DockDragLeave();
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
        /// A drag starts only with toolbars unlocked, the left button held, a press pending and the
        /// pointer outside the threshold. E.g. DragSize 4x4 and press at (50,10) gives (48,8,4,4);
        /// moving to (53,10) leaves it.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (General.LockToolbars) return;
            if ((e.Button & MouseButtons.Left) != MouseButtons.Left) return;
            if ((dragSize == Rectangle.Empty) || dragSize.Contains(e.X, e.Y)) return;
            // Re-centred on the current point, so after DoDragDrop returns the pointer must leave
            // this new rectangle before another drag.
            dragSize = new Rectangle(new Point(e.X - (SystemInformation.DragSize.Width / 2),
                e.Y - (SystemInformation.DragSize.Height / 2)), SystemInformation.DragSize);
            var phit = new Point(e.X, e.Y);
            var tabPage = GetPageByPoint(phit);
            if (tabPage == null) return;
            // Do Drag/Drop here
            DoDragDrop(tabPage, DragDropEffects.Move | DragDropEffects.Link);
        }

        /// <summary>
        /// Built only for a right click whose press landed on a tab in the strip.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Right) return;
            var contextMenu = new CustomContextMenu();
            if (lastClicked == null) return;
            if (DisplayRectangle.Contains(lastPoint)) return;
            var panel = DockManager.FindDockPanelTop(lastClicked);
            var cm = new CustomMenuItem { Text = Language.Undock };
            cm.Click += UnDock;
            contextMenu.Items.Add(cm);
            cm = new CustomMenuItem { Text = Language.Locked };
            cm.Click += ToggleLocked;
            // Locked and Pinned checkmarks reflect the top dock panel found for the clicked tab,
            // unchecked when none is found.
            cm.Checked = (panel != null && panel.Locked);
            contextMenu.Items.Add(cm);
            cm = new CustomMenuItem { Text = Language.Pinned };
            cm.Click += TogglePinned;
            cm.Checked = (panel != null && panel.Pinned);
            contextMenu.Items.Add(cm);
            cm = new CustomMenuItem { Text = Language.Clear };
            cm.Click += Clear;
            contextMenu.Items.Add(cm);
            cm = new CustomMenuItem { Text = Language.RemoveTab };
            cm.Click += Remove;
            contextMenu.Items.Add(cm);
            contextMenu.Items.Add(new ToolStripSeparator());
            cm = new CustomMenuItem { Text = Language.LockBars };
            cm.Click += MainForm.ToggleBars;
            cm.Checked = General.LockToolbars;
            contextMenu.Items.Add(cm);
            contextMenu.Items.Add(new ToolStripSeparator());
            cm = new CustomMenuItem { Text = Language.ClearAll };
            cm.Click += ClearAll;
            contextMenu.Items.Add(cm);
            cm = new CustomMenuItem { Text = Language.RemovePanel };
            cm.Click += RemoveAll;
            contextMenu.Items.Add(cm);
            contextMenu.Show(this, lastPoint);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            dragSize = new Rectangle(new Point(e.X - (SystemInformation.DragSize.Width / 2),
                e.Y - (SystemInformation.DragSize.Height / 2)), SystemInformation.DragSize);
            lastPoint = new Point(e.X, e.Y);
            lastClicked = GetPageByPoint(lastPoint);
        }

        /// <summary>
        /// Last tab a dragged tab was moved over; shared by DockDragOver, DockDragLeave and
        /// OnMouseUp.
        /// </summary>
        private Tab lastHoverTab;
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            lastHoverTab = null;
        }

        private static void ClearAll(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.ClearAll();
        }
        private void ToggleLocked(object sender, EventArgs e)
        {
            if (lastClicked == null) return;
            var panel = DockManager.FindDockPanelTop(lastClicked);
            if (panel == null) return;
            // Calls the panel's own handler with the panel as sender.
            panel.ToggleLocked(panel, EventArgs.Empty);
        }
        private void TogglePinned(object sender, EventArgs e)
        {
            if (lastClicked == null) return;
            var panel = DockManager.FindDockPanelTop(lastClicked);
            if (panel == null) return;
            panel.TogglePinned(panel, EventArgs.Empty);
        }
        private void UnDock(object sender, EventArgs e)
        {
            if (lastClicked == null) return;
            Options.Options.MainForm.DockManager.Undock(lastClicked);
            Options.Options.MainForm.DockManager.RemovePanels();
        } 
        /// <summary>
        /// A FormWindow clears only the first of its text view, nick list or picture; any other
        /// content is cleared through DockManager.
        /// </summary>
        private void Clear(object sender, EventArgs e)
        {
            if (lastClicked == null) return;
            var window = Options.Options.MainForm.DockManager.GetForm(lastClicked) as FormWindow;
            if (window != null)
            {
                if (window.TextView != null)
                {
                    window.TextView.Clear();
                }
                else if (window.Nicklist != null)
                {
                    window.Nicklist.Clear();
                }
                else if (window.PictureWindow)
                {
                    window.ClearBitmap(false);
                }
            } else
            {
                Options.Options.MainForm.DockManager.Clear(lastClicked);
            }
        }
        /// <summary>
        /// A tab with a form is closed through that form; a tab without one is removed from the
        /// strip directly.
        /// </summary>
        private void RemoveAll(object sender, EventArgs e)
        {
            foreach (Tab tabPage in Tabs)
            {
                var oldForm = Options.Options.MainForm.DockManager.GetForm(tabPage);
                if (oldForm != null)
                {
                    oldForm.Close();
                }
                else
                {
                    Tabs.Remove(tabPage);
                }
            }
            Options.Options.MainForm.DockManager.RemovePanels();
        }
        private void Remove(object sender, EventArgs e)
        {
            // When the tab has a form, closing it is all this method does; RemovePanels runs only
            // for tabs without one.
            if (lastClicked == null) return;
            Form oldForm = Options.Options.MainForm.DockManager.GetForm(lastClicked);
            if (oldForm != null)
            {
                oldForm.Close();
                return;
            }
            if (Tabs.Contains(lastClicked)) Tabs.Remove(lastClicked);
            Options.Options.MainForm.DockManager.RemovePanels();
        }

        /// <summary>
        /// Returns the first tab whose header bounds contain the client point, or null.
        /// </summary>
        internal Tab GetPageByPoint(Point pt)
        {
            Tab tabPage = null;
            
            for (var i = 0; i < Tabs.Count; i++)
            {
                var tabrect = GetTabBounds(Tabs[i]);
                if (!tabrect.Contains(pt)) continue;
                tabPage = Tabs[i];
                break;
            }
            return tabPage;
        }

        /// <summary>
        /// Compares by reference and returns -1 when the tab is absent, including null.
        /// </summary>
        private int FindIndex(Tab tabPage)
        {
            for (var i = 0; i < Tabs.Count; i++)
            {
                if (Tabs[i] == tabPage)
                {
                    return i;
                }
            }
            return -1;
        }

    }
}
