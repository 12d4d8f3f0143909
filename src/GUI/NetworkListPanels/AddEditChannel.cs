/*
 * Shows a modal form for one channel of a network: the constructor fills the fields from the given
 * channel or from add-mode defaults, and SaveClick copies them back. In edit mode the passed
 * channel object is changed in place. In add mode a new one is appended to network.Channels only
 * on save, so Cancel leaves the network as it was.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using static ZensaLix.Options.Networks;

namespace ZensaLix.GUI.NetworkListPanels
{
    /// <summary>
    /// Dialog that adds a channel to a network, or edits one of its channels. Saving writes the
    /// fields into the channel (a new one is added to the network) and closes with DialogResult OK.
    /// </summary>
    internal sealed class AddEditChannel : DarkModeForm
    {
        private readonly Network network;
        private readonly NetworkChannel networkChannel;
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label1;
        private Label label2;
        private Label label3;
        private TextBoxFix channelName;
        private TextBoxFix password;
        private TextBoxFix description;
        private CustomCheckBox autoJoin;
        private CustomCheckBox minimize;
        private FlowLayoutPanel buttons;
        private CustomButton button1;
        private CustomButton button2;

        /// <summary>
        /// A null channel opens the dialog in add mode.
        /// </summary>
        internal AddEditChannel(Network network, NetworkChannel networkChannel)
        {
            this.network = network;
            this.networkChannel = networkChannel;
            InitializeComponent();
            Icon = Icons.MainIcon;

            Text = networkChannel == null ? Language.AddChannel : Language.EditChannel;
            label1.Text = string.Format("{0}:", Language.Name);
            label2.Text = string.Format("{0}:", Language.Password);
            label3.Text = string.Format("{0}:", Language.Description);
            autoJoin.Text = Language.Autojoin;
            minimize.Text = Language.MinimizeOnJoin;
            button1.Text = Language.Save;
            button2.Text = Language.Cancel;

            if (networkChannel != null)
            {
                channelName.Text = networkChannel.Name;
                password.Text = networkChannel.Password;
                description.Text = networkChannel.Description;
                autoJoin.Checked = networkChannel.AutoJoin;
                minimize.Checked = networkChannel.Minimize;
            }
            else
            {
                // New channels start with auto-join checked, while minimize keeps its unchecked
                // default.
                autoJoin.Checked = true;
            }

            SetDarkModeColors();
        }

        /// <summary>
        /// A blank name keeps the dialog open.
        /// </summary>
        private void SaveClick(object sender, EventArgs e)
        {
            // Trimming first means a name of only spaces counts as blank, and returning without a
            // DialogResult leaves the dialog open for correction.
            if (string.IsNullOrEmpty(channelName.Text.Trim()))
            {
                return;
            }
            NetworkChannel channel = networkChannel ?? new NetworkChannel();
            // The name is stored trimmed, while password and description keep their text exactly
            // as typed, spaces included.
            channel.Name = channelName.Text.Trim();
            channel.Password = password.Text;
            channel.Description = description.Text;
            channel.AutoJoin = autoJoin.Checked;
            channel.Minimize = minimize.Checked;
            // Only a new channel is appended here; an edited channel is the object passed in and
            // was already changed in place above.
            if (networkChannel == null)
            {
                network.Channels.Add(channel);
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelClick(object sender, EventArgs e)
        {
            // No DialogResult is set here, and a modal form closed this way reports Cancel to its
            // caller, with the channel left untouched.
            Close();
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
        /// Builds a two-column grid of labels and inputs, with the check boxes and buttons under
        /// the inputs. Enter runs Save and Escape runs Cancel through AcceptButton and
        /// CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            channelName = new TextBoxFix();
            password = new TextBoxFix();
            description = new TextBoxFix();
            autoJoin = new CustomCheckBox();
            minimize = new CustomCheckBox();
            buttons = new FlowLayoutPanel();
            button1 = new CustomButton();
            button2 = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            buttons.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(label1, 0, 0);
            tableLayoutPanel1.Controls.Add(channelName, 1, 0);
            tableLayoutPanel1.Controls.Add(label2, 0, 1);
            tableLayoutPanel1.Controls.Add(password, 1, 1);
            tableLayoutPanel1.Controls.Add(label3, 0, 2);
            tableLayoutPanel1.Controls.Add(description, 1, 2);
            tableLayoutPanel1.Controls.Add(autoJoin, 1, 3);
            tableLayoutPanel1.Controls.Add(minimize, 1, 4);
            tableLayoutPanel1.Controls.Add(buttons, 1, 5);
            tableLayoutPanel1.Location = new Point(9, 9);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.TabIndex = 0;

            label1.Anchor = AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Name = "label1";
            label2.Anchor = AnchorStyles.Left;
            label2.AutoSize = true;
            label2.Name = "label2";
            label3.Anchor = AnchorStyles.Left;
            label3.AutoSize = true;
            label3.Name = "label3";

            channelName.Name = "channelName";
            channelName.Size = new Size(240, 20);
            channelName.TabIndex = 0;
            password.Name = "password";
            password.Size = new Size(240, 20);
            password.TabIndex = 1;
            password.UseSystemPasswordChar = true;
            description.Name = "description";
            description.Size = new Size(240, 20);
            description.TabIndex = 2;

            autoJoin.AutoSize = true;
            autoJoin.Name = "autoJoin";
            autoJoin.TabIndex = 3;
            autoJoin.UseVisualStyleBackColor = true;
            minimize.AutoSize = true;
            minimize.Name = "minimize";
            minimize.TabIndex = 4;
            minimize.UseVisualStyleBackColor = true;

            buttons.AutoSize = true;
            buttons.Controls.Add(button1);
            buttons.Controls.Add(button2);
            buttons.Name = "buttons";
            buttons.TabIndex = 5;
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 0;
            button1.UseVisualStyleBackColor = true;
            button1.Click += SaveClick;
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 1;
            button2.UseVisualStyleBackColor = true;
            button2.Click += CancelClick;

            AcceptButton = button1;
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(tableLayoutPanel1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddEditChannel";
            Padding = new Padding(9);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            buttons.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
