/*
 * A small resizable tool window whose bottom-docked OK button closes it. The parameterless
 * constructor gives just the button. The other constructor adds a read-only, scrollable text box
 * that fills the rest of the window, sizes the window to the text, keeps it within the screen's
 * working area, and sets the owner whose state decides TopMost when shown.
 */
using System;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    internal sealed class ToolWindow : DarkModeForm
    {
        private System.ComponentModel.IContainer components;
        private CustomButton button1;
        public ToolWindow()
        {
            InitializeComponent();
            button1.Text = Language.OK;
            KeyPreview = true;
            KeyDown += GlobalKeyDown.Down;
            SetDarkModeColors();
        }

        public ToolWindow(string title, string text, Form owner)
        {
            InitializeComponent();
            KeyPreview = true;
            KeyDown += GlobalKeyDown.Down;
            Shown += (sender, args) =>
            {
                TopMost = Strings.CheckTopMost(owner);
            };
            button1.Text = Language.OK;
            Text = title;
            Owner = owner;
            var tb = new TextBoxFix
            {
                Multiline = true,
                Dock = DockStyle.Fill,
                BackColor = BackColor,
                ForeColor = ForeColor,
                Font = Font,
                ReadOnly = true,
                TabStop = true,
                Text = text,
                ScrollBars = ScrollBars.Both
            };
            Controls.Add(tb);
            // BringToFront puts the fill-docked box ahead of the bottom-docked button in z-order.
            // Docking then places the button first, and the box takes the space above it.
            tb.BringToFront();
            // The client size is the text's preferred size plus the button's height. A 400 by 300
            // preferred size with a 23-pixel button gives 400 by 323.
            var size = tb.PreferredSize;
            size.Height += button1.Height;
            ClientSize = size;
            // Width and height are clipped separately to the working area of the screen holding
            // the window, and the text box scrolls whatever no longer fits.
            var workingArea = Screen.GetWorkingArea(this);
            if (Width > workingArea.Width)
            {
                Width = workingArea.Width;
            }
            if (Height > workingArea.Height)
            {
                Height = workingArea.Height;
            }
            SetDarkModeColors();
        }

        private void Button1Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            button1 = new CustomButton();
            this.SuspendLayout();
            this.button1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.button1.Location = new System.Drawing.Point(0, 239);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(284, 23);
            this.button1.TabIndex = 1;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.Button1Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ToolWindow";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
