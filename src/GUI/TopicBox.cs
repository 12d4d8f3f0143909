using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// The topic bar at the top of a channel or query window. One line tall until it gets focus,
    /// when it grows to show the whole topic. With AutoHide on, a bar in the Show style hides once
    /// the mouse has left it, and the message view shows it again when the mouse comes near the top.
    /// </summary>
    internal sealed class TopicBox : CustomRichTextBox
    {
        #region Fields

        internal static bool AutoHide;

        /// <summary>
        /// Milliseconds between the mouse leaving the bar and the bar hiding.
        /// </summary>
        internal static int AutoHideInterval = 800;

        internal static string TopicBoxFont = "Verdana";

        internal static int TopicBoxFontSize = 9;

        internal static FontStyle TopicBoxFontStyle = FontStyle.Regular;

        private readonly FormWindow formWindow;
        private readonly Timer hideTimer = new Timer();
        private VisibilityStyle visibilityStyle = VisibilityStyle.Show;

        #endregion

        #region Constructor

        /// <summary>
        /// formWindow is null for the theme manager's preview.
        /// </summary>
        internal TopicBox(FormWindow formWindow)
        {
            this.formWindow = formWindow;
            Dock = DockStyle.Top;
            Multiline = false;
            ReadOnly = true;
            DetectUrls = false;
            BorderStyle = BorderStyle.None;
            ScrollBars = RichTextBoxScrollBars.None;
            WordWrap = true;
            TabStop = false;
            try
            {
                Font = new Font(TopicBoxFont, TopicBoxFontSize, TopicBoxFontStyle);
            }
            catch (ArgumentException)
            {
            }
            hideTimer.Tick += (sender, args) =>
            {
                hideTimer.Stop();
                if (AutoHide && visibilityStyle == VisibilityStyle.Show && !Focused)
                    Hide();
            };
            SetSize();
        }

        #endregion

        #region Properties

        /// <summary>
        /// True while the window follows the global ShowTopic option rather than its own style.
        /// </summary>
        internal bool DefaultVisibility { get; set; }

        /// <summary>
        /// Off hides the bar, Show shows it (auto-hidden when AutoHide is on) and ShowSticky keeps
        /// it shown. Default takes the global ShowTopic option.
        /// </summary>
        internal VisibilityStyle VisibilityStyle
        {
            get { return visibilityStyle; }
            set
            {
                visibilityStyle = value == VisibilityStyle.Default ? WindowOptions.ShowTopic : value;
                if (visibilityStyle == VisibilityStyle.Default)
                    visibilityStyle = VisibilityStyle.Show;
                if (formWindow == null)
                    return;
                Visible = visibilityStyle == VisibilityStyle.ShowSticky || (visibilityStyle == VisibilityStyle.Show && !AutoHide);
            }
        }

        /// <summary>
        /// Switching between one line and the whole topic sizes the bar to match.
        /// </summary>
        public override bool Multiline
        {
            get { return base.Multiline; }
            set
            {
                if (base.Multiline == value)
                    return;
                base.Multiline = value;
                SetSize();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stores the topic box font ("name,size,style") and gives it to every open topic box.
        /// </summary>
        internal static void SetFont(string font)
        {
            var fontItem = Fonts.ParseFont(font);
            var changeFont = !Strings.Compare(fontItem.Name, TopicBoxFont, false)
                             || fontItem.Size != TopicBoxFontSize
                             || fontItem.FontStyle != TopicBoxFontStyle;

            TopicBoxFont = fontItem.Name;
            TopicBoxFontSize = fontItem.Size;
            TopicBoxFontStyle = fontItem.FontStyle;

            if (!changeFont)
                return;

            foreach (FormWindow window in WindowControl.Windows)
            {
                // Custom windows keep the font /window gave them.
                if (window.TopicBox == null || window.WindowType == WindowType.Custom)
                    continue;
                try
                {
                    window.TopicBox.Font = new Font(TopicBoxFont, TopicBoxFontSize, TopicBoxFontStyle);
                    window.TopicBox.SetSize();
                }
                catch (ArgumentException)
                {
                }
            }
        }

        /// <summary>
        /// One line high, or high enough for every line of the topic while multiline.
        /// </summary>
        internal void SetSize()
        {
            int lines = 1;
            if (Multiline && TextLength > 0 && IsHandleCreated)
                lines = Math.Max(1, GetLineFromCharIndex(TextLength) + 1);
            int height = (Font.Height * lines) + General.BorderSize + 2 + (WindowOptions.TopicboxPadding * 2);
            if (Height != height)
                Height = height;
        }

        #endregion

        #region Overrides

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (Multiline)
                SetSize();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Multiline = true;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            hideTimer.Stop();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (!AutoHide || visibilityStyle != VisibilityStyle.Show || formWindow == null)
                return;
            hideTimer.Interval = AutoHideInterval < 1 ? 1 : AutoHideInterval;
            hideTimer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                hideTimer.Dispose();
            base.Dispose(disposing);
        }

        #endregion
    }
}
