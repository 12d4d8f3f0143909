/*
 * Builds the main highlight options page from twelve auto-sized check boxes, one per row of a
 * two-column table, with each box spanning both columns. The constructor lays the boxes out and
 * then sets their localized labels. Several labels are made by joining a shared prefix and a
 * message kind with a space. The read-only properties expose the check boxes themselves, so their
 * checked state lives only in the controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.HighlightTabs
{
    /// <summary>
    /// Main page of the highlight options: alerts, sounds, tips, tray icon and whois.
    /// </summary>
    internal class HighlightTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useHighlight;
        private CustomCheckBox flashWhole;
        private CustomCheckBox highNotice;
        private CustomCheckBox sounds;
        private CustomCheckBox focusedSound;
        private CustomCheckBox playActive;
        private CustomCheckBox tips;
        private CustomCheckBox animateIcon;
        private CustomCheckBox animateIconPrivate;
        private CustomCheckBox animateIconChannel;
        private CustomCheckBox highWhois;
        private CustomCheckBox privWhois;

        /// <summary>
        /// The owning page passes itself in, as it does for the tabs that need it; this tab keeps
        /// nothing of it.
        /// </summary>
        internal HighlightTab(Highlights highlights)
        {
            AutoScroll = true;
            // The boxes are created here, so this call must come before the label assignments that
            // follow.
            InitializeComponent();

            useHighlight.Text = Language.UseHighlight;
            flashWhole.Text = Language.HighlightEntireLine;
            highNotice.Text = Language.EnableNoticeAlert;
            sounds.Text = Language.Enablesounds;
            focusedSound.Text = Language.OnlyPlaySoundsIfZensaLixIsNotFocused;
            playActive.Text = Language.PlayInActiveWindows;
            tips.Text = Language.EnableTips;
            // Three tray-icon labels share the AnimateTrayiconOn prefix; for example, the private
            // one reads AnimateTrayiconOn + " " + PrivateMessage.
            animateIcon.Text = Language.AnimateTrayiconOn + " " + Language.Highlights;
            animateIconPrivate.Text = Language.AnimateTrayiconOn + " " + Language.PrivateMessage;
            animateIconChannel.Text = Language.AnimateTrayiconOn + " " + Language.ChannelMessage;
            // The two whois labels use the same pattern, one for highlights and one for private
            // messages.
            highWhois.Text = Language.WhoisOn + " " + Language.Highlights;
            privWhois.Text = Language.WhoisOn + " " + Language.PrivateMessage;
        }

        internal CustomCheckBox UseHighlight => useHighlight;
        internal CustomCheckBox FlashWhole => flashWhole;
        internal CustomCheckBox HighNotice => highNotice;
        internal CustomCheckBox Sounds => sounds;
        internal CustomCheckBox FocusedSound => focusedSound;
        internal CustomCheckBox PlayActive => playActive;
        internal CustomCheckBox Tips => tips;
        internal CustomCheckBox AnimateIcon => animateIcon;
        internal CustomCheckBox AnimateIconPrivate => animateIconPrivate;
        internal CustomCheckBox AnimateIconChannel => animateIconChannel;
        internal CustomCheckBox HighWhois => highWhois;
        internal CustomCheckBox PrivWhois => privWhois;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows 0 to 11 and TabIndex 0 to 11 run in the same order, so Tab moves straight down the
        /// page. Adding a box means giving it a row and a column span of 2, and raising RowCount
        /// above 12.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useHighlight = new CustomCheckBox();
            flashWhole = new CustomCheckBox();
            highNotice = new CustomCheckBox();
            sounds = new CustomCheckBox();
            focusedSound = new CustomCheckBox();
            playActive = new CustomCheckBox();
            tips = new CustomCheckBox();
            animateIcon = new CustomCheckBox();
            animateIconPrivate = new CustomCheckBox();
            animateIconChannel = new CustomCheckBox();
            highWhois = new CustomCheckBox();
            privWhois = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useHighlight, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useHighlight, 2);
            tableLayoutPanel1.Controls.Add(flashWhole, 0, 1);
            tableLayoutPanel1.SetColumnSpan(flashWhole, 2);
            tableLayoutPanel1.Controls.Add(highNotice, 0, 2);
            tableLayoutPanel1.SetColumnSpan(highNotice, 2);
            tableLayoutPanel1.Controls.Add(sounds, 0, 3);
            tableLayoutPanel1.SetColumnSpan(sounds, 2);
            tableLayoutPanel1.Controls.Add(focusedSound, 0, 4);
            tableLayoutPanel1.SetColumnSpan(focusedSound, 2);
            tableLayoutPanel1.Controls.Add(playActive, 0, 5);
            tableLayoutPanel1.SetColumnSpan(playActive, 2);
            tableLayoutPanel1.Controls.Add(tips, 0, 6);
            tableLayoutPanel1.SetColumnSpan(tips, 2);
            tableLayoutPanel1.Controls.Add(animateIcon, 0, 7);
            tableLayoutPanel1.SetColumnSpan(animateIcon, 2);
            tableLayoutPanel1.Controls.Add(animateIconPrivate, 0, 8);
            tableLayoutPanel1.SetColumnSpan(animateIconPrivate, 2);
            tableLayoutPanel1.Controls.Add(animateIconChannel, 0, 9);
            tableLayoutPanel1.SetColumnSpan(animateIconChannel, 2);
            tableLayoutPanel1.Controls.Add(highWhois, 0, 10);
            tableLayoutPanel1.SetColumnSpan(highWhois, 2);
            tableLayoutPanel1.Controls.Add(privWhois, 0, 11);
            tableLayoutPanel1.SetColumnSpan(privWhois, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 12;
            tableLayoutPanel1.TabIndex = 0;

            useHighlight.AutoSize = true;
            useHighlight.Name = "useHighlight";
            useHighlight.TabIndex = 0;
            useHighlight.UseVisualStyleBackColor = true;

            flashWhole.AutoSize = true;
            flashWhole.Name = "flashWhole";
            flashWhole.TabIndex = 1;
            flashWhole.UseVisualStyleBackColor = true;

            highNotice.AutoSize = true;
            highNotice.Name = "highNotice";
            highNotice.TabIndex = 2;
            highNotice.UseVisualStyleBackColor = true;

            sounds.AutoSize = true;
            sounds.Name = "sounds";
            sounds.TabIndex = 3;
            sounds.UseVisualStyleBackColor = true;

            focusedSound.AutoSize = true;
            focusedSound.Name = "focusedSound";
            focusedSound.TabIndex = 4;
            focusedSound.UseVisualStyleBackColor = true;

            playActive.AutoSize = true;
            playActive.Name = "playActive";
            playActive.TabIndex = 5;
            playActive.UseVisualStyleBackColor = true;

            tips.AutoSize = true;
            tips.Name = "tips";
            tips.TabIndex = 6;
            tips.UseVisualStyleBackColor = true;

            animateIcon.AutoSize = true;
            animateIcon.Name = "animateIcon";
            animateIcon.TabIndex = 7;
            animateIcon.UseVisualStyleBackColor = true;

            animateIconPrivate.AutoSize = true;
            animateIconPrivate.Name = "animateIconPrivate";
            animateIconPrivate.TabIndex = 8;
            animateIconPrivate.UseVisualStyleBackColor = true;

            animateIconChannel.AutoSize = true;
            animateIconChannel.Name = "animateIconChannel";
            animateIconChannel.TabIndex = 9;
            animateIconChannel.UseVisualStyleBackColor = true;

            highWhois.AutoSize = true;
            highWhois.Name = "highWhois";
            highWhois.TabIndex = 10;
            highWhois.UseVisualStyleBackColor = true;

            privWhois.AutoSize = true;
            privWhois.Name = "privWhois";
            privWhois.TabIndex = 11;
            privWhois.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "HighlightTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
