/*
 * Owner-drawn list box for a channel's user list, with fonts and colours from a ThemeManager. Each
 * entry is styled by its first character ('+', '%' or '@'), or as the user's own entry when it
 * equals "Nick". The prefix is drawn in its own font and colour unless the theme strips it. Mouse
 * handlers let the user drag to change the list's width, using a start point and size saved on
 * mouse-down. Mouse-wheel messages are turned into one-line vertical scroll messages.
 */
#region

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;

#endregion

namespace ZensaLix.GUI {
    /// <summary>
    /// Creates a font for each measure and draw call and disposes it before returning, so the
    /// control holds no font state between paints.
    /// </summary>
    public sealed class ThemeUserList : ListBox {
        /// <summary>
        /// Entry text that marks the user's own row, compared without regard to case, so "nick" and
        /// "NICK" match too.
        /// </summary>
        private const string MyNick = "Nick";
        private readonly ThemeManager themeManager;
        /// <summary>
        /// Last pointer position during a drag, in screen coordinates; a move to the same point is
        /// ignored.
        /// </summary>
        private Point pointLast;
        /// <summary>
        /// Screen point where the current drag began; every width change is measured from this
        /// point.
        /// </summary>
        private Point pointStart;
        /// <summary>
        /// Client size when the drag began; new widths are computed from this value, not from the
        /// current size.
        /// </summary>
        private Size size;

        public ThemeUserList(ThemeManager themeManager) {
            // Double buffering and painting only in WM_PAINT keep the list from flickering while
            // rows are redrawn or the control is resized.
            DoubleBuffered = true;
            this.themeManager = themeManager;
            SetStyle(
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer |
                ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
            AllowDrop = true;
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e) {
            // The item height is the line height of the theme's user-list font at its regular
            // style, so rows fit the text.
            var font = new Font(themeManager.UserListFont, themeManager.UserListFontSize, FontStyle.Regular);
            e.ItemHeight = font.Height;
            font.Dispose();
        }

        protected override void OnDrawItem(DrawItemEventArgs e) {
            // no items?
            if (e.Index < 0) {
                // An index below zero means there is no item to draw, so only the background and
                // focus rectangle are painted.
                e.DrawBackground();
                e.DrawFocusRectangle();
                return;
            }
            // On Win32 the text goes to a Graphics made from the window handle, and backgrounds go
            // to e.Graphics; only the one created here is disposed at the end.
            Graphics g = MainForm.IsWin32 ? Graphics.FromHwnd(Handle) : e.Graphics;
            Rectangle rec = e.Bounds;
            // nickname prefixes
            var prefixes = "+%@".ToCharArray();
            bool selected = false;
            // The order of the prefix array fixes each index's meaning: 0 is '+', 1 is '%', 2 is
            // '@'; both loops below depend on it.
            string text = Items[e.Index].ToString();
            // get the nickname font
            Font itemFont;
            // are we drawing ourself?
            bool meParse = string.Compare(text, MyNick, true) == 0;
            // meParse is true only when the whole text equals MyNick; that entry gets the
            // UserListY font style and skips the prefix font search.
            if (meParse)
                itemFont = new Font(themeManager.UserListFont, themeManager.UserListFontSize,
                                               Tools.FormatFont(themeManager.UserListY));
            else {
                itemFont = new Font(themeManager.UserListFont, themeManager.UserListFontSize,
                                               Tools.FormatFont(themeManager.UserListU));
                // Searches from '@' down to '+'; an entry begins with at most one of these, so at
                // most one font is picked, and UserListU stays when none matches.
                for (int i = prefixes.Length - 1; i > -1; i--) {
                    if (text.StartsWith(prefixes[i].ToString())) {
                        if (i >= 2) {
                            itemFont = new Font(themeManager.UserListFont, themeManager.UserListFontSize,
                                                           Tools.FormatFont(themeManager.UserListO));
                            break;
                        }
                        if (i == 1) {
                            itemFont = new Font(themeManager.UserListFont, themeManager.UserListFontSize,
                                                           Tools.FormatFont(themeManager.UserListH));
                            break;
                        }
                        if (i != 0) {
                            break;
                        }
                        itemFont = new Font(themeManager.UserListFont, themeManager.UserListFontSize,
                                                       Tools.FormatFont(themeManager.UserListV));
                        break;
                    }
                }
            }
            // get the prefix font
            var myFontPrefix = new Font(themeManager.UserListFont, themeManager.UserListFontSize,
                                               Tools.FormatFont(themeManager.UserListW));
            // selected and focused?
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected && Focused) {
                // The highlight is drawn only when the row is selected and the list has focus, and
                // it makes every brush below white.
                selected = true;
                e.Graphics.FillRectangle(Brushes.CornflowerBlue, rec);
            } else
                using (var bgBrush = new SolidBrush((Color)themeManager.Colors[(int) Colour.UserListNormalBg]))
                    e.Graphics.FillRectangle(bgBrush, rec);
            // Stays false unless one of the prefix branches draws the entry, which tells the last
            // step to draw the full text instead.
            bool prefixBase = false;
            SolidBrush colourBrush = null;
            // loop through our prefixes
            for (int i = 0; i < prefixes.Length; i++) {
                // Each index is checked in turn, but only the one matching the first character
                // draws anything.
                if (text.StartsWith(prefixes[i].ToString())) {
                    if (i >= 2) {
                        prefixBase = true;
                        if (!themeManager.StripUserPrefix) {
                            colourBrush =
                                new SolidBrush(selected
                                                   ? Color.White
                                                   : meParse && !themeManager.UserListYouFollow
                                                         ? (Color)themeManager.Colors[(int) Colour.UserListYou]
                                                         : (Color)themeManager.Colors[
                                                               (int)
                                                               Colour.UserListFounderPrefix]);
                            // The prefix is drawn at x = 0 and at the row's top, in the separate
                            // prefix font and colour.
                            g.DrawString(prefixes[i].ToString(), myFontPrefix, colourBrush, 0f, rec.Y);
                            colourBrush.Dispose();
                            colourBrush =
                                new SolidBrush(selected
                                                   ? Color.White
                                                   : meParse
                                                         ? (Color)themeManager.Colors[(int) Colour.UserListYou]
                                                         : (Color)themeManager.Colors[
                                                               (int)
                                                               Colour.UserListFounder]);
                            // The name is drawn without its first character, offset by the font
                            // size in points plus 2, used as pixels; a 9-point font puts it at x =
                            // 11.
                            g.DrawString(text.Substring(1), itemFont, colourBrush,
                                         itemFont.Size + 2, rec.Y);
                        } else {
                            colourBrush =
                                new SolidBrush(selected
                                                   ? Color.White
                                                   : meParse
                                                         ? (Color)themeManager.Colors[(int) Colour.UserListYou]
                                                         : (Color)themeManager.Colors[
                                                               (int)
                                                               Colour.UserListFounder]);
                            // With StripUserPrefix set, only the name without its prefix is drawn,
                            // inside the row bounds at the row's left edge.
                            g.DrawString(text.Substring(1), itemFont, colourBrush, rec);
                        }
                    } else if (i == 1) {
                        // Half-op branch: it mirrors the '@' branch but uses the half-op colours
                        // for the prefix and the name.
                        prefixBase = true;
                        if (!themeManager.StripUserPrefix) {
                            colourBrush =
                                new SolidBrush(selected
                                                   ? Color.White
                                                   : meParse && !themeManager.UserListYouFollow
                                                         ? (Color)themeManager.Colors[(int) Colour.UserListYou]
                                                         : (Color)themeManager.Colors[
                                                               (int)
                                                               Colour.UserListHalfOpPrefix]);
                            g.DrawString(prefixes[i].ToString(), myFontPrefix, colourBrush, 0f, rec.Y);
                            colourBrush.Dispose();
                            colourBrush =
                                new SolidBrush(selected
                                                   ? Color.White
                                                   : meParse
                                                         ? (Color)themeManager.Colors[(int) Colour.UserListYou]
                                                         : (Color)themeManager.Colors[
                                                               (int)
                                                               Colour.UserListHalfOp]);
                            g.DrawString(text.Substring(1), itemFont, colourBrush,
                                         itemFont.Size + 2, rec.Y);
                        } else {
                            colourBrush =
                                new SolidBrush(selected
                                                   ? Color.White
                                                   : meParse
                                                         ? (Color)themeManager.Colors[(int) Colour.UserListYou]
                                                         : (Color)themeManager.Colors[
                                                               (int)
                                                               Colour.UserListHalfOp]);
                            g.DrawString(text.Substring(1), itemFont, colourBrush, rec);
                        }
                    } else if (i == 0) {
                        // '+' branch: it uses the op colour entries, UserListOpPrefix and
                        // UserListOp.
                        prefixBase = true;
                        if (!themeManager.StripUserPrefix) {
                            colourBrush =
                                new SolidBrush(selected
                                                   ? Color.White
                                                   : meParse && !themeManager.UserListYouFollow
                                                         ? (Color)themeManager.Colors[(int) Colour.UserListYou]
                                                         : (Color)themeManager.Colors[
                                                               (int)
                                                               Colour.UserListOpPrefix]);
                            g.DrawString(prefixes[i].ToString(), myFontPrefix, colourBrush, 0f, rec.Y);
                            colourBrush.Dispose();
                            colourBrush =
                                new SolidBrush(selected
                                                   ? Color.White
                                                   : meParse
                                                         ? (Color)themeManager.Colors[(int) Colour.UserListYou]
                                                         : (Color)themeManager.Colors[
                                                               (int)
                                                               Colour.UserListOp]);
                            g.DrawString(text.Substring(1), itemFont, colourBrush,
                                         itemFont.Size + 2, rec.Y);
                        } else {
                            colourBrush =
                                new SolidBrush(selected
                                                   ? Color.White
                                                   : meParse
                                                         ? (Color)themeManager.Colors[(int) Colour.UserListYou]
                                                         : (Color)themeManager.Colors[
                                                               (int)
                                                               Colour.UserListOp]);
                            g.DrawString(text.Substring(1), itemFont, colourBrush, rec);
                        }
                    }
                }
            }
            // we don't have a prefix..
            if (!prefixBase) {
                // An entry with no known prefix is drawn in full in the normal colour, or in the
                // "you" colour for the user's own entry.
                colourBrush = new SolidBrush(selected
                                                 ? Color.White
                                                 : meParse
                                                       ? (Color)themeManager.Colors[(int) Colour.UserListYou]
                                                       : (Color)themeManager.Colors[
                                                             (int) Colour.UserListNormal]);
                g.DrawString(text, itemFont, colourBrush, rec);
            }
            e.DrawFocusRectangle();
            // colourBrush is never null here: either a prefix branch or the no-prefix step has
            // just assigned it.
            colourBrush.Dispose();
            itemFont.Dispose();
            myFontPrefix.Dispose();
            // A Graphics taken from e belongs to the caller, so only one created by FromHwnd is
            // disposed.
            if (g != e.Graphics)
                g.Dispose();
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            // Saves the start point and the current client size; OnMouseMove computes the width
            // from these.
            pointStart = pointLast = PointToScreen(new Point(e.X, e.Y));
            size = ClientSize;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            // Returns the cursor to normal after a drag, which may have left it as the split
            // cursor.
            Cursor = Cursors.Default;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            // Shows the split cursor over the leftmost four pixels, x from 0 to 3, to mark the
            // edge that can be dragged.
            if (e.X > -1 && e.X < 4)
                Cursor = Cursors.VSplit;
            else
                Cursor = Cursors.Default;
            // While the mouse is captured, that is while a button is held after pressing in this
            // list, any movement resizes the control, wherever the press began.
            if (Capture) {
                Point pt = PointToScreen(new Point(e.X, e.Y));
                if (pt != pointLast) {
                    pointLast = pt;
                    int diffx = pointLast.X - pointStart.X;
                    // The width shrinks by the horizontal distance moved: from a 150 px start,
                    // dragging 20 px left gives diffx = -20 and a width of 170.
                    ClientSize = new Size(size.Width - diffx, size.Height);
                    // Repaints the parent so the layout around the resized list is redrawn at
                    // once.
                    Parent.Refresh();
                }
            }
            base.OnMouseMove(e);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m) {
            int x;
            int y;

            switch (m.Msg) {
                // The wheel message's wParam is split into its low and high 16-bit words; the high
                // word, y here, is the wheel delta, positive when turned away from the user.
                case NativeMethods.WM_MOUSEWHEEL:
                    GetPosition(m.WParam, out x, out y);
                    // Sends a vertical scroll of SB_LINEUP (0) for a positive delta and
                    // SB_LINEDOWN (1) otherwise, so each wheel message scrolls by one line.
                    NativeMethods.SendMessage(Handle, NativeMethods.WM_VSCROLL, y > 0 ? 0 : 1, 0);
                    // Returns without calling the base handler, so the list box's own wheel
                    // scrolling does not also run.
                    return;
            }
            base.WndProc(ref m);
        }

        private static void GetPosition(IntPtr param, out int x, out int y) {
            try {
                // On little-endian hardware, bytes 0–1 of the 32-bit value hold the low word and
                // bytes 2–3 the high word, each read as a signed 16-bit number.
                byte[] wParamByte = BitConverter.GetBytes((int)param);
                x = BitConverter.ToInt16(wParamByte, 0);
                y = BitConverter.ToInt16(wParamByte, 2);
            } catch (Exception) {
                // If the conversion throws, for example when the pointer value does not fit in an
                // int, both outputs are zero, and the wheel handler then scrolls down.
                x = 0;
                y = 0;
            }
        }
    }
}
