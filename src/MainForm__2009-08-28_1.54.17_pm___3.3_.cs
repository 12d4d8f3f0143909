/*
 * A channel's nick list is drawn and handled by UserList, a ListBox that paints each nick itself
 * with fonts and colours chosen by its status prefix, lets the user resize it by dragging its
 * inner edge, builds a per-nick context menu and starts file transfers for files dropped onto a
 * nick. The owning window's Name is split on '¦', and its second field is used as the network key
 * for the ServerControl lookups. User parses a prefixed nick into status flags and rebuilds the
 * prefixed form on request. MediaMonkeyInfo copies the current song's details from a COM player
 * object into a NowPlaying instance. The classes share the static Options settings, including the
 * Options.Colors table indexed by number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
namespace ZensaLix
{
    /// <summary>
    /// A custom User Interface element that provides the user list functionality of zensaLix.
    /// </summary>
    public sealed class UserList : ListBox
    {
        /// <summary>
        /// The main form gives access to ServerControl, WindowControl, Dcc and the history pointer
        /// used by the handlers below.
        /// </summary>
        private readonly MainForm mainForm;
        /// <summary>
        /// pointStart and size are captured on mouse down and are the base for every resize step;
        /// pointLast only filters out moves that land on the same screen point; move records
        /// whether the press landed on the resize edge.
        /// </summary>
        private Point pointLast;
        private Point pointStart;
        private Size size;
        private bool move;

        /// <summary>
        /// Create a new instance of the UserList class.
        /// </summary>
        /// <param name="mainForm">The mainform object.</param>
        public UserList(MainForm mainForm)
        {
            // Double buffering is switched on both through the property and through the control
            // styles, and UpdateStyles applies the styles to the live control.
            DoubleBuffered = true;
            this.mainForm = mainForm;

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();

            AllowDrop = true;

            // With OwnerDrawVariable, OnMeasureItem is called per item and OnDrawItem paints every
            // row.
            DrawMode = DrawMode.OwnerDrawVariable;
            // OnMouseDown below sets capture and the resize flag before base.OnMouseDown raises
            // this MouseDown event, so UserListClick runs after that setup.
            MouseDown += UserListClick;
            MouseMove += UserListMouseMove;
            GotFocus += UserListGotFocus;
            DragDrop += UserListDragDrop;
            DragEnter += UserListDragEnter;
        }
        /// <summary>
        /// Every row gets the height of the configured user list font at regular style, so all rows
        /// are equally tall.
        /// </summary>
        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            var font = new Font(Options.UserListFont, Options.UserListFontSize, FontStyle.Regular);
            e.ItemHeight = font.Height;
        }
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // A negative index means there is no item to paint, so only the background and focus
            // rectangle are drawn.
            if (e.Index < 0)
            {
                e.DrawBackground();
                e.DrawFocusRectangle();
            }
            else
            {
                // On Win32 the text is drawn through a Graphics taken from the window handle
                // rather than e.Graphics, while the background fill always goes through
                // e.Graphics; this Graphics is disposed once the row is drawn.
                Graphics g = MainForm.IsWin32 ? Graphics.FromHwnd(Handle) : e.Graphics;
                Rectangle r = e.Bounds;
                var window = (ZensaLix.GUI.FormWindow) FindForm();

                // When the control is not on a FormWindow, nothing is painted for the row, not
                // even the background.
                if (window != null)
                {
                    string[] name = window.Name.Split('¦');
                    string yourNick = String.Empty;

                    // Default status characters, replaced by the server's own UserPrefix when the
                    // network in the window name is known; yourNick stays empty when no server is
                    // found.
                    char[] prefix = "+%@".ToCharArray();
                    Server server = mainForm.ServerControl.GetServer(name[1]);
                    if (server != null)
                    {
                        prefix = server.UserPrefix.ToCharArray();
                        yourNick = server.Nick;
                    }

                    bool highlighted = false;
                    string value = Items[e.Index].ToString();
                    string nickname = value;

                    // Only the first character is stripped, and only if it is one of the prefix
                    // characters, so "@bob" becomes "bob" for the own-nick test.
                    for (int j = 0; j < prefix.Length; j++)
                    {
                        if (nickname.StartsWith(prefix[j].ToString()))
                        {
                            nickname = nickname.Substring(1);
                            break;
                        }
                    }
                    // The own-nick match is case-insensitive.
                    bool isYou = string.Compare(yourNick, nickname, true) == 0;

                    Font f;
                    if (isYou) // You
                    {
                        f = new Font(Options.UserListFont, Options.UserListFontSize, Tools.FormatFont(Options.UserListY));
                    }
                    else // Not you
                    {
                        f = new Font(Options.UserListFont, Options.UserListFontSize, Tools.FormatFont(Options.UserListU));
                        // The font loop runs from the highest rank down; with prefix "+%@" and
                        // value "@bob" it matches at i = 2 and picks UserListO, "%bob" picks
                        // UserListH and "+bob" picks UserListV. Any index of 2 or more shares the
                        // UserListO font, so longer server prefixes reuse it for their higher
                        // ranks.
                        for (int i = prefix.Length - 1; i > -1; i--)
                        {
                            if (value.StartsWith(prefix[i].ToString()))
                            {
                                f.Dispose();
                                if (i >= 2)
                                {
                                    f = new Font(Options.UserListFont, Options.UserListFontSize, Tools.FormatFont(Options.UserListO));
                                    break;
                                }
                                if (i == 1)
                                {
                                    f = new Font(Options.UserListFont, Options.UserListFontSize, Tools.FormatFont(Options.UserListH));
                                    break;
                                }
                                if (i == 0)
                                {
                                    f = new Font(Options.UserListFont, Options.UserListFontSize, Tools.FormatFont(Options.UserListV));
                                    break;
                                }
                            }
                        }
                    }

                    // pT is the font used only for the prefix character when prefixes are shown.
                    var pT = new Font(Options.UserListFont, Options.UserListFontSize, Tools.FormatFont(Options.UserListW));
                    // The row counts as highlighted only if it is selected and the list has focus;
                    // a highlighted row gets a CornflowerBlue fill and white text, otherwise
                    // Options.Colors[27] fills the row.
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected && Focused)
                    {
                        highlighted = true;
                        e.Graphics.FillRectangle(Brushes.CornflowerBlue, r);
                    }
                    else
                        using (var bg = new SolidBrush((Color)Options.Colors[27]))
                            e.Graphics.FillRectangle(bg, r);

                    bool drawn = false;
                    // Same rank test as above, but ascending; a value starts with only one
                    // character, so at most one branch draws, and drawn stays false for nicks
                    // without a prefix.
                    for (int i = 0; i < prefix.Length; i++)
                    {
                        if (value.StartsWith(prefix[i].ToString()))
                        {
                            if (i >= 2)
                            {
                                drawn = true;

                                // With prefixes shown, the prefix character is drawn at x = 0 and
                                // the nick starts at the font size plus 2 pixels; when stripped,
                                // the nick alone fills the row rectangle.
                                if (!Options.StripUserPrefix)
                                {
                                    // Your own prefix uses Options.Colors[39] unless
                                    // UserListYouFollow is set, in which case it takes the rank
                                    // colour 40 like others; the nick text itself always uses 39
                                    // for you.
                                    using (var b = new SolidBrush(highlighted ? Color.White : isYou && !Options.UserListYouFollow ? (Color)Options.Colors[39] : (Color)Options.Colors[40]))
                                        g.DrawString(prefix[i].ToString(), pT, b, 0f, r.Y); // User prefix
                                    using (var b = new SolidBrush(highlighted ? Color.White : isYou ? (Color)Options.Colors[39] : (Color)Options.Colors[32]))
                                        g.DrawString(value.Substring(1), f, b, f.Size + 2, r.Y);
                                }
                                else
                                {
                                    using (var b = new SolidBrush(highlighted ? Color.White : isYou ? (Color)Options.Colors[39] : (Color)Options.Colors[32]))
                                        g.DrawString(value.Substring(1), f, b, r);
                                }
                            }
                            else if (i == 1)
                            {
                                // Middle rank: prefix colour 41 and nick colour 33, with the same
                                // own-nick and highlight rules as the branch above.
                                drawn = true;
                                if (!Options.StripUserPrefix)
                                {
                                    using (var b = new SolidBrush(highlighted ? Color.White : isYou && !Options.UserListYouFollow ? (Color)Options.Colors[39] : (Color)Options.Colors[41]))
                                        g.DrawString(prefix[i].ToString(), pT, b, 0f, r.Y);// User prefix
                                    using (var b = new SolidBrush(highlighted ? Color.White : isYou ? (Color)Options.Colors[39] : (Color)Options.Colors[33]))
                                        g.DrawString(value.Substring(1), f, b, f.Size + 2, r.Y);
                                }
                                else
                                {
                                    using (var b = new SolidBrush(highlighted ? Color.White : isYou ? (Color)Options.Colors[39] : (Color)Options.Colors[33]))
                                        g.DrawString(value.Substring(1), f, b, r);
                                }
                            }
                            else if (i == 0)
                            {
                                // Lowest rank: prefix colour 42 and nick colour 34.
                                drawn = true;
                                if (!Options.StripUserPrefix)
                                {
                                    using (var b = new SolidBrush(highlighted ? Color.White : isYou && !Options.UserListYouFollow ? (Color)Options.Colors[39] : (Color)Options.Colors[42]))
                                        g.DrawString(prefix[i].ToString(), pT, b, 0f, r.Y);// User prefix
                                    using (var b = new SolidBrush(highlighted ? Color.White : isYou ? (Color)Options.Colors[39] : (Color)Options.Colors[34]))
                                        g.DrawString(value.Substring(1), f, b, f.Size + 2, r.Y);
                                }
                                else
                                {
                                    using (var b = new SolidBrush(highlighted ? Color.White : isYou ? (Color)Options.Colors[39] : (Color)Options.Colors[34]))
                                        g.DrawString(value.Substring(1), f, b, r);
                                }
                            }
                        }
                    }
                    // Nicks without a status character are drawn whole in Options.Colors[28], or
                    // 39 for your own nick.
                    if (!drawn)
                        using (var b = new SolidBrush(highlighted ? Color.White : isYou ? (Color)Options.Colors[39] : (Color)Options.Colors[28]))
                            g.DrawString(value, f, b, r);

                    e.DrawFocusRectangle();
                    // The prefix font and the nick font are disposed once the row is drawn.
                    pT.Dispose();
                    f.Dispose();
                }
                // Only the Graphics created from the handle is disposed; e.Graphics belongs to the
                // caller.
                if (MainForm.IsWin32)
                    g.Dispose();
            }
        }
        /// <summary>
        /// Capture is taken on every press so moves keep arriving while the button is held, even
        /// outside the control.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            Capture = true;
            // The resize grip is the edge facing the rest of the window: the bottom 14 pixels when
            // docked top, the top 10 when docked bottom, the right 17 when docked left and the
            // left 10 when docked right.
            if (Dock == DockStyle.Top && e.Y > ClientRectangle.Bottom - 14)
                move = true;
            else if (Dock == DockStyle.Bottom && e.Y > -1 && e.Y < 10)
                move = true;
            else if (Dock == DockStyle.Left && e.X > ClientRectangle.Right - 17)
                move = true;
            else if (Dock == DockStyle.Right && e.X > -1 && e.X < 10)
                move = true;
            else
                move = false;

            // Both points are stored in screen coordinates, since the control moves as it resizes
            // and client coordinates would shift under the cursor.
            pointStart = pointLast = PointToScreen(new Point(e.X, e.Y));
            size = ClientSize;

            base.OnMouseDown(e);
        }
        /// <summary>
        /// Only the cursor is reset here; move keeps its value until the next mouse down.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            Cursor = Cursors.Default;
            base.OnMouseUp(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The split cursor is shown only over the leftmost 4 pixels, whatever the dock side.
            if (e.X > -1 && e.X < 4)
                Cursor = Cursors.VSplit;
            else
                Cursor = Cursors.Default;

            // Resizing only happens while the button is held after a press on the grip edge.
            if (Capture && move)
            {
                Point p = PointToScreen(new Point(e.X, e.Y));

                if (p != pointLast)
                {
                    pointLast = p;

                    // The width is always computed from the start point and the size taken at
                    // mouse down, so rounding errors do not build up; dragging left by 20 from a
                    // 150 wide list docked right gives 170.
                    int xDiff = pointLast.X - pointStart.X;
                    // Only a left-docked list grows as the mouse moves right; for every other dock
                    // the width shrinks as the mouse moves right.
                    int newWidth = Dock == DockStyle.Left ? size.Width + xDiff : size.Width - xDiff;

                    // Widths of 5 or less are ignored, so the list cannot be dragged to nothing;
                    // the parent is refreshed either way so the layout follows the new size.
                    if (newWidth > 5)
                        ClientSize = new Size(newWidth, size.Height);
                    Parent.Refresh();
                }
            }
            base.OnMouseMove(e);
        }
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // Wheel messages are not passed to the base handler; they are turned into message
                // 0x115 sent to the list itself, with 0 when the wheel delta is positive and 1
                // otherwise.
                case 0x20A: // WM_MOUSEWHEEL
                    int x, y;
                    GetPosition(m.WParam, out x, out y);
                    NativeMethods.SendMessage(Handle, 0x115, y > 0 ? 0 : 1, 0);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }
        /// <summary>
        /// Splits the parameter into its low and high 16-bit halves; for a wheel message the high
        /// half is the signed delta, so on a little-endian machine 0x00780000 gives y = 120 and
        /// 0xFF880000 gives y = -120. If the cast to int throws, both outputs are 0, which the
        /// caller treats as the second direction.
        /// </summary>
        private static void GetPosition(IntPtr param, out int x, out int y)
        {
            try
            {
                byte[] enc = BitConverter.GetBytes((int)param);
                x = BitConverter.ToInt16(enc, 0);
                y = BitConverter.ToInt16(enc, 2);
            }
            catch (Exception)
            {
                x = 0;
                y = 0;
            }
        }
        /// <summary>
        /// Only file drops are accepted; for any other data the effect is left unchanged, so the
        /// drop is refused.
        /// </summary>
        private static void UserListDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.All;
        }
        private static void UserListClick(object sender, MouseEventArgs e)
        {
            var list = (ListBox) sender;
            if (list == null)
                return;
            // IndexFromPoint gives -1 or an out-of-range value when the click misses every item,
            // and the range checks below skip selection changes then.
            int index = list.IndexFromPoint(e.X, e.Y);

            // Multi-select applies when Ctrl is held or when the multi-select option is on.
            if ((Control.ModifierKeys & Keys.Control) != 0 || Options.MultiSelectUserList) // Ctrl held
            {
                if ((e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) && index > -1 && index < list.Items.Count)
                {
                    // The list itself has already applied a left click before MouseDown; a
                    // right click it leaves alone, so only that one is toggled here.
                    if (e.Button == MouseButtons.Right)
                        list.SetSelected(index, !list.SelectedIndices.Contains(index));
                    else
                        list.SetSelected(index, list.SelectedIndices.Contains(index));
                }
            }
            else // ctrl not held
            {
                // A plain click clears the selection first, so clicking empty space leaves nothing
                // selected and clicking a row leaves only that row selected.
                list.SelectedIndices.Clear();
                if (index > -1 && index < list.Items.Count)
                    list.SetSelected(index, true);
            }

            // Focus is taken last, which triggers UserListGotFocus the first time.
            if (!list.Focused)
                list.Focus();
        }
        /// <summary>
        /// Gaining focus activates the owning window, resets the main form's HistoryPointer to -1
        /// and clears Options.FirstMessage.
        /// </summary>
        private void UserListGotFocus(object sender, EventArgs e)
        {
            var list = (ListBox) sender;
            if (list == null || list.FindForm() == null)
                return;

            var form = (ZensaLix.GUI.FormWindow) list.FindForm();
            if (form == null)
                return;

            form.Activate();
            mainForm.HistoryPointer = -1;
            Options.FirstMessage = string.Empty;
        }
        /// <summary>
        /// The context menu is rebuilt on every mouse move, so a right click always opens the menu
        /// for the nick currently under the pointer.
        /// </summary>
        private void UserListMouseMove(object sender, MouseEventArgs e)
        {
            var list = (ListBox) sender;
            if (list == null)
                return;
            var form = (ZensaLix.GUI.FormWindow) list.FindForm();
            if (form == null)
                return;

            string value = string.Empty;
            int index = list.IndexFromPoint(e.X, e.Y);

            // Off any item the value stays empty, and the menu is built for an empty nick.
            if (index > -1 && index < list.Items.Count)
                value = list.Items[index].ToString();

            // Here the whole window name is passed to GetPrefix, and one leading status character
            // is removed from the nick.
            var prefix = mainForm.ServerControl.GetPrefix(form.Name);
            for (int i = 0; i < prefix.Length; i++)
            {
                if (value.StartsWith(prefix[i].ToString()))
                {
                    value = value.Substring(1);
                    break;
                }
            }

            list.ContextMenu = mainForm.WindowControl.BuildUserMenu(form.Name, value, true, false);
        }
        private void UserListDragDrop(object sender, DragEventArgs e)
        {
            var list = (ListBox) sender;
            if (list == null)
                return;
            var form = (ZensaLix.GUI.FormWindow) list.FindForm();
            if (form == null)
                return;
            string[] name = form.Name.Split('¦');
            string netName = name[1];
            // Drag coordinates are in screen space and must be converted to client space before
            // the item lookup.
            int index = list.IndexFromPoint(list.PointToClient(new Point(e.X, e.Y)));

            // Drops outside any item, or onto a null item, do nothing.
            if (index <= -1 || index >= list.Items.Count || list.Items[index] == null)
                return;

            string value = list.Items[index].ToString();

            char[] prefix = mainForm.ServerControl.GetPrefix(netName);
            for (int j = 0; j < prefix.Length; j++)
            {
                if (value.StartsWith(prefix[j].ToString()))
                {
                    value = value.Substring(1);
                    break;
                }
            }

            // Each dropped file gets its own transfer stream to the nick under the pointer, using
            // the window's network and that network's external IP.
            var s = (string[])e.Data.GetData(DataFormats.FileDrop);
            for (int i = 0; i < s.Length; i++)
                mainForm.Dcc.OpenStream(value, s[i], netName, mainForm.ServerControl.GetExternalIp(netName));

            // The transfer window is opened once after all streams are queued, and only if at
            // least one file was dropped.
            if (s.Length > 0)
                mainForm.OpenDcc(this, new EventArgs());
        }
    }
    /// <summary>
    /// A class representing a single user and their user name.
    /// </summary>
    public class User : AdiIRCAPI.IUser
    {
        /// <summary>
        /// Status flags by prefix position: 0 voice, 1 half operator, 2 operator, 3 protected
        /// operator, 4 owner. They can also be set independently through the properties below.
        /// </summary>
        private bool hasVoice = false;
        private bool isHalfOperator = false;
        private bool isOperator = false;
        private bool isOwner = false;
        private bool isPOperator = false;
        private string nick;
        private ChannelControl channel;
        private string host = string.Empty;
        private string ident = string.Empty;
        private int nickColor = 1;
        private string realName = string.Empty;
        /// <summary>
        /// Default status characters, replaced by the constructor's prefix argument when it accepts
        /// its input.
        /// </summary>
        private readonly string prefix = "+%@";

        /// <summary>
        /// A user object including their name.
        /// </summary>
        /// <param name="nick">Their user name, which will include their prefix symbol.</param>
        /// <param name="prefix">The prefix value, this is the characters that identify status.</param>
        /// <param name="channel">The reference to the channel the user object belongs to.</param>
        public User(string nick, string prefix, ChannelControl channel)
        {
            // On an empty nick or prefix, or a null channel, the constructor returns at once: nick
            // and channel stay null, the default prefix is kept and NickColor stays 1.
            if (string.IsNullOrEmpty(nick) || String.IsNullOrEmpty(prefix) || channel == null)
                return;

            this.channel = channel;
            this.prefix = prefix;

            this.nick = nick;

            char[] p = this.prefix.ToCharArray();
            // Checks from the highest position down and strips only the first character; with
            // prefix "+%@&~", "~alice" gives Nick "alice" and sets IsOwner, while "alice" sets no
            // flag.
            for (int i = p.Length - 1; i > -1; i--)
            {
                if (nick.StartsWith(p[i].ToString()))
                {
                    this.nick = nick.Substring(1);
                    switch (i)
                    {
                        case 0:
                            hasVoice = true;
                            break;
                        case 1:
                            isHalfOperator = true;
                            break;
                        case 2:
                            isOperator = true;
                            break;
                        case 3:
                            isPOperator = true;
                            break;
                        case 4:
                            isOwner = true;
                            break;
                    }
                    break;
                }
            }

            // Only users built from valid input get a random colour; NickColor can be replaced
            // later through the property.
            nickColor = Tools.GetRandInt;
        }
        /// <summary>
        /// The randomly generated color for their user name.
        /// </summary>
        public int NickColor
        {
            get { return nickColor; }
            set { nickColor = value; }
        }

        /// <summary>
        /// A reference to their channel object.
        /// </summary>
        public ChannelControl Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        /// <summary>
        /// Their nick name, including their prefix.
        /// </summary>
        public string ChannelNick
        {
            // The highest set flag wins, checked from owner down to voice. Its character is taken
            // from prefix at that flag's position, and an empty string is returned when the prefix
            // is too short, so with prefix "+%@" an owner yields "" rather than a nick.
            get
            {
                char[] p = prefix.ToCharArray();
                if (isOwner)
                {
                    for (int i = p.Length - 1; i > -1; i--)
                    {
                        if (i == 4)
                            return p[4] + nick;
                    }
                    return string.Empty;
                }
                else if (isPOperator)
                {
                    for (int i = p.Length - 1; i > -1; i--)
                    {
                        if (i == 3)
                            return p[3] + nick;
                    }
                    return string.Empty;
                }
                else if (isOperator)
                {
                    for (int i = p.Length - 1; i > -1; i--)
                    {
                        if (i == 2)
                            return p[2] + nick;
                    }
                    return string.Empty;
                }
                else if (isHalfOperator)
                {
                    for (int i = p.Length - 1; i > -1; i--)
                    {
                        if (i == 1)
                            return p[1] + nick;
                    }
                    return string.Empty;
                }
                else if (hasVoice)
                {
                    for (int i = p.Length - 1; i > -1; i--)
                    {
                        if (i == 0)
                            return p[0] + nick;
                    }
                    return string.Empty;
                }
                // No flag set returns the bare nick.
                return nick;
            }
        }
        /// <summary>
        /// The prefix they have (if any).
        /// </summary>
        public string ChannelPrefix
        {
            // Same ranking as ChannelNick but returns only the status character; a flag whose
            // position lies beyond the prefix length, or no flag at all, gives an empty string.
            get
            {
                char[] p = prefix.ToCharArray();
                if (isOwner)
                {
                    for (int i = p.Length - 1; i > -1; i--)
                    {
                        if (i == 4)
                            return p[4].ToString();
                    }
                }
                else if (isPOperator)
                {
                    for (int i = p.Length - 1; i > -1; i--)
                    {
                        if (i == 3)
                            return p[3].ToString();
                    }
                }
                else if (isOperator)
                {
                    for (int i = p.Length - 1; i > -1; i--)
                    {
                        if (i == 2)
                            return p[2].ToString();
                    }
                }
                else if (isHalfOperator)
                {
                    for (int i = p.Length - 1; i > -1; i--)
                    {
                        if (i == 1)
                            return p[1].ToString();
                    }
                }
                else if (hasVoice)
                {
                    for (int i = p.Length - 1; i > -1; i--)
                    {
                        if (i == 0)
                            return p[0].ToString();
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Their nick name (without prefix).
        /// </summary>
        public string Nick
        {
            get { return nick; }
            set { nick = value; }
        }
        /// <summary>
        /// Their user ident.
        /// </summary>
        public string Ident
        {
            get { return ident; }
            set { ident = value; }
        }
        /// <summary>
        /// Their host name.
        /// </summary>
        public string Host
        {
            get { return host; }
            set { host = value; }
        }
        /// <summary>
        /// Their real name.
        /// </summary>
        public string RealName
        {
            get { return realName; }
            set { realName = value; }
        }
        /// <summary>
        /// A flag indicating if they are an operator.
        /// </summary>
        public bool IsOperator
        {
            get { return isOperator; }
            set { isOperator = value; }
        }
        /// <summary>
        /// A flag indicating if they are a protected operator.
        /// </summary>
        public bool IsPOperator
        {
            get { return isPOperator; }
            set { isPOperator = value; }
        }
        /// <summary>
        /// A flag indicating if they are a owner.
        /// </summary>
        public bool IsOwner
        {
            get { return isOwner; }
            set { isOwner = value; }
        }
        /// <summary>
        /// A flag indicating if they have voice.
        /// </summary>
        public bool HasVoice
        {
            get { return hasVoice; }
            set { hasVoice = value; }
        }
        /// <summary>
        /// A flag indicating if they are a half operator.
        /// </summary>
        public bool IsHalfOperator
        {
            get { return isHalfOperator; }
            set { isHalfOperator = value; }
        }
        // Not yet implemented
        public bool IsAway { get; set; }
        /// <summary>
        /// Always returns null, so callers must not enumerate it without a null check.
        /// </summary>
        public ICollection Channels { get { return null; } }
    }
    /// <summary>
    /// Provides the connection to the MediaMonkey song player.
    /// </summary>
    public class MediaMonkeyInfo
    {
        private readonly NowPlaying nowPlaying;
        private SongsDB.SDBApplicationClass player;
        /// <summary>
        /// Starts as true and changes only through the IsRunning setter.
        /// </summary>
        private bool isrunning = true;
        /// <summary>
        /// A new instance of the MediaMonkeyInfo class.
        /// </summary>
        /// <param name="nowPlaying">The reference to the NowPlaying class.</param>
        public MediaMonkeyInfo(NowPlaying nowPlaying)
        {
            this.nowPlaying = nowPlaying;
        }

        /// <summary>
        /// A flag indicating if MediaMonkey is running.
        /// </summary>
        public bool IsRunning
        {
            get { return isrunning; }
            set { isrunning = value; }
        }
        /// <summary>
        /// Provides the object to process MediaMonkey.
        /// </summary>
        public SongsDB.SDBApplicationClass Player
        {
            get { return player; }
            set { player = value; }
        }

        /// <summary>
        /// Destroys the attached COM reference.
        /// </summary>
        public void ReleaseComComponent()
        {
            // Releases this wrapper's reference to the COM player; Player must have been assigned
            // first, and the object should not be used afterwards.
            Marshal.ReleaseComObject(player);
        }

        /// <summary>
        /// Reports that a new song has started in MediaMonkey
        /// </summary>
        private void ChangedITrack()
        {
            // Nothing is updated when the player has no current song, so the previous details in
            // NowPlaying are kept.
            if (((SongsDB.ISDBPlayer) player.Player).CurrentSong == null)
                return;

            nowPlaying.Title = ((SongsDB.ISDBSongData) ((SongsDB.ISDBPlayer) player.Player).CurrentSong).Title;
            nowPlaying.Artist =
                ((SongsDB.ISDBArtist)((SongsDB.ISDBSongData) ((SongsDB.ISDBPlayer) player.Player).CurrentSong).Artist).Name;
            nowPlaying.Album =
                ((SongsDB.ISDBAlbum)((SongsDB.ISDBSongData) ((SongsDB.ISDBPlayer) player.Player).CurrentSong).Album).
                    Name;
            nowPlaying.Comment = ((SongsDB.ISDBSongData) ((SongsDB.ISDBPlayer) player.Player).CurrentSong).Comment;
            nowPlaying.Genre = ((SongsDB.ISDBSongData) ((SongsDB.ISDBPlayer) player.Player).CurrentSong).Genre;
            nowPlaying.Player = "MediaMonkey";
            // Duration comes from the player's progress value, while Length is the song's own
            // length.
            nowPlaying.Duration = ((SongsDB.ISDBProgress) player.Progress).Value;
            nowPlaying.Length = ((SongsDB.ISDBSongData) ((SongsDB.ISDBPlayer) player.Player).CurrentSong).SongLength;
            // TotalTracks is the size of the player's current song list, not a value from the
            // song.
            nowPlaying.TotalTracks = ((SongsDB.ISDBSongList) player.CurrentSongList).Count;
            nowPlaying.Year = ((SongsDB.ISDBSongData) ((SongsDB.ISDBPlayer) player.Player).CurrentSong).Year.ToString();
            // FullTitle is built from Artist and Title after both are assigned above, so it must
            // stay after them.
            nowPlaying.FullTitle = nowPlaying.Artist + " - " + nowPlaying.Title;
            nowPlaying.PlayCount =
                ((SongsDB.ISDBSongData) ((SongsDB.ISDBPlayer) player.Player).CurrentSong).PlayCounter;
        }
    }
}
