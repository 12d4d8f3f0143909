/*
 * Shows a borderless popup notification with an icon, a formatted title, formatted body text, a
 * close button and a shrinking countdown bar. Show stores the content and calls Notify, which lays
 * the window out through CalculateSize and starts a timer; its ViewTimer handler grows the window
 * upward, waits for the delay, then shrinks it and closes it. CalculateSize uses ParseTags and
 * WrapToken to split the title and the text on formatting control characters into lines of styled,
 * measured tokens, which OnPaint later draws with GDI. Open popups live in the main form's
 * TaskbarNotifiers list, and UpdatePositions stacks them upward from the bottom of the working
 * area whenever text changes or a popup closes.
 */
namespace ZensaLix.GUI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;

    using ZensaLix.IRC.Client;
    using ZensaLix.IRC.Core;
    using ZensaLix.IRC.Scripting;
    using ZensaLix.Options;
    using ZensaLix.Utils;

    using Point = System.Drawing.Point;

    /// <summary>
    /// A popup window that lays out and paints its own content. Geometry, token lists and timer
    /// state are all rebuilt by CalculateSize and ViewTimer, so changes to content must go through
    /// Show or AddText.
    /// </summary>
    internal sealed class TaskbarNotifier : Form
    {
        /// <summary>
        /// Font settings are read once from TipsOptions in the constructor. Changing the options
        /// afterwards does not affect popups that already exist.
        /// </summary>
        private readonly string tipFont;
        private readonly int tipFontSize;
        private readonly FontStyle tipFontStyle;
        /// <summary>
        /// The title style is the configured style with Bold added, so ParseTags cannot switch bold
        /// off inside a title.
        /// </summary>
        private readonly FontStyle tipFontStyleTopic;
        /// <summary>
        /// Snapshot of a closed popup's content and settings, filled by OnClosing and handed to the
        /// main form as LastTaskbarNotifier.
        /// </summary>
        internal class TaskbarNotifierStruct
        {
            internal string TitleText;
            internal string Text;
            internal int Time;
            internal Bitmap Icon;
            internal int WindowId;
            internal Server Server;
            internal Utils.Enums.TipsItem TipsItem;
        }
        /// <summary>
        /// Palette indexed by the colour numbers stored in TagToken. OnPaint ignores indices at or
        /// beyond its Count.
        /// </summary>
        internal static List<Color> MessageColors = new List<Color>();
        internal static List<Color> OrgMessageColors = new List<Color>();

        /// <summary>
        /// Pixel height of one rendered line. The constructor replaces the initial 11 with a
        /// measured value.
        /// </summary>
        private readonly int lineheight = 11;

        /// <summary>
        /// Inset in pixels for the icon position and the left edge of the text area.
        /// </summary>
        private const int Border = 6;
        /// <summary>
        /// Reserved width for the countdown bar, used when DrawTimeRemaining computes the bar's x
        /// position.
        /// </summary>
        private const int TimeRemaining = 16;

        /// <summary>
        /// One inner list per rendered line, in display order. Each token is a run of text with one
        /// style and colour pair. ParseTags rebuilds both lists on every CalculateSize.
        /// </summary>
        private readonly List<List<TagToken>> textTokens = new List<List<TagToken>>();
        private readonly List<List<TagToken>> titleTokens = new List<List<TagToken>>();
        /// <summary>
        /// A measured run of text. Width is in pixels and advances the x position while painting.
        /// Color and BackColor are palette indices, with -1 meaning the form's own colour.
        /// </summary>
        private struct TagToken
        {
            internal string Text;
            internal int Width;
            internal FontStyle Font;
            internal short Color;
            internal short BackColor;
        }

        private Bitmap icon;
        private StringFormat stringFormat;

        /// <summary>
        /// Display time in milliseconds. 0 keeps the popup open until it is closed by hand.
        /// </summary>
        private int delay;
        /// <summary>
        /// Full height in pixels once the popup is open. During animation the form's Height moves
        /// between 0 and this value.
        /// </summary>
        private int actualHeight;
        private int windowId;
        private string alias = string.Empty;
        private string iconfn = string.Empty;
        private int iconpos;

        private ClockStates clockState;
        private bool closePressed;
        private bool closeHot;
        private Rectangle closeRectangle;
        private Rectangle textRectangle;
        private Rectangle titleRectangle;
        private Rectangle displayRectangle;
        /// <summary>
        /// Replaced by TipsOptions.GetWorkingArea() in Notify. The right edge places the popup
        /// horizontally, and the bottom is the base for stacking in UpdatePositions.
        /// </summary>
        private Rectangle workingArea;
        private Rectangle globalDisplay;

        // contains initial texts
        private string orgText = string.Empty;
        private string orgTitle = string.Empty;

        private Timer viewClock;

        /// <summary>
        /// Moment the popup finished opening, or the moment AddText last restarted it.
        /// DrawTimeRemaining measures elapsed time from here.
        /// </summary>
        private DateTime startTime = DateTime.UtcNow;

        /// <summary>
        /// Screen y coordinate of the popup's bottom edge when fully shown. The window grows upward
        /// from it and shrinks back down to it.
        /// </summary>
        private int desktopLocation;

        private Utils.Enums.TipsItem tipsItem;

        private Server server;
        private int titleHeight;
        private IContainer components = null;

        #region "constructor"
        internal TaskbarNotifier()
        {
            // A Graphics for this form is needed only to read the DPI and measure a sample glyph,
            // and it is disposed before the style setup below.
            using (Graphics g = CreateGraphics())
            {
                this.tipFontSize = (int)Math.Round(g.DpiY * TipsOptions.TipsFontSize / 72F); // DPI / 72 = ScaleFactor
                this.tipFont = TipsOptions.TipsFont;
                this.tipFontStyle = TipsOptions.TipsFontStyle;
                this.tipFontStyleTopic = TipsOptions.TipsFontStyle | FontStyle.Bold;

                int chrs;
                this.lineheight = MeasureString(g, "W", this.tipFont, this.tipFontSize, this.tipFontStyle, 999, out chrs).Height;
            }

            // The popup uses the application's main icon as its form icon.
            Icon = Icons.MainIcon;

            // User painting with double buffering lets OnPaint and OnPaintBackground draw the
            // whole popup without flicker.
            SetStyle(ControlStyles.UserMouse, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);

            FormBorderStyle = FormBorderStyle.None;
            this.clockState = ClockStates.None;

            // The colours come from ColorOptions. They are the default colours for uncoloured
            // tokens, and DrawText compares against BackColor to decide whether to fill behind
            // text.
            this.BackColor = ColorOptions.GetColor(103);
            this.ForeColor = ColorOptions.GetColor(104);
        }
        #endregion

        /// <summary>
        /// Pixel budget for one line in ParseTags and WrapToken, and the cap on content width in
        /// CalculateSize before 12 pixels of padding are added.
        /// </summary>
        private int MaxWidth => 551;

        /// <summary>
        /// The text exactly as passed to Show. The form's Text can grow later through AddText.
        /// </summary>
        internal string OrgText => this.orgText;

        internal string OrgTitle => this.orgTitle;

        internal Utils.Enums.TipsItem TipItem => this.tipsItem;

        internal int ActualHeight => this.actualHeight;

        /// <summary>
        /// Delay in whole seconds. For example, a stored delay of 5000 ms returns 5.
        /// </summary>
        internal int Delay => this.delay / 1000;

        internal int WindowId => this.windowId;

        internal string Alias
        {
            get { return this.alias; }
            set { this.alias = value; }
        }

        internal string IconFn
        {
            get { return this.iconfn; }
            set { this.iconfn = value; }
        }

        internal int IconPos
        {
            get { return this.iconpos; }
            set { this.iconpos = value; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // A tool-window style keeps the popup out of the taskbar and the Alt+Tab list.
                cp.ExStyle |= 0x80; // WS_EX_TOOLWINDOW
                return cp;
            }
        }

        /// <summary>
        /// Write-only position used by UpdatePositions. Only a fully shown popup jumps to the new
        /// bottom edge at once. A popup that is still opening or closing picks up the new
        /// desktopLocation on its next ViewTimer tick.
        /// </summary>
        private int RealDesktopLocation
        {
            set
            {
                this.desktopLocation = value;
                if (this.clockState == ClockStates.Showing)
                {
                    // Height is reset together with Top so that the bottom edge lands exactly on
                    // the new location.
                    this.Height = this.actualHeight;
                    this.Top = this.desktopLocation - this.actualHeight;
                }

                this.Invalidate();
            }
        }

        #region "show / hide"
        /// <summary>
        /// Entry point for a new popup. It stores everything CalculateSize and ViewTimer need, then
        /// calls Notify, so all fields must be set before that final call.
        /// </summary>
        internal void Show(string titleText, string text, int time, Bitmap icon, int windowId, Server server, Utils.Enums.TipsItem tipsItem, int desktopLocation, Rectangle workingArea)
        {
            this.workingArea = workingArea;
            this.server = server;

            this.orgTitle = titleText;
            this.orgText = text;
            this.Text = text;

            this.delay = time;
            // A delay of 0 is exempt from the minimum and means no automatic close. For example,
            // 500 becomes 1000, while 0 stays 0.
            if ((this.delay != 0) && (this.delay < 1000))
            { // 1s is the minimum delay
                this.delay = 1000;
            }

            this.icon = icon;
            this.windowId = windowId;
            this.tipsItem = tipsItem;
            this.desktopLocation = desktopLocation;

            this.Notify();
        }

        /// <summary>
        /// Appends a line to the popup, or replaces its text, and then re-lays out this popup and
        /// every stacked popup. Null or empty text does nothing.
        /// </summary>
        internal void AddText(string text, bool replace)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            if (replace)
            {
                this.Text = text;
            }
            else
            {
                // The new text goes on its own line, because ParseTags starts a new token line at
                // each line feed.
                this.Text = this.Text + Environment.NewLine + text;
            }

            // The size must be recalculated before UpdatePositions, because UpdatePositions reads
            // ActualHeight to stack the popups.
            this.CalculateSize();
            this.UpdatePositions();

            // The timer interval equals the delay only while the popup is fully shown. Restarting
            // the timer there gives the new text the full delay again, and resetting startTime
            // refills the countdown bar.
            if (this.viewClock.Interval == this.delay)
            {
                this.startTime = DateTime.UtcNow;
                this.viewClock.Stop();
                this.viewClock.Start();
            }
        }

        /// <summary>
        /// Shows the window and repositions it without activating it. Native errors are swallowed.
        /// </summary>
        internal void SetVisible()
        {
            try
            {
                NativeMethods.ShowWindow(Handle, 4);
                NativeMethods.SetWindowPos(Handle, -1, Location.X, Location.Y, Width, Height, NativeMethods.SWP_NOACTIVATE);
            }
            catch { }
        }
        #endregion

        #region "drawing"
        /// <summary>
        /// Draws the red countdown bar beside the close button. It is full when shown and empties
        /// from the top as the delay runs out. It paints onto g when one is given, or onto a
        /// Graphics created for the form otherwise.
        /// </summary>
        internal void DrawTimeRemaining(Graphics g)
        {
            float now;

            DateTime startTime;
            // While the timer is not on the delay interval (opening, closing or stopped), elapsed
            // time counts as zero, so the bar is drawn full.
            if (this.viewClock != null && this.viewClock.Interval != this.delay)
            {
                startTime = DateTime.UtcNow;
            }
            else
            {
                startTime = this.startTime;
            }

            // Works out to (delay - 1000) / 1000 seconds, so the bar runs out one second before
            // the popup starts to close. For example, a delay of 5000 gives 4.
            int tDelay = (int)startTime.AddMilliseconds(this.delay - 1000).Subtract(startTime).TotalSeconds;
            int drawTime = 0;
            try
            {
                // Elapsed time as a percentage of tDelay. For example, 2 seconds into a 4-second
                // span gives 200 / 4 = 50. A 1000 ms delay makes tDelay 0; the division throws,
                // the error is caught, and drawTime stays 0.
                drawTime = (int)(DateTime.UtcNow.Subtract(startTime).TotalSeconds * 100) / tDelay;
            }
            catch
            {
            }

            // Pixels of bar per percent, so the bar spans the close button's height. For example,
            // a 13-pixel button gives 0.13 per percent.
            float multiplyer = (float)this.closeRectangle.Height / 100;

            // Works out to Width - 30, which puts the bar 9 pixels left of the close button at
            // Width - 21.
            float left = this.Width - 6 - TimeRemaining - 8;
            float top = this.closeRectangle.Y + (multiplyer * drawTime);
            float height = this.closeRectangle.Height - (multiplyer * drawTime);

            if (g == null)
            {
                using (Graphics graphics = this.CreateGraphics())
                {
                    using (SolidBrush brushBg = new SolidBrush(this.BackColor))
                    {
                        // The slot is cleared first, so the part of the bar that has already
                        // elapsed is erased before the shorter bar is drawn.
                        graphics.FillRectangle(brushBg, left - 1, this.closeRectangle.Y - 1, 4, this.closeRectangle.Height + 2);
                    }
                    // At 100 percent or more, only the cleared background remains.
                    if (drawTime < 100)
                    {
                        using (SolidBrush brush = new SolidBrush(Color.Red))
                        using (Pen pen = new Pen(Color.Black))
                        {
                            graphics.DrawRectangle(pen, left - 1, top - 1, 3, height + 1);
                            graphics.FillRectangle(brush, left, top, 2, height);
                        }
                    }
                }
            }
            else
            {
                using (SolidBrush brushBg = new SolidBrush(this.BackColor))
                {
                    g.FillRectangle(brushBg, left - 1, this.closeRectangle.Y - 1, 4, this.closeRectangle.Height + 2);
                }
                if (drawTime < 100)
                {
                    using (SolidBrush brush = new SolidBrush(Color.Red))
                    using (Pen pen = new Pen(Color.Black))
                    {
                        g.DrawRectangle(pen, left - 1, top - 1, 3, height + 1);
                        g.FillRectangle(brush, left, top, 2, height);
                    }
                }
            }
        }
        #endregion

        #region "events"

        /// <summary>
        /// Draws in a fixed order: the icon, the close button, the title tokens, the countdown bar,
        /// then the text tokens. Each token is drawn at the running x position and advances it by
        /// its Width, and each token line moves down by lineheight.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            DrawIcon(e.Graphics);
            DrawCloseButton(e.Graphics);

            int left = this.titleRectangle.X;
            int top = this.titleRectangle.Y;
            IntPtr hdc;

            // The title is skipped when ParseTags produced no title lines. A device context is
            // taken only for token drawing, because DrawText works on an HDC rather than on the
            // Graphics.
            if (this.titleTokens.Count > 0) {
                hdc = e.Graphics.GetHdc();
                for (int x = 0; x < this.titleTokens.Count; x++)
                {
                    for (int i = 0; i < this.titleTokens[x].Count; i++)
                    {
                        TagToken color = this.titleTokens[x][i];

                        Color back = this.BackColor;
                        // Whether the background index is between 0 and 15 decides the palette for
                        // both colours: such indices read from Messages.OrgMessageColors, and all
                        // others read from MessageColors.
                        bool orgColor = color.BackColor > -1 && color.BackColor < 16;

                        // In the title, index 99 and any index outside MessageColors keep the
                        // form's own colours.
                        if (color.BackColor > -1 && color.BackColor != 99 && color.BackColor < MessageColors.Count)
                        {
                            back = orgColor ? Messages.OrgMessageColors[color.BackColor] : MessageColors[color.BackColor];
                        }

                        Color front = this.ForeColor;

                        if (color.Color > -1 && color.Color != 99 && color.Color < MessageColors.Count)
                        {
                            front = orgColor ? Messages.OrgMessageColors[color.Color] : MessageColors[color.Color];
                        }

                        this.DrawText(hdc, color.Text, tipFont, tipFontSize, left + color.Width, left, top, color.Font, back, front, lineheight);

                        left += color.Width;
                    }
                    left = this.textRectangle.X;
                    top += this.lineheight;
                }
                // The HDC must be released before DrawTimeRemaining uses e.Graphics, because a
                // GDI+ Graphics cannot draw while its HDC is held.
                e.Graphics.ReleaseHdc(hdc);
            }

            DrawTimeRemaining(e.Graphics);

            // Body text starts below the title at textRectangle, whose top CalculateSize puts
            // under both the title and the close button.
            top = this.textRectangle.Y;
            left = this.textRectangle.X;

            hdc = e.Graphics.GetHdc();

            for (int i = 0; i < this.textTokens.Count; i++)
            {
                for (int j = 0; j < this.textTokens[i].Count; j++)
                {
                    TagToken color = this.textTokens[i][j];

                    Color back = this.BackColor;
                    bool orgColor = color.BackColor > -1 && color.BackColor < 16;

                    // Body tokens use the same palette rule as the title, but only -1 and indices
                    // beyond MessageColors fall back to the defaults here.
                    if (color.BackColor > -1 && color.BackColor < MessageColors.Count)
                    {
                        back = orgColor ? Messages.OrgMessageColors[color.BackColor] : MessageColors[color.BackColor];
                    }

                    Color front = this.ForeColor;

                    if (color.Color > -1 && color.Color < MessageColors.Count)
                    {
                        front = orgColor ? Messages.OrgMessageColors[color.Color] : MessageColors[color.Color];
                    }

                    this.DrawText(hdc, color.Text, tipFont, tipFontSize, left + color.Width, left, top, color.Font, back, front, lineheight);

                    left += color.Width;
                }
                left = textRectangle.X;
                top += this.lineheight;
            }

            e.Graphics.ReleaseHdc();
        }

        /// <summary>
        /// Fills only displayRectangle, the popup's own area set by CalculateSize, with BackColor.
        /// Any drawing exception is ignored.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            try
            {
                using (SolidBrush bgBrush = new SolidBrush(this.BackColor))
                {
                    e.Graphics.FillRectangle(bgBrush, this.displayRectangle);
                }
            }
            catch { }
        }

        /// <summary>
        /// A double click anywhere except the close button acts on the notification and then closes
        /// it. When an alias is set, it runs against the server's window or the selected window.
        /// Otherwise a positive window ID brings up the matching window.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (this.closeRectangle.Contains(e.Location)) return;
            if (!string.IsNullOrEmpty(this.alias))
            {
                var window = WindowControl.GetFormWindow(this.server != null ? this.server.Name : WindowControl.SelectedWindow);
                Scripting.ExecuteAlias(this.alias, window != null ? window.Name : string.Empty, null, 0, false, false, false);
            }
            else if (this.windowId > 0)
            {
                var window = WindowControl.GetFormWindow(WindowControl.FindWindowById(this.windowId));
                // A window that is not an MDI child is activated directly. For an MDI child, or
                // when no window was found, the main form is shown and activated first, and the
                // window, if any, is then selected inside it.
                if (window != null && !window.IsMdiChild)
                {
                    if (!window.IsActive) window.Activate();
                }
                else
                {
                    ZensaLix.Options.Options.MainForm.RealMainFormToggleDisplay(true, false);
                    ZensaLix.Options.Options.MainForm.Activate();
                    if (window != null)
                    {
                        WindowControl.SetSelectedWindow(window.Name);
                        WindowControl.ResetWindow(window);
                    }
                }
            }

            this.Close();
        }

        /// <summary>
        /// Tracks hover over the close button for the themed hot state. Moving out repaints only
        /// once, because closeHot is cleared on the first move outside.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.closeRectangle.Contains(e.Location))
            {
                this.Cursor = Cursors.Hand;
                this.closeHot = true;
                this.Invalidate();
            }
            else if (this.closeHot)
            {
                this.Cursor = Cursors.Default;
                this.closeHot = false;
                this.Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    // A left press on the close button only marks it pressed; OnMouseUp does the
                    // closing. A left press elsewhere clears the pressed state and closes the
                    // popup at once while Shift is held.
                    if (this.closeRectangle.Contains(e.Location))
                    {
                        this.closePressed = true;
                        this.Invalidate();
                    }
                    else
                    {
                        this.closePressed = false;
                        this.Invalidate();
                        if (Control.ModifierKeys == Keys.Shift)
                        {
                            this.Close();
                        }
                    }
                    break;
                // A right click freezes every open popup: their timers stop and their state
                // becomes None, so they stay on screen until they are closed by hand.
                case MouseButtons.Right:
                    for (int i = 0; i < ZensaLix.Options.Options.MainForm.TaskbarNotifiers.Count; i++)
                    {
                        ZensaLix.Options.Options.MainForm.TaskbarNotifiers[i].clockState = ClockStates.None;
                        ZensaLix.Options.Options.MainForm.TaskbarNotifiers[i].viewClock.Stop();
                    }
                    break;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // A press that began on the close button closes the popup when the left button is
            // released, wherever the pointer is at that moment.
            if (this.closePressed && e.Button == MouseButtons.Left)
            {
                this.Cursor = Cursors.Default;
                this.closePressed = false;
                this.closeHot = false;
                this.Invalidate();
                this.Close();
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Stops the timer, stores this popup's content as the main form's LastTaskbarNotifier,
        /// then removes the popup from TaskbarNotifiers. The removal must come before
        /// UpdatePositions, so that the popups still open close the gap left by this one.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.viewClock != null) // to prevent crashing if user closes instantly after popup appears
            {
                this.viewClock.Stop();
                this.viewClock.Dispose();
            }

            TaskbarNotifierStruct lastTip = new TaskbarNotifierStruct();
            lastTip.TitleText = this.orgTitle;
            lastTip.Text = this.Text;
            lastTip.Icon = this.icon;
            lastTip.Time = this.delay;
            lastTip.TipsItem = this.tipsItem;
            lastTip.WindowId = this.windowId;
            lastTip.Server = this.server;
            ZensaLix.Options.Options.MainForm.LastTaskbarNotifier = lastTip;

            if (ZensaLix.Options.Options.MainForm.TaskbarNotifiers.Contains(this))
            {
                ZensaLix.Options.Options.MainForm.TaskbarNotifiers.Remove(this);
            }

            this.UpdatePositions();

            base.OnClosing(e);
        }
        #endregion

        #region "taskbarnotifier"
        /// <summary>
        /// States of the ViewTimer state machine. Opening grows the window, Showing waits out the
        /// delay, Closing shrinks the window, Move slides it down by 10 pixels a tick, and None
        /// means the timer does nothing.
        /// </summary>
        enum ClockStates
        {
            Opening,
            Closing,
            Showing,
            Move,
            None
        }
        #endregion

        #region "native methods"

        /// <summary>
        /// Reports whether a visual-styles theme is active, deciding between the themed and classic
        /// close button. A missing theme library counts as no theme.
        /// </summary>
        internal static bool VisualStylesEnabled()
        {
            try
            {
                return NativeMethods.IsThemeActive() == 1;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }
        #endregion

        #region "private methods"

        /// <summary>
        /// Does the first layout and starts the opening animation. The window begins with height 0
        /// at desktopLocation and grows upward on timer ticks.
        /// </summary>
        private void Notify()
        {
            this.workingArea = TipsOptions.GetWorkingArea();

            // The StringFormat is created once per popup and reused when Notify runs again.
            if (this.stringFormat == null)
            {
                this.stringFormat = new StringFormat();
                this.stringFormat.Alignment = StringAlignment.Near;
                this.stringFormat.LineAlignment = StringAlignment.Near;
                this.stringFormat.Trimming = StringTrimming.None;
            }

            this.CalculateSize();

            // The window starts collapsed with its top on the bottom edge, so each Opening tick
            // can move Top up by 3 and add 3 to Height.
            this.Height = 0;
            this.Top = this.desktopLocation;

            // When fullscreen suppression is enabled and a fullscreen application is detected, the
            // explicit show call is skipped.
            if (!TipsOptions.FullscreenTips || !Sysinfo.IsFullscreen())
            {
                NativeMethods.ShowWindow(Handle, 4);
            }
            // The x position matches CalculateSize: 11 pixels in from the right edge of the
            // working area.
            NativeMethods.SetWindowPos(Handle, -1, this.workingArea.Right - this.Width - 11, this.desktopLocation, this.Width, 0, NativeMethods.SWP_NOACTIVATE);

            this.viewClock = new Timer();
            this.viewClock.Tick += this.ViewTimer;
            // A 1 ms interval drives the animation. ViewTimer changes the interval to the delay
            // once the window is fully open.
            this.viewClock.Interval = 1;
            this.viewClock.Start();
            this.clockState = ClockStates.Opening;

            if (!TipsOptions.AnimateTips)
            { // works, but hacky
                // Without animation the window jumps to full size at once. The first Opening tick
                // then finds Top already at its target and switches to Showing.
                this.Top = this.desktopLocation - this.actualHeight;
                this.Height = this.actualHeight;
            }
        }

        /// <summary>
        /// Parses the title and the text into token lines, sizes and places the window, builds its
        /// rounded region, and computes the rectangles used by painting and mouse hit tests. It
        /// runs on first show and again after each AddText.
        /// </summary>
        private void CalculateSize()
        {
            Size size = new Size();
            // The minimum content size is 100 by 31 pixels. Title and text heights are added to
            // the 31.
            size.Width = 100;
            size.Height = 31;

            Size titleSize = this.ParseTags(this.orgTitle, this.titleTokens, tipFont, this.tipFontSize, this.tipFontStyleTopic);
            size.Height += titleSize.Height;
            // check title width
            if ((titleSize.Width + 16) + 16 + 6 + 16 > size.Width)
            {
                size.Width = (titleSize.Width + 16) + 16 + 6 + 16;
            }

            Size textSize = this.ParseTags(this.Text, this.textTokens, tipFont, this.tipFontSize, this.tipFontStyle);
            size.Height += textSize.Height;

            // check text size
            if (textSize.Width > size.Width)
            {
                size.Width = textSize.Width;
            }

            // The width is capped at MaxWidth and then padded. For example, text 600 pixels wide
            // becomes 551 + 12 = 563.
            if (size.Width > this.MaxWidth)
            {
                size.Width = this.MaxWidth;
            }
            size.Width += 12;

            this.actualHeight = size.Height;

            // Window
            this.Width = size.Width;
            // The window is right-aligned in the working area with an 11-pixel margin.
            this.Left = this.workingArea.Right - this.Width - 11;

            // Corners are rounded with a 10-pixel ellipse over the full width and height.
            IntPtr hrgn = NativeMethods.CreateRoundRectRgn(0, 0, this.Width, this.actualHeight, 10, 10);
            // Without a GDI region (as under Mono) the popup keeps square corners.
            if (hrgn != IntPtr.Zero) this.Region = Region.FromHrgn(hrgn);
            NativeMethods.DeleteObject(hrgn);

            // Areas
            this.displayRectangle = new Rectangle(0, 0, this.Width, this.actualHeight);
            // A 13-pixel square 21 pixels from the right edge and 10 from the top, so its bottom
            // is at y = 23.
            this.closeRectangle = new Rectangle(Width - 21, 10, 13, 13);

            int textTop;

            if (this.titleTokens.Count > 0)
            {
                this.titleRectangle = new Rectangle(25, 12, titleSize.Width, titleSize.Height);
                // Text starts 2 pixels below the title, but never higher than 5 pixels under the
                // close button. For example, a 14-pixel title gives max(14 + 12 + 2, 28) = 28.
                textTop = Math.Max(titleSize.Height + this.titleRectangle.Top + 2, this.closeRectangle.Bottom + 5);
            }
            else
            {
                textTop = this.closeRectangle.Bottom + 1;
                // Without a title, text starts just under the close button at y = 24. The title
                // rectangle is parked off-screen.
                this.titleRectangle = new Rectangle(-1, -1, 1, 1);
            }
            this.textRectangle = new Rectangle(Border, textTop, Width - Border, actualHeight - 6);
            this.globalDisplay = this.displayRectangle;
            // The same rectangle in screen coordinates, at the popup's fully opened position.
            this.globalDisplay.Offset(this.Left, this.desktopLocation - this.actualHeight);
        }

        /// <summary>
        /// Draws the notification icon as a 16-pixel square in the top-left inset. Drawing errors
        /// are logged through Tools.SDebug instead of breaking the paint.
        /// </summary>
        private void DrawIcon(Graphics e)
        {
            // taskbar icon
            if (icon != null)
            {
                try
                {
                    e.DrawImage(this.icon, Border, Border, 16, 16);
                }
                catch (Exception ex)
                {
                    Tools.SDebug("Tip error; " + ex.Message);
                }
            }
        }
        #endregion

        #region "drawing methods"

        /// <summary>
        /// The close button is themed when a visual style is active and classic otherwise.
        /// </summary>
        private void DrawCloseButton(Graphics e)
        {
            if (VisualStylesEnabled())
            {
                this.DrawThemeCloseButton(e);
            }
            else
            {
                this.DrawLegacyCloseButton(e);
            }
        }

        /// <summary>
        /// Draws the close button from the window theme with a state that follows the mouse:
        /// pressed beats hot, and hot beats normal. If the theme data cannot be opened, it falls
        /// back to the classic button.
        /// </summary>
        private void DrawThemeCloseButton(Graphics fx)
        {
            IntPtr hTheme = NativeMethods.OpenThemeData(this.Handle, "Window");
            if (hTheme == IntPtr.Zero)
            {
                this.DrawLegacyCloseButton(fx);
                return;
            }

            int iState;

            if (this.closePressed)
            {
                iState = 3;
            }
            else if (this.closeHot)
            {
                iState = 2;
            }
            else
            {
                iState = 1;
            }

            // The same rectangle is passed both as the drawing area and as the clip area.
            NativeMethods.Rect pOptions = new NativeMethods.Rect(closeRectangle);
            NativeMethods.Rect pRect = pOptions;

            IntPtr hdc = fx.GetHdc();
            NativeMethods.DrawThemeBackground(hTheme, hdc, 18, iState, ref pOptions, ref pRect);
            fx.ReleaseHdc(hdc);

            // The theme handle is opened on each paint and closed here after drawing.
            NativeMethods.CloseThemeData(hTheme);
        }

        /// <summary>
        /// The classic button shows only pressed or normal, because classic caption buttons have no
        /// hover state.
        /// </summary>
        private void DrawLegacyCloseButton(Graphics fx)
        {
            ButtonState buttonState = this.closePressed ? ButtonState.Pushed : ButtonState.Normal;
            ControlPaint.DrawCaptionButton(fx, this.closeRectangle, CaptionButton.Close, buttonState);
        }
        #endregion

        #region "timers"
        /// <summary>
        /// Each tick advances the popup by the current state. Opening and Closing move 3 pixels per
        /// 1 ms tick. Showing runs once, after the full delay, and switches to Closing.
        /// </summary>
        private void ViewTimer(object sender, EventArgs e)
        {
            switch (this.clockState)
            {
                case ClockStates.Showing:
                    // Back to a 1 ms interval, so the closing animation runs at the same speed as
                    // the opening.
                    this.viewClock.Interval = 1;
                    this.clockState = ClockStates.Closing;

                    break;
                case ClockStates.Closing:
                    if (!TipsOptions.AnimateTips)
                    { // works, but hacky
                        this.Top = this.desktopLocation + this.actualHeight;
                        this.Height = 0;

                        this.clockState = ClockStates.None;
                        this.viewClock.Stop();
                        this.viewClock.Dispose();
                        this.Close();
                    }
                    // Top moves down while Height shrinks by the same amount, so the bottom edge
                    // stays fixed and the popup collapses onto it.
                    this.Top += 3;
                    this.Height -= 3;
                    // The popup closes once its top reaches the bottom edge. OnClosing then
                    // removes it from the list and restacks the others.
                    if (this.Top >= this.desktopLocation)
                    {
                        this.clockState = ClockStates.None;
                        this.viewClock.Stop();
                        this.viewClock.Dispose();
                        this.Close();
                    }
                    break;
                case ClockStates.Move:
                    if ((this.Top + 10) >= (this.desktopLocation - this.actualHeight))
                    {
                        this.clockState = ClockStates.Showing;
                        this.startTime = DateTime.UtcNow;
                        // With no delay the timer stops, so the popup stays open until it is
                        // closed by hand.
                        if (this.delay > 0)
                        {
                            this.viewClock.Interval = this.delay;
                        }
                        else
                        {
                            this.viewClock.Stop();
                        }
                    }
                    else
                    {
                        this.Top += 10;
                    }
                    break;
                case ClockStates.Opening:
                    // The final step snaps to the exact target, because the last 3-pixel step
                    // could overshoot by up to 2 pixels.
                    if ((this.Top - 3) <= (this.desktopLocation - this.actualHeight))
                    {
                        this.Top = this.desktopLocation - this.actualHeight;
                        this.Height = this.actualHeight;
                        this.clockState = ClockStates.Showing;
                        this.startTime = DateTime.UtcNow;
                        if (this.delay > 0)
                        {
                            this.viewClock.Interval = this.delay;
                        }
                        else
                        {
                            this.viewClock.Stop();
                        }
                    }
                    else
                    {
                        this.Top -= 3;
                        this.Height += 3;
                    }
                    break;
            }
        }

        /// <summary>
        /// Restacks every open popup from 5 pixels above the bottom of the working area, in list
        /// order, with a 4-pixel gap between them. For example, with the bottom at 1040, the first
        /// popup ends at 1035, and if it is 80 pixels tall the next one ends at 951.
        /// </summary>
        private void UpdatePositions()
        {
            int bottom = this.workingArea.Bottom - 5;

            foreach (TaskbarNotifier notified in ZensaLix.Options.Options.MainForm.TaskbarNotifiers)
            {
                notified.RealDesktopLocation = bottom;
                bottom -= (notified.ActualHeight + 4);
            }
        }
        #endregion

        /// <summary>
        /// Splits line into styled runs on formatting control characters and returns the size of
        /// the result. The height is the number of lines times lineheight, and the width is the
        /// widest line. list is cleared and always ends with at least one line. Pending text is
        /// flushed through WrapToken before each control character, so a style change applies only
        /// to the text after it.
        /// </summary>
        private Size ParseTags(string line, List<List<TagToken>> list, string fontName, int fontSize, FontStyle defaultFontStyle)
        {
            var stringSize = new Size();

            using (Graphics g = CreateGraphics())
            {
                StringBuilder sbText = new StringBuilder();

                short frontColor = -1;
                short backColor = -1;
                short orgForeColor = -1;
                bool hasFront = false, hasBold = false, hasUnderline = false, hasItalic = false, hasStrikeout = false;
                FontStyle fontStyle = defaultFontStyle;
                bool hasBg = false, hasReverseColor = false;

                list.Clear();
                list.Add(new List<TagToken>());

                // Remaining pixel width on the current line. WrapToken lowers it as runs are added
                // and resets it on each wrap.
                int width = this.MaxWidth;

                for (int i = 0; i < line.Length; i++)
                {
                    switch (line[i])
                    {
                        // Carriage returns are dropped, so a CR/LF pair breaks the line only once.
                        case (char)13: //CR
                            continue;
                        case (char)10: // linefeed
                            if (sbText.Length > 0)
                            {
                                // In reverse mode every run uses fixed palette indices 34 and 16
                                // in place of the current colours.
                                this.WrapToken(list, g, sbText.ToString(), fontName, fontSize, ref width, fontStyle, hasReverseColor ? (short)34 : frontColor, hasReverseColor ? (short)16 : backColor);
                                sbText.Length = 0;
                            }
                            // A line feed starts a new line and resets colours and bold,
                            // underline, italic and strikeout to the default. Reverse mode is not
                            // reset and carries into the next line.
                            frontColor = -1;
                            backColor = -1;
                            orgForeColor = -1;
                            hasFront = false;
                            hasBold = false;
                            hasUnderline = false;
                            hasItalic = false;
                            hasStrikeout = false;
                            hasBg = false;
                            fontStyle = defaultFontStyle;
                            list.Add(new List<TagToken>());
                            width = this.MaxWidth;
                            break;
                        case Constants.ReverseChar: // reverse
                            if (sbText.Length > 0)
                            {
                                this.WrapToken(list, g, sbText.ToString(), fontName, fontSize, ref width, fontStyle, hasReverseColor ? (short)34 : frontColor, hasReverseColor ? (short)16 : backColor);
                                sbText.Length = 0;
                            }
                            // Reverse mode toggles on and off without changing the stored colours,
                            // so normal colours come back when it is toggled off.
                            hasReverseColor = !hasReverseColor;
                            break;
                        case Constants.StopTags: // endcontrols
                            if (sbText.Length > 0)
                            {
                                this.WrapToken(list, g, sbText.ToString(), fontName, fontSize, ref width, fontStyle, hasReverseColor ? (short)34 : frontColor, hasReverseColor ? (short)16 : backColor);
                                sbText.Length = 0;
                            }
                            // Clears every style, colour and reverse flag.
                            fontStyle = defaultFontStyle;
                            frontColor = -1;
                            hasFront = false;
                            hasBold = false;
                            hasItalic = false;
                            hasUnderline = false;
                            hasStrikeout = false;
                            hasBg = false;
                            backColor = -1;
                            hasReverseColor = false;
                            break;
                        case Constants.BoldChar: // bold
                            if (sbText.Length > 0)
                            {
                                this.WrapToken(list, g, sbText.ToString(), fontName, fontSize, ref width, fontStyle, hasReverseColor ? (short)34 : frontColor, hasReverseColor ? (short)16 : backColor);
                                sbText.Length = 0;
                            }
                            // A second bold marker removes bold only when the default style lacks
                            // it. In the title, whose default includes Bold, the text stays bold.
                            if (hasBold)
                            {
                                if ((defaultFontStyle & FontStyle.Bold) != FontStyle.Bold)
                                {
                                    fontStyle = fontStyle ^ FontStyle.Bold;
                                }
                                hasBold = false;
                            }
                            else
                            {
                                fontStyle |= FontStyle.Bold;
                                hasBold = true;
                            }
                            break;
                        case Constants.UnderLineChar: // underline
                            if (sbText.Length > 0)
                            {
                                this.WrapToken(list, g, sbText.ToString(), fontName, fontSize, ref width, fontStyle, hasReverseColor ? (short)34 : frontColor, hasReverseColor ? (short)16 : backColor);
                                sbText.Length = 0;
                            }
                            if (hasUnderline)
                            {
                                if ((defaultFontStyle & FontStyle.Underline) != FontStyle.Underline)
                                {
                                    fontStyle = fontStyle ^ FontStyle.Underline;
                                }
                                hasUnderline = false;
                            }
                            else
                            {
                                fontStyle |= FontStyle.Underline;
                                hasUnderline = true;
                            }
                            break;
                        case Constants.ItalicChar: // italic
                            if (sbText.Length > 0)
                            {
                                this.WrapToken(list, g, sbText.ToString(), fontName, fontSize, ref width, fontStyle, hasReverseColor ? (short)34 : frontColor, hasReverseColor ? (short)16 : backColor);
                                sbText.Length = 0;
                            }
                            if (hasItalic)
                            {
                                if ((defaultFontStyle & FontStyle.Italic) != FontStyle.Italic)
                                {
                                    fontStyle = fontStyle ^ FontStyle.Italic;
                                }
                                hasItalic = false;
                            }
                            else
                            {
                                fontStyle |= FontStyle.Italic;
                                hasItalic = true;
                            }
                            break;
                        case Constants.StrikeChar: // strikeout
                            if (sbText.Length > 0)
                            {
                                this.WrapToken(list, g, sbText.ToString(), fontName, fontSize, ref width, fontStyle, hasReverseColor ? (short)34 : frontColor, hasReverseColor ? (short)16 : backColor);
                                sbText.Length = 0;
                            }
                            if (hasStrikeout)
                            {
                                if ((defaultFontStyle & FontStyle.Strikeout) != FontStyle.Strikeout)
                                {
                                    fontStyle = fontStyle ^ FontStyle.Strikeout;
                                }
                                hasStrikeout = false;
                            }
                            else
                            {
                                fontStyle |= FontStyle.Strikeout;
                                hasStrikeout = true;
                            }
                            break;
                        case Constants.ColorChar2:
                        case Constants.ColorChar3: // HEX colors
                            if (sbText.Length > 0)
                            {
                                this.WrapToken(list, g, sbText.ToString(), fontName, fontSize, ref width, fontStyle, hasReverseColor ? (short)34 : frontColor, hasReverseColor ? (short)16 : backColor);
                                sbText.Length = 0;
                            }

                            if (hasFront)
                            {
                                frontColor = -1;
                                hasFront = false;
                            }

                            // A hex colour needs six characters after the marker. For example, a
                            // marker followed by "FF0000,0000FFx" sets both foreground and
                            // background. CacheColor maps each hex string to a palette index, and
                            // -1 from it leaves that colour unset.
                            short newColor = -1;
                            short newBgColor = -1;

                            if (i + 6 < line.Length)
                            {
                                string hexCheck = line.Substring(i + 1, 6);
                                if (Strings.IsHex(hexCheck))
                                {
                                    // The index steps onto the first hex digit, and adding 5 moves
                                    // it onto the last digit, so the loop's own increment
                                    // continues after the colour.
                                    i++;
                                    hasFront = true;
                                    newColor = Messages.CacheColor(hexCheck);
                                    if (newColor == -1)
                                    {
                                        hasFront = false;
                                    }
                                    i = i + 5;
                                    // A background needs a comma and six more characters. The two
                                    // increments skip the last foreground digit and the comma.
                                    if (i + 1 < line.Length && line[i + 1] == ',' && i + 7 < line.Length)
                                    {
                                        hexCheck = line.Substring(i + 2, 6);
                                        if (Strings.IsHex(hexCheck))
                                        {
                                            i++;
                                            i++;
                                            hasBg = true;
                                            newBgColor = Messages.CacheColor(line.Substring(i, 6));
                                            if (newBgColor == -1)
                                            {
                                                hasBg = false;
                                            }
                                            i = i + 5;
                                        }
                                    }
                                }
                            }

                            // full fallback: no old color
                            if (newColor <= -1) break;

                            // current orgcolor for reset trigger
                            // do this first for new use of reset
                            if (orgForeColor == -1)
                            {
                                orgForeColor = newColor;
                            }

                            frontColor = newColor;

                            if (newBgColor <= -1) break;

                            backColor = newBgColor;

                            break;
                        case Constants.ColorChar: // color
                            if (sbText.Length > 0)
                            {
                                this.WrapToken(list, g, sbText.ToString(), fontName, fontSize, ref width, fontStyle, hasReverseColor ? (short)34 : frontColor, hasReverseColor ? (short)16 : backColor);
                                sbText.Length = 0;
                            }
                            if (hasFront)
                            {
                                frontColor = -1;
                                hasFront = false;
                            }
                            // A colour marker takes one or two digits for the foreground and
                            // optionally a comma with one or two digits for the background. For
                            // example, a marker followed by "4,12hi" gives foreground 4,
                            // background 12 and the text "hi". With "12345", only "12" is read and
                            // "345" stays as text.
                            int newFrontColor = -1;
                            int newBackColor = -1;
                            // char.IsNumber also accepts non-ASCII numeric characters.
                            // int.TryParse fails on those, and the colour is left unset.
                            if (i + 1 < line.Length && char.IsNumber(line[i + 1]))
                            {
                                hasFront = true;
                                i++;
                                if (i + 1 < line.Length && char.IsNumber(line[i + 1]))
                                {
                                    if (!int.TryParse(line[i] + line[i + 1].ToString(), out newFrontColor))
                                    {
                                        newFrontColor = -1;
                                    }
                                    i++;
                                }
                                else
                                {
                                    if (!int.TryParse(line[i].ToString(), out newFrontColor))
                                    {
                                        newFrontColor = -1;
                                    }
                                }

                                if (i + 1 < line.Length && line[i + 1] == ',' && i + 2 < line.Length && char.IsNumber(line[i + 2]))
                                {
                                    i++;
                                    hasBg = true;
                                    i++;
                                    if (i + 1 < line.Length && char.IsNumber(line[i + 1]))
                                    {
                                        if (!int.TryParse(line[i] + line[i + 1].ToString(), out newBackColor))
                                        {
                                            newBackColor = -1;
                                        }
                                        i++;
                                    }
                                    else
                                    {
                                        if (!int.TryParse(line[i].ToString(), out newBackColor))
                                        {
                                            newBackColor = -1;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A marker with no digits clears the background as well as the
                                // foreground.
                                if (hasBg)
                                {
                                    hasBg = false;
                                    backColor = -1;
                                }
                            }

                            // full fallback: no old color
                            if (newFrontColor <= -1) break;

                            frontColor = (short)newFrontColor;

                            if (newBackColor <= -1) break;
                            backColor = (short)newBackColor;
                            break;
                        default:
                            sbText.Append(line[i]);
                            break;
                    }
                }
                // Trailing text after the last control character is flushed here.
                if (sbText.Length > 0)
                {
                    this.WrapToken(list, g, sbText.ToString(), fontName, fontSize, ref width, fontStyle, hasReverseColor ? (short)34 : frontColor, hasReverseColor ? (short)16 : backColor);
                }
            }

            for (int i = 0; i < list.Count; i++)
            {
                stringSize.Height += this.lineheight;
                int w = 0;
                for (int z = 0; z < list[i].Count; z++)
                {
                    w += list[i][z].Width;
                }
                if (w > stringSize.Width)
                {
                    stringSize.Width = w;
                }
            }
            return stringSize;
        }

        /// <summary>
        /// Adds text to the last line in list, starting new lines as the pixel budget in size runs
        /// out. size is shared with ParseTags, so the next run on the same line starts where this
        /// one ended.
        /// </summary>
        private void WrapToken(List<List<TagToken>> list, Graphics g, string text, string fontName, int fontSize, ref int size, FontStyle fontStyle, short frontColor, short backColor)
        {
            int lastChars = -1;

            while (text.Length > 0)
            {
                int chars;
                var width = MeasureString(g, text, fontName, fontSize, fontStyle, size, out chars).Width;
                // If nothing fits twice in a row, even on a fresh line, the loop stops and the
                // remaining text is dropped rather than wrapped without end.
                if (width == 0 || (chars == 0 && lastChars == 0)) break;
                lastChars = chars;

                if (chars < text.Length)
                {
                    // The break goes at the last space at or before the fit count, and the space
                    // stays on the first line. For example, if 11 characters of "hello world
                    // again" fit, the space at index 11 gives "hello world " here and "again" on
                    // the next line.
                    int wrap = text.LastIndexOf(' ', chars);
                    if (wrap > 0)
                    {
                        chars = wrap + 1;
                    }
                    // When nothing fits on the current line, no token is added and a new
                    // full-width line is started for another attempt.
                    if (chars > 0)
                    {
                        AddTagToken(list, g, text.Substring(0, chars), width, fontStyle, frontColor, backColor);
                        text = text.Substring(chars, text.Length - chars);
                        lastChars = -1;
                    }

                    list.Add(new List<TagToken>());
                    size = this.MaxWidth;
                }
                else
                {
                    AddTagToken(list, g, text, width, fontStyle, frontColor, backColor);
                    size -= width;
                    text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Draws one run at (left, top) on the given device context. On newer systems it uses a GDI
        /// font and ExtTextOut clipped to the run's box from left to right and lineHeight tall.
        /// Otherwise it uses TextRenderer through a Graphics wrapped around the HDC.
        /// </summary>
        private void DrawText(IntPtr hdc, string text, string fontName, int fontSize, int right, int left, int top, FontStyle fontStyle, Color backColor, Color frontColor, int lineHeight)
        {
            if (Sysinfo.OSVersion.Version.Major > 4)
            { // not win 2000 or XP
                IntPtr hFont = Fonts.CreateFontObject(fontName, (fontStyle & FontStyle.Bold) == FontStyle.Bold, (fontStyle & FontStyle.Italic) == FontStyle.Italic, (fontStyle & FontStyle.Underline) == FontStyle.Underline, (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout, -fontSize);

                // The previous font is restored and the created font deleted after drawing, so
                // each call leaves the device context as it found it.
                IntPtr oldFont = NativeMethods.SelectObject(hdc, hFont);


                int bk = -1;
                NativeMethods.SetBkMode(hdc, NativeMethods.OPAQUE);
                bk = ColorTranslator.ToWin32(backColor);
                NativeMethods.SetBkColor(hdc, (uint)bk);
                NativeMethods.SetTextColor(hdc, (uint)ColorTranslator.ToWin32(frontColor));
                // The run's box is filled only when its background differs from the form's, so
                // uncoloured text sits on the background OnPaintBackground already painted.
                uint drawingOptions = (uint)((backColor != BackColor) ? NativeMethods.ETO_OPAQUE : 0) | NativeMethods.ETO_CLIPPED;
                int clipLeft = (left < 0) ? 0 : left;
                var myRect = new NativeMethods.Rect { Left = clipLeft, Right = right, Top = top, Bottom = top + lineHeight };
                NativeMethods.ExtTextOut(hdc, left, top, drawingOptions, ref myRect, text, (uint)text.Length, null);

                NativeMethods.SelectObject(hdc, oldFont);
                NativeMethods.DeleteObject(hFont);
            }
            else
            {
                using (Graphics g = Graphics.FromHdc(hdc))
                {
                    TextRenderer.DrawText(g, text, new Font(fontName, fontSize, fontStyle), new Point(left, top), frontColor, backColor);
                }
            }
        }

        /// <summary>
        /// Measures text in the given font against a pixel limit. It returns the extent from
        /// GetTextExtentExPointW and sets chars to how many characters fit within width. The font
        /// is selected into the Graphics' HDC only for this call and deleted afterwards.
        /// </summary>
        private static Size MeasureString(Graphics g, string text, string fontName, int fontSize, FontStyle fontStyle, int width, out int chars)
        {
            var font = Fonts.CreateFontObject(fontName, (fontStyle & FontStyle.Bold) == FontStyle.Bold, (fontStyle & FontStyle.Italic) == FontStyle.Italic, (fontStyle & FontStyle.Underline) == FontStyle.Underline, (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout, -fontSize);
            var hdc = g.GetHdc();
            var oldFont = NativeMethods.SelectObject(hdc, font);
            Size stringSize;
            NativeMethods.GetTextExtentExPointW(hdc, text, text.Length, width, out chars, null, out stringSize);
            NativeMethods.SelectObject(hdc, oldFont);
            NativeMethods.DeleteObject(font);
            g.ReleaseHdc();
            return stringSize;
        }

        /// <summary>
        /// Adds the run to the last line of list, which WrapToken has already started where a wrap
        /// was needed.
        /// </summary>
        private static void AddTagToken(List<List<TagToken>> list, Graphics g, string text, int width, FontStyle fontStyle, short frontColor, short backColor)
        {
            var token = new TagToken { BackColor = backColor, Color = frontColor, Font = fontStyle, Text = text, Width = width };
            list[list.Count - 1].Add(token);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the container and basic form settings: manual start position, no taskbar button,
        /// and a fixed caption text.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            Text = @"TaskbarNotifier";
        }
    }
}
