/*
 * Extends the platform RichTextBox into an editor box for docked input and topic bars and for
 * script editing windows. It reads text and length through rich-edit messages, drives scrolling
 * through native scroll calls, and draws a custom border by shrinking the non-client area in
 * WmNccalcsize and painting the freed strip in PaintBorder. When CustomUndo is on, an undo stack
 * replaces the built-in one: OnTextChanged calls Save, which pushes the previous snapshot, while
 * Undo and Redo move the undoCount cursor through undoHistory. OnKeyDown adds space-based
 * indenting, paste as plain text, selection wrapping and suppression of keys not bound to global
 * shortcuts. IsEdited compares the text against a baseline and raises OnEdited and OnUnEdited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.Utils;
using NativeConstants = ZensaLix.GUI.Controls.WindowsMessages;
using ShortcutFunction = ZensaLix.Options.Shortcuts.GlobalShortcutsEnum;

namespace ZensaLix.GUI.Controls
{
    /// <summary>Custom RichTextBox.</summary>
    internal class CustomRichTextBox : RichTextBox
    {
        #region UndoItem Class

        /// <summary>
        /// Snapshot of the editor state that undo and redo restore: the text, the caret index and
        /// the vertical scroll position. Its fields stay writable because currentUndoItem is
        /// updated in place by UpdateLastItem and Save.
        /// </summary>
        private sealed class UndoItem
        {
            #region Public Variables

            internal string Text;
            internal int Pos;
            internal int ScrollPos;

            #endregion

            #region Constructor

            /// <summary>
            /// The arguments come in the order text, scroll position, caret position, which differs
            /// from the field order; every call in Save and ResetUndo passes them in that order.
            /// </summary>
            internal UndoItem(string text, int scrollPos, int pos)
            {
                Text = text;
                ScrollPos = scrollPos;
                Pos = pos;
            }

            #endregion
        }

        #endregion

        #region Internal Events

        /// <summary>Called when the user edits the control.</summary>
        internal event EventHandler OnEdited;

        /// <summary>Called when the control is set to not edited.</summary>
        internal event EventHandler OnUnEdited;

        #endregion

        #region Variables

        /// <summary>If the user is undoing.</summary>
        private bool undoing;

        /// <summary>If the user is redoing.</summary>
        private bool redoing;

        /// <summary>Current undo item.</summary>
        private UndoItem currentUndoItem = new UndoItem(string.Empty, 0, 0);

        /// <summary>undo/redo items.</summary>
        private readonly List<UndoItem> undoHistory = new List<UndoItem>();

        /// <summary>The position in the undo history, or how many undos we have done.</summary>
        private int undoCount;

        /// <summary>If the window has text that has been edited.</summary>
        private bool isEdited;

        /// <summary>To block the textbox from editing.</summary>
        private bool blockEdit;

        /// <summary>If this edit box enforces using spaces instead of tabs.</summary>
        private bool useSpaces;

        /// <summary>Rectangle.</summary>
        private NativeMethods.Rect borderRect;

        /// <summary>Border color.</summary>
        private Color borderColor;

        /// <summary>Last known selection committed.</summary>
        private int lastSelection;

        /// <summary>Direction we are selecting text.</summary>
        private bool selectionDirection = true;

        /// <summary>The content height.</summary>
        private int contentHeight;

        /// <summary>Block undo.</summary>
        private bool blockUndo;

        /// <summary>The original string.</summary>
        private string orgstring = string.Empty;

        /// <summary>If we are using a custom undo.</summary>
        private bool customUndo;

        /// <summary>Used for pushing the last right click the functions that need it.</summary>
        private Point lastClick = Point.Empty;

        /// <summary>If this control has syntax highlighting.</summary>
        private bool syntaxHighlight;

        /// <summary>Stores the original mask from re-enabling events.</summary>
        private IntPtr eventMask;

        /// <summary>Block ondid events.</summary>
        private bool blockDid;

        /// <summary>If this box is RTF5.</summary>
        private bool rtf5;

        /// <summary>Used when we need to use rtf5.</summary>
        private bool useRtf5;

        /// <summary>If we redraw the background with the control backcolor.</summary>
        private bool useControlBackColor;

        #endregion

        #region Constructor

        /// <summary>Default Constructor.</summary>
        internal CustomRichTextBox()
        {
            // Drag and drop starts enabled; the ReadOnlyChanged handler then keeps it matched to
            // ReadOnly, but only once ReadOnly changes after construction.
            EnableAutoDragDrop = true;
            ReadOnlyChanged += OnReadOnlyChanged;
        }

        #endregion


        #region Overrides

        // Originally to fix https://connect.microsoft.com/VisualStudio/feedback/details/776560/visual-glitch-in-docking-tool-window-remains-white-when-changing-between-light-and-dark-colors
        public override Color BackColor
        {
            get => base.BackColor;
            set
            {
                // Compared before the base setter runs, because afterwards base.BackColor already
                // equals value.
                var backColorChanged = value != base.BackColor;
                base.BackColor = value;
                // Only an actual change of colour on a box docked to the top or bottom triggers
                // the one-pixel width nudge, so setting the same colour again does not resize
                // anything.
                if (backColorChanged)
                    // (Top or Bottom docking window with background changed) cause the window to refresh
                    if (Dock == DockStyle.Top || Dock == DockStyle.Bottom)
                        Size = new Size(Width + 1, Height);
            }
        }

        /// <summary>Gets the Text of the RTB.</summary>
        public override string Text
        {
            [DebuggerStepThrough] get
            {
                // Under Wine, off Windows (Mono's control answers no EM_GETTEXTEX), or before the
                // handle exists (Mono reads Text while creating it), the base property is returned;
                // elsewhere the text is fetched with EM_GETTEXTEX in code page 1200.
                if (Sysinfo.Wine || !IsHandleCreated || Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return base.Text;
                // First pass: asks the control how long its text is in codepage 1200, so that the
                // buffer for the text request below can be sized.
                var getTextLengthExS = new NativeMethods.GETTEXTLENGTHEX
                {
                    flags = 4,
                    codepage = 1200 //Unicode Codepage
                };
                var stringLength =
                    NativeMethods.SendMessage(Handle, (int) NativeMethods.Msgs.EM_GETTEXTLENGTHEX, ref getTextLengthExS, 0);

                // cb is a byte count: two bytes for each UTF-16 character plus two for the
                // terminator. For example, a 10-character text gives (10 + 1) * 2 = 22 bytes.
                var getTextExS = new NativeMethods.GETTEXTEX
                {
                    cb = (stringLength + 1) * 2,
                    flags = (uint) NativeMethods.GetTextModes.GT_DEFAULT,
                    codepage = 1200  //Unicode Codepage
                };

                //Prepare the StringBuilder buffer
                var message = new System.Text.StringBuilder(getTextExS.cb);
                // The builder's capacity is cb characters, which is more than the byte-based size
                // needs, so the reply always fits.
                NativeMethods.SendMessage(Handle, (int) NativeMethods.Msgs.EM_GETTEXTEX, ref getTextExS, message);

                return message.ToString();
            }
            set
            {
                // blockDid is raised only for the length of this programmatic assignment and is
                // visible to other code through BlockDid.
                blockDid = true;
                base.Text = value;
                blockDid = false;
                // With edit tracking in use, text set from code becomes the new baseline, so
                // TriggerTextChanged does not report it as a user edit.
                if (OnEdited != null)
                    orgstring = base.Text;
            }
        }

        /// <summary>Gets actual text length.</summary>
        public override int TextLength
        {
            get
            {
                // Off Windows Mono's control answers no EM_GETTEXTLENGTHEX, as for Text.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return base.TextLength;
                // Same length query as the Text getter but with the default flags; the result is
                // in UTF-16 characters because of codepage 1200.
                var getTextLengthExS = new NativeMethods.GETTEXTLENGTHEX
                {
                    flags = (uint)NativeMethods.GetTextLengthFlags.GTL_DEFAULT,
                    codepage = 1200 //Unicode Codepage
                };
                return NativeMethods.SendMessage(Handle, (int)NativeMethods.Msgs.EM_GETTEXTLENGTHEX, ref getTextLengthExS, 0);
            }
        }

        /// <summary>Gets or sets if the CustomRTB uses ControlBackColor for its background.</summary>
        internal bool UseControlBackColor
        {
            [DebuggerStepThrough] get => useControlBackColor;
            [DebuggerStepThrough] set => useControlBackColor = value;
        }

        /// <summary>Gets if richedit50 is being used.</summary>
        internal bool Rtf5
        {
            [DebuggerStepThrough] get => rtf5;
        }

        /// <summary>Sets if we can try using richedit50.</summary>
        internal bool UseRtf5
        {
            [DebuggerStepThrough] get => useRtf5;
            [DebuggerStepThrough] set => useRtf5 = value;
        }

        /// <summary>Get's a list of every wrapped line that is currently displayed on the senders richtextbox.</summary>
        internal List<string> WrappedLines
        {
            // Splits the text at the control's display line starts, so a wrapped paragraph yields
            // one entry per visual line. For example, "abc def" wrapped after the space gives "abc
            // " and "def". An empty box yields a single empty string.
            [DebuggerStepThrough] get
            {
                var text = Text;
                var outputs = new List<string>();
                var moreLines = true;
                var lineIndex = 1;
                var lineStart = 0;
                while (moreLines)
                {
                    var charidx = GetFirstCharIndexFromLine(lineIndex);
                    if (charidx != -1)
                    {
                        outputs.Add(text.Substring(lineStart, charidx - lineStart));
                        lineStart = charidx;
                        lineIndex++;
                    }
                    else
                    {
                        // Whatever follows the last found line start goes into the final entry,
                        // which may be empty when the text ends at a line break.
                        outputs.Add(text.Substring(lineStart, text.Length - lineStart));
                        // last line
                        moreLines = false;
                    }
                }
                return outputs;
            }
        }

        #endregion

        #region Scroll Handling

        /// <summary>Gets/sets the vertical scroll position.</summary>
        internal int VerticalScrollPos
        {
            [DebuggerStepThrough]
            get
            {
                try
                {
                    // cbSize must hold the struct size or the scroll-info call rejects the
                    // structure; only nPos is read back from it.
                    var si = new NativeMethods.SCROLLINFO();
                    si.cbSize = Marshal.SizeOf(typeof(NativeMethods.SCROLLINFO));
                    si.fMask = 4;
                    // Failure of GetScrollInfo and any exception both give 0, so callers cannot
                    // tell "top" apart from "unknown".
                    return !NativeMethods.GetScrollInfo(Handle, 1, ref si) ? 0 : si.nPos;
                }
                catch (Exception ex)
                {
                    Utils.Tools.SDebug("VerticalScrollPos get: " + ex.Message);
                }
                return 0;
            }
            [DebuggerStepThrough]
            set
            {
                try
                {
                    // The set path first moves the scroll bar with SetScrollInfo and then sends
                    // WM_VSCROLL, so that the text itself scrolls to match the bar.
                    var si = new NativeMethods.SCROLLINFO();
                    si.cbSize = Marshal.SizeOf(typeof(NativeMethods.SCROLLINFO));
                    si.fMask = 4;
                    si.nPos = value;
                    NativeMethods.SetScrollInfo(Handle, 1, ref si, true);

                    // The target position goes in the high word of wParam and the fixed code 5 in
                    // the low word. For example, nPos 3 gives 0x00030005.
                    NativeMethods.SendMessage(Handle, NativeMethods.WM_VSCROLL, new IntPtr(0x00010000 * si.nPos + 5), IntPtr.Zero);
                }
                catch (Exception ex)
                {
                    Utils.Tools.SDebug("VerticalScrollPos set: " + ex.Message);
                }
            }
        }

        /// <summary>Gets/sets the horizontal scroll position.</summary>
        internal int HorizontalScrollPos
        {
            [DebuggerStepThrough]
            get
            {
                try
                {
                    // Mirrors VerticalScrollPos, passing bar 0 to GetScrollInfo instead of 1; it
                    // also returns 0 on failure.
                    var si = new NativeMethods.SCROLLINFO();
                    si.cbSize = Marshal.SizeOf(typeof(NativeMethods.SCROLLINFO));
                    si.fMask = 4;
                    return !NativeMethods.GetScrollInfo(Handle, 0, ref si) ? 0 : si.nPos;
                }
                catch (Exception ex)
                {
                    Utils.Tools.SDebug("HorizontalScrollPos get: " + ex.Message);
                }
                return 0;
            }
            [DebuggerStepThrough]
            set
            {
                try
                {
                    var si = new NativeMethods.SCROLLINFO();
                    si.cbSize = Marshal.SizeOf(typeof(NativeMethods.SCROLLINFO));
                    si.fMask = 4;
                    si.nPos = value;
                    NativeMethods.SetScrollInfo(Handle, 0, ref si, true);

                    // As in the vertical setter, position 7 is sent as 0x00070005 with WM_HSCROLL.
                    NativeMethods.SendMessage(Handle, NativeMethods.WM_HSCROLL, new IntPtr(0x00010000 * si.nPos + 5), IntPtr.Zero);
                }
                catch (Exception ex)
                {
                    Utils.Tools.SDebug("HorizontalScrollPos set: " + ex.Message);
                }
            }
        }

        #endregion

        #region Internal Properties


        /// <summary>Allows ondid to be blocked.</summary>
        internal bool BlockDid
        {
            // The Text setter raises this flag around programmatic assignments; the property lets
            // other code read the flag or set it for its own operations.
            [DebuggerStepThrough] get => blockDid;
            [DebuggerStepThrough] set => blockDid = value;
        }

        /// <summary>Sets border brush color.</summary>
        internal Color BorderColor
        {
            [DebuggerStepThrough]
            set
            {
                // The old colour is kept so that the border is repainted only when the colour
                // really changes.
                var oldBorderColor = borderColor;
                borderColor = value;
                // PaintBorder does nothing unless the box is docked to the top or bottom, so for
                // other boxes the new colour only takes effect on a later paint.
                if (oldBorderColor != borderColor)
                    PaintBorder();
            }
        }

        /// <summary>If syntax highlighting is on.</summary>
        internal bool SyntaxHighlight
        {
            [DebuggerStepThrough] get => syntaxHighlight;
            [DebuggerStepThrough]
            set
            {
                // Assigning the current value does nothing; a real change invalidates the control
                // so that it repaints.
                if (value == syntaxHighlight)
                    return;
                syntaxHighlight = value;
                Invalidate();
            }
        }

        /// <summary>Enable/Disable custom undo/redo.</summary>
        internal bool CustomUndo
        {
            [DebuggerStepThrough] get => customUndo;
            [DebuggerStepThrough]
            set
            {
                // Turning custom undo off clears both the custom history and the control's own
                // undo buffer. Turning it on keeps the existing current item, which starts as
                // empty text at position 0 unless ResetUndo has run since.
                customUndo = value;
                if (!customUndo)
                    ResetUndo();
            }
        }

        /// <summary>Block undo. useful for reseting text when no undo is needed</summary>
        internal bool BlockUndo
        {
            [DebuggerStepThrough] get => blockUndo;
            [DebuggerStepThrough]
            set
            {
                // While set, Save records nothing and PaintBorder also returns early, so the
                // border is not redrawn either.
                blockUndo = value;
            }
        }

        /// <summary>Gets the content height.</summary>
        internal int ContentHeight
        {
            [DebuggerStepThrough]
            get
            {
                // Holds the height from the last OnContentsResized; while that is still 0,
                // PreferredHeight is returned instead.
                if (contentHeight != 0)
                    return contentHeight;
                return PreferredHeight;
            }
        }

        /// <summary>Sets using spaces instead of tabs.</summary>
        internal bool UseSpaces
        {
            // Write-only switch for the space-based editing keys in OnKeyDown and for caret
            // tracking in OnSelectionChanged.
            [DebuggerStepThrough] set => useSpaces = value;
        }

        /// <summary>Gets whether this control has text that was edited.</summary>
        internal bool IsEdited
        {
            [DebuggerStepThrough] get => isEdited;
            [DebuggerStepThrough]
            set
            {
                // Events fire on every assignment, even when the value does not change;
                // TriggerTextChanged avoids repeats by assigning only on a transition.
                isEdited = value;

                // Clearing the flag takes the current text as the new baseline that later edits
                // are compared with.
                if (!isEdited)
                    orgstring = Text;
                if (isEdited && OnEdited != null)
                    OnEdited(this, EventArgs.Empty);
                if (!isEdited && OnUnEdited != null)
                    OnUnEdited(this, EventArgs.Empty);
            }
        }

        /// <summary>Right mouse click point.</summary>
        internal Point LastClick
        {
            // Set by a right click in OnMouseDown or by Ctrl+Space in OnKeyDown; it is in client
            // coordinates.
            [DebuggerStepThrough] get => lastClick;
        }

        /// <summary>Gets if we have something undoable or not.</summary>
        internal bool CanUndo
        {
            [DebuggerStepThrough]
            get
            {
                if (!customUndo)
                    return base.CanUndo;
                // undoHistory.Count - undoCount - 1 is the entry the next undo would restore after
                // the first step. For example, with two entries and undoCount 0 the index is 1, so
                // undo is possible; with undoCount 2 the index is -1, so it is not.
                var index = undoHistory.Count - undoCount - 1;
                return index > -1 && index < undoHistory.Count && undoHistory.Count > 0;
            }
        }


        /// <summary>Gets if we have something Redo-able or not.</summary>
        internal bool CanRedo
        {
            [DebuggerStepThrough]
            get
            {
                if (!customUndo)
                    return base.CanRedo;
                // With two entries after one undo (undoCount 2) the index is 2 - 2 + 1 = 1, so
                // redo is allowed. After that redo (undoCount 1) it is 2, which is past the end,
                // so redo is refused.
                var index = undoHistory.Count - undoCount + 1;
                return index > -1 && index < undoHistory.Count && undoHistory.Count > 0;
            }
        }

        #endregion

        #region Internal Functions

        /// <summary>Updates the text color of all open fonts.</summary>
        internal static void UpdateFontColors()
        {
            // Each editor window on the main form that currently exists refreshes its font
            // colours; windows that are null are skipped.
            if (Options.Options.MainForm.EditAliases != null)
                Options.Options.MainForm.EditAliases.UpdateFontsColors();
            if (Options.Options.MainForm.EditMenus != null)
                Options.Options.MainForm.EditMenus.UpdateFontsColors();
            if (Options.Options.MainForm.EditNicklistButtons != null)
                Options.Options.MainForm.EditNicklistButtons.UpdateFontsColors();
            if (Options.Options.MainForm.EditPlugins != null)
                Options.Options.MainForm.EditPlugins.UpdateFontsColors();
            if (Options.Options.MainForm.EditNp != null)
                Options.Options.MainForm.EditNp.UpdateFontsColors();
            if (Options.Options.MainForm.EditQuits != null)
                Options.Options.MainForm.EditQuits.UpdateFontsColors();
            if (Options.Options.MainForm.EditScripts != null)
                Options.Options.MainForm.EditScripts.UpdateFontsColors();
            if (Options.Options.MainForm.EditSlaps != null)
                Options.Options.MainForm.EditSlaps.UpdateFontsColors();
            if (Options.Options.MainForm.EditVars != null)
                Options.Options.MainForm.EditVars.UpdateFontsColors();
            if (Options.Options.MainForm.EditUsers != null)
                Options.Options.MainForm.EditUsers.UpdateFontsColors();
        }

        /// <summary>Globally handled undo logic. Used when customUndo is true.</summary>
        internal void Undo()
        {
            // Without custom undo, the request goes to the control's own single-buffer undo.
            if (!customUndo)
            {
                base.Undo();
                return;
            }
            if (!CanUndo) return;

            undoCount++;
            var index = undoHistory.Count - undoCount;
            // The first undo after edits (undoCount going from 0 to 1) first saves the live text
            // as the newest entry, so that redo can come back to it.
            if (index == undoHistory.Count - 1)
            {
                //Save current
                Save(Text);
                // Save resets undoCount to 0, so adding two moves past the just-saved live state
                // to the state before it. For example: history [A], live text B. Save makes it
                // [A,B], undoCount becomes 2, index 0, and A is restored.
                undoCount++;
                undoCount++;
                index = undoHistory.Count - undoCount;
            }
            // undoing stops the Text assignment's OnTextChanged from calling Save and pushing the
            // restored text as a new edit.
            undoing = true;
            Text = undoHistory[index].Text;
            SelectionStart = undoHistory[index].Pos;
            // Scroll is restored last, so the saved position overrides any scrolling that setting
            // SelectionStart causes.
            VerticalScrollPos = undoHistory[index].ScrollPos;
            undoing = false;
        }

        /// <summary>Globally handled redo logic. Used when customUndo is true.</summary>
        internal void Redo()
        {
            if (!customUndo)
            {
                base.Redo();
                return;
            }

            if (!CanRedo) return;

            // redoing keeps Save from recording the restored text, as undoing does in Undo.
            redoing = true;

            undoCount--;
            // After decrementing, Count - undoCount is the entry just after the one shown. For
            // example, with [A,B] and undoCount 2 this becomes 1, which is B.
            var index = undoHistory.Count - undoCount;

            Text = undoHistory[index].Text;
            SelectionStart = undoHistory[index].Pos;
            VerticalScrollPos = undoHistory[index].ScrollPos;
            redoing = false;
        }

        /// <summary>Clears the undo buffer of all actions.</summary>
        internal void ResetUndo()
        {
            // Skipped during or after disposal, because reading Text and the scroll position needs
            // a live handle.
            if (Disposing || IsDisposed) return;
            undoHistory.Clear();
            undoCount = 0;
            ClearUndo();

            // The new current item holds the live text, scroll and caret, so the first edit after
            // a reset pushes this state as the oldest undo entry.
            currentUndoItem = new UndoItem(Text, VerticalScrollPos, SelectionStart);
        }

        /// <summary>Scrolls the richtextbox up 1 page.</summary>
        internal void ScrollPageUp()
        {
            // ScrollPageUp, ScrollPageDown, ScrollUp and ScrollDown differ only in the wParam
            // code, 2, 3, 0 and 1; the WndProc wheel handling uses codes 0 and 1 for line steps.
            NativeMethods.SendMessage(Handle, NativeMethods.WM_VSCROLL, 2, 0);
        }

        /// <summary>Scrolls the richtextbox down 1 page.</summary>
        internal void ScrollPageDown()
        {
            NativeMethods.SendMessage(Handle, NativeMethods.WM_VSCROLL, 3, 0);
        }

        /// <summary>Scrolls the richtextbox up 1 line.</summary>
        internal void ScrollUp()
        {
            NativeMethods.SendMessage(Handle, NativeMethods.WM_VSCROLL, 0, 0);
        }

        /// <summary>Scrolls the richtextbox down 1 line.</summary>
        internal void ScrollDown()
        {
            NativeMethods.SendMessage(Handle, NativeMethods.WM_VSCROLL, 1, 0);
        }

        /// <summary>Stops the RTB from redrawing itself.</summary>
        internal void StopRepaint()
        {
            // Sending an event mask of zero returns the old mask, which is kept for StartRepaint.
            // A second StopRepaint before StartRepaint would store the already cleared mask, so
            // the two calls must be paired.
            eventMask = NativeMethods.SendMessage(Handle, NativeMethods.EM_SETEVENTMASK, IntPtr.Zero, IntPtr.Zero);
            NativeMethods.SendMessage(Handle, NativeMethods.WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>Starts repainting the RTB.</summary>
        internal void StartRepaint()
        {
            // Turns redraw back on before restoring the saved event mask, then invalidates so that
            // changes made while drawing was off become visible.
            NativeMethods.SendMessage(Handle, NativeMethods.WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
            NativeMethods.SendMessage(Handle, NativeMethods.EM_SETEVENTMASK, IntPtr.Zero, eventMask);
            Invalidate();
        }

        /// <summary>Triggers a text changed event.</summary>
        internal void TriggerTextChanged()
        {
            // The edited state is the result of comparing the text with the baseline. IsEdited is
            // assigned only when that state flips, so OnEdited or OnUnEdited fires once per
            // transition rather than on every keystroke.
            var needsupdate = !Strings.Compare(Text, orgstring, false);
            if (needsupdate != isEdited)
                IsEdited = needsupdate;
        }
        #endregion

        #region Private Overrides

        /// <summary>Called when the mouse is inputted to the control.</summary>
        /// <param name="e">Arguments.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The undo snapshot takes the caret and scroll position before the click moves them,
            // so an undo returns the caret to where the edit started.
            UpdateLastItem();
            if (e.Button == MouseButtons.Right)
                lastClick = e.Location;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// The control's own wheel handling runs first; the form then also scrolls, but only when
        /// this box sits on a FormWindow.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            var fw = FindForm() as FormWindow;
            if (fw == null)
                return; //this isn't an input box on a subwindow.

            // With Ctrl held exactly, each notch moves the form one step in the wheel's direction,
            // and the line-scrolling loop below is skipped.
            if (ModifierKeys == Keys.Control)
            {
                //we're zooming
                if (e.Delta > 0)
                    fw.ScrollUp();
                else if (e.Delta < 0)
                    fw.ScrollDown();
                return; // block 3 pixel scrolling
            }
            // A system setting of -1 means one page per notch, so a single page scroll is done
            // instead of line steps.
            if (SystemInformation.MouseWheelScrollLines == -1)
            {
                //page scrolling
                if (e.Delta > 0)
                    fw.ScrollPageUp();
                else if (e.Delta < 0)
                    fw.ScrollPageDown();
                return;
            }
            // One form scroll call per configured line. For example, a setting of 3 scrolls three
            // lines per notch. A zero delta scrolls nothing.
            for (var i = 0; i < SystemInformation.MouseWheelScrollLines; i++)
                if (e.Delta > 0)
                    fw.ScrollUp();
                else if (e.Delta < 0)
                    fw.ScrollDown();
        }

        /// <summary>Custom WndProc.</summary>
        /// <param name="m">Message.</param>
        protected override void WndProc(ref Message m)
        {
            // Native wheel messages are taken over only when smooth scrolling is off or Shift is
            // held, and only in an EditForm; otherwise they reach the base handler.
            if (m.Msg == NativeConstants.WM_MOUSEWHEEL)
            {
                if (!Options.Options.SmoothScroll || (ModifierKeys & Keys.Shift) == Keys.Shift)
                {
                    //we're not zooming
                    var fw = FindForm() as EditForm;
                    if (fw != null)
                    {
                        try
                        {
                            int HiWord;
                            // On 64-bit processes wParam can hold a value too large for ToInt32.
                            // The shift left then right by 32 keeps the low 32 bits with their
                            // sign, so the wheel delta in bits 16 to 31 can be read either way.
                            if (m.WParam.ToInt64() >= int.MaxValue)
                            {
                                var intPtr = new IntPtr(m.WParam.ToInt64() << 32 >> 32);
                                HiWord = intPtr.ToInt32() >> 16;
                            }
                            else
                                HiWord = m.WParam.ToInt32() >> 16;
                            // Negating turns a positive delta (wheel pushed away) into a negative
                            // value, which selects direction 0. For example, delta 120 becomes
                            // -120, direction 0, and the box scrolls up; delta -120 scrolls down.
                            HiWord *= -1;
                            var direction = HiWord > 0 ? 1 : 0;

                            if (SystemInformation.MouseWheelScrollLines == -1)
                            {
                                //page scrolling
                                if (direction == 0)
                                    ScrollPageUp();
                                else
                                    ScrollPageDown();
                            }
                            else
                            {
                                // Each configured wheel line becomes one line-scroll message.
                                // Shift sends the steps to the horizontal bar instead of the
                                // vertical one.
                                var numOfScroll = SystemInformation.MouseWheelScrollLines;
                                for (var i = 0; i < numOfScroll; i++)
                                {
                                    // 0 = line up, 1 = line down
                                    if (direction == 0)
                                        NativeMethods.SendMessage(Handle, (ModifierKeys & Keys.Shift) == Keys.Shift ? NativeConstants.WM_HSCROLL : NativeConstants.WM_VSCROLL, (IntPtr)0, IntPtr.Zero);
                                    else
                                        NativeMethods.SendMessage(Handle, (ModifierKeys & Keys.Shift) == Keys.Shift ? NativeConstants.WM_HSCROLL : NativeConstants.WM_VSCROLL, (IntPtr)1, IntPtr.Zero);
                                }
                            }
                            // Marks the message as handled. The return below skips base.WndProc,
                            // so the control's own wheel scrolling and MouseWheel event do not run
                            // for this message.
                            m.Result = IntPtr.Zero;
                        }
                        catch
                        {
                            //IDC
                        }
                        // Reached even when the scroll code throws, so a failed wheel message is
                        // dropped rather than passed on.
                        return;
                    }
                }
            }

            if (m.Msg == NativeConstants.WM_NCHITTEST && (Dock == DockStyle.Bottom || Dock == DockStyle.Top))
            {
                // lParam packs screen coordinates as signed 16-bit halves: x in the low word and y
                // in the high word. The short casts keep negative values on multi-monitor layouts.
                var x = unchecked((short)(long)m.LParam);
                var y = unchecked((short)((long)m.LParam >> 16));
                var cp = PointToClient(new Point(x, y));
                // For a bottom-docked box, a point above the client area falls in the top strip
                // that WmNccalcsize reserved, so it is reported as border.
                if (Dock == DockStyle.Bottom && cp.Y < 0) // if its the border
                {
                    m.Result = (IntPtr)18; // HTBORDER
                    return;
                }
                // For a top-docked box, the last BorderSize pixels at the bottom count as border.
                if (Dock == DockStyle.Top && cp.Y >= Height - Options.General.BorderSize) // if its the border
                {
                    m.Result = (IntPtr)18; // HTBORDER
                    return;
                }
            }

            // Focus is taken on mouse activation before normal processing, and the message still
            // reaches base.WndProc.
            if (m.Msg == WindowsMessages.WM_MOUSEACTIVATE && CanFocus && !Focused) // WM_MOUSEACTIVATE
                Focus(); // force focus on the control

            // The non-client handlers change the message parameters in place, and base.WndProc
            // then still runs with them.
            if (m.Msg == NativeConstants.WM_NCCALCSIZE)
                WmNccalcsize(ref m);

            if (m.Msg == NativeConstants.WM_NCPAINT)
                WmNcpaint(ref m);

            base.WndProc(ref m);
        }

        protected override CreateParams CreateParams
        {
            [DebuggerStepThrough]
            get
            {
                var cp = base.CreateParams;
                // The newer rich-edit class is tried only when it was requested, the OS major
                // version is 10 or higher, and the option forcing the old box is off. UseRtf5 must
                // therefore be set before the handle is created, because CreateParams is read at
                // creation.
                if (useRtf5 && Sysinfo.OSVersion.Version.Major >= 10 && !Options.Options.UseOldRtb)
                {
                    try
                    {
                        // The library is loaded so that its window class is registered before the
                        // window is created with ClassName RichEdit50W.
                        NativeMethods.LoadLibrary("MsftEdit.dll");
                        cp.ClassName = "RichEdit50W";
                        // Rtf5 becomes true once the class name has been switched; any exception
                        // in this block leaves the default class and Rtf5 false.
                        rtf5 = true;
                    }
                    catch
                    {
                        //RT IDC
                    }
                }
                return cp;
            }
        }

        /// <summary>Called when the handle is created.</summary>
        /// <param name="e">Arguments.</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            // When AutoWordSelection is already on, nothing needs to be done.
            base.OnHandleCreated(e);
            if (AutoWordSelection)
                return;
            // Turning the option on and straight back off leaves the property false on the new
            // handle.
            AutoWordSelection = true; //HACK: FIX INVALID WORD SELECTION
            AutoWordSelection = false;
        }

        /// <summary>Called when the text changes.</summary>
        /// <param name="e">Arguments.</param>
        protected override void OnTextChanged(EventArgs e)
        {
            // blockEdit hides the TextChanged event from subscribers, but the undo save and edited
            // check below still run.
            if (!blockEdit) base.OnTextChanged(e);

            // Every text change records an undo step when custom undo is on; Save itself ignores
            // changes made during undo, redo or BlockUndo.
            if (customUndo)
                Save(Text);

            // Edited tracking runs only while OnEdited has a subscriber, the same condition the
            // Text setter uses to update the baseline.
            if (OnEdited == null)
                return;
            TriggerTextChanged();
        }

        /// <summary>Called when dragging enters this control.</summary>
        /// <param name="e">Arguments.</param>
        protected override void OnDragEnter(DragEventArgs e)
        {
            // Drags that carry neither ANSI nor Unicode text are refused before the base handler
            // sees them. OnDragOver repeats the check for every move.
            if (!e.Data.GetDataPresent(DataFormats.Text) && !e.Data.GetDataPresent(DataFormats.UnicodeText))
                e.Effect = DragDropEffects.None;
            base.OnDragEnter(e);
        }

        /// <summary>Called when dragging over this control.</summary>
        /// <param name="e">Arguments.</param>
        protected override void OnDragOver(DragEventArgs e)
        {
            // Checked again during the drag because the base handler can change Effect on each
            // move.
            if (!e.Data.GetDataPresent(DataFormats.Text) && !e.Data.GetDataPresent(DataFormats.UnicodeText))
                e.Effect = DragDropEffects.None;
            base.OnDragOver(e);
        }

        /// <summary>Called when the user releases the keyboard.</summary>
        /// <param name="e">Arguments.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Captures caret and scroll for the undo snapshot before any key changes them, as
            // OnMouseDown does for clicks.
            UpdateLastItem();
            //Fix pasting. This will fix copying too. Unicode fix.
            if ((e.Modifiers == Keys.Control && e.KeyCode == Keys.V) || (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Insert && !Sysinfo.Wine))
            {
                // A handler that already dealt with the key wins, and the paste is skipped.
                if (e.Handled || e.SuppressKeyPress)
                    return;
                e.Handled = true;
                e.SuppressKeyPress = true;
                // Pasting with an explicit text format inserts plain text without rich formatting;
                // Unicode text is used when the clipboard offers it.
                Paste(CanPaste(DataFormats.GetFormat(DataFormats.UnicodeText))
                    ? DataFormats.GetFormat(DataFormats.UnicodeText)
                    : DataFormats.GetFormat(DataFormats.Text));
                // Paste and Ctrl+Space return before base.OnKeyDown, so KeyDown subscribers never
                // see these keys; every other branch still reaches the base call at the end.
                return;
            }
            //Context menu fix. CTRL + Space = Context menu
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Space)
            {
                // lastClick moves to the caret even when the key is already handled, so menu
                // commands that read LastClick act at the caret.
                lastClick = GetPositionFromCharIndex(SelectionStart);
                if (e.Handled || e.SuppressKeyPress)
                    return;
                e.Handled = true;
                e.SuppressKeyPress = true;

                // The menu opens at the caret's client position, as a right click would.
                ContextMenuStrip.Show(this, lastClick);
                return;
            }
            else if (useSpaces && e.Modifiers == 0 && e.KeyCode == Keys.Enter)
            {
                // Enter copies the current line's leading spaces onto the new line. The spaces are
                // counted only up to the caret.
                e.Handled = true;
                e.SuppressKeyPress = true;
                var cpos = SelectionStart;
                var line = GetLineFromCharIndex(cpos);
                var startIndex = GetFirstCharIndexFromLine(line);
                var spaces = 0;
                // Lines is read here for its count; the bounds check below also protects the
                // Lines[line] lookup.
                var idx = Lines.Length;
                if (line > -1 && idx > 0 && line < idx)
                {
                    var text = Lines[line];
                    for (var i = 0; i < text.Length; i++)
                    {
                        // Counting stops at the first non-space character or at the caret. For
                        // example, in "    foo" with the caret after two spaces, two spaces are
                        // carried over.
                        if (text[i] != ' ' || startIndex + i == cpos)
                            break;
                        spaces++;
                    }
                }
                //Check if the previous character is a \r
                if (cpos < 1 || (cpos > 0 && Text[cpos - 1] == '\r'))
                    spaces = 0;

                // The caret moves by 1 for the line break because the control stores a line break
                // as one character. For example, a caret at 10 with 4 spaces lands at 15.
                SelectedText = Environment.NewLine + Strings.Repeat(" ", spaces);
                Select(cpos + 1 + spaces, 0);
            }
            else if (useSpaces && e.Modifiers == Keys.Shift && e.KeyCode == Keys.Back)
            {
                //shift + backspace
                var cpos = SelectionStart;
                // Shift+Backspace removes the selection from location up to the caret. location
                // starts one before the caret and moves back one for each space found, at most
                // twice.
                var line = GetLineFromCharIndex(cpos);
                var startIndex = GetFirstCharIndexFromLine(line);
                var idx = Lines.Length;
                var location = cpos - 1;
                var spaces = 0;
                if (line > -1 && idx > 0 && line < idx)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    var text = Lines[line];
                    if (text.Length > 0)
                    {
                        // The loop stops before startIndex, so the line's first character is never
                        // counted as a space.
                        for (var i = cpos - 1; i > startIndex; i--)
                        {
                            if (i - startIndex < 0 || i - startIndex >= text.Length || text[i - startIndex] != ' ')
                                break;
                            location--;
                            spaces++;
                            if (spaces == 2)
                                break;
                        }
                    }
                    // With no spaces found, location stays at the caret minus one, so a single
                    // character is removed, as a plain backspace would.
                    if (location > -1)
                    {
                        Select(location, cpos - location);
                        SelectedText = string.Empty;
                    }
                }
            }
            else if (useSpaces && e.Modifiers == 0 && e.KeyCode == Keys.Home)
            {
                // Home toggles between the first non-space character of the line and the line
                // start.
                var cpos = SelectionStart;
                var line = GetLineFromCharIndex(cpos);
                var startIndex = GetFirstCharIndexFromLine(line);
                var idx = Lines.Length;
                var location = startIndex;
                if (line > -1 && idx > 0 && line < idx)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    var text = Lines[line];
                    for (var i = 0; i < text.Length; i++)
                    {
                        if (text[i] != ' ')
                            break;
                        location++;
                    }
                    // Pressing Home when the caret is already at the first non-space character
                    // sends it to the line start. For example, in "  foo" the first press lands at
                    // offset 2 and the second at offset 0.
                    if (location == cpos)
                        location = startIndex;
                    Select(location, 0);
                }
            }
            else if (useSpaces && e.Modifiers == 0 && e.KeyCode == Keys.Tab && !Tools.IsAltGrPressed)
            {
                //Indentation code addition. This lets us indent a line like notepad
                e.Handled = true;
                // The key press is suppressed so that the control never inserts a tab character.
                e.SuppressKeyPress = true;
                var start = SelectionStart;
                var length = SelectionLength;
                // With no selection, two spaces are inserted at the caret, since SelectedText is
                // empty here.
                if (length == 0)
                    SelectedText = @"  " + SelectedText;
                else
                {
                    var lineStart = GetLineFromCharIndex(start);
                    var lineEnd = GetLineFromCharIndex(start + length);
                    // A selection that stays on one line is replaced by two spaces, as in a plain
                    // text editor.
                    if (lineStart == lineEnd) //were only indenting one line
                        SelectedText = @"  ";
                    else
                    {
                        //we're indenting multiple lines
                        var idx = Lines.Length;
                        //if the user selects the entire first line and SelectedText doesn't end in \n we need to add \n some where so one isn't lost
                        var add = 1;
                        // add decides whether lineEnd itself is indented. A selection ending in a
                        // line break has its end on the next line's start, so that line is left
                        // alone.
                        if (SelectedText.EndsWith("\n", StringComparison.Ordinal))
                            add = 0;
                        var nstart = GetFirstCharIndexFromLine(lineStart);
                        var nlength = nstart;
                        for (var i = lineStart; i < lineEnd + add; i++)
                            if (i >= 0 && i < idx)
                                nlength += Lines[i].Length + 1;
                        // The selection is widened to whole lines, so the replacement below covers
                        // them completely.
                        Select(nstart, nlength - nstart);
                        //build string for work
                        var newtext = new System.Text.StringBuilder();
                        for (var i = lineStart; i < lineEnd + add; i++)
                            if (i >= 0 && i < idx)
                            {
                                newtext.Append(@"  ");
                                newtext.Append(Lines[i]);
                                newtext.Append('\n');
                            }
                        // Every line is rebuilt with two leading spaces and ends with a line
                        // break. In the example, "a\nb\n" becomes "  a\n  b\n" and those 8
                        // characters stay selected.
                        SelectedText = newtext.ToString();
                        Select(nstart, newtext.Length);
                    }
                }
            }
            else if (useSpaces && e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab && !Tools.IsAltGrPressed)
            {
                //BACKWARDS indenting
                e.Handled = true;
                // Shift+Tab removes one two-space indent level instead of inserting a reverse tab.
                e.SuppressKeyPress = true;
                var start = SelectionStart;
                var length = SelectionLength;
                if (length == 0)
                {
                    var lineStart = GetLineFromCharIndex(start);
                    var startIndex = GetFirstCharIndexFromLine(lineStart);
                    var idx = Lines.Length;
                    if (lineStart > -1 && lineStart < idx && idx > 0)
                    {
                        var arrlength = Lines[lineStart].Length;
                        // With the caret at the line start, the two spaces are removed only if the
                        // line really begins with them; the caret stays at the start.
                        if (start == startIndex)
                        {
                            // arrlength > 1 guarantees that the two-character Substring stays
                            // inside the line.
                            if (arrlength > 1 && Strings.Compare(Text.Substring(startIndex, 2), "  ", false))
                            {
                                Select(startIndex, arrlength);
                                SelectedText = Lines[lineStart].Substring(2, arrlength - 2);
                                Select(startIndex, 0);
                            }
                        }
                        else
                        {
                            var beforeCaret = Text.Substring(startIndex, start - startIndex);
                            // With the caret inside the line, only whitespace may come before it
                            // and it must contain two spaces. For example, "    foo" with the
                            // caret at 4 becomes "  foo" with the caret at 2.
                            if (string.IsNullOrEmpty(beforeCaret.Replace(" ", string.Empty)) && beforeCaret.IndexOf("  ", StringComparison.Ordinal) > -1)
                            {
                                Select(startIndex, arrlength);
                                SelectedText = Lines[lineStart].Substring(2, arrlength - 2);
                                Select(start - 2, 0);
                            }
                        }
                    }
                }
                else
                {
                    //we're indenting multiple lines backwards
                    var add = 1;
                    // The same whole-line range rule as forward indenting: add includes lineEnd
                    // unless the selection ends in a line break.
                    if (SelectedText.EndsWith("\n", StringComparison.Ordinal))
                        add = 0;
                    var lineStart = GetLineFromCharIndex(start);
                    var lineEnd = GetLineFromCharIndex(start + length);
                    var idx = Lines.Length;
                    // A multi-line selection that starts and ends on the same line is ignored, and
                    // so is an empty box.
                    if (idx > 0 && lineStart != lineEnd)
                    {
                        var nstart = GetFirstCharIndexFromLine(lineStart);
                        var nlength = nstart;
                        for (var i = lineStart; i < lineEnd + add; i++)
                            if (i >= 0 && i < idx)
                                nlength += Lines[i].Length + 1;
                        Select(nstart, nlength - nstart);
                        //build string for work
                        var newtext = new System.Text.StringBuilder();
                        for (var i = lineStart; i < lineEnd + add; i++)
                            if (i >= 0 && i < idx)
                            {
                                var orgline = Lines[i];
                                // Lines without two leading spaces are copied unchanged, so a
                                // mixed block loses at most two spaces per line.
                                newtext.Append(orgline.StartsWith("  ", StringComparison.Ordinal) ? orgline.Substring(2) : orgline);
                                newtext.Append('\n');
                            }
                        SelectedText = newtext.ToString();
                        Select(nstart, newtext.Length);
                    }
                }
            }
            else if (useSpaces && e.Modifiers == Keys.Shift && e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                var pos = SelectionStart;
                // Inserts a plain line break without indent. The caret then moves one character
                // past the position where it was inserted.
                SelectedText = Environment.NewLine;
                //workaround for stupid crap scrollbars
                Select(pos + 1, 0);
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Z)
            {
                // Ctrl+Z and Alt+Backspace both go to the class's Undo, which falls back to the
                // control's own undo when custom undo is off.
                e.Handled = true;
                e.SuppressKeyPress = true;
                Undo();
            }
            else if (e.Modifiers == Keys.Alt && e.KeyCode == Keys.Back)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                Undo();
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Y)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                // Ctrl+Y is taken over so that redo follows the same history as Undo.
                Redo();
            }
            else if (e.Modifiers == Keys.Control && (e.KeyCode == Keys.D1 || e.KeyCode == Keys.D2) && !Tools.IsAltGrPressed)
            {
                // Modifiers equal to Control alone is required here, so Ctrl+Shift combinations
                // fall through to the later branches. Each key is swallowed only when no global
                // shortcut is bound to it, which keeps the native control from acting on it; a
                // bound key is left for the shortcut handler.
                if (Options.Shortcuts.FindShortcut(e.KeyData) == ShortcutFunction.None)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.J)
            {
                if (Options.Shortcuts.FindShortcut(e.KeyData) == ShortcutFunction.None)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.L)
            {
                if (Options.Shortcuts.FindShortcut(e.KeyData) == ShortcutFunction.None)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.R)
            {
                if (Options.Shortcuts.FindShortcut(e.KeyData) == ShortcutFunction.None)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.T)
            {
                if (Options.Shortcuts.FindShortcut(e.KeyData) == ShortcutFunction.None)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else if (e.Modifiers == Keys.Control && (e.KeyCode == Keys.OemOpenBrackets))
            {
                if (Options.Shortcuts.FindShortcut(e.KeyData) == ShortcutFunction.None)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else if (e.Modifiers == Keys.Control && (e.KeyCode == Keys.OemCloseBrackets))
            {
                if (Options.Shortcuts.FindShortcut(e.KeyData) == ShortcutFunction.None)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else if (e.Control && e.Shift && !e.Alt && e.KeyCode == Keys.T)
            {
                // Ctrl+Shift variants follow the same rule: they are swallowed unless a global
                // shortcut uses them.
                if (Options.Shortcuts.FindShortcut(e.KeyData) == ShortcutFunction.None)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else if (e.Control && e.Shift && !e.Alt && e.KeyCode == Keys.L)
            {
                if (Options.Shortcuts.FindShortcut(e.KeyData) == ShortcutFunction.None)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else if (e.Control && e.Shift && !e.Alt && e.KeyCode == Keys.N)
            {
                if (Options.Shortcuts.FindShortcut(e.KeyData) == ShortcutFunction.None)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Oemplus)
            {
                if (Options.Shortcuts.FindShortcut(e.KeyData) == ShortcutFunction.None)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else if (e.Control && e.Shift && !e.Alt && e.KeyCode == Keys.Oemplus)
            {
                if (Options.Shortcuts.FindShortcut(e.KeyData) == ShortcutFunction.None)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            else if (Options.WindowOptions.AutoCompleteTags && SelectionLength > 0)
            {
                // With AutoCompleteTags on and text selected, typing an opening character wraps
                // the selection instead of replacing it.
                var prefix = string.Empty;
                var postfix = string.Empty;
                // The key is turned into the character it would type, taking Shift and Ctrl+Alt
                // into account, so layouts where these symbols need modifiers still match.
                switch (Strings.GetCharsFromKeys(e.KeyValue, e.Shift, (e.Control && e.Alt)))
                {
                    case '"':
                        prefix = "\"";
                        postfix = "\"";
                        break;
                    case '\'':
                        prefix = "'";
                        postfix = "'";
                        break;
                    case '(':
                        prefix = "(";
                        postfix = ")";
                        break;
                    case '<':
                        prefix = "<";
                        postfix = ">";
                        break;
                    case '[':
                        prefix = "[";
                        postfix = "]";
                        break;
                    case '{':
                        prefix = "{";
                        postfix = "}";
                        break;
                    case '*':
                        prefix = "*";
                        postfix = "*";
                        break;
                    case '`':
                        prefix = "`";
                        postfix = "`";
                        break;
                    case '~':
                        prefix = "~";
                        postfix = "~";
                        break;
                    case '_':
                        prefix = "_";
                        postfix = "_";
                        break;
                    case '-':
                        prefix = "-";
                        postfix = "-";
                        break;
                }
                // Keys that are not listed leave prefix empty, so the control replaces the
                // selection as usual.
                if (!string.IsNullOrEmpty(prefix))
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    // The selection is replaced by the wrapped text. For example, selecting foo
                    // and typing ( gives (foo).
                    SelectedText = prefix + SelectedText + postfix;
                }
            }
            // The base handler receives the event with Handled and SuppressKeyPress already set by
            // the branches above.
            base.OnKeyDown(e);
        }


        /// <summary>Called when selection is changed.</summary>
        /// <param name="e">EMPTY.</param>
        protected override void OnSelectionChanged(EventArgs e)
        {
            // With blockEdit raised, neither SelectionChanged subscribers nor caret tracking see
            // the change.
            if (blockEdit)
                return;

            base.OnSelectionChanged(e);
            // Caret tracking runs only in space-editing mode.
            if (useSpaces)
                UpdateCaretPos();
        }

        protected override void OnContentsResized(ContentsResizedEventArgs e)
        {
            // Keeps the content height that the control reports so that ContentHeight can return
            // it.
            contentHeight = e.NewRectangle.Height;
            base.OnContentsResized(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The border is repainted after the base resize, once the new size is in place.
            PaintBorder();
        }

        #endregion

        #region Private Events & Functions

        private void OnReadOnlyChanged(object sender, EventArgs e)
        {
            // Drag and drop is allowed only while the box is editable.
            EnableAutoDragDrop = !ReadOnly;
        }

        /// <summary>Called when the WM_NCCALCSIZE m.Msg is recieved.</summary>
        /// <param name="m">Message.</param>
        private void WmNccalcsize(ref Message m)
        {
            // Only top- and bottom-docked boxes get the custom non-client frame; other boxes keep
            // the default sizing.
            if (Dock != DockStyle.Top && Dock != DockStyle.Bottom)
                return;

            var nccsp = new NativeMethods.NccalcsizeParams();
            NativeMethods.Rect bounds;

            // A zero wParam means lParam points to a single RECT; otherwise it points to the
            // params struct, whose first rectangle is the one to shrink.
            if (m.WParam == IntPtr.Zero)
            {
                bounds = (NativeMethods.Rect)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.Rect));
            }
            else
            {
                // Retrieve the bounds for this control                
                nccsp = (NativeMethods.NccalcsizeParams)Marshal.PtrToStructure(m.LParam,
                        typeof(NativeMethods.NccalcsizeParams));
                bounds = nccsp.rgrc0;
            }

            // Determine the amount of space we need to display our descriptions
            var hdc = NativeMethods.GetWindowDC(Handle);

            // Calculate how much room we need

            // Our parent window can be assumed to fill the entire client area of the windows
            // form that owns us. Using this assumption its quite trivial to figure out our
            // own bounding dimensions.

            // Allow 2 pixels spacing around the descriptions
            var workBounds = bounds;

            // A top-docked box reserves BorderSize at the bottom plus TopicboxPadding on every
            // side.
            if (Dock == DockStyle.Top)
            {
                workBounds.Bottom -= Options.General.BorderSize;
                workBounds.Left += Options.WindowOptions.TopicboxPadding;
                workBounds.Right -= Options.WindowOptions.TopicboxPadding;
                workBounds.Bottom -= Options.WindowOptions.TopicboxPadding;
                workBounds.Top += Options.WindowOptions.TopicboxPadding;
            }
            else
            {
                // A bottom-docked box reserves BorderSize plus 2 at the top, 2 at the bottom, and
                // EditboxPadding on every side. For example, with top 100, bottom 130, BorderSize
                // 1 and padding 3, the client area runs from 106 to 125, and borderRect stores
                // insets of 6 at the top and 5 at the bottom.
                workBounds.Top += Options.General.BorderSize + 2;
                workBounds.Bottom -= 2;
                workBounds.Left += Options.WindowOptions.EditboxPadding;
                workBounds.Right -= Options.WindowOptions.EditboxPadding;
                workBounds.Bottom -= Options.WindowOptions.EditboxPadding;
                workBounds.Top += Options.WindowOptions.EditboxPadding;
            }

            // Store the rectangle for onpaint references
            borderRect = new NativeMethods.Rect(workBounds.Left - bounds.Left, workBounds.Top - bounds.Top,
                bounds.Right - workBounds.Right, bounds.Bottom - workBounds.Bottom);

            // The shrunken rectangle goes back through the same structure type it was read from,
            // so the system lays out the client area inside the border.
            if (m.WParam == IntPtr.Zero)
            {
                Marshal.StructureToPtr(workBounds, m.LParam, false);
            }
            else
            {
                // Alter the bounds we have been asked to base on our calculated dimensions
                nccsp.rgrc0 = workBounds;
                Marshal.StructureToPtr(nccsp, m.LParam, false);
            }

            // The result asks the system to redraw the window after the non-client area has been
            // recalculated.
            m.Result = new IntPtr(NativeConstants.WVR_REDRAW);

            // Release device context
            NativeMethods.ReleaseDC(Handle, hdc);
        }

        private void WmNcpaint(ref Message m)
        {
            PaintBorder();
            m.Result = IntPtr.Zero;
        }

        private void PaintBorder()
        {
            // BlockUndo also stops border painting, so code that raises it skips this redraw as
            // well.
            if (blockUndo)
                return;

            if (Dock != DockStyle.Top && Dock != DockStyle.Bottom)
                return;

            // The window rectangle is in screen coordinates; the steps below rebase it to 0,0 so
            // that it matches the window DC.
            NativeMethods.GetWindowRect(Handle, out var rect);

            // Adjust for being at 0,0 based
            rect.Right -= rect.Left;
            // After subtracting, Right and Bottom hold the width and height, and Left and Top are
            // then zeroed.
            rect.Bottom -= rect.Top;
            rect.Top = rect.Left = 0;

            // The window DC covers the non-client frame, which the client DC cannot reach.
            var hdc = NativeMethods.GetWindowDC(Handle);
            // No window DC (as under Mono): there is no border to paint.
            if (hdc == IntPtr.Zero) return;

            // Create a NativeMethods.Rect that bounds our control, shrink it down and exclude it from the paint operation
            var exclusion = rect;

            // The insets saved in WmNccalcsize shrink the rectangle to the client area, which is
            // cut out of the clip so that only the frame gets painted.
            exclusion.Left += borderRect.Left;
            exclusion.Top += borderRect.Top;
            exclusion.Right -= borderRect.Right;
            exclusion.Bottom -= borderRect.Bottom;

            // ExcludeClipRect takes the left, top, right and bottom edges, so the client text is
            // left untouched by the clear below.
            NativeMethods.ExcludeClipRect(hdc, exclusion.Left, exclusion.Top, exclusion.Right, exclusion.Bottom);

            using (var g = Graphics.FromHdc(hdc))
            {
                // Fill the border with our border colour
                try
                {
                    // Clearing paints the whole frame, including padding, in the back colour; any
                    // failure there is ignored, and the border line is still drawn.
                    g.Clear(BackColor);
                }
                catch
                {
                    //Rich RT IDC
                }

                using (var sb = new SolidBrush(borderColor))
                {
                    // The border line sits on the side facing the rest of the window: at the top
                    // for a bottom-docked box and at the bottom for a top-docked one.
                    if (Dock == DockStyle.Bottom)
                        g.FillRectangle(sb, 0, 0, Width, Options.General.BorderSize);
                    else
                        g.FillRectangle(sb, 0, Height - Options.General.BorderSize, Width, Height);
                }
            }
            // Release stuff
            NativeMethods.ReleaseDC(Handle, hdc);
        }

        /// <summary>Updates caret pos.</summary>
        private void UpdateCaretPos()
        {
            // Records the selection's end so that the next change can tell whether the selection
            // end moved forward.
            var csel = SelectionStart;
            var len = SelectionLength;
            // true when the end moved past the last recorded end. For example, extending from 10
            // to 12 gives true, and shrinking back to 11 gives false.
            selectionDirection = csel + len > lastSelection;
            lastSelection = csel + len;
        }

        /// <summary>Updates the last undo item.</summary>
        private void UpdateLastItem()
        {
            // Only the caret and scroll parts of the snapshot change here; the text keeps the
            // state from the last Save.
            if (!customUndo) return;

            currentUndoItem.Pos = SelectionStart;
            currentUndoItem.ScrollPos = VerticalScrollPos;
        }

        /// <summary>Saves an undo item.</summary>
        /// <param name="text">Text.</param>
        private void Save(string text)
        {
            // Changes made during undo, redo or BlockUndo, or while custom undo is off, are not
            // recorded.
            if (blockUndo || undoing || redoing || !customUndo) return;

            if (undoHistory.Count == 0)
            {
                // The first save pushes the state from before this edit, which is the current
                // item's text rather than the new text.
                undoHistory.Add(new UndoItem(currentUndoItem.Text, currentUndoItem.ScrollPos, currentUndoItem.Pos));
            }
            else
            {
                // A snapshot whose text equals the newest entry is not pushed again, so changes
                // that leave the text the same add no duplicates.
                if (!Strings.Compare(currentUndoItem.Text, undoHistory[undoHistory.Count - 1].Text, false))
                {
                    undoHistory.Add(new UndoItem(currentUndoItem.Text, currentUndoItem.ScrollPos, currentUndoItem.Pos));
                }
            }

            // Editing after undoing drops the entries that redo would have reached. For example,
            // [A,B] showing A (undoCount 2) gives index 2 - 1 = 1, so B is removed and the history
            // becomes [A].
            if (undoCount > 0)
            {
                var index = undoHistory.Count - (undoCount - 1);
                undoHistory.RemoveRange(index, undoHistory.Count - index);
            }
            // Any edit resets the cursor, so the next Undo goes through the first-undo path that
            // saves the live text.
            undoCount = 0;

            // The current item now holds the new text, caret and scroll, and the next edit pushes
            // it as the state to undo to.
            currentUndoItem.Text = text;
            currentUndoItem.Pos = SelectionStart;
            currentUndoItem.ScrollPos = VerticalScrollPos;
        }
        #endregion
    }
}
