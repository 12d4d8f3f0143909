using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.IRC.Scripting.Dialogs
{
    /// <summary>
    /// Override the button to allow us to set the button disabled and to paint it on multiple lines if required
    /// </summary>
    internal sealed class DialogButton : Button
    {
        private string text2 = string.Empty;
        private bool block;
        private bool multi;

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
            set
            {
                text2 = value;
                base.Text = value;
            }
        }

        /// <summary>
        /// Invalidate the control when the parent form is moved
        /// </summary>
        /// <param name="e"></param>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            var f = FindForm();
            if (f != null)
                f.LocationChanged += (a, b) => Invalidate(Bounds);
        }

        /// <summary>
        /// When we are moved, invalidate the control so it gets repainted
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            Invalidate(Bounds);
        }

        /// <summary>
        /// Get/Set the multiline option
        /// </summary>
        internal bool Multiline
        {
            get { return multi; }
            set { multi = value; }
        }

        /// <summary>
        /// Paint the control centered
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // While block is set the Text getter returns empty, so base.OnPaint draws the button
            // face without a label and the text is drawn over it below.
            block = true;
            base.OnPaint(e);
            block = false;

            // A doubled "&&" is kept as a literal ampersand while single mnemonic ampersands are
            // dropped, e.g. "Save && &Exit" becomes "Save & Exit". Tabs become eight spaces and
            // leading whitespace is trimmed.
            string t = Text.Replace("&&", "\uF001").Replace("&", string.Empty).Replace("\uF001", "&").Replace("\t", "        ").TrimStart();
            // Without Multiline, line breaks are removed so everything draws as one line.
            var lines = new string[] { t.Replace("\r", string.Empty).Replace("\n", string.Empty) };
            if (multi)
                lines = t.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            var txts = new List<string>();

            int fs = ZensaLix.Utils.Fonts.FontSize((int)Font.Size, e.Graphics);

            int totalH = 0;
            foreach (string t2 in lines)
            {
                t = t2;
                while (t.Length > 0)
                {
                    int charFitted;
                    Size siz = ZensaLix.Utils.Fonts.MeasureString(IntPtr.Zero, e.Graphics, t, Font.Name, ZensaLix.Utils.Fonts.FontSize((int)Font.Size, e.Graphics), FontStyle.Regular, Bounds.Width, Bounds.Height, out charFitted, true);
                    // With nothing fitted, t would never shrink and the loop would not end.
                    if (charFitted == 0)
                        break; // avoid infinite loop

                    // The sum of all wrapped line heights is used to centre the block vertically.
                    totalH += siz.Height;

                    if (multi)
                    {
                        // Break on word
                        if (charFitted < t.Length)
                        {
                            // Backs up to the last space at or before the fitted length, so the
                            // space stays on the earlier line. With no space past the start, the
                            // line is cut at the fitted length mid-word.
                            var i = t.LastIndexOf(' ', charFitted);
                            if (i > 0)
                                charFitted = i + 1;
                        }
                        txts.Add(t.Substring(0, charFitted));
                        t = t.Substring(charFitted);
                    }
                    else
                    {
                        // In single-line mode the whole text is one line, even if it is wider than
                        // the control.
                        txts.Add(t);
                        t = string.Empty;
                    }
                }
            }

            // Vertical centring, e.g. a 40px high button with two 13px lines starts at y = (40 -
            // 26) / 2 = 7.
            var p = new Point(0, (Bounds.Height - totalH) / 2);

            for (int i = 0; i < txts.Count; i++)
            {
                var ox = txts[i];
                int charFitted;
                Size siz = ZensaLix.Utils.Fonts.MeasureString(IntPtr.Zero, e.Graphics, ox, Font.Name, ZensaLix.Utils.Fonts.FontSize((int)Font.Size, e.Graphics), FontStyle.Regular, Bounds.Width, Bounds.Height, out charFitted, true);
                // Each line is centred on its own measured width.
                p.X = (Bounds.Width - siz.Width) / 2;
                ZensaLix.Utils.Fonts.DrawString(IntPtr.Zero, e.Graphics, ox, Font.Name, fs, FontStyle.Regular, Enabled ? ForeColor : SystemColors.GrayText, Color.Empty, p.X, p.Y, true, true);
                p.Y += siz.Height;
            }

        }
    }
}
