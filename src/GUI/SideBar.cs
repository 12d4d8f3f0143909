/*
 * A settings panel for the sidebar: it builds a group box of font, style and checkbox controls,
 * fills their captions from Language, and sets default values. Other code reads and writes the
 * settings through the public properties, which hand back the controls themselves rather than
 * copies of their values. The Browse button is handled by Tools.ChooseFont, and its Tag refers to
 * the font text box. Ticking or clearing the user-list checkbox turns the "follow selected
 * channel" checkbox on or off.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    public class SideBar : UserControl
    {
        private IContainer components;
        private GroupBox groupbox18;
        private CheckBox confSideshowicons;
        private CheckBox confSideusersfollow;
        private CheckBox confSideshowusers;
        private CheckBox confSidebarvis;
        private CheckBox confSidebarpre;
        private CheckBox confSidebarstrip;
        /// <summary>
        /// Each style combo box stores an index into the same four items, in this order: 0 Normal,
        /// 1 Bold, 2 Italic, 3 Underline.
        /// </summary>
        private ComboBox confSidebarfontwn;
        private Label label162;
        private ComboBox confSidebarfontwpr;
        private Label label161;
        private ComboBox confSidebarfontwv;
        private ComboBox confSidebarfontwho;
        private ComboBox confSidebarfontwco;
        private ComboBox confSidebarfontwy;
        private ComboBox confSidebarfontwt;
        private ComboBox confSidebarfontwp;
        private ComboBox confSidebarfontwc;
        private Label label160;
        private Label label159;
        private Label label158;
        private Label label157;
        private Label label112;
        private Label label111;
        private Label label110;
        private Label label109;
        private ComboBox confSidebarfontws;
        private Label label108;
        private Button button36;
        /// <summary>
        /// Holds the font as free text, such as the default "Microsoft Sans Serif 8"; nothing here
        /// parses it.
        /// </summary>
        private TextBox confSidebarfont;
        private Label label69;

        public SideBar()
        {
            // Must run first, because it creates every control; until then each field is null and
            // the assignments below would throw NullReferenceException.
            InitializeComponent();
            groupbox18.Text = Language.Fonts;
            label69.Text = Language.Font + ":";
            button36.Text = Language.Browse;
            label109.Text = Language.Server + ":";
            label160.Text = Language.Channel + ":";
            label159.Text = Language.Private + ":";
            label158.Text = Language.Tool + ":";
            label161.Text = Language.Prefix + ":";
            label157.Text = Language.Your + ":";
            label110.Text = Language.ChanOps + ":";
            label111.Text = Language.HalfOps + ":";
            label112.Text = Language.Voice + ":";
            label162.Text = Language.Normal + ":";
            // InitializeComponent set button36.Tag to confSidebarfont, so the shared handler can
            // reach the target text box through the sender.
            button36.Click += Tools.ChooseFont;
            // The handler is attached before the defaults below, so setting
            // confSideshowusers.Checked to true at the end raises the event once and syncs the
            // follow checkbox.
            confSideshowusers.CheckedChanged += ConfSideshowusersCheckedChanged;
            confSidebarstrip.Text = Language.StripStatusPrefix;
            confSidebarpre.Text = Language.YourPrefixFollowsStatusColor;
            confSidebarvis.Text = Language.EnableSidebar;
            confSideshowusers.Text = Language.ShowUserlist;
            confSideusersfollow.Text = Language.UserlistFollowsSelectedChannel;
            confSideshowicons.Text = Language.ShowWindowIcons;
            // The items have to be added before SelectedIndex is set further down; setting an
            // index with no items throws ArgumentOutOfRangeException.
            confSidebarfontws.Items.AddRange(new object[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confSidebarfontwc.Items.AddRange(new object[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confSidebarfontwp.Items.AddRange(new object[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confSidebarfontwt.Items.AddRange(new object[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confSidebarfontwpr.Items.AddRange(new object[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confSidebarfontwy.Items.AddRange(new object[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confSidebarfontwco.Items.AddRange(new object[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confSidebarfontwho.Items.AddRange(new object[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confSidebarfontwv.Items.AddRange(new object[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confSidebarfontwn.Items.AddRange(new object[] { Language.Normal, Language.Bold, Language.Italic, Language.Underline });
            confSidebarfont.Text = "Microsoft Sans Serif 8";
            // Index 1 makes the first style box default to Bold, while the other nine default to
            // index 0, Normal.
            confSidebarfontws.SelectedIndex = 1;
            confSidebarfontwc.SelectedIndex = 0;
            confSidebarfontwp.SelectedIndex = 0;
            confSidebarfontwt.SelectedIndex = 0;
            confSidebarfontwpr.SelectedIndex = 0;
            confSidebarfontwy.SelectedIndex = 0;
            confSidebarfontwco.SelectedIndex = 0;
            confSidebarfontwho.SelectedIndex = 0;
            confSidebarfontwv.SelectedIndex = 0;
            confSidebarfontwn.SelectedIndex = 0;
            // confSidebarvis gets no default here, so it stays at CheckBox's initial unchecked
            // state.
            confSidebarstrip.Checked = false;
            confSidebarpre.Checked = true;
            confSideusersfollow.Checked = false;
            confSideshowusers.Checked = true;
            confSideshowicons.Checked = true;
        }

        #region Control Accessors

        /// <summary>
        /// Each setter only swaps the field reference; the control already placed in groupbox18
        /// stays there, and any later code in this class works on the new object.
        /// </summary>
        public TextBox ConfSidebarfont
        {
            get { return confSidebarfont; }
            set { confSidebarfont = value; }
        }

        public ComboBox ConfSidebarfontws
        {
            get { return confSidebarfontws; }
            set { confSidebarfontws = value; }
        }

        public ComboBox ConfSidebarfontwc
        {
            get { return confSidebarfontwc; }
            set { confSidebarfontwc = value; }
        }

        public ComboBox ConfSidebarfontwp
        {
            get { return confSidebarfontwp; }
            set { confSidebarfontwp = value; }
        }

        public ComboBox ConfSidebarfontwt
        {
            get { return confSidebarfontwt; }
            set { confSidebarfontwt = value; }
        }

        public ComboBox ConfSidebarfontwy
        {
            get { return confSidebarfontwy; }
            set { confSidebarfontwy = value; }
        }

        public ComboBox ConfSidebarfontwco
        {
            get { return confSidebarfontwco; }
            set { confSidebarfontwco = value; }
        }

        public ComboBox ConfSidebarfontwho
        {
            get { return confSidebarfontwho; }
            set { confSidebarfontwho = value; }
        }

        public ComboBox ConfSidebarfontwv
        {
            get { return confSidebarfontwv; }
            set { confSidebarfontwv = value; }
        }

        public ComboBox ConfSidebarfontwpr
        {
            get { return confSidebarfontwpr; }
            set { confSidebarfontwpr = value; }
        }

        public ComboBox ConfSidebarfontwn
        {
            get { return confSidebarfontwn; }
            set { confSidebarfontwn = value; }
        }

        public CheckBox ConfSidebarstrip
        {
            get { return confSidebarstrip; }
            set { confSidebarstrip = value; }
        }

        public CheckBox ConfSidebarpre
        {
            get { return confSidebarpre; }
            set { confSidebarpre = value; }
        }

        public CheckBox ConfSidebarvis
        {
            get { return confSidebarvis; }
            set { confSidebarvis = value; }
        }

        public CheckBox ConfSideshowusers
        {
            get { return confSideshowusers; }
            set { confSideshowusers = value; }
        }

        public CheckBox ConfSideshowicons
        {
            get { return confSideshowicons; }
            set { confSideshowicons = value; }
        }

        public CheckBox ConfSideusersfollow
        {
            get { return confSideusersfollow; }
            set { confSideusersfollow = value; }
        }
        
        /// <summary>
        /// The follow checkbox can only be used while the user list is shown. Clearing the user
        /// list greys out the follow checkbox but keeps its Checked value, so code that reads
        /// ConfSideusersfollow still sees the old setting.
        /// </summary>
        public void ConfSideshowusersCheckedChanged(object sender, EventArgs e)
        {
            confSideusersfollow.Enabled = confSideshowusers.Checked;
        }
        #endregion

        /// <summary>
        /// The base class releases the child controls. This override also disposes components when
        /// disposing is true and the container exists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, adds them to groupbox18 and places them. Layout is suspended while
        /// this runs and resumed at the end, so positions are calculated once. The labels start
        /// with zero size and no text; AutoSize resizes them when the constructor gives them their
        /// text. DropDownList style stops typing in the combo boxes, so SelectedIndex can only be
        /// one of the four items or -1.
        /// </summary>
        private void InitializeComponent()
        {
            groupbox18 = new GroupBox();
            confSideshowicons = new CheckBox();
            confSideusersfollow = new CheckBox();
            confSideshowusers = new CheckBox();
            confSidebarvis = new CheckBox();
            confSidebarpre = new CheckBox();
            confSidebarstrip = new CheckBox();
            confSidebarfontwn = new ComboBox();
            label162 = new Label();
            confSidebarfontwpr = new ComboBox();
            label161 = new Label();
            confSidebarfontwv = new ComboBox();
            confSidebarfontwho = new ComboBox();
            confSidebarfontwco = new ComboBox();
            confSidebarfontwy = new ComboBox();
            confSidebarfontwt = new ComboBox();
            confSidebarfontwp = new ComboBox();
            confSidebarfontwc = new ComboBox();
            label160 = new Label();
            label159 = new Label();
            label158 = new Label();
            label157 = new Label();
            label112 = new Label();
            label111 = new Label();
            label110 = new Label();
            label109 = new Label();
            confSidebarfontws = new ComboBox();
            label108 = new Label();
            button36 = new Button();
            confSidebarfont = new TextBox();
            label69 = new Label();
            groupbox18.SuspendLayout();
            SuspendLayout();
            // 
            // groupbox18
            // 
            groupbox18.Controls.Add(confSideshowicons);
            groupbox18.Controls.Add(confSideusersfollow);
            groupbox18.Controls.Add(confSideshowusers);
            groupbox18.Controls.Add(confSidebarvis);
            groupbox18.Controls.Add(confSidebarpre);
            groupbox18.Controls.Add(confSidebarstrip);
            groupbox18.Controls.Add(confSidebarfontwn);
            groupbox18.Controls.Add(label162);
            groupbox18.Controls.Add(confSidebarfontwpr);
            groupbox18.Controls.Add(label161);
            groupbox18.Controls.Add(confSidebarfontwv);
            groupbox18.Controls.Add(confSidebarfontwho);
            groupbox18.Controls.Add(confSidebarfontwco);
            groupbox18.Controls.Add(confSidebarfontwy);
            groupbox18.Controls.Add(confSidebarfontwt);
            groupbox18.Controls.Add(confSidebarfontwp);
            groupbox18.Controls.Add(confSidebarfontwc);
            groupbox18.Controls.Add(label160);
            groupbox18.Controls.Add(label159);
            groupbox18.Controls.Add(label158);
            groupbox18.Controls.Add(label157);
            groupbox18.Controls.Add(label112);
            groupbox18.Controls.Add(label111);
            groupbox18.Controls.Add(label110);
            groupbox18.Controls.Add(label109);
            groupbox18.Controls.Add(confSidebarfontws);
            groupbox18.Controls.Add(label108);
            groupbox18.Controls.Add(button36);
            groupbox18.Controls.Add(confSidebarfont);
            groupbox18.Controls.Add(label69);
            groupbox18.Location = new Point(3, 3);
            groupbox18.Name = "groupbox18";
            groupbox18.Size = new Size(410, 273);
            groupbox18.TabIndex = 2;
            groupbox18.TabStop = false;
            // 
            // confSideshowicons
            // 
            confSideshowicons.AutoSize = true;
            confSideshowicons.Location = new Point(8, 248);
            confSideshowicons.Name = "confSideshowicons";
            confSideshowicons.Size = new Size(15, 14);
            confSideshowicons.TabIndex = 29;
            confSideshowicons.UseVisualStyleBackColor = true;
            // 
            // confSideusersfollow
            // 
            confSideusersfollow.AutoSize = true;
            confSideusersfollow.Location = new Point(188, 230);
            confSideusersfollow.Name = "confSideusersfollow";
            confSideusersfollow.Size = new Size(15, 14);
            confSideusersfollow.TabIndex = 28;
            confSideusersfollow.UseVisualStyleBackColor = true;
            // 
            // confSideshowusers
            // 
            confSideshowusers.AutoSize = true;
            confSideshowusers.Location = new Point(8, 230);
            confSideshowusers.Name = "confSideshowusers";
            confSideshowusers.Size = new Size(15, 14);
            confSideshowusers.TabIndex = 27;
            confSideshowusers.UseVisualStyleBackColor = true;
            // 
            // confSidebarvis
            // 
            confSidebarvis.AutoSize = true;
            confSidebarvis.Location = new Point(188, 213);
            confSidebarvis.Name = "confSidebarvis";
            confSidebarvis.Size = new Size(15, 14);
            confSidebarvis.TabIndex = 26;
            confSidebarvis.UseVisualStyleBackColor = true;
            // 
            // confSidebarpre
            // 
            confSidebarpre.AutoSize = true;
            confSidebarpre.Location = new Point(8, 213);
            confSidebarpre.Name = "confSidebarpre";
            confSidebarpre.Size = new Size(15, 14);
            confSidebarpre.TabIndex = 25;
            confSidebarpre.UseVisualStyleBackColor = true;
            // 
            // confSidebarstrip
            // 
            confSidebarstrip.AutoSize = true;
            confSidebarstrip.Location = new Point(8, 196);
            confSidebarstrip.Name = "confSidebarstrip";
            confSidebarstrip.Size = new Size(15, 14);
            confSidebarstrip.TabIndex = 24;
            confSidebarstrip.UseVisualStyleBackColor = true;
            // 
            // confSidebarfontwn
            // 
            confSidebarfontwn.DropDownStyle = ComboBoxStyle.DropDownList;
            confSidebarfontwn.FormattingEnabled = true;
            confSidebarfontwn.Location = new Point(243, 164);
            confSidebarfontwn.Name = "confSidebarfontwn";
            confSidebarfontwn.Size = new Size(121, 21);
            confSidebarfontwn.TabIndex = 23;
            // 
            // label162
            // 
            label162.AutoSize = true;
            label162.Location = new Point(186, 167);
            label162.Name = "label162";
            label162.Size = new Size(0, 13);
            label162.TabIndex = 22;
            // 
            // confSidebarfontwpr
            // 
            confSidebarfontwpr.DropDownStyle = ComboBoxStyle.DropDownList;
            confSidebarfontwpr.FormattingEnabled = true;
            confSidebarfontwpr.Location = new Point(56, 163);
            confSidebarfontwpr.Name = "confSidebarfontwpr";
            confSidebarfontwpr.Size = new Size(121, 21);
            confSidebarfontwpr.TabIndex = 21;
            // 
            // label161
            // 
            label161.AutoSize = true;
            label161.Location = new Point(6, 167);
            label161.Name = "label161";
            label161.Size = new Size(0, 13);
            label161.TabIndex = 20;
            // 
            // confSidebarfontwv
            // 
            confSidebarfontwv.DropDownStyle = ComboBoxStyle.DropDownList;
            confSidebarfontwv.FormattingEnabled = true;
            confSidebarfontwv.Location = new Point(243, 138);
            confSidebarfontwv.Name = "confSidebarfontwv";
            confSidebarfontwv.Size = new Size(121, 21);
            confSidebarfontwv.TabIndex = 19;
            // 
            // confSidebarfontwho
            // 
            confSidebarfontwho.DropDownStyle = ComboBoxStyle.DropDownList;
            confSidebarfontwho.FormattingEnabled = true;
            confSidebarfontwho.Location = new Point(243, 113);
            confSidebarfontwho.Name = "confSidebarfontwho";
            confSidebarfontwho.Size = new Size(121, 21);
            confSidebarfontwho.TabIndex = 18;
            // 
            // confSidebarfontwco
            // 
            confSidebarfontwco.DropDownStyle = ComboBoxStyle.DropDownList;
            confSidebarfontwco.FormattingEnabled = true;
            confSidebarfontwco.Location = new Point(243, 87);
            confSidebarfontwco.Name = "confSidebarfontwco";
            confSidebarfontwco.Size = new Size(121, 21);
            confSidebarfontwco.TabIndex = 17;
            // 
            // confSidebarfontwy
            // 
            confSidebarfontwy.DropDownStyle = ComboBoxStyle.DropDownList;
            confSidebarfontwy.FormattingEnabled = true;
            confSidebarfontwy.Location = new Point(243, 61);
            confSidebarfontwy.Name = "confSidebarfontwy";
            confSidebarfontwy.Size = new Size(121, 21);
            confSidebarfontwy.TabIndex = 16;
            // 
            // confSidebarfontwt
            // 
            confSidebarfontwt.DropDownStyle = ComboBoxStyle.DropDownList;
            confSidebarfontwt.FormattingEnabled = true;
            confSidebarfontwt.Location = new Point(56, 138);
            confSidebarfontwt.Name = "confSidebarfontwt";
            confSidebarfontwt.Size = new Size(121, 21);
            confSidebarfontwt.TabIndex = 15;
            // 
            // confSidebarfontwp
            // 
            confSidebarfontwp.DropDownStyle = ComboBoxStyle.DropDownList;
            confSidebarfontwp.FormattingEnabled = true;
            confSidebarfontwp.Location = new Point(56, 113);
            confSidebarfontwp.Name = "confSidebarfontwp";
            confSidebarfontwp.Size = new Size(121, 21);
            confSidebarfontwp.TabIndex = 14;
            // 
            // confSidebarfontwc
            // 
            confSidebarfontwc.DropDownStyle = ComboBoxStyle.DropDownList;
            confSidebarfontwc.FormattingEnabled = true;
            confSidebarfontwc.Location = new Point(56, 87);
            confSidebarfontwc.Name = "confSidebarfontwc";
            confSidebarfontwc.Size = new Size(121, 21);
            confSidebarfontwc.TabIndex = 13;
            // 
            // label160
            // 
            label160.AutoSize = true;
            label160.Location = new Point(5, 90);
            label160.Name = "label160";
            label160.Size = new Size(0, 13);
            label160.TabIndex = 12;
            // 
            // label159
            // 
            label159.AutoSize = true;
            label159.Location = new Point(5, 117);
            label159.Name = "label159";
            label159.Size = new Size(0, 13);
            label159.TabIndex = 11;
            // 
            // label158
            // 
            label158.AutoSize = true;
            label158.Location = new Point(5, 141);
            label158.Name = "label158";
            label158.Size = new Size(0, 13);
            label158.TabIndex = 10;
            // 
            // label157
            // 
            label157.AutoSize = true;
            label157.Location = new Point(185, 65);
            label157.Name = "label157";
            label157.Size = new Size(0, 13);
            label157.TabIndex = 9;
            // 
            // label112
            // 
            label112.AutoSize = true;
            label112.Location = new Point(186, 143);
            label112.Name = "label112";
            label112.Size = new Size(0, 13);
            label112.TabIndex = 8;
            // 
            // label111
            // 
            label111.AutoSize = true;
            label111.Location = new Point(185, 118);
            label111.Name = "label111";
            label111.Size = new Size(0, 13);
            label111.TabIndex = 7;
            // 
            // label110
            // 
            label110.AutoSize = true;
            label110.Location = new Point(184, 92);
            label110.Name = "label110";
            label110.Size = new Size(0, 13);
            label110.TabIndex = 6;
            // 
            // label109
            // 
            label109.AutoSize = true;
            label109.Location = new Point(5, 65);
            label109.Name = "label109";
            label109.Size = new Size(0, 13);
            label109.TabIndex = 5;
            // 
            // confSidebarfontws
            // 
            confSidebarfontws.DropDownStyle = ComboBoxStyle.DropDownList;
            confSidebarfontws.FormattingEnabled = true;
            confSidebarfontws.Location = new Point(56, 62);
            confSidebarfontws.Name = "confSidebarfontws";
            confSidebarfontws.Size = new Size(121, 21);
            confSidebarfontws.TabIndex = 4;
            // 
            // label108
            // 
            label108.AutoSize = true;
            label108.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            label108.Location = new Point(4, 44);
            label108.Name = "label108";
            label108.Size = new Size(0, 13);
            label108.TabIndex = 3;
            // 
            // button36
            // 
            button36.Location = new Point(328, 15);
            button36.Name = "button36";
            button36.Size = new Size(75, 23);
            button36.TabIndex = 2;
            button36.Tag = confSidebarfont;
            button36.UseVisualStyleBackColor = true;
            // 
            // confSidebarfont
            // 
            confSidebarfont.Location = new Point(36, 16);
            confSidebarfont.Name = "confSidebarfont";
            confSidebarfont.Size = new Size(287, 20);
            confSidebarfont.TabIndex = 1;
            // 
            // label69
            // 
            label69.AutoSize = true;
            label69.Location = new Point(4, 19);
            label69.Name = "label69";
            label69.Size = new Size(0, 13);
            label69.TabIndex = 0;
            // 
            // SideBar
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupbox18);
            Margin = new Padding(0);
            Name = "SideBar";
            Size = new Size(413, 508);
            groupbox18.ResumeLayout(false);
            groupbox18.PerformLayout();
            ResumeLayout(false);
        }
    }
}
