/*
 * Builds a scrolling page with a label, an editable list box and Add and Remove buttons, for the
 * channels and nicks to monitor always. The constructor lays out the controls, sets their
 * localized text and wires both buttons. Outside code loads and reads the entries through
 * IncludeMonitor. Add takes the text typed into the list box, and Remove deletes the selected row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MonitorPanelsTabs
{
    /// <summary>
    /// Page of the channels and nicks that are always monitored.
    /// </summary>
    internal class MonitorPanelsIncludeTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomEditListBox includeMonitor;
        private Label includeMonitorLabel;
        private FlowLayoutPanel includeMonitorButtons;
        private CustomButton includeMonitorAdd;
        private CustomButton includeMonitorRemove;

        internal MonitorPanelsIncludeTab()
        {
            // Lets the page scroll when the auto-sized table grows past the visible area of the
            // page.
            AutoScroll = true;
            InitializeComponent();

            // The label shows the localized text with a colon appended.
            includeMonitorLabel.Text = string.Format("{0}:", Language.AlwaysMonitorTheseChannel);
            includeMonitorAdd.Text = Language.Add;
            includeMonitorAdd.Click += IncludeMonitorAddClick;
            includeMonitorRemove.Text = Language.Remove;
            includeMonitorRemove.Click += IncludeMonitorRemoveClick;
        }

        /// <summary>
        /// Returns the list box itself, so the owner fills and reads its Items directly.
        /// </summary>
        internal CustomEditListBox IncludeMonitor => includeMonitor;

        /// <summary>
        /// Adds the typed text once; blank text and an entry already in the list are skipped.
        /// </summary>
        private void IncludeMonitorAddClick(object sender, EventArgs e)
        {
            // Trimming makes " #a " and "#a" the same entry. Whitespace-only text becomes empty
            // and is rejected by the length test.
            string text = includeMonitor.Text.Trim();
            if (text.Length == 0 || includeMonitor.Items.Contains(text))
            {
                return;
            }
            includeMonitor.Items.Add(text);
            // The typed text is cleared only after a successful add, so a rejected duplicate stays
            // in the box.
            includeMonitor.Text = string.Empty;
        }

        private void IncludeMonitorRemoveClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, so the click then does nothing.
            if (includeMonitor.SelectedIndex > -1)
            {
                includeMonitor.Items.RemoveAt(includeMonitor.SelectedIndex);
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
        /// Stacks the label, the list and the button row in one table, each spanning both columns.
        /// Layout is suspended while controls are added and resumed once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            includeMonitor = new CustomEditListBox();
            includeMonitorLabel = new Label();
            includeMonitorButtons = new FlowLayoutPanel();
            includeMonitorAdd = new CustomButton();
            includeMonitorRemove = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(includeMonitorLabel, 0, 0);
            tableLayoutPanel1.SetColumnSpan(includeMonitorLabel, 2);
            tableLayoutPanel1.Controls.Add(includeMonitor, 0, 1);
            tableLayoutPanel1.SetColumnSpan(includeMonitor, 2);
            tableLayoutPanel1.Controls.Add(includeMonitorButtons, 0, 2);
            tableLayoutPanel1.SetColumnSpan(includeMonitorButtons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            includeMonitorLabel.Anchor = AnchorStyles.Left;
            includeMonitorLabel.AutoSize = true;
            includeMonitorLabel.Name = "includeMonitorLabel";
            includeMonitorLabel.TabIndex = 0;

            includeMonitor.Size = new Size(260, 120);
            includeMonitor.Name = "includeMonitor";
            includeMonitor.TabIndex = 1;

            includeMonitorAdd.AutoSize = true;
            includeMonitorAdd.Name = "includeMonitorAdd";
            includeMonitorAdd.TabIndex = 2;
            includeMonitorAdd.UseVisualStyleBackColor = true;

            includeMonitorRemove.AutoSize = true;
            includeMonitorRemove.Name = "includeMonitorRemove";
            includeMonitorRemove.TabIndex = 3;
            includeMonitorRemove.UseVisualStyleBackColor = true;

            includeMonitorButtons.AutoSize = true;
            includeMonitorButtons.Controls.Add(includeMonitorAdd);
            includeMonitorButtons.Controls.Add(includeMonitorRemove);
            includeMonitorButtons.Name = "includeMonitorButtons";
            includeMonitorButtons.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "MonitorPanelsIncludeTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
