/*
 * Shows one log file at a time in a read-only text view with a search box, as a window that saves
 * its placement. The constructor adds the form to the main form's list of log viewers and
 * OnClosing removes it. ShowLog resets the view, loads the file, and then either scrolls to a
 * requested line or starts a search. If the form is not visible yet, the search text is held in a
 * field until OnShown applies it. Key handling steps to the next or previous log through the main
 * log form, saves the formatted text, and toggles desktop mode or search.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    using ZensaLix.EventHandlers;
    using ZensaLix.IRC.Client;
    using ZensaLix.GUI.Controls;
    using ZensaLix.Options;
    using static ZensaLix.Options.Shortcuts;
    using ZensaLix.Utils;

    /// <summary>
    ///
    /// </summary>
    internal sealed class ViewLogForm : SavedWindow
    {
        /// <summary>
        ///
        /// </summary>
        private readonly TextView textView;

        /// <summary>
        ///
        /// </summary>
        private readonly SearchBox searchBox;

        /// <summary>
        ///
        /// </summary>
        private string filename = String.Empty;

        /// <summary>
        ///
        /// </summary>
        private bool useRegex;

        /// <summary>
        ///
        /// </summary>
        private bool useExact;

        /// <summary>
        ///
        /// </summary>
        private string searchtext = String.Empty;

        /// <summary>
        ///
        /// </summary>
        internal ViewLogForm()
        {
            // OnClosing removes this entry, so every form added here leaves the list when it
            // closes.
            Options.MainForm.ViewLogFormListList.Add(this);
            this.SavedWindowType = WindowTypeEnum.ViewLogForm;
            this.Icon = Icons.MainIcon;
            this.Name = "\x03viewlog|";
            this.Size = new System.Drawing.Size(800, 600);
            this.Text = Language.View;
            this.StartPosition = FormStartPosition.Manual;
            this.textView = new TextView(TextView.TextViewType.IsLog, null);
            this.Shown += this.OnShown;
            this.KeyPreview = true;
            this.KeyDown += GlobalKeyDown.Down;
            this.LoadSettings(Options.MainForm, Options.ViewlogDesktop);
            this.textView.MaxBuffer = 0;
            this.textView.CreateFont(Messages.MessageFont, Messages.MessageFontSize, Messages.MessageFontStyle);
            this.textView.NickColumnWidth = Messages.NickColumnWidth;
            this.textView.BackColor = ColorOptions.GetRealEventColor(Utils.Enums.EventNameColors.Background);
            // The handler is attached only if the option is on when the form is built; changing
            // the option later does not affect an open form.
            if (Messages.AutoCopyClipboard)
            {
                this.textView.MouseUp += this.OnTextViewOnMouseUp;
            }

            this.Controls.Add(this.textView);

            // The text view and search box refer to each other, so each can reach the other.
            this.searchBox = new SearchBox(this.textView);
            this.textView.SearchBox = this.searchBox;
            this.Controls.Add(this.searchBox);
            SetDarkModeColors();

            // Unless desktop mode is on, the main form owns this window and it stays off the
            // taskbar.
            if (!Options.ViewlogDesktop)
            {
                this.Owner = Options.MainForm;
                this.ShowInTaskbar = false;
            }
        }

        /// <summary>
        ///
        /// </summary>
        internal SearchBox SearchBox => this.searchBox;

        /// <summary>
        ///
        /// </summary>
        internal TextView TextView => this.textView;

        /// <summary>
        ///
        /// </summary>
        internal string Filename => this.filename;

        /// <summary>
        ///
        /// </summary>
        internal bool UseRegex => this.useRegex;

        /// <summary>
        ///
        /// </summary>
        internal bool UseExact => this.useExact;

        /// <summary>
        ///
        /// </summary>
        /// <param name="check"></param>
        internal void ToggleSearch(bool check)
        {
            this.searchBox.ToggleSearch(check);
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="logFile"></param>
        /// <param name="text"></param>
        /// <param name="regex"></param>
        /// <param name="exact"></param>
        /// <param name="line"></param>
        internal void ShowLog(string logFile, string text, bool regex, bool exact, int line)
        {
            // Clearing the held search text first stops text from an earlier ShowLog call from
            // being applied to this file.
            this.searchtext = String.Empty;
            this.filename = logFile;
            this.useRegex = regex;
            this.useExact = exact;
            this.searchBox.Text = String.Empty;

            this.searchBox.UseRegex.Checked = regex;
            this.searchBox.UseExact.Checked = exact;

            // The title shows the path with each doubled backslash collapsed to one.
            this.Text = $"{Language.View} {logFile.Replace("\\\\", "\\")}";
            this.textView.Clear();
            this.textView.ResetSearch(true);
            this.textView.ClearSelection();
            // A missing file leaves an empty view that still shows the new title.
            if (!File.Exists(logFile))
            {
                return;
            }

            this.textView.LoadFile(logFile);
            this.textView.ResizeMessages();

            if (String.IsNullOrEmpty(text))
            {
                if (line > 0 && line < this.textView.FormattedLines.Count && this.textView.FormattedLines.Count > 1)
                {
                    this.textView.ScrollTo(line);
                }

                return;
            }

            this.searchBox.Visible = true;
            // Setting the box text starts the search right away; before the form is shown, the
            // text is held for OnShown.
            if (this.Visible)
            {
                this.searchBox.Text = text;
            }
            else
            {
                this.searchtext = text;
            }
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            GC.Collect();
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Clears the log form's reference to this viewer before the form goes away.
            if (Options.MainForm.LogForm != null)
            {
                Options.MainForm.LogForm.ViewLogForm = null;
            }

            if (Options.MainForm.ViewLogFormListList.Contains(this))
            {
                Options.MainForm.ViewLogFormListList.Remove(this);
            }

            base.OnClosing(e);
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Left and Right are handled only when a log form exists; without one, these keys
            // still skip the key-binding check.
            if (e.Modifiers == Keys.None && e.KeyCode == Keys.Right)
            {
                if (Options.MainForm.LogForm != null)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    Options.MainForm.LogForm.NextLog();
                }
            }
            else
                if (e.Modifiers == Keys.None && e.KeyCode == Keys.Left)
            {
                if (Options.MainForm.LogForm != null)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    Options.MainForm.LogForm.PreviousLog();
                }
            }
            else
                if (e.Modifiers == Keys.Control && e.KeyCode == Keys.S)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                // The save dialog suggests the current log path, and an empty result means the
                // user cancelled. That return also skips base.OnKeyDown.
                string path = Choose.SaveFile(MainForm.GetTopForm(this.FindForm()), filename, "4");
                if (String.IsNullOrEmpty(path))
                {
                    return;
                }

                Files.WriteFileNoBom(path, this.textView.FormattedText(), true);
            }
            else
                if (GlobalShortcuts.ContainsKey(GlobalShortcutsEnum.CtrlD) &&
                GlobalShortcuts[GlobalShortcutsEnum.CtrlD] == e.KeyData)
            {
                // These shortcuts are matched against the full KeyData, modifiers included, and
                // only when they are defined in GlobalShortcuts.
                e.Handled = true;
                e.SuppressKeyPress = true;
                this.ToggleDesktop();
            }
            else
                    if (GlobalShortcuts.ContainsKey(GlobalShortcutsEnum.CtrlF) &&
                    GlobalShortcuts[GlobalShortcutsEnum.CtrlF] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                this.ToggleSearch(true);
            }
            else
            {
                // Only keys that no branch above matched reach the global key bindings.
                KeyBindings.Check(this, e, ShortcutContext.Global);
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnShown(object sender, EventArgs e)
        {
            // The topmost state is checked again each time the form is shown.
            this.TopMost = Strings.CheckTopMost(Options.MainForm);
            if (String.IsNullOrEmpty(this.searchtext))
            {
                return;
            }

            // Applies the search text that ShowLog held back while the form was hidden, then
            // clears it so it runs only once.
            this.searchBox.Text = this.searchtext;
            this.searchtext = String.Empty;
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="mouseEventArgs"></param>
        private void OnTextViewOnMouseUp(object sender, MouseEventArgs mouseEventArgs)
        {
            // Copies only after a left-button release with a non-empty selection, trimming
            // trailing CR and LF characters.
            if (mouseEventArgs.Button != MouseButtons.Left)
            {
                return;
            }

            if (String.IsNullOrEmpty(this.textView.SelectedText))
            {
                return;
            }

            ClipBoard.Copy(this.textView.SelectedText.TrimEnd(new[] {'\r','\n'}), false);
        }
    }
}
