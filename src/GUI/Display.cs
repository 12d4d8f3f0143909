/*
 * Builds a panel for background-image settings: two image path boxes with browse buttons, two
 * image-layout drop-downs and a transparency check box, all inside one group box. Layout runs
 * first, then the constructor adds localized text, layout choices, click handlers and defaults,
 * and the properties expose the inner controls.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI {
  public class Display : UserControl {
    System.ComponentModel.IContainer components;
    GroupBox groupBox44;
    ComboBox confBglayout;
    Label label152, label153, label154, label155;
    TextBox confBackgroundimg;
    Button button33, button34;
    ComboBox confMainbglayout;
    TextBox confCbackgroundimg;
    CheckBox confUsetrans;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Labels are created with zero size and no text; AutoSize plus the text set in the constructor
    /// gives them their width. Each browse button's Tag holds the path box beside it, and each path
    /// box's Tag holds a file-dialog filter pair.
    /// </summary>
    void InitializeComponent() {
      this.groupBox44 = new System.Windows.Forms.GroupBox();
      this.confBglayout = new System.Windows.Forms.ComboBox();
      this.label155 = new System.Windows.Forms.Label();
      this.label154 = new System.Windows.Forms.Label();
      this.confMainbglayout = new System.Windows.Forms.ComboBox();
      this.confUsetrans = new System.Windows.Forms.CheckBox();
      this.button34 = new System.Windows.Forms.Button();
      this.confCbackgroundimg = new System.Windows.Forms.TextBox();
      this.label153 = new System.Windows.Forms.Label();
      this.button33 = new System.Windows.Forms.Button();
      this.confBackgroundimg = new System.Windows.Forms.TextBox();
      this.label152 = new System.Windows.Forms.Label();
      this.groupBox44.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBox44
      // 
      this.groupBox44.Controls.Add(this.confBglayout);
      this.groupBox44.Controls.Add(this.label155);
      this.groupBox44.Controls.Add(this.label154);
      this.groupBox44.Controls.Add(this.confMainbglayout);
      this.groupBox44.Controls.Add(this.confUsetrans);
      this.groupBox44.Controls.Add(this.button34);
      this.groupBox44.Controls.Add(this.confCbackgroundimg);
      this.groupBox44.Controls.Add(this.label153);
      this.groupBox44.Controls.Add(this.button33);
      this.groupBox44.Controls.Add(this.confBackgroundimg);
      this.groupBox44.Controls.Add(this.label152);
      this.groupBox44.Location = new System.Drawing.Point(0, 3);
      this.groupBox44.Name = "groupBox44";
      this.groupBox44.Size = new System.Drawing.Size(413, 156);
      this.groupBox44.TabIndex = 2;
      this.groupBox44.TabStop = false;
      // 
      // confBglayout
      // 
      this.confBglayout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.confBglayout.FormattingEnabled = true;
      this.confBglayout.Location = new System.Drawing.Point(205, 74);
      this.confBglayout.Name = "confBglayout";
      this.confBglayout.Size = new System.Drawing.Size(121, 21);
      this.confBglayout.TabIndex = 10;
      // 
      // label155
      // 
      this.label155.AutoSize = true;
      this.label155.Location = new System.Drawing.Point(132, 78);
      this.label155.Name = "label155";
      this.label155.Size = new System.Drawing.Size(0, 13);
      this.label155.TabIndex = 9;
      // 
      // label154
      // 
      this.label154.AutoSize = true;
      this.label154.Location = new System.Drawing.Point(133, 22);
      this.label154.Name = "label154";
      this.label154.Size = new System.Drawing.Size(0, 13);
      this.label154.TabIndex = 8;
      // 
      // confMainbglayout
      // 
      this.confMainbglayout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.confMainbglayout.FormattingEnabled = true;
      this.confMainbglayout.Location = new System.Drawing.Point(205, 19);
      this.confMainbglayout.Name = "confMainbglayout";
      this.confMainbglayout.Size = new System.Drawing.Size(121, 21);
      this.confMainbglayout.TabIndex = 7;
      // 
      // confUsetrans
      // 
      this.confUsetrans.AutoSize = true;
      this.confUsetrans.Location = new System.Drawing.Point(6, 128);
      this.confUsetrans.Name = "confUsetrans";
      this.confUsetrans.Size = new System.Drawing.Size(15, 14);
      this.confUsetrans.TabIndex = 6;
      this.confUsetrans.UseVisualStyleBackColor = true;
      // 
      // button34
      // 
      this.button34.Location = new System.Drawing.Point(332, 99);
      this.button34.Name = "button34";
      this.button34.Size = new System.Drawing.Size(75, 23);
      this.button34.TabIndex = 5;
      this.button34.Tag = this.confCbackgroundimg;
      this.button34.UseVisualStyleBackColor = true;
      // 
      // confCbackgroundimg
      // 
      this.confCbackgroundimg.Location = new System.Drawing.Point(6, 102);
      this.confCbackgroundimg.Name = "confCbackgroundimg";
      this.confCbackgroundimg.Size = new System.Drawing.Size(320, 20);
      this.confCbackgroundimg.TabIndex = 4;
      this.confCbackgroundimg.Tag = "*.jpg;*.gif|*.jpg;*.gif";
      // 
      // label153
      // 
      this.label153.AutoSize = true;
      this.label153.Location = new System.Drawing.Point(5, 78);
      this.label153.Name = "label153";
      this.label153.Size = new System.Drawing.Size(0, 13);
      this.label153.TabIndex = 3;
      // 
      // button33
      // 
      this.button33.Location = new System.Drawing.Point(332, 44);
      this.button33.Name = "button33";
      this.button33.Size = new System.Drawing.Size(75, 23);
      this.button33.TabIndex = 2;
      this.button33.Tag = this.confBackgroundimg;
      this.button33.UseVisualStyleBackColor = true;
      // 
      // confBackgroundimg
      // 
      this.confBackgroundimg.Location = new System.Drawing.Point(6, 45);
      this.confBackgroundimg.Name = "confBackgroundimg";
      this.confBackgroundimg.Size = new System.Drawing.Size(320, 20);
      this.confBackgroundimg.TabIndex = 1;
      this.confBackgroundimg.Tag = "*.jpg;*.gif|*.jpg;*.gif";
      // 
      // label152
      // 
      this.label152.AutoSize = true;
      this.label152.Location = new System.Drawing.Point(6, 22);
      this.label152.Name = "label152";
      this.label152.Size = new System.Drawing.Size(0, 13);
      this.label152.TabIndex = 0;
      // 
      // Display
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.groupBox44);
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Name = "Display";
      this.Size = new System.Drawing.Size(413, 508);
      this.groupBox44.ResumeLayout(false);
      this.groupBox44.PerformLayout();
      this.ResumeLayout(false);

    }

    public Display() {
      InitializeComponent();
      groupBox44.Text = Language.Background;
      confUsetrans.Text = Language.UseTransparentWindows;
      button34.Text = Language.Browse;
      label153.Text = Language.ChannelBackground + ":";
      button33.Text = Language.Browse;
      label152.Text = Language.BackgroundImage + ":";
      // Both drop-downs get the same five entries in the same order, so a selected index means the
      // same layout in either; index 0, chosen below, is the first entry.
      confBglayout.Items.AddRange(new object[] { Language.Stretch, Language.None, Language.Center, Language.Tile, Language.Zoom });
      label155.Text = Language.ImageLayout + ":";
      label154.Text = Language.ImageLayout + ":";
      confMainbglayout.Items.AddRange(new object[] { Language.Stretch, Language.None, Language.Center, Language.Tile, Language.Zoom });
      // Both buttons share one handler and differ only in the Tag set during layout.
      button33.Click += Tools.ChooseFile;
      button34.Click += Tools.ChooseFile;
      confBackgroundimg.Text = string.Empty;
      confCbackgroundimg.Text = string.Empty;
      confUsetrans.Checked = false;
      confBglayout.SelectedIndex = 0;
      confMainbglayout.SelectedIndex = 0;
    }
    /// <summary>
    /// Setting these properties only repoints the field; the control already placed in the group
    /// box stays.
    /// </summary>
    public TextBox ConfBackgroundimg {
      get { return confBackgroundimg; }
      set { confBackgroundimg = value; }
    }

    public TextBox ConfCbackgroundimg {
      get { return confCbackgroundimg; }
      set { confCbackgroundimg = value; }
    }

    public ComboBox ConfBglayout {
      get { return confBglayout; }
      set { confBglayout = value; }
    }

    public ComboBox ConfMainbglayout {
      get { return confMainbglayout; }
      set { confMainbglayout = value; }
    }

    public CheckBox ConfUsetrans {
      get { return confUsetrans; }
      set { confUsetrans = value; }
    }
  }
}
