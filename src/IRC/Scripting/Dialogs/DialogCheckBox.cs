using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.IRC.Scripting.Dialogs
{
    /// <summary>
    /// Override the checkbox to allow us to draw the text ourselves
    /// </summary>
    internal sealed class DialogCheckBox : CheckBox
    {
        /// <summary>
        /// Horizontal room kept for the check glyph when Appearance is Normal.
        /// </summary>
        private const int CheckBoxOffset = 16;

        private bool block;

        /// <summary>
        /// A Control's text can be changed but we need to always paint it blank so we can do multiline drawing 
        /// </summary>
        public override string Text
        {
            get
            {
                if (block)
                    return string.Empty;
                return base.Text;
            }
            set { base.Text = value; }
        }

        /// <summary>
        /// Override the OwnerDraw since you can't do CheckBoxes as Flat & Multiline
        /// We always draw based on the Appearence selected, if its a pushbutton draw a button otherwise draw a checkbox
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The blank Text during base.OnPaint lets the box or button be drawn without its own
            // label.
            block = true;
            base.OnPaint(e);
            block = false;

            // Button appearance has no glyph, so the text gets the full width.
            int xoffset = Appearance == Appearance.Normal ? CheckBoxOffset : 0;

            // Calc the size of the text so we can position it nicely
            int charFitted;
            int fs = ZensaLix.Utils.Fonts.FontSize((int)Font.Size, e.Graphics);
            Size siz = ZensaLix.Utils.Fonts.MeasureString(IntPtr.Zero, e.Graphics, Text.Replace("&", string.Empty), Font.Name, ZensaLix.Utils.Fonts.FontSize((int)Font.Size, e.Graphics), FontStyle.Regular, ClientRectangle.Width - xoffset, ClientRectangle.Height, out charFitted, true);
            // Normal appearance places text just after the glyph; button appearance centres it
            // horizontally. Both centre vertically, e.g. a height of 24 and text of 15 give an
            // offset of (24 - 15 - 1) / 2 = 4.
            var point = new Point(Appearance == Appearance.Normal ? ClientRectangle.X + CheckBoxOffset : ClientRectangle.X + ((ClientRectangle.Width - siz.Width - 1) / 2), ClientRectangle.Y + ((ClientRectangle.Height - siz.Height - 1) / 2));

            var t = Text.Replace("&&", "\uF001").Replace("&", string.Empty).Replace("\uF001", "&");
            ZensaLix.Utils.Fonts.DrawString(IntPtr.Zero, e.Graphics, t, Font.Name, fs, FontStyle.Regular, Enabled ? ForeColor : SystemColors.GrayText, Color.Empty, point.X, point.Y, true, true);

            // The focus marker goes round the text for a checkbox and 4px inside the edges for a
            // button.
            if (Focused)
            {
                // Alternating of checked state isn't done through paint so we just draw a focus marker if its focused
                if (Appearance == Appearance.Normal)
                    ControlPaint.DrawFocusRectangle(e.Graphics, new Rectangle(CheckBoxOffset, point.Y, siz.Width, siz.Height));
                else
                    ControlPaint.DrawFocusRectangle(e.Graphics, new Rectangle(4, 4, e.ClipRectangle.Width - 8, e.ClipRectangle.Height - 8));
            }
        }
    }
}
