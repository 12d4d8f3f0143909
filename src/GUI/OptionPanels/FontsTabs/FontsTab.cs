using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels.FontsTabs
{
    /// <summary>
    /// Page of the fonts of each part of the program. Every row holds a font as "Name,Size,Style",
    /// the form the [Fonts] keys are stored in, and a button that picks it in a font dialog.
    /// </summary>
    internal class FontsTab : Controls.NewTabControl.Tab
    {
        /// <summary>
        /// The [Fonts] key of each row, in the order the rows are shown.
        /// </summary>
        internal static readonly string[] Keys =
        {
            "Font", "TopicboxFont", "EditboxFont", "NicklistFont", "TreebarFont", "SwitchbarFont", "ToolbarFont", "MenubarFont",
            "StatusbarFont", "TipFont", "MonitorServerFont", "MonitorChannelFont", "MonitorOtherFont", "ChannelListFont", "EditformFont"
        };

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private readonly Dictionary<string, TextBoxFix> fontBoxes = new Dictionary<string, TextBoxFix>();

        internal FontsTab()
        {
            AutoScroll = true;
            InitializeComponent();
        }

        /// <summary>
        /// The font box of each row, keyed by its [Fonts] key.
        /// </summary>
        internal Dictionary<string, TextBoxFix> FontBoxes => fontBoxes;

        private static string[] Labels()
        {
            return new[]
            {
                Language.Messages, Language.Topicbox, Language.Editbox, Language.Nicklist, Language.Treebar, Language.Switchbar,
                Language.Toolbar, Language.Menubar, Language.Statusbar, Language.Tips, Language.ServerMonitor, Language.ChannelMonitor,
                Language.MonitorPanels, Language.ChannelList, Language.ScriptsEditor
            };
        }

        /// <summary>
        /// Opens the font dialog on the font of the box and writes the picked font back to it.
        /// </summary>
        private void BrowseClick(TextBoxFix box)
        {
            FontItem fontItem = Utils.Fonts.ParseFont(box.Text);
            using (var dialog = new FontDialog())
            {
                try
                {
                    dialog.Font = new Font(fontItem.Name, fontItem.Size, fontItem.FontStyle);
                }
                catch (Exception ex)
                {
                    RtlAwareBox.Show(FindForm(), string.Format(Language.ThereWasAProblemCreatingTheFont, fontItem.Name, fontItem.Size, ex.Message), Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
                {
                    return;
                }
                box.Text = dialog.Font.Name + "," + (int)Math.Round(dialog.Font.SizeInPoints) + "," + (int)dialog.Font.Style;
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
        /// One row per key: the label, the font box and its Browse button.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = Keys.Length;
            tableLayoutPanel1.TabIndex = 0;

            string[] labels = Labels();
            for (int i = 0; i < Keys.Length; i++)
            {
                var label = new Label { Anchor = AnchorStyles.Left, AutoSize = true, Name = "label" + i, Text = string.Format("{0}:", labels[i]) };
                var box = new TextBoxFix { Name = Keys[i], Size = new Size(220, 20), TabIndex = i * 2 };
                var browse = new CustomButton { AutoSize = true, Name = "browse" + i, TabIndex = i * 2 + 1, Text = Language.Browse, UseVisualStyleBackColor = true };
                browse.Click += (a, b) => BrowseClick(box);
                tableLayoutPanel1.Controls.Add(label, 0, i);
                tableLayoutPanel1.Controls.Add(box, 1, i);
                tableLayoutPanel1.Controls.Add(browse, 2, i);
                fontBoxes.Add(Keys[i], box);
            }

            Controls.Add(tableLayoutPanel1);
            Name = "FontsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
