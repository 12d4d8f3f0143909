/*
 * Draws a line-number gutter docked to the left of a CustomRichTextBox, and lets the user select
 * whole lines by clicking or dragging in it. Attaching a box through CustomRichTextBox subscribes
 * Remeasure to the box's resize, text, scroll and visibility events. Remeasure sizes the gutter to
 * the widest number and invalidates it, and OnPaint then numbers the rows visible in the box.
 * Setting Font builds the GDI font handle and line height that painting uses. With word wrap on,
 * only the first row of each logical line gets a number.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Controls {
    internal sealed class LineNumbers : Control {
        /// <summary>
        /// The text box whose lines are numbered; while it is null, OnPaint and Remeasure do
        /// nothing.
        /// </summary>
        private CustomRichTextBox customRichTextBox;
        /// <summary>
        /// The pixel height of one row, read from the text metrics of style1 in the Font setter;
        /// OnPaint moves down by this much for each row.
        /// </summary>
        private int lineHeight;
        /// <summary>
        /// The GDI font handle built in the Font setter and selected into the paint DC to draw the
        /// numbers.
        /// </summary>
        private IntPtr style1;
        /// <summary>
        /// True from mouse down until mouse up, so only a drag that began in the gutter extends the
        /// selection.
        /// </summary>
        private bool selecting;
        /// <summary>
        /// The character index at the left end of the row where the click landed; it is the fixed
        /// end of a drag selection.
        /// </summary>
        private int firstIndex;
        /// <summary>
        /// Set once the Font setter has run, so MemoryCleanup only destroys a font after CreateFont
        /// has been called for it here.
        /// </summary>
        private bool fontsCreated;

        public LineNumbers() {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            UpdateStyles();

            ContextMenuStrip = new CustomContextMenu();
            ContextMenuStrip.Opening += TextInputMenu.Popup;
            
            Margin = new Padding(0);
            Padding = new Padding(0);
            TabStop = false;
            BackColor = ColorOptions.GetColor(ColorOptions.LineNumbers.Background);
            ForeColor = ColorOptions.GetColor(ColorOptions.LineNumbers.Text);
            Dock = DockStyle.Left;
        }

        public override Font Font {
            get {
                return base.Font;
            }
            set {
                // MemoryCleanup runs before base.Font changes, so it releases the font under the
                // old name, size and style.
                MemoryCleanup();
                fontsCreated = true;
                base.Font = value;
                using (var graphics = CreateGraphics()) {
                    // Font.Size is cast to int, so a 9.75 pt font is requested as 9; MemoryCleanup
                    // uses the same truncated size when it destroys the font.
                    style1 = Fonts.CreateFont(Font.Name, (int) Font.Size, Font.Style, graphics);

                    var hdc = graphics.GetHdc();
                    NativeMethods.SelectObject(hdc, style1);

                    NativeMethods.GetTextMetrics(hdc, out var tm);
                    // tmHeight is ascent plus descent, so rows are spaced by the full cell height.
                    lineHeight = tm.tmHeight;
                    graphics.ReleaseHdc();
                }

                // The gutter width depends on the font, so it is resized at once.
                Remeasure(this, new EventArgs());
            }
        }

        internal CustomRichTextBox CustomRichTextBox {
            get {
                return customRichTextBox;
            }
            set {
                // The previous box is unhooked first, so it stops triggering Remeasure here and
                // each handler stays subscribed only once.
                if (customRichTextBox != null) {
                    customRichTextBox.Resize -= Remeasure;
                    customRichTextBox.TextChanged -= Remeasure;
                    customRichTextBox.VScroll -= Remeasure;
                    customRichTextBox.VisibleChanged -= Remeasure;
                    VisibleChanged -= Remeasure;
                }
                customRichTextBox = value;
                if (customRichTextBox == null) {
                    return;
                }
                customRichTextBox.Resize += Remeasure;
                customRichTextBox.TextChanged += Remeasure;
                customRichTextBox.VScroll += Remeasure;
                customRichTextBox.VisibleChanged += Remeasure; // this is here for filtering with 'auto hide scrollbar' on
                // The gutter's own visibility also triggers Remeasure, which collapses the width
                // to 0 while the gutter is hidden.
                VisibleChanged += Remeasure;
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);

            if(customRichTextBox == null) {
                return;
            }

            using (var brush = new SolidBrush(ColorOptions.GetColor(ColorOptions.LineNumbers.Border))) {
                using (var pen = new Pen(brush)) {
                    // Draws a one-pixel border down the right edge of the gutter.
                    e.Graphics.DrawLine(pen, ClientSize.Width - 1, 0, ClientSize.Width - 1, ClientSize.Height);
                }
            }

            // Any exception from the text box queries ends painting silently, after the border has
            // already been drawn.
            try {
                var hdc = e.Graphics.GetHdc();
                NativeMethods.SetTextAlign(hdc, 2u);

                var pt = Point.Empty;
                // The character at the top-left corner gives the first visible line. Its Y
                // position can be negative when that line is partly scrolled out, which keeps the
                // numbers level with the text rows.
                int charFrom = customRichTextBox.GetCharIndexFromPosition(pt);
                int lineFrom = customRichTextBox.GetLineFromCharIndex(charFrom);
                var point = customRichTextBox.GetPositionFromCharIndex(charFrom);

                pt = new Point(customRichTextBox.ClientSize.Width, customRichTextBox.ClientSize.Height);
                // The character nearest the bottom-right corner gives the last visible line.
                int charTo = customRichTextBox.GetCharIndexFromPosition(pt);
                int lineTo = customRichTextBox.GetLineFromCharIndex(charTo);

                // A trailing newline leaves an empty last line with no character in it, so
                // GetCharIndexFromPosition can't land there; counting one more line gives that
                // line a number too.
                if(customRichTextBox.Text.EndsWith("\n", StringComparison.Ordinal) || customRichTextBox.Text.EndsWith("\r", StringComparison.Ordinal)) {
                    lineTo++;
                }

                // Splitting on '\r' and '\n' separately gives the logical lines used to map
                // wrapped rows back to line numbers. Without word wrap, rows and lines are the
                // same and the array stays empty.
                string[] lines = customRichTextBox.WordWrap ? customRichTextBox.Text.Split("\r\n".ToCharArray()) : new string[0];

                NativeMethods.SetBkMode(hdc, NativeMethods.TRANSPARENT);
                NativeMethods.SelectObject(hdc, style1);
                NativeMethods.SetTextColor(hdc, (uint)ColorTranslator.ToWin32(ForeColor));

                // The logical line numbered last; it starts at -1 so the first row always gets a
                // number.
                int lastLine = -1;
                for (int i = lineFrom; i <= lineTo; i++) {
                    if (customRichTextBox.WordWrap) {
                        int firstCharInLine = customRichTextBox.GetFirstCharIndexFromLine(i);
                        // Maps the row's first character to its logical line, and a number is
                        // drawn only when that line changes, so the continuation rows of a wrapped
                        // line stay blank.
                        int lineNumber = GetLineNumberFromChar(lines, firstCharInLine);
                        if (lineNumber != lastLine) {
                            NativeMethods.TextOut(hdc, ClientSize.Width - 5, point.Y, (lineNumber + 1).ToString(), (lineNumber + 1).ToString().Length);
                            lastLine = lineNumber;
                        }
                    }
                    else {
                        // Without wrap, row index i is the line index, so it is shown as i + 1.
                        NativeMethods.TextOut(hdc, ClientSize.Width - 5, point.Y, (i + 1).ToString(), (i + 1).ToString().Length);
                    }

                    point.Y += lineHeight;
                    // Stops once the next row would start below the gutter, since lineTo can reach
                    // past the visible area.
                    if (point.Y > Height) {
                        break;
                    }
                }
                e.Graphics.ReleaseHdc();
            }
            catch {
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);

            selecting = true;
            try {
                // The character at the left edge of the clicked row becomes the anchor for this
                // click and any drag that follows.
                firstIndex = customRichTextBox.GetCharIndexFromPosition(new Point(0, e.Y));

                int firstLine = customRichTextBox.GetLineFromCharIndex(firstIndex);

                int lines = customRichTextBox.Lines.Length;
                if (lines > 0) {
                    int nextLineStart = customRichTextBox.GetFirstCharIndexFromLine(firstLine + 1);
                    // GetFirstCharIndexFromLine returns -1 past the last line, so the last line is
                    // selected up to TextLength + 1. For example, clicking the second line of
                    // "ab\ncd" sets anchor 3 and gives a length of 6 - 3 = 3.
                    customRichTextBox.Select(firstIndex, (nextLineStart < 0 ? customRichTextBox.TextLength + 1 : nextLineStart) - firstIndex);
                }
            }
            catch {
            }
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);

            if (customRichTextBox == null || !selecting) {
                return;
            }

            try {
                // Takes the character at the right edge of the row under the pointer, plus one so
                // that character is included.
                int lastIndex = customRichTextBox.GetCharIndexFromPosition(new Point(customRichTextBox.ClientSize.Width, e.Y)) + 1;

                // Min and max let the drag run up or down: anchor 10 with lastIndex 4 selects from
                // 4 with a length of 6.
                customRichTextBox.Select(Math.Min(firstIndex, lastIndex), Math.Max(firstIndex, lastIndex) - Math.Min(firstIndex, lastIndex));
            }
            catch {
            }
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            // Ends the drag, so later mouse moves no longer change the selection.
            selecting = false;
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                MemoryCleanup();
            }
            base.Dispose(disposing);
        }

        private void Remeasure(object sender, EventArgs e) {
            if (customRichTextBox == null) {
                return;
            }
            if (Visible == false) {
                // A hidden gutter is collapsed to zero width instead of keeping its last width.
                ClientSize = new Size(0, ClientSize.Height);
                return;
            }

            using (var g = CreateGraphics()) {
                int lines = customRichTextBox.Lines.Length;
                // Reduces the line count to its number of digits: 1234 lines gives 4.
                lines = lines.ToString().Length;

                // The width is measured on a run of '9's with that many digits, such as "9999" for
                // 4 digits.
                var textSize = Fonts.MeasureString(IntPtr.Zero, g, new string('9', lines), Font.Name, Fonts.FontSize((int) Font.Size, g), Font.Style, ClientSize.Width, ClientSize.Height, out var lineHeight);
                // Adds 7 + 1 pixels to the text width; the numbers are drawn at ClientSize.Width -
                // 5, and the rightmost pixel holds the border.
                ClientSize = new Size(textSize.Width + 7 + 1, ClientSize.Height);
            }
            Invalidate();
        }

        private void MemoryCleanup() {
            if (fontsCreated) {
                // Destroys the font by the current Font's name, truncated size and style, matching
                // the CreateFont call in the Font setter.
                Fonts.DestoryFont(Font.Name, (int) Font.Size, Font.Style);
            }
        }

        /// <summary>
        /// Walks the logical lines, adding each length plus one for its separator, and returns the
        /// first line whose running end passes c. For example, lines {"abc", "de"} give 0 for c =
        /// 0..3 and 1 for c = 4..6.
        /// </summary>
        private static int GetLineNumberFromChar(string[] lines, int c) {
            int i = 0;
            for (int line = 0; line < lines.Length; line++) {
                i += lines[line].Length;
                i++;
                if (i > c) {
                    return line;
                }
            }
            // A c beyond every line falls back to 0.
            return 0;
        }
    }
}
