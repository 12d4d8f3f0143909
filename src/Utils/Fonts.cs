/*
 * Wraps GDI and Uniscribe calls for creating fonts and for drawing and measuring text. CreateFont
 * and DestoryFont keep a reference-counted cache of GDI font handles in FontList, keyed by
 * case-insensitive name, point size and style, and ClearFonts deletes all of them at once. The
 * DrawString and MeasureString entry points choose between GDI+ through a Graphics object and raw
 * GDI through a device context. The GDI path builds a temporary font per call, selects it, draws
 * or measures through ScriptString*, DrawText or GetTextExtentExPointW, then restores the previous
 * font and deletes the temporary one. ParseFont and FontItem.ToString convert between
 * comma-separated font descriptions and FontItem values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZensaLix.Utils
{
    internal static class Fonts
    {
        #region Public Fields

        /// <summary>
        /// Uniscribe options shared by the script-string paths: font fallback, glyph generation and
        /// font linking. The measuring pass that counts fitting characters adds CLIP to these, and
        /// DrawClippedString builds the same set plus CLIP.
        /// </summary>
        private const NativeMethods.ScripStringAnalyseOptions FontFlags =
            NativeMethods.ScripStringAnalyseOptions.FALLBACK |
            NativeMethods.ScripStringAnalyseOptions.GLYPHS |
            NativeMethods.ScripStringAnalyseOptions.LINK;

        /// <summary>
        /// Cache behind CreateFont, DestoryFont, GetFontHandle and ClearFonts, searched linearly by
        /// FindFontHwnd. Each entry holds a live GDI handle until its RefCounter drops to zero or
        /// ClearFonts runs.
        /// </summary>
        private static readonly List<FontItem> FontList = new List<FontItem>();

        #endregion Public Fields

        #region Public Methods

        /// <summary>
        /// Selects hfont into hdc and asks GDI for one glyph index per character. Returns false as
        /// soon as any character maps to the missing-glyph marker, and true otherwise, including
        /// for an empty string. The font stays selected in hdc afterwards.
        /// </summary>
        internal static bool DoesGlyphExist(string text, IntPtr hfont, IntPtr hdc)
        {
            NativeMethods.SelectObject(hdc, hfont);
            var glyphs = new ushort[text.Length];
            // Flag 1 is GGI_MARK_NONEXISTING_GLYPHS, which makes GDI report characters the font
            // cannot render as 0xFFFF instead of the default glyph; the loop below relies on that
            // marker.
            NativeMethods.GetGlyphIndices(hdc, text, text.Length, glyphs, 1);
            for (var i = 0; i < glyphs.Length; i++)
            {
                if (glyphs[i] == 0XFFFF)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads a font description in one of two forms. Without a comma, the last space-separated
        /// token is the size and the rest, rejoined with spaces, is the name: "Courier New 10"
        /// gives name "Courier New" and size 10. With commas, the fields are name, size and style:
        /// "Arial,12,1" gives Arial, 12, Bold. Size starts at 9 and the name starts empty when a
        /// field is absent.
        /// </summary>
        internal static FontItem ParseFont(this string font)
        {
            var result = new FontItem {Name = string.Empty, Size = 9};
            if (font.IndexOf(',') == -1)
            {
                // A single token such as "Arial" is taken only as the size here, so the loop adds
                // nothing and the name stays empty.
                var fontGroup = font.Split(' ');
                result.Size = Num.ToInt(fontGroup[fontGroup.Length - 1], 9);
                for (var i = 0; i < fontGroup.Length - 1; i++)
                {
                    result.Name += fontGroup[i] + " ";
                }
                result.Name = result.Name.Trim();
            }
            else
            {
                var fontGroup = font.Split(',');
                if (fontGroup.Length > 0)
                {
                    result.Name = fontGroup[0];
                }
                if (fontGroup.Length > 1)
                {
                    result.Size = Num.ToInt(fontGroup[1], 9);
                }
                if (fontGroup.Length > 2)
                {
                    // The third field is the numeric FontStyle bit mask: 1 is Bold, 2 Italic, 3
                    // Bold and Italic.
                    result.FontStyle = (FontStyle)Num.ToInt(fontGroup[2], 9);
                }
                if (fontGroup.Length > 3)
                {
                    result.FontStyle = (FontStyle)Num.ToInt(fontGroup[3], 9);
                }
            }
            // Any size of 1 or less, including zero and negatives from the parse, becomes 1.
            if (result.Size <= 1)
            {
                result.Size = 1;
            }
            if (result.Size >= float.MaxValue)
            {
                result.Size = 9;
            }
            return result;
        }

        /// <summary>
        /// Releases one reference taken by CreateFont with the same name, size and style. The GDI
        /// handle is deleted and the entry dropped only when the count reaches zero. An unknown
        /// combination is ignored, so extra calls after removal do nothing.
        /// </summary>
        internal static void DestoryFont(string name, int size, FontStyle fontStyle)
        {
            var font = FindFontHwnd(name, size, fontStyle);
            if (font == null)
            {
                return;
            }
            font.RefCounter--;
            if (font.RefCounter != 0)
            {
                return;
            }
            NativeMethods.DeleteObject(font.Handle);
            FontList.Remove(font);
        }

        /// <summary>
        /// Copies out the SIZE that Uniscribe computed for an analysed script string. A null
        /// pointer from ScriptString_pSize yields an empty Size. ptr must still be valid, so call
        /// this before ScriptStringFree.
        /// </summary>
        internal static Size GetScriptStringExtent(IntPtr ptr)
        {
            var ptrSize = NativeMethods.ScriptString_pSize(ptr);
            if (ptrSize == IntPtr.Zero)
            {
                return new Size();
            }
            var size = (NativeMethods.SIZE)Marshal.PtrToStructure(ptrSize, typeof(NativeMethods.SIZE));
            return new Size(size.cx, size.cy);
        }

        /// <summary>
        /// Reads, as a 32-bit int, the character count Uniscribe stored for an analysed string, or
        /// returns 0 when the pointer is null. After a CLIP analysis, this is the number of
        /// characters that fit the requested width, which MeasureString reports as chars.
        /// </summary>
        internal static int GetPcOutChars(IntPtr ptr)
        {
            var ptrChars = NativeMethods.ScriptString_pcOutChars(ptr);
            if (ptrChars != IntPtr.Zero)
            {
                return Marshal.ReadInt32(ptrChars);
            }
            return 0;
        }

        /// <summary>
        /// Returns a GDI font handle for the name, point size and style, shared among all callers
        /// asking for the same combination. A hit bumps RefCounter; a miss builds the font and
        /// stores it with a count of 1. Each call needs a matching DestoryFont with the same
        /// arguments, and the handle must not be deleted directly while others may hold it.
        /// </summary>
        internal static IntPtr CreateFont(string name, int size, FontStyle fontStyle, Graphics g)
        {
            var fnt = FindFontHwnd(name, size, fontStyle);
            if (fnt != null)
            {
                fnt.RefCounter++;
                return fnt.Handle;
            }

            fnt = new FontItem
                      {
                          Name = name,
                          Size = size,
                          FontStyle = fontStyle,
                          RefCounter = 1
                      };

            // For this one face, only the underline bit of fontStyle survives. The cached entry
            // still records the style as requested, so lookups match on the caller's value.
            if (Strings.Compare(name, "Fixedsys Excelsior 2.00", true))
            {
                fontStyle &= FontStyle.Underline;
            }

            // Converts points to pixels at the target's vertical DPI: 9 pt at 96 DPI gives 96 * 9
            // / 72 = 12, passed below as height -12.
            var dpiSize = (int)Math.Round(g.DpiY * size / 72f);

            // A negative height asks GDI for a character height, not a cell height, of dpiSize
            // pixels.
            fnt.Handle = CreateFontObject(name, (fontStyle & FontStyle.Bold) == FontStyle.Bold,
                                          (fontStyle & FontStyle.Italic) == FontStyle.Italic,
                                          (fontStyle & FontStyle.Underline) == FontStyle.Underline,
                                          (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout, -dpiSize);
            FontList.Add(fnt);
            return FontList[FontList.Count - 1].Handle;
        }

        /// <summary>
        /// Looks up a cached handle without taking a reference, so the result stays valid only
        /// while some CreateFont caller still holds that font. Returns IntPtr.Zero when nothing is
        /// cached.
        /// </summary>
        internal static IntPtr GetFontHandle(string name, int size, FontStyle fontStyle)
        {
            var f = FindFontHwnd(name, size, fontStyle);
            return f == null ? IntPtr.Zero : f.Handle;
        }

        /// <summary>
        /// Deletes every cached GDI font and empties the cache regardless of reference counts.
        /// Handles handed out earlier by CreateFont or GetFontHandle no longer refer to live
        /// objects after this.
        /// </summary>
        internal static void ClearFonts()
        {
            for (var i = 0; i < FontList.Count; i++)
            {
                NativeMethods.DeleteObject(FontList[i].Handle);
            }
            FontList.Clear();
        }

        /// <summary>
        /// Overload that leaves antialiasing on, so lfQuality keeps its default value.
        /// </summary>
        internal static IntPtr CreateFontObject(string font,
                                                bool bold, bool italic, bool underline, bool strikeout,
                                                int height)
        {
            return CreateFontObject(font, bold, italic, underline, strikeout, height, true);
        }

        /// <summary>
        /// Builds a LOGFONT from the flags and calls CreateFontIndirectW. The caller owns the
        /// returned handle and must delete it, since nothing here caches it. When GDI refuses the
        /// description, the failure is logged and IntPtr.Zero is returned.
        /// </summary>
        internal static IntPtr CreateFontObject(string font, bool bold, bool italic, bool underline,
                                                bool strikeout,
                                                int height, bool alias)
        {
            var l = new NativeMethods.Logfont();
            if (italic)
            {
                l.lfItalic = 1;
            }
            if (underline)
            {
                l.lfUnderline = 1;
            }
            // 700 is the standard bold weight; otherwise lfWeight stays 0, which lets GDI pick the
            // default weight.
            if (bold)
            {
                l.lfWeight = 700;
            }
            if (strikeout)
            {
                l.lfStrikeOut = 1;
            }
            l.lfHeight = height;
            l.lfFaceName = font;
            // The two symbol faces, compared without case, get charset 2 (SYMBOL_CHARSET); every
            // other face uses 1 (DEFAULT_CHARSET).
            if (Strings.Compare(font, "webdings", true) || Strings.Compare(font, "wingdings", true))
            {
                l.lfCharSet = 2;
            }
            else
            {
                l.lfCharSet = 1;
            }
            // With alias false, quality 3 (NONANTIALIASED_QUALITY) turns off font smoothing; with
            // alias true, the default quality leaves smoothing to the system.
            if (!alias)
            {
                l.lfQuality = 3;
            }
            var hfont = NativeMethods.CreateFontIndirectW(l);
            if (hfont == IntPtr.Zero)
            {
                Tools.SDebug("CreateFontIndirectW returned NULL " + font);
            }
            return hfont;
        }

        /// <summary>
        /// Maps a small code to a single style: 0 Regular, 1 Bold, 2 Italic, 3 Underline, and any
        /// other value Regular. The codes are not FontStyle bit values, so 3 yields Underline (4),
        /// not Bold|Italic.
        /// </summary>
        internal static FontStyle FormatFont(int fontWeight)
        {
            switch (fontWeight)
            {
                case 0:
                    return FontStyle.Regular;
                case 1:
                    return FontStyle.Bold;
                case 2:
                    return FontStyle.Italic;
                case 3:
                    return FontStyle.Underline;
                default:
                    return FontStyle.Regular;
            }
        }

        /// <summary>
        /// Draws text through Uniscribe, cut off at width w, from x, y, using a temporary font
        /// built from the arguments. size is already a pixel height, passed as -size with no DPI
        /// conversion, and g is not used. Clipping comes from analysing with CLIP at width w.
        /// </summary>
        internal static void DrawClippedString(IntPtr hdc, Graphics g, string text,
                                               string font,
                                               float size, FontStyle fontStyle, Color color, Color backcolor, int x,
                                               int y, int w, int h)
        {
            // Antialiasing stays on only when a background colour is given; with a transparent
            // background, the font is built without smoothing.
            var font1 = CreateFontObject(font, (fontStyle & FontStyle.Bold) == FontStyle.Bold,
                                         (fontStyle & FontStyle.Italic) == FontStyle.Italic,
                                         (fontStyle & FontStyle.Underline) == FontStyle.Underline,
                                         (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout,
                                         -(int)size, backcolor != Color.Empty);
            // Color.Empty means no background, so GDI leaves existing pixels behind the glyphs.
            // Otherwise only the background colour is set, and whether it gets painted depends on
            // the mode hdc already has.
            if (backcolor == Color.Empty)
            {
                NativeMethods.SetBkMode(hdc, NativeMethods.TRANSPARENT);
            }
            else
            {
                NativeMethods.SetBkColor(hdc, (uint)ColorTranslator.ToWin32(backcolor));
            }
            // The previous selection is kept so it can be restored before font1 is deleted,
            // because GDI does not allow deleting a font still selected into a DC.
            var previousFont = NativeMethods.SelectObject(hdc, font1);
            NativeMethods.SetTextColor(hdc, (uint)ColorTranslator.ToWin32(color));
            var textRect = new NativeMethods.Rect
                               {
                                   Left = x,
                                   Right = x + w,
                                   Top = y,
                                   Bottom = y + h
                               };
            var ptr = IntPtr.Zero;
            const NativeMethods.ScripStringAnalyseOptions ansioptions =
                NativeMethods.ScripStringAnalyseOptions.CLIP | NativeMethods.ScripStringAnalyseOptions.FALLBACK |
                NativeMethods.ScripStringAnalyseOptions.GLYPHS | NativeMethods.ScripStringAnalyseOptions.LINK;
            // A non-zero result means analysis failed; the text is then not drawn, but the font is
            // still restored and deleted below.
            if (NativeMethods.ScriptStringAnalyse(hdc, text, text.Length, 0, -1, ansioptions, w, IntPtr.Zero,
                                                  IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref ptr) == 0)
            {
                NativeMethods.ScriptStringOut(ptr, x, y, 0, ref textRect, 0, 0, false);
                NativeMethods.ScriptStringFree(ref ptr);
            }
            NativeMethods.SelectObject(hdc, previousFont);
            NativeMethods.DeleteObject(font1);
        }

        internal static void DrawString(IntPtr hdc, Graphics g, string text, string font, float size,
                                        FontStyle fontStyle,
                                        Color color, Color backcolor, float x, float y)
        {
            DrawString(hdc, g, text, font, size, fontStyle, color, backcolor, x, y, false, true);
        }

        /// <summary>
        /// Public drawing entry. When it goes through GDI and no hdc is supplied, it borrows one
        /// from g and releases it afterwards, so g cannot be used for GDI+ drawing in between.
        /// </summary>
        internal static void DrawString(IntPtr hdc, Graphics g, string text, string font, float size,
                                        FontStyle fontStyle,
                                        Color color, Color backcolor, float x, float y, bool script, bool antialias = true)
        {
            // Major version 5 and above draws through GDI, as does a call with no Graphics (only
            // an hdc). Older systems use GDI+ with a font created per call.
            if (Sysinfo.OSVersion.Version.Major > 4 || g == null)
            {
                if (hdc.Equals(IntPtr.Zero))
                {
                    hdc = g.GetHdc();
                    DrawString(hdc, text, font, size, fontStyle, color, backcolor, x, y, script, antialias);
                    g.ReleaseHdc();
                }
                else
                {
                    DrawString(hdc, text, font, size, fontStyle, color, backcolor, x, y, script, antialias);
                }
            }
            else
            {
                // The GDI+ path ignores backcolor, script and antialias. The Font constructor
                // takes size as points, and x, y are truncated to whole pixels.
                using (var drawBrush = new SolidBrush(color))
                {
                    g.DrawString(text, new Font(font, size, fontStyle), drawBrush, new Point((int)x, (int)y));
                }
            }
        }

        /// <summary>
        /// Overload with script false, so the GDI path measures with GetTextExtentExPointW.
        /// </summary>
        internal static Size MeasureString(IntPtr hdc, Graphics g, string text, string font, float size,
                                           FontStyle fontStyle,
                                           int width, int heigh, out int chars)
        {
            return MeasureString(hdc, g, text, font, size, fontStyle, width, heigh, out chars, false);
        }

        /// <summary>
        /// Returns the extent of text and, in chars, how many characters fit within width. On the
        /// GDI path, heigh is not used and the size covers the whole string even when fewer
        /// characters fit. On the GDI+ path, both values come from Graphics.MeasureString with a
        /// width-by-heigh layout box and no wrapping.
        /// </summary>
        internal static Size MeasureString(IntPtr hdc, Graphics g, string text, string font, float size,
                                           FontStyle fontStyle, int width, int heigh, out int chars, bool script)
        {
            Size measured;
            if (Sysinfo.OSVersion.Version.Major > 4 || g == null)
            {
                if (hdc.Equals(IntPtr.Zero))
                {
                    hdc = g.GetHdc();
                    measured = MeasureString(hdc, text, font, size, fontStyle, width, out chars, script);
                    g.ReleaseHdc();
                }
                else
                {
                    measured = MeasureString(hdc, text, font, size, fontStyle, width, out chars, script);
                }
            }
            else
            {
                int fitted;
                // GenericTypographic removes the extra padding GDI+ adds by default, and
                // MeasureTrailingSpaces makes trailing blanks count toward the width.
                var measureStringFormat = new StringFormat(StringFormat.GenericTypographic);
                measureStringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                measureStringFormat.FormatFlags |= StringFormatFlags.NoWrap;
                var measuredF = g.MeasureString(text, new Font(font, size, fontStyle), new SizeF(width, heigh),
                                                measureStringFormat, out chars, out fitted);
                // Fractions are truncated: a measured width of 57.9 becomes 57.
                measured = new Size((int)measuredF.Width, (int)measuredF.Height);
            }
            return measured;
        }

        /// <summary>
        /// On major version 5 and above, converts a point size to pixels at g's vertical DPI,
        /// rounding halves away from zero: 10 pt at 120 DPI is 16.67, giving 17. Older systems get
        /// the point size back unchanged, and only then may g be null.
        /// </summary>
        internal static int FontSize(int size, Graphics g)
        {
            if (Sysinfo.OSVersion.Version.Major > 4)
            {
                return (int)Math.Round(g.DpiY * size / 72f, MidpointRounding.AwayFromZero);
            }
            return size;
        }

        #endregion Public Methods

        #region Used To Draw

        /// <summary>
        /// GDI drawing core. Builds a temporary font with size as a pixel height and sets the
        /// background and text colour on hdc. It draws through Uniscribe when script is set outside
        /// Wine, or through DrawText otherwise, then restores the previous font and deletes the
        /// temporary one. Background mode and colours set here stay on hdc after return.
        /// </summary>
        private static void DrawString(IntPtr hdc, string text, string font, float size, FontStyle fontStyle,
                                       Color color, Color backcolor, float x, float y, bool script, bool antialias)
        {
            // Smoothing is turned off only when antialias is false and there is no background
            // colour.
            var font1 = CreateFontObject(font, (fontStyle & FontStyle.Bold) == FontStyle.Bold,
                                         (fontStyle & FontStyle.Italic) == FontStyle.Italic,
                                         (fontStyle & FontStyle.Underline) == FontStyle.Underline,
                                         (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout, -(int)size,
                                         antialias || backcolor != Color.Empty);
            if (backcolor == Color.Empty)
            {
                NativeMethods.SetBkMode(hdc, NativeMethods.TRANSPARENT);
            }
            else
            {
                // OPAQUE makes the text output fill the glyph cells with backcolor.
                NativeMethods.SetBkMode(hdc, NativeMethods.OPAQUE);
                NativeMethods.SetBkColor(hdc, (uint)ColorTranslator.ToWin32(backcolor));
            }
            var previousFont = NativeMethods.SelectObject(hdc, font1);
            NativeMethods.SetTextColor(hdc, (uint)ColorTranslator.ToWin32(color));

            // Under Wine, the DrawText path is used even when script is requested.
            if (script && !Sysinfo.Wine)
            {
                var textRect = new NativeMethods.Rect();
                var ptr = IntPtr.Zero;
                if (
                    NativeMethods.ScriptStringAnalyse(hdc, text, text.Length, 0, -1, FontFlags, (int)x, IntPtr.Zero,
                                                      IntPtr.Zero,
                                                      IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref ptr) == 0)
                {
                    NativeMethods.ScriptStringOut(ptr, (int)x, (int)y, 0, ref textRect, 0, 0, false);
                    NativeMethods.ScriptStringFree(ref ptr);
                }
            }
            else
            {
                int chars;
                // The box for DrawText comes from measuring with no Graphics, which routes
                // MeasureString to the GDI path on this same hdc. That call selects and deletes
                // its own font but restores the previous selection, so font1 is selected again
                // when DrawText runs.
                Size measured = MeasureString(hdc, null, text, font, size, fontStyle, 1000, 10000, out chars);
                var toDraw = new NativeMethods.Rect
                                 {
                                     Left = (int)x,
                                     Top = (int)y,
                                     Right = (int)x + measured.Width,
                                     Bottom = (int)y + measured.Height
                                 };
                // Format 0 aligns text to the top-left of toDraw. Without DT_NOCLIP, output is
                // clipped to that box, whose width is the measured width of the whole string.
                NativeMethods.DrawText(hdc, text, text.Length, ref toDraw, 0);
            }
            NativeMethods.SelectObject(hdc, previousFont);
            NativeMethods.DeleteObject(font1);
        }

        #endregion Used To Draw

        #region Used To Measure

        /// <summary>
        /// GDI measuring core. With script set outside Wine, a CLIP analysis at width gives chars
        /// and a second, unclipped analysis gives the size of the whole string. Otherwise
        /// GetTextExtentExPointW returns both in one call. If the Uniscribe analyses fail, chars is
        /// 0 and the size is empty.
        /// </summary>
        private static Size MeasureString(IntPtr hdc, string text, string font, float size, FontStyle fontStyle,
                                          int width,
                                          out int chars, bool script)
        {
            var font1 = CreateFontObject(font, (fontStyle & FontStyle.Bold) == FontStyle.Bold,
                                         (fontStyle & FontStyle.Italic) == FontStyle.Italic,
                                         (fontStyle & FontStyle.Underline) == FontStyle.Underline,
                                         (fontStyle & FontStyle.Strikeout) == FontStyle.Strikeout, -(int)size);
            var previousFont = NativeMethods.SelectObject(hdc, font1);
            var measuring = new Size();
            // chars is reset first so every path leaves it defined, even when analysis fails.
            chars = 0;
            if (script && !Sysinfo.Wine)
            {
                var ptr = IntPtr.Zero;
                const NativeMethods.ScripStringAnalyseOptions analyseOptions =
                    NativeMethods.ScripStringAnalyseOptions.CLIP | FontFlags;
                if (NativeMethods.ScriptStringAnalyse(hdc, text, text.Length, 0, -1, analyseOptions, width, IntPtr.Zero,
                                                      IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref ptr) ==
                    0)
                {
                    chars = GetPcOutChars(ptr);
                    NativeMethods.ScriptStringFree(ref ptr);
                }
                // Without CLIP, the analysis covers the whole string, so its extent is the full
                // width even when chars is smaller.
                if (NativeMethods.ScriptStringAnalyse(hdc, text, text.Length, 0, -1, FontFlags, width, IntPtr.Zero,
                                                      IntPtr.Zero,
                                                      IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref ptr) == 0)
                {
                    measuring = GetScriptStringExtent(ptr);
                    NativeMethods.ScriptStringFree(ref ptr);
                }
            }
            else
            {
                // width is the maximum extent: chars receives how many characters fit in it, while
                // measuring receives the extent of all of text. No per-character widths are
                // requested.
                NativeMethods.GetTextExtentExPointW(hdc, text, text.Length, width, out chars, null, out measuring);
            }
            NativeMethods.SelectObject(hdc, previousFont);
            NativeMethods.DeleteObject(font1);
            return measuring;
        }

        #endregion Used To Measure

        #region Others

        /// <summary>
        /// Returns the first cached entry whose name matches without case and whose size and style
        /// match exactly, or null if none does.
        /// </summary>
        private static FontItem FindFontHwnd(string name, int size, FontStyle fontStyle)
        {
            for (var i = 0; i < FontList.Count; i++)
            {
                var d = FontList[i];
                if (Strings.Compare(name, d.Name, true) && (size == d.Size) && (d.FontStyle == fontStyle))
                {
                    return d;
                }
            }
            return null;
        }

        #endregion Others
    }

    /// <summary>
    /// Cache entry and parsed font description. ToString writes the comma form that ParseFont reads
    /// back: Arial, 10, Bold gives "Arial,10,1".
    /// </summary>
    internal sealed class FontItem
    {
        internal IntPtr Handle = IntPtr.Zero;
        internal FontStyle FontStyle;
        internal string Name;
        /// <summary>
        /// Number of CreateFont calls not yet balanced by DestoryFont; the entry and its Handle are
        /// removed when this returns to zero.
        /// </summary>
        internal int RefCounter;
        internal int Size;

        internal FontItem()
        {
        }

        /// <summary>
        /// Leaves Handle zero and RefCounter 0; only CreateFont fills those.
        /// </summary>
        internal FontItem(string name, int size, FontStyle fontStyle)
        {
            Name = name;
            Size = size;
            FontStyle = fontStyle;
        }

        internal string ToString()
        {
            return Name + "," + Size + "," + (int)FontStyle;
        }
    }
}
