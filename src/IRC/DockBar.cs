/*
 * Keeps a tool strip of window labels in step with the application's windows. Add places server
 * labels at the end, after a separator named "sep¦" plus the server, and places channel labels
 * right after their server's label. Rename rebuilds each label's context menu, whose items call
 * handlers on mainForm.windowControl. Remove, ChangeFocus and ChangeText find labels by name, and
 * the item Name is used as the lookup key throughout. Separators are told apart from labels only
 * by the "sep¦" name prefix.
 */
using System;
using System.Windows.Forms;

namespace IRC {
	public class DockBar {
		/// <summary>
		/// Holds both the separators and the label hosts; every item not named with the "sep¦"
		/// prefix is cast to ToolStripControlHost holding a Label.
		/// </summary>
		ToolStrip toolStrip;
		/// <summary>
		/// Supplies the label colour, font, nick length limit and the window-control click and menu
		/// handlers.
		/// </summary>
		MainForm mainForm;

		// ==============================================================
		// METHOD : DockBar
		// DOES   : creates the docking bar
		// ==============================================================
		public DockBar(MainForm _mainForm, ToolStrip _ToolStrip) {
			mainForm = _mainForm;
			toolStrip = _ToolStrip;
		}

		public void Add(string _Name, string _Server, string _Text) {
			Label lbl = new Label();
			lbl.AutoSize = true;
			lbl.Location = new System.Drawing.Point(0, 0);
			lbl.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
			lbl.ForeColor = (System.Drawing.Color)mainForm.Colors[23];
			lbl.MouseClick += new MouseEventHandler(mainForm.windowControl.ChangeWindow);
			lbl.FlatStyle = FlatStyle.System;
			// Names starting with '#' or '!' get a regular font and all other names get bold, so
			// channels look different from server and other windows.
			if (_Name.StartsWith("#") || _Name.StartsWith("!")) {
				lbl.Font = new System.Drawing.Font(mainForm.Font.FontFamily, mainForm.Font.Size, System.Drawing.FontStyle.Regular);
			} else {
				lbl.Font = new System.Drawing.Font(mainForm.Font.FontFamily, mainForm.Font.Size, System.Drawing.FontStyle.Bold);
			}
			lbl.Name = _Name;
			lbl.Text = _Text;

			ToolStripControlHost tsc = new ToolStripControlHost(lbl);
			tsc.Name = _Name;

			// A channel is placed after the last item whose label name equals the server, or whose
			// name splits on '¦' into exactly two parts with the second equal to the server,
			// ignoring case.
			if (_Name.StartsWith("#") || _Name.StartsWith("!")) {
				int iIndex = -1;

				for (int i = 0; i < toolStrip.Items.Count; i++) {
					if (!toolStrip.Items[i].Name.StartsWith("sep¦")) {
						ToolStripControlHost t = (ToolStripControlHost)toolStrip.Items[i];
						if (t != null) {
							if (t.Control != null) {
								Label l = (Label)t.Control;
								if (l != null) {
									string[] tmp = l.Name.Split('¦');
									if (l.Name.ToLower() == _Server.ToLower() || (tmp.Length == 2 && tmp[1].ToLower() == _Server.ToLower())) {
										iIndex = i;
									}
								}
							}
						}
					}
				}

				// With no matching server label, the channel goes to the end of the strip.
				if (iIndex != -1) {
					toolStrip.Items.Insert(iIndex + 1, tsc);
				} else {
					toolStrip.Items.Add(tsc);
				}
			} else {
				// A separator is added only when the strip already has items, so the strip does
				// not begin with one.
				if (toolStrip.Items.Count > 0) {
					ToolStripSeparator tss = new ToolStripSeparator();
					tss.Name = "sep¦" + _Server;
					toolStrip.Items.Add(tss);
				}
				toolStrip.Items.Add(tsc);
			}

			// Called with the same name only to attach the context menu to the new label.
			Rename(_Name, _Name);
		}

		public void Remove(string _Name) {
			for(int i = 0; i < toolStrip.Items.Count; i++) {
				// Disposes the separator tied to this name, compared with exact case.
				if (toolStrip.Items[i].Name == "sep¦" + _Name) {
					toolStrip.Items[i].Dispose();
				}
				if (!toolStrip.Items[i].Name.StartsWith("sep¦")) {
					ToolStripControlHost t = (ToolStripControlHost)toolStrip.Items[i];
					// Label hosts are matched ignoring case.
					if (t != null && t.Name.ToLower() == _Name.ToLower()) {
						if (!t.Name.StartsWith("#") && !t.Name.StartsWith("!")) {
							toolStrip.Items[i].Dispose();
						}
						t.Dispose();
					}
				}
			}
			if (toolStrip.Items.Count > 0)  { 
				// Disposes a separator left at the front, for example after the first server's
				// label was removed.
				if (toolStrip.Items[0].Name.StartsWith("sep¦")) {
					toolStrip.Items[0].Dispose();
				}
			}
		}

		public void Rename(string _Name, string _NewName) {
			// Renames the matching separator too, so a later Remove of the new name still finds
			// it.
			if (toolStrip.Items.ContainsKey("sep¦" + _Name)) {
				ToolStripSeparator tss = (ToolStripSeparator)toolStrip.Items["sep¦" + _Name];
				if (tss != null) {
					tss.Name = "sep¦" + _NewName;
				}
			}
			// Looks the host up by its current Name key; the menu is built only when the host and
			// its label are found.
			ToolStripControlHost t = (ToolStripControlHost)toolStrip.Items[_Name];
			if (t != null) {
				if (t.Control != null) {
					Label lbl = (Label)t.Control;
					if (lbl != null) {
						lbl.Name = _NewName;
						t.Name = _NewName;

						MenuItem miRestore = new MenuItem();
						miRestore.Name = _NewName;
						miRestore.Text = "Restore";
						miRestore.Click += new EventHandler(mainForm.windowControl.Menu_RestoreWindow);
						MenuItem miMinimize = new MenuItem();
						miMinimize.Name = _NewName;
						miMinimize.Text = "Minimize";
						miMinimize.Click += new EventHandler(mainForm.windowControl.Menu_MinimizeWindow);
						MenuItem miMaximize = new MenuItem();
						miMaximize.Name = _NewName;
						miMaximize.Text = "Maximize";
						miMaximize.Click += new EventHandler(mainForm.windowControl.Menu_MaximizeWindow);
						MenuItem miDash1 = new MenuItem();
						miDash1.Name = _NewName;
						miDash1.Text = "-";
						MenuItem miPrevious = new MenuItem();
						miPrevious.Name = _NewName;
						miPrevious.Text = "Previous";
						miPrevious.Click += new EventHandler(mainForm.windowControl.Menu_PreviousWindow);
						MenuItem miNext = new MenuItem();
						miNext.Name = _NewName;
						miNext.Text = "Next";
						miNext.Click += new EventHandler(mainForm.windowControl.Menu_NextWindow);
						MenuItem miDash2 = new MenuItem();
						miDash2.Name = _NewName;
						miDash2.Text = "-";
						MenuItem miDock = new MenuItem();
						miDock.Name = _NewName;
						miDock.Text = "Dock/Undock";
						miDock.Click += new EventHandler(mainForm.windowControl.Menu_DockWindow);
						MenuItem miDash3 = new MenuItem();
						miDash3.Name = _NewName;
						miDash3.Text = "-";
						MenuItem miClose = new MenuItem();
						miClose.Name = _NewName;
						miClose.Text = "Close";
						miClose.Click += new EventHandler(mainForm.windowControl.Menu_CloseWindow);

						// A new menu replaces the label's old one, and every item in it carries
						// the new name.
						ContextMenu cm = new ContextMenu();
						cm.MenuItems.AddRange(new MenuItem[] {
							miRestore,
							miMinimize,
							miMaximize,
							miDash1,
							miPrevious,
							miNext,
							miDash2,
							miDock,
							miDash3,
							miClose
						});
						cm.Name = "Menu";
						lbl.ContextMenu = cm;
					}
				}
			}
		}

		public void ChangeFocus(string _Name) {
			for(int i = 0; i < toolStrip.Items.Count; i++) {
				if (!toolStrip.Items[i].Name.StartsWith("sep¦")) {
					ToolStripControlHost t = (ToolStripControlHost)toolStrip.Items[i];
					if (t != null) {
						if (t.Control != null) {
							Label l = (Label)t.Control;
							if (l != null) {
								// Exactly the matching label gets a sunken border; all others,
								// including earlier focused ones, are cleared.
								if (l.Name.ToLower() == _Name.ToLower()) {
									l.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
								} else {     
									l.BorderStyle = System.Windows.Forms.BorderStyle.None;
								}
							}
						}
					}
				}
			}
		}

		public void ChangeText(string _Name, string _Text) {
			ToolStripControlHost t = (ToolStripControlHost)toolStrip.Items[_Name];
			if (t != null) {
				if (t.Control != null) {
					Label l = (Label)t.Control;
					if (l != null) {
						// Text of NickMaxLength characters or more is cut to NickMaxLength; with a
						// limit of 9, a 12-character text becomes a space plus its first 9
						// characters.
						if (_Text.Length > mainForm.NickMaxLength - 1) {
							l.Text = " " + _Text.Substring(0, mainForm.NickMaxLength);
						} else {
							l.Text = " " + _Text;
						}
					}
					l = null;
				}
				t = null;
			}
		}

		public void Sort() {
		}
	}
}
