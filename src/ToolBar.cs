/*
 * A WinForms ToolStrip subclass that builds a fixed toolbar of image buttons, separators, a search
 * combo box, a search-engine split button and two status labels. Most of their handlers live on
 * the MainForm passed to the constructor. The constructor only sets appearance and hooks ItemAdded
 * and mouse enter/leave. InitToolBar must run before the Tsb properties hold items. During a drag,
 * OnDragOver records the hovered item in moveAfter and a marker rectangle in
 * lastInsertionMarkRect, and OnPaint draws a marker from that rectangle until a drag leave or drop
 * clears it. Mouse enter/leave swaps the strip's right-click menu, and adding or removing an item
 * outside the editor saves the item order through Options.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI;

namespace ZensaLix
{
    /// <summary>
    /// Custom toolbar.
    /// </summary>
    public sealed class ToolBar : ToolStrip
    {
        /// <summary>
        /// Owner form, set once in the constructor. Nearly every item created in InitToolBar
        /// forwards clicks and mouse up/down to methods on it, and Toggle reads its selected
        /// window.
        /// </summary>
        private readonly MainForm mainForm;
        /// <summary>
        /// Each tsbN slot stays null until InitToolBar fills it, unless something assigns it
        /// through its property first. The slots are not all buttons: tsb5, tsb9, tsb17 and tsb20
        /// are separators, tsb18 is a combo box, tsb19 is a split button, and tsb21 and tsb22 are
        /// labels.
        /// </summary>
        private ToolStripButton tsb1 = null;
        public ToolStripButton Tsb1
        {
            get { return tsb1; }
            set { tsb1 = value; }
        }
        private ToolStripButton tsb2 = null;
        public ToolStripButton Tsb2
        {
            get { return tsb2; }
            set { tsb2 = value; }
        }
        private ToolStripButton tsb3 = null;
        public ToolStripButton Tsb3
        {
            get { return tsb3; }
            set { tsb3 = value; }
        }
        private ToolStripButton tsb4 = null;
        public ToolStripButton Tsb4
        {
            get { return tsb4; }
            set { tsb4 = value; }
        }
        private ToolStripSeparator tsb5 = null;
        public ToolStripSeparator Tsb5
        {
            get { return tsb5; }
            set { tsb5 = value; }
        }
        private ToolStripButton tsb6 = null;
        public ToolStripButton Tsb6
        {
            get { return tsb6; }
            set { tsb6 = value; }
        }
        private ToolStripButton tsb7 = null;
        public ToolStripButton Tsb7
        {
            get { return tsb7; }
            set { tsb7 = value; }
        }
        private ToolStripButton tsb8 = null;
        public ToolStripButton Tsb8
        {
            get { return tsb8; }
            set { tsb8 = value; }
        }
        private ToolStripSeparator tsb9 = null;
        public ToolStripSeparator Tsb9
        {
            get { return tsb9; }
            set { tsb9 = value; }
        }
        private ToolStripButton tsb10 = null;
        public ToolStripButton Tsb10
        {
            get { return tsb10; }
            set { tsb10 = value; }
        }
        private ToolStripButton tsb11 = null;
        public ToolStripButton Tsb11
        {
            get { return tsb11; }
            set { tsb11 = value; }
        }
        private ToolStripButton tsb12 = null;
        public ToolStripButton Tsb12
        {
            get { return tsb12; }
            set { tsb12 = value; }
        }
        private ToolStripButton tsb13 = null;
        public ToolStripButton Tsb13
        {
            get { return tsb13; }
            set { tsb13 = value; }
        }
        private ToolStripButton tsb14 = null;
        public ToolStripButton Tsb14
        {
            get { return tsb14; }
            set { tsb14 = value; }
        }
        private ToolStripButton tsb15 = null;
        public ToolStripButton Tsb15
        {
            get { return tsb15; }
            set { tsb15 = value; }
        }
        private ToolStripButton tsb16 = null;
        public ToolStripButton Tsb16
        {
            get { return tsb16; }
            set { tsb16 = value; }
        }
        private ToolStripSeparator tsb17 = null;
        public ToolStripSeparator Tsb17
        {
            get { return tsb17; }
            set { tsb17 = value; }
        }
        private ToolStripComboBox tsb18 = null;
        public ToolStripComboBox Tsb18
        {
            get { return tsb18; }
            set { tsb18 = value; }
        }
        private ToolStripSplitButton tsb19 = null;
        public ToolStripSplitButton Tsb19
        {
            get { return tsb19; }
            set { tsb19 = value; }
        }
        private ToolStripSeparator tsb20 = null;
        public ToolStripSeparator Tsb20
        {
            get { return tsb20; }
            set { tsb20 = value; }
        }
        private ToolStripLabel tsb21 = null;
        public ToolStripLabel Tsb21
        {
            get { return tsb21; }
            set { tsb21 = value; }
        }
        private ToolStripLabel tsb22 = null;
        public ToolStripLabel Tsb22
        {
            get { return tsb22; }
            set { tsb22 = value; }
        }
        /// <summary>
        /// The four drop-down entries of tsb19. Lowercasing their Text in ChangeSearchEngine gives
        /// the same strings the search switch statements match.
        /// </summary>
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem toolStripMenuItem3;
        private ToolStripMenuItem toolStripMenuItem4;
        private ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Rectangle.Empty means no insertion marker. OnPaint draws only when this holds a real
        /// rectangle, and drag leave and drop reset it to Empty.
        /// </summary>
        private Rectangle lastInsertionMarkRect;
        /// <summary>
        /// Item the pointer was over on the previous DragOver. Comparing against it tells a first
        /// entry onto an item apart from continued movement over the same item.
        /// </summary>
        private ToolStripItem lastSeen = null;
        /// <summary>
        /// Set to the hovered item when the pointer enters it. Set to null when the pointer is on
        /// the far half of the last item in Items, which marks a position past the end.
        /// </summary>
        private ToolStripItem moveAfter = null;

        /// <summary>
        /// Exposes the drag position worked out in OnDragOver. Nothing in this class reads it back.
        /// </summary>
        public ToolStripItem MoveAfter
        {
            get { return moveAfter; }
            set { moveAfter = value; }
        }
        /// <summary>
        /// Instantiate ToolBar
        /// </summary>
        /// <param name="mainForm">Reference to MainForm</param>
        public ToolBar(MainForm mainForm)
        {
            // Stored first because InitToolBar and the context-menu handlers reach the main form
            // through this field.
            this.mainForm = mainForm;

            // Drag events such as DragOver and DragDrop are raised on a control only when
            // AllowDrop is true, so the insertion-marker logic depends on this.
            AllowDrop = true;
            BackColor = SystemColors.Control;
            BackgroundImageLayout = ImageLayout.None;
            CanOverflow = false;
            Location = new Point(0, 0);
            Name = "ToolBar";
            RenderMode = ToolStripRenderMode.System;
            Size = new Size(290, 25);
            Stretch = true;
            TabIndex = 2;
            Text = "AdiIRCToolBar";
            // The toolbar starts hidden. Toggle is the method here that shows it and also handles
            // the message window's scrolling.
            Visible = false;
            // ItemAdded also fires for the items added by InitToolBar. ToolStrip2ItemAdded decides
            // from the editor and first-load state whether to save the order.
            ItemAdded += ToolStrip2ItemAdded;
            MouseEnter += ToolStrip2MouseEnter;
            MouseLeave += ToolStrip2MouseLeave;
        }
        /// <summary>
        /// Initialize ToolBar
        /// </summary>
        public void InitToolBar()
        {
            // Every slot gets a new instance here, replacing whatever the Tsb properties held
            // before. All objects are created up front so later wiring, such as the drop-down list
            // of tsb19, can reference them.
            tsb1 = new ToolStripButton();
            tsb2 = new ToolStripButton();
            tsb3 = new ToolStripButton();
            tsb4 = new ToolStripButton();
            tsb5 = new ToolStripSeparator();
            tsb6 = new ToolStripButton();
            tsb7 = new ToolStripButton();
            tsb8 = new ToolStripButton();
            tsb9 = new ToolStripSeparator();
            tsb10 = new ToolStripButton();
            tsb11 = new ToolStripButton();
            tsb12 = new ToolStripButton();
            tsb13 = new ToolStripButton();
            tsb14 = new ToolStripButton();
            tsb15 = new ToolStripButton();
            tsb16 = new ToolStripButton();
            tsb17 = new ToolStripSeparator();
            tsb18 = new ToolStripComboBox();
            tsb19 = new ToolStripSplitButton();
            tsb20 = new ToolStripSeparator();
            tsb21 = new ToolStripLabel();
            tsb22 = new ToolStripLabel();
            toolStripMenuItem1 = new ToolStripMenuItem();
            toolStripMenuItem2 = new ToolStripMenuItem();
            toolStripMenuItem3 = new ToolStripMenuItem();
            toolStripMenuItem4 = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();

            // Image-only scaling keeps the engine icons at their resource size. tsb19 copies the
            // chosen entry's image onto itself when the engine changes.
            toolStripMenuItem1.Image = Properties.Resources.google;
            toolStripMenuItem1.ImageScaling = ToolStripItemImageScaling.None;
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(130, 22);
            toolStripMenuItem1.Text = "Google";
            toolStripMenuItem2.Image = Properties.Resources.yahoo;
            toolStripMenuItem2.ImageScaling = ToolStripItemImageScaling.None;
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new Size(130, 22);
            toolStripMenuItem2.Text = "Yahoo";
            toolStripMenuItem3.Image = Properties.Resources.msn;
            toolStripMenuItem3.ImageScaling = ToolStripItemImageScaling.None;
            toolStripMenuItem3.Name = "toolStripMenuItem3";
            toolStripMenuItem3.Size = new Size(130, 22);
            toolStripMenuItem3.Text = "MSN";
            toolStripMenuItem4.Image = Properties.Resources.wikipedia;
            toolStripMenuItem4.ImageScaling = ToolStripItemImageScaling.None;
            toolStripMenuItem4.Name = "toolStripMenuItem4";
            toolStripMenuItem4.Size = new Size(130, 22);
            toolStripMenuItem4.Text = "Wikipedia";
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(6, 25);
            // This separator gets the same enter/leave and main-form mouse handlers as the items
            // on the strip, so it would take part in the right-click menu logic too.
            toolStripSeparator1.MouseEnter += ToolStrip2MouseEnter;
            // ReSharper disable once RedundantDelegateCreation
            toolStripSeparator1.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            toolStripSeparator1.MouseLeave += ToolStrip2MouseLeave;
            toolStripSeparator1.MouseDown += mainForm.ToolstripItemMouseDown;
            // Each image button follows one pattern: a 23 by 22 image-only button, magenta as the
            // transparent colour, a localized tooltip, and mouse up/down sent to the main form.
            // Enter/leave swaps the context menu, and Click triggers the button's action.
            tsb1.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb1.Image = Properties.Resources.disconnect;
            tsb1.ImageScaling = ToolStripItemImageScaling.None;
            tsb1.ImageTransparentColor = Color.Magenta;
            tsb1.Name = "tsb1";
            tsb1.Size = new Size(23, 22);
            // With DisplayStyle set to Image this Text is not drawn. Name is what the Remove menu
            // entry and the saved order use to identify the item.
            tsb1.Text = "toolStripButton7";
            tsb1.ToolTipText = Language.Disconnect;
            // ReSharper disable once RedundantDelegateCreation
            tsb1.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb1.MouseLeave += ToolStrip2MouseLeave;
            tsb1.MouseEnter += ToolStrip2MouseEnter;
            // The connection button's click goes straight to the main form's ConnectionIcon
            // handler with the original sender and event args.
            tsb1.Click += mainForm.ConnectionIcon;
            tsb2.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb2.Image = Properties.Resources.serverlist;
            tsb2.ImageTransparentColor = Color.Magenta;
            tsb2.Name = "tsb2";
            tsb2.Size = new Size(23, 22);
            tsb2.Text = "toolStripButton9";
            tsb2.ToolTipText = Language.ServerList;
            // ReSharper disable once RedundantDelegateCreation
            tsb2.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb2.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb2.MouseLeave += ToolStrip2MouseLeave;
            tsb2.MouseEnter += ToolStrip2MouseEnter;
            tsb2.Click += mainForm.OpenServerList;
            tsb3.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb3.Image = Properties.Resources.options;
            tsb3.ImageTransparentColor = Color.Magenta;
            tsb3.Name = "tsb3";
            tsb3.Size = new Size(23, 22);
            tsb3.Text = "toolStripButton10";
            tsb3.ToolTipText = Language.Options;
            // ReSharper disable once RedundantDelegateCreation
            tsb3.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb3.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb3.MouseLeave += ToolStrip2MouseLeave;
            tsb3.MouseEnter += ToolStrip2MouseEnter;
            tsb3.Click += mainForm.OpenOptions;
            tsb4.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb4.Image = Properties.Resources.dcc;
            tsb4.ImageTransparentColor = Color.Magenta;
            tsb4.Name = "tsb4";
            tsb4.Size = new Size(23, 22);
            tsb4.Text = "toolStripButton11";
            tsb4.ToolTipText = "DCC";
            // ReSharper disable once RedundantDelegateCreation
            tsb4.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb4.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb4.MouseLeave += ToolStrip2MouseLeave;
            tsb4.MouseEnter += ToolStrip2MouseEnter;
            tsb4.Click += mainForm.OpenDcc;
            // Separators get the enter/leave and main-form mouse handlers like buttons do.
            // Right-clicking one therefore offers Remove with its Name, the same as for a button.
            tsb5.Name = "tsb5";
            tsb5.Size = new Size(6, 25);
            tsb5.MouseEnter += ToolStrip2MouseEnter;
            // ReSharper disable once RedundantDelegateCreation
            tsb5.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb5.MouseLeave += ToolStrip2MouseLeave;
            tsb5.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb6.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb6.Image = Properties.Resources.windows_cascade;
            tsb6.ImageTransparentColor = Color.Magenta;
            tsb6.Name = "tsb6";
            tsb6.Size = new Size(23, 22);
            tsb6.Text = "toolStripButton12";
            tsb6.ToolTipText = Language.CascadeWindows;
            // ReSharper disable once RedundantDelegateCreation
            tsb6.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb6.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb6.MouseLeave += ToolStrip2MouseLeave;
            tsb6.MouseEnter += ToolStrip2MouseEnter;
            // The window-layout buttons discard the click arguments and call LayoutMdi on the main
            // form, which arranges its MDI child windows in cascade or tiled order.
            tsb6.Click += (b, c) => mainForm.LayoutMdi(MdiLayout.Cascade);
            tsb7.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb7.Image = Properties.Resources.windows_tile_hori;
            tsb7.ImageTransparentColor = Color.Magenta;
            tsb7.Name = "tsb7";
            tsb7.Size = new Size(23, 22);
            tsb7.Text = "toolStripButton13";
            tsb7.ToolTipText = Language.TileWindowsHorizontal;
            // ReSharper disable once RedundantDelegateCreation
            tsb7.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb7.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb7.MouseLeave += ToolStrip2MouseLeave;
            tsb7.MouseEnter += ToolStrip2MouseEnter;
            tsb7.Click += (b, c) => mainForm.LayoutMdi(MdiLayout.TileHorizontal);
            tsb8.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb8.Image = Properties.Resources.windows_tile_vert;
            tsb8.ImageTransparentColor = Color.Magenta;
            tsb8.Name = "tsb8";
            tsb8.Size = new Size(23, 22);
            tsb8.Text = "toolStripButton14";
            tsb8.ToolTipText = Language.TileWindowsVertical;
            // ReSharper disable once RedundantDelegateCreation
            tsb8.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb8.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb8.MouseLeave += ToolStrip2MouseLeave;
            tsb8.MouseEnter += ToolStrip2MouseEnter;
            tsb8.Click += (b, c) => mainForm.LayoutMdi(MdiLayout.TileVertical);
            tsb9.Name = "tsb9";
            tsb9.Size = new Size(6, 25);
            tsb9.MouseEnter += ToolStrip2MouseEnter;
            tsb9.MouseUp += mainForm.ToolstripItemMouseUp;
            tsb9.MouseLeave += ToolStrip2MouseLeave;
            tsb9.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb10.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb10.Image = Properties.Resources.winamp_icon;
            tsb10.ImageScaling = ToolStripItemImageScaling.None;
            tsb10.ImageTransparentColor = Color.Magenta;
            tsb10.Name = "tsb10";
            tsb10.Size = new Size(23, 22);
            // This button has no ToolTipText. With the default AutoToolTip of a ToolStripButton,
            // the localized Text is shown as its tooltip instead.
            tsb10.Text = Language.StartMediaPlayer;
            // ReSharper disable once RedundantDelegateCreation
            tsb10.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb10.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb10.MouseLeave += ToolStrip2MouseLeave;
            tsb10.MouseEnter += ToolStrip2MouseEnter;
            tsb10.Click += (b, c) =>
            {
                // The process is started only when a file exists at the configured path. With an
                // empty or stale path the click does nothing and raises no error.
                if (System.IO.File.Exists(Options.WinampPath)) System.Diagnostics.Process.Start(Options.WinampPath);
            };
            tsb11.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb11.Image = Properties.Resources.winamp_prev;
            tsb11.ImageScaling = ToolStripItemImageScaling.None;
            tsb11.ImageTransparentColor = Color.Magenta;
            tsb11.Name = "tsb11";
            tsb11.Size = new Size(23, 22);
            tsb11.Text = "toolStripButton1";
            tsb11.ToolTipText = Language.PlayPreviousSong;
            // ReSharper disable once RedundantDelegateCreation
            tsb11.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb11.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb11.MouseLeave += ToolStrip2MouseLeave;
            tsb11.MouseEnter += ToolStrip2MouseEnter;
            // The playback buttons each send a fixed slash command through
            // OutputControl.ParseOutput with an empty string as the second argument.
            tsb11.Click += (b, c) => mainForm.OutputControl.ParseOutput("/wprev", string.Empty);
            tsb12.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb12.Image = Properties.Resources.winamp_play;
            tsb12.ImageScaling = ToolStripItemImageScaling.None;
            tsb12.ImageTransparentColor = Color.Magenta;
            tsb12.Name = "tsb12";
            tsb12.Size = new Size(23, 22);
            tsb12.Text = "toolStripButton2";
            tsb12.ToolTipText = Language.Play;
            // ReSharper disable once RedundantDelegateCreation
            tsb12.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb12.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb12.MouseLeave += ToolStrip2MouseLeave;
            tsb12.MouseEnter += ToolStrip2MouseEnter;
            tsb12.Click += (b, c) => mainForm.OutputControl.ParseOutput("/wplay", string.Empty);
            tsb13.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb13.Image = Properties.Resources.winamp_pause;
            tsb13.ImageScaling = ToolStripItemImageScaling.None;
            tsb13.ImageTransparentColor = Color.Magenta;
            tsb13.Name = "tsb13";
            tsb13.Size = new Size(23, 22);
            tsb13.Text = "toolStripButton3";
            tsb13.ToolTipText = Language.Pause;
            // ReSharper disable once RedundantDelegateCreation
            tsb13.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb13.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb13.MouseLeave += ToolStrip2MouseLeave;
            tsb13.MouseEnter += ToolStrip2MouseEnter;
            tsb13.Click += (b, c) => mainForm.OutputControl.ParseOutput("/wpause", string.Empty);
            tsb14.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb14.Image = Properties.Resources.winamp_stop;
            tsb14.ImageScaling = ToolStripItemImageScaling.None;
            tsb14.ImageTransparentColor = Color.Magenta;
            tsb14.Name = "tsb14";
            tsb14.Size = new Size(23, 22);
            tsb14.Text = "toolStripButton4";
            tsb14.ToolTipText = Language.Stop;
            // ReSharper disable once RedundantDelegateCreation
            tsb14.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb14.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb14.MouseLeave += ToolStrip2MouseLeave;
            tsb14.MouseEnter += ToolStrip2MouseEnter;
            tsb14.Click += (b, c) => mainForm.OutputControl.ParseOutput("/wstop", string.Empty);
            tsb15.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb15.Image = Properties.Resources.winamp_next;
            tsb15.ImageScaling = ToolStripItemImageScaling.None;
            tsb15.ImageTransparentColor = Color.Magenta;
            tsb15.Name = "tsb15";
            tsb15.Size = new Size(23, 22);
            tsb15.Text = "toolStripButton5";
            tsb15.ToolTipText = Language.PlayNextSong;
            // ReSharper disable once RedundantDelegateCreation
            tsb15.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb15.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb15.MouseLeave += ToolStrip2MouseLeave;
            tsb15.MouseEnter += ToolStrip2MouseEnter;
            tsb15.Click += (b, c) => mainForm.OutputControl.ParseOutput("/wnext", string.Empty);
            tsb16.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb16.Image = Properties.Resources.winamp_np;
            tsb16.ImageScaling = ToolStripItemImageScaling.None;
            tsb16.ImageTransparentColor = Color.Magenta;
            tsb16.Name = "tsb16";
            tsb16.Size = new Size(23, 22);
            tsb16.Text = "toolStripButton6";
            tsb16.ToolTipText = Language.ShowCurrentSong;
            // ReSharper disable once RedundantDelegateCreation
            tsb16.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb16.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb16.MouseLeave += ToolStrip2MouseLeave;
            tsb16.MouseEnter += ToolStrip2MouseEnter;
            // Unlike the other playback buttons, this command is passed the main form's currently
            // selected window as its second argument instead of an empty string.
            tsb16.Click += (b, c) => mainForm.OutputControl.ParseOutput("/np", mainForm.WindowControl.SelectedWindow);
            tsb17.Name = "tsb17";
            tsb17.Size = new Size(6, 25);
            tsb17.MouseEnter += ToolStrip2MouseEnter;
            // ReSharper disable once RedundantDelegateCreation
            tsb17.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb17.MouseLeave += ToolStrip2MouseLeave;
            tsb17.MouseDown += mainForm.ToolstripItemMouseDown;
            // Right-aligned items are laid out from the strip's right edge. This keeps the search
            // box, the engine button and separator tsb20 grouped at that end, apart from the
            // left-aligned buttons.
            tsb18.Alignment = ToolStripItemAlignment.Right;
            tsb18.MergeAction = MergeAction.Insert;
            tsb18.Name = "tsb18";
            tsb18.Size = new Size(121, 21);
            tsb18.Visible = true;
            tsb18.MouseLeave += ToolStrip2MouseLeave;
            // ReSharper disable once RedundantDelegateCreation
            tsb18.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb18.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb18.MouseEnter += ToolStrip2MouseEnter;
            // ToolStrip2MouseEnter checks this Tag to add the history toggle to the combo box's
            // right-click menu. No other item on the toolbar gets this tag.
            tsb18.Tag = "search";
            // Pressing Return in the combo box runs the same search as clicking the split button's
            // main part.
            tsb18.KeyDown += Tsb18KeyDown;
            tsb19.Alignment = ToolStripItemAlignment.Right;
            tsb19.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb19.DropDownItems.AddRange(new ToolStripItem[] { toolStripMenuItem1, toolStripMenuItem2, toolStripMenuItem3, toolStripMenuItem4 });
            tsb19.Image = Properties.Resources.google;
            tsb19.ImageScaling = ToolStripItemImageScaling.None;
            tsb19.ImageTransparentColor = Color.Magenta;
            tsb19.Name = "tsb19";
            tsb19.Size = new Size(32, 22);
            tsb19.Text = "toolStripSplitButton1";
            tsb19.ToolTipText = Language.ChooseSearchEngine;
            tsb19.Visible = true;
            // ReSharper disable once RedundantDelegateCreation
            tsb19.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb19.MouseLeave += ToolStrip2MouseLeave;
            // A click on the button part runs a search with the current engine. Picking a
            // drop-down entry goes to ChangeSearchEngine instead, which only changes the engine
            // and its icon.
            tsb19.Click += ToolStripSplitButton1Click;
            tsb19.MouseEnter += ToolStrip2MouseEnter;
            tsb19.DropDownItemClicked += ChangeSearchEngine;
            tsb19.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb20.Alignment = ToolStripItemAlignment.Right;
            tsb20.Name = "tsb20";
            tsb20.Size = new Size(6, 25);
            tsb20.MouseEnter += ToolStrip2MouseEnter;
            tsb20.MouseLeave += ToolStrip2MouseLeave;
            tsb21.Name = "tsb21";
            tsb21.MouseEnter += ToolStrip2MouseEnter;
            // ReSharper disable once RedundantDelegateCreation
            tsb21.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb21.MouseLeave += ToolStrip2MouseLeave;
            tsb21.MouseDown += mainForm.ToolstripItemMouseDown;
            // Both labels start at a zero reading. Nothing in this class changes their text after
            // this.
            tsb21.Text = @"Mem: 0%";
            tsb22.Name = "tsb22";
            tsb22.MouseEnter += ToolStrip2MouseEnter;
            // ReSharper disable once RedundantDelegateCreation
            tsb22.MouseUp += new MouseEventHandler(mainForm.ToolstripItemMouseUp);
            tsb22.MouseLeave += ToolStrip2MouseLeave;
            tsb22.MouseDown += mainForm.ToolstripItemMouseDown;
            tsb22.Text = @"Cpu: 0%";

            // These 18 items are the only ones placed on the strip here; tsb18, tsb19, tsb21 and
            // tsb22 are built and wired but not added. ItemAdded fires for what is added, and each
            // time ToolStrip2ItemAdded runs it rebuilds the saved order unless the editor is open
            // or Options.FirstLoad is set.
            Items.AddRange(new ToolStripItem[] { tsb1, tsb2, tsb3, tsb4, tsb5, tsb6, tsb7, tsb8, tsb9, tsb10, tsb11, tsb12, tsb13, tsb14, tsb15, tsb16, tsb17, tsb20 });
            // Two entries on the main form are hidden alongside the media buttons below.
            mainForm.ToolStripSeparator9.Visible = false;
            mainForm.ToolStripMenuItem17.Visible = false;
            // The media-player buttons tsb10 to tsb15 stay in Items while hidden, so they still
            // appear in any order string built from Items. tsb16 is left visible.
            tsb10.Visible = false;
            tsb12.Visible = false;
            tsb13.Visible = false;
            tsb11.Visible = false;
            tsb14.Visible = false;
            tsb15.Visible = false;
            tsb11.Visible = false;
        }
        /// <summary>
        /// Toggle the visibility of the toolbar. Safely re-initialize the resize of the message window.
        /// </summary>
        /// <param name="vis">True/False to show toolbar</param>
        /// <returns>True/False toolbar is visible</returns>
        public bool Toggle(bool vis)
        {
            // dont want to do any of this unless the toolbar visibility will actually change
            if (vis != Visible && mainForm.WindowControl.Windows.ContainsKey(mainForm.WindowControl.SelectedWindow))
            {
                // Runs only when the requested visibility differs from the current one and the
                // selected window key is in the window table. The table entry is cast to
                // FormWindow so its message box can be re-scrolled after the resize.
                var f = (FormWindow)mainForm.WindowControl.Windows[mainForm.WindowControl.SelectedWindow];
                if (f != null)
                {
                    // The window keeps any timer it already has, and the 100 ms interval means the
                    // Tick check first runs about a tenth of a second after the visibility change.
                    if (f.ToggleTimer == null) f.ToggleTimer = new Timer();
                    f.ToggleTimer.Interval = 100;
                    var e = f.ToggleTimer;
                    e.Tick += (b, c) =>
                    {
                        // If the toolbar's visibility no longer matches what this call asked for,
                        // the handler returns without stopping the timer. It then checks again
                        // every 100 ms until the two match.
                        if (vis != Visible) return;
                        // The timer is cleared from the window by whichever Tick handler finishes
                        // first, so any later handler on the same timer finds null and stops here.
                        if (f.ToggleTimer == null) return;
                        f.ToggleTimer.Stop();
                        f.ToggleTimer.Enabled = false;
                        f.ToggleTimer = null;
                        // The message box is scrolled up and then to the bottom once the toolbar
                        // has taken or freed its space.
                        f.MessageBox.ScrollUp();
                        f.MessageBox.ScrollBottom();
                    };
                    f.ToggleTimer.Enabled = true;
                    f.ToggleTimer.Start();
                    // DoScroll is set false both before and after Visible changes. Nothing in this
                    // method sets it back to true.
                    f.MessageBox.DoScroll = false;
                    Visible = vis;
                    f.MessageBox.DoScroll = false;
                    return Visible;
                }
            }
            // Reached when visibility is unchanged, no selected window is in the table, or the
            // cast gives null. The toolbar is simply shown or hidden, with no scroll handling.
            Visible = vis;
            return Visible;
        }
        /// <summary>
        /// The thing to rule them all... This gets called for basically ANY mouse movement (and drag/drops). It adds a
        /// cute little arrow image that indicates where you are going to drop an item on the toolbar
        /// </summary>
        /// <param name="drgevent">Drag data</param>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            // DragEventArgs gives the pointer in screen coordinates, and GetItemAt needs client
            // coordinates, so the point is converted first.
            Point p = PointToClient(new Point(drgevent.X, drgevent.Y));
            // Over an empty part of the strip GetItemAt returns null. The marker and moveAfter
            // then keep their last values.
            var i = GetItemAt(p);
            if (i != null)
            {
                // On first entry onto an item, the marker covers that item's bounds, so it is
                // drawn at its leading edge, and moveAfter becomes the item. Refresh repaints at
                // once so OnPaint shows the marker.
                if (i != lastSeen)
                {
                    moveAfter = i;
                    lastSeen = i;
                    lastInsertionMarkRect = i.Bounds;
                    Refresh();
                }
                else
                {
                    // Continued movement over the same item refines the position only when that
                    // item is the last one in Items. For any other item the marker stays at its
                    // leading edge.
                    var checkedItem = Items[Items.Count - 1];
                    if (checkedItem != null && i == checkedItem)
                    {
                        // Top or Bottom docking is treated as a horizontal strip and measured
                        // along X. Every other dock value is measured along Y.
                        if (Dock == DockStyle.Top || Dock == DockStyle.Bottom)
                        {
                            // Integer percentage of the way across the item. For example, with X
                            // 100, width 23 and the pointer at 112, (12*100)/23 = 52, so the
                            // marker moves one width right, past the item, and moveAfter becomes
                            // null. At 110, (10*100)/23 = 43, so the marker stays on the item.
                            var percent = ((p.X - checkedItem.Bounds.X) * 100) / checkedItem.Width;
                            if (percent >= 50)
                            {
                                moveAfter = null;
                                lastInsertionMarkRect = new Rectangle(checkedItem.Bounds.X + checkedItem.Width, checkedItem.Bounds.Y, checkedItem.Bounds.Width, checkedItem.Bounds.Height);
                            }
                            else
                            {
                                moveAfter = i;
                                lastInsertionMarkRect = new Rectangle(checkedItem.Bounds.X, checkedItem.Bounds.Y, checkedItem.Bounds.Width, checkedItem.Bounds.Height);
                            }
                        }
                        else
                        {
                            // Same split along Y. For example, with Y 50, height 22 and the
                            // pointer at 62, (12*100)/22 = 54, which places the marker one height
                            // below the item and sets moveAfter to null.
                            var percent = ((p.Y - checkedItem.Bounds.Y) * 100) / checkedItem.Height;
                            if (percent >= 50)
                            {
                                moveAfter = null;
                                lastInsertionMarkRect = new Rectangle(checkedItem.Bounds.X, checkedItem.Bounds.Y + checkedItem.Height, checkedItem.Bounds.Width, checkedItem.Bounds.Height);
                            }
                            else
                            {
                                moveAfter = i;
                                lastInsertionMarkRect = new Rectangle(checkedItem.Bounds.X, checkedItem.Bounds.Y, checkedItem.Bounds.Width, checkedItem.Bounds.Height);
                            }
                        }
                        // Repaints on every DragOver while the pointer is over the last item, so
                        // the marker follows the pointer across the 50 percent line.
                        Refresh();
                    }
                }
            }
            // The base call raises the DragOver event, so subscribers outside this class still see
            // each move and can set the drop effect.
            base.OnDragOver(drgevent);
        }
        protected override void OnDragLeave(EventArgs e)
        {
            // Clearing the rectangle stops OnPaint from drawing the marker. No repaint is forced
            // here, so the marker goes away on the next paint.
            lastInsertionMarkRect = Rectangle.Empty;
            base.OnDragLeave(e);
        }
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            // Cleared before the base call raises DragDrop, so any repaint during drop handling
            // already draws no marker.
            lastInsertionMarkRect = Rectangle.Empty;
            base.OnDragDrop(drgevent);
        }
        /// <summary>
        /// Draw the cute little arrow believe it or not.
        /// </summary>
        /// <param name="e">Graphics to draw onto</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The base paint draws the items first, so the marker lines land on top of them.
            base.OnPaint(e);
            if (lastInsertionMarkRect == Rectangle.Empty) return;
            // For a vertical strip, the marker is a two-pixel horizontal bar two pixels below the
            // rectangle's top, with 6-pixel ticks at both ends. DrawLines joins the points in
            // order, so the diagonal between the two bar rows falls within those rows. Example:
            // with X 0, Y 40 and width 25, the bar is on rows 42 and 43 and the ticks run down
            // rows 40 to 45 at columns 0 and 24.
            if (Orientation != Orientation.Horizontal)
            {
                const int s2 = 6;
                var top = lastInsertionMarkRect.Y;
                var mid1 = top + 2;
                var p = new[]
                {
                    new Point(lastInsertionMarkRect.X, mid1),
                    new Point(lastInsertionMarkRect.Right - 1, mid1),
                    new Point(lastInsertionMarkRect.X, mid1 + 1),
                    new Point(lastInsertionMarkRect.Right - 1, mid1 + 1)
                };
                g.DrawLines(SystemPens.ControlText, p);
                var p2 = new[]
                {
                    new Point(lastInsertionMarkRect.X, top),
                    new Point(lastInsertionMarkRect.X, top + s2 - 1),
                    new Point(lastInsertionMarkRect.X + 1, top + 1),
                    new Point(lastInsertionMarkRect.X + 1, top + s2 - 2)
                };
                g.DrawLines(SystemPens.ControlText, p2);
                var p3 = new[]
                {
                    new Point(lastInsertionMarkRect.Right - 1, top),
                    new Point(lastInsertionMarkRect.Right - 1, top + s2 - 1),
                    new Point(lastInsertionMarkRect.Right - 2, top + 1),
                    new Point(lastInsertionMarkRect.Right - 2, top + s2 - 2)
                };
                g.DrawLines(SystemPens.ControlText, p3);
            }
            else
            {
                // For a horizontal strip, the marker is a two-pixel vertical bar at X+2 and X+3
                // over the full height, with 6-pixel caps at top and bottom. Example: with X 100,
                // Y 2 and height 22, the bar is at columns 102 and 103 from row 2 to 23, and the
                // caps span columns 100 to 105 on rows 2, 3, 22 and 23.
                const int s2 = 6;
                var left = lastInsertionMarkRect.X;
                var mid1 = left + 2;
                var p = new[]
                {
                    new Point(mid1, lastInsertionMarkRect.Y),
                    new Point(mid1, lastInsertionMarkRect.Bottom - 1),
                    new Point(mid1 + 1, lastInsertionMarkRect.Y),
                    new Point(mid1 + 1, lastInsertionMarkRect.Bottom - 1)
                };
                g.DrawLines(SystemPens.ControlText, p);
                var mid2 = lastInsertionMarkRect.X;
                var p2 = new[]
                {
                    new Point(mid2, lastInsertionMarkRect.Bottom - 1),
                    new Point(mid2 + s2 - 1, lastInsertionMarkRect.Bottom - 1),
                    new Point(mid2 + 1, lastInsertionMarkRect.Bottom - 2),
                    new Point(mid2 + s2 - 2, lastInsertionMarkRect.Bottom - 2)
                };
                g.DrawLines(SystemPens.ControlText, p2);
                var p3 = new[]
                {
                    new Point(mid2, lastInsertionMarkRect.Y),
                    new Point(mid2 + s2 - 1, lastInsertionMarkRect.Y),
                    new Point(mid2 + 1, lastInsertionMarkRect.Y + 1),
                    new Point(mid2 + s2 - 2, lastInsertionMarkRect.Y + 1)
                };
                g.DrawLines(SystemPens.ControlText, p3);
            }
        }
        private void ToolStrip2MouseEnter(object sender, EventArgs e)
        {
            // The sender is the toolbar itself, through the constructor's hook, or an item wired
            // in InitToolBar. An exact type match picks the toolbar case, which gets only the
            // Customize and Hide entries.
            if (sender.GetType() == GetType())
            {
                var cm = new ContextMenu();
                var mi = new MenuItem
                {
                    Name = "menuItem2",
                    Text = Language.Customize,
                    Tag = "EditToolBar",
                };
                // Both shared entries go to the main form's ParseMenuItem, which gets the Tag
                // strings EditToolBar and hidetoolbar to tell them apart.
                mi.Click += mainForm.ParseMenuItem;
                var mi2 = new MenuItem
                {
                    Name = "menuItem3",
                    Text = Language.HideToolBar,
                    Tag = "hidetoolbar",
                };
                mi2.Click += mainForm.ParseMenuItem;
                cm.MenuItems.AddRange(new[] { mi, mi2 });
                ContextMenu = cm;
            }
            else
            {
                // Over an item, the menu adds Remove first. Its Tag holds the item's Name, which
                // Toolstrip2RemoveItem later uses as the Items key.
                var tsi = (ToolStripItem)sender;
                var cm = new ContextMenu();
                var miRemove = new MenuItem
                {
                    Name = "menuItem1",
                    Text = Language.Remove,
                    Tag = tsi.Name
                };
                miRemove.Click += Toolstrip2RemoveItem;
                var mi = new MenuItem
                {
                    Name = "menuItem2",
                    Text = Language.Customize,
                    Tag = "EditToolBar"
                };
                mi.Click += mainForm.ParseMenuItem;
                var mi2 = new MenuItem
                {
                    Name = "menuItem3",
                    Text = Language.HideToolBar,
                    Tag = "hidetoolbar"
                };
                mi2.Click += mainForm.ParseMenuItem;
                // Items without a string Tag cast to null and skip this branch, so only the combo
                // box tagged search gets the history entry.
                if ((string)tsi.Tag == "search")
                {
                    var miHistory = new MenuItem
                    {
                        Name = "menuItem4",
                        Text = Language.EnableHistory,
                        Tag = tsi.Name
                    };
                    miHistory.Click += ToggleSearchHistory;
                    // The check mark reflects the option at the moment the pointer enters, because
                    // the menu is rebuilt on every enter.
                    miHistory.Checked = Options.ToolBarHistory;
                    cm.MenuItems.AddRange(new[] { miRemove, miHistory, mi, mi2 });
                }
                else cm.MenuItems.AddRange(new[] { miRemove, mi, mi2 });
                ContextMenu = cm;
            }
        }
        /// <summary>
        /// Leaving any item or the strip resets the menu to the two shared entries. As a result,
        /// Remove is offered only while the pointer is over an item.
        /// </summary>
        private void ToolStrip2MouseLeave(object sender, EventArgs e)
        {
            var cm = new ContextMenu();
            var mi = new MenuItem
            {
                Name = "menuItem2",
                Text = Language.Customize,
                Tag = "EditToolBar"
            };
            mi.Click += mainForm.ParseMenuItem;
            var mi2 = new MenuItem
            {
                Name = "menuItem3",
                Text = Language.HideToolBar,
                Tag = "hidetoolbar"
            };
            mi2.Click += mainForm.ParseMenuItem;
            cm.MenuItems.AddRange(new[] { mi, mi2 });
            ContextMenu = cm;
        }
        private void Toolstrip2RemoveItem(object sender, EventArgs e)
        {
            var mi = (MenuItem)sender;
            if (mi == null) return;
            // The item is removed only if one with that Name is still on the strip. The order is
            // saved afterwards even if nothing was removed.
            if (Items.ContainsKey(mi.Tag.ToString())) Items.RemoveByKey(mi.Tag.ToString());
            // Returns without saving while the main form's EditToolBar is set.
            if (mainForm.EditToolBar != null) return;
            // User removed an item when the toolbar editor was not up - set ordering
            var sb2 = new System.Text.StringBuilder();
            // Joins item Names in strip order with a broken-bar character and no trailing
            // separator. Three items tsb1, tsb2 and tsb5 give tsb1¦tsb2¦tsb5.
            for (var i = 0; i < Items.Count; i++)
            {
                sb2.Append(Items[i].Name);
                if (i < Items.Count - 1) sb2.Append('¦');
            }
            // The joined string is stored under the CONF_tbitems key through Options.ToggleOption,
            // with empty strings for the remaining two arguments.
            Options.ToggleOption("CONF_tbitems", sb2.ToString(), string.Empty, string.Empty);
        }
        private void ToolStrip2ItemAdded(object sender, ToolStripItemEventArgs e)
        {
            // Saving is also skipped while Options.FirstLoad is set, so items added during the
            // first load do not write an order string.
            if (mainForm.EditToolBar != null || Options.FirstLoad) return;
            // User added an item when the toolbar editor was not up - set ordering
            var sb2 = new System.Text.StringBuilder();
            // Builds the order string the same way as Toolstrip2RemoveItem, from every item
            // currently on the strip, not just the one added.
            for (var i = 0; i < Items.Count; i++)
            {
                sb2.Append(Items[i].Name);
                if (i < Items.Count - 1) sb2.Append('¦');
            }
            Options.ToggleOption("CONF_tbitems", sb2.ToString(), string.Empty, string.Empty);
        }
        private void ToggleSearchHistory(object sender, EventArgs e)
        {
            // Turning history off empties the combo box's drop-down list at once. Turning it back
            // on starts from an empty list.
            Options.ToolBarHistory = !Options.ToolBarHistory;
            if (!Options.ToolBarHistory) tsb18.Items.Clear();
        }
        private void ToolStripSplitButton1Click(object sender, EventArgs e)
        {
            // Surrounding whitespace is trimmed. A blank query returns before any link is opened,
            // and the history and box text are left as they are.
            var query = tsb18.Text.Trim();
            if (string.IsNullOrEmpty(query)) return;
            // The engine key comes from ChangeSearchEngine's lowercased entry text.
            // Uri.EscapeDataString encodes the query, so a b&c becomes a%20b%26c. A key matching
            // no case opens nothing but still runs the history update below.
            switch (Options.SearchEngine)
            {
                case "google":
                    Tools.OpenLink("http://www.google.com/search?q=" + Uri.EscapeDataString(query));
                    break;
                case "yahoo":
                    Tools.OpenLink("http://search.yahoo.com/search?p=" + Uri.EscapeDataString(query));
                    break;
                case "msn":
                    Tools.OpenLink("http://search.msn.com/results.aspx?q=" + Uri.EscapeDataString(query));
                    break;
                case "wikipedia":
                    Tools.OpenLink("http://en.wikipedia.org/wiki/Special:Search?search=" + Uri.EscapeDataString(query) + "&fulltext=fulltext");
                    break;
            }
            if (Options.ToolBarHistory)
            {
                // Moves a repeated query to the front instead of listing it twice. With history
                // [x, y], searching y gives [y, x]. Contains compares strings exactly, so case
                // differences count as new entries.
                if (tsb18.Items.Contains(query)) tsb18.Items.Remove(query);
                tsb18.Items.Insert(0, query);
            }
            else tsb18.Items.Clear();
            // The box is emptied after every non-blank search, ready for the next query.
            tsb18.Text = string.Empty;
        }
        private void ChangeSearchEngine(object sender, ToolStripItemClickedEventArgs e)
        {
            // The split button takes the picked entry's icon, so its face shows the active engine.
            tsb19.Image = e.ClickedItem.Image;
            // Lowercasing turns entry Text such as Google or MSN into google or msn, the keys the
            // search switches match.
            Options.SearchEngine = e.ClickedItem.Text.ToLower();
        }
        private void Tsb18KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key triggers a search. Other keys pass through to the combo box
            // unchanged.
            if (e.KeyCode != Keys.Return) return;
            // Same trimming and blank check as the split-button click, so Return on an empty box
            // does nothing.
            var query = tsb18.Text.Trim();
            if (string.IsNullOrEmpty(query)) return;
            switch (Options.SearchEngine)
            {
                case "google":
                    Tools.OpenLink("http://www.google.com/search?q=" + Uri.EscapeDataString(query));
                    break;
                case "yahoo":
                    Tools.OpenLink("http://search.yahoo.com/search?p=" + Uri.EscapeDataString(query));
                    break;
                case "msn":
                    Tools.OpenLink("http://search.msn.com/results.aspx?q=" + Uri.EscapeDataString(query));
                    break;
                case "wikipedia":
                    Tools.OpenLink("http://en.wikipedia.org/wiki/Special:Search?search=" + Uri.EscapeDataString(query) + "&fulltext=fulltext");
                    break;
            }
            // With history on, the query moves to the front of the drop-down list, replacing any
            // earlier copy. With history off the list is not touched here.
            if (Options.ToolBarHistory)
            {
                if (tsb18.Items.Contains(query)) tsb18.Items.Remove(query);
                tsb18.Items.Insert(0, query);
            }
            // The text is cleared after each non-blank search, whichever engine key is set.
            tsb18.Text = string.Empty;
        }
    }
}
