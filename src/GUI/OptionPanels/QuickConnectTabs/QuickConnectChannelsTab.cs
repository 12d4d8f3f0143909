/*
 * Builds the page where the quick connect channel list is edited: a label, a list box and Add and
 * Remove buttons, each in a row spanning both table columns. Button clicks change the list's items
 * in place, and the owning code reads the result through Channels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.QuickConnectTabs
{
    /// <summary>
    /// Page of the channels quick connect joins.
    /// </summary>
    internal class QuickConnectChannelsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomEditListBox channels;
        private Label channelsLabel;
        private FlowLayoutPanel channelsButtons;
        private CustomButton channelsAdd;
        private CustomButton channelsRemove;

        internal QuickConnectChannelsTab()
        {
            AutoScroll = true;
            InitializeComponent();

            channelsLabel.Text = string.Format("{0}:", Language.Jointhesechannels);
            channelsAdd.Text = Language.Add;
            channelsAdd.Click += ChannelsAddClick;
            channelsRemove.Text = Language.Remove;
            channelsRemove.Click += ChannelsRemoveClick;
        }

        internal CustomEditListBox Channels => channels;

        /// <summary>
        /// Adds the typed text once; blank text and an entry already in the list are skipped.
        /// </summary>
        private void ChannelsAddClick(object sender, EventArgs e)
        {
            string text = channels.Text.Trim();
            // For example, typing "  #chat " stores "#chat". Typing it again leaves the list
            // unchanged and keeps the text in the box, since the box is only cleared after a
            // successful add.
            if (text.Length == 0 || channels.Items.Contains(text))
            {
                return;
            }
            channels.Items.Add(text);
            channels.Text = string.Empty;
        }

        private void ChannelsRemoveClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so a click then does nothing;
            // otherwise only the selected item is removed.
            if (channels.SelectedIndex > -1)
            {
                channels.Items.RemoveAt(channels.SelectedIndex);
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
            channels = new CustomEditListBox();
            channelsLabel = new Label();
            channelsButtons = new FlowLayoutPanel();
            channelsAdd = new CustomButton();
            channelsRemove = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(channelsLabel, 0, 0);
            tableLayoutPanel1.SetColumnSpan(channelsLabel, 2);
            tableLayoutPanel1.Controls.Add(channels, 0, 1);
            tableLayoutPanel1.SetColumnSpan(channels, 2);
            tableLayoutPanel1.Controls.Add(channelsButtons, 0, 2);
            tableLayoutPanel1.SetColumnSpan(channelsButtons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            channelsLabel.Anchor = AnchorStyles.Left;
            channelsLabel.AutoSize = true;
            channelsLabel.Name = "channelsLabel";
            channelsLabel.TabIndex = 0;

            channels.Size = new Size(260, 120);
            channels.Name = "channels";
            channels.TabIndex = 1;

            channelsAdd.AutoSize = true;
            channelsAdd.Name = "channelsAdd";
            channelsAdd.TabIndex = 2;
            channelsAdd.UseVisualStyleBackColor = true;

            channelsRemove.AutoSize = true;
            channelsRemove.Name = "channelsRemove";
            channelsRemove.TabIndex = 3;
            channelsRemove.UseVisualStyleBackColor = true;

            channelsButtons.AutoSize = true;
            channelsButtons.Controls.Add(channelsAdd);
            channelsButtons.Controls.Add(channelsRemove);
            channelsButtons.Name = "channelsButtons";
            channelsButtons.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "QuickConnectChannelsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
