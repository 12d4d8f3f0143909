/*
 * Builds an options page with a check box, a number box, a labelled editable list and Add/Remove
 * buttons held in a flow panel. The constructor sets the localized texts and wires the two buttons
 * to handlers that change the list's Items directly. The check box, number box and list are
 * exposed as the controls themselves, so their values are read from and written to the live
 * controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.HighlightTabs
{
    /// <summary>
    /// Page of the highlight options that skip mass highlights and the listed channels and users.
    /// </summary>
    internal class HighlightIgnoreTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox ignoreMultiHighlight;
        private CustomNumeric ignoreMultiHighlightMax;
        private CustomEditListBox ignoreHighlight;
        private Label ignoreHighlightLabel;
        private FlowLayoutPanel ignoreHighlightButtons;
        private CustomButton ignoreHighlightAdd;
        private CustomButton ignoreHighlightRemove;

        internal HighlightIgnoreTab()
        {
            AutoScroll = true;
            // Creates the controls, so it has to run before any text is set or any handler is
            // attached.
            InitializeComponent();

            ignoreMultiHighlight.Text = Language.IgnoreHighlightIfMore;
            ignoreMultiHighlightMax.Suffix = Language.NicksAreHighlighted;
            // The label gets a trailing colon, for example the IgnoreHighlightsFromChannelsUsers
            // text followed by ":".
            ignoreHighlightLabel.Text = string.Format("{0}:", Language.IgnoreHighlightsFromChannelsUsers);
            ignoreHighlightAdd.Text = Language.Add;
            ignoreHighlightAdd.Click += IgnoreHighlightAddClick;
            ignoreHighlightRemove.Text = Language.Remove;
            ignoreHighlightRemove.Click += IgnoreHighlightRemoveClick;
        }

        internal CustomCheckBox IgnoreMultiHighlight => ignoreMultiHighlight;
        internal CustomNumeric IgnoreMultiHighlightMax => ignoreMultiHighlightMax;
        internal CustomEditListBox IgnoreHighlight => ignoreHighlight;

        /// <summary>
        /// Adds the typed text once; blank text and an entry already in the list are skipped.
        /// </summary>
        private void IgnoreHighlightAddClick(object sender, EventArgs e)
        {
            // Trimming turns "  #chan  " into "#chan", and it turns whitespace-only input into an
            // empty string that the next check rejects.
            string text = ignoreHighlight.Text.Trim();
            if (text.Length == 0 || ignoreHighlight.Items.Contains(text))
            {
                return;
            }
            ignoreHighlight.Items.Add(text);
            // The box is cleared only after a successful add, so skipped text (blank or already
            // listed) stays in the box.
            ignoreHighlight.Text = string.Empty;
        }

        private void IgnoreHighlightRemoveClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and the click then does nothing.
            if (ignoreHighlight.SelectedIndex > -1)
            {
                ignoreHighlight.Items.RemoveAt(ignoreHighlight.SelectedIndex);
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

        /// <summary>
        /// The number box accepts 0 through 2147483647, the full non-negative int range.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            ignoreMultiHighlight = new CustomCheckBox();
            ignoreMultiHighlightMax = new CustomNumeric();
            ignoreHighlight = new CustomEditListBox();
            ignoreHighlightLabel = new Label();
            ignoreHighlightButtons = new FlowLayoutPanel();
            ignoreHighlightAdd = new CustomButton();
            ignoreHighlightRemove = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(ignoreMultiHighlight, 0, 0);
            tableLayoutPanel1.SetColumnSpan(ignoreMultiHighlight, 2);
            tableLayoutPanel1.Controls.Add(ignoreMultiHighlightMax, 0, 1);
            tableLayoutPanel1.SetColumnSpan(ignoreMultiHighlightMax, 2);
            tableLayoutPanel1.Controls.Add(ignoreHighlightLabel, 0, 2);
            tableLayoutPanel1.SetColumnSpan(ignoreHighlightLabel, 2);
            tableLayoutPanel1.Controls.Add(ignoreHighlight, 0, 3);
            tableLayoutPanel1.SetColumnSpan(ignoreHighlight, 2);
            tableLayoutPanel1.Controls.Add(ignoreHighlightButtons, 0, 4);
            tableLayoutPanel1.SetColumnSpan(ignoreHighlightButtons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.TabIndex = 0;

            ignoreMultiHighlight.AutoSize = true;
            ignoreMultiHighlight.Name = "ignoreMultiHighlight";
            ignoreMultiHighlight.TabIndex = 0;
            ignoreMultiHighlight.UseVisualStyleBackColor = true;

            ignoreMultiHighlightMax.Maximum = 2147483647;
            ignoreMultiHighlightMax.Minimum = 0;
            ignoreMultiHighlightMax.Size = new Size(90, 20);
            ignoreMultiHighlightMax.Name = "ignoreMultiHighlightMax";
            ignoreMultiHighlightMax.TabIndex = 1;

            ignoreHighlightLabel.Anchor = AnchorStyles.Left;
            ignoreHighlightLabel.AutoSize = true;
            ignoreHighlightLabel.Name = "ignoreHighlightLabel";
            ignoreHighlightLabel.TabIndex = 2;

            ignoreHighlight.Size = new Size(260, 120);
            ignoreHighlight.Name = "ignoreHighlight";
            ignoreHighlight.TabIndex = 3;

            ignoreHighlightAdd.AutoSize = true;
            ignoreHighlightAdd.Name = "ignoreHighlightAdd";
            ignoreHighlightAdd.TabIndex = 4;
            ignoreHighlightAdd.UseVisualStyleBackColor = true;

            ignoreHighlightRemove.AutoSize = true;
            ignoreHighlightRemove.Name = "ignoreHighlightRemove";
            ignoreHighlightRemove.TabIndex = 5;
            ignoreHighlightRemove.UseVisualStyleBackColor = true;

            ignoreHighlightButtons.AutoSize = true;
            ignoreHighlightButtons.Controls.Add(ignoreHighlightAdd);
            ignoreHighlightButtons.Controls.Add(ignoreHighlightRemove);
            ignoreHighlightButtons.Name = "ignoreHighlightButtons";
            ignoreHighlightButtons.TabIndex = 6;

            Controls.Add(tableLayoutPanel1);
            Name = "HighlightIgnoreTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
