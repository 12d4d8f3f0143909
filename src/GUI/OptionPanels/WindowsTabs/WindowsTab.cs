/*
 * Builds the main window options page: fourteen check boxes, then five drop-down lists and two
 * number boxes, each paired with a label, in a 21-row two-column table. The constructor calls
 * InitializeComponent to create and place the controls, then sets the captions and fills the
 * lists. The main and undocked lists are filled in the same loops, so each pair holds identical
 * entries at identical indices. Other code reads and sets every input control through the
 * read-only properties, and the page keeps no other state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.WindowsTabs
{
    /// <summary>
    /// Main page of the window options. AutoTile index 0 is off, then horizontal tile, vertical
    /// tile, cascade and arrange icons.
    /// </summary>
    internal class WindowsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox dockbarVisible;
        private CustomCheckBox toolbar;
        private CustomCheckBox showMenubar;
        private CustomCheckBox showTitlebar;
        private CustomCheckBox menuBarIcon;
        private CustomCheckBox menubarWindowsIcons;
        private CustomCheckBox openWinQuery;
        private CustomCheckBox openWinMsg;
        private CustomCheckBox minimizePrivateWindows;
        private CustomCheckBox openNewWindowsOnDesktop;
        private CustomCheckBox autoFocusWindow;
        private CustomCheckBox hideWindowActivate;
        private CustomCheckBox middleClickClose;
        private CustomCheckBox toggleSearchbox;
        private CustomComboBox mainTransparency;
        private Label mainTransparencyLabel;
        private CustomComboBox undockedTransparency;
        private Label undockedTransparencyLabel;
        private CustomComboBox borderStyle;
        private Label borderStyleLabel;
        private CustomComboBox undockedBorderStyle;
        private Label undockedBorderStyleLabel;
        private CustomComboBox autoTile;
        private Label autoTileLabel;
        private CustomNumeric topicBoxPadding;
        private Label topicBoxPaddingLabel;
        private CustomNumeric editBoxPadding;
        private Label editBoxPaddingLabel;

        internal WindowsTab()
        {
            AutoScroll = true;
            InitializeComponent();

            dockbarVisible.Text = Language.EnableSwitchbar;
            toolbar.Text = Language.EnableToolbar;
            showMenubar.Text = Language.EnableMenubar;
            showTitlebar.Text = Language.ShowTitlebar;
            menuBarIcon.Text = Language.ShowIconInMenubar;
            menubarWindowsIcons.Text = Language.ShowWindowIconsMenubar;
            openWinQuery.Text = Language.OpenNewWinOnPrivate;
            openWinMsg.Text = Language.OpenNewWindowOnMsg;
            minimizePrivateWindows.Text = Language.MinimizePrivateWindows;
            openNewWindowsOnDesktop.Text = Language.OpenNewWindowsOnDesktop;
            // This caption is a fixed English string rather than a Language entry.
            autoFocusWindow.Text = "Focus new windows";
            hideWindowActivate.Text = Language.HideTheSelectedWindow;
            middleClickClose.Text = Language.AllowClosingWindowsMiddle;
            toggleSearchbox.Text = Language.ToggleSearchboxWith;
            mainTransparencyLabel.Text = string.Format("{0}:", Language.WindowTransparency);
            // Index n makes the window n * 5 percent transparent.
            for (int i = 0; i <= 18; i++)
            {
                // i runs from 0 to 18, giving 19 entries from "0 %" to "90 %", so 100 % is never
                // offered; for example, index 4 reads "20 %".
                mainTransparency.Items.Add(i * 5 + " %");
                undockedTransparency.Items.Add(i * 5 + " %");
            }
            // The index is the FormBorderStyle value.
            foreach (string name in Enum.GetNames(typeof(FormBorderStyle)))
            {
                borderStyle.Items.Add(name);
                // Both border lists get the same seven names, so one index means the same style in
                // either list.
                undockedBorderStyle.Items.Add(name);
            }
            undockedTransparencyLabel.Text = string.Format("{0}:", Language.UndockedWindowTransparency);

            borderStyleLabel.Text = string.Format("{0}:", Language.FormBorder);

            undockedBorderStyleLabel.Text = string.Format("{0}:", Language.UndockedWindowBorder);

            autoTileLabel.Text = string.Format("{0}:", Language.AutoTile);
            // These five adds set the index order listed in the class summary; the last entry is
            // fixed English text rather than a Language string.
            autoTile.Items.Add(Language.Off);
            autoTile.Items.Add(Language.TileHorizontal);
            autoTile.Items.Add(Language.TileVertical);
            autoTile.Items.Add(Language.Cascade);
            autoTile.Items.Add("Arrange icons");
            topicBoxPaddingLabel.Text = string.Format("{0}:", Language.TopicboxPadding);
            topicBoxPadding.Suffix = " " + Language.Pixels;
            editBoxPaddingLabel.Text = string.Format("{0}:", Language.EditboxPadding);
            editBoxPadding.Suffix = " " + Language.Pixels;
        }

        internal CustomCheckBox DockbarVisible => dockbarVisible;
        internal CustomCheckBox Toolbar => toolbar;
        internal CustomCheckBox ShowMenubar => showMenubar;
        internal CustomCheckBox ShowTitlebar => showTitlebar;
        internal CustomCheckBox MenuBarIcon => menuBarIcon;
        internal CustomCheckBox MenubarWindowsIcons => menubarWindowsIcons;
        internal CustomCheckBox OpenWinQuery => openWinQuery;
        internal CustomCheckBox OpenWinMsg => openWinMsg;
        internal CustomCheckBox MinimizePrivateWindows => minimizePrivateWindows;
        internal CustomCheckBox OpenNewWindowsOnDesktop => openNewWindowsOnDesktop;
        internal CustomCheckBox AutoFocusWindow => autoFocusWindow;
        internal CustomCheckBox HideWindowActivate => hideWindowActivate;
        internal CustomCheckBox MiddleClickClose => middleClickClose;
        internal CustomCheckBox ToggleSearchbox => toggleSearchbox;
        internal CustomComboBox MainTransparency => mainTransparency;
        internal CustomComboBox UndockedTransparency => undockedTransparency;
        /// <summary>
        /// Declared with new, so it hides any inherited BorderStyle; only a reference typed as
        /// WindowsTab reaches this combo.
        /// </summary>
        internal new CustomComboBox BorderStyle => borderStyle;
        internal CustomComboBox UndockedBorderStyle => undockedBorderStyle;
        internal CustomComboBox AutoTile => autoTile;
        internal CustomNumeric TopicBoxPadding => topicBoxPadding;
        internal CustomNumeric EditBoxPadding => editBoxPadding;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows 0 to 13 hold the check boxes spanning both columns, and rows 14 to 20 hold label
        /// and control pairs; TabIndex runs 0 to 27 in the same top-to-bottom order. Both padding
        /// boxes accept any whole value from 0 up to int.MaxValue.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            dockbarVisible = new CustomCheckBox();
            toolbar = new CustomCheckBox();
            showMenubar = new CustomCheckBox();
            showTitlebar = new CustomCheckBox();
            menuBarIcon = new CustomCheckBox();
            menubarWindowsIcons = new CustomCheckBox();
            openWinQuery = new CustomCheckBox();
            openWinMsg = new CustomCheckBox();
            minimizePrivateWindows = new CustomCheckBox();
            openNewWindowsOnDesktop = new CustomCheckBox();
            autoFocusWindow = new CustomCheckBox();
            hideWindowActivate = new CustomCheckBox();
            middleClickClose = new CustomCheckBox();
            toggleSearchbox = new CustomCheckBox();
            mainTransparency = new CustomComboBox();
            mainTransparencyLabel = new Label();
            undockedTransparency = new CustomComboBox();
            undockedTransparencyLabel = new Label();
            borderStyle = new CustomComboBox();
            borderStyleLabel = new Label();
            undockedBorderStyle = new CustomComboBox();
            undockedBorderStyleLabel = new Label();
            autoTile = new CustomComboBox();
            autoTileLabel = new Label();
            topicBoxPadding = new CustomNumeric();
            topicBoxPaddingLabel = new Label();
            editBoxPadding = new CustomNumeric();
            editBoxPaddingLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(dockbarVisible, 0, 0);
            tableLayoutPanel1.SetColumnSpan(dockbarVisible, 2);
            tableLayoutPanel1.Controls.Add(toolbar, 0, 1);
            tableLayoutPanel1.SetColumnSpan(toolbar, 2);
            tableLayoutPanel1.Controls.Add(showMenubar, 0, 2);
            tableLayoutPanel1.SetColumnSpan(showMenubar, 2);
            tableLayoutPanel1.Controls.Add(showTitlebar, 0, 3);
            tableLayoutPanel1.SetColumnSpan(showTitlebar, 2);
            tableLayoutPanel1.Controls.Add(menuBarIcon, 0, 4);
            tableLayoutPanel1.SetColumnSpan(menuBarIcon, 2);
            tableLayoutPanel1.Controls.Add(menubarWindowsIcons, 0, 5);
            tableLayoutPanel1.SetColumnSpan(menubarWindowsIcons, 2);
            tableLayoutPanel1.Controls.Add(openWinQuery, 0, 6);
            tableLayoutPanel1.SetColumnSpan(openWinQuery, 2);
            tableLayoutPanel1.Controls.Add(openWinMsg, 0, 7);
            tableLayoutPanel1.SetColumnSpan(openWinMsg, 2);
            tableLayoutPanel1.Controls.Add(minimizePrivateWindows, 0, 8);
            tableLayoutPanel1.SetColumnSpan(minimizePrivateWindows, 2);
            tableLayoutPanel1.Controls.Add(openNewWindowsOnDesktop, 0, 9);
            tableLayoutPanel1.SetColumnSpan(openNewWindowsOnDesktop, 2);
            tableLayoutPanel1.Controls.Add(autoFocusWindow, 0, 10);
            tableLayoutPanel1.SetColumnSpan(autoFocusWindow, 2);
            tableLayoutPanel1.Controls.Add(hideWindowActivate, 0, 11);
            tableLayoutPanel1.SetColumnSpan(hideWindowActivate, 2);
            tableLayoutPanel1.Controls.Add(middleClickClose, 0, 12);
            tableLayoutPanel1.SetColumnSpan(middleClickClose, 2);
            tableLayoutPanel1.Controls.Add(toggleSearchbox, 0, 13);
            tableLayoutPanel1.SetColumnSpan(toggleSearchbox, 2);
            tableLayoutPanel1.Controls.Add(mainTransparencyLabel, 0, 14);
            tableLayoutPanel1.Controls.Add(mainTransparency, 1, 14);
            tableLayoutPanel1.Controls.Add(undockedTransparencyLabel, 0, 15);
            tableLayoutPanel1.Controls.Add(undockedTransparency, 1, 15);
            tableLayoutPanel1.Controls.Add(borderStyleLabel, 0, 16);
            tableLayoutPanel1.Controls.Add(borderStyle, 1, 16);
            tableLayoutPanel1.Controls.Add(undockedBorderStyleLabel, 0, 17);
            tableLayoutPanel1.Controls.Add(undockedBorderStyle, 1, 17);
            tableLayoutPanel1.Controls.Add(autoTileLabel, 0, 18);
            tableLayoutPanel1.Controls.Add(autoTile, 1, 18);
            tableLayoutPanel1.Controls.Add(topicBoxPaddingLabel, 0, 19);
            tableLayoutPanel1.Controls.Add(topicBoxPadding, 1, 19);
            tableLayoutPanel1.Controls.Add(editBoxPaddingLabel, 0, 20);
            tableLayoutPanel1.Controls.Add(editBoxPadding, 1, 20);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 21;
            tableLayoutPanel1.TabIndex = 0;

            dockbarVisible.AutoSize = true;
            dockbarVisible.Name = "dockbarVisible";
            dockbarVisible.TabIndex = 0;
            dockbarVisible.UseVisualStyleBackColor = true;

            toolbar.AutoSize = true;
            toolbar.Name = "toolbar";
            toolbar.TabIndex = 1;
            toolbar.UseVisualStyleBackColor = true;

            showMenubar.AutoSize = true;
            showMenubar.Name = "showMenubar";
            showMenubar.TabIndex = 2;
            showMenubar.UseVisualStyleBackColor = true;

            showTitlebar.AutoSize = true;
            showTitlebar.Name = "showTitlebar";
            showTitlebar.TabIndex = 3;
            showTitlebar.UseVisualStyleBackColor = true;

            menuBarIcon.AutoSize = true;
            menuBarIcon.Name = "menuBarIcon";
            menuBarIcon.TabIndex = 4;
            menuBarIcon.UseVisualStyleBackColor = true;

            menubarWindowsIcons.AutoSize = true;
            menubarWindowsIcons.Name = "menubarWindowsIcons";
            menubarWindowsIcons.TabIndex = 5;
            menubarWindowsIcons.UseVisualStyleBackColor = true;

            openWinQuery.AutoSize = true;
            openWinQuery.Name = "openWinQuery";
            openWinQuery.TabIndex = 6;
            openWinQuery.UseVisualStyleBackColor = true;

            openWinMsg.AutoSize = true;
            openWinMsg.Name = "openWinMsg";
            openWinMsg.TabIndex = 7;
            openWinMsg.UseVisualStyleBackColor = true;

            minimizePrivateWindows.AutoSize = true;
            minimizePrivateWindows.Name = "minimizePrivateWindows";
            minimizePrivateWindows.TabIndex = 8;
            minimizePrivateWindows.UseVisualStyleBackColor = true;

            openNewWindowsOnDesktop.AutoSize = true;
            openNewWindowsOnDesktop.Name = "openNewWindowsOnDesktop";
            openNewWindowsOnDesktop.TabIndex = 9;
            openNewWindowsOnDesktop.UseVisualStyleBackColor = true;

            autoFocusWindow.AutoSize = true;
            autoFocusWindow.Name = "autoFocusWindow";
            autoFocusWindow.TabIndex = 10;
            autoFocusWindow.UseVisualStyleBackColor = true;

            hideWindowActivate.AutoSize = true;
            hideWindowActivate.Name = "hideWindowActivate";
            hideWindowActivate.TabIndex = 11;
            hideWindowActivate.UseVisualStyleBackColor = true;

            middleClickClose.AutoSize = true;
            middleClickClose.Name = "middleClickClose";
            middleClickClose.TabIndex = 12;
            middleClickClose.UseVisualStyleBackColor = true;

            toggleSearchbox.AutoSize = true;
            toggleSearchbox.Name = "toggleSearchbox";
            toggleSearchbox.TabIndex = 13;
            toggleSearchbox.UseVisualStyleBackColor = true;

            mainTransparencyLabel.Anchor = AnchorStyles.Left;
            mainTransparencyLabel.AutoSize = true;
            mainTransparencyLabel.Name = "mainTransparencyLabel";
            mainTransparencyLabel.TabIndex = 14;

            mainTransparency.DropDownStyle = ComboBoxStyle.DropDownList;
            mainTransparency.FormattingEnabled = true;
            mainTransparency.Size = new Size(220, 21);
            mainTransparency.Name = "mainTransparency";
            mainTransparency.TabIndex = 15;

            undockedTransparencyLabel.Anchor = AnchorStyles.Left;
            undockedTransparencyLabel.AutoSize = true;
            undockedTransparencyLabel.Name = "undockedTransparencyLabel";
            undockedTransparencyLabel.TabIndex = 16;

            undockedTransparency.DropDownStyle = ComboBoxStyle.DropDownList;
            undockedTransparency.FormattingEnabled = true;
            undockedTransparency.Size = new Size(220, 21);
            undockedTransparency.Name = "undockedTransparency";
            undockedTransparency.TabIndex = 17;

            borderStyleLabel.Anchor = AnchorStyles.Left;
            borderStyleLabel.AutoSize = true;
            borderStyleLabel.Name = "borderStyleLabel";
            borderStyleLabel.TabIndex = 18;

            borderStyle.DropDownStyle = ComboBoxStyle.DropDownList;
            borderStyle.FormattingEnabled = true;
            borderStyle.Size = new Size(220, 21);
            borderStyle.Name = "borderStyle";
            borderStyle.TabIndex = 19;

            undockedBorderStyleLabel.Anchor = AnchorStyles.Left;
            undockedBorderStyleLabel.AutoSize = true;
            undockedBorderStyleLabel.Name = "undockedBorderStyleLabel";
            undockedBorderStyleLabel.TabIndex = 20;

            undockedBorderStyle.DropDownStyle = ComboBoxStyle.DropDownList;
            undockedBorderStyle.FormattingEnabled = true;
            undockedBorderStyle.Size = new Size(220, 21);
            undockedBorderStyle.Name = "undockedBorderStyle";
            undockedBorderStyle.TabIndex = 21;

            autoTileLabel.Anchor = AnchorStyles.Left;
            autoTileLabel.AutoSize = true;
            autoTileLabel.Name = "autoTileLabel";
            autoTileLabel.TabIndex = 22;

            autoTile.DropDownStyle = ComboBoxStyle.DropDownList;
            autoTile.FormattingEnabled = true;
            autoTile.Size = new Size(220, 21);
            autoTile.Name = "autoTile";
            autoTile.TabIndex = 23;

            topicBoxPaddingLabel.Anchor = AnchorStyles.Left;
            topicBoxPaddingLabel.AutoSize = true;
            topicBoxPaddingLabel.Name = "topicBoxPaddingLabel";
            topicBoxPaddingLabel.TabIndex = 24;

            topicBoxPadding.Maximum = 2147483647;
            topicBoxPadding.Minimum = 0;
            topicBoxPadding.Size = new Size(90, 20);
            topicBoxPadding.Name = "topicBoxPadding";
            topicBoxPadding.TabIndex = 25;

            editBoxPaddingLabel.Anchor = AnchorStyles.Left;
            editBoxPaddingLabel.AutoSize = true;
            editBoxPaddingLabel.Name = "editBoxPaddingLabel";
            editBoxPaddingLabel.TabIndex = 26;

            editBoxPadding.Maximum = 2147483647;
            editBoxPadding.Minimum = 0;
            editBoxPadding.Size = new Size(90, 20);
            editBoxPadding.Name = "editBoxPadding";
            editBoxPadding.TabIndex = 27;

            Controls.Add(tableLayoutPanel1);
            Name = "WindowsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
