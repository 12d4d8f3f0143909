/*
 * Holds a check box for joining channels on invite and an editable list of channels whose invites
 * are ignored. The constructor first builds the controls, then sets their texts and wires the Add
 * and Remove buttons. Add takes the typed text from the list control and Remove deletes the
 * selected entry. Callers reach the box and the list through properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.GeneralTabs
{
    /// <summary>
    /// Page of the general options for invites: auto join, and the channels whose invites are ignored.
    /// </summary>
    internal class GeneralInviteTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox autoInvite;
        private CustomEditListBox ignoreInvite;
        private Label ignoreInviteLabel;
        private FlowLayoutPanel ignoreInviteButtons;
        private CustomButton ignoreInviteAdd;
        private CustomButton ignoreInviteRemove;

        internal GeneralInviteTab()
        {
            AutoScroll = true;
            InitializeComponent();

            autoInvite.Text = Language.JoinChannelsWhenInvited;
            ignoreInviteLabel.Text = string.Format("{0}:", Language.IgnoreChannels);
            ignoreInviteAdd.Text = Language.Add;
            // Handlers are attached once here, after InitializeComponent, because the buttons do
            // not exist before it runs.
            ignoreInviteAdd.Click += IgnoreInviteAddClick;
            ignoreInviteRemove.Text = Language.Remove;
            ignoreInviteRemove.Click += IgnoreInviteRemoveClick;
        }

        internal CustomCheckBox AutoInvite => autoInvite;
        internal CustomEditListBox IgnoreInvite => ignoreInvite;

        /// <summary>
        /// Adds the typed text once; blank text and an entry already in the list are skipped.
        /// </summary>
        private void IgnoreInviteAddClick(object sender, EventArgs e)
        {
            // Trimming makes " #chan " and "#chan" the same entry for both the blank check and the
            // duplicate check.
            string text = ignoreInvite.Text.Trim();
            if (text.Length == 0 || ignoreInvite.Items.Contains(text))
            {
                return;
            }
            ignoreInvite.Items.Add(text);
            // The text is cleared only after a successful add, so blank or duplicate input is left
            // as it is.
            ignoreInvite.Text = string.Empty;
        }

        private void IgnoreInviteRemoveClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and RemoveAt(-1) would throw.
            if (ignoreInvite.SelectedIndex > -1)
            {
                ignoreInvite.Items.RemoveAt(ignoreInvite.SelectedIndex);
            }
        }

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
            autoInvite = new CustomCheckBox();
            ignoreInvite = new CustomEditListBox();
            ignoreInviteLabel = new Label();
            ignoreInviteButtons = new FlowLayoutPanel();
            ignoreInviteAdd = new CustomButton();
            ignoreInviteRemove = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(autoInvite, 0, 0);
            tableLayoutPanel1.SetColumnSpan(autoInvite, 2);
            tableLayoutPanel1.Controls.Add(ignoreInviteLabel, 0, 1);
            tableLayoutPanel1.SetColumnSpan(ignoreInviteLabel, 2);
            tableLayoutPanel1.Controls.Add(ignoreInvite, 0, 2);
            tableLayoutPanel1.SetColumnSpan(ignoreInvite, 2);
            tableLayoutPanel1.Controls.Add(ignoreInviteButtons, 0, 3);
            tableLayoutPanel1.SetColumnSpan(ignoreInviteButtons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            autoInvite.AutoSize = true;
            autoInvite.Name = "autoInvite";
            autoInvite.TabIndex = 0;
            autoInvite.UseVisualStyleBackColor = true;

            ignoreInviteLabel.Anchor = AnchorStyles.Left;
            ignoreInviteLabel.AutoSize = true;
            ignoreInviteLabel.Name = "ignoreInviteLabel";
            ignoreInviteLabel.TabIndex = 1;

            ignoreInvite.Size = new Size(260, 120);
            ignoreInvite.Name = "ignoreInvite";
            ignoreInvite.TabIndex = 2;

            ignoreInviteAdd.AutoSize = true;
            ignoreInviteAdd.Name = "ignoreInviteAdd";
            ignoreInviteAdd.TabIndex = 3;
            ignoreInviteAdd.UseVisualStyleBackColor = true;

            ignoreInviteRemove.AutoSize = true;
            ignoreInviteRemove.Name = "ignoreInviteRemove";
            ignoreInviteRemove.TabIndex = 4;
            ignoreInviteRemove.UseVisualStyleBackColor = true;

            ignoreInviteButtons.AutoSize = true;
            ignoreInviteButtons.Controls.Add(ignoreInviteAdd);
            ignoreInviteButtons.Controls.Add(ignoreInviteRemove);
            ignoreInviteButtons.Name = "ignoreInviteButtons";
            ignoreInviteButtons.TabIndex = 5;

            Controls.Add(tableLayoutPanel1);
            Name = "GeneralInviteTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
