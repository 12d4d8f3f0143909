/*
 * Renders and drives the treebar: a tree of IRC windows made of server nodes with child windows,
 * optional per-type folders, notify entries and per-channel nick lists. Static option properties
 * hold the settings and push changes into the live instance at
 * Options.MainForm.DockManager.Treebar, often by rebuilding it through Reset. Add, RemoveNode and
 * ResortNode place window nodes through InsertNodeSorted, which orders them by
 * WindowOptions.WindowOrder, alphabetically or by window-list position, then renumbers shortcut
 * labels. FindNode locates nodes by window name, and the mouse, keyboard and wheel handlers turn
 * input into window switches, closes, menus and navigation. DrawNode paints each row, including
 * nick prefixes, flashing and the close icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using Shortcuts = ZensaLix.Options.Shortcuts;
using ZensaLix.Properties;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Server = ZensaLix.IRC.Core.Server;

namespace ZensaLix.GUI.Controls
{
  /// <summary>
  /// Node keys (Name) are window names for window nodes, fixed English names such as "Channel
  /// Windows" for folders, and the nick string for nick nodes. Display text is kept separately in
  /// Text and may carry a "N. " shortcut prefix, which GetNodeText removes before any comparison or
  /// script use.
  /// </summary>
  internal sealed class Treebar : CustomTreeview2
  {
    /// <summary>
    /// Scrollbar visibility is read from the static option fields here, so values loaded before the
    /// instance exists still apply. ToggleImages must run during construction because DrawNode and
    /// SetImageNodes look up every icon by key in ImageList. AllowDrop is needed for the drag
    /// handlers that forward docking drags to the hosting tab control.
    /// </summary>
    internal Treebar()
    {
      Dock = DockStyle.Fill;
      AccessibleName = Language.Treebar;
      ContextMenuStrip = new CustomContextMenu();
      ContextMenuStrip.Opening += ContextMenuStripOnOpening;
      RemoveUpdateSelection = false;

      ShowVerticalScrollbar = treebarVerticalScroll;
      ShowHorizontalScrollbar = treebarHorizontalScroll;

      CustomBackgroundImage = Backgrounds.TreebarBackgroundImage;
      CustomBackgroundImageLayout = Backgrounds.TreebarBackgroundLayout;

      ToggleImages();

      OnAfterExpand += TreebarOnAfterExpand;
      OnAfterCollapse += TreebarOnAfterCollapse;
      OnNodeDoubleClick += OnOnNodeDoubleClick;
      OnDrawNode += DrawNode;

      AllowDrop = true;
    }

    /// <summary>
    /// Hides the base property so that a real colour change also calls ResizeBackgroundImage.
    /// Assigning an unchanged colour only passes the value through, so repeated theme applications
    /// with the same colour do not redo the background image work.
    /// </summary>
    public new Color BackColor
    {
      get { return base.BackColor; }
      set
      {
        if (value != base.BackColor)
        {
          base.BackColor = value;
          ResizeBackgroundImage();
          return;
        }
        base.BackColor = value;
      }
    }

    // Properties //
    internal static bool Network = true;
    /// <summary>
    /// Font name, size and style mirror the last value passed to SetFont. DrawNode checks the name
    /// for FixedSys width corrections, and ChangeFont offers these values as the current selection
    /// in the font dialog.
    /// </summary>
    internal static string TreebarFont = "Segoe UI";
    internal static int TreebarFontSize = 9;
    internal static FontStyle TreebarFontStyle = FontStyle.Regular;

    /// <summary>
    /// When false, DrawNode draws the halfop or voice prefix of your own nick in colour slot 68,
    /// the same slot used for your nick text, instead of the mode's prefix colour.
    /// </summary>
    internal static bool TreebarYouFollow = true;

    /// <summary>
    /// UseFolders makes InsertNodeSorted group child windows into per-type folder nodes under each
    /// server. ShowCount appends ": n" child counts to folder labels. Both are toggled from the
    /// general context menu, which saves the new value and refreshes the tree.
    /// </summary>
    internal static bool UseFolders = true;
    internal static bool ShowCount = true;

    /// <summary>
    /// TreebarShowNicklist decides whether channel nodes get one child node per user. AddUser,
    /// AddNicklist and ToggleNicklist all check it, and GetFontStyle gives unknown nodes the
    /// default style when it is off.
    /// </summary>
    internal static bool Nick;
    internal static bool TreebarShowNicklist;

    /// <summary>
    /// Per-kind font styles picked by GetFontStyle: window nodes by window type, folders, notify
    /// entries, and nick nodes by own nick or channel mode letter. DrawNode measures and draws nick
    /// prefixes with Treebarwpr.
    /// </summary>
    internal static FontStyle Treebarwc;
    internal static FontStyle Treebarwco;
    internal static FontStyle Treebarwho;
    internal static FontStyle Treebarwn;
    internal static FontStyle Treebarwp;
    internal static FontStyle Treebarwpr;
    internal static FontStyle Treebarwcu;
    internal static FontStyle Treebarws;
    internal static FontStyle Treebarwt;
    internal static FontStyle Treebarwv;
    internal static FontStyle Treebarwy;
    internal static FontStyle Treebarwf;
    internal static FontStyle Treebarwow;
    internal static FontStyle Treebarwpo;
    internal static FontStyle Treebarwno;

    /// <summary>
    /// With TreebarStripPrefix set, DrawNode drops the first character of a prefixed nick and draws
    /// only the rest. TreebarChanFollow makes CollapseOtherNodes keep only the selected channel's
    /// nick list open.
    /// </summary>
    internal static bool TreebarStripPrefix;
    internal static bool TreebarChanFollow;

    internal static bool ShowOnlyMessagesCount;
    /// <summary>
    /// Chooses which of the two window menus Menus.GenerateMenu builds for a right-clicked window
    /// node; holding Shift inverts it, and the "Show menu" submenu sets it.
    /// </summary>
    internal static bool TreebarWindowMenu;

    internal static bool UseMouseScroll;
    /// <summary>
    /// When set, a right-click anywhere across a row targets that row's node; otherwise the click
    /// must fall inside the node's horizontal bounds, and a miss builds the general treebar menu.
    /// </summary>
    internal static bool UseFullWidthRightClick;

    /// <summary>
    /// A change immediately re-applies CollapseOtherNodes on the live treebar. Like most setters
    /// here, it reaches the instance through Options.MainForm.DockManager.Treebar, so the main form
    /// and its dock manager must already exist when the option is assigned.
    /// </summary>
    private static bool collapseOthers;
    internal static bool CollapseOthers
    {
      get
      {
        return collapseOthers;
      }
      set
      {
        if (value == collapseOthers)
        {
          return;
        }
        collapseOthers = value;
        ZensaLix.Options.Options.MainForm.DockManager.Treebar.CollapseOtherNodes();
      }
    }

    /// <summary>
    /// Unlike the other option properties, setting this one has no effect on the live treebar; it
    /// only stores the value.
    /// </summary>
    internal static bool UnreadFollowsScrollbar
    {
      get
      {
        return unreadFollowsScrollbar;
      }
      set
      {
        unreadFollowsScrollbar = value;
      }
    }

    /// <summary>
    /// Backing fields for the option properties; their initial values are the defaults until
    /// configuration assigns them. treebarShowCloseIcon and showNotify are small integer modes
    /// described at their properties.
    /// </summary>
    private static bool unreadFollowsScrollbar;
    private static bool treebarShowTooltips;
    private static int treebarShowCloseIcon;
    private static bool treebarHorizontalScroll;
    private static bool useServerColor;
    private static TreebarShowMode treebarShow;
    private static bool showUnreadMessageCount;
    private static bool showShortcuts;
    private static bool expandFolderOnFocus = true;
    private static bool treebarShowIcons = true;
    private static bool treebarShowArrows = true;
    private static bool treebarVerticalScroll = true;
    private static int showNotify = 1;

    /// <summary>
    /// Mode values as DrawNode and CloseIconClicked read them: 0 draws no close icon and disables
    /// close clicks, 1 draws it on the hovered node only, 2 on every window node, and 3 on the
    /// selected node only. Only a changed value is pushed to the instance.
    /// </summary>
    internal static int TreebarShowCloseIcon
    {
      get
      {
        return treebarShowCloseIcon;
      }
      set
      {
        if (treebarShowCloseIcon != value)
        {
          treebarShowCloseIcon = value;
          ZensaLix.Options.Options.MainForm.DockManager.Treebar.ShowCloseIcon = value;
        }
      }
    }

    /// <summary>
    /// Pushed to the instance only when the value actually changes, so repeated configuration loads
    /// cost nothing.
    /// </summary>
    internal static bool ExpandFolderOnFocus
    {
      get
      {
        return expandFolderOnFocus;
      }
      set
      {
        if (expandFolderOnFocus != value)
        {
          expandFolderOnFocus = value;
          ZensaLix.Options.Options.MainForm.DockManager.Treebar.ExpandFoldersOnFocus = value;
        }
      }
    }

    /// <summary>
    /// Turning shortcuts on or off rebuilds the whole tree, because SetShortcutText only writes "N.
    /// " prefixes while this is true and GetNodeText only strips them then; a rebuild brings every
    /// label in line with the new mode.
    /// </summary>
    internal static bool ShowShortcuts
    {
      get
      {
        return showShortcuts;
      }
      set
      {
        if (showShortcuts != value)
        {
          showShortcuts = value;
          ZensaLix.Options.Options.MainForm.DockManager.Treebar.Reset();
        }
      }
    }

    /// <summary>
    /// Changing tooltips updates the instance flag and rebuilds the tree so existing nodes pick up
    /// the new behaviour. While on, OnMouseMove refreshes a node's tooltip from the window title
    /// text.
    /// </summary>
    internal static bool TreebarShowTooltips
    {
      get
      {
        return treebarShowTooltips;
      }
      set
      {
        if (value == treebarShowTooltips)
        {
          return;
        }
        treebarShowTooltips = value;
        ZensaLix.Options.Options.MainForm.DockManager.Treebar.AlwaysShowTooltips = treebarShowTooltips;
        ZensaLix.Options.Options.MainForm.DockManager.Treebar.Reset();
      }
    }

    /// <summary>
    /// ShowIcons is pushed on every assignment, but the image list is rebuilt only on a real
    /// change, since ToggleImages adds the type icons only while icons are on.
    /// </summary>
    internal static bool TreebarShowIcons
    {
      get
      {
        return treebarShowIcons;
      }
      set
      {
        bool current = treebarShowIcons;
        treebarShowIcons = value;
        ZensaLix.Options.Options.MainForm.DockManager.Treebar.ShowIcons = value;
        if (current != treebarShowIcons)
        {
          ZensaLix.Options.Options.MainForm.DockManager.Treebar.ToggleImages();
        }
      }
    }

    internal static bool TreebarShowArrows
    {
      get
      {
        return treebarShowArrows;
      }
      set
      {
        if (value != treebarShowArrows)
        {
          treebarShowArrows = value;
          ZensaLix.Options.Options.MainForm.DockManager.Treebar.ShowArrows = value;
        }
      }
    }

    /// <summary>
    /// Pushed on every assignment, even an unchanged one. In DrawNode, Arrows and Flat draw arrow
    /// images while Lines draws dotted connectors with theme glyphs; Flat also turns off the root
    /// collapsing done by CollapseOtherNodes.
    /// </summary>
    internal static TreebarShowMode TreebarShow
    {
      get
      {
        return treebarShow;
      }
      set
      {
        treebarShow = value;
        Options.Options.MainForm.DockManager.Treebar.ShowMode = value;
      }
    }

    /// <summary>
    /// 0, 1 and 2 match the All, Online and None entries of the notify submenu. Reset repopulates
    /// notify entries for connected servers only while the value is below 2. A changed value
    /// rebuilds the tree.
    /// </summary>
    internal static int ShowNotify
    {
      get
      {
        return showNotify;
      }
      set
      {
        int current = showNotify;
        showNotify = value;
        if (current != showNotify)
        {
          ZensaLix.Options.Options.MainForm.DockManager.Treebar.Reset();
        }
      }
    }

    /// <summary>
    /// When on, DrawNode colours a collapsed, unselected server node by the highest WindowColor
    /// among that server's windows, and expanding or collapsing a server refreshes its count. A
    /// change rebuilds the tree.
    /// </summary>
    internal static bool UseServerColor
    {
      get
      {
        return useServerColor;
      }
      set
      {
        bool current = useServerColor;
        useServerColor = value;
        if (current != useServerColor)
        {
          ZensaLix.Options.Options.MainForm.DockManager.Treebar.Reset();
        }
      }
    }

    /// <summary>
    /// Returns the position of a window type's group in WindowOptions.WindowOrder, or -1 when the
    /// group is unlisted or the type has no group (Panel falls to default). Chat shares the
    /// "Private Windows" entry here, although InsertNodeSorted files chats in a separate "Chat
    /// Windows" folder. Example: with WindowOrder [Server Windows, Channel Windows, Private
    /// Windows], a Chat window yields 2.
    /// </summary>
    internal static int GetFolderIndex(WindowType windowType)
    {
      switch (windowType)
      {
        case WindowType.Channel:
          return GetSortFolderIndex("Channel Windows");
        case WindowType.Private:
          return GetSortFolderIndex("Private Windows");
        case WindowType.Chat:
          return GetSortFolderIndex("Private Windows");
        case WindowType.Custom:
          return GetSortFolderIndex("Custom Windows");
        case WindowType.Server:
          return GetSortFolderIndex("Server Windows");
        case WindowType.Tool:
          return GetSortFolderIndex("Tool Windows");
        case WindowType.Notify:
          return GetSortFolderIndex("Notify Windows");
        default:
          return -1;
      }
    }

    internal static int GetFolderIndex(FormWindow formWindow)
    {
      if (formWindow == null)
      {
        return -1;
      }
      return GetFolderIndex(formWindow.WindowType);
    }

    /// <summary>
    /// A window's own position in WindowOrder: server windows are looked up by network name, every
    /// other window by its window name. Listing a network or channel name there pins that window's
    /// place; -1 means unlisted, and InsertNodeSorted places such windows after listed ones.
    /// </summary>
    internal static int GetWindowIndex(FormWindow formWindow)
    {
      if (formWindow == null)
      {
        return -1;
      }
      return GetSortFolderIndex(
        formWindow.WindowType == WindowType.Server && formWindow.Server != null
        ? formWindow.Server.Network
        : formWindow.WindowName);
    }

    /// <summary>
    /// Zero-based position of the window in the enumeration order of WindowControl.Windows, matched
    /// by reference; -1 for null or absent windows. InsertNodeSorted uses it for root windows when
    /// ServerWindowSortOrder is not 0.
    /// </summary>
    internal static int GetWindowPos(FormWindow formWindow)
    {
      if (formWindow == null)
      {
        return -1;
      }
      int pos = 0;
      foreach (FormWindow win in WindowControl.Windows)
      {
        if (win == formWindow)
        {
          return pos;
        }
        pos++;
      }
      return -1;
    }

    internal static bool ShowUnreadMessageCount
    {
      get
      {
        return showUnreadMessageCount;
      }
      set
      {
        bool current = showUnreadMessageCount;
        showUnreadMessageCount = value;
        if (current != showUnreadMessageCount)
        {
          ZensaLix.Options.Options.MainForm.DockManager.Treebar.Reset();
        }
      }
    }

    internal static bool TreebarVerticalScroll
    {
      get
      {
        return treebarVerticalScroll;
      }
      set
      {
        treebarVerticalScroll = value;
        ZensaLix.Options.Options.MainForm.DockManager.Treebar.ShowVerticalScrollbar = value;
      }
    }

    internal static bool TreebarHorizontalScroll
    {
      get
      {
        return treebarHorizontalScroll;
      }
      set
      {
        treebarHorizontalScroll = value;
        ZensaLix.Options.Options.MainForm.DockManager.Treebar.ShowHorizontalScrollbar = value;
      }
    }

    // Methods //
    internal void SetFont(string font)
    {
      // The parsed name, size and style are stored in the static fields before the base call
      // applies the font, so DrawNode's FixedSys checks and ChangeFont read the new values.
      ZensaLix.Utils.FontItem fontItem = ZensaLix.Utils.Fonts.ParseFont(font);
      TreebarFont = fontItem.Name;
      TreebarFontSize = fontItem.Size;
      TreebarFontStyle = fontItem.FontStyle;
      base.SetFont(font);
    }

    internal void ResortNode(FormWindow formWindow)
    {
      // Detaches the node from whichever list holds it, root or parent, and reinserts the same
      // node object, so its children such as the nick list move with it. readd is true so
      // InsertNodeSorted restores a folder's recorded collapsed state. A window without a node is
      // ignored.
      TreebarNode tn = FindNode(formWindow.Name, formWindow.Server);
      if (tn == null)
      {
        return;
      }
      if (tn.Parent != null)
      {
        tn.Parent.Nodes.Remove(tn);
      }
      else
      {
        Nodes.Remove(tn);
      }
      InsertNodeSorted(formWindow, tn.Text, tn, true);
    }

    internal void ExpandNode(string window, Server server)
    {
      // Opens the parent and, if present, the grandparent, which covers a window inside a folder
      // under its server node; a root node has nothing to expand.
      TreebarNode tn = FindNode(window, server);
      if (tn == null || tn.Parent == null)
      {
        return;
      }
      tn.Parent.Expand();
      if (tn.Parent.Parent != null)
      {
        tn.Parent.Parent.Expand();
      }
    }

    internal void ToggleImages()
    {
      // Rebuilds ImageList from scratch. Each ScaleIcon call sets the shared IconSize to the
      // scaled image height, and each GetIcon call renders at the current IconSize, so the size
      // set by the arrows carries into every later icon.
      ImageList.Clear();

      // Arrow images are added even when icons are off, because DrawNode draws arrows
      // independently of TreebarShowIcons. A themed arrow serves as both the dark and light
      // variant; without one, the bundled resource pair supplies two distinct images.
      var img = ScaleIcon(GetIcon(Icons.TreebarArrowDown));
      if (img != null)
      {
        ImageList.Add("arrow", img);
        ImageList.Add("arrow_white", img);
      }
      else
      {
        ImageList.Add("arrow", ScaleIcon(Resources.arrow));
        ImageList.Add("arrow_white", ScaleIcon(Resources.arrow_white));
      }

      img = ScaleIcon(GetIcon(Icons.TreebarArrowRight));
      if (img != null)
      {
        ImageList.Add("right", img);
        ImageList.Add("right_white", img);
      }
      else
      {
        ImageList.Add("right", ScaleIcon(Resources.right));
        ImageList.Add("right_white", ScaleIcon(Resources.right_white));
      }

      if (TreebarShowIcons)
      {
        // Type icons fall back to bundled resources when the theme icon is missing. The highlight
        // icon has no fallback and is simply absent, which DrawNode checks before drawing it.
        ImageList.Add(Language.Server, ScaleIcon(GetIcon(Icons.ServerConnected, Resources.server)));
        ImageList.Add(Language.Channel, ScaleIcon(GetIcon(Icons.ChannelIcon, Resources.chan)));
        ImageList.Add(Language.Private, ScaleIcon(GetIcon(Icons.PrivIcon, Resources.query)));
        ImageList.Add(Language.Tool, ScaleIcon(GetIcon(Icons.ToolIcon, Resources.ZensaLix4)));
        ImageList.Add(Language.Custom, ScaleIcon(GetIcon(Icons.CustomIcon, Resources.ZensaLix4)));
        ImageList.Add(Language.Folder, ScaleIcon(GetIcon(Icons.FolderIcon, Resources.folder)));
        ImageList.Add(Language.Notify, ScaleIcon(GetIcon(Icons.NotifyIcon, Resources.ZensaLix4)));
        ImageList.Add(Language.Monitor, ScaleIcon(GetIcon(Icons.MonitorIcon, Resources.ZensaLix4)));

        img = ScaleIcon(GetIcon(Icons.HighlightIcon));
        if (img != null)
        {
          ImageList.Add(Language.Highlight, img);
        }

        // Favourite and custom icons are keyed by window name. Any existing key is removed first,
        // so a later entry replaces an earlier one and custom icons win over favourites. These are
        // rendered at the current IconSize but not passed through ScaleIcon.
        foreach (string key in Icons.FavIconList.Keys)
        {
          if (ImageList.ContainsKey(key))
          {
            ImageList.Remove(key);
          }
          img = GetIcon(Icons.FavIconList[key]);
          if (img != null)
          {
            ImageList.Add(key, img);
          }
        }
        foreach (string key in Icons.CustomIconList.Keys)
        {
          if (ImageList.ContainsKey(key))
          {
            ImageList.Remove(key);
          }
          img = GetIcon(Icons.CustomIconList[key]);
          if (img != null)
          {
            ImageList.Add(key, img);
          }
        }
        // Every node's ImageKey is reassigned now that the key set may have changed.
        SetImageNodes(Nodes);
      }
    }

    internal void ToggleNicklist()
    {
      // Rebuilds nick children for channel nodes found directly under a root and, in the second
      // loop, inside folders one level deeper. Each such channel is cleared and refilled only
      // while TreebarShowNicklist is on. Channel nodes sitting at the root level are outside both
      // loops. AddUser finds the channel node again by window name, so the loop position only
      // decides which channels are refreshed.
      for (int i = 0; i < Nodes.Count; i++)
      {
        for (int x = 0; x < Nodes[i].Nodes.Count; x++)
        {
          FormWindow formWindow = WindowControl.GetFormWindow(Nodes[i].Nodes[x].Name);
          if (formWindow != null && formWindow.WindowType == WindowType.Channel)
          {
            Nodes[i].Nodes[x].Nodes.Clear();
            if (TreebarShowNicklist)
            {
              if (formWindow.Server.Channels.ContainsKey(formWindow.WindowName))
              {
                var channel = formWindow.Server.Channels[formWindow.WindowName];
                if (channel != null)
                {
                  SafeDictionary<string, ChannelUser> dict = channel.Users;
                  // The user dictionary is held under its SyncRoot for the whole enumeration, with
                  // one AddUser call per user.
                  lock (dict.SyncRoot)
                  {
                    foreach (string key in dict.Keys)
                    {
                      ChannelUser user = dict[key];
                      if (user != null)
                      {
                        AddUser(formWindow.Name, new[] { user.ChannelNick }, channel.Prefix);
                      }
                    }
                  }
                }
              }
            }
          }

          // Second pass over the children of the node just handled, which reaches channels filed
          // inside folders; children that do not resolve to a channel window are skipped.
          for (int y = 0; y < Nodes[i].Nodes[x].Nodes.Count; y++)
          {
            formWindow = WindowControl.GetFormWindow(Nodes[i].Nodes[x].Nodes[y].Name);
            if (formWindow != null && formWindow.WindowType == WindowType.Channel)
            {
              Nodes[i].Nodes[x].Nodes[y].Nodes.Clear();
              if (TreebarShowNicklist)
              {
                if (formWindow.Server.Channels.ContainsKey(formWindow.WindowName))
                {
                  var channel = formWindow.Server.Channels[formWindow.WindowName];
                  if (channel != null)
                  {
                    SafeDictionary<string, ChannelUser> dict = channel.Users;
                    lock (dict.SyncRoot)
                    {
                      foreach (string key in dict.Keys)
                      {
                        ChannelUser user = dict[key];
                        if (user != null)
                        {
                          AddUser(formWindow.Name, new[] { user.ChannelNick }, channel.Prefix);
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    internal void Add(FormWindow formWindow, bool readd)
    {
      // Creates and places the node for one window. Null windows, HideMdi values 0 and 1, and
      // windows that already have a node are skipped, so repeated calls are harmless.
      if (formWindow == null || formWindow.HideMdi == 0 || formWindow.HideMdi == 1 || FindNode(formWindow.Name, formWindow.Server) != null)
      {
        return;
      }

      TreebarNode tn = new TreebarNode();
      tn.Name = formWindow.Name;

      bool isExpanded = true;

      // formName is the key into WindowOptions.SavedWindows: "network|windowname" with the window
      // name lower-cased for server-bound child windows, "network|" for server windows, and
      // "windowname|" otherwise. Example: channel #Help on network Net1 gives "Net1|#help";
      // without a saved entry the node starts expanded.
      string formName = formWindow.WindowName + "|";

      if (formWindow.WindowType != WindowType.Tool &&
        formWindow.WindowType != WindowType.Custom &&
        formWindow.WindowType != WindowType.Server &&
        formWindow.Server != null)
      {
        formName = String.Format("{0}|{1}", formWindow.Server.Network, formWindow.WindowName.ToLower());
      }
      else if (formWindow.WindowType == WindowType.Server && formWindow.Server != null)
      {
        formName = formWindow.Server.Network + "|";
      }

      if (WindowOptions.SavedWindows.ContainsKey(formName))
      {
        isExpanded = WindowOptions.SavedWindows[formName].IsExpanded;
      }

      // The window text depends on the collapsed state, so it is computed after isExpanded is
      // known; it also seeds the tooltip and the sort text handed to InsertNodeSorted.
      string text = formWindow.GetWindowText(!isExpanded, string.Empty);

      tn.Text = text;
      tn.ToolTipText = text;
      tn.FontStyle = GetFontStyle(tn);

      // Default icon by window type; a custom or favourite icon registered under the window's own
      // name overrides it, matching the keys ToggleImages adds.
      switch (formWindow.WindowType)
      {
        case WindowType.Server:
          tn.ImageKey = Language.Server; break;
        case WindowType.Panel:
          tn.ImageKey = Language.Monitor; break;
        case WindowType.Tool:
          tn.ImageKey = Language.Tool; break;
        case WindowType.Custom:
          tn.ImageKey = Language.Custom; break;
        case WindowType.Private:
        case WindowType.Chat:
          tn.ImageKey = Language.Private; break;
        case WindowType.Notify:
          tn.ImageKey = Language.Notify; break;
        default:
          tn.ImageKey = Language.Channel; break;
      }

      if (Icons.CustomIconList.ContainsKey(formWindow.Name) ||
        Icons.FavIconList.ContainsKey(formWindow.Name))
      {
        tn.ImageKey = formWindow.Name;
      }

      tn.ForeColor = WindowControl.GetTreebarColor(formWindow);
      // Tag stores the saved expanded state as a bool. AddUser and InsertNodeSorted cast it back
      // to decide whether a node opens when it gets its first child, so window nodes must carry a
      // bool Tag.
      tn.IsExpanded = isExpanded;
      tn.Tag = isExpanded;

      InsertNodeSorted(formWindow, text, tn, readd);

      // The nick list is added only after insertion, because AddUser finds the channel node
      // through FindNode.
      if (formWindow.WindowType == WindowType.Channel)
      {
        AddNicklist(formWindow, tn);
      }
    }

    internal void ChangeText(FormWindow formWindow, string text)
    {
      if (formWindow == null || MainForm.IsClosing)
      {
        return;
      }
      TreebarNode tn = FindNode(formWindow.Name, formWindow.Server);

      // Missing nodes and unchanged text return early. SetShortcutText then runs over the whole
      // tree; while ShowShortcuts is on it rewrites every window node's text from GetWindowText
      // with its number prefix, so in that mode the text passed here is replaced.
      if (tn == null || Strings.Compare(text, tn.Text, false))
      {
        return;
      }
      tn.Text = text;
      tn.ToolTipText = text;

      SetShortcutText();
    }

    internal void RemoveNode(FormWindow formWindow, bool updateSelection)
    {
      // Removes a window's node and tidies its folder: an emptied folder is removed from its own
      // parent or the root, otherwise its label is recounted. Example: closing one of three
      // channels in a folder with ShowCount on leaves "<channel label>: 2".
      if (formWindow == null || MainForm.IsClosing)
      {
        return;
      }
      TreebarNode tn = FindNode(formWindow.Name, formWindow.Server);

      if (tn == null)
      {
        return;
      }

      TreebarNode parent = tn.Parent;

      if (parent != null)
      {
        parent.Nodes.Remove(tn);
        // An empty folder text means the parent is a server or window node rather than a folder,
        // so no count label is kept for it.
        string folderText = GetFolderText(parent.Name);

        if (!string.IsNullOrEmpty(folderText))
        {
          if (parent.Nodes.Count == 0)
          {
            if (parent.Parent != null)
            {
              parent.Parent.Nodes.Remove(parent);
            }
            else
            {
              Nodes.Remove(parent);
            }
          }
          else
          {
            parent.Text = folderText + (ShowCount ? ": " + parent.Nodes.Count : string.Empty);
            parent.ToolTipText = parent.Text;
          }
        }
      }
      else
      {
        Nodes.Remove(tn);
      }

      // Callers removing many nodes, such as ClearNotify, pass false to avoid reselecting after
      // each removal; ResetSelected points selection back at WindowControl.SelectedWindow.
      if (updateSelection)
      {
        ResetSelected();
      }

      // Update all shortcut text
      SetShortcutText();
    }

    internal void ClearUsers(string window)
    {
      if (String.IsNullOrEmpty(window) || MainForm.IsClosing)
      {
        return;
      }
      // The window name must resolve to an open window; every child of its node is then dropped,
      // which for a channel is its nick list.
      FormWindow formWindow = WindowControl.GetFormWindow(window);
      if (formWindow == null)
      {
        return;
      }
      TreebarNode tn = FindNode(formWindow.Name, formWindow.Server);
      if (tn != null)
      {
        tn.Nodes.Clear();
      }
    }

    internal void RemoveUser(string window, string nick)
    {
      if (String.IsNullOrEmpty(window) || MainForm.IsClosing)
      {
        return;
      }
      FormWindow formWindow = WindowControl.GetFormWindow(window);
      if (formWindow == null)
      {
        return;
      }
      TreebarNode tn = FindNode(formWindow.Name, formWindow.Server);
      // Nick nodes are keyed by the nick string given to AddUser, so the nick must match that key
      // to be removed.
      if (tn != null && tn.Nodes.ContainsKey(nick))
      {
        tn.Nodes.RemoveByKey(nick);
      }
    }

    internal void ChangeFocus(FormWindow formWindow)
    {
      if (formWindow == null || MainForm.IsClosing)
      {
        return;
      }
      TreebarNode tn = FindNode(formWindow.Name, formWindow.Server);

      if (tn == null)
      {
        return;
      }
      // Returning when the node is already selected also avoids re-running CollapseOtherNodes on
      // repeated focus changes.
      if (SelectedNode == tn)
      {
        return;
      }
      SelectedNode = tn;

      ZensaLix.Options.Options.MainForm.DockManager.Treebar.CollapseOtherNodes();
    }

    internal void AddUser(string window, string[] nicks, string prefix)
    {
      // Adds nick child nodes to a channel node in NicklistSorting order. Calls from other threads
      // are forwarded synchronously through MainForm.Invoke, so tree changes happen on the UI
      // thread. prefix only has to be non-empty here; it is not applied to the nicks.
      if (ZensaLix.Options.Options.MainForm.InvokeRequired)
      {
        ZensaLix.Options.Options.MainForm.Invoke((MethodInvoker)(() =>
        {
          AddUser(window, nicks, prefix);
        }));
        return;
      }

      FormWindow formWindow = WindowControl.GetFormWindow(window);
      if (formWindow == null || formWindow.WindowType != WindowType.Channel ||
        formWindow.Server == null || MainForm.IsClosing || nicks.Length == 0 ||
        string.IsNullOrEmpty(prefix) || !TreebarShowNicklist)
      {
        return;
      }

      TreebarNode tn = FindNode(formWindow.Name, formWindow.Server);

      if (tn == null)
      {
        return;
      }

      for (int i = 0; i < nicks.Length; i++)
      {
        // Empty and already present nicks are skipped, so overlapping user lists never produce
        // duplicate nodes.
        if (!string.IsNullOrEmpty(nicks[i]) && !tn.Nodes.ContainsKey(nicks[i]))
        {
          Addnick(nicks[i], tn);
        }
      }

      // When the first nick arrives and the channel was saved as expanded (Tag true), the channel
      // node opens; later additions leave its state alone.
      if (tn.Nodes.Count == 1 && (bool)tn.Tag)
      {
        tn.Expand();
      }
    }

    internal void ResetSelected()
    {
      // Does nothing while the context menu is open, so the node that was right-clicked stays
      // highlighted until the menu closes.
      if (ContextMenuStrip != null && ContextMenuStrip.Visible)
      {
        return;
      }

      FormWindow formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);

      if (formWindow == null)
      {
        return;
      }

      TreebarNode tn = FindNode(formWindow.Name, formWindow.Server);
      if (tn != null && SelectedNode != tn)
      {
        SelectedNode = tn;
        // Only a real selection change reapplies the collapse rules.
        ZensaLix.Options.Options.MainForm.DockManager.Treebar.CollapseOtherNodes();
      }
    }

    internal void SetColor(Color color, FormWindow formWindow)
    {
      if (formWindow == null)
      {
        return;
      }
      TreebarNode tn = FindNode(formWindow.Name, formWindow.Server);
      if (tn != null)
      {
        // Only the stored ForeColor changes; DrawNode may still override it for selection, server
        // colouring, flashing or tab colours.
        tn.ForeColor = color;
      }
    }

    internal void ToggleShowCount()
    {
      // Relabels folders one level below the roots with or without the ": n" count, without
      // rebuilding the tree.
      for (int i = 0; i < Nodes.Count; i++)
      {
        for (int x = 0; x < Nodes[i].Nodes.Count; x++)
        {
          if (Strings.Compare(Nodes[i].Nodes[x].Name, "Channel Windows", true) ||
            Strings.Compare(Nodes[i].Nodes[x].Name, "Private Windows", true) ||
            Strings.Compare(Nodes[i].Nodes[x].Name, "Chat Windows", true) ||
            Strings.Compare(Nodes[i].Nodes[x].Name, "Custom Windows", true) ||
            Strings.Compare(Nodes[i].Nodes[x].Name, "Notify Windows", true))
          {
            Nodes[i].Nodes[x].Text = GetFolderText(Nodes[i].Nodes[x].Name) +
              (ShowCount ? ": " + Nodes[i].Nodes[x].Nodes.Count : string.Empty);
            Nodes[i].Nodes[x].ToolTipText = Nodes[i].Nodes[x].Text;
          }
        }
      }
    }

    internal void Reset()
    {
      // Rebuilds the whole tree in WindowControl.Windows order with readd true, so folder collapse
      // state recorded in isCollapsed is restored. Notify entries are added for connected servers
      // unless ShowNotify is 2, then nick lists are rebuilt and selection restored.
      Nodes.Clear();

      foreach (FormWindow win in WindowControl.Windows)
      {
        Add(win, true);
        if (win.WindowType == WindowType.Server && win.Server != null &&
          win.Server.IsConnected && ShowNotify < 2)
        {
          Notify.PopulateTreebar(win.Server);
        }
      }
      ToggleNicklist();
      ResetSelected();
    }

    internal void UpdateFolderColor()
    {
      // Reapplies folder colour 81 to folders at the root and, under roots that are not folders,
      // to folders one level down.
      for (int i = 0; i < Nodes.Count; i++)
      {
        if (!string.IsNullOrEmpty(GetFolderText(Nodes[i].Name)))
        {
          Nodes[i].ForeColor = ColorOptions.GetColor(81);
        }
        else
        {
          for (int x = 0; x < Nodes[i].Nodes.Count; x++)
          {
            if (!string.IsNullOrEmpty(GetFolderText(Nodes[i].Nodes[x].Name)))
            {
              Nodes[i].Nodes[x].ForeColor = ColorOptions.GetColor(81);
            }
          }
        }
      }
    }

    internal void UpdateFontStyle()
    {
      // Every node's style is recomputed recursively before the layout refresh, since text widths
      // can change with the style.
      UpdateFontStyle(Nodes);
      RefreshLayout();
    }

    internal TreebarNode FindNode(string name, Server server)
    {
      // Searches in a fixed order: the roots, the given server node's children, the children of
      // each node under that server (folder contents), then the direct children of every root. The
      // first match wins. Example: a channel filed in a "Channel Windows" folder under its server
      // node is found in the third step; with no server given, only roots and their direct
      // children are searched.
      if (string.IsNullOrEmpty(name))
      {
        return null;
      }
      if (Nodes.ContainsKey(name))
      {
        return Nodes[name];
      }
      if (server != null && Nodes.ContainsKey(server.Name))
      {
        if (Nodes[server.Name].Nodes.ContainsKey(name))
        {
          return Nodes[server.Name].Nodes[name];
        }

        // Below is code for looking for nodes within a folder
        for (int i = 0; i < Nodes[server.Name].Nodes.Count; i++)
        {
          if (Nodes[server.Name].Nodes[i].Nodes.ContainsKey(name))
          {
            return Nodes[server.Name].Nodes[i].Nodes[name];
          }
        }
      }
      for (int i = 0; i < Nodes.Count; i++)
      {
        if (Nodes[i].Nodes.ContainsKey(name))
        {
          return Nodes[i].Nodes[name];
        }
      }
      return null;
    }

    internal void TreebarOnAfterExpand(object sender, TreebarEventArgs e)
    {
      if (e.Node == null)
      {
        return;
      }

      // For a child of a server node, the key "serverwindow¦childname" leaves isCollapsed, which
      // InsertNodeSorted consults when it recreates folders during rebuilds.
      if (e.Node.Parent != null)
      {
        FormWindow dad = WindowControl.GetFormWindow(e.Node.Parent.Name);

        if (dad != null && dad.WindowType == WindowType.Server)
        {
          string key = dad.Name + "¦" + e.Node.Name;
          if (isCollapsed.Contains(key))
          {
            isCollapsed.Remove(key);
          }
        }
      }

      FormWindow formWin = WindowControl.GetFormWindow(e.Node.Name);
      if (formWin == null || formWin.Server == null ||
        (formWin.WindowType != WindowType.Server &&
         formWin.WindowType != WindowType.Channel))
      {
        return;
      }

      // With server colouring on, DrawNode aggregates child colours only for collapsed server
      // nodes, so the server count is refreshed when its state changes.
      if (UseServerColor && formWin.WindowType == WindowType.Server && formWin.Server != null)
      {
        WindowControl.UpdateServerCount(formWin);
      }

      // The SavedWindows key is "network|" for servers and "network|windowname" for channels.
      // DoSave runs when no entry exists, and the second lookup covers the case where DoSave did
      // not create one under this key; the stored IsExpanded is read by Add next time the node is
      // created.
      string formName = formWin.Server.Network + "|";

      if (formWin.WindowType == WindowType.Channel)
      {
        formName += formWin.WindowName;
      }

      if (!WindowOptions.SavedWindows.ContainsKey(formName))
      {
        WindowOptions.DoSave(formWin);
      }

      if (WindowOptions.SavedWindows.ContainsKey(formName))
      {
        WindowOptions.SavedWindows[formName].IsExpanded = true;
      }
    }

    /// <summary>
    /// Mirror of TreebarOnAfterExpand: the server child key is added to isCollapsed once, and
    /// IsExpanded is stored as false for server and channel windows.
    /// </summary>
    internal void TreebarOnAfterCollapse(object sender, TreebarEventArgs e)
    {
      if (e.Node == null)
      {
        return;
      }

      if (e.Node.Parent != null)
      {
        FormWindow dad = WindowControl.GetFormWindow(e.Node.Parent.Name);

        if (dad != null && dad.WindowType == WindowType.Server)
        {
          string key = dad.Name + "¦" + e.Node.Name;
          if (!isCollapsed.Contains(key))
          {
            isCollapsed.Add(key);
          }
        }
      }

      FormWindow formWin = WindowControl.GetFormWindow(e.Node.Name);
      if (formWin == null || formWin.Server == null ||
        (formWin.WindowType != WindowType.Server &&
         formWin.WindowType != WindowType.Channel))
      {
        return;
      }

      if (UseServerColor && formWin.WindowType == WindowType.Server && formWin.Server != null)
      {
        WindowControl.UpdateServerCount(formWin);
      }

      string formName = formWin.Server.Network + "|";

      if (formWin.WindowType == WindowType.Channel)
      {
        formName += formWin.WindowName;
      }

      if (!WindowOptions.SavedWindows.ContainsKey(formName))
      {
        WindowOptions.DoSave(formWin);
      }

      if (WindowOptions.SavedWindows.ContainsKey(formName))
      {
        WindowOptions.SavedWindows[formName].IsExpanded = false;
      }
    }

    internal void ClearNotify(Server server)
    {
      // Removes notify entries from server nodes, for one server or, with null, for all. Entries
      // are gathered first and removed afterwards, because RemoveNode changes the node lists being
      // walked.
      for (int i = 0; i < Nodes.Count; i++)
      {
        FormWindow formWindow = WindowControl.GetFormWindow(Nodes[i].Name);
        if (formWindow != null && formWindow.WindowType == WindowType.Server)
        {
          if (server == null || server == formWindow.Server)
          {
            List<FormWindow> toRemove = new List<FormWindow>();
            for (int x = 0; x < Nodes[i].Nodes.Count; x++)
            {
              if (Strings.Compare(GetFolderText(Nodes[i].Nodes[x].Name), Language.Notify, true))
              {
                for (int j = 0; j < Nodes[i].Nodes[x].Nodes.Count; j++)
                {
                  // A temporary FormWindow only carries the entry's name and server so
                  // RemoveNode's FindNode lookup reaches it; GetNodeText drops any shortcut prefix
                  // from the text.
                  FormWindow win = new FormWindow(
                    Nodes[i].Nodes[x].Nodes[j].Name,
                    WindowType.Notify,
                    GetNodeText(Nodes[i].Nodes[x].Nodes[j].Text),
                    formWindow.Server);
                  toRemove.Add(win);
                }
                break;
              }
              else if (Nodes[i].Nodes[x].Name.StartsWith('\uE211'.ToString(), StringComparison.Ordinal))
              {
                FormWindow win = new FormWindow(
                  Nodes[i].Nodes[x].Name,
                  WindowType.Notify,
                  GetNodeText(Nodes[i].Nodes[x].Text),
                  formWindow.Server);
                toRemove.Add(win);
              }
            }

            for (int w = 0; w < toRemove.Count; w++)
            {
              RemoveNode(toRemove[w], false);
            }
          }
        }
      }
    }

    // Event Handlers //
    protected override void WndProc(ref Message m)
    {
      // When the main form is inactive, the mouse activation message focuses the treebar first, so
      // the same click both activates the application and gives keyboard focus here.
      if (m.Msg == WindowsMessages.WM_MOUSEACTIVATE && CanFocus && !Focused && !Options.Options.MainForm.IsActive)
      {
        Focus();
      }
      base.WndProc(ref m);
    }

    protected override void OnGotFocus(EventArgs e)
    {
      // Focusing the treebar folds the selected window's expanded multi-line topic box back to one
      // line, unless its visibility style is ShowSticky.
      base.OnGotFocus(e);

      FormWindow formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
      if (formWindow == null || formWindow.TopicBox == null ||
        formWindow.TopicBox.VisibilityStyle == VisibilityStyle.ShowSticky ||
        !formWindow.TopicBox.Multiline)
      {
        return;
      }

      formWindow.TopicBox.Multiline = false;
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      // The base handler is not called. The node selected before the press is kept so the
      // left-click logic can compare it with the clicked node.
      TreebarNode selectedNode = SelectedNode;
      TreebarNode treebarNode = GetNodeAt(new Point(e.X, e.Y));

      if (e.Button == MouseButtons.Right)
      {
        // The right-click targets the node only if the point lies within its horizontal bounds, or
        // anywhere with UseFullWidthRightClick, and Control is not held; otherwise a null node
        // makes GenerateMenu build the general menu.
        TreebarNode clickedNode = treebarNode != null && (UseFullWidthRightClick || (e.X >= treebarNode.Bounds.X && e.X < treebarNode.Bounds.X + treebarNode.Bounds.Width)) && (
          Control.ModifierKeys & Keys.Control) != Keys.Control ? treebarNode : null;
        GenerateMenu(clickedNode);
      }

      if (treebarNode == null)
      {
        return;
      }

      FormWindow formWindow = WindowControl.GetFormWindow(treebarNode.Name);
      // A left-click on the arrow of a node with children toggles it. A click on the close icon
      // does nothing here, because OnMouseUp performs the close on release.
      if (e.Button == MouseButtons.Left && treebarNode.Nodes.Count > 0 && ShowArrows && ArrowClicked(new Point(e.X, e.Y)))
      {
        treebarNode.Collapsed = !treebarNode.Collapsed;
      }
      else if (e.Button == MouseButtons.Left && CloseIconClicked(treebarNode, e.X) && formWindow != null)
      {
        return;
      }
      else
      {
        switch (e.Button)
        {
          case MouseButtons.Left:
            // With a previous selection, the click switches windows when that node was a window or
            // the clicked window is not already the selected one; otherwise it breaks out and only
            // selects. Without a previous selection it always selects and switches.
            if (selectedNode != null)
            {
              if (WindowControl.GetFormWindow(selectedNode.Name) != null || (formWindow != null &&
                !Strings.Compare(formWindow.Name, WindowControl.SelectedWindow, true)))
              {
                SelectedNode = treebarNode;
                ChangeWindow(treebarNode);
                return;
              }
              break;
            }
            SelectedNode = treebarNode;
            ChangeWindow(treebarNode);
            return;
          case MouseButtons.Middle:
            // Middle-click closing: a non-notify folder closes all its windows after one
            // confirmation, while a window closes and focus returns to the selected window's edit
            // box.
            if (WindowOptions.MiddleClickClose)
            {
              string folderText = GetFolderText(treebarNode.Name);
              if (!string.IsNullOrEmpty(folderText) && !Strings.Compare(folderText, Language.Notify, true))
              {
                CloseAll(treebarNode);
              }
              else if (formWindow != null)
              {
                formWindow.Close();
                FocusSelectedWindow();
                return;
              }
            }
            break;
        }
      }

      // Reached by right-clicks, arrow toggles, folder and nick clicks, and unhandled
      // middle-clicks, so the clicked node becomes selected.
      SelectedNode = treebarNode;
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      // With close icons disabled nothing is hit-tested. Closing happens on release using the same
      // hit test that OnMouseDown skips on press.
      if (ShowCloseIcon == 0)
      {
        return;
      }

      TreebarNode treebarNode = GetNodeAt(new Point(e.X, e.Y));
      if (treebarNode == null)
      {
        return;
      }
      FormWindow formWindow = WindowControl.GetFormWindow(treebarNode.Name);
      if (e.Button == MouseButtons.Left && CloseIconClicked(treebarNode, e.X) && formWindow != null)
      {
        formWindow.Close();
        FocusSelectedWindow();
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      TreebarNode treebarNode = GetNodeAt(new Point(e.X, e.Y));
      // Tooltip text is refreshed from the window title on every move over a window node, before
      // the base handler runs, so the tip shows current details.
      if (TreebarShowTooltips && treebarNode != null)
      {
        FormWindow formWindow = WindowControl.GetFormWindow(treebarNode.Name);
        if (formWindow != null)
        {
          treebarNode.ToolTipText = WindowControl.GetWindowTitleText(formWindow);
        }
      }
      base.OnMouseMove(e);

      // The cursor becomes a hand only over a hit-testable close icon and returns to the arrow
      // elsewhere; each change is made only when needed.
      if (CloseIconClicked(treebarNode, e.X))
      {
        if (Cursor != Cursors.Hand)
        {
          Cursor = Cursors.Hand;
        }
      }
      else
      {
        if (Cursor != Cursors.Arrow)
        {
          Cursor = Cursors.Arrow;
        }
      }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);

      // Enter switches to the selected node's window; Space builds the menu for the selected node
      // and shows it at the node's position, or at the control's origin when nothing is selected.
      // Both keys are suppressed from further handling.
      switch (e.KeyCode)
      {
        case Keys.Return:
          e.Handled = true;
          e.SuppressKeyPress = true;
          if (SelectedNode != null && WindowControl.GetFormWindow(SelectedNode.Name) != null)
          {
            ChangeWindow(SelectedNode);
          }
          break;
        case Keys.Space:
          GenerateMenu(SelectedNode);
          ContextMenuStrip.Show(this, SelectedNode != null ? SelectedNode.Bounds.Location : new Point(0, 0));
          e.Handled = true;
          e.SuppressKeyPress = true;
          break;
      }
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      // Shift+Tab sends focus to the selected window's edit box but still lets the base class
      // process the key.
      if (keyData == (Keys.Tab | Keys.Shift))
      {
        FocusSelectedWindow();
      }
      return base.ProcessCmdKey(ref msg, keyData);
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
      // The base class scrolls first. Then the wheel direction plus the current Ctrl, Alt and
      // Shift form a mouse key combination compared with the configured treebar bindings: upward
      // movement checks the Prev bindings, downward the Next ones, and the first match activates a
      // window and ends the checks.
      base.OnMouseWheel(e);

      #region Up Scrolling
      if (e.Delta > 0)
      {
        Shortcuts.MouseKeyTypes mouseKeyTypes = Shortcuts.TextMouseToKeys(
          (Control.ModifierKeys & Keys.Control) == Keys.Control,
          (Control.ModifierKeys & Keys.Alt) == Keys.Alt,
          (Control.ModifierKeys & Keys.Shift) == Keys.Shift,
          false, true, false, false);

        if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.TreebarPrev] == mouseKeyTypes)
        {
          WindowControl.ActivateNextChild(false, true, false, false, false, false);
          return;
        }

        if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.TreebarPrevMin] == mouseKeyTypes)
        {
          WindowControl.ActivateNextChild(false, false, false, false, false, false);
          return;
        }

        if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.TreebarPrevCycle] == mouseKeyTypes)
        {
          WindowControl.ActivateNextCycleChild(false, false);
          return;
        }

        if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.TreebarPrevCycleMin] == mouseKeyTypes)
        {
          WindowControl.ActivateNextCycleChild(false, true);
          return;
        }
      }
      #endregion
      #region Down Scrolling
      else if (e.Delta < 0)
      {
        Shortcuts.MouseKeyTypes mouseKeyTypes = Shortcuts.TextMouseToKeys(
          (Control.ModifierKeys & Keys.Control) == Keys.Control,
          (Control.ModifierKeys & Keys.Alt) == Keys.Alt,
          (Control.ModifierKeys & Keys.Shift) == Keys.Shift,
          true, false, false, false);

        if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.TreebarNext] == mouseKeyTypes)
        {
          WindowControl.ActivateNextChild(true, true, false, false, false, false);
          return;
        }

        if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.TreebarNextMin] == mouseKeyTypes)
        {
          WindowControl.ActivateNextChild(true, false, false, false, false, false);
          return;
        }

        if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.TreebarNextCycle] == mouseKeyTypes)
        {
          WindowControl.ActivateNextCycleChild(true, false);
          return;
        }

        if (Shortcuts.MouseShortcuts[Shortcuts.MouseShortcutsEnum.TreebarNextCycleMin] == mouseKeyTypes)
        {
          WindowControl.ActivateNextCycleChild(true, true);
        }
      }
      #endregion
    }

    protected override void OnDragOver(DragEventArgs e)
    {
      base.OnDragOver(e);
      // Drag events go to the tab control hosting the treebar monitor, so the treebar works as a
      // docking drop area. Drag-over needs only that tab control parent; drop and leave also
      // require it to sit inside a DockPanel.
      if (Options.Options.MainForm.DockManager.TreebarMonitor.Parent is CustomTabControl)
      {
        (Options.Options.MainForm.DockManager.TreebarMonitor.Parent as CustomTabControl).DockDragOver(e);
      }
    }

    protected override void OnDragDrop(DragEventArgs e)
    {
      base.OnDragDrop(e);
      if (Options.Options.MainForm.DockManager.TreebarMonitor.Parent is CustomTabControl &&
        Options.Options.MainForm.DockManager.TreebarMonitor.Parent.Parent is DockPanel)
      {
        (Options.Options.MainForm.DockManager.TreebarMonitor.Parent as CustomTabControl).DockDragDrop(e);
      }
    }

    protected override void OnDragLeave(EventArgs e)
    {
      base.OnDragLeave(e);
      if (Options.Options.MainForm.DockManager.TreebarMonitor.Parent is CustomTabControl &&
        Options.Options.MainForm.DockManager.TreebarMonitor.Parent.Parent is DockPanel)
      {
        (Options.Options.MainForm.DockManager.TreebarMonitor.Parent as CustomTabControl).DockDragLeave();
      }
    }

    // Local Methods //
    private void ContextMenuStripOnOpening(object o, CancelEventArgs e)
    {
      // Opening is cancelled when GenerateMenu left the menu empty, for example after an early
      // return for a nick whose channel cannot be resolved.
      e.Cancel = ContextMenuStrip.Items.Count == 0;
    }

    private void CollapseOtherNodes()
    {
      // Two independent rules. With TreebarChanFollow and a selected channel, only that channel's
      // nick list stays open: every channel directly under a root or inside a "channel windows"
      // folder is expanded or collapsed, then the selected node's siblings are. With
      // CollapseOthers and a mode other than Flat, roots are then collapsed as below.
      if (TreebarChanFollow && SelectedNode != null && SelectedNode.Parent != null)
      {
        FormWindow formWindow = WindowControl.GetFormWindow(SelectedNode.Name);
        if (formWindow != null && formWindow.WindowType == WindowType.Channel)
        {
          foreach (TreebarNode item in Nodes)
          {
            foreach (TreebarNode subItem in item.Nodes)
            {
              if (Strings.Compare(subItem.Name,
                "channel windows", true))
              {
                foreach (TreebarNode subsubItem in subItem.Nodes)
                {
                  FormWindow subsubFormWindow = WindowControl.GetFormWindow(subsubItem.Name);
                  if (subsubFormWindow != null
                    && subsubFormWindow.WindowType == WindowType.Channel)
                  {
                    if (subsubFormWindow == formWindow)
                    {
                      subsubItem.IsExpanded = true;
                      subsubItem.ExpandAll();
                    }
                    else
                    {
                      subsubItem.IsExpanded = false;
                      subsubItem.CollapseAll();
                    }
                  }
                }
              }
              else
              {
                FormWindow subFormWindow = WindowControl.GetFormWindow(subItem.Name);
                if (subFormWindow != null &&
                  subFormWindow.WindowType == WindowType.Channel)
                {
                  if (subFormWindow == formWindow)
                  {
                    subItem.IsExpanded = true;
                    subItem.ExpandAll();
                  }
                  else
                  {
                    subItem.IsExpanded = false;
                    subItem.CollapseAll();
                  }
                }
              }
            }
          }

          // expand / collapse all
          for (int x = 0; x < SelectedNode.Parent.Nodes.Count; x++)
          {
            if (SelectedNode.Parent.Nodes[x] == SelectedNode)
            {
              SelectedNode.Parent.Nodes[x].IsExpanded = true;
              SelectedNode.Parent.Nodes[x].ExpandAll();
            }
            else
            {
              SelectedNode.Parent.Nodes[x].IsExpanded = false;
              SelectedNode.Parent.Nodes[x].CollapseAll();
            }
          }
        }
      }

      if (!collapseOthers || ShowMode == TreebarShowMode.Flat)
      {
        return;
      }

      // The root whose name matches the selected window's server name opens and all other roots
      // collapse; a selected window without a server collapses every root. Example: selecting a
      // channel on server node S opens S and closes every other server node.
      FormWindow parent = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
      foreach (TreebarNode item in Nodes)
      {
        if (parent == null || parent.Server == null ||
          !Strings.Compare(parent.Server.Name, item.Name, true))
        {
          item.Collapsed = true;
        }
        else
        {
          item.Collapsed = false;
        }
      }
    }

    private void OnOnNodeDoubleClick(object sender, TreebarEventArgs e)
    {
      // Double-clicking a notify entry raises the notify-list click script event for that nick,
      // with the server window found at the parent or, inside a folder, the grandparent.
      // Double-clicking a nick under a channel opens a query through the /!.query alias with the
      // mode prefix stripped.
      if (SelectedNode != null &&
        SelectedNode.Parent != null &&
        SelectedNode.Name.StartsWith('\uE211'.ToString(), StringComparison.Ordinal))
      {
        FormWindow formWin = WindowControl.GetFormWindow(SelectedNode.Parent.Name);
        if (formWin == null && SelectedNode.Parent.Parent != null)
        {
          formWin = WindowControl.GetFormWindow(SelectedNode.Parent.Parent.Name);
        }
        if (formWin != null)
        {
          Scripting.ClickEvent(MouseOptions.MouseClickNotifylist, GetNodeText(SelectedNode.Text), formWin);
        }
      }
      else if (SelectedNode != null && SelectedNode.Parent != null)
      {
        FormWindow parent = WindowControl.GetFormWindow(SelectedNode.Parent.Name);
        if (parent != null && parent.WindowType == WindowType.Channel)
        {
          string name = IrcCore.StripPrefixfromNick(GetNodeText(SelectedNode.Text), parent.Server);
          Scripting.ExecuteAlias("/!.query " + name, WindowControl.SelectedWindow, null);
        }
      }
    }

    private void DrawNode(object sender, TreebarDrawNodeEventArgs e)
    {
      // Paints one row into the buffered graphics. From left to right: an arrow or glyph one icon
      // width left of the node position, the type icon, a 3-pixel gap, then the text; the close
      // icon sits against the right edge.
      if (e.Node == null)
      {
        return;
      }

      var text = e.Node.Text;
      bool isSelected = e.Node == SelectedNode;

      Graphics g = BufferedGraphics.Graphics;
      if (g == null)
      {
        return;
      }

      // Definitions
      Rectangle rect = new Rectangle(0, e.Y, ClientWidth, NodeHeight);
      // Only selected rows are filled; unselected rows keep the control background, but bgColor
      // still feeds arrow contrast, text drawing and the flash overlay.
      Color bgColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarBackground) :
        ColorOptions.GetRealEventColor(EventNameColors.Treebar, 58);

      if (isSelected)
      {
        using (SolidBrush solidBrush = new SolidBrush(bgColor))
        {
          g.FillRectangle(solidBrush, rect);
        }
      }

      int nodePos = GetNodePos(e.Node);
      int textLeft = nodePos;
      int lineCenter = e.Y + (NodeSpacing / 2);
      // verticalCenter is the top of an icon centred in the row. Example: with NodeHeight 20 and
      // IconSize 16 it is e.Y + 2.
      int verticalCenter = e.Y + (NodeHeight - IconSize) / 2;
      int iconX = nodePos;

      #region Show Arrows
      if (ShowArrows && e.Node.Nodes.Count > 0)
      {
        if (ShowMode == TreebarShowMode.Arrows || ShowMode == TreebarShowMode.Flat)
        {
          // Arrows contrast with the background: above a perceived brightness of 130 the dark keys
          // "right" and "arrow" are used, otherwise the light ones. Drawing errors are logged and
          // ignored so one bad image does not stop the row.
          string arrowWhite = "right_white";
          string arrowToggleWhite = "arrow_white";
          if (Drawing.PerceivedBrightness(bgColor) > 130)
          {
            arrowWhite = "right";
            arrowToggleWhite = "arrow";
          }

          if (e.Node.Collapsed && ImageList.ContainsKey(arrowWhite))
          {
            try
            {
              BufferedGraphics.Graphics.DrawImage(ImageList[arrowWhite], nodePos - IconSize, verticalCenter, IconSize, IconSize);
            }
            catch (Exception ex)
            {
              Tools.SDebug("Treebar error6; " + ex.Message);
            }
          }
          else if (!e.Node.Collapsed && ImageList.ContainsKey(arrowToggleWhite))
          {
            try
            {
              BufferedGraphics.Graphics.DrawImage(ImageList[arrowToggleWhite], nodePos - IconSize, verticalCenter, IconSize, IconSize);
            }
            catch (Exception ex)
            {
              Tools.SDebug("Treebar error7; " + ex.Message);
            }
          }
        }
      }
      #endregion
      #region Show Icons
      if (TreebarShowIcons && !string.IsNullOrEmpty(e.Node.ImageKey) &&
        ImageList.ContainsKey(e.Node.ImageKey))
      {
        try
        {
          g.DrawImage(ImageList[e.Node.ImageKey], iconX, verticalCenter, IconSize, IconSize);
        }
        catch (Exception ex)
        {
          Tools.SDebug("Treebar error8; " + ex.Message);
        }
        // nodePos advances past the icon only when one is drawn, so rows without an icon start
        // their text at the indent.
        nodePos += IconSize;
      }
      #endregion
      #region Other Icons
      // Lines mode with visual styles draws dotted connectors: a half-row vertical line for the
      // last sibling, a full-height one otherwise, a horizontal stub to the node, and one
      // continuation line per ancestor that has a following sibling, each IconSize further left.
      // The very first root gets no upward line.
      if (ShowMode == TreebarShowMode.Lines && Application.RenderWithVisualStyles)
      {
        Color bg = SystemColors.ControlLight;
        // Dark lines on light backgrounds and light lines on dark ones; the selected row uses the
        // selected text colour.
        if (Drawing.PerceivedBrightness(ColorOptions.GetRealEventColor(EventNameColors.Treebar, 58)) > 130)
        {
          bg = SystemColors.ControlDark;
        }
        if (isSelected)
        {
          bg = ColorOptions.GetColor(Enums.Color.SelectedTreebarText);
        }
        using (Pen pen = new Pen(bg, 1))
        {
          pen.DashStyle = DashStyle.Dot;

          TreebarNode tNode = e.Node;
          int nodeCenter = e.Y + (NodeHeight / 2);
          int newCountX = e.Node.Bounds.X - 2 - (IconSize / 2);

          if (Root.Children.Count <= 0 || e.Node != Root.Children[0])
          {
            if (e.Node.NextNode == null)
            {
              g.DrawLine(pen, newCountX, e.Y, newCountX, nodeCenter);
            }
            else
            {
              g.DrawLine(pen, newCountX, e.Y, newCountX, e.Y + e.Node.Bounds.Height);
            }
          }

          g.DrawLine(pen, newCountX, nodeCenter, e.Node.Bounds.X, nodeCenter);

          while (tNode.Parent != null)
          {
            newCountX -= IconSize;
            tNode = tNode.Parent;
            if (tNode.NextNode != null)
            {
              g.DrawLine(pen, newCountX, e.Y, newCountX, e.Y + e.Node.Bounds.Height);
            }
          }
        }

        // Nodes with children get the theme's closed or opened tree glyph at the spot arrow images
        // use.
        if (e.Node.Nodes.Count > 0)
        {
          VisualStyleRenderer renderer = new VisualStyleRenderer(VisualStyleElement.TreeView.Glyph.Closed);
          VisualStyleRenderer renderer2 = new VisualStyleRenderer(VisualStyleElement.TreeView.Glyph.Opened);

          if (e.Node.Collapsed)
          {
            renderer.DrawBackground(BufferedGraphics.Graphics, new Rectangle(textLeft - IconSize, verticalCenter, IconSize, IconSize));
          }
          else if (!e.Node.Collapsed)
          {
            renderer2.DrawBackground(BufferedGraphics.Graphics, new Rectangle(textLeft - IconSize, verticalCenter, IconSize, IconSize));
          }
        }
      }
      nodePos += 3;
      #endregion

      #region Flashing
      FormWindow formWin = WindowControl.GetFormWindow(e.Node.Name);

      // A flashing window gets the highlight icon one icon width left of its type icon, except
      // private windows named in the flashing exclude list.
      if (formWin != null && formWin.IsFlashing && ImageList.ContainsKey(Language.Highlight) &&
        ImageList[Language.Highlight] != null)
      {
        if (formWin.WindowType != WindowType.Private ||
          !Options.Options.FlashingExcludeList.Contains(formWin.WindowName))
        {
          try
          {
            BufferedGraphics.Graphics.DrawImage(ImageList[Language.Highlight], iconX - IconSize, verticalCenter, IconSize, IconSize);
          }
          catch (Exception ex)
          {
            Tools.SDebug("Treebar error9; " + ex.Message);
          }
        }
      }

      // During the on phase of a flash the type icon is covered with bgColor at alpha 190, so it
      // blinks. The fill's left works out to the icon's left, since nodePos was advanced by
      // IconSize and 3 and both are subtracted again. Inflating a zero-size rectangle at
      // lineCenter + LineHeight / 2 puts its top IconSize / 2 higher; with IconSize 16, top =
      // lineCenter + LineHeight / 2 - 8.
      if (formWin != null && formWin.IsFlashing && formWin.FlashOn && TreebarShowIcons &&
        WindowOptions.FlashIcons && ImageList != null && ImageList.ContainsKey(e.Node.ImageKey) &&
        ImageList[e.Node.ImageKey] != null)
      {
        if (formWin.WindowType != WindowType.Private ||
          !Options.Options.FlashingExcludeList.Contains(formWin.WindowName))
        {
          using (Brush b = new SolidBrush(Color.FromArgb(190, bgColor.R, bgColor.G, bgColor.B)))
          {
            int width = IconSize;
            int height = IconSize;
            int x = IconSize / 2;
            int y = lineCenter + (LineHeight / 2);
            Rectangle rect2 = new Rectangle(x, y, 0, 0);
            rect2.Inflate(width / 2, height / 2);
            g.FillRectangle(b, nodePos - IconSize - 3, rect2.Y, width, height);
          }
        }
      }
      #endregion

      // Nick rows are recognised by a parent that is expanded and resolves to a channel window;
      // their mode and away state then choose the colours instead of the node's ForeColor.
      FormWindow parentFormWindow = (e.Node.Parent != null &&
        e.Node.Parent.IsExpanded) ? WindowControl.GetFormWindow(e.Node.Parent.Name) : null;

      int width1 = e.Node.TextSize.Width;
      if (parentFormWindow != null && parentFormWindow.Server != null && parentFormWindow.WindowType == WindowType.Channel)
      {
        string nick = parentFormWindow.Server.Nick;
        string nicklistPrefixes = parentFormWindow.Server.UserPrefix;
        char ch = '\0';
        string userPrefix = string.Empty;

        // The first character is compared with every symbol in the server's prefix list;
        // GetCharFromPrefix turns a match into the mode letter used by the switch below. A nick
        // without a known prefix keeps ch as '\0' and is drawn whole.
        for (int i = nicklistPrefixes.Length - 1; i > -1; i--)
        {
          if (text[0] == nicklistPrefixes[i])
          {
            userPrefix = nicklistPrefixes[i].ToString();
            ch = IrcCore.GetCharFromPrefix(nicklistPrefixes[i], parentFormWindow.Server);
          }
        }
        text = IrcCore.StripPrefixfromNick(text, parentFormWindow.Server);

        // Away colouring needs away tracking on and the stripped nick present in the server's user
        // list.
        bool useAway = IrcCore.TrackAway && parentFormWindow.Server.Users.ContainsKey(text) &&
                                      parentFormWindow.Server.Users[text].IsAway;
        bool isYou = Strings.Compare(text, nick, true);
        bool drawn = false;
        var e2Text = e.Node.Text;

        var fontStyle = Treebarwpr;
        // Prefixes are drawn and measured in the Treebarwpr style, so the nick text starts right
        // after the measured prefix width.
        var prefixSize = MeasureString(userPrefix, fontStyle);

        // Each mode case draws the prefix and the rest of the nick in separate colours or, with
        // TreebarStripPrefix, only the rest. Selection overrides both colours, and your own nick
        // and away users get their own colour slots.
        switch (ch)
        {
          case 'q':
            drawn = true;
            if (!TreebarStripPrefix)
            {
              Color pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou && !NicklistBox.NicklistYouFollow ? ColorOptions.GetColor(68) : ColorOptions.GetColor(100));
              DrawText(userPrefix, nodePos + prefixSize.Width, nodePos, lineCenter, fontStyle, bgColor, pColor);

              pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou ? (Color)ColorOptions.Colors[68] : (useAway ? ColorOptions.GetColor(80) : ColorOptions.GetColor(102)));
              // Italic FixedSys needs a wider prefix offset: 8 pixels for the exact name FixedSys
              // and 6 for other names beginning with it.
              if (Strings.Compare(TreebarFont, "FixedSys", true) && fontStyle == FontStyle.Italic)
              {
                prefixSize.Width += 8;
              }
              else if (TreebarFont.StartsWith("FixedSys", StringComparison.OrdinalIgnoreCase) && fontStyle == FontStyle.Italic)
              {
                prefixSize.Width += 6;
              }

              DrawText(e2Text.Substring(1), nodePos + width1, nodePos + prefixSize.Width, lineCenter, e.Node.FontStyle, bgColor, pColor);
            }
            else
            {
              Color pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou ? ColorOptions.GetColor(68) : (useAway ? ColorOptions.GetColor(80) : ColorOptions.GetColor(102)));
              Size stripSize = MeasureString(e2Text.Substring(1), fontStyle);

              DrawText(e2Text.Substring(1), nodePos + stripSize.Width, nodePos, lineCenter, e.Node.FontStyle, bgColor, pColor);
            }
            break;
          case 'a':
            drawn = true;
            if (!TreebarStripPrefix)
            {
              Color pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou && !NicklistBox.NicklistYouFollow ? ColorOptions.GetColor(68) : ColorOptions.GetColor(99));
              DrawText(userPrefix, nodePos + prefixSize.Width, nodePos, lineCenter, fontStyle, bgColor, pColor);

              pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou ? ColorOptions.GetColor(68) : (useAway ? ColorOptions.GetColor(80) : ColorOptions.GetColor(101)));
              if (Strings.Compare(TreebarFont, "FixedSys", true) && fontStyle == FontStyle.Italic)
              {
                prefixSize.Width += 8;
              }
              else if (TreebarFont.StartsWith("FixedSys", StringComparison.OrdinalIgnoreCase) && fontStyle == FontStyle.Italic)
              {
                prefixSize.Width += 6;
              }

              DrawText(e2Text.Substring(1), nodePos + width1, nodePos + prefixSize.Width, lineCenter, e.Node.FontStyle, bgColor, pColor);
            }
            else
            {
              Color pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou ? ColorOptions.GetColor(68) : (useAway ? ColorOptions.GetColor(80) : ColorOptions.GetColor(101)));
              Size stripSize = MeasureString(e2Text.Substring(1), fontStyle);

              DrawText(e2Text.Substring(1), nodePos + stripSize.Width, nodePos, lineCenter, e.Node.FontStyle, bgColor, pColor);
            }
            break;
          case 'o':
            drawn = true;
            if (!TreebarStripPrefix)
            {
              Color pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou && !NicklistBox.NicklistYouFollow ? ColorOptions.GetColor(68) : ColorOptions.GetColor(73));
              DrawText(userPrefix, nodePos + prefixSize.Width, nodePos, lineCenter, fontStyle, bgColor, pColor);

              pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou ? ColorOptions.GetColor(68) : (useAway ? ColorOptions.GetColor(80) : ColorOptions.GetColor(70)));
              if (Strings.Compare(TreebarFont, "FixedSys", true) && fontStyle == FontStyle.Italic)
              {
                prefixSize.Width += 8;
              }
              else if (TreebarFont.StartsWith("FixedSys", StringComparison.OrdinalIgnoreCase) && fontStyle == FontStyle.Italic)
              {
                prefixSize.Width += 6;
              }

              DrawText(e2Text.Substring(1), nodePos + width1, nodePos + prefixSize.Width, lineCenter, e.Node.FontStyle, bgColor, pColor);
            }
            else
            {
              Color pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou ? ColorOptions.GetColor(68) : (useAway ? ColorOptions.GetColor(80) : ColorOptions.GetColor(70)));
              Size stripSize = MeasureString(e2Text.Substring(1), fontStyle);

              DrawText(e2Text.Substring(1), nodePos + stripSize.Width, nodePos, lineCenter, e.Node.FontStyle, bgColor, pColor);
            }
            break;
          case 'h':
            drawn = true;
            if (!TreebarStripPrefix)
            {
              Color pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou && !TreebarYouFollow ? ColorOptions.GetColor(68) : ColorOptions.GetColor(74));
              DrawText(userPrefix, nodePos + prefixSize.Width, nodePos, lineCenter, fontStyle, bgColor, pColor);

              pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou ? ColorOptions.GetColor(68) : (useAway ? ColorOptions.GetColor(80) : ColorOptions.GetColor(71)));
              if (Strings.Compare(TreebarFont, "FixedSys", true) && fontStyle == FontStyle.Italic)
              {
                prefixSize.Width += 8;
              }
              else if (TreebarFont.StartsWith("FixedSys", StringComparison.OrdinalIgnoreCase) && fontStyle == FontStyle.Italic)
              {
                prefixSize.Width += 6;
              }

              DrawText(e2Text.Substring(1), nodePos + width1, nodePos + prefixSize.Width, lineCenter, e.Node.FontStyle, bgColor, pColor);
            }
            else
            {
              Color pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou ? ColorOptions.GetColor(68) : (useAway ? ColorOptions.GetColor(80) : ColorOptions.GetColor(71)));
              Size stripSize = MeasureString(e2Text.Substring(1), fontStyle);

              DrawText(e2Text.Substring(1), nodePos + stripSize.Width, nodePos, lineCenter, e.Node.FontStyle, bgColor, pColor);
            }
            break;
          case 'v':
            drawn = true;
            if (!TreebarStripPrefix)
            {
              Color pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou && !TreebarYouFollow ? ColorOptions.GetColor(68) : ColorOptions.GetColor(75));
              DrawText(userPrefix, nodePos + prefixSize.Width, nodePos, lineCenter, fontStyle, bgColor, pColor);

              pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou ? ColorOptions.GetColor(68) : (useAway ? ColorOptions.GetColor(80) : ColorOptions.GetColor(72)));
              if (Strings.Compare(TreebarFont, "FixedSys", true) && fontStyle == FontStyle.Italic)
              {
                prefixSize.Width += 8;
              }
              else if (TreebarFont.StartsWith("FixedSys", StringComparison.OrdinalIgnoreCase) && fontStyle == FontStyle.Italic)
              {
                prefixSize.Width += 6;
              }

              DrawText(e2Text.Substring(1), nodePos + width1, nodePos + prefixSize.Width, lineCenter, e.Node.FontStyle, bgColor, pColor);
            }
            else
            {
              Color pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou ? ColorOptions.GetColor(68) : (useAway ? ColorOptions.GetColor(80) : ColorOptions.GetColor(72)));
              Size stripSize = MeasureString(e2Text.Substring(1), fontStyle);

              DrawText(e2Text.Substring(1), nodePos + stripSize.Width, nodePos, lineCenter, e.Node.FontStyle, bgColor, pColor);
            }
            break;
        }

        // Nicks with no recognised mode letter are drawn whole in the plain nick colour.
        if (!drawn)
        {
          Color pColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : (isYou ? ColorOptions.GetColor(68) : (useAway ? ColorOptions.GetColor(80) : ColorOptions.GetColor(69)));
          DrawText(e2Text, nodePos + width1, nodePos, lineCenter, e.Node.FontStyle, bgColor, pColor);
        }
      }
      else // other nodes
      {
        Color drawColor = isSelected ? ColorOptions.GetColor(Enums.Color.SelectedTreebarText) : e.Node.ForeColor;

        // A collapsed, unselected server node with server colouring on takes the colour of the
        // highest WindowColor among that server's windows, so activity in hidden children shows on
        // the server row.
        if (!isSelected && UseServerColor && formWin != null && formWin.WindowType == WindowType.Server && e.Node.Collapsed)
        {
          WindowColorEnum colorState = WindowColorEnum.Normal;
          foreach (FormWindow win in WindowControl.Windows)
          {
            if (win.Server == formWin.Server && win.WindowColor > colorState)
            {
              colorState = win.WindowColor;
            }
          }
          drawColor = WindowControl.GetTreebarColor(colorState, WindowType.Server);
        }

        // Flashing text alternates between the treebar text event colour and colour 65 with
        // FlashOn; tab colours, when enabled, can then replace both text and background colour.
        if (!isSelected && Highlights.FlashText && formWin != null && formWin.IsFlashing)
        {
          if (formWin.WindowType != WindowType.Private ||
            !Options.Options.FlashingExcludeList.Contains(formWin.WindowName))
          {
            drawColor = formWin.FlashOn ? ColorOptions.GetRealEventColor(EventNameColors.TreebarText, 62) : ColorOptions.GetColor(65);
          }
        }

        if (!isSelected && TabColors.UseTabColors && formWin != null)
        {
          TabColors.GetTabColor(drawColor,
            bgColor,
            formWin.WindowName,
            formWin.Server != null ? formWin.Server.NetworkFromServer : string.Empty,
            true,
            out drawColor, out bgColor);
        }

        DrawText(e.Node.Text, nodePos + width1, nodePos, lineCenter, e.Node.FontStyle, bgColor, drawColor);
      }

      // The close icon occupies the IconSizeBorder strip at the right edge, the same strip
      // CloseIconClicked tests, and only window nodes get one.
      if (ShowCloseIcon == 2 ||
         (ShowCloseIcon == 1 && HoverNode == e.Node) ||
         (ShowCloseIcon == 3 && SelectedNode == e.Node))
      {
        if (formWin != null)
        {
          try
          {
            g.DrawImage(Icons.TreebarCloseIcon, ClientWidth - IconSizeBorder, verticalCenter, IconSize, IconSize);
          }
          catch (Exception ex)
          {
            Tools.SDebug("Treebar error10; " + ex.Message);
          }
        }
      }
    }

    private void ChangeFont(object sender, EventArgs e)
    {
      // Opens the treebar font dialog with Segoe UI 9 regular as the default and the current
      // static font as the selection.
      new CustomFontDialog(MainForm.GetTopForm(FindForm()), null, CustomFontDialog.FontDialogType.Treebar, false, false, "Segoe UI", 9, FontStyle.Regular, TreebarFont, TreebarFontSize, TreebarFontStyle).Show(MainForm.GetTopForm(FindForm()));
    }

    private void AddNicklist(FormWindow formWindow, TreebarNode tn)
    {
      // Clears the channel node's children and, with the nick list shown and the channel known to
      // its server, adds each user under the dictionary's lock.
      tn.Nodes.Clear();
      if (!TreebarShowNicklist || formWindow.Server == null || !formWindow.Server.Channels.ContainsKey(formWindow.WindowName))
      {
        return;
      }
      Channel channel = formWindow.Server.Channels[formWindow.WindowName];
      if (channel == null)
      {
        return;
      }

      SafeDictionary<string, ChannelUser> dict = channel.Users;
      lock (dict.SyncRoot)
      {
        foreach (string key in dict.Keys)
        {
          ChannelUser user = dict[key];
          if (user != null)
          {
            AddUser(formWindow.Name, new[] { user.ChannelNick }, channel.Prefix);
          }
        }
      }
    }

    private void ChangeWindow(TreebarNode treeNode)
    {
      // Shift with MiddleClickClose closes: a window node closes, a non-notify folder closes all
      // its windows, and selection is restored. Ctrl minimises a visible window or every window in
      // a folder. Otherwise a window node becomes the selected window, collapse rules apply and
      // its edit box takes focus.
      if (treeNode == null)
      {
        return;
      }

      FormWindow window = WindowControl.GetFormWindow(treeNode.Name);

      if (WindowOptions.MiddleClickClose && Control.ModifierKeys == Keys.Shift)
      {
        string folderText = GetFolderText(treeNode.Name);
        if (window != null)
        {
          window.Close();
        }
        else if (!string.IsNullOrEmpty(GetFolderText(treeNode.Name)) && !Strings.Compare(folderText, Language.Notify, true))
        {
          CloseAll(treeNode);
        }
        ResetSelected();
        return;
      }

      if (Control.ModifierKeys == Keys.Control)
      {
        if (window != null)
        {
          if (window.Visible)
          {
            window.WindowState = FormWindowState.Minimized;
          }
        }
        else if (!string.IsNullOrEmpty(GetFolderText(treeNode.Name)))
        {
          MinimizeAll(treeNode);
        }
        return;
      }

      if (window == null)
      {
        return;
      }

      WindowControl.SelectedWindow = treeNode.Name;
      ZensaLix.Options.Options.MainForm.DockManager.Treebar.CollapseOtherNodes();
      if (window.Editbox != null && !window.Editbox.Focused)
      {
        window.Editbox.Focus();
      }
    }

    private void CloseAllClick(object sender, EventArgs e)
    {
      CustomMenuItem cmi = sender as CustomMenuItem;
      if (cmi == null || cmi.Tag == null)
      {
        return;
      }
      TreebarNode node = cmi.Tag as TreebarNode;
      if (node == null)
      {
        return;
      }
      CloseAll(node);
    }

    private void GenerateMenu(TreebarNode treeNode)
    {
      // Rebuilds the menu for a node or, given null, the general treebar menu. Every node branch
      // returns before the general items, so those only appear for clicks on empty space or with
      // Control held.
      ContextMenuStrip.Items.Clear();
      if (treeNode != null)
      {
        var isNotify = treeNode.Name.StartsWith('\uE211'.ToString(), StringComparison.Ordinal);

        FormWindow parentFormWindow = WindowControl.GetFormWindow(treeNode.Name);
        if (parentFormWindow != null)
        {
          // Holding Shift inverts TreebarWindowMenu, showing the other of the two window menus.
          Menus.GenerateMenu(
            treeNode.Name,
            Control.ModifierKeys == Keys.Shift ? !TreebarWindowMenu : TreebarWindowMenu,
            "treebar",
            ContextMenuStrip.Items);
        }
        else if (isNotify)
        {
          // The server window is the parent for entries directly under a server, or the
          // grandparent for entries inside a Notify folder.
          if (treeNode.Parent != null)
          {
            parentFormWindow = WindowControl.GetFormWindow(treeNode.Parent.Name);
            if (parentFormWindow == null && treeNode.Parent.Parent != null)
            {
              parentFormWindow = WindowControl.GetFormWindow(treeNode.Parent.Parent.Name);
            }
          }

          if (parentFormWindow == null || parentFormWindow.Server == null)
          {
            return;
          }

          string nick = IrcCore.StripPrefixfromNick(treeNode.Text, parentFormWindow.Server);
          User user = parentFormWindow.Server != null && parentFormWindow.Server.Users.ContainsKey(nick) ?
            parentFormWindow.Server.Users[nick] : null;

          // These variables describe the menu to the script handlers: the Query menu is built with
          // a notify menu type and treebar context.
          var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
          dict.Add("$menu", "query");
          dict.Add("$menutype", "notify");
          dict.Add("$menucontext", "treebar");
          var menu = Menus.BuildMenu("Query");
          if (menu == null)
          {
            return;
          }

          Scripting.OnMenu(menu,
             user,
             null,
             parentFormWindow.Server,
             ContextMenuStrip.Items,
             new[] { nick },
             dict,
             parentFormWindow.Name,
             OnMenuType.Private,
             OnMenuContext.Treebar,
             false);

        }
        else if (!string.IsNullOrEmpty(GetFolderText(treeNode.Name)))
        {
          // Folder menus offer a folder icon choice, checked as Default when no folder icon file
          // is set. The Notify folder adds refresh and options items; other folders add
          // minimise-all and close-all items tagged with the folder node.
          CustomMenuItem folderCmi = new CustomMenuItem();
          folderCmi.Text = Language.Icon;
          CustomMenuItem defaultCmi = new CustomMenuItem();
          defaultCmi.Text = Language.Default;
          defaultCmi.Click += IconDefaultOnClick;
          defaultCmi.Checked = string.IsNullOrEmpty(Icons.FolderIconFile);
          CustomMenuItem selectCmi = new CustomMenuItem();
          selectCmi.Text = Language.Select;
          selectCmi.Click += IconSelectOnClick;

          folderCmi.DropDownItems.Add(defaultCmi);
          folderCmi.DropDownItems.Add(new ToolStripSeparator());
          folderCmi.DropDownItems.Add(selectCmi);
          ContextMenuStrip.Items.Add(folderCmi);

          if (Strings.Compare(GetFolderText(treeNode.Name), Language.Notify, true))
          {
            folderCmi = new CustomMenuItem();
            folderCmi.Text = Language.Update;
            folderCmi.Click += ((sender, args) =>
            {
              Scripting.ExecuteAlias("/notify", WindowControl.SelectedWindow, null);
            });
            ContextMenuStrip.Items.Add(folderCmi);

            folderCmi = new CustomMenuItem();
            folderCmi.Text = Language.Options;
            folderCmi.Click += ((a, b) =>
            {
              Scripting.ExecuteAlias("/options -t Notify", WindowControl.SelectedWindow, null);
            });
            ContextMenuStrip.Items.Add(folderCmi);
          }

          else
          {
            folderCmi = new CustomMenuItem();
            folderCmi.Text = Language.MinimizeAll;
            folderCmi.Click += MinimizeAllClick;
            folderCmi.Tag = treeNode;
            ContextMenuStrip.Items.Add(folderCmi);

            folderCmi = new CustomMenuItem();
            folderCmi.Text = Language.CloseAll;
            folderCmi.Click += CloseAllClick;
            folderCmi.Tag = treeNode;
            ContextMenuStrip.Items.Add(folderCmi);
          }
        }
        else if (treeNode.Parent != null)
        {
          // Nick nodes get the channel nicklist menu, and the nick is selected in the channel
          // window's own nick list before the menu is built.
          FormWindow parent = WindowControl.GetFormWindow(treeNode.Parent.Name);
          if (parent == null || parent.WindowType != WindowType.Channel ||
            parent.Server == null)
          {
            return;
          }

          string nick = IrcCore.StripPrefixfromNick(treeNode.Text, parent.Server);
          Channel chan = Scripting.FindChannel(parent);
          User user = parent.Server != null && parent.Server.Users.ContainsKey(nick) ?
            parent.Server.Users[nick] : null;

          var chash = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
          if (parent.Nicklist != null)
          {
            parent.Nicklist.SelectNick(nick);
          }
          chash.Add("$menu", "nicklist");
          chash.Add("$menutype", "nicklist");
          chash.Add("$menucontext", "window");
          var menu = Menus.BuildMenu("Nicklist");
          if (menu == null)
          {
            return;
          }

          Scripting.OnMenu(menu,
            user,
            chan,
            parent.Server,
            ContextMenuStrip.Items,
            new[] { nick },
            chash,
            parent.Name,
            OnMenuType.Nicklist,
            OnMenuContext.Treebar,
            false);
        }
        return;
      }

      if (ContextMenuStrip.Items.Count > 0)
      {
        ContextMenuStrip.Items.Add(new ToolStripSeparator());
      }

      CustomMenuItem cmi = new CustomMenuItem();
      cmi.Text = Language.NewWindow;
      cmi.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.CtrlT);
      cmi.Click += ((a, b) =>
      {
        Options.Options.MainForm.OpenServerWin();
      });
      ContextMenuStrip.Items.Add(cmi);

      ContextMenuStrip.Items.Add(new ToolStripSeparator());

      cmi = new CustomMenuItem();
      cmi.Text = Language.ExpandAll;
      // The tags "expandall" and "collapsall" are the commands WindowControl.ParseDockMenu reads
      // from the clicked item.
      cmi.Tag = "expandall";
      cmi.Click += WindowControl.ParseDockMenu;
      ContextMenuStrip.Items.Add(cmi);

      cmi = new CustomMenuItem();
      cmi.Text = Language.CollapseAll;
      cmi.Tag = "collapsall";
      cmi.Click += WindowControl.ParseDockMenu;
      ContextMenuStrip.Items.Add(cmi);

      ContextMenuStrip.Items.Add(new ToolStripSeparator());

      cmi = new CustomMenuItem();
      cmi.Text = Language.NotifyList;
      ContextMenuStrip.Items.Add(cmi);

      CustomMenuItem cmi2 = new CustomMenuItem();
      cmi2.Text = Language.All;
      // The checked notify choice reflects ShowNotify values 0, 1 and 2.
      cmi2.Checked = ShowNotify == 0;
      cmi2.Click += NotifyAllClick;
      cmi.DropDownItems.Add(cmi2);

      cmi2 = new CustomMenuItem();
      cmi2.Text = Language.Online;
      cmi2.Checked = ShowNotify == 1;
      cmi2.Click += NotifyOnlineClick;
      cmi.DropDownItems.Add(cmi2);

      cmi2 = new CustomMenuItem();
      cmi2.Text = Language.None;
      cmi2.Checked = ShowNotify == 2;
      cmi2.Click += NotifyNoneClick;
      cmi.DropDownItems.Add(cmi2);

      cmi = new CustomMenuItem();
      cmi.Text = Language.ShowMenu;
      ContextMenuStrip.Items.Add(cmi);

      cmi2 = new CustomMenuItem();
      cmi2.Text = Language.System;
      cmi2.Checked = !TreebarWindowMenu;
      cmi2.Click += MenuSystemClick;
      cmi.DropDownItems.Add(cmi2);

      cmi2 = new CustomMenuItem();
      cmi2.Text = Language.Window;
      cmi2.Checked = TreebarWindowMenu;
      cmi2.Click += MenuWindowClick;
      cmi.DropDownItems.Add(cmi2);

      ContextMenuStrip.Items.Add(new ToolStripSeparator());

      cmi = new CustomMenuItem();
      cmi.Text = Language.ShowCount;
      cmi.Click += ShowCountClick;
      cmi.Checked = ShowCount;
      ContextMenuStrip.Items.Add(cmi);

      cmi = new CustomMenuItem();
      cmi.Text = Language.ShowUnreadCount;
      cmi.Click += ShowUnreadCountClick;
      cmi.Checked = ShowUnreadMessageCount;
      ContextMenuStrip.Items.Add(cmi);

      cmi = new CustomMenuItem();
      cmi.Text = Language.UseFolders;
      cmi.Click += UseFoldersClick;
      cmi.Checked = UseFolders;
      ContextMenuStrip.Items.Add(cmi);

      ContextMenuStrip.Items.Add(new ToolStripSeparator());

      cmi = new CustomMenuItem();
      cmi.Text = Language.MarkAsRead;
      cmi.Click += ((sender, args) =>
      {
        Scripting.ExecuteAlias("/amark", WindowControl.SelectedWindow, null);
      });
      // The mark-as-read items are enabled only when WindowControl reports unread servers, or an
      // unread current server.
      cmi.Enabled = WindowControl.UnreadServers();
      ContextMenuStrip.Items.Add(cmi);

      cmi = new CustomMenuItem();
      cmi.Text = Language.MarkServerAsRead;
      cmi.Click += ((sender, args) =>
      {
        Scripting.ExecuteAlias("/amark -s", WindowControl.SelectedWindow, null);
      });
      cmi.Enabled = WindowControl.UnreadServer();
      ContextMenuStrip.Items.Add(cmi);

      ContextMenuStrip.Items.Add(new ToolStripSeparator());

      cmi = new CustomMenuItem();
      cmi.Text = Language.LockBars;
      cmi.Click += MainForm.ToggleBars;
      cmi.Checked = General.LockToolbars;
      ContextMenuStrip.Items.Add(cmi);

      ContextMenuStrip.Items.Add(new ToolStripSeparator());

      cmi = new CustomMenuItem();
      cmi.Text = Language.ChangeFont;
      cmi.Click += ChangeFont;
      ContextMenuStrip.Items.Add(cmi);

      ContextMenuStrip.Items.Add(new ToolStripSeparator());

      cmi = new CustomMenuItem();
      cmi.Text = Language.Options;
      cmi.Click += ((a, b) =>
      {
        Scripting.ExecuteAlias("/options -t Treebar", WindowControl.SelectedWindow, null);
      });
      ContextMenuStrip.Items.Add(cmi);

      ContextMenuStrip.Items.Add(new ToolStripSeparator());

      cmi = new CustomMenuItem();
      cmi.Text = Language.HideTreebar;
      cmi.ShortcutKeyDisplayString = Shortcuts.GetShortcut(Shortcuts.GlobalShortcutsEnum.CtrlG);
      // TreebarOff runs the alias stored in this Tag.
      cmi.Tag = "/.!treebar off";
      cmi.Click += TreebarOff;
      ContextMenuStrip.Items.Add(cmi);
    }

    private void ShowCountClick(object sender, EventArgs e)
    {
      // Only folder labels depend on ShowCount, so ToggleShowCount relabels them without a full
      // rebuild; the new value is saved first.
      ShowCount = !ShowCount;
      Files.SaveConfig("Treebar", "TreebarShowCount", ShowCount.ToString());
      ToggleShowCount();
    }

    private void UseFoldersClick(object sender, EventArgs e)
    {
      // Switching folders changes the tree structure, so the whole tree is rebuilt after the value
      // is saved.
      UseFolders = !UseFolders;
      Files.SaveConfig("Treebar", "TreebarUseFolders", UseFolders.ToString());
      Reset();
    }

    private void CloseAll(TreebarNode treeNode)
    {
      // After one confirmation, closes every window under the node. Children are copied into an
      // array first because each close can remove its node from the live collection; nodes that
      // are not windows are skipped.
      DialogResult res = RtlAwareBox.Show(FindForm(), Language.AreYouSureCloseAllWindowsFolder, Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
      if (res != DialogResult.OK)
      {
        return;
      }

      TreebarNode[] nodes = new TreebarNode[treeNode.Nodes.Count];
      treeNode.Nodes.CopyTo(nodes, 0);

      for (int i = 0; i < nodes.Length; i++)
      {
        FormWindow formWindow = WindowControl.GetFormWindow(nodes[i].Name);
        if (formWindow != null)
        {
          formWindow.DisableWarning = true;
          formWindow.Close();
        }
      }
    }

    private void SetImageNodes(TreeNodeList treeNodeCollection)
    {
      for (int i = 0; i < treeNodeCollection.Count; i++)
      {
        FormWindow fW = WindowControl.GetFormWindow(treeNodeCollection[i].Name);
        if (fW != null)
        {
          switch (fW.WindowType)
          {
            case WindowType.Custom:
              treeNodeCollection[i].ImageKey = Icons.CustomIconList.ContainsKey(treeNodeCollection[i].Name) ||
                Icons.FavIconList.ContainsKey(treeNodeCollection[i].Name) ?
                treeNodeCollection[i].Name : Language.Custom;
              break;
            case WindowType.Panel:
              treeNodeCollection[i].ImageKey = Icons.CustomIconList.ContainsKey(treeNodeCollection[i].Name) ||
                Icons.FavIconList.ContainsKey(treeNodeCollection[i].Name) ?
                treeNodeCollection[i].Name : Language.Monitor;
              break;
            case WindowType.Tool:
              treeNodeCollection[i].ImageKey = Icons.CustomIconList.ContainsKey(treeNodeCollection[i].Name) ||
                Icons.FavIconList.ContainsKey(treeNodeCollection[i].Name) ? 
                treeNodeCollection[i].Name : Language.Tool;
              break;
            case WindowType.Server:
              treeNodeCollection[i].ImageKey = Icons.CustomIconList.ContainsKey(treeNodeCollection[i].Name) ||
                Icons.FavIconList.ContainsKey(treeNodeCollection[i].Name) ?
                treeNodeCollection[i].Name : Language.Server;
              break;
            case WindowType.Channel:
              treeNodeCollection[i].ImageKey = Icons.CustomIconList.ContainsKey(treeNodeCollection[i].Name) ||
                Icons.FavIconList.ContainsKey(treeNodeCollection[i].Name) ?
                treeNodeCollection[i].Name : Language.Channel;
              break;
            case WindowType.Private:
            case WindowType.Chat:
              treeNodeCollection[i].ImageKey = Icons.CustomIconList.ContainsKey(treeNodeCollection[i].Name) ||
                Icons.FavIconList.ContainsKey(treeNodeCollection[i].Name) ?
                treeNodeCollection[i].Name : Language.Private;
              break;
            case WindowType.Notify:
              treeNodeCollection[i].ImageKey = Icons.CustomIconList.ContainsKey(treeNodeCollection[i].Name) ||
                Icons.FavIconList.ContainsKey(treeNodeCollection[i].Name) ?
                treeNodeCollection[i].Name : Language.Notify;
              break;
          }
        }
        else if (!string.IsNullOrEmpty(GetFolderText(treeNodeCollection[i].Name)))
        {
          treeNodeCollection[i].ImageKey = Language.Folder;
        }
        else if (treeNodeCollection[i].Name.StartsWith('\uE211'.ToString(), StringComparison.Ordinal))
        {
          treeNodeCollection[i].ImageKey = Icons.CustomIconList.ContainsKey(treeNodeCollection[i].Name) ||
            Icons.FavIconList.ContainsKey(treeNodeCollection[i].Name) ?
                treeNodeCollection[i].Name : Language.Notify;
        }
        SetImageNodes(treeNodeCollection[i].Nodes);
      }
    }

    private bool CloseIconClicked(TreebarNode node, int x)
    {
      // Hit test for the close icon: x must lie in [ClientWidth - IconSizeBorder, ClientWidth) and
      // the node must be a window. Mode 0 never hits, mode 3 only on the selected node, modes 1
      // and 2 on any window node.
      if (node == null || ShowCloseIcon == 0)
      {
        return false;
      }

      if (ShowCloseIcon == 3 && node != SelectedNode)
      {
        return false;
      }

      return (x >= ClientWidth - IconSizeBorder && x < ClientWidth) &&
        WindowControl.GetFormWindow(node.Name) != null;
    }

    private void InsertNodeSorted(FormWindow formWindow, string text, TreebarNode tn, bool readd)
    {
      // Places a new node by window type. Private, Chat, Channel, Custom and Notify go under their
      // server node, into a per-type folder with UseFolders; other types go to the root list.
      // Ordering combines WindowOrder positions, alphabetical order and window-list position, and
      // shortcuts are renumbered at the end.
      TreeNodeList nodeList = Nodes;
      TreebarNode dadNode = null;
      if (formWindow.WindowType == WindowType.Private || formWindow.WindowType == WindowType.Chat ||
        formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Custom ||
        formWindow.WindowType == WindowType.Notify)
      {
        // Custom windows shown with a prefix character compare without it, so the prefix never
        // affects alphabetical placement.
        string changeText = formWindow.WindowType == WindowType.Custom && !formWindow.HidePrefix ? text.Substring(1) : text;

        // PlacementEnd windows and windows without a server node stay in the root list; otherwise
        // the server node becomes both the target list and the node that may open afterwards.
        if (!formWindow.PlacementEnd && formWindow.Server != null && Nodes.ContainsKey(formWindow.Server.Name))
        {
          dadNode = Nodes[formWindow.Server.Name];
          nodeList = Nodes[formWindow.Server.Name].Nodes;
        }

        if (UseFolders)
        {
          string folderName = string.Empty;
          switch (formWindow.WindowType)
          {
            case WindowType.Channel:
              folderName = "Channel Windows";
              break;
            case WindowType.Private:
              folderName = "Private Windows";
              break;
            case WindowType.Chat:
              folderName = "Chat Windows";
              break;
            case WindowType.Custom:
              folderName = "Custom Windows";
              break;
            case WindowType.Notify:
              folderName = "Notify Windows";
              break;
          }

          // A new folder is labelled with a count of 1, since tn is about to become its only
          // child, and takes any collapsed state recorded for this server and folder in
          // isCollapsed.
          string folderText = GetFolderText(folderName);
          bool isExpanded = true;
          if (!nodeList.ContainsKey(folderName))
          {
            TreebarNode folderNode = new TreebarNode();
            folderNode.Name = folderName;
            folderNode.Text = folderText + (ShowCount ? ": 1" : string.Empty);
            folderNode.ToolTipText = folderText;
            folderNode.ForeColor = ColorOptions.GetColor(81);
            folderNode.ImageKey = Language.Folder;
            folderNode.FontStyle = Treebarwf;

            if (formWindow.Server != null)
            {
              string key = formWindow.Server.Name + "¦" + folderName;
              if (isCollapsed.Contains(key))
              {
                isExpanded = false;
              }
            }

            // The folder goes before the first sibling whose WindowOrder position is higher;
            // unlisted siblings never stop the scan, so an unlisted or last-ranked folder is
            // appended. Example: with [Server Windows, Channel Windows, Private Windows], a new
            // Channel folder (1) goes before an existing Private folder (2).
            bool inserted = false;
            int folderIndex = GetSortFolderIndex(folderName);
            for (int i = 0; i < nodeList.Count; i++)
            {
              int currentFolderIndex = GetSortFolderIndex(
                nodeList[i].Name);

              if (currentFolderIndex > -1 && folderIndex < currentFolderIndex)
              {
                inserted = true;
                nodeList.Insert(i, folderNode);
                break;
              }
            }

            if (!inserted)
            {
              nodeList.Add(folderNode);
            }
          }
          else if (readd && formWindow.Server != null)
          {
            // During rebuilds an existing folder also takes its recorded state; on an ordinary add
            // isExpanded stays true and the folder opens below.
            string key = formWindow.Server.Name + "¦" + folderName;
            if (isCollapsed.Contains(key))
            {
              isExpanded = false;
            }
          }

          int winIndex = GetWindowIndex(formWindow);
          bool inserted2 = false;
          TreebarNode parent = nodeList[folderName];

          // Sort order 0: a listed window skips siblings listed at or before its position and goes
          // before the first unlisted or later one. An unlisted window passes listed siblings and
          // sorts among unlisted ones by name, invariant and case-insensitive, after equal names.
          // Example: unlisted #beta among #alpha and #gamma lands before #gamma.
          if (WindowOptions.WindowSortOrder == 0)
          {
            for (int i = 0; i < parent.Nodes.Count; i++)
            {
              FormWindow row = WindowControl.GetFormWindow(parent.Nodes[i].Name);
              int curWinIndex = GetWindowIndex(row);

              if (winIndex > -1)
              {
                if (curWinIndex != -1 && winIndex >= curWinIndex)
                {
                  continue;
                }
                parent.Nodes.Insert(i, tn);
                inserted2 = true;
                break;
              }

              if (curWinIndex == -1)
              {
                string changeText2 = row != null && row.WindowType == WindowType.Custom && !row.HidePrefix ? parent.Nodes[i].Text.Substring(1) : parent.Nodes[i].Text;
                if (string.Compare(GetNodeText(changeText2), changeText, StringComparison.InvariantCultureIgnoreCase) <= 0)
                {
                  continue;
                }
                nodeList[folderName].Nodes.Insert(i, tn);
                inserted2 = true;
                break;
              }
            }
          }
          else
          {
            // Other sort orders position only listed windows; an unlisted one is appended, keeping
            // arrival order.
            if (winIndex > -1)
            {
              for (int i = 0; i < parent.Nodes.Count; i++)
              {
                int curWinIndex = GetWindowIndex(
                  WindowControl.GetFormWindow(parent.Nodes[i].Name));
                if (curWinIndex == -1 || winIndex < curWinIndex)
                {
                  parent.Nodes.Insert(i, tn);
                  inserted2 = true;
                  break;
                }
              }
            }
          }

          if (!inserted2)
          {
            parent.Nodes.Add(tn);
          }

          // The label is recounted after insertion, then the folder opens or closes according to
          // the state worked out above.
          parent.Text = ShowCount ? folderText + ": " + parent.Nodes.Count : folderText;
          parent.ToolTipText = nodeList[folderName].Text;
          if (isExpanded)
          {
            parent.Expand();
          }
          else
          {
            parent.Collapse();
          }
        }
        else
        {
          bool inserted2 = false;
          int folderIndex = GetFolderIndex(formWindow);
          int winIndex = GetWindowIndex(formWindow);

          if (winIndex > -1)
          {
            for (int i = 0; i < nodeList.Count; i++)
            {
              int curWinIndex = GetWindowIndex(
                WindowControl.GetFormWindow(nodeList[i].Name));

              if (curWinIndex == -1 || winIndex < curWinIndex)
              {
                nodeList.Insert(i, tn);
                inserted2 = true;
                break;
              }
            }
          }

          if (!inserted2)
          {
            for (int i = 0; i < nodeList.Count; i++)
            {
              int curFolderIndex = nodeList[i].Name.StartsWith('\uE211'.ToString(), StringComparison.Ordinal) ?
                GetFolderIndex(WindowType.Notify) :
                GetFolderIndex(WindowControl.GetFormWindow(nodeList[i].Name));

              if (folderIndex > -1 && curFolderIndex > -1 && folderIndex < curFolderIndex)
              {
                inserted2 = true;
                nodeList.Insert(i, tn);
                break;
              }

              if (folderIndex == curFolderIndex)
              {
                FormWindow row = WindowControl.GetFormWindow(
                  nodeList[i].Name);

                int curWinIndex = GetWindowIndex(row);

                if (WindowOptions.WindowSortOrder == 0)
                {
                  if (winIndex > -1)
                  {
                    if (curWinIndex != -1 && winIndex >= curWinIndex)
                    {
                      continue;
                    }
                    nodeList.Insert(i, tn);
                    inserted2 = true;
                    break;
                  }

                  if (curWinIndex != -1)
                  {
                    continue;
                  }
                  string changeText2 = row != null && row.WindowType == WindowType.Custom && !row.HidePrefix ? nodeList[i].Text.Substring(1) : nodeList[i].Text;
                  if (string.Compare(GetNodeText(changeText2), changeText, StringComparison.InvariantCultureIgnoreCase) <= 0)
                  {
                    continue;
                  }
                  nodeList.Insert(i, tn);
                  inserted2 = true;
                  break;
                }

                if (winIndex > -1)
                {
                  curWinIndex = GetWindowIndex(WindowControl.GetFormWindow(nodeList[i].Name));
                  if (curWinIndex == -1 || winIndex < curWinIndex)
                  {
                    nodeList.Insert(i, tn);
                    inserted2 = true;
                    break;
                  }
                }
              }
            }
          }

          if (!inserted2)
          {
            nodeList.Add(tn);
          }
        }
      }
      else
      {
        // Root windows such as servers go above any root folder, before unlisted or later-listed
        // windows when listed, and before any PlacementEnd window. Between two unlisted windows,
        // connected servers can come first, then order is by name or by window-list position
        // according to ServerWindowSortOrder.
        bool inserted = false;
        int windowIndex = GetWindowIndex(formWindow);
        int windowPos = GetWindowPos(formWindow);

        for (int i = 0; i < Nodes.Count; i++)
        {
          FormWindow formWindow2 = WindowControl.GetFormWindow(nodeList[i].Name);

          if (formWindow2 != formWindow)
          {
            // add this at the top
            if (!string.IsNullOrEmpty(GetFolderText(Nodes[i].Name)))
            {
              inserted = true;
              nodeList.Insert(i, tn);
              break;
            }

            int currentWinIndex = GetWindowIndex(
              formWindow2);

            if (windowIndex > -1)
            {
              if (currentWinIndex == -1 || windowIndex < currentWinIndex)
              {
                nodeList.Insert(i, tn);
                inserted = true;
                break;
              }
            }
            else if (currentWinIndex == -1)
            {
              // With connection sorting, a connected server goes before the first disconnected
              // one, and a disconnected server passes connected ones before name or position is
              // compared.
              if (WindowOptions.SortServerWindowsByConnection &&
                formWindow.WindowType == WindowType.Server && formWindow2.WindowType == WindowType.Server)
              {
                bool conn1 = formWindow.Server != null && formWindow.Server.IsConnected;
                bool conn2 = formWindow2.Server != null && formWindow2.Server.IsConnected;
                if (conn1 && !conn2)
                {
                  nodeList.Insert(i, tn);
                  inserted = true;
                  break;
                }
                if (!conn1 && conn2)
                {
                  continue;
                }
              }

              if (WindowOptions.ServerWindowSortOrder == 0)
              {
                if (string.Compare(GetNodeText(nodeList[i].Text), text, StringComparison.InvariantCultureIgnoreCase) > 0)
                {
                  nodeList.Insert(i, tn);
                  inserted = true;
                  break;
                }
              }
              else
              {
                int currentWindowPos = GetWindowPos(formWindow2);
                // Position order keeps root windows in the order their windows appear in
                // WindowControl.Windows.
                if (windowPos < currentWindowPos)
                {
                  nodeList.Insert(i, tn);
                  inserted = true;
                  break;
                }
              }
            }

            if (formWindow2 != null && formWindow2.PlacementEnd)
            {
              inserted = true;
              nodeList.Insert(i, tn);
              break;
            }
          }
        }
        if (!inserted)
        {
          nodeList.Add(tn);
        }
      }

      // A server node opens when it receives its first child and was saved as expanded in Tag.
      if (dadNode != null && dadNode.Nodes.Count < 2 && (bool)dadNode.Tag)
      {
        dadNode.Expand();
      }

      SetShortcutText();
    }

    private string GetNodeText(string text)
    {
      // Removes the "N. " prefix SetShortcutText adds, only while shortcuts are on. Example: "3.
      // #help" becomes "#help"; numbers never exceed 9, so a single digit suffices.
      if (!ShowShortcuts)
      {
        return text;
      }
      return System.Text.RegularExpressions.Regex.Replace(text, @"^[0-9]\. ", string.Empty);
    }

    private void SetShortcutText()
    {
      // Walks the tree depth-first in display order and numbers the first nine window nodes that
      // have a switchbar index. Every window node's text is rebuilt from GetWindowText with its
      // collapsed state. Example: a server, a channel and a query all on the switchbar read "1.
      // …", "2. …", "3. …".
      if (!ShowShortcuts)
      {
        return;
      }

      int count = 0;
      for (int i = 0; i < Nodes.Count; i++)
      {
        SetShortcutText(Nodes[i], ref count);
      }
    }

    private void SetShortcutText(TreebarNode treebarNode, ref int count)
    {
      // Recursion continues into every child, so windows inside folders are numbered in the order
      // they appear on screen.
      FormWindow formWindow = WindowControl.GetFormWindow(treebarNode.Name);
      if (formWindow != null)
      {
        var switchbarIndex = WindowControl.GetSwitchbarIndex(formWindow.Name);
        string text = formWindow.GetWindowText(treebarNode.Collapsed, string.Empty);
        if (count < 9 && switchbarIndex > -1)
        {
          count++;
          text = count.ToString() + ". " + text;
        }
        treebarNode.Text = text;
        treebarNode.ToolTipText = text;
      }

      for (int i = 0; i < treebarNode.Nodes.Count; i++)
      {
        SetShortcutText(treebarNode.Nodes[i], ref count);
      }
    }

    private static Bitmap ScaleIcon(Bitmap image)
    {
      // Scales through Icons.ScaleIcon for the main form and records the result's height as the
      // shared CustomTreeview2.IconSize, which row layout and later GetIcon calls use; a null
      // result leaves IconSize unchanged.
      var img = Icons.ScaleIcon(Options.Options.MainForm, image);
      if (img != null)
      {
        CustomTreeview2.IconSize = img.Height;
        return (Bitmap)img;
      }
      return null;
    }

    private static Bitmap GetIcon(Icon icon, Icon defaultIcon)
    {
      // Renders the icon at the current IconSize, falling back to defaultIcon when the first is
      // missing or gives no image; any exception makes the result null.
      try
      {
        Bitmap image = null;
        if (icon != null)
        {
          image = Files.IconToImage(new Icon(icon, IconSize, IconSize));
        }
        if (image == null)
        {
          return Files.IconToImage(new Icon(defaultIcon, IconSize, IconSize));
        }
        return image;
      }
      catch { }
      return null;
    }

    private static Bitmap GetIcon(Icon original)
    {
      // Single-icon variant without a fallback: null input or any failure gives null, which
      // ToggleImages answers with a bundled image or by skipping the key.
      if (original == null)
      {
        return null;
      }
      try
      {
        return Files.IconToImage(new Icon(original, IconSize, IconSize));
      }
      catch { }
      return null;
    }

    private static void UpdateFontStyle(TreeNodeList nodes)
    {
      // Recurses into every level, so nick nodes under channels are restyled too.
      for (int i = 0; i < nodes.Count; i++)
      {
        nodes[i].FontStyle = GetFontStyle(nodes[i]);
        UpdateFontStyle(nodes[i].Nodes);
      }
    }

    private static void TreebarOff(object sender, EventArgs e)
    {
      // Runs the alias held in the menu item's Tag against the selected window.
      CustomMenuItem cmi = sender as CustomMenuItem;
      if (cmi == null)
      {
        return;
      }
      Scripting.ExecuteAlias(cmi.Tag.ToString(), WindowControl.SelectedWindow, null);
    }

    private static void Addnick(string nick, TreebarNode node)
    {
      // Inserts before the first existing nick that NicklistSorting orders after it, else appends;
      // equal nicks go after. The font style is set after insertion because GetFontStyle reads the
      // node's parent to find its channel.
      TreebarNode newNode = new TreebarNode();
      newNode.Text = nick;
      newNode.Name = nick;

      for (int i = 0; i < node.Nodes.Count; i++)
      {
        if (NicklistSorting.Compare(nick, node.Nodes[i].Text) < 0)
        {
          node.Nodes.Insert(i, newNode);
          newNode.FontStyle = GetFontStyle(newNode);
          return;
        }
      }
      node.Nodes.Add(newNode);
      newNode.FontStyle = GetFontStyle(newNode);
    }

    private static void FocusSelectedWindow()
    {
      FormWindow formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
      if (formWindow == null || formWindow.Editbox == null)
      {
        return;
      }
      formWindow.Editbox.Focus();
    }

    private static string GetFolderText(string name)
    {
      // Maps the fixed internal folder names, case-insensitively, to display labels; an empty
      // result means the name is not a folder, which the rest of the class uses as its folder
      // test. The custom folder is labelled Language.Window.
      switch (name.ToLowerInvariant())
      {
        case "channel windows":
          return Language.Channel;
        case "private windows":
          return Language.Query;
        case "chat windows":
          return Language.Chat;
        case "custom windows":
          return Language.Window;
        case "notify windows":
          return Language.Notify;
        default:
          return string.Empty;
      }
    }

    private static void IconSelectOnClick(object sender, EventArgs e)
    {
      // Persists and applies a chosen folder icon file; a cancelled or nonexistent selection
      // changes nothing.
      string file = Choose.SelectFile(MainForm.GetTopForm(Options.Options.MainForm), Icons.FolderIconFile, "5");
      if (string.IsNullOrEmpty(file) || !System.IO.File.Exists(file))
      {
        return;
      }
      Files.SaveConfig("Icons", "FolderIcon", file);
      Icons.SetFolderIcon(file, true);
    }

    private static void IconDefaultOnClick(object sender, EventArgs e)
    {
      Files.SaveConfig("Icons", "FolderIcon", string.Empty);
      Icons.SetFolderIcon(string.Empty, true);
    }

    private static int GetSortFolderIndex(string source)
    {
      // Index of the first WindowOrder entry that Strings.IsMatch accepts for source, or -1.
      // GetFolderIndex and GetWindowIndex both rely on it, so one list orders folders, groups and
      // individual windows.
      for (int i = 0; i < WindowOptions.WindowOrder.Count; i++)
      {
        if (Strings.IsMatch(WindowOptions.WindowOrder[i], source))
        {
          return i;
        }
      }
      return -1;
    }

    private static void MinimizeAllClick(object sender, EventArgs e)
    {
      CustomMenuItem cmi = sender as CustomMenuItem;
      if (cmi == null || cmi.Tag == null)
      {
        return;
      }
      TreebarNode node = cmi.Tag as TreebarNode;
      if (node == null)
      {
        return;
      }
      MinimizeAll(node);
    }

    private static void MinimizeAll(TreebarNode treeNode)
    {
      // Copies the children first, then minimises each visible window not already minimised;
      // folder, notify and nick nodes are skipped.
      TreebarNode[] nodes = new TreebarNode[treeNode.Nodes.Count];
      treeNode.Nodes.CopyTo(nodes, 0);

      for (int i = 0; i < nodes.Length; i++)
      {
        FormWindow formWindow = WindowControl.GetFormWindow(nodes[i].Name);
        if (formWindow != null && formWindow.Visible && formWindow.WindowState != FormWindowState.Minimized)
        {
          formWindow.WindowState = FormWindowState.Minimized;
        }
      }
    }

    private static void ShowUnreadCountClick(object sender, EventArgs e)
    {
      // The setter rebuilds the tree on a change; the new value is then saved.
      ShowUnreadMessageCount = !ShowUnreadMessageCount;
      Files.SaveConfig("Treebar", "TreebarShowUnreadCount", ShowUnreadMessageCount.ToString());
    }

    private static void MenuSystemClick(object sender, EventArgs eventArgs)
    {
      // Each menu handler sets its option and saves it; the ShowNotify setter rebuilds the tree
      // when the value changes.
      TreebarWindowMenu = false;
      Files.SaveConfig("Treebar", "TreebarWindowMenu", TreebarWindowMenu.ToString());
    }

    private static void MenuWindowClick(object sender, EventArgs eventArgs)
    {
      TreebarWindowMenu = true;
      Files.SaveConfig("Treebar", "TreebarWindowMenu", TreebarWindowMenu.ToString());
    }

    private static void NotifyNoneClick(object sender, EventArgs eventArgs)
    {
      ShowNotify = 2;
      Files.SaveConfig("Treebar", "TreebarShowNotify", ShowNotify.ToString());
    }

    private static void NotifyOnlineClick(object sender, EventArgs eventArgs)
    {
      ShowNotify = 1;
      Files.SaveConfig("Treebar", "TreebarShowNotify", ShowNotify.ToString());
    }

    private static void NotifyAllClick(object sender, EventArgs eventArgs)
    {
      ShowNotify = 0;
      Files.SaveConfig("Treebar", "TreebarShowNotify", ShowNotify.ToString());
    }

    /// <summary>
    /// Shared comparer that Addnick uses to keep nick nodes sorted.
    /// </summary>
    private static readonly NicklistSorting NicklistSorting = new NicklistSorting();
    /// <summary>
    /// Keys of the form "serverwindow¦childname" for children of server nodes that were collapsed;
    /// InsertNodeSorted reads them so folders come back collapsed after Reset or ResortNode.
    /// </summary>
    private readonly CsList isCollapsed = new CsList();
    private static System.Drawing.FontStyle GetFontStyle(TreebarNode node)
    {
      if (node == null)
      {
        return TreebarFontStyle;
      }

      FormWindow formWin = WindowControl.GetFormWindow(node.Name);
      if (formWin != null)
      {
        switch (formWin.WindowType)
        {
          case WindowType.Server:
            return Treebarws;
          case WindowType.Panel:
            return Treebarwt;
          case WindowType.Tool:
            return Treebarwt;
          case WindowType.Custom:
            return Treebarwcu;
          case WindowType.Private:
          case WindowType.Chat:
            return Treebarwp;
          case WindowType.Notify:
            return Treebarwno;
          case WindowType.Channel:
            return Treebarwc;
          default:
            return TreebarFontStyle;
        }
      }
      else if (!string.IsNullOrEmpty(GetFolderText(node.Name)))
      {
        return Treebarwf;
      }
      else if (node.Name.StartsWith('\uE211'.ToString(), StringComparison.Ordinal))
      {
        return Treebarwno;
      }
      else if (!TreebarShowNicklist)
      {
        return TreebarFontStyle;
      }

      formWin = (node.Parent != null) ? WindowControl.GetFormWindow(node.Parent.Name) : null;
      if (formWin != null && formWin.Server != null && formWin.WindowType == WindowType.Channel)
      {
        string nick = formWin.Server.Nick;
        string text = node.Text;
        string nicklistPrefixes = formWin.Server.UserPrefix;

        char ch = '\0';
        // Same prefix detection as DrawNode; your own nick takes precedence over its mode when
        // picking the style.
        for (int a = nicklistPrefixes.Length - 1; a > -1; a--)
        {
          if (text[0] == nicklistPrefixes[a])
          {
            ch = IrcCore.GetCharFromPrefix(nicklistPrefixes[a], formWin.Server);
          }
        }
        text = IrcCore.StripPrefixfromNick(text, formWin.Server);

        if (Strings.Compare(text, nick, true))
        {
          return Treebarwy;
        }
        switch (ch)
        {
          case 'v':
            return Treebarwv;
          case 'h':
            return Treebarwho;
          case 'o':
            return Treebarwco;
          case 'a':
            return Treebarwpo;
          case 'q':
            return Treebarwow;
          default:
            return Treebarwn;
        }
      }
      else
      {
        return TreebarFontStyle;
      }
    }
  }
}
