/*
 * Input box of a chat window. It sizes itself by line count or by content, turns Enter, paste and
 * shortcuts into submissions and navigation, and underlines misspelled words. A text change starts
 * a 200 ms one-shot timer whose tick runs DoSpellCheck, which walks the text run by run and sets
 * underline formatting through EM_SETCHARFORMAT; BlockUndo is held during that pass so its own
 * changes neither restart the timer nor reset tab completion. Submitting, through DoSubmit or
 * PasteLines, copies the text, resets the box with SetDefaultText, hands the input to
 * InputEnter.Enter and records accepted input in History. Heights come from SetSize,
 * OnContentsResized and ResizeByText, all based on the lineHeight measured in the Font setter.
 */
namespace ZensaLix.GUI.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using ZensaLix.Options;
    using ZensaLix.Properties;
    using ZensaLix.Utils;
    using static ZensaLix.Utils.Enums;
    using ZensaLix.IRC.Client;
    using ZensaLix.IRC.Scripting;
    using ZensaLix.EventHandlers;

    using Options = ZensaLix.Options;
    using Shortcuts = ZensaLix.Options.Shortcuts;

    internal sealed class Editbox : CustomRichTextBox
    {
        internal static string EditboxFont = "Verdana";

        internal static int EditboxFontSize = 9;

        internal static FontStyle EditboxFontStyle = FontStyle.Regular;

        /// <summary>
        /// Line count above which a paste into a single-line box asks for confirmation, when
        /// ConfirmPasteLines is set.
        /// </summary>
        internal static int PasteLInes = 5;

        internal static bool ConfirmPasteLines = true;

        /// <summary>
        /// When set, a DoSubmit triggered by the box's own keys pumps pending window messages after
        /// clearing the text and before the input is handled.
        /// </summary>
        internal static bool EditboxDoEvents = true;

        internal static bool ShowPasteSubmitMenu;
        
        private readonly FormWindow formWindow;

        /// <summary>
        /// Per-box input history; History returns the global list instead when global history is
        /// on.
        /// </summary>
        private readonly List<string> history = new List<string>();

        /// <summary>
        /// 0 sizes the box to its content, 1 makes it single-line, and larger values fix the height
        /// to that many lines.
        /// </summary>
        private int editboxLines;

        /// <summary>
        /// Set only around TabComplete.Complete, so the text changes it makes don't reset the
        /// completion state in OnTextChanged.
        /// </summary>
        private bool isTabbing;

        /// <summary>
        /// Pixel height of one line in the current font, measured with GDI text metrics in the Font
        /// setter.
        /// </summary>
        private int lineHeight;

        /// <summary>
        /// Set by a drop so the focus it brings skips the multiline reset and nicklist auto-hide;
        /// cleared on the next focus.
        /// </summary>
        private bool isDragDrop;

        /// <summary>
        /// Shared by all boxes; a content-sized box is kept at least this many lines plus one tall.
        /// </summary>
        private static int minimumLines;

        private bool useCustomFont;

        /// <summary>
        /// One-shot delay before a spell-check pass; each tick disables it again.
        /// </summary>
        private Timer timer = new Timer();

        private int dropdownStart;
        private int dropdownEnd;

        internal Editbox(FormWindow formWindow)
        {
            UseRtf5 = true;
            this.formWindow = formWindow;

            AutoSize = false;
            AcceptsTab = true;
            DetectUrls = false;

            Dock = DockStyle.Bottom;
            Margin = new Padding(0);
            Padding = new Padding(0);
            BorderStyle = BorderStyle.None;

            // Content-sized boxes follow their text through OnContentsResized.
            ContentsResized += OnContentsResized;

            ScrollBars = RichTextBoxScrollBars.None;

            ContextMenuStrip = new CustomContextMenu();
            ContextMenuStrip.Opening += TextInputMenu.Popup;

            KeyDown += GlobalKeyDown.KeyDownTags;
            KeyDown += InputChanged.Changed;

            AllowDrop = true;
            // CustomUndo is on only when spell checking is installed and enabled; DoSubmit and
            // PasteLines then call ResetUndo after each submission.
            CustomUndo = Options.Options.SpellCheckInstalled && Options.Options.UseSpellCheck;

            timer.Interval = 200;
            timer.Tick += TimerOnTick;
        }
        
        public override Font Font
        {
            get
            {
                return base.Font;
            }

            set
            {
                base.Font = value;

                // we need to calculate lines since richtextbox doesn't handle multiple fonts/sizes well
                using (var g = CreateGraphics())
                {
                    // Converts points to pixels: at 96 DPI a 9 pt font gives round(96 * 9 / 72) =
                    // 12.
                    var size = (int)Math.Round(g.DpiY * Font.Size / 72);

                    // A GDI font of that pixel size, passed negated, is selected into the graphics
                    // object's device context so that GetTextMetrics measures this font.
                    var hfont = Fonts.CreateFontObject(
                        Font.FontFamily.Name,
                        Font.Bold,
                        Font.Italic,
                        Font.Underline,
                        false,
                        -size);

                    var hdc = g.GetHdc();
                    NativeMethods.SelectObject(hdc, hfont);

                    NativeMethods.GetTextMetrics(hdc, out var tm);

                    // tmHeight becomes the line height used by every height calculation in this
                    // class.
                    this.lineHeight = tm.tmHeight;

                    // The device context is released before the font object is deleted, and both
                    // happen before SetSize uses the new height.
                    g.ReleaseHdc();
                    NativeMethods.DeleteObject(hfont);
                }

                // Re-applies height and text layout with the newly measured line height.
                SetSize();
            }
        }

        internal static int MinimumLines
        {
            get
            {
                return minimumLines;
            }

            set
            {
                // Only content-sized boxes are resized, since MinimumHeight is 0 for boxes with a
                // fixed line count.
                if (value != minimumLines)
                {
                    minimumLines = value;
                    foreach (var window in WindowControl.Windows)
                    {
                        if (window.Editbox != null && window.Editbox.EditboxLines == 0)
                        {
                            window.Editbox.SetSize();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the whole word touching the caret from the left, made of letters and
        /// apostrophes, or empty when the character before the caret is neither. With "hello world"
        /// and the caret after "wor" (index 9), start begins at 8, walks back to the space at 5,
        /// steps forward to 6, and the forward scan stops at 11, giving "world".
        /// </summary>
        internal string SpellcheckWord
        {
            get
            {
                var start = this.SelectionStart - 1;
                var text = this.Text;

                if (start > -1 && start < text.Length)
                {
                    if (Char.IsLetter(text[start]) || text[start] == '\'')
                    {
                        if (start > 0)
                        {
                            for (start--; start > -1 && (Char.IsLetter(text[start]) || text[start] == '\''); start--)
                            {
                            }

                            // The backward scan stops on the first non-word character, so step
                            // past it; if it ran off the start, start is -1 and the next check
                            // sets it to 0.
                            if (start > -1)
                            {
                                start++;
                            }
                        }

                        if (start < 0)
                        {
                            start = 0;
                        }

                        int end = start;
                        for (; end < text.Length && (Char.IsLetter(text[end]) || text[end] == '\''); end++)
                        {
                        }

                        return text.Substring(start, end - start);
                    }
                }

                return string.Empty;
            }
        }

        internal List<string> History
        {
            get
            {
                return Utils.History.UseGlobalHistory ? Utils.History.GlobalHistory : this.history;
            }
        }

        internal bool UseCustomFont
        {
            get
            {
                return this.useCustomFont;
            }
            
            set
            {
                this.useCustomFont = value;
            }
        }

        internal int EditboxLines
        {
            get
            {
                return this.editboxLines;
            }

            set
            {
                if (value != this.editboxLines)
                {
                    this.editboxLines = value;
                    this.SetSize();
                }
            }
        }

        internal int LineHeight
        {
            get
            {
                return this.lineHeight;
            }
        }

        internal int MinimumHeight
        {
            get
            {
                // Nonzero only for content-sized boxes with a minimum set. It reserves
                // MinimumLines + 1 lines plus the border, 4 pixels and padding on both sides: with
                // lineHeight 12, MinimumLines 2, BorderSize 1 and EditboxPadding 2 it is 36 + 1 +
                // 4 + 4 = 45.
                return this.editboxLines == 0 && MinimumLines > 0
                             ? (this.lineHeight * (MinimumLines + 1) + General.BorderSize + 4
                                + WindowOptions.EditboxPadding * 2)
                             : 0;
            }
        }

        /// <summary>
        /// Stores the parsed font in the shared statics on every call, but pushes it to open boxes
        /// only when name, size or style differs from what was stored.
        /// </summary>
        internal static void SetFont(string font)
        {
            var fontItem = Fonts.ParseFont(font);

            var changeFont = !Strings.Compare(fontItem.Name, EditboxFont, false) 
                      || fontItem.Size != EditboxFontSize 
                      || fontItem.FontStyle != EditboxFontStyle;

            EditboxFont = fontItem.Name;
            EditboxFontSize = fontItem.Size;
            EditboxFontStyle = fontItem.FontStyle;

            if (changeFont)
            {
                UpdateFonts();
            }
        }

        internal static void UpdateFonts()
        {
            foreach (var window in WindowControl.Windows)
            {
                // Tool and Custom windows and boxes with UseCustomFont keep their own font; the
                // others get a new Font built from the statics, whose setter re-measures the line
                // height and resizes.
                if (window.WindowType != WindowType.Tool &&
                    window.WindowType != WindowType.Custom &&
                    window.Editbox != null && 
                    !window.Editbox.useCustomFont)
                {
                    // If a font can't be created from these values, that box keeps its current
                    // font.
                    try 
                    {
                        window.Editbox.Font = new Font(EditboxFont, EditboxFontSize, EditboxFontStyle);
                    }
                    catch (ArgumentException) 
                    {

                    }
                }
            }
        }

        internal void SetDefaultText()
        {
            this.Text = string.Empty;
            // A Custom window with a command gets "command " prefilled and the caret placed at its
            // end, so further typing follows the command.
            if (this.formWindow.WindowType == WindowType.Custom && !string.IsNullOrEmpty(this.formWindow.CustomCommand))
            {
                this.Text = string.Format("{0} ", this.formWindow.CustomCommand);
                this.Select(this.TextLength, 0);
            }
        }

        internal void ForceSpellCheck()
        {
            // Starts the one-shot timer unless it is already running, so repeated calls still give
            // a single spell-check pass 200 ms later.
            if (timer.Enabled) { return; }

            timer.Enabled = true;
        }

        /// <summary>
        /// Splices the lines in at the caret after dropping the current selection, re-splits the
        /// result and submits all lines as one input. With text "abcd", the caret at 2 and lines
        /// {"x", "y"}, the text becomes "abx" + newline + "ycd", which is sent as the lines "abx"
        /// and "ycd".
        /// </summary>
        internal void PasteLines(string[] lines, bool inpaste)
        {
            SelectedText = string.Empty;

            var text = this.Text;
            var start = this.SelectionStart;
            if (start > 0)
            {
                text = this.Text.Substring(0, start);
                text += string.Join(Environment.NewLine, lines);
                text += this.Text.Substring(start, this.TextLength - start);
            }
            else
            {
                text = string.Join(Environment.NewLine, lines) + text;
            }

            // RemoveEmptyEntries drops blank lines, so they are neither sent nor added to history.
            lines = text.Split(new string[] { "\r", "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Each non-empty line is added to history only if InputEnter.Enter accepted the input.
            if (InputEnter.Enter(this.formWindow, string.Join(Environment.NewLine, lines), lines, false, inpaste))
            {
                for (var i = 0; i < lines.Length; i++)
                {
                    if (!string.IsNullOrEmpty(lines[i]))
                    {
                        this.formWindow.UpdateHistory(lines[i]);
                    }
                }
            }

            // The box is reset and its undo cleared whether or not the input was accepted.
            this.SetDefaultText();
            if (this.CustomUndo)
            {
                this.ResetUndo();
            }
        }

        /// <summary>
        /// Only a single-line box checks the clipboard for several lines; other boxes, and
        /// single-line text, take the ordinary paste below. With PasteLInes 5 and confirmation on,
        /// 6 lines open a ConfirmDialog holding the raw clipboard text, while 2 to 5 lines are
        /// submitted at once through PasteLines.
        /// </summary>
        internal void DoPaste()
        {
            if (editboxLines == 1)
            {
                var clipText = ClipBoard.GetAll();
                if (!string.IsNullOrEmpty(clipText))
                {
                    var lines = clipText.Split(new string[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.None);
                    if (ConfirmPasteLines && lines.Length > PasteLInes)
                    {
                        new ConfirmDialog(this.formWindow, this, clipText).Show();
                        return;
                    }

                    if (lines.Length > 1)
                    {
                        PasteLines(lines, true);
                        return;
                    }
                }
            }

            try
            {
                // Unicode text is preferred when the clipboard offers it, with plain Text as the
                // fallback; a paste failure is only logged.
                this.Paste(this.CanPaste(DataFormats.GetFormat(DataFormats.UnicodeText)) ? DataFormats.GetFormat(DataFormats.UnicodeText) : DataFormats.GetFormat(DataFormats.Text));
            }
            catch (Exception ex)
            {
                Tools.SDebug("Paste: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets or clears the underline on the current selection with EM_SETCHARFORMAT. In this
        /// path the color from GetSpellCheckColor is ORed with the type 0x08 into the single
        /// bUnderlineType byte, and clearing sends zero for both.
        /// </summary>
        internal void SelectionUnderlineStyle(bool underline)
        {
            if (Rtf5)
            {
                SelectionUnderlineStyleRtf5(underline);
                return;
            }

            var underlineColor = GetSpellCheckColor();

            byte underlineType = (byte)0x08;
            if (!underline)
            {
                underlineColor = (byte)0x00;
                underlineType = (byte)0x00;
            }

            var cf = default(NativeMethods.CHARFORMAT);
            cf.cbSize = Marshal.SizeOf(cf);
            cf.dwMask = NativeMethods.CFM_UNDERLINETYPE;
            cf.bUnderlineType = (byte)(underlineType | underlineColor);

            NativeMethods.SendMessage(new HandleRef(this, this.Handle), NativeMethods.EM_SETCHARFORMAT, NativeMethods.SCF_SELECTION, ref cf);
        }

        /// <summary>
        /// Sends type and color in separate fields and sets the underline effect only when
        /// underlining, so passing false removes the effect and its type together.
        /// </summary>
        private void SelectionUnderlineStyleRtf5(bool underline)
        {
            var underlineColor = GetSpellCheckColor();

            byte underlineType = (byte)0x08;
            if (!underline)
            {
                underlineColor = (byte)0x00;
                underlineType = (byte)0x00;
            }

            var cf = default(NativeMethods.CHARFORMAT2);
            cf.cbSize = Marshal.SizeOf(cf);
            cf.dwMask = 0x00800004; // CFM_UNDERLINETYPE | CFM_UNDERLINE
            cf.dwEffects = underlineType > 0 ? NativeMethods.CFE_UNDERLINE : 0;
            cf.bUnderlineType = underlineType;
            cf.bUnderlineColor = underlineColor;

            NativeMethods.SendMessage(new HandleRef(this, this.Handle), NativeMethods.EM_SETCHARFORMAT, NativeMethods.SCF_SELECTION, ref cf);
        }
        
        internal void DoSubmit(bool control = false, bool editBox = false, bool inpaste = false)
        {
            // Text and a copy of Lines are taken before SetDefaultText clears the box, so the
            // input survives the reset.
            var text = this.Text;
            var lines = (string[])Lines.Clone();

            this.SetDefaultText();

            if (editBox && EditboxDoEvents)
            {
                Application.DoEvents();
            }

            // History records the text only when InputEnter.Enter accepted it and it isn't empty.
            if (InputEnter.Enter(this.formWindow, text, lines, control, inpaste) && !string.IsNullOrEmpty(text))
            {
                this.formWindow.UpdateHistory(text);
            }

            if (this.CustomUndo)
            {
                this.ResetUndo();
            }
        }

        internal void ResizeByText()
        {
            // Fixed-line boxes are left alone. Otherwise the height comes from GetPreferredSize at
            // the current width, with the same border, 4-pixel and padding allowance as
            // OnContentsResized.
            if (this.editboxLines > 0) { return; }
            
            var height = this.GetPreferredSize(new Size(ClientSize.Width, 1000)).Height +
                         General.BorderSize + 4 + WindowOptions.EditboxPadding * 2;

            // Once the box is taller than two lines, it is capped at half the window's client
            // height: in a window 400 pixels high, content needing 260 pixels is held to 200. The
            // two-line check keeps a short box from being squeezed in a tiny window.
            if (this.formWindow != null && height > this.lineHeight * 2 && height > this.formWindow.ClientSize.Height / 2)
            {
                height = this.formWindow.ClientSize.Height / 2;
            }

            if (MinimumLines > 0)
            {
                var minHeight = this.MinimumHeight;
                if (minHeight > height)
                {
                    height = minHeight;
                }
            }

            if (height != this.Height)
            {
                this.Size = new Size(this.Width, height);
            }
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Only text is accepted; a file drop is refused even when it also carries text.
            if (!e.Data.GetDataPresent(DataFormats.Text) && !e.Data.GetDataPresent(DataFormats.UnicodeText)) { e.Effect = DragDropEffects.None; }
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) { e.Effect = DragDropEffects.None; }
            base.OnDragEnter(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.Text) && !e.Data.GetDataPresent(DataFormats.UnicodeText)) { e.Effect = DragDropEffects.None; }
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) { e.Effect = DragDropEffects.None; }
            base.OnDragOver(e);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.Text) && !e.Data.GetDataPresent(DataFormats.UnicodeText)) { e.Effect = DragDropEffects.None; }
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) { e.Effect = DragDropEffects.None; }
            this.isDragDrop = true;
            base.OnDragDrop(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            MouseFocus();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (this.formWindow != null) { Identifiers.LeftWindow = this.formWindow; }
            base.OnMouseLeave(e);
        }
        
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Edits made by tab completion or during the spell-check pass (BlockUndo) keep the
            // completion state and don't start another pass; any other edit resets completion and
            // starts the timer if it isn't running.
            if (!this.isTabbing && !BlockUndo) { TabComplete.ResetTab(); }
            if (timer.Enabled || BlockUndo) return;
            timer.Enabled = true;
        }

        protected override void WndProc(ref Message m)
        {
            // With ZoomEditbox off, a wheel turn with only Control held is dropped, so
            // RichTextBox's Ctrl+wheel zoom never reaches the box; other wheel input passes on.
            if (!WindowOptions.ZoomEditbox && m.Msg == WindowsMessages.WM_MOUSEWHEEL)
            {
                if (ModifierKeys == Keys.Control)
                {
                    return;
                }                
            }

            base.WndProc(ref m);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Reports Tab as an input key while AcceptsTab is set, so it reaches OnKeyDown for tab
            // completion instead of moving focus.
            return keyData == Keys.Tab ? this.AcceptsTab : base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Configured shortcuts are checked first, then fixed key combinations, then the plain
            // key switch. Each handled branch sets Handled and SuppressKeyPress so the RichTextBox
            // does nothing more with the key. Paste and Ctrl+C fall through to the switch, where
            // their key codes reach base.OnKeyDown.
            var inputKey = Shortcuts.FindShortcut(e.KeyData);

            if (inputKey == Shortcuts.GlobalShortcutsEnum.CtrlUp)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (this.formWindow != null && this.formWindow.TextView != null)
                {
                    this.formWindow.TextView.ScrollUp();
                }

                return;
            }

            if (inputKey == Shortcuts.GlobalShortcutsEnum.CtrlDown)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (this.formWindow != null && this.formWindow.TextView != null)
                {
                    this.formWindow.TextView.ScrollDown();
                }

                return;
            }

            if (inputKey == Shortcuts.GlobalShortcutsEnum.CtrlEnter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                // The color and emoticon picker forms are closed whenever input is submitted or a
                // line break is inserted.
                if (Options.Options.MainForm.ColorForm != null) { Options.Options.MainForm.ColorForm.Close(); }
                if (Options.Options.MainForm.EmoticonsForm != null) { Options.Options.MainForm.EmoticonsForm.Close(); }
                if (this.formWindow != null)
                {
                    // Passes control as true to InputEnter.Enter, unlike plain Enter.
                    DoSubmit(true, true, false);
                }

                return;
            }

            if (inputKey == Shortcuts.GlobalShortcutsEnum.AltEnter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (Options.Options.MainForm.ColorForm != null) { Options.Options.MainForm.ColorForm.Close(); }
                if (Options.Options.MainForm.EmoticonsForm != null) { Options.Options.MainForm.EmoticonsForm.Close(); }
                // Inserts a line break at the caret unless AltGr is down, since AltGr arrives as
                // Ctrl+Alt.
                if (!Tools.IsAltGrPressed && this.formWindow != null)
                {
                    this.SelectedText = Environment.NewLine;
                    this.Select(this.SelectionStart, 0);
                }

                return;
            }

            // Ctrl+Space over a selected nick in this channel's user list opens the Nicklist
            // script menu at the caret, with $menu, $menutype and $menucontext set for the scripts
            // that build it.
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Space)
            {
                var selected = this.SelectedText;
                if (formWindow != null && formWindow.Server != null &&
                    formWindow.Server.Channels.ContainsKey(formWindow.WindowName) &&
                    formWindow.Server.Channels[formWindow.WindowName].Users.ContainsKey(selected))
                {
                    var menu = new CustomContextMenu();
                    var identifiers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    identifiers.Add("$menu", "nicklist");
                    identifiers.Add("$menutype", "nicklist");
                    identifiers.Add("$menucontext", "window");

                    var menus = Menus.BuildMenu("Nicklist");
                    // Without a Nicklist menu the key is left unhandled.
                    if (menus == null) { return; }

                    e.Handled = true;
                    e.SuppressKeyPress = true;

                    Scripting.OnMenu(menus, (formWindow.WindowType == WindowType.Channel && formWindow.Server != null &&
                        formWindow.Server.Users.ContainsKey(selected) ? formWindow.Server.Users[selected] : null), 
                        Scripting.FindChannel(formWindow), formWindow.Server, menu.Items, selected.Split(' '),
                        identifiers, formWindow.Name, OnMenuType.Nicklist, OnMenuContext.Window, false);

                    if (menus.Count > 0)
                    {
                        menu.Show(this, this.GetPositionFromCharIndex(this.SelectionStart));
                    }

                    return;
                }
            }

            if (e.Modifiers == Keys.None && e.KeyCode == Keys.Tab)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                // isTabbing is held only for the completion call, so the text it writes doesn't
                // reset the completion state.
                this.isTabbing = true;
                TabComplete.Complete(this);
                this.isTabbing = false;
                return;
            }

            // Ctrl+Home and Ctrl+End scroll the message view only while the box shows a single
            // line; with several visible lines they reach the control's normal handling through
            // the switch.
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Home && !this.IsMultiline())
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (this.formWindow.TextView != null) { this.formWindow.TextView.ScrollHome(); }
                return;
            }

            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.End && !this.IsMultiline())
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (this.formWindow.TextView != null) { this.formWindow.TextView.ScrollEnd(true); }
                return;
            }

            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.V || e.Modifiers == Keys.Shift && e.KeyCode == Keys.Insert)
            {
                // When Sysinfo.Wine is set, the key is left to the control's own paste; otherwise
                // DoPaste handles it, including multi-line text.
                if (!Sysinfo.Wine)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    this.DoPaste();
                }
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.C)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                // Only the plain text of a non-empty selection is copied, through ClipBoard.Copy.
                if (this.SelectionLength > 0)
                {
                    ClipBoard.Copy(this.SelectedText);
                }
            }
            else if (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                // Shift+Tab passes focus on through WindowControl.FocusNext instead of completing.
                WindowControl.FocusNext(this.formWindow, 1);
                return;
            }

            switch (e.KeyCode)
            {
                case Keys.Return:
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    if (Options.Options.MainForm.ColorForm != null)
                    {
                        Options.Options.MainForm.ColorForm.Close();
                    }

                    if (Options.Options.MainForm.EmoticonsForm != null)
                    {
                        Options.Options.MainForm.EmoticonsForm.Close();
                    }

                    // Enter submits the box; a line break needs Alt+Enter.
                    this.DoSubmit(false, true, false);
                    break;
                case Keys.Back | Keys.Control:
                    if (Options.Options.MainForm.ColorForm != null)
                    {
                        Options.Options.MainForm.ColorForm.Close();
                    }

                    if (Options.Options.MainForm.EmoticonsForm != null)
                    {
                        Options.Options.MainForm.EmoticonsForm.Close();
                    }

                    var selectionStart = this.SelectionStart;
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    if (selectionStart == 0)
                    {
                        break;
                    }

                    var position = this.Text.LastIndexOf(' ', this.SelectionStart - 1);
                    var position2 = this.Text.LastIndexOf(
                        Environment.NewLine, this.SelectionStart - 1, StringComparison.Ordinal);
                    var position3 = position > position2 ? position : position2;
                    if (position3 > -1)
                    {
                        for (; position3 > 0 && this.Text[position3 - 1] == ' '; position3--)
                        {
                        }

                        this.Text = this.Text.Substring(0, position3) + this.Text.Substring(selectionStart);
                        this.SelectionStart = position3;
                    }
                    else if (position3 == -1)
                    {
                        this.Text = this.Text.Substring(selectionStart);
                    }

                    break;
                case Keys.Escape:
                    // Escape closes only the first open one of the color picker, the emoticon
                    // picker and the search box, in that order, and is otherwise left unhandled.
                    if (Options.Options.MainForm.ColorForm != null)
                    {
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        Options.Options.MainForm.ColorForm.Close();
                    }
                    else if (Options.Options.MainForm.EmoticonsForm != null)
                    {
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        Options.Options.MainForm.EmoticonsForm.Close();
                    }
                    else if (this.formWindow != null && this.formWindow.SearchBox != null && this.formWindow.SearchBox.Visible)
                    {
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        this.formWindow.ToggleSearch(false);
                    }

                    break;

                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            try
            {
                var isActive = this.formWindow.IsActive;
                // Unless the focus came from a drop, focusing resets the window's multiline state
                // and starts nicklist auto-hide when that is on; the drop flag is cleared
                // afterwards either way.
                if (!this.isDragDrop)
                {
                    WindowControl.ResetMultiline(this.formWindow);
                }

                if (this.formWindow != null && this.formWindow.Nicklist != null && this.formWindow.Nicklist.AutoHide && !this.isDragDrop)
                {
                    this.formWindow.Nicklist.StartAutoHide();
                }
            }
            catch { }

            this.isDragDrop = false;
        }

        /// <summary>
        /// Sets a content-sized box to the content height the RichTextBox reports plus the border,
        /// 4 pixels and padding on both sides, then applies the same half-window cap and minimum as
        /// ResizeByText.
        /// </summary>
        private void OnContentsResized(object sender, ContentsResizedEventArgs e)
        {
            if (this.editboxLines > 0) { return; }

            var height = e.NewRectangle.Height + General.BorderSize + 4 + WindowOptions.EditboxPadding * 2;

            if (this.formWindow != null && height > this.lineHeight * 2 && height > this.formWindow.ClientSize.Height / 2)
            {
                height = this.formWindow.ClientSize.Height / 2;
            }

            if (MinimumLines > 0)
            {
                var minHeight = this.MinimumHeight;
                if (minHeight > height)
                {
                    height = minHeight;
                }
            }

            if (height != this.Height)
            {
                this.Size = new Size(this.Width, height);
            }
        }

        /// <summary>
        /// Compares the line of the character at the top-left corner with the line at the
        /// bottom-right of the client area; they differ only when more than one line is visible.
        /// </summary>
        private bool IsMultiline()
        {
            var pos = new Point(0, 0);
            var ind = this.GetCharIndexFromPosition(pos);
            var y1 = this.GetLineFromCharIndex(ind);

            pos.X = ClientSize.Width;
            pos.Y = ClientSize.Height;
            ind = this.GetCharIndexFromPosition(pos);
            var y2 = this.GetLineFromCharIndex(ind);

            return y1 != y2 ? true : false;
        }
        
        private void TimerOnTick(object sender, EventArgs e)
        {
            // A box being disposed is skipped; otherwise the timer is disabled before the pass, so
            // each start gives exactly one check.
            if (Disposing || IsDisposed) return;

            timer.Enabled = false;
            DoSpellCheck();
        }
        
        /// <summary>
        /// Splits the text into alternating runs of word and non-word characters and formats each
        /// run as a selection. A word run is underlined when SpellCheck.Check rejects it; non-word
        /// runs, and channel nicks when SpellCheckIgnoreNicks is on, are cleared. For "don't xyz",
        /// "don't" is one word, the space is cleared and "xyz" is checked.
        /// </summary>
        private void DoSpellCheck()
        {
            if (!Options.Options.SpellCheckInstalled || !Options.Options.UseSpellCheck || TextLength <= 0) { return; }

            // BlockUndo keeps the selection and format changes below from resetting tab completion
            // or restarting the timer; the caller's selection is restored and repainting resumes
            // at the end.
            BlockUndo = true;

            var text = this.Text;
            var start = this.SelectionStart;
            var length = this.SelectionLength;

            StopRepaint();

            var wordstart = 0;
            var spellchecking = true;
            for (int i = 0; i < text.Length; i++)
            {
                // An apostrophe counts only between two letters, so "don't" is one word while a
                // leading or trailing quote is punctuation.
                var isletter = Char.IsLetter(text[i]) || text[i] == '\'' && i > 0 && Char.IsLetter(text[i-1]) && i + 1 < text.Length && Char.IsLetter(text[i + 1]);

                // A run ends when the character class changes; the finished run is formatted and
                // the next run starts here.
                if (isletter != spellchecking)
                {
                    if (spellchecking)
                    {
                        var word = text.Substring(wordstart, i - wordstart);
                        if (Options.Options.SpellCheckIgnoreNicks && formWindow != null && formWindow.Server != null &&
                            formWindow.Server.Channels.ContainsKey(formWindow.WindowName) && formWindow.Server.Channels[formWindow.WindowName].Users.ContainsKey(word))
                        {
                            this.Select(wordstart, i - wordstart);
                            this.SelectionUnderlineStyle(false);
                        }
                        else
                        {
                            var result = SpellCheck.Check(word, formWindow);
                            this.Select(wordstart, i - wordstart);
                            this.SelectionUnderlineStyle(!result);
                        }                        
                    }
                    else
                    {
                        this.Select(wordstart, i - wordstart);
                        this.SelectionUnderlineStyle(false);
                    }

                    wordstart = i;
                }

                spellchecking = isletter;
            }

            // The last run has no class change after it, so it is formatted here in the same way.
            if (wordstart < text.Length)
            {
                var i = text.Length;
                if (spellchecking)
                {
                    var word = text.Substring(wordstart, i - wordstart);
                    if (Options.Options.SpellCheckIgnoreNicks && formWindow != null && formWindow.Server != null &&
                        formWindow.Server.Channels.ContainsKey(formWindow.WindowName) && formWindow.Server.Channels[formWindow.WindowName].Users.ContainsKey(word))
                    {
                        this.Select(wordstart, i - wordstart);
                        this.SelectionUnderlineStyle(false);
                    }
                    else
                    {
                        var result = SpellCheck.Check(word, formWindow);
                        this.Select(wordstart, i - wordstart);
                        this.SelectionUnderlineStyle(!result);
                    }                    
                }
                else
                {
                    this.Select(wordstart, i - wordstart);
                    this.SelectionUnderlineStyle(false);
                }
            }

            this.Select(start, length);

            StartRepaint();

            BlockUndo = false;
        }

        private void MouseFocus()
        {
            // A click activates the box's window when it isn't active; on an active window it
            // clears the treebar selection instead.
            if (this.formWindow == null) { return; }
            if (!this.formWindow.IsActive) { this.formWindow.Activate(); }
            else Options.Options.MainForm.DockManager.Treebar.ResetSelected();
        }

        internal void SetSize()
        {
            // Exactly one line makes the box single-line. A fixed count sets the height to that
            // many lines plus the border, 4 pixels and padding: with lineHeight 12, 2 lines,
            // BorderSize 1 and EditboxPadding 2 that is 24 + 1 + 4 + 4 = 33. A content-sized box
            // is only raised to MinimumHeight.
            this.Multiline = EditboxLines != 1;
            if (editboxLines > 0)
            {
                var preferredHeight = (this.lineHeight * editboxLines) + General.BorderSize + 4 + WindowOptions.EditboxPadding * 2;
                if (this.Height != preferredHeight)
                {
                    this.Height = preferredHeight;
                }
            }
            else if (MinimumLines > 0)
            {
                var minHeight = MinimumHeight;

                if (minHeight > this.Height)
                {
                    this.Height = minHeight;
                }
            }

            if (string.IsNullOrEmpty(this.Text))
            {
                this.Text = "_";
                this.Text = string.Empty;
            }

            // Clearing the text and its Rtf, then re-assigning the plain text, lays the content
            // out again in the current Font without earlier run formatting such as spell-check
            // underlines.
            var rtf = this.Text;
            this.Text = string.Empty;
            this.Rtf = string.Empty;
            this.Text = rtf;
        }

        private byte GetSpellCheckColor()
        {
            // Encodes the configured color for whichever path is active: SpellcheckColor 3 gives 4
            // with Rtf5, or 48 (0x30) otherwise; ORed with 0x08 that makes 0x38, keeping the color
            // apart from the type's low bits.
            return Rtf5 ? Convert.ToByte((WindowOptions.SpellcheckColor + 1)) : Convert.ToByte((WindowOptions.SpellcheckColor * 16));
        }
    }
}
