/*
 * Keeps the saved layout and look of one window: size, location, state, docking, nicklist
 * placement and width, and topic visibility. It also covers the background, font, buffer,
 * language, timestamp setting and per-event values. It is a plain record with set defaults and no
 * logic. The nicklist width default is read from WindowOptions when the object is built.
 */
using ZensaLix.Options;
using static ZensaLix.Utils.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.IRC.Client
{
    internal sealed class WindowSettings
    {
        /// <summary>
        /// Maps each EventName to an integer setting; the setter replaces the whole dictionary.
        /// </summary>
        private Dictionary<EventName, int> eventList = new Dictionary<EventName, int>();
        /// <summary>
        /// Empty size and location mean no saved geometry yet, as opposed to a real zero-sized
        /// window at the origin.
        /// </summary>
        private Size size = Size.Empty;
        private Point location = Point.Empty;
        private FormWindowState formWindowState;
        private bool isUnDocked;
        private bool isExpanded = true;
        /// <summary>
        /// Copied from WindowOptions.NicklistSize when the object is built, so later changes to
        /// that option do not affect existing instances.
        /// </summary>
        private int nicklistWidth = WindowOptions.NicklistSize;
        private WindowOptions.NicklistPos nicklistDock;
        private bool defaultDock = true;
        private VisibilityStyle topic = VisibilityStyle.Default;
        private string icon = string.Empty;
        private string background = string.Empty;
        private ImageLayout backgroundLayout = ImageLayout.Stretch;
        private bool defaultBackground = true;
        /// <summary>
        /// A fixed default, separate from nicklistWidth, which comes from the options.
        /// </summary>
        private int nickColumnWidth = 200;
        private string font = string.Empty;
        /// <summary>
        /// Point size used with an empty font name until a font is chosen.
        /// </summary>
        private int fontSize = 9;
        private FontStyle fontStyle;
        /// <summary>
        /// Starts at -1 rather than zero.
        /// </summary>
        private int buffer = -1;
        private string language = string.Empty;
        private int useTimestamp;
        /// <summary>
        /// Taken in UTC when the object is built, so comparisons should use UTC times too.
        /// </summary>
        private DateTime lastUsed = DateTime.UtcNow;

        internal string Language { get => language; set => language = value; }
        internal int Buffer { get => buffer; set => buffer = value; }
        internal int UseTimestamp { get => useTimestamp; set => useTimestamp = value; }
        internal string Font { get => font; set => font = value; }
        internal int FontSize { get => fontSize; set => fontSize = value; }
        internal FontStyle FontStyle { get => fontStyle; set => fontStyle = value; }
        internal Dictionary<EventName, int> EventList { get => eventList; set => eventList = value; }
        internal int NickColumnWidth { get => nickColumnWidth; set => nickColumnWidth = value; }
        internal bool DefaultBackground { get => defaultBackground; set => defaultBackground = value; }
        internal ImageLayout BackgroundLayout { get => backgroundLayout; set => backgroundLayout = value; }
        internal string Icon { get => icon; set => icon = value; }
        internal string Background { get => background; set => background = value; }
        internal bool DefaultDock { get => defaultDock; set => defaultDock = value; }
        internal VisibilityStyle Topic { get => topic; set => topic = value; }
        internal FormWindowState FormWindowState { get => formWindowState; set => formWindowState = value; }
        internal Size Size { get => size; set => size = value; }
        internal Point Location { get => location; set => location = value; }
        internal bool IsUnDocked { get => isUnDocked; set => isUnDocked = value; }
        internal bool IsExpanded { get => isExpanded; set => isExpanded = value; }
        internal int NicklistWidth { get => nicklistWidth; set => nicklistWidth = value; }
        internal WindowOptions.NicklistPos NicklistDock { get => nicklistDock; set => nicklistDock = value; }
        internal DateTime LastUsed { get => lastUsed; set => lastUsed = value; }
    }
}
