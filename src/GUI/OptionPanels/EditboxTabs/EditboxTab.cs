/*
 * Provides an options tab for edit box behaviour: it localizes the labels, fills the two
 * line-count lists, and keeps the dependent controls enabled only when they apply. In
 * editboxLines, index 0 is the automatic choice and indexes 1 to 50 are those line counts; in
 * minimumLines, indexes 0 to 49 stand for 1 to 50. Minimum lines is enabled only under the
 * automatic choice, paste confirmation only at index 1, and the paste line count only when paste
 * confirmation is also checked. The owner reads and sets the values through the exposed control
 * properties.
 */
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.Options;

namespace ZensaLix.GUI.OptionPanels.EditboxTabs
{
    internal class EditboxTab : Tab
    {
        private System.ComponentModel.IContainer components;

        internal EditboxTab()
        {
            AutoScroll = true;
            BackColor = ThemeColors.Control;
            ForeColor = ThemeColors.ControlText;
            InitializeComponent();
            coloredComboBox1.InitColors(true);
            label5.Text = string.Format("{0}:", Language.MinimumLines);
            confirmPaste.Text = string.Format("{0}:", Language.ConfirmPasting);
            confirmPasteLines.Suffix = Language.LinesOfText;
            cycleHistory.Text = Language.UseKeysCycleHistory;
            autoCompleteTags.Text = Language.AutocompleteCodeTags;
            label2.Text = Language.SpellcheckColor;
            disableEval.Text = Language.DisablescriptevaluationEditbox;
            label4.Text = string.Format("{0}:", Language.Lines);
            // A single ampersand would be taken as a mnemonic marker and not shown, so it is
            // doubled to display literally.
            showPasteSubmitMenu.Text = Language.ShowPasteSubmitMenu.Replace("&", "&&");
            // These start disabled because editboxLines has no selection yet; the handler below
            // fixes their state once the owner selects an index.
            confirmPaste.Enabled = false;
            confirmPasteLines.Enabled = false;
            minimumLines.Enabled = false;
            // For example, index 0 enables only minimumLines, index 1 enables confirmPaste and
            // also confirmPasteLines when it is checked, and index 5 disables all three.
            editboxLines.SelectedIndexChanged += (a, b) =>
            {
                minimumLines.Enabled = editboxLines.SelectedIndex == 0;
                confirmPaste.Enabled = editboxLines.SelectedIndex == 1;
                confirmPasteLines.Enabled = confirmPaste.Checked && editboxLines.SelectedIndex == 1;
            };

            // Uses the same condition as the handler above, so either event leaves
            // confirmPasteLines in the same state.
            confirmPaste.CheckedChanged += (a, b) => { confirmPasteLines.Enabled = confirmPaste.Checked && editboxLines.SelectedIndex == 1; };
            editboxLines.Items.Add(Language.Automatic);
            // The loop adds "1" to "50", so editboxLines index i means i lines, while minimumLines
            // index i means i + 1 lines.
            for (int i = 1; i < 51; i++)
            {
                editboxLines.Items.Add(i.ToString());
                minimumLines.Items.Add(i.ToString());
            }
            // Defaults the minimum to "1"; editboxLines is left unselected for the owner to set.
            minimumLines.SelectedIndex = 0;
        }

        internal CustomCheckBox ShowPasteSubmitMenu
        {
            get { return showPasteSubmitMenu; }
        }


        internal CustomCheckBox CycleHistory
        {
            get { return cycleHistory; }
        }
        internal CustomCheckBox DisableEval
        {
            get { return disableEval; }
        }

        internal CustomCheckBox AutoCompleteTags
        {
            get { return autoCompleteTags; }
        }

        internal ColoredComboBox ColoredComboBox
        {
            get { return coloredComboBox1; }
        }

        internal CustomComboBox EditboxLines
        {
            get { return editboxLines; }
        }

        internal CustomNumeric ConfirmPasteLines
        {
            get { return confirmPasteLines; }
        }

        internal CustomCheckBox ConfirmPaste
        {
            get { return confirmPaste; }
        }

        internal CustomComboBox MinimumLines
        {
            get { return minimumLines; }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.disableEval = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.cycleHistory = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.autoCompleteTags = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.confirmPaste = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.confirmPasteLines = new ZensaLix.GUI.Controls.CustomNumeric();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.editboxLines = new ZensaLix.GUI.Controls.CustomComboBox();
            this.minimumLines = new ZensaLix.GUI.Controls.CustomComboBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.showPasteSubmitMenu = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.coloredComboBox1 = new ZensaLix.GUI.Controls.ColoredComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.confirmPasteLines)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // disableEval
            // 
            this.disableEval.AutoSize = true;
            this.tableLayoutPanel2.SetColumnSpan(this.disableEval, 2);
            this.disableEval.Location = new System.Drawing.Point(3, 23);
            this.disableEval.Name = "disableEval";
            this.disableEval.Size = new System.Drawing.Size(15, 14);
            this.disableEval.TabIndex = 1;
            this.disableEval.UseVisualStyleBackColor = true;
            // 
            // cycleHistory
            // 
            this.cycleHistory.AutoSize = true;
            this.tableLayoutPanel2.SetColumnSpan(this.cycleHistory, 2);
            this.cycleHistory.Location = new System.Drawing.Point(3, 3);
            this.cycleHistory.Name = "cycleHistory";
            this.cycleHistory.Size = new System.Drawing.Size(15, 14);
            this.cycleHistory.TabIndex = 0;
            this.cycleHistory.UseVisualStyleBackColor = true;
            // 
            // autoCompleteTags
            // 
            this.autoCompleteTags.AutoSize = true;
            this.tableLayoutPanel2.SetColumnSpan(this.autoCompleteTags, 2);
            this.autoCompleteTags.Location = new System.Drawing.Point(3, 63);
            this.autoCompleteTags.Name = "autoCompleteTags";
            this.autoCompleteTags.Size = new System.Drawing.Size(15, 14);
            this.autoCompleteTags.TabIndex = 3;
            this.autoCompleteTags.UseVisualStyleBackColor = true;
            // 
            // confirmPaste
            // 
            this.confirmPaste.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.confirmPaste.AutoSize = true;
            this.confirmPaste.Location = new System.Drawing.Point(3, 86);
            this.confirmPaste.Name = "confirmPaste";
            this.confirmPaste.Size = new System.Drawing.Size(15, 14);
            this.confirmPaste.TabIndex = 4;
            this.confirmPaste.UseVisualStyleBackColor = true;
            // 
            // confirmPasteLines
            // 
            this.confirmPasteLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.confirmPasteLines.Location = new System.Drawing.Point(24, 83);
            this.confirmPasteLines.Name = "confirmPasteLines";
            this.confirmPasteLines.Size = new System.Drawing.Size(377, 20);
            this.confirmPasteLines.TabIndex = 5;
            this.confirmPasteLines.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 140);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(0, 13);
            this.label4.TabIndex = 8;
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 113);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 13);
            this.label2.TabIndex = 6;
            // 
            // label5
            // 
            this.label5.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 167);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0, 13);
            this.label5.TabIndex = 10;
            // 
            // editboxLines
            // 
            this.editboxLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.editboxLines.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.editboxLines.FormattingEnabled = true;
            this.editboxLines.Location = new System.Drawing.Point(24, 136);
            this.editboxLines.Name = "editboxLines";
            this.editboxLines.Size = new System.Drawing.Size(377, 21);
            this.editboxLines.TabIndex = 9;
            // 
            // minimumLines
            // 
            this.minimumLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.minimumLines.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.minimumLines.FormattingEnabled = true;
            this.minimumLines.Location = new System.Drawing.Point(24, 163);
            this.minimumLines.Name = "minimumLines";
            this.minimumLines.Size = new System.Drawing.Size(377, 21);
            this.minimumLines.TabIndex = 11;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.minimumLines, 1, 7);
            this.tableLayoutPanel2.Controls.Add(this.editboxLines, 1, 6);
            this.tableLayoutPanel2.Controls.Add(this.label5, 0, 7);
            this.tableLayoutPanel2.Controls.Add(this.label4, 0, 6);
            this.tableLayoutPanel2.Controls.Add(this.coloredComboBox1, 1, 5);
            this.tableLayoutPanel2.Controls.Add(this.cycleHistory, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.disableEval, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.autoCompleteTags, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.confirmPaste, 0, 4);
            this.tableLayoutPanel2.Controls.Add(this.confirmPasteLines, 1, 4);
            this.tableLayoutPanel2.Controls.Add(this.label2, 0, 5);
            this.tableLayoutPanel2.Controls.Add(this.showPasteSubmitMenu, 0, 2);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 8;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.Size = new System.Drawing.Size(404, 187);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // coloredComboBox1
            // 
            this.coloredComboBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.coloredComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.coloredComboBox1.FormattingEnabled = true;
            this.coloredComboBox1.Location = new System.Drawing.Point(24, 109);
            this.coloredComboBox1.Name = "coloredComboBox1";
            this.coloredComboBox1.Size = new System.Drawing.Size(377, 21);
            this.coloredComboBox1.TabIndex = 7;
            // 
            // showPasteSubmitMenu
            // 
            this.showPasteSubmitMenu.AutoSize = true;
            this.tableLayoutPanel2.SetColumnSpan(this.showPasteSubmitMenu, 2);
            this.showPasteSubmitMenu.Location = new System.Drawing.Point(3, 43);
            this.showPasteSubmitMenu.Name = "showPasteSubmitMenu";
            this.showPasteSubmitMenu.Size = new System.Drawing.Size(15, 14);
            this.showPasteSubmitMenu.TabIndex = 2;
            this.showPasteSubmitMenu.UseVisualStyleBackColor = true;
            // 
            // EditboxTab
            // 
            this.Controls.Add(this.tableLayoutPanel2);
            this.Name = "EditboxTab";
            this.Size = new System.Drawing.Size(404, 191);
            ((System.ComponentModel.ISupportInitialize)(this.confirmPasteLines)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private CustomCheckBox disableEval;
        private CustomCheckBox cycleHistory;
        private CustomCheckBox autoCompleteTags;
        private CustomCheckBox confirmPaste;
        private CustomNumeric confirmPasteLines;
        private Label label4;
        private Label label2;
        private Label label5;
        private CustomComboBox editboxLines;
        private CustomComboBox minimumLines;
        private ColoredComboBox coloredComboBox1;
        private TableLayoutPanel tableLayoutPanel2;
        private CustomCheckBox showPasteSubmitMenu;
    }
}
