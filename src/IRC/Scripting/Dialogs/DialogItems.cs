/*
 * Turns the parsed lines of a script's dialog table into Windows Forms controls on a DialogForm,
 * and turns user actions on those controls back into script DIALOG events. Each Add method takes
 * one table line whose first token is the keyword, splits the rest (mostly on quote-aware commas),
 * reads the text, id and position fields, then walks the remaining option words. Options are not
 * always applied at once: anchors, hidden flags, tab membership and %variables are recorded by
 * control name in the form's AnchorStyles, HiddenItems, DialogItemStructs and Variables maps.
 * Order matters across calls: the first full 'tab' line creates the tab control that later tab
 * pages and tab options check against, 'menu' must come before 'item', and the radio group counter
 * and current menu collection are carried between calls by ref. The event handlers all end in
 * SendEvent, which runs every matching on-DIALOG script handler and reports whether one halted.
 */
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Properties;
using ZensaLix.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Num = ZensaLix.Utils.Num;
using Strings = ZensaLix.Utils.Strings;

namespace ZensaLix.IRC.Scripting.Dialogs
{
  #region class DialogItems
  /// <summary>
  /// Stateless builder and handler set: every piece of dialog state lives on the DialogForm passed
  /// in or found through a control's FindForm, so the same handlers serve every open dialog.
  /// </summary>
  internal static class DialogItems
  {
    #region AddTitle(DialogForm form, string[] param, Script script, int line)
    internal static void AddTitle(DialogForm form, string[] param, Script script, int line)
    {
      // Joins every token after the keyword back with single spaces, strips quotes, then evaluates
      // identifiers, so a title line of just the keyword gives Join a count of zero and an empty
      // title.
      form.Text = ParseText(Strings.NoQt(string.Join(" ", param, 1, param.Length - 1)), script, line);
    }
    #endregion

    #region AddSize(DialogForm form, string[] param, Script script, int line, Form owner)
    internal static void AddSize(DialogForm form, string[] param, Script script, int line, Form owner)
    {
      // Re-splits with RemoveEmptyEntries so runs of spaces between the numbers do not create
      // empty tokens that would shift x, y, width and height out of place.
      param = string.Join(" ", param).Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      // Identifiers are evaluated on the whole line before the numbers are read, so a script can
      // give the size through variables or identifiers and they expand into plain numbers here.
      param = ParseText(string.Join(" ", param), script, line).Split(new char[] { ' ' });
      // Needs the keyword plus four numbers, so at least five tokens; with fewer, an error is
      // shown and the form keeps its earlier location and size.
      if (param.Length < 5)
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid table in 'size'", form.Table), line);
        return;
      }
      // Non-numeric x or y becomes -1 and non-numeric width or height becomes 0. For "size 10 20
      // 200 100" this gives OrgLocation (10,20) and OrgSize (200,100).
      int x = Num.ToInt(Num.ExtractNumber(param[1]), -1);
      int y = Num.ToInt(Num.ExtractNumber(param[2]), -1);
      int width = Num.ToInt(Num.ExtractNumber(param[3]), 0);
      int height = Num.ToInt(Num.ExtractNumber(param[4]), 0);

      // Only stored on the form as OrgLocation and OrgSize; nothing in this method moves or
      // resizes the window itself.
      form.OrgLocation = new Point(x, y);
      form.OrgSize = new Size(width, height);
    }
    #endregion

    #region AddTab(DialogForm form, string[] param, int line, Script script)
    /// <summary>
    /// Handles both kinds of tab line. The first line with at least three comma fields, seen while
    /// no tab control exists, creates the tab control with its bounds and first page. Every later
    /// line only adds a page, and any position field on it is ignored. A line with two fields and
    /// no tab control yet is an error.
    /// </summary>
    internal static void AddTab(DialogForm form, string[] param, int line, Script script)
    {
      // Fields are: page text, page id, bounds "x y w h", then optional %variable fields. Commas
      // inside quotes stay part of a field.
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      // A first tab line without bounds does not create the control; it falls through to the error
      // below instead.
      if (comss.Count > 2 && form.CustomTabControl == null)
      {
        form.CustomTabControl = new TabControlFix();
        try
        {
          // The font is set inside a try so a failure to create it leaves the control's inherited
          // font and does not abort the dialog build.
          form.CustomTabControl.Font = new Font("MS Sans Serif", 8f);
        }
        catch (Exception)
        {
        }

        // Switching pages raises a script sclick through ControlClick, which sends the selected
        // page's name as the id unless the control's BlockEvents is set.
        form.CustomTabControl.SelectedIndexChanged += ControlClick;
        form.CustomTabControl.Padding = new Point(12, 4);
        form.CustomTabControl.BackColor = SystemColors.Control;
        // The handle-created hook sends a native message to the tab control once its window
        // exists, since a message cannot be sent before the handle is created.
        form.CustomTabControl.HandleCreated += TabControl_HandleCreated;

        // The first page is built here with the same text, id, tab index and click events as pages
        // added by later tab lines, so the two branches must be kept in step.
        var tp = new TabPage();
        tp.Text = ParseText(Strings.NoQt(comss[0].Trim()), script, line);
        tp.Name = comss[1].Trim();
        // TabIndex takes the numeric part of the page id, or 0 when it has none.
        tp.TabIndex = Num.ToInt(Num.ExtractNumber(comss[1].Trim()), 0);

        tp.BackColor = SystemColors.Control;
        // A click on the page body reports id "0" with event sclick; when Clicks is 2 or more the
        // MouseDoubleClick handler below sends dclick instead, so a double click does not also
        // send a second sclick.
        tp.MouseDown += delegate (object sender, MouseEventArgs e)
        {
          if (e.Clicks < 2) SendEvent("0", form.Name, "sclick");
        };
        tp.MouseDoubleClick += delegate (object a, MouseEventArgs b)
        {
          SendEvent("0", form.Name, "dclick");
        };

        form.CustomTabControl.TabPages.Add(tp);

        // The bounds field is split on spaces; fewer than four numbers leaves the tab control at
        // its default location and size.
        param = comss[2].Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        if (param.Length > 3)
        {
          form.CustomTabControl.Location = new Point(Num.ToInt(Num.ExtractNumber(param[0]), 0), Num.ToInt(Num.ExtractNumber(param[1]), 0));
          form.CustomTabControl.Size = new Size(Num.ToInt(Num.ExtractNumber(param[2]), 0), Num.ToInt(Num.ExtractNumber(param[3]), 0));
        }
        // Only the first %variable found is bound to the page name; any later ones for the same
        // name are skipped by the ContainsKey check.
        if (comss.Count > 3)
        {
          for (int i = 3; i < comss.Count; i++)
          {
            if (comss[i].StartsWith("%", StringComparison.Ordinal) && !form.Variables.ContainsKey(tp.Name))
              form.Variables.Add(tp.Name, comss[i]);
          }
        }
        // The tab control is added to the form only after its first page and bounds are set, and
        // the method returns so the page-only branch below does not add a second copy of the first
        // page.
        form.Controls.Add(form.CustomTabControl);
        return;
      }
      // Reached when the line is a later page or lacks bounds. Without a tab control there is
      // nothing to add a page to.
      if (form.CustomTabControl == null)
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid table in 'tab'", form.Table), line);
        return;
      }
      // Later pages get the same page setup and events as the first page built above.
      var tabpage = new TabPage();
      tabpage.Text = ParseText(Strings.NoQt(comss[0].Trim()), script, line);
      tabpage.Name = comss[1].Trim();
      tabpage.TabIndex = Num.ToInt(Num.ExtractNumber(comss[1].Trim()), 0);
      tabpage.BackColor = SystemColors.Control;

      tabpage.MouseDown += delegate (object sender, MouseEventArgs e)
      {
        if (e.Clicks < 2) SendEvent("0", form.Name, "sclick");
      };
      tabpage.MouseDoubleClick += delegate (object sender, MouseEventArgs e)
      {
        SendEvent("0", form.Name, "dclick");
      };

      form.CustomTabControl.TabPages.Add(tabpage);
    }
    #endregion

    #region AddCombo(DialogForm form, string[] param, int line, Script script)
    internal static void AddCombo(DialogForm form, string[] param, int line, Script script)
    {
      // Fields are: numeric id, bounds "x y w h", then option words, so unlike text, button and
      // check the id comes first here.
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      if (comss.Count <= 1)
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid table in 'combo'", form.Table), line);
        return;
      }
      // A combo id must be numeric; the check is on the trimmed first field.
      if (!Num.IsNumeric(comss[0].Trim()))
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid id '{1}' in 'combo'", form.Table, comss[0].Trim()), line);
        return;
      }
      // Ids must be unique within the form; FindItem looks for an existing item with this id
      // before anything is created.
      if (Classes.Dialogs.FindItem(form, comss[0].Trim()))
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, comss[0].Trim()), line);
        return;
      }

      // Exactly four bounds numbers are required; three or five is rejected with an error before
      // the combo is built.
      var pos = comss[1].Trim().Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      if (pos.Length != 4)
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid table in 'combo'", form.Table), line);
        return;
      }
      // The combo is added to the form before its options are read, so options that only record
      // data by name (anchors, hidden, tab, variables) can refer to it.
      var combo = new DialogCombo();
      combo.Name = comss[0].Trim();
      combo.KeyDown += EventHandlers.GlobalKeyDown.KeyDownTags;
      combo.TabIndex = Num.ToInt(Num.ExtractNumber(comss[0].Trim()), 0);
      // Text edits raise the script "edit" event and committed list selections raise sclick,
      // through the shared handlers.
      combo.TextChanged += TextBoxFixOnTextChanged;
      combo.SelectionChangeCommitted += ControlClick;
      // Starts as Simple; the drop and edit options below change it.
      combo.DropDownStyle = ComboBoxStyle.Simple;
      combo.Location = new Point(Num.ToInt(Num.ExtractNumber(pos[0]), 0), Num.ToInt(Num.ExtractNumber(pos[1]), 0));
      // The stored width is two pixels less than the width given in the table, while the height is
      // used as given.
      combo.Size = new Size(Num.ToInt(Num.ExtractNumber(pos[2]), 0) - 2, Num.ToInt(Num.ExtractNumber(pos[3]), 0));
      combo.AutoSize = false;
      combo.MouseMove += ControlMouseMove;
      combo.Padding = new Padding(0);
      combo.Margin = new Padding(0);
      form.Controls.Add(combo);

      // Every field from the third on is joined with commas and split on both spaces and commas,
      // so options may be separated either way: "drop sort" and "drop,sort" give the same words.
      param = string.Join(",", comss.ToArray(), 2, comss.Count - 2).Split(new[] { " ", "," },
        StringSplitOptions.RemoveEmptyEntries);

      bool edit = false;
      bool drop = false;
      for (var i = 0; i < param.Length; i++)
      {
        // Option words are lowercased before matching, so a %variable name is also stored in
        // lowercase.
        var item = param[i].ToLower().Trim();
        switch (item)
        {
          case "aleft":
            AddAnchorStyle(form, combo.Name, AnchorStyles.Left);
            continue;

          case "aright":
            AddAnchorStyle(form, combo.Name, AnchorStyles.Right);
            continue;

          case "atop":
            AddAnchorStyle(form, combo.Name, AnchorStyles.Top);
            continue;

          case "abottom":
            AddAnchorStyle(form, combo.Name, AnchorStyles.Bottom);
            continue;

          case "result":
            form.ResultControl = combo;
            continue;

          case "hide":
            AddHidden(form, combo.Name);
            combo.Visible = false;
            continue;

          case "tab":
            // "tab" takes the next word as its page id only when that word is numeric; otherwise
            // the word stays in the loop and is matched as an option of its own.
            if (i + 1 < param.Length && Num.IsNumeric(param[i + 1]))
            {
              i++;
              AddTab(form, script, param[i], line, combo.Name, "combo");
            }
            continue;

          // drop and edit together give an editable drop-down in either order. Trace "edit drop":
          // edit sets edit and leaves Simple because drop is still false, then drop sees edit is
          // true and picks DropDown. drop alone gives DropDownList; edit alone keeps Simple.
          case "drop":
            drop = true;
            combo.DropDownStyle = edit ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            continue;

          case "sort":
            combo.Sorted = true;
            continue;

          case "edit":
            edit = true;
            combo.DropDownStyle = drop ? ComboBoxStyle.DropDown : ComboBoxStyle.Simple;
            continue;

          // The drop-down list height is the table height minus the combo's current height, but
          // never less than the combo's height. If combo.Height were 21: a table height of 100
          // gives 79, while a table height of 30 gives 9, which is raised to 21.
          case "size":
            var buff = Num.ToInt(Num.ExtractNumber(pos[3]), 0) - combo.Height;
            if (buff < combo.Height)
              buff = combo.Height;
            combo.DropDownHeight = buff;
            continue;

          case "vsbar":
            combo.Vscroll = true;
            continue;

          case "hsbar":
            combo.Hscroll = true;
            continue;
        }
        // Only words no case above matched reach this chain. "tab3" written as one word is taken
        // as page 3 when the rest after removing "tab" is numeric.
        if (item.StartsWith("tab", StringComparison.OrdinalIgnoreCase))
        {
          var temp = item.Replace("tab", string.Empty);
          if (Num.IsNumeric(temp))
            AddTab(form, script, temp, line, combo.Name, "combo");
        }
        else if (item.StartsWith("%", StringComparison.Ordinal))
        {
          // The first %variable on the line is bound to the combo id; later ones are ignored.
          if (!form.Variables.ContainsKey(combo.Name))
            form.Variables.Add(combo.Name, item);
        }
        else if (item.StartsWith("disable", StringComparison.OrdinalIgnoreCase))
        {
          combo.Enabled = false;
        }
      }
    }
    #endregion

    #region AddText(DialogForm form, string[] param, int line, Script script)
    internal static void AddText(DialogForm form, string[] param, int line, Script script)
    {
      // Fields are: text, id, bounds "x y w h", then options. With two fields or fewer the line is
      // dropped without an error.
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      if (comss.Count <= 2)
        return;
      // The duplicate check uses the id field, which is the second field here rather than the
      // first.
      if (Classes.Dialogs.FindItem(form, comss[1].Trim()))
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, comss[1].Trim()), line);
        return;
      }
      var text = new DialogText();
      text.Text = ParseText(Strings.NoQt(comss[0].Trim()), script, line);
      text.Name = comss[1].Trim();
      text.TabIndex = Num.ToInt(Num.ExtractNumber(comss[1].Trim()), 0);
      text.AutoSize = false;
      text.Margin = new Padding(0);
      text.Padding = new Padding(0);
      text.TabStop = false;

      // The button and click count pick the event name: left gives sclick or dclick, right gives
      // rclick or drclick, middle gives mclick or dmclick. A double click is reported as a second
      // MouseDown with Clicks of 2.
      text.MouseDown += delegate (object sender, MouseEventArgs args)
      {
        switch (args.Button)
        {
          case MouseButtons.Left:
            SendEvent(text.Name, form.Name, args.Clicks < 2 ? "sclick" : "dclick");
            break;
          case MouseButtons.Right:
            SendEvent(text.Name, form.Name, args.Clicks < 2 ? "rclick" : "drclick");
            break;
          case MouseButtons.Middle:
            SendEvent(text.Name, form.Name, args.Clicks < 2 ? "mclick" : "dmclick");
            break;
        }
      };
      // Any button release sends uclick, separate from the down events above.
      text.MouseUp += delegate
      {
        SendEvent(text.Name, form.Name, "uclick");
      };
      // Sends "mouse" on every pointer move over the label, so a handler for it runs often.
      text.MouseMove += delegate (object sender, MouseEventArgs args)
      {
        SendEvent(text.Name, form.Name, "mouse");
      };
      form.Controls.Add(text);

      // Options start at the fourth field; the bounds in the third field are applied only after
      // the loop.
      if (comss.Count > 3)
      {
        //Alignment
        param = string.Join(",", comss.ToArray(), 3, comss.Count - 3).Split(new[] { " ", "," },
            StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < param.Length; i++)
        {
          var item = param[i].ToLower().Trim();
          switch (item)
          {
            case "nowrap":
              text.NoWrap = true;
              continue;

            case "aleft":
              AddAnchorStyle(form, text.Name, AnchorStyles.Left);
              continue;

            case "aright":
              AddAnchorStyle(form, text.Name, AnchorStyles.Right);
              continue;

            case "atop":
              AddAnchorStyle(form, text.Name, AnchorStyles.Top);
              continue;

            case "abottom":
              AddAnchorStyle(form, text.Name, AnchorStyles.Bottom);
              continue;

            case "result":
              form.ResultControl = text;
              continue;

            case "hide":
              AddHidden(form, text.Name);
              text.Visible = false;
              continue;

            case "tab":
              if (i + 1 < param.Length && Num.IsNumeric(param[i + 1]))
              {
                i++;
                AddTab(form, script, param[i], line, text.Name, "text");
              }
              continue;

            case "right":
              text.Align = DialogText.AlignStyle.Right;
              continue;

            case "center":
              text.Align = DialogText.AlignStyle.Center;
              continue;
          }
          if (item.StartsWith("tab", StringComparison.OrdinalIgnoreCase))
          {
            var temp = item.Replace("tab", string.Empty);
            if (Num.IsNumeric(temp))
              AddTab(form, script, temp, line, text.Name, "text");
          }
          else if (item.StartsWith("%", StringComparison.Ordinal))
          {
            if (!form.Variables.ContainsKey(text.Name))
              form.Variables.Add(text.Name, item);
          }
          else if (item.StartsWith("disable", StringComparison.OrdinalIgnoreCase))
          {
            text.Enabled = false;
          }
        }
      }
      // Bounds come last. With fewer than four numbers the method returns here and the label keeps
      // its default location and size; when given, the size sets ClientSize rather than Size.
      param = comss[2].Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      if (param.Length <= 3) return;
      text.Location = new Point(Num.ToInt(Num.ExtractNumber(param[0]), 0), Num.ToInt(Num.ExtractNumber(param[1]), 0));
      text.ClientSize = new Size(Num.ToInt(Num.ExtractNumber(param[2]), 0), Num.ToInt(Num.ExtractNumber(param[3]), 0));
    }
    #endregion

    #region AddLink(DialogForm form, string[] param, int line, Script script)
    internal static void AddLink(DialogForm form, string[] param, int line, Script script)
    {
      // Same field layout as text: caption, id, bounds, then options. Fewer than three fields
      // drops the line without an error.
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      if (comss.Count <= 2)
        return;
      if (Classes.Dialogs.FindItem(form, comss[1].Trim()))
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, comss[1].Trim()), line);
        return;
      }
      var link = new DialogLink();
      link.Text = ParseText(Strings.NoQt(comss[0].Trim()), script, line);
      link.Name = comss[1].Trim();
      link.TabIndex = Num.ToInt(Num.ExtractNumber(comss[1].Trim()), 0);
      link.AutoSize = false;
      // A left click goes through ControlClick, which sends sclick; a link is not a DialogButton,
      // so nothing is closed. A right click sends rclick directly.
      link.MouseClick += delegate (object o, MouseEventArgs e)
      {
        if (e.Button == MouseButtons.Left)
          ControlClick(o, e);
        else if (e.Button == MouseButtons.Right)
          SendEvent(link.Name, form.Name, "rclick");
      };
      link.Margin = new Padding(0);
      link.Padding = new Padding(0);
      // Double clicks raise dclick through the shared handler.
      link.DoubleClick += ControlDoubleClick;
      link.MouseMove += ControlMouseMove;
      form.Controls.Add(link);

      if (comss.Count > 3)
      {
        //Alignment
        param = string.Join(",", comss.ToArray(), 3, comss.Count - 3).Split(new[] { " ", "," },
            StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < param.Length; i++)
        {
          var item = param[i].ToLower().Trim();
          switch (item)
          {
            case "aleft":
              AddAnchorStyle(form, link.Name, AnchorStyles.Left);
              continue;

            case "aright":
              AddAnchorStyle(form, link.Name, AnchorStyles.Right);
              continue;

            case "atop":
              AddAnchorStyle(form, link.Name, AnchorStyles.Top);
              continue;

            case "abottom":
              AddAnchorStyle(form, link.Name, AnchorStyles.Bottom);
              continue;

            case "result":
              form.ResultControl = link;
              continue;

            case "hide":
              AddHidden(form, link.Name);
              link.Visible = false;
              continue;

            case "tab":
              if (i + 1 < param.Length && Num.IsNumeric(param[i + 1]))
              {
                i++;
                AddTab(form, script, param[i], line, link.Name, "link");
              }
              continue;

            case "right":
              link.Align = DialogLink.AlignStyle.Right;
              continue;

            case "center":
              link.Align = DialogLink.AlignStyle.Center;
              continue;
          }
          if (item.StartsWith("tab", StringComparison.OrdinalIgnoreCase))
          {
            var temp = item.Replace("tab", string.Empty);
            if (Num.IsNumeric(temp))
              AddTab(form, script, temp, line, link.Name, "link");
          }
          else if (item.StartsWith("%", StringComparison.Ordinal))
          {
            if (!form.Variables.ContainsKey(link.Name))
              form.Variables.Add(link.Name, item);
          }
          else if (item.StartsWith("disable", StringComparison.OrdinalIgnoreCase))
          {
            link.Enabled = false;
          }
        }
      }
      // As with text, the bounds field is applied after the options and is skipped when it has
      // fewer than four numbers.
      param = comss[2].Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      if (param.Length <= 3) return;
      link.Location = new Point(Num.ToInt(Num.ExtractNumber(param[0]), 0), Num.ToInt(Num.ExtractNumber(param[1]), 0));
      link.ClientSize = new Size(Num.ToInt(Num.ExtractNumber(param[2]), 0), Num.ToInt(Num.ExtractNumber(param[3]), 0));
    }
    #endregion

    #region AddButton(DialogForm form, string[] param, int line, Script script)
    internal static void AddButton(DialogForm form, string[] param, int line, Script script)
    {
      // Fields are: caption, id, bounds, then options; two fields or fewer are ignored without an
      // error.
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      if (comss.Count <= 2)
        return;
      if (Classes.Dialogs.FindItem(form, comss[1].Trim()))
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, comss[1].Trim()), line);
        return;
      }
      // orderIndex is the numeric part of the id; it replaces the TabIndex taken from the raw id
      // whenever it is above -1.
      var orderIndex = Num.ToInt(Num.ExtractNumber(comss[1].Trim()), 0);
      var button = new DialogButton();
      button.Text = ParseText(Strings.NoQt(comss[0].Trim()), script, line);
      button.Name = comss[1].Trim();
      button.AutoSize = false;
      button.TabIndex = Num.ToInt(comss[1].Trim(), 0);
      if (orderIndex > -1) button.TabIndex = orderIndex;
      // Clicks go to ControlClick, which sends sclick and then closes the form for an ok or cancel
      // button unless a script handler halted.
      button.Click += ControlClick;
      button.MouseMove += ControlMouseMove;
      form.Controls.Add(button);

      if (comss.Count > 3)
      {
        //Alignment
        param = string.Join(",", comss.ToArray(), 3, comss.Count - 3).Split(new[] { " ", "," },
            StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < param.Length; i++)
        {
          var item = param[i].ToLower().Trim();
          switch (item)
          {
            case "aleft":
              AddAnchorStyle(form, button.Name, AnchorStyles.Left);
              continue;

            case "aright":
              AddAnchorStyle(form, button.Name, AnchorStyles.Right);
              continue;

            case "atop":
              AddAnchorStyle(form, button.Name, AnchorStyles.Top);
              continue;

            case "abottom":
              AddAnchorStyle(form, button.Name, AnchorStyles.Bottom);
              continue;

            case "hide":
              AddHidden(form, button.Name);
              button.Visible = false;
              continue;

            case "multi":
              button.Multiline = true;
              continue;

            case "result":
              form.ResultControl = button;
              continue;

            case "tab":
              if (i + 1 < param.Length && Num.IsNumeric(param[i + 1]))
              {
                i++;
                AddTab(form, script, param[i], line, button.Name, "button");
              }
              continue;

            // default only sets the form's DefaultButton property and does not touch AcceptButton.
            case "default":
              form.DefaultButton = button;
              continue;

            // ok both marks the form as having an ok button and makes this the accept button;
            // ControlClick closes with DialogResult.OK only when both are true.
            case "ok":
              form.OkButton = true;
              form.AcceptButton = button;
              continue;

            // cancel makes this the form's CancelButton, which ControlClick closes with
            // DialogResult.Cancel.
            case "cancel":
              form.CancelButton = button;
              continue;

            // flat gives a flat button when the form has NoTheme set, and the system style
            // otherwise.
            case "flat":
              button.FlatStyle = form.NoTheme ? FlatStyle.Flat : FlatStyle.System;
              continue;
          }
          if (item.StartsWith("tab", StringComparison.OrdinalIgnoreCase))
          {
            var temp = item.Replace("tab", string.Empty);
            if (Num.IsNumeric(temp))
              AddTab(form, script, temp, line, button.Name, "button");
          }
          else if (item.StartsWith("%", StringComparison.Ordinal))
          {
            if (!form.Variables.ContainsKey(button.Name))
              form.Variables.Add(button.Name, item);
          }
          else if (item.StartsWith("disable", StringComparison.OrdinalIgnoreCase))
          {
            button.Enabled = false;
          }
        }
      }
      // Bounds come from the third field and are applied after the options; fewer than four
      // numbers leaves the default placement.
      param = comss[2].Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      if (param.Length <= 3) return;
      button.Location = new Point(Num.ToInt(Num.ExtractNumber(param[0]), 0), Num.ToInt(Num.ExtractNumber(param[1]), 0));
      button.ClientSize = new Size(Num.ToInt(Num.ExtractNumber(param[2]), 0), Num.ToInt(Num.ExtractNumber(param[3]), 0));
    }
    #endregion

    #region AddIcon(DialogForm form, string[] param, int line, Script script)
    internal static void AddIcon(DialogForm form, string[] param, int line, Script script)
    {
      // Two layouts share this keyword. If the first field is numeric it is a picture control: id,
      // bounds, file, optional index, options. Otherwise the first field is a file whose icon
      // becomes the window icon, with an optional index in the second field.
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      if (comss.Count < 1)
        return;
      var i = 0;
      if (Num.IsNumeric(comss[i]))
      {
        // A picture control needs at least an id and bounds; with only the id the line is dropped
        // without an error.
        if (comss.Count <= 1)
          return;
        if (Classes.Dialogs.FindItem(form, comss[0].Trim()))
        {
          Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, comss[0].Trim()), line);
          return;
        }
        // The control is created and added to the form before the file is checked, so a missing or
        // unreadable file leaves an empty picture control on the form.
        var icon = new DialogPictureBox();
        icon.Name = comss[0].Trim();
        icon.TabIndex = Num.ToInt(Num.ExtractNumber(comss[0].Trim()), 0);
        // Single left and right clicks send sclick and rclick; any second click sends dclick
        // whatever the button.
        icon.MouseDown += delegate (object sender, MouseEventArgs args)
        {
          if (args.Clicks < 2)
          {
            if (args.Button == MouseButtons.Left) SendEvent(icon.Name, form.Name, "sclick");
            else if (args.Button == MouseButtons.Right) SendEvent(icon.Name, form.Name, "rclick");
          }
          else SendEvent(icon.Name, form.Name, "dclick");
        };
        icon.MouseUp += delegate (object sender, MouseEventArgs args)
        {
          if (args.Button == MouseButtons.Left) SendEvent(icon.Name, form.Name, "uclick");
        };
        icon.MouseMove += ControlMouseMove;
        form.Controls.Add(icon);
        i++;
        // Unlike the other controls, the bounds field is passed through identifier evaluation
        // first, so it may hold variables.
        param = ParseText(comss[i].Trim(), script, line).Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        if (param.Length > 3)
        {
          //move to position and get idea of how big you need to be
          icon.Location = new Point(Num.ToInt(Num.ExtractNumber(param[0]), 0), Num.ToInt(Num.ExtractNumber(param[1]), 0));
          icon.ClientSize = new Size(Num.ToInt(Num.ExtractNumber(param[2]), 0), Num.ToInt(Num.ExtractNumber(param[3]), 0));
        }
        // i now points at the file field; with no file field the control stays without an image.
        i++;
        if (comss.Count > i)
        {
          // noBorder is collected from the options and only used once the image has loaded.
          var noBorder = false;
          //check to make sure file is in correct place
          var path = Files.FindPath(ParseText(Strings.NoQt(comss[2].Trim()), script, line));
          i++;
          // A file that cannot be found is reported and the method stops, so the options that
          // follow are not applied.
          var loaded = File.Exists(path);
          //see if it worked
          if (!loaded)
          {
            Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' error loading icon '{1}'", form.Table, path), line);
            return;
          }

          //ensures that you set icon to correct thing if not then set as ones by default
          int index = 0;
          // The number after the file picks which image to take from it; it is used only when that
          // field is numeric, otherwise it is left for the option loop and index stays 0.
          if (i < comss.Count && Num.IsNumeric(comss[i]))
          {
            index = Num.ToInt(Num.ExtractNumber(comss[i]), 0);
            i++;
          }

          //sets size to the correct values for windows
          var flags = -1;
          // The loop variable i is reused: the remaining fields from the current position are
          // joined and split on spaces and commas, and i restarts at 0 over the resulting words.
          param = string.Join(",", comss.ToArray(), i, comss.Count - i).Split(new[] { " ", "," },
            StringSplitOptions.RemoveEmptyEntries);
          for (i = 0; i < param.Length; i++)
          {
            var item = param[i].ToLower().Trim();
            switch (item)
            {
              case "center":
                icon.Align = DialogPictureBox.AlignStyle.Center;
                continue;

              case "left":
                icon.Align = DialogPictureBox.AlignStyle.Left;
                continue;

              case "right":
                icon.Align = DialogPictureBox.AlignStyle.Right;
                continue;

              case "noborder":
                noBorder = true;
                continue;

              case "small":
                flags = 1;
                continue;

              case "large":
                flags = 2;
                continue;

              case "actual":
                flags = 3;
                continue;

              case "aleft":
                AddAnchorStyle(form, icon.Name, AnchorStyles.Left);
                continue;

              case "aright":
                AddAnchorStyle(form, icon.Name, AnchorStyles.Right);
                continue;

              case "atop":
                AddAnchorStyle(form, icon.Name, AnchorStyles.Top);
                continue;

              case "abottom":
                AddAnchorStyle(form, icon.Name, AnchorStyles.Bottom);
                continue;

              case "result":
                form.ResultControl = icon;
                continue;

              case "hide":
                AddHidden(form, icon.Name);
                icon.Visible = false;
                continue;

              case "tab":
                if (i + 1 < param.Length && Num.IsNumeric(param[i + 1]))
                {
                  i++;
                  AddTab(form, script, param[i], line, icon.Name, "icon");
                }
                continue;
            }
            if (item.StartsWith("tab", StringComparison.OrdinalIgnoreCase))
            {
              var temp = item.Replace("tab", string.Empty);
              if (Num.IsNumeric(temp))
                AddTab(form, script, temp, line, icon.Name, "icon");
            }
            else if (item.StartsWith("%", StringComparison.Ordinal))
            {
              if (!form.Variables.ContainsKey(icon.Name))
                form.Variables.Add(icon.Name, item);
            }
            else if (item.StartsWith("disable", StringComparison.OrdinalIgnoreCase))
            {
              icon.Enabled = false;
            }
          }

          // The resolved path is kept in the control's Tag before the image is loaded.
          icon.Tag = path;
          // A null image is reported as the same load error used for a missing file.
          var image = Files.ImageFromFile(path, flags, index);
          if (image == null)
          {
            Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' error loading icon '{1}'", form.Table, path), line);
            return;
          }
          // Files ending in .dll, .exe or .ico are treated as icons, compared without regard to
          // case.
          icon.IsIcon = path.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ||
            path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ||
            path.EndsWith(".ico", StringComparison.OrdinalIgnoreCase);
          // A border is drawn only for non-icon images and only when noborder was not given; icons
          // never get one.
          icon.Border = (!noBorder && !icon.IsIcon);
          icon.Image = image;
        }
      }
      else
      {
        //Load application icon
        var path = Files.FindPath(ParseText(Strings.NoQt(comss[0].Trim()), script, line));
        // The optional second field picks the icon index; a missing or non-numeric field gives 0.
        int index = (comss.Count > 1) ? Num.ToInt(Num.ExtractNumber(comss[1]), 0) : 0;
        var loaded = File.Exists(path);
        if (loaded)
        {
          // CustomIcon records the path before the icon is loaded, so it is set even when loading
          // throws; a missing file leaves both the path and the icon unchanged without an error.
          form.CustomIcon = path;
          try
          {
            // Load failures are swallowed, and the form keeps its previous icon.
            form.Icon = Files.IconFromFile(path, 1, index);
          }
          catch
          {
          }
        }
      }
    }
    #endregion

    #region AddCheck(DialogForm form, string[] param, int line, Script script)
    internal static void AddCheck(DialogForm form, string[] param, int line, Script script)
    {
      // Fields are: caption, id, bounds, then options. With two fields or fewer the line is
      // ignored without an error.
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      if (comss.Count <= 2)
        return;
      if (Classes.Dialogs.FindItem(form, comss[1].Trim()))
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, comss[1].Trim()), line);
        return;
      }
      var check = new DialogCheckBox();
      check.AutoSize = false;
      check.Padding = new Padding(0);
      check.Margin = new Padding(0, 0, 0, 0);
      check.Text = ParseText(Strings.NoQt(comss[0].Trim()), script, line);
      check.Name = comss[1].Trim();
      // TabIndex converts the raw trimmed id without ExtractNumber, and 0 is the fallback.
      check.TabIndex = Num.ToInt(comss[1].Trim(), 0);
      check.Click += ControlClick;
      check.TabStop = true;
      check.MouseMove += ControlMouseMove;
      form.Controls.Add(check);

      // Bounds are applied before the options here, the reverse of text, link and button; fewer
      // than four numbers leaves the defaults.
      param = comss[2].Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      if (param.Length > 3)
      {
        check.Location = new Point(Num.ToInt(Num.ExtractNumber(param[0]), 0), Num.ToInt(Num.ExtractNumber(param[1]), 0));
        check.ClientSize = new Size(Num.ToInt(Num.ExtractNumber(param[2]), 0), Num.ToInt(Num.ExtractNumber(param[3]), 0));
      }

      // Options start at the fourth field. With exactly three fields Join gets a count of zero, so
      // the loop sees no words.
      param = string.Join(",", comss.ToArray(), 3, comss.Count - 3).Split(new[] { " ", "," },
        StringSplitOptions.RemoveEmptyEntries);
      for (var i = 0; i < param.Length; i++)
      {
        var item = param[i].ToLower().Trim();
        switch (item)
        {
          case "flat":
            check.FlatStyle = FlatStyle.Flat;
            continue;

          // 3state lets the box cycle through checked, unchecked and indeterminate.
          case "3state":
            check.ThreeState = true;
            continue;

          case "aleft":
            AddAnchorStyle(form, check.Name, AnchorStyles.Left);
            continue;

          case "aright":
            AddAnchorStyle(form, check.Name, AnchorStyles.Right);
            continue;

          case "atop":
            AddAnchorStyle(form, check.Name, AnchorStyles.Top);
            continue;

          case "abottom":
            AddAnchorStyle(form, check.Name, AnchorStyles.Bottom);
            continue;

          // push draws the check box as a toggle button.
          case "push":
            check.Appearance = Appearance.Button;
            continue;

          case "result":
            form.ResultControl = check;
            continue;

          case "hide":
            AddHidden(form, check.Name);
            check.Visible = false;
            continue;

          case "tab":
            if (i + 1 < param.Length && Num.IsNumeric(param[i + 1]))
            {
              i++;
              AddTab(form, script, param[i], line, check.Name, "check");
            }
            continue;
        }
        if (item.StartsWith("tab", StringComparison.OrdinalIgnoreCase))
        {
          var temp = item.Replace("tab", string.Empty);
          if (Num.IsNumeric(temp))
            AddTab(form, script, temp, line, check.Name, "check");
        }
        else if (item.StartsWith("%", StringComparison.Ordinal))
        {
          if (!form.Variables.ContainsKey(check.Name))
            form.Variables.Add(check.Name, item);
        }
        else if (item.StartsWith("disable", StringComparison.OrdinalIgnoreCase))
        {
          check.Enabled = false;
        }
      }
    }
    #endregion

    #region AddEdit(DialogForm form, string[] param, int line, Script script)
    internal static void AddEdit(DialogForm form, string[] param, int line, Script script)
    {
      // Two layouts: "id, bounds, options" when the first field is numeric, or "text, id, bounds,
      // options" otherwise. One field or fewer is ignored without an error.
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      if (comss.Count <= 1)
        return;
      // The plain text box is always built first; if the rich option is given, its settings are
      // copied to a rich text box that replaces it.
      var textBox = new TextBoxFix();
      textBox.AutoSize = false;
      textBox.KeyDown += EventHandlers.GlobalKeyDown.KeyDownTags;
      // Two KeyDown handlers are attached: the shared tag-key handler and Ctrl+A select-all.
      textBox.KeyDown += TextBoxOnKeyDown;
      textBox.KeyUp += TextBoxOnKeyUp;
      textBox.TextChanged += TextBoxFixOnTextChanged;
      textBox.ShortcutsEnabled = true;
      // When focused the box is brought to the front, and a read-only box selects all its text so
      // it can be copied at once; LostFocus clears that selection.
      textBox.GotFocus += delegate
      {
        textBox.BringToFront();
        if (textBox.ReadOnly)
          textBox.Select(0, textBox.TextLength);
      };
      textBox.LostFocus += delegate
      {
        if (textBox.ReadOnly)
          textBox.SelectionLength = 0;
      };
      textBox.ScrollBars = ScrollBars.None;
      textBox.HideSelection = false;
      textBox.MouseMove += ControlMouseMove;
      textBox.AcceptsReturn = true;
      // New lines are blocked by default even though AcceptsReturn is set; the return option lifts
      // the block.
      textBox.BlockNewline = true;
      textBox.DidTextbox = true;
      // A numeric first field means there is no initial text, so the bounds are in the second
      // field.
      if (Num.IsNumeric(comss[0]))
      {
        textBox.Name = comss[0].Trim();
        textBox.TabIndex = Num.ToInt(comss[0].Trim(), 0);
        param = comss[1].Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      }
      else
      {
        // The text layout has a third field only when bounds were given; otherwise an empty bounds
        // array leaves the default placement.
        textBox.Text = ParseText(Strings.NoQt(comss[0].Trim()), script, line);
        textBox.Name = comss[1].Trim();
        textBox.TabIndex = Num.ToInt(comss[1].Trim(), 0);
        param = comss.Count > 2 ? comss[2].Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
      }
      // The duplicate check runs after the name is known and before the control joins the form, so
      // a rejected edit leaves nothing behind.
      if (Classes.Dialogs.FindItem(form, textBox.Name))
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, textBox.Name), line);
        return;
      }
      if (param.Length > 3)
      {
        textBox.Location = new Point(Num.ToInt(Num.ExtractNumber(param[0]), 0), Num.ToInt(Num.ExtractNumber(param[1]), 0));
        textBox.Size = new Size(Num.ToInt(Num.ExtractNumber(param[2]), 0), Num.ToInt(Num.ExtractNumber(param[3]), 0));
      }
      // IsEdited is cleared after the initial text has been set, so the starting text does not
      // count as a user edit.
      textBox.IsEdited = false;
      bool hscroll = false;
      bool vscroll = false;
      bool rich = false;
      bool res = false;
      // The options begin right after the bounds field: field 1 for the id-first layout, field 2
      // for the text-first layout. The bounds numbers themselves pass through the loop without
      // matching anything.
      var optionStart = Num.IsNumeric(comss[0]) ? 1 : 2;
      param = string.Join(",", comss.ToArray(), optionStart, comss.Count - optionStart).Split(new[] { " ", "," },
        StringSplitOptions.RemoveEmptyEntries);
      for (var i = 0; i < param.Length; i++)
      {
        var item = param[i].ToLower().Trim();
        switch (item)
        {
          case "autovs":
            textBox.AutoVSroll = true;
            break;
          case "autohs":
            textBox.AutoHSroll = true;
            break;
          case "return":
            textBox.BlockNewline = false;
            break;
          case "aleft":
            AddAnchorStyle(form, textBox.Name, AnchorStyles.Left);
            break;
          case "aright":
            AddAnchorStyle(form, textBox.Name, AnchorStyles.Right);
            break;
          case "atop":
            AddAnchorStyle(form, textBox.Name, AnchorStyles.Top);
            break;
          case "abottom":
            AddAnchorStyle(form, textBox.Name, AnchorStyles.Bottom);
            break;
          case "hsbar":
            hscroll = true;
            break;
          case "vsbar":
            vscroll = true;
            break;
          case "rich":
            rich = true;
            break;
          case "result":
            res = true;
            form.ResultControl = textBox;
            break;
          // limit takes the next word as MaxLength only when it is numeric; otherwise the word is
          // left to be matched as an option.
          case "limit":
            if (i + 1 >= param.Length || !Num.IsNumeric(param[i + 1]))
              break;
            i++;
            textBox.MaxLength = Num.ToInt(Num.ExtractNumber(param[i]), 0);
            break;
          case "pass":
            textBox.PasswordChar = '*';
            break;
          case "multi":
            textBox.Multiline = true;
            break;
          case "right":
            textBox.TextAlign = HorizontalAlignment.Right;
            break;
          case "center":
            textBox.TextAlign = HorizontalAlignment.Center;
            break;
          case "read":
            textBox.ReadOnly = true;
            break;
          case "hide":
            AddHidden(form, textBox.Name);
            textBox.Visible = false;
            break;
          case "tab":
            if (i + 1 >= param.Length || !Num.IsNumeric(param[i + 1]))
              break;
            i++;
            AddTab(form, script, param[i], line, textBox.Name, "edit");
            break;
          default:
            if (item.StartsWith("tab", StringComparison.OrdinalIgnoreCase))
            {
              var temp = item.Replace("tab", string.Empty);
              if (Num.IsNumeric(temp))
                AddTab(form, script, temp, line, textBox.Name, "edit");
            }
            else if (item.StartsWith("%", StringComparison.Ordinal))
            {
              if (!form.Variables.ContainsKey(textBox.Name))
                form.Variables.Add(textBox.Name, item);
            }
            else if (item.StartsWith("disable", StringComparison.OrdinalIgnoreCase))
            {
              textBox.Enabled = false;
            }
            break;
        }
        // The scroll bar setting is worked out again after each option from the two flags, so the
        // final value is the same whatever order hsbar and vsbar are given in.
        if (hscroll && vscroll) textBox.ScrollBars = ScrollBars.Both;
        else if (hscroll) textBox.ScrollBars = ScrollBars.Horizontal;
        else if (vscroll) textBox.ScrollBars = ScrollBars.Vertical;
        else textBox.ScrollBars = ScrollBars.None;
      }
      // A horizontal scroll bar, or autohs, turns off word wrap so long lines can scroll sideways.
      if (textBox.ScrollBars == ScrollBars.Horizontal || textBox.ScrollBars == ScrollBars.Both ||
        textBox.AutoHSroll)
        textBox.WordWrap = false;
      // The rich box is built after all options, so it inherits the final text, name, bounds,
      // limits, alignment, read-only, visible, anchor and wrap values from the text box. Anchor,
      // hidden and variable records are keyed by name, so they carry over too.
      if (rich)
      {
        var richTextBox = new CustomRichTextBox();
        richTextBox.KeyDown += EventHandlers.GlobalKeyDown.KeyDownTags;
        richTextBox.KeyUp += TextBoxOnKeyUp;
        richTextBox.TextChanged += TextBoxFixOnTextChanged;
        richTextBox.GotFocus += delegate
        {
          richTextBox.BringToFront();
          if (richTextBox.ReadOnly)
            richTextBox.Select(0, richTextBox.TextLength);
        };
        richTextBox.LostFocus += delegate
        {
          if (richTextBox.ReadOnly)
            richTextBox.SelectionLength = 0;
        };
        // Only the listed properties are copied; the text box is not added to the form in this
        // branch.
        richTextBox.Text = textBox.Text;
        richTextBox.Name = textBox.Name;
        richTextBox.TabIndex = textBox.TabIndex;
        richTextBox.Location = textBox.Location;
        richTextBox.Multiline = textBox.Multiline;
        richTextBox.Size = textBox.Size;
        richTextBox.MaxLength = textBox.MaxLength;
        richTextBox.Enabled = textBox.Enabled;
        richTextBox.SelectionAlignment = textBox.TextAlign;
        richTextBox.ReadOnly = textBox.ReadOnly;
        richTextBox.Visible = textBox.Visible;
        richTextBox.Anchor = textBox.Anchor;
        richTextBox.WordWrap = textBox.WordWrap;
        richTextBox.AutoSize = false;
        richTextBox.IsEdited = false;
        richTextBox.AllowDrop = true;
        richTextBox.HideSelection = false;
        richTextBox.MouseMove += ControlMouseMove;
        // Maps the Windows Forms text-box scroll setting onto the equivalent rich-text-box setting
        // one to one.
        switch (textBox.ScrollBars)
        {
          case ScrollBars.Horizontal:
            richTextBox.ScrollBars = RichTextBoxScrollBars.Horizontal;
            break;
          case ScrollBars.Vertical:
            richTextBox.ScrollBars = RichTextBoxScrollBars.Vertical;
            break;
          case ScrollBars.Both:
            richTextBox.ScrollBars = RichTextBoxScrollBars.Both;
            break;
          default:
            richTextBox.ScrollBars = RichTextBoxScrollBars.None;
            break;
        }
        // result was first pointed at the text box, so it is moved to the replacement control.
        if (res) form.ResultControl = richTextBox;
        form.Controls.Add(richTextBox);

      }
      else
      {
        // Without rich, the text box itself is added, only now that all its options are applied.
        form.Controls.Add(textBox);
      }
    }
    #endregion

    #region AddList(DialogForm form, string[] param, int line, Script script)
    internal static void AddList(DialogForm form, string[] param, int line, Script script)
    {
      // Fields are: numeric id, bounds, then options. With only one field the line is ignored.
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      if (comss.Count <= 1)
        return;
      if (Classes.Dialogs.FindItem(form, comss[0].Trim()))
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, comss[0].Trim()), line);
        return;
      }
      // check is only a flag here; a checked list is built after the options and takes over from
      // the plain list.
      var check = false;
      var listB = new DialogListBox();
      listB.Name = comss[0];
      listB.TabIndex = Num.ToInt(comss[0].Trim(), 0);
      listB.ScrollAlwaysVisible = false;
      listB.AutoSize = false;
      listB.MouseMove += ControlMouseMove;
      listB.IntegralHeight = false;
      // size tracks whether the table asked for the exact height given; without it the height is
      // trimmed below.
      bool size = false;
      if (comss.Count > 2)
      {
        // Options start at the third field. With exactly two fields there are no options and the
        // loop is skipped.
        param = string.Join(",", comss.ToArray(), 2, comss.Count - 2).Split(new[] { " ", "," },
          StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < param.Length; i++)
        {
          var item = param[i].ToLower().Trim();
          switch (item)
          {
            case "radio":
              //radio buttons not yet supported
              continue;

            case "size":
              size = true;
              continue;

            case "aleft":
              AddAnchorStyle(form, listB.Name, AnchorStyles.Left);
              continue;

            case "aright":
              AddAnchorStyle(form, listB.Name, AnchorStyles.Right);
              continue;

            case "atop":
              AddAnchorStyle(form, listB.Name, AnchorStyles.Top);
              continue;

            case "abottom":
              AddAnchorStyle(form, listB.Name, AnchorStyles.Bottom);
              continue;

            case "extsel":
              listB.SelectionMode = SelectionMode.MultiExtended;
              continue;

            case "multsel":
              listB.SelectionMode = SelectionMode.MultiSimple;
              continue;

            case "check":
              check = true;
              continue;

            case "result":
              form.ResultControl = listB;
              continue;

            case "hide":
              AddHidden(form, listB.Name);
              listB.Visible = false;
              continue;

            case "tab":
              if (i + 1 < param.Length && Num.IsNumeric(param[i + 1]))
              {
                i++;
                AddTab(form, script, param[i], line, listB.Name, "list");
              }
              continue;

            case "vsbar":
              listB.ScrollAlwaysVisible = true;
              continue;

            case "hsbar":
              listB.HorizontalScrollbar = true;
              continue;
          }
          if (item.StartsWith("tab", StringComparison.OrdinalIgnoreCase))
          {
            var temp = item.Replace("tab", string.Empty);
            if (Num.IsNumeric(temp))
              AddTab(form, script, temp, line, listB.Name, "list");
          }
          else if (item.StartsWith("%", StringComparison.Ordinal))
          {
            if (!form.Variables.ContainsKey(listB.Name))
              form.Variables.Add(listB.Name, item);
          }
          else if (item.IndexOf("sort", StringComparison.Ordinal) > -1)
          {
            // Any leftover word that contains "sort" anywhere, not just at the start, turns
            // sorting on. It is checked after tab and % words, so those take precedence.
            listB.Sorted = true;
          }
          else if (item.StartsWith("disable", StringComparison.OrdinalIgnoreCase))
          {
            listB.Enabled = false;
          }
        }
      }

      param = comss[1].Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      if (param.Length > 3)
      {
        listB.Location = new Point(Num.ToInt(Num.ExtractNumber(param[0]), 0), Num.ToInt(Num.ExtractNumber(param[1]), 0));
        listB.Size = new Size(Num.ToInt(Num.ExtractNumber(param[2]), 0), Num.ToInt(Num.ExtractNumber(param[3]), 0));
      }

      // Without size, 10 pixels are taken off the height and IntegralHeight is turned on, so the
      // list shrinks to whole rows: a 100-pixel table height becomes 90, then snaps to a multiple
      // of the row height.
      if (!size)
      {
        listB.Size = new Size(listB.Size.Width, listB.Size.Height - 10);
        listB.IntegralHeight = true;
      }

      // check replaces the plain list with a checked list that copies its name, bounds, anchors,
      // visibility, enabled state, sorting and height setting.
      if (check)
      {
        var checkList = new DialogCheckedListBox();
        checkList.Name = listB.Name;
        checkList.TabIndex = listB.TabIndex;
        checkList.ScrollAlwaysVisible = listB.ScrollAlwaysVisible;
        checkList.AutoSize = false;
        // Up and Down arrow keys raise sclick through ControlClick, so scripts see keyboard moves
        // as clicks.
        checkList.PreviewKeyDown += delegate (object sender, PreviewKeyDownEventArgs args)
        {
          if (args.KeyCode == Keys.Up || args.KeyCode == Keys.Down)
            ControlClick(sender, EventArgs.Empty);
        };
        checkList.DoubleClick += ControlDoubleClick;
        checkList.Enabled = listB.Enabled;
        checkList.Visible = listB.Visible;
        checkList.Location = listB.Location;
        checkList.Anchor = listB.Anchor;
        checkList.Size = listB.Size;
        checkList.CheckOnClick = true;
        checkList.ThreeDCheckBoxes = true;
        checkList.MouseMove += ControlMouseMove;
        checkList.Sorted = listB.Sorted;
        checkList.IntegralHeight = listB.IntegralHeight;
        // The result control is moved only when it was this list.
        if (form.ResultControl == listB) form.ResultControl = checkList;
        form.Controls.Add(checkList);
        return;
      }
      form.Controls.Add(listB);
    }
    #endregion

    #region AddRadio(DialogForm form, string[] param, int line, Script script, ref int radiogroup)
    /// <summary>
    /// Fields are: caption, id, bounds, then options. radiogroup is shared across every radio line
    /// of the dialog by ref, and its current value becomes this radio's group number.
    /// </summary>
    internal static void AddRadio(DialogForm form, string[] param, int line, Script script, ref int radiogroup)
    {
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      if (comss.Count <= 2)
        return;
      if (Classes.Dialogs.FindItem(form, comss[1].Trim()))
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, comss[1].Trim()), line);
        return;
      }
      var radio = new DialogRadioButton();
      // AutoCheck is off, so checking and unchecking are done by RadioButtonOnClick using the
      // group number in Tag.
      radio.AutoCheck = false;
      radio.AutoSize = false;
      radio.Padding = new Padding(0);
      radio.Margin = new Padding(0, 0, 0, 0);
      radio.Text = ParseText(Strings.NoQt(comss[0].Trim()), script, line);
      radio.Name = comss[1].Trim();
      radio.TabIndex = Num.ToInt(comss[1].Trim(), 0);
      radio.TabStop = true;
      // The group handler is attached before ControlClick, so the checked state is already updated
      // when the script's sclick handler runs.
      radio.Click += RadioButtonOnClick;
      radio.Click += ControlClick;
      radio.MouseMove += ControlMouseMove;
      form.Controls.Add(radio);

      param = comss[2].Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      if (param.Length > 3)
      {
        radio.Location = new Point(Num.ToInt(Num.ExtractNumber(param[0]), 0), Num.ToInt(Num.ExtractNumber(param[1]), 0));
        radio.ClientSize = new Size(Num.ToInt(Num.ExtractNumber(param[2]), 0), Num.ToInt(Num.ExtractNumber(param[3]), 0));
      }

      // The option words start at the bounds field; its numbers reach the fallback chain and have
      // no effect.
      param = string.Join(",", comss.ToArray(), 2, comss.Count - 2).Split(new[] { " ", "," },
        StringSplitOptions.RemoveEmptyEntries);
      for (var i = 0; i < param.Length; i++)
      {
        var item = param[i].ToLower().Trim();
        switch (item)
        {
          case "flat":
            radio.FlatStyle = FlatStyle.Flat;
            continue;

          case "aleft":
            AddAnchorStyle(form, radio.Name, AnchorStyles.Left);
            continue;

          case "aright":
            AddAnchorStyle(form, radio.Name, AnchorStyles.Right);
            continue;

          case "atop":
            AddAnchorStyle(form, radio.Name, AnchorStyles.Top);
            continue;

          case "abottom":
            AddAnchorStyle(form, radio.Name, AnchorStyles.Bottom);
            continue;

          // group bumps the shared counter before Tag is set below, so this radio starts a new
          // group that later radios join until the next group word. Trace from 0: radio A gets 0;
          // B with group gets 1; C gets 1. Clicking C unchecks B but leaves A.
          case "group":
            radiogroup++;
            continue;

          // A push-style radio with no caption shows its id so the button is not blank.
          case "push":
            if (string.IsNullOrEmpty(radio.Text))
              radio.Text = radio.Name;
            radio.Appearance = Appearance.Button;
            radio.TextAlign = ContentAlignment.MiddleCenter;
            continue;

          case "result":
            form.ResultControl = radio;
            continue;

          case "hide":
            AddHidden(form, radio.Name);
            radio.Visible = false;
            continue;

          case "tab":
            if (i + 1 < param.Length && Num.IsNumeric(param[i + 1]))
            {
              i++;
              AddTab(form, script, param[i], line, radio.Name, "radio");
            }
            continue;
        }
        if (item.StartsWith("tab", StringComparison.OrdinalIgnoreCase))
        {
          var temp = item.Replace("tab", string.Empty);
          if (Num.IsNumeric(temp))
            AddTab(form, script, temp, line, radio.Name, "radio");
        }
        else if (item.StartsWith("%", StringComparison.Ordinal))
        {
          if (!form.Variables.ContainsKey(radio.Name))
            form.Variables.Add(radio.Name, item);
        }
        else if (item.StartsWith("disable", StringComparison.OrdinalIgnoreCase))
        {
          radio.Enabled = false;
        }
      }
      // The group number is stored as a boxed int and compared as a string in RadioButtonOnClick.
      radio.Tag = radiogroup;
    }
    #endregion

    #region AddBox(DialogForm form, string[] param, int line, Script script)
    internal static void AddBox(DialogForm form, string[] param, int line, Script script)
    {
      // Fields are: caption, id, optional bounds, then options. One field or fewer is ignored
      // without an error.
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      if (comss.Count <= 1)
        return;
      if (Classes.Dialogs.FindItem(form, comss[1].Trim()))
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, comss[1].Trim()), line);
        return;
      }
      // The group box is added to the form before its properties are set; controls on the table
      // are not placed inside it, as each is added to the form directly.
      var box = new GroupBox();
      form.Controls.Add(box);
      box.Text = ParseText(Strings.NoQt(comss[0].Trim()), script, line);
      box.Name = comss[1].Trim();
      box.TabIndex = Num.ToInt(comss[1].Trim(), 0);
      box.Margin = new Padding(0);
      box.Padding = new Padding(0);
      box.AutoSize = false;
      box.TabStop = false;
      box.MouseMove += ControlMouseMove;

      // A missing bounds field gives an empty array, so the default location and size stay.
      param = comss.Count > 2 ? comss[2].Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
      if (param.Length > 3)
      {
        box.Location = new Point(Num.ToInt(Num.ExtractNumber(param[0]), 0), Num.ToInt(Num.ExtractNumber(param[1]), 0));
        box.ClientSize = new Size(Num.ToInt(Num.ExtractNumber(param[2]), 0), Num.ToInt(Num.ExtractNumber(param[3]), 0));
      }

      // As with radio, the option words include the bounds numbers, which match nothing.
      param = string.Join(",", comss.ToArray(), 2, comss.Count - 2).Split(new[] { " ", "," },
        StringSplitOptions.RemoveEmptyEntries);
      for (var i = 0; i < param.Length; i++)
      {
        var item = param[i].ToLower().Trim();
        switch (item)
        {
          case "aleft":
            AddAnchorStyle(form, box.Name, AnchorStyles.Left);
            continue;

          case "aright":
            AddAnchorStyle(form, box.Name, AnchorStyles.Right);
            continue;

          case "atop":
            AddAnchorStyle(form, box.Name, AnchorStyles.Top);
            continue;

          case "abottom":
            AddAnchorStyle(form, box.Name, AnchorStyles.Bottom);
            continue;

          case "result":
            form.ResultControl = box;
            continue;

          case "hide":
            AddHidden(form, box.Name);
            box.Visible = false;
            continue;

          case "tab":
            if (i + 1 < param.Length && Num.IsNumeric(param[i + 1]))
            {
              i++;
              AddTab(form, script, param[i], line, box.Name, "box");
            }
            continue;
        }
        if (item.StartsWith("tab", StringComparison.OrdinalIgnoreCase))
        {
          var temp = item.Replace("tab", string.Empty);
          if (Num.IsNumeric(temp))
            AddTab(form, script, temp, line, box.Name, "box");
        }
        else if (item.StartsWith("%", StringComparison.Ordinal))
        {
          if (!form.Variables.ContainsKey(box.Name))
            form.Variables.Add(box.Name, item);
        }
        else if (item.StartsWith("disable", StringComparison.OrdinalIgnoreCase))
        {
          box.Enabled = false;
        }
      }
    }
    #endregion

    #region AddScroll(DialogForm form, string[] param, int line, Script script)
    internal static void AddScroll(DialogForm form, string[] param, int line, Script script)
    {
      // Fields are: caption, id, optional bounds, then options. Settings are gathered first and
      // the scroll bar is created only at the end, because the orientation option decides which
      // class to build.
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      if (comss.Count <= 1)
        return;
      if (Classes.Dialogs.FindItem(form, comss[1].Trim()))
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, comss[1].Trim()), line);
        return;
      }
      // Vertical is the default; top or horizontal switch to a horizontal bar.
      var vertical = true;
      var text = ParseText(Strings.NoQt(comss[0].Trim()), script, line);
      var name = comss[1].Trim();
      var index = Num.ToInt(comss[1].Trim(), 0);
      param = comss.Count > 2 ? comss[2].Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
      var pos = new Point(0);
      var size = new Size(1, 1);
      if (param.Length > 3)
      {
        pos = new Point(Num.ToInt(Num.ExtractNumber(param[0]), 0), Num.ToInt(Num.ExtractNumber(param[1]), 0));
        size = new Size(Num.ToInt(Num.ExtractNumber(param[2]), 0), Num.ToInt(Num.ExtractNumber(param[3]), 0));
      }
      // These defaults hold unless options change them: enabled, visible, no tab, and a range of 0
      // to 100.
      bool enabled = true;
      bool visible = true;
      string sTab = string.Empty;
      int scroll_min = 0;
      int scroll_max = 100;

      param = string.Join(",", comss.ToArray(), 2, comss.Count - 2).Split(new[] { " ", "," },
        StringSplitOptions.RemoveEmptyEntries);
      for (var i = 0; i < param.Length; i++)
      {
        var item = param[i].ToLower().Trim();
        switch (item)
        {
          case "aleft":
            AddAnchorStyle(form, name, AnchorStyles.Left);
            continue;

          case "aright":
            AddAnchorStyle(form, name, AnchorStyles.Right);
            continue;

          case "atop":
            AddAnchorStyle(form, name, AnchorStyles.Top);
            continue;

          case "abottom":
            AddAnchorStyle(form, name, AnchorStyles.Bottom);
            continue;

          case "top":
          case "horizontal":
            vertical = false;
            continue;

          case "hide":
            AddHidden(form, name);
            visible = false;
            continue;

          // Unlike the other controls, the page id is checked here against the existing tab
          // control, and a bad one aborts the whole line with nothing created.
          case "tab":
            if (i + 1 >= param.Length || !Num.IsNumeric(param[i + 1]))
              continue;
            i++;
            if (form.CustomTabControl == null ||
              !form.CustomTabControl.TabPages.ContainsKey(param[i]))
            {
              Scripting.ShowScriptError(script, "/dialog: '" + form.Table + "' invalid table in 'scroll'", line);
              return;
            }
            sTab = param[i];
            continue;

          // range needs two more words: min and max. With fewer, the word is skipped and the 0 to
          // 100 default stays; a non-numeric max falls back to 100.
          case "range":
            if (i + 2 >= param.Length)
              continue;
            i++;
            scroll_min = Num.ToInt(Num.ExtractNumber(param[i]), 0);
            i++;
            scroll_max = Num.ToInt(Num.ExtractNumber(param[i]), 100);
            continue;
        }
        // The one-word form "tabN" is taken without the page check that "tab N" gets.
        if (item.StartsWith("tab", StringComparison.OrdinalIgnoreCase))
        {
          var temp = item.Replace("tab", string.Empty);
          if (Num.IsNumeric(temp))
            sTab = temp;
        }
        else if (item.StartsWith("%", StringComparison.Ordinal))
        {
          if (!form.Variables.ContainsKey(name))
            form.Variables.Add(name, item);
        }
        else if (item.StartsWith("disable", StringComparison.OrdinalIgnoreCase))
        {
          enabled = false;
        }
      }
      // Both scroll bar classes share the ScrollBar base, so every setting below applies to
      // either.
      ScrollBar ctrl;
      if (vertical)
        ctrl = new VScrollBar();
      else
        ctrl = new HScrollBar();
      ctrl.Text = text;
      ctrl.Name = name;
      ctrl.TabIndex = index;
      ctrl.Location = pos;
      ctrl.ClientSize = size;
      ctrl.Enabled = enabled;
      ctrl.Visible = visible;
      ctrl.Minimum = scroll_min;
      ctrl.Maximum = scroll_max;
      ctrl.SmallChange = 1;
      // With SmallChange and LargeChange both 1, the highest value the user can reach by scrolling
      // equals Maximum, since the reachable top is Maximum minus LargeChange plus 1.
      ctrl.LargeChange = 1;
      // The bar starts at its minimum.
      ctrl.Value = ctrl.Minimum;
      ctrl.Scroll += ScrollBarOnScroll;
      form.Controls.Add(ctrl);

      if (string.IsNullOrEmpty(sTab))
        return;
      // Tab membership is recorded like the other controls, but at the front of DialogItemStructs
      // rather than the end.
      var addItem = new DialogTabItem();
      addItem.Name = ctrl.Name;
      addItem.Tab = sTab;
      form.DialogItemStructs.Insert(0, addItem);
    }

    #endregion

    #region AddMenu(DialogForm form, string[] param, int line, ref Menu.MenuItemCollection menuItemCollection, Script script)
    /// <summary>
    /// Fields are: caption, optional numeric id, optional numeric parent menu id.
    /// menuItemCollection is the current target for following item lines; it ends up as the new
    /// menu's child collection.
    /// </summary>
    internal static void AddMenu(DialogForm form, string[] param, int line, ref Menu.MenuItemCollection menuItemCollection, Script script)
    {
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      var menu = new DialogMenuItem();

      if (comss.Count <= 0)
        return;
      // The form's main menu is created the first time a menu line is seen.
      if (form.Menu == null)
        form.Menu = new MainMenu();
      menu.Text = ParseText(Strings.NoQt(comss[0].Trim()), script, line);
      menu.DialogForm = form;
      // IsSubmenu marks this entry as a possible parent, so FindMenuCollection can find it for
      // later menu or item lines.
      menu.IsSubmenu = true;
      menu.Click += MenuItemOnClick;
      // A menu line with only a caption still becomes a top-level menu with no name, at the end of
      // the method.
      if (comss.Count > 1)
      {
        if (!Num.IsNumeric(comss[1].Trim()))
        {
          Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid id '{1}' in 'menu'", form.Table, comss[1].Trim()), line);
          return;
        }
        if (Classes.Dialogs.FindItem(form, comss[1].Trim()))
        {
          Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, comss[1].Trim()), line);
          return;
        }
        menu.Name = comss[1].Trim();
        if (comss.Count > 2)
        {
          // A numeric third field puts the new menu under the submenu with that id, found by a
          // depth-first search, and makes its children the current collection.
          if (Num.IsNumeric(comss[2].Trim()))
          {
            //then grab the right collection!
            menuItemCollection = FindMenuCollection(form.Menu.MenuItems, comss[2]);
            if (menuItemCollection == null)
            {
              Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid table in 'menu'", form.Table), line);
              return;
            }
            menuItemCollection.Add(menu);
            menuItemCollection = menu.MenuItems;
            return;
          }
          Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid table in 'menu'", form.Table), line);
          return;
        }
        // With an id but no parent, the menu goes on the top level and its children become the
        // current collection.
        menuItemCollection = menu.MenuItems;
        form.Menu.MenuItems.Add(menu);
        return;
      }
      menuItemCollection = menu.MenuItems;
      form.Menu.MenuItems.Add(menu);
    }
    #endregion

    #region AddItem(DialogForm form, string[] param, int line, ref Menu.MenuItemCollection menuItemCollection, Script script)
    /// <summary>
    /// Fields are: caption, optional numeric id, then a numeric parent id or ok/cancel, then
    /// ok/cancel after a parent. The item goes into the current collection left by the last menu or
    /// item line.
    /// </summary>
    internal static void AddItem(DialogForm form, string[] param, int line, ref Menu.MenuItemCollection menuItemCollection, Script script)
    {
      var comss = Strings.SplitCommaQuotes(string.Join(" ", param, 1, param.Length - 1));
      var item = new DialogMenuItem();
      item.DialogForm = form;
      item.Click += MenuItemOnClick;
      if (comss.Count <= 0)
        return;
      // Items need a menu bar, so a menu line must come first.
      if (form.Menu == null)
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid table in 'item'", form.Table), line);
        return;
      }

      var textVal = ParseText(Strings.NoQt(comss[0].Trim()), script, line);
      // A caption of "break" in any case becomes a separator entry.
      if (Strings.Compare(textVal, "break", true))
        item.Text = Resources.Sep;
      else
        item.Text = textVal;
      if (comss.Count > 1)
      {
        if (!Num.IsNumeric(comss[1].Trim()))
        {
          Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid id '{1}' in 'item'", form.Table, comss[1].Trim()), line);
          return;
        }
        if (Classes.Dialogs.FindItem(form, comss[1].Trim()))
        {
          Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' duplicate id '{1}'", form.Table, comss[1].Trim()), line);
          return;
        }
        item.Name = comss[1].Trim();
        if (comss.Count > 2)
        {
          // A numeric third field moves the current collection to that submenu's children, and the
          // change stays for later item lines.
          if (Num.IsNumeric(comss[2].Trim()))
          {
            //then grab the right collection!
            menuItemCollection = FindMenuCollection(form.Menu.MenuItems, comss[2]);
            if (menuItemCollection == null)
            {
              Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid table in 'item'", form.Table), line);
              return;
            }
            if (comss.Count > 3)
            {
              switch (comss[3].Trim().ToLower())
              {
                case "cancel":
                  item.IsCancel = true;
                  break;
                case "ok":
                  item.IsOk = true;
                  break;
              }
            }
          }
          else
          {
            // When the third field is not a number it is read as ok or cancel; any other word is
            // ignored.
            switch (comss[2].Trim().ToLower())
            {
              case "cancel":
                item.IsCancel = true;
                break;
              case "ok":
                item.IsOk = true;
                break;
            }
          }
        }
      }
      // If no menu line has set a current collection yet, the item is dropped without an error.
      if (menuItemCollection != null) menuItemCollection.Add(item);
    }
    #endregion

    #region ButtonOnClick(object sender, EventArgs e)
    /// <summary>
    /// Closes the owning dialog with OK for its accept button when OkButton is set, or with Cancel
    /// for its cancel button; any other control or a control not on a dialog does nothing.
    /// </summary>
    internal static void ButtonOnClick(object sender, EventArgs e)
    {
      var button = sender as DialogButton;
      if (button == null)
        return;
      var form = button.FindForm() as DialogForm;
      if (form == null)
        return;
      if (form.AcceptButton == button && form.OkButton)
      {
        form.DialogResult = DialogResult.OK;
        form.Close();
      }
      else if (form.CancelButton == button)
      {
        form.DialogResult = DialogResult.Cancel;
        form.Close();
      }
    }
    #endregion

    #region SendEvent(string id, string parentid, string eventid)
    /// <summary>
    /// Runs the script handlers for dialog events that match this dialog name, event name and
    /// control id, and returns true when any of them halted. Callers such as ControlClick use the
    /// result to skip the default ok/cancel close.
    /// </summary>
    internal static bool SendEvent(string id, string parentid, string eventid)
    {
      // With script events turned off nothing runs and nothing counts as halted.
      if (!Scripting.Events)
        return false;

      // The window used as context starts as the selected window, is replaced by the dialog's
      // server window when the dialog has a server, and falls back to the first open window.
      var win = Client.WindowControl.GetFormWindow(Client.WindowControl.SelectedWindow);

      if (Classes.Dialogs.DialogForms.ContainsKey(parentid) && Classes.Dialogs.DialogForms[parentid].Server != null)
        win = Client.WindowControl.GetFormWindow(Classes.Dialogs.DialogForms[parentid].Server.Name);

      if (win == null && Client.WindowControl.Windows.Count > 0)
      {
        win = Client.WindowControl.Windows[0];
      }

      Channel channel = Scripting.FindChannel(win);
      // The access check uses the current nick with a "!*@*" mask: the window's server nick if
      // there is one, else the quick-connect nick.
      string host = ((win != null && win.Server != null) ? win.Server.Nick : GUI.QuickConnect.Nick) + "!*@*";
      string lastscript = string.Empty;
      bool halt = false;

      for (int i = 0; i < Scripting.OnEvents.Count; i++)
      {
        CoreScript corescript = Scripting.OnEvents[i];
        string ulevel;

        // An event is skipped when it comes from the same script file as the last handler that
        // ran, or lacks trigger data, is not a DIALOG trigger, is in a disabled group, fails the
        // access level, or does not match the dialog name, event name and id in trigger fields 2,
        // 3 and 4.
        if (Strings.Compare(lastscript, corescript.FullPath, true) ||
            corescript.TriggerParams == null ||
            !Strings.Compare(corescript.TriggerParams[1], "DIALOG", true) ||
            !Grouping.CheckGroup(corescript) ||
            !UserAccessLevels.CheckAccessLevel(corescript.TriggerParams[0], host, out ulevel) ||
            !Tokens.IsDialogTok(parentid, corescript.TriggerParams[2]) ||
            !Tokens.IsDialogTok(eventid, corescript.TriggerParams[3]) ||
            !Tokens.IsDialogTok(id, corescript.TriggerParams[4]))
        {
          continue;
        }

        // Remembering the path keeps adjacent handlers from the same script from all running for
        // one event.
        lastscript = corescript.FullPath;

        // These identifiers are visible to the handler, looked up without regard to case.
        var dialogVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        dialogVariables.Add("$dname", parentid);
        dialogVariables.Add("$devent", eventid);
        dialogVariables.Add("$did", id);
        dialogVariables.Add("$ulevel", ulevel);
        // The handler's level has any leading '+' removed: a level of "+5" gives $clevel "5".
        dialogVariables.Add("$clevel", corescript.TriggerParams[0].TrimStart(new[] { '+' }));

        var newScript = new Script(corescript);
        long eventId;
        // Each run gets the next value of the shared event counter; once the counter has reached
        // long.MaxValue - 1, 0 is used instead.
        if (Scripting.EventId != long.MaxValue - 1)
          eventId = ++Scripting.EventId;
        else
          eventId = 0;
        // The handler runs with the chosen window's channel, server and name, empty token lists,
        // the dialog identifiers above, and fresh empty variable maps.
        Scripting.OnEvent(newScript, "DIALOG", eventId, string.Empty, null, channel,
            (win != null && win.Server != null) ? win.Server : null, (win != null) ? win.Name : string.Empty,
            new string[] { }, new string[] { }, new string[] { }, new string[] { }, new string[] { },
            new string[] { }, dialogVariables, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
            new Dictionary<string, UserVariable>((StringComparer.OrdinalIgnoreCase)), new List<string>(), new List<Scripting.Calias>(),
            new List<Core.ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
        // A halt from any handler marks the whole event as halted, but the remaining handlers
        // still run.
        if (newScript.Halt || newScript.HaltDef)
          halt = true;
      }
      return halt;
    }
    #endregion

    #region ControlMouseMove(object sender, MouseEventArgs e)
    /// <summary>
    /// Sends a "mouse" event for a control on a dialog; controls not on a DialogForm are ignored.
    /// </summary>
    internal static void ControlMouseMove(object sender, MouseEventArgs e)
    {
      var control = sender as Control;
      if (control == null)
        return;
      var form = control.FindForm() as DialogForm;
      if (form == null)
        return;

      // The form itself, and a tab control with a page selected, are reported with the form's
      // window handle as the id; other controls use their name.
      var formControl = (control == form);
      var tabcon = control as TabControlFix;
      if (tabcon != null && tabcon.SelectedTab != null)
        SendEvent(form.Handle.ToString(), form.Name, "mouse");
      else
        SendEvent(formControl ? form.Handle.ToString() : control.Name, form.Name, "mouse");
    }
    #endregion

    #region ControlClick(object sender, EventArgs e)
    /// <summary>
    /// Sends sclick for a control and then applies a button's ok or cancel role.
    /// </summary>
    internal static void ControlClick(object sender, EventArgs e)
    {
      var control = sender as Control;
      if (control == null)
        return;
      var form = control.FindForm() as DialogForm;
      if (form == null)
        return;
      var tabcon = control as TabControlFix;
      // For a tab control the id is the selected page's name, and BlockEvents suppresses the
      // event.
      if (tabcon != null && tabcon.SelectedTab != null)
      {
        if (!tabcon.BlockEvents)
          SendEvent(tabcon.SelectedTab.Name, form.Name, "sclick");
      }
      else
      {
        // If a script handler halted, the button's ok/cancel close is skipped, so scripts can keep
        // the dialog open.
        if (SendEvent(control.Name, form.Name, "sclick"))
          return;
        var button = control as DialogButton;
        if (button == null) return;
        // OK closes only when this is the accept button and the form has the ok flag; a default
        // button alone does not close.
        if (form.AcceptButton == button && form.OkButton)
        {
          form.DialogResult = DialogResult.OK;
          form.Close();
        }
        else if (form.CancelButton == button)
        {
          form.DialogResult = DialogResult.Cancel;
          form.Close();
        }
      }
    }
    #endregion

    #region ControlDoubleClick(object sender, EventArgs e)
    /// <summary>
    /// Double clicks on any dialog control are sent as dclick with the control's name.
    /// </summary>
    internal static void ControlDoubleClick(object sender, EventArgs e)
    {
      var control = sender as Control;
      if (control == null)
        return;
      var form = control.FindForm() as DialogForm;
      if (form == null)
        return;
      SendEvent(control.Name, form.Name, "dclick");
    }
    #endregion

    #region FindMenuCollection(Menu.MenuItemCollection menuItems, string id)
    /// <summary>
    /// Depth-first search of the menu tree for a submenu whose name matches id without regard to
    /// case; returns that submenu's child collection, or null when none matches.
    /// </summary>
    private static Menu.MenuItemCollection FindMenuCollection(Menu.MenuItemCollection menuItems, string id)
    {
      for (int i = 0; i < menuItems.Count; i++)
      {
        var item = menuItems[i] as DialogMenuItem;
        // Only entries built by the menu keyword are searched; plain items are skipped and not
        // searched into.
        if (item == null || !item.IsSubmenu)
          continue;
        if (Strings.Compare(menuItems[i].Name, id, true))
          return menuItems[i].MenuItems;
        // Searches inside each submenu before moving on to its siblings.
        var sub = FindMenuCollection(menuItems[i].MenuItems, id);
        if (sub != null)
          return sub;
      }
      return null;
    }
    #endregion

    #region TextBoxOnKeyUp(object sender, KeyEventArgs e)
    /// <summary>
    /// Ctrl+Tab runs tab completion on the text box.
    /// </summary>
    private static void TextBoxOnKeyUp(object sender, KeyEventArgs e)
    {
      TextBoxFix box = sender as TextBoxFix;
      if (box == null)
        return;
      // Modifiers must be exactly Control, so Ctrl+Shift+Tab does nothing here.
      if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Tab)
      {
        e.SuppressKeyPress = true;
        e.Handled = true;
        Client.TabComplete.Complete(box);
      }
    }
    #endregion

    #region TextBoxFixOnTextChanged(object sender, EventArgs eventArgs)
    /// <summary>
    /// Sends an "edit" event when a dialog text box, rich text box or combo changes, unless that
    /// control's BlockDid is set.
    /// </summary>
    private static void TextBoxFixOnTextChanged(object sender, EventArgs eventArgs)
    {
      var tfix = sender as TextBoxFix;
      if (tfix != null && !tfix.BlockDid)
      {
        var form = tfix.FindForm() as DialogForm;
        // Returning here ends the whole handler, so none of the later type checks run for this
        // change.
        if (form == null)
          return;
        SendEvent(tfix.Name, form.Name, "edit");
      }
      var csrtf = sender as CustomRichTextBox;
      if (csrtf != null && !csrtf.BlockDid)
      {
        var form = csrtf.FindForm() as DialogForm;
        if (form == null)
          return;
        SendEvent(csrtf.Name, form.Name, "edit");
      }
      var dcombo = sender as DialogCombo;
      if (dcombo != null && !dcombo.BlockDid)
      {
        var form = dcombo.FindForm() as DialogForm;
        if (form == null)
          return;
        SendEvent(dcombo.Name, form.Name, "edit");
      }
    }
    #endregion

    #region TextBoxOnKeyDown(object sender, KeyEventArgs e)
    /// <summary>
    /// Makes Ctrl+A select all the text in a dialog text box and stops the key from going further.
    /// </summary>
    private static void TextBoxOnKeyDown(object sender, KeyEventArgs e)
    {
      var tb = sender as TextBoxFix;
      if (tb == null)
        return;
      // Only Ctrl+A with no other modifier is handled; every other key falls through.
      if (e.Modifiers != Keys.Control || e.KeyCode != Keys.A)
        return;
      e.Handled = true;
      e.SuppressKeyPress = true;
      tb.SelectAll();
    }
    #endregion

    #region MenuItemOnClick(object sender, EventArgs e)
    /// <summary>
    /// Sends a "menu" event for the clicked item, then closes the dialog with OK or Cancel when the
    /// item is marked that way.
    /// </summary>
    private static void MenuItemOnClick(object sender, EventArgs e)
    {
      var item = sender as DialogMenuItem;
      if (item == null)
        return;
      if (item.DialogForm == null)
        return;
      SendEvent(item.Name, item.DialogForm.Name, "menu");
      // The close happens whatever the script handler returned; a halt does not keep the dialog
      // open here.
      if (item.IsOk)
      {
        item.DialogForm.DialogResult = DialogResult.OK;
        item.DialogForm.Close();
      }
      else if (item.IsCancel)
      {
        item.DialogForm.DialogResult = DialogResult.Cancel;
        item.DialogForm.Close();
      }
    }
    #endregion

    #region RadioButtonOnClick(object sender, EventArgs e)
    /// <summary>
    /// Checks the clicked radio and unchecks the others in its group.
    /// </summary>
    private static void RadioButtonOnClick(object sender, EventArgs e)
    {
      var radio = sender as DialogRadioButton;
      // Clicking an already checked radio does nothing, so the user cannot clear a group.
      if (radio == null || radio.Checked)
        return;
      var form = radio.FindForm() as DialogForm;
      if (form == null)
        return;
      for (var i = 0; i < form.Controls.Count; i++)
      {
        var other = form.Controls[i] as DialogRadioButton;
        // Group numbers are compared as strings from Tag, and only radios that are direct children
        // of the form are scanned.
        if (other != null && other != radio && radio.Tag.ToString() == other.Tag.ToString())
          other.Checked = false;
      }
      // The clicked radio is checked after the others are cleared.
      radio.Checked = true;
    }
    #endregion

    #region ParseText(string text, Script script, int line)
    /// <summary>
    /// Expands identifiers in a table field in the context of the running script and line, first
    /// parsing the text and then executing it.
    /// </summary>
    private static string ParseText(string text, Script script, int line)
    {
      return MetaIdentifiers.ExecuteIdentifiers(script, line,
        MetaIdentifiers.ParseIdentifiers(text, false, false, null, 1, false), false);
    }
    #endregion

    #region ScrollBarOnScroll(object sender, ScrollEventArgs scrollEventArgs)
    /// <summary>
    /// Keeps the scroll bar's value in step with the user's scrolling and sends "scroll".
    /// </summary>
    private static void ScrollBarOnScroll(object sender, ScrollEventArgs scrollEventArgs)
    {
      // EndScroll follows the other scroll events with no new movement, so it is skipped to avoid
      // sending an extra event.
      if (scrollEventArgs.Type == ScrollEventType.EndScroll)
        return;
      var sbar = sender as ScrollBar;
      if (sbar == null)
        return;
      // The new value is written back before the event, so a handler reading the bar sees the
      // updated position.
      sbar.Value = scrollEventArgs.NewValue;
      var form = sbar.FindForm() as DialogForm;
      if (form == null)
        return;
      SendEvent(sbar.Name, form.Name, "scroll");
    }
    #endregion

    #region AddTab(DialogForm form, Script script, string tab, int line, string name, string type)
    /// <summary>
    /// Records that a control belongs to a tab page, by name, in DialogItemStructs.
    /// </summary>
    private static void AddTab(DialogForm form, Script script, string tab, int line, string name, string type)
    {
      // The page id is checked only when a tab control exists; with no tab control the entry is
      // recorded without an error.
      if (form.CustomTabControl != null && !form.CustomTabControl.TabPages.ContainsKey(tab))
      {
        Scripting.ShowScriptError(script, string.Format("/dialog: '{0}' invalid table in '{1}'", form.Table, type), line);
        return;
      }
      DialogTabItem addItem = new DialogTabItem();
      addItem.Name = name;
      addItem.Tab = tab;
      form.DialogItemStructs.Add(addItem);
    }
    #endregion

    #region TabControl_HandleCreated(object sender, EventArgs e)
    /// <summary>
    /// Sends a native message to the tab control once its window handle exists.
    /// </summary>
    private static void TabControl_HandleCreated(object sender, EventArgs e)
    {
      NativeMethods.SendMessage(((TabControlFix)sender).Handle, 0x1331, (IntPtr)0, (IntPtr)0x04);
    }
    #endregion

    #region AddAnchorStyle(DialogForm form, string id, AnchorStyles anchorStyles)
    /// <summary>
    /// Anchor flags add up per control id: aleft then atop gives Left | Top. They are only stored
    /// here, not applied to the control.
    /// </summary>
    private static void AddAnchorStyle(DialogForm form, string id, AnchorStyles anchorStyles)
    {
      if (!form.AnchorStyles.ContainsKey(id))
        form.AnchorStyles.Add(id, AnchorStyles.None);
      // The first flag for an id starts from None, so the entry is never missing when the OR is
      // applied.
      form.AnchorStyles[id] = form.AnchorStyles[id] | anchorStyles;
    }
    #endregion

    #region AddHidden(DialogForm form, string id)
    /// <summary>
    /// Records a control id as hidden; a repeated hide for the same id is ignored.
    /// </summary>
    private static void AddHidden(DialogForm form, string id)
    {
      if (!form.HiddenItems.ContainsKey(id))
        form.HiddenItems.Add(id, true);
    }
    #endregion
  }
  #endregion
}
