/*
 * Draws and drives a self-painted list of nicks beside a chat window, or of lines with inline
 * formatting codes in custom windows. It handles mouse, keyboard and type-ahead selection, a
 * scroll bar, timed auto-hide and auto-show, a script-built context menu, file drops onto nicks
 * and an optional panel of script buttons. Items live in a SortedNickList, and the selection is
 * kept beside it as index lists plus SelectedIndex and FocusIndex; most selection edits end in
 * SyncSelection, which raises OnSelectionChanged and mirrors the state between a window's nicklist
 * and the docked one. CreateFont must run before rows are measured or painted, because it sets the
 * font handles and the row height; OnResize then reallocates the off-screen buffer and the scroll
 * range. OnPaint draws the visible rows into that buffer through a GDI device context and renders
 * it in one step, while static option properties apply each change to every open nicklist and to
 * the docked one.
 */
using ZensaLix.GUI.Accessibility;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.Options;
using Shortcuts = ZensaLix.Options.Shortcuts;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// Each instance is created with the FormWindow that owns it, and the control paints everything
    /// itself, so every visual change has to end in Invalidate or a direct repaint. When the owner
    /// is a ThemeManager the control works as a preview: it reads colors and options from the theme
    /// manager and recognises the demo item names "$me", "idle" and "away".
    /// </summary>
    internal sealed class NicklistBox : Control
    {
        /// <summary>
        /// One entry of the button panel. Name becomes the button caption, and CoreScript is run
        /// through Scripting.OnEvent when that button is clicked, with the prefix-stripped selected
        /// nicks as parameters.
        /// </summary>
        internal struct NicklistButton
        {
            internal string Name;
            internal CoreScript CoreScript;
        }

        #region "Fields"

        /// <summary>
        /// Global nicklist font. SetFont writes all three values together, and UpdateFonts pushes
        /// them to every nicklist that does not use a custom font.
        /// </summary>
        internal static string NicklistFont = "Verdana";
        internal static int NicklistFontSize = 9;
        internal static FontStyle NicklistFontStyle = FontStyle.Regular;
        /// <summary>
        /// When false, the own nick's rank symbol is drawn in the own-nick color instead of the
        /// rank's prefix color, provided NicklistColorPrefix is on.
        /// </summary>
        internal static bool NicklistYouFollow = true;
        internal static WindowOptions.NicklistPos NicklistDefaultPos = WindowOptions.NicklistPos.Right;
        /// <summary>
        /// When true, rank symbols get their own per-rank prefix color; when false the symbol
        /// shares the color of the nick beside it.
        /// </summary>
        internal static bool NicklistColorPrefix = true;
        /// <summary>
        /// Shared by every instance. AddButtons lays out one button per entry and builds no panel
        /// at all when the list is empty.
        /// </summary>
        internal static List<NicklistButton> NicklistButtonsList = new List<NicklistButton>();
        /// <summary>
        /// Identifier template evaluated for the hovered nick in OnMouseMove; the script's message
        /// fields are set to the prefix-stripped nick before evaluation.
        /// </summary>
        internal static string TooltipText = "$1";
        /// <summary>
        /// Font styles per rank, chosen in OnPaint from the mode letter of the item's prefix: H for
        /// 'h', O for 'o', V for 'v', Po for 'a', Ow for 'q', U for users without a rank, Y for the
        /// own nick and W for the rank symbol itself. A matched color rule with a non-regular style
        /// replaces the chosen one.
        /// </summary>
        internal static FontStyle NicklistH;
        internal static FontStyle NicklistO;
        internal static FontStyle NicklistU;
        internal static FontStyle NicklistV;
        internal static FontStyle NicklistW;
        internal static FontStyle NicklistY;
        internal static FontStyle NicklistOw;
        internal static FontStyle NicklistPo;
        internal static int NicklistSort;
        /// <summary>
        /// Palette indexed by numeric colors stored on items, by matched color rules, by random
        /// nick colors and by the inline color codes handled in PaintColors. GetMessageColor falls
        /// back to white for indexes past its end.
        /// </summary>
        internal static List<Color> NickListColors = new List<Color>();
        internal static bool NicklistShowButtons;
        /// <summary>
        /// When true, a plain left click toggles a row like Ctrl+click, and Space keeps the current
        /// selection instead of collapsing it to the focused row.
        /// </summary>
        internal static bool NicklistMultiSelect;
        /// <summary>
        /// When true, rows with a recognised rank are drawn without their prefix symbol, starting
        /// at the second character of the item text.
        /// </summary>
        internal static bool NicklistStripPrefix;
        internal static bool NicklistAutoHide;
        internal static bool ShowTooltip;
        /// <summary>
        /// When true, the edge hit-test in WndProc is skipped, so the default message handling
        /// decides what the control's edge does.
        /// </summary>
        internal static bool LockNicklist;
        internal static bool AutoExpand;
        /// <summary>
        /// Allows extending the selection by moving the pointer with the left button held; read by
        /// MouseSelect.
        /// </summary>
        internal static bool MouseDragSelect = true;
        /// <summary>
        /// When true, a one-pixel line in the horizontal-line color is drawn at the top of each
        /// painted row.
        /// </summary>
        internal static bool DrawLines;
        internal static CsList IncludeAutohide = new CsList();
        internal static CsList ExcludeAutohide = new CsList();
        /// <summary>
        /// Backing fields for the static properties below; each setter applies a changed value to
        /// all open nicklists.
        /// </summary>
        private static bool prioritizeHeight;
        private static bool showUserCount;
        private static string userCountText = string.Empty;
        private static int extraheight;
        private static int autoHideInterval = 800;
        private static bool useHostname;
        /// <summary>
        /// Scroll bar mode: 0 shows the bar whenever items overflow, 2 turns on the bar's own
        /// auto-hide so wheel scrolling or the pointer near the right edge reveals it, and any
        /// other value leaves it hidden.
        /// </summary>
        private static int showScrollbar;
        /// <summary>
        /// Indices of the selected items, kept sorted. Entries can point at rows that have since
        /// gone, so the readers below that index items with them bound-check first.
        /// </summary>
        private readonly SortedIntList selectedIndices = new SortedIntList();
        /// <summary>
        /// Indices fixed by releasing the button with Ctrl held (filled in OnMouseUp); MouseSelect
        /// does not deselect them when a drag shrinks its range.
        /// </summary>
        private readonly List<int> ctrlIndices = new List<int>();
        /// <summary>
        /// Nick items; the list keeps a back reference to this control, set in the constructor.
        /// </summary>
        private readonly SortedNickList items = new SortedNickList();
        private readonly BufferedGraphicsContext bufferedGraphicsContext;
        /// <summary>
        /// Used only by the DrawString path of PaintString, which runs when the OS major version is
        /// 4 or lower.
        /// </summary>
        private readonly StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
        /// <summary>
        /// Child scroll bar whose Value is the index of the first visible row. Maximum is the item
        /// count and LargeChange the visible row count plus one, both set by NicklistChanged and
        /// OnResize.
        /// </summary>
        private readonly ScrollbarFix scrollBar;
        /// <summary>
        /// Per-nick icon images registered through AddIcon, looked up by prefix-stripped nick
        /// without regard to case; outside theme-manager mode they are used before any rule-based
        /// icon.
        /// </summary>
        private readonly Dictionary<string, Image> icons = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// True when the owner is a ThemeManager; it switches colors to the theme manager's table,
        /// hard-codes the rank symbols and disables the context menu.
        /// </summary>
        private readonly bool themeManager;
        private NicklistAccessibleObject nicklistAccessibleObject;
        private FormWindow formWindow;

        /// <summary>
        /// GDI font handles for the eight combinations of regular, bold, italic and underline, made
        /// by CreateFont and selected in MeasureString. MemoryCleanup releases them through Fonts
        /// using the same font, size and style keys.
        /// </summary>
        private IntPtr style1;
        private IntPtr style2;
        private IntPtr style3;
        private IntPtr style4;
        private IntPtr style5;
        private IntPtr style6;
        private IntPtr style7;
        private IntPtr style8;
        private ToolTip toolTip;

        /// <summary>
        /// Font currently built into the style handles; fontStyle is also the base style
        /// PaintColors returns to on a reset code.
        /// </summary>
        private string font;
        private int fontSize;
        private FontStyle fontStyle;
        /// <summary>
        /// Off-screen surface every frame is drawn into; it is replaced in OnResize and copied to
        /// the screen at the end of OnPaint.
        /// </summary>
        private BufferedGraphics bufferedGraphics;
        /// <summary>
        /// Row height in pixels, from the font's text metrics plus ExtraHeight; the 10 only holds
        /// until CreateFont runs.
        /// </summary>
        private int itemHeight = 10;
        private int avgCharacterWidth = 9;
        /// <summary>
        /// Type-ahead state for OnKeyPress: time of the last key, the typed word, the last
        /// character, the last nick matched (prefix-stripped) and the word that nick was matched
        /// for.
        /// </summary>
        private int lastTick;
        /// <summary>
        /// Anchor row for Shift range selection and for drag selection in MouseSelect.
        /// </summary>
        private int lastClickIndex;
        private string nickmatch = string.Empty;
        private string lastnickchar = string.Empty;
        private string lastNick = string.Empty;
        private string lastCheck = string.Empty;
        /// <summary>
        /// Row under the pointer at the last mouse move, so a drag only reselects when the row
        /// changes; -1 after the pointer leaves.
        /// </summary>
        private int lastMouseMoveIndex = -1;
        /// <summary>
        /// True while the left button is held over the list; it enables drag selection and
        /// suppresses tooltips.
        /// </summary>
        private bool mousedown;
        private bool autoHide;
        /// <summary>
        /// Set by a double-click so the OnMouseUp that follows does not also raise the custom
        /// window's single-click event.
        /// </summary>
        private bool doubleclick;
        /// <summary>
        /// Set by CreateFont from the font name; MeasureString widens italic text for these fonts.
        /// </summary>
        private bool fixedsys;
        private bool fixedsysExcel;
        private bool defaultDock = true;
        private bool off;
        private bool useCustomFont;
        /// <summary>
        /// Border widths on each side of the client area, measured in WmNccalcsize and used by
        /// WmNcpaint to keep the client area out of the border painting.
        /// </summary>
        private NativeMethods.Rect borderRect;
        /// <summary>
        /// Direction of the drag auto-scroll driven by scrollTimer: true scrolls up, false scrolls
        /// down.
        /// </summary>
        private bool scrollTimerUp;
        /// <summary>
        /// SelectedIndex is the primary selected row and FocusIndex the keyboard cursor; both are
        /// -1 when there is none. toolTipIndex is the row whose tooltip is showing.
        /// </summary>
        private int selectedIndex = -1;
        private int focusIndex = -1;
        private int toolTipIndex = -1;
        /// <summary>
        /// Ticks every 50 ms while a drag holds the pointer in the first or last row band, moving
        /// the selection one row further each time.
        /// </summary>
        private readonly Timer scrollTimer = new Timer();
        /// <summary>
        /// Created on first use by StartAutoHide and StartAutoShow; blockShow lets other code veto
        /// a pending auto-show.
        /// </summary>
        private System.Windows.Forms.Timer hideTimer;
        private System.Windows.Forms.Timer showTimer;
        private bool blockShow;
        private TextBoxFix textBoxFix;

        #endregion

        #region "Events"

        internal delegate void SelectionChanged();

        /// <summary>
        /// Raised at the start of every SyncSelection call, before it checks whether the selection
        /// should be mirrored to the other nicklist.
        /// </summary>
        internal event SelectionChanged OnSelectionChanged;

        #endregion

        #region "Methods -> Constructor"

        /// <summary>
        /// The scroll bar, context menu and buffer are set up here, but no font handles exist yet:
        /// CreateFont has to be called before rows can be measured or painted with the chosen font.
        /// </summary>
        internal NicklistBox(FormWindow formWindow)
        {
            toolTip = new ToolTip();

            this.formWindow = formWindow;
            items.NicklistBox = this;

            // Decided once from the constructor argument; assigning FormWindow later does not
            // change it.
            themeManager = this.formWindow is ThemeManager;
            AllowDrop = true;
            // Goes through the overridden Dock setter, which also makes the control visible.
            Dock = DockStyle.Right;
            
            scrollBar = new ScrollbarFix();
            scrollBar.Parent = this;
            scrollBar.Visible = false;
            scrollBar.SmallChange = 1;
            scrollBar.ValueChanged += ScrollValueChanged;
            scrollBar.Minimum = 0;
            // In mode 2 of ShowScrollbar the bar hides itself until revealed.
            scrollBar.AutoHide = showScrollbar == 2;
            scrollBar.MouseLeave += OnMouseLeave;

            scrollBar.Width = SystemInformation.VerticalScrollBarWidth;
            // While the pointer is over the scroll bar the list is not hidden. Leaving the bar
            // restarts the hide timer, unless the context menu is open.
            scrollBar.MouseEnter += (a, b) => StopAutoHide();
            scrollBar.MouseLeave += (a, b) =>
            {
                if (!autoHide || ContextMenuStrip.Visible)
                    return;
                StartAutoHide();
            };
           
            BackColor = Color.White;
            ForeColor = Color.Black;

            scrollTimer.Tick += ScrollTimerOnTick;
            scrollTimer.Interval = 50;

            TabIndex = 43;

            // Trailing spaces are measured and text never wraps, matching the single-line rows of
            // the DrawString path.
            stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            stringFormat.FormatFlags |= StringFormatFlags.NoWrap;

            // The menu is emptied and rebuilt by ContextMenuStripOnOpening every time it opens.
            ContextMenuStrip = new CustomContextMenu();
            ContextMenuStrip.Opening += ContextMenuStripOnOpening;

            // All painting goes through the control's own BufferedGraphics, so the framework's
            // double buffering is turned off. Opaque, together with the empty OnPaintBackground,
            // skips the background erase.
            DoubleBuffered = false;
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
            SetStyle(ControlStyles.DoubleBuffer, false);
            UpdateStyles();

            // Starts with a 10 by 10 cap; OnResize raises MaximumBuffer to the row area before
            // each reallocation.
            bufferedGraphicsContext = new BufferedGraphicsContext();
            bufferedGraphicsContext.MaximumBuffer = new Size(10, 10);
            using (var g = CreateGraphics())
            {
                // The size is clamped to at least 1 by 1 because the control may not have been
                // laid out yet; OnResize allocates the real buffer later.
                var r = new Rectangle(ClientRectangle.Location,
                    new Size(ClientRectangle.Width < 1 ? 1 : ClientRectangle.Width,
                        ClientRectangle.Height < 1 ? 1 : ClientRectangle.Height));
                bufferedGraphics = bufferedGraphicsContext.Allocate(g, r);
            }
            Drawing.ResetGraphics(bufferedGraphics.Graphics);
            // Width comes from the global nicklist size option; the height of 200 only lasts until
            // docking resizes the control.
            Size = new Size(WindowOptions.NicklistSize, 200);
            ClientSize = new Size(WindowOptions.NicklistSize, 200);
        }
        
        /// <summary>
        /// Runs Dispose(false), which still releases the cached font handles through MemoryCleanup.
        /// </summary>
        ~NicklistBox()
        {
            Dispose(false);
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// DockStyle.None is never stored: it hides the control and docks it Right, so a later Dock
        /// assignment shows it again in a real position.
        /// </summary>
        public override DockStyle Dock
        {
            get { return base.Dock; }
            set
            {
                if (value == DockStyle.None)
                {
                    Visible = false;
                    base.Dock = DockStyle.Right;
                }
                else
                {
                    Visible = true;
                    base.Dock = value;
                }
            }
        }

        /// <summary>
        /// The background image is composed over BackColor, so it is rebuilt only when the color
        /// actually changes.
        /// </summary>
        public new Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                if (value != base.BackColor)
                {
                    base.BackColor = value;
                    ResizeBackgroundImage();
                }
                else
                    base.BackColor = value;
            }
        }

        /// <summary>
        /// Clearing the image also resets the drawing settings of the off-screen buffer.
        /// </summary>
        private new Image BackgroundImage
        {
            get { return base.BackgroundImage; }
            set
            {
                base.BackgroundImage = value;
                if (value == null)
                    Drawing.ResetGraphics(bufferedGraphics.Graphics);
            }
        }

        internal bool BlockShow
        {
            get { return blockShow; }
            set { blockShow = value; }
        }

        /// <summary>
        /// Created on first access and then reused, so the framework and other callers get the same
        /// accessible object.
        /// </summary>
        internal NicklistAccessibleObject NicklistAccessibleObject => nicklistAccessibleObject ?? (nicklistAccessibleObject = new NicklistAccessibleObject(this));

        internal FormWindow FormWindow
        {
            get { return formWindow; }
            set { formWindow = value; }
        }

        /// <summary>
        /// Changing it resets the cached nick colors of every user on every server, holding each
        /// user table's SyncRoot while walking it.
        /// </summary>
        internal static bool UseHostname
        {
            get { return useHostname; }
            set
            {
                if (value == useHostname)
                    return;
                useHostname = value;
                foreach (var serv in Options.Options.MainForm.IrcCore.Servers.Values)
                {
                    lock (serv.Users.SyncRoot)
                    {
                        foreach (var user in serv.Users.Values)
                            user.ResetNickColors();
                    }
                }
            }
        }

        internal static bool PrioritizeHeight
        {
            get { return prioritizeHeight; }
            set
            {
                if (value == prioritizeHeight) return;

                prioritizeHeight = value;

                // Windows without a nicklist are left untouched.
                foreach (var window in WindowControl.Windows)
                {
                    if (window.Nicklist == null)
                        continue;

                    var editbox = window.Editbox != null ? window.Editbox : null;
                    var topicbox = window.TopicBox != null ? window.TopicBox : null;
                    var nicklistbox = window.Nicklist != null ? window.Nicklist : null;

                    if (editbox != null)
                        window.Controls.Remove(editbox);
                    if (topicbox != null)
                        window.Controls.Remove(topicbox);
                    window.Controls.Remove(nicklistbox);

                    // WinForms docks controls starting from the end of the Controls collection, so
                    // the control added last is docked first. Adding the nicklist last lets it
                    // take the full height of the window, while adding it first makes it share the
                    // height with the editbox and topic box.
                    if (prioritizeHeight)
                    {
                        if (editbox != null)
                            window.Controls.Add(editbox);
                        if (topicbox != null)
                            window.Controls.Add(topicbox);
                        window.Controls.Add(nicklistbox);
                    }
                    else
                    {
                        window.Controls.Add(nicklistbox);
                        if (editbox != null)
                            window.Controls.Add(editbox);
                        if (topicbox != null)
                            window.Controls.Add(topicbox);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes a changed interval into the hide timer of every window that has a nicklist.
        /// </summary>
        internal static int AutoHideInterval
        {
            get { return autoHideInterval; }
            set
            {
                if (value == autoHideInterval)
                    return;
                autoHideInterval = value;
                foreach (
                    var w in
                    WindowControl.Windows.Where(
                        w => w.Nicklist != null))
                {
                    w.Nicklist.UpdateAutoHideInterval();
                }
            }
        }

        /// <summary>
        /// The user count header changes BorderTop, so every channel nicklist and the docked one
        /// rerun OnResize to rebuild the buffer and scroll range.
        /// </summary>
        internal static bool ShowUserCount
        {
            get { return showUserCount;}
            set
            {
                if (value == showUserCount) return;

                showUserCount = value;

                foreach (var window in WindowControl.Windows)
                {
                    if (window.WindowType == WindowType.Channel && window.Nicklist != null)
                        window.Nicklist.OnResize(EventArgs.Empty);
                }
                
                Options.Options.MainForm.DockManager.NicklistBox.OnResize(EventArgs.Empty);
            }
        }

        /// <summary>
        /// A new template changes the header text, so the same resize pass runs and the header is
        /// repainted.
        /// </summary>
        internal static string UserCountText
        {
            get { return userCountText; }
            set
            {
                if (value == userCountText) return;

                userCountText = value;

                foreach (var window in WindowControl.Windows)
                {
                    if (window.WindowType == WindowType.Channel && window.Nicklist != null)
                        window.Nicklist.OnResize(EventArgs.Empty);
                }

                Options.Options.MainForm.DockManager.NicklistBox.OnResize(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The new value is stored before the comparison. When it differs, every window's nicklist
        /// and the docked one get the bar visibility and auto-hide flag for the new mode (see
        /// showScrollbar).
        /// </summary>
        internal static int ShowScrollbar
        {
            get { return showScrollbar; }
            set
            {
                var prev = showScrollbar;
                showScrollbar = value;
                if (prev == value)
                    return;
                foreach (
                    var w in
                    WindowControl.Windows.Where(
                        w => w.Nicklist != null))
                {
                    w.Nicklist.scrollBar.Visible = showScrollbar == 0;
                    w.Nicklist.scrollBar.AutoHide = showScrollbar == 2;
                }
                Options.Options.MainForm.DockManager.NicklistBox.scrollBar.Visible = showScrollbar == 0;
                Options.Options.MainForm.DockManager.NicklistBox.scrollBar.AutoHide = showScrollbar == 2;
            }
        }

        /// <summary>
        /// CreateFont computes the row height as the font height plus this value, so every nicklist
        /// rebuilds its font with its current name, size and style. PaintString shifts text down by
        /// half of it.
        /// </summary>
        internal static int ExtraHeight
        {
            get { return extraheight; }
            set
            {
                if (extraheight == value)
                    return;
                extraheight = value;
                foreach (var window in WindowControl.Windows)
                {
                    if (window.Nicklist != null)
                        window.Nicklist.CreateFont(window.Nicklist.font, window.Nicklist.fontSize, window.Nicklist.fontStyle);
                }
                Options.Options.MainForm.DockManager.NicklistBox.CreateFont(Options.Options.MainForm.DockManager.NicklistBox.font, Options.Options.MainForm.DockManager.NicklistBox.fontSize,
                    Options.Options.MainForm.DockManager.NicklistBox.fontStyle);
            }
        }

        /// <summary>
        /// Turning auto-hide on hides the control at once; turning it off shows it.
        /// </summary>
        internal bool AutoHide
        {
            get { return autoHide; }
            set
            {
                autoHide = value;
                Visible = !autoHide;
            }
        }

        internal SortedNickList Items => items;

        internal bool UseCustomFont
        {
            get { return useCustomFont; }
            set { useCustomFont = value; }
        }

        internal string CustomFont => font;

        internal int CustomFontSize => fontSize;

        internal FontStyle CustomFontStyle => fontStyle;

        internal TextBoxFix SearchBox => textBoxFix;

        internal bool Sorted
        {
            get { return items.Sorted; }
            set { items.Sorted = value; }
        }

        internal bool IgnoreCase
        {
            set { items.IgnoreCase = value; }
        }

        internal bool DefaultDock
        {
            get { return defaultDock; }
            set { defaultDock = value; }
        }

        internal int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; }
        }

        internal int FocusIndex
        {
            get { return focusIndex; }
            set { focusIndex = value; }
        }

        internal List<int> SelectedIndices => selectedIndices;

        /// <summary>
        /// Returns the full item texts, prefix symbols included, of the selected rows in index
        /// order, skipping indices that no longer point at an item.
        /// </summary>
        internal CsList SelectedNicks
        {
            get
            {
                var selectedNicks = new CsList();
                if (items.Count > 0)
                {
                    for (var i = 0; i < selectedIndices.Count; i++)

                    {
                        if (selectedIndices[i] > -1 && selectedIndices[i] < items.Count)
                            selectedNicks.Add(items[selectedIndices[i]].Text);
                    }
                }
                return selectedNicks;
            }
        }

        internal bool Off
        {
            get { return off; }
            set { off = value; }
        }

        private int BorderTop
        {
            get
            {
                // A header row for the user count is reserved only in channel windows when
                // ShowUserCount is on. For example, with a 15 px row height the header takes 15 +
                // 6 = 21 px.
                if (!showUserCount || formWindow == null || formWindow.WindowType != WindowType.Channel)
                    return 0;
                return ItemHeight + 6;
            }
        }

        private int BorderLeft
        {
            get
            {
                // The docked nicklist keeps a 1 px border. A window nicklist beside a text view
                // leaves room for the window's border size plus one.
                if (Options.Options.MainForm.DockManager != null && this == Options.Options.MainForm.DockManager.NicklistBox)
                    return 1;
                if (formWindow == null || formWindow.TextView == null)
                    return 0;
                return General.BorderSize + 1;
            }
        }

        private int ItemHeight => itemHeight;

        /// <summary>
        /// Amount of items to draw (basically the lower indicies of the nicklist and what currently can be seen by the user)
        /// </summary>
        private int DrawCount
        {
            get
            {
                // Example: 50 items (Maximum 50), LargeChange 14 and Value 40 give 40 + 14 > 50,
                // so 10 rows (40 to 49) are drawn. With Value 10, 15 rows are drawn starting at
                // row 10.
                if (scrollBar.Value + scrollBar.LargeChange > scrollBar.Maximum)
                    return scrollBar.Maximum - scrollBar.Value; //Value to the end of the items
                return scrollBar.LargeChange + 1; //Enough to fill the nicklist you can view + 1 to overhang more incase of scrolling
            }
        }

        /// <summary>
        /// The non-draw area
        /// </summary>
        private int RealHeight
        {
            get
            {
                // Subtracts the height taken by child controls other than the scroll bar (the
                // button panel) and by the user count header; the rest holds item rows.
                var controlSizes = 0;
                for (var i = 0; i < Controls.Count; i++)
                {
                    if (!(Controls[i] is ScrollbarFix))
                        controlSizes += Controls[1].Height;
                }
                return ClientSize.Height - controlSizes - BorderTop;
            }
        }

        /// <summary>
        /// Width reserved for displaying a nick icon inside of the nicklist
        /// </summary>
        private int IconWidth
        {
            get
            {
                // Icons get a square column one pixel wider than a row. Custom windows outside the
                // theme manager never reserve it.
                if (formWindow == null || (formWindow.WindowType == WindowType.Custom && !themeManager) || !ShowNicklistIcons)
                    return 0;
                return itemHeight + 1;
            }
        }

        private int ViewableItemCount
        {
            get
            {
                // Counts whole rows only: 200 px of row area at 15 px per row gives 13. A negative
                // height, for example from a tall button panel, becomes 0.
                var viewItemCount = RealHeight/ItemHeight;
                if (viewItemCount >= 0)
                    return viewItemCount;
                return 0;
            }
        }

        private bool ShowNicklistIcons
        {
            get
            {
                if (themeManager)
                {
                    if (Options.Options.MainForm.ThemeManager != null)
                        return Options.Options.MainForm.ThemeManager.ShowNicklistIcons;
                }
                else
                    return NicklistIcons.ShowNicklistIcons;
                return false;
            }
        }

        private bool UseNickcolors
        {
            get
            {
                if (themeManager)
                {
                    if (Options.Options.MainForm.ThemeManager != null)
                        return Options.Options.MainForm.ThemeManager.UseNickColors;
                }
                else
                    return NicklistColors.UseNickColors;
                return false;
            }
        }
        
        #endregion

        #region "Internal Methods"

        /// <summary>
        /// Fonts are rebuilt only when the name, size or style differ from the current global font;
        /// the globals are overwritten either way.
        /// </summary>
        internal static void SetFont(string font)
        {
            var items = Fonts.ParseFont(font);
            var changed = !(Strings.Compare(items.Name, NicklistFont, false) && items.Size == NicklistFontSize && (items.FontStyle == NicklistFontStyle));
            NicklistFont = items.Name;
            NicklistFontSize = items.Size;
            NicklistFontStyle = items.FontStyle;
            if (changed)
                UpdateFonts();
        }

        internal static void ToggleButtons(bool on)
        {
            NicklistShowButtons = on;
            // The choice is saved to the configuration before it is applied to each channel window
            // and to the docked nicklist. Passing false as force lets an existing panel stay as it
            // is.
            Files.SaveConfig("Nicklist", "NicklistButtons", NicklistShowButtons.ToString());
            foreach (var window in WindowControl.Windows)
            {
                if (window.WindowType == WindowType.Channel && window.Nicklist != null)
                    window.Nicklist.ToggleButtons(NicklistShowButtons, false);
            }
            Options.Options.MainForm.DockManager.NicklistBox.ToggleButtons(NicklistShowButtons, false);
        }

        internal static void ResortNicklist()
        {
            // Recomputes the scroll range and repaints each channel nicklist and the docked one.
            foreach (var window in WindowControl.Windows)
            {
                if (window.WindowType == WindowType.Channel && window.Nicklist != null)
                    window.Nicklist.NicklistChanged();
            }
            Options.Options.MainForm.DockManager.NicklistBox.NicklistChanged();
        }

        internal static void UpdateFonts()
        {
            foreach (var window in WindowControl.Windows)
            {
                // Custom windows and nicklists that use their own font are skipped; the docked
                // nicklist gets the global font in every case.
                if (window.WindowType != WindowType.Custom && window.Nicklist != null)
                {
                    if (!window.Nicklist.UseCustomFont)
                        window.Nicklist.CreateFont(NicklistFont, NicklistFontSize, NicklistFontStyle);
                }
            }
            Options.Options.MainForm.DockManager.NicklistBox.CreateFont(NicklistFont, NicklistFontSize, NicklistFontStyle);
        }

        internal static void InvalidateAll()
        {
            // Only nick colors can change what a repaint shows here, so nothing happens while they
            // are off.
            if (!NicklistColors.UseNickColors) return;

            foreach (var window in WindowControl.Windows)
            {
                if (window.Nicklist != null && window.WindowType == WindowType.Channel)
                    window.Nicklist.Invalidate();
            }

            Options.Options.MainForm.DockManager.NicklistBox.Invalidate();
        }

        internal void ToggleSearchbox(bool show)
        {
        }

        internal void UpdateAutoHideInterval()
        {
            // Timer intervals must be positive, so values below 1 are raised to 1 ms.
            if (hideTimer != null)
                hideTimer.Interval = (AutoHideInterval < 1 ? 1 : AutoHideInterval);
        }

        internal void StopAutoHide()
        {
            if (hideTimer != null)
                hideTimer.Stop();
        }

        internal void StartAutoHide()
        {
            // Without auto-hide, or when the control is already hidden, any pending hide is
            // cancelled instead.
            if (!AutoHide || !Visible)
            {
                StopAutoHide();
                return;
            }
            // The timer is built once. Its tick hides the control and stops the timer, so each
            // StartAutoHide leads to at most one hide.
            if (hideTimer == null)
            {
                hideTimer = new System.Windows.Forms.Timer();
                hideTimer.Interval = (AutoHideInterval < 1 ? 1 : AutoHideInterval);
                hideTimer.Tick += (a, b) =>
                {
                    Hide();
                    hideTimer.Stop();
                };
            }
            hideTimer.Start();
        }

        internal bool ShowTimerRunning() => showTimer != null && showTimer.Enabled;

        /// <summary>
        /// Stopping the show timer also lifts blockShow, so a veto only lasts until the next stop.
        /// </summary>
        internal void StopAutoShow()
        {
            if (showTimer != null)
                showTimer.Stop();
            blockShow = false;
        }

        internal void StartAutoShow()
        {
            // Only a hidden nicklist in auto-hide mode is scheduled to reappear.
            if (!AutoHide || Visible)
                return;

            if (showTimer == null)
            {
                showTimer = new System.Windows.Forms.Timer();
                showTimer.Interval = 1000;
                showTimer.Tick += (a, b) =>
                {
                    if (!blockShow)
                        Show();
                    StopAutoShow();
                };
            }
            // Stop followed by Start restarts the one-second countdown, so repeated calls keep
            // postponing the show. When the timer fires, blockShow can still veto it.
            showTimer.Stop();
            showTimer.Start();
        }

        /// <summary>
        /// Looks for the button panel among the child controls. With set true and no panel, or with
        /// force, the panel is built again; with set false an existing panel is removed and the
        /// layout recomputed. With set true and a panel already present, nothing changes.
        /// </summary>
        internal void ToggleButtons(bool @set, bool force)
        {
            var panelIndex = -1;
            for (var i = 0; i < Controls.Count; i++)
            {
                if (Controls[i] is TableLayoutPanel)
                {
                    panelIndex = i;
                    break;
                }
            }

            if ((@set && panelIndex == -1) || force)
            {
                AddButtons();
                return;
            }
            if (@set || panelIndex <= -1)
                return;
            Controls.RemoveAt(panelIndex);
            OnResize(EventArgs.Empty);
        }

        internal void InvalidateIndex(int index)
        {
            // Repaints only when the row lies in the range OnPaint draws, from the scroll value
            // through DrawCount rows further.
            if (index >= scrollBar.Value && index <= scrollBar.Value + DrawCount)
                Invalidate();
        }
        
        internal void CreateFont(string font, int size, FontStyle fontStyle)
        {
            // Releases the handles of the previous font first. This has to come before the fields
            // are overwritten, because MemoryCleanup finds the handles by the stored font, size
            // and style.
            MemoryCleanup();
            this.font = font;
            fontSize = size;
            this.fontStyle = fontStyle;
            style1 = Fonts.CreateFont(this.font, fontSize, FontStyle.Regular, bufferedGraphics.Graphics);
            style2 = Fonts.CreateFont(this.font, fontSize, FontStyle.Bold, bufferedGraphics.Graphics);
            style3 = Fonts.CreateFont(this.font, fontSize, FontStyle.Italic, bufferedGraphics.Graphics);
            style4 = Fonts.CreateFont(this.font, fontSize, FontStyle.Underline, bufferedGraphics.Graphics);
            style5 = Fonts.CreateFont(this.font, fontSize, FontStyle.Bold | FontStyle.Italic | FontStyle.Underline, bufferedGraphics.Graphics);
            style6 = Fonts.CreateFont(this.font, fontSize, FontStyle.Bold | FontStyle.Italic, bufferedGraphics.Graphics);
            style7 = Fonts.CreateFont(this.font, fontSize, FontStyle.Bold | FontStyle.Underline, bufferedGraphics.Graphics);
            style8 = Fonts.CreateFont(this.font, fontSize, FontStyle.Italic | FontStyle.Underline, bufferedGraphics.Graphics);
            // FixedSys and FixedSys Excel get extra width for italic text in MeasureString.
            fixedsys = Strings.Compare("FixedSys", font, true);
            fixedsysExcel = font.StartsWith("FixedSys Excel", StringComparison.OrdinalIgnoreCase);
            // Metrics come from the regular style selected into the buffer's device context. The
            // context is released again before OnResize uses the buffer.
            var hdc = bufferedGraphics.Graphics.GetHdc();
            NativeMethods.SelectObject(hdc, style1);
            NativeMethods.GetTextMetrics(
                hdc, out NativeMethods.Textmetric metric);
            avgCharacterWidth = metric.tmAveCharWidth;
            // Example: a 15 px font height with ExtraHeight 4 gives 19 px rows. A result below 1
            // falls back to 10.
            itemHeight = metric.tmHeight + extraheight;

            if (itemHeight < 1)
                itemHeight = 10;
            bufferedGraphics.Graphics.ReleaseHdc();
            // The row height changes how many rows fit, so the buffer and scroll range are
            // rebuilt.
            OnResize(EventArgs.Empty);
        }

        internal void SetWidth(int chars)
        {
            // Pixel width from a character count using the current font's average character width:
            // 20 characters at 7 px give 140 px.
            Width = chars*avgCharacterWidth;
        }

        internal void AddNick(string[] nicks)
        {
            // The selection is remembered by nick text before inserting, since adding to the
            // sorted list can shift indices; UpdateSelectedNicks finds the rows again afterwards.
            var selectedNicks = SelectedNicks;
            var selectedNick = SelectedIndex > -1 && SelectedIndex < items.Count && items.Count > 0 ? items[SelectedIndex].Text : string.Empty;

            for (var x = 0; x < nicks.Length; x++)
            {
                // Empty strings and nicks already in the list are skipped, so this path adds no
                // duplicates.
                if (string.IsNullOrEmpty(nicks[x]) || items.Contains(nicks[x]))
                    continue;
                items.Add(nicks[x]);
            }
            UpdateSelectedNicks(selectedNicks, selectedNick);
            NicklistChanged();
        }

        internal void RemoveNick(string nick)
        {
            // Calls from other threads are marshalled to the UI thread synchronously, and this
            // body then runs there.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(()=> RemoveNick(nick)));
                return;
            }

            // The position is read before removal so the focus row can move up by one when it is
            // the removed row.
            var nickpos = items.ContainsPos(nick);
            if (string.IsNullOrEmpty(nick) || nickpos == -1)
                return;

            var selectedNicks = SelectedNicks;
            var selectedNick = SelectedIndex > -1 && SelectedIndex < items.Count && items.Count > 0 ? items[SelectedIndex].Text : string.Empty;

            items.Remove(nick);

            if (nickpos == focusIndex)
                focusIndex--;

            // The view moves back one row, clamped to the scroll bar's range.
            scrollBar.Value = Num.Between(scrollBar.Value - 1, scrollBar.Minimum, scrollBar.Maximum);

            UpdateSelectedNicks(selectedNicks, selectedNick);
            NicklistChanged();
        }

        internal void RenameNick(string nick,
            string newnick)
        {
            if (string.IsNullOrEmpty(nick) || string.IsNullOrEmpty(newnick))
                return;

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => RenameNick(nick, newnick)));
                return;
            }

            var selectedNicks = SelectedNicks;
            var selectedNick = SelectedIndex > -1 && SelectedIndex < items.Count && items.Count > 0 ? items[SelectedIndex].Text : string.Empty;
            // The selection follows the nick: the primary row's name and the selected-name list
            // are rewritten to the new name, without adding it twice if it is already selected.
            if (Strings.Compare(selectedNick, nick, true))
                selectedNick = newnick;

            if (selectedNicks.Contains(nick))
            {
                selectedNicks.Remove(nick);
                if (!selectedNicks.Contains(newnick))
                    selectedNicks.Add(newnick);
            }

            // Both color fields of the old item are read before it is removed. They are then set
            // on the renamed item once it is found at its new sorted position.
            Color nickcolor = Color.Empty;
            var color = -1;
            var nickColorItemPos = items.ContainsPos(nick);
            if (nickColorItemPos > -1)
            {
                var nicklistItem = items[nickColorItemPos];
                nickcolor = nicklistItem.RgbNickColor;
                color = nicklistItem.NickColor;
                items.RemoveAt(nickColorItemPos);
            }

            // When newnick is already in the list, the old entry is only removed, and the existing
            // entry keeps its own colors.
            if (!items.Contains(newnick))
            {
                items.Add(newnick);
                if (nickColorItemPos > -1)
                {
                    nickColorItemPos = items.ContainsPos(newnick);
                    if (nickColorItemPos > -1)
                    {
                        var nicklistItem = items[nickColorItemPos];
                        nicklistItem.NickColor = color;
                        nicklistItem.RgbNickColor = nickcolor;
                        items[nickColorItemPos] = nicklistItem;
                    }
                }
            }

            UpdateSelectedNicks(selectedNicks, selectedNick);
            NicklistChanged();
        }

        internal void NicklistChanged()
        {
            // Example: 40 items with 13 viewable rows give LargeChange 14 and Maximum 40, and the
            // bar shows only in ShowScrollbar mode 0. With 10 items nothing overflows and the bar
            // is hidden.
            var viewableItemCount = Math.Min(ViewableItemCount, items.Count) + 1;
            if (ViewableItemCount > 0 && items.Count > ViewableItemCount)
                scrollBar.Visible = ShowScrollbar == 0;
            else
                scrollBar.Visible = false;

            scrollBar.Maximum = items.Count;
            scrollBar.LargeChange = viewableItemCount < 0 ? 0 : viewableItemCount;
            scrollBar.Minimum = 0;
            Invalidate();
        }

        internal void SelectNick(string text)
        {
            // Needs a server to strip prefixes. The first row whose stripped nick matches text
            // becomes the only selection and is scrolled into view.
            if (formWindow == null || formWindow.Server == null) return;
            for (var x = 0; x < items.Count; x++)
            {
                if (!Strings.Compare(IrcCore.StripPrefixfromNick(items[x].Text, formWindow.Server), text, true)) continue;
                SetIndex(x, false);
                break;
            }
        }

        internal void MouseScrollDown()
        {
            // Does nothing while every item fits. Scrolling reveals a bar that is hidden by its
            // auto-hide.
            if (!ScrollbarNeeded()) return;
            if (scrollBar.AutoHide && !scrollBar.Visible)
                scrollBar.Visible = true;

            var value = scrollBar.Value + 1;

            // The top row is capped so the last page still fills the view: with Maximum 40 and
            // LargeChange 14, Value stops at 27, which shows rows 27 to 39.
            if (value >= scrollBar.Maximum - scrollBar.LargeChange + 1)
                value = scrollBar.Maximum - scrollBar.LargeChange + 1;

            if (value < scrollBar.Minimum)
                value = scrollBar.Minimum;

            if (value > scrollBar.Maximum)
                value = items.Count;

            // When the item count equals LargeChange, the view stays at the top.
            if (items.Count == scrollBar.LargeChange)
                value = 0;

            scrollBar.Value = value;
        }

        internal void MouseScrollUp()
        {
            if (!ScrollbarNeeded()) return;
            if (scrollBar.AutoHide && !scrollBar.Visible)
                scrollBar.Visible = true;

            var value = scrollBar.Value - 1;

            if (value > items.Count)
                value = items.Count;

            if (value < scrollBar.Minimum)
                value = scrollBar.Minimum;

            scrollBar.Value = value;
        }

        /// <summary>
        /// Create the transparency image for the background in case it is set to transparent for the nicklist (if combined with theme manager we will prioritize
        /// the theme manager since if the theme manager has an image set for the nicklist it'll display that image instead)
        /// </summary>
        internal void ResizeTransparentImage()
        {
            // Nothing is built without a size, an owner window or the transparency option. A
            // missing main background clears the image instead.
            if ((ClientSize.Width < 1) || (ClientSize.Height < 1) || formWindow == null || !Backgrounds.UseNicklistTransparency)
                return;

            if (Backgrounds.ScaledMainBackgroundImage == null)
            {
                BackgroundImage = null;
                Invalidate();
                return;
            }

            Image tempImage = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
            using (var gra = Graphics.FromImage(tempImage))
            {
                try
                {
                    gra.Clear(BackColor);
                }
                catch
                {
                }
                // Source offsets: the window's frame width is split evenly between the two sides,
                // and the height difference minus one side gives the top frame. A window 816 px
                // wide with an 800 px client, and 639 px high with a 600 px client, gives
                // marginWidth 8 and marginHeight 31.
                var marginWidth = (formWindow.Width - formWindow.ClientSize.Width) / 2;
                var marginHeight = formWindow.Height - formWindow.ClientSize.Height - marginWidth;
                // Copies the part of the scaled main background that lies under this control,
                // located from the window and control positions plus those margins, so the list
                // shows that background behind its rows.
                gra.DrawImage(Backgrounds.ScaledMainBackgroundImage,
                    new Rectangle(0, 0, ClientSize.Width, ClientSize.Height),
                    new Rectangle((formWindow.Location.X + Location.X) + marginWidth,
                        (formWindow.Location.Y + Location.Y) + marginHeight,
                        ClientRectangle.Width, ClientRectangle.Height), GraphicsUnit.Pixel);
            }
            BackgroundImage = tempImage;
            Invalidate();
        }

        internal void ResizeBackgroundImage()
        {
            if ((ClientSize.Width < 1) || (ClientSize.Height < 1)) return;
            
            // Image sources in order of priority: the theme manager's nicklist image, the
            // transparent copy of the main background, the configured nicklist image, and finally
            // no image.
            if (themeManager && Options.Options.MainForm.ThemeManager != null)
            {
                if (BackgroundImage != null)
                    BackgroundImage.Dispose();

                BackgroundImage = Drawing.ResizeImage(Options.Options.MainForm.ThemeManager.NicklistImage,
                    BackColor, Options.Options.MainForm.ThemeManager.NicklistImageLayout, ClientRectangle,
                    ClientRectangle);
                Invalidate();
                return;
            }
            if (Backgrounds.UseNicklistTransparency)
            {
                ResizeTransparentImage();
                return;
            }
            if (Backgrounds.NicklistImage != null)
            {
                BackgroundImage = Drawing.ResizeImage(Backgrounds.NicklistImage,
                    BackColor, Backgrounds.NicklistImageLayout, ClientRectangle,
                    ClientRectangle);
                Invalidate();
                return;
            }

            if (BackgroundImage != null)
            {
                BackgroundImage = null;
                Invalidate();
            }
        }

        internal void EnsureVisible(int index)
        {
            // Nothing scrolls when everything fits or when the row is already inside the view,
            // which counts from Value up to Value + LargeChange - 2.
            if (items.Count < ViewableItemCount || (index >= scrollBar.Value && (index < scrollBar.Value + scrollBar.LargeChange - 1)))
            {
                Invalidate();
                return;
            }

            // A row below the view becomes the last visible row. Example: Value 10, LargeChange 14
            // and index 30 give 10 + (30 - 24) + 2 = 18, after which rows 18 to 30 are visible.
            if (index >= scrollBar.Value + scrollBar.LargeChange - 1)
                index = scrollBar.Value + ((index - (scrollBar.Value + scrollBar.LargeChange)) + 2);
            
            if (index < scrollBar.Minimum)
                index = scrollBar.Maximum;
            
            // The new top row is clamped to the scroll bar's Maximum before it is applied.
            if (index > scrollBar.Maximum)
                index = scrollBar.Maximum;

            scrollBar.Value = index;
            Invalidate();
        }

        /// <summary>
        /// Raises OnSelectionChanged, then, while the nicklist monitor tab is visible, copies from
        /// into its counterpart. The docked nicklist pairs with the nicklist of the selected
        /// window, and the other way round; any other source, or a missing counterpart, copies
        /// nothing.
        /// </summary>
        internal void SyncSelection(NicklistBox from)
        {
            OnSelectionChanged?.Invoke();

            if (!Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.NicklistMonitor))
                return;
            
            NicklistBox toNicklistBox = null;
            
            var fromWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (fromWindow != null && fromWindow.Nicklist != null)
                toNicklistBox = fromWindow.Nicklist;

            NicklistBox otherNicklistBox = null;
            if (from == Options.Options.MainForm.DockManager.NicklistBox)
                otherNicklistBox = toNicklistBox;
            else if (from == toNicklistBox)
                otherNicklistBox = Options.Options.MainForm.DockManager.NicklistBox;
            
            if (from == null || otherNicklistBox == null) return;

            // Selected rows, Ctrl-fixed rows, focus and primary row are copied item by item into
            // the other list's own collections, so the two lists keep separate collections.
            otherNicklistBox.selectedIndices.Clear();
            for (var i = 0; i < from.selectedIndices.Count; i++)
                otherNicklistBox.selectedIndices.Add(from.selectedIndices[i]);

            otherNicklistBox.ctrlIndices.Clear();
            for (var i = 0; i < from.ctrlIndices.Count; i++)
                otherNicklistBox.ctrlIndices.Add(from.ctrlIndices[i]);

            otherNicklistBox.FocusIndex = from.FocusIndex;
            otherNicklistBox.SelectedIndex = from.SelectedIndex;

            otherNicklistBox.Invalidate();
        }

        internal void RemoveSelection(int index)
        {
            // When the primary row is removed, the lowest remaining selected row takes over, since
            // selectedIndices is sorted.
            if (selectedIndices.Contains(index))
                selectedIndices.Remove(index);
            if (ctrlIndices.Contains(index))
                ctrlIndices.Remove(index);

            if (selectedIndices.Count == 0)
                SelectedIndex = -1;
            else if (!selectedIndices.Contains(SelectedIndex))
                SelectedIndex = selectedIndices[0];
            SyncSelection(this);
        }

        internal void AddSelection(int index)
        {
            // An index outside the items is not added to the selection, but it still becomes the
            // focus and primary row.
            if (!selectedIndices.Contains(index) && items.Count != 0 && index >= 0 && index < items.Count)
                selectedIndices.Add(index);
            
            FocusIndex = index;
            SelectedIndex = index;
            SyncSelection(this);
        }

        internal void ClearSelection()
        {
            // Also drops the Ctrl-fixed rows, so the next drag starts fresh.
            ctrlIndices.Clear();
            selectedIndices.Clear();
            SelectedIndex = -1;

            SyncSelection(this);
        }

        internal void Clear()
        {
            // Empties the items and the selection; the scroll range and the repaint follow from
            // NicklistChanged.
            ctrlIndices.Clear();
            items.Clear();
            selectedIndices.Clear();
            SelectedIndex = -1;
            FocusIndex = -1;
            NicklistChanged();
        }

        internal void AddIcon(string nick, Image image)
        {
            // The first image registered for a nick is kept; later calls are ignored until
            // RemoveIcon.
            if (!icons.ContainsKey(nick))
                icons.Add(nick, image);
        }

        internal void AddColor(int index, Color color)
        {
            // Out-of-range indices are ignored. When the row is painted, a set RGB color is
            // preferred over the palette index.
            if (index <= -1 || items.Count <= 0 || index >= items.Count)
                return;

            var nickistItem = items[index];
            nickistItem.RgbNickColor = color;
            items[index] = nickistItem;
        }

        internal void AddColor(int index, int color)
        {
            if (index <= -1 || items.Count <= 0 || index >= items.Count)
                return;

            var nickistItem = items[index];
            nickistItem.NickColor = color;
            items[index] = nickistItem;
        }

        internal void RemoveIcon(string nick)
        {
            if (icons.ContainsKey(nick))
                icons.Remove(nick);
        }

        internal void RemoveColor(int index)
        {
            // Both fields are reset to the values OnPaint treats as no color, so the row falls
            // back to rules, away and rank colors.
            if (index <= -1 || items.Count <= 0 || index >= items.Count)
                return;

            var nickistItem = items[index];
            nickistItem.RgbNickColor = Color.Empty;
            nickistItem.NickColor = -1;
            items[index] = nickistItem;
        }

        internal void RemoveColor(string nick)
        {
            var nickpos = items.ContainsPos(nick);
            if (nickpos <= -1)
                return;
            var nicklistItem = items[nickpos];
            nicklistItem.RgbNickColor = Color.Empty;
            nicklistItem.NickColor = -1;
            items[nickpos] = nicklistItem;
        }

        /// <summary>
        /// Get the boundaries of a specific index inside the nicklist control
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal Rectangle GetItemBounds(int index)
        {
            // Rows outside the list yield an empty rectangle. Example: index 12 with Value 10 and
            // 15 px rows gives Y = 30, with X starting right of the border and icon column.
            var rect = new Rectangle();
            if (index >= 0 && index < items.Count)
            {
                rect.X = BorderLeft + IconWidth;
                rect.Y = (index - scrollBar.Value)*itemHeight;
                rect.Width = ClientSize.Width - BorderLeft - IconWidth;
                rect.Height = itemHeight;
            }
            return rect;
        }
        #endregion

        #region "Overriden Methods"

        protected override AccessibleObject CreateAccessibilityInstance()
        {
            return NicklistAccessibleObject;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // Becoming visible cancels both a pending hide and a pending show.
            if (Visible)
                StopAutoHide();

            if (Visible && showTimer != null)
                showTimer.Stop();
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // Non-client painting and sizing go to WmNcpaint and WmNccalcsize, which draw a
                // custom border unless the control is docked Right or Fill.
                case WindowsMessages.WM_NCPAINT:

                    WmNcpaint(ref m);
                    break;

                case WindowsMessages.WM_NCCALCSIZE:

                    WmNccalcsize(ref m);
                    break;

                case WindowsMessages.WM_NCHITTEST: //wm_nchittest

                    try
                    {
                        // The packed lParam holds screen coordinates as signed 16-bit halves, and
                        // casting through short keeps negative positions on monitors left of or
                        // above the primary one. ToInt32 throws OverflowException for pointer
                        // values beyond 32 bits, which falls back to default handling.
                        var X = (short)(m.LParam.ToInt32() & 0xFFFF);
                        var Y = (short)((m.LParam.ToInt32() >> 16) & 0xFFFF);
                        var pt = PointToClient(new Point(X, Y));

                        // Unless locked, a left-docked list answers with hit-test code 11 within 5
                        // px of its right edge, and a right-docked list answers with code 10 in
                        // its first 10 px. Either case also starts the hide timer; all other
                        // points get the default answer.
                        if (!LockNicklist && Dock == DockStyle.Left && pt.X > Width - 5)
                        {
                            m.Result = (IntPtr)11;
                            StartAutoHide();
                        }
                        else if (!LockNicklist && Dock == DockStyle.Right && pt.X > -1 && pt.X < 10)
                        {
                            m.Result = (IntPtr)10;
                            StartAutoHide();
                        }
                        else
                            base.WndProc(ref m);

                        if (formWindow == null || formWindow.TextView == null || themeManager || this == Options.Options.MainForm.DockManager.NicklistBox) return;
                        if (formWindow.Controls[0] != formWindow.TextView)
                            formWindow.Controls.Contains(formWindow.TextView);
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

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Ctrl+wheel moves one row per notch regardless of the system setting.
            if (ModifierKeys == Keys.Control)
            {
                if (e.Delta > 0)
                    MouseScrollUp();
                else if (e.Delta < 0)
                    MouseScrollDown();
            }
            else
            {
                // A system setting of -1 means one screen per notch, which maps to paging the
                // focus row.
                if (SystemInformation.MouseWheelScrollLines == -1)
                {
                    if (e.Delta > 0)
                        PageUp(false);
                    else if (e.Delta < 0)
                        PageDown(false);
                }
                else
                {
                    // Otherwise the view steps one row per configured line: with 3 lines, one
                    // notch calls MouseScrollUp or MouseScrollDown three times. A positive delta
                    // scrolls up.
                    for (var i = 0; i < SystemInformation.MouseWheelScrollLines; i++)
                    {
                        if (0 < e.Delta)
                            MouseScrollUp();
                        else if (0 > e.Delta)
                            MouseScrollDown();
                    }
                }
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // A click takes the keyboard focus, so arrow keys and type-ahead reach this control.
            if (!Focused)
                Focus();
            base.OnClick(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);

            // More than 800 ms since the last key starts a new type-ahead word.
            if ((Environment.TickCount - lastTick) > 800)
            {
                nickmatch = string.Empty;
                lastnickchar = string.Empty;
            }

            // Only letters, digits and the listed nick characters take part in type-ahead.
            if (!(char.IsLetterOrDigit(e.KeyChar) | ("æøåÆØÅ_-\\[]{}^`|".IndexOf(e.KeyChar) > 0))) return;

            // Repeating the same single letter keeps the word at that one letter, so each press
            // moves to the next nick starting with it instead of searching for a double letter.
            if (Strings.Compare(e.KeyChar.ToString(), lastnickchar, true) && nickmatch.Length < 2)
            {
                nickmatch = e.KeyChar.ToString();
            }
            else
                nickmatch += e.KeyChar.ToString();

            lastnickchar = e.KeyChar.ToString();
            lastTick = Environment.TickCount;

            if (formWindow == null || formWindow.Server == null) return;

            // A changed word forgets the last match, so the search restarts from the top; an
            // unchanged word resumes after the last match.
            if (nickmatch != lastCheck)
                lastNick = string.Empty;
            lastCheck = nickmatch;

            var selectedItem = -1;

            // The row of the last matched nick is where the search starts; GetUser skips that nick
            // itself.
            if (!string.IsNullOrEmpty(lastNick))
            {
                for (var x = 0; x < items.Count; x++)
                {
                    if (Strings.Compare(IrcCore.StripPrefixfromNick(items[x].Text, formWindow.Server),
                        lastNick, true))
                        selectedItem = x;
                }
            }
            else
                selectedItem = -1;

            selectedItem = GetUser(nickmatch, selectedItem, formWindow.Server);

            // When nothing matches after that row, the search wraps around to the first row.
            // Example: with alice at row 3 and amy at row 4, pressing a selects alice, a second a
            // selects amy, and a third a wraps back to alice.
            if (selectedItem == -1)
                selectedItem = GetUser(nickmatch, 0, formWindow.Server);
      
            if (selectedItem <= -1)
                return;

            // Stored without its prefix, matching how rows are compared during the search.
            lastNick = IrcCore.StripPrefixfromNick(items[selectedItem].Text, formWindow.Server);
            SetIndex(selectedItem, false);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The global Ctrl+F shortcut, whatever key it is bound to, is consumed here and routed
            // to ToggleSearchbox.
            if (Shortcuts.GlobalShortcuts.ContainsKey(Shortcuts.GlobalShortcutsEnum.CtrlF) && Shortcuts.GlobalShortcuts[Shortcuts.GlobalShortcutsEnum.CtrlF] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;

                ToggleSearchbox(true);
                base.OnKeyDown(e);
                return;
            }

            switch (e.KeyCode)
            {
                case Keys.Tab:

                    // Tab and Shift+Tab move focus through WindowControl.FocusNext with arguments
                    // 0 and 3; other modifiers leave the key to the base handler.
                    switch (e.Modifiers)
                    {
                        case Keys.None:
                            e.Handled = true;
                            e.SuppressKeyPress = true;
                            WindowControl.FocusNext(formWindow, 0);
                            break;
                        case Keys.Shift:
                            e.Handled = true;
                            e.SuppressKeyPress = true;
                            WindowControl.FocusNext(formWindow, 3);
                            break;
                    }
                    break;

                case Keys.I:

                    if (e.Modifiers == Keys.Control)
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        // The rows to select are collected first because ClearSelection empties
                        // the set being inverted. Each AddSelection then moves the focus, which
                        // ends on the last row added.
                        var invertSelectedIndicies = new List<int>();
                        for (var i = 0; i < items.Count; i++)
                        {
                            if (!selectedIndices.Contains(i))
                                invertSelectedIndicies.Add(i);
                        }
                        ClearSelection();
                        for (var x = 0; x < invertSelectedIndicies.Count; x++)
                            AddSelection(invertSelectedIndicies[x]);
                        Invalidate();
                    }
                    break;

                case Keys.Space:
                    if (focusIndex > -1)
                    {
                        // Without Shift, Ctrl or multi-select mode, the selection collapses to the
                        // focused row before the menu opens.
                        if (!e.Shift && !e.Control && !NicklistMultiSelect)
                        {
                            var fi = FocusIndex;
                            ClearSelection();
                            AddSelection(fi);
                        }
                        EnsureVisible(FocusIndex);
                        // The menu opens beside the focused row: focus 20, Value 15, 15 px rows
                        // and a 21 px header give y = 15 * 5 + 21 = 96, clamped to the row area.
                        var drawIndex = FocusIndex - scrollBar.Value;
                        var drawPos = (ItemHeight*drawIndex) + BorderTop;
                        if (drawPos < 0)
                            drawPos = 0;
                        if (drawPos > RealHeight)
                            drawPos = RealHeight;
                        ShowMenu(new Point(2, drawPos));
                    }
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.Enter:

                    // Enter acts like a left double-click on the focused row.
                    ExecuteDoubleclick(MouseButtons.Left);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.Back:

                    // Removes the last typed type-ahead character without searching again.
                    if (nickmatch.Length > 0)
                        nickmatch = nickmatch.Substring(0, nickmatch.Length - 1);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.Right:
                case Keys.Down:

                    // Right and Down move the focus one row; with Shift the selection extends from
                    // the anchor row.
                    ScrollDown(e.Shift);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.Left:
                case Keys.Up:

                    ScrollUp(e.Shift);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.PageDown:

                    PageDown(e.Shift);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.PageUp:

                    PageUp(e.Shift);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.Home:
                    SetIndex(0, e.Shift);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.End:
                    // items.Count lies past the end; SetIndex clamps it to the last row.
                    SetIndex(items.Count, e.Shift);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.A:

                    // Rows are added one at a time, which also leaves the focus on the last row.
                    if (e.Modifiers == Keys.Control)
                    {
                        ClearSelection();
                        for (var i = 0; i < items.Count; i++)
                            AddSelection(i);
                        Invalidate();
                    }
                    break;

                case Keys.C:
                    // Ctrl+C copies the selected nicks with prefixes stripped, separated by
                    // spaces.
                    if (e.Modifiers != Keys.Control)
                        break;
                    var sb = new StringBuilder();
                    for (var i = 0; i < selectedIndices.Count; i++)
                    {
                        if (selectedIndices[i] <= -1 || selectedIndices[i] >= items.Count)
                            continue;
                        sb.Append(IrcCore.StripPrefixfromNick(items[selectedIndices[i]].Text,
                            formWindow?.Server));
                        sb.Append(' ');
                    }
                    if (sb.Length > 0)
                        ClipBoard.Copy(sb.ToString().Trim(' '), false);
                    break;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Clears the buffer, lays the background image at the border offsets, then draws the user
        /// count header and each visible row through a GDI device context held from GetHdc to the
        /// final ReleaseHdc. GDI+ drawing in between goes through Graphics objects made from that
        /// context, or releases the context and takes it again. If a theme-manager icon fails to
        /// draw, the context is released and the frame is not rendered.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!Visible)
                return;

            // Prefix stripping and user lookups need a server; without one, rows are drawn as they
            // are stored.
            var canColor = formWindow != null && formWindow.Server != null;

            try
            {
                bufferedGraphics.Graphics.Clear(BackColor);
            }
            catch
            {
            }

            if (formWindow != null && formWindow.WindowType != WindowType.Custom && BackgroundImage != null)
            {
                // Fast, unsmoothed settings copy the prebuilt image pixel for pixel; they are
                // reset right afterwards.
                bufferedGraphics.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                bufferedGraphics.Graphics.SmoothingMode = SmoothingMode.None;
                bufferedGraphics.Graphics.PixelOffsetMode = PixelOffsetMode.None;
                bufferedGraphics.Graphics.CompositingQuality = CompositingQuality.HighSpeed;
                bufferedGraphics.Graphics.CompositingMode = CompositingMode.SourceCopy;

                try
                {
                    bufferedGraphics.Graphics.DrawImageUnscaled(BackgroundImage, BorderLeft, BorderTop);
                }
                catch (Exception ex)
                {
                    Tools.SDebug("Nicklist error2:" + ex.Message);
                }

                Drawing.ResetGraphics(bufferedGraphics.Graphics);
            }

            var drawingRectangle = new Rectangle();
            drawingRectangle.X = BorderLeft + IconWidth;
            drawingRectangle.Y = 0;

            // From here on, GDI calls draw through this context; it must be released before the
            // buffer's own Graphics is used and before Render.
            var hdc = bufferedGraphics.Graphics.GetHdc();

            var channel = Scripting.FindChannel(formWindow);

            //draw usercount
            if (ShowUserCount & canColor && formWindow.WindowType == WindowType.Channel)
            {
                // The default text is built from the channel's operator and user counts through
                // Language._0Ops1Total. A UserCountText template is instead evaluated as script
                // identifiers, with this window, server and channel as context.
                var output = string.Empty;
                if (channel != null)
                {
                    if (string.IsNullOrEmpty(UserCountText))
                    {
                        var users = channel.Users.Count;
                        var ops = channel.Operators;
                        output = string.Format(Language._0Ops1Total, ops, users);
                    }
                    else
                    {
                        var script = new Script(new CoreScript(string.Empty));
                        script.Window = formWindow != null ? formWindow.Name : string.Empty;
                        script.Server = formWindow?.Server;
                        script.Channel = channel;
                        var wc = MetaIdentifiers.ParseIdentifiers(UserCountText, false, false, null, 1, false);
                        output = Scripting.ExecuteIdentifiersWrapper(script, 1, wc);
                    }
                }

                Size measured = MeasureString(output, hdc, ClientSize.Width, out int infowidth, FontStyle.Regular);
                // Centred in the area right of the border but never left of it: width 150, border
                // 3 and 60 px of text give x = (150 - 3 - 60) / 2 = 43.
                int speed_x = (ClientSize.Width - BorderLeft - measured.Width) / 2;
                if (speed_x < BorderLeft)
                    speed_x = BorderLeft;
                PaintString(hdc, output, speed_x + measured.Width, speed_x, (BorderTop - measured.Height) / 2,
                    FontStyle.Regular,
                    BackColor, ForeColor);

                // Rows start below the header.
                drawingRectangle.Y += BorderTop;
            }

            drawingRectangle.Width = ClientSize.Width - BorderLeft - IconWidth;
            drawingRectangle.Height = 0;

            // Walks only the rows that can be seen, skipping positions outside the list.
            for (var i = scrollBar.Value; i < scrollBar.Value + DrawCount; i++)
            {
                if (i < 0 || i > items.Count - 1)
                    continue;

                var nicklistItem = items[i];
                drawingRectangle.X = BorderLeft + IconWidth;
                var focusrect = false;
                var selected = selectedIndices.Contains(i);
                var text = nicklistItem.Text;

                var bgcolor = selected ? GetColor(122) : BackColor;
                // Channel rows are looked up and matched by nick without prefix, while text keeps
                // the prefix for drawing.
                var itemText = canColor && formWindow.WindowType == WindowType.Channel
                    ? IrcCore.StripPrefixfromNick(text, formWindow.Server)
                    : text;

                if (selected)
                {
                    using (var highlightBrush = new SolidBrush(GetColor(122)))
                    {
                        using (var g = Graphics.FromHdc(hdc))
                        {
                            // The highlight stops short of the scroll bar when the bar is visible.
                            g.FillRectangle(highlightBrush, BorderLeft, drawingRectangle.Y,
                                ClientSize.Width - (scrollBar.Visible ? scrollBar.Width : 0), ItemHeight);
                        }
                    }
                }

                // Rows of custom windows may carry inline formatting codes and are drawn by
                // PaintColors, without ranks, icons or nick colors.
                if (canColor && formWindow.WindowType == WindowType.Custom && !themeManager)
                {
                    PaintColors(hdc, nicklistItem, drawingRectangle.X, drawingRectangle.Y, selected);
                    drawingRectangle.Y += ItemHeight;
                    continue;
                }

                // Theme manager previews use a fixed set of rank symbols. Without a server, the
                // own nick is the placeholder "MyNick" and the symbols are @%+.
                var mynick = canColor ? formWindow.Server.Nick : "MyNick";
                var prefix = themeManager ? "~&!@%+" : canColor ? formWindow.Server.UserPrefix : "@%+";

                var prefchar = '\0';
                //check for nick prefix
                var prefixstring = string.Empty;
                // Only the first character of the row is compared with the rank symbols. prefchar
                // becomes the mode letter that GetCharFromPrefix gives for the symbol, and the
                // rank switches below dispatch on it.
                for (var pre = prefix.Length - 1; pre > -1; pre--)
                {
                    if (!(!string.IsNullOrEmpty(text) && text[0] == prefix[pre])) continue;
                    prefixstring = prefix[pre].ToString();
                    prefchar = IrcCore.GetCharFromPrefix(prefix[pre], canColor ? formWindow.Server : null);
                }

                //find user
                User user = null;
                if (canColor && formWindow.Server != null)
                    formWindow.Server.Users.TryGetValue(itemText, out user);

                //find channeluser
                ChannelUser channelUser = null;
                if (channel != null)
                    channel.Users.TryGetValue(itemText, out channelUser);

                var away = IrcCore.TrackAway && user != null && user.IsAway;
                var mask = user != null ? user.Mask : itemText + "!@";
                // Idle time in whole minutes, or -1 when unknown: 125 s of idle time gives 2.
                var cidle = channelUser?.IdleTime == null
                    ? -1
                    : (int) ((DateTime.UtcNow - channelUser.IdleTime).TotalSeconds/60);
                var innerNickColor = channelUser?.InternalNickColor ?? -1;
                var itemIsme = Strings.Compare(mynick, itemText, true);

                // The item "$me" is a placeholder that is drawn as MyNick and treated as the own
                // nick.
                if (Strings.Compare(itemText, "$me", false))
                {
                    text = "MyNick";
                    itemIsme = true;
                    mask = "MyNick!@";
                }

                // In theme previews, demo rows named idle and away force the idle and away states.
                if (themeManager && Strings.Compare(itemText, "idle", false))
                    cidle = 9999;
                if (themeManager && Strings.Compare(itemText, "away", false))
                    away = true;

                FontStyle fontstyle;
                // The own nick's style takes precedence over any rank style.
                if (itemIsme)
                    fontstyle = NicklistY; //userself
                else
                {
                    fontstyle = NicklistU; //users
                    switch (prefchar)
                    {
                        case 'v':
                            fontstyle = NicklistV;
                            break;
                        case 'h':
                            fontstyle = NicklistH;
                            break;
                        case 'o':
                            fontstyle = NicklistO;
                            break;
                        case 'a':
                            fontstyle = NicklistPo;
                            break;
                        case 'q':
                            fontstyle = NicklistOw;
                            break;
                    }
                }

                //check if we have the prefix in the modeprefix
                //if we do we save it as a string to send to NickColors to find out if there is a match we want to apply
                //no knowledge of the prefixes
                var modePrefix = string.Empty;
                // modePrefix is the rank symbol passed to the nick color and icon rules; it is
                // computed only when one of them is enabled.
                if (UseNickcolors || ShowNicklistIcons)
                {
                    for (var pre = 0; pre < prefix.Length; pre++)
                    {
                        if (!(!string.IsNullOrEmpty(text) && text[0] == prefix[pre])) continue;
                        modePrefix = prefix[pre].ToString();
                        break;
                    }
                }

                var drawingStyle = NicklistW;
                var changeText = Color.Empty;
                var nickColorFound = false;
                var forceNickColorFound = false;
                var randomColor = false;

                // Text color precedence: the selection color, then an RGB color set on the item,
                // then a palette color on the item, then the first matching rule from the theme
                // manager or the global rules. The away color below can still replace the result,
                // and the own-nick and random colors fill in when nothing was found.
                if (selected)
                {
                    nickColorFound = true;
                    changeText = GetColor(123); //SelectedTextColor
                }
                else if (nicklistItem.RgbNickColor != Color.Empty)
                {
                    nickColorFound = true;
                    changeText = nicklistItem.RgbNickColor;
                }
                else if (nicklistItem.NickColor > -1 && nicklistItem.NickColor < NickListColors.Count)
                {
                    nickColorFound = true;
                    changeText = NickListColors[nicklistItem.NickColor];
                }
                else if (themeManager)
                {
                    if (Options.Options.MainForm.ThemeManager != null && Options.Options.MainForm.ThemeManager.UseNickColors)
                    {
                        var matched = NicklistColors.FindNickColor(itemText, mask, modePrefix, string.Empty,
                            NickItemMethod.Nicklist, cidle, canColor ? formWindow.Server : null,
                            Options.Options.MainForm.ThemeManager.NickColorItems);

                        if (matched != null)
                        {
                            // A matched rule with its Away flag set keeps its color for away
                            // users; otherwise the away color replaces it below.
                            forceNickColorFound = matched.Away;

                            if (!string.IsNullOrEmpty(matched.RgbColor))
                            {
                                nickColorFound = true;
                                changeText = matched.GetRgbColor();
                            }
                            else if (matched.Color > -1)
                            {
                                nickColorFound = true;
                                changeText = NickListColors[matched.Color];
                            }

                            if (!string.IsNullOrEmpty(matched.RgbBackColor))
                            {
                                // A rule can also set the row's background color, by RGB value or
                                // by palette index.
                                bgcolor = matched.GetRgbBackColor();
                            }
                            else if (matched.BackColor > -1)
                            {
                                bgcolor = NickListColors[matched.BackColor];
                            }

                            if (matched.FontStyle != FontStyle.Regular)
                                fontstyle = matched.FontStyle;
                        }
                    }
                }
                else if (NicklistColors.UseNickColors)
                {
                    var matched = NicklistColors.FindNickColor(itemText, mask, modePrefix,
                        channel?.Name ?? string.Empty, NickItemMethod.Nicklist, cidle, canColor ? formWindow.Server : null);
                    if (matched != null)
                    {
                        forceNickColorFound = matched.Away;

                        // A random-color rule leaves nickColorFound unset and flags randomColor,
                        // so the fallback block below picks the channel user's random color.
                        if (matched.RandomColor)
                        {
                            randomColor = true;
                        }
                        else if (!string.IsNullOrEmpty(matched.RgbColor))
                        {
                            nickColorFound = true;
                            changeText = matched.GetRgbColor();
                        }
                        else if (matched.Color > -1)
                        {
                            nickColorFound = true;
                            changeText = NickListColors[matched.Color];
                        }

                        if (!string.IsNullOrEmpty(matched.RgbBackColor))
                        {
                            bgcolor = matched.GetRgbBackColor();
                        }
                        else if (matched.BackColor > -1)
                        {
                            bgcolor = NickListColors[matched.BackColor];
                        }

                        if (matched.FontStyle != FontStyle.Regular)
                            fontstyle = matched.FontStyle;
                    }
                }

                // This applies to selected rows as well, unless a matched rule had its Away flag
                // set.
                if (!forceNickColorFound & away)
                {
                    nickColorFound = true;
                    changeText = GetColor(79); //away color
                }

                if (themeManager)
                {
                    // check for nick icons from thememanager
                    if (Options.Options.MainForm.ThemeManager != null && Options.Options.MainForm.ThemeManager.ShowNicklistIcons)
                    {
                        var matched = NicklistIcons.FindNickIcon(itemText, mask, modePrefix,
                            channel != null ? channel.Name : string.Empty, NickItemMethod.Nicklist,
                            cidle, canColor ? formWindow.Server : null, ItemHeight, true);

                        // Theme icons are scaled to a square one row high and drawn at the left
                        // border.
                        if (matched?.Image != null && matched.Size.Width > 0 && matched.Size.Height > 0)
                        {
                            using (var g = Graphics.FromHdc(hdc))
                            {
                                try
                                {
                                    g.DrawImage(
                                        Drawing.ResizeImage(matched.Image, ItemHeight, ItemHeight),
                                        BorderLeft, drawingRectangle.Y);
                                }
                                catch
                                {
                                    // A failed draw ends the paint early, releasing the context
                                    // without rendering the frame.
                                    bufferedGraphics.Graphics.ReleaseHdc(hdc);
                                    return;
                                }
                            }
                        }
                    }
                }
                else if (NicklistIcons.ShowNicklistIcons) //check if we have icons to display the nicks beside the items
                {
                    Image tempImage = null;
                    var tempSize = Size.Empty;
                    // An icon registered with AddIcon for this nick takes priority over the icon
                    // rules.
                    if (icons.ContainsKey(itemText))
                    {
                        tempImage = NicklistIcons.GetImage(icons[itemText], (short) ItemHeight);
                        tempSize = new Size(tempImage.Width, tempImage.Height);
                    }
                    else
                    {
                        var matched = NicklistIcons.FindNickIcon(itemText, mask, modePrefix,
                            channel != null ? channel.Name : string.Empty, NickItemMethod.Nicklist,
                            cidle, canColor ? formWindow.Server : null, ItemHeight);
                        if (matched != null)
                        {
                            tempImage = NicklistIcons.GetImage(matched.Image, (short) ItemHeight);
                            tempSize = matched.Size;
                        }
                    }
                    if (tempImage != null)
                    {
                        using (var g = Graphics.FromHdc(hdc))
                        {
                            try
                            {
                                g.DrawImage(tempImage, BorderLeft,
                                    drawingRectangle.Y, tempSize.Width, tempSize.Height);
                            }
                            catch (Exception ex)
                            {
                                Tools.SDebug("Nicklist error:" + ex.Message);
                            }
                        }
                    }
                }

                // Fallbacks when no color was chosen: the own nick gets the own-nick color;
                // otherwise a random color is used when random nick colors are enabled for the
                // nicklist and the channel user has one. A random-color rule also lands here, and
                // then skips the own-nick color.
                if (!nickColorFound || randomColor)
                {
                    //its me yellow/brown
                    if (itemIsme && !randomColor)
                    {
                        nickColorFound = true;
                        changeText = GetColor(39); //TextBrownYellow
                    }
                    else if (NicklistColors.UseRandomNickColors &&
                             (NicklistColors.NickItemsMethod & NickItemMethod.Nicklist) == NickItemMethod.Nicklist &&
                             innerNickColor > -1)
                    {
                        nickColorFound = true;
                        if (NicklistColors.UseRgbRandomNickColors)
                        {
                            var newColor = channelUser.NickColor2;
                            var c1 = Drawing.PerceivedBrightness(newColor);
                            var c2 = Drawing.PerceivedBrightness(BackColor);
                            // Perceived brightness is compared with a threshold of 130: when text
                            // and background are both at or above it, or both at or below it, the
                            // text color is reversed. For example, text at 200 on a background at
                            // 240 is reversed.
                            if ((c1 >= 130 && c2 >= 130) || (c1 <= 130 && c2 <= 130))
                            {
                                newColor = Drawing.ReverseColor(newColor);
                            }
                            changeText = newColor;
                        }
                        else
                            changeText = NickListColors[innerNickColor];
                    }
                }

                // Width of the rank symbol in its own style, so the nick text can start right
                // after it.
                var size = MeasureString(prefixstring, hdc, ClientSize.Width - BorderLeft - IconWidth, out int cchars, drawingStyle);

                // Ranked rows draw the symbol in its prefix color, then the rest of the text after
                // it in the nick color, which is the chosen color or the rank's default color.
                // With NicklistStripPrefix only the text after the symbol is drawn, starting at
                // the row's left edge.
                switch (prefchar)
                {
                    case 'q': //Owner
                        focusrect = true;
                        if (!NicklistStripPrefix)
                        {
                            var prefixText = !nickColorFound
                                ? GetColor(98) /*TextOwn*/
                                : changeText;
                            // Prefix color: the selection color on selected rows. With
                            // NicklistColorPrefix it is the rank's prefix color, or the own-nick
                            // color for the own nick when NicklistYouFollow is off; otherwise it
                            // is the nick color.
                            var prefixTextC =
                                selected
                                    ? GetColor(123) /*SelectedTextColor*/
                                    : NicklistColorPrefix
                                        ? (itemIsme && !NicklistYouFollow ? GetColor(39) : GetColor(96))
                                        : prefixText;
                            PaintString(hdc, prefixstring, drawingRectangle.X + size.Width, drawingRectangle.X,
                                drawingRectangle.Y, drawingStyle,
                                bgcolor, prefixTextC);
                            PaintString(hdc, text.Substring(1), -1, drawingRectangle.X + size.Width,
                                drawingRectangle.Y, fontstyle,
                                bgcolor, prefixText);
                        }
                        else
                        {
                            var prefixText = !nickColorFound
                                ? GetColor(98) /*TextOwn*/
                                : changeText;
                            PaintString(hdc, text.Substring(1), -1, drawingRectangle.X,
                                drawingRectangle.Y, fontstyle,
                                bgcolor, prefixText);
                        }
                        break;

                    case 'a': //Protected
                        focusrect = true;
                        if (!NicklistStripPrefix)
                        {
                            var prefixText = !nickColorFound
                                ? GetColor(97) /*TextProtected*/
                                : changeText;
                            var prefixTextC =
                                selected
                                    ? GetColor(123) /*SelectedTextColor*/
                                    : NicklistColorPrefix
                                        ? (itemIsme && !NicklistYouFollow ? GetColor(39) : GetColor(95))
                                        : prefixText;
                            PaintString(hdc, prefixstring, drawingRectangle.X + size.Width, drawingRectangle.X,
                                drawingRectangle.Y, drawingStyle,
                                bgcolor, prefixTextC);
                            PaintString(hdc, text.Substring(1), -1, drawingRectangle.X + size.Width,
                                drawingRectangle.Y, fontstyle,
                                bgcolor, prefixText);
                        }
                        else
                        {
                            var prefixText = !nickColorFound
                                ? GetColor(97) /*TextProtected*/
                                : changeText;
                            PaintString(hdc, text.Substring(1), -1, drawingRectangle.X,
                                drawingRectangle.Y, fontstyle,
                                bgcolor, prefixText);
                        }
                        break;

                    case 'o': //Op
                        focusrect = true;
                        if (!NicklistStripPrefix)
                        {
                            var prefixText = !nickColorFound
                                ? GetColor(32) /*TextOp*/
                                : changeText;
                            var prefixTextC =
                                selected
                                    ? GetColor(123) /*SelectedTextColor*/
                                    : NicklistColorPrefix
                                        ? (itemIsme && !NicklistYouFollow ? GetColor(39) : GetColor(40))
                                        : prefixText;
                            PaintString(hdc, prefixstring, drawingRectangle.X + size.Width, drawingRectangle.X,
                                drawingRectangle.Y, drawingStyle,
                                bgcolor, prefixTextC);
                            PaintString(hdc, text.Substring(1), -1, drawingRectangle.X + size.Width,
                                drawingRectangle.Y, fontstyle,
                                bgcolor, prefixText);
                        }
                        else
                        {
                            var prefixText = !nickColorFound
                                ? GetColor(32) /*TextOp*/
                                : changeText;
                            PaintString(hdc, text.Substring(1), -1, drawingRectangle.X,
                                drawingRectangle.Y, fontstyle,
                                bgcolor, prefixText);
                        }
                        break;

                    case 'h': //HalfOp
                        focusrect = true;
                        if (!NicklistStripPrefix)
                        {
                            var prefixText = !nickColorFound
                                ? GetColor(33) /*TextHalfOp*/
                                : changeText;
                            var prefixTextC =
                                selected
                                    ? GetColor(123) /*SelectedTextColor*/
                                    : NicklistColorPrefix
                                        ? (itemIsme && !NicklistYouFollow ? GetColor(39) : GetColor(41))
                                        : prefixText;

                            PaintString(hdc, prefixstring, drawingRectangle.X + size.Width, drawingRectangle.X,
                                drawingRectangle.Y, drawingStyle,
                                bgcolor, prefixTextC);
                            PaintString(hdc, text.Substring(1), -1, drawingRectangle.X + size.Width,
                                drawingRectangle.Y, fontstyle,
                                bgcolor, prefixText);
                        }
                        else
                        {
                            var prefixText = !nickColorFound
                                ? GetColor(33) /*TextHalfOp*/
                                : changeText;
                            PaintString(hdc, text.Substring(1), -1, drawingRectangle.X,
                                drawingRectangle.Y, fontstyle,
                                bgcolor, prefixText);
                        }
                        break;

                    case 'v': //Voice
                        focusrect = true;
                        if (!NicklistStripPrefix)
                        {
                            var prefixText = !nickColorFound
                                ? GetColor(34) /*TextVoice*/
                                : changeText;
                            var prefixTextC =
                                selected
                                    ? GetColor(123) /*SelectedTextColor*/
                                    : NicklistColorPrefix
                                        ? (itemIsme && !NicklistYouFollow ? GetColor(39) : GetColor(42))
                                        : prefixText;
                            PaintString(hdc, prefixstring, drawingRectangle.X + size.Width, drawingRectangle.X,
                                drawingRectangle.Y, drawingStyle,
                                bgcolor, prefixTextC);
                            PaintString(hdc, text.Substring(1), -1, drawingRectangle.X + size.Width,
                                drawingRectangle.Y, fontstyle,
                                bgcolor, prefixText);
                        }
                        else
                        {
                            var prefixText = !nickColorFound
                                ? GetColor(34) /*TextVoice*/
                                : changeText;
                            PaintString(hdc, text.Substring(1), -1, drawingRectangle.X,
                                drawingRectangle.Y, fontstyle,
                                bgcolor, prefixText);
                        }
                        break;
                }

                // Rows without a recognised rank draw their full text, in the chosen color or
                // ForeColor.
                if (!focusrect)
                {
                    var nickText = !nickColorFound
                        ? ForeColor
                        : changeText;
                    PaintString(hdc, text, -1,
                        drawingRectangle.X, drawingRectangle.Y, fontstyle,
                        bgcolor, nickText);
                }

                if (DrawLines)
                {
                    using (var linebrush = new SolidBrush(Options.ColorOptions.GetColor(Enums.Color.HorizontalLine)))
                    {
                        // The context is released for the GDI+ fill and taken again afterwards,
                        // because the buffer's Graphics cannot draw while its context is held.
                        bufferedGraphics.Graphics.ReleaseHdc(hdc);
                        bufferedGraphics.Graphics.FillRectangle(linebrush, 0, drawingRectangle.Y, ClientSize.Width, 1);
                        hdc = bufferedGraphics.Graphics.GetHdc();

                    }
                }

                drawingRectangle.Y += ItemHeight;
            }

            // Unless the list fills its parent, a strip in the border color is painted over the
            // left border area, or at the client width when the list is docked left.
            if (Dock != DockStyle.Fill)
            {
                using (var backBrush = new SolidBrush(GetColor(76) /*bcolor*/))
                {
                    using (var g = Graphics.FromHdc(hdc))
                    {
                        g.FillRectangle(backBrush, Dock == DockStyle.Left ? ClientSize.Width : 0, 0,
                            BorderLeft == 0 ? 0 : BorderLeft - 1, ClientSize.Height);
                    }
                }
            }

            bufferedGraphics.Graphics.ReleaseHdc(hdc);
            // The finished frame is copied to the screen in one operation.
            bufferedGraphics.Render(e.Graphics);
        }

        /// <summary>
        /// Left empty because OnPaint clears and fills the whole area itself; erasing first would
        /// paint the background twice.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnResize(EventArgs e)
        {
            // A resize to a real size cancels a pending hide.
            if (Height > 1 && Width > 1)
                StopAutoHide();

            // Child panels are stretched across the width right of the border and pinned to the
            // bottom edge.
            for (var i = 0; i < Controls.Count; i++)
            {
                if (Controls[i] is ScrollbarFix)
                    continue;
                Controls[i].Width = ClientSize.Width - BorderLeft + 1;
                Controls[i].Location = new Point((BorderLeft - 1), ClientSize.Height - Controls[i].Height);
            }

            // When the control is too small to draw into, the buffer and scroll range are left as
            // they are and only the background image is refreshed.
            if (ClientSize.Width - (scrollBar.Visible ? scrollBar.Width : 0) <= 2 || RealHeight <= 2)
            {
                base.OnResize(e);
                ResizeBackgroundImage();
                return;
            }

            //recreate the graphicsbuffer
            bufferedGraphics?.Dispose();
            // The new buffer covers the whole client area; MaximumBuffer is set to the row area
            // before allocation.
            var rect = new Rectangle();
            rect.X = 0;
            rect.Y = 0;
            rect.Width = ClientSize.Width;
            rect.Height = ClientSize.Height;
            var bufferSize = new Size(ClientSize.Width - BorderLeft, RealHeight);
            if (bufferSize.Width < 1)
                bufferSize.Width = 1;
            if (bufferSize.Height < 1)
                bufferSize.Height = 1;
            bufferedGraphicsContext.MaximumBuffer = bufferSize;
            using (var g = CreateGraphics())
            {
                bufferedGraphics = bufferedGraphicsContext.Allocate(g, rect);
                Drawing.ResetGraphics(bufferedGraphics.Graphics);
            }

            // The bar runs down the right edge from below the header, over the row area.
            scrollBar.Bounds = new Rectangle(ClientSize.Width - scrollBar.Width, BorderTop, scrollBar.Width, RealHeight);

            // When everything fits, the bar is hidden and the view returns to the top; otherwise
            // the bar shows in mode 0, and the range is set as in NicklistChanged.
            var viewableItemCount = Math.Min(items.Count, ViewableItemCount) + 1;
            if (items.Count > ViewableItemCount)
                scrollBar.Visible = ShowScrollbar == 0;
            else
            {
                scrollBar.Visible = false;
                scrollBar.Value = scrollBar.Minimum;
            }
            scrollBar.Maximum = items.Count;
            scrollBar.LargeChange = viewableItemCount < 0 ? 0 : viewableItemCount;
            scrollBar.Minimum = 0;
            base.OnResize(e);
            ResizeBackgroundImage();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Managed resources are only touched when disposing; font handles are released on
                // both paths.
                items.Clear();
                bufferedGraphics?.Dispose();
                bufferedGraphicsContext?.Dispose();
                if (scrollBar != null)
                    scrollBar.ValueChanged -= ScrollValueChanged;
            }
            MemoryCleanup();
            base.Dispose(disposing);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            // Dragging files highlights the row under the pointer as the drop target, dragged tabs
            // are handed to the main form's docking, and anything else is refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.All;
                // Row under the pointer: the first visible row plus the pointer's distance below
                // the header divided by the row height.
                var pos = scrollBar.Value + ((PointToClient(new Point(e.X, e.Y)).Y - BorderTop)/ItemHeight);
                ClearSelection();
                if (pos >= 0 && pos < items.Count)
                    AddSelection(pos);
                Invalidate();
            }
            else if (e.Data.GetDataPresent(typeof (NewTabControl.Tab)))
            {
                Options.Options.MainForm.DockDragOver(e);
            }
            else
                e.Effect = DragDropEffects.None;
            base.OnDragOver(e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            // Any drop restarts the hide timer, whatever was dropped.
            StartAutoHide();

            // if we recieve a file drop
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // if we recieved it on a channel
                if (formWindow == null || formWindow.WindowType != WindowType.Channel)
                    return;

                // get the nickname
                var p = PointToClient(new Point(e.X, e.Y));
                // The target nick comes from the row under the drop point; empty or out-of-range
                // rows drop nothing.
                var index = (scrollBar.Value > -1 ? scrollBar.Value : 0) + ((p.Y - BorderTop) / ItemHeight);
                if(index <= -1 || index >= items.Count || string.IsNullOrEmpty(items[index].Text))
                    return;
                var nick = items[index].Text;

                // One leading symbol from the server's prefix set is removed.
                var prefixes = Options.Options.MainForm.IrcCore.GetPrefix(formWindow.Server);
                for (var i = 0; i < prefixes.Length; i++)
                {
                    if (nick[0] != prefixes[i])
                        continue;
                    nick = nick.Substring(1);
                    break;
                }

                //gather the list of attached dragdrops
                var dropItems = ModifierKeys == Keys.Shift ? MouseOptions.DropShift : MouseOptions.DropNoShift;

                // Each file runs only the first drop entry whose wildcard pattern matches it, and
                // Shift held at drop time picks the alternative list. The nick and the file path
                // passed through Qt() become the script's parameters.
                var filedrops = (string[])e.Data.GetData(DataFormats.FileDrop);

                for (var i = 0; i < filedrops.Length; i++)
                {
                    for (var x = 0; x < dropItems.Count; x++)
                    {
                        if (!dropItems[x].FileType.WildCard(true).IsMatch(filedrops[i]))
                            continue;

                        CoreScript coreScript = new CoreScript(string.Empty);
                        Parser.Parse(coreScript, dropItems[x].Command, 0, false);
                        Scripting.OnEvent(new Script(coreScript), string.Empty, 0, string.Empty,
                            formWindow.Server != null && formWindow.Server.Users.ContainsKey(formWindow.WindowName) ? //user
                                formWindow.Server.Users[formWindow.WindowName] : null,
                            Scripting.FindChannel(formWindow), //channel
                            formWindow.Server, //server
                            WindowControl.SelectedWindow, //window
                            $"{nick} {filedrops[i].Qt()}".Split(' '),//parmmessage
                            new string[] {}, //identmessage
                            $"{nick} {filedrops[i].Qt()}".Split(' '), //text
                            new string[] {}, //escapedtext
                            new string[] {}, //identtext
                            $"{nick} {filedrops[i].Qt()}".Split(' '), //triggeractions
                            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), //triggermatches
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                            new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), //LocalVariables
                            new List<string>(), //ganchors
                            new List<Scripting.Calias>(), //calias
                            new List<ModesStruct>(), //modesstructs
                            null,
                            null, false, true, string.Empty, false, string.Empty);

                        break;
                    }
                }
            }
            else if (e.Data.GetDataPresent(typeof (NewTabControl.Tab)))
                Options.Options.MainForm.DockDragDrop(e);
            base.OnDragDrop(e);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            StartAutoHide();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Failures while resetting the window's multiline state are ignored.
            try
            {
                if (formWindow == null) return;
                var isactive = formWindow.IsActive;
                WindowControl.ResetMultiline(formWindow);
            }
            catch
            {
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // The pointer inside the list cancels hiding and sets the window's ScrollNicklist
            // flag.
            StopAutoHide();

            if (formWindow == null) return;
            formWindow.ScrollNicklist = true;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // Clears tooltip tracking, records this window as the one last left, runs the shared
            // leave handling (which may start auto-hide) and stops any drag auto-scroll.
            toolTipIndex = -1;
            if (formWindow != null)
                Identifiers.LeftWindow = formWindow;

            base.OnMouseLeave(e);
            OnMouseLeave(this, e);

            scrollTimer.Enabled = false;

            if (formWindow == null) return;
            formWindow.ScrollNicklist = false;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // After a right click the keyboard focus returns to the window's editbox.
            if (e.Button != MouseButtons.Right)
                return;

            if (formWindow != null && formWindow.Editbox != null)
                formWindow.Editbox.Focus();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // A bar hidden by its auto-hide appears when items overflow and the pointer comes
            // within one scroll bar width of the right edge.
            if (scrollBar.AutoHide && !Capture && !scrollBar.Visible && ScrollbarNeeded() &&
                e.X >= Width - SystemInformation.VerticalScrollBarWidth)
            {
                scrollBar.Visible = true;
                return;
            }

            // Row under the pointer: with a 21 px header and 15 px rows, y = 51 over Value 10
            // gives row 12.
            var y = scrollBar.Value + ((e.Y - BorderTop)/itemHeight);

            // Without a drag, channel rows get a tooltip, which is evaluated again only when the
            // pointer moves to another row.
            if (!mousedown && formWindow != null && formWindow.WindowType == WindowType.Channel)
            {
                if (!ShowTooltip || items.Count <= 0 || y <= -1 || y >= items.Count)
                {
                    toolTipIndex = -1;
                    toolTip.SetToolTip(this, string.Empty);
                    return;
                }

                if (y != toolTipIndex)
                {
                    // The old text is cleared before the template is evaluated with the hovered
                    // user, channel, server and window as script context.
                    toolTip.SetToolTip(this, string.Empty);
                    toolTipIndex = y;
                    var text = IrcCore.StripPrefixfromNick(items[toolTipIndex].Text,
                        formWindow != null ? formWindow.Server : null);

                    var script = new Script(new CoreScript(string.Empty));

                    script.User = formWindow != null && formWindow.Server != null && formWindow.Server.Users.ContainsKey(text) ? 
                        formWindow.Server.Users[text] : null;

                    script.Channel = Scripting.FindChannel(formWindow);
                    script.Server = formWindow != null ? formWindow.Server : null;
                    script.Window=formWindow != null ? formWindow.Name : string.Empty;
                    script.Message=text.Split(' ');
                    script.Messagex=text.Split(' ');
                    script.ParmMessagex=text.Split(' ');

                    var wc = MetaIdentifiers.ParseIdentifiers(TooltipText, false, false, null, 1, false);
                    var reply = Scripting.ExecuteIdentifiersWrapper(script, 1, wc).Trim(' ');
                    toolTip.SetToolTip(this, reply);
                }
                return;
            }

            // During a drag, the first row band starts scrolling up and the band of one row height
            // ending at RealHeight starts scrolling down, both through scrollTimer. Elsewhere the
            // timer stops and the selection follows the pointer, but only when the row changed.
            if (mousedown)
            {
                if (e.Y >= BorderTop && e.Y <= BorderTop + ItemHeight)
                {
                    scrollTimerUp = true;
                    if (!scrollTimer.Enabled)
                        scrollTimer.Enabled = true;
                }
                else if (e.Y >= RealHeight - ItemHeight && e.Y <= RealHeight)
                {
                    scrollTimerUp = false;
                    if (!scrollTimer.Enabled)
                        scrollTimer.Enabled = true;
                }
                else if (scrollTimer.Enabled)
                {
                    scrollTimer.Enabled = false;
                    MouseSelect(e.Y, false, false);
                }
                else if (y != lastMouseMoveIndex)
                {
                    MouseSelect(e.Y, false, false);
                }
            }
            lastMouseMoveIndex = y;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Clicking activates the owning window, or resets the tree bar selection when the
            // window is already active.
            if (formWindow != null)
            {
                if (!formWindow.IsActive)
                    formWindow.Activate();
                else
                    Options.Options.MainForm.DockManager.Treebar.ResetSelected();
            }

            var index = scrollBar.Value + ((e.Y - BorderTop)/ItemHeight);
            // A click that maps before the first row or beyond the list clears the selection,
            // except in custom windows.
            if (index < 0 || index > items.Count)
            {
                if (formWindow == null || formWindow.WindowType != WindowType.Custom)
                    ClearSelection();
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Right-clicking a row that is already selected keeps the whole selection, so the
                // menu acts on every selected nick.
                if (!selectedIndices.Contains(index))
                {
                    ClearSelection();
                    AddSelection(index);
                }

                lastClickIndex = index;
            }
            else
            {
                mousedown = true;
                var shift = (ModifierKeys & Keys.Shift) != 0;
                var ctrl = (ModifierKeys & Keys.Control) != 0;
                if (shift | ctrl | NicklistMultiSelect)
                {
                    // Ctrl, or multi-select mode, toggles the clicked row and makes it the new
                    // anchor.
                    if (ctrl || NicklistMultiSelect)
                    {
                        if (selectedIndices.Contains(index))
                            RemoveSelection(index);
                        else
                            AddSelection(index);
                        lastClickIndex = index;
                    }
                    else
                    {
                        // Shift selects every row from the anchor to the clicked row, and the
                        // anchor itself stays where it is.
                        if (lastClickIndex > items.Count)
                            lastClickIndex = items.Count;
                        var startOfRange = Math.Min(lastClickIndex, index);
                        var endOfRange = Math.Max(lastClickIndex, index);
                        ClearSelection();
                        for (var x = startOfRange; x < endOfRange + 1; x++)
                            AddSelection(x);
                    }
                }
                else
                {
                    // A plain click selects only the clicked row and anchors there.
                    ClearSelection();
                    AddSelection(index);
                    lastClickIndex = index;
                }
            }
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            scrollTimer.Enabled = false;

            // Releasing the button with Ctrl held fixes every selected row into ctrlIndices, so a
            // later drag keeps them selected.
            if (mousedown && (ModifierKeys & Keys.Control) == Keys.Control)
            {
                for (var i = 0; i < selectedIndices.Count; i++)
                {
                    if (!ctrlIndices.Contains(selectedIndices[i]))
                        ctrlIndices.Add(selectedIndices[i]);
                }
            }

            mousedown = false;

            // The release that ends a double-click only clears the flag.
            if (doubleclick)
            {
                doubleclick = false;
                return;
            }

            // A single left click in a custom window raises the list box click event with the
            // selected item.
            if (e.Button != MouseButtons.Left || formWindow == null ||
                formWindow.WindowType != WindowType.Custom || e.Clicks > 1)
                return;

            Scripting.OnMouse(Scripting.CustomEventsEnum.ListBoxClick, formWindow, GetSelectedItem(), true, false, -1, -1, -1);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // The flag is set first, so the matching OnMouseUp skips the single-click handling.
            doubleclick = true;
            ExecuteDoubleclick(e.Button);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Arrow keys and Tab reach OnKeyDown instead of moving focus. The combined values
            // equal Shift plus Tab, Left, Up, Right and Down: LButton|Back is 1 + 8 = 9 (Tab),
            // LButton|MButton|Space is 1 + 4 + 32 = 37 (Left), RButton|MButton|Space is 38 (Up),
            // LButton|RButton|MButton|Space is 39 (Right) and Back|Space is 40 (Down).
            switch (keyData)
            {
                case Keys.Tab:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                case Keys.LButton | Keys.Back | Keys.Shift:
                case Keys.LButton | Keys.MButton | Keys.Space | Keys.Shift:
                case Keys.RButton | Keys.MButton | Keys.Space | Keys.Shift:
                case Keys.LButton | Keys.RButton | Keys.MButton | Keys.Space | Keys.Shift:
                case Keys.Back | Keys.Space | Keys.Shift:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        #endregion

        #region "Private Methods"

        private bool ScrollbarNeeded()
        {
            // True when at least one row fits and the items overflow the view.
            return ViewableItemCount > 0 && items.Count > ViewableItemCount;
        }

        private void ScrollTimerOnTick(object sender, EventArgs e)
        {
            // Scrolling up selects one row above the pointer's row on each tick until the top is
            // reached. Scrolling down selects one row below it until Value reaches the item count.
            if (scrollTimerUp)
            {
                if (scrollBar.Value > 0)
                    MouseSelect(PointToClient(MousePosition).Y, true, false);
                else
                    scrollTimer.Stop();
            }
            else
            {
                if (scrollBar.Value < items.Count)
                    MouseSelect(PointToClient(MousePosition).Y, false, true);
                else
                    scrollTimer.Stop();
            }
        }

        private void MouseSelect(int y, bool up, bool down)
        {
            //deselect all items outside the ctrl highlighted items
            var fI = FocusIndex;
            // Negative indices end the call without changing anything.
            var index = scrollBar.Value + ((y - BorderTop)/ItemHeight);
            if (index < 0)
                return;

            // During auto-scroll the target moves one row beyond the pointer and is scrolled into
            // view.
            if (up || down)
            {
                if (up)
                    index -= 1;
                else
                    index += 1;
                if (index < 0) return;
                if (index > items.Count) return;
                EnsureVisible(index);
            }

            // Drag selection needs the option, a focus row and at least one item.
            if (!MouseDragSelect || fI < 0 || items.Count == 0) return;

            // The previous drag range, from the anchor to the old focus, is deselected except for
            // Ctrl-fixed rows; then the range from the anchor to the new row is selected. Example:
            // anchor 5, old focus 9 and pointer at 7 clear rows 5 to 9 and select 5 to 7 again.
            var startOfRange = Math.Min(lastClickIndex, fI);
            var endOfRange = Math.Max(lastClickIndex, fI);
            for (var x = startOfRange; x < endOfRange + 1; x++)
            {
                if ((x < 0) | (x >= items.Count)) continue;
                if (ctrlIndices.Contains(x)) continue;
                if (selectedIndices.Contains(x))
                    selectedIndices.Remove(x);
            }
            startOfRange = Math.Min(lastClickIndex, index);
            endOfRange = Math.Max(lastClickIndex, index);
            for (var x = startOfRange; x < endOfRange + 1; x++)
            {
                if ((x < 0) | (x >= items.Count)) continue;
                if (!selectedIndices.Contains(x))
                    selectedIndices.Add(x);
            }
            FocusIndex = index;
            SelectedIndex = index;

            SyncSelection(this);
            Invalidate();
        }

        internal void MoveSelection(int index)
        {
            // Adjusts the selection for an item inserted at index: the focus and every selected or
            // Ctrl-fixed index at or after it move down one. Example: selected rows 2, 5 and 8
            // with an insert at 5 become 2, 6 and 9.
            if (focusIndex >= index)
                focusIndex++;
            
            var newSelectedIndicies = new List<int>();
            for (var x = 0; x < selectedIndices.Count; x++)
            {
                if (selectedIndices[x] >= index)
                    newSelectedIndicies.Add(selectedIndices[x] + 1);
                else
                    newSelectedIndicies.Add(selectedIndices[x]);
            }

            var newctrlIndicesindicies = new List<int>();
            for (var x = 0; x < ctrlIndices.Count; x++)
            {
                if (ctrlIndices[x] >= index)
                    newctrlIndicesindicies.Add(ctrlIndices[x] + 1);
                else
                    newctrlIndicesindicies.Add(ctrlIndices[x]);
            }

            selectedIndices.Clear();
            selectedIndices.AddRange(newSelectedIndicies);
            ctrlIndices.Clear();
            ctrlIndices.AddRange(newctrlIndicesindicies);
            SyncSelection(this);
        }

        internal void RemoveItems(int startindex, int endindex)
        {
            // Removes the items from startindex up to but not including endindex. Selected and
            // Ctrl-fixed indices inside that range are dropped, and those after startindex move up
            // by the removed count: removing 3 to 6 turns 1, 4 and 7 into 1 and 4.
            var removedItemCount = endindex - startindex;

            if (focusIndex >= startindex && focusIndex < endindex)
                focusIndex -= (focusIndex - removedItemCount);

            var newSelectedIndicies = new List<int>();
            for (var x = 0; x < selectedIndices.Count; x++)
            {
                if (!(selectedIndices[x] >= startindex && selectedIndices[x] < endindex))
                {
                    if (selectedIndices[x] > startindex)
                        newSelectedIndicies.Add(selectedIndices[x] - removedItemCount);
                    else
                        newSelectedIndicies.Add(selectedIndices[x]);
                }
            }

            var newctrlIndicesindicies = new List<int>();
            for (var x = 0; x < ctrlIndices.Count; x++)
            {
                if (!(ctrlIndices[x] >= startindex && ctrlIndices[x] < endindex))
                {
                    if (ctrlIndices[x] > startindex)
                        newctrlIndicesindicies.Add(ctrlIndices[x] - removedItemCount);
                    else
                        newctrlIndicesindicies.Add(ctrlIndices[x]);
                }
            }
            items.RemoveRange(startindex, removedItemCount);
            selectedIndices.Clear();
            selectedIndices.AddRange(newSelectedIndicies);
            ctrlIndices.Clear();
            ctrlIndices.AddRange(newctrlIndicesindicies);
            SyncSelection(this);
        }

        private void UpdateSelectedNicks(CsList selectedNicks, string selectedNick)
        {
            // Rebuilds the selection from nick texts after the list changed, without keeping
            // Ctrl-fixed rows. Every row matching a remembered name is selected, and the row
            // matching selectedNick becomes the focus and primary row.
            ctrlIndices.Clear();
            selectedIndices.Clear();

            for (var i = 0; i < items.Count; i++)
            {
                for (var x = 0; x < selectedNicks.Count; x++)
                {
                    if (Strings.Compare(selectedNicks[x], items[i].Text, true))
                        selectedIndices.Add(i);

                    if (Strings.Compare(selectedNick, items[i].Text, true))
                    {
                        FocusIndex = i;
                        SelectedIndex = i;
                    }
                }
            }
            SyncSelection(this);
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            // Shared by the control and its scroll bar: the tooltip is cleared and, with auto-hide
            // on and no menu open, the hide timer starts.
            lastMouseMoveIndex = -1;

            if (toolTip.Active)
                toolTip.SetToolTip(this, string.Empty);

            if (!autoHide || ContextMenuStrip.Visible)
                return;
            StartAutoHide();
        }

        private Color GetColor(int color)
        {
            // Color table lookup; the theme manager preview reads its own table.
            if (themeManager)
                return (Color)ThemeManager.Colors[color];
            return (Color)ColorOptions.Colors[color];
        }

        private Color GetMessageColor(int color)
        {
            // Palette lookup for inline color codes: a negative value means ForeColor, and indexes
            // past the palette give white.
            if (color < 0)
                return ForeColor;
            if (color > -1 && color < NickListColors.Count)
                return NickListColors[color];
            return Color.White;
        }

        private string GetSelectedItem()
        {
            // The primary row's nick without prefix, or empty when no valid row is selected.
            return items.Count > 0 && SelectedIndex > -1 && SelectedIndex < items.Count
                ? IrcCore.StripPrefixfromNick(items[SelectedIndex].Text, formWindow != null ? formWindow.Server : null)
                : string.Empty;
        }

        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            // Opening is cancelled unless a menu gets built: items are cleared first, and no menu
            // appears without an owner or in the theme manager.
            e.Cancel = true;
            ContextMenuStrip.Items.Clear();

            if (formWindow == null || themeManager)
                return;

            e.Cancel = false;

            // The user for the menu is the first selected nick, or the first row when nothing is
            // selected.
            var nicky = string.Empty;
            if (selectedIndices.Count > 0 && selectedIndices[0] > -1 && selectedIndices[0] < items.Count)
                nicky = IrcCore.StripPrefixfromNick(items[selectedIndices[0]].Text,
                    formWindow.Server);
            else if (items.Count > 0)
                nicky = IrcCore.StripPrefixfromNick(items[0].Text, formWindow.Server);

            var sb = new StringBuilder();
            var otherTags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // All selected nicks, prefix-stripped and space-separated, become the menu's
            // parameters; the first row stands in when none is selected.
            if (selectedIndices.Count > 0)
            {
                for (var i = 0; i < selectedIndices.Count; i++)
                {
                    if (selectedIndices[i] <= -1 || selectedIndices[i] >= items.Count)
                        continue;
                    sb.Append(IrcCore.StripPrefixfromNick(items[selectedIndices[i]].Text,
                        formWindow.Server));
                    sb.Append(' ');
                }
            }

            if (sb.Length == 0 && items.Count > 0)
                sb.Append(IrcCore.StripPrefixfromNick(items[0].Text, formWindow.Server));

            List<KeyValuePair<CoreScript, CoreScript>> list = null;
            // Channel windows use the Nicklist menu and custom windows a menu named after the
            // window; the tags tell the menu script which menu and context it runs in.
            switch (formWindow.WindowType)
            {
                case WindowType.Channel:
                    otherTags.Add("$menu", "nicklist");
                    otherTags.Add("$menutype", "nicklist");
                    otherTags.Add("$menucontext", "window");
                    list = Menus.BuildMenu("Nicklist");
                    break;
                case WindowType.Custom:
                    otherTags.Add("$menu", formWindow.Name);
                    otherTags.Add("$menutype", "custom");
                    otherTags.Add("$menucontext", "window");
                    list = Menus.BuildMenu(formWindow.WindowName);
                    break;
            }

            Scripting.OnMenu(list, formWindow.WindowType == WindowType.Channel && formWindow.Server != null && formWindow.Server.Users.ContainsKey(nicky) ? formWindow.Server.Users[nicky] : null, Scripting.FindChannel(formWindow), formWindow.Server,
                ContextMenuStrip.Items, sb.ToString().Trim(' ').Split(' '), otherTags, formWindow.Name,
                OnMenuType.Nicklist, OnMenuContext.Window, formWindow.WindowType == WindowType.Custom);

            // An empty menu is not shown, and a custom window then gets its right-click event.
            if (list == null || list.Count == 0)
            {
                if (formWindow.WindowType == WindowType.Custom)
                    Scripting.OnMouse(Scripting.CustomEventsEnum.RightClick, formWindow);

                e.Cancel = true;
            }
        }

        private void ShowMenu(Point p)
        {
            try
            {
                // Failures while showing the menu are ignored.
                ContextMenuStrip.Show(this, p);
            }
            catch
            {
            }
        }

        private int GetUser(string checkText, int lastIndex, Server server)
        {
            // Returns the first row from lastIndex on whose stripped nick starts with checkText,
            // without regard to case, and is not lastNick. A negative lastIndex finds nothing.
            for (var x = lastIndex; x < items.Count; x++)
            {
                if (lastIndex <= -1) continue;
                var itemName = IrcCore.StripPrefixfromNick(items[x].Text, server);
                if (itemName.StartsWith(checkText, StringComparison.OrdinalIgnoreCase) &&
                    !Strings.Compare(itemName, lastNick, true))
                    return x;
            }
            return -1;
        }

        private void ScrollValueChanged(object o, EventArgs e)
        {
            Invalidate();
        }

        private void ScrollUp(bool shift)
        {
            SetIndex(FocusIndex - 1, shift);
        }

        private void ScrollDown(bool shift)
        {
            SetIndex(FocusIndex + 1, shift);
        }

        internal void PageDown(bool shift)
        {
            // Moves the focus by LargeChange rows, which is the visible row count plus one.
            SetIndex(FocusIndex + scrollBar.LargeChange, shift);
        }

        internal void PageUp(bool shift)
        {
            SetIndex(FocusIndex - scrollBar.LargeChange, shift);
        }

        private void SetIndex(int index, bool shift)
        {
            // Clamps to the list: a negative index becomes 0, and anything at or past the last row
            // becomes the last row. An empty list ends at -1.
            if (index < 0)
                index = 0;

            if (index >= items.Count - 1)
                index = items.Count - 1;

            ClearSelection();

            // With Shift, the rows from the anchor to index are selected and index ends as the
            // focus. Without Shift, index becomes the only selection and the new anchor.
            if (shift)
            {
                if (lastClickIndex > items.Count)
                    lastClickIndex = items.Count;

                var startOfRange = Math.Min(lastClickIndex, index);
                var endOfRange = Math.Max(lastClickIndex, index);
                for (var x = startOfRange; x < endOfRange + 1; x++)
                    AddSelection(x);

                AddSelection(index);
            }
            else
            {
                lastClickIndex = index;
                AddSelection(index);
            }

            EnsureVisible(index);
        }

// ReSharper disable once FunctionComplexityOverflow
        private void PaintColors(IntPtr hdc, NicklistItem nicklistItem, int width, int height, bool selected)
        {
            // Draws a row with inline formatting. Plain characters build up a run, and each
            // control character first flushes that run with the current style and colors, then
            // changes that state. width is the x position of the next run and grows with each
            // flush; height is the row's y position.
            var builder = new StringBuilder();

            // The item's own palette color is the default foreground that reset codes return to.
            short fore = -1;
            if (nicklistItem.NickColor > -1)
                fore = (short) nicklistItem.NickColor;

            var defaultFore = fore;
            short back = -1;
            var b = false;
            var i = false;
            var u = false;
            var s = false;
            var f = fontStyle;
            var foreC = false;
            var backC = false;
            var reverse = false;

            for (var x = 0; x < nicklistItem.Text.Length; x++)
            {
                int chars;

                switch (nicklistItem.Text[x])
                {
                    // 0x16 swaps the roles of the colors: the foreground color fills the
                    // background, and the text is drawn in BackColor.
                    case (char) 0x16:
                        if (builder.Length > 0)
                        {
                            var size = MeasureString(builder.ToString(), hdc, width, out chars, f);
                            PaintString(hdc, builder.ToString(), width + size.Width, width, height, f,
                                selected ? GetColor(122) : reverse ? GetMessageColor((int) fore) : (back == -1 ? BackColor : GetMessageColor((int) back)),
                                selected ? GetColor(123) : reverse ? BackColor : GetMessageColor((int) fore));
                            width += size.Width;
                            builder.Length = 0;
                        }

                        reverse = !reverse;
                        break;

                    // 0x0F resets the font style to the base style, the foreground to the item's
                    // color and the background to none.
                    case (char) 0x0F:
                        if (builder.Length > 0)
                        {
                            var size = MeasureString(builder.ToString(), hdc, width, out chars, f);
                            PaintString(hdc, builder.ToString(), width + size.Width, width, height, f,
                                selected ? GetColor(122) : reverse ? GetMessageColor((int) fore) : (back == -1 ? BackColor : GetMessageColor((int) back)),
                                selected ? GetColor(123) : reverse ? BackColor : GetMessageColor((int) fore));
                            width += size.Width;
                            builder.Length = 0;
                        }
                        f = fontStyle;
                        fore = defaultFore;
                        foreC = false;
                        b = false;
                        i = false;
                        u = false;
                        s = false;
                        backC = false;
                        back = -1;
                        break;

                    // 0x02 toggles bold; turning it off keeps bold when the base font style
                    // already has it.
                    case (char) 0x02:
                        if (builder.Length > 0)
                        {
                            var size = MeasureString(builder.ToString(), hdc, width, out chars, f);
                            PaintString(hdc, builder.ToString(), width + size.Width, width, height, f,
                                selected ? GetColor(122) : reverse ? GetMessageColor((int) fore) : (back == -1 ? BackColor : GetMessageColor((int) back)),
                                selected ? GetColor(123) : reverse ? BackColor : GetMessageColor((int) fore));
                            width += size.Width;
                            builder.Length = 0;
                        }

                        if (b)
                        {
                            if ((fontStyle & FontStyle.Bold) != FontStyle.Bold)
                                f ^= FontStyle.Bold;
                            b = false;
                        }
                        else
                        {
                            f |= FontStyle.Bold;
                            b = true;
                        }
                        break;

                    // 0x1F toggles underline in the same way as bold.
                    case (char) 0x1F:
                        if (builder.Length > 0)
                        {
                            var size = MeasureString(builder.ToString(), hdc, width, out chars, f);
                            PaintString(hdc, builder.ToString(), width + size.Width, width, height, f,
                                selected ? GetColor(122) : reverse ? GetMessageColor((int) fore) : (back == -1 ? BackColor : GetMessageColor((int) back)),
                                selected ? GetColor(123) : reverse ? BackColor : GetMessageColor((int) fore));
                            width += size.Width;
                            builder.Length = 0;
                        }

                        if (u)
                        {
                            if ((fontStyle & FontStyle.Underline) != FontStyle.Underline)
                                f ^= FontStyle.Underline;
                            u = false;
                        }
                        else
                        {
                            f |= FontStyle.Underline;
                            u = true;
                        }
                        break;

                    // 0x1D toggles italic in the same way as bold.
                    case (char) 0x1D:
                        if (builder.Length > 0)
                        {
                            var size = MeasureString(builder.ToString(), hdc, width, out chars, f);
                            PaintString(hdc, builder.ToString(), width + size.Width, width, height, f,
                                selected ? GetColor(122) : reverse ? GetMessageColor((int) fore) : (back == -1 ? BackColor : GetMessageColor((int) back)),
                                selected ? GetColor(123) : reverse ? BackColor : GetMessageColor((int) fore));
                            width += size.Width;
                            builder.Length = 0;
                        }

                        if (i)
                        {
                            if ((fontStyle & FontStyle.Italic) != FontStyle.Italic)
                                f ^= FontStyle.Italic;
                            i = false;
                        }
                        else
                        {
                            f |= FontStyle.Italic;
                            i = true;
                        }
                        break;

                    // 0x1E toggles strikeout. MeasureString has no handle for it and measures such
                    // text with the regular handle.
                    case (char) 0x1E:
                        if (builder.Length > 0)
                        {
                            var size = MeasureString(builder.ToString(), hdc, width, out chars, f);
                            PaintString(hdc, builder.ToString(), width + size.Width, width, height, f,
                                selected ? GetColor(122) : reverse ? GetMessageColor((int) fore) : (back == -1 ? BackColor : GetMessageColor((int) back)),
                                selected ? GetColor(123) : reverse ? BackColor : GetMessageColor((int) fore));
                            width += size.Width;
                            builder.Length = 0;
                        }

                        if (s)
                        {
                            if ((fontStyle & FontStyle.Strikeout) != FontStyle.Strikeout)
                                f ^= FontStyle.Strikeout;
                            s = false;
                        }
                        else
                        {
                            f |= FontStyle.Strikeout;
                            s = true;
                        }
                        break;

                    case (char) 0x04:
                    // Hex color codes: six hex digits after the code set the foreground, and an
                    // optional comma with six more sets the background; code, FF8800, comma,
                    // 000000 consumes the 13 characters after the code. Messages.CacheColor turns
                    // each into an index, with -1 meaning not accepted, and the code only applies
                    // when the foreground is accepted.
                    case (char) 0xF002: //private use area mirc hex code
                        if (builder.Length > 0)
                        {
                            var size = MeasureString(builder.ToString(), hdc, width, out chars, f);
                            PaintString(hdc, builder.ToString(), width + size.Width, width, height, f,
                                selected ? GetColor(122) : reverse ? GetMessageColor((int) fore) : (back == -1 ? BackColor : GetMessageColor((int) back)),
                                selected ? GetColor(123) : reverse ? BackColor : GetMessageColor((int) fore));
                            width += size.Width;
                            builder.Length = 0;
                        }

                        // A foreground set by an earlier hex code is dropped first.
                        if (foreC)
                        {
                            fore = -1;
                            foreC = false;
                        }
                        short fiHEX = -1, biHEX = -1;
                        if (x + 6 < nicklistItem.Text.Length)
                        {
                            var sub = nicklistItem.Text.Substring(x + 1, 6);
                            if (Strings.IsHex(sub))
                            {
                                x++;
                                foreC = true;
                                fiHEX = Messages.CacheColor(sub);
                                if (fiHEX == -1)
                                    foreC = false;
                                x += 5;

                                if (x + 7 < nicklistItem.Text.Length && nicklistItem.Text[x + 1] == ',')
                                {
                                    sub = nicklistItem.Text.Substring(x + 2, 6);
                                    if (Strings.IsHex(sub))
                                    {
                                        backC = true;
                                        biHEX = Messages.CacheColor(sub);
                                        if (biHEX == -1)
                                            backC = false;
                                        x += 7;
                                    }
                                }
                            }
                        }

                        if (fiHEX > -1)
                        {
                            fore = fiHEX;
                            if (biHEX > -1)
                                back = biHEX;
                        }
                        break;

                    // Numeric color codes: one or two digits set the foreground, and an optional
                    // comma with one or two digits sets the background. Example: code, 4, comma,
                    // 12 gives foreground 4 and background 12; 99 restores the default for that
                    // side.
                    case (char) 0x03:
                        if (builder.Length > 0)
                        {
                            var size = MeasureString(builder.ToString(), hdc, width, out chars, f);
                            PaintString(hdc, builder.ToString(), width + size.Width, width, height, f,
                                selected ? GetColor(122) : reverse ? GetMessageColor((int) fore) : (back == -1 ? BackColor : GetMessageColor((int) back)),
                                selected ? GetColor(123) : reverse ? BackColor : GetMessageColor((int) fore));
                            width += size.Width;
                            builder.Length = 0;
                        }

                        // A foreground from an earlier color code returns to the item's default
                        // first.
                        if (foreC)
                        {
                            fore = defaultFore;
                            foreC = false;
                        }

                        var fi = -1;
                        var bi = -1;
                        if (x + 1 < nicklistItem.Text.Length && char.IsNumber(nicklistItem.Text[x + 1]))
                        {
                            foreC = true;
                            x++;
                            if (x + 1 < nicklistItem.Text.Length && char.IsNumber(nicklistItem.Text[x + 1]))
                            {
                                if (!int.TryParse(nicklistItem.Text[x].ToString() + nicklistItem.Text[x + 1], out fi))
                                    fi = -1;
                                x++;
                            }
                            else
                            {
                                if (!int.TryParse(nicklistItem.Text[x].ToString(), out fi))
                                    fi = -1;
                            }
                            if (x + 1 < nicklistItem.Text.Length && nicklistItem.Text[x + 1] == ',' &&
                                (x + 2 < nicklistItem.Text.Length && char.IsNumber(nicklistItem.Text[x + 2])))
                            {
                                x++;
                                backC = true;
                                x++;
                                if (x + 1 < nicklistItem.Text.Length && char.IsNumber(nicklistItem.Text[x + 1]))
                                {
                                    if (!int.TryParse(nicklistItem.Text[x].ToString() + nicklistItem.Text[x + 1],
                                        out bi))
                                        bi = -1;
                                    x++;
                                }
                                else
                                {
                                    if (!int.TryParse(nicklistItem.Text[x].ToString(), out bi))
                                        bi = -1;
                                }
                            }
                        }
                        else if (backC)
                        {
                            // A code with no digits also clears a background set earlier.
                            backC = false;
                            back = -1;
                        }

                        if (fi > -1)
                        {
                            fore = (short) fi;
                            if (bi > -1)
                                back = (short) bi;
                        }

                        if (fi == 99)
                        {
                            fore = defaultFore;
                            foreC = false;
                        }
                        if (bi == 99)
                        {
                            back = -1;
                            backC = false;
                        }

                        break;

                    default:
                        builder.Append(nicklistItem.Text[x]);
                        break;
                }

                // Runs are also flushed every 1000 characters, even without a control code.
                if (builder.Length < 1000)
                    continue;
                var size1 = MeasureString(builder.ToString(), hdc, width, out chars, f);
                PaintString(hdc, builder.ToString(), width + size1.Width, width, height, f,
                    selected ? GetColor(122) : reverse ? GetMessageColor((int) fore) : (back == -1 ? BackColor : GetMessageColor((int) back)),
                    selected ? GetColor(123) : reverse ? BackColor : GetMessageColor((int) fore));
                width += size1.Width;
                builder.Length = 0;
            }

            // The last run is flushed after the loop.
            if (builder.Length <= 0) return;
            var size2 = MeasureString(builder.ToString(), hdc, width, out var dchars, f);
            PaintString(hdc, builder.ToString(), width + size2.Width, width, height, f,
                selected ? GetColor(122) : reverse ? GetMessageColor((int)fore) : (back == -1 ? BackColor : GetMessageColor((int)back)),
                selected ? GetColor(123) : reverse ? BackColor : GetMessageColor((int)fore));
        }

        private void ExecuteDoubleclick(MouseButtons button)
        {
            // In channels, a left double-click runs the configured nicklist click command for the
            // focused nick, with one leading rank symbol removed.
            if (button == MouseButtons.Left && formWindow != null && formWindow.WindowType == WindowType.Channel)
            {
                if (FocusIndex <= -1 || FocusIndex > items.Count - 1)
                    return;
                var command = items[FocusIndex].Text;
                var prefixes = Options.Options.MainForm.IrcCore.GetPrefix(formWindow.Server);
                for (var i = 0; i < prefixes.Length; i++)
                {
                    if (!command.StartsWith(prefixes[i].ToString(), StringComparison.Ordinal))
                        continue;
                    command = command.Substring(1);
                    break;
                }
                Scripting.ClickEvent(MouseOptions.MouseClickNicklist, command, formWindow);
                return;
            }
            if (formWindow == null || formWindow.WindowType != WindowType.Custom || FocusIndex < 0)
                return;

            // Custom windows receive the focused line as a 1-based number, with the event chosen
            // by mouse button; focus 0 is sent as "1".
            var str = (FocusIndex + 1).ToString();
            switch (button)
            {
                case MouseButtons.Left:
                    Scripting.OnMouse(Scripting.CustomEventsEnum.DoubleClick, formWindow, str, true, false, -1, -1, -1);
                    break;
                case MouseButtons.Right:
                    Scripting.OnMouse(Scripting.CustomEventsEnum.DoubleRightClick, formWindow, str, true, false, -1, -1, -1);
                    break;
                case MouseButtons.Middle:
                    Scripting.OnMouse(Scripting.CustomEventsEnum.DoubleMiddleclick, formWindow, str, true, false, -1, -1, -1);
                    break;
            }
        }

        private void AddButtons()
        {
            // Any existing button panel is removed first, so a panel is never added twice.
            for (var t = 0; t < Controls.Count; t++)
            {
                if (!(Controls[t] is TableLayoutPanel))
                    continue;
                Controls.RemoveAt(t);
                break;
            }

            if (NicklistButtonsList.Count == 0)
                return;

            // Buttons fill a two-column table at the bottom edge, each column taking half the
            // width.
            var panel = new TableLayoutPanel
            {
                BorderStyle = BorderStyle.None,
                Padding = new Padding(0),
                Margin = new Padding(0),
                BackColor = ThemeColors.Control,
                ForeColor = ThemeColors.ControlText,
                Width = ClientSize.Width - BorderLeft + 1
            };
            panel.Location = new Point((BorderLeft - 1), ClientSize.Height - panel.Height);
            panel.ColumnCount = 2;
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            panel.Font = DefaultFont;

            // bc is the column and bo the row: buttons go to (0,0), (1,0), (0,1), (1,1) and so on,
            // with a row added whenever a new one starts.
            var bc = 0;
            var bo = 0;
            for (var i = 0; i < NicklistButtonsList.Count; i++)
            {
                if (bc == 0)
                    panel.RowCount++;

                var button = new CustomButton();
                button.Text = NicklistButtonsList[i].Name;
                button.Font = DefaultFont;
                button.Dock = DockStyle.Fill;
                button.Margin = new Padding(0);
                button.Padding = new Padding(0);
                button.Height = button.Font.Height + 8;
                button.Tag = i;
                // A click returns focus to the editbox and runs the entry's script with the
                // selected nicks, prefix-stripped, as parameters; Tag holds the entry's index.
                // Errors while collecting the nicks leave the list as far as it was gathered.
                button.Click += (a, b) =>
                {
                    if (formWindow == null)
                        return;
                    if (formWindow.Editbox != null)
                        formWindow.Editbox.Focus();

                    var selectedN = new List<string>();
                    try
                    {
                        for (var x = 0; x < selectedIndices.Count; x++)
                        {
                            if (selectedIndices[x] > -1 && selectedIndices[x] < items.Count)
                                selectedN.Add(IrcCore.StripPrefixfromNick(items[selectedIndices[x]].Text,
                                    formWindow.Server));
                        }
                    }
                    catch
                    {
                    }

                    var selNicks = selectedN.ToArray();
                    var otherTags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    Scripting.OnEvent(
                        new Script(NicklistButtonsList[Num.ToInt(button.Tag.ToString(), 0)].CoreScript), string.Empty, 0,
                        string.Empty, null, Scripting.FindChannel(formWindow), formWindow.Server, formWindow.Name,
                        selNicks, new string[] {}, selNicks, new string[] {}, new string[] {}, selNicks, otherTags,
                        new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(),
                        new List<ModesStruct>(), null,
                        null, false, true, string.Empty, false, string.Empty);
                };
                ThemeColors.SetControlColor(button);
                panel.Controls.Add(button, bc, bo);
                if (bc == 1)
                    bo++;
                bc = bc == 0 ? 1 : 0;
            }

            // The panel's height comes from its preferred size once all buttons are in; OnResize
            // then pins the panel and shrinks the row area.
            panel.Height = panel.PreferredSize.Height;

            Controls.Add(panel);
            OnResize(EventArgs.Empty);
        }

        private void WmNccalcsize(ref Message m)
        {
            // Right and Fill docking keep the default frame; other docking styles reserve 2 px on
            // the right as a custom border.
            if (Dock == DockStyle.Right || Dock == DockStyle.Fill)
            {
                base.WndProc(ref m);
                return;
            }

            var ncp = new NativeMethods.NccalcsizeParams();
            NativeMethods.Rect rect;
            // When WParam is zero, lParam points to a plain rectangle; otherwise it points to a
            // structure whose first rectangle is the proposed client area. The new rectangle is
            // written back in the same form.
            if (m.WParam == IntPtr.Zero)
            {
                rect = (NativeMethods.Rect) Marshal.PtrToStructure(m.LParam, typeof (NativeMethods.Rect));
            }
            else
            {
                ncp = (NativeMethods.NccalcsizeParams) Marshal.PtrToStructure(m.LParam,
                    typeof (NativeMethods.NccalcsizeParams));
                rect = ncp.rgrc0;
            }

            var hdc = NativeMethods.GetWindowDC(Handle);

            var newrect = rect;
            newrect.Right -= 2;
            // The offsets between the old and new rectangles are kept in borderRect: 0 on the
            // left, top and bottom, and 2 on the right.
            borderRect = new NativeMethods.Rect(newrect.Left - rect.Left, newrect.Top - rect.Top, rect.Right - newrect.Right,
                rect.Bottom - newrect.Bottom);

            if (m.WParam == IntPtr.Zero)
            {
                Marshal.StructureToPtr(newrect, m.LParam, false);
            }
            else
            {
                ncp.rgrc0 = newrect;
                Marshal.StructureToPtr(ncp, m.LParam, false);
            }
            m.Result = new IntPtr(768);
            NativeMethods.ReleaseDC(Handle, hdc);
        }

        private void WmNcpaint(ref Message m)
        {
            if (Dock == DockStyle.Right || Dock == DockStyle.Fill)
            {
                base.WndProc(ref m);
                return;
            }

            // The window rectangle is moved to window-relative coordinates, so (0,0) is the
            // top-left corner of the frame.
            NativeMethods.GetWindowRect(Handle, out NativeMethods.Rect windowRectangle);
            windowRectangle.Right -= windowRectangle.Left;
            windowRectangle.Bottom -= windowRectangle.Top;
            windowRectangle.Top = windowRectangle.Left = 0;

            var hdc = NativeMethods.GetWindowDC(Handle);
            // No window DC (as under Mono): there is no border to paint.
            if (hdc == IntPtr.Zero) return;
            // The client area inside the border is clipped out, so clearing the device context
            // paints only the border, in the border color.
            var innerrectangle = windowRectangle;
            innerrectangle.Left += borderRect.Left;
            innerrectangle.Top += borderRect.Top;
            innerrectangle.Right -= borderRect.Right;
            innerrectangle.Bottom -= borderRect.Bottom;

            NativeMethods.ExcludeClipRect(hdc, innerrectangle.Left, innerrectangle.Top, innerrectangle.Right,
                innerrectangle.Bottom);

            using (var g = Graphics.FromHdc(hdc))
            {
                try
                {
                    g.Clear(GetColor(76) /*bcolor*/);
                }
                catch
                {
                }
            }
            NativeMethods.ReleaseDC(Handle, hdc);
            m.Result = IntPtr.Zero;
        }

        private void MemoryCleanup()
        {
            // Releases the eight style combinations that CreateFont makes, keyed by the stored
            // font, size and style.
            Fonts.DestoryFont(font, fontSize, FontStyle.Regular);
            Fonts.DestoryFont(font, fontSize, FontStyle.Bold | FontStyle.Italic | FontStyle.Underline);
            Fonts.DestoryFont(font, fontSize, FontStyle.Bold | FontStyle.Italic);
            Fonts.DestoryFont(font, fontSize, FontStyle.Bold | FontStyle.Underline);
            Fonts.DestoryFont(font, fontSize, FontStyle.Italic | FontStyle.Underline);
            Fonts.DestoryFont(font, fontSize, FontStyle.Bold);
            Fonts.DestoryFont(font, fontSize, FontStyle.Italic);
            Fonts.DestoryFont(font, fontSize, FontStyle.Underline);
        }

        private Size MeasureString(string text, IntPtr hdc, int width, out int chars, FontStyle fontStyle)
        {
            IntPtr hFont;
            // Picks the handle made for the style; any other combination, such as one with
            // Strikeout, falls back to the regular handle.
            switch (fontStyle)
            {
                case FontStyle.Regular:
                    hFont = style1;
                    break;
                case FontStyle.Bold:
                    hFont = style2;
                    break;
                case FontStyle.Italic:
                    hFont = style3;
                    break;
                case FontStyle.Underline:
                    hFont = style4;
                    break;
                case FontStyle.Bold | FontStyle.Italic | FontStyle.Underline:
                    hFont = style5;
                    break;
                case FontStyle.Bold | FontStyle.Italic:
                    hFont = style6;
                    break;
                case FontStyle.Bold | FontStyle.Underline:
                    hFont = style7;
                    break;
                case FontStyle.Italic | FontStyle.Underline:
                    hFont = style8;
                    break;
                default:
                    hFont = style1;
                    break;
            }
            NativeMethods.SelectObject(hdc, hFont);

            Size size;
            // Measures the text with the selected font; chars receives how many characters fit
            // within width.
            NativeMethods.GetTextExtentExPointW(hdc, text, text.Length, width, out chars,
                null, out size);

            // Italic text in these fonts gets extra width: 8 px for FixedSys and 6 px for FixedSys
            // Excel.
            if (size.Width > 0 && fixedsys && (fontStyle & FontStyle.Italic) == FontStyle.Italic)
                size.Width += 8;
            if (size.Width > 0 && fixedsysExcel && (fontStyle & FontStyle.Italic) == FontStyle.Italic)
                size.Width += 6;

            return size;
        }

        private void PaintString(IntPtr hdc, string text, int endwidth, int width, int height, FontStyle fontStyle,
            Color backColor,
            Color frontColor)
        {
            var u = Sysinfo.OSVersion.Version;
            // Above major version 4 the text is drawn with GDI: the font handle comes from Fonts
            // for the exact style, and the background is left transparent while an image is shown
            // and filled with backColor otherwise.
            if (u.Major > 4)
            {
                var hfont = Fonts.GetFontHandle(font, fontSize, fontStyle);
                NativeMethods.SelectObject(hdc, hfont);
                var transparentPaint = false;
                if (BackgroundImage != null)
                {
                    transparentPaint = true;
                    NativeMethods.SetBkMode(hdc, NativeMethods.TRANSPARENT);
                }
                else
                {
                    NativeMethods.SetBkMode(hdc, NativeMethods.OPAQUE);
                    NativeMethods.SetBkColor(hdc, (uint) ColorTranslator.ToWin32(backColor));
                }
                NativeMethods.SetTextColor(hdc, (uint) ColorTranslator.ToWin32(frontColor));
                uint dngOptions = !transparentPaint ? 2u : 0u /* OPAQUE or TRANSPARENT */;
                dngOptions |= 0x0004u; /* CLIPPED */

                // Extra row height is split so the text sits centred: ExtraHeight 4 moves the text
                // 2 px down, while the clip rectangle still ends at the row's bottom (height +
                // ItemHeight).
                var extraskip = ExtraHeight/2;
                height += extraskip;

                var actualwidth = width < 0 ? 0 : width;

                var newrect = new NativeMethods.Rect();
                newrect.Left = actualwidth;
                // An endwidth of -1 means up to the right edge of the client area.
                newrect.Right = endwidth < 0 ? ClientSize.Width : endwidth;
                newrect.Top = height;
                newrect.Bottom = height + ItemHeight - extraskip;

                NativeMethods.ExtTextOut(hdc, width, height, dngOptions, ref newrect, text, (uint) text.Length, null);
            }
            else
            {
                // At major version 4 or lower, the text is drawn with GDI+ in the control's font
                // family and size.
                using (var fontBrush = new SolidBrush(frontColor))
                {
                    using (
                        var font = new Font(Font.FontFamily, Font.Size, fontStyle))
                    {
                        using (var g = Graphics.FromHdc(hdc))
                        {
                            g.DrawString(text, font, fontBrush, width, height, stringFormat);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
