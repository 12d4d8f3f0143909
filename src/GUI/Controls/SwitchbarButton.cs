/*
 * Paints a switchbar button by hand and tracks its text. Painting looks up the window by the
 * button's Name, which supplies tab colors, flash state and the window type. From that state it
 * draws the background, a vertically centred image, then text in tab or flash colors. While the
 * window flashes, a translucent overlay is drawn over the image. When the base control reports
 * zero height, GetPreferredSize measures a temporary button instead.
 */
using System;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Linq;
using System.Windows.Forms;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// Button which appears in the switchbar
    /// </summary>
    internal sealed class SwitchbarButton : ToolStripButton
    {
        public override string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
                // Keeps a private copy of the text for RealText and for the text measurement in
                // OnPaint.
                text = value;
            }
        }
        
        internal string RealText => text;

        private string text = string.Empty;

        private const int extraHeight = 2;

        private const int lessWidth = 2;

        private const TextFormatFlags GdiTextFormatFlags =
            TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis;

        /// <summary>
        /// The size the text and image need, which the switchbar sizes its rows by. Mono answers
        /// the explicit size instead while AutoSize is off (a height of 0 at first).
        /// </summary>
        public override Size GetPreferredSize(Size constrainingSize)
        {
            var size = base.GetPreferredSize(constrainingSize);
            // A positive height means the base measurement is usable. Otherwise a throwaway button
            // with the same text, image, padding and font is measured and then disposed.
            if (size.Height > 0) return size;
            using (var measure = new ToolStripButton(Text, Image) { Padding = Padding, Font = Font })
                return measure.GetPreferredSize(constrainingSize);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var textColor = ForeColor;

            var window = WindowControl.GetFormWindow(Name);

            // Handle tab colors
            if (window != null && TabColors.UseTabColors && !Utils.Strings.Compare(WindowControl.SelectedWindow, window.Name, true))
            {
                // Tab colors apply only to windows that are not selected. Transparent is the seed,
                // and GetTabColor returns the final text and tab colors.
                var tabColor = Color.Transparent;

                TabColors.GetTabColor(textColor, tabColor, window.WindowName,
                    window.Server != null ? window.Server.NetworkFromServer : string.Empty, false, out textColor,
                    out tabColor);

                // BackColor is changed only when GetTabColor returns a real color that differs
                // from the current one.
                if (tabColor != Color.Transparent && tabColor != BackColor) BackColor = tabColor;
            }

            // Draw button border
            var renderer = Owner.Renderer as ToolStripRenderer;
            // Without a ToolStripRenderer the base paints the button, and the text block below is
            // skipped because it needs a renderer.
            if (renderer == null)
                base.OnPaint(e);
            else
                renderer.DrawButtonBackground(new ToolStripItemRenderEventArgs(e.Graphics, this));

            var contentRect = ContentRectangle;
            var imageX = ContentRectangle.X;
            if ((DisplayStyle & ToolStripItemDisplayStyle.Image) == ToolStripItemDisplayStyle.Image && Image != null)
            {
                // The image is centred with a 2-pixel downward offset and drawn square at its
                // height. For example, content height 20 and image height 16 give (20-16)/2+2 = 4.
                var imageY = ((contentRect.Height - Image.Height) / 2) + 2;
                e.Graphics.DrawImage(Image,
                    new Rectangle(imageX + (Pressed ? 0 : 0), imageY, Image.Height, Image.Height));
            }

            // Flashing windows override the text color on each phase, except private windows on
            // the flashing exclude list.
            if (Highlights.FlashText && window != null && window.IsFlashing && (window.WindowType != WindowType.Private || !Options.Options.FlashingExcludeList.Contains(window.WindowName)))
                    textColor = window.FlashOn ? ColorOptions.GetColor(23) : ColorOptions.GetColor(25);
            // Draw button text
            if (renderer != null && (DisplayStyle & ToolStripItemDisplayStyle.Text) == ToolStripItemDisplayStyle.Text)
            {
                // The text starts after the image plus small gaps. For example, X 2 and a 16-pixel
                // image give 2+2+16+3-2 = 21. The text box width is the content width minus this
                // X.
                var textX = contentRect.X + 2 +
                            ((DisplayStyle & ToolStripItemDisplayStyle.Image) == ToolStripItemDisplayStyle.Image &&
                             Image != null
                                ? Image.Height
                                : 0)
                            + 3 - lessWidth;
                var sz = TextRenderer.MeasureText(text, Font);
                // The text is centred vertically the same way as the image, using its measured
                // height.
                var textY = ((contentRect.Height - sz.Height) / 2) + 2;

                renderer.DrawItemText(new ToolStripItemTextRenderEventArgs(e.Graphics,
                    this,
                    Text,
                    new Rectangle(textX, textY, contentRect.Width - textX, contentRect.Height),
                    textColor,
                    Font,
                    GdiTextFormatFlags));
            }

            // Draw flash on / off icons
            if (window != null && window.IsFlashing && window.FlashOn && Switchbar.SwitchbarShowIcons && WindowOptions.FlashIcons && Image != null)
            {
                // The exclude-list check mirrors the one on the text color.
                if (window.WindowType != WindowType.Private || !Options.Options.FlashingExcludeList.Contains(window.WindowName))
                {
                    // The back color at alpha 190 dims the image during the flash-on phase, so the
                    // icon blinks as FlashOn toggles.
                    using (Brush b = new SolidBrush(Color.FromArgb(190, BackColor.R, BackColor.G, BackColor.B)))
                    {
                        // Centres the overlay for a 16-pixel icon, independent of the image's
                        // actual height.
                        var imageY = ((contentRect.Height - 16) / 2) + 2;
                        e.Graphics.FillRectangle(b, imageX + (Pressed ? 1 : 0), imageY, Image.Height, Image.Height);
                    }
                }
            }
        }
    }
}
