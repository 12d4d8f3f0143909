/*
 * Keeps a ToolStrip of window buttons grouped by server and mirrors that strip into two
 * window-list menus. Buttons whose names start with "#" (channels) or "!" (queries) go inside
 * their server's group, channels before queries, each set kept in String.Compare order by text.
 * Any other name starts a new group at the end, after a separator named "sep¦" plus the server
 * name. Add, Remove, Rename, ChangeFocus and ChangeText all finish by calling BuildMdiList, which
 * rebuilds both menus from the strip's current order. Hovering a button installs a context menu
 * for its window, and leaving the button clears it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix
{
    /// <summary>
    /// All grouping state lives in the ToolStrip's Items, not in this class. Their order and name
    /// prefixes ("#", "!", "sep¦", or none for a server) are what Add, Sort, Remove and
    /// BuildMdiList read and keep up.
    /// </summary>
    public class DockBar
    {
        private ToolStrip toolStrip;
        private MainForm mainForm;

        /// <summary>
        /// Both references are kept for the object's lifetime. mainForm supplies DockSide, the
        /// color table, the window lookups and the menus that BuildMdiList refills.
        /// </summary>
        public DockBar(MainForm _mainForm, ToolStrip _ToolStrip)
        {
            mainForm = _mainForm;
            toolStrip = _ToolStrip;
        }

        public void Add(string _Name, string _Server, string _Text)
        {
            // The button's Name is the window key that the click handler, the hover menu and
            // BuildMdiList pass on, and its Text is the caption shown.
            var dockButton = new DockButton(mainForm)
            {
                Text = _Text,
                ToolTipText = _Text,
                Name = _Name
            };
            dockButton.Click += mainForm.windowControl.ChangeWindow;
            dockButton.MouseEnter += MouseEnter;
            dockButton.MouseLeave += MouseLeave;
            // Colors[36] is the unfocused color that ChangeFocus toggles against Colors[23].
            // Starting here lets ChangeFocus recognise the button as one it may recolor.
            dockButton.ForeColor = (Color)MainForm.Colors[36];

            // Channels and queries get a regular font and server-level buttons get bold. When
            // CustomToolStripRenderer draws the strip, it replaces this style at paint time.
            if (_Name.StartsWith("#") || _Name.StartsWith("!"))
            {
                dockButton.Font = new Font(SystemInformation.MenuFont, FontStyle.Regular);
            }
            else
            {
                dockButton.Font = new Font(SystemInformation.MenuFont, FontStyle.Bold);
            }

            // Horizontal docks center the caption and vertical docks left-align it. ForceRepaint
            // reapplies the same rule when DockSide changes.
            if (mainForm.DockSide.ToLower() == "top" || mainForm.DockSide.ToLower() == "bottom")
            {
                dockButton.TextAlign = ContentAlignment.MiddleCenter;
            }
            else
            {
                dockButton.TextAlign = ContentAlignment.MiddleLeft;
            }

            // These indexes stay -1 until the scan finds a match. serverWindow is the exact server
            // button, insertAt is the last channel of that server, and lastChannel is the last
            // item whose name contains the server name at all.
            var isInserted = false;
            var insertAt = -1;
            var lastChannel = -1;
            var serverWindow = -1;
            var serverLastWindow = -1;
            var isChannel = false;
            var isQuery = false;

            if (_Name.StartsWith("#"))
            {
                isChannel = true;
            }
            if (_Name.StartsWith("!"))
            {
                isQuery = true;
            }

            // Example: the strip is "irc", "#a¦irc" (text "#a"), "#c¦irc" (text "#c") and Add is
            // called with "#b". Index 0 sets serverWindow to 0. At index 1, Compare("#a","#b") is
            // below zero, so insertAt becomes 1. At index 2, Compare("#c","#b") is above zero, so
            // the button is inserted at 2 and the order becomes #a, #b, #c.
            if (isChannel || isQuery)
            {
                for (var i = 0; i < toolStrip.Items.Count; i++)
                {
                    if (toolStrip.Items[i].Name == _Server)
                    {
                        serverWindow = i;
                    }
                    // This is a substring match, so the server's own button, its separator and
                    // every item whose name embeds the server name all count as part of its group.
                    if (toolStrip.Items[i].Name.IndexOf(_Server) > -1)
                    {
                        if (toolStrip.Items[i].Name.StartsWith("!") && serverLastWindow == -1)
                        {
                            serverLastWindow = i;
                        }
                        lastChannel = i;
                        if (toolStrip.Items[i].Name.StartsWith("#"))
                        {
                            // A channel goes in front of the first channel in the group whose text
                            // sorts after it. The loop breaks at once because the insert shifts
                            // every later index.
                            if (isChannel && String.Compare(toolStrip.Items[i].Text, _Text) > 0)
                            {
                                toolStrip.Items.Insert(i, dockButton);
                                isInserted = true;
                                break;
                            }
                            insertAt = i;
                        }
                        else if (toolStrip.Items[i].Name.StartsWith("!"))
                        {
                            // Queries use the same rule against other queries only, so a new query
                            // never lands in front of a channel.
                            if (isQuery && String.Compare(toolStrip.Items[i].Text, _Text) > 0)
                            {
                                toolStrip.Items.Insert(i, dockButton);
                                isInserted = true;
                                break;
                            }
                        }
                    }

                }
                if (!isInserted)
                {
                    // With no larger channel, a channel goes right after the group's last channel,
                    // or right after the server button if the server has none. If no exact server
                    // match was found, serverWindow + 1 is 0 and the button goes to the front.
                    if (isChannel)
                    {
                        if (insertAt > -1)
                        {
                            toolStrip.Items.Insert(insertAt + 1, dockButton);
                        }
                        else
                        {
                            toolStrip.Items.Insert(serverWindow + 1, dockButton);
                        }
                    }
                    else
                    {
                        // A query with no larger query goes after the last item of the group,
                        // which keeps it behind every channel and any earlier query.
                        if (lastChannel > -1)
                        {
                            toolStrip.Items.Insert(lastChannel + 1, dockButton);
                        }
                        else if (lastChannel == -1)
                        {
                            toolStrip.Items.Insert(serverWindow + 1, dockButton);
                        }
                        else
                        {
                            // shouldn't happen ;)
                            toolStrip.Items.Insert(serverWindow + 1, dockButton);
                        }

                    }
                }
            }
            else
            {
                // Separators go only between groups, so the first group on an empty strip gets
                // none. The separator's name carries the server so that Remove and Rename can find
                // it.
                if (toolStrip.Items.Count > 0)
                {
                    var seperator = new ToolStripSeparator();
                    seperator.Name = "sep¦" + _Server;

                    if (mainForm.DockSide.ToLower() == "top" || mainForm.DockSide.ToLower() == "bottom")
                    {
                        seperator.Margin = new Padding(6, 0, 6, 0);
                    }
                    else
                    {
                        seperator.Margin = new Padding(0, 6, 0, 6);
                    }
                    seperator.Visible = true;
                    toolStrip.Items.Add(seperator);
                }
                toolStrip.Items.Add(dockButton);
            }

            // Every Add rebuilds the menus, so a Sort that re-adds many buttons rebuilds them once
            // per button.
            BuildMdiList();
        }

        /// <summary>
        /// Sort rebuilds the strip in three steps. It reads the current items into groups, clears
        /// the strip, and then re-adds each group through Add: the server first, then its channels,
        /// then its queries, each list sorted by text.
        /// </summary>
        public void Sort()
        {
            var sorted = new ArrayList();
            var _Channels = new Hashtable();
            var _Queries = new Hashtable();
            var _Items = new ArrayList();
            var _Queries2 = new ArrayList();
            var _Name = "";

            // Channel and query texts pile up in _Items and _Queries2 until the next non-prefixed
            // item. At that point the lists are stored under the previous key and replaced.
            // Separator names have no prefix, so they also become keys with empty lists. Items
            // that come before the first key stay in the current lists and end up in the first
            // real group.
            for (var x = 0; x < toolStrip.Items.Count; x++)
            {
                if (toolStrip.Items[x].Name.StartsWith("#"))
                {
                    _Items.Add(toolStrip.Items[x].Text);
                }
                else if (toolStrip.Items[x].Name.StartsWith("!"))
                {
                    _Queries2.Add(toolStrip.Items[x].Text);
                }
                else
                {
                    if (_Name != "")
                    {
                        sorted.Add(_Name);
                        _Channels.Add(_Name, _Items);
                        _Queries.Add(_Name, _Queries2);
                        _Items = new ArrayList();
                        _Queries2 = new ArrayList();
                    }
                    _Name = toolStrip.Items[x].Name;
                }

            }

            // This stores the last group, which the loop never reaches. On an empty strip the only
            // key is the empty string.
            sorted.Add(_Name);
            _Channels.Add(_Name, _Items);
            _Queries.Add(_Name, _Queries2);
            _Items = new ArrayList();
            _Queries2 = new ArrayList();
            toolStrip.Items.Clear();

            for (var i = 0; i < sorted.Count; i++)
            {
                // A key that GetFormWindow cannot resolve is skipped along with its lists.
                // Separators are not re-added from the saved list, because Add creates a fresh one
                // for each server it appends.
                var parentControl = mainForm.windowControl.GetFormWindow(sorted[i].ToString());
                if (parentControl != null)
                {
                    Add(parentControl.Name, parentControl.Name, parentControl.Text);
                    if (_Channels.ContainsKey(parentControl.Name))
                    {
                        _Items = (ArrayList)_Channels[parentControl.Name];
                        _Items.Sort();
                        for (var x = 0; x < _Items.Count; x++)
                        {
                            // A channel's window name is rebuilt as its lowercased text, then "¦",
                            // then the server name. A text that maps to no window is dropped from
                            // the new strip.
                            var control = mainForm.windowControl.GetFormWindow(_Items[x].ToString().ToLower() + "¦" + parentControl.Name);
                            if (control != null)
                            {
                                Add(control.Name, parentControl.Name, control.Text);
                            }
                        }
                    }
                    if (_Queries.ContainsKey(parentControl.Name))
                    {
                        _Queries2 = (ArrayList)_Queries[parentControl.Name];
                        _Queries2.Sort();
                        for (var x = 0; x < _Queries2.Count; x++)
                        {
                            // A query's window name uses the same form with a leading "!".
                            var control = mainForm.windowControl.GetFormWindow("!" + _Queries2[x].ToString().ToLower() + "¦" + parentControl.Name);
                            if (control != null)
                            {
                                Add(control.Name, parentControl.Name, control.Text);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove takes off both the named button (name compared ignoring case) and the separator
        /// named after it, relying on Dispose to detach each item from the strip. The buttons of
        /// that server's channels and queries are not touched here.
        /// </summary>
        public void Remove(string _Name)
        {
            for (var i = 0; i < toolStrip.Items.Count; i++)
            {
                if (toolStrip.Items[i].Name == "sep¦" + _Name)
                {
                    toolStrip.Items[i].Dispose();
                }
                if (!toolStrip.Items[i].Name.StartsWith("sep¦"))
                {
                    DockButton DockButton = (DockButton)toolStrip.Items[i];
                    if (DockButton != null && DockButton.Name.ToLower() == _Name.ToLower())
                    {
                        toolStrip.Items[i].Dispose();
                    }
                }
            }

            // When the first group is removed, the next group's separator would be left at the
            // front of the strip, so a leading separator is disposed as well.
            if (toolStrip.Items.Count > 0)
            {
                if (toolStrip.Items[0].Name.StartsWith("sep¦"))
                {
                    toolStrip.Items[0].Dispose();
                }
            }

            BuildMdiList();
        }

        /// <summary>
        /// Rename gives the separator and the button the new key. The indexer returns null for a
        /// missing name, and the null checks skip that case.
        /// </summary>
        public void Rename(string _Name, string _NewName)
        {
            if (toolStrip.Items.ContainsKey("sep¦" + _Name))
            {
                var ToolSeperator = (ToolStripSeparator)toolStrip.Items["sep¦" + _Name];
                if (ToolSeperator != null)
                {
                    ToolSeperator.Name = "sep¦" + _NewName;
                }
            }
            var DockButton = (DockButton)toolStrip.Items[_Name];
            if (DockButton != null)
            {
                DockButton.Name = _NewName;
            }

            BuildMdiList();
        }

        /// <summary>
        /// Matching ignores case. The focused button is checked and every other button is
        /// unchecked. A button's color is changed only while it is Colors[23] or Colors[36], so any
        /// other color set elsewhere is kept.
        /// </summary>
        public void ChangeFocus(string _Name)
        {
            for (var i = 0; i < toolStrip.Items.Count; i++)
            {
                if (!toolStrip.Items[i].Name.StartsWith("sep¦"))
                {
                    var DockButton = (DockButton)toolStrip.Items[i];
                    if (DockButton != null)
                    {
                        if (DockButton.Name.ToLower() == _Name.ToLower())
                        {
                            if (DockButton.ForeColor == (Color)MainForm.Colors[23] ||
                            DockButton.ForeColor == (Color)MainForm.Colors[36])
                            {
                                DockButton.ForeColor = (Color)MainForm.Colors[23];
                            }
                            DockButton.Checked = true;
                        }
                        else
                        {
                            if (DockButton.ForeColor == (Color)MainForm.Colors[23] ||
                            DockButton.ForeColor == (Color)MainForm.Colors[36])
                            {
                                DockButton.ForeColor = (Color)MainForm.Colors[36];
                            }
                            DockButton.Checked = false;
                        }
                    }
                }
            }

            BuildMdiList();
        }

        /// <summary>
        /// ForceRepaint reapplies the orientation-dependent separator margins and text alignment
        /// that Add chose for the DockSide in effect at that time. It is meant for use after
        /// DockSide changes, and it leaves the menus alone.
        /// </summary>
        public void ForceRepaint()
        {
            for (var i = 0; i < toolStrip.Items.Count; i++)
            {
                if (mainForm.DockSide.ToLower() == "top" || mainForm.DockSide.ToLower() == "bottom")
                {
                    if (toolStrip.Items[i].Name.StartsWith("sep¦"))
                    {
                        toolStrip.Items[i].Margin = new Padding(6, 0, 6, 0);
                    }
                    toolStrip.Items[i].TextAlign = ContentAlignment.MiddleCenter;
                }
                else
                {
                    if (toolStrip.Items[i].Name.StartsWith("sep¦"))
                    {
                        toolStrip.Items[i].Margin = new Padding(0, 6, 0, 6);
                    }
                    toolStrip.Items[i].TextAlign = ContentAlignment.MiddleLeft;
                }
            }
        }

        /// <summary>
        /// ChangeText updates both the caption and the tooltip, then rebuilds the menus because
        /// their titles come from the button text.
        /// </summary>
        public void ChangeText(string _Name, string _Text)
        {
            var DockButton = (DockButton)toolStrip.Items[_Name];
            if (DockButton != null)
            {
                DockButton.Text = _Text;
                DockButton.ToolTipText = _Text;
            }

            BuildMdiList();
        }

        /// <summary>
        /// The menu is built on hover and not on click because a ToolStrip shows the single
        /// ContextMenu assigned to the whole strip. Swapping it on each enter makes a right-click
        /// show the menu for the hovered button.
        /// </summary>
        private void MouseEnter(object Sender, EventArgs e)
        {
            var DockButton = (DockButton)Sender;
            if (DockButton != null)
            {
                var foundWindow = mainForm.windowControl.GetFormWindow(DockButton.Name);
                // "@DCC" has no entry in the window lookup and is answered by mainForm.dccForm
                // instead. Any other name with no window gets no menu.
                if (foundWindow != null || (DockButton.Name == "@DCC" && mainForm.dccForm != null))
                {
                    // Every item carries the button name in Name and an action word in Tag.
                    // ParseDockMenu needs both to know which window to act on and what to do.
                    var ToggleMenu = new MenuItem();
                    ToggleMenu.Name = DockButton.Name;
                    ToggleMenu.Text = "Restore";
                    ToggleMenu.Tag = "restore";
                    ToggleMenu.Click += mainForm.windowControl.ParseDockMenu;

                    // Restore is disabled only when the window is already normal and visible, so a
                    // hidden normal window can still be restored.
                    if ((DockButton.Name.StartsWith("@DCC") && mainForm.dccForm != null) ? ((mainForm.dccForm.WindowState == FormWindowState.Normal)) : ((foundWindow.WindowState == FormWindowState.Normal) && (foundWindow.Visible == true)))
                    {
                        ToggleMenu.Enabled = false;
                    }

                    var minimizeMenu = new MenuItem();
                    minimizeMenu.Name = DockButton.Name;
                    minimizeMenu.Text = "Minimize";
                    minimizeMenu.Tag = "minimize";
                    minimizeMenu.Click += mainForm.windowControl.ParseDockMenu;

                    // Minimize is disabled when the window is minimized. For any window other than
                    // dccForm it is also disabled when the window is hidden.
                    if ((DockButton.Name.StartsWith("@DCC") && mainForm.dccForm != null) ? ((mainForm.dccForm.WindowState == FormWindowState.Minimized)) : ((foundWindow.WindowState == FormWindowState.Minimized) || (foundWindow.Visible == false)))
                    {
                        minimizeMenu.Enabled = false;
                    }

                    var maximizeMenu = new MenuItem();
                    maximizeMenu.Name = DockButton.Name;
                    maximizeMenu.Text = "Maximize";
                    maximizeMenu.Tag = "maximize";
                    maximizeMenu.Click += mainForm.windowControl.ParseDockMenu;

                    if ((DockButton.Name.StartsWith("@DCC") && mainForm.dccForm != null) ? ((mainForm.dccForm.WindowState == FormWindowState.Maximized)) : ((foundWindow.WindowState == FormWindowState.Maximized) && (foundWindow.Visible == true)))
                    {
                        maximizeMenu.Enabled = false;
                    }

                    var seperator1 = new MenuItem();
                    seperator1.Name = DockButton.Name;
                    seperator1.Text = "-";

                    var previousMenu = new MenuItem();
                    previousMenu.Name = DockButton.Name;
                    previousMenu.Text = "Previous";
                    previousMenu.Tag = "prev";
                    previousMenu.Click += mainForm.windowControl.ParseDockMenu;

                    var nextMenu = new MenuItem();
                    nextMenu.Name = DockButton.Name;
                    nextMenu.Text = "Next";
                    nextMenu.Tag = "next";
                    nextMenu.Click += mainForm.windowControl.ParseDockMenu;

                    var seperator2 = new MenuItem();
                    seperator2.Name = DockButton.Name;
                    seperator2.Text = "-";

                    var rejoinMenu = new MenuItem();
                    rejoinMenu.Name = DockButton.Name;
                    rejoinMenu.Text = "Rejoin";
                    rejoinMenu.Tag = "rejoin";
                    rejoinMenu.Click += mainForm.windowControl.ParseDockMenu;

                    var dockMenu = new MenuItem();
                    dockMenu.Name = DockButton.Name;
                    // The label depends on whether the window currently has an MDI parent. Both
                    // labels share the "dock" tag, so the handler decides the direction.
                    if ((DockButton.Name.StartsWith("@DCC") && mainForm.dccForm != null) ? ((mainForm.dccForm.MdiParent == null)) : ((foundWindow.MdiParent == null)))
                    {
                        dockMenu.Text = "Dock";
                    }
                    else
                    {
                        dockMenu.Text = "Undock";
                    }
                    dockMenu.Tag = "dock";
                    dockMenu.Click += mainForm.windowControl.ParseDockMenu;


                    var seperator3 = new MenuItem();
                    seperator3.Name = DockButton.Name;
                    seperator3.Text = "-";

                    var closeMenu = new MenuItem();
                    closeMenu.Name = DockButton.Name;
                    closeMenu.Text = "Close";
                    closeMenu.Tag = "close";
                    closeMenu.Click += mainForm.windowControl.ParseDockMenu;

                    var menu = new ContextMenu();
                    // Rejoin is offered only for channel windows. The "@DCC" test comes first so
                    // that foundWindow, which may be null for that name, is never read.
                    if (DockButton.Name != "@DCC" && foundWindow.Name.StartsWith("#"))
                    {
                        menu.MenuItems.AddRange(new[] { ToggleMenu, minimizeMenu, maximizeMenu, seperator1, previousMenu, nextMenu, seperator2, rejoinMenu, dockMenu, seperator3, closeMenu });
                        menu.Name = "Menu";
                    }
                    else
                    {
                        menu.MenuItems.AddRange(new[] { ToggleMenu, minimizeMenu, maximizeMenu, seperator1, previousMenu, nextMenu, seperator2, dockMenu, seperator3, closeMenu });
                        menu.Name = "Menu";
                    }

                    toolStrip.ContextMenu = menu;
                }
            }
        }

        /// <summary>
        /// Clearing the strip's menu keeps a right-click on empty strip space from showing the last
        /// hovered button's menu.
        /// </summary>
        private void MouseLeave(object Sender, EventArgs e)
        {
            toolStrip.ContextMenu = null;
        }

        /// <summary>
        /// BuildMdiList refills the window-list dropdown and the eighth submenu of contextMenu1 so
        /// both match the strip, one entry per button and one separator per strip separator, in the
        /// same order.
        /// </summary>
        private void BuildMdiList()
        {
            mainForm.toolStripMenuItem33.DropDown.Items.Clear();
            mainForm.contextMenu1.MenuItems[7].MenuItems.Clear();
            var Title = "";

            for (var i = 0; i < toolStrip.Items.Count; i++)
            {
                if (!toolStrip.Items[i].Name.StartsWith("sep¦"))
                {
                    // Titles are cut to 15 characters. For example, "#averylongchannelname" (21
                    // characters) becomes "#averylongchann".
                    if (toolStrip.Items[i].Text.Length > 15)
                    {
                        Title = toolStrip.Items[i].Text.Substring(0, 15);
                    }
                    else
                    {
                        Title = toolStrip.Items[i].Text;
                    }
                    var Item = new ToolStripMenuItem();
                    Item.Name = toolStrip.Items[i].Name;
                    Item.Padding = new Padding(0);
                    Item.ShowShortcutKeys = false;
                    // The "changemdi" tag and the window name let ParseMenuItem switch to that
                    // window when the entry is clicked.
                    Item.Tag = "changemdi";
                    Item.Text = Title;
                    Item.Click += mainForm.ParseMenuItem;
                    // Unlike ChangeFocus, this comparison is case-sensitive, so an entry is
                    // checked only when its name exactly equals the selected window's name.
                    if (toolStrip.Items[i].Name == mainForm.windowControl.GetSelectedWindow())
                    {
                        Item.Checked = true;
                    }
                    mainForm.toolStripMenuItem33.DropDown.Items.Add(Item);

                    var Menu = new MenuItem();
                    Menu.Name = toolStrip.Items[i].Name;
                    Menu.Text = Title;
                    Menu.Tag = "changemdi";
                    Menu.Click += mainForm.ParseMenuItem;
                    if (toolStrip.Items[i].Name == mainForm.windowControl.GetSelectedWindow())
                    {
                        Menu.Checked = true;
                    }
                    mainForm.contextMenu1.MenuItems[7].MenuItems.Add(Menu);

                }
                else
                {
                    var Seperator = new ToolStripSeparator();
                    mainForm.toolStripMenuItem33.DropDown.Items.Add(Seperator);

                    // A classic MenuItem whose Text is "-" is drawn as a separator line.
                    var Menu = new MenuItem();
                    Menu.Name = toolStrip.Items[i].Name;
                    Menu.Text = "-";
                    mainForm.contextMenu1.MenuItems[7].MenuItems.Add(Menu);
                }
            }
        }

        /// <summary>
        /// CustomToolStripRenderer changes only item text drawing. The other overrides just call
        /// the base renderer.
        /// </summary>
        public class CustomToolStripRenderer : ToolStripRenderer
        {
            private MainForm mainForm;

            public CustomToolStripRenderer(MainForm _mainForm)
            {
                mainForm = _mainForm;
            }

            protected override void Initialize(ToolStrip toolStrip)
            {
                base.Initialize(toolStrip);
            }

            protected override void InitializeItem(ToolStripItem item)
            {
                base.InitializeItem(item);
            }

            protected override void OnRenderGrip(ToolStripGripRenderEventArgs e)
            {
                base.OnRenderGrip(e);
            }

            protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
            {
                // On horizontal docks the text rectangle is moved up 3 pixels before drawing.
                if (mainForm.DockSide.ToLower() == "top" || mainForm.DockSide.ToLower() == "bottom")
                {
                    var textRectangle = e.TextRectangle;
                    e.TextRectangle = new Rectangle(textRectangle.X, textRectangle.Y - 3, textRectangle.Width, textRectangle.Height);
                }
                var t = (ToolStripButton)e.Item;
                // Hovered or checked buttons are drawn bold and all others regular, whatever font
                // the item was given.
                if (e.Item.Selected || t.Checked)
                {
                    e.TextFont = new Font(e.TextFont, FontStyle.Bold);
                }
                else
                {
                    e.TextFont = new Font(e.TextFont, FontStyle.Regular);
                }

                base.OnRenderItemText(e);
            }
        }

        /// <summary>
        /// DockControl is a preconfigured ToolStrip that starts hidden, can overflow into a
        /// drop-down, and is double-buffered and repainted on resize.
        /// </summary>
        public class DockControl : ToolStrip
        {
            private MainForm mainForm;
            public DockControl(MainForm _mainForm)
            {
                mainForm = _mainForm;
                this.BackColor = System.Drawing.SystemColors.Control;
                this.CanOverflow = true;
                this.CausesValidation = true;
                this.Location = new System.Drawing.Point(0, 0);
                this.Name = "toolStrip1";
                this.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
                this.Size = new System.Drawing.Size(111, 20);
                this.Stretch = true;
                this.Text = "toolStrip1";
                this.Visible = false;
                this.GripStyle = ToolStripGripStyle.Visible;
                this.OverflowButton.DropDown.DropShadowEnabled = true;
                this.OverflowButton.DropDown.RenderMode = ToolStripRenderMode.System;
                this.SetStyle(ControlStyles.UserPaint, true);
                this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                this.SetStyle(ControlStyles.DoubleBuffer, true);
                this.SetStyle(ControlStyles.ResizeRedraw, true);
                this.UpdateStyles();
            }
        }

        /// <summary>
        /// DockButton is a text-only, auto-sized button. The mainForm it stores is not read
        /// anywhere in the code here.
        /// </summary>
        public class DockButton : ToolStripButton
        {
            private MainForm mainForm;

            public DockButton(MainForm _mainForm)
            {
                mainForm = _mainForm;
                this.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
                this.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.Size = new System.Drawing.Size(27, 17);
                this.AutoSize = true;
            }
        }
    }
}
