/*
 * Holds chat lines as MessageToken arrays in formattedLines and paints them itself through a
 * BufferedGraphics back buffer. A parallel list of wrapped lines, each pointing back to its
 * ParentLine, drives scrolling. The scrollbar value counts wrapped lines, and the scroll methods
 * keep it within the scrollbar's Minimum and Maximum. Lines arrive through Add, Insert and
 * Replace, or from lineQueue, which the paint timer drains in one batch: it formats and measures
 * each line, updates the scrollbar once, then either follows the bottom or repaints. Text, Lines,
 * FormattedText and FormattedTextWithLineColors rebuild strings from formattedLines. The formatted
 * exports share the sel* fields as running style state for AddControlCodes and reset them at the
 * start of each line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Drawing.Text;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.IRC;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.GUI.Controls
{
    public sealed partial class TextView : Control
    {
        #region Private fields

        /// <summary>
        /// One token array per logical line. Its Count is the bound for Insert, Replace, Remove and
        /// CurrentLine, and the text exports read it.
        /// </summary>
        private readonly List<MessageToken[]> formattedLines = new List<MessageToken[]>();
        /// <summary>
        /// Wrapped form of formattedLines. Each WrappedToken carries ParentLine, the index of its
        /// logical line, which UnreadMessagesBellowScrollbar uses to map the last visible row back
        /// to a message.
        /// </summary>
        private readonly List<List<WrappedToken>> lines = new List<List<WrappedToken>>();
        /// <summary>
        /// Selection text that keeps control codes; SelectedText returns it when Ctrl auto-copy
        /// applies or skipControlCodes is set, and otherwise returns selectedText.
        /// </summary>
        private readonly StringBuilder selectedTextFormatted = new StringBuilder();
        private readonly StringBuilder selectedText = new StringBuilder();
        /// <summary>
        /// Its Tick runs PaintTimerTick, which drains lineQueue. SetPaintTimerInterval sets its
        /// interval, with a floor of 1 ms.
        /// </summary>
        private readonly System.Windows.Forms.Timer paintTimer = new System.Windows.Forms.Timer();

        internal const short MAX_COLORS = 99;

        internal bool BlockResize;
        /// <summary>
        /// Created once in the constructor and capped at a 1x1 maximum buffer, as the existing
        /// comment there explains.
        /// </summary>
        private readonly BufferedGraphicsContext bufferedGraphicsContext;
        private readonly FormWindow formWindow;
        private readonly ScrollbarFix scrollBar;
        private readonly TextViewType textViewType;
        private IntPtr style1;
        private IntPtr style2;
        private IntPtr style3;
        private IntPtr style4;
        private IntPtr style5;
        private IntPtr style6;
        private IntPtr style7;
        private IntPtr style8;
        private IntPtr style9;
        private IntPtr style10;
        private IntPtr style11;
        private IntPtr style12;
        private IntPtr style13;
        private IntPtr style14;
        private IntPtr style15;
        private IntPtr style16;
        private int avgCharacterWidth = 9;

        private int avgCharacterWidth2 = 9;
        private int avgCharacterWidth3 = 9;
        private int avgCharacterWidth4 = 9;
        private int avgCharacterWidth5 = 9;
        private int avgCharacterWidth6 = 9;
        private int avgCharacterWidth7 = 9;
        private int avgCharacterWidth8 = 9;
        private int avgCharacterWidth9 = 9;
        private int avgCharacterWidth10 = 9;
        private int avgCharacterWidth11 = 9;
        private int avgCharacterWidth12 = 9;
        private int avgCharacterWidth13 = 9;
        private int avgCharacterWidth14 = 9;
        private int avgCharacterWidth15 = 9;
        private int avgCharacterWidth16 = 9;
        private bool fixedwidth;

        private int messageHeight;

        private int messageWidth;
        private BufferedGraphics bufferedGraphics;
        private int shownLines;
        private int charset;

        private int lineHeight = 8;
        private float lineHeight2 = 8;
        private int lineHeightPixelSpacing = 8;
        private int realLineHeight = 8;
        private bool doubleclick;
        private bool click;
        private bool mouseDown;
        private ToolTip toolTip;

        private int zoom;
        /// <summary>
        /// Starts from the global Messages.MaxBuffer; the MaxBuffer setter trims old lines when the
        /// limit drops below the current line count.
        /// </summary>
        private int maxBuffer = Messages.MaxBuffer;
        private bool selbold;
        private bool selitalic;
        private bool selunderline;
        private bool selReverse;
        private bool selStrikeOut;
        private bool preFiltered;
        private int maxCharacterWidth = Messages.MsgWrapWidth + 30;
        private bool useLineMarker;
        private Point LastClickLocation = Point.Empty;
        private bool fixedsys;
        private bool fixedsysExcel;
        private bool useNickColumn;
        private bool isResizingNickColumn;
        private bool isSelectingText;
        private bool showNickColumn;
        private readonly List<LineQueueItem> lineQueue = new List<LineQueueItem>();
        private readonly List<SelectionItem> selectionItems = new List<SelectionItem>();
        private int wrappedLineCount;
        private int currentLine;
        private int currentWrappedLine;
        private int scrollbarValue;
        /// <summary>
        /// -1 means no colour. The exports reset this and the other sel* fields per line, so the
        /// codes AddControlCodes emits for one line do not depend on the previous line.
        /// </summary>
        private short selcolor = -1;
        private short selbackcolor = -1;
        private bool useCustomMenu;
        private bool useDefaultMenu;
        private Style messageFontStyle;
        private SearchBox searchBox;
        private bool hoverMarker;
        private bool highlightAllMatches;
        private bool exactMatch;
        private bool regexMatch;
        private bool wildcardMatch;
        private bool selectAllMatches;
        private MenuType menuType = MenuType.Default;
        private int internalColumnWidth = 200;
        private MetaRegexExt metaRegexExt;
        private Regex wildcardRegex;
        private int spacesize = 9;
        private string customMenu = string.Empty;
        /// <summary>
        /// Line indices where -1 means unset. PaintTimerTick sets lastUnreadLine and unreadLine
        /// when the first line arrives while the window is inactive, and Clear resets all three.
        /// </summary>
        private int lastUnreadLine = -1;
        private int unreadLine = -1;
        private int tmpUnreadline = -1;
        private int selectionHoverLine = -1;
        private int selectionHoverChar = -1;
        private int lastSearchLine = -1;
        private int lastWrappedSearchLine = -1;
        private int lastSearchChar = -1;
        private string lastSearchText = string.Empty;
        private string lastWord = string.Empty;
        private string lastFormattedWord = string.Empty;
        private string hotline = string.Empty;
        private string hotlineFormatted = string.Empty;
        private string hotlineLineWordPos = string.Empty;
        private int hotlineLineWordPosNum;
        private int hotlineChar;
        private bool skipControlCodes;

        private int lastHotline = -1;
        private int lastHotlineWordPos = -1;
        /// <summary>
        /// While true, the Invalidate override skips the repaint. PaintTimerTick sets it for the
        /// length of a batch.
        /// </summary>
        private bool blockPaint;
        private long lasttick;
        private DateTime lastTimer = DateTime.UtcNow;

        #endregion

        #region Global variables

        internal static bool IsTriggering;

        #endregion

        /// <summary>
        /// Raised at the end of Clear, after lines, unread markers and layout have been reset.
        /// </summary>
        internal event EventHandler OnClear;

        #region Constructor

        internal TextView(TextViewType textViewType, FormWindow formWindow = null)
        {
            // The timer is configured before anything can queue lines, so the first queued line
            // already has a working interval and handler.
            SetPaintTimerInterval(Messages.RefreshTime);
            paintTimer.Tick += this.PaintTimerTick;

            this.textViewType = textViewType;
            this.formWindow = formWindow;
            ContextMenuStrip = new CustomContextMenu();
            ContextMenuStrip.Opening += this.ContextMenuStripOnOpening;
            Dock = DockStyle.Fill;
            TabIndex = 42;
            // Every limit starts at 1, since the value counts wrapped lines and the view is empty.
            // A ShowScrollbar setting of 0 makes it visible at once, and 2 turns on auto-hide.
            scrollBar = new ScrollbarFix()
            {
                CausesValidation = false,
                Dock = DockStyle.Right,
                LargeChange = 1,
                Maximum = 1,
                Minimum = 1,
                Value = 1,
                Location = new Point(133, 0),
                Name = "scrollBar",
                TabIndex = 0,
                Width = SystemInformation.VerticalScrollBarWidth,
                Visible = Messages.ShowScrollbar == 0,
                AutoHide = Messages.ShowScrollbar == 2,
            };
            // Auto-hiding changes ScrollbarWidth between 0 and the bar width, so layout is redone
            // to widen or narrow the message area.
            scrollBar.AutohideTriggered += (a, b) => { OnResize(EventArgs.Empty); };
            this.Controls.Add(scrollBar);

            // Opaque user painting with WinForms double buffering turned off: the control fills
            // its whole surface itself through its own BufferedGraphics, so a second framework
            // buffer would only add a copy.
            DoubleBuffered = false;
            SetStyle(
                ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.SupportsTransparentBackColor |
                ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
            SetStyle(ControlStyles.DoubleBuffer, false);
            UpdateStyles();
            AllowDrop = true;
            // Assigning here goes through the overridden setter, which resizes the background
            // image when the colour differs from the inherited one.
            BackColor = Backgrounds.UseTransparency ? Options.Options.MainForm.MdiClient.BackColor : ColorOptions.GetRealEventColor(EventNameColors.Background);
            ForeColor = Color.Black;
            // The message area excludes the scrollbar, and ScrollbarWidth counts as 0 when the bar
            // is hidden.
            messageWidth = ClientRectangle.Width - ScrollbarWidth;
            messageHeight = ClientRectangle.Height;
            scrollBar.ValueChanged += OnScrollBarScroll;
            scrollBar.SmallChange = 1;
            scrollBar.Scroll += (a, b) => { OnScrolling(); };
            bufferedGraphicsContext = new BufferedGraphicsContext();
            bufferedGraphicsContext.MaximumBuffer = new Size(1, 1);
            //1,1 Quicker if the graphics context dont need to resize to size MsgWidth/MsgHeight
            using (Graphics actualGraphics = CreateGraphics())
            {
                // The back buffer is allocated for the current client rectangle from a temporary
                // Graphics, which the using block disposes; drawing then targets
                // bufferedGraphics.Graphics.
                bufferedGraphics = bufferedGraphicsContext.Allocate(actualGraphics, ClientRectangle);
                Drawing.ResetGraphics(bufferedGraphics.Graphics);
            }

            // If creating the Verdana font throws, the exception is swallowed and the control
            // keeps the Font it already has.
            try
            {
                Font = new Font("Verdana", 9f, FontStyle.Regular);
            }
            catch (Exception)
            {
            }

            // Layout is computed first, so ScrollEnd works from sizes that match the client area
            // and the view starts at the bottom.
            OnResize(EventArgs.Empty);
            ScrollEnd(false);
        }

        #endregion

        #region Destructor

        /// <summary>
        /// The finalizer passes false so only unmanaged cleanup runs, following the standard
        /// dispose pattern.
        /// </summary>
        ~TextView()
        {
            Dispose(false);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The current back color of the control.
        /// </summary>
        public new Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                // The image is rebuilt only on a real colour change. Assigning an equal value
                // still reaches the base setter but skips the image work.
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
        /// The current text of the control
        /// </summary>
        public override string Text
        {
            get
            {
                // Builds plain text with no control codes: each line's token texts are joined, the
                // character 0xE210 is removed, and every line, the last included, ends with a
                // newline. An empty view gives an empty string.
                StringBuilder text = new StringBuilder();
                for (int j = 0; j < formattedLines.Count; j++)
                {
                    MessageToken[] tokens = formattedLines[j];
                    for (int i = 0; i < tokens.Length; i++)
                    {
                        text.Append(tokens[i].Text.Replace(char.ConvertFromUtf32(0xE210), string.Empty));
                    }

                    text.Append(Environment.NewLine);
                }

                return text.ToString();
            }
            // Only sets the base Control text. The displayed lines and the getter above are
            // unaffected.
            set { base.Text = value; }
        }

        public BufferedGraphics BufferedGraphics
        {
            get { return bufferedGraphics; }
        }

        public int MaxScrollbar
        {
            get { return scrollBar.Maximum; }
        }

        public int ScrollbarPos
        {
            get { return scrollBar.Value; }
        }

        public bool UseTimestamp
        {
            get
            {
                // A per-window override: 0 defers to the global setting, 1 forces timestamps on
                // and 2 forces them off. Any other value, or no window, falls back to
                // Messages.UseTimestamp.
                if (formWindow != null)
                {
                    switch (formWindow.UseTimestamp)
                    {
                        case 0: return Messages.UseTimestamp;
                        case 1: return true;
                        case 2: return false;
                    }
                }

                return Messages.UseTimestamp;
            }
        }

        public int MaxBuffer
        {
            get { return maxBuffer; }
            set
            {
                int old = maxBuffer;
                maxBuffer = value;

                // When the limit is unchanged, the method returns before trimming and before the
                // costly resize.
                if (old == maxBuffer) return;

                // Drops the oldest lines to fit the new limit. Example: 1200 lines with a new
                // limit of 1000 gives RemoveLines(0, 200, false). A limit of 0 or below skips
                // trimming.
                if (maxBuffer > 0 && formattedLines.Count > maxBuffer)
                {
                    RemoveLines(0, formattedLines.Count - maxBuffer, false);
                }

                OnResize(EventArgs.Empty);
            }
        }

        public ICollection Lines
        {
            get
            {
                // Each entry comes from GetLine(i), which calls GetLine(line, true, false), so a
                // line here matches what GetLine returns for it.
                List<string> list = new List<string>();

                for (int i = 0; i < formattedLines.Count; i++)
                {
                    list.Add(GetLine(i));
                }

                return list;
            }
        }

        internal void ToggleScrollbar(bool show)
        {
            // Acts only on a real change. The resize is needed because the message width depends
            // on whether the bar is visible.
            if (show != scrollBar.Visible)
            {
                scrollBar.Visible = show;
                OnResize(EventArgs.Empty);
            }
        }

        internal List<List<WrappedToken>> WrappedLines
        {
            // Returns the live list, not a copy, so callers see and can change the control's own
            // wrapped lines.
            get { return lines; }
        }

        internal void SetPaintTimerInterval(int interval)
        {
            // Timer.Interval rejects zero and negative values, so they are raised to 1 ms.
            paintTimer.Interval = Math.Max(interval, 1);
        }

        /// <summary>
        /// MessageFont size
        /// </summary>
        internal int MessageFontSize
        {
            get;
            private set;
        }

        /// <summary>
        /// MessageFont style
        /// </summary>
        internal FontStyle MessageFontStyle
        {
            get;
            private set;
        }

        internal bool UseCustomFont
        {
            get;
            set;
        }

        internal bool UseCustomBuffer
        {
            get;
            set;
        }

        /// <summary>
        /// Custom message font
        /// </summary>
        internal string MessageFont
        {
            get;
            private set;
        }

        internal bool Sorted
        {
            get;
            set;
        }

        /// <summary>
        /// Set the search box for use in mouseover text. This will only be used on a searchable view.
        /// </summary>
        internal SearchBox SearchBox
        {
            set { searchBox = value; }
        }

        /// <summary>
        /// Set the custom menu for this textview. This will overwrite any UseCustomMenu or UseDefaultMenu settings.
        /// </summary>
        internal string CustomMenu
        {
            set { customMenu = value; }
        }

        /// <summary>
        /// Use the custommenu for right click? For this menu to work you need to have called SetMenu earlier.
        /// </summary>
        internal bool UseCustomMenu
        {
            set { useCustomMenu = value; }
        }

        /// <summary>
        /// Use the default custommenu for right click? For this menu to work you need to have called SetMenu earlier, and don't have a CustomMenu set.
        /// </summary>
        internal bool UseDefaultMenu
        {
            set { useDefaultMenu = value; }
        }

        internal bool UseNickColumn
        {
            set
            {
                // The lines are re-measured before the resize because turning the nick column on
                // or off changes how each line wraps.
                if (value == useNickColumn)
                {
                    return;
                }

                useNickColumn = value;
                ReMeasureLines();
                OnResize(EventArgs.Empty);
            }
        }

        internal int NickColumnWidth
        {
            get => internalColumnWidth;
            set
            {
                // Negative widths are stored as 0. Layout is redone only while the column is in
                // use, because otherwise the width does not affect painting.
                if (value < 0)
                {
                    value = 0;
                }

                if (value == internalColumnWidth)
                {
                    return;
                }

                internalColumnWidth = value;
                if (useNickColumn)
                {
                    OnResize(EventArgs.Empty);
                }
            }
        }

        internal int UnreadMessagesBellowScrollbar
        {
            get
            {
                // Counts logical lines after the one that owns the last visible wrapped row.
                // Example: 50 lines, and the last visible row has ParentLine 44, giving 50 - 44 -
                // 1 = 5. The result is 0 when the option is off or the row index is out of range
                // or empty.
                if (!Treebar.UnreadFollowsScrollbar)
                {
                    return 0;
                }

                int lastLine = GetLastVisibleWrappedLine();
                if (lastLine > -1 && lastLine < lines.Count && lines[lastLine].Count > 0 && lines.Count > 0)
                {
                    return formattedLines.Count - lines[lastLine][0].ParentLine - 1;
                }

                return 0;
            }
        }

        internal ScrollbarFix ScrollBar
        {
            get
            {
                return scrollBar;
            }
        }

        internal List<MessageToken[]> FormattedLines
        {
            get { return formattedLines; }
        }

        internal string SelectedText
        {
            get
            {
                // Ctrl with auto-copy, or skipControlCodes, selects the version with control
                // codes. Both versions have the character 0xF005 stripped.
                if ((Messages.AutoCopyClipboard && ((ModifierKeys & Keys.Control) == Keys.Control)) || skipControlCodes)
                {
                    return selectedTextFormatted.ToString().Replace(char.ConvertFromUtf32(0xF005), string.Empty);
                }
                return selectedText.ToString().Replace(char.ConvertFromUtf32(0xF005), string.Empty);
            }
        }

        internal int LastUnreadLine
        {
            set { lastUnreadLine = value; }
        }

        internal int UnreadLine
        {
            set
            {
                // Sets unreadLine and tmpUnreadline together; LastUnreadLine is set on its own.
                unreadLine = value;
                tmpUnreadline = value;
            }
        }

        internal int WrappedLineCount
        {
            get { return wrappedLineCount; }
        }

        internal bool IsBottom
        {
            get
            {
                // The scrollbar value is treated as the last shown wrapped line, so the view is at
                // the bottom when that value equals wrappedLineCount. Example: 300 wrapped lines
                // and value 300 gives true. An empty view, or a value below 1, also counts as the
                // bottom.
                return wrappedLineCount == 0 || scrollBar.Value < 1 || scrollBar.Value == wrappedLineCount;
            }
        }

        internal bool RealUseLineMarker
        {
            get
            {
                // The marker needs both the global option and this view's own flag.
                return Messages.UseLineMarker && useLineMarker;
            }
        }

        internal bool UseLineMarker
        {
            get { return useLineMarker; }
            set { useLineMarker = value; }
        }

        internal int Zoom
        {
            get { return zoom; }
            set
            {
                // Rejects a zoom that would bring the effective font size below 1. Example: size 9
                // rejects -9 and keeps the old zoom, but accepts -8.
                if (MessageFontSize + value < 1) return;
                zoom = value;
            }
        }

        internal int Charset
        {
            get { return charset; }
        }

        private MenuType MenuType
        {
            get { return menuType; }
            set
            {
                if (value == menuType)
                {
                    return;
                }

                // Repaints only when hover matching is on and the menu switches into or out of
                // Nick, since the hover highlight depends on the nick menu.
                bool hover = Messages.HoverMatch && (menuType == MenuType.Nick || value == MenuType.Nick);
                menuType = value;
                if (hover)
                {
                    Invalidate();
                }
            }
        }

        private string LastFormattedWord
        {
            get { return lastFormattedWord; }
            set
            {
                if (value == lastFormattedWord)
                {
                    return;
                }

                // A changed word triggers a repaint only while hover matching is on and the nick
                // menu is active. Otherwise the value is stored without painting.
                bool hover = Messages.HoverMatch && menuType == MenuType.Nick;
                lastFormattedWord = value;
                if (hover)
                {
                    Invalidate();
                }
            }
        }

        private int ScrollbarWidth
        {
            get
            {
                // Sometimes the scrollbar is invisible...account for that.
                if (!scrollBar.Visible)
                {
                    return 0;
                }

                return scrollBar.Width;
            }
        }

        /// <summary>
        /// Helper function for CodeParam inline image sizes
        /// </summary>
        internal short InlineImageHeight
        {
            // Inline images use the plain line height, truncated to short.
            get { return (short)lineHeight; }
        }

        internal short ImageHeight
        {
            // Stretched emoticons use the height that includes pixel spacing; otherwise
            // realLineHeight is used.
            get { return ZensaLix.Options.Emoticons.Stretch ? (short)lineHeightPixelSpacing : (short)realLineHeight; }
        }

        private int CurrentLine
        {
            get { return currentLine; }
            set
            {
                // Keeps the value between 0 and formattedLines.Count. Example: with 10 lines, 15
                // becomes 10 and -3 becomes 0.
                currentLine = (value < 0 ? 0 : value);
                currentLine = (value > formattedLines.Count ? formattedLines.Count : currentLine);
            }
        }

        private Image BackgroundImage
        {
            get { return base.BackgroundImage; }
            set
            {
                base.BackgroundImage = value;
                // Clearing the image resets the back-buffer graphics; setting a new image leaves
                // them alone.
                if (value != null) return;
                Drawing.ResetGraphics(bufferedGraphics.Graphics);
            }
        }

        /// <summary>
        /// A positive custom size wins; otherwise the measured spacesize is used.
        /// </summary>
        private int NickColumnSize => Messages.CustomNickColumnSize > 0 ? Messages.CustomNickColumnSize : spacesize;

        #endregion

        #region Public functions

        /// <summary>
        /// Add a string at the end of the TextView
        /// </summary>
        /// <param name="text">The string to add</param>
        /// <param name="lineColor">The lines color</param>
        /// <param name="rgbLineColor">The lines RGB color</param>
        public void Add(string text, int lineColor, string rgbLineColor)
        {
            // Appends with indent -1 and line index -1. The RGB string goes through
            // Messages.CacheColor before being stored with the line.
            AddLine(text, -1, true, (short)lineColor, Messages.CacheColor(rgbLineColor), -1, null, false);
        }

        /// <summary>
        /// Inserts text at the specified line in the TextView
        /// </summary>
        /// <param name="text">The text to add</param>
        /// <param name="line">The index of the line we want to add our text to</param>
        /// <param name="lineColor">Text line color</param>
        /// <param name="rgbLineColor">Text RGB line color</param>
        public void Insert(string text, int line, int lineColor, string rgbLineColor)
        {
            // Clamps the index to 0..Count, where Count appends after the last line, then inserts
            // with the replace flag off.
            if (line < 0)
            {
                line = 0;
            }

            if (line > formattedLines.Count)
            {
                line = formattedLines.Count;
            }

            InsertReplaceLine(text, -1, line, true, false, (short)lineColor, Messages.CacheColor(rgbLineColor));
        }

        public void Replace(string text, int line, int lineColor, string rgbLineColor)
        {
            // Clamped the same way as Insert, then passed to InsertReplaceLine with the replace
            // flag on.
            if (line < 0)
            {
                line = 0;
            }

            if (line > formattedLines.Count)
            {
                line = formattedLines.Count;
            }

            InsertReplaceLine(text, -1, line, true, true, (short)lineColor, Messages.CacheColor(rgbLineColor));
        }

        /// <summary>
        /// Remove line in control. If start and end are equal only 1 line is removed.
        /// </summary>
        /// <param name="start">Line to start removing from</param>
        /// <param name="end">Line to end removing at</param>
        public void Remove(int start, int end)
        {
            // The range is inclusive. A negative end means through the last line. Example: with 10
            // lines, Remove(3, -1) sets end to 9 and removes 7 lines, while Remove(2, 2) removes
            // one.
            if (start < 0)
            {
                start = 0;
            }

            if (start > formattedLines.Count)
            {
                start = formattedLines.Count;
            }

            if (end < 0)
            {
                end = formattedLines.Count - 1;
            }

            if (end > formattedLines.Count - 1)
            {
                end = formattedLines.Count - 1;
            }

            // Messages are resized after removal so wrapping and the scrollbar match the shorter
            // list.
            RemoveLines(start, end - start + 1, false);
            ResizeMessages();
        }

        /// <summary>
        /// Clear all lines from view
        /// </summary>
        public void Clear()
        {
            // Pending lines are discarded and the timer stopped first, so a tick cannot re-add
            // queued lines after the clear.
            lineQueue.Clear();
            paintTimer.Stop();
            lastUnreadLine = -1;
            unreadLine = -1;
            tmpUnreadline = -1;
            RemoveLines(0, formattedLines.Count, false);
            wrappedLineCount = 0;
            // With no lines, the current line is 0 and the wrapped cursor returns to 1, the
            // scrollbar's minimum.
            CurrentLine = 0;
            currentWrappedLine = 1;
            ResetColumnWidth();
            if (formWindow != null)
            {
                formWindow.UnreadMessages = 0;
            }

            // Layout is recomputed before OnClear fires, so handlers see an empty, resized view.
            OnResize(EventArgs.Empty);
            if (OnClear != null)
            {
                OnClear(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Scroll textview to a specific line
        /// </summary>
        /// <param name="line"></param>
        public void ScrollTo(int line)
        {
            // Jumps to a wrapped-line position kept within the scrollbar's range by Num.Between,
            // then runs OnScrolling, which setting Value alone would not trigger.
            scrollBar.Value = Num.Between(line, scrollBar.Minimum, scrollBar.Maximum);
            OnScrolling();
        }

        public void ScrollToUnreadLine()
        {
            // Without an active marker, or with none set, the view simply scrolls to the end.
            if (!RealUseLineMarker || unreadLine == -1)
            {
                ScrollEnd(true);
                return;
            }

            // min is the marker's scrollbar position, max the last visible row and screenMin the
            // first visible row. If the marker is already on screen, the view jumps to the bottom
            // instead.
            int min = ScrollbarByLine(unreadLine);
            int max = scrollBar.Value - 1;
            int screenMin = max - shownLines + 1;

            if (min < max && min > screenMin)
            {
                scrollBar.Value = Num.Between(wrappedLineCount, scrollBar.Minimum, scrollBar.Maximum);
                return;
            }

            // Places the marker about half a page above the bottom row. Example: 20 rows shown and
            // the marker at 100 gives value 110, capped at wrappedLineCount.
            int scroll = min + shownLines / 2;
            if (scroll > wrappedLineCount)
            {
                scroll = wrappedLineCount;
            }

            scrollBar.Value = Num.Between(scroll, scrollBar.Minimum, scrollBar.Maximum);
        }

        public void ScrollHome()
        {
            // An empty view has nowhere to scroll. Otherwise the value goes to 1, the top.
            if (wrappedLineCount == 0)
            {
                return;
            }

            scrollBar.Value = Num.Between(1, scrollBar.Minimum, scrollBar.Maximum);
            OnScrolling();
        }

        public void ScrollUp()
        {
            ScrollUp(1);
        }

        public void ScrollDown()
        {
            ScrollDown(1);
        }

        public void ScrollPageUp()
        {
            ScrollPageUp(1);
        }

        public void ScrollPageDown()
        {
            ScrollPageDown(1);
        }

        public void ScrollEnd()
        {
            ScrollEnd(false);
        }

        public string GetLine(int line)
        {
            return GetLine(line, true, false);
        }

        public new void Invalidate()
        {
            // Repaints are dropped while blockPaint is set, so a queued batch paints once at the
            // end instead of once per line.
            if (!blockPaint)
            {
                base.Invalidate();
            }
        }

        internal bool SkipControlCodes
        {
            get { return skipControlCodes; }
            set { skipControlCodes = value; }
        }

        internal void ForcePaintTimerTick()
        {
            // Drains the queue at once instead of waiting for the next tick.
            PaintTimerTick(paintTimer, EventArgs.Empty);
        }

        /// <summary>
        /// Drains every queued item in one pass and stops the timer once the queue is empty or the
        /// view is disposed (a line queued as its window closes finds no back buffer left).
        /// IsBottom is read before any line is added, so new lines cannot change whether the view
        /// follows the bottom. Repaints stay blocked until the scrollbar has been updated once for
        /// the whole batch.
        /// </summary>
        private void PaintTimerTick(object sender, EventArgs e)
        {
            if (lineQueue.Count == 0 || IsDisposed)
            {
                paintTimer.Stop();
                return;
            }

            bool scrollToBottom = IsBottom;
            blockPaint = true;
            for (int i = 0; i < lineQueue.Count; i++)
            {
                LineQueueItem queueItem = lineQueue[i];
                // Items that carry URLs are inline-image checks, not text, so no line is formatted
                // for them.
                if (queueItem.Urls != null)
                {
                    InlineImages.CheckUrls(queueItem.Urls, formWindow, false);
                }
                else
                {
                    // FormatLine returns the indent size, which SetColumnMaxWidth uses further
                    // down to widen the column.
                    int indentsize = FormatLine(queueItem.Message, queueItem.Indent, -1, queueItem.LineColor,
                        queueItem.RgbColor, queueItem.LineBackColor, scrollToBottom, queueItem.SkipControlCodes);
                    int lastline = formattedLines.Count;
                    // The unread position is recorded only for the first line that arrives while
                    // the window is not the active child or the main form is inactive. Later lines
                    // keep the first marker.
                    if (formWindow != null
                        && (!ReferenceEquals(Options.Options.MainForm.ActiveMdiChild, formWindow)
                            || !Options.Options.MainForm.IsActive))
                    {
                        if (lastUnreadLine == -1)
                        {
                            lastUnreadLine = lastline - 1;
                            unreadLine = lastline - 1;
                        }
                    }

                    // Only the newly added line is measured, not the whole buffer.
                    MeasureLines(lastline - 1, lastline, false);
                    SetColumnMaxWidth(indentsize);
                    // The buffer sound plays only for lines flagged Beep while the user has
                    // scrolled up, and only in chat-type windows.
                    if (queueItem.Beep && !scrollToBottom && formWindow != null
                        && (formWindow.WindowType == WindowType.Channel
                        || formWindow.WindowType == WindowType.Chat || formWindow.WindowType == WindowType.Custom ||
                        formWindow.WindowType == WindowType.Private || formWindow.WindowType == WindowType.Unknown))
                    {
                        Highlights.PlayEventSound(SoundEvent.Buffer, string.Empty, null);
                    }
                }
            }

            // The queue is cleared after the loop finishes, then the scrollbar is updated once for
            // the whole batch before painting is unblocked.
            lineQueue.Clear();
            SetScrollbar();
            blockPaint = false;

            if (scrollToBottom)
            {
                ScrollEnd(false);
            }
            else
            {
                Invalidate();
            }
        }

        internal List<NicklistItem> FormattedTextWithLineColors(bool keepNickcolumnChar)
        {
            List<NicklistItem> list = new List<NicklistItem>();
            for (int j = 0; j < formattedLines.Count; j++)
            {
                // The colour comes from the line's first token. The RGB colour is set only when
                // its index falls inside Messages.MessageColors; otherwise it stays Color.Empty.
                NicklistItem li = new NicklistItem {NickColor = -1, RgbNickColor = Color.Empty};
                StringBuilder stringBuilder = new StringBuilder();
                selcolor = -1;
                selbackcolor = -1;
                selbold = false;
                selitalic = false;
                selunderline = false;
                selReverse = false;
                selStrikeOut = false;
                MessageToken[] tokens = formattedLines[j];
                for (int i = 0; i < tokens.Length; i++)
                {
                    MessageToken token = tokens[i];
                    if (i == 0)
                    {
                        li.NickColor = token.LineColor;
                        if (token.RgbLineColor > -1 && token.RgbLineColor < Messages.MessageColors.Count)
                        {
                            li.RgbNickColor = Messages.MessageColors[token.RgbLineColor];
                        }
                    }

                    AddControlCodes(token, stringBuilder);
                    stringBuilder.Append(
                        keepNickcolumnChar ? token.Text : token.Text.Replace(char.ConvertFromUtf32(0xE210), string.Empty));
                }

                li.Text = stringBuilder.ToString();
                list.Add(li);
            }

            return list;
        }

        internal string FormattedText(bool keepNickcolumnChar = false, bool trim = false)
        {
            StringBuilder formatted = new StringBuilder();
            for (int j = 0; j < formattedLines.Count; j++)
            {
                selcolor = -1;
                selbackcolor = -1;
                selbold = false;
                selitalic = false;
                selunderline = false;
                selReverse = false;
                selStrikeOut = false;
                MessageToken[] tokens = formattedLines[j];
                for (int i = 0; i < tokens.Length; i++)
                {
                    MessageToken token = tokens[i];
                    AddControlCodes(token, formatted);
                    formatted.Append(
                        keepNickcolumnChar ? token.Text : token.Text.Replace(char.ConvertFromUtf32(0xE210), string.Empty));
                }

                formatted.Append(Environment.NewLine);
            }

            // Trimming removes only the one newline added after the last line; any others stay.
            if (trim)
            {
                string t = formatted.ToString();
                if (t.EndsWith(Environment.NewLine))
                    return t.Substring(0, t.Length - Environment.NewLine.Length);
            }

            return formatted.ToString();
        }

        #endregion
    }
}
