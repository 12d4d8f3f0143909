/*
 * Owner-drawn color picker whose items are plain integers that double as their own indexes. In
 * normal mode item 0 is drawn as gray diagonal strokes, items 1 to 99 as swatches from a palette
 * list, and the last item as the current custom color marked with three dots. In spell-check mode
 * sixteen fixed colors are drawn instead. Choosing the last item opens a ColorDialog that reads
 * and writes the saved custom-color slots, and the context menu copies the custom color as "R,G,B"
 * text and pastes it back through Paste. The blockSelection flag is raised around selection
 * changes made in code, so those never open the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    /// <summary>
    /// An owner drawn combobox that allows for picking colors
    /// </summary>
    internal class ColoredComboBox : CustomComboBox
    {
        /// <summary>
        /// Set only around selection changes made in code; while true, OnSelectedIndexChanged
        /// returns before opening the color dialog, so selecting the last item from code does not
        /// open a window.
        /// </summary>
        private bool blockSelection;
        /// <summary>
        /// Set by InitColors; switches OnDrawItem between the sixteen fixed colors and the palette
        /// layout.
        /// </summary>
        private bool spellCheck;
        /// <summary>
        /// Palette read from the color options at construction; item value n in normal mode is
        /// drawn with colors[n - 1], so items 1 to 99 use entries 0 to 98.
        /// </summary>
        private readonly List<Color> colors;
        /// <summary>
        /// Color of the last item, set by the dialog or by Paste and shown as that item's swatch;
        /// it is also what Copy writes.
        /// </summary>
        private Color color = Color.White;

        internal ColoredComboBox()
        {
            // In the designer the options and palette are not read and no drawing setup is done,
            // so the control stays a plain combobox.
            if (DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return;
            }

            // Makes the base class's DrawItem handler return early, so only the OnDrawItem
            // override here paints items.
            IsCustomDrawn = true;
            colors = IRC.Client.Messages.ExtractMessageColors(Options.ColorOptions.Colors, Color.Empty, Options.ColorOptions.UseRgbColors);
            DrawMode = DrawMode.OwnerDrawFixed;
            AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            AutoCompleteSource = AutoCompleteSource.ListItems;
            ContextMenuStrip = new CustomContextMenu();
            // The menu is emptied and rebuilt on each opening, so Paste's enabled state reflects
            // the clipboard at that moment.
            ContextMenuStrip.Opening += OnContextMenuStripOnOpening;
        }

        internal void InitColors(bool spellCheck)
        {
            this.spellCheck = spellCheck;
            Items.Clear();
            // Each item is its own index as an int: 16 items (0 to 15) in spell-check mode and 101
            // items (0 to 100) otherwise, so in normal mode index 100 is the custom color slot.
            for (var i = 0; i < (spellCheck ? 16 : 101); i++)
            {
                Items.Add(i);
            }

            // Index 0 is never the last item, so this selection does not open the dialog.
            SelectedIndex = 0;
        }

        private void OnContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip.Items.Clear();

            var tsiPaste = new CustomMenuItem {Text = Language.Paste};
            try
            {
                // Clipboard access can throw when the clipboard is busy; the error is ignored and
                // the item keeps its default enabled state.
                tsiPaste.Enabled = !string.IsNullOrEmpty(Clipboard.GetText(TextDataFormat.Text));
            }
            catch { }
            tsiPaste.Click += (a, b) =>
            {
                // Selecting the last item makes the control show the custom color swatch; the flag
                // keeps that change from opening the dialog before Paste sets the color from the
                // clipboard.
                blockSelection = true;
                SelectedIndex = Items.Count - 1;
                blockSelection = false;
                Paste();
            };
            ContextMenuStrip.Items.Add(tsiPaste);

            var tsiCopy = new CustomMenuItem {Text = Language.Copy};
            // Writes the same "R,G,B" form that Paste parses, e.g. "255,128,0".
            tsiCopy.Click += (o, args) => Utils.ClipBoard.Copy(color.R + "," + color.G + "," + color.B, false);
            ContextMenuStrip.Items.Add(tsiCopy);

            e.Cancel = false;
        }

        internal Color Color
        {
            get => color;
            set => color = value;
        }

        /// <summary>
        /// Hides the base property so a selection assigned from code runs with blockSelection set;
        /// this applies only through a ColoredComboBox-typed reference, because a base-typed
        /// reference reaches the base property directly.
        /// </summary>
        internal new object SelectedItem
        {
            get => base.SelectedItem;
            set
            {
                blockSelection = true;
                base.SelectedItem = value;
                blockSelection = false;
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);

            // Only a user-driven move onto the last item goes on to open the dialog.
            if (blockSelection || SelectedIndex != Items.Count - 1)
            {
                return;
            }

            using (var colorDialog = new ColorDialog())
            {
                var customColors = new int[16];
                // Custom colors are stored as integers joined by '¦'; the saved string ends with a
                // separator, so the last split entry is empty and skipped, and entries past the
                // 16th are ignored. Example: "255¦0¦" fills slots 0 and 1, and the rest stay 0.
                var colorArray = Options.Options.CustomColors.Split('¦');
                for (var i = 0; i < colorArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(colorArray[i]) && i < customColors.Length)
                    {
                        customColors[i] = Utils.Num.ToInt(colorArray[i]);
                    }
                }

                colorDialog.Color = color;
                colorDialog.AnyColor = true;
                colorDialog.AllowFullOpen = true;
                colorDialog.FullOpen = true;
                colorDialog.CustomColors = customColors;

                // On cancel, the stored custom slots and the current color are left as they were.
                if (colorDialog.ShowDialog(FindForm()) != DialogResult.OK)
                {
                    return;
                }

                // Every slot is written back, including unchanged ones, so the stored list holds
                // the dialog's full set of 16.
                var sb = new System.Text.StringBuilder();
                for (var i = 0; i < colorDialog.CustomColors.Length; i++)
                {
                    sb.Append(colorDialog.CustomColors[i]);
                    sb.Append('¦');
                }

                Options.Options.CustomColors = sb.ToString();
                Utils.Files.SaveConfig("Colors", "CustomColors", Options.Options.CustomColors);

                color = colorDialog.Color;
                // Repaints so the edit portion shows the new swatch.
                Invalidate();
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);

            if (DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return;
            }

            // A negative index is painted as item 0.
            var index = e.Index >= 0 ? e.Index : 0;

            using (var brush = new SolidBrush(Options.ThemeColors.Window))
            {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }

            // Swatch rectangle inset 2 pixels at the top left and 3 at the bottom right; e.g. a
            // 20x16 item gives a 15x11 swatch at (x+2, y+2).
            var bounds = e.Bounds;
            bounds.X += 2;
            bounds.Y += 2;
            bounds.Width -= 5;
            bounds.Height -= 5;

            // Items hold ints, so the text parses back to the item's index, or -1 if it does not
            // parse.
            var val = Utils.Num.ToInt(Items[index].ToString(), -1);
            // Spell-check mode maps the index to a fixed color; index 0 and any index not listed
            // stay black.
            if (spellCheck)
            {
                var spellCheckColor = Color.Black;
                switch (index) {
                    case 1: 
                        spellCheckColor = Color.Blue;
                        break;
                    case 2: 
                        spellCheckColor = Color.Aqua;
                        break;
                    case 3: 
                        spellCheckColor = Color.Lime;
                        break;
                    case 4: 
                        spellCheckColor = Color.Fuchsia;
                        break;
                    case 5: 
                        spellCheckColor = Color.Red;
                        break;
                    case 6: 
                        spellCheckColor = Color.Yellow;
                        break;
                    case 7: 
                        spellCheckColor = Color.White;
                        break;
                    case 8: 
                        spellCheckColor = Color.Navy;
                        break;
                    case 9: 
                        spellCheckColor = Color.Teal;
                        break;
                    case 10: 
                        spellCheckColor = Color.Green;
                        break;
                    case 11: 
                        spellCheckColor = Color.Purple;
                        break;
                    case 12: 
                        spellCheckColor = Color.Maroon;
                        break;
                    case 13: 
                        spellCheckColor = Color.Olive;
                        break;
                    case 14: 
                        spellCheckColor = Color.DarkGray;
                        break;
                    case 15: 
                        spellCheckColor = Color.LightGray;
                        break;
                }

                using (var brush = new SolidBrush(spellCheckColor))
                {
                    e.Graphics.FillRectangle(brush, bounds);
                }
            }
            else if (index == 0)
            {
                // Item 0 has no swatch; gray diagonal strokes are drawn instead. The edit portion
                // divides the width by 3, and the drop-down list divides it by 4 and adds one
                // short extra stroke; e.g. width 40 gives w = 13 in the edit portion and 10 in the
                // list.
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (var pen = new Pen(Color.Gray))
                {
                    if ((e.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit)
                    {
                        var w = (int)Math.Floor(bounds.Width / 3d);
                        Point p1 = new Point(bounds.X, bounds.Y + 4), p2 = new Point(w, bounds.Y + bounds.Height);
                        e.Graphics.DrawLine(pen, p1, p2);
                        p1 = new Point(w, bounds.Y);
                        p2 = new Point(w * 2, bounds.Y + bounds.Height);
                        e.Graphics.DrawLine(pen, p1, p2);
                        p1 = new Point(w * 2, bounds.Y);
                        p2 = new Point(w * 3, bounds.Y + bounds.Height);
                        e.Graphics.DrawLine(pen, p1, p2);
                        p1 = new Point(w * 3, bounds.Y);
                        p2 = new Point(w * 4, bounds.Y + bounds.Height);
                        e.Graphics.DrawLine(pen, p1, p2);
                    }
                    else
                    {
                        var w = (int)Math.Floor(bounds.Width / 4d);
                        Point p1 = new Point(bounds.X, bounds.Y), p2 = new Point(w, bounds.Y + bounds.Height);
                        e.Graphics.DrawLine(pen, p1, p2);
                        p1 = new Point(w, bounds.Y);
                        p2 = new Point(w * 2, bounds.Y + bounds.Height);
                        e.Graphics.DrawLine(pen, p1, p2);
                        p1 = new Point(w * 2, bounds.Y);
                        p2 = new Point(w * 3, bounds.Y + bounds.Height);
                        e.Graphics.DrawLine(pen, p1, p2);
                        p1 = new Point(w * 3, bounds.Y);
                        p2 = new Point(w * 4, bounds.Y + bounds.Height);
                        e.Graphics.DrawLine(pen, p1, p2);
                        p1 = new Point(w * 4, bounds.Y);
                        p2 = new Point(bounds.Width + 2, bounds.Y + 5);
                        e.Graphics.DrawLine(pen, p1, p2);
                    }
                }
            }
            else if (index == Items.Count - 1)
            {
                // The last item shows the custom color with three 5-pixel dots in its RGB inverse,
                // e.g. red (255, 0, 0) gets cyan (0, 255, 255) dots; the dots are centered by
                // subtracting their combined 15-pixel width.
                using (var brush = new SolidBrush(color))
                {
                    e.Graphics.FillRectangle(brush, bounds);
                }
    
                var rect = e.Bounds;
                rect.Y += (e.Bounds.Height - 5) / 2;
                rect.X += (e.Bounds.Width - 15) / 2;

                using (var brush = new SolidBrush(Color.FromArgb(255 - color.R, 255 - color.G, 255 - color.B)))
                {
                    e.Graphics.FillEllipse(brush, new RectangleF(rect.X, rect.Y, 5, 5));
                    rect.X += 5;
                    e.Graphics.FillEllipse(brush, new RectangleF(rect.X, rect.Y, 5, 5));
                    rect.X += 5;
                    e.Graphics.FillEllipse(brush, new RectangleF(rect.X, rect.Y, 5, 5));
                }
            }
            else
            {
                // Palette items 1 to 99 map to colors[val - 1]; item 100 is the last item and is
                // handled above.
                if (val > -1 && val < 100)
                {
                    using (var brush = new SolidBrush(colors[val - 1]))
                    {
                        e.Graphics.FillRectangle(brush, bounds);
                    }
                }
            }

            // Every item, item 0 included, gets a gray outline around the swatch area.
            using (var pen = new Pen(Color.Gray, 1f))
            {
                e.Graphics.DrawRectangle(pen, bounds);
            }

            // The focus rectangle uses a 1-pixel inset of the full item, outside the swatch
            // outline.
            bounds = e.Bounds;
            bounds.X += 1;
            bounds.Y += 1;
            bounds.Width -= 2;
            bounds.Height -= 2;
            if ((e.State & DrawItemState.Focus) == DrawItemState.Focus)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, bounds);
            }
        }

        /// <summary>
        /// Accepts three forms: "R,G,B" with non-negative parts, text starting with "#" read as an
        /// HTML color, or an all-numeric string passed to Other.FromRgb. Any other text leaves the
        /// color unchanged, and the control is repainted either way.
        /// </summary>
        private void Paste()
        {
            var text = string.Empty;
            try
            {
                text = Clipboard.GetText(TextDataFormat.Text);
            }
            catch { }
            // An unreadable clipboard leaves text empty, which matches none of the forms below.
            var splitText = text.Split(',');

            if (splitText.Length == 3)
            {
                var r = Utils.Num.ToInt(splitText[0], -1);
                var g = Utils.Num.ToInt(splitText[1], -1);
                var b = Utils.Num.ToInt(splitText[2], -1);

                if (r > -1 && g > -1 && b > -1)
                {
                    try
                    {
                        // FromArgb throws for parts above 255, e.g. "300,0,0"; the exception is
                        // swallowed and the color stays as it was.
                        color = Color.FromArgb(r,g,b);
                    }
                    catch { }
                }
            }
            else if (text.StartsWith("#", StringComparison.Ordinal))
            {
                try
                {
                    color = ColorTranslator.FromHtml(text);
                }
                catch { }
            }
            else if (Utils.Num.IsIntNumeric(text))
            {
                color = IRC.Scripting.Classes.Other.FromRgb(text);
            }

            Invalidate();
        }
    }
}
