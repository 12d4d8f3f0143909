/*
 * Builds the main treebar options page: three drop-down lists, a line spacing box and fifteen
 * check boxes in a nineteen-row, two-column table, with each input exposed to the owner through a
 * read-only property. The constructor fills the lists after InitializeComponent. Each list's
 * meaning rests on the position of its entries, so inserting or reordering an Items.Add call
 * shifts every later index. The lists use DropDownList, so only those entries can be chosen. The
 * table is taller than the 420 by 300 page, and AutoScroll lets the user scroll it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.TreebarTabs
{
    /// <summary>
    /// Main page of the treebar options. Display index is the TreebarShowMode value; ShowNotify
    /// index 0 shows all notify nicks, 1 the online ones and 2 none; ShowCloseIcon index 0 shows no
    /// close icon, 1 on hover, 2 always and 3 on the selected window.
    /// </summary>
    internal class TreebarTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox display;
        private Label displayLabel;
        private CustomComboBox showNotify;
        private Label showNotifyLabel;
        private CustomComboBox showCloseIcon;
        private Label showCloseIconLabel;
        private CustomNumeric spacing;
        private Label spacingLabel;
        private CustomCheckBox showNetwork;
        private CustomCheckBox showNick;
        private CustomCheckBox showicons;
        private CustomCheckBox showArrows;
        private CustomCheckBox showTooltips;
        private CustomCheckBox showShortcuts;
        private CustomCheckBox treebarUseFolders;
        private CustomCheckBox expandFolders;
        private CustomCheckBox treebarShowCount;
        private CustomCheckBox useServerColor;
        private CustomCheckBox collapseOthers;
        private CustomCheckBox systemMenu;
        private CustomCheckBox fullWidthRightClick;
        private CustomCheckBox horizontalScrollbar;
        private CustomCheckBox verticalScrollbar;

        internal TreebarTab()
        {
            AutoScroll = true;
            InitializeComponent();

            displayLabel.Text = string.Format("{0}:", Language.Show);
            // Display entries take indices 0 to 4; "Arrows" is the only one not looked up in
            // Language, so its text is the same in every language.
            display.Items.Add(Language.Off);
            display.Items.Add(Language.Flat);
            display.Items.Add("Arrows");
            display.Items.Add(Language.Lines);
            display.Items.Add(Language.Left);
            showNotifyLabel.Text = string.Format("{0}:", Language.NotifyList);
            showNotify.Items.Add(Language.All);
            showNotify.Items.Add(Language.Online);
            showNotify.Items.Add(Language.None);
            showCloseIconLabel.Text = string.Format("{0}:", Language.CloseIcon);
            showCloseIcon.Items.Add(Language.Off);
            showCloseIcon.Items.Add(Language.OnHovering);
            showCloseIcon.Items.Add(Language.Always);
            showCloseIcon.Items.Add(Language.Active);
            spacingLabel.Text = string.Format("{0}:", Language.LineSpacing);
            // Spacing accepts 0 to int.MaxValue pixels, as set in InitializeComponent.
            spacing.Suffix = " " + Language.Pixels;
            showNetwork.Text = Language.ShowNetworkName;
            showNick.Text = Language.ShowNickName;
            showicons.Text = Language.ShowWindowIcons;
            showArrows.Text = Language.ShowArrowIcons;
            showTooltips.Text = Language.ShowTooltips;
            showShortcuts.Text = Language.ShowKeyboardShortcuts;
            treebarUseFolders.Text = Language.UseFolders;
            expandFolders.Text = Language.ExpandFoldersOnFocus;
            treebarShowCount.Text = Language.ShowCount;
            useServerColor.Text = Language.ShowHighlightsOnCollapsedNetworks;
            collapseOthers.Text = Language.CollapseOtherServersExceptActive;
            systemMenu.Text = Language.UseSystemMenu;
            fullWidthRightClick.Text = Language.UseFullWidthRightClick;
            horizontalScrollbar.Text = Language.ShowLeftToRightScrollbar;
            verticalScrollbar.Text = Language.ShowTopToBottomScrollbar;
        }

        /// <summary>
        /// The controls themselves are returned, so the owner can read and set their state
        /// directly.
        /// </summary>
        internal CustomComboBox Display => display;
        internal CustomComboBox ShowNotify => showNotify;
        internal CustomComboBox ShowCloseIcon => showCloseIcon;
        internal CustomNumeric Spacing => spacing;
        internal CustomCheckBox ShowNetwork => showNetwork;
        internal CustomCheckBox ShowNick => showNick;
        internal CustomCheckBox Showicons => showicons;
        internal CustomCheckBox ShowArrows => showArrows;
        internal CustomCheckBox ShowTooltips => showTooltips;
        internal CustomCheckBox ShowShortcuts => showShortcuts;
        internal CustomCheckBox TreebarUseFolders => treebarUseFolders;
        internal CustomCheckBox ExpandFolders => expandFolders;
        internal CustomCheckBox TreebarShowCount => treebarShowCount;
        internal CustomCheckBox UseServerColor => useServerColor;
        internal CustomCheckBox CollapseOthers => collapseOthers;
        internal CustomCheckBox SystemMenu => systemMenu;
        internal CustomCheckBox FullWidthRightClick => fullWidthRightClick;
        internal CustomCheckBox HorizontalScrollbar => horizontalScrollbar;
        internal CustomCheckBox VerticalScrollbar => verticalScrollbar;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows 0 to 3 pair a label with its input, and rows 4 to 18 each hold one check box
        /// spanning both columns. Tab indices run from 0 to 22 down the rows.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            display = new CustomComboBox();
            displayLabel = new Label();
            showNotify = new CustomComboBox();
            showNotifyLabel = new Label();
            showCloseIcon = new CustomComboBox();
            showCloseIconLabel = new Label();
            spacing = new CustomNumeric();
            spacingLabel = new Label();
            showNetwork = new CustomCheckBox();
            showNick = new CustomCheckBox();
            showicons = new CustomCheckBox();
            showArrows = new CustomCheckBox();
            showTooltips = new CustomCheckBox();
            showShortcuts = new CustomCheckBox();
            treebarUseFolders = new CustomCheckBox();
            expandFolders = new CustomCheckBox();
            treebarShowCount = new CustomCheckBox();
            useServerColor = new CustomCheckBox();
            collapseOthers = new CustomCheckBox();
            systemMenu = new CustomCheckBox();
            fullWidthRightClick = new CustomCheckBox();
            horizontalScrollbar = new CustomCheckBox();
            verticalScrollbar = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(displayLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(display, 1, 0);
            tableLayoutPanel1.Controls.Add(showNotifyLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(showNotify, 1, 1);
            tableLayoutPanel1.Controls.Add(showCloseIconLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(showCloseIcon, 1, 2);
            tableLayoutPanel1.Controls.Add(spacingLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(spacing, 1, 3);
            tableLayoutPanel1.Controls.Add(showNetwork, 0, 4);
            tableLayoutPanel1.SetColumnSpan(showNetwork, 2);
            tableLayoutPanel1.Controls.Add(showNick, 0, 5);
            tableLayoutPanel1.SetColumnSpan(showNick, 2);
            tableLayoutPanel1.Controls.Add(showicons, 0, 6);
            tableLayoutPanel1.SetColumnSpan(showicons, 2);
            tableLayoutPanel1.Controls.Add(showArrows, 0, 7);
            tableLayoutPanel1.SetColumnSpan(showArrows, 2);
            tableLayoutPanel1.Controls.Add(showTooltips, 0, 8);
            tableLayoutPanel1.SetColumnSpan(showTooltips, 2);
            tableLayoutPanel1.Controls.Add(showShortcuts, 0, 9);
            tableLayoutPanel1.SetColumnSpan(showShortcuts, 2);
            tableLayoutPanel1.Controls.Add(treebarUseFolders, 0, 10);
            tableLayoutPanel1.SetColumnSpan(treebarUseFolders, 2);
            tableLayoutPanel1.Controls.Add(expandFolders, 0, 11);
            tableLayoutPanel1.SetColumnSpan(expandFolders, 2);
            tableLayoutPanel1.Controls.Add(treebarShowCount, 0, 12);
            tableLayoutPanel1.SetColumnSpan(treebarShowCount, 2);
            tableLayoutPanel1.Controls.Add(useServerColor, 0, 13);
            tableLayoutPanel1.SetColumnSpan(useServerColor, 2);
            tableLayoutPanel1.Controls.Add(collapseOthers, 0, 14);
            tableLayoutPanel1.SetColumnSpan(collapseOthers, 2);
            tableLayoutPanel1.Controls.Add(systemMenu, 0, 15);
            tableLayoutPanel1.SetColumnSpan(systemMenu, 2);
            tableLayoutPanel1.Controls.Add(fullWidthRightClick, 0, 16);
            tableLayoutPanel1.SetColumnSpan(fullWidthRightClick, 2);
            tableLayoutPanel1.Controls.Add(horizontalScrollbar, 0, 17);
            tableLayoutPanel1.SetColumnSpan(horizontalScrollbar, 2);
            tableLayoutPanel1.Controls.Add(verticalScrollbar, 0, 18);
            tableLayoutPanel1.SetColumnSpan(verticalScrollbar, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 19;
            tableLayoutPanel1.TabIndex = 0;

            displayLabel.Anchor = AnchorStyles.Left;
            displayLabel.AutoSize = true;
            displayLabel.Name = "displayLabel";
            displayLabel.TabIndex = 0;

            display.DropDownStyle = ComboBoxStyle.DropDownList;
            display.FormattingEnabled = true;
            display.Size = new Size(220, 21);
            display.Name = "display";
            display.TabIndex = 1;

            showNotifyLabel.Anchor = AnchorStyles.Left;
            showNotifyLabel.AutoSize = true;
            showNotifyLabel.Name = "showNotifyLabel";
            showNotifyLabel.TabIndex = 2;

            showNotify.DropDownStyle = ComboBoxStyle.DropDownList;
            showNotify.FormattingEnabled = true;
            showNotify.Size = new Size(220, 21);
            showNotify.Name = "showNotify";
            showNotify.TabIndex = 3;

            showCloseIconLabel.Anchor = AnchorStyles.Left;
            showCloseIconLabel.AutoSize = true;
            showCloseIconLabel.Name = "showCloseIconLabel";
            showCloseIconLabel.TabIndex = 4;

            showCloseIcon.DropDownStyle = ComboBoxStyle.DropDownList;
            showCloseIcon.FormattingEnabled = true;
            showCloseIcon.Size = new Size(220, 21);
            showCloseIcon.Name = "showCloseIcon";
            showCloseIcon.TabIndex = 5;

            spacingLabel.Anchor = AnchorStyles.Left;
            spacingLabel.AutoSize = true;
            spacingLabel.Name = "spacingLabel";
            spacingLabel.TabIndex = 6;

            spacing.Maximum = 2147483647;
            spacing.Minimum = 0;
            spacing.Size = new Size(90, 20);
            spacing.Name = "spacing";
            spacing.TabIndex = 7;

            showNetwork.AutoSize = true;
            showNetwork.Name = "showNetwork";
            showNetwork.TabIndex = 8;
            showNetwork.UseVisualStyleBackColor = true;

            showNick.AutoSize = true;
            showNick.Name = "showNick";
            showNick.TabIndex = 9;
            showNick.UseVisualStyleBackColor = true;

            showicons.AutoSize = true;
            showicons.Name = "showicons";
            showicons.TabIndex = 10;
            showicons.UseVisualStyleBackColor = true;

            showArrows.AutoSize = true;
            showArrows.Name = "showArrows";
            showArrows.TabIndex = 11;
            showArrows.UseVisualStyleBackColor = true;

            showTooltips.AutoSize = true;
            showTooltips.Name = "showTooltips";
            showTooltips.TabIndex = 12;
            showTooltips.UseVisualStyleBackColor = true;

            showShortcuts.AutoSize = true;
            showShortcuts.Name = "showShortcuts";
            showShortcuts.TabIndex = 13;
            showShortcuts.UseVisualStyleBackColor = true;

            treebarUseFolders.AutoSize = true;
            treebarUseFolders.Name = "treebarUseFolders";
            treebarUseFolders.TabIndex = 14;
            treebarUseFolders.UseVisualStyleBackColor = true;

            expandFolders.AutoSize = true;
            expandFolders.Name = "expandFolders";
            expandFolders.TabIndex = 15;
            expandFolders.UseVisualStyleBackColor = true;

            treebarShowCount.AutoSize = true;
            treebarShowCount.Name = "treebarShowCount";
            treebarShowCount.TabIndex = 16;
            treebarShowCount.UseVisualStyleBackColor = true;

            useServerColor.AutoSize = true;
            useServerColor.Name = "useServerColor";
            useServerColor.TabIndex = 17;
            useServerColor.UseVisualStyleBackColor = true;

            collapseOthers.AutoSize = true;
            collapseOthers.Name = "collapseOthers";
            collapseOthers.TabIndex = 18;
            collapseOthers.UseVisualStyleBackColor = true;

            systemMenu.AutoSize = true;
            systemMenu.Name = "systemMenu";
            systemMenu.TabIndex = 19;
            systemMenu.UseVisualStyleBackColor = true;

            fullWidthRightClick.AutoSize = true;
            fullWidthRightClick.Name = "fullWidthRightClick";
            fullWidthRightClick.TabIndex = 20;
            fullWidthRightClick.UseVisualStyleBackColor = true;

            horizontalScrollbar.AutoSize = true;
            horizontalScrollbar.Name = "horizontalScrollbar";
            horizontalScrollbar.TabIndex = 21;
            horizontalScrollbar.UseVisualStyleBackColor = true;

            verticalScrollbar.AutoSize = true;
            verticalScrollbar.Name = "verticalScrollbar";
            verticalScrollbar.TabIndex = 22;
            verticalScrollbar.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "TreebarTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
