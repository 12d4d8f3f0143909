/*
 * After the standard paint, a disabled button in dark mode has its text drawn again, centered with
 * an end ellipsis, in the theme highlight color on its back color.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// Custom Button class
    /// </summary>
    internal sealed class CustomButton : Button
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (Options.ThemeColors.DarkModeEnabled && !Enabled)
            {
                TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Options.ThemeColors.Highlight, BackColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter
                | TextFormatFlags.EndEllipsis);
            }
        }
    }
}
