#region Using Directives
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.OptionPanels.TreebarTabs;
#endregion

namespace ZensaLix.GUI.OptionPanels
{
    sealed internal class Treebar : GUI.Controls.OptionsControl
    {
        private bool useMouseWheel;

        private readonly TreebarTab treebarTab = new TreebarTab();
        private readonly TreebarNicklistTab treebarNicklistTab = new TreebarNicklistTab();
        private readonly TreebarUnreadCountTab treebarUnreadCountTab = new TreebarUnreadCountTab();

        #region Constructor Code
        // Constructor
        internal Treebar()
        {
            Dock = DockStyle.Fill;

            //Set the designer generated code up
            InitializeComponent();

            treebarTab.Text = Language.Treebar;
            treebarUnreadCountTab.Text = Language.UnreadCount;
            treebarNicklistTab.Text = Language.Nicklist;
            tabControl1.Tabs.Add(treebarTab);
            tabControl1.Tabs.Add(treebarUnreadCountTab);
            tabControl1.Tabs.Add(treebarNicklistTab);
            Name = "panel20";
            Reset();
        }
        #endregion

        #region Url Property
        // Need this so we know what url to load to get help
        internal override string Url { get => "Treebar_Options"; }
        #endregion

        #region Reset() Code
        // Sets control back to defaults
        internal override void Reset()
        {
            useMouseWheel = false;

            treebarTab.TreebarShowCount.Checked = true;
            treebarTab.ShowNotify.SelectedIndex = 1;
            treebarTab.Spacing.Value = 6;
            treebarTab.ShowCloseIcon.SelectedIndex = 0;
            treebarTab.Display.SelectedIndex = 0;
            treebarTab.Showicons.Checked = true;
            treebarTab.HorizontalScrollbar.Checked = false;
            treebarTab.VerticalScrollbar.Checked = true;
            treebarTab.TreebarUseFolders.Checked = true;
            treebarTab.SystemMenu.Checked = true;
            treebarTab.ShowNetwork.Checked = true;
            treebarTab.ShowNick.Checked = false;
            treebarTab.UseServerColor.Checked = false;
            treebarTab.ShowArrows.Checked = true;
            treebarTab.ShowTooltips.Checked = false;
            treebarTab.CollapseOthers.Checked = false;
            treebarTab.FullWidthRightClick.Checked = false;
            treebarTab.ExpandFolders.Checked = true;
            treebarTab.ShowShortcuts.Checked = false;
            treebarUnreadCountTab.ShowMessages.Checked = false;
            treebarUnreadCountTab.TreebarShowUnread.Checked = false;
            treebarUnreadCountTab.ShowUnreadScroll.Checked = false;
            treebarNicklistTab.Showusers.Checked = false;
            treebarNicklistTab.TreebarStrip.Checked = false;
            treebarNicklistTab.Treebarpre.Checked = true;
            treebarNicklistTab.Usersfollow.Checked = false;
        }
        #endregion

        #region LoadCurrent
        internal override void LoadCurrent()
        {
            useMouseWheel = GUI.Controls.Treebar.UseMouseScroll;

            treebarTab.TreebarShowCount.Checked = GUI.Controls.Treebar.ShowCount;
            treebarTab.ShowNotify.SelectedIndex = GUI.Controls.Treebar.ShowNotify;
            treebarTab.Spacing.Value = (decimal)Options.Options.MainForm.DockManager.Treebar.NodeSpacing;
            treebarTab.ShowCloseIcon.SelectedIndex = GUI.Controls.Treebar.TreebarShowCloseIcon;
            treebarTab.Display.SelectedIndex = (int)GUI.Controls.Treebar.TreebarShow;
            treebarTab.Showicons.Checked = GUI.Controls.Treebar.TreebarShowIcons;
            treebarTab.HorizontalScrollbar.Checked = GUI.Controls.Treebar.TreebarHorizontalScroll;
            treebarTab.VerticalScrollbar.Checked = GUI.Controls.Treebar.TreebarVerticalScroll;
            treebarTab.TreebarUseFolders.Checked = GUI.Controls.Treebar.UseFolders;
            treebarTab.SystemMenu.Checked = !GUI.Controls.Treebar.TreebarWindowMenu;
            treebarTab.ShowNetwork.Checked = GUI.Controls.Treebar.Network;
            treebarTab.ShowNick.Checked = GUI.Controls.Treebar.Nick;
            treebarTab.UseServerColor.Checked = GUI.Controls.Treebar.UseServerColor;
            treebarTab.ShowArrows.Checked = GUI.Controls.Treebar.TreebarShowArrows;
            treebarTab.ShowTooltips.Checked = GUI.Controls.Treebar.TreebarShowTooltips;
            treebarTab.CollapseOthers.Checked = GUI.Controls.Treebar.CollapseOthers;
            treebarTab.FullWidthRightClick.Checked = GUI.Controls.Treebar.UseFullWidthRightClick;
            treebarTab.ExpandFolders.Checked = GUI.Controls.Treebar.ExpandFolderOnFocus;
            treebarTab.ShowShortcuts.Checked = GUI.Controls.Treebar.ShowShortcuts;
            treebarUnreadCountTab.ShowMessages.Checked = GUI.Controls.Treebar.ShowOnlyMessagesCount;
            treebarUnreadCountTab.ShowUnreadScroll.Checked = GUI.Controls.Treebar.UnreadFollowsScrollbar;
            treebarUnreadCountTab.TreebarShowUnread.Checked = GUI.Controls.Treebar.ShowUnreadMessageCount;
            treebarNicklistTab.Showusers.Checked = GUI.Controls.Treebar.TreebarShowNicklist;
            treebarNicklistTab.TreebarStrip.Checked = GUI.Controls.Treebar.TreebarStripPrefix;
            treebarNicklistTab.Treebarpre.Checked = GUI.Controls.Treebar.TreebarYouFollow;
            treebarNicklistTab.Usersfollow.Checked = GUI.Controls.Treebar.TreebarChanFollow;
        }
        #endregion

        #region Save() Code
        // Saves current configuration
        internal override string Save()
        {
            StringBuilder strSave = new StringBuilder();
            strSave.Append("[Treebar]");
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarStrip=");
            strSave.Append(treebarNicklistTab.TreebarStrip.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarUsersFollow=");
            strSave.Append(treebarNicklistTab.Usersfollow.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarShowUsers=");
            strSave.Append(treebarNicklistTab.Showusers.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarShowIcons=");
            strSave.Append(treebarTab.Showicons.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarYouFollow=");
            strSave.Append(treebarNicklistTab.Treebarpre.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarScroll=");
            strSave.Append(treebarTab.HorizontalScrollbar.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarVerticalScroll=");
            strSave.Append(treebarTab.VerticalScrollbar.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarUseFolders=");
            strSave.Append(treebarTab.TreebarUseFolders.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarShowCount=");
            strSave.Append(treebarTab.TreebarShowCount.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarShowMessagesCount=");
            strSave.Append(treebarUnreadCountTab.ShowMessages.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarShowUnreadCount=");
            strSave.Append(treebarUnreadCountTab.TreebarShowUnread.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarWindowMenu=");
            strSave.Append(!treebarTab.SystemMenu.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarNetwork=");
            strSave.Append(treebarTab.ShowNetwork.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarNick=");
            strSave.Append(treebarTab.ShowNick.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarShowNotify=");
            strSave.Append(treebarTab.ShowNotify.SelectedIndex);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarSpacing=");
            strSave.Append(treebarTab.Spacing.Value);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarShowCloseIcon=");
            strSave.Append(treebarTab.ShowCloseIcon.SelectedIndex);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarUseServerColor=");
            strSave.Append(treebarTab.UseServerColor.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarShowArrows=");
            strSave.Append(treebarTab.ShowArrows.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarShowTooltips=");
            strSave.Append(treebarTab.ShowTooltips.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarCollapseOthers=");
            strSave.Append(treebarTab.CollapseOthers.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarUnreadFollowsScrollbar=");
            strSave.Append(treebarUnreadCountTab.ShowUnreadScroll.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarMouseScroll=");
            strSave.Append(useMouseWheel);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarShowMode=");
            strSave.Append(treebarTab.Display.SelectedIndex);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarFullWidthRightClick=");
            strSave.Append(treebarTab.FullWidthRightClick.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarExpandFoldersFocus=");
            strSave.Append(treebarTab.ExpandFolders.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("TreebarShowShortcuts=");
            strSave.Append(treebarTab.ShowShortcuts.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append(Environment.NewLine);

            return strSave.ToString();
        }
        #endregion

        #region Designer Generated Code
        // ReSharper disable InconsistentNaming

        //Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        //Required component container for designer.
        private IContainer components;

        //Required method for Designer.
        /// <summary>
        /// This method is required - Do not edit the containents
        /// of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new ZensaLix.GUI.Controls.NewTabControl.NewTabControl();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Size = new System.Drawing.Size(413, 191);
            this.tabControl1.TabIndex = 0;
            // 
            // Treebar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Treebar";
            this.Size = new System.Drawing.Size(413, 191);
            this.ResumeLayout(false);

        }

        private ZensaLix.GUI.Controls.NewTabControl.NewTabControl tabControl1;
        #endregion
        // ReSharper restore InconsistentNaming
        #endregion
    }
}
