/*
 * Builds a flat, borderless button showing only the system question-mark icon, scaled from its
 * 32-pixel bitmap to 23 pixels per 96 DPI of the screen's vertical DPI, with a hand cursor and the
 * localized help text as its accessible name.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Controls
{
    internal sealed class HelpButton : System.Windows.Forms.Button
    {
        internal HelpButton()
        {
            float dpiY;
            using (Graphics graphics = CreateGraphics())
            {
                dpiY = graphics.DpiY;
            }
            // At 144 DPI the factor is 1.5, so the icon is 34×34 (23 × 1.5 = 34.5, truncated by
            // the int cast).
            dpiY /= 96f;
            var iconSize = new Size((int)(23f*dpiY), (int)(23f * dpiY));
            Image resizedIcon = Drawing.ResizeIcon(new Icon(SystemIcons.Question, 32, 32).ToBitmap(), iconSize.Width, iconSize.Height, 32, 32, InterpolationMode.Default);
            Image = resizedIcon;
            FlatStyle = FlatStyle.Flat;
            Padding = new Padding(0, 0, 0, 2);
            Margin = new Padding(0);
            // Transparent press and hover colours keep the flat button's background unchanged
            // under the mouse.
            FlatAppearance.MouseDownBackColor = Color.Transparent;
            FlatAppearance.MouseOverBackColor = Color.Transparent;
            FlatAppearance.CheckedBackColor = Color.Transparent;
            FlatAppearance.BorderSize = 0;
            Cursor = Cursors.Hand;
            UseVisualStyleBackColor = true;
            Text = string.Empty;
            AccessibleName = Language.Help;
        }
    }
}
