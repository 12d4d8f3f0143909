/*
 * Shows one labeled drop-down per channel event type: joins, parts, quits, kicks, nick changes,
 * modes, topics, names, CTCPs and notices. The constructor builds the ten-row table first, then
 * gives each label its localized name plus a colon and each combo the same three choices in the
 * same order. Outer code reads and sets the choices through the matching properties. Because every
 * combo gets its items in that fixed order, the position of an item is what a selected index
 * means, so reordering the three Add calls for one combo changes what each index of that combo
 * names.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.EventsTabs
{
    /// <summary>
    /// Page of the events options: one combo per event picks the window its messages go to.
    /// Index 0 shows the event in the channel, 1 in the server window and 2 hides it.
    /// </summary>
    internal class ChannelEventsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox eventJoin;
        private Label eventJoinLabel;
        private CustomComboBox eventPart;
        private Label eventPartLabel;
        private CustomComboBox eventQuit;
        private Label eventQuitLabel;
        private CustomComboBox eventKick;
        private Label eventKickLabel;
        private CustomComboBox eventNick;
        private Label eventNickLabel;
        private CustomComboBox eventMode;
        private Label eventModeLabel;
        private CustomComboBox eventTopic;
        private Label eventTopicLabel;
        private CustomComboBox eventNames;
        private Label eventNamesLabel;
        private CustomComboBox eventsChannelCtcp;
        private Label eventsChannelCtcpLabel;
        private CustomComboBox eventsChannelNotice;
        private Label eventsChannelNoticeLabel;

        internal ChannelEventsTab()
        {
            AutoScroll = true;
            // InitializeComponent creates the combos and labels; filling their Items before it
            // would throw NullReferenceException.
            InitializeComponent();

            eventJoinLabel.Text = string.Format("{0}:", Language.Joins);
            // The items are added here, after layout, and no SelectedIndex is set, so each combo
            // starts with no choice (-1) until outer code picks one.
            eventJoin.Items.Add(Language.Channel);
            eventJoin.Items.Add(Language.StatusWindow);
            eventJoin.Items.Add(Language.Hide);
            eventPartLabel.Text = string.Format("{0}:", Language.Parts);
            eventPart.Items.Add(Language.Channel);
            eventPart.Items.Add(Language.StatusWindow);
            eventPart.Items.Add(Language.Hide);
            eventQuitLabel.Text = string.Format("{0}:", Language.Quits);
            eventQuit.Items.Add(Language.Channel);
            eventQuit.Items.Add(Language.StatusWindow);
            eventQuit.Items.Add(Language.Hide);
            eventKickLabel.Text = string.Format("{0}:", Language.Kicks);
            eventKick.Items.Add(Language.Channel);
            eventKick.Items.Add(Language.StatusWindow);
            eventKick.Items.Add(Language.Hide);
            eventNickLabel.Text = string.Format("{0}:", Language.Nicks);
            eventNick.Items.Add(Language.Channel);
            eventNick.Items.Add(Language.StatusWindow);
            eventNick.Items.Add(Language.Hide);
            eventModeLabel.Text = string.Format("{0}:", Language.Modes);
            eventMode.Items.Add(Language.Channel);
            eventMode.Items.Add(Language.StatusWindow);
            eventMode.Items.Add(Language.Hide);
            eventTopicLabel.Text = string.Format("{0}:", Language.Topics);
            eventTopic.Items.Add(Language.Channel);
            eventTopic.Items.Add(Language.StatusWindow);
            eventTopic.Items.Add(Language.Hide);
            eventNamesLabel.Text = string.Format("{0}:", Language.Names);
            eventNames.Items.Add(Language.Channel);
            eventNames.Items.Add(Language.StatusWindow);
            eventNames.Items.Add(Language.Hide);
            eventsChannelCtcpLabel.Text = string.Format("{0}:", Language.Ctcps);
            eventsChannelCtcp.Items.Add(Language.Channel);
            eventsChannelCtcp.Items.Add(Language.StatusWindow);
            eventsChannelCtcp.Items.Add(Language.Hide);
            eventsChannelNoticeLabel.Text = string.Format("{0}:", Language.Notices);
            eventsChannelNotice.Items.Add(Language.Channel);
            eventsChannelNotice.Items.Add(Language.StatusWindow);
            eventsChannelNotice.Items.Add(Language.Hide);
        }

        /// <summary>
        /// These properties return the combos themselves, not copies of their state, so setting
        /// SelectedIndex through them changes what the page shows.
        /// </summary>
        internal CustomComboBox EventJoin => eventJoin;
        internal CustomComboBox EventPart => eventPart;
        internal CustomComboBox EventQuit => eventQuit;
        internal CustomComboBox EventKick => eventKick;
        internal CustomComboBox EventNick => eventNick;
        internal CustomComboBox EventMode => eventMode;
        internal CustomComboBox EventTopic => eventTopic;
        internal CustomComboBox EventNames => eventNames;
        internal CustomComboBox EventsChannelCtcp => eventsChannelCtcp;
        internal CustomComboBox EventsChannelNotice => eventsChannelNotice;

        /// <summary>
        /// The base Dispose runs last, after the components container, when there is one, is
        /// released.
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
        /// Labels go in column 0 and combos in column 1 of rows 0 to 9, in the same event order as
        /// the constructor. Labels take even tab indexes and combos odd ones; labels do not take
        /// focus, so Tab moves down the combos row by row. DropDownList stops typing, so each combo
        /// holds one of its three items or no selection.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            eventJoin = new CustomComboBox();
            eventJoinLabel = new Label();
            eventPart = new CustomComboBox();
            eventPartLabel = new Label();
            eventQuit = new CustomComboBox();
            eventQuitLabel = new Label();
            eventKick = new CustomComboBox();
            eventKickLabel = new Label();
            eventNick = new CustomComboBox();
            eventNickLabel = new Label();
            eventMode = new CustomComboBox();
            eventModeLabel = new Label();
            eventTopic = new CustomComboBox();
            eventTopicLabel = new Label();
            eventNames = new CustomComboBox();
            eventNamesLabel = new Label();
            eventsChannelCtcp = new CustomComboBox();
            eventsChannelCtcpLabel = new Label();
            eventsChannelNotice = new CustomComboBox();
            eventsChannelNoticeLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(eventJoinLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(eventJoin, 1, 0);
            tableLayoutPanel1.Controls.Add(eventPartLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(eventPart, 1, 1);
            tableLayoutPanel1.Controls.Add(eventQuitLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(eventQuit, 1, 2);
            tableLayoutPanel1.Controls.Add(eventKickLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(eventKick, 1, 3);
            tableLayoutPanel1.Controls.Add(eventNickLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(eventNick, 1, 4);
            tableLayoutPanel1.Controls.Add(eventModeLabel, 0, 5);
            tableLayoutPanel1.Controls.Add(eventMode, 1, 5);
            tableLayoutPanel1.Controls.Add(eventTopicLabel, 0, 6);
            tableLayoutPanel1.Controls.Add(eventTopic, 1, 6);
            tableLayoutPanel1.Controls.Add(eventNamesLabel, 0, 7);
            tableLayoutPanel1.Controls.Add(eventNames, 1, 7);
            tableLayoutPanel1.Controls.Add(eventsChannelCtcpLabel, 0, 8);
            tableLayoutPanel1.Controls.Add(eventsChannelCtcp, 1, 8);
            tableLayoutPanel1.Controls.Add(eventsChannelNoticeLabel, 0, 9);
            tableLayoutPanel1.Controls.Add(eventsChannelNotice, 1, 9);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 10;
            tableLayoutPanel1.TabIndex = 0;

            eventJoinLabel.Anchor = AnchorStyles.Left;
            eventJoinLabel.AutoSize = true;
            eventJoinLabel.Name = "eventJoinLabel";
            eventJoinLabel.TabIndex = 0;

            eventJoin.DropDownStyle = ComboBoxStyle.DropDownList;
            eventJoin.FormattingEnabled = true;
            eventJoin.Size = new Size(220, 21);
            eventJoin.Name = "eventJoin";
            eventJoin.TabIndex = 1;

            eventPartLabel.Anchor = AnchorStyles.Left;
            eventPartLabel.AutoSize = true;
            eventPartLabel.Name = "eventPartLabel";
            eventPartLabel.TabIndex = 2;

            eventPart.DropDownStyle = ComboBoxStyle.DropDownList;
            eventPart.FormattingEnabled = true;
            eventPart.Size = new Size(220, 21);
            eventPart.Name = "eventPart";
            eventPart.TabIndex = 3;

            eventQuitLabel.Anchor = AnchorStyles.Left;
            eventQuitLabel.AutoSize = true;
            eventQuitLabel.Name = "eventQuitLabel";
            eventQuitLabel.TabIndex = 4;

            eventQuit.DropDownStyle = ComboBoxStyle.DropDownList;
            eventQuit.FormattingEnabled = true;
            eventQuit.Size = new Size(220, 21);
            eventQuit.Name = "eventQuit";
            eventQuit.TabIndex = 5;

            eventKickLabel.Anchor = AnchorStyles.Left;
            eventKickLabel.AutoSize = true;
            eventKickLabel.Name = "eventKickLabel";
            eventKickLabel.TabIndex = 6;

            eventKick.DropDownStyle = ComboBoxStyle.DropDownList;
            eventKick.FormattingEnabled = true;
            eventKick.Size = new Size(220, 21);
            eventKick.Name = "eventKick";
            eventKick.TabIndex = 7;

            eventNickLabel.Anchor = AnchorStyles.Left;
            eventNickLabel.AutoSize = true;
            eventNickLabel.Name = "eventNickLabel";
            eventNickLabel.TabIndex = 8;

            eventNick.DropDownStyle = ComboBoxStyle.DropDownList;
            eventNick.FormattingEnabled = true;
            eventNick.Size = new Size(220, 21);
            eventNick.Name = "eventNick";
            eventNick.TabIndex = 9;

            eventModeLabel.Anchor = AnchorStyles.Left;
            eventModeLabel.AutoSize = true;
            eventModeLabel.Name = "eventModeLabel";
            eventModeLabel.TabIndex = 10;

            eventMode.DropDownStyle = ComboBoxStyle.DropDownList;
            eventMode.FormattingEnabled = true;
            eventMode.Size = new Size(220, 21);
            eventMode.Name = "eventMode";
            eventMode.TabIndex = 11;

            eventTopicLabel.Anchor = AnchorStyles.Left;
            eventTopicLabel.AutoSize = true;
            eventTopicLabel.Name = "eventTopicLabel";
            eventTopicLabel.TabIndex = 12;

            eventTopic.DropDownStyle = ComboBoxStyle.DropDownList;
            eventTopic.FormattingEnabled = true;
            eventTopic.Size = new Size(220, 21);
            eventTopic.Name = "eventTopic";
            eventTopic.TabIndex = 13;

            eventNamesLabel.Anchor = AnchorStyles.Left;
            eventNamesLabel.AutoSize = true;
            eventNamesLabel.Name = "eventNamesLabel";
            eventNamesLabel.TabIndex = 14;

            eventNames.DropDownStyle = ComboBoxStyle.DropDownList;
            eventNames.FormattingEnabled = true;
            eventNames.Size = new Size(220, 21);
            eventNames.Name = "eventNames";
            eventNames.TabIndex = 15;

            eventsChannelCtcpLabel.Anchor = AnchorStyles.Left;
            eventsChannelCtcpLabel.AutoSize = true;
            eventsChannelCtcpLabel.Name = "eventsChannelCtcpLabel";
            eventsChannelCtcpLabel.TabIndex = 16;

            eventsChannelCtcp.DropDownStyle = ComboBoxStyle.DropDownList;
            eventsChannelCtcp.FormattingEnabled = true;
            eventsChannelCtcp.Size = new Size(220, 21);
            eventsChannelCtcp.Name = "eventsChannelCtcp";
            eventsChannelCtcp.TabIndex = 17;

            eventsChannelNoticeLabel.Anchor = AnchorStyles.Left;
            eventsChannelNoticeLabel.AutoSize = true;
            eventsChannelNoticeLabel.Name = "eventsChannelNoticeLabel";
            eventsChannelNoticeLabel.TabIndex = 18;

            eventsChannelNotice.DropDownStyle = ComboBoxStyle.DropDownList;
            eventsChannelNotice.FormattingEnabled = true;
            eventsChannelNotice.Size = new Size(220, 21);
            eventsChannelNotice.Name = "eventsChannelNotice";
            eventsChannelNotice.TabIndex = 19;

            Controls.Add(tableLayoutPanel1);
            Name = "ChannelEventsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
