/*
 * Options tab for tip popups, made of checkboxes, two numeric inputs and a monitor combo box. Each
 * control is exposed through a read-only property so that other code loads and saves the values.
 * The constructor only sets localized texts and fills the monitor choices.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI.OptionPanels.TipsTabs {
    internal class TipsTab : Controls.NewTabControl.Tab {

        #region Fields (13) 

        private IContainer components;
        private Controls.CustomCheckBox useTips;
        private Controls.CustomCheckBox fullscreenTips;
        private Controls.CustomCheckBox focusedTips;
        private Controls.CustomCheckBox animateTips;
        private Controls.CustomCheckBox useWindowsToast;
        private TableLayoutPanel tableLayoutPanel4;
        private Controls.CustomComboBox tipsScreen;
        private Controls.CustomNumeric queueTips;
        private Label label1;
        private Label label3;
        private Controls.CustomNumeric tipTimes;
        private Label label5;

        #endregion Fields 

        #region Constructors (1) 

        internal TipsTab() {
            AutoScroll = true;
            InitializeComponent();
            UseTips.Text = Language.EnableTips;
            UseWindowsToast.Text = Language.UseWindowsToast;
            FullscreenTips.Text = Language.HideTipsWhenFullscreen;
            label3.Text = string.Format("{0}:", Language.Queue);
            label1.Text = string.Format("{0}:", Language.ShowFor);
            FocusedTips.Text = Language.OnlyShowIfZensaLixIsNotFocused;
            AnimateTips.Text = Language.AnimateTips;
            label5.Text = string.Format("{0}:", Language.ShowOnMonitor);
            // The monitor list holds Auto at index 0, Default at index 1, then "1" to "20", so
            // monitor n sits at index n + 1.
            tipsScreen.Items.Add(Language.Auto);
            tipsScreen.Items.Add(Language.Default);
            for (var i = 0; i < 20; i++) {
                tipsScreen.Items.Add((i + 1).ToString());
            }
            // queueTips sits beside the "show for" caption in row 5 and gets the seconds suffix.
            // tipTimes sits beside the queue caption in row 6 and gets the tips suffix.
            tipTimes.Suffix = Language.Tips.ToLowerInvariant();
            queueTips.Suffix = Language.secs;
        }

        #endregion Constructors 

        #region Properties (8) 

        internal Controls.CustomCheckBox UseTips {
            get { return useTips; }
        }

        internal Controls.CustomCheckBox UseWindowsToast {
            get { return useWindowsToast; }
        }

        internal Controls.CustomCheckBox FullscreenTips {
            get { return fullscreenTips; }
        }

        internal Controls.CustomCheckBox FocusedTips {
            get { return focusedTips; }
        }

        internal Controls.CustomCheckBox AnimateTips {
            get { return animateTips; }
        }

        internal Controls.CustomNumeric QueueTips {
            get { return queueTips; }
        }

        internal Controls.CustomNumeric TipTimes {
            get { return tipTimes; }
        }

        internal Controls.CustomComboBox TipsScreen {
            get { return tipsScreen; }
        }

        #endregion Properties 

        #region Methods (2) 

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// BeginInit and EndInit bracket the setup of both numeric inputs, so their values are
        /// applied together once layout resumes.
        /// </summary>
        private void InitializeComponent() {
            useTips = new Controls.CustomCheckBox();
            fullscreenTips = new Controls.CustomCheckBox();
            focusedTips = new Controls.CustomCheckBox();
            animateTips = new Controls.CustomCheckBox();
            useWindowsToast = new Controls.CustomCheckBox();
            tableLayoutPanel4 = new TableLayoutPanel();
            tipsScreen = new Controls.CustomComboBox();
            queueTips = new Controls.CustomNumeric();
            label1 = new Label();
            label3 = new Label();
            tipTimes = new Controls.CustomNumeric();
            label5 = new Label();
            tableLayoutPanel4.SuspendLayout();
            ((ISupportInitialize)queueTips).BeginInit();
            ((ISupportInitialize)tipTimes).BeginInit();
            SuspendLayout();
            // 
            // useTips
            // 
            useTips.AutoSize = true;
            useTips.Location = new Point(3, 3);
            useTips.Name = "useTips";
            useTips.Size = new Size(15, 14);
            useTips.TabIndex = 0;
            useTips.UseVisualStyleBackColor = true;
            // 
            // fullscreenTips
            // 
            fullscreenTips.AutoSize = true;
            fullscreenTips.Location = new Point(3, 43);
            fullscreenTips.Name = "fullscreenTips";
            fullscreenTips.Size = new Size(15, 14);
            fullscreenTips.TabIndex = 2;
            fullscreenTips.UseVisualStyleBackColor = true;
            // 
            // focusedTips
            // 
            focusedTips.AutoSize = true;
            focusedTips.Location = new Point(3, 63);
            focusedTips.Name = "focusedTips";
            focusedTips.Size = new Size(15, 14);
            focusedTips.TabIndex = 3;
            focusedTips.UseVisualStyleBackColor = true;
            // 
            // animateTips
            // 
            animateTips.AutoSize = true;
            animateTips.Location = new Point(3, 83);
            animateTips.Name = "animateTips";
            animateTips.Size = new Size(15, 14);
            animateTips.TabIndex = 4;
            animateTips.UseVisualStyleBackColor = true;
            // 
            // useWindowsToast
            // 
            useWindowsToast.AutoSize = true;
            useWindowsToast.Location = new Point(3, 23);
            useWindowsToast.Name = "useWindowsToast";
            useWindowsToast.Size = new Size(15, 14);
            useWindowsToast.TabIndex = 1;
            useWindowsToast.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel4
            // 
            tableLayoutPanel4.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel4.AutoSize = true;
            tableLayoutPanel4.ColumnCount = 2;
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            tableLayoutPanel4.Controls.Add(useTips, 0, 0);
            tableLayoutPanel4.Controls.Add(tipsScreen, 1, 7);
            tableLayoutPanel4.Controls.Add(queueTips, 1, 5);
            tableLayoutPanel4.Controls.Add(label1, 0, 5);
            tableLayoutPanel4.Controls.Add(label3, 0, 6);
            tableLayoutPanel4.Controls.Add(tipTimes, 1, 6);
            tableLayoutPanel4.Controls.Add(label5, 0, 7);
            tableLayoutPanel4.Controls.Add(animateTips, 0, 4);
            tableLayoutPanel4.Controls.Add(focusedTips, 0, 3);
            tableLayoutPanel4.Controls.Add(fullscreenTips, 0, 2);
            tableLayoutPanel4.Controls.Add(useWindowsToast, 0, 1);
            tableLayoutPanel4.Location = new Point(0, 0);
            tableLayoutPanel4.Name = "tableLayoutPanel4";
            tableLayoutPanel4.RowCount = 8;
            tableLayoutPanel4.RowStyles.Add(new RowStyle());
            tableLayoutPanel4.RowStyles.Add(new RowStyle());
            tableLayoutPanel4.RowStyles.Add(new RowStyle());
            tableLayoutPanel4.RowStyles.Add(new RowStyle());
            tableLayoutPanel4.RowStyles.Add(new RowStyle());
            tableLayoutPanel4.RowStyles.Add(new RowStyle());
            tableLayoutPanel4.RowStyles.Add(new RowStyle());
            tableLayoutPanel4.RowStyles.Add(new RowStyle());
            tableLayoutPanel4.Size = new Size(401, 181);
            tableLayoutPanel4.TabIndex = 0;
            // 
            // tipsScreen
            // 
            tipsScreen.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            tipsScreen.AutoCompleteSource = AutoCompleteSource.ListItems;
            tipsScreen.Dock = DockStyle.Fill;
            tipsScreen.DropDownStyle = ComboBoxStyle.DropDownList;
            tipsScreen.FormattingEnabled = true;
            tipsScreen.Location = new Point(24, 155);
            tipsScreen.Name = "tipsScreen";
            tipsScreen.Size = new Size(374, 21);
            tipsScreen.TabIndex = 10;
            // 
            // queueTips
            // 
            queueTips.Dock = DockStyle.Fill;
            queueTips.Location = new Point(24, 103);
            queueTips.Name = "queueTips";
            queueTips.Size = new Size(374, 20);
            queueTips.TabIndex = 6;
            queueTips.Value = new decimal(new int[] { 0, 0, 0, 0 });
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Location = new Point(3, 106);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 5;
            // 
            // label3
            // 
            label3.Anchor = AnchorStyles.Left;
            label3.AutoSize = true;
            label3.Location = new Point(3, 132);
            label3.Name = "label3";
            label3.Size = new Size(0, 13);
            label3.TabIndex = 7;
            // 
            // tipTimes
            // 
            tipTimes.Dock = DockStyle.Fill;
            tipTimes.Location = new Point(24, 129);
            tipTimes.Name = "tipTimes";
            tipTimes.Size = new Size(374, 20);
            tipTimes.TabIndex = 8;
            tipTimes.Value = new decimal(new int[] { 0, 0, 0, 0 });
            // 
            // label5
            // 
            label5.Anchor = AnchorStyles.Left;
            label5.AutoSize = true;
            label5.Location = new Point(3, 160);
            label5.Name = "label5";
            label5.Size = new Size(0, 13);
            label5.TabIndex = 9;
            // 
            // TipsTab
            // 
            Controls.Add(tableLayoutPanel4);
            Name = "TipsTab";
            Size = new Size(407, 186);
            tableLayoutPanel4.ResumeLayout(false);
            tableLayoutPanel4.PerformLayout();
            ((ISupportInitialize)queueTips).EndInit();
            ((ISupportInitialize)tipTimes).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion Methods 
    }
}
