/*
 * Keeps a tool strip with one button per open client window. Buttons are ordered by window type,
 * server, tree folder and the sort options, and their widths, row count and strip height follow
 * the strip's size. Add and Remove insert or drop a button together with named separators that
 * group windows by server. ResizeItems then recomputes sizes, and it runs whenever items change,
 * the strip resizes or the font changes. Settings live in static fields shared with options code,
 * with separate dock side and visibility values for fullscreen mode. Mouse, focus and context menu
 * handlers turn clicks, wheel turns and menu picks into window switches or script commands.
 */
namespace ZensaLix.GUI.Controls {
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using EventHandlers;
    using Options;
    using Utils;
    using static Utils.Enums;
    using IRC;
    using IRC.Client;
	using IRC.Scripting;
    using Options = ZensaLix.Options;
    using Shortcuts = ZensaLix.Options.Shortcuts;
    using Color = System.Drawing.Color;
    using ColorsIndex = ZensaLix.Utils.Enums.Color;

    /// <summary>
    /// Provides functionality for creating a Switchbar that holds all the windows.
    /// </summary>
    internal sealed class Switchbar : ToolStrip {
        /// <summary>
        /// Upper bound in pixels on a horizontal button's width, applied by ResizeItems only when
        /// above zero. Vertical strips use it as the fixed button width, falling back to 125 when
        /// it is zero or less.
        /// </summary>
        internal static int SwitchbarSize = 125;
        /// <summary>
        /// Read only by Add, so a change affects buttons created afterwards: true gives
        /// image-and-text buttons, false gives text only.
        /// </summary>
        internal static bool SwitchbarShowIcons = true;
        /// <summary>
        /// When false, OnMouseMove returns before touching the tool-tip, so whatever text was last
        /// set stays on the strip.
        /// </summary>
        internal static bool SwitchbarShowTooltips = true;
        /// <summary>
        /// Together with the size and style below, holds the font last parsed by SetFont; the
        /// constructor builds its font from the face and size only.
        /// </summary>
        internal static string SwitchbarFont = "Microsoft Sans Serif";
        internal static int SwitchbarFontSize = 8;
        internal static FontStyle SwitchbarFontStyle = FontStyle.Regular;
        internal static bool Network = true;
        /// <summary>
        /// Dock side used outside fullscreen; MetaSwitchbarDockSide picks between this and the
        /// fullscreen value below.
        /// </summary>
        internal static DockStyle SwitchbarDockside = DockStyle.Top;
        internal static DockStyle FullscreenSwitchbarDockside = DockStyle.Top;
        /// <summary>
        /// Visibility outside fullscreen; ToggleSwitchbar writes either this or the fullscreen
        /// flag, depending on the main form's current mode.
        /// </summary>
        internal static bool ShowSwitchbar = true;
		internal static bool Nick = false;
		/// <summary>
		/// Lower bound for button width, applied by GetMinSize only when greater than 21; smaller
		/// values, including the default 0, leave widths unchanged.
		/// </summary>
		internal static int SwitchbarMinSize = 0;
        internal static bool FullscreenShowSwitchbar = false;
		internal static bool UseMouseScroll = false;
		/// <summary>
		/// Backing value for ShowServers; Add also reads it through the property to hide console
		/// buttons when false.
		/// </summary>
		private static bool showServers = true;
        /// <summary>
        /// The tool-tip that the Switchbar Items use.
        /// </summary>
        private readonly ToolTip toolTip = new ToolTip();

        /// <summary>
        /// Backing value for Lines. ResizeItems treats 0 as automatic (rows counted from widths,
        /// with a 65 pixel floor per button), 1 as a single line, and any other value as a fixed
        /// row count used for the strip height.
        /// </summary>
        private static int lines;
        /// <summary>
        /// Item under the mouse at the last move, recorded only while the main form is not active;
        /// ChangeFocusClick reads it and OnMouseUp clears it.
        /// </summary>
        private ToolStripItem hoverItem;
        /// <summary>
        /// Item whose title the tool-tip currently shows, so the tool-tip text is set again only
        /// when the mouse reaches a different item.
        /// </summary>
        private ToolStripItem lastToolTipItem;
        /// <summary>
        /// Re-entrancy guard: ResizeItems changes item widths and the strip's Size, which can raise
        /// OnResize and call ResizeItems again while the first pass is still running.
        /// </summary>
        private bool isResizing;
        /// <summary>
        /// Last client position seen by OnMouseMove; repeated move events at the same point are
        /// ignored.
        /// </summary>
        private Point lastLocation = new Point(0, 0);

        /// <summary>
        /// Creates a new instance of the Switchbar class.
        /// </summary>
        internal Switchbar() {
            // Goes through the hiding BackColor property below; Items is still empty here, so only
            // the strip's own colour changes.
            BackColor = SystemColors.Control;
            CausesValidation = true;
            Name = "Switchbar";
            BackgroundImageLayout = ImageLayout.Tile;
            RenderMode = ToolStripRenderMode.System;
            Renderer = new ToolStripRenderer();
            Size = new Size(111, 20);
            Stretch = true;
            AllowDrop = true;
            AllowMerge = true;
            // Assigning through the hiding GripStyle property also runs General.UpdatePadding for
            // the current dock side.
            GripStyle = ToolStripGripStyle.Visible;
            // The menu starts empty and is filled only by the Opening handler, which rebuilds it
            // on every opening.
            ContextMenuStrip = new CustomContextMenu();
            ContextMenuStrip.Opening += ContextMenuStripOnOpening;
            EndDrag += OnEndDrag;
            // If the font cannot be created, for example from an unusable face name, the inherited
            // font stays. The hiding Font setter runs ResizeItems here on an empty strip, before
            // the item handlers are attached.
            try { Font = new Font(SwitchbarFont, SwitchbarFontSize); }
            catch (Exception) { }
            // Every insertion or removal of an item, separators included, triggers a full
            // ResizeItems pass.
            ItemAdded += ItemsModified;
            ItemRemoved += ItemsModified;
            // Runs last, so layout style and overflow are decided after the font and grip are set.
            SetLayout();
        }

        /// <summary>
        /// Picks the fullscreen or windowed dock side from the main form's current mode; SetLayout,
        /// painting, padding and the Position menu all read this rather than the raw fields.
        /// </summary>
        internal static DockStyle MetaSwitchbarDockSide {
            get { return Options.Options.MainForm.FullScreen ? FullscreenSwitchbarDockside : SwitchbarDockside; }
        }

        /// <summary>
        /// Same fullscreen-or-windowed selection as MetaSwitchbarDockSide, applied to visibility.
        /// </summary>
        internal static bool MetaShowSwitchbar {
            get { return Options.Options.MainForm.FullScreen ? FullscreenShowSwitchbar : ShowSwitchbar; }
        }

        /// <summary>
        /// Hides the base property so a grip change also recomputes padding for the current dock
        /// side.
        /// </summary>
        public new ToolStripGripStyle GripStyle {
            get { return base.GripStyle; }
            set {
                base.GripStyle = value;
                General.UpdatePadding(this, MetaSwitchbarDockSide);
            }
        }

        /// <summary>
        /// Hides the base property so every font change resizes the buttons, whose preferred
        /// heights depend on the font.
        /// </summary>
        public new Font Font {
            get { return base.Font; }
            set {
                base.Font = value;
                ResizeItems();
            }
        }

        /// <summary>
        /// Static, but the setter reaches the main form's switchbar instance, so the main form must
        /// exist when the value changes. Assigning the current value does nothing; any other value
        /// reruns SetLayout and through it ResizeItems.
        /// </summary>
        internal static int Lines {
            get { return lines; }
            set {
                int oldValue = lines;
                lines = value;
                if (oldValue != lines) Options.Options.MainForm.Switchbar.SetLayout();
            }
        }

        /// <summary>
        /// Does nothing when the value is unchanged. Otherwise each button whose name maps to a
        /// console window takes the new visibility; separators and other windows keep theirs.
        /// </summary>
        internal static bool ShowServers {
            get { return showServers; }
            set {
                if (showServers != value) {
                    showServers = value;
                    for(int i = 0; i < Options.Options.MainForm.Switchbar.Items.Count; i++) {
                        // Separators and other items whose names match no window give null and are
                        // left alone.
                        FormWindow formWindow = WindowControl.GetFormWindow(Options.Options.MainForm.Switchbar.Items[i].Name);
                        if (formWindow != null) {
                            if (formWindow.WindowType == WindowType.Console) {
                                Options.Options.MainForm.Switchbar.Items[i].Visible = showServers;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the base property so every item, separators included, takes the same background
        /// colour; items already in that colour are not reassigned.
        /// </summary>
        internal new Color BackColor {
            get { return base.BackColor; }
            set {
                base.BackColor = value;
                for (int i = 0; i < Items.Count; i++) {
                    if (Items[i].BackColor != value) Items[i].BackColor = value;
                }
            }
        }

        /// <summary>
        /// Toggles the visibility of the SwitchBar.
        /// </summary>
        /// <param name="show">Should the SwitchBar be visible.</param>
        internal void ToggleSwitchbar(bool show) {
            // Only the flag for the current mode is changed and saved under its own configuration
            // key, so windowed and fullscreen visibility stay independent.
            if (Options.Options.MainForm.FullScreen) {
                FullscreenShowSwitchbar = show;
                Visible = FullscreenShowSwitchbar;
                Files.SaveConfig("Windows", "FullscreenShowSwitchbar", FullscreenShowSwitchbar.ToString());
            } else {
                ShowSwitchbar = show;
                Visible = ShowSwitchbar;
                Files.SaveConfig("Windows", "DockbarVis", ShowSwitchbar.ToString());
            }
            Options.Options.MainForm.InvalidateToolbars();
        }

        /// <summary>
        /// Sets the font of the Switchbar.
        /// </summary>
        /// <param name="font">The new font.</param>
        internal void SetFont(string font) {
            // The statics are overwritten even when nothing changed. The font object is rebuilt
            // only when the name, size or style differs, or while Options.FirstLoad is set.
            FontItem fontItem = Fonts.ParseFont(font);
            bool changed = !Strings.Compare(fontItem.Name, SwitchbarFont, false) || fontItem.Size != SwitchbarFontSize || fontItem.FontStyle != SwitchbarFontStyle;
            SwitchbarFont = fontItem.Name;
            SwitchbarFontSize = fontItem.Size;
            SwitchbarFontStyle = fontItem.FontStyle;
            if (!changed && !Options.Options.FirstLoad) return;
            // An ArgumentException from the Font constructor leaves the current font in place,
            // although the statics already hold the new values.
            try { Font = new Font(SwitchbarFont, SwitchbarFontSize, SwitchbarFontStyle); }
            catch (ArgumentException) { }
        }

        /// <summary>
        /// Adds a FormWindow to the Switchbar.
        /// </summary>
        /// <param name="formWindow">The FormWindow to add.</param>
        internal void Add(FormWindow formWindow) {
            // A null window, or one whose name already keys a button, is ignored, so calling Add
            // twice for the same window adds nothing.
            if (formWindow == null) return;
            if (Items.ContainsKey(formWindow.Name)) return;

            // Server name for server-bound windows, otherwise the window's own name; it becomes
            // the suffix of separator names created below.
            string network = formWindow.Server != null ? formWindow.Server.Name : formWindow.Name;
            // With HidePrefix the label drops its first character.
            string windowName = formWindow.HidePrefix ? formWindow.WindowName.Substring(1) : formWindow.WindowName;
            // Visibility given to the separators this call creates. The button's own visibility is
            // set again further down from the window type and ShowServers.
            bool visible = formWindow.HideMdi != 0 && formWindow.HideMdi != HideMDIMode.Switchbar;

            SwitchbarButton item = new SwitchbarButton();
            // A single ampersand in a tool strip label marks a mnemonic; doubling it shows the
            // character literally.
            item.Text = windowName.Replace("&", "&&");
            item.Name = formWindow.Name;
            // Clicks select the window through ChangeFocusClick; OnMouseUp can act on close and
            // minimize gestures before that.
            item.Click += ChangeFocusClick;
            item.Padding = new Padding(0);
            item.Margin = new Padding(2, 0, 2, 0);
            item.ImageScaling = ToolStripItemImageScaling.SizeToFit;
            item.Visible = visible;
            // AutoSize is off so that only ResizeItems decides width and height.
            item.AutoSize = false;
            item.AutoToolTip = false;
            item.BackgroundImage = Backgrounds.SwitchbarButtonsBackgroundImage;
            item.BackgroundImageLayout = Backgrounds.SwitchbarButtonsBackgroundLayout;
            // Console buttons follow ShowServers; every other window type is visible.
            item.Visible = formWindow.WindowType != WindowType.Console || ShowServers;

            // Foreground colour reflects the window's activity state. ChangeFocus later swaps only
            // the default and selected colours, so message and highlight colours survive focus
            // changes.
            switch (formWindow.WindowColor) {
                case WindowColorEnum.System:
                    if (item.ForeColor != ColorOptions.GetColor(ColorsIndex.SwitchbarSysText))
                        item.ForeColor = ColorOptions.GetColor(ColorsIndex.SwitchbarSysText);
                    break;
                case WindowColorEnum.Message:
                    if (item.ForeColor != ColorOptions.GetColor(ColorsIndex.SwitchbarMsgText))
                        item.ForeColor = ColorOptions.GetColor(ColorsIndex.SwitchbarMsgText);
                    break;
                case WindowColorEnum.Highlight:
                    if (item.ForeColor != ColorOptions.GetColor(ColorsIndex.SwitchbarHighlightText))
                        item.ForeColor = ColorOptions.GetColor(ColorsIndex.SwitchbarHighlightText);
                    break;
                default:
                    if (item.ForeColor != ColorOptions.GetColor(ColorsIndex.SwitchbarDefaultText))
                        item.ForeColor = ColorOptions.GetColor(ColorsIndex.SwitchbarDefaultText);
                    break;
            }

			// If the icon lookup, conversion or scaling throws, the button has no image.
			try {
                item.Image = Icons.ScaleIcon(Options.Options.MainForm, Files.IconToImage(Icons.GetIcon(formWindow)));
			} catch (Exception) { }
            item.DisplayStyle = SwitchbarShowIcons ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Text;
            item.ImageAlign = ContentAlignment.MiddleLeft;
            item.TextAlign = ContentAlignment.MiddleLeft;

            // Sort order logic
            int folderIndex = Treebar.GetFolderIndex(formWindow);
            // Ordering keys: the window's folder index in the tree, its index in the user order
            // (-1 when it has none), and its tree position, used for server ordering.
            int formIndex = Treebar.GetWindowIndex(formWindow);
            int treePos = Treebar.GetWindowPos(formWindow);
            // Text used for name comparisons: custom windows whose prefix is still shown compare
            // without their first character.
            string windowText = formWindow.WindowType == WindowType.Custom && !formWindow.HidePrefix ? windowName.Substring(1) : windowName;

            // End-placed windows form a trailing group after all server groups. Inside that group
            // they are ordered by folder, then by user index or name.
            if (formWindow.PlacementEnd) {
                // Try to sort it based on the folders first (level = 1).
                for (int i = 0; i < Items.Count; i++) {
                    // Only other end-placed windows take part; items without a window, such as
                    // separators, are skipped.
                    FormWindow window = WindowControl.GetFormWindow(Items[i].Name);
                    // Nothing to do here if we don't have a matching window.
                    if (window == null || !window.PlacementEnd) continue;
                    // A window outside any folder has index -1, which is below every folder index,
                    // so unfoldered end windows land before foldered ones. Example: ours -1 and
                    // the existing window's 2 means insertion happens here.
                    int windowFolderIndex = Treebar.GetFolderIndex(window);
                    // If the folder index is greater than -1 and our current index is before
                    // it, insert it above so its grouped with the other windows from that folder.
                    if (windowFolderIndex > -1 && folderIndex < windowFolderIndex) {
                        // Steps back over a separator already in front of the found window. The
                        // result reads new separator, new button, old separator, found window, so
                        // the new button has a separator on both sides.
                        if (i > 0 && Items[i - 1] is ToolStripSeparator) i--;
                        Items.Insert(i, GetToolStripSeparator(visible, string.Empty));
                        i++;
                        Items.Insert(i, item);
                        return;
                    }
                    // If the folder indexes match then we compare the window index next.
                    if (folderIndex == windowFolderIndex) {
                        // Time to sort by user order (non-alphabetized).
                        if (WindowOptions.WindowSortOrder == 0) {
                            // With WindowSortOrder 0, a window with a user index goes before the
                            // first window with no index or a larger index. Windows without an
                            // index sort by name only among other unindexed ones and never move
                            // ahead of indexed ones.
                            FormWindow nullChildForm = WindowControl.GetFormWindow(Items[i].Name);
                            int nullChildIndex = Treebar.GetWindowIndex(nullChildForm);
                            // If the index is greater than -1 then we're using the list index and it should 
                            // be inserted above it, if the index is -1 then we're comparing strings and
                            // need to check it is alphabetically before the child.
                            if (formIndex > -1) {
                                // Example: indexes 3 and 5 are present and ours is 4; 3 fails the
                                // test and 5 passes, so the button goes just before 5.
                                if (nullChildIndex == -1 || formIndex < nullChildIndex) {
                                    Items.Insert(i, item);
                                    // Walks back from the new position and shows the first
                                    // separator found; index 0 is never checked.
                                    if (item.Visible) ShowSeperator(i);
                                    return;
                                }
                            } else if (nullChildIndex == -1) {
                                // Sort the menu alphabetically.
                                string nullChildText = nullChildForm != null && nullChildForm.WindowType == WindowType.Custom && !nullChildForm.HidePrefix ? Items[i].Text.Substring(1) : Items[i].Text;
								// A result above zero means the existing label sorts after ours,
								// ignoring case under the invariant culture. For example, existing
								// "beta" and ours "alpha" puts the button before beta.
								if (string.Compare(nullChildText, windowText, StringComparison.InvariantCultureIgnoreCase) > 0) {
                                    Items.Insert(i, item);
                                    if (item.Visible) ShowSeperator(i);
                                    return;
                                }
                            }
                        } else {
                            // If we're sorting based on the index in the treebar.
                            if (formIndex > -1) {
                                // Figure out the children's tree position.
                                int nullChildIndex = Treebar.GetWindowIndex(WindowControl.GetFormWindow(Items[i].Name));
                                // Needs to be above, position is undefined or position is before this child's.
                                if (nullChildIndex == -1 || formIndex < nullChildIndex) {
                                    // With other sort orders only the user index counts; a window
                                    // without one falls through and is appended at the end.
                                    Items.Insert(i, item);
                                    if (item.Visible) ShowSeperator(i);
                                    return;
                                }
                            }
                        }
                    }
                }
                // If we're not using a folder then we need to check some other cases.
                if (Items.Count > 0) Items.Add(GetToolStripSeparator(formWindow.HideMdi != 0 && formWindow.HideMdi != HideMDIMode.Switchbar, string.Empty));
                Items.Add(item);
            } else {
                // Top-level windows are consoles, tool and panel windows, and anything without a
                // server. Each starts a group and is ordered among the others; every other window
                // joins its server's group in the else branch.
                if (formWindow.WindowType == WindowType.Console || formWindow.WindowType == WindowType.Tool || formWindow.WindowType == WindowType.Panel || formWindow.Server == null) {
                    // Loop to find position
                    for (int i = 0; i < Items.Count; i++) {
                        // Items whose names match no window, such as separators, are skipped.
                        FormWindow window = WindowControl.GetFormWindow(Items[i].Name);
                        if (window == null) continue;
                        // Null children (server, tool and panel)
                        if (window.WindowType == WindowType.Console || window.WindowType == WindowType.Tool || window.WindowType == WindowType.Panel) {
                            // Compared only against other top-level windows: user index decides
                            // first, then connection state, then name or tree position.
                            int nullChildIndex = Treebar.GetWindowIndex(window);
                            // If the index is greater than -1 then we're using the list index and it should 
                            // be inserted above it, if the index is -1 then we're comparing strings and
                            // need to check it is alphabetically before the child.
                            if (formIndex > -1) {
                                if (nullChildIndex == -1 || formIndex < nullChildIndex) {
                                    // Remove the previous separator
                                    if (i > 0 && Items[i - 1] is ToolStripSeparator) i--;
                                    // A separator already in front of the target stays after the
                                    // new button, and a fresh separator named after this window's
                                    // network goes before it. At index 0 no leading separator is
                                    // added.
                                    if (i > 0) {
                                        Items.Insert(i, GetToolStripSeparator(visible, network));
                                        i++;
                                    }
                                    Items.Insert(i, item);
                                    // When the button becomes the first item, a separator named
                                    // after the displaced window is placed between the two.
                                    if (i == 0) Items.Insert(i + 1, GetToolStripSeparator(visible, window.Name));
                                    return;
                                }
                            } else if (nullChildIndex == -1) {
                                // Adds based on the connected servers Options.
                                if (WindowOptions.SortServerWindowsByConnection && formWindow.WindowType == WindowType.Console && window.WindowType == WindowType.Console) {
                                    // With SortServerWindowsByConnection, a connected console goes
                                    // before the first unconnected console met. An unconnected
                                    // console skips every connected one, bypassing the name,
                                    // position and end-placement checks for them.
                                    bool thisServerConnected = formWindow.Server != null && formWindow.Server.IsConnected;
                                    bool otherServerConnected = window.Server != null && window.Server.IsConnected;
                                    if (thisServerConnected && !otherServerConnected) {
                                        if (i > 0 && Items[i - 1] is ToolStripSeparator) i--;
                                        if (i > 0) {
                                            Items.Insert(i, GetToolStripSeparator(visible, network));
                                            i++;
                                        }
                                        Items.Insert(i, item);
                                        if (i == 0) Items.Insert(i + 1, GetToolStripSeparator(visible, window.Name));
                                        return;
                                    }
                                    if (!thisServerConnected && otherServerConnected)
                                        continue;
                                }
                                // ServerWindowSortOrder 0 orders by label, comparing the stored
                                // item text (with any doubled ampersands) against the new window's
                                // unescaped name. Other values order by tree position, so position
                                // 2 goes before a window at position 4.
                                if (WindowOptions.ServerWindowSortOrder == 0) {
                                    // Sort the menu alphabetically.
                                    if (string.Compare(Items[i].Text, windowName, StringComparison.InvariantCultureIgnoreCase) > 0) {
                                        // Remove the previous separator
                                        if (i > 0 && Items[i - 1] is ToolStripSeparator) i--;
                                        if (i > 0) {
                                            Items.Insert(i, GetToolStripSeparator(visible, network));
                                            i++;
                                        }
                                        Items.Insert(i, item);
                                        if (i == 0) Items.Insert(i + 1, GetToolStripSeparator(visible, window.Name));
                                        return;
                                    }
                                }
                                // Sort based on tree position
                                else {
                                    int windowPos = Treebar.GetWindowPos(window);
                                    if (treePos < windowPos) {
                                        if (i > 0 && Items[i - 1] is ToolStripSeparator) i--;
                                        if (i > 0) {
                                            Items.Insert(i, GetToolStripSeparator(visible, network));
                                            i++;
                                        }
                                        Items.Insert(i, item);
                                        if (i == 0) Items.Insert(i + 1, GetToolStripSeparator(visible, window.Name));
                                        return;
                                    }
                                }
                            }
                            // A top-level window always goes before the trailing end-placed group.
                            if (window.PlacementEnd) {
                                // Remove the previous separator
                                if (i > 0 && Items[i - 1] is ToolStripSeparator) i--;
                                if (i > 0) {
                                    Items.Insert(i, GetToolStripSeparator(visible, network));
                                    i++;
                                }
                                Items.Insert(i, item);
                                return;
                            }
                        } else if (formWindow.Server != null && window.Server == formWindow.Server || window.PlacementEnd) {
                            // Remove the previous separator
                            if (i > 0 && Items[i - 1] is ToolStripSeparator) i--;
                            // Reached for an existing non-top-level item that belongs to this
                            // console's own server, or for any end-placed window, so a console
                            // lands just above the other windows of its server.
                            if (i > 0) {
                                Items.Insert(i, GetToolStripSeparator(visible, network));
                                i++;
                            }
                            Items.Insert(i, item);
                            return;
                        }
                    }
                    // Nothing matched: the button is appended, with a separator unless the strip
                    // is empty.
                    if (Items.Count > 0) Items.Add(GetToolStripSeparator(visible, network));
                    Items.Add(item);
                } else {
                    // Server child windows. The scan first looks for the first item of the same
                    // server, then orders the button among that server's items. The first item
                    // after that point with another server, or with no window, ends the group, and
                    // the button goes there.
                    bool belowServer = false;
                    for (int i = 0; i < Items.Count; i++) {
                        FormWindow window = WindowControl.GetFormWindow(Items[i].Name);
                        // Windows from other servers.
                        if (window == null || window.Server != formWindow.Server) {
                            // Find the position / or windows on a server after this Server.
                            if (belowServer) {
                                Items.Insert(i, item);
                                return;
                            }
                            continue;
                        }
                        // Our server window.
                        if (formWindow.Server == window.Server && !belowServer) {
                            // Found the position to place this window, wait for other windows on the deps too.
                            belowServer = true;
                            // The first same-server item met only sets the flag and is never
                            // compared, so the new window always lands after it.
                            continue;
                        }
                        // Inside the group, foldered windows go before unfoldered ones and lower
                        // folder indexes come first. For example, ours in folder 1 goes before a
                        // window in folder 3 or in no folder.
                        int windowFolderIndex = Treebar.GetFolderIndex(window);
                        if (folderIndex > -1) {
                            if (windowFolderIndex == -1 || folderIndex < windowFolderIndex) {
                                Items.Insert(i, item);
                                return;
                            }
                        }
                        // Same folder: the user-index and name rules of the end-placed branch
                        // apply, without adding separators.
                        if (folderIndex == windowFolderIndex) {
                            // Time to sort by user order (non-alphabetized).
                            if (WindowOptions.WindowSortOrder == 0) {
                                FormWindow nullChildForm = WindowControl.GetFormWindow(Items[i].Name);
                                int nullChildIndex = Treebar.GetWindowIndex(nullChildForm);
                                // If the index is greater than -1 then we're using the list index and it should 
                                // be inserted above it, if the index is -1 then we're comparing strings and
                                // need to check it is alphabetically before the child.
                                if (formIndex > -1) {
                                    if (nullChildIndex == -1 || formIndex < nullChildIndex) {
                                        Items.Insert(i, item);
                                        return;
                                    }
                                } else if (nullChildIndex == -1) {
                                    // Sort the menu alphabetically.
                                    string nullChildText = nullChildForm != null && nullChildForm.WindowType == WindowType.Custom && !nullChildForm.HidePrefix ? Items[i].Text.Substring(1) : Items[i].Text;
									if (string.Compare(nullChildText, windowText, StringComparison.InvariantCultureIgnoreCase) > 0) {
                                        Items.Insert(i, item);
                                        return;
                                    }
                                }
                            } else {
                                // If we're sorting based on the index in the treebar.
                                if (formIndex > -1) {
                                    // Figure out the children's tree position.
                                    int nullChildIndex = Treebar.GetWindowIndex(WindowControl.GetFormWindow(Items[i].Name));
                                    // Needs to be above, position is undefined or position is before this child's.
                                    if (nullChildIndex == -1 || formIndex < nullChildIndex) {
                                        Items.Insert(i, item);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    // Reached when the server group runs to the end of the strip, or when no item
                    // of this server exists yet; the button is appended.
                    Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Removes the specified FormWindow from the Switchbar.
        /// </summary>
        /// <param name="formWindow">The FormWindow.</param>
        internal void Remove(FormWindow formWindow) {
            if (formWindow == null) return;

            // End-placed windows get separators named with the bare prefix, so the separator is
            // found by position. The one just before the button is removed only when the button is
            // last or followed by a separator, and is preceded by one. Example: sep, A, sep, B;
            // removing B drops the separator before it. Other windows look for a separator named
            // with the prefix plus the window name.
            if (formWindow.PlacementEnd) {
                for (int i = 0; i < Items.Count; i++) {
                    if (Strings.Compare(formWindow.Name, Items[i].Name, true)) {
                        if (i + 1 < Items.Count && !(Items[i + 1] is ToolStripSeparator) || (i <= 0 || !(Items[i - 1] is ToolStripSeparator)))
                            break;
                        Items.RemoveAt(i - 1);
                        break;
                    }
                }
            }
            else if (Items.ContainsKey(Tools.Seperator + formWindow.Name))
                Items.RemoveByKey(Tools.Seperator + formWindow.Name);

            // The button itself is removed by its key, the window name.
            if (Items.ContainsKey(formWindow.Name))
                Items.RemoveByKey(formWindow.Name);

            // The strip must not start with a separator, so a leading one, recognised by its name
            // prefix, is dropped; only one is removed.
            if (Items.Count > 0 && Items[0].Name.StartsWith(Tools.Seperator, StringComparison.Ordinal))
                Items.RemoveAt(0);
        }

        /// <summary>
        /// Changes the highlight to the new window.
        /// </summary>
        /// <param name="name">The name of the window to highlight.</param>
        internal void ChangeFocus(String name) {
            // Non-button items are skipped.
            for (int i = 0; i < Items.Count; i++) {
                SwitchbarButton button = Items[i] as SwitchbarButton;
                if (button == null) continue;
                if (Strings.Compare(button.Name, name, true)) {
                    // Only buttons showing the default or selected colour are recoloured, so
                    // message and highlight colours remain. Checked marks the selected button in
                    // every case.
                    if (button.ForeColor == ColorOptions.GetColor(ColorsIndex.SwitchbarSelected) ||
                        button.ForeColor == ColorOptions.GetColor(ColorsIndex.SwitchbarDefaultText))
                        button.ForeColor = ColorOptions.GetColor(ColorsIndex.SwitchbarSelected);
                    if (!button.Checked) button.Checked = true;
                } else {
                    if (button.ForeColor == ColorOptions.GetColor(ColorsIndex.SwitchbarSelected) ||
                        button.ForeColor == ColorOptions.GetColor(ColorsIndex.SwitchbarDefaultText))
                        button.ForeColor = ColorOptions.GetColor(ColorsIndex.SwitchbarDefaultText);
                    if (button.Checked) button.Checked = false;
                }
            }
        }

        /// <summary>
        /// Completely re-creates the Switchbar.
        /// </summary>
        internal void Reset() {
            // Clears every item, then re-adds windows one by one. Positions come from Add's
            // sorting rules, so the order of WindowControl.Windows matters only where those rules
            // tie.
            Items.Clear();
            foreach (FormWindow window in WindowControl.Windows)
                Add(window);
        }

        /// <summary>
        /// Sets the new layout of the control.
        /// </summary>
        internal void SetLayout() {
			LayoutStyle = Lines != 1 && Options.General.LockToolbars && (MetaSwitchbarDockSide == DockStyle.Top || MetaSwitchbarDockSide == DockStyle.Bottom) ? ToolStripLayoutStyle.Flow : ToolStripLayoutStyle.StackWithOverflow;
			CanOverflow = MetaSwitchbarDockSide == DockStyle.Left || MetaSwitchbarDockSide == DockStyle.Right || LayoutStyle != ToolStripLayoutStyle.Flow && Lines != 1;
            ResizeItems();
        }

        /// <summary>
        /// Handles the MouseWheel event, takes actions based on the Mouse Shortcuts.
        /// </summary>
        /// <param name="e">Mouse Event Arguments.</param>
        protected override void OnMouseWheel(MouseEventArgs e) {
            // The base handler runs first. This method then maps the wheel direction and the held
            // Control, Alt and Shift keys to a mouse shortcut and compares it with the configured
            // shortcuts.
            base.OnMouseWheel(e);
			// A positive delta (scroll up) moves to previous windows, a negative one to next
			// windows; a delta of zero does nothing.
			if (e.Delta > 0) {
				// Scroll Up
				Shortcuts.MouseKeyTypes key = Shortcuts.TextMouseToKeys((ModifierKeys & Keys.Control) == Keys.Control, (ModifierKeys & Keys.Alt) == Keys.Alt, (ModifierKeys & Keys.Shift) == Keys.Shift, false, true, false, false);
				if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.SwitchbarPrev] == key) {
					// The first argument is the direction: false here for previous, true in the
					// scroll-down branch.
					WindowControl.ActivateNextChild(false, true, false, false, false, false);
				} else if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.SwitchbarPrevMin] == key) {
					WindowControl.ActivateNextChild(false, false, false, false, false, false);
				} else if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.SwitchbarPrevCycle] == key) {
					WindowControl.ActivateNextCycleChild(false, false);
				} else if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.TreebarPrevCycleMin] == key) {
					WindowControl.ActivateNextCycleChild(false, true);
				}
			} else if (e.Delta < 0) {
				// Scroll down
				Shortcuts.MouseKeyTypes key = Shortcuts.TextMouseToKeys((ModifierKeys & Keys.Control) == Keys.Control, (ModifierKeys & Keys.Alt) == Keys.Alt, (ModifierKeys & Keys.Shift) == Keys.Shift, true, false, false, false);
				if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.SwitchbarNext] == key) {
					WindowControl.ActivateNextChild(true, true, false, false, false, false);
				} else if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.SwitchbarNextMin] == key) {
					WindowControl.ActivateNextChild(true, false, false, false, false, false);
				} else if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.SwitchbarNextCycle] == key) {
					WindowControl.ActivateNextCycleChild(true, false);
				} else if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.SwitchbarNextCycleMin] == key) {
					WindowControl.ActivateNextCycleChild(true, true);
				}
			}
        }

        /// <summary>
        /// Handles the MouseMove event. Updates the ToolTip if the mouse hovers over an button.
        /// </summary>
        /// <param name="e">Mouse Event Arguments.</param>
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
			ToolStripItem item = GetItemAt(e.Location);
            // Kept only while the main form is inactive, so ChangeFocusClick can tell a click that
            // arrives while the form is inactive.
            hoverItem = !Options.Options.MainForm.IsActive ? item : null;

            // Check if the location has changed.
            if (e.Location == lastLocation)
                return;
            // Record the new location so we stop spam updating the windows.
            lastLocation = e.Location;
            // Don't update the ToolTip while dragging a tab.
            if (!SwitchbarShowTooltips || Capture)
                return;

			// Tool-tip text is the title text of the window behind the hovered item, or empty when
			// the mouse is over no item.
			string newToolTip = item != null ? WindowControl.GetWindowTitleText(WindowControl.GetFormWindow(item.Name)) : string.Empty;
			// Check the mouse has moved across and there is a new ToolTip.
			if (item == null || String.IsNullOrEmpty(newToolTip)) {
				// One tool-tip serves the whole strip and its text is swapped per item. It is
				// cleared when there is no item or no text, and set only when the item changes or
				// the tool-tip is inactive, so moving within one button does not set the same text
				// again.
				toolTip.SetToolTip(this, string.Empty);
				lastToolTipItem = null;
			} else if (item != lastToolTipItem || !toolTip.Active) {
				toolTip.SetToolTip(this, newToolTip);
				lastToolTipItem = item;
			}
		}

        /// <summary>
        /// Handles the MouseUp event, implements functionality for the Close on Middle Click, WindowClose Shortcut.
        /// Minimize to Tray on Windows Close with WindowMinimizeClose.
        /// </summary>
        /// <param name="e">Mouse Event Arguments.</param>
        protected override void OnMouseUp(MouseEventArgs e) {
			// Checked before the base handler. With MiddleClickClose on, a middle click or Shift
			// plus left click closes the window; Control plus left click minimizes a visible
			// window. Modifiers must match exactly, and both paths return before base.OnMouseUp
			// without clearing hoverItem.
			ToolStripItem item = GetItemAt(e.Location);
			if (item != null) {
				FormWindow formWindow = WindowControl.GetFormWindow(item.Name);
				if (formWindow != null) {
					if (WindowOptions.MiddleClickClose && (e.Button == MouseButtons.Middle || (e.Button == MouseButtons.Left && ModifierKeys == Keys.Shift))) {
						formWindow.Close();
						return;
					}
					if (e.Button == MouseButtons.Left && ModifierKeys == Keys.Control && formWindow.Visible) {
						formWindow.WindowState = FormWindowState.Minimized;
						return;
					}
				}
			}
			base.OnMouseUp(e);
            hoverItem = null;
        }

        /// <summary>
        /// Handles the GotFocus event, sets focus to the active window when the SwitchBar gets focus.
        /// </summary>
        /// <param name="e">Event Arguments.</param>
        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
            // Focus handed to the strip is passed on to the editbox.
            WindowControl.FocusEditbox();
        }

		protected override void WndProc(ref Message m) {
			// A mouse activation gives the strip focus when it can take it, which runs OnGotFocus
			// and so moves focus on to the editbox.
			if (m.Msg == WindowsMessages.WM_MOUSEACTIVATE && CanFocus && !Focused) {
				Focus();
			}
			// Exceptions thrown while erasing the background are caught and dropped; all other
			// messages go to the base handler unguarded.
			if (m.Msg == WindowsMessages.WM_ERASEBKGND) {
				try{ 
				base.WndProc(ref m);
				} catch (Exception) { }
			} else {
				base.WndProc(ref m);
			}
		}

        /// <summary>
        /// Handles the Paint event, sets the Switchbar's Border.
        /// </summary>
        /// <param name="e">Event Arguments.</param>
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            // The border is drawn after the base paint so it sits on top; which sides get it
            // depends on the current dock side.
            General.DrawToolstripBorder(this, MetaSwitchbarDockSide, e.Graphics);
        }

        /// <summary>
        /// Handles the Resize event, sets the Switchbar items to the correct size.
        /// </summary>
        /// <param name="e">Event Arguments.</param>
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            ResizeItems();
        }

		/// <summary>
		/// Example: with SwitchbarMinSize 80, a size of 65 becomes 80 and 100 stays 100; with a
		/// minimum of 20 or 0 the size is returned unchanged.
		/// </summary>
		private static int GetMinSize(int size) {
			if(SwitchbarMinSize > 21 && size < SwitchbarMinSize) {
				size = SwitchbarMinSize;
			}
			return size;
		}

        /// <summary>
        /// Shows the font dialog for the Switchbar, used by the context menu.
        /// </summary>
        private static void ChangeFont(object sender, EventArgs e) {
            // The dialog receives the built-in default face, size and style, followed by the
            // current Switchbar values.
            new CustomFontDialog(MainForm.GetTopForm(Options.Options.MainForm), null, CustomFontDialog.FontDialogType.Switchbar, true, false, "Microsoft Sans Serif", 8, FontStyle.Regular, SwitchbarFont, SwitchbarFontSize, SwitchbarFontStyle).Show(MainForm.GetTopForm(Options.Options.MainForm));
        }

		/// <summary>
		/// Returns a ToolStripSeparator
		/// </summary>
		/// <param name="visible">Should the separator be visible.</param>
		/// <param name="server">The name the separator belongs to.</param>
		private static ToolStripSeparator GetToolStripSeparator(bool visible, string server) {
            // Separator names start with the shared separator prefix, followed by the server name
            // when one is given; Remove finds separators by that key or by the prefix alone.
            ToolStripSeparator sep = new ToolStripSeparator();
			if(!String.IsNullOrEmpty(server))
				sep.Name = String.Format("{0}{1}", Tools.Seperator, server);
			else
				sep.Name = Tools.Seperator;
			sep.Margin = new Padding(1, 0, 0, 0);
			sep.Padding = new Padding(0);
			sep.Visible = visible;
			return sep;
		}

        /// <summary>
        /// Runs on every opening: it clears the menu, then builds either the item menu for a window
        /// button or the strip menu for empty space.
        /// </summary>
        private void ContextMenuStripOnOpening(Object o, CancelEventArgs e) {
            ContextMenuStrip.Items.Clear();

			// MousePosition is in screen coordinates, so it is converted to client space before
			// hit-testing.
			ToolStripItem item = GetItemAt(PointToClient(MousePosition));
			if (item != null) {
				// Item menus come from Menus.GenerateMenu with the window name and whether Shift
				// is held; an empty result cancels the opening.
				Menus.GenerateMenu(item.Name, ModifierKeys == Keys.Shift, "switchbar", ContextMenuStrip.Items);
				e.Cancel = ContextMenuStrip.Items.Count == 0;
			} else {
				#region Buttons
				CustomMenuItem buttons = new CustomMenuItem();
				buttons.Text = Language.Buttons;

				CustomMenuItem select = new CustomMenuItem();
				select.Text = Language.Select;
				select.Click += (sender, args) => {
					// Menu picks run script commands through ExecuteAlias with the selected window
					// as context. The chosen file is quoted, and the layout letter comes from the
					// current toolbar button layout.
					string file = Choose.SelectFile(MainForm.GetTopForm(Options.Options.MainForm), Backgrounds.ToolbarButtonFile, "5");
					if (!String.IsNullOrEmpty(file) && File.Exists(file))
						Scripting.ExecuteAlias("/background -o" + Backgrounds.GetLayoutChar(Backgrounds.ToolbarButtonLayout) + " " + Strings.Qt(file), WindowControl.SelectedWindow, null, 0, false, false, false);
				};
				buttons.DropDownItems.Add(select);

				select = new CustomMenuItem();
				select.Text = Language.None;
				select.Click += (sender, args) => { Scripting.ExecuteAlias("/background -ox", WindowControl.SelectedWindow, null, 0, false, false, false); };
				buttons.DropDownItems.Add(select);

				buttons.DropDownItems.Add(new ToolStripSeparator());

				select = new CustomMenuItem();
				select.Text = Language.Center;
				// Check marks in both background submenus compare against this strip's own
				// BackgroundImageLayout.
				select.Checked = BackgroundImageLayout == ImageLayout.Center;
				select.Click += (sender, args) => { Scripting.ExecuteAlias("/background -oc", WindowControl.SelectedWindow, null, 0, false, false, false); };
				buttons.DropDownItems.Add(select);

				select = new CustomMenuItem();
				select.Text = Language.Stretch;
				select.Checked = BackgroundImageLayout == ImageLayout.Stretch;
				select.Click += (sender, args) => { Scripting.ExecuteAlias("/background -or", WindowControl.SelectedWindow, null, 0, false, false, false); };
				buttons.DropDownItems.Add(select);

				select = new CustomMenuItem();
				select.Text = Language.Tile;
				select.Checked = BackgroundImageLayout == ImageLayout.Tile;
				select.Click += (sender, args) => { Scripting.ExecuteAlias("/background -ot", WindowControl.SelectedWindow, null, 0, false, false, false); };
				buttons.DropDownItems.Add(select);

				select = new CustomMenuItem();
				select.Text = Language.Zoom;
				select.Checked = BackgroundImageLayout == ImageLayout.Zoom;
				select.Click += (sender, args) => { Scripting.ExecuteAlias("/background -of", WindowControl.SelectedWindow, null, 0, false, false, false); };
				buttons.DropDownItems.Add(select);

				select = new CustomMenuItem();
				select.Text = Language.None;
				select.Checked = BackgroundImageLayout == ImageLayout.None;
				select.Click += (sender, args) => { Scripting.ExecuteAlias("/background -on", WindowControl.SelectedWindow, null, 0, false, false, false); };
				buttons.DropDownItems.Add(select);

				ContextMenuStrip.Items.Add(buttons);
				ContextMenuStrip.Items.Add(new ToolStripSeparator());
				#endregion

				#region Background
				buttons = new CustomMenuItem();
				buttons.Text = Language.Background;

				select = new CustomMenuItem();
				select.Text = Language.Select;
				select.Click += (sender, args) => {
					string file = Choose.SelectFile(MainForm.GetTopForm(Options.Options.MainForm), Backgrounds.SwitchbarFile, "5");
					if (!String.IsNullOrEmpty(file) && File.Exists(file))
						Scripting.ExecuteAlias("/background -ht " + Strings.Qt(file), WindowControl.SelectedWindow, null, 0, false, false, false);
				};
				buttons.DropDownItems.Add(select);
                select = new CustomMenuItem();
				select.Text = Language.None;
				select.Click += (sender, args) => { Scripting.ExecuteAlias("/background -hx", WindowControl.SelectedWindow, null, 0, false, false, false); };
				buttons.DropDownItems.Add(select);

				buttons.DropDownItems.Add(new ToolStripSeparator());

				ToolStripMenuItem center = new CustomMenuItem();
				center.Text = Language.Center;
				center.Checked = BackgroundImageLayout == ImageLayout.Center;
				center.Click += (sender, args) => { Scripting.ExecuteAlias("/background -hc", WindowControl.SelectedWindow, null, 0, false, false, false); };
				ToolStripMenuItem stretch = new CustomMenuItem();
				stretch.Text = Language.Stretch;
				stretch.Checked = BackgroundImageLayout == ImageLayout.Stretch;
				stretch.Click += (sender, args) => { Scripting.ExecuteAlias("/background -hr", WindowControl.SelectedWindow, null, 0, false, false, false); };
				ToolStripMenuItem tile = new CustomMenuItem();
				tile.Text = Language.Tile;
				tile.Checked = BackgroundImageLayout == ImageLayout.Tile;
				tile.Click += (sender, args) => { Scripting.ExecuteAlias("/background -ht", WindowControl.SelectedWindow, null, 0, false, false, false); };
				ToolStripMenuItem imageZoom = new CustomMenuItem();
				imageZoom.Text = Language.Zoom;
				imageZoom.Checked = BackgroundImageLayout == ImageLayout.Zoom;
				imageZoom.Click += (sender, args) => { Scripting.ExecuteAlias("/background -hf", WindowControl.SelectedWindow, null, 0, false, false, false); };
				ToolStripMenuItem imageNone = new CustomMenuItem();
				imageNone.Text = Language.None;
				imageNone.Checked = BackgroundImageLayout == ImageLayout.None;
				imageNone.Click += (sender, args) => { Scripting.ExecuteAlias("/background -hn", WindowControl.SelectedWindow, null, 0, false, false, false); };

				buttons.DropDownItems.Add(center);
				buttons.DropDownItems.Add(stretch);
				buttons.DropDownItems.Add(tile);
				buttons.DropDownItems.Add(imageZoom);
				buttons.DropDownItems.Add(imageNone);

				ContextMenuStrip.Items.Add(buttons);
				#endregion

				#region Position
				buttons = new CustomMenuItem();
				buttons.Text = Language.Position;

				ToolStripMenuItem topToolStripMenuItem = new CustomMenuItem();
				topToolStripMenuItem.Text = Language.Top;
				topToolStripMenuItem.Checked = MetaSwitchbarDockSide == DockStyle.Top;
				// Does nothing when the strip is already on that side. Otherwise it stores and
				// saves the side for the current mode only, then joins the strip to the matching
				// main form panel; top joins at the panel height, left at the panel width.
				topToolStripMenuItem.Click += (sender, args) => {
					if (MetaSwitchbarDockSide == DockStyle.Top) return;
					if (Options.Options.MainForm.FullScreen) {
						FullscreenSwitchbarDockside = DockStyle.Top;
						Files.SaveConfig("Misc", "FullscreenSwitchbar", FullscreenSwitchbarDockside.ToString());
					} else {
						SwitchbarDockside = DockStyle.Top;
						Files.SaveConfig("Misc", "Dockbar", SwitchbarDockside.ToString());
					}
					Options.Options.MainForm.ToolStripPanelTop.Join(this, 0, Options.Options.MainForm.ToolStripPanelTop.Height);
				};
				buttons.DropDownItems.Add(topToolStripMenuItem);

				ToolStripMenuItem leftToolStripMenuItem = new CustomMenuItem();
				leftToolStripMenuItem.Text = Language.Left;
				leftToolStripMenuItem.Checked = MetaSwitchbarDockSide == DockStyle.Left;
				leftToolStripMenuItem.Click += (sender, args) => {
					if (MetaSwitchbarDockSide == DockStyle.Left) return;
					if (Options.Options.MainForm.FullScreen) {
						FullscreenSwitchbarDockside = DockStyle.Left;
						Files.SaveConfig("Misc", "FullscreenSwitchbar", FullscreenSwitchbarDockside.ToString());
					} else {
						SwitchbarDockside = DockStyle.Left;
						Files.SaveConfig("Misc", "Dockbar", SwitchbarDockside.ToString());
					}
					Options.Options.MainForm.ToolStripPanelLeft.Join(this, Options.Options.MainForm.ToolStripPanelLeft.Width, 0);
				};
				buttons.DropDownItems.Add(leftToolStripMenuItem);

				ToolStripMenuItem bottomToolStripMenuItem = new CustomMenuItem();
				bottomToolStripMenuItem.Text = Language.Bottom;
				bottomToolStripMenuItem.Checked = MetaSwitchbarDockSide == DockStyle.Bottom;
				bottomToolStripMenuItem.Click += (sender, args) => {
					if (MetaSwitchbarDockSide == DockStyle.Bottom) return;
					if (Options.Options.MainForm.FullScreen) {
						FullscreenSwitchbarDockside = DockStyle.Bottom;
						Files.SaveConfig("Misc", "FullscreenSwitchbar", FullscreenSwitchbarDockside.ToString());
					} else {
						SwitchbarDockside = DockStyle.Bottom;
						Files.SaveConfig("Misc", "Dockbar", SwitchbarDockside.ToString());
					}
					Options.Options.MainForm.ToolStripPanelBottom.Join(this, 0, 0);
				};
				buttons.DropDownItems.Add(bottomToolStripMenuItem);

				ToolStripMenuItem rightToolStripMenuItem = new CustomMenuItem();
				rightToolStripMenuItem.Text = Language.Right;
				rightToolStripMenuItem.Checked = MetaSwitchbarDockSide == DockStyle.Right;
				rightToolStripMenuItem.Click += (sender, args) => {
					if (MetaSwitchbarDockSide == DockStyle.Right) return;
					if (Options.Options.MainForm.FullScreen) {
						FullscreenSwitchbarDockside = DockStyle.Right;
						Files.SaveConfig("Misc", "FullscreenSwitchbar", FullscreenSwitchbarDockside.ToString());
					} else {
						SwitchbarDockside = DockStyle.Right;
						Files.SaveConfig("Misc", "Dockbar", SwitchbarDockside.ToString());
					}
					Options.Options.MainForm.ToolStripPanelRight.Join(this, 0, 0);
				};
				buttons.DropDownItems.Add(rightToolStripMenuItem);

				ContextMenuStrip.Items.Add(buttons);
				ContextMenuStrip.Items.Add(new ToolStripSeparator());
				#endregion

				// block enables marking the selected server as read. It is true when any window of
				// the selected window's server has a non-System colour, or, for a window without a
				// server, when that window does.
				Boolean block = false, markAll = false;
				FormWindow window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
				if (window != null) {
					if (window.Server != null) {
						foreach (FormWindow formWindow in WindowControl.Windows) {
							if (formWindow.Server == window.Server && formWindow.WindowColor != WindowColorEnum.System) {
								block = true;
								break;
							}
						}
					} else
						block = window.WindowColor != WindowColorEnum.System;
				}
				// markAll enables marking everything as read when any window has a non-System
				// colour.
				foreach (FormWindow formWindow in WindowControl.Windows) {
					if (formWindow.WindowColor != WindowColorEnum.System) {
						markAll = true;
						break;
					}
				}

				CustomMenuItem markAsRead = new CustomMenuItem();
				markAsRead.Text = Language.MarkAsRead;
				markAsRead.Enabled = markAll;
				markAsRead.Click += (sender, args) => Scripting.ExecuteAlias("/amark", WindowControl.SelectedWindow, null, 0, false, false, false);
				ContextMenuStrip.Items.Add(markAsRead);
				CustomMenuItem markServerAsRead = new CustomMenuItem();
				markServerAsRead.Text = Language.MarkServerAsRead;
				markServerAsRead.Enabled = block;
				markServerAsRead.Click += (sender, args) => Scripting.ExecuteAlias("/amark -s", WindowControl.SelectedWindow, null, 0, false, false, false);
				ContextMenuStrip.Items.Add(markServerAsRead);
				ContextMenuStrip.Items.Add(new ToolStripSeparator());

				CustomMenuItem lockBars = new CustomMenuItem();
				lockBars.Text = Language.LockBars;
				lockBars.Click += MainForm.ToggleBars;
				lockBars.Checked = Options.General.LockToolbars;
				ContextMenuStrip.Items.Add(lockBars);
				ContextMenuStrip.Items.Add(new ToolStripSeparator());

				CustomMenuItem rawLogWindow = new CustomMenuItem();
				rawLogWindow.Text = Language.ChangeFont;
				rawLogWindow.Click += ChangeFont;
				ContextMenuStrip.Items.Add(rawLogWindow);
				ContextMenuStrip.Items.Add(new ToolStripSeparator());
				CustomMenuItem settings = new CustomMenuItem();
				settings.Text = Language.Options;
				settings.Click += (sender, args) => Scripting.ExecuteAlias("/options -t Switchbar", WindowControl.SelectedWindow, null, 0, false, false, false);
				ContextMenuStrip.Items.Add(settings);
				ContextMenuStrip.Items.Add(new ToolStripSeparator());
				CustomMenuItem hideSwitchbar = new CustomMenuItem();
				hideSwitchbar.Text = Language.HideSwitchbar;
				// Hiding goes through the main form's handler.
				hideSwitchbar.Click += Options.Options.MainForm.ToggleSwitchbar;
				ContextMenuStrip.Items.Add(hideSwitchbar);
			}
        }

        /// <summary>
        /// A click on the already-selected window while the main form was inactive, when hoverItem
        /// is set, leaves the selection alone; any other click selects the button's window by name.
        /// </summary>
        private void ChangeFocusClick(object sender, EventArgs e) {
            SwitchbarButton button = (SwitchbarButton)sender;
            if (button == null) return;
            // Don't switch windows if the user just dragged it around.
            if (hoverItem != null && Strings.Compare(WindowControl.SelectedWindow, hoverItem.Name, true))
                return;
            WindowControl.SelectedWindow = button.Name;
        }

        private void ItemsModified(object sender, ToolStripItemEventArgs es) {
            ResizeItems();
        }

        /// <summary>
        /// Snapshot of the items whose Visible is true; ResizeItems and CountRows both lay out only
        /// these.
        /// </summary>
        private List<ToolStripItem> GetVisibleItems() {
            List<ToolStripItem> visibleItems = new List<ToolStripItem>();
            for (int i = 0; i < Items.Count; i++) {
                ToolStripItem item = Items[i];
                if (!item.Visible) continue;
                visibleItems.Add(item);
            }
            return visibleItems;
        }

        /// <summary>
        /// Horizontal strips share the free width equally among the buttons, capped by
        /// SwitchbarSize and floored, then possibly widened to fill the allowed rows; vertical
        /// strips use a fixed width. At the end the strip height is set from the row count.
        /// </summary>
        internal void ResizeItems() {
            if (isResizing ) return;
            isResizing = true;

            SuspendLayout();
            // availableWidth starts at the inner width and loses every margin and every non-button
            // item's full width; what remains is shared by the buttons.
            int buttonCount = 0, contentWidth = 0, availableWidth = DisplayRectangle.Width;
            int buttonHeight = -1, lastSeparatorHeight = -1;
            List<ToolStripItem> visibleItems = GetVisibleItems();
            for (int i = 0; i < visibleItems.Count; i++) {
                ToolStripItem item = visibleItems[i];
                // Count the buttons to make sure they're all equal width.
                if (item is SwitchbarButton) {
                    // The first button's preferred height is stored in lastSeparatorHeight and the
                    // first separator's in buttonHeight; the larger of the two is used once both
                    // exist.
                    buttonCount++;
                    contentWidth += item.Margin.Horizontal;
                    availableWidth -= item.Margin.Horizontal;
                    if (lastSeparatorHeight == -1)
                        lastSeparatorHeight = item.GetPreferredSize(new Size(1000, 1000)).Height;
                }
                // Remove the width of all of the other items.
                else {
                    contentWidth += item.Width + item.Margin.Horizontal;
                    availableWidth -= item.Width + item.Margin.Horizontal;
                }
                // Figure out the height of the Buttons...
                if (buttonHeight == -1 && item is ToolStripSeparator) buttonHeight = item.GetPreferredSize(new Size(1000, 1000)).Height;
            }

            if (lastSeparatorHeight > -1 && buttonHeight > -1) buttonHeight = Math.Max(buttonHeight, lastSeparatorHeight);

            // Don't count padding between the inner buttons.
            if (buttonCount > 1) availableWidth /= buttonCount;

            // Limit the maximum width of the buttons.
            if (SwitchbarSize > 0) availableWidth = availableWidth >= SwitchbarSize ? SwitchbarSize : availableWidth;

            // If these values are unreasonable, clip it to something sane.
            if (Lines == 0) { if (availableWidth < 65) availableWidth  = 65; } else { if (availableWidth < 21) availableWidth = 21; }
			// Example: inner width 800, four buttons with 4 pixels of margin each, and one
			// separator 6 wide with 1 of margin leave 800 - 16 - 7 = 777, or 194 per button. A
			// SwitchbarSize of 125 caps that at 125. Automatic rows keep at least 65 pixels, other
			// settings 21, and GetMinSize may raise it further.
			availableWidth = GetMinSize(availableWidth);

			// Start the calculations for figuring out if an overflow button should be shown.
			List<ToolStripItem> itemsInLine = new List<ToolStripItem>();
            // Running width of the current line, seeded with the overflow button so that fitting
            // leaves room for it.
            int lineLength = OverflowButton.Width + OverflowButton.Margin.Horizontal;

            // If we didn't have a button, get the height of the first item instead.
            if (buttonHeight == -1) buttonHeight = visibleItems.Count > 0 ? visibleItems[0].GetPreferredSize(new Size(1000, 1000)).Height : new ToolStripButton().GetPreferredSize(new Size(1000, 1000)).Height;

            // Handle where the control is set to exactly two lines and then constrain the overall height.
            if (Orientation == Orientation.Horizontal && !CanOverflow && Lines != 1 && buttonCount > 0 && SwitchbarSize > 0) {
                // Reached only for a horizontal non-overflowing strip with Lines other than 1, at
                // least one button and a positive SwitchbarSize. The target row count is Lines, or
                // the counted rows when Lines is 0.
                int rows = Lines == 0 ? CountRows(availableWidth) : Lines;
                if (rows > 1) {
                    // Steps down one pixel at a time from SwitchbarSize to the first width that
                    // fits in the target rows, stopping at availableWidth, which widens buttons to
                    // fill the rows. Example: SwitchbarSize 125, availableWidth 90 and two rows
                    // give the widest width from 125 down that still fits in two rows.
                    int newWidth = SwitchbarSize;

                    // Don't crush the width or I'll
                    for (; newWidth > availableWidth; newWidth--)
                        if (CountRows(newWidth) <= rows) break;

                    // Update the width!
                    availableWidth = newWidth;
                }
            }

            // Counter that tells the numbers from when to start calculation the middle button widths.
            bool overflowStart = false;
            
            // Loop the items to apply the new layout settings.
            for( int i = 0; i < visibleItems.Count; i++) {
                ToolStripItem item = visibleItems[i];

                // Resize the SwitchbarButtons
                if (item is SwitchbarButton) {
					// Resize the buttons.
					if (Orientation == Orientation.Vertical) {
						// Vertical strips ignore the computed share: every button gets
						// SwitchbarSize (125 when zero or less), raised by GetMinSize.
						int defaultButtonWidth = GetMinSize(SwitchbarSize > 0 ? SwitchbarSize : 125);
						if (defaultButtonWidth != item.Width)
							item.Width = defaultButtonWidth;
						if (buttonHeight != item.Height)
							item.Height = buttonHeight;
					} else {
						if (availableWidth != item.Width)
							item.Width = availableWidth;
						if (buttonHeight != item.Height)
							item.Height = buttonHeight;
					}
				}

                // Check the size of the next button + Overflow button to determine if we really need the overflow button.
                if (Orientation == Orientation.Horizontal && CanOverflow && !overflowStart && availableWidth == 65) {
                    // Reached only on a horizontal overflowing strip whose share was clamped to
                    // the 65 pixel floor. Items collect in itemsInLine until one would push the
                    // line past the inner width.
                    if (lineLength + visibleItems[i].Width + visibleItems[i].Margin.Horizontal > DisplayRectangle.Width) {
                        // Start calculations for the middle buttons.
                        overflowStart = true;

                        // Calculate how many buttons and how much extra space they will take up:
                        int middleButtonCount = 0;
                        int extraWidth = 0;
                        for( int j = 0; j < itemsInLine.Count; j++) {
                            if (itemsInLine[j] is SwitchbarButton)
                                middleButtonCount++;
                            else
                                extraWidth += itemsInLine[j].Width + itemsInLine[j].Margin.Horizontal;
                        }
                        // Space left for the buttons already in the line: inner width minus the
                        // overflow button, the non-button items and 3 pixels per button. Example:
                        // width 400, an overflow button 13 wide with no margin, 8 pixels of other
                        // items and 5 buttons give 400 - 13 - 8 - 15 = 364.
                        int buttonSpace = DisplayRectangle.Width - OverflowButton.Width - OverflowButton.Margin.Horizontal - extraWidth - (middleButtonCount * 3);

                        // Now we can do the math of how wide they will be.
                        int middleButtonWidth = GetMinSize((int)Math.Floor((float)buttonSpace / (float)middleButtonCount));
                        // Width is a floored share passed through GetMinSize; with 364 pixels over
                        // 5 buttons that is 72 each, leaving 364 - 360 = 4 pixels over.
                        int leftOverSpace = buttonSpace - middleButtonWidth * middleButtonCount;

                        // Loop and figure out how each button is to be proportioned.
                        for (int j = 0; j < itemsInLine.Count; j++) {
                            ToolStripItem newItem = itemsInLine[j];
                            if (newItem is SwitchbarButton) {
                                // Make sure to apply the remaining space to the last button width.
                                if (j == itemsInLine.Count - 1) {
                                    item.Width = middleButtonWidth + leftOverSpace - 2;
                                    if (buttonHeight != item.Height)
                                        item.Height = buttonHeight;
                                } else {
                                    newItem.Width = middleButtonWidth;
                                    if (buttonHeight != item.Height)
                                        newItem.Height = buttonHeight;
                                }
                            }
                        }
                    } else {
                        // If the item fits, add the width to the total and update item list.
                        lineLength += item.Width + item.Margin.Horizontal;
                        itemsInLine.Add(item);
                    }
                }
            }

            // Update the control height incase the buttons have ended up wider althrough we already
            // know the button count we need to repeat this calculation again to figure out how
            // many rows we have after the updates.
            if (Orientation == Orientation.Horizontal && Width > 0) {
                int height = buttonHeight * (Lines == 0 && !CanOverflow ? CountRows(availableWidth) : Lines == 0 ? 1 : Lines) + 2 + General.BorderSize;
                MinimumSize = new Size(MinimumSize.Width, height);
                if (height != Size.Height)
                    Size = new Size(Size.Width, height);
            }

            ResumeLayout();
            isResizing = false;
        }

        /// <summary>
        /// Gets the number of rows in the Switchbar.
        /// </summary>
        /// <param name="averageWidth">The average button width.</param>
        /// <returns>The number of rows.</returns>
        private int CountRows(int averageWidth) {
            // Greedy wrap: buttons count as averageWidth plus margin, other items as their own
            // width plus margin, and a new row starts when the next item would pass the inner
            // width. Example: inner width 300 and three buttons of 100 with 4 of margin give 104,
            // 208, then 312, so two rows. An empty strip counts as one row.
            int totalLength = 0;
            int rows = 1;
            List<ToolStripItem> visibleItems = GetVisibleItems();
            for (int i = 0; i < visibleItems.Count; i++) {
                ToolStripItem item = visibleItems[i];
                int width;
                if (item is SwitchbarButton)
                    width = averageWidth + item.Margin.Horizontal;
                else
                    width = item.Width + item.Margin.Horizontal;
                if (totalLength + width > DisplayRectangle.Width) {
                    totalLength = width;
                    rows++;
                } else {
                    totalLength += width;
                }
            }
            return rows;
        }

        /// <summary>
        /// Walks back from index down to 1 and makes the first separator found visible; index 0 is
        /// never examined.
        /// </summary>
        private void ShowSeperator(int index) {
            for (int i = index; i > 0; i--) {
                if (Items[i] is ToolStripSeparator) {
                    Items[i].Visible = true;
                    break;
                }
            }
        }

        /// <summary>
        /// After the strip is dragged to another panel, padding for the menubar, toolbar and this
        /// strip is recomputed from their current dock sides.
        /// </summary>
        private void OnEndDrag(Object sender, EventArgs e) {
            Options.General.UpdatePadding(Options.Options.MainForm.Menubar, Menubar.MetaMenubarDockSide);
			Options.General.UpdatePadding(Options.Options.MainForm.Toolbar, Toolbar.MetaToolbarDockStyle);
            Options.General.UpdatePadding(this, MetaSwitchbarDockSide);
        }
    }
}
