/*
 * Shows a dialog that asks whether a requested server connection should replace the current server
 * or open a new connection, and lets the user pick the default behaviour. The stored setting
 * ServerOptions.ConfirmConnect is an index into the combo box: 0 ask, 1 change server, 2 open new.
 * It presets the radio buttons, and the combo box's choice is written back to the config when the
 * form closes. A caller reads NewWindow after an OK result to learn which option was picked.
 */
using System;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI {
    /// <summary>
    /// Class ConfirmConnect
    /// </summary>
    internal class ConfirmConnect : CustomForm {
        /// <summary>
        /// Contains the components of this form
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The no
        /// </summary>
        private GUI.Controls.CustomButton button2;
        /// <summary>
        /// The connect new
        /// </summary>
        private RadioButton radioButton2;
        /// <summary>
        /// The yes
        /// </summary>
        private GUI.Controls.CustomButton button1;

        /// <summary>
        /// The connect current
        /// </summary>
        private RadioButton radioButton1;
        /// <summary>
        /// The label1
        /// </summary>
        private Label label1;

        /// <summary>
        /// The default action
        /// </summary>
        private GUI.Controls.CustomComboBox customComboBox1;

        /// <summary>
        /// The label2
        /// </summary>
        private Label label2;


        /// <summary>
        /// Initializes a new instance of the <see cref="ConfirmConnect" /> class.
        /// </summary>
        internal ConfirmConnect(Form owner) {
            InitializeComponent();

            Name = "\x0003confirmconnect|";
            KeyPreview = true;
            // KeyPreview lets the shared global key handler see key presses before the focused
            // control does.
            KeyDown += EventHandlers.GlobalKeyDown.Down;

            Icon = Options.Icons.MainIcon;

            Text = Language.Connect;
            button1.Text = Language.Connect;
            button2.Text = Language.Close;
            // Only a stored value of 2 preselects opening a new connection; 0 (ask) and 1 both
            // preselect changing to the new server.
            radioButton1.Checked = ServerOptions.ConfirmConnect != 2;
            radioButton2.Checked = ServerOptions.ConfirmConnect == 2;
            radioButton1.Text = Language.ChangeToTheNewServer;
            radioButton2.Text = Language.OpenANewConnection;
            label2.Text = string.Format("{0}:", Language.DefaultBehaviour);

            customComboBox1.Items.Add(Language.Ask);
            customComboBox1.Items.Add(Language.ChangeToTheNewServer);
            customComboBox1.Items.Add(Language.OpenANewConnection);

            // The combo box holds exactly three items, so the stored value must be 0 to 2; any
            // other value makes SelectedIndex throw.
            customComboBox1.SelectedIndex = ServerOptions.ConfirmConnect;

            Closing += (a, b) => {
                // Saves only when the choice differs from the stored value, and it runs on every
                // close, whether through Connect, Close, Esc or the title bar.
                if (ServerOptions.ConfirmConnect != customComboBox1.SelectedIndex) {
                    ServerOptions.ConfirmConnect = customComboBox1.SelectedIndex;
                    Files.SaveConfig("Server", "ConfirmConnect",
                        ServerOptions.ConfirmConnect.ToString());
                }
            };

            // Centres the dialog on its owner using the size set by InitializeComponent, which
            // must run first. For example, an 800x600 owner and a 200x220 dialog give an offset of
            // (300, 190) from the owner's client origin.
            var point = owner.PointToScreen(System.Drawing.Point.Empty);
            point.X += (owner.Width - Width)/2;
            point.Y += (owner.Height - Height)/2;
            Location = point;
            SetDarkModeColors();
        }

        /// <summary>
        /// Gets a value indicating whether [connect new].
        /// </summary>
        /// <value><c>true</c> if [connect new]; otherwise, <c>false</c>.</value>
        internal bool NewWindow {
            // Read this after the dialog closes; it is true only when the "open a new connection"
            // option is selected.
            get { return radioButton2.Checked; }
        }

        /// <summary>
        /// Button1s the click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void button1_Click(object sender, EventArgs e) {
            // When the form is shown with ShowDialog, setting DialogResult closes it and returns
            // OK to the caller.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Button2s the click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void button2_Click(object sender, EventArgs e) {
            // The designer gives this button DialogResult.Cancel and makes it the CancelButton, so
            // Esc also ends the dialog with Cancel.
            Close();
        }

        ///<summary>
        /// Create Params
        ///</summary>
        protected override CreateParams CreateParams {
            get {
                var prams = base.CreateParams;
                prams.ExStyle |= 0x02000000;
                return prams;
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Form" /> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent() {
            button2 = new GUI.Controls.CustomButton();
            radioButton2 = new RadioButton();
            button1 = new GUI.Controls.CustomButton();
            radioButton1 = new RadioButton();
            label1 = new Label();
            label2 = new Label();
            customComboBox1 = new GUI.Controls.CustomComboBox();
            SuspendLayout();
            // 
            // button2
            // 
            button2.DialogResult = DialogResult.Cancel;
            button2.Location = new System.Drawing.Point(97, 152);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(75, 23);
            button2.TabIndex = 6;
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);
            // 
            // radioButton2
            // 
            radioButton2.AutoSize = true;
            radioButton2.Location = new System.Drawing.Point(19, 59);
            radioButton2.Name = "radioButton2";
            radioButton2.Size = new System.Drawing.Size(85, 17);
            radioButton2.TabIndex = 2;
            radioButton2.Text = "radioButton2";
            radioButton2.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(16, 152);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 5;
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // 
            // radioButton1
            // 
            radioButton1.AutoSize = true;
            radioButton1.Checked = true;
            radioButton1.Location = new System.Drawing.Point(19, 36);
            radioButton1.Name = "radioButton1";
            radioButton1.Size = new System.Drawing.Size(85, 17);
            radioButton1.TabIndex = 1;
            radioButton1.TabStop = true;
            radioButton1.Text = "radioButton1";
            radioButton1.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(16, 10);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(82, 13);
            label1.TabIndex = 0;
            label1.Text = "Do you want to:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(16, 98);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(0, 13);
            label2.TabIndex = 3;
            // 
            // customComboBox1
            // 
            customComboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            customComboBox1.FormattingEnabled = true;
            customComboBox1.Location = new System.Drawing.Point(19, 115);
            customComboBox1.Name = "customComboBox1";
            customComboBox1.Size = new System.Drawing.Size(153, 21);
            customComboBox1.TabIndex = 4;
            // 
            // ConfirmConnect
            // 
            AcceptButton = button1;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = button2;
            ClientSize = new System.Drawing.Size(192, 180);
            Controls.Add(label2);
            Controls.Add(customComboBox1);
            Controls.Add(button2);
            Controls.Add(radioButton2);
            Controls.Add(button1);
            Controls.Add(radioButton1);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ConfirmConnect";
            StartPosition = FormStartPosition.Manual;
            Text = "ConfirmConnect";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
