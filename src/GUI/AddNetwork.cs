/*
 * Collects a name and a starting server-list choice for a new network; the caller reads
 * NetworkName and Default after the dialog closes with Yes. The choice list starts with the blank
 * entry at index 0, followed by each built-in network name once. Picking a built-in entry fills an
 * empty name box with that name. The dialog centres on the top form over the network list, or over
 * the main form when no network list is open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Asks the name of a new network and the built-in network whose servers it starts with, or a
    /// blank network. Closes with Yes when a name was given.
    /// </summary>
    internal sealed class AddNetwork : CustomForm
    {
        private IContainer components;
        private Label label1;
        private TextBoxFix textBox1;
        private Label label2;
        private CustomComboBox comboBox1;
        private CustomButton button1;
        private CustomButton button2;

        internal AddNetwork()
        {
            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003addnetwork|";
            Text = Language.AddNetwork;
            label1.Text = Language.NetworkName + ":";
            label2.Text = Language.Servers + ":";
            button1.Text = Language.Add;
            button2.Text = Language.Cancel;

            comboBox1.Items.Add(Language.BlankNetwork);
            // Names are checked before they are added, so built-in networks that share a name
            // appear only once.
            foreach (var network in Networks.DefaultNetworks())
            {
                if (!comboBox1.Items.Contains(network.Name))
                    comboBox1.Items.Add(network.Name);
            }
            // Selecting index 0 here already fires the change handler, which leaves the name box
            // alone because it acts only above index 0.
            comboBox1.SelectedIndex = 0;

            // The cast gives both operands of ?? the type Form, so the network list is used as the
            // owner when it exists.
            var owner = MainForm.GetTopForm(Options.Options.MainForm.NetworkList ?? (Form)Options.Options.MainForm);
            StartPosition = FormStartPosition.Manual;
            var location = owner.PointToScreen(Point.Empty);
            location.X += (owner.Width - Width) / 2;
            location.Y += (owner.Height - Height) / 2;
            Location = location;
            Shown += (sender, args) =>
            {
                TopMost = Strings.CheckTopMost(owner);
                textBox1.Focus();
            };

            SetDarkModeColors();
        }

        /// <summary>
        /// The name typed, trimmed.
        /// </summary>
        internal string NetworkName => textBox1.Text.Trim();

        /// <summary>
        /// The built-in network chosen, or Language.BlankNetwork.
        /// </summary>
        internal string Default => comboBox1.Text;

        private void AddClick(object sender, EventArgs e)
        {
            // A name of only spaces trims to empty and is refused just like a blank one.
            if (string.IsNullOrEmpty(NetworkName))
            {
                textBox1.Focus();
                return;
            }
            // Callers must test for Yes, not OK; Cancel closes with no result set.
            DialogResult = DialogResult.Yes;
            Close();
        }

        private void CancelClick(object sender, EventArgs e)
        {
            Close();
        }

        private void ComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // A built-in network offers its own name until one is typed.
            if (comboBox1.SelectedIndex > 0 && string.IsNullOrEmpty(textBox1.Text.Trim()))
                textBox1.Text = comboBox1.Text;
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
            components = new Container();
            label1 = new Label();
            textBox1 = new TextBoxFix();
            label2 = new Label();
            comboBox1 = new CustomComboBox();
            button1 = new CustomButton();
            button2 = new CustomButton();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 15);
            label1.Name = "label1";
            label1.TabIndex = 0;
            // 
            // textBox1
            // 
            textBox1.Location = new Point(110, 12);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(192, 20);
            textBox1.TabIndex = 1;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(12, 42);
            label2.Name = "label2";
            label2.TabIndex = 2;
            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Location = new Point(110, 39);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(192, 21);
            comboBox1.Sorted = false;
            comboBox1.TabIndex = 3;
            comboBox1.SelectedIndexChanged += ComboBoxSelectedIndexChanged;
            // 
            // button1
            // 
            button1.Location = new Point(146, 72);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 4;
            button1.Click += AddClick;
            // 
            // button2
            // 
            button2.Location = new Point(227, 72);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 5;
            button2.Click += CancelClick;
            // 
            // AddNetwork
            // 
            AcceptButton = button1;
            CancelButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(314, 107);
            Controls.Add(label1);
            Controls.Add(textBox1);
            Controls.Add(label2);
            Controls.Add(comboBox1);
            Controls.Add(button1);
            Controls.Add(button2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
