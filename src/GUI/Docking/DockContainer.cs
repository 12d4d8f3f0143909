/*
 * Lays out a row or column of DockPanel children inside a panel docked to one side of the form,
 * each child wrapping a tab control. The panels list holds the order: NewTabControl inserts into
 * it, and RefreshPanels rebuilds Controls from it in reverse and sets the gaps between panels. On
 * resize, the main axis (width for a Top or Bottom strip, height otherwise) is either split by
 * ResizePanels, when some single-tab panel has a preferred size, or shared out as an equal delta
 * over the children. WndProc and OnPaint treat the inner strip reserved by SetPadding as a sizing
 * border or a painted border, depending on General.LockToolbars. With pinned tabs, the container
 * captures the first CustomTabControl added and opens a PopupPinnedForm for a clicked tab, tracked
 * through static DockManager state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.Options;
using ZensaLix.Utils;
using Tab = ZensaLix.GUI.Controls.NewTabControl.Tab;

// ReSharper disable LoopCanBeConvertedToQuery
// ReSharper disable AssignNullToNotNullAttribute

namespace ZensaLix.GUI.Docking
{
    internal sealed class DockContainer : Panel
    {
        /// <summary>
        /// Logical order of the child panels, used for before/after inserts and by DockPanel to
        /// find the neighbour it trades size with; Controls holds the same panels in reverse after
        /// RefreshPanels.
        /// </summary>
        private readonly List<DockPanel> panels = new List<DockPanel>();

        /// <summary>
        /// Set only in pinned-tab mode, by OnControlAdded. While it is non-null, WndProc skips its
        /// edge hit test and child DockPanels keep their tab strips visible.
        /// </summary>
        private CustomTabControl customTabControl;

        /// <summary>
        /// Client size at the end of the last non-zero OnResize; the equal-share resize measures
        /// its delta against it. It starts at 0x0, so the first resize counts the whole size as
        /// growth.
        /// </summary>
        private Size lastSize = new Size(0, 0);

        /// <summary>
        /// Fixed at construction; it only decides whether ControlAdded is watched.
        /// </summary>
        private bool pinnedTabs;

        internal DockContainer(DockStyle dockStyle, bool pinnedTabs)
        {
            // Dock is set before SetPadding because the padded side is chosen from it.
            Dock = dockStyle;
            BorderStyle = BorderStyle.None;
            Margin = new Padding(0);
            SetPadding();
            this.pinnedTabs = pinnedTabs;

            if (this.pinnedTabs)
            {
                ControlAdded += OnControlAdded;
            }

            // The count check keeps GetColor(139) inside the color list; with fewer entries the
            // default back color stays.
            if (ColorOptions.Colors.Count > 139)
            {
                BackColor = ColorOptions.GetColor(139);
            }
        }

        internal CustomTabControl CustomTabControl => customTabControl;

        internal List<DockPanel> Panels => panels;

        /// <summary>
        /// True as soon as one DockPanel child holds exactly one tab whose top dock panel, found
        /// through DockManager, has a non-empty Prefsize. ResizePanels uses the same test to mark
        /// panels as fixed.
        /// </summary>
        internal bool HasFixedSizePanels
        {
            get
            {
                for (var i = 0; i < Controls.Count; i++)
                {
                    var dp = Controls[i] as DockPanel;
                    if (dp?.CustomTabControl != null && dp.CustomTabControl.Tabs.Count > 0 &&
                        dp.CustomTabControl.Tabs.Count < 2)
                    {
                        var dpt = DockManager.FindDockPanelTop(dp.CustomTabControl.Tabs[0]);
                        if (dpt != null && dpt.Prefsize != Size.Empty)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Linear search by reference. An absent panel yields 0, the same as the first panel, so an
        /// insert relative to it lands at the front, or at index 1 for an after-insert.
        /// </summary>
        internal int FindPanelIndex(DockPanel dockPanel)
        {
            for (var i = 0; i < panels.Count; i++)
            {
                if (panels[i] == dockPanel)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Rebuilds Controls from panels and assigns the gaps; any change to panels shows only
        /// after this runs.
        /// </summary>
        internal void RefreshPanels()
        {
            Controls.Clear();

            // Added back to front, so Controls[0] is the last list panel and the last control is
            // panels[0].
            for (var i = panels.Count - 1; i > -1; i--)
            {
                Controls.Add(panels[i]);
            }

            // Every control except Controls[0] gets a 3-pixel gap on its right in a horizontal
            // strip or on its bottom in a vertical one; with three panels, Controls[1] and
            // Controls[2] are padded. DockPanel offers a resize grip only on a padded side, so the
            // last list panel, which has no next neighbour, gets none.
            for (var i = 0; i < Controls.Count; i++)
            {
                switch (Dock)
                {
                    case DockStyle.Top:
                    case DockStyle.Bottom:
                        Controls[i].Padding = new Padding(0, 0, (i > 0 && i < Controls.Count) ? 3 : 0, 0);
                        break;

                    case DockStyle.Left:
                    case DockStyle.Right:
                        Controls[i].Padding = new Padding(0, 0, 0, (i > 0 && i < Controls.Count) ? 3 : 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Creates a DockPanel holding tabPages and places it relative to dockPanel: Left and Top
        /// insert before it, Right and Bottom after it, and both panels get the requested size on
        /// that axis. A null dockPanel appends instead. Example: panels [A, B] with Right of A
        /// gives index 0 + 1, so [A, new, B].
        /// </summary>
        internal void NewTabControl(DockPanel dockPanel, Tab[] tabPages, DockStyle dockStyle, int size)
        {
            DockPanel newPanel = null;
            switch (dockStyle)
            {
                case DockStyle.Left:
                    newPanel = new DockPanel(DockStyle.Left, this)
                    {
                        Width = size
                    };

                    if (dockPanel != null)
                    {
                        dockPanel.Width = size;
                        var i = FindPanelIndex(dockPanel);
                        panels.Insert(i, newPanel);
                    }
                    else
                    {
                        panels.Add(newPanel);
                    }

                    break;

                // Right also builds a Left-docked panel; only the insert position differs, so
                // every panel in the strip docks the same way.
                case DockStyle.Right:
                    newPanel = new DockPanel(DockStyle.Left, this)
                    {
                        Width = size
                    };

                    if (dockPanel != null)
                    {
                        dockPanel.Width = size;
                        var i = FindPanelIndex(dockPanel);
                        i++;
                        panels.Insert(i, newPanel);
                    }
                    else
                    {
                        panels.Add(newPanel);
                    }

                    break;

                case DockStyle.Top:
                    newPanel = new DockPanel(DockStyle.Top, this)
                    {
                        Height = size
                    };

                    if (dockPanel != null)
                    {
                        dockPanel.Height = size;
                        var i = FindPanelIndex(dockPanel);
                        panels.Insert(i, newPanel);
                    }
                    else
                    {
                        panels.Add(newPanel);
                    }

                    break;

                // Bottom likewise builds a Top-docked panel and inserts after dockPanel.
                case DockStyle.Bottom:
                    newPanel = new DockPanel(DockStyle.Top, this)
                    {
                        Height = size
                    };

                    if (dockPanel != null)
                    {
                        dockPanel.Height = size;
                        var i = FindPanelIndex(dockPanel);
                        i++;
                        panels.Insert(i, newPanel);
                    }
                    else
                    {
                        panels.Add(newPanel);
                    }

                    break;

                // Fill ignores dockPanel and size and always appends.
                case DockStyle.Fill:
                    newPanel = new DockPanel(DockStyle.Fill, this);
                    panels.Add(newPanel);
                    break;
            }

            // Any other DockStyle, such as None, adds no panel and leaves tabPages untouched.
            if (newPanel == null)
            {
                return;
            }

            for (var i = 0; i < tabPages.Length; i++)
            {
                newPanel.CustomTabControl.Tabs.Add(tabPages[i]);
            }

            // Makes the new order visible and resets the gaps.
            RefreshPanels();
        }

        /// <summary>
        /// Reserves a strip of General.BorderSize pixels on the edge facing the rest of the form:
        /// right for Left, left for Right, top for Bottom and bottom for Top. Fill and None leave
        /// Padding as it is. OnPaint fills this strip.
        /// </summary>
        internal void SetPadding()
        {
            switch (Dock)
            {
                case DockStyle.Left:
                    Padding = new Padding(0, 0, General.BorderSize, 0);
                    break;

                case DockStyle.Right:
                    Padding = new Padding(General.BorderSize, 0, 0, 0);
                    break;

                case DockStyle.Bottom:
                    Padding = new Padding(0, General.BorderSize, 0, 0);
                    break;

                case DockStyle.Top:
                    Padding = new Padding(0, 0, 0, General.BorderSize);
                    break;
            }
        }

        /// <summary>
        /// Sizes the DockPanel children along the main axis. Fixed panels (single tab, non-empty
        /// Prefsize) get their preferred size and the flexible ones share what is left.
        /// </summary>
        internal void ResizePanels()
        {
            // Main axis length: width for a Top or Bottom strip, height otherwise.
            var freeSpace = (Dock == DockStyle.Bottom || Dock == DockStyle.Top) ? ClientSize.Width : ClientSize.Height;

            var needSpace = 0;
            var freeSpaceCount = 0;
            var fixedSpaceCount = 0;
            var freeSpaceSize = freeSpace;

            var sizeofItems = (Controls.Count > 0) ? freeSpace / Controls.Count : 0;

            // First pass: counts fixed and flexible DockPanels and adds the fixed preferred sizes
            // into needSpace.
            for (var i = 0; i < Controls.Count; i++)
            {
                var fixedNeed = false;
                // Children that are not DockPanels are left out of both counts.
                var dp = Controls[i] as DockPanel;
                if (dp != null)
                {
                    if (dp.CustomTabControl != null && dp.CustomTabControl.Tabs.Count > 0 &&
                        dp.CustomTabControl.Tabs.Count < 2)
                    {
                        var dpt = DockManager.FindDockPanelTop(dp.CustomTabControl.Tabs[0]);
                        if (dpt != null && dpt.Prefsize != Size.Empty)
                        {
                            fixedNeed = true;
                            fixedSpaceCount++;
                            if (Dock == DockStyle.Bottom || Dock == DockStyle.Top)
                            {
                                needSpace += dpt.Prefsize.Width;
                                freeSpaceSize += dpt.Prefsize.Width;
                            }
                            else
                            {
                                needSpace += dpt.Prefsize.Height;
                                freeSpaceSize += dpt.Prefsize.Height;
                            }
                        }
                    }

                    if (!fixedNeed)
                    {
                        freeSpaceCount++;
                        freeSpaceSize += sizeofItems;
                    }
                }
            }

            // The shortfall is shared evenly: reduce = floor((needSpace - freeSpace) /
            // fixedSpaceCount). Example: freeSpace 300 with fixed 200 and 150 gives needSpace 350,
            // reduce 25, so sizes 175 and 125. Flooring can leave the total up to fixedSpaceCount
            // - 1 pixels over; 351 gives 176 + 125 = 301.
            if (needSpace >= freeSpace)
            { // We need more space for fixed panels than we have so distribute the space
                // to the fixed panels and hide the others.
                var reduce = (int)Math.Floor((double)(needSpace - freeSpace) / fixedSpaceCount);

                for (var i = 0; i < Controls.Count; i++)
                {
                    var fixedNeed = false;
                    var dp = Controls[i] as DockPanel;
                    if (dp != null)
                    {
                        if (dp.CustomTabControl != null && dp.CustomTabControl.Tabs.Count > 0 &&
                            dp.CustomTabControl.Tabs.Count < 2)
                        {
                            var dpt = DockManager.FindDockPanelTop(dp.CustomTabControl.Tabs[0]);
                            if (dpt != null && dpt.Prefsize != Size.Empty)
                            {
                                fixedNeed = true;
                                if (Dock == DockStyle.Bottom || Dock == DockStyle.Top)
                                {
                                    dp.Width = dpt.Prefsize.Width - reduce;
                                }
                                else
                                {
                                    dp.Height = dpt.Prefsize.Height - reduce;
                                }
                            }
                        }

                        // In this case flexible panels collapse to zero along the axis.
                        if (!fixedNeed)
                        {
                            if (Dock == DockStyle.Bottom || Dock == DockStyle.Top)
                            {
                                dp.Width = 0;
                            }
                            else
                            {
                                dp.Height = 0;
                            }
                        }
                    }
                }
            }
            else
            { // We don't need all the free space so re-distribute the space.
                // extraSize = floor((freeSpace - needSpace) / freeSpaceCount). Example: freeSpace
                // 501 with one fixed 200 and two flexible panels gives extraSize 150 and a total
                // of 500; the missing pixel goes to lastFreePanel below.
                var extraSize = (int)Math.Floor((double)(freeSpace - needSpace) / freeSpaceCount);
                var freeSpaceLeft = 0;
                // Last flexible panel in Controls order, which is the earliest flexible panel in
                // the panels list.
                DockPanel lastFreePanel = null;
                for (var i = 0; i < Controls.Count; i++)
                {
                    var fixedNeed = false;
                    var dp = Controls[i] as DockPanel;
                    if (dp != null)
                    {
                        if (dp.CustomTabControl != null && dp.CustomTabControl.Tabs.Count > 0 &&
                            dp.CustomTabControl.Tabs.Count < 2)
                        {
                            var dpt = DockManager.FindDockPanelTop(dp.CustomTabControl.Tabs[0]);
                            if (dpt != null && dpt.Prefsize != Size.Empty)
                            {
                                fixedNeed = true;
                                if (Dock == DockStyle.Bottom || Dock == DockStyle.Top)
                                {
                                    dp.Width = dpt.Prefsize.Width;
                                    freeSpaceLeft += dpt.Prefsize.Width;
                                }
                                else
                                {
                                    dp.Height = dpt.Prefsize.Height;
                                    freeSpaceLeft += dpt.Prefsize.Height;
                                }
                            }
                        }

                        if (!fixedNeed)
                        {
                            lastFreePanel = dp;
                            if (Dock == DockStyle.Bottom || Dock == DockStyle.Top)
                            {
                                dp.Width = extraSize;
                                freeSpaceLeft += extraSize;
                            }
                            else
                            {
                                dp.Height = extraSize;
                                freeSpaceLeft += extraSize;
                            }
                        }
                    }
                }

                if (lastFreePanel != null && freeSpaceLeft < freeSpace)
                { // There is free space left that didn't occur because of rounding so add this to the last panel.
                    if (Dock == DockStyle.Bottom || Dock == DockStyle.Top)
                    {
                        lastFreePanel.Width += (freeSpace - freeSpaceLeft);
                    }
                    else
                    {
                        lastFreePanel.Height += (freeSpace - freeSpaceLeft);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the children filling the container after its size changes, by one of two
        /// strategies.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // A zero dimension returns before lastSize is updated, so the next real resize is
            // measured from the last non-zero size.
            if (Height == 0 || Width == 0)
            {
                return;
            }

            // The fixed-size path recomputes every size from scratch and does not use lastSize.
            if (HasFixedSizePanels)
            {
                ResizePanels();
            }
            else
            {
                try
                {
                    // Otherwise the change is split equally. Each child but the last moves by
                    // round(|new - old| / count), and the last takes whatever makes the sum equal
                    // the client size. Example: 300 to 400 over three 100-pixel panels gives a
                    // change of 33, so 133, 133 and 400 - 266 = 134.
                    if (Dock == DockStyle.Bottom || Dock == DockStyle.Top)
                    {
                        var width = ClientSize.Width;
                        if (Controls.Count == 1)
                        {
                            Controls[0].Width = Width;
                        }
                        else
                        {
                            var totalWidth = 0;
                            // Absolute difference over the child count, rounded; the sign comes
                            // from the comparison with lastSize below.
                            var widthChange = (int)Math.Round((double)(Math.Max(width, lastSize.Width) - Math.Min(width, lastSize.Width))
                                                              /
                                                              Controls.Count);
                            for (var i = 0; i < Controls.Count; i++)
                            {
                                // The last child absorbs the rounding, so the children exactly
                                // fill ClientSize.Width.
                                if (i == Controls.Count - 1)
                                {
                                    Controls[i].Width = width - totalWidth;
                                }
                                else
                                {
                                    if (width > lastSize.Width)
                                    {
                                        Controls[i].Width += widthChange;
                                    }
                                    else if (width < lastSize.Width)
                                    {
                                        Controls[i].Width -= widthChange;
                                    }

                                    totalWidth += Controls[i].Width;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Vertical strips do the same with heights.
                        var height = ClientSize.Height;
                        if (Controls.Count == 1)
                        {
                            Controls[0].Height = Height;
                        }
                        else
                        {
                            var totalHeight = 0;
                            var heightChange = (int)Math.Round((double)(Math.Max(height, lastSize.Height) - Math.Min(height, lastSize.Height))
                                                               /
                                                               Controls.Count);
                            for (var i = 0; i < Controls.Count; i++)
                            {
                                if (i == Controls.Count - 1)
                                {
                                    Controls[i].Height = height - totalHeight;
                                }
                                else
                                {
                                    if (height > lastSize.Height)
                                    {
                                        Controls[i].Height += heightChange;
                                    }
                                    else if (height < lastSize.Height)
                                    {
                                        Controls[i].Height -= heightChange;
                                    }

                                    totalHeight += Controls[i].Height;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only logged with a class prefix; lastSize is still updated
                    // below.
                    Tools.SDebug("DockContainer: " + ex.Message);
                }
            }

            // Recorded only after a resize with non-zero dimensions.
            lastSize = ClientSize;
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WindowsMessages.WM_ERASEBKGND:
                    try
                    {
                        base.WndProc(ref m);
                    }
                    catch (Exception)
                    {
                        // catch the exception when the control is diposed.
                    }

                    return;

                // Hit testing is changed only while toolbars are unlocked and no pinned tab
                // control has been captured; otherwise the base result stands.
                case WindowsMessages.WM_NCHITTEST:
                    try
                    {
                        if (!General.LockToolbars && CustomTabControl == null)
                        {
                            // LParam packs the screen x in its low word and y in its high word as
                            // signed 16-bit values, so positions left of or above the primary
                            // screen stay negative. In a 64-bit process ToInt32 throws
                            // OverflowException when the value does not fit, and the catch below
                            // passes the message to the base.
                            int x = (Int16)(m.LParam.ToInt32() & 0xffff),
                                y = (Int16)((m.LParam.ToInt32() & 0xffff0000) >> 16);
                            var point = PointToClient(new Point(x, y));

                            // Within 6 pixels of the inner edge, the result names the matching
                            // sizing border instead of the client area.
                            if (Dock == DockStyle.Left)
                            {
                                if (point.X > ClientRectangle.Right - 6)
                                {
                                    m.Result = (IntPtr)11; // HTRIGHT
                                    return;
                                }
                            }

                            if (Dock == DockStyle.Right)
                            {
                                if (point.X > -1 && point.X < 6)
                                {
                                    m.Result = (IntPtr)10; // HTLEFT
                                    return;
                                }
                            }

                            if (Dock == DockStyle.Bottom)
                            {
                                if (point.Y < 6)
                                {
                                    m.Result = (IntPtr)12; // HTTOP
                                    return;
                                }
                            }

                            if (Dock == DockStyle.Top)
                            {
                                if (point.Y > (ClientRectangle.Top - 6))
                                {
                                    m.Result = (IntPtr)15; // HTBOTTOM
                                    return;
                                }
                            }

                            // No edge matched, so normal hit testing applies.
                            base.WndProc(ref m);
                        }
                        else
                        {
                            base.WndProc(ref m);
                        }
                    }
                    catch (OverflowException)
                    {
                        base.WndProc(ref m);
                    }

                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// With toolbars locked, the padding strip from SetPadding is filled with the
        /// ToolingBorders color; when they are unlocked nothing is drawn over it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (!General.LockToolbars)
            {
                return;
            }

            using (var sb = new SolidBrush(ColorOptions.GetColor(Enums.Color.ToolingBorders)))
            {
                switch (Dock)
                {
                    case DockStyle.Left:
                        {
                            e.Graphics.FillRectangle(sb, Width - General.BorderSize, 0, Width, Height);
                        }

                        break;

                    case DockStyle.Right:
                        {
                            e.Graphics.FillRectangle(sb, 0, 0, General.BorderSize, Height);
                        }

                        break;

                    case DockStyle.Bottom:
                        {
                            e.Graphics.FillRectangle(sb, 0, 0, Width, General.BorderSize);
                        }

                        break;

                    case DockStyle.Top:
                        {
                            e.Graphics.FillRectangle(sb, 0, Height - General.BorderSize, Width, Height);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Attached only in pinned-tab mode. When an added child's first control is a
        /// CustomTabControl, it becomes the container's tab control; removing the handler before
        /// adding it keeps a single click handler even if the same control is added again.
        /// </summary>
        private void OnControlAdded(object sender, ControlEventArgs e)
        {
            if (e.Control.Controls.Count > 0)
            {
                var tc = e.Control.Controls[0] as CustomTabControl;
                if (tc != null)
                {
                    customTabControl = tc;
                    customTabControl.MouseClick -= CustomTabControlOnMouseClick;
                    customTabControl.MouseClick += CustomTabControlOnMouseClick;
                }
            }
        }

        /// <summary>
        /// Toggles a PopupPinnedForm for the clicked tab. LastTabPage and PopupPinnedForm are
        /// static on DockManager, so one popup is tracked across all containers.
        /// </summary>
        private void CustomTabControlOnMouseClick(object sender, MouseEventArgs e)
        {
            var hit = customTabControl.GetPageByPoint(e.Location);
            var reClick = hit == DockManager.LastTabPage;

            // The open popup is closed first, whether or not a new one opens.
            if (DockManager.PopupPinnedForm != null)
            {
                DockManager.PopupPinnedForm.Close();
            }

            // A click on empty space, or on the tab that opened the last popup, clears LastTabPage
            // and leaves the popup closed, so a second click on the same tab hides it.
            if (hit == null || reClick)
            {
                DockManager.LastTabPage = null;
                return;
            }

            DockManager.LastTabPage = hit;
            // Location is relative to Parent, so it is mapped to the screen and then into the main
            // form's client space, where the popup is placed.
            var pos = Options.Options.MainForm.PointToClient(this.Parent.PointToScreen(this.Location));
            DockManager.PopupPinnedForm = new PopupPinnedForm(customTabControl, hit, Dock);
            // Along the dock axis, the size comes from PreferredPanelSize for the tab's Tag, or
            // else from the tab control's PreferredSize, capped at 500 (a stored 650 gives 500);
            // across the axis, it matches the container. Left starts at the tab control's width,
            // Right ends at the container's left edge, Top starts below the tab control and Bottom
            // ends at the container's top.
            switch (Dock)
            {
                case DockStyle.Left:
                    {
                        int width = customTabControl.PreferredSize.Width;
                        if (customTabControl.PreferredPanelSize.ContainsKey(hit.Tag))
                        {
                            width = customTabControl.PreferredPanelSize[hit.Tag];
                        }

                        DockManager.PopupPinnedForm.Size = new Size(Math.Min(width, 500), Height);
                        DockManager.PopupPinnedForm.Location = new Point(customTabControl.Width, pos.Y);
                        break;
                    }

                case DockStyle.Right:
                    {
                        int width = customTabControl.PreferredSize.Width;
                        if (customTabControl.PreferredPanelSize.ContainsKey(hit.Tag))
                        {
                            width = customTabControl.PreferredPanelSize[hit.Tag];
                        }

                        DockManager.PopupPinnedForm.Size = new Size(Math.Min(width, 500), Height);
                        DockManager.PopupPinnedForm.Location = new Point(pos.X - DockManager.PopupPinnedForm.Size.Width, pos.Y);
                        break;
                    }

                case DockStyle.Top:
                    {
                        int height = customTabControl.PreferredSize.Height;
                        if (customTabControl.PreferredPanelSize.ContainsKey(hit.Tag))
                        {
                            height = customTabControl.PreferredPanelSize[hit.Tag];
                        }

                        DockManager.PopupPinnedForm.Size = new Size(Width, Math.Min(height, 500));
                        DockManager.PopupPinnedForm.Location = new Point(pos.X, pos.Y + customTabControl.Height);
                        break;
                    }

                case DockStyle.Bottom:
                    {
                        int height = customTabControl.PreferredSize.Height;
                        if (customTabControl.PreferredPanelSize.ContainsKey(hit.Tag))
                        {
                            height = customTabControl.PreferredPanelSize[hit.Tag];
                        }

                        DockManager.PopupPinnedForm.Size = new Size(Width, Math.Min(height, 500));
                        DockManager.PopupPinnedForm.Location = new Point(pos.X, pos.Y - DockManager.PopupPinnedForm.Size.Height);
                        break;
                    }
            }

            // Adding a control to the popup takes it out of hit.Controls, so index 0 is always the
            // next one, and the loop ends when the tab is empty.
            while (hit.Controls.Count > 0)
            {
                DockManager.PopupPinnedForm.Controls.Add(hit.Controls[0]);
            }

            DockManager.PopupPinnedForm.Show(Options.Options.MainForm);
        }
    }
}
