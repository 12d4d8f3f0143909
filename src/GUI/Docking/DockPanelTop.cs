/*
 * Header strip for a docked tab page: it shows the tab's title with options, pin, lock and close
 * buttons, draws a border, and rebuilds a context menu each time that menu opens. Clicks and menu
 * items call into the main form's DockManager to undock, dock, pin, clear or remove the tab. Mouse
 * move and leave handlers set hover flags and then call SetIcons, which rebuilds every button
 * image for the current DPI and theme and draws the hovered button's image at half alpha. The
 * locked and pinned flags choose which icons appear and the lock button's tooltip and accessible
 * name.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Docking
{
    internal partial class DockPanelTop : UserControl
    {
        /// <summary>
        /// The page this header serves: it is the drag payload, the key passed to every DockManager
        /// call, and the source of the label text.
        /// </summary>
        readonly Controls.NewTabControl.Tab tabPage;

        /// <summary>
        /// ButtonOnMouseMove sets exactly one of these when the sender is one of the four buttons;
        /// SetIcons reads them to choose which image gets the half-alpha copy.
        /// </summary>
        bool hoverClose, hoverLocked, hoverPinned, hoverOptions;
        /// <summary>
        /// Backing fields for Locked and Pinned; SetIcons reads them to pick the icon pair, so a
        /// changed value shows only after the next SetIcons call.
        /// </summary>
        bool locked, pinned;

        /// <summary>
        /// One tooltip instance is shared by the header and all four buttons, each keyed by the
        /// control it is set on.
        /// </summary>
        readonly ToolTip toolTip = new ToolTip();

        Size preferredSize = Size.Empty;

        public DockPanelTop(Controls.NewTabControl.Tab tabPage)
        {
            // Must run first, because the buttons and label1 used below are created inside it.
            InitializeComponent();
            this.tabPage = tabPage;
            BackColor = ThemeColors.Control;

            // Height follows the font, e.g. a 13 px font gives an 18 px header.
            Height = Font.Height + 5;
            ContextMenuStrip = new CustomContextMenu();
            ContextMenuStrip.Opening += ContextMenuStripOnOpening;

            // After a font change the header collapses to zero height while toolbars are locked;
            // the constructor above does not apply that check.
            FontChanged += (sender, args) =>
            {
                Height = Options.General.LockToolbars ? 0 : Font.Height + 5;
            };

            // When the page moves to another parent, any pinned popup that still holds it is
            // closed, and the header size is then recomputed.
            this.tabPage.ParentChanged += (sender, args) =>
            {
                if (DockManager.PopupPinnedForm != null && this.tabPage.FindForm() == DockManager.PopupPinnedForm)
                {
                    DockManager.PopupPinnedForm.Close();
                }

                DockManager.SetPanelHeaderSize(this.tabPage);
            };

            // Leaving the header itself clears hover state just as leaving a button does, then
            // repaints.
            MouseLeave += (sender, args) =>
            {
                ButtonOnMouseLeave(sender, args);
                Invalidate();
            };

            // The menu opens at the cursor's screen position, not anchored to the button.
            optionsButton.Click += (sender, args) => ContextMenuStrip.Show(Cursor.Position);

            pinButton.Click += TogglePinned;

            lockButton.Click += ToggleLocked;

            closeButton.Click += Remove;

            // Registered before ButtonOnMouseMove below, so on each move this runs first and sets
            // the tooltip on the header, and the shared handler then sets it on the button.
            optionsButton.MouseMove += (a, b) =>
            {
                HoverOptions = true;
                SetIcons();

                string tipText = Language.Options;

                // The tooltip is rewritten only when its text differs, so repeated mouse moves do
                // not reset it.
                if (!Strings.Compare(toolTip.GetToolTip(this), tipText, true))
                {
                    toolTip.SetToolTip(this, string.Empty);
                    toolTip.SetToolTip(this, tipText);
                }
            };

            label1.MouseMove += Label1OnMouseMove;
            optionsButton.MouseMove += ButtonOnMouseMove;
            optionsButton.MouseLeave += ButtonOnMouseLeave;

            pinButton.MouseMove += ButtonOnMouseMove;
            pinButton.MouseLeave += ButtonOnMouseLeave;

            lockButton.MouseMove += ButtonOnMouseMove;
            lockButton.MouseLeave += ButtonOnMouseLeave;

            closeButton.MouseMove += ButtonOnMouseMove;
            closeButton.MouseLeave += ButtonOnMouseLeave;

            // Copied once; nothing in this class updates the label when the tab text changes
            // later.
            label1.Text = this.tabPage.Text;
            SetIcons();
            SetText();
        }

        internal Size Prefsize
        {
            get { return preferredSize; }
            set { preferredSize = value; }
        }

        internal Label Label
        {
            get { return label1; }
        }

        /// <summary>
        /// A drag starts only while the left button is held and the label has captured the mouse;
        /// the tab page is the data, offered for Move or Link.
        /// </summary>
        void Label1OnMouseMove(object o, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !label1.Capture)
                return;

            DoDragDrop(tabPage, DragDropEffects.Move | DragDropEffects.Link);
        }

        /// <summary>
        /// Clears all four hover flags (options through the field, which its setter also does) and
        /// any tooltip on the header, then refreshes the icons.
        /// </summary>
        void ButtonOnMouseLeave(object o, EventArgs eventArgs)
        {
            HoverClose = false;
            HoverLocked = false;
            HoverPinned = false;
            hoverOptions = false;

            if (!string.IsNullOrEmpty(toolTip.GetToolTip(this)))
            {
                toolTip.SetToolTip(this, string.Empty);
            }

            SetIcons();
        }

        /// <summary>
        /// Each flag is true only when the sender is its own button, so moving from one button to
        /// another moves the highlight.
        /// </summary>
        void ButtonOnMouseMove(object o, MouseEventArgs e)
        {
            HoverOptions = o == optionsButton;
            HoverPinned = o == pinButton;
            HoverLocked = o == lockButton;
            HoverClose = o == closeButton;
            SetIcons();

            // While the header holds mouse capture, the icons still update but tooltips are left
            // unchanged.
            if (Capture)
                return;

            string tipText;

            if (hoverOptions)
            {
                tipText = Language.Options;
                if (!Strings.Compare(toolTip.GetToolTip(optionsButton), tipText, true))
                {
                    toolTip.SetToolTip(optionsButton, string.Empty);
                    toolTip.SetToolTip(optionsButton, tipText);
                }
            }
            else if (hoverPinned)
            {
                tipText = Language.Autohide;
                if (!Strings.Compare(toolTip.GetToolTip(pinButton), tipText, true))
                {
                    toolTip.SetToolTip(pinButton, string.Empty);
                    toolTip.SetToolTip(pinButton, tipText);
                }
            }
            else if (hoverLocked)
            {
                // The text names the action, so a locked header shows "Unlock"; these two words
                // come from literals, not from Language.
                tipText = locked ? "Unlock" : "Lock";
                if (!Strings.Compare(toolTip.GetToolTip(lockButton), tipText, true))
                {
                    toolTip.SetToolTip(lockButton, string.Empty);
                    toolTip.SetToolTip(lockButton, tipText);
                }
            }

            else if (hoverClose)
            {
                tipText = Language.Close;
                if (!Strings.Compare(toolTip.GetToolTip(closeButton), tipText, true))
                {
                    toolTip.SetToolTip(closeButton, string.Empty);
                    toolTip.SetToolTip(closeButton, tipText);
                }
            }
        }

        /// <summary>
        /// The menu is rebuilt from scratch on every opening so its checked states and the Dock or
        /// Undock choice reflect the current state.
        /// </summary>
        void ContextMenuStripOnOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false;

            ContextMenuStrip.Items.Clear();

            Form f = FindForm();
            // Inside a DockForm the first item offers Dock, anywhere else Undock.
            if (!(f is DockForm))
            {
                var newTabItem1 = new CustomMenuItem { Text = Language.Undock };
                newTabItem1.Click += UnDock;
                ContextMenuStrip.Items.Add(newTabItem1);
            }
            else
            {
                var newTabItem1 = new CustomMenuItem { Text = Language.Dock };
                // With a null page nothing happens and the form stays open; otherwise the form is
                // closed first, any FormDocks entry for the page is removed, and only then is it
                // docked again.
                newTabItem1.Click += (a, b) =>
                {
                    var dockForm = (DockForm)f;
                    var page = dockForm.TabPage;
                    if (page == null)
                        return;

                    f.Close();

                    if (Options.Options.MainForm.DockManager.FormDocks.ContainsKey(page))
                    {
                        Options.Options.MainForm.DockManager.FormDocks.Remove(page);
                    }
                    Options.Options.MainForm.DockManager.ToggleDock(page);
                };
                ContextMenuStrip.Items.Add(newTabItem1);
            }

            var newTabItem = new CustomMenuItem { Text = Language.Locked };
            newTabItem.Click += ToggleLocked;
            newTabItem.Checked = locked;
            ContextMenuStrip.Items.Add(newTabItem);

            newTabItem = new CustomMenuItem { Text = Language.Pinned };
            newTabItem.Click += TogglePinned;
            newTabItem.Checked = pinned;
            ContextMenuStrip.Items.Add(newTabItem);

            newTabItem = new CustomMenuItem { Text = Language.Clear };
            newTabItem.Click += Clear;
            ContextMenuStrip.Items.Add(newTabItem);

            newTabItem = new CustomMenuItem { Text = Language.Remove };
            newTabItem.Click += Remove;
            ContextMenuStrip.Items.Add(newTabItem);

            ContextMenuStrip.Items.Add(new ToolStripSeparator());

            // Toggles the global toolbar lock, which the FontChanged handler also reads to
            // collapse the header.
            newTabItem = new CustomMenuItem { Text = Language.LockBars };
            newTabItem.Click += MainForm.ToggleBars;
            newTabItem.Checked = Options.General.LockToolbars;
            ContextMenuStrip.Items.Add(newTabItem);
        }

        /// <summary>
        /// The setter refreshes the accessible names only; callers must call SetIcons to update the
        /// lock image.
        /// </summary>
        internal bool Locked
        {
            get { return locked; }
            set
            {
                locked = value;
                SetText();
            }
        }

        internal bool Pinned
        {
            get { return pinned; }
            set
            {
                pinned = value;
                SetText();
            }
        }

        /// <summary>
        /// The hover properties are write-only and just assign their fields.
        /// </summary>
        bool HoverClose
        {
            set { hoverClose = value; }
        }

        bool HoverLocked
        {
            set { hoverLocked = value; }
        }

        bool HoverPinned
        {
            set { hoverPinned = value; }
        }

        bool HoverOptions
        {
            set { hoverOptions = value; }
        }

        /// <summary>
        /// The border is drawn after base painting, at Width-1 by Height-2, so at 186x32 its bottom
        /// edge sits at y 30 and the last row stays clear; any painting exception is swallowed.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            try
            {
                using (Pen pen = new Pen(ThemeColors.DarkModeEnabled ? ThemeColors.ControlLightLight : SystemColors.ControlDark))
                {
                    e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 2);
                }
            }
            catch { }
        }

        /// <summary>
        /// Undocks the page, then removes panels, then gives the page focus.
        /// </summary>
        void UnDock(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.Undock(tabPage);
            Options.Options.MainForm.DockManager.RemovePanels();
            if (tabPage != null)
                tabPage.Focus();
        }

        /// <summary>
        /// When the page belongs to a FormWindow, only the first present of text view, nick list or
        /// picture is cleared, and if none is present nothing is cleared; other pages go to
        /// DockManager.Clear.
        /// </summary>
        void Clear(object sender, EventArgs e)
        {
            var form = Options.Options.MainForm.DockManager.GetForm(tabPage) as FormWindow;
            if (form != null)
            {
                if (form.TextView != null)
                {
                    form.TextView.Clear();
                    return;
                }
                if (form.Nicklist != null)
                {
                    form.Nicklist.Clear();
                    return;
                }
                if (form.PictureWindow)
                {
                    form.ClearBitmap(false);
                    return;
                }

                return;
            }

            Options.Options.MainForm.DockManager.Clear(tabPage);
        }

        /// <summary>
        /// If the page has a form, closing it is the whole action; otherwise the page is toggled
        /// out of its dock when not null, and panels are removed in either case.
        /// </summary>
        void Remove(object sender, EventArgs e)
        {
            var window = Options.Options.MainForm.DockManager.GetForm(tabPage);
            if (window != null)
            {
                window.Close();
                return;
            }

            if (tabPage != null)
                Options.Options.MainForm.DockManager.ToggleDock(tabPage);
            Options.Options.MainForm.DockManager.RemovePanels();
        }

        /// <summary>
        /// Does nothing unless the page sits in a CustomTabControl that has a DockPanel.
        /// </summary>
        internal void ToggleLocked(object sender, EventArgs e)
        {
            var tabControl = tabPage.Parent as CustomTabControl;
            if (tabControl == null || tabControl.DockPanel == null)
                return;

            Locked = !Locked;
            Invalidate();
        }

        /// <summary>
        /// Also needs a DockContainer; inside a PopupPinnedForm it unpins that popup's tab control,
        /// anywhere else it pins the page's control, so Pinned is set from the parent, not flipped
        /// from its old value.
        /// </summary>
        internal void TogglePinned(object sender, EventArgs e)
        {
            var tabControl = tabPage.Parent as CustomTabControl;
            if (tabControl == null || tabControl.DockPanel == null || tabControl.DockPanel.DockContainer == null)
                return;

            PopupPinnedForm pinnedForm = Parent as PopupPinnedForm;
            if (pinnedForm != null)
            {
                Options.Options.MainForm.DockManager.TogglePinnedTabs(pinnedForm.CustomTabControl, false);
                Options.Options.MainForm.DockManager.RemovePanels();
                Pinned = false;
            }
            else
            {
                Options.Options.MainForm.DockManager.TogglePinnedTabs(tabControl, true);
                Options.Options.MainForm.DockManager.RemovePanels();
                Pinned = true;
            }

            Invalidate();
        }


        /// <summary>
        /// Scale is the vertical DPI over 96, e.g. 144 DPI gives 1.5.
        /// </summary>
        internal void SetIcons()
        {
            float scale;

            using (var graphics = CreateGraphics())
            {
                scale = graphics.DpiY;
            }

            scale = scale / 96.0f;

            // At any scale other than 1, buttons fill the client height; margins are 0 up to 1.26,
            // 2 above that and 4 above 1.74, so 1.25 gives 0, 1.5 gives 2 and 2.0 gives 4.
            if (!scale.Equals(1))
            {
                optionsButton.Height = ClientSize.Height;
                pinButton.Height = ClientSize.Height;
                lockButton.Height = ClientSize.Height;
                closeButton.Height = ClientSize.Height;

                int offset = 0;
                if (scale > 1.26) { offset = 2; }
                if (scale > 1.74) { offset = 4; }

                optionsButton.Margin = new Padding(offset, 0, offset, 0);
                pinButton.Margin = new Padding(offset, 0, offset, 0);
                lockButton.Margin = new Padding(offset, 0, offset, 0);
                closeButton.Margin = new Padding(offset, 0, offset, 0);
            }

            // Each of the six icons is scaled, has white made transparent, and in dark mode has
            // black turned white.
            var closeImage = (Bitmap)HighDpiHelper.ScaleImage(Resources.dockclose, scale);
            closeImage.MakeTransparent(Color.White);
            if (ThemeColors.DarkModeEnabled)
                closeImage = ToWhite(closeImage);

            var lockedImage = (Bitmap)HighDpiHelper.ScaleImage(Resources.docklocked, scale);
            lockedImage.MakeTransparent(Color.White);
            if (ThemeColors.DarkModeEnabled)
                lockedImage = ToWhite(lockedImage);

            var unlockedImage = (Bitmap)HighDpiHelper.ScaleImage(Resources.dockunlocked, scale);
            unlockedImage.MakeTransparent(Color.White);
            if (ThemeColors.DarkModeEnabled)
                unlockedImage = ToWhite(unlockedImage);

            var pinnedImage = (Bitmap)HighDpiHelper.ScaleImage(Resources.dockunpin, scale);
            pinnedImage.MakeTransparent(Color.White);
            if (ThemeColors.DarkModeEnabled)
                pinnedImage = ToWhite(pinnedImage);

            var unpinnedImage = (Bitmap)HighDpiHelper.ScaleImage(Resources.dockpin, scale);
            unpinnedImage.MakeTransparent(Color.White);
            if (ThemeColors.DarkModeEnabled)
                unpinnedImage = ToWhite(unpinnedImage);

            var arrowImage = (Bitmap)HighDpiHelper.ScaleImage(Resources.dockarrow, scale);
            arrowImage.MakeTransparent(Color.White);
            if (ThemeColors.DarkModeEnabled)
                arrowImage = ToWhite(arrowImage);

            // The current images are saved before replacement so they can be disposed once nothing
            // shows them.
            var oldImages = new[] { optionsButton.Image, pinButton.Image, lockButton.Image, closeButton.Image };

            // A hovered button gets a new copy drawn at 0.5 alpha, which leaves the scaled source
            // unassigned and disposed below.
            if (hoverOptions)
            {
                var bmp = new Bitmap(arrowImage.Size.Width, arrowImage.Size.Height);
                using (var g = Graphics.FromImage(bmp))
                {
                    Drawing.DrawAlpha(g, arrowImage, new Rectangle(0, 0, arrowImage.Size.Width, arrowImage.Size.Height),
                                new Rectangle(0, 0, arrowImage.Size.Width, arrowImage.Size.Height), 0.5f);
                }
                optionsButton.Image = bmp;
            }
            else
            {
                optionsButton.Image = arrowImage;
            }

            // A pinned header shows the dockunpin image and an unpinned one the dockpin image.
            if (!pinned)
            {
                if (hoverPinned)
                {
                    var bmp = new Bitmap(unpinnedImage.Size.Width, unpinnedImage.Size.Height);
                    using (var g = Graphics.FromImage(bmp))
                    {
                        Drawing.DrawAlpha(g, unpinnedImage, new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height),
                                    new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height), 0.5f);
                    }
                    pinButton.Image = bmp;
                }
                else
                {
                    pinButton.Image = unpinnedImage;
                }
            }
            else
            {
                if (hoverPinned)
                {
                    var bmp = new Bitmap(pinnedImage.Size.Width, pinnedImage.Size.Height);
                    using (var g = Graphics.FromImage(bmp))
                    {
                        Drawing.DrawAlpha(g, pinnedImage, new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height),
                                    new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height), 0.5f);
                    }
                    pinButton.Image = bmp;
                }
                else
                {
                    pinButton.Image = pinnedImage;
                }
            }

            if (!locked)
            {
                if (hoverLocked)
                {
                    var bmp = new Bitmap(unlockedImage.Size.Width, unlockedImage.Size.Height);
                    using (var g = Graphics.FromImage(bmp))
                    {
                        Drawing.DrawAlpha(g, unlockedImage, new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height),
                                    new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height), 0.5f);
                    }
                    lockButton.Image = bmp;
                }
                else
                {
                    lockButton.Image = unlockedImage;
                }
            }
            else
            {
                if (hoverLocked)
                {
                    var bmp = new Bitmap(lockedImage.Size.Width, lockedImage.Size.Height);
                    using (var g = Graphics.FromImage(bmp))
                    {
                        Drawing.DrawAlpha(g, lockedImage, new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height),
                                    new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height), 0.5f);
                    }
                    lockButton.Image = bmp;
                }
                else
                {
                    lockButton.Image = lockedImage;
                }
            }

            if (hoverClose)
            {
                var bmp = new Bitmap(closeImage.Size.Width, closeImage.Size.Height);
                using (var g = Graphics.FromImage(bmp))
                {
                    Drawing.DrawAlpha(g, closeImage, new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height),
                                new Rectangle(0, 0, bmp.Size.Width, bmp.Size.Height), 0.5f);
                }
                closeButton.Image = bmp;
            }
            else
            {
                closeButton.Image = closeImage;
            }

            // Disposes the replaced images and every scaled source not placed on a button, such as
            // the locked icon while unlocked.
            DisposeUnused(oldImages);
            DisposeUnused(closeImage, lockedImage, unlockedImage, pinnedImage, unpinnedImage, arrowImage);
        }

        /// <summary>
        /// ReplaceColor can hand back the same bitmap; the input is disposed only when a new one
        /// came back.
        /// </summary>
        private static Bitmap ToWhite(Bitmap image)
        {
            var recolored = Drawing.ReplaceColor(image, Color.FromArgb(0, 0, 0), Color.White);
            if (!ReferenceEquals(recolored, image))
                image.Dispose();
            return recolored;
        }

        /// <summary>
        /// Compares by reference, disposing each non-null image that none of the four buttons
        /// currently shows.
        /// </summary>
        private void DisposeUnused(params Image[] images)
        {
            foreach (var image in images)
            {
                if (image != null && image != optionsButton.Image && image != pinButton.Image &&
                    image != lockButton.Image && image != closeButton.Image)
                    image.Dispose();
            }
        }

        /// <summary>
        /// Gives screen readers names that match the tooltips, including the Lock or Unlock action
        /// word.
        /// </summary>
        void SetText()
        {
            optionsButton.AccessibleName = Language.Options;
            pinButton.AccessibleName = Language.Autohide;
            lockButton.AccessibleName = locked ? "Unlock" : "Lock";
            closeButton.AccessibleName = Language.Close;
        }
    }
}
