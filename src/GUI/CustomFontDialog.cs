/*
 * Presents a font picker that previews a chosen family, point size and italic/bold/underline
 * style, then applies the choice to one part of the client picked by FontDialogType. The
 * constructor fills the name list from installed TrueType families or Sysinfo.Fonts, builds a size
 * list and selects the current values. The change handlers that call PreviewFont are attached only
 * after that setup. Apply reads the selection back through ComboBox, ComboBox2 and FontStyle,
 * writes it to config as "name,size,style" and pushes it to the matching settings or live
 * controls. For every type except None and Nicklist, the constructor closes the dialog already
 * registered on the main form and registers itself in its place.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.EventHandlers;

namespace ZensaLix.GUI
{
	internal sealed class CustomFontDialog : DarkModeForm
	{
		/// <summary>
		/// Selects the title suffix, button captions and the branch Button1Click applies to. None
		/// and Nicklist have no branch there, skip the main-form registration and keep the
		/// OK/Cancel captions.
		/// </summary>
		internal enum FontDialogType
		{
			None,
			DccTransferGrid,
			HighlightGrid,
			NoticeGrid,
			NotifyGrid,
			PrivateGrid,
			UrlGrid,
			Menubar,
			Statusbar,
			Switchbar,
			MonitorServer,
			MonitorChannel,
			Toolbar,
			Treebar,
			Editform,
			Menus,
			ChannelList,
			Nicklist,
		}

		/// <summary>
		/// Restored by Button1Click when the default box is disabled and "reset to default" is
		/// checked.
		/// </summary>
		private readonly string defaultFont;
		private readonly int defaultSize;
		private readonly FontStyle defaultFontStyle;
		/// <summary>
		/// Chooses the source of the name list in ListFonts: installed families when true,
		/// Sysinfo.Fonts otherwise.
		/// </summary>
		private readonly bool truetype;

		private readonly FontDialogType fontDialogType;
		/// <summary>
		/// Target window, read only by the Menus branch of Button1Click; may be null, in which case
		/// that branch does nothing.
		/// </summary>
		private readonly FormWindow formWindow;

		internal CustomFontDialog(Form form, FormWindow formWindow, FontDialogType fontDialogType, bool truetype,
			bool enableSetDefault, string defaultFont, int defaultSize, FontStyle defaultFontStyle,
			string currentFont, int currentSize, FontStyle currentFontStyle)
		{
			switch (fontDialogType)
			{
				case FontDialogType.None:
				case FontDialogType.Nicklist:
					break;
				default:
					// Closing the previous instance before taking its slot keeps the main form
					// pointing at the dialog currently open for these types.
					if (Options.Options.MainForm.CustomFontDialog != null)
					{
						Options.Options.MainForm.CustomFontDialog.Close();
					}
					Options.Options.MainForm.CustomFontDialog = this;
					break;
			}

			this.fontDialogType = fontDialogType;
			this.formWindow = formWindow;
			this.defaultFont = defaultFont;
			this.defaultSize = defaultSize;
			this.defaultFontStyle = defaultFontStyle;
			this.truetype = truetype;
			// Topmost state is decided when the dialog is first shown, from the form passed in,
			// not at construction.
			Shown += (sender, args) => TopMost = Strings.CheckTopMost(form);
			InitializeComponent();

			KeyPreview = true;
			KeyDown += GlobalKeyDown.Down;

			Text = Language.Choose_font;

			// None and Nicklist match no case, so they keep the bare "Choose font" title.
			switch (this.fontDialogType)
			{
				case FontDialogType.DccTransferGrid:
					Text = Text + " - " + Language.DCCTransfers;
					break;

				case FontDialogType.HighlightGrid:
					Text = Text + " - " + Language.Highlights;
					break;

				case FontDialogType.NoticeGrid:
					Text = Text + " - " + Language.Notice;
					break;

				case FontDialogType.NotifyGrid:
					Text = Text + " - " + Language.NotifyList;
					break;

				case FontDialogType.PrivateGrid:
					Text = Text + " - " + Language.PrivateMessages;
					break;

				case FontDialogType.UrlGrid:
					Text = Text + " - " + Language.URLCatcher;
					break;

				case FontDialogType.Menubar:
					Text = Text + " - " + Language.Menubar;
					break;

				case FontDialogType.Statusbar:
					Text = Text + " - " + Language.Statusbar;
					break;

				case FontDialogType.Switchbar:
					Text = Text + " - " + Language.Switchbar;
					break;

				case FontDialogType.MonitorServer:
					Text = Text + " - " + Language.ServerMessages;
					break;

				case FontDialogType.MonitorChannel:
					Text = Text + " - " + Language.ChannelMessages;
					break;

				case FontDialogType.Toolbar:
					Text = Text + " - " + Language.Toolbar;
					break;

				case FontDialogType.Treebar:
					Text = Text + " - " + Language.Treebar;
					break;

				case FontDialogType.Editform:
					Text = Text + " - " + Language.EditScripts;
					break;

				case FontDialogType.Menus:
					Text = Text + " - " + Language.Messages;
					break;

				case FontDialogType.ChannelList:
					Text = Text + " - " + Language.ChannelList;
					break;
			}

			label2.Text = $"{Language.Fontsize}:";
			label1.Text = $"{Language.Font}:";
			label3.Text = $"{Language.FontStyle}:";
			button1.Text = Language.OK;
			button2.Text = Language.Cancel;
			groupBox1.Text = Language.Sample;
			setAsDefault.Text = Language.SetAsDefault;
			useDefault.Text = Language.ResetToDefault;
			setAsDefault.Enabled = enableSetDefault;
			// The order Italic, Bold, Underline is relied on by SetFontStyle, which checks items
			// by index 0, 1 and 2.
			checkedListBox1.Items.AddRange(new object[] { Language.Italic, Language.Bold, Language.Underline });
			if (this.fontDialogType == FontDialogType.Nicklist)
			{
				checkedListBox1.Enabled = false;
			}

			// Runs before the ItemCheck handler is attached, so restoring the current style
			// schedules no preview.
			SetFontStyle(currentFontStyle);

			ListFonts();
			// Handlers are attached after ListFonts. The SelectedIndex and SelectedItem
			// assignments below therefore do trigger PreviewFont, giving an initial sample.
			comboBox1.TextChanged += ComboBox2OnTextChanged;
			comboBox2.TextChanged += ComboBox2OnTextChanged;
			checkedListBox1.ItemCheck += CheckedListBox1OnItemCheck;

			if (comboBox1.Items.Count > 0)
			{
				// comboBox1 is Sorted, so index 0 is the alphabetically first name; this is a
				// fallback in case currentFont cannot be selected.
				comboBox1.SelectedIndex = 0;
			}
			comboBox1.AutoCompleteMode = AutoCompleteMode.Suggest;
			comboBox1.AutoCompleteSource = AutoCompleteSource.ListItems;
			// Any key pressed in the name box closes its drop-down list while typing.
			comboBox1.KeyDown += (sender, args) => { comboBox1.DroppedDown = false; };

			// A current font absent from the installed list is still offered. Because the box is
			// sorted, it lands in its alphabetical position.
			if (!comboBox1.Items.Contains(currentFont))
			{
				comboBox1.Items.Add(currentFont);
			}

			try
			{
				comboBox1.SelectedItem = currentFont;
			}
			catch
			{
				// ignored
			}

			var fontSizes = new System.Collections.Generic.List<int>();
			// Offers 8 through 28 inclusive. A current size outside that range is appended, and
			// the integers are sorted before being turned into strings. For example, 36 ends up
			// after 28, where string sorting would have put it before 4-digit-free "8".
			for (var fontsize = 8; fontsize < 29; fontsize++)
			{
				fontSizes.Add(fontsize);
			}

			if (!fontSizes.Contains(currentSize))
			{
				fontSizes.Add(currentSize);
			}

			fontSizes.Sort();

			for (var i = 0; i < fontSizes.Count; i++)
			{
				comboBox2.Items.Add(fontSizes[i].ToString());
			}

			try
			{
				comboBox2.SelectedItem = currentSize.ToString();
			}
			catch
			{
				// ignored
			}

			// These types apply changes without closing, so the buttons read Apply and Close.
			if (this.fontDialogType != FontDialogType.None && this.fontDialogType != FontDialogType.Nicklist)
			{
				button2.Text = Language.Close;
				button1.Text = Language.Apply;
			}

			// Centres over the owner when there is one, otherwise over the passed form. For
			// example, an owner 800 wide and a dialog 443 wide give an X offset of (800-443)/2 =
			// 178 from the owner's left edge.
			if (Owner != null && StartPosition == FormStartPosition.Manual)
			{
				var formPoint = Owner.PointToScreen(Point.Empty);
				formPoint.X += (Owner.Width - Width) / 2;
				formPoint.Y += (Owner.Height - Height) / 2;
				Location = formPoint;
			}
			else if (form != null && StartPosition == FormStartPosition.Manual && !form.Disposing)
			{
				var formPoint = form.PointToScreen(Point.Empty);
				formPoint.X += (form.Width - Width) / 2;
				formPoint.Y += (form.Height - Height) / 2;
				Location = formPoint;
			}

			SetDarkModeColors();
		}

		private void ComboBox2OnTextChanged(object sender, EventArgs e)
		{
			PreviewFont();
		}

		internal ComboBox ComboBox => comboBox1;

		internal ComboBox ComboBox2 => comboBox2;

		/// <summary>
		/// Rebuilds the style flags from the checked items by comparing them with the localized
		/// strings. Nothing checked yields Regular; Bold plus Underline yields Bold|Underline.
		/// </summary>
		internal FontStyle FontStyle
		{
			get
			{
				var fontStyle = FontStyle.Regular;
				if (checkedListBox1.CheckedItems.Contains(Language.Italic))
				{
					fontStyle |= FontStyle.Italic;
				}

				if (checkedListBox1.CheckedItems.Contains(Language.Bold))
				{
					fontStyle |= FontStyle.Bold;
				}

				if (checkedListBox1.CheckedItems.Contains(Language.Underline))
				{
					fontStyle |= FontStyle.Underline;
				}

				return fontStyle;
			}
		}

		internal bool UseDefaultFont => useDefault.Checked;

		internal bool SetDefault => setAsDefault.Checked;

		private void SetFontStyle(FontStyle fontStyle)
		{
			checkedListBox1.SetItemChecked(0, (fontStyle & FontStyle.Italic) == FontStyle.Italic);
			checkedListBox1.SetItemChecked(1, (fontStyle & FontStyle.Bold) == FontStyle.Bold);
			checkedListBox1.SetItemChecked(2, (fontStyle & FontStyle.Underline) == FontStyle.Underline);
		}

		/// <summary>
		/// ItemCheck fires before the new check state is stored, so the preview is queued with
		/// BeginInvoke to read CheckedItems after the change.
		/// </summary>
		private void CheckedListBox1OnItemCheck(object sender, ItemCheckEventArgs e)
		{
			BeginInvoke(new MethodInvoker(PreviewFont));
		}

		private void ListFonts()
		{
			if (truetype)
			{
				var installedFonts = new InstalledFontCollection();
				foreach (var fontFamily in installedFonts.Families)
				{
					// Skips empty names, duplicates and the '@'-prefixed vertical-text variants
					// that Windows lists alongside some fonts.
					if (!string.IsNullOrEmpty(fontFamily.Name) && !fontFamily.Name.StartsWith("@", StringComparison.Ordinal) && !comboBox1.Items.Contains(fontFamily.Name))
					{
						comboBox1.Items.Add(fontFamily.Name);
					}
				}
			}
			else
			{
				var fonts = Sysinfo.Fonts;
				foreach (var font in fonts)
				{
					if (!comboBox1.Items.Contains(font))
					{
						comboBox1.Items.Add(font);
					}
				}
			}
		}

		/// <summary>
		/// Renders the sample in groupBox1 at screen size.
		/// </summary>
		private void PreviewFont()
		{
			using (var g = CreateGraphics())
			{
				// Size falls back to 9 when the text is null, and 9 is also handed to Num.ToInt
				// along with the text.
				var size1 = comboBox2.Text != null ? Num.ToInt(comboBox2.Text, 9) : 9;
				var dpiScaleFactor = g.DpiY;
				// Converts points to pixels at the current vertical DPI: 12 pt at 96 DPI gives 12
				// * 96 / 72 = 16.
				var previewFontSize = size1 * dpiScaleFactor / 72f;
				// Update the fonts
				if (comboBox1.Text != null)
				{
					// The pixel size is passed negated and truncated toward zero, e.g. -16.
					groupBox1.NativeFont = Fonts.CreateFontObject(comboBox1.Text,
						checkedListBox1.CheckedItems.Contains(Language.Bold),
						checkedListBox1.CheckedItems.Contains(Language.Italic),
						checkedListBox1.CheckedItems.Contains(Language.Underline),
						false, (int)-previewFontSize);
				}
			}
		}

		/// <summary>
		/// Toggling "set as default" in either direction forces "reset to default" on.
		/// </summary>
		private void CheckBox1CheckedChanged(object sender, EventArgs e)
		{
			useDefault.Checked = true;
		}

		private void Button1Click(object sender, EventArgs e)
		{
			// A disabled "set as default" with "reset to default" checked means the stored
			// defaults replace the current selection before applying.
			if (!setAsDefault.Enabled && useDefault.Checked)
			{
				try
				{
					comboBox1.SelectedItem = defaultFont;
				}
				catch
				{
					// ignored
				}

				try
				{
					comboBox2.SelectedItem = defaultSize.ToString();
				}
				catch
				{
					// ignored
				}

				SetFontStyle(defaultFontStyle);
			}

			try
			{
				// Each branch serializes the selection as "name,size,styleFlags". For example,
				// Arial at 10 in Bold gives "Arial,10,1". Unparsable size text becomes 8 for the
				// grid and channel-list types and 9 for the rest.
				switch (fontDialogType)
				{
					// All six grid types share the single MonitorOtherFont setting.
					case FontDialogType.DccTransferGrid:
					case FontDialogType.HighlightGrid:
					case FontDialogType.NoticeGrid:
					case FontDialogType.NotifyGrid:
					case FontDialogType.PrivateGrid:
					case FontDialogType.UrlGrid:
						Options.Options.MainForm.DockManager.SetOtherFont(ComboBox.Text + "," + ComboBox2.Text.ToInt(8) + "," + ((int)FontStyle));
						Utils.Files.SaveConfig("Fonts", "MonitorOtherFont", DockManager.OtherFont + "," + DockManager.OtherFontSize + "," + ((int)DockManager.OtherFontStyle));
						break;
					case FontDialogType.Menubar:
						Menubar.MenubarFont = ComboBox.Text;
						Menubar.MenubarFontSize = ComboBox2.Text.ToInt(9);
						Menubar.MenubarFontStyle = FontStyle;
						Utils.Files.SaveConfig("Fonts", "MenubarFont", Menubar.MenubarFont + "," + Menubar.MenubarFontSize + "," + ((int)Menubar.MenubarFontStyle));
						// Settings are stored and saved first, then a new Font is built for the
						// live control. If that constructor throws, the catch below reports it
						// after the config is already written.
						Options.Options.MainForm.Menubar.Font = new Font(Menubar.MenubarFont, Menubar.MenubarFontSize, Menubar.MenubarFontStyle);
						break;
					case FontDialogType.Statusbar:
						Statusbar.StatusbarFont = ComboBox.Text;
						Statusbar.StatusbarFontSize = ComboBox2.Text.ToInt(9);
						Statusbar.StatusbarFontStyle = FontStyle;
						Utils.Files.SaveConfig("Fonts", "StatusbarFont", Statusbar.StatusbarFont + "," + Statusbar.StatusbarFontSize + "," + ((int)Statusbar.StatusbarFontStyle));
						Options.Options.MainForm.Statusbar.Font = new Font(Statusbar.StatusbarFont, Statusbar.StatusbarFontSize, Statusbar.StatusbarFontStyle);
						break;
					case FontDialogType.Switchbar:
						Switchbar.SwitchbarFont = ComboBox.Text;
						Switchbar.SwitchbarFontSize = ComboBox2.Text.ToInt(9);
						Switchbar.SwitchbarFontStyle = FontStyle;
						Utils.Files.SaveConfig("Fonts", "SwitchbarFont", Switchbar.SwitchbarFont + "," + Switchbar.SwitchbarFontSize + "," + ((int)Switchbar.SwitchbarFontStyle));
						Options.Options.MainForm.Switchbar.Font = new Font(Switchbar.SwitchbarFont, Switchbar.SwitchbarFontSize, Switchbar.SwitchbarFontStyle);
						break;
					case FontDialogType.MonitorServer:
						DockManager.SetServerFont(ComboBox.Text + "," + ComboBox2.Text.ToInt(9) + "," + ((int)FontStyle));
						Utils.Files.SaveConfig("Fonts", "MonitorServerFont", DockManager.ServerFont + "," + DockManager.ServerFontSize + "," + ((int)DockManager.ServerFontStyle));
						break;
					case FontDialogType.MonitorChannel:
						DockManager.SetChannelFont(ComboBox.Text + "," + ComboBox2.Text.ToInt(9) + "," + ((int)FontStyle));
						Utils.Files.SaveConfig("Fonts", "MonitorChannelFont", DockManager.ChannelFont + "," + DockManager.ChannelFontSize + "," + ((int)DockManager.ChannelFontStyle));
						break;
					case FontDialogType.Toolbar:
						Toolbar.ToolbarFont = ComboBox.Text;
						Toolbar.ToolbarFontSize = ComboBox2.Text.ToInt(9);
						Toolbar.ToolbarFontStyle = FontStyle;
						Utils.Files.SaveConfig("Fonts", "ToolbarFont", Toolbar.ToolbarFont + "," + Toolbar.ToolbarFontSize + "," + ((int)Toolbar.ToolbarFontStyle));
						Options.Options.MainForm.Toolbar.Font = new Font(Toolbar.ToolbarFont, Toolbar.ToolbarFontSize, Toolbar.ToolbarFontStyle);
						break;
					case FontDialogType.Treebar:
						// The same serialized string is both saved and handed to the tree bar to
						// parse.
						var data = ComboBox.Text + "," + ComboBox2.Text.ToInt(9) + "," + ((int)FontStyle);
						Utils.Files.SaveConfig("Fonts", "TreebarFont", data);
						Options.Options.MainForm.DockManager.Treebar.SetFont(data);
						break;
					case FontDialogType.Editform:
						EditForm.EditFormFont = ComboBox.Text;
						EditForm.EditFormFontSize = ComboBox2.Text.ToInt(9);
						EditForm.EditFormFontStyle = FontStyle;
						Utils.Files.SaveConfig("Fonts", "EditformFont", EditForm.EditFormFont + "," + EditForm.EditFormFontSize + "," + ((int)EditForm.EditFormFontStyle));
						CustomRichTextBox.UpdateFontColors();
						break;
					case FontDialogType.Menus:
						var font = ComboBox.Text;
						var size = ComboBox2.Text.ToInt(9);
						var style = FontStyle;

						if (formWindow != null)
						{
							// Custom windows keep their own font on the window object. "Reset to
							// default" swaps in the global message font before applying.
							if (formWindow.WindowType == Utils.Enums.WindowType.Custom)
							{
								if (UseDefaultFont)
								{
									font = Messages.MessageFont;
									size = Messages.MessageFontSize;
									style = Messages.MessageFontStyle;
								}
								if (formWindow.TextView != null)
									formWindow.TextView.CreateFont(font, size, style);
								if (formWindow.Nicklist != null)
									formWindow.Nicklist.CreateFont(font, size, style);
								if (formWindow.Editbox != null)
								{
									try
									{
										// The edit box takes the chosen family and size but always
										// the global Editbox style. An ArgumentException from the
										// Font constructor leaves the edit box unchanged while the
										// rest still applies.
										formWindow.Editbox.Font = new Font(font, size, Editbox.EditboxFontStyle);
									}
									catch (ArgumentException) { }
								}

								formWindow.WindowFont = font;
								formWindow.WindowFontSize = size;
								formWindow.WindowFontStyle = style;
							}
							else
							{
								// Other windows only take the font through their text view;
								// without one nothing is applied.
								if (formWindow.TextView == null)
									return;

								formWindow.TextView.UseCustomFont = !UseDefaultFont;
								// "Set as default" saves the selection as the global message font
								// and updates fonts globally. Otherwise the view gets either the
								// selection or the global font, depending on UseCustomFont set
								// just above.
								if (SetDefault)
								{
									Utils.Files.SaveConfig("Fonts", "Font", font + "," + size + "," + ((int)style));
									Messages.MessageFont = font;
									Messages.MessageFontSize = size;
									Messages.MessageFontStyle = style;
									Messages.UpdateFonts(true);
								}
								else if (formWindow.TextView.UseCustomFont)
								{
									formWindow.TextView.CreateFont(font, size, style);
								}
								else
								{
									formWindow.TextView.CreateFont(Messages.MessageFont, Messages.MessageFontSize, Messages.MessageFontStyle);
								}
							}
						}
						break;
					case FontDialogType.ChannelList:
						ChannelListForm.SetFont(ComboBox.Text + "," + ComboBox2.Text.ToInt(8) + "," + ((int)FontStyle));
						Utils.Files.SaveConfig("Fonts", "ChannelListFont", ChannelListForm.ChannelListFont + "," + ChannelListForm.ChannelListFontSize + "," + ((int)ChannelListForm.ChannelListFontStyle));
						break;
				}
			}
			catch (Exception ex)
			{
				// Any failure while applying is reported with the requested name and size text,
				// and the dialog stays usable.
				RtlAwareBox.Show(Options.Options.MainForm, string.Format(Language.ThereWasAProblemCreatingTheFont, comboBox1.Text, comboBox2.Text, ex.Message),
					 Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void Button2Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// WS_EX_COMPOSITED makes Windows paint the form and its child controls double-buffered,
		/// which reduces flicker as the preview redraws.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				var cp = base.CreateParams;
				cp.ExStyle |= 0x02000000;    // Turn on WS_EX_COMPOSITED
				return cp;
			}
		}

		/// <summary>
		/// Disposes the designer container when it exists, then lets the base form dispose its
		/// controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private IContainer components;
		private DropDownFonts comboBox1;
		private CustomComboBox comboBox2;
		private NativeLabel groupBox1;
		private CustomButton button1;
		private CustomButton button2;
		private Label label1;
		private Label label2;
		private CustomCheckBox setAsDefault;
		private CustomCheckBox useDefault;
		private Label label3;
		private CustomCheckedListBox checkedListBox1;

		#region Windows Form Designer generated code

		/// <summary>
		/// Creates and lays out the controls. button1 and button2 are set as the accept and cancel
		/// buttons, so Enter runs Button1Click and Escape runs Button2Click. groupBox1, a
		/// NativeLabel, is the sample area whose NativeFont PreviewFont sets.
		/// </summary>
		private void InitializeComponent()
		{
			comboBox1 = new DropDownFonts();
			comboBox2 = new CustomComboBox();
			groupBox1 = new NativeLabel();
			button1 = new CustomButton();
			button2 = new CustomButton();
			label1 = new Label();
			label2 = new Label();
			setAsDefault = new CustomCheckBox();
			useDefault = new CustomCheckBox();
			label3 = new Label();
			checkedListBox1 = new CustomCheckedListBox();
			SuspendLayout();
			//
			// comboBox1
			//
			comboBox1.DrawMode = DrawMode.OwnerDrawVariable;
			comboBox1.DropDownHeight = 200;
			comboBox1.FormattingEnabled = true;
			comboBox1.IntegralHeight = false;
			comboBox1.Location = new Point(12, 38);
			comboBox1.Name = "comboBox1";
			comboBox1.Size = new Size(191, 21);
			comboBox1.Sorted = true;
			comboBox1.TabIndex = 1;
			//
			// comboBox2
			//
			comboBox2.FormattingEnabled = true;
			comboBox2.Location = new Point(209, 38);
			comboBox2.Name = "comboBox2";
			comboBox2.Size = new Size(80, 21);
			comboBox2.TabIndex = 3;
			//
			// groupBox1
			//
			groupBox1.Location = new Point(12, 81);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new Size(277, 100);
			groupBox1.TabIndex = 4;
			groupBox1.TabStop = false;
			//
			// button1
			//
			button1.DialogResult = DialogResult.OK;
			button1.Location = new Point(12, 232);
			button1.Name = "button1";
			button1.Size = new Size(75, 23);
			button1.TabIndex = 5;
			button1.UseVisualStyleBackColor = true;
			button1.Click += Button1Click;
			//
			// button2
			//
			button2.DialogResult = DialogResult.Cancel;
			button2.Location = new Point(93, 232);
			button2.Name = "button2";
			button2.Size = new Size(75, 23);
			button2.TabIndex = 6;
			button2.UseVisualStyleBackColor = true;
			button2.Click += Button2Click;
			//
			// label1
			//
			label1.AutoSize = true;
			label1.Location = new Point(11, 19);
			label1.Name = "label1";
			label1.Size = new Size(0, 13);
			label1.TabIndex = 0;
			//
			// label2
			//
			label2.AutoSize = true;
			label2.Location = new Point(208, 19);
			label2.Name = "label2";
			label2.Size = new Size(0, 13);
			label2.TabIndex = 2;
			//
			// setAsDefault
			//
			setAsDefault.AutoSize = true;
			setAsDefault.Location = new Point(14, 188);
			setAsDefault.Name = "setAsDefault";
			setAsDefault.Size = new Size(15, 14);
			setAsDefault.TabIndex = 7;
			setAsDefault.UseVisualStyleBackColor = true;
			setAsDefault.CheckedChanged += CheckBox1CheckedChanged;
			//
			// useDefault
			//
			useDefault.AutoSize = true;
			useDefault.Location = new Point(14, 207);
			useDefault.Name = "useDefault";
			useDefault.Size = new Size(15, 14);
			useDefault.TabIndex = 8;
			useDefault.UseVisualStyleBackColor = true;
			//
			// label3
			//
			label3.AutoSize = true;
			label3.Location = new Point(538, 34);
			label3.Name = "label3";
			label3.Size = new Size(0, 25);
			label3.TabIndex = 4;
			//
			// checkedListBox1
			//
			checkedListBox1.CheckOnClick = true;
			checkedListBox1.FormattingEnabled = true;
			checkedListBox1.Location = new Point(295, 38);
			checkedListBox1.Name = "checkedListBox1";
			checkedListBox1.Size = new Size(120, 54);
			checkedListBox1.TabIndex = 5;
			//
			// CustomFontDialog
			//
			AcceptButton = button1;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = button2;
			ClientSize = new Size(427, 264);
			Controls.Add(useDefault);
			Controls.Add(setAsDefault);
			Controls.Add(label2);
			Controls.Add(label1);
			Controls.Add(button2);
			Controls.Add(button1);
			Controls.Add(groupBox1);
			Controls.Add(comboBox2);
			Controls.Add(comboBox1);
			Controls.Add(checkedListBox1);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			KeyPreview = true;
			Margin = new Padding(6);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "CustomFontDialog";
			ShowIcon = false;
			StartPosition = FormStartPosition.Manual;
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion
	}
}
