/*
 * Extends TabControl with a content area computed from the tab strip size, used once RectangleFix
 * is set, and with a HideTabs mode that gives the whole control to the content. It also selects
 * tabs by typing: a key press jumps to the next tab whose text starts with that key's name.
 * BlockEvents is a plain read-write flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI.Docking
{
    class TabControlFix : TabControl
    {
        private bool hideTabs;
        private bool rectangleFix;
        private bool blockEvents;
        public override Rectangle DisplayRectangle
        {
            get
            {
                if (!rectangleFix) return base.DisplayRectangle;
                if (hideTabs) return new Rectangle(0, 0, Width, Height);
                // TabAlignment Top and Bottom are 0 and 1, so for them the strip depth is the item
                // height; Left and Right use the item width.
                var width = (int) Alignment <= 1 ? ItemSize.Height : ItemSize.Width;
                int offset;
                if (Appearance == TabAppearance.Normal)
                {
                    // With ItemSize height 20 and two rows in Normal appearance, the offset is 45.
                    // A Top-aligned control then returns (0,45,Width,Height-45).
                    offset = 5 + width*RowCount;
                }
                else
                {
                    offset = (3 + width)*RowCount;
                }
                switch (Alignment)
                {
                    case TabAlignment.Bottom:
                        return new Rectangle(0, 0, Width, Height - offset);
                    case TabAlignment.Left:
                        return new Rectangle(offset, 0, Width - offset, Height);
                    case TabAlignment.Right:
                        return new Rectangle(0, 0, Width - offset, Height);
                    default:
                        return new Rectangle(0, offset, Width, Height - offset);
                }
            }
        }

        internal bool BlockEvents
        {
            get { return blockEvents; }
            set { blockEvents = value; }
        }

        internal bool RectangleFix
        {
            set { rectangleFix = value; }
        }

        protected override void OnKeyDown(KeyEventArgs args)
        {
            base.OnKeyDown(args);
            if (!Focused) return;
            // The key's name, such as "C" for the C key, is matched case-insensitively as a prefix
            // of the tab text.
            var typed = args.KeyData.ToString();
            if (string.IsNullOrEmpty(typed)) return;
            var skip = false;
            // Tabs after the selected one are searched first. The second pass wraps around from
            // the first tab, and it can land on the current tab again.
            foreach (TabPage tabPage in TabPages)
            {
                if (tabPage == SelectedTab) skip = true;
                else if (skip && tabPage.Text.StartsWith(typed, StringComparison.OrdinalIgnoreCase))
                {
                    SelectedTab = tabPage;
                    return;
                }
            }
            foreach (TabPage tabPage in TabPages)
            {
                if (tabPage.Text.StartsWith(typed, StringComparison.OrdinalIgnoreCase))
                {
                    SelectedTab = tabPage;
                    return;
                }
            }
        }

        internal bool HideTabs
        {
            set
            {
                // Styles are refreshed only when the value actually changes.
                if (hideTabs == value) return;
                hideTabs = value;
                UpdateStyles();
            }
        }
    }
}
