/*
 * Extends TextBox with a search-placeholder mode, Enter and paste blocking for line-limited
 * multiline boxes, triple-click select-all and a few key overrides. When FilterText is turned on,
 * the box shows Language.TypeToSearch in AlertColor with a picture box at its right edge. The
 * focus handlers swap the placeholder in and out, while the Text getter hides it so callers see an
 * empty string. BlockDid and BlockTextChanged are raised around programmatic text changes, so
 * listeners can tell them apart from typing. BlockChange works out how many font rows fit in the
 * client area, and OnKeyDown uses it to refuse an Enter or a paste that would go over that count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.IRC.Scripting.Dialogs;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Controls {
    internal sealed class TextBoxFix : TextBox {
        private bool useControlBackColor;
        private bool isEdited;
        /// <summary>
        /// Set by a third quick click; it tells the next OnDoubleClick to skip raising DoubleClick
        /// once.
        /// </summary>
        private bool trippleClick;
        /// <summary>
        /// Set by OnDoubleClick and cleared by every OnClick; together with lastDoubleClick it
        /// detects the third click.
        /// </summary>
        private bool doubleclick;
        private bool blockNewline;
        private bool filterText;
        /// <summary>
        /// True only while the Text setter assigns, and readable through BlockDid.
        /// </summary>
        private bool blockDid;
        private bool autoVScroll;
        private bool autoHScroll;
        /// <summary>
        /// Turns on the Enter-to-accept behaviour in OnKeyDown and the row limit in BlockChange.
        /// </summary>
        private bool didTextbox;
        /// <summary>
        /// True while the focus handlers swap the placeholder; exposed read-only through
        /// BlockTextChanged.
        /// </summary>
        private bool blockTextChanged;
        /// <summary>
        /// Becomes true only when focus leaves in filter mode with real text in the box.
        /// </summary>
        private bool isFiltering;
        private PictureBox searchPictureBox;
        private DateTime lastDoubleClick = DateTime.UtcNow;

        public new string Text {
            get {
                // In filter mode the placeholder reads as empty, so callers never take it for a
                // search term.
                if (filterText) {
                    if (base.Text.Compare(Language.TypeToSearch, false)) {
                        return string.Empty;
                    }
                }
                return base.Text;
            }
            set {
                // blockDid stays true only for the base assignment, during which TextChanged
                // fires.
                blockDid = true;
                base.Text = value;
                blockDid = false;
            }
        }

        internal bool UseControlBackColor {
            get {
                return useControlBackColor;
            }
            set {
                useControlBackColor = value;
            }
        }

        internal List<string> WrappedLines {
            get {
                var wrappedLines = new List<string>();
                string newRawHistory = Text;
                // Empty text, including the placeholder in filter mode, gives an empty list.
                if (String.IsNullOrEmpty(newRawHistory)) {
                    return wrappedLines;
                }
                bool done = true;
                int currentLine = 1;
                int linestart = 0;
                while (done) {
                    int index = GetFirstCharIndexFromLine(currentLine);
                    if (index != -1) {
                        wrappedLines.Add(newRawHistory.Substring(linestart, index - linestart));
                        linestart = index;
                        currentLine++;
                    }
                    else {
                        wrappedLines.Add(newRawHistory.Substring(linestart, newRawHistory.Length - linestart));
                        done = false;
                    }
                }
                return wrappedLines;
            }
        }

        internal bool DidTextbox {
            set {
                didTextbox = value;
            }
        }

        internal bool BlockDid {
            get {
                return blockDid;
            }
            set {
                blockDid = value;
            }
        }

        internal bool IsEdited {
            get {
                return isEdited;
            }
            set {
                isEdited = value;
            }
        }

        internal bool IsFiltering {
            get {
                return isFiltering;
            }
        }

        internal bool FilterText {
            get {
                return filterText;
            }
            set {
                // Only a change from off to on builds the picture box; switching off only clears
                // the flag.
                if (value != filterText) {
                    filterText = value;
                    if (filterText) {
                        searchPictureBox = new PictureBox();
                        // A square as tall as the client area, pinned to the right edge; OnResize
                        // keeps it there.
                        searchPictureBox.Location = new Point(ClientSize.Width - ClientSize.Height, 0);
                        searchPictureBox.Size = new Size(ClientSize.Height, ClientSize.Height);
                        searchPictureBox.TabIndex = 0;
                        searchPictureBox.TabStop = false;
                        searchPictureBox.Image = Resources.search2;
                        searchPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;

                        // Shows the hand cursor only when there is real text to clear.
                        searchPictureBox.MouseMove += (a, b) => {
                            if(!string.IsNullOrEmpty(Text) && !base.Text.Compare(Language.TypeToSearch, false)) {
                                searchPictureBox.Cursor = Cursors.Hand;
                            } else {
                                searchPictureBox.Cursor = Cursors.Default;
                            }
                        };

                        searchPictureBox.MouseLeave += (a, b) => {
                            searchPictureBox.Cursor = Cursors.Default;
                        };

                        // A click clears real search text; while the placeholder shows, it does
                        // nothing.
                        searchPictureBox.Click += (a, b) => {
                            if (!string.IsNullOrEmpty(Text) && !base.Text.Compare(Language.TypeToSearch, false)) {
                                Text = string.Empty;
                            }
                        };
                        Controls.Add(searchPictureBox);
                        // Starts in the placeholder state with the alert color and not filtering.
                        Text = Language.TypeToSearch;
                        ForeColor = ThemeColors.AlertColor;
                        isFiltering = false;
                    }
                }
            }
        }

        internal bool BlockNewline {
            get {
                return blockNewline;
            }
            set {
                blockNewline = value;
            }
        }

        internal bool AutoVSroll {
            get {
                return autoVScroll;
            }
            set {
                autoVScroll = value;
            }
        }

        internal bool AutoHSroll {
            get {
                return autoHScroll;
            }
            set {
                autoHScroll = value;
            }
        }

        internal bool BlockTextChanged {
            get {
                return blockTextChanged;
            }
        }

        protected override void OnMouseLeave(EventArgs e) {
            ResetClicks();
            base.OnMouseLeave(e);
        }

        protected override void OnLostFocus(EventArgs e) {
            ResetClicks();
            base.OnLostFocus(e);
        
            if (!filterText) {
                return;
            }
            // Raised while the placeholder is restored, so TextChanged listeners can skip this
            // change.
            blockTextChanged = true;
            // Empty text or the placeholder itself brings the placeholder back; any other text
            // stays and marks the box as filtering.
            if (string.IsNullOrEmpty(base.Text) || base.Text.Compare(Language.TypeToSearch, false)) {
                Text = Language.TypeToSearch;
                ForeColor = ThemeColors.AlertColor;
                isFiltering = false;
            } else {
                ForeColor = ThemeColors.ControlText;
                isFiltering = true;
            }
            blockTextChanged = false;
        }

        protected override void OnGotFocus(EventArgs e) {
            ResetClicks();
            base.OnGotFocus(e);

            if (!filterText) {
                return;
            }
            blockTextChanged = true;
            // Focus removes the placeholder so typing starts from empty; real text is kept.
            if (base.Text.Compare(Language.TypeToSearch, false)) {
                Text = string.Empty;
            }
            ForeColor = ThemeColors.ControlText;
            blockTextChanged = false;
        }

        protected override void OnTextChanged(EventArgs e) {
            // Set before base.OnTextChanged so listeners already see IsEdited; this also happens
            // for programmatic changes such as the placeholder.
            if(!ReadOnly && !isEdited) {
                IsEdited = true;
            }
            base.OnTextChanged(e);

            if (!filterText) {
                return;
            }

            // Shows the search image while the box is empty or shows the placeholder, and the stop
            // image once there is real text to clear.
            searchPictureBox.Image = (string.IsNullOrEmpty(base.Text) || base.Text.Compare(Language.TypeToSearch, false)) ? Resources.search2 : Resources.Stop;
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.Modifiers == Keys.None && e.KeyCode == Keys.Return) {
                // In a line-limited dialog box, Enter sends an "sclick" event for the dialog's
                // accept button instead of a newline.
                if (didTextbox && Multiline && blockNewline) {
                    // Return Key pressed and we don't want a newline
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    // The event is sent only when the form is a DialogForm whose accept button is
                    // a DialogButton; otherwise Enter is just swallowed.
                    var dlg = FindForm() as DialogForm;
                    if (dlg != null) {
                        var button = dlg.AcceptButton as DialogButton;
                        if (button != null) {
                            DialogItems.SendEvent(button.Name, dlg.Name, "sclick");
                        }
                    }
                }
                else {
                    // In any other box, Enter is refused when the lines already exceed what fits.
                    if (BlockChange(false)) {
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                    }
                }
            }

            // Both paste shortcuts are checked against the row limit, with the clipboard text put
            // in place of the selection.
            if ((e.Modifiers == Keys.Control && e.KeyCode == Keys.V) || (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Insert)) {
                if (BlockChange(true)) {
                    // A refused paste also deletes the current selection.
                    SelectedText = string.Empty;
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }

            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A) {
                e.Handled = true;
                e.SuppressKeyPress = true;
                // Uses Text, so while the placeholder shows the selection is empty.
                Select(0, Text.Length);
            }

            // Password boxes copy their full text through ClipBoard.Copy, whatever is selected.
            if (UseSystemPasswordChar && e.Modifiers == Keys.Control && e.KeyCode == Keys.C) {
                e.Handled = true;
                e.SuppressKeyPress = true;
                ClipBoard.Copy(Text, false);
            }

            base.OnKeyDown(e);
        }

        protected override void OnClick(EventArgs e) {
            // A click within DoubleClickTime of the last double click is the third click: it
            // selects everything and marks the next double click to be skipped.
            if (doubleclick && (DateTime.UtcNow - lastDoubleClick).TotalMilliseconds < SystemInformation.DoubleClickTime) {
                SelectAll();
                trippleClick = true;
            }
            else {
                base.OnClick(e);
            }
            // Every click ends the double-click window, so only the first click after a double
            // click can count as a third click.
            doubleclick = false;
        }

        protected override void OnDoubleClick(EventArgs e) {
            doubleclick = true;
            lastDoubleClick = DateTime.UtcNow;
            // The double click that follows a triple click does not raise the DoubleClick event.
            if (trippleClick) {
                trippleClick = false;
                return;
            }
            base.OnDoubleClick(e);
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            if (searchPictureBox != null) {
                searchPictureBox.Location = new Point(ClientSize.Width - ClientSize.Height, 0);
            }
        }

        /// <summary>
        /// Called on mouse leave and on losing or gaining focus, so older clicks can't combine with
        /// new ones into a triple click.
        /// </summary>
        private void ResetClicks() {
            trippleClick = false;
            doubleclick = false;
            lastDoubleClick = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns true when the change would need more rows than fit. It applies only to multiline
        /// boxes with didTextbox set, no vertical scroll bar and autoVScroll off; every other box
        /// returns false.
        /// </summary>
        private bool BlockChange(bool clipboard) {
            if (didTextbox) {
                if (Multiline) {
                    if (ScrollBars != ScrollBars.Vertical && ScrollBars != ScrollBars.Both && !autoVScroll) {
                        using (var graphics = CreateGraphics()) {
                            var font = Fonts.CreateFont(Font.Name, (int) Font.Size, Font.Style, graphics);
                            var hdc = graphics.GetHdc();
                            NativeMethods.SelectObject(hdc, font);

                            NativeMethods.GetTextMetrics(hdc, out var tm);
                            graphics.ReleaseHdc();

                            // Counts the rows that fit, rounded down: a 100-pixel client height
                            // with 16-pixel rows gives 6.
                            int maxLines = ClientSize.Height/tm.tmHeight;

                            if (clipboard) {
                                int pos = SelectionStart;
                                int len = SelectionLength;
                                // Builds the text as it would look after the paste, with the
                                // clipboard text replacing the selection at SelectionStart.
                                string text = Text.Remove(pos, len).Insert(pos, ClipBoard.GetAll());
                                // Each newline form counts as a break; Environment.NewLine is
                                // listed first so a CRLF pair counts once.
                                if (text.Split(new[] { Environment.NewLine, "\r", "\n"}, StringSplitOptions.None).Length > maxLines) {
                                    return true;
                                }
                            }
                            else {
                                // For Enter, the line count is compared before the newline is
                                // added.
                                if (Lines.Length > maxLines) {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
