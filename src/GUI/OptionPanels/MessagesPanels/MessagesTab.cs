/*
 * Builds the main page of message options. It has five number fields for buffer size, wrap indent,
 * borders and pixel spacing, a line spacing list, and fourteen check boxes for display and
 * stripping choices. InitializeComponent creates the controls and lays them out in a two column
 * table of 20 rows. The constructor then sets the texts, unit suffixes and spacing items. The
 * properties expose each control for reading and writing. AutoScroll is set before the controls
 * are built, so the page can scroll once the auto sized table outgrows the tab's area.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MessagesPanels
{
    /// <summary>
    /// Main page of the message options: buffer, borders, spacing and what is shown or stripped.
    /// Spacing index n adds n half lines to each line.
    /// </summary>
    internal class MessagesTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomNumeric msgMaxBuffer;
        private Label msgMaxBufferLabel;
        private CustomNumeric msgWrapWidth;
        private Label msgWrapWidthLabel;
        private CustomNumeric leftBorder;
        private Label leftBorderLabel;
        private CustomNumeric bottomBorder;
        private Label bottomBorderLabel;
        private CustomComboBox spacing;
        private Label spacingLabel;
        private CustomNumeric pixelSpacing;
        private Label pixelSpacingLabel;
        private CustomCheckBox hoverMatch;
        private CustomCheckBox boldify;
        private CustomCheckBox stripmirc;
        private CustomCheckBox stripTopicbox;
        private CustomCheckBox autoCopy;
        private CustomCheckBox msgEmptyLine;
        private CustomCheckBox dayChanged;
        private CustomCheckBox showJoined;
        private CustomCheckBox msgIgnoreTime;
        private CustomCheckBox msgIgnoreNick;
        private CustomCheckBox ignoreConsecutiveTime;
        private CustomCheckBox splitMessages;
        private CustomCheckBox showLines;
        private CustomCheckBox useDrawtext;

        internal MessagesTab()
        {
            AutoScroll = true;
            InitializeComponent();

            msgMaxBufferLabel.Text = string.Format("{0}:", Language.Maxbuffer);
            // The buffer is counted in lines, while the other four numeric fields take the pixel
            // unit.
            msgMaxBuffer.Suffix = " " + Language.Lines;
            msgWrapWidthLabel.Text = string.Format("{0}:", Language.IndentWrappedLinesWith);
            msgWrapWidth.Suffix = " " + Language.Pixels;
            leftBorderLabel.Text = string.Format("{0}:", Language.LeftBorder);
            leftBorder.Suffix = " " + Language.Pixels;
            bottomBorderLabel.Text = string.Format("{0}:", Language.BottomBorder);
            bottomBorder.Suffix = " " + Language.Pixels;
            spacingLabel.Text = string.Format("{0}:", Language.LineSpacing);
            // The add order fixes each value's index: "1" is index 0 and "2.5" is index 3, so
            // inserting a value would shift the meaning of every later index.
            spacing.Items.Add("1");
            spacing.Items.Add("1.5");
            spacing.Items.Add("2");
            spacing.Items.Add("2.5");
            spacing.Items.Add("3");
            pixelSpacingLabel.Text = string.Format("{0}:", Language.Spacing);
            pixelSpacing.Suffix = " " + Language.Pixels;
            hoverMatch.Text = Language.HighlightMatchingLines;
            boldify.Text = Language.MakeCertainPartOfMessagesBold;
            stripmirc.Text = Language.StripMIRCTagsColorsBoldItalicUnderline;
            stripTopicbox.Text = Language.StripMIRCTagsInTopicbox;
            autoCopy.Text = Language.AutoCopySelectedTextToClipboard;
            msgEmptyLine.Text = Language.ShowEmptyLineBottom;
            dayChanged.Text = Language.ShowDayChangedMessage;
            showJoined.Text = Language.ShowNowTalkingRejoined;
            msgIgnoreTime.Text = Language.IgnoreTimestamp;
            msgIgnoreNick.Text = Language.IgnoreNickForConsecutiveMessages;
            ignoreConsecutiveTime.Text = Language.IgnoreTimestampsTime;
            splitMessages.Text = Language.SplitLongChannelPrivateMessages;
            showLines.Text = Language.ShowLinesBetweenMessages;
            useDrawtext.Text = Language.UseAlternativeTextRendering;
        }

        internal CustomNumeric MsgMaxBuffer => msgMaxBuffer;
        internal CustomNumeric MsgWrapWidth => msgWrapWidth;
        internal CustomNumeric LeftBorder => leftBorder;
        internal CustomNumeric BottomBorder => bottomBorder;
        internal CustomComboBox Spacing => spacing;
        internal CustomNumeric PixelSpacing => pixelSpacing;
        internal CustomCheckBox HoverMatch => hoverMatch;
        internal CustomCheckBox Boldify => boldify;
        internal CustomCheckBox Stripmirc => stripmirc;
        internal CustomCheckBox StripTopicbox => stripTopicbox;
        internal CustomCheckBox AutoCopy => autoCopy;
        internal CustomCheckBox MsgEmptyLine => msgEmptyLine;
        internal CustomCheckBox DayChanged => dayChanged;
        internal CustomCheckBox ShowJoined => showJoined;
        internal CustomCheckBox MsgIgnoreTime => msgIgnoreTime;
        internal CustomCheckBox MsgIgnoreNick => msgIgnoreNick;
        internal CustomCheckBox IgnoreConsecutiveTime => ignoreConsecutiveTime;
        internal CustomCheckBox SplitMessages => splitMessages;
        internal CustomCheckBox ShowLines => showLines;
        internal CustomCheckBox UseDrawtext => useDrawtext;

        /// <summary>
        /// base.Dispose also disposes the child controls, so the table and its inputs are released
        /// with the page.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows 0 to 5 pair a label in column 0 with its input in column 1. Rows 6 to 19 each hold
        /// one check box spanning both columns, matching RowCount 20. Labels anchored only Left sit
        /// vertically centered at the left of their cell. The numeric fields take 0 to 2147483647,
        /// except pixelSpacing, which is limited to -100 to 100 and is the only field allowing
        /// negative values. Layout is suspended while controls are added, then PerformLayout runs
        /// one pass at the end.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            msgMaxBuffer = new CustomNumeric();
            msgMaxBufferLabel = new Label();
            msgWrapWidth = new CustomNumeric();
            msgWrapWidthLabel = new Label();
            leftBorder = new CustomNumeric();
            leftBorderLabel = new Label();
            bottomBorder = new CustomNumeric();
            bottomBorderLabel = new Label();
            spacing = new CustomComboBox();
            spacingLabel = new Label();
            pixelSpacing = new CustomNumeric();
            pixelSpacingLabel = new Label();
            hoverMatch = new CustomCheckBox();
            boldify = new CustomCheckBox();
            stripmirc = new CustomCheckBox();
            stripTopicbox = new CustomCheckBox();
            autoCopy = new CustomCheckBox();
            msgEmptyLine = new CustomCheckBox();
            dayChanged = new CustomCheckBox();
            showJoined = new CustomCheckBox();
            msgIgnoreTime = new CustomCheckBox();
            msgIgnoreNick = new CustomCheckBox();
            ignoreConsecutiveTime = new CustomCheckBox();
            splitMessages = new CustomCheckBox();
            showLines = new CustomCheckBox();
            useDrawtext = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(msgMaxBufferLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(msgMaxBuffer, 1, 0);
            tableLayoutPanel1.Controls.Add(msgWrapWidthLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(msgWrapWidth, 1, 1);
            tableLayoutPanel1.Controls.Add(leftBorderLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(leftBorder, 1, 2);
            tableLayoutPanel1.Controls.Add(bottomBorderLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(bottomBorder, 1, 3);
            tableLayoutPanel1.Controls.Add(spacingLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(spacing, 1, 4);
            tableLayoutPanel1.Controls.Add(pixelSpacingLabel, 0, 5);
            tableLayoutPanel1.Controls.Add(pixelSpacing, 1, 5);
            tableLayoutPanel1.Controls.Add(hoverMatch, 0, 6);
            tableLayoutPanel1.SetColumnSpan(hoverMatch, 2);
            tableLayoutPanel1.Controls.Add(boldify, 0, 7);
            tableLayoutPanel1.SetColumnSpan(boldify, 2);
            tableLayoutPanel1.Controls.Add(stripmirc, 0, 8);
            tableLayoutPanel1.SetColumnSpan(stripmirc, 2);
            tableLayoutPanel1.Controls.Add(stripTopicbox, 0, 9);
            tableLayoutPanel1.SetColumnSpan(stripTopicbox, 2);
            tableLayoutPanel1.Controls.Add(autoCopy, 0, 10);
            tableLayoutPanel1.SetColumnSpan(autoCopy, 2);
            tableLayoutPanel1.Controls.Add(msgEmptyLine, 0, 11);
            tableLayoutPanel1.SetColumnSpan(msgEmptyLine, 2);
            tableLayoutPanel1.Controls.Add(dayChanged, 0, 12);
            tableLayoutPanel1.SetColumnSpan(dayChanged, 2);
            tableLayoutPanel1.Controls.Add(showJoined, 0, 13);
            tableLayoutPanel1.SetColumnSpan(showJoined, 2);
            tableLayoutPanel1.Controls.Add(msgIgnoreTime, 0, 14);
            tableLayoutPanel1.SetColumnSpan(msgIgnoreTime, 2);
            tableLayoutPanel1.Controls.Add(msgIgnoreNick, 0, 15);
            tableLayoutPanel1.SetColumnSpan(msgIgnoreNick, 2);
            tableLayoutPanel1.Controls.Add(ignoreConsecutiveTime, 0, 16);
            tableLayoutPanel1.SetColumnSpan(ignoreConsecutiveTime, 2);
            tableLayoutPanel1.Controls.Add(splitMessages, 0, 17);
            tableLayoutPanel1.SetColumnSpan(splitMessages, 2);
            tableLayoutPanel1.Controls.Add(showLines, 0, 18);
            tableLayoutPanel1.SetColumnSpan(showLines, 2);
            tableLayoutPanel1.Controls.Add(useDrawtext, 0, 19);
            tableLayoutPanel1.SetColumnSpan(useDrawtext, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 20;
            tableLayoutPanel1.TabIndex = 0;

            msgMaxBufferLabel.Anchor = AnchorStyles.Left;
            msgMaxBufferLabel.AutoSize = true;
            msgMaxBufferLabel.Name = "msgMaxBufferLabel";
            msgMaxBufferLabel.TabIndex = 0;

            msgMaxBuffer.Maximum = 2147483647;
            msgMaxBuffer.Minimum = 0;
            msgMaxBuffer.Size = new Size(90, 20);
            msgMaxBuffer.Name = "msgMaxBuffer";
            msgMaxBuffer.TabIndex = 1;

            msgWrapWidthLabel.Anchor = AnchorStyles.Left;
            msgWrapWidthLabel.AutoSize = true;
            msgWrapWidthLabel.Name = "msgWrapWidthLabel";
            msgWrapWidthLabel.TabIndex = 2;

            msgWrapWidth.Maximum = 2147483647;
            msgWrapWidth.Minimum = 0;
            msgWrapWidth.Size = new Size(90, 20);
            msgWrapWidth.Name = "msgWrapWidth";
            msgWrapWidth.TabIndex = 3;

            leftBorderLabel.Anchor = AnchorStyles.Left;
            leftBorderLabel.AutoSize = true;
            leftBorderLabel.Name = "leftBorderLabel";
            leftBorderLabel.TabIndex = 4;

            leftBorder.Maximum = 2147483647;
            leftBorder.Minimum = 0;
            leftBorder.Size = new Size(90, 20);
            leftBorder.Name = "leftBorder";
            leftBorder.TabIndex = 5;

            bottomBorderLabel.Anchor = AnchorStyles.Left;
            bottomBorderLabel.AutoSize = true;
            bottomBorderLabel.Name = "bottomBorderLabel";
            bottomBorderLabel.TabIndex = 6;

            bottomBorder.Maximum = 2147483647;
            bottomBorder.Minimum = 0;
            bottomBorder.Size = new Size(90, 20);
            bottomBorder.Name = "bottomBorder";
            bottomBorder.TabIndex = 7;

            spacingLabel.Anchor = AnchorStyles.Left;
            spacingLabel.AutoSize = true;
            spacingLabel.Name = "spacingLabel";
            spacingLabel.TabIndex = 8;

            spacing.DropDownStyle = ComboBoxStyle.DropDownList;
            spacing.FormattingEnabled = true;
            spacing.Size = new Size(220, 21);
            spacing.Name = "spacing";
            spacing.TabIndex = 9;

            pixelSpacingLabel.Anchor = AnchorStyles.Left;
            pixelSpacingLabel.AutoSize = true;
            pixelSpacingLabel.Name = "pixelSpacingLabel";
            pixelSpacingLabel.TabIndex = 10;

            pixelSpacing.Maximum = 100;
            pixelSpacing.Minimum = -100;
            pixelSpacing.Size = new Size(90, 20);
            pixelSpacing.Name = "pixelSpacing";
            pixelSpacing.TabIndex = 11;

            hoverMatch.AutoSize = true;
            hoverMatch.Name = "hoverMatch";
            hoverMatch.TabIndex = 12;
            hoverMatch.UseVisualStyleBackColor = true;

            boldify.AutoSize = true;
            boldify.Name = "boldify";
            boldify.TabIndex = 13;
            boldify.UseVisualStyleBackColor = true;

            stripmirc.AutoSize = true;
            stripmirc.Name = "stripmirc";
            stripmirc.TabIndex = 14;
            stripmirc.UseVisualStyleBackColor = true;

            stripTopicbox.AutoSize = true;
            stripTopicbox.Name = "stripTopicbox";
            stripTopicbox.TabIndex = 15;
            stripTopicbox.UseVisualStyleBackColor = true;

            autoCopy.AutoSize = true;
            autoCopy.Name = "autoCopy";
            autoCopy.TabIndex = 16;
            autoCopy.UseVisualStyleBackColor = true;

            msgEmptyLine.AutoSize = true;
            msgEmptyLine.Name = "msgEmptyLine";
            msgEmptyLine.TabIndex = 17;
            msgEmptyLine.UseVisualStyleBackColor = true;

            dayChanged.AutoSize = true;
            dayChanged.Name = "dayChanged";
            dayChanged.TabIndex = 18;
            dayChanged.UseVisualStyleBackColor = true;

            showJoined.AutoSize = true;
            showJoined.Name = "showJoined";
            showJoined.TabIndex = 19;
            showJoined.UseVisualStyleBackColor = true;

            msgIgnoreTime.AutoSize = true;
            msgIgnoreTime.Name = "msgIgnoreTime";
            msgIgnoreTime.TabIndex = 20;
            msgIgnoreTime.UseVisualStyleBackColor = true;

            msgIgnoreNick.AutoSize = true;
            msgIgnoreNick.Name = "msgIgnoreNick";
            msgIgnoreNick.TabIndex = 21;
            msgIgnoreNick.UseVisualStyleBackColor = true;

            ignoreConsecutiveTime.AutoSize = true;
            ignoreConsecutiveTime.Name = "ignoreConsecutiveTime";
            ignoreConsecutiveTime.TabIndex = 22;
            ignoreConsecutiveTime.UseVisualStyleBackColor = true;

            splitMessages.AutoSize = true;
            splitMessages.Name = "splitMessages";
            splitMessages.TabIndex = 23;
            splitMessages.UseVisualStyleBackColor = true;

            showLines.AutoSize = true;
            showLines.Name = "showLines";
            showLines.TabIndex = 24;
            showLines.UseVisualStyleBackColor = true;

            useDrawtext.AutoSize = true;
            useDrawtext.Name = "useDrawtext";
            useDrawtext.TabIndex = 25;
            useDrawtext.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "MessagesTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
