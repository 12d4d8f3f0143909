/*
 * Builds the options page that edits a list of excluded channels and users: an editable list box
 * with Add and Remove buttons under a label. The constructor wires the buttons to handlers that
 * change the list's items in place, and the owning panel reads and fills the list through the
 * LoggingExclude property.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.LoggingTabs
{
    /// <summary>
    /// Page of the channels and users that are never logged.
    /// </summary>
    internal class LoggingExcludeTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomEditListBox loggingExclude;
        private Label loggingExcludeLabel;
        private FlowLayoutPanel loggingExcludeButtons;
        private CustomButton loggingExcludeAdd;
        private CustomButton loggingExcludeRemove;

        internal LoggingExcludeTab()
        {
            AutoScroll = true;
            // Creates the controls used by the lines below, which would otherwise find null
            // fields.
            InitializeComponent();

            loggingExcludeLabel.Text = string.Format("{0}:", Language.Disableloggingforchannelsusers);
            loggingExcludeAdd.Text = Language.Add;
            loggingExcludeAdd.Click += LoggingExcludeAddClick;
            loggingExcludeRemove.Text = Language.Remove;
            loggingExcludeRemove.Click += LoggingExcludeRemoveClick;
        }

        internal CustomEditListBox LoggingExclude => loggingExclude;

        /// <summary>
        /// Adds the typed text once; blank text and an entry already in the list are skipped.
        /// </summary>
        private void LoggingExcludeAddClick(object sender, EventArgs e)
        {
            // Trimming first means ' #chan ' is both stored and compared as '#chan'.
            string text = loggingExclude.Text.Trim();
            if (text.Length == 0 || loggingExclude.Items.Contains(text))
            {
                return;
            }
            loggingExclude.Items.Add(text);
            // The input is cleared only after a successful add; a skipped entry stays in the box.
            loggingExclude.Text = string.Empty;
        }

        private void LoggingExcludeRemoveClick(object sender, EventArgs e)
        {
            // An index of -1 means nothing is selected; this check keeps RemoveAt from receiving
            // it.
            if (loggingExclude.SelectedIndex > -1)
            {
                loggingExclude.Items.RemoveAt(loggingExclude.SelectedIndex);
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
            loggingExclude = new CustomEditListBox();
            loggingExcludeLabel = new Label();
            loggingExcludeButtons = new FlowLayoutPanel();
            loggingExcludeAdd = new CustomButton();
            loggingExcludeRemove = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(loggingExcludeLabel, 0, 0);
            tableLayoutPanel1.SetColumnSpan(loggingExcludeLabel, 2);
            tableLayoutPanel1.Controls.Add(loggingExclude, 0, 1);
            tableLayoutPanel1.SetColumnSpan(loggingExclude, 2);
            tableLayoutPanel1.Controls.Add(loggingExcludeButtons, 0, 2);
            tableLayoutPanel1.SetColumnSpan(loggingExcludeButtons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            loggingExcludeLabel.Anchor = AnchorStyles.Left;
            loggingExcludeLabel.AutoSize = true;
            loggingExcludeLabel.Name = "loggingExcludeLabel";
            loggingExcludeLabel.TabIndex = 0;

            loggingExclude.Size = new Size(260, 120);
            loggingExclude.Name = "loggingExclude";
            loggingExclude.TabIndex = 1;

            loggingExcludeAdd.AutoSize = true;
            loggingExcludeAdd.Name = "loggingExcludeAdd";
            loggingExcludeAdd.TabIndex = 2;
            loggingExcludeAdd.UseVisualStyleBackColor = true;

            loggingExcludeRemove.AutoSize = true;
            loggingExcludeRemove.Name = "loggingExcludeRemove";
            loggingExcludeRemove.TabIndex = 3;
            loggingExcludeRemove.UseVisualStyleBackColor = true;

            loggingExcludeButtons.AutoSize = true;
            loggingExcludeButtons.Controls.Add(loggingExcludeAdd);
            loggingExcludeButtons.Controls.Add(loggingExcludeRemove);
            loggingExcludeButtons.Name = "loggingExcludeButtons";
            loggingExcludeButtons.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "LoggingExcludeTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
