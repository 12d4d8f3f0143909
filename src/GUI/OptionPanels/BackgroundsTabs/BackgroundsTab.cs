/*
 * An options tab for window transparency and per-element background images, each with a layout.
 * The constructor localizes the captions and fills both combo boxes. The element combo box indexes
 * two parallel lists, one image path and one layout index per element; other code reaches them
 * through the properties. Switching elements saves the shown values to the old slot and loads the
 * new one.
 */
using System;
using System.Collections.Generic;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls.NewTabControl;

namespace ZensaLix.GUI.OptionPanels.BackgroundsTabs {
    internal partial class BackgroundsTab : Tab {
        private readonly List<string> backgrounds = new List<string>();
        private readonly List<int> layouts = new List<int>();
        /// <summary>
        /// Index of the slot whose values the controls show; -1 means there is nothing to save back
        /// yet.
        /// </summary>
        private int currentIndex = -1;

        internal BackgroundsTab() {
            AutoScroll = true;

            InitializeComponent();

            useTransparency.Text = Language.UseTransparentWindows;
            useMainTransparency.Text = Language.UseTransparentMainWindow;
            useNicklistTransparency.Text = Language.UseTransparentNicklist;
            button33.Text = Language.Browse;
            label152.Text = $@"{Language.File}:";
            label154.Text = $@"{Language.Layout}:";
            label1.Text = $@"{Language.Background}:";

            backgroundLayout.Items.Add(Language.Stretch);
            backgroundLayout.Items.Add(Language.None);
            backgroundLayout.Items.Add(Language.Center);
            backgroundLayout.Items.Add(Language.Tile);
            backgroundLayout.Items.Add(Language.Zoom);

            // Index 0 is Stretch, the default layout.
            backgroundLayout.SelectedIndex = 0;

            customComboBox1.Items.Add(Language.MainBackground);
            customComboBox1.Items.Add(Language.Channel);
            customComboBox1.Items.Add(Language.Menubar);
            customComboBox1.Items.Add(Language.Toolbar);
            customComboBox1.Items.Add(Language.Toolbarbuttons);
            customComboBox1.Items.Add(Language.Switchbar);
            customComboBox1.Items.Add(Language.SwitchbarButtons);
            customComboBox1.Items.Add(Language.Treebar);
            customComboBox1.Items.Add(Language.Nicklist);
            customComboBox1.Items.Add(Language.Statusbar);

            customComboBox1.SelectedIndex = 0;
            // Subscribed after index 0 is set, so the initial selection does not fire the handler
            // while the lists are still empty.
            customComboBox1.SelectedIndexChanged += CustomComboBox1OnSelectedIndexChanged;

            // In the designer, the button's Tag holds the file text box.
            button33.Click += Choose.File;
        }

        /// <summary>
        /// Both lists need an entry for each of the ten elements, or indexing throws. For example,
        /// going from Channel (1) to Nicklist (8) stores the text and layout in slot 1, then loads
        /// slot 8.
        /// </summary>
        internal void CustomComboBox1OnSelectedIndexChanged(object sender, EventArgs e) {
            if (currentIndex > -1) {
                backgrounds[currentIndex] = mainBacgroundImage.Text;
                layouts[currentIndex] = backgroundLayout.SelectedIndex;
            }
            currentIndex = customComboBox1.SelectedIndex;
            mainBacgroundImage.Text = backgrounds[currentIndex];
            backgroundLayout.SelectedIndex = layouts[currentIndex];
        }
        internal List<string> Backgrounds => backgrounds;
        internal List<int> Layouts => layouts;
        internal int CurrentIndex { set => currentIndex = value; }
        internal Controls.CustomComboBox CustomComboBox1 => customComboBox1;
        internal Controls.CustomCheckBox UseTransparency => useTransparency;
        internal Controls.CustomCheckBox UseMainTransparency => useMainTransparency;
        internal Controls.CustomCheckBox UseNicklistTransparency => useNicklistTransparency;
    }
}
