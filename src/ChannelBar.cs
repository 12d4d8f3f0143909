/*
 * Keeps a tool strip of tabs with one button per window, grouped by server, and mirrors those tabs
 * into two window menus on the main form. Tabs are found by Name: a button carries the window
 * name, and the separator before each later server group is named Tools.Seperator plus the server.
 * Add, Remove, Rename, ChangeText and ChangeFocus edit Items and then call BuildMdiList, so the
 * menus follow the current Items order. During a drag, OnDragOver records the target item in
 * moveAfter and a rectangle in lastInsertionMarkRect, and OnPaint draws a marker from that
 * rectangle until a drop or leave empties it. Entering and leaving a tab swaps the strip's
 * ContextMenu between a per-window menu and a single hide entry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI;

namespace ZensaLix
{
    public sealed class ChannelBar : ToolStrip
    {
        /// <summary>
        /// Source of the click and mouse handlers, the window control and the two menus that
        /// BuildMdiList fills.
        /// </summary>
        private readonly MainForm mainForm;
        /// <summary>
        /// Where OnPaint draws the insertion marker; Rectangle.Empty means no marker is drawn.
        /// </summary>
        private Rectangle lastInsertionMarkRect;
        /// <summary>
        /// Item under the pointer at the previous drag-over, used to tell a first arrival on an
        /// item from continued hovering over it.
        /// </summary>
        private ToolStripItem lastSeen;
        /// <summary>
        /// Drop target chosen in OnDragOver; null means the pointer is in the trailing half of the
        /// last item.
        /// </summary>
        private ToolStripItem moveAfter;

        /// <summary>
        /// Starts hidden with AllowDrop on so drag events reach the overrides below, and uses
        /// double-buffered user painting because OnPaint draws the marker over the items.
        /// </summary>
        public ChannelBar(MainForm mainForm)
        {
            this.mainForm = mainForm;
            BackColor = SystemColors.Control;
            CanOverflow = true;
            CausesValidation = true;
            Location = new Point(0, 0);
            Name = "toolStrip1";
            RenderMode = ToolStripRenderMode.System;
            Size = new Size(111, 20);
            Stretch = true;
            Visible = false;
            AllowDrop = true;
            GripStyle = ToolStripGripStyle.Visible;
            OverflowButton.DropDown.DropShadowEnabled = true;
            OverflowButton.DropDown.RenderMode = ToolStripRenderMode.System;
            MouseClick += DockControlMouseClick;
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            UpdateStyles();
        }


        /// <summary>
        /// Exposes the target computed in OnDragOver to code that handles the drop.
        /// </summary>
        public ToolStripItem MoveAfter
        {
            get
            {
                return moveAfter;
            }
            set
            {
                moveAfter = value;
            }
        }

        /// <summary>
        /// Channel and private names are placed inside their server's group, and any other name is
        /// treated as a server window and appended at the end. Empty text returns before any item
        /// is made and before the menus are rebuilt.
        /// </summary>
        public void Add(string name, string server, string text)
        {

            // Dont create a blank tab
            if (string.IsNullOrEmpty(text)) return;

            // Find out some info about this window
            var isChan = Tools.IsChan(name);
            var isPriv = Tools.IsPriv(name);

            // Create new tabs
            var button = new DockButton();
            button.DisplayStyle = ToolStripItemDisplayStyle.Text;
            button.ImageTransparentColor = Color.Magenta;
            button.Size = new Size(27, 17);
            button.MouseUp += mainForm.ToolstripItemMouseUp;
            button.MouseDown += mainForm.ToolstripItemMouseDown;
            button.AutoSize = true;
            // Ampersands are doubled so they show literally and are not taken as mnemonic
            // prefixes, e.g. "A&B" shows as "A&B" and B is not underlined.
            button.Text = text.Replace("&", "&&");
            button.ToolTipText = text.Replace("&", "&&");
            button.Name = name;
            button.Click += mainForm.WindowControl.ChangeWindow;
            button.MouseEnter += ToolStripButtonMouseEnter;
            button.MouseLeave += ToolStripButtonMouseLeave;
            button.ForeColor = (Color)Options.Colors[36];
            button.Padding = new Padding(0);
            // Channel and private tabs use the regular menu font, and server tabs are bold.
            button.Font = (isChan || isPriv) ? new Font(SystemInformation.MenuFont, FontStyle.Regular) : new Font(SystemInformation.MenuFont, FontStyle.Bold);
            // Centred when docked top or bottom, left-aligned when docked on a side, the same rule
            // ForceRepaint reapplies.
            button.TextAlign = (string.Compare(Options.Dockside, "top", true) == 0 || string.Compare(Options.Dockside, "bottom", true) == 0) ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft;

            // Each index stays -1 until the scan finds a matching item.
            var foundWhereToInsert = false;
            var serverIdx = -1;
            var lastChanIdx = -1;
            var lastPrivIdx = -1;
            var lastKnownIdx = -1;
            if (isChan || isPriv)
            {
                // Sort order 0 keeps channels and private windows in case-insensitive alphabetical
                // order inside their server's group.
                if (Options.WindowSortOrder == 0)
                {

                    // This is so we know where to add query tabs
                    for (var i = 0; i < Items.Count; i++)
                    {
                        // An exact name match marks the server's own tab.
                        if (string.Compare(Items[i].Name, server) == 0)
                        {
                            serverIdx = i;
                        }

                        // Any item whose Name contains the server string counts as part of that
                        // server's group, and lastKnownIdx ends on the last such item scanned.
                        if (Items[i].Name.IndexOf(server) > -1)
                        {
                            if (Tools.IsPriv(Items[i].Name) && lastPrivIdx == -1)
                            {
                                lastPrivIdx = i;
                            }

                            lastKnownIdx = i;

                            // Separators are left out so only real channel tabs take part in the
                            // ordering.
                            if (Tools.IsChan(Items[i].Name) && !Items[i].Name.StartsWith(Tools.Seperator))
                            {

                                // Inserts before the first channel whose text sorts after the new
                                // text. Example: with "#alpha" and "#delta", adding "#beta"
                                // records #alpha in lastChanIdx, then finds "#delta" greater and
                                // inserts at its index.
                                if (isChan && string.Compare(Items[i].Text, text, true) > 0)
                                {
                                    Items.Insert(i, button);
                                    foundWhereToInsert = true;
                                    break;
                                }

                                lastChanIdx = i;

                            }
                            else if (Tools.IsPriv(Items[i].Name))
                            {

                                if (isPriv && string.Compare(Items[i].Text, text, true) > 0)
                                {
                                    Items.Insert(i, button);
                                    foundWhereToInsert = true;
                                    break;
                                }
                            }
                        }
                    }

                    // No later entry was found: a channel goes after the group's last channel or
                    // straight after the server tab, and a private window goes after the group's
                    // last item. When serverIdx is still -1, serverIdx + 1 puts the tab at index
                    // 0.
                    if (!foundWhereToInsert)
                    {
                        if (isChan)
                        {
                            if (lastChanIdx > -1)
                            {
                                Items.Insert(lastChanIdx + 1, button);
                            }
                            else
                            {
                                Items.Insert(serverIdx + 1, button);
                            }
                        }
                        else
                        {
                            if (lastKnownIdx > -1)
                            {
                                Items.Insert(lastKnownIdx + 1, button);
                            }
                            else
                            {
                                if (lastKnownIdx == -1)
                                {
                                    Items.Insert(serverIdx + 1, button);
                                }
                                else
                                {
                                    Items.Insert(serverIdx + 1, button);
                                }
                            }
                        }
                    }
                }
                else
                {

                    // For any other sort order the tab goes after the last item of its server's
                    // group, or at the end of the strip when the group has no items.
                    for (var i = 0; i < Items.Count; i++)
                    {
                        if (Items[i].Name.IndexOf(server) > -1)
                        {
                            lastKnownIdx = i;
                        }
                    }

                    if (lastKnownIdx > -1)
                    {
                        Items.Insert(lastKnownIdx + 1, button);
                    }
                    else
                    {
                        Items.Add(button);
                    }
                }
            }
            else
            {
                // Server window
                if (Items.Count > 0)
                {

                    var seperator = new ToolStripSeparator();
                    // The separator's Name is the prefix plus the server, which lets Remove and
                    // Rename find it by server name.
                    seperator.Name = string.Format("{0}{1}", Tools.Seperator, server);
                    seperator.Margin = new Padding(0);
                    seperator.MouseUp += mainForm.ToolstripItemMouseUp;
                    seperator.MouseDown += mainForm.ToolstripItemMouseDown;
                    seperator.Visible = true;
                    Items.Add(seperator);
                }

                Items.Add(button);

            }

            BuildMdiList();
        }

        /// <summary>
        /// Disposes the tab whose Name matches case-insensitively and the separator named for it,
        /// relying on Dispose to take a ToolStripItem out of its owner's Items.
        /// </summary>
        public void Remove(string name)
        {

            // Remove tab
            for (var i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                if (string.Compare(item.Name, Tools.Seperator + name) == 0)
                {
                    item.Dispose();
                }

                if (string.Compare(Items[i].Name, name, true) == 0)
                {
                    Items[i].Dispose();
                }
            }

            // Remove seperator, if its the last item
            if (Items.Count > 0 && Items[0].Name.StartsWith(Tools.Seperator))
            {
                Items[0].Dispose();
            }

            BuildMdiList();
        }

        /// <summary>
        /// Changes only the Name keys of the separator and the tab; their displayed text is changed
        /// through ChangeText.
        /// </summary>
        public void Rename(string name, string newName)
        {

            if (Items.ContainsKey(Tools.Seperator + name))
            {
                Items[Tools.Seperator + name].Name = Tools.Seperator + newName;
            }

            if (Items.ContainsKey(name))
            {
                Items[name].Name = newName;
            }

            BuildMdiList();

        }

        /// <summary>
        /// Checks the matching tab and unchecks all others. The fore colour switches between
        /// Colors[23] and Colors[36] only when it already holds one of the two, so any other colour
        /// set on a tab stays.
        /// </summary>
        public void ChangeFocus(string name)
        {
            // Change button
            for (var i = 0; i < Items.Count; i++)
            {
                if (!Items[i].Name.StartsWith(Tools.Seperator))
                {
                    if (string.Compare(Items[i].Name, name, true) == 0)
                    {
                        if (Items[i].ForeColor == (Color)Options.Colors[23] || Items[i].ForeColor == (Color)Options.Colors[36])
                        {
                            Items[i].ForeColor = (Color)Options.Colors[23];
                        }

                        ((DockButton)Items[i]).Checked = true;
                    }
                    else
                    {
                        if (Items[i].ForeColor == (Color)Options.Colors[23] || Items[i].ForeColor == (Color)Options.Colors[36])
                        {
                            Items[i].ForeColor = (Color)Options.Colors[36];
                        }

                        ((DockButton)Items[i]).Checked = false;
                    }
                }
            }

            BuildMdiList();
        }

        /// <summary>
        /// Reapplies the layout for the current dock side to every item: separators get 6-pixel
        /// margins along the strip's axis (left/right when docked top or bottom, top/bottom on a
        /// side), and text alignment follows the rule in Add.
        /// </summary>
        public void ForceRepaint()
        {

            for (var i = 0; i < Items.Count; i++)
            {
                if (string.Compare(Options.Dockside, "top", true) == 0 || string.Compare(Options.Dockside, "bottom", true) == 0)
                {
                    if (Items[i].Name.StartsWith(Tools.Seperator))
                    {
                        Items[i].Margin = new Padding(6, 0, 6, 0);
                    }

                    Items[i].TextAlign = ContentAlignment.MiddleCenter;
                }
                else
                {
                    if (Items[i].Name.StartsWith(Tools.Seperator))
                    {
                        Items[i].Margin = new Padding(0, 6, 0, 6);
                    }

                    Items[i].TextAlign = ContentAlignment.MiddleLeft;
                }
            }
        }

        /// <summary>
        /// Text that is null or empty is ignored, but the menus are rebuilt either way.
        /// </summary>
        public void ChangeText(string name, string text)
        {

            if (Items.ContainsKey(name) && !string.IsNullOrEmpty(text))
            {
                Items[name].Text = text.Replace("&", "&&");
                Items[name].ToolTipText = text.Replace("&", "&&");
            }

            BuildMdiList();
        }

        /// <summary>
        /// Sets the strip's visibility and returns it. When the state already matches or no window
        /// is selected, only the flag is set. Otherwise a 100 ms timer on the selected window waits
        /// until Visible equals vis, then stops, clears itself and scrolls that window's message
        /// box up and then to the bottom.
        /// </summary>
        public bool Toggle(bool vis)
        {

            if (vis == this.Visible || !mainForm.WindowControl.Windows.ContainsKey(mainForm.WindowControl.SelectedWindow))
            {
                this.Visible = vis;
                return this.Visible;
            }

            var window = mainForm.WindowControl.Windows[mainForm.WindowControl.SelectedWindow];

            if (window == null) return this.Visible;

            // An existing timer on the window is reused and only a missing one is created.
            if (window.ToggleTimer == null) window.ToggleTimer = new Timer();

            window.ToggleTimer.Interval = 100;
            window.ToggleTimer.Tick += (sender, e) =>
            {
                if ((vis == false && this.Visible == false) || (vis == true && this.Visible == true))
                {
                    // A tick can arrive after an earlier tick has already set the timer to null,
                    // so it returns here.
                    if (window.ToggleTimer == null) return;
                    window.ToggleTimer.Stop();
                    window.ToggleTimer.Enabled = false;
                    window.ToggleTimer = null;
                    window.MessageBox.ScrollUp();
                    window.MessageBox.ScrollBottom();
                }
            };
            window.ToggleTimer.Enabled = true;
            window.ToggleTimer.Start();

            // DoScroll is false while visibility changes, and the timer handler above then does
            // the scrolling.
            window.MessageBox.DoScroll = false;
            this.Visible = vis;
            window.MessageBox.DoScroll = false;

            return this.Visible;
        }


        /// <summary>
        /// Drag coordinates are in screen space and are turned into client coordinates before
        /// hit-testing.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            Point clientPoint = PointToClient(new Point(drgevent.X, drgevent.Y));

            ToolStripItem item = GetItemAt(clientPoint);
            if (item != null)
            {
                // On first arriving at an item, it becomes the target and the marker covers its
                // bounds.
                if (item != lastSeen)
                {
                    moveAfter = item;
                    lastSeen = item;
                    lastInsertionMarkRect = item.Bounds;
                    Refresh();
                }
                else
                {
                    // Hovering on over the last item picks the leading or trailing half as a
                    // percentage of its width, or of its height when docked on a side. Example:
                    // X=200, width 40, pointer at 225 gives (25*100)/40 = 62, so moveAfter is null
                    // and the marker shifts to X=240; pointer at 210 gives 25, so the item stays
                    // the target at X=200.
                    ToolStripItem last = Items[Items.Count - 1] as ToolStripItem;
                    if (last != null)
                    {
                        if(item == last)
                        {
                            int win, mid;
                            if (this.Dock == DockStyle.Top || this.Dock == DockStyle.Bottom)
                            {
                                win = ((clientPoint.X - last.Bounds.X) * 100) / last.Width;
                                if (win >= 50)
                                {
                                    moveAfter = null;
                                    lastInsertionMarkRect = new Rectangle(last.Bounds.X + last.Width, last.Bounds.Y, last.Bounds.Width, last.Bounds.Height);
                                }
                                else
                                {
                                    moveAfter = item;
                                    lastInsertionMarkRect = new Rectangle(last.Bounds.X, last.Bounds.Y, last.Bounds.Width, last.Bounds.Height);
                                }
                            }
                            else
                            {
                                mid = ((clientPoint.Y - last.Bounds.Y) * 100) / last.Height;
                                if (mid >= 50)
                                {
                                    moveAfter = null;
                                    lastInsertionMarkRect = new Rectangle(last.Bounds.X, last.Bounds.Y + last.Height, last.Bounds.Width, last.Bounds.Height);
                                }
                                else
                                {
                                    moveAfter = item;
                                    lastInsertionMarkRect = new Rectangle(last.Bounds.X, last.Bounds.Y, last.Bounds.Width, last.Bounds.Height);
                                }
                            }
                            Refresh();
                        }
                    }
                }

            }

            // The base handler runs after the target and marker are updated.
            base.OnDragOver(drgevent);
        }

        /// <summary>
        /// An empty rectangle makes OnPaint skip the marker.
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            lastInsertionMarkRect = new Rectangle();
            base.OnDragLeave(e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            lastInsertionMarkRect = new Rectangle();
            base.OnDragDrop(e);
        }

        /// <summary>
        /// The base paints the items first so the marker is drawn on top of them.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {

            Graphics g = e.Graphics;

            base.OnPaint(e);

            if (lastInsertionMarkRect == Rectangle.Empty) return;

            int insertionMarkThickness = 6;

            // Horizontal: a two-pixel vertical bar at X+2 and X+3 spanning the rectangle's height,
            // with 6-pixel caps at its top and bottom. Example: X=240 puts the bar at 242–243 and
            // the caps from 240 to 245.
            if (this.Orientation == System.Windows.Forms.Orientation.Horizontal)
            {
                insertionMarkThickness = 6;
                int x = lastInsertionMarkRect.X;
                int x2 = x + 2;

                Point[] p1 = {
                    new Point(x2, lastInsertionMarkRect.Y ),
                    new Point(x2, lastInsertionMarkRect.Bottom - 1 ),
                    new Point(x2 + 1, lastInsertionMarkRect.Y ),
                    new Point(x2 + 1, lastInsertionMarkRect.Bottom - 1 )
                };
                g.DrawLines(SystemPens.ControlText, p1);
                Point[] p2 = {
                    new Point(x, lastInsertionMarkRect.Bottom - 1 ),
                    new Point(x + insertionMarkThickness - 1, lastInsertionMarkRect.Bottom - 1 ),
                    new Point(x + 1, lastInsertionMarkRect.Bottom - 2 ),
                    new Point(x + insertionMarkThickness - 2, lastInsertionMarkRect.Bottom - 2 )
                };
                g.DrawLines(SystemPens.ControlText, p2);
                Point[] p3 = {
                    new Point(x, lastInsertionMarkRect.Y ),
                    new Point(x + insertionMarkThickness - 1, lastInsertionMarkRect.Y ),
                    new Point(x + 1, lastInsertionMarkRect.Y + 1 ),
                    new Point(x + insertionMarkThickness - 2, lastInsertionMarkRect.Y + 1 )
                };
                g.DrawLines(SystemPens.ControlText, p3);

            }
            else
            {

                // Vertical: the same shape turned, a two-pixel bar at Y+2 and Y+3 across the width
                // with 6-pixel caps at the left and right edges.
                insertionMarkThickness = 6;
                int y = lastInsertionMarkRect.Y;
                int y2 = y + 2;

                Point[] p1 = {
                    new Point(lastInsertionMarkRect.X, y2),
                    new Point(lastInsertionMarkRect.Right - 1, y2),
                    new Point(lastInsertionMarkRect.X, y2 + 1),
                    new Point(lastInsertionMarkRect.Right - 1, y2 + 1)
                };
                g.DrawLines(SystemPens.ControlText, p1);

                Point[] p2 = {
                    new Point(lastInsertionMarkRect.X, y),
                    new Point(lastInsertionMarkRect.X, y + insertionMarkThickness - 1),
                    new Point(lastInsertionMarkRect.X + 1, y + 1),
                    new Point(lastInsertionMarkRect.X + 1, y + insertionMarkThickness - 2)
                };
                g.DrawLines(SystemPens.ControlText, p2);

                Point[] p3 = {
                    new Point(lastInsertionMarkRect.Right - 1, y),
                    new Point(lastInsertionMarkRect.Right - 1, y + insertionMarkThickness - 1),
                    new Point(lastInsertionMarkRect.Right - 2, y + 1),
                    new Point(lastInsertionMarkRect.Right - 2, y + insertionMarkThickness - 2)
                };
                g.DrawLines(SystemPens.ControlText, p3);

            }
        }


        /// <summary>
        /// Builds a context menu for the hovered tab and sets it as the strip's menu, so a
        /// right-click over a tab acts on its window. Each entry carries the tab's Name so
        /// ParseDockMenu knows the window, and its Tag picks the action.
        /// </summary>
        private void ToolStripButtonMouseEnter(object sender, EventArgs e)
        {
            var button = (DockButton)sender;

            if (button == null) return;

            var form = mainForm.WindowControl.GetFormWindow(button.Name);

            if (form == null) return;

            var restoreMenu = new MenuItem
            {
                Name = button.Name,
                Text = Language.Restore,
                Tag = "restore"
            };
            restoreMenu.Click += mainForm.WindowControl.ParseDockMenu;
            // Restore is disabled when the form is normal and visible, minimize when it is
            // minimized or hidden, and maximize when it is maximized and visible.
            if (form.WindowState == FormWindowState.Normal && form.Visible)
                restoreMenu.Enabled = false;

            var minimizeMenu = new MenuItem
            {
                Name = button.Name,
                Text = Language.Minimize,
                Tag = "minimize"
            };
            minimizeMenu.Click += mainForm.WindowControl.ParseDockMenu;
            if (form.WindowState == FormWindowState.Minimized || !form.Visible)
                minimizeMenu.Enabled = false;

            var maximizeMenu = new MenuItem
            {
                Name = button.Name,
                Text = Language.Maximize,
                Tag = "maximize"
            };
            maximizeMenu.Click += mainForm.WindowControl.ParseDockMenu;
            if (form.WindowState == FormWindowState.Maximized && form.Visible)
                maximizeMenu.Enabled = false;

            // A MenuItem whose text is "-" is drawn as a separator line.
            var sep1 = new MenuItem
            {
                Name = button.Name,
                Text = "-"
            };

            var menuPrev = new MenuItem
            {
                Name = button.Name,
                Text = Language.Previous,
                Tag = "prev"
            };
            menuPrev.Click += mainForm.WindowControl.ParseDockMenu;


            var menuNext = new MenuItem
            {
                Name = button.Name,
                Text = Language.Next,
                Tag = "next"
            };
            menuNext.Click += mainForm.WindowControl.ParseDockMenu;


            var sep2 = new MenuItem
            {
                Name = button.Name,
                Text = "-"
            };

            var menuRejoin = new MenuItem
            {
                Name = button.Name,
                Text = Language.Rejoin,
                Tag = "rejoin"
            };
            menuRejoin.Click += mainForm.WindowControl.ParseDockMenu;

            // Reads Dock when the form has no MDI parent and Undock when it has one.
            var menuDockWindow = new MenuItem
            {
                Name = button.Name,
                Text = (form.MdiParent == null) ? Language.Dock : Language.Undock,
                Tag = "dock"
            };
            menuDockWindow.Click += mainForm.WindowControl.ParseDockMenu;

            var sep3 = new MenuItem
            {
                Name = button.Name,
                Text = "-"
            };

            var menuClearQuerys = new MenuItem
            {
                Name = button.Name,
                Text = Language.ClearQuerys,
                Tag = "clearquerys"
            };
            menuClearQuerys.Click += mainForm.WindowControl.ParseDockMenu;

            var menuClose = new MenuItem
            {
                Name = button.Name,
                Text = Language.Close,
                Tag = "close"
            };
            menuClose.Click += mainForm.WindowControl.ParseDockMenu;

            var menuDock = new ContextMenu();

            // Normal channel menu
            if (!Tools.IsTool(button.Name) && Tools.IsChan(form.Name))
            {
                menuDock.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]{
				restoreMenu,
				minimizeMenu,
				maximizeMenu,
				sep1,
				menuPrev,
				menuNext,
				sep2,
				menuRejoin,
				menuDockWindow,
				sep3,
                menuClearQuerys,
				menuClose});

                menuDock.Name = "Menu";
            }
            else
            {
                menuDock.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]{
				restoreMenu,
				minimizeMenu,
				maximizeMenu,
				sep1,
				menuPrev,
				menuNext,
				sep2,
				menuDockWindow,
				sep3,
                menuClearQuerys,
				menuClose});

                menuDock.Name = "Menu";
            }

            ContextMenu = menuDock;
        }

        /// <summary>
        /// Leaving a tab restores a strip menu with the single hide-channelbar entry.
        /// </summary>
        private void ToolStripButtonMouseLeave(object sender, EventArgs e)
        {
            var hideMenu = new MenuItem
            {
                Name = "Menu1",
                Text = Language.HideChannelbar,
                Tag = "hidedockbar"
            };
            hideMenu.Click += mainForm.WindowControl.ParseDockMenu;

            var menuDock = new ContextMenu();
            menuDock.MenuItems.Add(hideMenu);
            ContextMenu = menuDock;
        }

        /// <summary>
        /// Clears both window menus and refills them from Items in order, so every tab and
        /// separator has a matching entry in each.
        /// </summary>
        private void BuildMdiList()
        {

            mainForm.ToolStripMenuItem33.DropDown.Items.Clear();
            // Index 7 of ContextMenu1 is the submenu that holds the window list.
            mainForm.ContextMenu1.MenuItems[7].MenuItems.Clear();

            for (var i = 0; i < Items.Count; i++)
            {
                if (!Items[i].Name.StartsWith(Tools.Seperator))
                {

                    string text;

                    // Menu text is cut to the first 15 characters.
                    if (Items[i].Text.Length > 15)
                    {
                        text = Items[i].Text.Substring(0, 15);
                    }
                    else
                    {
                        text = Items[i].Text;
                    }

                    var toolstip = new ToolStripMenuItem();
                    toolstip.Name = Items[i].Name;
                    toolstip.Padding = new Padding(0);
                    toolstip.Tag = "changemdi";
                    toolstip.Text = text;
                    toolstip.Click += mainForm.ParseMenuItem;

                    // Items at indexes 0 to 8 get Alt+1 to Alt+9. Separators count toward the
                    // index, so with a separator at index 2 the tab at index 3 gets Alt+4.
                    if (i < 9)
                    {
                        toolstip.ShortcutKeys = Keys.Alt | (Keys)Enum.Parse(typeof(Keys), "D" + (i + 1));
                    }

                    // The entry for the selected window is checked, using an exact case-sensitive
                    // match.
                    if (Items[i].Name == mainForm.WindowControl.SelectedWindow)
                    {
                        toolstip.Checked = true;
                    }

                    mainForm.ToolStripMenuItem33.DropDown.Items.Add(toolstip);

                    var menuitem = new MenuItem();
                    menuitem.Name = Items[i].Name;
                    menuitem.Text = text;
                    menuitem.Tag = "changemdi";
                    menuitem.Click += mainForm.ParseMenuItem;

                    if (Items[i].Name == mainForm.WindowControl.SelectedWindow)
                    {
                        menuitem.Checked = true;
                    }


                    mainForm.ContextMenu1.MenuItems[7].MenuItems.Add(menuitem);

                }
                else
                {
                    var tools = new ToolStripSeparator();
                    mainForm.ToolStripMenuItem33.DropDown.Items.Add(tools);

                    var menutool = new MenuItem() { Name = Items[i].Name, Text = "-" };

                    mainForm.ContextMenu1.MenuItems[7].MenuItems.Add(menutool);
                }
            }
        }

        /// <summary>
        /// A middle click on a tab disposes that tab's window form, and clicks with other buttons
        /// or off a tab do nothing.
        /// </summary>
        private void DockControlMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Middle) return;

            var dockButton = GetItemAt(e.Location) as DockButton;

            if (dockButton == null) return;

            var form = mainForm.WindowControl.GetFormWindow(dockButton.Name);

            if (form != null) form.Dispose();
        }
    }
}
