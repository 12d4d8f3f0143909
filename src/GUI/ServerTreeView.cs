/*
 * A server tree that paints its own node text with double buffering and no background erase. Each
 * node's font comes from its Tag string, split on '¦', and from a check box on the attached
 * ServerList, so that list must be set before a node with a long tag is drawn.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Drawing;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI {
  internal sealed class ServerTreeView : TreeView {
    ServerList serverList;
    System.ComponentModel.IContainer components;

    public ServerTreeView() {
      DrawMode = TreeViewDrawMode.OwnerDrawText;
      DoubleBuffered = true;
      SetStyle(ControlStyles.AllPaintingInWmPaint|ControlStyles.DoubleBuffer|ControlStyles.OptimizedDoubleBuffer, true);
      UpdateStyles();
      InitializeComponent();
    }

    public ServerList ServerList {
      get { return serverList; }
      set { serverList = value; }
    }

    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    protected override void WndProc(ref Message m) {
      switch(m.Msg) {
        case WindowsMessages.WM_ERASEBKGND:
          // Passing the message on as WM_NULL keeps the control from clearing its background
          // before each repaint.
          m.Msg = 0x0000/*WM_NULL*/;
          base.WndProc(ref m);
          return;
      }
      base.WndProc(ref m);
    }

    protected override void OnDrawNode(DrawTreeNodeEventArgs e) {
      if (!e.Node.IsVisible)
        return;
      bool selected = e.Node == SelectedNode;
      Font ownerDrawFont;
      if (e.Node.Tag != null) {
        var tag = e.Node.Tag.ToString().Split('¦');
        // Bold needs more than nine fields, and then field 6 must read "true" in any case, or the
        // node must be selected with CheckBox1 checked. A ten-field tag with "TRUE" at index 6
        // draws bold; a nine-field tag always draws regular.
        ownerDrawFont = tag.Length > 9 ? new Font(Font.FontFamily, Font.Size, ((serverList.CheckBox1.Checked && selected) || String.Compare(tag[6], "true", true) == 0) ? FontStyle.Bold : FontStyle.Regular) : new Font(Font.FontFamily, Font.Size, FontStyle.Regular);
      } else
        ownerDrawFont = new Font(Font.FontFamily, Font.Size, FontStyle.Regular);
      var g = MainForm.IsWin32 ? Graphics.FromHwnd(Handle) : e.Graphics;
      var txtSize = TextRenderer.MeasureText(e.Node.Text, ownerDrawFont);
      var bg = new Rectangle(e.Bounds.X-1, e.Bounds.Y, txtSize.Width+2, e.Bounds.Height);
      var brush = new SolidBrush(selected ? SystemColors.Highlight : BackColor);
      e.Graphics.FillRectangle(brush, bg);
      brush.Dispose();
      TextRenderer.DrawText(g, e.Node.Text, ownerDrawFont, bg, selected ? SystemColors.HighlightText : SystemColors.ControlText, TextFormatFlags.Default);
      // Only a Graphics created here from the handle is disposed; e.Graphics belongs to the
      // caller.
      if (g != e.Graphics)
        g.Dispose();
      ownerDrawFont.Dispose();
      base.OnDrawNode(e);
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
    }
  }
}
