/*
 * A NumericUpDown that keeps its height when the form scales and draws a one-pixel border in dark
 * mode. When unfocused and placed on the options form, it sends mouse wheel messages to that
 * form's Panel2. An optional suffix changes the text handling: UpdateEditText shows "value
 * suffix", and ValidateEditText reads the first space-separated token back, clamps it to
 * Minimum..Maximum and stores it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls
{
    internal sealed class CustomNumeric : NumericUpDown
    {
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // Only a request for Height alone is skipped; requests that combine Height with other
            // bounds are still scaled.
            if (specified == BoundsSpecified.Height)
                return;
            base.ScaleControl(factor, specified);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (BorderStyle != BorderStyle.None && ThemeColors.DarkModeEnabled)
                using (var pen = new Pen(ThemeColors.ControlLightLight, 1))
                    e.Graphics.DrawRectangle(pen, ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Width - 1,
                        ClientRectangle.Height - 1);
        }

        protected override void WndProc(ref Message m)
        {
            // Forward mouse wheel messages to options window when numericupdown windows are focused
            if (m.Msg == WindowsMessages.WM_MOUSEWHEEL && !Focused && ZensaLix.Options.Options.MainForm.OptionsForm != null && FindForm() == ZensaLix.Options.Options.MainForm.OptionsForm)
            {
                // The message goes to the options panel instead of base.WndProc, so the wheel does
                // not change this control's value.
                NativeMethods.SendMessage(ZensaLix.Options.Options.MainForm.OptionsForm.Panel2.Handle, m.Msg, m.WParam, m.LParam);
            }
            else
                base.WndProc(ref m);
        }

        public new decimal Value
        {
            get { return base.Value; }
            // An out-of-range assignment throws inside NumericUpDown; the empty catch leaves the
            // previous value in place.
            set { try { base.Value = value; } catch { } }
        }

        private string suffix = string.Empty;
        /// <summary>
        /// Write-only; assigning refreshes the displayed text at once, and an empty or null suffix
        /// restores the standard formatting.
        /// </summary>
        internal string Suffix { set { suffix = value; UpdateEditText(); } }


        protected override void UpdateEditText()
        {
            if (string.IsNullOrEmpty(suffix))
            {
                base.UpdateEditText();
                return;
            }

            // For example, Value 5 with suffix "px" shows "5 px".
            Text = Value + " " + suffix;
        }

        protected override void ValidateEditText()
        {
            if (string.IsNullOrEmpty(suffix))
            {
                base.ValidateEditText();
                return;
            }

            try
            {
                // For example, "12 px" yields "12"; with Maximum 100, "250 px" is clamped to 100.
                // Text that Convert.ToDecimal cannot parse throws, is caught, and leaves Value
                // unchanged.
                var parts = Text.Split(new[] { ' ' });
                if (parts.Length > 0)
                {
                    var value = parts[0];
                    if (!string.IsNullOrEmpty(value))
                    {
                        var newValue = Convert.ToDecimal(value);
                        newValue = Math.Max(newValue, Minimum);
                        newValue = Math.Min(newValue, Maximum);
                        Value = newValue;
                    }
                }
            }
            catch
            {
                // ignored
            }
            // The user-edit flag is cleared whether or not parsing succeeded.
            UserEdit = false;
        }
    }
}
