/*
 * Builds the main window's customizable button bar. It is a ToolStrip holding twenty-eight fixed
 * items: buttons, separators, a search combo box, a search-engine split button, text items and a
 * progress bar. Clicks are wired to main-form actions or to script aliases run against the
 * selected window. Static fields hold the font, dock side and visibility settings, kept as
 * separate normal and fullscreen pairs that the Meta properties choose between. The layout is
 * saved by SaveToolbar as item names joined with '¦', and LoadToolbar rebuilds it from those
 * strings. The context menu is rebuilt on every mouse press to suit the item under the cursor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Color = System.Drawing.Color;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Dialogs;
using ZensaLix.Utils;
using ZensaLix.Options;
using Shortcuts = ZensaLix.Options.Shortcuts;
using ZensaLix.Properties;
using static ZensaLix.Utils.Enums;
using StringUtils = ZensaLix.Utils.Strings;
using DrawingUtils = ZensaLix.Utils.Drawing;
using MenuUtils = ZensaLix.IRC.Scripting.Menus;
using NetworkUtils = ZensaLix.Options.Networks;

namespace ZensaLix.GUI.Controls
{
    internal sealed class Toolbar : ToolStrip
    {
        #region Variables

        /// <summary>
        /// Font settings shared by every Toolbar instance. SetFont overwrites them, and ChangeFont
        /// seeds the font dialog with their current values.
        /// </summary>
        internal static string ToolbarFont = "Microsoft Sans Serif";
        internal static int ToolbarFontSize = 8;
        internal static FontStyle ToolbarFontStyle = FontStyle.Regular;
        /// <summary>
        /// Normal and fullscreen dock sides, read through MetaToolbarDockStyle. The Position menu
        /// handlers write them and save them under the "DockTool" and "FullscreenToolbar" keys of
        /// the "Misc" section.
        /// </summary>
        internal static DockStyle ToolbarDockside = DockStyle.Top;
        internal static DockStyle FullscreenToolbarDockside = DockStyle.Top;
        /// <summary>
        /// Visibility flags for normal and fullscreen mode. ToggleToolbar writes whichever one
        /// matches the current mode. FullscreenShowToolbar defaults to false, so the bar starts
        /// hidden in fullscreen unless configuration sets it.
        /// </summary>
        internal static bool ShowToolbar = true;
        internal static bool FullscreenShowToolbar;

        /// <summary>
        /// Each item is created once in the constructor and never replaced, so LoadToolbar, drag
        /// and drop and Remove all move these same instances in and out of Items. Each item's Name
        /// ("tsb1" to "tsb28") is also the key written to the saved layout. tsb5, tsb9, tsb17 and
        /// tsb20 are separators, tsb18 is the search box, tsb19 picks the engine, and tsb24 is the
        /// progress bar.
        /// </summary>
        readonly ToolStripButton tsb1;
        readonly ToolStripButton tsb10;
        readonly ToolStripButton tsb11;
        readonly ToolStripButton tsb12;
        readonly ToolStripButton tsb13;
        readonly ToolStripButton tsb14;
        readonly ToolStripButton tsb15;
        readonly ToolStripButton tsb16;
        readonly ToolStripSeparator tsb17;
        readonly CustomToolStripComboBox tsb18;
        readonly ToolStripSplitButton tsb19;
        readonly ToolStripButton tsb2;
        readonly ToolStripSeparator tsb20;
        readonly ToolStripButton tsb21;
        readonly ToolStripButton tsb22;
        readonly ToolStripButton tsb3;
        readonly ToolStripButton tsb4;
        readonly ToolStripSeparator tsb5;
        readonly ToolStripButton tsb6;
        readonly ToolStripButton tsb7;
        readonly ToolStripButton tsb8;
        readonly ToolStripSeparator tsb9;
        readonly ToolStripButton tsb23;
        readonly CustomToolStripProgressBar tsb24;
        readonly ToolStripButton tsb25;
        readonly ToolStripButton tsb26;
        readonly ToolStripButton tsb27;
        readonly ToolStripButton tsb28;

        #endregion
        #region Public Functions

        /// <summary>
        /// Sets up the strip, wires every item, then calls SetDefaults, which fills Items with the
        /// default layout. Options.Options.MainForm must already exist, because several Click
        /// handlers are bound directly to its methods here.
        /// </summary>
        internal Toolbar()
        {
            AllowMerge = true;
            AllowDrop = true;
            BackColor = SystemColors.Control;
            BackgroundImageLayout = ImageLayout.Tile;
            CanOverflow = true;
            Location = new Point(0, 0);
            Name = "Toolbar";
            Size = new Size(290, 25);
            Stretch = true;
            TabIndex = 2;
            // The handler is attached before any item is added. This means the AddRange in
            // SetDefaults and later loads all raise ItemAdded, and ToolStrip2ItemAdded's guards
            // decide whether each add causes a save.
            ItemAdded += ToolStrip2ItemAdded;
            RenderMode = ToolStripRenderMode.System;
            // This renderer is assigned after RenderMode, so it replaces the system renderer
            // chosen on the line above. The context menu strip is a placeholder whose items
            // OnMouseDown clears and refills on every press.
            Renderer = new ToolStripRenderer();
            ContextMenuStrip = new CustomContextMenu();

            // After the user drags a bar, OnEndDrag recomputes the padding of the menubar, this
            // toolbar and the switchbar.
            EndDrag += OnEndDrag;

            // All items are constructed before any of them is configured, because later setup
            // lines add drop-down entries to tsb19 and hook handlers on every item.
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
            tsb18 = new CustomToolStripComboBox();
            tsb19 = new ToolStripSplitButton();
            tsb20 = new ToolStripSeparator();
            tsb21 = new ToolStripButton();
            tsb22 = new ToolStripButton();
            tsb23 = new ToolStripButton();
            tsb24 = new CustomToolStripProgressBar();
            tsb25 = new ToolStripButton();
            tsb26 = new ToolStripButton();
            tsb27 = new ToolStripButton();
            tsb28 = new ToolStripButton();

            // Drop-down entries for the engine button. ChangeSearchEngine stores the lowercased
            // Text of the clicked entry, so the lowercased resource texts are the values that must
            // match the "google", "yahoo", "bing", "wikipedia" and "duckduckgo" cases in
            // SetSearchBar and in both search handlers.
            CustomMenuItem customMenuItem2 = new CustomMenuItem
            {
                Image = Resources.google,
                ImageScaling = ToolStripItemImageScaling.None,
                Size = new Size(130, 22),
                Text = Resources.Google_
            };

            tsb19.DropDownItems.Add(customMenuItem2);

            // The same local variable is reused for each entry. Add has already stored the
            // previous instance in DropDownItems, so pointing the variable at a new object does
            // not disturb it.
            customMenuItem2 = new CustomMenuItem();
            customMenuItem2.Image = Resources.yahoo;
            customMenuItem2.ImageScaling = ToolStripItemImageScaling.None;
            customMenuItem2.Name = "customMenuItem2";
            customMenuItem2.Size = new Size(130, 22);
            customMenuItem2.Text = Resources.Yahoo_;

            tsb19.DropDownItems.Add(customMenuItem2);
            
            customMenuItem2 = new CustomMenuItem();
            customMenuItem2.Image = Resources.bing;
            customMenuItem2.ImageScaling = ToolStripItemImageScaling.None;
            customMenuItem2.Name = "customMenuItem3";
            customMenuItem2.Size = new Size(130, 22);
            customMenuItem2.Text = Resources.Bing_;

            tsb19.DropDownItems.Add(customMenuItem2);

            customMenuItem2 = new CustomMenuItem();
            customMenuItem2.Image = Resources.wikipedia;
            customMenuItem2.ImageScaling = ToolStripItemImageScaling.None;
            customMenuItem2.Name = "customMenuItem4";
            customMenuItem2.Size = new Size(130, 22);
            customMenuItem2.Text = Resources.Wikipedia_;

            tsb19.DropDownItems.Add(customMenuItem2);

            customMenuItem2 = new CustomMenuItem();
            customMenuItem2.Image = Resources.duckduckgo;
            customMenuItem2.ImageScaling = ToolStripItemImageScaling.None;
            customMenuItem2.Name = "customMenuItem3";
            customMenuItem2.Size = new Size(130, 22);
            customMenuItem2.Text = Resources.DuckDuckGo_;

            tsb19.DropDownItems.Add(customMenuItem2);

            // Every image button follows this pattern: image only, no automatic scaling
            // (SetDefaults supplies images already passed through ScaleIcon), magenta treated as
            // transparent, and MouseDown routed to ToolstripItemMouseDown so the button can be
            // dragged while the edit dialog is open.
            tsb1.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb1.ImageScaling = ToolStripItemImageScaling.None;
            tsb1.AutoSize = true;
            tsb1.ImageTransparentColor = Color.Magenta;
            tsb1.Name = "tsb1";
            tsb1.Size = new Size(23, 22);
            tsb1.MouseDown += ToolstripItemMouseDown;
            // tsb1, tsb26 and tsb27 all share ConnectionIcon. That handler chooses between opening
            // a server window, disconnecting and reconnecting based on the current state, not on
            // which button was clicked.
            tsb1.Click += ConnectionIcon;
            tsb26.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb26.ImageScaling = ToolStripItemImageScaling.None;
            tsb26.AutoSize = true;
            tsb26.ImageTransparentColor = Color.Magenta;
            tsb26.Name = "tsb26";
            tsb26.Size = new Size(23, 22);
            tsb26.MouseDown += ToolstripItemMouseDown;
            tsb26.Click += ConnectionIcon;
            // The alternate connection buttons start hidden here, and SetDefaults hides them
            // again.
            tsb26.Visible = false;
            tsb27.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb27.ImageScaling = ToolStripItemImageScaling.None;
            tsb27.AutoSize = true;
            tsb27.ImageTransparentColor = Color.Magenta;
            tsb27.Name = "tsb27";
            tsb27.Size = new Size(23, 22);
            tsb27.MouseDown += ToolstripItemMouseDown;
            tsb27.Click += ConnectionIcon;
            tsb27.Visible = false;
            tsb28.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb28.ImageScaling = ToolStripItemImageScaling.None;
            tsb28.AutoSize = true;
            tsb28.ImageTransparentColor = Color.Magenta;
            tsb28.Name = "tsb28";
            tsb28.Size = new Size(23, 22);
            tsb28.MouseDown += ToolstripItemMouseDown;
            // Scripts editor button. Like tsb2 and tsb3 below, its click goes straight to a
            // MainForm method and not through a local handler.
            tsb28.Click += Options.Options.MainForm.OpenScripts;
            tsb2.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb2.ImageScaling = ToolStripItemImageScaling.None;
            tsb2.AutoSize = true;
            tsb2.ImageTransparentColor = Color.Magenta;
            tsb2.Name = "tsb2";
            tsb2.Size = new Size(23, 22);
            tsb2.MouseDown += ToolstripItemMouseDown;
            tsb2.Click += Options.Options.MainForm.OpenServerList;
            tsb3.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb3.ImageScaling = ToolStripItemImageScaling.None;
            tsb3.AutoSize = true;
            tsb3.ImageTransparentColor = Color.Magenta;
            tsb3.Name = "tsb3";
            tsb3.Size = new Size(23, 22);
            tsb3.MouseDown += ToolstripItemMouseDown;
            tsb3.Click += Options.Options.MainForm.OpenOptions;
            tsb4.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb4.ImageScaling = ToolStripItemImageScaling.None;
            tsb4.AutoSize = true;
            tsb4.ImageTransparentColor = Color.Magenta;
            tsb4.Name = "tsb4";
            tsb4.Size = new Size(23, 22);
            tsb4.MouseDown += ToolstripItemMouseDown;
            tsb4.Click += OnTsb4OnClick;
            // Separators also get the MouseDown hook, so in edit mode they can be dragged like
            // buttons.
            tsb5.Name = "tsb5";
            tsb5.Size = new Size(6, 25);
            tsb5.MouseDown += ToolstripItemMouseDown;
            tsb6.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb6.ImageScaling = ToolStripItemImageScaling.None;
            tsb6.AutoSize = true;
            tsb6.ImageTransparentColor = Color.Magenta;
            tsb6.Name = "tsb6";
            tsb6.Size = new Size(23, 22);
            tsb6.MouseDown += ToolstripItemMouseDown;
            tsb6.Click += OnTsb6OnClick;
            tsb7.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb7.ImageScaling = ToolStripItemImageScaling.None;
            tsb7.AutoSize = true;
            tsb7.ImageTransparentColor = Color.Magenta;
            tsb7.Name = "tsb7";
            tsb7.Size = new Size(23, 22);
            tsb7.MouseDown += ToolstripItemMouseDown;
            tsb7.Click += OnTsb7OnClick;
            tsb8.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb8.ImageScaling = ToolStripItemImageScaling.None;
            tsb8.AutoSize = true;
            tsb8.ImageTransparentColor = Color.Magenta;
            tsb8.Name = "tsb8";
            tsb8.Size = new Size(23, 22);
            tsb8.MouseDown += ToolstripItemMouseDown;
            tsb8.Click += OnTsb8OnClick;
            tsb9.Name = "tsb9";
            tsb9.Size = new Size(6, 25);
            tsb9.MouseDown += ToolstripItemMouseDown;
            tsb10.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb10.ImageScaling = ToolStripItemImageScaling.None;
            tsb10.AutoSize = true;
            tsb10.ImageTransparentColor = Color.Magenta;
            tsb10.Name = "tsb10";
            tsb10.Size = new Size(23, 22);
            tsb10.MouseDown += ToolstripItemMouseDown;
            tsb10.Click += OnTsb10OnClick;
            // The media-player buttons tsb10 to tsb16 start hidden. SetMediaPlayerIcons later
            // shows only those that suit the configured player or edit mode.
            tsb10.Visible = false;
            tsb11.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb11.ImageScaling = ToolStripItemImageScaling.None;
            tsb11.AutoSize = true;
            tsb11.ImageTransparentColor = Color.Magenta;
            tsb11.Name = "tsb11";
            tsb11.Size = new Size(23, 22);
            tsb11.MouseDown += ToolstripItemMouseDown;
            tsb11.Click += OnTsb11OnClick;
            tsb11.Visible = false;
            tsb12.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb12.ImageScaling = ToolStripItemImageScaling.None;
            tsb12.AutoSize = true;
            tsb12.ImageTransparentColor = Color.Magenta;
            tsb12.Name = "tsb12";
            tsb12.Size = new Size(23, 22);
            tsb12.MouseDown += ToolstripItemMouseDown;
            tsb12.Click += OnTsb12OnClick;
            tsb12.Visible = false;
            tsb13.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb13.ImageScaling = ToolStripItemImageScaling.None;
            tsb13.AutoSize = true;
            tsb13.ImageTransparentColor = Color.Magenta;
            tsb13.Name = "tsb13";
            tsb13.Size = new Size(23, 22);
            tsb13.MouseDown += ToolstripItemMouseDown;
            tsb13.Click += OnTsb13OnClick;
            tsb13.Visible = false;
            tsb14.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb14.ImageScaling = ToolStripItemImageScaling.None;
            tsb14.AutoSize = true;
            tsb14.ImageTransparentColor = Color.Magenta;
            tsb14.Name = "tsb14";
            tsb14.Size = new Size(23, 22);
            tsb14.MouseDown += ToolstripItemMouseDown;
            tsb14.Click += OnTsb14OnClick;
            tsb14.Visible = false;
            tsb15.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb15.ImageScaling = ToolStripItemImageScaling.None;
            tsb15.AutoSize = true;
            tsb15.ImageTransparentColor = Color.Magenta;
            tsb15.Name = "tsb15";
            tsb15.Size = new Size(23, 22);
            tsb15.MouseDown += ToolstripItemMouseDown;
            tsb15.Click += OnTsb15OnClick;
            tsb15.Visible = false;
            tsb16.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb16.ImageScaling = ToolStripItemImageScaling.None;
            tsb16.AutoSize = true;
            tsb16.ImageTransparentColor = Color.Magenta;
            tsb16.Name = "tsb16";
            tsb16.Size = new Size(23, 22);
            tsb16.MouseDown += ToolstripItemMouseDown;
            tsb16.Click += OnTsb16OnClick;
            tsb16.Visible = false;
            tsb17.Name = "tsb17";
            tsb17.Size = new Size(6, 25);
            tsb17.MouseDown += ToolstripItemMouseDown;
            // The search box sits on the right. Its Tag of "search" is how OnMouseDown recognises
            // it and offers the history toggle. MergeAction.Insert controls where it lands if this
            // strip is merged into another. Pressing Enter is handled by Tsb18KeyDown.
            tsb18.Alignment = ToolStripItemAlignment.Right;
            tsb18.MergeAction = MergeAction.Insert;
            tsb18.Name = "tsb18";
            tsb18.Size = new Size(121, 21);
            tsb18.Visible = true;
            tsb18.MouseDown += ToolstripItemMouseDown;
            tsb18.Tag = @"search";
            tsb18.KeyDown += Tsb18KeyDown;

            // Clicking the button part runs the search with the box's text
            // (ToolStripSplitButton1Click). Picking a drop-down entry changes the engine
            // (ChangeSearchEngine).
            tsb19.Alignment = ToolStripItemAlignment.Right;
            tsb19.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb19.AutoSize = true;
            tsb19.ImageScaling = ToolStripItemImageScaling.None;
            tsb19.ImageTransparentColor = Color.Magenta;
            tsb19.Name = "tsb19";
            tsb19.Size = new Size(32, 22);
            tsb19.ToolTipText = Language.ChooseSearchEngine;
            tsb19.Visible = true;
            tsb19.Click += ToolStripSplitButton1Click;
            tsb19.DropDownItemClicked += ChangeSearchEngine;
            tsb19.MouseDown += ToolstripItemMouseDown;
            // The right-aligned separator. LoadToolbar forces it back to right alignment whatever
            // side it was saved under.
            tsb20.Alignment = ToolStripItemAlignment.Right;
            tsb20.Name = "tsb20";
            tsb20.Size = new Size(6, 25);
            tsb20.MouseDown += ToolstripItemMouseDown;
            // tsb21 and tsb22 are text-only items seeded from resources and left at default size
            // and display style. They are not part of the default layout in SetDefaults, so they
            // appear only through a saved layout or a drag from the edit dialog.
            tsb21.Name = "tsb21";
            tsb21.MouseDown += ToolstripItemMouseDown;
            tsb21.Text = Resources.Mem0;
            tsb22.Name = "tsb22";
            tsb22.MouseDown += ToolstripItemMouseDown;
            tsb22.Text = Resources.Cpu0;
            tsb23.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsb23.ImageScaling = ToolStripItemImageScaling.None;
            tsb23.AutoSize = true;
            tsb23.ImageTransparentColor = Color.Magenta;
            tsb23.Name = "tsb23";
            tsb23.Size = new Size(23, 22);
            tsb23.MouseDown += ToolstripItemMouseDown;
            tsb23.Click += OnTsb23OnClick;
            // Progress bar with a 0 to 100 range. Like tsb18, tsb19, tsb21, tsb22 and tsb25, it is
            // not in the default layout.
            tsb24.Name = "tsb24";
            tsb24.Size = new Size(120, 19);
            tsb24.MouseDown += ToolstripItemMouseDown;
            tsb24.Minimum = 0;
            tsb24.Maximum = 100;
            tsb24.ToolTipText = Language.DCCTransfers;
            tsb25.Name = "tsb25";
            tsb25.Alignment = ToolStripItemAlignment.Right;
            tsb25.MouseDown += ToolstripItemMouseDown;
            tsb25.Text = global::ZensaLix.Properties.Resources._00_00_00;

            // The default layout is in place as soon as construction ends. A saved layout has to
            // be applied afterwards with LoadToolbar, which clears these defaults first.
            SetDefaults();
        }

        /// <summary>
        /// Returns the dock side that applies right now. It reads MainForm.FullScreen on each call,
        /// so its answer changes as soon as fullscreen mode is toggled.
        /// </summary>
        internal static DockStyle MetaToolbarDockStyle
        {
            get { return Options.Options.MainForm.FullScreen ? FullscreenToolbarDockside : ToolbarDockside; }
        }

        /// <summary>
        /// Same choice as MetaToolbarDockStyle, made between the two visibility flags.
        /// </summary>
        internal static bool MetaShowToolbar
        {
            get { return Options.Options.MainForm.FullScreen ? FullscreenShowToolbar : ShowToolbar; }
        }

        /// <summary>
        /// Hides the base property so that padding is recomputed whenever the grip changes. Because
        /// it is declared with new, assignments made through a plain ToolStrip reference skip the
        /// padding update.
        /// </summary>
        public new ToolStripGripStyle GripStyle
        {
            get { return base.GripStyle; }
            set
            {
                base.GripStyle = value;
                Options.General.UpdatePadding(this, MetaToolbarDockStyle);
            }
        }

        /// <summary>
        /// Recolours the built-in media-control icons to follow the text colour. Each default icon
        /// has its black pixels replaced by the new ForeColor and is then rescaled. If the colour
        /// is black, the stock icon is rescaled unchanged. Icons for which the user set a custom
        /// file are left alone. The early return skips rebuilding six images when the colour has
        /// not changed. As with GripStyle, only assignments made through a Toolbar reference reach
        /// this code.
        /// </summary>
        internal new Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                if (Equals(value, base.ForeColor))
                    return;
                base.ForeColor = value;
                // The three-argument FromArgb gives fully opaque black. This is the colour
                // searched for in the stock images and the colour that means no recolouring is
                // needed.
                Color test = Color.FromArgb(0, 0, 0);
    
                // An empty or null custom-file path means the user has not supplied their own
                // previous-track icon, so the built-in one may be replaced. The five blocks below
                // follow the same rule for the play, pause, stop, next and now-playing icons.
                if (string.IsNullOrEmpty(global::ZensaLix.Options.Icons.PreviousFile))
                    Tsb11.Image = base.ForeColor != test ? Icons.ScaleIcon(Options.Options.MainForm, DrawingUtils.ReplaceColor(Resources.winamp_prev, test, base.ForeColor)) : Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_prev);

                if (string.IsNullOrEmpty(global::ZensaLix.Options.Icons.PlayFile))
                    Tsb12.Image = base.ForeColor != test ? Icons.ScaleIcon(Options.Options.MainForm, DrawingUtils.ReplaceColor(Resources.winamp_play, test, base.ForeColor)) : Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_play);

                if (string.IsNullOrEmpty(global::ZensaLix.Options.Icons.PauseFile))
                    Tsb13.Image = base.ForeColor != test ? Icons.ScaleIcon(Options.Options.MainForm, DrawingUtils.ReplaceColor(Resources.winamp_pause, test, base.ForeColor)) : Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_pause);

                if (string.IsNullOrEmpty(global::ZensaLix.Options.Icons.StopFile))
                    Tsb14.Image = base.ForeColor != test ? Icons.ScaleIcon(Options.Options.MainForm, DrawingUtils.ReplaceColor(Resources.winamp_stop, test, base.ForeColor)) : Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_stop);

                if (string.IsNullOrEmpty(global::ZensaLix.Options.Icons.NextFile))
                    Tsb15.Image = base.ForeColor != test ? Icons.ScaleIcon(Options.Options.MainForm, DrawingUtils.ReplaceColor(Resources.winamp_next, test, base.ForeColor)) : Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_next);

                if (string.IsNullOrEmpty(global::ZensaLix.Options.Icons.NowPlayingFile))
                    Tsb16.Image = base.ForeColor != test ? Icons.ScaleIcon(Options.Options.MainForm, DrawingUtils.ReplaceColor(Resources.winamp_np, test, base.ForeColor)) : Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_np);
            }
        }
       
        /// <summary>
        /// Read-only accessors for the item fields. LoadToolbar and SetMediaPlayerIcons use them,
        /// and they give other parts of the program access to individual items.
        /// </summary>
        internal ToolStripButton Tsb1
        { 
            get { return tsb1; }
        }
        
        internal ToolStripButton Tsb26
        {
            get { return tsb26; }
        }
       
        internal ToolStripButton Tsb27
        {
            get { return tsb27; }
        }
        
        internal ToolStripButton Tsb28
        {
            get { return tsb28; }
        }
        
        internal ToolStripButton Tsb10
        { 
            get { return tsb10; }
        }
        
        internal ToolStripButton Tsb11
        {
            get { return tsb11; }
        }
        
        internal ToolStripButton Tsb12
        {
            get { return tsb12; }
        }
        
        internal ToolStripButton Tsb13
        { 
            get { return tsb13; }
        }
        
        internal ToolStripButton Tsb14
        {
            get { return tsb14; }
        }
        
        internal ToolStripButton Tsb15
        {
            get { return tsb15; }
        }
        
        internal ToolStripButton Tsb16
        { 
            get { return tsb16; }
        }
        
        internal ToolStripSeparator Tsb17
        {
            get { return tsb17; }
        }
        
        internal CustomToolStripComboBox Tsb18
        {
            get { return tsb18; }
        }
        
        internal ToolStripSplitButton Tsb19
        { 
            get { return tsb19; }
        }
        
        internal ToolStripButton Tsb2
        {
            get { return tsb2; }
        }
        
        internal ToolStripSeparator Tsb20
        {
            get { return tsb20; }
        }
        
        internal ToolStripButton Tsb21
        { 
            get { return tsb21; }
        }
        
        internal ToolStripButton Tsb22
        {
            get { return tsb22; }
        }
        
        internal ToolStripButton Tsb3
        {
            get { return tsb3; }
        }
        
        internal ToolStripButton Tsb4
        { 
            get { return tsb4; }
        }
        
        internal ToolStripSeparator Tsb5
        {
            get { return tsb5; }
        }
        
        internal ToolStripButton Tsb6
        { 
            get { return tsb6; }
        }
        
        internal ToolStripButton Tsb7
        {
            get { return tsb7; }
        }
        
        internal ToolStripButton Tsb8
        { 
            get { return tsb8; }
        }
        
        internal ToolStripSeparator Tsb9
        {
            get { return tsb9; }
        }
        
        internal ToolStripButton Tsb23
        { 
            get { return tsb23; }
        }
        
        internal CustomToolStripProgressBar Tsb24
        {
            get { return tsb24; }
        }
       
        internal ToolStripButton Tsb25
        { 
            get { return tsb25; }
        }

        /// <summary>
        /// The item the pointer was last over during a drag. OnDragOver sets it, and OnDragDrop
        /// inserts at its position and then resets it to null.
        /// </summary>
        private ToolStripItem MoveAfter
        { get; set; }

        /// <summary>
        /// Shows or hides the bar and stores the choice only for the current mode. For example,
        /// hiding the bar in fullscreen sets FullscreenShowToolbar to false and saves
        /// "FullscreenShowToolbar", but leaves ShowToolbar and its "Toolbar" key untouched.
        /// </summary>
        internal void ToggleToolbar(bool show)
        {
            if (Options.Options.MainForm.FullScreen)
            {
                FullscreenShowToolbar = show;
                Visible = FullscreenShowToolbar;
                Files.SaveConfig("Windows", "FullscreenShowToolbar", FullscreenShowToolbar.ToString());
            }
            else
            {
                ShowToolbar = show;
                Visible = ShowToolbar;
                Files.SaveConfig("Windows", "Toolbar", ShowToolbar.ToString());
            }
            // Asks the main form to redo its toolbar layout, since a visibility change alters the
            // space the bars take up.
            Options.Options.MainForm.InvalidateToolbars();
        }

        /// <summary>
        /// Parses a font description into name, size and style and records all three in the statics
        /// before deciding whether to apply them. The statics therefore always hold the latest
        /// request. A new Font is built only when something changed, or on first load, so that the
        /// initial font gets applied.
        /// </summary>
        internal void SetFont(string font)
        {
            FontItem fi = font.ParseFont();
            bool changed = !StringUtils.Compare(fi.Name, ToolbarFont, false) ||
                fi.Size != ToolbarFontSize || fi.FontStyle != ToolbarFontStyle;
            ToolbarFont = fi.Name;
            ToolbarFontSize = fi.Size;
            ToolbarFontStyle = fi.FontStyle;
            // Dont bother updating if no change
            if (!changed && !Options.Options.FirstLoad) return;
            // The Font constructor throws ArgumentException on invalid input, for example a size
            // of zero or less. In that case the strip keeps its previous Font while the statics
            // hold the rejected values.
            try
            {
                Font = new Font(ToolbarFont, ToolbarFontSize, ToolbarFontStyle);
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// Shows the icon of the configured engine. The match ignores case, and any unrecognised or
        /// google value falls through to the Google icon.
        /// </summary>
        internal void SetSearchBar()
        {
            switch (Options.Options.SearchEngine.ToLowerInvariant()) {
                case "yahoo":
                    tsb19.Image = Resources.yahoo;
                    break;
                case "bing":
                    tsb19.Image = Resources.bing;
                    break;
                case "wikipedia":
                    tsb19.Image = Resources.wikipedia;
                    break;
                case "duckduckgo":
                    tsb19.Image = Resources.duckduckgo;
                    break;
                default:
                    tsb19.Image = Resources.google;
                    break;
            }
        }

        /// <summary>
        /// Saves the toolstrip2 items
        /// </summary>
        internal void SaveToolbar()
        {
            // Builds two '¦'-joined name lists, one for left-aligned and one for right-aligned
            // items, in their current order. The separator is skipped only after the last item in
            // Items as a whole, not per list. For example, [tsb1 left, tsb2 left, tsb20 right]
            // gives "tsb1¦tsb2¦" and "tsb20". The trailing empty piece matches no case in
            // LoadToolbar, so it is ignored.
            StringBuilder sb = new StringBuilder();
            StringBuilder sbr = new StringBuilder();
            for (int i = 0; i < Items.Count; i++)
            {
                // Only items whose names start with "tsb" (ignoring case) are written, so any
                // other item in the strip is left out of the saved layout.
                if (Items[i].Name.StartsWith("tsb", StringComparison.OrdinalIgnoreCase))
                {
                    if (Items[i].Alignment == ToolStripItemAlignment.Left)
                    {
                        sb.Append(Items[i].Name);
                        if (i < Items.Count - 1)
                        {
                            sb.Append('¦');
                        }
                    }
                    else
                    {
                        sbr.Append(Items[i].Name);
                        if (i < Items.Count - 1)
                        {
                            sbr.Append('¦');
                        }
                    }
                }
            }
            // Saved to the "TbItems" and "TbItemsRight" keys of the "Misc" section. These are the
            // two strings LoadToolbar expects, one call each.
            Files.SaveConfig("Misc", "TbItems", sb.ToString());
            Files.SaveConfig("Misc", "TbItemsRight", sbr.ToString());
        }

        /// <summary>
        /// Loads the saved toolstrip items
        /// </summary>
        internal void LoadToolbar(string items, bool right)
        {
            // Must be called with the left string first (right = false), which clears Items, and
            // then with the right string, which appends. Reversing the order would wipe out the
            // right-hand items. An empty string splits into a single empty name that matches
            // nothing, so a left call with "" leaves the bar empty. The items argument must not be
            // null.
            if (!right)
            {
                Items.Clear();
            }
            string[] temp = items.Split('¦');

            for (int i = 0; i < temp.Length; i++) {
                // Every name in one call gets the same side. Unknown names match no case and are
                // skipped.
                ToolStripItemAlignment alignment = right ? ToolStripItemAlignment.Right : ToolStripItemAlignment.Left;
                switch (temp[i]) {
                    case @"tsb1":
                        Tsb1.Alignment = alignment;
                        Items.Add(Tsb1);
                        break;
                    case @"tsb2":
                        Tsb2.Alignment = alignment;
                        Items.Add(Tsb2);
                        break;
                    case @"tsb3":
                        Tsb3.Alignment = alignment;
                        Items.Add(Tsb3);
                        break;
                    case @"tsb4":
                        Tsb4.Alignment = alignment;
                        Items.Add(Tsb4);
                        break;
                    case @"tsb5":
                        Tsb5.Alignment = alignment;
                        Items.Add(Tsb5);
                        break;
                    case @"tsb6":
                        Tsb6.Alignment = alignment;
                        Items.Add(Tsb6);
                        break;
                    case @"tsb7":
                        Tsb7.Alignment = alignment;
                        Items.Add(Tsb7);
                        break;
                    case @"tsb8":
                        Tsb8.Alignment = alignment;
                        Items.Add(Tsb8);
                        break;
                    case @"tsb9":
                        Tsb9.Alignment = alignment;
                        Items.Add(Tsb9);
                        break;
                    case @"tsb10":
                        Tsb10.Alignment = alignment;
                        Items.Add(Tsb10);
                        break;
                    case @"tsb11":
                        Tsb11.Alignment = alignment;
                        Items.Add(Tsb11);
                        break;
                    case @"tsb12":
                        Tsb12.Alignment = alignment;
                        Items.Add(Tsb12);
                        break;
                    case @"tsb13":
                        Tsb13.Alignment = alignment;
                        Items.Add(Tsb13);
                        break;
                    case @"tsb14":
                        Tsb14.Alignment = alignment;
                        Items.Add(Tsb14);
                        break;
                    case @"tsb15":
                        Tsb15.Alignment = alignment;
                        Items.Add(Tsb15);
                        break;
                    case @"tsb16":
                        Tsb16.Alignment = alignment;
                        Items.Add(Tsb16);
                        break;
                    case @"tsb17":
                        Tsb17.Alignment = alignment;
                        Items.Add(Tsb17);
                        break;
                    case @"tsb18":
                        Tsb18.Alignment = alignment;
                        Items.Add(Tsb18);
                        break;
                    case @"tsb19":
                        Tsb19.Alignment = alignment;
                        Items.Add(Tsb19);
                        break;
                    case @"tsb20":
                        // tsb20 is placed on the right whichever list it came from.
                        Tsb20.Alignment = ToolStripItemAlignment.Right; // Always Right align
                        Items.Add(Tsb20);
                        break;
                    case @"tsb21":
                        Tsb21.Alignment = alignment;
                        Items.Add(Tsb21);
                        break;
                    case @"tsb22":
                        Tsb22.Alignment = alignment;
                        Items.Add(Tsb22);
                        break;
                    case @"tsb23":
                        Tsb23.Alignment = alignment;
                        Items.Add(Tsb23);
                        break;
                    case @"tsb24":
                        Tsb24.Alignment = alignment;
                        Items.Add(Tsb24);
                        break;
                    case @"tsb25":
                        Tsb25.Alignment = alignment;
                        Items.Add(Tsb25);
                        break;
                    case @"tsb26":
                        tsb26.Alignment = alignment;
                        Items.Add(tsb26);
                        break;
                    case @"tsb27":
                        Tsb27.Alignment = alignment;
                        Items.Add(Tsb27);
                        break;
                    case @"tsb28":
                        Tsb28.Alignment = alignment;
                        Items.Add(Tsb28);
                        break;
                }
            }
        }

        /// <summary>
        /// Gives each item its scaled icon and localized tooltip, then appends the default layout.
        /// AddRange raises ItemAdded for each item, and ToolStrip2ItemAdded decides whether that
        /// saves anything. Items not listed here (tsb18, tsb19, tsb21, tsb22, tsb24, tsb25) stay
        /// outside the strip until a saved layout or a drag adds them.
        /// </summary>
        internal void SetDefaults()
        {
            tsb1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.connect);
            tsb1.ToolTipText = Language.Connect;
            tsb26.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.disconnect);
            tsb26.ToolTipText = Language.Disconnect;
            tsb27.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.disconnect);
            tsb27.ToolTipText = Language.Disconnect;
            tsb2.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.serverlist);
            tsb2.ToolTipText = Language.ServerList;
            tsb3.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.options);
            tsb3.ToolTipText = Language.Options;
            tsb4.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.dcc);
            tsb4.ToolTipText = Language.Dcc;
            tsb6.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.windows_cascade);
            tsb6.ToolTipText = Language.CascadeWindows;
            tsb7.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.windows_tile_hori);
            tsb7.ToolTipText = Language.TileWindowsHorizontal;
            tsb8.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.windows_tile_vert);
            tsb8.ToolTipText = Language.TileWindowsVertical;
            tsb10.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_icon);
            tsb10.ToolTipText = Language.StartMediaPlayer;
            tsb11.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_prev);
            tsb11.ToolTipText = Language.PlayPreviousSong;
            tsb12.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_play);
            tsb12.ToolTipText = Language.Play;
            tsb13.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_pause);
            tsb13.ToolTipText = Language.Pause;
            tsb14.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_stop);
            tsb14.ToolTipText = Language.Stop;
            tsb15.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_next);
            tsb15.ToolTipText = Language.PlayNextSong;
            tsb16.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_np);
            tsb16.ToolTipText = Language.ShowCurrentSong;
            tsb23.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.channellist);
            tsb23.ToolTipText = Language.ChannelList;
            tsb28.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.scripteditor);
            tsb28.ToolTipText = Language.ScriptsEditor;
            // Default order: connect group, server list, options, DCC, channel list and script
            // editor, then the window-layout buttons, then the media buttons, each group closed by
            // a separator. tsb20 comes last.
            Items.AddRange(new ToolStripItem[] {
                tsb1,
                tsb26,
                tsb27,
                tsb2,
                tsb3,
                tsb4,
                tsb23,
                tsb28,
                tsb5,
                tsb6,
                tsb7,
                tsb8,
                tsb9,
                tsb10,
                tsb11,
                tsb12,
                tsb13,
                tsb14,
                tsb15,
                tsb16,
                tsb17,
                tsb20
            });
            // Media and alternate connection buttons are hidden first. SetMediaPlayerIcons then
            // overrides visibility for the media group, leaving tsb1 as the only visible
            // connection button at this point.
            tsb10.Visible = false;
            tsb12.Visible = false;
            tsb13.Visible = false;
            tsb11.Visible = false;
            tsb14.Visible = false;
            tsb15.Visible = false;
            tsb11.Visible = false;
            tsb26.Visible = false;
            tsb27.Visible = false;
            tsb1.Visible = true;
            SetMediaPlayerIcons();
            // Refreshes the connection state for the selected window's server, or passes null if
            // no form window is selected.
            FormWindow window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            WindowControl.RefreshConnection(window != null ? window.Server : null);
        }

        /// <summary>
        /// Sets visibility from the numeric MyMediaPlayer setting and from whether the edit dialog
        /// is open. tsb10 appears only for value 1. tsb16 appears for any value above 0. The
        /// previous, play, pause, stop and next buttons appear for 1, 4, 6, 8, 9 and 15. For
        /// example, value 4 with no edit dialog shows those five and tsb16 and hides tsb10, while
        /// value 0 hides all seven. An open edit dialog shows every media button except tsb16, so
        /// they can be dragged.
        /// </summary>
        internal void SetMediaPlayerIcons()
        {
            Tsb10.Visible = MediaPlayers.NowPlaying.MyMediaPlayer == 1 || Options.Options.MainForm.EditToolbar != null;
            Tsb16.Visible = MediaPlayers.NowPlaying.MyMediaPlayer > 0;
            Tsb12.Visible = MediaPlayers.NowPlaying.MyMediaPlayer == 1 || MediaPlayers.NowPlaying.MyMediaPlayer == 4
                    || MediaPlayers.NowPlaying.MyMediaPlayer == 6 || MediaPlayers.NowPlaying.MyMediaPlayer == 8
                    || MediaPlayers.NowPlaying.MyMediaPlayer == 9 || MediaPlayers.NowPlaying.MyMediaPlayer == 15
                    || Options.Options.MainForm.EditToolbar != null;
            Tsb13.Visible = MediaPlayers.NowPlaying.MyMediaPlayer == 1 || MediaPlayers.NowPlaying.MyMediaPlayer == 4
                    || MediaPlayers.NowPlaying.MyMediaPlayer == 6  || MediaPlayers.NowPlaying.MyMediaPlayer == 8
                    || MediaPlayers.NowPlaying.MyMediaPlayer == 9 || MediaPlayers.NowPlaying.MyMediaPlayer == 15
                    || Options.Options.MainForm.EditToolbar != null;
            Tsb11.Visible = MediaPlayers.NowPlaying.MyMediaPlayer == 1 || MediaPlayers.NowPlaying.MyMediaPlayer == 4
                    || MediaPlayers.NowPlaying.MyMediaPlayer == 6 || MediaPlayers.NowPlaying.MyMediaPlayer == 8
                    || MediaPlayers.NowPlaying.MyMediaPlayer == 9 || MediaPlayers.NowPlaying.MyMediaPlayer == 15
                    || Options.Options.MainForm.EditToolbar != null;
            Tsb14.Visible = MediaPlayers.NowPlaying.MyMediaPlayer == 1 || MediaPlayers.NowPlaying.MyMediaPlayer == 4
                    || MediaPlayers.NowPlaying.MyMediaPlayer == 6 || MediaPlayers.NowPlaying.MyMediaPlayer == 8
                    || MediaPlayers.NowPlaying.MyMediaPlayer == 9 || MediaPlayers.NowPlaying.MyMediaPlayer == 15
                    || Options.Options.MainForm.EditToolbar != null;
            Tsb15.Visible = MediaPlayers.NowPlaying.MyMediaPlayer == 1 || MediaPlayers.NowPlaying.MyMediaPlayer == 4
                    || MediaPlayers.NowPlaying.MyMediaPlayer == 6 || MediaPlayers.NowPlaying.MyMediaPlayer == 8
                    || MediaPlayers.NowPlaying.MyMediaPlayer == 9 || MediaPlayers.NowPlaying.MyMediaPlayer == 15
                    || Options.Options.MainForm.EditToolbar != null;
            // While the edit dialog is open, the tsb5 and tsb9 separators and the strip itself get
            // 7 pixels of horizontal margin on each side. Otherwise the margins are zero.
            Tsb5.Margin = Options.Options.MainForm.EditToolbar != null ? new Padding(7, 0, 7, 0) : new Padding(0);
            Tsb9.Margin = Options.Options.MainForm.EditToolbar != null ? new Padding(7, 0, 7, 0) : new Padding(0);
            Margin = Options.Options.MainForm.EditToolbar != null ? new Padding(7, 0, 7, 0) : new Padding(0);
            Margin = Options.Options.MainForm.EditToolbar != null ? new Padding(7, 0, 7, 0) : new Padding(0);
        }

        #endregion
        #region Private Functions

        /// <summary>
        /// On WM_MOUSEACTIVATE the strip takes focus if it can. OnGotFocus then passes focus on to
        /// the editbox, so clicking the bar leaves typing focus in the input line.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WindowsMessages.WM_MOUSEACTIVATE && CanFocus && !Focused)
                Focus();

            // Exceptions thrown while the base class erases the background are swallowed, and the
            // early return keeps the message from being handled a second time below.
            if (m.Msg == WindowsMessages.WM_ERASEBKGND)
            {
                try
                {
                    base.WndProc(ref m);
                }
                catch (Exception)
                { }
                return;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Redirects focus to the editbox every time the toolbar receives it.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            WindowControl.FocusEditbox();
        }

        /// <summary>
        /// Handles three kinds of drop. A dropped Menubar or Switchbar triggers
        /// ToolStripManager.Merge with this strip as the source and that bar as the target. A
        /// dropped item is moved to the position of the last hovered item or appended at the end.
        /// For example, with Items [A, B, C], dragging C over A removes C to give [A, B], then
        /// inserts it at A's index 0, giving [C, A, B]. The dropped item lands before the hovered
        /// one and takes its alignment.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);

            if (e.Data.GetDataPresent(typeof (Menubar)))
            {
                ToolStripManager.Merge(this, Options.Options.MainForm.Menubar);
            }
            else if (e.Data.GetDataPresent(typeof(Switchbar)))
            {
                ToolStripManager.Merge(this, Options.Options.MainForm.Switchbar);
            }
            else if (e.Data.GetDataPresent(typeof(ToolStripItem)))
            {
                ToolStripItem dragItem = e.Data.GetData(typeof(ToolStripItem)) as ToolStripItem;
                if (dragItem == null)
                    return;
                // The item is removed first so that reinserting a button already on this strip
                // moves it rather than adding it twice.
                if (Items.Contains(dragItem))
                    Items.Remove(dragItem);
                if (MoveAfter != null)
                {
                    dragItem.Alignment = MoveAfter.Alignment;
                    Items.Insert(FindIndex(MoveAfter), dragItem);
                }
                else
                {
                    Items.Add(dragItem);
                }
            }

            MoveAfter = null;
        }

        /// <summary>
        /// Records the item under the pointer in client coordinates. Hovering over empty space
        /// keeps the previous target, so a drop there still uses the last item passed over. Both
        /// Move and Link effects are allowed so drops from either kind of drag are accepted.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            var cp = (PointToClient(new Point(e.X, e.Y)));
            ToolStripItem item = GetItemAt(cp);
            if (item != null)
                MoveAfter = item;
            e.Effect = DragDropEffects.Move | DragDropEffects.Link;
            base.OnDragOver(e);
        }

        /// <summary>
        /// Rebuilds the context menu on every mouse press, whatever the button. A
        /// CustomToolStripButton gets only its script-defined menu, and the method returns early.
        /// Any other item gets item-specific entries, a Remove entry and, for the search box, a
        /// history toggle. These come before the general entries that every press produces: button
        /// and bar backgrounds, position, customize, lock, font and hide. Pressing on empty space
        /// gives only the general entries.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            ContextMenuStrip.Items.Clear();
            CustomMenuItem smi;

            ToolStripItem itemAt = GetItemAt(e.Location);
            if (itemAt is CustomToolStripButton)
            {
                CustomToolStripButton modItem = (CustomToolStripButton)itemAt;
                FormWindow selectedWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);

                // Identifiers passed to the scripting engine, with case-insensitive keys. $menu is
                // the button's Menu value when it starts with "@", and "custom" otherwise. $bname
                // is the button's Name.
                Dictionary<string, string> identifiers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "$menu", modItem.Menu.StartsWith("@", StringComparison.Ordinal) ? modItem.Menu : "custom" },
                    { "$menutype", "custom" },
                    { "$menucontext", "toolbar" },
                    { "$bname", modItem.Name }
                };

                List<KeyValuePair<CoreScript, CoreScript>> menuScripts = new();
                // A Menu value without "@" is treated as a file path. The file's lines are wrapped
                // as "n0=", "n1=" and so on entries under a "[Custom]" header, so the section
                // reader written for alias menus can parse them. For example, lines "Foo" and
                // "Bar" become ["[Custom]", "n0=Foo", "n1=Bar"]. If the file does not exist,
                // menuScripts stays empty, but OnMenu is still called.
                if (!modItem.Menu.StartsWith("@", StringComparison.Ordinal))
                {
                    if (File.Exists(modItem.Menu))
                    {
                        // Load custom menu file into a format that reused the code made for aliases menus
                        List<string> custMenu = new()
                        {
                            "[Custom]"
                        };
                        try
                        {
                            // The counter starts at -1 and is incremented before use, so the first
                            // line gets key n0.
                            int icount = -1;
                            using (FileStream menuFile = File.Open(modItem.Menu, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                using (StreamReader filereader = new(menuFile, Encoding.UTF8))
                                {
                                    while (filereader.Peek() >= 0)
                                    {
                                        string line = filereader.ReadLine();
                                        icount++;
                                        if (line != null)
                                        {
                                            custMenu.Add("n" + icount + "=" + line);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A read error is only logged. Lines read before the failure remain in
                            // custMenu and are still parsed below.
                            Tools.SDebug("ReadMenuFile Exception: " + ex.Message);
                        }
                        List<MenuUtils.MenuStruct> customMenuStructs = new List<MenuUtils.MenuStruct>();
                        // The parsed entries are collected into customMenuStructs and then copied
                        // into the key/value script pairs that OnMenu expects.
                        MenuUtils.ReadMenuSection("Custom", string.Empty, string.Empty, customMenuStructs, custMenu, string.Empty, modItem.Menu, 0, string.Empty, string.Empty, out _);
                        for (int i = 0; i < customMenuStructs.Count; i++)
                        {
                            menuScripts.Add(new KeyValuePair<CoreScript, CoreScript>(customMenuStructs[i].Key, customMenuStructs[i].Value));
                        }
                    }
                }
                else
                {
                    // Menu names starting with "@" are built by the shared menu builder.
                    menuScripts = MenuUtils.BuildMenu(modItem.Menu);
                }

                // OnMenu fills ContextMenuStrip.Items directly. The channel comes from the
                // selected window, and the server is null when no form window is selected.
                IRC.Scripting.Scripting.OnMenu(menuScripts, null, IRC.Scripting.Scripting.FindChannel(selectedWindow),
                                 selectedWindow != null ? selectedWindow.Server : null, ContextMenuStrip.Items, new string[0],
                                 identifiers, modItem.Menu, OnMenuType.Custom, OnMenuContext.Toolbar, false);
                // Returning here leaves script buttons without the Remove and general entries.
                return;
            }
            else if (itemAt != null)
            {
                // All three connection buttons get a New Window entry, followed by the server
                // history and a Clear entry when the history is not empty.
                if (itemAt == tsb1 || itemAt == tsb26 || itemAt == tsb27)
                {
                    ToolStripItem[] serverHistoryItems = Menubar.BuildServerHistory();
                    smi = new CustomMenuItem
                    {
                        Name = @"newwindow",
                        Text = Language.NewWindow,
                        ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.CtrlT)
                    };
                    smi.Click += (s, ex) => Options.Options.MainForm.OpenServerWin();
                    ContextMenuStrip.Items.Add(smi);
                    ContextMenuStrip.Items.Add(new ToolStripSeparator());

                    if (serverHistoryItems.Length > 0)
                    {
                        ContextMenuStrip.Items.AddRange(serverHistoryItems);
                        ContextMenuStrip.Items.Add(new ToolStripSeparator());
                        smi = new CustomMenuItem
                        {
                            Text = Language.Clear
                        };
                        // Clearing empties the shared history and saves it. The entries already
                        // shown stay in this menu, but the next press rebuilds it without them.
                        smi.Click += (s, ex) =>
                        {
                            Options.Options.ServerHistory.Clear();
                            Servers.SaveServerHistory();
                        };
                        ContextMenuStrip.Items.Add(smi);
                        ContextMenuStrip.Items.Add(new ToolStripSeparator());
                    }
                }
                else if (itemAt == tsb2)
                {
                    // Get list of networks
                    List<ToolStripItem> smis = new List<ToolStripItem>();
                    List<ToolStripItem> fsmis = new List<ToolStripItem>();

                    // Shift must be the only modifier held when the menu is built. The value is
                    // captured by the click closures, so releasing Shift before clicking does not
                    // change it.
                    bool traditional = ModifierKeys == Keys.Shift;

                    foreach (Networks.Network network in NetworkUtils.SavedNetworks)
                    {
                        // Copied to a local so that each click closure keeps its own network.
                        Networks.Network tempNetwork = network;
                        smi = new CustomMenuItem
                        {
                            Name = network.Name,
                            Text = network.Name
                        };
                        smi.Click += delegate
                        {
                            // Shows the confirmation dialog when the ConfirmConnect setting is 0
                            // or the menu was opened with Shift. Cancelling aborts the connect.
                            // Choosing a new window sets confirm to 2, which forces an empty
                            // server selection. Without the dialog, the selected window's server
                            // name is passed whenever one exists.
                            int confirm = ServerOptions.ConfirmConnect;
                            if (ServerOptions.ConfirmConnect == 0 || traditional)
                            {
                                using (ConfirmConnect confirmConnect = new ConfirmConnect(MainForm.GetTopForm(Options.Options.MainForm)))
                                {
                                    if (confirmConnect.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) == DialogResult.OK)
                                    {
                                        if (confirmConnect.NewWindow)
                                        {
                                            confirm = 2;
                                        }
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                            }
                            string serverSelect = "";
                            FormWindow window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                            if (window != null && window.Server != null && confirm != 2)
                            {
                                serverSelect = window.Server.Name;
                            }
                            NetworkUtils.Connect(tempNetwork, serverSelect, true);
                        };
                        smis.Add(smi);

                        if (network.Favourite)
                        {
                            smi = new CustomMenuItem
                            {
                                Name = network.Name,
                                Text = network.Name
                            };
                            // Same connect flow as the All Servers entry above, repeated for the
                            // favourite's own menu item.
                            smi.Click += delegate
                            {
                                int confirm = ServerOptions.ConfirmConnect;
                                if (ServerOptions.ConfirmConnect == 0 || traditional)
                                {
                                    using (ConfirmConnect confirmConnect = new ConfirmConnect(MainForm.GetTopForm(Options.Options.MainForm)))
                                    {
                                        if (confirmConnect.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) == DialogResult.OK)
                                        {
                                            if (confirmConnect.NewWindow)
                                            {
                                                confirm = 2;
                                            }
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }
                                }
                                string serverSelect = "";
                                FormWindow window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                                if (window != null && window.Server != null && confirm != 2)
                                {
                                    serverSelect = window.Server.Name;
                                }
                                NetworkUtils.Connect(tempNetwork, serverSelect, true);
                            };
                            fsmis.Add(smi);
                        }
                    }

                    // BuildServerHistory is called again here to get fresh items, since items from
                    // the earlier call for the connection buttons could not be placed in two
                    // menus.
                    CustomMenuItem smie = new CustomMenuItem
                    {
                        Text = Language.ServerHistory
                    };
                    smie.DropDownItems.AddRange(Menubar.BuildServerHistory());

                    CustomMenuItem favoritesItem = new CustomMenuItem
                    {
                        Text = Language.Favorites
                    };
                    favoritesItem.DropDownItems.AddRange(fsmis.ToArray());
                    // Favorites and All Servers are disabled rather than hidden when they have no
                    // entries.
                    favoritesItem.Enabled = favoritesItem.DropDownItems.Count > 0;

                    CustomMenuItem allServersItem = new CustomMenuItem
                    {
                        Text = Language.AllServers
                    };
                    allServersItem.DropDownItems.AddRange(smis.ToArray());
                    allServersItem.Enabled = allServersItem.DropDownItems.Count > 0;

                    if (smie.DropDownItems.Count > 0)
                    {
                        smie.DropDownItems.Add(new ToolStripSeparator());
                        smi = new CustomMenuItem
                        {
                            Text = Language.Clear
                        };
                        smi.Click += (s, ex) =>
                        {
                            Options.Options.ServerHistory.Clear();
                            Servers.SaveServerHistory();
                        };
                        smie.DropDownItems.Add(smi);
                    }

                    ContextMenuStrip.Items.Add(favoritesItem);
                    ContextMenuStrip.Items.Add(allServersItem);
                    ContextMenuStrip.Items.Add(smie);

                    // connected becomes true if any server window exists at all. anyconnected
                    // becomes true only if some server window's server is connected or
                    // reconnecting. Connect/Reconnect and Reconnect All depend on the first flag,
                    // Disconnect All on the second.
                    bool connected = false;
                    bool anyconnected = false;
                    foreach (FormWindow window in WindowControl.Windows)
                    {
                        if (window.WindowType == WindowType.Server)
                        {
                            connected = true;
                            if (window.Server != null)
                            {
                                if (window.Server.IsConnected || window.Server.IsReconnecting)
                                {
                                    anyconnected = true;
                                }
                            }
                        }
                    }

                    CustomMenuItem sic = new CustomMenuItem
                    {
                        Enabled = connected,
                        Text = Language.SaveServer
                    };

                    CustomMenuItem scItem = new CustomMenuItem
                    {
                        Text = Language.Connection
                    };

                    FormWindow ws = WindowControl.GetFormWindow(WindowControl.SelectedWindow);

                    smi = new CustomMenuItem
                    {
                        Text = Language.ConnectOrReconnect
                    };
                    smi.Click += Options.Options.MainForm.Connect;
                    // Needs a server window to exist and the selected window to have a server.
                    smi.Enabled = connected && ws != null && ws.Server != null;
                    scItem.DropDownItems.Add(smi);
                    smi = new CustomMenuItem
                    {
                        Text = Language.ReConnectAll
                    };
                    smi.Click += Options.Options.MainForm.ConnectAll;
                    smi.Enabled = connected;
                    scItem.DropDownItems.Add(smi);
                    smi = new CustomMenuItem
                    {
                        Text = Language.Disconnect
                    };
                    smi.Click += Options.Options.MainForm.Disconnect;
                    // Additionally needs the selected server to be connected or reconnecting.
                    smi.Enabled = connected && ws != null && ws.Server != null &&
                                  (ws.Server.IsConnected || ws.Server.IsReconnecting);
                    scItem.DropDownItems.Add(smi);
                    smi = new CustomMenuItem
                    {
                        Text = Language.DisconnectAll
                    };
                    smi.Click += Options.Options.MainForm.DisconnectAll;
                    smi.Enabled = anyconnected;
                    scItem.DropDownItems.Add(smi);

                    ContextMenuStrip.Items.Add(scItem);
                    ContextMenuStrip.Items.Add(sic);
                    ContextMenuStrip.Items.Add(new ToolStripSeparator());
                }
                else if (itemAt == tsb3)
                {
                    // One entry per options tab. The localized names are sorted alphabetically,
                    // and each click runs "/options -t" with the quoted tab name.
                    List<ToolStripItem> smis = new List<ToolStripItem>();

                    string[] optTabs =
                    {
                        Language.Messages, Language.Backgrounds, Language.Colors, Language.Highlights, Language.MediaPlayer,
                        Language.Windows, Language.Logging, Language.General, Language.Server, Language.QuickConnect,
                        Language.Sysinfo, Language.Statusbar, Language.Dcc, Language.Nicklist, Language.Away,
                        Language.Treebar, Language.Events, Language.Proxy, Language.Icons, Language.Sounds,
                        Language.TrayIcon, Language.Links, Language.Ignore, Language.NickColors, Language.Tips,
                        Language.Shortcuts, Language.Switchbar, Language.Emoticons, Language.MonitorPanels,
                        Language.Notify, Language.Mouse, Language.Fonts, Language.Editbox
                    };
                    Array.Sort(optTabs);

                    foreach (var tab in optTabs)
                    {
                        // Copied to a local so that each lambda keeps its own tab name.
                        var tempTab = tab;
                        smi = new CustomMenuItem
                        {
                            Text = tab
                        };
                        smi.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/options -t " + StringUtils.Qt(tempTab),
                                                             WindowControl.SelectedWindow,
                                                             null, 0, false, false, false);
                        smis.Add(smi);
                    }

                    ContextMenuStrip.Items.AddRange(smis.ToArray());
                    ContextMenuStrip.Items.Add(new ToolStripSeparator());
                }
                else if (itemAt == tsb23)
                {
                    // Lists, for the selected server when it is connected, the saved network's
                    // channels that are not auto-joined. Then it lists global favourites that are
                    // not auto-joined and are either unrestricted (empty network list) or include
                    // the current network. Each click joins the channel, adding the password when
                    // one is set. For example, channel "#a" with password "k" runs "/join #a k".
                    List<ToolStripItem> smis = new List<ToolStripItem>();
                    FormWindow ws = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                    if (ws != null && ws.Server != null && ws.Server.IsConnected)
                    {
                        Networks.Network network = NetworkUtils.GetNetwork(NetworkUtils.SavedNetworks, ws.Server.NetworkLabel);
                        if (network != null)
                        {
                            for (int i = 0; i < network.Channels.Count; i++)
                            {
                                Networks.NetworkChannel channel = network.Channels[i];
                                if (!channel.AutoJoin)
                                {
                                    // channel is declared inside the loop body, so each lambda
                                    // captures its own entry.
                                    smi = new CustomMenuItem {Text = channel.Name};
                                    smi.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/join " + channel.Name +
                                                                     (!string.IsNullOrEmpty(channel.Password) ? " " + channel.Password : string.Empty),
                                                                     WindowControl.SelectedWindow, null, 0, false, false, false);
                                    smis.Add(smi);
                                }
                            }
                        }
                    }
                    if (smis.Count > 0)
                    {
                        ContextMenuStrip.Items.AddRange(smis.ToArray());
                        ContextMenuStrip.Items.Add(new ToolStripSeparator());
                    }
                    // ToArray gave the menu its own copy, so the list can be cleared and reused
                    // for the favourites.
                    smis.Clear();
                    for (int i = 0; i < FavoriteList.GlobalFavoriteList.Count; i++)
                    {
                        FavoriteItem favoriteItem = FavoriteList.GlobalFavoriteList[i];
                        if (!favoriteItem.Autojoin)
                        {
                            if (favoriteItem.Networks.Count == 0 || (ws != null && ws.Server != null && favoriteItem.Networks.Contains(ws.Server.NetworkLabel)))
                            {
                                smi = new CustomMenuItem {Text = favoriteItem.Channel};
                                smi.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/join " + favoriteItem.Channel +
                                                                 (!string.IsNullOrEmpty(favoriteItem.Password) ? " " + favoriteItem.Password : string.Empty),
                                                                 WindowControl.SelectedWindow, null, 0, false, false, false);
                                smis.Add(smi);
                            }
                        }
                    }
                    if (smis.Count > 0)
                    {
                        ContextMenuStrip.Items.AddRange(smis.ToArray());
                        ContextMenuStrip.Items.Add(new ToolStripSeparator());
                    }
                }

                // The Tag holds the item's Name, which Toolstrip2RemoveItem uses as the key to
                // find and remove it.
                smi = new CustomMenuItem
                {
                    Text = Language.Remove,
                    Tag = itemAt.Name
                };
                smi.Click += Toolstrip2RemoveItem;
                ContextMenuStrip.Items.Add(smi);
                ContextMenuStrip.Items.Add(new ToolStripSeparator());

                // Only the search box has Tag "search", so only it gets the history toggle,
                // checked to show the current setting.
                if (StringUtils.Compare((string)itemAt.Tag, "search", false)) {
                    smi = new CustomMenuItem {
                        Text = Language.EnableHistory,
                        Tag = itemAt.Name,
                        Checked = Options.Options.ToolbarSearchHistory
                    };
                    smi.Click += ToggleSearchHistory;
                    ContextMenuStrip.Items.Add(smi);
                    ContextMenuStrip.Items.Add(new ToolStripSeparator());
                }
            }

            // Buttons submenu. Each entry runs a "/background -u…" alias: Select picks a file and
            // passes the button layout's character, None clears the image with -ux, and the layout
            // entries send -uc, -ur, -ut, -uf or -un. The check marks show this strip's
            // BackgroundImageLayout.
            smi = new CustomMenuItem
            {
                Text = Language.Buttons
            };

            CustomMenuItem buttonBackgroundMenu = new CustomMenuItem
            {
                Text = Language.Select
            };
            buttonBackgroundMenu.Click += delegate
            {
                // If the file picker is cancelled or returns a path that does not exist, nothing
                // happens.
                string fileName = Choose.SelectFile(MainForm.GetTopForm(Options.Options.MainForm), Backgrounds.ToolbarButtonFile, "5");
                if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                    return;
                string temp = "/background -u" + Backgrounds.GetLayoutChar(Backgrounds.ToolbarButtonLayout) + " " + StringUtils.Qt(fileName);
                IRC.Scripting.Scripting.ExecuteAlias(temp, WindowControl.SelectedWindow, null, 0, false, false, false);
            };
            smi.DropDownItems.Add(buttonBackgroundMenu);
            buttonBackgroundMenu = new CustomMenuItem
            {
                Text = Language.None
            };
            buttonBackgroundMenu.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/background -ux", WindowControl.SelectedWindow,
                                                 null, 0, false, false, false);
            smi.DropDownItems.Add(buttonBackgroundMenu);

            smi.DropDownItems.Add(new ToolStripSeparator());

            buttonBackgroundMenu = new CustomMenuItem
            {
                Text = Language.Center,
                Checked = BackgroundImageLayout == ImageLayout.Center
            };
            buttonBackgroundMenu.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/background -uc", WindowControl.SelectedWindow,
                                                 null, 0, false, false, false);
            smi.DropDownItems.Add(buttonBackgroundMenu);
            buttonBackgroundMenu = new CustomMenuItem
            {
                Text = Language.Stretch,
                Checked = BackgroundImageLayout == ImageLayout.Stretch
            };
            buttonBackgroundMenu.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/background -ur", WindowControl.SelectedWindow,
                                                 null, 0, false, false, false);
            smi.DropDownItems.Add(buttonBackgroundMenu);
            buttonBackgroundMenu = new CustomMenuItem
            {
                Text = Language.Tile,
                Checked = BackgroundImageLayout == ImageLayout.Tile
            };
            buttonBackgroundMenu.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/background -ut", WindowControl.SelectedWindow,
                                                 null, 0, false, false, false);
            smi.DropDownItems.Add(buttonBackgroundMenu);
            buttonBackgroundMenu = new CustomMenuItem
            {
                Text = Language.Zoom,
                Checked = BackgroundImageLayout == ImageLayout.Zoom
            };
            buttonBackgroundMenu.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/background -uf", WindowControl.SelectedWindow,
                                                 null, 0, false, false, false);
            smi.DropDownItems.Add(buttonBackgroundMenu);

            buttonBackgroundMenu = new CustomMenuItem
            {
                Text = Language.None,
                Checked = BackgroundImageLayout == ImageLayout.None
            };
            buttonBackgroundMenu.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/background -un",
                                                 WindowControl.SelectedWindow, null, 0,
                                                 false, false, false);
            smi.DropDownItems.Add(buttonBackgroundMenu);
            ContextMenuStrip.Items.Add(smi);

            ContextMenuStrip.Items.Add(new ToolStripSeparator());
            // Background submenu for the toolbar itself. It mirrors the Buttons submenu but uses
            // the "-l" prefix, and Select takes its layout character from this strip's
            // BackgroundImageLayout.
            smi = new CustomMenuItem
            {
                Text = Language.Background
            };

            buttonBackgroundMenu = new CustomMenuItem
            {
                Text = Language.Select
            };
            buttonBackgroundMenu.Click += delegate
            {
                string fileName = Choose.SelectFile(MainForm.GetTopForm(Options.Options.MainForm), Backgrounds.ToolbarFile, "5");
                if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                    return;

                string temp = "/background -l" + Backgrounds.GetLayoutChar(BackgroundImageLayout) + " " + StringUtils.Qt(fileName);
                IRC.Scripting.Scripting.ExecuteAlias(temp, WindowControl.SelectedWindow, null, 0, false, false, false);
            };
            smi.DropDownItems.Add(buttonBackgroundMenu);
            buttonBackgroundMenu = new CustomMenuItem
            {
                Text = Language.None
            };
            buttonBackgroundMenu.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/background -lx", WindowControl.SelectedWindow,
                                                 null, 0, false, false, false);
            smi.DropDownItems.Add(buttonBackgroundMenu);

            smi.DropDownItems.Add(new ToolStripSeparator());

            CustomMenuItem tbbmiCenter = new CustomMenuItem
            {
                Text = Language.Center,
                Checked = BackgroundImageLayout == ImageLayout.Center
            };
            tbbmiCenter.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/background -lc", WindowControl.SelectedWindow,
                                                null, 0, false, false, false);
            CustomMenuItem tbbmiStretch = new CustomMenuItem
            {
                Text = Language.Stretch,
                Checked = BackgroundImageLayout == ImageLayout.Stretch
            };
            tbbmiStretch.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/background -lr", WindowControl.SelectedWindow,
                                                 null, 0, false, false, false);
            CustomMenuItem tbbmiTile = new CustomMenuItem
            {
                Text = Language.Tile,
                Checked = BackgroundImageLayout == ImageLayout.Tile
            };
            tbbmiTile.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/background -lt", WindowControl.SelectedWindow,
                                                null, 0, false, false, false);
            CustomMenuItem tbbmiZoom = new CustomMenuItem
            {
                Text = Language.Zoom,
                Checked = BackgroundImageLayout == ImageLayout.Zoom
            };
            tbbmiZoom.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/background -lf", WindowControl.SelectedWindow,
                                                 null, 0, false, false, false);
            CustomMenuItem tbbmiNone = new CustomMenuItem
            {
                Text = Language.None,
                Checked = BackgroundImageLayout == ImageLayout.None
            };
            tbbmiNone.Click += (s, ex) => IRC.Scripting.Scripting.ExecuteAlias("/background -ln", WindowControl.SelectedWindow,
                                                null, 0, false, false, false);
            smi.DropDownItems.Add(tbbmiCenter);
            smi.DropDownItems.Add(tbbmiStretch);
            smi.DropDownItems.Add(tbbmiTile);
            smi.DropDownItems.Add(tbbmiZoom);
            smi.DropDownItems.Add(tbbmiNone);
            ContextMenuStrip.Items.Add(smi);

            // Position submenu. Each side's handler returns at once if the bar is already docked
            // there. It then saves the side for the current mode only and joins the matching
            // ToolStripPanel next to whatever is already at its edge.
            smi = new CustomMenuItem
            {
                Text = Language.Position
            };
            CustomMenuItem dockTop = new CustomMenuItem
            {
                Text = Language.Top,
                Checked = MetaToolbarDockStyle == DockStyle.Top
            };

            dockTop.Click += (s, ex) =>
            {
                if (MetaToolbarDockStyle == DockStyle.Top)
                    return;
                if (Options.Options.MainForm.FullScreen)
                {
                    FullscreenToolbarDockside = DockStyle.Top;
                    Files.SaveConfig("Misc", "FullscreenToolbar", FullscreenToolbarDockside.ToString());
                }
                else
                {
                    ToolbarDockside = DockStyle.Top;
                    Files.SaveConfig("Misc", "DockTool", ToolbarDockside.ToString());
                }
                // Probes the top-left pixel of the top panel. If it finds nothing, or finds the
                // switchbar, the bar joins at row 0. Otherwise it joins below that control. For
                // example, a 24-pixel menubar found there puts the bar at y = 24.
                Control control = Options.Options.MainForm.ToolStripPanelTop.GetChildAtPoint(new Point(0, 0));
                Options.Options.MainForm.ToolStripPanelTop.Join(this, 0, control == null || control == Options.Options.MainForm.Switchbar ? 0 : control.Height);
            };
            smi.DropDownItems.Add(dockTop);
            CustomMenuItem dockLeft = new CustomMenuItem
            {
                Text = Language.Left,
                Checked = MetaToolbarDockStyle == DockStyle.Left
            };

            dockLeft.Click += (s, ex) =>
            {
                if (MetaToolbarDockStyle == DockStyle.Left)
                    return;
                if (Options.Options.MainForm.FullScreen)
                {
                    FullscreenToolbarDockside = DockStyle.Left;
                    Files.SaveConfig("Misc", "FullscreenToolbar", FullscreenToolbarDockside.ToString());
                }
                else
                {
                    ToolbarDockside = DockStyle.Left;
                    Files.SaveConfig("Misc", "DockTool", ToolbarDockside.ToString());
                }
                // Left-side version of the same rule, using the found control's Width as the x
                // offset.
                Control control = Options.Options.MainForm.ToolStripPanelLeft.GetChildAtPoint(new Point(0, 0));
                Options.Options.MainForm.ToolStripPanelLeft.Join(this, control == null || control == Options.Options.MainForm.Switchbar ? 0 : control.Width, 0);
            };
            smi.DropDownItems.Add(dockLeft);

            CustomMenuItem dockBottom = new CustomMenuItem
            {
                Text = Language.Bottom,
                Checked = MetaToolbarDockStyle == DockStyle.Bottom
            };

            dockBottom.Click += (s, ex) =>
            {
                if (MetaToolbarDockStyle == DockStyle.Bottom)
                    return;
                if (Options.Options.MainForm.FullScreen)
                {
                    FullscreenToolbarDockside = DockStyle.Bottom;
                    Files.SaveConfig("Misc", "FullscreenToolbar", FullscreenToolbarDockside.ToString());
                }
                else
                {
                    ToolbarDockside = DockStyle.Bottom;
                    Files.SaveConfig("Misc", "DockTool", ToolbarDockside.ToString());
                }
                // Probes the bottom row of the bottom panel. If nothing or the switchbar is found,
                // the bar joins at the panel's full height. Otherwise it joins at height minus the
                // control's height, for example 50 - 24 = 26.
                Control control = Options.Options.MainForm.ToolStripPanelBottom.GetChildAtPoint(new Point(0, Options.Options.MainForm.ToolStripPanelBottom.Height - 1));
                Options.Options.MainForm.ToolStripPanelBottom.Join(this, 0, control == null || control == Options.Options.MainForm.Switchbar ? Options.Options.MainForm.ToolStripPanelBottom.Height
                                    : Options.Options.MainForm.ToolStripPanelBottom.Height - control.Height);
            };
            smi.DropDownItems.Add(dockBottom);
            CustomMenuItem dockRight = new CustomMenuItem
            {
                Text = Language.Right,
                Checked = MetaToolbarDockStyle == DockStyle.Right
            };

            dockRight.Click += (s, ex) =>
            {
                if (MetaToolbarDockStyle == DockStyle.Right)
                    return;
                if (Options.Options.MainForm.FullScreen)
                {
                    FullscreenToolbarDockside = DockStyle.Right;
                    Files.SaveConfig("Misc", "FullscreenToolbar", FullscreenToolbarDockside.ToString());
                }
                else
                {
                    ToolbarDockside = DockStyle.Right;
                    Files.SaveConfig("Misc", "DockTool", ToolbarDockside.ToString());
                }
                // Right-side version, probing the rightmost column and subtracting the found
                // control's Width from the panel width.
                Control control = Options.Options.MainForm.ToolStripPanelRight.GetChildAtPoint(new Point(Options.Options.MainForm.ToolStripPanelRight.Width - 1, 0));
                Options.Options.MainForm.ToolStripPanelRight.Join(this, control == null || control == Options.Options.MainForm.Switchbar ? Options.Options.MainForm.ToolStripPanelRight.Width
                                    : Options.Options.MainForm.ToolStripPanelRight.Width - control.Width, 0);
            };
            smi.DropDownItems.Add(dockRight);
            ContextMenuStrip.Items.Add(smi);

            ContextMenuStrip.Items.Add(new ToolStripSeparator());
            smi = new CustomMenuItem
            {
                Text = Language.Customize
            };
            // Opens the customize dialog. While it is open, EditToolbar is non-null, which enables
            // dragging, shows all media buttons and widens margins.
            smi.Click += Options.Options.MainForm.OpenEditTToolbar;
            ContextMenuStrip.Items.Add(smi);

            ContextMenuStrip.Items.Add(new ToolStripSeparator());

            smi = new CustomMenuItem
            {
                Text = Language.LockBars,
                Checked = General.LockToolbars
            };
            // Checked when General.LockToolbars is set. The click passes its sender and arguments
            // on to MainForm.ToggleBars.
            smi.Click += (s, ex) => MainForm.ToggleBars(s, ex);
            ContextMenuStrip.Items.Add(smi);

            ContextMenuStrip.Items.Add(new ToolStripSeparator());

            smi = new CustomMenuItem
            {
                Text = Language.ChangeFont
            };
            smi.Click += ChangeFont;
            ContextMenuStrip.Items.Add(smi);

            ContextMenuStrip.Items.Add(new ToolStripSeparator());

            smi = new CustomMenuItem
            {
                Text = Language.HideToolbar
            };
            smi.Click += Options.Options.MainForm.HideToolbar;
            ContextMenuStrip.Items.Add(smi);
        }

        /// <summary>
        /// The border is drawn after the base paint so it sits on top of the items. Its shape
        /// depends on the current dock side.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            General.DrawToolstripBorder(this, MetaToolbarDockStyle, e.Graphics);
        }

        #endregion
        #region Event Handlers

        /// <summary>
        /// Brings the DCC transfer monitor panel into view.
        /// </summary>
        private static void OnTsb4OnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.DockManager.EnsureVisible(Options.Options.MainForm.DockManager.TransferMonitor);
        }

        /// <summary>
        /// SelectedWindow is either a single key or two parts joined by '¦'. With two parts, the
        /// second is used as the server key, otherwise the whole string is. For example,
        /// "#chan¦srv1" looks up "srv1". It does nothing unless that server exists and is
        /// connected. One channel list form per server name is created on first use and reused
        /// afterwards, restored if minimized and then focused.
        /// </summary>
        private static void OnTsb23OnClick(object sender, EventArgs e)
        {
            Server s = null;
            string[] tag = WindowControl.SelectedWindow.Split('¦');
            if (tag.Length == 2)
            {
                if (Options.Options.MainForm.IrcCore.Servers.ContainsKey(tag[1]))
                {
                    s = Options.Options.MainForm.IrcCore.Servers[tag[1]];
                }
            }
            else
            {
                if (Options.Options.MainForm.IrcCore.Servers.ContainsKey(tag[0]))
                {
                    s = Options.Options.MainForm.IrcCore.Servers[tag[0]];
                }
            }
            if (s == null || !s.IsConnected)
                return;

            if (!Options.Options.MainForm.ChannelList.ContainsKey(s.Name))
            {
                Options.Options.MainForm.ChannelList.Add(s.Name, new ChannelListForm(s, 1));
            }
            if (Options.Options.MainForm.ChannelList[s.Name].WindowState == FormWindowState.Minimized)
            {
                Options.Options.MainForm.ChannelList[s.Name].WindowState = FormWindowState.Normal;
            }
            Options.Options.MainForm.ChannelList[s.Name].Focus();
        }

        /// <summary>
        /// The window-layout buttons (tsb6 here, tsb7 and tsb8 below) arrange the MDI children
        /// through LayoutMdi.
        /// </summary>
        private static void OnTsb6OnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.LayoutMdi(MdiLayout.Cascade);
        }

        /// <summary>
        /// The media buttons tsb11 to tsb16 each run one fixed alias against the selected window,
        /// leaving the player handling to the scripting layer.
        /// </summary>
        private static void OnTsb16OnClick(object sender, EventArgs e)
        {
            IRC.Scripting.Scripting.ExecuteAlias("/np", WindowControl.SelectedWindow, null, 0, false, false, false);
        }

        private static void OnTsb15OnClick(object sender, EventArgs e)
        {
            IRC.Scripting.Scripting.ExecuteAlias("/wnext", WindowControl.SelectedWindow, null, 0, false, false, false);
        }

        private static void OnTsb14OnClick(object sender, EventArgs e)
        {
            IRC.Scripting.Scripting.ExecuteAlias("/wstop", WindowControl.SelectedWindow, null, 0, false, false, false);
        }

        private static void OnTsb13OnClick(object sender, EventArgs e)
        {
            IRC.Scripting.Scripting.ExecuteAlias("/wpause", WindowControl.SelectedWindow, null, 0, false, false, false);
        }

        private static void OnTsb12OnClick(object sender, EventArgs e)
        {
            IRC.Scripting.Scripting.ExecuteAlias("/wplay", WindowControl.SelectedWindow, null, 0, false, false, false);
        }

        private static void OnTsb11OnClick(object sender, EventArgs e)
        {
            IRC.Scripting.Scripting.ExecuteAlias("/wprev", WindowControl.SelectedWindow, null, 0, false, false, false);
        }

        /// <summary>
        /// Starts the file returned by GetWinampFile, but only if that file exists. Any exception
        /// from Process.Start is discarded.
        /// </summary>
        private static void OnTsb10OnClick(object sender, EventArgs e)
        {
            if (File.Exists(MediaPlayers.NowPlaying.GetWinampFile()))
            {
                try {
                    Process.Start(MediaPlayers.NowPlaying.GetWinampFile());
                }
                catch {}
            }
        }

        private static void OnTsb8OnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.LayoutMdi(MdiLayout.TileVertical);
        }

        private static void OnTsb7OnClick(object sender, EventArgs e)
        {
            Options.Options.MainForm.LayoutMdi(MdiLayout.TileHorizontal);
        }

        /// <summary>
        /// If no server window exists, one is opened first. After that it acts on the selected
        /// window's server: a connected server is disconnected with its quit message, asking first
        /// when AskForDisconnect is set, and a server that is not connected is reconnected. If the
        /// selected window has no server, the method stops after the optional open.
        /// </summary>
        private static void ConnectionIcon(object sender, EventArgs e)
        {
            bool connected = false;

            foreach (FormWindow window in WindowControl.Windows)
            {
                if (window.WindowType == WindowType.Server)
                {
                    connected = true;
                }
            }
            if (!connected)
            {
                Options.Options.MainForm.OpenServerWin();
            }

            FormWindow currentWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (currentWindow == null || currentWindow.Server == null)
                return;

            if (Options.Options.MainForm.IrcCore.IsConnected(currentWindow.Server.Name))
            {
                if (General.AskForDisconnect)
                {
                    if (RtlAwareBox.Show(Language.AreYouSureYouWantToDisconnectFromThisServer, Language.Warning,
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                    {
                        Options.Options.MainForm.IrcCore.Disconnect(currentWindow.Server.Name, true,
                            Options.Options.GetQuitMessage(currentWindow.Server));
                    }
                }
                else
                {
                    Options.Options.MainForm.IrcCore.Disconnect(currentWindow.Server.Name, true,
                        Options.Options.GetQuitMessage(currentWindow.Server));
                }
            }
            else
            {
                Options.Options.MainForm.IrcCore.Reconnect(currentWindow.Server.Name);
            }
        }

        /// <summary>
        /// Starts a drag only for a left-button press while the edit dialog is open. The item
        /// itself is the drag data that OnDragDrop looks for.
        /// </summary>
        private static void ToolstripItemMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            if (Options.Options.MainForm.EditToolbar == null)
                return;

            ToolStripItem item = sender as ToolStripItem;
            if (item == null)
                return;
            item.DoDragDrop(item, DragDropEffects.All);
        }

        /// <summary>
        /// Opens the font dialog in toolbar mode. The fixed name, size and style arguments are the
        /// dialog's defaults, and the statics are the current values.
        /// </summary>
        private static void ChangeFont(object sender, EventArgs e)
        {
            new CustomFontDialog(MainForm.GetTopForm(Options.Options.MainForm), null, CustomFontDialog.FontDialogType.Toolbar,
                true, false, "Microsoft Sans Serif", 8, FontStyle.Regular,
                ToolbarFont, ToolbarFontSize, ToolbarFontStyle).Show(MainForm.GetTopForm(Options.Options.MainForm));
        }

        /// <summary>
        /// Dragging any bar can change which edges they share, so the padding of all three bars is
        /// recomputed, each with its own current dock side.
        /// </summary>
        private void OnEndDrag(object sender, EventArgs e)
        {
            General.UpdatePadding(Options.Options.MainForm.Menubar, Menubar.MetaMenubarDockSide);
            General.UpdatePadding(this, MetaToolbarDockStyle);
            General.UpdatePadding(Options.Options.MainForm.Switchbar, Switchbar.MetaSwitchbarDockSide);
        }

        /// <summary>
        /// Removes the item whose Name is stored in the menu entry's Tag. In edit mode, the removed
        /// item is handed to the edit dialog's toolbar so it can be dragged back later. Otherwise
        /// the layout is saved here, because removing an item does not raise ItemAdded.
        /// </summary>
        private void Toolstrip2RemoveItem(object sender, EventArgs e)
        {
            CustomMenuItem item = (CustomMenuItem) sender;
            if (item == null)
                return;

            ToolStripItem remItem = null;
            if (Items.ContainsKey(item.Tag.ToString()))
            {
                remItem = Items[item.Tag.ToString()];
                Items.RemoveByKey((item.Tag.ToString()));
            }

            if (Options.Options.MainForm.EditToolbar != null)
            {
                if (remItem != null)
                    Options.Options.MainForm.EditToolbar.Toolbar.Items.Add(remItem);
            }
            else
                SaveToolbar();
        }

        /// <summary>
        /// Saves the whole layout after each add, except during first load and while the edit
        /// dialog is open. This stops the many adds done by SetDefaults and LoadToolbar during
        /// those phases from rewriting the configuration each time.
        /// </summary>
        private void ToolStrip2ItemAdded(object sender, ToolStripItemEventArgs e)
        {
            if (Options.Options.MainForm.EditToolbar != null || Options.Options.FirstLoad)
                return;

            SaveToolbar();
        }

        /// <summary>
        /// Flips the history setting. Turning it off empties the search box's drop-down list at
        /// once.
        /// </summary>
        private void ToggleSearchHistory(object sender, EventArgs e)
        {
            Options.Options.ToolbarSearchHistory = !Options.Options.ToolbarSearchHistory;

            if (!Options.Options.ToolbarSearchHistory)
                tsb18.Items.Clear();
        }

        /// <summary>
        /// Searches with the trimmed, URI-escaped text in the engine chosen by the lowercased
        /// setting. For example, "cats &amp; dogs" becomes "cats%20%26%20dogs". An unrecognised
        /// engine opens nothing, but history handling still runs. With history on, the term is
        /// moved to the top of the list without duplicates. With history off, the list is emptied.
        /// The box is cleared afterwards.
        /// </summary>
        private void ToolStripSplitButton1Click(object sender, EventArgs e)
        {
            string searchText = tsb18.Text.Trim();
            if (string.IsNullOrEmpty(searchText))
                return;

            string query = Uri.EscapeDataString(searchText);

            switch (Options.Options.SearchEngine.ToLowerInvariant()) {
                case "google":
                    Files.OpenLink(string.Format("https://www.google.com/search?q={0}", query));
                    break;
                case "yahoo":
                    Files.OpenLink(string.Format("https://search.yahoo.com/search?p={0}", query));
                    break;
                case "bing":
                    Files.OpenLink(string.Format("https://www.bing.com/search?q={0}", query));
                    break;
                case "wikipedia":
                    Files.OpenLink(string.Format("https://en.wikipedia.org/wiki/Special:Search?search={0}&fulltext=fulltext", query));
                    break;
                case "duckduckgo":
                    Files.OpenLink(string.Format("https://duckduckgo.com/?q={0}", query));
                    break;
            }

            if (Options.Options.ToolbarSearchHistory)
            {
                if (tsb18.Items.Contains(searchText))
                    tsb18.Items.Remove(searchText);

                tsb18.Items.Insert(0, searchText);
            }
            else
            {
                tsb18.Items.Clear();
            }
            tsb18.Text = string.Empty;
        }

        /// <summary>
        /// Shows the clicked entry's icon and stores its lowercased text as the engine, so the
        /// setting is saved in the same form that the search switches compare against.
        /// </summary>
        private void ChangeSearchEngine(object sender, ToolStripItemClickedEventArgs e)
        {
            tsb19.Image = e.ClickedItem.Image;
            Options.Options.SearchEngine = e.ClickedItem.Text.ToLower();
            Files.SaveConfig("Misc", "SearchEngine", Options.Options.SearchEngine);
        }

        /// <summary>
        /// Runs the same search as the split button when Enter is pressed. The switch compares the
        /// stored value as it is, so it depends on SearchEngine already being lowercase, as
        /// ChangeSearchEngine saves it. With history off, the list is left as it is.
        /// </summary>
        private void Tsb18KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            string searchText = tsb18.Text.Trim();
            if (string.IsNullOrEmpty(searchText))
                return;

            string query = Uri.EscapeDataString(searchText);

            switch (Options.Options.SearchEngine) {
                case "google":
                    Files.OpenLink(string.Format("https://www.google.com/search?q={0}", query));
                    break;
                case "yahoo":
                    Files.OpenLink(string.Format("https://search.yahoo.com/search?p={0}", query));
                    break;
                case "bing":
                    Files.OpenLink(string.Format("https://www.bing.com/search?q={0}", query));
                    break;
                case "wikipedia":
                    Files.OpenLink(string.Format("https://en.wikipedia.org/wiki/Special:Search?search={0}&fulltext=fulltext", query));
                    break;
                case "duckduckgo":
                    Files.OpenLink(string.Format("https://duckduckgo.com/?q={0}", query));
                    break;
            }

            if (Options.Options.ToolbarSearchHistory)
            {
                if (tsb18.Items.Contains(searchText))
                    tsb18.Items.Remove(searchText);

                tsb18.Items.Insert(0, searchText);
            }
            tsb18.Text = string.Empty;
        }

        /// <summary>
        /// Finds the item's position with a linear scan using Equals. It returns 0 when the item is
        /// not in Items, so a drop then inserts at the front.
        /// </summary>
        private int FindIndex(IDisposable toolStripItem)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Equals(toolStripItem))
                    return i;
            }
            return 0;
        }
        #endregion
    }
}
