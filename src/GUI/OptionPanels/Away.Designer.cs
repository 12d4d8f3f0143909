using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels {
    sealed partial class Away {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.awayNotifyChannel = new CustomCheckBox();
            this.awayNotifyQuery = new CustomCheckBox();
            this.awayNotifyHighlight = new CustomCheckBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.awayChangeNick = new CustomCheckBox();
            this.awayNick = new TextBoxFix();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.confNetworks = new CustomComboBox();
            this.awayGlobal = new CustomCheckBox();
            this.label141 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.useAway = new CustomCheckBox();
            this.autoBack = new CustomCheckBox();
            this.autoAway = new CustomCheckBox();
            this.autoAwayMin = new CustomNumeric();
            this.label140 = new System.Windows.Forms.Label();
            this.linkLabel10 = new System.Windows.Forms.LinkLabel();
            this.linkLabel9 = new System.Windows.Forms.LinkLabel();
            this.backNotifyChannel = new CustomCheckBox();
            this.backMessage = new TextBoxFix();
            this.label149 = new System.Windows.Forms.Label();
            this.button32 = new CustomButton();
            this.confBackcmds = new CustomEditListBox();
            this.button31 = new CustomButton();
            this.label148 = new System.Windows.Forms.Label();
            this.label147 = new System.Windows.Forms.Label();
            this.button30 = new CustomButton();
            this.confAwayignore = new CustomEditListBox();
            this.button29 = new CustomButton();
            this.label146 = new System.Windows.Forms.Label();
            this.button28 = new CustomButton();
            this.confAwaycmds = new CustomEditListBox();
            this.button27 = new CustomButton();
            this.label145 = new System.Windows.Forms.Label();
            this.awayMessage = new TextBoxFix();
            this.label143 = new System.Windows.Forms.Label();
            this.groupBox1 = new GUI.Controls.CustomGroupBox();
            this.tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox2 = new GUI.Controls.CustomGroupBox();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox3 = new GUI.Controls.CustomGroupBox();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.autoAwayMin)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel7.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 3;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.Controls.Add(this.awayNotifyChannel, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.awayNotifyQuery, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.awayNotifyHighlight, 2, 0);
            this.tableLayoutPanel4.Location = new System.Drawing.Point(22, 52);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.Size = new System.Drawing.Size(382, 24);
            this.tableLayoutPanel4.TabIndex = 1;
            // 
            // awayNotifyChannel
            // 
            this.awayNotifyChannel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.awayNotifyChannel.AutoSize = true;
            this.awayNotifyChannel.Location = new System.Drawing.Point(3, 5);
            this.awayNotifyChannel.Name = "awayNotifyChannel";
            this.awayNotifyChannel.Size = new System.Drawing.Size(15, 14);
            this.awayNotifyChannel.TabIndex = 0;
            this.awayNotifyChannel.UseVisualStyleBackColor = true;
            // 
            // awayNotifyQuery
            // 
            this.awayNotifyQuery.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.awayNotifyQuery.AutoSize = true;
            this.awayNotifyQuery.Location = new System.Drawing.Point(24, 5);
            this.awayNotifyQuery.Name = "awayNotifyQuery";
            this.awayNotifyQuery.Size = new System.Drawing.Size(15, 14);
            this.awayNotifyQuery.TabIndex = 1;
            this.awayNotifyQuery.UseVisualStyleBackColor = true;
            // 
            // awayNotifyHighlight
            // 
            this.awayNotifyHighlight.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.awayNotifyHighlight.AutoSize = true;
            this.awayNotifyHighlight.Location = new System.Drawing.Point(45, 5);
            this.awayNotifyHighlight.Name = "awayNotifyHighlight";
            this.awayNotifyHighlight.Size = new System.Drawing.Size(334, 14);
            this.awayNotifyHighlight.TabIndex = 2;
            this.awayNotifyHighlight.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.awayChangeNick, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.awayNick, 1, 0);
            this.tableLayoutPanel3.Location = new System.Drawing.Point(18, 187);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.Size = new System.Drawing.Size(386, 32);
            this.tableLayoutPanel3.TabIndex = 2;
            // 
            // awayChangeNick
            // 
            this.awayChangeNick.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.awayChangeNick.AutoSize = true;
            this.awayChangeNick.Location = new System.Drawing.Point(3, 9);
            this.awayChangeNick.Name = "awayChangeNick";
            this.awayChangeNick.Size = new System.Drawing.Size(15, 14);
            this.awayChangeNick.TabIndex = 0;
            this.awayChangeNick.UseVisualStyleBackColor = true;
            // 
            // awayNick
            // 
            this.awayNick.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.awayNick.Location = new System.Drawing.Point(27, 6);
            this.awayNick.Margin = new System.Windows.Forms.Padding(6);
            this.awayNick.Name = "awayNick";
            this.awayNick.Size = new System.Drawing.Size(213, 20);
            this.awayNick.TabIndex = 1;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Controls.Add(this.confNetworks, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.awayGlobal, 1, 0);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(18, 145);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.Size = new System.Drawing.Size(386, 32);
            this.tableLayoutPanel2.TabIndex = 1;
            // 
            // confNetworks
            // 
            this.confNetworks.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.confNetworks.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.confNetworks.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.confNetworks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.confNetworks.FormattingEnabled = true;
            this.confNetworks.Location = new System.Drawing.Point(6, 6);
            this.confNetworks.Margin = new System.Windows.Forms.Padding(6);
            this.confNetworks.Name = "confNetworks";
            this.confNetworks.Size = new System.Drawing.Size(121, 21);
            this.confNetworks.TabIndex = 1;
            // 
            // awayGlobal
            // 
            this.awayGlobal.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.awayGlobal.AutoSize = true;
            this.awayGlobal.Location = new System.Drawing.Point(136, 9);
            this.awayGlobal.Name = "awayGlobal";
            this.awayGlobal.Size = new System.Drawing.Size(247, 14);
            this.awayGlobal.TabIndex = 2;
            this.awayGlobal.UseVisualStyleBackColor = true;
            this.awayGlobal.CheckedChanged += new System.EventHandler(this.ConfAwayGlobalCheckedChanged);
            // 
            // label141
            // 
            this.label141.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label141.AutoSize = true;
            this.label141.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label141.Location = new System.Drawing.Point(16, 122);
            this.label141.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.label141.Name = "label141";
            this.label141.Size = new System.Drawing.Size(0, 13);
            this.label141.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.useAway, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.autoBack, 0, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(18, 29);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(386, 42);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // useAway
            // 
            this.useAway.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.useAway.AutoSize = true;
            this.useAway.Location = new System.Drawing.Point(3, 3);
            this.useAway.Name = "useAway";
            this.useAway.Size = new System.Drawing.Size(15, 14);
            this.useAway.TabIndex = 0;
            this.useAway.UseVisualStyleBackColor = true;
            // 
            // autoBack
            // 
            this.autoBack.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.autoBack.AutoSize = true;
            this.autoBack.Location = new System.Drawing.Point(3, 24);
            this.autoBack.Name = "autoBack";
            this.autoBack.Size = new System.Drawing.Size(15, 14);
            this.autoBack.TabIndex = 1;
            this.autoBack.UseVisualStyleBackColor = true;
            // 
            // autoAway
            // 
            this.autoAway.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.autoAway.AutoSize = true;
            this.autoAway.Location = new System.Drawing.Point(3, 10);
            this.autoAway.Name = "autoAway";
            this.autoAway.Size = new System.Drawing.Size(15, 14);
            this.autoAway.TabIndex = 2;
            this.autoAway.UseVisualStyleBackColor = true;
            // 
            // autoAwayMin
            // 
            this.autoAwayMin.Location = new System.Drawing.Point(27, 6);
            this.autoAwayMin.Margin = new System.Windows.Forms.Padding(6);
            this.autoAwayMin.Name = "autoAwayMin";
            this.autoAwayMin.Size = new System.Drawing.Size(84, 20);
            this.autoAwayMin.TabIndex = 3;
            this.autoAwayMin.Minimum = 1;
            this.autoAwayMin.Maximum = int.MaxValue;
            // 
            // label140
            // 
            this.label140.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label140.AutoSize = true;
            this.label140.Location = new System.Drawing.Point(120, 10);
            this.label140.Name = "label140";
            this.label140.Size = new System.Drawing.Size(0, 13);
            this.label140.TabIndex = 4;
            // 
            // linkLabel10
            // 
            this.linkLabel10.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.linkLabel10.AutoSize = true;
            this.linkLabel10.Location = new System.Drawing.Point(365, 2);
            this.linkLabel10.Name = "linkLabel10";
            this.linkLabel10.Size = new System.Drawing.Size(0, 13);
            this.linkLabel10.TabIndex = 1;
            // 
            // linkLabel9
            // 
            this.linkLabel9.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.linkLabel9.AutoSize = true;
            this.linkLabel9.Location = new System.Drawing.Point(363, 0);
            this.linkLabel9.Name = "linkLabel9";
            this.linkLabel9.Size = new System.Drawing.Size(0, 13);
            this.linkLabel9.TabIndex = 1;
            // 
            // backNotifyChannel
            // 
            this.backNotifyChannel.AutoSize = true;
            this.backNotifyChannel.Location = new System.Drawing.Point(23, 26);
            this.backNotifyChannel.Margin = new System.Windows.Forms.Padding(6);
            this.backNotifyChannel.Name = "backNotifyChannel";
            this.backNotifyChannel.Size = new System.Drawing.Size(15, 14);
            this.backNotifyChannel.TabIndex = 0;
            this.backNotifyChannel.UseVisualStyleBackColor = true;
            // 
            // backMessage
            // 
            this.backMessage.Location = new System.Drawing.Point(10, 291);
            this.backMessage.Margin = new System.Windows.Forms.Padding(6);
            this.backMessage.Name = "backMessage";
            this.backMessage.Size = new System.Drawing.Size(366, 20);
            this.backMessage.TabIndex = 6;
            // 
            // label149
            // 
            this.label149.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label149.AutoSize = true;
            this.label149.Location = new System.Drawing.Point(0, 3);
            this.label149.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.label149.Name = "label149";
            this.label149.Size = new System.Drawing.Size(1, 13);
            this.label149.TabIndex = 0;
            // 
            // button32
            // 
            this.button32.Location = new System.Drawing.Point(300, 112);
            this.button32.Margin = new System.Windows.Forms.Padding(6);
            this.button32.Name = "button32";
            this.button32.Size = new System.Drawing.Size(75, 23);
            this.button32.TabIndex = 4;
            this.button32.Tag = this.confBackcmds;
            this.button32.UseVisualStyleBackColor = true;
            // 
            // confBackcmds
            // 
            this.confBackcmds.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.confBackcmds.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.confBackcmds.FormattingEnabled = true;
            this.confBackcmds.Location = new System.Drawing.Point(59, 79);
            this.confBackcmds.Margin = new System.Windows.Forms.Padding(6);
            this.confBackcmds.Name = "confBackcmds";
            this.confBackcmds.Size = new System.Drawing.Size(229, 178);
            this.confBackcmds.TabIndex = 2;
            // 
            // button31
            // 
            this.button31.AutoSize = true;
            this.button31.Location = new System.Drawing.Point(300, 77);
            this.button31.Margin = new System.Windows.Forms.Padding(6);
            this.button31.Name = "button31";
            this.button31.Size = new System.Drawing.Size(75, 23);
            this.button31.TabIndex = 3;
            this.button31.Tag = this.confBackcmds;
            this.button31.UseVisualStyleBackColor = true;
            // 
            // label148
            // 
            this.label148.AutoSize = true;
            this.label148.Location = new System.Drawing.Point(19, 28);
            this.label148.Name = "label148";
            this.label148.Size = new System.Drawing.Size(0, 13);
            this.label148.TabIndex = 0;
            // 
            // label147
            // 
            this.label147.AutoSize = true;
            this.label147.Location = new System.Drawing.Point(20, 53);
            this.label147.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label147.Name = "label147";
            this.label147.Size = new System.Drawing.Size(0, 13);
            this.label147.TabIndex = 1;
            // 
            // button30
            // 
            this.button30.Location = new System.Drawing.Point(300, 421);
            this.button30.Margin = new System.Windows.Forms.Padding(6);
            this.button30.Name = "button30";
            this.button30.Size = new System.Drawing.Size(75, 23);
            this.button30.TabIndex = 11;
            this.button30.Tag = this.confAwayignore;
            this.button30.UseVisualStyleBackColor = true;
            // 
            // confAwayignore
            // 
            this.confAwayignore.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.confAwayignore.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.confAwayignore.FormattingEnabled = true;
            this.confAwayignore.Location = new System.Drawing.Point(62, 386);
            this.confAwayignore.Margin = new System.Windows.Forms.Padding(6);
            this.confAwayignore.Name = "confAwayignore";
            this.confAwayignore.Size = new System.Drawing.Size(226, 178);
            this.confAwayignore.TabIndex = 9;
            // 
            // button29
            // 
            this.button29.AutoSize = true;
            this.button29.Location = new System.Drawing.Point(300, 386);
            this.button29.Margin = new System.Windows.Forms.Padding(6);
            this.button29.Name = "button29";
            this.button29.Size = new System.Drawing.Size(75, 23);
            this.button29.TabIndex = 10;
            this.button29.Tag = this.confAwayignore;
            this.button29.UseVisualStyleBackColor = true;
            // 
            // label146
            // 
            this.label146.AutoSize = true;
            this.label146.Location = new System.Drawing.Point(20, 361);
            this.label146.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label146.Name = "label146";
            this.label146.Size = new System.Drawing.Size(0, 13);
            this.label146.TabIndex = 8;
            // 
            // button28
            // 
            this.button28.Location = new System.Drawing.Point(300, 212);
            this.button28.Margin = new System.Windows.Forms.Padding(6);
            this.button28.Name = "button28";
            this.button28.Size = new System.Drawing.Size(75, 23);
            this.button28.TabIndex = 7;
            this.button28.Tag = this.confAwaycmds;
            this.button28.UseVisualStyleBackColor = true;
            // 
            // confAwaycmds
            // 
            this.confAwaycmds.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.confAwaycmds.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.confAwaycmds.FormattingEnabled = true;
            this.confAwaycmds.Location = new System.Drawing.Point(63, 177);
            this.confAwaycmds.Margin = new System.Windows.Forms.Padding(6);
            this.confAwaycmds.Name = "confAwaycmds";
            this.confAwaycmds.Size = new System.Drawing.Size(225, 178);
            this.confAwaycmds.TabIndex = 5;
            // 
            // button27
            // 
            this.button27.AutoSize = true;
            this.button27.Location = new System.Drawing.Point(300, 177);
            this.button27.Margin = new System.Windows.Forms.Padding(6);
            this.button27.Name = "button27";
            this.button27.Size = new System.Drawing.Size(75, 23);
            this.button27.TabIndex = 6;
            this.button27.Tag = this.confAwaycmds;
            this.button27.UseVisualStyleBackColor = true;
            // 
            // label145
            // 
            this.label145.AutoSize = true;
            this.label145.Location = new System.Drawing.Point(20, 153);
            this.label145.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label145.Name = "label145";
            this.label145.Size = new System.Drawing.Size(0, 13);
            this.label145.TabIndex = 4;
            // 
            // awayMessage
            // 
            this.awayMessage.Location = new System.Drawing.Point(24, 119);
            this.awayMessage.Margin = new System.Windows.Forms.Padding(6);
            this.awayMessage.Name = "awayMessage";
            this.awayMessage.Size = new System.Drawing.Size(366, 20);
            this.awayMessage.TabIndex = 3;
            // 
            // label143
            // 
            this.label143.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label143.AutoSize = true;
            this.label143.Location = new System.Drawing.Point(0, 2);
            this.label143.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.label143.Name = "label143";
            this.label143.Size = new System.Drawing.Size(1, 13);
            this.label143.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tableLayoutPanel7);
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Controls.Add(this.label141);
            this.groupBox1.Controls.Add(this.tableLayoutPanel3);
            this.groupBox1.Controls.Add(this.tableLayoutPanel2);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(410, 232);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // tableLayoutPanel7
            // 
            this.tableLayoutPanel7.ColumnCount = 3;
            this.tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel7.Controls.Add(this.autoAwayMin, 1, 0);
            this.tableLayoutPanel7.Controls.Add(this.autoAway, 0, 0);
            this.tableLayoutPanel7.Controls.Add(this.label140, 2, 0);
            this.tableLayoutPanel7.Location = new System.Drawing.Point(18, 79);
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            this.tableLayoutPanel7.RowCount = 1;
            this.tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel7.Size = new System.Drawing.Size(386, 34);
            this.tableLayoutPanel7.TabIndex = 12;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tableLayoutPanel6);
            this.groupBox2.Controls.Add(this.tableLayoutPanel4);
            this.groupBox2.Controls.Add(this.awayMessage);
            this.groupBox2.Controls.Add(this.label145);
            this.groupBox2.Controls.Add(this.confAwaycmds);
            this.groupBox2.Controls.Add(this.button27);
            this.groupBox2.Controls.Add(this.button28);
            this.groupBox2.Controls.Add(this.confAwayignore);
            this.groupBox2.Controls.Add(this.label146);
            this.groupBox2.Controls.Add(this.label148);
            this.groupBox2.Controls.Add(this.button29);
            this.groupBox2.Controls.Add(this.button30);
            this.groupBox2.Location = new System.Drawing.Point(3, 241);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(410, 570);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            // 
            // tableLayoutPanel6
            // 
            this.tableLayoutPanel6.ColumnCount = 2;
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel6.Controls.Add(this.linkLabel10, 1, 0);
            this.tableLayoutPanel6.Controls.Add(this.label143, 0, 0);
            this.tableLayoutPanel6.Location = new System.Drawing.Point(22, 93);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            this.tableLayoutPanel6.RowCount = 1;
            this.tableLayoutPanel6.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel6.Size = new System.Drawing.Size(368, 17);
            this.tableLayoutPanel6.TabIndex = 2;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.tableLayoutPanel5);
            this.groupBox3.Controls.Add(this.confBackcmds);
            this.groupBox3.Controls.Add(this.backNotifyChannel);
            this.groupBox3.Controls.Add(this.label147);
            this.groupBox3.Controls.Add(this.backMessage);
            this.groupBox3.Controls.Add(this.button31);
            this.groupBox3.Controls.Add(this.button32);
            this.groupBox3.Location = new System.Drawing.Point(3, 823);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(410, 325);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.ColumnCount = 2;
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.Controls.Add(this.linkLabel9, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.label149, 0, 0);
            this.tableLayoutPanel5.Location = new System.Drawing.Point(10, 265);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 1;
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel5.Size = new System.Drawing.Size(366, 19);
            this.tableLayoutPanel5.TabIndex = 5;
            // 
            // Away
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Away";
            this.Size = new System.Drawing.Size(413, 1184);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.autoAwayMin)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tableLayoutPanel7.ResumeLayout(false);
            this.tableLayoutPanel7.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label149;
        private System.Windows.Forms.Label label148;
        private System.Windows.Forms.Label label147;
        private System.Windows.Forms.Label label146;
        private System.Windows.Forms.Label label145;
        private System.Windows.Forms.Label label143;
        private System.Windows.Forms.Label label141;
        private CustomCheckBox autoBack;
        private System.Windows.Forms.LinkLabel linkLabel10;
        private System.Windows.Forms.LinkLabel linkLabel9;
        private CustomCheckBox awayChangeNick;
        private CustomCheckBox backNotifyChannel;
        private TextBoxFix backMessage;
        private CustomButton button32;
        private CustomEditListBox confBackcmds;
        private CustomButton button31;
        private CustomButton button30;
        private CustomEditListBox confAwayignore;
        private CustomButton button29;
        private CustomButton button28;
        private CustomEditListBox confAwaycmds;
        private CustomButton button27;
        private TextBoxFix awayMessage;
        private CustomCheckBox awayNotifyHighlight;
        private CustomCheckBox awayNotifyQuery;
        private CustomCheckBox awayNotifyChannel;
        private CustomComboBox confNetworks;
        private CustomNumeric autoAwayMin;
        private CustomCheckBox autoAway;
        private CustomCheckBox useAway;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private CustomCheckBox awayGlobal;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private TextBoxFix awayNick;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private CustomGroupBox groupBox1;
        private CustomGroupBox groupBox2;
        private CustomGroupBox groupBox3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel6;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.Label label140;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
    }
} /* namespace ZensaLix.GUI.OptionPanels */
