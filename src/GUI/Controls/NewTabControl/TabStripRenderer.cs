using System.Drawing;

namespace ZensaLix.GUI.Controls.NewTabControl
{
    /// <summary>
    /// Colours a NewTabControl paints its headers and border with. Setting a colour repaints the
    /// owner.
    /// </summary>
    internal sealed class TabStripRenderer
    {
        private readonly NewTabControl owner;
        /// <summary>
        /// The defaults are system colours, so a renderer that is never recoloured follows the
        /// Windows theme.
        /// </summary>
        private Color borderColor = SystemColors.ControlDark;
        private Color activeTabBackColor = SystemColors.Window;
        private Color activeTabForeColor = SystemColors.ControlText;
        private Color inactiveTabBackColor = SystemColors.Control;
        private Color inactiveTabForeColor = SystemColors.ControlText;
        private Color hotTabBackColor = SystemColors.ControlLight;
        private Color hotTabForeColor = SystemColors.ControlText;
        /// <summary>
        /// This defaults to the active colour, so hovering the active tab does not change it.
        /// </summary>
        private Color hotAndActiveTabBackColor = SystemColors.Window;
        private Color pressedTabBackColor = SystemColors.ControlLight;
        /// <summary>
        /// This is off by default, so inactive headers use the inactive colours.
        /// </summary>
        private bool useTabColors;

        internal TabStripRenderer(NewTabControl owner)
        {
            // The owner must not be null, because every setter invalidates it.
            this.owner = owner;
        }

        /// <summary>
        /// Each setter repaints even if the value is unchanged. WinForms merges several
        /// invalidations into one paint, so setting many colours in a row costs one repaint.
        /// </summary>
        internal Color BorderColor { get { return borderColor; } set { borderColor = value; owner.Invalidate(); } }

        internal Color ActiveTabBackColor { get { return activeTabBackColor; } set { activeTabBackColor = value; owner.Invalidate(); } }

        internal Color ActiveTabForeColor { get { return activeTabForeColor; } set { activeTabForeColor = value; owner.Invalidate(); } }

        internal Color InactiveTabBackColor { get { return inactiveTabBackColor; } set { inactiveTabBackColor = value; owner.Invalidate(); } }

        internal Color InactiveTabForeColor { get { return inactiveTabForeColor; } set { inactiveTabForeColor = value; owner.Invalidate(); } }

        internal Color HotTabBackColor { get { return hotTabBackColor; } set { hotTabBackColor = value; owner.Invalidate(); } }

        internal Color HotTabForeColor { get { return hotTabForeColor; } set { hotTabForeColor = value; owner.Invalidate(); } }

        internal Color HotAndActiveTabBackColor { get { return hotAndActiveTabBackColor; } set { hotAndActiveTabBackColor = value; owner.Invalidate(); } }

        internal Color PressedTabBackColor { get { return pressedTabBackColor; } set { pressedTabBackColor = value; owner.Invalidate(); } }

        /// <summary>
        /// When set, inactive headers take the BackColor and ForeColor of their own tab instead of
        /// the inactive colours.
        /// </summary>
        internal bool UseTabColors { get { return useTabColors; } set { useTabColors = value; owner.Invalidate(); } }
    }
}
