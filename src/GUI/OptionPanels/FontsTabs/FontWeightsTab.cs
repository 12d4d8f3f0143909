/*
 * Builds a scrolling table with one row of Bold, Italic and Underline check boxes for each
 * font-weight entry, and reads or writes a row as a FontStyle. InitializeComponent walks Groups()
 * in order. It adds a bold header label for each group, then for each entry a label and three
 * boxes, and appends each box triple to rows. Headers get no entry in rows, so the index passed to
 * GetWeight and SetWeight counts entries only: nicklist rows are 0–7, treebar rows 8–22 and the
 * links row 23.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.FontsTabs
{
    /// <summary>
    /// Page of the font weights of the nicklist, the treebar and links: one row of Bold, Italic
    /// and Underline boxes per kind of entry. Rows are counted over all three groups: nicklist rows
    /// first, then treebar rows, then the links row.
    /// </summary>
    internal class FontWeightsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Each entry holds the Bold, Italic and Underline boxes of one row, in that order.
        /// GetWeight and SetWeight depend on positions 0, 1 and 2. InitializeComponent fills the
        /// list once, with 24 entries.
        /// </summary>
        private readonly List<CustomCheckBox[]> rows = new List<CustomCheckBox[]>();

        internal FontWeightsTab()
        {
            // Lets the page scroll when the auto-sized table grows taller than the tab.
            AutoScroll = true;
            // Must run before GetWeight or SetWeight is called, because it is what fills rows.
            InitializeComponent();
        }

        /// <summary>
        /// The style the boxes of the row make up.
        /// </summary>
        internal FontStyle GetWeight(int row)
        {
            // Starts with no flags and adds one flag for each checked box. For example, Bold and
            // Underline checked gives Bold | Underline. A row outside 0–23 throws from the list
            // indexer.
            FontStyle style = FontStyle.Regular;
            if (rows[row][0].Checked) style |= FontStyle.Bold;
            if (rows[row][1].Checked) style |= FontStyle.Italic;
            if (rows[row][2].Checked) style |= FontStyle.Underline;
            return style;
        }

        internal void SetWeight(int row, FontStyle style)
        {
            // Each box follows only its own flag, so other flags such as Strikeout are dropped. A
            // later GetWeight on the same row returns the style without them.
            rows[row][0].Checked = (style & FontStyle.Bold) == FontStyle.Bold;
            rows[row][1].Checked = (style & FontStyle.Italic) == FontStyle.Italic;
            rows[row][2].Checked = (style & FontStyle.Underline) == FontStyle.Underline;
        }

        /// <summary>
        /// Group headers with the labels of their rows. The order follows the fields of the
        /// NicklistFontWeight and TreebarFontWeight keys.
        /// </summary>
        private static KeyValuePair<string, string[]>[] Groups()
        {
            // The order of the labels sets the row indices, so inserting or moving a label shifts
            // every later index that callers pass to GetWeight and SetWeight.
            return new[]
            {
                new KeyValuePair<string, string[]>(Language.NicklistFontWeight, new[]
                {
                    Language.Prefix, Language.Your, Language.PrefixChannelHalfop, Language.PrefixChannelOp, Language.PrefixVoice,
                    Language.Users, Language.PrefixChannelOwner, Language.PrefixChannelAdmin
                }),
                new KeyValuePair<string, string[]>(Language.TreebarFontWeight, new[]
                {
                    Language.Server, Language.Channel, Language.Private, Language.Tool, Language.Prefix, Language.Your,
                    Language.PrefixChannelOp, Language.PrefixChannelHalfop, Language.PrefixVoice, Language.Users, Language.Folder,
                    Language.PrefixChannelOwner, Language.PrefixChannelAdmin, Language.Custom, Language.Notify
                }),
                new KeyValuePair<string, string[]>(Language.LinksFontWeight, new[] { Language.Links })
            };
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
        /// A header row per group, then a row per entry: the label and the three style boxes.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 4;
            for (int i = 0; i < 4; i++)
            {
                tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            }
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.TabIndex = 0;

            int line = 0;
            int tabIndex = 0;
            foreach (KeyValuePair<string, string[]> group in Groups())
            {
                var header = new Label { AutoSize = true, Font = new Font(Font, FontStyle.Bold), Text = group.Key };
                tableLayoutPanel1.Controls.Add(header, 0, line);
                tableLayoutPanel1.SetColumnSpan(header, 4);
                line++;
                foreach (string text in group.Value)
                {
                    tableLayoutPanel1.Controls.Add(new Label { Anchor = AnchorStyles.Left, AutoSize = true, Text = text }, 0, line);
                    var boxes = new[]
                    {
                        new CustomCheckBox { AutoSize = true, TabIndex = tabIndex++, Text = Language.Bold },
                        new CustomCheckBox { AutoSize = true, TabIndex = tabIndex++, Text = Language.Italic },
                        new CustomCheckBox { AutoSize = true, TabIndex = tabIndex++, Text = Language.Underline }
                    };
                    for (int i = 0; i < boxes.Length; i++)
                    {
                        tableLayoutPanel1.Controls.Add(boxes[i], i + 1, line);
                    }
                    rows.Add(boxes);
                    line++;
                }
            }
            tableLayoutPanel1.RowCount = line;

            Controls.Add(tableLayoutPanel1);
            Name = "FontWeightsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
