using System.ComponentModel;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    public partial class Identd
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;
        private GroupBox groupBox24;
        private TextBox confIdentport;
        private Label label49;
        private TextBox confIdentsys;
        private Label label48;
        private TextBox confIdentnick;
        private Label label47;
        private CheckBox confUseident;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            groupBox24 = new GroupBox();
            confIdentport = new TextBox();
            label49 = new Label();
            confIdentsys = new TextBox();
            label48 = new Label();
            confIdentnick = new TextBox();
            label47 = new Label();
            confUseident = new CheckBox();
            groupBox24.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox24
            // 
            groupBox24.Controls.Add(confIdentport);
            groupBox24.Controls.Add(label49);
            groupBox24.Controls.Add(confIdentsys);
            groupBox24.Controls.Add(label48);
            groupBox24.Controls.Add(confIdentnick);
            groupBox24.Controls.Add(label47);
            groupBox24.Controls.Add(confUseident);
            groupBox24.Location = new System.Drawing.Point(3, 3);
            groupBox24.Name = "groupBox24";
            groupBox24.Size = new System.Drawing.Size(434, 132);
            groupBox24.TabIndex = 1;
            groupBox24.TabStop = false;
            // 
            // confIdentport
            // 
            confIdentport.Location = new System.Drawing.Point(65, 103);
            confIdentport.Name = "confIdentport";
            confIdentport.Size = new System.Drawing.Size(113, 20);
            confIdentport.TabIndex = 6;
            // 
            // label49
            // 
            label49.AutoSize = true;
            label49.Location = new System.Drawing.Point(3, 106);
            label49.Name = "label49";
            label49.Size = new System.Drawing.Size(0, 13);
            label49.TabIndex = 5;
            // 
            // confIdentsys
            // 
            confIdentsys.Location = new System.Drawing.Point(65, 77);
            confIdentsys.Name = "confIdentsys";
            confIdentsys.Size = new System.Drawing.Size(113, 20);
            confIdentsys.TabIndex = 4;
            // 
            // label48
            // 
            label48.AutoSize = true;
            label48.Location = new System.Drawing.Point(4, 80);
            label48.Name = "label48";
            label48.Size = new System.Drawing.Size(0, 13);
            label48.TabIndex = 3;
            // 
            // confIdentnick
            // 
            confIdentnick.Location = new System.Drawing.Point(65, 51);
            confIdentnick.Name = "confIdentnick";
            confIdentnick.Size = new System.Drawing.Size(113, 20);
            confIdentnick.TabIndex = 2;
            // 
            // label47
            // 
            label47.AutoSize = true;
            label47.Location = new System.Drawing.Point(3, 54);
            label47.Name = "label47";
            label47.Size = new System.Drawing.Size(0, 13);
            label47.TabIndex = 1;
            // 
            // confUseident
            // 
            confUseident.AutoSize = true;
            confUseident.Location = new System.Drawing.Point(7, 18);
            confUseident.Name = "confUseident";
            confUseident.Size = new System.Drawing.Size(15, 14);
            confUseident.TabIndex = 0;
            confUseident.UseVisualStyleBackColor = true;
            // 
            // Identd
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupBox24);
            Margin = new Padding(0);
            Name = "Identd";
            Size = new System.Drawing.Size(413, 508);
            groupBox24.ResumeLayout(false);
            groupBox24.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
