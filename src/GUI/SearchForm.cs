/*
 * Searches the text buffers of open windows and lists each matching line, prefixed with its window
 * and network, in a results view below the inputs. The constructor fills the two drop-downs from
 * static histories and builds the results TextView in code. When it is given a text, it runs
 * Search as soon as the form is shown. Search records the text and window pattern, compiles one
 * matcher, clears the results and walks a snapshot of the windows, testing each line with its
 * formatting stripped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Tools > Find Text and /search: finds text in the buffers of the open windows whose names
    /// match a wildcard, and lists each matching line with its window. Exact makes the match case
    /// sensitive; Regex takes the text as a regular expression. The last texts and window patterns
    /// are kept for the drop-downs and saved with the config.
    /// </summary>
    internal sealed class SearchForm : SavedWindow
    {
        /// <summary>
        /// Recent search texts, newest first.
        /// </summary>
        internal static readonly List<string> SearchTextHistory = new List<string>();

        /// <summary>
        /// Recent window patterns, newest first.
        /// </summary>
        internal static readonly List<string> SearchWindowHistory = new List<string>();

        private IContainer components;
        private Label label1;
        private CustomComboBox searchText;
        private Label label2;
        private CustomComboBox searchWindow;
        private CustomCheckBox exactMatch;
        private CustomCheckBox useRegex;
        private CustomButton button1;
        private CustomButton button2;
        private Label label3;
        private TextView textView;

        internal SearchForm(string text, bool exact, bool regex)
        {
            InitializeComponent();

            SavedWindowType = WindowTypeEnum.SearchForm;
            Name = "\u0003search|";
            Icon = Icons.MainIcon;
            Text = Constants.AppTitleName + Language.FindText;
            label1.Text = Language.SearchFor + ":";
            label2.Text = Language.Windows + ":";
            exactMatch.Text = Language.ExactMatch;
            useRegex.Text = Language.Regex;
            button1.Text = Language.Search;
            button2.Text = Language.Close;
            KeyPreview = true;
            KeyDown += EventHandlers.GlobalKeyDown.Down;

            // The histories are static, so a new search window offers the texts and patterns used
            // in earlier ones.
            searchText.SetDefaultDropDown(SearchTextHistory, string.Empty);
            searchWindow.SetDefaultDropDown(SearchWindowHistory, "*");
            if (!string.IsNullOrEmpty(text))
                searchText.Text = text;
            exactMatch.Checked = exact;
            useRegex.Checked = regex;

            textView = new TextView(TextView.TextViewType.IsLog)
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Location = new Point(12, 98),
                Size = new Size(576, 290),
                MaxBuffer = 0
            };
            textView.CreateFont(Messages.MessageFont, Messages.MessageFontSize, Messages.MessageFontStyle);
            Controls.Add(textView);
            UpdateColors();

            LoadSettings(Options.Options.MainForm, Options.Options.SearchDesktop);
            Shown += (sender, args) =>
            {
                TopMost = Strings.CheckTopMost(Options.Options.MainForm);
                searchText.Focus();
                // A text given by /search is searched for at once.
                if (!string.IsNullOrEmpty(text))
                    Search();
            };

            SetDarkModeColors();

            // Unless SearchDesktop is set, the window is owned by the main form and kept off the
            // taskbar.
            if (!Options.Options.SearchDesktop)
            {
                Owner = Options.Options.MainForm;
                ShowInTaskbar = false;
            }
        }

        /// <summary>
        /// Applies the message colours to the results after a colour change.
        /// </summary>
        internal void UpdateColors()
        {
            textView.BackColor = ColorOptions.GetRealEventColor(Enums.EventNameColors.Background);
            textView.ForeColor = ColorOptions.GetRealEventColor(Enums.EventNameColors.Normal);
            textView.Invalidate();
        }

        private void Search()
        {
            var text = searchText.Text;
            if (string.IsNullOrEmpty(text))
                return;
            // A blank or whitespace-only pattern means "*"; the trimmed text is what goes into the
            // history.
            var windowPattern = string.IsNullOrEmpty(searchWindow.Text.Trim()) ? "*" : searchWindow.Text.Trim();
            // The histories are updated before the matcher is built, so an expression that fails
            // to compile is still remembered.
            searchText.UpdateHistory(SearchTextHistory, text);
            searchWindow.UpdateHistory(SearchWindowHistory, windowPattern);

            MetaRegexExt matcher;
            try
            {
                // Without Regex the text is escaped first, and the i flag is added unless Exact is
                // checked: "a.b" searched that way becomes /(*UTF8)a\.b/i, matching a literal dot
                // in either case.
                matcher = new MetaRegexExt("/(*UTF8)" + (useRegex.Checked ? text : Regex.Escape(text)) + "/" + (exactMatch.Checked ? string.Empty : "i"));
            }
            catch (Exception ex)
            {
                // A bad expression shows its message and returns before Clear, so the previous
                // results stay on screen.
                label3.Text = ex.Message;
                return;
            }

            textView.Clear();
            var count = 0;
            // ToArray takes a snapshot, so windows opened or closed during the search don't
            // disturb the loop.
            foreach (var window in WindowControl.Windows.ToArray())
            {
                if (window.TextView == null || !windowPattern.IsMatch(window.WindowName))
                    continue;
                // For #chat on a server whose network is Net, this gives "[#chat/Net] "; a window
                // without a server gets just its name in brackets.
                var prefix = "[" + window.WindowName + (window.Server != null ? "/" + window.Server.Network : string.Empty) + "] ";
                foreach (var line in window.TextView.FormattedTextWithLineColors(false))
                {
                    // The test runs on the stripped text, but the line added below keeps its codes
                    // and its nick colour.
                    if (!matcher.IsMatch(Strings.StripAll(line.Text)))
                        continue;
                    textView.AddLine(prefix + line.Text, 0, false, (short)line.NickColor);
                    count++;
                }
            }
            label3.Text = count > 0 ? Language.Results + ": " + count : Language.NoResults;
        }

        private void SearchClick(object sender, EventArgs e)
        {
            Search();
        }

        private void CloseClick(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Options.Options.MainForm.SearchForm = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Anchors let the search box widen with the form and keep both buttons at the right edge;
        /// AcceptButton makes Enter run a search.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            label1 = new Label();
            searchText = new CustomComboBox();
            label2 = new Label();
            searchWindow = new CustomComboBox();
            exactMatch = new CustomCheckBox();
            useRegex = new CustomCheckBox();
            button1 = new CustomButton();
            button2 = new CustomButton();
            label3 = new Label();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 15);
            label1.Name = "label1";
            // 
            // searchText
            // 
            searchText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            searchText.Location = new Point(100, 12);
            searchText.Name = "searchText";
            searchText.Size = new Size(407, 21);
            searchText.TabIndex = 0;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(12, 42);
            label2.Name = "label2";
            // 
            // searchWindow
            // 
            searchWindow.Location = new Point(100, 39);
            searchWindow.Name = "searchWindow";
            searchWindow.Size = new Size(180, 21);
            searchWindow.TabIndex = 1;
            // 
            // exactMatch
            // 
            exactMatch.AutoSize = true;
            exactMatch.Location = new Point(290, 41);
            exactMatch.Name = "exactMatch";
            exactMatch.TabIndex = 2;
            // 
            // useRegex
            // 
            useRegex.AutoSize = true;
            useRegex.Location = new Point(410, 41);
            useRegex.Name = "useRegex";
            useRegex.TabIndex = 3;
            // 
            // button1
            // 
            button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button1.Location = new Point(513, 11);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 4;
            button1.Click += SearchClick;
            // 
            // button2
            // 
            button2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button2.Location = new Point(513, 38);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 5;
            button2.Click += CloseClick;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(12, 74);
            label3.Name = "label3";
            // 
            // SearchForm
            // 
            AcceptButton = button1;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(600, 400);
            Controls.Add(label1);
            Controls.Add(searchText);
            Controls.Add(label2);
            Controls.Add(searchWindow);
            Controls.Add(exactMatch);
            Controls.Add(useRegex);
            Controls.Add(button1);
            Controls.Add(button2);
            Controls.Add(label3);
            MinimumSize = new Size(450, 250);
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
