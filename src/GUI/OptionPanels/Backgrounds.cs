/*
 * Builds the background-image options panel around a single BackgroundsTab. That tab holds three
 * transparency check boxes and two parallel ten-entry lists, one with image paths and one with
 * layout codes, one slot per window area. Reset fills the lists with defaults, LoadCurrent
 * overwrites them from the live Options, and Save writes them out as a [Backgrounds] section of
 * key=value lines. Layout codes are the integers 0 to 4, and LayoutToString and StringToLayout
 * convert them to and from names. The constructor runs Reset, so both lists exist before anything
 * indexes into them.
 */
using System;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.BackgroundsTabs;

namespace ZensaLix.GUI.OptionPanels {
    internal sealed partial class Backgrounds : OptionsControl {
        /// <summary>
        /// The only tab on this panel; it owns the check boxes, the combo box and the Backgrounds
        /// and Layouts lists that every method here reads or writes.
        /// </summary>
        private readonly BackgroundsTab backgroundsTab = new BackgroundsTab();

        internal Backgrounds() {
            Dock = DockStyle.Fill;
            InitializeComponent();
            Name = "panel18";

            backgroundsTab.Text = Language.Backgrounds;
            tabControl1.Tabs.Add(backgroundsTab);

            // Reset runs here so the Backgrounds and Layouts lists get their ten entries before
            // LoadCurrent assigns to them by index 0 to 9.
            Reset();
        }

        internal override string Url => "Backgrounds_Options";

        /// <summary>
        /// Restores defaults: all three transparency options off, an empty path in each of the ten
        /// slots, and a layout code of 0 (Stretch) or 3 (Tile) for each slot.
        /// </summary>
        internal override void Reset() {
            backgroundsTab.UseTransparency.Checked = false;
            backgroundsTab.UseMainTransparency.Checked = false;
            backgroundsTab.UseNicklistTransparency.Checked = false;
            // Clearing before adding keeps each list at exactly ten entries, which LoadCurrent and
            // Save rely on when they index slots 0 to 9.
            backgroundsTab.Backgrounds.Clear();
            for (var i = 0; i < 10; i++) {
                backgroundsTab.Backgrounds.Add(string.Empty);
            }
            // Slots 2, 3, 5 and 9 default to code 3, which LayoutToString names Tile; the other
            // slots default to 0, Stretch.
            backgroundsTab.Layouts.Clear();
            backgroundsTab.Layouts.Add(0);
            backgroundsTab.Layouts.Add(0);
            backgroundsTab.Layouts.Add(3);
            backgroundsTab.Layouts.Add(3);
            backgroundsTab.Layouts.Add(0);
            backgroundsTab.Layouts.Add(3);
            backgroundsTab.Layouts.Add(0);
            backgroundsTab.Layouts.Add(0);
            backgroundsTab.Layouts.Add(0);
            backgroundsTab.Layouts.Add(3);
            backgroundsTab.CurrentIndex = -1;
            // The handler is called directly because WinForms raises no SelectedIndexChanged event
            // when SelectedIndex is set to the value it already has, so the handler might
            // otherwise not run for entry 0.
            backgroundsTab.CustomComboBox1.SelectedIndex = 0;
            backgroundsTab.CustomComboBox1OnSelectedIndexChanged(backgroundsTab.CustomComboBox1, EventArgs.Empty);
        }

        /// <summary>
        /// Copies stored options into the tab. A path is taken only if that file exists; otherwise
        /// the slot keeps whatever it held before, such as the empty string Reset put there.
        /// </summary>
        internal override void LoadCurrent() {
            backgroundsTab.UseTransparency.Checked = Options.Backgrounds.UseTransparency;
            backgroundsTab.UseMainTransparency.Checked = Options.Backgrounds.UseMainTransparency;
            backgroundsTab.UseNicklistTransparency.Checked = Options.Backgrounds.UseNicklistTransparency;
            if (System.IO.File.Exists(Options.Backgrounds.MainBgFile)) {
                backgroundsTab.Backgrounds[0] = Options.Backgrounds.MainBgFile;
            }
            if (System.IO.File.Exists(Options.Backgrounds.ChannelBgFile)) {
                backgroundsTab.Backgrounds[1] = Options.Backgrounds.ChannelBgFile;
            }
            if (System.IO.File.Exists(Options.Backgrounds.MenubarFile)) {
                backgroundsTab.Backgrounds[2] = Options.Backgrounds.MenubarFile;
            }
            if (System.IO.File.Exists(Options.Backgrounds.ToolbarFile)) {
                backgroundsTab.Backgrounds[3] = Options.Backgrounds.ToolbarFile;
            }
            if (System.IO.File.Exists(Options.Backgrounds.ToolbarButtonFile)) {
                backgroundsTab.Backgrounds[4] = Options.Backgrounds.ToolbarButtonFile;
            }
            if (System.IO.File.Exists(Options.Backgrounds.SwitchbarFile)) {
                backgroundsTab.Backgrounds[5] = Options.Backgrounds.SwitchbarFile;
            }
            if (System.IO.File.Exists(Options.Backgrounds.SwitchbarButtonsFile)) {
                backgroundsTab.Backgrounds[6] = Options.Backgrounds.SwitchbarButtonsFile;
            }
            if (System.IO.File.Exists(Options.Backgrounds.TreebarFile)) {
                backgroundsTab.Backgrounds[7] = Options.Backgrounds.TreebarFile;
            }
            if (System.IO.File.Exists(Options.Backgrounds.NicklistFile)) {
                backgroundsTab.Backgrounds[8] = Options.Backgrounds.NicklistFile;
            }
            if (System.IO.File.Exists(Options.Backgrounds.StatusbarFile)) {
                backgroundsTab.Backgrounds[9] = Options.Backgrounds.StatusbarFile;
            }
            // Each stored layout is turned into its name with ToString and then matched by
            // StringToLayout, so only the name has to agree with this panel's codes. For example,
            // a value named Tile becomes 3, and an unrecognised name becomes 0.
            backgroundsTab.Layouts[0] = StringToLayout(Options.Backgrounds.MainBackgroundLayout.ToString());
            backgroundsTab.Layouts[1] = StringToLayout(Options.Backgrounds.ChannelBackgroundLayout.ToString());
            backgroundsTab.Layouts[2] = StringToLayout(Options.Options.MainForm.Menubar.BackgroundImageLayout.ToString());
            backgroundsTab.Layouts[3] = StringToLayout(Options.Options.MainForm.Toolbar.BackgroundImageLayout.ToString());
            backgroundsTab.Layouts[4] = StringToLayout(Options.Backgrounds.ToolbarButtonLayout.ToString());
            backgroundsTab.Layouts[5] = StringToLayout(Options.Options.MainForm.Switchbar.BackgroundImageLayout.ToString());
            backgroundsTab.Layouts[6] = StringToLayout(Options.Backgrounds.SwitchbarButtonsBackgroundLayout.ToString());
            backgroundsTab.Layouts[7] = StringToLayout(Options.Backgrounds.TreebarBackgroundLayout.ToString());
            backgroundsTab.Layouts[8] = StringToLayout(Options.Backgrounds.NicklistImageLayout.ToString());
            backgroundsTab.Layouts[9] = StringToLayout(Options.Options.MainForm.Statusbar.BackgroundImageLayout.ToString());
            // This is the same sequence Reset ends with: CurrentIndex is set to -1, entry 0 is
            // selected, and the handler is invoked directly because an unchanged SelectedIndex
            // raises no event.
            backgroundsTab.CurrentIndex = -1;
            backgroundsTab.CustomComboBox1.SelectedIndex = 0;
            backgroundsTab.CustomComboBox1OnSelectedIndexChanged(backgroundsTab.CustomComboBox1, EventArgs.Empty);
        }

        /// <summary>
        /// Produces the [Backgrounds] section as text: ten image keys, ten layout keys and three
        /// transparency flags, one key=value pair per line.
        /// </summary>
        internal override string Save() {
            // The selection handler runs before the lists are read, so anything it does to them
            // for the selected entry is done before they are written out.
            backgroundsTab.CustomComboBox1OnSelectedIndexChanged(backgroundsTab.CustomComboBox1, EventArgs.Empty);
            System.Text.StringBuilder myData = new System.Text.StringBuilder();

            myData.Append("[Backgrounds]");
            myData.Append(Environment.NewLine);
            myData.Append("Backgroundimg=");
            // Keys follow slot order 0 to 9, the same slot-to-option mapping LoadCurrent uses, and
            // each path goes through Utils.Files.ReplacePath before it is written.
            myData.Append(Utils.Files.ReplacePath(backgroundsTab.Backgrounds[0]));
            myData.Append(Environment.NewLine);
            myData.Append("Cbackgroundimg=");
            myData.Append(Utils.Files.ReplacePath(backgroundsTab.Backgrounds[1]));
            myData.Append(Environment.NewLine);
            myData.Append("MbBackground=");
            myData.Append(Utils.Files.ReplacePath(backgroundsTab.Backgrounds[2]));
            myData.Append(Environment.NewLine);
            myData.Append("TbBackground=");
            myData.Append(Utils.Files.ReplacePath(backgroundsTab.Backgrounds[3]));
            myData.Append(Environment.NewLine);
            myData.Append("TbbBackground=");
            myData.Append(Utils.Files.ReplacePath(backgroundsTab.Backgrounds[4]));
            myData.Append(Environment.NewLine);
            myData.Append("CbBackground=");
            myData.Append(Utils.Files.ReplacePath(backgroundsTab.Backgrounds[5]));
            myData.Append(Environment.NewLine);
            myData.Append("SwitcbarButtonsBackground=");
            myData.Append(Utils.Files.ReplacePath(backgroundsTab.Backgrounds[6]));
            myData.Append(Environment.NewLine);
            myData.Append("SbBackground=");
            myData.Append(Utils.Files.ReplacePath(backgroundsTab.Backgrounds[7]));
            myData.Append(Environment.NewLine);
            myData.Append("UlBackground=");
            myData.Append(Utils.Files.ReplacePath(backgroundsTab.Backgrounds[8]));
            myData.Append(Environment.NewLine);
            myData.Append("StBackground=");
            myData.Append(Utils.Files.ReplacePath(backgroundsTab.Backgrounds[9]));
            myData.Append(Environment.NewLine);
            myData.Append("MainBgLayout=");
            // Layout codes are written as names; for example, code 3 in slot 0 gives
            // MainBgLayout=Tile.
            myData.Append(LayoutToString(backgroundsTab.Layouts[0]));
            myData.Append(Environment.NewLine);
            myData.Append("Bglayout=");
            myData.Append(LayoutToString(backgroundsTab.Layouts[1]));
            myData.Append(Environment.NewLine);
            myData.Append("MbBgLayout=");
            myData.Append(LayoutToString(backgroundsTab.Layouts[2]));
            myData.Append(Environment.NewLine);
            myData.Append("TbBgLayout=");
            myData.Append(LayoutToString(backgroundsTab.Layouts[3]));
            myData.Append(Environment.NewLine);
            myData.Append("TbbBgLayout=");
            myData.Append(LayoutToString(backgroundsTab.Layouts[4]));
            myData.Append(Environment.NewLine);
            myData.Append("CbBgLayout=");
            myData.Append(LayoutToString(backgroundsTab.Layouts[5]));
            myData.Append(Environment.NewLine);
            myData.Append("SwitcbarButtonsLayout=");
            myData.Append(LayoutToString(backgroundsTab.Layouts[6]));
            myData.Append(Environment.NewLine);
            myData.Append("SbBgLayout=");
            myData.Append(LayoutToString(backgroundsTab.Layouts[7]));
            myData.Append(Environment.NewLine);
            myData.Append("UlbgLayout=");
            myData.Append(LayoutToString(backgroundsTab.Layouts[8]));
            myData.Append(Environment.NewLine);
            myData.Append("StBgLayout=");
            myData.Append(LayoutToString(backgroundsTab.Layouts[9]));
            myData.Append(Environment.NewLine);
            myData.Append("UseTrans=");
            // Appending a bool writes its text form, True or False.
            myData.Append(backgroundsTab.UseTransparency.Checked);
            myData.Append(Environment.NewLine);
            myData.Append("UseMainTrans=");
            myData.Append(backgroundsTab.UseMainTransparency.Checked);
            myData.Append(Environment.NewLine);
            myData.Append("UseNicklistTrans=");
            myData.Append(backgroundsTab.UseNicklistTransparency.Checked);
            myData.Append(Environment.NewLine);
            // The second newline leaves a blank line that separates this section from whatever
            // text follows it.
            myData.Append(Environment.NewLine);

            return myData.ToString();
        }

        /// <summary>
        /// Maps a layout code to its name. Any code outside 0 to 4, such as -1 or 7, falls back to
        /// Stretch, the same name that code 0 gives.
        /// </summary>
        private string LayoutToString(int layout) {
            switch (layout) {
                case 0:
                    return "Stretch";
                case 1:
                    return "None";
                case 2:
                    return "Center";
                case 3:
                    return "Tile";
                case 4:
                    return "Zoom";
                default:
                    return "Stretch";
            }
        }

        /// <summary>
        /// Does the reverse of LayoutToString. Matching is on the lowercased input, so Tile and
        /// TILE both give 3, and any unknown name gives 0, Stretch.
        /// </summary>
        private int StringToLayout(string layout) {
            switch (layout.ToLower()) {
                case "stretch":
                    return 0;
                case "none":
                    return 1;
                case "center":
                    return 2;
                case "tile":
                    return 3;
                case "zoom":
                    return 4;
                default:
                    return 0;
            }
        }

    }
}
