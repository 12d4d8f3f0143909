/*
 * Builds a page of beep settings: a beep count, a delay between beeps and a check box with a text
 * box for a beep file, laid out as labels on the left and inputs on the right. The constructor
 * creates the controls first and then sets their captions from Language. The owning page reads and
 * writes the values through the four properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.SoundsTabs
{
    /// <summary>
    /// Page of the beep options: how many beeps, the delay between them and a custom beep file.
    /// </summary>
    internal class SoundsBeepsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomNumeric beeps;
        private Label beepsLabel;
        private CustomNumeric beepsDelay;
        private Label beepsDelayLabel;
        private CustomCheckBox useCustomBeep;
        private TextBoxFix customBeepFile;
        private Label customBeepFileLabel;

        internal SoundsBeepsTab()
        {
            AutoScroll = true;
            // The fields stay null until InitializeComponent creates them, so the captions below
            // can only be set after this call.
            InitializeComponent();

            beepsLabel.Text = string.Format("{0}:", Language.Beeps);
            beepsDelayLabel.Text = string.Format("{0}:", Language.Delay);
            // The suffix only changes how the delay is shown; the value stays a plain number.
            beepsDelay.Suffix = " ms";
            useCustomBeep.Text = Language.UseCustomBeepFile;
            customBeepFileLabel.Text = string.Format("{0}:", Language.BeepFile);
        }

        internal CustomNumeric Beeps => beeps;
        internal CustomNumeric BeepsDelay => beepsDelay;
        internal CustomCheckBox UseCustomBeep => useCustomBeep;
        internal TextBoxFix CustomBeepFile => customBeepFile;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the controls in rows 0 to 3 of a two-column table, with the check box spanning
        /// both columns. Both numeric fields accept any value from 0 to 2147483647 (int.MaxValue).
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            beeps = new CustomNumeric();
            beepsLabel = new Label();
            beepsDelay = new CustomNumeric();
            beepsDelayLabel = new Label();
            useCustomBeep = new CustomCheckBox();
            customBeepFile = new TextBoxFix();
            customBeepFileLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(beepsLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(beeps, 1, 0);
            tableLayoutPanel1.Controls.Add(beepsDelayLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(beepsDelay, 1, 1);
            tableLayoutPanel1.Controls.Add(useCustomBeep, 0, 2);
            tableLayoutPanel1.SetColumnSpan(useCustomBeep, 2);
            tableLayoutPanel1.Controls.Add(customBeepFileLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(customBeepFile, 1, 3);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            beepsLabel.Anchor = AnchorStyles.Left;
            beepsLabel.AutoSize = true;
            beepsLabel.Name = "beepsLabel";
            beepsLabel.TabIndex = 0;

            beeps.Maximum = 2147483647;
            beeps.Minimum = 0;
            beeps.Size = new Size(90, 20);
            beeps.Name = "beeps";
            beeps.TabIndex = 1;

            beepsDelayLabel.Anchor = AnchorStyles.Left;
            beepsDelayLabel.AutoSize = true;
            beepsDelayLabel.Name = "beepsDelayLabel";
            beepsDelayLabel.TabIndex = 2;

            beepsDelay.Maximum = 2147483647;
            beepsDelay.Minimum = 0;
            beepsDelay.Size = new Size(90, 20);
            beepsDelay.Name = "beepsDelay";
            beepsDelay.TabIndex = 3;

            useCustomBeep.AutoSize = true;
            useCustomBeep.Name = "useCustomBeep";
            useCustomBeep.TabIndex = 4;
            useCustomBeep.UseVisualStyleBackColor = true;

            customBeepFileLabel.Anchor = AnchorStyles.Left;
            customBeepFileLabel.AutoSize = true;
            customBeepFileLabel.Name = "customBeepFileLabel";
            customBeepFileLabel.TabIndex = 5;

            customBeepFile.Size = new Size(260, 20);
            customBeepFile.Name = "customBeepFile";
            customBeepFile.TabIndex = 6;

            Controls.Add(tableLayoutPanel1);
            Name = "SoundsBeepsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
