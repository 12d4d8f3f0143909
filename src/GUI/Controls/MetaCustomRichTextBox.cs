/*
 * Presents one editing surface over up to three wrapped controls (an EditControl, a TextBoxBase
 * and a CustomRichTextBox), which are assigned through properties after construction. Each member
 * forwards to the first of them that is set: editControl wins whenever it is non-null. textBoxBase
 * is consulted only by the text, selection, line, position, focus and form members that check it.
 * Every other member falls straight through to customRichTextBox. Apart from zero padding and
 * margin, the panel keeps no state beyond these three references, so every read and write lands on
 * whichever wrapped control the order picks at that moment.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    internal class MetaCustomRichTextBox : Panel
    {
        /* Combines the EditControl and the CustomRichTextBox in one object
         * to allow for less code duplication and use the correct one when calling methods. */

        private CustomRichTextBox customRichTextBox;
        /// <summary>
        /// When non-null, this takes precedence over both other references in each member that
        /// checks it; null selects the fallback paths.
        /// </summary>
        private EditControl editControl;
        /// <summary>
        /// Second choice, used only by members that test it explicitly; members without that test
        /// go from editControl straight to customRichTextBox even when this is set.
        /// </summary>
        private TextBoxBase textBoxBase;

        /// <summary>
        /// Zero padding and margin so the panel itself adds no spacing in layout.
        /// </summary>
        internal MetaCustomRichTextBox()
        {
            Padding = new Padding(0);
            Margin = new Padding(0);
        }
        /// <summary>
        /// Write-only; this is the last fallback, and most members dereference it without a null
        /// check whenever editControl is null, so it must be assigned for those paths.
        /// </summary>
        internal CustomRichTextBox CustomRichTextBox  { set { customRichTextBox = value; } }
        internal EditControl EditControl
        {
            get { return editControl; }
            set { editControl = value; }
        }
        internal TextBoxBase TextBoxBase { get { return textBoxBase; } set { textBoxBase = value; } }

        /// <summary>
        /// Hides the panel's inherited Font rather than overriding it, so only code holding a
        /// MetaCustomRichTextBox reference reaches this version; BackColor, ForeColor, Focus,
        /// FindForm and PointToScreen below hide their inherited counterparts the same way.
        /// </summary>
        internal Font Font
        {
            get
            {
                if (editControl != null)
                {
                    // Builds a new Font on each read from the edit control's name, size and style
                    // parts, so each read returns a separate instance owned by the caller.
                    return new Font(editControl.MessageFont, editControl.MessageFontSize,editControl.MessageFontStyle);
                }
                return customRichTextBox.Font;
            }
            set
            {
                if (editControl != null)
                {
                    // The cast truncates the point size: a 10.5 pt font is passed on as 10.
                    editControl.CreateFont(value.Name, (int)value.Size, value.Style);
                }
                else
                {
                    customRichTextBox.Font = value;
                }
            }
        }

        /// <summary>
        /// Colors never consult textBoxBase; with editControl null they always go to
        /// customRichTextBox.
        /// </summary>
        internal Color BackColor
        {
            get
            {
                if (editControl != null)
                {
                    return editControl.BackColor;
                }
                return customRichTextBox.BackColor;
            }
            set
            {
                if (editControl != null)
                {
                    editControl.BackColor = value;
                }
                else
                {
                    customRichTextBox.BackColor = value;
                }
            }
        }

        internal Color ForeColor
        {
            get
            {
                if (editControl != null)
                {
                    return editControl.ForeColor;
                }
                return customRichTextBox.ForeColor;
            }
            set
            {
                if (editControl != null)
                {
                    editControl.ForeColor = value;
                }
                else
                {
                    customRichTextBox.ForeColor = value;
                }
            }
        }

        /// <summary>
        /// Read-only and follows the full three-way order, so a textBoxBase size is reported even
        /// when customRichTextBox is unset.
        /// </summary>
        internal Size ControlSize
        {
            get
            {
                if (editControl != null)
                {
                    return editControl.Size;
                }
                if (textBoxBase != null)
                {
                    return textBoxBase.Size;
                }
                return customRichTextBox.Size;
            }
        }

        /// <summary>
        /// True only when textBoxBase is set and docked to the top; editControl and
        /// customRichTextBox never count, whatever their dock.
        /// </summary>
        internal bool IsTopicBox
        {
            get { return textBoxBase != null && textBoxBase.Dock == DockStyle.Top; }
        }

        /// <summary>
        /// Ignores editControl entirely: textBoxBase decides if it is set, otherwise
        /// customRichTextBox, and the result is false when neither is set, so a wrapper backed only
        /// by editControl reports false.
        /// </summary>
        internal bool ReadOnly
        {
            get
            {
                if (textBoxBase != null)
                {
                    return textBoxBase.ReadOnly;
                }
                return customRichTextBox != null && customRichTextBox.ReadOnly;
            }
        }

        /// <summary>
        /// No textBoxBase branch; with editControl null the flag is read from and written to
        /// customRichTextBox.
        /// </summary>
        internal bool IsEdited
        {
            get
            {
                if (editControl != null)
                {
                    return editControl.IsEdited;
                }
                return customRichTextBox.IsEdited;
            }
            set
            {
                if (editControl != null)
                {
                    editControl.IsEdited = value;
                }
                else
                {
                    customRichTextBox.IsEdited = value;
                }
            }
        }

        /// <summary>
        /// Full text of whichever control wins the editControl, textBoxBase, customRichTextBox
        /// order; the setter writes to that same control.
        /// </summary>
        internal string RealText
        {
            get
            {
                if (editControl != null)
                {
                    return editControl.Text;
                }
                if (textBoxBase != null)
                {
                    return textBoxBase.Text;
                }
                return customRichTextBox.Text;
            }
            set
            {
                if (editControl != null)
                {
                    editControl.Text = value;
                }
                else if (textBoxBase != null)
                {
                    textBoxBase.Text = value;
                }
                else
                {
                    customRichTextBox.Text = value;
                }
            }
        }

        internal int TextLength
        {
            get
            {
                if (editControl != null)
                {
                    return editControl.TextLength;
                }
                if (textBoxBase != null)
                {
                    return textBoxBase.TextLength;
                }
                return customRichTextBox.TextLength;
            }
        }

        /// <summary>
        /// With editControl set, reads return false and writes are dropped, so wrapping can only be
        /// changed on customRichTextBox.
        /// </summary>
        internal bool WordWrap
        {
            get { return editControl == null && customRichTextBox.WordWrap; }
            set
            {
                if (editControl == null)
                {
                    customRichTextBox.WordWrap = value;
                }
            }
        }

        /// <summary>
        /// The getter tests for null first but picks the same control as the setter; textBoxBase is
        /// never consulted for either scroll position.
        /// </summary>
        internal int VerticalScrollPos
        {
            get
            {
                if (editControl == null)
                {
                    return customRichTextBox.VerticalScrollPos;
                }
                return editControl.VerticalScrollPos;
            }
            set
            {
                if (editControl != null)
                {
                    editControl.VerticalScrollPos = value;
                }
                else
                {
                    customRichTextBox.VerticalScrollPos = value;
                }
            }
        }
        internal int HorizontalScrollPos
        {
            get
            {
                if (editControl == null)
                {
                    return customRichTextBox.HorizontalScrollPos;
                }
                return editControl.HorizontalScrollPos;
            }
            set
            {
                if (editControl != null)
                {
                    editControl.HorizontalScrollPos = value;
                }
                else
                {
                    customRichTextBox.HorizontalScrollPos = value;
                }
            }
        }
        /// <summary>
        /// SelectionLength, SelectionStart, SelectedText and Select share the three-way order, so a
        /// start set and a length set afterwards land on the same control as long as the references
        /// do not change in between.
        /// </summary>
        internal int SelectionLength
        {
            get
            {
                if (editControl != null)
                {
                    return editControl.SelectionLength;
                }
                if (textBoxBase != null)
                {
                    return textBoxBase.SelectionLength;
                }
                return customRichTextBox.SelectionLength;
            }
            set
            {
                if (editControl != null)
                {
                    editControl.SelectionLength = value;
                }
                else if (textBoxBase != null)
                {
                    textBoxBase.SelectionLength = value;
                }
                else
                {
                    customRichTextBox.SelectionLength = value;
                }
            }
        }

        internal int SelectionStart
        {
            get
            {
                if (editControl != null)
                {
                    return editControl.SelectionStart;
                }
                if (textBoxBase != null)
                {
                    return textBoxBase.SelectionStart;
                }
                return customRichTextBox.SelectionStart;
            }
            set
            {
                if (editControl != null)
                {
                    editControl.SelectionStart = value;
                }
                else if (textBoxBase != null)
                {
                    textBoxBase.SelectionStart = value;
                }
                else
                {
                    customRichTextBox.SelectionStart = value;
                }
            }
        }

        internal string SelectedText
        {
            get
            {
                if (editControl != null)
                {
                    return editControl.SelectedText;
                }
                if (textBoxBase != null)
                {
                    return textBoxBase.SelectedText;
                }
                return customRichTextBox.SelectedText;
            }
            set
            {
                if (editControl != null)
                {
                    editControl.SelectedText = value;
                }
                else if (textBoxBase != null)
                {
                    textBoxBase.SelectedText = value;
                }
                else
                {
                    customRichTextBox.SelectedText = value;
                }
            }
        }

        internal string[] Lines
        {
            get
            {
                if (editControl != null)
                {
                    return editControl.Lines;
                }
                if (textBoxBase != null)
                {
                    return textBoxBase.Lines;
                }
                return customRichTextBox.Lines;
            }
        }

        /// <summary>
        /// Undo and redo availability come only from editControl or customRichTextBox; textBoxBase
        /// is skipped here, as it is in Undo, Redo and ResetUndo.
        /// </summary>
        internal bool CanUndo
        {
            get
            {
                if (editControl == null)
                {
                    return customRichTextBox.CanUndo;
                }
                return editControl.CanUndo;
            }
        }

        internal bool CanRedo
        {
            get
            {
                if (editControl == null)
                {
                    return customRichTextBox.CanRedo;
                }
                return editControl.CanRedo;
            }
        }

        /// <summary>
        /// One of only two members, with ReadOnly, that null-checks customRichTextBox: when no
        /// control is set it returns Point.Empty instead of throwing.
        /// </summary>
        internal Point GetPositionFromCharIndex(int index)
        {
            if (editControl != null)
            {
                return editControl.GetPositionFromCharIndex(index);
            }
            if (textBoxBase != null)
            {
                return textBoxBase.GetPositionFromCharIndex(index);
            }
            if (customRichTextBox != null)
            {
                return customRichTextBox.GetPositionFromCharIndex(index);
            }
            return Point.Empty;
        }

        /// <summary>
        /// c is a character index, looked up in the same three-way order.
        /// </summary>
        internal int GetLineFromCharIndex(int c)
        {
            if (editControl != null)
            {
                return editControl.GetLineFromCharIndex(c);
            }

            if (textBoxBase != null)
            {
                return textBoxBase.GetLineFromCharIndex(c);
            }

            return customRichTextBox.GetLineFromCharIndex(c);
        }

        internal int GetFirstCharIndexFromLine(int line)
        {
            if (editControl != null)
            {
                return editControl.GetFirstCharIndexFromLine(line);
            }
            if (textBoxBase != null)
            {
                return textBoxBase.GetFirstCharIndexFromLine(line);
            }
            // Any exception from customRichTextBox, including the null reference raised when it is
            // unset, is caught and returned as -1, so callers must read -1 as no such line; the
            // editControl and textBoxBase paths have no such guard.
            try
            {
                return customRichTextBox.GetFirstCharIndexFromLine(line);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// The format argument reaches only customRichTextBox; editControl pastes through its own
        /// Paste with no format.
        /// </summary>
        internal void Paste(DataFormats.Format dataFormats)
        {
            if (editControl != null)
            {
                editControl.Paste();
            }
            else
            {
                customRichTextBox.Paste(dataFormats);
            }
        }

        internal void Copy()
        {
            if (editControl != null)
            {
                editControl.Copy();
            }
            else
            {
                customRichTextBox.Copy();
            }
        }

        internal void Cut()
        {
            if (editControl != null)
            {
                editControl.Cut();
            }
            else
            {
                customRichTextBox.Cut();
            }
        }

        /// <summary>
        /// Reports true for any format as soon as editControl is set, without asking it; only
        /// customRichTextBox is actually queried.
        /// </summary>
        internal bool CanPaste(DataFormats.Format dataFormats)
        {
            return editControl != null || customRichTextBox.CanPaste(dataFormats);
        }

        internal void Undo()
        {
            if (editControl != null)
            {
                editControl.Undo();
            }
            else
            {
                customRichTextBox.Undo();
            }
        }

        internal void Redo()
        {
            if (editControl != null)
            {
                editControl.Redo();
            }
            else
            {
                customRichTextBox.Redo();
            }
        }

        internal void ResetUndo()
        {
            if (editControl != null)
            {
                editControl.ResetUndo();
            }
            else
            {
                customRichTextBox.ResetUndo();
            }
        }

        /// <summary>
        /// Unlike Select below, SelectAll has no textBoxBase branch; with editControl null it
        /// selects in customRichTextBox.
        /// </summary>
        internal void SelectAll()
        {
            if (editControl != null)
            {
                editControl.SelectAll();
            }
            else
            {
                customRichTextBox.SelectAll();
            }
        }

        internal void Select(int start, int len)
        {
            if (editControl != null)
            {
                editControl.Select(start, len);
            }
            else if (textBoxBase != null)
            {
                textBoxBase.Select(start, len);
            }
            else
            {
                customRichTextBox.Select(start, len);
            }
        }

        /// <summary>
        /// StartRepaint and StopRepaint are meant as a pair and go to the same control only while
        /// the references stay unchanged, so a swap between the two calls would send them to
        /// different controls.
        /// </summary>
        internal void StartRepaint()
        {
            if (editControl != null)
            {
                editControl.StartRepaint();
            }
            else
            {
                customRichTextBox.StartRepaint();
            }
        }

        internal void StopRepaint()
        {
            if (editControl != null)
            {
                editControl.StopRepaint();
            }
            else
            {
                customRichTextBox.StopRepaint();
            }
        }

        internal void Clear()
        {
            if (editControl != null)
            {
                editControl.Clear();
            }
            else
            {
                customRichTextBox.Clear();
            }
        }

        /// <summary>
        /// Does nothing when editControl is set; only customRichTextBox gets an explicit
        /// text-changed trigger.
        /// </summary>
        internal void TriggerTextChanged()
        {
            if (editControl == null)
            {
                customRichTextBox.TriggerTextChanged();
            }
        }

        /// <summary>
        /// The four scroll commands skip textBoxBase and go to editControl, or else to
        /// customRichTextBox.
        /// </summary>
        internal void ScrollPageUp()
        {
            if (editControl != null)
            {
                editControl.ScrollPageUp();
            }
            else
            {
                customRichTextBox.ScrollPageUp();
            }
        }

        internal void ScrollPageDown()
        {
            if (editControl != null)
            {
                editControl.ScrollPageDown();
            }
            else
            {
                customRichTextBox.ScrollPageDown();
            }
        }

        internal void ScrollUp()
        {
            if (editControl != null)
            {
                editControl.ScrollUp();
            }
            else
            {
                customRichTextBox.ScrollUp();
            }
        }

        internal void ScrollDown()
        {
            if (editControl != null)
            {
                editControl.ScrollDown();
            }
            else
            {
                customRichTextBox.ScrollDown();
            }
        }

        /// <summary>
        /// start and end bound the search on the chosen control; with editControl null the search
        /// runs in customRichTextBox even if textBoxBase is set.
        /// </summary>
        internal int Find(String str, int start, int end, RichTextBoxFinds options)
        {
            if (editControl != null)
            {
                return editControl.Find(str, start, end, options);
            }
            return customRichTextBox.Find(str, start, end, options);
        }

        /// <summary>
        /// Hides Control.Focus and returns nothing, so the caller cannot learn whether focus was
        /// taken; it focuses the wrapped control, not the panel.
        /// </summary>
        internal void Focus()
        {
            if (editControl != null)
            {
                editControl.Focus();
            }
            else if (textBoxBase != null)
            {
                textBoxBase.Focus();
            }
            else
            {
                customRichTextBox.Focus();
            }
        }

        /// <summary>
        /// Appends through editControl or customRichTextBox only; textBoxBase is not written here.
        /// </summary>
        internal void AppendText(String text)
        {
            if (editControl != null)
            {
                editControl.AppendText(text);
            }
            else
            {
                customRichTextBox.AppendText(text);
            }
        }

        /// <summary>
        /// Asks the chosen wrapped control for its form instead of walking up from the panel
        /// itself.
        /// </summary>
        internal new Form FindForm()
        {
            if (editControl != null)
            {
                return editControl.FindForm();
            }
            if (textBoxBase != null)
            {
                return textBoxBase.FindForm();
            }
            return customRichTextBox.FindForm();
        }

        /// <summary>
        /// Converts p from the chosen wrapped control's client coordinates, not the panel's, so
        /// pass points measured in that control, such as those from GetPositionFromCharIndex.
        /// </summary>
        internal Point PointToScreen(Point p)
        {
            if (editControl != null)
            {
                return editControl.PointToScreen(p);
            }
            if (textBoxBase != null)
            {
                return textBoxBase.PointToScreen(p);
            }
            return customRichTextBox.PointToScreen(p);
        }
    }
}
