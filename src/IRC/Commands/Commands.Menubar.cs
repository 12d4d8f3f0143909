/*
 * Implements the /menubar script command, which turns the main form's menu bar on or off, reports
 * whether it is shown, and adds, inserts, relabels, re-targets, shows, hides, deletes or clears
 * script-defined top-level menus. Each script menu lives in two stores at once, the static
 * MenubarControl.TopMenus map (name to item, or null for a separator) and the bar's Items
 * collection keyed by item Name, so the branches update both. Arguments are re-split with
 * Strings.SplitQuotes, an optional switch token is read first, then the target is taken as a
 * 1-based position or a name. Clearing runs first and can combine with other switches; delete, add
 * and insert each end the command, and anything else modifies an existing item.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using MenubarControl = ZensaLix.GUI.Controls.Menubar;

namespace ZensaLix.IRC.Commands
{
    internal static partial class Commands
    {
        internal static void Menubar(string[] param, bool quiet, Script script, int line)
        {
            // Exactly one argument matching "on" shows the bar; the reported state is read back
            // from Visible after the toggle rather than assumed.
            if (param.Length == 2 && Strings.Compare(param[1], "on", true))
            {
                Options.Options.MainForm.Menubar.ToggleMenubar(true);

                Scripting.Scripting.ClientMessage(
                    String.Format(Language.MenubarIs0,
                        Options.Options.MainForm.Menubar.Visible
                            ? Language.On.ToLower()
                            : Language.Off.ToLower()), Client.WindowControl.SelectedWindow, false,
                    quiet);
                return;
            }

            if (param.Length == 2 && Strings.Compare(param[1], "off", true))
            {
                Options.Options.MainForm.Menubar.ToggleMenubar(false);

                Scripting.Scripting.ClientMessage(
                    String.Format(Language.MenubarIs0,
                        Options.Options.MainForm.Menubar.Visible
                            ? Language.On.ToLower()
                            : Language.Off.ToLower()), Client.WindowControl.SelectedWindow, false,
                    quiet);
                return;
            }

            // With no argument the command only reports whether the menu bar is visible.
            if (param.Length < 2)
            {
                Scripting.Scripting.ClientMessage(
                    String.Format(Language.MenubarIs0,
                        Options.Options.MainForm.Menubar.Visible
                            ? Language.On.ToLower()
                            : Language.Off.ToLower()), Client.WindowControl.SelectedWindow, false,
                    quiet);
                return;
            }

            // Re-splitting the joined line lets a quoted menu text or popup arrive as one token in
            // pData; switches and later arguments are read from pData.
            List<string> pData = Strings.SplitQuotes(string.Join(" ", param), true);

            // Process switches
            int startPos = 1;

            // Switch defaults
            bool switchAdd = false;
            bool switchDelete = false;
            bool switchClear = false;
            bool switchText = false;
            bool switchSeparator = false;
            bool switchShow = false;
            bool switchHide = false;
            bool switchPopup = false;
            bool switchDispatcher = false;

            // Only the first token can hold switches, and only when it starts with '-'; each
            // letter sets one flag, while unknown letters and the dash itself are ignored, so
            // "-ao" sets both add and popup.
            if (startPos < pData.Count && !String.IsNullOrEmpty(pData[startPos]) && pData[startPos][0] == '-')
            {
                for (int i = 0; i < pData[startPos].Length; i++)
                {
                    switch (pData[startPos][i])
                    {
                        case 'a':
                            switchAdd = true;
                            break;
                        case 'd':
                            switchDelete = true;
                            break;
                        case 'r':
                            switchClear = true;
                            break;
                        case 't':
                            switchText = true;
                            break;
                        case 'i':
                            switchSeparator = true;
                            break;
                        case 's':
                            switchShow = true;
                            break;
                        case 'h':
                            switchHide = true;
                            break;
                        case 'o':
                            switchPopup = true;
                            break;
                        case 'x':
                            switchDispatcher = true;
                            break;
                    }
                }
                startPos++;
            }

            // placement stays -1 and menuName empty unless a target token follows the switches; a
            // numeric token is a 1-based position, anything else a name, and -a with a position is
            // refused since the new menu is keyed by its name.
            int placement = -1;
            string menuName = string.Empty;
            if (startPos < param.Length)
            {
                if (Num.IsIntNumeric(param[startPos]))
                {
                    if (switchAdd)
                    {
                        Scripting.Scripting.ShowScriptError(script, "/menubar: " + Language.InvalidParameters, line);
                        return;
                    }

                    placement = Num.ToInt(param[startPos], -1);
                }
                else
                {
                    menuName = param[startPos];
                }
            }

            // Clearing takes every registered script menu off the bar and empties TopMenus but
            // does not return, so "-ra" clears and then adds in one call.
            if (switchClear)
            {
                foreach (string key in MenubarControl.TopMenus.Keys)
                {
                    if (Options.Options.MainForm.Menubar.Items.ContainsKey(key))
                    {
                        Options.Options.MainForm.Menubar.Items.RemoveByKey(key);
                    }
                }
                MenubarControl.TopMenus.Clear();
            }

            // Deletion needs a target token and ends the command whether or not anything was
            // removed.
            if (switchDelete)
            {
                if (startPos >= pData.Count)
                {
                    Scripting.Scripting.ShowScriptError(script, "/menubar: " + Language.InsufficientParameters, line);
                    return;
                }

                // Positions skip items that IgnoreItem accepts: the position is raised by one per
                // such item, then made 0-based. For example, position 2 with one ignored item
                // becomes 3, then index 2. Only an item whose name is registered in TopMenus is
                // removed.
                if (placement > -1)
                {
                    for (int i = 0; i < Options.Options.MainForm.Menubar.Items.Count; i++)
                    {
                        if (MenubarControl.IgnoreItem(Options.Options.MainForm.Menubar.Items[i]))
                        {
                            placement++;
                        }
                    }

                    if (placement <= Options.Options.MainForm.Menubar.Items.Count)
                    {
                        placement--;

                        if (MenubarControl.TopMenus.ContainsKey(Options.Options.MainForm.Menubar.Items[placement].Name))
                        {
                            MenubarControl.TopMenus.Remove(Options.Options.MainForm.Menubar.Items[placement].Name);
                            Options.Options.MainForm.Menubar.Items.RemoveAt(placement);
                        }
                    }
                }
                else
                {
                    // A name must be registered in TopMenus; an item that exists only in the bar
                    // is reported as no such menu.
                    if (!MenubarControl.TopMenus.ContainsKey(menuName))
                    {
                        Scripting.Scripting.ShowScriptError(script,
                            "/menubar: " + String.Format(Language.NoSuchMenu0, menuName), line);
                        return;
                    }
                }

                MenubarControl.TopMenus.Remove(menuName);

                if (Options.Options.MainForm.Menubar.Items.ContainsKey(menuName))
                {
                    Options.Options.MainForm.Menubar.Items.RemoveByKey(menuName);
                }

                return;
            }

            // -x adds a separator named after the target, registered in TopMenus with a null item
            // and appended at the end; it is handled before the add argument check, so it needs no
            // text or popup.
            if (switchAdd || switchDispatcher)
            {
                if (switchDispatcher)
                {
                    if (MenubarControl.TopMenus.ContainsKey(menuName) ||
                        Options.Options.MainForm.Menubar.Items.ContainsKey(menuName))
                    {
                        Scripting.Scripting.ShowScriptError(script,
                            string.Format("/menubar: menu '{0}' already exists", menuName), line);
                        return;
                    }
                    MenubarControl.TopMenus.Add(menuName, null);
                    ToolStripSeparator separator = new ToolStripSeparator();
                    separator.Name = menuName;
                    Options.Options.MainForm.Menubar.Items.Add(separator);
                    return;
                }

                // Adding needs the name, a text token and at least one popup token. For "/menubar
                // -a tools Tools cmd", pData is [/menubar, -a, tools, Tools, cmd], startPos is 2,
                // and 4 < 5 passes.
                if (startPos + 2 >= pData.Count)
                {
                    Scripting.Scripting.ShowScriptError(script, "/menubar: " + Language.InsufficientParameters, line);
                    return;
                }

                // A name already in TopMenus or in the bar's Items is refused, keeping names
                // unique across both stores.
                if (MenubarControl.TopMenus.ContainsKey(menuName) ||
                    Options.Options.MainForm.Menubar.Items.ContainsKey(menuName))
                {
                    Scripting.Scripting.ShowScriptError(script,
                        string.Format("/menubar: menu '{0}' already exists", menuName), line);
                    return;
                }

                // The text token goes through Strings.NoQt; every token after it, re-joined with
                // spaces, becomes the popup, and the menu name is used when that join is empty.
                startPos++;
                string text = Strings.NoQt(pData[startPos]);
                startPos++;
                string popup = string.Join(" ", pData.ToArray(), startPos, pData.Count - startPos);

                // CustomMenuItem takes name, popup, then text; the item is registered in TopMenus
                // and appended to the end of the bar.
                CustomMenuItem item = new CustomMenuItem(menuName, string.IsNullOrEmpty(popup) ? menuName : popup, text);
                MenubarControl.TopMenus.Add(menuName, item);
                Options.Options.MainForm.Menubar.Items.Add(item);
                return;
            }

            // -i inserts a new menu at a 1-based position and needs position, name, text and popup
            // tokens. For "/menubar -i 2 tools Tools cmd", startPos is 2 and 5 < 6 passes;
            // position 2 becomes index 1, plus one per item IgnoreItem accepts.
            if (switchSeparator)
            {
                if (!switchDispatcher && startPos + 3 >= pData.Count)
                {
                    Scripting.Scripting.ShowScriptError(script, "/menubar: " + Language.InsufficientParameters, line);
                    return;
                }

                if (placement < 1)
                {
                    Scripting.Scripting.ShowScriptError(script, "/menubar: " + Language.InvalidParameters, line);
                    return;
                }

                int menuPlacement = placement - 1;

                for (int i = 0; i < Options.Options.MainForm.Menubar.Items.Count; i++)
                {
                    if (MenubarControl.IgnoreItem(Options.Options.MainForm.Menubar.Items[i]))
                    {
                        menuPlacement++;
                    }
                }

                startPos++;
                // The name is the token after the position; a numeric name is refused because a
                // numeric target token is always read as a position, so such a menu could never be
                // addressed by name.
                menuName = pData[startPos];
                startPos++;

                if (Num.IsNumeric(menuName))
                {
                    Scripting.Scripting.ShowScriptError(script, "/menubar: " + Language.InvalidParameters, line);
                    return;
                }

                if (MenubarControl.TopMenus.ContainsKey(menuName) ||
                    Options.Options.MainForm.Menubar.Items.ContainsKey(menuName))
                {
                    Scripting.Scripting.ShowScriptError(script,
                        string.Format("/menubar: menu '{0}' already exists", menuName), line);
                    return;
                }

                string text = Strings.NoQt(pData[startPos]);
                startPos++;
                string popup = string.Join(" ", pData.ToArray(), startPos, pData.Count - startPos);

                if (switchDispatcher)
                {
                    MenubarControl.TopMenus.Add(menuName, null);
                    ToolStripSeparator separator = new ToolStripSeparator();
                    separator.Name = menuName;
                    if (menuPlacement >= Options.Options.MainForm.Menubar.Items.Count)
                    {
                        Options.Options.MainForm.Menubar.Items.Add(separator);
                    }
                    else
                    {
                        Options.Options.MainForm.Menubar.Items.Insert(menuPlacement, separator);
                    }
                    return;
                }

                CustomMenuItem item = new CustomMenuItem(menuName, string.IsNullOrEmpty(popup) ? menuName : popup, text);
                MenubarControl.TopMenus.Add(menuName, item);
                // An index at or past the end appends instead, since Insert rejects an index
                // beyond Count.
                if (menuPlacement >= Options.Options.MainForm.Menubar.Items.Count)
                {
                    Options.Options.MainForm.Menubar.Items.Add(item);
                }
                else
                {
                    Options.Options.MainForm.Menubar.Items.Insert(menuPlacement, item);
                }
                return;
            }

            // Remaining switches modify an existing item, found by 1-based position (here without
            // skipping ignored items) or by key in Items, which can also find items that no script
            // created.
            ToolStripItem mItem = null;
            if (placement > -1)
            {
                placement--;
                if (Options.Options.MainForm.Menubar.Items.Count > 0 &&
                    placement < Options.Options.MainForm.Menubar.Items.Count)
                {
                    mItem = Options.Options.MainForm.Menubar.Items[placement];
                }
                else
                {
                    Scripting.Scripting.ShowScriptError(script, "/menubar: " + Language.InvalidParameters, line);
                    return;
                }
            }
            else
            {
                if (Options.Options.MainForm.Menubar.Items.ContainsKey(menuName))
                {
                    mItem = Options.Options.MainForm.Menubar.Items[menuName];
                }
            }

            // No target at all reports missing parameters; an unknown name reports no such label.
            if (mItem == null)
            {
                if (string.IsNullOrEmpty(menuName))
                {
                    Scripting.Scripting.ShowScriptError(script, "/menubar: " + Language.InsufficientParameters, line);
                    return;
                }

                Scripting.Scripting.ShowScriptError(script,
                    "/menubar: " + string.Format(Language.NoSuchLabel0, menuName), line);
                return;
            }

            // -t replaces the text with every token after the target, joined with spaces; at least
            // one such token is required.
            if (switchText)
            {
                if (startPos + 1 >= pData.Count)
                {
                    Scripting.Scripting.ShowScriptError(script, "/menubar: " + Language.InsufficientParameters, line);
                    return;
                }
                startPos++;
                mItem.Text = string.Join(" ", pData.ToArray(), startPos, pData.Count - startPos);
            }

            // -o changes the popup only when the target is a CustomMenuItem; separators and other
            // items are left as they are.
            if (switchPopup)
            {
                if (startPos >= pData.Count)
                {
                    Scripting.Scripting.ShowScriptError(script, "/menubar: " + Language.InsufficientParameters, line);
                    return;
                }

                startPos++;
                CustomMenuItem mmItem = mItem as CustomMenuItem;
                if (mmItem != null)
                {
                    mmItem.Popup = string.Join(" ", pData.ToArray(), startPos, pData.Count - startPos);
                }
            }

            // Show is applied before hide, so giving both ("-sh") leaves the item hidden.
            if (switchShow)
            {
                mItem.Visible = true;
            }

            if (switchHide)
            {
                mItem.Visible = false;
            }
        }
    }
}
