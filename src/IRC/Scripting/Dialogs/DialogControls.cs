/*
 * Custom WinForms controls used to build script dialogs. DialogLink, DialogText and
 * DialogRadioButton paint their own text through Utils.Fonts. They turn "&&" into "&", drop single
 * '&' characters, and place the text left, right or centered in the client area. DialogListBox
 * forwards clicks and double clicks to DialogItems, and DialogPictureBox borders, shrinks and
 * caches its image. DialogTabItem, DialogMenuItem and CustomToolStripButton only hold extra
 * properties.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.IRC.Scripting.Dialogs
{
    /// <summary>
    /// Hyperlink-style label. Its text is drawn underlined, blue when enabled and gray when
    /// disabled, and the cursor becomes a hand only while it is over the drawn text.
    /// </summary>
    internal class DialogLink : Control
    {
        internal enum AlignStyle
        {
            Left,
            Right,
            Center
        }

        private AlignStyle align;

        /// <summary>
        /// The same alignment in both OnPaint and OnMouseMove.
        /// </summary>
        internal AlignStyle Align { set { align = value; } }

        internal new string Text
        {
            get { return base.Text; }
            set { base.Text = value.Replace("&&", "\uF001").Replace("&", String.Empty).Replace("\uF001", "&"); }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // Always call the base temple functions so events are raised
            base.OnMouseLeave(e);
            // Resets the cursor, since no further OnMouseMove arrives to do it once the pointer
            // has left.
            Cursor = Cursors.Arrow;

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Always call the base temple functions so events are raised
            base.OnMouseMove(e);

            using (Graphics graphics = CreateGraphics())
            {
                // Uses the integer part of the font size, the same conversion OnPaint uses, so the
                // hit area matches the painted text.
                float fontsize = Utils.Fonts.FontSize((Int32)Font.Size, graphics);

                // Setup the fonts
                IntPtr hdc = graphics.GetHdc();
                // Measures with the same underlined style and trimmed text that OnPaint draws, so
                // the computed bounds match the painted link.
                FontStyle fs = Font.Style | FontStyle.Underline;
                string text = Text;
                Point location = Point.Empty;
                int charFit;
                Size txtsize = Utils.Fonts.MeasureString(hdc, graphics, text.TrimStart(), Font.Name, fontsize, fs,ClientSize.Width, ClientSize.Height, out charFit, true);
                // Left alignment keeps X at 0. Right and Center shift it: a client width of 200
                // and a text width of 80 give X 120 or 60.
                var linkBounds = new Rectangle { X = location.X, Y = location.Y, Width = txtsize.Width, Height = txtsize.Height };
                switch (align)
                {
                    case AlignStyle.Right:
                        linkBounds.X = ClientSize.Width - txtsize.Width;
                        break;
                    case AlignStyle.Center:
                        linkBounds.X = (ClientSize.Width - txtsize.Width) / 2;
                        break;
                }
                // Releases the device context from GetHdc before the Graphics is disposed at the
                // end of the using block.
                graphics.ReleaseHdc();

                // The edges count as inside, so the pointer on the last pixel column still shows
                // the hand.
                if (e.X >= linkBounds.X && e.X <= linkBounds.Right &&
                    e.Y >= linkBounds.Y && e.Y <= linkBounds.Bottom)
                {
                    if (Cursor != Cursors.Hand)
                        Cursor = Cursors.Hand;
                }
                else
                {
                    if (Cursor != Cursors.Arrow)
                        Cursor = Cursors.Arrow;
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Measures exactly as OnMouseMove does, so the x used by each alignment case below
            // agrees with the hit test.
            float fontsize = Utils.Fonts.FontSize((Int32)Font.Size, e.Graphics);

            // Setup the fonts
            IntPtr hdc = e.Graphics.GetHdc();
            FontStyle fs = Font.Style | FontStyle.Underline;
            string text = Text;
            Point location = Point.Empty;
            int charFit;
            Size txtsize = Utils.Fonts.MeasureString(hdc, e.Graphics, text.TrimStart(), Font.Name, fontsize, fs, 
                ClientSize.Width, ClientSize.Height, out charFit, true);
           
            switch (align)
            {
                case AlignStyle.Left:
                    Utils.Fonts.DrawString(hdc, e.Graphics, text.TrimStart(), Font.Name, fontsize, fs, 
                        Enabled ? Color.Blue : SystemColors.GrayText,
                        Color.Empty, location.X, location.Y, true, true);
                    break;
                case AlignStyle.Right:
                    Utils.Fonts.DrawString(hdc, e.Graphics, text.TrimStart(), Font.Name, fontsize, fs, 
                        Enabled ? Color.Blue : SystemColors.GrayText, 
                        Color.Empty, ClientSize.Width - txtsize.Width, location.Y, true, true);
                    break;
                case AlignStyle.Center:
                    Utils.Fonts.DrawString(hdc, e.Graphics, text.TrimStart(), Font.Name, fontsize, fs, 
                        Enabled ? Color.Blue : SystemColors.GrayText,
                        Color.Empty, (ClientSize.Width - txtsize.Width) / 2, location.Y, true, true);
                    break;
            }
            // Pairs with the GetHdc call at the start of OnPaint.
            e.Graphics.ReleaseHdc();
        }
    }

    /// <summary>
    /// ListBox that reports user selection and double clicks to DialogItems as control click and
    /// double-click events.
    /// </summary>
    internal class DialogListBox : ListBox
    {
        private bool ignoreSelection;
        private bool autohs;

        internal DialogListBox()
            : base()
        {
        }

        internal bool AutoHs
        {
            get { return autohs;  }
            set { autohs = value; }
        }

        /// <summary>
        /// While true, selection changes still raise the base event but skip the
        /// DialogItems.ControlClick notification.
        /// </summary>
        internal bool IgnoreSelection { set { ignoreSelection = value; } } 

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // The base handlers run first, then DialogItems is notified with empty event args.
            DialogItems.ControlDoubleClick(this, EventArgs.Empty);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (ignoreSelection) return;
            DialogItems.ControlClick(this, EventArgs.Empty); 
        }
    }

    /// <summary>
    /// Draws its image at the control's top-left corner, optionally inside a 2-pixel gray border,
    /// shrinking it to fit the client area. IsIcon images are drawn as given. The prepared result
    /// is cached until Image is set again.
    /// </summary>
    internal class DialogPictureBox : Control
    {
        internal enum AlignStyle
        {
            Left,
            Right,
            Center
        }


        private Image image, cacheImage;
        internal bool IsIcon;
        internal AlignStyle Align;
        internal bool Border;

        internal Image Image
        {
            get { return image; }
            set
            {
                image = value;
                // Dropping the cache makes the next OnPaint rebuild the prepared bitmap, and
                // Invalidate schedules that paint.
                cacheImage = null;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            var paintImage = cacheImage == null ? image : cacheImage;

            // Preparation runs only on the first paint after an image change. The cache is not
            // reset on resize, so it keeps the client size seen at that paint.
            if (cacheImage == null && !IsIcon)
            {
                // Draw The border
                Image img;
                if (Border && paintImage != null)
                {
                    // Add extra width / height for the border
                    img = new Bitmap(paintImage.Width + 4, paintImage.Height + 4);

                    using (Graphics g = Graphics.FromImage(img))
                    using (Pen p = new Pen(Color.FromArgb(160, 160, 160), 2))
                    {
                        // Draw the border
                        g.DrawRectangle(p, 0, 0, img.Width, img.Height);

                        // Draw the image centered
                        g.DrawImage(paintImage, new Rectangle(2, 2, paintImage.Width, paintImage.Height));
                    }
                    paintImage = img;
                }
                // Check if we need to center the picture
                if (paintImage != null && (paintImage.Width > ClientSize.Width || paintImage.Height > ClientSize.Height))
                {
                    Rectangle rectangle = Rectangle.Empty;
                    Size imageSize = paintImage.Size;
                    img = new Bitmap(ClientSize.Width, ClientSize.Height);
                    using (Graphics graphics = Graphics.FromImage(img))
                    {
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;

                        // scale the image
                        var scaleFactor = Math.Min(graphics.VisibleClipBounds.Width / (float)(imageSize.Width),
                                                   graphics.VisibleClipBounds.Height / (float)(imageSize.Height));
                        rectangle.Width = (int)(imageSize.Width * scaleFactor);
                        rectangle.Height = (int)(imageSize.Height * scaleFactor);

                        // center the alignment
                        rectangle.X = ((int)graphics.VisibleClipBounds.Width - rectangle.Width) / 2;
                        rectangle.Y = ((int)graphics.VisibleClipBounds.Height - rectangle.Height) / 2;

                        // intersect the bounds
                        rectangle.Intersect(Rectangle.Round(graphics.VisibleClipBounds));
                        graphics.DrawImage(paintImage, rectangle); 
                    }
                    paintImage = img;
                }
            }

            // With no image, nothing is drawn and nothing is cached.
            if (paintImage == null)
                return;

            // Cache the image
            if (cacheImage == null)
            {
                // For IsIcon images, or small ones without a border, the cache is the assigned
                // Image object itself.
                cacheImage = paintImage;
            }
           
            e.Graphics.DrawImage(paintImage, 0, 0);
        }
    }

    /// <summary>
    /// Radio button that paints its caption itself. Base painting draws only the check circle, with
    /// the text hidden, and the caption is then drawn 16 pixels to the right.
    /// </summary>
    internal sealed class DialogRadioButton : RadioButton
    {
        private bool block;

        public override String Text
        {
            get
            {
                // While block is set, Text returns empty, so base.OnPaint draws no caption.
                return (!block ? base.Text : String.Empty);
            }
            set
            {
                base.Text = value;
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            // Do not handle onenter events as it will look wrong when forcing the checked state
            // It will result in it toggling back and forwards in a loop
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Button-style radio buttons are left entirely to base painting.
            if (Appearance == Appearance.Button)
            {
                base.OnPaint(e);
                return;
            }

            block = true;
            base.OnPaint(e);
            block = false;

            int charFit;
            float fontsize = Utils.Fonts.FontSize((Int32)Font.Size, e.Graphics);
            // The width is reduced by 16 to leave room for the glyph column, and every '&' is
            // removed before measuring.
            Size txtsize = Utils.Fonts.MeasureString(IntPtr.Zero, e.Graphics, Text.Replace("&", String.Empty), Font.Name, Utils.Fonts.FontSize((Int32)Font.Size, e.Graphics), FontStyle.Regular, e.ClipRectangle.Width - 16, e.ClipRectangle.Height, out charFit, true);
            
            // Same ampersand handling as DialogLink: "&&" becomes "&" and single '&' characters
            // are dropped.
            String text = Text.Replace("&&", "\uF001").Replace("&", String.Empty).Replace("\uF001", "&");

            // Centers the caption vertically: a clip height of 20 and a text height of 13 give Y =
            // (20 - 13 - 1) / 2 = 3 below the clip top.
            Point location = new Point((int)e.Graphics.ClipBounds.X + 16, e.ClipRectangle.Y + (e.ClipRectangle.Height - txtsize.Height - 1) / 2);
            Utils.Fonts.DrawString(IntPtr.Zero, e.Graphics, text, Font.Name, fontsize, FontStyle.Regular, 
                Enabled ? ForeColor : SystemColors.GrayText, 
                Color.Empty, location.X, location.Y, true, true);

            // The focus rectangle starts at x 16, spans the measured text width and covers the
            // full clip height.
            if (Focused)
                ControlPaint.DrawFocusRectangle(e.Graphics, new Rectangle(16, 0, txtsize.Width, e.ClipRectangle.Height));
        }
    }

    // Needed because we store dialog tabs on textcontrol
    internal class DialogTabItem  
    {
        private String name;
        internal String Name
        {
            get { return name;  }
            set { name = value; }
        }

        private String tab;
        internal String Tab
        {
            get { return tab;  }
            set { tab = value; }
        }

        /// <summary>
        /// Items are visible unless Visible is set to false.
        /// </summary>
        private bool visible = true;
        internal bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }
    }

    /// <summary>
    /// MenuItem that carries its owning dialog form and flags marking it as a submenu, cancel or OK
    /// item; this class only stores them.
    /// </summary>
    internal sealed class DialogMenuItem : MenuItem
    {
        private DialogForm dialogForm;
        private bool isSubmenu;
        private bool isCancel;
        private bool isOk;
        internal DialogForm DialogForm
        {
            get { return dialogForm; }
            set { dialogForm = value; }
        }
        internal bool IsSubmenu
        {
            get { return isSubmenu; }
            set { isSubmenu = value; }
        }
        internal bool IsCancel
        {
            get { return isCancel; }
            set { isCancel = value; }
        }
        internal bool IsOk
        {
            get { return isOk; }
            set { isOk = value; }
        }
    }
    /// <summary>
    /// ToolStripButton that stores file name, command, menu and icon file strings alongside the
    /// button.
    /// </summary>
    internal sealed class CustomToolStripButton : ToolStripButton
    {
        private String fileName;
        private String command;
        private String menu;
        private String iconFile;

        internal String IconFile
        {
            get { return iconFile; }
            set { iconFile = value; }
        }   
        internal String Menu
        {
            get { return menu; }
            set { menu = value; }
        }
        internal String FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        internal String Command
        {
            get { return command; }
            set { command = value; }
        }
    }

    /// <summary>
    /// Label-like control that draws multi-line text with word wrapping and aligns each row left,
    /// right or center.
    /// </summary>
    internal sealed class DialogText : Control
    {
        internal enum AlignStyle
        {
            Left,
            Right,
            Center
        }

        private AlignStyle align;
        private bool nowrap;
        /// <summary>
        /// Copy of Enabled; the setter keeps it equal to base.Enabled. The Left case reads Enabled,
        /// while Right and Center read this field.
        /// </summary>
        private bool enabled = true;

        internal new bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                enabled = value;
            }
        }

        internal AlignStyle Align { set { align = value; } }

        internal new String Text
        {
            get { return base.Text; }
            set { base.Text = value.Replace("&&", "\uF001").Replace("&", String.Empty).Replace("\uF001", "&"); }
        }

        /// <summary>
        /// When set, each source line draws only the part that fits on one row, and the rest of
        /// that line is not drawn.
        /// </summary>
        internal bool NoWrap { set { nowrap = value; } }

        protected override void OnPaint(PaintEventArgs e)
        {
            float fontsize = Utils.Fonts.FontSize((Int32)Font.Size, e.Graphics);
            // Setup the fonts
            IntPtr hdc = e.Graphics.GetHdc();
            // Only leading whitespace of the whole text is trimmed, and tabs become eight spaces.
            // Each CRLF, CR or LF starts a new line. An empty line runs no inner loop, so it adds
            // no height.
            string[] text = Text.TrimStart().Replace("\t", "        ").Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            Point location = Point.Empty;

            for (int i = 0; i < text.Length; i++)
            {
                var currentText = text[i];
                location.X = 0;
                while (currentText.Length > 0)
                {
                    int charFit;
                    // charFit is how many characters fit within the client width plus one. Zero
                    // ends this line and leaves its remainder undrawn.
                    Utils.Fonts.MeasureString(hdc, e.Graphics, currentText, Font.Name, fontsize, FontStyle.Regular, ClientSize.Width + 1, ClientSize.Height, out charFit, true);
                    if (charFit == 0)
                        break;

                    // This bit of code removes the half shown letter off the right.
                    if (!nowrap && charFit < currentText.Length && charFit > 1)
                    {
                        int originalCharFit = charFit;
                        while (charFit > 0 && currentText[charFit - 1] != ' ')
                        {
                            charFit--;
                        }
                        // if the "last word" is too big then just leave it as is
                        if (charFit <= 0)
                            charFit = originalCharFit;
                    }

                    int lineFit;
                    // Measures the chosen chunk to get its width, used for alignment, and its
                    // height, used to advance to the next row.
                    Size txtsize =
                        Utils.Fonts.MeasureString(hdc, e.Graphics, currentText.Substring(0, charFit),
                                            Font.Name, fontsize, FontStyle.Regular,
                                            ClientSize.Width, ClientSize.Height, out lineFit, true);

                    switch (align)
                    {
                        case AlignStyle.Left:
                            Utils.Fonts.DrawString(hdc, e.Graphics, currentText.Substring(0, charFit),
                                                    Font.Name, fontsize, FontStyle.Regular,
                                                    Enabled ? ForeColor : SystemColors.GrayText, Color.Empty,
                                                    location.X, location.Y, true, true);
                            break;
                        case AlignStyle.Right:
                            Utils.Fonts.DrawString(hdc, e.Graphics, currentText.Substring(0, charFit),
                                                    Font.Name, fontsize, FontStyle.Regular,
                                                    enabled ? ForeColor : SystemColors.GrayText, Color.Empty,
                                                    ClientSize.Width - txtsize.Width, location.Y, true, true);
                            break;
                        case AlignStyle.Center:
                            Utils.Fonts.DrawString(hdc, e.Graphics, currentText.Substring(0, charFit),
                                                    Font.Name, fontsize, FontStyle.Regular,
                                                    enabled ? ForeColor : SystemColors.GrayText, Color.Empty,
                                                    (ClientSize.Width - txtsize.Width) / 2, location.Y, true, true);
                            break;
                    }
                    // Each drawn row moves the next one down by its own measured height.
                    location.Y += txtsize.Height;
                    currentText = currentText.Substring(charFit, currentText.Length - charFit);
                    if (nowrap) break;
                }
            }
            e.Graphics.ReleaseHdc();
        }
    }
}
