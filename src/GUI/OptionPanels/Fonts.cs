/*
 * Backs the fonts options page with two tabs: a text box per font key, and a weight per row for
 * the nicklist, treebar and links. Reset fills both tabs with built-in defaults, LoadCurrent with
 * the values now held in static members of the other GUI classes; both write font boxes by
 * position in FontsTab.Keys and weights by row number. Save reads the same boxes and rows back and
 * builds the text of the [Fonts] section. The constructor calls Reset, so the page shows defaults
 * until LoadCurrent runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.GUI.OptionPanels.FontsTabs;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels
{
    /// <summary>
    /// Options page for the fonts and font weights. Save writes the whole [Fonts] section: one
    /// "Name,Size,Style" key per part of the program, and the weights of the nicklist, treebar and
    /// links.
    /// </summary>
    internal sealed class Fonts : OptionsControl
    {
        /// <summary>
        /// Rows of the weights tab: 8 nicklist rows, then 15 treebar rows, then the links row.
        /// </summary>
        private const int NicklistRows = 8;
        private const int TreebarRows = 15;
        /// <summary>
        /// Rows 0 to 7 are the nicklist, 8 to 22 the treebar, and 23 (8 + 15) is the links row, the
        /// last one.
        /// </summary>
        private const int LinksRow = NicklistRows + TreebarRows;

        private IContainer components;
        private Controls.NewTabControl.NewTabControl tabControl1;
        /// <summary>
        /// Created by field initializers, so both tabs exist before the constructor body adds them
        /// and calls Reset.
        /// </summary>
        private readonly FontsTab fontsTab = new FontsTab();
        private readonly FontWeightsTab fontWeightsTab = new FontWeightsTab();

        internal Fonts()
        {
            Dock = DockStyle.Fill;
            InitializeComponent();
            fontsTab.Text = Language.Fonts;
            // Unlike the fonts tab, this title is a fixed string and not taken from Language.
            fontWeightsTab.Text = "Font weights";
            tabControl1.Tabs.Add(fontsTab);
            tabControl1.Tabs.Add(fontWeightsTab);
            // Replaces the Name "Fonts" that InitializeComponent set.
            Name = "panel32";
            Reset();
        }

        internal override string Url
        {
            get { return "Fonts_Options"; }
        }

        /// <summary>
        /// The fonts the program starts with, and regular weights but underlined links.
        /// </summary>
        internal override void Reset()
        {
            // The entries are matched to FontsTab.Keys by position, so the order must follow the
            // keys. The default control font's size is cast to int, which truncates it, so a size
            // of 8.25 becomes 8.
            SetFonts(new[]
            {
                new FontItem("Verdana", 9, FontStyle.Regular), new FontItem("Verdana", 9, FontStyle.Regular), new FontItem("Verdana", 9, FontStyle.Regular),
                new FontItem("Verdana", 9, FontStyle.Regular), new FontItem("Segoe UI", 9, FontStyle.Regular), new FontItem("Microsoft Sans Serif", 8, FontStyle.Regular),
                new FontItem("Microsoft Sans Serif", 8, FontStyle.Regular), new FontItem("Segoe UI", 9, FontStyle.Regular), new FontItem("Segoe UI", 9, FontStyle.Regular),
                new FontItem(Control.DefaultFont.Name, (int)Control.DefaultFont.Size, Control.DefaultFont.Style), new FontItem("Verdana", 9, FontStyle.Regular),
                new FontItem("Verdana", 9, FontStyle.Regular), new FontItem("Microsoft Sans Serif", 8, FontStyle.Regular),
                new FontItem("Microsoft Sans Serif", 8, FontStyle.Regular), new FontItem("Verdana", 9, FontStyle.Regular)
            });
            // Rows 0 to 22, every nicklist and treebar row, get the regular weight.
            for (int i = 0; i < LinksRow; i++)
            {
                fontWeightsTab.SetWeight(i, FontStyle.Regular);
            }
            // Row 23 gets Underline, the value 4, so links start underlined.
            fontWeightsTab.SetWeight(LinksRow, FontStyle.Underline);
        }

        internal override void LoadCurrent()
        {
            // Same key order as Reset; each entry reads the font name, size and style now in use
            // by one part of the program.
            SetFonts(new[]
            {
                new FontItem(IRC.Client.Messages.MessageFont, IRC.Client.Messages.MessageFontSize, IRC.Client.Messages.MessageFontStyle),
                new FontItem(TopicBox.TopicBoxFont, TopicBox.TopicBoxFontSize, TopicBox.TopicBoxFontStyle),
                new FontItem(Editbox.EditboxFont, Editbox.EditboxFontSize, Editbox.EditboxFontStyle),
                new FontItem(NicklistBox.NicklistFont, NicklistBox.NicklistFontSize, NicklistBox.NicklistFontStyle),
                new FontItem(GUI.Controls.Treebar.TreebarFont, GUI.Controls.Treebar.TreebarFontSize, GUI.Controls.Treebar.TreebarFontStyle),
                new FontItem(GUI.Controls.Switchbar.SwitchbarFont, GUI.Controls.Switchbar.SwitchbarFontSize, GUI.Controls.Switchbar.SwitchbarFontStyle),
                new FontItem(Toolbar.ToolbarFont, Toolbar.ToolbarFontSize, Toolbar.ToolbarFontStyle),
                new FontItem(Menubar.MenubarFont, Menubar.MenubarFontSize, Menubar.MenubarFontStyle),
                new FontItem(GUI.Controls.Statusbar.StatusbarFont, GUI.Controls.Statusbar.StatusbarFontSize, GUI.Controls.Statusbar.StatusbarFontStyle),
                new FontItem(ZensaLix.Options.TipsOptions.TipsFont, ZensaLix.Options.TipsOptions.TipsFontSize, ZensaLix.Options.TipsOptions.TipsFontStyle),
                new FontItem(DockManager.ServerFont, DockManager.ServerFontSize, DockManager.ServerFontStyle),
                new FontItem(DockManager.ChannelFont, DockManager.ChannelFontSize, DockManager.ChannelFontStyle),
                new FontItem(DockManager.OtherFont, DockManager.OtherFontSize, DockManager.OtherFontStyle),
                new FontItem(ChannelListForm.ChannelListFont, ChannelListForm.ChannelListFontSize, ChannelListForm.ChannelListFontStyle),
                new FontItem(EditForm.EditFormFont, EditForm.EditFormFontSize, EditForm.EditFormFontStyle)
            });
            // The order must match both the nicklist rows 0 to 7 and the field order Save writes.
            FontStyle[] nicklist =
            {
                NicklistBox.NicklistW, NicklistBox.NicklistY, NicklistBox.NicklistH, NicklistBox.NicklistO, NicklistBox.NicklistV,
                NicklistBox.NicklistU, NicklistBox.NicklistOw, NicklistBox.NicklistPo
            };
            FontStyle[] treebar =
            {
                GUI.Controls.Treebar.Treebarws, GUI.Controls.Treebar.Treebarwc, GUI.Controls.Treebar.Treebarwp, GUI.Controls.Treebar.Treebarwt,
                GUI.Controls.Treebar.Treebarwpr, GUI.Controls.Treebar.Treebarwy, GUI.Controls.Treebar.Treebarwco, GUI.Controls.Treebar.Treebarwho,
                GUI.Controls.Treebar.Treebarwv, GUI.Controls.Treebar.Treebarwn, GUI.Controls.Treebar.Treebarwf, GUI.Controls.Treebar.Treebarwow,
                GUI.Controls.Treebar.Treebarwpo, GUI.Controls.Treebar.Treebarwcu, GUI.Controls.Treebar.Treebarwno
            };
            // Nicklist entry i goes to row i.
            for (int i = 0; i < NicklistRows; i++)
            {
                fontWeightsTab.SetWeight(i, nicklist[i]);
            }
            // Treebar entry i goes to row 8 + i, so treebar[0] lands on row 8 and treebar[14] on
            // row 22.
            for (int i = 0; i < TreebarRows; i++)
            {
                fontWeightsTab.SetWeight(NicklistRows + i, treebar[i]);
            }
            // The link style holds the same Bold, Italic and Underline bits as FontStyle.
            fontWeightsTab.SetWeight(LinksRow, (FontStyle)ZensaLix.Options.Links.LinkStyle);
        }

        /// <summary>
        /// The weights are written in the field order the loader reads: W¦Y¦H¦O¦V¦U¦Ow¦Po for the
        /// nicklist and ws¦wc¦wp¦wt¦wpr¦wy¦wco¦who¦wv¦wn¦wf¦wow¦wpo¦wcu¦wno for the treebar.
        /// </summary>
        internal override string Save()
        {
            // The result is a "[Fonts]" line, one key=value line per font box, three weight lines,
            // and then an empty line closing the section.
            var sb = new StringBuilder();
            sb.Append("[Fonts]");
            sb.Append(Environment.NewLine);
            // Walks the same FontsTab.Keys as SetFonts, so every box filled there is written here.
            for (int i = 0; i < FontsTab.Keys.Length; i++)
            {
                sb.Append(FontsTab.Keys[i] + "=");
                // The box text is written as it stands, so whatever the user typed goes out
                // without checks here.
                sb.Append(fontsTab.FontBoxes[FontsTab.Keys[i]].Text);
                sb.Append(Environment.NewLine);
            }
            sb.Append("NicklistFontWeight=");
            // With all eight nicklist rows regular this gives "0¦0¦0¦0¦0¦0¦0¦0".
            sb.Append(JoinWeights(0, NicklistRows));
            sb.Append(Environment.NewLine);
            sb.Append("TreebarFontWeight=");
            // Rows 8 to 22, fifteen values joined by fourteen separators.
            sb.Append(JoinWeights(NicklistRows, TreebarRows));
            sb.Append(Environment.NewLine);
            sb.Append("LinksFontWeight=");
            // The link weight is a single number, e.g. 4 for Underline or 5 for Bold plus
            // Underline.
            sb.Append((int)fontWeightsTab.GetWeight(LinksRow));
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// Fills the boxes by index, so fonts needs at least as many entries as FontsTab.Keys;
        /// fewer makes the indexer throw, and extra entries are ignored.
        /// </summary>
        private void SetFonts(IList<FontItem> fonts)
        {
            for (int i = 0; i < FontsTab.Keys.Length; i++)
            {
                fontsTab.FontBoxes[FontsTab.Keys[i]].Text = fonts[i].ToString();
            }
        }

        /// <summary>
        /// Converts each row's FontStyle to its integer, Regular 0, Bold 1, Italic 2, Underline 4,
        /// Strikeout 8 and their sums, and joins them with "¦". For example, rows Bold, Regular and
        /// Bold plus Italic give "1¦0¦3".
        /// </summary>
        private string JoinWeights(int first, int count)
        {
            var weights = new string[count];
            for (int i = 0; i < count; i++)
            {
                weights[i] = ((int)fontWeightsTab.GetWeight(first + i)).ToString();
            }
            return string.Join("¦", weights);
        }

        /// <summary>
        /// components is disposed only on an explicit Dispose and only if it was set; the base call
        /// always runs.
        /// </summary>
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
            tabControl1 = new Controls.NewTabControl.NewTabControl();
            SuspendLayout();

            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new Size(413, 206);
            tabControl1.TabIndex = 0;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Margin = new Padding(0);
            Name = "Fonts";
            Size = new Size(413, 206);
            ResumeLayout(false);
        }
    }
}
