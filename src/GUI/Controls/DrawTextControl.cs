/*
 * Draws single lines of styled text into an off-screen buffer and measures text, using GDI font
 * handles for eight bold/italic/underline combinations. CreateFont parses a font description,
 * frees the previous handles through MemoryCleanup, builds the eight handles against the buffer's
 * Graphics, and reads line height and average character width from the Regular one. DrawText and
 * MeasureString select the handle for a style into the buffer's device context, using Uniscribe
 * when UseMissingGlyphs is set and plain GDI calls otherwise. On OS major versions 4 and below,
 * DrawText uses TextRenderer instead. The handles stay zero until CreateFont runs.
 */
using ZensaLix.Utils;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    internal class DrawTextControl : UserControl
    {
        private readonly StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
        /// <summary>
        /// Off-screen buffer that CreateFont, DrawText and MeasureString all work through; callers
        /// can replace it via the BufferedGraphics property, and it is disposed with the control.
        /// </summary>
        private BufferedGraphics bufferedGraphics;
        private readonly BufferedGraphicsContext bufferedGraphicsContext;
        private string fontName = string.Empty;
        private int fontSize;
        private FontStyle fontStyle;
        /// <summary>
        /// Font handles for the eight style combinations, created together in CreateFont and
        /// released through MemoryCleanup; GetFontHandle maps a FontStyle to one of them, with
        /// style1 being Regular.
        /// </summary>
        private IntPtr style1;
        private IntPtr style2;
        private IntPtr style3;
        private IntPtr style4;
        private IntPtr style5;
        private IntPtr style6;
        private IntPtr style7;
        private IntPtr style8;
        /// <summary>
        /// Pixel values read from the Regular font's text metrics by CreateFont; until then
        /// lineHeight is 0 and averageCharwidth is 11.
        /// </summary>
        private int lineHeight;
        private int averageCharwidth = 11;
        /// <summary>
        /// When set, drawing and measuring go through Uniscribe with font fallback instead of
        /// ExtTextOut, DrawText and GetTextExtentExPointW.
        /// </summary>
        private bool useMissingGlyphs;

        internal bool UseMissingGlyphs
        {
            get { return useMissingGlyphs; }
            set { useMissingGlyphs = value; }
        }

        internal FontStyle FontStyle
        {
            get { return fontStyle; }
        }

        internal string FontName
        {
            get { return fontName; }
        }

        internal int FontSize
        {
            get { return fontSize; }
        }

        internal int LineHeight
        {
            get { return lineHeight; }
            set { lineHeight = value; }
        }

        internal int AverageCharwidth
        {
            get { return averageCharwidth; }
            set { averageCharwidth = value; }
        }

        internal BufferedGraphics BufferedGraphics
        {
            get { return bufferedGraphics; }
            set { bufferedGraphics = value; }
        }

        internal BufferedGraphicsContext BufferedGraphicsContext
        {
            get { return bufferedGraphicsContext; }
        }

        internal DrawTextControl()
        {
            stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            stringFormat.FormatFlags |= StringFormatFlags.NoWrap;
            bufferedGraphicsContext = new BufferedGraphicsContext();
            bufferedGraphicsContext.MaximumBuffer = new Size(10, 10);
            // The client area may still be empty while the control is being constructed, so each
            // side of the first buffer is raised to at least 1 pixel; a 0×0 client area gives a
            // 1×1 buffer.
            using (Graphics g = CreateGraphics())
            {
                Rectangle bufferedGraphicsRectangle = new Rectangle(ClientRectangle.Location, new Size(ClientRectangle.Width < 1 ? 1 : ClientRectangle.Width, ClientRectangle.Height < 1 ? 1 : ClientRectangle.Height));
                bufferedGraphics = bufferedGraphicsContext.Allocate(g, bufferedGraphicsRectangle);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Exceptions from disposing the buffer and its context are swallowed, so the font
            // handles are still released and the base class still disposes.
            if (disposing)
            {
                try
                {
                    if (bufferedGraphics != null)
                    {
                        bufferedGraphics.Dispose();
                    }
                    if (bufferedGraphicsContext != null)
                    {
                        bufferedGraphicsContext.Dispose();
                    }
                }
                catch (Exception)
                {
                }
            }
            // Runs whether or not disposing is true, so the font handles are released on the
            // finalizer path as well.
            MemoryCleanup();
            base.Dispose(disposing);
        }

        internal IntPtr GetFontHandle(FontStyle fontStyle)
        {
            IntPtr fontHandle;
            switch (fontStyle)
            {
                case FontStyle.Regular:
                    fontHandle = style1;
                    break;
                case FontStyle.Bold:
                    fontHandle = style2;
                    break;
                case FontStyle.Italic:
                    fontHandle = style3;
                    break;
                case FontStyle.Underline:
                    fontHandle = style4;
                    break;
                case FontStyle.Bold | FontStyle.Italic | FontStyle.Underline:
                    fontHandle = style5;
                    break;
                case FontStyle.Bold | FontStyle.Italic:
                    fontHandle = style6;
                    break;
                case FontStyle.Bold | FontStyle.Underline:
                    fontHandle = style7;
                    break;
                case FontStyle.Italic | FontStyle.Underline:
                    fontHandle = style8;
                    break;
                // Any style outside the eight handled combinations, such as Bold | Strikeout,
                // falls through to the Regular handle.
                default:
                    fontHandle = style1;
                    break;
            }
            return fontHandle;
        }

        internal void CreateFont(string font)
        {
            var fontItem = Fonts.ParseFont(font);
            // Cleanup has to run while fontName and fontSize still hold the old values, because
            // the handles are released by name, size and style.
            MemoryCleanup();
            fontName = fontItem.Name;
            fontSize = fontItem.Size;
            fontStyle = fontItem.FontStyle;
            // Each handle is created against the buffer's Graphics, so the buffer must exist
            // before CreateFont is called.
            style1 = Fonts.CreateFont(fontName, fontSize, FontStyle.Regular, bufferedGraphics.Graphics);
            style2 = Fonts.CreateFont(fontName, fontSize, FontStyle.Bold, bufferedGraphics.Graphics);
            style3 = Fonts.CreateFont(fontName, fontSize, FontStyle.Italic, bufferedGraphics.Graphics);
            style4 = Fonts.CreateFont(fontName, fontSize, FontStyle.Underline, bufferedGraphics.Graphics);
            style5 = Fonts.CreateFont(fontName, fontSize, FontStyle.Bold | FontStyle.Italic | FontStyle.Underline, bufferedGraphics.Graphics);
            style6 = Fonts.CreateFont(fontName, fontSize, FontStyle.Bold | FontStyle.Italic, bufferedGraphics.Graphics);
            style7 = Fonts.CreateFont(fontName, fontSize, FontStyle.Bold | FontStyle.Underline, bufferedGraphics.Graphics);
            style8 = Fonts.CreateFont(fontName, fontSize, FontStyle.Italic | FontStyle.Underline, bufferedGraphics.Graphics);
            
            // The Regular font is selected into the buffer's device context so that GetTextMetrics
            // reports its height and average width. The context is released afterwards so the
            // Graphics can be used again.
            IntPtr hdc = bufferedGraphics.Graphics.GetHdc();
            NativeMethods.SelectObject(hdc, style1);
            NativeMethods.Textmetric metrics;
            NativeMethods.GetTextMetrics(hdc, out metrics);
            lineHeight = metrics.tmHeight;
            averageCharwidth = metrics.tmAveCharWidth;
            bufferedGraphics.Graphics.ReleaseHdc();
        }

        internal void DrawText(string text, int endwidth, int width, int height, FontStyle fontStyle, Color backColor, Color frontColor)
        {
            // Passes drawText as false, so the GDI path uses ExtTextOut and the TextRenderer path
            // requests no end ellipsis.
            DrawText(text, endwidth, width, height, fontStyle, backColor, frontColor, false);
        }

        /// <summary>
        /// Draws one line into the buffer only. Its left edge is width, its top is height and its
        /// right edge is endwidth. For example, width 10, height 20 and endwidth 110 with
        /// LineHeight 16 cover the area from (10, 20) to (110, 36). Null or empty text draws
        /// nothing, not even the background.
        /// </summary>
        internal void DrawText(string text, int endwidth, int width, int height, FontStyle fontStyle, Color backColor, Color frontColor, bool drawText)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // Where there is no Windows GDI (Sysinfo.OSVersion below 5), the text is drawn with
            // GDI+, as the text view and the nicklist do.
            if (Sysinfo.OSVersion.Version.Major <= 4)
            {
                var bounds = new Rectangle(width, height, endwidth - width, LineHeight);
                // The background is painted only when it differs from the control's BackColor;
                // otherwise the buffer keeps what it already holds. The font is built from the
                // control's Font, not from the GDI handles.
                if (backColor != BackColor)
                {
                    using (var brush = new SolidBrush(backColor))
                    {
                        bufferedGraphics.Graphics.FillRectangle(brush, bounds);
                    }
                }
                using (var font = new Font(Font, fontStyle))
                {
                    TextRenderer.DrawText(bufferedGraphics.Graphics, text, font, bounds, frontColor,
                        TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | (drawText ? TextFormatFlags.EndEllipsis : TextFormatFlags.Default));
                }
                return;
            }
            IntPtr hdc = bufferedGraphics.Graphics.GetHdc();
            IntPtr hFont = GetFontHandle(fontStyle);
            NativeMethods.SelectObject(hdc, hFont);
            // With a background image and the default back colour, the background mode is
            // transparent so the image shows behind the glyphs. In every other case the area
            // behind the text is filled with backColor.
            if (BackgroundImage != null && backColor == BackColor)
            {
                NativeMethods.SetBkMode(hdc, NativeMethods.TRANSPARENT);
            }
            else
            {
                NativeMethods.SetBkMode(hdc, NativeMethods.OPAQUE);
                int iBackColor = ColorTranslator.ToWin32(backColor);
                NativeMethods.SetBkColor(hdc, (uint)iBackColor);
            }
            NativeMethods.SetTextColor(hdc, (uint)ColorTranslator.ToWin32(frontColor));
            // Option bits for ExtTextOut and ScriptStringOut: 2 is added only when backColor
            // differs from BackColor, and 4 is always added.
            uint iOptions = (uint)(backColor != BackColor ? 2 : 0);
            iOptions |= 4;
            int X = width;
            // The clip rectangle spans from width to endwidth, and one LineHeight down from
            // height.
            NativeMethods.Rect clipRegion = new NativeMethods.Rect
            {
                Left = X,
                Right = endwidth,
                Top = height,
                Bottom = height + LineHeight
            };
            if (useMissingGlyphs)
            {
                IntPtr pSSA = IntPtr.Zero;
                // The string is analysed with fallback fonts so that glyphs missing from the
                // selected font can still be drawn. Output happens only when the analysis returns
                // 0, and the analysis is freed right after. The drawText flag has no effect on
                // this path.
                if (NativeMethods.ScriptStringAnalyse(hdc, text, text.Length, 0, -1, NativeMethods.ScripStringAnalyseOptions.FALLBACK|NativeMethods.ScripStringAnalyseOptions.GLYPHS, width, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref pSSA) == 0)
                {
                    NativeMethods.ScriptStringOut(pSSA, width, height, iOptions, ref clipRegion, 0, 0, false);
                    NativeMethods.ScriptStringFree(ref pSSA);
                }
            }
            else
            {
                if (drawText)
                {
                    // With drawText set, Win32 DrawText lays the text out inside the clip
                    // rectangle using the given flag bits; otherwise ExtTextOut writes it starting
                    // at (width, height).
                    NativeMethods.DrawText(hdc, text, text.Length, ref clipRegion, 0x8000u|0x800u|0x20u);
                }
                else
                {
                    NativeMethods.ExtTextOut(hdc, width, height, iOptions, ref clipRegion, text, (uint)text.Length, null);
                }
            }
            bufferedGraphics.Graphics.ReleaseHdc();
        }

        /// <summary>
        /// Measures text in the font for fontStyle, using a device context the caller already holds
        /// and selecting that font into it as a side effect. Null or empty text yields width 0 and
        /// the current line height.
        /// </summary>
        internal Size MeasureString(IntPtr hdc, string text, FontStyle fontStyle)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new Size(0, lineHeight);
            }
            IntPtr hFont = GetFontHandle(fontStyle);
            NativeMethods.SelectObject(hdc, hFont);
            Size size = Size.Empty;
            int fit;
            IntPtr pSSA = IntPtr.Zero;
            if (useMissingGlyphs)
            {
                // If the Uniscribe analysis fails, size stays Size.Empty, so the result is 0×0.
                if (NativeMethods.ScriptStringAnalyse(hdc, text, text.Length, 0, -1, NativeMethods.ScripStringAnalyseOptions.FALLBACK|NativeMethods.ScripStringAnalyseOptions.GLYPHS, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref pSSA) == 0)
                {
                    size = Fonts.GetScriptStringExtent(pSSA);
                    NativeMethods.ScriptStringFree(ref pSSA);
                }
            }
            else
            {
                // A maximum extent of 0 and a null array are passed because only the total size of
                // the whole string is wanted.
                NativeMethods.GetTextExtentExPointW(hdc, text, text.Length, 0, out fit, null, out size);
            }
            return size;
        }

        internal Size MeasureString(string text, FontStyle fontStyle)
        {
            // Without a buffer, any text measures as width 0 and the current line height.
            if (bufferedGraphics == null || bufferedGraphics.Graphics == null)
            {
                return new Size(0, lineHeight);
            }
            // Takes the buffer's device context for the measurement and releases it before
            // returning.
            IntPtr hdc = bufferedGraphics.Graphics.GetHdc();
            Size size = MeasureString(hdc, text, fontStyle);
            bufferedGraphics.Graphics.ReleaseHdc();
            return size;
        }

        /// <summary>
        /// Releases the handles for all eight style combinations, identified by the current
        /// fontName and fontSize, so it must run before those fields change.
        /// </summary>
        private void MemoryCleanup()
        {
            Fonts.DestoryFont(fontName, fontSize, FontStyle.Regular);
            Fonts.DestoryFont(fontName, fontSize, FontStyle.Bold | FontStyle.Italic | FontStyle.Underline);
            Fonts.DestoryFont(fontName, fontSize, FontStyle.Bold | FontStyle.Italic);
            Fonts.DestoryFont(fontName, fontSize, FontStyle.Bold | FontStyle.Underline);
            Fonts.DestoryFont(fontName, fontSize, FontStyle.Italic | FontStyle.Underline);
            Fonts.DestoryFont(fontName, fontSize, FontStyle.Bold);
            Fonts.DestoryFont(fontName, fontSize, FontStyle.Italic);
            Fonts.DestoryFont(fontName, fontSize, FontStyle.Underline);
        }
    }
}
