/*
 * Shows a window for favorite IRC channels, grouped into folders in a tree, where the user can
 * add, edit, delete, join or list names, and stores the list in the [Favorites] section of
 * config.ini. The static LoadFavorites fills GlobalFavoriteList from the startup options. Each
 * window copies that list into its own favoriteItems through LoadItems and builds tree nodes whose
 * Tag is the item, while folder nodes have no Tag. Every edit changes favoriteItems and the tree,
 * then calls SaveFavorites, which replaces GlobalFavoriteList with a sorted copy and rewrites the
 * section. JoinFavorite picks or opens a server and either queues the channel in AutoChannels or
 * joins it at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Options.Networks;
using ZensaLix.Properties;
using ZensaLix.Utils;
using Constants = ZensaLix.Constants;
using Language = ZensaLix.Language;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Each item node sits either at the tree root or one level down under a folder node keyed by
    /// the folder name, so the tree is never deeper than two levels.
    /// </summary>
    internal sealed class FavoriteList : SavedWindow
    {
        /// <summary>
        /// Bound to the "Pop up favorites on connect" checkbox and written to the Misc section only
        /// by CloseButtonClicked.
        /// </summary>
        internal static bool PopupFavorites;
        /// <summary>
        /// Bound to the "Enable join on connect" checkbox and saved together with PopupFavorites in
        /// CloseButtonClicked.
        /// </summary>
        internal static bool AutoJoinFavorites;
        /// <summary>
        /// SaveFavorites replaces this list with a new instance instead of editing it, so code that
        /// keeps a reference to the old list will not see later saves.
        /// </summary>
        internal static List<FavoriteItem> GlobalFavoriteList = new List<FavoriteItem>();
        /// <summary>
        /// The window's working copy of the favorites. It is passed to AddEditFavorite, and it is
        /// the list SaveFavorites receives after every change.
        /// </summary>
        private readonly List<FavoriteItem> favoriteItems = new List<FavoriteItem>();

        /// <summary>
        /// A counter that only grows. It gives each channel node a unique key ("1", "2", …) even
        /// when two favorites share a channel name.
        /// </summary>
        private int keyName;
        /// <summary>
        /// The server this window was opened for, or null. Join, Names and joinButton_Click use its
        /// Name to find a form window, and otherwise fall back to WindowControl.SelectedWindow.
        /// </summary>
        private Server server;

        private IContainer components;
        private CustomButton add;
        private CustomButton edit;
        private CustomButton delete;
        private CustomButton joinButton2;
        private CustomButton names;
        private CustomButton closeButton;
        private CustomTreeview2 customTreeview;
        private Label label1;
        private TextBoxFix channelName;
        private Button joinButton;
        private CustomCheckBox popup;
        private CustomCheckBox autojoin;
        private Label label2;

        /// <summary>
        /// Name is assigned after InitializeComponent because that method sets Name to
        /// "FavoriteList", which would otherwise overwrite the value set here.
        /// </summary>
        internal FavoriteList(Server server)
        {
            this.server = server;
            Owner = Options.Options.MainForm;
            Icon = Icons.MainIcon;
            InitializeComponent();
            Name = "\x0003favorites|";
            LoadSettings(Owner, true);

            // TopMost is worked out each time the window is shown, from the main form's state at
            // that moment rather than at construction.
            Shown += (sender, args) => TopMost = Strings.CheckTopMost(Options.Options.MainForm);

            add.Text = Language.Add;
            edit.Text = Language.Edit;
            delete.Text = Language.Delete;
            joinButton2.Text = Language.Join;
            names.Text = Language.Names;
            closeButton.Text = Language.Close;
            joinButton.Text = Language.Join;
            // The network suffix is added only when a server with a non-empty Network is known.
            // For example, Network "ExampleNet" gives AppTitleName + Favorites + " - ExampleNet".
            Text = Constants.AppTitleName + Language.Favorites +
                    (this.server != null && !string.IsNullOrEmpty(this.server.Network)
                        ? " - " + this.server.Network
                        : "");
            // The typed-channel Join button stays disabled until the TextChanged handler below
            // sees text in the box.
            joinButton.Enabled = false;
            customTreeview.Sorted = true;
            customTreeview.ShowIcons = true;
            customTreeview.OnNodeDoubleClick += CustomTreeViewOnDoubleClick;
            customTreeview.KeyDown += CustomTreeviewOnKeyDown;
            customTreeview.AfterSelect += CustomTreeviewOnAfterSelect;
            // The keys "folder" and "channel" are the ImageKey values set by AddNode and
            // UpdateNode. CustomTreeViewOnDoubleClick tests for "folder" to ignore folder nodes.
            customTreeview.ImageList.Add("folder", Resources.folder.ToBitmap());
            customTreeview.ImageList.Add("channel", Resources.chan.ToBitmap());
            popup.Checked = PopupFavorites;
            autojoin.Checked = AutoJoinFavorites;
            LoadItems();
            // Enter follows the text box. When the box is empty, Enter joins the selected favorite
            // through joinButton2. When it holds text, Enter joins the typed channel through
            // joinButton.
            channelName.TextChanged += (a, b) =>
            {
                AcceptButton = string.IsNullOrEmpty(channelName.Text) ? (IButtonControl)joinButton2 : joinButton;
                joinButton.Enabled = !string.IsNullOrEmpty(channelName.Text);
            };
            // Set here because TextChanged has not fired yet and the box starts empty.
            AcceptButton = joinButton2;

            SetDarkModeColors();
        }

        /// <summary>
        /// Selecting a node only refreshes which buttons are enabled.
        /// </summary>
        private void CustomTreeviewOnAfterSelect(object o, TreebarEventArgs e)
        {
            UpdateButtons();
        }

        internal List<FavoriteItem> FavoriteItems
        {
            get { return favoriteItems; }
        }

        /// <summary>
        /// Clears the main form's reference to this window before the base class closes it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            Options.Options.MainForm.FavoriteList = null;
            base.OnClosing(e);
        }

        #region Static

        //returns a list copied from another
        internal static List<FavoriteItem> CloneList(List<FavoriteItem> favoriteItems)
        {
            // Each entry gets a new FavoriteItem, so the clone does not hold the same item objects
            // as the source list.
            var clonedList = new List<FavoriteItem>();
            for (var f = 0; f < favoriteItems.Count; f++)
            {
                var favoriteItem = new FavoriteItem();
                favoriteItem.Channel = favoriteItems[f].Channel;
                favoriteItem.Description = favoriteItems[f].Description;
                favoriteItem.Folder = favoriteItems[f].Folder;
                favoriteItem.Networks = favoriteItems[f].Networks;
                favoriteItem.Password = favoriteItems[f].Password;
                favoriteItem.Minimize = favoriteItems[f].Minimize;
                favoriteItem.Autojoin = favoriteItems[f].Autojoin;
                clonedList.Add(favoriteItem);
            }
            return clonedList;
        }

        /// <summary>
        /// Finds the first line equal to "[Favorites]" and reads the lines after it, up to the end
        /// of the list, an empty line or the next "[" header. Each kept line needs at least six
        /// comma-separated fields after '='. The field layout matches what SaveFavorites writes.
        /// </summary>
        internal static void LoadFavorites()
        {
            GlobalFavoriteList.Clear();
            for (var i = 0; i < Options.Options.FirstRunOptions.Count; i++)
            {
                // The loop skips everything before the section header. The break at the end means
                // any later [Favorites] section is ignored.
                if (!Options.Options.FirstRunOptions[i].Compare("[Favorites]", true))
                    continue;

                var j = i + 1;
                // A blank line ends the section just as a following "[Section]" header does, so
                // entries after a blank line inside the section are not read.
                while (!(j >= Options.Options.FirstRunOptions.Count || string.IsNullOrEmpty(Options.Options.FirstRunOptions[j])) &&
                    (Options.Options.FirstRunOptions[j][0] != '['))
                {
                    var line = Options.Options.FirstRunOptions[j];
                    // Lines with no '=' or with '=' in the first position are skipped. The "n0"
                    // style key before '=' is not used.
                    var a = Strings.FindFirstChar(line, '=');
                    if (a > 0)
                    {
                        // Quote-aware splitting keeps a quoted "net1,net2" as one field, so the
                        // commas inside it do not create extra fields.
                        var buffer = Strings.SplitQuotes(line.Substring(a + 1, line.Length - a - 1), true, true);
                        // Fields are channel, description, password, networks, autojoin, minimize
                        // and an optional folder. For n0=#help,,,"A,B",1,,"Dev" the networks
                        // become A and B, Autojoin is set from "1", Minimize from "", and Folder
                        // is "Dev".
                        if (buffer.Count > 5)
                        {
                            var favoriteItem = new FavoriteItem
                            {
                                Channel = buffer[0],
                                Description = Strings.NoQt(buffer[1]),
                                Password = buffer[2],
                                Autojoin = Strings.IsBool(buffer[4]),
                                Minimize = Strings.IsBool(buffer[5]),
                                Folder = buffer.Count > 6 ? Strings.NoQt(buffer[6]) : string.Empty
                            };
                            // Empty entries are dropped, each name is trimmed, and repeats are
                            // skipped. For example, "A, A,,B" gives A and B.
                            var networks = Strings.NoQt(buffer[3]).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var network in networks)
                            {
                                var trimmed = network.Trim();
                                if (!favoriteItem.Networks.Contains(trimmed))
                                {
                                    favoriteItem.Networks.Add(trimmed);
                                }
                            }
                            GlobalFavoriteList.Add(favoriteItem);
                        }
                    }
                    j++;
                }
                break;
            }
        }

        /// <summary>
        /// Rebuilds the [Favorites] section from scratch. It reads config.ini, removes the old
        /// section, adds a blank separator line if the file does not already end with one, and then
        /// writes one "nX=" line per favorite in sorted order.
        /// </summary>
        internal static void SaveFavorites(List<FavoriteItem> favoriteItems)
        {
            // The global list becomes a sorted copy. The window's own list and tree order stay as
            // they are.
            GlobalFavoriteList = CloneList(favoriteItems);
            GlobalFavoriteList.Sort(new FavoriteListSort());

            bool readError;
            var list = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out readError);
            Ini.RemIni(list, "Favorites");
            // The check on the last line stops a second blank line being added when the file
            // already ends with an empty line.
            if (list.Count > 0 && !string.IsNullOrEmpty(list[list.Count - 1]))
                list.Add(string.Empty);
            list.Add("[Favorites]");

            // b counts up with f, so the keys run n0, n1, n2 … with no gaps.
            var b = 0;
            for (var f = 0; f < GlobalFavoriteList.Count; f++)
            {
                var favoriteItem = GlobalFavoriteList[f];
                // Seven fields are always written, even when empty, so LoadFavorites' check for
                // more than five fields always passes on read-back. For example, #help with
                // networks A and B, Autojoin on and folder Dev gives n0=#help,,,"A,B",1,,"Dev".
                var sb = new System.Text.StringBuilder();
                sb.Append("n" + b + "=");
                sb.Append(favoriteItem.Channel);
                sb.Append(',');
                if (!string.IsNullOrEmpty(favoriteItem.Description))
                    sb.Append("\"" + favoriteItem.Description + "\"");
                sb.Append(',');
                sb.Append(favoriteItem.Password);
                sb.Append(',');
                if (favoriteItem.Networks.Count > 0)
                    sb.Append("\"" + string.Join(",", favoriteItem.Networks.ToArray()) + "\"");
                sb.Append(',');
                // True is stored as "1" and false as an empty field.
                sb.Append(favoriteItem.Autojoin ? "1" : "");
                sb.Append(',');
                sb.Append(favoriteItem.Minimize ? "1" : "");
                sb.Append(',');
                if (!string.IsNullOrEmpty(favoriteItem.Folder))
                    sb.Append("\"" + favoriteItem.Folder + "\"");

                list.Add(sb.ToString());
                b++;
            }

            //SaveConfig
            Files.SaveConfig(string.Join(Environment.NewLine, list.ToArray()), readError);
        }

        /// <summary>
        /// Only the first entry in Networks is used. With a network, it reuses a server whose
        /// NetworkLabel matches, or else connects using the saved network of that name. Without
        /// one, it uses the caller's server, then any window with a server, then a new server
        /// window. It returns silently when no saved network matches, when the connect prompt is
        /// cancelled, or when Connect returns null.
        /// </summary>
        internal static void JoinFavorite(FavoriteItem favoriteItem, FormWindow formWindow)
        {
            if (favoriteItem == null)
                return;
            // AutoJoin is always true here, and the item's Minimize, Password and Description are
            // carried into the channel entry.
            var networkChannel = new NetworkChannel {
                Name = favoriteItem.Channel,
                AutoJoin = true,
                Minimize = favoriteItem.Minimize,
                Password = favoriteItem.Password,
                Description = favoriteItem.Description
            };

            //if we have a server in this window or one we can reuse we do that, otherwise we open a new server win
            Server server = null;
            if (favoriteItem.Networks.Count > 0)
            {
                //first see if we have already connected to one of the networks we specified
                foreach (var key in Options.Options.MainForm.IrcCore.Servers.Keys)
                {
                    var s = Options.Options.MainForm.IrcCore.Servers[key];
                    // The first server whose label matches wins, even when several are connected
                    // to the same network.
                    if (!s.NetworkLabel.Compare(favoriteItem.Networks[0], true))
                        continue;

                    server = s;
                    break;
                }
                //check if we have points that network
                if (server == null)
                {
                    var savedNet = GetNetwork(SavedNetworks, favoriteItem.Networks[0]);
                    if (savedNet == null)
                        return;
                    var modifierKeys = Control.ModifierKeys;
                    // A ConfirmConnect setting of 2 means always use a new window. A setting of 0
                    // means ask every time, and holding Shift also forces the prompt for any
                    // setting.
                    var newWindow = Options.ServerOptions.ConfirmConnect == 2;

                    //prompt to connect
                    if (Options.ServerOptions.ConfirmConnect == 0 || modifierKeys == Keys.Shift)
                    {
                        using (var confirmForm = new ConfirmConnect(MainForm.GetTopForm(Options.Options.MainForm)))
                        {
                            if (confirmForm.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) == DialogResult.OK)
                            {
                                // Ticking the dialog's new-window option can only turn newWindow
                                // on. It never turns off a new window that the setting asked for.
                                if (confirmForm.NewWindow)
                                    newWindow = true;
                            }
                            else
                            {
                                return;
                            }
                        }
                    }

                    //if we arent using a new window connect from this window
                    var windowName = string.Empty;
                    // An empty windowName lets Connect choose the window. Otherwise the caller's
                    // existing server window is reused for the connection.
                    if (!(formWindow == null || formWindow.Server == null || newWindow))
                        windowName = formWindow.Server.Name;

                    //connect
                    server = Connect(savedNet, windowName, false);
                    if (server == null) return;

                    //clear autochannels so the connect doesnt continue to join
                    server.AutoChannels.Clear();
                }
            }
            else
            {
                // When the caller has no server, the first window in WindowControl.Windows that
                // has one is used.
                if (formWindow == null || formWindow.Server == null)
                {
                    foreach (var t in WindowControl.Windows)
                    {
                        if (t.Server == null) continue;
                        server = t.Server;
                        break;
                    }
                }
                else server = formWindow.Server;
                if (server == null)
                    server = Options.Options.MainForm.OpenServerWin();
            }

            //if the server is null that means there was an issue connecting and we need to bail
            if (server == null) { return; }

            //join
            if (server.IsConnecting)
            {
                server.ShowFavoriteList = false;
                server.AutoChannels.Add(networkChannel);
            }
            else if (server.IsConnected)
            {
                server.AutoChannels.Clear();
                server.AutoChannels.Add(networkChannel);
                IrcClient.AutoLoadChannels(server);
            }
            else 
            {
                server.ShowFavoriteList = false;
                server.AutoChannels.Clear();
                server.AutoChannels.Add(networkChannel);
                server.Connect();
            }
        }

        #endregion Static

        #region Functions

        /// <summary>
        /// Edit and Delete work on any node. Join and Names need a node with no children, which is
        /// how a channel node is told apart from a folder here.
        /// </summary>
        private void UpdateButtons()
        {
            edit.Enabled = customTreeview.SelectedNode != null;
            delete.Enabled = customTreeview.SelectedNode != null;
            joinButton2.Enabled = customTreeview.SelectedNode != null && customTreeview.SelectedNode.Nodes.Count == 0;
            names.Enabled = customTreeview.SelectedNode != null && customTreeview.SelectedNode.Nodes.Count == 0;
        }

        /// <summary>
        /// Each global item is copied into a new FavoriteItem, so edits in this window change only
        /// this window's items until they are saved. The tree is sorted once after all nodes are
        /// added, not once per node.
        /// </summary>
        private void LoadItems()
        {
            for (var f = 0; f < GlobalFavoriteList.Count; f++)
            {
                var favoriteItem = new FavoriteItem();
                favoriteItem.Channel = GlobalFavoriteList[f].Channel;
                favoriteItem.Description = GlobalFavoriteList[f].Description;
                favoriteItem.Folder = GlobalFavoriteList[f].Folder;
                favoriteItem.Networks = GlobalFavoriteList[f].Networks;
                favoriteItem.Password = GlobalFavoriteList[f].Password;
                favoriteItem.Minimize = GlobalFavoriteList[f].Minimize;
                favoriteItem.Autojoin = GlobalFavoriteList[f].Autojoin;
                favoriteItems.Add(favoriteItem);
                AddNode(favoriteItem, false);
            }
            customTreeview.Sort();
            customTreeview.RefreshLayout();
            customTreeview.Focus();
        }

        /// <summary>
        /// A folder node is created the first time its name appears and is found by that name after
        /// that. Items with no folder go straight under Root. When update is true, the new node is
        /// selected and the tree is sorted and redrawn, which AddFavorite needs but LoadItems
        /// leaves for the end of its loop.
        /// </summary>
        private void AddNode(FavoriteItem favoriteItem, bool update)
        {
            var node = customTreeview.Root;
            if (!string.IsNullOrEmpty(favoriteItem.Folder))
            {
                if (!customTreeview.Nodes.ContainsKey(favoriteItem.Folder))
                    customTreeview.Nodes.Add(favoriteItem.Folder, favoriteItem.Folder);
                node = customTreeview.Nodes[favoriteItem.Folder];
                node.ImageKey = "folder";
            }

            // The counter is increased before use, so the first key is "1". The three lookups that
            // follow all use that same string.
            keyName++;
            node.Nodes.Add(keyName.ToString(), favoriteItem.Channel);
            // The Tag links the node to its item. FindNode matches on it, and Join and
            // DeleteFavorite treat a null Tag as a folder.
            node.Nodes[keyName.ToString()].Tag = favoriteItem;
            node.Nodes[keyName.ToString()].ImageKey = "channel";
            if (!update) return;
            customTreeview.SelectedNode = node.Nodes[keyName.ToString()];
            customTreeview.Sort();
            customTreeview.RefreshLayout();
            customTreeview.Focus();
        }

        /// <summary>
        /// Always refreshes the node text. When updateFolder is true, it takes the node out of its
        /// old parent, removes that parent if it is now empty, and adds the node to the item's new
        /// folder or to Root. Nothing happens if the item has no node.
        /// </summary>
        private void UpdateNode(FavoriteItem favoriteItem, bool updateFolder)
        {
            if (favoriteItem == null)
                return;
            var node = FindNode(favoriteItem);
            if (node == null)
                return;

            node.Text = favoriteItem.Channel;
            if (updateFolder)
            {
                if (node.Parent != null)
                {
                    //check if we need to remove the parent node if its the last one
                    node.Parent.Nodes.Remove(node);
                    if (node.Parent.Nodes.Count == 0)
                        customTreeview.Nodes.Remove(node.Parent);
                }
                else
                    customTreeview.Nodes.Remove(node);

                //add the node to the new folder
                var newnode = customTreeview.Root;
                // The folder is created or looked up the same way AddNode does it, so a name that
                // is already in the tree reuses that folder.
                if (!string.IsNullOrEmpty(favoriteItem.Folder))
                {
                    if (!customTreeview.Nodes.ContainsKey(favoriteItem.Folder))
                        customTreeview.Nodes.Add(favoriteItem.Folder, favoriteItem.Folder);
                    newnode = customTreeview.Nodes[favoriteItem.Folder];
                    newnode.ImageKey = "folder";
                }
                newnode.Nodes.Add(node);
            }
            customTreeview.SelectedNode = node;
            customTreeview.Sort();
            customTreeview.RefreshLayout();
            customTreeview.Focus();
        }

        /// <summary>
        /// Looks at the top-level nodes and their direct children only, matching the Tag by
        /// reference. Two levels are enough because AddNode never nests deeper.
        /// </summary>
        private TreebarNode FindNode(FavoriteItem favoriteItem)
        {
            for (var i = 0; i < customTreeview.Nodes.Count; i++)
            {
                if (customTreeview.Nodes[i].Tag as FavoriteItem == favoriteItem)
                    return customTreeview.Nodes[i];
                for (var j = 0; j < customTreeview.Nodes[i].Nodes.Count; j++)
                {
                    if (customTreeview.Nodes[i].Nodes[j].Tag as FavoriteItem == favoriteItem)
                        return customTreeview.Nodes[i].Nodes[j];
                }
            }
            return null;
        }

        private void AddFavorite(object sender, EventArgs e)
        {
            // The dialog opens with a folder filled in: the selected channel's folder, or the
            // selected folder's own text. For example, selecting the folder "Dev" adds the new
            // favorite to "Dev".
            var folder = string.Empty;
            var selNode = customTreeview.SelectedNode;
            if (selNode != null)
            {
                var favoriteItem = selNode.Tag as FavoriteItem;
                folder = favoriteItem != null ? favoriteItem.Folder : selNode.Text;
            }

            using (var favoriteDialog = new AddEditFavorite(this, null, favoriteItems, folder, string.Empty))
            {
                if (favoriteDialog.ShowDialog(MainForm.GetTopForm(FindForm())) != DialogResult.OK ||
                    favoriteDialog.FavoriteItem == null)
                    return;
                // Only the tree node is added here. The item's place in favoriteItems is expected
                // to come from the dialog, which received that list.
                AddNode(favoriteDialog.FavoriteItem, true);
                SaveFavorites(favoriteItems);
            }
        }

        /// <summary>
        /// For a folder node, a popup asks for a new name and then takes one of three paths. An
        /// empty name moves the channels to the top level. With the move option, the channels go
        /// into an existing folder of that name. Otherwise the folder is renamed. For a channel
        /// node, the edit dialog opens and the node moves only if its folder changed. Every path
        /// that does not return early ends with a save.
        /// </summary>
        private void EditFavorite(object sender, EventArgs e)
        {
            var selNode = customTreeview.SelectedNode;
            if (selNode == null)
                return;
            var favoriteItem = selNode.Tag as FavoriteItem;
            if (favoriteItem == null) //folder
            {
                // Gathers the distinct folder names to offer in the popup, skipping items that
                // have no folder.
                var folders = new CsList();
                for (var i = 0; i < favoriteItems.Count; i++)
                {
                    if (!string.IsNullOrEmpty(favoriteItems[i].Folder) && !folders.Contains(favoriteItems[i].Folder))
                        folders.Add(favoriteItems[i].Folder);
                }
                MainForm.Popup = new Popup(this, "Rename folder", "Rename folder to", customTreeview.SelectedNode.Text, "e", folders);
                bool moveFolders;
                using (MainForm.Popup)
                {
                    if (MainForm.Popup.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) != DialogResult.OK)
                        return;
                    moveFolders = MainForm.Popup.MoveFolders;
                }
                // The popup's answer is read from MainForm.PopupString after the dialog closes. If
                // the name matches the current one, nothing changes.
                var name = Options.Options.MainForm.PopupString.Trim();
                if (name.Compare(selNode.Text, true))
                    return;
                if (string.IsNullOrEmpty(name))
                {
                    //Clear the folders

                    //have to copy to a local array since you can't iterate on nodes when updating
                    var childNodesArray = new TreebarNode[selNode.Nodes.Count];
                    selNode.Nodes.CopyTo(childNodesArray, 0);
                    customTreeview.Nodes.Remove(selNode);
                    for (var i = 0; i < childNodesArray.Length; i++)
                    {
                        var favItem = childNodesArray[i].Tag as FavoriteItem;
                        if (favItem != null)
                            favItem.Folder = string.Empty;
                        customTreeview.Nodes.Add(childNodesArray[i]);
                    }
                }
                else if (moveFolders)
                {
                    //move folders without changing the folder name
                    if (!customTreeview.Nodes.ContainsKey(name))
                        return;
                    var newParent = customTreeview.Nodes[name];
                    for (var i = 0; i < selNode.Nodes.Count; i++)
                    {
                        var favItem = selNode.Nodes[i].Tag as FavoriteItem;
                        if (favItem != null)
                            favItem.Folder = name;
                        newParent.Nodes.Add(selNode.Nodes[i]);
                    }
                    customTreeview.Nodes.Remove(selNode);
                    customTreeview.SelectedNode = newParent;
                }
                else
                {
                    //Rename folder
                    for (var i = 0; i < selNode.Nodes.Count; i++)
                    {
                        var favItem = selNode.Nodes[i].Tag as FavoriteItem;
                        if (favItem != null)
                            favItem.Folder = name;
                    }
                    // Name is updated along with Text because the folder lookups in AddNode and
                    // UpdateNode use the node's key.
                    selNode.Text = name;
                    selNode.Name = name;
                }
                customTreeview.Sort();
                customTreeview.Focus();
            }
            else
            {
                //keep a copy to know if the folder has changed
                var originalfolder = favoriteItem.Folder;

                //Channel
                using (
                    var favoriteDialog = new AddEditFavorite(this, favoriteItem, favoriteItems, string.Empty, string.Empty))
                {
                    if (favoriteDialog.ShowDialog(MainForm.GetTopForm(FindForm())) != DialogResult.OK ||
                        favoriteDialog.FavoriteItem == null)
                        return;
                    UpdateNode(favoriteDialog.FavoriteItem, originalfolder.Compare(favoriteItem.Folder, true) == false);
                }
            }
            SaveFavorites(favoriteItems);
        }

        /// <summary>
        /// Deleting a folder removes every item whose Folder matches the node text. Deleting a
        /// channel removes just its item. A parent folder that is left empty is removed from the
        /// tree too. The list is then saved and the buttons refreshed, since the selection may be
        /// gone.
        /// </summary>
        private void DeleteFavorite(object sender, EventArgs e)
        {
            var selNode = customTreeview.SelectedNode;
            if (selNode == null)
                return;
            var favoriteItem = selNode.Tag as FavoriteItem;

            //favoriteItem is null when it's a folder
            if (favoriteItem == null)
            {
                // Matches are collected first and removed in a second loop, so favoriteItems is
                // not changed while the first loop is still running over it.
                var items = new List<FavoriteItem>();
                for (var i = 0; i < favoriteItems.Count; i++)
                {
                    if (favoriteItems[i].Folder.Compare(selNode.Text, true))
                        items.Add(favoriteItems[i]);
                }
                for (var i = 0; i < items.Count; i++)
                {
                    if (favoriteItems.Contains(items[i]))
                        favoriteItems.Remove(items[i]);
                }
            }
            else
            {
                if (favoriteItems.Contains(favoriteItem))
                    favoriteItems.Remove(favoriteItem);
            }
            if (selNode.Parent != null)
            {
                selNode.Parent.Nodes.Remove(selNode);
                if (selNode.Parent.Nodes.Count == 0)
                    customTreeview.Nodes.Remove(selNode.Parent);
            }
            else
                customTreeview.Nodes.Remove(customTreeview.SelectedNode);

            SaveFavorites(favoriteItems);
            UpdateButtons();
            customTreeview.Focus();
        }

        /// <summary>
        /// Saves both checkbox states to the Misc section as the text "True" or "False". This runs
        /// from the Close button and from Enter in the tree.
        /// </summary>
        private void CloseButtonClicked(object sender, EventArgs e)
        {
            PopupFavorites = popup.Checked;
            AutoJoinFavorites = autojoin.Checked;
            Files.SaveConfig("Misc", "FavoritesPopup", PopupFavorites.ToString());
            Files.SaveConfig("Misc", "FavoritesAutojoin", AutoJoinFavorites.ToString());
            Close();
        }

        /// <summary>
        /// Does nothing for a folder node. Otherwise it joins through JoinFavorite, using this
        /// window's server window if there is one, and then closes the window.
        /// </summary>
        private void Join(object sender, EventArgs e)
        {
            var selNode = customTreeview.SelectedNode;
            if (selNode == null)
                return;
            var favoriteItem = selNode.Tag as FavoriteItem;
            if (favoriteItem == null)
                return;
            JoinFavorite(favoriteItem, WindowControl.GetFormWindow(server != null ? server.Name : WindowControl.SelectedWindow));
            Close();
        }

        /// <summary>
        /// Uses the node text, which is the item's Channel, and adds "#" in front if it is missing.
        /// For example, "help" becomes "/names #help", run in the chosen form window.
        /// </summary>
        private void Names(object sender, EventArgs e)
        {
            var fw = WindowControl.GetFormWindow(server != null ? server.Name : WindowControl.SelectedWindow);
            if (fw == null || fw.Server == null || customTreeview.SelectedNode == null)
                return;
            var cName = customTreeview.SelectedNode.Text.Trim();
            if (string.IsNullOrEmpty(cName))
                return;
            cName = (!cName.StartsWith("#", StringComparison.Ordinal) ? "#" : "") + cName;
            Scripting.ExecuteAlias("/names " + cName, fw.Name, null, 0, false, false, false);
        }

        private void CustomTreeViewOnDoubleClick(object sender, EventArgs e)
        {
            // Double-clicking a node whose ImageKey is "folder" is ignored, so only channel nodes
            // start a join.
            if (customTreeview.SelectedNode == null || customTreeview.SelectedNode.ImageKey.Compare("folder", true))
                return;
            Join(sender, e);
        }

        private void CustomTreeviewOnKeyDown(object sender, KeyEventArgs e)
        {
            // Key combinations with Ctrl, Alt or Shift are ignored, so only the bare keys below
            // have an effect.
            if (e.Modifiers != Keys.None)
                return;
            switch (e.KeyCode)
            {
                case Keys.Return:
                    // Enter saves the checkbox options before closing, as the Close button does.
                    // Escape closes without saving them.
                    CloseButtonClicked(this, EventArgs.Empty);
                    Close();
                    break;
                case Keys.Escape:
                    Close();
                    break;
                case Keys.Delete:
                    DeleteFavorite(customTreeview, EventArgs.Empty);
                    break;
            }
        }

        #endregion Functions

        /// <summary>
        /// Joins the typed channel with "#" added in front if it is missing, for example "help"
        /// becomes "#help". It closes the window in every case, including an empty box or no
        /// server.
        /// </summary>
        private void joinButton_Click(object sender, EventArgs e)
        {
            var cName = channelName.Text.Trim();
            if (string.IsNullOrEmpty(cName))
            {
                Close();
                return;
            }
            cName = (!cName.StartsWith("#", StringComparison.Ordinal) ? "#" : "") + cName;

            var fw = WindowControl.GetFormWindow(server != null ? server.Name : WindowControl.SelectedWindow);
            if (fw == null || fw.Server == null)
            {
                Close();
                return;
            }
            var networkChannel = new NetworkChannel { Name = cName, AutoJoin = true };

            // Unlike JoinFavorite, a server that is still connecting has its queue replaced rather
            // than added to. A connected server is sent a raw JOIN directly, and no password is
            // passed.
            if (fw.Server.IsConnecting)
            {
                fw.Server.ShowFavoriteList = false;
                fw.Server.AutoChannels.Clear();
                fw.Server.AutoChannels.Add(networkChannel);
            }
            else if (fw.Server.IsConnected)
            {
                fw.Server.SendRaw("JOIN " + networkChannel.Name, false, true);
            }
            else
            {
                fw.Server.ShowFavoriteList = false;
                fw.Server.AutoChannels.Clear();
                fw.Server.AutoChannels.Add(networkChannel);
                fw.Server.Connect();
            }
            Close();
        }

        /// <summary>
        /// Disposes the designer's component container before the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the click handlers. The Name it sets is replaced by the
        /// constructor, and closeButton is registered as the form's CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            add = new CustomButton();
            edit = new CustomButton();
            delete = new CustomButton();
            joinButton2 = new CustomButton();
            names = new CustomButton();
            closeButton = new CustomButton();
            label1 = new Label();
            channelName = new TextBoxFix();
            joinButton = new CustomButton();
            popup = new CustomCheckBox();
            autojoin = new CustomCheckBox();
            label2 = new Label();
            customTreeview = new CustomTreeview2();
            SuspendLayout();
            //
            // add
            //
            add.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            add.Location = new Point(202, 81);
            add.Name = "add";
            add.Size = new Size(75, 23);
            add.TabIndex = 4;
            add.UseVisualStyleBackColor = true;
            add.Click += AddFavorite;
            //
            // edit
            //
            edit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            edit.Enabled = false;
            edit.Location = new Point(202, 110);
            edit.Name = "edit";
            edit.Size = new Size(75, 23);
            edit.TabIndex = 5;
            edit.UseVisualStyleBackColor = true;
            edit.Click += EditFavorite;
            //
            // delete
            //
            delete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            delete.Enabled = false;
            delete.Location = new Point(202, 139);
            delete.Name = "delete";
            delete.Size = new Size(75, 23);
            delete.TabIndex = 6;
            delete.UseVisualStyleBackColor = true;
            delete.Click += DeleteFavorite;
            //
            // joinButton2
            //
            joinButton2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            joinButton2.Enabled = false;
            joinButton2.Location = new Point(202, 181);
            joinButton2.Name = "joinButton2";
            joinButton2.Size = new Size(75, 23);
            joinButton2.TabIndex = 7;
            joinButton2.UseVisualStyleBackColor = true;
            joinButton2.Click += Join;
            //
            // names
            //
            names.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            names.Enabled = false;
            names.Location = new Point(202, 210);
            names.Name = "names";
            names.Size = new Size(75, 23);
            names.TabIndex = 8;
            names.UseVisualStyleBackColor = true;
            names.Click += Names;
            //
            // closeButton
            //
            closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            closeButton.DialogResult = DialogResult.Cancel;
            closeButton.Location = new Point(12, 359);
            closeButton.Name = "closeButton";
            closeButton.Size = new Size(75, 23);
            closeButton.TabIndex = 11;
            closeButton.UseVisualStyleBackColor = true;
            closeButton.Click += CloseButtonClicked;
            //
            // label1
            //
            label1.AutoSize = true;
            label1.Location = new Point(9, 13);
            label1.Name = "label1";
            label1.Size = new Size(179, 13);
            label1.TabIndex = 0;
            label1.Text = "Enter a channel name and click join:";
            //
            // channelName
            //
            channelName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            channelName.Location = new Point(12, 29);
            channelName.Name = "channelName";
            channelName.Size = new Size(180, 20);
            channelName.TabIndex = 1;
            //
            // joinButton
            //
            joinButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            joinButton.Location = new Point(202, 27);
            joinButton.Name = "joinButton";
            joinButton.Size = new Size(75, 23);
            joinButton.TabIndex = 11;
            joinButton.Text = "button1";
            joinButton.UseVisualStyleBackColor = true;
            joinButton.Click += joinButton_Click;
            //
            // popup
            //
            popup.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            popup.AutoSize = true;
            popup.Location = new Point(12, 315);
            popup.Name = "popup";
            popup.Size = new Size(160, 17);
            popup.TabIndex = 9;
            popup.Text = "Pop up favorites on connect";
            popup.UseVisualStyleBackColor = true;
            //
            // autojoin
            //
            autojoin.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            autojoin.AutoSize = true;
            autojoin.Location = new Point(12, 334);
            autojoin.Name = "autojoin";
            autojoin.Size = new Size(135, 17);
            autojoin.TabIndex = 10;
            autojoin.Text = "Enable join on connect";
            autojoin.UseVisualStyleBackColor = true;
            //
            // label2
            //
            label2.AutoSize = true;
            label2.Location = new Point(9, 60);
            label2.Name = "label2";
            label2.Size = new Size(189, 13);
            label2.TabIndex = 2;
            label2.Text = "Or select a channel from the list below:";
            //
            // customTreeview
            //
            customTreeview.DrawBorder = true;
            customTreeview.AccessibleName = "TreeView";
            customTreeview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            customTreeview.Location = new Point(12, 81);
            customTreeview.Name = "customTreeview";
            customTreeview.Size = new Size(180, 221);
            customTreeview.TabIndex = 3;
            //
            // FavoriteList
            //
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = closeButton;
            ClientSize = new Size(289, 390);
            MinimumSize = new Size(289, 390);
            Controls.Add(label2);
            Controls.Add(autojoin);
            Controls.Add(popup);
            Controls.Add(joinButton);
            Controls.Add(channelName);
            Controls.Add(label1);
            Controls.Add(customTreeview);
            Controls.Add(closeButton);
            Controls.Add(names);
            Controls.Add(joinButton2);
            Controls.Add(delete);
            Controls.Add(edit);
            Controls.Add(add);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FavoriteList";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
