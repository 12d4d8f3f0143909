/*
 * Holds the general emoticon settings: six checkboxes for turning emoticons on, case handling,
 * whole-word matching, pattern matching, animated GIFs and stretching, plus a text box for the
 * pattern. The constructor builds the layout and then sets the localized texts. It sets no values
 * and wires no events, so outer code reads and writes each control through the matching property.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.EmoticonsTabs
{
    /// <summary>
    /// Main page of the emoticon options.
    /// </summary>
    internal class EmoticonsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useEmoticons;
        private CustomCheckBox emoticonsCase;
        private CustomCheckBox emoticonsWord;
        private CustomCheckBox useRegex;
        private TextBoxFix regex;
        private Label regexLabel;
        private CustomCheckBox useAnimatedGifs;
        private CustomCheckBox stretchEmoticons;

        /// <summary>
        /// The owning page passes itself in, as it does for the tabs that need it; this tab keeps
        /// nothing of it.
        /// </summary>
        internal EmoticonsTab(Emoticons emoticons)
        {
            AutoScroll = true;
            // The controls get their texts below, so they must exist first.
            InitializeComponent();

            useEmoticons.Text = Language.UseEmoticons;
            emoticonsCase.Text = Language.CaseInsensitive;
            emoticonsWord.Text = Language.OnlyReplaceWholeWords;
            useRegex.Text = Language.UseRegexToMatchAPattern;
            // Only the label gets a trailing colon; the checkbox texts are used as they stand.
            regexLabel.Text = string.Format("{0}:", Language.Regex);
            useAnimatedGifs.Text = Language.UseAnimatedGifs;
            stretchEmoticons.Text = Language.StretchHeightMatchLine;
        }

        /// <summary>
        /// Each property returns the control itself, so outer code reads and changes its live
        /// state.
        /// </summary>
        internal CustomCheckBox UseEmoticons => useEmoticons;
        internal CustomCheckBox EmoticonsCase => emoticonsCase;
        internal CustomCheckBox EmoticonsWord => emoticonsWord;
        internal CustomCheckBox UseRegex => useRegex;
        internal TextBoxFix Regex => regex;
        internal CustomCheckBox UseAnimatedGifs => useAnimatedGifs;
        internal CustomCheckBox StretchEmoticons => stretchEmoticons;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Seven rows in two columns; every checkbox spans both columns, and only row 4 splits into
        /// the regex label and its text box.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useEmoticons = new CustomCheckBox();
            emoticonsCase = new CustomCheckBox();
            emoticonsWord = new CustomCheckBox();
            useRegex = new CustomCheckBox();
            regex = new TextBoxFix();
            regexLabel = new Label();
            useAnimatedGifs = new CustomCheckBox();
            stretchEmoticons = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useEmoticons, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useEmoticons, 2);
            tableLayoutPanel1.Controls.Add(emoticonsCase, 0, 1);
            tableLayoutPanel1.SetColumnSpan(emoticonsCase, 2);
            tableLayoutPanel1.Controls.Add(emoticonsWord, 0, 2);
            tableLayoutPanel1.SetColumnSpan(emoticonsWord, 2);
            tableLayoutPanel1.Controls.Add(useRegex, 0, 3);
            tableLayoutPanel1.SetColumnSpan(useRegex, 2);
            tableLayoutPanel1.Controls.Add(regexLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(regex, 1, 4);
            tableLayoutPanel1.Controls.Add(useAnimatedGifs, 0, 5);
            tableLayoutPanel1.SetColumnSpan(useAnimatedGifs, 2);
            tableLayoutPanel1.Controls.Add(stretchEmoticons, 0, 6);
            tableLayoutPanel1.SetColumnSpan(stretchEmoticons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 7;
            tableLayoutPanel1.TabIndex = 0;

            useEmoticons.AutoSize = true;
            useEmoticons.Name = "useEmoticons";
            useEmoticons.TabIndex = 0;
            useEmoticons.UseVisualStyleBackColor = true;

            emoticonsCase.AutoSize = true;
            emoticonsCase.Name = "emoticonsCase";
            emoticonsCase.TabIndex = 1;
            emoticonsCase.UseVisualStyleBackColor = true;

            emoticonsWord.AutoSize = true;
            emoticonsWord.Name = "emoticonsWord";
            emoticonsWord.TabIndex = 2;
            emoticonsWord.UseVisualStyleBackColor = true;

            useRegex.AutoSize = true;
            useRegex.Name = "useRegex";
            useRegex.TabIndex = 3;
            useRegex.UseVisualStyleBackColor = true;

            regexLabel.Anchor = AnchorStyles.Left;
            regexLabel.AutoSize = true;
            regexLabel.Name = "regexLabel";
            regexLabel.TabIndex = 4;

            regex.Size = new Size(260, 20);
            regex.Name = "regex";
            regex.TabIndex = 5;

            useAnimatedGifs.AutoSize = true;
            useAnimatedGifs.Name = "useAnimatedGifs";
            useAnimatedGifs.TabIndex = 6;
            useAnimatedGifs.UseVisualStyleBackColor = true;

            stretchEmoticons.AutoSize = true;
            stretchEmoticons.Name = "stretchEmoticons";
            stretchEmoticons.TabIndex = 7;
            stretchEmoticons.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "EmoticonsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
