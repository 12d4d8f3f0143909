/*
 * Lets the user choose one of 33 icon slots from a drop-down, type or browse a file path for it,
 * and preview the result on a small flat button. Paths for all slots live in the icons list,
 * indexed by the drop-down's positions, while the text box shows only the slot named by
 * currentIcon. Changing the selection writes the text box back into the old slot, then loads the
 * new slot's path. Any path change refreshes the preview, falling back to a built-in image per
 * slot when the path is empty, missing or unreadable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using ZensaLix.GUI.Controls;
using ZensaLix.EventHandlers;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels.IconsTabs
{
    internal partial class IconsTab : Controls.NewTabControl.Tab
    {
        /// <summary>
        /// -1 means no slot has been selected yet, so SaveIcon and LoadIcon do nothing until the
        /// first selection sets it.
        /// </summary>
        private int currentIcon = -1;
        /// <summary>
        /// Entry i holds the path for drop-down item i. The list starts empty and is filled from
        /// outside through Icons, so it needs an entry for every item before a slot is selected;
        /// LoadIcon and SaveIcon index it directly.
        /// </summary>
        private readonly List<string> icons = new List<string>();

        internal IconsTab()
        {
            AutoScroll = true;
            InitializeComponent();

            button9.Text = Language.Browse;
            label2.Text = $"{Language.Icon}:";
            label1.Text = $"{Language.File}:";

            // The position of each item is its slot number. DefaultIcon's switch and the icons
            // list both key on that position, so inserting or reordering an item shifts every
            // later slot's default image and stored path.
            comboBox1.Items.Add(Language.Main);
            comboBox1.Items.Add(Language.Server);
            comboBox1.Items.Add(Language.Channel);
            comboBox1.Items.Add(Language.Private);
            comboBox1.Items.Add(Language.Tool);
            comboBox1.Items.Add(Language.Custom);
            comboBox1.Items.Add(Language.Folder);
            comboBox1.Items.Add(Language.Notify);
            comboBox1.Items.Add(Language.MonitorPanels);
            comboBox1.Items.Add(Language.Highlight);
            comboBox1.Items.Add(Language.TreebarArrowDown);
            comboBox1.Items.Add(Language.TreebarArrowRight);
            comboBox1.Items.Add(Language.ScrollToBottomArrow);
            comboBox1.Items.Add(Language.TreebarCloseIcon);
            comboBox1.Items.Add(Language.LineMarker);
            comboBox1.Items.Add("Toolbar " + Language.Connected);
            comboBox1.Items.Add("Toolbar " + Language.Connecting);
            comboBox1.Items.Add("Toolbar " + Language.Disconnected);
            comboBox1.Items.Add("Toolbar " + Language.ServerList);
            comboBox1.Items.Add("Toolbar " + Language.Options);
            comboBox1.Items.Add("Toolbar " + Language.Dcc);
            comboBox1.Items.Add("Toolbar " + Language.Cascade);
            comboBox1.Items.Add("Toolbar " + Language.TileHorizontal);
            comboBox1.Items.Add("Toolbar " + Language.TileVertical);
            comboBox1.Items.Add("Toolbar Winamp");
            comboBox1.Items.Add("Toolbar " + Language.Previous);
            comboBox1.Items.Add("Toolbar " + Language.Play);
            comboBox1.Items.Add("Toolbar " + Language.Pause);
            comboBox1.Items.Add("Toolbar " + Language.Stop);
            comboBox1.Items.Add("Toolbar " + Language.Next);
            comboBox1.Items.Add("Toolbar " + Language.NowPlaying);
            comboBox1.Items.Add("Toolbar " + Language.ChannelList);
            comboBox1.Items.Add("Toolbar " + Language.ScriptsEditor);

            favIcons.Text = Language.Getfaviconfromserverwebsite;

            // The designer stores iconPath in button9.Tag, which ties the browse button to this
            // text box.
            button9.Click += Choose.File;
            comboBox1.SelectedIndexChanged += ComboBox1OnSelectedIndexChanged;
            // LoadIcon sets iconPath.Text, which raises this handler, so loading a slot also
            // refreshes its preview.
            iconPath.TextChanged += IconPathOnTextChanged;
        }

        /// <summary>
        /// These properties let the owning options panel read the checkbox and the drop-down, and
        /// fill or read the per-slot paths.
        /// </summary>
        internal CustomCheckBox FavIcons => favIcons;
        internal CustomComboBox ComboBox => comboBox1;
        internal List<string> Icons => icons;

        private void IconPathOnTextChanged(object sender, EventArgs e)
        {
            // The image is cleared first, so an exception below leaves the preview blank rather
            // than still showing the previous slot's image.
            button1.Image = null;
            try
            {
                // A path that is empty or names no existing file shows the slot's built-in image
                // instead.
                if (string.IsNullOrEmpty(iconPath.Text) || !File.Exists(iconPath.Text))
                {
                    DefaultIcon();
                    return;
                }

                // A file that exists but yields no icon also falls back to the built-in image.
                var icon = Files.IconFromFile(iconPath.Text);
                if (icon == null)
                {
                    DefaultIcon();
                    return;
                }

                button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Files.IconToImage(icon));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Picks the built-in preview by the drop-down's selected index. Icon resources go through
        /// IconToImage, while bitmap resources go straight to ScaleIcon. Slots 9 and 14 have no
        /// default and show nothing. An index of -1 matches no case and leaves the image as it was.
        /// Several slots share one image: for example, 0, 4, 5 and 8 all use ZensaLix4, and 16 and
        /// 17 both use disconnect.
        /// </summary>
        private void DefaultIcon()
        {
            switch (comboBox1.SelectedIndex)
            {
                case 0:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Files.IconToImage(Resources.ZensaLix4));
                    break;
                case 1:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Files.IconToImage(Resources.server));
                    break;
                case 2:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Files.IconToImage(Resources.chan));
                    break;
                case 3:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Files.IconToImage(Resources.query));
                    break;
                case 4:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Files.IconToImage(Resources.ZensaLix4));
                    break;
                case 5:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Files.IconToImage(Resources.ZensaLix4));
                    break;
                case 6:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Files.IconToImage(Resources.folder));
                    break;
                case 7:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Files.IconToImage(Resources.query));
                    break;
                case 8:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Files.IconToImage(Resources.ZensaLix4));
                    break;
                case 9:
                    button1.Image = null;
                    break;
                case 10:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.arrow);
                    break;
                case 11:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.right);
                    break;
                case 12:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.scroll);
                    break;
                case 13:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.Stop);
                    break;
                case 14:
                    button1.Image = null;
                    break;
                case 15:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.connect);
                    break;
                case 16:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.disconnect);
                    break;
                case 17:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.disconnect);
                    break;
                case 18:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.serverlist);
                    break;
                case 19:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.options);
                    break;
                case 20:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.dcc);
                    break;
                case 21:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.windows_cascade);
                    break;
                case 22:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.windows_tile_hori);
                    break;
                case 23:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.windows_tile_vert);
                    break;
                case 24:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_icon);
                    break;
                case 25:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_prev);
                    break;
                case 26:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_play);
                    break;
                case 27:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_pause);
                    break;
                case 28:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_stop);
                    break;
                case 29:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_next);
                    break;
                case 30:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.winamp_np);
                    break;
                case 31:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.channellist);
                    break;
                case 32:
                    button1.Image = Options.Icons.ScaleIcon(Options.Options.MainForm, Resources.scripteditor);
                    break;
            }
        }

        /// <summary>
        /// The order matters. SaveIcon must run while currentIcon still names the old slot, or the
        /// edited path would be written into the new one. Example: when moving from slot 2 to slot
        /// 5, the text is saved to icons[2], currentIcon becomes 5, and the text box is then loaded
        /// from icons[5].
        /// </summary>
        private void ComboBox1OnSelectedIndexChanged(object sender, EventArgs e)
        {
            SaveIcon();
            currentIcon = comboBox1.SelectedIndex;
            LoadIcon();
            // This covers the case where the text box was already empty. The assignment in
            // LoadIcon may then raise no TextChanged, so the default image would otherwise not be
            // shown.
            if (string.IsNullOrEmpty(iconPath.Text)) DefaultIcon();
        }

        /// <summary>
        /// A stored path is shown only if its file still exists. Otherwise the box is emptied, and
        /// the next SaveIcon writes that empty text back, so the stored path for that slot is lost.
        /// </summary>
        internal void LoadIcon()
        {
            if (currentIcon <= -1) return;
            iconPath.Text = File.Exists(icons[currentIcon]) ? icons[currentIcon] : string.Empty;
        }

        /// <summary>
        /// Icons does not include edits to the current slot until this runs, so a caller reading
        /// Icons should call it first.
        /// </summary>
        internal void SaveIcon()
        {
            if (currentIcon > -1) icons[currentIcon] = iconPath.Text;
        }
    }
}
