using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    partial class ThemeManager
    {
        System.ComponentModel.IContainer components;
        SplitContainer splitContainer1;
        ListBox listBox1;
        Panel panel1;
        Panel panel2;
        Label label2;
        Label label1;
        TopPanel topPanel1;
        Button button3;
        Button button2;
        Button button1;
        Button button4;
        LinkLabel linkLabel1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            splitContainer1 = new SplitContainer();
            listBox1 = new ListBox();
            panel2 = new Panel();
            label2 = new Label();
            label1 = new Label();
            panel1 = new Panel();
            linkLabel1 = new LinkLabel();
            button4 = new Button();
            button3 = new Button();
            button2 = new Button();
            button1 = new Button();
            topPanel1 = new TopPanel();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            panel2.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Location = new Point(0, 30);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Panel1.Controls.Add(listBox1);
            splitContainer1.Panel2.Controls.Add(panel2);
            splitContainer1.Size = new Size(857, 514);
            splitContainer1.SplitterDistance = 194;
            splitContainer1.TabIndex = 0;
            // 
            // listBox1
            // 
            listBox1.Dock = DockStyle.Fill;
            listBox1.FormattingEnabled = true;
            listBox1.Items.AddRange(new object[] { Language.Default, Language.Current });
            listBox1.Location = new Point(0, 0);
            listBox1.Name = "listBox1";
            listBox1.Size = new Size(194, 511);
            listBox1.TabIndex = 0;
            listBox1.SelectedIndexChanged += ListBox1SelectedIndexChanged;
            // 
            // panel2
            // 
            panel2.Controls.Add(label2);
            panel2.Controls.Add(label1);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(0, 0);
            panel2.Name = "panel2";
            panel2.Size = new Size(659, 514);
            panel2.TabIndex = 0;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(16, 50);
            label2.Name = "label2";
            label2.Size = new Size(301, 13);
            label2.TabIndex = 1;
            label2.Text = Language.HereYouCanImportExportColorThemesForAdiIRC;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label1.Location = new Point(16, 18);
            label1.Name = "label1";
            label1.Size = new Size(94, 13);
            label1.TabIndex = 0;
            label1.Text = "AdiIRC " + Language.Themes;
            // 
            // panel1
            // 
            panel1.Controls.Add(linkLabel1);
            panel1.Controls.Add(button4);
            panel1.Controls.Add(button3);
            panel1.Controls.Add(button2);
            panel1.Controls.Add(button1);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new Point(0, 544);
            panel1.Name = "panel1";
            panel1.Size = new Size(857, 33);
            panel1.TabIndex = 0;
            // 
            // linkLabel1
            // 
            linkLabel1.AutoSize = true;
            linkLabel1.Location = new Point(763, 11);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new Size(87, 13);
            linkLabel1.TabIndex = 6;
            linkLabel1.TabStop = true;
            linkLabel1.Text = Language.GetMoreThemes;
            linkLabel1.LinkClicked += LinkLabel1LinkClicked;
            // 
            // button4
            // 
            button4.Location = new Point(255, 5);
            button4.Name = "button4";
            button4.Size = new Size(75, 23);
            button4.TabIndex = 5;
            button4.Text = Language.Close;
            button4.UseVisualStyleBackColor = true;
            button4.Click += Button4Click;
            // 
            // button3
            // 
            button3.Location = new Point(174, 5);
            button3.Name = "button3";
            button3.Size = new Size(75, 23);
            button3.TabIndex = 4;
            button3.Text = Language.InstallNew;
            button3.UseVisualStyleBackColor = true;
            button3.Click += Button3Click;
            // 
            // button2
            // 
            button2.Location = new Point(93, 5);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 3;
            button2.Text = Language.SaveAsFile;
            button2.UseVisualStyleBackColor = true;
            button2.Click += Button2Click;
            // 
            // button1
            // 
            button1.Location = new Point(12, 5);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 2;
            button1.Text = Language.UseTheme;
            button1.UseVisualStyleBackColor = true;
            button1.Click += Button1Click;
            // 
            // topPanel1
            // 
            topPanel1.Dock = DockStyle.Top;
            topPanel1.Location = new Point(0, 0);
            topPanel1.Name = "topPanel1";
            topPanel1.Size = new Size(857, 30);
            topPanel1.TabIndex = 2;
            topPanel1.Tag = Language.Themes;
            // 
            // ThemeManager
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(857, 577);
            Controls.Add(splitContainer1);
            Controls.Add(topPanel1);
            Controls.Add(panel1);
            Name = "ThemeManager";
            StartPosition = FormStartPosition.CenterScreen;
            Text = string.Format("AdiIRC - {0}", Language.Themes);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
