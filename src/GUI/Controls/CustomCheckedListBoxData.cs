/*
 * Checked list box that, when DrawData is on, paints each item itself. It draws a checkbox glyph,
 * then the row's second column as text in the color held by its third column, or in the theme
 * highlight text color when the item is selected. Items must then be DataRowViews. With DrawData
 * off it behaves as a plain CheckedListBox.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// Custom checked list box class that draws rows from DataRowViews.
    /// </summary>
    internal sealed class CustomCheckedListBoxData : CheckedListBox
    {
        private bool drawData;

        internal bool DrawData
        {
            get => drawData;
            set => drawData = value;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (!drawData)
            {
                base.OnDrawItem(e);
                return;
            }

            if (e.Index < 0 || e.Index > Items.Count)
            {
                return;
            }

            // Any drawing failure, such as a third column that is not a Color, is swallowed and
            // leaves that item unpainted.
            try
            {
                var checkBoxSize = CheckBoxRenderer.GetGlyphSize(e.Graphics, CheckBoxState.MixedNormal);
                // The glyph is inset by the same amount from the left and the top; e.g. a 17-pixel
                // row with a 13-pixel glyph gives y = 2 and places the glyph at (2, top + 2).
                var y = (e.Bounds.Height - checkBoxSize.Width) / 2;
                e.DrawBackground();

                var itemChecked = GetItemChecked(e.Index);
                // A selected item is recognized by its background matching the theme highlight
                // color.
                var selected = e.BackColor == ThemeColors.Highlight;
                CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(y, e.Bounds.Top + y), itemChecked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal);

                var fontSize = Fonts.FontSize((int)Font.Size, e.Graphics);
                Fonts.DrawString(IntPtr.Zero, e.Graphics, ((DataRowView)Items[e.Index]).Row.ItemArray[1].ToString(), Font.Name, fontSize, FontStyle.Regular,
                    selected ? ThemeColors.HighlightText : (Color)((DataRowView)Items[e.Index]).Row.ItemArray[2], Color.Empty, checkBoxSize.Width + 3, e.Bounds.Top);
            }
            catch { }
        }

        protected override void WndProc(ref Message m)
        {
            if (!drawData)
            {
                base.WndProc(ref m);
                return;
            }

            // Background erasing is skipped only while DrawData is on; each item then fills its
            // own background through DrawBackground.
            if (m.Msg != WindowsMessages.WM_ERASEBKGND) // Don't erase background
            {
                base.WndProc(ref m);
            }
        }
    }
}
