/*
 * Keeps a three-level tree of open windows in sync with the main form: server and tool nodes at
 * the root, channel and query nodes under their server, and channel users under each channel.
 * Other parts of the program call the public methods to add, rename, recolour, focus or remove
 * nodes by key. Keys that split on '¦' into two parts are looked up under the root node named by
 * the second part. The control draws its own node text, lets the docked edge be dragged to resize
 * it, and builds right-click menus whose items are routed to mainForm.WindowControl.ParseDockMenu.
 * A mouse selection only records the node in openNode; the window switch happens on the next
 * WM_SETCURSOR message.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using AdiIRC.Properties;

namespace ZensaLix {
	/// <summary>
	/// Tree view that is both the window list and, when enabled, a per-channel user list; it relies
	/// on mainForm for servers, channels and window switching.
	/// </summary>
	public sealed class Sidebar : TreeView {
		/// <summary>
		/// Horizontal gap subtracted from a node's left bound when placing the dotted connector
		/// line drawn beside user nodes in OnDrawNode.
		/// </summary>
		private const int SpaceIl = 4;
		/// <summary>
		/// Supplies server lookups, channels and window switching; its Resize event also hides this
		/// control's horizontal scroll bar.
		/// </summary>
		private readonly MainForm mainForm;
		/// <summary>
		/// Non-null only while a right-click menu is being built and shown; while set, mouse-down
		/// resize detection, cursor changes and drag-over handling are skipped.
		/// </summary>
		private ContextMenu contextMenu;
		/// <summary>
		/// Set on mouse-down when the press lands in the resize strip, read by OnMouseMove to
		/// resize, and by OnMouseUp to save the width.
		/// </summary>
		private bool resize;
		/// <summary>
		/// Screen position from the latest mouse move during a resize, so a move to the same point
		/// does no work.
		/// </summary>
		private Point pointLast;
		/// <summary>
		/// Screen position of the mouse-down that started a resize; every move measures its offset
		/// from here, not from the previous move.
		/// </summary>
		private Point pointStart;
		/// <summary>
		/// Client size captured at mouse-down; the drag offset is added to this saved size, so the
		/// resize does not accumulate error.
		/// </summary>
		private Size size;
		/// <summary>
		/// Selection before the current change, recorded in BeforeSelect and read by ChangeNode.
		/// </summary>
		private TreeNode previousNode;
		/// <summary>
		/// Name of a node waiting to be opened; ChangeNode and ChangeNodeClick set it, and WndProc
		/// opens it on WM_SETCURSOR and resets it to empty.
		/// </summary>
		private string openNode = string.Empty;

		/// <summary>
		/// Wires the selection, mouse and drag handlers, switches to owner-drawn text so OnDrawNode
		/// paints labels, and turns on double buffering to reduce flicker from the custom drawing.
		/// </summary>
		public Sidebar(MainForm mainForm) {
			this.mainForm = mainForm;
			ToggleImages();
			LabelEdit = false;
			HideSelection = false;
			BeforeSelect += SideBarBeforeSelect;
			AfterSelect += ChangeNode;
			MouseUp += ChangeNodeClick;
			DragOver += SideBarDragOver;
			Width = 150;
			DrawMode = TreeViewDrawMode.OwnerDrawText;
			BorderStyle = BorderStyle.None;
			AllowDrop = true;
			LineColor = SystemColors.GrayText;
			this.mainForm.Resize += MainFormResize;

			DoubleBuffered = true;
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			UpdateStyles();
		}

		/// <summary>
		/// Rebuilds the image list from the options each call. The four images are added in the
		/// order server, channel, query, tool, matching the ImageIndex values 0 to 3 that Add
		/// assigns. With icons off the list is set to null.
		/// </summary>
		public void ToggleImages() {
			if (Options.SidebarDrawIcons) {
				ImageList = new ImageList {
					ColorDepth = ColorDepth.Depth32Bit,
					TransparentColor = Color.Transparent
				};

				ImageList.Images.Add(Resources.server);
				ImageList.Images.Add(Resources.chan);
				ImageList.Images.Add(Resources.query);
				ImageList.Images.Add(Resources.AdiIRC4);

				// Third-level (user) nodes get image index 10, which is beyond the four images, so
				// no icon is drawn; OnDrawNode also uses ImageIndex >= image count to decide when
				// to draw their dotted connector.
				for (int i = 0; i < Nodes.Count; i++) {
					for (int b = 0; b < Nodes[i].Nodes.Count; b++) {
						for (int j = 0; j < Nodes[i].Nodes[b].Nodes.Count; j++) {
							Nodes[i].Nodes[b].Nodes[j].ImageIndex = 10;
							Nodes[i].Nodes[b].Nodes[j].SelectedImageIndex = 10;
						}
					}
				}
			} else {
				ImageList = null;
			}
		}

		/// <summary>
		/// Clears the users under every second-level node, then, if the user list option is on,
		/// refills only channel nodes from each channel's Users table through AddUser. That way
		/// turning the option off empties the lists, and turning it on rebuilds them in the current
		/// sort order.
		/// </summary>
		public void ToggleUserlist() {
			for (int i = 0; i < Nodes.Count; i++) {
				for (int j = 0; j < Nodes[i].Nodes.Count; j++) {
					Nodes[i].Nodes[j].Nodes.Clear();
				}
			}
			if (!Options.SidebarShowUserlist) {
				return;
			}
			for (int i = 0; i < Nodes.Count; i++) {
				for (int j = 0; j < Nodes[i].Nodes.Count; j++) {
					if (Tools.IsChan(Nodes[i].Nodes[j].Name)) {
						ChannelControl ch = mainForm.GetChannel(Nodes[i].Nodes[j].Name);
						if (ch != null) {
							foreach (string nick in ch.Users.Keys) {
								User u = ch.Users[nick];
								if (u != null) {
									// The channel key is built as name¦server, the same form
									// AddUser splits to find the server node and then the channel
									// node.
									AddUser(ch.Name + '¦' + ch.Server, u.ChannelNick, ch.Prefix);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds a node for a window
		/// </summary>
		/// <param name="name">Node ID</param>
		/// <param name="server">The Network</param>
		/// <param name="text">Text of node</param>
		public void Add(string name, string server, string text) {
			// A node is only created when name, server and text are all non-empty.
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(server) || string.IsNullOrEmpty(text)) {
				return;
			}
			// Text is drawn with TextRenderer, which treats a single '&' as a mnemonic marker, so
			// each '&' is doubled to display literally; the window key below undoes this before
			// matching saved layouts.
			text = text.Replace("&", "&&");
			name = name.ToLower();
			server = server.ToLower();
			var node = new TreeNode {Text = text, ToolTipText = text, Name = name};
			bool expand = false;
			// Tool windows are keyed by their own name; other windows by network name plus '|'
			// plus the lower-case display text, which must match the keys stored in
			// Options.SavedWindows.
			string windowKey = Tools.IsTool(name) ? name : mainForm.ServerControl.GetNetworkName(server) + "|" + text.Replace("&&", "&").ToLower();
			if (Options.SavedWindows.ContainsKey(windowKey.ToLower())) {
				string windowLayout = Options.SavedWindows[windowKey.ToLower()];
				var windowOptions = windowLayout.Split('|');
				// Field 6 of the saved '|'-separated layout decides whether the node starts
				// expanded; the flag is stored in node.Tag and read as a bool by later expand
				// checks here and in AddUser.
				expand = windowOptions[6] == "true";
			}
			if (Tools.IsServ(name)) {
				node.ImageIndex = 0;
				node.ForeColor = (Color)Options.Colors[59];
			} else if (Tools.IsTool(name)) {
				node.ImageIndex = 3;
				node.ForeColor = (Color)Options.Colors[61];
			} else if (Tools.IsPriv(name)) {
				node.ImageIndex = 2;
				node.ForeColor = (Color)Options.Colors[60];
			} else {
				node.ImageIndex = 1;
				node.ForeColor = (Color)Options.Colors[62];
			}
			node.SelectedImageIndex = node.ImageIndex;
			node.Tag = expand;
			// Servers and tools go to the root. Channels and queries go under their server node
			// when it exists, and otherwise fall back to the root.
			TreeNodeCollection tnc = Nodes;
			if (Tools.IsChan(name) || Tools.IsPriv(name)) {
				if (Nodes.ContainsKey(server)) {
					tnc = Nodes[server].Nodes;
				}
			}
			bool done = false;
			int lastChan = -1;
			int lastQuery = -1;
			int lastSelected = -1;
			int serverNode = -1;
			bool isChan = Tools.IsChan(name);
			bool isQuery = Tools.IsPriv(name);
			if (isChan || isQuery) {
				// Sort order 0 keeps channels sorted before queries, each group alphabetical. For
				// example, with channels #a and #c present, adding #b stops at #c (since "#c" >
				// "#b") and inserts before it. A channel later than every channel goes after the
				// last one, so it stays ahead of the queries. Any other sort order simply appends.
				if (Options.WindowSortOrder == 0) {
					for (int i = 0; i < tnc.Count; i++) {
						if (tnc[i].Name == server) {
							serverNode = i;
						}
						// Only nodes whose name contains the server string take part. Nodes named
						// "sep¦" followed by anything are skipped as channel comparison points but
						// still update lastSelected.
						if (tnc[i].Name.IndexOf(server) > -1) {
							if (Tools.IsPriv(tnc[i].Name) && lastQuery == -1) {
								lastQuery = i;
							}
							lastSelected = i;
							if (Tools.IsChan(tnc[i].Name) && !tnc[i].Name.StartsWith("sep" + '¦')) {
								if (isChan) {
									if (string.Compare(tnc[i].Text.ToLower(), text.ToLower()) > 0) {
										tnc.Insert(i, node);
										done = true;
										break;
									}
								}
								lastChan = i;
							} else if (Tools.IsPriv(tnc[i].Name)) {
								if (isQuery && string.Compare(tnc[i].Text.ToLower(), text.ToLower()) > 0) {
									tnc.Insert(i, node);
									done = true;
									break;
								}
							}
						}
					}
					if (!done) {
						if (isChan) {
							if (lastChan > -1) {
								tnc.Insert(lastChan + 1, node);
							} else {
								// No channel seen: insert just after the entry named exactly as
								// the server, or at index 0 when none exists, as is the case when
								// tnc is already the server's child list.
								tnc.Insert(serverNode + 1, node);
							}
						} else if (lastSelected > -1) {
							// A query later than every existing query goes after the last matching
							// node.
							tnc.Insert(lastSelected + 1, node);
						} else if (lastSelected == -1) {
							tnc.Insert(serverNode + 1, node);
						} else {
							tnc.Insert(serverNode + 1, node);
						}
					}
				} else {
					tnc.Add(node);
				}
			} else {
				tnc.Add(node);
			}
			// When this is the parent's first child and the parent was saved as expanded, the
			// parent is expanded now; before any child existed there was nothing to expand.
			if (node.Parent != null && node.Parent.Nodes.Count == 1 && (bool) node.Parent.Tag) {
				node.Parent.ExpandAll();
			}
			if ((bool)node.Tag) {
				node.Expand();
			}
		}

		/// <summary>
		/// Changes only the node's key (Name), not its displayed text; nothing happens for empty
		/// arguments, unknown keys or while the main form is closing.
		/// </summary>
		public void Rename(string from, string to) {
			if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to)) {
				return;
			}
			string[] fromSplit = from.Split('¦');
			TreeNodeCollection nodes = Nodes;
			if (fromSplit.Length == 2 && nodes.ContainsKey(fromSplit[1])) {
				nodes = nodes[fromSplit[1]].Nodes;
			}
			if (nodes.ContainsKey(from) && !MainForm.Isclosing) {
				nodes[from].Name = to;
			}
		}

		/// <summary>
		/// Replaces the visible text and tooltip of the node with the given key, doubling '&amp;'
		/// as in Add.
		/// </summary>
		public void ChangeText(string name, string text) {
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(text)) {
				return;
			}
			var nameSplit = name.Split('¦');
			TreeNodeCollection nodes = Nodes;
			if (nameSplit.Length == 2 && nodes.ContainsKey(nameSplit[1])) {
				nodes = nodes[nameSplit[1]].Nodes;
			}
			if (!nodes.ContainsKey(name) || MainForm.Isclosing) {
				return;
			}
			var node = nodes[name];
			if (node != null && !MainForm.Isclosing) {
				node.Text = text.Replace("&", "&&");
				node.ToolTipText = text.Replace("&", "&&");
			}
		}

		/// <summary>
		/// Removes the node with the given key together with its children; skipped while the main
		/// form is closing or being disposed.
		/// </summary>
		public void RemoveNode(string name) {
			if (string.IsNullOrEmpty(name)) {
				return;
			}
			string[] nameSplit = name.Split('¦');
			TreeNodeCollection nodes = Nodes;
			if (nameSplit.Length == 2 && nodes.ContainsKey(nameSplit[1])) {
				nodes = nodes[nameSplit[1]].Nodes;
			}
			if (!nodes.ContainsKey(name) || MainForm.Isclosing) {
				return;
			}
			TreeNode node = nodes[name];
			if (node != null && !MainForm.Isclosing && !mainForm.Disposing) {
				node.Remove();
			}
		}

		/// <summary>
		/// Empties a channel's user list. The key must split into exactly two parts on '¦', and the
		/// server and channel nodes must both exist.
		/// </summary>
		public void ClearUsers(string channel) {
			if (string.IsNullOrEmpty(channel)) {
				return;
			}
			string[] channelSplit = channel.Split('¦');
			if (channelSplit.Length != 2 || !Nodes.ContainsKey(channelSplit[1])) {
				return;
			}
			TreeNodeCollection nodes = Nodes[channelSplit[1]].Nodes;
			if (!nodes.ContainsKey(channel)) {
				return;
			}
			nodes = nodes[channel].Nodes;
			if (!MainForm.Isclosing) {
				nodes.Clear();
			}
		}

		/// <summary>
		/// Removes one user by key. If the server exists but the channel key does not, the lookup
		/// stays on the server's child list, so RemoveByKey runs there instead.
		/// </summary>
		public void RemoveUser(string channel, string nick) {
			if (string.IsNullOrEmpty(channel)) {
				return;
			}
			string[] channelSplit = channel.Split('¦');
			TreeNodeCollection nodes = null;
			if (channelSplit.Length == 2 && Nodes.ContainsKey(channelSplit[1])) {
				nodes = Nodes[channelSplit[1]].Nodes;
				if (nodes.ContainsKey(channel)) {
					nodes = nodes[channel].Nodes;
				}
			}
			if (nodes == null || MainForm.Isclosing) {
				return;
			}
			nodes.RemoveByKey(nick);
		}

		/// <summary>
		/// Selects the node for the given key. Selection set in code raises AfterSelect with an
		/// action other than mouse or keyboard, which ChangeNode ignores, so focusing here does not
		/// switch windows again.
		/// </summary>
		public void ChangeFocus(string name) {
			if (string.IsNullOrEmpty(name)) {
				return;
			}
			string[] nameSplit = name.Split('¦');
			TreeNodeCollection tnc = Nodes;
			if (nameSplit.Length == 2 && tnc.ContainsKey(nameSplit[1])) {
				tnc = tnc[nameSplit[1]].Nodes;
			}
			if (!tnc.ContainsKey(name) || MainForm.Isclosing) {
				return;
			}
			TreeNode node = tnc[name];
			if (node == null || MainForm.Isclosing) {
				return;
			}
			if (SelectedNode == node) {
				return;
			}
			SelectedNode = node;
			// With channel follow on, only the focused second-level node is fully expanded and
			// every other second-level node is collapsed, so just one user list stays open.
			if (!Options.SidebarChanFollow) {
				return;
			}
			for (int i = 0; i < Nodes.Count; i++) {
				for (int j = 0; j < Nodes[i].Nodes.Count; j++) {
					if (Nodes[i].Nodes[j] == node) {
						Nodes[i].Nodes[j].ExpandAll();
					} else {
						Nodes[i].Nodes[j].Collapse();
					}
				}
			}
		}

		/// <summary>
		/// Inserts a user under a channel node, keyed by the nick with its mode prefix. Duplicate
		/// nicks are ignored, and nothing is added unless the user list option is on and prefix is
		/// non-empty.
		/// </summary>
		public void AddUser(string channel, string nick, string prefix) {
			if (string.IsNullOrEmpty(channel) || string.IsNullOrEmpty(prefix)) {
				return;
			}
			if (!Options.SidebarShowUserlist) {
				return;
			}

			string[] channelSplit = channel.Split('¦');
			TreeNodeCollection nodes = null;
			TreeNode channelNode = null;
			if (channelSplit.Length == 2 && Nodes.ContainsKey(channelSplit[1])) {
				nodes = Nodes[channelSplit[1]].Nodes;
				if (nodes.ContainsKey(channel)) {
					channelNode = nodes[channel];
					nodes = nodes[channel].Nodes;
				}
			}
			if (nodes == null || MainForm.Isclosing) {
				return;
			}
			if (nodes.ContainsKey(nick)) {
				return;
			}

			bool done = false;
			int iPrefix = -1;
			string realNick = nick;
			char[] prefixChar = prefix.ToCharArray();
			// The prefix is scanned from its last character back, and the first match sets iPrefix
			// and strips one character for realNick. Later characters in the prefix string rank
			// higher.
			for (int i = unchecked(prefixChar.Length - 1); i > -1; i--) {
				if (nick.StartsWith(prefixChar[i].ToString())) {
					realNick = nick.Substring(1, nick.Length - 1);
					iPrefix = i;
					break;
				}
			}
			switch (Options.UserlistSort) {
				// Sort 0 groups users by rank, highest first, alphabetical within a rank. With
				// prefix "+%@" and existing [@al, +bo, cy], adding %dan (rank 1): @al has rank 2
				// and is skipped, +bo has rank 0 < 1, so %dan goes at index 1. An unprefixed nick
				// is placed only among unprefixed nodes.
				case 0:
					for (int i = 0; i < nodes.Count; i++) {
						int iTxtPre = -1;
						for (int j = 0; j < prefixChar.Length; j++) {
							if (nodes[i].Name.StartsWith(prefixChar[j].ToString())) {
								iTxtPre = j;
								break;
							}
						}
						if (iPrefix > -1) {
							if (iTxtPre == -1) {
								nodes.Insert(i, nick, nick.Replace("&", "&&"), 10, 10);
								done = true;
							} else if (iTxtPre == iPrefix) {
								if (string.Compare(nodes[i].Name.ToLower(), nick.ToLower()) > 0) {
									nodes.Insert(i, nick, nick.Replace("&", "&&"), 10, 10);
									done = true;
								}
							} else if (iTxtPre < iPrefix) {
								nodes.Insert(i, nick, nick.Replace("&", "&&"), 10, 10);
								done = true;
							}
						} else {
							if (iTxtPre == -1) {
								if (string.Compare(nodes[i].Name.ToLower(), nick.ToLower()) > 0) {
									nodes.Insert(i, nick, nick.Replace("&", "&&"), 10, 10);
									done = true;
								}
							}
						}
						if (done) {
							break;
						}
					}
					break;
				// Sort 1 ignores rank: one prefix character is stripped from each existing name
				// and compared with realNick, so +bo sorts between al and cy.
				case 1:
					for (int i = 0; i < nodes.Count; i++) {
						string user = nodes[i].Name;
						for (int j = 0; j < prefixChar.Length; j++) {
							if (user.StartsWith(prefixChar[j].ToString())) {
								user = user.Substring(1, user.Length - 1);
								break;
							}
						}
						if (string.Compare(user.ToLower(), realNick.ToLower()) > 0) {
							nodes.Insert(i, nick, nick.Replace("&", "&&"), 10, 10);
							done = true;
							break;
						}
					}
					break;
			}
			// No earlier position was found (or the sort value is neither 0 nor 1), so the user is
			// appended; when called off the UI thread the append is marshalled through
			// mainForm.Invoke.
			if (!done) {
				if (mainForm.InvokeRequired) {
					mainForm.Invoke((MethodInvoker) delegate { nodes.Add(nick, nick.Replace("&", "&&"), 10, 10); });
				} else {
					nodes.Add(nick, nick.Replace("&", "&&"), 10, 10);
				}
			}
			// Mirrors Add: the first user under a channel saved as expanded opens the channel
			// node.
			if (channelNode != null && channelNode.Nodes.Count == 1 && (bool)channelNode.Tag) {
				channelNode.Expand();
			}
		}

		/// <summary>
		/// Server and tool nodes are looked up only at the root; other keys use the name¦server
		/// lookup.
		/// </summary>
		public void SetColor(Color color, string node) {
			if (string.IsNullOrEmpty(node)) {
				return;
			}
			if (Tools.IsServ(node) || Tools.IsTool(node)) {
				if (Nodes.ContainsKey(node)) {
					Nodes[node].ForeColor = color;
				}
				return;
			}
			string[] nodeSplit = node.Split('¦');
			TreeNodeCollection nodes = Nodes;
			if (nodeSplit.Length == 2 && nodes.ContainsKey(nodeSplit[1])) {
				nodes = nodes[nodeSplit[1]].Nodes;
			}
			if (nodes.ContainsKey(node) && !MainForm.Isclosing) {
				TreeNode n = nodes[node];
				if (n != null) {
					n.ForeColor = color;
				}
			}

		}

		/// <summary>
		/// Paints labels for owner-drawn text. User nodes (third level) get a background box, then
		/// a mode prefix in its own font and colour followed by the nick. Other nodes get a font by
		/// kind and their ForeColor. Every colour comes from Options.Colors, and the selected node
		/// always uses the selection colours.
		/// </summary>
		protected override void OnDrawNode(DrawTreeNodeEventArgs e) {
			if (e == null || !e.Node.IsVisible) {
				return;
			}
			string text = e.Node.Text;
			bool isSelected = e.Node == SelectedNode;
			Font font;
			// On Win32 text is drawn through a graphics created from the window handle rather than
			// the event's graphics; it is disposed once drawing is done.
			Graphics gg = MainForm.IsWin32 ? Graphics.FromHwnd(Handle) : e.Graphics;
			// User nodes: the prefix characters come from the server found via the grandparent
			// node's name, falling back to "+%@" when no server is found.
			if (e.Node.Parent != null && e.Node.Parent.Parent != null) {
				string myNick = string.Empty;
				char[] prefix = "+%@".ToCharArray();
				Server server = mainForm.ServerControl.GetServer(e.Node.Parent.Parent.Name);
				if (server != null) {
					prefix = server.UserPrefix.ToCharArray();
					myNick = server.Nick;
				}
				for (int i = 0; i < prefix.Length; i++) {
					if (text.StartsWith(prefix[i].ToString())) {
						text = text.Substring(1);
						break;
					}
				}
				// The nick with one prefix character removed is compared case-insensitively with
				// the server's current nick to pick the self font and colours.
				bool self = string.Compare(text, myNick, true) == 0;
				if (self) {
					font = new Font(Options.SidebarFont, Options.SidebarFontSize, Tools.FormatFont(Options.SideBarwy));
				} else {
					font = new Font(Options.SidebarFont, Options.SidebarFontSize, Tools.FormatFont(Options.SideBarwn));
					// Scanned from the end like AddUser, so with "+%@" a leading '@' (index 2 or
					// higher) gets the SideBarwco font, '%' SideBarwho and '+' SideBarwv.
					for (int i = unchecked(prefix.Length - 1); i > -1; i--) {
						if (e.Node.Text.StartsWith(prefix[i].ToString())) {
							if (i >= 2) {
								font = new Font(Options.SidebarFont, Options.SidebarFontSize, Tools.FormatFont(Options.SideBarwco));
								break;
							} else if (i == 1) {
								font = new Font(Options.SidebarFont, Options.SidebarFontSize, Tools.FormatFont(Options.SideBarwho));
								break;
							} else if (i == 0) {
								font = new Font(Options.SidebarFont, Options.SidebarFontSize, Tools.FormatFont(Options.SideBarwv));
								break;
							} else {
								break;
							}
						}
					}
				}
				// Draws the dotted connector only for nodes whose image index is outside the image
				// list. For example, Bounds.Left 60 and icon width 16 give midpoint (60-4-16)/2 =
				// 20 and a horizontal line from x 2 to 18.
				if (ShowLines && ImageList != null && e.Node.ImageIndex >= ImageList.Images.Count) {
					int iconwidth = ImageList.ImageSize.Width;
					int midpoint = (e.Node.Bounds.Left - SpaceIl - iconwidth) / 2;
					int halfheight = (e.Node.Bounds.Top + e.Node.Bounds.Bottom) / 2;
					using (var p = new Pen(LineColor, 1)) {
						p.DashStyle = DashStyle.Dot;
						e.Graphics.DrawLine(p, (midpoint - iconwidth) / 2, halfheight, (midpoint + iconwidth) / 2, halfheight);
						if (!CheckBoxes && e.Node.IsExpanded) {
							e.Graphics.DrawLine(p, midpoint, halfheight, midpoint, (halfheight + iconwidth) / 2);
						}
					}
				}
				Size byteSize = TextRenderer.MeasureText(e.Node.Text, font);
				// The background box is only as wide as the measured text plus 2 pixels, not the
				// full row.
				var rOuter = new Rectangle(e.Bounds.X - 1, e.Bounds.Y, byteSize.Width + 2, e.Bounds.Height);
				using (var bb = new SolidBrush(isSelected ? (Color) Options.Colors[66] : (Color) Options.Colors[58])) {
					e.Graphics.FillRectangle(bb, rOuter);
				}
				var grayfont = new Font(Options.SidebarFont, Options.SidebarFontSize, Tools.FormatFont(Options.SideBarwpr));
				var done = false;
				for (int i = 0; i < prefix.Length; i++) {
					if (e.Node.Text.StartsWith(prefix[i].ToString())) {
						Size pSize = TextRenderer.MeasureText(prefix[i].ToString(), font);
						if (i >= 2) {
							done = true;
							if (!Options.StripSidebarPrefix) {
								gg.DrawString(prefix[i].ToString(), grayfont, new SolidBrush(isSelected ? (Color) Options.Colors[67] : self && !Options.UserListYouFollow ? (Color) Options.Colors[68] : (Color) Options.Colors[73]), rOuter.X, rOuter.Y);
								// AddUser doubles '&', so a user "&bob" has node text "&&bob";
								// Substring(2) skips both characters to draw "bob".
								if (string.Compare(prefix[i].ToString(), "&") == 0) {
									gg.DrawString(e.Node.Text.Substring(2), font, new SolidBrush(isSelected ? (Color) Options.Colors[67] : self ? (Color) Options.Colors[68] : (Color) Options.Colors[70]), rOuter.X + pSize.Width, rOuter.Y);
								} else {
									gg.DrawString(e.Node.Text.Substring(1), font, new SolidBrush(isSelected ? (Color) Options.Colors[67] : self ? (Color) Options.Colors[68] : (Color) Options.Colors[70]), rOuter.X + pSize.Width - 7, rOuter.Y);
								}
							} else {
								// With prefix stripping on, no prefix is drawn; the text after the
								// first character fills the box.
								gg.DrawString(e.Node.Text.Substring(1), font, new SolidBrush(isSelected ? (Color) Options.Colors[67] : self ? (Color) Options.Colors[68] : (Color) Options.Colors[70]), rOuter);
							}
						} else if (i == 1) {
							done = true;
							if (!Options.StripSidebarPrefix) {
								gg.DrawString(prefix[i].ToString(), grayfont, new SolidBrush(isSelected ? (Color) Options.Colors[67] : self && !Options.UserListYouFollow ? (Color) Options.Colors[68] : (Color) Options.Colors[74]), rOuter.X, rOuter.Y);
								gg.DrawString(e.Node.Text.Substring(1), font, new SolidBrush(isSelected ? (Color) Options.Colors[67] : self ? (Color) Options.Colors[68] : (Color) Options.Colors[71]), rOuter.X + pSize.Width - 7, rOuter.Y);
							} else {
								gg.DrawString(e.Node.Text.Substring(1), font, new SolidBrush(isSelected ? (Color) Options.Colors[67] : self ? (Color) Options.Colors[68] : (Color) Options.Colors[71]), rOuter);
							}
						} else if (i == 0) {
							done = true;
							if (!Options.StripSidebarPrefix) {
								gg.DrawString(prefix[i].ToString(), grayfont, new SolidBrush(isSelected ? (Color) Options.Colors[67] : self && !Options.UserListYouFollow ? (Color) Options.Colors[68] : (Color) Options.Colors[75]), rOuter.X, rOuter.Y);
								gg.DrawString(e.Node.Text.Substring(1), font, new SolidBrush(isSelected ? (Color) Options.Colors[67] : self ? (Color) Options.Colors[68] : (Color) Options.Colors[72]), rOuter.X + pSize.Width - 7, rOuter.Y);
							} else {
								gg.DrawString(e.Node.Text.Substring(1), font, new SolidBrush(isSelected ? (Color) Options.Colors[67] : self ? (Color) Options.Colors[68] : (Color) Options.Colors[72]), rOuter);
							}
						}
					}
				}
				// No prefix matched, so the whole text is drawn in the plain user colour (or the
				// self or selection colour).
				if (!done) {
					gg.DrawString(e.Node.Text, font, new SolidBrush(isSelected ? (Color) Options.Colors[67] : self ? (Color) Options.Colors[68] : (Color) Options.Colors[69]), rOuter);
				}
			} else {
				// Non-user nodes: tools, root (server) nodes, queries and channels each get their
				// own font style option.
				if (Tools.IsTool(e.Node.Name)) {
					font = new Font(Options.SidebarFont, Options.SidebarFontSize, Tools.FormatFont(Options.SideBarwt));
				} else if (e.Node.Parent == null) {
					font = new Font(Options.SidebarFont, Options.SidebarFontSize, Tools.FormatFont(Options.SideBarws));
				} else if (Tools.IsPriv(e.Node.Name)) {
					font = new Font(Options.SidebarFont, Options.SidebarFontSize, Tools.FormatFont(Options.SideBarwp));
				} else {
					font = new Font(Options.SidebarFont, Options.SidebarFontSize, Tools.FormatFont(Options.SideBarwc));
				}
				Size byteSize = TextRenderer.MeasureText(e.Node.Text, font);
				var rOuter = new Rectangle(e.Bounds.X - 1, e.Bounds.Y, byteSize.Width + 2, e.Bounds.Height);
				var bb = new SolidBrush(isSelected ? (Color) Options.Colors[66] : (Color) Options.Colors[58]);
				e.Graphics.FillRectangle(bb, rOuter);
				bb.Dispose();
				TextRenderer.DrawText(gg, e.Node.Text, font, rOuter, isSelected ? (Color) Options.Colors[67] : e.Node.ForeColor, TextFormatFlags.Default);
			}
			font.Dispose();
			if (MainForm.IsWin32) {
				gg.Dispose();
			}
			// The graphics created from the window handle is disposed only on Win32, since
			// otherwise gg is the event's own graphics.
			base.OnDrawNode(e);
		}

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m) {
			switch (m.Msg) {
				case 20: // WM_ERASEBKGND
					// The message number is changed to 0 before forwarding, so the base control
					// never erases the background; the owner drawing and double buffering then
					// paint without a blank flash.
					m.Msg = 0;
					base.WndProc(ref m);
					break;
				case 32: // WM_SETCURSOR
					base.WndProc(ref m);
					// A pending openNode is acted on here: the window is switched, follow-mode
					// expansion is applied as in ChangeFocus, and openNode is cleared so it fires
					// once.
					if (!string.IsNullOrEmpty(openNode)) {
						mainForm.WindowControl.ChangeWindow(openNode, EventArgs.Empty);
						if (Options.SidebarChanFollow) {
							for (int i = 0; i < Nodes.Count; i++) {
								for (int j = 0; j < Nodes[i].Nodes.Count; j++) {
									if (Nodes[i].Nodes[j].Name == openNode) {
										Nodes[i].Nodes[j].ExpandAll();
									} else {
										Nodes[i].Nodes[j].Collapse();
									}
								}
							}
						}
						openNode = string.Empty;
					}
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// When no menu is open, captures the mouse and starts a resize if the press is in the
		/// strip along the inner edge for the dock side: bottom 14 px for Top, top 10 px for
		/// Bottom, right 17 px for Left, left 10 px for Right.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			if (contextMenu == null) {
				Capture = true;
				if (Dock == DockStyle.Top && e.Y > ClientRectangle.Bottom - 14) {
					resize = true;
				} else if (Dock == DockStyle.Bottom && e.Y > -1 && e.Y < 10) {
					resize = true;
				} else if (Dock == DockStyle.Left && e.X > ClientRectangle.Right - 17) {
					resize = true;
				} else if (Dock == DockStyle.Right && e.X > -1 && e.X < 10) {
					resize = true;
				} else {
					resize = false;
				}
				pointStart = pointLast = PointToScreen(new Point(e.X, e.Y));
				size = ClientSize;
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			// The node under the cursor is selected only while its menu is shown, and the earlier
			// selection is restored after Show returns; clearing contextMenu re-enables resize and
			// drag handling.
			if (e.Button == MouseButtons.Right) {
				var p = new Point(e.X, e.Y);
				TreeNode tn = GetNodeAt(p);
				GenerateMenu(tn);
				if (contextMenu != null) {
					TreeNode topNode = SelectedNode;
					SelectedNode = tn;
					contextMenu.Show(this, p);
					contextMenu = null;
					SelectedNode = topNode;
				}
			} else {
				// After a resize drag the current Width is saved under CONF_sidebarw, whatever the
				// dock side.
				if (resize) {
					Options.ToggleOption("CONF_sidebarw", Width.ToString(CultureInfo.InvariantCulture), string.Empty, string.Empty);
				}
				Capture = false;
			}
			Cursor = Cursors.Default;
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			if (contextMenu == null) {
				// The resize cursor appears over the same strips used in OnMouseDown, widened by
				// the scroll bar size when that bar is visible.
				if (Dock == DockStyle.Top && e.Y > ClientRectangle.Bottom - 14 - (IsHScrollBarVisible() ? SystemInformation.HorizontalScrollBarHeight : 0)) {
					Cursor = Cursors.HSplit;
				} else if (Dock == DockStyle.Bottom && e.Y > -1 && e.Y < 10 + (IsHScrollBarVisible() ? SystemInformation.VerticalScrollBarWidth : 0)) {
					Cursor = Cursors.HSplit;
				} else if (Dock == DockStyle.Left && e.X > ClientRectangle.Right - 17 - (IsVScrollBarVisible() ? SystemInformation.HorizontalScrollBarHeight : 0)) {
					Cursor = Cursors.VSplit;
				} else if (Dock == DockStyle.Right && e.X > -1 && e.X < 10 + (IsVScrollBarVisible() ? SystemInformation.VerticalScrollBarWidth : 0)) {
					Cursor = Cursors.VSplit;
				} else {
					Cursor = Cursors.Default;
				}
				if (Capture && resize) {
					Point point = PointToScreen(new Point(e.X, e.Y));
					if (point != pointLast) {
						pointLast = point;
						// Offsets are from the mouse-down point. For example, with Dock Left, a
						// saved width of 150 and a drag from screen x 300 to 340, dx is 40 and the
						// width becomes 190. A result of 0 or less is not applied.
						int dx = pointLast.X - pointStart.X;
						int dy = pointLast.Y - pointStart.Y;
						if (Dock == DockStyle.Top && size.Height + dy > 0) {
							ClientSize = new Size(size.Width, size.Height + dy);
						} else if (Dock == DockStyle.Bottom && size.Height - dy > 0) {
							ClientSize = new Size(size.Width, size.Height - dy);
						} else if (Dock == DockStyle.Left && size.Width + dx > 0) {
							ClientSize = new Size(size.Width + dx, size.Height);
						} else if (Dock == DockStyle.Right && size.Width - dx > 0) {
							ClientSize = new Size(size.Width - dx, size.Height);
						}
						Parent.Refresh();
					}
				}
			}
			base.OnMouseMove(e);
		}

		/// <summary>
		/// Builds the menu for a right-clicked node into contextMenu. Root and channel-level nodes
		/// that have a form get window commands, with restore, minimize and maximize disabled when
		/// they match the form's state. Users get the user menu built from their channel. Expand
		/// all, collapse all and hide sidebar are always appended, after a separator when another
		/// menu exists.
		/// </summary>
		private void GenerateMenu(TreeNode tn) {
			contextMenu = null;
			if (tn != null) {
				if (tn.Parent == null || tn.Parent.Parent == null) {
					Form f = mainForm.WindowControl.GetFormWindow(tn.Name);
					if (f != null) {
						var mi0 = new MenuItem {Name = tn.Name, Text = Language.Restore, Tag = "restore"};
						mi0.Click += mainForm.WindowControl.ParseDockMenu;
						if (f.WindowState == FormWindowState.Normal && f.Visible) {
							mi0.Enabled = false;
						}
						var mi1 = new MenuItem {Name = tn.Name, Text = Language.Minimize, Tag = "minimize"};
						mi1.Click += mainForm.WindowControl.ParseDockMenu;
						if (f.WindowState == FormWindowState.Minimized || !f.Visible) {
							mi1.Enabled = false;
						}
						var mi2 = new MenuItem {Name = tn.Name, Text = Language.Maximize, Tag = "maximize"};
						mi2.Click += mainForm.WindowControl.ParseDockMenu;
						if (f.WindowState == FormWindowState.Maximized && f.Visible) {
							mi2.Enabled = false;
						}
						var mi3 = new MenuItem {Name = tn.Name, Text = "-"};
						var mi4 = new MenuItem {Name = tn.Name, Text = Language.Previous, Tag = "prev"};
						mi4.Click += mainForm.WindowControl.ParseDockMenu;
						var mi5 = new MenuItem {Name = tn.Name, Text = Language.Next, Tag = "next"};
						mi5.Click += mainForm.WindowControl.ParseDockMenu;
						var mi6 = new MenuItem {Name = tn.Name, Text = "-"};
						var mi7 = new MenuItem {Name = tn.Name, Text = Language.ClearQuerys, Tag = "clearquerys"};
						mi7.Click += mainForm.WindowControl.ParseDockMenu;
						var mi8 = new MenuItem {Name = tn.Name, Text = Language.Rejoin, Tag = "rejoin"};
						mi8.Click += mainForm.WindowControl.ParseDockMenu;
						var mi9 = new MenuItem {Name = tn.Name, Text = f.MdiParent == null ? Language.Dock : Language.Undock, Tag = "dock"};
						mi9.Click += mainForm.WindowControl.ParseDockMenu;
						var mi10 = new MenuItem {Name = tn.Name, Text = "-"};
						var mi11 = new MenuItem {Name = tn.Name, Text = Language.Close, Tag = "close"};
						mi11.Click += mainForm.WindowControl.ParseDockMenu;
						var cm = new ContextMenu();
						// Rejoin is offered only for non-tool nodes whose form is a channel; clear
						// queries is placed after dock in both orders.
						if (!Tools.IsTool(tn.Name) && Tools.IsChan(f.Name)) {
							cm.MenuItems.AddRange(new[] {mi0, mi1, mi2, mi3, mi4, mi5, mi6, mi8, mi9, mi10, mi7, mi11});
							cm.Name = "Menu";
						} else {
							cm.MenuItems.AddRange(new[] {mi0, mi1, mi2, mi3, mi4, mi5, mi6, mi9, mi10, mi7, mi11});
							cm.Name = "Menu";
						}
						contextMenu = cm;
					}
				} else {
					//users
					string nick = tn.Name;
					string serverId = Tools.GetServer(tn.Parent.Parent.Name);
					char[] prefix = mainForm.ServerControl.GetPrefix(serverId);
					// The prefix list comes from the server id derived from the channel's parent
					// node; one leading prefix character is removed so the user menu gets the bare
					// nick.
					for (int i = 0; i < prefix.Length; i++) {
						if (nick.StartsWith(prefix[i].ToString())) {
							nick = nick.Substring(1);
							break;
						}
					}
					contextMenu = mainForm.WindowControl.BuildUserMenu(tn.Parent.Name, nick, false, true);
				}
			}
			var mi = new MenuItem {Name = "Menu1", Text = Language.ExpandAll, Tag = "expandall"};
			mi.Click += mainForm.WindowControl.ParseDockMenu;
			var miCollapse = new MenuItem {Name = "Menu2", Text = Language.CollapseAll, Tag = "collapsall"};
			miCollapse.Click += mainForm.WindowControl.ParseDockMenu;
			var miHide = new MenuItem {Name = "Menu3", Text = Language.HideSidebar, Tag = "hidesidebar"};
			miHide.Click += mainForm.WindowControl.ParseDockMenu;
			if (contextMenu == null) {
				var cm = new ContextMenu();
				cm.MenuItems.AddRange(new[] {mi, miCollapse, miHide});
				contextMenu = cm;
			} else {
				contextMenu.MenuItems.AddRange(new[] {new MenuItem("-"), mi, miCollapse, miHide});
			}
		}

		/// <summary>
		/// Accepts a move only for drag data in the sidebar's own format, and not while a menu is
		/// open.
		/// </summary>
		private void SideBarDragOver(object sender, DragEventArgs e) {
			if (contextMenu != null || !e.Data.GetDataPresent("AdiIRC.sidebar", false)) {
				return;
			}
			e.Effect = DragDropEffects.Move;
		}

		private bool IsVScrollBarVisible() {
			// Reads the window style (-16 is GWL_STYLE) and tests the WS_VSCROLL bit;
			// IsHScrollBarVisible tests WS_HSCROLL the same way.
			int nStyle = NativeMethods.GetWindowLong(Handle, -16);
			return (nStyle & 0x200000) != 0;
		}

		private bool IsHScrollBarVisible() {
			int nStyle = NativeMethods.GetWindowLong(Handle, -16);
			return (nStyle & 0x100000) != 0;
		}

		/// <summary>
		/// Clicking the already selected node raises no AfterSelect, so a single left click on it
		/// (at x beyond 35) queues that node in openNode to reopen its window.
		/// </summary>
		private void ChangeNodeClick(object sender, MouseEventArgs e) {
			if (e.Location.X <= 35 || e.Clicks != 1 || e.Button != MouseButtons.Left) {
				return;
			}
			TreeNode node = GetNodeAt(e.Location);
			if (node == null || SelectedNode == null) {
				return;
			}
			if (node == SelectedNode) {
				openNode = SelectedNode.Name;
			}
		}

		private void SideBarBeforeSelect(object sender, TreeViewCancelEventArgs e) {
			previousNode = SelectedNode;
		}

		/// <summary>
		/// Reacts only to mouse or keyboard selection, and never to user nodes. Moving from a user
		/// node to its own channel is ignored. A mouse choice is queued in openNode for WndProc,
		/// while a keyboard choice switches the window at once.
		/// </summary>
		private void ChangeNode(object sender, TreeViewEventArgs e) {
			if (e.Action != TreeViewAction.ByMouse && e.Action != TreeViewAction.ByKeyboard) {
				return;
			}
			if (e.Node.Parent != null && e.Node.Parent.Parent != null) {
				return;
			}
			if (previousNode != null && previousNode.Parent != null && previousNode.Parent.Parent != null) {
				if (previousNode.Parent == e.Node) {
					return;
				}
			}
			if (e.Action == TreeViewAction.ByMouse) {
				openNode = e.Node.Name;
			} else {
				mainForm.WindowControl.ChangeWindow(e.Node.Name, EventArgs.Empty);
			}
		}

		private void MainFormResize(object sender, EventArgs e) {
			// On every main form resize the horizontal scroll bar (bar type 0, SB_HORZ) is hidden
			// again.
			NativeMethods.ShowScrollBar(Handle, 0, false);
		}
	}
}
