/*
 * A menu item that draws the active MDI child window's icon centered at a scaled size, but only
 * when the item has an Image and the active child is a FormWindow with an icon.
 */
using System.Windows.Forms;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls
{
    internal sealed class MdiIconItem : CustomMenuItem
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var form = Options.Options.MainForm.ActiveMdiChild as FormWindow;
            if (form == null || form.Icon == null) return;
            if (Image != null)
            {
                int size = Icons.ScaleIconSize(ZensaLix.Options.Options.MainForm);
                // For example, a 24-by-20 item with size 16 draws at (4, 2).
                e.Graphics.DrawIcon(form.Icon, new System.Drawing.Rectangle((Width - size) / 2, (Height - size) / 2, size, size));
            }
        }
    }
}
