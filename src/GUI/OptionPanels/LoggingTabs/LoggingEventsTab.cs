/*
 * Builds the logging options page for nine chat event types: each gets a label and a three-choice
 * drop-down list in one row of a two-column table. InitializeComponent creates and places the
 * controls, then the constructor fills in localized labels and choices. The owning panel reads and
 * sets the selections through the internal properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.LoggingTabs
{
    /// <summary>
    /// Page of the logging options per event. Index 0 logs what is shown, 1 always logs and 2
    /// never logs.
    /// </summary>
    internal class LoggingEventsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox messages;
        private Label messagesLabel;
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
        private CustomComboBox eventModes;
        private Label eventModesLabel;
        private CustomComboBox eventTopic;
        private Label eventTopicLabel;
        private CustomComboBox eventCtcp;
        private Label eventCtcpLabel;

        internal LoggingEventsTab()
        {
            // Lets the page scroll when the auto-sized table grows beyond the tab's visible area.
            AutoScroll = true;
            // Must run before the lines below, which use the controls it creates; until it runs
            // every control field is null.
            InitializeComponent();

            messagesLabel.Text = string.Format("{0}:", Language.Messages);
            // The three choices are added in the same order to every list, so an index means the
            // same choice on each; changing the order changes what stored indices mean.
            messages.Items.Add(Language.Default);
            messages.Items.Add(Language.Show);
            messages.Items.Add(Language.Hide);
            eventJoinLabel.Text = string.Format("{0}:", Language.Joins);
            eventJoin.Items.Add(Language.Default);
            eventJoin.Items.Add(Language.Show);
            eventJoin.Items.Add(Language.Hide);
            eventPartLabel.Text = string.Format("{0}:", Language.Parts);
            eventPart.Items.Add(Language.Default);
            eventPart.Items.Add(Language.Show);
            eventPart.Items.Add(Language.Hide);
            eventQuitLabel.Text = string.Format("{0}:", Language.Quits);
            eventQuit.Items.Add(Language.Default);
            eventQuit.Items.Add(Language.Show);
            eventQuit.Items.Add(Language.Hide);
            eventKickLabel.Text = string.Format("{0}:", Language.Kicks);
            eventKick.Items.Add(Language.Default);
            eventKick.Items.Add(Language.Show);
            eventKick.Items.Add(Language.Hide);
            eventNickLabel.Text = string.Format("{0}:", Language.Nicks);
            eventNick.Items.Add(Language.Default);
            eventNick.Items.Add(Language.Show);
            eventNick.Items.Add(Language.Hide);
            eventModesLabel.Text = string.Format("{0}:", Language.Modes);
            eventModes.Items.Add(Language.Default);
            eventModes.Items.Add(Language.Show);
            eventModes.Items.Add(Language.Hide);
            eventTopicLabel.Text = string.Format("{0}:", Language.Topics);
            eventTopic.Items.Add(Language.Default);
            eventTopic.Items.Add(Language.Show);
            eventTopic.Items.Add(Language.Hide);
            eventCtcpLabel.Text = string.Format("{0}:", Language.Ctcps);
            eventCtcp.Items.Add(Language.Default);
            eventCtcp.Items.Add(Language.Show);
            eventCtcp.Items.Add(Language.Hide);
        }

        /// <summary>
        /// The lists themselves are exposed, so the caller reads and sets SelectedIndex directly;
        /// nothing here selects an entry, so each list starts with no selection (index -1) until
        /// the caller sets one.
        /// </summary>
        internal CustomComboBox Messages => messages;
        internal CustomComboBox EventJoin => eventJoin;
        internal CustomComboBox EventPart => eventPart;
        internal CustomComboBox EventQuit => eventQuit;
        internal CustomComboBox EventKick => eventKick;
        internal CustomComboBox EventNick => eventNick;
        internal CustomComboBox EventModes => eventModes;
        internal CustomComboBox EventTopic => eventTopic;
        internal CustomComboBox EventCtcp => eventCtcp;

        /// <summary>
        /// Disposes the container only on an explicit Dispose call, not from the finalizer, then
        /// lets the base class release the controls.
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
        /// Places each label in column 0 and its list in column 1, one event per row from 0 to 8;
        /// layout is suspended during setup so the table lays out once at the end, and tab indices
        /// alternate label and list down the rows.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            messages = new CustomComboBox();
            messagesLabel = new Label();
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
            eventModes = new CustomComboBox();
            eventModesLabel = new Label();
            eventTopic = new CustomComboBox();
            eventTopicLabel = new Label();
            eventCtcp = new CustomComboBox();
            eventCtcpLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(messagesLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(messages, 1, 0);
            tableLayoutPanel1.Controls.Add(eventJoinLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(eventJoin, 1, 1);
            tableLayoutPanel1.Controls.Add(eventPartLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(eventPart, 1, 2);
            tableLayoutPanel1.Controls.Add(eventQuitLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(eventQuit, 1, 3);
            tableLayoutPanel1.Controls.Add(eventKickLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(eventKick, 1, 4);
            tableLayoutPanel1.Controls.Add(eventNickLabel, 0, 5);
            tableLayoutPanel1.Controls.Add(eventNick, 1, 5);
            tableLayoutPanel1.Controls.Add(eventModesLabel, 0, 6);
            tableLayoutPanel1.Controls.Add(eventModes, 1, 6);
            tableLayoutPanel1.Controls.Add(eventTopicLabel, 0, 7);
            tableLayoutPanel1.Controls.Add(eventTopic, 1, 7);
            tableLayoutPanel1.Controls.Add(eventCtcpLabel, 0, 8);
            tableLayoutPanel1.Controls.Add(eventCtcp, 1, 8);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 9;
            tableLayoutPanel1.TabIndex = 0;

            messagesLabel.Anchor = AnchorStyles.Left;
            messagesLabel.AutoSize = true;
            messagesLabel.Name = "messagesLabel";
            messagesLabel.TabIndex = 0;

            messages.DropDownStyle = ComboBoxStyle.DropDownList;
            messages.FormattingEnabled = true;
            messages.Size = new Size(220, 21);
            messages.Name = "messages";
            messages.TabIndex = 1;

            eventJoinLabel.Anchor = AnchorStyles.Left;
            eventJoinLabel.AutoSize = true;
            eventJoinLabel.Name = "eventJoinLabel";
            eventJoinLabel.TabIndex = 2;

            eventJoin.DropDownStyle = ComboBoxStyle.DropDownList;
            eventJoin.FormattingEnabled = true;
            eventJoin.Size = new Size(220, 21);
            eventJoin.Name = "eventJoin";
            eventJoin.TabIndex = 3;

            eventPartLabel.Anchor = AnchorStyles.Left;
            eventPartLabel.AutoSize = true;
            eventPartLabel.Name = "eventPartLabel";
            eventPartLabel.TabIndex = 4;

            eventPart.DropDownStyle = ComboBoxStyle.DropDownList;
            eventPart.FormattingEnabled = true;
            eventPart.Size = new Size(220, 21);
            eventPart.Name = "eventPart";
            eventPart.TabIndex = 5;

            eventQuitLabel.Anchor = AnchorStyles.Left;
            eventQuitLabel.AutoSize = true;
            eventQuitLabel.Name = "eventQuitLabel";
            eventQuitLabel.TabIndex = 6;

            eventQuit.DropDownStyle = ComboBoxStyle.DropDownList;
            eventQuit.FormattingEnabled = true;
            eventQuit.Size = new Size(220, 21);
            eventQuit.Name = "eventQuit";
            eventQuit.TabIndex = 7;

            eventKickLabel.Anchor = AnchorStyles.Left;
            eventKickLabel.AutoSize = true;
            eventKickLabel.Name = "eventKickLabel";
            eventKickLabel.TabIndex = 8;

            eventKick.DropDownStyle = ComboBoxStyle.DropDownList;
            eventKick.FormattingEnabled = true;
            eventKick.Size = new Size(220, 21);
            eventKick.Name = "eventKick";
            eventKick.TabIndex = 9;

            eventNickLabel.Anchor = AnchorStyles.Left;
            eventNickLabel.AutoSize = true;
            eventNickLabel.Name = "eventNickLabel";
            eventNickLabel.TabIndex = 10;

            eventNick.DropDownStyle = ComboBoxStyle.DropDownList;
            eventNick.FormattingEnabled = true;
            eventNick.Size = new Size(220, 21);
            eventNick.Name = "eventNick";
            eventNick.TabIndex = 11;

            eventModesLabel.Anchor = AnchorStyles.Left;
            eventModesLabel.AutoSize = true;
            eventModesLabel.Name = "eventModesLabel";
            eventModesLabel.TabIndex = 12;

            eventModes.DropDownStyle = ComboBoxStyle.DropDownList;
            eventModes.FormattingEnabled = true;
            eventModes.Size = new Size(220, 21);
            eventModes.Name = "eventModes";
            eventModes.TabIndex = 13;

            eventTopicLabel.Anchor = AnchorStyles.Left;
            eventTopicLabel.AutoSize = true;
            eventTopicLabel.Name = "eventTopicLabel";
            eventTopicLabel.TabIndex = 14;

            eventTopic.DropDownStyle = ComboBoxStyle.DropDownList;
            eventTopic.FormattingEnabled = true;
            eventTopic.Size = new Size(220, 21);
            eventTopic.Name = "eventTopic";
            eventTopic.TabIndex = 15;

            eventCtcpLabel.Anchor = AnchorStyles.Left;
            eventCtcpLabel.AutoSize = true;
            eventCtcpLabel.Name = "eventCtcpLabel";
            eventCtcpLabel.TabIndex = 16;

            eventCtcp.DropDownStyle = ComboBoxStyle.DropDownList;
            eventCtcp.FormattingEnabled = true;
            eventCtcp.Size = new Size(220, 21);
            eventCtcp.Name = "eventCtcp";
            eventCtcp.TabIndex = 17;

            Controls.Add(tableLayoutPanel1);
            Name = "LoggingEventsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
