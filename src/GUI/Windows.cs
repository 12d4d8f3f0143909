/*
 * Builds a settings page for window behaviour: layout options, which message kinds show in the
 * active window, and the title templates for channel, server and private windows. The constructor
 * first calls InitializeComponent to create and place the controls. It then sets each caption from
 * Language and applies default values. Last, it fills the confTabcheck dictionary with keys 1 to 9
 * and calls InitTabs to copy those flags into the nine tab checkboxes. Other code reaches the
 * controls through the public properties. After it changes ConfTabcheck, it must call InitTabs
 * again for the boxes to show the new values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace ZensaLix.GUI
{
	public class Windows : UserControl
	{
		/// <summary>
		/// Dispose releases this container only when it is non-null. InitializeComponent here never
		/// assigns it.
		/// </summary>
		private IContainer components;
		private GroupBox groupBox11;
		private CheckBox confSavechannels;
		private CheckBox confMinimizemdi;
		private CheckBox confSavemainwin;
		private CheckBox confIrcmaximized;
		private GroupBox groupBox10;
		private CheckBox confTabCheck9;
		private CheckBox confTabCheck8;
		private CheckBox confTabCheck7;
		private CheckBox confTabCheck6;
		private CheckBox confTabCheck5;
		private CheckBox confTabCheck4;
		private CheckBox confTabCheck3;
		private CheckBox confTabCheck2;
		private CheckBox confTabCheck1;
		private GroupBox groupBox19;
		private Label label8;
		private Label label7;
		private TextBox confPrivtitles;
		private TextBox confServertitles;
		private Label label6;
		private ComboBox confSortwin;
		private CheckBox confAutofocuswin;
		private LinkLabel linkLabel11;
		private CheckBox confToolbar;
		private TextBox confChanneltitles;
		private CheckBox confDockbarvis;
		private Label label150;
		private CheckBox confShowtopic;
		private CheckBox confOpenwinpriv;
		private CheckBox confOpenwinmsg;
		/// <summary>
		/// Key n holds the flag for confTabCheckn, for n from 1 to 9. The field is readonly, so the
		/// dictionary object never changes, but its entries can be changed through ConfTabcheck.
		/// InitTabs needs all nine keys to be present.
		/// </summary>
		private readonly Dictionary<int, bool> confTabcheck = new Dictionary<int, bool>();
		/// <summary>
		/// Each setter on these properties only replaces the field. The control that
		/// InitializeComponent placed on the page stays where it is. Later code in this class, such
		/// as InitTabs, works on whatever the field holds at that point.
		/// </summary>
		public TextBox ConfChanneltitles
		{
			get
			{
				return this.confChanneltitles;
			}
			set
			{
				this.confChanneltitles = value;
			}
		}
		public ComboBox ConfSortwin
		{
			get
			{
				return this.confSortwin;
			}
			set
			{
				this.confSortwin = value;
			}
		}
		public TextBox ConfServertitles
		{
			get
			{
				return this.confServertitles;
			}
			set
			{
				this.confServertitles = value;
			}
		}
		public TextBox ConfPrivtitles
		{
			get
			{
				return this.confPrivtitles;
			}
			set
			{
				this.confPrivtitles = value;
			}
		}
		public CheckBox ConfOpenwinmsg
		{
			get
			{
				return this.confOpenwinmsg;
			}
			set
			{
				this.confOpenwinmsg = value;
			}
		}
		public CheckBox ConfOpenwinpriv
		{
			get
			{
				return this.confOpenwinpriv;
			}
			set
			{
				this.confOpenwinpriv = value;
			}
		}
		public CheckBox ConfShowtopic
		{
			get
			{
				return this.confShowtopic;
			}
			set
			{
				this.confShowtopic = value;
			}
		}
		public CheckBox ConfDockbarvis
		{
			get
			{
				return this.confDockbarvis;
			}
			set
			{
				this.confDockbarvis = value;
			}
		}
		public CheckBox ConfAutofocuswin
		{
			get
			{
				return this.confAutofocuswin;
			}
			set
			{
				this.confAutofocuswin = value;
			}
		}
		public CheckBox ConfToolbar
		{
			get
			{
				return this.confToolbar;
			}
			set
			{
				this.confToolbar = value;
			}
		}
		/// <summary>
		/// ConfTabCheck1 through ConfTabCheck9 expose the boxes that InitTabs fills from
		/// ConfTabcheck keys 1 through 9, in the same order.
		/// </summary>
		public CheckBox ConfTabCheck1
		{
			get
			{
				return this.confTabCheck1;
			}
			set
			{
				this.confTabCheck1 = value;
			}
		}
		public CheckBox ConfTabCheck2
		{
			get
			{
				return this.confTabCheck2;
			}
			set
			{
				this.confTabCheck2 = value;
			}
		}
		public CheckBox ConfTabCheck3
		{
			get
			{
				return this.confTabCheck3;
			}
			set
			{
				this.confTabCheck3 = value;
			}
		}
		public CheckBox ConfTabCheck4
		{
			get
			{
				return this.confTabCheck4;
			}
			set
			{
				this.confTabCheck4 = value;
			}
		}
		public CheckBox ConfTabCheck5
		{
			get
			{
				return this.confTabCheck5;
			}
			set
			{
				this.confTabCheck5 = value;
			}
		}
		public CheckBox ConfTabCheck6
		{
			get
			{
				return this.confTabCheck6;
			}
			set
			{
				this.confTabCheck6 = value;
			}
		}
		public CheckBox ConfTabCheck7
		{
			get
			{
				return this.confTabCheck7;
			}
			set
			{
				this.confTabCheck7 = value;
			}
		}
		public CheckBox ConfTabCheck8
		{
			get
			{
				return this.confTabCheck8;
			}
			set
			{
				this.confTabCheck8 = value;
			}
		}
		public CheckBox ConfTabCheck9
		{
			get
			{
				return this.confTabCheck9;
			}
			set
			{
				this.confTabCheck9 = value;
			}
		}
		public CheckBox ConfIrcmaximized
		{
			get
			{
				return this.confIrcmaximized;
			}
			set
			{
				this.confIrcmaximized = value;
			}
		}
		public CheckBox ConfSavemainwin
		{
			get
			{
				return this.confSavemainwin;
			}
			set
			{
				this.confSavemainwin = value;
			}
		}
		public CheckBox ConfMinimizemdi
		{
			get
			{
				return this.confMinimizemdi;
			}
			set
			{
				this.confMinimizemdi = value;
			}
		}
		public CheckBox ConfSavechannels
		{
			get
			{
				return this.confSavechannels;
			}
			set
			{
				this.confSavechannels = value;
			}
		}
		/// <summary>
		/// Only a getter is offered, so callers change the entries in place rather than replacing
		/// the dictionary. The boxes do not follow those changes until InitTabs runs.
		/// </summary>
		public Dictionary<int, bool> ConfTabcheck
		{
			get
			{
				return this.confTabcheck;
			}
		}
		public Windows()
		{
			// This must run first, because every line after it uses controls that
			// InitializeComponent creates.
			this.InitializeComponent();
			this.groupBox11.Text = Language.Layout;
			this.linkLabel11.Text = Language.ShowVariables;
			this.label150.Text = Language.ChannelTitles + ":";
			this.confShowtopic.Text = Language.ShowTopicTextboxInWindows;
			this.confSavechannels.Text = Language.SaveAndRestoreOpenChannelsSizePosition;
			this.confMinimizemdi.Text = Language.MinimizeWindowsWhenPressingXCloseButton;
			this.confSavemainwin.Text = Language.SaveAndRestoreMainwindowSizePosition;
			this.confIrcmaximized.Text = Language.StartIRCWithMaximizedWindows;
			this.groupBox10.Text = Language.ShowInActiveWindow;
			this.confTabCheck9.Text = Language.Wallops;
			this.confTabCheck8.Text = Language.Errors;
			this.confTabCheck7.Text = Language.Names;
			this.confTabCheck6.Text = Language.Away;
			this.confTabCheck5.Text = Language.CTCP;
			this.confTabCheck4.Text = Language.Notice;
			this.confTabCheck3.Text = Language.Private;
			this.confTabCheck2.Text = Language.Whois;
			this.confTabCheck1.Text = Language.Invites;
			this.confDockbarvis.Text = Language.EnableChannelbar;
			this.confToolbar.Text = Language.EnableToolBar;
			this.groupBox19.Text = Language.General;
			this.confOpenwinpriv.Text = Language.OpenNewWinOnPrivate;
			this.confOpenwinmsg.Text = Language.OpenNewWinOnMsg;
			this.label6.Text = Language.SortWindowsBy + ":";
			this.label7.Text = Language.ServerTitles;
			this.label8.Text = Language.PrivTitles;
			this.linkLabel11.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabel11LinkClicked);
			// The order of these items sets the meaning of the index: 0 is Alphabetically and 1 is
			// AsTheyAppear. Setting SelectedIndex to 0 below works only because the items are
			// added first; on an empty list it would throw ArgumentOutOfRangeException.
			this.confSortwin.Items.AddRange(new object[]
			{
				Language.Alphabetically,
				Language.AsTheyAppear
			});
			this.confAutofocuswin.Text = Language.FocusNewlyOpenedWindows;
			this.confOpenwinmsg.Checked = false;
			this.confOpenwinpriv.Checked = true;
			this.confShowtopic.Checked = true;
			this.confMinimizemdi.Checked = false;
			this.confSavechannels.Checked = false;
			this.confSavemainwin.Checked = true;
			this.confSortwin.SelectedIndex = 0;
			this.confAutofocuswin.Checked = true;
			// These default templates use the $ tokens that LinkLabel11LinkClicked lists as the
			// help text for the three title boxes.
			this.confChanneltitles.Text = "$version] - [$channel";
			this.confServertitles.Text = "$version] - $network - $nick";
			this.confPrivtitles.Text = "$version] - $nick!$ident@$host";
			this.confIrcmaximized.Checked = false;
			this.confToolbar.Checked = true;
			this.confDockbarvis.Checked = true;
			// Clear comes first because Dictionary.Add throws ArgumentException on a duplicate
			// key. By default keys 1, 5 and 6 are true and the rest are false. Each paired Checked
			// line sets the same value that InitTabs will write again below.
			this.confTabcheck.Clear();
			this.confTabcheck.Add(1, true);
			this.confTabCheck1.Checked = true;
			this.confTabcheck.Add(2, false);
			this.confTabCheck2.Checked = false;
			this.confTabcheck.Add(3, false);
			this.confTabCheck3.Checked = false;
			this.confTabcheck.Add(4, false);
			this.confTabCheck4.Checked = false;
			this.confTabcheck.Add(5, true);
			this.confTabCheck5.Checked = true;
			this.confTabcheck.Add(6, true);
			this.confTabCheck6.Checked = true;
			this.confTabcheck.Add(7, false);
			this.confTabCheck7.Checked = false;
			this.confTabcheck.Add(8, false);
			this.confTabCheck8.Checked = false;
			this.confTabcheck.Add(9, false);
			this.confTabCheck9.Checked = false;
			this.InitTabs();
		}
		/// <summary>
		/// Copies the dictionary into the checkboxes in one direction only; it never reads the
		/// boxes back. If any key from 1 to 9 is missing, the indexer throws KeyNotFoundException.
		/// For example, after ConfTabcheck.Remove(4), this method would throw at confTabcheck[4].
		/// </summary>
		public void InitTabs()
		{
			this.confTabCheck1.Checked = this.confTabcheck[1];
			this.confTabCheck2.Checked = this.confTabcheck[2];
			this.confTabCheck3.Checked = this.confTabcheck[3];
			this.confTabCheck4.Checked = this.confTabcheck[4];
			this.confTabCheck5.Checked = this.confTabcheck[5];
			this.confTabCheck6.Checked = this.confTabcheck[6];
			this.confTabCheck7.Checked = this.confTabcheck[7];
			this.confTabCheck8.Checked = this.confTabcheck[8];
			this.confTabCheck9.Checked = this.confTabcheck[9];
		}
		/// <summary>
		/// Builds the help text shown when the link label is clicked. A header line and a blank
		/// line come first. Then come three sections, [Global], [Channels] and [Privs], each a
		/// heading followed by one token per line. A blank line separates the sections, and no
		/// newline follows the last token. The method is static because it uses no instance state.
		/// </summary>
		private static void LinkLabel11LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append(Language.ChannelTitleVariables);
			stringBuilder.Append(':');
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("[Global]");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$mynick");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$myident");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$myhost");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$version");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$network");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("[Channels]");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$channel");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$users");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$maxusers");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$ops");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$halfops");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$voice");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$normal");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$topic");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$topicsetby");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$topicsetat");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$modes");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("[Privs]");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$nick");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$ident");
			stringBuilder.Append(Environment.NewLine);
			stringBuilder.Append("$host");
			// The text goes to Tools.SToolWindow with the numbers 400 and 170 and the localized
			// title.
			Tools.SToolWindow(400, 170, Language.ChannelTitleVariables, stringBuilder.ToString());
		}
		/// <summary>
		/// The base Dispose runs whether or not disposing is true, so the control's own cleanup
		/// always happens.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Creates every control, suspends layout while it adds and places them, then resumes
		/// layout. The three group boxes stack down the page: groupBox11 spans y 3 to 96,
		/// groupBox10 spans 102 to 203, and groupBox19 spans 209 to 448. The page itself is 508
		/// high. Labels start with zero width and AutoSize, so they widen once the constructor
		/// gives them their localized text.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox11 = new GroupBox();
			this.confSavechannels = new CheckBox();
			this.confMinimizemdi = new CheckBox();
			this.confSavemainwin = new CheckBox();
			this.confIrcmaximized = new CheckBox();
			this.groupBox10 = new GroupBox();
			this.confTabCheck9 = new CheckBox();
			this.confTabCheck8 = new CheckBox();
			this.confTabCheck7 = new CheckBox();
			this.confTabCheck6 = new CheckBox();
			this.confTabCheck5 = new CheckBox();
			this.confTabCheck4 = new CheckBox();
			this.confTabCheck3 = new CheckBox();
			this.confTabCheck2 = new CheckBox();
			this.confTabCheck1 = new CheckBox();
			this.groupBox19 = new GroupBox();
			this.label8 = new Label();
			this.label7 = new Label();
			this.confPrivtitles = new TextBox();
			this.confServertitles = new TextBox();
			this.label6 = new Label();
			this.confSortwin = new ComboBox();
			this.confAutofocuswin = new CheckBox();
			this.linkLabel11 = new LinkLabel();
			this.confToolbar = new CheckBox();
			this.confChanneltitles = new TextBox();
			this.confDockbarvis = new CheckBox();
			this.label150 = new Label();
			this.confShowtopic = new CheckBox();
			this.confOpenwinpriv = new CheckBox();
			this.confOpenwinmsg = new CheckBox();
			this.groupBox11.SuspendLayout();
			this.groupBox10.SuspendLayout();
			this.groupBox19.SuspendLayout();
			base.SuspendLayout();
			this.groupBox11.Controls.Add(this.confSavechannels);
			this.groupBox11.Controls.Add(this.confMinimizemdi);
			this.groupBox11.Controls.Add(this.confSavemainwin);
			this.groupBox11.Controls.Add(this.confIrcmaximized);
			this.groupBox11.Location = new Point(3, 3);
			this.groupBox11.Name = "groupBox11";
			this.groupBox11.Size = new Size(410, 93);
			this.groupBox11.TabIndex = 1;
			this.groupBox11.TabStop = false;
			this.confSavechannels.AutoSize = true;
			this.confSavechannels.Location = new Point(7, 68);
			this.confSavechannels.Name = "confSavechannels";
			this.confSavechannels.Size = new Size(15, 14);
			this.confSavechannels.TabIndex = 1;
			this.confSavechannels.UseVisualStyleBackColor = true;
			this.confMinimizemdi.AutoSize = true;
			this.confMinimizemdi.Location = new Point(7, 36);
			this.confMinimizemdi.Name = "confMinimizemdi";
			this.confMinimizemdi.Size = new Size(15, 14);
			this.confMinimizemdi.TabIndex = 4;
			this.confMinimizemdi.UseVisualStyleBackColor = true;
			this.confSavemainwin.AutoSize = true;
			this.confSavemainwin.Location = new Point(7, 52);
			this.confSavemainwin.Name = "confSavemainwin";
			this.confSavemainwin.Size = new Size(15, 14);
			this.confSavemainwin.TabIndex = 0;
			this.confSavemainwin.UseVisualStyleBackColor = true;
			this.confIrcmaximized.AutoSize = true;
			this.confIrcmaximized.Location = new Point(7, 19);
			this.confIrcmaximized.Name = "confIrcmaximized";
			this.confIrcmaximized.Size = new Size(15, 14);
			this.confIrcmaximized.TabIndex = 3;
			this.confIrcmaximized.UseVisualStyleBackColor = true;
			this.groupBox10.Controls.Add(this.confTabCheck9);
			this.groupBox10.Controls.Add(this.confTabCheck8);
			this.groupBox10.Controls.Add(this.confTabCheck7);
			this.groupBox10.Controls.Add(this.confTabCheck6);
			this.groupBox10.Controls.Add(this.confTabCheck5);
			this.groupBox10.Controls.Add(this.confTabCheck4);
			this.groupBox10.Controls.Add(this.confTabCheck3);
			this.groupBox10.Controls.Add(this.confTabCheck2);
			this.groupBox10.Controls.Add(this.confTabCheck1);
			this.groupBox10.Location = new Point(3, 102);
			this.groupBox10.Name = "groupBox10";
			this.groupBox10.Size = new Size(410, 101);
			this.groupBox10.TabIndex = 2;
			this.groupBox10.TabStop = false;
			this.confTabCheck9.AutoSize = true;
			this.confTabCheck9.Location = new Point(69, 63);
			this.confTabCheck9.Name = "confTabCheck9";
			this.confTabCheck9.Size = new Size(15, 14);
			this.confTabCheck9.TabIndex = 10;
			this.confTabCheck9.UseVisualStyleBackColor = true;
			this.confTabCheck8.AutoSize = true;
			this.confTabCheck8.Location = new Point(69, 47);
			this.confTabCheck8.Margin = new Padding(3, 1, 3, 3);
			this.confTabCheck8.Name = "confTabCheck8";
			this.confTabCheck8.Size = new Size(15, 14);
			this.confTabCheck8.TabIndex = 1;
			this.confTabCheck7.AutoSize = true;
			this.confTabCheck7.Location = new Point(69, 32);
			this.confTabCheck7.Margin = new Padding(3, 1, 3, 3);
			this.confTabCheck7.Name = "confTabCheck7";
			this.confTabCheck7.Size = new Size(15, 14);
			this.confTabCheck7.TabIndex = 2;
			this.confTabCheck6.AutoSize = true;
			this.confTabCheck6.Location = new Point(69, 17);
			this.confTabCheck6.Margin = new Padding(3, 1, 3, 3);
			this.confTabCheck6.Name = "confTabCheck6";
			this.confTabCheck6.Size = new Size(15, 14);
			this.confTabCheck6.TabIndex = 3;
			this.confTabCheck5.AutoSize = true;
			this.confTabCheck5.Location = new Point(7, 77);
			this.confTabCheck5.Margin = new Padding(3, 1, 3, 3);
			this.confTabCheck5.Name = "confTabCheck5";
			this.confTabCheck5.Size = new Size(15, 14);
			this.confTabCheck5.TabIndex = 4;
			this.confTabCheck4.AutoSize = true;
			this.confTabCheck4.Location = new Point(7, 62);
			this.confTabCheck4.Margin = new Padding(3, 0, 3, 1);
			this.confTabCheck4.Name = "confTabCheck4";
			this.confTabCheck4.Size = new Size(15, 14);
			this.confTabCheck4.TabIndex = 5;
			this.confTabCheck3.AutoSize = true;
			this.confTabCheck3.Location = new Point(7, 47);
			this.confTabCheck3.Margin = new Padding(3, 1, 3, 1);
			this.confTabCheck3.Name = "confTabCheck3";
			this.confTabCheck3.Size = new Size(15, 14);
			this.confTabCheck3.TabIndex = 6;
			this.confTabCheck2.AutoSize = true;
			this.confTabCheck2.Location = new Point(7, 32);
			this.confTabCheck2.Margin = new Padding(3, 0, 3, 1);
			this.confTabCheck2.Name = "confTabCheck2";
			this.confTabCheck2.Size = new Size(15, 14);
			this.confTabCheck2.TabIndex = 8;
			this.confTabCheck1.AutoSize = true;
			this.confTabCheck1.Location = new Point(7, 17);
			this.confTabCheck1.Margin = new Padding(3, 3, 3, 1);
			this.confTabCheck1.Name = "confTabCheck1";
			this.confTabCheck1.Size = new Size(15, 14);
			this.confTabCheck1.TabIndex = 9;
			this.groupBox19.Controls.Add(this.label8);
			this.groupBox19.Controls.Add(this.label7);
			this.groupBox19.Controls.Add(this.confPrivtitles);
			this.groupBox19.Controls.Add(this.confServertitles);
			this.groupBox19.Controls.Add(this.label6);
			this.groupBox19.Controls.Add(this.confSortwin);
			this.groupBox19.Controls.Add(this.confAutofocuswin);
			this.groupBox19.Controls.Add(this.linkLabel11);
			this.groupBox19.Controls.Add(this.confToolbar);
			this.groupBox19.Controls.Add(this.confChanneltitles);
			this.groupBox19.Controls.Add(this.confDockbarvis);
			this.groupBox19.Controls.Add(this.label150);
			this.groupBox19.Controls.Add(this.confShowtopic);
			this.groupBox19.Controls.Add(this.confOpenwinpriv);
			this.groupBox19.Controls.Add(this.confOpenwinmsg);
			this.groupBox19.Location = new Point(0, 209);
			this.groupBox19.Name = "groupBox19";
			this.groupBox19.Size = new Size(413, 239);
			this.groupBox19.TabIndex = 3;
			this.groupBox19.TabStop = false;
			this.label8.AutoSize = true;
			this.label8.Location = new Point(4, 190);
			this.label8.Name = "label8";
			this.label8.Size = new Size(0, 13);
			this.label8.TabIndex = 12;
			this.label7.AutoSize = true;
			this.label7.Location = new Point(4, 164);
			this.label7.Name = "label7";
			this.label7.Size = new Size(0, 13);
			this.label7.TabIndex = 11;
			this.confPrivtitles.Location = new Point(92, 187);
			this.confPrivtitles.Name = "confPrivtitles";
			this.confPrivtitles.Size = new Size(230, 20);
			this.confPrivtitles.TabIndex = 10;
			this.confServertitles.Location = new Point(92, 161);
			this.confServertitles.Name = "confServertitles";
			this.confServertitles.Size = new Size(230, 20);
			this.confServertitles.TabIndex = 9;
			this.label6.AutoSize = true;
			this.label6.Location = new Point(4, 110);
			this.label6.Name = "label6";
			this.label6.Size = new Size(0, 13);
			this.label6.TabIndex = 8;
			this.confSortwin.DropDownStyle = ComboBoxStyle.DropDownList;
			this.confSortwin.FormattingEnabled = true;
			this.confSortwin.Location = new Point(92, 107);
			this.confSortwin.Name = "confSortwin";
			this.confSortwin.Size = new Size(121, 21);
			this.confSortwin.TabIndex = 7;
			this.confAutofocuswin.AutoSize = true;
			this.confAutofocuswin.Location = new Point(6, 68);
			this.confAutofocuswin.Name = "confAutofocuswin";
			this.confAutofocuswin.Size = new Size(15, 14);
			this.confAutofocuswin.TabIndex = 6;
			this.confAutofocuswin.UseVisualStyleBackColor = true;
			this.linkLabel11.AutoSize = true;
			this.linkLabel11.Location = new Point(327, 142);
			this.linkLabel11.Name = "linkLabel11";
			this.linkLabel11.Size = new Size(0, 13);
			this.linkLabel11.TabIndex = 2;
			this.confToolbar.AutoSize = true;
			this.confToolbar.Location = new Point(148, 50);
			this.confToolbar.Name = "confToolbar";
			this.confToolbar.Size = new Size(15, 14);
			this.confToolbar.TabIndex = 4;
			this.confToolbar.UseVisualStyleBackColor = true;
			this.confChanneltitles.Location = new Point(92, 136);
			this.confChanneltitles.Name = "confChanneltitles";
			this.confChanneltitles.Size = new Size(230, 20);
			this.confChanneltitles.TabIndex = 1;
			this.confDockbarvis.AutoSize = true;
			this.confDockbarvis.Location = new Point(6, 50);
			this.confDockbarvis.Name = "confDockbarvis";
			this.confDockbarvis.Size = new Size(15, 14);
			this.confDockbarvis.TabIndex = 5;
			this.confDockbarvis.UseVisualStyleBackColor = true;
			this.label150.AutoSize = true;
			this.label150.Location = new Point(4, 139);
			this.label150.Name = "label150";
			this.label150.Size = new Size(0, 13);
			this.label150.TabIndex = 0;
			this.confShowtopic.AutoSize = true;
			this.confShowtopic.Location = new Point(6, 33);
			this.confShowtopic.Name = "confShowtopic";
			this.confShowtopic.Size = new Size(15, 14);
			this.confShowtopic.TabIndex = 0;
			this.confOpenwinpriv.AutoSize = true;
			this.confOpenwinpriv.Location = new Point(148, 18);
			this.confOpenwinpriv.Margin = new Padding(3, 0, 3, 3);
			this.confOpenwinpriv.Name = "confOpenwinpriv";
			this.confOpenwinpriv.Size = new Size(15, 14);
			this.confOpenwinpriv.TabIndex = 1;
			this.confOpenwinmsg.AutoSize = true;
			this.confOpenwinmsg.Location = new Point(6, 17);
			this.confOpenwinmsg.Margin = new Padding(3, 3, 3, 1);
			this.confOpenwinmsg.Name = "confOpenwinmsg";
			this.confOpenwinmsg.Size = new Size(15, 14);
			this.confOpenwinmsg.TabIndex = 0;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(this.groupBox19);
			base.Controls.Add(this.groupBox10);
			base.Controls.Add(this.groupBox11);
			base.Margin = new Padding(0);
			base.Name = "Windows";
			base.Size = new Size(413, 508);
			this.groupBox11.ResumeLayout(false);
			this.groupBox11.PerformLayout();
			this.groupBox10.ResumeLayout(false);
			this.groupBox10.PerformLayout();
			this.groupBox19.ResumeLayout(false);
			this.groupBox19.PerformLayout();
			base.ResumeLayout(false);
		}
	}
}
