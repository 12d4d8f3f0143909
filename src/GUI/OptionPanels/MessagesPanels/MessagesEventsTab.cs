/*
 * Builds the join and part message page: three checkboxes, then a minutes count box on its own row
 * spanning both columns, all in one auto-sized table. The constructor sets the texts after
 * InitializeComponent creates the controls, and read-only properties expose all four.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MessagesPanels
{
    /// <summary>
    /// Page of the message options for join and part lines.
    /// </summary>
    internal class MessagesEventsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox shortJoinsParts;
        private CustomCheckBox showAddresses;
        private CustomCheckBox showRecentEvents;
        private CustomNumeric showRecentEventsMin;

        internal MessagesEventsTab()
        {
            // AutoScroll lets the page scroll when the table, which grows to fit its rows, is
            // taller than the page.
            AutoScroll = true;
            InitializeComponent();

            shortJoinsParts.Text = Language.ShowShortJoins;
            showAddresses.Text = Language.ShowUserAddressesInJoins;
            showRecentEvents.Text = Language.OnlyShowJoin;
            // Unlike the fixed KB suffixes on the trim page, the minutes unit comes from Language,
            // so it follows the chosen language.
            showRecentEventsMin.Suffix = " " + Language.Minutes;
        }

        internal CustomCheckBox ShortJoinsParts => shortJoinsParts;
        internal CustomCheckBox ShowAddresses => showAddresses;
        internal CustomCheckBox ShowRecentEvents => showRecentEvents;
        internal CustomNumeric ShowRecentEventsMin => showRecentEventsMin;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            shortJoinsParts = new CustomCheckBox();
            showAddresses = new CustomCheckBox();
            showRecentEvents = new CustomCheckBox();
            showRecentEventsMin = new CustomNumeric();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(shortJoinsParts, 0, 0);
            tableLayoutPanel1.SetColumnSpan(shortJoinsParts, 2);
            tableLayoutPanel1.Controls.Add(showAddresses, 0, 1);
            tableLayoutPanel1.SetColumnSpan(showAddresses, 2);
            tableLayoutPanel1.Controls.Add(showRecentEvents, 0, 2);
            tableLayoutPanel1.SetColumnSpan(showRecentEvents, 2);
            tableLayoutPanel1.Controls.Add(showRecentEventsMin, 0, 3);
            tableLayoutPanel1.SetColumnSpan(showRecentEventsMin, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            shortJoinsParts.AutoSize = true;
            shortJoinsParts.Name = "shortJoinsParts";
            shortJoinsParts.TabIndex = 0;
            shortJoinsParts.UseVisualStyleBackColor = true;

            showAddresses.AutoSize = true;
            showAddresses.Name = "showAddresses";
            showAddresses.TabIndex = 1;
            showAddresses.UseVisualStyleBackColor = true;

            showRecentEvents.AutoSize = true;
            showRecentEvents.Name = "showRecentEvents";
            showRecentEvents.TabIndex = 2;
            showRecentEvents.UseVisualStyleBackColor = true;

            showRecentEventsMin.Maximum = 2147483647;
            showRecentEventsMin.Minimum = 0;
            showRecentEventsMin.Size = new Size(90, 20);
            showRecentEventsMin.Name = "showRecentEventsMin";
            showRecentEventsMin.TabIndex = 3;

            Controls.Add(tableLayoutPanel1);
            Name = "MessagesEventsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
