using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels
{
    /// <summary>
    /// The page the options dialog shows while no page is selected: the program icon in the middle.
    /// The dialog finds it by its Name, "DefaultPanel", and the icon settings reach its picture box
    /// through OptionsForm.PictureBox.
    /// </summary>
    internal sealed class DefaultPanel : OptionsControl
    {
        private IContainer components;
        private PictureBox pictureBox;

        internal DefaultPanel()
        {
            Dock = DockStyle.Fill;
            InitializeComponent();
            try { pictureBox.Image = Files.IconToImage(Icons.MainIcon); }
            catch { }
        }

        internal PictureBox PictureBox => pictureBox;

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
            pictureBox = new PictureBox();
            ((ISupportInitialize)pictureBox).BeginInit();
            SuspendLayout();

            pictureBox.Dock = DockStyle.Fill;
            pictureBox.Name = "pictureBox";
            pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBox.TabIndex = 0;
            pictureBox.TabStop = false;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(pictureBox);
            Margin = new Padding(0);
            Name = "DefaultPanel";
            Size = new Size(413, 206);
            ((ISupportInitialize)pictureBox).EndInit();
            ResumeLayout(false);
        }
    }
}
